using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Renmeza.Support;
using Renmeza.Torridon.Devices;

namespace Renmeza.Torridon.StandardModules
{
    /// <summary>
    /// One module config file (*.qfg): "key=value" lines, '#' comments. The header keys say which
    /// modules it is for; the other keys describe the module's model, a key given on several lines
    /// making a list (one "Source=" line per source, and so on).
    /// </summary>
    public class ConfigHeaderInfo
    {
        public string DeviceClass;
        public string DeviceDescription;
        public List<string> DeviceNumbers;
        public decimal MinFirmwareRequired;
        public FpgaVersionNumber MinFpgaRequired;
        /// <summary>
        /// 1: ToString gives the part number without its revision; otherwise the device number.
        /// </summary>
        public int ToStringMode;
        internal CSV.SettingsGroup Settings;

        internal ConfigHeaderInfo(string FilePath)
        {
            Settings = new CSV.SettingsGroup(File.ReadAllLines(FilePath).Select(l => l.Trim()).Where(l => l.Length > 0 && l[0] != '#').ToList());
            if (Settings.Settings == null) throw new FormatException("every line must be key=value");
            DeviceClass = Required("DeviceClass");
            DeviceDescription = Required("DeviceDescription");
            DeviceNumbers = List("DeviceNumbers");
            if (DeviceNumbers.Count == 0) throw new FormatException("DeviceNumbers is missing");
            MinFirmwareRequired = decimal.Parse(Required("MinFirmwareRequired"), CultureInfo.InvariantCulture);
            MinFpgaRequired = new FpgaVersionNumber(Settings.GetValue("MinFpgaRequired") ?? "0");
        }

        internal string Required(string Key)
        {
            string value = Settings.GetValue(Key);
            if (string.IsNullOrEmpty(value)) throw new FormatException(Key + " is missing");
            return value;
        }

        /// <summary>
        /// A comma separated value as a list (empty when the key is absent).
        /// </summary>
        internal List<string> List(string Key)
        {
            return (Settings.GetValue(Key) ?? "").Split(',').Select(s => s.Trim()).Where(s => s.Length > 0).ToList();
        }

        /// <summary>
        /// Each line of a repeated key, split at its commas.
        /// </summary>
        internal List<string[]> Rows(string Key)
        {
            return (Settings.GetAllValues(Key) ?? new List<string>()).Select(v => v.Split(',').Select(s => s.Trim()).ToArray()).ToList();
        }

        internal bool Has(string Feature)
        {
            return List("Features").Contains(Feature, StringComparer.OrdinalIgnoreCase);
        }

        public string ToString(int Index)
        {
            string part, revision;
            PartAndRevision(out part, out revision, Index);
            return ToStringMode == 1 ? part : DeviceNumbers[Index];
        }

        /// <summary>
        /// Splits a device number at its dash: "QTL1521-01" is part QTL1521, revision 01.
        /// </summary>
        public void PartAndRevision(out string PartNumber, out string Revision, int Index)
        {
            string number = DeviceNumbers[Index];
            int dash = number.IndexOf('-');
            PartNumber = dash < 0 ? number : number.Substring(0, dash);
            Revision = dash < 0 ? "" : number.Substring(dash + 1);
        }
    }
}
