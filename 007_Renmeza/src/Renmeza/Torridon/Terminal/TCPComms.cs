using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Diagnostics;
using Renmeza.Torridon.CommonIONameSpace;

namespace Renmeza.Torridon.Terminal {
    /// <summary>
    /// Sends terminal commands over TCP. Every write and read is framed as a packet with a two-byte
    /// little-endian length prefix, handled by the nested TCPCommsIO.
    /// </summary>
    public class TCPComms : ITerminalComms {

        TCPCommsIO tcpIO;

        private int bufferSize512 = 512;

        /// <summary>
        /// Target must not be null. A Port of -1 selects the default port. The IP address and port
        /// live in tcpIO, so they are shared with the common IO layer.
        /// </summary>
        public TCPComms(string Target, int Port, uint Timeout) {

            mTimeout = Timeout;
            if (Target == null) {
                throw new Exception("Could not create TCP communication with no Target");
            }
            mbootloadIO = new TCPCommsIO();
            // This cast only works because mbootloadIO was just set to a TCPCommsIO. It assumes
            // commonIO reads back that same instance.
            tcpIO = (TCPCommsIO)commonIO;

            //Default port number
            if (Port == -1) {
                Port = 9760;
            }

            //First try and convert to address
            if (!IPAddress.TryParse(Target, out tcpIO.fmIpAddr)) {

                //Otherwise, try to resolve through DNS
                IPAddress[] tmpDnsList = Dns.GetHostAddresses(Target);

                // If DNS returns no entries, no address is stored and Open will fail later when it
                // builds the endpoint.
                if ((tmpDnsList != null) && (tmpDnsList.Length > 0)) {
                    //This is N.B! Select the FIRST entry in the returned list
                    mIpAddr = tmpDnsList[0];
                }
            }

            mPort = Port;
            
            //Use the commonIO errors for conssitency with USB
            tcpIO.fmLastErrors = new List<string>();
            // mLastErrors and tcpIO.fmLastErrors are the same list, so errors recorded by Open
            // appear here too.
            mLastErrors = tcpIO.fmLastErrors;

            //No async streaming notification capability
            mSupportsStream = false;
        }

        //Discard any responses already buffered
        void DiscardInBuffer() {

            // This drains raw stream bytes, length prefixes included. Bytes already copied into
            // the current packet buffer are not affected.
            while (mTCPPort.DataAvailable) {
                mTCPPort.ReadByte();
            }
        }

        //Helper function - sends a string
        void WriteString(string SendStr) {
            // ASCII gives one byte per character, so SendStr.Length is the byte count. The whole
            // string goes out as a single length-prefixed packet.
            tcpIO.TCPWrite(System.Text.Encoding.ASCII.GetBytes(SendStr), 0, SendStr.Length);
            // Each write is followed by a fixed 100 ms pause, so every command costs at least that
            // much time.
            Thread.Sleep(100);
        }

        /// <summary>
        /// Reads one byte at a time until StopChar or a zero-byte read. The stop character is
        /// consumed but not returned. Returns null when nothing precedes the stop, e.g. if the
        /// first byte read is the stop character.
        /// </summary>
        private string ReadTo(char StopChar) {
            byte[] recBuf = new byte[1];
            List<byte> tmpByteList = new List<byte>();

            int numBytes;
            do {
                numBytes = tcpIO.TCPRead(recBuf, 0, 1);
                // A zero-byte read means the packet carried no payload or its length could not be
                // read. It ends the read the same way the stop character does.
                if ((recBuf[0]==StopChar)  || (numBytes == 0)) {
                    break;
                }
                tmpByteList.Add(recBuf[0]);

            } while (true);
            
                byte[] resultFromTerminal;
                if (tmpByteList.Count > 0) {
                    resultFromTerminal = new byte[tmpByteList.Count];
                    tmpByteList.CopyTo(resultFromTerminal);
                }else
                {
                    resultFromTerminal = null; 
                } 

            if (resultFromTerminal != null) {
                return System.Text.Encoding.ASCII.GetString(resultFromTerminal);
            } else {
                return null;
            }
            
        }

