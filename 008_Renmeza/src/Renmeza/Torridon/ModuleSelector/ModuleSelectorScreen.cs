/*
 * Presents the modules found by a device locator in a tree grid, plus a separate grid of demo
 * devices, and passes the rows the user chooses to the parent controller for connection. The
 * constructor builds the controls and restores the window size and toolbar. The Load handler adds
 * the search button, runs the startup update and command-line checks, and starts the WMI USB
 * watchers. LoadPhysicalDeviceList then configures and starts the locator's scan, and two
 * UI-thread timers poll the locator: one redraws the grid when a scan completes or
 * mDeviceChangesWereMade is set, the other updates the status label and feeds Ethernet search
 * results back in. mIsSetup is raised around programmatic changes so that handlers ignore the
 * events those changes fire, and column order and visibility live in SettingsScreen dictionaries
 * that are rewritten on reorder and saved on close.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Management;
using System.Windows.Forms;
using Renmeza.Controls.TreeGrid;
using Renmeza.Torridon.Devices;
using Renmeza.Torridon.LookAndFeel;

namespace Renmeza.Torridon.ModuleSelector
{
    /// <summary>
    /// The form owns two grids placed at the same location, and whichever is Visible decides the
    /// mode that IsInDemoMode reports; most handlers branch on that. Rows carry their
    /// AttachedDevice or AttachedDemoDevice in Tag. A null Tag marks a placeholder row, such as a
    /// locked device or a rescan prompt.
    /// </summary>
    public class ModuleSelectorScreen : Form
    {
        /// <summary>
        /// Win32 SendMessage, used once in the Load handler to send a message to the IP text box
        /// whose parameter carries the search button's width.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("User32.dll")]
        private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wp, IntPtr lp);

        // Device Message Global Variables
        const int WM_DEVICECHANGE = 0x0219;
        const int WM_SYSCOMMAND = 0x0112;
        const int SC_MAXIMIZE = 0xF030;
        const int SC_RESTORE = 0xF120;
        /// <summary>
        /// Placeholder kept in the IP box while it holds no real entry. bSearch_Clicked treats it
        /// as empty, tbIpAddress_Click clears it on click, and listPhysicalDevices_Click puts it
        /// back when the box is left empty.
        /// </summary>
        private const string WATERMARK = "Address or NetBIOS Name";

        // Private Variables
        private ControllerAbstract mParentClass = null;

        private LocateDevices mDevLocator;
        private PhysicalDeviceDisplay mPhysicalDevicesDisplay;
        private DemoDeviceDisplay mDemoDevicesDisplay;
        private Button bSearch;
        /// <summary>
        /// Index of the row under the pointer at the last mouse-down on the grid, or -1 when the
        /// press was not over a row. MouseUp compares against it, and the alias menu item reads it.
        /// </summary>
        private int mMouseDownRow = -1;
        /// <summary>
        /// Enabled connection types in the user's preferred order, built by SortUserConnections. It
        /// is null until LoadPhysicalDeviceList has run, and it is also what ConnectionsAllowed
        /// returns.
        /// </summary>
        private EnumeratedDeviceTarget.CommsType[] mUserConnectionPreferences = null;
        /// <summary>
        /// Addresses from Ethernet searches that are still waiting for a result.
        /// SearchForEthernetDeviceComplete ignores results for addresses not in this list and
        /// removes each one it handles, so each result is acted on once.
        /// </summary>
        private List<string> mSearchingFor = null;
        /// <summary>
        /// Count of module-update scans started but not yet answered. It is incremented when a scan
        /// is launched and decremented by DeviceUpdateResults or DeviceUpdateScanFailed when the
        /// scan expected a result. While it is above zero and no other status applies, the status
        /// label shows the update-search message.
        /// </summary>
        private volatile int mUpdateScansInProgress = 0;
        /// <summary>
        /// Set when device data changed outside a scan, either through an update flag or through
        /// the DeviceChangesWereMade setter. The next timerCheckDeviceList tick redraws the grid
        /// and clears it, and listPhysicalDevices_CellValueChanged ignores edits while it is set.
        /// </summary>
        private volatile bool mDeviceChangesWereMade = false;
        private bool mDoNotReload = false;
        /// <summary>
        /// True while the form is changing its own controls. The handlers for column reordering,
        /// cell values, row state, visibility and the device-list timer return early while it is
        /// set, so those changes are not treated as user actions.
        /// </summary>
        private bool mIsSetup = true;
        private bool mAllowSubDevices = false;
        private bool mAllowIncompleteDevices = false;
        private bool mAdvancedMode = false;
        private bool mCanOpenOtherApplications = false;
        private bool mOpenMultipleModules = true;
        private string mDisplayMessage = null;
        /// <summary>
        /// Size of the form in the normal window state. SizeChanged updates it only when the window
        /// is not maximised, so the close handler saves a restorable size even if the window was
        /// left maximised.
        /// </summary>
        private Size mSmallSize;
        /// <summary>
        /// Time of the last software update check, supplied through SoftwareChecked. When the check
        /// frequency is daily, the Load handler compares its date with today; if it was never set
        /// it is DateTime.MinValue, whose date falls before any today.
        /// </summary>
        private DateTime sSoftwareChecked;
        /// <summary>
        /// WMI watchers for USB hub creation and deletion. StartUsbEventMonitor creates each one
        /// once; after that they are only started and stopped.
        /// </summary>
        private ManagementEventWatcher mUsbInsertWatcher;
        private ManagementEventWatcher mUsbRemoveWatcher;
        private bool mValidCmdLineDevice = false;
        /// <summary>
        /// Set after a successful command-line start so that VisibleChanged keeps the form hidden.
        /// </summary>
        private bool mForcedHide = false;
        /// <summary>
        /// Each of these reads SettingsScreen on every access, so a value reflects the setting at
        /// the moment it is read, not at construction.
        /// </summary>
        private UpdateCheckerFrequency sSoftwareUpdateCheckFrequency { get => SettingsScreen.ScanForSoftwareUpdates; }
        private UpdateCheckerFrequency sDeviceUpdateCheckFrequency { get => SettingsScreen.ScanForDeviceUpdates; }
        private uint sUsbTimeout { get => SettingsScreen.UsbTimeout; }
        private uint sSerialTimeout { get => SettingsScreen.SerialTimeout; }
        private uint sLanTimeout { get => SettingsScreen.LanTimeout; }
        private bool sUdpEnabled { get => SettingsScreen.UdpEnabled; }
        private bool sUdpBroadcastEnabled { get => SettingsScreen.UdpBroadcastEnabled; }
        private bool sUsbEnabled { get => SettingsScreen.UsbEnabled; }
        private bool sSerialEnabled { get => SettingsScreen.SerialEnabled; }
        private bool sRestEnabled { get => SettingsScreen.RestEnabled; }
        private bool sTcpEnabled { get => SettingsScreen.TcpEnabled; }
        private bool sTelnetEnabled { get => SettingsScreen.TelnetEnabled; }
        private int sUsbPreferencePosition { get => SettingsScreen.UsbPreferenceNumber; }
        private int sSerialPreferencePosition { get => SettingsScreen.SerialPreferenceNumber; }
        private int sRestPreferencePosition { get => SettingsScreen.RestPreferenceNumber; }
        private int sTcpPreferencePosition { get => SettingsScreen.TcpPreferenceNumber; }
        private int sTelnetPreferencePosition { get => SettingsScreen.TelnetPreferenceNumber; }

        /// <summary>
        /// Returns the configured preference position for a connection type, which
        /// SortUserConnections uses directly as an array index. Types with no setting give -1.
        /// SortUserConnections places ArrayController itself and never asks for its position.
        /// </summary>
        static internal int GetPreference(EnumeratedDeviceTarget.CommsType Communication)
        {
            switch (Communication)
            {
                case EnumeratedDeviceTarget.CommsType.Usb:
                    return SettingsScreen.UsbPreferenceNumber;
                case EnumeratedDeviceTarget.CommsType.Serial:
                    return SettingsScreen.SerialPreferenceNumber;
                case EnumeratedDeviceTarget.CommsType.Rest:
                    return SettingsScreen.RestPreferenceNumber;
                case EnumeratedDeviceTarget.CommsType.Tcp:
                    return SettingsScreen.TcpPreferenceNumber;
                case EnumeratedDeviceTarget.CommsType.Telnet:
                    return SettingsScreen.TelnetPreferenceNumber;
                default:
                    return -1;
            }
        }

        /// <summary>
        /// Builds the controls, restores the window state and moves the passed toolbar items onto
        /// this form's menu strip. No scan starts here; scanning begins in LoadPhysicalDeviceList.
        /// </summary>
        public ModuleSelectorScreen(ControllerAbstract Parent, LocateDevices DevLocator, ToolStripItem[] ToolbarItems)
        {
            // Raised so that events fired by InitializeComponent and by the size changes below are
            // ignored by the handlers that check it.
            mIsSetup = true;
            Trace.TraceInformation("ModuleSelectorScreen.Constructor, InitializeComponent");
            InitializeComponent();
            msToolbar.Renderer = new ToolStripRenderer();

            Trace.TraceInformation("ModuleSelectorScreen.Constructor, Init screen size");
            mSmallSize = global::Renmeza.Torridon.ModuleSelector.Properties.Settings.Default.ScreenSize;
            CenterToScreen();
            // Restores the saved normal-state size. SizeChanged records only normal-state sizes,
            // so maximising below leaves mSmallSize at this value.
            Size = mSmallSize;
            if (global::Renmeza.Torridon.ModuleSelector.Properties.Settings.Default.FullScreen)
            {
                WindowState = FormWindowState.Normal;
                WindowState = FormWindowState.Maximized;
            }

            mSearchingFor = new List<string>();
            // The items move off the controller's strip first: Mono's AddRange leaves them parented
            // there, hidden, where Windows moves them.
            foreach (ToolStripItem Item in ToolbarItems) Item.Owner?.Items.Remove(Item);
            msToolbar.Items.AddRange(ToolbarItems);

            mDeviceChangesWereMade = false;
            mDoNotReload = false;
            mAllowIncompleteDevices = false;
            mOpenMultipleModules = true;
            mDisplayMessage = null;
            mUpdateScansInProgress = 0;
            mMouseDownRow = -1;

            // The display wrapper fills listPhysicalDevices; alias and favourite lists are handed
            // over here and again whenever they change.
            mPhysicalDevicesDisplay = new PhysicalDeviceDisplay(listPhysicalDevices);
            mPhysicalDevicesDisplay.ModuleAlias = SettingsScreen.ModuleAlias;
            mPhysicalDevicesDisplay.FavouriteDevices = SettingsScreen.FavouriteModules;
            mParentClass = Parent;
            mDevLocator = DevLocator;

            listDemoDevices.Visible = false;
            // Replaces the designer's prompt text with WATERMARK, because the search and click
            // handlers compare the box's text against WATERMARK exactly.
            tbIpAddress.Text = WATERMARK;

            // Connect stays disabled until Lists_RowStateChanged sees a selected row.
            bConnect_Disable();
            
            mIsSetup = false;
            Trace.TraceInformation("ModuleSelectorScreen.Constructor, Constructor Complete");
        }

        /// <summary>
        /// Starts a fresh physical-device scan. It reloads connection preferences, rebuilds the
        /// preferred order, gives the locator its timeouts, enabled protocols and order, switches
        /// it to streaming mode, refreshes its list and clears the grid. The grid is refilled later
        /// by timerCheckDeviceList once the locator reports ScanJustCompleted, which is why both
        /// timers are enabled first. A failure in the locator calls is shown to the user; any other
        /// failure is only traced.
        /// </summary>
        public void LoadPhysicalDeviceList()
        {
            try
            {
                using (new DisplayWaitCursor(this))
                {
                    mIsSetup = true;

                    timerCheckDeviceList.Enabled = true;
                    timerCheckScanStatus.Enabled = true;

                    // Preferences are reloaded before sorting because SortUserConnections reads
                    // the enabled flags and positions through the SettingsScreen-backed
                    // properties.
                    SettingsScreen.LoadConnectionPreferences();
                    mUserConnectionPreferences = SortUserConnections();
                    mPhysicalDevicesDisplay.SetUserPrefOrder(mUserConnectionPreferences);
                    mPhysicalDevicesDisplay.ClearManualCommsSelection();
                    mPhysicalDevicesDisplay.ModuleAlias = SettingsScreen.ModuleAlias;

                    try
                    {
                        mDevLocator.UsbTimeout = sUsbTimeout;
                        mDevLocator.SerialTimeout = sSerialTimeout;
                        mDevLocator.LanTimeout = sLanTimeout;
                        mDevLocator.UdpEnabled = sUdpEnabled;
                        mDevLocator.UdpBroadcastEnabled = sUdpBroadcastEnabled;
                        // The locator receives the same array the display received, so both work
                        // from one order.
                        mDevLocator.ConnectionPreferenceOrder = GetUserConnectionTypes();
                        mDevLocator.EnableStreamingMode();
                        mDevLocator.RefreshList();
                        
                        // not a usb event but worth setting the last event time now for the thread to bear in mind
                        mParentClass.LastUsbEventTriggered = DateTime.Now;
                        
                        // The grid is cleared after the refresh call; rows come back through
                        // RefreshGrid on a later timer tick.
                        mPhysicalDevicesDisplay.ClearDisplay();
                    }
                    catch (Exception e)
                    {
                        System.Windows.Forms.MessageBox.Show("Failed to scan for devices:\n" + e.Message, "No devices found", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                    mIsSetup = false;
                }
            }
            catch (Exception sx)
            {
                Trace.TraceInformation("ModuleSelector.LoadPhysicalDeviceList, Exception:" + sx.Message);
            }
        }

        /// <summary>
        /// Rebuilds the demo grid from the parent controller's demo device list. The display
        /// wrapper is created on first use and reused afterwards.
        /// </summary>
        public void LoadDemoDeviceList()
        {
            try
            {
                using (new DisplayWaitCursor(this))
                {
                    mIsSetup = true;
                    if (mDemoDevicesDisplay == null)
                    {
                        mDemoDevicesDisplay = new DemoDeviceDisplay(listDemoDevices);
                    }
                    mDemoDevicesDisplay.ClearDisplay();
                    System.Collections.Generic.List<AttachedDemoDevice> devices = mParentClass.LoadDemoDevices();
                    mDemoDevicesDisplay.RefreshGrid(devices.ToArray());
                    mIsSetup = false;
                }
            }
            catch (Exception sx)
            {
                Trace.TraceInformation("ModuleSelector.LoadDemoDeviceList, Exception:" + sx.Message);
            }
        }

        /// <summary>
        /// Swaps which grid is visible, and with it the mode that IsInDemoMode reports. The IP box
        /// and search button belong only to the physical view. The parent is told which list is
        /// showing and whether the advanced option applies. Application.DoEvents lets the swap be
        /// painted before the list load runs, and the columns are arranged after the load so the
        /// arrangement applies to the filled grid.
        /// </summary>
        public void ToggleList()
        {
            using (new DisplayWaitCursor(this))
            {
                if (listPhysicalDevices.Visible)
                {
                    listPhysicalDevices.Visible = false;
                    listDemoDevices.Visible = true;
                    tbIpAddress.Visible = false;
                    bSearch.Visible = false;
                    listDemoDevices.BringToFront();
                    mParentClass.Check_DemoListToggle(true);
                    mParentClass.EnableAdvancedOption(false);
                    Application.DoEvents();
                    LoadDemoDeviceList();
                    SetupDemoDeviceColumns();
                }
                else
                {
                    listDemoDevices.Visible = false;
                    listPhysicalDevices.Visible = true;
                    tbIpAddress.Visible = true;
                    bSearch.Visible = true;
                    listPhysicalDevices.BringToFront();
                    mParentClass.Check_DemoListToggle(false);
                    mParentClass.EnableAdvancedOption(true);
                    Application.DoEvents();
                    LoadPhysicalDeviceList();
                    SetupPhysicalDeviceColumns();
                }
            }
        }

        /// <summary>
        /// Applies mAdvancedMode to the physical grid. In advanced mode the listed detail columns
        /// are forced visible, and because SetupPhysicalDeviceColumns skips the saved visibility in
        /// that mode, they stay shown. Leaving advanced mode lets SetupPhysicalDeviceColumns
        /// restore the saved visibility. mIsSetup stops the display-index changes made there from
        /// rewriting the saved order.
        /// </summary>
        private void ToggleAdvancedView()
        {
            mIsSetup = true;
            if (mAdvancedMode)
            {
                listPhysicalDevices.Columns["colFavourite"].Visible = true;
                listPhysicalDevices.Columns["colPartNumber"].Visible = true;
                listPhysicalDevices.Columns["colPort"].Visible = true;
                listPhysicalDevices.Columns["colFpga"].Visible = true;
                listPhysicalDevices.Columns["colFirmware"].Visible = true;
                listPhysicalDevices.Columns["colNetBios"].Visible = true;
                listPhysicalDevices.Columns["colAlias"].Visible = true;
                listPhysicalDevices.Columns["colIP"].Visible = true;
                mParentClass.Check_AdvancedMode(true);
            }
            else {
                mParentClass.Check_AdvancedMode(false);
            }
            SetupPhysicalDeviceColumns();
            mIsSetup = false;
        }

        private EnumeratedDeviceTarget.CommsType[] GetUserConnectionTypes()
        {
            return mUserConnectionPreferences;
        }

        /// <summary>
        /// Stops the locator's scans, optionally waiting for them to end. It then disables both
        /// polling timers, so the grid and the status label are no longer updated from the locator.
        /// </summary>
        public void StopScanning(bool WaitForScanTermination)
        {
            try
            {
                mDevLocator.StopScans(WaitForScanTermination);
                timerCheckDeviceList.Enabled = false;
                timerCheckScanStatus.Enabled = false;
            }
            catch (Exception sx)
            {
                Trace.TraceInformation("ModuleSelectorScreen_StopScanning, Exception:" + sx.Message);
            }
        }

        /// <summary>
        /// Handles one Ethernet search result passed on by timerCheckScanStatus_Tick. On success it
        /// asks the locator to check its found devices, then briefly highlights every row whose IP
        /// cell matches the address. The highlight sleeps on the UI thread for one second per
        /// matching row, with DoEvents before and after so the colour change is painted and then
        /// undone.
        /// </summary>
        private void SearchForEthernetDeviceComplete(string IpAddress, bool Found)
        {
            try
            {
                if (mSearchingFor.Contains(IpAddress))
                {
                    // The address is removed before the Found check, so a failed address also
                    // stops being pending.
                    mSearchingFor.Remove(IpAddress);

                    if (!Found)
                    {
                        System.Windows.Forms.MessageBox.Show("Could not find a Renmeza module at IP Address " + IpAddress, "Device not Found", MessageBoxButtons.OK);
                        return;
                    }

                    // start to refresh the display
                    mDevLocator.CheckFoundDevices(null, new EventArgs());

                    // highlight the found device
                    foreach (DataGridViewRow row in listPhysicalDevices.Rows)
                    {
                        if (row.Cells["colIp"].Value != null && row.Cells["colIp"].Value.ToString() == IpAddress)
                        {
                            Color c = row.DefaultCellStyle.BackColor;
                            row.DefaultCellStyle.BackColor = RenmezaColours.LAVENDER;
                            Application.DoEvents();
                            System.Threading.Thread.Sleep(1000);
                            row.DefaultCellStyle.BackColor = c;
                            Application.DoEvents();
                        }
                    }
                }
            }
            catch (Exception sx)
            {
                Trace.TraceInformation("ModuleSelectorScreen.SearchForEthernetDeviceComplete, Exception:" + sx.Message);
            }
        }

        /// <summary>
        /// Builds the preferred order of enabled connection types: each enabled type is written at
        /// the index given by its preference number, and ArrayController goes in the last slot.
        /// Example: USB enabled at position 1, TCP at position 0 and the rest disabled gives three
        /// entries, so USB lands at index 1, TCP at 0 and ArrayController at 2, yielding [Tcp, Usb,
        /// ArrayController]. Positions must run from 0 to the enabled count minus one; an index
        /// outside the array throws, the exception is traced, and the partly filled array is
        /// returned.
        /// </summary>
        private EnumeratedDeviceTarget.CommsType[] SortUserConnections()
        {
            EnumeratedDeviceTarget.CommsType[] sortedArray = null;
            
            try { 
                List<EnumeratedDeviceTarget.CommsType> tempConnectionList = new List<EnumeratedDeviceTarget.CommsType>();
                if (sUsbEnabled)
                {
                    tempConnectionList.Add(EnumeratedDeviceTarget.CommsType.Usb);
                }
                if (sSerialEnabled)
                {
                    tempConnectionList.Add(EnumeratedDeviceTarget.CommsType.Serial);
                }
                if (sRestEnabled)
                {
                    tempConnectionList.Add(EnumeratedDeviceTarget.CommsType.Rest);
                }
                if (sTcpEnabled)
                {
                    tempConnectionList.Add(EnumeratedDeviceTarget.CommsType.Tcp);
                }
                if (sTelnetEnabled)
                {
                    tempConnectionList.Add(EnumeratedDeviceTarget.CommsType.Telnet);
                }
                // Added whatever the settings say, so the array holds at least this one entry.
                tempConnectionList.Add(EnumeratedDeviceTarget.CommsType.ArrayController);

                sortedArray = new EnumeratedDeviceTarget.CommsType[tempConnectionList.Count];
                foreach (EnumeratedDeviceTarget.CommsType c in tempConnectionList)
                {
                    int position = -1;
                    if (c == EnumeratedDeviceTarget.CommsType.ArrayController)
                    {
                        position = sortedArray.Length - 1;
                    }
                    else { 
                        position = GetPreference(c);
                    }
                    // If two enabled types share a position, the later one overwrites the earlier,
                    // and the unclaimed slot keeps the enum's default value.
                    sortedArray[position] = c;
                }

                if (sortedArray.Length == 0)
                {
                    MessageBox.Show("There are no valid forms of communication enabled.\n\nTo Enable forms of connection go to\n    Help->Settings->Enable/Disable Connection Options", "", MessageBoxButtons.OK);
                } 
            }
            catch (Exception sx)
            {
                Trace.TraceInformation("ModuleSelectorScreen.SortUserConnections: Exception:" + sx.Message);
            }

            return sortedArray;
        }

        #region ribbon functions
        /// <summary>
        /// Greys out and disables Connect. bConnect_Enable restores the active colours.
        /// </summary>
        private void bConnect_Disable()
        {
            bConnect.Enabled = false;
            bConnect.BackColor = Color.WhiteSmoke;
            bConnect.FlatAppearance.BorderColor = Color.Gainsboro;
            bConnect.ForeColor = SystemColors.ControlDarkDark;
        }

        private void bConnect_Enable()
        {
            bConnect.Enabled = true;
            bConnect.BackColor = Color.White;
            bConnect.FlatAppearance.BorderColor = Color.Gainsboro;
            bConnect.ForeColor = Color.Black;
        }
        #endregion ribbon functions

        /// <summary>
        /// Points the help provider at the given help namespace and opens it for this form.
        /// </summary>
        public void ShowHelp(string HelperNameSpace)
        {
            helpProvider.HelpNamespace = HelperNameSpace;
            Help.ShowHelp(this, helpProvider.HelpNamespace);
        }

        /// <summary>
        /// Marks every attached device whose primary serial number matches as having an update
        /// available. The change flag then makes the next timerCheckDeviceList tick redraw the
        /// grid.
        /// </summary>
        public void DeviceUpdateWasFound(string DeviceDisplaySerialNumber)
        {
            // just flag that something in the data grid view is selected
            foreach (AttachedDevice dev in mDevLocator.AttachedDevices)
            {
                if (dev.IdentityInfo.PrimarySerialNumber == DeviceDisplaySerialNumber)
                {
                    dev.HasUpdateAvailable = true;
                }
            }
            mDeviceChangesWereMade = true;
        }

        /// <summary>
        /// Receives the outcome of a module-update scan, possibly on another thread, and re-enters
        /// itself on the UI thread through Invoke. It disposes the scanner. Only when a result was
        /// expected does it decrement the scan counter, report errors, match the updated serial
        /// numbers to devices through the grid rows and show the updates dialog. mDoNotReload is
        /// set while that reporting runs.
        /// </summary>
        public void DeviceUpdateResults(Dictionary<string, string> Updates, Dictionary<string, string> Errors, List<string> NotFound, int UpToDate, bool ExpectingResult, SearchForModuleUpdates Scanner)
        {
            try {
                // if the controller was called from another thread
                if (this.InvokeRequired)
                {
                    // Invoke blocks the calling thread until the UI-thread call has finished,
                    // including any dialogs it shows.
                    this.Invoke(new DeviceUpdateResultsDelegate(DeviceUpdateResults), new object[] { Updates, Errors, NotFound, UpToDate, ExpectingResult, Scanner });
                }
                else
                {
                    Scanner.Dispose();
                    Scanner = null;

                    // Results that were not expected return before the counter or the display is
                    // touched.
                    if (!ExpectingResult)
                    {
                        return;
                    }

                    // else if its just a full page or individual update
                    mUpdateScansInProgress--;

                    mDoNotReload = true;

                    // A fatal error (not device not found) occurred
                    if (Errors.Count > 0)
                    {
                        string message = "The following errors occured when searching for module updates:";
                        foreach (KeyValuePair<string, string> kvp in Errors)
                        {
                            message += "\n\t• " + kvp.Key + " -> " + kvp.Value;
                        }
                        MessageBox.Show(this, message, "Errors occurred", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }

                    {
                        Dictionary<AttachedDevice, string> updateDevs = new Dictionary<AttachedDevice, string>();
                        // Compares the lower-cased product name with a fixed updater name, which
                        // tells the dialog whether it is running inside the updater application.
                        bool inUpdater = (Application.ProductName.ToLower() == "torridon updater");

                        foreach (KeyValuePair<string, string> kvp in Updates)
                        {
                            AttachedDevice dev = null;
                            // Serial numbers are matched against the grid's serial column, and the
                            // device is taken from the matching row's Tag. An updated serial with
                            // no row in the grid is left out of the dialog.
                            foreach (DataGridViewRow row in listPhysicalDevices.Rows)
                            {
                                if (row.Cells["colPrimarySerial"].Value.ToString() == kvp.Key)
                                {
                                    dev = (AttachedDevice)row.Tag;
                                    break;
                                }
                            }
                            if (dev != null)
                            {
                                updateDevs.Add(dev, kvp.Value);
                            }
                        }
                        // A result of OpenUpdater from this dialog is what requests the updater
                        // to be opened.
                        if (UpdatesAvailableMessageBox.Show(this, updateDevs, NotFound, UpToDate, inUpdater) == UpdatesAvailableResult.OpenUpdater)
                        {
                            mParentClass.OpenUpdater();
                        }
                        mDoNotReload = false;
                    }
                }
            }
            catch (Exception sx)
            {
                Trace.TraceInformation("ModuleSelectorScreen.DeviceUpdateResults: Exception:" + sx.Message);
            }
        }

        /// <summary>
        /// Handles a failed update scan. It disposes the scanner and, when a result was expected,
        /// decrements the scan counter and shows the error. The early return sits inside the try,
        /// so a scan that expected no result ends without a message. If disposing throws, the
        /// exception is traced and the error is still shown.
        /// </summary>
        public void DeviceUpdateScanFailed(string Error, bool ExpectingResult, SearchForModuleUpdates Scanner)
        {
            try
            {
                Scanner.Dispose();
                Scanner = null;
                if (!ExpectingResult)
                {
                    return;
                }

                mUpdateScansInProgress--;
            }
            catch (Exception sx)
            {
                Trace.TraceInformation("ModuleSelectorScreen.DeviceUpdateScanFailed: Exception:" + sx.Message);
            }

            MessageBox.Show(Error, "Module Update Scan Failed", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
        }

        /// <summary>
        /// Starts an update scan over every attached device except enclosures. The counter is
        /// raised before the scan starts, so the status label reports the search until
        /// DeviceUpdateResults or DeviceUpdateScanFailed lowers it.
        /// </summary>
        public void ScanAllDevicesForUpdates(SearchForModuleUpdates Scanner)
        {
            try
            {
                using (new DisplayWaitCursor(this))
                {
                    mUpdateScansInProgress++;

                    AttachedDevice[] scanDevices = mDevLocator.AttachedDevices;
                    List<AttachedDevice> workDevices = new List<AttachedDevice>();
                    foreach (AttachedDevice device in scanDevices)
                    {
                        if (!device.IsEnclosure)
                        {
                            workDevices.Add(device);
                        }
                    }

                    Scanner.SearchForUpdate(workDevices);
                }
            }
            catch (Exception sx)
            {
                Trace.TraceInformation("ModuleSelectorScreen.ScanAllDevicesForUpdates: Exception:" + sx.Message);
            }
        }

        /// <summary>
        /// Orders the physical grid's columns by the key order of the saved width dictionary: the
        /// key at enumeration position i gets DisplayIndex i. Saved visibility is applied only
        /// outside advanced mode, since in advanced mode ToggleAdvancedView has already chosen the
        /// visible columns. Each key must name an existing column; LoadPhysicalDeviceColumnSettings
        /// arranges this by dropping keys that have no column.
        /// </summary>
        private void SetupPhysicalDeviceColumns()
        {
            for (int i = 0; i < SettingsScreen.PhysicalColumnWidths.Count; i++)
            {
                listPhysicalDevices.Columns[SettingsScreen.PhysicalColumnWidths.Keys.ElementAt(i)].DisplayIndex = i;
            }

            if (!mAdvancedMode)
            {
                foreach (DataGridViewColumn column in listPhysicalDevices.Columns)
                {
                    column.Visible = SettingsScreen.PhysicalColumnVisibility[column.Name];
                }
            }
            
            mPhysicalDevicesDisplay.ResizeDeviceColumns();
        }

        /// <summary>
        /// Demo-grid counterpart of SetupPhysicalDeviceColumns, without any visibility handling.
        /// </summary>
        private void SetupDemoDeviceColumns()
        {
            for (int i = 0; i < SettingsScreen.DemoColumnWidths.Count; i++)
            {
                listDemoDevices.Columns[SettingsScreen.DemoColumnWidths.Keys.ElementAt(i)].DisplayIndex = i;
            }

            mDemoDevicesDisplay.ResizeDeviceColumns();
        }

        /// <summary>
        /// Reconciles the saved physical column list with the grid's real columns. Saved names with
        /// no matching column are removed, and columns missing from the saved list are added. The
        /// removal loop walks backwards because removing a key shifts the positions that later
        /// ElementAt calls use; walking down only affects positions already visited.
        /// </summary>
        public void LoadPhysicalDeviceColumnSettings()
        {
            try { 
            // Remove any saved columns now redundant
            for (int i = SettingsScreen.PhysicalColumnWidths.Count-1; i >= 0; i--)
            {
                string savedColumn = SettingsScreen.PhysicalColumnWidths.Keys.ElementAt(i);
                bool found = false;
                foreach (DataGridViewColumn column in listPhysicalDevices.Columns)
                {
                    if (column.Name == savedColumn)
                    {
                        found = true;
                    }
                }
                if (!found)
                {
                    SettingsScreen.RemovePhysicalColumn(savedColumn);
                }
            }

            // Add any columns which have been created since the settings were saved
            foreach (DataGridViewColumn column in listPhysicalDevices.Columns)
            {
                if (!SettingsScreen.PhysicalColumnWidths.ContainsKey(column.Name))
                {
                    // New columns start hidden (false), with -1 as their width.
                    SettingsScreen.AddPhysicalColumn(column.Name, -1, false);
                }
            }
            }
            catch (Exception sx)
            {
                Trace.TraceInformation("ModuleSelector.LoadPhysicalDeviceColumnSettings, Exception:" + sx.Message);
            }
        }

        /// <summary>
        /// Same reconciliation for the demo grid. AddDemoColumn takes only a name and a width.
        /// </summary>
        public void LoadDemoDeviceColumnSettings()
        {
            try { 
                // Remove any saved columns now redundant
                for (int i = SettingsScreen.DemoColumnWidths.Count-1; i >= 0; i--)
                {
                    string savedColumn = SettingsScreen.DemoColumnWidths.Keys.ElementAt(i);
                    bool found = false;
                    foreach (DataGridViewColumn column in listDemoDevices.Columns)
                    {
                        if (column.Name == savedColumn)
                        {
                            found = true;
                        }
                    }
                    if (!found)
                    {
                        SettingsScreen.RemoveDemoColumn(savedColumn);
                    }
                }

                // Add any columns which have been created since the settings were saved
                foreach (DataGridViewColumn column in listDemoDevices.Columns)
                {
                    if (!SettingsScreen.DemoColumnWidths.ContainsKey(column.Name))
                    {
                        SettingsScreen.AddDemoColumn(column.Name, -1);
                    }
                }
            }
            catch (Exception sx)
            {
                Trace.TraceInformation("ModuleSelector.LoadDemoDeviceList, Exception:" + sx.Message);
            }
        }

        /// <summary>
        /// Rebuilds the header context menu from the saved visibility on each right-click, with one
        /// checkable item per column. Each item's Name is the column name, which is how
        /// tsmiColumn_Clicked finds the column. The update and enclosure-position columns get no
        /// item, and the connection column's item is disabled, so the menu cannot change those
        /// three.
        /// </summary>
        private void LoadColumnStates()
        {
            try
            {
                cmsPhysicalDeviceColumnHeader.Items.Clear();
                foreach (KeyValuePair<string, bool> kvp in SettingsScreen.PhysicalColumnVisibility)
                {
                    if (kvp.Key != "colUpdate" && kvp.Key != "colEnclosurePosition")
                    {
                        ToolStripMenuItem item = new ToolStripMenuItem();
                        item.Name = kvp.Key;
                        item.Text = listPhysicalDevices.Columns[item.Name].HeaderText;
                        item.Checked = kvp.Value;
                        item.CheckState = CheckState.Unchecked;
                        if (kvp.Value)
                        {
                            item.CheckState = CheckState.Checked;
                        }
                        item.Click += new EventHandler(tsmiColumn_Clicked);
                        if (kvp.Key == "colConnection")
                        {
                            item.Enabled = false;
                        }
                        cmsPhysicalDeviceColumnHeader.Items.Add(item);
                    }
                }
            }
            catch (Exception sx)
            {
                Trace.TraceInformation("ModuleSelector.LoadColumnStates, Exception:" + sx.Message);
            }
        }

        #region Left menu handlers

        /// <summary>
        /// Finds the physical-grid row under the cursor in screen coordinates. The title-bar height
        /// is the client area's screen top minus the form's Top, and the grid's screen top adds
        /// that height and the grid's offset to the form's Y. Example: form Top 100 and client top
        /// 130 give 30; with the grid at Y 73 its top is 203, so a row displayed at 20 with height
        /// 22 ends at 245, and a cursor at Y 240 picks it. The first row whose bottom lies below
        /// the cursor is returned, or null if there is none.
        /// </summary>
        private TreeGridNode NodeUnderMouse()
        {
            Point p = Cursor.Position;
            try {
                Rectangle clientRectangle = RectangleToScreen(ClientRectangle);
                int titleString = clientRectangle.Top - Top;
                int screenTop = Location.Y + titleString + listPhysicalDevices.Location.Y;
                foreach (DataGridViewRow row in listPhysicalDevices.Rows)
                {
                    Rectangle r = listPhysicalDevices.GetRowDisplayRectangle(row.Index, true);
                    if (p.Y < screenTop + r.Y + r.Height)
                    {
                        return (TreeGridNode)row;
                    }
                }
            }
            catch (Exception sx)
            {
                Trace.TraceInformation("ModuleSelectorScreen.NodeUnderMouse, Exception:" + sx.Message);
            }

            return null;
        }
        #endregion Left menu handlers

        /// <summary>
        /// May be called off the UI thread when a controller's sub-devices change, so the redraw is
        /// marshalled to the UI thread when needed.
        /// </summary>
        internal void ControllerSubDevicesChanged(AttachedDevice Controller, AttachedDevice[] ChildDevices)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new RefreshDeviceDisplayDelegate(mPhysicalDevicesDisplay.RefreshDeviceDisplay), new object[] { Controller, ChildDevices });
            }
            else
            {
                mPhysicalDevicesDisplay.RefreshDeviceDisplay(Controller, ChildDevices);
            }
        }

        /// <summary>
        /// Same marshalling for a single device, passing null as the list of children.
        /// </summary>
        internal void DeviceHasChanged(AttachedDevice Device)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new RefreshDeviceDisplayDelegate(mPhysicalDevicesDisplay.RefreshDeviceDisplay), new object[] { Device, null });
            }
            else
            {
                mPhysicalDevicesDisplay.RefreshDeviceDisplay(Device, null);
            }
        }

        #region UI handlers
        /// <summary>
        /// Both grids share this handler; it re-fits the columns of whichever grid is showing.
        /// </summary>
        private void listDevices_Resize(object sender, EventArgs e)
        {
            if (listPhysicalDevices.Visible)
            {
                mPhysicalDevicesDisplay.ResizeDeviceColumns();
            }
            else if (listDemoDevices.Visible)
            {
                mDemoDevicesDisplay.ResizeDeviceColumns();
            }
        }

        /// <summary>
        /// Click handling shared by both grids. In the physical grid, header clicks are ignored and
        /// placeholder rows (null Tag) are deselected. A rescan prompt collapses and re-expands its
        /// parent, which through NodeCollapsing and NodeExpanding clears the scanned flag and scans
        /// that controller again. On device rows, a click opens the combo editor, acts on the
        /// update icon or toggles the favourite icon. In the demo grid only combo cells react.
        /// </summary>
        private void listDevices_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            if (listPhysicalDevices.Visible) {
                if (e.RowIndex < 0)
                {
                    return;
                }

                if (e.ColumnIndex >= 0 && e.ColumnIndex < listPhysicalDevices.Columns.Count && e.RowIndex < listPhysicalDevices.Rows.Count) { 
                    DataGridViewRow r = listPhysicalDevices.Rows[e.RowIndex];
                    // A blank 'device' has been selected
                    if (r.Tag == null)
                    {
                        r.Selected = false;
                        if (r.Cells["colType"].Value != null && r.Cells["colType"].Value.ToString().Contains("Click to Rescan"))
                        {
                            using (new DisplayWaitCursor(this)) {
                                ((TreeGridNode)r).Parent.Collapse();
                                ((TreeGridNode)r).Parent.Expand();
                            }
                        }
                    }
                    else
                    {
                        if (listPhysicalDevices.Rows[e.RowIndex].Cells[e.ColumnIndex] is DataGridViewComboBoxCell)
                        {
                            DataGridViewComboBoxCell cell = (DataGridViewComboBoxCell)listPhysicalDevices.Rows[e.RowIndex].Cells[e.ColumnIndex];
                            listPhysicalDevices.CurrentCell = cell;
                            // The grids use EditProgrammatically, so a click alone opens no
                            // editor; BeginEdit(true) opens the drop-down here.
                            listPhysicalDevices.BeginEdit(true);
                            return;
                        }

                        // if the selected cell is update open details and give the offer to update this device (if can)
                        if (listPhysicalDevices.Columns[e.ColumnIndex].Name == "colUpdate")
                        {
                            if (listPhysicalDevices.Rows[e.RowIndex].Tag == null)
                                return;

                            AttachedDevice updateDevice = (AttachedDevice)listPhysicalDevices.Rows[e.RowIndex].Tag;

                            // for device with errors display them outright
                            if (updateDevice.IdentificationErrors.Count > 0)
                            {
                                MessageBox.Show("- " + String.Join("\n- ", updateDevice.IdentificationErrors.ToArray()), "Error with Identification", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                            }
                            // for those with an update attempt to load it to available device
                            else if (updateDevice.HasUpdateAvailable)
                            {
                                ControllerAbstract.DownloadUpdateFile(updateDevice);
                            }
                            // for those with incomplete identification (Not in Application Mode)
                            else if (updateDevice.IdentityInfo.HasBeenIdentified && !updateDevice.HasCompleteInformation)
                            {
                                // Devices that are identified but lack complete information get a
                                // properties dialog instead, with the IP taken from the row when
                                // one is present.
                                string fpgaIp = null;
                                if (listPhysicalDevices.Rows[e.RowIndex].Cells["colIP"].Value != null)
                                {
                                    fpgaIp = listPhysicalDevices.Rows[e.RowIndex].Cells["colIP"].Value.ToString();
                                }
                                DeviceProperties prop = new DeviceProperties(updateDevice.IdentityInfo, fpgaIp, null);
                                prop.ShowDialog();
                            }
                        }

                        // if the cell clicked was the favourites icon
                        else if (listPhysicalDevices.Columns[e.ColumnIndex].Name == "colFavourite")
                        {
                            listPhysicalDevices.Rows[e.RowIndex].Selected = false;
                            // only want favourites for devices that actually have a serial number, not ArrayControllers or UNKNOWN devices
                            if (listPhysicalDevices.Rows[e.RowIndex].Tag == null)
                                return;

                            AttachedDevice modDevice = (AttachedDevice)listPhysicalDevices.Rows[e.RowIndex].Tag;

                            if (modDevice.IsControllerSubDevice || modDevice.IdentityInfo.PrimarySerialNumber == "NO_SERIAL")
                                return;

                            // The cell's current tooltip shows which state the favourite icon is
                            // in, so it decides between adding and removing. The display is then
                            // given the updated favourites list.
                            if (listPhysicalDevices.Rows[e.RowIndex].Cells[e.ColumnIndex].ToolTipText == mPhysicalDevicesDisplay.NonFavouriteTip)
                            {
                                SettingsScreen.AddFavouriteModule(modDevice);
                            }
                            else if (listPhysicalDevices.Rows[e.RowIndex].Cells[e.ColumnIndex].ToolTipText == mPhysicalDevicesDisplay.FavouriteTip)
                            {
                                SettingsScreen.RemoveFavouriteModule(modDevice);
                            }
                            mPhysicalDevicesDisplay.FavouriteDevices = SettingsScreen.FavouriteModules;
                        }
                    }
                }
            }
            else if (e.ColumnIndex >= 0 && e.ColumnIndex < listDemoDevices.Columns.Count && e.RowIndex >= 0 && e.RowIndex < listDemoDevices.Rows.Count)
            {
                if (listDemoDevices.Rows[e.RowIndex].Cells[e.ColumnIndex] is DataGridViewComboBoxCell)
                {
                    DataGridViewComboBoxCell cell = (DataGridViewComboBoxCell)listDemoDevices.Rows[e.RowIndex].Cells[e.ColumnIndex];
                    listDemoDevices.CurrentCell = cell;
                    listDemoDevices.BeginEdit(true);
                }
            }
        }

        /// <summary>
        /// Double-clicking a row connects to the selected rows, except when the click lands on a
        /// tree node's expand glyph or on a combo cell. Before the glyph test, the mouse position
        /// is made relative to the cell's screen origin: a mouse at (300, 250) and a cell origin at
        /// (280, 240) give (20, 10).
        /// </summary>
        private void listDevices_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            Point p = System.Windows.Forms.Control.MousePosition;
            if (e.RowIndex < 0)
            {
                return;
            }

            DataGridView dataGridView = (DataGridView)sender;
            if (dataGridView.Rows[e.RowIndex].Cells[e.ColumnIndex] is TreeGridCell && ((TreeGridNode)dataGridView.Rows[e.RowIndex]).HasChildren)
            {
                TreeGridCell cell = (TreeGridCell)dataGridView.Rows[e.RowIndex].Cells[e.ColumnIndex];
                Rectangle cellRect = dataGridView.GetCellDisplayRectangle(e.ColumnIndex, e.RowIndex, true);
                Point cellLocation = cellRect.Location;
                cellLocation = dataGridView.PointToScreen(cellLocation);
                p = new Point(p.X - cellLocation.X, p.Y - cellLocation.Y);
                if (((TreeGridCell)dataGridView.Rows[e.RowIndex].Cells[e.ColumnIndex]).LocationWithinGlyphBounds(p))
                {
                    return;
                }
            }

            if (dataGridView.Rows[e.RowIndex].Cells[e.ColumnIndex] is DataGridViewComboBoxCell)
            {
                return;
            }

            bConnect_Click(null, null);
        }

        /// <summary>
        /// Enter in either grid connects to the selected rows, the same as a double-click.
        /// </summary>
        private void listDevices_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == '\r')
            {
                bConnect_Click(null, null);
            }
        }

        /// <summary>
        /// Keeps a column the user has dragged at or above its minimum width. The demo painter
        /// raises the version column's minimum to fit its items.
        /// </summary>
        private void listDevices_ColumnWidthChanged(object sender, DataGridViewColumnEventArgs e)
        {
            DataGridViewColumn c = e.Column;

            if (e.Column.Width < e.Column.MinimumWidth)
            {
                e.Column.Width = e.Column.MinimumWidth;
            }
        }

        /// <summary>
        /// Rewrites the saved width dictionary so that its key order matches the new display order,
        /// which SetupPhysicalDeviceColumns later applies. The moved column's key is taken out, the
        /// keys before its new DisplayIndex are copied, the moved key is inserted, and the rest
        /// follow. Example: keys [A, B, C, D] with D moved to index 1 become [A, B, C], then A, D,
        /// B, C, giving [A, D, B, C]. It returns during setup because SetupPhysicalDeviceColumns
        /// sets display indices itself and fires this event.
        /// </summary>
        private void listDevices_ColumnDisplayIndexChanged(object sender, DataGridViewColumnEventArgs e)
        {
            if (mIsSetup)
            { 
                return;
            }
            
            int pos = 0;
            DataGridViewColumn c = e.Column;
            Dictionary<string, int> newOrder;
            int width;

            if (!IsInDemoMode) { 
                width = SettingsScreen.PhysicalColumnWidths[c.Name];
                SettingsScreen.PhysicalColumnWidths.Remove(c.Name);
                newOrder = new Dictionary<string, int>();
                for (; pos < c.DisplayIndex; pos++)
                {
                    string beforeColumn = SettingsScreen.PhysicalColumnWidths.Keys.ElementAt(pos);
                    newOrder.Add(beforeColumn, SettingsScreen.PhysicalColumnWidths[beforeColumn]);
                }
                newOrder.Add(c.Name, width);
                for (; pos < SettingsScreen.PhysicalColumnWidths.Count; pos++)
                {
                    string afterColumn = SettingsScreen.PhysicalColumnWidths.Keys.ElementAt(pos);
                    newOrder.Add(afterColumn, SettingsScreen.PhysicalColumnWidths[afterColumn]);
                }
                SettingsScreen.PhysicalColumnWidths = newOrder;

                mPhysicalDevicesDisplay.SyncColumnPositions();
            }
            else
            {
                width = SettingsScreen.DemoColumnWidths[c.Name];
                SettingsScreen.DemoColumnWidths.Remove(c.Name);
                newOrder = new Dictionary<string, int>();
                for (; pos < c.DisplayIndex; pos++)
                {
                    string beforeColumn = SettingsScreen.DemoColumnWidths.Keys.ElementAt(pos);
                    newOrder.Add(beforeColumn, SettingsScreen.DemoColumnWidths[beforeColumn]);
                }
                newOrder.Add(c.Name, width);
                for (; pos < SettingsScreen.DemoColumnWidths.Count; pos++)
                {
                    string afterColumn = SettingsScreen.DemoColumnWidths.Keys.ElementAt(pos);
                    newOrder.Add(afterColumn, SettingsScreen.DemoColumnWidths[afterColumn]);
                }
                SettingsScreen.DemoColumnWidths = newOrder;

                mDemoDevicesDisplay.SyncColumnPositions();
            }
        }

        /// <summary>
        /// Records the row under the press using each row's displayed rectangle. The comparisons
        /// are strict, so a press exactly on a row boundary counts as no row.
        /// </summary>
        private void listDevices_MouseDown(object sender, MouseEventArgs e)
        {
            // check all rows which are displayed on the clients control
            foreach (DataGridViewRow row in listPhysicalDevices.Rows)
            {
                Rectangle r = listPhysicalDevices.GetRowDisplayRectangle(row.Index, true);

                // if the mouse is over this rectangle then that tells us which row has been pressed
                if (e.Y > r.Y && e.Y < (r.Y + r.Height))
                {
                    mMouseDownRow = row.Index;
                    return;
                }
            }

            // Click wasnt over any row, not expanding or minimising mode
            mMouseDownRow = -1;
        }

        /// <summary>
        /// Clears the selection when the button is released over a different row, or outside any
        /// row, so dragging across rows leaves nothing selected.
        /// </summary>
        private void listDevices_MouseUp(object sender, MouseEventArgs e)
        {
            // since the mouse wasnt over a row when clicked, do nothing
            if (mMouseDownRow < 0)
            {
                return;
            }

            int mouseUpRow = -1;
            // check all rows which are displayed on the clients control
            foreach (DataGridViewRow row in listPhysicalDevices.Rows)
            {
                Rectangle r = listPhysicalDevices.GetRowDisplayRectangle(row.Index, true);

                // if the mouse is over this rectangle then that tells us which row has been pressed
                if (e.Y > r.Y && e.Y < (r.Y + r.Height))
                {
                    mouseUpRow = row.Index;
                }
            }

            if (mouseUpRow != mMouseDownRow)
            {
                listPhysicalDevices.ClearSelection();
            }
        }

        /// <summary>
        /// Handles right-clicks. The selection is cleared first. A header right-click opens the
        /// column chooser, except in advanced mode where ToggleAdvancedView fixes the columns. A
        /// right-click on a valid device row selects just that row and opens the device menu.
        /// </summary>
        private void listPhysicalDevices_CellMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                listPhysicalDevices.ClearSelection();
                if (e.RowIndex < 0)
                {
                    if (!mAdvancedMode)
                    {
                        // It was a header/column that was right clicked
                        LoadColumnStates();
                        cmsPhysicalDeviceColumnHeader.Show(Cursor.Position);
                    }
                }
                else
                {
                    if (mPhysicalDevicesDisplay.RowForValidDevice(e.RowIndex))
                    {
                        listPhysicalDevices.Rows[e.RowIndex].Selected = true;
                        cmsPhysicalDeviceList.Show(Cursor.Position);
                    }
                }
            }
        }

        /// <summary>
        /// Handles clicks on the grid. If the IP box is empty and the cursor is outside the box's
        /// rectangle, which is estimated from the form location, the title-bar height and the box's
        /// location, the watermark is restored. If rows are selected and the cursor is below the
        /// bottom of every displayed row, the selection is cleared and Connect is disabled. A click
        /// level with any row returns early.
        /// </summary>
        private void listPhysicalDevices_Click(object sender, EventArgs e)
        {
            Point p = Cursor.Position;
            int top = p.Y;
            p = Cursor.Position;
            int right = p.X;
            Rectangle clientRectangle = RectangleToScreen(ClientRectangle);
            int titleString = clientRectangle.Top - Top;
            if (tbIpAddress.Text == null || tbIpAddress.Text.Trim() == "")
            {
                p = Location;
                int screenTop = p.Y + titleString;
                p = tbIpAddress.Location;
                int tbOffsetTop = screenTop + p.Y;
                p = Location;
                int screenLeft = p.X;
                p = tbIpAddress.Location;
                int tbScreenLeft = screenLeft + p.X;
                if (right <= tbScreenLeft || right >= tbScreenLeft + tbIpAddress.Width || top <= tbOffsetTop || top >= tbOffsetTop + tbIpAddress.Height)
                {
                    tbIpAddress.Text = WATERMARK;
                }
            }
            if (listPhysicalDevices.SelectedCells.Count > 0)
            {
                p = Location;
                int screenTop = p.Y + titleString;
                p = listPhysicalDevices.Location;
                int dgvTop = screenTop + p.Y;
                foreach (DataGridViewRow row in listPhysicalDevices.Rows)
                {
                    Rectangle r = listPhysicalDevices.GetRowDisplayRectangle(row.Index, true);
                    if (top < dgvTop + r.Y + r.Height)
                    {
                        return;
                    }
                }
                listPhysicalDevices.ClearSelection();
                bConnect_Disable();
            }
        }

        /// <summary>
        /// Starts an update scan for the selected rows that hold a device with at least one
        /// connection type and are not enclosures. With nothing selected, it asks the user to
        /// select modules and returns before the counter is raised.
        /// </summary>
        private void listPhysicalDeviceRow_ScanForUpdates_Click(object sender, EventArgs e)
        {
            using (new DisplayAppStartingCursor(this))
            {
                // The scanner reports back through DeviceUpdateResults or DeviceUpdateScanFailed,
                // which dispose it.
                SearchForModuleUpdates Scanner = new SearchForModuleUpdates(this, true);

                DataGridViewSelectedRowCollection selectedRows = listPhysicalDevices.SelectedRows;
                if (listPhysicalDevices.SelectedRows.Count == 0)
                {
                    MessageBox.Show("This action searches for updates on all Renmeza Modules the user has selected\nPlease select module(s) and try again", "", MessageBoxButtons.OK);
                    return;
                }
                mUpdateScansInProgress++;
                System.Collections.Generic.List<AttachedDevice> devs = new System.Collections.Generic.List<AttachedDevice>();
                foreach (DataGridViewRow row in listPhysicalDevices.SelectedRows)
                {
                    AttachedDevice dev = (AttachedDevice)row.Tag;
                    if (dev != null && dev.AvailableConnectionTypes.Count > 0 && !dev.IsEnclosure)
                    {
                        devs.Add(dev);
                    }
                }
                Scanner.SearchForUpdate(devs);
            }
        }

        /// <summary>
        /// Passes the devices of all selected rows to the parent's LAN PIC search and shows any
        /// returned string as a warning. A null result shows nothing.
        /// </summary>
        private void listPhysicalDeviceRow_ShowLanPic_Click(object sender, EventArgs e)
        {
            string result = null;
            using (new DisplayAppStartingCursor(this))
            {
                List<AttachedDevice> deviceSelection = new System.Collections.Generic.List<AttachedDevice>();
                foreach (DataGridViewRow row in listPhysicalDevices.SelectedRows)
                {
                    deviceSelection.Add((AttachedDevice)row.Tag);
                }
                result = mParentClass.SearchForLanPic(deviceSelection);
            }
            if (result != null)
            {
                MessageBox.Show(result, "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Same pattern for switching the selected devices to boot mode through the parent.
        /// </summary>
        private void listPhysicalDeviceRow_BootloadSwitch_Click(object sender, EventArgs e)
        {
            string result = null;
            using (new DisplayAppStartingCursor(this))
            {
                List<AttachedDevice> deviceSelection = new System.Collections.Generic.List<AttachedDevice>();
                foreach (DataGridViewRow row in listPhysicalDevices.SelectedRows)
                {
                    deviceSelection.Add((AttachedDevice)row.Tag);
                }
                result = mParentClass.SwitchToBootMode(deviceSelection);
            }
            if (result != null)
            {
                MessageBox.Show(result, "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Opens alias settings for the module in the row last pressed, not the selected row. A row
        /// with no device, or no recorded press, gives a null serial, which is still passed on.
        /// </summary>
        private void listPhysicalDeviceRow_ShowAliasSettings_Click(object sender, EventArgs e)
        {
            string moduleSerial = null;
            if (mMouseDownRow != -1)
            {
                try
                {
                    moduleSerial = ((AttachedDevice)listPhysicalDevices.Rows[mMouseDownRow].Tag).IdentityInfo.PrimarySerialNumber;
                }
                catch { moduleSerial = null; }
            }
            mParentClass.ShowAliasSettings(moduleSerial);
        }

        /// <summary>
        /// Shows a properties dialog for each selected row in turn. A device not yet identified but
        /// with connection types first gets a connection of the type chosen in its Connection cell,
        /// then an identification run. If either fails, a message is shown and the loop stops, so
        /// later rows are skipped. mDisplayMessage is set while the connection opens so the status
        /// timer can show it, and it is cleared on both outcomes.
        /// </summary>
        private void listPhysicalDevices_Properties_Click(object sender, EventArgs e)
        {
            if (listPhysicalDevices.SelectedRows.Count == 0)
            {
                MessageBox.Show("This action gives detialed information on all Renmeza Modules the user has selected\n\nPlease select module(s) and try again", "", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            foreach (DataGridViewRow row in listPhysicalDevices.SelectedRows)
            {
                AttachedDevice selectedDevice = (AttachedDevice)row.Tag;
                if (selectedDevice == null)
                {
                    // THIS SHOULD NEVER OCCUR
                    MessageBox.Show("This action gives detialed information on all Renmeza Modules the user has selected\n\n(One of) the row(s) selected does not belong to an actual Module", "", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }

                using (new DisplayWaitCursor(this))
                {
                    if (!(selectedDevice.IdentityInfo.HasBeenIdentified) && selectedDevice.AvailableConnectionTypes.Count > 0)
                    {
                        string ConnectionTypeString = row.Cells["colConnection"].Value.ToString();
                        mDisplayMessage = "Opening a " + ConnectionTypeString + " Connection to " + selectedDevice.IdentityInfo.PrimarySerialNumber;
                        // The Connection cell's text is converted to a CommsType before switching
                        // the device's connection.
                        if (!selectedDevice.ChangeConnectionType(EnumHandler.GetEnumFormDescription<EnumeratedDeviceTarget.CommsType>(ConnectionTypeString)))
                        {
                            if (selectedDevice.IdentityInfo != null && selectedDevice.IdentityInfo.PrimarySerialNumber != null)
                            {
                                MessageBox.Show("Failed to open a " + ConnectionTypeString + " connection to " + selectedDevice.IdentityInfo.PrimarySerialNumber, "Failed to display Module Properties", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            }
                            else
                            {
                                MessageBox.Show("Failed to open a " + ConnectionTypeString + " connection to the selected Module", "Failed to display Module Properties", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            }
                            mDisplayMessage = null;
                            return;
                        }
                        mDisplayMessage = null;
                        if (!mDevLocator.IdentifyDevice(selectedDevice))
                        {
                            if (selectedDevice.IdentityInfo != null && selectedDevice.IdentityInfo.PrimarySerialNumber != null)
                            {
                                MessageBox.Show("Failed to run *IDN? on " + selectedDevice.IdentityInfo.PrimarySerialNumber + "\n\nPlease check module connection then try again", "Failed to display Module Properties", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            }
                            else
                            {
                                MessageBox.Show("Failed to run *IDN? on the selected Module\n\nPlease check module connection then try again", "Failed to display Module Properties", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            }
                            return;
                        }
                    
                    }
                }

                string fpgaIp = null;
                if (row.Cells["colIP"].Value != null)
                {
                    fpgaIp = row.Cells["colIP"].Value.ToString();
                }
                DeviceProperties prop = new DeviceProperties(selectedDevice.IdentityInfo, fpgaIp, null);
                prop.ShowDialog();
            }
        }

        /// <summary>
        /// Runs before a node opens. For a controller not yet scanned, it reuses the open
        /// connection if it already has the type shown in the row's Connection cell, otherwise it
        /// opens that type. It then scans for sub-devices behind a wait cursor. A failed connection
        /// marks the controller as scanned and cancels the expand, so later expands skip the
        /// attempt until a collapse clears the flag. A scan that returns an error message also
        /// cancels the expand.
        /// </summary>
        private void listPhysicalDevices_NodeExpanding(object sender, ExpandingEventArgs e)
        {
            try { 
                mPhysicalDevicesDisplay.NodeClickedToExpand(e.Node);

                AttachedDevice controller = (AttachedDevice)e.Node.Tag;
                // A controller already scanned keeps its sub-devices; NodeCollapsing clears the
                // flag so that the next expand rescans.
                if (controller.IsController && !controller.HasBeenScannedForSubDevices)
                {
                    string portTypeString = e.Node.Cells["colConnection"].Value.ToString();

                    mDisplayMessage = "Opening a " + portTypeString + " Connection to " + controller.IdentityInfo.PrimarySerialNumber;
                    EnumeratedDeviceTarget.CommsType chosenForm = EnumHandler.GetEnumFormDescription<EnumeratedDeviceTarget.CommsType>(portTypeString);
                    if (controller.DeviceTarget == null || controller.DeviceTarget.DeviceComms != chosenForm)
                    {
                        if (!controller.OpenConnectionType(chosenForm))
                        {
                            if (controller.IdentityInfo != null && controller.IdentityInfo.PrimarySerialNumber != null)
                            {
                                MessageBox.Show("Failed to open a " + portTypeString + " connection to " + controller.IdentityInfo.PrimarySerialNumber, "Failed to scan for Sub-Devices", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            }
                            else
                            {
                                MessageBox.Show("Failed to open a " + portTypeString + " connection to the selected Module", "Failed to scan for Sub-Devices", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            }
                            controller.HasBeenScannedForSubDevices = true;
                            mDisplayMessage = null;
                            e.Cancel = true; 
                            return;
                        }
                    }

                    mDisplayMessage = null;

                    string result = null;
                    using (new DisplayWaitCursor(this))
                    {
                        mDevLocator.SearchForControllerSubDevices((AttachedDevice)e.Node.Tag, true, out result);
                    }
                    if (result != null)
                    {
                        MessageBox.Show(result, "Failed to scan for Sub-Devices", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        e.Cancel = true;
                    }
                }
            }
            catch (Exception sx)
            {
                Trace.TraceInformation("ModuleSelector.listPhysicalDevices_NodeExpanding, Exception:" + sx.Message);
            }
        }

        /// <summary>
        /// Column visibility is recomputed after the tree changes shape, both here and on collapse.
        /// </summary>
        private void listPhysicalDevices_NodeExpanded(object sender, ExpandedEventArgs e)
        {
            mPhysicalDevicesDisplay.SetColumnVisibility();
        }

        private void listPhysicalDevices_NodeCollapsing(object sender, CollapsingEventArgs e)
        {
            mPhysicalDevicesDisplay.NodeClickedToContract(e.Node);
            ((AttachedDevice)e.Node.Tag).HasBeenScannedForSubDevices = false;
        }

        private void listPhysicalDevices_NodeCollapsed(object sender, CollapsedEventArgs e)
        {
            mPhysicalDevicesDisplay.SetColumnVisibility();
        }

        /// <summary>
        /// Records a user's connection choice from a Connection combo. It ignores setup, the
        /// display's own edits, pending redraws and out-of-range indices.
        /// CurrentCellDirtyStateChanged commits combo edits immediately, so this runs as soon as a
        /// new entry is picked. Rows whose device serial is UNKNOWN are skipped.
        /// </summary>
        private void listPhysicalDevices_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            try {
                if (mIsSetup || mPhysicalDevicesDisplay.IgnorListEvents || mDeviceChangesWereMade || e.RowIndex < 0 || e.ColumnIndex < 0 || e.RowIndex > listPhysicalDevices.RowCount - 1 || e.ColumnIndex > listPhysicalDevices.ColumnCount - 1)
                {
                    return;
                }
                if (listPhysicalDevices.Rows[e.RowIndex].Cells[e.ColumnIndex] is DataGridViewComboBoxCell)
                {
                    string mod = ((AttachedDevice)listPhysicalDevices.Rows[e.RowIndex].Tag).IdentityInfo.PrimarySerialNumber;
                    if (mod != "UNKNOWN")
                    {
                        mPhysicalDevicesDisplay.ManualCommsSelected(mod, listPhysicalDevices.Rows[e.RowIndex].Cells[e.ColumnIndex].Value.ToString());
                    }
                }
            }
            catch (Exception sx)
            {
                Trace.TraceInformation("ModuleSelector.listPhysicalDevices_CellValueChanged, Exception:" + sx.Message);
            }
        }

        private void cbConnectionFront_SelectedIndexChanged(object sender, EventArgs e)
        {
        }

        private void cbConnectionFront_DropDownClosed(object sender, EventArgs e)
        {
        }

        #endregion UI Handlers

        #region ethernet search functions
        /// <summary>
        /// Ignores the click when the box is empty, holds only whitespace, or still shows the
        /// watermark.
        /// </summary>
        private void bSearch_Clicked(object sender, EventArgs e)
        {
            if (tbIpAddress.Text == null || tbIpAddress.Text.Trim() == "" || tbIpAddress.Text == WATERMARK)
            {
                return;
            }
            searchForEthernetDevice(tbIpAddress.Text);
        }

        public void searchForEthernetDevice(String deviceID)
        {
            try {
                if (!sRestEnabled && !sTcpEnabled && !sTelnetEnabled) {
                    MessageBox.Show("There are no Ethernet Connection types enabled in Settings.\n\nTo Enable a form of Ethernet connection go to\n    Help->Settings->Enable/Disable Connection Options", "Device not Found", MessageBoxButtons.OK);
                    return;
                }

                using (new DisplayWaitCursor(this)) {
                    string[] addresses = deviceID.Trim().Split(',');
                    string prefix = addresses[0].Substring(0, addresses[0].LastIndexOf('.') + 1);
                    for (int i = 1; i < addresses.Length; i++)
                    {
                        if (!addresses[i].Contains('.'))
                        {
                            addresses[i] = prefix + addresses[i].Trim();
                        }
                    }

                    using (new DisplayWaitCursor(this))
                    {
                        // Re-enables the device-list timer, which StopScanning or hiding the form
                        // may have turned off.
                        timerCheckDeviceList.Enabled = true;
                        try
                        {
                            mSearchingFor.AddRange(addresses);
                            mDevLocator.SearchForDeviceAtIpAddress(addresses);
                        }
                        catch
                        {
                            MessageBox.Show("Could not initialise search for Modules", "Failed to start search", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                        }
                    }
                }
            }
            catch (Exception sx)
            {
                Trace.TraceInformation("ModuleSelectorScreen.searchForEthernetDevice, Exception:" + sx.Message);
            }
        }

        /// <summary>
        /// Refresh restarts the scan only when the locator reports it as stopped; clicks while a
        /// scan runs do nothing.
        /// </summary>
        private void bRefresh_Click(object sender, EventArgs e)
        {
            if (mDevLocator.GetStatusOfScan() == ScanStautus.Stopped)
                LoadPhysicalDeviceList();
        }

        #endregion ethernet search functions

        /// <summary>
        /// Hands each selected row to the parent controller. In the physical grid, several rows are
        /// refused when OpenMultipleModules is off. Each row's Connection cell gives the chosen
        /// connection type, and rows without a device or without connection types are skipped. In
        /// the demo grid, each row's device and the version chosen in its version combo are passed.
        /// Any exception is traced and ends the loop.
        /// </summary>
        private void bConnect_Click(object sender, EventArgs e)
        {
            try { 
                using (new DisplayWaitCursor(this)) {
                    if (listPhysicalDevices.Visible)
                    {
                        if (listPhysicalDevices.SelectedRows.Count > 1 && !mOpenMultipleModules)
                        {
                            MessageBox.Show("Only one Module can be opened at a time\nTo open multiple modules at once, open multiple instances of this application", "Cannot open more than one module at a time", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            return;
                        }
                        // else go ahead and try and open connections to the device(s)
                        foreach (DataGridViewRow row in listPhysicalDevices.SelectedRows)
                        {
                            // The Connection cell's text is converted to a CommsType before the
                            // row's Tag is checked.
                            EnumeratedDeviceTarget.CommsType chosenForm = EnumHandler.GetEnumFormDescription<EnumeratedDeviceTarget.CommsType>((string)row.Cells["colConnection"].Value);
                            if (row.Tag == null)
                            {
                                continue;
                            }
                            AttachedDevice device = (AttachedDevice)row.Tag;
                            if (device == null || device.AvailableConnectionTypes.Count < 1)
                            {
                                continue;
                            }

                            mParentClass.PhysicalDeviceSelected(device, chosenForm);
                        }
                    }
                    else
                    {
                        // we are using the demo device list
                        foreach (DataGridViewRow row in listDemoDevices.SelectedRows)
                        {
                            AttachedDemoDevice device = (AttachedDemoDevice)row.Tag;
                            mParentClass.DemoDeviceSelected(device, (string)row.Cells["colDemoVersionNumber"].Value);
                        }
                    }
                }
            }
            catch (Exception sx)
            {
                Trace.TraceInformation("Error beginning module comnection: " + sx.Message);
            }
        }

        /// <summary>
        /// F5 reloads whichever list is showing. KeyPreview on the form lets this handler see keys
        /// even when a grid has focus.
        /// </summary>
        private void this_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.F5)
            {
                if (listPhysicalDevices.Visible) {
                    LoadPhysicalDeviceList();
                }
                else if (listDemoDevices.Visible) {
                    LoadDemoDeviceList();
                }
            }
        }

        /// <summary>
        /// Enter in the IP box takes the same path as clicking the search button.
        /// </summary>
        private void tbIpAddress_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                bSearch.PerformClick();
            }
        }

        /// <summary>
        /// Clears the watermark on click so the user types into an empty box.
        /// </summary>
        private void tbIpAddress_Click(object sender, EventArgs e)
        {
            if (tbIpAddress.Text == WATERMARK)
            {
                tbIpAddress.Text = "";
            }
        }

        #region Device Event Response handlers

        /// <summary>
        /// Toggles a column from the header menu. The item's Name is the column name, so one value
        /// updates both the grid column and the saved visibility, and then the columns are
        /// re-fitted.
        /// </summary>
        private void tsmiColumn_Clicked(object sender, EventArgs e)
        {
            ToolStripMenuItem column = (ToolStripMenuItem)sender;
            column.Checked = !column.Checked;
            listPhysicalDevices.Columns[column.Name].Visible = column.Checked;
            SettingsScreen.PhysicalColumnVisibility[column.Name] = column.Checked;
            mPhysicalDevicesDisplay.ResizeDeviceColumns();
        }

        // function for acting upon device arrivals
        private void UsbDeviceInsertedEvent(object sender, EventArrivedEventArgs e)
        {
            // EventArrived is raised on a WMI thread, not the UI thread. Only device IDs
            // containing VID_16D0, compared in upper case, notify the parent; other USB hubs are
            // ignored.
            PropertyData devId = ((ManagementBaseObject)e.NewEvent["TargetInstance"]).Properties["DeviceID"];
            if (devId != null)
            {
                if (devId.Value.ToString().ToUpper().Contains("VID_16D0"))
                {
                    mParentClass.UsbDeviceChange();
                }
            }
        }

        // function for acting upon device removals
        private void UsbDeviceRemovedEvent(object sender, EventArrivedEventArgs e)
        {
            // Same filter for removals, sending the same notification to the parent.
            PropertyData devId = ((ManagementBaseObject)e.NewEvent["TargetInstance"]).Properties["DeviceID"];
            if (devId != null)
            {
                if (devId.Value.ToString().ToUpper().Contains("VID_16D0"))
                {
                    mParentClass.UsbDeviceChange();
                }
            }
        }

        /// <summary>
        /// Creates the insertion and removal watchers on the first call and starts both on every
        /// call. The WQL queries ask WMI to check every 2 seconds for Win32_USBHub instances being
        /// created or deleted. Returns false and traces the error if setting up or starting a
        /// watcher fails.
        /// </summary>
        private bool StartUsbEventMonitor()
        {
            try
            {
                if (mUsbInsertWatcher == null)
                {
                    WqlEventQuery insertQuery = new WqlEventQuery("SELECT * FROM __InstanceCreationEvent WITHIN 2 WHERE TargetInstance ISA 'Win32_USBHub'");
                    mUsbInsertWatcher = new ManagementEventWatcher(insertQuery);
                    mUsbInsertWatcher.EventArrived += new EventArrivedEventHandler(UsbDeviceInsertedEvent);
                }
                mUsbInsertWatcher.Start();

                if (mUsbRemoveWatcher == null)
                {
                    WqlEventQuery removeQuery = new WqlEventQuery("SELECT * FROM __InstanceDeletionEvent WITHIN 2 WHERE TargetInstance ISA 'Win32_USBHub'");
                    mUsbRemoveWatcher = new ManagementEventWatcher(removeQuery);
                    mUsbRemoveWatcher.EventArrived += new EventArrivedEventHandler(UsbDeviceRemovedEvent);
                }
                mUsbRemoveWatcher.Start();

                return true;
            }
            catch (Exception sx)
            {
                Trace.TraceInformation("ModuleSelectorScreen.StartUsbEventMonitor: Exception:" + sx.Message);
                return false;
            }
        }

        /// <summary>
        /// Stops whichever watchers exist and keeps them for a later StartUsbEventMonitor.
        /// </summary>
        private void StopUsbEventMonitor()
        {
            try
            {
                if (mUsbInsertWatcher != null)
                {
                    mUsbInsertWatcher.Stop();
                }
                if (mUsbRemoveWatcher != null)
                {
                    mUsbRemoveWatcher.Stop();
                }
            }
            catch (Exception sx)
            {
                Trace.TraceInformation("ModuleSelectorScreen.StopUsbEventMonitor: Exception:" + sx.Message);
            }
        }

        #endregion Device Event Response handlers

        #region Form Event handlers

        /// <summary>
        /// Finishes setup once the form loads. It embeds the search button in the IP box, runs the
        /// startup software-update check, handles a command-line device, then starts USB
        /// monitoring. The button is sized from the box's client height: a height of 18 gives a
        /// button 14 high and 28 wide, placed 4 pixels from the right edge and 2 from the top.
        /// </summary>
        private void ModuleSelector_OnFormLoad(object sender, EventArgs e)
        {
            Trace.TraceInformation("ModuleSelector_OnFormLoad, Function Begin");
    
            mIsSetup = true;
            Size s = tbIpAddress.ClientSize;
            int buttonH = s.Height - 4;
            int buttonW = buttonH * 2;
            bSearch = new Button();
            bSearch.Size = new Size(buttonW, buttonH);
            Button button = bSearch;
            s = tbIpAddress.ClientSize;
            Point point = new Point(s.Width - bSearch.Width - 4, 2);
            button.Location = point;
            bSearch.Anchor = AnchorStyles.Right;
            bSearch.FlatStyle = FlatStyle.Flat;
            bSearch.FlatAppearance.BorderSize = 0;
            bSearch.FlatAppearance.BorderColor = Color.White;
            bSearch.Cursor = Cursors.Default;
            bSearch.BackgroundImage = Resources.Add;
            bSearch.BackgroundImageLayout = ImageLayout.Zoom;
            toolTip1.SetToolTip(bSearch, "Search for Ethernet Module");
            bSearch.Click += new EventHandler(bSearch_Clicked);
            tbIpAddress.Controls.Add(bSearch);
            Trace.TraceInformation("ModuleSelector_OnFormLoad, Send Message");
            // Sends message 0xD3 to the box with wParam 2 and the button width in the upper 16
            // bits of lParam; a 28-pixel button gives 28 << 16 = 1835008.
            SendMessage(tbIpAddress.Handle, 0xD3, (IntPtr)2, (IntPtr)(bSearch.Width << 16));

            msToolbar.ForeColor = Color.White;
            
            try 
            {
                // check for updates if that setting has been selected & enough time has passed
                if (sSoftwareUpdateCheckFrequency == UpdateCheckerFrequency.OnStartup || (sSoftwareUpdateCheckFrequency == UpdateCheckerFrequency.Daily && sSoftwareChecked.Date < DateTime.Today))
                {
                    mParentClass.SoftwareUpdateSearchRequest(false);
                }

                // A command-line device with a non-empty IP address is opened directly. On
                // success, this form is kept hidden through mForcedHide. On failure, the port and
                // address are reported, the command-line device is cleared and the parent is told
                // to stop.
                if (mParentClass.commandLineDevice != null && !mParentClass.commandLineDevice.iPAddress.Equals(""))
                {
                    mValidCmdLineDevice = mParentClass.commandLineStart(mParentClass.commandLineDevice);

                    if (mValidCmdLineDevice)
                    {
                        // hide the form we cant actually close it here as it will close the complete application
                        mForcedHide = mValidCmdLineDevice;
                    }
                    else
                    {
                        MessageBoxButtons buttons = MessageBoxButtons.OK;
                        System.Windows.Forms.MessageBox.Show("No device found on port " + mParentClass.commandLineDevice.portNo.ToString() + " of " + mParentClass.commandLineDevice.iPAddress, "Device Error", buttons, MessageBoxIcon.Stop);

                        mParentClass.ClearCmdLineDevice();
                        Trace.TraceInformation("ModuleSelector_OnFormLoad, UpdateCheck, ordering application exit");
                        mParentClass.Stop();
                    }
                }
            }
            catch (Exception ex) 
            {
                Trace.TraceInformation("ModuleSelector_OnFormLoad, UpdateCheck" + ex.Message);
            }

            // wait until after we close from the command line options
            StartUsbEventMonitor();

            mIsSetup = false;
            Trace.TraceInformation("ModuleSelector_OnFormLoad, Complete");
        }

        /// <summary>
        /// Stops the USB watchers and the scans, waiting for the scans to end. It then saves
        /// favourites, window state, normal-state size, column layouts and advanced mode before
        /// writing the settings. An exception skips the remaining saves and is only traced.
        /// </summary>
        public void ModuleSelector_FormClosed(object sender, FormClosedEventArgs e)
        {
            Trace.TraceInformation("ModuleSelector_FormClosed, Starting");
            try
            {
                StopUsbEventMonitor();

                // Stop all scans
                StopScanning(true);
                timerCheckDeviceList.Enabled = false;
                timerCheckScanStatus.Enabled = false;

                // Save favourites
                SettingsScreen.SaveFavouriteDeviceList();
                if (this.WindowState == FormWindowState.Maximized)
                {
                    global::Renmeza.Torridon.ModuleSelector.Properties.Settings.Default.FullScreen = true;
                }
                else
                {
                    global::Renmeza.Torridon.ModuleSelector.Properties.Settings.Default.FullScreen = false;
                }
                global::Renmeza.Torridon.ModuleSelector.Properties.Settings.Default.ScreenSize = mSmallSize;
                SettingsScreen.SavePhysicalColumnList();
                SettingsScreen.SaveDemoColumnList();

                // Save Settings
                global::Renmeza.Torridon.ModuleSelector.Properties.Settings.Default.AdvancedMode = mAdvancedMode;
                global::Renmeza.Torridon.ModuleSelector.Properties.Settings.Default.Save();
            }
            catch (Exception sx)
            {
                Trace.TraceInformation("ModuleSelector_FormClosed, Exception:" + sx.Message);
            }
        }

        private void ModuleSelector_Paint(object sender, PaintEventArgs e)
        {
        }

        /// <summary>
        /// Keeps mSmallSize current for the close handler.
        /// </summary>
        private void ModuleSelectorScreen_SizeChanged(object sender, EventArgs e)
        {
            try
            {
                if (WindowState == FormWindowState.Normal)
                { // Only store size when the form is not maximised
                    mSmallSize = this.Size;
                }
            }
            catch (Exception sx)
            {
                Trace.TraceInformation("ModuleSelectorScreen_SizeChanged, Exception:" + sx.Message);
            }
        }

        /// <summary>
        /// Ties polling to visibility: hiding stops both timers and the USB watchers, and showing
        /// restarts them. During setup nothing changes, and after a command-line start the form is
        /// hidden again. Setting Visible inside this handler raises VisibleChanged again, and both
        /// the nested call and this one then take the hidden branch.
        /// </summary>
        private void ModuleSelectorScreen_VisibleChanged(object sender, EventArgs e)
        {
            try
            {
                if (mIsSetup)
                {
                    Trace.TraceInformation("ModuleSelectorScreen_VisibleChanged, Visible during setup:" + this.Visible.ToString());
                    return;
                }

                // this flag ensures the module selector stays hidden after a command line start
                if (mForcedHide)
                {
                    Trace.TraceInformation("ModuleSelectorScreen_VisibleChanged, Visible during forced hide:" + this.Visible.ToString());
                    this.Visible = false;
                }

                // Stop scanning if the form isnt visible (avails resources)
                if (!this.Visible)
                {
                    timerCheckDeviceList.Enabled = false;
                    timerCheckScanStatus.Enabled = false;
                    StopUsbEventMonitor();
                }
                else
                {
                    timerCheckDeviceList.Enabled = true;
                    timerCheckScanStatus.Enabled = true;
                    StartUsbEventMonitor();
                }
                Trace.TraceInformation("ModuleSelectorScreen_VisibleChanged, Visible:" + this.Visible.ToString());
            }
            catch (Exception sx)
            {
                Trace.TraceInformation("ModuleSelectorScreen_VisibleChanged, Exception:" + sx.Message);
            }
        }

        #endregion Form Event handlers

        #region ComboBox functions
        /// <summary>
        /// Forces the combo editor into drop-down-list style with owner drawing. The grid reuses
        /// its editing control, so cb_DrawItem is removed before being added, keeping a single
        /// subscription across editing sessions.
        /// </summary>
        private void comboBoxCell_EditingControlShowing(object sender, DataGridViewEditingControlShowingEventArgs e)
        {
            if (listPhysicalDevices.Visible && listPhysicalDevices.CurrentCell is DataGridViewComboBoxCell || listDemoDevices.Visible && listDemoDevices.CurrentCell is DataGridViewComboBoxCell)
            {

                ComboBox cb = e.Control as ComboBox;
                if (cb != null)
                {
                    cb.DropDownStyle = ComboBoxStyle.DropDownList;
                    cb.DrawMode = DrawMode.OwnerDrawFixed;
                    cb.DrawItem -= cb_DrawItem;
                    cb.DrawItem += cb_DrawItem;
                }
            }
        }

        /// <summary>
        /// Draws Connection cells (physical grid) and version cells (demo grid) as a flat white box
        /// with a grey border and the value text. The white fill and the text stop 17 pixels short
        /// of the right edge. For other cells, the early returns skip the e.Handled line, so the
        /// grid paints them normally. In the demo grid, the column's minimum width grows to fit the
        /// widest item plus 30 pixels: a widest item of 52.3 gives 83. A style colour whose Name is
        /// "0", as an unset colour has, is drawn as black.
        /// </summary>
        private void comboBox_CellPainting(object sender, DataGridViewCellPaintingEventArgs e)
        {
            try
            {
                if (listPhysicalDevices.Visible)
                {
                    if (e.RowIndex < 0)
                        return;
                    if (listPhysicalDevices.Columns[e.ColumnIndex].Name != "colConnection")
                        return;
                    if (!(listPhysicalDevices.Rows[e.RowIndex].Cells[e.ColumnIndex] is DataGridViewComboBoxCell))
                        return;

                    DataGridViewComboBoxCell cboCell = listPhysicalDevices.Rows[e.RowIndex].Cells[e.ColumnIndex] as DataGridViewComboBoxCell;
                    cboCell.FlatStyle = FlatStyle.Flat;
                    Color fillColor = Color.White, borderColor = Color.Gray;

                    e.Paint(e.ClipBounds, DataGridViewPaintParts.ContentBackground);

                    using (Brush txtBrush = new SolidBrush(cboCell.Style.ForeColor.Name == "0" ? Color.Black : cboCell.Style.ForeColor))
                    using (Brush fillBrush = new SolidBrush(fillColor))
                    using (StringFormat sFormat = new StringFormat())
                    {
                        Rectangle txtRect = new Rectangle(e.CellBounds.X + 2, e.CellBounds.Y + 1, e.CellBounds.Width - 19, e.CellBounds.Height);
                        sFormat.LineAlignment = StringAlignment.Center;
                        e.Graphics.FillRectangle(fillBrush, txtRect);
                        e.Graphics.DrawString(cboCell.FormattedValue.ToString(), e.CellStyle.Font, txtBrush, txtRect, sFormat);
                        using (Pen p = new Pen(borderColor))
                        {
                            e.Graphics.DrawRectangle(p, new Rectangle(e.CellBounds.X, e.CellBounds.Y, e.CellBounds.Width - 1, e.CellBounds.Height - 1));
                        }
                    }
                }
                else // demo device list
                {

                    if (e.RowIndex < 0)
                        return;
                    if (listDemoDevices.Columns[e.ColumnIndex].Name != "colDemoVersionNumber")
                        return;
                    if (!(listDemoDevices.Rows[e.RowIndex].Cells[e.ColumnIndex] is DataGridViewComboBoxCell))
                        return;

                    DataGridViewComboBoxCell cboCell = listDemoDevices.Rows[e.RowIndex].Cells[e.ColumnIndex] as DataGridViewComboBoxCell;
                    cboCell.FlatStyle = FlatStyle.Flat;
                    float cboWidth = 0;
                    foreach (string item in cboCell.Items)
                    {
                        SizeF textSize = e.Graphics.MeasureString(item, cboCell.OwningColumn.DataGridView.Font);
                        float width = textSize.Width;
                        if (width > cboWidth)
                        {
                            cboWidth = width;
                        }
                    }
                    if (cboCell.OwningColumn.MinimumWidth < cboWidth + 30)
                    {
                        cboCell.OwningColumn.MinimumWidth = (int)Math.Ceiling(cboWidth + 30);
                    }

                    Color fillColor = Color.White, borderColor = Color.Gray;

                    e.Paint(e.ClipBounds, DataGridViewPaintParts.ContentBackground);

                    using (Brush txtBrush = new SolidBrush(cboCell.Style.ForeColor.Name == "0" ? Color.Black : cboCell.Style.ForeColor))
                    using (Brush fillBrush = new SolidBrush(fillColor))
                    using (StringFormat sFormat = new StringFormat())
                    {
                        Rectangle txtRect = new Rectangle(e.CellBounds.X + 2, e.CellBounds.Y + 1, e.CellBounds.Width - 19, e.CellBounds.Height);
                        sFormat.LineAlignment = StringAlignment.Center;
                        e.Graphics.FillRectangle(fillBrush, txtRect);
                        e.Graphics.DrawString(cboCell.FormattedValue.ToString(), e.CellStyle.Font, txtBrush, txtRect, sFormat);
                        using (Pen p = new Pen(borderColor))
                        {
                            e.Graphics.DrawRectangle(p, new Rectangle(e.CellBounds.X, e.CellBounds.Y, e.CellBounds.Width - 1, e.CellBounds.Height - 1));
                        }
                    }
                }
            }
            catch (Exception sx)
            {
                Trace.TraceInformation("ModuleSelectorScreen.comboBox_CellPainting, Exception:" + sx.Message);
            }

            e.Handled = true;
        }

        /// <summary>
        /// Draws each drop-down entry as black text on white. Index -1 draws nothing.
        /// </summary>
        private void cb_DrawItem(object sender, DrawItemEventArgs e)
        {
            if (e.Index >= 0)
            {
                string text = (sender as ComboBox).Items[e.Index].ToString();
                using (Brush tBrush = new SolidBrush(Color.Black))
                using (Brush bBrush = new SolidBrush(Color.White))
                {
                    e.Graphics.FillRectangle(bBrush, e.Bounds);
                    e.DrawFocusRectangle();
                    e.Graphics.DrawString(text, e.Font, tBrush, e.Bounds);
                }
            }
        }
        #endregion ComboBox functions

        #region GUI event handlers

        /// <summary>
        /// Keeps unusable rows unselected and keeps Connect in step with the selection. Because
        /// &amp;&amp; binds tighter than ||, the deselect test reads as (a device with no
        /// connection types) or (a placeholder whose type text is Locked Device). Connect is
        /// enabled only while the visible grid has a selected row.
        /// </summary>
        private void Lists_RowStateChanged(object sender, DataGridViewRowStateChangedEventArgs e)
        {
            try
            {
                if (mIsSetup)
                {
                    return;
                }

                // the unlocked device doesnt have an attached device
                if (listPhysicalDevices.Visible)
                {
                    // if selected it gets deselected (occurs from click functions)
                    if (e.Row.Tag != null && ((AttachedDevice)e.Row.Tag).AvailableConnectionTypes.Count < 1 || e.Row.Tag == null && e.Row.Cells["colType"].Value != null && e.Row.Cells["colType"].Value.ToString() == "Locked Device")
                    {
                        e.Row.Selected = false;
                    }
                }

                if ((listPhysicalDevices.Visible && listPhysicalDevices.SelectedRows.Count > 0) || (listDemoDevices.Visible && listDemoDevices.SelectedRows.Count > 0))
                {
                    bConnect_Enable();
                }
                else
                {
                    bConnect_Disable();
                }
            }
            catch (Exception sx)
            {
                Trace.TraceInformation("ModuleSelector.Lists_RowStateChanged, Exception:" + sx.Message);
            }
        }

        /// <summary>
        /// Commits a combo cell as soon as its value changes, so CellValueChanged fires immediately
        /// rather than when the cell loses focus.
        /// </summary>
        private void listPhysicalDevices_CurrentCellDirtyStateChanged(object sender, EventArgs e)
        {
            if (listPhysicalDevices.CurrentCell != null && listPhysicalDevices.CurrentCell is DataGridViewComboBoxCell)
            {
                if (listPhysicalDevices.IsCurrentCellDirty)
                {
                    listPhysicalDevices.CommitEdit(DataGridViewDataErrorContexts.Commit);
                }
            }
        }
        #endregion GUI event handlers

        /// <summary>
        /// When a scan has just completed or a change was flagged, redraws the physical grid from
        /// the attached, locked USB and locked serial devices, then clears the flag. Runs at the
        /// timer's default 100 ms interval and does nothing during setup or while hidden.
        /// </summary>
        private void timerCheckDeviceList_Tick(object sender, EventArgs e)
        {
            try {
                if (mIsSetup || !this.Visible)
                {
                    return;
                }

                if (mDeviceChangesWereMade || mDevLocator.ScanJustCompleted)
                {
                    mPhysicalDevicesDisplay.RefreshGrid(mDevLocator.AttachedDevices, mDevLocator.LockedUsbDevices, mDevLocator.LockedSerialDevices);
                    mDeviceChangesWereMade = false;
                }
            }
            catch (Exception sx)
            {
                Trace.TraceInformation("ModuleSelectorScreen_VisibleChanged, Exception:" + sx.Message);
            }
        }

        /// <summary>
        /// Runs every 500 ms. While the physical grid shows, it updates the status label in
        /// priority order: a set mDisplayMessage, then the locator's scan status, then the
        /// update-scan counter, otherwise hidden. A scan status of "COM3" shows as "Scanning:
        /// COM3"; an empty status stays empty but still takes precedence, since only null falls
        /// through. It then pumps messages and passes every Ethernet search result to
        /// SearchForEthernetDeviceComplete.
        /// </summary>
        private void timerCheckScanStatus_Tick(object sender, EventArgs e)
        {
            try {
                if (listPhysicalDevices.Visible) { 
                    // Update a message on the status bar as to the current scan location
                    if (mDisplayMessage != null)
                    {
                        labScanningState.Text = mDisplayMessage;
                        labScanningState.Visible = true;
                    }
                    else
                    {
                        string scanStatus = mDevLocator.ScanStatus;
                        if (scanStatus != "")
                        {
                            scanStatus = "Scanning: " + scanStatus;
                        }
                        if (scanStatus != null)
                        {
                            labScanningState.Text = scanStatus;
                            labScanningState.Visible = true;
                        }
                        else if (mUpdateScansInProgress > 0)
                        {
                            labScanningState.Text = "Searching for Module Updates...";
                            labScanningState.Visible = true;
                        }
                        else
                        {
                            labScanningState.Visible = false;
                        }
                    }
                }

                // Run a small but frequent wait to keep the form/app responsive whilst scanning
                Application.DoEvents();

                // Check for ethernet search results
                Dictionary<string, bool> results = mDevLocator.EthernetSearchResults;
                if (results != null)
                {
                    foreach (KeyValuePair<string, bool> p in results)
                    {
                        SearchForEthernetDeviceComplete(p.Key, p.Value);
                    }
                }
            }
            catch (Exception sx)
            {
                Trace.TraceInformation("ModuleSelectorScreen.timerCheckScanStatus_Tick: Exception:" + sx.Message);
            }
        }

        #region Accessors

        /// <summary>
        /// Null until LoadPhysicalDeviceList has built the order.
        /// </summary>
        public EnumeratedDeviceTarget.CommsType[] ConnectionsAllowed
        {
            get { return mUserConnectionPreferences; }
        }

        public DateTime SoftwareChecked
        {
            set { sSoftwareChecked = value; }
        }

        internal bool DeviceChangesWereMade
        {
            set { mDeviceChangesWereMade = value; }
        }

        /// <summary>
        /// Demo mode is whichever list ToggleList last made visible.
        /// </summary>
        public bool IsInDemoMode
        {
            get { return listDemoDevices.Visible; }
        }

        public bool DoNotReload
        {
            set { mDoNotReload = value; }
        }

        public bool AllowSubDevices
        {
            set { mAllowSubDevices = value; }
        }

        public bool AllowIncompleteDevices
        {
            set { mAllowIncompleteDevices = value; }
        }

        /// <summary>
        /// Applies the mode immediately through ToggleAdvancedView; the close handler saves it.
        /// </summary>
        public bool AdvancedMode
        {
            set
            {
                mAdvancedMode = value;
                ToggleAdvancedView();
            }
        }

        public bool CanOpenOtherApplications
        {
            set { mCanOpenOtherApplications = value; }
        }

        /// <summary>
        /// Forwarded straight to the locator; nothing is stored here.
        /// </summary>
        public bool LockInBoot
        {
            set { mDevLocator.LockLegacyBootDevices = value; }
        }

        /// <summary>
        /// Shows or hides the LAN PIC item in the device menu, which the designer hides by default.
        /// </summary>
        public bool AllowLanPicSearch
        {
            set
            {
                tsmiShowLanPic.Visible = value;
            }
        }


        /// <summary>
        /// Shows or hides the bootloader item in the device menu, which the designer hides by
        /// default.
        /// </summary>
        public bool AllowBootloadSwitch
        {
            set
            {
                tsmiBootloadSwitch.Visible = value;
            }
        }

        public bool OpenMultipleModules
        {
            set { mOpenMultipleModules = value; }
        }

        public string Title
        {
            set { this.Text = value; }
        }

        public Icon ScreenIcon
        {
            get { return this.Icon; }
            set { this.Icon = value; }
        }

        /// <summary>
        /// Replaces the status text shown by timerCheckScanStatus_Tick until it is set back to
        /// null.
        /// </summary>
        public string DisplayMessage
        {
            set { mDisplayMessage = value; }
        }
        #endregion Accessors

        #region Windows Form Designer generated code

        private System.ComponentModel.IContainer components = null;
        private Button bConnect;
        private Button bRefresh;
        private TextBox tbIpAddress;
        private NotifyIcon notifyApp;
        private ToolTip toolTip1;
        private Panel pRibbon;
        private Timer timerCheckDeviceList;
        private DataGridView listDemoDevices;
        private HelpProvider helpProvider;
        private MenuStrip msToolbar;
        private ContextMenuStrip cmsPhysicalDeviceList;
        private ToolStripMenuItem tsmiSearchForUpdates;
        private ToolStripMenuItem tsmiProperties;
        private ContextMenuStrip cmsPhysicalDeviceColumnHeader;
        private DataGridViewTextBoxColumn colDemoType;
        private DataGridViewTextBoxColumn colDemoPartNumber;
        private DataGridViewComboBoxColumn colDemoVersionNumber;
        private DataGridViewTextBoxColumn colDemoDeviceIndex;
        private TreeGridView listPhysicalDevices;
        private Timer timerCheckScanStatus;
        private TreeGridColumn col1;
        private DataGridViewTextBoxColumn col2;
        private ToolStripMenuItem tsmiShowLanPic;
        private ToolStripMenuItem tsmiAliasSettings;
        private DataGridViewImageColumn colFavourite;
        private DataGridViewImageColumn colUpdate;
        private TreeGridColumn colPrimarySerial;
        private DataGridViewTextBoxColumn colEnclosurePosition;
        private DataGridViewTextBoxColumn colType;
        private DataGridViewComboBoxColumn colConnection;
        private DataGridViewTextBoxColumn colIP;
        private DataGridViewTextBoxColumn colPort;
        private DataGridViewTextBoxColumn colAlias;
        private DataGridViewTextBoxColumn colNetBios;
        private DataGridViewTextBoxColumn colPartNumber;
        private DataGridViewTextBoxColumn colFirmware;
        private DataGridViewTextBoxColumn colFpga;
        private ToolStripMenuItem tsmiBootloadSwitch;
        private StatusStrip statusStrip1;
        private ToolStripStatusLabel labScanningState;

        /// <summary>
        /// Disposes the designer's component container, which holds the timers, tooltip, notify
        /// icon and context menus, then runs the base form cleanup.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout. Both grids sit at the same location, listDemoDevices is hidden by the
        /// constructor, and the two share most event handlers, full-row selection and programmatic
        /// editing. The physical grid's first four columns are frozen. timerCheckDeviceList starts
        /// enabled at the default interval, timerCheckScanStatus ticks every 500 ms once enabled,
        /// and KeyPreview routes keys to this_KeyDown.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            DataGridViewCellStyle demoDefaultCellStyle = new DataGridViewCellStyle();
            DataGridViewCellStyle demoRowsCellStyle = new DataGridViewCellStyle();
            DataGridViewCellStyle demoTypeCellStyle = new DataGridViewCellStyle();
            DataGridViewCellStyle demoPartNumberCellStyle = new DataGridViewCellStyle();
            DataGridViewCellStyle demoVersionCellStyle = new DataGridViewCellStyle();
            DataGridViewCellStyle physicalDefaultCellStyle = new DataGridViewCellStyle();
            DataGridViewCellStyle favouriteCellStyle = new DataGridViewCellStyle();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ModuleSelectorScreen));
            DataGridViewCellStyle updateCellStyle = new DataGridViewCellStyle();
            this.bConnect = new Button();
            this.tbIpAddress = new TextBox();
            this.notifyApp = new NotifyIcon(this.components);
            this.cmsPhysicalDeviceList = new ContextMenuStrip(this.components);
            this.tsmiSearchForUpdates = new ToolStripMenuItem();
            this.tsmiAliasSettings = new ToolStripMenuItem();
            this.tsmiProperties = new ToolStripMenuItem();
            this.tsmiShowLanPic = new ToolStripMenuItem();
            this.tsmiBootloadSwitch = new ToolStripMenuItem();
            this.toolTip1 = new ToolTip(this.components);
            this.bRefresh = new Button();
            this.pRibbon = new Panel();
            this.timerCheckDeviceList = new Timer(this.components);
            this.listDemoDevices = new DataGridView();
            this.colDemoType = new DataGridViewTextBoxColumn();
            this.colDemoPartNumber = new DataGridViewTextBoxColumn();
            this.colDemoVersionNumber = new DataGridViewComboBoxColumn();
            this.colDemoDeviceIndex = new DataGridViewTextBoxColumn();
            this.helpProvider = new HelpProvider();
            this.msToolbar = new MenuStrip();
            this.cmsPhysicalDeviceColumnHeader = new ContextMenuStrip(this.components);
            this.listPhysicalDevices = new TreeGridView();
            this.colFavourite = new DataGridViewImageColumn();
            this.colUpdate = new DataGridViewImageColumn();
            this.colPrimarySerial = new TreeGridColumn();
            this.colEnclosurePosition = new DataGridViewTextBoxColumn();
            this.colType = new DataGridViewTextBoxColumn();
            this.colConnection = new DataGridViewComboBoxColumn();
            this.colIP = new DataGridViewTextBoxColumn();
            this.colPort = new DataGridViewTextBoxColumn();
            this.colAlias = new DataGridViewTextBoxColumn();
            this.colNetBios = new DataGridViewTextBoxColumn();
            this.colPartNumber = new DataGridViewTextBoxColumn();
            this.colFirmware = new DataGridViewTextBoxColumn();
            this.colFpga = new DataGridViewTextBoxColumn();
            this.timerCheckScanStatus = new Timer(this.components);
            this.col1 = new TreeGridColumn();
            this.col2 = new DataGridViewTextBoxColumn();
            this.statusStrip1 = new StatusStrip();
            this.labScanningState = new ToolStripStatusLabel();
            this.cmsPhysicalDeviceList.SuspendLayout();
            this.pRibbon.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.listDemoDevices)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.listPhysicalDevices)).BeginInit();
            this.statusStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // bConnect
            // 
            this.bConnect.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
            this.bConnect.BackColor = Color.WhiteSmoke;
            this.bConnect.FlatAppearance.BorderColor = Color.Gainsboro;
            this.bConnect.FlatStyle = FlatStyle.Flat;
            this.bConnect.ForeColor = SystemColors.ControlDarkDark;
            this.bConnect.Location = new Point(515, 4);
            this.bConnect.Margin = new Padding(3, 5, 3, 5);
            this.bConnect.Name = "bConnect";
            this.bConnect.Size = new Size(88, 22);
            this.bConnect.TabIndex = 15;
            this.bConnect.Text = "Connect";
            this.bConnect.TextAlign = ContentAlignment.TopCenter;
            this.toolTip1.SetToolTip(this.bConnect, "Connect to all selected Modules");
            this.bConnect.UseVisualStyleBackColor = false;
            this.bConnect.Click += new EventHandler(this.bConnect_Click);
            // 
            // tbIpAddress
            // 
            this.tbIpAddress.Anchor = ((AnchorStyles)(((AnchorStyles.Bottom | AnchorStyles.Left) | AnchorStyles.Right)));
            this.tbIpAddress.BorderStyle = BorderStyle.FixedSingle;
            this.tbIpAddress.ForeColor = SystemColors.ControlDarkDark;
            this.tbIpAddress.Location = new Point(48, 5);
            this.tbIpAddress.Margin = new Padding(10, 6, 3, 6);
            this.tbIpAddress.Name = "tbIpAddress";
            this.tbIpAddress.Size = new Size(267, 20);
            this.tbIpAddress.TabIndex = 11;
            this.tbIpAddress.Text = " Enter IP Address or NetBios Name";
            this.toolTip1.SetToolTip(this.tbIpAddress, "Search for a specific IP address or NetBIOS name");
            this.tbIpAddress.Click += new EventHandler(this.tbIpAddress_Click);
            this.tbIpAddress.KeyDown += new KeyEventHandler(this.tbIpAddress_KeyDown);
            // 
            // notifyApp
            // 
            this.notifyApp.Text = "TestMonkey";
            // 
            // cmsPhysicalDeviceList
            // 
            this.cmsPhysicalDeviceList.BackColor = Color.FromArgb(243, 238, 232);
            this.cmsPhysicalDeviceList.Items.AddRange(new ToolStripItem[] {
                this.tsmiSearchForUpdates,
                this.tsmiAliasSettings,
                this.tsmiProperties,
                this.tsmiShowLanPic,
                this.tsmiBootloadSwitch});
            this.cmsPhysicalDeviceList.Name = "cmsPhysicalDeviceList";
            this.cmsPhysicalDeviceList.ShowImageMargin = false;
            this.cmsPhysicalDeviceList.Size = new Size(230, 114);
            this.cmsPhysicalDeviceList.Text = "Find Device Updates";
            // 
            // tsmiSearchForUpdates
            // 
            this.tsmiSearchForUpdates.Name = "tsmiSearchForUpdates";
            this.tsmiSearchForUpdates.Size = new Size(229, 22);
            this.tsmiSearchForUpdates.Text = "Check for Updates on this Module";
            this.tsmiSearchForUpdates.Click += new EventHandler(this.listPhysicalDeviceRow_ScanForUpdates_Click);
            // 
            // tsmiAliasSettings
            // 
            this.tsmiAliasSettings.Name = "tsmiAliasSettings";
            this.tsmiAliasSettings.Size = new Size(229, 22);
            this.tsmiAliasSettings.Text = "Open Alias Settings";
            this.tsmiAliasSettings.Click += new EventHandler(this.listPhysicalDeviceRow_ShowAliasSettings_Click);
            // 
            // tsmiProperties
            // 
            this.tsmiProperties.Name = "tsmiProperties";
            this.tsmiProperties.Size = new Size(229, 22);
            this.tsmiProperties.Text = "Properties";
            this.tsmiProperties.Click += new EventHandler(this.listPhysicalDevices_Properties_Click);
            // 
            // tsmiShowLanPic
            // 
            this.tsmiShowLanPic.Name = "tsmiShowLanPic";
            this.tsmiShowLanPic.Size = new Size(229, 22);
            this.tsmiShowLanPic.Text = "Show Module LAN PIC";
            this.tsmiShowLanPic.Visible = false;
            this.tsmiShowLanPic.Click += new EventHandler(this.listPhysicalDeviceRow_ShowLanPic_Click);
            // 
            // tsmiBootloadSwitch
            // 
            this.tsmiBootloadSwitch.Name = "tsmiBootloadSwitch";
            this.tsmiBootloadSwitch.Size = new Size(229, 22);
            this.tsmiBootloadSwitch.Text = "Put Module In Bootloader Mode";
            this.tsmiBootloadSwitch.ToolTipText = "Put device in Bootloader Mode";
            this.tsmiBootloadSwitch.Visible = false;
            this.tsmiBootloadSwitch.Click += new EventHandler(this.listPhysicalDeviceRow_BootloadSwitch_Click);
            // 
            // bRefresh
            // 
            this.bRefresh.BackColor = Color.Transparent;
            this.bRefresh.BackgroundImageLayout = ImageLayout.Stretch;
            this.bRefresh.FlatAppearance.BorderSize = 0;
            this.bRefresh.FlatStyle = FlatStyle.Flat;
            this.bRefresh.Image = Resources.refresh;
            this.bRefresh.ImageAlign = ContentAlignment.MiddleRight;
            this.bRefresh.Location = new Point(12, 2);
            this.bRefresh.Margin = new Padding(12, 4, 3, 3);
            this.bRefresh.Name = "bRefresh";
            this.bRefresh.Size = new Size(23, 24);
            this.bRefresh.TabIndex = 10;
            this.bRefresh.TextAlign = ContentAlignment.MiddleLeft;
            this.toolTip1.SetToolTip(this.bRefresh, "Refresh the List of Attached Modules");
            this.bRefresh.UseVisualStyleBackColor = false;
            this.bRefresh.Click += new EventHandler(this.bRefresh_Click);
            // 
            // pRibbon
            // 
            this.pRibbon.AutoSize = true;
            this.pRibbon.BackColor = Color.FromArgb(22, 149, 195);
            this.pRibbon.Controls.Add(this.bRefresh);
            this.pRibbon.Controls.Add(this.tbIpAddress);
            this.pRibbon.Controls.Add(this.bConnect);
            this.pRibbon.Dock = DockStyle.Top;
            this.pRibbon.Location = new Point(0, 24);
            this.pRibbon.Name = "pRibbon";
            this.pRibbon.Size = new Size(615, 31);
            this.pRibbon.TabIndex = 20;
            // 
            // timerCheckDeviceList
            // 
            this.timerCheckDeviceList.Enabled = true;
            this.timerCheckDeviceList.Tick += new EventHandler(this.timerCheckDeviceList_Tick);
            // 
            // listDemoDevices
            // 
            this.listDemoDevices.AllowUserToAddRows = false;
            this.listDemoDevices.AllowUserToDeleteRows = false;
            this.listDemoDevices.AllowUserToOrderColumns = true;
            this.listDemoDevices.AllowUserToResizeRows = false;
            this.listDemoDevices.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom) | AnchorStyles.Left) | AnchorStyles.Right)));
            this.listDemoDevices.BackgroundColor = Color.White;
            this.listDemoDevices.ColumnHeadersBorderStyle = DataGridViewHeaderBorderStyle.Single;
            this.listDemoDevices.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.listDemoDevices.Columns.AddRange(new DataGridViewColumn[] {
                this.colDemoType,
                this.colDemoPartNumber,
                this.colDemoVersionNumber,
                this.colDemoDeviceIndex});
            demoDefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
            demoDefaultCellStyle.BackColor = Color.White;
            demoDefaultCellStyle.Font = new Font("Arial", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            demoDefaultCellStyle.ForeColor = SystemColors.ControlText;
            demoDefaultCellStyle.SelectionBackColor = Color.WhiteSmoke;
            demoDefaultCellStyle.SelectionForeColor = Color.Black;
            demoDefaultCellStyle.WrapMode = DataGridViewTriState.False;
            this.listDemoDevices.DefaultCellStyle = demoDefaultCellStyle;
            this.listDemoDevices.EditMode = DataGridViewEditMode.EditProgrammatically;
            this.listDemoDevices.GridColor = Color.White;
            this.listDemoDevices.Location = new Point(12, 73);
            this.listDemoDevices.Name = "listDemoDevices";
            this.listDemoDevices.RowHeadersBorderStyle = DataGridViewHeaderBorderStyle.None;
            this.listDemoDevices.RowHeadersVisible = false;
            demoRowsCellStyle.BackColor = Color.White;
            demoRowsCellStyle.Font = new Font("Arial", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            demoRowsCellStyle.SelectionForeColor = Color.Black;
            this.listDemoDevices.RowsDefaultCellStyle = demoRowsCellStyle;
            this.listDemoDevices.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            this.listDemoDevices.Size = new Size(591, 349);
            this.listDemoDevices.TabIndex = 21;
            this.listDemoDevices.CellClick += new DataGridViewCellEventHandler(this.listDevices_CellClick);
            this.listDemoDevices.CellDoubleClick += new DataGridViewCellEventHandler(this.listDevices_CellDoubleClick);
            this.listDemoDevices.CellPainting += new DataGridViewCellPaintingEventHandler(this.comboBox_CellPainting);
            this.listDemoDevices.ColumnDisplayIndexChanged += new DataGridViewColumnEventHandler(this.listDevices_ColumnDisplayIndexChanged);
            this.listDemoDevices.ColumnWidthChanged += new DataGridViewColumnEventHandler(this.listDevices_ColumnWidthChanged);
            this.listDemoDevices.EditingControlShowing += new DataGridViewEditingControlShowingEventHandler(this.comboBoxCell_EditingControlShowing);
            this.listDemoDevices.RowStateChanged += new DataGridViewRowStateChangedEventHandler(this.Lists_RowStateChanged);
            this.listDemoDevices.KeyPress += new KeyPressEventHandler(this.listDevices_KeyPress);
            this.listDemoDevices.MouseDown += new MouseEventHandler(this.listDevices_MouseDown);
            this.listDemoDevices.MouseUp += new MouseEventHandler(this.listDevices_MouseUp);
            this.listDemoDevices.Resize += new EventHandler(this.listDevices_Resize);
            // 
            // colDemoType
            // 
            demoTypeCellStyle.SelectionForeColor = Color.Black;
            this.colDemoType.DefaultCellStyle = demoTypeCellStyle;
            this.colDemoType.FillWeight = 800F;
            this.colDemoType.HeaderText = "Device Type";
            this.colDemoType.Name = "colDemoType";
            this.colDemoType.ReadOnly = true;
            this.colDemoType.Width = 409;
            // 
            // colDemoPartNumber
            // 
            demoPartNumberCellStyle.SelectionForeColor = Color.Black;
            this.colDemoPartNumber.DefaultCellStyle = demoPartNumberCellStyle;
            this.colDemoPartNumber.HeaderText = "Part Number";
            this.colDemoPartNumber.Name = "colDemoPartNumber";
            this.colDemoPartNumber.ReadOnly = true;
            this.colDemoPartNumber.Width = 51;
            // 
            // colDemoVersionNumber
            // 
            demoVersionCellStyle.SelectionForeColor = Color.Black;
            this.colDemoVersionNumber.DefaultCellStyle = demoVersionCellStyle;
            this.colDemoVersionNumber.FillWeight = 200F;
            this.colDemoVersionNumber.HeaderText = "Version";
            this.colDemoVersionNumber.Name = "colDemoVersionNumber";
            this.colDemoVersionNumber.ReadOnly = true;
            this.colDemoVersionNumber.Width = 102;
            // 
            // colDemoDeviceIndex
            // 
            this.colDemoDeviceIndex.HeaderText = "Hidden";
            this.colDemoDeviceIndex.Name = "colDemoDeviceIndex";
            this.colDemoDeviceIndex.ReadOnly = true;
            this.colDemoDeviceIndex.Resizable = DataGridViewTriState.False;
            this.colDemoDeviceIndex.Visible = false;
            this.colDemoDeviceIndex.Width = 65;
            // 
            // msToolbar
            // 
            this.msToolbar.BackColor = Color.FromArgb(47, 91, 130);
            this.msToolbar.Font = new Font("Arial", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.msToolbar.Location = new Point(0, 0);
            this.msToolbar.Name = "msToolbar";
            this.msToolbar.Size = new Size(615, 24);
            this.msToolbar.TabIndex = 22;
            this.msToolbar.Text = "menuStrip";
            // 
            // cmsPhysicalDeviceColumnHeader
            // 
            this.cmsPhysicalDeviceColumnHeader.Name = "cmsPhysicalDevicecolumnHeader";
            this.cmsPhysicalDeviceColumnHeader.Size = new Size(61, 4);
            // 
            // listPhysicalDevices
            // 
            this.listPhysicalDevices.AllowUserToAddRows = false;
            this.listPhysicalDevices.AllowUserToDeleteRows = false;
            this.listPhysicalDevices.AllowUserToOrderColumns = true;
            this.listPhysicalDevices.AllowUserToResizeRows = false;
            this.listPhysicalDevices.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom) | AnchorStyles.Left) | AnchorStyles.Right)));
            this.listPhysicalDevices.BackgroundColor = Color.White;
            this.listPhysicalDevices.CellBorderStyle = DataGridViewCellBorderStyle.None;
            this.listPhysicalDevices.ColumnHeadersBorderStyle = DataGridViewHeaderBorderStyle.Single;
            this.listPhysicalDevices.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.listPhysicalDevices.Columns.AddRange(new DataGridViewColumn[] {
                this.colFavourite,
                this.colUpdate,
                this.colPrimarySerial,
                this.colEnclosurePosition,
                this.colType,
                this.colConnection,
                this.colIP,
                this.colPort,
                this.colAlias,
                this.colNetBios,
                this.colPartNumber,
                this.colFirmware,
                this.colFpga});
            physicalDefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
            physicalDefaultCellStyle.BackColor = SystemColors.Window;
            physicalDefaultCellStyle.Font = new Font("Arial", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            physicalDefaultCellStyle.ForeColor = SystemColors.ControlText;
            physicalDefaultCellStyle.SelectionBackColor = Color.WhiteSmoke;
            physicalDefaultCellStyle.SelectionForeColor = Color.Black;
            physicalDefaultCellStyle.WrapMode = DataGridViewTriState.False;
            this.listPhysicalDevices.DefaultCellStyle = physicalDefaultCellStyle;
            this.listPhysicalDevices.EditMode = DataGridViewEditMode.EditProgrammatically;
            this.listPhysicalDevices.GridColor = Color.White;
            this.listPhysicalDevices.ImageList = null;
            this.listPhysicalDevices.Location = new Point(12, 73);
            this.listPhysicalDevices.Name = "listPhysicalDevices";
            this.listPhysicalDevices.RowHeadersVisible = false;
            this.listPhysicalDevices.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            this.listPhysicalDevices.ShowLines = false;
            this.listPhysicalDevices.Size = new Size(591, 336);
            this.listPhysicalDevices.TabIndex = 23;
            this.listPhysicalDevices.NodeExpanding += new ExpandingEventHandler(this.listPhysicalDevices_NodeExpanding);
            this.listPhysicalDevices.NodeExpanded += new ExpandedEventHandler(this.listPhysicalDevices_NodeExpanded);
            this.listPhysicalDevices.NodeCollapsing += new CollapsingEventHandler(this.listPhysicalDevices_NodeCollapsing);
            this.listPhysicalDevices.NodeCollapsed += new CollapsedEventHandler(this.listPhysicalDevices_NodeCollapsed);
            this.listPhysicalDevices.CellClick += new DataGridViewCellEventHandler(this.listDevices_CellClick);
            this.listPhysicalDevices.CellDoubleClick += new DataGridViewCellEventHandler(this.listDevices_CellDoubleClick);
            this.listPhysicalDevices.CellMouseClick += new DataGridViewCellMouseEventHandler(this.listPhysicalDevices_CellMouseClick);
            this.listPhysicalDevices.CellPainting += new DataGridViewCellPaintingEventHandler(this.comboBox_CellPainting);
            this.listPhysicalDevices.CellValueChanged += new DataGridViewCellEventHandler(this.listPhysicalDevices_CellValueChanged);
            this.listPhysicalDevices.ColumnDisplayIndexChanged += new DataGridViewColumnEventHandler(this.listDevices_ColumnDisplayIndexChanged);
            this.listPhysicalDevices.ColumnWidthChanged += new DataGridViewColumnEventHandler(this.listDevices_ColumnWidthChanged);
            this.listPhysicalDevices.CurrentCellDirtyStateChanged += new EventHandler(this.listPhysicalDevices_CurrentCellDirtyStateChanged);
            this.listPhysicalDevices.EditingControlShowing += new DataGridViewEditingControlShowingEventHandler(this.comboBoxCell_EditingControlShowing);
            this.listPhysicalDevices.RowStateChanged += new DataGridViewRowStateChangedEventHandler(this.Lists_RowStateChanged);
            this.listPhysicalDevices.Click += new EventHandler(this.listPhysicalDevices_Click);
            this.listPhysicalDevices.KeyPress += new KeyPressEventHandler(this.listDevices_KeyPress);
            this.listPhysicalDevices.MouseDown += new MouseEventHandler(this.listDevices_MouseDown);
            this.listPhysicalDevices.MouseUp += new MouseEventHandler(this.listDevices_MouseUp);
            this.listPhysicalDevices.Resize += new EventHandler(this.listDevices_Resize);
            // 
            // colFavourite
            // 
            favouriteCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
            favouriteCellStyle.NullValue = resources.GetObject("dataGridViewCellStyle14.NullValue");
            favouriteCellStyle.Padding = new Padding(2);
            this.colFavourite.DefaultCellStyle = favouriteCellStyle;
            this.colFavourite.Frozen = true;
            this.colFavourite.HeaderText = "";
            this.colFavourite.Image = Resources.Blank;
            this.colFavourite.ImageLayout = DataGridViewImageCellLayout.Zoom;
            this.colFavourite.MinimumWidth = 20;
            this.colFavourite.Name = "colFavourite";
            this.colFavourite.ReadOnly = true;
            this.colFavourite.Resizable = DataGridViewTriState.True;
            this.colFavourite.SortMode = DataGridViewColumnSortMode.Automatic;
            this.colFavourite.Width = 20;
            // 
            // colUpdate
            // 
            updateCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
            updateCellStyle.NullValue = resources.GetObject("dataGridViewCellStyle15.NullValue");
            updateCellStyle.Padding = new Padding(2);
            this.colUpdate.DefaultCellStyle = updateCellStyle;
            this.colUpdate.Frozen = true;
            this.colUpdate.HeaderText = "";
            this.colUpdate.Image = Resources.Blank;
            this.colUpdate.ImageLayout = DataGridViewImageCellLayout.Zoom;
            this.colUpdate.MinimumWidth = 20;
            this.colUpdate.Name = "colUpdate";
            this.colUpdate.ReadOnly = true;
            this.colUpdate.Width = 20;
            // 
            // colPrimarySerial
            // 
            this.colPrimarySerial.DefaultNodeImage = null;
            this.colPrimarySerial.Frozen = true;
            this.colPrimarySerial.HeaderText = "Serial";
            this.colPrimarySerial.Name = "colPrimarySerial";
            this.colPrimarySerial.ReadOnly = true;
            this.colPrimarySerial.Width = 91;
            // 
            // colEnclosurePosition
            // 
            this.colEnclosurePosition.Frozen = true;
            this.colEnclosurePosition.HeaderText = "Position";
            this.colEnclosurePosition.Name = "colEnclosurePosition";
            this.colEnclosurePosition.ReadOnly = true;
            this.colEnclosurePosition.SortMode = DataGridViewColumnSortMode.NotSortable;
            this.colEnclosurePosition.Width = 50;
            // 
            // colType
            // 
            this.colType.HeaderText = "Description";
            this.colType.Name = "colType";
            this.colType.ReadOnly = true;
            this.colType.Width = 318;
            // 
            // colConnection
            // 
            this.colConnection.FlatStyle = FlatStyle.Flat;
            this.colConnection.HeaderText = "Connection";
            this.colConnection.MinimumWidth = 80;
            this.colConnection.Name = "colConnection";
            this.colConnection.Width = 84;
            // 
            // colIP
            // 
            this.colIP.HeaderText = "IP Address";
            this.colIP.Name = "colIP";
            this.colIP.ReadOnly = true;
            this.colIP.Visible = false;
            this.colIP.Width = 78;
            // 
            // colPort
            // 
            this.colPort.HeaderText = "SerialPort";
            this.colPort.Name = "colPort";
            this.colPort.ReadOnly = true;
            this.colPort.Visible = false;
            this.colPort.Width = 75;
            // 
            // colAlias
            // 
            this.colAlias.HeaderText = "Alias";
            this.colAlias.Name = "colAlias";
            this.colAlias.ReadOnly = true;
            this.colAlias.Visible = false;
            // 
            // colNetBios
            // 
            this.colNetBios.HeaderText = "NetBIOS";
            this.colNetBios.Name = "colNetBios";
            this.colNetBios.ReadOnly = true;
            this.colNetBios.Visible = false;
            this.colNetBios.Width = 56;
            // 
            // colPartNumber
            // 
            this.colPartNumber.HeaderText = "Part Number";
            this.colPartNumber.Name = "colPartNumber";
            this.colPartNumber.ReadOnly = true;
            this.colPartNumber.Visible = false;
            this.colPartNumber.Width = 75;
            // 
            // colFirmware
            // 
            this.colFirmware.HeaderText = "Firmware";
            this.colFirmware.Name = "colFirmware";
            this.colFirmware.ReadOnly = true;
            this.colFirmware.Visible = false;
            this.colFirmware.Width = 81;
            // 
            // colFpga
            // 
            this.colFpga.HeaderText = "FPGA";
            this.colFpga.Name = "colFpga";
            this.colFpga.ReadOnly = true;
            this.colFpga.Visible = false;
            this.colFpga.Width = 60;
            // 
            // timerCheckScanStatus
            // 
            this.timerCheckScanStatus.Interval = 500;
            this.timerCheckScanStatus.Tick += new EventHandler(this.timerCheckScanStatus_Tick);
            // 
            // col1
            // 
            this.col1.DefaultNodeImage = null;
            this.col1.HeaderText = "1";
            this.col1.Name = "col1";
            this.col1.Resizable = DataGridViewTriState.True;
            // 
            // col2
            // 
            this.col2.HeaderText = "2";
            this.col2.Name = "col2";
            // 
            // statusStrip1
            // 
            this.statusStrip1.Items.AddRange(new ToolStripItem[] {
                this.labScanningState});
            this.statusStrip1.Location = new Point(0, 412);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Size = new Size(615, 22);
            this.statusStrip1.TabIndex = 25;
            this.statusStrip1.Text = "statusStrip1";
            // 
            // labScanningState
            // 
            this.labScanningState.Name = "labScanningState";
            this.labScanningState.Size = new Size(12, 17);
            this.labScanningState.Text = "-";
            // 
            // ModuleSelectorScreen
            // 
            this.AutoScaleDimensions = new SizeF(6F, 14F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.FromArgb(243, 238, 232);
            this.ClientSize = new Size(615, 434);
            this.Controls.Add(this.statusStrip1);
            this.Controls.Add(this.pRibbon);
            this.Controls.Add(this.msToolbar);
            this.Controls.Add(this.listPhysicalDevices);
            this.Controls.Add(this.listDemoDevices);
            this.Font = new Font("Arial", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.MainMenuStrip = this.msToolbar;
            this.MinimumSize = new Size(580, 473);
            this.Name = "ModuleSelectorScreen";
            this.StartPosition = FormStartPosition.Manual;
            this.Text = " ";
            this.FormClosed += new FormClosedEventHandler(this.ModuleSelector_FormClosed);
            this.Load += new EventHandler(this.ModuleSelector_OnFormLoad);
            this.SizeChanged += new EventHandler(this.ModuleSelectorScreen_SizeChanged);
            this.VisibleChanged += new EventHandler(this.ModuleSelectorScreen_VisibleChanged);
            this.Paint += new PaintEventHandler(this.ModuleSelector_Paint);
            this.KeyDown += new KeyEventHandler(this.this_KeyDown);
            this.cmsPhysicalDeviceList.ResumeLayout(false);
            this.pRibbon.ResumeLayout(false);
            this.pRibbon.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.listDemoDevices)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.listPhysicalDevices)).EndInit();
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        /// <summary>
        /// Menu renderer that draws with SpecializedColours; the constructor assigns it to the
        /// toolbar.
        /// </summary>
        protected class ToolStripRenderer : ToolStripProfessionalRenderer
        {
            public ToolStripRenderer() : base(new SpecializedColours())
            {
            }
        }

        /// <summary>
        /// Colour table that makes selected and pressed menu items black with a black border, while
        /// MenuItemSelected itself is WhiteSmoke.
        /// </summary>
        private class SpecializedColours : ProfessionalColorTable
        {
            public override Color MenuItemSelectedGradientBegin
            {
                get { return Color.Black; }
            }

            public override Color MenuItemSelectedGradientEnd
            {
                get { return Color.Black; }
            }

            public override Color MenuItemPressedGradientBegin
            {
                get { return Color.Black; }
            }

            public override Color MenuItemPressedGradientMiddle
            {
                get { return Color.Black; }
            }

            public override Color MenuItemPressedGradientEnd
            {
                get { return Color.Black; }
            }

            public override Color MenuItemSelected
            {
                get { return Color.WhiteSmoke; }
            }

            public override Color MenuItemBorder
            {
                get { return Color.Black; }
            }
        }

        /// <summary>
        /// Matches the signature of DeviceUpdateResults so that method can re-invoke itself on the
        /// UI thread.
        /// </summary>
        private delegate void DeviceUpdateResultsDelegate(Dictionary<string, string> Updates, Dictionary<string, string> Errors, List<string> NotFound, int UpToDate, bool ExpectingResult, SearchForModuleUpdates Scanner);
    }
}
