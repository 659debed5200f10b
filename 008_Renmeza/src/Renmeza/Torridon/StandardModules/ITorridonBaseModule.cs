using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Renmeza.Torridon.Devices;
using Renmeza.Torridon.Helpers;

namespace Renmeza.Torridon.StandardModules
{
    public delegate void ScriptLineSent_Handler(string Text, CommsLogLine_Type Type);

    /// <summary>
    /// What every module screen needs of its module: the config it was built from, the device it
    /// talks to, and whether it runs on its model alone (demo mode).
    /// </summary>
    public interface ITorridonBaseModule
    {
        ConfigHeaderInfo ConfigHeader { get; }
        bool DemoMode { get; set; }
        AttachedDevice Device { get; }
    }

    /// <summary>
    /// The part the module classes share. Each setting of the model is kept under its terminal
    /// path (e.g. "source 1:delay"). A set sends "path value" and, when the device accepts it,
    /// the model takes the value; a query sends "path?" and parses the reply into the model. In
    /// demo mode nothing is sent: a set changes the model and a get answers from it.
    /// </summary>
    public abstract class TorridonModuleBase : ITorridonBaseModule
    {
        class Setting
        {
            public string Path;
            public Func<object> Value;
            public Action<string> Store;
            public bool Saved;
        }

        readonly List<Setting> mSettings = new List<Setting>();

        /// <summary>
        /// Raised with each line sent to the device (Send) and each line of its reply (response,
        /// or Response_Error for FAIL), so a script recorder keeps only the lines sent.
        /// </summary>
        public event ScriptLineSent_Handler ScriptLineSent;

        protected TorridonModuleBase(ConfigHeaderInfo Config, AttachedDevice Device)
        {
            ConfigHeader = Config;
            this.Device = Device;
        }

        public ConfigHeaderInfo ConfigHeader { get; private set; }
        public bool DemoMode { get; set; }
        public AttachedDevice Device { get; private set; }
        public DeviceIdentity IdentityInfo { get { return Device.IdentityInfo; } }

        #region Settings
        /// <summary>
        /// Registers a setting kept in the model objects. Saved settings are the ones that set the
        /// module to its state (SyncToDeviceCommands); the others are only read.
        /// </summary>
        protected void Add<T>(string Path, Func<T> Value, Action<T> Store, bool Saved = true)
        {
            mSettings.Add(new Setting { Path = Path, Value = () => Value(), Store = s => Store((T)FromWire(s, typeof(T), Value())), Saved = Saved });
        }

        /// <summary>
        /// Registers a setting whose model value is kept by the setting itself.
        /// </summary>
        protected void AddValue<T>(string Path, T Initial, bool Saved = true)
        {
            T value = Initial;
            Add(Path, () => value, v => value = v, Saved);
        }

        /// <summary>
        /// Applies the config's "Initial=path=value" lines to the model, so a demo module starts
        /// from a working state.
        /// </summary>
        protected void ApplyInitialValues()
        {
            foreach (string line in ConfigHeader.Settings.GetAllValues("Initial") ?? new List<string>())
            {
                int equals = line.IndexOf('=');
                Setting s = equals < 0 ? null : Find(line.Substring(0, equals).Trim());
                if (s == null) throw new FormatException("Initial value for an unknown setting: " + line);
                s.Store(line.Substring(equals + 1));
            }
        }

        Setting Find(string Path)
        {
            return mSettings.FirstOrDefault(s => s.Path.Equals(Path, StringComparison.OrdinalIgnoreCase));
        }

        protected bool Has(string Path)
        {
            return Find(Path) != null;
        }

        /// <summary>
        /// Gives the model's value of a setting; with FromDevice the device is asked first.
        /// </summary>
        protected CommandResponse Get<T>(string Path, bool FromDevice, out T Value)
        {
            Setting s = Find(Path);
            CommandResponse res = s == null ? Unknown(Path) : (FromDevice && !DemoMode) ? Query(s) : Ok();
            Value = s == null ? default(T) : (T)s.Value();
            return res;
        }

        CommandResponse Query(Setting S)
        {
            List<string> reply;
            CommandResponse res = Send(S.Path + "?", out reply);
            if (res.Status == CommandResponse_Status.OK)
            {
                try { S.Store(reply[0]); }
                catch (Exception) { res = new CommandResponse(CommandResponse_Status.ERROR, "Unexpected reply to " + S.Path + "?: " + string.Join(" ", reply)); }
            }
            return res;
        }

        /// <summary>
        /// Sets a setting on the device; the model takes the value once the device accepts it.
        /// </summary>
        protected CommandResponse Set(string Path, object Value)
        {
            Setting s = Find(Path);
            if (s == null) return Unknown(Path);
            string text = ToWire(Value);
            CommandResponse res = DemoMode ? Ok() : Send(Path + " " + text);
            if (Succeeded(res)) s.Store(text);
            return res;
        }

        /// <summary>
        /// Reads every setting from the device into the model; stops at the first failure.
        /// </summary>
        public virtual CommandResponse SyncFromDevice()
        {
            object value;
            foreach (Setting s in mSettings)
            {
                CommandResponse res = Get(s.Path, true, out value);
                if (!Succeeded(res)) return res;
            }
            return Ok();
        }

        /// <summary>
        /// The "path value" lines that set the module to the model's state.
        /// </summary>
        protected List<string> SavedSettingLines()
        {
            return mSettings.Where(s => s.Saved).Select(s => s.Path + " " + ToWire(s.Value())).ToList();
        }
        #endregion

