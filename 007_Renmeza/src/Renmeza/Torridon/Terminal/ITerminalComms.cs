using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Renmeza.Torridon.CommonIONameSpace;

namespace Renmeza.Torridon.Terminal
{
    /// <summary>
    /// Shared between the connection and the user-id callbacks. The connection writes the state and
    /// the callback writes the id. Both fields are volatile because the callback may run on another
    /// thread.
    /// </summary>
    public class UserAccesControlInfo
    {
        public volatile UserAccesControlState userAccesControlState;
        public string lastCommand { get; internal set; }
        static int uniqueCounter = 0;
        /// <summary>
        /// Each instance gets the next value of a static counter. The increment is not atomic, so
        /// objects created on different threads at the same moment could get the same value.
        /// </summary>
        public int myUniqueId = uniqueCounter++;
        /// <summary>
        /// An empty id means commands are sent with no "id@" prefix.
        /// </summary>
        public volatile string id = "";
    }

    public class OpenParameters
    {
        /// <summary>
        /// This is read-only, so Clone copies its values into the clone's own info object instead
        /// of sharing the reference. The two can then change independently.
        /// </summary>
        readonly UserAccesControlInfo userAccesControlInfo = new UserAccesControlInfo();
        public Func<UserAccesControlInfo, UserAccesControlInfo> userAccesControlNeededCallback;
        public Func<UserAccesControlInfo, UserAccesControlInfo> userAccesControlClearedCallback;

        public UserAccesControlInfo UserAccesControlInfo { get { return userAccesControlInfo; } }

        public OpenParameters Clone()
        {
            var ret = new OpenParameters
            {
                userAccesControlClearedCallback = userAccesControlClearedCallback,
                userAccesControlNeededCallback = userAccesControlNeededCallback
            };
            // lastCommand and myUniqueId are not copied, so the clone keeps its own new unique id.
            ret.userAccesControlInfo.id = userAccesControlInfo.id;
            ret.userAccesControlInfo.userAccesControlState = userAccesControlInfo.userAccesControlState;
            return ret;
        }
        public OpenParameters() { }
    }


    //--------------------------------------------------------------

    /// <summary>
    /// This object returns the state of an asyncronous read
    /// </summary>
    public class AsyncResponseReader
    {

        string mCommand;
        ReaderType mReaderType;
        System.Collections.Concurrent.ConcurrentQueue<string> mTerminalQueue;
        System.Collections.Concurrent.ConcurrentQueue<byte> mBinaryQueue;
        ReaderParseMode mPareMode;
        string mError;

        /// <summary>
        /// These three flags are set by the connection's worker thread and move forward in order:
        /// sent, then started, then complete. GetAsyncReaderStatus reads them in that order.
        /// </summary>
        internal bool CommandSent;
        internal bool ResponseStarted;
        internal bool ResponseComplete;
        bool mNewDataArrived;
        bool mSuccess;


        public AsyncResponseReader(string Command, ReaderType Type, ReaderParseMode Parse)
        {
            mPareMode = Parse;
            CommandSent = false;
            ResponseStarted = false;
            ResponseComplete = false;
            mReaderType = Type;
            mNewDataArrived = false;

            mSuccess = true;

            // Only the queue for the chosen type is created. The other stays null, and Dequeue,
            // Peek and DataCount return null or 0 for it.
            if (Type == ReaderType.TerminalAscii)
            {
                mTerminalQueue = new System.Collections.Concurrent.ConcurrentQueue<string>();
            }
            else
            {
                mBinaryQueue = new System.Collections.Concurrent.ConcurrentQueue<byte>();
            }
            mCommand = Command;
        }

        /// <summary>
        /// Close the reader. Clears the close queue and forces it into a closed state
        /// </summary>
        public void Close()
        {
            ResponseComplete = true;
            ResponseStarted = true;
            CommandSent = true;
            // Dropping the queues throws away any unread data, and later Enqueue calls by the
            // worker check for null and skip it.
            mTerminalQueue = null;
            mBinaryQueue = null;
            mNewDataArrived = false;
        }