        /// <summary>
        /// Returns the rest of the current packet as ASCII, or null if it was empty. It reads at
        /// least one byte, which pulls in a new packet if none is buffered.
        /// </summary>
        private string ReadAllAvail() {

            byte[] recBuf = new byte[1];
            List<byte> tmpByteList = new List<byte>();
            
            do {
                // A zero-byte read means the fresh packet was empty or its length read failed.
                if (tcpIO.TCPRead(recBuf, 0, 1)==0) {
                    break;
                }
                tmpByteList.Add(recBuf[0]);

            } while (tcpIO.TCPPacketBeingProcessed());


            byte[] resultFromTerminal;
            if (tmpByteList.Count > 0) {
                resultFromTerminal = new byte[tmpByteList.Count];
                tmpByteList.CopyTo(resultFromTerminal);
            } else {
                resultFromTerminal = null;
            }

            if (resultFromTerminal != null) {
                return System.Text.Encoding.ASCII.GetString(resultFromTerminal);
            } else {
                return null;
            }
        }



        /// <summary>
        /// Reads one line of return data from the terminal comms port
        /// </summary>
        /// <param name="ExpectedLine">The line expected, or null to accept any line</param>
        /// <returns>Success / Fail (was it the expected line)</returns>
        private bool DiscardNextLine(string ExpectedLine) {

            string tmpRead;

            try {
                tmpRead = ReadLine();

                if ((ExpectedLine == null) || (tmpRead == "\r")) {
                    return true;
                }

                if (tmpRead.Trim() == ExpectedLine.Trim()) {
                    return true;
                } else {
                    throw new Exception("Discarded line does not match expected");
                }
            } catch {
                return false;
            }
        }


        /// <summary>
        /// Returns the text up to the next LF, or null if nothing was read before it.
        /// </summary>
        private string ReadLine() {

            string resultLine=null;

            resultLine = ReadTo('\n');

            if (resultLine != null) {
                //Strip line-end characters
                resultLine.TrimEnd(new char[] { '\r' });
            }

            return resultLine;
        }


