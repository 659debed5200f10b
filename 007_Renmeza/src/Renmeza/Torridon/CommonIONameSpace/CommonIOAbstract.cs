/*
 * Builds fixed-layout binary packets for a target device and hands them to transport methods that
 * derived classes implement. Each packet is a zero-filled buffer of UsbEpSize bytes with a
 * six-byte header. JTAG algorithm and data uploads are sent one-way through WriteData. FPGA update
 * and mode commands go through SendCommand and are judged by a byte of the reply.
 */
using System;

namespace Renmeza.Torridon.CommonIONameSpace
{
    /// <summary>
    /// Target IO Abstract Class
    /// 
    /// Derive from me with target independent code
    /// </summary>
    public abstract class CommonIOAbstract
    {
        // Required Methods

        public abstract bool Open();
        public abstract bool Close();
        public abstract bool SendCommand(byte[] Command, out byte[] Response);
        public abstract bool SendCommand(byte[] Command);
        public abstract bool WriteData(byte[] Data);
        public abstract bool ReadData(out byte[] Data);
        public abstract bool TorridonBin_LockUsbMode();

        // Target Independent methods
        public bool TorridonBin_SendJtagAlgo(byte[] SendData, int UsbEpSize = 64)
        {
            // The buffer starts zero-filled, so bytes after the payload go out as 0x00. Byte 5
            // carries the payload length, and the byte cast keeps only its value modulo 256.
            byte[] txBuffer = new byte[UsbEpSize];
            txBuffer[0] = 0x02;
            txBuffer[1] = 0x00;
            txBuffer[2] = 0x00;
            txBuffer[3] = 0x06;
            txBuffer[4] = 0x01;
            txBuffer[5] = (byte)SendData.Length;
            // The payload starts at offset 6. With the default size of 64 at most 58 bytes fit,
            // and a longer array makes Array.Copy throw ArgumentException.
            Array.Copy(SendData, 0, txBuffer, 6, SendData.Length);
            return WriteData(txBuffer);
        }

        public bool TorridonBin_SendJtagData(byte[] SendData, int UsbEpSize = 64)
        {
            byte[] txBuffer = new byte[UsbEpSize];
            txBuffer[0] = 0x02;
            txBuffer[1] = 0x00;
            txBuffer[2] = 0x00;
            txBuffer[3] = 0x06;
            // The header matches TorridonBin_SendJtagAlgo except for this byte, which is 0x00 here
            // and 0x01 there.
            txBuffer[4] = 0x00;
            txBuffer[5] = (byte)SendData.Length;
            Array.Copy(SendData, 0, txBuffer, 6, SendData.Length);
            return WriteData(txBuffer);
        }

        public bool TorridonBin_UpdateFPGA(int AlgoSize, int DataSize, int UsbEpSize = 64)
        {
            byte[] txBuffer = new byte[UsbEpSize];
            byte[] rxBuffer = null;
            bool ret = false;

            txBuffer[0] = 0x02;
            txBuffer[1] = 0x00;
            txBuffer[2] = 0x00;
            txBuffer[3] = 0x05;
            txBuffer[4] = 0x01;
            txBuffer[5] = 0x08;
            // BitConverter writes each int as four bytes in the machine's byte order: DataSize at
            // offsets 6-9 and AlgoSize at 10-13, which is the 8 bytes declared in byte 5.
            Array.Copy(BitConverter.GetBytes(DataSize), 0, txBuffer, 6, 4);
            Array.Copy(BitConverter.GetBytes(AlgoSize), 0, txBuffer, 10, 4);

            ret = SendCommand(txBuffer, out rxBuffer);

            if (ret)
            {
                // Success needs the call to succeed, a reply of at least 4 bytes and reply byte 2
                // equal to 0x01. A shorter reply counts as failure.
                if (rxBuffer.Length >= 4)
                {
                    if (rxBuffer[2] != 0x01)
                        ret = false;
                }
                else
                {
                    ret = false;
                }
            }
            return ret;
        }

        public bool TorridonBin_SetFPGAMode(byte Mode, int UsbEpSize = 64)
        {
            byte[] txBuffer = new byte[UsbEpSize];
            byte[] rxBuffer = null;
            bool ret = false;

            txBuffer[0] = 0x02;
            txBuffer[1] = 0x00;
            txBuffer[2] = 0x00;
            txBuffer[3] = 0x05;
            txBuffer[4] = 0x08;
            txBuffer[5] = 0x01;
            txBuffer[6] = Mode;

            ret = SendCommand(txBuffer, out rxBuffer);

            if (ret)
            {
                if (rxBuffer.Length >= 4)
                {
                    if (rxBuffer[2] != 0x01)
                        ret = false;
                }
                else
                {
                    ret = false;
                }
            }
            return ret;
        }

        public bool TorridonBin_GetDeviceRequest(out byte[] Request, int Timeout)
        {
            bool ret = true;
            byte[] buf;
            // Returns the raw ReadData buffer. On a failed read Request is set to null, so the out
            // parameter is always assigned.
            if (this.ReadData(out buf))
            {
                Request = buf;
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
