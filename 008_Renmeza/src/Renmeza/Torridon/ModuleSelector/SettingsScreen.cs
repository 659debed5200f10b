/*
 * Provides a settings window with three panels (module connection, module aliases and update
 * checks), plus static helpers that the rest of the program calls to read and write the same
 * application settings. Most values are kept in static dictionaries that are filled from string
 * collections in Properties.Settings.Default, each entry written as "key=value" or as
 * comma-separated fields. The dictionaries are written back only when the matching Set or Save
 * method runs. The on-screen edits change those dictionaries, or write straight into
 * Settings.Default. Apply and Save persists everything through Settings.Default.Save, and Cancel
 * calls Reload to discard it. The setup flags must be raised while code fills controls, so that
 * the change handlers do not mistake programmatic updates for user edits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Collections.Specialized;
using Renmeza.Torridon.LookAndFeel;
using Renmeza.Torridon.Devices;
using System.Drawing;

namespace Renmeza.Torridon.ModuleSelector
{
    public partial class SettingsScreen : Form
    {
        /// <summary>
        /// Guards mDeviceScans. Every access takes it through Monitor.TryEnter with a 2000 ms
        /// timeout, and the guarded block is skipped when the lock is not acquired in time.
        /// </summary>
        static private object mDeviceScansLock = new object();
        #region Instance Variables
        /// <summary>
        /// True from the first user edit until Save, Cancel or Revert. It drives whether Apply and
        /// Save and Cancel are visible, and whether closing the form asks to save.
        /// </summary>
        private bool mHasUnsavedChanges;
        /// <summary>
        /// Set to true by Save and by Revert and never set back to false in this class, so a caller
        /// can ask ChangesHaveBeenMade after the dialog closes whether stored settings may differ.
        /// </summary>
        private bool mChangesHaveBeenMade;

        /// <summary>
        /// True while the constructor builds the form; every change handler returns early while it
        /// is set, so values loaded by code are not flagged as unsaved edits. The IsScreenSetup
        /// property lets a caller raise it too.
        /// </summary>
        private bool mIsScreenSetup;
        /// <summary>
        /// Identifies the visible panel; RefreshScreen and bRevert_Click switch on it to rebuild
        /// the panel that is currently shown.
        /// </summary>
        private enum SettingScreen
            {
            ConnectionSettings,
            AliasSettings,
            UpdateSettings,
            };
        /// <summary>
        /// Starts as ConnectionSettings, the first enum member, and is updated at the end of each
        /// panel's setup method.
        /// </summary>
        private SettingScreen mCurrentPanel;

        //Private static variables
        private static Action mSetDefaultConnectionPreferences;

        #region Updates
        /// <summary>
        /// Maps a product number to the last time a device update scan was recorded for it; loaded
        /// lazily on first Get or Set.
        /// </summary>
        private static Dictionary<string, DateTime> mDeviceScans;
        #endregion

        #region Favourite Devices;

        /// <summary>
        /// Keyed by each device's primary serial number; filled from the FavouriteModules setting
        /// on first read of the FavouriteModules property.
        /// </summary>
        private static Dictionary<string, AttachedDevice> mFavouriteDevices;
        #endregion

        #region Physical Devices
        /// <summary>
        /// Width and visibility share the same column-name keys; SavePhysicalColumnList looks up
        /// visibility for every width key, so the two dictionaries must be changed together.
        /// </summary>
        private static Dictionary<string, int> mPhysicalColumnWidths;
        private static Dictionary<string, bool> mPhysicalColumnVisibility;
        #endregion

        #region Demo
        /// <summary>
        /// Column name to width for the demo device list, stored as "Name=Width" entries.
        /// </summary>
        private static Dictionary<string, int> mDemoDeviceColumnWidths;
        #endregion
        #region Connections Preferences
        /// <summary>
        /// True while ConnectionSettings reloads the connection controls; the connection handlers
        /// ignore events raised during that time.
        /// </summary>
        private bool mIsConnectionPanelSetup;
        /// <summary>
        /// Static map from connection type name to preference rank: -1 means disabled, otherwise 0
        /// is most preferred and the enabled ranks must run 0..n-1 without gaps or repeats. For
        /// example USB=0, TCP=1, Serial=-1 shows USB above TCP and Serial as disabled.
        /// </summary>
        static private Dictionary<string, int> mConnectionPrefereneces;
        #endregion
        #region Aliases
        /// <summary>
        /// Raised by AliasSettings and RefreshAliasList while they write rows, so
        /// listAliasSettings_CellValueChanged ignores those writes.
        /// </summary>
        private bool mIsAliasSettingsPanelSetup;
        /// <summary>
        /// Serial number to alias. The grid rows are written from this dictionary's enumeration,
        /// and the alias handlers map row index i to the i-th key of mAliasList.Keys, so the rows
        /// must be rebuilt after every change to keep that mapping.
        /// </summary>
        static private Dictionary<string, string> mAliasList;
        #endregion
        #region Updates Panel
        /// <summary>
        /// Copies of the two stored update-frequency strings, refreshed whenever the update panel
        /// loads or a combo box changes.
        /// </summary>
        private string mSoftwareUpdatesAllowed;
        private string mDeviceUpdatesAllowed;
        private bool mIsUpdatesPanelSetup;
    #endregion
#endregion

        /// <summary>
        /// Hides every top-level control, panels and buttons alike, then shows the three navigation
        /// buttons and the connection panel. Save and Cancel stay hidden, and mIsScreenSetup stays
        /// raised throughout so the handlers fired by ConnectionSettings do nothing.
        /// </summary>
        public SettingsScreen()
        {
            mIsScreenSetup = true;
            InitializeComponent();
            foreach(Control c in this.Controls)
                {
                c.Visible = false;
                }
            bConnectionOption.Visible = true;
            bAliasSettings.Visible = true;
            bUpdates.Visible = true;
            // Shows the connection panel and fills it from stored settings; this also sets
            // mCurrentPanel.
            ConnectionSettings();
            bRevert.Visible = true;

            mIsScreenSetup = false;
            }

        /// <summary>
        /// Matches the Save and Cancel buttons to mHasUnsavedChanges, then rebuilds the current
        /// panel from the stored settings and static caches.
        /// </summary>
        private void RefreshScreen()
            {
            if(mHasUnsavedChanges == false)
                {
                bSave.Visible = false;
                bCancel.Visible = false;
                }
            else
                {
                bSave.Visible = true;
                bCancel.Visible = true;
                }
            bRevert.Visible = true;
            switch (mCurrentPanel)
                {
                case SettingScreen.ConnectionSettings:
                    ConnectionSettings();
                    break;
                case SettingScreen.AliasSettings:
                    AliasSettings();
                    break;
                case SettingScreen.UpdateSettings:
                    UpdateSettings();
                    break;
                default:
                    break;
                }
            }

        /// <summary>
        /// Hides only Panel controls, so the navigation, Revert, Save and Cancel buttons keep their
        /// visibility.
        /// </summary>
        private void HideAllPanels()
            {
            foreach(Control c in Controls)
                {
                if (c is Panel)
                    c.Visible = false;
                }
            }

        /// <summary>
        /// Restores every setting to its default, lets the registered delegate write the default
        /// connection order, then reloads the in-memory values. The delegate must have been
        /// supplied through GetDefaultConnectionPreferences first. Any failure shows an error box
        /// and is rethrown as a plain Exception, so callers see it.
        /// </summary>
        internal static void ResetSettings()
            {
            try
                {
                // Reset must come before the delegate so its connection defaults are not
                // overwritten; Reload then brings the in-memory settings in line with the store.
                Renmeza.Torridon.ModuleSelector.Properties.Settings.Default.Reset();
                mSetDefaultConnectionPreferences();
                Renmeza.Torridon.ModuleSelector.Properties.Settings.Default.Reload();
                }
            catch
                {
                MessageBox.Show("Unable to Reset Settings", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                throw new Exception();
                }
            }

        /// <summary>
        /// Switches to the alias panel and selects the row for SerialNumber, adding a row when none
        /// matches. A null SerialNumber just opens the panel. Any exception during the search or
        /// insert is swallowed, so a failure leaves the panel open with nothing selected.
        /// </summary>
        internal void OpenAliasSettings(string SerialNumber)
            {
            bool lFound = false;
            bAliasSettings_Click(null, null);
            // Lets pending window messages run so the freshly filled alias grid is in place before
            // its rows are searched.
            Application.DoEvents();
            int i,j;
            try
                {
                if(SerialNumber != null)
                    {
                    for (i = 0; i < listAliasSettings.Rows.Count; i++)
                        {
                        // Compares the serial cell's text exactly, so case and any leading prefix
                        // must match what is stored.
                        if (listAliasSettings.Rows[i].Cells[0].Value != null && listAliasSettings.Rows[i].Cells[0].Value.ToString() == SerialNumber)
                            {
                            lFound = true;
                            listAliasSettings.Rows[i].Selected = true;
                            break;
                            }
                        }

                    // When the serial number is not listed, a trailing row with an empty serial
                    // number is reused, otherwise a new row is appended. The grid's new-row
                    // placeholder keeps no value set in code (Mono), so it is never reused.
                    if (!lFound)
                        {
                        if (listAliasSettings.Rows.Count > 0)
                            {
                            // && binds tighter than ||, so a new row is appended when the last row
                            // is the new-row placeholder or holds a non-empty serial. A last row
                            // whose serial is null or empty is filled in place.
                            if (listAliasSettings.Rows[listAliasSettings.Rows.Count-1].IsNewRow || listAliasSettings.Rows[listAliasSettings.Rows.Count-1].Cells[0].Value != null && listAliasSettings.Rows[listAliasSettings.Rows.Count-1].Cells[0].Value.ToString() != "")
                                {
                                j = listAliasSettings.Rows.Add(SerialNumber, "");
                                listAliasSettings.Rows[j].Selected = true;
                                }
                            else
                                {
                                // Assigning the cell value raises CellValueChanged, which
                                // validates the serial and, if accepted, adds it to mAliasList and
                                // rebuilds the rows.
                                listAliasSettings.Rows[listAliasSettings.Rows.Count - 1].Cells[0].Value = SerialNumber;
                                listAliasSettings.Rows[listAliasSettings.Rows.Count - 1].Selected = true;
                                }
                            }
                        else
                            {
                            j = listAliasSettings.Rows.Add(SerialNumber, "");
                            listAliasSettings.Rows[j].Selected = true;
                            }
                        }
                    }
                }
            catch
                {
                j = 0;
                }
            }


        #region Event Handlers
        /// <summary>
        /// Runs after construction, so anything flagged while the form was built is cleared and the
        /// form opens with Save and Cancel hidden.
        /// </summary>
        private void SettingsScreen_Load(object sender, EventArgs e)
            {
            bSave.Visible = false;
            bCancel.Visible = false;
            mHasUnsavedChanges = false;
            }

        /// <summary>
        /// Each navigation button hides the panels, then the target panel's setup method shows it,
        /// reloads its values and records it in mCurrentPanel.
        /// </summary>
        private void bConnectionOption_Click(object sender, EventArgs e)
            {
            HideAllPanels();
            ConnectionSettings();
            }

        private void bAliasSettings_Click(object sender, EventArgs e)
            {
            HideAllPanels();
            AliasSettings();
            }

        private void bUpdates_Click(object sender, EventArgs e)
            {
            HideAllPanels();
            UpdateSettings();
            }

        /// <summary>
        /// Copies the in-memory connection ranks and aliases into Settings.Default, then Save
        /// persists them together with every value the UDP, timeout and update handlers already
        /// wrote there. RefreshScreen then hides the buttons and rebuilds the panel.
        /// </summary>
        private void bSave_Click(object sender, EventArgs e)
            {
            mHasUnsavedChanges = false;
            mChangesHaveBeenMade = true;
            SetConnectionPreferences();
            SetAliasSettings();
            Renmeza.Torridon.ModuleSelector.Properties.Settings.Default.Save();
            RefreshScreen();
            }

        /// <summary>
        /// Reload drops every unsaved value in Settings.Default, including those written directly
        /// by handlers. The static connection and alias caches are then rebuilt from the store, and
        /// the panel is redrawn.
        /// </summary>
        private void bCancel_Click(object sender, EventArgs e)
            {
            mHasUnsavedChanges = false;
            Renmeza.Torridon.ModuleSelector.Properties.Settings.Default.Reload();
            LoadConnectionPreferences();
            LoadAliasSettings();
            RefreshScreen();
            }

        /// <summary>
        /// The reset and save happen only on Yes, and the current panel is rebuilt from stored
        /// settings whatever the answer. An exception from ResetSettings leaves this handler before
        /// the panel rebuild.
        /// </summary>
        private void bRevert_Click(object sender, EventArgs e)
            {
            if(MessageBox.Show("You are about to discard all your saved settings and revert back to system default settings.\nThis action cannot be undone.\n\nDo you wish to continue?","Warning",MessageBoxButtons.YesNo)==DialogResult.Yes)
                {
                ResetSettings();
                Renmeza.Torridon.ModuleSelector.Properties.Settings.Default.Save();
                }

            switch (mCurrentPanel)
                {
                case SettingScreen.ConnectionSettings:
                    ConnectionSettings();
                    break;
                case SettingScreen.AliasSettings:
                    AliasSettings();
                    break;
                case SettingScreen.UpdateSettings:
                    UpdateSettings();
                    break;
                default:
                    break;
                }

            mChangesHaveBeenMade = true;
            mHasUnsavedChanges = false;
            bSave.Visible = false;
            bCancel.Visible = false;
            }

        /// <summary>
        /// The close is never cancelled: Yes saves through bSave_Click and No discards through
        /// bCancel_Click before the form goes away.
        /// </summary>
        private void SettingsScreen_FormClosing(object sender, FormClosingEventArgs e)
            {
            if(mHasUnsavedChanges == true)
                {
                // Declining goes through bCancel_Click, which discards the unsaved values.
                if(MessageBox.Show("You have unsaved chages\n\nDo you wish to save these changes before exiting?","Save?", MessageBoxButtons.YesNo) == DialogResult.Yes)
                    {
                    bSave_Click(null,null);
                    }
                else
                    {
                    bCancel_Click(null, null);
                    }
                }
            }
            #endregion
        #region Properties
        /// <summary>
        /// Lets a caller raise or clear the setup flag that makes every change handler ignore
        /// events.
        /// </summary>
        public bool IsScreenSetup { set { mIsScreenSetup = value; } }
        /// <summary>
        /// Read by the caller after the dialog closes to learn whether settings were saved or
        /// reset.
        /// </summary>
        public bool ChangesHaveBeenMade { get { return mChangesHaveBeenMade; } }
        #endregion
        #region ConnectionSettings
        /// <summary>
        /// Rebuilds the connection panel from stored settings. Because mConnectionPrefereneces is
        /// replaced and reloaded here, rank changes that were not saved are lost when the panel is
        /// reopened. Timeout and UDP edits survive, since their handlers already wrote them into
        /// Settings.Default.
        /// </summary>
        private void ConnectionSettings()
            {
            mIsConnectionPanelSetup = true;
            bConnectionOption.BackColor = Color.White;
            bUpdates.BackColor = RenmezaColours.IVORY;

            panelConnectionScreen.Visible = true;
            panelConnectionScreen.BringToFront();
            // Replaces the static instance; the static Enabled and PreferenceNumber properties
            // read whichever instance is current.
            mConnectionPrefereneces = new Dictionary<string, int>();
            LoadConnectionPreferences();
            InitialiseConnectionLists();

            UInt32 lUsbTimeout = Renmeza.Torridon.ModuleSelector.Properties.Settings.Default.UsbTimeout;
            UInt32 lSerialTimeout = Renmeza.Torridon.ModuleSelector.Properties.Settings.Default.SerialTimeout;
            UInt32 lLanTimeout = Renmeza.Torridon.ModuleSelector.Properties.Settings.Default.LanTimeout;

            // The designer sets each Maximum from the decimal bits {-1,0,0,0}, whose low 32 bits
            // all set give UInt32.MaxValue, and Minimum stays 0. Any stored UInt32 therefore fits
            // without an out-of-range exception.
            nudUsbTimeout.Value = lUsbTimeout;
            nudSerialTimeout.Value = lSerialTimeout;
            nudLanTimeout.Value = lLanTimeout;

            cbUdpAllowed.Checked = Renmeza.Torridon.ModuleSelector.Properties.Settings.Default.UdpEnabled;
            cbUdpBroadcastAllowed.Checked = Renmeza.Torridon.ModuleSelector.Properties.Settings.Default.UdpBroadcastEnabled;
            // Broadcast can be changed only while UDP is on; its checked state is still loaded
            // even when it is disabled.
            if (cbUdpAllowed.Checked)
                cbUdpBroadcastAllowed.Enabled = true;
            else
                cbUdpBroadcastAllowed.Enabled = false;

            //Tidy Up
            mCurrentPanel = SettingScreen.ConnectionSettings;
            // Cleared last, so the ValueChanged and CheckedChanged events raised by the
            // assignments above were ignored.
            mIsConnectionPanelSetup = false;
            }

        /// <summary>
        /// Clears both grids, then refills them; the refresh methods clear again, so the order of
        /// the two clears does not matter.
        /// </summary>
        private void InitialiseConnectionLists()
            {
            listConnectionTypes.Rows.Clear();
            listConnectionPreference.Rows.Clear();
            RefreshConnectionLists();
            RefreshConnectionPreferenceList();
            }

        /// <summary>
        /// Writes one row per known connection type, in dictionary order, showing the Enabled image
        /// for ranks above -1 and Disabled otherwise. Clearing CurrentCell leaves no highlighted
        /// cell.
        /// </summary>
        private void RefreshConnectionLists()
            {
            listConnectionTypes.Rows.Clear();
            foreach(KeyValuePair<string, int> lPair in mConnectionPrefereneces)
                {
                DataGridViewRow lRow = listConnectionTypes.Rows[listConnectionTypes.Rows.Add()];
                lRow.Cells["colConnType"].Value = lPair.Key;
                if (lPair.Value > -1)
                    {
                    lRow.Cells["colState"].Value = Renmeza.Torridon.ModuleSelector.Resources.Enabled;
                    }
                else
                    lRow.Cells["colState"].Value = Renmeza.Torridon.ModuleSelector.Resources.Disabled;
                }
            listConnectionTypes.CurrentCell = null;
            }

        /// <summary>
        /// Lists only the enabled types, ordered by rank, by placing each name at the array index
        /// equal to its rank. Example: TCP=0, USB=1, Serial=-1 gives the array ["TCP","USB"], shown
        /// top to bottom.
        /// </summary>
        private void RefreshConnectionPreferenceList()
            {
            Dictionary<String, int> enabledConnectionPreferences = new Dictionary<string, int>();
            foreach (KeyValuePair<String, int> lPair in mConnectionPrefereneces)
                {
                if (lPair.Value > -1)
                    {
                    enabledConnectionPreferences.Add(lPair.Key, lPair.Value);
                    }
                }

            String[] connectionNames = new String[enabledConnectionPreferences.Count];

            foreach(KeyValuePair<String, int> lPair in enabledConnectionPreferences)
                {
                // Relies on enabled ranks being exactly 0..n-1: a rank of n or more throws
                // IndexOutOfRangeException, and a repeated rank leaves a null slot that becomes an
                // empty row.
                connectionNames[lPair.Value] = lPair.Key;
                }

            listConnectionPreference.Rows.Clear();
            foreach(String connectionName in connectionNames)
                {
                listConnectionPreference.Rows.Add(connectionName);
                }

            listConnectionPreference.CurrentCell = null;
            }

        /// <summary>
        /// Static, so other code can call it before the screen exists; the static Enabled
        /// properties need it to have run. Each stored "Name=Rank" string becomes one entry. A
        /// later duplicate name replaces an earlier one, and a rank that fails to parse becomes 0.
        /// </summary>
        public static void LoadConnectionPreferences()
            {
            if (mConnectionPrefereneces == null)
                {
                mConnectionPrefereneces = new Dictionary<string, int>();
                }
            else
                {
                // Clears the existing instance rather than replacing it.
                mConnectionPrefereneces.Clear();
                }

            try
                {
                // Fewer than two stored entries is taken as missing data, and the
                // default-preferences delegate must rewrite the collection before it is read
                // below.
                if (Renmeza.Torridon.ModuleSelector.Properties.Settings.Default.ConnectionPreferences == null || Renmeza.Torridon.ModuleSelector.Properties.Settings.Default.ConnectionPreferences.Count < 2)
                    {
                    //Reset Settings
                    mSetDefaultConnectionPreferences();
                    }

                foreach (string lPreference in Renmeza.Torridon.ModuleSelector.Properties.Settings.Default.ConnectionPreferences)
                    {
                    // A string without '=' makes index 1 out of range; the catch then shows a
                    // warning and leaves the entries read so far.
                    string[] lSplitString = lPreference.Split('=');
                    string lHead = lSplitString[0];
                    int lTail;
                    Int32.TryParse(lSplitString[1], out lTail);

                    if (mConnectionPrefereneces.ContainsKey(lHead))
                        {
                        mConnectionPrefereneces.Remove(lHead);
                        }
                    mConnectionPrefereneces.Add(lHead, lTail);
                    }
                }
            catch
                {
                // The warning does not stop the caller; the dictionary keeps whatever was parsed
                // before the failure.
                MessageBox.Show("Failed to load user connection preferenced", "Initialisation Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }

        /// <summary>
        /// Writes every type, disabled ones included as "Name=-1", in dictionary order back into
        /// Settings.Default. Nothing reaches disk until Settings.Default.Save runs.
        /// </summary>
        private void SetConnectionPreferences()
            {
            StringCollection lConnectionPreferences = new StringCollection();
            lConnectionPreferences.AddRange(mConnectionPrefereneces.Select(element => element.Key + "=" + element.Value).ToArray());

            Renmeza.Torridon.ModuleSelector.Properties.Settings.Default.ConnectionPreferences = lConnectionPreferences;
            }
        #endregion
        #region eventhandlers
        /// <summary>
        /// Column 1 is the Enabled image. Enabling appends the type at the bottom with rank equal
        /// to the current row count. Disabling sets -1 and walks the preference rows upward from
        /// the bottom, lowering each rank found below the removed row, so the ranks stay 0..n-1.
        /// </summary>
        private void listConnectionTypes_CellContentClick(object sender, DataGridViewCellEventArgs e)
            {
            if (e.ColumnIndex == 1)
                {
                String lConnectionName = listConnectionTypes.Rows[e.RowIndex].Cells["colConnType"].Value.ToString();
                if (mConnectionPrefereneces[lConnectionName] < 0)
                    {
                    mConnectionPrefereneces[lConnectionName] = listConnectionPreference.Rows.Count;
                    listConnectionPreference.Rows.Add(lConnectionName);
                    }
                else
                    {
                    mConnectionPrefereneces[lConnectionName] = -1;
                    // Example: USB=0, TCP=1, Serial=2 and TCP is disabled. At i=2 Serial drops to
                    // 1; at i=1 TCP matches, its row is removed and the loop stops, leaving USB=0
                    // and Serial=1.
                    for (int i = listConnectionPreference.RowCount - 1; i >= 0; i--)
                        {
                        //Remove from Connection Preference list
                        if (listConnectionPreference.Rows[i].Cells["colType"].Value.ToString() == lConnectionName)
                            {
                            listConnectionPreference.Rows.RemoveAt(i);
                            break;
                            }

                        //Reduce Connection Preference values
                        mConnectionPrefereneces[listConnectionPreference.Rows[i].Cells["colType"].Value.ToString()]--;
                        }
                    }

                //Refresh Lists
                RefreshConnectionLists();
                // Both grids are rebuilt from the dictionary, so the row added or removed above is
                // replaced by a consistent list.
                RefreshConnectionPreferenceList();

                //Apply Changes
                if (mIsScreenSetup == false && mIsConnectionPanelSetup == false)
                    {
                    bSave.Visible = true;
                    bCancel.Visible = true;
                    mHasUnsavedChanges = true;
                    }
                }
            }

        /// <summary>
        /// Swaps the selected type with the one above it by adjusting both ranks, then redraws and
        /// moves the selection up with it. Example: A=0, B=1, C=2 with C selected gives C=1 and
        /// B=2, and row 1 is selected. Row 0 cannot move up.
        /// </summary>
        private void bConnectionPreferenceIncrease_Click(object sender, EventArgs e)
            {
            if (listConnectionPreference.SelectedCells.Count == 0)
                {
                MessageBox.Show("Please Select a Connection type to Increase/Decrease.", "", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            else if (listConnectionPreference.SelectedCells[0].RowIndex > 0 && listConnectionPreference.SelectedCells[0].RowIndex < listConnectionPreference.RowCount)
                {
                int lCurrentIndex = listConnectionPreference.SelectedCells[0].RowIndex;
                if (lCurrentIndex < 1) return;

                String lMovingConnectionType = listConnectionPreference.Rows[lCurrentIndex].Cells[0].Value.ToString();
                String lDisplacedConnectionType = listConnectionPreference.Rows[lCurrentIndex - 1].Cells[0].Value.ToString();
                mConnectionPrefereneces[lDisplacedConnectionType]++;
                mConnectionPrefereneces[lMovingConnectionType]--;

                RefreshConnectionPreferenceList();
                // The selection is reapplied after the redraw, because
                // RefreshConnectionPreferenceList clears the rows and the current cell.
                listConnectionPreference.Rows[lCurrentIndex - 1].Cells[0].Selected = true;

                if (mIsScreenSetup == false && mIsConnectionPanelSetup == false)
                    {
                    bSave.Visible = true;
                    bCancel.Visible = true;
                    mHasUnsavedChanges = true;
                    }
                }
            }

        /// <summary>
        /// Mirror of the increase handler: swaps the selected type with the one below. The RowCount
        /// - 1 bound excludes the last row.
        /// </summary>
        private void bConnectionPreferenceDecrease_Click(object sender, EventArgs e)
            {
            if (listConnectionPreference.SelectedCells.Count == 0)
                {
                MessageBox.Show("Please Select a Connection type to Increase/Decrease.", "", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            else if (listConnectionPreference.SelectedCells[0].RowIndex > -1 && listConnectionPreference.SelectedCells[0].RowIndex < listConnectionPreference.RowCount - 1)
                {
                int lCurrentIndex = listConnectionPreference.SelectedCells[0].RowIndex;
                if (lCurrentIndex == mConnectionPrefereneces.Count - 1) return;

                String lMovingConnectionType = listConnectionPreference.Rows[lCurrentIndex].Cells[0].Value.ToString();
                String lDisplacedConnectionType = listConnectionPreference.Rows[lCurrentIndex + 1].Cells[0].Value.ToString();
                mConnectionPrefereneces[lDisplacedConnectionType]--;
                mConnectionPrefereneces[lMovingConnectionType]++;

                RefreshConnectionPreferenceList();
                listConnectionPreference.Rows[lCurrentIndex + 1].Cells[0].Selected = true;

                if (mIsScreenSetup == false && mIsConnectionPanelSetup == false)
                    {
                    bSave.Visible = true;
                    bCancel.Visible = true;
                    mHasUnsavedChanges = true;
                    }
                }
            }

        /// <summary>
        /// Writes straight into Settings.Default, so the value is pending until Save and is
        /// discarded by Cancel's Reload. Turning UDP off only disables the broadcast box and keeps
        /// its checked value.
        /// </summary>
        private void cbUdpAllowed_CheckedChanged(object sender, EventArgs e)
            {
            if (mIsScreenSetup == true || mIsConnectionPanelSetup == true) return;

            Renmeza.Torridon.ModuleSelector.Properties.Settings.Default.UdpEnabled = cbUdpAllowed.Checked;
            if (cbUdpAllowed.Checked)
                {
                cbUdpBroadcastAllowed.Enabled = true;
                }
            else
                {
                cbUdpBroadcastAllowed.Enabled = false;
                }
            bSave.Visible = true;
            bCancel.Visible = true;
            mHasUnsavedChanges = true;
            }

        /// <summary>
        /// Like the UDP handler, it writes into Settings.Default and leaves the value pending until
        /// Save or Cancel.
        /// </summary>
        private void cbUdpBroadcastAllowed_CheckedChanged(object sender, EventArgs e)
            {
            if (mIsScreenSetup == true || mIsConnectionPanelSetup == true) return;

            Renmeza.Torridon.ModuleSelector.Properties.Settings.Default.UdpBroadcastEnabled = cbUdpBroadcastAllowed.Checked;

            bSave.Visible = true;
            bCancel.Visible = true;
            mHasUnsavedChanges = true;
            }

        /// <summary>
        /// Shared by all three timeout boxes, so each change rewrites all three stored values. The
        /// control range of 0..UInt32.MaxValue keeps Convert.ToUInt32 within bounds.
        /// </summary>
        private void nudTimeout_ValueChanged(object sender, EventArgs e)
            {
            if (mIsScreenSetup == true || mIsConnectionPanelSetup == true) return;

            Renmeza.Torridon.ModuleSelector.Properties.Settings.Default.UsbTimeout = Convert.ToUInt32(nudUsbTimeout.Value);
            Renmeza.Torridon.ModuleSelector.Properties.Settings.Default.SerialTimeout = Convert.ToUInt32(nudSerialTimeout.Value);
            Renmeza.Torridon.ModuleSelector.Properties.Settings.Default.LanTimeout = Convert.ToUInt32(nudLanTimeout.Value);

            bSave.Visible = true;
            bCancel.Visible = true;
            mHasUnsavedChanges = true;
            }

        /// <summary>
        /// Clears any selection as soon as it appears, so the types grid never shows one. Setting
        /// CurrentCell to null raises this event again, but CurrentCell is then null and the loop
        /// ends.
        /// </summary>
        private void listConnectionTypes_CellStateChanged(object sender, DataGridViewCellStateChangedEventArgs e)
            {
            if (listConnectionTypes.CurrentCell != null)
                {
                listConnectionTypes.CurrentCell.Selected = false;
                listConnectionTypes.CurrentCell = null;
                }
            }

        /// <summary>
        /// Clears the selection only during setup, so a cell the user picks afterwards stays
        /// selected for the arrow buttons.
        /// </summary>
        private void listConnectionPreference_CellStateChanged(object sender, DataGridViewCellStateChangedEventArgs e)
            {
            if (mIsScreenSetup == true || mIsConnectionPanelSetup == true)
                {
                if (listConnectionPreference.CurrentCell != null)
                    {
                    listConnectionPreference.CurrentCell.Selected = false;
                    listConnectionPreference.CurrentCell = null;
                    }
                }
            }

        /// <summary>
        /// Places the arrow buttons inside the right edge of the preference list, each about half
        /// its height. With the designer's list at X 19, width 178, height 136 and buttons 21 wide,
        /// x = 19+178-21-1 = 175 and height = 136/2-3 = 65. The up arrow then sits at Y 217 and the
        /// down arrow at 217+65+1 = 283.
        /// </summary>
        private void panelConnectionScreen_Paint(object sender, PaintEventArgs e)
            {
            int lUpArrowRightPosition = listConnectionPreference.Location.X + listConnectionPreference.Size.Width - bConnectionPreferenceIncrease.Size.Width-1;
            int lListHeight = listConnectionPreference.Size.Height / 2 - 3; //3 Pixel offset
            bConnectionPreferenceIncrease.Size = new System.Drawing.Size(bConnectionPreferenceIncrease.Size.Width, lListHeight);
            bConnectionPreferenceIncrease.Location = new Point(lUpArrowRightPosition, listConnectionPreference.Location.Y + 1);
            bConnectionPreferenceDecrease.Size = new System.Drawing.Size(bConnectionPreferenceDecrease.Size.Width, lListHeight);
            bConnectionPreferenceDecrease.Location = new Point(lUpArrowRightPosition, (bConnectionPreferenceIncrease.Location.Y + bConnectionPreferenceIncrease.Size.Height + 1));
            }
        #endregion
        #region Aliases

        /// <summary>
        /// Reloads aliases from Settings.Default, which drops any alias edits not yet saved, and
        /// rebuilds the grid. The flag keeps the cell writes from reaching the validation handler.
        /// </summary>
        private void AliasSettings()
            {
            mIsAliasSettingsPanelSetup = true;

            // Column 1's header is built at run time from the application's product name.
            listAliasSettings.Columns[1].HeaderText = Application.ProductName + " Alias";
            panelAliasScreen.Visible = true;
            panelAliasScreen.BringToFront();

            bConnectionOption.BackColor = RenmezaColours.IVORY;
            bAliasSettings.BackColor = Color.White;
            bUpdates.BackColor = RenmezaColours.IVORY;

            LoadAliasSettings();
            RefreshAliasList();

            mCurrentPanel = SettingScreen.AliasSettings;
            mIsAliasSettingsPanelSetup = false;
            }

        /// <summary>
        /// Rewrites the rows in the dictionary's enumeration order, which is what lets the handlers
        /// map a row index to a key by position. The flag keeps each cell assignment from
        /// re-entering CellValueChanged.
        /// </summary>
        private void RefreshAliasList()
            {
            mIsAliasSettingsPanelSetup = true;
            listAliasSettings.Rows.Clear();

            foreach (KeyValuePair<string, string> lPair in mAliasList)
                {
                DataGridViewRow lRow = listAliasSettings.Rows[listAliasSettings.Rows.Add()];
                lRow.Cells[0].Value = lPair.Key;
                lRow.Cells[1].Value = lPair.Value;
                }
            mIsAliasSettingsPanelSetup = false;
            }

        /// <summary>
        /// Clears the existing dictionary in place, so references returned by ModuleAlias see the
        /// reloaded content. It then parses each stored "Serial=Alias" entry, and a later duplicate
        /// serial replaces an earlier one.
        /// </summary>
        internal static void LoadAliasSettings()
            {
            if (mAliasList == null)
                {
                mAliasList = new Dictionary<string, string>();
                }
            else
                {
                mAliasList.Clear();
                }

            try
                {
                foreach (string lPreference in Renmeza.Torridon.ModuleSelector.Properties.Settings.Default.SoftAlias)
                    {
                    // A lone "NULL" entry marks an empty list; reading stops at the first such
                    // entry.
                    if (lPreference == "NULL") break;
                    // Only the text before the second '=' is kept as the alias. An entry without
                    // '=' throws when index 1 is read, and the catch shows a warning with the list
                    // only partly loaded.
                    string[] lSplitString = lPreference.Split('=');

                    if (mAliasList.ContainsKey(lSplitString[0]))
                        {
                        mAliasList.Remove(lSplitString[0]);
                        }
                    mAliasList.Add(lSplitString[0], lSplitString[1]);
                    }
                }
            catch
                {
                MessageBox.Show("Failed to load user alias preferenced", "Initialisation Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }

        /// <summary>
        /// Reloads from Settings.Default on every call, which also discards unsaved alias edits
        /// held by an open settings screen. Returns null for an unknown serial, and for a null
        /// serial, because the exception from ContainsKey is caught.
        /// </summary>
        public static string GetStoredAlias(string SerialNumber)
            {
            try
                {
                LoadAliasSettings();
                if (mAliasList.ContainsKey(SerialNumber))
                    return mAliasList[SerialNumber];
                else
                    return null;
                }
            catch
                {
                return null;
                }
            }

        /// <summary>
        /// Writes every alias as "Serial=Alias" into Settings.Default without saving to disk; an
        /// empty list is written as an empty collection.
        /// </summary>
        private static void SetAliasSettings()
            {
            if (mAliasList == null)
                { LoadAliasSettings(); }

            StringCollection lAliasList = new StringCollection();
            lAliasList.AddRange(mAliasList.Select(element => element.Key + "=" + element.Value).ToArray());

            Renmeza.Torridon.ModuleSelector.Properties.Settings.Default.SoftAlias = lAliasList;
            }

        /// <summary>
        /// Adds an alias only for a serial that has none, never overwriting. It saves immediately,
        /// and that Save also persists any other pending changes in Settings.Default. Returns true
        /// only when an entry was added; a null or blank serial returns false.
        /// </summary>
        public static bool TryAddAlias(string SerialNumber, string AliasName)
            {
            if (String.IsNullOrWhiteSpace(SerialNumber))
                { return false; }

            if (mAliasList == null)
                { LoadAliasSettings(); }

            bool lUpdated = false;
            if (!mAliasList.ContainsKey(SerialNumber))
                {
                mAliasList.Add(SerialNumber, AliasName);
                lUpdated = true;
                }

            //Save Changes
            if (lUpdated)
                {
                SetAliasSettings();
                Renmeza.Torridon.ModuleSelector.Properties.Settings.Default.Save();
                }
            return lUpdated;
            }
        #endregion
        #region EventHandlers
        /// <summary>
        /// Fires for edits in either column. It re-reads both cells of the edited row, normalises
        /// and checks the serial, then replaces the dictionary entry at that row's position with
        /// the row's serial and alias.
        /// </summary>
        private void listAliasSettings_CellValueChanged(object sender, DataGridViewCellEventArgs e)
            {
            //Prevent running in setup
            if (mIsScreenSetup == true || mIsAliasSettingsPanelSetup == true)
                { return; }

            string lSerialNumber = null;
            string lAliasName = "";
            bool lGoodSerialNumber = true;

            //Check if serial number cell has value
            if (listAliasSettings.Rows[e.RowIndex].Cells[0].Value != null)
                { lSerialNumber = listAliasSettings.Rows[e.RowIndex].Cells[0].Value.ToString(); }

            //Check if alias cell has value
            if (listAliasSettings.Rows[e.RowIndex].Cells[1].Value != null)
                { lAliasName = listAliasSettings.Rows[e.RowIndex].Cells[1].Value.ToString(); }

            //Verify Serial Number is Valid Format
            if (String.IsNullOrWhiteSpace(lSerialNumber))
                { return; }

            // Serials are stored upper-case with the three-letter prefix. Example: "1234-56-789"
            // becomes the prefix plus "1234-56-789", which passes the checks below.
            lSerialNumber = lSerialNumber.ToUpper();
            if (!lSerialNumber.Contains("QTL")) lSerialNumber = "QTL" + lSerialNumber;

            string[] lSplitString;
            string lSubString;
            int lDummy;

            try
                {
                // Required shape: prefix plus 4 digits, then 2 digits, then 3 digits, with an
                // optional fourth group of 3 digits, separated by '-'.
                lSplitString = lSerialNumber.Split('-');
                if (lSplitString.Length != 3 && lSplitString.Length != 4)
                    {
                    lGoodSerialNumber = false;
                    return;
                    }


                // Drops the first three characters of the first group, which are assumed to be the
                // prefix, before checking the four digits.
                lSubString = lSplitString[0].Substring(3);
                if (lSubString.Length != 4)
                    {
                    lGoodSerialNumber = false;
                    return;
                    }
                if (!Int32.TryParse(lSubString, out lDummy))
                    {
                    lGoodSerialNumber = false;
                    return;
                    }

                lSubString = lSplitString[1];
                if (lSubString.Length != 2)
                    {
                    lGoodSerialNumber = false;
                    return;
                    }
                if (!Int32.TryParse(lSubString, out lDummy))
                    {
                    lGoodSerialNumber = false;
                    return;
                    }

                lSubString = lSplitString[2];
                if (lSubString.Length != 3)
                    {
                    lGoodSerialNumber = false;
                    return;
                    }
                if (!Int32.TryParse(lSubString, out lDummy))
                    {
                    lGoodSerialNumber = false;
                    return;
                    }

                if (lSplitString.Length == 4)
                    {
                    lSubString = lSplitString[3];
                    if (lSubString.Length != 3)
                        {
                        lGoodSerialNumber = false;
                        return;
                        }
                    if (!Int32.TryParse(lSubString, out lDummy))
                        {
                        lGoodSerialNumber = false;
                        return;
                        }
                    }
                }
            finally
                {
                // Each failed check returns from inside the try, so this block runs first. It
                // shows the format error and blanks the serial cell, and that blank raises
                // CellValueChanged again, which returns early on the empty serial.
                if(!lGoodSerialNumber)
                    {
                    MessageBox.Show(lSerialNumber + " is not a valid serial number, please input a serial number in the format QTLXXXX-XX-XXX (QTLXXXX-XX-XXX-XXX for modules in an enclosure)", "Invalid Serial Number", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    listAliasSettings.Rows[e.RowIndex].Cells[0].Value = "";
                    }
                }

            // Removes the key at the edited row's position, which is that row's previous serial.
            // Rows at or beyond the key count, such as a newly added blank row, remove nothing.
            string[] lTempAliases = mAliasList.Keys.ToArray();
            if(lTempAliases.Length > e.RowIndex)
                { mAliasList.Remove(lTempAliases[e.RowIndex]); }
            // A serial already held by another row is rejected and the cell cleared. The row's
            // previous entry was already removed above, so it is not put back.
            if (mAliasList.ContainsKey(lSerialNumber))
                {
                //Serial Number is a duplicate
                MessageBox.Show(lSerialNumber + " already has an alias in the list,\nplease delete the duplicate or\nuse another Serial number", "Duplicate Serial Number", MessageBoxButtons.OK, MessageBoxIcon.Error);
                listAliasSettings.Rows[e.RowIndex].Cells[0].Value = "";
                return;
                }

            // After adding, the rows are rebuilt so the positions match the dictionary again, and
            // the edit is flagged as unsaved.
            mAliasList.Add(lSerialNumber, lAliasName);

            bSave.Visible = true;
            bCancel.Visible = true;
            mHasUnsavedChanges = true;
            RefreshAliasList();
            }

        /// <summary>
        /// Adds a blank row when the grid is empty, or when the last row has both a non-blank
        /// serial and a non-blank alias, so at most one incomplete row is offered at a time.
        /// </summary>
        private void bAddAlias_Click(object sender, EventArgs e)
            {
            if (listAliasSettings.RowCount == 0)
                {
                listAliasSettings.Rows.Add("","");
                return;
                }
            DataGridViewRow lLastRow = listAliasSettings.Rows[listAliasSettings.RowCount-1];

            if(lLastRow.Cells[0].Value != null && lLastRow.Cells[1].Value != null && String.IsNullOrWhiteSpace(lLastRow.Cells[0].Value.ToString()) == false && String.IsNullOrWhiteSpace(lLastRow.Cells[1].Value.ToString()) == false)
                { listAliasSettings.Rows.Add("",""); }
            }

        /// <summary>
        /// Maps each selected row to the key at the same position. Rows beyond the key count, such
        /// as blank or placeholder rows, are skipped, and the rows are rebuilt afterwards.
        /// </summary>
        private void bRemoveAlias_Click(object sender, EventArgs e)
            {
            if (listAliasSettings.SelectedRows.Count < 1)
                return;

            // The keys are copied before any removal, so the positions stay valid while several
            // selected rows are removed.
            string[] lTempAliases = mAliasList.Keys.ToArray();
            foreach(DataGridViewRow lRow in listAliasSettings.SelectedRows)
                {
                if(lRow.Index < lTempAliases.Length)
                    {
                    mAliasList.Remove(lTempAliases[lRow.Index]);
                    }
                }

            bSave.Visible = true;
            bCancel.Visible = true;
            mHasUnsavedChanges = true;

            RefreshAliasList();
            }
        #endregion
        #region Updates Panel

        /// <summary>
        /// Loads both update-frequency texts from Settings.Default and selects the matching combo
        /// items; the flag keeps SelectedIndexChanged from marking this as an edit.
        /// </summary>
        private void UpdateSettings()
            {
            mIsUpdatesPanelSetup = true;

            // The label text is built at run time from the application's product name.
            labSoftwareUpdateFrequency.Text = "Scan for "+Application.ProductName+" updates";
            panelUpdateScreen.Visible = true;
            panelUpdateScreen.BringToFront();

            bConnectionOption.BackColor = RenmezaColours.IVORY;
            bAliasSettings.BackColor = RenmezaColours.IVORY;
            bUpdates.BackColor = Color.White;

            mSoftwareUpdatesAllowed = Renmeza.Torridon.ModuleSelector.Properties.Settings.Default.ScanForSoftwareUpdates;
            cbSoftwareUpdateCheck.SelectedItem = mSoftwareUpdatesAllowed;

            mDeviceUpdatesAllowed = Renmeza.Torridon.ModuleSelector.Properties.Settings.Default.ScanForDeviceUpdates;
            cbDeviceUpdateCheck.SelectedItem = mDeviceUpdatesAllowed;

            mCurrentPanel = SettingScreen.UpdateSettings;
            mIsUpdatesPanelSetup = false;
            }

        /// <summary>
        /// Stores the combo's display text, such as "Daily", directly in Settings.Default; the
        /// value stays pending until Save or Cancel.
        /// </summary>
        private void cbSoftwareUpdateCheck_SelectedIndexChanged(object sender, EventArgs e)
            {
            if (mIsScreenSetup == true || mIsUpdatesPanelSetup == true) return;
            Renmeza.Torridon.ModuleSelector.Properties.Settings.Default.ScanForSoftwareUpdates = cbSoftwareUpdateCheck.Text;
            mSoftwareUpdatesAllowed = Renmeza.Torridon.ModuleSelector.Properties.Settings.Default.ScanForSoftwareUpdates;
            bSave.Visible = true;
            bCancel.Visible = true;
            mHasUnsavedChanges = true;
            }

        /// <summary>
        /// Same as the software handler, for the module scan frequency.
        /// </summary>
        private void cbDeviceUpdateCheck_SelectedIndexChanged(object sender, EventArgs e)
            {
            if (mIsScreenSetup == true || mIsUpdatesPanelSetup == true) return;
            Renmeza.Torridon.ModuleSelector.Properties.Settings.Default.ScanForDeviceUpdates = cbDeviceUpdateCheck.Text;
            mDeviceUpdatesAllowed = Renmeza.Torridon.ModuleSelector.Properties.Settings.Default.ScanForDeviceUpdates;
            bSave.Visible = true;
            bCancel.Visible = true;
            mHasUnsavedChanges = true;
            }

        /// <summary>
        /// Builds mDeviceScans from stored "Product=DateTime" entries. It splits at the first '=',
        /// so only the product part must avoid that character. The first entry for a product wins,
        /// and an entry whose lock cannot be obtained within 2 seconds is skipped.
        /// </summary>
        private static void LoadDeviceScanInformation()
            {
            mDeviceScans = new Dictionary<string, DateTime>();

            foreach (string lPreference in Renmeza.Torridon.ModuleSelector.Properties.Settings.Default.DeviceUpdateSearches)
                {
                // A lone "NULL" entry marks an empty list and ends the load.
                if (lPreference == "NULL") return;
                int lPreferenceIndex = lPreference.IndexOf('=');
                string lHead = lPreference.Substring(0, lPreferenceIndex);
                string lTail = lPreference.Substring(lPreferenceIndex + 1);

                if (System.Threading.Monitor.TryEnter(mDeviceScansLock, 2000))
                {
                    try
                    {
                        // The date text is produced by SaveLastScanForProducts through DateTime's
                        // default string form and read back with Convert.ToDateTime; both use the
                        // current culture.
                        if (!mDeviceScans.ContainsKey(lHead)) mDeviceScans.Add(lHead, Convert.ToDateTime(lTail));
                    }
                    finally
                    {
                        System.Threading.Monitor.Exit(mDeviceScansLock);
                    }
                }
            }
            }

        /// <summary>
        /// Snapshots the scan times under the lock and writes them into Settings.Default without
        /// saving to disk. If nothing was collected, the single "NULL" entry is stored instead.
        /// </summary>
        private static void SaveLastScanForProducts()
            {
            StringCollection lDeviceScanTimes = new StringCollection();
            if (System.Threading.Monitor.TryEnter(mDeviceScansLock, 2000))
            {
                try   // always release lock
                {
                    lDeviceScanTimes.AddRange(mDeviceScans.Select(element => element.Key + "=" + element.Value).ToArray());
                }
                finally
                {
                    System.Threading.Monitor.Exit(mDeviceScansLock);
                }
            }
            if (lDeviceScanTimes.Count < 1) lDeviceScanTimes.Add("NULL"); //Save as null in Properties.Settings to avoid deserialing issues
            Renmeza.Torridon.ModuleSelector.Properties.Settings.Default.DeviceUpdateSearches = lDeviceScanTimes;
            }

        /// <summary>
        /// Loads the scan table on first use and returns the recorded time. An unknown product, or
        /// a lock not obtained within 2 seconds, returns 1 January of year 1, which is
        /// DateTime.MinValue and earlier than any real scan time.
        /// </summary>
        public static DateTime GetLastScanForProduct(string ProductNumber)
            {
            if (mDeviceScans == null) LoadDeviceScanInformation();

            if (System.Threading.Monitor.TryEnter(mDeviceScansLock, 2000))
            {
                try   // always release lock
                {
                    // Returning from inside the try still runs the finally, so the lock is
                    // released on this path too.
                    if (mDeviceScans.ContainsKey(ProductNumber)) return mDeviceScans[ProductNumber];
                }
                finally
                {
                    System.Threading.Monitor.Exit(mDeviceScansLock);
                }
            }
            return new DateTime(1, 1, 1);
            }

        /// <summary>
        /// Records the current local time for the product, adding or overwriting its entry, then
        /// writes the whole table into Settings.Default.
        /// </summary>
        public static void SetLastScanForProduct(string ProductNumber)
            {
            if (mDeviceScans == null) LoadDeviceScanInformation();

            if (System.Threading.Monitor.TryEnter(mDeviceScansLock, 2000))
            {
                try   // always release lock
                {
                    if (mDeviceScans.ContainsKey(ProductNumber))
                        mDeviceScans[ProductNumber] = DateTime.Now;
                    else
                    {
                        if (!mDeviceScans.ContainsKey(ProductNumber)) mDeviceScans.Add(ProductNumber, Convert.ToDateTime(DateTime.Now));
                    }
                }
                finally
                {
                    System.Threading.Monitor.Exit(mDeviceScansLock);
                }
            }
            SaveLastScanForProducts();
            }
        #endregion
        #region FavouriteDevices
        /// <summary>
        /// Parses "Serial,Name,Alias,PartNumber" entries into devices keyed by serial. Entries with
        /// other than four comma-separated fields are skipped, so a field containing a comma drops
        /// that entry.
        /// </summary>
        private static void LoadFavouriteDeviceList()
            {
            mFavouriteDevices = new Dictionary<string, AttachedDevice>();
            foreach (string lFavouriteModule in Renmeza.Torridon.ModuleSelector.Properties.Settings.Default.FavouriteModules)
                {
                // A lone "NULL" entry marks an empty list and ends the load.
                if (lFavouriteModule == "NULL") return;
                AttachedDevice lDevice = new AttachedDevice();
                string[] lDevicesData = lFavouriteModule.Split(',');
                if (lDevicesData.Length == 4)
                    {
                    DeviceIdentity lIdentity = new DeviceIdentity(lDevicesData[0]);
                    lIdentity.Name = lDevicesData[1];
                    lIdentity.Alias = lDevicesData[2];
                    lIdentity.PartNumber = lDevicesData[3];
                    lDevice.IdentityInfo = lIdentity;
                    mFavouriteDevices.Add(lDevicesData[0], lDevice);
                    }
                }
            }

        /// <summary>
        /// Writes each favourite back in the same four-field comma format; a count of zero stores
        /// "NULL". It needs mFavouriteDevices already loaded through FavouriteModules, and it does
        /// not save to disk.
        /// </summary>
        internal static void SaveFavouriteDeviceList()
            {
            StringCollection lFavourites = new StringCollection();
            foreach (KeyValuePair<string, AttachedDevice> pair in mFavouriteDevices)
                {
                DeviceIdentity lIdentity = pair.Value.IdentityInfo;
                string lTempString = lIdentity.PrimarySerialNumber + "," + lIdentity.Name + "," + lIdentity.Alias + "," + lIdentity.PartNumber;
                lFavourites.Add(lTempString);
                }
            if (lFavourites.Count < 1) lFavourites.Add("NULL"); //Save as null in Properties.Settings to avoid deserialing issues
            Renmeza.Torridon.ModuleSelector.Properties.Settings.Default.FavouriteModules = lFavourites;
            }

        /// <summary>
        /// Inserts or replaces the entry under the device's primary serial number. It needs the
        /// favourites loaded first, and the change is kept only in memory until
        /// SaveFavouriteDeviceList and a settings save run.
        /// </summary>
        internal static void AddFavouriteModule(AttachedDevice Device)
            {
            if (!mFavouriteDevices.ContainsKey(Device.IdentityInfo.PrimarySerialNumber))
                {
                mFavouriteDevices.Add(Device.IdentityInfo.PrimarySerialNumber, Device);
                }
            else
                {
                mFavouriteDevices[Device.IdentityInfo.PrimarySerialNumber] = Device;
                }
            }

        /// <summary>
        /// Removes the device by its primary serial number; an absent serial is ignored.
        /// </summary>
        internal static void RemoveFavouriteModule(AttachedDevice Device)
            {
            if (mFavouriteDevices.ContainsKey(Device.IdentityInfo.PrimarySerialNumber))
                {
                mFavouriteDevices.Remove(Device.IdentityInfo.PrimarySerialNumber);
                }
            }
        #endregion

        #region DeviceList

        /// <summary>
        /// Rebuilds both column dictionaries from "Name=Width=Visible" entries, for example
        /// "Serial=120=True". An entry with the wrong field count, or a width or flag that fails to
        /// parse, is skipped.
        /// </summary>
        private static void LoadPhysicalColumnList()
            {
            if (mPhysicalColumnWidths == null) mPhysicalColumnWidths = new Dictionary<string, int>();
            if (mPhysicalColumnVisibility == null) mPhysicalColumnVisibility = new Dictionary<string, bool>();
            mPhysicalColumnWidths.Clear();
            mPhysicalColumnVisibility.Clear();
            List<string> lPhysicalColumns = Renmeza.Torridon.ModuleSelector.Properties.Settings.Default.ListPhysicalDevicesColumnStates.Cast<string>().ToList();
            foreach (string lColumn in lPhysicalColumns)
                {
                string[] lInfo = lColumn.Split('=');
                int lWidth;
                bool lVisible;
                if (lInfo != null && lInfo.Length == 3 && lInfo[1] != null && Int32.TryParse(lInfo[1], out lWidth) && Boolean.TryParse(lInfo[2], out lVisible))
                    {
                    mPhysicalColumnWidths.Add(lInfo[0], lWidth);
                    mPhysicalColumnVisibility.Add(lInfo[0], lVisible);
                    }
                }
            }

        /// <summary>
        /// Clears the stored collection in place and refills it with one "Name=Width=Visible" entry
        /// per width key; the visibility dictionary must hold every width key for the lookup to
        /// succeed.
        /// </summary>
        internal static void SavePhysicalColumnList()
            {
            if (mPhysicalColumnWidths == null || mPhysicalColumnVisibility == null) LoadPhysicalColumnList();
            Renmeza.Torridon.ModuleSelector.Properties.Settings.Default.ListPhysicalDevicesColumnStates.Clear();
            List<string> temp = new List<string>();
            foreach (KeyValuePair<string, int> pair in mPhysicalColumnWidths)
                {
                temp.Add(pair.Key + "=" + pair.Value + "=" + mPhysicalColumnVisibility[pair.Key]);
                }
            Renmeza.Torridon.ModuleSelector.Properties.Settings.Default.ListPhysicalDevicesColumnStates.AddRange(temp.ToArray());
            }

        /// <summary>
        /// Adds a column only when the name is new; an existing column keeps its stored width and
        /// visibility.
        /// </summary>
        internal static void AddPhysicalColumn(String ColumnName, int Width, bool Visibility)
            {
            if (mPhysicalColumnWidths == null || mPhysicalColumnVisibility == null) LoadPhysicalColumnList();
            if (mPhysicalColumnWidths.ContainsKey(ColumnName)) return;

            mPhysicalColumnWidths.Add(ColumnName, Width);
            mPhysicalColumnVisibility.Add(ColumnName, Visibility);

            }

        /// <summary>
        /// Removes the name from both dictionaries together, keeping their keys in step.
        /// </summary>
        internal static void RemovePhysicalColumn(String ColumnName)
            {
            if (mPhysicalColumnWidths == null || mPhysicalColumnVisibility == null) LoadPhysicalColumnList();
            if (!mPhysicalColumnWidths.ContainsKey(ColumnName)) return;

            mPhysicalColumnWidths.Remove(ColumnName);
            mPhysicalColumnVisibility.Remove(ColumnName);

            }
        #endregion
        #region DemoDeviceList

        /// <summary>
        /// Rebuilds the demo widths from "Name=Width" entries, skipping any that do not split into
        /// two parts with a parsable width.
        /// </summary>
        private static void LoadDemoColumnList()
            {
            if (mDemoDeviceColumnWidths == null) mDemoDeviceColumnWidths = new Dictionary<string, int>();
            mDemoDeviceColumnWidths.Clear();
            foreach (string lColumn in Renmeza.Torridon.ModuleSelector.Properties.Settings.Default.ListDemoDevicesColumnStates)
                {
                string[] lInfo = lColumn.Split('=');
                int lWidth;
                if (lInfo != null && lInfo.Length == 2 && lInfo[1] != null && Int32.TryParse(lInfo[1], out lWidth))
                    {
                    mDemoDeviceColumnWidths.Add(lInfo[0], lWidth);
                    }
                }
            }

        /// <summary>
        /// Clears the stored collection in place and writes one "Name=Width" entry per column,
        /// without saving to disk.
        /// </summary>
        internal static void SaveDemoColumnList()
            {
            if (mDemoDeviceColumnWidths == null) LoadDemoColumnList();
            Renmeza.Torridon.ModuleSelector.Properties.Settings.Default.ListDemoDevicesColumnStates.Clear();
            List<string> temp = new List<string>();
            foreach (KeyValuePair<string, int> pair in mDemoDeviceColumnWidths)
                {
                temp.Add(pair.Key + "=" + pair.Value);
                }
            Renmeza.Torridon.ModuleSelector.Properties.Settings.Default.ListDemoDevicesColumnStates.AddRange(temp.ToArray());
            }

        /// <summary>
        /// Adds a column only when the name is new; an existing width is left as it is.
        /// </summary>
        internal static void AddDemoColumn(String ColumnName, int Width)
            {
            if (mDemoDeviceColumnWidths == null) LoadDemoColumnList();
            if (mDemoDeviceColumnWidths.ContainsKey(ColumnName)) return;

            mDemoDeviceColumnWidths.Add(ColumnName, Width);
            }

        /// <summary>
        /// Removes the named column; an unknown name is ignored.
        /// </summary>
        internal static void RemoveDemoColumn(String ColumnName)
            {
            if (mDemoDeviceColumnWidths == null) LoadDemoColumnList();
            if (!mDemoDeviceColumnWidths.ContainsKey(ColumnName)) return;

            mDemoDeviceColumnWidths.Remove(ColumnName);
            }
        #endregion
        #region Publicly accessable properties
        /// <summary>
        /// Write-only; it sets the stored flag without saving it to disk.
        /// </summary>
        public static bool AdvancedMode
            {
            set { Renmeza.Torridon.ModuleSelector.Properties.Settings.Default.AdvancedMode = value; }
            }

        /// <summary>
        /// The timeout properties read Settings.Default directly, so they also return values edited
        /// on the screen but not yet saved.
        /// </summary>
        public static UInt32 UsbTimeout
            {
            get { return Renmeza.Torridon.ModuleSelector.Properties.Settings.Default.UsbTimeout; }
            }

        public static UInt32 SerialTimeout
            {
            get { return Renmeza.Torridon.ModuleSelector.Properties.Settings.Default.SerialTimeout; }
            }

        public static UInt32 LanTimeout
            {
            get { return Renmeza.Torridon.ModuleSelector.Properties.Settings.Default.LanTimeout; }
            }

        public static bool UdpEnabled
            {
            get { return Renmeza.Torridon.ModuleSelector.Properties.Settings.Default.UdpEnabled; }
            }

        public static bool UdpBroadcastEnabled
            {
            get { return Renmeza.Torridon.ModuleSelector.Properties.Settings.Default.UdpBroadcastEnabled; }
            }

        /// <summary>
        /// Requires LoadConnectionPreferences to have run first, otherwise it throws. A missing
        /// "USB" key makes the indexer throw KeyNotFoundException, whereas the ReST and Telnet
        /// checks return false for an absent key.
        /// </summary>
        public static bool UsbEnabled
            {
            get
                {
                if (mConnectionPrefereneces == null)
                    { throw new Exception("ConnectionPreferenceOrder Property Setting not initialised"); }
                // Any rank above -1 counts as enabled.
                return mConnectionPrefereneces["USB"] > -1;
                }
            }

        public static bool SerialEnabled
            {
            get
                {
                if (mConnectionPrefereneces == null)
                    { throw new Exception("ConnectionPreferenceOrder Property Setting not initialised"); }
                return mConnectionPrefereneces["Serial"] > -1;
                }
            }

        public static bool RestEnabled
            {
            get
                {
                if (mConnectionPrefereneces == null)
                    { throw new Exception("ConnectionPreferenceOrder Property Setting not initialised"); }
                if (mConnectionPrefereneces.ContainsKey("ReST")) return mConnectionPrefereneces["ReST"] > -1;
                else return false;
                }
            }

        public static bool TcpEnabled
            {
            get
                {
                if (mConnectionPrefereneces == null)
                    { throw new Exception("ConnectionPreferenceOrder Property Setting not initialised"); }
                return mConnectionPrefereneces["TCP"] > -1;
                }
            }

        public static bool TelnetEnabled
            {
            get
                {
                if (mConnectionPrefereneces == null)
                    { throw new Exception("ConnectionPreferenceOrder Property Setting not initialised"); }
                if (mConnectionPrefereneces.ContainsKey("Telnet")) return mConnectionPrefereneces["Telnet"] > -1;
                else return false;
                }
            }

        /// <summary>
        /// Returns the rank, or Int32.MaxValue when disabled, so an ascending sort puts disabled
        /// types last. Example: USB=0, TCP=1 and Serial disabled give 0, 1 and Int32.MaxValue.
        /// </summary>
        public static int UsbPreferenceNumber
            {
            get
                {
                if (UsbEnabled)
                        return mConnectionPrefereneces["USB"];
                else
                        return Int32.MaxValue;
                }

            }

        public static int SerialPreferenceNumber
            {
            get
                {
                if (SerialEnabled)
                        return mConnectionPrefereneces["Serial"];
                else
                        return Int32.MaxValue;
                }
            }

        public static int RestPreferenceNumber
            {
            get
                {
                if (RestEnabled)
                        return mConnectionPrefereneces["ReST"];
                else
                        return Int32.MaxValue;
                }
            }

        public static int TcpPreferenceNumber
            {
            get
                {
                if (TcpEnabled)
                        return mConnectionPrefereneces["TCP"];
                else
                        return Int32.MaxValue;
                }
            }

        public static int TelnetPreferenceNumber
            {
            get
                {
                if (TelnetEnabled)
                        return mConnectionPrefereneces["Telnet"];
                else
                        return Int32.MaxValue;
                }
            }

        /// <summary>
        /// OnDetection is not among the software options, so reading it resets all settings, not
        /// only this one, and the value is read again. A conversion failure shows a warning and
        /// returns Daily without resetting. An exception from ResetSettings lands in the same
        /// catch.
        /// </summary>
        public static UpdateCheckerFrequency ScanForSoftwareUpdates
            {
            get
                {
                try
                    {
                    if (EnumHandler.GetEnumFormDescription<UpdateCheckerFrequency>(Renmeza.Torridon.ModuleSelector.Properties.Settings.Default.ScanForSoftwareUpdates) == UpdateCheckerFrequency.OnDetection)
                        {
                        MessageBox.Show("Failed to load user scan preferences, restoring default scan option", "Initialisation Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        ResetSettings();
                        }
                    return EnumHandler.GetEnumFormDescription<UpdateCheckerFrequency>(Renmeza.Torridon.ModuleSelector.Properties.Settings.Default.ScanForSoftwareUpdates);
                    }
                catch
                    {
                    MessageBox.Show("Failed to load user scan preferences, restoring default scan option", "Initialisation Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }

                return UpdateCheckerFrequency.Daily;
                }
            }

        /// <summary>
        /// Mirror of the software getter, where OnStartup is not among the module options.
        /// </summary>
        public static UpdateCheckerFrequency ScanForDeviceUpdates
            {
            get
                {
                try
                    {
                    if (EnumHandler.GetEnumFormDescription<UpdateCheckerFrequency>(Renmeza.Torridon.ModuleSelector.Properties.Settings.Default.ScanForDeviceUpdates) == UpdateCheckerFrequency.OnStartup)
                        {
                        MessageBox.Show("Failed to load user scan preferences, restoring default scan option", "Initialisation Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        ResetSettings();
                        }
                    return EnumHandler.GetEnumFormDescription<UpdateCheckerFrequency>(Renmeza.Torridon.ModuleSelector.Properties.Settings.Default.ScanForDeviceUpdates);
                    }
                catch
                    {
                    MessageBox.Show("Failed to load user scan preferences, restoring default scan option", "Initialisation Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }

                return UpdateCheckerFrequency.Daily;
                }
            }

        /// <summary>
        /// Replaces the stored collection directly; entries must use the "Name=Rank" form that
        /// LoadConnectionPreferences parses.
        /// </summary>
        public static StringCollection ConnectionPreferences
            {
            set { Renmeza.Torridon.ModuleSelector.Properties.Settings.Default.ConnectionPreferences = value; }
            }

        /// <summary>
        /// Despite its name, this only stores the delegate. ResetSettings calls it, as does
        /// LoadConnectionPreferences when fewer than two entries are stored, so it must be set
        /// before either runs.
        /// </summary>
        public static Action GetDefaultConnectionPreferences
            {
            set { mSetDefaultConnectionPreferences = value; }
            }

        /// <summary>
        /// Returns the live dictionary, so changes made by callers are what SaveFavouriteDeviceList
        /// later writes.
        /// </summary>
        public static Dictionary<String, AttachedDevice> FavouriteModules
            {
            get {
                if (mFavouriteDevices == null) LoadFavouriteDeviceList();
                return mFavouriteDevices;
                }
            }

        /// <summary>
        /// The setter replaces only the widths, so the new dictionary must carry the same keys as
        /// the visibility dictionary before SavePhysicalColumnList runs.
        /// </summary>
        public static Dictionary<String, int> PhysicalColumnWidths
            {
            get
                {
                if (mPhysicalColumnWidths == null) LoadPhysicalColumnList();
                return mPhysicalColumnWidths;
                }

            set
                {
                mPhysicalColumnWidths = value;
                }
            }

        public static Dictionary<string, bool> PhysicalColumnVisibility
            {
            get
                {
                if (mPhysicalColumnVisibility == null) LoadPhysicalColumnList();
                return mPhysicalColumnVisibility;
                }
            }

        public static Dictionary<String, int> DemoColumnWidths
            {
            get
                {
                if (mDemoDeviceColumnWidths == null) LoadDemoColumnList();
                return mDemoDeviceColumnWidths;
                }

            set
                {
                mDemoDeviceColumnWidths = value;
                }
            }

        /// <summary>
        /// Returns the live alias dictionary; LoadAliasSettings refills this same instance, so
        /// callers holding it see later reloads.
        /// </summary>
        public static Dictionary<String, String> ModuleAlias
            {
            get
                {
                if (mAliasList == null) LoadAliasSettings();
                return mAliasList;
                }
            }
        #endregion
        }
    }
