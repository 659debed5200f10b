using System;
using System.Collections.Generic;
using System.Linq;
using Renmeza.Torridon.Terminal;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Management;

namespace Renmeza.Torridon.Devices
{
    /// <summary>
    /// Args supplied when a devices connections have changed
    /// </summary>
    public class ConnectionsChangedEventArgs : EventArgs
    {
        private AttachedDevice mDeviceAffected;
        private List<EnumeratedDeviceTarget> mNewConnections;
        private List<EnumeratedDeviceTarget> mLostConnections;
        private int mScanNumber;

        /// <summary>
        /// Both lists start empty and are filled through ConnectionLost and ConnectionAdded before
        /// the event is raised.
        /// </summary>
        internal ConnectionsChangedEventArgs(AttachedDevice Device, int ScanNumber)
        {
            this.mDeviceAffected = Device;
            this.mNewConnections = new List<EnumeratedDeviceTarget>();
            this.mLostConnections = new List<EnumeratedDeviceTarget>();
            this.mScanNumber = ScanNumber;
        }

        internal void ConnectionLost(EnumeratedDeviceTarget LostConnection)
        {
            this.mLostConnections.Add(LostConnection);
        }

        internal void ConnectionAdded(EnumeratedDeviceTarget NewConnection)
        {
            this.mNewConnections.Add(NewConnection);
        }
        /// <summary>
        /// The device that has had it's connection table changed.
        /// </summary>
        public AttachedDevice DeviceAffected
        {
            get
            {
                return mDeviceAffected;
            }
        }
        /// <summary>
        /// List of new connections that have been added to the device.
        /// </summary>
        public List<EnumeratedDeviceTarget> NewDeviceConnections
        {
            get
            {
                return mNewConnections;
            }
        }
        /// <summary>
        /// List of connections that have been removed from the device.
        /// </summary>
        public List<EnumeratedDeviceTarget> LostDeviceConnections
        {
            get
            {
                return mLostConnections;
            }
        }
        /// <summary>
        /// Scan number that has produced this result.
        /// </summary>
        public int ScanID
        {
            get
            {
                return mScanNumber;
            }
        }
    }

    public class AttachedEnclosure : AttachedDevice
    {
        /// <summary>
        /// Create an enclosure knowing the child device. While this is all we will know about the enclosure
        /// it will be quickly replaced by one with all it's properties when the enumeration is started
        /// </summary>
        /// <param name="ChildDevice"></param>
        internal AttachedEnclosure(AttachedDevice ChildDevice)
        {
            this.mIsEnclosure = true;
            this.IdentityInfo = new DeviceIdentity();
            this.IdentityInfo.SerialNumber = ChildDevice.IdentityInfo.EnclosureSerialNumber;
            this.IdentityInfo.Name = ChildDevice.IdentityInfo.Name + " Enclosure";
        }


        /// <summary>
        /// The match is exact and case-sensitive against PrimarySerialNumber. A null argument never
        /// matches, because that property is never null while no enclosure flag is set.
        /// </summary>
        internal Boolean IsEnclosureForDevice(String DeviceEnclosureNumber)
        {
            if (DeviceEnclosureNumber == this.IdentityInfo.PrimarySerialNumber)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }

    /// <summary>
    /// Holds the parameters that are used when enumerating a device.
    /// </summary>
    public class LocateParameters
    {
        /// <summary>
        /// Location of what to open.
        /// </summary>
        public Renmeza.Torridon.Terminal.OpenParameters openParameters = new Renmeza.Torridon.Terminal.OpenParameters();
        
    }
}
