using Renmeza.Torridon.Tests;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;

namespace Renmeza.Torridon.Terminal
{
    /// <summary>
    /// Connection to a module through a port of an array controller. Commands are
    /// passed to the parent connection with the port address appended, and the
    /// port address is stripped from the responses.
    /// 
    /// The parent connection is shared by all ports of the controller and is only
    /// closed when the last port using it is closed.
    /// </summary>
    /// 
    public class IntermediaryArrayComms : ITerminalComms
    {
        /// <summary>
        /// Hold the platform the port is connected to - not a port connection
        /// </summary>
        private static ConcurrentDictionary<ITerminalComms, int> mConnectionsThroughController;

        /// <summary>
        /// Connection that every command is forwarded to. It is shared with the other ports of the
        /// same controller and is also the key for the lock and for the use count.
        /// </summary>
        private ITerminalComms mParent;
        /// <summary>
        /// Appended to every outgoing command as " &lt;port&gt;", so "version" on port 3 goes to
        /// the parent as "version &lt;3&gt;".
        /// </summary>
        private string mPort;
        private bool mIsPortOpen;


        //Store the parent connection and the port on the controller
        public IntermediaryArrayComms(ITerminalComms Parent, string Port)
        {
            // The static map is created lazily here rather than in a static constructor. Two
            // constructors running at once can each create a map, and the counts in the discarded
            // one are lost.
            if(mConnectionsThroughController == null)
            {
                mConnectionsThroughController = new ConcurrentDictionary<ITerminalComms, int>();
            }
            mParent = Parent;
            mPort = Port;
            mLastErrors = new List<string>();
            // The port can only stream if its parent connection can, so the flag is copied from
            // the parent when the port is made.
            mSupportsStream = Parent.SupportsStream;

        }

        public override bool OpenPort()
        {
            // The lock is taken on the parent, so opening, closing and commands on every port of
            // one controller run one after another.
            using(new TerminalCommsLock(mParent))
            {
                //If we are already open, return true, unless the connection was closed externally
                if (mIsPortOpen && mParent.IsPortOpen) { return true; }

                //See if the parent is already open
                mIsPortOpen = mParent.IsPortOpen;

                //If opening, open the parent...
                if (!mIsPortOpen)
                {
                    // The parent is opened only when it is not already open. Later ports reuse the
                    // connection the first port opened.
                    mIsPortOpen = mParent.OpenPort();

                    if (!mIsPortOpen)
                    {
                        // This takes only the last entry of the parent's error list and assumes
                        // the list is not empty. An empty list would throw here.
                        var errors = mParent.GetLastError();
                        mLastErrors.Add(errors[errors.Count - 1]);
                    }
                }

                // Each successful open adds one to the parent's use count, even when another port
                // opened the parent. Close() depends on this count, so opens and closes must stay
                // paired.
                if (IsPortOpen)
                {
                    // A parent seen for the first time starts at 1, and each later open adds 1.
                    mConnectionsThroughController.AddOrUpdate(mParent, 1,
                        (key, oldValue) => oldValue + 1);
                }

                return mIsPortOpen;
            }
        }
        /// <summary>
        /// Close the port- decrement our use count, close at the platform,
        /// if the use count reaches 0.
        /// </summary>
        public override void Close()
        {

            // A port that is not open leaves the use count alone, so calling Close twice does not
            // take two off the count.
            if (!mIsPortOpen) return;

            using (new TerminalCommsLock(mParent))
            {
                mIsPortOpen = false;

                // The count is read under the parent lock, and the update succeeds only if the
                // value has not changed since it was read. Because of this, every change to the
                // count must go through this class's locked paths.
                var curr = mConnectionsThroughController[mParent];
                mConnectionsThroughController.TryUpdate(mParent, curr - 1, curr);

                // The shared parent is closed only once no port is still counted as using it. For
                // example, two open ports give a count of 2, and the parent closes only when the
                // second of them closes.
                if (mConnectionsThroughController[mParent] < 1)
                {
                    mParent.Close();
                    mConnectionsThroughController.TryRemove(mParent, out curr);
                }
            }
        }

