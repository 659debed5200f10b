/*
 * Defines an abstract device link: subclasses supply the raw open, close, command, read and write
 * operations, and the concrete helpers here build fixed-size packets on top of them. Each helper
 * allocates a zeroed buffer of UsbEpSize bytes, fills a six-byte header and a payload, and passes
 * the buffer to WriteData or SendCommand, so unused bytes stay zero. The FPGA helpers also check
 * the reply. They report success only when the transport succeeds and byte 2 of a reply of at
 * least four bytes is 0x01.
 */
using System;

namespace Renmeza.Torridon.CommonIONameSpace
{
    public abstract class CommonIOAbstract
    {
        public abstract Boolean Open();
        public abstract Boolean Close();
        public abstract Boolean SendCommand(byte[] Command, out byte[] Response);
        public abstract Boolean SendCommand(byte[] Command);
        public abstract Boolean WriteData(byte[] Data);
        public abstract Boolean ReadData(out byte[] Data);
        public abstract Boolean TorridonBin_LockUsbMode();

        /// <summary>
        /// SendData must fit in UsbEpSize - 6 bytes, which is 58 with the default of 64, or
        /// Array.Copy throws. Its length is stored in byte 5 as a byte. Byte 4 is 1 here and 0 in
        /// TorridonBin_SendJtagData, which is the only difference between the two.
        /// </summary>
        public Boolean TorridonBin_SendJtagAlgo(byte[] SendData, int UsbEpSize = 64)
        {
            byte[] WriteData = new byte[UsbEpSize];
            WriteData[0] = 0x02;
            WriteData[1] = 0x00;
            WriteData[2] = 0x00;
            WriteData[3] = 0x06;
            WriteData[4] = 0x01;
            WriteData[5] = (byte)SendData.Length;
            Array.Copy(SendData, 0, WriteData, 6, SendData.Length);
            return this.WriteData(WriteData);
        }

        public Boolean TorridonBin_SendJtagData(byte[] SendData, int UsbEpSize = 64)
        {
            byte[] WriteData = new byte[UsbEpSize];
            WriteData[0] = 0x02;
            WriteData[1] = 0x00;
            WriteData[2] = 0x00;
            WriteData[3] = 0x06;
            WriteData[4] = 0x00;
            WriteData[5] = (byte)SendData.Length;
            Array.Copy(SendData, 0, WriteData, 6, SendData.Length);
            return this.WriteData(WriteData);
        }

        public Boolean TorridonBin_UpdateFPGA(int AlgoSize, int DataSize, int UsbEpSize = 64)
        {
            byte[] Command = new byte[UsbEpSize];
            byte[] Response = null;
            Boolean bResult = false;

            Command[0] = 0x02;
            Command[1] = 0x00;
            Command[2] = 0x00;
            Command[3] = 0x05;
            Command[4] = 0x01;
            Command[5] = 0x08;

            // Both sizes go in as four bytes in the machine's byte order. On a little-endian
            // machine, DataSize 0x1234 fills bytes 6 to 9 with 34 12 00 00, and AlgoSize then
            // fills bytes 10 to 13.
            Array.Copy(BitConverter.GetBytes(DataSize), 0, Command, 6, 4);
            Array.Copy(BitConverter.GetBytes(AlgoSize), 0, Command, 10, 4);

            bResult = this.SendCommand(Command, out Response);

            if (bResult == true)
            {
                if (Response.Length >= 4)
                {
                    if (Response[2] != 0x01)
                    {
                        bResult = false;
                    }
                }
                else
                {
                    bResult = false;
                }
            }

            return bResult;
        }

        public Boolean TorridonBin_SetFPGAMode(byte Mode, int UsbEpSize = 64)
        {
            byte[] Command = new byte[UsbEpSize];
            byte[] Response = null;
            Boolean bResult = false;

            Command[0] = 0x02;
            Command[1] = 0x00;
            Command[2] = 0x00;
            Command[3] = 0x05;
            Command[4] = 0x08;
            Command[5] = 0x01;
            Command[6] = Mode;

            bResult = this.SendCommand(Command, out Response);

            if (bResult == true)
            {
                if (Response.Length >= 4)
                {
                    if (Response[2] != 0x01)
                    {
                        bResult = false;
                    }
                }
                else
                {
                    bResult = false;
                }
            }
            return bResult;
        }

        public Boolean TorridonBin_GetDeviceRequest(out byte[] Request, int Timeout)
        {
            Boolean ret = true;

            byte[] ReadData;
            // Returns the transport's ReadData result, and sets Request to null on failure.
            if (this.ReadData(out ReadData) == true)
            {
                Request = ReadData;
            }
            else
            {
                ret = false;
                Request = null;
            }
            return ret;
        }
    }
}
