/*
 * Runs terminal commands over a WinUsbDevice, either on the calling thread or on a background
 * reader thread that fills an AsyncResponseReader. OpenPort opens the device handle, picks the
 * packet header size from the OUT packet size and locks the device into USB mode. Close unlocks
 * and closes it. BeginTerminalCommand starts one of three reader threads by reader type: the ASCII
 * thread splits packets into lines at carriage returns until a '>' prompt, and the two binary
 * threads strip a length header and queue payload bytes until a short packet arrives. Each thread
 * writes the lowercased command, sets CommandSent, sets ResponseStarted on the first packet and
 * sets ResponseComplete in its finally block, adding failures to the shared mLastErrors list.
 * RunCommand, RunCommand_Binary and SetToBootloaderMode call the device's own send methods on the
 * calling thread instead.
 */
using Renmeza.Torridon.CommonIONameSpace;
using Renmeza.Torridon.WinUsb;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;

namespace Renmeza.Torridon.Terminal
{
    public class UsbComms : ITerminalComms
    {
        /// <summary>
        /// Chooses the packet length header for the binary reader threads: false means a one-byte
        /// length, true means a two-byte little-endian length. OpenPort resets it and sets it true
        /// when MaxOutPacketSize is above 64, so a 512-byte endpoint selects the two-byte header
        /// and a 64-byte endpoint keeps the one-byte header.
        /// </summary>
        public bool bufferSizeIs512 = false;

        /// <summary>
        /// Device used for all reads, writes and mode locking; assigned once in the constructor and
        /// never null after it succeeds.
        /// </summary>
        WinUsbDevice mUsbDevice;

        public UsbComms(WinUsbDevice UsbDevice, uint Timeout)
        {
            // A null device is rejected at once, so every other member can dereference mUsbDevice
            // without a check.
            if (UsbDevice == null)
            {
                throw new Exception("Could not create USB communication with no UsbDevice");
            }
            base.mTimeout = Timeout;
            mUsbDevice = UsbDevice;
            mLastErrors = new List<string>();
            // With this false, OpenPort takes the TorridonBin_LockUsbMode path rather than the
            // stream lock unless the flag is changed later.
            mSupportsStream = false;
        }