        /// <summary>
        /// Return the status of this reader
        /// </summary>
        /// <returns></returns>
        public ReaderStatus GetAsyncReaderStatus()
        {

            // Any error wins over the progress flags, so a failed reader reports Closed even while
            // data is still queued.
            if (mSuccess == false)
            {
                return ReaderStatus.Closed;
            }
            else if (CommandSent == false)
            {
                return ReaderStatus.Idle;
            }
            else if (ResponseStarted == false)
            {
                return ReaderStatus.WaitingResponse;
            }
            else if (ResponseComplete == false)
            {
                return ReaderStatus.Reading;
            }

            // A finished reader is Complete only while queued items remain. Once everything has
            // been dequeued it reports Closed, which lets a new command start.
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
        /// Get one character from the open response, if available
        /// </summary>
        /// <returns></returns>
        public Object Dequeue()
        {
            // Returns a string for terminal readers and a boxed byte for binary readers. It
            // returns null when nothing is waiting or after Close.
            try
            {
                if (mReaderType == ReaderType.TerminalAscii)
                {
                    if (mTerminalQueue != null)
                    {
                        string s;
                        if (mTerminalQueue.TryDequeue(out s))
                        {
                            return s;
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
                        byte b;
                        if (mBinaryQueue.TryDequeue(out b))
                        {
                            return b;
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
            catch (Exception ex)
            {
                Trace.TraceInformation("ERROR - Failed to dequeue byte from reader");
                return null;
            }
        }

        /// <summary>
        /// Look at an item waiting in the response queue
        /// </summary>
        /// <param name="Index"></param>
        /// <returns></returns>
        public Object Peek(int Index)
        {
            if (mReaderType == ReaderType.TerminalAscii)
            {
                if (mTerminalQueue != null)
                {
                    // ElementAt walks the queue and throws when Index is past the end. The queue
                    // can also shrink between a DataCount check and this call.
                    return mTerminalQueue.ElementAt(Index);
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
                    return mBinaryQueue.ElementAt(Index);
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Get the commanand that was sent
        /// </summary>
        public string Command { get { return mCommand; } }

        /// <summary>
        /// Get the number of data events waiting
        /// </summary>
        public int DataCount
        {
            get
            {
                if (mReaderType == ReaderType.TerminalAscii)
                {
                    if (mTerminalQueue != null)
                    {
                        return mTerminalQueue.Count;
                    }
                    return 0;
                }
                else
                {
                    if (mBinaryQueue != null)
                    {
                        return mBinaryQueue.Count;
                    }
                    return 0;
                }
            }
        }

        internal System.Collections.Concurrent.ConcurrentQueue<string> TerminalQueue { get { return mTerminalQueue; } }
        internal System.Collections.Concurrent.ConcurrentQueue<byte> BinaryQueue { get { return mBinaryQueue; } }

        //Reader parse mode
        public ReaderParseMode ParseMode { get { return mPareMode; } }

        public string Error
        {
            get
            {
                return mError;
            }

            set
            {
                mError = value;
                // Setting any error, even null, makes the reader unsuccessful for good. Nothing
                // sets it back to successful.
                mSuccess = false;
            }
        }

        /// <summary>
        /// True if this reader is not in an error state
        /// </summary>
        public bool Success { get { return mSuccess; } }

        //Function to indicate if there is new data available for the caller
        //this allows a caller to know when to read the buffers and when not to
        //The flag is reset when the function is called...
        public bool NewDataArrived
        {
            get
            {
                // Reading this property clears the flag, so only the first reader after new data
                // sees true.
                if (mNewDataArrived) { mNewDataArrived = false; return true; }
                else return false;
            }

            set
            {
                mNewDataArrived = value;
            }
        }


        public bool SendSuccess { get { return CommandSent; } }

    }

    /// <summary>
    /// Object to return the result from a syncronous comms read
    /// </summary>
    public class SynchronousResponseReader
    {
        string mCommand;
        ReaderType mReaderType;
        ReaderParseMode mPareMode;
        List<string> mTerminalResponse;
        List<byte> mBinaryResponse;
        string mError;
        bool mCommandSent;
        internal bool ResponseRecieved;
        bool mSuccess;

        /// <summary>
        /// Constructor - set up the initial state, but dont read anything
        /// </summary>
        /// <param name="Command"></param>
        /// <param name="Type"></param>
        /// <param name="Parse"></param>
        public SynchronousResponseReader(string Command, ReaderType Type, ReaderParseMode Parse)
        {
            mCommand = Command;
            mReaderType = Type;
            mPareMode = Parse;
            // The terminal list starts empty rather than null, so callers can check Count without
            // a null check. The binary list starts null.
            mTerminalResponse = new List<string>();
            mBinaryResponse = null;
            mError = null;
            CommandSent = false;
            ResponseRecieved = false;
            mSuccess = true;
        }

        public string Command { get { return mCommand; } }

        public List<string> TerminalResponse
        {
            get { return mTerminalResponse; }

            internal set
            {
                mTerminalResponse = value;
                // Setting the list to null counts as a failure, so Success becomes false.
                if (mTerminalResponse == null) { mSuccess = false; }
            }
        }

        public List<byte> BinaryResponse
        {
            get
            {
                return mBinaryResponse;
            }

            internal set
            {
                mBinaryResponse = value;
            }
        }

        public string Error
        {
            get
            {
                return mError;
            }

            set
            {
                mError = value;
                // As with the async reader, giving a value to Error is enough to mark the response
                // as failed, whatever the value is.
                mSuccess = false;
            }
        }

        /// <summary>
        /// True if this reader is not in an error state
        /// </summary>
        public bool Success { get { return mSuccess; } }

        /// <summary>
        /// True if the command was sent
        /// </summary>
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

        /// <summary>
        /// Return the status of this reader
        /// </summary>
        /// <returns></returns>
        public ReaderStatus Status
        {
            get
            {
                if (mSuccess == false)
                {
                    return ReaderStatus.Closed;
                }
                else if (CommandSent == false)
                {
                    return ReaderStatus.Idle;
                }
                else if (ResponseRecieved == false)
                {
                    return ReaderStatus.WaitingResponse;
                }

                // A command that was answered with no lines still reports Closed, not Complete.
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
    /// Abstract class to interface with all known connections to device modules
    /// </summary>
    public abstract class ITerminalComms
    {
        public CommonIOAbstract commonIO
        {
            get
            {
                // Stored in the field named for the bootloader, and exposed under the name
                // commonIO.
                return mbootloadIO;
            }

            set
            {
                mbootloadIO = value;
            }
        }
        protected CommonIOAbstract mbootloadIO;
        protected UInt32 mTimeout;
        protected List<string> mLastErrors;
        protected bool mSupportsStream;

        protected AsyncResponseReader mAsyncReader;
        protected SynchronousResponseReader mSyncReader;

        /// <summary>
        /// Open the connection port - begin listening for stuff
        /// </summary>
        public abstract bool OpenPort();

        /// <summary>
        /// Close the connection port. Release the port to other users
        /// </summary>
        public abstract void Close();

        /// <summary>
        /// Check the connection is working OK - returns true if all ok. 
        /// </summary>
        public abstract bool CheckComms();

        /// <summary>
        /// Run a command on the device. Block until response, no other commands will run
        /// </summary>
        /// <param name="Command"></param>
        /// <returns></returns>
        public abstract SynchronousResponseReader RunCommand(string Command);

        /// <summary>
        /// Start a command to run on a separate thread, allow this command
        /// to read its results in a non-blocking way
        /// </summary>
        /// <param name="Command"></param>
        /// <returns></returns>
        public abstract AsyncResponseReader BeginTerminalCommand(string Command, ReaderType ReadType, ReaderParseMode ParseMode);

        /// <summary>
        /// Set the target to boot loader mode
        /// </summary>
        /// <returns></returns>
        public abstract bool SetToBootloaderMode();

        /// <summary>
        /// Get the platform is open state
        /// </summary>
        public abstract bool IsPortOpen { get; }

        /// <summary>
        /// Get and set the port timeout
        /// </summary>
        public abstract uint Timeout { get; set; }

        private Func<UserAccesControlInfo, UserAccesControlInfo> mUserAccesControlNeededCallback;
        private Func<UserAccesControlInfo, UserAccesControlInfo> mUserAccesControlClearedCallback;

        /// <summary>
        /// The callbacks can be read by the worker thread while they are being replaced, so both
        /// accessors take this lock.
        /// </summary>
        private object UserAccesControlCallbackLock = new object();

        public Func<UserAccesControlInfo, UserAccesControlInfo> userAccesControlNeededCallback
        {
            get
            {
                lock (UserAccesControlCallbackLock)
                {
                    return mUserAccesControlNeededCallback;
                }
            }
            set
            {
                lock (UserAccesControlCallbackLock)
                {
                    mUserAccesControlNeededCallback = value;
                }
            }
        }
        public Func<UserAccesControlInfo, UserAccesControlInfo> userAccesControlClearedCallback
        {
            get
            {
                lock (UserAccesControlCallbackLock)
                {
                    return mUserAccesControlClearedCallback;
                }
            }
            set
            {
                lock (UserAccesControlCallbackLock)
                {
                    mUserAccesControlClearedCallback = value;
                }
            }
        }

        //Strip the address character from the response
        protected string StripPortAddress(string Line)
        {
            // Only text after the first ':' is kept and then trimmed. For example, "3: OK" becomes
            // "OK". A line whose only ':' is at index 0, or with no ':', is returned unchanged.
            int ind = Line.IndexOf(':');

            if (ind > 0)
            {
                return Line.Substring(ind + 1).Trim();
            }
            else
            {
                return Line;
            }
        }

        //Returns false if the response reports the controller port failure code (FAIL 0x26)
        protected bool IsArrayControllerDisconnect(string Response)
        {
            // Despite the name, this returns false when the port is disconnected. Both "FAIL" and
            // "0x26" must appear anywhere in the line.
            if (Response.Contains("FAIL") && Response.Contains("0x26"))
            {
                return false;
            }
            else { return true; }
        }

        /// <summary>
        /// Return the list of recent errors on this connection
        /// </summary>
        /// <returns></returns>
        public List<string> GetLastError()
        {
            // This returns the live list, not a copy, so it changes when the next command clears
            // or adds entries.
            return mLastErrors;
        }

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


    }
}
