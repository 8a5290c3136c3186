/*
 * Drives a UHF RFID reader over TCP through RFID_StandardProtocol. Conectar opens a socket from
 * the _iP and _tCP strings and places it in CS, and Desconectar closes it. EPCMultiTagRead runs
 * one multi-tag inventory through CS. Results come back through public properties rather than
 * return values: _estatusID holds a numeric code, _estatus a Spanish message, and _tags the
 * strings from the last read. EPCMultiTagRead passes CS to the protocol calls, and only a
 * successful Conectar stores the open socket there.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using DLL;

namespace UHFReader
{
    internal class RFID_China
    {
        // COMMON VARIABLES

        private hComSocket CS;
        private int hCom = -1;
        private Socket sockClient = null;
        private int ConnectFlag = 0;    //Indicates whether the reader is connected
        private int Language = 0;
        private int ResetFlag = 0;
        private int OperTime6B = 0;
        private int DisplayCnt6B = 0;
        private int OperTime = 0;
        private int DisplayCnt = 0;
        private string OperationType = "";
        private string RStr = "";
        private string EStr = "";
        private string TStr = "";
        private string UStr = "";
        private RFID_StandardProtocol rfid_sp = new RFID_StandardProtocol();
        /// <summary>
        /// EPCMultiTagRead fills a local array of the same name, not this field.
        /// </summary>
        private BufferData[] Data = new BufferData[256];

        public int _estatusID { get; set; }
        public string _estatus { get; set; }
        public string _iP { get; set; }
        public string _tCP { get; set; }
        public List<string> _tags { get; set; } = new List<string>();

        public void Conectar()
        {
            _estatusID = 0;

            // 0 means connected, -1 means the socket could not be opened, -2 means an empty
            // address or port, and -3 means one that does not parse.
            _estatusID = ConnectReader();

            if (_estatusID == 0)
            {
                CS.hCom = -1;
                CS.sockClient = sockClient;
                ConnectFlag = 1;
                _estatus = String.Format("{0}", "Conexion RFID_China establecida");
            }
            else {
                _estatus = String.Format("{0}", "Falla conexion RFID_China");
            }
        }

        public void Desconectar()
        {
            // 0 means closed, -1 means the close call failed, and -2 means no socket had been
            // opened.
            _estatusID = SocketDisConnect();

            if (_estatusID == 0)
            {
                ConnectFlag = 0;
                _estatus = String.Format("{0}", "Conexion RFID_China cerrada");
            }
            else {
                _estatus = String.Format("{0}", "Falla desconexion RFID_China");
            }
        }

        private int ConnectReader()
        {
            return SocketConnect();
        }

        #region   CONNECT

        private int SocketConnect()
        {
            // Returns -2 for an empty address or port and -3 for an unparsable address or port,
            // before any socket is opened.
            if (_iP == "" || _tCP == "")
            {
                return -2;
            }

            IPAddress address;
            int port;
            if (!IPAddress.TryParse(_iP, out address) || !int.TryParse(_tCP, out port))
            {
                return -3;
            }
 
            // The parsed port is passed, but the address goes as the original string.
            if (rfid_sp.Socket_ConnectSocket(ref sockClient, _iP, port) == 0)
                return 0;
            else
                return -1;
        }

        private int SocketDisConnect()
        {
            if (sockClient != null)
            {
                if (rfid_sp.Socket_CloseSocket(sockClient) == 0)
                {
                    CS.sockClient = null;
                    return 0;
                }

                return -1;
            }

            return -2;
        }
        #endregion

        #region   Gen2 command
 
        //Read all tags in range
        public void EPCMultiTagRead() 
        {
           // Cleared first so _tags holds only this read's tags, and stays empty when the read
           // fails.
           _tags.Clear();
           int fCmdRet = 0;
           int iTagCount = 0;
           int i;
           int fResult;
           int epcLength = 0, FlagIndex = 0;
           int TidLength = 0;
           int ReserveLength = 0;
           byte[] epc = new byte[100];
           byte[] userdata = new byte[100];
           byte[] data = new byte[100];
           byte[] buf = new byte[100];
           BufferData[] Data = new BufferData[256];
           string MultiBufID;
           WordptrAndLength From = new WordptrAndLength();
           
           for (int j = 0; j < Data.Length; j++)
           {
               // Each record buffer gets 512 bytes, so the copy that starts at byte 12 stays in
               // range.
               Data[j].Data = new byte[512];
           }

           MultiBufID = "";
           From.ReserveWordPtr = 0; From.ReserveWordCnt = 0;
           From.EpcWordPtr = 0; From.EpcWordCnt = 0;
           From.TidWordPtr = 0; From.TidWordCnt = 0;
           From.UserWordPtr = 0; From.UserWordCnt = 0;


           From.MembankMask = 0;
           
           // Mask 0x04 selects only the TID bank, reading 4 words from word 2 on, so TidLength is
           // 4 * 2 = 8 bytes.
           From.MembankMask += 0x04;
           From.TidWordPtr = 0x02;
           From.TidWordCnt = 0x04;

           TidLength = From.TidWordCnt * 2;

           // Buffered records are fetched only when this call returns 0 and also reports a nonzero
           // fCmdRet. Otherwise no tag is added.
           fResult = rfid_sp.GEN2_MultiTagRead(CS, From, ref fCmdRet, 0xFF);
           if (fResult == 0)
           {
               if (fCmdRet != 0)
               {
                   fResult = rfid_sp.BufferM_GetTagData(CS, ref iTagCount, Data, 0xFF);
                   if (fResult == 0)
                   {
                       for (i = 0; i < iTagCount; i++)
                       {
                           // The first 12 bytes of each record become 24 uppercase hex digits.
                           MultiBufID = String.Format("{0:X2}{1:X2}{2:X2}{3:X2}{4:X2}{5:X2}{6:X2}{7:X2}{8:X2}{9:X2}{10:X2}{11:X2}", Data[i].Data[0],
                                                      Data[i].Data[1], Data[i].Data[2], Data[i].Data[3], Data[i].Data[4], Data[i].Data[5],
                                                      Data[i].Data[6], Data[i].Data[7], Data[i].Data[8], Data[i].Data[9],
                                                      Data[i].Data[10], Data[i].Data[11]);
                           if (TidLength != 0)
                           {
                               // epcLength and FlagIndex stay 0, so the TID is taken from byte 12
                               // onward. Each entry then reads as 24 hex digits, a space, and 16
                               // hex digits.
                               System.Array.Copy(Data[i].Data, (12 + epcLength + FlagIndex), data, 0, TidLength);
                               TStr = ByteToHexStr(data, TidLength);
                               _tags.Add(String.Format("{0} {1}", MultiBufID, TStr));
                               System.Array.Clear(data, 0, 100);
                           }
                           // Counts every record returned, including those for which no string was
                           // added.
                           DisplayCnt++;
                       }
                   }

               } 
           }

        }


        #endregion

        #region   Common Function

        /// <summary>
        /// Turns the first arr_len bytes into uppercase hex, two characters per byte, and arr_len
        /// must not exceed the array length. Adding 0x30 maps 0-9 to '0'-'9', and adding 0x37 maps
        /// 10-15 to 'A'-'F'. For example, 0xAF is 175: 175 / 16 = 10 gives 'A', and 175 % 16 = 15
        /// gives 'F'.
        /// </summary>
        public static String ByteToHexStr(byte[] byte_arr, int arr_len)
        {
            String StrTemp = "";
            char Char1;
            char Char2;
            for (int i = 0; i < arr_len; i++)
            {
                int iTemp = byte_arr[i];
                int bTemp = iTemp / 16;
                if ((bTemp >= 0) && (bTemp <= 9))
                    Char1 = (char)(bTemp + 0x30);
                else
                    Char1 = (char)(bTemp + 0x37);

                bTemp = iTemp % 16;
                if ((bTemp >= 0) && (bTemp <= 9))
                    Char2 = (char)(bTemp + 0x30);
                else
                    Char2 = (char)(bTemp + 0x37);

                StrTemp = StrTemp + Char1.ToString() + Char2.ToString();
            }
            return StrTemp;
        }


        #endregion

        /// <summary>
        /// Static, so every instance shares these, and Freqpoints has room for 124 values.
        /// </summary>
        public static int Freqnum = 0;
        public static int[] Freqpoints = new int[124];

    }
}
