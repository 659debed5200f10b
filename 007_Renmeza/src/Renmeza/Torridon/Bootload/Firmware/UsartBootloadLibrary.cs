/*
 * Drives a serial bootloader link to a device. It opens a SerialPort, wraps commands in frames
 * marked by start, end and escape bytes, and reads back replies of a fixed length. RunPicCommand
 * builds and sends each framed binary command and checks the reply. The block read, write, erase,
 * ID and flag methods are thin wrappers that pick the command and reply buffer and turn its bool
 * into a result. Other methods send text lines such as boot:port or *RST on the same port, and the
 * speed-change methods close and reopen the port at a new baud rate. All of them share one port
 * field, which ClosePort nulls and OpenPort recreates.
 */
using System;
using System.IO.Ports;
using System.Threading;

namespace Renmeza.Torridon.Bootload.Firmware
{
    public class UsartBootloadLibrary
    {
        /// <summary>
        /// Set by the first Dispose call of either kind, so any later call does nothing more.
        /// </summary>
        private bool mDisposed;
        /// <summary>
        /// Byte values sent as the command byte of a frame. CMD_ETERNAL_SLEEP, CMD_BOOT_CHECK,
        /// CMD_BOOT_AWAIT_PROG and CMD_GOTO_HI_SPEED have no reply case in RunPicCommand and fall
        /// to its default branch, so that method reports false for them.
        /// </summary>
        public enum BootCommands : byte { CMD_READ_PROG_64 = 1,
                                          CMD_WRITE_PROG_64 = 2,
                                          CMD_READ_PROG_2 = 3,
                                          CMD_WRITE_PROG_2 = 4,
                                          CMD_RETURN_ID = 5, 
                                          CMD_RETURN_FWID = 6, 
                                          CMD_FLAG_PROGOK = 7,
                                          CMD_EXECUTE = 8,
                                          CMD_LOCK_IN_BOOT = 9,
                                          CMD_ERASE_PROG_1024 = 10,
                                          CMD_ETERNAL_SLEEP = 11,
                                          CMD_BOOT_CHECK = 12,
                                          CMD_BOOT_AWAIT_PROG = 13,
                                          CMD_GOTO_HI_SPEED = 14 };
        /// <summary>
        /// STX and ETX open and close frames in both directions. DLE marks the following byte as
        /// literal data. GTX must be the second byte of a good reply. XBL is escaped in some frame
        /// fields and sent raw by ExitBypassMode. BTX is not used in this class.
        /// </summary>
        public enum ControlChars {STX = 0xBB, ETX = 0xFE, DLE = 0xAA, BTX = 0x33, GTX = 0x77, XBL = 0xFA};

        /// <summary>
        /// The one port all commands share. It is null after ClosePort until OpenPort creates a new
        /// one, which is why IsPortOpen checks for null.
        /// </summary>
        private SerialPort mPicPort;

        /// <summary>
        /// Creates an unopened port object; OpenPort sets its name, speed and timeouts before it is
        /// used.
        /// </summary>
        public UsartBootloadLibrary()
        {
            mDisposed = false;
            mPicPort = new SerialPort();
        }

        /// <summary>
        /// Finalizer path passes false, so only the flag is set and the port is left alone.
        /// </summary>
        ~UsartBootloadLibrary()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// ManualCall true closes an open port. Either way mDisposed becomes true, so a second call
        /// does nothing.
        /// </summary>
        private void Dispose(bool ManualCall)
        {
            if (!mDisposed)
            {
                if (ManualCall)
                {
                    if (mPicPort != null && mPicPort.IsOpen)
                    {
                        mPicPort.Close();
                    }
                }
            }
            mDisposed = true;
        }


