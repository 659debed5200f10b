/*
 * Runs the application's controller form, which sets up the module selection screen and opens one
 * TerminalMainScreen per chosen physical device. Open screens are kept in mOpenScreens under
 * mOpenScreensLock; readers copy the list to an array inside the lock and then work on the copy
 * outside it. A selected device must pass a chain of checks before its screen is created, and
 * closing a screen removes it from the list and may close the selection screen. Reconnection runs
 * on a BackgroundWorker while the UI thread polls it, and toolbar clicks are routed by item name.
 */
using System.ComponentModel;
using System.Windows.Forms;
using System;
using System.Drawing;
using System.Collections.Generic;

using Renmeza.Torridon.ModuleSelector;
using Renmeza.Torridon.LookAndFeel;
using TorridonTerminal.Properties;
using Renmeza.Torridon.Devices;
using System.Linq;

namespace TorridonTerminal
{
    ///
    /// The launching controller form for the Terminal application.
    /// Responsible for creation of all other screens within the application
    ///

    public class InternalController : ControllerAbstract
    {
        /// <summary>
        /// Terminal screens currently open, at most one per device as matched by
        /// FindDeviceOpenScreen; added in PhysicalDeviceSelected, removed in ChildForm_Closed and
        /// cleared in ExceptionThrown, always under mOpenScreensLock.
        /// </summary>
        private List<TerminalMainScreen> mOpenScreens;

        /// <summary>
        /// Order matters here: flags first, then selection screen options, then stored preferences
        /// and column settings, and only at the end the device list, so the list is built with
        /// every option already applied.
        /// </summary>
        public InternalController() : base()
        {
            mOpenScreens = new List<TerminalMainScreen>();
            mSettingsScreenIsActive = false;
            mHelpNamespace = null;
            mRescanOnChange = true;

            //Defines the display information for the selection window
            mSelectionScreen.Title = "Torridon Terminal";
            // LAN search and bootloader switching stay off; SwitchToBootMode in this class only
            // returns a message string.
            mSelectionScreen.AllowLanPicSearch = false;
            mSelectionScreen.AllowBootloadSwitch = false;

            //Loads stored connection preferences and columns and sets the screen starting appearance to the stored settings
            SettingsScreen.LoadConnectionPreferences();
            mSelectionScreen.LoadPhysicalDeviceColumnSettings();
            mSelectionScreen.LoadDemoDeviceColumnSettings();
            // Applied after the stored preferences are loaded, so the screen starts in whatever
            // mode mAdvancedMode holds at this point.
            mSelectionScreen.AdvancedMode = mAdvancedMode;

            // Sub-devices must be listed because enclosures are refused in PhysicalDeviceSelected
            // and the user is told to pick a child device instead.
            mSelectionScreen.AllowSubDevices = true;
            mSelectionScreen.AllowIncompleteDevices = true;
            mSelectionScreen.CanOpenOtherApplications = false;

            mSelectionScreen.LoadPhysicalDeviceList();
        }

        /// This search finds if there is an open Device screen for the Device in question.
        private int FindDeviceOpenScreen(AttachedDevice Device)
        {
            TerminalMainScreen[] openScreens;

            // Only the copy is made under the lock, so the comparison loop below runs without
            // holding it.
            lock (mOpenScreensLock)
            {
                openScreens = new TerminalMainScreen[mOpenScreens.Count];
                mOpenScreens.CopyTo(openScreens);
            }

            for (int i = 0; i < openScreens.Length; i++)
            {
                // Compares with ==, whereas ChildForm_Closed matches screens with Equals.
                if (openScreens[i].Device == Device)
                    return i;
            }

            // -1 means no screen is open for the device; a non-negative result is a position in
            // the snapshot, which matched mOpenScreens when it was copied.
            return -1;
        }
        /// <summary>
        /// Entry point for terminal screens; returns only after the blocking polling loop in
        /// TryToReconnect ends.
        /// </summary>
        internal void Reconnect(TerminalMainScreen ScreenWithRequest)
        {
            TryToReconnect(ScreenWithRequest);
        }

