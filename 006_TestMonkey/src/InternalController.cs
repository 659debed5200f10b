/*
 * Runs the controller form behind the device selection screen. At start-up it reads the
 * command-line arguments, prepares the debug log, the tray icon and the module loader, and waits
 * for access control. After that it turns a physical or demo device picked on the selection screen
 * into a module interface shown on a Breaker, Mux or Power main screen. Open main screens live in
 * mOpenMainScreens, which is changed under mOpenScreensLock and is usually copied to an array
 * before it is walked, because closing a screen re-enters ChildForm_Closed and edits the list.
 * Device timeouts, connection changes and access-control events are passed on to the open screens.
 * An exception reported with a null form shuts the whole application down.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Resources;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Reflection;
using System.IO;
using Renmeza.Support;
using Renmeza.Torridon.LookAndFeel;
using Renmeza.Torridon.ModuleSelector;
using Renmeza.Torridon.Devices;
using Renmeza.Torridon.StandardModules;
using System.Diagnostics;
using System.Linq;
using Renmeza.Torridon.Controls;

namespace TestMonkey
{
    /// <summary>
    /// Controller form that owns the menu strip and every open main screen. Each main screen is
    /// given this controller when it is created, so logging, exception handling and reconnection
    /// come back through here.
    /// </summary>
    public class InternalController : ControllerAbstract
    {
        /// <summary>
        /// Main screens currently shown, one per opened device. Additions and removals happen under
        /// mOpenScreensLock. Readers copy the list inside the lock and then work on the copy,
        /// because closing a screen re-enters ChildForm_Closed, which removes it from this list.
        /// </summary>
        private List<AbstractMainScreen> mOpenMainScreens;
        /// <summary>
        /// Config headers in the order LoadDemoDevices last read them. Each demo device's
        /// IndexOfRelatedDevice entries are positions in this list, so it must not be refilled or
        /// reordered between building the demo list and DemoDeviceSelected reading it.
        /// </summary>
        private List<ConfigHeaderInfo> mAvailableDemoDevices;      

        /// <summary>
        /// Loader for both the executable's Config folder and the common app-data folder. It
        /// creates both real and demo module interfaces, and it is rebuilt after an import so that
        /// newly copied files are seen.
        /// </summary>
        private ModuleLoader mLoader;
        /// <summary>
        /// The executable's folder plus Config, with a trailing separator; set once in the
        /// constructor.
        /// </summary>
        private String mConfigFilePath;
        /// <summary>
        /// Full path of this run's debug log, or null when the log could not be opened.
        /// cmdShowDebugLog_Click relies on that null to report the log as missing.
        /// </summary>
        private String mDebugLogPath;

        /// <summary>
        /// Open writer for the debug log. It is null when SetupLogging failed, and then
        /// StoreLogLine writes nothing. It is closed in InternalController_FormClosing.
        /// </summary>
        private StreamWriter mLogFile;
        /// <summary>
        /// Tray icon kept hidden until StoreLogLine records an error line. Clicking its balloon
        /// opens the debug log.
        /// </summary>
        public NotifyIcon mNotifyApp;

        /// <summary>
        /// Set when the user picks the CancelScan choice in the disconnection box. The polling loop
        /// in TryToReconnect reads it, cancels the worker and clears it again.
        /// </summary>
        private Boolean mCancelScan;

        /// <summary>
        /// Wait window shown while the access-control server connects. It stays null when access
        /// control is not enabled, and then the wait for a server connection is skipped.
        /// </summary>
        private Form serverConnectForm;

        private delegate void DisplayDisconnectMessageDelegate(AbstractMainScreen Sceen);

        #region WindowsDesignerGenerated

        /// <summary>
        /// Runs the whole start-up in one try block: arguments, event hooks, field defaults, tray
        /// icon, config path, log file, module loader, device lists and, last, access control. Any
        /// exception is traced and shown in a message box, and the constructor still returns.
        /// Fields set after the failing step keep their defaults.
        /// </summary>
        public InternalController()
        {
            Trace.TraceInformation("InternalController.InternalController(), Constructor started");

            try
            {
                //Check if we are started with a URL to connect to
                string[] args = Environment.GetCommandLineArgs();
                // Only the first argument after the executable name decides the mode. One starting
                // with the renmeza: scheme is handed to parseURLArgs as a URL; anything else sends
                // the whole argument array to parseCommandLineArgs. With no extra argument neither
                // parser runs.
                if(args.Length >= 2)
                {
                    if(args[1].StartsWith("renmeza:"))
                    {
                        parseURLArgs(args[1]);
                        String FullController = "url:" + args[1];
                    }
                    else
                    {
                        parseCommandLineArgs(args);
                        String FullController = "cmdLine: " + args.Length+" ";
                    }
                }

                // Subscribed before the access-control service is started further down, so events
                // raised during its start-up already reach AccessControllerEvent.
                ControllerAbstract.ExternalAccessControl.AccessControllerEvent += this.AccessControllerEvent;

                mOpenMainScreens = new List<AbstractMainScreen>();
                mAvailableDemoDevices = new List<ConfigHeaderInfo>();
                // Help file path that cmdManual_Click later hands to ShowHelp.
                this.mHelpNamespace = ".\\\\TestMonkey2.chm";
                this.mDebugLogPath = null;
                this.mSettingsScreenIsActive = false;
                // Rescans on device change are on by default. PhysicalDeviceSelected and
                // DemoDeviceSelected switch them off while a device is being opened and turn them
                // back on afterwards.
                this.mRescanOnChange = true;
                this.mCancelScan = false;
                // The selection screen is titled, and LAN search and bootloader switching are
                // turned off, before any device list is loaded.
                mSelectionScreen.Title = "TestMonkey";
                mSelectionScreen.AllowLanPicSearch = false;
                mSelectionScreen.AllowBootloadSwitch = false;
                // Every choice the user makes in a disconnection box comes back through
                // DisconnectionMessages_ResultRecieved.
                mDisconnectionMessages.ResultRecieved += new ModuleDiconnectedMessageBoxHandler.MessageBoxClosedHandler(DisconnectionMessages_ResultRecieved);

                SettingsScreen.LoadConnectionPreferences();

                //Populates the list boxes and sets up default final column
                mSelectionScreen.LoadPhysicalDeviceColumnSettings();
                mSelectionScreen.LoadDemoDeviceColumnSettings();
                // The selection screen's advanced mode follows the value held in the base class;
                // cmdAdvancedView_Click toggles all of them together later.
                mSelectionScreen.AdvancedMode = mAdvancedMode;

                //Sets up an icon to notify of any unexpected activity
                mNotifyApp = new NotifyIcon();
                mNotifyApp.Text = "TestMonkey";
                mNotifyApp.Icon = Properties.Resources.TestMonkey;
                mNotifyApp.BalloonTipTitle = "Everyghing is fine";
                mNotifyApp.BalloonTipText = "Nothing to worry about here!";
                mNotifyApp.BalloonTipIcon = ToolTipIcon.Error;
                mNotifyApp.Text = "TestMonkey - Errors";
                // The icon stays hidden until StoreLogLine records an error line and makes it
                // visible.
                mNotifyApp.Visible = false;
                mNotifyApp.BalloonTipClicked += new EventHandler(mNotifyModUpdate_BalloonTipClicked);

                // The config folder is the executable's folder plus "Config", with the trailing
                // separator kept. Example: "...\bin\App.exe" gives "...\bin\Config\".
                String ExeLocation = Assembly.GetExecutingAssembly().Location;
                Int32 LastSlash = ExeLocation.LastIndexOf(System.IO.Path.DirectorySeparatorChar);
                ExeLocation = ExeLocation.Substring(0, LastSlash);
                ExeLocation += System.IO.Path.DirectorySeparatorChar + "Config" + System.IO.Path.DirectorySeparatorChar;
                this.mConfigFilePath = ExeLocation;

                //Initialize the debug log file
                this.mLogFile = this.SetupLogging();

                if (this.mLogFile == null)
                {
                    MessageBox.Show("Log file is already open or application is not\npermitted to write to it.\n\nErrors will not be logged to file", "Log file did not open", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }

                //Load all the decoding configs
                mLoader = new ModuleLoader(this.mConfigFilePath, Application.CommonAppDataPath);

                // Loader errors are joined, one per line, into a single message box. A null or
                // empty list shows nothing, and start-up continues either way.
                List<String> loadErrors = mLoader.Errors;
                if (loadErrors != null && loadErrors.Count > 0)
                {
                    String errorStr = "";
                    foreach (String load in loadErrors)
                    {
                        errorStr += load + "\n";
                    }
                    MessageBox.Show(errorStr, "Errors found during init of module loader", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }

                Trace.TraceInformation("InternalController.InternalController(), SCAN STARTED on init");
             
                // Sub-devices are listed, devices with incomplete information are hidden, and
                // other applications may be opened from the selection screen.
                mSelectionScreen.AllowSubDevices = true;
                mSelectionScreen.AllowIncompleteDevices = false;
                mSelectionScreen.CanOpenOtherApplications = true;

                //Populate demo devices and scan for devices
                mSelectionScreen.LoadDemoDeviceColumnSettings();
                mSelectionScreen.LoadPhysicalDeviceList();

                // Blocks here, while still pumping messages, until access control has initialised
                // and, when it is enabled, until the server has answered or failed.
                this.StartAccessControl();
                
                // A device named on the command line gets a centred splash screen unless the
                // server connection failed; PhysicalDeviceSelected closes that splash again. When
                // there is no such device, or the connection failed, the application is stopped
                // only if access control requires an exit.
                if (!ControllerAbstract.ExternalAccessControl.ServerConnectFail && this.commandLineDevice != null)
                {
                    // Centre of the primary screen; for example, a 1920 by 1080 display gives the
                    // point (960, 540).
                    commandLineDevice.splashScreen = new SyncSplash(new System.Drawing.Point(Screen.PrimaryScreen.Bounds.Width / 2, Screen.PrimaryScreen.Bounds.Height / 2));
                    commandLineDevice.splashScreen.Show();
                }
                else if (this.AccessControlRequiresExit)
                {
                    Trace.TraceInformation("InternalController.InternalController(), UpdateCheck, ordering application exit on access control exit");
                    this.Stop();
                }
            }
            catch (Exception ex)
            {
                Trace.TraceInformation("InternalController.InternalController(),Exception: " + ex.Message);
                MessageBox.Show("Crashed while setting up InternalController.\n" + ex.Message, "Screen Setup Failure", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            Trace.TraceInformation("InternalController.InternalController(), Constructor complete");
        }

        /// <summary>
        /// Starts the access-control service and, only when the service asks for a server check,
        /// waits for the server in ConnectToAccessControlServer. Exceptions are traced and
        /// swallowed, so start-up carries on without access control in that case.
        /// </summary>
        private void StartAccessControl()
        {
            try
            {
                ControllerAbstract.ExternalAccessControl.Start();

                if (ControllerAbstract.ExternalAccessControl.AccessControlCheckServer)
                {
                    ConnectToAccessControlServer();
                }
            }
            catch (Exception e)
            {
                Trace.TraceInformation("InternalController.StartAccessControl, Exception:" + e.Message);
            }
        }

        /// <summary>
        /// Waits on the UI thread for access control to finish initialising and, when the wait
        /// window was shown, for the server to connect or fail. Each loop sleeps 100 ms and then
        /// pumps messages, so the wait window repaints and its Exit button can be clicked. The
        /// loops end only when those flags change or the user exits.
        /// </summary>
        private void ConnectToAccessControlServer()
        {
            try
            {
                Trace.TraceInformation("InternalController.ConnectToAccessControlServer, Connecting to server");

                // The wait window is created only when access control is enabled. Without it, the
                // second wait loop below is skipped.
                if (ControllerAbstract.ExternalAccessControl.isAccessControlEnabled())
                {
                    Trace.TraceInformation("InternalController.ConnectToAccessControlServer, access control is enabled");

                    serverConnectForm = ServerConnectForm();
                    serverConnectForm.Show();
                }

                while (!ControllerAbstract.ExternalAccessControl.InitialisationComplete)
                {
                    System.Threading.Thread.Sleep(100);
                    System.Windows.Forms.Application.DoEvents();
                }

                if (serverConnectForm != null)
                {
                    while (!ControllerAbstract.ExternalAccessControl.isServerConnected && !ControllerAbstract.ExternalAccessControl.ServerConnectFail)
                    {
                        System.Threading.Thread.Sleep(100);
                        System.Windows.Forms.Application.DoEvents();
                    }

                    // Closed once the server answers or the connection fails. The constructor
                    // reads the same flags afterwards to decide whether to show a splash or stop.
                    serverConnectForm.Close();
                }
            }
            catch (Exception e)
            {
                Trace.TraceInformation("InternalController.ConnectToAccessControlServer, Exception: " + e.Message);
            }
        }

        /// <summary>
        /// Builds the wait window without showing it: a label, the server address in a read-only
        /// box, a marquee progress bar and an Exit button. Sizes are in pixels on a 300 by 200
        /// form.
        /// </summary>
        private Form ServerConnectForm()
        {
            Form popupForm = new Form();

            popupForm.Width = 300;
            popupForm.Height = 200;
            popupForm.StartPosition = FormStartPosition.CenterScreen;
            popupForm.Text = "Please Wait...";


            //Label text
            popupForm.Controls.Add(new Label() { Text = "Connecting to Access Control Server", AutoSize = true, Left = 10, Top = 25 });

            //Server URL
            TextBox textbox = new TextBox();
            textbox.Text = ControllerAbstract.ExternalAccessControl.AccessControlServerURL;
            textbox.Left = 10;
            textbox.Top = 60;
            textbox.ReadOnly = true;
            // The width is the form width less 30, so 270 on the 300-pixel form; the progress bar
            // below uses the same width.
            textbox.Width = popupForm.Width - 30;
            popupForm.Controls.Add(textbox);

            //progress bar
            ProgressBar progressbar = new ProgressBar();
            progressbar.Style = ProgressBarStyle.Marquee;
            progressbar.MarqueeAnimationSpeed = 40;
            progressbar.Anchor = AnchorStyles.Left;
            progressbar.Width = popupForm.Width - 30;
            progressbar.Left = 10;
            progressbar.Top = 90;
            popupForm.Controls.Add(progressbar);

            //Exit button
            Button exitButton = new Button();
            exitButton.Text = "Exit";
            // Placed from the form's bottom-right corner. With the default 75 by 23 button this
            // gives Left 175 and Top 127.
            exitButton.Left = popupForm.Width - exitButton.Width - 50;
            exitButton.Top = popupForm.Height - exitButton.Height - 50;
            // Exit ends the whole application, not only the wait. The polling loops in
            // ConnectToAccessControlServer keep pumping messages, so this click is handled while
            // they run.
            exitButton.Click += (sender, e) => 
            {
                Trace.TraceInformation("InternalController.ServerConnectForm, Application user exit (access control prompt)");
                Application.Exit();
            };



            ToolTip loginButtonTip = new ToolTip();
            loginButtonTip.SetToolTip(exitButton, "Stop Waiting and Exit TestMonkey");
            

            popupForm.Controls.Add(exitButton);
            
            return popupForm;
        }

        /// <summary>
        /// Shows the access-control error with user, server, message and extra info, then closes
        /// every open main screen. mKeepControllerOpen is set first, so ChildForm_Closed shows the
        /// selection screen again instead of closing it. The list is copied under the lock because
        /// each Close re-enters ChildForm_Closed, which removes that screen from mOpenMainScreens.
        /// </summary>
        public void PopUserAccesDialog(ControllerAbstract.AccessControllerEventArgs ea)
        {
            MessageBoxButtons button = MessageBoxButtons.OK;

            MessageBox.Show("User: " + ea.userName + Environment.NewLine +
                "Server: " + ea.serverURL + Environment.NewLine + " " + Environment.NewLine +
                ea.message + Environment.NewLine +
                ea.info, "Access Control Error", button, MessageBoxIcon.Error);
            
            mKeepControllerOpen = true;
            List<Form> tempScreens;
            lock (this.mOpenScreensLock)
            {
                tempScreens = new List<Form>(this.mOpenMainScreens);
            }

            foreach (Form screen in tempScreens)
            {
                ((AbstractMainScreen)screen).Close();
            }
        }

        /// <summary>
        /// Handles events from the access-control service. A terminating event first rewrites
        /// ea.info so the dialog says the application will exit, but only when a command-line
        /// device was given or access control requires an exit. In that same case Stop is called
        /// once the dialog is dismissed. Exceptions are traced and ignored.
        /// </summary>
        private void AccessControllerEvent(object sender, ControllerAbstract.AccessControllerEventArgs ea)
        { 
            try
            {
                int currentDevices = mOpenMainScreens.Count();

                if (ea.terminate)
                {
                    if (this.commandLineDevice != null || this.AccessControlRequiresExit)
                    {
                        ea.info = "Application will Exit";
                    }                  
                }

                // InvokeRequired is true when the event arrives on a thread other than the one
                // that created this form. Invoke waits until the dialog has been dismissed, so the
                // terminate check below always runs after the user has seen it.
                if (this.InvokeRequired)
                {
                    this.Invoke(new Action(() =>
                    {
                        PopUserAccesDialog(ea);
                    }));
                }
                else
                {
                    PopUserAccesDialog(ea);
                }

                if (ea.terminate)
                {
                    if (this.commandLineDevice != null || this.AccessControlRequiresExit)
                    {
                        Trace.TraceInformation("InternalController.AccessControllerEvent(), ordering application exit on access control event");
                        this.Stop();
                    }
                }
            }
            catch(Exception e)
            {
                Trace.TraceInformation("InternalController.AccessControllerEvent, Exception: " + e.Message);
            }
        }

        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Top-level strip holding the Tools menu, the Help menu and the right-aligned image menu;
        /// ToolbarItems hands these three entries to the base class as an array.
        /// </summary>
        private MenuStrip msToolbar;
        public ToolStripMenuItem miTools;
        public ToolStripMenuItem cmdImportConfig;
        public ToolStripMenuItem cmdOpenTerminal;
        public ToolStripMenuItem cmdOpenUpdater;
        public ToolStripSeparator toolStripMenuItem3;
        public ToolStripMenuItem cmdShowDebugLog;
        public ToolStripMenuItem miHelp;
        public ToolStripMenuItem cmdManual;
        public ToolStripMenuItem cmdShowVersion;
        public ToolStripSeparator toolStripMenuItem1;
        public ToolStripMenuItem cmdChecksoftwareUpdates;
        public ToolStripMenuItem cmdCheckDeviceUpdates;
        public ToolStripMenuItem miMenu;
        /// <summary>
        /// The demo-list and Advanced View commands each appear twice, once in the image menu and
        /// once in the Tools menu. Check_DemoListToggle, Check_AdvancedMode and
        /// EnableAdvancedOption keep each pair in the same state.
        /// </summary>
        public ToolStripMenuItem menuDeviceListToggle;
        public ToolStripSeparator toolStripSeparator1;
        private ToolStripMenuItem menuAdvancedView;
        public ToolStripMenuItem menuSettings;
        private ToolStripMenuItem cmdDeviceListToggle;
        public ToolStripSeparator toolStripSeparator3;
        private ToolStripMenuItem cmdAdvancedView;
        public ToolStripSeparator toolStripSeparator2;
        public ToolStripSeparator toolStripSeparator4;
        private ToolStripMenuItem cmdSettings;
        #endregion

        #region WindowsDesignerExtensionMethods

        /// <summary>
        /// Checks a physical device and builds its module interface, returning null whenever it
        /// cannot. The checks run in this order: already open in this program, part number
        /// containing '?', firmware below 3.5, firmware number containing one of the listed
        /// numbers, and only then opening the connection and looking up a config. Every failure
        /// after the first two ends in one error box.
        /// </summary>
        private ITorridonBaseModule CreateModule(AttachedDevice Device)
        {
            if (this.FindDeviceOpenScreen(Device) != -1)
            {
                MessageBox.Show("This Device is already open using this method of communication", "Unable to display Module", MessageBoxButtons.OK);
                return null;
            }

            String errorMessage = "";
            // A '?' anywhere in the part number blocks the connection outright, before the
            // firmware is looked at.
            if(Device.IdentityInfo.PartNumber.IndexOf('?') != -1)
            {
                MessageBox.Show("Renmeza can give you a serial number for you module\nThis will allow for easier tracking of faulty modules\nContact support@vendor.example", "Module is not serial numbered", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return null;
            }
            else if (Device.IdentityInfo.FirmwareVer < (decimal)3.5)
            {
                errorMessage = "The selected device has old firmware, please update to v3.5 or higher\nPlease contact support@vendor.example for details";
            }
            else if(Device.IdentityInfo.FirmwareNumber.Contains("1580") || Device.IdentityInfo.FirmwareNumber.Contains("1537") || Device.IdentityInfo.FirmwareNumber.Contains("1539"))
            {
                errorMessage = "You selected a PoE/LAN controller, not the actual module.  Please select a valid Torridon module.";
            }
            else
            {
                try
                {
                    //Open a connection to the device by any means
                    if (Device.OpenConnection())
                    {
                        //Try to find a config by part number or firmware and FPGA
                        ITorridonBaseModule Newmod = CreateModuleForDevice(Device);

                        //Check - if its not null we created the device OK
                        if (Newmod != null)
                        {
                            return Newmod;
                        }
                        //Otherwise
                        else
                        {
                            //If not, define the correct error message to display
                            if(mLoader.ConfigMatches == 0)
                            {
                                errorMessage = "Unable to find a valid configuration file\nYou probably need to update TestMonkey:\nwww.vendor.example/downloads\n\n" +
                                    "Any problems, then please contact support@vendor.example stating:\nSerial Number (Found on the module label)\nFW+CPLD version (Found on the TestMonkey connection screen)";
                            }
                            else
                            {
                                errorMessage = "The module you have selected is not supported by TestMonkey for direct control\nFor HD PPM Modules, please download Power Studio from www.vendor.example";                                
                            }

                            //Clean up the device connection
                            Device.CloseConnection();
                        }                        
                    }
                    else
                    {
                        errorMessage = "Failed to open a connection\n\nDevice may not be ready yet";
                    }
                }
                catch (Exception e)
                {
                    // A null form makes ExceptionThrown treat this as fatal: it closes every
                    // screen and exits the application.
                    this.ExceptionThrown(null, e);
                }
            }

            //Error popup to the user if required
            if (errorMessage != "")
            {
                // Reached only when a later check or the connection step set a message. After an
                // exception the message is still empty, and the method falls through to the same
                // null result.
                MessageBox.Show(errorMessage, "Error Initializing module");
                return null;
            }
            return null;            
        }

        //Store an entry to the log file
        internal void StoreLogLine(String Text, CommsLogLine_Type Type)
        {
            try
            {
                if (this.mLogFile != null)
                {
                    // Each line is tab-separated as local time, line type, then text. For example,
                    // opening a module writes the time, a tab, Control, a tab, then OPEN MODULE:
                    // and the module name.
                    String newLine = DateTime.Now.ToString() + "\t" + Type.ToString() + "\t" + Text;
                    this.mLogFile.WriteLine(newLine);
                    // Only failed requests and error responses are flushed at once; other lines
                    // stay buffered until a later flush or the close in
                    // InternalController_FormClosing. These two types also show the tray balloon
                    // for 3000 ms, with the type and text as its body.
                    if (Type == CommsLogLine_Type.Response_Error || Type == CommsLogLine_Type.Request_Failed)
                    {
                        this.mLogFile.Flush();
                        this.mNotifyApp.Icon = TestMonkey.Properties.Resources.TestMonkey;
                        this.mNotifyApp.BalloonTipTitle = "Control Error Ocurred";
                        this.mNotifyApp.BalloonTipText = Type.ToString() + "\n\n" + Text;
                        this.mNotifyApp.BalloonTipIcon = ToolTipIcon.Error;
                        this.mNotifyApp.Visible = true;
                        this.mNotifyApp.ShowBalloonTip(3000);
                    }
                }
            }
            catch (Exception e)
            {
                // Logging failures are only traced, so they never reach the caller.
                Trace.TraceInformation("InternalController.StoreLogLine, Exception:" + e.Message);
            }
        }

        /// <summary>
        /// Finds where a config version belongs in a demo device's parallel lists, which are kept
        /// highest first: by firmware, then FPGA, then hardware revision when both revisions parse
        /// as decimals. Returns -1 when the loop reaches an entry with the same firmware, FPGA and
        /// hardware; otherwise it returns the insertion index, or the list length to append.
        /// Example: firmware list [4.0, 3.5] and a new 3.8 gives index 1, so the list becomes [4.0,
        /// 3.8, 3.5].
        /// </summary>
        private int FindVersionListPosition(AttachedDemoDevice Device, decimal Firmware, decimal Fpga, string Hardware)
        {
            try
            {
                for (int i = 0; i < Device.Versions.Count; i++)
                {
                    // If found, return -1 to show that it is already present
                    if (Firmware == Device.FirmwareNumbers[i] && Fpga == Device.FpgaNumbers[i] && Hardware == Device.HardwareNumbers[i])
                    {
                        return -1;
                    }

                    // Find the firmware number
                    if (Firmware > Device.FirmwareNumbers[i])
                    {
                        return i;
                    }
                    else if (Firmware == Device.FirmwareNumbers[i])
                    {
                        if (Fpga > Device.FpgaNumbers[i])
                        {
                            return i;
                        }
                        else if (Fpga == Device.FpgaNumbers[i])
                        {
                            decimal newRev;
                            try
                            {
                                // A new revision that is not a number cannot be ranked against
                                // this entry, so the loop moves on. If no later entry ranks lower,
                                // the version is appended at the end.
                                newRev = Convert.ToDecimal(Hardware);
                            }
                            catch
                            {
                                continue;
                            }
                            decimal compareRev;
                            try
                            {
                                // An existing entry whose revision is not a number is placed after
                                // a numeric new revision, so numeric revisions sort ahead of named
                                // ones.
                                compareRev = Convert.ToDecimal(Device.HardwareNumbers[i]);
                            }
                            catch
                            {
                                //Must be a real number
                                return i;
                            }
                            // Example: with firmware and FPGA equal and stored revisions "2" then
                            // "1", a new "1.5" passes entry 0 and stops at index 1.
                            if (newRev > compareRev)
                            {
                                return i;
                            }
                        }
                    }
                }
            }
            catch(Exception e)
            {
                // Any exception is traced, and the method falls through to appending the version
                // at the end.
                Trace.TraceInformation("InternalController.FindVersionListPosition, Exception: " + e.Message);
            }

            return Device.Versions.Count;
        }

        /// <summary>
        /// Returns every position of Deliminator in str, measured in the original string. It
        /// repeatedly cuts the string after each hit and adds a running offset. Example: ' ' in "a
        /// b c" finds index 1, the offset becomes 2, then index 1 again in "b c" gives 3, so the
        /// result is [1, 3]. A string without the character gives an empty array.
        /// </summary>
        private int[] AllIndexesOf(char Deliminator, string str)
        {
            // Used to find all spaces in a string, and their position
            List<int> Indexes = new List<int>();
            int OriginalOffset = 0;
            while (str.Contains(Deliminator))
            {
                int index = str.IndexOf(Deliminator);
                Indexes.Add(OriginalOffset + index);
                OriginalOffset += index + 1;
                str = str.Substring(index + 1);
            }
            return Indexes.ToArray();
        }

        /// <summary>
        /// Opens the debug log in the common app-data folder, named DebugLog_ plus the start time
        /// as day, unpadded month, four-digit year, then hours, minutes and seconds. A new file
        /// gets a header and is flushed at once. A file that already exists under that name is
        /// shrunk when it is over 3,000,000 bytes and then appended to. Any failure returns null
        /// and clears mDebugLogPath, and the constructor then tells the user.
        /// </summary>
        private StreamWriter SetupLogging()
        {
            StreamWriter LocalLogFile = null;
            Random RandomGenerator = new Random();

            try
            {
                this.mDebugLogPath = System.IO.Path.Combine(Application.CommonAppDataPath, "DebugLog_" + DateTime.Now.ToString("dd-M-yyyy--HH-mm-ss") + ".txt");
                if (!File.Exists(mDebugLogPath))
                {
                    // Created fresh, with append set to false, because no file of that name exists
                    // in this branch.
                    LocalLogFile = new StreamWriter(mDebugLogPath, false);
                    LocalLogFile.WriteLine("BEGIN LOG - " + DateTime.Now.ToString());
                    LocalLogFile.WriteLine(" ");
                    LocalLogFile.WriteLine(" ");
                    LocalLogFile.Flush();
                }
                else
                {
                    //Remove old file then rewrite it if the log file grows above 3MB
                    if (new FileInfo(this.mDebugLogPath).Length > 3000000)
                        ShrinkFile(this.mDebugLogPath);

                    // Opened with append set to true, so new lines go after whatever ShrinkFile
                    // left.
                    LocalLogFile = new StreamWriter(mDebugLogPath, true);
                }
            }
            catch (Exception)
            {
                this.mDebugLogPath = null;
                LocalLogFile = null;
            }
            return LocalLogFile;
        }

        /// <summary>
        /// Skips the first 20,000 lines with a reader and writes the remainder back over the same
        /// file; a file with fewer lines leaves nothing to write. Exceptions are traced and not
        /// rethrown.
        /// </summary>
        static void ShrinkFile(string file)
        {
            try
            {
                using (StreamReader Reader = new StreamReader(file))
                {
                    for (Int32 i = 0; i < 20000; i++)
                    {
                        Reader.ReadLine();
                    }
                    using (StreamWriter Writer = new StreamWriter(file, false))
                    {
                        Writer.Write(Reader.ReadToEnd());
                    }
                }
            }
            catch (System.Exception e)
            {
                Trace.TraceInformation("InternalController.ShrinkFile, Exception:" + e.Message);
            }
        }

        /// <summary>
        /// Returns the position of the open main screen whose module uses this exact device object
        /// (reference equality), or -1 if none does. The search runs on a snapshot taken under the
        /// lock, so the index refers to the list as it was at that moment. An exception is traced
        /// and also gives -1.
        /// </summary>
        private Int32 FindDeviceOpenScreen(AttachedDevice Device)
        {
            try
            {
                AbstractMainScreen[] ScreenCache;
                lock (mOpenScreensLock)
                {
                    ScreenCache = new AbstractMainScreen[this.mOpenMainScreens.Count];
                    this.mOpenMainScreens.CopyTo(ScreenCache);
                }

                for (Int32 i = 0; i < ScreenCache.Length; i++)
                {
                    if (ScreenCache[i].Module.Device == Device)
                    {
                        return i;
                    }
                }
            }
            catch(Exception e)
            {
                Trace.TraceInformation("InternalController.FindDeviceOpenScreen, Exception:" + e.Message);
            }
            return -1;
        }

        /// <summary>
        /// Shows the shared disconnection box for a screen only when that screen reports itself
        /// disconnected. The user's answer comes back through DisconnectionMessages_ResultRecieved.
        /// </summary>
        internal void DisplayDisconnectMessage(AbstractMainScreen Screen)
        {
            if (!Screen.Connected)
            {
                this.mDisconnectionMessages.ShowException(Screen,
                    "The device you are using is no longer responding", "Module Error", 0);
            }
        }

        /// <summary>
        /// Attaches the timeout handler, then asks the loader for the module interface. Removing
        /// the handler before adding it keeps exactly one subscription even when the same device is
        /// opened again, so a timeout reaches Device_Timeout once.
        /// </summary>
        internal ITorridonBaseModule CreateModuleForDevice(AttachedDevice Device)
        {
            Device.DeviceTimeout -= this.Device_Timeout;
            Device.DeviceTimeout += this.Device_Timeout;
            return this.mLoader.CreateModuleInterface(Device);
        }

        /// <summary>
        /// A module whose command timed out has stopped answering: the link is closed and its screen
        /// handles it as a lost connection (tries to reopen it, then shows the disconnect choices).
        /// </summary>
        private void Device_Timeout(object sender, EventArgs e)
        {
            AttachedDevice Device = (AttachedDevice)sender;
            Device.CloseConnection();
            // The device's own target is reported as the single lost connection, through the same
            // screen notification used for other lost connections.
            this.InformWindowsOfLostConnections(Device, new List<EnumeratedDeviceTarget> { Device.DeviceTarget });
        }

        /// <summary>
        /// Closes the pending disconnection box for this screen; InternalController_FormClosing
        /// passes null here.
        /// </summary>
        public void CloseDisconnectMessage(AbstractMainScreen Screen)
        {
            this.mDisconnectionMessages.Abort(Screen);
        }

        /// <summary>
        /// Rebuilds the demo device list from the loader's config headers. Each config may name
        /// several devices: one demo device is made per distinct part number, and each further
        /// config for the same part number adds a version entry. A demo device keeps five parallel
        /// lists (version text, firmware, FPGA, hardware revision and config index) that must stay
        /// the same length and order, because DemoDeviceSelected looks up the text and reads the
        /// config index at the same position.
        /// </summary>
        public override List<AttachedDemoDevice> LoadDemoDevices()
        {
            List<ConfigHeaderInfo> Configs;
            List<AttachedDemoDevice> Devices = new List<AttachedDemoDevice>();
            List<String> PartNumbers = new List<String>();

            try
            {
                Configs = this.mLoader.GetConfigFileDetails();
                // Cleared and refilled in the same order as Configs, so right after a config is
                // added its index here equals the count minus one.
                this.mAvailableDemoDevices.Clear();
                if (Configs != null && Configs.Count > 0)
                {
                    foreach (ConfigHeaderInfo Config in Configs)
                    {
                        this.mAvailableDemoDevices.Add(Config);

                        //Check if the serial number is already in this list
                        List<String> PNs = Config.DeviceNumbers;
                        for (Int32 j = 0; j < PNs.Count; j++)
                        {
                            String PN = PNs[j];
                            //Create our new device
                            AttachedDemoDevice NewDevice = new AttachedDemoDevice();
                            // ToStringMode 1 sets the text that ToString(j) returns. That text is
                            // compared against PartNumbers, which holds part numbers from
                            // PartAndRevision, so versions merge only when the two match.
                            Config.ToStringMode = 1;

                            //Find the device with the same part number as this one
                            int DevIndex = PartNumbers.IndexOf(Config.ToString(j));

                            //If its a new device, set up the config details
                            if (DevIndex == -1)
                            {
                                //Set up
                                NewDevice.Type = Config.DeviceDescription;
                                NewDevice.Versions = new List<String>();
                                NewDevice.IndexOfRelatedDevice = new List<Int32>();
                                NewDevice.FirmwareNumbers = new List<decimal>();
                                NewDevice.FpgaNumbers = new List<decimal>();
                                NewDevice.HardwareNumbers = new List<String>();
                                string revision;
                                decimal Firmware = Config.MinFirmwareRequired;
                                // The upper part of the minimum FPGA version is the value that is
                                // compared and shown; a zero leaves FPGA out of the version text.
                                decimal Fpga = (decimal)Config.MinFpgaRequired.VersionUpper;
                                Config.PartAndRevision(out NewDevice.PartNumber, out revision, j);
                                string Versions = "";
                                // Example: firmware 3.5, FPGA 2 and revision B give "FW: 3.5,
                                // FPGA: 2, HW: B"; with FPGA 0 the text is "FW: 3.5, HW: B".
                                if (Fpga > 0)
                                {
                                    Versions = "FW: " + Firmware.ToString() + ", FPGA: " + Fpga.ToString() + ", HW: " + revision;
                                }
                                else
                                {
                                    Versions = "FW: " + Firmware.ToString() + ", HW: " + revision;
                                }
                                NewDevice.FirmwareNumbers.Add(Firmware);
                                NewDevice.FpgaNumbers.Add(Fpga);
                                NewDevice.HardwareNumbers.Add(revision);
                                NewDevice.Versions.Add(Versions);
                                // Index of the config just added to mAvailableDemoDevices;
                                // DemoDeviceSelected uses it to create the demo module.
                                NewDevice.IndexOfRelatedDevice.Add(this.mAvailableDemoDevices.Count - 1);
                                Devices.Add(NewDevice);
                                PartNumbers.Add(NewDevice.PartNumber);
                            }
                            //If its an existing device, add to the firmware list        
                            else
                            {
                                //Create the firmware list
                                NewDevice.Versions = new List<String>();
                                decimal Firmware = Config.MinFirmwareRequired;
                                decimal Fpga = (decimal)Config.MinFpgaRequired.VersionUpper;
                                string revision;
                                Config.PartAndRevision(out NewDevice.PartNumber, out revision, j);

                                //Find the predefined position this device version should fit in the list
                                Int32 NewPos = FindVersionListPosition(Devices[DevIndex], Firmware, Fpga, revision);

                                //If the version wasnt already in the list, add a new one
                                if (NewPos > -1)
                                {
                                    //Set up text
                                    string Versions = "";
                                    if (Fpga > 0)
                                    {
                                        Versions = "FW: " + Firmware.ToString() + ", FPGA: " + Fpga.ToString() + ", HW: " + revision;
                                    }
                                    else
                                    {
                                        Versions = "FW: " + Firmware.ToString() + ", HW: " + revision;
                                    }
                                    // All five lists get the insert at the same index to keep them
                                    // aligned. Missing one would pair the text the user picks with
                                    // the wrong config.
                                    Devices[DevIndex].FirmwareNumbers.Insert(NewPos, Firmware);    //This is for sorting
                                    Devices[DevIndex].FpgaNumbers.Insert(NewPos, Fpga);            //This is for sorting
                                    Devices[DevIndex].HardwareNumbers.Insert(NewPos, revision);    //This is for sorting
                                    Devices[DevIndex].Versions.Insert(NewPos, Versions);
                                    Devices[DevIndex].IndexOfRelatedDevice.Insert(NewPos, this.mAvailableDemoDevices.Count - 1);
                                }
                            }
                        }
                    }
                }
                else
                {
                    // A null or empty config list shows this error and returns an empty device
                    // list.
                    MessageBox.Show("No config files were found to load!", "Failed to populate demo list", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            catch (Exception e)
            {
                // An exception part way through shows its message and returns the devices built
                // before it.
                MessageBox.Show("Exception:\n" + e.Message, "Failed to populate demo list", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            return Devices;
        }

        /// <summary>
        /// Turns a device chosen in the physical list into an open main screen. The checks run in
        /// order: enclosure, array controller, bootloader mode, allowed connection type, already
        /// open, changing connection type, identifying incomplete devices, bootloader mode again,
        /// incomplete serial or firmware, then module creation. Every early return inside the try
        /// still reaches the finally block, which brings the selection screen forward and reloads
        /// the physical list when no screen was opened.
        /// </summary>
        public override void PhysicalDeviceSelected(AttachedDevice Device, EnumeratedDeviceTarget.CommsType ConnectionType)
        {
            //Get the description of the comms type the user now wants to connect to
            String ConnectionDesc = EnumHandler.GetDescriptionFromEnum(ConnectionType);
            AbstractMainScreen NewScreen = null;
            ScreenType st = ScreenType.SelectorScreen;

            // Turned off so that a device-change rescan does not run while this connection is
            // being set up. It is restored in the finally block, or directly on the refused-access
            // path.
            this.mRescanOnChange = false;

            //If tthe splash screen is open close it
            if (this.commandLineDevice != null && this.commandLineDevice.splashScreen != null)
            {
                this.commandLineDevice.splashScreen.Close();
                this.commandLineDevice.splashScreen = null;
            }

            // A module behind an array controller reached over Ethernet must first be registered
            // with access control. A splash is shown and messages are pumped once so it paints,
            // then the call waits for access. A refusal returns before the try block, so this path
            // restores the selection screen, reloads the list and turns rescans back on itself.
            if (ExternalAccessControl.isAccessControlEnabled() && Device.ConnectionType == Device_ConnectionType.ArrayController && Device.ParentDevice.DeviceTarget.EthernetPath != null)
            { 
                SyncSplash splashScreen = new SyncSplash(new System.Drawing.Point(Screen.PrimaryScreen.Bounds.Width / 2, Screen.PrimaryScreen.Bounds.Height / 2));
                splashScreen.Show();
                Application.DoEvents();

                bool regDeviceRes = ExternalAccessControl.RegisterDeviceAndWaitAccess(Device.ParentDevice.IdentityInfo.SerialNumber,
                    Device.ParentDevice.DeviceTarget.EthernetPath, Device.IdentityInfo.SerialNumber, Device.DeviceTarget.Address);

                splashScreen.Close();

                if (!regDeviceRes)
                {
                    this.mSelectionScreen.BringToFront();
                    this.mSelectionScreen.LoadPhysicalDeviceList();
                    this.mRescanOnChange = true;
                    return;
                }
            }

            try
            {
                //Stop the device locator scanning so we dont mix comms on the connection we are useing
                this.mSelectionScreen.StopScanning(false);

                //Dont allow connection to enclosures - their serial numbers are blank and comms focused on sub modules anyway
                if (Device.IsEnclosure)
                {
                    MessageBox.Show("Enclosures cannot be connected to, please select one of its child devices to connect to", "Unable to connect to Array Controller", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }

                //Dont allow connection to a PPM controller
                if (Device.IsController)
                {
                    MessageBox.Show("TestMonkey doesn't support connection to an array controller.\n\n" +
                        "To update Firmware please use Torridon Updater.\n" +
                        "To access a module within the array controller, please select the module itself from the list of devices found within the array controller", 
                        "Unable to open Array Controller", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }

                //Dont allow connection to a device in Boot mode
                if (Device.DeviceMode == Device_Mode.BootloaderMode)
                {
                    MessageBox.Show("TestMonkey desn't support connection to Modules in Bootloader mode.\n\nPut " +
                        Device.IdentityInfo.PrimarySerialNumber + " back into Run Mode and try again", "Unable to connect to Module in Booload Mode", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }

                //Check that the user has allowed this connection type
                if (!this.mSelectionScreen.ConnectionsAllowed.Contains(ConnectionType))
                {
                    MessageBox.Show("User Settings do not allow " + ConnectionDesc + " connections.\n\nTo change this, go to " +
                        "Help->Settings->Enable/Disable Connection Options",
                        "Unable to open Module", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }

                //Check to see if this device already has an open connection aimed at it, dont allow a second one from this software
                Int32 ExistingScreenIndex = FindDeviceOpenScreen(Device);
                if (ExistingScreenIndex > -1)
                {
                    // Selecting a device that is already open just brings its screen forward. The
                    // finally block then also brings the selection screen forward and reloads its
                    // list.
                    this.mOpenMainScreens[ExistingScreenIndex].BringToFront();
                    return;
                }

                //Change the connection type to the one just selected
                this.mSelectionScreen.DisplayMessage = "Opening a " + ConnectionDesc + " Connection to " + Device.IdentityInfo.PrimarySerialNumber;
                // On failure the status text is cleared again so it does not stay on the selection
                // screen.
                if (!Device.ChangeConnectionType(ConnectionType))
                {
                    MessageBox.Show("Could not open a " + ConnectionDesc + " connection to " + Device.IdentityInfo.PrimarySerialNumber + "\n\n" +
                        "Make sure this Module is still connected and not open in another application", "Unable to open Module", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    this.mSelectionScreen.DisplayMessage = null;
                    return;
                }

                //Identify the device if we just changed connection method because we didnt have complete information
                this.mSelectionScreen.DisplayMessage = null;
                // Identification runs only when the device still lacks complete data after the
                // connection change. The bootloader and identity checks below then use the
                // identified values.
                if (!Device.HasCompleteInformation)
                {
                    if (!this.mDevLocator.IdentifyDevice(Device))
                    {
                        MessageBox.Show("Failed to load module information", "Unable to initialise the module", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return;
                    }
                }

                //Dont allow connection to a device in Boot mode
                if (Device.DeviceMode == Device_Mode.BootloaderMode)
                {
                    MessageBox.Show("Test Monkey does not allow connections to Modules in Bootload mode", "Module in Bootload Mode", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }

                //dont allow connection to module with an incorrectly formed serial number as this module will not be supported
                if (Device.IdentityInfo.PrimarySerialNumber == "NO_SERIAL" || Device.IdentityInfo.FirmwareNumber == "NOT_PRESENT")
                {
                    MessageBox.Show("Could not open the specified Module as TestMonkey does not allow connections to devices with incomplete information", "Unable to initialise Module", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }

                //Create a module handler to implement this device then display a window for this device (if available)
                ITorridonBaseModule TorridonModule = CreateModule(Device);
                if (TorridonModule != null)
                {
                    String ModuleName = "";
                    // The alias is used when it is set and not empty; otherwise the identity name
                    // goes into the log line.
                    if (Device.IdentityInfo.Alias != null && Device.IdentityInfo.Alias != "")
                    {
                        ModuleName = Device.IdentityInfo.Alias;
                    }
                    else
                    {
                        ModuleName = Device.IdentityInfo.Name;
                    }
                    this.StoreLogLine("OPEN MODULE: " + ModuleName, CommsLogLine_Type.Control);

                    //Establish the relevant form to display
                    if (TorridonModule.ConfigHeader.DeviceClass == "TorridonModule")
                    {
                        NewScreen = new BreakerMainScreen((TorridonBreakerModule)TorridonModule, this);
                        st = ScreenType.BreakerMainScreen;
                    }
                    else if (TorridonModule.ConfigHeader.DeviceClass == "TorridonMuxModule")
                    {
                        NewScreen = new MuxMainScreen((TorridonMuxModule)TorridonModule, this);
                        st = ScreenType.MuxMainScreen;
                    }
                    else if (TorridonModule.ConfigHeader.DeviceClass == "TorridonPowerModule")
                    {
                        NewScreen = new PowerMainScreen((TorridonPowerModule)TorridonModule, this);
                        st = ScreenType.PowerMainScreen;
                    }
                    else
                    {
                        MessageBox.Show("The module class '" + TorridonModule.ConfigHeader.DeviceClass + "' is not supported", "Failed to connect", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        this.mSelectionScreen.LoadPhysicalDeviceList();
                        return;
                    }


                }
            }
            finally
            {

                //Actually display and activate the new form
                if (NewScreen != null)
                {
                    // The close handler is hooked and the screen is listed before Show, so a
                    // screen that closes during its own load is still removed by ChildForm_Closed.
                    NewScreen.FormClosed += this.ChildForm_Closed;
                    lock (this.mOpenScreensLock)
                    {
                        this.mOpenMainScreens.Add(NewScreen);
                    }

                    this.SetScreenSettings(st);

                    NewScreen.Show();

                    // A screen that disposed itself while being shown leaves the selection screen
                    // visible and refreshed; otherwise the selection screen is hidden.
                    if (!NewScreen.IsDisposed)
                    {
                        Trace.TraceInformation("InternalController.PhysicalDeviceSelected, Hiding selection screen");
                        this.mSelectionScreen.Hide();
                    }
                    else
                    {
                        this.mSelectionScreen.BringToFront();
                        this.mSelectionScreen.LoadPhysicalDeviceList();
                    }
                }
                else
                {
                    this.mSelectionScreen.BringToFront();
                    this.mSelectionScreen.LoadPhysicalDeviceList();
                }

                // Rescans are turned back on for every path through the try, including early
                // returns and exceptions.
                this.mRescanOnChange = true;
            }
        }

        /// <summary>
        /// Opens a demo screen for the version text the user picked. Revision must be one of
        /// DemoDevice.Versions: its position gives a config index through IndexOfRelatedDevice, and
        /// that index reads mAvailableDemoDevices, so LoadDemoDevices must have built both. Text
        /// that is not in the list opens nothing; only the rescan flag is restored.
        /// </summary>
        public override void DemoDeviceSelected(AttachedDemoDevice DemoDevice, string Revision)
        {
            // This guard runs before rescans are turned off, so nothing needs to be restored when
            // it returns.
            if (DemoDevice.PartNumber == null)
            {
                MessageBox.Show("Unable to Create Demo Device", "Error", MessageBoxButtons.OK);
                return;
            }

            this.mRescanOnChange = false;

            try
            {
                //Stop the device locator scanning so we dont mix commands in terminal output
                this.mSelectionScreen.StopScanning(false);

                //Create the demo device
                Int32 VersionIndex = DemoDevice.Versions.IndexOf(Revision);

                if (VersionIndex > -1)
                {

                    Int32 ConfigFileIndex = DemoDevice.IndexOfRelatedDevice[VersionIndex];
                    ConfigHeaderInfo ConfigInfo = this.mAvailableDemoDevices[ConfigFileIndex];

                    //Create the correct module interface
                    ITorridonBaseModule LoadedDemoMod = this.mLoader.CreateDemoModuleInterface(ConfigInfo);

                    //Create a string description for the logging to file
                    AttachedDevice DemoDev = LoadedDemoMod.Device;
                    String ModuleName = "";
                    // Here an alias made only of whitespace counts as empty, and the identity name
                    // is logged instead.
                    if (DemoDev.IdentityInfo.Alias != null && DemoDev.IdentityInfo.Alias.Trim() != "")
                    {
                        ModuleName = DemoDev.IdentityInfo.Alias;
                    }
                    else
                    {
                        ModuleName = DemoDev.IdentityInfo.Name;
                    }
                    this.StoreLogLine("OPEN MODULE: " + ModuleName, CommsLogLine_Type.Control);

                    //Create the correct form to hold the demo device
                    AbstractMainScreen NewScreen = null;
                    ScreenType st = ScreenType.SelectorScreen;
                    if (LoadedDemoMod.ConfigHeader.DeviceClass == "TorridonModule")
                    {
                        NewScreen = new BreakerMainScreen((TorridonBreakerModule)LoadedDemoMod, this);
                        st = ScreenType.BreakerMainScreen;
                    }
                    else if (LoadedDemoMod.ConfigHeader.DeviceClass == "TorridonMuxModule")
                    {
                        NewScreen = new MuxMainScreen((TorridonMuxModule)LoadedDemoMod, this);
                        st = ScreenType.MuxMainScreen;
                    }
                    else if (LoadedDemoMod.ConfigHeader.DeviceClass == "TorridonPowerModule")
                    {
                        NewScreen = new PowerMainScreen((TorridonPowerModule)LoadedDemoMod, this);
                        st = ScreenType.PowerMainScreen;
                    }
                    else
                    {
                        MessageBox.Show("The module class '" + LoadedDemoMod.ConfigHeader.DeviceClass + "' is not supported", "Failed to connect", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        // The selection screen is shown and reloaded before returning, because no
                        // screen was created.
                        this.mSelectionScreen.Show();
                        this.mSelectionScreen.LoadPhysicalDeviceList();
                        return;
                    }

                    //Display the demo device and activate it
                    if (NewScreen != null)
                    {
                        //Bind the handler to destroy the form
                        NewScreen.FormClosed += this.ChildForm_Closed;
                        lock (this.mOpenScreensLock)
                        {
                            this.mOpenMainScreens.Add(NewScreen);
                        }

                        this.SetScreenSettings(st);
                        NewScreen.Show();

                        // As with physical devices, a screen disposed during Show leaves the
                        // selection screen up. Here it is only brought forward, not reloaded.
                        if (!NewScreen.IsDisposed)
                        {
                            Trace.TraceInformation("InternalController.DemoDeviceSelected, Hiding selection screen");
                            this.mSelectionScreen.Hide();
                        }
                        else
                        {
                            this.mSelectionScreen.BringToFront();
                        }
                    }
                }
            }
            finally
            {
                this.mRescanOnChange = true;
            }
        }

        /// <summary>
        /// Looking up a name for a serial number is handed to EditModuleNames.
        /// </summary>
        public override String GetDeviceName(String SerialNumber)
        {
            return EditModuleNames.GetName(SerialNumber);
        }

        /// <summary>
        /// Central handler for exceptions. A null form is treated as fatal: the error and stack
        /// trace are shown, then every main screen, the settings screen, the selection screen and
        /// this form's own closing work are run in turn, each guarded so one failure does not stop
        /// the rest, and the process ends. A non-null form costs only that window: the message gets
        /// a failed-to-open note while a main screen is still loading; main screens then go to
        /// ChildFormChangeModule, and other forms are closed.
        /// </summary>
        public override void ExceptionThrown(Form ClosingForm, Exception Ex)
        {
            Trace.TraceInformation("InternalController.ExceptionThrown, InnerException:" + Ex.Message);
            Trace.TraceInformation("\tTrace: " + Ex.StackTrace);

            //Handle the main controller exception by closing down the program
            if (ClosingForm == null)
            {
                // Message is checked for null so the box still shows the stack trace without it.
                if (Ex.Message != null)
                {
                    MessageBox.Show(this, "Unhandled Exception:\n   " + Ex.Message + "\n" + Ex.StackTrace, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                else
                {
                    MessageBox.Show(this, "Unhandled Exception:\n" + Ex.StackTrace, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }

                //Close each child form and destroy it
                lock (this.mOpenScreensLock)
                {
                    // Closing a screen raises FormClosed and so ChildForm_Closed, which takes the
                    // same lock. C# locks are re-entrant on one thread, so this does not block.
                    // The list is then cleared in case any screen is still listed.
                    try
                    {
                        //Close each form then remove the array item
                        for (int i = 0; i < this.mOpenMainScreens.Count; i++)
                        {
                            this.mOpenMainScreens[i].Close();
                        }
                        this.mOpenMainScreens.Clear();
                        
                    }
                    catch (Exception e)
                    {
                        Trace.TraceInformation("InternalController.TryToReconnect, InnerException:" + e.Message);
                    }
                }

                //Close any settings screen
                try
                {
                    // Only a settings screen that is marked open is closed. Errors in this step
                    // and the next two are swallowed so shutdown continues.
                    if (mSettingsScreenIsActive)
                    {
                        this.mOpenSettingsScreen.Close();
                    }
                }
                catch { }

                //Same with device locator form
                try
                {
                    // The selection screen's closed handler is called directly rather than closing
                    // that form.
                    if (this.mSelectionScreen != null && !this.mSelectionScreen.IsDisposed)
                    {
                        this.mSelectionScreen.ModuleSelector_FormClosed(null, null);
                    }
                }
                catch { }

                try
                {
                    // Called directly with null arguments to close the log, the settings screen,
                    // the disconnection box and access control. After this, Application.Exit is
                    // used when a message loop is running, and Environment.Exit with code 1
                    // otherwise.
                    this.InternalController_FormClosing(null, null);
                }
                catch { }

                //Close this thing
                if (Application.MessageLoop)
                    Application.Exit();
                else
                    Environment.Exit(1);
            }
            //Handle a secondary exception by closing just the relevant windows
            else
            {
                string ErrorMessage = Ex.Message;
                if (ClosingForm is AbstractMainScreen && ((AbstractMainScreen)ClosingForm).FormLoading)
                {
                    ErrorMessage += "\n\nFailed to open Module";
                }
                MessageBox.Show(this, ErrorMessage, "Module Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                if (ClosingForm is AbstractMainScreen)
                {
                    ChildFormChangeModule(ClosingForm);
                }
                else
                {
                    ClosingForm.Close();
                }
            }
        }

        /// <summary>
        /// Tries to restore a lost connection for a main screen without freezing the UI. A
        /// background worker makes the attempt, while this thread polls every 100 ms and pumps
        /// messages until the worker finishes, the screen is disposed, the user cancels or the
        /// screen reports itself connected. A screen that is already connected returns at once. The
        /// method returns only after the loop ends, so callers can check Connected straight
        /// afterwards.
        /// </summary>
        protected override void TryToReconnect(Form ChildScreen)
        {
            try
            {
                // ChildScreen must be an AbstractMainScreen. Any other form makes the cast throw,
                // which is traced and ends the attempt.
                AbstractMainScreen Screen = (AbstractMainScreen)ChildScreen;
                if (Screen.Connected)
                    return;

                // ReconnectMode is true for the duration of the wait and is set false after the
                // loop.
                Screen.ReconnectMode = true;
                //Check to see if the connection can be reestablished
                Dictionary<String, Object> ConnectionParameters = new Dictionary<string, object>();
                // These three entries make up the argument handed to TryForReconnection through
                // RunWorkerAsync.
                ConnectionParameters.Add("Device", Screen.Module.Device);
                ConnectionParameters.Add("Connection", Screen.ConnectionType);
                ConnectionParameters.Add("ParentConnection", Screen.ParentConnection);
                // A new worker replaces the field on every call, so only the latest attempt can be
                // reached through mTryForReconnect.
                this.mTryForReconnect = new BackgroundWorker();
                this.mTryForReconnect.WorkerSupportsCancellation = true;
                this.mTryForReconnect.DoWork += this.TryForReconnection; //Background worker thread
                // The worker's result is an error string or null. A non-null result is shown over
                // the child screen, moved onto the UI thread when needed.
                this.mTryForReconnect.RunWorkerCompleted += delegate (Object worker, RunWorkerCompletedEventArgs complete)
                    {
                        string Error = (string)complete.Result;
                        if (Error != null)
                        {
                            if (this.InvokeRequired)
                            {
                                this.Invoke((MethodInvoker)delegate
                                {
                                    MessageBox.Show(ChildScreen, Error, "Scan Failed", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                });
                            }
                            else
                            {
                                MessageBox.Show(ChildScreen, Error, "Scan Failed", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            }
                        }
                    };

                //Start Asynch Scan
                this.mTryForReconnect.RunWorkerAsync(ConnectionParameters);

                //Wait until the form is closed on another thread as the reconnection method shouldnt stop the UI thread
                //also stop if the device reconnects
                while (this.mTryForReconnect.IsBusy)
                {
                    Application.DoEvents();
                    // mCancelScan is set by the disconnection box while DoEvents runs, and it is
                    // cleared here so the next attempt starts fresh. CancelAsync only requests
                    // cancellation, and the method does not wait for the worker to stop.
                    if (Screen.IsDisposed || mCancelScan || Screen.Connected)
                    {
                        this.mCancelScan = false;
                        this.mTryForReconnect.CancelAsync();
                        break;
                    }
                    System.Threading.Thread.Sleep(100);
                }
                Screen.ReconnectMode = false;

            }
            catch (Exception e)
            {
                Trace.TraceInformation("InternalController.TryToReconnect, Exception:" + e.Message);
            }
        }

        /// <summary>
        /// Runs whenever a main screen closes. The screen is hidden and the first listed screen
        /// whose device ExactlyEquals its device is removed. When that empties the list and
        /// mKeepControllerOpen is false, the selection screen is closed; when the flag is true, the
        /// selection screen is shown again. The flag is cleared at the end of every call.
        /// </summary>
        public override void ChildForm_Closed(Object sender, FormClosedEventArgs e)
        {
            AbstractMainScreen ChildScreen = (AbstractMainScreen)sender;

            Trace.TraceInformation("InternalController.ChildForm_Closed, Hiding 'Main' screen screen");
            ChildScreen.Hide();
            lock (this.mOpenScreensLock)
            {
                for (Int32 i = 0; i < this.mOpenMainScreens.Count; i++)
                {
                    // Matches on the device with ExactlyEquals rather than on the form reference,
                    // and removes only the first match.
                    if (this.mOpenMainScreens[i].Module.Device.ExactlyEquals(ChildScreen.Module.Device))
                    {
                        this.mOpenMainScreens.RemoveAt(i);
                        break;
                    }
                }

                //If there are no other open forms - close the controller
                if (this.mOpenMainScreens.Count < 1)
                {
                    if (!this.mKeepControllerOpen)
                        this.mSelectionScreen.Close();
                }
            }

            if (this.mKeepControllerOpen)
            {
                this.mSelectionScreen.Show();
            }

            this.mKeepControllerOpen = false;
        }

        /// <summary>
        /// Keeps both copies of the demo-list toggle ticked the same way.
        /// </summary>
        protected override void Check_DemoListToggle(Boolean Check)
        {
            this.menuDeviceListToggle.Checked = Check;
            this.cmdDeviceListToggle.Checked = Check;
        }

        /// <summary>
        /// Keeps both Advanced View items ticked the same way.
        /// </summary>
        protected override void Check_AdvancedMode(Boolean Check)
        {
            this.menuAdvancedView.Checked = Check;
            this.cmdAdvancedView.Checked = Check;
        }

        /// <summary>
        /// Enables or disables both Advanced View items together.
        /// </summary>
        protected override void EnableAdvancedOption(Boolean Enabled)
        {
            this.menuAdvancedView.Enabled = Enabled;
            this.cmdAdvancedView.Enabled = Enabled;
        }

        /// <summary>
        /// Passes a device's connection changes to every open main screen: lost connections first,
        /// then new ones. Each pass walks a snapshot from the last screen to the first. An
        /// exception from one screen is traced and ends the notification for the screens not yet
        /// reached.
        /// </summary>
        protected override void InformWindowsOfConnectionChange(AttachedDevice Device, ConnectionsChangedEventArgs ConnectionChange)
        {
            try
            {
                AbstractMainScreen[] ScreenCache;
                lock (mOpenScreensLock)
                {
                    ScreenCache = new AbstractMainScreen[this.mOpenMainScreens.Count];
                    this.mOpenMainScreens.CopyTo(ScreenCache);
                }
                // The two lists are checked separately, so one change can report both lost and
                // found connections.
                if (ConnectionChange.LostDeviceConnections.Count > 0)
                {
                    for (Int32 i = ScreenCache.Length - 1; i >= 0; i--)
                    {
                        ScreenCache[i].DeviceConnectionsLost(Device, ConnectionChange.LostDeviceConnections);
                    }
                }
                if (ConnectionChange.NewDeviceConnections.Count > 0)
                {
                    for (Int32 i = ScreenCache.Length - 1; i >= 0; i--)
                    {
                        ScreenCache[i].DeviceConnectionsFound(Device, ConnectionChange.NewDeviceConnections);
                    }
                }
            }
            catch(Exception e)
            {
                Trace.TraceInformation("InternalController.InformWindowsOfConnectionChange, Exception: " + e.Message);
            }
        }

        /// <summary>
        /// Sends a list of lost targets to every open screen, walking a snapshot from last to
        /// first. Device_Timeout uses this with the device's own target.
        /// </summary>
        protected override void InformWindowsOfLostConnections(AttachedDevice Device, List<EnumeratedDeviceTarget> ConnectionsLost)
        {
            try
            {
                AbstractMainScreen[] ScreenCache;
                lock (mOpenScreensLock)
                {
                    ScreenCache = new AbstractMainScreen[this.mOpenMainScreens.Count];
                    this.mOpenMainScreens.CopyTo(ScreenCache);
                }
                for (Int32 i = ScreenCache.Length - 1; i >= 0; i--)
                {
                    ScreenCache[i].DeviceConnectionsLost(Device, ConnectionsLost);
                }
            }
            catch (Exception e)
            {
                Trace.TraceInformation("InternalController.InformWindowsOfLostConnections, Exception: " + e.Message);
            }
        }

        /// <summary>
        /// Every request gets this text back, and no device is switched.
        /// </summary>
        protected override String SwitchToBootMode(List<AttachedDevice> DevicesToSwitch)
        {
            return "TestMonkey does not support this feature";
        }

        /// <summary>
        /// Records the check time in user settings and on the selection screen before searching,
        /// then starts the search. The checker is created once and reused on later calls.
        /// WaitingFroResponse is passed straight through.
        /// </summary>
        public override void SoftwareUpdateSearchRequest(bool WaitingFroResponse)
        {
            try
            {
                //Store the last time we checked
                Properties.Settings.Default.LastSoftwareUpdateCheck = System.DateTime.Now;
                Properties.Settings.Default.Save();
                mSelectionScreen.SoftwareChecked = Properties.Settings.Default.LastSoftwareUpdateCheck;

                //Store the update checker (prevents concurrent checks) then start looking for updates
                if (this.mSoftwareUpdateChecker == null)
                {
                    this.mSoftwareUpdateChecker = new SearchForSoftwareUpdates(mSelectionScreen, UpdateSoftware);
                }
                this.mSoftwareUpdateChecker.SearchForUpdate(WaitingFroResponse);
            }
            catch (Exception e)
            {
                Trace.TraceInformation("InternalController.SoftwareUpdateSearchRequest, Exception:" + e.Message);
            }
        }

        /// <summary>
        /// Opens the external updater tool, the same as the Tools menu item does.
        /// </summary>
        public override void OpenUpdater()
        {
            this.cmdOpenUpdater_Click();
        }

        /// <summary>
        /// Opens the settings screen only for a form that is not a Breaker, Mux or Power main
        /// screen. For those three types the type is found and nothing more happens. If a settings
        /// screen is already open, an error box appears in every case. IsScreenSetup is true only
        /// while Show runs, and mSettingsScreenIsActive then marks the screen as open.
        /// </summary>
        public override void ShowSettingsScreen(Form OriginalScreen)
        {
            ScreenType st = ScreenType.SelectorScreen;
            if (OriginalScreen is BreakerMainScreen)
            {
                st = ScreenType.BreakerMainScreen;
            }
            else if (OriginalScreen is MuxMainScreen)
            {
                st = ScreenType.MuxMainScreen;
            }
            else if (OriginalScreen is PowerMainScreen)
            {
                st = ScreenType.PowerMainScreen;
            }

            if (mSettingsScreenIsActive)
            {
                MessageBox.Show("A Settings screen is already open,\nplease close this screen before opening another.", "", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            if (st == ScreenType.SelectorScreen)
            {
                // A new settings form is made each time, and its FormClosed event goes to the base
                // class handler.
                this.mOpenSettingsScreen = new SettingsScreen();
                this.mOpenSettingsScreen.IsScreenSetup = true;
                this.mOpenSettingsScreen.FormClosed += new FormClosedEventHandler(base.Settings_FormClosed);
                this.mOpenSettingsScreen.Show();
                this.mOpenSettingsScreen.IsScreenSetup = false;
                this.mSettingsScreenIsActive = true;
            }
        }

        /// <summary>
        /// Applies stored user settings for one screen type. Null means the selection screen, which
        /// gets the last update-check time and reloads its column settings. Any other Type must be
        /// a ScreenType, or the cast throws and is only traced. The Breaker, Mux and Power branches
        /// walk a snapshot of the open screens and pick out those of that type.
        /// </summary>
        protected override void SetScreenSettings(Object Type = null)
        {
            try
            {
                ScreenType st;

                //If the input is null, set it to be the parent screen
                if (Type == null)
                {
                    st = ScreenType.SelectorScreen;
                }
                else
                {
                    st = (ScreenType)Type;
                }

                //Now update the relevant controls to show any stored user settings (e.g colors)
                AbstractMainScreen[] AllScreens;

                //Set up some controls on the main selector screen
                if (st == ScreenType.SelectorScreen)
                {
                    this.mSelectionScreen.SoftwareChecked = Properties.Settings.Default.LastSoftwareUpdateCheck;
                    this.mSelectionScreen.LoadPhysicalDeviceColumnSettings();
                    this.mSelectionScreen.LoadDemoDeviceColumnSettings();
                }
                //Apply to the breaker main screen(s)
                else if (st == ScreenType.BreakerMainScreen)
                {
                    lock (mOpenScreensLock)
                    {
                        AllScreens = new AbstractMainScreen[this.mOpenMainScreens.Count];
                        this.mOpenMainScreens.CopyTo(AllScreens);
                    }

                    foreach (AbstractMainScreen screen in AllScreens)
                    {
                        BreakerMainScreen BreakerScreen;
                        if ((BreakerScreen = (screen as BreakerMainScreen)) != null)
                        {
                        }
                    }
                }
                //Apply to the mux main screen(s)
                else if (st == ScreenType.MuxMainScreen)
                {
                    lock (mOpenScreensLock)
                    {
                        AllScreens = new AbstractMainScreen[this.mOpenMainScreens.Count];
                        this.mOpenMainScreens.CopyTo(AllScreens);
                    }
                    foreach (AbstractMainScreen screen in AllScreens)
                    {
                        MuxMainScreen MuxScreen;
                        if ((MuxScreen = (screen as MuxMainScreen)) != null)
                        {
                        }
                    }
                }
                //Apply to the power main screen(s)
                else if (st == ScreenType.PowerMainScreen)
                {
                    lock (mOpenScreensLock)
                    {
                        AllScreens = new AbstractMainScreen[this.mOpenMainScreens.Count];
                        this.mOpenMainScreens.CopyTo(AllScreens);
                    }
                    foreach (AbstractMainScreen screen in AllScreens)
                    {
                        PowerMainScreen PowerScreen;
                        if ((PowerScreen = (screen as PowerMainScreen)) != null)
                        {
                        }
                    }
                }
            }
            catch(Exception e)
            {
                Trace.TraceInformation("InternalController.SetScreenSettings, Exception:" + e.Message);
            }
        }

        protected override void InitialiseConnectionPreferenceSetting()
        {
            try
            {
                // Copies the stored connection preferences into SettingsScreen; failures are only
                // traced.
                SettingsScreen.ConnectionPreferences = Properties.Settings.Default.TestMonkeyConnectionPreferences;
            }
            catch (Exception e)
            {
                Trace.TraceInformation("InternalController.InitialiseConnectionPreferenceSetting, Exception: " + e.Message);
            }
        }

        protected override void MergeApplicationAliasSettings()
        {
            try
            {
                // Parses the stored module-name setting as CSV and offers each setting and value
                // pair to SettingsScreen.TryAddAlias. A null setting or an empty result adds
                // nothing.
                string AliasSetting = Properties.Settings.Default.ModuleNames;
                if (AliasSetting != null)
                {
                    List<CSV.StringSetting> AliasEntries = CSV.ParseCsvSettingString(AliasSetting);
                    if (AliasEntries != null && AliasEntries.Count > 0)
                    {
                        foreach (CSV.StringSetting setting in AliasEntries)
                        {
                            SettingsScreen.TryAddAlias(setting.Setting, setting.Value);
                        }
                    }
                }
            }
            catch(Exception e)
            {
                Trace.TraceInformation("InternalController.MergeApplicationAliasSettings, Exception:" + e.Message);
            }
        }

        #endregion

        #region EventHandlers
        //Description  : Event handler for when the user selects a message in the popup
        private void mNotifyModUpdate_BalloonTipClicked(object sender, EventArgs e)
        {
            // Simulates a click on the Open Debug Log item, then hides the tray icon until the
            // next error line shows it again.
            cmdShowDebugLog.PerformClick();
            mNotifyApp.Visible = false;
        }

        //Description  : Handler for disconnection popup
        private void DisconnectionMessages_ResultRecieved(object sender, DisconnectedResultEventArgs e)
        {
            // Acts on the user's answer in one screen's disconnection box. CloseScreen goes to
            // ChildFormChangeModule. Reconnect waits in TryToReconnect, then either closes the box
            // or turns it back into the warning. WorkOffline switches the screen to demo mode.
            // CancelScan sets mCancelScan; that answer can arrive while a reconnect loop is
            // pumping messages and stop it.
            ModuleDisconnectedResult result = e.Result;
            AbstractMainScreen Screen = (AbstractMainScreen)e.CallingForm;
            ModuleDiconnectedMessageBox messageBox = (ModuleDiconnectedMessageBox)sender;
            try
            {
                //If use wants to close gui
                if (result == ModuleDisconnectedResult.CloseScreen)
                {
                    this.ChildFormChangeModule(Screen);
                }
                //If the user wants to attempt a reconnect
                else if (result == ModuleDisconnectedResult.Reconnect)
                {
                    //The popup is still open until a reconnect is established or failed
                    messageBox.SwitchToReconnecting();
                    // Returns only after the reconnect attempt has ended, so Connected below
                    // reflects its outcome.
                    this.TryToReconnect(Screen);

                    //If its a failed reconnect
                    if (!Screen.Connected)
                    {
                        //Go back to the warning box
                        messageBox.SwitchToDisconnectedMessage();
                    }
                    else
                    {
                        messageBox.Close();
                    }
                }
                //User wants to switch to demo mode
                else if (result == ModuleDisconnectedResult.WorkOffline)
                {
                    Screen.SwitchToDemoMode();
                }
                //User has selected wait mode.
                else if (result == ModuleDisconnectedResult.CancelScan)
                {
                    mCancelScan = true;
                }
            }
            catch(Exception ex)
            {
                Trace.TraceInformation("InternalController.DisconnectionMessages_ResultRecieved, Exception: " + ex.Message);
            }
        }

        //Description  : on closing of main form close log and save settings
        public void InternalController_FormClosing(Object sender, FormClosingEventArgs e)
        {
            // Closes things in order: the log writer (writing out any buffered lines), any
            // settings screen, the pending disconnection box, the base class's closing work, then
            // access control. ExceptionThrown also calls this directly with null arguments.
            Trace.TraceInformation("InternalController_FormClosing, starting");
            if (this.mLogFile != null)
            {
                this.mLogFile.Close();
            }
            if (this.mOpenSettingsScreen != null)
            {
                this.mOpenSettingsScreen.Close();
            }

            CloseDisconnectMessage(null);

            ControllerAbstract_FormClosing();

            ControllerAbstract.ExternalAccessControl.Stop();
        }
        #endregion

        /*
        * TOOLBAR DROPDOWN MENU
        */

        protected override ToolStripItem[] ToolbarItems
        {
            get {
                // Copies the three top-level menus into a new array. Changing that array leaves
                // the strip's own collection untouched.
                ToolStripItem[] ret = new ToolStripItem[msToolbar.Items.Count];
                msToolbar.Items.CopyTo(ret, 0);
                return ret;
            }
        }

        //Description  : Event handler for Tools toolbar options
        protected override void MsToolbar_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            // Shared by the Tools, Help and image menus; the item's Name picks the action, so
            // renaming an item in the designer cuts it off from its command. Paired names from the
            // Tools menu and the image menu run the same handler, and unknown names are ignored.
            switch (e.ClickedItem.Name)
            {
                case "cmdImportConfig":
                    this.cmdImportConfig_Click();
                    break;
                case "cmdOpenTerminal":
                    this.cmdOpenTerminal_Click();
                    break;
                case "cmdOpenUpdater":
                    this.cmdOpenUpdater_Click();
                    break;
                case "cmdShowDebugLog":
                    this.cmdShowDebugLog_Click();
                    break;
                case "cmdManual":
                    this.cmdManual_Click();
                    break;
                case "cmdShowVersion":
                    this.cmdShowVersion_Click();
                    break;
                case "cmdChecksoftwareUpdates":
                    this.cmdCheckSoftwareUpdates_Click();
                    break;
                case "cmdCheckDeviceUpdates":
                    this.cmdCheckDeviceUpdates_Click();
                    break;
                case "cmdDeviceListToggle":
                case "menuDeviceListToggle":
                    this.cmdDeviceListToggle_Click();
                    break;
                case "cmdAdvancedView":
                case "menuAdvancedView":
                    this.cmdAdvancedView_Click();
                    break;
                case "cmdSettings":
                case "menuSettings":
                    this.cmdSettings_Click();
                    break;
            }
        }

        //Description  : Select config files to import from elsewhere on the system and update lists and move config files into working directory (appdata)
        private void cmdImportConfig_Click()
        {
            // Copies the chosen config files into the common app-data folder, which the module
            // loader also reads. Files already there with the same name are counted first, and a
            // single Yes/No box covers them all; No cancels the whole copy. Example: three files
            // chosen, one already present, gives "1 Files will be overwritten". A file that fails
            // to copy is counted and skipped.
            OpenFileDialog fDLG; //Object to hold the folder path
            int index = 0; //For when paths already exist within filepath
            string pathname;
            Boolean canOverwrite = true;
            int sucessfulFiles = 0;
            int failedFiles = 0;

            //Set up the location switch search button
            fDLG = new OpenFileDialog();
            fDLG.AddExtension = true;
            fDLG.CheckFileExists = true;
            fDLG.CheckPathExists = true;
            fDLG.DefaultExt = ".txt";
            fDLG.DereferenceLinks = true;
            fDLG.Title = "Select Config File(s) for Import";
            fDLG.ValidateNames = true;
            fDLG.Multiselect = true;
            fDLG.Filter = "Config Files (*.qfg)|*.qfg|All files (*.*)|*.*";

            //If the user selects a valid folder
            if (fDLG.ShowDialog() == DialogResult.OK)
            {
                string localpath;
                foreach(string filename in fDLG.FileNames)
                {
                    //Finds number of files that currently exist
                    pathname = Path.GetFileName(filename);
                    localpath = System.IO.Path.Combine(Application.CommonAppDataPath, pathname);
                    if (File.Exists(localpath))
                    {
                        index++;
                    }

                }

                //Checks if the user wants to overwrite existing files
                if (index > 0)
                {
                    DialogResult foldResult = MessageBox.Show(index.ToString() + " Files will be overwritten\nDo you want to continue?", "Overwrite Files?", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                    if (foldResult != DialogResult.Yes)
                    {
                        canOverwrite = false;
                    }
                }

                //Opens and copies the config files to the local app data folder
                if (canOverwrite == true)
                {
                    //loop through the number of files and copy them
                    foreach(string filename in fDLG.FileNames)
                    {
                        pathname = Path.GetFileName(filename);
                        try
                        {
                            localpath = System.IO.Path.Combine(Application.CommonAppDataPath, pathname);
                            // true overwrites a same-named file, which the user agreed to above.
                            File.Copy(filename, localpath, true);
                            sucessfulFiles++;
                        }
                        catch
                        {
                            failedFiles++;
                            continue;
                        }
                    }

                    // A mixed result shows both counts as a warning; otherwise a plain success box
                    // shows the count.
                    if (failedFiles > 0)
                    {
                        MessageBox.Show(sucessfulFiles.ToString() + " Config files were successfully added\n" + failedFiles.ToString() + " Config files failed during import", "Import Status", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    }
                    else
                    {
                        MessageBox.Show(sucessfulFiles.ToString() + " Config files were successfully added", "Import Succeeded", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                    //Update availble demo modules
                    this.mLoader = new ModuleLoader(this.mConfigFilePath, Application.CommonAppDataPath);
                    // The loader was rebuilt just above, so this list includes the imported files.
                    this.mSelectionScreen.LoadDemoDeviceList();
                }

                
            }

            // Runs even when the dialog was cancelled; in demo mode the demo devices are rebuilt
            // from the current loader.
            if (this.mSelectionScreen.IsInDemoMode)
            {
                this.LoadDemoDevices();
            }
        }

        //Description  : Open the torridon terminal application
        private void cmdOpenTerminal_Click()
        {
            String strExeFilePath = "";

            try
            {
                // Looks for the tool in a Utils folder beside this executable. Process.Start
                // throws Win32Exception when it is missing, and any other exception gets the
                // general message.
                strExeFilePath = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
                strExeFilePath =  System.IO.Path.Combine(strExeFilePath, "Utils", "Torridon Terminal.exe");
                System.Diagnostics.Process.Start(strExeFilePath);
            }
            catch (System.ComponentModel.Win32Exception)
            {
                MessageBox.Show("Could not find " + strExeFilePath + "\n\nPlease open the program manually.", "Unable to open Torridon Terminal", MessageBoxButtons.OK);
            }
            catch (System.Exception)
            {
                MessageBox.Show("Failed to find the path to Torridon Terminal\n\nPlease open the program manually", "Unable to open Torridon Terminal", MessageBoxButtons.OK);
            }
        }

        //Description  : Open the torridon updater application
        private void cmdOpenUpdater_Click()
        {
            String strExeFilePath = "";

            try
            {
                // Same lookup as for the terminal: a Utils folder beside this executable, with the
                // same two error messages.
                strExeFilePath = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
                strExeFilePath = System.IO.Path.Combine(strExeFilePath, "Utils", "Torridon Updater.exe");
                System.Diagnostics.Process.Start(strExeFilePath);
            }
            catch (System.ComponentModel.Win32Exception)
            {
                MessageBox.Show("Could not find " + strExeFilePath + "\n\nPlease open the program manually", "Unable to open Torridon Updater", MessageBoxButtons.OK);
            }
            catch (System.Exception)
            {
                MessageBox.Show("Failed to find the path to Torridon Updater\n\nPlease open the program manually", "Unable to open Torridon Updater", MessageBoxButtons.OK);
            }
        }

        //Description  : Open the location of the current log file
        private void cmdShowDebugLog_Click()
        {
            // Only a log that was opened and still exists is started. Process.Start hands the path
            // to the program registered for its file type, and Win32Exception means none is
            // registered. A null path, left by a failed SetupLogging, gives the not-found message.
            if (this.mDebugLogPath != null && File.Exists(this.mDebugLogPath))
            {
                try
                {
                    System.Diagnostics.Process.Start(this.mDebugLogPath);
                }
                catch (System.ComponentModel.Win32Exception)
                {
                    MessageBox.Show("No program is set to open the log file:\n" + this.mDebugLogPath, "Unable to open Log", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                return;
            }
            MessageBox.Show("Log file not found.\nIt will only be created after first connection to a module", "File Not Found", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        //Description  : Open the torridon manual (inside directory)
        private void cmdManual_Click()
        {
            // Opens the help file path set in the constructor.
            this.mSelectionScreen.ShowHelp(this.mHelpNamespace);

        }

        //Description  : Show the version info in a popup message
        private void cmdShowVersion_Click()
        {
            // Shows the product version taken from the application.
            MessageBox.Show("Version: " + Application.ProductVersion.ToString(), "Software Version", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        //Description  : Check for software updates and popup dialog if updates are found
        private void cmdCheckSoftwareUpdates_Click()
        {
            // true is passed as WaitingFroResponse because the user started this check.
            this.SoftwareUpdateSearchRequest(true);
        }

        //Description  : Check for device updates and popup dialog if updates are found
        private void cmdCheckDeviceUpdates_Click()
        {
            //Set up an update object first
            SearchForModuleUpdates Updater = new SearchForModuleUpdates(this.mSelectionScreen, true);
            // A new update searcher is made for each click and passed to ScanAllDevicesForUpdates
            // on the selection screen.
            this.mSelectionScreen.ScanAllDevicesForUpdates(Updater);
        }

        //Description  : Toggle the top half of the initial window to show demo devices
        private void cmdDeviceListToggle_Click()
        {
            //Determine state and change to opposite
            this.mSelectionScreen.ToggleList();
        }

        //Description  : Toggle the advanced mode of the tool - shows detailed scan information and makes certain connections available
        private void cmdAdvancedView_Click()
        {
            // SettingsScreen gets the new value before the field flips, so SettingsScreen, the
            // field and the selection screen all end up with the same setting.
            SettingsScreen.AdvancedMode = (!mAdvancedMode);
            mAdvancedMode = !mAdvancedMode;
            mSelectionScreen.AdvancedMode = mAdvancedMode;
        }

        //Description  : Open the tool settings form 
        private void cmdSettings_Click()
        {
            // The selection screen is not one of the main screen types, so ShowSettingsScreen
            // opens the settings form.
            this.ShowSettingsScreen(this.mSelectionScreen);
        }

        #region Designer
        //UI

        //Description  : Ovverrides dispose method
        protected override void Dispose(bool disposing)
        {
            // Disposes the designer components first, then the base form.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        //Parts of main selection screen that were designed
        protected override void InitializeComponent()
        {
            this.msToolbar = new System.Windows.Forms.MenuStrip();
            this.miTools = new System.Windows.Forms.ToolStripMenuItem();
            this.cmdImportConfig = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.cmdOpenTerminal = new System.Windows.Forms.ToolStripMenuItem();
            this.cmdOpenUpdater = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem3 = new System.Windows.Forms.ToolStripSeparator();
            this.cmdDeviceListToggle = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.cmdAdvancedView = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.cmdShowDebugLog = new System.Windows.Forms.ToolStripMenuItem();
            this.miHelp = new System.Windows.Forms.ToolStripMenuItem();
            this.cmdManual = new System.Windows.Forms.ToolStripMenuItem();
            this.cmdShowVersion = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripSeparator();
            this.cmdChecksoftwareUpdates = new System.Windows.Forms.ToolStripMenuItem();
            this.cmdCheckDeviceUpdates = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.cmdSettings = new System.Windows.Forms.ToolStripMenuItem();
            this.miMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.menuDeviceListToggle = new System.Windows.Forms.ToolStripMenuItem();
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
            this.cmdImportConfig,
            this.toolStripSeparator1,
            this.cmdOpenTerminal,
            this.cmdOpenUpdater,
            this.toolStripMenuItem3,
            this.cmdDeviceListToggle,
            this.toolStripSeparator3,
            this.cmdAdvancedView,
            this.toolStripSeparator2,
            this.cmdShowDebugLog});
            this.miTools.ForeColor = System.Drawing.Color.WhiteSmoke;
            this.miTools.Name = "miTools";
            this.miTools.Size = new System.Drawing.Size(49, 21);
            this.miTools.Text = "&Tools";
            this.miTools.DropDownItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.MsToolbar_ItemClicked);
            // 
            // cmdImportConfig
            // 
            this.cmdImportConfig.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cmdImportConfig.Name = "cmdImportConfig";
            this.cmdImportConfig.Size = new System.Drawing.Size(184, 22);
            this.cmdImportConfig.Text = "&Import Config File";
            this.cmdImportConfig.ToolTipText = "Import new Module configuration files";
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(181, 6);
            // 
            // cmdOpenTerminal
            // 
            this.cmdOpenTerminal.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cmdOpenTerminal.Name = "cmdOpenTerminal";
            this.cmdOpenTerminal.Size = new System.Drawing.Size(184, 22);
            this.cmdOpenTerminal.Text = "Torridon Terminal";
            this.cmdOpenTerminal.ToolTipText = "Open the Torridon Terminal application";
            // 
            // cmdOpenUpdater
            // 
            this.cmdOpenUpdater.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cmdOpenUpdater.Name = "cmdOpenUpdater";
            this.cmdOpenUpdater.Size = new System.Drawing.Size(184, 22);
            this.cmdOpenUpdater.Text = "Torridon Updater";
            this.cmdOpenUpdater.ToolTipText = "Open the Module Firmware update application";
            // 
            // toolStripMenuItem3
            // 
            this.toolStripMenuItem3.Name = "toolStripMenuItem3";
            this.toolStripMenuItem3.Size = new System.Drawing.Size(181, 6);
            // 
            // cmdDeviceListToggle
            // 
            this.cmdDeviceListToggle.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cmdDeviceListToggle.Name = "cmdDeviceListToggle";
            this.cmdDeviceListToggle.Size = new System.Drawing.Size(184, 22);
            this.cmdDeviceListToggle.Text = "View Demo Devices";
            this.cmdDeviceListToggle.ToolTipText = "View a list of Demo Devices";
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(181, 6);
            // 
            // cmdAdvancedView
            // 
            this.cmdAdvancedView.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cmdAdvancedView.Name = "cmdAdvancedView";
            this.cmdAdvancedView.Size = new System.Drawing.Size(184, 22);
            this.cmdAdvancedView.Text = "Advanced View";
            this.cmdAdvancedView.ToolTipText = "View detailed information for each device";
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(181, 6);
            // 
            // cmdShowDebugLog
            // 
            this.cmdShowDebugLog.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cmdShowDebugLog.Name = "cmdShowDebugLog";
            this.cmdShowDebugLog.Size = new System.Drawing.Size(184, 22);
            this.cmdShowDebugLog.Text = "Open Debug Log";
            this.cmdShowDebugLog.ToolTipText = "Show the content of the debug log";
            // 
            // miHelp
            // 
            this.miHelp.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.cmdManual,
            this.cmdShowVersion,
            this.toolStripMenuItem1,
            this.cmdChecksoftwareUpdates,
            this.cmdCheckDeviceUpdates,
            this.toolStripSeparator4,
            this.cmdSettings});
            this.miHelp.ForeColor = System.Drawing.Color.WhiteSmoke;
            this.miHelp.Name = "miHelp";
            this.miHelp.Size = new System.Drawing.Size(44, 21);
            this.miHelp.Text = "&Help";
            this.miHelp.DropDownItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.MsToolbar_ItemClicked);
            // 
            // cmdManual
            // 
            this.cmdManual.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cmdManual.Name = "cmdManual";
            this.cmdManual.Size = new System.Drawing.Size(240, 22);
            this.cmdManual.Text = "&Manual";
            this.cmdManual.ToolTipText = "Open the TestMonkey Manual";
            // 
            // cmdShowVersion
            // 
            this.cmdShowVersion.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cmdShowVersion.Name = "cmdShowVersion";
            this.cmdShowVersion.Size = new System.Drawing.Size(240, 22);
            this.cmdShowVersion.Text = "Version";
            this.cmdShowVersion.ToolTipText = "View the version of TestMonkey Currently running";
            // 
            // toolStripMenuItem1
            // 
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            this.toolStripMenuItem1.Size = new System.Drawing.Size(237, 6);
            // 
            // cmdChecksoftwareUpdates
            // 
            this.cmdChecksoftwareUpdates.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cmdChecksoftwareUpdates.Name = "cmdChecksoftwareUpdates";
            this.cmdChecksoftwareUpdates.Size = new System.Drawing.Size(240, 22);
            this.cmdChecksoftwareUpdates.Text = "&Check For TestMonkey Updates";
            this.cmdChecksoftwareUpdates.ToolTipText = "Check for new versions of TestMonkey";
            // 
            // cmdCheckDeviceUpdates
            // 
            this.cmdCheckDeviceUpdates.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cmdCheckDeviceUpdates.Name = "cmdCheckDeviceUpdates";
            this.cmdCheckDeviceUpdates.Size = new System.Drawing.Size(240, 22);
            this.cmdCheckDeviceUpdates.Text = "&Check For Module Updates";
            this.cmdCheckDeviceUpdates.ToolTipText = "Check for updates to all connected Modules";
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.toolStripSeparator4.Size = new System.Drawing.Size(237, 6);
            // 
            // cmdSettings
            // 
            this.cmdSettings.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cmdSettings.Name = "cmdSettings";
            this.cmdSettings.Size = new System.Drawing.Size(240, 22);
            this.cmdSettings.Text = "Settings";
            this.cmdSettings.ToolTipText = "Open TestMonkey settings";
            // 
            // miMenu
            // 
            this.miMenu.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.miMenu.AutoSize = false;
            this.miMenu.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.miMenu.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.miMenu.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuDeviceListToggle,
            this.menuAdvancedView,
            this.menuSettings});
            this.miMenu.ForeColor = System.Drawing.Color.White;
            this.miMenu.Image = global::TestMonkey.Properties.Resources.Menu;
            this.miMenu.Margin = new System.Windows.Forms.Padding(4, 0, 12, 0);
            this.miMenu.Name = "miMenu";
            this.miMenu.Padding = new System.Windows.Forms.Padding(0);
            this.miMenu.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.miMenu.Size = new System.Drawing.Size(20, 21);
            this.miMenu.ToolTipText = "Menu";
            this.miMenu.DropDownItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.MsToolbar_ItemClicked);
            // 
            // menuDeviceListToggle
            // 
            this.menuDeviceListToggle.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.menuDeviceListToggle.Name = "menuDeviceListToggle";
            this.menuDeviceListToggle.Size = new System.Drawing.Size(184, 22);
            this.menuDeviceListToggle.Text = "View Demo Devices";
            this.menuDeviceListToggle.ToolTipText = "View a list of Demo Devices";
            // 
            // menuAdvancedView
            // 
            this.menuAdvancedView.BackColor = System.Drawing.SystemColors.Control;
            this.menuAdvancedView.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.menuAdvancedView.Name = "menuAdvancedView";
            this.menuAdvancedView.Size = new System.Drawing.Size(184, 22);
            this.menuAdvancedView.Text = "Advanced View";
            this.menuAdvancedView.ToolTipText = "View detailed information for each device";
            // 
            // menuSettings
            // 
            this.menuSettings.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.menuSettings.Name = "menuSettings";
            this.menuSettings.Size = new System.Drawing.Size(184, 22);
            this.menuSettings.Text = "Settings";
            this.menuSettings.ToolTipText = "Open TestMonkeySettings";
            // 
            // InternalController
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(284, 261);
            this.Controls.Add(this.msToolbar);
            this.ForeColor = System.Drawing.SystemColors.ControlLightLight;
            this.Name = "InternalController";
            this.Text = "InternalController2";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.InternalController_FormClosing);
            this.msToolbar.ResumeLayout(false);
            this.msToolbar.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
        
    }
}