        /// <summary>
        /// Configures 8 data bits, no parity, one stop bit and no handshake, with the same timeout
        /// in milliseconds for reads and writes and 256-byte buffers, then opens the port. A port
        /// object nulled by ClosePort is recreated first. Any exception while setting or opening,
        /// such as an unknown name, a port already in use or an invalid baud rate, is swallowed and
        /// reported as false.
        /// </summary>
        public bool OpenPort(string ComPort, int BaudRate, int Timeout)
        {
            bool functionReturnValue = false;
            try
            {
                functionReturnValue = false;

                if (mPicPort == null)
                { 
                    mPicPort = new SerialPort();
                }

                //Setup port parameters
                mPicPort.PortName = ComPort;
                mPicPort.BaudRate = BaudRate;
                mPicPort.WriteTimeout = Timeout;
                mPicPort.StopBits = StopBits.One;
                mPicPort.ReadTimeout = Timeout;
                mPicPort.Parity = Parity.None;
                mPicPort.Handshake = Handshake.None;
                mPicPort.DataBits = 8;
                mPicPort.WriteBufferSize = 256;
                mPicPort.ReadBufferSize = 256;


                //Open the port
                mPicPort.Open();

                if (mPicPort.IsOpen == true)
                {
                    functionReturnValue = true;
                }
                else
                {
                    functionReturnValue = false;
                }
            }
            catch
            {
                functionReturnValue = false;
            }
            return functionReturnValue;
        }

        /// <summary>
        /// Closes the port if open and drops the port object even when Close throws, and returns
        /// true in every case. Afterwards only OpenPort or IsPortOpen can be used until a new port
        /// exists.
        /// </summary>
        public bool ClosePort()
        {
            try
            {
                if (mPicPort.IsOpen == true)
                {
                    mPicPort.Close();
                }
                
                mPicPort = null;
            }
            catch
            {
                mPicPort = null;
            }
            return true;
        }

