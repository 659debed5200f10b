/*
 * Holds the transport type of one device target and the path, port or address that identifies it
 * on that transport. Equality and hashing are driven by the transport type. Two targets match only
 * when their DeviceComms agree and the identifier belonging to that transport is equal.
 * GetHashCode picks the same identifier that Equals compares.
 */
using System;
using System.ComponentModel;
using Renmeza.Torridon.Terminal;

namespace Renmeza.Torridon.Devices {
    /// <summary>
    /// Pacakages information for a device discovered during a scan
    /// </summary>
    public class EnumeratedDeviceTarget {
        /// <summary>
        /// The Description attributes hold a display name for each transport. None is the value a
        /// new target starts with.
        /// </summary>
        public enum CommsType {
            [Description("USB")]
            Usb,
            [Description("Serial")]
            Serial,
            [Description("ReST")]
            Rest,
            [Description("Telnet")]
            Telnet,
            [Description("TCP")]
            Tcp,
            [Description("Array Controller")]
            ArrayController,
            [Description("Fixture Hub")]
            FixtureHub,
            [Description("None")]
            None
        }

        private string mDevicePath;
        private CommsType mDeviceComms;

        /// <summary>
        /// This is the identifier used for ArrayController targets in both equality checks and in
        /// the hash.
        /// </summary>
        public string Address;
        private string mTcpPort;
        private string mTelnetPort;
        private string mEthernetPath;
        private string mUsbPath;
        private string mSerialPath;
        private int mLastUpdated;
        public EnumeratedDeviceTarget() {
            this.DevicePath = null;
            this.DeviceComms = CommsType.None;
        }

        /// <summary>
        /// The comms types must match first. After that, a match on the identifier for Usb, Serial
        /// or ArrayController gives true, and so does an equal non-null EthernetPath for any type.
        /// Two null references are equal. A None or FixtureHub target with no EthernetPath is not
        /// equal even to itself.
        /// </summary>
        public static bool operator ==(EnumeratedDeviceTarget Target1, EnumeratedDeviceTarget Target2) {
            //As per MS suggestions
            if (ReferenceEquals(Target1, null) && ReferenceEquals(Target2, null))
                return true;

            if ((ReferenceEquals(Target1, null) && !ReferenceEquals(Target2, null)) || (!ReferenceEquals(Target1, null) && ReferenceEquals(Target2, null)))
                return false;

            //If one is a scanned device and the other is a manual spec
            if (Target1.DeviceComms != Target2.DeviceComms)
                return false;


            if (((Target1.DeviceComms == CommsType.Usb) && (Target1.UsbPath == Target2.UsbPath)) ||
                ((Target1.DeviceComms == CommsType.Serial) && (Target1.SerialPort == Target2.SerialPort)) ||
                ((Target1.EthernetPath != null) && (Target2.EthernetPath != null) && (Target1.EthernetPath == Target2.EthernetPath)) ||
                ((Target1.DeviceComms == CommsType.ArrayController) && (Target1.Address == Target2.Address))
            )
                return true;

            return false;
        }

        public static bool operator !=(EnumeratedDeviceTarget Target1, EnumeratedDeviceTarget Target2) {
            return !(Target1 == Target2);
        }

        public override bool Equals(Object obj) {
            //If the item is null
            if (obj == null)
                return false;

            //If this is compared to a non-EnumeratedDeviceTarget item
            if (!(obj is EnumeratedDeviceTarget))
                return false;

            //Check if two object are the same type
            EnumeratedDeviceTarget e = (EnumeratedDeviceTarget)obj;

            //If one is a scanned device and the other is a manual spec
            if (DeviceComms != e.DeviceComms)
                return false;

            // Tcp, Rest and Telnet compare EthernetPath, and two nulls count as equal there.
            // FixtureHub and None match no clause, so Equals returns false for them even when obj
            // is this same instance.
            if (((DeviceComms == CommsType.Tcp || DeviceComms == CommsType.Rest || DeviceComms == CommsType.Telnet) && (EthernetPath == e.EthernetPath)) ||
                ((DeviceComms == CommsType.Usb) && (UsbPath == e.UsbPath)) ||
                ((DeviceComms == CommsType.Serial) && (SerialPort == e.SerialPort)) ||
                ((DeviceComms == CommsType.ArrayController) && (Address == e.Address))
            )
                return true;

            return false;
        }

        /// <summary>
        /// The key mirrors Equals, so targets that Equals calls equal hash alike. For example, a
        /// Serial target (enum value 1) hashes to 397 XOR its SerialPort hash, and a Usb target
        /// (value 0) hashes to its UsbPath hash alone. Types with no key, or with a null key, hash
        /// to their enum value times 397.
        /// </summary>
        public override int GetHashCode() {
            string key = null;
            if (DeviceComms == CommsType.Tcp || DeviceComms == CommsType.Rest || DeviceComms == CommsType.Telnet)
                key = EthernetPath;
            else if (DeviceComms == CommsType.Usb)
                key = UsbPath;
            else if (DeviceComms == CommsType.Serial)
                key = SerialPort;
            else if (DeviceComms == CommsType.ArrayController)
                key = Address;
            return ((int)DeviceComms * 397) ^ (key == null ? 0 : key.GetHashCode());
        }

        //general device settings
        public string DevicePath {
            get { return mDevicePath; }
            set { mDevicePath = value; }
        }

        public CommsType DeviceComms {
            get { return mDeviceComms; }
            set { mDeviceComms = value; }
        }

        /// <summary>
        /// An unset port reads back as the string "-1" rather than null.
        /// </summary>
        public string TcpPort {
            get {
                if (mTcpPort == null)
                    return "-1";
                else
                    return mTcpPort;
            }
            set { mTcpPort = value; }
        }

        public string TelnetPort {
            get { return mTelnetPort; }
            set { mTelnetPort = value; }
        }

        public string EthernetPath {
            get { return mEthernetPath; }
            set { mEthernetPath = value; }
        }

        public string UsbPath {
            get { return mUsbPath; }
            set { mUsbPath = value; }
        }

        /// <summary>
        /// Backed by mSerialPath. Equals, == and GetHashCode compare this value for Serial targets.
        /// </summary>
        public string SerialPort {
            get { return mSerialPath; }
            set { mSerialPath = value; }
        }

        /// <summary>
        /// Secondary jitter buffer value
        /// </summary>
        internal int LastScanDetected {
            get { return mLastUpdated; }
            set { mLastUpdated = value; }
        }

        /// <summary>
        /// Reference to port and comms config settings
        /// </summary>
        public OpenParameters openParameters { get; internal set; }
    }
}
