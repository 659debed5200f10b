using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.ComponentModel.Design;
using System.CodeDom;
using System.Net.Sockets;
using System.Resources;

namespace Renmeza.Torridon.Devices
{
    /// <summary>
    /// Holds the part number and version of a device FPGA.
    /// </summary>
    public class FpgaIdentity
    { 
        public String FpgaNumber;

        public FpgaVersionNumber FpgaVersion;

    }
    /// <summary>
    /// Identity of one module as gathered from queries and serial numbers. Several partial
    /// identities of the same module are combined with Merge, and two identities count as the same
    /// device through operator ==.
    /// </summary>
    public class DeviceIdentity
    {
        /// <summary>
        /// The device serial number
        /// </summary>
        private String mSerialNumber;
        /// <summary>
        /// The device NetBios name
        /// </summary>
        public String NetBios;
        /// <summary>
        /// The device alias.
        /// </summary>
        public String Alias;
        /// <summary>
        /// The device part number
        /// </summary>
        private String mPartNumber;
        /// <summary>
        /// The device product number
        /// </summary>
        private String mProductNumber;
        /// <summary>
        /// The device firmware part number
        /// </summary>
        private String mFirmwareNumber;
        /// <summary>
        /// The device bootloader part number
        /// </summary>
        public String BootloaderNumber;
        /// <summary>
        /// The device Fpga part number
        /// </summary>
        public List<FpgaIdentity> FpgaNumbers;
        /// <summary>
        /// The device family (produce &amp; OEM block type)
        /// </summary>
        public String Family;
        /// <summary>
        /// The device model name
        /// </summary>
        public String Name;
        /// <summary>
        /// The device firmware version number
        /// </summary>
        public decimal FirmwareVer;
        /// <summary>
        /// The device Bootloader version number
        /// </summary>
        public decimal BootloaderVer;
        /// <summary>
        /// Device serial number from *IDN query. Will match the device serial property of the module queried
        /// </summary>
        public String IDNSerialNumber;
        /// <summary>
        /// The device enclosure serial number
        /// </summary>
        private String mEnclosureSerialNumber;
        /// <summary>
        /// The device enclosure location
        /// </summary>
        public String EnclosurePosition;
        /// <summary>
        /// The device firmware image version number
        /// </summary>
        public decimal ImageFirmwareVer;
        /// <summary>
        /// The device firmware image part number
        /// </summary>
        public String ImageFirmwareNumber;
        /// <summary>
        /// Set true if a bootloader was requested from the device.
        /// </summary>
        public Boolean BootLoaderWasRequested;
        /// <summary>
        /// True if the device enclosure contains only a single module.
        /// </summary>
        public Boolean PartOfSingleDeviceEnclosure;
        /// <summary>
        /// True if the device enclosure contains multiple modules.
        /// </summary>
        public Boolean PartOfMultiDeviceEnclosure;
        /// <summary>
        /// Private switch for if the device has been identified.
        /// </summary>
        private Boolean mHasBeenIdentified;

        public DeviceIdentity()
        {
            this.FpgaNumbers = new List<FpgaIdentity>();
        }

        public DeviceIdentity(String SerialNumber)
        {
            this.mSerialNumber = SerialNumber;
            this.FpgaNumbers = new List<FpgaIdentity>();
        }

        /// <summary>
        /// This is a shallow copy, so FpgaNumbers is the same list object as the source's and
        /// changes to it show in both.
        /// </summary>
        public DeviceIdentity(DeviceIdentity src)
        {
            Alias = src.Alias;
            BootloaderNumber = src.BootloaderNumber;
            BootloaderVer = src.BootloaderVer;
            BootLoaderWasRequested = src.BootLoaderWasRequested;
            EnclosurePosition = src.EnclosurePosition;
            // This goes through the setter, which can add the QTL prefix and set the enclosure
            // flags. The raw field copy two lines below then overwrites the stored value.
            EnclosureSerialNumber = src.EnclosureSerialNumber;
            Family = src.Family;
            FirmwareVer = src.FirmwareVer;
            FpgaNumbers = src.FpgaNumbers;
            IDNSerialNumber = src.IDNSerialNumber;
            ImageFirmwareNumber = src.ImageFirmwareNumber;
            ImageFirmwareVer = src.ImageFirmwareVer;
            mEnclosureSerialNumber = src.mEnclosureSerialNumber;
            mFirmwareNumber = src.mFirmwareNumber;
            mHasBeenIdentified = src.mHasBeenIdentified;
            mPartNumber = src.mPartNumber;
            mProductNumber = src.mProductNumber;
            mSerialNumber = src.mSerialNumber;
            Name = src.Name;
            NetBios = src.NetBios;
            PartOfMultiDeviceEnclosure = src.PartOfMultiDeviceEnclosure;
            PartOfSingleDeviceEnclosure = src.PartOfSingleDeviceEnclosure;
        }


