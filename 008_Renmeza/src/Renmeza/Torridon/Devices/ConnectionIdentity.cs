/*
 * Describes how a device can be reached, using up to five optional string keys (MAC, USB port,
 * serial port, IP, array port) plus nested identities for the controller and the fixture hub it
 * sits behind. Partial identities are combined with Merge, which overlays only the fields the
 * other identity has set. Three comparisons coexist with different strictness. ConnectionMatches
 * checks only the key that matters for one comms type, the == operator accepts any one shared
 * non-empty key, and Equals demands that every string key and the controller agree. The string
 * getters report unset fields as empty strings.
 */
using System;

namespace Renmeza.Torridon.Devices
{
    public class ConnectionIdentity
    {
        private string mMacAddress;
        private string mUsbPort;
        private string mSerialPort;
        private string mIpAddress;
        private string mArrayPort;
        /// <summary>
        /// Identity of the array controller this device sits behind. ConnectionMatches, == and
        /// Equals all compare it.
        /// </summary>
        private ConnectionIdentity mControllerIdentity;
        /// <summary>
        /// Identity of the fixture hub. ConnectionMatches and == consult it, but Equals ignores it.
        /// </summary>
        private ConnectionIdentity mFixtureHubIdentity;

        /// <summary>
        /// Every field starts null, which Merge treats as not set and the getters report as an
        /// empty string.
        /// </summary>
        public ConnectionIdentity()
        {
            mUsbPort = null;
            mMacAddress = null;
            mSerialPort = null;
            mIpAddress = null;
            mArrayPort = null;
            mControllerIdentity = null;
            mFixtureHubIdentity = null;
        }
        /// <summary>
        /// Overlays the other identity onto this one field by field: a non-null field there
        /// replaces ours and a null one leaves ours alone, so merging can add or change keys but
        /// never clear them. The raw fields are tested, so a key set to an empty string still
        /// overwrites. Nested identities are copied by reference, not merged recursively. For
        /// example, {MAC "A"} merged with {USB "U1"} gives {MAC "A", USB "U1"}.
        /// </summary>
        public void Merge(ConnectionIdentity IdentityToMerge)
        {
            if (IdentityToMerge.mIpAddress != null)
            {
                mIpAddress = IdentityToMerge.mIpAddress;
            }
            if (IdentityToMerge.mMacAddress != null)
            {
                mMacAddress = IdentityToMerge.mMacAddress;
            }
            if (IdentityToMerge.mSerialPort != null)
            {
                mSerialPort = IdentityToMerge.mSerialPort;
            }
            if (IdentityToMerge.mUsbPort != null)
            {
                mUsbPort = IdentityToMerge.mUsbPort;
            }
            if (IdentityToMerge.mArrayPort != null)
            {
                mArrayPort = IdentityToMerge.mArrayPort;
            }
            if (IdentityToMerge.mControllerIdentity != null)
            {
                mControllerIdentity = IdentityToMerge.mControllerIdentity;
            }
            if (IdentityToMerge.mFixtureHubIdentity != null)
            {
                mFixtureHubIdentity = IdentityToMerge.mFixtureHubIdentity;
            }
        }
        /// <summary>
        /// Compares only the key that identifies a link of the given type: USB port, serial port,
        /// MAC for the three network types, array port plus controller, or fixture hub. String
        /// comparison is ordinal and case-sensitive, and any other type gives false.
        /// </summary>
        public bool ConnectionMatches(EnumeratedDeviceTarget.CommsType ConnectionToCompare, ConnectionIdentity CompareTo)
        {
            switch (ConnectionToCompare)
            {
                case EnumeratedDeviceTarget.CommsType.Usb:
                    if (UsbPort.Equals(CompareTo.UsbPort))
                    {
                        return true;
                    }
                    return false;
                case EnumeratedDeviceTarget.CommsType.Serial:
                    if (SerialPort.Equals(CompareTo.SerialPort))
                    {
                        return true;
                    }
                    return false;
                case EnumeratedDeviceTarget.CommsType.Rest:
                case EnumeratedDeviceTarget.CommsType.Telnet:
                case EnumeratedDeviceTarget.CommsType.Tcp:
                    if (MacAddress.Equals(CompareTo.MacAddress))
                    {
                        return true;
                    }
                    return false;
                case EnumeratedDeviceTarget.CommsType.ArrayController:
                    // Both the array port and the controller must agree. The controller check uses
                    // Equals, so every string key of the two controllers must match, and an unset
                    // controller on this side fails.
                    if (ArrayPort.Equals(CompareTo.ArrayPort) && mControllerIdentity != null && mControllerIdentity.Equals(CompareTo.mControllerIdentity))
                    {
                        return true;
                    }
                    return false;
                case EnumeratedDeviceTarget.CommsType.FixtureHub:
                    // Only the hub identity is compared, with the field-by-field Equals, and a
                    // device with no hub never matches here.
                    if (mFixtureHubIdentity != null && mFixtureHubIdentity.Equals(CompareTo.mFixtureHubIdentity))
                    {
                        return true;
                    }
                    return false;
                default:
                    return false;
            }
        }
        /// <summary>
        /// Checks the keys in the order MAC, USB, serial, IP, array port, fixture hub, and returns
        /// true at the first key that is non-empty on the left and equal on the right. For example,
        /// {MAC "A", USB "U1"} and {MAC "A", USB "U2"} are equal through MAC even though their USB
        /// ports differ.
        /// </summary>
        public static bool operator ==(ConnectionIdentity Identity1, ConnectionIdentity Identity2)
        {
            /*We shouldn't be able to have two empty identity sets. One single match is enough to make 
             * two identity objects equal*/
            {
                if (Identity1 is null && Identity2 is null)
                {
                    return true;
                }
                // Exactly one null side means unequal, so past this point both identities are
                // non-null for the member reads below.
                if (Identity1 is null ^ Identity2 is null)
                {
                    return false;
                }
                if (Identity1.MacAddress != "" && Identity1.MacAddress == Identity2.mMacAddress)
                {
                    return true;
                }
                if (Identity1.UsbPort != "" && Identity1.UsbPort == Identity2.UsbPort)
                {
                    return true;
                }
                if (Identity1.SerialPort != "" && Identity1.SerialPort == Identity2.SerialPort)
                {
                    return true;
                }
                if (Identity1.IpAddress != "" && Identity1.IpAddress == Identity2.IpAddress)
                {
                    return true;
                }
                // The array port counts only when the controllers also match under this same
                // operator. Two devices with no controller pass that part because null == null is
                // true.
                if (Identity1.ArrayPort != "" && Identity1.ArrayPort == Identity2.ArrayPort && Identity1.mControllerIdentity == Identity2.mControllerIdentity)
                {
                    return true;
                }
                // Hubs are compared with this operator again, so any one shared key between the
                // two hubs is enough.
                if (Identity1.FixtureHubIdentity != null && Identity1.FixtureHubIdentity == Identity2.FixtureHubIdentity)
                {
                    return true;
                }
                return false;
            }
        }
        /// <summary>
        /// Returns the opposite of the equality operator, so a single shared, non-empty field
        /// makes two identities not unequal.
        /// </summary>
        public static bool operator !=(ConnectionIdentity Identity1, ConnectionIdentity Identity2)
        {
            if (Identity1 is null && Identity2 is null)
            {
                return false;
            }
            if (Identity1 is null ^ Identity2 is null)
            {
                return true;
            }
            // Uses the overloaded ==, so the any-key rule also decides inequality.
            if (Identity1 == Identity2)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Stricter than ==: all five string keys must be equal, with null and empty treated alike
        /// because the getters are read. The controllers must match under the lenient == operator,
        /// and the fixture hub is not compared. For example, {MAC "A", USB "U1"} and {MAC "A"} are
        /// == but not Equals.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is null)
            {
                return false;
            }
            if (!(obj is ConnectionIdentity))
            {
                return false;
            }
            ConnectionIdentity Compare = obj as ConnectionIdentity;
            if (MacAddress == Compare.MacAddress &&
                UsbPort == Compare.UsbPort &&
                SerialPort == Compare.SerialPort &&
                IpAddress == Compare.IpAddress &&
                ArrayPort == Compare.ArrayPort &&
                mControllerIdentity == Compare.mControllerIdentity)
            {
                return true;
            }
            return false;
        }
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
        /// <summary>
        /// Each string getter reports an unset key as an empty string, so the comparisons can use
        /// string equality without null checks. The internal setters store the value as given,
        /// including null.
        /// </summary>
        public string MacAddress
        {
            get
            {
                if (mMacAddress is null)
                {
                    return "";
                }
                else
                {
                    return mMacAddress;
                }
            }
            internal set
            {
                mMacAddress = value;
            }
        }
        public string UsbPort
        {
            get
            {
                if (mUsbPort is null)
                {
                    return "";
                }
                else
                {
                    return mUsbPort;
                }
            }
            internal set
            {
                mUsbPort = value;
            }
        }
        public string SerialPort
        {
            get
            {
                if (mSerialPort is null)
                {
                    return "";
                }
                else
                {
                    return mSerialPort;
                }
            }
            internal set
            {
                mSerialPort = value;
            }
        }
        public string IpAddress
        {
            get
            {
                if (mIpAddress is null)
                {
                    return "";
                }
                else
                {
                    return mIpAddress;
                }
            }
            internal set
            {
                mIpAddress = value;
            }
        }
        public string ArrayPort
        {
            get
            {
                if (mArrayPort is null)
                {
                    return "";
                }
                else
                {
                    return mArrayPort;
                }
            }
            internal set
            {
                mArrayPort = value;
            }
        }
        /// <summary>
        /// This property is write-only. The class reads the controller through the field in Merge,
        /// ConnectionMatches, == and Equals.
        /// </summary>
        internal ConnectionIdentity ControllerIdentity
        {
            set
            {
                mControllerIdentity = value;
            }
        }
        /// <summary>
        /// The == operator reads the hub through this getter and compares hubs with the same
        /// lenient operator.
        /// </summary>
        internal ConnectionIdentity FixtureHubIdentity
        {
            get
            {
                return mFixtureHubIdentity;
            }
            set
            {
                mFixtureHubIdentity = value;
            }
        }
    }
}