        /// <summary>
        /// Sends one frame: STX, command, three address bytes low byte first, TxData, then ETX,
        /// escaping reserved bytes with DLE. Unless the command is CMD_EXECUTE, it then reads a
        /// reply of STX, GTX, a command-specific count of unescaped data bytes into RxData, and
        /// ETX. A timeout, short buffer or any other exception gives false. Example:
        /// CMD_READ_PROG_2 at 0x0012BB sends BB 03 AA BB 12 00 FE, because the low byte equals STX
        /// and gets a DLE before it.
        /// </summary>
        public bool RunPicCommand(BootCommands Cmd, uint Address, byte[] TxData, byte[] RxData)
        {
            bool functionReturnValue = false;
            int i = 0;
            bool ErrFlag = false;
            bool WaitForResponse = true;
            bool DecodeFlag = false;

            try
            {
                // The whole escaped frame must fit in 256 bytes, or the write past the end throws
                // and the call returns false. A 64-byte block with every byte escaped needs 2 + up
                // to 6 + 128 + 1 = 137 bytes.
                byte[] DataArray = new byte[256];

                //No response is expected for the execute command
                if (Cmd == BootCommands.CMD_EXECUTE)
                {
                    WaitForResponse = false;
                }

                //Start Flag
                DataArray[i] = (byte)ControlChars.STX;
                i = i + 1;

                //Command
                DataArray[i] = (byte)Cmd;
                i = i + 1;

                //Address
                byte TxByteVal = (byte)(Address & 0xFF);
                // A DLE is inserted before the low address byte when it equals STX, ETX or DLE, so
                // the receiver reads it as data rather than as a frame marker.
                switch (TxByteVal)
                {
                    case (byte)ControlChars.STX:
                    case (byte)ControlChars.ETX:
                    case (byte)ControlChars.DLE:
                        {
                            DataArray[i] = (byte)ControlChars.DLE;
                            i = i + 1;
                            break;
                        }
                }
                DataArray[i] = TxByteVal;
                i = i + 1;

                // The middle byte also escapes XBL, unlike the low and high address bytes.
                TxByteVal = (byte)((Address & 0xFF00) >> 8);
                switch (TxByteVal)
                {
                    case (byte)ControlChars.STX:
                    case (byte)ControlChars.ETX:
                    case (byte)ControlChars.DLE:
                    case (byte)ControlChars.XBL:
                        {
                            DataArray[i] = (byte)ControlChars.DLE;
                            i = i + 1;
                            break;
                        }
                }
                DataArray[i] = TxByteVal;
                i = i + 1;
                // Only bits 16 to 23 go out as the high byte; bits 24 to 31 of Address are never
                // sent.
                TxByteVal = (byte)((Address & 0xFF0000) >> 16);

                switch (TxByteVal)
                {
                    case (byte)ControlChars.STX:
                    case (byte)ControlChars.ETX:
                    case (byte)ControlChars.DLE:
                        {
                            DataArray[i] = (byte)ControlChars.DLE;
                            i = i + 1;
                            break;
                        }
                }
                DataArray[i] = TxByteVal;
                i = i + 1;

                //Data
                for (int j = 0; j <= TxData.Length - 1; j++)
                {
                    // Data bytes use the same four-way escape as the middle address byte, while
                    // the command byte above is written without escaping. A null TxData throws
                    // here and the call returns false.
                    switch (TxData[j])
                    {
                        case (byte)ControlChars.STX:
                        case (byte)ControlChars.ETX:
                        case (byte)ControlChars.DLE:
                        case (byte)ControlChars.XBL:
                            {
                                DataArray[i] = (byte)ControlChars.DLE;
                                i = i + 1;
                                break;
                            }
                    }
                    DataArray[i] = TxData[j];
                    i = i + 1;
                }

                // End Flag
                DataArray[i] = (byte)ControlChars.ETX;
                i = i + 1;

                //Send
                mPicPort.DiscardInBuffer();
                // Input was cleared just before this write so that the reply read below cannot
                // include bytes left from an earlier exchange. The i frame bytes go out in a
                // single write.
                WriteDelayedBytes(DataArray, 0, i);

                //Wait for response
                if (WaitForResponse == true)
                {
                    // Each ReadByte blocks for up to ReadTimeout, and a timeout throws and becomes
                    // false through the catch. The first byte must be STX and the second GTX, or
                    // the reply is refused without reading further.
                    if (((byte)mPicPort.ReadByte()) == (byte)ControlChars.STX)
                    {
                        if (((byte)mPicPort.ReadByte()) == (byte)ControlChars.GTX)
                        {
                            int iExpectedDataBytes;
                            // The payload length of the reply depends on the command, and RxData
                            // must have room for it (every caller here passes 256 bytes). A
                            // command with no case sets the error flag, yet one more byte is still
                            // read for the end check.
                            switch (Cmd)
                            {
                                case BootCommands.CMD_WRITE_PROG_64:
                                    {
                                        iExpectedDataBytes = 0;
                                        break;
                                    }
                                case BootCommands.CMD_WRITE_PROG_2:
                                    {
                                        iExpectedDataBytes = 0;
                                        break;
                                    }
                                case BootCommands.CMD_RETURN_ID:
                                    {
                                        iExpectedDataBytes = 16;
                                        break;
                                    }
                                case BootCommands.CMD_RETURN_FWID:
                                    {
                                        iExpectedDataBytes = 16;
                                        break;
                                    }
                                case BootCommands.CMD_READ_PROG_64:
                                    {
                                        iExpectedDataBytes = 64;
                                        break;
                                    }
						        case BootCommands.CMD_READ_PROG_2:
                                    {
                                        iExpectedDataBytes = 2;
                                        break;
                                    }
                                case BootCommands.CMD_LOCK_IN_BOOT:
                                    {
                                        iExpectedDataBytes = 0;
                                        break;
                                    }
                                case BootCommands.CMD_FLAG_PROGOK:
                                    {
                                        iExpectedDataBytes = 0;
                                        break;
                                    }
                                case BootCommands.CMD_EXECUTE:
                                    {
                                        iExpectedDataBytes = 0;
                                        break;
                                    }
                                case BootCommands.CMD_ERASE_PROG_1024:
                                    {
                                        iExpectedDataBytes = 0;
                                        break;
                                    }
                                default:
                                    {
                                        iExpectedDataBytes = 0;
                                        ErrFlag = true;
                                        break;
                                    }
                            }

                            //Read expected data bytes
                            if (iExpectedDataBytes > 0)
                            {
                                //Get expected data in return packet
                                for (int j = 0; j <= iExpectedDataBytes - 1; j++)
                                {
                                    // Unescaping works like this: a DLE read while not already
                                    // escaping is dropped by zeroing its slot and stepping j back,
                                    // and the next byte is stored in that slot as is, even if it
                                    // is DLE. For example, AA AA 05 yields the two bytes AA 05.
                                    // Escape bytes do not count toward iExpectedDataBytes.
                                    RxData[j] = (byte)mPicPort.ReadByte();
                                    if ((RxData[j] == (byte)ControlChars.DLE) && (DecodeFlag == false))
                                    {
                                        DecodeFlag = true;
                                        RxData[j] = (byte)0;
                                        j = j - 1;
                                    }
                                    else
                                    {
                                        DecodeFlag = false;
                                    }
                                }
                            }

                            //Check for end character
                            if (((byte)mPicPort.ReadByte()) != (byte)0xFE)
                            {
                                // The byte right after the payload must be ETX (0xFE); anything
                                // else marks failure.
                                ErrFlag = true;
                            }
                        }
                        else
                        {
                            ErrFlag = true;
                        }
                    }
                    else
                    {
                        ErrFlag = true;
                    }
                }


                // Reaching this point without an exception gives the inverse of ErrFlag. That
                // includes every CMD_EXECUTE send, since nothing is read for it.
                if (ErrFlag == true)
                {
                    functionReturnValue = false;
                }
                else
                {
                    functionReturnValue = true;
                }
            }
            catch
            {
                functionReturnValue = false;
            }

            return functionReturnValue;
        }

