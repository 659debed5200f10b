/*
 * Turns the config's Port rows into PowerModulePort objects and registers one settings path per
 * port and feature, then offers Get and Set wrappers that build those same paths. Which paths
 * exist depends on the feature names in the config header, so a wrapper for an absent feature asks
 * for a path that was never registered. The level and pattern:repeat paths are bound by getter and
 * setter to fields of the port objects, so the path and the object stay in step. Output patterns
 * live in each port's list: points are edited in the model, then SetOutputPattern sends them, and
 * GetOutputPattern can read them back into the same list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using Renmeza.Torridon.Devices;

namespace Renmeza.Torridon.StandardModules
{
    /// <summary>
    /// An output port of a power module: its nominal voltage and DC level (mV), its output
    /// pattern and its limits.
    /// </summary>
    public class PowerModulePort
    {
        /// <summary>
        /// A point of an output pattern: at Time (uS from the pattern start) the output is Voltage
        /// (mV added to the DC level), ramped from the point before when Interpolate is set.
        /// </summary>
        public class PowerModulePatternPoint
        {
            public int Time;
            public int Voltage;
            public bool Interpolate;

            public PowerModulePatternPoint(int Time, int Voltage, bool Interpolate)
            {
                this.Time = Time;
                this.Voltage = Voltage;
                this.Interpolate = Interpolate;
            }
        }

        public string PortName;
        public Color PortColor;
        public int NominalVoltage;
        public int DcVoltage;
        /// <summary>
        /// The "pattern:repeat" setter writes this on every port and its getter reads port 0, so
        /// all ports carry one shared count.
        /// </summary>
        public int PatternRepeatCount = 1;
        /// <summary>
        /// AddPatternPoint keeps this in ascending Time order with one point per time;
        /// GetOutputPattern refills it in whatever order the device reports its points.
        /// </summary>
        public List<PowerModulePatternPoint> OutputPattern = new List<PowerModulePatternPoint>();
        /// <summary>
        /// Parsed from the config's "min:max:step" fields; VoltageLimits.Max becomes the starting
        /// value of the port's "limit" path.
        /// </summary>
        public ModuleLimits VoltageLimits;
        public ModuleLimits CurrentMeasureLimits;
        public ModuleLimits PatternRepeatLimits;
    }

    /// <summary>
    /// A programmable power module: ports with DC levels and output patterns, power up / down
    /// ("run:pow up|down"), recording, triggers and thresholds, and per-port measurements.
    /// Commands: "port name:level|record:voltage|record:current|threshold:current|threshold:power|
    /// limit|pulldown|caps", "port name:pattern:count", "port name:pattern:point i time,mV,0|1",
    /// "pattern:repeat", "pattern:trigger[:type]", "record:average|trigger:mode|trigger:type|
    /// pretrigger|depth", "trigger:out:mode", "power:trigger:mode", "output:mode", "cable?",
    /// "read:voltage|current|temperature:port?".
    /// Config: Port=name,colour,nominal mV,voltage limits,current limits,repeat limits (limits
    /// "min:max:step");
    /// MemoryCapacity (samples), CurrentMeasSize (bytes a current sample takes); Features.
    /// </summary>
    public class TorridonPowerModule : TorridonModuleBase
    {
        public enum CableStatus { DETECTED, NOT_DETECTED }
        public enum RecordChannelType { voltage, current }
        public enum ThresholdChannelType { current, power }

        public enum OutputModeDetail
        {
            [Description("Fixed output mode")] FIXED,
            [Description("No output cable detected: output mode fixed")] NO_CABLE,
            [Description("Output cable detected: output mode selectable")] SELECTABLE
        }

        readonly List<PowerModulePort> mPorts;
        readonly long mMemoryCapacity;
        readonly int mCurrentMeasSize;

        public TorridonPowerModule(ConfigHeaderInfo Config, AttachedDevice Device) : base(Config, Device)
        {
            // Each Port row needs at least six fields; a non-numeric nominal voltage makes
            // int.Parse throw a FormatException, so construction fails.
            mPorts = Config.Rows("Port").Select(r => new PowerModulePort { PortName = r[0], PortColor = Color.FromName(r[1]), NominalVoltage = int.Parse(r[2]),
                VoltageLimits = new ModuleLimits(r[3]), CurrentMeasureLimits = new ModuleLimits(r[4]), PatternRepeatLimits = new ModuleLimits(r[5]) }).ToList();
            mMemoryCapacity = long.Parse(Config.Required("MemoryCapacity"));
            mCurrentMeasSize = int.Parse(Config.Required("CurrentMeasSize"));
            // Stored as a bool, although SetPowerUpState sends "up" or "down" rather than a bool.
            AddValue("run:pow", false, false);
            AddValue("cable", CableStatus.NOT_DETECTED, false);
            // These five string paths are registered whatever features the config names, unlike
            // the feature-gated paths below.
            foreach (string item in new[] { "record:average", "record:trigger:mode", "record:trigger:type", "pattern:trigger:type", "trigger:out:mode" }) AddValue(item, "");
            foreach (PowerModulePort p in mPorts)
            {
                // Bound through getter and setter, so a change made through the path lands in the
                // port's DcVoltage.
                Add(PortPath(p.PortName, "level"), () => p.DcVoltage, v => p.DcVoltage = v);
                // The enum names are lowercase, so for a port "A" this gives "port
                // A:record:voltage" and "port A:record:current", the paths
                // GetRecordChannelEnableState asks for.
                foreach (RecordChannelType t in Enum.GetValues(typeof(RecordChannelType))) AddValue(PortPath(p.PortName, "record:" + t), false);
                if (Model_TriggeringPresent() || Model_ThresholdRecordTrigger_Present())
                {
                    // Starts at -1, the value the threshold getter documents as disabled.
                    foreach (ThresholdChannelType t in Enum.GetValues(typeof(ThresholdChannelType))) AddValue(PortPath(p.PortName, "threshold:" + t), -1L);
                }
                if (Model_OutputVoltageLimit_Present()) AddValue(PortPath(p.PortName, "limit"), (int)p.VoltageLimits.Max);
                if (Model_OutputPullDown_Present()) AddValue(PortPath(p.PortName, "pulldown"), false);
                if (Model_OutputCapacitance_Present()) AddValue(PortPath(p.PortName, "caps"), false);
                // These paths put the port name last ("read:voltage:A"), not in PortPath form, to
                // match the measurement getters below.
                foreach (string m in new[] { "voltage", "current", "temperature" }) AddValue("read:" + m + ":" + p.PortName, 0, false);
            }
            if (Model_TriggeringPresent()) AddValue("pattern:trigger", false);
            // Needs one of the two triggering features and also OutputVoltageLimit.
            if ((Model_TriggeringPresent() || Model_ThresholdRecordTrigger_Present()) && Model_OutputVoltageLimit_Present()) AddValue("power:trigger:mode", "");
            if (Model_OutputModeSwitch_Present()) AddValue("output:mode", "");
            if (Model_PreTriggerOffset_Present()) AddValue("record:pretrigger", 0);
            if (Model_MemorySizable_Present()) AddValue("record:depth", 100f);
            // The getter indexes port 0, so the config must hold at least one Port row for this
            // path to be readable.
            Add("pattern:repeat", () => mPorts[0].PatternRepeatCount, v => mPorts.ForEach(p => p.PatternRepeatCount = v));
            ApplyInitialValues();
        }

        /// <summary>
        /// PortPath("A", "level") gives "port A:level".
        /// </summary>
        static string PortPath(string Port, string Item)
        {
            return "port " + Port + ":" + Item;
        }

        #region Model
        /// <summary>
        /// Each check looks the feature name up in the config header on every call, so the results
        /// follow the header as loaded.
        /// </summary>
        public bool Model_TriggeringPresent() { return ConfigHeader.Has("Triggering"); }
        public bool Model_ThresholdRecordTrigger_Present() { return ConfigHeader.Has("ThresholdRecordTrigger"); }
        public bool Model_MultiRangeThresh_Present() { return ConfigHeader.Has("MultiRangeThresh"); }
        public bool Model_OutputVoltageLimit_Present() { return ConfigHeader.Has("OutputVoltageLimit"); }
        public bool Model_OutputPullDown_Present() { return ConfigHeader.Has("OutputPullDown"); }
        public bool Model_OutputCapacitance_Present() { return ConfigHeader.Has("OutputCapacitance"); }
        public bool Model_OutputModeSwitch_Present() { return ConfigHeader.Has("OutputModeSwitch"); }
        public bool Model_PreTriggerOffset_Present() { return ConfigHeader.Has("PreTriggerOffset"); }
        public bool Model_MemorySizable_Present() { return ConfigHeader.Has("MemorySizable"); }
        public long Model_MemoryCapacity() { return mMemoryCapacity; }
        public int Model_CurrentMeasSize() { return mCurrentMeasSize; }
        public List<PowerModulePort> Model_GetPortData() { return mPorts; }
        public PowerModulePort Model_GetPort(int Index) { return mPorts[Index]; }

        public CableStatus CableState
        {
            get
            {
                CableStatus cable;
                // Passes false for FromDevice, as the Get wrappers do by default.
                Get("cable", false, out cable);
                return cable;
            }
        }

        public OutputModeDetail DetailedOutputMode
        {
            // Without OutputModeSwitch the mode is FIXED; with it, NOT_DETECTED gives NO_CABLE and
            // DETECTED gives SELECTABLE.
            get { return !Model_OutputModeSwitch_Present() ? OutputModeDetail.FIXED : CableState == CableStatus.NOT_DETECTED ? OutputModeDetail.NO_CABLE : OutputModeDetail.SELECTABLE; }
        }
        #endregion

        #region Settings
        public CommandResponse GetPowerUpState(out bool On, bool FromDevice = false) { return Get("run:pow", FromDevice, out On); }
        public CommandResponse SetPowerUpState(bool On) { return Set("run:pow", On ? "up" : "down"); }
        public CommandResponse GetPortDcLevel(string Port, out int Level, bool FromDevice = false) { return Get(PortPath(Port, "level"), FromDevice, out Level); }
        /// <summary>
        /// The limit, pulldown and caps paths exist only when their feature flags are set in the
        /// config.
        /// </summary>
        public CommandResponse GetPortVoltageLimit(string Port, out int Limit, bool FromDevice = false) { return Get(PortPath(Port, "limit"), FromDevice, out Limit); }
        public CommandResponse GetOutputPulldownEnable(string Port, out bool Enable, bool FromDevice = false) { return Get(PortPath(Port, "pulldown"), FromDevice, out Enable); }
        public CommandResponse GetOutputCapacitanceEnable(string Port, out bool Enable, bool FromDevice = false) { return Get(PortPath(Port, "caps"), FromDevice, out Enable); }
        public CommandResponse GetRecordChannelEnableState(string Port, RecordChannelType Type, out bool Enable, bool FromDevice = false) { return Get(PortPath(Port, "record:" + Type), FromDevice, out Enable); }

        /// <summary>
        /// Threshold in uA (current) or uW (power); -1 when disabled.
        /// </summary>
        public CommandResponse GetTriggerOutThreshold(string Port, ThresholdChannelType Type, out long Threshold, bool FromDevice = false) { return Get(PortPath(Port, "threshold:" + Type), FromDevice, out Threshold); }

        public CommandResponse GetRecordAverageMode(out string Mode, bool FromDevice = false) { return Get("record:average", FromDevice, out Mode); }
        public CommandResponse GetRecordTriggerMode(out string Mode, bool FromDevice = false) { return Get("record:trigger:mode", FromDevice, out Mode); }
        public CommandResponse GetRecordTriggerType(out string Type, bool FromDevice = false) { return Get("record:trigger:type", FromDevice, out Type); }
        public CommandResponse GetRecordDepth(out float Percent, bool FromDevice = false) { return Get("record:depth", FromDevice, out Percent); }
        public CommandResponse GetTriggerOffset(out int Percent, bool FromDevice = false) { return Get("record:pretrigger", FromDevice, out Percent); }
        public CommandResponse GetPatternRunExternalTriggerEnable(out bool Enable, bool FromDevice = false) { return Get("pattern:trigger", FromDevice, out Enable); }
        public CommandResponse GetPatternRunExternalTriggerType(out string Type, bool FromDevice = false) { return Get("pattern:trigger:type", FromDevice, out Type); }
        public CommandResponse GetTriggerOutMode(out string Mode, bool FromDevice = false) { return Get("trigger:out:mode", FromDevice, out Mode); }
        public CommandResponse GetPowerUpTriggerMode(out string Mode, bool FromDevice = false) { return Get("power:trigger:mode", FromDevice, out Mode); }
        public CommandResponse GetOutputMode(out string Mode, bool FromDevice = false) { return Get("output:mode", FromDevice, out Mode); }

        /// <summary>
        /// Measurements are read from the device: mV, mA and degrees C.
        /// </summary>
        public CommandResponse GetPortVoltageMeasurement(string Port, out int Voltage) { return Get("read:voltage:" + Port, true, out Voltage); }
        /// <summary>
        /// Like the voltage reading, these always pass true for FromDevice.
        /// </summary>
        public CommandResponse GetPortCurrentMeasurement(string Port, out int Current) { return Get("read:current:" + Port, true, out Current); }
        public CommandResponse GetPortTemperatureMeasurement(string Port, out int Temperature) { return Get("read:temperature:" + Port, true, out Temperature); }
        #endregion

        #region Output_Pattern
        public CommandResponse GetPatternRepeats(out int Count, bool FromDevice = false) { return Get("pattern:repeat", FromDevice, out Count); }

        /// <summary>
        /// 1 runs the patterns once, 65535 repeats them until stopped.
        /// </summary>
        public CommandResponse SetPatternRepeats(int Count) { return Set("pattern:repeat", Count); }

        /// <summary>
        /// Matches names ignoring case; First throws InvalidOperationException when no port has the
        /// name, so every pattern method below fails that way for an unknown port.
        /// </summary>
        PowerModulePort PortNamed(string Name)
        {
            return mPorts.First(p => p.PortName.Equals(Name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Puts a point into the port's pattern in time order; a point at the same time is
        /// replaced. With ModelOnly the device keeps its pattern until SetOutputPattern.
        /// </summary>
        public CommandResponse AddPatternPoint(string Port, PowerModulePort.PowerModulePatternPoint Point, bool ModelOnly)
        {
            List<PowerModulePort.PowerModulePatternPoint> pattern = PortNamed(Port).OutputPattern;
            // FindIndex gives the first point at or after the new time. With times 0, 100, 300:
            // adding 200 gives index 2 and an insert, so 0, 100, 200, 300; adding 100 gives index
            // 1 with an equal time, so it is replaced; adding 400 gives -1, so it is appended.
            int index = pattern.FindIndex(p => p.Time >= Point.Time);
            if (index < 0) pattern.Add(Point);
            else if (pattern[index].Time == Point.Time) pattern[index] = Point;
            else pattern.Insert(index, Point);
            // Unless ModelOnly is set, the whole pattern of the port is resent, not only the new
            // point.
            return ModelOnly ? Ok() : SetOutputPattern(Port);
        }

        /// <summary>
        /// Removes a point from the port's pattern in the model.
        /// </summary>
        public CommandResponse DeletePatternPoint(string Port, int Index)
        {
            List<PowerModulePort.PowerModulePatternPoint> pattern = PortNamed(Port).OutputPattern;
            // An out-of-range index returns ERROR instead of throwing; only the model changes and
            // nothing is sent to the device.
            if (Index < 0 || Index >= pattern.Count) return new CommandResponse(CommandResponse_Status.ERROR, "No point " + Index + " in the " + Port + " pattern");
            pattern.RemoveAt(Index);
            return Ok();
        }

        public CommandResponse ClearOutputPattern(string Port, bool ModelOnly)
        {
            PortNamed(Port).OutputPattern.Clear();
            return ModelOnly ? Ok() : SetOutputPattern(Port);
        }

        /// <summary>
        /// Sends the model's pattern of a port: its points, then their count.
        /// </summary>
        public CommandResponse SetOutputPattern(string Port)
        {
            List<PowerModulePort.PowerModulePatternPoint> pattern = PortNamed(Port).OutputPattern;
            // Index i is the list position, so a point at time 0 of 500 mV with ramping becomes
            // "port A:pattern:point 0 0,500,1".
            List<string> lines = pattern.Select((p, i) => PortPath(Port, "pattern:point " + i) + " " + p.Time + "," + p.Voltage + "," + (p.Interpolate ? 1 : 0)).ToList();
            // The count goes last, after every point line.
            lines.Add(PortPath(Port, "pattern:count") + " " + pattern.Count);
            foreach (string line in lines)
            {
                CommandResponse res = Run(line);
                // Stops at the first failing command; the lines before it have already been run.
                if (!Succeeded(res)) return res;
            }
            return Ok();
        }

        /// <summary>
        /// The port's pattern (the model's list, which keeps its identity); FromDevice reads it
        /// from the device first.
        /// </summary>
        public CommandResponse GetOutputPattern(string Port, out List<PowerModulePort.PowerModulePatternPoint> Points, bool FromDevice = false)
        {
            // Points is the model's own list, so the caller sees later edits and the refill below.
            Points = PortNamed(Port).OutputPattern;
            // In DemoMode, or when FromDevice is false, the model's list is returned unchanged.
            if (!FromDevice || DemoMode) return Ok();
            List<string> reply;
            CommandResponse res = Send(PortPath(Port, "pattern:count?"), out reply);
            List<PowerModulePort.PowerModulePatternPoint> read = new List<PowerModulePort.PowerModulePatternPoint>();
            try
            {
                // When the count query fails, count is 0, the loop is skipped and the failing
                // response is returned below without touching the model.
                int count = res.Status == CommandResponse_Status.OK ? int.Parse(reply[0]) : 0;
                for (int i = 0; i < count; i++)
                {
                    res = Send(PortPath(Port, "pattern:point " + i + "?"), out reply);
                    // A failing point query leaves res non-OK, so the partial read is dropped and
                    // the model keeps its old points.
                    if (res.Status != CommandResponse_Status.OK) break;
                    // A reply "0,500,1" gives Time 0, Voltage 500 and Interpolate true; fewer than
                    // three fields or a non-numeric field throws, which the catch turns into an
                    // ERROR.
                    int[] f = reply[0].Split(',').Select(int.Parse).ToArray();
                    read.Add(new PowerModulePort.PowerModulePatternPoint(f[0], f[1], f[2] != 0));
                }
            }
            catch (Exception)
            {
                return new CommandResponse(CommandResponse_Status.ERROR, "Unexpected pattern reply: " + string.Join(" ", reply));
            }
            if (res.Status != CommandResponse_Status.OK) return res;
            // Cleared and refilled in place, so references handed out earlier still see the
            // device's pattern.
            Points.Clear();
            Points.AddRange(read);
            return res;
        }
        #endregion
    }
}
