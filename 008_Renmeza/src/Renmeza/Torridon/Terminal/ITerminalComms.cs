using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

using Renmeza.Torridon.CommonIONameSpace;
using System.Threading;
using System.Linq;
using System.Diagnostics;

namespace Renmeza.Torridon.Terminal
{
    /// <summary>
    /// Container for user access control state.
    /// </summary>
    public class UserAccesControlInfo
    {
        /// <summary>
        /// Marked volatile so a state change made on one thread is seen by threads that poll it.
        /// </summary>
        public volatile UserAccesControlState userAccesControlState;
        public string lastCommand { get; internal set; }
        static int uniqueCounter = 0;
        /// <summary>
        /// Ids come from a static counter with no locking, so two instances built at the same
        /// moment on different threads could get the same id.
        /// </summary>
        public int myUniqueId = uniqueCounter++;
        public volatile string id = "";
    }

    /// <summary>
    /// Container for parameters for opening a port.
    /// </summary>
    public class OpenParameters
    {
        public UserAccesControlInfo UserAccesControlInfo { get { return userAccesControlInfo; } }
        readonly UserAccesControlInfo userAccesControlInfo = new UserAccesControlInfo();

        public Func<UserAccesControlInfo, UserAccesControlInfo> userAccesControlNeededCallback;

        public Func<UserAccesControlInfo, UserAccesControlInfo> userAccesControlClearedCallback;

        /// <summary>
        /// The clone gets its own access-control info holding a copy of the id and state, while the
        /// callback delegates are shared with the original.
        /// </summary>
        public OpenParameters Clone()
        {
            var ret = new OpenParameters()
            {
                userAccesControlClearedCallback = userAccesControlClearedCallback,
                userAccesControlNeededCallback = userAccesControlNeededCallback,
            };
            ret.userAccesControlInfo.id = userAccesControlInfo.id;
            ret.userAccesControlInfo.userAccesControlState = userAccesControlInfo.userAccesControlState;

            return ret;
        }
    }

    /// <summary>
    /// Terminal Comms Async Usage
    /// </summary>
    public class AsyncResponseReader
    {
        String mCommand;

        ReaderType mReaderType;
         
        /// <summary>
        /// Async Terminal mode reader
        /// </summary>
        ConcurrentQueue<string> mTerminalQueue;
        /// <summary>
        /// Async Binary mode reader
        /// </summary>
        ConcurrentQueue<byte> mBinaryQueue;
        /// <summary>
        /// Mode the reader is operating in
        /// </summary>
        ReaderParseMode mPareMode;

        /// <summary>
        /// The last error returned
        /// </summary>
        private String mError;

        /// <summary>
        /// Set by the transport as the exchange moves forward; GetAsyncReaderStatus reads them in
        /// order sent, started, complete.
        /// </summary>
        internal Boolean CommandSent, ResponseStarted, ResponseComplete;


        /// <summary>
        /// Flag new data arrived that hasn't be actioned - set this proactively by the controlling program or
        /// leave to be updated each time we check for status
        /// </summary>
        bool mNewDataArrived;


        bool mSuccess;


        /// <summary>
        /// Constructor for the Async Reader
        /// </summary>
        /// <param name="Command">Command that is sent to the port - for reference / debug reasons</param>
        /// <param name="Type">Terminal mode or Binary mode</param>
        /// <param name="Parse">Should we strip terminal addresses on the way in?</param>
        public AsyncResponseReader(String Command, ReaderType Type, ReaderParseMode Parse)
        {
            mPareMode = Parse;
            CommandSent = false;
            ResponseStarted = false;
            ResponseComplete = false;

            mReaderType = Type;

            mNewDataArrived = false;

            // A reader starts out successful, and only setting Error makes it fail.
            mSuccess = true;

            // Only the queue for the chosen type is created; the other stays null, and the
            // accessors return null or zero for it.
            if (Type == ReaderType.Terminal)
            {
                mTerminalQueue = new ConcurrentQueue<String>();
            }
            else
            {
                mBinaryQueue = new ConcurrentQueue<Byte>();
            }

            mCommand = Command;


        }

        /// <summary>
        /// Close the reader
        /// </summary>
        public void Close()
        {
            // Closing marks every stage done and drops both queues, so the status becomes Closed
            // and data that was not read is lost.
            ResponseComplete = true;
            ResponseStarted = true;
            CommandSent = true;

            mTerminalQueue = null;
            mBinaryQueue = null;
            mNewDataArrived = false;

        }

