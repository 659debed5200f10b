using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using Renmeza.Torridon.Devices;
using Renmeza.Torridon.LookAndFeel;

namespace Renmeza.Torridon.ModuleSelector
{
    /// <summary>
    /// Base of each program's hidden controller form. It owns the device locator, the module
    /// selector screen and the disconnection prompts, routes the locator's events to the selector
    /// and to the program's open windows, and does the work shared by the programs: reconnection,
    /// settings, USB change rescans, downloads, command-line start and access control.
    /// </summary>
    public abstract class ControllerAbstract : Form
    {
        protected ModuleSelectorScreen mSelectionScreen;
        /// <summary>
        /// Guards the program's list of open module windows.
        /// </summary>
        protected object mOpenScreensLock;
        protected bool mSettingsScreenIsActive;
        /// <summary>
        /// Cleared while a connection is being set up, so USB change events do not rescan then.
        /// </summary>
        protected bool mRescanOnChange;
        /// <summary>
        /// Set while a module window closes so the selector is shown again instead of closed.
        /// </summary>
        protected bool mKeepControllerOpen;
        protected bool mAdvancedMode;
        protected SettingsScreen mOpenSettingsScreen;
        protected string mHelpNamespace;
        protected BackgroundWorker mTryForReconnect;
        protected SearchForSoftwareUpdates mSoftwareUpdateChecker;
        protected ModuleDiconnectedMessageBoxHandler mDisconnectionMessages;
        protected LocateDevices mDevLocator;

        /// <summary>
        /// The module given on the command line or in a renmeza: URL, or null.
        /// </summary>
        public CommandLineDevice commandLineDevice;

        /// <summary>
        /// Time of the last USB change (or scan start); the USB rescan waits until changes settle.
        /// </summary>
        internal DateTime LastUsbEventTriggered;
        private volatile bool mUsbRescanPending;

        public class CommandLineDevice
        {
            public string iPAddress = "";
            /// <summary>
            /// Slot of the module on the array controller at iPAddress; 0 means the device at the
            /// address itself.
            /// </summary>
            public int portNo;
            public Form splashScreen;
        }

        protected ControllerAbstract()
        {
            mOpenScreensLock = new object();
            mDevLocator = new LocateDevices();

            // The program's menu items must exist before the selector takes them over.
            InitializeComponent();

            SettingsScreen.GetDefaultConnectionPreferences = InitialiseConnectionPreferenceSetting;
            MergeApplicationAliasSettings();
            mAdvancedMode = global::Renmeza.Torridon.ModuleSelector.Properties.Settings.Default.AdvancedMode;

            mSelectionScreen = new ModuleSelectorScreen(this, mDevLocator, ToolbarItems);
            mDisconnectionMessages = new ModuleDiconnectedMessageBoxHandler();

            // A device found anew needs a grid rebuild; open windows waiting for it reconnect.
            mDevLocator.NewDeviceWasDiscovered += delegate (object sender, ConnectionsChangedEventArgs e)
            {
                mSelectionScreen.DeviceChangesWereMade = true;
                InformWindowsOfConnectionChange(e.DeviceAffected, e);
            };
            mDevLocator.DeviceConnectionsWereChanged += delegate (object sender, ConnectionsChangedEventArgs e)
            {
                mSelectionScreen.DeviceHasChanged(e.DeviceAffected);
                InformWindowsOfConnectionChange(e.DeviceAffected, e);
            };
            mDevLocator.DeviceWasRemoved += delegate (object sender, ConnectionsChangedEventArgs e)
            {
                mSelectionScreen.DeviceChangesWereMade = true;
                InformWindowsOfLostConnections(e.DeviceAffected, e.LostDeviceConnections);
            };
            // The sender is the array controller whose sub-devices were scanned.
            mDevLocator.ControllerScanComplete += delegate (object sender, EventArgs e)
            {
                mSelectionScreen.ControllerSubDevicesChanged((AttachedDevice)sender, mDevLocator.FindChildren((AttachedDevice)sender));
            };
            mDevLocator.ScanComplete += delegate (object sender, EventArgs e)
            {
                mSelectionScreen.DeviceChangesWereMade = true;
            };

            SetScreenSettings();
        }

