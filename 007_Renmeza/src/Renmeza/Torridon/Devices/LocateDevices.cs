using System;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using System.Net;
using System.Net.Sockets;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net.NetworkInformation;
using System.Windows.Forms;
using System.Text;
using Renmeza.Torridon;
using Renmeza.Torridon.XmlSerials;
using Renmeza.Torridon.Terminal;
using Renmeza.Torridon.WinUsb;
using System.Timers;
using System.Collections.Concurrent;
using System.Globalization;

namespace Renmeza.Torridon.Devices
{
   public class LocateDevices
    {
        /// <summary>
        /// Per-address record of whether the address answered UDP discovery. IdentifyEthernetDevice
        /// sets Yes for any address whose reply it parses. LocateEthernetDevice sets No once it
        /// identifies a device by direct probing. A Yes address is skipped by direct probing while
        /// broadcast replies are arriving, and a No address is never sent a unicast UDP query.
        /// </summary>
        private enum UdpSupported
        {
            Unknown = 0,
            Yes = 1,
            No = 2
        };

        /// <summary>
        /// One field of a parsed UDP discovery reply: the key byte that opens the line and the
        /// value decoded from the bytes after it.
        /// </summary>
        private struct UdpLine
        {
            public Byte Key;
            public string Value;
        }

        /// <summary>
        /// The socket and endpoint handed to BeginReceive as async state, so that the callback can
        /// call EndReceive and re-arm. Because this is a struct, passing mUdp as the state boxes a
        /// copy. EndReceive then writes the sender's endpoint into that copy, not into the field.
        /// </summary>
        private struct UdpState
        {
            public IPEndPoint EP;
            public UdpClient UdpClient;
        }
        
        /// <summary>
        /// The record kept per address in mKnownIpAddresses. It holds whether UDP works there, the
        /// connection types found there (used as the probe order on later scans), and whether a
        /// device in the list currently uses the address. Scans share these objects by reference,
        /// so setting Connected in a scan updates the stored record whenever the scan was given
        /// that same object.
        /// </summary>
        private class IpAddressInfo
        {
            internal UdpSupported SupportsUdp;
            private List<EnumeratedDeviceTarget.CommsType> mConnections;
            private object ConnectionsLock;
            internal bool Connected;

            internal IpAddressInfo()
            {
                SupportsUdp = UdpSupported.Unknown;
                mConnections = new List<EnumeratedDeviceTarget.CommsType>();
                ConnectionsLock = new object();
                Connected = false;
            }

            /// <summary>
            /// The lock guards only reading and replacing the list reference. Callers that add to
            /// the returned list, such as IdentifyEthernetDevice, do so after the lock is released.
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

        internal class CommsLockFactory
        {
            private CommsLockFactory mInstance;
            private ConcurrentDictionary<CommsLockParams, object> mLocks;
            private CommsLockFactory() {}

            public CommsLockFactory GetInstance()
            {
                if (mInstance == null)
                {
                    mInstance = new CommsLockFactory();
                }
                return mInstance;
            }
        }

        internal class CommsLockParams
        {
            public EnumeratedDeviceTarget.CommsType ConnectionType;
            public string ConnectionPath;
            public string SerialNumber;

            public CommsLockParams(EnumeratedDeviceTarget.CommsType ConnectionType, string ConnectionPath, string SerialNumber)
            {
                this.ConnectionType = ConnectionType;
                this.ConnectionPath = ConnectionPath;
                this.SerialNumber = SerialNumber;
            }
        }

        /// <summary>
        /// This type of lock will block the only the specified device's communications
        /// </summary>
        public class LockDeviceCommunications : IDisposable
        {
            /// <summary>
            /// All modes of communication should have a lock associated with the device's
            /// serial number so that device communications are not touched while the
            /// lock is engaged
            /// </summary>
            private static ConcurrentDictionary<string, Object> mCommunicationLocks;
            /// <summary>
            /// Every lock and release, with the holder's descriptor, is appended here under
            /// mLogLock. Terminate writes the whole log to the trace.
            /// </summary>
            private static List<string> mLockLog;
            private static object mLogLock;
            /// <summary>
            /// Saved after both locks are taken, so that Dispose releases the same pair. A null
            /// value means only the general lock is held.
            /// </summary>
            private string mSerialNumberInLock;
            private string mDescriptor;

            /// <summary>
            /// Static state is replaced here, and each LocateDevices constructor calls this.
            /// Creating a second LocateDevices therefore resets the locks and the log shared by
            /// every instance.
            /// </summary>
            internal static void Initialise()
            {
                mCommunicationLocks = new ConcurrentDictionary<string, Object>();
                mLockLog = new List<string>();
                mLogLock = new Object();
                // The entry keyed by the empty string is the general lock. Every holder takes it
                // first, whatever serial number it names.
                mCommunicationLocks.TryAdd("", new Object());
            }

            /// <summary>
            /// With a serial number, this takes the general lock and then that device's lock, and
            /// holds both until Dispose. With null, it takes the general lock and then enters and
            /// exits each device lock in turn, which waits for any other holder of that device to
            /// finish. Both paths keep the general lock until Dispose, so holders on different
            /// threads run one at a time. Parallel loops therefore overlap only the work done
            /// outside these blocks. Monitor is re-entrant, so a nested holder on the same thread
            /// does not block, for example IdentifyUSBDevice calling IdentifyTerminalDevice.
            /// </summary>
            internal LockDeviceCommunications(string SerialNumber, string Descriptor)
            {
                mDescriptor = Descriptor;
                if (SerialNumber != null)
                {
                    // If two threads add the same serial at once, only one TryAdd succeeds. Both
                    // then read the stored object through the indexer, so each serial number maps
                    // to a single lock object.
                    if (!mCommunicationLocks.ContainsKey(SerialNumber))
                    {
                        mCommunicationLocks.TryAdd(SerialNumber, new Object());
                    }
                    Trace.TraceInformation("LocateDevices.LockDeviceCommunications: LOCK-BLOCK-NULL-" + Descriptor);
                    Monitor.Enter(mCommunicationLocks[""]);
                    Trace.TraceInformation("LocateDevices.LockDeviceCommunications: LOCK-PASS-NULL-" + Descriptor);
                    lock (mLogLock) { mLockLog.Add(Descriptor + " : Lock(gen)"); }
                    Trace.TraceInformation("LocateDevices.LockDeviceCommunications: LOCK-BLOCK-" + SerialNumber + Descriptor);
                    Monitor.Enter(mCommunicationLocks[SerialNumber]);
                    Trace.TraceInformation("LocateDevices.LockDeviceCommunications: LOCK-PASS-" + SerialNumber + Descriptor);
                    lock (mLogLock) { mLockLog.Add(Descriptor + " : Lock(" + SerialNumber + ")"); }
                }
                else
                {
                    Trace.TraceInformation("LocateDevices.LockDeviceCommunications: LOCK-BLOCK-NULL-" + Descriptor);
                    Monitor.Enter(mCommunicationLocks[""]);
                    Trace.TraceInformation("LocateDevices.LockDeviceCommunications: LOCK-PASS-NULL-" + Descriptor);
                    lock (mLogLock) { mLockLog.Add(Descriptor + " : Lock(gen)"); }
                    // Entering and immediately leaving each device lock acts as a barrier. It
                    // cannot pass a device while another thread still holds that device's lock.
                    foreach (KeyValuePair<string, Object> Entry in mCommunicationLocks)
                    {
                        if (Entry.Key != "")
                        {
                            Trace.TraceInformation("LocateDevices.LockDeviceCommunications: LOCK-BLOCK-KEY-" + Entry.Key);
                            Monitor.Enter(Entry.Value);
                            Trace.TraceInformation("LocateDevices.LockDeviceCommunications: LOCK-PASS-KEY-" + Entry.Key);
                            lock (mLogLock) { mLockLog.Add(Descriptor + " : Lock(" + Entry.Key + ")"); }
                            Trace.TraceInformation("LocateDevices.LockDeviceCommunications: LOCK-RELEASE-KEY-" + Entry.Key);
                            Monitor.Exit(Entry.Value);
                            lock (mLogLock) { mLockLog.Add(Descriptor + " : Release(" + Entry.Key + ")"); }
                        }
                    }
                }
                // This is set only after the locks are held. If a Monitor.Enter above throws, no
                // object is returned and Dispose is never reached.
                mSerialNumberInLock = SerialNumber;
            }

            /// <summary>
            /// Releases in reverse order of acquisition: the device lock, then the general lock.
            /// Monitor.Exit must run on the thread that entered, which the using blocks in this
            /// class provide.
            /// </summary>
            public void Dispose()
            {
                if (mSerialNumberInLock != null)
                {
                    Trace.TraceInformation("LocateDevices.LockDeviceCommunications: LOCK-RELEASE-KEY-" + mSerialNumberInLock);
                    Monitor.Exit(mCommunicationLocks[mSerialNumberInLock]);
                    lock (mLogLock) { mLockLog.Add(mDescriptor + " : Release(" + mSerialNumberInLock + ")"); }
                    Trace.TraceInformation("LocateDevices.LockDeviceCommunications: LOCK-RELEASE-NULL");
                    Monitor.Exit(mCommunicationLocks[""]);
                    lock (mLogLock) { mLockLog.Add(mDescriptor + " : Release(gen)"); }
                }
                else
                {
                    Trace.TraceInformation("LocateDevices.LockDeviceCommunications: LOCK-RELEASE-NULL");
                    Monitor.Exit(mCommunicationLocks[""]);
                    lock (mLogLock) { mLockLog.Add(mDescriptor + " : Release(gen)"); }
                }
            }

            /// <summary>
            /// Returns the live list, not a copy. Terminate enumerates it directly.
            /// </summary>
            public static List<string> LockLog
            {
                get { return mLockLog; }
            }
        }

        /// <summary>
        /// The sender is the device itself for discovery and removal, and this LocateDevices for
        /// connection changes. The event arguments carry the scan id.
        /// </summary>
        public delegate void DeviceConnectionChangedHandler(object sender, ConnectionsChangedEventArgs e);
        
        public event DeviceConnectionChangedHandler NewDeviceWasDiscovered;
        public event DeviceConnectionChangedHandler DeviceConnectionsWereChanged;
        public event DeviceConnectionChangedHandler DeviceWasRemoved;
        public event EventHandler ControllerScanComplete;
        public event EventHandler ScanComplete;
        /// <summary>
        /// The merged device list, guarded by mAttachedDevicesLock. FindNewPosition orders it so
        /// that enclosures and controllers sit before their children.
        /// </summary>
        private List<AttachedDevice> mAttachedDevices;
        /// <summary>
        /// Targets whose identification failed. ScanForDevices clears it at the start of each scan,
        /// and it is read through FailedDevicetargets.
        /// </summary>
        private List<EnumeratedDeviceTarget> mFailedTargets;
        /// <summary>
        /// As devices are found in the scanning thread, they are added to the
        /// FIFO queue
        /// 
        /// The CheckFoundDevices() timer will take devices off the queue
        /// and send them to all subscribers
        /// </summary>
        private ConcurrentQueue<AttachedDevice> mFoundDevices;
        /// <summary>
        /// If Ethernet devices are found, their IP address is stored here
        /// so that UDP discovery messages from the same device can be
        /// distinguished between from those from a new device
        /// </summary>
        private ConcurrentDictionary<string, IpAddressInfo> mKnownIpAddresses;
        /// <summary>
        /// A snapshot of each known address and whether it is connected. It is taken when an
        /// Ethernet worker completes and read once through EthernetSearchResults.
        /// </summary>
        private Dictionary<string, bool> mEthernetSearchResults;
        /// <summary>
        /// The preferred order of connection types. When it is non-null, ScanForDevices only starts
        /// scans for listed types, SortDeviceConnectionTypes drops unlisted types, and
        /// LocateEthernetDevice probes in this order. A null value leaves scanning unrestricted.
        /// </summary>
        private EnumeratedDeviceTarget.CommsType[] mConnectionPreferenceOrder;

        /// <summary>
        /// HANDLE TO RUNNING TASKS:
        /// This is our list of background tasks
        /// All tasks should relate to locating devices only
        /// </summary>
        private BackgroundWorker mUsbScanner;
        private BackgroundWorker mSerialScanner;
        private BackgroundWorker mEthernetScanner;
        /// <summary>
        /// Keyed by controller SerialNumber. A present key means a sub-device scan is running: a
        /// second scan of that controller is refused, and UpdateScanProgress will not report
        /// completion.
        /// </summary>
        private ConcurrentDictionary<string, BackgroundWorker> mArrayControllerScanners;
        /// <summary>
        /// Keyed by controller PrimarySerialNumber. LocateArraySubTargets records the last error
        /// here, and a new scan of that controller clears it.
        /// </summary>
        private ConcurrentDictionary<string, string> mArrayControllerScansErrors;
        /// <summary>
        /// Stopped, Starting or Running. Only ScanForDevices moves it out of Stopped, and only
        /// UpdateScanProgress moves it back.
        /// </summary>
        private ScanStautus mScanProgress = ScanStautus.Stopped;

        /// <summary>
        /// The paths to currently available USB devices are stored here
        /// These are used for diff comparisons to determine:
        ///     Newly inserted USB devices
        ///     Removed USB devices
        /// </summary>
        private List<string> mKnownUsbPaths;
        /// <summary>
        /// A known list of any Com ports currently in use
        /// These are used for diff comparisons to determine:
        ///     Newly inserted SERIAL COM ports
        ///     Removed SERIAL COM ports
        /// </summary>
        private List<string> mKnownSerialPorts;
        /// <summary>
        /// If a device cannot be connected to over USB, it is recorded here and comparisons against
        /// this list are made to make sure that device will not be polled for existance repeatedly
        /// </summary>
        private List<string> mLockedUsbDevices;
        /// <summary>
        /// If a device cannot be connected to over USB, it is recorded here and comparisons against
        /// this list are made to make sure that device will not be polled for existance repeatedly
        /// </summary>
        private List<string> mLockedSerialDevices;
        
        //These locks are all to make sure threads don't pull/push device lists at the same time
        private object mAttachedDevicesLock, mKnownUsbPathsLock, mKnownSerialPortsLock;
        /// <summary>
        /// Serialises parsing of UDP replies, so that receive callbacks and unicast probes do not
        /// interleave their AddOrUpdate of per-address records.
        /// </summary>
        private object mUdpIdentitfyLock;
        private object mSerialLock;
        /// <summary>
        /// Makes one ping at a time across the parallel address probes.
        /// </summary>
        private object mPingLock;
        /// <summary>
        /// mStartScansLock serialises the public methods that start scans, so that scan ids and
        /// worker fields are not changed by two callers at once.
        /// </summary>
        private object mFailedTargetsLock, mStartScansLock;
        private object mScanStatusUpdateLock;
        /// <summary>
        /// When true, the USB scan identifies each device as soon as it is found. Otherwise it
        /// queues the device unidentified, and CheckFoundDevices identifies it later.
        /// </summary>
        private bool mIdentifyUsbOnLocation = true;
        /// <summary>
        /// A re-entrancy guard for CheckFoundDevices. System.Timers.Timer can raise Elapsed on a
        /// pool thread while the previous handler is still running.
        /// </summary>
        private volatile bool mDeviceBeingProcessed = false;

        /*State Flags*/
        private volatile int mUsbScanCounter, mSerialScanCounter, mEthernetScanCounter;
        /// <summary>
        /// The number of UDP receive callbacks running. ScanJustCompleted waits until it reaches
        /// zero.
        /// </summary>
        private volatile int mUdpPacketsBeingProcessed = 0;
        /// <summary>
        /// Incremented by each scan request. It is passed to the workers and put into every
        /// ConnectionsChangedEventArgs, so subscribers can tell which request produced an event.
        /// </summary>
        private volatile int mCurrentScanId = 0;

        /*200ms timing for Found Devices*/
        System.Timers.Timer mCheckFoundDevicesTimer;

        /*Publicly Set Options*/
        private uint mUsbTimeout = 500;
        private uint mSerialTimeout = 250;
        private uint mLanTimeout = 3000; //UDP scans always wait the LAN Timeout
        /// <summary>
        /// The broadcast socket and its endpoint. BroadcastUdpDiscoveryMessage closes and replaces
        /// it on each broadcast.
        /// </summary>
        private UdpState mUdp;
        private bool mForceIdentification = false;
        private bool mKeepConnectionOpen = false;
        private bool mSupportsStreamMode = false;
        private bool mUdpEnabled = true;
        private bool mUdpBroadcastEnabled = true;
        /// <summary>
        /// Only when this is set is a device in the UsbBoot4550 mode identified. Otherwise
        /// identification of that mode fails.
        /// </summary>
        private volatile bool mLockInBoot = false;
        /// <summary>
        /// Set by the first UDP receive callback, and cleared only by Initialise. Once it is true,
        /// addresses known to answer UDP are left to broadcast replies, and LocateEthernetDevice
        /// stops sending unicast UDP queries.
        /// </summary>
        private volatile bool mUdpBroadcastWorking = false;
        /// <summary>
        /// Set when any worker starts. ScanJustCompleted clears it the first time it reports
        /// completion.
        /// </summary>
        private volatile bool mScanInProgress = false;
        /// <summary>
        /// Stamped just before the Ethernet worker starts. The worker stays alive until
        /// mUdpScanTimeout milliseconds after this time, so that broadcast replies can still be
        /// handled.
        /// </summary>
        private DateTime mUdpScanStartTime;
        /// <summary>
        /// The source of the OpenParameters given to devices and REST probes. The parameterless
        /// constructor leaves it null, so getOpenParameters returns null.
        /// </summary>
        private LocateParameters locateParameters;
        private int mUdpScanTimeout;

        public LocateDevices(LocateParameters lps)
        {
            locateParameters = lps;
            
            // These go through the properties and then run Initialise, which does not touch the
            // UDP flags. Both stay enabled after construction.
            UdpBroadcastEnabled = true;
            UdpEnabled = true;

            Initialise();
        }

        public LocateDevices()
        {
            locateParameters = null;

            UdpBroadcastEnabled = true;
            UdpEnabled = true;

            Initialise();
        }

        /// <summary>
        /// Resets every collection, counter, flag and lock to a fresh state, creates the timer, and
        /// re-initialises the static LockDeviceCommunications state.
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

            mUdpScanTimeout = 3000; // 3 Seconds for Udp discovery.  May need to be customisable

            mCheckFoundDevicesTimer = new System.Timers.Timer(200);
            // Each Elapsed event drains the found-device queue.
            mCheckFoundDevicesTimer.Elapsed += CheckFoundDevices;
            LockDeviceCommunications.Initialise();
        }



        /// <summary>
        /// There is no way to turn this off. Devices created afterwards get streaming enabled, and
        /// USB identification uses the stream variant of the mode lock.
        /// </summary>
        public void EnableStreamingMode()
        {
            mSupportsStreamMode = true;
        }

        /// <summary>
        /// Returns true without touching the device when a connection is already open. Otherwise it
        /// returns the result of OpenConnection.
        /// </summary>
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
        /// Performs a scan on a particular set of IP addresses to look for
        /// appropriate Renmeza devices
        /// </summary>
        /// <param name="IpAddresses">List of IP addresses to be scanned</param>
        /// <returns></returns>
        public int SearchForDeviceAtIpAddress(string[] IpAddresses)
        {
            lock (this.mStartScansLock)
            {
                StopScans(false);
                
                this.mCurrentScanId++;

                Dictionary<string, IpAddressInfo> AddressesToScan = new Dictionary<string, IpAddressInfo>();

                foreach (string IpAddr in IpAddresses)
                {
                    AddressesToScan.Add(IpAddr.Trim(), new IpAddressInfo());
                }

                StartEthernetScan(AddressesToScan);
                return this.mCurrentScanId;
            }
        }

        /// <summary>
        /// Each Array Controller will be able to host a pre-determined number of Torridon
        /// sub-devices.  In json this can be downloaded as the maxModules but in the field
        /// we won't necessarily want to reply on this being 100% accurate.  As such, we must
        /// allow for a Torridon device to change the number of EXPECTED modules and execute
        /// a manual array scan against an Array Controller to determine how many potential
        /// Torridon sub-devices are present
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
                if (mArrayControllerScanners.ContainsKey(ArrayController.IdentityInfo.SerialNumber))
                {
                    Error = "Controller already being scanned, aborting";
                    Trace.TraceInformation("LocateDevices.SearchForControllerSubDevices - Controller already being scanned, aborting");
                    return false;
                }

                /*Start background task as a BGW*/
                BackgroundWorker SGBW = new BackgroundWorker();
                SGBW.WorkerSupportsCancellation = true;
                SGBW.DoWork += new DoWorkEventHandler(ScanForSubDevices);
                // BackgroundWorker raises RunWorkerCompleted on the synchronization context
                // captured by RunWorkerAsync. That is the UI thread when this method is called
                // from it, and a pool thread otherwise.
                SGBW.RunWorkerCompleted += new RunWorkerCompletedEventHandler((sender, complete) =>
                {
                    Trace.TraceInformation("SearchForControllerSubDevices - Completed Array scan");
                    //We don't have to do anything with the completed device if we're finishing cleanly
                    if(!this.mArrayControllerScanners.TryRemove(ArrayController.IdentityInfo.SerialNumber, out SGBW))
                    {
                        Trace.TraceInformation("LocateDevices.SearchForControllerSubDevices - Failed to remove worker from dictionary, may block a clean shutdown");
                    }
                    // The lookup is by identity, so the event carries the device object held in
                    // the list rather than the one the caller passed in.
                    AttachedDevice Result = DeviceWithIdentity(ArrayController.IdentityInfo);
                    if(Result != null)
                    {
                        OnControllerScanComplete(Result, EventArgs.Empty);
                    }
                }
                );

