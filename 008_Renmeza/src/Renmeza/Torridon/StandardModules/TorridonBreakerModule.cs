/*
 * Builds a breaker module's model from its config: sources, signals, groups, measurements and an
 * optional glitcher. For each configurable item it registers one base-class setting under its
 * terminal path, then applies the config's initial values. Most public Get and Set methods only
 * build a path with Src or Sig and hand it to the base class. The base class sends the command, or
 * skips it in demo mode, and stores the accepted value back into the model object through the
 * closure registered here. The Model_ methods read those same objects without device traffic, and
 * the connection-state methods combine them with the model's plug state.
 */
using System.Collections.Generic;
using System.Linq;
using Renmeza.Torridon.Devices;
using Renmeza.Torridon.Helpers;

namespace Renmeza.Torridon.StandardModules
{
    /// <summary>
    /// A breaker module: signals, each connected through a source that connects on plug (run:pow
    /// up) after its delay, optionally bouncing, and disconnects on pull; glitching, triggers,
    /// measurements and power injection where the config has them.
    /// Commands: "source n:delay|bounce:length|bounce:period|bounce:duty|bounce:mode|bounce:pattern|enable",
    /// "signal name:source|glitch|drive:open|drive:closed", "glitch:prbs|cycle|cycle:length|length",
    /// "run:glitch OFF|CYCLE|PRBS", "run:glitch:once", "run:pow up|down", "trigger:in:mode" and the
    /// other trigger settings, "power:inject:sync", "read:type:name?", "run:status?", "test?".
    /// </summary>
    public class TorridonBreakerModule : TorridonModuleBase
    {
        /// <summary>
        /// Maps each trigger setting path to the config list that names its choices; the
        /// constructor starts each setting at its list's first entry, or "" when the list has no
        /// entries.
        /// </summary>
        static readonly Dictionary<string, string> TriggerLists = new Dictionary<string, string>
        {
            { "trigger:in:mode", "TriggerInModes" }, { "trigger:out:mode", "TriggerOutModes" }, { "trigger:in:source", "TriggerInSources" },
            { "trigger:in:glitch", "TriggerInGlitchModes" }, { "trigger:in:type", "TriggerTypes" }
        };

        /// <summary>
        /// The model lists are filled once in the constructor and the registered settings hold
        /// references to these objects, so the Model_ getters hand out the same live objects that
        /// Get and Set read and write.
        /// </summary>
        readonly List<ModuleSource> mSources;
        readonly List<ModuleSignal> mSignals;
        readonly List<ModuleSignalGroup> mGroups;
        readonly List<ModuleMeasurement> mMeasurements;
        /// <summary>
        /// Null when the config has no GlitchVersion or it is 0; then no glitch setting exists and
        /// the glitch methods return the base class's not-supported error.
        /// </summary>
        readonly ModuleGlitcher mGlitcher;

