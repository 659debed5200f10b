using System;

namespace Renmeza.Support.Progress
{
    /// <summary>
    /// The shared 0 to 100 progress that the slave-mode bootload and JTAG overloads (those without
    /// a progress object) add to, and the hosting updater reads and resets.
    /// </summary>
    public static class UpdaterProgress
    {
        private static readonly object mLock = new object();
        private static double mProgress;

        public static void SlaveWorkerProgressIncrement(double Increment)
        {
            lock (mLock)
            {
                mProgress = Math.Min(100, mProgress + Increment);
            }
        }

        public static double SlaveWorkerProgress
        {
            get { lock (mLock) { return mProgress; } }
            set { lock (mLock) { mProgress = value; } }
        }
    }
}