                // Registered before the worker starts, so that a concurrent request for this
                // controller is refused and UpdateScanProgress counts the scan as running.
                mArrayControllerScanners.TryAdd(ArrayController.IdentityInfo.SerialNumber, SGBW);
                try
                {
                    if (!SGBW.IsBusy)
                    {
                        string Uhoh;
                        // Clears the previous error, so that ErrorForControllerScan reports only
                        // errors from this run.
                        if(this.mArrayControllerScansErrors.ContainsKey(ArrayController.IdentityInfo.PrimarySerialNumber))
                        {
                            this.mArrayControllerScansErrors.TryRemove(ArrayController.IdentityInfo.PrimarySerialNumber, out Uhoh);
                        }

                        Object[] ScanData = new Object[2];
                        ScanData[0] = this.mCurrentScanId;
                        ScanData[1] = ArrayController;
                        // The timer must run: ScanForSubDevices waits for each queued sub-device
                        // to appear in mAttachedDevices, and only CheckFoundDevices puts it there.
                        this.mCheckFoundDevicesTimer.Enabled = true;
                        SGBW.RunWorkerAsync(ScanData);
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
                    //Device Busy
                    Error = "Unable to search for Modules connected via " + ArrayController.IdentityInfo.PrimarySerialNumber + ":\n\t" + e.Message;
                    Trace.TraceInformation("SearchForControllerSubDevices - Exception: " + e.Message);
                    Success = false;
                }
                return Success;
            }
        }

        /// <summary>
        /// Returns the last error recorded for this controller's PrimarySerialNumber, or null.
        /// </summary>
        public string ErrorForControllerScan(AttachedDevice ArrayController)
        {
            if (this.mArrayControllerScansErrors.ContainsKey(ArrayController.IdentityInfo.PrimarySerialNumber))
            {
                return this.mArrayControllerScansErrors[ArrayController.IdentityInfo.PrimarySerialNumber];
            }
            return null;
        }

        public ScanStautus GetStatusOfScan()
        {
            return mScanProgress;
        }

        /// <summary>
        /// Cancels the workers and waits for them to stop, then closes the connection of every
        /// listed device and of every device still queued. A failure on one device is ignored so
        /// the rest are still closed. The list and the timer are left as they are.
        /// </summary>
        public void Close()
        {
            this.StopScans(true);
            lock (mAttachedDevicesLock)
            {
                if (mAttachedDevices != null)
                {
                    foreach (AttachedDevice attachedDevice in mAttachedDevices)
                    {
                        try
                        {
                            attachedDevice.CloseConnection();
                        }
                        catch { } // nothing we can do at this point
                    }
                }
            }

            if (mFoundDevices != null && mFoundDevices.Count > 0)
            {
                AttachedDevice device;

                while (mFoundDevices.TryDequeue(out device))
                {
                    try
                    {
                        device.CloseConnection();
                    }
                    catch { } // nothing we can do at this point
                }
            }

        }

        /// <summary>
        /// Locates all supported Renmeza devices connected via USB or RS232 UART
        /// If only RS232 UART devices are in place then they will be identified using
        /// the appropriate ASCII commands
        /// 
        /// If USB devices are in place then they will be accessed using the appropriate
        /// USB HID commands
        /// </summary>
        /// <returns>True if all requested scans were started</returns>
        public bool ScanForDevices()
        {
            // Searches every connection type and discards the error messages.
            List<string> Errors;
            return ScanForDevices(out Errors, null);
        }