        public override String ToString()
        {
            String ListString = null;

            ListString = this.PartNumber + "," + this.FirmwareNumber + "," + this.BootloaderNumber;

            if (FpgaNumbers != null)
            {
                foreach (var fpga in FpgaNumbers)
                {
                    // Each FPGA entry adds its text plus a trailing comma, and the final Trim
                    // removes the trailing commas.
                    ListString += fpga.FpgaVersion?.ToString() + "=" + fpga.FpgaVersion?.ToString() + ",";
                }
            }
            return ListString.Trim(new Char[] { ',' });
        }
        /// <summary>
        /// Calculate the part number and assign it to the module. Return true if calculated
        /// successfully.
        /// </summary>
        /// <remarks>
        /// NOTE : The calculated part number will ALWAYS be consistent irrespective of position etc.
        /// </remarks>
        /// <returns></returns>
        public bool CalculatePartNumber()
        {
            if (this.mEnclosureSerialNumber != null)
            {
                this.mPartNumber = GetPartNumberFormSerialNumber(this.mEnclosureSerialNumber);
            }
            else if(this.mSerialNumber != null)
            {
                this.mPartNumber = GetPartNumberFormSerialNumber(this.mSerialNumber);
            }
            return this.mPartNumber != null;
        }
        /// <summary>
        /// Get the part number from the passed serial number.
        /// </summary>
        /// <returns></returns>
        private String GetPartNumberFormSerialNumber(String Number)
        {
            int[] dashIndex = SeparatorIndexes(Number);
            if (dashIndex.Length < 2)
            {
                //serial number is not long enough to contain a part and location number
                return null;
            }
            return Number.Substring(0, dashIndex[1]);
        }
        /// <summary>
        /// Calculates the product number and assigns it to the module, if it has not been set yet.
        /// </summary>
        private void CalculateProductNumber()
        {
            if (this.mProductNumber != null)
            {//dont calculate if it has already been calculated or set by other code.
                return;
            }
            //prob better to extract the number from the serial as it will be up to date.
            if (this.mEnclosureSerialNumber != null)
            {
                this.mProductNumber = GetProductNumberFromSerialNumber(this.mEnclosureSerialNumber);
            }

            if (this.mProductNumber == null && this.mSerialNumber != null)
            {//only extract as a last resort.
                this.mProductNumber = GetProductNumberFromSerialNumber(this.mSerialNumber);
            }
        }
        /// <summary>
        /// Extracts the product number from the serial number.
        /// </summary>
        /// <param name="SerialNumber"></param>
        /// <returns></returns>
        private String GetProductNumberFromSerialNumber(String SerialNumber)
        {
            int DashIndex = SerialNumber.IndexOf('-');
            if (DashIndex < 0)
            {
                return (SerialNumber);
            }
            return SerialNumber.Substring(0, DashIndex);
        }

