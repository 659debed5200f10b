/*
 * Busy work functions for discovering Renmeza Devices.
 * 
 * Function: Identify Renmeza Devices
 *              Via USB, Serial and Ethernet -> look at relevant connection .CS files for more info.
 *              Can make use of UDP on Ethernet to locate Controllers/Enclosures
 *              Multi-threaded with optional callbacks, also optional callback on complete.
 *              For every identified device, will return an AttachedDevice (see separate file)
 * 
 * Used By: Most interfaces, especially for device discovery.
 */
using Renmeza.Torridon.WinUsb;
using Renmeza.Torridon.Terminal;

using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.ComponentModel;
using System.Net.Sockets;
using System.Management;
using System.Net.NetworkInformation;
using System.Linq;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Text;
using System.IO.Ports;
using System.Net;
using System.Globalization;
using System.Windows.Forms;

namespace Renmeza.Torridon.Devices
{
    /// <summary>
    /// A busy function to actually discover and identity connected Renmeza Devices
    /// </summary>
    public class LocateDevices
    {
        /// <summary>
        /// Store for all the USB based devices we have found
        /// </summary>
        private List<AttachedDevice> mAttachedDevices;

        /// <summary>
        /// Store of the 'bad' devices we tried to connect to, but couldn't identify.
        /// 
        /// This could perhaps be either for a non-Renmeza device or perhaps a Renmeza with an older firmware.
        /// </summary>
        private List<EnumeratedDeviceTarget> mFailedTargets;

        /// <summary>
        /// A buffer between our discovery threads and the main thread which will be absorbing the info...
        /// </summary>
        private ConcurrentQueue<AttachedDevice> mFoundDevices;

        /// <summary>
        /// A dictionary to remember IP addresses of all Torridon/QTL devices found on the network.  This is a dictionary because we need keys and address parsing.
        /// </summary>
        private ConcurrentDictionary<string, IpAddressInfo> mKnownIpAddresses;

        /// <summary>
        /// An A-Sync dictionary of the IP Address entries
        /// </summary>
        private Dictionary<string, bool> mEthernetSearchResults;

        /// <summary>
        /// The preferred order of connection types, also limits which connection types are scanned
        /// </summary>
        private EnumeratedDeviceTarget.CommsType[] mConnectionPreferenceOrder;

        /// <summary>
        /// Store our known USB paths so we can remember them and dispose any that seem to have disappeared...
        /// </summary>
        private List<string> mKnownUsbPaths;

        /// <summary>
        /// Store our known COM ports so we can remember them and dispose any that seem to have disappeared...
        /// </summary>
        private List<string> mKnownSerialPorts;

        /// <summary>
        /// USB devices we could not connect to, as they are perhaps locked by another process
        /// </summary>
        private List<string> mLockedUsbDevices;

        /// <summary>
        /// Serial devices we could not connect to, as they are perhaps locked by another process
        /// </summary>
        private List<string> mLockedSerialDevices;

        /// <summary>
        /// The UDP client and end point used for the ethernet discovery broadcasts
        /// </summary>
        private UdpState mUdp;

        /// <summary>
        /// Our timer watchdog which checks in on the found devices and lets us know when the scan is over.
        /// </summary>
        private System.Timers.Timer mCheckFoundDevicesTimer;

        /// <summary>
        /// Counter of the number of USB scans we have completed, set to 0 on initialise
        /// </summary>
        private volatile int mUsbScanCounter;

        /// <summary>
        /// Counter of the number of Serial scans we have completed, set to 0 on initialise
        /// </summary>
        private volatile int mSerialScanCounter;

        /// <summary>
        /// Counter of the number of Ethernet scans we have completed, set to 0 on initialise
        /// </summary>
        private volatile int mEthernetScanCounter;

        /// <summary>
        /// Counter of the number of UDP packets we have answered, set to 0 on initialise
        /// </summary>
        private volatile int mUdpPacketsBeingProcessed;

        /// <summary>
        /// Our unique index of this scan, this is needed by the Devices which use it to compare to the index counters above
        /// </summary>
        private volatile int mCurrentScanId;

        /// <summary>
        /// Our default timeout for identifying USB devices
        /// </summary>
        private uint mUsbTimeout;

        /// <summary>
        /// Our default timeout for identifying serial devices
        /// </summary>
        private uint mSerialTimeout;

        /// <summary>
        /// Our default timeout for identifying ethernet devices
        /// </summary>
        private uint mLanTimeout;

        /// <summary>
        /// Should we force identification of the device, or rely on a least-attempt basis from what we have so far?
        /// </summary>
        private bool mForceIdentification;

        /// <summary>
        /// Should connections be left open after identification?
        /// </summary>
        private bool mKeepConnectionOpen;

        /// <summary>
        /// Should devices be put into stream mode when they are identified?
        /// </summary>
        private bool mSupportsStreamMode;

        /// <summary>
        /// Should we auto-enable UDP more quickly than waiting for the initial scan?
        /// </summary>
        private bool mUdpEnabled;

        /// <summary>
        /// Do we want to be superefficient and use a special UDP packet to identify ethernet devices, rather than tickling each port one at a time?
        /// </summary>
        private bool mUdpBroadcastEnabled;

        /// <summary>
        /// A look to see if we should establish comms to USB based devices, then lock them into BOOT mode, or only talk to them in boot mode?
        /// </summary>
        private volatile bool mLockInBoot;

        /// <summary>
        /// Has a UDP identify worked for at least one but?  If so we're a little more confident now it's an important part of our script
        /// </summary>
        private volatile bool mUdpBroadcastWorking;

        /// <summary>
        /// Should we identify the USB devices we talk to by default?
        /// </summary>
        private bool mIdentifyUsbOnLocation = true;

        /// <summary>
        /// Is our big-picture picture busy identifying devices? To avoid two identify-pushes at once
        /// </summary>
        private volatile bool mDeviceBeingProcessed;

        /// <summary>
        /// Do we have to wait before we close out the scans?
        /// </summary>
        private volatile bool mScanInProgress;

        /// <summary>
        /// When did our UDP scan start - telling us about timeouts
        /// </summary>
        private DateTime mUdpScanStartTime;

        //Own thread safety objects to protect lists and variables.
        private object mAttachedDevicesLock;
        private object mKnownUsbPathsLock;
        private object mKnownSerialPortsLock;
        private object mUdpIdentitfyLock;
        private object mSerialLock;
        private object mPingLock;
        private object mFailedTargetsLock;
        private object mStartScansLock;
        private object mScanStatusUpdateLock;
        
        
        /// <summary>
        /// The TL:DR list of instructions which define how we lock devices and what timeouts exist.  This is the holder object for all that good stuff.
        /// </summary>
        private LocateParameters locateParameters;

        /// <summary>
        /// A simple timeout for the UDP scan; hard coded at 3 seconds.
        /// </summary>
        private int mUdpScanTimeout;
        
        /// <summary>
        /// A background thread which looks at our USB entries to see if they are still attached, and finds new ones.
        /// </summary>
        private BackgroundWorker mUsbScanner;

        /// <summary>
        /// A background thread which looks at our serial port entries to see if they are still attached, and finds new ones.
        /// </summary>
        private BackgroundWorker mSerialScanner;

        /// <summary>
        /// Just like the above, but this time for ethernet based devices because we wanted to maintain a separate lock state because of their annoying nature.
        /// </summary>
        private BackgroundWorker mEthernetScanner;

        /// <summary>
        /// A special background thread to handle Array controllers and their children, once they'be been located.
        /// </summary>
        private ConcurrentDictionary<string, BackgroundWorker> mArrayControllerScanners;

        /// <summary>
        /// Put any error messages we see when scanning into this hash, we might need them later.
        /// </summary>
        private ConcurrentDictionary<string, string> mArrayControllerScansErrors;

        /// <summary>
        /// A simple enum indicating if we're currently running, or not - crazily enough we can still kick off USB scans with none at present.
        /// </summary>
        private ScanStautus mScanProgress;

        /// <summary>
        /// This is our main constructor - return the scanner thread
        /// </summary>
        /// <param name="lps">An instance of lock parameters that the scanners should use.</param>
        public LocateDevices(LocateParameters lps)
        {
            UdpBroadcastEnabled = true;
            UdpEnabled = true;
            locateParameters = lps;

            Initialise();
        }

        /// <summary>
        /// This is our main constructor for when the app hasn't given us any locking instructions - defaults are picked
        /// </summary>
        public LocateDevices()
        {
            UdpBroadcastEnabled = true;
            UdpEnabled = true;
            locateParameters = null;

            Initialise();
        }

        public delegate void DeviceConnectionChangedHandler(object sender, ConnectionsChangedEventArgs e);

        /// <summary>
        /// Our event handler to be called whenever we find a new Renmeza Module
        /// </summary>
        public event DeviceConnectionChangedHandler NewDeviceWasDiscovered;

        /// <summary>
        /// Our event handler to be called whenever we find a device with new connection types
        /// (i.e. USB module is also found on ethernet)
        /// </summary>
        public event DeviceConnectionChangedHandler DeviceConnectionsWereChanged;

        /// <summary>
        /// Our event handler to be called whenever we discover that a device was removed from the system. 
        /// However note that this is not quite a negative event, as we also get called when a device
        /// has an entry removed, but isn't, say, removed from the USB bus completely.
        /// E.g. detach enumerated ethernet connection but device seen on USB is still seen and online.
        /// </summary>
        public event DeviceConnectionChangedHandler DeviceWasRemoved;

        /// <summary>
        /// An event handler called when a device had any of the sub-scans completed - like the above but should ensure someone is not working with the device to limit
        /// possible memory corruption bugs.
        /// </summary>
        public event EventHandler ControllerScanComplete;

        /// <summary>
        /// Called when all our brave scans are complete(!)
        /// </summary>
        public event EventHandler ScanComplete;

        /// <summary>
        /// Set the Connection order so device identification etc takes place in a nice way.
        /// </summary>
        public EnumeratedDeviceTarget.CommsType[] ConnectionPreferenceOrder
        {
            set { mConnectionPreferenceOrder = value; }
        }


        /// <summary>
        /// Get our array of attached devices
        /// </summary>
        public AttachedDevice[] AttachedDevices
        {
            get
            {
                // The copy is taken without mAttachedDevicesLock.
                AttachedDevice[] Devices = new AttachedDevice[mAttachedDevices.Count];
                mAttachedDevices.CopyTo(Devices);
                return Devices;
            }
        }

        /// <summary>
        /// Find out how many USB devices are 'locked' for use by somone else
        /// </summary>
        public int LockedUsbDevices
        {
            get { return mLockedUsbDevices.Count; }
        }

        /// <summary>
        /// Find out how many serial port devices are 'locked' for use by somone else
        /// </summary>
        public int LockedSerialDevices
        {
            get { return mLockedSerialDevices.Count; }
        }

        /// <summary>
        /// Should we implicitly always identify any devices we find on initial location
        /// </summary>
        public bool ForceIdentification
        {
            set { mForceIdentification = value; }
        }

        /// <summary>
        /// See if Stream mode is working/supported for this module - only really makes sense for USB right now because of the way we hooked in the other connection types...
        /// </summary>
        public bool SupportsStreaming
        {
            get { return mSupportsStreamMode; }
        }

        /// <summary>
        /// Set if we need to lock legacy devices into boot mode (default is no - we assume we can use them in "normal" mode)
        /// </summary>
        public bool LockLegacyBootDevices
        {
            get { return mLockInBoot; }
            set { mLockInBoot = value; }
        }

        /// <summary>
        /// Defaults to false - to say if we should drop connections and free the resource after we have found them...
        /// </summary>
        public bool KeepConnectionOpen
        {
            get { return mKeepConnectionOpen; }
            set { mKeepConnectionOpen = value; }
        }

        /// <summary>
        /// Get or set our USB protocol timeout (in ms)
        /// </summary>
        public uint UsbTimeout
        {
            get { return mUsbTimeout; }
            set { mUsbTimeout = value; }
        }

        /// <summary>
        /// Get or set our serial interface protocol timeout (in ms)
        /// </summary>
        public uint SerialTimeout
        {
            get { return mSerialTimeout; }
            set { mSerialTimeout = value; }
        }

        /// <summary>
        /// Get or set our ethernet interface protocol timeout (in ms)
        /// </summary>
        public uint LanTimeout
        {
            get { return mLanTimeout; }
            set { mLanTimeout = value; }
        }

        /// <summary>
        /// Should we enable UDP to discover all the associated fixtures etc on scan for devices?
        /// </summary>
        public bool UdpEnabled
        {
            get { return mUdpEnabled; }
            set { mUdpEnabled = value; }
        }

        /// <summary>
        /// Toggle the broadcast bit (default = normal broadcast)
        /// </summary>
        public bool UdpBroadcastEnabled
        {
            get { return mUdpBroadcastEnabled; }
            set { mUdpBroadcastEnabled = value; }
        }

        /// <summary>
        /// Find out if we've got a UDP packet being processed - this means wait as we're not done yet.
        /// </summary>
        public bool UdpPacketBeingProcessed
        {
            get { return mUdpPacketsBeingProcessed > 0; }
        }