        /// <summary>
        /// Refuses to start unless the status is Stopped. It then starts the USB, LAN and serial
        /// workers that both the preference order and ConnectionsToSearch allow; a null value on
        /// either side allows every type. It returns false when the start was refused or any worker
        /// failed to start, with reasons in ErrorMessages.
        /// </summary>
        public bool ScanForDevices(out List<string> ErrorMessages, List<EnumeratedDeviceTarget.CommsType> ConnectionsToSearch)
        {
            lock (mStartScansLock)
            {
                lock (mFailedTargetsLock)
                {
                    mFailedTargets.Clear();
                }

                ErrorMessages = new List<string>();
                //Remove fixtures on Device Search, they'll be replaced if they're actually attached
                mAttachedDevices.RemoveAll(item => item.IsFixture);
                Trace.TraceInformation("LocateDevices.ScanForDevices: Starting device scan");
                if (mScanProgress != ScanStautus.Stopped)
                {
                    ErrorMessages.Add("Scan already running, new scan request rejected");
                    Trace.TraceInformation("Scan already running, new scan request rejected");
                    return false;
                }

                // Starting keeps UpdateScanProgress, which requires Running, from declaring the
                // scan complete while workers are still being started.
                mScanProgress = ScanStautus.Starting;
                this.mCheckFoundDevicesTimer.Enabled = true;
                // The status was Stopped, so this mainly cancels sub-device or address scans still
                // running, without waiting for them.
                StopScans(false);

                Trace.TraceInformation("LocateDevices.ScanForDevices: Starting USB device scan");
                if (mConnectionPreferenceOrder == null || mConnectionPreferenceOrder.Contains(EnumeratedDeviceTarget.CommsType.Usb))
                {
                    if (ConnectionsToSearch == null || ConnectionsToSearch.Contains(EnumeratedDeviceTarget.CommsType.Usb))
                    {
                        try
                        {
                            StartUsbScan();
                        }
                        catch (Exception e)
                        {
                            ErrorMessages.Add("Unable to search for Modules connected over USB:\n\t" + e.Message);
                        }
                    }
                }

                Trace.TraceInformation("LocateDevices.ScanForDevices: Starting LAN device scan");
                // The LAN worker starts if any of Rest, Tcp or Telnet passes both filters. For
                // example, a preference order of {Usb, Tcp} with ConnectionsToSearch null lets Tcp
                // through, so the LAN worker starts.
                if ((mConnectionPreferenceOrder == null || mConnectionPreferenceOrder.Contains(EnumeratedDeviceTarget.CommsType.Rest)) && (ConnectionsToSearch == null || ConnectionsToSearch.Contains(EnumeratedDeviceTarget.CommsType.Rest)) ||
                    (mConnectionPreferenceOrder == null || mConnectionPreferenceOrder.Contains(EnumeratedDeviceTarget.CommsType.Tcp)) && (ConnectionsToSearch == null || ConnectionsToSearch.Contains(EnumeratedDeviceTarget.CommsType.Tcp)) ||
                    (mConnectionPreferenceOrder == null || mConnectionPreferenceOrder.Contains(EnumeratedDeviceTarget.CommsType.Telnet)) && (ConnectionsToSearch == null || ConnectionsToSearch.Contains(EnumeratedDeviceTarget.CommsType.Telnet)))
                {
                    try
                    {
                        // The worker gets a copy of the dictionary, so it can iterate while
                        // mKnownIpAddresses changes. The values are the same IpAddressInfo
                        // objects, so Connected flags set by the scan update the stored records.
                        StartEthernetScan(mKnownIpAddresses.ToDictionary(kvp => kvp.Key, kvp => kvp.Value));
                    }
                    catch (Exception e)
                    {
                        ErrorMessages.Add("Unable to scan for Modules connected over LAN/Ethernet:\n\t" + e.Message);
                    }
                }

                Trace.TraceInformation("LocateDevices.ScanForDevices: Starting USART device scan");
                if (mConnectionPreferenceOrder == null || mConnectionPreferenceOrder.Contains((EnumeratedDeviceTarget.CommsType.Serial)))
                {
                    if (ConnectionsToSearch == null || ConnectionsToSearch.Contains(EnumeratedDeviceTarget.CommsType.Serial))
                    {
                        try
                        {
                            StartSerialScan();
                        }
                        catch (Exception e)
                        {
                            ErrorMessages.Add("Unable to scan for Modules connected over Serial:\n\t" + e.Message);
                        }
                    }
                }

                // Running is set only after this pause. If every worker has already finished by
                // then, completion is picked up on the next timer tick, because CheckFoundDevices
                // calls UpdateScanProgress each time it runs.
                Thread.Sleep(100);
                mScanProgress = ScanStautus.Running;

                if (ErrorMessages.Count == 0)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Scan for USB devices
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">Event Arguments</param>
        public void ScanForUsbDevices(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker Worker = null;

            if (sender != null)
            {
                Worker = sender as BackgroundWorker;
            }

            //DEVICES
            //Available device paths
            Dictionary<string, string> DeviceFinds;

            //USB DEVICES
            List<EnumeratedDeviceTarget> CurrentAttachedDevices = new List<EnumeratedDeviceTarget>();

            // Incremented before the diff, so connections confirmed in earlier passes count as
            // stale when TryRemoveConnection checks them.
            mUsbScanCounter++;
            if (e != null)
            {
                // Passes the scan id through to the completion handler.
                e.Result = e.Argument;
            }

            // Each entry's key becomes the target path and is used for the serial query, and its
            // value is stored as the signature's UsbPort. The out list replaces mLockedUsbDevices
            // with the paths that are present but could not be opened.
            DeviceFinds = WinUsbInterface.FindAttachedDevicesAndPaths(out mLockedUsbDevices);
            Trace.TraceInformation("LocateDevices.ScanForUsbDevices: Present=" + DeviceFinds.Count.ToString() + ",Locked=" + mLockedUsbDevices.Count.ToString());

            //Explicitly check if the worker is running, so that polling causes premature rundown of the scan
            if (Worker != null)
            {
                if (Worker.CancellationPending)
                {
                    return;
                }
            }

            lock (mKnownUsbPathsLock)
            {
                // Iterates from the end because DeviceConnectionLost removes the path from
                // mKnownUsbPaths on this same thread, and the lock is re-entrant. Going backwards
                // keeps the remaining indices valid as the list shrinks.
                for (int i = mKnownUsbPaths.Count - 1; i >= 0; i--)
                {
                    string Path = mKnownUsbPaths[i];
                    // A locked path still exists, so a path missing from the finds but listed as
                    // locked is not reported lost.
                    if (!DeviceFinds.ContainsKey(Path) && !mLockedUsbDevices.Contains(Path))
                    {
                        DeviceConnectionLost(EnumeratedDeviceTarget.CommsType.Usb, Path);
                    }
                }
            }//End Lock

            //Explicitly check if the worker is running, so that polling causes premature rundown of the scan
            if (Worker != null)
            {
                if (Worker.CancellationPending)
                {
                    return;
                }
            }

            Parallel.ForEach(DeviceFinds, Path =>
            {
                // Builds a target from the path without any I/O, so Temp is never null here.
                EnumeratedDeviceTarget Temp = LocateUsbTargets(Path);
                if (Temp != null)
                {
                    //Explicitly check if the worker is running, so that polling causes premature rundown of the scan
                    if (Worker != null)
                    {
                        if (Worker.CancellationPending)
                        {
                            return;
                        }
                    }

                    AttachedDevice Device = new AttachedDevice(getOpenParameters());
                    Device.DeviceTarget = Temp;

                    Device.ConnectionSignature.UsbPort = Path.Value;
                    Device.UsbConnectionType = Usb_ConnectionType.DirectWinUsb;
                    Device.UsbTimeout = this.mUsbTimeout;
                    Device.SerialTimeout = this.mSerialTimeout;
                    Device.LanTimeout = mLanTimeout;
                    Device.IdentityInfo = new DeviceIdentity();
                    // The serial number comes from a separate USB query made before
                    // identification. LockDeviceCommunications in IdentifyUSBDevice therefore
                    // locks on this device's serial rather than taking the general-only path.
                    Device.IdentityInfo.SerialNumber = WinUsbInterface.FindAttachedDevicesInformation(Path.Key, UsbTimeout);

                    if (mSupportsStreamMode)
                    {
                        Device.EnableStreamingMode();
                    }

                    if (this.mIdentifyUsbOnLocation)
                    {
                        try
                        {
                            // Identification takes the device lock, opens the device, reads its
                            // identity, and restores the old identity on failure. The finally
                            // below closes the connection even when KeepConnectionOpen left it
                            // open.
                            if (IdentifyUSBDevice(Device, true) == true)
                            {
                                Trace.TraceInformation("LocateDevices.ScanForUsbDevices: Identified USB device:");
                                if (Device.IdentityInfo != null)
                                {
                                    if (Device.IdentityInfo.ProductNumber != null)
                                    {
                                        Trace.TraceInformation("LocateDevices.ScanForUsbDevices: Identity=" + Device.IdentityInfo.ProductNumber);
                                    }
                                }

                                Device.AddFormOfCommunication(Temp);
                                //Explicitly check if the worker is running, so that polling causes premature rundown of the scan
                                if (Worker != null)
                                {
                                    if (Worker.CancellationPending)
                                    {
                                        return;
                                    }
                                }
                                // Queued before the path is recorded. Only identified devices are
                                // added to mKnownUsbPaths, so a device that fails identification
                                // is tried again on every scan and is never reported lost.
                                mFoundDevices.Enqueue(Device);
                                lock (mKnownUsbPathsLock)
                                {
                                    if (!mKnownUsbPaths.Contains(Temp.UsbPath))
                                    {
                                        mKnownUsbPaths.Add(Temp.UsbPath);
                                    }
                                }
                            }
                            else
                            {
                                Trace.TraceInformation("LocateDevices.ScanForUsbDevices: Failed to Identified a USB device");
                                lock (mFailedTargetsLock)
                                {
                                    mFailedTargets.Add(Temp);
                                }
                            }
                        }
                        finally
                        {
                            Device.CloseConnection();
                        }
                    }
                    else
                    {
                        // Queued unidentified. HasBeenIdentified is false, so CheckFoundDevices
                        // identifies it before merging.
                        Device.AddFormOfCommunication(Temp);
                        mFoundDevices.Enqueue(Device);
                    }
                }
            }
            );
        }

        /// <summary>
        /// Scan for supported Renmeza command-line serial port devices
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">Event Arguments</param>
        public void ScanForSerialDevices(object sender, DoWorkEventArgs e)
        {
            //Check for a worker
            BackgroundWorker Worker = null;

            if (sender != null)
            {
                Worker = sender as BackgroundWorker;
            }

            //DEVICES
            List<EnumeratedDeviceTarget> CurrentAttached = new List<EnumeratedDeviceTarget>();

            // Incremented first, like the USB counter, so serial connections from earlier passes
            // count as stale.
            mSerialScanCounter++;
            object DeviceLock = new object();
            if (e != null)
            {
                e.Result = e.Argument;
            }
            string[] PortList = SerialPort.GetPortNames();

            //Explicitly check if the worker is running, so that polling causes premature rundown of the scan
            if (Worker != null)
            {
                if (Worker.CancellationPending)
                {
                    return;
                }
            }

            lock (mKnownSerialPortsLock)
            {
                // Iterated backwards because each lost report removes the port from this list on
                // the same thread.
                for (int i = mKnownSerialPorts.Count - 1; i >= 0; i--)
                {
                    string Path = mKnownSerialPorts[i];
                    if (!(PortList.Contains(Path)))
                    {
                        DeviceConnectionLost(EnumeratedDeviceTarget.CommsType.Serial, Path);
                    }
                }
            }//End Lock

            //Explicitly check if the worker is running, so that polling causes premature rundown of the scan
            if (Worker != null)
            {
                if (Worker.CancellationPending)
                {
                    return;
                }
            }

            try
            {
                Parallel.ForEach(PortList, ComPort =>
                {
                    Trace.TraceInformation("LocateDevices.ScanForSerialDevices: Scan Port:" + ComPort);
                    EnumeratedDeviceTarget Temp = LocateSerialTargets(ComPort);
                    if (Temp == null)
                    {
                        // A port that still enumerates but no longer answers the probe is reported
                        // lost as well.
                        if (mKnownSerialPorts.Contains(ComPort))
                        {
                            DeviceConnectionLost(EnumeratedDeviceTarget.CommsType.Serial, ComPort);
                        }
                    }
                    else
                    {
                        //Explicitly check if the worker is running, so that polling causes premature rundown of the scan
                        if (Worker != null)
                        {
                            if (Worker.CancellationPending)
                            {
                                return;
                            }
                        }

                        AttachedDevice Device = new AttachedDevice(getOpenParameters());
                        Device.DeviceTarget = Temp;
                        Device.ConnectionSignature.SerialPort = ComPort;
                        Device.UsbTimeout = this.mUsbTimeout;
                        Device.SerialTimeout = this.mSerialTimeout;
                        Device.LanTimeout = mLanTimeout;

                        try
                        {
                            // The device has no identity yet, so IdentifyTerminalDevice creates
                            // one and locks on the general path because the serial is null.
                            if (IdentifyTerminalDevice(Device, true) == true)
                            {
                                Trace.TraceInformation("LocateDevices.ScanForSerialDevices: Device Found:" + Device.IdentityInfo.SerialNumber);
                                Device.AddFormOfCommunication(Temp);
                                //Explicitly check if the worker is running, so that polling causes premature rundown of the scan
                                if (Worker != null)
                                {
                                    if (Worker.CancellationPending)
                                    {
                                        return;
                                    }
                                }

                                // Only identified ports are remembered, so only they can later be
                                // reported lost.
                                mFoundDevices.Enqueue(Device);
                                lock (mKnownSerialPortsLock)
                                {
                                    if (!mKnownSerialPorts.Contains(Temp.SerialPort))
                                    {
                                        mKnownSerialPorts.Add(Temp.SerialPort);
                                    }
                                }
                            }
                            else
                            {
                                lock (mFailedTargetsLock)
                                {
                                    mFailedTargets.Add(Temp);
                                }
                            }
                        }
                        finally
                        {
                            Device.CloseConnection();
                        }
                    }
                });
            }
            catch (Exception ex)
            {
                Trace.TraceInformation("LocateDevices.ScanForSerialDevices: Exception:" + ex.Message);
            }
        }

        /// <summary>
        /// Scan for Ethernet based devices.  This will scan:
        ///         TCP
        ///         Telnet
        ///         REST
        /// Interfaces only.
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">EventArgs object</param>
        private void ScanForEthernetDevices(object sender, DoWorkEventArgs e)
        {
            EnumeratedDeviceTarget.CommsType[] EthernetConnections;
            ConcurrentQueue<AttachedDevice> EthernetConnectionsLost;
            BackgroundWorker Worker = null;

            if (sender != null)
            {
                Worker = sender as BackgroundWorker;
            }
            try
            {
                // A missing or differently shaped argument throws here and ends the worker through
                // the catch at the bottom.
                Object[] Info = (Object[])e.Argument;
                e.Result = Info[0];
                Dictionary<string, IpAddressInfo> AddressesToScan = (Dictionary<string, IpAddressInfo>)Info[1];
                /*Create a lock object here, so we make sure we're not half way through a scan before throwing down*/
                Object Lock = new Object();
                // Ethernet targets stamped with this value during the pass count as confirmed, and
                // any stamped lower can be removed.
                mEthernetScanCounter++;

                if (mUdp.UdpClient != null)
                {
                    mUdp.UdpClient.Close();
                    mUdp.UdpClient = null;
                }

                lock (Lock)
                {
                    foreach (KeyValuePair<string, IpAddressInfo> Entry in AddressesToScan)
                    {
                        // Only unknown addresses are stored. An address that is already known
                        // keeps its stored record, which may be a different object from the one in
                        // AddressesToScan.
                        if (!mKnownIpAddresses.ContainsKey(Entry.Key))
                        {
                            mKnownIpAddresses.TryAdd(Entry.Key, Entry.Value);
                        }
                    }
                }

                // Starts the asynchronous receive. Replies are handled by UdpPacketRecieved on
                // pool threads while the loop below runs.
                BroadcastUdpDiscoveryMessage();

                //Explicitly check if the worker is running, so that polling causes premature rundown of the scan
                if (Worker != null)
                {
                    if (Worker.CancellationPending)
                    {
                        return;
                    }
                }

                EthernetConnectionsLost = new ConcurrentQueue<AttachedDevice>();
                EthernetConnections = new EnumeratedDeviceTarget.CommsType[] { EnumeratedDeviceTarget.CommsType.Tcp, EnumeratedDeviceTarget.CommsType.Rest, EnumeratedDeviceTarget.CommsType.Telnet };
                lock (Lock)
                {
                    Parallel.ForEach(AddressesToScan, Entry =>
                        {
                            if (Entry.Value.Connected)
                            {
                                AttachedDevice Device = DeviceWithIpAddress(Entry.Key);

                                // No listed device uses the address any more, so it is marked
                                // unconnected. It will be probed directly on a later scan, not in
                                // this one.
                                if (Device == null)
                                {
                                    Entry.Value.Connected = false;
                                }
                                else
                                {
                                    //Explicitly check if the worker is running, so that polling causes premature rundown of the scan
                                    if (Worker != null)
                                    {
                                        if (Worker.CancellationPending)
                                        {
                                            return;
                                        }
                                    }
                                    foreach (EnumeratedDeviceTarget.CommsType Type in EthernetConnections)
                                    {
                                        if (Device.AvailableConnectionTypes.ContainsKey(Type))
                                        {
                                            EnumeratedDeviceTarget Connection = Device.AvailableConnectionTypes[Type];
                                            // Found starts from the current flag and is written
                                            // back to the stored record below.
                                            bool Found = Entry.Value.Connected;
                                            // Only connections not yet confirmed in this pass are
                                            // probed, so each address is contacted at most once
                                            // per pass even when it offers several types.
                                            if (Connection.LastScanDetected < mEthernetScanCounter)
                                            {
                                                // The device cannot be reached through this
                                                // connection. It is queued for removal, and the
                                                // return abandons the rest of this address.
                                                if (!Device.ConnectionExists(Connection))
                                                {
                                                    EthernetConnectionsLost.Enqueue(Device);
                                                    return;
                                                }
                                                else
                                                {
                                                    // Every LAN connection of the device is marked as
                                                    // seen in this pass. For example, with Tcp and
                                                    // Telnet both at 4 and the counter at 5, a
                                                    // successful Tcp probe stamps both with 5, so the
                                                    // Telnet check (5 < 5) is false and no second probe
                                                    // is made.
                                                    foreach (EnumeratedDeviceTarget.CommsType ConnType in Device.AvailableConnectionTypes.Keys)
                                                    {
                                                        if (ConnType == EnumeratedDeviceTarget.CommsType.Tcp | ConnType == EnumeratedDeviceTarget.CommsType.Rest | ConnType == EnumeratedDeviceTarget.CommsType.Telnet)
                                                        {
                                                            Device.AvailableConnectionTypes[ConnType].LastScanDetected = mEthernetScanCounter;
                                                        }
                                                    }
                                                    Found = true;
                                                    // The device is reachable, but the stored record
                                                    // says it is not connected. Requeuing it makes
                                                    // CheckFoundDevices merge it again.
                                                    if (!mKnownIpAddresses[Entry.Key].Connected)
                                                    {
                                                        Device.ConnectionSignature.IpAddress = Connection.EthernetPath;
                                                        mFoundDevices.Enqueue(Device);
                                                    }
                                                }
                                            }
                                            mKnownIpAddresses[Entry.Key].Connected = Found;
                                        }
                                        //Explicitly check if the worker is running, so that polling causes premature rundown of the scan
                                        if (Worker != null)
                                        {
                                            if (Worker.CancellationPending)
                                            {
                                                return;
                                            }
                                        }
                                    }
                                }
                            }
                            else if (Entry.Value.SupportsUdp == UdpSupported.Yes && this.mUdpBroadcastWorking)
                            {

                            }
                            else
                            {
                                //Explicitly check if the worker is running, so that polling causes premature rundown of the scan
                                if (Worker != null)
                                {
                                    if (Worker.CancellationPending)
                                    {
                                        return;
                                    }
                                }
                                
                                // The direct probe may itself try unicast UDP before falling back
                                // to REST, TCP and Telnet.
                                AttachedDevice Device = LocateEthernetDevice(Entry.Key, Entry.Value);
                                if (Device != null)
                                {
                                    //Explicitly check if the worker is running, so that polling causes premature rundown of the scan
                                    if (Worker != null)
                                    {
                                        if (Worker.CancellationPending)
                                        {
                                            return;
                                        }
                                    }

                                    // Marks the scan's record. For addresses taken from
                                    // mKnownIpAddresses this is also the stored record.
                                    Entry.Value.Connected = true;
                                    mFoundDevices.Enqueue(Device);
                                }
                            }
                        }
                    );
                }
                //Explicitly check if the worker is running, so that polling causes premature rundown of the scan
                if (Worker != null)
                {
                    if (Worker.CancellationPending)
                    {
                        return;
                    }
                }
                // Removal runs after the parallel loop, one device at a time. Keys are copied with
                // ToArray because each removal deletes entries from AvailableConnectionTypes.
                while (EthernetConnectionsLost.TryDequeue(out AttachedDevice Device))
                {
                    foreach (EnumeratedDeviceTarget.CommsType Type in Device.AvailableConnectionTypes.Keys.ToArray())
                    {
                        if (Type == EnumeratedDeviceTarget.CommsType.Tcp | Type == EnumeratedDeviceTarget.CommsType.Rest | Type == EnumeratedDeviceTarget.CommsType.Telnet)
                        {
                            if (Device.AvailableConnectionTypes.ContainsKey(Type))
                            {
                                DeviceConnectionLost(Device.AvailableConnectionTypes[Type]);
                            }
                        }
                    }
                }

                //Keep the scan alive while UDP discovery responses arrive
                do
                {
                    // The worker, and so mEthernetScanner, which UdpPacketRecieved requires, stays
                    // alive until the UDP window has passed since StartEthernetScan. For example,
                    // if probes finish at 1.2 s, the loop sleeps in 250 ms steps until just after
                    // 3 s. If probes took longer than 3 s, it exits on the first check.
                    // Cancellation also ends the loop.
                    if ((DateTime.Now - mUdpScanStartTime).TotalMilliseconds > mUdpScanTimeout)
                    {
                        break;
                    }
                    Thread.Sleep(250);
                } while (Worker == null || !Worker.CancellationPending);
            }
            catch (Exception ex)
            {
                // Any exception ends the worker quietly, and the completion handler still runs.
                Trace.TraceInformation("Crash during ScanForEthernetDevices:" + ex.Message);
            }
        }

        /// <summary>
        /// The same per-address logic as the worker, run on the caller's thread. It has no
        /// cancellation checks and no UDP wait, does not close the old broadcast socket first, and
        /// does not increment the Ethernet counter. Staleness checks therefore compare against the
        /// counter from the last worker pass.
        /// </summary>
        private void ScanForEthernetDevices_Sync(Dictionary<string, IpAddressInfo> AddressesToScan)
        {
            EnumeratedDeviceTarget.CommsType[] EthernetConnections;
            ConcurrentQueue<AttachedDevice> EthernetConnectionsLost;
            try
            {
                /*Create a lock object here, so we make sure we're not half way through a scan before throwing down*/
                Object Lock = new Object();
                lock (Lock)
                {
                    foreach (KeyValuePair<string, IpAddressInfo> Entry in AddressesToScan)
                    {
                        if (!mKnownIpAddresses.ContainsKey(Entry.Key))
                        {
                            mKnownIpAddresses.TryAdd(Entry.Key, Entry.Value);
                        }
                    }
                }

                BroadcastUdpDiscoveryMessage();

                EthernetConnectionsLost = new ConcurrentQueue<AttachedDevice>();
                EthernetConnections = new EnumeratedDeviceTarget.CommsType[] { EnumeratedDeviceTarget.CommsType.Tcp, EnumeratedDeviceTarget.CommsType.Rest, EnumeratedDeviceTarget.CommsType.Telnet };
                lock (Lock)
                {
                    Parallel.ForEach(AddressesToScan, Entry =>
                        {
                            if (Entry.Value.Connected)
                            {
                                AttachedDevice Device = DeviceWithIpAddress(Entry.Key);

                                if (Device == null)
                                {
                                    Entry.Value.Connected = false;
                                }
                                else
                                {
                                    foreach (EnumeratedDeviceTarget.CommsType Type in EthernetConnections)
                                    {
                                        if (Device.AvailableConnectionTypes.ContainsKey(Type))
                                        {
                                            EnumeratedDeviceTarget Connection = Device.AvailableConnectionTypes[Type];
                                            bool Found = Entry.Value.Connected;
                                            if (Connection.LastScanDetected < mEthernetScanCounter)
                                            {
                                                if (!Device.ConnectionExists(Connection))
                                                {
                                                    EthernetConnectionsLost.Enqueue(Device);
                                                    return;
                                                }
                                                else
                                                {
                                                    foreach (EnumeratedDeviceTarget.CommsType ConnType in Device.AvailableConnectionTypes.Keys)
                                                    {
                                                        if (ConnType == EnumeratedDeviceTarget.CommsType.Tcp | ConnType == EnumeratedDeviceTarget.CommsType.Rest | ConnType == EnumeratedDeviceTarget.CommsType.Telnet)
                                                        {
                                                            Device.AvailableConnectionTypes[ConnType].LastScanDetected = mEthernetScanCounter;
                                                        }
                                                    }
                                                    Found = true;
                                                    if (!mKnownIpAddresses[Entry.Key].Connected)
                                                    {
                                                        Device.ConnectionSignature.IpAddress = Connection.EthernetPath;
                                                        mFoundDevices.Enqueue(Device);
                                                    }
                                                }
                                            }
                                            mKnownIpAddresses[Entry.Key].Connected = Found;
                                        }
                                    }
                                }
                            }
                            else if (Entry.Value.SupportsUdp == UdpSupported.Yes && this.mUdpBroadcastWorking)
                            {

                            }
                            else
                            {
                                AttachedDevice Device = LocateEthernetDevice(Entry.Key, Entry.Value);
                                if (Device != null)
                                {
                                    Entry.Value.Connected = true;
                                    mFoundDevices.Enqueue(Device);
                                }
                            }
                        }
                    );
                }
                while (EthernetConnectionsLost.TryDequeue(out AttachedDevice Device))
                {
                    foreach (EnumeratedDeviceTarget.CommsType Type in Device.AvailableConnectionTypes.Keys.ToArray())
                    {
                        if (Type == EnumeratedDeviceTarget.CommsType.Tcp | Type == EnumeratedDeviceTarget.CommsType.Rest | Type == EnumeratedDeviceTarget.CommsType.Telnet)
                        {
                            if (Device.AvailableConnectionTypes.ContainsKey(Type))
                            {
                                DeviceConnectionLost(Device.AvailableConnectionTypes[Type]);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Trace.TraceInformation("Crash during ScanForEthernetDevices:" + e.Message);
            }
        }

        /// <summary>
        /// Builds a sub-device for one controller port as ScanForSubDevices does, but without
        /// identification or streaming setup. The parameterless constructor gives it no
        /// OpenParameters.
        /// </summary>
        public AttachedDevice createControllerDeviceFromDeviceTarget( EnumeratedDeviceTarget Target, AttachedDevice ArrayController )
        {
            AttachedDevice SubDevice = new AttachedDevice();
            SubDevice.DeviceTarget = Target;
            SubDevice.ConnectionSignature.ArrayPort = Target.Address;
            SubDevice.ConnectionSignature.ControllerIdentity = ArrayController.ConnectionSignature;
            SubDevice.AddFormOfCommunication(Target);
            SubDevice.ParentDevice = ArrayController;
            return SubDevice;
        }
         
        /// <summary>
        /// First reports every existing child of the controller as lost, then lists the
        /// controller's module ports, identifies a device on each, and closes all connections. It
        /// then queues the identified devices one at a time, waiting for each to reach the list,
        /// and finally marks the controller as scanned.
        /// </summary>
        public void ScanForSubDevices(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker Worker = null;
            if (sender != null)
            {
                Worker = sender as BackgroundWorker;
            }
            Object[] ScanData = (Object[])e.Argument;
            e.Result = ScanData[0];

            AttachedDevice Controller = (AttachedDevice)ScanData[1];
            // A device that is not a controller ends the worker at once. The completion handler
            // still runs and raises ControllerScanComplete.
            if (!Controller.IsController)
            {
                return;
            }

            List<AttachedDevice> Identified = new List<AttachedDevice>();
            AttachedDevice[] PreviousChildren = FindChildren(Controller);
            // Existing children are removed first, so that the devices found again arrive as new
            // devices and get fresh positions under the controller.
            for (int i = PreviousChildren.Length - 1; i >= 0; i--)
            {
                DeviceConnectionLost(EnumeratedDeviceTarget.CommsType.ArrayController, PreviousChildren[i].DeviceTarget.Address, Controller.IdentityInfo.PrimarySerialNumber);
            }

            //Explicitly check if the worker is running, so that polling causes premature rundown of the scan
            if (Worker != null)
            {
                if (Worker.CancellationPending)
                {
                    return;
                }
            }

            // Sends the module list query with the controller's lock held, and closes the
            // controller connection afterwards unless KeepConnectionOpen is set.
            foreach (EnumeratedDeviceTarget Target in LocateArraySubTargets(Controller,true))
            {
                //Explicitly check if the worker is running, so that polling causes premature rundown of the scan
                if (Worker != null)
                {
                    if (Worker.CancellationPending)
                    {
                        return;
                    }
                }

                AttachedDevice SubDevice = new AttachedDevice();
                SubDevice.DeviceTarget = Target;
                SubDevice.ConnectionSignature.ArrayPort = Target.Address;
                SubDevice.ConnectionSignature.ControllerIdentity = Controller.ConnectionSignature;
                SubDevice.AddFormOfCommunication(Target);
                SubDevice.ParentDevice = Controller;

                if (this.mSupportsStreamMode)
                    SubDevice.EnableStreamingMode();

                try
                {
                    // A successful identification sets HasBeenIdentified, so CheckFoundDevices
                    // will not identify the device again. An exception on one port is ignored so
                    // the other ports are still tried.
                    if (IdentifyTerminalDevice(SubDevice, true))
                    {
                        Identified.Add(SubDevice);
                    }
                    else
                    {
                        lock (mFailedTargetsLock)
                        {
                            mFailedTargets.Add(Target);
                        }
                    }
                }
                catch { }
            }

            // All connections are closed before the devices are handed to CheckFoundDevices, which
            // opens them again itself if it needs to.
            foreach (AttachedDevice Sub in Identified)
            {
                Sub.CloseConnection();
            }
            Controller.CloseConnection();
            foreach (AttachedDevice Sub in Identified)
            {
                mFoundDevices.Enqueue(Sub);
                // Polls every 50 ms until CheckFoundDevices has inserted this sub-device. Queuing
                // one at a time and waiting keeps sub-devices inserted in the order the controller
                // listed them.
                while (this.mAttachedDevices.Contains(Sub) == false)
                {
                    Thread.Sleep(50);
                }
            }
            Controller.HasBeenScannedForSubDevices = true;
        }

        /// <summary>
        /// A new worker is created on each call. Its completion handler clears mUsbScanner, which
        /// UpdateScanProgress and StopScans test, and then checks whether the scan has finished.
        /// </summary>
        private void StartUsbScan()
        {
            mUsbScanner = new BackgroundWorker();
            mUsbScanner.WorkerSupportsCancellation = true;
            mUsbScanner.DoWork += new DoWorkEventHandler(ScanForUsbDevices);
            mUsbScanner.RunWorkerCompleted += new RunWorkerCompletedEventHandler((sender, complete) =>
                {
                    Trace.TraceInformation("StartUsbScan - Completed USB scan thread");
                    mUsbScanner = null;
                    this.UpdateScanProgress();
                }
             );
            Trace.TraceInformation("StartUsbScan - Beginning USB scan thread");
            // The scan id becomes e.Argument, which ScanForUsbDevices copies to e.Result.
            mUsbScanner.RunWorkerAsync(mCurrentScanId);
            UpdateScanProgress();
            mScanInProgress = true;
        }

        /// <summary>
        /// The scan is complete only when the status is Running, all three worker fields are null,
        /// no sub-device scan is registered and the queue is empty. It is called from each worker's
        /// completion handler and from every timer tick, so whichever of those happens last
        /// triggers completion. For example, if the USB worker finishes while the Ethernet worker
        /// is still waiting for UDP replies, nothing happens; if a reply is still queued when the
        /// Ethernet worker ends, the next tick drains it and then completes the scan.
        /// </summary>
        private void UpdateScanProgress()
        {
            lock (this.mScanStatusUpdateLock)
            {
                if (mScanProgress == ScanStautus.Running && mUsbScanner == null && mEthernetScanner == null && mSerialScanner == null && mArrayControllerScanners.Count == 0 && mFoundDevices.IsEmpty)
                {
                    Trace.TraceInformation("UpdateScanProgress - Scan complete, shutting down and informing watchers");
                    mScanProgress = ScanStautus.Stopped;
                    // OnScanComplete invokes handlers asynchronously, so they may run after the
                    // timer has been disabled.
                    OnScanComplete(null);
                    mCheckFoundDevicesTimer.Enabled = false;
                }
            }
        }

        private void StartSerialScan()
        {
            mSerialScanner = new BackgroundWorker();
            mSerialScanner.WorkerSupportsCancellation = true;
            mSerialScanner.DoWork += new DoWorkEventHandler(ScanForSerialDevices);
            mSerialScanner.RunWorkerCompleted += new RunWorkerCompletedEventHandler((sender, complete) =>
                {
                    Trace.TraceInformation("StartSerialScan - Completed Serial scan thread");
                    mSerialScanner = null;
                    this.UpdateScanProgress();
                }
             );
            Trace.TraceInformation("StartSerialScan - Starting Serial scan thread");
            // No argument is passed, so ScanForSerialDevices stores a null result.
            mSerialScanner.RunWorkerAsync();
            UpdateScanProgress();
            mScanInProgress = true;
        }

        /// <summary>
        /// Scan for supported Ethernet devices
        /// This uses the UDP discovery protocol followed by additional targetted scans
        /// </summary>
        /// <param name="AddressesToScan">The list of addresses to scan for devices</param>
        private void StartEthernetScan(Dictionary<string, IpAddressInfo> AddressesToScan)
        {
            mEthernetScanner = new BackgroundWorker();
            mEthernetScanner.WorkerSupportsCancellation = true;
            mEthernetScanner.DoWork += new DoWorkEventHandler(ScanForEthernetDevices);
            mEthernetScanner.RunWorkerCompleted += new RunWorkerCompletedEventHandler((sender, complete) =>
                {
                    mEthernetScanner = null;

                    Trace.TraceInformation("StartEthernetScan - Completed Ethernet scan thread");
                    this.UpdateScanProgress();
                    this.mEthernetSearchResults = mKnownIpAddresses.ToDictionary(entry => entry.Key, entry => entry.Value.Connected);
                }
             );
            Object[] PassArray = new Object[2];
            PassArray[0] = mCurrentScanId;
            PassArray[1] = AddressesToScan;
            Trace.TraceInformation("StartEthernetScan - Starting Ethernet scan thread");
            mUdpScanStartTime = DateTime.Now;
            mEthernetScanner.RunWorkerAsync(PassArray);
            this.UpdateScanProgress();
            mScanInProgress = true;
        }

  
        /// <summary>
        /// Subscribers are detached first, so no event fires while or after the workers stop. The
        /// lock log is then written to the trace.
        /// </summary>
        public void Terminate(Boolean WaitForTermination)
        {
            ScanComplete = null;
            ControllerScanComplete = null;
            NewDeviceWasDiscovered = null;
            DeviceConnectionsWereChanged = null;
            DeviceWasRemoved = null;
            this.StopScans(WaitForTermination);

            if (LockDeviceCommunications.LockLog != null)
            {
                foreach(string LogInfo in LockDeviceCommunications.LockLog)
                {
                    Trace.TraceInformation("TERMINATE:LOGLOG: " + LogInfo);
                }
            }
        }

        /// <summary>
        /// Only requests cancellation. Workers see it at their next CancellationPending check, so a
        /// probe already under way finishes first. When waiting, Windows Forms messages are pumped
        /// so that RunWorkerCompleted handlers queued to the UI thread can run and clear the worker
        /// fields. An exception from pumping ends the wait.
        /// </summary>
        public void StopScans(Boolean WaitForFullStop)
        {
            if (mUsbScanner != null && mUsbScanner.IsBusy)
                mUsbScanner.CancelAsync();
            
            if (mSerialScanner != null && mSerialScanner.IsBusy)
                mSerialScanner.CancelAsync();
            
            if (mEthernetScanner != null && mEthernetScanner.IsBusy)
                mEthernetScanner.CancelAsync();

            foreach (String SN in mArrayControllerScanners.Keys)
                mArrayControllerScanners[SN].CancelAsync();

            while (WaitForFullStop && (mUsbScanner!=null || mSerialScanner!=null || mEthernetScanner != null || mArrayControllerScanners.Count>0))
            {
                try
                {
                    Application.DoEvents();
                    Thread.Sleep(10);
                }
                catch (Exception ex)
                {
                    Trace.TraceInformation("LocateDevices.StopScans - Exception: " + ex.Message);
                    break;
                }
            }   
        }
        /// <summary>
        /// Used to clear the known lists of devices and Ethernet, TCP & Telnet ports
        /// Use with EXTREME caution
        /// </summary>
        public void ClearAllFoundDevices()
        {
            mFoundDevices = new ConcurrentQueue<AttachedDevice>();
            lock(mAttachedDevicesLock)
            {
                mAttachedDevices.Clear();
            }
            mFailedTargets.Clear();
            mKnownUsbPaths.Clear();
            mKnownSerialPorts.Clear();
            foreach (string Address in mKnownIpAddresses.Keys)
            {
                mKnownIpAddresses[Address].Connected = false;
            }
        }

        /// <summary>
        /// Force a rescan for attached Renmeza devices.  The next scan for devices will NOT scan any
        /// previously known devices.  Attached but previously added devices will be relocated in the
        /// mAttachedDevices list
        /// </summary>
        /// <returns></returns>
        public List<string> RefreshList()
        {
            StopScans(true);
            ClearAllFoundDevices();
            List<string> Errors;
            ScanForDevices(out Errors, null);
            return Errors;
        }

        /// <summary>
        /// Chooses USB or terminal identification from the device's current connection type. Any
        /// other type leaves Success true without identifying the device. The connection is always
        /// closed afterwards, even when KeepConnectionOpen is set.
        /// </summary>
        public bool IdentifyDevice(AttachedDevice Device)
        {
            bool Success = true;

            Device_ConnectionType ConnType = Device.ConnectionType;
            switch (ConnType)
            {
                case Device_ConnectionType.Usb:
                    Success = IdentifyUSBDevice(Device, true);
                    break;
                case Device_ConnectionType.Serial:
                case Device_ConnectionType.Ethernet_Tcp:
                case Device_ConnectionType.Ethernet_Telnet:
                case Device_ConnectionType.Ethernet_Rest:
                    Success = IdentifyTerminalDevice(Device, true);
                    break;
            }

            Device.CloseConnection();

            return Success;
        }

        /// <summary>
        /// Locks on the device's current serial, opens the connection, and sends *IDN?, whose
        /// "Field: value" lines fill the identity. It then sends *SERIAL?, and *MAC? for LAN
        /// devices. Parse problems are collected in IdentificationErrors. When ok ends false, the
        /// previous identity object is put back; when ok ends true, the identity is marked as
        /// identified.
        /// </summary>
        public bool IdentifyTerminalDevice(AttachedDevice Device, bool CloseConnection)
        {
            bool ok = true;
            FpgaIdentity FPGA = null;
            // Kept so that a failed attempt leaves the prior identity, possibly null, in place.
            DeviceIdentity OldIDN = Device.IdentityInfo;
            if (Device.IdentityInfo == null)
                Device.IdentityInfo = new DeviceIdentity();

            Trace.TraceInformation("IDENTIFY: " + Device.DeviceTarget.DeviceComms.ToString() + "(TERMINAL)");

            // A device that has never been identified has a null serial, so this takes the general
            // path.
            using (new LockDeviceCommunications(Device.IdentityInfo.SerialNumber, "Thread " + Thread.CurrentThread.ManagedThreadId.ToString() + " Identify Terminal"))
            {
                try
                {
                    /*Make a connection for ID*/
                    if (!ConnectToDevice(Device))
                    {
                        Device.IdentificationErrors.Add("Failed to open connection to the device");
                        ok = false;
                    }
                    else
                    {
                        // Reset so that only a [BootLoad] line in this response sets it again.
                        Device.IdentityInfo.BootLoaderWasRequested = false;

                        /*Execute ID and save the response
                         */
                        SynchronousResponseReader reader = Device.ExecuteTerminalCommand("*IDN?");
                        List<string> idResponse = reader.TerminalResponse;
                        if (reader.Success)
                        {
                            /*Check if this is truncated, some devices fail to exist the boot loader when in in FW*/
                            if (idResponse[0].ToLower().Contains("fail"))
                            {
                                ok = false;
                            }
                            else
                            {
                                // Each line is matched by the prefix it starts with once trimmed.
                                // Colon is the first ':', and Remove(0, Colon + 1) strips the key.
                                // For example, "Name: Array Controller" gives Name "Array
                                // Controller" and marks the device as a controller. Without a
                                // colon, Colon is -1 and the line is kept whole.
                                foreach (string TrimLine in idResponse)
                                {
                                    string Line = TrimLine.Trim();
                                    int Colon = Line.IndexOf(':');
                                    if (Line.IndexOf("Family") == 0)
                                    {
                                        Line = Line.Remove(0, Colon + 1);
                                        Line = Line.Trim();
                                        Device.IdentityInfo.Family = Line;
                                        if (Line == null || Line == "")
                                        {
                                            Device.IdentificationErrors.Add("*IDN? Family field is empty");
                                        }
                                    }
                                    else if (Line.IndexOf("Name") == 0)
                                    {
                                        Line = Line.Remove(0, Colon + 1);
                                        Line = Line.Trim();
                                        Device.IdentityInfo.Name = Line;
                                        if (Line == null || Line == "")
                                        {
                                            Device.IdentificationErrors.Add("*IDN? Name field is empty");
                                        }
                                        else if (Line.Contains("Array Controller"))
                                        {
                                            Device.IsController = true;
                                        }
                                    }
                                    else if (Line.IndexOf("Part#") == 0)
                                    {
                                        Line = Line.Remove(0, Colon + 1);
                                        Line = Line.Trim();
                                        Device.IdentityInfo.PartNumber = Line;
                                        if (Line == null || Line == "")
                                        {
                                            Device.IdentificationErrors.Add("*IDN? Part# field is empty");
                                        }
                                    }
                                    else if (Line.IndexOf("Processor") == 0)
                                    {
                                        Line = Line.Remove(0, Colon + 1);
                                        Line = Line.Trim();
                                        if (Line == null || Line == "")
                                        {
                                            Device.IdentificationErrors.Add("*IDN? Processor field is empty");
                                        }
                                        else
                                        {
                                            // The value must be "number,version". "ABC,1.5" gives
                                            // FirmwareNumber "ABC" and FirmwareVer 1.5, parsed
                                            // with the "en" culture so '.' is the decimal point
                                            // whatever the locale. Without a comma, Substring(0,
                                            // -1) throws and the whole identification fails
                                            // through the outer catch.
                                            Colon = Line.IndexOf(',');
                                            string Version = Line.Substring(Colon + 1);
                                            Line = Line.Substring(0, Colon);
                                            Device.IdentityInfo.FirmwareNumber = Line;
                                            try
                                            {
                                                Device.IdentityInfo.FirmwareVer = (Convert.ToDecimal(Version, CultureInfo.GetCultureInfo("en")));
                                            }
                                            catch
                                            {
                                                Device.IdentificationErrors.Add("*IDN? Processor field had invalid Version Number: " + Version);
                                            }
                                            if (Line == null || Line == "")
                                            {
                                                Device.IdentificationErrors.Add("*IDN? Processor field has an empty Processor Number");
                                            }
                                        }
                                    }
                                    else if (Line.IndexOf("Bootloader") == 0)
                                    {
                                        Line = Line.Remove(0, Colon + 1);
                                        Line = Line.Trim();
                                        Colon = Line.IndexOf(',');
                                        // "NOT PRESENT" means no bootloader and multi-mode.
                                        // Otherwise the device is multi-mode when the first seven
                                        // characters of the firmware and bootloader numbers match;
                                        // "ABCDEFG1" and "ABCDEFG2" match, for example. That
                                        // comparison needs the Processor line to have come first
                                        // and both numbers to have at least seven characters.
                                        // Otherwise Substring throws and identification fails.
                                        if (Line == null || Line == "")
                                        {
                                            Device.IdentificationErrors.Add("*IDN? Bootloader field is empty");
                                        }
                                        else if (Line == "NOT PRESENT")
                                        {
                                            Device.IdentityInfo.BootloaderNumber = null;
                                            Device.IsMultiMode = true;
                                        }
                                        else
                                        {
                                            string Version = Line.Substring(Colon + 1);
                                            Line = Line.Substring(0, Colon);
                                            Device.IdentityInfo.BootloaderNumber = Line;
                                            string ProcFW;
                                            string BootLoaderFW;
                                            ProcFW = Device.IdentityInfo.FirmwareNumber.Substring(0, 7);
                                            BootLoaderFW = Device.IdentityInfo.BootloaderNumber.Substring(0, 7);
                                            Device.IsMultiMode = ProcFW.Equals(BootLoaderFW);
                                            try
                                            {
                                                Device.IdentityInfo.BootloaderVer = (Convert.ToDecimal(Version, CultureInfo.GetCultureInfo("en")));
                                            }
                                            catch
                                            {
                                                Device.IdentificationErrors.Add("*IDN? Bootloader field had invalid Version Number: " + Version);
                                            }
                                            if (Line == null || Line == "")
                                            {
                                                Device.IdentificationErrors.Add("*IDN? Bootloader field has an empty Bootloader Number");
                                            }
                                        }
                                    }
                                    else if (Line.IndexOf("Image") == 0)
                                    {
                                        Line = Line.Remove(0, Colon + 1);
                                        Line = Line.Trim();
                                        if (Line == null || Line == "")
                                        {
                                            Device.IdentificationErrors.Add("*IDN? Image field is empty");
                                        }
                                        else
                                        {
                                            // Image parsing has its own try, so a value without a
                                            // comma sets ImageFirmwareVer to -1 instead of failing
                                            // the whole identification.
                                            Colon = Line.IndexOf(',');
                                            try
                                            {
                                                string Version = Line.Substring(Colon + 1);
                                                Line = Line.Substring(0, Colon);
                                                Device.IdentityInfo.ImageFirmwareNumber = Line;
                                                try
                                                {
                                                    Device.IdentityInfo.ImageFirmwareVer = (Convert.ToDecimal(Version, CultureInfo.GetCultureInfo("en")));
                                                }
                                                catch
                                                {
                                                    Device.IdentificationErrors.Add("*IDN? Image field had invalid Version Number: " + Version);
                                                }
                                                if (Line == null || Line == "")
                                                {
                                                    Device.IdentificationErrors.Add("*IDN? Image field has empty Image Firmware Number");
                                                }
                                            }
                                            catch
                                            {
                                                Device.IdentityInfo.ImageFirmwareVer = -1;
                                            }
                                        }
                                    }
                                    else if (Line.IndexOf("Serial#") == 0)
                                    {
                                        Line = Line.Remove(0, Colon + 1);
                                        Line = Line.Trim();
                                        // Stored even when too long. *SERIAL? below normally
                                        // overwrites SerialNumber, and this value is used only if
                                        // that command fails.
                                        Device.IdentityInfo.IDNSerialNumber = Line;
                                        if (Line == null || Line == "")
                                        {
                                            Device.IdentificationErrors.Add("*IDN? Serial# field is empty");
                                        }
                                        else if (Line.Length > 16)
                                        {
                                            Device.IdentificationErrors.Add("*IDN? Serial# field is corrupted");
                                        }
                                    }
                                    else if (Line.IndexOf("[BootLoad]") == 0)
                                    {
                                        //Device is in BootLoad Mode
                                        Device.IdentityInfo.BootLoaderWasRequested = true;
                                        Device.IsMultiMode = true;
                                    }
                                    else if (Line.IndexOf("FPGA") == 0)
                                    {
                                        //Remove any previous FPGAs before we restart counting
                                        Device.IdentityInfo.FpgaNumbers.Clear();
                                        // The list is cleared on every FPGA line, so it ends up
                                        // holding only the entry from the last FPGA line of the
                                        // response.
                                        Line = Line.Remove(0, Colon + 1);
                                        Line = Line.Trim();
                                        if (Line == null || Line == "")
                                        {
                                            Device.IdentificationErrors.Add("*IDN? FPGA field is empty");
                                        }
                                        else
                                        {
                                            // Accepts "number,version" or a bare version. A
                                            // version that will not parse becomes "0.0".
                                            Colon = Line.IndexOf(',');
                                            if (Colon != -1)
                                            {
                                                String Version = Line.Substring(Colon + 1);
                                                Line = Line.Substring(0, Colon);
                                                FPGA = new FpgaIdentity();
                                                FPGA.FpgaNumber = Line;
                                                try
                                                {
                                                    FPGA.FpgaVersion = new FpgaVersionNumber(Version);
                                                }
                                                catch
                                                {
                                                    FPGA.FpgaVersion = new FpgaVersionNumber("0.0");
                                                }
                                                Device.IdentityInfo.FpgaNumbers.Add(FPGA);
                                            }
                                            else
                                            {
                                                FPGA = new FpgaIdentity();
                                                FPGA.FpgaNumber = null;
                                                try
                                                {
                                                    FPGA.FpgaVersion = new FpgaVersionNumber(Line);
                                                }
                                                catch
                                                {
                                                    FPGA.FpgaVersion = new FpgaVersionNumber("0.0");
                                                }
                                                Device.IdentityInfo.FpgaNumbers.Add(FPGA);
                                            }
                                        }
                                    }
                                    else if (Line.IndexOf("Enclosure#") == 0)
                                    {
                                        Line = Line.Remove(0, Colon + 1);
                                        Line = Line.Trim();
                                        Device.IdentityInfo.CalculateEnclosureSerialNumberAndPosition(Line);
                                        if (Line == null || Line == "")
                                        {
                                            Device.IdentificationErrors.Add("*IDN? Enclosure# field is empty");
                                        }
                                    }
                                    else if (Line.IndexOf("Fixture") == 0)
                                    {
                                        // A part number containing this fixed text marks a fixture
                                        // hub. The Part# line must come before the Fixture line,
                                        // or PartNumber is still unset.
                                        if (Device.IdentityInfo.PartNumber.Contains("2312"))
                                        {
                                            //Is is a fixture Hub
                                            Device.IsFixtureHub = true;
                                        }

                                        if (Device.GetChildDeviceList() != null)
                                        {
                                            Device.GetChildDeviceList().Clear();
                                        }
                                        /*Device has a fixture attached, execute FIX:IDN? and
                                         * save the response*/
                                        FPGA = null;
                                        // Reset so that only an FPGA line from the FIX:IDN?
                                        // response reaches SetFixtureInfo. When several match, the
                                        // last one wins.
                                        reader = Device.ExecuteTerminalCommand("FIX:IDN?");

                                        if (reader.Success)
                                        {
                                            string FixturePN = null;
                                            string FixtureName = null;
                                            idResponse = reader.TerminalResponse;
                                            foreach (string Line2 in idResponse)
                                            {
                                                //Check the fixture part number
                                                if (Line2.ToUpper().Contains("PART#:"))
                                                {
                                                    Colon = Line2.IndexOf(':');
                                                    if (Colon == -1)
                                                    {
                                                        continue;
                                                    }
                                                    FixturePN = Line2.Substring(Colon + 1).Trim();
                                                    // "Not Set" is treated as no part number.
                                                    if (FixturePN.IndexOf("Not Set") != -1)
                                                    {
                                                        FixturePN = null;
                                                        continue;
                                                    }
                                                }

                                                //Check the fixture name
                                                if (Line2.ToUpper().Contains("NAME:"))
                                                {
                                                    Colon = Line2.IndexOf(':');
                                                    if (Colon == -1)
                                                    {
                                                        continue;
                                                    }
                                                    FixtureName = Line2.Substring(Colon + 1).Trim();
                                                }

                                                if (Line2.ToUpper().Contains("FPGA"))
                                                {
                                                    FPGA = new FpgaIdentity();
                                                    Line = Line2.Trim();
                                                    Colon = Line.IndexOf(':');
                                                    Line = Line.Remove(0, Colon + 1);
                                                    Line = Line.Trim();
                                                    if (Line == null || Line == "")
                                                    {
                                                        Device.IdentificationErrors.Add("*IDN? FPGA field is empty");
                                                    }
                                                    else
                                                    {
                                                        Colon = Line.IndexOf(',');
                                                        if (Colon != -1)
                                                        {
                                                            String Version = Line.Substring(Colon + 1);
                                                            Line = Line.Substring(0, Colon);
                                                            FPGA = new FpgaIdentity();
                                                            FPGA.FpgaNumber = Line;
                                                            try
                                                            {
                                                                FPGA.FpgaVersion = new FpgaVersionNumber(Version);
                                                            }
                                                            catch
                                                            {
                                                                FPGA.FpgaVersion = new FpgaVersionNumber("0.0");
                                                            }
                                                        }
                                                        else
                                                        {
                                                            FPGA = new FpgaIdentity();
                                                            FPGA.FpgaNumber = null;
                                                            try
                                                            {
                                                                FPGA.FpgaVersion = new FpgaVersionNumber(Line);
                                                            }
                                                            catch
                                                            {
                                                                FPGA.FpgaVersion = new FpgaVersionNumber("0.0");
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                            // When a fixture name was found, Line takes the
                                            // fixture part number, so a missing or "Not Set" part
                                            // number produces the error below.
                                            if (FixtureName != null)
                                            {
                                                Device.IdentityInfo.SetFixtureInfo(FixturePN, null, FixtureName, FPGA);
                                                Line = FixturePN;
                                            }
                                        }
                                        if (Line == null || Line == "")
                                        {
                                            Device.IdentificationErrors.Add("Fixture IDN not found, PAM FW may need updated");
                                        }
                                    }
                                }
                                // A part-number calculation failure is only recorded when nothing
                                // else has gone wrong, so the error list points at the first
                                // cause.
                                if ((!Device.IdentityInfo.CalculatePartNumber()) && (Device.IdentificationErrors.Count == 0))
                                {
                                    Device.IdentificationErrors.Add("*IDN? failed to calculate Part Number");
                                }
                            }
                        }
                        else
                        {
                            Device.IdentificationErrors.Add("*IDN? command failed to execute over " + Device.ConnectionType.ToString());
                            return false;
                        }
                        /*Execute SERIAL? and
                         * save the response
                         */
                        try
                        {
                            // Uses the first line, up to 16 characters. If the command itself
                            // fails to run, the serial falls back to the Serial# value from *IDN?.
                            // The serial set here becomes the key that LockDeviceCommunications
                            // and device matching use from then on.
                            reader = Device.ExecuteTerminalCommand("*SERIAL?");
                            idResponse = reader.TerminalResponse;

                            if (reader.Success)
                            {
                                if (idResponse != null && idResponse.Count > 0)
                                {
                                    if (!idResponse[0].ToLower().Contains("fail"))
                                    {
                                        if (idResponse[0].Length > 16)
                                        {
                                            Device.IdentificationErrors.Add("*SERIAL? return value is corrupted");
                                        }
                                        else
                                        {
                                            Device.IdentityInfo.SerialNumber = idResponse[0];
                                        }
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
                                Device.IdentityInfo.SerialNumber = Device.IdentityInfo.IDNSerialNumber;
                            }
                        }
                        catch (Exception ex)
                        {
                            Device.IdentificationErrors.Add("*SERIAL? failed: " + ex.Message);
                        }
                        /*Execute MAC? and
                         * save the response
                         */
                        try
                        {
                            // Asked only when the device already has a LAN connection type. The
                            // first line must be exactly 17 characters, the length of six
                            // two-digit groups with separators, and is stored in lower case.
                            if (Device.AvailableConnectionTypes.ContainsKey(EnumeratedDeviceTarget.CommsType.Tcp) || Device.AvailableConnectionTypes.ContainsKey(EnumeratedDeviceTarget.CommsType.Rest) || Device.AvailableConnectionTypes.ContainsKey(EnumeratedDeviceTarget.CommsType.Telnet))
                            {
                                reader = Device.ExecuteTerminalCommand("*MAC?");
                                idResponse = reader.TerminalResponse;
                                if (reader.Success)
                                {
                                    if (idResponse != null && idResponse.Count > 0)
                                    {
                                        if (!idResponse[0].ToLower().Contains("fail"))
                                        {
                                            if (idResponse[0].Length != 17)
                                            {
                                                Device.IdentificationErrors.Add("*MAC? return value is corrupted");
                                            }
                                            else
                                            {
                                                Device.ConnectionSignature.MacAddress = idResponse[0].ToLower();
                                            }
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
                        catch (Exception ex)
                        {
                            Device.IdentificationErrors.Add("*MAC? failed: " + ex.Message);
                        }
                    }

                }
                catch (Exception ex)
                {
                    // Catches every exception from the steps above, such as an empty response or a
                    // malformed field, and fails the identification.
                    Device.IdentificationErrors.Add("IDN Exception: " + ex.Message);
                    ok = false;
                }
                finally
                {
                    // The connection is closed only when KeepConnectionOpen is off and the caller
                    // asked for it.
                    if (!this.mKeepConnectionOpen)
                    {
                        if (CloseConnection)
                            Device.CloseConnection();
                    }

                    if (!ok)
                        Device.IdentityInfo = OldIDN;
                    else
                        Device.IdentityInfo.HasBeenIdentified = true;
                }
            }
            return ok;

        }


        /// <summary>
        /// Performs device identification over the available USB methods
        /// </summary>
        /// <param name="Device"></param>
        /// <param name="CloseConnection"></param>
        /// <returns></returns>
        private bool IdentifyUSBDevice(AttachedDevice Device, bool CloseConnection)
        {
            bool ok = true;
            bool UsbIsLocked = false;
            DeviceIdentity OldIDN = Device.IdentityInfo;

            Trace.TraceInformation("IDENTIFY: " + Device.DeviceTarget.DeviceComms.ToString() + "(USB)");
            using (new LockDeviceCommunications(Device.IdentityInfo.SerialNumber, "Thread " + Thread.CurrentThread.ManagedThreadId.ToString() + " Identify USB"))
            {
                try
                {
                    /*Make a connection for ID*/
                    if (!ConnectToDevice(Device))
                    {
                        ok = false;
                    }
                    else
                    {
                        // Only this vendor ID is handled. Any other vendor fails identification.
                        if (Device.UsbComms.VendorId == 0x16D0)
                        {
                            //Work out the USB connection type from the product ID
                            switch (Device.UsbComms.ProductId)
                            {
                                case 0x03F6:
                                    Device.UsbConnectionType = Usb_ConnectionType.UsbBoot4550;
                                    break;
                                case 0x0442:
                                    Device.UsbConnectionType = Usb_ConnectionType.UsbBoot87J50;
                                    break;
                                default:
                                    if (Device.UsbComms.ProductId == 0x449)
                                    {
                                        Device.UsbConnectionType = Usb_ConnectionType.DirectWinUsb;
                                        Device.IsMultiMode = false;
                                    }
                                    else
                                    {
                                        //Add Support for direct mode devices
                                        Device.UsbConnectionType = Usb_ConnectionType.DirectWinUsb;
                                    }
                                    break;
                            }

                            string IdentityStr;
                            switch (Device.UsbConnectionType)
                            {
                                case Usb_ConnectionType.DirectWinUsb:
                                    /*Get bootloader mode since we're working in Open, but we don't want locked devices saying they're open*/

                                    bool LockSuccess;
                                    // Locks the device into its binary mode, using the stream
                                    // variant when streaming is enabled. UsbIsLocked makes the
                                    // finally block unlock it.
                                    if (this.mSupportsStreamMode)
                                    {
                                        LockSuccess = Device.UsbComms.TorridonBin_LockUsbMode_Stream();
                                    }
                                    else
                                    {
                                        LockSuccess = Device.UsbComms.commonIO.TorridonBin_LockUsbMode();
                                    }

                                    if (LockSuccess)
                                    {
                                        UsbIsLocked = true;
                                        //Some modes will have a terminal available
                                        if (Device.UsbComms.TorridonBin_HasTerminal())
                                        {
                                            Device.TerminalComms = new Terminal.UsbComms(Device.UsbComms, mUsbTimeout);
                                            Device.UsbConnectionType = Usb_ConnectionType.TerminalWinUsb;
                                            if (!IdentifyTerminalDevice(Device, CloseConnection))
                                            {
                                                ok = false;
                                            }
                                        }
                                        else
                                        {
                                            //No terminal, use custom HID Reports
                                            if (Device.UsbComms.TorridonBin_Identify(out IdentityStr))
                                            {
                                                //Clean the versioning of the device
                                                Device.IdentityInfo = new DeviceIdentity();

                                                if (IdentityStr.ToLower().Contains("proc"))
                                                {
                                                    //Found a legacy USB Custom HID device
                                                    if (!ParseLegacyUsbIdn(IdentityStr, Device))
                                                        ok = false;
                                                }
                                                else
                                                {
                                                    //Found a written based USB Custom HID device
                                                    if (!ParseStandardUsbIdn(IdentityStr, Device))
                                                        ok = false;
                                                }

                                            }
                                            else
                                                ok = false;
                                        }
                                    }
                                    else
                                        ok = false;

                                    break;
                                case Usb_ConnectionType.UsbBoot4550:
                                    // This mode is identified only when LockLegacyBootDevices is
                                    // set. The device is locked in boot, the firmware text and
                                    // bootloader version are read, and name, family and part
                                    // number come from the legacy table. The serial is kept from
                                    // the previous identity.
                                    if (mLockInBoot)
                                    {
                                        Device.UsbComms.TorridonBin_4550LockInBoot();
                                        string BootloaderFw;
                                        decimal BootloaderVer;
                                        IdentifyTorridonBin4550Boot(Device.UsbComms, out BootloaderFw, out BootloaderVer);

                                        //Clean the versioning of the device
                                        Device.IdentityInfo = new DeviceIdentity();
                                        Device.IdentityInfo.BootloaderVer = BootloaderVer;
                                        /*Legacy Boot doesn't support FPGA or Processor FW in a readable way, but we interested in this if we've locked in*/
                                        if (BootloaderFw.Trim() != "")
                                        {
                                            Device.IdentityInfo.FirmwareNumber = BootloaderFw.Trim();
                                        }
                                        else
                                            Device.IdentityInfo.FirmwareNumber = "NOT_PRESENT";
                                        //We can only identify the devices from the processor FW
                                        LegacyDeviceIdentity LegacyID = LegacyIdentity.IdentifyFromDeviceFwNumber(BootloaderFw.Trim());
                                        if (LegacyID != null)
                                        {
                                            Device.IdentityInfo.PartNumber = LegacyID.PartNumber;
                                            Device.IdentityInfo.Family = LegacyID.Family;
                                            Device.IdentityInfo.Name = LegacyID.DeviceName;
                                        }
                                        Device.IdentityInfo.SerialNumber = OldIDN.SerialNumber;
                                    }
                                    else
                                    {
                                        ok = false;
                                    }
                                    break;
                                case Usb_ConnectionType.UsbBoot87J50:
                                    // The result is not checked. If the read failed, IdentityStr
                                    // is null and parsing fails, which leaves IdentityInfo null
                                    // until the block below restores OldIDN.
                                    IdentifyTorridonBin87J50Boot(Device.UsbComms, out IdentityStr);
                                    //Clean the versioning of the device
                                    Device.IdentityInfo = new DeviceIdentity();
                                    if (!ParseStandardUsbBootIdn(IdentityStr, Device))
                                        ok = false;

                                    break;
                                default:
                                    ok = false;
                                    break;
                            }
                        }
                        else
                            ok = false;
                    }
                }
                catch (Exception ex)
                {
                    Trace.TraceInformation("IDENTIFY-ERROR: " + ex.Message);
                    ok = false;
                }
                finally
                {
                    // When the connection stays open, ConnectionOpen is set so that
                    // ConnectToDevice reuses it next time.
                    if (!this.mKeepConnectionOpen && CloseConnection)
                    {
                        if (UsbIsLocked)
                        {
                            Device.UsbComms.TorridonBin_UnlockUsbMode();
                        }
                        Device.CloseConnection();
                    }
                    else
                    {
                        Device.ConnectionOpen = true;
                    }
                }
            }

            if (!ok)
            {
                Device.IdentityInfo = OldIDN;
            }
            else
            {
                Device.IdentityInfo.HasBeenIdentified = true;
            }
            return ok;
        }

        /// <summary>
        /// No I/O happens here. The target simply wraps the path key.
        /// </summary>
        private EnumeratedDeviceTarget LocateUsbTargets(KeyValuePair<string, string> Paths)
        {
            EnumeratedDeviceTarget Target = new EnumeratedDeviceTarget();
            Target.DeviceComms = EnumeratedDeviceTarget.CommsType.Usb;
            Target.UsbPath = Paths.Key;
            Target.DevicePath = Paths.Key;
            return Target;
        }

        /// <summary>
        /// Holds the general lock, so no identification or other probe runs while this port is
        /// open. A target is returned only when the port passes the comms check and the first line
        /// of the "version" reply contains "Firmware Version". Any exception gives null, and the
        /// port is always closed.
        /// </summary>
        private EnumeratedDeviceTarget LocateSerialTargets(string ComPort)
        {
            UsartComms Comms = null;
            using (new LockDeviceCommunications(null, "Thread " + Thread.CurrentThread.ManagedThreadId.ToString() + " Locate Serial:" + ComPort))
            {
                try
                {
                    Comms = new UsartComms(ComPort, false, mSerialTimeout);
                    Comms.OpenPort();
                    if (Comms.CheckComms())
                    {
                        SynchronousResponseReader Reader = Comms.RunCommand("version");
                        List<string> Response = Reader.TerminalResponse;
                        if (Reader.Success && Response[0].Contains("Firmware Version"))
                        {
                            EnumeratedDeviceTarget Target = new EnumeratedDeviceTarget();
                            Target.DeviceComms = EnumeratedDeviceTarget.CommsType.Serial;
                            Target.SerialPort = ComPort;
                            Target.DevicePath = ComPort;
                            return Target;
                        }
                    }
                }
                catch (Exception)
                {
                }
                finally
                {
                    if (Comms != null)
                    {
                        Comms.Close();
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Resolves the name, pings it, and optionally tries unicast UDP. It then finds which
        /// connection types answer and identifies the device through the first one that does. Other
        /// reachable types are added as extra connections. It returns null when resolution, ping or
        /// identification fails.
        /// </summary>
        private AttachedDevice LocateEthernetDevice(string IpAddress, IpAddressInfo Info)
        {
            List<EnumeratedDeviceTarget> Targets = new List<EnumeratedDeviceTarget>();
            bool NotIdentified = true;
            bool TargetsLocated = false;
            AttachedDevice Device = new AttachedDevice(getOpenParameters());
            Device.UsbTimeout = this.mUsbTimeout;
            Device.SerialTimeout = this.mSerialTimeout;
            Device.LanTimeout = this.mLanTimeout;
            Device.ConnectionSignature.IpAddress = IpAddress;
            IPAddress Address = null;
            PingReply Reply = null;
            Ping Pinger = null;
            bool PingSuccess;

            try
            {
                // Host names are accepted as well as literal addresses. Only the first resolved
                // address is used.
                Address = Dns.GetHostAddresses(IpAddress)[0];
            }
            catch
            {
                Trace.TraceInformation("LocateDevices.LocateEthernetDevice: address cannot be resolved: " + IpAddress);
                return null;
            }

            try
            {
                Pinger = new Ping();
                lock (mPingLock)
                {
                    Reply = Pinger.Send(Address);
                }
                PingSuccess = (Reply.Status == IPStatus.Success);
            }
            catch (NotSupportedException)
            {
                //Ping is not available, carry on with the scan
                PingSuccess = true;
            }
            catch
            {
                PingSuccess = false;
            }

            if (!PingSuccess)
            {
                Trace.TraceInformation("LocateDevices.LocateEthernetDevice: No ping response: " + Address.ToString());
                return null;
            }

            // Unicast UDP is tried only when UDP is enabled, no broadcast reply has arrived, the
            // address is not marked No, and no broadcast socket is open. During a scan with
            // broadcast enabled the socket is open, so this path mainly applies when broadcast is
            // disabled. If the reply does not parse, the probes below still run.
            if (mUdpEnabled && !mUdpBroadcastWorking && Info.SupportsUdp != UdpSupported.No && mUdp.UdpClient == null)
            {
                AttachedDevice UdpDevice = LocateUdpDevice(Address);
                if (UdpDevice != null)
                {
                    return UdpDevice;
                }
                Trace.TraceInformation("LocateDevices.LocateEthernetDevice: No UDP response: " + Address.ToString());
            }

            // On the first visit, types are tried in preference order. The first one whose locate
            // routine answers sets TargetsLocated, and later types are only tested with
            // ConnectionExists. For example, with {Rest, Tcp, Telnet}: Rest fails, Tcp answers,
            // and Telnet is added if ConnectionExists succeeds, so Connections becomes {Tcp,
            // Telnet}. Rest, tried before the first success, is not stored and is not tried again
            // on later scans.
            if (Info.Connections.Count < 1)
            {
                List<EnumeratedDeviceTarget.CommsType> FoundConnections = new List<EnumeratedDeviceTarget.CommsType>();
                foreach (EnumeratedDeviceTarget.CommsType Type in mConnectionPreferenceOrder)
                {
                    if (!TargetsLocated)
                    {
                        switch (Type)
                        {
                            case EnumeratedDeviceTarget.CommsType.Rest:
                                foreach (EnumeratedDeviceTarget Target in LocateRestTargets(IpAddress))
                                {
                                    Target.LastScanDetected = mEthernetScanCounter;
                                    Targets.Add(Target);
                                    FoundConnections.Add(Type);
                                    TargetsLocated = true;
                                }
                                break;
                            case EnumeratedDeviceTarget.CommsType.Tcp:
                                foreach (EnumeratedDeviceTarget Target in LocateTcpTargets(IpAddress))
                                {
                                    Target.LastScanDetected = mEthernetScanCounter;
                                    Targets.Add(Target);
                                    FoundConnections.Add(Type);
                                    TargetsLocated = true;
                                }
                                break;
                            case EnumeratedDeviceTarget.CommsType.Telnet:
                                foreach (EnumeratedDeviceTarget Target in LocateTelnetTargets(IpAddress))
                                {
                                    Target.LastScanDetected = mEthernetScanCounter;
                                    Targets.Add(Target);
                                    FoundConnections.Add(Type);
                                    TargetsLocated = true;
                                }
                                break;
                        }
                    }
                    else
                    {
                        EnumeratedDeviceTarget Target = new EnumeratedDeviceTarget();
                        Target.EthernetPath = IpAddress;
                        Target.DevicePath = IpAddress;
                        Target.DeviceComms = Type;
                        if (Device.ConnectionExists(Target))
                        {
                            Target.LastScanDetected = mEthernetScanCounter;
                            Targets.Add(Target);
                            FoundConnections.Add(Type);
                        }
                    }
                }
                Info.Connections = FoundConnections;
            }
            else
            {
                // Later visits use only the stored types, in the stored order, and mark the
                // address connected for each type found.
                foreach (EnumeratedDeviceTarget.CommsType Type in Info.Connections)
                {
                    if (!TargetsLocated)
                    {
                        switch (Type)
                        {
                            case EnumeratedDeviceTarget.CommsType.Rest:
                                foreach (EnumeratedDeviceTarget Target in LocateRestTargets(IpAddress))
                                {
                                    Target.LastScanDetected = mEthernetScanCounter;
                                    Targets.Add(Target);
                                    Info.Connected = true;
                                    TargetsLocated = true;
                                }
                                break;
                            case EnumeratedDeviceTarget.CommsType.Tcp:
                                foreach (EnumeratedDeviceTarget Target in LocateTcpTargets(IpAddress))
                                {
                                    Target.LastScanDetected = mEthernetScanCounter;
                                    Targets.Add(Target);
                                    Info.Connected = true;
                                    TargetsLocated = true;
                                }
                                break;
                            case EnumeratedDeviceTarget.CommsType.Telnet:
                                foreach (EnumeratedDeviceTarget Target in LocateTelnetTargets(IpAddress))
                                {
                                    Target.LastScanDetected = mEthernetScanCounter;
                                    Targets.Add(Target);
                                    Info.Connected = true;
                                    TargetsLocated = true;
                                }
                                break;
                        }
                    }
                    else
                    {
                        EnumeratedDeviceTarget Target = new EnumeratedDeviceTarget();
                        Target.EthernetPath = IpAddress;
                        Target.DevicePath = IpAddress;
                        Target.DeviceComms = Type;
                        if (Device.ConnectionExists(Target))
                        {
                            Target.LastScanDetected = mEthernetScanCounter;
                            Targets.Add(Target);
                            Info.Connected = true;
                        }
                    }
                }
            }

            // Identification uses the first target and is retried once. After two failures the
            // target is recorded as failed, and the next target becomes the candidate. Once a
            // device is identified, later targets are added only for types it does not yet have.
            foreach (EnumeratedDeviceTarget Target in Targets)
            {
                if (NotIdentified)
                {
                    Device.DeviceTarget = Target;
                    if (IdentifyTerminalDevice(Device, true))
                    {
                        // The target is added only if identification itself added no connection.
                        if (Device.AvailableConnectionTypes.Count == 0)
                        {
                            Device.AddFormOfCommunication(Target);
                        }
                        NotIdentified = false;
                    }
                    //Retry the identification once
                    else if (IdentifyTerminalDevice(Device, true))
                    {
                        if (Device.AvailableConnectionTypes.Count == 0)
                        {
                            Device.AddFormOfCommunication(Target);
                        }
                        NotIdentified = false;
                    }
                    else
                    {
                        lock (mFailedTargetsLock)
                        {
                            mFailedTargets.Add(Target);
                        }
                    }
                }
                else if (!Device.AvailableConnectionTypes.ContainsKey(Target.DeviceComms))
                {
                    Device.AddFormOfCommunication(Target);
                }
            }

            if (!NotIdentified)
            {
                // The address must already be a key in mKnownIpAddresses, which the Ethernet
                // worker ensures. Marking it No stops unicast UDP being tried for it again.
                mKnownIpAddresses[IpAddress].SupportsUdp = UdpSupported.No;
                return Device;
            }
            return null;
        }

        /// <summary>
        /// Sends the discovery text to a fixed port on one address and blocks for a single reply,
        /// up to the LAN timeout. A timeout raises SocketException and returns null. Receive
        /// accepts a datagram from any sender, and the reply is attributed to whichever address
        /// sent it. The socket is closed in every case.
        /// </summary>
        public AttachedDevice LocateUdpDevice(IPAddress AbsoluteAddress)
        {
            UdpState state = new UdpState();
            state.UdpClient = new UdpClient();
            state.UdpClient.Client.ReceiveTimeout = (int)(this.mLanTimeout);
            state.EP = new IPEndPoint(AbsoluteAddress, 30303);

            IPEndPoint aux = new IPEndPoint(IPAddress.Any, 0);
            // Binds to any local address and a system-chosen port.
            state.UdpClient.Client.Bind(aux);

            state.UdpClient.EnableBroadcast = false;
            state.UdpClient.MulticastLoopback = false;
            try
            {
                Byte[] sendBytes = Encoding.ASCII.GetBytes("Discovery: Who is out there?");
                state.UdpClient.Send(sendBytes, sendBytes.Length, new IPEndPoint(AbsoluteAddress, 30303));

                //Do a blocking UDP Receive with a single packet incase there is an error in establishing the Direct Device
                byte[] receivedContent = state.UdpClient.Receive(ref state.EP);
                return IdentifyEthernetDevice(receivedContent, state.EP.Address.ToString());
            }
            catch (SocketException)
            {
                return null;
            }
            finally
            {
                state.UdpClient.Close();
                state.UdpClient = null;
            }
        }

        /// <summary>
        /// Returns null when the instance was built without locate parameters.
        /// </summary>
        protected OpenParameters getOpenParameters()
        {
            OpenParameters Params = null;
            if (locateParameters != null)
            {
                Params = locateParameters.openParameters;
            }
            return Params;
        }

        /// <summary>
        /// Returns zero or one REST target, under the general lock. The target gets a clone of the
        /// open parameters. When getOpenParameters returns null, Clone throws, the inner catch
        /// swallows it, and no target is returned.
        /// </summary>
        public List<EnumeratedDeviceTarget> LocateRestTargets(string RestName)
        {
            RestComms Comms = null;
            List<EnumeratedDeviceTarget> Targets = new List<EnumeratedDeviceTarget>();
            using (new LockDeviceCommunications(null, "Thread " + Thread.CurrentThread.ManagedThreadId.ToString() + " Locate ReST:" + RestName))
            {
                try
                {
                    Comms = new RestComms(RestName, mLanTimeout, getOpenParameters());
                    Comms.OpenPort();
                    if (Comms.CheckComms())
                    {
                        try
                        {
                            SynchronousResponseReader Reader = Comms.RunCommand("version");
                            List<string> Response = Reader.TerminalResponse;
                            if (Reader.Success && Response[0].Contains("Firmware Version"))
                            {
                                // The address recorded is the one the comms object resolved, which
                                // is not necessarily the name passed in.
                                string Address = Comms.TargetIp.ToString();
                                EnumeratedDeviceTarget Target = new EnumeratedDeviceTarget();
                                Target.EthernetPath = Address;
                                Target.DevicePath = Address;
                                Target.DeviceComms = EnumeratedDeviceTarget.CommsType.Rest;
                                Target.openParameters = getOpenParameters().Clone();
                                Targets.Add(Target);
                            }
                        }
                        catch
                        {
                        }
                    }
                }
                catch
                {
                    Comms = null;
                }
                finally
                {
                    if (Comms != null)
                    {
                        Comms.Close();
                    }
                }
            }
            return Targets;
        }

        /// <summary>
        /// Like the REST probe but over TCP, with the port argument passed as given. Any exception
        /// gives an empty list.
        /// </summary>
        private List<EnumeratedDeviceTarget> LocateTcpTargets(string TcpName)
        {
            TCPComms Comms = null;
            List<EnumeratedDeviceTarget> Targets = new List<EnumeratedDeviceTarget>();
            using (new LockDeviceCommunications(null, "Thread " + Thread.CurrentThread.ManagedThreadId.ToString() + " Locate TCP:" + TcpName))
            {
                try
                {
                    Comms = new TCPComms(TcpName, -1, mLanTimeout);
                    Comms.OpenPort();
                    if (Comms.CheckComms())
                    {
                        SynchronousResponseReader Reader = Comms.RunCommand("version");
                        List<string> Response = Reader.TerminalResponse;
                        if (Reader.Success && Response[0].Contains("Firmware Version"))
                        {
                            string Address = Comms.TargetIp.ToString();
                            EnumeratedDeviceTarget Target = new EnumeratedDeviceTarget();
                            Target.EthernetPath = Address;
                            Target.DevicePath = Address;
                            Target.DeviceComms = EnumeratedDeviceTarget.CommsType.Tcp;
                            Targets.Add(Target);
                        }
                    }
                }
                catch
                {
                    Comms = null;
                }
                finally
                {
                    if (Comms != null)
                    {
                        Comms.Close();
                    }
                }
            }
            return Targets;
        }

        /// <summary>
        /// Telnet probe on port 23. A target is returned only if the port opens, the comms check
        /// passes, and the "version" reply contains "Firmware Version".
        /// </summary>
        private List<EnumeratedDeviceTarget> LocateTelnetTargets(string TelnetName)
        {
            TelnetComms Comms = null;
            List<EnumeratedDeviceTarget> Targets = new List<EnumeratedDeviceTarget>();
            using (new LockDeviceCommunications(null, "Thread " + Thread.CurrentThread.ManagedThreadId.ToString() + " Locate Telnet:" + TelnetName))
            {
                try
                {
                    Comms = new TelnetComms(TelnetName, 23, mLanTimeout);
                    if (Comms.OpenPort() && Comms.CheckComms())
                    {
                        SynchronousResponseReader Reader = Comms.RunCommand("version");
                        List<string> Response = Reader.TerminalResponse;
                        if (Reader.Success && Response[0].Contains("Firmware Version"))
                        {
                            string Address = Comms.TargetIp.ToString();
                            EnumeratedDeviceTarget Target = new EnumeratedDeviceTarget();
                            Target.EthernetPath = Address;
                            Target.DevicePath = Address;
                            Target.DeviceComms = EnumeratedDeviceTarget.CommsType.Telnet;
                            Targets.Add(Target);
                        }
                    }
                }
                catch
                {
                    Comms = null;
                }
                finally
                {
                    if (Comms != null)
                    {
                        Comms.Close();
                    }
                }
            }
            return Targets;
        }

        /// <summary>
        /// Locks on the controller's serial and sends conf:list:modules?. Each reply line
        /// "address:rest" gives a target whose Address is the text before the first colon, so
        /// "3:module" gives "3". A line starting with FAIL or without a colon records an error, the
        /// last such error wins, and parsing continues. A reader error of "Invalid Response" is
        /// treated as no modules and records no error. Exceptions are not caught, but the finally
        /// block still closes the connection and records the error.
        /// </summary>
        public List<EnumeratedDeviceTarget> LocateArraySubTargets(AttachedDevice Controller, bool CloseConnection)
        {
            List<EnumeratedDeviceTarget> Targets = new List<EnumeratedDeviceTarget>();
            string Error = null;
            using (new LockDeviceCommunications(Controller.IdentityInfo.SerialNumber, "Thread " + Thread.CurrentThread.ManagedThreadId.ToString() + " Locate Sub Devices"))
            {
                try
                {
                    if (ConnectToDevice(Controller))
                    {
                        SynchronousResponseReader Reader = Controller.ExecuteTerminalCommand("conf:list:modules?");
                        List<string> Response = Reader.TerminalResponse;
                        if (Reader.Success)
                        {
                            if (Response != null && Response.Count > 0)
                            {
                                if (Response[0].IndexOf("FAIL") == 0)
                                {
                                    Error = "conf:list:modules? command failed on " + Controller.IdentityInfo.PrimarySerialNumber;
                                }
                                else
                                {
                                    foreach (string Line in Response)
                                    {
                                        if (Line.IndexOf("FAIL") == 0)
                                        {
                                            Error = "conf:list:modules? contained a failure on " + Controller.IdentityInfo.PrimarySerialNumber;
                                        }
                                        else
                                        {
                                            int Colon = Line.IndexOf(':');
                                            if (Colon != -1)
                                            {
                                                EnumeratedDeviceTarget Target = new EnumeratedDeviceTarget();
                                                Target.DeviceComms = EnumeratedDeviceTarget.CommsType.ArrayController;
                                                Target.DevicePath = null;
                                                Target.Address = Line.Substring(0, Colon);
                                                Targets.Add(Target);
                                            }
                                            else
                                            {
                                                Error = "conf:list:modules? contained an invalid response on " + Controller.IdentityInfo.PrimarySerialNumber;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        else if (Reader.Error != "Invalid Response")
                        {
                            Error = "No response for conf:list:modules? on " + Controller.IdentityInfo.PrimarySerialNumber;
                        }
                    }
                    else
                    {
                        Error = "Failed to open a " + Controller.DeviceTarget.DeviceComms.ToString() + " connection to " + Controller.IdentityInfo.PrimarySerialNumber;
                    }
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
                        // AddOrUpdate replaces any earlier error for this controller.
                        mArrayControllerScansErrors.AddOrUpdate(Controller.IdentityInfo.PrimarySerialNumber, Error, (key, oldValue) => Error);
                    }
                }
            }
            return Targets;
        }

        /// <summary>
        /// Closes the previous socket first. Its pending receive callback then gets
        /// ObjectDisposedException, which UdpPacketRecieved catches. The receive is started before
        /// the send, so an early reply is not missed. The message goes to the limited broadcast
        /// address on a fixed port. Returns false, leaving no socket, when UDP or broadcast is
        /// disabled.
        /// </summary>
        public bool BroadcastUdpDiscoveryMessage()
        {
            if (mUdp.UdpClient != null)
            {
                mUdp.UdpClient.Close();
                mUdp.UdpClient = null;
            }

            IPAddress BroadcastAddress = IPAddress.Parse("255.255.255.255");
            if (mUdpEnabled && mUdpBroadcastEnabled)
            {
                if (mUdp.UdpClient == null)
                {
                    mUdp.UdpClient = new UdpClient();
                    mUdp.UdpClient.Client.ReceiveTimeout = (int)mLanTimeout;
                    mUdp.EP = new IPEndPoint(BroadcastAddress, 30303);
                    IPEndPoint LocalEP = new IPEndPoint(IPAddress.Any, 0);
                    mUdp.UdpClient.Client.Bind(LocalEP);
                }
                mUdp.UdpClient.EnableBroadcast = true;
                mUdp.UdpClient.MulticastLoopback = false;
                // mUdp is boxed into the async state, so the callback works on a copy of the
                // struct.
                mUdp.UdpClient.BeginReceive(new AsyncCallback(UdpPacketRecieved), mUdp);
                Byte[] sendBytes = Encoding.ASCII.GetBytes("Discovery: Who is out there?");
                mUdp.UdpClient.Send(sendBytes, sendBytes.Length, new IPEndPoint(BroadcastAddress, 30303));
                return true;
            }
            return false;
        }

        /// <summary>
        /// Splits the reply on CR LF. Each line after the first starts with a key byte, followed by
        /// value bytes. The text before the first CR LF and the line after it are dropped. The next
        /// line is kept as dash-separated hex from BitConverter, and later lines as trimmed ASCII.
        /// A last line without CR LF is never kept. Fewer than three kept lines gives null. For
        /// example, "x\r\nKa\r\nL\x01\x02\r\nMdef\r\n" keeps only key L as "01-02" and key M as
        /// "def", so it is rejected.
        /// </summary>
        private AttachedDevice IdentifyEthernetDevice(byte[] RecievedContent, string IpAddress)
        {
            lock (mUdpIdentitfyLock)
            {
                // we need to split the contents in lines - each line is formatted 'Key'Value'Key'Value
                // so we create a few temporary buffers
                List<UdpLine> receivedLines = new List<UdpLine>();
                byte[] keyByte = new byte[1];
                int receiveloc = 0;
                int messageEnd = RecievedContent.Length;
                // This record replaces any stored record for the address at the end. UDP is marked
                // Yes, the address is marked connected, and the types come from this reply.
                var ConnectionOptions = new IpAddressInfo();
                ConnectionOptions.SupportsUdp = UdpSupported.Yes;
                ConnectionOptions.Connected = true;

                // set up the some state variables
                int charAtMessageLoc;
                List<byte> buffer = new List<byte>();
                UdpLine Line = new UdpLine();
                int LineVal = 0;
                bool ConsumeKey = false;

                // while we've not reached the end of the message loop through messages
                while (receiveloc < messageEnd)
                {
                    // if we hit an 'end of line'
                    if (RecievedContent[receiveloc] == '\r' && (receiveloc + 1) < messageEnd && RecievedContent[(receiveloc + 1)] == (byte)'\n')
                    {
                        if (LineVal > 1)
                        {
                            // if the linenumber is greater than 1 save the processed line which is currently in the buffer to the receiverLines list
                            // if it's line 2 it's the serial number so we don't do a string conversion
                            if (LineVal == 2)
                            {
                                Line.Value = System.BitConverter.ToString(buffer.ToArray());
                                receivedLines.Add(Line);
                            }
                            else
                            {
                                // if it's anything else convert the buffer to a string
                                Line.Value = System.Text.Encoding.ASCII.GetString(buffer.ToArray()).Trim();
                                receivedLines.Add(Line);
                            }
                        }

                        // reset the variables
                        Line = new UdpLine();
                        buffer = new List<byte>();
                        ConsumeKey = true;
                        receiveloc = receiveloc + 2;
                        LineVal++;
                    }
                    else
                    {
                        // if the bool is set we are on a key (first or odd byte) so we save it in line
                        if (ConsumeKey)
                        {
                            Line.Key = RecievedContent[receiveloc];
                            ConsumeKey = false;
                        }
                        else
                        {
                            // we are on a value so we add it to the buffer
                            buffer.Add(RecievedContent[receiveloc]);
                        }
                        receiveloc++;
                    }
                }
                // if there arent at least three lines this is not a complete udp response
                if (receivedLines.Count < 3)
                {
                    return null;
                }

                AttachedDevice FoundDevice = new AttachedDevice(getOpenParameters());
                FoundDevice.DeviceTarget = new EnumeratedDeviceTarget();

                FoundDevice.ConnectionSignature.IpAddress = IpAddress;
                FoundDevice.DeviceTarget.EthernetPath = IpAddress;
                FoundDevice.DeviceTarget.DevicePath = IpAddress;          
                FoundDevice.UsbTimeout = this.mUsbTimeout;
                FoundDevice.SerialTimeout = this.mSerialTimeout;
                FoundDevice.LanTimeout = this.mLanTimeout;
                FoundDevice.DeviceTarget.DeviceComms = EnumeratedDeviceTarget.CommsType.None;

                FoundDevice.IdentityInfo = new DeviceIdentity();
                Trace.TraceInformation("LocateDevices.IdentifyEthernetDevice: Device found: " + IpAddress);
                foreach (var Variable in receivedLines)
                {
                    // Keys not listed here are ignored.
                    switch (Variable.Key)
                    {
                        case ((byte)2):
                            FoundDevice.ConnectionSignature.MacAddress = Variable.Value.ToLower();
                            break;
                        case ((byte)4):	//NetBIOS
                            FoundDevice.IdentityInfo.NetBios = Variable.Value;
                            break;
                        case (byte)128: //Firmware
                            if (Variable.Value == null || Variable.Value == "")
                            {
                                FoundDevice.IdentificationErrors.Add("UDP FW field is empty");
                            }
                            else
                            {
                                // Without a comma nothing is stored and no error is recorded. With
                                // one, the number is stored only if the version parses.
                                LineVal = Variable.Value.IndexOf(',');
                                if (LineVal > -1)
                                {
                                    string Value = Variable.Value.Substring(0, LineVal);
                                    string Version = Variable.Value.Substring(LineVal + 1);
                                    
                                    try
                                    {
                                        decimal FwVer = Convert.ToDecimal(Version, CultureInfo.GetCultureInfo("en"));
                                        FoundDevice.IdentityInfo.FirmwareNumber = Value;
                                        FoundDevice.IdentityInfo.FirmwareVer = FwVer;
                                    }
                                    catch
                                    {
                                        FoundDevice.IdentificationErrors.Add("UDP FW field had invalid Version Number: " + Version);
                                    }
                                    if (Value == null || Value == "")
                                    {
                                        FoundDevice.IdentificationErrors.Add("UDP FW field has empty FW Number");
                                    }
                                }
                            }
                            break;
                        case (byte)129: //Bootloader
                            if (Variable.Value == null || Variable.Value == "")
                            {
                                FoundDevice.IdentificationErrors.Add("UDP Bootloader field is empty");
                            }
                            else if (Variable.Value == "NOT PRESENT")
                            {
                                FoundDevice.IdentityInfo.BootloaderNumber = null;
                            }
                            else
                            {
                                LineVal = Variable.Value.IndexOf(',');
                                if (LineVal > -1)
                                {
                                    string Value = Variable.Value.Substring(0, LineVal);
                                    string Version = Variable.Value.Substring(LineVal + 1);

                                    try
                                    {
                                        decimal BootloaderVersion = Convert.ToDecimal(Version, CultureInfo.GetCultureInfo("en"));
                                        FoundDevice.IdentityInfo.BootloaderNumber = Value;
                                        FoundDevice.IdentityInfo.BootloaderVer = BootloaderVersion;
                                    }
                                    catch
                                    {
                                        FoundDevice.IdentificationErrors.Add("UDP Bootloader field had invalid Version Number: " + Version);
                                    }
                                    if (Value == null || Value == "")
                                    {
                                        FoundDevice.IdentificationErrors.Add("UDP Bootloader field has empty Bootloader Number");
                                    }
                                }
                            }
                            break;
                        case (byte)130: //FPGA
                            if (Variable.Value == null || Variable.Value == "")
                            {
                                FoundDevice.IdentificationErrors.Add("UDP FPGA field is empty");
                            }
                            else
                            {
                                LineVal = Variable.Value.IndexOf(',');
                                var FPGA = new FpgaIdentity();
                                if (LineVal > -1)
                                {

                                    string Value = Variable.Value.Substring(0, LineVal);
                                    string Version = Variable.Value.Substring(LineVal + 1);
                                    FpgaVersionNumber FpgaVersion;
                                    try
                                    {
                                        FpgaVersion = new FpgaVersionNumber(Version);
                                    }
                                    catch
                                    {
                                        FpgaVersion = new FpgaVersionNumber("0.0");
                                    }
                                    FPGA.FpgaNumber = Value;
                                    FPGA.FpgaVersion = FpgaVersion;
                                }
                                else
                                {
                                    FPGA.FpgaNumber = null;
                                    try
                                    {
                                        FPGA.FpgaVersion = new FpgaVersionNumber(Variable.Value);
                                    }
                                    catch
                                    {
                                        FPGA.FpgaVersion = new FpgaVersionNumber("0.0");
                                    }
                                }
                                FoundDevice.IdentityInfo.FpgaNumbers.Add(FPGA);
                            }
                            break;
                        case (byte)131: //Serial Number
                            FoundDevice.IdentityInfo.SerialNumber = Variable.Value;
                            Trace.TraceInformation("LocateDevices.IdentifyEthernetDevice: Device Serial Found: " + Variable.Value);
                            if (Variable.Value == null || Variable.Value == "")
                            {
                                FoundDevice.IdentificationErrors.Add("UDP Serial Number field is empty");
                            }
                            else if (Variable.Value.Length > 16)
                            {
                                FoundDevice.IdentificationErrors.Add("UDP Serial Number field is corrupted");
                            }
                            break;
                        // Only the presence of this key matters; its value is not used. It adds a
                        // REST target stamped with the current Ethernet counter.
                        case (byte)132: //RestPort
                            var RestTargetExist = new EnumeratedDeviceTarget();
                            RestTargetExist.DeviceComms = EnumeratedDeviceTarget.CommsType.Rest;
                            RestTargetExist.EthernetPath = IpAddress;
                            RestTargetExist.DevicePath = IpAddress;
                            RestTargetExist.LastScanDetected = mEthernetScanCounter;
                            FoundDevice.AddFormOfCommunication(RestTargetExist);
                            ConnectionOptions.Connections.Add(EnumeratedDeviceTarget.CommsType.Rest);
                            break;
                        // The value is stored as the TCP port text of a Tcp target.
                        case (byte)133: //TcpPort
                            var TelnetTargetExist = new EnumeratedDeviceTarget();
                            TelnetTargetExist.DeviceComms = EnumeratedDeviceTarget.CommsType.Tcp;
                            TelnetTargetExist.EthernetPath = IpAddress;
                            TelnetTargetExist.DevicePath = IpAddress;
                            TelnetTargetExist.TcpPort = Variable.Value;
                            TelnetTargetExist.LastScanDetected = mEthernetScanCounter;
                            
                            FoundDevice.AddFormOfCommunication(TelnetTargetExist);
                            ConnectionOptions.Connections.Add(EnumeratedDeviceTarget.CommsType.Tcp);
                            break;
                        case (byte)134: //Enclosure Serial Number
                            FoundDevice.IdentityInfo.EnclosureSerialNumber = Variable.Value;
                            if (Variable.Value == null || Variable.Value == "")
                            {
                                FoundDevice.IdentificationErrors.Add("UDP Enclosure Serial Number field is empty");
                            }
                            break;
                        case (byte)135: //Enclosure Position
                            FoundDevice.IdentityInfo.EnclosurePosition = Variable.Value;
                            if (Variable.Value == null || Variable.Value == "")
                            {
                                FoundDevice.IdentificationErrors.Add("UDP Enclosure Position field is empty");
                            }
                            break;
                        case (byte)136: //Alias
                            FoundDevice.IdentityInfo.Alias = Variable.Value;
                            if (Variable.Value == null || Variable.Value == "")
                            {
                                FoundDevice.IdentificationErrors.Add("UDP Alias field is empty");
                            }
                            break;
                        case (byte)137: //Name
                            FoundDevice.IdentityInfo.Name = Variable.Value;
                            if (Variable.Value == null || Variable.Value == "")
                            {
                                FoundDevice.IdentificationErrors.Add("UDP Name field is empty");
                            }
                            else if (Variable.Value.Contains("Array Controller"))
                            {
                                FoundDevice.IsController = true;
                            }
                            break;
                        case (byte)138: //TelnetPort
                            var TelnetTarget = new EnumeratedDeviceTarget();
                            TelnetTarget.DeviceComms = EnumeratedDeviceTarget.CommsType.Telnet;
                            TelnetTarget.EthernetPath = IpAddress;
                            TelnetTarget.DevicePath = IpAddress;
                            TelnetTarget.TelnetPort = Variable.Value;
                            TelnetTarget.LastScanDetected = mEthernetScanCounter;
                            FoundDevice.AddFormOfCommunication(TelnetTarget);
                            ConnectionOptions.Connections.Add(EnumeratedDeviceTarget.CommsType.Telnet);
                            break;
                    }
                }
                // Errors do not stop the device being returned. Without HasBeenIdentified,
                // CheckFoundDevices runs a full identification before merging the device.
                if (!FoundDevice.IdentityInfo.CalculatePartNumber())
                {
                    FoundDevice.IdentificationErrors.Add("UDP failed to calculate Part Number");
                }
                if (FoundDevice.IdentificationErrors.Count == 0)
                {
                    FoundDevice.IdentityInfo.HasBeenIdentified = true;
                }
                else
                    Trace.TraceInformation("LocateDevices.IdentifyEthernetDevice: UDP identify had errors!");
                // Replaces the stored record for the address, along with its connection list. The
                // next full scan's snapshot holds this connected record, so the address is
                // rechecked through the device's connections.
                mKnownIpAddresses.AddOrUpdate(IpAddress, ConnectionOptions, (Ip,oldInfo)=> ConnectionOptions);
                return FoundDevice;
            }

        }

        /// <summary>
        /// Sends one fixed command and reads the reply from the fourth byte onward. 0xFF bytes
        /// become NULs, and spaces and NULs are trimmed. Empty text becomes a fixed NOT_PRESENT
        /// placeholder. Any exception returns false with a null string.
        /// </summary>
        private bool IdentifyTorridonBin87J50Boot(WinUsbDevice Device, out string IdentityStr)
        {
            byte[] SendReportBuffer = new byte[Device.MaxOutPacketSize];
            byte[] ResponseReportBuffer = null;
            bool ok = false;
            byte[] ByteStr = new byte[Device.MaxInPacketSize];
            bool BinVariant = false;
            IdentityStr = null;

            SendReportBuffer[0] = 0x01;
            SendReportBuffer[1] = 0x00;
            SendReportBuffer[2] = 0x00;
            SendReportBuffer[3] = 0x00;
            SendReportBuffer[4] = 0x00;

            try
            {
                ok = Device.SendCommand(SendReportBuffer, out ResponseReportBuffer);

                if (ok)
                {
                    byte[] tmpBuff = new byte[ResponseReportBuffer.Length - 3];
                    Array.Copy(ResponseReportBuffer, 3, tmpBuff, 0, ResponseReportBuffer.Length - 3);

                    for (int i = 0; i < tmpBuff.Length; i++)
                    {
                        if (tmpBuff[i] == 0xFF)
                        {
                            tmpBuff[i] = 0;
                        }

                    }

                    IdentityStr = System.Text.Encoding.ASCII.GetString(tmpBuff);

                    IdentityStr = IdentityStr.Trim(new char[] { ' ', '\0' });

                    if (IdentityStr.Length == 0 || BinVariant)
                    {
                        IdentityStr = "NOT_PRESENT     NOT_PRESENT                     ";
                    }

                    ok = true;
                }
            }
            catch
            {
                ok = false;
                IdentityStr = null;
            }
            return ok;
        }

        /// <summary>
        /// Sends two fixed commands. The first returns identity text from the sixth byte onward; if
        /// any 0xFF byte appears the text becomes blanks. The second gives the version as byte 3
        /// plus byte 2 divided by ten, so 2 and 5 give 2.5. The return value reflects only the
        /// second command.
        /// </summary>
        private bool IdentifyTorridonBin4550Boot(WinUsbDevice Device, out string IdentityStr, out decimal BootVersion)
        {
            byte[] SendReportBuffer = new byte[Device.MaxOutPacketSize];
            byte[] ResponseReportBuffer = null;
            bool ok = false;

            byte[] pByteStr = new byte[Device.MaxInPacketSize];

            bool bFoundBin = false;
            int iStrIndex = 0;

            IdentityStr = null;
            BootVersion = 0;

            SendReportBuffer[0] = 0x04;
            SendReportBuffer[1] = 0x0F;
            SendReportBuffer[2] = 0x01; //Send IdentityStr data
            SendReportBuffer[3] = 0x00;
            SendReportBuffer[4] = 0x00;

            try
            {
                ok = Device.SendCommand(SendReportBuffer, out ResponseReportBuffer);
                for (int reportbytes = 5; reportbytes < ResponseReportBuffer.Length; reportbytes++)
                {
                    pByteStr[iStrIndex++] = ResponseReportBuffer[reportbytes];
                }
                if (ok)
                {
                    foreach (byte B in pByteStr)
                    {
                        if (B == 0xFF)
                        {
                            bFoundBin = true; break;
                        }
                    }

                    IdentityStr = System.Text.Encoding.ASCII.GetString(pByteStr);

                    IdentityStr = IdentityStr.Trim(new char[] { ' ', '\0' });

                    if (IdentityStr.Length == 0 || bFoundBin)
                    {
                        IdentityStr = "                                                ";
                    }
                    ok = true;
                }

                SendReportBuffer[0] = 0x00;
                SendReportBuffer[1] = 0x04;
                SendReportBuffer[2] = 0x00;
                SendReportBuffer[3] = 0x00;
                SendReportBuffer[4] = 0x00;

                ok = Device.SendCommand(SendReportBuffer, out ResponseReportBuffer
                    );
                if (ok)
                {
                    BootVersion += ResponseReportBuffer[3];
                    BootVersion += (decimal)ResponseReportBuffer[2] / 10;
                }
            }
            catch
            {
                ok = false;
                IdentityStr = null;
            }
            return ok;
        }

        /// <summary>
        /// Expects "[prefix,]part,PROC=…&amp;FPGA=…&amp;BOOT=…". The part number is the last comma
        /// field before ",PROC", and the rest is split on '&amp;' and '='. For example,
        /// "X,ABC,PROC=Q12,1.2&amp;FPGA=3.1&amp;BOOT=2" gives part "ABC", firmware "Q12" version
        /// 1.2, FPGA version 3.1 and bootloader version 2. Any exception returns false.
        /// </summary>
        private bool ParseLegacyUsbIdn(String IdentityStr, AttachedDevice Device)
        {
            bool Success = false;
            String[] Values = null, Tmp = null;
            int PartNumber_i, StartProcessor_i;

            try
            {
                if (IdentityStr == null)
                {
                    // A null string goes to the catch and returns false.
                    throw (new ArgumentNullException());
                }
                PartNumber_i = 0;
                StartProcessor_i = 2;

                IdentityStr = IdentityStr.Trim(new char[] { '\n', '\r' });

                Values = new string[3];

                int Location = IdentityStr.IndexOf(",PROC");

                if (Location == -1)
                    return false;

                Values[2] = IdentityStr.Substring(Location + 1);

                Tmp = IdentityStr.Substring(0, Location).Split(',');

                if (Tmp.Length == 2)
                {
                    Values[PartNumber_i] = Tmp[1];
                }
                else if (Tmp.Length == 1)
                {
                    Values[PartNumber_i] = Tmp[0];
                }
                else
                    return false;

                // The legacy table gives the name and family. An unknown part gets a fixed generic
                // name.
                LegacyDeviceIdentity LegacyID = LegacyIdentity.IdentifyFromDevicePartNumber(Values[PartNumber_i].Trim());

                if (LegacyID != null)
                {
                    Device.IdentityInfo.Name = LegacyID.DeviceName;
                    Device.IdentityInfo.Family = LegacyID.Family;
                }
                else
                {
                    Device.IdentityInfo.Name = "Other Torridon Device";
                }

                Device.IdentityInfo.PartNumber = Values[PartNumber_i].Trim();

                Device.IdentityInfo.FpgaNumbers.Clear();
                foreach (String Val in Values[StartProcessor_i].Split('&'))
                {
                    Values = Val.Split('=');

                    //Torridon Log uses Processor FW
                    if (Values[0].Contains("PROC"))
                    {
                        //Fhid protocol uses Q Numbers
                        if (Values[1][0] == 'Q')
                        {
                            int _Location = Values[1].IndexOf(',');
                            if (_Location != -1)
                            {
                                Device.IdentityInfo.FirmwareNumber = Values[1].Substring(0, _Location);
                                Device.IdentityInfo.FirmwareVer = (Convert.ToDecimal(Values[1].Substring(_Location + 1), CultureInfo.GetCultureInfo("en")));
                            }
                        }
                        else
                        {
                            Device.IdentityInfo.FirmwareVer = (Convert.ToDecimal(Values[1], CultureInfo.GetCultureInfo("en")));
                        }
                    }
                    //Torridon Log uses FPGA FW
                    else if (Values[0].Contains("FPGA"))
                    {
                        //USB Fhid Protocol doesn't record FPGA numbers as Q Standard Version Numbers
                        //So we only record it as strictly a Logic Number
                        //Fpgas cannot be empty in this protocol

                        //Remove previous FPGAs before we start counting
                        Device.IdentityInfo.FpgaNumbers.Clear();

                        // The list was just cleared, so this name is always "FPGA1".
                        FpgaIdentity CurFpga = new FpgaIdentity();
                        CurFpga.FpgaNumber = "FPGA" + Convert.ToString(Device.IdentityInfo.FpgaNumbers.Count + 1, CultureInfo.GetCultureInfo("en"));
                        CurFpga.FpgaVersion = new FpgaVersionNumber(Values[1]);
                        Device.IdentityInfo.FpgaNumbers.Add(CurFpga);

                    }
                    //Torridon Log uses the BOOT number FW
                    else if (Values[0].Contains("BOOT"))
                    {
                        //Fhid protocol uses Q Numbers
                        if (Values[1][0] == 'Q')
                        {
                            int _Location = Values[1].IndexOf(',');
                            if (_Location != -1)
                            {
                                Device.IdentityInfo.BootloaderNumber = Values[1].Substring(0, _Location);
                                Device.IdentityInfo.BootloaderVer = (Convert.ToDecimal(Values[1].Substring(_Location + 1), CultureInfo.GetCultureInfo("en")));
                            }
                        }
                        else if (!decimal.TryParse(Values[1], NumberStyles.Any, CultureInfo.GetCultureInfo("en"), out Device.IdentityInfo.BootloaderVer))
                        {
                            Device.IdentityInfo.BootloaderVer = 0;
                        }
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
        /// Attempts to parse an identity string that is returned by a non-boot loader device in accordance
        /// with the following rules:
        /// 32 bytes [0x00~0x1F] Firmware Loaded 16 bytes [0x00~0x0F].  Bootloader 16 bytes [0x10~0x1F]
        /// </summary>
        /// <param name="IdentityStr">Identity string read from the device</param>
        /// <param name="Device">Linked device for all USB communications and
        /// ID mapping</param>
        /// <returns></returns>
        private bool ParseStandardUsbIdn(String IdentityStr, AttachedDevice Device)
        {
            String FwNumber = null, BootNumber = null, SerialNumber = null;
            String FwVer = "0", BootVer = "0";

            /*All vars are unknown until they're worked out*/

            try
            {
                // A string shorter than 16 characters is rejected.
                if (IdentityStr.Length < 16)
                {
                    return false;
                }

                //First 16 bytes are the FW
                FwNumber = IdentityStr.Substring(0, 16).Trim(new char[] { '\0', ' ' });

                //then 16 bytes are the Bootloader
                if (IdentityStr.Length >= 32)
                {
                    BootNumber = IdentityStr.Substring(15, 16).Trim(new char[] { '\0', ' ' });
                }

                //finally the serial number last 16
                if (IdentityStr.Length >= 48)
                {
                    SerialNumber = IdentityStr.Substring(31, 16).Trim(new char[] { '\0', ' ' });
                }

                // A number not starting with 'Q' gets "QTL" prepended, so "ABC" becomes "QTLABC".
                if (FwNumber != null && FwNumber.Length > 0 && FwNumber[0] != 'Q' && FwNumber != "NOT_PRESENT")
                {
                    FwNumber = "QTL" + FwNumber;
                }
                if (BootNumber != null && BootNumber.Length > 0 && BootNumber[0] != 'Q' && FwNumber != "NOT_PRESENT")
                {
                    BootNumber = "QTL" + BootNumber;
                }

                if (SerialNumber != null && SerialNumber.Length > 0)
                {
                    if(SerialNumber[0] != 'Q')
                    {
                        SerialNumber = "QTL" + SerialNumber;
                    }
                    
                }
                else
                {
                    SerialNumber = null;
                }


                //Now find the revsion numbers and merge them up with the values

                int Colon = BootNumber.IndexOf(',');

                if (Colon != -1)
                {
                    String _SerialNumber = BootNumber.Substring(Colon + 1);
                    BootNumber = BootNumber.Substring(0, Colon);
                    FwVer = _SerialNumber;
                }

                if (SerialNumber != null && SerialNumber.Length > 0)
                {
                    Colon = SerialNumber.IndexOf(',');

                    if (Colon != -1)
                    {
                        String _SerialNumber = SerialNumber.Substring(Colon + 1);
                        SerialNumber = SerialNumber.Substring(0, Colon);
                        BootVer = _SerialNumber;
                    }
                }
                else
                {
                    SerialNumber = "NOT_PRESENT";
                    BootVer = "0";
                }

                // The legacy table gives the name and family. Otherwise fixed generic values are
                // used.
                LegacyDeviceIdentity LegacyID = LegacyIdentity.IdentifyFromDevicePartNumber(FwNumber);

                if (LegacyID != null)
                {
                    Device.IdentityInfo.Name = LegacyID.DeviceName;
                    Device.IdentityInfo.Family = LegacyID.Family;
                }
                else
                {
                    Device.IdentityInfo.Name = "Other Torridon Device";
                    Device.IdentityInfo.Family = "Torridon System";
                }

                Device.IdentityInfo.PartNumber = FwNumber;
                Device.IdentityInfo.FirmwareNumber = BootNumber;
                Device.IdentityInfo.FirmwareVer = (Convert.ToDecimal(FwVer, CultureInfo.GetCultureInfo("en")));

                Device.IdentityInfo.BootloaderNumber = SerialNumber;
                Device.IdentityInfo.BootloaderVer = (Convert.ToDecimal(BootVer, CultureInfo.GetCultureInfo("en")));
                Device.IdentityInfo.FpgaNumbers.Clear();
            }
            catch
            {
                // Any exception, including a failed version conversion, returns false.
                return false;
            }

            return true;
        }

        /// <summary>
        /// Attempts to parse an identity string that is returned by a boot loader device in accordance
        /// with the following rules:
        /// 
        /// 16 bytes [0x00~0x0F] Bootloader Number 16 bytes [0x10~0x1F] Firmware Number 16 bytes [0x20~0x2F] Serial Number [0x30~0x37]
        /// </summary>
        /// <param name="IdentityStr">Identity string read from the device</param>
        /// <param name="Device">Linked device for all USB communications and
        /// ID mapping</param>
        /// <returns></returns>
        private bool ParseStandardUsbBootIdn(String IdentityStr, AttachedDevice Device)
        {
            bool Success = false;
            LegacyDeviceIdentity LegacyID = null;

            try
            {
                int NumberLength = 16;
                if (IdentityStr.Length < 16)
                {
                    NumberLength = IdentityStr.Length;
                }

                int Colon;

                if (NumberLength > 0)
                {
                    var Tmp = IdentityStr.Substring(0, NumberLength);
                    if (Tmp[0] != 0 && Tmp.Trim().Length > 0)
                    {
                        Colon = Tmp.IndexOf(',');
                        if (Colon != -1)
                        {
                            if (Tmp[0] != 'Q')
                            {
                                Device.IdentityInfo.BootloaderNumber = "QTL" + Tmp.Substring(0, Colon);
                            }
                            else
                            {
                                Device.IdentityInfo.BootloaderNumber = Tmp.Substring(0, Colon);
                            }

                            // The version is the text after the comma, up to but not including the
                            // field's last character. For "AB,1.50" padded to 16 characters, Colon
                            // is 2, the length taken is 12, and the trimmed text gives 1.50.
                            Device.IdentityInfo.BootloaderVer = (Convert.ToDecimal(IdentityStr.Substring(Colon + 1, Tmp.Length - Colon - 2).Trim(), CultureInfo.GetCultureInfo("en")));
                        }
                        else
                        {
                            if (Tmp[0] != 'Q')
                            {
                                Device.IdentityInfo.BootloaderNumber = "QTL" + Tmp.Substring(0, Colon);
                            }
                            else
                            {
                                Device.IdentityInfo.BootloaderNumber = Tmp.Substring(0, NumberLength).Trim();
                            }
                        }
                    }
                    else
                    {
                        Device.IdentityInfo.BootloaderNumber = "NOT_PRESENT";
                        Device.IdentityInfo.BootloaderVer = 0;
                    }

                    IdentityStr = IdentityStr.Remove(0, NumberLength);
                }

                NumberLength = 16;
                if (IdentityStr.Length < 16)
                {
                    NumberLength = IdentityStr.Length;
                }

                if (NumberLength > 0)
                {
                    var Tmp = IdentityStr.Substring(0, 16);
                    if (Tmp[0] != 0 && Tmp.Trim().Length > 0)
                    {
                        Colon = Tmp.IndexOf(',');
                        if (Colon != -1)
                        {
                            Device.IdentityInfo.FirmwareNumber = Tmp.Substring(0, Colon);
                            Device.IdentityInfo.FirmwareVer = (Convert.ToDecimal(Tmp.Substring(Colon + 1, Tmp.Length - Colon - 2).Trim(), CultureInfo.GetCultureInfo("en")));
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

                    IdentityStr = IdentityStr.Remove(0, NumberLength);
                }

                // The legacy lookup uses the part number when one is set, and the firmware number
                // otherwise.
                if (Device.IdentityInfo.PartNumber != null && Device.IdentityInfo.PartNumber != "NOT_PRESENT")
                {
                    LegacyID = LegacyIdentity.IdentifyFromDevicePartNumber(Device.IdentityInfo.PartNumber);
                }
                else if (Device.IdentityInfo.FirmwareNumber != null && Device.IdentityInfo.FirmwareNumber != "NOT_PRESENT")
                {
                    LegacyID = LegacyIdentity.IdentifyFromDeviceFwNumber(Device.IdentityInfo.FirmwareNumber);
                }

                if (LegacyID != null)
                {
                    Device.IdentityInfo.Family = LegacyID.Family;
                    Device.IdentityInfo.Name = LegacyID.DeviceName;
                    Device.IdentityInfo.PartNumber = LegacyID.PartNumber;
                }

                // The part number is "QTL" plus the text before the last '-', and the serial is
                // the whole field, so "ABC-123" gives part "QTLABC". A serial field without '-'
                // throws and fails the parse.
                string strSn = IdentityStr.Substring(0, 16).Trim();
                if (strSn.Length > 0 && strSn[0] != 0)
                {
                    Colon = strSn.LastIndexOf('-');
                    Device.IdentityInfo.PartNumber = "QTL" + strSn.Substring(0, Colon);
                    Device.IdentityInfo.SerialNumber = strSn.Trim(new char[] { (char)0 });
                }

                Success = true;
            }
            catch (Exception)
            {
                Success = false;
            }
            if (!Success)
            {
                Device.IdentityInfo = null;
            }
            return Success;
        }

        /// <summary>
        /// Runs under the list lock. It looks for an existing owner by matching connection, then by
        /// identity. For a known device it merges identity and signature, adds the connections and
        /// raises ConnectionsChanged if new types appeared. For a new device it sorts the
        /// connections, creates an enclosure if needed, inserts the device at its position and
        /// raises NewDeviceWasDiscovered.
        /// </summary>
        private void DeviceDiscovered(AttachedDevice Device)
        {
            lock (mAttachedDevicesLock)
            {
                AttachedDevice Owner = null;
                Owner = this.DeviceWithMatchingConnection(Device);
                if (Owner == null)
                {
                    Owner = DeviceWithIdentity(Device.IdentityInfo);

                    if (Owner != null)
                    {
                        // For example, an owner that is a controller sub-device and a new device
                        // that is not have the XOR true, so the identity match is rejected.
                        if (Owner.IsControllerSubDevice ^ Device.IsControllerSubDevice)
                        {
                            //If we're logically XOR any of the conditional checks as true, this
                            //device we're using for compare cannot be the same as the new device
                            //because this device is a controller or sub device, as such, ignore it.
                            Owner = null;
                        }
                    }
                }
                if (Owner != null)
                {
                    //KNOWN DEVICE
                    Owner.IdentityInfo.Merge(Device.IdentityInfo);
                    Owner.ConnectionSignature.Merge(Device.ConnectionSignature);


                    Boolean ConnectionsAdded = false;

                    // The existing owner is identified when forced. IdentifyDevice closes its
                    // connection afterwards.
                    if (!Owner.IdentityInfo.HasBeenIdentified && this.mForceIdentification)
                    {
                        //Not ideal for Array Controller, we only need this when communicating
                        IdentifyDevice(Owner);
                    }
                    ConnectionsChangedEventArgs EventDetails = new ConnectionsChangedEventArgs(Owner, mCurrentScanId);

                    foreach (KeyValuePair<EnumeratedDeviceTarget.CommsType, EnumeratedDeviceTarget> Connection in Device.AvailableConnectionTypes)
                    {
                        EnumeratedDeviceTarget.CommsType Type = Connection.Key;
                        EnumeratedDeviceTarget Signature = Connection.Value;
                        // Only types the owner lacked are reported in the event.
                        // AddFormOfCommunication is still called for each USB, serial, REST, TCP
                        // and Telnet entry. Array and fixture-hub entries are not added to an
                        // existing owner.
                        if (!Owner.AvailableConnectionTypes.ContainsKey(Type))
                        {
                            ConnectionsAdded = true;
                            //Current owning device doesn't have the same type of connection
                            //We know it's the same device, so this must be a new connection
                            //type that we were previously unaware of
                            EventDetails.ConnectionAdded(Signature);
                        }
                        switch (Type)
                        {
                            case EnumeratedDeviceTarget.CommsType.Usb:
                                Owner.AddFormOfCommunication(Signature);
                                Owner.UsbConnectionType = Device.UsbConnectionType;
                                break;
                            case EnumeratedDeviceTarget.CommsType.Serial:
                                Owner.AddFormOfCommunication(Signature);
                                break;
                            case EnumeratedDeviceTarget.CommsType.Rest:
                                Owner.AddFormOfCommunication(Signature);
                                break;
                            case EnumeratedDeviceTarget.CommsType.Tcp:
                                Owner.AddFormOfCommunication(Signature);
                                break;
                            case EnumeratedDeviceTarget.CommsType.Telnet:
                                Owner.AddFormOfCommunication(Signature);
                                break;
                        }
                    }
                    if (ConnectionsAdded)
                    {
                        // Resorted and announced only when a new type was added.
                        Owner.AvailableConnectionTypes = SortDeviceConnectionTypes(Owner.AvailableConnectionTypes);
                        OnDeviceConnectionsChanged(EventDetails);
                    }
                    return;
                }
                else
                {
                    //NEW DEVICE
                    Device.AvailableConnectionTypes = SortDeviceConnectionTypes(Device.AvailableConnectionTypes);
                    // With a preference order set, sorting drops unlisted types. For example, a
                    // device whose only connection is Rest, under an order of {Usb}, ends with
                    // none and is discarded here.
                    if (Device.AvailableConnectionTypes.Count < 1)
                    {
                        Trace.TraceInformation("LocateDevices.DeviceDiscovered: UDP identified device reported NO connection types available!");
                        return;
                    }
                    ConnectionsChangedEventArgs EventDetails = new ConnectionsChangedEventArgs(Device, mCurrentScanId);
                    if (!Device.IdentityInfo.HasBeenIdentified && this.mForceIdentification)
                    {
                        /* Bootloader size can be too small to adequately UDP identify a device
                         * Although this is only half of the picture, the device address and
                         * serial number enable us to check what the current firmware is*/
                        IdentifyDevice(Device);
                    }
                    if (Device.AvailableConnectionTypes.ContainsKey(EnumeratedDeviceTarget.CommsType.ArrayController))
                    {
                        // Balances the decrement in TryRemoveConnection, so the parent's count
                        // tracks its listed sub-devices.
                        Device.ParentDevice.NumberOfSubDevices++;
                    }
                    foreach (EnumeratedDeviceTarget Connection in Device.AvailableConnectionTypes.Values)
                    {
                        EventDetails.ConnectionAdded(Connection);
                    }
                    if (Device.IdentityInfo.PartOfMultiDeviceEnclosure)
                    {
                        //Is an enclosure in the list?
                        AttachedDevice Enclosure = FindEnclosure(Device.IdentityInfo);

                        //If the enclosure isn't in the list, insert it into the list
                        if (Enclosure == null)
                        {
                            //Enclosure isn't already known, create a new device that is the enclosure
                            //Add that device to the device list before the current device in position [n]
                            Enclosure = new AttachedEnclosure(Device);
                            // The enclosure is inserted before its first member, so
                            // FindNewPosition can then place the member relative to it.
                            Enclosure.AvailableConnectionTypes = new ConcurrentDictionary<EnumeratedDeviceTarget.CommsType, EnumeratedDeviceTarget>();
                            InsertDevice(Enclosure);
                        }
                        Device.ParentDevice = Enclosure;
                    }
                    InsertDevice(Device);

                    OnNewDeviceFound(Device, EventDetails);
                }
            }
        }

        /// <summary>
        /// The nested lock re-enters, since callers already hold it.
        /// </summary>
        private void InsertDevice(AttachedDevice Device)
        {
            lock (mAttachedDevicesLock)
            {
                int Position = FindNewPosition(Device);
                mAttachedDevices.Insert(Position, Device);
            }
        }

        private int FindNewPosition(AttachedDevice Device)
        {
            /*If it has a valid parent device that is also in the DeviceList, do the following:
             *      Check if this device is an enclosure,
             *          If it is an enclosure, count its children. Return the index of your parent + the number of children +1
             *      If it is not an enclosure, check if this is an array sub-device
             *          If it is not an array sub-device, check if has an parent device index
             *              If it has a parent device index, check if this is user set enclosure position.
             *                  If this is a user set enclosure position, return this index.
             *                  If this is not a user set enclosure position, compare this to the other known child devices
             *                      If the index of a known child device is greater than this one, return the child device index
             *                      If the index of a known child device is lower than this one, continue
             *          If this IS an array sub-device, return Position of parent controller + all previous position + 1
             *
             *Otherwise return the current end of the list +1*/
            if (Device.ParentDevice != null && !Device.ParentDevice.IsFixtureHub)
            {
                // The parent is found by serial number, and the result is -1 if it is not listed.
                int ParentPosition = DevicePosition(Device.ParentDevice);
                AttachedDevice[] Children = FindChildren(Device.ParentDevice);
                /*Device is an enclosure*/
                if (Device.IsEnclosure)
                {
                    // For example, with the parent at index 2 and three children, an enclosure
                    // goes to index 6.
                    return ParentPosition + Children.Length + 1;
                }

                /*Device is an array sub-device*/
                if (Device.IsControllerSubDevice)
                {
                    for (int i = 0; i < Children.Length; i++)
                    {
                        // Children are kept in address order by string comparison. With children
                        // "1" and "3", a new "2" lands at parent + 2. Because the comparison is on
                        // strings, "10" sorts before "2".
                        if (Device.DeviceTarget.Address.CompareTo(Children[i].DeviceTarget.Address) < 0)
                        {
                            return ParentPosition + i + 1;
                        }
                    }
                }
                else
                {
                    for (int i = 0; i < Children.Length; i++)
                    {
                        if (Device.IdentityInfo.EnclosurePosition.CompareTo(Children[i].IdentityInfo.EnclosurePosition) < 0)
                        {
                            return ParentPosition + i + 1;
                        }
                    }
                }
                return ParentPosition + Children.Length + 1;
            }
            else
            {
                // A top-level controller, enclosure or hub that some listed device already names
                // as its parent goes at that child's index, so it precedes the child. Everything
                // else is appended.
                if ((Device.IsController) || (Device.IsEnclosure) || Device.IsFixtureHub)
                {
                    int ParentIndex = -1;

                    lock (mAttachedDevicesLock)
                    {
                        for (int i = 0; i < mAttachedDevices.Count; i++)
                        {
                            if ((mAttachedDevices[i].ParentDevice != null))
                            {
                                if (mAttachedDevices[i].ParentDevice == Device)
                                {
                                    ParentIndex = i;
                                    break;
                                }
                            }
                        }
                        if (ParentIndex > -1)
                        {
                            return ParentIndex;
                        }
                    }
                }

                return mAttachedDevices.Count;
            }

        }

        /// <summary>
        /// Returns true where Comm1 is preferable to Comm2
        /// Returns false where Comm2 is preferable to Comm1
        /// </summary>
        /// <param name="Comm1">Communications 1 for comparison</param>
        /// <param name="Comm2">Communications 2 for comparison</param>
        /// <returns></returns>
        private bool CompareConnections(EnumeratedDeviceTarget.CommsType Comm1, EnumeratedDeviceTarget.CommsType Comm2)
        {
            int Connection1 = int.MaxValue;
            int Connection2 = int.MaxValue;

            for (int i = 0; i < mConnectionPreferenceOrder.Length; i++)
            {
                if (mConnectionPreferenceOrder[i] == Comm1)
                {
                    Connection1 = i;
                }

                if (mConnectionPreferenceOrder[i] == Comm2)
                {
                    Connection2 = i;
                }
            }
            return Connection1 < Connection2;
        }

        /// <summary>
        /// Rebuilds the dictionary by inserting types in preference order. Types not in the order
        /// are dropped, and with no order every entry is copied.
        /// </summary>
        private ConcurrentDictionary<EnumeratedDeviceTarget.CommsType, EnumeratedDeviceTarget> SortDeviceConnectionTypes(ConcurrentDictionary<EnumeratedDeviceTarget.CommsType, EnumeratedDeviceTarget> Connections)
        {
            ConcurrentDictionary<EnumeratedDeviceTarget.CommsType, EnumeratedDeviceTarget> PreferenceSortedList = new ConcurrentDictionary<EnumeratedDeviceTarget.CommsType, EnumeratedDeviceTarget>();
            if (mConnectionPreferenceOrder != null)
            {
                foreach (EnumeratedDeviceTarget.CommsType Type in mConnectionPreferenceOrder)
                {
                    if (Connections.ContainsKey(Type))
                    {
                        PreferenceSortedList.TryAdd(Type, Connections[Type]);
                    }
                }
            }
            else
            {
                foreach (KeyValuePair<EnumeratedDeviceTarget.CommsType, EnumeratedDeviceTarget> Connection in Connections)
                {
                    PreferenceSortedList.TryAdd(Connection.Key, Connection.Value);
                }
            }
            return PreferenceSortedList;
        }

        public EnumeratedDeviceTarget.CommsType[] ConnectionPreferenceOrder
        {
            set
            {
                mConnectionPreferenceOrder = value;
            }
        }

        /// <summary>
        /// Returns a copy, so callers cannot change the list through it.
        /// </summary>
        public AttachedDevice[] AttachedDevices
        {
            get
            {
                AttachedDevice[] Devices = new AttachedDevice[mAttachedDevices.Count];
                mAttachedDevices.CopyTo(Devices);
                return Devices;
            }
        }

        /// <summary>
        /// The number of USB paths the last USB scan found present but locked.
        /// </summary>
        public int LockedUsbDevices
        {
            get
            {
                return mLockedUsbDevices.Count;
            }
        }

        public int LockedSerialDevices
        {
            get
            {
                return mLockedSerialDevices.Count;
            }
        }

        /// <summary>
        /// When set, DeviceDiscovered identifies any device not yet identified before merging or
        /// inserting it.
        /// </summary>
        public bool ForceIdentification
        {
            set
            {
                mForceIdentification = value;
            }
        }

        public bool SupportsStreaming
        {
            get
            {
                return mSupportsStreamMode;
            }
        }

        /// <summary>
        /// Gates identification of the UsbBoot4550 mode. See mLockInBoot.
        /// </summary>
        public bool LockLegacyBootDevices
        {
            get
            {
                return mLockInBoot;
            }
            set
            {
                mLockInBoot = value;
            }
        }

        /// <summary>
        /// When true, the identification routines leave connections open. IdentifyDevice and the
        /// scan workers still close them explicitly.
        /// </summary>
        public bool KeepConnectionOpen
        {
            get
            {
                return mKeepConnectionOpen;
            }
            set
            {
                mKeepConnectionOpen = value;
            }
        }

        public uint UsbTimeout
        {
            get
            {
                return mUsbTimeout;
            }
            set
            {
                mUsbTimeout = value;
            }
        }

        public uint SerialTimeout
        {
            get
            {
                return mSerialTimeout;
            }
            set
            {
                mSerialTimeout = value;
            }
        }

        /// <summary>
        /// Also used as the receive timeout for UDP discovery sockets.
        /// </summary>
        public uint LanTimeout
        {
            get
            {
                return mLanTimeout;
            }
            set
            {
                mLanTimeout = value;
            }
        }

        /// <summary>
        /// Turning this off stops both the broadcast and the unicast UDP queries.
        /// </summary>
        public bool UdpEnabled
        {
            get
            {
                return mUdpEnabled;
            }
            set
            {
                mUdpEnabled = value;
            }
        }

        public bool UdpBroadcastEnabled
        {
            get
            {
                return mUdpBroadcastEnabled;
            }
            set
            {
                mUdpBroadcastEnabled = value;
            }
        }


        public bool UdpPacketBeingProcessed
        {
            get
            {
                return mUdpPacketsBeingProcessed > 0;
            }
        }

        /// <summary>
        /// Returns true once per scan: on the first read after all three workers have finished, no
        /// UDP callback or queue processing is running, and the queue is empty. That read clears
        /// mScanInProgress, so later reads return false until another worker starts. Sub-device
        /// scans are not considered.
        /// </summary>
        public bool ScanJustCompleted
        {
            get
            {
                if (this.mScanInProgress && mUsbScanner == null && mSerialScanner == null && mEthernetScanner == null && mUdpPacketsBeingProcessed < 1 && !this.mDeviceBeingProcessed && mFoundDevices.Count == 0)
                {
                    this.mScanInProgress = false;
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Lists the running scans separated by '/', for example "USB/LAN". It is empty when
        /// nothing is running.
        /// </summary>
        public string ScanStatus
        {
            get
            {
                String Status = "";
                if (this.mUsbScanner != null)
                {
                    Status += "USB";
                }
                if (mSerialScanner != null)
                {
                    if (Status.Length > 0)
                    {
                        Status = Status + "/";
                    }
                    Status = Status + "SERIAL";
                }
                if (mEthernetScanner != null)
                {
                    if (Status.Length > 0)
                    {
                        Status = Status + "/";
                    }
                    Status = Status + "LAN";
                }
                if (mArrayControllerScanners.Count > 0)
                {
                    if (Status.Length > 0)
                    {
                        Status = Status + "/";
                    }
                    Status = Status + "ARRAY";
                }
                return Status;
            }
        }

        /// <summary>
        /// Read-once: the snapshot is cleared when read, so a second read returns null until the
        /// next Ethernet worker completes.
        /// </summary>
        public Dictionary<string, bool> EthernetSearchResults
        {
            get
            {
                Dictionary<string, bool> temp = this.mEthernetSearchResults;
                this.mEthernetSearchResults = null;
                return temp;
            }
        }

        /// <summary>
        /// Returns a copy taken under the lock.
        /// </summary>
        public List<EnumeratedDeviceTarget> FailedDevicetargets
        {
            get
            {
                lock (mFailedTargetsLock)
                {
                    List<EnumeratedDeviceTarget> Failures = new List<EnumeratedDeviceTarget>();

                    if (mFailedTargets != null)
                    {
                        foreach (var Failed in mFailedTargets)
                        {
                            Failures.Add(Failed);
                        }
                    }
                    return Failures;
                }
            }
        }

        /// <summary>
        /// A device is a child when its parent's IdentityInfo is the same object as ParentDevice's.
        /// </summary>
        public AttachedDevice[] FindChildren(AttachedDevice ParentDevice)
        {

            List<AttachedDevice> Children = new List<AttachedDevice>();
            lock (mAttachedDevicesLock)
            {
                foreach (AttachedDevice device in mAttachedDevices)
                {
                    if (device.ParentDevice != null)
                    {
                        if (device.ParentDevice.IdentityInfo == ParentDevice.IdentityInfo)
                        {
                            Children.Add(device);
                        }
                    }
                }

                return Children.ToArray();
            }
        }

        /// <summary>
        /// First looks for a listed device whose ConnectionSignature is == to the original's.
        /// Otherwise it matches each connection type. An array-controller connection is matched
        /// only within the same parent serial and throws if the device has no parent. Fixture-hub
        /// connections are skipped.
        /// </summary>
        public AttachedDevice DeviceWithMatchingConnection(AttachedDevice OriginalDevice)
        {
            AttachedDevice FoundDevice = null;
            lock (mAttachedDevicesLock)
            {
                foreach (AttachedDevice device in mAttachedDevices)
                {
                    if (device.ConnectionSignature == OriginalDevice.ConnectionSignature)
                    {
                        return device;
                    }
                }
            }
            foreach (KeyValuePair<EnumeratedDeviceTarget.CommsType, EnumeratedDeviceTarget> Connection in OriginalDevice.AvailableConnectionTypes)
            {
                if (Connection.Key == EnumeratedDeviceTarget.CommsType.ArrayController)
                {
                    if (OriginalDevice.ParentDevice == null)
                    {
                        throw new Exception(OriginalDevice.IdentityInfo.SerialNumber + " is connected through an Array Controller that cannot be identified");
                    }
                    FoundDevice = DeviceWithConnection(OriginalDevice.AvailableConnectionTypes[EnumeratedDeviceTarget.CommsType.ArrayController], OriginalDevice.ParentDevice.IdentityInfo.SerialNumber);
                    if (FoundDevice != null)
                    {
                        return FoundDevice;
                    }
                }
                else if (Connection.Key != EnumeratedDeviceTarget.CommsType.FixtureHub)
                {
                    FoundDevice = DeviceWithConnection(Connection.Value);
                    if (FoundDevice != null)
                    {
                        return FoundDevice;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Matching uses the field that identifies each type: USB path, serial port, LAN address,
        /// or port address plus parent serial for an array controller. An array-controller lookup
        /// without a parent serial throws.
        /// </summary>
        private AttachedDevice DeviceWithConnection(EnumeratedDeviceTarget Connection, string ParentSerialNumber = null)
        {
            lock (mAttachedDevicesLock)
            {
                foreach (AttachedDevice device in mAttachedDevices)
                {
                    if (device.AvailableConnectionTypes.ContainsKey(Connection.DeviceComms))
                    {
                        EnumeratedDeviceTarget MatchingConnection = device.AvailableConnectionTypes[Connection.DeviceComms];
                        switch (Connection.DeviceComms)
                        {
                            case EnumeratedDeviceTarget.CommsType.Usb:
                                if (MatchingConnection.UsbPath == Connection.UsbPath)
                                {
                                    return device;
                                }
                                break;
                            case EnumeratedDeviceTarget.CommsType.Serial:
                                if (MatchingConnection.SerialPort == Connection.SerialPort)
                                {
                                    return device;
                                }
                                break;
                            case EnumeratedDeviceTarget.CommsType.Rest:
                            case EnumeratedDeviceTarget.CommsType.Telnet:
                            case EnumeratedDeviceTarget.CommsType.Tcp:
                                if (MatchingConnection.EthernetPath == Connection.EthernetPath)
                                {
                                    return device;
                                }
                                break;
                            case EnumeratedDeviceTarget.CommsType.ArrayController:
                                if (ParentSerialNumber != null)
                                {
                                    if (MatchingConnection.Address == Connection.Address && device.ParentDevice.IdentityInfo.SerialNumber == ParentSerialNumber)
                                    {
                                        return device;
                                    }
                                }
                                else
                                {
                                    throw new Exception("The array controller for the device at port " + Connection.Address + " cannot be found");
                                }
                                break;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Same matching as the private overload, but driven by a type and a path string.
        /// </summary>
        public AttachedDevice DeviceWithConnection(EnumeratedDeviceTarget.CommsType Type, string Path, string ParentSerialNumber = null)
        {
            lock (mAttachedDevicesLock)
            {
                foreach (AttachedDevice device in mAttachedDevices)
                {
                    if (device.AvailableConnectionTypes.ContainsKey(Type))
                    {
                        EnumeratedDeviceTarget MatchingConnection = device.AvailableConnectionTypes[Type];
                        switch (Type)
                        {
                            case EnumeratedDeviceTarget.CommsType.Usb:
                                if (MatchingConnection.UsbPath == Path)
                                {
                                    return device;
                                }
                                break;
                            case EnumeratedDeviceTarget.CommsType.Serial:
                                if (MatchingConnection.SerialPort == Path)
                                {
                                    return device;
                                }
                                break;
                            case EnumeratedDeviceTarget.CommsType.Rest:
                            case EnumeratedDeviceTarget.CommsType.Telnet:
                            case EnumeratedDeviceTarget.CommsType.Tcp:
                                if (MatchingConnection.EthernetPath == Path)
                                {
                                    return device;
                                }
                                break;
                            case EnumeratedDeviceTarget.CommsType.ArrayController:
                                if (ParentSerialNumber != null)
                                {
                                    if (MatchingConnection.Address == Path && device.ParentDevice.IdentityInfo.SerialNumber == ParentSerialNumber)
                                    {
                                        return device;
                                    }
                                }
                                else
                                {
                                    throw new Exception("The array controller for the device at port " + Path + " cannot be found");
                                }
                                break;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Searches devices in parallel and returns one with any connection whose EthernetPath
        /// equals the address, or null.
        /// </summary>
        private AttachedDevice DeviceWithIpAddress(string IpAddress)
        {
            AttachedDevice FoundDevice = null;
            lock (mAttachedDevicesLock)
            {
                Parallel.ForEach(mAttachedDevices, Device =>
                {
                    foreach (KeyValuePair<EnumeratedDeviceTarget.CommsType, EnumeratedDeviceTarget> Connection in Device.AvailableConnectionTypes)
                    {
                        if (Connection.Value.EthernetPath != null)
                        {
                            if (Connection.Value.EthernetPath == IpAddress)
                            {
                                FoundDevice = Device;
                                return;
                            }
                        }
                    }
                });
            }
            return FoundDevice;
        }

        /// <summary>
        /// Uses DeviceIdentity.Equals, so what counts as the same identity is decided there.
        /// </summary>
        public AttachedDevice DeviceWithIdentity(DeviceIdentity Target)
        {
            lock (mAttachedDevicesLock)
            {
                foreach (AttachedDevice device in mAttachedDevices)
                {
                    if (device.IdentityInfo.Equals(Target))
                    {
                        return device;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// An enclosure is the listed device whose primary serial equals the child's enclosure
        /// serial.
        /// </summary>
        public AttachedDevice FindEnclosure(DeviceIdentity Child)
        {
            lock (mAttachedDevicesLock)
            {
                foreach (AttachedDevice device in mAttachedDevices)
                {
                    if (device.IdentityInfo.PrimarySerialNumber == Child.EnclosureSerialNumber)
                    {
                        return device;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Matches by SerialNumber and returns -1 when the device is not listed.
        /// </summary>
        private int DevicePosition(AttachedDevice Device)
        {
            lock (mAttachedDevicesLock)
            {
                for (int i = 0; i < mAttachedDevices.Count; i++)
                {
                    if (mAttachedDevices[i].IdentityInfo.SerialNumber == Device.IdentityInfo.SerialNumber)
                    {
                        return i;
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// Removes a lost connection only if it is stale. USB, serial and LAN connections must have
        /// LastScanDetected below the matching counter, so a LAN connection last seen at 4 with the
        /// counter at 5 is removed, while one seen at 5 is kept. Array connections are always
        /// removed. A device left with no connections is removed and announced, together with its
        /// children if it is a controller or hub.
        /// </summary>
        private bool TryRemoveConnection(AttachedDevice Device, EnumeratedDeviceTarget Target)
        {
            //KNOWN DEVICE
            bool Removed = false;
            // Built before the lock and raised only if the connection is actually removed.
            var ServiceInfo = new ConnectionsChangedEventArgs(Device, mCurrentScanId);
            ServiceInfo.ConnectionLost(Target);
            lock (mAttachedDevicesLock)
            {
                switch (Target.DeviceComms)
                {
                    case EnumeratedDeviceTarget.CommsType.Usb:
                        if (Target.LastScanDetected < mUsbScanCounter)
                        {
                            lock (mKnownUsbPathsLock) { mKnownUsbPaths.Remove(Target.UsbPath); }
                            Removed = true;
                        }
                        break;
                    case EnumeratedDeviceTarget.CommsType.Serial:
                        if (Target.LastScanDetected < mSerialScanCounter)
                        {
                            lock (mKnownSerialPortsLock) { mKnownSerialPorts.Remove(Target.SerialPort); }
                            Removed = true;
                        }
                        break;
                    case EnumeratedDeviceTarget.CommsType.Rest:
                    case EnumeratedDeviceTarget.CommsType.Telnet:
                    case EnumeratedDeviceTarget.CommsType.Tcp:
                        if (Target.LastScanDetected < mEthernetScanCounter)
                        {
                            Removed = true;
                            try
                            {
                                // An address missing from the known records throws here, which
                                // cancels the removal.
                                mKnownIpAddresses[Target.EthernetPath].Connected = false;
                            }
                            catch
                            {
                                Removed = false;
                            }
                        }
                        break;
                    case EnumeratedDeviceTarget.CommsType.ArrayController:
                        var ParentDevice = Device.ParentDevice;
                        int SubDevices = ParentDevice.NumberOfSubDevices;
                        ParentDevice.NumberOfSubDevices = SubDevices - 1;
                        Removed = true;
                        break;
                }
                if (Removed)
                {
                    try
                    {
                        // A failure here is ignored, for example when the type has already gone.
                        Device.RemoveFormOfCommunication(Device.AvailableConnectionTypes[Target.DeviceComms]);
                    }
                    catch (Exception)
                    { }

                    if (Device.AvailableConnectionTypes.Count < 1)
                    {
                        /*Remove a child device if this is the controller.
                          Controllers will always host their sub devices*/
                        if (Device.IsController || Device.IsFixtureHub)
                        {
                            // Children are removed without their own removal events.
                            foreach (AttachedDevice Child in this.FindChildren(Device))
                            {
                                mAttachedDevices.Remove(Child);
                            }

                            Device.NumberOfSubDevices = 0;
                        }

                        //If we're an enclosure but there's no parent devices left, remove the parent.
                        if (Device.IdentityInfo.PartOfMultiDeviceEnclosure)
                            if (FindChildren(Device.ParentDevice).Length == 1)
                                mAttachedDevices.Remove(Device.ParentDevice);

                        this.mAttachedDevices.Remove(Device);
                        OnDeviceWasRemoved(Device, ServiceInfo);
                    }
                    else
                    {
                        OnDeviceConnectionsChanged(ServiceInfo);
                    }
                    
                }
            }
            return Removed;
        }
        /// <summary>
        /// Once the first connection is removed, each remaining connection is tried from last to
        /// first, each under its own staleness test. A device whose connections are all stale
        /// therefore disappears in one call.
        /// </summary>
        private void DeviceConnectionLost(EnumeratedDeviceTarget Connection, string ParentSerialNumber = null)
        {
            if (Connection == null)
                return;
            var Device = DeviceWithConnection(Connection, ParentSerialNumber);

            if (TryRemoveConnection(Device, Connection))
            {
                EnumeratedDeviceTarget[] Connections = Device.AvailableConnectionTypes.Values.ToArray();

                for (int Position = Connections.Length - 1; Position >= 0; Position--)
                {
                    TryRemoveConnection(Device, Connections[Position]);
                }
            }
        }

        /// <summary>
        /// Does nothing when no listed device has this path.
        /// </summary>
        private void DeviceConnectionLost(EnumeratedDeviceTarget.CommsType Type, String PathLost, String ParentSerialNumber = null)
        {
            var Device = DeviceWithConnection(Type, PathLost, ParentSerialNumber);
            if (Device == null)
            {
                return;
            }

            if (TryRemoveConnection(Device, Device.AvailableConnectionTypes[Type]))
            {
                EnumeratedDeviceTarget[] Connections = Device.AvailableConnectionTypes.Values.ToArray();

                for (int Position = Connections.Length - 1; Position >= 0; Position--)
                {
                    TryRemoveConnection(Device, Connections[Position]);
                }
            }
        }

        /// <summary>
        /// The timer callback. It skips the tick if a previous one is still running, then drains
        /// the queue. Unidentified devices are identified first, and a failure drops the device
        /// without requeuing it. Each device and its child devices then go through
        /// DeviceDiscovered. Finally it checks whether the whole scan has finished.
        /// </summary>
        public void CheckFoundDevices(object sender, System.EventArgs e)
        {

            if (this.mDeviceBeingProcessed)
            {
                return;
            }
            this.mDeviceBeingProcessed = true;

            AttachedDevice Device;
            while (mFoundDevices.TryDequeue(out Device))
            {
                this.mDeviceBeingProcessed = true;
                if (Device != null)
                {
                    if (Device.IdentityInfo == null || !Device.IdentityInfo.HasBeenIdentified)
                    {
                        if (IdentifyDevice(Device))
                        {
                            Trace.TraceInformation("LocateDevices.CheckFoundDevices: Post identify complete for device: " + Device.IdentityInfo.SerialNumber);
                        }
                        else
                        {
                            Trace.TraceInformation("LocateDevices.CheckFoundDevices: Post identify FAILED for device");
                            continue;
                        }
                    }
                    DeviceDiscovered(Device);
                    Trace.TraceInformation("LocateDevices.CheckForFoundDevices: FOUND: " + Device.IdentityInfo.SerialNumber);

                    // Children reported by the device itself, such as those of a fixture hub, are
                    // merged right after it.
                    List<AttachedDevice> ChildDevices = Device.GetChildDeviceList();
                    if (ChildDevices != null)
                    {
                        foreach (AttachedDevice ChildDevice in ChildDevices)
                        {
                            DeviceDiscovered(ChildDevice);
                            Trace.TraceInformation("LocateDevices.CheckForFoundDevices: FOUND: " + ChildDevice.IdentityInfo.SerialNumber);
                        }
                    }
                }
            }

            // Running this on every tick means completion is detected even when no worker
            // completion follows the last dequeue.
            this.UpdateScanProgress();

            if (mDeviceBeingProcessed)
            {
                mDeviceBeingProcessed = false;
            }
        }

        /// <summary>
        /// Counts itself as an active callback and records that broadcast replies are arriving.
        /// Once the Ethernet worker has gone it returns without EndReceive or re-arming, so that
        /// socket stops listening. Otherwise it re-arms before parsing, so the next reply is not
        /// missed, and queues any device it parses. ObjectDisposedException means the socket was
        /// closed by a newer broadcast.
        /// </summary>
        public void UdpPacketRecieved(IAsyncResult ar)
        {
            mUdpPacketsBeingProcessed++;
            mUdpBroadcastWorking = true;
            try
            {
                if (mEthernetScanner == null)
                {
                    Trace.TraceInformation("LocateDevices.UdpPacketRecieved: Packet rejected as ethernet scanner has already shutdown");
                    return;
                }
                //Working around local variable retaining during async operations, need to test operation with and without local variables for this section
                BackgroundWorker Worker = mEthernetScanner;
                Trace.TraceInformation("LocateDevices.UdpPacketRecieved: Packet received");
                // A boxed copy of mUdp. EndReceive writes the sender's endpoint into this copy.
                UdpState state = (UdpState)ar.AsyncState;

                if (Worker != null)
                {
                    if (Worker.CancellationPending)
                    {
                        return;
                    }
                }

                byte[] receivedContent = state.UdpClient.EndReceive(ar, ref state.EP);

                if (Worker != null)
                {
                    if (Worker.CancellationPending)
                    {
                        return;
                    }
                }

                // Re-armed with the same state, so the next reply is again attributed through this
                // copy.
                state.UdpClient.BeginReceive(new AsyncCallback(UdpPacketRecieved), state);

                // The reply is attributed to the address that sent it.
                AttachedDevice Device = IdentifyEthernetDevice(receivedContent, state.EP.Address.ToString());

                if (Worker != null)
                {
                    if (Worker.CancellationPending)
                    {
                        return;
                    }
                }

                if (Device != null)
                {
                    mFoundDevices.Enqueue(Device);
                }
            }
            catch (ObjectDisposedException objex)
            {
                Trace.TraceInformation("LocateDevices.UdpPacketRecieved: Exception: " + objex.Message);
            }
            catch (NullReferenceException objex)
            {
                Trace.TraceInformation("LocateDevices.UdpPacketRecieved: Exception: " + objex.Message);
            }
            finally
            {
                mUdpPacketsBeingProcessed--;
            }


        }

        /// <summary>
        /// Each subscriber is invoked separately with BeginInvoke, so handlers run asynchronously
        /// on pool threads and their exceptions are not seen here. The sender is the new device.
        /// </summary>
        protected virtual void OnNewDeviceFound(AttachedDevice DeviceAdded, ConnectionsChangedEventArgs e)
        {
            DeviceConnectionChangedHandler Handler = NewDeviceWasDiscovered;
            if (NewDeviceWasDiscovered != null)
            {
                var InvocationList = Handler.GetInvocationList();
                for (int i = 0; i < InvocationList.Count(); i++)
                {
                    ((DeviceConnectionChangedHandler)InvocationList[i]).BeginInvoke(DeviceAdded, e, null, null);
                }
            }
        }

        /// <summary>
        /// The sender is this LocateDevices, and the event arguments carry the device and the
        /// connections added or lost.
        /// </summary>
        protected virtual void OnDeviceConnectionsChanged(ConnectionsChangedEventArgs e)
        {
            DeviceConnectionChangedHandler Handler = DeviceConnectionsWereChanged;
            if (DeviceConnectionsWereChanged != null)
            {
                var InvocationList = Handler.GetInvocationList();
                for (int i = 0; i < InvocationList.Count(); i++)
                {
                    ((DeviceConnectionChangedHandler)InvocationList[i]).BeginInvoke(this, e, null, null);
                }
            }
        }

        /// <summary>
        /// The sender is the removed device. The event arguments carry the lost connection.
        /// </summary>
        protected virtual void OnDeviceWasRemoved(AttachedDevice DeviceLost, ConnectionsChangedEventArgs e)
        {
            DeviceConnectionChangedHandler Handler = DeviceWasRemoved;
            if (DeviceWasRemoved != null)
            {
                var InvocationList = Handler.GetInvocationList();
                for (int i = 0; i < InvocationList.Count(); i++)
                {
                    ((DeviceConnectionChangedHandler)InvocationList[i]).BeginInvoke(DeviceLost, e, null, null);
                }
            }
        }

        /// <summary>
        /// The sender is the controller's list entry, and the arguments are empty.
        /// </summary>
        protected virtual void OnControllerScanComplete(AttachedDevice ArrayController, EventArgs e)
        {
            EventHandler Handler = ControllerScanComplete;
            if (ControllerScanComplete != null)
            {
                var InvocationList = Handler.GetInvocationList();
                for (int i = 0; i < InvocationList.Count(); i++)
                {
                    ((EventHandler)InvocationList[i]).BeginInvoke(ArrayController, e, null, null);
                }
            }
        }

        /// <summary>
        /// The sender is this LocateDevices, and the arguments are null.
        /// </summary>
        protected virtual void OnScanComplete(EventArgs e)
        {
            EventHandler Handler = ScanComplete;
            if (ScanComplete != null)
            {
                Handler.BeginInvoke(this, e, null, null);
            }
        }
    }
}