        public ModuleSelectorScreen SelectionScreen
        {
            get { return mSelectionScreen; }
        }

        #region Program specific members
        public abstract List<AttachedDemoDevice> LoadDemoDevices();
        public abstract void PhysicalDeviceSelected(AttachedDevice Device, EnumeratedDeviceTarget.CommsType ConnectionType);
        public abstract void DemoDeviceSelected(AttachedDemoDevice DemoDevice, string Revision);
        public abstract string GetDeviceName(string SerialNumber);
        public abstract void ExceptionThrown(Form ClosingForm, Exception Ex);
        public abstract void ChildForm_Closed(object sender, FormClosedEventArgs e);
        public abstract void SoftwareUpdateSearchRequest(bool WaitingFroResponse);
        public abstract void OpenUpdater();
        public abstract void ShowSettingsScreen(Form OriginalScreen);
        protected abstract void TryToReconnect(Form ChildScreen);
        protected abstract void SetScreenSettings(object Type = null);
        protected abstract void InitialiseConnectionPreferenceSetting();
        protected abstract void MergeApplicationAliasSettings();
        protected abstract void MsToolbar_ItemClicked(object sender, ToolStripItemClickedEventArgs e);
        protected abstract ToolStripItem[] ToolbarItems { get; }
        protected abstract void InitializeComponent();
        protected internal abstract void Check_DemoListToggle(bool Check);
        protected internal abstract void Check_AdvancedMode(bool Check);
        protected internal abstract void EnableAdvancedOption(bool Enabled);
        protected internal abstract void InformWindowsOfConnectionChange(AttachedDevice Device, ConnectionsChangedEventArgs ConnectionChange);
        protected internal abstract void InformWindowsOfLostConnections(AttachedDevice Device, List<EnumeratedDeviceTarget> ConnectionsLost);
        protected internal abstract string SwitchToBootMode(List<AttachedDevice> DevicesToSwitch);
        #endregion

        /// <summary>
        /// BackgroundWorker body started by TryToReconnect. The argument holds "Device",
        /// "Connection" and "ParentConnection". Each attempt waits for any running scan, hands the
        /// device as the locator now holds it to the open windows (which reopen it), then rescans
        /// the connection type. Result is null, or the error to show after three failed attempts.
        /// </summary>
        protected void TryForReconnection(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker Worker = (BackgroundWorker)sender;
            Dictionary<string, object> Parameters = (Dictionary<string, object>)e.Argument;
            AttachedDevice Device = (AttachedDevice)Parameters["Device"];
            EnumeratedDeviceTarget.CommsType Connection = (EnumeratedDeviceTarget.CommsType)Parameters["Connection"];
            // A module behind an array controller is found again through its controller's link.
            EnumeratedDeviceTarget.CommsType ScanConnection = Connection;
            if (Connection == EnumeratedDeviceTarget.CommsType.ArrayController)
                ScanConnection = (EnumeratedDeviceTarget.CommsType)Parameters["ParentConnection"];
            e.Result = null;

            for (int Attempt = 0; Attempt < 3; Attempt++)
            {
                while (mDevLocator.GetStatusOfScan() != ScanStautus.Stopped && !Worker.CancellationPending)
                    Thread.Sleep(100);
                if (Worker.CancellationPending)
                    return;

                AttachedDevice Found = mDevLocator.DeviceWithIdentity(Device.IdentityInfo);
                if (Found != null && Found.AvailableConnectionTypes.ContainsKey(Connection))
                {
                    ConnectionsChangedEventArgs Change = new ConnectionsChangedEventArgs(Found, 0);
                    Change.ConnectionAdded(Found.AvailableConnectionTypes[Connection]);
                    InformWindowsOfConnectionChange(Found, Change);
                    // A window that reconnected cancels this worker meanwhile.
                    Thread.Sleep(500);
                    if (Worker.CancellationPending)
                        return;
                }

                List<string> ScanErrors;
                mDevLocator.ScanForDevices(out ScanErrors, new List<EnumeratedDeviceTarget.CommsType> { ScanConnection });
                Thread.Sleep(200);
            }

            e.Result = "Could not reconnect to " + Device.IdentityInfo.PrimarySerialNumber + " over " + EnumHandler.GetDescriptionFromEnum(Connection) +
                "\n\nMake sure the Module is connected and not open in another application";
        }