        /// <summary>
        /// Calculate the enclosure serial number and location based on the device serial number if
        /// possible.
        /// </summary>
        /// <remarks>
        /// NOTE : With a single device enclosure the serial number of the device within the enclosure
        /// is a part of the enclosure serial number and therefore it is not possible to store and
        /// query the enclosure serial number for this type of device (i.e. single Renmeza device
        /// enclosures are self dimensioning). The only way to confirm if a device is part of a single
        /// device enclosure is by reading the EEPROM which contains a flag which tells if the unit is
        /// separate or not.
        /// </remarks>
        /// <param name="EnclosureNumber"></param>
        public void CalculateEnclosureSerialNumberAndPosition(String EnclosureNumber)
        {
            //If there are no -'s then no enclosure information can be extracted.
            if (EnclosureNumber == null || !EnclosureNumber.Contains("-"))
            {
                this.PartOfMultiDeviceEnclosure = false;
                this.PartOfSingleDeviceEnclosure = false;
                this.EnclosureSerialNumber = null;
                this.EnclosurePosition = null;
                return;
            }
            else
            {//there is a - so contains the location index so is a multi
                int[] DashLocation = SeparatorIndexes(EnclosureNumber);
                if (DashLocation.Length == 3)
                {//there is a location index!
                    int Index = DashLocation[2];
                    // This assignment goes through the EnclosureSerialNumber setter, so it also
                    // sets one of the enclosure flags and may add the QTL prefix.
                    EnclosureSerialNumber = EnclosureNumber.Substring(0, Index);
                    EnclosurePosition = EnclosureNumber.Substring(DashLocation[2] + 1);
                }
                else
                {
                    if (DashLocation.Length == 2)
                    {////there is no location index, ie the whole serial is just the enclosure serial.
                        EnclosureSerialNumber = EnclosureNumber;
                    }
                }
            }
        }
        /// <summary>
        /// Returns an array of all of the char places for i't separators int the String.
        /// </summary>
        /// <returns></returns>
        private int[] SeparatorIndexes(String String)
        {
            List<int> SpaceIndexes = new List<int>();
            for (int i = 0; i < String.Length; i++)
            {
                if (String[i] == '-')
                {
                    SpaceIndexes.Add(i);
                }
            }
            return SpaceIndexes.ToArray();
        }

        /// <summary>
        /// Merge this identity with another one, overwriting local items with non null parts of the other identity.
        /// </summary>
        /// <param name="OtherIdentity"></param>
        public void Merge(DeviceIdentity OtherIdentity)
        {
            //Merge the netbios
            if (OtherIdentity.NetBios != null)
            {
                NetBios = OtherIdentity.NetBios;
            }
            //Only merge the rest if the other device has been identified
            if (false == OtherIdentity.HasBeenIdentified && this.HasBeenIdentified == true)
            {
            }
            else
            {
                if (OtherIdentity.SerialNumber != null)
                {
                    // Here the SerialNumber getter returns "NO_SERIAL" rather than null, so this
                    // copy always runs, and the setter keeps "NO_SERIAL" without adding the QTL
                    // prefix.
                    this.SerialNumber = OtherIdentity.SerialNumber;
                }

                if (OtherIdentity.Alias != null)
                {
                    this.Alias = OtherIdentity.Alias;
                }

                if (OtherIdentity.PartNumber != null)
                {
                    this.PartNumber = OtherIdentity.PartNumber;
                }

                if (OtherIdentity.ProductNumber != null)
                {
                    // Reading ProductNumber on the other identity may derive and cache its value
                    // from its serial numbers before it is copied here.
                    this.mProductNumber = OtherIdentity.ProductNumber;
                }

                if (OtherIdentity.FirmwareNumber != null)
                {
                    this.FirmwareNumber = OtherIdentity.FirmwareNumber;
                }

                if (OtherIdentity.BootloaderNumber != null)
                {
                    this.BootloaderNumber = OtherIdentity.BootloaderNumber;
                }

                if (OtherIdentity.FpgaNumbers != null && OtherIdentity.FpgaNumbers.Count > 0)
                {
                    this.FpgaNumbers = OtherIdentity.FpgaNumbers;
                }

                if (OtherIdentity.Family != null)
                {
                    this.Family = OtherIdentity.Family;
                }

                if (OtherIdentity.Name != null)
                {
                    this.Name = OtherIdentity.Name;
                }

                // Value fields have no "unset" marker, so they are always taken from the other
                // identity, even when it holds zero.
                if (OtherIdentity.FirmwareVer != this.FirmwareVer)
                {
                    this.FirmwareVer = OtherIdentity.FirmwareVer;
                }

                if (OtherIdentity.BootloaderVer != this.BootloaderVer)
                {
                    this.BootloaderVer = OtherIdentity.BootloaderVer;
                }

                if (OtherIdentity.IDNSerialNumber != this.IDNSerialNumber)
                {
                    this.IDNSerialNumber = OtherIdentity.IDNSerialNumber;
                }

                if (OtherIdentity.EnclosureSerialNumber != null)
                {
                    // This writes the field directly, so the enclosure flags are not updated here.
                    this.mEnclosureSerialNumber = OtherIdentity.EnclosureSerialNumber;
                }

                if (OtherIdentity.EnclosurePosition != null)
                {
                    this.EnclosurePosition = OtherIdentity.EnclosurePosition;
                }

                if (OtherIdentity.ImageFirmwareVer != this.ImageFirmwareVer)
                {
                    this.ImageFirmwareVer = OtherIdentity.ImageFirmwareVer;
                }

                if (OtherIdentity.ImageFirmwareNumber != null)
                {
                    this.ImageFirmwareNumber = OtherIdentity.ImageFirmwareNumber;
                }


                // This flag is overwritten unconditionally. HasBeenIdentified, in contrast, can
                // only go from false to true.
                this.BootLoaderWasRequested = OtherIdentity.BootLoaderWasRequested;

                if (!this.mHasBeenIdentified)
                {
                    this.mHasBeenIdentified = OtherIdentity.HasBeenIdentified;
                }
                this.FixtureName = OtherIdentity.FixtureName;
                this.FixturePart = OtherIdentity.FixturePart;
                this.FixtureVersion = OtherIdentity.FixtureVersion;
                this.FixtureFpga = OtherIdentity.FixtureFpga;
            }
        }

