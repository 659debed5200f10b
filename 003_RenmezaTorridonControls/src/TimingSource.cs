using System.Drawing;
using Renmeza.Torridon.Helpers;

namespace Renmeza.Torridon.Controls
{
    /// <summary>
    /// One timed source as TimingDisplay draws it and TimingSourceSetup edits it. Public fields, so
    /// callers can pass them as out arguments and set the times in place.
    /// </summary>
    public class TimingSource
    {
        /// <summary>
        /// None switches once at the initial delay; Simple bounces at the period and duty cycle;
        /// User bounces with CustomPattern.
        /// </summary>
        public enum BouncePatternType { None, Simple, User }

        public string Name;
        public Color SourceColor;
        public bool Enabled;
        public bool EnableAvail;
        public bool BounceAvail;
        public bool UserBounceAvail;
        public TimeValue InitialDelay;
        public TimeValue BounceLength;
        public TimeValue BouncePeriod;
        public int BounceDutyCycle;
        public bool[] CustomPattern;
        public BouncePatternType PinBounceMode;
        public object Tag;
    }
}