        /// <summary>
        /// Writes all Count bytes in one Write call, with no pause between bytes.
        /// </summary>
        private void WriteDelayedBytes(byte[] OutData, int Offset, int Count)
        {
            mPicPort.Write(OutData, Offset, Count);
        }

        /// <summary>
        /// Data is sent as given, with no check that it is 64 bytes long; only the 256-byte frame
        /// limit in RunPicCommand applies. The reply has no payload, so success means the device
        /// answered STX, GTX, ETX.
        /// </summary>
        public bool WriteDataBlock64(uint Address, byte[] Data)
        {
            bool functionReturnValue = false;
            byte[] RxData = new byte[256];

            if (RunPicCommand(BootCommands.CMD_WRITE_PROG_64, Address, Data, RxData) == true)
            {
                functionReturnValue = true;
            }
            else
            {
                functionReturnValue = false;
            }

            return functionReturnValue;
        }

        /// <summary>
        /// Sends just the address with an empty payload; true only for a STX, GTX, ETX reply.
        /// </summary>
        public bool EraseDataBlock1024(uint Address)
        {
            bool functionReturnValue = false;
            byte[] RxData = new byte[256];
            byte[] NoData = new byte[0];

            if (RunPicCommand(BootCommands.CMD_ERASE_PROG_1024, Address, NoData, RxData) == true)
            {
                functionReturnValue = true;
            }
            else
            {
                functionReturnValue = false;
            }

            return functionReturnValue;
        }

        /// <summary>
        /// Sends Data with CMD_WRITE_PROG_2 and, like WriteDataBlock64, expects a reply without
        /// payload; any exception also yields false.
        /// </summary>
        public bool WriteDataBlock2(uint Address, byte[] Data)
        {
            bool functionReturnValue = false;
            byte[] RxData = new byte[256];

            try
            {
                if (RunPicCommand(BootCommands.CMD_WRITE_PROG_2, Address, Data, RxData) == true)
                {
                    functionReturnValue = true;
                }
                else
                {
                    functionReturnValue = false;
                }
            }
            catch
            {
                functionReturnValue = false;
            }


            return functionReturnValue;
        }

        /// <summary>
        /// Returns a new 64-byte array copied from the front of the reply buffer, or null when the
        /// command fails.
        /// </summary>
        public byte[] ReadDataBlock64(uint Address)
        {
            byte[] RxData = new byte[256];
            byte[] Data = new byte[64];
            byte[] TxData = new byte[0];

            if (RunPicCommand(BootCommands.CMD_READ_PROG_64, Address, TxData, RxData) == true)
            {
                Array.Copy(RxData, 0, Data, 0, 64);
            }
            else
            {
                Data = null;
            }

            return Data;
        }