        /// <summary>
        /// Compares the revisions of the two part numbers and returns true if the revision of PartNumber2 is greater.
        /// </summary>
        /// <param name="PartNumber1"></param>
        /// <param name="PartNumber2"></param>
        /// <returns></returns>
        public static Boolean PartNumberIsGreater(string PartNumber1, string PartNumber2)
        {
            if (PartNumber1 == null || PartNumber2 == null)
            {
                return false; //null numbers will be reported upstream, so dont report them as a compatability issue too.
            }
            //Quickest if they are the same.
            if (PartNumber1 == PartNumber2)
            {
                return false;
            }

            int dashIndex1 = PartNumber1.IndexOf('-');
            int dashIndex2 = PartNumber2.IndexOf('-');

            if (dashIndex1 < 0 || dashIndex2 < 0)
            {
                return false;
            }
            else
            {
                if (false == PartNumber1.Substring(0, dashIndex1).Equals(PartNumber2.Substring(0, dashIndex2), StringComparison.InvariantCultureIgnoreCase))
                {
                    //The Base serial numbers aren't equal, so Serial numbers are incompatable (< and > dont even work here)
                    throw new Exception("Incompatable product numbers when comparing \"" + PartNumber1 + "\" to \"" + PartNumber2 + "\"");
                }
                else
                {
                    String PartNumberRevision1 = PartNumber1.Substring(dashIndex1 + 1);
                    String PartNumberRevision2 = PartNumber2.Substring(dashIndex2 + 1);

                    if (String.IsNullOrWhiteSpace(PartNumberRevision1) ||
                        String.IsNullOrWhiteSpace(PartNumberRevision2))
                    {
                        return false;
                    }
                    else
                    {
                        //The revisions are available to compare
                        int Revision1;
                        int Revision2;

                        if (int.TryParse(PartNumberRevision1, out Revision1)
                            && int.TryParse(PartNumberRevision2, out Revision2))
                        {
                            return Revision1 < Revision2;
                        }
                        else
                        {
                            //The revisions Arent ints so can't be compared, assume they are compatable and move on.
                            return false;
                        }
                    }
                }
            }
        }

        #region Overrides