        /// <summary>
        /// A thread for sending a terminal command, then reading and processing the return comms asynchronously
        /// </summary>
        /// <param name="AsyncReaderObj">The async reader we are using</param>
        private void TerminalCommandThread(object AsyncReaderObj) {

            string tmpThisLine = "";
            int delayTime = 0;
            // Before the first reply, the loop waits up to mTimeout ms in 100 ms steps. Once the
            // reply has started, it allows only 500 ms of silence. Example: with mTimeout 2000,
            // about 21 empty polls (2100 ms) pass before TIMEOUT.
            int maxDelayAfterReplyStarted = 500;
            int terminalTimeoutTime = (int)mTimeout;
            int charPos = -1;
            bool readDone = false;
            bool firstLoopThrough = true;
            AsyncResponseReader tmpReader = (AsyncResponseReader)AsyncReaderObj;

            try {

                // This clears the shared error list, so errors from an earlier command are lost
                // once a new command starts.
                mLastErrors.Clear();

                //Device spec: response to ENTER must come in 2sec. We will wait for 1 seconds to allow for 1 retry with a dropped packet

                mTCPPort.ReadTimeout = (int)mTimeout;

                // Stale bytes from an earlier command are drained first so they are not parsed as
                // this reply.
                DiscardInBuffer();

                try {

                    WriteString(tmpReader.Command + "\r\n");
                    // CommandSent is set straight after the write, so a waiting caller knows the
                    // command went out even if no reply follows.
                    tmpReader.CommandSent = true;
                } catch (System.IO.IOException i2oe)
                {
                    //Presume this indicates the device has crashed
                    DiscardInBuffer();

                    //Thats effectively a crash on this connection 
                    //Close and re-open port

                    tcpIO.Close();
                    // An IO error on write is treated as a dead connection. The port is reopened
                    // but the command is not resent. All flags are set so the caller stops
                    // waiting.
                    tcpIO.Open();

                    tmpReader.CommandSent = true;
                    tmpReader.ResponseStarted = true;
                    tmpReader.Error = "TIMEOUT: " + i2oe.Message;
                }
                catch 
                {
                    //Thats effectively a crash on this connection 
                    //Close and re-open port - then retry once.

                    tcpIO.Close();
                    // Any other write failure gets exactly one reconnect and resend. If the resend
                    // throws, the outer catch records the message.
                    tcpIO.Open();

                    WriteString(tmpReader.Command + "\r\n");
                    tmpReader.CommandSent = true;
                }

                //Device is slow to respond to ENTER if already in BOOTLOADER mode - we will wait for up to 500ms
                //If the target doesn't support the command, then it returns "Command not found" followed by a prompt

                try {

                    while (readDone == false) {

                        //Terminal line endings:
                        //Incoming bytes will have CR, CR/LF
                        //Can convert CR/LF to LF immediately
                        //remove lead in line feeds

                        //Look for CR: Bind shell interfaces use CR for line endings

                        string tmpNewData = ReadAllAvail();
                        tmpThisLine += tmpNewData;

                        //ReadString will return null if nothing found

                        if ((tmpNewData == null) || (tmpNewData.Length == 0)) {
                            // An empty poll keeps the loop waiting, but only up to the applicable
                            // limit.
                            if (tmpReader.ResponseStarted == false) {
                                //Waiting for target to reply...
                                if (delayTime > terminalTimeoutTime) {
                                    tmpReader.Error = "TIMEOUT";
                                    break;
                                }
                            } else {
                                //Started getting response
                                if (delayTime > maxDelayAfterReplyStarted) {
                                    tmpReader.Error = "TIMEOUT";
                                    break;
                                }
                            }
                            Thread.Sleep(100);
                            delayTime = delayTime + 100;

                        } else {
                            //Something in buffer - process it
                            delayTime = 0;
                            // CR separates lines. Text after the last CR stays in tmpThisLine
                            // until more data or a prompt arrives.
                            charPos = tmpThisLine.IndexOf('\r');

                            do{
                                string tmpLine;

                                //Terminal should end command responses with a new line and a '>'
                                if (charPos == -1) {
                                    // A prompt at position 0, after any leading line ends, with no
                                    // CR pending ends the read. A '>' anywhere else leaves the
                                    // loop to wait for more data.
                                    charPos = tmpThisLine.TrimStart(new char[] { '\r', '\n' }).IndexOf('>');

                                    //Success - buffer only contained '>', remove it and return the buffer contents
                                    if (charPos == 0) {
                                        readDone = true;

                                        //Remove up to prompt
                                        tmpLine = tmpThisLine.Substring(0, charPos);
                                        //Remove leading CRs or LFs or Whitespace
                                        tmpLine = tmpLine.Trim();
                                        tmpLine = tmpLine.Trim(new char[] { '\r', '\n' });
                                        //Clear remaining gets
                                        tmpThisLine = "";

                                        // An empty remainder ends the thread without queuing
                                        // anything. The finally block still marks the response
                                        // complete.
                                        if ((tmpLine == null) || (tmpLine.Length < 1)) {
                                            //Protection for if the feed is not what we expected
                                            return;
                                        }
                                        // In StripTerminalAddress mode, a line that fails
                                        // IsArrayControllerDisconnect is replaced by an empty line
                                        // and recorded as "Port not responding".
                                        if (tmpReader.ParseMode == ReaderParseMode.StripTerminalAddress) {
                                            if (!IsArrayControllerDisconnect(tmpLine)) {
                                                tmpReader.Error = "TIMEOUT";
                                                mLastErrors.Clear();
                                                mLastErrors.Add("Port not responding");
                                                tmpLine = "";
                                            } else {
                                                tmpLine = StripPortAddress(tmpLine);
                                            }
                                        }
                                        // If the caller has dropped the queue, the thread stops
                                        // reading and just completes.
                                        if (tmpReader.TerminalQueue != null) {
                                            tmpReader.TerminalQueue.Enqueue(tmpLine);
                                        } else {
                                            return;
                                        }
                                        if (firstLoopThrough == true) {
                                            firstLoopThrough = false;
                                            tmpReader.ResponseStarted = true;
                                        }
                                    }

                                    break;
                                }
                                tmpLine = tmpThisLine.Substring(0, charPos);

                                if (tmpLine == null) {
                                    tmpLine = "";
                                }

                                //Remove up to character
                                tmpThisLine = tmpThisLine.Remove(0, charPos + 1);

                                //Remove leading CRs or LFs or Whitespace and trailing whitepsace
                                tmpLine = tmpLine.Trim();
                                tmpLine = tmpLine.Trim(new char[] { '\r', '\n' });

                                if (tmpReader.TerminalQueue != null) {
                                    tmpReader.TerminalQueue.Enqueue(tmpLine);

                                } else {
                                    return;
                                }
                                if (firstLoopThrough == true) {
                                    firstLoopThrough = false;
                                    tmpReader.ResponseStarted = true;
                                }

                                charPos = tmpThisLine.IndexOf('\r');

                                //if remaining data is a prompt, quit the loop
                                if ((tmpThisLine.Trim(new char[] { '\r', '\n' }).Length > 0) && (tmpThisLine.Trim(new char[] { '\r', '\n' })[0] == '>')) {
                                    readDone = true;
                                    break;
                                }
                            } while (true);
                        }
                    }

                    //Note - there are scenarios where the terminal returns more data than expected
                    //We should discard any remainging bytes
                    DiscardInBuffer();
                } catch (System.IO.IOException) {
                    // Every error path sets CommandSent and ResponseStarted, so callers waiting on
                    // either flag are released.
                    DiscardInBuffer();
                    tmpReader.CommandSent = true;
                    tmpReader.ResponseStarted = true;
                    tmpReader.Error = "TIMEOUT";
                }

                catch (NullReferenceException) {
                    DiscardInBuffer();
                    tmpReader.CommandSent = true;
                    tmpReader.ResponseStarted = true;
                    tmpReader.Error = "READER CLOSED";
                }
                catch {
                    DiscardInBuffer();
                    tmpReader.CommandSent = true;
                    tmpReader.ResponseStarted = true;
                    tmpReader.Error = "NO RESPONSE";
                }

                return;
            } catch (Exception e) {
                tmpReader.ResponseStarted = true;
                tmpReader.CommandSent = true;
                tmpReader.Error = e.Message;

                return;
            }

            finally {
                tmpReader.ResponseComplete = true;
            }
        }