        /// <summary>
        /// Config: Source=number,name,TIMED|ALWAYS_ON|ALWAYS_OFF|IMM_CHANGE[,BOUNCE][,ENABLE];
        /// Signal=name[,GLITCH][,DRIVE]; Group=name,signal,...; Measurement=name,type,unit;
        /// BouncePatternBits; GlitchVersion with GlitchLength and GlitchCycle limits and PrbsRatios;
        /// the trigger lists; Features (UserBounce, SignalDrive, Triggering, PowerInjection).
        /// </summary>
        public TorridonBreakerModule(ConfigHeaderInfo Config, AttachedDevice Device) : base(Config, Device)
        {
            // Fixes the pattern length for every source: the base class reads a pattern reply into
            // an array as long as the current one, so a pattern keeps this many bits for good.
            // With no BouncePatternBits the arrays are empty and no pattern setting is registered.
            int bits = int.Parse(Config.Settings.GetValue("BouncePatternBits") ?? "0");
            // Row fields are positional: number, name, type. The type goes through FromWire's enum
            // reading, so TIMED matches the member ending in _TIMED, and a type with no match
            // throws, failing the whole constructor. BOUNCE and ENABLE are looked for anywhere in
            // the row.
            mSources = Config.Rows("Source").Select(r => new ModuleSource { SourceNumber = int.Parse(r[0]), SourceName = r[1],
                SourceType = (ModuleSource_Type)FromWire(r[2], typeof(ModuleSource_Type), null), BounceAvail = r.Contains("BOUNCE"), SourceEnableAvail = r.Contains("ENABLE"), BouncePattern = new bool[bits] }).ToList();
            mSignals = Config.Rows("Signal").Select(r => new ModuleSignal { SignalName = r[0], GlitchAvail = r.Contains("GLITCH"), DriveAvail = r.Contains("DRIVE") }).ToList();
            mGroups = Config.Rows("Group").Select(r => new ModuleSignalGroup { GroupName = r[0], SignalNames = r.Skip(1).ToList() }).ToList();
            // The unit column is optional; a row with only name and type gives a null unit, which
            // Measure passes back as is.
            mMeasurements = Config.Rows("Measurement").Select(r => new ModuleMeasurement { Name = r[0], Type = r[1], Unit = r.Length > 2 ? r[2] : null }).ToList();

            // Only timed sources get settings; for a source of any other type every source Get or
            // Set returns the not-supported error.
            foreach (ModuleSource s in mSources.Where(x => x.SourceType == ModuleSource_Type.SOURCE_TIMED))
            {
                // Registration order is the order SyncFromDevice queries and SyncToDevice sends:
                // per timed source its delay, bounce items and enable, then each signal, run:pow,
                // glitch, trigger, power and measurement settings.
                Add(Src(s.SourceNumber, "delay"), () => s.InitialDelay, v => s.InitialDelay = v);
                if (s.BounceAvail)
                {
                    Add(Src(s.SourceNumber, "bounce:length"), () => s.BounceLength, v => s.BounceLength = v);
                    Add(Src(s.SourceNumber, "bounce:period"), () => s.BouncePeriod, v => s.BouncePeriod = v);
                    Add(Src(s.SourceNumber, "bounce:duty"), () => s.BounceDutyCycle, v => s.BounceDutyCycle = v);
                    Add(Src(s.SourceNumber, "bounce:mode"), () => s.BounceMode, v => s.BounceMode = v);
                    if (bits > 0) Add(Src(s.SourceNumber, "bounce:pattern"), () => s.BouncePattern, v => s.BouncePattern = v);
                }
                // SourceEnabled is also read by Model_GetSourceConnectionState, so changing it
                // changes the source's reported state while the module is plugged.
                if (s.SourceEnableAvail) Add(Src(s.SourceNumber, "enable"), () => s.SourceEnabled, v => s.SourceEnabled = v);
            }
            foreach (ModuleSignal s in mSignals)
            {
                // Every signal has a source setting; glitch and drive settings exist only where
                // the row names GLITCH or DRIVE, which is what SetSignals checks with Has before
                // setting a group member.
                Add(Sig(s.SignalName, "source"), () => s.SignalSource, v => s.SignalSource = v);
                if (s.GlitchAvail) Add(Sig(s.SignalName, "glitch"), () => s.GlitchEnabled, v => s.GlitchEnabled = v);
                if (s.DriveAvail)
                {
                    Add(Sig(s.SignalName, "drive:open"), () => s.DriveOpen, v => s.DriveOpen = v);
                    Add(Sig(s.SignalName, "drive:closed"), () => s.DriveClosed, v => s.DriveClosed = v);
                }
            }
            // The plug state is a bool kept by the setting itself and not saved, so
            // SyncToDeviceCommands never replugs the module; RunHotPlugEvent sends up or down, and
            // storing reads "up" as true and "down" as false.
            AddValue("run:pow", false, false);
            // GlitchCycle and GlitchLength limits are read for every glitch version, and
            // ModuleLimits throws on text it cannot parse as numbers.
            int version = int.Parse(Config.Settings.GetValue("GlitchVersion") ?? "0");
            if (version > 0)
            {
                ModuleGlitcher g = mGlitcher = new ModuleGlitcher { SignalGlitchVersion = version, SignalGlitchAvail = mSignals.Any(x => x.GlitchAvail), PrbsRatio = Model_GetPrbsRatios().FirstOrDefault() ?? "",
                    GlitchCycleLimits = new ModuleLimits(Config.Required("GlitchCycle")), GlitchLengthLimits = new ModuleLimits(Config.Required("GlitchLength")) };
                Add("glitch:prbs", () => g.PrbsRatio, v => g.PrbsRatio = v);
                // Version 1 keeps a cycle count (glitch:cycle), any other version a cycle length
                // (glitch:cycle:length); only one is registered, so the other pair of methods
                // returns the not-supported error.
                if (version == 1) Add("glitch:cycle", () => g.GlitchCycle, v => g.GlitchCycle = v);
                else Add("glitch:cycle:length", () => g.GlitchCycleLength, v => g.GlitchCycleLength = v);
                Add("glitch:length", () => g.GlitchLength, v => g.GlitchLength = v);
                // The running sequence is not saved, so restoring state never starts or stops
                // glitching.
                Add("run:glitch", () => g.Sequence, v => g.Sequence = v, false);
            }
            if (Triggering_Present)
            {
                foreach (KeyValuePair<string, string> t in TriggerLists) AddValue(t.Key, Config.List(t.Value).FirstOrDefault() ?? "");
                // run:status is read-only and unsaved; CheckRunInterruptStatus always queries it
                // from the device outside demo mode.
                AddValue("run:status", "", false);
            }
            if (PowerInjection_Present)
            {
                AddValue("power:inject:sync", false);
                // power:inject has no setter here and is not saved; its model value changes only
                // through a device query or an Initial line.
                AddValue("power:inject", false, false);
            }
            // The same path is built again in Measure; readings are unsaved so a state restore
            // never sends one back.
            foreach (ModuleMeasurement m in mMeasurements) Add("read:" + m.Type + ":" + m.Name, () => m.Value, v => m.Value = v, false);
            // Must stay last: ApplyInitialValues looks settings up by path and throws on one not
            // yet registered, and its values override the defaults set above, such as the first
            // trigger list entries.
            ApplyInitialValues();
        }