        /// <summary>
        /// Check status of the reader
        /// </summary>
        /// <returns></returns>
        public ReaderStatus GetAsyncReaderStatus()
        {

            // Any error outranks progress: a failed reader reports Closed even if data is waiting.
            if(mSuccess == false)
            {
                return ReaderStatus.Closed;
            }

            if (CommandSent == false)
            {
                return ReaderStatus.Idle;
            }


            if (ResponseStarted == false)
            {
                return ReaderStatus.WaitingResponse;
            }

            if (ResponseComplete == false)
            {
                return ReaderStatus.Reading;
            }

            // A finished reader reports Complete only while data is still queued; once the queue
            // is drained it reports Closed.
            if (DataCount > 0)
            {
                return ReaderStatus.Complete;
            }
            else
            {
                return ReaderStatus.Closed;
            }
        }
        /// <summary>
        /// Remove first from queue
        /// </summary>
        /// <returns></returns>
        public Object Dequeue()
        {
            try
            {

                // Terminal readers return a string and binary readers return a boxed byte; null
                // means the queue is empty or closed.
                if (mReaderType == ReaderType.Terminal)
                {
                    if (mTerminalQueue != null)
                    {
                        String returnable_data;
                        if (mTerminalQueue.TryDequeue(out returnable_data))
                        {
                            return returnable_data;
                        }
                        else
                        {
                            return null;
                        }

                    }
                    else
                    {
                        return null;
                    }
                }
                else
                {
                    if (mBinaryQueue != null)
                    {
                        byte returnable_data;
                        if (mBinaryQueue.TryDequeue(out returnable_data))
                        {
                            return returnable_data;
                        }
                        else
                        {
                            return null;
                        }

                    }
                    else
                    {
                        return null;
                    }
                }
            }
            catch (Exception)
            {
                Trace.TraceInformation("ERROR - Failed to dequeue byte from reader");
                return null;
            }
        }

        public Object Peek(int Index)
        {
           
            if (mReaderType == ReaderType.Terminal)
            {
                if (mTerminalQueue != null)
                {
                    // Enumerates a snapshot of the queue and throws if the index is past the end;
                    // nothing is removed.
                    return mTerminalQueue.ElementAt<String>(Index);
                }
                else
                {
                    return null;
                }
            }
            else
            {
                if (mBinaryQueue != null)
                {
                    return mBinaryQueue.ElementAt<byte>(Index);
                }
                else
                {
                    return null;
                }
            }
        }

        public String Command
        {
            get
            {
                return mCommand;
            }
        }

        public int DataCount
        {
            get
            {
                if (mReaderType == ReaderType.Terminal)
                {
                    if (mTerminalQueue != null)
                    {
                        return mTerminalQueue.Count;
                    }
                    else
                    {
                        return 0;
                    }
                }
                else
                {
                    if (mBinaryQueue != null)
                    {
                        return mBinaryQueue.Count;
                    }
                    else
                    {
                        return 0;
                    }
                }
            }
        }
        /// <summary>
        /// Terminal response queue
        /// </summary>
        internal ConcurrentQueue<String> TerminalQueue
        {
            get
            {
                return mTerminalQueue;
            }
        }

        /// <summary>
        /// Binary response queue
        /// </summary>
        internal ConcurrentQueue<byte> BinaryQueue
        {
            get
            {
                return mBinaryQueue;

            }

        }

        /// <summary>
        /// Terminal comms read mode
        /// </summary>
        public ReaderParseMode ParseMode
        {
            get
            {
                return mPareMode;
            }
        }


        /// <summary>
        /// The last error message
        /// </summary>
        public String Error
        {
            get
            {
                return mError;
            }
            set
            {
                // Any error, including null, marks the reader as failed for good; nothing sets
                // success back to true.
                mError = value;
                mSuccess = false;
            }
        }
        /// <summary>
        /// Read status
        /// </summary>
        public Boolean Success
        {
            get
            {
                return mSuccess;
            }
        }

        public Boolean NewDataArrived
        {
            get
            {
                // The getter clears the flag on read, so only the first check after new data
                // returns true.
                if (mNewDataArrived)
                {
                    mNewDataArrived = false;
                    return true;
                }
                else
                {
                    return false;
                }

            }
            set
            {
                mNewDataArrived = value;
            }
        }

