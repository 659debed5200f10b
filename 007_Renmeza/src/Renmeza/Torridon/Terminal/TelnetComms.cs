using System;
using System.Net.Sockets;
using System.Text;
using System.Net;
using System.Threading;

namespace Renmeza.Torridon.Terminal
{
    /// <summary>
    /// Terminal link over a TCP socket. Each command is sent with CR LF, its echo line is read and
    /// dropped, and the reply lines are collected until the device prompt '&gt;' arrives.
    /// </summary>
    public class TelnetComms
        : ITerminalComms
    {
        IPAddress mIpAddr;
        Socket mSocket;
        IPEndPoint mEndPoint;
        NetworkStream mTelnetPort;
        int mPort;

        /// <summary>
        /// Timeout is in milliseconds and becomes the stream read and write timeout when the port
        /// opens. A name that is not an IP address is resolved through DNS, and the first address
        /// returned is used. If DNS returns no address, mIpAddr stays null and OpenPort will then
        /// fail.
        /// </summary>
        public TelnetComms(string Target, int Port, uint Timeout)
        {
            mTimeout = Timeout;
            if (Target == null)
            {
                throw new Exception("Could not create Telnet communication with no Target");
            }

            //If it is a valid IP address use it as is, otherwise try to resolve it from a name
            if(!IPAddress.TryParse(Target, out mIpAddr))
            {
                IPAddress[] addresses = Dns.GetHostAddresses(Target);
                if (addresses != null && addresses.Length > 0)
                    mIpAddr = addresses[0];
            }

            mPort = Port;
            mLastErrors = new System.Collections.Generic.List<string>();

            mSupportsStream = false;
        }

        /// <summary>
        /// Reads and throws away every byte that has already arrived, so an old reply is not taken
        /// for the answer to the next command. It does not wait for bytes that are still on their
        /// way.
        /// </summary>
        private void DiscardInBuffer()
        {
            while (mTelnetPort.DataAvailable)
            {
                mTelnetPort.ReadByte();
            }
        }

        /// <summary>
        /// The byte count comes from the string length. ASCII gives one byte per character, so the
        /// two counts match. The 100 ms pause gives the device time to echo before anything is
        /// read.
        /// </summary>
        private void WriteString (string SendStr)
        {
            byte[] data = Encoding.ASCII.GetBytes(SendStr);
            mTelnetPort.Write(data, 0, SendStr.Length);
            Thread.Sleep(100);
        }

        /// <summary>
        /// Reads one byte at a time until StopChar arrives or the stream ends, and drops StopChar
        /// itself. Returns null when nothing came before the stop. A read timeout or any other
        /// failure comes out as a bare IOException, which callers treat as TIMEOUT.
        /// </summary>
        private string ReadTo(char StopChar)
        {
            byte[] ReadChar = new byte[1];
            System.Collections.Generic.List<byte> CharStack = new System.Collections.Generic.List<byte>();
            int NoOfReadBytes;
            byte[] CharArray;

            while (true)
            {
                try
                {
                    NoOfReadBytes = mTelnetPort.Read(ReadChar, 0, 1);
                    if (ReadChar[0] == StopChar || NoOfReadBytes == 0)
                    {
                        break;
                    }
                    CharStack.Add(ReadChar[0]);
                }
                catch
                {
                    throw new System.IO.IOException();
                }
            }

            if (CharStack.Count > 0)
            {
                CharArray = new byte[CharStack.Count];
                CharStack.CopyTo(CharArray);
            }
            else
            {
                CharArray = null;
            }

            if (CharArray != null)
            {
                return Encoding.ASCII.GetString(CharArray);
            }

            return null;
        }

        /// <summary>
        /// Returns whatever is already buffered without blocking, or null if nothing is buffered.
        /// The thread loop joins this onto its string; appending null adds nothing.
        /// </summary>
        private string ReadAllAvail()
        {
            byte[] ReadChar = new byte[1];
            System.Collections.Generic.List<byte> CharStack = new System.Collections.Generic.List<byte>();
            int NoOfReadBytes;
            byte[] CharArray;

            try
            {
                while (mTelnetPort.DataAvailable)
                {
                    NoOfReadBytes = mTelnetPort.Read(ReadChar, 0, 1);
                    if ( NoOfReadBytes == 0)
                    {
                        break;
                    }
                    CharStack.Add(ReadChar[0]);
                }

                if (CharStack.Count > 0)
                {
                    CharArray = new byte[CharStack.Count];
                    CharStack.CopyTo(CharArray);
                }
                else
                {
                    CharArray = null;
                }
            }
            catch
            {
                throw new System.IO.IOException();
            }

            if (CharArray != null)
            {
                return System.Text.Encoding.ASCII.GetString(CharArray);
            }

            return null;
        }

        //NOTE:does not work with partial lines - ie after an '\r' but before a '\n'
        private bool DiscardNextLine( string ExpectedLine)
        {
            try
            {
                // ReadLine leaves the '\r' on the line. The Trim calls below remove it before the
                // compare.
                string Line = ReadLine();

                // A null ExpectedLine, or a line holding only "\r", is accepted without comparing.
                if (ExpectedLine == null || Line == "\r")
                    return true;

                // A mismatch is thrown and then caught below, so every failure, a timeout
                // included, comes back as false and is never thrown to the caller.
                if (Line.Trim() == ExpectedLine.Trim()) {
                    return true;
                }
                else
                {
                    throw new Exception("Discarded line does not match expected");
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// The TrimEnd result is not assigned, so the returned line still ends in '\r' if one was
        /// sent. Returns null on an empty line or at the end of the stream.
        /// </summary>
        private string ReadLine()
        {
            string ReadStr = null;
            ReadStr = ReadTo('\n');
            if (ReadStr != null)
                ReadStr.TrimEnd(new char[] { '\r' });

            return ReadStr;
        }


        /// <summary>
        /// This thread is used to monitor terminal responses. It will post deta to the TerminalQueue on the AsyncReader
        /// </summary>
        /// <param name="AsyncReaderObj">AsyncReader used for this reader</param>
        private void TerminalCommandThread(Object AsyncReaderObj)
        {
            // Two waits apply. Until the first reply line, the loop waits up to the port timeout.
            // After the first line it waits MaxTimeWithoutData ms (500) between pieces of data.
            // Each empty poll adds 100 ms. For example, with a 2000 ms timeout the loop gives up
            // after about 21 empty polls before any reply.
            string ReadStr = "";
            int TimeWithoutData = 0;
            int MaxTimeWithoutData = 500;    //give enough time for MKFs which block in comms
            int PortTimeout = (int)mTimeout;
            int lastCRoffset = -1;
            bool AwaitingMoreData = true;
            bool FirstLine = true;

            AsyncResponseReader Handle = (AsyncResponseReader)AsyncReaderObj;

            try
            {
                // The same mLastErrors list is used by every call on this object, so an async
                // command clears errors left by an earlier command.
                mLastErrors.Clear();

                mTelnetPort.ReadTimeout = (int)(mTimeout);

                // force the socket to flush.
                DiscardInBuffer();

                //Send command POST ECHO
                WriteString(Handle.Command + "\r\n");
                // CommandSent is set as soon as the write returns, even if the echo check that
                // follows fails.
                Handle.CommandSent = true;

                //look for echo on separate line
                if (!DiscardNextLine(Handle.Command + "\r\n"))
                {
                    mLastErrors.Add("ERROR:BAD ECHO");
                }

                try
                {
                    while (AwaitingMoreData)
                    {
                        //Attempt to read the message
                        int PreviousLength = ReadStr.Length;
                        ReadStr += ReadAllAvail();
                        // The buffer is split at '\r'. Each complete line is trimmed and queued.
                        // The loop ends once the text left over starts with the '>' prompt,
                        // ignoring CR and LF.
                        if (ReadStr != null && ReadStr.Length > PreviousLength)
                        {
                            TimeWithoutData = 0;
                            lastCRoffset = ReadStr.IndexOf('\r');   //Start of first character after CR
                            bool AwaitingLine = false;

                            do
                            {
                                // No CR in the buffer. If a '>' is present, the text in front of
                                // it is the last line. If not, more bytes are needed.
                                if (lastCRoffset == -1)
                                {
                                    //Check for prompt indicating response completion
                                    lastCRoffset = ReadStr.IndexOf('>');
                                    if (lastCRoffset != -1)
                                    {
                                        AwaitingMoreData = false;
                                        //First non-blank line string (before CR)
                                        string NextString = ReadStr.Substring(0, lastCRoffset);
                                        NextString = NextString.Trim();
                                        NextString = NextString.Trim(new char[] { '\r', '\n' });

                                        ReadStr = "";
                                        if (NextString == null)
                                        {
                                            NextString = "";
                                        }
                                        // In StripTerminalAddress mode, a line that
                                        // IsArrayControllerDisconnect rejects is reported as
                                        // TIMEOUT and queued as an empty string.
                                        if (Handle.ParseMode == ReaderParseMode.StripTerminalAddress)
                                        {
                                            if (!IsArrayControllerDisconnect(NextString))
                                            {
                                                Handle.Error = "TIMEOUT";
                                                mLastErrors.Clear();
                                                mLastErrors.Add("Port not responding");
                                                NextString = "";
                                            }
                                            else
                                                NextString = StripPortAddress(NextString);
                                        }

                                        // A null TerminalQueue ends the thread early. The finally
                                        // block still marks the reader complete.
                                        if (Handle.TerminalQueue == null)
                                        {
                                            return;
                                        }
                                        Handle.TerminalQueue.Enqueue(NextString);

                                        /*The first line contains the compeletion prompt. Therefore if this is our first line we are done. Without this
                                          code we would exit main loop with awaitingmoredata still true and an incorrect 'TIMEOUT' response*/
                                        if (FirstLine)
                                        {
                                            FirstLine = false;
                                            Handle.ResponseStarted = true;
                                        }
                                    }
                                    else
                                    {
                                        //Neither a complete line nor the prompt yet, keep reading
                                        AwaitingLine = true;
                                    }
                                    break;
                                }

                                //Otherwise non-blank line string (before CR)
                                string NextLine = ReadStr.Substring(0, lastCRoffset);
                                if (NextLine == null)
                                {
                                    NextLine = "";
                                }

                                //Now remove old string up to and including carriage return/newline
                                ReadStr = ReadStr.Remove(0, lastCRoffset + 1);

                                NextLine = NextLine.Trim();
                                NextLine = NextLine.Trim(new char[] { '\r', '\n' });

                                if (Handle.TerminalQueue == null)
                                {
                                    return;
                                }

                                Handle.TerminalQueue.Enqueue(NextLine);

                                //If this is the first line since command was sent indicate command response started
                                if (FirstLine)
                                {
                                    FirstLine = false;
                                    Handle.ResponseStarted = true;
                                }

                                lastCRoffset = ReadStr.IndexOf('\r');   //Start of first character after CR

                            } while (ReadStr.Trim(new char[] { '\r', '\n' }).Length <= 0 || (ReadStr.Trim(new char[] { '\r', '\n' })[0] != '>'));

                            // Leaving the do-loop by break because no line was complete keeps the
                            // outer loop reading. Any other exit means the prompt was seen.
                            if (!AwaitingLine)
                            {
                                AwaitingMoreData = false;
                            }

                        }
                        else    //if no response see if we should still be waiting
                        {
                            // A silence after the response has started uses the shorter 500 ms
                            // limit.
                            if (!Handle.ResponseStarted)
                            {
                                if (TimeWithoutData > PortTimeout)
                                {
                                    Handle.Error = "TIMEOUT";
                                    break;
                                }
                            }
                            else
                            {
                                if (TimeWithoutData > MaxTimeWithoutData)
                                {
                                    Handle.Error = "TIMEOUT";
                                    break;
                                }
                            }

                            Thread.Sleep(100);
                            TimeWithoutData += 100;
                        }

                    }

                    // Bytes that arrive after the prompt are dropped, so the next command starts
                    // with an empty buffer.
                    DiscardInBuffer();
                }
                catch (System.IO.IOException)
                {
                    //Command timed out
                    DiscardInBuffer();
                    Handle.CommandSent = true;
                    Handle.ResponseStarted = true;
                    Handle.Error = "TIMEOUT";
                }

                catch (System.NullReferenceException)
                {
                    //Port closed while we where trying to discard bytes
                    DiscardInBuffer();
                    Handle.CommandSent = true;
                    Handle.ResponseStarted = true;
                    Handle.Error = "READER CLOSED";
                }

                catch
                {
                    DiscardInBuffer();
                    Handle.CommandSent = true;
                    Handle.ResponseStarted = true;
                    Handle.Error = "NO RESPONSE";
                }

            }
            catch (System.IO.IOException)
            {
                //Command timed out
                DiscardInBuffer();
                Handle.CommandSent = true;
                Handle.ResponseStarted = true;
                Handle.Error = "TIMEOUT";
            }
            //Other errors
            catch (Exception e)
            {
                Handle.ResponseStarted = true;
                Handle.CommandSent = true;
                Handle.Error = e.Message;
            }
            finally
            {
                // ResponseComplete is always set, whatever happened above, so pollers never wait
                // forever.
                Handle.ResponseComplete = true;
            }
        }


        /////////////////////////////////////
        /// OVERRIDES ///////////////////////
        /////////////////////////////////////


        public override bool OpenPort()
        {
            bool Success = true;
            // Any existing stream and socket are closed first, so opening twice reconnects instead
            // of leaking a socket.
            using (new TerminalCommsLock(this))
            {
                try
                {
                    mLastErrors.Clear();
                    if (mTelnetPort != null)
                    {
                        mTelnetPort.Close();
                        mTelnetPort = null;
                    }
                    if (mSocket != null)
                    {
                        mSocket.Close();
                        mSocket = null;
                    }
                    // Creating Socket object
                    mSocket = new Socket(AddressFamily.InterNetwork,
                                               SocketType.Stream, ProtocolType.Tcp);

                    // Specifing EndPoint (IP Address & Port on that IP Address)
                    mEndPoint = new IPEndPoint(mIpAddr, mPort);

                    // To avoid CPU's continuous polling instead of blocking call

                    //Added this timeout after getting hanging issues when connecting to Com5SA
                    if (mSocket.BeginConnect(mEndPoint, null, null).AsyncWaitHandle.WaitOne(6000, true))
                    {
                        // Creating Stream
                        mTelnetPort = new NetworkStream(mSocket);

                        mTelnetPort.ReadTimeout = (int)mTimeout;
                        mTelnetPort.WriteTimeout = (int)mTimeout;

                        // Waits 1.5 s after connecting before the first command is sent.
                        Thread.Sleep(1500);
                    }
                    else
                    {
                        mSocket.Close();
                        Success = false;
                        mLastErrors.Add("ERROR: Timed out while opening socket");
                    }
                }
                catch
                {
                    Success = false;
                    mLastErrors.Add("ERROR: Crashed while opening port");
                }
            }
            return Success;
        }

        public override bool IsPortOpen
        {
            get
            {
                using (new TerminalCommsLock(this))
                {
                    // The port counts as open when the stream exists. A connection the remote side
                    // has dropped is not detected here.
                    return (mTelnetPort != null);
                }
            }
        }

        public override void Close()
        {
            using (new TerminalCommsLock(this))
            {
                if (mTelnetPort != null)
                {
                    mTelnetPort.Close();
                    mTelnetPort = null;
                }
                if (mSocket != null)
                {
                    mSocket.Close();
                    mSocket = null;
                }
            }

            //Give Comms a chance to run down
            Thread.Sleep(500);
        }

        /// <summary>
        /// Sends "hello?". A reply counts only if its first line is longer than 5 characters. If
        /// the reply fails but lines did come back, "conf term user" is sent and "hello?" is tried
        /// once more. mTimeout is only ever restored to its own value here, never changed.
        /// </summary>
        public override bool CheckComms()
        {
            uint CurrTimeout = this.mTimeout;
            try
            {
                //First, run hello like normnal
                SynchronousResponseReader response = RunCommand("hello?");

                //Did we get a valid response?
                if (response.Success == true)
                {
                    //If so, everything is OK
                    mTimeout = CurrTimeout;
                    // The null check on response comes after response.Success has already been
                    // read; RunCommand never returns null.
                    if(response != null && response.TerminalResponse.Count >=1 && response.TerminalResponse[0].Length > 5)
                    {
                        //Additional check since Hello? appears to be valid on the factory bootloader
                        return true;
                    }
                    else
                        return false;
                }

                //If not, we may be in a factory locked state. Normal hello? returns nothing in this state
                //We check for a reasonable response though, so as not to include an invalid CLI port
                if (response.TerminalResponse != null && response.TerminalResponse.Count > 0)
                {
                    //Probly is in factory lock. Return the timeout to normal, and try the 'conf term user' command
                    mTimeout = CurrTimeout;

                    //Try the 'conf term user' command
                    response = RunCommand("conf term user");

                    //Then run the 'hello?' command
                    response = RunCommand("hello?");

                    //Now, see if that was successful
                    if (response.Success == true)
                    {
                        //If so, everything is OK
                        if (response != null && response.TerminalResponse.Count >= 1 && response.TerminalResponse[0].Length > 5)
                        {
                            //Additional check since Hello? appears to be valid on the factory bootloader
                            return true;
                        }
                        else
                            return false;
                    }
                    else
                    {
                        //Still not operating correctly - return failure
                        return false;
                    }
                }
                else
                {
                    //If we got no response at all, then we are not operating correctly. Restore timeout and return false 
                    mTimeout = CurrTimeout;
                    return false;
                }
            }
            catch
            {
                //Restore the timeout,returns false to indicate the hello? failed to respond
                mTimeout = CurrTimeout;
                return false;
            }
        }


        /// <summary>
        /// Blocking command. It sends the command, checks the echo and reads up to '&gt;'. Empty
        /// lines are dropped from the reply. Throws if a previous synchronous reader is neither
        /// Complete nor Closed.
        /// </summary>
        public override SynchronousResponseReader RunCommand(string Command)
        {
            //check for outstanding command
            if (mSyncReader != null &&
                (mSyncReader.Status != ReaderStatus.Complete) && (mSyncReader.Status != ReaderStatus.Closed))
            {
                throw new Exception("A command is already being sent to the device");
            }

            //init
            mSyncReader = new SynchronousResponseReader(Command, ReaderType.TerminalAscii, ReaderParseMode.Default);

            try
            {
                mLastErrors.Clear();
                // Throws NullReferenceException before the try's catches take effect if the port
                // has never been opened. That exception is caught below and its message becomes
                // the reader's error.
                mTelnetPort.ReadTimeout = (int)(mTimeout);

                // force the socket to flush.
                DiscardInBuffer();

                //Send command     
                System.Diagnostics.Trace.TraceInformation("COMMAND: " + Command + "(TELNET)");
                WriteString(Command + "\r\n");
                mSyncReader.CommandSent = true;

                //look for echo on separate line
                if (!DiscardNextLine(Command + "\r\n"))
                {
                    mSyncReader.Error = "BAD ECHO";
                    mLastErrors.Add("BAD ECHO");
                }

                //Try to read terminal response
                string TerminalString = ReadTo('>');
                mSyncReader.ResponseRecieved = true;
                if (TerminalString != null && TerminalString.Length > 0)
                {
                    // Splitting on both '\r' and '\n' makes empty entries between them. Those are
                    // removed below.
                    string[] TerminalResponse = TerminalString.Split(new char[] { '\r', '\n' });

                    System.Collections.Generic.List<string> CleanedTerminalResponse = new System.Collections.Generic.List<string>();

                    foreach (string Line in TerminalResponse)
                    {
                        if (Line.Length > 0)
                        {
                            CleanedTerminalResponse.Add(Line);
                        }
                    }
                    mSyncReader.TerminalResponse = CleanedTerminalResponse;
                }
                else
                {
                    mSyncReader.Error = "Invalid Response";
                    mLastErrors.Add("ERROR:Invalid Response");
                    // This early return skips the final DiscardInBuffer.
                    return mSyncReader;
                }

                DiscardInBuffer();
            }
            catch (System.IO.IOException)
            {
                mSyncReader.Error = "TIMEOUT";
                mLastErrors.Add("ERROR:TIMEOUT");
            }
            //Other errors
            catch (Exception e)
            {
                mSyncReader.Error = e.Message;
                mLastErrors.Add("ERROR:" + e.Message);

            }

            return mSyncReader;
        }
        /// <summary>
        /// Starts a background reader thread and returns at once. Only one async command may run at
        /// a time unless the earlier reader reports Closed.
        /// </summary>
        public override AsyncResponseReader BeginTerminalCommand( string Command, ReaderType ReadType, ReaderParseMode ParseMode)
        {
            if (mAsyncReader != null)
            if (mAsyncReader.GetAsyncReaderStatus() != ReaderStatus.Closed)
            {
                throw new System.Exception("A command is already in progress");
            }

            AsyncResponseReader Reader = new AsyncResponseReader(Command, ReadType, ParseMode);
            mAsyncReader = Reader;

            Thread ReaderThread = new Thread(new ParameterizedThreadStart(TerminalCommandThread));
            // A background thread, so an unfinished read does not keep the process alive.
            ReaderThread.IsBackground = true;
            ReaderThread.Name = "TerminalReader";

            ReaderThread.Start(mAsyncReader);

            return Reader;
        }

        /// <summary>
        /// Always false. Boot mode is never entered over this link.
        /// </summary>
        public override bool SetToBootloaderMode()
        {
            //The Renmeza CTL is factory locked and can never be put into a bootloder mode
            return false;
        }


        //////////////////////////////
        /// Properties ///
        //////////////////////////////


        public override uint Timeout
        {
            get
            {
                return mTimeout;
            }
            set
            {
                mTimeout = value;
            }
        }

        public IPAddress TargetIp
        {
            get
            {
                return mIpAddr;
            }
        }

    }
}
