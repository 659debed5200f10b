/*
 * Keeps a breaker module's device state and the three tabs of this window in step, in both
 * directions. SyncAllFromDevice is the central path: it reads the device into the module model,
 * then rebuilds the timing sources, the signal and source grids, the trigger, glitch and
 * power-injection controls and the measurement trees from that model. User edits travel back
 * through event handlers: timing controls raise SettingsUpdated, grid cells raise
 * CellValueChanged, text boxes commit on Enter or Leave, and each handler sends a set command and
 * then redraws from the model. The flags mGridSettingUp, mGlitchSettingUp and mIsSyncing are set
 * while code fills controls, so handlers do not echo those values back to the device. Three timers
 * run the auto hot-swap cycle, the measurement poll and the trigger status poll.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Renmeza.Torridon.StandardModules;
using Renmeza.Torridon.Controls;
using Renmeza.Torridon.Helpers;
using Renmeza.Torridon.Terminal;
using Renmeza.Torridon.LookAndFeel;
using Renmeza.Torridon.ModuleSelector;
using Renmeza.Torridon.Devices;
using System.IO;
using Renmeza.Support;
using Renmeza.Torridon;
using TestMonkey;
using Renmeza.Controls.TreeGrid;

using File = System.IO.File;

namespace TestMonkey {
    public partial class BreakerMainScreen : AbstractMainScreen {
        //Variables
        //Module and Source Pattern
        TorridonBreakerModule mModule;
        /// <summary>
        /// Timed sources only, held as TimingSource objects in the order the model lists them. Each
        /// Tag holds the ModuleSource it was built from, and SyncSourceChangesToModule compares
        /// against that Tag. The display and the six setup controls receive these same objects, so
        /// an edit made in one control is seen by all of them.
        /// </summary>
        List<TimingSource> mSources;
        /// <summary>
        /// Every source the model reports, timed or not. It supplies the items of the grid's source
        /// combo column and backs the name/number lookups. Its first entry is the fallback name
        /// when a source number is not found.
        /// </summary>
        List<ModuleSource> mRealSources;
        /// <summary>
        /// Signal list that the flat "View By Signals" grid is built from. It is reloaded on every
        /// sync.
        /// </summary>
        List<ModuleSignal> mRealSignals;

        /// <summary>
        /// True while code writes grid cells. treeSignalAssignment_CellValueChanged ignores changes
        /// made during that time, so rebuilding the grid does not send every cell value back to the
        /// device.
        /// </summary>
        bool mGridSettingUp;
        /// <summary>
        /// True while UpdateGlitchValues writes the glitch text boxes and the PRBS combo. Their
        /// TextChanged and SelectedIndexChanged handlers skip their work during that time.
        /// </summary>
        bool mGlitchSettingUp;

        /// <summary>
        /// Column indexes recorded by SetupSignalGridBasics, because the set of columns depends on
        /// module features. With both glitch and drive support the order is name 0, source 1,
        /// glitch 2, drive open 3, drive closed 4, state 5. Without either feature the state column
        /// is index 2.
        /// </summary>
        int mSigConnectionCol;
        int mSigGlitchCol;
        int mSigDriveOpenCol;
        int mSigDriveClosedCol;

        /// <summary>
        /// True while the auto hot-swap cycle runs. bToggleCycle_Click flips it, and
        /// timerCycle_Tick clears it when the cycle count is reached.
        /// </summary>
        bool mCycling;
        /// <summary>
        /// Set by the on/off time TextChanged handlers. Cycling will not start while either flag is
        /// false.
        /// </summary>
        bool mCycleOnTimeValid;
        bool mCycleOffTimeValid;
        /// <summary>
        /// Cycle on and off times in seconds. They are converted to timer milliseconds on each
        /// tick.
        /// </summary>
        float mCycleOnTime;
        float mCycleOffTime;

        /// <summary>
        /// The "please wait" splash. It is null when no splash is open, so ShowSyncDialog and
        /// CloseSyncDialog can be called in any order without opening a second splash.
        /// </summary>
        SyncSplash mSyncWaitDialog;
        /// <summary>
        /// Holds script lines logged while no script window is open, capped at 1000 entries.
        /// cmdScriptExecute_Click moves the buffered lines into a new window.
        /// </summary>
        List<CommsLogLine> mScriptLog;
        /// <summary>
        /// The script window. It is null until the View menu opens it, and a new instance replaces
        /// it on each open.
        /// </summary>
        ScriptExecuter mExecuteDialog;

        /// <summary>
        /// True during device reads. It keeps those reads out of the script log and buffer, and it
        /// stops the trigger combo handlers from sending values while their items are being
        /// refilled.
        /// </summary>
        bool mIsSyncing;
        
        /// <summary>
        /// File names, without extension, of the user pin-bounce patterns. All six setup controls
        /// are given this one list instance.
        /// </summary>
        List<string> mBouncePatternNames;

        //Classes
        //Constructors
        public BreakerMainScreen(TorridonBreakerModule Module, InternalController ParentClass) : base( Module, ParentClass) {
            // The designer controls must exist before any field below refers to them. No device
            // traffic happens in this constructor; the first sync runs from OnLoad.
            InitializeComponent();
            mGridSettingUp = false;
            mGlitchSettingUp = false;
            
            //Cycling variables
            mCycling = false;
            // Both times start as valid because the defaults of 30 s match the "30.0" text the
            // designer puts in the boxes, and 30 lies within the accepted range of 0.1 to 999999.
            mCycleOnTimeValid = true;
            mCycleOffTimeValid = true;
            mCycleOnTime = 30;
            mCycleOffTime = 30;

            //Splash log dialog
            mSyncWaitDialog = null;

            //Create the history log buffer
            mScriptLog = new List<CommsLogLine>();
            mExecuteDialog = null;
            mIsSyncing = false;

            mBouncePatternNames = new List<string>();
            // Patterns are searched under the shared application-data folder, including
            // subfolders. Only the bare file name is kept: "Bounce Patterns\sub\fast.bounce" is
            // listed as "fast", so equal names from different folders appear twice.
            string userPath = Path.Combine(Application.CommonAppDataPath, "Bounce Patterns");
            //Create a list of the pin bounce patterns that are available to select
            if (Directory.Exists(userPath)) { 
                string[] userBouncePatternPaths = Directory.GetFiles( userPath, "*.bounce", SearchOption.AllDirectories );
                string shortFilename;
                foreach( string userBounce in userBouncePatternPaths ) {
                    shortFilename = Path.GetFileNameWithoutExtension(userBounce);
                    mBouncePatternNames.Add(shortFilename );
                }

            }
        }

        //Methods
        //private methods
        #region Sync_Methods
        private bool SetupTimedSourceData() {
            // Rebuilds mSources from the model's source list. It keeps only SOURCE_TIMED sources,
            // while mRealSources keeps all of them. When the model returns null or an empty list,
            // mSources is left as it was.
            List<ModuleSource> realSources = mModule.Model_GetSourceData();
            mRealSources = realSources;

            if (realSources != null && realSources.Count > 0) {
                // The existing list is cleared rather than replaced, so a display that already
                // holds the list instance sees the new contents.
                if (mSources == null) {
                    mSources = new List<TimingSource>();
                } else {
                    mSources.Clear();
                }

                TimingSource newSource;
                foreach (ModuleSource realSource in realSources) {
                    if (realSource.SourceType == ModuleSource_Type.SOURCE_TIMED) {
                        newSource = new TimingSource();
                        newSource.BounceDutyCycle = realSource.BounceDutyCycle;
                        newSource.BounceLength = (TimeValue)realSource.BounceLength.Clone();
                        newSource.BouncePeriod = (TimeValue)realSource.BouncePeriod.Clone();
                        newSource.CustomPattern = realSource.BouncePattern;
                        newSource.Enabled = realSource.SourceEnabled;
                        newSource.InitialDelay = (TimeValue)realSource.InitialDelay.Clone();
                        newSource.Name = realSource.SourceName;
                        newSource.Tag = realSource;
                        // User patterns can be offered only when this source supports bounce and
                        // the module as a whole reports user bounce support.
                        newSource.UserBounceAvail = realSource.BounceAvail && mModule.SourceUserBounce_Present;
                        newSource.BounceAvail = realSource.BounceAvail;
                        newSource.EnableAvail = realSource.SourceEnableAvail;
                        // The device bounce mode is mapped to the control's pattern type. RANDOM
                        // becomes Simple, any other device mode becomes User, and a source without
                        // bounce gets None.
                        if( realSource.BounceAvail ) {
                            if(realSource.BounceMode == Device_SourceBounceMode.SOURCE_BOUNCE_MODE_RANDOM ) {
                                newSource.PinBounceMode = TimingSource.BouncePatternType.Simple;
                            } else {
                                newSource.PinBounceMode = TimingSource.BouncePatternType.User;
                            }
                        } else {
                            newSource.PinBounceMode = TimingSource.BouncePatternType.None;
                        }


                        mSources.Add(newSource);
                        // After each add, every source in the list is coloured again by its
                        // position. The first six get distinct colours, and any further ones get
                        // black. For example, the third timed source is always Lime, whatever its
                        // device source number is.
                        for (int pad = 0; pad < mSources.Count; pad++) {
                            switch (pad) {
                                case 0:
                                    mSources[pad].SourceColor = Color.Red;
                                    break;
                                case 1:
                                    mSources[pad].SourceColor = Color.FromArgb(255, 128, 0);
                                    break;
                                case 2:
                                    mSources[pad].SourceColor = Color.Lime;
                                    break;
                                case 3:
                                    mSources[pad].SourceColor = Color.Cyan;
                                    break;
                                case 4:
                                    mSources[pad].SourceColor = Color.Blue;
                                    break;
                                case 5:
                                    mSources[pad].SourceColor = Color.Fuchsia;
                                    break;
                                default:
                                    mSources[pad].SourceColor = Color.Black;
                                    break;
                            }
                        }
                    }

                }
            }
            // Returns true on every path, including when there is no source data.
            return true;
        }

        private bool[] ReturnBouncePattern(string PatternName) {
            // Passed to each setup control as its custom-bounce callback. It turns a pattern name
            // into its bit array through UserBounceEdit.
            return UserBounceEdit.GetPatternData(PatternName); 
        }

        private void CloseSyncDialog() {
            // Does nothing when no splash is open. Clearing the field lets the next ShowSyncDialog
            // create a fresh splash.
            if (mSyncWaitDialog != null) {
                mSyncWaitDialog.Close();
                mSyncWaitDialog = null;
            }
        }

        private void ShowSyncDialog() {
            if (mSyncWaitDialog == null) {
                // The splash is centred on this form. For a form at (100, 50) sized 1122 by 506,
                // the centre is (661, 303).
                Point screenCenter = new Point((int)Location.X + (this.Width/2), (int)Location.Y + (this.Height/2) );
                mSyncWaitDialog = new SyncSplash( screenCenter );
                mSyncWaitDialog.Show();
                // Lets the splash paint before the blocking device reads that follow; otherwise it
                // would stay blank until the sync finished.
                Application.DoEvents();
            }
        }

        /// <summary>
        /// Asks the user to confirm the exit and, on yes, closes the device connection.
        /// ClosingAlready tells it not to call Close again when it is already running inside a
        /// close. It returns whether the user confirmed.
        /// </summary>
        private bool CloseApp( bool ClosingAlready ) {
            if (MessageBox.Show("Are you sure you want to exit Testmonkey?",
                                    "Close?", MessageBoxButtons.YesNo, MessageBoxIcon.Question
                                    ) == DialogResult.Yes) {
                if (mModule != null) { mModule.Device.CloseConnection(); }
                if (!ClosingAlready) { Close(); }
                return true;
            } else {
                return false;
            }
        }
        
        /// <summary>
        /// Subscribed to the module's ScriptLineSent in SetupAfterConnection. While a sync runs,
        /// lines bypass the script window and buffer but still reach the event view.
        /// </summary>
        private void mDevice_ScriptLineSent(string Text, CommsLogLine_Type Type) {
            try {
                if (!mIsSyncing) {
                    if (mExecuteDialog != null && !mExecuteDialog.IsDisposed) {
                        mExecuteDialog.AppendLogLine(new CommsLogLine(Type, Text));
                    } else {
                        mScriptLog.Add( new CommsLogLine(Type, Text));
                        // Keeps the newest 1000 lines. The 1001st line removes the oldest one.
                        if (mScriptLog.Count > 1000) {
                            mScriptLog.RemoveAt(0);
                        }
                    }
                }

                if (mEventView != null && !mEventView.IsDisposed) {
                    mEventView.LogLine(Text, Type);
                }

            } catch {
                // Reached when the logging above throws. If the event view has been disposed, its
                // reference is dropped so later lines skip it.
                if (mEventView.IsDisposed) {
                    mEventView = null;
                }
            } 
        }

        /// <summary>
        /// The script window raises four sync requests; each one is routed to the matching Sync
        /// method, so the display catches up after scripted commands.
        /// </summary>
        private void mExecuteDialog_RunStateSync_Required() {
            SyncRunStateFromDevice();
        }

        /// <summary>
        /// Source is a device source number starting at 1; -1 asks for every source.
        /// </summary>
        private void mExecuteDialog_SourceSync_Required( int Source ) {
            SyncSourceFromDevice( Source );
        }

        private void mExecuteDialog_SignalSync_Required( string Signal ) {
            SyncSignalFromDevice( Signal );
        }

        private void mExecuteDialog_FullSync_Required() {
            SyncAllFromDevice();
        }
        #endregion

        #region Sync_Displays_Methods
        /// <summary>
        /// Binds the timed sources to the display and to the six setup controls. With exactly six
        /// sources, all controls are bound. With fewer, each unused control is disabled. With more,
        /// a fatal error is reported. Any exception is swallowed, which leaves the bindings as far
        /// as they got.
        /// </summary>
        private void SetupTimingPatternSources() {
            try {
                // Each sync adds the handlers below again, so the ones of the previous sync go first.
                displayPattern1.SettingsUpdated -= new TimingDisplay.SettingUpdated_Handler(SetupSource_SettingsUpdated);
                setupSource1.SettingsUpdated -= new TimingSourceSetup.SettingUpdated_Handler(SetupSource_SettingsUpdated);
                setupSource2.SettingsUpdated -= new TimingSourceSetup.SettingUpdated_Handler(SetupSource_SettingsUpdated);
                setupSource3.SettingsUpdated -= new TimingSourceSetup.SettingUpdated_Handler(SetupSource_SettingsUpdated);
                setupSource4.SettingsUpdated -= new TimingSourceSetup.SettingUpdated_Handler(SetupSource_SettingsUpdated);
                setupSource5.SettingsUpdated -= new TimingSourceSetup.SettingUpdated_Handler(SetupSource_SettingsUpdated);
                setupSource6.SettingsUpdated -= new TimingSourceSetup.SettingUpdated_Handler(SetupSource_SettingsUpdated);
                // SetupTimedSourceData returns true on every path, so this branch always runs.
                if (SetupTimedSourceData()) {
                    if (mSources.Count == 6) {
                        displayPattern1.SetSources(mSources);
                        displayPattern1.SettingsUpdated += new TimingDisplay.SettingUpdated_Handler(SetupSource_SettingsUpdated);

                        setupSource1.Source = mSources[0];
                        setupSource1.SettingsUpdated += new TimingSourceSetup.SettingUpdated_Handler(SetupSource_SettingsUpdated);
                        setupSource2.Source = mSources[1];
                        setupSource2.SettingsUpdated += new TimingSourceSetup.SettingUpdated_Handler(SetupSource_SettingsUpdated);
                        setupSource3.Source = mSources[2];
                        setupSource3.SettingsUpdated += new TimingSourceSetup.SettingUpdated_Handler(SetupSource_SettingsUpdated);
                        setupSource4.Source = mSources[3];
                        setupSource4.SettingsUpdated += new TimingSourceSetup.SettingUpdated_Handler(SetupSource_SettingsUpdated);
                        setupSource5.Source = mSources[4];
                        setupSource5.SettingsUpdated += new TimingSourceSetup.SettingUpdated_Handler(SetupSource_SettingsUpdated);
                        setupSource6.Source = mSources[5];
                        setupSource6.SettingsUpdated += new TimingSourceSetup.SettingUpdated_Handler(SetupSource_SettingsUpdated);

                        // The pattern list is rescanned before the controls get their callback, so
                        // any pattern they offer can be resolved by ReturnBouncePattern.
                        UpdatePinBouncePatternSelection();

                        setupSource1.SetCustomBounceRequest(ReturnBouncePattern);
                        setupSource2.SetCustomBounceRequest(ReturnBouncePattern);
                        setupSource3.SetCustomBounceRequest(ReturnBouncePattern);
                        setupSource4.SetCustomBounceRequest(ReturnBouncePattern);
                        setupSource5.SetCustomBounceRequest(ReturnBouncePattern);
                        setupSource6.SetCustomBounceRequest(ReturnBouncePattern);

                    } else if (mSources.Count < 6) {
                        displayPattern1.SetSources(mSources);
                        displayPattern1.SettingsUpdated += new TimingDisplay.SettingUpdated_Handler(SetupSource_SettingsUpdated);

                        // The unused controls are handled one by one: a control is bound only when
                        // a source exists at its position, and disabled otherwise.
                        if (mSources.Count > 0) {
                            setupSource1.Source = mSources[0];
                            setupSource1.SettingsUpdated += new TimingSourceSetup.SettingUpdated_Handler(SetupSource_SettingsUpdated);
                        } else {
                            setupSource1.Enabled = false;
                        }
                        if (mSources.Count > 1) {
                            setupSource2.Source = mSources[1];
                            setupSource2.SettingsUpdated += new TimingSourceSetup.SettingUpdated_Handler(SetupSource_SettingsUpdated);
                        } else {
                            setupSource2.Enabled = false;
                        }
                        if (mSources.Count > 2) {
                            setupSource3.Source = mSources[2];
                            setupSource3.SettingsUpdated += new TimingSourceSetup.SettingUpdated_Handler(SetupSource_SettingsUpdated);
                        } else {
                            setupSource3.Enabled = false;
                        }
                        if (mSources.Count > 3) {
                            setupSource4.Source = mSources[3];
                            setupSource4.SettingsUpdated += new TimingSourceSetup.SettingUpdated_Handler(SetupSource_SettingsUpdated);
                        } else {
                            setupSource4.Enabled = false;
                        }
                        if (mSources.Count > 4) {
                            setupSource5.Source = mSources[4];
                            setupSource5.SettingsUpdated += new TimingSourceSetup.SettingUpdated_Handler(SetupSource_SettingsUpdated);
                        } else {
                            setupSource5.Enabled = false;
                        }
                        if (mSources.Count > 5) {
                            setupSource6.Source = mSources[5];
                            setupSource6.SettingsUpdated += new TimingSourceSetup.SettingUpdated_Handler(SetupSource_SettingsUpdated);
                        } else {
                            setupSource6.Enabled = false;
                        }

                        UpdatePinBouncePatternSelection();

                        if (mSources.Count > 0) { setupSource1.SetCustomBounceRequest(ReturnBouncePattern); }
                        if (mSources.Count > 1) { setupSource2.SetCustomBounceRequest(ReturnBouncePattern); }
                        if (mSources.Count > 2) { setupSource3.SetCustomBounceRequest(ReturnBouncePattern); }
                        if (mSources.Count > 3) { setupSource4.SetCustomBounceRequest(ReturnBouncePattern); }
                        if (mSources.Count > 4) { setupSource5.SetCustomBounceRequest(ReturnBouncePattern); }
                        if (mSources.Count > 5) { setupSource6.SetCustomBounceRequest(ReturnBouncePattern); }
                        
                    } else {
                        // More than six timed sources cannot be placed in the six setup controls.
                        ExceptionThrown("Fatal Error: More sources are defined than can be handled by testmonkey!", true, null);
                    }
                }

            } catch {
            }
        }

        /// <summary>
        /// Rebuilds the columns of the signal grid from the module's features and records their
        /// indexes for the refresh methods. The source combo takes its items from mRealSources, so
        /// SetupTimingPatternSources must run first. The rows are added later by RefreshSignalGrid,
        /// which relies on the indexes stored here.
        /// </summary>
        private void SetupSignalGridBasics() {
            int colCount = 0;

            treeSignalAssignment.Columns.Clear();
            treeSignalAssignment.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;

            //Does the unit have glitching
            ModuleGlitcher glitchData = mModule.Model_GetGlitchData();
            bool isGlitchControl = false;
            // The glitch column exists only when glitch data exists and reports per-signal
            // glitching.
            if(glitchData != null && glitchData.SignalGlitchAvail) { isGlitchControl = true; }
            bool isDriveControl = false;
            if(mModule.SignalDrive_Present) { isDriveControl = true; }

            // EditOnEnter opens a combo on the first click. Together with the immediate commit in
            // CurrentCellDirtyStateChanged, a choice is sent to the device as soon as it is
            // picked.
            treeSignalAssignment.EditMode = DataGridViewEditMode.EditOnEnter;
            TreeGridColumn treeCol = new TreeGridColumn();
            treeCol.Name = "colSigName";
            treeCol.HeaderText = "Signal / Group Name";
            treeSignalAssignment.Columns.Add(treeCol);
            // Both width branches here and below give the same value, so the feature flags do not
            // change the column widths.
            treeSignalAssignment.Columns[colCount].ReadOnly = true;
            if (isGlitchControl) {
                treeSignalAssignment.Columns[colCount].Width = 230;
            } else {
                treeSignalAssignment.Columns[colCount].Width = 230;
            }
            colCount++;

            // Lists every source, timed or not, by name. A combo cell can show only values in its
            // items, which is why RefreshSignalGrid inserts "Mixed" and "N/A" into individual
            // cells.
            DataGridViewComboBoxColumn comboCol = new DataGridViewComboBoxColumn();
            comboCol.Name = "colSourceNum";
            comboCol.HeaderText = "Source Assignment";
            foreach (ModuleSource realSource in mRealSources) {
                comboCol.Items.Add(realSource.SourceName);
            }
            treeSignalAssignment.Columns.Add(comboCol);
            treeSignalAssignment.Columns[colCount].ReadOnly = false;
            if (isGlitchControl) {
                treeSignalAssignment.Columns[colCount].Width = 170;
            } else {
                treeSignalAssignment.Columns[colCount].Width = 170;
            }

            if (isGlitchControl) { 
                colCount++;
                comboCol = new DataGridViewComboBoxColumn();
                comboCol.Name = "colGlitch";
                comboCol.HeaderText = "Glitch Enable";
                comboCol.Items.Add("ON");
                comboCol.Items.Add("OFF");
                treeSignalAssignment.Columns.Add(comboCol);
                treeSignalAssignment.Columns[colCount].ReadOnly = false;
                treeSignalAssignment.Columns[colCount].Width = 150;
                // Recorded only when the column is added; CellValueChanged compares column indexes
                // against these fields.
                mSigGlitchCol = colCount;
            }

            if(isDriveControl) {
                colCount++;
                // The drive options are NONE, HIGH and LOW, in that order. UpdateSignalGridData
                // indexes the same three strings by the drive enum value.
                DataGridViewComboBoxColumn comboColDO = new DataGridViewComboBoxColumn();
                comboColDO.Name = "colOpenDrive";
                comboColDO.HeaderText = "Drive Open";
                comboColDO.Items.Add("NONE");
                comboColDO.Items.Add("HIGH");
                comboColDO.Items.Add("LOW");
                treeSignalAssignment.Columns.Add(comboColDO);
                treeSignalAssignment.Columns[colCount].ReadOnly = false;
                treeSignalAssignment.Columns[colCount].Width = 95;
                mSigDriveOpenCol = colCount;

                colCount++;
                DataGridViewComboBoxColumn comboColDC = new DataGridViewComboBoxColumn();
                comboColDC.Name = "colClosedDrive";
                comboColDC.HeaderText = "Drive Closed";
                comboColDC.Items.Add("NONE");
                comboColDC.Items.Add("HIGH");
                comboColDC.Items.Add("LOW");
                treeSignalAssignment.Columns.Add(comboColDC);
                treeSignalAssignment.Columns[colCount].ReadOnly = false;
                treeSignalAssignment.Columns[colCount].Width = 90;
                mSigDriveClosedCol = colCount;
            }

            // The connection state column is always last, so its index depends on which optional
            // columns were added before it.
            colCount++;
            treeSignalAssignment.Columns.Add("colSigState", "Connection State");
            treeSignalAssignment.Columns[colCount].ReadOnly = true;
            if (isGlitchControl) {
                treeSignalAssignment.Columns[colCount].Width = 120;
            } else {
                treeSignalAssignment.Columns[colCount].Width = 120;
            }
            mSigConnectionCol = colCount;
        }

        /// <summary>
        /// Three fixed columns: name, type and connection state. RefreshSourceGrid fills the cells
        /// by position.
        /// </summary>
        private void SetupSourceGridBasics() {
            treeSourceStates.Columns.Clear();
            treeSourceStates.Columns.Add("colSourceName", "Source Name");
            treeSourceStates.Columns.Add("colSourceType", "Source Type");
            treeSourceStates.Columns.Add("colSourceState", "Connection State");
            treeSourceStates.Columns[0].ReadOnly = true;
            treeSourceStates.Columns[1].ReadOnly = true;
            treeSourceStates.Columns[0].Width = 100;
            treeSourceStates.Columns[1].Width = 100;
        }

        /// <summary>
        /// Fills the PRBS ratio list and chooses the glitch timing diagram by glitch engine
        /// version. Both pictures sit at the same place, and BringToFront decides which one shows,
        /// with the two length labels brought above it. Version 1 shows a cycle count; any later
        /// version relabels that box as a cycle length that takes a time value.
        /// </summary>
        private void SetupGlitchControls() {
            if (mModule.Model_GetGlitchData() != null) {
                int glitchVersion = mModule.Model_GetGlitchData().SignalGlitchVersion;

                // The ratio items are filled before UpdateGlitchValues selects the device's
                // current ratio, so that ratio can be found among them.
                List<string> prbsRatios = mModule.Model_GetPrbsRatios();
                comboPrbsValue.Items.Clear();
                foreach (string ratio in prbsRatios) {
                    comboPrbsValue.Items.Add(ratio);
                }


                if (glitchVersion == 1) {
                    pictureBoxGlitch.BringToFront();
                    labGlitLength.BringToFront();
                    labOffLength.BringToFront();
                } else if (glitchVersion > 1) {
                    labGlitchCycleCount.Text = "Glitch Cycle Length";
                    toolTip1.SetToolTip(tbCycleCount, "The length of each glitch (integer value and time unit - nS, mS etc)");
                    pictureBoxGlitchAdv.BringToFront();
                    labGlitLength.BringToFront();
                    labOffLength.BringToFront();
                }

                UpdateGlitchValues(glitchVersion);
            } else {
                // Without glitch data, every start control and input is disabled. Stop is not
                // listed because the designer creates it disabled.
                bGlitchCycle.Enabled = false;
                bGlitOnce.Enabled = false;
                bGlitchPrbs.Enabled = false;
                tbCycleCount.Enabled = false;
                tbGlitchLength.Enabled = false;
                comboPrbsValue.Enabled = false;

                groupGlitching.Text += " - Not Supported";
            }
        }

        /// <summary>
        /// Reads each trigger setting from the module and selects it in its combo. A combo is
        /// written only when its selection differs from the device value. The combo handlers call
        /// this method again after a set, so the comparison ends that loop on the second pass, when
        /// the values already match.
        /// </summary>
        private void SetupTriggerControls() {
            if (mModule.Triggering_Present) {
                groupTrigger.Enabled = true;

                #region Trigger_In
                //Trigger IN Mode
                string currentMode;
                mModule.GetTriggerInMode(out currentMode);
                if (comboTriggerInMode.SelectedItem == null || comboTriggerInMode.SelectedItem.ToString() != currentMode) {
                    comboTriggerInMode.SelectedItem = currentMode;
                }

                //Trigger IN Source
                string source;
                mModule.GetTriggerInSource(out source);
                if (comboTriggerInSource.SelectedItem == null || comboTriggerInSource.SelectedItem.ToString() != source) {
                    comboTriggerInSource.SelectedItem = source;
                }

                //Update interface to disable unsupported options
                if (source == "GLITCH") {
                    comboTriggerInGlitchMode.Enabled = true;
                } else {
                    comboTriggerInGlitchMode.Enabled = false;
                }


                //Trigger IN Glitch Mode
                string glitchMode;
                mModule.GetTriggerInGlitchMode(out glitchMode);
                if (comboTriggerInGlitchMode.SelectedItem == null || comboTriggerInGlitchMode.SelectedItem.ToString() != glitchMode) {
                    comboTriggerInGlitchMode.SelectedItem = glitchMode;
                }
                #endregion

                #region Trigger_Out
                //Trigger OUT
                string currentModeOut;
                mModule.GetTriggerOutMode(out currentModeOut);
                if (comboTriggerOutMode.SelectedItem == null || comboTriggerOutMode.SelectedItem.ToString() != currentModeOut) {
                    comboTriggerOutMode.SelectedItem = currentModeOut;
                }
                #endregion

                #region Trigger_In_Polarity
                //Trigger IN Polarity
                string currentTypeIn;
                mModule.GetTriggerInType(out currentTypeIn);
                if (comboTriggerInType.SelectedItem == null || comboTriggerInType.SelectedItem.ToString() != currentTypeIn) {
                    comboTriggerInType.SelectedItem = currentTypeIn;
                }

                // The trigger IN type combo is disabled when the trigger IN action is "OFF".
                if (comboTriggerInMode.SelectedItem.ToString() == "OFF") {
                    comboTriggerInType.Enabled = false;
                } else {
                    comboTriggerInType.Enabled = true;
                }
                #endregion
            } else {
                groupTrigger.Enabled = false;
            }
        }
        
        #region ptih
        /// <summary>
        /// The Injection menu is shown only for modules with power injection, and its check mark
        /// mirrors the device's sync enable.
        /// </summary>
        private void SetupPowerInjectionControls() {
            if (mModule.PowerInjection_Present) {
                this.menuInjection.Visible = true;

                #region ptih_sync_state
                //Sync Enable
                bool syncEnable;
                mModule.GetPowerInjectionSyncEnable(out syncEnable);
                cmdInjectSyncEnable.Checked = (syncEnable);
                #endregion
                
            } else {
                this.menuInjection.Visible = false;
            }
        }
        #endregion

        /// <summary>
        /// First-time setup, run from OnLoad. It sets the title, shows the wait cursor and splash,
        /// subscribes to script lines so that later commands are logged, then runs a full sync. It
        /// returns false only when one of these steps throws.
        /// </summary>
        public bool SetupAfterConnection() {
            bool blRetValue = true;
            try {
                RefreshWindowTitle();
                Cursor = Cursors.WaitCursor;
                ShowSyncDialog();
                mModule.ScriptLineSent += mDevice_ScriptLineSent;
                SyncAllFromDevice();
                AutoScroll = true;
                // The minimum scroll size is close to the designer client size of 1122 by 506, so
                // scrollbars appear once the window is made smaller than the layout.
                AutoScrollMinSize = new Size(1120, 500);
            } 
            catch { 
                blRetValue = false; 
            }
            return blRetValue;
        }

        /// <summary>
        /// Runs after any edit in the timing display or a setup control. The changes are pushed to
        /// the device first. Then all seven controls are redrawn, because they share the same
        /// TimingSource objects and a value read back after a failed set must appear everywhere.
        /// </summary>
        private void SetupSource_SettingsUpdated() {
            SyncSourceChangesToModule();
            displayPattern1.Refresh();
            setupSource1.RefreshDisplay();
            setupSource2.RefreshDisplay();
            setupSource3.RefreshDisplay();
            setupSource4.RefreshDisplay();
            setupSource5.RefreshDisplay();
            setupSource6.RefreshDisplay();
        }

        /// <summary>
        /// Rebuilds both measurement trees from the model and hides whichever group has nothing to
        /// show. Measurements are split by Type: "ADC" entries fill treePowerMeasurements, shown
        /// under "Internal Measurements", and "Voltage", "Current" and "Power" entries fill
        /// treePicMeasurements, shown under "Module Measurements". Any other type is left out.
        /// </summary>
        private void SetupVoltageMonitoring() {
            treePicMeasurements.Nodes.Clear();
            treePicMeasurements.Columns.Clear();
            treePowerMeasurements.Nodes.Clear();
            treePowerMeasurements.Columns.Clear();
            treePicMeasurements.EditMode = DataGridViewEditMode.EditProgrammatically;
            treePowerMeasurements.EditMode = DataGridViewEditMode.EditProgrammatically;

            List<ModuleMeasurement> meas = mModule.Model_GetMeasurements();
            if (meas != null && meas.Count > 0) {

                List<ModuleMeasurement> powerMeasurements = new List<ModuleMeasurement>();
                List<ModuleMeasurement> picMeasurements = new List<ModuleMeasurement>();
                foreach (ModuleMeasurement measurement in meas) {
                    switch (measurement.Type) {
                        case "Voltage":
                        case "Current":
                        case "Power":
                            powerMeasurements.Add(measurement);
                            break;
                        case "ADC":
                            picMeasurements.Add(measurement);
                            break;
                    }
                }

                #region PIC_Measurements
                if (picMeasurements.Count > 0) {
                    // The two hidden columns hold the raw measurement name and type.
                    // UpdateMeasurements reads them to query the device, so they must stay in step
                    // with the visible label.
                    treePowerMeasurements.Columns.Add("colMeasName", "Name");
                    treePowerMeasurements.Columns.Add("colMeas", "Measurement");
                    treePowerMeasurements.Columns.Add("colName", "");
                    treePowerMeasurements.Columns.Add("colType", "");
                    treePowerMeasurements.Columns["colName"].Visible = false;
                    treePowerMeasurements.Columns["colType"].Visible = false;

                    treePowerMeasurements.Columns["colMeasName"].Width = 130;

                    foreach (ModuleMeasurement meas1 in picMeasurements) {
                        
                        string DisplayName = meas1.Name;
                        if (meas1.Unit != null) {
                            // A missing unit is shown as mV; for example, a measurement named
                            // "3V3" with no unit is listed as "3V3 (mV)".
                            DisplayName += " (" + meas1.Unit + ")";
                        } else {
                            DisplayName += " (mV)";
                        }

                        treePowerMeasurements.Nodes.Add(new object[] { DisplayName, "", meas1.Name, meas1.Type });
                    }
                    // The poll runs every 3 seconds but only reads values while the auto-update
                    // box is ticked.
                    timerMeasure.Enabled = true;

                } else {
                    // With no ADC entries, the internal group is hidden and the module group moves
                    // into its spot at the top.
                    groupPowerMeasurements.Visible = false;
                    groupPowerMeasurements.Enabled = false;
                    groupPicMeasurements.Location = groupPowerMeasurements.Location;
                }

                #endregion

                #region LC_Measurements
                if (powerMeasurements.Count > 0) {
                    treePicMeasurements.Columns.Add("colMeasName", "Name");
                    treePicMeasurements.Columns.Add("colMeas", "Measurement");
                    treePicMeasurements.Columns.Add("colName", "");
                    treePicMeasurements.Columns.Add("colType", "");
                    treePicMeasurements.Columns["colName"].Visible = false;
                    treePicMeasurements.Columns["colType"].Visible = false;

                    treePicMeasurements.Columns["colMeasName"].Width = 130;

                    foreach (ModuleMeasurement meas1 in powerMeasurements) {
                        
                        string DisplayName = meas1.Name;
                        if (meas1.Unit != null) {
                            DisplayName += " (" + meas1.Unit + ")";
                        } else {
                            DisplayName += " (mV)";
                        }

                        treePicMeasurements.Nodes.Add(new object[] { DisplayName, "", meas1.Name, meas1.Type });


                    }
                    timerMeasure.Enabled = true;

                } else {
                    // With no power entries but ADC entries present, the module group is hidden.
                    // With neither kind, only its tree and notes are blanked. When the model
                    // reports no measurements at all, nothing is hidden and the poll is not
                    // started.
                    if (picMeasurements.Count > 0) {
                        groupPicMeasurements.Visible = false;
                        groupPicMeasurements.Enabled = false;
                    } else {
                        treePicMeasurements.Visible = false;
                        labVoltText1.Text = "";
                        labVoltText2.Text = "";
                    }
                }
                #endregion
            }
        }
        #endregion

        //Public Functions
        public bool SyncAllFromDevice() {
            // Full refresh: the module reads everything from the device, then each display is
            // rebuilt from the model. The order matters. The sources come before the grid columns
            // that list them, the columns come before the rows that use their indexes, and the
            // trigger combos are filled before SetupTriggerControls selects within them.
            // mIsSyncing stays true throughout, so refilling the trigger combos sends nothing
            // back. The finally block resets the flag, cursor and splash even on failure.
            bool blRetValue = false;
            using (DisplayWaitCursor wait = new DisplayWaitCursor(this)) {
                try {
                    ShowSyncDialog();
                    mIsSyncing = true;
                    CommandResponse resTmp = mModule.SyncFromDevice();
                    LogCmdResponse(resTmp);

                    // Only an OK response from the bulk read leads to the rebuild; otherwise an
                    // error is reported and false is returned.
                    if (resTmp.Status == CommandResponse_Status.RESPONSE_OK) {
                        SetupTimingPatternSources();
                        mRealSignals = mModule.Model_GetSignalData();
                        SetupSignalGridBasics();
                        SetupSourceGridBasics();

                        // A module with no groups is forced into the flat view, and the group view
                        // is disabled.
                        if (mModule.Model_GetSignalGroupData().Count == 0) {
                            radioBySignals.Checked = true;
                            radioByGroup.Enabled = false;
                        }

                        RefreshSignalGrid();
                        RefreshSourceGrid();

                        //Fill the supported trigger in modes
                        List<string> validModes = mModule.Model_GetTriggerInModes();
                        comboTriggerInMode.Items.Clear();
                        foreach (string item in validModes) {
                            comboTriggerInMode.Items.Add(item);
                        }

                        //Fill the supported trigger out modes
                        validModes = mModule.Model_GetTriggerOutModes();
                        comboTriggerOutMode.Items.Clear();
                        foreach (string item in validModes) {
                            comboTriggerOutMode.Items.Add(item);
                        }

                        //Fill the supported trigger in sources
                        validModes = mModule.Model_GetTriggerInSources();
                        comboTriggerInSource.Items.Clear();
                        foreach (string item in validModes) {
                            comboTriggerInSource.Items.Add(item);
                        }

                        //Fill the supported trigger in glitch modes
                        validModes = mModule.Model_GetTriggerInGlitchModes();
                        comboTriggerInGlitchMode.Items.Clear();
                        foreach (string item in validModes) {
                            comboTriggerInGlitchMode.Items.Add(item);
                        }

                        //Fill the supported trigger in types
                        validModes = mModule.Model_GetTriggerTypes();
                        comboTriggerInType.Items.Clear();
                        foreach (string item in validModes) {
                            comboTriggerInType.Items.Add(item);
                        }

                        //Disable the source option if there is nothing to choose
                        if (comboTriggerInSource.Items.Count < 2) {
                            comboTriggerInSource.Enabled = false;
                        }

                        UpdateHotPlugState();
                        SetupGlitchControls();
                        SetupTriggerControls();
                        SetupPowerInjectionControls();
                        SetupVoltageMonitoring();
                        UpdateMeasurements();
                        displayPattern1.Refresh();

                        // The trigger status poll starts only after a successful sync.
                        timerStatus.Enabled = true;

                        blRetValue = true;
                    } else {
                        blRetValue = false;
                        ExceptionThrown("Error - Failed to sync correctly\nCheck connections and contact support@device-vendor.example if the problem persists\n\nException: " + resTmp.Message, true, null);
                    }
                } catch {
                    // Any exception during the sync makes it return false without a message of its
                    // own.
                    blRetValue = false;
                
                } finally {
                    mIsSyncing = false;
                    Cursor = Cursors.Default;
                    CloseSyncDialog();
                }
            }

            return blRetValue;
        }

        /// <summary>
        /// Sends the changes made to each timed source to the device. Each field is compared with
        /// the model value in the ModuleSource Tag, and only differing fields are sent. When a set
        /// fails, the device value is read back into the TimingSource, so the controls return to
        /// what the device holds. Bounce fields are handled only for sources with bounce support.
        /// </summary>
        private void SyncSourceChangesToModule() {
            foreach (TimingSource source in mSources) {
                ModuleSource mSource = (ModuleSource)source.Tag;
                if (source.InitialDelay != mSource.InitialDelay) {
                    CommandResponse response = mModule.SetSourceInitialDelay(mSource.SourceNumber, source.InitialDelay);
                    LogCmdResponse(response);
                    if (response.Status != CommandResponse_Status.RESPONSE_OK) {
                        response = mModule.GetSourceInitialDelay(mSource.SourceNumber, out source.InitialDelay);
                        LogCmdResponse(response);
                    }
                }

                if (mSource.BounceAvail) {
                    if (source.BounceLength != mSource.BounceLength) {
                        CommandResponse response = mModule.SetSourceBounceLength(mSource.SourceNumber, source.BounceLength);
                        LogCmdResponse(response);
                        if (response.Status != CommandResponse_Status.RESPONSE_OK) {
                            response = mModule.GetSourceBounceLength(mSource.SourceNumber, out source.BounceLength);
                            LogCmdResponse(response);
                        }
                        
                    }
                    // Bounce period is compared as a whole number of microseconds, so a period of
                    // 1 mS and one of 1000 uS count as equal.
                    if (source.BouncePeriod.ToLongTime( TimeUnit.uS ) != mSource.BouncePeriod.ToLongTime( TimeUnit.uS)) {
                        CommandResponse response = mModule.SetSourceBouncePeriod(mSource.SourceNumber, source.BouncePeriod);
                        LogCmdResponse(response);
                        if (response.Status != CommandResponse_Status.RESPONSE_OK) {
                            response = mModule.GetSourceBouncePeriod(mSource.SourceNumber, out source.BouncePeriod);
                            LogCmdResponse(response);
                        }
                    }
                    if (source.BounceDutyCycle != mSource.BounceDutyCycle) {
                        CommandResponse response = mModule.SetSourceBounceDutyCycle(mSource.SourceNumber, source.BounceDutyCycle);
                        LogCmdResponse(response);
                        if (response.Status != CommandResponse_Status.RESPONSE_OK) {
                            response = mModule.GetSourceBounceDutyCycle(mSource.SourceNumber, out source.BounceDutyCycle);
                            LogCmdResponse(response);
                        }
                    }
                    string newValue = source.PinBounceMode.ToString();
                    // The pattern type is mapped to a device mode. Simple maps to RANDOM. None
                    // maps to RANDOM only when the device is not already in that mode. User maps
                    // to CUSTOM.
                    if (source.PinBounceMode.ToString() != mSource.BounceMode.ToString()) {
                        if (newValue == TimingSource.BouncePatternType.None.ToString() && mSource.BounceMode != Device_SourceBounceMode.SOURCE_BOUNCE_MODE_RANDOM) {
                            LogCmdResponse(mModule.SetSourceBounceMode(mSource.SourceNumber, Device_SourceBounceMode.SOURCE_BOUNCE_MODE_RANDOM));
                        } else if (newValue == TimingSource.BouncePatternType.Simple.ToString()) {
                            LogCmdResponse(mModule.SetSourceBounceMode(mSource.SourceNumber, Device_SourceBounceMode.SOURCE_BOUNCE_MODE_RANDOM));
                        } else if (newValue == TimingSource.BouncePatternType.User.ToString()) {
                            LogCmdResponse(mModule.SetSourceBounceMode(mSource.SourceNumber, Device_SourceBounceMode.SOURCE_BOUNCE_MODE_CUSTOM));
                        }
                    }

                    // The pattern is compared bit by bit over the TimingSource's length, and the
                    // whole pattern is sent once on the first difference. For example, two 8-bit
                    // patterns that differ at bit 3 cause one send of all 8 bits.
                    bool patternChange = false;
                    for (int bitno = 0; bitno < source.CustomPattern.Length; bitno++) {
                        if (mSource.BouncePattern[bitno] != source.CustomPattern[bitno]) {
                            patternChange = true;
                            break;
                        }
                    }
                    if (patternChange) {
                        LogCmdResponse(mModule.SetSourceBouncePattern(mSource.SourceNumber, source.CustomPattern));
                    }
                }

                // An enable change can change which signals are connected, so both grids are
                // refreshed after it.
                if (mSource.SourceEnableAvail && source.Enabled != mSource.SourceEnabled) {
                    CommandResponse response = mModule.SetSourceEnable(mSource.SourceNumber, source.Enabled);
                    LogCmdResponse(response);
                    if (response.Status != CommandResponse_Status.RESPONSE_OK) {
                        response = mModule.GetSourceEnable(mSource.SourceNumber, out source.Enabled);
                        LogCmdResponse(response);
                    }
                    UpdateSignalGridData();
                    RefreshSourceGrid();
                }
            }
            Console.Write("Debug");
        }

        /// <summary>
        /// Reads one source's seven parameters, or every source's when Source is -1, passing the
        /// extra true argument the Sync methods use. The out values are discarded, and the display
        /// is then rebuilt from the module model. The range check uses the number of timed sources,
        /// so a number above that count is not read, but the display is still rebuilt.
        /// </summary>
        private bool SyncSourceFromDevice( int Source ) {
            bool blRetValue = false;
            CommandResponse resTmp = new CommandResponse();
            try {
                this.Cursor = Cursors.WaitCursor;
                ShowSyncDialog();
                // resTmp is set to OK here, and the reads below do not change it, so the rebuild
                // branch runs whenever nothing throws.
                resTmp.Status = CommandResponse_Status.RESPONSE_OK;
                mIsSyncing = true;

                int intTmp;
                bool blTmp;
                bool[] blBounce;
                TimeValue tmTime;
                Device_SourceBounceMode breakBounce;

                if (Source > 0 && Source <= mSources.Count) {
                    mModule.GetSourceBounceDutyCycle(Source, out intTmp, true);
                    mModule.GetSourceBounceLength(Source, out tmTime, true);
                    mModule.GetSourceBounceMode(Source, out breakBounce, true);
                    mModule.GetSourceBouncePattern(Source, out blBounce, true);
                    mModule.GetSourceBouncePeriod(Source, out tmTime, true);
                    mModule.GetSourceEnable(Source, out blTmp, true);
                    mModule.GetSourceInitialDelay(Source, out tmTime, true);
                } else if (Source == -1) {
                    for (Source = 1; Source <= mSources.Count; Source++) {
                        mModule.GetSourceBounceDutyCycle(Source, out intTmp, true);
                        mModule.GetSourceBounceLength(Source, out tmTime, true);
                        mModule.GetSourceBounceMode(Source, out breakBounce, true);
                        mModule.GetSourceBouncePattern(Source, out blBounce, true);
                        mModule.GetSourceBouncePeriod(Source, out tmTime, true);
                        mModule.GetSourceEnable(Source, out blTmp, true);
                        mModule.GetSourceInitialDelay(Source, out tmTime, true);
                    }
                }

                // Same rebuild as SyncAllFromDevice, without refilling the trigger combos and
                // without the trigger and power-injection setup.
                if (resTmp.Status == CommandResponse_Status.RESPONSE_OK) {
                    SetupTimingPatternSources();
                    mRealSignals = mModule.Model_GetSignalData();
                    SetupSignalGridBasics();
                    SetupSourceGridBasics();

                    if (mModule.Model_GetSignalGroupData().Count == 0) {
                        radioBySignals.Checked = true;
                        radioByGroup.Enabled = false;
                    }

                    RefreshSignalGrid();
                    RefreshSourceGrid();

                    UpdateHotPlugState();
                    SetupGlitchControls();
                    SetupVoltageMonitoring();
                    UpdateMeasurements();
                    displayPattern1.Refresh();
                    blRetValue = true;
                } else {
                    blRetValue = false;
                }
            } catch {
                blRetValue = false;

            } finally {
                mIsSyncing = false;
                Cursor = Cursors.Default;
                CloseSyncDialog();

            }
            return blRetValue;
        }

        /// <summary>
        /// Reads one signal's source and glitch enable from the device, then runs the same display
        /// rebuild as the other partial syncs.
        /// </summary>
        private bool SyncSignalFromDevice(string Signal) {
            bool blRetValue = false;
            CommandResponse resTmp = new CommandResponse();
            try {
                Cursor = Cursors.WaitCursor;
                ShowSyncDialog();
                resTmp.Status = CommandResponse_Status.RESPONSE_OK;
                mIsSyncing = true;

                int intTmp;
                mModule.GetSignalSource(Signal, out intTmp, true);
                bool blTmp;
                mModule.GetSignalGlitchEnable(Signal, out blTmp, true);

                if (resTmp.Status == CommandResponse_Status.RESPONSE_OK) {
                    SetupTimingPatternSources();
                    mRealSignals = mModule.Model_GetSignalData();
                    SetupSignalGridBasics();
                    SetupSourceGridBasics();

                    if (mModule.Model_GetSignalGroupData().Count == 0) {
                        radioBySignals.Checked = true;
                        radioByGroup.Enabled = false;
                    }

                    RefreshSignalGrid();
                    RefreshSourceGrid();

                    UpdateHotPlugState();
                    SetupGlitchControls();
                    SetupVoltageMonitoring();
                    UpdateMeasurements();
                    displayPattern1.Refresh();
                    blRetValue = true;
                } else {
                    blRetValue = false;
                }
            } catch {
                blRetValue = false;

            } finally {
                mIsSyncing = false;
                Cursor = Cursors.Default;
                CloseSyncDialog();

            }
            return blRetValue;
        }

        /// <summary>
        /// Reads the hot-plug state and glitch sequence state from the device, then rebuilds the
        /// display, so the plug buttons and glitch controls reflect a run started by a script.
        /// </summary>
        private bool SyncRunStateFromDevice() {
            bool blRetValue = false;
            CommandResponse resTmp = new CommandResponse();
            try {
                this.Cursor = Cursors.WaitCursor;
                ShowSyncDialog();
                resTmp.Status = CommandResponse_Status.RESPONSE_OK;
                mIsSyncing = true;

                bool blTmp;
                mModule.GetHotPlugState(out blTmp, true);
                Device_GlitchSequence seqTmp;
                mModule.GetGlitchSequenceState(out seqTmp, true);

                if (resTmp.Status == CommandResponse_Status.RESPONSE_OK) {
                    SetupTimingPatternSources();
                    mRealSignals = mModule.Model_GetSignalData();
                    SetupSignalGridBasics();
                    SetupSourceGridBasics();

                    if (mModule.Model_GetSignalGroupData().Count == 0) {
                        radioBySignals.Checked = true;
                        radioByGroup.Enabled = false;
                    }

                    RefreshSignalGrid();
                    RefreshSourceGrid();

                    UpdateHotPlugState();
                    SetupGlitchControls();
                    SetupVoltageMonitoring();
                    UpdateMeasurements();
                    displayPattern1.Refresh();
                    blRetValue = true;
                } else {
                    blRetValue = false;
                }
            } catch (Exception) {
                blRetValue = false;

            } finally {
                mIsSyncing = false;
                Cursor = Cursors.Default;
                CloseSyncDialog();

            }
            return blRetValue;
        }

        /// <summary>
        /// Clears the signal grid and rebuilds it either flat, one row per signal, or as groups
        /// with their signals as child rows. The name cell's Tag is set to "Signal" or "Group"; the
        /// edit handler and UpdateSignalGridData read that Tag to decide how to apply a change. Any
        /// connection state other than connected or disconnected is shown as "Partial".
        /// </summary>
        private void RefreshSignalGrid() {
            //Check which properties we have to display
            bool isGlitchControl = false;
            bool isDriveControl = false;

            mGridSettingUp = true;

            treeSignalAssignment.Nodes.Clear();

            try {
                ModuleGlitcher glitchData = mModule.Model_GetGlitchData();

                if (glitchData != null && glitchData.SignalGlitchAvail) { isGlitchControl = true; }
                if (mModule.SignalDrive_Present) { isDriveControl = true; }

                if (radioBySignals.Checked) {
                    TreeGridNode tmpPlugNode;
                    foreach (ModuleSignal item in mRealSignals) {
                        // A flat row takes its source from the signal's stored source number. A
                        // number with no matching source shows the first source's name.
                        tmpPlugNode = treeSignalAssignment.Nodes.Add(new object[] {
                                item.SignalName, 
                                GetSourceNameFromNumber(item.SignalSource) });

                        tmpPlugNode.Cells[0].Tag = "Signal";
                        ConnectionState tmpState = mModule.Model_GetSignalConnectionState(item.SignalName);
                        if (tmpState == ConnectionState.STATE_CONNECTED) {
                            tmpPlugNode.Cells[mSigConnectionCol].Value = "Connected";
                            tmpPlugNode.Cells[mSigConnectionCol].Style.BackColor = Color.LightGreen;
                        } else if (tmpState == ConnectionState.STATE_DISCONNECTED) {
                            tmpPlugNode.Cells[mSigConnectionCol].Value = "Disconnected";
                            tmpPlugNode.Cells[mSigConnectionCol].Style.BackColor = Color.PaleVioletRed;
                        } else {
                            tmpPlugNode.Cells[mSigConnectionCol].Value = "Partial";
                            tmpPlugNode.Cells[mSigConnectionCol].Style.BackColor = Color.LightSalmon;
                        }

                        //Is Glitching Available
                        if (isGlitchControl) {
                            if (item.GlitchAvail) {
                                //Is Glitching Enabled
                                if (item.GlitchEnabled) {
                                    tmpPlugNode.Cells[mSigGlitchCol].Value = "ON";
                                } else {
                                    tmpPlugNode.Cells[mSigGlitchCol].Value = "OFF";
                                }
                            } else {
                                ((DataGridViewComboBoxCell)tmpPlugNode.Cells[mSigGlitchCol]).Items.Insert(0, "N/A");
                                // "N/A" was added to this cell's own item list on the line above
                                // before it is set as the value. A combo value outside its items
                                // would raise the grid's DataError instead.
                                tmpPlugNode.Cells[mSigGlitchCol].Value = "N/A";
                                tmpPlugNode.Cells[mSigGlitchCol].ReadOnly = true;
                            }
                        }

                        if (isDriveControl) {
                            if (item.DriveAvail) {
                                if (item.DriveOpen == ModuleSignal.SignalDriveMode.DRIVE_ENABLED_HIGH) {
                                    tmpPlugNode.Cells[mSigDriveOpenCol].Value = "HIGH";
                                } else if (item.DriveOpen == ModuleSignal.SignalDriveMode.DRIVE_ENABLED_LOW) {
                                    tmpPlugNode.Cells[mSigDriveOpenCol].Value = "LOW";
                                } else {
                                    tmpPlugNode.Cells[mSigDriveOpenCol].Value = "NONE";
                                }
                                if (item.DriveClosed == ModuleSignal.SignalDriveMode.DRIVE_ENABLED_HIGH) {
                                    tmpPlugNode.Cells[mSigDriveClosedCol].Value = "HIGH";
                                } else if (item.DriveClosed == ModuleSignal.SignalDriveMode.DRIVE_ENABLED_LOW) {
                                    tmpPlugNode.Cells[mSigDriveClosedCol].Value = "LOW";
                                } else {
                                    tmpPlugNode.Cells[mSigDriveClosedCol].Value = "NONE";
                                }
                            } else {
                                // "N/A" is added to this cell's own list, as for the glitch cell. (Mono's
                                // cell indexer inserts a new cell instead of replacing it.)
                                ((DataGridViewComboBoxCell)tmpPlugNode.Cells[mSigDriveOpenCol]).Items.Insert(0, "N/A");
                                tmpPlugNode.Cells[mSigDriveOpenCol].Value = "N/A";
                                tmpPlugNode.Cells[mSigDriveOpenCol].ToolTipText = "Driving is not supported for this signal";
                                tmpPlugNode.Cells[mSigDriveOpenCol].ReadOnly = true;
                                ((DataGridViewComboBoxCell)tmpPlugNode.Cells[mSigDriveClosedCol]).Items.Insert(0, "N/A");
                                tmpPlugNode.Cells[mSigDriveClosedCol].Value = "N/A";
                                tmpPlugNode.Cells[mSigDriveClosedCol].ToolTipText = "Driving is not supported for this signal";
                                tmpPlugNode.Cells[mSigDriveClosedCol].ReadOnly = true;
                            }
                        }
                    }
                } else {
                    TreeGridNode tmpPlugNode;
                    TreeGridNode tmpChildNode;
                    foreach (ModuleSignalGroup item in mModule.Model_GetSignalGroupData()) {
                        // A group row starts with a placeholder source name, that of source 0 or
                        // else the first source, because its real value may be "Mixed", which
                        // exists only after the insert below.
                        tmpPlugNode = treeSignalAssignment.Nodes.Add(new object[] {
                                item.GroupName, GetSourceNameFromNumber(0) });

                        //Add the special 'Mixed' option;
                        ((DataGridViewComboBoxCell)tmpPlugNode.Cells[1]).Items.Insert(0, "Mixed");
                        ((DataGridViewComboBoxCell)tmpPlugNode.Cells[1]).Value = GetSignalGroupSource(item.GroupName);

                        tmpPlugNode.Cells[0].Tag = "Group";
                        ConnectionState tmpState = mModule.Model_GetGroupConnectionState(item.GroupName);
                        if (tmpState == ConnectionState.STATE_CONNECTED) {
                            tmpPlugNode.Cells[mSigConnectionCol].Value = "Connected";
                            tmpPlugNode.Cells[mSigConnectionCol].Style.BackColor = Color.LightGreen;
                        } else if (tmpState == ConnectionState.STATE_DISCONNECTED) {
                            tmpPlugNode.Cells[mSigConnectionCol].Value = "Disconnected";
                            tmpPlugNode.Cells[mSigConnectionCol].Style.BackColor = Color.PaleVioletRed;
                        } else {
                            tmpPlugNode.Cells[mSigConnectionCol].Value = "Partial";
                            tmpPlugNode.Cells[mSigConnectionCol].Style.BackColor = Color.LightSalmon;
                        }

                        if (isGlitchControl) {
                            //Add the special 'Mixed' option;
                            ((DataGridViewComboBoxCell)tmpPlugNode.Cells[mSigGlitchCol]).Items.Insert(0, "Mixed");

                            //Is Glitching Enabled
                            tmpState = mModule.Model_GetGroupGlitchEnableState(item.GroupName);
                            // The group glitch state is reported as a ConnectionState: connected
                            // means every signal is ON, disconnected means every signal is OFF,
                            // and anything else shows "Mixed".
                            if (tmpState == ConnectionState.STATE_CONNECTED) {
                                tmpPlugNode.Cells[mSigGlitchCol].Value = "ON";
                            } else if (tmpState == ConnectionState.STATE_DISCONNECTED) {
                                tmpPlugNode.Cells[mSigGlitchCol].Value = "OFF";
                            } else {
                                tmpPlugNode.Cells[mSigGlitchCol].Value = "Mixed";
                            }
                        }

                        // Groups carry no drive setting, so both drive cells of a group row are
                        // fixed at "N/A".
                        if (isDriveControl) {
                            ((DataGridViewComboBoxCell)tmpPlugNode.Cells[mSigDriveOpenCol]).Items.Insert(0, "N/A");
                            tmpPlugNode.Cells[mSigDriveOpenCol].Value = "N/A";
                            tmpPlugNode.Cells[mSigDriveOpenCol].ReadOnly = true;
                            ((DataGridViewComboBoxCell)tmpPlugNode.Cells[mSigDriveClosedCol]).Items.Insert(0, "N/A");
                            tmpPlugNode.Cells[mSigDriveClosedCol].Value = "N/A";
                            tmpPlugNode.Cells[mSigDriveClosedCol].ReadOnly = true;
                        }

                        // Child rows look up their source from the device through GetSignalSource,
                        // unlike flat rows, which use the stored signal data.
                        foreach (string item2 in item.SignalNames) {
                            tmpChildNode = tmpPlugNode.Nodes.Add(new object[] {
                                item2, GetSignalSource(item2) });

                            tmpChildNode.Cells[0].Tag = "Signal";
                            tmpState = mModule.Model_GetSignalConnectionState(item2);
                            if (tmpState == ConnectionState.STATE_CONNECTED) {
                                tmpChildNode.Cells[mSigConnectionCol].Value = "Connected";
                                tmpChildNode.Cells[mSigConnectionCol].Style.BackColor = Color.LightGreen;
                            } else if (tmpState == ConnectionState.STATE_DISCONNECTED) {
                                tmpChildNode.Cells[mSigConnectionCol].Value = "Disconnected";
                                tmpChildNode.Cells[mSigConnectionCol].Style.BackColor = Color.PaleVioletRed;
                            } else {
                                tmpChildNode.Cells[mSigConnectionCol].Value = "Partial";
                                tmpChildNode.Cells[mSigConnectionCol].Style.BackColor = Color.LightSalmon;
                            }

                            if (isGlitchControl) {
                                ModuleSignal signal = mModule.Model_GetSignal(item2);
                                if (signal != null && signal.GlitchAvail) {
                                    //Is Glitching Enabled
                                    if (signal.GlitchEnabled) {
                                        tmpChildNode.Cells[mSigGlitchCol].Value = "ON";
                                    } else {
                                        tmpChildNode.Cells[mSigGlitchCol].Value = "OFF";
                                    }
                                } else {
                                    ((DataGridViewComboBoxCell)tmpChildNode.Cells[mSigGlitchCol]).Items.Insert(0, "N/A");
                                    tmpChildNode.Cells[mSigGlitchCol].Value = "N/A";
                                    tmpChildNode.Cells[mSigGlitchCol].ReadOnly = true;
                                }
                            }

                            if (isDriveControl) {
                                ModuleSignal signal = mModule.Model_GetSignal(item2);
                                if (signal != null && signal.DriveAvail) {
                                    if (signal.DriveOpen == ModuleSignal.SignalDriveMode.DRIVE_ENABLED_HIGH) {
                                        tmpChildNode.Cells[mSigDriveOpenCol].Value = "HIGH";
                                    } else if (signal.DriveOpen == ModuleSignal.SignalDriveMode.DRIVE_ENABLED_LOW) {
                                        tmpChildNode.Cells[mSigDriveOpenCol].Value = "LOW";
                                    } else {
                                        tmpChildNode.Cells[mSigDriveOpenCol].Value = "NONE";
                                    }
                                    if (signal.DriveClosed == ModuleSignal.SignalDriveMode.DRIVE_ENABLED_HIGH) {
                                        tmpChildNode.Cells[mSigDriveClosedCol].Value = "HIGH";
                                    } else if (signal.DriveClosed == ModuleSignal.SignalDriveMode.DRIVE_ENABLED_LOW) {
                                        tmpChildNode.Cells[mSigDriveClosedCol].Value = "LOW";
                                    } else {
                                        tmpChildNode.Cells[mSigDriveClosedCol].Value = "NONE";
                                    }
                                } else {
                                    ((DataGridViewComboBoxCell)tmpChildNode.Cells[mSigDriveOpenCol]).Items.Insert(0, "N/A");
                                    tmpChildNode.Cells[mSigDriveOpenCol].Value = "N/A";

                                    ((DataGridViewComboBoxCell)tmpChildNode.Cells[mSigDriveClosedCol]).Items.Insert(0, "N/A");
                                    tmpChildNode.Cells[mSigDriveClosedCol].Value = "N/A";

                                    tmpChildNode.Cells[mSigDriveOpenCol].ReadOnly = true;
                                    tmpChildNode.Cells[mSigDriveClosedCol].ReadOnly = true;
                                }
                            }
                        }
                    }
                }
            } catch { 
                // An exception ends the rebuild with the grid partly filled. Only the flag is
                // reset.
                mGridSettingUp = false; 
            }

            mGridSettingUp = false;
        }

        /// <summary>
        /// Lists every source with its type and state, and colours the name with the matching
        /// timing colour. Only connected and disconnected states are written; any other state
        /// leaves the state cell blank. Sources that are not timed get black, because
        /// GetSourceColor finds no TimingSource for them.
        /// </summary>
        private void RefreshSourceGrid() {
            treeSourceStates.Nodes.Clear();

            ConnectionState state;
            foreach (ModuleSource source in mRealSources) {
                string printType;
                if (source.SourceType == ModuleSource_Type.SOURCE_ALWAYS_ON) {
                    printType = "Always On";
                } else if (source.SourceType == ModuleSource_Type.SOURCE_ALWAYS_OFF) {
                    printType = "Always Off";
                } else if (source.SourceType == ModuleSource_Type.SOURCE_IMM_CHANGE) {
                    printType = "Immediate Change";
                } else {
                    printType = "Timed Source";
                }

                state = mModule.Model_GetSourceConnectionState(source.SourceNumber);
                TreeGridNode tmpPlugNode = treeSourceStates.Nodes.Add(new object[] { source.SourceName, printType });
                if (state == ConnectionState.STATE_CONNECTED) {
                    tmpPlugNode.Cells[2].Value = "Connected";
                    tmpPlugNode.Cells[2].Style.BackColor = Color.LightGreen;
                } else if (state == ConnectionState.STATE_DISCONNECTED) {
                    tmpPlugNode.Cells[2].Value = "Disconnected";
                    tmpPlugNode.Cells[2].Style.BackColor = Color.PaleVioletRed;
                }

                tmpPlugNode.Cells[0].Style.ForeColor = GetSourceColor(source.SourceName);
            }
        }

        /// <summary>
        /// Builds the window title from the device serial and module name, plus " (Demo Mode)" or a
        /// stored alias. For serial "S1" and name "Breaker" with alias "Bench", the title is
        /// "TestMonkey 2 - S1 - Breaker (Bench)". A failed alias lookup is ignored.
        /// </summary>
        private void RefreshWindowTitle() {
            string title;
            string devSer = mModule.Device.IdentityInfo.PrimarySerialNumber;
            title = "TestMonkey 2 - " + devSer + " - " + mModule.IdentityInfo.Name;
            if( mModule.DemoMode) {
                title += " (Demo Mode)";
            } else {
                try {
                    string alias = SettingsScreen.GetStoredAlias( devSer );
                    if(alias != null) { 
                        title += " (" + alias +  ")"; 
                    }
                } catch { }
            }

            this.Text = title;
        }

        /// <summary>
        /// For each row of both measurement trees, queries the device using the hidden name and
        /// type cells and writes either the value or "???". After each row it clears the current
        /// cell's selection highlight and pumps messages, so the window stays responsive between
        /// device reads. An exception from that part is rethrown unless the form is closing, in
        /// which case the update simply stops.
        /// </summary>
        private void UpdateMeasurements() {
            string measName;
            string measType;

            //Updated Power Monitoring
            foreach (TreeGridNode item in treePowerMeasurements.Nodes) {
                measName = item.Cells["colName"].Value.ToString();
                measType = item.Cells["colType"].Value.ToString();
                double value;
                string unit;
                CommandResponse tmp = mModule.GetPowerMeasurement(measName, measType, out value, out unit);
                LogCmdResponse(tmp);
                try {
                    if (tmp.Status == CommandResponse_Status.RESPONSE_OK) {
                        item.Cells["colMeas"].Value = value.ToString();
                    } else {
                        item.Cells["colMeas"].Value = "???";
                    }

                    treePowerMeasurements.CurrentCell.Selected = false;
                    Application.DoEvents();
                } catch (Exception ex) { 
                    if(!mFormClosing ) { throw ex; }
                    return; 
                }
            }

            //Updated voltage monitoring
            foreach (TreeGridNode item in treePicMeasurements.Nodes) {
                measName = item.Cells["colName"].Value.ToString();
                measType = item.Cells["colType"].Value.ToString();
                double value;
                string unit;
                CommandResponse tmp = mModule.GetPicMeasurement(measName, measType, out value, out unit);
                LogCmdResponse(tmp);
                try {
                    if (tmp.Status == CommandResponse_Status.RESPONSE_OK) {
                        item.Cells["colMeas"].Value = value.ToString();
                    } else {
                        item.Cells["colMeas"].Value = "???";
                    }

                    treePicMeasurements.CurrentCell.Selected = false;
                    Application.DoEvents();
                } catch (Exception ex) { 
                    if(!mFormClosing) { throw ex; }
                    return; 
                }
            }
        }

        /// <summary>
        /// Rescans the pattern folder and hands the refreshed list to all six setup controls. The
        /// list is cleared and refilled rather than replaced, so every control keeps pointing at
        /// the same instance.
        /// </summary>
        private void UpdatePinBouncePatternSelection() {
            mBouncePatternNames.Clear();
            string userPath = Path.Combine( Application.CommonAppDataPath, "Bounce Patterns" );
            //Create a list of the pin bounce patterns that are available to select
            if( Directory.Exists( userPath ) ) {
                string[] userBouncePatternPaths = Directory.GetFiles( userPath, "*.bounce", SearchOption.AllDirectories );
                string shortFilename;
                foreach(string userBounce in userBouncePatternPaths ) {
                    shortFilename = Path.GetFileNameWithoutExtension( userBounce );
                    mBouncePatternNames.Add(shortFilename );
                }
                
            }

            setupSource1.BouncePatterns = mBouncePatternNames;
            setupSource2.BouncePatterns = mBouncePatternNames;
            setupSource3.BouncePatterns = mBouncePatternNames;
            setupSource4.BouncePatterns = mBouncePatternNames;
            setupSource5.BouncePatterns = mBouncePatternNames;
            setupSource6.BouncePatterns = mBouncePatternNames;
        }

        /// <summary>
        /// Updates the existing grid rows in place from the model, without clearing the nodes as
        /// RefreshSignalGrid does. Rows are told apart by their name-cell Tag. Any exception is
        /// rethrown with a "Failed to update the signal grid" prefix.
        /// </summary>
        private void UpdateSignalGridData() {
            string sigName;
            string grpName;
            ConnectionState tmpState;

            //Check which properties we have to display
            bool isGlitchControl = false;
            bool isDriveControl = false;
            try {
                mGridSettingUp = true;
                ModuleGlitcher glitchData = mModule.Model_GetGlitchData();
                if (glitchData != null && glitchData.SignalGlitchAvail) { 
                    isGlitchControl = true; 
                }
                if (mModule.SignalDrive_Present) { isDriveControl = true; }

                foreach (TreeGridNode item in treeSignalAssignment.Nodes) {
                    if (item.Cells[0].Tag.ToString() == "Signal") {
                        //This is a SIGNAL not a group
                        sigName = item.Cells[0].Value.ToString();
                        
                        ((DataGridViewComboBoxCell)item.Cells[1]).Value = GetSignalSource(sigName);
                        
                        tmpState = mModule.Model_GetSignalConnectionState(sigName);
                        if (tmpState == ConnectionState.STATE_CONNECTED) {
                            item.Cells[mSigConnectionCol].Value = "Connected";
                            item.Cells[mSigConnectionCol].Style.BackColor = Color.LightGreen;
                        } else if (tmpState == ConnectionState.STATE_DISCONNECTED) {
                            item.Cells[mSigConnectionCol].Value = "Disconnected";
                            item.Cells[mSigConnectionCol].Style.BackColor = Color.PaleVioletRed;
                        } else {
                            item.Cells[mSigConnectionCol].Value = "Partial";
                            item.Cells[mSigConnectionCol].Style.BackColor = Color.LightSalmon;
                        }
                        if (isGlitchControl) {
                            ModuleSignal signal = mModule.Model_GetSignal(sigName);
                            if (signal != null && signal.GlitchAvail) {
                                //Is Glitching Enabled
                                if (signal.GlitchEnabled) {
                                    item.Cells[mSigGlitchCol].Value = "ON";
                                } else {
                                    item.Cells[mSigGlitchCol].Value = "OFF";
                                }
                            } else {
                                // The "N/A" item was inserted into this cell when
                                // RefreshSignalGrid built the row, so the value is accepted here
                                // without another insert.
                                item.Cells[mSigGlitchCol].Value = "N/A";
                                item.Cells[mSigGlitchCol].ReadOnly = true;
                            }
                        }
                        if (isDriveControl) {
                            ModuleSignal signal = mModule.Model_GetSignal(sigName);
                            if (signal != null && signal.DriveAvail) {
                                // Drive modes in enum order: disabled, high, low.
                                item.Cells[mSigDriveOpenCol].Value = new[] { "NONE", "HIGH", "LOW" }[(int)signal.DriveOpen];
                                item.Cells[mSigDriveClosedCol].Value = new[] { "NONE", "HIGH", "LOW" }[(int)signal.DriveClosed];
                            }
                            else {
                                item.Cells[mSigDriveOpenCol].Value = "N/A";
                                item.Cells[mSigDriveClosedCol].Value = "N/A";
                                item.Cells[mSigDriveOpenCol].ReadOnly = true;
                                item.Cells[mSigDriveClosedCol].ReadOnly = true;
                            }
                        }
                    } else {
                        // The group's source cell shows either the single shared source name or
                        // "Mixed", as decided by GetSignalGroupSource.
                        grpName = item.Cells[0].Value.ToString();
                        ((DataGridViewComboBoxCell)item.Cells[1]).Value = GetSignalGroupSource(grpName);

                        tmpState = mModule.Model_GetGroupConnectionState(grpName);
                        if (tmpState == ConnectionState.STATE_CONNECTED) {
                            item.Cells[mSigConnectionCol].Value = "Connected";
                            item.Cells[mSigConnectionCol].Style.BackColor = Color.LightGreen;
                        } else if (tmpState == ConnectionState.STATE_DISCONNECTED) {
                            item.Cells[mSigConnectionCol].Value = "Disconnected";
                            item.Cells[mSigConnectionCol].Style.BackColor = Color.PaleVioletRed;
                        } else {
                            item.Cells[mSigConnectionCol].Value = "Partial";
                            item.Cells[mSigConnectionCol].Style.BackColor = Color.LightSalmon;
                        }

                        if (isGlitchControl) {

                            //Is Glitching Enabled
                            tmpState = mModule.Model_GetGroupGlitchEnableState(grpName);
                            if (tmpState == ConnectionState.STATE_CONNECTED) {
                                item.Cells[mSigGlitchCol].Value = "ON";
                            } else if (tmpState == ConnectionState.STATE_DISCONNECTED) {
                                item.Cells[mSigGlitchCol].Value = "OFF";
                            } else {
                                item.Cells[mSigGlitchCol].Value = "Mixed";
                            }
                        }

                        if(isDriveControl) {
                            item.Cells[mSigDriveOpenCol].Value = "N/A";
                            item.Cells[mSigDriveClosedCol].Value = "N/A";
                            item.Cells[mSigDriveOpenCol].ReadOnly = true;
                            item.Cells[mSigDriveClosedCol].ReadOnly = true;
                        }

                        foreach (TreeGridNode item2 in item.Nodes) {
                            sigName = item2.Cells[0].Value.ToString();
                            ((DataGridViewComboBoxCell)item2.Cells[1]).Value = GetSignalSource(sigName);

                            tmpState = mModule.Model_GetSignalConnectionState(sigName);
                            if (tmpState == ConnectionState.STATE_CONNECTED) {
                                item2.Cells[mSigConnectionCol].Value = "Connected";
                                item2.Cells[mSigConnectionCol].Style.BackColor = Color.LightGreen;
                            } else if (tmpState == ConnectionState.STATE_DISCONNECTED) {
                                item2.Cells[mSigConnectionCol].Value = "Disconnected";
                                item2.Cells[mSigConnectionCol].Style.BackColor = Color.PaleVioletRed;
                            } else {
                                item2.Cells[mSigConnectionCol].Value = "Partial";
                                item2.Cells[mSigConnectionCol].Style.BackColor = Color.LightSalmon;
                            }

                            if (isGlitchControl) {
                                ModuleSignal signal = mModule.Model_GetSignal(sigName);
                                if (signal != null && signal.GlitchAvail) {
                                    //Is Glitching Enabled
                                    if (signal.GlitchEnabled) {
                                        item2.Cells[mSigGlitchCol].Value = "ON";
                                    } else {
                                        item2.Cells[mSigGlitchCol].Value = "OFF";
                                    }
                                } else {
                                    item2.Cells[mSigGlitchCol].Value = "N/A";
                                    item2.Cells[mSigGlitchCol].ReadOnly = true;
                                }
                            }
                            if (isDriveControl) {
                                ModuleSignal signal = mModule.Model_GetSignal(sigName);
                                if (signal != null && signal.DriveAvail) {
                                    item2.Cells[mSigDriveOpenCol].Value = new[] { "NONE", "HIGH", "LOW" }[(int)signal.DriveOpen];
                                    item2.Cells[mSigDriveClosedCol].Value = new[] { "NONE", "HIGH", "LOW" }[(int)signal.DriveClosed];
                                    
                                } else {
                                    item2.Cells[mSigDriveOpenCol].Value = "N/A";

                                    item2.Cells[mSigDriveClosedCol].Value = "N/A";

                                    item2.Cells[mSigDriveOpenCol].ReadOnly = true;
                                    item2.Cells[mSigDriveClosedCol].ReadOnly = true;
                                }
                            }

                        }
                    }
                }
                mGridSettingUp = false;
            } catch (Exception e) {
                throw new Exception("Failed to update the signal grid: " + e.Message);
            }
        }

        private void UpdateSignalData(string SignalName, string SourceName) {
            // The chosen name is turned back into a source number. A name that matches no source
            // gives -1, which is sent as is.
            int source = GetSourceFromName(SourceName);
            CommandResponse res = mModule.SetSignalSource(SignalName, source);
            LogCmdResponse(res);
        }

        private void UpdateSignalGlitchData(string SignalName, bool EnableState) {
            CommandResponse res = mModule.SetSignalGlitchEnable(SignalName, EnableState);
            LogCmdResponse(res);
        }
        
        /// <summary>
        /// ClosedState false sets the drive used when open, and true sets the drive used when
        /// closed, matching the two grid columns.
        /// </summary>
        private void UpdateSignalDriveData(string SignalName, bool ClosedState, ModuleSignal.SignalDriveMode State) {
            CommandResponse res = mModule.SetSignalDriveMode(SignalName, ClosedState, State);
            LogCmdResponse(res);
        }

        /// <summary>
        /// Reads the plug state and enables only the opposite action: when plugged, only Pull is
        /// enabled; when pulled, only Plug.
        /// </summary>
        private void UpdateHotPlugState() {
            bool blState;
            LogCmdResponse(mModule.GetHotPlugState(out blState));
            if (blState) {
                bPlugModule.Enabled = false;
                bPullModule.Enabled = true;
                labPlugState.Text = "PLUGGED";
            } else {
                bPlugModule.Enabled = true;
                bPullModule.Enabled = false;
                labPlugState.Text = "PULLED";
            }
        }

        /// <summary>
        /// Reloads the PRBS ratio, cycle and length boxes and the diagram labels from the device,
        /// then locks or unlocks the glitch controls by the running sequence. With engine version
        /// 1, the off time shown equals the glitch length times the cycle count: 500 nS with a
        /// count of 4 shows 2000 nS in its shortest form. With version 2, the cycle length is read
        /// directly and shown in both places. mGlitchSettingUp keeps these writes from triggering
        /// the input handlers.
        /// </summary>
        private void UpdateGlitchValues( int GlitchEngineVersion ) {
            mGlitchSettingUp = true;
            string tmpMode;
            int cycleCount = 0;
            long glitchLength = 0;
            //Check for Prbs
            LogCmdResponse(mModule.GetGlitchPrbs(out tmpMode));
            comboPrbsValue.SelectedItem = tmpMode;

            if (GlitchEngineVersion == 1) {
                LogCmdResponse(mModule.GetGlitchCycle(out cycleCount));
                LogCmdResponse(mModule.GetGlitchLength(out glitchLength));
                tbCycleCount.Text = cycleCount.ToString();

                TimeValue timTmp = new TimeValue();
                timTmp.TimeUnit = TimeUnit.nS;
                timTmp.TimeVal = glitchLength * cycleCount;
                labOffLength.Text = timTmp.ToMinString();
            } else if (GlitchEngineVersion == 2) {
                LogCmdResponse(mModule.GetGlitchCycleLength( out glitchLength ));
                TimeValue timTmp = new TimeValue();
                timTmp.TimeUnit = TimeUnit.nS;
                timTmp.TimeVal = glitchLength;
                tbCycleCount.Text = timTmp.ToMinString();
                labOffLength.Text = tbCycleCount.Text;
            }
            // The glitch length is read for every version. With version 1 this is its second read
            // in this method.
            LogCmdResponse(mModule.GetGlitchLength(out glitchLength));
            TimeValue timTmp2 = new TimeValue();
            timTmp2.TimeUnit = TimeUnit.nS;
            timTmp2.TimeVal = glitchLength;
            tbGlitchLength.Text = timTmp2.ToMinString();
            labGlitLength.Text = tbGlitchLength.Text;

            #region Glitch Disabling Code
            // During a PRBS or CYCLE run, every start control and input is locked and only Stop is
            // enabled. Any other state unlocks them all.
            mModule.GetGlitchState(out tmpMode);
            //Disable some controls while a PRBS sequence is ongoing
            if (tmpMode == "PRBS") {
                //Disable the menu controls for starting new cycles
                bGlitOnce.Enabled = false;
                bGlitchPrbs.Enabled = false;
                bGlitchCycle.Enabled = false;
                tbCycleCount.Enabled = false;
                tbGlitchLength.Enabled = false;
                comboPrbsValue.Enabled = false;
                bStopGlitch.Enabled = true;
            } else if (tmpMode == "CYCLE") {
                //Disable the menu controls for starting new cycles
                bGlitOnce.Enabled = false;
                bGlitchPrbs.Enabled = false;
                tbCycleCount.Enabled = false;
                tbGlitchLength.Enabled = false;
                comboPrbsValue.Enabled = false;
                bGlitchCycle.Enabled = false;
                bStopGlitch.Enabled = true;
            } else {
                //Unlock the glitching controls
                bGlitOnce.Enabled = true;
                bGlitchPrbs.Enabled = true;
                bGlitchCycle.Enabled = true;
                tbCycleCount.Enabled = true;
                tbGlitchLength.Enabled = true;
                comboPrbsValue.Enabled = true;
                bStopGlitch.Enabled = false;
            }
            #endregion
            mGlitchSettingUp = false;
        }

        /// <summary>
        /// Returns the name of a signal's current source as read from the device. A number with no
        /// match, or a failed read, gives the first source's name. An exception gives null.
        /// </summary>
        private string GetSignalSource(string Name) {
            try {
                int intRes;
                CommandResponse retVal = mModule.GetSignalSource(Name, out intRes);
                if (retVal.Status == CommandResponse_Status.RESPONSE_OK) {
                    for (int pad = 0; pad < mRealSources.Count; pad++) {
                        if (mRealSources[pad].SourceNumber == intRes) {
                            return mRealSources[pad].SourceName;
                        }
                    }
                    return mRealSources[0].SourceName;
                } else {
                    return mRealSources[0].SourceName;
                }
            } catch {
                return null;
            }
        }

        /// <summary>
        /// Returns the first source's name when no source has the given number.
        /// </summary>
        private string GetSourceNameFromNumber(int Source) {
            for (int pad = 0; pad < mRealSources.Count; pad++) {
                if (mRealSources[pad].SourceNumber == Source) {
                    return mRealSources[pad].SourceName;
                }
            }
            return mRealSources[0].SourceName;
        }

        /// <summary>
        /// Returns -1 when no source has that name.
        /// </summary>
        private int GetSourceFromName(string SourceName) {
            foreach (ModuleSource mSource in mRealSources) {
                if (mSource.SourceName == SourceName) {
                    return mSource.SourceNumber;
                }
            }
            return -1;
        }

        /// <summary>
        /// Only timed sources have a colour, so every other name gets black.
        /// </summary>
        private Color GetSourceColor(string SourceName) {
            foreach (TimingSource source in mSources) {
                if (source.Name == SourceName) {
                    return source.SourceColor;
                }
            }
            return Color.Black;
        }

        /// <summary>
        /// Returns "Mixed" as soon as two signals of the group report different sources; otherwise
        /// it returns the name of the source they share. For example, sources 2, 2 and 3 give
        /// "Mixed", while 2 and 2 give source 2's name. Failed reads are skipped. A group with no
        /// signals gives the name for source 0, and an unknown group gives null.
        /// </summary>
        private string GetSignalGroupSource(string GroupName) {
            int intRes = 0;
            int comp = -1;
            try {

                ModuleSignalGroup group = mModule.Model_GetSignalGroup(GroupName);
                if (group != null) {
                    foreach (string name in group.SignalNames) {
                        CommandResponse retVal = mModule.GetSignalSource(name, out intRes);
                        if (retVal.Status == CommandResponse_Status.RESPONSE_OK) {

                            //Find first source
                            if (comp == -1) {
                                comp = intRes;
                            } else if (intRes != comp) {
                                //If it doesnt match source, return mixed
                                return "Mixed";
                            }
                        }
                    }
                    return GetSourceNameFromNumber(intRes);

                } else {
                    return null;
                }

            } catch {
                return null;
            }
        }
        
        #region AbstractExtensions
        //Overridden Methods
        protected internal override void StopAllTimers() {
            // Records each timer's enabled state in a new mPreviousEnabledStates dictionary before
            // stopping it, replacing any earlier record.
            mPreviousEnabledStates = new Dictionary<Timer, bool>();
            mPreviousEnabledStates.Add(timerCycle, timerCycle.Enabled);
            mPreviousEnabledStates.Add(timerMeasure, timerMeasure.Enabled);
            mPreviousEnabledStates.Add(timerStatus, timerStatus.Enabled);

            timerCycle.Enabled = false;
            timerMeasure.Enabled = false;
            timerStatus.Enabled = false;
        }

        /// <summary>
        /// Closes the connection, logs the loss as an error and asks the controller to show its
        /// disconnect message for this window.
        /// </summary>
        public override void DeviceDisconnected() {
            Module.Device.CloseConnection();
            LogEventMessage("#Module disconnected!", CommsLogLine_Type.ERROR);
            mControllerClass.DisplayDisconnectMessage(this);
        }

        internal override void SwitchToDemoMode() {
            this.Text = this.Text + " (Demo Mode)";
            Module.DemoMode = true;
        }

        /// <summary>
        /// Asks the controller for a module for the new device. On failure it stays offline with a
        /// message. Otherwise it clears the device's timeout flag, adopts the module, drops the
        /// demo suffix from the title and runs a full sync, warning if that sync fails.
        /// </summary>
        internal override void SwitchToLiveMode(AttachedDevice Device) {
            ITorridonBaseModule mNewMod = mControllerClass.CreateModuleForDevice(Device);

            if (mNewMod == null) {
                MessageBox.Show(this, "The Device failed to load correctly\n\nContinuing in Offline Mode", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                mConnected = false;
            } else {
                mNewMod.Device.TimeoutHasBeenFlagged = false;
                mModule = mNewMod as TorridonBreakerModule;
                this.Text = this.Text.Replace(" (Demo Mode)", "");
                if (!SyncAllFromDevice()) {
                    MessageBox.Show(this, "Failed to Sync from the Module", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                
                }
            }
        }
        #endregion

        //Properties
        public override ITorridonBaseModule Module {
            // Exposes the current breaker module.
            get {
                return mModule;
            }
            // Only a breaker module is accepted; any other value goes to the error path and the
            // current module is kept.
            set {
                if (value is TorridonBreakerModule) {
                    mModule = (TorridonBreakerModule)value;
                } else {
                    ExceptionThrown("Failed to setup Module screen", true, null);
                }
            }
        }

        #region Form_Events
        //Form Events
        protected override void OnLoad(object sender, EventArgs e) {
            // The event log view is created before setup, so lines sent during the first sync can
            // reach it. After setup the script buffer is emptied. The self test passes when its
            // first entry is "OK"; otherwise every entry except the word "FAIL" is listed. For
            // example, ["FAIL", "Fan stalled"] reports "Fan stalled". mFormLoading is cleared only
            // when no exception occurs.
            try {
                mEventView = new ScriptLogViewer(mControllerClass);
                mEventView.EventMode = true;

                if (!SetupAfterConnection()) {
                    ExceptionThrown("Failed to setup module correctly", true, null);
                }

                mScriptLog.Clear();

                List<string> testStatus;

                mModule.GetTestState(out testStatus);
                if (testStatus != null && testStatus.Count > 0 && testStatus[0] != "OK") {

                    string unitFaults = "Unit failed self test with the following error:\n\n";
                    foreach (string tmpFault in testStatus) {
                        if (tmpFault.Trim() != "FAIL") {
                            unitFaults += tmpFault + "\n";
                        }
                    }
                    ExceptionThrown("Unit Self Test Error: " + unitFaults, false, null);
                }
                mFormLoading = false;

            } catch (Exception ex) {
                ExceptionThrown("Error on load of screen", true, ex);
            }
        }

        /// <summary>
        /// Each tick performs one hot-swap: it pulls a plugged module or plugs a pulled one, and
        /// counts it as a cycle. The timer is stopped during the swap. The next interval is set to
        /// the time to spend in the new state, so a 2.5 s off time gives 2500 ms; the added 0.5
        /// rounds, so 1.2345 s gives 1235 ms. If the connection is lost outside demo mode, the
        /// toggle handler is called, which stops cycling.
        /// </summary>
        private void timerCycle_Tick(object sender, EventArgs e) {
            if (mModule == null) { return; }

            if (!mModule.CheckConnection()) {
                if (!mModule.DemoMode) {
                    bToggleCycle_Click(this, e);
                    return;
                }
            }

            // The counter lives in the read-only text box, which only this code writes.
            int cycles = Convert.ToInt32(tbCyclesRun.Text);
            cycles++;
            tbCyclesRun.Text = cycles.ToString();

            //Swap the source setups
            bool currentState;
            LogCmdResponse(mModule.GetHotPlugState(out currentState));
            if (currentState) {
                timerCycle.Interval = (int)((mCycleOffTime * 1000) + 0.5);
                timerCycle.Enabled = false;
                labPlugState.Text = "PULLED";
                LogCmdResponse(mModule.RunHotPlugEvent(false));

                try {
                    bPlugModule.Enabled = true;
                    bPullModule.Enabled = false;
                    UpdateHotPlugState();
                    UpdateSignalGridData();
                    RefreshSourceGrid();
                } catch (Exception ex) { 
                    if(!mFormClosing) { throw ex; }
                    return; }
            } else {
                timerCycle.Enabled = false;
                timerCycle.Interval = (int)((mCycleOnTime * 1000) + 0.5);
                labPlugState.Text = "PLUGGED";
                LogCmdResponse(mModule.RunHotPlugEvent(true));
                try {
                    bPlugModule.Enabled = false;
                    bPullModule.Enabled = true;
                    UpdateHotPlugState();
                    UpdateSignalGridData();
                    RefreshSourceGrid();
                } catch (Exception ex) {
                    if(!mFormClosing) { throw ex; }
                    return; }
            }

            // Cycling stops once the count reaches the requested number; the designer default is
            // 999999. Otherwise the timer is re-enabled unless the form is closing.
            if (cycles >= (int)nudCyclesToRun.Value) {
                bToggleCycle.Text = "Start Cycling";
                timerCycle.Enabled = false;
                mCycling = false;
                tbOffTime.ReadOnly = false;
                tbOnTime.ReadOnly = false;
            } else {
                if(!mFormClosing) { 
                    timerCycle.Enabled = true; 
                }
            }
        }

        /// <summary>
        /// The timer is stopped while it reads, so a slow read cannot overlap the next tick. Values
        /// are read only while auto-update is ticked.
        /// </summary>
        private void timerMeasure_Tick(object sender, EventArgs e) {
            if (mModule == null) { return; }
            timerMeasure.Enabled = false;

            if (cbUpdateVolt.Checked) {
                UpdateMeasurements();
            }
            if (!mFormClosing) { 
                timerMeasure.Enabled = true; 
            }
        }

        /// <summary>
        /// Polls the run interrupt status once a second on modules with triggering. "TRIGGERED"
        /// turns the status light green. A reply containing "COMPLETE", or a trigger, leads to
        /// re-reading the plug and glitch state from the device and refreshing those controls. The
        /// timer is restarted only while the form stays open.
        /// </summary>
        private void timerStatus_Tick(object sender, EventArgs e) {
            if (mModule == null) { return; }

            timerStatus.Enabled = false;
            if ( mModule.Triggering_Present ) {
                string tmpMode;
                bool triggerIn = false;

                // The poll is read like a sync, so it stays out of the script buffer.
                bool wasSyncing = mIsSyncing;
                mIsSyncing = true;
                mModule.CheckRunInterruptStatus(out tmpMode);
                mIsSyncing = wasSyncing;

                try {
                    if (tmpMode.Contains("TRIGGERED")) {
                        panelTriggerInStatus.BackColor = Color.LightGreen;
                        labelTriggerInStatus.BackColor = Color.LightGreen;
                        triggerIn = true;
                    } else {
                        panelTriggerInStatus.BackColor = Color.LightGray;
                        labelTriggerInStatus.BackColor = Color.LightGray;
                    }
                } catch (Exception r) {
                    if(!mFormClosing) { throw r; }
                    return;
                }

                if (tmpMode.Contains("COMPLETE") || triggerIn) {
                    //Run has finished, update the run state
                    bool blState;
                    mModule.GetHotPlugState(out blState, true);
                    mModule.GetGlitchState(out tmpMode, true);

                    try {
                        UpdateHotPlugState();
                        SetupGlitchControls();
                    } catch (Exception ex) {
                        if(!mFormClosing) { throw ex; }
                        return;
                    }
                }
            }
            if (!mFormClosing) {
                timerStatus.Enabled = true;
            }
        }
        #endregion

        #region Event_Handlers
        //Event Handlers
        #region Form_Events
        private void BreakerMainScreen_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e) {
            // The timers are stopped before they are disposed, so no tick runs against closing
            // controls.
            StopAllTimers();
            timerCycle.Dispose();
            timerMeasure.Dispose();
            timerStatus.Dispose();
        }
        #endregion

        #region Display_Events
        /// <summary>
        /// Only the group radio has a handler, but choosing either view changes this radio's
        /// Checked value, so the grid is rebuilt on both switches.
        /// </summary>
        private void radioByGroup_CheckedChanged(object sender, EventArgs e) {
            RefreshSignalGrid();
        }

        /// <summary>
        /// Sends a grid edit to the device, then refreshes the rows in place; edits made by the
        /// refresh code itself are ignored. Signal and group rows both pass the row name to the
        /// update calls. A glitch change is sent for a single signal only when that signal supports
        /// glitching, but is always sent for a group. Drive changes are sent only for single
        /// signals with drive support; group drive cells are read-only.
        /// </summary>
        private void treeSignalAssignment_CellValueChanged(object sender, DataGridViewCellEventArgs e) {
            if (!mGridSettingUp) {
                if (e.ColumnIndex == 1) {
                    //Channel Source Change
                    DataGridViewRow item = treeSignalAssignment.Rows[e.RowIndex];
                    string comboStr;
                    if (item.Cells[1].Value.ToString() != "Mixed") {
                        comboStr = item.Cells[1].Value.ToString();
                    } else {
                        // Choosing "Mixed" on a group is sent as the source named "Source 0".
                        // GetSourceFromName gives -1 when no source has that name.
                        comboStr = "Source 0";
                    }

                    if (item.Cells[0].Tag.ToString() == "Signal") {
                        //Update Single Signal Value
                        UpdateSignalData(item.Cells[0].Value.ToString(), comboStr);
                    } else {
                        //Update all Signals in Group
                        UpdateSignalData(item.Cells[0].Value.ToString(), comboStr);
                    }

                    UpdateSignalGridData();
                } else if (e.ColumnIndex == mSigGlitchCol) {
                    //Glitch control changed
                    DataGridViewRow item = treeSignalAssignment.Rows[e.RowIndex];
                    bool blState;

                    // Any glitch value other than "ON", including "Mixed", is sent as disabled.
                    if (item.Cells[mSigGlitchCol].Value.ToString() == "ON") {
                        blState = true;
                    } else {
                        blState = false;
                    }

                    if (item.Cells[0].Tag.ToString() == "Signal") {
                        //Update single signal state
                        ModuleSignal signal = mModule.Model_GetSignal(item.Cells[0].Value.ToString());
                        if (signal != null && signal.GlitchAvail) {
                            UpdateSignalGlitchData(item.Cells[0].Value.ToString(), blState);
                        }
                    } else {
                        //Update all Signals in Group
                        UpdateSignalGlitchData(item.Cells[0].Value.ToString(), blState);
                    }

                    UpdateSignalGridData();

                } else if (e.ColumnIndex == mSigDriveOpenCol ) {
                    DataGridViewRow item = treeSignalAssignment.Rows[e.RowIndex];

                    ModuleSignal.SignalDriveMode newVal;
                    // Any drive text other than HIGH or LOW is sent as disabled.
                    if (item.Cells[mSigDriveOpenCol].Value.ToString() == "HIGH") {
                        newVal = ModuleSignal.SignalDriveMode.DRIVE_ENABLED_HIGH;
                    } else if (item.Cells[mSigDriveOpenCol].Value.ToString() == "LOW") {
                        newVal = ModuleSignal.SignalDriveMode.DRIVE_ENABLED_LOW;
                    } else {
                        newVal = ModuleSignal.SignalDriveMode.DRIVE_DISABLED;
                    }

                    if (item.Cells[0].Tag.ToString() == "Signal") {
                        //Update single signal state
                        ModuleSignal signal = mModule.Model_GetSignal( item.Cells[0].Value.ToString() );
                        if(signal != null && signal.DriveAvail) {
                            UpdateSignalDriveData(signal.SignalName, false, newVal);
                        }
                    }
                    UpdateSignalGridData();
                } else if (e.ColumnIndex == mSigDriveClosedCol) {
                    DataGridViewRow item = treeSignalAssignment.Rows[e.RowIndex];

                    ModuleSignal.SignalDriveMode newVal;
                    if (item.Cells[mSigDriveClosedCol].Value.ToString() == "HIGH") {
                        newVal = ModuleSignal.SignalDriveMode.DRIVE_ENABLED_HIGH;
                    } else if (item.Cells[mSigDriveClosedCol].Value.ToString() == "LOW") {
                        newVal = ModuleSignal.SignalDriveMode.DRIVE_ENABLED_LOW;
                    } else {
                        newVal = ModuleSignal.SignalDriveMode.DRIVE_DISABLED;
                    }

                    if (item.Cells[0].Tag.ToString() == "Signal") {
                        //Update single signal state
                        ModuleSignal signal = mModule.Model_GetSignal(item.Cells[0].Value.ToString());
                        if (signal != null && signal.DriveAvail) {
                            UpdateSignalDriveData(signal.SignalName, true, newVal);
                        }
                    }
                    UpdateSignalGridData();

                }
            }


        }

        /// <summary>
        /// A combo change is committed at once, so CellValueChanged fires when an item is picked
        /// instead of when the cell is left. Moving focus to the page then closes the editing
        /// control.
        /// </summary>
        private void treeSignalAssignment_CurrentCellDirtyStateChanged(object sender, EventArgs e) {
            if (treeSignalAssignment.IsCurrentCellDirty) {
                treeSignalAssignment.CommitEdit(DataGridViewDataErrorContexts.Commit);
            }
            pageSignals.Focus();
        }

        /// <summary>
        /// The window is repainted only when maximised.
        /// </summary>
        private void MainScreen_Resize(object sender, EventArgs e) {
            if (this.WindowState == FormWindowState.Maximized) {
                this.Invalidate();
                this.tabControls.Invalidate();
            }
        }
        #endregion

        #region Action_Tab_Events
        /// <summary>
        /// Asks the device to plug in the module. On failure a message is shown, but the buttons
        /// and grids are still refreshed from the device's actual state.
        /// </summary>
        private void bPlugModule_Click(object sender, EventArgs e) {
            CommandResponse res = mModule.RunHotPlugEvent(true);
            LogCmdResponse(res);
            if (res.Status != CommandResponse_Status.RESPONSE_OK) {
                ExceptionThrown("Failed to Plug the module: " + res.Message, false, null);
            }

            UpdateHotPlugState();
            UpdateSignalGridData();
            RefreshSourceGrid();
        }

        private void bPullModule_Click(object sender, EventArgs e) {
            CommandResponse res = mModule.RunHotPlugEvent(false);
            LogCmdResponse(res);
            if (res.Status != CommandResponse_Status.RESPONSE_OK) {
                ExceptionThrown("Failed to Pull the module: " + res.Message, false, null);
            }

            UpdateHotPlugState();
            UpdateSignalGridData();
            RefreshSourceGrid();
        }

        /// <summary>
        /// Sends the chosen ratio, then reloads the glitch controls so they show what the device
        /// accepted.
        /// </summary>
        private void comboPrbsValue_SelectedIndexChanged(object sender, EventArgs e) {
            if (!mGlitchSettingUp) {
                LogCmdResponse(mModule.SetGlitchPrbs(comboPrbsValue.Text));
                UpdateGlitchValues(mModule.Model_GetGlitchData().SignalGlitchVersion);
            }
        }

        /// <summary>
        /// Only colours the box while typing: white when the text parses, salmon when it does not.
        /// Version 1 expects a whole number and version 2 a time value. The value is sent later, on
        /// Enter or on leaving the box.
        /// </summary>
        private void tbCycleCount_TextChanged(object sender, EventArgs e) {
            if (!mGlitchSettingUp) {
                if (mModule.Model_GetGlitchData().SignalGlitchVersion == 1) {
                    int intRes;
                    if (Int32.TryParse(tbCycleCount.Text, out intRes)) {
                        tbCycleCount.BackColor = Color.White;
                    } else {
                        tbCycleCount.BackColor = Color.LightSalmon;
                    }
                } else if (mModule.Model_GetGlitchData().SignalGlitchVersion == 2 && !mGlitchSettingUp) {

                    TimeValue timVal;
                    if (TimeValue.StringToTime(tbCycleCount.Text, out timVal)) {
                        tbCycleCount.BackColor = Color.White;
                    } else {
                        tbCycleCount.BackColor = Color.LightSalmon;
                    }
                }
            }
        }

        private void tbCycleCount_Leave(object sender, EventArgs e) {
            GlitchCycleValue_Changed();
        }

        private void tbCycleCount_KeyPress(object sender, KeyPressEventArgs e) {
            // Character 13 is the carriage return produced by the Enter key.
            if (e.KeyChar == (char)13) {
                GlitchCycleValue_Changed();
            }
        }

        /// <summary>
        /// Sends the cycle box value when it differs from the model. Version 1 parses a whole
        /// number and moves it to the closest allowed count. Version 2 parses a time, converts it
        /// to nanoseconds and moves it to the closest allowed length; for example, text read as 2
        /// microseconds gives 2000 ns. The controls are then reloaded, so the box shows the value
        /// the device holds. Text that does not parse sends nothing.
        /// </summary>
        private void GlitchCycleValue_Changed() {
            long intRes;

            ModuleGlitcher glitchData = mModule.Model_GetGlitchData();

            if (glitchData.SignalGlitchVersion == 1) {

                if (Int64.TryParse(tbCycleCount.Text, out intRes)) {
                    if (glitchData.GlitchCycle != intRes) {
                        // The count is moved to the closest allowed value before it is narrowed to
                        // int and sent.
                        intRes = glitchData.GlitchCycleLimits.GetClosestValue(intRes);

                        CommandResponse resp = mModule.SetGlitchCycle((int)intRes);
                        LogCmdResponse(resp);
                        UpdateGlitchValues( mModule.Model_GetGlitchData().SignalGlitchVersion );
                    }
                }

            } else if (glitchData.SignalGlitchVersion == 2) {

                //Get the glitch length data again
                glitchData = mModule.Model_GetGlitchData();
                TimeValue timVal;
                if (TimeValue.StringToTime(tbCycleCount.Text, out timVal)) {
                    long newVal = timVal.ToLongTime( TimeUnit.nS );
                    if (glitchData.GlitchCycleLength != newVal) {
                        string tmpText;
                        int tmpNum;
                        newVal = glitchData.GetClosestLengthValue( newVal, out tmpText, out tmpNum );
                        //Set it
                        CommandResponse resp = mModule.SetGlitchCycleLength(newVal);
                        LogCmdResponse(resp);
                        UpdateGlitchValues(mModule.Model_GetGlitchData().SignalGlitchVersion);
                    }
                }


            }
        }

        /// <summary>
        /// Colours the length box while typing; the value itself is sent by
        /// GlitchLengthValue_Changed.
        /// </summary>
        private void tbGlitchLength_TextChanged(object sender, EventArgs e) {
            if (!mGlitchSettingUp) {
                TimeValue timVal;
                if (TimeValue.StringToTime(tbGlitchLength.Text, out timVal)) {
                    tbGlitchLength.BackColor = Color.White;
                } else {
                    tbGlitchLength.BackColor = Color.LightSalmon;
                }
            }
        }

        /// <summary>
        /// Parses the glitch length as a time in nanoseconds and, when it differs from the model,
        /// moves it to the closest allowed length, sends it and reloads the controls. The same
        /// steps run for every engine version.
        /// </summary>
        private void GlitchLengthValue_Changed() {
            //Check we are in the correct range
            TimeValue timVal;
            long newVal;
            ModuleGlitcher glitchData = mModule.Model_GetGlitchData();

            if (TimeValue.StringToTime(tbGlitchLength.Text, out timVal)) {

                newVal = timVal.ToLongTime( TimeUnit.nS );
                if (glitchData.GlitchLength != newVal) {
                    CommandResponse resp;
                    string tmpText;
                    int tmpNum;
                    newVal = glitchData.GetClosestLengthValue( newVal, out tmpText, out tmpNum );
                        
                        resp = mModule.SetGlitchLength( newVal );
                        LogCmdResponse(resp);
                        UpdateGlitchValues(mModule.Model_GetGlitchData().SignalGlitchVersion);

                }
            }

        }

        private void tbGlitchLength_Leave(object sender, EventArgs e) {
            GlitchLengthValue_Changed();
        }

        private void tbGlitchLength_KeyPress(object sender, KeyPressEventArgs e) {
            if (e.KeyChar == (char)13) {
                GlitchLengthValue_Changed();
            }
        }

        /// <summary>
        /// A zero glitch length is refused before anything is sent. A single glitch does not lock
        /// any controls.
        /// </summary>
        private void bGlitchOnce_Click(object sender, EventArgs e) {
            CommandResponse res;
            long intTmp;
            mModule.GetGlitchLength(out intTmp);

            if (intTmp == 0) {
                ExceptionThrown("A non-zero glitch length is required to greate a glitch", false, null);
                return;
            }
            res = mModule.RunGlitchOnce();
            LogCmdResponse(res);
            if (res.Status != CommandResponse_Status.RESPONSE_OK) {
                ExceptionThrown("Failed to glitch: " + res.Message, false, null);
            }
        }

        /// <summary>
        /// Once a cycle has started, only Stop stays enabled, matching what UpdateGlitchValues
        /// shows for a running CYCLE.
        /// </summary>
        private void bGlitchCycle_Click(object sender, EventArgs e) {
            CommandResponse res;
            long intTmp;
            mModule.GetGlitchLength(out intTmp);

            if (intTmp == 0) {
                ExceptionThrown("A non-zero glitch length is required to greate a glitch", false, null);
                return;
            }

            res = mModule.StartGlitchCycle();
            LogCmdResponse(res);
            if (res.Status != CommandResponse_Status.RESPONSE_OK) {
                ExceptionThrown("Failed to start glitch cycle: " + res.Message, false, null);
            } else {
                //Disable the menu controls for starting new cycles
                bGlitOnce.Enabled = false;
                bGlitchPrbs.Enabled = false;
                tbCycleCount.Enabled = false;
                tbGlitchLength.Enabled = false;
                comboPrbsValue.Enabled = false;

                //Allow the user to stop the cycle
                bGlitchCycle.Enabled = false;
                bStopGlitch.Enabled = true;
            }
        }

        /// <summary>
        /// After a successful stop, the start controls are unlocked and Stop is disabled; after a
        /// failed stop they stay as they were.
        /// </summary>
        private void bStopGlitch_Click(object sender, EventArgs e) {
            CommandResponse res;
            res = mModule.StopGlitch();
            LogCmdResponse(res);
            if (res.Status != CommandResponse_Status.RESPONSE_OK) {
                ExceptionThrown("Failed to stop glitching: " + res.Message, false, null);
            } else {
                //Enable the menu controls for starting new cycles
                bGlitOnce.Enabled = true;
                bGlitchPrbs.Enabled = true;
                bGlitchCycle.Enabled = true;
                tbCycleCount.Enabled = true;
                tbGlitchLength.Enabled = true;
                comboPrbsValue.Enabled = true;

                //Block the user from stopping the current config
                bStopGlitch.Enabled = false;
            }
        }

        /// <summary>
        /// Same length check and locking as the cycle start, for a PRBS run.
        /// </summary>
        private void bGlitchPrbs_Click(object sender, EventArgs e) {
            CommandResponse res;
            long intTmp;
            mModule.GetGlitchLength(out intTmp);

            if (intTmp == 0) {
                ExceptionThrown("A non-zero glitch length is required to greate a glitch", false, null);
                return;
            }

            res = mModule.StartGlitchPrbs();
            LogCmdResponse(res);
            if (res.Status != CommandResponse_Status.RESPONSE_OK) {
                ExceptionThrown("Failed to start glitch PRBS: " + res.Message, false, null);
            } else {
                //Disable the menu controls for starting new cycles
                bGlitOnce.Enabled = false;
                bGlitchPrbs.Enabled = false;
                bGlitchCycle.Enabled = false;
                tbCycleCount.Enabled = false;
                tbGlitchLength.Enabled = false;
                comboPrbsValue.Enabled = false;

                //Allow the user to stop the cycle
                bStopGlitch.Enabled = true;
            }
        }

        /// <summary>
        /// Starting resets the counter and fires the first tick after 100 ms, so the first swap
        /// happens almost at once. The time boxes become read-only while cycling, so the on and off
        /// times cannot change mid-run. Stopping reverses these steps.
        /// </summary>
        private void bToggleCycle_Click(object sender, EventArgs e) {
            if (!mCycling) {
                if (mCycleOnTimeValid && mCycleOffTimeValid) {
                    tbCyclesRun.Text = "0";
                    bToggleCycle.Text = "Stop Cycling";
                    timerCycle.Interval = 100;
                    mCycling = true;
                    timerCycle.Enabled = true;
                    tbOffTime.ReadOnly = true;
                    tbOnTime.ReadOnly = true;
                } else {
                    ExceptionThrown("Invalid Time settings: Please enter on and off times in decimal fractions\nValid Range: 0.1 to 999999", false, null);
                }

            } else {
                bToggleCycle.Text = "Start Cycling";
                timerCycle.Enabled = false;
                mCycling = false;
                tbOffTime.ReadOnly = false;
                tbOnTime.ReadOnly = false;
            }
        }

        private void tbOnTime_TextChanged(object sender, EventArgs e) {
            float val;
            // Accepts 0.1 to 999999 seconds; anything outside that range, or text that does not
            // parse, marks the box and blocks the start of cycling.
            if (float.TryParse(tbOnTime.Text, out val) && val >= 0.1 && val <= 999999) {
                tbOnTime.BackColor = Color.White;
                mCycleOnTime = Convert.ToSingle(tbOnTime.Text);
                mCycleOnTimeValid = true;
            } else {
                tbOnTime.BackColor = Color.LightSalmon;
                mCycleOnTimeValid = false;
            }
        }

        private void tbOffTime_TextChanged(object sender, EventArgs e) {
            float val;
            if (float.TryParse(tbOffTime.Text, out val) && val >= 0.1 && val <= 999999) {
                tbOffTime.BackColor = Color.White;
                mCycleOffTime = Convert.ToSingle(tbOffTime.Text);
                mCycleOffTimeValid = true;
            } else {
                tbOffTime.BackColor = Color.LightSalmon;
                mCycleOffTimeValid = false;
            }
        }
        #endregion

        #region Menu_Events
        /// <summary>
        /// Writes a header to the log through the usual log path, then sends the whole module state
        /// to the device, with the splash shown meanwhile.
        /// </summary>
        private void cmdSendFullState_Click(object sender, EventArgs e) {
            ShowSyncDialog();
            mDevice_ScriptLineSent("\n#Streaming entire setup to device\n#--------------------------------\n", CommsLogLine_Type.INFO);
            CommandResponse res = mModule.SyncToDevice();
            LogCmdResponse(res);

            CloseSyncDialog();
        }

        private void cmdHelp_Click(object sender, EventArgs e) {
            // Opens the help file named in helpProvider1's HelpNamespace.
            Help.ShowHelp(this, helpProvider1.HelpNamespace);
        }

        private void cmdExit_Click(object sender, EventArgs e) { 
            Close();

        }

        /// <summary>
        /// After confirmation, closes the connection and hands this window to the controller to
        /// choose another module.
        /// </summary>
        private void cmdChangeDevice_Click(object sender, EventArgs e) {
            if (MessageBox.Show(
                "This will close the currently connected module",
                "Close Current Device?", MessageBoxButtons.OKCancel, MessageBoxIcon.Question
                ) == DialogResult.OK) {

                mModule.Device.CloseConnection();
                mControllerClass.ChildFormChangeModule(this);
            }
        }
        #endregion

        private void bUpdateVoltages_Click(object sender, EventArgs e) {
            UpdateMeasurements();
        }

        /// <summary>
        /// Opens a new script window, moves the buffered lines into it and clears the buffer. From
        /// then on, new lines go straight to the window until it is disposed. The window's sync
        /// requests are wired to the matching Sync methods.
        /// </summary>
        private void cmdScriptExecute_Click(object sender, EventArgs e) {
            mExecuteDialog = new ScriptExecuter(mModule.Device, this);

            // The command timeout comes from the stored LAN timeout setting.
            mExecuteDialog.Timeout = SettingsScreen.LanTimeout;

            //Copy across any previous log output
            foreach (CommsLogLine item in mScriptLog) {
                mExecuteDialog.AppendLogLine(item);
            }
            mScriptLog.Clear();

            mExecuteDialog.FullSync_Required += mExecuteDialog_FullSync_Required;
            mExecuteDialog.SignalSync_Required += mExecuteDialog_SignalSync_Required;
            mExecuteDialog.SourceSync_Required += mExecuteDialog_SourceSync_Required;
            mExecuteDialog.RunStateSync_Required += mExecuteDialog_RunStateSync_Required;

            mExecuteDialog.Show();
        }

        private void cmdShowVersion_Click(object sender, EventArgs e) {
            MessageBox.Show(
                "Version: " + Application.ProductVersion.ToString(),
                "Software Version", MessageBoxButtons.OK, MessageBoxIcon.Information
                );
        }

        /// <summary>
        /// After the modal import dialog closes, the pattern list is rescanned so new patterns
        /// appear in the setup controls.
        /// </summary>
        private void cmdEditPinBounce_Click(object sender, EventArgs e) {
            UserBounceEdit bounceEdit = new UserBounceEdit();
            bounceEdit.ShowDialog();

            UpdatePinBouncePatternSelection();
        }

        private void cmdCreatePattern_Click(object sender, EventArgs e) {
            string filename = "";
            try {
                filename = System.Reflection.Assembly.GetExecutingAssembly().Location;
                // This keeps the folder of the running assembly. Example: "C:\App\x.exe" becomes
                // "C:\App".
                filename = Path.GetDirectoryName(filename);

                // Opens the pattern spreadsheet from the Config folder beside the running assembly
                // through the shell. On failure, the full path is shown so the user can open it by
                // hand.
                System.Diagnostics.Process.Start(Path.Combine(filename, "Config", "PinBounceViewer.xlsm"));
            } catch (Exception ex) {
                ExceptionThrown("Your require Excell and the ability to open .xlsm files\nYou can manually open the spreadsheet at:\n" + Path.Combine(filename, "Config", "PinBounceViewer.xlsm"), false, ex);
            }
        }

        /// <summary>
        /// Sends the chosen trigger IN action and reloads all trigger controls; nothing is sent
        /// during a sync. The glitch mode combo's enabled state is then set from the action being
        /// "GLITCH", replacing the source-based state that SetupTriggerControls just applied.
        /// </summary>
        private void comboTriggerInMode_SelectedIndexChanged(object sender, EventArgs e) {
            if (!mIsSyncing) {
                LogCmdResponse(mModule.SetTriggerInMode(comboTriggerInMode.Text));
                SetupTriggerControls();
                if (comboTriggerInMode.SelectedItem.ToString() == "GLITCH") {
                    comboTriggerInGlitchMode.Enabled = true;
                } else {
                    comboTriggerInGlitchMode.Enabled = false;
                }
            }
        }

        /// <summary>
        /// Each of the remaining trigger combos sends its text and then reloads every trigger
        /// control, so dependent controls follow the device.
        /// </summary>
        private void comboTriggerOutMode_SelectedIndexChanged(object sender, EventArgs e) {
            if (!mIsSyncing) {
                LogCmdResponse(mModule.SetTriggerOutMode(comboTriggerOutMode.Text));
                SetupTriggerControls();
            }
        }

        private void comboTriggerInSource_SelectedIndexChanged(object sender, EventArgs e) {
            if (!mIsSyncing) {
                LogCmdResponse(mModule.SetTriggerInSource(comboTriggerInSource.Text));
                SetupTriggerControls();
            }
        }

        private void comboTriggerInGlitchMode_SelectedIndexChanged(object sender, EventArgs e) {
            if (!mIsSyncing) {
                LogCmdResponse(mModule.SetTriggerInGlitchMode(comboTriggerInGlitchMode.Text));
                SetupTriggerControls();
            }
        }

        private void comboTriggerInType_SelectedIndexChanged(object sender, EventArgs e) {
            if (!mIsSyncing) {
                LogCmdResponse(mModule.SetTriggerInType(comboTriggerInType.Text));
                SetupTriggerControls();
            }
        }
        
        #region ptih_gui_event
        /// <summary>
        /// Reads the current sync enable from the device and sends its opposite. The check mark is
        /// set to the new value whether or not the set succeeded.
        /// </summary>
        private void cmdInjectSyncEnable_Click(object sender, EventArgs e) {
            bool checkState;
            mModule.GetPowerInjectionSyncEnable(out checkState);

            if (checkState) {
                LogCmdResponse(mModule.SetPowerInjectionSyncEnable(false));
                cmdInjectSyncEnable.Checked = false;
            } else {
                LogCmdResponse(mModule.SetPowerInjectionSyncEnable(true));
                cmdInjectSyncEnable.Checked = true;
            }
        }

        /// <summary>
        /// Reads the injection mode with the extra true argument and reports it in a message box.
        /// </summary>
        private void cmdInjectCheckStatus_Click(object sender, EventArgs e) {
            bool checkState;
            mModule.GetPowerInjectionMode(out checkState, true);
            if (checkState) {
                MessageBox.Show("Mode: ON\n\n" +
                        "Power Injection is active\n" +
                        "Power will be supplied thorough the external header",
                        "Power Injection Mode", MessageBoxButtons.OK, MessageBoxIcon.Information
                        );
            } else {
                MessageBox.Show("Mode: OFF\n\n" +
                        "Power Injection is disabled\n" +
                        "Power will be supplied from the PCIe slot as normal",
                        "Power Injection Mode", MessageBoxButtons.OK, MessageBoxIcon.Information
                        );
            }
        }
        #endregion

        private void cmdSave_Click(object sender, EventArgs e) {
            SaveFileDialog diagSave = new SaveFileDialog();
            string outFile = null;
            List<string> outText;

            diagSave.AddExtension = true;
            diagSave.OverwritePrompt = true;
            diagSave.CheckFileExists = false;
            diagSave.CheckPathExists = true;
            diagSave.DefaultExt = ".qbc";
            diagSave.DereferenceLinks = true;
            diagSave.Filter = "Torridon Breaker Files (*.qbc)|*.qbc|All files (*.*)|*.*";

            if (diagSave.ShowDialog() == DialogResult.OK) {
                using (DisplayWaitCursor wait = new DisplayWaitCursor(this)) {
                    StreamWriter saveFile = new StreamWriter(diagSave.FileName, false);
                    // A StreamWriter constructor either returns an instance or throws, so
                    // isWritten starts true and is cleared only by the catch.
                    bool isWritten = ( saveFile != null );
                    Exception writingEx = null;
                    if (saveFile != null) {
                        try {

                            //Write the header
                            saveFile.WriteLine("# Torridon Breaker Saved Configuration");
                            // These identification lines sit outside both sections, so the loader
                            // skips them.
                            saveFile.WriteLine("OriginalModule=" + mModule.Device.IdentityInfo.PrimarySerialNumber);
                            if (!mModule.DemoMode) {
                                saveFile.WriteLine("OriginalConnection=" + EnumHandler.GetDescriptionFromEnum(mModule.Device.DeviceTarget.DeviceComms));
                            } else {
                                saveFile.WriteLine("OriginalConnection=DEMO_MODE");
                            }
                            saveFile.WriteLine("");
                            saveFile.WriteLine("@GENERAL");
                            // The device numbers are joined with commas; the loader splits on
                            // commas and accepts the file when any one of them matches this
                            // module.
                            saveFile.WriteLine("DeviceNumbers=" + string.Join(",", mModule.ConfigHeader.DeviceNumbers));
                            saveFile.WriteLine("MinFirmwareRequired=" + mModule.ConfigHeader.MinFirmwareRequired.ToString());
                            saveFile.WriteLine("OnLoadMessage=");
                            saveFile.WriteLine("");
                            saveFile.WriteLine("@COMMANDS");

                            //Add the full setup information commands
                            outText = mModule.SyncToDeviceCommands(out outFile);
                            if (outFile != null) { throw new Exception(outFile); }

                            //Write the setup commands
                            foreach (string line in outText) {
                                saveFile.WriteLine( line );                                
                            }

                            //Add the plugged state
                            saveFile.WriteLine("\n\n#PLUGGED STATE\n\n#Set the Hot-Plugged State");
                            bool state;
                            mModule.GetHotPlugState(out state);
                            if (state) {
                                saveFile.WriteLine("run:pow up");
                            } else {
                                saveFile.WriteLine("run:pow down");
                            }

                        } catch ( Exception ex) {
                            isWritten = false;
                            writingEx = ex;
                        } finally {
                            saveFile.Close();
                            if (!isWritten) {
                                ExceptionThrown("Failed to save current Module state", false, writingEx);
                            } else {
                                MessageBox.Show("Current Module state saved", "", MessageBoxButtons.OK, MessageBoxIcon.Information);
                            }
                        }

                    }
                }

            }
        }

        private void cmdLoad_Click(object sender, EventArgs e) {
            Dictionary<string, string> loadConfig = new Dictionary<string, string>();

            OpenFileDialog diagOpen = new OpenFileDialog();
            StreamReader sReader;
            List<string> commandHistory = new List<string>();
            decimal reqMinFW;

            bool foundConfig;
            string tmpString;

            string OnLoadMessage = null;
            bool doMessageSkip = false;

            // Loading needs a real device, because the commands are sent straight to the device
            // terminal.
            if (mModule.DemoMode) {
                MessageBox.Show("Config file can not be loaded to a demo mode device\nConnect to a real module first", "Demo Mode Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            diagOpen.AddExtension = true;
            diagOpen.CheckFileExists = true;
            diagOpen.CheckPathExists = true;
            diagOpen.DefaultExt = ".qbc";
            diagOpen.DereferenceLinks = true;
            diagOpen.Title = "Select Torridon Breaker File";
            diagOpen.ValidateNames = true;
            diagOpen.Multiselect = false;
            diagOpen.Filter = "Torridon Breaker Files (*.qbc)|*.qbc|All files (*.*)|*.*";

            if (diagOpen.ShowDialog() == DialogResult.OK) {
                if (System.IO.File.Exists(diagOpen.FileName)) {
                    sReader = new StreamReader(diagOpen.FileName);
                    try {

                        tmpString = sReader.ReadLine().Trim(new char[] { ' ', ','});
                        if (tmpString == "# Torridon Breaker Saved Configuration") {

                            while (true) {
                                tmpString = sReader.ReadLine();
                                if (tmpString == null) break;
                                tmpString = tmpString.Trim(new char[] { ' ', ',' });

                                if (tmpString.Length == 0) continue;

                                #region general_loader
                                //Get general header details
                                if (tmpString == "@GENERAL") {
                                    while (true) {
                                        tmpString = sReader.ReadLine();
                                        if (tmpString == null)
                                        {
                                            ExceptionThrown("Invalid File Selected: The file you have selected is incomplete", false, null);
                                            return;
                                        }
                                        if (tmpString.Length == 0) break;

                                        int sepLoc = tmpString.IndexOf('=');
                                        // The key is the text before the first '='. A line without
                                        // '=', or a key that appears twice, throws and ends in the
                                        // generic load-crash message.
                                        loadConfig.Add(tmpString.Substring(0, sepLoc), tmpString.Substring(sepLoc + 1));
                                    }

                                    foreach (KeyValuePair<string, string> options in loadConfig) {
                                        switch (options.Key) {
                                            case "DeviceNumbers":
                                                string[] devicesList = options.Value.Split(new char[] { ',' });
                                                foundConfig = false;

                                                // One match is enough. For example, a file listing
                                                // "A,B" loads on a module whose numbers include "B".
                                                for (int loadDevPad = 0; loadDevPad < devicesList.Length; loadDevPad++) {
                                                    string str = devicesList[loadDevPad];
                                                    //Compare device numbers - they need to match (a)SINGLE NUMBERS
                                                    if (mModule.ConfigHeader.DeviceNumbers.Contains( str )) {
                                                        foundConfig = true;
                                                        break;
                                                    }
                                                }

                                                if (!foundConfig) {
                                                    ExceptionThrown("Incompatable File Selected: The file you have selected only supports the following Modules:\n\t*" + string.Join("\n\t* ", mModule.ConfigHeader.DeviceNumbers) + "\n\nThe current Module is not compatable", false, null);
                                                    return;
                                                }
                                                break;
                                            case "MinFirmwareRequired":
                                                // The version is parsed with English number format,
                                                // so "1.5" reads the same on every system locale.
                                                // The file is refused when it requires more than the
                                                // module's MinFirmwareRequired value.
                                                reqMinFW = Convert.ToDecimal(options.Value, System.Globalization.CultureInfo.GetCultureInfo("en"));
                                                if (reqMinFW > mModule.ConfigHeader.MinFirmwareRequired) {
                                                    ExceptionThrown("Incompatable File Selected: The file you have selected is for Firmware " + reqMinFW.ToString() + " or higher\n\nPlease update the Module's Firmware to use this file", false, null);
                                                    return;
                                                }
                                                break;
                                            case "OnLoadMessage":
                                                if (!string.IsNullOrWhiteSpace(options.Value)) {
                                                    OnLoadMessage = options.Value;
                                                }
                                                break;
                                        }
                                    }

                                    continue;
                                }
                                #endregion 

                                #region page_controls_loader
                                if (tmpString == "@COMMANDS") {
                                    using (DisplayWaitCursor wait = new DisplayWaitCursor(this)) {
                                        //Get command responses
                                        while (true) {
                                            tmpString = sReader.ReadLine();
                                            if (tmpString == null) break;
                                            if (tmpString.Length == 0) continue;
                                            commandHistory.Add(tmpString.Trim());
                                        }

                                        //Send each command to the device
                                        foreach (string item in commandHistory) {
                                            // Lines are trimmed and non-empty, so the first
                                            // character always exists; lines starting with '#' are
                                            // comments.
                                            if (item[0] != '#') {
                                                SynchronousResponseReader res = mModule.Device.ExecuteTerminalCommand(item);
                                                if (!res.Success) {
                                                    ExceptionThrown("Load Failed\n\nFailed to send command:\n\t" + item, false, null);
                                                    return;
                                                } else {
                                                    // A reply containing FAIL stops the load, except for
                                                    // a command containing both "run" and "pow" whose
                                                    // reply also contains "0x41".
                                                    if (res.TerminalResponse[0].Contains("FAIL")) {
                                                        if (!item.Contains("run") || !item.Contains("pow") || !res.TerminalResponse[0].Contains("0x41")) {
                                                            ExceptionThrown("Load Failed\n\ncommand: " + item + " failed\n\n" + res.TerminalResponse[0], false, null);
                                                            return;
                                                        }
                                                    }
                                                }
                                            }
                                        }

                                        // The device was changed directly through the terminal, so
                                        // the display is rebuilt from it.
                                        SyncAllFromDevice();

                                    }                                    
                                    //Check for post-load window
                                if ( TestMonkey.Properties.Settings.Default.ShowBreakerLoadMessage || OnLoadMessage != null){
                                        // The custom message box is used when the setting asks for
                                        // it or when the file supplies a message. The setting
                                        // stores the negation of the box's result, and only for
                                        // the generic message; a file's own message never changes
                                        // the setting.
                                        doMessageSkip = (!LoadModuleStateMessageBox.ShowMessage(this, diagOpen.SafeFileName, OnLoadMessage));
                                        // Only save do not show state if not a special message display...
                                        if (OnLoadMessage == null)
                                        {
                                            TestMonkey.Properties.Settings.Default.ShowBreakerLoadMessage = doMessageSkip;
                                            TestMonkey.Properties.Settings.Default.Save();
                                        }
                                    } else {
                                        MessageBox.Show(this, "Load Complete", "", MessageBoxButtons.OK, MessageBoxIcon.Information);
                                    }
                                }
                                #endregion
                            }
                        } else {
                            ExceptionThrown("Incompatable File Selected: The selected file is not for Torridon Breaker Modules", false, null);
                        }
                    } catch (Exception ex) {
                        ExceptionThrown("Crashed while loading .qbc config file", false, ex);
                    } finally {
                        sReader.Close();
                    }
                }
            }
        }

        private void openDebugLogToolStripMenuItem_Click(object sender, EventArgs e) {
            // Opens the debug log by clicking the controller's debug log menu item.
            mControllerClass.cmdShowDebugLog.PerformClick();
        }
        #endregion
    }
}
