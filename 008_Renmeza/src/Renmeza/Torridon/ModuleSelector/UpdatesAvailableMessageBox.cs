using Renmeza.Torridon.Devices;
using Renmeza.Torridon.LookAndFeel;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Renmeza.Torridon.ModuleSelector
{
    /// <summary>
    /// Exit is the default; only the Open Updater button yields OpenUpdater.
    /// </summary>
    public enum UpdatesAvailableResult { Exit, OpenUpdater }

    /// <summary>
    /// Modal summary of update checks: modules with updates (tickable for download), modules with
    /// no update specified, and a note about up-to-date modules.
    /// </summary>
    public class UpdatesAvailableMessageBox : Form
    {
        private UpdatesAvailableResult mResult;

        //Max no of visible rows before the datagrids scroll
        const int mMaxUpdatesAvailableRows = 10;
        /// <summary>
        /// Grids with more rows than these limits get a fixed height and scroll.
        /// </summary>
        const int mMaxNoUpdatesSpecifiedRows = 10;

        private IContainer components = null;
        private DataGridView listUpdatesAvailable;
        private Button bDownload;
        private Button bExit;
        private Label labUpdatesAvailable;
        private Panel pUpdatesAvailable;
        private Panel pNoUpdates;
        private Label label3;
        private DataGridView listNoUpdatesSpecified;
        private Label labNoUpdates;
        private Label labUpToDateMessage;
        private Button bOpenUpdater;
        private DataGridViewTextBoxColumn colSerialNumber;
        private DataGridViewTextBoxColumn colInfo;
        private DataGridViewCheckBoxColumn colDownloadCheck;
        private DataGridViewTextBoxColumn colNoUpdateSerial;

        #region Construction and Display

        // external public call to show the message box and to Launch updater
        public static UpdatesAvailableResult Show(IWin32Window Owner, Dictionary<AttachedDevice, string> Updates, List<string> NotFound, int UpToDate, bool IsUpdater)
        {
            // The dialog is only reachable through Show, which blocks until it closes and then
            // returns the stored result.
            UpdatesAvailableMessageBox displayBox = new UpdatesAvailableMessageBox(Updates, NotFound, UpToDate, IsUpdater);
            displayBox.ShowDialog(Owner);
            return displayBox.mResult;

        }

        //Private constructor for the messageBox - only called by Show  (no direct external construction is allowrd)
        private UpdatesAvailableMessageBox(Dictionary<AttachedDevice, string> Updates, List<string> NotFound, int UpToDate, bool IsUpdater)
        {
            InitializeComponent();

            Icon = SystemIcons.Information;
            // Set before showing so closing from the title bar also reports Exit.
            mResult = UpdatesAvailableResult.Exit;

            //Disable MIN/MAX buttons
            MaximizeBox = false;
            MinimizeBox = false;

            //Ensure the panels, labels and datagrid controls are set to visible = false
            pUpdatesAvailable.Visible = false;
            // Everything optional starts hidden; the constructor shows only what has content, and
            // Load lays out only visible parts.
            pNoUpdates.Visible = false;
            labUpToDateMessage.Visible = false;

            //Ensure the buttons are set to visible = false
            bDownload.Visible = false;
            bOpenUpdater.Visible = false;

            //Populate the datagrid what contains the updates available
            if (Updates.Count > 0)
            {
                // Without updates the designer title "No Updates Available" stays.
                this.Text = "Updates Available";
                foreach (KeyValuePair<AttachedDevice, string> Update in Updates)
                {
                    // The third value "T" matches the checkbox column's TrueValue, so every update
                    // starts ticked.
                    int RowIndex = listUpdatesAvailable.Rows.Add(Update.Key.IdentityInfo.PrimarySerialNumber, Update.Value, "T");
                    // The device is kept on the row so the download handler can collect the ticked
                    // devices directly.
                    listUpdatesAvailable.Rows[RowIndex].Tag = Update.Key;
                }

                pUpdatesAvailable.Visible = true;
                bDownload.Visible = true;
            }

            //Populate the datagrid that contains the modules with no update specified
            if (NotFound.Count > 0)
            {
                foreach (string SerNum in NotFound)
                {
                    listNoUpdatesSpecified.Rows.Add(SerNum);
                }

                pNoUpdates.Visible = true;
            }

            //Was there any modules which were checked for updates and none were found
            if (UpToDate > 0)
            {
                // With no other lists shown, the text changes from "All other Modules..." to "All
                // Modules...". With all counts zero, only the Exit button is visible.
                labUpToDateMessage.Visible = true;

                //Was there actually any updates found and none to show for either current or not-up-to-date updates?
                if (Updates.Count < 1 && NotFound.Count < 1)
                {
                    labUpToDateMessage.Text = "All Modules are up-to-date.";
                }
            }
        }

        #endregion

        #region Event Handlers

        //Dynamically size controls to resize the form windown for the messages to be displayed
        private void UpdatesAvailableMessageBox_Load(object sender, EventArgs e)
        {
            // Stacks the visible panels top-down from y = 5, each advancing nextYpos by its
            // height, then places the buttons and sizes the form to the widest visible part.
            int HeaderHeight    = 0;
            int ControlPosition = 0;
            int ControlWidth    = 0;
            int ControlHeight   = 0;
            int DisplayWidth    = 0;
            int nextYpos        = 5;
            bool hasScrollBar   = false;


            //Adjust the 'updates availabe' panel
            if (pUpdatesAvailable.Visible == true)
            {
                //Get the the header and row height of the datagrid
                HeaderHeight = listUpdatesAvailable.Columns[0].HeaderCell.Size.Height;
                // Height is capped at header plus ten rows. Example: header 20, row 22 gives 20 +
                // 10 * 22 = 240. Every row is taken as the height of the first.
                if (listUpdatesAvailable.Rows.Count > mMaxUpdatesAvailableRows)
                {
                    int RowHeight = listUpdatesAvailable.Rows[0].Height;
                    listUpdatesAvailable.Height = HeaderHeight + (mMaxUpdatesAvailableRows * RowHeight);
                    hasScrollBar = true;
                }
                else
                {
                    listUpdatesAvailable.Height = HeaderHeight + listUpdatesAvailable.Rows.GetRowsHeight(DataGridViewElementStates.Visible);
                }

                //Resize the datagrid columns for the content and calculate the width of the control and panel
                foreach (DataGridViewColumn column in listUpdatesAvailable.Columns)
                {
                    // Columns are sized to content first, because the grid width below is read
                    // from their sum.
                    listUpdatesAvailable.AutoResizeColumn(column.Index, DataGridViewAutoSizeColumnMode.AllCells);
                }

                //Add a bit of extra padding for the control
                listUpdatesAvailable.Width = listUpdatesAvailable.Columns.Cast<DataGridViewColumn>().Sum(Column => Column.Width) + 3;
                // A vertical scrollbar would otherwise cover the last column.
                if (hasScrollBar)
                {
                    //Enough rows to cause a scrollbar, but now there is not enough room for the scrollbar due to a small column header
                    listUpdatesAvailable.Width += SystemInformation.VerticalScrollBarWidth;
                }


                //Calculate the position to place the datagrid, work out the control location - to the right of the label with space, and below the label and give it space
                ControlPosition = listUpdatesAvailable.Location.Y + listUpdatesAvailable.Height;

                //Get the width of the control and its location (horizontal position to left of page) and double it to give the location with spacing
                ControlWidth = (listUpdatesAvailable.Location.X * 2) + listUpdatesAvailable.Width;

                //Calculate the panel height, which is the start of the datagrid control (top of the datagrid) plus height of the datagrid, plus padding (1x2)
                ControlHeight = ControlPosition + 2;

                //Calculate the panle width
                if (labUpdatesAvailable.Location.X * 2 + labUpdatesAvailable.Width < ControlWidth)
                {
                    // The panel takes the wider of grid and heading, each with its left offset
                    // mirrored on the right. Example: heading at x 10, width 181, gives 201; grid
                    // at x 13, width 300, gives 326; so 326.
                    DisplayWidth = ControlWidth;
                }
                else
                {
                    DisplayWidth = (labUpdatesAvailable.Location.X * 2) + labUpdatesAvailable.Width;
                }


                //Work out the size and the position on the form (calculate the location on the form)
                pUpdatesAvailable.Size = new Size(DisplayWidth, ControlHeight);
                pUpdatesAvailable.Location = new Point(0, nextYpos);

                nextYpos += pUpdatesAvailable.Size.Height;
            }

            //Adjust the 'no updates/modules not found' panel
            if (pNoUpdates.Visible == true)
            {
                // Reset so the first grid's scroll state doesn't carry into this one.
                hasScrollBar = false;

                //Get the the header and row height of the datagrid
                HeaderHeight = listNoUpdatesSpecified.Columns[0].HeaderCell.Size.Height;
                if (listNoUpdatesSpecified.Rows.Count > mMaxNoUpdatesSpecifiedRows)
                {
                    int RowHeight = listNoUpdatesSpecified.Rows[0].Height;
                    listNoUpdatesSpecified.Height = HeaderHeight + (mMaxNoUpdatesSpecifiedRows * RowHeight);
                    hasScrollBar = true;
                }
                else
                {
                    listNoUpdatesSpecified.Height = HeaderHeight + listNoUpdatesSpecified.Rows.GetRowsHeight(DataGridViewElementStates.Visible);
                }

                //Resize the datagrid columns for the content and calculate the width of the control and panel
                foreach (DataGridViewColumn column in listNoUpdatesSpecified.Columns)
                {
                    listNoUpdatesSpecified.AutoResizeColumn(column.Index, DataGridViewAutoSizeColumnMode.AllCells);
                }

                //Add a bit of extra padding for the control
                listNoUpdatesSpecified.Width = listNoUpdatesSpecified.Columns.Cast<DataGridViewColumn>().Sum(Column => Column.Width) + 1;
                if (hasScrollBar)
                {
                    //Enough rows to cause a scrollbar, but now there is not enough room for the scrollbar due to a small column header
                    listNoUpdatesSpecified.Width += SystemInformation.VerticalScrollBarWidth;
                }


                //Calculate the position to place the datagrid, work out the control location - to the right of the label with space, and below the label and give it space
                ControlPosition = listNoUpdatesSpecified.Location.Y + listNoUpdatesSpecified.Height;

                //Get the width of the control and its location (horizontal position to left of page) and double it to give the location with spacing
                ControlWidth = (listNoUpdatesSpecified.Location.X * 2) + listNoUpdatesSpecified.Width;

                //We need to allow for the previous datagrid scrollbar for this label, and the spacing before the label
                if (listUpdatesAvailable.HorizontalScrollingOffset > 0)
                {
                    ControlPosition += SystemInformation.HorizontalScrollBarHeight;
                }

                if (listUpdatesAvailable.VerticalScrollingOffset > 0)
                {
                    ControlWidth += SystemInformation.VerticalScrollBarWidth;
                }

                //Spacing for the paragraph above
                labNoUpdates.Location = new Point(labNoUpdates.Location.X, ControlPosition + 5);

                //Calculate the panel height, which is the start of the datagrid control (top of the datagrid) plus height of the datagrid, plus padding (1x2)
                ControlHeight = labNoUpdates.Location.Y + labNoUpdates.Height + 2;


                //Calculate the panle width
                if (labNoUpdates.Location.X + labNoUpdates.Width < ControlWidth)
                {
                    DisplayWidth = ControlWidth;
                }
                else
                {
                    DisplayWidth = (labNoUpdates.Location.X * 2) + labNoUpdates.Width;
                }


                //Work out the size and the position on the form (calculate the location on the form)
                pNoUpdates.Size = new Size(DisplayWidth, ControlHeight);
                pNoUpdates.Location = new Point(0, nextYpos);

                nextYpos += pNoUpdates.Size.Height;
            }

            //Move the "All other modules are up to date" label, no resizing needed, just the position advancement for the buttons below
            if (labUpToDateMessage.Visible == true)
            {
                // The 20 gap above this label isn't added to nextYpos; the 40 below covers it.
                // Example: nextYpos 300 puts the label at 320; after its 14 height nextYpos is
                // 314, so buttons land at 354, 20 below the label.
                labUpToDateMessage.Location = new Point(labUpToDateMessage.Location.X, nextYpos + 20);
                nextYpos += labUpToDateMessage.Height;
            }

            //Allow spacing for the buttons
            nextYpos += 40;

            //Set the buttons locations on the form exit/download/open updater buttons
            bDownload.Location = new Point(bDownload.Location.X, nextYpos);
            // Download and Open Updater share one slot; only one of them is ever visible.
            bOpenUpdater.Location = new Point(bOpenUpdater.Location.X, nextYpos);
            bExit.Location = new Point(bExit.Location.X, nextYpos);

            //Find the panel with the maximum width - set as the width of the form
            DisplayWidth = 0;
            // Form width comes from the widest visible element.
            if (pUpdatesAvailable.Visible == true)
            {
                DisplayWidth = pUpdatesAvailable.Size.Width;
            }

            if (pNoUpdates.Visible == true)
            {
                if (pNoUpdates.Size.Width > DisplayWidth)
                {
                    DisplayWidth = pNoUpdates.Size.Width;
                }
            }

            if (labUpToDateMessage.Visible == true)
            {
                if (labUpToDateMessage.Size.Width > DisplayWidth)
                {
                    DisplayWidth = labUpToDateMessage.Size.Width;
                }
            }

            this.AutoSize = true;

            //Calculate the form width (+left and right), using the calculated padding for the form (instead of hardcoding padding to left and right)
            int DispWidth = DisplayWidth + 10 + this.Padding.Right;

            //Position of the buttons, so we can calculate the form height
            int ButPosition = bExit.Location.Y;

            //Calculate the form height (buttons, we can take into account the size of the button, bottom padding of the form, and 20px spacing
            this.Size = new Size(DispWidth, ButPosition + bExit.Size.Height + 20 + this.Padding.Bottom );
        }

        //User wants to download selected updates
        private void bDownload_Click(object sender, EventArgs e)
        {
            // An empty grid has nothing to download.
            if (listUpdatesAvailable.Rows.Count < 1)
            {
                return;
            }

            List<AttachedDevice> ModulesToUpdate = new List<AttachedDevice>();
            bDownload.Text = "Downloading...";
            // Disabled so a click during the DoEvents calls below can't start a second download.
            bDownload.Enabled = false;

            using (new DisplayAppStartingCursor(this))
            {
                // Paints the changed button text before the download call runs.
                Application.DoEvents();
                //Create the list of modules in the download list
                foreach (DataGridViewRow row in listUpdatesAvailable.Rows)
                {
                    // Values are always "T" or "F" here, set when rows are added and in the cell
                    // click handler.
                    if (row.Cells["colDownloadCheck"].Value.ToString().Equals("T"))
                    {
                        ModulesToUpdate.Add((AttachedDevice) row.Tag);
                    }
                }

                //Excute the download harvester
                if (ControllerAbstract.DownloadUpdateFiles(ModulesToUpdate) == true)
                {
                    //Update the buttons and keep the form available on the screen for the user left to the installer
                    bDownload.Visible = false;
                    // On success the dialog stays open and offers the updater; on failure the
                    // button is restored so the user can retry.
                    bOpenUpdater.Visible = true;
                }
                else
                {
                    bDownload.Text = "Download Selected Updates";
                    bDownload.Enabled = true;
                }

                Application.DoEvents();
            }
        }

        //User wants to open the updater application
        private void bOpenUpdater_Click(object sender, EventArgs e)
        {
            // The only path that returns OpenUpdater.
            mResult = UpdatesAvailableResult.OpenUpdater;
            Close();
        }

        //User wants to exit
        private void bExit_Click(object sender, EventArgs e)
        {
            mResult = UpdatesAvailableResult.Exit;
            Close();
        }

        //Prevents any row from being shown as selected
        private void listUpdatesAvailable_SelectionChanged(object sender, EventArgs e)
        {
            // Clearing inside SelectionChanged keeps rows from ever looking selected.
            listUpdatesAvailable.ClearSelection();
        }

        //Prevents any row from being shown as selected
        private void listNoUpdatesSpecified_SelectionChanged(object sender, EventArgs e)
        {
            listNoUpdatesSpecified.ClearSelection();
        }

        //User has clicked a cell in the datagrid, work out if its a checkbox and do the work of changing the checkbox value
        private void listUpdatesAvailable_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            //Ignore headers
            if (e.RowIndex < 0)
            {
                return;
            }

            // Negative row indexes are header clicks and are ignored above.
            DataGridViewCell Cell = listUpdatesAvailable.Rows[e.RowIndex].Cells[e.ColumnIndex];
            // EditMode is EditProgrammatically, so the grid never toggles the checkbox itself;
            // this flips between "T" and "F", matching the column's TrueValue and FalseValue.
            if (Cell is DataGridViewCheckBoxCell)
            {
                if (((DataGridViewCheckBoxCell)Cell).Value.ToString().Equals("T"))
                {
                    ((DataGridViewCheckBoxCell)Cell).Value = "F";
                }
                else
                {
                    ((DataGridViewCheckBoxCell)Cell).Value = "T";
                }
            }
        }
        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.listUpdatesAvailable = new DataGridView();
            this.bDownload = new Button();
            this.bExit = new Button();
            this.labUpdatesAvailable = new Label();
            this.pUpdatesAvailable = new Panel();
            this.pNoUpdates = new Panel();
            this.labNoUpdates = new Label();
            this.label3 = new Label();
            this.listNoUpdatesSpecified = new DataGridView();
            this.labUpToDateMessage = new Label();
            this.bOpenUpdater = new Button();
            this.colSerialNumber = new DataGridViewTextBoxColumn();
            this.colInfo = new DataGridViewTextBoxColumn();
            this.colDownloadCheck = new DataGridViewCheckBoxColumn();
            this.colNoUpdateSerial = new DataGridViewTextBoxColumn();
            ((ISupportInitialize)(this.listUpdatesAvailable)).BeginInit();
            this.pUpdatesAvailable.SuspendLayout();
            this.pNoUpdates.SuspendLayout();
            ((ISupportInitialize)(this.listNoUpdatesSpecified)).BeginInit();
            this.SuspendLayout();
            // 
            // listUpdatesAvailable
            // 
            this.listUpdatesAvailable.AllowUserToAddRows = false;
            this.listUpdatesAvailable.AllowUserToDeleteRows = false;
            this.listUpdatesAvailable.AllowUserToResizeColumns = false;
            this.listUpdatesAvailable.AllowUserToResizeRows = false;
            this.listUpdatesAvailable.BackgroundColor = Color.White;
            this.listUpdatesAvailable.BorderStyle = BorderStyle.None;
            this.listUpdatesAvailable.CellBorderStyle = DataGridViewCellBorderStyle.None;
            this.listUpdatesAvailable.ColumnHeadersBorderStyle = DataGridViewHeaderBorderStyle.None;
            this.listUpdatesAvailable.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.listUpdatesAvailable.Columns.AddRange(new DataGridViewColumn[] {
            this.colSerialNumber,
            this.colInfo,
            this.colDownloadCheck});
            this.listUpdatesAvailable.EditMode = DataGridViewEditMode.EditProgrammatically;
            this.listUpdatesAvailable.Location = new Point(13, 27);
            this.listUpdatesAvailable.MultiSelect = false;
            this.listUpdatesAvailable.Name = "listUpdatesAvailable";
            this.listUpdatesAvailable.RowHeadersVisible = false;
            this.listUpdatesAvailable.SelectionMode = DataGridViewSelectionMode.CellSelect;
            this.listUpdatesAvailable.Size = new Size(322, 81);
            this.listUpdatesAvailable.TabIndex = 0;
            this.listUpdatesAvailable.CellClick += new DataGridViewCellEventHandler(this.listUpdatesAvailable_CellClick);
            this.listUpdatesAvailable.SelectionChanged += new EventHandler(this.listUpdatesAvailable_SelectionChanged);
            // 
            // bDownload
            // 
            this.bDownload.Location = new Point(12, 294);
            this.bDownload.Name = "bDownload";
            this.bDownload.Size = new Size(162, 25);
            this.bDownload.TabIndex = 1;
            this.bDownload.Text = "Download Selected Updates";
            this.bDownload.UseVisualStyleBackColor = true;
            this.bDownload.Click += new EventHandler(this.bDownload_Click);
            // 
            // bExit
            // 
            this.bExit.Anchor = ((AnchorStyles)(AnchorStyles.Top | AnchorStyles.Right));
            this.bExit.Location = new Point(291, 294);
            this.bExit.Name = "bExit";
            this.bExit.Size = new Size(43, 25);
            this.bExit.TabIndex = 2;
            this.bExit.Text = "Exit";
            this.bExit.UseVisualStyleBackColor = true;
            this.bExit.Click += new EventHandler(this.bExit_Click);
            // 
            // labUpdatesAvailable
            // 
            this.labUpdatesAvailable.AutoSize = true;
            this.labUpdatesAvailable.Location = new Point(10, 10);
            this.labUpdatesAvailable.Name = "labUpdatesAvailable";
            this.labUpdatesAvailable.Size = new Size(181, 14);
            this.labUpdatesAvailable.TabIndex = 3;
            this.labUpdatesAvailable.Text = "The following updates are available:";
            // 
            // pUpdatesAvailable
            // 
            this.pUpdatesAvailable.Controls.Add(this.listUpdatesAvailable);
            this.pUpdatesAvailable.Controls.Add(this.labUpdatesAvailable);
            this.pUpdatesAvailable.Location = new Point(0, 0);
            this.pUpdatesAvailable.Name = "pUpdatesAvailable";
            this.pUpdatesAvailable.Size = new Size(347, 119);
            this.pUpdatesAvailable.TabIndex = 4;
            // 
            // pNoUpdates
            // 
            this.pNoUpdates.Controls.Add(this.labNoUpdates);
            this.pNoUpdates.Controls.Add(this.label3);
            this.pNoUpdates.Controls.Add(this.listNoUpdatesSpecified);
            this.pNoUpdates.Location = new Point(0, 118);
            this.pNoUpdates.Name = "pNoUpdates";
            this.pNoUpdates.Size = new Size(347, 135);
            this.pNoUpdates.TabIndex = 6;
            // 
            // labNoUpdates
            // 
            this.labNoUpdates.AutoSize = true;
            this.labNoUpdates.Location = new Point(10, 118);
            this.labNoUpdates.Name = "labNoUpdates";
            this.labNoUpdates.Size = new Size(327, 14);
            this.labNoUpdates.TabIndex = 5;
            this.labNoUpdates.Text = "Contact Renmeza if you have a feature request or need a bug fixed.";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new Point(10, 13);
            this.label3.Name = "label3";
            this.label3.Size = new Size(312, 14);
            this.label3.TabIndex = 4;
            this.label3.Text = "There are no update packs specified for the following modules:";
            // 
            // listNoUpdatesSpecified
            // 
            this.listNoUpdatesSpecified.AllowUserToAddRows = false;
            this.listNoUpdatesSpecified.AllowUserToDeleteRows = false;
            this.listNoUpdatesSpecified.AllowUserToResizeColumns = false;
            this.listNoUpdatesSpecified.AllowUserToResizeRows = false;
            this.listNoUpdatesSpecified.BackgroundColor = Color.White;
            this.listNoUpdatesSpecified.BorderStyle = BorderStyle.None;
            this.listNoUpdatesSpecified.CellBorderStyle = DataGridViewCellBorderStyle.None;
            this.listNoUpdatesSpecified.ColumnHeadersBorderStyle = DataGridViewHeaderBorderStyle.None;
            this.listNoUpdatesSpecified.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.listNoUpdatesSpecified.Columns.AddRange(new DataGridViewColumn[] {
            this.colNoUpdateSerial});
            this.listNoUpdatesSpecified.EditMode = DataGridViewEditMode.EditProgrammatically;
            this.listNoUpdatesSpecified.Location = new Point(13, 30);
            this.listNoUpdatesSpecified.MultiSelect = false;
            this.listNoUpdatesSpecified.Name = "listNoUpdatesSpecified";
            this.listNoUpdatesSpecified.RowHeadersVisible = false;
            this.listNoUpdatesSpecified.SelectionMode = DataGridViewSelectionMode.CellSelect;
            this.listNoUpdatesSpecified.Size = new Size(322, 81);
            this.listNoUpdatesSpecified.TabIndex = 4;
            this.listNoUpdatesSpecified.SelectionChanged += new EventHandler(this.listNoUpdatesSpecified_SelectionChanged);
            // 
            // labUpToDateMessage
            // 
            this.labUpToDateMessage.AutoSize = true;
            this.labUpToDateMessage.Location = new Point(10, 266);
            this.labUpToDateMessage.Name = "labUpToDateMessage";
            this.labUpToDateMessage.Size = new Size(169, 14);
            this.labUpToDateMessage.TabIndex = 7;
            this.labUpToDateMessage.Text = "All other Modules are Up-To-Date.";
            // 
            // bOpenUpdater
            // 
            this.bOpenUpdater.Anchor = ((AnchorStyles)(AnchorStyles.Bottom | AnchorStyles.Left));
            this.bOpenUpdater.Location = new Point(13, 294);
            this.bOpenUpdater.Name = "bOpenUpdater";
            this.bOpenUpdater.Size = new Size(162, 25);
            this.bOpenUpdater.TabIndex = 8;
            this.bOpenUpdater.Text = "Open Torridon Updater";
            this.bOpenUpdater.UseVisualStyleBackColor = true;
            this.bOpenUpdater.Click += new EventHandler(this.bOpenUpdater_Click);
            // 
            // colSerialNumber
            // 
            this.colSerialNumber.AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
            this.colSerialNumber.HeaderText = "Serial Number";
            this.colSerialNumber.Name = "colSerialNumber";
            this.colSerialNumber.ReadOnly = true;
            this.colSerialNumber.SortMode = DataGridViewColumnSortMode.NotSortable;
            this.colSerialNumber.Width = 80;
            // 
            // colInfo
            // 
            this.colInfo.AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
            this.colInfo.HeaderText = "Update Info";
            this.colInfo.Name = "colInfo";
            this.colInfo.ReadOnly = true;
            this.colInfo.SortMode = DataGridViewColumnSortMode.NotSortable;
            this.colInfo.Width = 68;
            // 
            // colDownloadCheck
            // 
            this.colDownloadCheck.AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
            this.colDownloadCheck.FalseValue = "F";
            this.colDownloadCheck.HeaderText = "Download?";
            this.colDownloadCheck.Name = "colDownloadCheck";
            this.colDownloadCheck.TrueValue = "T";
            this.colDownloadCheck.Width = 68;
            // 
            // colNoUpdateSerial
            // 
            this.colNoUpdateSerial.AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
            this.colNoUpdateSerial.HeaderText = "Serial Number";
            this.colNoUpdateSerial.Name = "colNoUpdateSerial";
            this.colNoUpdateSerial.ReadOnly = true;
            this.colNoUpdateSerial.SortMode = DataGridViewColumnSortMode.NotSortable;
            this.colNoUpdateSerial.Width = 80;
            // 
            // UpdatesAvailableMessageBox
            // 
            this.AutoScaleDimensions = new SizeF(6F, 14F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.White;
            this.ClientSize = new Size(346, 332);
            this.Controls.Add(this.labUpToDateMessage);
            this.Controls.Add(this.pNoUpdates);
            this.Controls.Add(this.pUpdatesAvailable);
            this.Controls.Add(this.bExit);
            this.Controls.Add(this.bDownload);
            this.Controls.Add(this.bOpenUpdater);
            this.Font = new Font("Arial", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.Name = "UpdatesAvailableMessageBox";
            this.Text = "No Updates Available";
            this.Load += new EventHandler(this.UpdatesAvailableMessageBox_Load);
            ((ISupportInitialize)(this.listUpdatesAvailable)).EndInit();
            this.pUpdatesAvailable.ResumeLayout(false);
            this.pUpdatesAvailable.PerformLayout();
            this.pNoUpdates.ResumeLayout(false);
            this.pNoUpdates.PerformLayout();
            ((ISupportInitialize)(this.listNoUpdatesSpecified)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