        /// <summary>
        /// Two-byte form of ReadDataBlock64; returns null on failure.
        /// </summary>
        public byte[] ReadDataBlock2(uint Address)
        {
            byte[] RxData = new byte[256];
            byte[] Data = new byte[2];
            byte[] TxData = new byte[0];

            if (RunPicCommand(BootCommands.CMD_READ_PROG_2, Address, TxData, RxData) == true)
            {
                Array.Copy(RxData, 0, Data, 0, 2);
            }
            else
            {
                Data = null;
            }

            return Data;
        }

        /// <summary>
        /// Sends the execute frame without reading a reply and ignores its result. It then pauses
        /// 500 ms and returns true in every case.
        /// </summary>
        public bool ExecuteUserCode()
        {
            byte[] RxData = new byte[256];
            byte[] TxData = new byte[0];

            RunPicCommand(BootCommands.CMD_EXECUTE, 0x00, TxData, RxData);

            Thread.Sleep(500);
            return true;
        }

        /// <summary>
        /// Sends CMD_FLAG_PROGOK with address 0 and no data; true only for a STX, GTX, ETX reply.
        /// </summary>
        public bool WriteProgrammedFlag()
        {
            byte[] RxData = new byte[256];
            byte[] TxData = new byte[0];
            bool functionReturnValue = false;

            if (RunPicCommand(BootCommands.CMD_FLAG_PROGOK, 0x00, TxData, RxData) == true)
            {
                functionReturnValue = true;
            }
            else
            {
                functionReturnValue = false;
            }

            return functionReturnValue;
        }

        /// <summary>
        /// Sends CMD_LOCK_IN_BOOT with address 0 and no data; false unless the reply is exactly
        /// STX, GTX, ETX.
        /// </summary>
        public bool LockInBootMode()
        {
            byte[] RxData = new byte[256];
            byte[] TxData = new byte[0];
            bool functionReturnValue = false;

            if (RunPicCommand(BootCommands.CMD_LOCK_IN_BOOT, 0x00, TxData, RxData) == true)
            {
                functionReturnValue = true;
            }
            return functionReturnValue;
        }

        /// <summary>
        /// Returns the 16-byte reply to CMD_RETURN_FWID, or null on failure.
        /// </summary>
        public byte[] GetFirmwareId()
        {
            byte[] RxData = new byte[256];
            byte[] Data = new byte[16];
            byte[] TxData = new byte[0];

            if (RunPicCommand(BootCommands.CMD_RETURN_FWID, 0x00, TxData, RxData) == true)
            {
                Array.Copy(RxData, 0, Data, 0, 16);
            }
            else
            {
                Data = null;
            }

            return Data;
        }
        
        /// <summary>
        /// Returns the 16-byte reply to CMD_RETURN_ID, or null on failure. GotoHighSpeedMode uses a
        /// non-null result to confirm the link after changing the baud rate.
        /// </summary>
        public byte[] GetBootloaderId()
        {
            byte[] RxData = new byte[256];
            byte[] Data = new byte[16];
            byte[] TxData = new byte[0];

            if (RunPicCommand(BootCommands.CMD_RETURN_ID, 0x00, TxData, RxData) == true)
            {
                Array.Copy(RxData, 0, Data, 0, 16);
            }
            else
            {
                Data = null;
            }

            return Data;
        }

        /// <summary>
        /// Sends a text command on the open port; WriteLine adds the port's NewLine after the
        /// explicit CR LF. Exceptions are not caught here, and true is returned whatever the device
        /// answers.
        /// </summary>
        public bool ResetToBootMode()
        {
            mPicPort.WriteLine("conf:mode boot\r\n");

            return true;
        }