        /// <summary>
        /// Command sent successfully
        /// </summary>
        public Boolean SendSuccess
        {
            // True once the transport has marked the command as sent, not once a reply has
            // arrived.
            get { return CommandSent; }
        }
    }

    /// <summary>
    /// Terminal Comms Synchronous Usage
    /// </summary>
    public class SynchronousResponseReader
    {

        String mCommand;

        ReaderType mReaderType;

        ReaderParseMode mPareMode;

        /// <summary>
        /// Terminal queue
        /// </summary>
        List<String> mTerminalResponse;
        /// <summary>
        /// Binary queue
        /// </summary>
        List<byte> mBinaryResponse;

        /// <summary>
        /// The last error message
        /// </summary>
        private String mError;

        bool mCommandSent;

        internal bool ResponseRecieved;
        /// <summary>
        /// Success status
        /// </summary>
        bool mSuccess;

        /// <summary>
        /// Constructor for the Synchronous Reader
        /// </summary>
        /// <param name="Command">Command that is sent to the port - for reference / debug reasons</param>
        /// <param name="Type">Terminal mode or Binary mode</param>
        /// <param name="Parse">Should we strip terminal addresses on the way in?</param>
        public SynchronousResponseReader(String Command, ReaderType Type, ReaderParseMode Parse)
        {
            mCommand = Command;

            mReaderType = Type;
            mPareMode = Parse;

            // The terminal list starts out empty rather than null, and the binary list stays null
            // until the transport sets it.
            mTerminalResponse = new List<string>();
            mBinaryResponse = null;

            mError = null;

            mCommandSent = false;
            ResponseRecieved = false;
            mSuccess = true;
        }


        /// <summary>
        /// The command sent
        /// </summary>
        public String Command
        {
            get
            {
                return mCommand;
            }
        }

        /// <summary>
        /// Terminal response queue
        /// </summary>
        public List<String> TerminalResponse
        {
            get
            {
                return mTerminalResponse;
            }
            internal set 
            { 
                mTerminalResponse = value;
                // A null response list marks the reader as failed, while an empty list does not.
                if(mTerminalResponse == null)
                {
                    mSuccess = false;
                }
            }
        }

        /// <summary>
        /// Binary response queue
        /// </summary>
        public List<byte> BinaryResponse
        {
            get { return mBinaryResponse; }
            internal set { mBinaryResponse = value; }
        }

        /// <summary>
        /// The last error message
        /// </summary>
        public String Error
        {
            get
            {
                return mError;
            }
            // Setting any error, including null, clears Success, and RunCommand in the array class
            // relies on this to report a timeout.
            set
            {
                mError = value;
                mSuccess = false;
            }
        }

        /// <summary>
        /// Read status
        /// </summary>
        public Boolean Success
        {
            get
            {
                return mSuccess;
            }
        }

        public bool CommandSent
        {
            get
            {
                return mCommandSent;
            }
            internal set
            {
                mCommandSent = value;
            }
        }

        public ReaderStatus Status
        {
            get
            {
                // The stages are checked in the same order as the async reader; a reply with no
                // lines counts as Closed.
                if (mSuccess == false)
                {
                    return ReaderStatus.Closed;
                }

                if (CommandSent == false)
                {
                    return ReaderStatus.Idle;
                }


                if (ResponseRecieved == false)
                {
                    return ReaderStatus.WaitingResponse;
                }


                if ((mTerminalResponse != null && mTerminalResponse.Count > 0) ||
                    (mBinaryResponse != null && mBinaryResponse.Count > 0))
                {
                    return ReaderStatus.Complete;
                }
                else
                {
                    return ReaderStatus.Closed;
                }
            }
        }

    }

    /// <summary>
    /// Purely virtual class for defining common functions for all Torridon Terminal Comms
    /// (Serial, IP, SPI)
    /// </summary>
    public abstract class ITerminalComms
    {
        /// <summary>
        /// Common IO container
        /// </summary>
        protected CommonIOAbstract mbootloadIO;

        /// <summary>
        /// Terminal comms timeout (msec)
        /// </summary>
        protected uint mTimeout;

        /// <summary>
        /// Last error message
        /// </summary>
        protected List<String> mLastErrors;

        /// <summary>
        /// The asynchronous terminal comms reader
        /// </summary>
        protected AsyncResponseReader mAsyncReader;
        /// <summary>
        /// The synchronous terminal comms reader
        /// </summary>
        protected SynchronousResponseReader mSyncReader;