        /// <summary>
        /// Reader thread for terminal comms, binary mode
        /// </summary>
        /// <param name="AsyncReaderObj">The async reader we use</param>
        private void TerminalBinCommandThread(object AsyncReaderObj) {

            bool respStarted = true;
            AsyncResponseReader tmpReader = (AsyncResponseReader)AsyncReaderObj;


            try {

                string command = tmpReader.Command.ToLower();
                WriteString(command + "\r\n");

                mAsyncReader.CommandSent = true;

                while (true) {
                    // A fresh 512-byte buffer per read, so short packets leave zeros in the unused
                    // tail.
                    byte[] resultFromInstrument = new byte[bufferSize512];

                    // The length is the number of payload bytes TCPRead copied; the prefix was
                    // already stripped when the packet was fetched.
                    int tcpLength = tcpIO.TCPRead(resultFromInstrument, 0, bufferSize512);
                    if (tcpLength <= 0) {
                        break;
                    }

                    int offset = 2; // Async indicator value

                    if (respStarted) {
                        respStarted = false;
                        tmpReader.ResponseStarted = true;

                        //Write first byte as 'Async' indicator byte
                        tmpReader.BinaryQueue.Enqueue((byte)(offset & 0xFF));
                    }

                    // A length below 511 is taken as the final block. Anything longer means more
                    // packets follow.
                    if (tcpLength < bufferSize512 - 1)
                    {
                        // Partial block packet
                        for (int i = 0; i < tcpLength; i++) {
                            tmpReader.BinaryQueue.Enqueue(resultFromInstrument[i]);
                        }
                        //End loop
                        break;
                         
                    }
                    else
                    {
                        for (int i = 0; i < tcpLength; i++) {
                            tmpReader.BinaryQueue.Enqueue(resultFromInstrument[i]);
                        }
                    }
                    
                    //Loop round for another packet
                };
            } catch (System.IO.IOException) {
                tmpReader.Error = "TIMEOUT";
                return;
            } catch (NullReferenceException) {
                DiscardInBuffer();
                tmpReader.CommandSent = true;
                tmpReader.ResponseStarted = true;
                tmpReader.Error = "READER CLOSED";
                return;
            }
            catch {
                return;
            } finally {
                // After the loop ends, one more read is attempted and 30 ms allowed before
                // ResponseComplete, so a trailing packet is less likely to reach the next command.
                // Errors here are ignored.
                try {
                    byte[] resultFromInstrument = new byte[bufferSize512];
                    tcpIO.TCPRead(resultFromInstrument, 0, bufferSize512);
                } catch { }
                Thread.Sleep(30); //Give the port some time to release the time out
                tmpReader.ResponseComplete = true;
            }
        }

