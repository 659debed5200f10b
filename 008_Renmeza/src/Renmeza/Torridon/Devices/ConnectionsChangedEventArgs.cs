/*
 * Carries the outcome of one connection scan for a single device: the targets that appeared and
 * the targets that disappeared. Internal code creates it with the device and scan number, then
 * fills the two lists through ConnectionAdded and ConnectionLost. The public properties return the
 * same list instances rather than copies, so readers see every later addition and can also modify
 * the lists.
 */
using System;
using System.Collections.Generic;

namespace Renmeza.Torridon.Devices
    {
    public class ConnectionsChangedEventArgs : EventArgs
        {
        private AttachedDevice mDeviceAffected;
        private List<EnumeratedDeviceTarget> mNewConnections;
        private List<EnumeratedDeviceTarget> mLostConnections;
        private int mScanNumber;

        internal ConnectionsChangedEventArgs(AttachedDevice Device, int ScanNumber)
            {
            mDeviceAffected = Device;
            // Both lists start empty, never null, so a handler can enumerate them without checks
            // even when nothing changed.
            mNewConnections = new List<EnumeratedDeviceTarget>();
            mLostConnections = new List<EnumeratedDeviceTarget>();
            mScanNumber = ScanNumber;
            }

        internal void ConnectionLost(EnumeratedDeviceTarget LostConnection)
            {
            mLostConnections.Add(LostConnection);
            }

        internal void ConnectionAdded(EnumeratedDeviceTarget NewConnection)
            {
            mNewConnections.Add(NewConnection);
            }

        public AttachedDevice DeviceAffected
            {
            get
                {
                return mDeviceAffected;
                }
            }

        public List<EnumeratedDeviceTarget> NewDeviceConnections
            {
            get
                {
                return mNewConnections;
                }
            }

        public List<EnumeratedDeviceTarget> LostDeviceConnections
            {
            get
                {
                return mLostConnections;
                }
            }

        public int ScanID
            {
            get
                {
                return mScanNumber;
                }
            }
        }
    }