        /// <summary>
        /// Returns True if the Identities are the same.
        /// </summary>
        /// <remarks>
        /// Should always be used if you want to check if two identities represent the same device.
        /// This is because some parameters on the identity can change depending on what state the device is in.
        /// </remarks>
        /// <param name="Identity1"></param>
        /// <param name="Identity2"></param>
        /// <returns></returns>
        static public Boolean operator == (DeviceIdentity Identity1, DeviceIdentity Identity2)
        {
            if ((Object)Identity1 == null && (Object)Identity2 == null)
            {
                return true;
            }
            else if ((Object)Identity1 == null || (Object)Identity2 == null)
            {
                return false;
            }
            else
            {
                // When no serial is set, PrimarySerialNumber gives "NO_SERIAL", so identities
                // without a serial fall to false here.
                if (Identity1.PrimarySerialNumber == Identity2.PrimarySerialNumber 
                    && Identity1.PrimarySerialNumber != "NO_SERIAL")
                {
                    return true;
                }
                return false;
            }
        }
        /// <summary>
        /// Returns True if the Identities are not the same.
        /// </summary>
        /// <remarks>Careful with this, == is the prefered way.</remarks>
        /// <param name="Identity1"></param>
        /// <param name="Identity2"></param>
        /// <returns></returns>
        static public Boolean operator != (DeviceIdentity Identity1, DeviceIdentity Identity2)
        {
            return !(Identity1 == Identity2);
        }

        public override Boolean Equals(Object obj)
        {
            if (obj == null)
            {
                return false;
            }

            //Only run if the object types are the same
            if (!(obj is DeviceIdentity))
            {
                return false;
            }

            DeviceIdentity Identity = (DeviceIdentity)obj;

            // Equals first requires == to hold and then also needs the firmware, serial, image
            // firmware, name and product numbers to match. It is therefore stricter than ==.
            if (this != Identity)
            {//Speed opt, then go through every attribute
                return false;
            }

            try
            {
                if (this.FirmwareNumber == Identity.FirmwareNumber &&
                    this.SerialNumber == Identity.SerialNumber &&
                    this.ImageFirmwareNumber == Identity.ImageFirmwareNumber && 
                    this.Name == Identity.Name && 
                    this.ProductNumber == Identity.ProductNumber)
                {
                    return true;
                }
            }
            catch
            {
                return false;
            }
            
            return false;
        }

        /// <summary>
        /// The hash is based on the reference, so two objects that are Equals can hash differently.
        /// Don't use this type as a dictionary key or in a set.
        /// </summary>
        public override int GetHashCode()
        {
            //Never need to use hashmaps or the like, so this is safe.
            return base.GetHashCode();
        }

        #endregion //Overrides

        #region Getters/Setters

        /// <summary>
        /// The module's serial number
        /// </summary>
        public String SerialNumber
        {
            get
            {
                if (mSerialNumber == null)
                {
                    return "NO_SERIAL";
                }
                return mSerialNumber;
            }
            // Adds the "QTL" prefix unless the trimmed value already starts with it or contains
            // NO_SERIAL in any case. For example, " 1995-02 " is stored as "QTL1995-02".
            set
            {
                if(value == null)
                {
                    mSerialNumber = null;
                }
                else if (value.Trim().IndexOf("QTL") != 0 && !value.ToUpper().Contains("NO_SERIAL"))
                {//Add the prefix if it is not already present.
                    mSerialNumber = "QTL" + value.Trim();
                }
                else
                {
                    mSerialNumber = value.Trim();
                }
            }
        }
        /// <summary>
        /// The module part number including rev
        /// </summary>

