// Stand-in for the reader maker's SDK (namespace DLL): the members that RFID_China calls, talking
// to the reader over a real TCP socket in a plain line protocol ("INV ..." and "GET ...").
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace DLL
{
    public struct hComSocket
    {
        public int hCom;
        public Socket sockClient;
    }

    public struct BufferData
    {
        public byte[] Data;
    }

    public class WordptrAndLength
    {
        public byte MembankMask;
        public byte ReserveWordPtr, ReserveWordCnt;
        public byte EpcWordPtr, EpcWordCnt;
        public byte TidWordPtr, TidWordCnt;
        public byte UserWordPtr, UserWordCnt;
    }

    public class RFID_StandardProtocol
    {
        public int Socket_ConnectSocket(ref Socket sockClient, string ip, int port)
        {
            Socket sock = new Socket(SocketType.Stream, ProtocolType.Tcp);
            try
            {
                sock.Connect(ip, port);
            }
            catch (Exception e) when (e is SocketException || e is ArgumentOutOfRangeException)
            {
                sock.Close();
                return -1;
            }
            sockClient = sock;
            return 0;
        }

        public int Socket_CloseSocket(Socket sockClient)
        {
            sockClient.Close();
            return 0;
        }

        // Asks the reader for an inventory; it answers with the number of tags found.
        public int GEN2_MultiTagRead(hComSocket CS, WordptrAndLength From, ref int TagCount, byte Address)
        {
            string answer = Ask(CS.sockClient, String.Format("INV {0} {1} {2} {3} {4} {5} {6} {7} {8} {9}",
                                From.MembankMask, From.ReserveWordPtr, From.ReserveWordCnt, From.EpcWordPtr,
                                From.EpcWordCnt, From.TidWordPtr, From.TidWordCnt, From.UserWordPtr,
                                From.UserWordCnt, Address));
            if (answer == null)
            {
                return -1;
            }
            TagCount = Convert.ToInt32(answer);
            return 0;
        }

        // Fetches the last inventory's records, sent as one line of space-separated hex records.
        public int BufferM_GetTagData(hComSocket CS, ref int TagCount, BufferData[] Data, byte Address)
        {
            string answer = Ask(CS.sockClient, String.Format("GET {0}", Address));
            if (answer == null)
            {
                return -1;
            }
            string[] records = answer.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < records.Length; i++)
            {
                byte[] record = Convert.FromHexString(records[i]);
                Array.Copy(record, Data[i].Data, record.Length);
            }
            TagCount = records.Length;
            return 0;
        }

        // Sends one request line and returns the answer line, or null without a socket or an answer.
        private static string Ask(Socket sock, string request)
        {
            if (sock == null)
            {
                return null;
            }
            try
            {
                sock.Send(Encoding.ASCII.GetBytes(request + "\n"));
                return new StreamReader(new NetworkStream(sock)).ReadLine();
            }
            catch (Exception e) when (e is IOException || e is SocketException)
            {
                return null;
            }
        }
    }
}