        void TerminalStreamCommandThread(object AsyncReaderObj)
        {
            bool firstPacket = true;
            
            // This is the reader BeginTerminalCommand stored in mAsyncReader and passed to the
            // thread, so flags set through either name land on the same object while the command
            // runs.
            AsyncResponseReader ParentReader = (AsyncResponseReader)AsyncReaderObj;
            byte[] Response;

            try
            {
                // The command is lowercased and ASCII-encoded before it is sent, so "Hello?" goes
                // out as the bytes of "hello?", and any non-ASCII character becomes '?'.
                byte[] asciiCommand = Encoding.ASCII.GetBytes(ParentReader.Command.ToLower());

                if (mUsbDevice.WriteData(asciiCommand))
                {
                    mAsyncReader.CommandSent = true; //Inform the parent thread that we're not writing any more data

                    while (true)
                    {
                        // A failed read or a null packet ends the response without marking an
                        // error; the finally block still completes the reader.
                        if ((mUsbDevice.ReadData(out Response) == false) || (Response == null )) break;

                        int headerSize;
                        int payloadSize;

                        if (bufferSizeIs512)
                        {
                            //new scheme - two byte header in first packet
                            headerSize = 2;
                            // Little-endian length: bytes 0x10 then 0x02 give 16 + 2 * 256 = 528.
                            // The header is read from every packet, not only the first.
                            payloadSize = Response[0] + (Response[1] * 256);
                        }
                        else
                        {
                            //old scheme - single byte header first packet only
                            headerSize = 1;
                            payloadSize = Response[0];
                        }

                        if (firstPacket)
                        {
                            firstPacket = false;
                            ParentReader.ResponseStarted = true; //Stops turn off on timeout
                            // The first queued byte is the header width, 1 or 2, so the consumer
                            // can tell which length scheme the following bytes came from.
                            ParentReader.BinaryQueue.Enqueue((byte)(headerSize & 0xff)); //header
                        }

                        //Is this the last packet in the response?
                        if (payloadSize < mUsbDevice.MaxOutPacketSize - headerSize)
                        {
                            // Only the payloadSize bytes are queued, not the padding after them.
                            for (int ptr = headerSize; ptr < Response.Length && ptr < headerSize + payloadSize; ptr++)
                            {
                                // With a 2-byte header and payloadSize 10, bytes 2 through 11 are
                                // queued, which is exactly 10 bytes; the Response.Length bound
                                // keeps a short packet from overrunning.
                                ParentReader.BinaryQueue.Enqueue(Response[ptr]);
                            }

                            // A packet whose payload is smaller than the packet room ends the
                            // reply. With 64-byte packets and a 1-byte header, a payload of 62
                            // ends it and a payload of 63 means more packets follow.
                            break;
                        }
                        else //no just end data
                        {
                            // In a full packet every byte after the header is queued, whatever
                            // payloadSize says.
                            for (int ptr = headerSize; ptr < Response.Length; ptr++)
                            {
                                ParentReader.BinaryQueue.Enqueue(Response[ptr]);
                            }
                        }
                    }
                }
                else
                {
                    // A failed write is reported as TIMEOUT on the reader and in mLastErrors, and
                    // no packet is read.
                    ParentReader.Error = "TIMEOUT"; ;
                    mLastErrors.Add("Errors:TIMEOUT");
                }
            }
            catch (System.IO.IOException)
            {
                ParentReader.Error = "TIMEOUT"; ;
                mLastErrors.Add("Errors:TIMEOUT");
            }
            catch
            {
                //Silently ignore disconnects or other errors in low level comms as this may be a switchppo disconnecting the
                //device. Parent process will poll port status and handle reconnect.
            }
            finally
            {
                // One further packet is read and thrown away whether or not the response ended
                // cleanly; any exception from that read is ignored.
                try
                {
                    if ( mUsbDevice.ReadData(out Response))
                    {
                        Response = null;
                    }
                }
                catch { }

                    Thread.Sleep(30); //Leave some time for the device to recover from comms glitches.

                if (ParentReader != null)
                {
                    // ResponseComplete is set on every path, including errors, so whoever waits on
                    // the reader sees the command end.
                    ParentReader.ResponseComplete = true;
                }
            }
        }

        /// <summary>
        /// Builds lowercase two-digit hex with a newline after the 2nd byte and then after every
        /// sixth byte: eight bytes 0xaa..0xhh give "aabb\n" followed by the next six pairs and
        /// "\n". A null array throws on ba.Length.
        /// </summary>
        public static string ByteArrayToString(byte[] ba)
        {
            int cnt = 0;
            StringBuilder hex = new StringBuilder(ba.Length * 2);
            foreach (byte b in ba)
            {
                hex.AppendFormat("{0:x2}", b);

                // cnt is the zero-based byte index; (cnt - 1) % 6 is 0 at indexes 1, 7, 13 and so
                // on. At index 0 it is -1 in C#, so no newline follows the first byte.
                if (cnt == 1 || (cnt-1) % 6 == 0)
                {
                    hex.Append("\n");
                }

                cnt++;
            }

            return hex.ToString();
        }