        /// <summary>
        /// Install action handed to SearchForSoftwareUpdates: downloads the new version with its
        /// progress form, reporting a failure in a message box.
        /// </summary>
        protected void UpdateSoftware(SoftwareUpdateHandler Handler)
        {
            InstallSoftwareUpdate Installer = new InstallSoftwareUpdate(Handler, delegate (string Error)
            {
                MessageBox.Show(Error, Application.ProductName + " Update", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            });
            Installer.Run();
        }

        /// <summary>
        /// Closes a module window and brings the selector back (ChildForm_Closed shows it while
        /// mKeepControllerOpen is set) with a fresh device list.
        /// </summary>
        public void ChildFormChangeModule(Form ChildForm)
        {
            mKeepControllerOpen = true;
            ChildForm.Close();
            // Cleared by ChildForm_Closed, and here in case the window refused to close.
            mKeepControllerOpen = false;

            if (mSelectionScreen.Visible)
            {
                mSelectionScreen.BringToFront();
                if (!mSelectionScreen.IsInDemoMode)
                    mSelectionScreen.LoadPhysicalDeviceList();
            }
        }

        /// <summary>
        /// Saved settings (connection order, timeouts, UDP, aliases) apply from the next scan,
        /// which is started here.
        /// </summary>
        protected void Settings_FormClosed(object sender, FormClosedEventArgs e)
        {
            mSettingsScreenIsActive = false;
            if (mOpenSettingsScreen != null && mOpenSettingsScreen.ChangesHaveBeenMade && !mSelectionScreen.IsInDemoMode)
                mSelectionScreen.LoadPhysicalDeviceList();
            mOpenSettingsScreen = null;
        }

        /// <summary>
        /// Opens the settings screen (or uses the open one) on its alias panel, with the row for
        /// SerialNumber selected or added.
        /// </summary>
        internal void ShowAliasSettings(string SerialNumber)
        {
            if (!mSettingsScreenIsActive)
                ShowSettingsScreen(mSelectionScreen);

            if (mSettingsScreenIsActive)
            {
                mOpenSettingsScreen.BringToFront();
                mOpenSettingsScreen.OpenAliasSettings(SerialNumber);
            }
        }

        /// <summary>
        /// Called on each USB arrival or removal. Windows sends a burst of these, so one rescan of
        /// the USB and serial devices runs once no change has come for a second.
        /// </summary>
        public void UsbDeviceChange()
        {
            if (!mRescanOnChange)
                return;

            LastUsbEventTriggered = DateTime.Now;
            if (mUsbRescanPending)
                return;

            mUsbRescanPending = true;
            ThreadPool.QueueUserWorkItem(delegate (object State)
            {
                try
                {
                    while (DateTime.Now - LastUsbEventTriggered < TimeSpan.FromSeconds(1) || mDevLocator.GetStatusOfScan() != ScanStautus.Stopped)
                        Thread.Sleep(100);
                    mUsbRescanPending = false;

                    List<string> ScanErrors;
                    mDevLocator.ScanForDevices(out ScanErrors, new List<EnumeratedDeviceTarget.CommsType> { EnumeratedDeviceTarget.CommsType.Usb, EnumeratedDeviceTarget.CommsType.Serial });
                }
                catch (Exception ex)
                {
                    mUsbRescanPending = false;
                    Trace.TraceInformation("ControllerAbstract.UsbDeviceChange, Exception:" + ex.Message);
                }
            });
        }

        /// <summary>
        /// Searches the Ethernet address of each selected module, which lists the LAN controller
        /// answering there. Returns an error for a module with no Ethernet connection, else null.
        /// </summary>
        internal string SearchForLanPic(List<AttachedDevice> Devices)
        {
            List<string> Addresses = new List<string>();
            foreach (AttachedDevice Device in Devices)
            {
                EnumeratedDeviceTarget Target = (Device == null) ? null : Device.AvailableConnectionTypes.Values.FirstOrDefault(t => t.EthernetPath != null);
                if (Target == null)
                    return "The LAN PIC can only be shown for Modules connected over Ethernet";
                if (!Addresses.Contains(Target.EthernetPath))
                    Addresses.Add(Target.EthernetPath);
            }

            mSelectionScreen.searchForEthernetDevice(String.Join(",", Addresses));
            return null;
        }

        /// <summary>
        /// Stops the reconnection worker and the device scans, and closes every device link.
        /// Safe to call more than once.
        /// </summary>
        protected void ControllerAbstract_FormClosing()
        {
            try
            {
                if (mTryForReconnect != null)
                    mTryForReconnect.CancelAsync();

                // Listeners are detached first so no event reaches a closing window.
                mDevLocator.Terminate(false);
                foreach (AttachedDevice Device in mDevLocator.AttachedDevices)
                {
                    try { Device.CloseConnection(); }
                    catch { }
                }
            }
            catch (Exception e)
            {
                Trace.TraceInformation("ControllerAbstract.ControllerAbstract_FormClosing, Exception:" + e.Message);
            }
        }

        /// <summary>
        /// Ends the application, on the selector's thread.
        /// </summary>
        public void Stop()
        {
            Trace.TraceInformation("ControllerAbstract.Stop, application exit");
            if (mSelectionScreen.InvokeRequired)
            {
                mSelectionScreen.BeginInvoke(new MethodInvoker(Stop));
                return;
            }
            Application.Exit();
        }

        #region Module update downloads
        /// <summary>
        /// Downloads the update pack found for one module.
        /// </summary>
        internal static bool DownloadUpdateFile(AttachedDevice Device)
        {
            return DownloadUpdateFiles(new List<AttachedDevice> { Device });
        }

        /// <summary>
        /// Downloads the update packs found by SearchForModuleUpdates for these modules into the
        /// user's Downloads folder, each pack once. Reports the result; false on any failure.
        /// </summary>
        internal static bool DownloadUpdateFiles(List<AttachedDevice> Devices)
        {
            string Folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads");
            List<string> Links = new List<string>();
            try
            {
                Directory.CreateDirectory(Folder);
                foreach (AttachedDevice Device in Devices)
                {
                    ModuleUpdateInfo Update = ModuleUpdatesHandler.UpdateForDevice(Device.IdentityInfo);
                    if (Update == null || !ModuleUpdatesHandler.IsValisUpdate(Update))
                        throw new Exception("No update is known for " + Device.IdentityInfo.PrimarySerialNumber);

                    if (!Links.Contains(Update.PackageLink))
                    {
                        Links.Add(Update.PackageLink);
                        DownloadModuleUpdates.DownloadUpdate(Update, Folder);
                    }
                }
            }
            catch (Exception e)
            {
                MessageBox.Show("Failed to download the Module updates:\n" + e.Message, "Download Failed", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            MessageBox.Show(Links.Count + " Module update file(s) saved to\n" + Folder, "Download Complete", MessageBoxButtons.OK, MessageBoxIcon.Information);
            return true;
        }
        #endregion

        #region Command line start and access control
        /// <summary>
        /// Reads a "renmeza:" start URL, e.g. renmeza://open?ip=10.0.0.5&amp;port=2&amp;server=http://host/acs
        /// </summary>
        protected void parseURLArgs(string Url)
        {
            string Query = Url.Substring(Url.IndexOf(':') + 1);
            if (Query.IndexOf('?') != -1)
                Query = Query.Substring(Query.IndexOf('?') + 1);
            foreach (string Argument in Query.Trim('/').Split('&'))
                ParseArgument(Uri.UnescapeDataString(Argument));
        }

        /// <summary>
        /// Reads key=value arguments (ip, port, server, user); Args[0] is the program itself.
        /// </summary>
        protected void parseCommandLineArgs(string[] Args)
        {
            for (int i = 1; i < Args.Length; i++)
                ParseArgument(Args[i].TrimStart('-', '/'));
        }

        /// <summary>
        /// ip and port name the module to open at start; server turns access control on with that
        /// server; user names the user for it. Unknown keys are ignored.
        /// </summary>
        private void ParseArgument(string Argument)
        {
            int Split = Argument.IndexOf('=');
            if (Split < 1)
                return;
            string Key = Argument.Substring(0, Split).Trim().ToLower();
            string Value = Argument.Substring(Split + 1).Trim();

            if (Key == "ip" || Key == "port")
            {
                if (commandLineDevice == null)
                    commandLineDevice = new CommandLineDevice();
                if (Key == "ip")
                    commandLineDevice.iPAddress = Value;
                else
                    Int32.TryParse(Value, out commandLineDevice.portNo);
            }
            else if (Key == "server")
                ExternalAccessControl.AccessControlServerURL = Value;
            else if (Key == "user")
                ExternalAccessControl.UserName = Value;
        }

        /// <summary>
        /// Finds the command-line module (the device at its address, or the module in slot portNo
        /// of the array controller there) and opens it through PhysicalDeviceSelected over the
        /// first allowed connection. True only when a window for it was opened.
        /// </summary>
        internal bool commandLineStart(CommandLineDevice CmdDevice)
        {
            try
            {
                List<Form> FormsBefore = Application.OpenForms.Cast<Form>().ToList();
                string Address = CmdDevice.iPAddress.Trim();

                mDevLocator.SearchForDeviceAtIpAddress(new string[] { Address });
                WaitForScans();
                AttachedDevice Device = mDevLocator.AttachedDevices.FirstOrDefault(d => d.AvailableConnectionTypes.Values.Any(t => t.EthernetPath == Address));

                if (Device != null && CmdDevice.portNo > 0)
                {
                    string Error;
                    mDevLocator.SearchForControllerSubDevices(Device, true, out Error);
                    WaitForScans();
                    Device = mDevLocator.FindChildren(Device).FirstOrDefault(d => d.DeviceTarget.Address == CmdDevice.portNo.ToString());
                }
                if (Device == null)
                    return false;

                EnumeratedDeviceTarget.CommsType[] Allowed = mSelectionScreen.ConnectionsAllowed.Where(c => Device.AvailableConnectionTypes.ContainsKey(c)).ToArray();
                if (Allowed.Length == 0)
                    return false;

                PhysicalDeviceSelected(Device, Allowed[0]);
                return Application.OpenForms.Cast<Form>().Any(f => !FormsBefore.Contains(f));
            }
            catch (Exception e)
            {
                Trace.TraceInformation("ControllerAbstract.commandLineStart, Exception:" + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Waits for the locator's scans, pumping messages (their workers report back through this
        /// thread), then merges what they found.
        /// </summary>
        private void WaitForScans()
        {
            do
            {
                Application.DoEvents();
                Thread.Sleep(100);
            } while (mDevLocator.ScanStatus != "");
            mDevLocator.CheckFoundDevices(null, EventArgs.Empty);
        }

        internal void ClearCmdLineDevice()
        {
            if (commandLineDevice != null && commandLineDevice.splashScreen != null)
                commandLineDevice.splashScreen.Close();
            commandLineDevice = null;
        }

        /// <summary>
        /// True where access control is configured and its server is not (or no longer) connected.
        /// </summary>
        public bool AccessControlRequiresExit
        {
            get { return ExternalAccessControl.isAccessControlEnabled() && !ExternalAccessControl.isServerConnected; }
        }

        public class AccessControllerEventArgs : EventArgs
        {
            /// <summary>
            /// The program cannot go on without the server.
            /// </summary>
            public bool terminate;
            public string userName;
            public string serverURL;
            public string message;
            public string info;
        }

        /// <summary>
        /// Access control is in force only where an access control server was given at start
        /// (server=... on the command line or in the start URL). Without one nothing is required.
        /// With one, the server must answer at start, and a module in an array controller reached
        /// over Ethernet is opened only once the server grants it. Refusals and failures are
        /// reported through AccessControllerEvent.
        /// </summary>
        public static class ExternalAccessControl
        {
            public static event EventHandler<AccessControllerEventArgs> AccessControllerEvent;

            public static string AccessControlServerURL { get; internal set; }
            public static string UserName { get; internal set; } = Environment.UserName;
            public static bool InitialisationComplete { get; private set; }
            public static bool isServerConnected { get; private set; }
            public static bool ServerConnectFail { get; private set; }

            public static bool AccessControlCheckServer
            {
                get { return isAccessControlEnabled(); }
            }

            public static bool isAccessControlEnabled()
            {
                return !String.IsNullOrEmpty(AccessControlServerURL);
            }

            /// <summary>
            /// Connects to the configured server on its own thread; isServerConnected or
            /// ServerConnectFail tells the result.
            /// </summary>
            public static void Start()
            {
                isServerConnected = false;
                ServerConnectFail = false;
                if (isAccessControlEnabled())
                {
                    Thread Connect = new Thread(delegate ()
                    {
                        // The failure is reported before ServerConnectFail ends the caller's wait.
                        bool Connected = Request(AccessControlServerURL, "Unable to connect to the Access Control Server", true);
                        isServerConnected = Connected;
                        ServerConnectFail = !Connected;
                    });
                    Connect.IsBackground = true;
                    Connect.Name = "AccessControl";
                    Connect.Start();
                }
                InitialisationComplete = true;
            }

            public static void Stop()
            {
                isServerConnected = false;
                InitialisationComplete = false;
            }

            /// <summary>
            /// Asks the server for access to the module in ModulePort of the controller at
            /// ControllerAddress, waiting for its answer. True when granted or when access control
            /// is off.
            /// </summary>
            public static bool RegisterDeviceAndWaitAccess(string ControllerSerial, string ControllerAddress, string ModuleSerial, string ModulePort)
            {
                if (!isAccessControlEnabled())
                    return true;

                string Url = AccessControlServerURL.TrimEnd('/') + "/register?controller=" + Uri.EscapeDataString(ControllerSerial ?? "") +
                    "&address=" + Uri.EscapeDataString(ControllerAddress ?? "") + "&module=" + Uri.EscapeDataString(ModuleSerial ?? "") +
                    "&port=" + Uri.EscapeDataString(ModulePort ?? "") + "&user=" + Uri.EscapeDataString(UserName ?? "");
                return Request(Url, "Access to " + ModuleSerial + " was not granted", false);
            }

            /// <summary>
            /// GET of Url; any failure (unreachable server, error status) raises
            /// AccessControllerEvent with Message and returns false.
            /// </summary>
            private static bool Request(string Url, string Message, bool Terminate)
            {
                try
                {
                    WebRequest Web = WebRequest.Create(Url);
                    Web.Timeout = 30000;
                    using (Web.GetResponse()) { }
                    return true;
                }
                catch (Exception e)
                {
                    EventHandler<AccessControllerEventArgs> Handler = AccessControllerEvent;
                    if (Handler != null)
                        Handler(null, new AccessControllerEventArgs() { terminate = Terminate, userName = UserName, serverURL = AccessControlServerURL, message = Message, info = e.Message });
                    return false;
                }
            }
        }
        #endregion
    }
}
