/*
 * Runs a text command terminal over a serial port: each command is written with a trailing "\r\n",
 * the device is expected to echo it on its own line, then send reply lines that end at a '>'
 * prompt. RunCommand blocks until the prompt and returns every reply line at once.
 * BeginTerminalCommand starts a background thread that pushes each reply line into the reader's
 * TerminalQueue as it arrives. Each path swaps the port's ReadTimeout for mTimeout, flushes stale
 * input before writing, and refuses to start while its own previous reader is unfinished. OpenPort
 * must succeed before any command, and CheckComms probes the link with "hello?", falling back to
 * "conf term user".
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Threading;
using System.Diagnostics;

namespace Renmeza.Torridon.Terminal
{
    public class UsartComms : ITerminalComms
    {
        /// <summary>
        /// Owned by this object for its whole life; OpenPort and Close only open and close it, so
        /// the settings made in the constructor persist across reopenings.
        /// </summary>
        SerialPort mSerialPort;
        /// <summary>
        /// When true, NUL characters are removed from echoes and replies before any comparison or
        /// splitting.
        /// </summary>
        bool mIgnoreNulls;
        /// <summary>
        /// Set only when Open reports the port is held elsewhere; no code in this file sets it back
        /// to false.
        /// </summary>
        bool mPortLocked;

        /// <summary>
        /// Only configures the port object; nothing is opened until OpenPort. Timeout is in
        /// milliseconds and is later copied into ReadTimeout for each command.
        /// </summary>
        public UsartComms(string ComPort, bool HwHandshake, uint Timeout)
        {
            if (ComPort == null)
            {
                throw new Exception("Could not create Serial communication with no Port");
            }

            mTimeout = Timeout;
            mPortLocked = false;
            
            mSerialPort = new SerialPort();
           
            mSerialPort.PortName = ComPort;
            // Fixed line settings of 19200 baud, 8 data bits, no parity, one stop bit; the device
            // must match them or echoes will not compare.
            mSerialPort.BaudRate = 19200;
            mSerialPort.WriteTimeout = 1000;
            mSerialPort.StopBits = StopBits.One;
            // These 1000 ms defaults apply outside commands; each command overwrites ReadTimeout
            // with mTimeout.
            mSerialPort.ReadTimeout = 1000;
            mSerialPort.Parity = Parity.None;

            if (HwHandshake)
            {
                // Uses RTS/CTS hardware flow control when requested.
                mSerialPort.Handshake = Handshake.RequestToSend;
            }
            else
            {
                mSerialPort.Handshake = Handshake.None;
            }
            mSerialPort.DataBits = 8;

            mIgnoreNulls = false;

            mLastErrors = new System.Collections.Generic.List<string>();

            mAsyncReader = null;

            mSupportsStream = false;
        }

        /// <summary>
        /// Same setup as the three-argument constructor, then turns on NUL stripping.
        /// </summary>
        public UsartComms(string ComPort, bool HwHandshake,bool IgnoreNulls, uint Timeout)
            : this(ComPort, HwHandshake,Timeout)
        {
            mIgnoreNulls = IgnoreNulls;
        }

        /// <summary>
        /// Returns true when the next line read equals the expected echo after trimming, or when
        /// ExpectedLine is null. Any mismatch or read failure, a timeout included, yields false
        /// rather than an exception. Example: sent "conf term user\r\n", device echoes "conf term
        /// user\r\n"; ReadLine stops at the newline, leaving "conf term user\r", and both sides
        /// trim to "conf term user".
        /// </summary>
        private bool DiscardNextLine(string ExpectedLine)
        {
            try
            {
                // Blocks for up to the port's current ReadTimeout, so callers set ReadTimeout
                // before calling this.
                string Line = mSerialPort.ReadLine();

                if (ExpectedLine == null)
                    return true;

                if (mIgnoreNulls)
                {
                    Line = Line.Replace("\0", "");
                }

                if (Line.Trim() == ExpectedLine.Trim())
                {
                    return true;
                }
                else
                {
                    // Thrown only to land in the catch below, which turns the mismatch into a
                    // false return.
                    throw new Exception("Discarded line does not match expected");
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// This thread is used to monitor terminal responses. It will post deta to the TerminalQueue on the AsyncReader
        /// </summary>
        /// <param name="AsyncReaderObj">AsyncReader used for this reader</param>
        private void TerminalCommandThread(Object AsyncReaderObj)
        {
            // Accumulates raw text between reads; complete lines are cut from its front and
            // whatever follows the last CR stays for the next pass.
            string ReadStr = "";
            // Starts at 500 so the finally block has a value to restore if the try fails before
            // the real timeout is captured.
            int PreviousReadTimeout = 500;
            // Once reply lines have started, a gap longer than this many milliseconds ends the
            // read as TIMEOUT; before the first line, PortTimeout applies instead.
            int MaxTimeWithoutData = 500;    //give enough time for MKFs which block in comms
            int TimeWithoutData = 0;
            int PortTimeout = (int) mTimeout;
            int lastCRoffset = -1;
            bool AwaitingMoreData = true;
            bool FirstLine = true;

            AsyncResponseReader Handle = (AsyncResponseReader)AsyncReaderObj;
            try
            {
                mLastErrors.Clear();

                PreviousReadTimeout = mSerialPort.ReadTimeout;
                // Echo read below blocks on this timeout; the finally block puts back the earlier
                // value.
                mSerialPort.ReadTimeout = (int)(mTimeout );

                // force the serial port to flush.
                mSerialPort.DiscardInBuffer();

                //Send command POST ECHO
                mSerialPort.Write(Handle.Command + "\r\n");
                // Set straight after the write so a caller polling the reader sees the command has
                // gone out.
                Handle.CommandSent = true;

                //look for echo on separate line
                if (!DiscardNextLine(Handle.Command + "\r\n"))
                {
                    // A bad echo is recorded but does not stop reading the reply.
                    mLastErrors.Add("ERROR:BAD ECHO");
                }

                try
                {
                    while (AwaitingMoreData)
                    {
                        //Attempt to read the message
                        int PreviousLength = ReadStr.Length;
                        // ReadExisting returns whatever is buffered without waiting, so this loop
                        // polls every 100 ms instead of blocking.
                        ReadStr += mSerialPort.ReadExisting();
                        if (mIgnoreNulls)
                        {
                            ReadStr = ReadStr.Replace("\0", "");
                        }
                        //no data yet - see if we should be waiting
                        if (ReadStr == null || ReadStr.Length == PreviousLength)
                        {
                            // The allowed silence depends on whether any reply line has arrived
                            // yet. Example with mTimeout 2000: checks at 0, 100, through 2000
                            // pass, the check at 2100 fails, so about 2.1 s of silence before the
                            // first line gives TIMEOUT.
                            if (!Handle.ResponseStarted)
                            {
                                if (TimeWithoutData > PortTimeout)
                                {
                                    Handle.Error = "TIMEOUT";
                                    break;
                                }
                            }
                            //Handle any timeouts - requires a different timeout for LIVE ADC etc where comms will block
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

                        //We have some data
                        else
                        {
                            // Any new data resets the silence counter.
                            TimeWithoutData = 0;

                            //Start of first character after CR
                            lastCRoffset = ReadStr.IndexOf('\r');   
                            bool AwaitingLine = false;

                            // Each pass cuts one CR-terminated line from the front of ReadStr and
                            // queues it; the loop stops once what is left, ignoring CR and LF,
                            // starts with '>'. Example: "abc\r\nOK\r\n>" queues "abc", then "OK",
                            // leaves "\n>", and the loop exits with the reply finished.
                            do
                            {
                                //No carriage return - check for prompt indicating corresponse completion
                                if (lastCRoffset == -1)
                                {
                                    // No CR in the buffer: a '>' here means a last line written
                                    // directly in front of the prompt, such as "OK>", which queues
                                    // "OK" and finishes.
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

                                        // In this mode the final prompt line is passed through the
                                        // inherited helpers; when IsArrayControllerDisconnect
                                        // returns false the line is replaced with an empty string
                                        // and the reply is reported as TIMEOUT.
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

                                        // A null queue makes the thread return early; the finally
                                        // block still marks the reader complete and restores the
                                        // timeout.
                                        if (Handle.TerminalQueue == null)
                                            return;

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
                                    // Leaves the inner loop in both cases; AwaitingLine tells the
                                    // outer loop to poll again for the rest of the line.
                                    break;
                                }

                                //Otherwise non-blank line string (before CR)
                                string NextLine = ReadStr.Substring(0, lastCRoffset);
                                if (NextLine == null)
                                {
                                    NextLine = "";
                                }

                                //Now remove old string up to and including carriage return/newline
                                ReadStr = ReadStr.Remove(0, lastCRoffset+1);

                                NextLine = NextLine.Trim();
                                NextLine = NextLine.Trim(new char[] { '\r', '\n' });

                                if (Handle.TerminalQueue == null)
                                {
                                    //This Asynch command has been cancelled. Just end
                                    return;
                                }

                                Handle.TerminalQueue.Enqueue(NextLine);

                                //If this is the first line since command was sent indicate command response started
                                if (FirstLine)
                                {
                                    FirstLine = false;
                                    Handle.ResponseStarted = true;
                                }

                                // A leftover of only CR and LF characters keeps the loop condition
                                // true, so the next pass reaches the no-CR branch and waits for
                                // more data.
                                lastCRoffset = ReadStr.IndexOf('\r');   //Start of first character after CR

                            } while (ReadStr.Trim(new char[] { '\r', '\n' }).Length <= 0 || (ReadStr.Trim(new char[] { '\r', '\n' })[0] != '>'));

                            // The inner loop only ends normally on a remaining '>', so the reply
                            // is complete.
                            if (!AwaitingLine)
                            {
                                AwaitingMoreData = false;
                            }
                        }
                    }
                    // Drops the prompt and anything after it so the next command starts clean.
                    mSerialPort.DiscardInBuffer();
                }
                catch (System.TimeoutException)
                {
                    //Command timed out
                    mSerialPort.DiscardInBuffer();
                    // Every failure path marks the command sent and the response started so a
                    // caller waiting on those flags is released.
                    Handle.ResponseStarted = true;
                    Handle.CommandSent = true;
                    Handle.Error = "TIMEOUT";
                }
                catch (System.NullReferenceException)
                {
                    //Port closed while we where trying to discard bytes
                    mSerialPort.DiscardInBuffer();
                    Handle.CommandSent = true;
                    Handle.ResponseStarted = true;
                    Handle.Error = "READER CLOSED";
                }
                catch
                {
                    mSerialPort.DiscardInBuffer();
                    Handle.CommandSent = true;
                    Handle.ResponseStarted = true;
                    Handle.Error = "NO RESPONSE";
                }

            }
            catch (System.TimeoutException)
            {
                Handle.ResponseStarted = true;
                Handle.CommandSent = true;
                Handle.Error = "TIMEOUT";
            }
            catch (Exception e)
            {
                Handle.ResponseStarted = true;
                Handle.CommandSent = true;
                Handle.Error = e.Message;

            }
            finally
            {
                // Runs on every exit, early returns included, so ResponseComplete is always set.
                mSerialPort.ReadTimeout = PreviousReadTimeout;
                Handle.ResponseComplete = true;
            }
        }


        /////////////////////////////////////
        /// OVERRIDES ///////////////////////
        /////////////////////////////////////


        public override bool OpenPort()
        {
            bool Success = true;
            using (new TerminalCommsLock(this))
            {
                try
                {
                    mLastErrors.Clear();
                    // Reopening an already open port closes it first, which drops anything in its
                    // buffers.
                    if (mSerialPort.IsOpen)
                    {
                        mSerialPort.Close();
                    }
                    mSerialPort.Open();
                    Success = mSerialPort.IsOpen;
                }
                catch (UnauthorizedAccessException)
                {
                    // SerialPort.Open throws UnauthorizedAccessException when access to the port
                    // is denied, such as when another process holds it; that case is recorded
                    // through IsPortLocked.
                    Success = false;
                    mLastErrors.Add("ERROR: COMM PORT IN USE");
                    mPortLocked = true;
                }
                catch (System.Exception)
                {
                    Success = false;
                    mLastErrors.Add("ERROR: CRASHED ON PORT OPEN");
                }
            }
            return Success;
        }

        public override void Close()
        {
            using (new TerminalCommsLock(this))
            {
                mSerialPort.Close();
            }
        }

        /// <summary>
        /// Succeeds only if the device echoes "hello?", or if it sends some other line and then
        /// answers "conf term user" with a first line containing "OK". A timeout on the first read
        /// or any exception returns false. The port's ReadTimeout is left at mTimeout afterwards.
        /// </summary>
        public override bool CheckComms()
        {
            bool Helloresult = false;
            bool Response = false;

            try
            {
                //flush
                mSerialPort.DiscardInBuffer();
                //Check for echo 'hello?'
                mSerialPort.ReadTimeout = (int)mTimeout;
                mSerialPort.Write("hello?\r\n");
                try
                {
                    // Reads only the first line back, which is expected to be the echo of the
                    // probe.
                    string ReadLine = mSerialPort.ReadLine();
                    if (mIgnoreNulls)
                    {
                        ReadLine = ReadLine.Replace("\0", "");
                    }
                    // Case-insensitive match on the echo; the reply body after it is not examined
                    // and stays in the buffer.
                    if (ReadLine.Trim().ToLower().Contains("hello?"))
                    {
                        Helloresult = true;
                    }
                    else
                    {
                        Helloresult = false;
                    }
                    Response = true;
                }
                catch (System.TimeoutException)
                {
                    Helloresult = false;
                    Response = false;
                }

                //Handle the response
                if (Response & Helloresult)
                {
                    Thread.Sleep(100);
                    return true;
                }
                else
                {
                    //If response, but hello result false then try conf term user
                    if (Response && !Helloresult)
                    {
                        // RunCommand flushes the input buffer before writing, so the unread rest
                        // of the hello reply does not reach this result.
                        SynchronousResponseReader Result = RunCommand("conf term user");

                        //Did we recieve a response?
                        if (Result.TerminalResponse != null && Result.TerminalResponse.Count > 0)
                        {
                            //If the string contains the 'OK' response then we can move on
                            if (Result.TerminalResponse[0].ToUpper().Contains("OK"))
                            {
                                return true;
                            }
                            //Otherwise this port is locked, or another process is holding it open, so fail
                            else
                            {
                                return false;
                            }
                        }
                        //If no response, wireless device, or wireless action in flight -> fail
                        else
                        {
                            return false;
                        }
                    }
                    //othewise (Response failure) return false
                    else
                    {
                        return false;
                    }
                }
            }
            //Any octeto failures - return false
            catch (System.Exception)
            {
                return false;
            }
        }


        /// <summary>
        /// Blocks until the '&gt;' prompt or until mTimeout passes with no prompt, then returns the
        /// reader with its lines and any error; failures never throw out of here. Only an
        /// unfinished synchronous reader blocks a new call; the async reader is not checked.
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
            // Fallback restored by the finally block if the try fails before the real timeout is
            // read.
            int ReadTimeout = 500;

            try
            {
                mLastErrors.Clear();
                ReadTimeout = mSerialPort.ReadTimeout;
                mSerialPort.ReadTimeout = (int)mTimeout;

                // force the serial port to flush.
                mSerialPort.DiscardInBuffer();

                //Send command     
                System.Diagnostics.Trace.TraceInformation("COMMAND: " + Command + "(USART)");
                mSerialPort.Write(Command + "\r\n");
                mSyncReader.CommandSent = true;

                //look for echo
                if (!DiscardNextLine(Command + "\r\n"))
                {
                    mSyncReader.Error = "BAD ECHO";
                    mLastErrors.Add("ERROR:BAD ECHO");
                }

            
                //Try to read terminal response
                string TerminalString = mSerialPort.ReadTo(">");
                mSyncReader.ResponseRecieved = true;
                if (mIgnoreNulls)
                {
                    TerminalString = TerminalString.Replace("\0", "");
                }
                if (TerminalString != null && TerminalString.Length > 0)
                {
                    // Splitting on both CR and LF yields empty entries between each "\r\n"; the
                    // loop below drops them. Example: "\r\nOK\r\n" gives "", "", "OK", "", "" and
                    // keeps only "OK".
                    string[] TerminalResponse = TerminalString.Split(new char[] { '\r', '\n' });

                    List<string> CleanedTerminalResponse = new List<string>();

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
                    // This early return still runs the finally block, so the buffer flush and
                    // timeout restore happen here too.
                    return mSyncReader;
                }

            }
            //map timkeout
            catch (System.TimeoutException)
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
            finally
            {
                // DiscardInBuffer throws on a closed port, so the flush is skipped when the port
                // has gone away.
                if (mSerialPort.IsOpen)
                {
                    mSerialPort.DiscardInBuffer();
                }
                mSerialPort.ReadTimeout = ReadTimeout;
            }

            return mSyncReader;
        }

        /// <summary>
        /// Allows one async command at a time: throws unless the previous async reader reports
        /// Closed. The reader is returned at once while the background thread fills it.
        /// </summary>
        public override AsyncResponseReader BeginTerminalCommand( string Command, ReaderType ReadType, ReaderParseMode ParseMode)
        {
            if (mAsyncReader != null)
            if (mAsyncReader.GetAsyncReaderStatus() != ReaderStatus.Closed)
            {
                throw new System.Exception("A command is already in progress");
            }

            AsyncResponseReader Reader = new AsyncResponseReader(Command, ReadType,ParseMode);
            mAsyncReader = Reader;

            Thread ReaderThread = new Thread(new ParameterizedThreadStart(TerminalCommandThread));
            // A background thread does not keep the process alive if a read is still waiting at
            // shutdown.
            ReaderThread.IsBackground = true;
            ReaderThread.Name = "TerminalReader";

            ReaderThread.Start(mAsyncReader);

            return Reader;
        }

        /// <summary>
        /// Sends "conf mode boot" and reads up to the prompt, but the reply text is not kept or
        /// checked.
        /// </summary>
        public override bool SetToBootloaderMode()
        {
            //check for outstanding command
            if (mSyncReader != null &&
                (mSyncReader.Status != ReaderStatus.Complete) && (mSyncReader.Status != ReaderStatus.Closed))
            {
                throw new Exception("A command is already being sent to the device");
            }

            //init
            string CommStr = "conf mode boot";
            mSyncReader = new SynchronousResponseReader(CommStr, ReaderType.TerminalAscii, ReaderParseMode.Default);

            mLastErrors.Clear();

            try
            {
                mSerialPort.ReadTimeout = (int)mTimeout;

                // force the serial port to flush.
                mSerialPort.DiscardInBuffer();

                //Send command     
                mSerialPort.Write(CommStr + "\r\n");
                mSyncReader.CommandSent = true;

                //look for echo
                if (!DiscardNextLine(CommStr + "\r\n"))
                {
                    mSyncReader.Error = "BAD ECHO";
                    mLastErrors.Add("ERROR:BAD ECHO");
                }

                //Try to read terminal response
                string TerminalString = mSerialPort.ReadTo(">");
                mSyncReader.ResponseRecieved = true;
            }
            catch
            {

            }
            finally
            {
                mSerialPort.DiscardInBuffer();
            }

            // True once the write completed, whether or not an echo or prompt came back.
            return mSyncReader.CommandSent;
        }


        //////////////////////////////
        /// Properties ///
        //////////////////////////////

        public override bool IsPortOpen
        {
            get
            {
                using (new TerminalCommsLock(this))
                {
                    return mSerialPort.IsOpen;
                }
            }
        }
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
        /// <summary>
        /// Reports whether OpenPort has ever failed because access to the port was denied.
        /// </summary>
        public bool IsPortLocked
        {
            get
            {
                return mPortLocked;
            }
        }

    }
}