        /// <summary>
        /// Checks for null first, so it can be queried after ClosePort.
        /// </summary>
        public bool IsPortOpen
        {
            get
            {
                if (mPicPort == null)
                    return false;
                return mPicPort.IsOpen;
            }
        }

        
        /// <summary>
        /// Sends a boot:port line with the given number, adding fast when HiSpeed is true, then
        /// waits about 3.1 s and reads one line. ResponseStr is empty on success and holds the
        /// received line when it lacks OK. It holds a fixed message when writing or reading throws,
        /// for example on a ReadLine timeout.
        /// </summary>
        public bool StartBypassMode(int Port, out string ResponseStr, bool HiSpeed)
        {
            bool functionReturnValue = true;
            try
            {
                string Str;
                if (HiSpeed == true)
                {
                    Str = "boot:port " + Port.ToString() + " fast" + "\r\n";
                }
                else
                {
                    Str = "boot:port " + Port.ToString() + "\r\n";
                }

                mPicPort.WriteLine(Str);

                System.Threading.Thread.Sleep(100);
                // Input from the first 100 ms after the command is thrown away before the longer
                // wait, so the line read later comes from after that point.
                mPicPort.DiscardInBuffer();

                System.Threading.Thread.Sleep(3000);

                string InStr = mPicPort.ReadLine();

                if (InStr.Contains("OK") == false)
                {
                    functionReturnValue = false;
                    ResponseStr = InStr;
                }
                else
                {
                    ResponseStr = "";
                }

            }
            catch
            {
                functionReturnValue = false;
                ResponseStr = "No response from device";
            }

            return functionReturnValue;
        }

        /// <summary>
        /// Writes two raw bytes, 0x00 then XBL, outside any frame, with no escaping and no reply
        /// read.
        /// </summary>
        public void ExitBypassMode()
        {
            byte[] Data = new byte[2];
            Data[0] = 0x00;
            Data[1] = (byte)ControlChars.XBL;

            mPicPort.Write(Data, 0, 2);
        }
        
        /// <summary>
        /// Sends the *RST text line; no answer is read and exceptions are not caught.
        /// </summary>
        public void ResetSystem()
        {
            string Str = "*RST\r\n";
            mPicPort.WriteLine(Str);
        }
        
        /// <summary>
        /// Sends boot:start, waits 1.5 s, then discards anything received in that time so the next
        /// command's reply starts clean.
        /// </summary>
        internal void StartBootloadSequence()
        { 
            //Reset
            string Str = "boot:start\r\n";
            mPicPort.WriteLine(Str);
            System.Threading.Thread.Sleep(1500);
            mPicPort.DiscardInBuffer();
        }
        
        /// <summary>
        /// The order matters: the port name and timeout are read before ClosePort nulls the port.
        /// The CMD_GOTO_HI_SPEED result is ignored, since that command has no reply case, and the
        /// port is reopened at 115200 baud. Success depends only on a bootloader ID read at the new
        /// speed.
        /// </summary>
        internal bool GotoHighSpeedMode()
        {
            byte[] RxData = new byte[256];
            byte[] TxData = new byte[0];
            bool functionReturnValue = false;

            RunPicCommand(BootCommands.CMD_GOTO_HI_SPEED, 0x00, TxData, RxData);
            string ComPort = mPicPort.PortName;
            int Timeout = mPicPort.ReadTimeout;
            ClosePort();
            OpenPort(ComPort, 115200, Timeout);

            byte[] RxData2 = GetBootloaderId();
            if (RxData2 != null)
            {
                functionReturnValue = true;
            }
            else
            {
                functionReturnValue = false;
            }
            return functionReturnValue;
        }

        /// <summary>
        /// Reopens at 19200 baud to send boot:fast as text, then reopens at 115200 baud. OpenPort
        /// results are ignored, so a failed reopen shows up only when the next command fails.
        /// </summary>
        internal void GotoHighSpeedExecuteMode()
        {
            string ComPort = mPicPort.PortName;
            int Timeout = mPicPort.ReadTimeout;
            ClosePort();
            OpenPort(ComPort, 19200, Timeout);
            string Str = "boot:fast\r\n";
            mPicPort.WriteLine(Str);
            ClosePort();
            OpenPort(ComPort, 115200, Timeout);
        }
    }
}