        public override bool OpenPort() {
            using (new TerminalCommsLock(this)) {
                // The lock serialises opening with other port operations on this connection.
                return commonIO.Open();
            }

        }


        /// <summary>
        /// Closes the IP port interface
        /// </summary>
        public override void Close() {
            using (new TerminalCommsLock(this)) {
                commonIO.Close();
            }
            //Brief delay here for library to settle after closing connection
            Thread.Sleep(500);
        }

        /// <summary>
        /// Checks communications with the device.
        /// If this passes, the comms port is open and the device is responding
        /// </summary>
        /// <returns>True is all is good</returns>
        public override bool CheckComms() {
            // The first "hello?" gets triple the timeout. The original value is restored on every
            // path, except that the repair path keeps the restored value for its retries.
            uint tmpTimeout = mTimeout;

            //First check in normal mode
            mTimeout = mTimeout * 3;
            SynchronousResponseReader tmpResp = RunCommand("hello?");

            if (tmpResp.Success == true) {
                mTimeout = tmpTimeout;

                //Is it fpga or label? stricter criteria might work
                if ((tmpResp.TerminalResponse != null) && (tmpResp.TerminalResponse.Count >= 1) && (tmpResp.TerminalResponse[0].Length > 5)) {
                    return true;
                } else {
                    return false;
                }

            }

            //Note: bind shell sometimes responds with only a blank line - that is bad
            else if (tmpResp.TerminalResponse != null && tmpResp.TerminalResponse.Count > 0) {
                mTimeout = tmpTimeout;

                //Try to fix the terminal
                tmpResp = RunCommand("conf term user");

                tmpResp = RunCommand("hello?");

                if (tmpResp.Success == true) {

                    //Is it fpga or label? stricter criteria might work
                    if ((tmpResp.TerminalResponse != null) && (tmpResp.TerminalResponse.Count >= 1) && (tmpResp.TerminalResponse[0].Length > 5)) {
                        return true;
                    } else {
                        return false;
                    }

                } else {
                    return false;
                }
            }
            //No response at all
            else {
                mTimeout = tmpTimeout;

                return false;
            }
        }

        public override SynchronousResponseReader RunCommand(string Command) {

            SynchronousResponseReader tmpReader;

            // Only one synchronous command may be in flight. A reader that is neither Complete nor
            // Closed blocks new commands.
            if ((mSyncReader != null) && (mSyncReader.Status != ReaderStatus.Complete) && (mSyncReader.Status != ReaderStatus.Closed)) {
                throw new Exception("A command is already being sent to the device");
            }

            tmpReader = new SynchronousResponseReader(Command, ReaderType.TerminalAscii, ReaderParseMode.Default);
            mSyncReader = tmpReader;

            try {

                mLastErrors.Clear();

                //Device spec: response to ENTER must come in 2sec. We will wait for 1 seconds to allow for 1 retry with a dropped packet
                mTCPPort.ReadTimeout = (int)mTimeout;

                DiscardInBuffer();

                Trace.TraceInformation("COMMAND: " + Command + "(TCP)");

                WriteString(Command + "\r\n");
                mSyncReader.CommandSent = true;
                //Wait for data to appear on buffer
                string tmpReadLine = ReadTo('>');
                mSyncReader.ResponseRecieved = true;


                if ((tmpReadLine != null) && (tmpReadLine.Length > 0)) {

                    List<string> resultList = new List<string>();

                    // The reply is split on CR and LF separately, and empty pieces are dropped, so
                    // CR/LF pairs and blank lines add no entries.
                    foreach (string thisLine in tmpReadLine.Split(new char[] { '\r', '\n' })) {
                        if (thisLine.Length > 0) {
                            resultList.Add(thisLine);
                        }
                    }

                    tmpReader.TerminalResponse = resultList;
                } else if (tmpReadLine == null) {
                    tmpReader.Error = "TIMEOUT";
                    mLastErrors.Add("ERROR:TIMEOUT");
                } else {
                    tmpReader.Error = "Invalid Response";
                    // An empty reply returns early without draining the input, unlike the success
                    // and timeout paths.
                    return tmpReader;
                }

                DiscardInBuffer();


            } catch (System.IO.IOException i) {
                tmpReader.Error = "TIMEOUT";
                mLastErrors.Add("ERROR:TIMEOUT:" + i.Message);
                return tmpReader;
            } catch (Exception e) {
                tmpReader.Error = e.Message;
                mLastErrors.Add("ERROR:" + e.Message);
                return tmpReader;
            }

            return tmpReader;
        }

