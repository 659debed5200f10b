/*
 * Parses plain-text update pages into per-version update records, and decides whether a record
 * offers newer firmware or FPGA code than a device reports. CreateAndAddUpdate fills a caller's
 * dictionary from one page. Results live in a static two-level dictionary, which UpdateForDevice
 * reads by product number and then by part number. IsFirmwareUpdate and IsFpgaUpdate both first
 * require IsValisUpdate. Each then treats a different firmware or FPGA number as an update before
 * comparing versions.
 */
using Renmeza.Torridon.Devices;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Renmeza.Torridon.ModuleSelector
{
    /// <summary>
    /// Holds one parsed entry of an update page. Each field takes the text after its line prefix,
    /// and a non-null Error makes the entry invalid.
    /// </summary>
    internal class ModuleUpdateInfo
    {
        public string Version;
        public string FwNumber;
        public string FwVer;
        public string FpgaNumber;
        public string FpgaVer;
        public string Descrip;
        public string PackageLink;
        public string Error;
    }

    internal class ModuleUpdatesHandler
    {
        /// <summary>
        /// Shared by every instance and static caller, and created lazily by the constructor or by
        /// DeviceUpdates. The outer dictionary is concurrent, but the inner dictionaries are plain
        /// ones.
        /// </summary>
        static ConcurrentDictionary<string, Dictionary<string, ModuleUpdateInfo>> mDeviceUpdatesAvailable;

        public ModuleUpdatesHandler()
        {
            if(mDeviceUpdatesAvailable == null)
            {
                mDeviceUpdatesAvailable = new ConcurrentDictionary<string, Dictionary<string, ModuleUpdateInfo>>();
            }
        }

        internal static ConcurrentDictionary<string, Dictionary<string, ModuleUpdateInfo>> DeviceUpdates
        {
            get
            {
                if (mDeviceUpdatesAvailable == null)
                {
                    mDeviceUpdatesAvailable = new ConcurrentDictionary<string, Dictionary<string, ModuleUpdateInfo>>();
                }
                return mDeviceUpdatesAvailable;
            }
        }


        public static Dictionary<string, ModuleUpdateInfo> CreateAndAddUpdate(String UpdatesSetup, Dictionary<string, ModuleUpdateInfo> NewUpdates)
        {
            ModuleUpdateInfo UpdateInformation = new ModuleUpdateInfo();
            try
            {
                // Strips every angle-bracket tag, including tags spanning lines; the lazy match
                // ends each tag at its first closing bracket. The prefixes below are matched
                // case-insensitively at the start of each trimmed line.
                UpdatesSetup = Regex.Replace(UpdatesSetup, @"<(.|\n)*?>", string.Empty);

                foreach (String Line in UpdatesSetup.Split('\n'))
                {
                    String LineStr = Line.Trim();
                    if (LineStr.Trim().Length < 1)
                    {
                        continue;
                    }

                    if (LineStr.ToUpper().IndexOf("VER:") == 0)
                    {

                        // A VER: line closes the record in progress. If that record is complete,
                        // it is added or replaces the entry with the same version. A fresh record
                        // then starts, with the text after the prefix as its version.
                        if (IsValisUpdate(UpdateInformation) == true)
                        {
                            if (NewUpdates.ContainsKey(UpdateInformation.Version) == false)
                            {
                                NewUpdates.Add(UpdateInformation.Version, UpdateInformation);
                            }
                            else
                            {
                                NewUpdates[UpdateInformation.Version] = UpdateInformation;
                            }
                        }

                        UpdateInformation = new ModuleUpdateInfo();
                        UpdateInformation.Version = LineStr.Substring(4);
                    }
                    else if (LineStr.ToUpper().IndexOf("FW:") == 0)
                    {
                        // Splits on the first comma, so FW:1234,1.5 gives number 1234 and version
                        // 1.5. With no comma, Substring throws and the catch below records the
                        // error.
                        UpdateInformation.FwNumber = LineStr.Substring(3);
                        int Loc = UpdateInformation.FwNumber.IndexOf(",");
                        UpdateInformation.FwNumber = UpdateInformation.FwNumber.Substring(0, Loc);
                        UpdateInformation.FwVer = LineStr.Substring(3);
                        Loc = UpdateInformation.FwVer.IndexOf(",");
                        UpdateInformation.FwVer = UpdateInformation.FwVer.Substring(Loc + 1);
                    }
                    else if (LineStr.ToUpper().IndexOf("FPGA:") == 0)
                    {
                        UpdateInformation.FpgaNumber = LineStr.Substring(5);
                        int Loc = UpdateInformation.FpgaNumber.IndexOf(",");
                        UpdateInformation.FpgaNumber = UpdateInformation.FpgaNumber.Substring(0, Loc);
                        UpdateInformation.FpgaVer = LineStr.Substring(3);
                        Loc = UpdateInformation.FpgaVer.IndexOf(",");
                        UpdateInformation.FpgaVer = UpdateInformation.FpgaVer.Substring(Loc + 1);

                    }
                    else if (LineStr.ToUpper().IndexOf("DESC:") == 0)
                    {
                        UpdateInformation.Descrip = LineStr.Substring(5);
                    }
                    else if (LineStr.ToUpper().IndexOf("ERROR:") == 0)
                    {
                        UpdateInformation.Error = LineStr.Substring(7);
                    }
                    else if (LineStr.ToUpper().IndexOf("LINK:") == 0)
                    {
                        UpdateInformation.PackageLink = LineStr.Substring(5);
                    }
                }

                // The last record is added only when it is complete and new. In every other case
                // it is stored through the indexer, replacing any entry with that version, and a
                // null version makes that call throw into the catch.
                if (IsValisUpdate(UpdateInformation) == true && NewUpdates.ContainsKey(UpdateInformation.Version) == false)
                {
                    NewUpdates.Add(UpdateInformation.Version, UpdateInformation);
                }
                else
                {
                    NewUpdates[UpdateInformation.Version] = UpdateInformation;
                }

            }
            catch
            {
                // A failure marks the record in progress with an error. The record is added under
                // its version, or under the key * when no VER: line came first, and an existing
                // entry is kept. An empty page takes this path, because its null version reaches
                // the indexer above, which throws.
                UpdateInformation.Error = "Error: Failed to parse update page";
                if (UpdateInformation.Version != null)
                {
                    if (NewUpdates.ContainsKey(UpdateInformation.Version) == false)
                    {
                        NewUpdates.Add(UpdateInformation.Version, UpdateInformation);
                    }
                }
                else if (NewUpdates.ContainsKey("" + '*') == false)
                {
                    NewUpdates.Add("" + '*', UpdateInformation);
                }

            }
            return NewUpdates;
        }

        public static Boolean IsValisUpdate(ModuleUpdateInfo Update)
        {
            if (Update.Error == null && Update.Descrip != null && Update.FpgaNumber != null && Update.FpgaVer != null && Update.FwNumber != null && Update.FwVer != null && Update.PackageLink != null)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public static Boolean IsFirmwareUpdate(ModuleUpdateInfo UpdateInfo, String CurrentFirmwareNumer, decimal CurrentFirmwareVersion)
        {
            decimal _VersionDecimal;
            Boolean _ret = false;

            if (IsValisUpdate(UpdateInfo) == false)
            {
                return false;
            }

            // Any different firmware number counts as an update, whatever its version. With no
            // current number, or the same one, the update's version must parse as a decimal in the
            // current culture and be strictly greater. So 1.5 over 1.4 is an update, and an
            // unparseable version is not.
            if (CurrentFirmwareNumer != null && CurrentFirmwareNumer != UpdateInfo.FwNumber)
            {
                return true;
            }
            else if (CurrentFirmwareNumer == null || UpdateInfo.FwNumber == CurrentFirmwareNumer)
            {

                if (decimal.TryParse(UpdateInfo.FwVer, out _VersionDecimal) == true && _VersionDecimal > CurrentFirmwareVersion)
                {
                    return true;
                }
            }

            return _ret;
        }

        public static Boolean IsFpgaUpdate(ModuleUpdateInfo UpdateInfo, List<FpgaIdentity> FpgaNumbers)
        {
            if (FpgaNumbers.Count < 1)
            {
                return false;
            }

            // Only the first reported FPGA is compared, and an empty list means no update.
            string FpgaNumber = FpgaNumbers[0].FpgaNumber;
            FpgaVersionNumber CurrentFpgaVersion = FpgaNumbers[0].FpgaVersion;


            if (IsValisUpdate(UpdateInfo) == false)
            {
                return false;
            }

            // A current version that prints as 255.255 never gets an update, and this test comes
            // before the number comparison.
            if (CurrentFpgaVersion.ToString() == "255.255")
            {
                return false;
            }
            else if (FpgaNumber != null && FpgaNumber != UpdateInfo.FpgaNumber)
            {
                return true;
            }
            else if (FpgaNumber == null || UpdateInfo.FpgaNumber == FpgaNumber)
            {
                FpgaVersionNumber NewFpgaVersion = new FpgaVersionNumber(UpdateInfo.FpgaVer);

                if (CurrentFpgaVersion.LessThan(NewFpgaVersion))
                {
                    return true;
                }
            }
            return false;
        }


        public static ModuleUpdateInfo UpdateForDevice(DeviceIdentity Identity)
        {
            // Returns null when either the product number or the part number has no entry.
            if (DeviceUpdates.Count > 0 && DeviceUpdates.ContainsKey(Identity.ProductNumber))
            {
                Dictionary<string, ModuleUpdateInfo> ProductInfo = DeviceUpdates[Identity.ProductNumber];
                if (ProductInfo.ContainsKey(Identity.PartNumber) == true)
                {
                    return ProductInfo[Identity.PartNumber];
                }
            }

            return null;
        }
    }
}
