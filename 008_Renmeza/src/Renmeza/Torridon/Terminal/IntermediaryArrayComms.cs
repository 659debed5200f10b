using System;
using System.Threading;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO.Ports;
using System.Linq;
using System.Net.Sockets;
using System.Security.Cryptography;

using Renmeza.Torridon;

namespace Renmeza.Torridon.Terminal
{
    /// <summary>
    /// Subclass of ITerminalComms
    /// Used for connecting to a port via the array controller
    /// </summary>
    public class IntermediaryArrayComms : ITerminalComms
    {
        // list of the unique terminal comms we are connecting to.
        private static ConcurrentDictionary<ITerminalComms,int> mConnectionsThroughController;

        /// <summary>
        /// Shared connection that every command for this port is routed through, with the port
        /// appended in angle brackets.
        /// </summary>
        private ITerminalComms mParent;
        private String mPort;
        private bool mIsPortOpen;
        /// <summary>
        /// Constructor
        /// </summary>
        public IntermediaryArrayComms(ITerminalComms Parent, String Port)
        {
            // The shared reference-count table is created lazily by the first instance, so every
            // instance on every parent shares one table.
            if(mConnectionsThroughController==null)
            {
                mConnectionsThroughController = new ConcurrentDictionary<ITerminalComms, int>();
            }

            mParent = Parent;
            mPort = Port;
            mLastErrors = new List<string>();

            // Streaming support is copied from the parent once, when this object is built, so
            // later changes to the parent are not seen here.
            mSupportsStream = Parent.SupportsStream;
        }
        /// <summary>
        /// Open the port
        /// </summary>
        /// <returns></returns>
        public override bool OpenPort()
        {
            // Holding the parent's lock keeps the open check, the parent open and the
            // reference-count increment together as one step against other ports on the same
            // parent.
            using (new TerminalCommsLock(mParent))
            {
                // Already open through a parent that is still open, so return without adding a
                // second count for this instance.
                if (mIsPortOpen && mParent.IsPortOpen)
                {
                    return true;
                }

                // If another port already opened the shared parent, this port counts as open
                // without opening it again.
                mIsPortOpen = mParent.IsPortOpen;

                // if the parent terminal comms is open, we are open
                if (!mIsPortOpen)
                {
                    // open the port
                    mIsPortOpen = mParent.OpenPort();
                    // Only the newest parent error is copied across, so this list gathers one
                    // entry for each failed open.
                    if (mIsPortOpen == false)
                    {
                        List<string> last_err = mParent.GetLastError();
                        // This throws if the parent's error list is empty when the open fails.
                        mLastErrors.Add(last_err[last_err.Count - 1]);
                    }

                }

                // Every successful open adds one count for the parent, whether or not this call
                // opened it, so each open needs a matching Close.
                if (IsPortOpen)
                {
                    // this adds a new, or increments an existing entry
                    mConnectionsThroughController.AddOrUpdate(mParent, 1, (key, oldValue) => oldValue + 1);
                }

                return mIsPortOpen;
            }
        }
        /// <summary>
        /// Close the port
        /// </summary>
        public override void Close()
        {
            // Checked before taking the lock, so an instance that is already closed never touches
            // the count table or looks up a missing key.
            if(false == mIsPortOpen) { return;  }

            using (new TerminalCommsLock(mParent))
            {
                mIsPortOpen = false;

                // The indexer throws when the parent has no entry in the table.
                int numberOfConnectionsOnParent = mConnectionsThroughController[mParent];

                // decrement the entry for the parent terminal comms
                mConnectionsThroughController.TryUpdate(mParent, numberOfConnectionsOnParent - 1, numberOfConnectionsOnParent);

                // if we decremented the entry to zero, we need to close the port, and remove the entry from the dictionary
                if (mConnectionsThroughController[mParent] < 1)
                {                    
                    // Only the last user closes the shared parent; for example, with counts going
                    // 2 -> 1 the parent stays open, and with 1 -> 0 it is closed and its entry
                    // removed.
                    mParent.Close();

                    mConnectionsThroughController.TryRemove(mParent, out numberOfConnectionsOnParent);

                }
            }
        }
        /// <summary>
        /// Check communications and update status, names & options
        /// </summary>
        public override bool CheckComms()
        {
            // A reply line longer than five characters is taken as a live port; a shorter line or
            // no lines counts as failure.
            SynchronousResponseReader reader = RunCommand("hello?");
            if (reader.Success)
            {
                if (reader.TerminalResponse != null && reader.TerminalResponse.Count >= 1)
                {
                    if (reader.TerminalResponse[0].Length > 5)
                    {
                        return true;
                    }
                }
                return false;
            }
            else if (reader.TerminalResponse != null && reader.TerminalResponse.Count > 0)
            {
                // we just send a few commands to sync it, and try the hello command again.
                reader = RunCommand("conf term user");
                // Retried only when the first attempt failed but still returned lines, which
                // suggests the port answered out of step.
                reader = RunCommand("hello?");
                if (reader.Success)
                {
                    if (reader.TerminalResponse != null && reader.TerminalResponse.Count >= 1)
                    {
                        if (reader.TerminalResponse[0].Length > 5)
                        {
                            return true;
                        }
                    }
                    return false;
                }
                return false;
            }
            return false;

        }