        #region Commands
        /// <summary>
        /// Sends an action or a whole command line (nothing is sent in demo mode).
        /// </summary>
        protected CommandResponse Run(string Command)
        {
            List<string> reply;
            return DemoMode ? Ok() : Send(Command, out reply);
        }

        protected CommandResponse Send(string Command)
        {
            List<string> reply;
            return Send(Command, out reply);
        }

        /// <summary>
        /// Sends one line and reads the reply: a first line starting FAIL is an error, WARNING is
        /// INFO, anything else is OK with the first line as its message.
        /// </summary>
        protected CommandResponse Send(string Command, out List<string> Reply)
        {
            Reply = new List<string>();
            ScriptLineSent?.Invoke(Command, CommsLogLine_Type.Send);
            string error;
            try
            {
                Terminal.SynchronousResponseReader res = Device.ExecuteTerminalCommand(Command);
                error = res.Success ? null : res.Error ?? "No response";
                if (res.Success) Reply = res.TerminalResponse;
            }
            catch (Exception e)
            {
                error = e.Message;
            }
            if (error != null)
            {
                ScriptLineSent?.Invoke(error, CommsLogLine_Type.Request_Failed);
                return new CommandResponse(CommandResponse_Status.ERROR, Command + ": " + error);
            }
            string first = Reply.FirstOrDefault() ?? "";
            foreach (string line in Reply)
            {
                ScriptLineSent?.Invoke(line, line.StartsWith("FAIL") ? CommsLogLine_Type.Response_Error : CommsLogLine_Type.response);
            }
            if (first.StartsWith("FAIL")) return new CommandResponse(CommandResponse_Status.ERROR, Command + ": " + first);
            return new CommandResponse(first.StartsWith("WARNING") ? CommandResponse_Status.INFO : CommandResponse_Status.OK, first);
        }

        protected static CommandResponse Ok()
        {
            return new CommandResponse(CommandResponse_Status.OK, "");
        }

        static CommandResponse Unknown(string Path)
        {
            return new CommandResponse(CommandResponse_Status.ERROR, "'" + Path + "' is not supported by this module");
        }

        protected static bool Succeeded(CommandResponse Response)
        {
            return Response.Status == CommandResponse_Status.OK || Response.Status == CommandResponse_Status.INFO;
        }
        #endregion

        #region Wire format
        /// <summary>
        /// Text of a value in a command: ON/OFF, a time in its shortest unit (e.g. 100uS), a bit
        /// pattern in hex (first bit = top bit of the first digit), an enum member without its
        /// prefix (SOURCE_BOUNCE_MODE_RANDOM is RANDOM), numbers in invariant form.
        /// </summary>
        protected static string ToWire(object Value)
        {
            if (Value is bool) return (bool)Value ? "ON" : "OFF";
            if (Value is TimeValue) return new TimeValue(((TimeValue)Value).ToLongTime(TimeUnit.nS), TimeUnit.nS).ToMinString();
            bool[] bits = Value as bool[];
            if (bits != null) return string.Concat(Enumerable.Range(0, (bits.Length + 3) / 4).Select(d => Enumerable.Range(0, 4).Sum(b => d * 4 + b < bits.Length && bits[d * 4 + b] ? 8 >> b : 0).ToString("X")));
            if (Value is Enum) return Value.ToString().Substring(Value.ToString().LastIndexOf('_') + 1);
            return Convert.ToString(Value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Reads a reply (or a config value) as the setting's type; numbers take the first word,
        /// so "12000 mV" reads 12000. A pattern keeps the length of the current one (the
        /// module's), bits the text lacks being off.
        /// </summary>
        protected static object FromWire(string Text, Type Type, object Current)
        {
            Text = Text.Trim();
            if (Type == typeof(string)) return Text;
            if (Type == typeof(bool)) return new[] { "ON", "UP", "TRUE", "1", "ENABLED" }.Contains(Text.ToUpper());
            if (Type == typeof(TimeValue))
            {
                TimeValue time;
                if (!TimeValue.StringToTime(Text, out time)) throw new FormatException("Not a time: " + Text);
                return time;
            }
            if (Type == typeof(bool[])) return Enumerable.Range(0, ((bool[])Current).Length).Select(i => i / 4 < Text.Length && (Convert.ToInt32(Text[i / 4].ToString(), 16) & (8 >> (i % 4))) != 0).ToArray();
            if (Type.IsEnum)
            {
                string[] names = Enum.GetNames(Type);
                return Enum.Parse(Type, names.FirstOrDefault(n => n.Equals(Text, StringComparison.OrdinalIgnoreCase)) ?? names.First(n => n.EndsWith("_" + Text, StringComparison.OrdinalIgnoreCase)));
            }
            return Convert.ChangeType(Text.Split(' ')[0], Type, CultureInfo.InvariantCulture);
        }
        #endregion
    }

    /// <summary>
    /// Allowed values of a module setting: Min to Max in steps of Step from Min. Config text
    /// "min:max:step" (the step may be left out: 1).
    /// </summary>
    public class ModuleLimits
    {
        public long Min;
        public long Max;
        public long Step;

        public ModuleLimits(string Text)
        {
            long[] parts = Text.Split(':').Select(p => long.Parse(p.Trim(), CultureInfo.InvariantCulture)).ToArray();
            Min = parts[0];
            Max = parts[1];
            Step = parts.Length > 2 ? parts[2] : 1;
        }

        /// <summary>
        /// The allowed value nearest to Value (Min or Max outside the range).
        /// </summary>
        public long GetClosestValue(long Value)
        {
            if (Value <= Min) return Min;
            if (Value >= Max) return Max;
            return Math.Min(Max, Min + (Value - Min + Step / 2) / Step * Step);
        }
    }
}
