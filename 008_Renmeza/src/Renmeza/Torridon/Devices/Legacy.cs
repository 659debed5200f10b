/*
 * Keeps a fixed in-code table of older devices and looks one up by part, firmware or CPLD number.
 * SetupDevices builds the table on the first lookup of any kind and keeps it in a static list.
 * Each lookup drops everything from the first hyphen on, then returns the first entry in table
 * order whose number equals or contains the query, ignoring case, or null if none does.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Renmeza.Torridon.Devices
    {
    /// <summary>
    /// Pairs an FPGA number string with its parsed FpgaVersionNumber.
    /// </summary>
    public class FpgaIdentity
        {
        public string FpgaNumber;
        public FpgaVersionNumber FpgaVersion;
        }

    /// <summary>
    /// One row of the legacy table; CpldNumber stays null for the two Lite drive control modules.
    /// </summary>
    public class LegacyDeviceIdentity
        {
        public string PartNumber;
        public string FirmwareNumber;
        public string DeviceName;
        public string Family;
        public string CpldNumber;
        }

    public static class LegacyIdentity
        {
        /// <summary>
        /// Null until the first lookup fills it through SetupDevices.
        /// </summary>
        static List<LegacyDeviceIdentity> mDevices;

        /// <summary>
        /// Unlike the other two lookups, there is no null or empty check here: null throws at
        /// IndexOf, and an empty query matches the first table entry, because every string contains
        /// the empty string.
        /// </summary>
        public static LegacyDeviceIdentity IdentifyFromDevicePartNumber(string DeviceNumber)
            {
            if (mDevices == null)
                SetupDevices();

            // Example: "QTL1069-02" becomes "QTL1069". A leading hyphen leaves an empty query,
            // which matches the first entry.
            int Pos = DeviceNumber.IndexOf('-');
            if (Pos != -1)
                DeviceNumber = DeviceNumber.Substring(0, Pos);

            foreach (LegacyDeviceIdentity Device in mDevices)
                {
                // The Contains test already covers equality and also lets partial queries match:
                // "1151" finds the 3.5" SATA module ("QTL1151"), but "QTL1" returns the first
                // entry, "QTL1011", so table order decides the result.
                if ((Device.PartNumber.ToLower() == DeviceNumber.ToLower()) || (Device.PartNumber.ToLower().Contains(DeviceNumber.ToLower())))
                    {
                    return Device;
                    }
                }
            // Null when nothing matches, so callers must check before use.
            return null;
            }

        public static LegacyDeviceIdentity IdentifyFromDeviceFwNumber(string FwNumber)
            {
            if (mDevices == null)
                SetupDevices();

            // Null or empty input returns null here, though a value such as "-x" still shrinks to
            // an empty query after the hyphen cut and matches the first entry.
            if ((FwNumber == null) || (FwNumber == ""))
                return null;

            int Pos = FwNumber.IndexOf('-');
            if (Pos != -1)
                FwNumber = FwNumber.Substring(0, Pos);

            foreach (LegacyDeviceIdentity Device in mDevices)
                {
                // Example: "QTL1016-1" is cut to "QTL1016" and returns the 3.5" SAS Drive Control
                // Module.
                if ((Device.FirmwareNumber.ToLower() == FwNumber.ToLower()) || (Device.FirmwareNumber.ToLower().Contains(FwNumber.ToLower())))
                    {
                    return Device;
                    }
                }
            return null;
            }

        /// <summary>
        /// Several rows share a CPLD number: QTL1017 appears for three drive control modules and
        /// QTL1395 for both SATA MUXes. This lookup returns the earliest of them, so QTL1017 always
        /// gives the 3.5" SAS module.
        /// </summary>
        internal static LegacyDeviceIdentity IdentifyFromDeviceCpldNumber(string PartNumber)
            {
            if (mDevices == null)
                SetupDevices();

            if ((PartNumber == null) || (PartNumber == ""))
                return null;

            int Pos = PartNumber.IndexOf('-');
            if (Pos != -1)
                PartNumber = PartNumber.Substring(0, Pos);

            foreach (LegacyDeviceIdentity Device in mDevices)
                {
                // Rows without a CPLD number are skipped, because calling ToLower on null would
                // throw.
                if (Device.CpldNumber != null)
                    {
                    if ((Device.CpldNumber.ToLower() == PartNumber.ToLower()) || (Device.CpldNumber.ToLower().Contains(PartNumber.ToLower())))
                        {
                        return Device;
                        }
                    }
                }
            return null;
            }

        /// <summary>
        /// Replaces mDevices with a new list. The order of the Add calls is the search order for
        /// every lookup, so inserting a row ahead of others can change which row a partial or
        /// shared number returns.
        /// </summary>
        private static void SetupDevices()
            {
            mDevices = new List<LegacyDeviceIdentity>();

            LegacyDeviceIdentity Device;

            // A fresh object is created before each row's fields are set, so reusing the Device
            // variable leaves earlier rows in the list unchanged.
            Device = new LegacyDeviceIdentity();
            Device.DeviceName = "3.5\" SAS Drive Control Module";
            Device.FirmwareNumber = "QTL1016";
            Device.PartNumber = "QTL1011";
            Device.CpldNumber = "QTL1017";
            Device.Family = "Torridon System";
            mDevices.Add(Device);

            Device = new LegacyDeviceIdentity();
            Device.DeviceName = "3.5\" SATA Drive Control Module";
            Device.FirmwareNumber = "QTL1152";
            Device.PartNumber = "QTL1151";
            Device.CpldNumber = "QTL1017";
            Device.Family = "Torridon System";
            mDevices.Add(Device);

            Device = new LegacyDeviceIdentity();
            Device.DeviceName = "2.5\" SAS Drive Control Module";
            Device.FirmwareNumber = "QTL1065";
            Device.PartNumber = "QTL1059";
            Device.CpldNumber = "QTL1017";
            Device.Family = "Torridon System";
            mDevices.Add(Device);

            Device = new LegacyDeviceIdentity();
            Device.DeviceName = "SBB 2.0 Canister Control Module";
            Device.FirmwareNumber = "QTL1078";
            Device.PartNumber = "QTL1069";
            Device.CpldNumber = "QTL1077";
            Device.Family = "Torridon System";
            mDevices.Add(Device);

            Device = new LegacyDeviceIdentity();
            Device.DeviceName = "USB 3.0 Cable Pull Module";
            Device.FirmwareNumber = "QTL1315";
            Device.PartNumber = "QTL1309";
            Device.CpldNumber = "QTL1314";
            Device.Family = "Torridon System";
            mDevices.Add(Device);

            Device = new LegacyDeviceIdentity();
            Device.DeviceName = "Mini SAS Cable Pull Module";
            Device.FirmwareNumber = "QTL1259";
            Device.PartNumber = "QTL1253";
            Device.CpldNumber = "QTL1258";
            Device.Family = "Torridon System";
            mDevices.Add(Device);

            Device = new LegacyDeviceIdentity();
            Device.DeviceName = "Ethernet Cable Pull Module";
            Device.FirmwareNumber = "QTL1277";
            Device.PartNumber = "QTL1271";
            Device.CpldNumber = "QTL1276";
            Device.Family = "Torridon System";
            mDevices.Add(Device);

            Device = new LegacyDeviceIdentity();
            Device.DeviceName = "2.5\" SAS/SATA HS Drive Control Module";
            Device.FirmwareNumber = "QTL1183";
            Device.PartNumber = "QTL1177";
            Device.CpldNumber = "QTL1182";
            Device.Family = "Torridon System";
            mDevices.Add(Device);

            Device = new LegacyDeviceIdentity();
            // No CpldNumber is set for this row or the next, so IdentifyFromDeviceCpldNumber never
            // returns them.
            Device.DeviceName = "2.5\" Lite Drive Control Module";
            Device.FirmwareNumber = "QTL1220";
            Device.PartNumber = "QTL1215";
            Device.Family = "Torridon System";
            mDevices.Add(Device);

            Device = new LegacyDeviceIdentity();
            Device.DeviceName = "2.5\" HS Lite Drive Control Module";
            Device.FirmwareNumber = "QTL1306";
            Device.PartNumber = "QTL1301";
            Device.Family = "Torridon System";
            mDevices.Add(Device);

            Device = new LegacyDeviceIdentity();
            Device.DeviceName = "28 Port Array Controller";
            Device.FirmwareNumber = "QTL1092";
            Device.PartNumber = "QTL1079";
            Device.CpldNumber = "QTL1093";
            Device.Family = "Torridon System";
            mDevices.Add(Device);

            Device = new LegacyDeviceIdentity();
            Device.DeviceName = "8 Port SATA MUX";
            Device.FirmwareNumber = "QTL1394";
            Device.PartNumber = "QTL1390";
            Device.CpldNumber = "QTL1395";
            Device.Family = "Torridon System";
            mDevices.Add(Device);

            Device = new LegacyDeviceIdentity();
            // Shares CPLD number QTL1395 with the 8 Port SATA MUX above, which a CPLD lookup finds
            // first.
            Device.DeviceName = "8 Port SATA PoE MUX";
            Device.FirmwareNumber = "QTL1540";
            Device.PartNumber = "QTL1475";
            Device.CpldNumber = "QTL1395";
            Device.Family = "Torridon System";
            mDevices.Add(Device);

            Device = new LegacyDeviceIdentity();
            Device.DeviceName = "8 Port USB MUX";
            Device.FirmwareNumber = "QTL1447";
            Device.PartNumber = "QTL1443";
            Device.CpldNumber = "QTL1448";
            Device.Family = "Torridon System";
            mDevices.Add(Device);

            Device = new LegacyDeviceIdentity();
            Device.DeviceName = "8 Port PCIe MUX";
            Device.FirmwareNumber = "QTL1453";
            Device.PartNumber = "QTL1449";
            Device.CpldNumber = "QTL1454";
            Device.Family = "Torridon System";
            mDevices.Add(Device);

            Device = new LegacyDeviceIdentity();
            Device.DeviceName = "2.5\" SATA Keyed HS Drive Control Module";
            Device.FirmwareNumber = "QTL1492";
            Device.PartNumber = "QTL1490";
            Device.CpldNumber = "QTL1095";
            Device.Family = "Torridon System";
            mDevices.Add(Device);

            Device = new LegacyDeviceIdentity();
            Device.DeviceName = "4 Port Array Controller";
            Device.FirmwareNumber = "QTL1466";
            Device.PartNumber = "QTL1461";
            Device.CpldNumber = "QTL1467";
            Device.Family = "Torridon System";
            mDevices.Add(Device);

            Device = new LegacyDeviceIdentity();
            Device.DeviceName = "Mini SAS HD Cable Break Module";
            Device.FirmwareNumber = "QTL1528";
            Device.PartNumber = "QTL1521";
            Device.CpldNumber = "QTL1529";
            Device.Family = "Torridon System";
            mDevices.Add(Device);

            Device = new LegacyDeviceIdentity();
            Device.DeviceName = "Display Port MUX Module";
            Device.FirmwareNumber = "QTL1534";
            Device.PartNumber = "QTL1530";
            Device.CpldNumber = "QTL1535";
            Device.Family = "Torridon System";
            mDevices.Add(Device);

            Device = new LegacyDeviceIdentity();
            Device.DeviceName = "Programmable Power Module";
            Device.FirmwareNumber = "QTL1459";
            Device.PartNumber = "QTL1455";
            Device.CpldNumber = "QTL1460";
            Device.Family = "Torridon System";
            mDevices.Add(Device);

            Device = new LegacyDeviceIdentity();
            Device.DeviceName = "Mini SAS HD Switch";
            Device.FirmwareNumber = "QTL1568";
            Device.PartNumber = "QTL1564";
            Device.CpldNumber = "QTL1569";
            Device.Family = "Torridon System";
            mDevices.Add(Device);
            }
        }
    }