        /// <summary>
        /// Run command and wait for whole response
        /// </summary>
        /// <param name="Command"></param>
        /// <returns>The response</returns>
        public override SynchronousResponseReader RunCommand(String Command)
        {
            using (new TerminalCommsLock(mParent))
            {
                // The port address is appended to every command, for example "hello? <3>", so the
                // controller can route it to the right module.
                SynchronousResponseReader reader = mParent.RunCommand(Command + " <" + mPort + ">");

                if (reader.Success == false)
                {
                    // Earlier errors are cleared so that the list holds only the parent's latest
                    // error for this command.
                    mLastErrors.Clear();
                    List<string> last_err = mParent.GetLastError();
                    mLastErrors.Add(last_err[last_err.Count - 1]);
                }

                // we need to check the response. If the response isn't the responding address, we need to make the response a timeout

                if (reader.TerminalResponse != null && reader.TerminalResponse.Count > 0)
                {
                    // check for an array controller disconnect
                    if (IsArrayControllerDisconnect(reader.TerminalResponse[0]) == false)
                    {
                        // A controller failure reply (one holding both "FAIL" and "0x26") is
                        // turned into a timeout with no lines, so callers see a port that did not
                        // respond.
                        reader.Error = "TIMEOUT";
                        mLastErrors.Clear();
                        mLastErrors.Add("Port not responding");
                        reader.TerminalResponse.Clear();
                    }

                    // Each line has its port prefix removed, so callers see the module's text
                    // without the routing address.
                    for (int i = 0; i < reader.TerminalResponse.Count; i++)
                    {
                        reader.TerminalResponse[i] = StripPortAddress(reader.TerminalResponse[i]);
                    }

                }


                return reader;
            }
        }
        /// <summary>
        /// Begin terminal command - send (a queued) command off and return immediately
        /// </summary>
        /// <param name="Command"></param>
        /// <returns>Return specific reader buffer to poll, may be null</returns>
        public override AsyncResponseReader BeginTerminalCommand(String Command, ReaderType ReadType, ReaderParseMode ParseMode)
        {
            // No lock is taken, and the caller's parse mode is ignored: replies are always
            // requested with terminal addresses stripped.
            return mParent.BeginTerminalCommand(Command + " <" + mPort + ">", ReadType, ReaderParseMode.StripTerminalAddress);
        }

        /// <summary>
        /// Switch device to boot loader mode by sending the boot command to the port through the parent
        /// </summary>
        /// <returns></returns>
        public override bool SetToBootloaderMode()
        {
            string cmdString = "conf mode boot";

            using (new TerminalCommsLock(mParent))
            {
                // The reply is thrown away, so this always reports success whatever the device
                // answers.
                mParent.RunCommand(cmdString + " <" + mPort + ">");
            }

            return true;
        }
        /// <summary>
        /// Query to reveal whether port is open
        /// </summary>
        public override bool IsPortOpen
        {
            get
            {
                // Taking the parent's lock means this read waits for any open or close running on
                // the same parent.
                using (new TerminalCommsLock(mParent))
                {
                    return mIsPortOpen;
                }

            }
        }

        /// <summary>
        /// Current or new timeout (msec) for terminal comms issues
        /// </summary>
        public override uint Timeout
        {
            get
            {
                // The timeout belongs to the shared parent, so setting it here also changes it for
                // every other port on that parent.
                return mParent.Timeout;
            }
            set
            {
                mParent.Timeout = value;
            }
        }


    }
}