        /// <summary>
        /// Same packet framing as the stream reader thread, but it also counts payload bytes for
        /// tracing and reports non-IO exceptions as UNKNOWN rather than ignoring them.
        /// </summary>
        void TerminalBinCommandThread(object AsyncReaderObj)
        {
            bool firstPacket = true;
            AsyncResponseReader ParentReader = (AsyncResponseReader)AsyncReaderObj;
            // Counts only payload bytes queued, not the leading header-width byte, so a reply of
            // one 10-byte packet traces 10.
            int payloadTotal = 0;
            byte[] Response;

            try
            {
                byte[] asciiCommand = Encoding.ASCII.GetBytes(ParentReader.Command.ToLower());

                if (mUsbDevice.WriteData(asciiCommand))
                {
                    mAsyncReader.CommandSent = true; //Inform the parent thread that we're not writing any more data

                    while (true)
                    {
                        if ((mUsbDevice.ReadData(out Response) == false) || (Response == null)) break;

                        int headerSize;
                        int payloadSize;

                        if (bufferSizeIs512) {
                            //new scheme - two byte header in first packet
                            headerSize = 2;
                            payloadSize = Response[0] + (Response[1] * 256);
                        } else {
                            //old scheme - single byte header first packet only
                            headerSize = 1;
                            payloadSize = Response[0];
                        }

                        if (firstPacket)
                        {
                            firstPacket = false;
                            ParentReader.ResponseStarted = true; //Stops turn off on timeout
                            ParentReader.BinaryQueue.Enqueue((byte)(headerSize & 0xff)); //header
                        }

                        //Is this the last packet in the response?
                        if (payloadSize < mUsbDevice.MaxOutPacketSize - headerSize)
                        {
                            for (int ptr = headerSize; ptr < Response.Length && ptr < headerSize + payloadSize; ptr++)
                            {
                                ParentReader.BinaryQueue.Enqueue(Response[ptr]);
                                payloadTotal += 1;
                            }

                            break;
                        }
                        else //no just end data
                        {
                            for (int ptr = headerSize; ptr < Response.Length; ptr++)
                            {
                                ParentReader.BinaryQueue.Enqueue(Response[ptr]);
                                payloadTotal += 1;
                            }
                            
                        }
                    }
                }
                else
                {
                    ParentReader.Error = "TIMEOUT"; ;
                    mLastErrors.Add("Errors:TIMEOUT");
                }
            }
            catch (System.IO.IOException)
            {
                ParentReader.Error = "TIMEOUT";
                mLastErrors.Add("Errors:TIMEOUT");
            }
            catch
            {
                // Any exception other than an IOException, such as a disconnect during the read,
                // is reported on the reader before the finally block completes it.
                ParentReader.Error = "UNKNOWN"; 
                mLastErrors.Add("Errors:UNKNOWS exception");
            }
            finally
            {
                try
                {
                    if (mUsbDevice.ReadData(out Response))
                    {
                        Response = null;
                    }
                }
                catch { }

                Thread.Sleep(30); //Leave some time for the device to recover from comms glitches.
                ParentReader.ResponseComplete = true;

                // The total is traced after ResponseComplete is set, so it can appear after the
                // consumer has already seen the reply end.
                Trace.TraceInformation("TOTAL-BIN-BYTES: " + payloadTotal);
            }
        }

