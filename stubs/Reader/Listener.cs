// Stand-in for the UHF RFID reader device: listens on 127.0.0.1:PORT and answers the DLL
// stand-in's "INV ..." and "GET ..." requests from TAGFILE, one "EPC TID" hex pair per line.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace Reader
{
    public class Listener
    {
        public static void Main(string[] args)
        {
            TcpListener listener = Start(Convert.ToInt32(args[0]), args[1]);
            Console.WriteLine(String.Format("Lector escuchando en {0}", listener.LocalEndpoint));
            Thread.Sleep(Timeout.Infinite);
        }

        public static TcpListener Start(int port, string tagFile)
        {
            string[] tags = File.ReadAllLines(tagFile).Where(l => !l.StartsWith("#")).ToArray();
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Task.Run(() =>
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    Task.Run(() => Serve(client, tags));
                }
            });
            return listener;
        }

        // INV MASK RPTR RCNT EPTR ECNT TPTR TCNT UPTR UCNT ADDR answers the tag count; GET ADDR answers
        // that inventory's records: 12 bytes of EPC, then TID words TPTR to TPTR+TCNT-1 when MASK has 0x04.
        private static void Serve(TcpClient client, string[] tags)
        {
            StreamReader input = new StreamReader(client.GetStream());
            StreamWriter output = new StreamWriter(client.GetStream()) { AutoFlush = true, NewLine = "\n" };
            List<string> records = new List<string>();
            string line;
            while ((line = input.ReadLine()) != null)
            {
                string[] request = line.Split(' ');
                if (request[0] == "INV")
                {
                    records.Clear();
                    bool withTid = (Convert.ToInt32(request[1]) & 0x04) != 0;
                    int tidStart = Convert.ToInt32(request[6]) * 4, tidLength = Convert.ToInt32(request[7]) * 4;
                    foreach (string tag in tags)
                    {
                        string[] banks = tag.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                        string tid = withTid ? banks[1].Substring(tidStart, tidLength) : "";
                        records.Add(banks[0] + tid);
                    }
                    output.WriteLine(records.Count);
                }
                else
                {
                    output.WriteLine(String.Join(" ", records));
                }
            }
            client.Close();
        }
    }
}
