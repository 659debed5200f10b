using System;
using System.Collections.Generic;

namespace Renmeza.Support.Progress
{
    /// <summary>
    /// Progress of a task built from nested sub-tasks, as a percentage that only rises and never
    /// passes 100. Each sub-task takes a share of its parent's span; one started with a step count
    /// moves through that share as steps are added. The top level has no steps, so AddProgress
    /// there, and an EndSubTask with no sub-task open, change nothing. Safe across threads.
    /// </summary>
    public class ProgressUpdateInfo
    {
        /// <summary>
        /// Basic: callers add fixed steps. Bytes: callers weight their steps by the bytes moved.
        /// </summary>
        public enum ProgressMode { Basic, Bytes }

        private class SubTask
        {
            public double Start;    //Percent of the whole task where this sub-task began
            public double Span;     //Percent of the whole task this sub-task covers
            public double Steps;
            public double Done;
        }

        private readonly object mLock = new object();
        private readonly Stack<SubTask> mTasks = new Stack<SubTask>();
        private readonly ProgressMode mMode;
        private double mPercent;
        private volatile bool mAbort;

        public ProgressUpdateInfo(ProgressMode Mode = ProgressMode.Basic)
        {
            mMode = Mode;
            mTasks.Push(new SubTask { Start = 0, Span = 100 });
        }

        public void StartSubTask(int PercentOfParent)
        {
            StartSubTask(0, PercentOfParent);
        }

        /// <summary>
        /// The share is cut to what is left of the parent, so sub-tasks never overrun it.
        /// </summary>
        public void StartSubTask(int Steps, int PercentOfParent)
        {
            lock (mLock)
            {
                SubTask parent = mTasks.Peek();
                double span = Math.Min(parent.Span * PercentOfParent / 100.0, parent.Start + parent.Span - mPercent);
                mTasks.Push(new SubTask { Start = mPercent, Span = Math.Max(0, span), Steps = Steps });
            }
        }

        public void AddProgress(double Steps)
        {
            lock (mLock)
            {
                SubTask task = mTasks.Peek();
                if (task.Steps > 0)
                {
                    task.Done = Math.Min(task.Steps, task.Done + Steps);
                    MoveTo(task.Start + task.Span * task.Done / task.Steps);
                }
            }
        }

        /// <summary>
        /// Completes the open sub-task, filling its whole share.
        /// </summary>
        public void EndSubTask()
        {
            lock (mLock)
            {
                if (mTasks.Count > 1)
                {
                    SubTask task = mTasks.Pop();
                    MoveTo(task.Start + task.Span);
                }
            }
        }

        private void MoveTo(double Percent)
        {
            mPercent = Math.Min(100, Math.Max(mPercent, Percent));
        }

        /// <summary>
        /// Overall progress, 0 to 100.
        /// </summary>
        public double Percent
        {
            get { lock (mLock) { return mPercent; } }
        }

        public bool Abort
        {
            get { return mAbort; }
            set { mAbort = value; }
        }

        public ProgressMode CustomMode
        {
            get { return mMode; }
        }
    }
}
