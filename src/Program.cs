/*
 * Runs one read cycle from the command line: connects to the reader at the given address and port,
 * prints each status, and lists tags only after a zero status.
 */
using System;

namespace UHFReader
{
    internal class Program
    {
        static void Main(string[] args)
        {
            RFID_China reader = new RFID_China();
            reader._iP = args[0];
            reader._tCP = args[1];

            reader.Conectar();
            Console.WriteLine(String.Format("{0} {1}", reader._estatusID, reader._estatus));

            // A zero status id is the only case taken as connected; any other value ends the run
            // after the first status line.
            if (reader._estatusID == 0)
            {
                reader.EPCMultiTagRead();
                foreach (string tag in reader._tags)
                {
                    Console.WriteLine(tag);
                }

                reader.Desconectar();
                Console.WriteLine(String.Format("{0} {1}", reader._estatusID, reader._estatus));
            }
        }
    }
}