        public override AsyncResponseReader BeginTerminalCommand(string Command, ReaderType ReadType, ReaderParseMode ParseMode) {

            // A second asynchronous command is refused until the previous reader reports Closed,
            // not merely complete.
            if ((mAsyncReader != null) && (mAsyncReader.GetAsyncReaderStatus() != ReaderStatus.Closed)) {
                throw new Exception("The Command \"" + mAsyncReader.Command + "\" is still in progress");
            }

            AsyncResponseReader tmpReader = new AsyncResponseReader(Command, ReadType, ParseMode);

            mAsyncReader = tmpReader;

            // Read types other than TerminalAscii and TerminalBinary start no thread. The reader
            // is returned but never completes.
            if (ReadType == ReaderType.TerminalAscii) {
                Thread workThread = new Thread(TerminalCommandThread);

                workThread.IsBackground = true;
                workThread.Name = "TerminalReader";

                workThread.Start(mAsyncReader);

            }
            else if (ReadType==ReaderType.TerminalBinary) {
                Thread workThread = new Thread(TerminalBinCommandThread);

                workThread.IsBackground = true;
                workThread.Name = "TerminalBinaryReader";

                workThread.Start(mAsyncReader);

            }
            return tmpReader;
        }

        /// <summary>
        /// Sets the device in a mode to update its firmware
        /// </summary>
        /// <returns>Success</returns>
        public override bool SetToBootloaderMode() {

            if ((mSyncReader != null) && (mSyncReader.Status != ReaderStatus.Complete) && (mSyncReader.Status != ReaderStatus.Closed)) {
                throw new Exception("A command is already being sent to the device");
            }

            // The device may drop the connection while switching modes, so every exception is
            // ignored.
            string command = "conf mode:boot";

            mSyncReader = new SynchronousResponseReader(command ,ReaderType.TerminalAscii, ReaderParseMode.Default);


            mLastErrors.Clear();

            try {

                //Device spec: response to ENTER must come in 2sec. We will wait for 1 seconds to allow for 1 retry with a dropped packet
                mTCPPort.ReadTimeout = (int)mTimeout;

                DiscardInBuffer();
                WriteString(command + "\r\n");
                mSyncReader.CommandSent = true;
                //Wait for data to appear on buffer
                string tmpReadLine = ReadTo('>');
                mSyncReader.ResponseRecieved = true;

                DiscardInBuffer();

            } catch {
                //The comms device may be die before it pleases, and thats ok
                //let's read the status to see if a command was sent
            }

            // The result only says whether the command was written, not whether the device
            // switched mode.
            return mSyncReader.CommandSent;

        }


        /// <summary>
        /// Is the port currently open?
        /// </summary>
        public override bool IsPortOpen {
            get {
                using (new TerminalCommsLock(this)) {
                    // This only checks that a stream object exists. A dropped connection still
                    // reads as open until Close clears it.
                    return mTCPPort != null;
                }
            }
        }

        /// <summary>
        /// Read and write timeout in mS
        /// </summary>
        public override uint Timeout {
            get {
                return mTimeout;
            }
            set {
                mTimeout = value;
            }
        }

        /// <summary>
        /// Returns the last few errors from the port - to help debug crashes
        /// </summary>
        public List<String> LastError {
            get {
                return tcpIO.fmLastErrors;
            }
            set {
                tcpIO.fmLastErrors = value;
            }
        }

        /// <summary>
        /// The target IP address used for connection
        /// (In the case where the Target is an FQDN from a DNS lookup)
        /// </summary>
        public IPAddress TargetIp {
            get {
                return mIpAddr;
            }
        }


        //-----------------------------------------------------
        // For backwards compatibility - use TCPCommsIO to hold actual variables.
        // This means the variables can be efficiently shared with the nettoolIO variables
        //-----------------------------------------------------

