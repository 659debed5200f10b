/*
 * Drives a USB device through the Windows WinUSB API. The nested WinUSBBlIO opens the device path,
 * finds the bulk IN and bulk OUT pipes and moves single packets over them. The outer WinUsbDevice
 * holds one WinUSBBlIO and exposes its fields through properties, so both objects read and write
 * the same state. Open must succeed before any transfer, because the WinUSB handle, the pipe IDs
 * and the packet sizes all come from it. Every exchange writes one zero-padded packet and then
 * reads packets, where a successful read of zero bytes comes back as a null buffer and marks the
 * end of a reply.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;
using System.Security.Permissions;
using System.Threading;
using Renmeza.Torridon.CommonIONameSpace;

namespace Renmeza.Torridon.WinUsb
{
    /// <summary>
    /// Wraps one device path. The constructor only stores settings and creates the transport
    /// object, and nothing touches the device until Open is called.
    /// </summary>
    public class WinUsbDevice
    {
        /// <summary>
        /// Win32 CreateFile access mask for read plus write.
        /// </summary>
        private const uint GenericReadWrite = 0xC0000000;
        private const int FileShareReadWrite = 3;
        private const int OpenExisting = 3;
        /// <summary>
        /// FILE_FLAG_OVERLAPPED combined with FILE_ATTRIBUTE_NORMAL. WinUSB needs a handle opened
        /// for overlapped I/O, even though the transfers here pass no OVERLAPPED structure.
        /// </summary>
        private const int FileFlagOverlappedNormal = 0x40000080;
        /// <summary>
        /// WinUSB pipe policy codes IGNORE_SHORT_PACKETS and PIPE_TRANSFER_TIMEOUT, passed to the
        /// SetPipePolicy bindings in Open and in the ReadTimeout setter.
        /// </summary>
        private const uint PolicyIgnoreShortPackets = 4;
        private const uint PolicyPipeTransferTimeout = 3;
        /// <summary>
        /// Descriptor type asked of WinUsb_GetDescriptor to read the standard device descriptor,
        /// which carries the vendor and product IDs.
        /// </summary>
        private const byte DeviceDescriptorType = 1;

        /// <summary>
        /// Transport that owns the file handle and the WinUSB handle and does the packet-level
        /// work. The outer class forwards its own members and properties to it.
        /// </summary>
        public class WinUSBBlIO : CommonIOAbstract
        {
            public SafeFileHandle fHandle;

            /// <summary>
            /// Zero when not open; Close and a failed Open reset it to zero after freeing it.
            /// </summary>
            public IntPtr fWinUsbHandle;

            /// <summary>
            /// Settings of interface 0, alternate setting 0, filled by Open; its NumEndpoints value
            /// bounds the pipe scan.
            /// </summary>
            internal USB_INTERFACE_DESCRIPTOR fIfaceInfo;


            public string fmDevicePath;

            /// <summary>
            /// Scratch record reused for each endpoint while Open scans the pipes.
            /// </summary>
            internal WINUSB_PIPE_INFORMATION fPipeInfo;
            /// <summary>
            /// Bulk IN pipe used by ReadData and bulk OUT pipe used by WriteData. If the interface
            /// has more than one pipe of a kind, the last one scanned is kept.
            /// </summary>
            internal WINUSB_PIPE_INFORMATION fIntPipeInInfo;
            internal WINUSB_PIPE_INFORMATION fIntPipeOutInfo;

            /// <summary>
            /// Transfer timeouts in milliseconds, applied to the pipes as policies inside Open. A
            /// later change only reaches the device at the next Open, except through the outer
            /// ReadTimeout setter.
            /// </summary>
            public uint fWriteTimeout;
            public uint fmReadTimeout;


            /// <summary>
            /// Filled from the device descriptor during Open.
            /// </summary>
            public uint fmProductId;
            public uint fmVendorId;

            /// <summary>
            /// Closing frees the WinUSB interface handle, then releases the file handle.
            /// </summary>
            public override bool Close()
            {
                try
                {
                    WinUsbInterface.WinUsb_Free(fWinUsbHandle);
                    if (fHandle != null)
                    {
                        if (!fHandle.IsClosed)
                        {
                            fHandle.Close();
                        }
                    }
                    fHandle = null;
                    fWinUsbHandle = IntPtr.Zero;

                    return true;
                }
                catch
                {
                    return false;
                }
            }

            /// <summary>
            /// Bit 7 of a USB endpoint address gives the direction: clear means OUT (host to
            /// device), set means IN. For example, 0x81 is IN and 0x01 is OUT.
            /// </summary>
            private bool IsOutEndPoint(int EndPointId)
            {
                if ((EndPointId & (1 << 7)) == 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }

            private bool IsInEndPoint(int EndPointId)
            {
                if ((EndPointId & (1 << 7)) == (1 << 7))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }

            /// <summary>
            /// Returns false if the path is null, the handle is invalid, WinUSB initialisation or
            /// the interface query fails, a policy call fails, or anything throws. In each of those
            /// cases the finally block tears the handles down.
            /// </summary>
            public override bool Open()
            {
                Byte lTempByte;
                uint lTempTimeout;
                bool lFailed = false;
                WinUsbInterface.USB_DEVICE_DESCRIPTOR lDeviceInfo;
                int lDeviceDescriptorSize;
                int lBytesRead = 0;

                fHandle = null;
                fPipeInfo = new WINUSB_PIPE_INFORMATION();
                lDeviceInfo = new WinUsbInterface.USB_DEVICE_DESCRIPTOR();

                try
                {

                    // A null path counts as failure without touching the device.
                    if (fmDevicePath != null)
                    {
                        fHandle = WinUsbInterface.CreateFile(fmDevicePath, GenericReadWrite, FileShareReadWrite, IntPtr.Zero, OpenExisting, FileFlagOverlappedNormal, 0);
                    }
                    else
                    {
                        lFailed = true;
                    }
                    if (!lFailed)
                    {
                        // CreateFile reports failure through an invalid handle rather than an
                        // exception.
                        if (!fHandle.IsInvalid)
                        {
                            if (WinUsbInterface.WinUsb_Initialize(fHandle, ref fWinUsbHandle))
                            {
                                if (WinUsbInterface.WinUsb_QueryInterfaceSettings(fWinUsbHandle, 0, ref fIfaceInfo))
                                {
                                    for (int i = 0; i < fIfaceInfo.NumEndpoints; i++)
                                    {
                                        // The query's return value is not used; the pipe type and
                                        // direction tests below decide what happens with the
                                        // record.
                                        WinUsbInterface.WinUsb_QueryPipe(fWinUsbHandle, 0, (byte)i, ref fPipeInfo);

                                        if (fPipeInfo.PipeType == USBD_PIPE_TYPE.UsbdPipeTypeBulk && IsInEndPoint(fPipeInfo.PipeId))
                                        {
                                            // Short-packet ignoring is turned off (value 0), so a
                                            // short packet ends a read instead of the read waiting
                                            // for a full buffer.
                                            lTempByte = Convert.ToByte(false);
                                            if (!WinUsbInterface.WinUsb_SetPipePolicy(fWinUsbHandle, fPipeInfo.PipeId, PolicyIgnoreShortPackets, 1, ref lTempByte))
                                                lFailed = true;

                                            // The read timeout is passed as a four-byte value
                                            // through the second SetPipePolicy binding. With the
                                            // constructor default, a read waits up to 2000 ms.
                                            lTempTimeout = fmReadTimeout;
                                            if (!WinUsbInterface.WinUsb_SetPipePolicy1(fWinUsbHandle, fPipeInfo.PipeId, PolicyPipeTransferTimeout, (uint)sizeof(Int32), ref lTempTimeout))
                                                lFailed = true;

                                            fIntPipeInInfo = fPipeInfo;
                                        }
                                        else if (fPipeInfo.PipeType == USBD_PIPE_TYPE.UsbdPipeTypeBulk && IsOutEndPoint(fPipeInfo.PipeId))
                                        {
                                            lTempByte = Convert.ToByte(false);
                                            if (!WinUsbInterface.WinUsb_SetPipePolicy(fWinUsbHandle, fPipeInfo.PipeId, PolicyIgnoreShortPackets, 1, ref lTempByte))
                                                lFailed = true;


                                            // The OUT pipe gets the write timeout in the same way.
                                            lTempTimeout = fWriteTimeout;
                                            if (!WinUsbInterface.WinUsb_SetPipePolicy1(fWinUsbHandle, fPipeInfo.PipeId, PolicyPipeTransferTimeout, (uint)sizeof(Int32), ref lTempTimeout))
                                                lFailed = true;


                                            fIntPipeOutInfo = fPipeInfo;
                                        }

                                    }
                                }
                                else
                                    lFailed = true;

                                // Reads the device descriptor into unmanaged memory and copies it
                                // into the managed struct to pick up the IDs. This runs whenever
                                // WinUsb_Initialize succeeded. 0x0409 is the US English language
                                // ID.
                                lDeviceDescriptorSize = Marshal.SizeOf(lDeviceInfo);
                                IntPtr lDeviceBuffer = Marshal.AllocHGlobal(lDeviceDescriptorSize);
                                WinUsbInterface.WinUsb_GetDescriptor(fWinUsbHandle, DeviceDescriptorType, (byte)0, ((UInt16)0x0409), lDeviceBuffer, lDeviceDescriptorSize, out lBytesRead);
                                lDeviceInfo = (WinUsbInterface.USB_DEVICE_DESCRIPTOR)Marshal.PtrToStructure(lDeviceBuffer, typeof(WinUsbInterface.USB_DEVICE_DESCRIPTOR));
                                Marshal.FreeHGlobal(lDeviceBuffer);
                                fmProductId = (uint)lDeviceInfo.ProductId;
                                fmVendorId = (uint)lDeviceInfo.VendorId;
                            }
                            else
                                lFailed = true;
                        }
                        else
                        {
                            lFailed = true;
                        }
                    }
                }
                catch
                {
                    // Any exception marks failure, so the finally block cleans up.
                    lFailed = true;
                }
                finally
                {
                    // On failure the file handle is closed and the WinUSB handle is freed and
                    // cleared, so a later failed Open does not free it again.
                    if (lFailed)
                    {
                        if (fHandle != null)
                        {
                            if (!fHandle.IsClosed) { fHandle.Close(); }
                        }
                        WinUsbInterface.WinUsb_Free(fWinUsbHandle);
                        fWinUsbHandle = IntPtr.Zero;
                    }
                }
                return !lFailed;
            }

            /// <summary>
            /// Sends one packet on the OUT pipe. Data longer than the pipe's maximum packet size is
            /// refused without writing. Shorter data is copied into a zero-filled buffer of exactly
            /// that size: if the pipe reports 64, a 5-byte command goes out as 64 bytes with bytes
            /// 5 to 63 zero. The result is the WinUSB return value; the written count is not
            /// examined.
            /// </summary>
            public override bool WriteData(byte[] Data)
            {

                bool lReturn = false;
                byte[] lPaddedData = null;
                UInt32 lBytesWritten = 0;

                if (Data.Length <= fIntPipeOutInfo.MaximumPacketSize)
                {
                    lPaddedData = new byte[fIntPipeOutInfo.MaximumPacketSize];
                    Array.Copy(Data, 0, lPaddedData, 0, Data.Length);
                    if (WinUsbInterface.WinUsb_WritePipe(fWinUsbHandle, fIntPipeOutInfo.PipeId, lPaddedData, (UInt32)lPaddedData.Length, ref lBytesWritten, IntPtr.Zero))
                    {
                        lReturn = true;
                    }

                }
                else
                {
                    lReturn = false;
                }

                return lReturn;
            }

            /// <summary>
            /// Reads one packet into a buffer of the IN pipe's maximum packet size. The buffer
            /// keeps that full length even when fewer bytes arrive, so unused tail bytes stay zero.
            /// A failed read gives false and null. A successful zero-byte read gives true and null,
            /// which callers treat as the end of a reply. Otherwise the result is true with the
            /// buffer.
            /// </summary>
            public override bool ReadData(out byte[] Data)
            {
                bool lReturn = false;

                UInt32 lBytesRead = 0;

                Data = null;


                try
                {
                    Data = new byte[fIntPipeInInfo.MaximumPacketSize];

                    bool ctrlOp = WinUsbInterface.WinUsb_ReadPipe(fWinUsbHandle, fIntPipeInInfo.PipeId, Data, (UInt32)Data.Length, ref lBytesRead, IntPtr.Zero);

                    if (lBytesRead == 0)
                    {
                        Data = null;
                    }

                    if (ctrlOp)
                    {
                        lReturn = true;
                    }
                    else
                    {
                        Data = null;
                        lReturn = false;
                    }
                }
                catch
                {
                    lReturn = false;
                }

                return lReturn;
            }

            /// <summary>
            /// One packet out and one packet back; replies spread over several packets are not
            /// gathered here.
            /// </summary>
            public override bool SendCommand(byte[] Command, out byte[] Response)
            {
                bool lReturn = false;

                Response = null;

                // The read runs only if the write succeeded, thanks to short-circuit evaluation.
                // Response stays null when either step fails; an empty reply is a failure too.
                if (WriteData(Command) && ReadData(out Response) && Response != null)
                {
                    lReturn = true;
                }


                return lReturn;
            }

            /// <summary>
            /// Write-only form; any reply from the device is not read here.
            /// </summary>
            public override bool SendCommand(byte[] Command)
            {
                bool lReturn = false;


                if (WriteData(Command))
                {
                    lReturn = true;
                }

                return lReturn;
            }

            /// <summary>
            /// Sends a fixed 64-byte frame whose first six bytes select the operation. Success
            /// needs a reply of at least 4 bytes whose byte 2 equals 1. If the OUT pipe's maximum
            /// packet size is below 64, WriteData refuses the frame and this returns false.
            /// </summary>
            public override bool TorridonBin_LockUsbMode()
            {
                byte[] ArguBuffer = new byte[64];
                byte[] Response = null;
                bool lReturn = false;

                ArguBuffer[0] = (byte)(2);
                ArguBuffer[1] = (byte)(0);
                ArguBuffer[2] = (byte)(0);
                ArguBuffer[3] = (byte)(1);
                ArguBuffer[4] = (byte)(4);
                ArguBuffer[5] = (byte)(0);

                lReturn = SendCommand(ArguBuffer, out Response);

                if (lReturn)
                {
                    if (Response.Length >= 4)
                    {
                        if (Response[2] != 1) { lReturn = false; }
                    }
                    else
                    {
                        lReturn = false;
                    }
                }


                return lReturn;
            }

        }

        /// <summary>
        /// The single transport instance. Every property below reads or writes its fields directly,
        /// so values set here are the ones Open uses.
        /// </summary>
        public WinUSBBlIO commonIO;

        public SafeFileHandle Handle
        {
            get => commonIO.fHandle;
            set => commonIO.fHandle = value;
        }
        internal WINUSB_PIPE_INFORMATION IntPipeInInfo
        {
            get => commonIO.fIntPipeInInfo;
            set => commonIO.fIntPipeInInfo = value;
        }

        internal WINUSB_PIPE_INFORMATION IntPipeOutInfo
        {
            get => commonIO.fIntPipeOutInfo;
            set => commonIO.fIntPipeOutInfo = value;
        }

        internal USB_INTERFACE_DESCRIPTOR IfaceInfo
        {
            get => commonIO.fIfaceInfo;
            set => commonIO.fIfaceInfo = value;
        }

        public IntPtr WinUsbHandle
        {
            get => commonIO.fWinUsbHandle;
            set => commonIO.fWinUsbHandle = value;
        }

        /// <summary>
        /// Only stores the value; the OUT pipe picks it up at the next Open.
        /// </summary>
        public UInt32 WriteTimeout { get => commonIO.fWriteTimeout; set => commonIO.fWriteTimeout = value; }

        /// <summary>
        /// Private backing for ReadTimeout. The constructor sets it through here, so the value is
        /// applied at Open instead of being pushed to a pipe that is not open yet.
        /// </summary>
        private UInt32 mReadTimeout
        {
            get => commonIO.fmReadTimeout;
            set => commonIO.fmReadTimeout = value;
        }


        private string mDevicePath
        {
            get => commonIO.fmDevicePath;
            set => commonIO.fmDevicePath = value;
        }

        private UInt32 mProductId
        {
            get => commonIO.fmProductId;
            set => commonIO.fmProductId = value;
        }

        private UInt32 mVendorId
        {
            get => commonIO.fmVendorId;
            set => commonIO.fmVendorId = value;
        }

        private WINUSB_PIPE_INFORMATION PipeInfo
        {
            get => commonIO.fPipeInfo;
            set => commonIO.fPipeInfo = value;
        }


        /// <summary>
        /// Both timeouts default to 2000 ms. The device is not opened here.
        /// </summary>
        public WinUsbDevice(string DevicePath)
        {
            commonIO = new WinUSBBlIO();

            WriteTimeout = 2000;
            mReadTimeout = 2000;
            IfaceInfo = new USB_INTERFACE_DESCRIPTOR();
            IntPipeInInfo = new WINUSB_PIPE_INFORMATION();
            IntPipeOutInfo = new WINUSB_PIPE_INFORMATION();
            mDevicePath = DevicePath;

        }

        public bool Close()
        {
            return commonIO.Close();
        }

        /// <summary>
        /// Setting the read timeout pushes it to the IN pipe at once and stores it only if WinUSB
        /// accepts it; otherwise it throws IOException. The stored value is also what the next Open
        /// applies.
        /// </summary>
        public UInt32 ReadTimeout
        {
            get { return mReadTimeout; }
            set
            {

                UInt32 lTempTimeout = value;
                if (!WinUsbInterface.WinUsb_SetPipePolicy1(WinUsbHandle, IntPipeInInfo.PipeId, PolicyPipeTransferTimeout, (uint)sizeof(Int32), ref lTempTimeout))
                    throw new IOException("Failed to change device read timeout!");
                mReadTimeout = value;

            }
        }

        public bool Open()
        {
            return commonIO.Open();
        }

        public bool WriteData(byte[] Data)
        {
            return commonIO.WriteData(Data);
        }

        public bool ReadData(out byte[] Data)
        {
            return commonIO.ReadData(out Data);
        }

        public bool SendCommand(byte[] Command, out byte[] Response)
        {
            return commonIO.SendCommand(Command, out Response);
        }

        public bool SendCommand(byte[] Command)
        {
            return commonIO.SendCommand(Command);
        }

        /// <summary>
        /// Sends a text command of at most 64 characters, lowercased and ASCII-encoded, as one
        /// packet, and gathers the reply lines. Longer commands throw, and with no catch here the
        /// exception reaches the caller after the pause in finally. Reading succeeds on a packet
        /// starting with '&gt;' or on an empty read after at least one line. It fails on a read
        /// error or on an empty read before any line.
        /// </summary>
        public bool SendTerminalCommand(string Command, out List<string> Response)
        {
            bool IsPass = true;
            byte[] CmdBytes;
            byte[] RxBuffer;
            string RxPacket;
            string TxCmd;
            int Index;
            int Counter = 0;


            Response = new List<string>();

            try
            {
                if (Command.Length > 64)
                {
                    throw new Exception("Command is too long");
                }



                TxCmd = Command.ToLower();

                CmdBytes = System.Text.Encoding.ASCII.GetBytes(TxCmd);
                if (WriteData(CmdBytes))
                {
                    while (true)
                    {
                        if (!ReadData(out RxBuffer))
                        {
                            IsPass = false;
                            break;
                        }

                        if (RxBuffer == null)
                        {
                            if (Response.Count > 0)
                            {
                                IsPass = true;
                            }
                            else
                            {
                                IsPass = false;
                            }
                            break;
                        }


                        // Each packet keeps its full buffer length, so the zero padding is trimmed
                        // before the text is examined.
                        RxPacket = System.Text.Encoding.ASCII.GetString(RxBuffer);
                        Counter++;

                        RxPacket = RxPacket.Trim('\0');

                        if ((RxPacket.Length > 0) && (RxPacket[0] == '>'))
                        {
                            IsPass = true;
                            break;
                        }
                        // Splits on '\r'. Example: packet "ab\r\ncd\r\n" (8 chars) adds "ab" and
                        // drops the first 3 characters, leaving "\ncd\r\n". It then adds "\ncd"
                        // and stops, because that '\r' lies within the last two characters. So
                        // later lines keep a leading '\n', and text after the last '\r' is not
                        // added.
                        Index = RxPacket.IndexOf('\r');

                        while (Index != -1)
                        {
                            string s = RxPacket.Substring(0, Index);
                            Response.Add(s);
                            if (Index >= RxPacket.Length - 2) { break; }
                            RxPacket = RxPacket.Remove(0, Index + 1);
                            Index = RxPacket.IndexOf('\r');
                        }

                    }

                }
                else
                {
                    IsPass = false;
                }
            }
            finally
            {
                // A fixed 30 ms pause at the end of every call, on success, failure or exception.
                Thread.Sleep(30);
            }


            return IsPass;
        }

        /// <summary>
        /// Same send-and-read loop as the other overload, but the reply text is discarded. A failed
        /// read just ends the loop with IsPass still true, so only a failed write gives false. The
        /// splitting loop below only steps through the text and keeps nothing.
        /// </summary>
        public bool SendTerminalCommand(string Command)
        {
            bool IsPass = true;
            byte[] CmdBytes;
            byte[] RxBuffer;
            string RxPacket;
            string TxCmd;
            int Index;
            int Counter = 0;


            try
            {
                if (Command.Length > 64)
                {
                    throw new Exception("Command is too long");
                }



                TxCmd = Command.ToLower();

                CmdBytes = System.Text.Encoding.ASCII.GetBytes(TxCmd);
                if (WriteData(CmdBytes))
                {
                    IsPass = true;

                    while (ReadData(out RxBuffer))
                    {

                        if (RxBuffer == null)
                        {
                            IsPass = true;
                            break;
                        }

                        RxPacket = System.Text.Encoding.ASCII.GetString(RxBuffer);

                        Counter++;

                        RxPacket = RxPacket.Trim('\0');

                        if ((RxPacket.Length > 0) && (RxPacket[0] == '>'))
                        {
                            IsPass = true;
                            break;
                        }
                        Index = RxPacket.IndexOf('\r');

                        while (Index != -1)
                        {
                            if (Index >= RxPacket.Length - 2) { break; }
                            RxPacket = RxPacket.Remove(0, Index + 1);
                            Index = RxPacket.IndexOf('\r');
                        }

                    }

                }
                else
                {
                    IsPass = false;
                }
            }
            finally
            {
                Thread.Sleep(30);
            }


            return IsPass;
        }

        /// <summary>
        /// Receives the number of payload bytes gathered since the previous call.
        /// </summary>
        public delegate void ProgressCallBack(int Increment);

        /// <summary>
        /// Sends a text command like SendTerminalCommand and collects a binary reply spread over
        /// packets, where each packet's first byte is its payload length. A length below
        /// MaxOutPacketSize - 1 marks the last packet, and a larger one is cut to that size.
        /// Example with 64-byte pipes: lengths 63, 63 and 20 copy 146 bytes in total and stop after
        /// the third packet. An empty read also ends the reply.
        /// </summary>
        public bool SendTerminalCommand_Binary(string Command, out byte[] Response, ProgressCallBack ProgUpdate)
        {
            bool IsPass = true;
            byte[] CmdBytes;
            byte[] RxBuffer;
            byte RxPayloadLength;

            List<Byte> RxTemp = new List<byte>();
            bool TermCharRecived = false;
            int ByteCount = 0;

            Response = null;

            try
            {
                if (Command.Length > 64)
                {
                    throw new Exception("Command is too long");
                }

                CmdBytes = System.Text.Encoding.ASCII.GetBytes(Command.ToLower());
                if (WriteData(CmdBytes))
                {
                    do
                    {

                        if (ReadData(out RxBuffer))
                        {

                            if (RxBuffer != null)
                            {
                                RxPayloadLength = RxBuffer[0];

                                if (RxPayloadLength < MaxOutPacketSize - 1)
                                { TermCharRecived = true; }
                                else if (RxPayloadLength > MaxOutPacketSize - 1)
                                { RxPayloadLength = (byte)(MaxOutPacketSize - 1); }

                                for (int i = 1; i <= RxPayloadLength; i++)
                                {
                                    RxTemp.Add(RxBuffer[i]);
                                }

                                ByteCount += RxPayloadLength;

                                // Progress is reported in chunks. Once more than 128 bytes have
                                // built up, the count goes to the callback and restarts. With
                                // 63-byte payloads, the callback first sees 189, after the third
                                // packet.
                                if ((ProgUpdate != null) && (ByteCount > 128))
                                {
                                    ProgUpdate(ByteCount);
                                    ByteCount = 0;
                                }

                            }
                            else
                            {
                                TermCharRecived = true;
                            }
                        }
                        else
                        {
                            IsPass = false;
                            break;
                        }



                    } while (!TermCharRecived);


                    // Response is built only when every read succeeded; a failed read leaves it
                    // null.
                    if (IsPass)
                    {
                        int i = 0;

                        Response = new byte[RxTemp.Count];

                        foreach (byte b in RxTemp) { Response[i++] = b; }
                    }

                    // After the reply, one more packet is read and thrown away. Its result and any
                    // exception are ignored, so it does not change the return value.
                    try
                    {
                        if (ReadData(out RxBuffer)) { RxBuffer = null; }
                    }
                    catch { }
                }
                else
                {
                    IsPass = false;
                }
            }
            catch
            {
                // Any exception, including the over-long command check, becomes a false result
                // with no reply instead of reaching the caller, unlike the text overloads.
                Response = null;
                IsPass = false;
            }
            finally
            {
                Thread.Sleep(30);
            }


            return IsPass;
        }

        /// <summary>
        /// Queries the identity with three fixed frames: two with byte 4 set to 1, then one with
        /// byte 4 back at 0, and only the last exchange decides the result. The reply from byte 4
        /// onward is copied into a buffer of MaxInPacketSize bytes. Every byte outside 38 to 122 is
        /// zeroed, and the whole buffer is decoded as ASCII, so the string keeps that full length,
        /// with '\0' characters where bytes were removed. Exceptions give false and a null string.
        /// </summary>
        public bool TorridonBin_Identify(out string IdentityStr)
        {
            byte[] ArguBuffer = new byte[MaxOutPacketSize];
            byte[] Response = null;
            bool IsPass = false;

            byte[] LocalRespose = new byte[MaxInPacketSize];
            int Index = 0;

            IdentityStr = null;

            ArguBuffer[0] = (byte)(2);
            ArguBuffer[1] = (byte)(0);
            ArguBuffer[2] = (byte)(0);
            ArguBuffer[3] = (byte)(0);
            ArguBuffer[4] = (byte)(0);
            ArguBuffer[5] = (byte)(0);

            try
            {
                ArguBuffer[4] = (byte)(1);
                IsPass = SendCommand(ArguBuffer, out Response);
                IsPass = SendCommand(ArguBuffer, out Response);
                ArguBuffer[4] = (byte)(0);
                IsPass = SendCommand(ArguBuffer, out Response);

                if (IsPass)
                {
                    if (Response.Length >= 4)
                    {
                        for (int i = 4; i < Response.Length; i++)
                        {
                            LocalRespose[Index++] = Response[i];
                        }

                        for (int i = 0; i < LocalRespose.Length; i++)
                        {
                            if ((LocalRespose[i] < 38) || (LocalRespose[i] > 122))
                            {
                                LocalRespose[i] = 0;
                            }
                        }

                        IdentityStr = System.Text.Encoding.ASCII.GetString(LocalRespose);
                    }
                    else
                    {
                        IsPass = false;
                    }


                }
            }
            catch
            {
                IsPass = false;
                IdentityStr = null;
            }


            return IsPass;
        }

        /// <summary>
        /// Same exchange and reply check as the transport's TorridonBin_LockUsbMode, except that
        /// byte 5 of the frame is 1.
        /// </summary>
        public bool TorridonBin_LockUsbMode_Stream()
        {
            byte[] ArguBuffer = new byte[64];
            byte[] Response = null;
            bool IsPass = false;

            ArguBuffer[0] = (byte)(2);
            ArguBuffer[1] = (byte)(0);
            ArguBuffer[2] = (byte)(0);
            ArguBuffer[3] = (byte)(1);
            ArguBuffer[4] = (byte)(4);
            ArguBuffer[5] = (byte)(1);

            IsPass = SendCommand(ArguBuffer, out Response);

            if (IsPass)
            {
                if (Response.Length >= 4)
                {
                    if (Response[2] != 1) { IsPass = false; }
                }
                else
                {
                    IsPass = false;
                }
            }


            return IsPass;
        }

        /// <summary>
        /// True only for a reply of at least 4 bytes with byte 2 equal to 1. Any other reply, or a
        /// failed exchange, gives false.
        /// </summary>
        public bool TorridonBin_HasTerminal()
        {
            byte[] ArguBuffer = new byte[64];
            byte[] Response = null;
            bool IsPass = false;

            ArguBuffer[0] = (byte)(2);
            ArguBuffer[1] = (byte)(0);
            ArguBuffer[2] = (byte)(0);
            ArguBuffer[3] = (byte)(0);
            ArguBuffer[4] = (byte)(4);
            ArguBuffer[5] = (byte)(0);

            IsPass = SendCommand(ArguBuffer, out Response);

            if (IsPass)
            {
                if (Response.Length >= 4)
                {
                    if (Response[2] == 1) { IsPass = true; }
                    else { IsPass = false; }
                }
                else
                {
                    IsPass = false;
                }
            }


            return IsPass;
        }

        /// <summary>
        /// Frame differs from the lock command only in byte 4 (2 instead of 4); the reply check is
        /// the same.
        /// </summary>
        public bool TorridonBin_GotoBootMode()
        {
            byte[] ArguBuffer = new byte[64];
            byte[] Response = null;
            bool IsPass = false;

            ArguBuffer[0] = (byte)(2);
            ArguBuffer[1] = (byte)(0);
            ArguBuffer[2] = (byte)(0);
            ArguBuffer[3] = (byte)(1);
            ArguBuffer[4] = (byte)(2);
            ArguBuffer[5] = (byte)(0);

            IsPass = SendCommand(ArguBuffer, out Response);

            if (IsPass)
            {
                if (Response.Length >= 4)
                {
                    if (Response[2] != 1) { IsPass = false; }
                }
                else
                {
                    IsPass = false;
                }
            }


            return IsPass;
        }

        /// <summary>
        /// Frame uses 3 in byte 4; the reply check is the same as the other binary commands.
        /// </summary>
        public bool TorridonBin_UnlockUsbMode()
        {
            byte[] ArguBuffer = new byte[64];
            byte[] Response = null;
            bool IsPass = false;

            ArguBuffer[0] = (byte)(2);
            ArguBuffer[1] = (byte)(0);
            ArguBuffer[2] = (byte)(0);
            ArguBuffer[3] = (byte)(1);
            ArguBuffer[4] = (byte)(3);
            ArguBuffer[5] = (byte)(0);

            IsPass = SendCommand(ArguBuffer, out Response);

            if (IsPass)
            {
                if (Response.Length >= 4)
                {
                    if (Response[2] != 1) { IsPass = false; }
                }
                else
                {
                    IsPass = false;
                }
            }


            return IsPass;
        }

        /// <summary>
        /// Writes one 64-byte frame whose first byte is 8 and whose other bytes are zero. No reply
        /// is read and the write result is ignored, so it returns true even when nothing was sent.
        /// </summary>
        public bool TorridonBin_4550LockInBoot()
        {
            byte[] ArguBuffer = new byte[64];

            ArguBuffer[0] = (byte)(8);

            WriteData(ArguBuffer);

            return true;
        }
        /// <summary>
        /// Come from the device descriptor read in Open; before any Open they are zero.
        /// </summary>
        public UInt32 ProductId => mProductId;

        public UInt32 VendorId => mVendorId;

        /// <summary>
        /// Taken from the pipes found by Open. WriteData, ReadData and the binary reply logic size
        /// their buffers and limits from these values.
        /// </summary>
        public int MaxOutPacketSize => IntPipeOutInfo.MaximumPacketSize;

        public int MaxInPacketSize => IntPipeInInfo.MaximumPacketSize;

    }
}