        void TerminalCommandThread(object AsyncReaderObj)
        {
            // Counts ASCII packets received; the count is not used for any decision in this
            // method.
            int recPackets = 0;
            bool firstPacket = true;
            AsyncResponseReader ParentReader = (AsyncResponseReader)AsyncReaderObj;

            try
            {
                byte[] asciiCommand = Encoding.ASCII.GetBytes(ParentReader.Command.ToLower());

                if (mUsbDevice.WriteData(asciiCommand))
                {
                    mAsyncReader.CommandSent = true; //Inform the parent thread that we're not writing any more data
                    
                    while (true) 
                    {
                        byte[] TerminalResponse;

                        if ((mUsbDevice.ReadData(out TerminalResponse) == false) || (TerminalResponse == null) ) break;

                        if (firstPacket)
                        {
                            firstPacket = false;
                            ParentReader.ResponseStarted = true; //Stops turn off on timeout
                        }

                        // Each packet is decoded as ASCII separately, so a line split across two
                        // packets is handled as two pieces.
                        string TerminalResponseAscii = Encoding.ASCII.GetString(TerminalResponse);
                        recPackets++;
                        // new char[1] holds a single '\0', so this trims NUL padding from both
                        // ends of the packet text.
                        TerminalResponseAscii = TerminalResponseAscii.Trim(new char[1]);

                        // A packet that starts with '>' after trimming is taken as the device
                        // prompt and ends the reply; its text is not queued.
                        if ((TerminalResponseAscii.Length > 0) && (TerminalResponseAscii[0] == '>')) break; //Prompt indicates end of response

                        //There could be multiple responses in this packet...
                        int pos = TerminalResponseAscii.IndexOf('\r');
                        // Each '\r' ends one line. For "ok\r\n" the line "ok" is queued at pos 2,
                        // and because 2 is not below 4 - 2 the loop stops, so the trailing "\n" is
                        // dropped.
                        while (pos != -1)
                        {
                            string line = TerminalResponseAscii.Substring(0, pos);
                            if (mAsyncReader.ParseMode == ReaderParseMode.StripTerminalAddress)
                            {
                                // In StripTerminalAddress mode, a line for which
                                // IsArrayControllerDisconnect returns false replaces all earlier
                                // errors with "Port not responding", sets TIMEOUT and queues an
                                // empty string in its place.
                                if (!IsArrayControllerDisconnect(line))
                                {
                                    mAsyncReader.Error = "TIMEOUT";
                                    mLastErrors.Clear();
                                    mLastErrors.Add("Port not responding");
                                    line = "";
                                }
                                else
                                {
                                    line = StripPortAddress(line);
                                }
                            }
                            
                            mAsyncReader.TerminalQueue.Enqueue(line);

                            if (pos < (TerminalResponseAscii.Length - 2))
                            {
                                // Removes the line and its '\r' and searches the rest; "a\rb\r"
                                // queues "a", leaves "b\r", queues "b", then stops.
                                TerminalResponseAscii = TerminalResponseAscii.Remove(0, pos + 1); //Strip that repsonse 
                                pos = TerminalResponseAscii.IndexOf('\r');
                            }
                            else break;
                        }
                    }
                }
                else //Send command failed
                {
                    ParentReader.Error = "TIMEOUT"; ;
                    mLastErrors.Add("Errors:TIMEOUT");
                }

                // Returning here still runs the finally block, which sleeps and then marks the
                // reader complete.
                return; //ALL OK
            }
            catch (System.IO.IOException ex)
            {
                ParentReader.Error = "TIMEOUT"; ;
                mLastErrors.Add("Errors:TIMEOUT");
                return;
            }
            catch (Exception ex)
            {
                // Anything other than an IOException is reported on the reader as an error. The
                // finally block still marks the reply complete.
                ParentReader.Error = "UNKNOWN";
                mLastErrors.Add("Unexpected exception: " + ex.Message);
            }
            finally
            {
                Thread.Sleep(30); //Leave some time for the device to recover from comms glitches.
                ParentReader.ResponseComplete = true;
            }
        }

