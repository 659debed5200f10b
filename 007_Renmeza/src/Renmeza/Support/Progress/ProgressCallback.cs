/*
 * Delegate type for progress callbacks that receive an integer increment.
 */
using System;

namespace Renmeza.Support.Progress
{
    public delegate void ProgressUpdaterCallback(int Incr);
}
