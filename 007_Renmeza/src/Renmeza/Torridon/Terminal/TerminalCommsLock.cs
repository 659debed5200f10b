using Renmeza.Torridon.CommonIONameSpace;
using Renmeza.Torridon.Tests;
using System;
using System.Collections.Generic;
using System.Threading;

namespace Renmeza.Torridon.Terminal
{
    public class TerminalCommsLock : IDisposable
    {
        static private System.Collections.Concurrent.ConcurrentDictionary<ITerminalComms, object> mLocks;

        ITerminalComms mCurrentConn;
        bool mLocked;


        public TerminalCommsLock(ITerminalComms CommsToLock)
        {
            try
            {
                mCurrentConn = CommsToLock;
                // The static map is created lazily, so two threads creating the first lock at the
                // same time could each build a map and lock different objects.
                if (mLocks == null) // we can not do this in a static constructor because the generated  static constructor is called before the base class static  constructor if the base class has one.
                {
                    mLocks = new System.Collections.Concurrent.ConcurrentDictionary<ITerminalComms, object>();
                }

                // TryAdd keeps the first object added for a connection, so every lock on one
                // connection uses the same monitor.
                mLocks.TryAdd(CommsToLock, new object());

                // Errors are swallowed. If Enter fails, the caller carries on without the lock,
                // and the Exit in Dispose then throws and is swallowed too.
                System.Threading.Monitor.Enter(mLocks[mCurrentConn]);
            }
            catch (Exception ex)
            {
            }
        }

        public void Dispose()
        {
            try
            {
                // Must run on the thread that took the lock. Monitor locks are re-entrant, so
                // nested locks on one connection from the same thread, as in OpenPort then
                // RunCommand, do not deadlock.
                System.Threading.Monitor.Exit(mLocks[mCurrentConn]);
            }
            catch (Exception ex)
            {
            }


        }



    }
}
