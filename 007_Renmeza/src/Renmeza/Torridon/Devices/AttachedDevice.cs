/*
 * Represents one attached device that can be reached over several kinds of link: USB, serial, TCP,
 * Telnet, REST, a parent array controller's channel, or a fixture hub. It keeps one of those links
 * as the current target and opens, probes, uses and closes a channel on it. Links are held in a
 * dictionary keyed by link kind, and DeviceTarget picks the active one; ConnectionType and
 * EthernetConnectionType are derived from it, so every open, command and close call branches on
 * that choice. OpenConnection builds either a raw WinUsbDevice or an ITerminalComms channel and
 * checks it before storing it. The command methods then send text or binary commands over the
 * stored terminal channel and raise DeviceTimeout once, until the flag is cleared, when a reply
 * reports a timeout. Equality is decided from identity data rather than references, and a hub that
 * carries a fixture can produce a child device that points back to it as its parent.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Threading;

using Renmeza.Torridon.Terminal;
using Renmeza.Torridon.WinUsb;

namespace Renmeza.Torridon.Devices
{
    /// <summary>
    /// State is shared between caller threads and the thread-pool work items started by
    /// BeginTerminalCommand; within this class, locks are taken only around the connection
    /// dictionary and inside CloseConnection.
    /// </summary>
    public class AttachedDevice
    {

        #region Event Handler

        /// <summary>
        /// A nested delegate type, so that OnDeviceTimeout can cast each subscriber to it and use
        /// its BeginInvoke/EndInvoke pair to run handlers asynchronously.
        /// </summary>
        public delegate void EventHandler(object sender, EventArgs e);

        /// <summary>
        /// Raised when a command reply carries the error text "TIMEOUT" while mTimeoutMessageSent
        /// is still false; handlers run through BeginInvoke, not on the thread that issued the
        /// command.
        /// </summary>
        public event EventHandler DeviceTimeout;

        #endregion

        const int HWND_BROADCAST = 65535;
        
        /// <summary>
        /// Every link the device has been found on, with at most one entry per link kind;
        /// AddFormOfCommunication replaces an existing entry of the same kind.
        /// </summary>
        private ConcurrentDictionary<EnumeratedDeviceTarget.CommsType, EnumeratedDeviceTarget> mAvailableConnections;
        /// <summary>
        /// Null until IdentityInfo is set; ToString and operator == cope with null, but members
        /// such as HasCompleteInformation, HasFixture, GetFixtureSNo and OpenRestComms read through
        /// it directly and need it set first.
        /// </summary>
        private DeviceIdentity mIdentity;
        /// <summary>
        /// The current link; when it is null, ConnectionType and EthernetConnectionType both report
        /// None, so OpenConnection refuses to open.
        /// </summary>
        private EnumeratedDeviceTarget mTargetInfo;
        /// <summary>
        /// Compared by operator == when neither device has a serial number; a fixture child built
        /// by createFixtureDevice gets a fresh one that refers to the hub's.
        /// </summary>
        private Torridon.Devices.ConnectionIdentity mConnectionIdentity;
        /// <summary>
        /// The text/binary command channel for every link except the raw USB kinds; child devices
        /// on an ArrayController link build their own channel on top of the parent's instance of
        /// this field.
        /// </summary>
        private Renmeza.Torridon.Terminal.ITerminalComms mTerminalComms;
        /// <summary>
        /// The raw WinUsb handle, set only for DirectWinUsb, UsbBoot4550 and UsbBoot87J50 links; it
        /// stays null for TerminalWinUsb, where the device is reached through mTerminalComms
        /// instead.
        /// </summary>
        private WinUsbDevice mUsbComms;
        /// <summary>
        /// Set from outside through UsbConnectionType; on a USB target it must be something other
        /// than None before OpenConnection, or the open fails.
        /// </summary>
        private Usb_ConnectionType mUsbConnectionType;
        /// <summary>
        /// Needed by ArrayController links, which talk through the parent's terminal channel, and
        /// by IsFixture, which asks whether the parent is a fixture hub.
        /// </summary>
        private AttachedDevice mParentDevice;
        private List<String> mIdentificationErrors;
        /// <summary>
        /// The ethernet path of the most recently added TCP, REST or Telnet link; IpAddress hides
        /// it once no such link is registered.
        /// </summary>
        private String mIpAddress;
        /// <summary>
        /// Guards the swap and update of mAvailableConnections; the dictionary itself is
        /// concurrent, so this lock adds atomicity to the check-then-add in AddFormOfCommunication.
        /// </summary>
        private Object mAvailableConnectionsLock;
        /// <summary>
        /// Held for the whole of CloseConnection; it is protected, so derived classes can take the
        /// same lock.
        /// </summary>
        protected Object mConnectionLock;
        private bool mConnectionOpen;
        private bool mIsController;
        private bool mIsFixtureHub;
        protected bool mIsEnclosure;
        /// <summary>
        /// Set by createFixtureDevice together with mNumberOfSubDevices, so a hub that produced its
        /// fixture child reports itself as scanned with one sub-device.
        /// </summary>
        private bool mHasScannedForSubDevices;
        private Int32 mNumberOfSubDevices;
        private bool mUpdateAvailable;
        /// <summary>
        /// Together with mMultiModeBootLoadRequested and the identity's BootLoaderWasRequested
        /// flag, this decides whether DeviceMode reports bootloader or run mode on TCP and USB
        /// links.
        /// </summary>
        private bool mIsMultiMode;
        private bool mMultiModeBootLoadRequested;
        private bool mSupportsStreamMode;
        /// <summary>
        /// Latch that limits DeviceTimeout to one raise; OpenConnection clears it, and so does
        /// writing false to TimeoutHasBeenFlagged.
        /// </summary>
        private bool mTimeoutMessageSent;
        /// <summary>
        /// Each link family has its own timeout; it is passed to the channel constructor when the
        /// link is opened, and the matching setter also pushes a new value into a channel that is
        /// already open.
        /// </summary>
        private UInt32 mUsbTimeout;
        private UInt32 mSerialTimeout;
        private UInt32 mLanTimeout;

        /// <summary>
        /// Passed only to RestComms; it is null for devices built with the other constructors.
        /// </summary>
        private OpenParameters openParameters;

        #region Constructors

        //Blank module is used to print a message saying no device found
		public AttachedDevice()
        {
            // Leaves every field at its empty value, with no target and no identity; ToString on
            // such an instance gives "Unknown".
            Initialise();
        }

        public AttachedDevice(OpenParameters openParameters)
        {
            // Used to pass additional parameters, e.g. for rest connection
            this.openParameters = openParameters;
            // openParameters is assigned before Initialise, which never touches that field, so the
            // value survives.
            Initialise();
        }

        public AttachedDevice(EnumeratedDeviceTarget enumeratedDeviceTarget)
        {
            Initialise();
            // Must come after Initialise, which resets mTargetInfo to null. The link becomes the
            // current target without being added to AvailableConnectionTypes, so
            // ChangeConnectionType and OpenConnectionType cannot reselect it until
            // AddFormOfCommunication registers it.
            DeviceTarget = enumeratedDeviceTarget;
        }
		
        /// <summary>
        /// Resets all connection, identity and scan state to empty; the three timeout fields are
        /// not touched and stay at zero until their setters run.
        /// </summary>
        private void Initialise()
        {
            mIdentity = null;
            mTerminalComms = null;
            mConnectionIdentity = new ConnectionIdentity();
            mUsbComms = null;
            mConnectionOpen = false;
            mUsbConnectionType = Usb_ConnectionType.None;
            mIpAddress = null;
            mIdentificationErrors = new List<string>();
            mTargetInfo = null;
            // The two lock objects are created here, so this must run before anything else in an
            // instance uses AvailableConnectionTypes or CloseConnection.
            mAvailableConnectionsLock = new object();
            mConnectionLock = new Object();
            IsController = false;
            IsFixtureHub = false;
            mIsEnclosure = false;
            mNumberOfSubDevices = 0;
            mHasScannedForSubDevices = false;
            mParentDevice = null;
            mUpdateAvailable = false;
            mIsMultiMode = false;
            mMultiModeBootLoadRequested = false;
            mSupportsStreamMode = false;

            // A new empty dictionary per instance; AvailableConnectionTypes can later swap in
            // another one wholesale.
            mAvailableConnections = new ConcurrentDictionary<EnumeratedDeviceTarget.CommsType, EnumeratedDeviceTarget>();
            mTimeoutMessageSent = false;

        }

        #endregion

        /// <summary>
        /// Builds a channel for the current target's link kind, checks that it can talk, and only
        /// then stores it and marks the connection open. Any failure, including an exception thrown
        /// by a channel constructor, gives false; channels that opened but failed their check are
        /// closed before returning.
        /// </summary>
        public bool OpenConnection( )
        {
            // Cleared on every call, including the early return below, so each open attempt can
            // raise DeviceTimeout again.
            mTimeoutMessageSent = false;

            // An already open connection is reported as success without re-testing it; use
            // CheckComms or ConnectionExists to probe a live link.
            if ( mConnectionOpen ) return true;

            // Make sure that we dont have open object hanging around

            if ( mTerminalComms != null )
            {
                // Any stale channel left from an earlier open, even one already closed by
                // CloseConnection, is closed and dropped before a new one is built.
                mTerminalComms.Close();
                mTerminalComms = null;
            }

            if ( mUsbComms != null )
            {
                mUsbComms.Close();
                mUsbComms = null;
            }

            // A null target, a FixtureHub target with no matching branch, or an unknown kind all
            // stop here or in the default case below.
            if ( ConnectionType == Device_ConnectionType.None)
                return false;

            try
            {

                switch (ConnectionType)
                {
                    case Device_ConnectionType.Usb:
                        {
                            // A USB target with no USB sub-type cannot be opened, because the
                            // sub-type decides between a raw and a terminal channel.
                            if ( mUsbConnectionType == Usb_ConnectionType.None ) return false;

                            //Comaptable with bulk bin loading 
                            switch (mUsbConnectionType)
                            {
                                // These raw kinds carry bulk binary traffic; opening the WinUsb
                                // handle is the only test, and no CheckComms round trip is made.
                                case Usb_ConnectionType.DirectWinUsb:
                                case Usb_ConnectionType.UsbBoot4550:
                                case Usb_ConnectionType.UsbBoot87J50:
                                    WinUsbDevice lvWinUsbDevice;
                                    lvWinUsbDevice = new WinUsbDevice(DeviceTarget.DevicePath);
                                    if (lvWinUsbDevice.Open())
                                    {
                                        // The raw handle is stored in mUsbComms, and
                                        // mTerminalComms stays null, so the terminal command
                                        // methods have no channel on these kinds.
                                        mUsbComms = lvWinUsbDevice;
                                        mConnectionOpen = true;
                                    }
                                    else
                                    {
                                        return false;
                                    }
                                    break;

                                //Compatible with ACSII messages
                                case Usb_ConnectionType.TerminalWinUsb:
                                    {
                                        //Fetch device parameters
                                        WinUsbDevice lvDevice = new WinUsbDevice(DeviceTarget.DevicePath);

                                        //Create USB comms channel
                                        UsbComms lvNewPort = new UsbComms(lvDevice, mUsbTimeout);

                                        // The stream flag is copied into the channel only when it
                                        // is created, so EnableStreamingMode must be called before
                                        // OpenConnection for it to take effect.
                                        lvNewPort.SupportsStream = mSupportsStreamMode;

                                        //Check that port is open
                                        if ( lvNewPort.OpenPort() )
                                        {
                                            //Check we cna actually talk on the port
                                            if ( lvNewPort.CheckComms() )
                                            {
                                                // mUsbComms is set to null because, on this kind,
                                                // the UsbComms property reaches the WinUsb device
                                                // through the terminal channel instead.
                                                mConnectionOpen = true;
                                                mTerminalComms = lvNewPort;
                                                mUsbComms = null;
                                            }
                                            else
                                            {
                                                // The port opened but did not answer, so it is
                                                // closed here to release the device before reporting
                                                // failure.
                                                lvNewPort.Close();
                                                return false;
                                            }
                                        }
                                        else
                                        {
                                            return false;
                                        }
                                    }
                                    break;
                            }
                        }
                        break;

                    // A serial target always gets a terminal channel; there is no raw binary mode
                    // for it.
                    case Device_ConnectionType.Serial:
                        {
                            //Compatible with ACSII messages only !

                            //Create serial comms channel to the module
                            UsartComms port = new UsartComms(DeviceTarget.DevicePath, false, mSerialTimeout);

                            //Check that port is open
                            if ( port.OpenPort() )
                            {
                                //Check we cna actually talk on the port
                                if ( port.CheckComms() )
                                {
                                    mTerminalComms = port;
                                    mConnectionOpen = true;
                                }
                                else
                                {
                                    port.Close();
                                    return false;
                                }
                            }
                            else
                            {
                                return false;
                            }
                        }
                        break;

                    case Device_ConnectionType.Ethernet:
                        {
                            // A null or non-ethernet target maps to None here; the ethernet
                            // sub-kind comes from the current target's DeviceComms.
                            if (EthernetConnectionType == Ethernet_ConnectionType.None) return false;

                            // Starts at -1, so a TCP target whose port text does not parse is
                            // passed to TCPComms as -1.
                            int lvPort = -1;
                            ITerminalComms port;

                            switch (EthernetConnectionType)
                            {
                                // The REST channel is built inside a per-serial-number lock taken
                                // by OpenRestComms, and then receives the LAN timeout.
                                case Ethernet_ConnectionType.Rest:
                                    port = OpenRestComms();
                                    port.Timeout = mLanTimeout;
                                    break;
                                case Ethernet_ConnectionType.Tcp:
                                    // For example, TcpPort "abc" yields -1, while an unparseable
                                    // TelnetPort below falls back to 23, the standard Telnet port.
                                    if (!Int32.TryParse(DeviceTarget.TcpPort, out lvPort))
                                        lvPort = -1;
                                    port = new TCPComms(DeviceTarget.DevicePath, lvPort, mLanTimeout);
                                    break;
                                case Ethernet_ConnectionType.Telnet:
                                    if (!Int32.TryParse(DeviceTarget.TelnetPort, out lvPort))
                                        lvPort = 23;
                                    port = new TelnetComms(DeviceTarget.DevicePath, lvPort, mLanTimeout);
                                    break;
                                default:
                                    return false;
                            }

                            //Check that port is open
                            if (port.OpenPort())
                            {
                                //Check we cna actually talk on the port
                                if (port.CheckComms())
                                {
                                    mTerminalComms = port;
                                    mConnectionOpen = true;
                                }
                                else
                                {
                                    port.Close();
                                    return false;
                                }
                            }
                            else
                            {
                                return false;
                            }
                        }
                        break;

                    // The channel rides on the parent device's terminal channel and addresses this
                    // device by its target Address. A null parent throws, and the catch below
                    // turns that into false.
                    case Device_ConnectionType.ArrayController:
                        {
                            var lvComms = new IntermediaryArrayComms(mParentDevice.mTerminalComms, mTargetInfo.Address);
                            if (lvComms.OpenPort())
                            {
                                if (lvComms.CheckComms())
                                {
                                    mTerminalComms = lvComms;
                                    mConnectionOpen = true;
                                }
                                else
                                {
                                    lvComms.Close();
                                     return false;
                                }
                            }
                            else
                            {
                                return false;
                            }
                        }
                        break;

                    // A FixtureHub target lands here. Nothing is opened and mConnectionOpen stays
                    // false, yet the method still returns true.
                    default:
                        break;
                }


            }
            catch
            {
                // Every exception in the open sequence is swallowed and reported as false; the
                // previous channels were already dropped above.
                return false;
            }
            //Done !
            return true;

        }

        /// <summary>
        /// Creates the REST channel while holding the LocateDevices lock for this device's serial
        /// number, labelled with the current thread's id. The lock is released as soon as the
        /// constructor returns, so OpenPort and CheckComms run outside it. IdentityInfo must be
        /// set, because its SerialNumber keys the lock.
        /// </summary>
        private ITerminalComms OpenRestComms()
        {
            String currSerialNo = this.IdentityInfo.SerialNumber;
            using (new LocateDevices.LockDeviceCommunications(currSerialNo, "Thread " + Thread.CurrentThread.ManagedThreadId + " Locate Sub Devices"))
            {
                return new RestComms(DeviceTarget.DevicePath, mLanTimeout, this.openParameters);
            }
        }

        /// <summary>
        /// Chooses what to close from the current target, so it must run before DeviceTarget is
        /// switched, as ChangeConnectionType and OpenConnectionType do. Channel objects are closed
        /// but kept; the next OpenConnection drops and replaces them.
        /// </summary>
        public bool CloseConnection()
        {
            lock ( mConnectionLock)
            {
                if (ConnectionType == Device_ConnectionType.Usb && mUsbConnectionType != Usb_ConnectionType.TerminalWinUsb)
                {
                    // Returns true when no raw handle exists, so closing twice or closing a
                    // never-opened device is harmless.
                    if ( mUsbComms == null ) return true;

                    if (mUsbConnectionType == Usb_ConnectionType.DirectWinUsb)
                    {
                        // Only DirectWinUsb links get the unlock call before closing; the two boot
                        // kinds are closed directly.
                        mUsbComms.TorridonBin_UnlockUsbMode();
                    }

                    mUsbComms.Close();
                    mConnectionOpen = false;
                }
                else
                {
                    // Covers terminal USB, serial, all ethernet kinds and array links; returns
                    // true at once when no channel was ever built.
                    if ( mTerminalComms == null ) return true;

                    mTerminalComms.Close();
                    mConnectionOpen = false;
                }

                return true;
            }
        }

        /// <summary>
        /// Only sets the flag; it takes effect on the next TerminalWinUsb channel built by
        /// OpenConnection or ConnectionExists, and SupportsStreaming reports it.
        /// </summary>
        public void EnableStreamingMode()
        {
            mSupportsStreamMode = true;
        }
        

        /// <summary>
        /// Distinguishes an identity without a part number ("Unknown!") from no identity at all
        /// ("Unknown").
        /// </summary>
        public override string ToString()
        {
            if (IdentityInfo != null)
            {
                if ( IdentityInfo.PartNumber != null )
                {
                    return IdentityInfo.PartNumber;
                }
                else
                {
                    return "Unknown!";
                }
            }
            else
            {
                return "Unknown";
            }
        }

        /// <summary>
        /// Response is null whenever the reader reports failure, so callers should use the return
        /// value and not test the list. The length and null checks of ExecuteTerminalCommand still
        /// throw through this wrapper.
        /// </summary>
        public bool ExecuteTerminalCommand_Simple(String Command, out List<string> Response)
        {
            SynchronousResponseReader res = ExecuteTerminalCommand(Command);
            Response = null;

            if (res.Success)
            {
                Response = res.TerminalResponse;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Sends one text command and waits for the reply. A command longer than 64 characters
        /// throws, for example a 65-character string, while 64 characters pass. Raw USB links get a
        /// failed reader back instead of an exception.
        /// </summary>
        public Renmeza.Torridon.Terminal.SynchronousResponseReader ExecuteTerminalCommand(String Command)
        {
            //Check command
            if (Command == null || Command.Length > 64)
            {
                throw new Exception("Command parameter is null or too long");
            }

            // Raw WinUsb kinds have no terminal channel; the caller gets a reader whose Error
            // explains why, rather than an exception.
            if (ConnectionType == Device_ConnectionType.Usb && mUsbConnectionType != Usb_ConnectionType.TerminalWinUsb)
            {
                SynchronousResponseReader bad = new SynchronousResponseReader(Command, Renmeza.Torridon.Terminal.ReaderType.TerminalAscii, Renmeza.Torridon.Terminal.ReaderParseMode.Default);
                bad.Error = "The connection is not a terminal connection";
                return bad;
            }

            if (mTerminalComms != null)
            {
                // A channel that exists but is closed, for example after CloseConnection, is
                // reported through the reader's Error instead of being used.
                if (mTerminalComms.IsPortOpen == false)
                {
                    SynchronousResponseReader bad = new SynchronousResponseReader(Command, Renmeza.Torridon.Terminal.ReaderType.TerminalAscii, Renmeza.Torridon.Terminal.ReaderParseMode.Default);
                    bad.Error = "Connection to device is not open";
                    return bad;
                }
            }
            
            //Run terminal command
            SynchronousResponseReader result = mTerminalComms.RunCommand(Command);

            // Timeouts are recognised only by the exact error text "TIMEOUT"; the latch keeps
            // repeated timeouts from raising the event again until the flag is cleared.
            if (result.Success == false && result.Error == "TIMEOUT" && mTimeoutMessageSent == false)
            {
                mTimeoutMessageSent = true;
                this.OnDeviceTimeout(EventArgs.Empty);
            }

            //Complete
            return result;
        }

        //Allow responses from multiple sources to be queued and then resolved
        public Renmeza.Torridon.Terminal.AsyncResponseReader BeginTerminalCommand(String Command)
        {
            // Starts a text command and returns its reader at once. Unlike ExecuteTerminalCommand,
            // every precondition failure here throws. A background work item then watches the
            // reader so that a timeout reported later still raises DeviceTimeout.
            AsyncResponseReader Result = null;

            //Check command
            if (Command == null || Command.Length > 64)
            {
                // The same 64-character limit as the synchronous path.
                throw new Exception("Command parameter is null or too long");
            }

            if (ConnectionType == Device_ConnectionType.Usb && mUsbConnectionType != Usb_ConnectionType.TerminalWinUsb)
            {
                throw new Exception("Module connection type does not support Terminal commands");
            }

            if (mTerminalComms == null || mTerminalComms.IsPortOpen == false)
            {
                // The inner exception's message "DISCONNECTED" lets callers tell a closed link
                // apart from the other argument errors.
                throw new System.Exception("Connection to device is not open", new Exception("DISCONNECTED"));
            }

            //Start terminal command
            Result = mTerminalComms.BeginTerminalCommand(Command, Renmeza.Torridon.Terminal.ReaderType.TerminalAscii, Renmeza.Torridon.Terminal.ReaderParseMode.Default);

            // Checks whether the reader has already failed with a timeout by the time it is
            // returned, before the watcher starts.
            if (Result.Success == false && Result.Error == "TIMEOUT" && mTimeoutMessageSent == false)
            {
                
                    mTimeoutMessageSent = true;
                    this.OnDeviceTimeout(EventArgs.Empty);
                
            }

            // The work item keeps polling the reader until its status is Closed or Complete,
            // raising DeviceTimeout if the reader reports "TIMEOUT" in the meantime. It captures
            // Result and this device, and it shares the latch with the calling thread.
            System.Threading.ThreadPool.QueueUserWorkItem(delegate(object Context)
            {
                //Wait until command task sent timeout error
                while (true)
                {
                    //Check for abort
                    if (Result == null)
                    {
                        break;
                    }

                    //Check if we have a timeout set on request
                    if (Result.Success == false && Result.Error == "TIMEOUT" && mTimeoutMessageSent == false)
                    {
                        //Send device timeout notification
                        mTimeoutMessageSent = true;
                        this.OnDeviceTimeout(EventArgs.Empty);
                    }

                    //Check for complete or closed
                    if (Result.GetAsyncReaderStatus() == Renmeza.Torridon.Terminal.ReaderStatus.Closed ||
                        Result.GetAsyncReaderStatus() == Renmeza.Torridon.Terminal.ReaderStatus.Complete)
                    {
                        // Both Closed and Complete end the watch, so an aborted or finished
                        // command releases the thread-pool thread.
                        break;
                    }
                }
                
            });

            // The caller receives the same reader the watcher is polling, and can keep reading
            // responses from it.
            return Result;
        }

            /// <summary>
            /// Starts a command whose reply is read as TerminalBinary. Unlike BeginTerminalCommand,
            /// every failure, including a null or over-long command or a closed link, is swallowed
            /// and returned as null.
            /// </summary>
            public Renmeza.Torridon.Terminal.AsyncResponseReader BeginTerminalCommand_Binary(String Command)
        {
            AsyncResponseReader Result = null;
            try
            {
                //Check command
                if (Command == null || Command.Length > 64)
                {
                    throw new Exception("Command parameter is null or too long");
                }

                if (ConnectionType == Device_ConnectionType.Usb && 
                    mUsbConnectionType != Usb_ConnectionType.TerminalWinUsb &&
                    ConnectionType == Device_ConnectionType.Ethernet &&
                    EthernetConnectionType != Ethernet_ConnectionType.Tcp &&
                    ConnectionType != Device_ConnectionType.ArrayController)
                {
                    throw new Exception("This command required a direct USB/TCP connection to the module");
                }

                // Needs a terminal channel that is present and open; raw WinUsb links reach the
                // throw below because mTerminalComms is null for them.
                if (mTerminalComms != null && mTerminalComms.IsPortOpen == true)
                {
                    //Start terminal command
                    Result = mTerminalComms.BeginTerminalCommand(Command, Renmeza.Torridon.Terminal.ReaderType.TerminalBinary, Renmeza.Torridon.Terminal.ReaderParseMode.Default);
                }
                else
                {
                    throw new Exception("Connection to device is not open");
                }

                if (Result.Success == false && Result.Error == "TIMEOUT" && mTimeoutMessageSent == false)
                {

                    mTimeoutMessageSent = true;
                    this.OnDeviceTimeout(EventArgs.Empty);

                }
            }
            catch
            {
                // All exceptions, including the argument checks above, end up as a null reader, so
                // callers must test for null instead of catching.
                Result = null;
            }
            //Complete
            return Result;
        }

        /// <summary>
        /// Starts a command whose reply is read as StreamBinary over the terminal channel. Errors
        /// follow the same swallow-and-return-null rule as BeginTerminalCommand_Binary.
        /// </summary>
        public Renmeza.Torridon.Terminal.AsyncResponseReader BeginCommand_Binary(String Command)
        {
            AsyncResponseReader Result = null;
            try
            {
                //Check command
                if (Command == null || Command.Length > 64)
                {
                    throw new Exception("Command parameter is null or too long");
                }

                // Raw WinUsb links have no terminal channel and are rejected; the exception is
                // caught below and becomes a null return.
                if (ConnectionType == Device_ConnectionType.Usb &&
                    mUsbConnectionType != Usb_ConnectionType.TerminalWinUsb &&
                    ConnectionType != Device_ConnectionType.ArrayController)
                {
                    throw new Exception("This command required a direct USB/TCP connection to the module");
                }

                if (mTerminalComms != null && mTerminalComms.IsPortOpen == true)
                {
                    //Start terminal command
                    Result = mTerminalComms.BeginTerminalCommand(Command, Renmeza.Torridon.Terminal.ReaderType.StreamBinary, Renmeza.Torridon.Terminal.ReaderParseMode.Default);
                }
                else
                {
                    throw new Exception("Connection to device is not open");
                }

                if (Result.Success == false && Result.Error == "TIMEOUT" && mTimeoutMessageSent == false)
                {

                    mTimeoutMessageSent = true;
                    this.OnDeviceTimeout(EventArgs.Empty);

                }
            }
            catch
            {
                // A null reader means the command was never started, or the channel failed while
                // starting it.
                Result = null;
            }
            //Complete
            return Result;
        }

        /// <summary>
        /// Runs a binary command synchronously, and only over a USB terminal channel. Response is
        /// set to null first, so it stays null on every false return; ProgUpdate is handed to the
        /// channel for progress reporting.
        /// </summary>
        public bool ExecuteTerminalCommand_Binary(String Command, out Byte[] Response, WinUsbDevice.ProgressCallBack ProgUpdate)
        {
            //Reset response
            Response = null;

            if (ConnectionType == Device_ConnectionType.Usb && 
                mUsbConnectionType != Usb_ConnectionType.TerminalWinUsb &&
                ConnectionType != Device_ConnectionType.ArrayController)
            {
                return false;
            }

            // Binary commands need a USB terminal channel; any other channel type returns false.
            UsbComms lvUsbTerminal = mTerminalComms as UsbComms;
            // Serial, network and array channels are not UsbComms, and neither is a missing
            // channel, so all of them return false here.
            if (lvUsbTerminal == null)
            {
                return false;
            }

            // The stored USB timeout is passed as an int; mUsbTimeout stays zero unless UsbTimeout
            // was set.
            return lvUsbTerminal.RunCommand_Binary(Command, (int)mUsbTimeout, out Response, ProgUpdate);
        }


        //Check if the connection is up and that we can talk on the connection
        public bool CheckComms()
        {
            // Reports false without touching the hardware when no connection is marked open, for
            // example after CloseConnection.
            if (ConnectionOpen == false)
            {
                return false;
            }
            // DirectWinUsb links are probed with the binary identify request; the identify text
            // itself is thrown away, and only success counts.
            if (ConnectionType == Device_ConnectionType.Usb && mUsbConnectionType == Usb_ConnectionType.DirectWinUsb)
            {
                String Identify;
                return mUsbComms.TorridonBin_Identify(out Identify);
            }
            else
            {
                return mTerminalComms.CheckComms();
            }

        }

        /// <summary>
        /// Registers a link, replacing any earlier link of the same kind, and records the ethernet
        /// path for network kinds. It may also make the link the current target, as described
        /// below.
        /// </summary>
        public void AddFormOfCommunication(EnumeratedDeviceTarget Connection )
        {
            lock (mAvailableConnectionsLock)
            {
                // The check and the add or replace are done under the lock so that two concurrent
                // calls cannot interleave between the check and the write.
                if( !mAvailableConnections.ContainsKey(Connection.DeviceComms) )
                {
                    mAvailableConnections.TryAdd(Connection.DeviceComms,Connection) ;
                }
                else
                {
                    mAvailableConnections[Connection.DeviceComms] = Connection;
                }
            }

            // All three network kinds feed the same address, so the last one added wins; for
            // example, adding Tcp and then Rest leaves the Rest link's EthernetPath.
            if (Connection.DeviceComms == EnumeratedDeviceTarget.CommsType.Tcp ||
                Connection.DeviceComms == EnumeratedDeviceTarget.CommsType.Rest ||
                Connection.DeviceComms == EnumeratedDeviceTarget.CommsType.Telnet)
            {
                mIpAddress = Connection.EthernetPath;
            }

            // The link added last becomes the current target, unless a link of a different kind is
            // open at the time.
            if (!mConnectionOpen || DeviceTarget == null || DeviceTarget.DeviceComms == Connection.DeviceComms)
            {
                // For example, with a USB link open, adding a serial link leaves USB as the
                // target; with nothing open, the serial link becomes the target at once.
                DeviceTarget = Connection;
            }
        }

        /// <summary>
        /// Unregisters the link kind and closes the connection if it was the current one.
        /// DeviceTarget still points at the removed link afterwards, and it must not be null when
        /// this is called.
        /// </summary>
        public void RemoveFormOfCommunication(EnumeratedDeviceTarget Connection)
        {
            lock (mAvailableConnectionsLock)
            {
                if (mAvailableConnections.ContainsKey(Connection.DeviceComms))
                {
                    EnumeratedDeviceTarget tempConnection;
                    mAvailableConnections.TryRemove(Connection.DeviceComms, out tempConnection);
                }
            }

            // Only the kind is compared, so removing any link of the current kind closes the open
            // connection.
            if (DeviceTarget.DeviceComms == Connection.DeviceComms)
            {
                CloseConnection();
            }
        }
        
        /// <summary>
        /// Selects the registered link of the given kind, test-opens it and closes it again,
        /// returning whether the test worked. The new kind stays selected even when the test fails;
        /// if the kind is not registered, the old target is kept and the result is false.
        /// </summary>
        public bool ChangeConnectionType(EnumeratedDeviceTarget.CommsType ConnectionType)
        {
            bool returnStatus = true;

            //Close any open connection
            CloseConnection();

            // The old connection has already been closed above, so a false return here leaves the
            // device with its previous target but no open channel.
            if (AvailableConnectionTypes.ContainsKey(ConnectionType) == false)
            {
                return false;
            }

            // Switching happens only after CloseConnection, because CloseConnection chooses its
            // branch from the current target.
            DeviceTarget = AvailableConnectionTypes[ConnectionType];

            //Cant have no connection to talk on!
            if (this.ConnectionType == Device_ConnectionType.None)
            {
                // Happens when the registered link has a kind that ConnectionType maps to None.
                return false;
            }

            //Test next connection
            try
            {
                // OpenConnection already catches its own exceptions; this catch is a second guard
                // around it.
                returnStatus = OpenConnection();
            }
            catch
            {
                returnStatus = false;
            }
            
            //Close the port again
            CloseConnection();

            //We're done!
            return returnStatus;
        }

        /// <summary>
        /// Like ChangeConnectionType, but on success the connection is left open for use; it is
        /// closed again only when the open fails.
        /// </summary>
        public bool OpenConnectionType(EnumeratedDeviceTarget.CommsType ConnectionType)
        {
            bool returnStatus = true;

            // Closes the old link while DeviceTarget still describes it, so the right branch of
            // CloseConnection runs.
            CloseConnection();

            if (AvailableConnectionTypes.ContainsKey(ConnectionType) == false)
            {
                return false;
            }

            DeviceTarget = AvailableConnectionTypes[ConnectionType];

            if (this.ConnectionType == Device_ConnectionType.None)
            {
                return false;
            }

            try
            {
                returnStatus = OpenConnection();
            }
            catch
            {
                returnStatus = false;
            }
            
            // A failed open may have left a half-built state; closing makes ConnectionOpen false
            // again.
            if (!returnStatus)
            {
                CloseConnection();
            }

            return returnStatus;
        }

        /// <summary>
        /// Checks whether a given link can be opened and talked to, without changing the current
        /// target or leaving a channel open. The current target is probed by reopening it; any
        /// other link gets a temporary channel, which the finally block always closes.
        /// </summary>
        public Boolean ConnectionExists( EnumeratedDeviceTarget Connection )
        {
            WinUsbDevice lvWinUsbDevice = null;
            UsartComms lvSerialComms = null;
            ITerminalComms lvNetworkComms = null;
            UsbComms lvUsbComms = null;
            int lvPort = -1;

            try
            {
                //Re-test the current connection
                if ( mTargetInfo != null )
                {
                    // Compared with == as EnumeratedDeviceTarget defines it; a match means the
                    // current link itself is being probed.
                    if ( mTargetInfo == Connection )
                    {
                        // Remembers whether the link was open. If it was closed it is closed again
                        // after the probe; if it was open and the reopen fails, it is left closed.
                        bool conOpen = ConnectionOpen;
                        CloseConnection();
                        bool retVal = OpenConnection();
                        if (!conOpen)
                        {
                            CloseConnection();
                        }
                        return retVal;
                    }
                }


                // Probing other links uses temporary channels only; nothing is stored in this
                // device's fields.
                switch (Connection.DeviceComms)
                {
                    case EnumeratedDeviceTarget.CommsType.Usb:
                        {
                            // The USB sub-type is taken from this device's mUsbConnectionType, not
                            // from Connection. With None, no case matches, nothing is opened and
                            // the probe reports true.
                            switch (mUsbConnectionType)
                            {
                                case Usb_ConnectionType.DirectWinUsb:
                                case Usb_ConnectionType.UsbBoot4550:
                                case Usb_ConnectionType.UsbBoot87J50:
                                    //Create USB comms channel
                                    lvWinUsbDevice = new WinUsbDevice(Connection.DevicePath);

                                    // Raw kinds count as present once the handle opens; no command
                                    // is sent.
                                    if ( lvWinUsbDevice.Open() == false )
                                    {
                                        return false;
                                    }
                                    break;

                                case Usb_ConnectionType.TerminalWinUsb:
                                    {
                                        //Create USB comms channel
                                        lvWinUsbDevice = new WinUsbDevice(Connection.DevicePath);
                                        lvUsbComms = new UsbComms(lvWinUsbDevice, mUsbTimeout);
                                        lvUsbComms.SupportsStream = mSupportsStreamMode;

                                        // Short-circuits, so CheckComms runs only on a port that
                                        // opened.
                                        if (lvUsbComms.OpenPort() == false || lvUsbComms.CheckComms() == false)
                                        {
                                            return false;

                                        }

                                        
                                    }
                                    break;
                            }
                        }
                        break;

                    case EnumeratedDeviceTarget.CommsType.Serial:
                        {
                            //Create serial comms channel to the module
                            lvSerialComms = new UsartComms(Connection.DevicePath, false, mSerialTimeout);

                            if (lvSerialComms.OpenPort() == false || lvSerialComms.CheckComms() == false)
                            {
                                return false;
                            }

                        }
                        break;

                    case EnumeratedDeviceTarget.CommsType.Rest:
                        { 
                            // The REST channel is created through the same per-serial lock as
                            // OpenConnection, so IdentityInfo must be set.
                            lvNetworkComms = OpenRestComms();

                            if ( lvNetworkComms.OpenPort() == false || lvNetworkComms.CheckComms() == false )
                            {
                                return false;
                            }
                        }
                        break;

                    case EnumeratedDeviceTarget.CommsType.Tcp:
                        {
                            // Same port rule as OpenConnection: an unparseable TcpPort becomes -1,
                            // and an unparseable TelnetPort below becomes 23.
                            if ( !Int32.TryParse( Connection.TcpPort, out lvPort ) )
                                lvPort = -1;

                            //Create network comms channel to the module
                            lvNetworkComms = new TCPComms(Connection.DevicePath, lvPort, mLanTimeout);

                            if (lvNetworkComms.OpenPort() == false || lvNetworkComms.CheckComms() == false)
                            {
                                return false;
                            }
                            
                        }
                        break;

                    case EnumeratedDeviceTarget.CommsType.Telnet:
                        {
                            if (!Int32.TryParse(Connection.TelnetPort, out lvPort))
                                lvPort = 23;

                            //Create network comms channel to the module
                            lvNetworkComms = new TelnetComms(Connection.DevicePath, lvPort, mLanTimeout);

                            if (lvNetworkComms.OpenPort() == false || lvNetworkComms.CheckComms() == false)
                            {
                                return false;
                            }

                        }
                        break;
                    // Requires a parent device; a null parent throws, and the catch turns that
                    // into false.
                    case EnumeratedDeviceTarget.CommsType.ArrayController:
                        {
                            //Create array comms channel to the module
                            lvNetworkComms = new IntermediaryArrayComms(mParentDevice.mTerminalComms, mTargetInfo.Address);

                            if (lvNetworkComms.OpenPort() == false || lvNetworkComms.CheckComms() == false)
                            {
                                return false;
                            }

                        }
                        break;
                    // Kinds without a case, such as FixtureHub, are reported as present without
                    // any test.
                    default:
                        break;

                }

                //Ah Done!
                return true;
            }
            catch
            {
                //No
                return false;
            }
            finally
            {
                // Runs on every exit path, including the early returns and the reopen of the
                // current target (where all four locals stay null). For a TerminalWinUsb probe,
                // both the raw device and its UsbComms wrapper get closed.
                if (lvWinUsbDevice != null)
                {
                    lvWinUsbDevice.Close();
                }

                if (lvSerialComms != null)
                {
                    lvSerialComms.Close();
                }
                
                if (lvNetworkComms != null)
                {
                    lvNetworkComms.Close();
                }

                if (lvUsbComms != null)
                {
                    lvUsbComms.Close();
                }
            }
            
        }
        

        #region Triggers

        /// <summary>
        /// Gives each subscriber its own BeginInvoke call, so a slow or failing handler neither
        /// blocks the command thread nor stops the other subscribers. EndAsyncEvent completes every
        /// call.
        /// </summary>
        protected virtual void OnDeviceTimeout(EventArgs e)
        {
            // Only call the delegate is someone is subscribed to the DeviceTimeout event
            if (DeviceTimeout != null)
            {
                // Do this to avoid a potential race condition,
                // which is what using the "raise" design pattern solves.

                // Delegate invokation list
                Delegate[] subscribers = DeviceTimeout.GetInvocationList();

                // The invocation list is captured once, so handlers that subscribe or unsubscribe
                // during the loop do not affect this raise.
                for (Int32 i = 0; i < subscribers.Count(); i++)
                {
                    EventHandler handler = (EventHandler)subscribers[i];
                    IAsyncResult asyncResult		= handler.BeginInvoke(this, e, EndAsyncEvent, null);
                }
            }
        }

        /// <summary>
        /// Completion callback for each asynchronous handler. It recovers the delegate from the
        /// AsyncResult to call EndInvoke, which finishes the call; any exception thrown by the
        /// handler surfaces there and is discarded.
        /// </summary>
        private void EndAsyncEvent(IAsyncResult result)
        {
            System.Runtime.Remoting.Messaging.AsyncResult lvResult = (System.Runtime.Remoting.Messaging.AsyncResult)result;

            EventHandler lvEventHandler = (EventHandler)lvResult.AsyncDelegate;

            try
            {
            	lvEventHandler.EndInvoke(result);
            }
            catch
            {
            }		
        }

        #endregion

        #region Equality Code

        /// <summary>
        /// Two nulls are equal and one null is not. Devices whose identities are both null, or
        /// compare equal under DeviceIdentity's ==, are equal. Devices without serial numbers are
        /// equal only when the part numbers and connection signatures also match.
        /// </summary>
        public static Boolean operator ==(AttachedDevice Device1, AttachedDevice Device2)
        {
            if ((Object)Device1 == null && (Object)Device2 == null)
                return true;

            if ((Object)Device1 == null || (Object)Device2 == null)
                return false;

            // A device with identity data never equals one without it.
            if( (Device1.IdentityInfo == null) != (Device2.IdentityInfo== null))
                return false;

            // Uses DeviceIdentity's own == operator, so whether this is a reference or a value
            // comparison depends on that type; two null identities also pass here.
            if( Device1.IdentityInfo == Device2.IdentityInfo )
                return true;

            // For example, two "NO_SERIAL" devices with the same part number but different
            // connection signatures are treated as different units.
            if( Device1.IdentityInfo.PrimarySerialNumber == "NO_SERIAL"  &&
                Device2.IdentityInfo.PrimarySerialNumber == "NO_SERIAL"  &&
                Device1.IdentityInfo.PartNumber == Device2.IdentityInfo.PartNumber &&
                Device1.ConnectionSignature == Device2.ConnectionSignature)
                return true;

            return false;
        }

        /// <summary>
        /// Defined through == so that the two operators can never disagree.
        /// </summary>
        public static Boolean operator !=(AttachedDevice Device1, AttachedDevice Device2)
        {
            return !( Device1 == Device2 );
        }

        /// <summary>
        /// Adds one rule to ==: a device reached directly and the same device reached as a
        /// controller sub-device are not Equal.
        /// </summary>
        public override bool Equals(Object obj)
        {
            // If parameter is null return false.
            if ( obj == null ) 
                return false;

            // Check it's an attached device
            if ( !( obj is AttachedDevice) )
                return false;

            // Check it's an attached device
            AttachedDevice lvOtherDevice = (AttachedDevice)obj;

            // Uses the overloaded != operator, so identity data, not reference identity, decides
            // here.
            if ( this != lvOtherDevice )
                return false;

            if ( IsControllerSubDevice != lvOtherDevice.IsControllerSubDevice )
                return false;

            return true;

        }

        /// <summary>
        /// Test that this device exactly matches the given device.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns> 
        public bool ExactlyEquals(Object obj)
        {
            // If parameter is null return false.
            if (obj == null)
                return false;

            // Check it's an attached device
            if (!(obj is AttachedDevice))
                return false;

            // Check it's an attached device
            AttachedDevice lvOtherDevice = (AttachedDevice)obj;

            
            // Identity contents are not compared in this method; only whether each side has one,
            // the sets of registered links and the current link kind.
            if ((DeviceTarget == null) != (lvOtherDevice.DeviceTarget == null))
                return false;

            if ((IdentityInfo == null) != (lvOtherDevice.IdentityInfo == null))
                return false;

            // See if we have the same number of connection types
            var combinedSet = new HashSet<EnumeratedDeviceTarget.CommsType>(AvailableConnectionTypes.Keys);
            // The union of both key sets means that a link kind present on only one side fails the
            // check in the loop below.
            combinedSet.UnionWith(lvOtherDevice.AvailableConnectionTypes.Keys);
            foreach (var connectiontype in combinedSet)
            {
                if (AvailableConnectionTypes.ContainsKey(connectiontype) == false || lvOtherDevice.AvailableConnectionTypes.ContainsKey(connectiontype) == false)
                    return false;

                // The link objects are compared with EnumeratedDeviceTarget's != operator.
                if (AvailableConnectionTypes[connectiontype] != lvOtherDevice.AvailableConnectionTypes[connectiontype])
                    return false;

            }

            // Check the device are using the same default port
            if (DeviceTarget == null && lvOtherDevice.DeviceTarget == null)
                return true;

            // Both sides have a target at this point, since the null mismatch was rejected
            // earlier.
            return (DeviceTarget.DeviceComms == lvOtherDevice.DeviceTarget.DeviceComms);
        }



        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// The same mapping as the EthernetConnectionType property, but for any link kind rather
        /// than the current target; non-network kinds give None.
        /// </summary>
        public static Ethernet_ConnectionType CommsTypeToConnectionType(EnumeratedDeviceTarget.CommsType CommType)
        {
            switch (CommType)
            {
                case EnumeratedDeviceTarget.CommsType.Rest:
                    return Ethernet_ConnectionType.Rest;
                case EnumeratedDeviceTarget.CommsType.Tcp:
                    return Ethernet_ConnectionType.Tcp;
                case EnumeratedDeviceTarget.CommsType.Telnet:
                    return Ethernet_ConnectionType.Telnet;
                default:
                    return Ethernet_ConnectionType.None;
            }
        }

        #endregion


        #region Properties

        /// <summary>
        /// The setter lets other classes mark the link open or closed without opening or closing
        /// any channel.
        /// </summary>
        internal bool ConnectionOpen
        {
            get { return mConnectionOpen; }
            set { mConnectionOpen = value; }
        }

        public bool SupportsStreaming
        {
            get { return mSupportsStreamMode; }
        }

        public bool HasUpdateAvailable
        {
            get { return mUpdateAvailable; } 
            set { mUpdateAvailable = value; }
        }

        /// <summary>
        /// Replacing the identity changes how == and Equals treat this device from then on.
        /// </summary>
        public DeviceIdentity IdentityInfo
        {
            get { return mIdentity; }
            set { mIdentity = value; }
        }

        /// <summary>
        /// Setting this switches link kinds without closing or opening anything; CloseConnection
        /// and OpenConnection then follow the new target.
        /// </summary>
        public EnumeratedDeviceTarget DeviceTarget
        {
            get { return mTargetInfo; }
            set { mTargetInfo = value; }
        }

        public ConnectionIdentity ConnectionSignature
        {
            get { return mConnectionIdentity; }
        }

        /// <summary>
        /// Derived from the current link: USB boot kinds are always bootloader mode, and multi-mode
        /// TCP or USB devices are bootloader mode when a boot load was requested here or in the
        /// identity. For example, a multi-mode device on TCP with MultiModeBootLoadRequested false
        /// and a null identity throws inside the try and reports None.
        /// </summary>
        public Device_Mode DeviceMode
        {
            get
            {
                try
                {
                    switch (ConnectionType)
                    {
                        case Device_ConnectionType.Ethernet:
                            // The identity is read only when the device is multi-mode and no boot
                            // load was requested locally, because || short-circuits.
                            if ( EthernetConnectionType == Ethernet_ConnectionType.Tcp && mIsMultiMode )
                            {
                                if (mMultiModeBootLoadRequested || mIdentity.BootLoaderWasRequested )
                                    return Device_Mode.BootloaderMode;
                                else
                                    return Device_Mode.RunMode;
                            }


                            // REST and Telnet links, and TCP links on single-mode devices, always
                            // report run mode.
                            return Device_Mode.RunMode;

                        case Device_ConnectionType.Usb:
                            if (mUsbConnectionType == Usb_ConnectionType.UsbBoot4550 || mUsbConnectionType == Usb_ConnectionType.UsbBoot87J50
                                || ( mIsMultiMode && ( mMultiModeBootLoadRequested || mIdentity.BootLoaderWasRequested ) ) )
                            {
                                return Device_Mode.BootloaderMode;
                            }
                            else
                            {
                                return Device_Mode.RunMode;
                            }


                        case Device_ConnectionType.Serial:
                            return Device_Mode.RunMode;

                        case Device_ConnectionType.ArrayController:
                            return Device_Mode.RunMode;

                        // FixtureHub and unknown kinds report None.
                        default:
                            break;
                    }    
                }
                catch
                {

                }
                //Unknown or bad connection
                return Device_Mode.None;
            }
        }
        
        /// <summary>
        /// Maps the current link to a link family; REST, Telnet and TCP all count as Ethernet, and
        /// no target gives None.
        /// </summary>
        public Device_ConnectionType ConnectionType
        {
            get
            {
                if (mTargetInfo == null)
                    return Device_ConnectionType.None;

                switch (mTargetInfo.DeviceComms)
                {
                    case EnumeratedDeviceTarget.CommsType.Usb:
                        return Device_ConnectionType.Usb;
                    case EnumeratedDeviceTarget.CommsType.Serial:
                        return Device_ConnectionType.Serial;
                    case EnumeratedDeviceTarget.CommsType.Rest:
                    case EnumeratedDeviceTarget.CommsType.Telnet:
                    case EnumeratedDeviceTarget.CommsType.Tcp:
                        return Device_ConnectionType.Ethernet;
                    case EnumeratedDeviceTarget.CommsType.ArrayController:
                        return Device_ConnectionType.ArrayController;
                    case EnumeratedDeviceTarget.CommsType.FixtureHub:	
                        return Device_ConnectionType.FixtureHub;
                    default:
                        return Device_ConnectionType.None;
                }
            }
        }
        
        /// <summary>
        /// Setting this does not touch an open channel; it only affects the next open or probe on a
        /// USB link.
        /// </summary>
        public Usb_ConnectionType UsbConnectionType
        {
            get { return mUsbConnectionType; }
            set { mUsbConnectionType = value; }
        }

        public Ethernet_ConnectionType EthernetConnectionType
        {
            get
            {
                if (mTargetInfo == null)
                    return Ethernet_ConnectionType.None;

                switch (mTargetInfo.DeviceComms)
                {
                    case EnumeratedDeviceTarget.CommsType.Tcp:
                        return Ethernet_ConnectionType.Tcp;
                    case EnumeratedDeviceTarget.CommsType.Rest:
                        return Ethernet_ConnectionType.Rest;
                    case EnumeratedDeviceTarget.CommsType.Telnet:
                        return Ethernet_ConnectionType.Telnet;
                    default:
                        return Ethernet_ConnectionType.None;
                }
            }
        }

        /// <summary>
        /// The lock covers only reading or swapping the reference. The returned dictionary is the
        /// live instance, so changes made through it skip the checks in AddFormOfCommunication and
        /// do not update DeviceTarget.
        /// </summary>
        public ConcurrentDictionary<EnumeratedDeviceTarget.CommsType, EnumeratedDeviceTarget> AvailableConnectionTypes
        {
            get
            {
                lock (mAvailableConnectionsLock)
                {
                    return mAvailableConnections;
                }
            }
            set
            {
                lock (mAvailableConnectionsLock)
                {
                    mAvailableConnections = value;
                }
            }
        }

        /// <summary>
        /// Returns the last recorded network path while at least one network link is registered;
        /// after all of them are removed it returns null, even though the stored path is kept.
        /// </summary>
        public String IpAddress
        {
            get 
            {
                if ( mAvailableConnections.ContainsKey( EnumeratedDeviceTarget.CommsType.Tcp ) ||
                     mAvailableConnections.ContainsKey( EnumeratedDeviceTarget.CommsType.Rest) ||
                     mAvailableConnections.ContainsKey(EnumeratedDeviceTarget.CommsType.Telnet))
                {
                    return mIpAddress;
                }
                else
                {
                    return null;
                }
            }
        }

        public List<String> IdentificationErrors
        {
            get { return mIdentificationErrors; } 
            internal set { mIdentificationErrors = value; }
        }

        /// <summary>
        /// For TerminalWinUsb links, the device is fetched from the terminal channel, which must
        /// already exist. For other kinds it is the raw handle, which may be null. The setter
        /// always writes the raw handle, even on terminal links, where the getter does not read it.
        /// </summary>
        public WinUsbDevice UsbComms
		{
            get
            {
                if (mUsbConnectionType == Usb_ConnectionType.TerminalWinUsb)
                {
                    return ((UsbComms)mTerminalComms).UsbDevice;
                }
                else
                {
                    return mUsbComms;
                }
            }
			set { mUsbComms = value; }
		}

        /// <summary>
        /// Assigning a channel from outside does not mark the connection open; OpenConnection
        /// closes and replaces whatever is stored here.
        /// </summary>
        public ITerminalComms TerminalComms
        {
            get { return mTerminalComms; }
            set { mTerminalComms = value; }
        }

        public bool IsController
        {
            get { return mIsController; }
            set { mIsController = value; }
        }

        public bool IsFixtureHub
        {
            get { return mIsFixtureHub; }
            set { mIsFixtureHub = value; }
        }

        /// <summary>
        /// Read-only here; the backing field is protected, so only derived classes can set it.
        /// </summary>
        public bool IsEnclosure
        {
            get { return mIsEnclosure; }
        }

        /// <summary>
        /// True only for a device on an array-controller link that has a parent set.
        /// </summary>
        public bool IsControllerSubDevice
        {
            get 
            {
                try
                {
                    return ConnectionType == Device_ConnectionType.ArrayController && ParentDevice != null;
                }
                catch
                {
                    return false;
                }
                
            }
        }

        /// <summary>
        /// Set to 1 by createFixtureDevice; otherwise it is whatever outside code assigns.
        /// </summary>
        public Int32 NumberOfSubDevices
        {
            get { return mNumberOfSubDevices; }
            set { mNumberOfSubDevices = value; }
        }

        public bool HasBeenScannedForSubDevices
        {
            get { return mHasScannedForSubDevices; }
            set { mHasScannedForSubDevices = value; }
        }

        public AttachedDevice ParentDevice
        {
            get { return mParentDevice; }
            set { mParentDevice = value; }
        }

        /// <summary>
        /// Requires IdentityInfo to be set.
        /// </summary>
        public bool HasCompleteInformation
        {
            get { return mIdentity.CompleteIdentity; }
        }

        public bool IsMultiMode
        {
            get { return mIsMultiMode; }
            set { mIsMultiMode = value; }
        }

        public bool MultiModeBootLoadRequested
        {
            get { return mMultiModeBootLoadRequested;  }
            set { mMultiModeBootLoadRequested = value; }
        }

        /// <summary>
        /// Writing false re-arms DeviceTimeout so the next timeout is reported again; writing true
        /// suppresses it.
        /// </summary>
        public bool TimeoutHasBeenFlagged
        {
            get { return mTimeoutMessageSent; }
            set { mTimeoutMessageSent = value; }
        }

        /// <summary>
        /// Write-only. The value is stored for channels built later, and it is also pushed into the
        /// open channel when the current target is USB: the terminal channel takes priority, and
        /// the raw device gets it as ReadTimeout.
        /// </summary>
        public UInt32 UsbTimeout
        {
            
            set
            {
                mUsbTimeout = value;

                if (ConnectionType == Device_ConnectionType.Usb)
                {
                    if (mTerminalComms != null)
                    {
                        mTerminalComms.Timeout = value;
                    }
                    else if (mUsbComms != null)
                    {
                        mUsbComms.ReadTimeout = value;
                    }
                }
            }
        }

        /// <summary>
        /// Stored for the next serial channel, and applied at once only when the current target is
        /// serial and a channel exists.
        /// </summary>
        public UInt32 SerialTimeout
        {
            set 
            { 
                mSerialTimeout = value;

                if (ConnectionType == Device_ConnectionType.Serial && mTerminalComms != null)
                {
                    mTerminalComms.Timeout = value;
                }
            }
        }

        /// <summary>
        /// Shared by TCP, Telnet and REST channels; applied at once only while an ethernet link is
        /// the current target and a channel exists.
        /// </summary>
        public UInt32 LanTimeout
        {
            set 
            { 
                mLanTimeout = value;

                if (ConnectionType == Device_ConnectionType.Ethernet && mTerminalComms != null)
                {
                    mTerminalComms.Timeout = value;
                }
            }
        }

        /// <summary>
        /// True when the identity names a fixture whose part text does not contain "1944"; for
        /// example, a part "AB-1944" gives false. IdentityInfo must be set, and FixturePart must
        /// not be null whenever FixtureName is set.
        /// </summary>
        public bool HasFixture()
        {
            if (IdentityInfo.FixtureName != null)
            {
                if (IdentityInfo.FixturePart.Contains("1944"))
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// A device counts as a fixture only through its parent, as createFixtureDevice arranges.
        /// </summary>
        public Boolean IsFixture
        {
            get
            {
                if (ParentDevice != null && ParentDevice.IsFixtureHub)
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
        /// Fixture children report the Fixture FPGA type; every other device reports JTAG.
        /// </summary>
        public QfwInterfaces.FPGAType GetFPGAType()
        {
            if (IsFixture)
            {
                return QfwInterfaces.FPGAType.Fixture;
            }
            else
            {
                return  QfwInterfaces.FPGAType.JTAG;
            }
        }



        /// <summary>
        /// Returns null rather than an empty list when this device is not a hub or carries no
        /// fixture. Each call builds a new child object, so repeated calls do not return the same
        /// instance.
        /// </summary>
        public List<AttachedDevice> GetChildDeviceList() 
        {
            List<AttachedDevice> listChildDevice = null;
            //either has a fixture or the hub is the fixture
            if ((IsFixtureHub && HasFixture()))
            {
                listChildDevice = new List<AttachedDevice>();
                listChildDevice.Add(createFixtureDevice());
            }
            return listChildDevice;

        }

        /// <summary>
        /// Builds the hub's fixture as a separate device whose serial and part number are both the
        /// fixture part, whose parent is this hub and whose only link is a FixtureHub entry with no
        /// path. It also marks this hub as scanned, with one sub-device.
        /// </summary>
        private AttachedDevice createFixtureDevice()
        {
            var fixtureDevice = new AttachedDevice();
            // A new identity is constructed from the hub's identity, so fixture fields not
            // overwritten below come from whatever that constructor sets.
            fixtureDevice.mIdentity = new DeviceIdentity(this.mIdentity);
            fixtureDevice.mIdentity.SerialNumber = mIdentity.FixturePart;
            fixtureDevice.mIdentity.PartNumber = mIdentity.FixturePart;
            fixtureDevice.mIdentity.FixtureFpga = this.IdentityInfo.FixtureFpga;
            fixtureDevice.mIdentity.FixtureName = this.IdentityInfo.FixtureName;
            fixtureDevice.mIdentity.FixturePart = this.IdentityInfo.FixturePart;
            fixtureDevice.mIdentity.FixtureVersion = this.IdentityInfo.FixtureVersion;
            mNumberOfSubDevices = 1;
            mHasScannedForSubDevices = true;
            fixtureDevice.mParentDevice = this;
            // FixtureHub makes ConnectionType report FixtureHub, which OpenConnection reports as
            // success without opening a channel.
            fixtureDevice.mTargetInfo = new EnumeratedDeviceTarget();
            fixtureDevice.mTargetInfo.DeviceComms = EnumeratedDeviceTarget.CommsType.FixtureHub;
            fixtureDevice.mAvailableConnections = new ConcurrentDictionary<EnumeratedDeviceTarget.CommsType, EnumeratedDeviceTarget>();
            // The dictionary entry's value is null, so the kind is registered but there is no link
            // object behind it.
            fixtureDevice.mAvailableConnections.TryAdd(EnumeratedDeviceTarget.CommsType.FixtureHub, null);
            var test = fixtureDevice.ConnectionType;
            fixtureDevice.mConnectionIdentity = new Torridon.Devices.ConnectionIdentity();
            // Two fixture children are compared through this signature when they have no serial
            // number, and it refers back to the hub's own signature.
            fixtureDevice.mConnectionIdentity.FixtureHubIdentity = mConnectionIdentity;
            return fixtureDevice;

        }

        /// <summary>
        /// Returns the same fixture part text that createFixtureDevice uses as the fixture's serial
        /// number; IdentityInfo must be set.
        /// </summary>
        public String GetFixtureSNo()
        {
            return mIdentity.FixturePart;
        }


        #endregion
    }
}