        /// 
        /// LoadDemoDevices
        /// Demo devices are not supported in Terminal
        /// 
        public override List<AttachedDemoDevice> LoadDemoDevices()
        {
            throw new NotSupportedException();
        }
        /// 
        /// PhysicalDeviceSelected
        /// This function opens a terminal screen for the selected device and hides the selection screen
        /// 
        public override void PhysicalDeviceSelected(AttachedDevice Device, EnumeratedDeviceTarget.CommsType ConnectionType)
        {
            // Text form of the connection type, used in every message below.
            string Connection = EnumHandler.GetDescriptionFromEnum(ConnectionType);

            // Scanning is stopped first, ahead of every check below.
            mSelectionScreen.StopScanning(false);

            //Ensures an Enclosure screen isn't opened and that the connection type selected is allowed within User settings.
            if (Device.IsEnclosure)
            {
                MessageBox.Show("Enclosures cannot be connected to, please select one of its child devices to connect to");
                return;
            }
            // The connection type must be in the selection screen's allowed list, which reflects
            // the user's connection settings.
            if (!mSelectionScreen.ConnectionsAllowed.Contains(ConnectionType))
            {
                MessageBox.Show("User Settings do not allow " + Connection + " connections.\n\nTo change this, go to Help->Settings->Enable/Disable Connection Options", "Unable to open Module", MessageBoxButtons.OK);
                return;
            }

            // Check if there is a UI already opened...
            int ex = FindDeviceOpenScreen(Device);
            // A device that already has a screen gets that screen raised instead of a second one.
            if (ex > -1)
            {
                mOpenScreens[ex].BringToFront();
                return;
            }

            // Status text is shown only while ChangeConnectionType runs and is cleared on both the
            // failure and the success path.
            mSelectionScreen.DisplayMessage = "Opening a " + Connection + " Connection to " + Device.IdentityInfo.PrimarySerialNumber;
            if (!Device.ChangeConnectionType(ConnectionType))
            {
                MessageBox.Show("Could not open a " + Connection + " connection to " + Device.IdentityInfo.PrimarySerialNumber + "\n\nMake sure this Module is still connected and not open in another application", "Unable to open Module", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                mSelectionScreen.DisplayMessage = null;
                return;
            }
            mSelectionScreen.DisplayMessage = null;

            // Checked only after the connection has been changed to the selected type.
            if (Device.DeviceMode == Device_Mode.BootloaderMode)
            {
                MessageBox.Show("This device is in Bootloader Mode,\nPlease take it out of Bootloader mode in order to connect to it via Terminal", "Unable to connect", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            if (Device.ConnectionType == Device_ConnectionType.Usb && Device.UsbConnectionType == Usb_ConnectionType.DirectWinUsb)
            {
                MessageBox.Show(Device.IdentityInfo.PrimarySerialNumber + " does not support USB Terminal control\n" +
                    "It may be possible to add this feature by upgrading it's Firmware\n" +
                    "Please contact support@devicemaker.example for details",
                    "Unable to open Module", MessageBoxButtons.OK);
                return;
            }

            // new decimal(3.5) is exactly 3.5m, so firmware 3.4 is refused and 3.5 or later is
            // accepted.
            if (Device.IdentityInfo.FirmwareVer < new decimal(3.5))
            {
                MessageBox.Show("The selected device has old firmware, please update to v3.5 or higher\n" +
                    "Please contact support@devicemaker.example for details",
                    "Unable to connect", 
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // The controller is passed in so the screen can call back into it, for example through
            // Reconnect.
            TerminalMainScreen ModuleChannelScreen = new TerminalMainScreen(Device, this);
            ScreenType Type = ScreenType.TerminalScreen;

            if (ModuleChannelScreen != null)
            {
                // The close handler is attached before the screen is listed, so the removal in
                // ChildForm_Closed is in place from the start.
                ModuleChannelScreen.FormClosed += new FormClosedEventHandler(ChildForm_Closed);
                lock (mOpenScreensLock)
                {
                    mOpenScreens.Add(ModuleChannelScreen);
                }

                // With TerminalScreen, SetScreenSettings falls into an empty case and changes
                // nothing.
                SetScreenSettings(Type);
                ModuleChannelScreen.Show();

                // A screen that disposed itself while being shown sends the user back to a
                // refreshed selection screen; otherwise the selection screen is hidden while the
                // terminal is open.
                if (ModuleChannelScreen.IsDisposed)
                {
                    mSelectionScreen.BringToFront();
                    mSelectionScreen.LoadPhysicalDeviceList();
                }
                else
                    mSelectionScreen.Hide();
            }
        }

        /// 
        /// DemoDeviceSelected
        /// Demo devices are not supported in Terminal
        /// 
        public override void DemoDeviceSelected(AttachedDemoDevice DemoDevice, string Revision)
        {
            throw new NotSupportedException();
        }

        public override string GetDeviceName(string SerialNumber)
        {
            // Returns an empty string for any serial number.
            return "";
        }

        /// <summary>
        /// ExceptionThrown
        /// Can be called anywhere in any module to shutdown the program
        /// </summary>
        public override void ExceptionThrown(Form ClosingForm, Exception Ex)
        {
            //If no form is linked then close the program and show an error message
            if (ClosingForm == null)
            {
                // The exception text is added to the message only when an exception was passed.
                if (Ex != null)
                    MessageBox.Show("An Application-wide Error has occured and the program needs to shut down:\n   " + Ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                else
                    MessageBox.Show("An Application-wide Error has occured and the program needs to shut down", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);

                lock (mOpenScreensLock)
                {
                    // Iterates a copy because closing a screen can run ChildForm_Closed, which
                    // removes it from mOpenScreens; the Monitor lock is re-entrant on the same
                    // thread, so that nested lock does not block.
                    foreach (TerminalMainScreen open in mOpenScreens.ToArray())
                    {
                        open.Close();
                    }
                    mOpenScreens.Clear();
                }

                if (mSettingsScreenIsActive)
                {
                    mOpenSettingsScreen.Close();
                }

                // Each shutdown step has its own try so that a failure in one does not stop the
                // later steps or the final exit.
                try
                {
                    if (mSelectionScreen != null && !mSelectionScreen.IsDisposed)
                    {
                        mSelectionScreen.ModuleSelector_FormClosed(null, null);
                    }
                }
                catch
                {
                    //moving forwards
                }

                try
                {
                    // Called with null arguments; it closes the settings screen if one is open and
                    // runs ControllerAbstract_FormClosing.
                    InternalController_FormClosing(null, null);
                }
                catch
                {
                    //moving forwards
                }

                //Checks whether the code is running in application - if so close the form down - else shutdown that thread
                if (Application.MessageLoop)
                    Application.Exit();
                else
                    Environment.Exit(1);
            }
            //If a form is linked, show the error and close or change the module of that form
            else
            {
                // Per-form path: the error is shown, and only this form is affected.
                MessageBox.Show(Ex.Message, "Module Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                if (ClosingForm is TerminalMainScreen)
                {
                    // A terminal screen is handed to ChildFormChangeModule instead of being
                    // closed.
                    ChildFormChangeModule(ClosingForm);
                }
                else
                    ClosingForm.Close();
            }
        }

        /// <summary>
        /// Blocks the calling UI thread in a polling loop while TryForReconnection runs on a
        /// background worker, printing progress into the child screen.
        /// </summary>
        protected override void TryToReconnect(Form ChildScreen)
        {
            TerminalMainScreen child = (TerminalMainScreen)ChildScreen;
            child.DisplayApplicationMessage("\n\nTrying to establish a connection to the device");

            // Device, connection type and parent connection go into one dictionary because
            // RunWorkerAsync takes a single argument.
            var reconnectProperties = new Dictionary<string, object>();
            reconnectProperties.Add("Device", child.Device);
            reconnectProperties.Add("Connection", child.ConnectionType);
            reconnectProperties.Add("ParentConnection", child.ParentConnection);

            // A new worker is created on each call and replaces whatever mTryForReconnect held.
            mTryForReconnect = new BackgroundWorker();
            mTryForReconnect.WorkerSupportsCancellation = true;
            mTryForReconnect.DoWork += new DoWorkEventHandler(TryForReconnection);
            mTryForReconnect.RunWorkerCompleted += new RunWorkerCompletedEventHandler(
                delegate (object worker, RunWorkerCompletedEventArgs complete)
                {
                    // A non-null string result is an error message shown as a dialog, through
                    // Invoke when called off the UI thread; a null result shows nothing.
                    string Error = (string)complete.Result;
                    if (Error != null)
                    {
                        if (InvokeRequired)
                        {
                            Invoke(new MethodInvoker(delegate
                            {
                                MessageBox.Show(this, Error, "Scan Failed", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            }));
                        }
                        else
                            MessageBox.Show(this, Error, "Scan Failed", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                });
            mTryForReconnect.RunWorkerAsync(reconnectProperties);

            // Each loop pass sleeps 100 ms, so printing a dot when counter is 10, 20, 30 and so on
            // gives about one dot per second.
            int counter = 1;
            while (mTryForReconnect.IsBusy)
            {
                // DoEvents keeps the UI processing messages, including the child's connection and
                // close events, while this loop holds the thread.
                Application.DoEvents();
                // Leaves the loop as soon as the screen is closed or reports connected;
                // CancelAsync only requests cancellation, and the loop breaks without waiting for
                // the worker.
                if (child.IsDisposed || child.Connected)
                {
                    mTryForReconnect.CancelAsync();
                    break;
                }
                System.Threading.Thread.Sleep(100);
                if ((counter % 10) == 0)
                {
                    child.DisplayApplicationMessage(".");
                }
                counter++;
            }

            // Ends the dot line; the failure text appears whenever the child is not connected once
            // the loop ends, however it ended.
            child.DisplayApplicationMessage("\n");
            if (!child.Connected)
                child.DisplayApplicationMessage("\nRe-connection could not be established\n");
        }

        public override void ChildForm_Closed(object sender, FormClosedEventArgs e)
        {
            // The sender is hidden first so it disappears even before the list is updated.
            TerminalMainScreen senderScreen = (TerminalMainScreen)sender;
            senderScreen.Hide();
            lock (mOpenScreensLock)
            {
                for (int x = 0; x < mOpenScreens.Count; x++)
                {
                    // Matches by device with Equals and removes only the first match.
                    if (mOpenScreens[x].Device.Equals(senderScreen.Device))
                    {
                        mOpenScreens.RemoveAt(x);
                        break;
                    }
                }

                // When the last terminal closes and no reopen was asked for, the selection screen
                // is closed; that is the form passed to Application.Run in Program.Main, so this
                // ends the application.
                if (mOpenScreens.Count < 1 && mKeepControllerOpen == false)
                {
                    mSelectionScreen.Close();
                }
            }

            // mKeepControllerOpen applies to one close only: the selection screen is shown again,
            // then the flag is reset.
            if (mKeepControllerOpen == true)
            {
                mSelectionScreen.Show();
            }
            mKeepControllerOpen = false;

        }

        protected internal override void Check_DemoListToggle(bool Check)
        {
            // Throws MissingMethodException on every call.
            throw new MissingMethodException();
        }

        protected internal override void Check_AdvancedMode(bool Check)
        {
            // Both Advanced View items are kept in the same checked state.
            menuAdvancedView.Checked = Check;
            cmdAdvancedView.Checked = Check;
        }

        protected internal override void EnableAdvancedOption(bool Enabled)
        {
            // Only the menu item is enabled or disabled; cmdAdvancedView is left unchanged.
            menuAdvancedView.Enabled = Enabled;
        }

        protected internal override void InformWindowsOfConnectionChange(AttachedDevice Device, ConnectionsChangedEventArgs ChangedConnections)
        {
            TerminalMainScreen[] openScreens;
            
            // Same snapshot pattern as FindDeviceOpenScreen, so screens are notified without
            // holding the lock.
            lock (mOpenScreensLock)
            {
                openScreens = new TerminalMainScreen[mOpenScreens.Count];
                mOpenScreens.CopyTo(openScreens);
            }

            // Every open screen gets the call with the device, not just that device's screen; when
            // both lists have entries, lost connections are reported before new ones, and screens
            // are visited last to first.
            if (ChangedConnections.LostDeviceConnections.Count > 0)
            {
                for (int i = openScreens.Length - 1; i >= 0; --i)
                {
                    openScreens[i].DeviceConnectionLost(Device, ChangedConnections.LostDeviceConnections);
                }
            }
            if (ChangedConnections.NewDeviceConnections.Count > 0)
            {
                for (int i = openScreens.Length - 1; i >= 0; --i)
                {
                    openScreens[i].DeviceConnectionsFound(Device, ChangedConnections.NewDeviceConnections);
                }
            }
        }

        protected internal override void InformWindowsOfLostConnections(AttachedDevice Device, List<EnumeratedDeviceTarget> ConnectionsLost)
        {
            TerminalMainScreen[] openScreens;
            lock (mOpenScreensLock)
            {
                openScreens = new TerminalMainScreen[mOpenScreens.Count];
                mOpenScreens.CopyTo(openScreens);
            }
            // Notifies every open screen, last to first, with the same lost list.
            for (int i = openScreens.Length - 1; i >= 0; --i)
            {
                openScreens[i].DeviceConnectionLost(Device, ConnectionsLost);
            }
        }

        protected internal override String SwitchToBootMode(List<AttachedDevice> DevicesToSwitch)
        {
            // Returns text instead of switching any device.
            return "Terminal does not support this feature";
        }

        public override void SoftwareUpdateSearchRequest(bool WaitingFroResponse)
        {
            //Even if the software update checks aren't enabled, the opportunity for direct checks is maintained.
            Settings.Default.LastSoftwareUpdateCheck = DateTime.Now;
            Settings.Default.Save();
            mSelectionScreen.SoftwareChecked = Settings.Default.LastSoftwareUpdateCheck;

            // The checker is made once, with UpdateSoftware as its callback, and reused on later
            // requests.
            if (mSoftwareUpdateChecker == null)
            {
                mSoftwareUpdateChecker = new SearchForSoftwareUpdates(mSelectionScreen, UpdateSoftware);
            }

            mSoftwareUpdateChecker.SearchForUpdate(WaitingFroResponse);
        }

        public override void OpenUpdater()
        {
            throw new NotSupportedException();
        }

        public override void ShowSettingsScreen(Form OriginalScreen)
        {
            ScreenType ScreenType = ScreenType.SelectorScreen;
            // Only a TerminalMainScreen caller changes the type; any other form, including null,
            // counts as the selector screen.
            if (OriginalScreen is TerminalMainScreen) ScreenType = ScreenType.TerminalScreen;

            // Only one settings screen may be open at a time.
            if (mSettingsScreenIsActive)
            {
                MessageBox.Show("A Settings screen is already open,\nplease close this screen before opening another.", "", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // Only the selector path opens a screen; a request from a terminal screen does nothing
            // after the check above.
            if (ScreenType == ScreenType.SelectorScreen)
            {
                mOpenSettingsScreen = new SettingsScreen();
                // IsScreenSetup is true only while Show runs and is set back to false straight
                // after.
                mOpenSettingsScreen.IsScreenSetup = true;
                mOpenSettingsScreen.FormClosed += new FormClosedEventHandler(Settings_FormClosed);
                mOpenSettingsScreen.Show();
                mOpenSettingsScreen.IsScreenSetup = false;
                mSettingsScreenIsActive = true;
            }
        }

        //Sets screen settings based on the screen type and the current user settings
        protected override void SetScreenSettings(object Type = null)
        {
            ScreenType ScreenType;
            // A null argument maps to SelectorScreen, the only case that changes anything.
            if (Type == null) ScreenType = ScreenType.SelectorScreen;
            else ScreenType = (ScreenType)Type;

            switch (ScreenType)
            {
                case ScreenType.SelectorScreen:
                    mSelectionScreen.SoftwareChecked = Settings.Default.LastSoftwareUpdateCheck;
                    break;
                case ScreenType.TerminalScreen:
                    break;
            }
        }

        protected override void InitialiseConnectionPreferenceSetting()
        {
            // Copies the stored terminal preferences into SettingsScreen, then clears
            // SoftwareInitialisation and saves the settings.
            SettingsScreen.ConnectionPreferences = Settings.Default.TorridonTerminalConnectionPreferenceSettings;
            Settings.Default.SoftwareInitialisation = false;
            Settings.Default.Save();
        }

        protected override void MergeApplicationAliasSettings()
        {
        }

        /// <summary>
        /// Wired to this form's FormClosing and also called directly by Program.Main with null
        /// arguments; neither argument is read.
        /// </summary>
        public void InternalController_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (mSettingsScreenIsActive)
            {
                mOpenSettingsScreen.Close();
            }

            ControllerAbstract_FormClosing();
        }

#region ToolStrip Click Events
        protected override void MsToolbar_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            // Dispatches on the item's Name, so each case string must equal the designer Name
            // exactly, including the lower-case s in cmdChecksoftwareUpdates; unmatched names are
            // ignored.
            string ClickedItem = e.ClickedItem.Name;
            switch (ClickedItem)
            {
                case "cmdShowVersion":
                    cmdShowVersion_Click();
                    break;
                case "cmdChecksoftwareUpdates":
                    cmdCheckSoftwareUpdates_Click();
                    break;
                case "cmdCheckDeviceUpdates":
                    cmdCheckDeviceUpdates_Click();
                    break;
                // The menu item and the toolbar item with the same role share one handler.
                case "menuAdvancedView":
                case "cmdAdvancedView":
                    cmdAdvancedView_Click();
                    break;
                case "menuSettings":
                case "cmdSettings":
                    cmdSettings_Click();
                    break;
            }
        }

#endregion

#region ToolStrip Button Clicks Functions
        private void cmdShowDebugLog_Click()
        {
            //Get the file location from AppData
            String LogName = System.IO.Path.Combine(Application.CommonAppDataPath,"DebugLog.txt");
            if (System.IO.File.Exists(LogName))
            {
                System.Diagnostics.Process.Start(LogName);
            }
            else
            {
                MessageBox.Show("Log file not found.\nIt will only be created after first connection to a module", "File Not Found", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        internal void cmdShowVersion_Click()
        {
            MessageBox.Show("Version: " + Application.ProductVersion.ToString(), "Software Version", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        private void cmdCheckSoftwareUpdates_Click()
        {
            // Passes true as WaitingFroResponse for a check the user asked for.
            SoftwareUpdateSearchRequest(true);
        }

        private void cmdCheckDeviceUpdates_Click()
        {
            // Sets the wait cursor, then the selection screen scans every device with a checker
            // built for it.
            this.Cursor = Cursors.WaitCursor;
            SearchForModuleUpdates checker = new SearchForModuleUpdates(mSelectionScreen,true);
            mSelectionScreen.ScanAllDevicesForUpdates(checker);
        }
        private void cmdAdvancedView_Click()
        {
            // Both values flip from the same old value, then the result goes to the selection
            // screen: false becomes true in all three places, and true becomes false.
            SettingsScreen.AdvancedMode = !mAdvancedMode;
            mAdvancedMode = !mAdvancedMode;
            mSelectionScreen.AdvancedMode = mAdvancedMode;
        }
        private void cmdSettings_Click()
        {
            // Passing the selection screen makes ShowSettingsScreen take the selector path.
            ShowSettingsScreen(mSelectionScreen);
        }
#endregion
        protected override ToolStripItem[] ToolbarItems
        {
            get
            {
                // Returns a copy of the top-level items only (Tools, Help and the menu icon), not
                // their drop-down entries.
                ToolStripItem[] Items = new ToolStripItem[msToolbar.Items.Count];
                msToolbar.Items.CopyTo(Items, 0);
                return Items;
            }
        }

        #region -- Designer code for InternalController --
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // Standard designer dispose: the component container is released only when disposing
            // is true.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Initialises main form of the Terminal application. Contains required windows forms code and standard navigation
        /// menus that are manipulated within this class.
        /// </summary>
        protected override void InitializeComponent()
        {
            this.msToolbar = new System.Windows.Forms.MenuStrip();
            this.miTools = new System.Windows.Forms.ToolStripMenuItem();
            this.cmdAdvancedView = new System.Windows.Forms.ToolStripMenuItem();
            this.miHelp = new System.Windows.Forms.ToolStripMenuItem();
            this.cmdShowVersion = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.cmdChecksoftwareUpdates = new System.Windows.Forms.ToolStripMenuItem();
            this.cmdCheckDeviceUpdates = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripSeparator();
            this.cmdSettings = new System.Windows.Forms.ToolStripMenuItem();
            this.miMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.menuAdvancedView = new System.Windows.Forms.ToolStripMenuItem();
            this.menuSettings = new System.Windows.Forms.ToolStripMenuItem();
            this.msToolbar.SuspendLayout();
            this.SuspendLayout();
            // 
            // msToolbar
            // 
            this.msToolbar.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(47)))), ((int)(((byte)(91)))), ((int)(((byte)(130)))));
            this.msToolbar.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.msToolbar.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miTools,
            this.miHelp,
            this.miMenu});
            this.msToolbar.Location = new System.Drawing.Point(0, 0);
            this.msToolbar.Name = "msToolbar";
            this.msToolbar.Padding = new System.Windows.Forms.Padding(4, 2, 0, 2);
            this.msToolbar.Size = new System.Drawing.Size(284, 25);
            this.msToolbar.TabIndex = 19;
            this.msToolbar.Text = "menuStrip";
            // 
            // miTools
            // 
            this.miTools.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.cmdAdvancedView});
            this.miTools.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.miTools.ForeColor = System.Drawing.Color.White;
            this.miTools.Name = "miTools";
            this.miTools.Size = new System.Drawing.Size(49, 21);
            this.miTools.Text = "&Tools";
            this.miTools.DropDownItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.MsToolbar_ItemClicked);
            // 
            // cmdAdvancedView
            // 
            this.cmdAdvancedView.Name = "cmdAdvancedView";
            this.cmdAdvancedView.Size = new System.Drawing.Size(156, 22);
            this.cmdAdvancedView.Text = "Advanced View";
            // 
            // miHelp
            // 
            this.miHelp.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.cmdShowVersion,
            this.toolStripSeparator1,
            this.cmdChecksoftwareUpdates,
            this.cmdCheckDeviceUpdates,
            this.toolStripMenuItem1,
            this.cmdSettings});
            this.miHelp.ForeColor = System.Drawing.Color.WhiteSmoke;
            this.miHelp.Name = "miHelp";
            this.miHelp.Size = new System.Drawing.Size(44, 21);
            this.miHelp.Text = "&Help";
            this.miHelp.DropDownItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.MsToolbar_ItemClicked);
            // 
            // cmdShowVersion
            // 
            this.cmdShowVersion.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.cmdShowVersion.Name = "cmdShowVersion";
            this.cmdShowVersion.Size = new System.Drawing.Size(270, 22);
            this.cmdShowVersion.Text = "&Version";
            this.cmdShowVersion.ToolTipText = "View the software version";
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(267, 6);
            // 
            // cmdChecksoftwareUpdates
            // 
            this.cmdChecksoftwareUpdates.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.cmdChecksoftwareUpdates.Name = "cmdChecksoftwareUpdates";
            this.cmdChecksoftwareUpdates.Size = new System.Drawing.Size(270, 22);
            this.cmdChecksoftwareUpdates.Text = "&Check For Torridon Terminal Updates";
            this.cmdChecksoftwareUpdates.ToolTipText = "Check for new versions of Torridon Terminal";
            // 
            // cmdCheckDeviceUpdates
            // 
            this.cmdCheckDeviceUpdates.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.cmdCheckDeviceUpdates.Name = "cmdCheckDeviceUpdates";
            this.cmdCheckDeviceUpdates.Size = new System.Drawing.Size(270, 22);
            this.cmdCheckDeviceUpdates.Text = "&Check For Module Updates";
            this.cmdCheckDeviceUpdates.ToolTipText = "Check for updates to all connected Modules";
            // 
            // toolStripMenuItem1
            // 
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            this.toolStripMenuItem1.Size = new System.Drawing.Size(267, 6);
            // 
            // cmdSettings
            // 
            this.cmdSettings.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cmdSettings.Name = "cmdSettings";
            this.cmdSettings.Size = new System.Drawing.Size(270, 22);
            this.cmdSettings.Text = "Settings";
            // 
            // miMenu
            // 
            this.miMenu.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.miMenu.AutoSize = false;
            this.miMenu.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.miMenu.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.miMenu.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuAdvancedView,
            this.menuSettings});
            this.miMenu.Image = global::TorridonTerminal.Properties.Resources.Menu;
            this.miMenu.Margin = new System.Windows.Forms.Padding(4, 0, 10, 0);
            this.miMenu.Name = "miMenu";
            this.miMenu.Size = new System.Drawing.Size(21, 21);
            this.miMenu.DropDownItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.MsToolbar_ItemClicked);
            // 
            // menuAdvancedView
            // 
            this.menuAdvancedView.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0))); this.menuAdvancedView.Name = "menuAdvancedView";
            this.menuAdvancedView.Size = new System.Drawing.Size(156, 22);
            this.menuAdvancedView.Text = "Advanced View";
            this.menuAdvancedView.ToolTipText = "View further information about the Modules";
            // 
            // menuSettings
            // 
            this.menuSettings.Font = new System.Drawing.Font("Segoe UI", 9F); this.menuSettings.Name = "menuSettings";
            this.menuSettings.Size = new System.Drawing.Size(156, 22);
            this.menuSettings.Text = "Settings";
            this.menuSettings.ToolTipText = "Open the software settings";
            // 
            // InternalController
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(284, 261);
            this.Controls.Add(this.msToolbar);
            this.Name = "InternalController";
            this.Text = "InternalController";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.InternalController_FormClosing);
            this.msToolbar.ResumeLayout(false);
            this.msToolbar.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private MenuStrip msToolbar;
        public ToolStripMenuItem miHelp;
        public ToolStripMenuItem cmdShowVersion;
        public ToolStripSeparator toolStripMenuItem1;
        public ToolStripMenuItem cmdChecksoftwareUpdates;
        public ToolStripMenuItem cmdCheckDeviceUpdates;
        public ToolStripMenuItem menuSettings;
        private ToolStripMenuItem miMenu;
        private ToolStripMenuItem menuAdvancedView;
        private ToolStripMenuItem miTools;
        private ToolStripMenuItem cmdAdvancedView;
        private ToolStripMenuItem cmdSettings;
        public ToolStripSeparator toolStripSeparator1;
        #endregion
    }
}