        /// <summary>
        /// Gives paths like "source 1:delay"; a setting line sent is that path, a space and the
        /// value text, e.g. "source 1:delay 100uS".
        /// </summary>
        static string Src(int Source, string Item)
        {
            return "source " + Source + ":" + Item;
        }

        static string Sig(string Signal, string Item)
        {
            return "signal " + Signal + ":" + Item;
        }

        #region Features
        /// <summary>
        /// Triggering and PowerInjection decide whether their settings are registered; UserBounce
        /// and SignalDrive change no registration in this class.
        /// </summary>
        public bool SourceUserBounce_Present { get { return ConfigHeader.Has("UserBounce"); } }
        public bool SignalDrive_Present { get { return ConfigHeader.Has("SignalDrive"); } }
        public bool Triggering_Present { get { return ConfigHeader.Has("Triggering"); } }
        public bool PowerInjection_Present { get { return ConfigHeader.Has("PowerInjection"); } }
        #endregion

        #region Model
        /// <summary>
        /// These return the live lists, not copies: editing an object changes what Get returns, but
        /// adding a source or signal to a list registers no setting for it.
        /// </summary>
        public List<ModuleSource> Model_GetSourceData() { return mSources; }
        public List<ModuleSignal> Model_GetSignalData() { return mSignals; }
        public List<ModuleSignalGroup> Model_GetSignalGroupData() { return mGroups; }
        public List<ModuleMeasurement> Model_GetMeasurements() { return mMeasurements; }
        public ModuleGlitcher Model_GetGlitchData() { return mGlitcher; }
        public List<string> Model_GetPrbsRatios() { return ConfigHeader.List("PrbsRatios"); }
        public List<string> Model_GetTriggerInModes() { return ConfigHeader.List("TriggerInModes"); }
        public List<string> Model_GetTriggerOutModes() { return ConfigHeader.List("TriggerOutModes"); }
        public List<string> Model_GetTriggerInSources() { return ConfigHeader.List("TriggerInSources"); }
        public List<string> Model_GetTriggerInGlitchModes() { return ConfigHeader.List("TriggerInGlitchModes"); }
        public List<string> Model_GetTriggerTypes() { return ConfigHeader.List("TriggerTypes"); }

