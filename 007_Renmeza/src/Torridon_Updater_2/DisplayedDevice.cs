using System;
using System.Collections.Generic;

namespace Torridon_Updater_2
{
    /// <summary>
    /// This class is a structure for data shown on the GUI. It stores the attached device object
    /// and assigns it a nice string representation.
    /// </summary>
    class DisplayedDevice
    {
        private Renmeza.Torridon.Devices.AttachedDevice mDevice;

        internal DisplayedDevice(Renmeza.Torridon.Devices.AttachedDevice Device)
        {
            this.mDevice = Device;
        }

        // Return part number (fixtures) or firmware (modules), or return BLANK where no 
        // information exists.
        public override string ToString()
        {
            string ret = mDevice.IdentityInfo.PartNumber;

            if (mDevice.IsFixture)  // List fixtures by part number.
            {
                if (ret == "NOT_PRESENT" || ret == "Not Set" || ret == "BLANK" || ret == null)
                {
                    // When FixtureFpga is null, the placeholder part number is returned unchanged,
                    // so the label can be "NOT_PRESENT", "Not Set" or even null.
                    if (mDevice.IdentityInfo.FixtureFpga != null) // If no part number then get fixture FPGA version.
                    {
                        ret = mDevice.IdentityInfo.FixtureFpga.FpgaNumber;
                        if (ret == "NOT_PRESENT" || ret == null)
                        {
                            ret = "BLANK";
                        }
                        else
                        {
                            // The prefix marks the label as an FPGA version rather than a part
                            // number, so a version "12" shows as "FPGA:12".
                            ret = "FPGA:" + ret;
                        }
                    }
                }
            }
            else // List modules by firmware version.  Fall back to "BLANK" if none present.
            {
                // A module with a real part number shows that part number. Firmware is only read
                // when the part number is a placeholder. "BLANK" is not listed here, but it is
                // returned as the same text anyway.
                if (ret == "NOT_PRESENT" || ret == "Not Set" || ret == null)
                {
                    ret = mDevice.IdentityInfo.FirmwareNumber;
                    if (ret == "NOT_PRESENT" || ret == null)
                    {
                        ret = "BLANK";
                    }
                    else
                    {
                        ret = "FW:" + ret;
                    }
                }
            }

            return ret;
        }

        public void setBLRequested(Boolean value)
        {
            // This sets the flag on the wrapped device itself, so anyone holding that device
            // through Device sees the change.
            this.mDevice.MultiModeBootLoadRequested = value;
        }

        public Renmeza.Torridon.Devices.AttachedDevice Device
        {
            get { return mDevice; }
        }
    }
}
