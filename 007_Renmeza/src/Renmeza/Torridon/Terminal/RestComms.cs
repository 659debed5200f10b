/*
 * Sends terminal commands to a device over HTTP: each command becomes a GET whose path is the
 * command text, prefixed with the user id and '@' when one is set. The ASCII reply is trimmed of
 * its prompt and split into lines at carriage returns. RunCommand blocks on a fresh WebClient per
 * attempt and, through TestResponse and the access-control callbacks, can resend with an updated
 * user id held in the shared OpenParameters. BeginTerminalCommand starts a background thread that
 * issues an asynchronous download and polls the reader flags, which the download event handlers
 * set. OpenPort only confirms that a "version" command gets a reply, and Close only clears the
 * open flag.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Renmeza.Torridon.Terminal
{
    /// <summary>
    /// Connect to a ReST device, usually over Ethernet
    /// </summary>
    public class RestComms : ITerminalComms
    {
        /// <summary>
        /// Set in Initialise from an IP literal or the first address DNS returns; when it is null
        /// HostForUrl gives an empty host.
        /// </summary>
        IPAddress mIpAddr;                  //TCP address to send commands to
        /// <summary>
        /// Set only by OpenPort and Close; RunCommand and BeginTerminalCommand do not check it,
        /// since each command makes its own HTTP request.
        /// </summary>
        bool mIsOpen;                       //Is this port currently opn?
        /// <summary>
        /// Kept by reference, not cloned, so the user-id and state changes made by TestResponse and
        /// the callbacks land in the caller's object; null turns off user-id prefixes and
        /// access-control handling.
        /// </summary>
        OpenParameters openParameters = null; //opening parameters (such as user access control information)
        public RestComms(string Target, UInt32 Timeout, OpenParameters ops)
        {
            openParameters = ops;
            // The callbacks are copied into the base-class properties, which is where TestResponse
            // reads them; a null ops leaves both callbacks null.
            if (ops != null)
            {
                userAccesControlNeededCallback = ops.userAccesControlNeededCallback;
                userAccesControlClearedCallback = ops.userAccesControlClearedCallback;
            }
            Initialise(Target, Timeout);
        }

        /// <summary>
        /// Initialise the object - called from constructor
        /// </summary>
        /// <param name="Target"></param>
        /// <param name="Timeout"></param>
        void Initialise(string Target, UInt32 Timeout)
        {
            if (Target == null) { throw new Exception("Could not create ReST communication with no Target"); }

            mTimeout = Timeout;

            // Numeric addresses are used as given; any other text goes to DNS and the first
            // returned address is used, whichever family it belongs to.
            if (!IPAddress.TryParse(Target, out mIpAddr))
            {
                var ips = Dns.GetHostAddresses(Target); if (ips != null && ips.Length >= 1) { mIpAddr = ips[0]; };
            }

            mLastErrors = new List<string>();
            mSupportsStream = false;
        }

        /// <summary>
        /// Host part of the URL, with brackets around an IPv6 address
        /// </summary>
        private string HostForUrl()
        {
            // IPv6 literals must be bracketed inside a URL so their colons are not read as a port
            // separator, e.g. ::1 becomes [::1], while an IPv4 address is used unchanged.
            return (mIpAddr != null && mIpAddr.AddressFamily == AddressFamily.InterNetworkV6) ? "[" + mIpAddr + "]" : "" + mIpAddr;
        }

        private void DiscardInBuffer()
        {
        }

        /// <summary>
        /// Throw a long string at the device
        /// </summary>
        /// <param name="SendStr"></param>
        private void WriteString(string SendStr)
        {
            Thread.Sleep(100);
        }

        /// <summary>
        /// Read a line of characters up to a specific stop char
        /// Used to read a line up to the next RN
        /// </summary>
        /// <returns></returns>
        string ReadTo(Char StopChar)
        {
            byte[] buff = new byte[1];
            int bytesRead = 0;
            List<Byte> bytesRet = new List<byte>();
            byte[] Ret;

            try
            {
                while (true)
                {
                    if (buff[0] == StopChar ||
                        bytesRead == 0) { break; }

                    bytesRet.Add(buff[0]);
                }

                if (bytesRet.Count > 0)
                {
                    Ret = new byte[bytesRet.Count]; bytesRet.CopyTo(Ret, 0);
                }
                else { Ret = null; }
            }
            catch
            {
                throw new IOException("TIMEOUT");//Handle timeout with different execption
            }

            if (Ret != null)
            {
                return Encoding.ASCII.GetString(Ret);

            }
            else { return null; }
        }

        /// <summary>
        /// Read all the available bytes
        /// </summary>
        /// <returns></returns>
        private string ReadAllAvail()
        {
            byte[] buff = new byte[1];
            List<byte> bytesRet = new List<byte>();
            byte[] Ret;

            try
            {
                Ret = null;
            }
            catch
            {
                Ret = null;
            }

            if (Ret != null)
            {
                return Encoding.ASCII.GetString(Ret);

            }
            else { return null; }

        }

        /// <summary>
        /// Returns true when no line is expected or the line read is a bare carriage return, and
        /// false when the trimmed line differs from the expected one or reading fails in any way,
        /// including a null line.
        /// </summary>
        private bool DiscardNextLine(string ExpectedLine)
        {
            try
            {
                string line = ReadLine();
                if (ExpectedLine == null || line == "\r")
                {
                    return true;
                }
                else if (line.Trim() != ExpectedLine.Trim())
                {
                    throw new Exception("Discarded line does not match expected");
                }
            }
            catch
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Read the next line to RN
        /// </summary>
        /// <returns></returns>
        string ReadLine()
        {
            string strRet = null;

            strRet = ReadTo('\n');

            if (strRet != null)
            {
                strRet.TrimEnd(new char[] { '\r' });
            }

            return strRet;
        }

        /// <summary>
        /// Runs on the thread started by BeginTerminalCommand: it starts the download
        /// asynchronously and then polls the reader every 100 ms, while the two event handlers
        /// below fill the queue and set ResponseStarted and ResponseComplete.
        /// </summary>
        private void TerminalCommandThread(object AsyncReaderObj)
        {
            AsyncResponseReader asyncReader = (AsyncResponseReader)AsyncReaderObj;

            // Until the first data arrives, the full port timeout is allowed. After that, the
            // rest of the reply is limited to 500 ms counted from when the data began.
            int timeout = (int)mTimeout;
            //Once the response has started, we dont wait for more
            //if the wait since it started exceeds this period.
            int timeoutControlDataRecieved = 500; // ms
            int totalWait = 0;
            // startWait follows totalWait at each poll until data begins, so afterwards it holds
            // the time of the last poll before the first data.
            int startWait = 0;

            try
            {
                mLastErrors.Clear();

                NoKeepAlivesWebClient client = new NoKeepAlivesWebClient(timeout);
                client.DownloadProgressChanged += Client_DownloadProgressChanged;
                client.DownloadDataCompleted += new DownloadDataCompletedEventHandler(Client_DownloadDataCompleted);

                // Marked sent before the request starts so the reader moves from Idle to
                // WaitingResponse at once.
                asyncReader.CommandSent = true;
                // The reader is passed as the user state so the shared event handlers know which
                // reader to update; its command already carries any user-id prefix added in
                // BeginTerminalCommand.
                client.DownloadDataAsync(new Uri("http://" + HostForUrl() + "/" + asyncReader.Command), asyncReader);

                while (!asyncReader.ResponseComplete)
                {
                    if (asyncReader.ResponseStarted == false)
                    {
                        startWait = totalWait;
                        //Dont begin our timeout until the response starts...
                        if (totalWait > timeout)
                        {
                            // Example with a 1000 ms port timeout and no data: at the poll where
                            // totalWait is 1100 the download is cancelled, and the completion
                            // handler then records TIMEOUT.
                            client.CancelAsync();
                            break;
                        }
                    }
                    else
                    {
                        // Example: data arrives between the polls at 1200 and 1300 ms, so
                        // startWait is 1200; the check passes at 1300 through 1700 and cancels at
                        // 1800, when 600 exceeds 500.
                        if (totalWait - startWait > timeoutControlDataRecieved)
                        {
                            client.CancelAsync();
                            break;
                        }
                    }

                    Thread.Sleep(100);
                    totalWait += 100;

                }


            }
            catch (WebException wex)
            {
                // Exceptions here come from setting up or starting the request; each path marks
                // the reader sent and started and stores a message, and setting Error makes
                // GetAsyncReaderStatus report Closed.
                if (wex.Status == WebExceptionStatus.Timeout)
                {
                    asyncReader.ResponseStarted = true;
                    asyncReader.CommandSent = true;
                    asyncReader.Error = "TIMEOUT";
                }
                else
                {
                    asyncReader.ResponseStarted = true;
                    asyncReader.CommandSent = true;
                    asyncReader.Error = wex.Message;
                }

            }
            catch (Exception ex)
            {
                asyncReader.ResponseStarted = true;
                asyncReader.CommandSent = true;
                asyncReader.Error = ex.Message;
            }

        }

        /// <summary>
        /// Any received chunk marks the response as started, which switches the polling loop to the
        /// 500 ms limit, and raises the one-shot NewDataArrived flag for callers.
        /// </summary>
        private void Client_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            ((AsyncResponseReader)e.UserState).ResponseStarted = true;
            ((AsyncResponseReader)e.UserState).NewDataArrived = true;
        }

        /// <summary>
        /// Runs once the download ends. On success the whole reply is split into lines and queued;
        /// on error or cancellation only Error is set, ResponseComplete stays false, and the
        /// polling thread ends through its own time limit if it has not already.
        /// </summary>
        private void Client_DownloadDataCompleted(object sender, DownloadDataCompletedEventArgs e)
        {
            var asyncReader = (AsyncResponseReader)e.UserState;

            if ((e.Error == null) && !e.Cancelled)
            {

                // Decoded as ASCII, so any byte above 127 becomes '?'.
                var response = Encoding.ASCII.GetString(e.Result);

                //Remove the prompt and white space
                response = response.Trim(new char[] { ' ', '\r', '\n', '>' });

                //Split at the carriage return
                var strings = response.Split(new char[] { '\r' });

                foreach (var s in strings)
                {
                    // Unlike RunCommand, empty lines are kept and queued, so callers may see blank
                    // entries.
                    var thisString = s.Trim(new char[] { '\r', '\n' });
                    // Every line is tested, not just the first: a line holding both FAIL and 0x26
                    // fails the reader with TIMEOUT and is queued as an empty string, while other
                    // lines lose the text and colon before their first colon when it is not at the
                    // start.
                    if (asyncReader.ParseMode == ReaderParseMode.StripTerminalAddress)
                    {
                        //We check the first message is the platform, if it isnt
                        //we know something has gone wrong as the platform should also indicate port not responding if we couldnt connect
                        if (!IsArrayControllerDisconnect(thisString))
                        {
                            asyncReader.Error = "TIMEOUT";
                            mLastErrors.Clear();
                            mLastErrors.Add("Port not responding");
                            thisString = "";
                        }
                        else
                        {
                            thisString = StripPortAddress(thisString);
                        }
                    }
                    // TerminalQueue is null for a binary reader or after Close, so such replies
                    // are dropped.
                    if (asyncReader.TerminalQueue != null)
                    {
                        asyncReader.TerminalQueue.Enqueue(thisString);
                    }
                }
                // Set after queueing; GetAsyncReaderStatus then reports Complete while lines
                // remain and Closed once all are dequeued.
                asyncReader.ResponseComplete = true;
            }
            else
            {
                asyncReader.Error = "TIMEOUT";
            }
        }



        //Check we can connect - ie, if the port allows connection
        //Will time out after 'Timeout' ms
        public override bool OpenPort()
        {

            // The per-connection lock keeps OpenPort, Close and IsPortOpen from interleaving on
            // this object; RunCommand itself does not take it.
            using (new TerminalCommsLock(this))
            {

                try
                {

                    mLastErrors.Clear();

                    //We want to make sure this is quick, so we do the same process as we would do
                    //when sending a command, but with a triple-length timeout for roundtrip.
                    mIsOpen = false;
                    NoKeepAlivesWebClient client = new NoKeepAlivesWebClient((int)mTimeout * 3);

                    //Try sending the command "version"
                    RunCommand("version");

                    // RunCommand catches its own errors and fills TerminalResponse only on
                    // success, so a failed or empty reply leaves an empty list here; indexing it
                    // throws, and the general handler below records the failure.
                    var resp = mSyncReader.TerminalResponse[0];

                    // Any non-empty first line counts as a working connection.
                    if (resp != null && resp.Length > 0)
                    {
                        mIsOpen = true;
                    }

                }
                catch (WebException wex)
                {
                    if (wex.Status == WebExceptionStatus.Timeout)
                    {
                        mLastErrors.Add("ERROR: Open Port Timeout");
                    }
                    else
                    {
                        mLastErrors.Add("ERROR: Crashed while opening port");
                    }
                    mIsOpen = false;
                }
                catch (Exception ex)
                {
                    // This handler also receives the exception RunCommand throws when another
                    // blocking command is still in progress.
                    mIsOpen = false;
                    mLastErrors.Add("ERROR: Crashed while opening port - " + ex.Message);
                }
            }

            return mIsOpen;
        }

        /// <summary>
        /// No connection is held between commands, so closing only clears the flag.
        /// </summary>
        public override void Close()
        {
            using (new TerminalCommsLock(this))
            {
                mIsOpen = false;
            }
        }

        public override bool CheckComms()
        {
            // A check passes only when the first reply line to hello? is longer than five
            // characters; a successful but shorter reply fails without a retry.
            var res = RunCommand("hello?");

            if (res.Success)
            {
                if (res.TerminalResponse != null && res.TerminalResponse.Count >= 1
                    && res.TerminalResponse[0].Length > 5)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }

            //Failed connection - try disabling user access control - an error code is often sent back asking to do so, but if there is nothing back we can try it anyway
            if (res.TerminalResponse != null && res.TerminalResponse.Count > 0)
            {
                // The fallback sends conf term user and repeats hello? once, only when the failed
                // reply still left lines in TerminalResponse; the result of the first command is
                // not examined.
                res = RunCommand("conf term user");
                res = RunCommand("hello?");

                if (res.Success)
                {
                    if (res.TerminalResponse != null && res.TerminalResponse.Count >= 1
                        && res.TerminalResponse[0].Length > 5)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }

            else
            {
                return false;
            }

        }
        /// <summary>
        /// Done keeps the reply, Retry resends with the updated user id, ForceError turns the reply
        /// into an access refusal.
        /// </summary>
        enum ResponseCodes { Done, Retry, ForceError };
        ResponseCodes TestResponse(List<string> Responses)
        {
            ResponseCodes retCode = ResponseCodes.Done;

            // Only single-line replies are checked, and only when open parameters exist, so
            // multi-line replies and connections without parameters return Done.
            if (Responses.Count == 1 && openParameters != null)
            {
                bool needsAction = false;
                // Matching is case-insensitive and by substring; each code is tested separately,
                // so if several appear on the line the later matches overwrite the state.
                var line = Responses[0].ToLower();
                if (line.Contains("fail: 0x50"))
                {
                    openParameters.UserAccesControlInfo.userAccesControlState = UserAccesControlState.UserIdInvalid;
                    needsAction = true;
                }
                if (line.Contains("fail: 0x51"))
                {
                    openParameters.UserAccesControlInfo.userAccesControlState = UserAccesControlState.UserIdNoPermission;
                    needsAction = true;
                }
                if (line.Contains("fail: 0x53"))
                {
                    openParameters.UserAccesControlInfo.userAccesControlState = UserAccesControlState.UserIdNotFoundInCmd;
                    needsAction = true;
                }
                if (line.Contains("fail: 0x54"))
                {
                    // This code clears the id so getCmdPrefix stops prefixing, makes no callback,
                    // and leaves the fail line in a reply returned as Done, even if an earlier
                    // code on the same line matched.
                    openParameters.UserAccesControlInfo.userAccesControlState = UserAccesControlState.UserIdNoLongerRequired;
                    openParameters.UserAccesControlInfo.id = "";
                    needsAction = false;
                }

                // The callback is expected to edit the shared info in place, and its return value
                // is ignored: UserIdSpecified asks for a retry, NotControllingAccess forces an
                // error, and any other state returns the fail line as a normal reply.
                if (needsAction && userAccesControlNeededCallback != null)
                {
                    userAccesControlNeededCallback(openParameters.UserAccesControlInfo);
                    if (openParameters.UserAccesControlInfo.userAccesControlState == UserAccesControlState.UserIdSpecified)
                    { retCode = ResponseCodes.Retry; }
                    if (openParameters.UserAccesControlInfo.userAccesControlState == UserAccesControlState.NotControllingAccess)
                    { retCode = ResponseCodes.ForceError; }
                }
            }
            return retCode;
        }
        /// <summary>
        /// Example: with id abc the command version is sent as abc@version; an empty id or no open
        /// parameters sends the command bare.
        /// </summary>
        string getCmdPrefix()
        {
            string ret = "";
            if (openParameters != null)
            {
                if (openParameters.UserAccesControlInfo.id.Length > 0)
                {
                    ret = openParameters.UserAccesControlInfo.id + "@";
                }
                else { ret = ""; }
            }
            return ret;
        }
        // Send command and receive response, blocking busy-wait
        public override SynchronousResponseReader RunCommand(string Command)
        {

            // Only one blocking command at a time: a previous reader still Idle or
            // WaitingResponse, as when another thread is inside this method, makes this throw
            // before any state changes, and since it is outside the try below it reaches the
            // caller.
            if (mSyncReader != null && (mSyncReader.Status != ReaderStatus.Complete && mSyncReader.Status != ReaderStatus.Closed))
            {
                throw new Exception("A command is already being sent to the device");
            }
            mSyncReader = new SynchronousResponseReader(Command, ReaderType.TerminalAscii, ReaderParseMode.Default);


            List<string> responses = new List<string>();
            // Recorded so the access-control callbacks can see which command triggered them.
            if (openParameters != null) { openParameters.UserAccesControlInfo.lastCommand = Command; }

            try
            {
                ResponseCodes retCode;
                // Resends for as long as TestResponse asks for a retry, each time with a fresh
                // client and the current user-id prefix; mLastErrors is cleared per attempt so
                // only the last attempt's errors remain.
                do
                {
                    mLastErrors.Clear();
                    RestWebClient client = new RestWebClient();
                    // Read per attempt, so a change to the Timeout property applies from the next
                    // request.
                    client.Timeout = mTimeout;

                    Trace.TraceInformation("COMMAND: " + Command + "(REST)");
                    var responseRaw = client.DownloadData("http://" + HostForUrl() + "/" + getCmdPrefix() + Command);

                    // Both flags are set only after DownloadData returns, so the reader stays Idle
                    // while the request is in flight.
                    mSyncReader.CommandSent = true;
                    mSyncReader.ResponseRecieved = true;

                    //Remove the prompt and white space
                    var responseRawStr = Encoding.ASCII.GetString(responseRaw).Trim(new char[] { ' ', '\r', '\n', '>' });

                    // Lines are split on carriage returns and trimmed, and empty lines are
                    // dropped, e.g. a raw reply of OK\r\n\r\nv1\r\n> becomes the two lines OK and
                    // v1.
                    var strings = responseRawStr.Split(new char[] { '\r' });
                    responses.Clear();
                    foreach (var s in strings)
                    {
                        var thisString = s.Trim(new char[] { '\r', '\n' });
                        if (thisString.Length > 0)
                        {
                            responses.Add(thisString);
                        }
                    }
                    retCode = TestResponse(responses);
                } while (retCode == ResponseCodes.Retry);
                // A refusal is thrown as a WebException whose status is not Timeout, so the
                // handler below stores its message as the error.
                if (retCode == ResponseCodes.ForceError)
                {
                    throw new WebException("Device Access Refused");
                }

                // Stored only on success; on any failure TerminalResponse keeps the empty list
                // from the constructor.
                mSyncReader.TerminalResponse = responses;

            }
            catch (WebException wex)
            {
                // Setting Error marks the reader failed, so Status reports Closed and Success is
                // false.
                if (wex.Status == WebExceptionStatus.Timeout)
                {
                    mSyncReader.Error = "TIMEOUT";
                    mLastErrors.Add("ERROR:TIMEOUT");
                }
                else
                {
                    mSyncReader.Error = wex.Message;
                    mLastErrors.Add("ERROR:" + wex.Message);
                }
            }
            catch (Exception ex)
            {
                mSyncReader.Error = ex.Message;
                mLastErrors.Add("ERROR:" + ex.Message);
            }

            return mSyncReader;
        }

        // Send command and return immediately, allow subsequent polling for responses
        public override AsyncResponseReader BeginTerminalCommand(string Command, ReaderType ReadType, ReaderParseMode ParseMode)
        {
            // A previous async reader blocks new commands until its status is Closed, which needs
            // it to have failed, been closed, or had every queued line dequeued; a completed
            // reader with unread lines still counts as busy.
            if ((mAsyncReader != null && mAsyncReader.GetAsyncReaderStatus() != ReaderStatus.Closed))
            {
                throw new Exception("A command is already in progress");
            }

            // The user-id prefix is fixed into the reader's command here, so the thread and the
            // Command property both see the prefixed text.
            AsyncResponseReader asr = new AsyncResponseReader(getCmdPrefix() + Command, ReadType, ParseMode);
            mAsyncReader = asr;

            Thread cmdThread = new Thread(this.TerminalCommandThread);
            // A background thread does not keep the process alive if the command is still running
            // at exit.
            cmdThread.IsBackground = true;
            cmdThread.Name = "TerminalReader";
            cmdThread.Start(mAsyncReader);

            return asr;
        }


        /// <summary>
        /// Always reports false; no command is sent over this connection.
        /// </summary>
        public override bool SetToBootloaderMode()
        {
            return false;
        }

        public override bool IsPortOpen
        {
            get
            {
                using (new TerminalCommsLock(this))
                {
                    return mIsOpen;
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

        public IPAddress TargetIp
        {
            get
            {
                return mIpAddr;
            }
        }
        /// <summary>
        /// Used by RunCommand; applies the connection timeout, in milliseconds, to each request it
        /// creates.
        /// </summary>
        private class RestWebClient : WebClient
        {
            private uint mTimeout;
            protected override WebRequest GetWebRequest(Uri address)
            {
                var request = base.GetWebRequest(address);
                // checked makes a timeout above int.MaxValue fail with an OverflowException
                // instead of wrapping to a negative value.
                request.Timeout = checked((int)mTimeout);
                return request;
            }
            public uint Timeout
            {
                set
                {
                    mTimeout = value;
                }
            }
        }
        /// <summary>
        /// Used by the async path; turning keep-alive off makes each request use its own
        /// connection, closed once the reply is read.
        /// </summary>
        public class NoKeepAlivesWebClient : WebClient
        {
            private int mTimeout;
            public NoKeepAlivesWebClient(int Timeout)
            {
                mTimeout = Timeout;
            }
            protected override WebRequest GetWebRequest(Uri address)
            {
                var request = base.GetWebRequest(address);
                request.Timeout = mTimeout;
                if (request is HttpWebRequest)
                {
                    ((HttpWebRequest)request).KeepAlive = false;
                }
                return request;
            }
        }
    }
}