        /// <summary>
        /// Signal and group names match ignoring case; the first match wins when names repeat.
        /// </summary>
        public ModuleSignal Model_GetSignal(string Name)
        {
            return mSignals.FirstOrDefault(s => s.SignalName.Equals(Name, System.StringComparison.OrdinalIgnoreCase));
        }

        public ModuleSignalGroup Model_GetSignalGroup(string Name)
        {
            return mGroups.FirstOrDefault(g => g.GroupName.Equals(Name, System.StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Always on / off sources are so; the others are connected while the module is plugged
        /// and the source is enabled.
        /// </summary>
        public ConnectionState Model_GetSourceConnectionState(int Source)
        {
            // An unknown source number gives false, so STATE_DISCONNECTED. ALWAYS_ON reads
            // connected even unplugged, ALWAYS_OFF never does, and any other type needs run:pow
            // true and SourceEnabled, so an enabled timed source reads disconnected until
            // RunHotPlugEvent(true) succeeds.
            ModuleSource s = mSources.FirstOrDefault(x => x.SourceNumber == Source);
            bool plugged;
            // Reads the model only (FromDevice false), so no command is sent; the status is
            // ignored because run:pow is registered for every module.
            Get("run:pow", false, out plugged);
            return State(new[] { s != null && (s.SourceType == ModuleSource_Type.SOURCE_ALWAYS_ON || (s.SourceType != ModuleSource_Type.SOURCE_ALWAYS_OFF && plugged && s.SourceEnabled)) });
        }

        public ConnectionState Model_GetSignalConnectionState(string Name)
        {
            ModuleSignal s = Model_GetSignal(Name);
            // An unknown signal name gives STATE_PARTIAL, not disconnected.
            return s == null ? ConnectionState.STATE_PARTIAL : Model_GetSourceConnectionState(s.SignalSource);
        }

        public ConnectionState Model_GetGroupConnectionState(string Name)
        {
            // A member counts only when fully connected; e.g. three members with two connected
            // give STATE_PARTIAL, and an unknown or empty group gives STATE_DISCONNECTED.
            return State(Members(Name).Select(s => Model_GetSourceConnectionState(s.SignalSource) == ConnectionState.STATE_CONNECTED));
        }

        /// <summary>
        /// Connected: glitching is on for every member that can glitch; disconnected: for none
        /// (also where no member can glitch).
        /// </summary>
        public ConnectionState Model_GetGroupGlitchEnableState(string Name)
        {
            return State(Members(Name).Where(s => s.GlitchAvail).Select(s => s.GlitchEnabled));
        }

        IEnumerable<ModuleSignal> Members(string Group)
        {
            ModuleSignalGroup group = Model_GetSignalGroup(Group);
            // Member names that match no signal are dropped, so a group never yields null entries.
            return group == null ? new ModuleSignal[0] : group.SignalNames.Select(Model_GetSignal).Where(s => s != null);
        }

        static ConnectionState State(IEnumerable<bool> On)
        {
            // Some true and all true gives CONNECTED, some but not all gives PARTIAL, none or no
            // items gives DISCONNECTED; a single value therefore never gives PARTIAL.
            return On.Any(x => x) ? (On.All(x => x) ? ConnectionState.STATE_CONNECTED : ConnectionState.STATE_PARTIAL) : ConnectionState.STATE_DISCONNECTED;
        }
        #endregion

        #region Sources
        /// <summary>
        /// Reads the model unless FromDevice is set, when "path?" is queried and the reply stored
        /// first; a path not registered for this source gives the not-supported error and the out
        /// type's default.
        /// </summary>
        public CommandResponse GetSourceInitialDelay(int Source, out TimeValue Value, bool FromDevice = false) { return Get(Src(Source, "delay"), FromDevice, out Value); }
        /// <summary>
        /// The model stores the value read back from its own wire text, so a TimeValue is kept as
        /// parsed from its shortest-unit form, not as the object passed in.
        /// </summary>
        public CommandResponse SetSourceInitialDelay(int Source, TimeValue Value) { return Set(Src(Source, "delay"), Value); }
        public CommandResponse GetSourceBounceLength(int Source, out TimeValue Value, bool FromDevice = false) { return Get(Src(Source, "bounce:length"), FromDevice, out Value); }
        public CommandResponse SetSourceBounceLength(int Source, TimeValue Value) { return Set(Src(Source, "bounce:length"), Value); }
        public CommandResponse GetSourceBouncePeriod(int Source, out TimeValue Value, bool FromDevice = false) { return Get(Src(Source, "bounce:period"), FromDevice, out Value); }
        public CommandResponse SetSourceBouncePeriod(int Source, TimeValue Value) { return Set(Src(Source, "bounce:period"), Value); }
        public CommandResponse GetSourceBounceDutyCycle(int Source, out int Value, bool FromDevice = false) { return Get(Src(Source, "bounce:duty"), FromDevice, out Value); }
        public CommandResponse SetSourceBounceDutyCycle(int Source, int Value) { return Set(Src(Source, "bounce:duty"), Value); }
        public CommandResponse GetSourceBounceMode(int Source, out Device_SourceBounceMode Value, bool FromDevice = false) { return Get(Src(Source, "bounce:mode"), FromDevice, out Value); }
        public CommandResponse SetSourceBounceMode(int Source, Device_SourceBounceMode Value) { return Set(Src(Source, "bounce:mode"), Value); }
        public CommandResponse GetSourceBouncePattern(int Source, out bool[] Value, bool FromDevice = false) { return Get(Src(Source, "bounce:pattern"), FromDevice, out Value); }
        /// <summary>
        /// Sent as hex, four bits a digit, and stored at the model's length: e.g.
        /// true,false,false,true,true sends "98", and a longer array's extra bits are dropped from
        /// the model.
        /// </summary>
        public CommandResponse SetSourceBouncePattern(int Source, bool[] Value) { return Set(Src(Source, "bounce:pattern"), Value); }
        public CommandResponse GetSourceEnable(int Source, out bool Value, bool FromDevice = false) { return Get(Src(Source, "enable"), FromDevice, out Value); }
        public CommandResponse SetSourceEnable(int Source, bool Value) { return Set(Src(Source, "enable"), Value); }
        #endregion

        #region Signals
        public CommandResponse GetSignalSource(string Signal, out int Source, bool FromDevice = false) { return Get(Sig(Signal, "source"), FromDevice, out Source); }
        /// <summary>
        /// Setters go through SetSignals, so they take a group name; the getters take only signal
        /// names. A name that is both a group and a signal is treated as the group.
        /// </summary>
        public CommandResponse SetSignalSource(string Signal, int Source) { return SetSignals(Signal, "source", Source); }
        public CommandResponse GetSignalGlitchEnable(string Signal, out bool Enable, bool FromDevice = false) { return Get(Sig(Signal, "glitch"), FromDevice, out Enable); }
        public CommandResponse SetSignalGlitchEnable(string Signal, bool Enable) { return SetSignals(Signal, "glitch", Enable); }

        public CommandResponse SetSignalDriveMode(string Signal, bool ClosedState, ModuleSignal.SignalDriveMode Mode)
        {
            return SetSignals(Signal, ClosedState ? "drive:closed" : "drive:open", Mode);
        }

        /// <summary>
        /// A group name sets each member that has the setting; the last failure is returned.
        /// </summary>
        CommandResponse SetSignals(string Name, string Item, object Value)
        {
            ModuleSignalGroup group = Model_GetSignalGroup(Name);
            CommandResponse res = Ok();
            // A group sets only members that have this setting, e.g. glitch skips signals without
            // GLITCH; a non-group name is tried as is, so an unknown one returns the not-supported
            // error. A group with no such member returns OK without sending.
            foreach (string signal in group == null ? new List<string> { Name } : group.SignalNames.Where(n => Has(Sig(n, Item))).ToList())
            {
                CommandResponse one = Set(Sig(signal, Item), Value);
                // Later members are still sent after a failure; only the last failure is kept.
                if (!Succeeded(one)) res = one;
            }
            return res;
        }
        #endregion

        #region Run_State
        public CommandResponse GetHotPlugState(out bool Plugged, bool FromDevice = false) { return Get("run:pow", FromDevice, out Plugged); }
        /// <summary>
        /// Sends "run:pow up" or "run:pow down"; the string passes through ToWire unchanged and is
        /// read back into the bool.
        /// </summary>
        public CommandResponse RunHotPlugEvent(bool Plug) { return Set("run:pow", Plug ? "up" : "down"); }

        /// <summary>
        /// Queries the device outside demo mode; without triggering the path is unregistered and
        /// the not-supported error comes back.
        /// </summary>
        public CommandResponse CheckRunInterruptStatus(out string Status) { return Get("run:status", true, out Status); }

        /// <summary>
        /// The self-test result lines (empty in demo mode: no test has run).
        /// </summary>
        public CommandResponse GetTestState(out List<string> Status)
        {
            Status = new List<string>();
            // On a failed send the reply is the empty list Send starts with, so Status is empty
            // for errors too.
            return DemoMode ? Ok() : Send("test?", out Status);
        }

        /// <summary>
        /// Not switched by DemoMode; it goes to the device even in a demo module.
        /// </summary>
        public bool CheckConnection() { return Device.CheckComms(); }
        #endregion

        #region Glitch
        public CommandResponse GetGlitchSequenceState(out Device_GlitchSequence State, bool FromDevice = false) { return Get("run:glitch", FromDevice, out State); }

        public CommandResponse GetGlitchState(out string State, bool FromDevice = false)
        {
            Device_GlitchSequence sequence;
            CommandResponse res = GetGlitchSequenceState(out sequence, FromDevice);
            // Gives the member name without its prefix, e.g. GLITCH_SEQUENCE_CYCLE gives CYCLE;
            // without glitching the error comes back with the text of the enum's default value.
            State = ToWire(sequence);
            return res;
        }

        public CommandResponse GetGlitchPrbs(out string Ratio, bool FromDevice = false) { return Get("glitch:prbs", FromDevice, out Ratio); }
        public CommandResponse SetGlitchPrbs(string Ratio) { return Set("glitch:prbs", Ratio); }
        /// <summary>
        /// Values are sent as given; the glitcher's ModuleLimits are not applied here.
        /// </summary>
        public CommandResponse GetGlitchCycle(out int Count, bool FromDevice = false) { return Get("glitch:cycle", FromDevice, out Count); }
        public CommandResponse SetGlitchCycle(int Count) { return Set("glitch:cycle", Count); }
        public CommandResponse GetGlitchCycleLength(out long Length, bool FromDevice = false) { return Get("glitch:cycle:length", FromDevice, out Length); }
        public CommandResponse SetGlitchCycleLength(long Length) { return Set("glitch:cycle:length", Length); }
        public CommandResponse GetGlitchLength(out long Length, bool FromDevice = false) { return Get("glitch:length", FromDevice, out Length); }
        public CommandResponse SetGlitchLength(long Length) { return Set("glitch:length", Length); }
        /// <summary>
        /// An action, not a setting: nothing is stored, and in demo mode nothing is sent.
        /// </summary>
        public CommandResponse RunGlitchOnce() { return Run("run:glitch:once"); }
        /// <summary>
        /// Sends "run:glitch CYCLE"; storing the accepted text finds GLITCH_SEQUENCE_CYCLE by its
        /// _CYCLE ending.
        /// </summary>
        public CommandResponse StartGlitchCycle() { return Set("run:glitch", Device_GlitchSequence.GLITCH_SEQUENCE_CYCLE); }
        public CommandResponse StartGlitchPrbs() { return Set("run:glitch", Device_GlitchSequence.GLITCH_SEQUENCE_PRBS); }
        public CommandResponse StopGlitch() { return Set("run:glitch", Device_GlitchSequence.GLITCH_SEQUENCE_OFF); }
        #endregion

        #region Triggers
        public CommandResponse GetTriggerInMode(out string Mode, bool FromDevice = false) { return Get("trigger:in:mode", FromDevice, out Mode); }
        /// <summary>
        /// Trigger values are plain strings, sent as given, trimmed on storing and not checked
        /// against the config lists.
        /// </summary>
        public CommandResponse SetTriggerInMode(string Mode) { return Set("trigger:in:mode", Mode); }
        public CommandResponse GetTriggerOutMode(out string Mode, bool FromDevice = false) { return Get("trigger:out:mode", FromDevice, out Mode); }
        public CommandResponse SetTriggerOutMode(string Mode) { return Set("trigger:out:mode", Mode); }
        public CommandResponse GetTriggerInSource(out string Source, bool FromDevice = false) { return Get("trigger:in:source", FromDevice, out Source); }
        public CommandResponse SetTriggerInSource(string Source) { return Set("trigger:in:source", Source); }
        public CommandResponse GetTriggerInGlitchMode(out string Mode, bool FromDevice = false) { return Get("trigger:in:glitch", FromDevice, out Mode); }
        public CommandResponse SetTriggerInGlitchMode(string Mode) { return Set("trigger:in:glitch", Mode); }
        public CommandResponse GetTriggerInType(out string Type, bool FromDevice = false) { return Get("trigger:in:type", FromDevice, out Type); }
        public CommandResponse SetTriggerInType(string Type) { return Set("trigger:in:type", Type); }
        #endregion

        #region Power_Injection_And_Measurements
        public CommandResponse GetPowerInjectionSyncEnable(out bool Enable, bool FromDevice = false) { return Get("power:inject:sync", FromDevice, out Enable); }
        public CommandResponse SetPowerInjectionSyncEnable(bool Enable) { return Set("power:inject:sync", Enable); }
        /// <summary>
        /// Read only: there is no setter, and power:inject is left out of the saved state.
        /// </summary>
        public CommandResponse GetPowerInjectionMode(out bool On, bool FromDevice = false) { return Get("power:inject", FromDevice, out On); }

        public CommandResponse GetPowerMeasurement(string Name, string Type, out double Value, out string Unit) { return Measure(Name, Type, out Value, out Unit); }
        public CommandResponse GetPicMeasurement(string Name, string Type, out double Value, out string Unit) { return Measure(Name, Type, out Value, out Unit); }

        /// <summary>
        /// Reads a measurement from the device ("read:type:name?").
        /// </summary>
        CommandResponse Measure(string Name, string Type, out double Value, out string Unit)
        {
            // The unit comes from the row with exactly this name and type, null when none or no
            // unit column; the value is queried outside demo mode and the reply's first word is
            // read, so "12000 mV" gives 12000.
            Unit = mMeasurements.Where(m => m.Name == Name && m.Type == Type).Select(m => m.Unit).FirstOrDefault();
            return Get("read:" + Type + ":" + Name, true, out Value);
        }
        #endregion

        #region Whole_State
        /// <summary>
        /// The command lines that set the module to the model's state (not the plug state).
        /// Error names a line too long to send, and is null when all can be sent.
        /// </summary>
        public List<string> SyncToDeviceCommands(out string Error)
        {
            // Saved lines in registration order; plug state, glitch sequence, run status, power
            // inject and measurements are left out.
            List<string> lines = SavedSettingLines();
            // Only the first over-long line is named; the full list is returned even then.
            Error = lines.Where(l => l.Length > 64).Select(l => "Command too long to send: " + l).FirstOrDefault();
            return lines;
        }

        /// <summary>
        /// Sends the model's whole state to the device; stops at the first failure.
        /// </summary>
        public CommandResponse SyncToDevice()
        {
            string error;
            List<string> lines = SyncToDeviceCommands(out error);
            // One over-long line stops the whole sync before anything is sent.
            if (error != null) return new CommandResponse(CommandResponse_Status.ERROR, error);
            foreach (string line in lines)
            {
                // Run sends nothing in demo mode, so a demo sync always succeeds; a WARNING reply
                // counts as success, and a failure leaves earlier lines already applied.
                CommandResponse res = Run(line);
                if (!Succeeded(res)) return res;
            }
            return Ok();
        }
        #endregion
    }
}
