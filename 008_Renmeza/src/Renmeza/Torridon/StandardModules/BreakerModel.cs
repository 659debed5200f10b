using System.Collections.Generic;
using Renmeza.Torridon.Helpers;

namespace Renmeza.Torridon.StandardModules
{
    public enum ModuleSource_Type { SOURCE_TIMED, SOURCE_ALWAYS_ON, SOURCE_ALWAYS_OFF, SOURCE_IMM_CHANGE }

    public enum Device_SourceBounceMode { SOURCE_BOUNCE_MODE_RANDOM, SOURCE_BOUNCE_MODE_CUSTOM }

    public enum Device_GlitchSequence { GLITCH_SEQUENCE_OFF, GLITCH_SEQUENCE_CYCLE, GLITCH_SEQUENCE_PRBS }

    /// <summary>
    /// Connected, disconnected, or (for a group) some of each.
    /// </summary>
    public enum ConnectionState { STATE_CONNECTED, STATE_DISCONNECTED, STATE_PARTIAL }

    /// <summary>
    /// A breaker source: what connects the signals assigned to it, and when.
    /// </summary>
    public class ModuleSource
    {
        public int SourceNumber;
        public string SourceName;
        public ModuleSource_Type SourceType;
        public bool BounceAvail;
        public bool SourceEnableAvail;
        public bool SourceEnabled = true;
        public TimeValue InitialDelay = new TimeValue(0, TimeUnit.nS);
        public TimeValue BounceLength = new TimeValue(0, TimeUnit.nS);
        public TimeValue BouncePeriod = new TimeValue(0, TimeUnit.nS);
        public int BounceDutyCycle;
        public Device_SourceBounceMode BounceMode;
        public bool[] BouncePattern;
    }

    public class ModuleSignal
    {
        /// <summary>
        /// What the module drives on a signal while it is open (pulled) or closed.
        /// </summary>
        public enum SignalDriveMode { DRIVE_DISABLED, DRIVE_ENABLED_HIGH, DRIVE_ENABLED_LOW }

        public string SignalName;
        public int SignalSource;
        public bool GlitchAvail;
        public bool GlitchEnabled;
        public bool DriveAvail;
        public SignalDriveMode DriveOpen;
        public SignalDriveMode DriveClosed;
    }

    public class ModuleSignalGroup
    {
        public string GroupName;
        public List<string> SignalNames;
    }

    public class ModuleMeasurement
    {
        public string Name;
        public string Type;
        public string Unit;
        public double Value;
    }

    /// <summary>
    /// The glitch engine: version 1 repeats a glitch a number of times (GlitchCycle), later
    /// versions for a time (GlitchCycleLength, ns). Lengths are in ns.
    /// </summary>
    public class ModuleGlitcher
    {
        public bool SignalGlitchAvail;
        public int SignalGlitchVersion;
        public string PrbsRatio;
        public int GlitchCycle;
        public long GlitchCycleLength;
        public long GlitchLength;
        public Device_GlitchSequence Sequence;
        public ModuleLimits GlitchCycleLimits;
        public ModuleLimits GlitchLengthLimits;

        /// <summary>
        /// The allowed glitch length nearest to Value (ns), with its text (e.g. 100nS) and its
        /// number of length steps.
        /// </summary>
        public long GetClosestLengthValue(long Value, out string Text, out int Steps)
        {
            long length = GlitchLengthLimits.GetClosestValue(Value);
            Text = new TimeValue(length, TimeUnit.nS).ToMinString();
            Steps = (int)(length / GlitchLengthLimits.Step);
            return length;
        }
    }
}