        /// <summary>
        /// Target IP Address
        /// </summary>
        private IPAddress mIpAddr { set { tcpIO.fmIpAddr = value; } get { return tcpIO.fmIpAddr; } }

        /// <summary>
        /// The TCP Socket
        /// </summary>
        private Socket mSocket { set { tcpIO.fmSocket = value; } get { return tcpIO.fmSocket; } }

        /// <summary>
        /// The target IP endpoint
        /// </summary>
        private IPEndPoint mEndPoint { set { tcpIO.fmEndPoint = value; } get { return tcpIO.fmEndPoint; } }

        /// <summary>
        /// The underlying TCP connection
        /// </summary>
        private NetworkStream mTCPPort { get { return tcpIO.fmTCPPort; } set { tcpIO.fmTCPPort = value; } }

        /// <summary>
        /// Which port is this connected to?
        /// </summary>
        private int mPort { get { return tcpIO.fmPort; } set { tcpIO.fmPort = value; } }

        /// <summary>
        /// Holds the socket state and packet framing. Reads go through a single buffered packet
        /// (tcpDataBuffer), which is consumed before the next one is fetched.
        /// </summary>
        public class TCPCommsIO : CommonIOAbstract {

            public IPAddress fmIpAddr;
            public Socket fmSocket;
            public IPEndPoint fmEndPoint;
            public NetworkStream fmTCPPort;
            public int fmPort;

            public List<String> fmLastErrors;

            private DeviceDataBuffer tcpDataBuffer;

            private class DeviceDataBuffer {
                public int len, idx;
                public int lenValidBytesCount;
                public byte[] buffer;

                /// <summary>
                /// Bytes of the current packet not yet handed out. Zero or less means the packet is
                /// used up.
                /// </summary>
                public int getRemaining() {
                    return len - idx;
                }
            }

            public override bool Open() {
                bool success = true;

                try {
                    fmLastErrors.Clear();

                    //Make sure any existing port is closed
                    if (fmTCPPort != null) {
                        fmTCPPort.Close();
                        fmTCPPort = null;
                    }
                    if (fmSocket != null) {
                        fmSocket.Close();
                        fmSocket = null;
                    }

                    // Create TCP Socket
                    fmSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

                    // Get channel Endpoint
                    fmEndPoint = new IPEndPoint(fmIpAddr, fmPort);

                    //Use a time-out
                    if (fmSocket.BeginConnect(fmEndPoint, null, null).AsyncWaitHandle.WaitOne(6000, true)) {
                        // Open TCP port
                        fmTCPPort = new NetworkStream(fmSocket);
                        fmTCPPort.ReadTimeout = 3000;
                        fmTCPPort.WriteTimeout = 3000;

                        // A 500 ms pause after connecting before the port is reported open.
                        Thread.Sleep(500);
                        success = true;
                    } else {
                        fmSocket.Close();
                        fmLastErrors.Add("ERROR: Timed out while opening socket");
                        success = false;
                    }

                } catch {
                    success = false;
                    fmLastErrors.Add("ERROR: Crashed while opening port");
                }
                return success;
            }

            public override bool Close() {

                if (fmTCPPort != null) {
                    fmTCPPort.Close();
                    fmTCPPort = null;
                }
                if (fmSocket != null) {
                    fmSocket.Close();
                    fmSocket = null;
                }

                return true;
            }

            public override bool WriteData(byte[] Data) {
                TCPWrite(Data, 0, Data.Length);
                return true;
            }

            /// <summary>
            /// Delivers the whole current packet, fetching one if none is buffered, then always
            /// drops the buffer. An empty packet returns false with Data null.
            /// </summary>
            public override bool ReadData(out byte[] Data) {
                bool success = false;

                if (tcpDataBuffer == null) {
                    TCPGetPacket();
                }

                if (tcpDataBuffer.len > 0) {
                    Data = new byte[tcpDataBuffer.len];
                    Array.Copy(tcpDataBuffer.buffer, tcpDataBuffer.idx, Data, 0, tcpDataBuffer.len);
                    success = true;
                } else {
                    Data = null;
                    success = false;
                }

                tcpDataBuffer = null;
                return success;
            }

