/*
 * Serializes work on a terminal comms instance: a static dictionary maps each instance to one lock
 * object, and each lock enters that object's monitor when constructed and exits it on Dispose, so
 * callers wrap a using block around each exchange.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Renmeza.Torridon.Terminal
{
    /// <summary>
    /// Handles the lock of the ancestor port of any communications with the declared terminal comms
    /// </summary>
    public class TerminalCommsLock : IDisposable
    {
        static ConcurrentDictionary<ITerminalComms, object> mLocks;
        ITerminalComms mCurrentConn;
        bool mLocked = false;
        public TerminalCommsLock(ITerminalComms CommsToLock)
        {
            try
            {
                mCurrentConn = CommsToLock;
                if(mLocks == null)
                {
                    mLocks = new ConcurrentDictionary<ITerminalComms, object>();
                }
                // TryAdd keeps the first object stored for an instance, so every lock on that
                // instance shares one monitor.
                mLocks.TryAdd(CommsToLock, new object());
                System.Threading.Monitor.Enter(mLocks[mCurrentConn]); 
            }
            catch (Exception)
            {
            }
        }

        public void Dispose()
        {
            try
            {
                // Monitor.Exit must run on the thread that entered, so dispose on the constructing
                // thread.
                System.Threading.Monitor.Exit(mLocks[mCurrentConn]); 
            }
            catch (Exception)
            {
            }
        }
    }
}