        /// <summary>
        /// Indicate to an interface that an outstanding scan has just been completed, don't ask thrice!  Marks the scan progress as complete at same time...
        /// So don't call this 50 times and expect True!
        /// </summary>
        public bool ScanJustCompleted
        {
            get
            {
                // The getter clears mScanInProgress when it returns true, so a second read returns
                // false until another scan starts.
                if (mScanInProgress && mUsbScanner == null && mSerialScanner == null && mEthernetScanner == null && mUdpPacketsBeingProcessed < 1 && !mDeviceBeingProcessed && mFoundDevices.Count == 0)
                {
                    mScanInProgress = false;
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Get a string representation of theongoing scans (no worries if null!)
        /// </summary>
        public string ScanStatus
        {
            get
            {
                string Status = "";

                if (mUsbScanner != null)
                    Status += "USB";
                if (mSerialScanner != null)
                {
                    if (Status.Length > 0)
                        Status += "/";
                    Status += "SERIAL";
                }
                if (mEthernetScanner != null)
                {
                    if (Status.Length > 0)
                        Status += "/";
                    Status += "LAN";
                }
                if (mArrayControllerScanners.Count > 0)
                {
                    if (Status.Length > 0)
                        Status += "/";
                    Status += "ARRAY";
                }

                return Status;
            }
        }

        /// <summary>
        /// Get our array of found IP addresses (when we're done 'doing' it...)
        /// </summary>
        public Dictionary<string, bool> EthernetSearchResults
        {
            get
            {
                // The getter hands over the results and clears them; the next read returns null
                // until another ethernet scan completes.
                Dictionary<string, bool> MyDicts = mEthernetSearchResults;
                mEthernetSearchResults = null;
                return MyDicts;
            }
        }

        /// <summary>
        /// Get the list of 'bad' devices we tried to connect to over the scan
        /// </summary>
        public List<EnumeratedDeviceTarget> FailedDevicetargets
        {
            get
            {
                lock (mFailedTargetsLock)
                {
                    // A copy is returned so the caller can enumerate it while scans add new
                    // failures.
                    List<EnumeratedDeviceTarget> FailedDevices = new List<EnumeratedDeviceTarget>();

                    if (mFailedTargets != null)
                        foreach (EnumeratedDeviceTarget Failed in mFailedTargets)
                            FailedDevices.Add(Failed);

                    return FailedDevices;
                }
            }
        }

        /// <summary>
        /// Second level locking for Renmeza's more dangerous systems - needed when a single access point is used, such as zip fixtures, which 
        /// will have the same serial port path, yet different serial numbers over that same port.
        /// 
        /// To this end we create comms and serial number locks each time on or shortly after initial identify.
        /// This may be important to allow multi-threaded scanning that doesn't all collapse into an unworkable mess!
        /// </summary>
        internal class CommsLockParams
        {
            /// <summary>
            /// How we connected to the device
            /// </summary>
            public EnumeratedDeviceTarget.CommsType ConnectionType;

            /// <summary>
            /// What path we talked to it through, in terms of USB ID or IP Address or serial port
            /// </summary>
            public string ConnectionPath;

            /// <summary>
            /// What device serial number did it identify itself with
            /// </summary>
            public string SerialNumber;

            /// <summary>
            /// Basic constructior to store across/down
            /// </summary>
            /// <param name="ConnectionType">How we talked to it</param>
            /// <param name="ConnectionPath">What port etc we used</param>
            /// <param name="SerialNumber">What device identified itself.</param>
            public CommsLockParams(EnumeratedDeviceTarget.CommsType ConnectionType, string ConnectionPath, string SerialNumber)
            {
                this.ConnectionType = ConnectionType;
                this.ConnectionPath = ConnectionPath;
                this.SerialNumber = SerialNumber;
            }
        }

        internal class CommsLockFactory
        {
            private CommsLockFactory mInstance;
            private ConcurrentDictionary<CommsLockParams, object> mLocks;

            private CommsLockFactory()
            {
            }

            public CommsLockFactory GetInstance() 
            {
                // mInstance is an instance field, so each factory object holds its own cached
                // instance.
                if (mInstance == null)
                    mInstance = new CommsLockFactory();

                return mInstance;
            }
        }

        /// <summary>
        /// A special class which should be used for any and all communications with a device.
        /// 
        /// It stops identification for getting confused as threads fight over communications channels, or worse - pulling replies that don't match with commands.
        /// 
        /// Concurrency is horrid in this instance, and so if you don't use the in-built using() X block to call Dispose when you leave normally
        /// (unmanaged exes can bounce out using goto!) then you can leave the device in a permanent identity lock...
        /// </summary>
        public class LockDeviceCommunications : IDisposable
        {
            /// <summary>
            /// Combination of .NET little helpers to contain a generically applicable list of locks against any given device - a single reason we
            /// can't support multiple boots from a single app instance right now, this could be changed in the lock ID system if the need arises.
            /// </summary>
            private static ConcurrentDictionary<string, Object> mCommunicationLocks;

            /// <summary>
            /// Simple history log of lock requests so we can see what's going on
            /// </summary>
            private static List<string> mLockLog;

            /// <summary>
            /// Public read-only accessor so you can see what's been going on for debug (will grow VERY large)
            /// </summary>
            public static List<String> LockLog
            {
                get { return mLockLog; }
            }

            /// <summary>
            /// A simple log lock, good for debugging etc
            /// </summary>
            private static object mLogLock;

            /// <summary>
            /// The serial number of the device we will lock, if identity info is available - mandatory during first
            /// identify
            /// </summary>
            private string mSerialNumberInLock;

            /// <summary>
            /// A string which TL:DRs the lock request for the lock history.
            /// </summary>
            private string mDescriptor;

            /// <summary>
            /// Simple constructor called by our interface locks across CS channelSource bases (pityfully small number which constantly makes it a 'good' idea to have a channelSource base,
            /// but don't shoot the messenger!)
            /// 
            /// Locks a given serial number (or all general communications if null), stores the SN and Descriptor away for the Dispose function
            /// which will unlock the communications again.
            /// </summary>
            /// <param name="SerialNumber">Serial number for device being locked, or null for ANY device locked</param>
            /// <param name="Descriptor">A textual descriptor of the lock process</param>
            internal LockDeviceCommunications(string SerialNumber, string Descriptor)
            {
                mDescriptor = Descriptor;

                if (SerialNumber != null)
                {
                    // TryAdd leaves an existing entry alone, so every thread that locks the same
                    // serial number enters the same monitor object.
                    mCommunicationLocks.TryAdd(SerialNumber, new object());

                    Trace.TraceInformation("LocateDevices.LockDeviceCommunications: LOCK-BLOCK-NULL-" + Descriptor);
                    // The general lock is always taken before the per-serial lock, and Dispose
                    // releases them in reverse; keeping this order on every path is what stops two
                    // identifies from deadlocking each other.
                    Monitor.Enter(mCommunicationLocks[""]);
                    Trace.TraceInformation("LocateDevices.LockDeviceCommunications: LOCK-PASS-NULL-" + Descriptor);
                    lock (mLogLock)
                    {
                        mLockLog.Add(Descriptor + " : Lock(gen)");
                    }
                    Trace.TraceInformation("LocateDevices.LockDeviceCommunications: LOCK-BLOCK-" + SerialNumber + Descriptor);
                    // Monitor is re-entrant on one thread, so an identify that nests another
                    // identify for the same serial number on the same thread does not block
                    // itself.
                    Monitor.Enter(mCommunicationLocks[SerialNumber]);
                    Trace.TraceInformation("LocateDevices.LockDeviceCommunications: LOCK-PASS-" + SerialNumber + Descriptor);
                    lock (mLogLock)
                    {
                        mLockLog.Add(Descriptor + " : Lock(" + SerialNumber + ")");
                    }
                }
                else
                {
                    Trace.TraceInformation("LocateDevices.LockDeviceCommunications: LOCK-BLOCK-NULL-" + Descriptor);
                    // A null serial number takes only the general lock and keeps it until Dispose;
                    // the per-serial entries are then entered and left again right away.
                    Monitor.Enter(mCommunicationLocks[""]);
                    Trace.TraceInformation("LocateDevices.LockDeviceCommunications: LOCK-PASS-NULL-" + Descriptor);
                    lock (mLogLock)
                    {
                        mLockLog.Add(Descriptor + " : Lock(gen)");
                    }
                    // Each per-device monitor is briefly entered and released, so this constructor
                    // cannot return while another thread is still inside a per-device section.
                    foreach (KeyValuePair<string, Object> MyKVP in mCommunicationLocks)
                        if (MyKVP.Key != "")
                        {
                            Trace.TraceInformation("LocateDevices.LockDeviceCommunications: LOCK-BLOCK-KEY-" + MyKVP.Key);
                            Monitor.Enter(MyKVP.Value);
                            Trace.TraceInformation("LocateDevices.LockDeviceCommunications: LOCK-PASS-KEY-" + MyKVP.Key);
                            lock (mLogLock)
                            {
                                mLockLog.Add(Descriptor + " : Lock(" + MyKVP.Key + ")");
                            }
                            Trace.TraceInformation("LocateDevices.LockDeviceCommunications: LOCK-RELEASE-KEY-" + MyKVP.Key);
                            Monitor.Exit(MyKVP.Value);
                            lock (mLogLock)
                            {
                                mLockLog.Add(Descriptor + " : Release(" + MyKVP.Key + ")");
                            }
                        }
                }

                // Dispose reads this to decide which monitors to exit, so it must hold the same
                // value that chose the locks above.
                mSerialNumberInLock = SerialNumber;
            }
            /// <summary>
            /// Sets up the shared lock dictionary, the lock log and the general lock entry.
            /// </summary>
            internal static void Initialise()
            {
                // Runs from each LocateDevices constructor and replaces the static tables, so it
                // has to complete before any lock is taken on them.
                mCommunicationLocks = new ConcurrentDictionary<string, object>();
                mLockLog = new List<string>();
                mLogLock = new object();
                
                // The empty-string key is the general lock that every lock object enters; lookups
                // of "" would throw if this entry were missing.
                mCommunicationLocks.TryAdd("", new object());
            }
            /// <summary>
            /// Should unlock our new channelSource-base error free!
            /// </summary>
            public void Dispose()
            {
                if (mSerialNumberInLock != null)
                {
                    Trace.TraceInformation("LocateDevices.LockDeviceCommunications: LOCK-RELEASE-KEY-" + mSerialNumberInLock);
                    // Monitor.Exit must run on the thread that entered, so a lock object has to be
                    // disposed on the thread that created it, normally through a using block.
                    Monitor.Exit(mCommunicationLocks[mSerialNumberInLock]);
                    lock (mLogLock)
                    {
                        mLockLog.Add(mDescriptor + " : Release(" + mSerialNumberInLock + ")");
                    }
                    Trace.TraceInformation("LocateDevices.LockDeviceCommunications: LOCK-RELEASE-NULL");
                    Monitor.Exit(mCommunicationLocks[""]);
                    lock (mLogLock)
                    {
                        mLockLog.Add(mDescriptor + " : Release(gen)");
                    }
                }
                else
                {
                    Trace.TraceInformation("LocateDevices.LockDeviceCommunications: LOCK-RELEASE-NULL");
                    Monitor.Exit(mCommunicationLocks[""]);
                    lock (mLogLock)
                    {
                        mLockLog.Add(mDescriptor + " : Release(gen)");
                    }
                }
            }
        }

        /// <summary>
        /// What we know about a given IP address from previous scans
        /// </summary>
        private class IpAddressInfo
        {
            /// <summary>
            /// Does the address answer UDP discovery?
            /// </summary>
            internal UdpSupported SupportsUdp;

            private List<EnumeratedDeviceTarget.CommsType> mConnections;
            private object ConnectionsLock;

            /// <summary>
            /// Is a device currently known to be connected at this address?
            /// </summary>
            internal bool Connected;

            internal IpAddressInfo()
            {
                SupportsUdp = UdpSupported.Unknown;
                mConnections = new List<EnumeratedDeviceTarget.CommsType>();
                ConnectionsLock = new object();
                Connected = false;
            }

            /// <summary>
            /// The connection types found at this address
            /// </summary>
            internal List<EnumeratedDeviceTarget.CommsType> Connections
            {
                get
                {
                    lock (ConnectionsLock)
                    {
                        return mConnections;
                    }
                }
                set
                {
                    lock (ConnectionsLock)
                    {
                        mConnections = value;
                    }
                }
            }
        }

        /// <summary>
        /// A single keyed line of a UDP identify packet
        /// </summary>
        private struct UdpLine
        {
            public byte Key;
            public string Value;
        }

        /// <summary>
        /// The UDP client and end point passed through the async receive calls
        /// </summary>
        private struct UdpState
        {
            public IPEndPoint EP;
            public UdpClient UdpClient;
        }

        /// <summary>
        /// Whether an address is known to answer UDP discovery
        /// </summary>
        private enum UdpSupported
        {
            Unknown = 0,
            Yes = 1,
            No = 2,
        }

        /// <summary>
        /// A common initialise function to call in the constructors
        /// </summary>
        private void Initialise()
        {
            mAttachedDevices = new List<AttachedDevice>();
            mFailedTargets = new List<EnumeratedDeviceTarget>();

            mFoundDevices = new ConcurrentQueue<AttachedDevice>();
            mKnownIpAddresses = new ConcurrentDictionary<string, IpAddressInfo>();

            mScanProgress = ScanStautus.Stopped;
            mEthernetSearchResults = null;

            mKnownUsbPaths = new List<string>();
            mKnownSerialPorts = new List<string>();

            mLockedUsbDevices = new List<string>();
            mLockedSerialDevices = new List<string>();

            mUsbScanCounter = 0;
            mSerialScanCounter = 0;
            mEthernetScanCounter = 0;

            mUdpPacketsBeingProcessed = 0;

            // Default identify timeouts in ms: USB 500, serial 250, LAN 3000.
            mUsbTimeout = 500;
            mSerialTimeout = 250;
            mLanTimeout = 3000;

            mCurrentScanId = 0;

            mForceIdentification = false;
            mKeepConnectionOpen = false;
            mSupportsStreamMode = false;
            mUdpBroadcastWorking = false;
            mDeviceBeingProcessed = false;
            mScanInProgress = false;

            mAttachedDevicesLock = new object();
            mFailedTargetsLock = new object();
            mKnownUsbPathsLock = new object();
            mKnownSerialPortsLock = new object();
            mUdpIdentitfyLock = new object();
            mSerialLock = new object();
            mPingLock = new object();
            mStartScansLock = new object();
            mScanStatusUpdateLock = new object();

            mArrayControllerScanners = new ConcurrentDictionary<string, BackgroundWorker>();
            mArrayControllerScansErrors = new ConcurrentDictionary<string, string>();
            
            //Add this timeout so we allow the module responses to be polled for asynchronously, while allowing us to be a little more forgiving when widen scans do take place, etc.
            mUdpScanTimeout = 3000;

            //Now the system has been shored up, we can fire up the actually finding devices bits...              
            mCheckFoundDevicesTimer = new System.Timers.Timer(200);
            // The timer starts disabled; scans enable it and UpdateScanProgress turns it off.
            mCheckFoundDevicesTimer.Elapsed += CheckFoundDevices;
            LockDeviceCommunications.Initialise();
        }

        /// <summary>
        /// Enters 'streaming' mode - row-based stuff that we can log to CSV, FTP, or (in the future) database.
        /// If this is on when you call ConnectToDevice, then all the information headers etc get tweaked such that the device knows to stream that information to the end USB pipe.
        /// The appliaction is then expected to read the relevant amount of data as per the module stream settigns (sample rate, samples per segment) from the USB port to the buffer and reading out
        /// all the channels...
        /// </summary>
        public void EnableStreamingMode()
        {
            mSupportsStreamMode = true;
        }

        /// <summary>
        /// Opens and errors if required, for devices which need explict connections, our weasly ethernet modules for one!
        /// </summary>
        /// <param name="Device">Device to connect to, i.e. generic device pointer, just checks the update thread</param>
        /// <returns>True if its.. erm.. connected. False if something went wrong.</returns>
        public bool ConnectToDevice(AttachedDevice Device)
        {
            bool Success = true;

            if (!Device.ConnectionOpen)
            {
                Success = Device.OpenConnection();
            }
            else
            {
                Success = true;
            }

            return Success;
        }
 
        /// <summary>
        /// Temporary, for QTL1208, search a given set of ethernet addresses for devices.
        /// </summary>
        /// <param name="IpAddresses">IP Addresses to search for</param>
        /// <returns>A current scan Id for you to wait for when the scan is complete</returns>
        public int SearchForDeviceAtIpAddress(string[] IpAddresses)
        {
            int ScanId;

            lock (mStartScansLock)
            {
                //Stop existing scans, unless there are none, it's a no-op.
                StopScans(false);

                // The scan id goes up with each request and is returned so callers can match later
                // events to this search.
                mCurrentScanId++;

                Dictionary<string, IpAddressInfo> Addresses = new Dictionary<string, IpAddressInfo>();

                //First - make sure we have a ethernet connection...            
                foreach (string IP in IpAddresses)                
                {
                    // Addresses are trimmed, and a repeat after trimming makes Dictionary.Add
                    // throw ArgumentException.
                    Addresses.Add(IP.Trim(), new IpAddressInfo());             
                }

                // This starts only an ethernet scan, and mScanProgress is left unchanged.
                this.StartEthernetScan(Addresses);

                ScanId = mCurrentScanId;
            }

            return ScanId;
        }

        /// <summary>
        /// Open up a comms link to an array controller, get it's sub modules and identify them
        /// </summary>
        /// <param name="ArrayController"></param>
        /// <param name="UserSet"></param>
        /// <param name="Error"></param>
        /// <returns></returns>
        public bool SearchForControllerSubDevices(AttachedDevice ArrayController, bool UserSet, out string Error)
        {
            lock (mStartScansLock)
            {
                bool Success = true;
                Error = null;

                mCurrentScanId++;

                //First check we're not scanning it right now...
                if (mArrayControllerScanners.ContainsKey(ArrayController.IdentityInfo.SerialNumber))
                {
                    Error = "Controller already being scanned, aborting";
                    Trace.TraceInformation("LocateDevices.SearchForControllerSubDevices - Controller already being scanned, aborting");
                    return false;
                }
                else
                {
                    BackgroundWorker Worker = new BackgroundWorker();
                    Worker.WorkerSupportsCancellation = true;
                    Worker.DoWork += ScanForSubDevices;
                    Worker.RunWorkerCompleted += delegate(object sender, RunWorkerCompletedEventArgs complete)
                    {
                        Trace.TraceInformation("SearchForControllerSubDevices - Completed Array scan");

                        BackgroundWorker ReturnedWorker;
                        
                        // Removal happens in the completed handler so ScanStatus and completion
                        // checks see the controller scan until its worker has finished.
                        if (!mArrayControllerScanners.TryRemove(ArrayController.IdentityInfo.SerialNumber, out ReturnedWorker))
                        {
                            Trace.TraceInformation("LocateDevices.SearchForControllerSubDevices - Failed to remove worker from dictionary, may block a clean shutdown");
                        }

                        AttachedDevice Controller = DeviceWithIdentity(ArrayController.IdentityInfo);

                        if (Controller != null)
                            OnControllerScanComplete(Controller, EventArgs.Empty);
                    };

                    // The worker is registered before it starts so UpdateScanProgress and
                    // StopScans already count it.
                    mArrayControllerScanners.TryAdd(ArrayController.IdentityInfo.SerialNumber, Worker);

                    try
                    {
                        if (!Worker.IsBusy)
                        {
                            string RemovedError;

                            //Begin by pushing an entry in here to replace any previous values so we know we're checking in now...
                            if (mArrayControllerScansErrors.ContainsKey(ArrayController.IdentityInfo.PrimarySerialNumber))
                            {
                                mArrayControllerScansErrors.TryRemove(ArrayController.IdentityInfo.PrimarySerialNumber, out RemovedError);
                            }
                            
                            object[] Args = new object[2];
                            Args[0] = mCurrentScanId;
                            Args[1] = ArrayController;

                            // The timer must run because ScanForSubDevices waits until the timer
                            // thread has merged each child.
                            mCheckFoundDevicesTimer.Enabled = true;
                            Worker.RunWorkerAsync((object)Args);
                            Trace.TraceInformation("SearchForControllerSubDevices - Started Array scan");
                        }
                        else
                        {
                            Error = "Scan system is busy, aborted scan";
                            Trace.TraceInformation("SearchForControllerSubDevices - ERROR: Scan system busy, aborted scan");
                        }
                    }
                    catch (Exception e)
                    {
                        Error = "Unable to search for Modules connected via " + ArrayController.IdentityInfo.PrimarySerialNumber + ":\n\t" + e.Message;
                        Trace.TraceInformation("SearchForControllerSubDevices - Exception: " + e.Message);

                        Success = false;
                    }

                    return Success;
                }
            }
        }

        /// <summary>
        /// Get any error string for a given controller scan.  Will be null if no errors exist, so don't call this
        /// until you have established the scan is actually complete...
        /// </summary>
        /// <param name="ArrayController">Controller to look for sub modules on..</param>
        /// <returns>Error string if an issue occured, null otherwise.</returns>
        public string ErrorForControllerScan(AttachedDevice ArrayController)
        {
            if (mArrayControllerScansErrors.ContainsKey(ArrayController.IdentityInfo.PrimarySerialNumber))
                return mArrayControllerScansErrors[ArrayController.IdentityInfo.PrimarySerialNumber];
            else
                return null;
        }

        /// <summary>
        /// Gives us a snapshot of where we are up to with the overall scan processes
        /// </summary>
        /// <returns>Enum for where the scan process is up to</returns>
        public ScanStautus GetStatusOfScan()
        {
            return mScanProgress;
        }

        /// <summary>
        /// A fairly ballsy call open - this (tries?) to kill the whole thing dead, from the idea of no matter what's running up the food chain, we'll go ahead and die when asked
        /// nicely enough
        /// </summary>
        public void Close()
        {
            // Workers are stopped first so they cannot queue devices while connections are being
            // closed.
            StopScans(true);

            lock (mAttachedDevicesLock)
            {
                if (mAttachedDevices != null)
                {
                    foreach (AttachedDevice DeviceToClose in mAttachedDevices)
                        try
                        {
                            DeviceToClose.CloseConnection();
                        }
                        catch { }
                }
            }

            if (mFoundDevices != null && mFoundDevices.Count > 0)
            {
                AttachedDevice Device;

                //Pops in a loop out of the Device attached thing, but never pops anything on - assume it's safe as we have killed everything at this stage,
                //even if other stuff out there didn't have a chance to kill it's own comms down first..                
                while (mFoundDevices.TryDequeue(out Device))
                {
                    try
                    {
                        Device.CloseConnection();
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Basic scan function for identifying connected, and relevant, Renmeza devices.
        /// Wrapper around the more highly defined function which scans all connection types
        /// </summary>
        /// <returns>True if all scans were started</returns>
        public bool ScanForDevices()
        {
            List<string> ErrorMessages;
            return ScanForDevices(out ErrorMessages, null);
        }

        /// <summary>
        /// Function to stimulate the threads which identify devices via all available methods, USB, Serial, ethernet (with UDP)
        /// </summary>
        /// <param name="ErrorMessages">Any errors seen while starting the scans</param>
        /// <param name="ConnectionsToSearch">Connection types to scan, or null for all</param>
        public bool ScanForDevices(out List<string> ErrorMessages, List<EnumeratedDeviceTarget.CommsType> ConnectionsToSearch)
        {
            lock (mStartScansLock)
            {
                lock (mFailedTargetsLock)
                {
                    mFailedTargets.Clear();
                }

                ErrorMessages = new List<string>();

                // Fixture entries are dropped on every scan request, even one that is then
                // rejected as already running.
                mAttachedDevices.RemoveAll(item => item.IsFixture);				

                Trace.TraceInformation("LocateDevices.ScanForDevices: Starting device scan");

                // Only one full scan may run at a time; a scan that finishes sets the status back
                // to Stopped.
                if (mScanProgress != ScanStautus.Stopped)
                {
                    ErrorMessages.Add("Scan already running, new scan request rejected");
                    Trace.TraceInformation("Scan already running, new scan request rejected");
                    return false;
                }

                // Starting blocks UpdateScanProgress from declaring completion until the workers
                // below have been launched.
                mScanProgress = ScanStautus.Starting;

                //Kick off the watcher to see how far we are up to
                mCheckFoundDevicesTimer.Enabled = true;

                ///Stop any existing scans, then crack on with a fresh scan so any 
                ///weird old timing stop us from finding the right stuff.
                StopScans(false);

                Trace.TraceInformation("LocateDevices.ScanForDevices: Starting USB device scan");

                //Fire the USB search thread off
                if ((mConnectionPreferenceOrder == null || mConnectionPreferenceOrder.Contains(EnumeratedDeviceTarget.CommsType.Usb))
                    && (ConnectionsToSearch == null || ConnectionsToSearch.Contains(EnumeratedDeviceTarget.CommsType.Usb)))
                    try
                    {
                        StartUsbScan();
                    }
                    catch (Exception e)
                    {
                        ErrorMessages.Add("Unable to search for Modules connected over USB:\n\t" + e.Message);
                    }

                Trace.TraceInformation("LocateDevices.ScanForDevices: Starting LAN device scan");

                //Fire the ethernet search thread off
                if ((mConnectionPreferenceOrder == null || mConnectionPreferenceOrder.Contains(EnumeratedDeviceTarget.CommsType.Rest))
                    && (ConnectionsToSearch == null || ConnectionsToSearch.Contains(EnumeratedDeviceTarget.CommsType.Rest))
                    || (mConnectionPreferenceOrder == null || mConnectionPreferenceOrder.Contains(EnumeratedDeviceTarget.CommsType.Tcp))
                    && (ConnectionsToSearch == null || ConnectionsToSearch.Contains(EnumeratedDeviceTarget.CommsType.Tcp))
                    || (mConnectionPreferenceOrder == null || mConnectionPreferenceOrder.Contains(EnumeratedDeviceTarget.CommsType.Telnet))
                    && (ConnectionsToSearch == null || ConnectionsToSearch.Contains(EnumeratedDeviceTarget.CommsType.Telnet)))
                    
                    try
                    {
                        // The known-address table is copied so the worker iterates a snapshot
                        // while discovery adds entries to the live one.
                        StartEthernetScan(mKnownIpAddresses.ToDictionary(kvp => kvp.Key, kvp => kvp.Value));                            
                    }
                    catch (Exception e)
                    {
                        ErrorMessages.Add("Unable to scan for Modules connected over LAN/Ethernet:\n\t" + e.Message);
                    }

                Trace.TraceInformation("LocateDevices.ScanForDevices: Starting USART device scan");

                //Fire serial port(s) search thread - so these can open, close and dump all over very quickly...
                if ((mConnectionPreferenceOrder == null || mConnectionPreferenceOrder.Contains(EnumeratedDeviceTarget.CommsType.Serial))
                    && (ConnectionsToSearch == null || ConnectionsToSearch.Contains(EnumeratedDeviceTarget.CommsType.Serial)))
                    try
                    {
                        StartSerialScan();
                    }
                    catch (Exception e)
                    {
                        ErrorMessages.Add("Unable to scan for Modules connected over Serial:\n\t" + e.Message);
                    }

                //Give us a chance to come alon before we return..
                Thread.Sleep(100);

                // Completion can be declared only from Running; a worker that already finished is
                // picked up on the next timer tick.
                mScanProgress = ScanStautus.Running;
                Debug.Print("LOCK TEST SCAN " + ErrorMessages.Count + ":{0}", ((mUsbScanner != null) ? "RUNNING" : "HALTED"));

                // True only when no scan type failed to start.
                if (ErrorMessages.Count == 0)
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// Scan for USB devices on the network, wrap in a BackgroundWorker to protect the UI thread
        /// </summary>
        /// <param name="sender">BackgroundWorker calling us</param>
        /// <param name="e">Parameters sent (see code, but is our background worker) </param>
        public void ScanForUsbDevices(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker Worker = null;
            if (sender != null)
                Worker = sender as BackgroundWorker;
            // The counter goes up on every pass, so a USB target stamped in an earlier pass is
            // treated as stale.
            mUsbScanCounter++;

            //Build a list of the detected devices on the bus, we can then try and match them with some new ones we find        
            List<EnumeratedDeviceTarget> NewDevices = new List<EnumeratedDeviceTarget>();

            if (e != null)
                e.Result = e.Argument;

            // The out argument replaces the locked-path list for each scan, so LockedUsbDevices
            // reflects the most recent scan only.
            Dictionary<string, string> Paths = WinUsbInterface.FindAttachedDevicesAndPaths(out mLockedUsbDevices);

            Trace.TraceInformation("LocateDevices.ScanForUsbDevices: Present=" + Paths.Count + ",Locked=" + mLockedUsbDevices.Count);

            if ((Worker != null) && (Worker.CancellationPending == true))
            {
                return;
            }
            lock (mKnownUsbPathsLock)
            {
                //First see if any existing entries have dropped, no hot-swapping with threads!
                for (int i = mKnownUsbPaths.Count - 1; i >= 0; i--) //Run backwards to avoid collection corruption
                {
                    string Path = mKnownUsbPaths[i];

                    // A path that is locked by another process is still present, so it is not
                    // treated as removed.
                    if ((!Paths.ContainsKey(Path)) && (!mLockedUsbDevices.Contains(Path)))
                    {
                        DeviceConnectionLost(EnumeratedDeviceTarget.CommsType.Usb, Path);
                    }
                }
            }

            //Second, try and identify anything which isn't already listed
            if ((Worker != null) && (Worker.CancellationPending == true))
            {
                return;
            }
            // Every present path is probed in parallel, including ones already known; duplicates
            // are merged later in DeviceDiscovered.
            Parallel.ForEach(Paths, Path =>
            {
                EnumeratedDeviceTarget Target = LocateUsbTargets(Path);
                if (Target != null)
                {
                    if ((Worker != null) && (Worker.CancellationPending == true))
                    {
                        return;
                    }

                    AttachedDevice NewDevice = new AttachedDevice(getOpenParameters());
                    NewDevice.DeviceTarget = Target;
                    NewDevice.ConnectionSignature.UsbPort = Path.Value;
                    NewDevice.UsbConnectionType = Usb_ConnectionType.DirectWinUsb;
                    NewDevice.UsbTimeout = mUsbTimeout;
                    NewDevice.SerialTimeout = mSerialTimeout;
                    NewDevice.LanTimeout = mLanTimeout;
                    NewDevice.IdentityInfo = new DeviceIdentity();
                    // The serial number read here is the lock key for the identify that follows,
                    // so per-device locking depends on it.
                    NewDevice.IdentityInfo.SerialNumber = WinUsbInterface.FindAttachedDevicesInformation(Path.Key, UsbTimeout);

                    if (mSupportsStreamMode)
                    {
                        NewDevice.EnableStreamingMode();
                    }

                    if (mIdentifyUsbOnLocation)
                    {
                        try
                        {
                            if (IdentifyUSBDevice(NewDevice, true))
                            {
                                Trace.TraceInformation("LocateDevices.ScanForUsbDevices: Identified USB device:");
                                if(NewDevice.IdentityInfo != null && NewDevice.IdentityInfo.ProductNumber != null)
                                {
                                    Trace.TraceInformation("LocateDevices.ScanForUsbDevices: Identity=" + NewDevice.IdentityInfo.ProductNumber);
                                }
                                    NewDevice.AddFormOfCommunication(Target);
                                if ((Worker != null) && (Worker.CancellationPending == true))
                                {
                                    return;
                                }
                                // The device is only queued here; the timer thread merges it into
                                // the attached list, and the finally below closes this connection
                                // first.
                                mFoundDevices.Enqueue(NewDevice);
                                lock (mKnownUsbPathsLock)
                                {
                                    if (!mKnownUsbPaths.Contains(Target.UsbPath))
                                        mKnownUsbPaths.Add(Target.UsbPath);
                                }
                            }
                            else
                            {
                                Trace.TraceInformation("LocateDevices.ScanForUsbDevices: Failed to Identified a USB device");
                                //If it's not a renmeza device, add it to the failed targets
                                lock (mFailedTargetsLock)
                                {
                                    mFailedTargets.Add(Target);
                                }
                            }
                        }
                        finally
                        {
                            // The probe connection is always closed so the timer thread can open
                            // the device again.
                            NewDevice.CloseConnection();
                        }

                    }
                    else
                    {
                        NewDevice.AddFormOfCommunication(Target);
                        mFoundDevices.Enqueue(NewDevice);
                    }

                    
                }
            }
            );
        }

        /// <summary>
        /// Scan for serial based devices continually from a worker
        /// </summary>
        /// <param name="sender">BackgroundWorker calling us</param>
        /// <param name="e">Parameters sent (see code, but is our background worker)</param>
        public void ScanForSerialDevices(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker Worker = null;
            if (sender != null)
                Worker = sender as BackgroundWorker;
            mSerialScanCounter++;

            //Build a list of the detected COM ports on the bus, we can then try and match them with some new ones we find        
            List<EnumeratedDeviceTarget> NewDevices = new List<EnumeratedDeviceTarget>();
            object DevicesLocker = new object();

            // e must not be null here, unlike in the USB scan.
            e.Result = e.Argument;

            List<string> ComPorts = SerialPort.GetPortNames().ToList();

            if ((Worker != null) && (Worker.CancellationPending == true))
            {
                return;
            }
            lock (mKnownSerialPortsLock)
            {
                //First see if any existing entries have dropped, no hot-swapping with threads!
                for (int i = mKnownSerialPorts.Count - 1; i >= 0; i--) //Run backwards to avoid collection corruption
                {
                    string Path = mKnownSerialPorts[i];

                    // Ports the OS no longer lists are dropped before any port is probed.
                    if (!ComPorts.Contains(Path))
                    {
                        DeviceConnectionLost(EnumeratedDeviceTarget.CommsType.Serial, Path);
                    }
                }
            }

            if ((Worker != null) && (Worker.CancellationPending == true))
            {
                return;
            }
            try
            {
                Parallel.ForEach(ComPorts, ComPort =>
                {
                    Trace.TraceInformation("LocateDevices.ScanForSerialDevices: Scan Port:" + ComPort);

                    //We have no temporary identity at this stage, pass in a blank!
                    EnumeratedDeviceTarget Target = LocateSerialTargets(ComPort);

                    // A port that no longer answers the version probe is removed even if the OS
                    // still lists it.
                    if (Target == null)
                    {
                        //There is no RENMEZA at this port - Remove it if it was present before (to fix when the device goes missing.)
                        if (mKnownSerialPorts.Contains(ComPort))
                            DeviceConnectionLost(EnumeratedDeviceTarget.CommsType.Serial, ComPort);
                    }
                    else
                    {
                        if ((Worker != null) && (Worker.CancellationPending == true))
                        {
                            return;
                        }
                        AttachedDevice NewDevice = new AttachedDevice(getOpenParameters());
                        NewDevice.DeviceTarget = Target;
                        NewDevice.ConnectionSignature.SerialPort = ComPort;
                        NewDevice.UsbTimeout = mUsbTimeout;
                        NewDevice.SerialTimeout = mSerialTimeout;
                        NewDevice.LanTimeout = mLanTimeout;
                        try
                        {
                            if (IdentifyTerminalDevice(NewDevice, true))
                            {
                                Trace.TraceInformation("LocateDevices.ScanForSerialDevices: Device Found:" + NewDevice.IdentityInfo.SerialNumber);
                                NewDevice.AddFormOfCommunication(Target);
                                if ((Worker != null) && (Worker.CancellationPending == true))
                                {
                                    return;
                                }
                                mFoundDevices.Enqueue(NewDevice);
                                lock (mKnownSerialPortsLock)
                                {
                                    if (!mKnownSerialPorts.Contains(Target.SerialPort))
                                        mKnownSerialPorts.Add(Target.SerialPort);
                                }
                            }
                            else
                            {
                                lock (mFailedTargetsLock)
                                {
                                    mFailedTargets.Add(Target);
                                }
                            }
                        }
                        finally
                        {
                            NewDevice.CloseConnection();
                        }
                    }
                }
                );
            }
            catch (Exception ex)
            {
                Trace.TraceInformation("LocateDevices.ScanForSerialDevices: Exception:" + ex.Message);
            }
        }


        /// <summary>
        /// Scan site ethernet connections for Torridon devices, wrap in a BackgroundWorker to protect the UI thread
        /// </summary>
        /// <param name="sender">(ignored) parameter from BackgroundWorker</param>
        /// <param name="e">Parameters sent (see code, but is our background worker) </param>
        private void ScanForEthernetDevices(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker Worker = null;
            if (sender != null)
                Worker = sender as BackgroundWorker;

            try
            {
                object[] args = (object[])e.Argument;
                e.Result = args[0];

                Dictionary<string, IpAddressInfo> AddressesToScan = (Dictionary<string, IpAddressInfo>)args[1];

                object sync = new object();

                // Counts ethernet scans and is the stamp that marks connections seen in this scan.
                mEthernetScanCounter++;

                //First - close any previous broadcasts, so even if thigns go badly wrong, we do what we can.
                if (mUdp.UdpClient != null)
                {
                    mUdp.UdpClient.Close();
                    mUdp.UdpClient = null;
                }

                //Add out queued addresses
                lock (sync)
                {
                    // Only new addresses are added; an existing record is kept so its cached UDP
                    // support and connection types survive.
                    foreach(KeyValuePair<string,IpAddressInfo> MyScan in AddressesToScan)
                    {
                        if (!mKnownIpAddresses.ContainsKey(MyScan.Key))
                        {
                            mKnownIpAddresses.TryAdd(MyScan.Key, MyScan.Value);
                        }
                    }
                }
                

                //Watchmojo.com performance lead, lets shoehorn our broadcast top of the pile, as we want the stragglers..
                BroadcastUdpDiscoveryMessage();

                if ((Worker != null) && (Worker.CancellationPending == true))
                {
                    return;
                }

                //First see if any existing entries have dropped, no hot-swapping with threads!
                ConcurrentQueue<AttachedDevice> EthernetConnectionsLost = new ConcurrentQueue<AttachedDevice>();


                EnumeratedDeviceTarget.CommsType[] EthernetConnections = new EnumeratedDeviceTarget.CommsType[3] { EnumeratedDeviceTarget.CommsType.Tcp, EnumeratedDeviceTarget.CommsType.Rest, EnumeratedDeviceTarget.CommsType.Telnet };

                //Hey - what a bottleneck!  We're time boxing the UDP thread for this ethernet search though, so as to speed up responsiveness
                {
                    lock (sync)
                    {
                        Parallel.ForEach(AddressesToScan, Entry =>
                        {
                            // Addresses already marked connected are only rechecked against the
                            // known device; a new identify runs only for addresses not yet
                            // connected.
                            if (Entry.Value.Connected)
                            {
                                AttachedDevice CurrentDevice = DeviceWithIpAddress(Entry.Key);

                                // No device owns this address any more, so the flag is cleared and
                                // a later scan can find it again.
                                if (CurrentDevice == null)
                                {
                                    //Already removed this guy..
                                    Entry.Value.Connected = false;
                                    return;
                                }

                                if ((Worker != null) && (Worker.CancellationPending == true))
                                {
                                    return;
                                }

                                foreach (EnumeratedDeviceTarget.CommsType EtherType in EthernetConnections)
                                {
                                    if (CurrentDevice.AvailableConnectionTypes.ContainsKey(EtherType))
                                    {
                                        EnumeratedDeviceTarget MyTarget = CurrentDevice.AvailableConnectionTypes[EtherType];
                                        bool OverallConnected = Entry.Value.Connected;

                                        //We've still got something listed...  record that fact!
                                        if (MyTarget.LastScanDetected < mEthernetScanCounter)
                                        {
                                            //Drop that connection...  the device might mean we need to (fixture pipe down, zip fixture un-plugged, 
                                            if (!CurrentDevice.ConnectionExists(MyTarget))
                                            {
                                                EthernetConnectionsLost.Enqueue(CurrentDevice);
                                                return;
                                            }
                                            else
                                            {
                                                //Safety in threaded case, push the last scan number on but don''t risk updating the connections under the covers, 
                                                //we'll find these later when the scan is checked...
                                                foreach (EnumeratedDeviceTarget.CommsType EtherPort in CurrentDevice.AvailableConnectionTypes.Keys)
                                                {
                                                    if (EtherPort == EnumeratedDeviceTarget.CommsType.Tcp
                                                     || EtherPort == EnumeratedDeviceTarget.CommsType.Rest
                                                     || EtherPort == EnumeratedDeviceTarget.CommsType.Telnet)
                                                        CurrentDevice.AvailableConnectionTypes[EtherPort].LastScanDetected = mEthernetScanCounter;
                                                }

                                                OverallConnected = true;
                                                // The address was not marked connected before, so
                                                // the device is queued again and merged as a
                                                // reconnection.
                                                if (!mKnownIpAddresses[Entry.Key].Connected)
                                                {
                                                    CurrentDevice.ConnectionSignature.IpAddress = MyTarget.EthernetPath;
                                                    mFoundDevices.Enqueue(CurrentDevice);
                                                }
                                            }
                                        }

                                        //Update the info last...
                                        mKnownIpAddresses[Entry.Key].Connected = OverallConnected;
                                    }
                                    //Or bail early if we've been canceled, this allows us to still kill ethernet scans when the whole world is spinning..
                                    if ((Worker != null) && (Worker.CancellationPending == true))
                                    {
                                        return;
                                    }
                                }
                                return;
                            }

                            //If it's a fixture, don't check because the UDP ping will be able to establish it - don't want to ping everything on the network.
                            if (Entry.Value.SupportsUdp == UdpSupported.Yes && mUdpBroadcastWorking)
                                return;

                            if ((Worker != null) && (Worker.CancellationPending == true))
                            {
                                return;
                            }
                            AttachedDevice NewDevice = LocateEthernetDevice(Entry.Key, Entry.Value);

                            if (NewDevice != null)
                            {
                                if ((Worker != null) && (Worker.CancellationPending == true))
                                {
                                    return;
                                }
                                Entry.Value.Connected = true;

                                mFoundDevices.Enqueue(NewDevice);
                            }
                        }
                        );
                    }

                    if ((Worker != null) && (Worker.CancellationPending == true))
                    {
                        return;
                    }
                    //Now remove the stale entries...
                    AttachedDevice Device;
                    while (EthernetConnectionsLost.TryDequeue(out Device))
                    {

                        // The keys are copied to an array because DeviceConnectionLost removes
                        // entries from the same dictionary during the loop.
                        foreach (EnumeratedDeviceTarget.CommsType EtherPort in Device.AvailableConnectionTypes.Keys.ToArray())
                        {
                            if (EtherPort == EnumeratedDeviceTarget.CommsType.Tcp
                             || EtherPort == EnumeratedDeviceTarget.CommsType.Rest
                             || EtherPort == EnumeratedDeviceTarget.CommsType.Telnet)
                            {
                                if (Device.AvailableConnectionTypes.ContainsKey(EtherPort))
                                    DeviceConnectionLost(Device.AvailableConnectionTypes[EtherPort]);
                            }
                        }
                    }
                }


                //Well lets just sit here until the scan has been over for a bit, allowing us to hang on last ditch disucovers before we return!
                do
                {
                    // The worker stays alive until mUdpScanTimeout (3000 ms) after the scan
                    // started, polling every 250 ms, because UDP replies are accepted only while
                    // mEthernetScanner is non-null.
                    if ((DateTime.Now - mUdpScanStartTime).TotalMilliseconds > mUdpScanTimeout)
                        break;

                    Thread.Sleep(250);
                }
                while ((Worker == null) || ((Worker != null) && (Worker.CancellationPending == false)));

            }
            catch (Exception ex)
            {
                Trace.TraceInformation("Crash during ScanForEthernetDevices:" + ex.Message);
            }
        }


        /// <summary>
        /// Call to force an ethernet 'cleanup', this is needed to deal with the problem that ethernet modules may be unplugged during searches, so
        /// we use this function to prosecute enumeration
        /// </summary>
        /// <param name="AddressesToScan">Addresses to check</param>
        private void ScanForEthernetDevices_Sync(Dictionary<string, IpAddressInfo> AddressesToScan)
        {
            try
            {
                object sync = new object();

                //Add out queued addresses
                lock (sync)
                {
                    foreach (KeyValuePair<string, IpAddressInfo> MyScan in AddressesToScan)
                    {
                        if (!mKnownIpAddresses.ContainsKey(MyScan.Key))
                        {
                            mKnownIpAddresses.TryAdd(MyScan.Key, MyScan.Value);
                        }
                    }
                }


                //Watchmojo.com performance lead, lets shoehorn our broadcast top of the pile, as we want the stragglers..
                BroadcastUdpDiscoveryMessage();

                //First see if any existing entries have dropped, no hot-swapping with threads!
                ConcurrentQueue<AttachedDevice> EthernetConnectionsLost = new ConcurrentQueue<AttachedDevice>();


                EnumeratedDeviceTarget.CommsType[] EthernetConnections = new EnumeratedDeviceTarget.CommsType[3] { EnumeratedDeviceTarget.CommsType.Tcp, EnumeratedDeviceTarget.CommsType.Rest, EnumeratedDeviceTarget.CommsType.Telnet };

                {
                    lock (sync)
                    {
                        Parallel.ForEach(AddressesToScan, Entry =>
                        {
                            if (Entry.Value.Connected)
                            {
                                AttachedDevice CurrentDevice = DeviceWithIpAddress(Entry.Key);

                                if (CurrentDevice == null)
                                {
                                    //Already removed this guy..
                                    Entry.Value.Connected = false;
                                    return;
                                }

                                foreach (EnumeratedDeviceTarget.CommsType EtherType in EthernetConnections)
                                {
                                    if (CurrentDevice.AvailableConnectionTypes.ContainsKey(EtherType))
                                    {
                                        EnumeratedDeviceTarget MyTarget = CurrentDevice.AvailableConnectionTypes[EtherType];
                                        bool OverallConnected = Entry.Value.Connected;

                                        //We've still got something listed...  record that fact!
                                        if (MyTarget.LastScanDetected < mEthernetScanCounter)
                                        {
                                            //Drop that connection...  the device might mean we need to (fixture pipe down, zip fixture un-plugged, 
                                            if (!CurrentDevice.ConnectionExists(MyTarget))
                                            {
                                                EthernetConnectionsLost.Enqueue(CurrentDevice);
                                                return;
                                            }
                                            else
                                            {
                                                //Safety in threaded case, push the last scan number on but don''t risk updating the connections under the covers, 
                                                //we'll find these later when the scan is checked...
                                                foreach (EnumeratedDeviceTarget.CommsType EtherPort in CurrentDevice.AvailableConnectionTypes.Keys)
                                                {
                                                    if (EtherPort == EnumeratedDeviceTarget.CommsType.Tcp
                                                     || EtherPort == EnumeratedDeviceTarget.CommsType.Rest
                                                     || EtherPort == EnumeratedDeviceTarget.CommsType.Telnet)
                                                        CurrentDevice.AvailableConnectionTypes[EtherPort].LastScanDetected = mEthernetScanCounter;
                                                }

                                                OverallConnected = true;
                                                if (!mKnownIpAddresses[Entry.Key].Connected)
                                                {
                                                    CurrentDevice.ConnectionSignature.IpAddress = MyTarget.EthernetPath;
                                                    mFoundDevices.Enqueue(CurrentDevice);
                                                }
                                            }
                                        }

                                        //Update the info last...
                                        mKnownIpAddresses[Entry.Key].Connected = OverallConnected;
                                    }
                                }
                                return;
                            }

                            //If it's a fixture, don't check because the UDP ping will be able to establish it - don't want to ping everything on the network.
                            if (Entry.Value.SupportsUdp == UdpSupported.Yes && mUdpBroadcastWorking)
                                return;

                            AttachedDevice NewDevice = LocateEthernetDevice(Entry.Key, Entry.Value);

                            if (NewDevice != null)
                            {
                                Entry.Value.Connected = true;

                                mFoundDevices.Enqueue(NewDevice);
                            }
                        }
                        );
                    }

                    //Now remove the stale entries...
                    AttachedDevice Device;
                    while (EthernetConnectionsLost.TryDequeue(out Device))
                    {

                        foreach (EnumeratedDeviceTarget.CommsType EtherPort in Device.AvailableConnectionTypes.Keys.ToArray())
                        {
                            if (EtherPort == EnumeratedDeviceTarget.CommsType.Tcp
                             || EtherPort == EnumeratedDeviceTarget.CommsType.Rest
                             || EtherPort == EnumeratedDeviceTarget.CommsType.Telnet)
                            {
                                if (Device.AvailableConnectionTypes.ContainsKey(EtherPort))
                                    DeviceConnectionLost(Device.AvailableConnectionTypes[EtherPort]);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.TraceInformation("Crash during ScanForEthernetDevices:" + ex.Message);
            }
        }


        /// <summary>
        /// Given an existing found controller, and a connection targets, instantiate a device we can play with from
        /// the knowledge we have about the controller.
        /// </summary>
        /// <param name="Target">Targets we should instantiate</param>
        /// <param name="ArrayController">Controller we should instantiate with for the device</param>
        /// <returns>A controller device, populated ready for identification</returns>
        public AttachedDevice createControllerDeviceFromDeviceTarget(EnumeratedDeviceTarget Target, AttachedDevice ArrayController)
        {
            AttachedDevice NewDevice = new AttachedDevice()
            {
                DeviceTarget = Target,
                ConnectionSignature =
                {
                    ArrayPort = Target.Address,
                    ControllerIdentity = ArrayController.ConnectionSignature
                }                
            };

            NewDevice.AddFormOfCommunication(Target);
            NewDevice.ParentDevice = ArrayController;
            return NewDevice;
        }


        /// <summary>
        /// Scan for sub devices on a given controller
        /// This should create a series of attacheddevice entries which we will identify as normal and push of the main queue
        /// </summary>
        public void ScanForSubDevices(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker Worker = null;
            if (sender != null)
                Worker = sender as BackgroundWorker;

            object[] args = (object[])e.Argument;
            e.Result = args[0];

            AttachedDevice Controller = (AttachedDevice)args[1];

            // Only a device whose identify marked it as a controller gets a sub-device scan.
            if (!Controller.IsController)
            {
                //What a strange thing to have arrive
                return;
            }

            //We look for any horde of new devices to add...
            List<AttachedDevice> NewDevices = new List<AttachedDevice>();
            
            // Children from an earlier scan of this controller are removed first, so slots that
            // are empty now do not linger.
            AttachedDevice[] ChildrenToRemove = FindChildren(Controller);
            for (int i = ChildrenToRemove.Length - 1; i >= 0; i--)
            {
                // Array children are removed by slot address and controller serial.
                DeviceConnectionLost(EnumeratedDeviceTarget.CommsType.ArrayController, ChildrenToRemove[i].DeviceTarget.Address, Controller.IdentityInfo.PrimarySerialNumber);
            }

            if ((Worker != null) && (Worker.CancellationPending == true))
            {
                return;
            }
            foreach (EnumeratedDeviceTarget NewTarget in LocateArraySubTargets(Controller, true))
            {
                if ((Worker != null) && (Worker.CancellationPending == true))
                {
                    return;
                }

                AttachedDevice NewDevice = new AttachedDevice();

                NewDevice.DeviceTarget = NewTarget;
                NewDevice.ConnectionSignature.ArrayPort = NewTarget.Address;
                NewDevice.ConnectionSignature.ControllerIdentity = Controller.ConnectionSignature;

                //Push the connection path onto the stack...                
                NewDevice.AddFormOfCommunication(NewTarget);
                NewDevice.ParentDevice = Controller;

                if (mSupportsStreamMode)
                {
                    NewDevice.EnableStreamingMode();
                }

                try
                {
                    if (IdentifyTerminalDevice(NewDevice, true))
                    {
                        NewDevices.Add(NewDevice);
                    }
                    else
                    {
                        lock (mFailedTargetsLock)
                        {
                            mFailedTargets.Add(NewTarget);
                        }
                    }
                }
                catch
                {
                }
            }

            // Every child connection is closed before the controller's, because the children reach
            // the device through it.
            foreach (AttachedDevice Device in NewDevices)
            {
                Device.CloseConnection();
            }

            //At this point the components are all loaded and identified on their own connection port
            //but they share the same location, so disconnect this connection so the detection threads
            //can isolate each one without interference
            Controller.CloseConnection();

            foreach (AttachedDevice Device in NewDevices)
            {
                mFoundDevices.Enqueue(Device);

                // This worker waits for the timer thread to merge each child, so the found-devices
                // timer must be running during a sub-device scan.
                while (!mAttachedDevices.Contains(Device) && (mFoundDevices.Contains(Device) || mDeviceBeingProcessed))
                    Thread.Sleep(50);
            }

            // Set only after the timer thread has handled every child.
            Controller.HasBeenScannedForSubDevices = true;
        }







        /// <summary>
        /// Kick off a USB Scan ona  background thread
        /// </summary>
        private void StartUsbScan()
        {
            mUsbScanner = new BackgroundWorker();
            mUsbScanner.WorkerSupportsCancellation = true;
            mUsbScanner.DoWork += new DoWorkEventHandler(ScanForUsbDevices);

            mUsbScanner.RunWorkerCompleted += delegate(object sender, RunWorkerCompletedEventArgs complete)
            {
                Trace.TraceInformation("StartUsbScan - Completed USB scan thread");
                // Nulling the field marks this worker finished for UpdateScanProgress, ScanStatus
                // and StopScans.
                mUsbScanner = null;
                UpdateScanProgress();
            };

            Trace.TraceInformation("StartUsbScan - Beginning USB scan thread");
            mUsbScanner.RunWorkerAsync(mCurrentScanId);
            UpdateScanProgress();

            mScanInProgress = true;
        }

        /// <summary>
        /// Update the scan progress based on internal variables, don't allow the device to go into a complete state until all of the tree
        /// searching devices have finished running...
        /// </summary>
        private void UpdateScanProgress()
        {
            lock (mScanStatusUpdateLock)
            {
                // All workers must be gone and the found queue empty before ScanComplete is
                // raised, so devices still waiting to merge are not lost.
                if (mScanProgress == ScanStautus.Running    //Only interested in moving from running...
                    && mUsbScanner == null                  //Overall criteria for all the external scans being complete...
                    && mEthernetScanner == null
                    && mSerialScanner == null
                    && mArrayControllerScanners.Count == 0
                    && mFoundDevices.IsEmpty
                    && !mDeviceBeingProcessed)
                {
                    Trace.TraceInformation("UpdateScanProgress - Scan complete, shutting down and informing watchers");
                    mScanProgress = ScanStautus.Stopped;
                    OnScanComplete(null);
                    // The timer stops only with the scan; SearchForControllerSubDevices turns it
                    // back on when it needs it.
                    mCheckFoundDevicesTimer.Enabled = false;
                }
            }
        }

        /// <summary>
        /// Kick off a Serial Devices scan on a background thread
        /// </summary>
        private void StartSerialScan()
        {
            mSerialScanner = new BackgroundWorker();
            mSerialScanner.WorkerSupportsCancellation = true;
            mSerialScanner.DoWork += new DoWorkEventHandler(ScanForSerialDevices);

            mSerialScanner.RunWorkerCompleted += delegate(object sender, RunWorkerCompletedEventArgs complete)
            {
                Trace.TraceInformation("StartSerialScan - Completed Serial scan thread");
                mSerialScanner = null;
                UpdateScanProgress();
            };

            Trace.TraceInformation("StartSerialScan - Starting Serial scan thread");
            mSerialScanner.RunWorkerAsync();
            UpdateScanProgress();
            mScanInProgress = true;
        }

        /// <summary>
        /// Kick off an Ethernet Device scan on a background thread
        /// </summary>
        private void StartEthernetScan(Dictionary<string, IpAddressInfo> AddressesToScan)
        {
            mEthernetScanner = new BackgroundWorker();
            mEthernetScanner.WorkerSupportsCancellation = true;
            mEthernetScanner.DoWork += new DoWorkEventHandler(ScanForEthernetDevices);
            mEthernetScanner.RunWorkerCompleted += delegate(object sender, RunWorkerCompletedEventArgs complete)
            {
                mEthernetScanner = null;
                Trace.TraceInformation("StartEthernetScan - Completed Ethernet scan thread");
                UpdateScanProgress();

                // Results are rebuilt when each ethernet scan ends and are taken by one read of
                // EthernetSearchResults.
                mEthernetSearchResults = mKnownIpAddresses.ToDictionary(entry => entry.Key, entry => entry.Value.Connected);
            };

            Object[] Args = new object[2];
            Args[0] = mCurrentScanId;
            Args[1] = AddressesToScan;

            Trace.TraceInformation("StartEthernetScan - Starting Ethernet scan thread");
            // The start time is set before the worker runs, so the worker's wait for late UDP
            // replies counts from here.
            mUdpScanStartTime = DateTime.Now;
            mEthernetScanner.RunWorkerAsync(Args);  //safety pass it out the back!
            UpdateScanProgress();
            mScanInProgress = true;
        }

        /// <summary>
        /// Terminate any lifetime spinoffs after detaching our event handlers so we can't dispatch our events to the ether, where they might wait for our function calls
        /// to complete, which we won't if we're unhooking our event handlers.  It's a mess, but we've had enough with the death spiral and want to get Torridon out the door!
        /// </summary>
        /// <param name="WaitForTermination">Set to true to wait for all organic threads to detect termination and complete before exiting.</param>
        public void Terminate(bool WaitForTermination)
        {
            //Firstly, clear out listeners actions
            ScanComplete = null;
            ControllerScanComplete = null;

            NewDeviceWasDiscovered = null;
            DeviceConnectionsWereChanged = null;
            DeviceWasRemoved = null;

            //Next terminate the scans and optionally wait on them
            StopScans(WaitForTermination);

            if (LockDeviceCommunications.LockLog != null)
            {
                foreach (string EntryText in LockDeviceCommunications.LockLog)
                {
                    Trace.TraceInformation("TERMINATE:LOGLOG: " + EntryText);
                }
            }
        }

        /// <summary>
        /// Call to attempt to cleanly stop any background scans on devices
        /// </summary>
        public void StopScans(bool WaitForFullStop)
        {
            if (mUsbScanner != null && mUsbScanner.IsBusy == true)
            {
                mUsbScanner.CancelAsync();
            }
            if (mSerialScanner != null && mSerialScanner.IsBusy == true)
            {
                mSerialScanner.CancelAsync();
            }
            if (mEthernetScanner != null && mEthernetScanner.IsBusy == true)
            {
                mEthernetScanner.CancelAsync();
            }
            foreach (string ArrayScanner in mArrayControllerScanners.Keys)
            {
                mArrayControllerScanners[ArrayScanner].CancelAsync();
            }

            // With WaitForFullStop false only cancellation is requested, and workers may still be
            // running on return.
            while (WaitForFullStop && (mUsbScanner != null || mSerialScanner != null || mEthernetScanner != null || mArrayControllerScanners.Count > 0))
            {
                try
                {
                    // RunWorkerCompleted is posted to the thread that started the worker, so a
                    // UI-thread caller has to pump messages here or the fields are never nulled
                    // and the loop never ends.
                    Application.DoEvents();
                    Thread.Sleep(10);
                }
                catch (Exception e)
                {
                    Trace.TraceInformation("LocateDevices.StopScans - Exception: " + e.Message);
                    //Gotta move on if this fails - we will die horribly anyway of killing a whole bunch of threads!!
                    break;
                }
            }
        }

        /// <summary>
        /// Clears all our found devices, scan results and cached entries.  Could be consumer requests, or stale entries
        /// when we encounter devices being removed on the fly, where we tend to end up holed below the water line as events are out
        /// of order such that we try and remvoe them, but then try and register the devices again during an ongoing scan.
        /// </summary>
        public void ClearAllFoundDevices()
        {
            //Create a mew concurrent queue to replace the old one - it should just detach the old one and let all the threads down the 
            //food chain continue to use the previous generation but should be fine..
            mFoundDevices = new ConcurrentQueue<AttachedDevice>();

            lock (mAttachedDevicesLock)
            {
                mAttachedDevices.Clear();
            }

            mFailedTargets.Clear();

            mKnownUsbPaths.Clear();
            mKnownSerialPorts.Clear();

            foreach (string Key in mKnownIpAddresses.Keys)
            {
                // Addresses stay known but are marked disconnected so the next ethernet scan
                // probes them again.
                mKnownIpAddresses[Key].Connected = false;
            }
        }

        /// <summary>
        /// Clear everything and re-scan, returning any error messages in an easier to parse list...
        /// </summary>
        /// <returns>Any error messages scan may have had.</returns>
        public List<string> RefreshList()
        {
            List<string> ScanErrors;

            // The wait must come before clearing, or running workers could add devices to the
            // emptied lists.
            StopScans(true);
            ClearAllFoundDevices();   
            ScanForDevices(out ScanErrors, null);

            return ScanErrors;
        }

        /// <summary>
        /// An alias for the more intuitive names
        /// </summary>
        /// <param name="Device">Device to identify</param>
        /// <returns>True if success, false if an error occured</returns>
        public bool IdentifyDevice(AttachedDevice Device)
        {
            bool Success = true;
            Device_ConnectionType DeviceConnection = Device.ConnectionType;
            
            switch (DeviceConnection)
            {
                case Device_ConnectionType.Usb:
                    {
                        Success = IdentifyUSBDevice(Device,true);
                    } break;
 
                case Device_ConnectionType.Serial:
                case Device_ConnectionType.Ethernet:
                    {
                        Success = IdentifyTerminalDevice(Device,true);
                    } break;
            }

            Device.CloseConnection();

            return Success;
        }

        /// <summary>
        /// Given a device with known VID, PID, and PORT values, query it's IDN for more devices
        /// </summary>
        public bool IdentifyTerminalDevice(AttachedDevice Device, bool CloseConnection)
        {
            bool Success = true;
            FpgaIdentity MyFpgaInfo = null;

            // The previous identity is kept so a failed identify leaves the device as it was.
            DeviceIdentity oldIdentityInfo = Device.IdentityInfo;

            if (Device.IdentityInfo == null)
            {
                Device.IdentityInfo = new DeviceIdentity();
            }

            Trace.TraceInformation("IDENTIFY: " + Device.DeviceTarget.DeviceComms.ToString() + "(TERMINAL)");
            // The lock key is the serial number known before identify, or the general lock alone
            // when none is known yet.
            using (new LockDeviceCommunications(Device.IdentityInfo.SerialNumber, "Thread " + Thread.CurrentThread.ManagedThreadId + " Identify Terminal"))
            {
                try
                {
                    if (ConnectToDevice(Device))
                    {                        
                        //We should have the ability to know how to ID all the selected devices...
                        Device.IdentityInfo.BootLoaderWasRequested = false;
                        SynchronousResponseReader Response = Device.ExecuteTerminalCommand("*IDN?");
                        List<string> Feedback = Response.TerminalResponse;

                        if (Response.Success)
                        {
                            // Only the first reply line is checked for a failure.
                            if (Feedback[0].ToLower().Contains("fail"))
                                Success = false;
                            else
                            {
                                foreach (String LinTif in Feedback)
                                {
                                    String LocalFeedback = LinTif.Trim();
                                    // Colon is the first ':' in the line, and each field below
                                    // drops everything up to and including it.
                                    int Colon = LocalFeedback.IndexOf(':');

                                    if (LocalFeedback.IndexOf("Family") == 0)
                                    {
                                        LocalFeedback = LocalFeedback.Remove(0, Colon + 1);
                                        LocalFeedback = LocalFeedback.Trim();
                                        Device.IdentityInfo.Family = LocalFeedback;

                                        if (LocalFeedback == null || LocalFeedback.Equals(""))
                                            Device.IdentificationErrors.Add("*IDN? Family field is empty");
                                    }
                                    else if (LocalFeedback.IndexOf("Name") == 0)
                                    {
                                        LocalFeedback = LocalFeedback.Remove(0, Colon + 1);
                                        LocalFeedback = LocalFeedback.Trim();
                                        Device.IdentityInfo.Name = LocalFeedback;

                                        if (LocalFeedback == null || LocalFeedback.Equals(""))
                                            Device.IdentificationErrors.Add("*IDN? Name field is empty");

                                        else if (LocalFeedback.Contains("Array Controller"))
                                            Device.IsController = true;
                                    }
                                    else if (LocalFeedback.IndexOf("Part#") == 0)
                                    {
                                        LocalFeedback = LocalFeedback.Remove(0, Colon + 1);
                                        LocalFeedback = LocalFeedback.Trim();
                                        Device.IdentityInfo.PartNumber = LocalFeedback;

                                        if (LocalFeedback == null || LocalFeedback.Equals(""))
                                            Device.IdentificationErrors.Add("*IDN? Part# field is empty");
                                    }
                                    else if (LocalFeedback.IndexOf("Processor") == 0)
                                    {
                                        LocalFeedback = LocalFeedback.Remove(0, Colon + 1);
                                        LocalFeedback = LocalFeedback.Trim();

                                        if (LocalFeedback == null || LocalFeedback.Equals(""))
                                            Device.IdentificationErrors.Add("*IDN? Processor field is empty");
                                        
                                        else
                                        {
                                            // Processor holds "number,version"; e.g. "ABC,1.20"
                                            // gives number "ABC" and version 1.20.
                                            Colon = LocalFeedback.IndexOf(',');
                                            string Version = LocalFeedback.Substring(Colon + 1);
                                            LocalFeedback = LocalFeedback.Substring(0, Colon);
                                            Device.IdentityInfo.FirmwareNumber = LocalFeedback;

                                            try
                                            {
                                                Device.IdentityInfo.FirmwareVer = Convert.ToDecimal(Version, CultureInfo.GetCultureInfo("en"));
                                            }
                                            catch
                                            {
                                                Device.IdentificationErrors.Add("*IDN? Processor field had invalid Version Number: " + Version);
                                            }

                                            if (LocalFeedback == null || LocalFeedback.Equals(""))
                                                Device.IdentificationErrors.Add("*IDN? Processor field has an empty Processor Number");
                                        }
                                    }
                                    else if (LocalFeedback.IndexOf("Bootloader") == 0)
                                    {
                                        LocalFeedback = LocalFeedback.Remove(0, Colon + 1);
                                        LocalFeedback = LocalFeedback.Trim();
                                        Colon = LocalFeedback.IndexOf(',');

                                        if (LocalFeedback == null || LocalFeedback.Equals(""))
                                            Device.IdentificationErrors.Add("*IDN? Bootloader field is empty");
                                        else if (LocalFeedback == "NOT PRESENT")
                                        {
                                            Device.IdentityInfo.BootloaderNumber = null;
                                            Device.IsMultiMode = true;
                                        }
                                        else
                                        {
                                            string Version = LocalFeedback.Substring(Colon + 1);
                                            LocalFeedback = LocalFeedback.Substring(0, Colon);

                                            Device.IdentityInfo.BootloaderNumber = LocalFeedback;

                                            // Only the first 7 characters of the firmware and
                                            // bootloader numbers are compared, e.g. "ABC1234-01"
                                            // and "ABC1234-02" match and mark the device
                                            // multi-mode.
                                            string MainFW = Device.IdentityInfo.FirmwareNumber.Substring(0, 7);
                                            string BootFW = Device.IdentityInfo.BootloaderNumber.Substring(0, 7);

                                            Device.IsMultiMode = MainFW.Equals(BootFW);

                                            try
                                            {
                                                Device.IdentityInfo.BootloaderVer = Convert.ToDecimal(Version, CultureInfo.GetCultureInfo("en"));
                                            }
                                            catch
                                            {
                                                Device.IdentificationErrors.Add("*IDN? Bootloader field had invalid Version Number: " + Version);
                                            }

                                            if (LocalFeedback == null || LocalFeedback.Equals(""))
                                                Device.IdentificationErrors.Add("*IDN? Bootloader field has an empty Bootloader Number");
                                        }
                                    }
                                    else if (LocalFeedback.IndexOf("Image") == 0)
                                    {
                                        LocalFeedback = LocalFeedback.Remove(0, Colon + 1);
                                        LocalFeedback = LocalFeedback.Trim();

                                        if (LocalFeedback == null || LocalFeedback.Equals(""))
                                            Device.IdentificationErrors.Add("*IDN? Image field is empty");

                                        else
                                        {
                                            Colon = LocalFeedback.IndexOf(',');

                                            try
                                            {
                                                string Version = LocalFeedback.Substring(Colon + 1);
                                                LocalFeedback = LocalFeedback.Substring(0, Colon);
                                                Device.IdentityInfo.ImageFirmwareNumber = LocalFeedback;

                                                try
                                                {
                                                    Device.IdentityInfo.ImageFirmwareVer = Convert.ToDecimal(Version, CultureInfo.GetCultureInfo("en"));
                                                }
                                                catch
                                                {
                                                    Device.IdentificationErrors.Add("*IDN? Image field had invalid Version Number: " + Version);
                                                }
                                                if (LocalFeedback == null || LocalFeedback.Equals(""))
                                                    Device.IdentificationErrors.Add("*IDN? Image field has empty Image Firmware Number");
                                            }
                                            catch
                                            {
                                                // -1 marks an Image line that could not be split.
                                                Device.IdentityInfo.ImageFirmwareVer = -1;
                                            }
                                        }
                                    }
                                    else if (LocalFeedback.IndexOf("Serial#") == 0)
                                    {
                                        LocalFeedback = LocalFeedback.Remove(0, Colon + 1);
                                        LocalFeedback = LocalFeedback.Trim();
                                        Device.IdentityInfo.IDNSerialNumber = LocalFeedback;   //The serial number without the CRC check for the ID

                                        if (LocalFeedback == null || LocalFeedback.Equals(""))
                                            Device.IdentificationErrors.Add("*IDN? Serial# field is empty");
                                        
                                        else if (LocalFeedback.Length > 16)
                                            Device.IdentificationErrors.Add("*IDN? Serial# field is corrupted");
                                    }
                                    else if (LocalFeedback.IndexOf("[BootLoad]") == 0)
                                    {
                                        Device.IdentityInfo.BootLoaderWasRequested = true;
                                        Device.IsMultiMode = true;
                                    }
                                    else if (LocalFeedback.IndexOf("FPGA") == 0)
                                    {
                                        // Each FPGA line clears the list before adding its entry,
                                        // so one entry remains after the loop.
                                        Device.IdentityInfo.FpgaNumbers.Clear();

                                        LocalFeedback = LocalFeedback.Remove(0, Colon + 1);
                                        LocalFeedback = LocalFeedback.Trim();

                                        if (LocalFeedback == null || LocalFeedback.Equals(""))
                                            Device.IdentificationErrors.Add("*IDN? FPGA field is empty");
                                        else
                                        {
                                            Colon = LocalFeedback.IndexOf(',');

                                            if (Colon != -1)
                                            {
                                                string Version = LocalFeedback.Substring(Colon + 1);
                                                LocalFeedback = LocalFeedback.Substring(0, Colon);

                                                MyFpgaInfo = new FpgaIdentity();
                                                MyFpgaInfo.FpgaNumber = LocalFeedback;

                                                try
                                                {
                                                    // A version that cannot be parsed becomes "0.0"
                                                    // instead of failing the identify.
                                                    MyFpgaInfo.FpgaVersion = new FpgaVersionNumber(Version);
                                                }
                                                catch
                                                {
                                                    MyFpgaInfo.FpgaVersion = new FpgaVersionNumber("0.0");
                                                }
                                            }
                                            else
                                            {
                                                MyFpgaInfo = new FpgaIdentity();
                                                MyFpgaInfo.FpgaNumber = null;

                                                try
                                                {
                                                    MyFpgaInfo.FpgaVersion = new FpgaVersionNumber(LocalFeedback);
                                                }
                                                catch
                                                {
                                                    MyFpgaInfo.FpgaVersion = new FpgaVersionNumber("0.0");
                                                }
                                            }

                                            Device.IdentityInfo.FpgaNumbers.Add(MyFpgaInfo);
                                        }
                                    }
                                    else if (LocalFeedback.IndexOf("Enclosure#") == 0)
                                    {
                                        LocalFeedback = LocalFeedback.Remove(0, Colon + 1);
                                        LocalFeedback = LocalFeedback.Trim();

                                        Device.IdentityInfo.CalculateEnclosureSerialNumberAndPosition(LocalFeedback);

                                        if (LocalFeedback == null || LocalFeedback.Equals(""))
                                            Device.IdentificationErrors.Add("*IDN? Enclosure# field is empty");
                                    }
                                    else if (LocalFeedback.IndexOf("Fixture") == 0)
                                    {
                                        Device.IsFixtureHub = true;

                                        //We've got our fixture, so double check we don't have any existing devices in the fixture and drop them...
                                        Device.GetChildDeviceList()?.Clear();

                                        MyFpgaInfo = null;
                                        // This reply replaces Response, which is not used again
                                        // before the *SERIAL? query.
                                        Response = Device.ExecuteTerminalCommand("FIX:IDN?");
                                        if (Response.Success)
                                        {
                                            string FixturePartNumber = null;
                                            string FixtureName = null;
                                            Feedback = Response.TerminalResponse;

                                            //Lets loop through these responses now
                                            foreach (String InFeedBack in Feedback)
                                            { 
                                                if (InFeedBack.ToUpper().Contains("PART#:"))
                                                {
                                                    int ColonLocation = InFeedBack.IndexOf(':');
                                                    if (ColonLocation == -1)
                                                        continue;

                                                    FixturePartNumber = InFeedBack.Substring(ColonLocation + 1).Trim();

                                                    if (FixturePartNumber.IndexOf("Not Set") != -1)
                                                    {
                                                        FixturePartNumber = null;    //Partial reset on this loop, means keep looking for valid responses
                                                        continue;
                                                    }
                                                }
                                                
                                                if (InFeedBack.ToUpper().Contains("NAME:"))
                                                {
                                                    int ColonLocation = InFeedBack.IndexOf(':');
                                                    if (ColonLocation == -1)
                                                        continue;

                                                    FixtureName = InFeedBack.Substring(ColonLocation + 1).Trim();
                                                }
                                                

                                                //Only the last FPGA entry in the fixture is kept
                                                if (InFeedBack.ToUpper().Contains("FPGA"))
                                                {                                                    
                                                    MyFpgaInfo = new FpgaIdentity();
                                                    LocalFeedback = InFeedBack.Trim();
                                                    Colon = LocalFeedback.IndexOf(':');
                                                    LocalFeedback = LocalFeedback.Remove(0, Colon + 1);
                                                    LocalFeedback = LocalFeedback.Trim();

                                                    if (LocalFeedback == null || LocalFeedback.Equals(""))
                                                        Device.IdentificationErrors.Add("*IDN? FPGA field is empty");
                                                    else
                                                    {
                                                        Colon = LocalFeedback.IndexOf(',');

                                                        if (Colon != -1)
                                                        {
                                                            string Version = LocalFeedback.Substring(Colon + 1);
                                                            LocalFeedback = LocalFeedback.Substring(0, Colon);

                                                            MyFpgaInfo = new FpgaIdentity();
                                                            MyFpgaInfo.FpgaNumber = LocalFeedback;

                                                            try
                                                            {
                                                                MyFpgaInfo.FpgaVersion = new FpgaVersionNumber(Version);
                                                            }
                                                            catch
                                                            {
                                                                MyFpgaInfo.FpgaVersion = new FpgaVersionNumber("0.0");
                                                            }
                                                        }
                                                        else
                                                        {
                                                            MyFpgaInfo = new FpgaIdentity();
                                                            MyFpgaInfo.FpgaNumber = null;

                                                            try
                                                            {
                                                                MyFpgaInfo.FpgaVersion = new FpgaVersionNumber(LocalFeedback);
                                                            }
                                                            catch
                                                            {
                                                                MyFpgaInfo.FpgaVersion = new FpgaVersionNumber("0.0");
                                                            }
                                                        }

                                                    }
                                                }
                                            }

                                            // Fixture info is stored only when a name line was
                                            // found; the part number may still be null.
                                            if (FixtureName != null)
                                            {
                                                Device.IdentityInfo.SetFixtureInfo(FixturePartNumber, null, FixtureName, MyFpgaInfo);
                                                LocalFeedback = FixturePartNumber;
                                            }
                                        }

                                        // LocalFeedback holds the fixture part number here, so an
                                        // empty or null part number is recorded as an error.
                                        if (LocalFeedback == null || LocalFeedback.Equals(""))
                                            Device.IdentificationErrors.Add("Fixture IDN not found, PAM FW may need updated");
                                    }
                                }

                                //The device seems to have IDN, lets see what else we can call - this is a preference thing, but this is where our priorities lie at present.
                                if (!Device.IdentityInfo.CalculatePartNumber())
                                    if (Device.IdentificationErrors.Count == 0)
                                        Device.IdentificationErrors.Add("*IDN? failed to calculate Part Number");
                            }
                        }
                        else
                        {
                            //ERROR running *IDN?
                            Device.IdentificationErrors.Add("*IDN? command failed to execute over " + Device.ConnectionType.ToString());
                            // This return runs the finally, which can close the connection and
                            // restores the old identity.
                            return false;
                        }

                        //And fire a serial command..
                        try
                        {
                            Response = Device.ExecuteTerminalCommand("*SERIAL?");
                            Feedback = Response.TerminalResponse;

                            if (Response.Success)
                            {
                                if (Feedback != null && Feedback.Count > 0)
                                {
                                    if (!Feedback[0].ToLower().Contains("fail"))
                                    {
                                        // More than 16 characters is treated as corrupt and
                                        // SerialNumber is left unchanged.
                                        if (Feedback[0].Length > 16)
                                            Device.IdentificationErrors.Add("*SERIAL? return value is corrupted");
                                        else
                                            Device.IdentityInfo.SerialNumber = Feedback[0];
                                    }
                                    else
                                    {
                                        Device.IdentificationErrors.Add("*SERIAL? failed");
                                    }
                                }
                                else
                                {
                                    Device.IdentificationErrors.Add("*SERIAL? return value is empty");
                                }
                            }
                            else
                            {
                                // When the command itself fails, the serial from the *IDN? reply
                                // is used instead.
                                Device.IdentityInfo.SerialNumber = Device.IdentityInfo.IDNSerialNumber;
                            }
                        }
                        catch (Exception e)
                        {
                            Device.IdentificationErrors.Add("*SERIAL? failed: " + e.Message);
                        }

                        ///Now just a *MAC? on the ethernet connections, as we didn't find anything interesting back in the *IDN?
                        try
                        {
                            // *MAC? is sent only over ethernet-type connections.
                            if (Device.AvailableConnectionTypes.ContainsKey(EnumeratedDeviceTarget.CommsType.Tcp)
                             || Device.AvailableConnectionTypes.ContainsKey(EnumeratedDeviceTarget.CommsType.Rest)
                             || Device.AvailableConnectionTypes.ContainsKey(EnumeratedDeviceTarget.CommsType.Telnet))
                            {
                                Response = Device.ExecuteTerminalCommand("*MAC?");
                                Feedback = Response.TerminalResponse;

                                if (Response.Success)
                                {
                                    if (Feedback != null && Feedback.Count > 0)
                                    {
                                        if (!Feedback[0].ToLower().Contains("fail"))
                                        {
                                            // Only a 17-character reply is accepted, e.g.
                                            // "aa:bb:cc:dd:ee:ff", and it is stored in lower case.
                                            if (Feedback[0].Length != 17)
                                                Device.IdentificationErrors.Add("*MAC? return value is corrupted");
                                            else
                                                Device.ConnectionSignature.MacAddress = Feedback[0].ToLower();
                                        }
                                        else
                                        {
                                            Device.IdentificationErrors.Add("*MAC? failed");
                                        }
                                    }
                                    else
                                    {
                                        Device.IdentificationErrors.Add("*MAC? return value is empty");
                                    }
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            Device.IdentificationErrors.Add("*MAC? failed: " + e.Message);
                        }
                    }
                    else
                    {
                        Success = false;

                        Device.IdentificationErrors.Add("Failed to open connection to the device");
                    }
                }
                catch (Exception e)
                {
                    Device.IdentificationErrors.Add("IDN Exception: " + e.Message);
                    Success = false;
                }
                finally
                {
                    //Either close the comms or Update out identity info?
                    if (!mKeepConnectionOpen)
                    {
                        if (CloseConnection)
                        {
                            Device.CloseConnection();
                        }
                    }

                    if (!Success)
                    {
                        // HasBeenIdentified is set only on success; a failed identify leaves it
                        // for CheckFoundDevices to try again.
                        Device.IdentityInfo = oldIdentityInfo;       //Restore the old info if we fail to gain a better indentity - really only important for scanning USB devices on proper connections.
                    }
                    else
                        Device.IdentityInfo.HasBeenIdentified = true;
                }
            }
            return Success;
        }

        /// <summary>
        /// Given a device with known VID, PID, and PORT values, query it's IDN for more devices
        /// </summary>
        private bool IdentifyUSBDevice(AttachedDevice Device, bool CloseConnection)
        {
            bool Success = true;
            bool LockedIn = false;
            DeviceIdentity oldIdentityInfo = Device.IdentityInfo;

            Trace.TraceInformation("IDENTIFY: " + Device.DeviceTarget.DeviceComms.ToString() + "(USB)");
            using (new LockDeviceCommunications(Device.IdentityInfo.SerialNumber, "Thread " + Thread.CurrentThread.ManagedThreadId + " Identify USB"))
            {
                try
                {
                    // The device must already have a USB target; this method picks the protocol
                    // from the vendor and product IDs read after opening.
                    if (!ConnectToDevice(Device))
                        Success = false;
                    else
                    {
                        //By default this is a direct winusb device...
                        if (Device.UsbComms.VendorId != 0x16d0)
                            return false;

                        switch (Device.UsbComms.ProductId)
                        {
                            case 0x03f6: Device.UsbConnectionType = Usb_ConnectionType.UsbBoot4550; break;
                            case 0x0442: Device.UsbConnectionType = Usb_ConnectionType.UsbBoot87J50; break;
                            case 0x0449:
                                {
                                    Device.UsbConnectionType = Usb_ConnectionType.DirectWinUsb;
                                    Device.IsMultiMode = false;
                                }
                                break;
                            default: Device.UsbConnectionType = Usb_ConnectionType.DirectWinUsb; break;
                        }

                        switch (Device.UsbConnectionType)
                        {
                            case Usb_ConnectionType.DirectWinUsb:
                                {
                                    LockedIn = false;   //It should already be unlocked via the detach function if it was still attached and had been locked on a previous command
                                    
                                    // Stream mode and normal mode use different lock commands, and
                                    // the unlock in the finally covers both.
                                    if (mSupportsStreamMode)
                                    {
                                        LockedIn = Device.UsbComms.TorridonBin_LockUsbMode_Stream();
                                    }
                                    else
                                    {
                                        LockedIn = Device.UsbComms.commonIO.TorridonBin_LockUsbMode();
                                    }

                                    if (LockedIn)
                                    {
                                        // Firmware that exposes a terminal is identified through
                                        // *IDN? over USB; otherwise the binary identify string is
                                        // parsed.
                                        if (Device.UsbComms.TorridonBin_HasTerminal())
                                        {
                                            Device.TerminalComms = new UsbComms(Device.UsbComms, mUsbTimeout);
                                            Device.UsbConnectionType = Usb_ConnectionType.TerminalWinUsb;
                                            //We also support *IDN on this port, so let's get more data..
                                            Success = IdentifyTerminalDevice(Device, CloseConnection);
                                        }
                                        else
                                        {
                                            string IDN;

                                            if (Device.UsbComms.TorridonBin_Identify(out IDN))
                                            {
                                                Device.IdentityInfo = new DeviceIdentity();

                                                // The presence of "proc" selects the legacy parser;
                                                // anything else goes to the packed fixed-width
                                                // parser.
                                                if (IDN.ToLower().Contains("proc"))
                                                {
                                                    //An early device which uses the special ASCII string in IDN where PROC =  and VER = bits
                                                    if (!ParseLegacyUsbIdn(IDN, Device))
                                                    {
                                                        Success = false;
                                                    }
                                                }
                                                else
                                                {
                                                    //It's a later device which uses the packed string bit returned from the IDNOVERRIDE interface
                                                    if (!ParseStandardUsbIdn(IDN, Device))
                                                    {
                                                        Success = false;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    else
                                        Success = false;

                                } break;

                            case Usb_ConnectionType.UsbBoot4550:
                                {
                                    // Devices in this boot mode are identified only when
                                    // LockLegacyBootDevices is on; otherwise identify fails.
                                    if (mLockInBoot)
                                    {
                                        Device.UsbComms.TorridonBin_4550LockInBoot();

                                        string Identity;
                                        decimal Version;
                                        IdentifyTorridonBin4550Boot(Device.UsbComms, out Identity, out Version);
                                        Device.IdentityInfo = new DeviceIdentity();
                                        Device.IdentityInfo.BootloaderVer = Version;

                                        if (Identity.Trim() != "")
                                            Device.IdentityInfo.FirmwareNumber = Identity.Trim();
                                        else
                                            Device.IdentityInfo.FirmwareNumber = "NOT_PRESENT";

                                        LegacyDeviceIdentity MyLegacyIdentity = LegacyIdentity.IdentifyFromDeviceFwNumber(Identity.Trim());
                                        if (MyLegacyIdentity != null)
                                        {
                                            Device.IdentityInfo.PartNumber = MyLegacyIdentity.PartNumber;
                                            Device.IdentityInfo.Family = MyLegacyIdentity.Family;
                                            Device.IdentityInfo.Name = MyLegacyIdentity.DeviceName;
                                        }
                                        // Boot mode has no serial query, so the serial read before
                                        // identify is carried over.
                                        Device.IdentityInfo.SerialNumber = oldIdentityInfo.SerialNumber;

                                        
                                    }
                                    else
                                        Success = false;

                                } break;

                            case Usb_ConnectionType.UsbBoot87J50:
                                {
                                    string Identity;
                                    IdentifyTorridonBin87J50Boot(Device.UsbComms, out Identity);
                                    Device.IdentityInfo = new DeviceIdentity();

                                    if (!ParseStandardUsbBootIdn(Identity, Device))
                                    {
                                        Success = false;
                                    }
                                } break;
                            default: Success = false; break;
                        }
                    }                    
                }
                catch (Exception e)
                {
                    Trace.TraceInformation("IDENTIFY-ERROR: " + e.Message);
                    Success = false;
                }
                finally
                {
                    if (!mKeepConnectionOpen && CloseConnection == true)
                    {
                        // Only a connection that was locked gets the unlock command, and it is
                        // sent before the connection is closed.
                        if (LockedIn)
                        {
                            Device.UsbComms.TorridonBin_UnlockUsbMode();
                        }

                        Device.CloseConnection();                    
                    }
                    else
                        Device.ConnectionOpen = true;
                }
            }

            if (!Success)
            {
                Device.IdentityInfo = oldIdentityInfo;       //Restore the old info if we fail to gain a better indentity - really only important for scanning USB devices on proper connections.
            }
            else
                Device.IdentityInfo.HasBeenIdentified = true;

            return Success;
        }

        /// <summary>
        /// Given a message from a UDP ping, work out what kind of Renmeza device sent it and create a connection entry
        /// </summary>
        /// <param name="RecievedContent">Raw byte contents of the packet</param>
        /// <param name="IpAddress">IP Address the packet was sent from</param>
        /// <returns>An IP Address encoded device entry, or null on failure</returns>
        private AttachedDevice IdentifyEthernetDevice(byte[] RecievedContent, string IpAddress)
        {
            lock (mUdpIdentitfyLock)
            {
                //Overall look, perform the UDP identification and then if that fails do the *IDN? bit for a second shot.
                List<UdpLine> ReturnedLines = new List<UdpLine>();

                int Colon = 0;

                IpAddressInfo Info = new IpAddressInfo();
                Info.SupportsUdp = UdpSupported.Yes;
                Info.Connected = true;
                int i = 0;
                List<byte> ParsedLines = new List<byte>();
                UdpLine CurrentLine = new UdpLine();
                int LineCount = 0;
                bool LineStarting = false;
                // Content before the first CRLF and the line after it are never stored; stored
                // lines begin after the second CRLF, and each starts with a one-byte key followed
                // by its value bytes.
                while (i < RecievedContent.Length)
                {
                    if (RecievedContent[i] == 13 && i + 1 < RecievedContent.Length && RecievedContent[i+1] == 10)
                    {
                        //First "line" is just barf, we want to save the second line as that will get us onto the network...
                        //But it's 'CRLF' delimited, so we need any second line at least to be populated...
                        if (LineCount > 1)
                        {
                            if (LineCount == 2)
                            {
                                // The first stored line is kept as hex text, e.g. bytes 0x0A,0x0B
                                // become "0A-0B"; every later line is decoded as trimmed ASCII.
                                CurrentLine.Value = BitConverter.ToString(ParsedLines.ToArray());
                                ReturnedLines.Add(CurrentLine);
                            }
                            else
                            {
                                CurrentLine.Value = Encoding.ASCII.GetString(ParsedLines.ToArray()).Trim();
                                ReturnedLines.Add(CurrentLine);
                            }
                        }
                        CurrentLine = new UdpLine();
                        ParsedLines = new List<byte>();
                        LineStarting = true;
                        i += 2;
                        LineCount++;
                    }
                    else
                    {
                        if (LineStarting)
                        {
                            // The byte right after a CRLF becomes the key and is not part of the
                            // value.
                            CurrentLine.Key = RecievedContent[i];
                            LineStarting = false;
                        }
                        else
                            ParsedLines.Add(RecievedContent[i]);
                        i++;
                    }
                }

                // Fewer than three stored lines means the packet is not treated as an identify
                // reply and no device is created.
                if (ReturnedLines.Count < 3)
                    return null;
                else
                {
                    AttachedDevice NewDevice = new AttachedDevice(getOpenParameters());
                    NewDevice.DeviceTarget = new EnumeratedDeviceTarget();
                    NewDevice.ConnectionSignature.IpAddress = IpAddress;
                    NewDevice.DeviceTarget.EthernetPath = IpAddress;
                    NewDevice.DeviceTarget.DevicePath = IpAddress;
                    NewDevice.UsbTimeout = mUsbTimeout;
                    NewDevice.SerialTimeout = mSerialTimeout;
                    NewDevice.LanTimeout = mLanTimeout;
                    NewDevice.DeviceTarget.DeviceComms = EnumeratedDeviceTarget.CommsType.None;
                    NewDevice.IdentityInfo = new DeviceIdentity();
                    Trace.TraceInformation("LocateDevices.IdentifyEthernetDevice: Device found: " + IpAddress);

                    //Loop each line of the UDP ident packet, and look up what each key means and update the device targets as necessary...
                    foreach (UdpLine IdentityLine in ReturnedLines)
                    {
                        byte Key = IdentityLine.Key;
                        switch (Key)
                        {
                            case 2: NewDevice.ConnectionSignature.MacAddress = IdentityLine.Value.ToLower(); break;
                            case 4: NewDevice.IdentityInfo.NetBios = IdentityLine.Value; break;
                            case 128:       //Firmware
                                {
                                    if (IdentityLine.Value == null || IdentityLine.Value.Equals(""))
                                        NewDevice.IdentificationErrors.Add("UDP FW field is empty");
                                    else
                                    {
                                        Colon = IdentityLine.Value.IndexOf(',');

                                        if (Colon > -1)
                                        {
                                            string Version = IdentityLine.Value.Substring(Colon + 1);
                                            string PartNumber = IdentityLine.Value.Substring(0, Colon);

                                            try
                                            {
                                                // The "en" culture makes '.' the decimal separator
                                                // whatever the machine locale, so "1.25" parses as
                                                // 1.25 everywhere.
                                                decimal VersionNumber = Convert.ToDecimal(Version, CultureInfo.GetCultureInfo("en"));
                                                NewDevice.IdentityInfo.FirmwareNumber = PartNumber;
                                                NewDevice.IdentityInfo.FirmwareVer = VersionNumber;
                                            }
                                            catch
                                            {
                                                NewDevice.IdentificationErrors.Add("UDP FW field had invalid Version Number: " + Version);
                                            }

                                            if (PartNumber == null || PartNumber.Equals(""))
                                                NewDevice.IdentificationErrors.Add("UDP FW field has empty FW Number");
                                        }
                                    }
                                } break;
                            case 129:       //Bootloader
                                {
                                    //Last word said on bootloaders is if they're not present we can just lock to FW..
                                    if (IdentityLine.Value == null || IdentityLine.Value.Equals(""))
                                        NewDevice.IdentificationErrors.Add("UDP Bootloader field is empty");
                                    else if (IdentityLine.Value == "NOT PRESENT")
                                    {
                                        NewDevice.IdentityInfo.BootloaderNumber = null;
                                    }
                                    else
                                    {
                                        Colon = IdentityLine.Value.IndexOf(',');

                                        if (Colon > -1)
                                        {
                                            string Version = IdentityLine.Value.Substring(Colon + 1);
                                            string PartNumber = IdentityLine.Value.Substring(0, Colon);

                                            try
                                            {
                                                decimal VersionNumber = Convert.ToDecimal(Version, CultureInfo.GetCultureInfo("en"));
                                                NewDevice.IdentityInfo.BootloaderNumber = PartNumber;
                                                NewDevice.IdentityInfo.BootloaderVer = VersionNumber;
                                            }
                                            catch
                                            {
                                                NewDevice.IdentificationErrors.Add("UDP Bootloader field had invalid Version Number: " + Version);
                                            }

                                            if (PartNumber == null || PartNumber.Equals(""))
                                                NewDevice.IdentificationErrors.Add("UDP Bootloader field has empty Bootloader Number");
                                        }
                                    }
                                } break;
                            case 130:       //FPGA
                                {
                                    //UDP only carries the details of a single FPGA
                                    if (IdentityLine.Value == null || IdentityLine.Value.Equals(""))
                                        NewDevice.IdentificationErrors.Add("UDP FPGA field is empty");
                                    else
                                    {
                                        Colon = IdentityLine.Value.IndexOf(',');
                                        FpgaIdentity MyFpgaInfo = new FpgaIdentity();

                                        if (Colon > -1)
                                        {
                                            string Version = IdentityLine.Value.Substring(Colon + 1);
                                            string PartNumber = IdentityLine.Value.Substring(0, Colon);
                                            FpgaVersionNumber VersionNumber;
                                            
                                            try
                                            {
                                                VersionNumber = new FpgaVersionNumber(Version);
                                            }
                                            catch
                                            {
                                                VersionNumber = new FpgaVersionNumber("0.0");
                                            }

                                            MyFpgaInfo.FpgaNumber = PartNumber;
                                            MyFpgaInfo.FpgaVersion = VersionNumber;
                                        }
                                        else
                                        {
                                            MyFpgaInfo.FpgaNumber = null;

                                            try
                                            {
                                                MyFpgaInfo.FpgaVersion = new FpgaVersionNumber(IdentityLine.Value);
                                            }
                                            catch
                                            {
                                                MyFpgaInfo.FpgaVersion = new FpgaVersionNumber("0.0");
                                            }
                                        }

                                        NewDevice.IdentityInfo.FpgaNumbers.Add(MyFpgaInfo);
                                    }
                                } break;
                            case 131: //Serial Number =SerialNumber
                                {
                                    Trace.TraceInformation("LocateDevices.IdentifyEthernetDevice: Device Serial Found: " + IdentityLine.Value);
                                    NewDevice.IdentityInfo.SerialNumber = IdentityLine.Value;

                                    if (IdentityLine.Value == null || IdentityLine.Value.Equals(""))
                                    {
                                        NewDevice.IdentificationErrors.Add("UDP Serial Number field is empty");
                                    }
                                    else if (IdentityLine.Value.Length > 16)
                                    {
                                        NewDevice.IdentificationErrors.Add("UDP Serial Number field is corrupted");
                                    }

                                } break;

                            case 132: //REST
                                {
                                    EnumeratedDeviceTarget Connection = new EnumeratedDeviceTarget();
                                    Connection.DeviceComms = EnumeratedDeviceTarget.CommsType.Rest;
                                    Connection.EthernetPath = IpAddress;
                                    Connection.DevicePath = IpAddress;
                                    // The stamp is the ethernet scan counter at this moment; a
                                    // later scan treats the connection as stale when its stamp is
                                    // below the counter.
                                    Connection.LastScanDetected = mEthernetScanCounter;
                                    NewDevice.AddFormOfCommunication(Connection);
                                    Info.Connections.Add(EnumeratedDeviceTarget.CommsType.Rest);
                                } break;

                            case 133: //TCP
                                {
                                    EnumeratedDeviceTarget Connection = new EnumeratedDeviceTarget();
                                    Connection.DeviceComms = EnumeratedDeviceTarget.CommsType.Tcp;
                                    Connection.EthernetPath = IpAddress;
                                    Connection.DevicePath = IpAddress;
                                    Connection.TcpPort = IdentityLine.Value;
                                    Connection.LastScanDetected = mEthernetScanCounter;
                                    NewDevice.AddFormOfCommunication(Connection);
                                    Info.Connections.Add(EnumeratedDeviceTarget.CommsType.Tcp);
                                } break;

                            case 134: //Enclosure Serial Number
                                {
                                    //Torridon define term: Enclosure.
                                    NewDevice.IdentityInfo.EnclosureSerialNumber = IdentityLine.Value;

                                    if (IdentityLine.Value == null || IdentityLine.Value.Equals(""))
                                        NewDevice.IdentificationErrors.Add("UDP Enclosure Serial Number field is empty");
                                } break;

                            case 135: //Enclosure Position
                                {
                                    //Torridon define term: Enclosure.
                                    NewDevice.IdentityInfo.EnclosurePosition = IdentityLine.Value;

                                    if (IdentityLine.Value == null || IdentityLine.Value.Equals(""))
                                        NewDevice.IdentificationErrors.Add("UDP Enclosure Position field is empty");
                                } break;

                            case 136: //Alias
                                {
                                    NewDevice.IdentityInfo.Alias = IdentityLine.Value;

                                    if (IdentityLine.Value == null || IdentityLine.Value.Equals(""))
                                        NewDevice.IdentificationErrors.Add("UDP Alias field is empty");
                                } break;

                            case 137: //Name
                                {
                                    NewDevice.IdentityInfo.Name = IdentityLine.Value;

                                    if (IdentityLine.Value == null || IdentityLine.Value.Equals(""))
                                        NewDevice.IdentificationErrors.Add("UDP Name field is empty");
                                    else if (IdentityLine.Value.Contains("Array Controller"))
                                        NewDevice.IsController = true;
                                } break;

                            case 138: //TELNET
                                {
                                    EnumeratedDeviceTarget Connection = new EnumeratedDeviceTarget();
                                    Connection.DeviceComms = EnumeratedDeviceTarget.CommsType.Telnet;
                                    Connection.EthernetPath = IpAddress;
                                    Connection.DevicePath = IpAddress;
                                    Connection.TelnetPort = IdentityLine.Value;
                                    Connection.LastScanDetected = mEthernetScanCounter;
                                    NewDevice.AddFormOfCommunication(Connection);
                                    Info.Connections.Add(EnumeratedDeviceTarget.CommsType.Telnet);
                                } break;
                        }
                    }
                    if (!NewDevice.IdentityInfo.CalculatePartNumber())
                        NewDevice.IdentificationErrors.Add("UDP failed to calculate Part Number");
                    // HasBeenIdentified is set only when no field reported an error; otherwise
                    // CheckFoundDevices identifies the device again over a connection.
                    if (NewDevice.IdentificationErrors.Count == 0)
                        NewDevice.IdentityInfo.HasBeenIdentified = true;
                    else
                    {
                        Trace.TraceInformation("LocateDevices.IdentifyEthernetDevice: UDP identify had errors!");
                    }

                    Debug.Print("LocateDevices.udpPacketRecieved: UDP identify new device with port count: " + Info.Connections.Count);
                    // The reply overwrites any earlier record for this address, so the connection
                    // types listed in the packet replace the cached ones and the address is marked
                    // as answering UDP.
                    mKnownIpAddresses.AddOrUpdate(IpAddress, Info, (Ip, oldInfo) => Info);
                    return NewDevice;
                }
            }
        }




        /// <summary>
        /// Simple call to replace the identify path to get past unmanaged code exes
        /// </summary>
        /// <param name="Device">Device to identify</param>
        /// <param name="IdentityStr">Identity string read back</param>
        private bool IdentifyTorridonBin87J50Boot(WinUsb.WinUsbDevice Device, out string IdentityStr)
        {
            byte[] Buffer = new byte[Device.MaxOutPacketSize];
            byte[] ReturnBuffer = null;
            bool LocalResult = false;
            byte[] InputData = new byte[Device.MaxInPacketSize];
            Boolean NotPresent = false;
            IdentityStr = null;

            Buffer[0] = 1;      //Return FW Revision..
            Buffer[1] = 0;
            Buffer[2] = 0;
            Buffer[3] = 0;
            Buffer[4] = 0;

            try
            {
                LocalResult = Device.SendCommand(Buffer, out ReturnBuffer);

                if (LocalResult == true)
                {
                    // The first three reply bytes are skipped; the rest is the identity text.
                    byte[] FwRev = new byte[ReturnBuffer.Length - 3];

                    Array.Copy(ReturnBuffer, 3, FwRev, 0, ReturnBuffer.Length - 3);

                    for (int i = 0; i < FwRev.Length; i++)
                    {
                        // 0xFF bytes become NUL so the trim below removes them.
                        if (FwRev[i] == 0xff)
                        {
                            FwRev[i] = 0;
                        }
                    }

                    IdentityStr = System.Text.Encoding.ASCII.GetString(FwRev);

                    IdentityStr = IdentityStr.Trim(new char[] { ' ', '\0' });

                    if (IdentityStr.Length == 0 || NotPresent == true)
                    {
                        // An empty identity is replaced with fixed-width NOT_PRESENT text so the
                        // parser finds its fields at the expected positions.
                        IdentityStr = "NOT_PRESENT     NOT_PRESENT                     ";
                    }

                    LocalResult = true;
                }
            }
            catch
            {
                LocalResult = false;
                IdentityStr = null;
            }
            return LocalResult;
        }

        /// <summary>
        /// Simple legacy boot call which returns the FW version and name in a string format
        /// </summary>
        /// <param name="Device">Device to query</param>
        /// <param name="IdentityStr">Identity string read back</param>
        /// <param name="BootVersion">FWU Version retreived as well.</param>
        /// <returns>True if all went well.</returns>
        private bool IdentifyTorridonBin4550Boot(WinUsbDevice Device, out string IdentityStr, out decimal BootVersion)
        {
            byte[] Buffer = new byte[Device.MaxOutPacketSize];
            byte[] ReturnBuffer = null;
            bool LocalResult = false;
            byte[] InputData = new byte[Device.MaxInPacketSize];
            Boolean NotPresent = false;
            int j = 0;
            IdentityStr = null;
            BootVersion = 0;

            Buffer[0] = 4;      //Return FW Revision..
            Buffer[1] = 15;
            Buffer[2] = 1;
            Buffer[3] = 0;
            Buffer[4] = 0;

            try
            {
                LocalResult = Device.SendCommand(Buffer, out ReturnBuffer);

                // Reply bytes from index 5 on are copied, so InputData must be at least 5 bytes
                // shorter than the reply buffer.
                for (int i = 5; i < ReturnBuffer.Length; i++)
                    InputData[j++] = ReturnBuffer[i];

                if (LocalResult == true)
                {
                    foreach (byte d in InputData)
                    {
                        // Any 0xFF byte marks the firmware as not present, and the identity
                        // becomes blank padding.
                        if (d == 0xff)
                        {
                            NotPresent = true;
                            break;
                        }
                    }

                    IdentityStr = System.Text.Encoding.ASCII.GetString(InputData);

                    IdentityStr = IdentityStr.Trim(new char[] { ' ', '\0' });

                    if (IdentityStr.Length == 0 || NotPresent == true)
                    {
                        IdentityStr = "                                                ";
                    }

                    LocalResult = true;
                }

                Buffer[0] = 0;      //Request bootloader
                Buffer[1] = 4;
                Buffer[2] = 0;
                Buffer[3] = 0;
                Buffer[4] = 0;

                LocalResult = Device.SendCommand(Buffer, out ReturnBuffer);

                if (LocalResult == true)
                {
                    // Byte 3 is the whole part and byte 2 the tenths, e.g. [3]=2 and [2]=5 give
                    // 2.5.
                    BootVersion += ReturnBuffer[3];
                    BootVersion += ((decimal)ReturnBuffer[2] / (decimal)10);
                }
            }
            catch
            {
                LocalResult = false;
                IdentityStr = null;
            }
            return LocalResult;
        }

        /// <summary>
        /// Parse the result of a USB *IDN? where the USB protocol returned a legacy style device ID string
        /// </summary>
        /// <param name="IdentityStr">Parsed devide ID string from the device</param>
        /// <param name="Device">Device obj to flesh out</param>
        /// <returns></returns>
        private bool ParseLegacyUsbIdn(string IdentityStr, AttachedDevice Device)
        {
            bool Success = false;
            String[] IdElements = null;
            int i, j;
            try
            {
                if (IdentityStr == null)
                    throw new ArgumentNullException();

                int PN = 0;
                int ID = 2;

                IdentityStr = IdentityStr.Trim(new char[] { '\n', '\r' });

                IdElements = new string[3];

                //Get the index of special part, everything to the front is device name
                i = IdentityStr.IndexOf(",PROC");
                if (i == -1)
                    return false;

                IdElements[2] = IdentityStr.Substring(i+1);
                String[] DeviceName = IdentityStr.Substring(0, i).Split(new char[] { ',' });

                // A name part with one comma keeps the second field as the part number; with none
                // the whole part; any more fails.
                if (DeviceName.Length == 2)
                    IdElements[PN] = DeviceName[1];
                else if(DeviceName.Length == 1)
                    IdElements[PN] = DeviceName[0];
                else
                    return false;

                LegacyDeviceIdentity MyLegacyIdentity = LegacyIdentity.IdentifyFromDevicePartNumber(IdElements[PN].Trim());

                if (MyLegacyIdentity != null)
                {
                    Device.IdentityInfo.Name = MyLegacyIdentity.DeviceName;
                    Device.IdentityInfo.Family = MyLegacyIdentity.Family;
                }
                else
                    Device.IdentityInfo.Name = "Other Torridon Device";

                Device.IdentityInfo.PartNumber = IdElements[PN].Trim();
                
                Device.IdentityInfo.FpgaNumbers.Clear();

                // [0] = FPGA1 to N
                // [1] = PROC (Implicitily for legacy
                // [2] = BOOT (Implicitly for legacy
                string[] IdFeed = IdElements[ID].Split(new char[] { '&' });

                foreach(var subIdFeed in IdFeed)
                {
                    String[] KVP = subIdFeed.Split(new char[] { '=' });

                    if (KVP[0].Contains("PROC"))
                    {
                        //Need to handle the fact that this can be returned in open or closed UDB mode...
                        if (KVP[1][0] == 'Q')
                        {
                            j = KVP[1].IndexOf(',');

                            if (j != -1)
                            {
                                Device.IdentityInfo.FirmwareNumber = KVP[1].Substring(0, j);
                                Device.IdentityInfo.FirmwareVer = Convert.ToDecimal(KVP[1].Substring(j + 1), CultureInfo.GetCultureInfo("en"));
                            }
                        }
                        else
                        {
                            Device.IdentityInfo.FirmwareVer = Convert.ToDecimal(KVP[1], CultureInfo.GetCultureInfo("en"));
                        }
                    }
                    else if (KVP[0].Contains("FPGA"))
                    {
                        // The list is cleared for each FPGA pair, so the name is always "FPGA1"
                        // and one entry remains.
                        Device.IdentityInfo.FpgaNumbers.Clear();

                        FpgaIdentity CurrentFpga = new FpgaIdentity();
                        //As we're not actualyl tthe FPGA number, we retain old stuff..
                        CurrentFpga.FpgaNumber = "FPGA" + Convert.ToString(Device.IdentityInfo.FpgaNumbers.Count + 1, CultureInfo.GetCultureInfo("en"));
                        CurrentFpga.FpgaVersion = new FpgaVersionNumber(KVP[1]);

                        Device.IdentityInfo.FpgaNumbers.Add(CurrentFpga);
                    }
                    else if (KVP[0].Contains("BOOT"))
                    {
                        if (KVP[1][0] == 'Q')
                        {
                            j = KVP[1].IndexOf(',');

                            if (j != -1)
                            {
                                Device.IdentityInfo.BootloaderNumber = KVP[1].Substring(0, j);
                                Device.IdentityInfo.BootloaderVer = Convert.ToDecimal(KVP[1].Substring(j + 1), CultureInfo.GetCultureInfo("en"));
                            }
                        }
                        else if (!Decimal.TryParse(KVP[1], NumberStyles.Any, CultureInfo.GetCultureInfo("en"), out Device.IdentityInfo.BootloaderVer))
                            Device.IdentityInfo.BootloaderVer = 0;
                    }
                }

                Success = true;
            }
            catch
            {
                Success = false;
            }

            return Success;
        }

        /// <summary>
        /// Parse the result of a USB *IDN? where the USB protocol returned a standard style device ID string
        /// </summary>
        /// <param name="IdentityStr">Parsed device ID string from the device/QTL1999-0105</param>
        /// <param name="Device">Device obj to flesh out</param>
        /// <returns></returns>
        private bool ParseStandardUsbIdn(string IdentityStr, AttachedDevice Device)
        {
            string sLine1 = null;
            string sLine2 = null;
            string sLine3 = null;
            string MainFW = "0";
            string BootFW = "0";

            try
            {
                // Fields are 16 characters wide; anything shorter than one field is rejected.
                if (IdentityStr.Length < 16)
                    return false;

                sLine1 = IdentityStr.Substring(0, 16).Trim(new char[] { '\0', ' ' });

                // The second field starts at offset 15 and the third at 31, each 16 characters
                // long, so neighbouring fields share one character.
                if (IdentityStr.Length >= 32)
                    sLine2 = IdentityStr.Substring(15, 16).Trim(new char[] { '\0', ' ' });

                if (IdentityStr.Length >= 48)
                    sLine3 = IdentityStr.Substring(31, 16).Trim(new char[] { '\0', ' ' });

                if (sLine1 != null && sLine1.Length > 0)
                {
                    // Part numbers without the leading 'Q' get "QTL" added, e.g. "1234" becomes
                    // "QTL1234".
                    if(sLine1[0] != 'Q' && sLine1 != "NOT_PRESENT")
                        sLine1 = "QTL" + sLine1;
                }

                if (sLine2 != null && sLine2.Length > 0)
                {
                    if (sLine2[0] != 'Q' && sLine1 != "NOT_PRESENT")
                        sLine2 = "QTL" + sLine2;
                }
                
                if (sLine3 != null && sLine3.Length > 0 && sLine3.Length> 0)
                {
                    if (sLine3[0] != 'Q')
                        sLine3 = "QTL" + sLine3;
                }
                else
                {
                    sLine3 = null;
                }

                // sLine2 is null when the string is shorter than 32 characters; the exception is
                // caught and the parse returns false.
                int CommaLoc = sLine2.IndexOf(',');
                if (CommaLoc != -1)
                {
                    string FwVer = sLine2.Substring(CommaLoc + 1);
                    sLine2 = sLine2.Substring(0, CommaLoc);
                    MainFW = FwVer;
                }

                if (sLine3 != null && sLine3.Length > 0)
                {
                    CommaLoc = sLine3.IndexOf(',');
                    if (CommaLoc != -1)
                    {
                        string FwVer = sLine3.Substring(CommaLoc + 1);
                        sLine3 = sLine3.Substring(0, CommaLoc);
                        BootFW = FwVer;
                    }
                }
                else
                {
                    // A missing bootloader field is stored as "NOT_PRESENT" with version 0.
                    sLine3 = "NOT_PRESENT";
                    BootFW = "0";
                }

                LegacyDeviceIdentity MyLegacyIdentity = LegacyIdentity.IdentifyFromDevicePartNumber(sLine1);

                if (MyLegacyIdentity != null)
                {
                    Device.IdentityInfo.Name = MyLegacyIdentity.DeviceName;
                    Device.IdentityInfo.Family = MyLegacyIdentity.Family;
                }
                else
                {
                    Device.IdentityInfo.Name = "Other Torridon Device";
                    Device.IdentityInfo.Family = "Torridon System";
                }

                Device.IdentityInfo.PartNumber = sLine1;

                Device.IdentityInfo.FirmwareNumber = sLine2;
                Device.IdentityInfo.FirmwareVer = Convert.ToDecimal(MainFW, CultureInfo.GetCultureInfo("en"));
                Device.IdentityInfo.BootloaderNumber = sLine3;
                Device.IdentityInfo.BootloaderVer = Convert.ToDecimal(BootFW, CultureInfo.GetCultureInfo("en"));

                Device.IdentityInfo.FpgaNumbers.Clear();                
            }
            catch
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Parses fixed 16-character blocks in order: bootloader "number,version", then firmware,
        /// then an optional part-serial block.
        /// </summary>
        private bool ParseStandardUsbBootIdn(string IdentityStr, AttachedDevice Device)
        {
            bool Success = false;
            LegacyDeviceIdentity MyLegacyIdentity = null;

            try
            {
                int DataLength = 16;
                string StrData;
                int DataStart;

                if (IdentityStr.Length < 16)
                    DataLength = IdentityStr.Length;
                
                if(DataLength > 0)
                {
                    StrData = IdentityStr.Substring(0, DataLength);


                    if (StrData[0] != '\0' && StrData.Trim().Length > 0)
                    {
                        DataStart = StrData.IndexOf(',');

                        if (DataStart != -1)
                        {
                            if (StrData[0] != 'Q')
                                Device.IdentityInfo.BootloaderNumber = "QTL" + StrData.Substring(0, DataStart);
                            else
                                Device.IdentityInfo.BootloaderNumber = StrData.Substring(0, DataStart);

                            // The version runs from after the comma up to the block's last
                            // character, e.g. "ABC,1.5x" gives "1.5".
                            Device.IdentityInfo.BootloaderVer = Convert.ToDecimal(IdentityStr.Substring(DataStart + 1, StrData.Length - DataStart - 2).Trim(), CultureInfo.GetCultureInfo("en"));
                        }
                        else
                        {
                            if (StrData[0] != 'Q')
                                Device.IdentityInfo.BootloaderNumber = "QTL" + StrData.Substring(0, DataLength).Trim();
                            else
                                Device.IdentityInfo.BootloaderNumber = StrData.Substring(0, DataLength).Trim();
                        }
                    }
                    else
                    {
                        Device.IdentityInfo.BootloaderNumber = "NOT_PRESENT";
                        Device.IdentityInfo.BootloaderVer = 0;
                    }

                    // Each block is removed once parsed, so the next block starts at index 0.
                    IdentityStr = IdentityStr.Remove(0, DataLength);
                }

                DataLength = 16;
                if (IdentityStr.Length < 16)
                    DataLength = IdentityStr.Length;

                if (DataLength > 0)
                {
                    StrData = IdentityStr.Substring(0, DataLength);

                    if (StrData[0] != '\0' && StrData.Trim().Length > 0)
                    {
                        DataStart = StrData.IndexOf(',');

                        if (DataStart != -1)
                        {
                            Device.IdentityInfo.FirmwareNumber = StrData.Substring(0, DataStart);

                            Device.IdentityInfo.FirmwareVer = Convert.ToDecimal(StrData.Substring(DataStart + 1, StrData.Length - DataStart - 2).Trim(), CultureInfo.GetCultureInfo("en"));
                        }
                        else
                        {
                            Device.IdentityInfo.FirmwareNumber = "NOT_VALID";
                            Device.IdentityInfo.FirmwareVer = 0;
                        }
                    }
                    else
                    {
                        Device.IdentityInfo.FirmwareNumber = "NOT_PRESENT";
                        Device.IdentityInfo.FirmwareVer = 0;
                    }

                    IdentityStr = IdentityStr.Remove(0, DataLength);
                }

                if (Device.IdentityInfo.PartNumber != null && Device.IdentityInfo.PartNumber != "NOT_PRESENT")
                {
                    MyLegacyIdentity = LegacyIdentity.IdentifyFromDevicePartNumber(Device.IdentityInfo.PartNumber);
                }
                else if (Device.IdentityInfo.FirmwareNumber != null && Device.IdentityInfo.FirmwareNumber != "NOT_PRESENT")
                {
                    MyLegacyIdentity = LegacyIdentity.IdentifyFromDeviceFwNumber(Device.IdentityInfo.FirmwareNumber);
                }

                if (MyLegacyIdentity != null)
                {
                    Device.IdentityInfo.Family = MyLegacyIdentity.Family;
                    Device.IdentityInfo.Name = MyLegacyIdentity.DeviceName;
                    Device.IdentityInfo.PartNumber = MyLegacyIdentity.PartNumber;
                }

                //If we find the 'QTLXXXX-XXXX' part number in the following block, use that instead...
                String IE = IdentityStr.Substring(0, Math.Min(16, IdentityStr.Length)).Trim();
                if(IE.Length > 0 && IE[0] != '\0')
                {
                    int i = IE.LastIndexOf('-');
                    Device.IdentityInfo.PartNumber = "QTL" + IE.Substring(0, i);
                    Device.IdentityInfo.SerialNumber = IE.Trim(new char[] { '\0' });
                }

                Success = true;
            }
            catch (Exception)
            {
                Success = false;
            }

            // On failure the identity is set to null, not restored.
            if (Success == false)
                Device.IdentityInfo = null;

            return Success;
        }

        /// <summary>
        /// Called from a shared connection from before..
        /// </summary>
        /// <param name="Device"></param>
        private void DeviceDiscovered(AttachedDevice Device)
        {
            lock (mAttachedDevicesLock)
            {
                AttachedDevice ExistingDevice = null;

                //First try matching connection signature for a perfect match, obvs thios could fall foul of controllers where we conjure
                //them up out of ale ven in unit testing...
                ExistingDevice = DeviceWithMatchingConnection(Device);
                //On a failure to find connection info, let's match on the more concrete signature ID..
                if (ExistingDevice == null)
                {
                    ExistingDevice = DeviceWithIdentity(Device.IdentityInfo);

                    //And be careful on controller children - don't wreck control settings on a device with the same serial 
                    //number as we might get the wrong one, causing horrible lockup, deadlocks and all manner of weirdness!!
                    if ((ExistingDevice != null) && (ExistingDevice.IsControllerSubDevice ^ Device.IsControllerSubDevice))
                    {
                        ExistingDevice = null;
                    }
                }

                if (ExistingDevice != null)
                {
                    //See if any of our new ones fit.
                    ExistingDevice.IdentityInfo.Merge(Device.IdentityInfo);
                    ExistingDevice.ConnectionSignature.Merge(Device.ConnectionSignature);

                    if (!ExistingDevice.IdentityInfo.HasBeenIdentified && mForceIdentification)
                    {
                        IdentifyDevice(ExistingDevice);
                    }

                    //Then we'll add any other connection types back to the known list and inform createEntry that we need to redraw, basically
                    bool NewConnectionFound = false;
                    ConnectionsChangedEventArgs eConns = new ConnectionsChangedEventArgs(ExistingDevice,mCurrentScanId);

                    foreach (KeyValuePair<EnumeratedDeviceTarget.CommsType, EnumeratedDeviceTarget> Connection in Device.AvailableConnectionTypes)
                    {
                        EnumeratedDeviceTarget.CommsType CommTarget = Connection.Key;
                        EnumeratedDeviceTarget MyTarget = Connection.Value;
                        
                        //Were there new connections discovered, that the existing info didn't know about? 
                        //E.g. USB + ethernet, Serial + ethernet, etc.
                        if (!ExistingDevice.AvailableConnectionTypes.ContainsKey(CommTarget))
                        {
                            NewConnectionFound = true;
                            eConns.ConnectionAdded(MyTarget);
                        }

                        switch (CommTarget)
                        {
                            case EnumeratedDeviceTarget.CommsType.Usb:
                                ExistingDevice.AddFormOfCommunication(MyTarget);
                                ExistingDevice.UsbConnectionType = Device.UsbConnectionType;
                                break;

                            case EnumeratedDeviceTarget.CommsType.Serial:
                                ExistingDevice.AddFormOfCommunication(MyTarget);
                                break;

                            case EnumeratedDeviceTarget.CommsType.Rest:
                                ExistingDevice.AddFormOfCommunication(MyTarget);
                                break;

                            case EnumeratedDeviceTarget.CommsType.Tcp:
                                ExistingDevice.AddFormOfCommunication(MyTarget);
                                break;

                            case EnumeratedDeviceTarget.CommsType.Telnet:
                                ExistingDevice.AddFormOfCommunication(MyTarget);
                                break;
                        }
                    }

                    //Parsed everything, re-order connections and inform..
                    if (NewConnectionFound)
                    {
                        // Sorting is done only when a new connection was found, and it follows
                        // mConnectionPreferenceOrder.
                        ExistingDevice.AvailableConnectionTypes = SortDeviceConnectionTypes(ExistingDevice.AvailableConnectionTypes);
                        OnDeviceConnectionsChanged(eConns);
                    }
                }
                else
                {
                    //We have a new device, so new order the connection hash and push it on (but fail on the safe side if something was way off...
                    Device.AvailableConnectionTypes = SortDeviceConnectionTypes(Device.AvailableConnectionTypes);
                    // A device with no connection left after sorting is not added and raises no
                    // event.
                    if (Device.AvailableConnectionTypes.Count < 1)
                    {
                        //Gonna get upsetting here if we try and weird diassociate stuff - seems like a UDP timeout to identify really shouldn't yield an error...
                        Trace.TraceInformation("LocateDevices.DeviceDiscovered: UDP identified device reported NO connection types available!");
                        return;
                    }
                        

                    ConnectionsChangedEventArgs eConns = new ConnectionsChangedEventArgs(Device, mCurrentScanId);

                    if (!Device.IdentityInfo.HasBeenIdentified && mForceIdentification)
                    {
                        IdentifyDevice(Device);
                    }
                    
                    if (Device.AvailableConnectionTypes.ContainsKey(EnumeratedDeviceTarget.CommsType.ArrayController))
                    {
                        // ParentDevice must be set for any device reached through an array
                        // controller.
                        Device.ParentDevice.NumberOfSubDevices++;
                    }

                    foreach (EnumeratedDeviceTarget MyTarget in Device.AvailableConnectionTypes.Values)
                    {
                        eConns.ConnectionAdded(MyTarget);
                    }

                    if (Device.IdentityInfo.PartOfMultiDeviceEnclosure)
                    {
                        //We need to find the enclosure (if we know) or create a virtual one with the serial number.
                        AttachedDevice Enclosure = FindEnclosure(Device.IdentityInfo);

                        // When the enclosure has not been seen yet a virtual one with no
                        // connections is added, so its modules have a parent.
                        if (Enclosure == null)
                        {
                            Enclosure = new AttachedEnclosure(Device);
                            Enclosure.AvailableConnectionTypes = new ConcurrentDictionary<EnumeratedDeviceTarget.CommsType, EnumeratedDeviceTarget>();
                            // The enclosure is inserted before its module so FindNewPosition can
                            // find its position.
                            InsertDevice(Enclosure);
                        }

                        Device.ParentDevice = Enclosure;
                    }

                    InsertDevice(Device);

                    OnNewDeviceFound(Device, eConns);
                }
            }
        }

        /// <summary>
        /// Handle list insertions properly by being aware of potential new sub devices (needing parents) and position priorities!
        /// </summary>
        /// <param name="Device"></param>
        private void InsertDevice(AttachedDevice Device)
        {
            //Make it threadsafe..
            lock (mAttachedDevicesLock)
            {
                int InsertPosition = FindNewPosition(Device);

                mAttachedDevices.Insert(InsertPosition, Device);
            }
        }

        /// <summary>
        /// Find out any sub devices attached to this device...
        /// </summary>
        /// <param name="ParentDevice">Find attached sub devices for this device.</param>
        /// <returns>Array of attached sub devices</returns>
        public AttachedDevice[] FindChildren(AttachedDevice ParentDevice)
        {
            List<AttachedDevice> ChildDevices = new List<AttachedDevice>();
            lock (mAttachedDevicesLock)
            {
                foreach (AttachedDevice ChildDevice in mAttachedDevices)
                {
                    // Children are matched by the parent's identity object reference, not by
                    // serial number.
                    if (ChildDevice.ParentDevice != null && ChildDevice.ParentDevice.IdentityInfo == ParentDevice.IdentityInfo)
                    {
                        ChildDevices.Add(ChildDevice);
                    }
                }

                return ChildDevices.ToArray();
            }
        }

        /// <summary>
        /// Find a matching connection signature for a given device
        /// </summary>
        /// <param name="OriginalDevice">Device with connections to look for</param>
        /// <returns>The known device with a matching connection, or null.</returns>
        public AttachedDevice DeviceWithMatchingConnection(AttachedDevice OriginalDevice)
        {            
            AttachedDevice ConnectionMatch = null;

            lock (mAttachedDevicesLock)
            {           

                //Check if there's an identical CS entry first...
                foreach (AttachedDevice DDevice in mAttachedDevices)
                {
                    // Signatures are compared with ==, which may be an overloaded equality on the
                    // signature type.
                    if (DDevice.ConnectionSignature == OriginalDevice.ConnectionSignature)
                    {
                        return DDevice;
                    }
                }
            }

            foreach (KeyValuePair<EnumeratedDeviceTarget.CommsType, EnumeratedDeviceTarget> Connection in OriginalDevice.AvailableConnectionTypes)
            {
                if (Connection.Key == EnumeratedDeviceTarget.CommsType.ArrayController)
                {
                    //We need to find the 'real' array controller first to seek children properly...  
                    //It's easy to identifu children arriving out of order with this and CS since sometimes the controller we have is actually the wrong choice
                    if (OriginalDevice.ParentDevice == null)
                    {
                        throw new Exception(OriginalDevice.IdentityInfo.SerialNumber + " is connected through an Array Controller that cannot be identified");
                    }

                    ConnectionMatch = DeviceWithConnection(OriginalDevice.AvailableConnectionTypes[EnumeratedDeviceTarget.CommsType.ArrayController], OriginalDevice.ParentDevice.IdentityInfo.SerialNumber);
                    
                    if (ConnectionMatch != null)
                        return ConnectionMatch;
                }
                else if (Connection.Key != EnumeratedDeviceTarget.CommsType.FixtureHub)
                {
                    ConnectionMatch = DeviceWithConnection(Connection.Value);

                    if (ConnectionMatch != null)
                    {
                        return ConnectionMatch;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Pure 'Let's see if we know about this one already' function - somewhere we can tail off into without a brain
        /// if the answer is no, it's not found anything.  Just kinda ends in general..
        /// </summary>
        /// <param name="Connection">New comm.</param>
        /// <returns>A device pointer if one is known, otherwise null.</returns>
        private AttachedDevice DeviceWithConnection(EnumeratedDeviceTarget Connection, string ParentSerialNumber = null)
        {
            lock (mAttachedDevicesLock)
            {
                foreach (AttachedDevice Device in mAttachedDevices)
                {
                    if (Device.AvailableConnectionTypes.ContainsKey(Connection.DeviceComms))
                    {
                        EnumeratedDeviceTarget DeviceConnection = Device.AvailableConnectionTypes[Connection.DeviceComms];

                        switch (Connection.DeviceComms)
                        {
                            case EnumeratedDeviceTarget.CommsType.Usb:
                                if (DeviceConnection.UsbPath == Connection.UsbPath)
                                    return Device;
                                break;

                            case EnumeratedDeviceTarget.CommsType.Serial:
                                if (DeviceConnection.SerialPort == Connection.SerialPort)
                                    return Device;
                                break;

                            case EnumeratedDeviceTarget.CommsType.Rest:
                            case EnumeratedDeviceTarget.CommsType.Telnet:
                            case EnumeratedDeviceTarget.CommsType.Tcp:
                                if (DeviceConnection.EthernetPath == Connection.EthernetPath)
                                    return Device;
                                break;

                            case EnumeratedDeviceTarget.CommsType.ArrayController:
                                if (ParentSerialNumber == null)
                                {
                                    throw new Exception("The array controller for the device at port " + Connection.Address + " cannot be found");
                                }

                                // Slot numbers repeat across controllers, so the parent serial is
                                // needed to tell children apart.
                                if (DeviceConnection.Address == Connection.Address && Device.ParentDevice.IdentityInfo.SerialNumber == ParentSerialNumber)
                                    return Device;
                                break;
                        }
                    }
                }

                return null;
            }
        }


        public AttachedDevice DeviceWithConnection(EnumeratedDeviceTarget.CommsType Type, string Path, string ParentSerialNumber = null)
        {
            lock (mAttachedDevicesLock)
            {
                foreach (AttachedDevice Device in mAttachedDevices)
                {
                    if (Device.AvailableConnectionTypes.ContainsKey(Type))
                    {
                        EnumeratedDeviceTarget DeviceConnection = Device.AvailableConnectionTypes[Type];

                        switch (Type)
                        {
                            case EnumeratedDeviceTarget.CommsType.Usb:
                            {
                                if (DeviceConnection.UsbPath == Path)
                                    return Device;
                                break;
                            }
                            case EnumeratedDeviceTarget.CommsType.Serial:
                            {
                                if (DeviceConnection.SerialPort == Path)
                                    return Device;
                                break;
                            }
                            case EnumeratedDeviceTarget.CommsType.Rest:
                            case EnumeratedDeviceTarget.CommsType.Telnet:
                            case EnumeratedDeviceTarget.CommsType.Tcp:
                            {
                                if (DeviceConnection.EthernetPath == Path)
                                    return Device;
                                break;
                            }
                            case EnumeratedDeviceTarget.CommsType.ArrayController:
                            {
                                if (ParentSerialNumber == null)
                                {
                                    throw new Exception("The array controller for the device at port " + Path + " cannot be found");
                                }

                                if (DeviceConnection.Address == Path && Device.ParentDevice.IdentityInfo.SerialNumber == ParentSerialNumber)
                                    return Device;
                                break;
                            }
                        }
                    }
                }

                return null;
            }
        }


        /// <summary>
        /// Another helpful lookup call to find out what device we think this connection is read on...
        /// </summary>
        /// <param name="IpAddress">IP address for the ethernet device</param>
        /// <returns>Known device instance with this IP address, or null.</returns>
        private AttachedDevice DeviceWithIpAddress(string IpAddress)
        {
          
            AttachedDevice FoundDevice = null;
            lock (mAttachedDevicesLock)
            {
                // If several devices share the address, whichever parallel iteration writes last
                // is returned.
                Parallel.ForEach(mAttachedDevices, Device =>
                {
                    foreach (KeyValuePair<EnumeratedDeviceTarget.CommsType, EnumeratedDeviceTarget> Connection in Device.AvailableConnectionTypes)
                    {
                        if (Connection.Value.EthernetPath != null && Connection.Value.EthernetPath == IpAddress)
                        {
                            FoundDevice = Device;
                            return;
                        }
                    }
                });
            }

            return FoundDevice;
        }

        /// <summary>
        /// Find a device that exactly matches a device id.  The DeviceIdentity class has overloaded equals so we 
        /// can check this easily in the loop...
        /// </summary>
        /// <param name="Target">Device identity to lookup</param>
        /// <returns>AttachedDevice instance or null</returns>
        public AttachedDevice DeviceWithIdentity(DeviceIdentity Target)
        {
            lock (mAttachedDevicesLock)
            {
                foreach (AttachedDevice Device in mAttachedDevices)
                {
                    if (Device.IdentityInfo.Equals(Target))
                    {
                        return Device;
                    }
                }
                
                return null;
            }
        }

        /// <summary>
        /// Find an enclosure by looking for the target identity in the attached devices list
        /// </summary>
        /// <param name="Child">Child device</param>
        /// <returns>AttachedDevice instance or null</returns>
        public AttachedDevice FindEnclosure(DeviceIdentity Child)
        {
            lock (mAttachedDevicesLock)
            {
                foreach (AttachedDevice Device in mAttachedDevices)
                {
                    if (Device.IdentityInfo.PrimarySerialNumber == Child.EnclosureSerialNumber)
                    {
                        return Device;
                    }
                }

                return null;
            }
        }



        
        /// <summary>
        /// Switcheroo function to find the position a given device should live in - in terms of sub device identification
        /// </summary>
        /// <param name="Device"></param>
        /// <returns></returns>
        private int FindNewPosition(AttachedDevice Device)
        {
            //Device we're trying to insert IS a child - so try and insert is at the position the parent thinks is appropriate
            if (Device.ParentDevice != null && Device.ParentDevice.IsFixtureHub == false)
            {
                // Children go right after their parent; an enclosure goes after the parent's
                // existing children.
                int ParentPosition = DevicePosition(Device.ParentDevice);
                AttachedDevice[] Children = FindChildren(Device.ParentDevice);

                if (Device.IsEnclosure)
                {
                    // E.g. parent at index 3 with two children gives index 6.
                    return (ParentPosition + Children.Length + 1);
                }
                else if (Device.IsControllerSubDevice)
                {
                    for (int i = 0; i < Children.Length; i++)
                    {
                        // Controller children are ordered by slot address as a string compare, so
                        // "10" comes before "2".
                        if (Device.DeviceTarget.Address.CompareTo(Children[i].DeviceTarget.Address) < 0)
                        {
                            return (ParentPosition + i + 1);
                        }
                    }
                }
                else
                {
                    for (int i = 0; i < Children.Length; i++)
                    {
                        // Enclosure modules are ordered by EnclosurePosition in the same string
                        // order.
                        if (Device.IdentityInfo.EnclosurePosition.CompareTo(Children[i].IdentityInfo.EnclosurePosition) < 0)
                        {
                            return (ParentPosition + i + 1);
                        }
                    }
                }

                return (ParentPosition + Children.Length + 1);
            }
            else if (Device.IsController || Device.IsEnclosure || Device.IsFixtureHub)
            {
                // A parent added after its children is placed before its first child.
                int FirstChild = -1;

                lock (mAttachedDevicesLock)
                {
                    for (int i = 0; i < mAttachedDevices.Count; i++)
                    {                    
                        if (mAttachedDevices[i].ParentDevice != null && mAttachedDevices[i].ParentDevice == Device)
                        {
                            FirstChild = i;
                            break;
                        }
                    }

                    if (FirstChild > -1)
                        return FirstChild;
                }
            }            

            // Read outside the lock, so callers hold mAttachedDevicesLock while inserting.
            return mAttachedDevices.Count;
        }


        /// <summary>
        /// Override the connection order based on preferences defined in these source.  This is a quick and dirty decision tree so we can call
        /// sort to put preferred items at the back of the hash list.
        /// </summary>
        /// <param name="Comm1"></param>
        /// <param name="Comm2"></param>
        /// <returns></returns>
        private bool CompareConnections(EnumeratedDeviceTarget.CommsType Comm1, EnumeratedDeviceTarget.CommsType Comm2)
        {
            int Comm1P = int.MaxValue;
            int Comm2P = int.MaxValue;

            for (int i = 0; i < mConnectionPreferenceOrder.Length; i++)
            {
                if(mConnectionPreferenceOrder[i] == Comm1)
                    Comm1P = i;

                if(mConnectionPreferenceOrder[i] == Comm2)
                    Comm2P = i;
            }

            return (Comm1P < Comm2P);
        }
        
        /// <summary>
        /// Reorders connection hash by order of decner
        /// </summary>
        /// <param name="Connections"></param>
        /// <returns></returns>
        private ConcurrentDictionary<EnumeratedDeviceTarget.CommsType, EnumeratedDeviceTarget> SortDeviceConnectionTypes(ConcurrentDictionary<EnumeratedDeviceTarget.CommsType, EnumeratedDeviceTarget> Connections)
        {
            ConcurrentDictionary<EnumeratedDeviceTarget.CommsType, EnumeratedDeviceTarget> NewConnections = new ConcurrentDictionary<EnumeratedDeviceTarget.CommsType, EnumeratedDeviceTarget>();

            // Connection types not in mConnectionPreferenceOrder are dropped when an order is set.
            if (mConnectionPreferenceOrder != null)
            {
                foreach (EnumeratedDeviceTarget.CommsType Comm in mConnectionPreferenceOrder)
                {
                    if (Connections.ContainsKey(Comm))
                        NewConnections.TryAdd(Comm, Connections[Comm]);
                }                
            }
            else
            {
                foreach (KeyValuePair<EnumeratedDeviceTarget.CommsType, EnumeratedDeviceTarget> MyConnection in Connections)
                {
                    NewConnections.TryAdd(MyConnection.Key, MyConnection.Value);
                }
            }

            return NewConnections;
        }


        /// <summary>
        /// Given a USB device and path, see if we can find info about a connected Renmeza device
        /// </summary>
        /// <param name="Paths">USB device path and port</param>
        /// <returns>A device target, so the next USB parser can build up some more info</returns>
        private EnumeratedDeviceTarget LocateUsbTargets(KeyValuePair<string,string> Paths)
        {   
            EnumeratedDeviceTarget NewDevice = new EnumeratedDeviceTarget();
            NewDevice.DeviceComms = EnumeratedDeviceTarget.CommsType.Usb;
            NewDevice.UsbPath = Paths.Key;
            NewDevice.DevicePath = Paths.Key;
            return NewDevice;
        }

        /// <summary>
        /// Simply call 'version' on the serial port and a Renmeza device should respond..
        /// </summary>
        /// <param name="ComPort">COM port name we found</param>
        /// <returns>EnumeratedDeviceTarget instance to say "yes there is a serial device here", null on failure to identify as a Renmeza device..</returns>
        private EnumeratedDeviceTarget LocateSerialTargets(string ComPort)
        {
            UsartComms Usart = null;
            // The general lock stops any identify from using the port while it is probed.
            using (new LockDeviceCommunications(null, "Thread " + Thread.CurrentThread.ManagedThreadId + " Locate Serial:" + ComPort))
                try
                {
                    Usart = new UsartComms(ComPort, false, mSerialTimeout);

                    Usart.OpenPort();

                    if (Usart.CheckComms())
                    {
                        SynchronousResponseReader Reply = Usart.RunCommand("version");
                        List<String> VersionString = Reply.TerminalResponse;
                        // Only a reply whose first line contains "Firmware Version" counts as a
                        // module.
                        if (Reply.Success && VersionString[0].Contains("Firmware Version"))
                        {
                            EnumeratedDeviceTarget NewDevice = new EnumeratedDeviceTarget();
                            NewDevice.DeviceComms = EnumeratedDeviceTarget.CommsType.Serial;
                            NewDevice.SerialPort = ComPort;
                            NewDevice.DevicePath = ComPort;
                            return NewDevice;
                        }
                    }
                }
                catch (Exception) { }
                finally
                {
                    if (Usart != null)
                    {
                        Usart.Close();
                    }
                }
            return null;
        }


        /// <summary>
        /// Given a IP address see if we have a Renmeza device awaiting us
        /// </summary>
        /// <param name="IpAddress">Single IP address which responded to a Renmeza ping</param>
        /// <returns>AttachedDevice, containing ethernet connection information for the serial number, and null for a failure to identify</returns>
        private AttachedDevice LocateEthernetDevice(string IpAddress, IpAddressInfo Info)
        {
            //Device will try CS, and localnetwork, both of which are ethernet connection types.  They will reference the delcared set of ethernet class connections though...
            List<EnumeratedDeviceTarget> NewTargets = new List<EnumeratedDeviceTarget>();

            //We're in a no-op state here until we have a connection defined...  We don't actually _connect_ here, because if we find
            //a CS entry already being talked to by the host (which might be on a different development machine,) we don't have a choice to put exclusion zones
            //in the serial number setting and working time..  We just fan back an active but not confirmed to be responding entry which when we come
            //to de-enumerate we ignore since we can see a callback was still  being triggered
            bool Indeterminate = true;
            bool DevicesFound = false;  //Are there any connections at all?
            AttachedDevice EthernetDevice = new AttachedDevice(getOpenParameters());
            EthernetDevice.UsbTimeout = mUsbTimeout;
            EthernetDevice.SerialTimeout = mSerialTimeout;
            EthernetDevice.LanTimeout = mLanTimeout;

            EthernetDevice.ConnectionSignature.IpAddress = IpAddress;

            //Get the IP Address object we need to do our pings...
            IPAddress AbsoluteAddress = null;

            //Well, make them anyway..
            Ping SimpleIp = null;
            // A device is reported only after every step passes: the name resolves, the host
            // answers ping, then either unicast UDP answers or a TCP-style transport identifies.
            PingReply NetBiosPong = null;
            bool PingResponded;

            try
            {
                // The first resolved address is used; a name that does not resolve gives null
                // without probing.
                AbsoluteAddress = Dns.GetHostAddresses(IpAddress)[0];
            }
            catch
            {
                Trace.TraceInformation("LocateDevices.LocateEthernetDevice: address cannot be resolved: " + IpAddress);
                return null;
            }

            //Do a ping check on the host
            try
            {
                SimpleIp = new Ping();

                lock (mPingLock)
                {
                    NetBiosPong = SimpleIp.Send(AbsoluteAddress);
                }

                PingResponded = (NetBiosPong.Status == IPStatus.Success);
            }
            catch (System.NotSupportedException)
            {
                //Something *might* happen here on linux where raw pings suck...
                PingResponded = true;
            }
            catch
            {
                PingResponded = false;
            }

            if (!PingResponded)
            {
                Trace.TraceInformation("LocateDevices.LocateEthernetDevice: No ping response: " + AbsoluteAddress.ToString());
                return null;    //Early response for failure to talk to the host at all...
            }

            //We don't want to go on and even consider real connection targets in the threaded way if we can detect UDP stuff works..
            if (mUdpEnabled && !mUdpBroadcastWorking && Info.SupportsUdp != UdpSupported.No)
            {
                if (mUdp.UdpClient == null)
                {
                    AttachedDevice UdpDevice = LocateUdpDevice(AbsoluteAddress);

                    if (UdpDevice != null)
                        return UdpDevice;

                    Trace.TraceInformation("LocateDevices.LocateEthernetDevice: No UDP response: " + AbsoluteAddress.ToString());
                }
            }

            // Without cached connection types every type in mConnectionPreferenceOrder is probed,
            // or every ethernet type when no order has been set.
            if (Info.Connections.Count < 1)
            {
                List<EnumeratedDeviceTarget.CommsType> Connections = new List<EnumeratedDeviceTarget.CommsType>();
                
                foreach (EnumeratedDeviceTarget.CommsType ConnectionDestination in mConnectionPreferenceOrder ?? new EnumeratedDeviceTarget.CommsType[] { EnumeratedDeviceTarget.CommsType.Tcp, EnumeratedDeviceTarget.CommsType.Rest, EnumeratedDeviceTarget.CommsType.Telnet })
                {
                    // After the first transport answers, the rest are only checked through
                    // ConnectionExists instead of opening their own probe.
                    if (DevicesFound)
                    {
                        EnumeratedDeviceTarget NewDevice = new EnumeratedDeviceTarget();

                        NewDevice.EthernetPath = IpAddress;
                        NewDevice.DevicePath = IpAddress;
                        NewDevice.DeviceComms = ConnectionDestination;

                        // The comms type has to be set before ConnectionExists is called.
                        if (EthernetDevice.ConnectionExists(NewDevice))
                        {
                            NewDevice.LastScanDetected = mEthernetScanCounter;
                            NewTargets.Add(NewDevice);
                            Connections.Add(ConnectionDestination);
                        }
                        continue;
                    }
                    
                    switch (ConnectionDestination)
                    {
                        case EnumeratedDeviceTarget.CommsType.Rest:
                            {
                                foreach (EnumeratedDeviceTarget Target in LocateRestTargets(IpAddress))
                                {
                                    Target.LastScanDetected = mEthernetScanCounter;
                                    NewTargets.Add(Target);
                                    Connections.Add(ConnectionDestination);
                                    DevicesFound = true;
                                }                                
                                break;
                            }
                        case EnumeratedDeviceTarget.CommsType.Tcp:
                            {
                                foreach (EnumeratedDeviceTarget Target in LocateTcpTargets(IpAddress))
                                {
                                    Target.LastScanDetected = mEthernetScanCounter;
                                    NewTargets.Add(Target);
                                    Connections.Add(ConnectionDestination);
                                    DevicesFound = true;
                                }                                
                                break;
                            }
                        case EnumeratedDeviceTarget.CommsType.Telnet:
                            {
                                foreach (EnumeratedDeviceTarget Target in LocateTelnetTargets(IpAddress))
                                {
                                    Target.LastScanDetected = mEthernetScanCounter;
                                    NewTargets.Add(Target);
                                    Connections.Add(ConnectionDestination);
                                    DevicesFound = true;
                                }
                                break;
                            }
                    }
                }

                // The found types are cached, so the next scan of this address probes only those
                // types.
                Info.Connections = Connections;
            }
            else
            {
                foreach (EnumeratedDeviceTarget.CommsType CommType in Info.Connections)
                {
                    if (DevicesFound)
                    {
                        EnumeratedDeviceTarget NewDevice = new EnumeratedDeviceTarget();

                        NewDevice.EthernetPath = IpAddress;
                        NewDevice.DevicePath = IpAddress;
                        NewDevice.DeviceComms = CommType;

                        if (EthernetDevice.ConnectionExists(NewDevice))
                        {
                            NewDevice.LastScanDetected = mEthernetScanCounter;
                            NewTargets.Add(NewDevice);
                            Info.Connected = true;                            
                        }
                        continue;
                    }
                    
                    switch (CommType)
                    {
                        case EnumeratedDeviceTarget.CommsType.Rest:
                            {
                                foreach (EnumeratedDeviceTarget Target in LocateRestTargets(IpAddress))
                                {
                                    Target.LastScanDetected = mEthernetScanCounter;
                                    NewTargets.Add(Target);
                                    Info.Connected = true;
                                    DevicesFound = true;
                                }
                                break;
                            }
                        case EnumeratedDeviceTarget.CommsType.Tcp:
                            {
                                foreach (EnumeratedDeviceTarget Target in LocateTcpTargets(IpAddress))
                                {
                                    Target.LastScanDetected = mEthernetScanCounter;
                                    NewTargets.Add(Target);
                                    Info.Connected = true;
                                    DevicesFound = true;
                                }
                                
                                break;
                            }
                        case EnumeratedDeviceTarget.CommsType.Telnet:
                            {
                                foreach (EnumeratedDeviceTarget Target in LocateTelnetTargets(IpAddress))
                                {
                                    Target.LastScanDetected = mEthernetScanCounter;
                                    NewTargets.Add(Target);
                                    Info.Connected = true;
                                    DevicesFound = true;
                                }
                                break;
                            }
                    }
                }
            }


            //We didn't get a hit with a UDP ping, so try and identify over the connections we found
            foreach (EnumeratedDeviceTarget Target in NewTargets)
            {
                if (Indeterminate == true)
                {
                    EthernetDevice.DeviceTarget = Target;
                    // Identify is tried twice on the same target before the target is recorded as
                    // failed.
                    if (IdentifyTerminalDevice(EthernetDevice, true))
                    {
                        if (EthernetDevice.AvailableConnectionTypes.Count == 0)
                            EthernetDevice.AddFormOfCommunication(Target);

                        //Exit early first time, cause we've found something..
                        Indeterminate = false;
                    }
                    else if (IdentifyTerminalDevice(EthernetDevice, true))
                    {
                        if (EthernetDevice.AvailableConnectionTypes.Count == 0)
                            EthernetDevice.AddFormOfCommunication(Target);
                       
                        //Exit early first time, cause we've found something..
                        Indeterminate = false;
                    }
                    else
                    {
                        lock (mFailedTargetsLock)
                        {
                            mFailedTargets.Add(Target);
                        }
                    }
                }
                else if (!EthernetDevice.AvailableConnectionTypes.ContainsKey(Target.DeviceComms))
                {
                    EthernetDevice.AddFormOfCommunication(Target);
                }
            }

            if (Indeterminate == false)
            {
                // The address must already be a key in mKnownIpAddresses or this throws; the scan
                // workers add every address before probing it.
                mKnownIpAddresses[IpAddress].SupportsUdp = UdpSupported.No;
                return EthernetDevice;
            }

            return null;
        }

        /// <summary>
        /// Given an IP address, try and get a UDP response - but return null on timeout after a short period
        /// </summary>
        /// <param name="AbsoluteAddress">IP Address to ping</param>
        /// <returns>An Attached Device instance for the found device, or null</returns>
        public AttachedDevice LocateUdpDevice(IPAddress AbsoluteAddress)
        {
            UdpState Udp = new UdpState();
            Udp.UdpClient = new UdpClient();
            // Receive gives up after the LAN timeout and throws SocketException, which the catch
            // turns into null.
            Udp.UdpClient.Client.ReceiveTimeout = (int)mLanTimeout;
            //Also only listen from the device we are about to address, so if we do get a response we know it's about this 
            //device...
            Udp.EP = new IPEndPoint(AbsoluteAddress, 30303);
            IPEndPoint ep = new IPEndPoint(IPAddress.Any, 0);
            Udp.UdpClient.Client.Bind(ep);
            Udp.UdpClient.EnableBroadcast = false;
            Udp.UdpClient.MulticastLoopback = false;

            try
            {
                string sThere = "Discovery: Who is out there?";
                byte[] ThereBytes = Encoding.ASCII.GetBytes(sThere);

                //To FAR address not net broadcast...
                Udp.UdpClient.Send(ThereBytes, ThereBytes.Length, new IPEndPoint(AbsoluteAddress, 30303));

                //No need for Async here, we shouldn't get anything but devices (we want the encodings, etc.)
                byte[] ReceivedContent = Udp.UdpClient.Receive(ref Udp.EP);

                return IdentifyEthernetDevice(ReceivedContent, Udp.EP.Address.ToString());
            }
            catch (SocketException)
            {
                //Failed to find a device, what a waste eh..?
                System.Diagnostics.Debug.Print("LocateDevices.LocateUdpDevice: No UDP response: " + AbsoluteAddress.ToString());
                return null;
            }
            finally
            {
                Udp.UdpClient.Close();
                Udp.UdpClient = null;
            }
        }


        /// <summary>
        /// Simple overload to fill in the TL:DR so we can catch all the paths without recording the openparameters everywhere
        /// </summary>
        /// <returns>Open prarms...</returns>
        protected OpenParameters getOpenParameters()
        {
            OpenParameters openParameters = null;

            if (locateParameters != null)
            {
                openParameters = locateParameters.openParameters;
            }

            return openParameters;
        }

        /// <summary>
        /// Create a ReST connection to a given LAN name or IP address, and check the device identifies as a Renmeza device
        /// </summary>
        /// <param name="RestName">IP Address or name</param>
        /// <returns>Device Target, for connection for FW ID</returns>
        public List<EnumeratedDeviceTarget> LocateRestTargets(string RestName)
        {
            RestComms Rest = null;
            List<EnumeratedDeviceTarget> foundDevices = new List<EnumeratedDeviceTarget>();

            using (new LockDeviceCommunications(null, "Thread " + Thread.CurrentThread.ManagedThreadId + " Locate ReST:" + RestName))
                try
                {
                    Rest = new RestComms(RestName, mLanTimeout, getOpenParameters());
                    Rest.OpenPort(); 

                    // The comms object is never null after its constructor; a failed open or probe
                    // shows up as an exception caught below.
                    if (Rest == null)
                    {
                        return foundDevices;
                    }

                    if (Rest.CheckComms())
                    {
                        try
                        {
                            SynchronousResponseReader Reply = Rest.RunCommand("version");
                            List<String> VersionString = Reply.TerminalResponse;

                             if (Reply.Success)
                            {
                                 if (VersionString[0].Contains("Firmware Version"))
                                 {
                                     string FoundIp = Rest.TargetIp.ToString();

                                     EnumeratedDeviceTarget MyFoundDevice = new EnumeratedDeviceTarget();
                                     MyFoundDevice.EthernetPath = FoundIp;
                                     MyFoundDevice.DevicePath = FoundIp;
                                     MyFoundDevice.DeviceComms = EnumeratedDeviceTarget.CommsType.Rest;
                                     // Each REST target gets its own copy of the open parameters,
                                     // or null when none were given.
                                     MyFoundDevice.openParameters = getOpenParameters()?.Clone();
                                     foundDevices.Add(MyFoundDevice);
                                 }
                                 else
                                     return foundDevices;
                             }
                             else
                                 return foundDevices;
                        }
                        catch
                        {
                            return foundDevices;
                        }
                    }
                    else
                        return foundDevices;
                }
                catch
                {
                    Rest = null;
                }
                finally
                {
                    if (Rest != null)
                    {
                        Rest.Close();
                    }
                }

            //ReST will fail close and fall through to this point at least once on Linux out the box..
            return foundDevices;
        }


        /// <summary>
        /// Create a TCP connection to a given LAN name or IP address, and check the device identifies as a Renmeza device
        /// </summary>
        /// <param name="TcpName">IP Address or name</param>
        /// <returns>Device Target, for connection for FW ID</returns>
        private List<EnumeratedDeviceTarget> LocateTcpTargets(string TcpName)
        {
            TCPComms Tcp = null;
            List<EnumeratedDeviceTarget> foundDevices = new List<EnumeratedDeviceTarget>();

            using (new LockDeviceCommunications(null, "Thread " + Thread.CurrentThread.ManagedThreadId + " Locate TCP:" + TcpName))
                try
                {
                    Tcp = new TCPComms(TcpName, -1, mLanTimeout);
                    Tcp.OpenPort();

                    if (Tcp == null)
                    {
                        return foundDevices;
                    }

                    if (Tcp.CheckComms())
                    {
                        SynchronousResponseReader Reply = Tcp.RunCommand("version");
                        List<String> VersionString = Reply.TerminalResponse;

                        if (Reply.Success)
                        {
                            if (VersionString[0].Contains("Firmware Version"))
                            {
                                string FoundIP = Tcp.TargetIp.ToString();
                                EnumeratedDeviceTarget MyFoundDevice = new EnumeratedDeviceTarget();
                                MyFoundDevice.EthernetPath = FoundIP;
                                MyFoundDevice.DevicePath = FoundIP;
                                MyFoundDevice.DeviceComms = EnumeratedDeviceTarget.CommsType.Tcp;
                                foundDevices.Add(MyFoundDevice);
                            }
                            else
                                return foundDevices;
                        }
                        else
                            return foundDevices;
                    }
                    else
                        return foundDevices;
                }
                catch
                {
                    Tcp = null;
                }
                finally
                {
                    if (Tcp != null)
                    {
                        Tcp.Close();
                    }
                }

            //TCP will *always* fail close and fall through to this point at least once on Linux out the box..                
            return foundDevices;
        }


        /// <summary>
        /// Create a telnet connection to a given LAN name or IP address, and check the device identifies as a Renmeza device
        /// </summary>
        /// <param name="TelnetName">IP Address or name</param>
        /// <returns>Device Target, for connection for FW ID</returns>
        private List<EnumeratedDeviceTarget> LocateTelnetTargets(string TelnetName)
        {
            TelnetComms Telnet = null;
            List<EnumeratedDeviceTarget> foundDevices = new List<EnumeratedDeviceTarget>();

            using (new LockDeviceCommunications(null, "Thread " + Thread.CurrentThread.ManagedThreadId + " Locate Telnet:" + TelnetName))
                try
                {
                    Telnet = new TelnetComms(TelnetName, 23, mLanTimeout);
                    if (Telnet == null)
                    {
                        return foundDevices;
                    }

                    if (!Telnet.OpenPort())
                    {
                        return foundDevices;
                    }

                    if (Telnet.CheckComms())
                    {
                        SynchronousResponseReader Reply = Telnet.RunCommand("version");
                        List<String> VersionString = Reply.TerminalResponse;

                        if (Reply.Success)
                        {
                            if (VersionString[0].Contains("Firmware Version"))
                            {
                                string FoundIP = Telnet.TargetIp.ToString();
                                EnumeratedDeviceTarget MyFoundDevice = new EnumeratedDeviceTarget();
                                MyFoundDevice.EthernetPath = FoundIP;
                                MyFoundDevice.DevicePath = FoundIP;
                                MyFoundDevice.DeviceComms = EnumeratedDeviceTarget.CommsType.Telnet;
                                foundDevices.Add(MyFoundDevice);
                            }
                            else
                                return foundDevices;
                        }
                        else
                            return foundDevices;
                    }
                    else
                        return foundDevices;
                }
                catch
                {
                    Telnet = null;
                }
                finally
                {
                    if (Telnet != null)
                    {
                        Telnet.Close();
                    }
                }

            //Telnet will *always* fail close and fall through to this point at least once on Linux out the box..                
            return foundDevices;

        }

        /// <summary>
        /// Given a device we know is a controller, we can interrogate the CS, and also make use of the Conf port.
        /// We want to find out what it is, and use a list of "known" sub module part numbers to populate.
        /// </summary>
        /// <param name="Controller">The controller we're in the middle of looking after..</param>
        /// <returns>A list of device targets, one for each slot the controller reports</returns>
        public List<EnumeratedDeviceTarget> LocateArraySubTargets(AttachedDevice Controller, bool CloseConnection)
        {
            List<EnumeratedDeviceTarget> foundModules = new List<EnumeratedDeviceTarget>();

            String Error = null;
            using (new LockDeviceCommunications(Controller.IdentityInfo.SerialNumber, "Thread " + Thread.CurrentThread.ManagedThreadId + " Locate Sub Devices"))
                try
                {
                    if (ConnectToDevice(Controller))
                    {
                        SynchronousResponseReader Reply = Controller.ExecuteTerminalCommand("conf:list:modules?");
                        List<String> ConfigList = Reply.TerminalResponse;

                        if (Reply.Success)
                        {
                            if (ConfigList != null && ConfigList.Count > 0)
                            {
                                // A reply starting with "FAIL" or a line without ':' records an
                                // error; lines of the form "slot:..." become one target each.
                                if (ConfigList[0].IndexOf("FAIL") == 0)
                                    Error = "conf:list:modules? command failed on " + Controller.IdentityInfo.PrimarySerialNumber;
                                else
                                {
                                    foreach (string SubDevice in ConfigList)
                                    {
                                        if (SubDevice.IndexOf("FAIL") == 0)
                                            Error = "conf:list:modules? contained a failure on " + Controller.IdentityInfo.PrimarySerialNumber;
                                        else
                                        {
                                            int i = SubDevice.IndexOf(':');
                                            if (i != -1)
                                            {
                                                string SlotNr = SubDevice.Substring(0, i);
                                                EnumeratedDeviceTarget SubDeviceTarget = new EnumeratedDeviceTarget();
                                                
                                                SubDeviceTarget.DeviceComms = EnumeratedDeviceTarget.CommsType.ArrayController;
                                                SubDeviceTarget.DevicePath = null;
                                                SubDeviceTarget.Address = SlotNr;
                                                foundModules.Add(SubDeviceTarget);
                                            }
                                            else
                                                Error = "conf:list:modules? contained an invalid response on " + Controller.IdentityInfo.PrimarySerialNumber;
                                        }
                                    }
                                }
                            }
                        }
                        else if (Reply.Error != "Invalid Response")
                        {
                            //There should always be at least one result - even if not supported returns this ("None") - 
                            //So blank result means there was an error..
                            Error = "No response for conf:list:modules? on " + Controller.IdentityInfo.PrimarySerialNumber;
                        }
                    }
                    else
                        Error = "Failed to open a " + Controller.DeviceTarget.DeviceComms.ToString() + " connection to " + Controller.IdentityInfo.PrimarySerialNumber;
                }
                finally
                {
                    if (!mKeepConnectionOpen)
                    {
                        if (CloseConnection)
                        {
                            Controller.CloseConnection();
                        }
                    }

                    if (Error != null)
                    {
                        // Errors are keyed by the controller's primary serial and read through
                        // ErrorForControllerScan.
                        mArrayControllerScansErrors.AddOrUpdate(Controller.IdentityInfo.PrimarySerialNumber, Error, (key, oldValue) => Error);
                    }
                }

            return foundModules;
        }

        /// <summary>
        /// Broadcast a UDP packet which actually is just a 30303 discovery packet, and then wait for responses..
        /// Listen to the port immediately to catch async returns, with starter events to see the packets.
        /// </summary>
        /// <returns>True if the broadcast was sent.</returns>
        public bool BroadcastUdpDiscoveryMessage()
        {
            if (mUdp.UdpClient != null)
            {
                //We have a previous client, close it down before starting again
                mUdp.UdpClient.Close();
                mUdp.UdpClient = null;
            }

            IPAddress BroadcastAddress = IPAddress.Parse("255.255.255.255");

            // Both flags must be on for a broadcast; otherwise nothing is sent and no receive is
            // pending.
            if (mUdpEnabled && mUdpBroadcastEnabled)
            {
                if (mUdp.UdpClient == null)
                {
                    mUdp.UdpClient = new UdpClient();
                    mUdp.UdpClient.Client.ReceiveTimeout = (int)mLanTimeout;
                    mUdp.EP = new IPEndPoint(BroadcastAddress, 30303);
                    IPEndPoint ep = new IPEndPoint(IPAddress.Any, 0);
                    mUdp.UdpClient.Client.Bind(ep);
                }

                mUdp.UdpClient.EnableBroadcast = true;
                mUdp.UdpClient.MulticastLoopback = false;
                // Receiving starts before the send so replies that come back quickly are not lost.
                mUdp.UdpClient.BeginReceive(new AsyncCallback(UdpPacketRecieved), mUdp);


                //We need to avoid out wierd broadcast extra addy crap..  semantics..
                string sThere = "Discovery: Who is out there?";
                Byte[] ThereBytes = Encoding.ASCII.GetBytes(sThere);
                mUdp.UdpClient.Send(ThereBytes, ThereBytes.Length, new IPEndPoint(BroadcastAddress, 30303));

                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Find the position of a device in the attached devices list
        /// </summary>
        /// <param name="Device">Device to look for.</param>
        /// <returns>Index of the device, or -1</returns>
        private int DevicePosition(AttachedDevice Device)
        {
            lock (mAttachedDevicesLock)
            {
                for (int i = 0; i < mAttachedDevices.Count; i++)
                {
                    // Position is found by serial number, so -1 means the device is not listed;
                    // FindNewPosition then starts from index 0.
                    if (mAttachedDevices[i].IdentityInfo.SerialNumber == Device.IdentityInfo.SerialNumber)
                    {
                        return i;
                    }
                }
            }

            return -1;
        }

        /// <summary>
        /// Try and remove a specific connectionz
        /// </summary>
        /// <param name="Device">Device to try and remove the connection from</param>
        /// <param name="Target">Target to look for</param>
        /// <returns>True if the connection was removed</returns>
        private bool TryRemoveConnection(AttachedDevice Device, EnumeratedDeviceTarget Target)
        {
            bool RemovedDevice = false;

            ConnectionsChangedEventArgs eConns = new ConnectionsChangedEventArgs(Device, mCurrentScanId);

            eConns.ConnectionLost(Target);

            lock (mAttachedDevicesLock)
            {
                switch (Target.DeviceComms)
                {
                    case EnumeratedDeviceTarget.CommsType.Usb:
                        {
                            // A connection is removed only if it was not seen in the current scan
                            // of its type; one still stamped current is kept.
                            if (Target.LastScanDetected < mUsbScanCounter)
                            {
                                lock (mKnownUsbPathsLock)
                                {
                                    mKnownUsbPaths.Remove(Target.UsbPath);
                                }

                                RemovedDevice = true;
                            }
                        } break;
                    case EnumeratedDeviceTarget.CommsType.Serial:
                        {
                            if (Target.LastScanDetected < mSerialScanCounter)
                            {
                                lock (mKnownSerialPortsLock)
                                {
                                    mKnownSerialPorts.Remove(Target.SerialPort);
                                }

                                RemovedDevice = true;
                            }                            

                        } break;
                    case EnumeratedDeviceTarget.CommsType.Rest:
                    case EnumeratedDeviceTarget.CommsType.Telnet:
                    case EnumeratedDeviceTarget.CommsType.Tcp:
                        {
                            if (Target.LastScanDetected < mEthernetScanCounter)
                            {
                                RemovedDevice = true;

                                try
                                {
                                    // The address may not be in the table; the lookup then throws
                                    // and the connection is kept.
                                    mKnownIpAddresses[Target.EthernetPath].Connected = false;
                                }
                                catch
                                {
                                    RemovedDevice = false;  //One of the mega mixup semaphore bugs - the endless battle
                                }
                            }

                        } break;
                    case EnumeratedDeviceTarget.CommsType.ArrayController:
                        {
                            RemovedDevice = true;

                            AttachedDevice MyParent = Device.ParentDevice;
                            // The parent's sub-device count is reduced for every array connection
                            // removed.
                            MyParent.NumberOfSubDevices = MyParent.NumberOfSubDevices - 1;

                        } break;
                    default:
                        {

                        } break;
                }

                if (!RemovedDevice)
                    return false;

                try
                {
                    Device.RemoveFormOfCommunication(Device.AvailableConnectionTypes[Target.DeviceComms]);
                }
                catch (Exception)
                {
                }

                if (Device.AvailableConnectionTypes.Count < 1)
                {
                    //Fully remove from the list as there are no connections left
                    if (Device.IsController || Device.IsFixtureHub)
                    {
                        // Removing the last connection of a controller or hub also removes its
                        // children from the list.
                        AttachedDevice[] Children = FindChildren(Device);

                        foreach (AttachedDevice Child in Children)
                            mAttachedDevices.Remove(Child);

                        Device.NumberOfSubDevices = 0;
                    }

                    if (Device.IdentityInfo.PartOfMultiDeviceEnclosure)
                    {
                        //If that was the last device in the enclosure, we can remove the enclosure..
                        if (FindChildren(Device.ParentDevice).Length == 1)
                            mAttachedDevices.Remove(Device.ParentDevice);
                    }

                    mAttachedDevices.Remove(Device);

                    OnDeviceWasRemoved(Device, eConns);
                }
                else
                {
                    OnDeviceConnectionsChanged(eConns);
                }

                return true;
            }
        }


        /// <summary>
        /// Tries to kill a specific entry on a device, so we can identify that a device has lost
        /// a connection (i.e. no longer being talked to by a network interface or top level thing
        /// that doesn't entirely die...
        /// </summary>
        /// <param name="Connection">The connection on the device which despite the lack of a scan result needs to be evicted..</param>
        /// <param name="ParentSerialNumber">Serial number of the controller, for array connections</param>
        private void DeviceConnectionLost(EnumeratedDeviceTarget Connection, string ParentSerialNumber = null)
        {
            //This theoretically shouldn't happen, we should find the OG path in the channelSource before we assume we need to remove it, but safety first..
            if (Connection == null)
                return;

            // Device may be null when nothing owns this connection; the next call then throws.
            AttachedDevice Device = DeviceWithConnection(Connection, ParentSerialNumber);

            // After the named connection goes, the device's other connections are retried and only
            // stale ones are removed.
            if (TryRemoveConnection(Device, Connection))
            {
                EnumeratedDeviceTarget[] ConnectionCopy = Device.AvailableConnectionTypes.Values.ToArray();
                for (int i = ConnectionCopy.Length - 1; i >= 0; i--)
                {
                    TryRemoveConnection(Device, ConnectionCopy[i]);
                }                
            }
        }

        /// <summary>
        /// Tries to kill a specific entry on a device, so we can identify that a device has lost
        /// a connection (i.e. no longer being talked to by a network interface or top level thing
        /// that doesn't entirely die...
        /// </summary>
        /// <param name="Type">The connection type which was lost</param>
        /// <param name="PathLost">The path of the connection which was lost</param>
        /// <param name="ParentSerialNumber">Serial number of the controller, for array connections</param>
        private void DeviceConnectionLost(EnumeratedDeviceTarget.CommsType Type, string PathLost, string ParentSerialNumber = null)
        {
            AttachedDevice Device = DeviceWithConnection(Type, PathLost, ParentSerialNumber);

            if (Device != null)
            {
                // Looked up by type and path, so a path no device owns removes nothing.
                if (TryRemoveConnection(Device, Device.AvailableConnectionTypes[Type]))
                {
                    EnumeratedDeviceTarget[] ConnectionCopy = Device.AvailableConnectionTypes.Values.ToArray();
                    for (int i = ConnectionCopy.Length - 1; i >= 0; i--)
                    {
                        TryRemoveConnection(Device, ConnectionCopy[i]);
                    }
                }
            }
        }

        /// <summary>
        /// This action is performed on a timer...  it looks at the pipe to see what we have found,
        /// to see the progress state of the queue and to see if new devices are finshed and need to be pushed out the door..
        /// </summary>
        public void CheckFoundDevices(object sender, EventArgs e)
        {
            //We're at risk of re-entry here...
            if (mDeviceBeingProcessed)
                return;

            mDeviceBeingProcessed = true;

            while (mFoundDevices.TryDequeue(out AttachedDevice Device))
            {
                mDeviceBeingProcessed = true;

                if (Device != null)
                {
                    // Queued devices that are not identified yet are identified here; a device
                    // that fails is dropped from this scan.
                    if (Device.IdentityInfo == null || !Device.IdentityInfo.HasBeenIdentified)
                    {
                        if (IdentifyDevice(Device))
                            System.Diagnostics.Trace.TraceInformation("LocateDevices.CheckFoundDevices: Post identify complete for device: " + Device.IdentityInfo.SerialNumber);
                        else
                        {
                            System.Diagnostics.Trace.TraceInformation("LocateDevices.CheckFoundDevices: Post identify FAILED for device");
                            continue;
                        }
                    }

                    DeviceDiscovered(Device);

                    Trace.TraceInformation("LocateDevices.CheckForFoundDevices: FOUND: " + Device.IdentityInfo.SerialNumber);

                    // Child devices reported by a fixture hub are merged right after their hub.
                    List<AttachedDevice> ChildList = Device.GetChildDeviceList();
                    if (ChildList != null)
                    {
                        foreach (AttachedDevice ChildDevice in ChildList)
                        {
                            DeviceDiscovered(ChildDevice);
                            Trace.TraceInformation("LocateDevices.CheckForFoundDevices: FOUND: " + ChildDevice.IdentityInfo.SerialNumber);
                        }
                    }
                }
            }

            // Completion is checked only once the queue is empty and its last device merged.
            mDeviceBeingProcessed = false;

            UpdateScanProgress();
        }

        /// <summary>
        /// Calized when we see a packet hit our UPD 30303 port - which we check to make sure it came from Renmeza devices..
        /// </summary>
        /// <param name="ar">.Net data structures for the async connection we got launched with..</param>
        public void UdpPacketRecieved(IAsyncResult ar)
        {
            // The count stays above zero while a packet is being handled, and
            // UdpPacketBeingProcessed and ScanJustCompleted use it to hold back completion.
            mUdpPacketsBeingProcessed++;
            mUdpBroadcastWorking = true;
            try
            {
                //First do the details, if we've already stopped the scan, don't trigger an actual method on a floating instance.
                if (mEthernetScanner == null)
                {
                    Trace.TraceInformation("LocateDevices.UdpPacketRecieved: Packet rejected as ethernet scanner has already shutdown");
                    return;
                }

                BackgroundWorker EthernetScanConduit = mEthernetScanner;
                Trace.TraceInformation("LocateDevices.UdpPacketRecieved: Packet received");

                UdpState state = (UdpState)ar.AsyncState;

                if ((EthernetScanConduit != null) && (EthernetScanConduit.CancellationPending == true))
                {
                    return;
                }
                byte[] ReceivedContent = state.UdpClient.EndReceive(ar, ref state.EP);

                if ((EthernetScanConduit != null) && (EthernetScanConduit.CancellationPending == true))
                {
                    return;
                }
                //Right back to async listen..
                state.UdpClient.BeginReceive(new AsyncCallback(UdpPacketRecieved), state);

                AttachedDevice NewDevice = IdentifyEthernetDevice(ReceivedContent, state.EP.Address.ToString());

                if ((EthernetScanConduit != null) && (EthernetScanConduit.CancellationPending == true))
                {
                    return;
                }
                if (NewDevice != null)
                {
                    mFoundDevices.Enqueue(NewDevice);
                }
            }
            catch (ObjectDisposedException ODEx)
            {
                //"An existing connection was forcibly closed by the console"
                //Yes, I know.  You hit the X and the scan is cleaned up before we give a solid discovery time window.
                //This is not a user friendly crash...  We can do better!
                Trace.TraceInformation("LocateDevices.UdpPacketRecieved: Exception: " + ODEx.Message);
                return;
            }
            catch (NullReferenceException NREx)
            {
                Trace.TraceInformation("LocateDevices.UdpPacketRecieved: Exception: " + NREx.Message);
                return;
            }
            catch (SocketException SEx)
            {
                // Mono completes the receive of a closed socket with "interrupted", not ObjectDisposedException.
                Trace.TraceInformation("LocateDevices.UdpPacketRecieved: Exception: " + SEx.Message);
                return;
            }
            finally
            {
                mUdpPacketsBeingProcessed--;
            }
        }

        /// <summary>
        /// Called when something connects through an event, when the scan is complete it will be the final such thing we see, so set out funcs up to
        /// receive associated info for scans also...
        /// </summary>
        /// <param name="DeviceAdded"></param>
        /// <param name="e"></param>
        protected virtual void OnNewDeviceFound(AttachedDevice DeviceAdded, ConnectionsChangedEventArgs e)
        {
            DeviceConnectionChangedHandler DeviceConnectionHandler = NewDeviceWasDiscovered;

            // A null event means no subscribers, so nothing is raised.
            if (NewDeviceWasDiscovered == null)
                return;

            Delegate[] CopiedHandlers = DeviceConnectionHandler.GetInvocationList();
            int NrOfHandlers = CopiedHandlers.Count();

            for (int i = 0; i < NrOfHandlers; i++)
            {
                ((DeviceConnectionChangedHandler)CopiedHandlers[i]).BeginInvoke(DeviceAdded, e, null, null);
            }            
        }

        /// <summary>
        /// Called when something connects through an event, when the scan is complete it will be the final such thing we see, so set out funcs up to
        /// receive associated info for scans also...
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnDeviceConnectionsChanged(ConnectionsChangedEventArgs e)
        {
            DeviceConnectionChangedHandler DeviceConnectionHandler = DeviceConnectionsWereChanged;

            if (DeviceConnectionsWereChanged == null)
                return;

            Delegate[] CopiedHandlers = DeviceConnectionHandler.GetInvocationList();
            int NrOfHandlers = CopiedHandlers.Count();

            for (int i = 0; i < NrOfHandlers; i++)
            {
                ((DeviceConnectionChangedHandler)CopiedHandlers[i]).BeginInvoke(this, e, null, null);
            }
        }

        /// <summary>
        /// Called when something disconnects through an event, when the scan is complete it will be the final such thing we see, so set out funcs up to
        /// receive associated info for scans also...
        /// </summary>
        /// <param name="DeviceLost"></param>
        /// <param name="e"></param>
        protected virtual void OnDeviceWasRemoved(AttachedDevice DeviceLost, ConnectionsChangedEventArgs e)
        {
            DeviceConnectionChangedHandler DeviceConnectionHandler = DeviceWasRemoved;

            if (DeviceWasRemoved == null)
                return;

            Delegate[] CopiedHandlers = DeviceConnectionHandler.GetInvocationList();
            int NrOfHandlers = CopiedHandlers.Count();

            for (int i = 0; i < NrOfHandlers; i++)
            {
                ((DeviceConnectionChangedHandler)CopiedHandlers[i]).BeginInvoke(DeviceLost, e, null, null);
            }
        }

        /// <summary>
        /// Called when a controller sub device scan completes
        /// </summary>
        /// <param name="ArrayController"></param>
        /// <param name="e"></param>
        protected virtual void OnControllerScanComplete(AttachedDevice ArrayController, EventArgs e)
        {
            EventHandler DeviceConnectionHandler = ControllerScanComplete;

            if (ControllerScanComplete == null)
                return;

            Delegate[] CopiedHandlers = DeviceConnectionHandler.GetInvocationList();
            int NrOfHandlers = CopiedHandlers.Count();

            for (int i = 0; i < NrOfHandlers; i++)
            {
                ((EventHandler)CopiedHandlers[i]).BeginInvoke(ArrayController, e, null, null);
            }
        }

        /// <summary>
        /// Called when all the scans are complete
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnScanComplete(EventArgs e)
        {
            EventHandler DeviceConnectionHandler = ScanComplete;

            if (ScanComplete == null)
                return;

            // Each subscriber is invoked separately, as BeginInvoke allows only one target.
            Delegate[] CopiedHandlers = DeviceConnectionHandler.GetInvocationList();
            for (int i = 0; i < CopiedHandlers.Length; i++)
            {
                ((EventHandler)CopiedHandlers[i]).BeginInvoke(this, e, null, null);
            }
        }
    }
}