            public override bool SendCommand(byte[] Command, out byte[] Response) {
                bool success = false;
                Response = null;

                if (WriteData(Command)) {
                    //wait for response
                    if (ReadData(out Response)) {
                        success = true;
                    }
                }

                return success;
            }

            public override bool SendCommand(byte[] Command) {
                bool success = false;

                if (WriteData(Command)) {
                    success = true;
                }

                return success;
            }

            //--------------------------------------------------------
            //Blocking read from socket - read in multiple packets if necessary
            public int TCPRead(byte[] buff, int offset, int len) {
                int totalByteCount = 0;
                int remaining = len;

                if (tcpDataBuffer == null) {
                    TCPGetPacket();
                }

                //have we got an existing buffer
                int copyLen = tcpDataBuffer.getRemaining();

                if (copyLen > 0) {
                    //got some data left over
                    if (copyLen > remaining) {
                        copyLen = remaining;
                    }
                    Array.Copy(tcpDataBuffer.buffer, tcpDataBuffer.idx, buff, totalByteCount, copyLen);
                    tcpDataBuffer.idx = tcpDataBuffer.idx + copyLen;
                    remaining = remaining - copyLen;
                    totalByteCount = totalByteCount + copyLen;

                    // A fully used packet is dropped so the next read fetches a new one. This is
                    // also what makes TCPPacketBeingProcessed return false.
                    if (tcpDataBuffer.idx >= tcpDataBuffer.len) {
                        tcpDataBuffer = null; //no need to keep the empty buffer around
                    }
                } else {
                    tcpDataBuffer = null;
                    return 0; //No packet, error
                }

                return totalByteCount;
            }

            //-------------------------------------------------------
            //Send data with a two byte length prefix
            public void TCPWrite(byte[] buff, int offset, int len) {
                // The outgoing frame is the payload plus 2 bytes. Example: 5 payload bytes go out
                // as 05 00 followed by the 5 bytes.
                byte[] buffer = new byte[len + 2];

                Array.Copy(buff, 0, buffer, 2, len);

                buffer[0] = (byte)(len & 0xFF);
                buffer[1] = (byte)((len >> 8) & 0xFF);
                fmTCPPort.Write(buffer, 0, buffer.Length);

                buffer[0] = 1; //Controll
            }

            public override bool TorridonBin_LockUsbMode() {
                return true; //NOP on TCP - no USB-CDC packet behaviour issue.
            }

            private void TCPGetPacket() {
                if (tcpDataBuffer == null) {

                    // A new buffer always starts with zero valid length bytes, so the length is
                    // always read first.
                    tcpDataBuffer = new DeviceDataBuffer();

                    if (tcpDataBuffer.lenValidBytesCount < 2) {
                        TCPGetPacketLen();
                    };

                    while (tcpDataBuffer.idx < tcpDataBuffer.len) {
                        int readCount = fmTCPPort.Read(tcpDataBuffer.buffer, tcpDataBuffer.idx, tcpDataBuffer.len - tcpDataBuffer.idx);
                        if (readCount <= 0) {
                            break;
                        }
                        tcpDataBuffer.idx += readCount;
                    }


                    tcpDataBuffer.idx = 0;
                }
            }

            /// <summary>
            /// Reads the 2-byte little-endian length and allocates a buffer of that size. A short
            /// read or an IO error leaves the length at 0, so the packet is treated as empty.
            /// </summary>
            private void TCPGetPacketLen() {
                byte[] buffer;
                buffer = new byte[2];

                try {
                    tcpDataBuffer.lenValidBytesCount = fmTCPPort.Read(buffer, 0, 2);

                    if (tcpDataBuffer.lenValidBytesCount == 2) {
                        tcpDataBuffer.len = (buffer[0] & 0xff);
                        int highByte = (buffer[1] & 0xff);
                        tcpDataBuffer.len |= highByte << 8;
                        tcpDataBuffer.buffer = new byte[tcpDataBuffer.len];
                    }
                } catch (System.IO.IOException) {
                    tcpDataBuffer.len = 0;
                    tcpDataBuffer.buffer = null;
                }
            }


            /// <summary>
            /// True while a packet still has unread bytes. ReadAllAvail uses this to stop at a
            /// packet boundary.
            /// </summary>
            public bool TCPPacketBeingProcessed() {
                return tcpDataBuffer != null;
            }

        }

    }
}