        /// <summary>
        /// Supports stream flag
        /// </summary>
        protected Boolean mSupportsStream;

        /// <summary>
        /// One lock guards both callback properties, so a read never sees a callback half-way
        /// through being replaced.
        /// </summary>
        object UserAccesControlCallbackLock = new object();

        Func<UserAccesControlInfo, UserAccesControlInfo> mUserAccesControlNeededCallback;
        public Func<UserAccesControlInfo, UserAccesControlInfo> userAccesControlNeededCallback
        {
            get
            {
                lock(UserAccesControlCallbackLock)
                    return mUserAccesControlNeededCallback;
            }
            set
            {
                lock (UserAccesControlCallbackLock)
                    mUserAccesControlNeededCallback = value;
            }
        }

        Func<UserAccesControlInfo, UserAccesControlInfo> mUserAccesControlClearedCallback;
        public Func<UserAccesControlInfo, UserAccesControlInfo> userAccesControlClearedCallback
        {
            get
            {
                lock (UserAccesControlCallbackLock)
                    return mUserAccesControlClearedCallback;
            }
            set
            {
                lock (UserAccesControlCallbackLock)
                    mUserAccesControlClearedCallback = value;
            }
        }

        /// <summary>
        /// Open the port
        /// </summary>
        /// <returns></returns>
        public abstract bool OpenPort();

        /// <summary>
        /// Close the port
        /// </summary>
        public abstract void Close();

        /// <summary>
        /// Check if port is open
        /// </summary>
        public abstract bool IsPortOpen { get; }

        /// <summary>
        /// Check communications - this sends a command to the port to see whether
        /// it responds
        /// </summary>
        public abstract bool CheckComms();

        /// <summary>
        /// Send command and wait for response
        /// </summary>
        /// <param name="Command"></param>
        /// <returns></returns>
        public abstract SynchronousResponseReader RunCommand(String Command);

        /// <summary>
        /// Begin terminal command - send command off and return immediately - The completion 
        /// will be updated by the Async reader.  The Synchronous reader will block until all responses
        /// have been returned
        /// </summary>
        /// <param name="Command"></param>
        /// <param name="ReadType">Type of reader to use: terimanl or binary</param>
        /// <param name="ParseMode">Whether or not to parse out addresses</param>
        /// <returns>the asynchronous reader</returns>
        public abstract AsyncResponseReader BeginTerminalCommand(String Command, ReaderType ReadType, ReaderParseMode ParseMode);

        /// <summary>
        /// Get the last error message returned
        /// </summary>
        /// <returns></returns>
        public List<String> GetLastError()
        {
            // Returns the live list, not a copy, so callers see later changes and can change it
            // themselves.
            return mLastErrors;
        }


        /// <summary>
        /// Switch the device to Boot Loader Mode
        /// </summary>
        public abstract bool SetToBootloaderMode();

        /// <summary>
        /// The Common IO container
        /// </summary>
        public CommonIOAbstract commonIO
        {
            get
            {
                return mbootloadIO;
            }
            set
            {
                mbootloadIO = value;
            }
        }

        /// <summary>
        /// Current or new timeout (msec) for terminal comms issues
        /// </summary>
        public abstract uint Timeout
        {
            get;
            set;
        }

        /// <summary>
        /// Supports stream flag
        /// </summary>
        public bool SupportsStream
        {
            get
            {
                return mSupportsStream;
            }
            set
            {
                mSupportsStream = value;
            }
        }

        /// <summary>
        /// Strip port address from terminal response
        /// </summary>
        /// <param name="Line"></param>
        /// <returns></returns>
        protected string StripPortAddress(string Line)
        {

            // Text after the first colon is kept, for example "3: OK " becomes "OK"; a line that
            // starts with a colon or has none is left unchanged.
            int index = Line.IndexOf(':');
            if (index > 0)
            {
                return Line.Substring(index + 1).Trim();
            }
            else
            {
                return Line;
            }
        }

        /// <summary>
        /// Returns false if the response is an array controller disconnect
        /// </summary>

        protected bool IsArrayControllerDisconnect(string Response)
        {

            // The name is inverted: true means the reply is not a controller failure, and false
            // means it holds both "FAIL" and "0x26".
            if (Response.Contains("FAIL") && Response.Contains("0x26"))
            {
                return false;
            }
            else
            {
                return true;
            }
        }

    }    
}