        /// <summary>
        /// Runs a binary command on the calling thread with a temporary read timeout. It returns
        /// true only when the send succeeds and the original timeout is restored without an
        /// exception; otherwise the reasons are in mLastErrors.
        /// </summary>
        public bool RunCommand_Binary(string Command, int Timeout, out byte[] Response, WinUsbDevice.ProgressCallBack ProgUpdate)
        {
            bool exception = false;
            int origTimeout = -1;
            Response = null;

            try
            {
                mLastErrors.Clear();

                // origTimeout stays -1 until the current timeout has been read, which tells the
                // finally block whether there is anything to restore.
                origTimeout = (int)mUsbDevice.ReadTimeout;
                if (Timeout != origTimeout)
                {
                    mUsbDevice.ReadTimeout = (uint)Timeout;
                }

                if (mUsbDevice.SendTerminalCommand_Binary(Command, out Response, ProgUpdate) == false)
                {
                    // A false result from the device is turned into an exception so that its
                    // message lands in mLastErrors through the general catch.
                    throw new Exception("Command failed to return valid data");
                }

            }
            catch (System.IO.IOException ex)
            {
                mLastErrors.Add("Errors:TIMEOUT");
                exception = true;
            }
            catch (Exception ex)
            {
                mLastErrors.Add(ex.Message);
                exception = true;
            }
            finally
            {
                try
                {
                    if (origTimeout != -1)
                    {
                        // Restores the device's own read timeout so later reads are not left with
                        // this command's value; a failure here also makes the method return false.
                        mUsbDevice.ReadTimeout = (uint)origTimeout;
                    }
                }
                catch (Exception ex)
                {
                    mLastErrors.Add(ex.Message);
                    exception = true;
                }
            }

            if (exception == false)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Returns true only from the two early returns inside the using block, which still dispose
        /// the lock; every other path returns false with a message in mLastErrors.
        /// </summary>
        public override bool OpenPort()
        {
            bool worked = false;
            // Reset first so that a failed open does not keep the header scheme of an earlier
            // device.
            bufferSizeIs512 = false;

            using (TerminalCommsLock locker = new TerminalCommsLock(this))
            {
                try
                {
                    mLastErrors.Clear();
                    if (mUsbDevice.Handle == null)
                    {
                        // Only a fresh open chooses between stream and normal USB lock and records
                        // commonIO as mbootloadIO.
                        if (mUsbDevice.Open())
                        {
                            bufferSizeIs512 = (mUsbDevice.MaxOutPacketSize > 64);
                            bool lockRes;
                            if (mSupportsStream)
                            {
                                lockRes = mUsbDevice.TorridonBin_LockUsbMode_Stream();
                            }
                            else
                            {
                                lockRes = mUsbDevice.commonIO.TorridonBin_LockUsbMode();
                            }

                            if (lockRes)
                            {
                                mbootloadIO = mUsbDevice.commonIO;
                                return true;
                            }
                            else
                            {
                                mLastErrors.Add("ERROR: Unable to lock device to USB mode");
                            }
                        }
                        else
                        {
                            mLastErrors.Add("ERROR: Failed to open device handles");
                        }

                    }
                    else
                    {
                        // If the handle is already open, the device is only relocked in normal USB
                        // mode, whatever mSupportsStream is, and mbootloadIO is left as it was.
                        bufferSizeIs512 = (mUsbDevice.MaxOutPacketSize > 64);
                        if (mUsbDevice.commonIO.TorridonBin_LockUsbMode())
                        {
                            return true;
                        }
                        else
                        {
                            mLastErrors.Add("ERROR: Unable to lock device to USB mode");
                        }
                    }
                }
                catch
                {
                    worked = false;
                    mLastErrors.Add("ERROR: Crashed while opening the USB connection");
                }
            }

            return worked;
        }

        /// <summary>
        /// Unlocks USB mode before closing so the unlock command can still reach the device;
        /// nothing happens when no handle is open.
        /// </summary>
        public override void Close()
        {
            using (TerminalCommsLock locker = new TerminalCommsLock(this))
            {
                if (mUsbDevice.Handle != null)
                {
                    mUsbDevice.TorridonBin_UnlockUsbMode();
                    
                    mUsbDevice.Close();
                }
            }
        }

        /// <summary>
        /// Sends "hello?" and counts the link as working only when the first reply line is longer
        /// than five characters. A failure, an empty reply or any exception gives false.
        /// </summary>
        public override bool CheckComms()
        {
            try
            {
                SynchronousResponseReader ret = RunCommand("hello?");

                if (ret.Success)
                {
                    if (ret.TerminalResponse != null && ret.TerminalResponse.Count >= 1 && ret.TerminalResponse[0].Length > 5)
                    {
                        return true;
                    }
                    else
                        return false;
                }
                else
                {
                    return false;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Sends a command on the calling thread and returns a new synchronous reader carrying
        /// either the reply lines or an error. It throws if the previous synchronous reader is
        /// neither Complete nor Closed.
        /// </summary>
        public override SynchronousResponseReader RunCommand(string Command)
        {
            List<string> Response;

            if (mSyncReader != null)
            {
                if ((mSyncReader.Status != ReaderStatus.Complete) && (mSyncReader.Status != ReaderStatus.Closed))
                {
                    throw new Exception("A command is already being sent to the device");
                }
            }

            // The reader is replaced before mLastErrors is cleared, so a rejected call above keeps
            // both the old reader and the old errors.
            mSyncReader = new SynchronousResponseReader(Command, ReaderType.TerminalAscii, ReaderParseMode.Default);
            try
            {
                mLastErrors.Clear();

                // The Timeout property of this object is copied to the device only when it
                // differs, so the device keeps that value after the command.
                if (Timeout != mUsbDevice.ReadTimeout)
                {
                    mUsbDevice.ReadTimeout = Timeout;
                }

                Trace.TraceInformation("COMMAND: " + Command + "(USB)");

                if (mUsbDevice.SendTerminalCommand(Command, out Response) == false)
                {
                    // A false send is reported as TIMEOUT and returned at once, leaving
                    // CommandSent and ResponseRecieved unset.
                    mSyncReader.Error = "TIMEOUT"; ;
                    mLastErrors.Add("ERROR:TIMEOUT");

                    return mSyncReader;
                }

                mSyncReader.CommandSent = true;
                mSyncReader.ResponseRecieved = true;
                mSyncReader.TerminalResponse = Response;
            }
            catch (System.IO.IOException ex)
            {
                mSyncReader.Error = "TIMEOUT";
                mLastErrors.Add("Errors:TIMEOUT");
            }
            catch (Exception ex)
            {
                mSyncReader.Error = ex.Message;
                mLastErrors.Add(ex.Message);
            }

            return mSyncReader;
        }

        /// <summary>
        /// Only one asynchronous command may exist until its reader reports Closed. The reader is
        /// stored in mAsyncReader before the thread starts, because the thread functions also write
        /// to mAsyncReader directly.
        /// </summary>
        public override AsyncResponseReader BeginTerminalCommand(string Command, ReaderType ReadType, ReaderParseMode ParseMode)
        {
            if (mAsyncReader != null)
            {
                if (mAsyncReader.GetAsyncReaderStatus() != ReaderStatus.Closed)
                {
                    throw new Exception("A command is already in progress");
                }
            }

            AsyncResponseReader newReader = new AsyncResponseReader(Command, ReadType, ParseMode);
            mAsyncReader = newReader; //Set up new reader for response from asynch thread
 

            if (ReadType == ReaderType.TerminalAscii)
            {
                Thread RecieveThread = new Thread(new ParameterizedThreadStart(TerminalCommandThread));
                // Background threads do not keep the process alive if it exits while a device read
                // is blocked.
                RecieveThread.IsBackground = true;
                RecieveThread.Name = "TerminalReader";
                RecieveThread.Start(mAsyncReader);
            }
            else if (ReadType == ReaderType.TerminalBinary)
            {
                Thread RecieveThread = new Thread(new ParameterizedThreadStart(TerminalBinCommandThread));
                RecieveThread.IsBackground = true;
                RecieveThread.Name = "TerminalBinaryReader";
                RecieveThread.Start(mAsyncReader);
            }
            else if (ReadType == ReaderType.StreamBinary)
            {
                Thread RecieveThread = new Thread(new ParameterizedThreadStart(TerminalStreamCommandThread));
                RecieveThread.IsBackground = true;
                RecieveThread.Name = "TerminalBinaryStreamReader";
                RecieveThread.Start(mAsyncReader);
            }

            // For a reader type other than the three handled above, no thread is started and the
            // reader is returned without anything ever filling it.
            return newReader;
        }

        /// <summary>
        /// Sends "conf mode:boot" on the calling thread, under the same busy check as RunCommand,
        /// and returns the device's send result; any exception gives false.
        /// </summary>
        public override bool SetToBootloaderMode()
        {
            string command = "conf mode:boot";

            if (mSyncReader != null)
            {
                if ((mSyncReader.Status != ReaderStatus.Complete) && (mSyncReader.Status != ReaderStatus.Closed))
                {
                    throw new Exception("A command is already being sent to the device");
                }
            }
            
            // The new reader only marks the synchronous slot as in use; the send result is
            // returned directly and not stored on it.
            mSyncReader = new SynchronousResponseReader(command, ReaderType.TerminalAscii, ReaderParseMode.Default);
            try
            {
                mLastErrors.Clear();
                return mUsbDevice.SendTerminalCommand(command);
            }
            catch
            {
                return false;
            }
        }

       
        /// <summary>
        /// Backed by mTimeout, which the constructor sets; RunCommand copies it to the device read
        /// timeout before each send.
        /// </summary>
        public override uint Timeout
        {
            get { return mTimeout; }
            set { mTimeout = value; }
        }

        public override bool IsPortOpen
        {
            get
            {
                // Checking the handle under the comms lock keeps this from reading it while
                // OpenPort or Close holds the same lock.
                using (TerminalCommsLock locker = new TerminalCommsLock(this))
                {
                    if (mUsbDevice.Handle != null)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
        }

        public WinUsbDevice UsbDevice
        {
            get { return mUsbDevice; }
        }

        /// <summary>
        /// Nested abstract subclass of CommonIOAbstract that declares no members of its own.
        /// </summary>
        public abstract class UsBCommsIO : CommonIOAbstract
        {
        }


    }
}