        public override bool CheckComms()
        {


            // The port address is added by RunCommand, so this probe goes to the parent as "hello?
            // <port>".
            var res = RunCommand("hello?");

            if (res.Success)
            {
                // A first line of more than 5 characters is taken as a real reply, and a shorter
                // one counts as no answer.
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
                // This is tried only when the failed probe still returned lines. With no reply at
                // all, nothing else is attempted. The result of "conf term user" is overwritten,
                // and only the second probe decides the outcome.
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
        /// Run a blocking command on the device. Open the interface if required
        /// </summary>
        /// <param name="Command"></param>
        /// <returns></returns>
        public override SynchronousResponseReader RunCommand(string Command)
        {
            using(new TerminalCommsLock(mParent))
            {

                //We wrap the command around with the IO commands
                SynchronousResponseReader res = mParent.RunCommand(Command + " <" + mPort + ">");

                // On failure only the parent's most recent error is kept, so GetLastError reports
                // the error from this call alone.
                if (!res.Success)
                {
                    //We clear the previous errors so we only take the last error that happened
                    mLastErrors.Clear();
                    var errors = mParent.GetLastError();

                    mLastErrors.Add(errors[errors.Count - 1]);
                }

                //We check the first message is the platform, if it isnt
                //we know something has gone wrong as the platform should also indicate port not responding if we couldnt connect
                if (res.TerminalResponse != null && res.TerminalResponse.Count > 0)
                {
                    // A first line carrying the controller's FAIL 0x26 code means the port did not
                    // answer. It is reported as a timeout and every line is dropped, so callers
                    // never see partial output.
                    if (!IsArrayControllerDisconnect(res.TerminalResponse[0]))
                    {
                        res.Error = "TIMEOUT";
                        mLastErrors.Clear();
                        mLastErrors.Add("Port not responding");
                        res.TerminalResponse.Clear();

                    }



                    //Remove the port address
                    for (int i = 0; i < res.TerminalResponse.Count; i++)
                    {
                        // Lines come back as "address: text". The part before the first ':' is
                        // removed so callers see the same text as from a direct connection.
                        res.TerminalResponse[i] = StripPortAddress(res.TerminalResponse[i]);
                    }


                }

                return res;

            }

        }

        /// <summary>
        /// Start a command on the device and return, that a lower thread will be adding responses to 
        /// </summary>
        /// <param name="Command"></param>
        /// <returns></returns>
        public override AsyncResponseReader BeginTerminalCommand(string Command, ReaderType ReadType, ReaderParseMode ParseMode)
        {
            // The caller's parse mode is ignored here. StripTerminalAddress is always used so the
            // parent's completion handler removes addresses and detects port failures.
            return mParent.BeginTerminalCommand(Command + " <" + mPort + ">", ReadType, ReaderParseMode.StripTerminalAddress);
        }



        public override bool SetToBootloaderMode()
        {
            const string cmd = "conf mode boot";
            using (new TerminalCommsLock(mParent))
            {
                // The reply is not checked, and true is always returned once the command has been
                // sent.
                mParent.RunCommand(cmd + " <" + mPort + ">");

            }
            return true;

        }




        public override bool IsPortOpen
        {
            get
            {
                // This takes the parent lock so it cannot read the flag halfway through an open or
                // close on another port.
                using (new TerminalCommsLock(mParent))
                {
                    return mIsPortOpen;
                }
            }
        }


        public override uint Timeout
        {
            get
            {
                return mParent.Timeout;
            }

            set
            {
                // The timeout belongs to the shared parent, so setting it here changes it for
                // every port on the controller.
                mParent.Timeout = value;
            }
        }
    }
}
