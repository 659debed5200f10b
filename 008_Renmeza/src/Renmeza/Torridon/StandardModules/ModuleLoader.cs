using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Renmeza.Torridon.Devices;

namespace Renmeza.Torridon.StandardModules
{
    /// <summary>
    /// Reads the module config files (*.qfg) of the program's config folder and of the
    /// application-data folder (imported configs), and builds the module class a config names
    /// for a device or for a demo.
    /// </summary>
    public class ModuleLoader
    {
        readonly List<ConfigHeaderInfo> mConfigs = new List<ConfigHeaderInfo>();

        /// <summary>
        /// One line per config file that could not be read: file name and reason.
        /// </summary>
        public List<string> Errors { get; } = new List<string>();

        /// <summary>
        /// How many configs named the device of the last CreateModuleInterface call.
        /// </summary>
        public int ConfigMatches { get; private set; }

        public ModuleLoader(string ConfigDir, string AppDataDir)
        {
            foreach (string dir in new[] { ConfigDir, AppDataDir }.Where(Directory.Exists))
            {
                foreach (string file in Directory.GetFiles(dir, "*.qfg"))
                {
                    try
                    {
                        ConfigHeaderInfo config = new ConfigHeaderInfo(file);
                        // Building the model once reports a bad model line now, not on opening.
                        Create(config, new AttachedDevice());
                        mConfigs.Add(config);
                    }
                    catch (Exception e)
                    {
                        Errors.Add(Path.GetFileName(file) + ": " + e.Message);
                    }
                }
            }
        }

        public List<ConfigHeaderInfo> GetConfigFileDetails()
        {
            return new List<ConfigHeaderInfo>(mConfigs);
        }

        /// <summary>
        /// The configs naming the device are those listing its part number, or its firmware number
        /// (and FPGA number, where the config lists FPGA numbers). Of these, the one with the highest
        /// minimum firmware and FPGA the device meets builds the module. Null when none fits or the
        /// config's class is not a module class of this library.
        /// </summary>
        public ITorridonBaseModule CreateModuleInterface(AttachedDevice Device)
        {
            DeviceIdentity id = Device.IdentityInfo;
            FpgaIdentity fpga = id.FpgaNumbers.FirstOrDefault();
            FpgaVersionNumber fpgaVersion = fpga?.FpgaVersion ?? new FpgaVersionNumber("0");
            List<ConfigHeaderInfo> named = mConfigs.Where(c => c.DeviceNumbers.Contains(id.PartNumber, StringComparer.OrdinalIgnoreCase)
                || (Names(c.List("FirmwareNumbers"), id.FirmwareNumber) && (c.List("FpgaNumbers").Count == 0 || Names(c.List("FpgaNumbers"), fpga?.FpgaNumber)))).ToList();
            ConfigMatches = named.Count;
            ConfigHeaderInfo best = named.Where(c => c.MinFirmwareRequired <= id.FirmwareVer && c.MinFpgaRequired.LessOrEqual(fpgaVersion))
                .OrderByDescending(c => c.MinFirmwareRequired).ThenByDescending(c => c.MinFpgaRequired.VersionUpper).ThenByDescending(c => c.MinFpgaRequired.VersionLower).FirstOrDefault();
            return best == null ? null : Create(best, Device);
        }

        static bool Names(List<string> Numbers, string Number)
        {
            return Number != null && Numbers.Any(n => Number.StartsWith(n, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// A module that runs on its model alone, on a device that stands for the config's first
        /// device number.
        /// </summary>
        public ITorridonBaseModule CreateDemoModuleInterface(ConfigHeaderInfo Config)
        {
            AttachedDevice device = new AttachedDevice();
            device.IdentityInfo = new DeviceIdentity { Name = Config.DeviceDescription, PartNumber = Config.DeviceNumbers[0], FirmwareVer = Config.MinFirmwareRequired };
            ITorridonBaseModule module = Create(Config, device);
            if (module != null) module.DemoMode = true;
            return module;
        }

        static ITorridonBaseModule Create(ConfigHeaderInfo Config, AttachedDevice Device)
        {
            switch (Config.DeviceClass)
            {
                case "TorridonModule": return new TorridonBreakerModule(Config, Device);
                case "TorridonMuxModule": return new TorridonMuxModule(Config, Device);
                case "TorridonPowerModule": return new TorridonPowerModule(Config, Device);
                default: return null;
            }
        }
    }
}