        public String PartNumber
        {
            get
            {
                return mPartNumber;
            }
            set
            {
                mPartNumber = value;
            }
        }
        /// <summary>
        /// The enclosure's serial number
        /// </summary>
        public String EnclosureSerialNumber
        {
            get
            {
                return mEnclosureSerialNumber;
            }
            // Values containing "NOT SET" in any case are ignored, and the previous serial is
            // kept.
            set
            {
                if (value == null)
                {
                    mEnclosureSerialNumber = null;
                    return;
                }
                if (value.ToUpper().Contains("NOT SET"))
                {
                    return;
                }
                if (!value.Contains("QTL"))
                {
                    mEnclosureSerialNumber = "QTL" + value.Trim();
                }
                else
                {
                    mEnclosureSerialNumber = value.Trim();
                }

                //while the serial is being set, find if it is a single or multi device enclosure
                if (mEnclosureSerialNumber.Contains("1995"))
                {
                    this.PartOfMultiDeviceEnclosure = true;
                }
                else
                {
                    this.PartOfSingleDeviceEnclosure = true;
                }
            }
        }
        /// <summary>
        /// The primary serial number for the device.
        /// </summary>
        public String PrimarySerialNumber
        {
            // Multi-module enclosures are told apart by slot, so their key is
            // "enclosure-position". Single-module enclosures use the enclosure serial alone, and
            // everything else uses the module serial.
            get
            {
                if (this.PartOfMultiDeviceEnclosure)
                {
                    return (this.mEnclosureSerialNumber + "-" + this.EnclosurePosition);
                }
                else if (this.PartOfSingleDeviceEnclosure)
                {
                    return (this.mEnclosureSerialNumber);
                }
                else
                {
                    return (this.SerialNumber);
                }
            }
        }
        /// <summary>
        /// The module product number (no revision)
        /// </summary>
        public String ProductNumber
        {
            get
            {
                if (mProductNumber == null)
                {
                    CalculateProductNumber();
                }
                return mProductNumber;
            }
        }
        /// <summary>
        /// The module's firmware number
        /// </summary>
        public String FirmwareNumber
        {
            get
            {
                return mFirmwareNumber;
            }
            // A null value throws here when IndexOf is called. "NOT_PRESENT" is kept without the
            // prefix.
            set
            {
                mFirmwareNumber = value;
                if (mFirmwareNumber.IndexOf("QTL") != 0 && value != "NOT_PRESENT")
                {
                    mFirmwareNumber = "QTL" + mFirmwareNumber;
                }
            }
        }
        /// <summary>
        /// True if the Identity information is complete.
        /// </summary>
        public bool CompleteIdentity
        {
            get
            {
                // SerialNumber is never null, so only the product, part and firmware numbers
                // decide. Only the first FPGA entry is checked.
                if (this.SerialNumber != null
                    && this.ProductNumber != null
                    && this.PartNumber != null
                    && this.FirmwareNumber != null)
                {
                    if (this.FpgaNumbers.Count == 0 || (this.FpgaNumbers[0].FpgaNumber != null && this.FpgaNumbers[0].FpgaVersion != null))
                        return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Returns true if the identity has been identified yet.
        /// </summary>
        public Boolean HasBeenIdentified
        {
            get
            {
                return this.mHasBeenIdentified;
            }
            set
            {
                this.mHasBeenIdentified = value;
            }
        }

        /// <summary>
        /// PartNumber of the fixture interface (IEM, DAUGHTER, EEPROM FIXTURE, FPGA FIXTURE)
        /// </summary>
        public String FixturePart { get; set; } = null;

        /// <summary>
        /// Version number of the fixture interface (IEM, DAUGHTER, EEPROM FIXTURE, FPGA FIXTURE)
        /// </summary>
        public String FixtureVersion { get; set; } = null;

        /// <summary>
        /// Name of the fixture interface (IEM, DAUGHTER, EEPROM FIXTURE, FPGA FIXTURE)
        /// </summary>
        public String FixtureName { get; set; } = null;

        /// <summary>
        /// FPGA fixture bitstream revision number - if FPGA fixture in use
        /// </summary>
        public FpgaIdentity FixtureFpga { get; set; } = null;

        /// <summary>
        /// Version is cleared and never filled from the arguments. The part number comes from the
        /// serial with its last dash suffix removed, so "QTL2000-01-7" gives "QTL2000-01", and this
        /// takes the place of the Part argument. An empty part, or one that contains QTL0000,
        /// QTLFFFF or "Not Set", becomes "BLANK".
        /// </summary>
        public void SetFixtureInfo(string Part, string Serial, string Name, FpgaIdentity Fpga)
        {
            FixturePart = null;
            FixtureVersion = null;
            FixtureName = null;
            FixtureFpga = null;
            FixtureName = Name;

            if (Part != null)
                FixturePart = Part.Trim();

            if (!String.IsNullOrEmpty(Serial))
            {
                int VerDash = Serial.LastIndexOf('-');
                if (VerDash != -1)
                {
                    Serial = Serial.Substring(0, VerDash).Trim();
                    FixturePart = Serial;
                }
            }

            FixtureFpga = Fpga;
            //If the fixture has not previously been set, or the fixture part has been overridden to be zero, assume that
            //the eeprom programmer interface is being used in USB only mode, by not having a fixture connected.
            if (String.IsNullOrEmpty(FixturePart) || FixturePart.Contains("QTL0000") || FixturePart.Contains("QTLFFFF") || FixturePart.Contains("Not Set"))
            {
                FixturePart = "BLANK";
            }
        }

        /// <summary>
        /// Cached product numbers of cablebreaks that can be in PIC32 MultiMode
        /// </summary>
        private static List<String> PIC32MultiModeParts = new List<String> { "QTL1944", "QTL2098", "QTL1560", "QTL2250" };

        #endregion //Getters/Setters
    }

    public class LegacyDeviceIdentity
    {
        /// <summary>
        /// Part number fo the module (not the BoM number).
        /// </summary>
        public String PartNumber;
        /// <summary>
        /// Part number of the firmware for the module.
        /// </summary>
        public String FirmwareNumber;
        /// <summary>
        /// Name of the device
        /// </summary>
        public String DeviceName;
        /// <summary>
        /// Family of the device, fixed to "Torridon System".
        /// </summary>
        public String Family;  
        /// <summary>
        /// Number of CPLD in device.
        /// </summary>
        public String CpldNumber;
    }

    /// <summary>
    /// Class that holds static methods for finding device details based on identifying info.
    /// </summary>
    /// <remarks>Mostly only used for legacy purposes</remarks>
    public static class LegacyIdentity
    {
        private static List<LegacyDeviceIdentity> mDevices;

        /// <summary>
        /// Identify the device using the device's part number
        /// </summary>
        /// <param name="DeviceNumber"></param>
        /// <returns></returns>
        public static LegacyDeviceIdentity IdentifyFromDevicePartNumber(String DeviceNumber)
        {
            if (mDevices == null)
            {
                SetupDevices();
            }
            //Cut off the rev if there is one.
            int DashIndex = DeviceNumber.IndexOf('-');
            if (DashIndex != -1)
            {
                DeviceNumber = DeviceNumber.Substring(0, DashIndex);
            }
            foreach (LegacyDeviceIdentity Device in mDevices)
            {
                if (Device.PartNumber.ToLower() == DeviceNumber.ToLower()
                    || Device.PartNumber.ToLower().Contains(DeviceNumber.ToLower()))
                {
                    return Device;
                }
            }
            return null;
        }

        /// <summary>
        /// Identify the device using the device's firmware part number.
        /// </summary>
        /// <param name="FwNumber"></param>
        /// <returns></returns>
        public static LegacyDeviceIdentity IdentifyFromDeviceFwNumber(String FwNumber)
        {
            if (mDevices == null)
            {
                SetupDevices();
            }
            if (FwNumber == null || FwNumber == "")
            {
                return null;
            }
            //Cut off the rev if there is one.
            int DashIndex = FwNumber.IndexOf('-');
            if (DashIndex != -1)
            {
                FwNumber = FwNumber.Substring(0, DashIndex);
            }
            foreach (LegacyDeviceIdentity Device in mDevices)
            {
                if (Device.FirmwareNumber.ToLower() == FwNumber.ToLower() || Device.FirmwareNumber.ToLower().Contains(FwNumber.ToLower()))
                {
                    return Device;
                }
            }
            return null;
        }

        /// <summary>
        /// Identify the device using the device's CPLD number
        /// </summary>
        /// <param name="PartNumber"></param>
        /// <returns></returns>
        internal static LegacyDeviceIdentity IdentifyFromDeviceCpldNumber(String PartNumber)
        {
            if (mDevices == null)
            {
                SetupDevices();
            }
            if (PartNumber == null || PartNumber == "")
            {
                return null;
            }
            //Cut off the rev if there is one.
            int DashIndex = PartNumber.IndexOf('-');
            if (DashIndex != -1)
            {
                PartNumber = PartNumber.Substring(0, DashIndex);
            }
            foreach (LegacyDeviceIdentity Device in mDevices)
            {
                if (Device.CpldNumber != null)
                {
                    if (Device.CpldNumber.ToLower() == PartNumber.ToLower() || Device.CpldNumber.ToLower().Contains(PartNumber.ToLower()))
                    {
                        return Device;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Setup the list of devices 
        /// </summary>
        private static void SetupDevices()
        {
            mDevices = new List<LegacyDeviceIdentity>();
            LegacyDeviceIdentity Device;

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
