/*
 * Shows the devices attached to the PC as rows in a tree grid, with favourite devices built first
 * as bold grey top-level rows. RefreshGrid remembers the selection, clears the grid and rebuilds
 * it from a device array, then restores selection, expansion and chosen connections by primary
 * serial number. RefreshDeviceDisplay updates the existing rows of one device in place and
 * replaces its child rows. Column indexes are looked up by name once and cached. The favourites
 * dictionary and the alias dictionary must be assigned before rows are built, because every row
 * builder reads them. While rows are filled, a flag is raised that the grid's event handlers can
 * read through IgnorListEvents.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Forms;
using Renmeza.Controls.TreeGrid;
using Renmeza.Torridon.Devices;
using Renmeza.Torridon.LookAndFeel;

namespace Renmeza.Torridon.ModuleSelector
{

    //Class to show the physical devices attached to the PC
    class PhysicalDeviceDisplay
    {
        private const string NON_FAVOURITE_TIP = "Favourite Module";
        private const string FAVOURITE_TIP = "Un-Favourite Module";
        /// <summary>
        /// Last list passed to RefreshGrid; the FavouriteDevices setter rebuilds from it.
        /// </summary>
        private AttachedDevice[] mAttachedDeviceList;
        /// <summary>
        /// Connection chosen by the user for each primary serial, stored as the enum description
        /// text shown in the combo.
        /// </summary>
        private Dictionary<string, string> mSelectedConnections;
        /// <summary>
        /// Primary serials of the rows selected before a rebuild, used to reselect the rows after
        /// it.
        /// </summary>
        private List<string> mSelectedDevices;
        /// <summary>
        /// Primary serials of the nodes the user has expanded; RestoreListState expands them again
        /// after a rebuild.
        /// </summary>
        private List<string> mExpandedDevices;
        private TreeGridView mGrid;
        private Dictionary<string, AttachedDevice> mFavouriteDevices;
        private Dictionary<string, string> mModuleAlias;
        /// <summary>
        /// Set by any row that puts an icon in the update column; after construction this class
        /// only ever sets it to true.
        /// </summary>
        private bool mShowUpdatesColumn;
        /// <summary>
        /// True while a row is being created or filled.
        /// </summary>
        private bool mIgnoreListEvents;
        /// <summary>
        /// When true, the next UpdateDeviceRow call shows the primary serial even for a member of a
        /// multi-device enclosure; that call then resets it.
        /// </summary>
        private bool mFavouriteNodeUpdating;
        /// <summary>
        /// Cached column indexes, filled by SyncColumnPositions from the column names.
        /// </summary>
        private int mFavoutiteColumn;
        private int mUpdateColumn;
        private int mPrimarySerialColumn;
        private int mEnclosurePositionColumn;
        private int mTypeColumn;
        private int mConnectionColumn;
        private int mIpColumn;
        private int mNetBiosColumn;
        private int mAliasColumn;
        private int mPartNumberColumn;
        private int mFirmwareColumn;
        private int mSerialPortColumn;
        private int mFpgaColumn;
        /// <summary>
        /// Counts of in-use devices that could not be identified; each count gets that many
        /// placeholder rows.
        /// </summary>
        private int mLockedUsbDevices;
        private int mLockedSerialDevices;
        /// <summary>
        /// Preferred order of connection types; SortDeviceConnectionTypes orders a device's
        /// connections by it.
        /// </summary>
        private EnumeratedDeviceTarget.CommsType[] mUserPrefOrder;

        /// <summary>
        /// Favourites and aliases start as null, so both must be assigned before RefreshGrid or any
        /// row builder runs.
        /// </summary>
        internal PhysicalDeviceDisplay(TreeGridView List)
        {
            mAttachedDeviceList = new AttachedDevice[0];
            mSelectedConnections = new Dictionary<string, string>();
            mSelectedDevices = new List<string>();
            mExpandedDevices = new List<string>();
            mGrid = List;
            mFavouriteDevices = null;
            mModuleAlias = null;
            mShowUpdatesColumn = false;
            mIgnoreListEvents = false;
            mFavouriteNodeUpdating = false;
            mUserPrefOrder = null;
            // Needs the grid to already contain columns with every name looked up there.
            SyncColumnPositions();
        }

        public void SetUserPrefOrder(EnumeratedDeviceTarget.CommsType[] UserPrefOrder)
        {
            mUserPrefOrder = UserPrefOrder;
        }

        /// <summary>
        /// Walks the user's preferred order and copies each type the device offers into the next
        /// slot. For example, with a preference of Serial, Usb, Ethernet and a device offering
        /// Ethernet and Serial, the result is Serial, Ethernet. Types that are missing from the
        /// preference order are not copied. Any exception is traced, and the array is returned as
        /// filled up to that point.
        /// </summary>
        private EnumeratedDeviceTarget.CommsType[] SortDeviceConnectionTypes(EnumeratedDeviceTarget.CommsType[] Connections)
        {
            EnumeratedDeviceTarget.CommsType[] DevConnOrder = new EnumeratedDeviceTarget.CommsType[Connections.Length];
            List<EnumeratedDeviceTarget.CommsType> checkConn = new List<EnumeratedDeviceTarget.CommsType>(Connections);

            try
            {
                int pos = 0;
                foreach (EnumeratedDeviceTarget.CommsType type in mUserPrefOrder)
                {
                    if (checkConn.Contains(type))
                    {
                        DevConnOrder[pos] = type;
                        ++pos;
                    }
                }
            }
            catch (Exception e)
            {
                Trace.TraceInformation("ModuleSelectorScreen.SortDeviceConnectionTypes: Exception:" + e.Message);
            }

            return DevConnOrder;
        }

        /// <summary>
        /// Stores the new list and the locked counts, then builds the favourites, the devices and
        /// the locked placeholders, in that order.
        /// </summary>
        internal void RefreshGrid(AttachedDevice[] DeviceList, int LockedUsbDevices, int LockedSerialDevices)   //Rebuilds the data grid
        {
            mAttachedDeviceList = DeviceList;
            mLockedUsbDevices = LockedUsbDevices;
            mLockedSerialDevices = LockedSerialDevices;
            // The selection must be captured before the nodes are cleared, because clearing drops
            // the selected rows.
            RecordListState();

            mGrid.Nodes.Clear();

            //Build Favourites First
            foreach (KeyValuePair<string, AttachedDevice> pair in mFavouriteDevices)
            {
                AttachedDevice mFavourite = pair.Value;
                try
                {
                    TreeGridNodeCollection collection = mGrid.Nodes;
                    // Makes the first UpdateDeviceRow call show the serial even for a member of a
                    // multi-device enclosure.
                    mFavouriteNodeUpdating = true;
                    TreeGridNode mNode;
                    if (mFavourite.IsEnclosure)
                    {
                        mNode = CreateEnclosureRow(mFavourite, collection);
                    }
                    else
                    {
                            mNode = CreateDeviceRow(mFavourite, collection);
                    }
                    var mFont = mGrid.Font;
                    mFont = new System.Drawing.Font(mFont.FontFamily, mFont.Size, System.Drawing.FontStyle.Bold);
                    mNode.DefaultCellStyle.Font = mFont;
                    mNode.DefaultCellStyle.ForeColor = System.Drawing.Color.Gray;
                    // A controller favourite with a live connection and no known sub-devices gets
                    // a placeholder child row.
                    if (mFavourite.IsController && mFavourite.NumberOfSubDevices < 1 && mFavourite.AvailableConnectionTypes.Count > 0) { AddDummyChild(mNode); }
                }
                catch (Exception e) { MessageBox.Show("Failed to Display Favourite Module " + mFavourite.IdentityInfo.PrimarySerialNumber + ":\n" + e.Message, "Error in Display", MessageBoxButtons.OK, MessageBoxIcon.Exclamation); }
            }

            //Build nodes for all physical devices
            for (int i = 0; i < mAttachedDeviceList.Length; ++i)
            {
                AttachedDevice mDevice = mAttachedDeviceList[i];
                try
                {
                    // A physical device that is also a favourite has its favourite row updated
                    // instead. A controller sub-device is never matched here.
                    if (mFavouriteDevices.ContainsKey(mDevice.IdentityInfo.PrimarySerialNumber) && !mDevice.IsControllerSubDevice)
                    {
                        RefreshDeviceDisplay(mDevice, null);
                        // A favourite that is not in a multi-device enclosure gets no second row.
                        // An enclosure member also gets a row under its enclosure.
                        if (!mDevice.IdentityInfo.PartOfMultiDeviceEnclosure) { continue; }
                    }
                    TreeGridNodeCollection parentCollection = mGrid.Nodes;
                    if (mDevice.ParentDevice != null)
                    {
                        // Uses the first row found for the parent, so a parent must appear earlier
                        // in the list than its children. Otherwise the lookup fails and the error
                        // box for this device is shown.
                        parentCollection = RowsForDevice(mDevice.ParentDevice)[0].Nodes;
                    }
                    TreeGridNode mNode;
                    if (mDevice.IsEnclosure)
                    {
                        mNode = CreateEnclosureRow(mDevice, parentCollection);
                    }
                    else
                    {
                        mNode = CreateDeviceRow(mDevice, parentCollection);
                    }
                    // Gives the controller a placeholder row that shows its scan state.
                    if (mDevice.IsController && mDevice.NumberOfSubDevices <1) { AddDummyChild(mNode); }
                }
                catch (Exception e) { MessageBox.Show("Failed to Display Module " + mDevice.IdentityInfo.PrimarySerialNumber + ":\n" + e.Message, "Error in Display", MessageBoxButtons.OK, MessageBoxIcon.Exclamation); }
            }

            // Locked devices have no device object, so each one is a placeholder row labelled only
            // with its connection kind.
            for (int i = 0; i < mLockedUsbDevices; ++i) { CreateLockedDeviceRow("USB"); }
            for (int i = 0; i < mLockedSerialDevices; ++i) { CreateLockedDeviceRow("Serial"); }
            
            // Selection, expansion and manual connection choices are reapplied only after every
            // row exists.
            RestoreListState();
            SetColumnVisibility();
            ResizeDeviceColumns();
        }

        /// <summary>
        /// Updates every row tagged with this device. With ChildDevices set, it replaces the
        /// children of enclosure and controller rows; with null or an empty array, each such row
        /// gets a placeholder child instead.
        /// </summary>
        internal void RefreshDeviceDisplay(AttachedDevice Device, AttachedDevice[] ChildDevices)
        {
            bool first = true;
            List<TreeGridNode> Nodes = RowsForDevice(Device);
            // A device that has no row, for example one never added by RefreshGrid, is ignored.
            if (Nodes.Count < 1) { return; } //If no nodes are created for the device

            if (Device.AvailableConnectionTypes.Count < 1 && !(mFavouriteDevices.ContainsKey(Device.IdentityInfo.PrimarySerialNumber)))
            {
                // Removes the rows from the end of the list backwards. A favourite keeps its row
                // even when it has lost every connection.
                for (int i = Nodes.Count - 1; i >= 0; i--)  //Remove if no available connection
                {
                    Nodes[i].Parent.Nodes.Remove(Nodes[i]);
                }
                return;
            }

            foreach (TreeGridNode mNode in Nodes)   //Update
            {
                // Turns a favourite's row from grey to black once the device is reachable again.
                if (mFavouriteDevices.ContainsKey(Device.IdentityInfo.PrimarySerialNumber) && Device.AvailableConnectionTypes.Count > 0) { mNode.DefaultCellStyle.ForeColor = System.Drawing.Color.Black; }
                // Only the first matching row, which is the top-level favourite row when there is
                // one, keeps its serial shown. Later rows for an enclosure member show a blank
                // serial.
                mFavouriteNodeUpdating = first; first = false;
                try
                {
                    UpdateDeviceRow(Device, mNode);
                }
                catch (Exception e) { MessageBox.Show("Failed to Display Module " + Device.IdentityInfo.PrimarySerialNumber + ":\n" + e.Message, "Error in Display", MessageBoxButtons.OK, MessageBoxIcon.Exclamation); continue; }
                if (Device.IsEnclosure || Device.IsController)
                {
                    // Existing children, including any placeholder, are dropped before the new set
                    // is added.
                    mNode.Nodes.Clear();
                    if (ChildDevices == null || ChildDevices.Length < 1) { AddDummyChild(mNode); }
                    else
                    {
                        foreach (AttachedDevice subDevice in ChildDevices)
                        {
                            if(Device.IsEnclosure) { CreateEnclosureRow(subDevice, mNode.Nodes); }
                            else { CreateDeviceRow(subDevice, mNode.Nodes); }
                        }
                    }
                }
            }
            SetColumnVisibility();
            ResizeDeviceColumns();
            // Rebuilt child rows lose their expansion and selection, so the saved state is applied
            // again.
            RestoreListState();
        }

        /// <summary>
        /// Sizes each visible column to its content, gives any spare width to the type column, and
        /// makes the last visible column fill the rest.
        /// </summary>
        internal void ResizeDeviceColumns()  //Resizes the data grid columns
        {
            // Clears any earlier Fill mode so that the autosize calls below measure the content.
            foreach (object mColumn in mGrid.Columns) { ((DataGridViewColumn)mColumn).AutoSizeMode = DataGridViewAutoSizeColumnMode.NotSet; }
            SetInitialWidth(mPrimarySerialColumn);
            SetInitialWidth(mEnclosurePositionColumn);
            SetInitialWidth(mTypeColumn);
            SetInitialWidth(mConnectionColumn);
            SetInitialWidth(mIpColumn);
            SetInitialWidth(mPartNumberColumn);
            SetInitialWidth(mAliasColumn);
            SetInitialWidth(mSerialPortColumn);
            SetInitialWidth(mNetBiosColumn);
            SetInitialWidth(mFirmwareColumn);
            SetInitialWidth(mFpgaColumn);

            //Final width set
            int mWidthRemaining = mGrid.Width - (mGrid.Margin.Left + mGrid.Margin.Right);
            foreach (DataGridViewColumn mCol in mGrid.Columns)
            {
                if(mCol.Visible) { mWidthRemaining = mWidthRemaining - mCol.Width; }
            }
            if (mWidthRemaining > 0)
            {
                mGrid.Columns[mTypeColumn].Width = mGrid.Columns[mTypeColumn].Width + mWidthRemaining;
            }

            //Stop Column resizing
            DataGridViewColumn lastCol = null;
            foreach (DataGridViewColumn mCol in mGrid.Columns)
            {
                if (mCol.Visible) { lastCol = mCol; }
            }
            lastCol.MinimumWidth = lastCol.Width;
            lastCol.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill ;
        }

        /// <summary>
        /// The update column follows mShowUpdatesColumn, and the position column follows
        /// PositionColumnVisibility. Columns are resized only when either visibility actually
        /// changes.
        /// </summary>
        internal void SetColumnVisibility()
        {
            bool changed = false;
            if (mGrid.Columns[mUpdateColumn].Visible != mShowUpdatesColumn || mGrid.Columns[mEnclosurePositionColumn].Visible != PositionColumnVisibility) { changed = true; }
            mGrid.Columns[mUpdateColumn].Visible = mShowUpdatesColumn;
            mGrid.Columns[mEnclosurePositionColumn].Visible = PositionColumnVisibility ;
            if (changed) { ResizeDeviceColumns(); }
        }

        /// <summary>
        /// The indexes are cached, so call this again if columns are added, removed or reordered.
        /// </summary>
        internal void SyncColumnPositions()
        {
            mFavoutiteColumn = mGrid.Columns["colFavourite"].Index;
            mUpdateColumn = mGrid.Columns["colUpdate"].Index;
            mPrimarySerialColumn = mGrid.Columns["colPrimarySerial"].Index;
            mEnclosurePositionColumn = mGrid.Columns["colEnclosurePosition"].Index;
            mTypeColumn = mGrid.Columns["colType"].Index;
            mConnectionColumn = mGrid.Columns["colConnection"].Index;
            mIpColumn = mGrid.Columns["colIP"].Index;
            mNetBiosColumn = mGrid.Columns["colNetBios"].Index;
            mSerialPortColumn = mGrid.Columns["colPort"].Index;
            mAliasColumn = mGrid.Columns["colAlias"].Index;
            mPartNumberColumn = mGrid.Columns["colPartNumber"].Index;
            mFirmwareColumn = mGrid.Columns["colFirmware"].Index;
            mFpgaColumn = mGrid.Columns["colFpga"].Index;
        }

        /// <summary>
        /// Rows without a device tag, such as locked placeholders and placeholder children, and
        /// enclosure rows are rejected.
        /// </summary>
        internal bool RowForValidDevice(int RowIndex)
        {
            AttachedDevice mDevice = (AttachedDevice)mGrid.Rows[RowIndex].Tag;
            if (mDevice == null) { return false; }  //Ignore the new row model
            if (mDevice.IsEnclosure) return false;
            return true;
        }

        internal void NodeClickedToExpand(TreeGridNode ExpandingNode)
        {
            // Stores each serial only once, so repeated expand clicks do not add duplicates.
            if (!mExpandedDevices.Contains(((AttachedDevice)ExpandingNode.Tag).IdentityInfo.PrimarySerialNumber)) { mExpandedDevices.Add(((AttachedDevice)ExpandingNode.Tag).IdentityInfo.PrimarySerialNumber); }
        }

        internal void NodeClickedToContract(TreeGridNode ContractingNode)
        {
            mExpandedDevices.Remove(((AttachedDevice)ContractingNode.Tag).IdentityInfo.PrimarySerialNumber);
        }

        /// <summary>
        /// The latest choice for a serial replaces any earlier one.
        /// </summary>
        internal void ManualCommsSelected(string SerialNumber, string SelectedComms)
        {
            if (!mSelectedConnections.ContainsKey(SerialNumber)) { mSelectedConnections.Add(SerialNumber, SelectedComms); }
            else { mSelectedConnections[SerialNumber] = SelectedComms; }
        }

        internal void ClearManualCommsSelection()
        {
            mSelectedConnections.Clear();
        }

        /// <summary>
        /// Forgets the selection and expansion state and rebuilds the grid with no physical
        /// devices, so only favourites and no locked rows remain.
        /// </summary>
        internal void ClearDisplay()
        {
            mSelectedDevices.Clear();
            mExpandedDevices.Clear();
            RefreshGrid(new AttachedDevice[0], 0, 0);
        }

        /// <summary>
        /// Compares each row's Tag with the device using Equals. A favourite that is also attached
        /// can have more than one row.
        /// </summary>
        private List<TreeGridNode> RowsForDevice(AttachedDevice Device)
        {
            List<TreeGridNode> mMatchingNodes = new List<TreeGridNode>();
            foreach (DataGridViewRow mRow in mGrid.Rows)
            {
                AttachedDevice mRowDevice = (AttachedDevice)mRow.Tag;
                if (mRowDevice != null && mRowDevice.Equals(Device))
                {
                    mMatchingNodes.Add((TreeGridNode)mRow);
                }
            }
            return mMatchingNodes;
        }

        /// <summary>
        /// Adds an empty node, then fills it through UpdateDeviceRow with the event flag held up.
        /// </summary>
        private TreeGridNode CreateDeviceRow(AttachedDevice Device, TreeGridNodeCollection ParentCollection)
        {
            mIgnoreListEvents = true;
            TreeGridNode mNode = (TreeGridNode)ParentCollection.Add();
            UpdateDeviceRow(Device, mNode);
            mIgnoreListEvents = false;
            return mNode;
        }

        /// <summary>
        /// Fills only the serial, favourite, name, part number and alias cells, and tags the row
        /// with the device. An enclosure has no connection of its own, so its connection cell
        /// becomes plain text.
        /// </summary>
        private TreeGridNode CreateEnclosureRow(AttachedDevice Device, TreeGridNodeCollection ParentCollection)
        {
            mIgnoreListEvents = true;
            TreeGridNode mNode = (TreeGridNode)ParentCollection.Add();

            //Fill the cells to the node
            String mPrimarySerial;
            // A missing serial shows as UNKNOWN and is used as the alias key. RestoreListState
            // skips rows whose serial reads UNKNOWN.
            if(Device.IdentityInfo.PrimarySerialNumber != null) { mPrimarySerial = Device.IdentityInfo.PrimarySerialNumber; }
            else { mPrimarySerial = "UNKNOWN"; }
            mNode.Cells[mPrimarySerialColumn].Value = mPrimarySerial ;
            if (mFavouriteDevices.ContainsKey(Device.IdentityInfo.PrimarySerialNumber)) { mNode.Cells[mFavoutiteColumn].Value = Resources.Favourite ; mNode.Cells[mFavoutiteColumn].ToolTipText = FAVOURITE_TIP; }
            else { mNode.Cells[mFavoutiteColumn].Value = Resources.NotFavourite ; mNode.Cells[mFavoutiteColumn].ToolTipText = NON_FAVOURITE_TIP; }
            mNode.Cells[mTypeColumn].Value = Device.IdentityInfo.Name;

            //No connection
            ReplaceCell(mNode, mConnectionColumn, new DataGridViewTextBoxCell());

            //Other Columns
            mNode.Cells[mPartNumberColumn].Value = Device.IdentityInfo.PartNumber;

            //Set alias
            if (mModuleAlias.ContainsKey(mPrimarySerial)) { mNode.Cells[mAliasColumn].Value = mModuleAlias[mPrimarySerial] + " " ; }

            mNode.Tag = Device; //Link the data
            mIgnoreListEvents = false;
            return mNode;
        }

        /// <summary>
        /// The row gets no Tag, so serial-based lookups, selection capture and state restore all
        /// skip it.
        /// </summary>
        private void CreateLockedDeviceRow(string ConnectionType)
        {
            mIgnoreListEvents = true;
            TreeGridNode mNode = (TreeGridNode)mGrid.Nodes.Add();

            try
            {
                //Fill the cells to the node
                mNode.Cells[mFavoutiteColumn].Value = Resources.Blank;  mNode.Cells[mFavoutiteColumn].ToolTipText = "";
                mNode.Cells[mUpdateColumn].Value = Resources.Locked; mNode.Cells[mUpdateColumn].ToolTipText = "Device is Already in Use";
                // The lock icon sits in the update column, so that column must be shown.
                mShowUpdatesColumn = true;

                mNode.Cells[mPrimarySerialColumn].Value = "UNKNOWN" ;
                mNode.Cells[mTypeColumn].Value = "Locked Device";

                //Connection Selection
                DataGridViewTextBoxCell mTextCell = new DataGridViewTextBoxCell();
                ReplaceCell(mNode, mConnectionColumn, mTextCell);
                mNode.Cells[mConnectionColumn].Value = ConnectionType;
                mNode.DefaultCellStyle.ForeColor = System.Drawing.Color.Gray;
            }
            catch (Exception e) { MessageBox.Show("Failed to Display Locked " + ConnectionType + " Module:\n" + e.Message, "Error in Display", MessageBoxButtons.OK, MessageBoxIcon.Exclamation); }
            mIgnoreListEvents = false;
        }

        /// <summary>
        /// Fills every cell of a device row from the device and ties the row to it through Tag. The
        /// connection cell becomes a combo when more than one connection is offered and plain text
        /// otherwise. Any failure while building the connection cell is reported in a message box
        /// and leaves the other cells filled.
        /// </summary>
        private void UpdateDeviceRow(AttachedDevice Device, TreeGridNode Node)
        {
            mIgnoreListEvents = true;
            string mModuleAliasString = "";
            //Fill the cells to the node
            if (Device.IsControllerSubDevice && Device.IsController == false)
            {
                // A sub-device of a controller shows its address on the array controller in the
                // position column.
                Node.Cells[mEnclosurePositionColumn].Value = Device.AvailableConnectionTypes[EnumeratedDeviceTarget.CommsType.ArrayController].Address;
            }
            // Only top-level devices can be favourited, so sub-devices get a blank icon and no
            // tip.
            if (!Device.IsControllerSubDevice)
            {
                if (mFavouriteDevices.ContainsKey(Device.IdentityInfo.PrimarySerialNumber))
                {
                    Node.Cells[mFavoutiteColumn].Value = Resources.Favourite; Node.Cells[mFavoutiteColumn].ToolTipText = FAVOURITE_TIP;
                }
                else { Node.Cells[mFavoutiteColumn].Value = Resources.NotFavourite; Node.Cells[mFavoutiteColumn].ToolTipText = NON_FAVOURITE_TIP; }
            }
            else { Node.Cells[mFavoutiteColumn].Value = Resources.Blank; Node.Cells[mFavoutiteColumn].ToolTipText = ""; }
            // Only one icon fits in this cell: identification errors win over an available update,
            // which wins over incomplete information.
            if (Device.IdentificationErrors.Count > 0)
            {
                Node.Cells[mUpdateColumn].Value = Resources.Error;  Node.Cells[mUpdateColumn].ToolTipText = "Errors Occurred in Identification";
                mShowUpdatesColumn = true;
            }
            else if (Device.HasUpdateAvailable) {
                Node.Cells[mUpdateColumn].Value = Resources.UpdateIcon; Node.Cells[mUpdateColumn].ToolTipText = "Download Update";
                mShowUpdatesColumn = true;
            }
            else if (Device.IdentityInfo.HasBeenIdentified && !Device.HasCompleteInformation)
            { Node.Cells[mUpdateColumn].Value = Resources.IncompleteDevice; Node.Cells[mUpdateColumn].ToolTipText = "Device has Incomplete Information"; mShowUpdatesColumn = true; }

            String primarySerialString;
            // Members of a multi-device enclosure show a blank serial under their enclosure,
            // unless this is the first row being updated for a favourite.
            if (Device.IdentityInfo.PartOfMultiDeviceEnclosure && !mFavouriteNodeUpdating) { primarySerialString = ""; }
            else { primarySerialString = Device.IdentityInfo.PrimarySerialNumber; }

            Node.Cells[mPrimarySerialColumn].Value = primarySerialString;
            // Reset here so the override applies to one row only.
            mFavouriteNodeUpdating = false;
            if (Device.IdentityInfo.PartOfMultiDeviceEnclosure)
            {
                // For enclosure members this overwrites any controller address written above.
                Node.Cells[mEnclosurePositionColumn].Value = Device.IdentityInfo.EnclosurePosition;
            }
            Node.Cells[mTypeColumn].Value = Device.IdentityInfo.Name;
            if (Device.DeviceMode == Device_Mode.BootloaderMode) { Node.Cells[mTypeColumn].Value = Node.Cells[mTypeColumn].Value?.ToString() + " [BOOTLOAD MODE]"; }
            Node.Cells[mIpColumn].Value = Device.IpAddress;
            Node.Cells[mPartNumberColumn].Value = Device.IdentityInfo.PartNumber;

            //Retrieve Serial port
            if (Device.AvailableConnectionTypes.ContainsKey(EnumeratedDeviceTarget.CommsType.Serial))
            {
                Node.Cells[mSerialPortColumn].Value = Device.AvailableConnectionTypes[EnumeratedDeviceTarget.CommsType.Serial].SerialPort;
            }

            //Set alias
            if(primarySerialString == "") { primarySerialString = Device.IdentityInfo.PrimarySerialNumber; }
            if (mModuleAlias.ContainsKey(primarySerialString)) { mModuleAliasString = mModuleAlias[primarySerialString] + " "; }
            // Combines the local alias with the alias the device reports, in brackets, unless that
            // alias is blank or reads NOT SET in any case. For example, local Bench and device
            // Rig1 give "Bench [Rig1]".
            if (!String.IsNullOrWhiteSpace(Device.IdentityInfo.Alias) && !Device.IdentityInfo.Alias.Equals("NOT SET", StringComparison.InvariantCultureIgnoreCase)) { mModuleAliasString = mModuleAliasString + "[" + Device.IdentityInfo.Alias + "]" ; }
            Node.Cells[mAliasColumn].Value = mModuleAliasString;

            Node.Cells[mNetBiosColumn].Value = Device.IdentityInfo.NetBios;
            Node.Cells[mFirmwareColumn].Value = Device.IdentityInfo.FirmwareVer;

            //Set FPGA to value of first
            if(Device.IdentityInfo.FpgaNumbers != null && Device.IdentityInfo.FpgaNumbers.Count > 0)
            {
                // Only the first FPGA entry is shown; with none, a dash is shown.
                Node.Cells[mFpgaColumn].Value = Device.IdentityInfo.FpgaNumbers[0].FpgaVersion.ToString();
            }
            else
            {
                Node.Cells[mFpgaColumn].Value = "-";
            }

            // The Tag is what RowsForDevice, selection capture and state restore use to link rows
            // back to devices.
            Node.Tag = Device; //Link the data

            //Connection Selection
            
            try
            {
                DataGridViewTextBoxCell mTextCell = new DataGridViewTextBoxCell();

                EnumeratedDeviceTarget.CommsType[] unsortedConnectionTypes = new EnumeratedDeviceTarget.CommsType[Device.AvailableConnectionTypes.Keys.Count];
                Device.AvailableConnectionTypes.Keys.CopyTo(unsortedConnectionTypes, 0);
                // The device's connection types are put in the user's preferred order, so the
                // first entry is the default choice.
                EnumeratedDeviceTarget.CommsType[] connectionTypes = SortDeviceConnectionTypes(unsortedConnectionTypes);
                DataGridViewComboBoxCell mCombo = CreateComboBox(connectionTypes, out string mType, out bool IsCombo);

                if (IsCombo) { ReplaceCell(Node, mConnectionColumn, mCombo); }
                else { ReplaceCell(Node, mConnectionColumn, mTextCell); }
                // For a combo this is the first description in the sorted list. For a single
                // connection it is that description, and with no connections it is empty.
                Node.Cells[mConnectionColumn].Value = mType;
            }
            catch (Exception e) { MessageBox.Show("Failed to Display Connections for " + Device.IdentityInfo.PrimarySerialNumber + ":\n" + e.Message, "Error in Display", MessageBoxButtons.OK, MessageBoxIcon.Exclamation); }
            mIgnoreListEvents = false;
        }

        /// <summary>
        /// Puts Cell in place of the row's cell at Index. Mono's cell collection inserts on
        /// assignment, so the displaced cell is taken out again.
        /// </summary>
        private static void ReplaceCell(DataGridViewRow Row, int Index, DataGridViewCell Cell)
        {
            // Worked example: with 13 cells, an assignment that inserts leaves 14, and the
            // displaced cell now sits at Index + 1.
            int Count = Row.Cells.Count;
            Row.Cells[Index] = Cell;
            if (Row.Cells.Count > Count) Row.Cells.RemoveAt(Index + 1);
        }

        /// <summary>
        /// Maps the connection list to a cell kind and an initial value. With none, isComboBox is
        /// false and Type is empty. With one, isComboBox is false and Type is its description. With
        /// several, the combo lists all the descriptions, shows them comma-joined as its tooltip,
        /// and starts on the first. A combo is returned even when isComboBox is false, and the
        /// caller then uses a text cell instead.
        /// </summary>
        private DataGridViewComboBoxCell CreateComboBox(EnumeratedDeviceTarget.CommsType[] DeviceConnectionOption, out string Type, out bool isComboBox)
        {
            DataGridViewComboBoxCell mCombo = new DataGridViewComboBoxCell();
            Type = "";
            isComboBox = true;
            string mConnectionsString = null;

            //Check Device Connection Options
            if (DeviceConnectionOption.Length < 1)
            {
                isComboBox = false;
                Type = "";
            }
            else if (DeviceConnectionOption.Length == 1)
            {
                isComboBox = false;
                Type = EnumHandler.GetDescriptionFromEnum(DeviceConnectionOption[0]);
            }
            else
            {
                List<string> comms = new List<string>();

                foreach (EnumeratedDeviceTarget.CommsType option in DeviceConnectionOption)
                {
                    string conn = EnumHandler.GetDescriptionFromEnum(option);
                    comms.Add(conn);
                    if (mConnectionsString == null) { mConnectionsString = conn; }
                    else { mConnectionsString = mConnectionsString + ", " + conn; }
                }

                if (comms.Count == 0)
                {
                    MessageBox.Show("Failed to load available connection types", "List Error");
                    return null;
                }

                mCombo.DataSource = comms;
                mCombo.ToolTipText = mConnectionsString;
                Type = comms[0];
            }

            mCombo.FlatStyle = FlatStyle.Flat;
            return mCombo;
        }

        /// <summary>
        /// Hidden columns keep their width, and any autosize failure is ignored so the other
        /// columns are still sized.
        /// </summary>
        private void SetInitialWidth(int ColumnIndex)
        {
            if(!mGrid.Columns[ColumnIndex].Visible) { return; }
            try
            {
                mGrid.AutoResizeColumn(ColumnIndex, DataGridViewAutoSizeColumnMode.AllCells);
            }
            catch { }
        }

        /// <summary>
        /// Needs ParentNode.Tag to already hold the device. Before the sub-device scan has run, the
        /// child reads Scanning...; after it, the child shows No Sub-Devices and offers a rescan.
        /// </summary>
        private void AddDummyChild(TreeGridNode ParentNode)
        {
            AttachedDevice Device = ((AttachedDevice)ParentNode.Tag);
            TreeGridNode mDummyNode = (TreeGridNode)ParentNode.Nodes.Add();

            if (!Device.HasBeenScannedForSubDevices)
            {
                mDummyNode.Cells[mPrimarySerialColumn].Value = "Scanning...";
                ReplaceCell(mDummyNode, mConnectionColumn, new DataGridViewTextBoxCell());
                return;
            }
            mDummyNode.Cells[mPrimarySerialColumn].Value = "No Sub-Devices";
            mDummyNode.Cells[mTypeColumn].Value = "Click to Rescan";
            ReplaceCell(mDummyNode, mConnectionColumn, new DataGridViewTextBoxCell());
            
            return;
        }

        /// <summary>
        /// Saves the serials of the selected rows that have a device, and replaces any list saved
        /// before.
        /// </summary>
        private void RecordListState()
        {
            mSelectedDevices.Clear();
            foreach (DataGridViewRow mRow in mGrid.SelectedRows)
            {
                if(mRow.Tag != null) { mSelectedDevices.Add(((AttachedDevice)mRow.Tag).IdentityInfo.PrimarySerialNumber); }
            }
        }

        /// <summary>
        /// Reselects rows by serial, expands rows the user had open, and puts back manual
        /// connection choices. Rows without a device or with an UNKNOWN serial are skipped.
        /// </summary>
        private void RestoreListState()
        {
            mGrid.ClearSelection();
            foreach (DataGridViewRow mRow in mGrid.Rows)
            {
                AttachedDevice mDevice = (AttachedDevice)mRow.Tag;
                if(mDevice == null) { continue; }
                string mPrimarySerial = mDevice.IdentityInfo.PrimarySerialNumber;
                if (mPrimarySerial == "UNKNOWN") { continue; }
                if (mSelectedDevices.Contains(mPrimarySerial)) { mRow.Selected = true ; }
                // Only rows with a connection are re-expanded, and only if they are not already
                // open. A controller still being scanned waits for its scan to finish, so the
                // re-expansion does not ask for a second scan.
                if (mExpandedDevices.Contains(mPrimarySerial) && mDevice.AvailableConnectionTypes.Count > 0 && !((TreeGridNode)mRow).IsExpanded && (!mDevice.IsController || mDevice.HasBeenScannedForSubDevices)) { ((TreeGridNode)mRow).Expand(); }

                // The saved choice is applied only if the device still offers that connection; the
                // description is turned back into the enum to check.
                if (mSelectedConnections.ContainsKey(mPrimarySerial) && mDevice.AvailableConnectionTypes.ContainsKey(EnumHandler.GetEnumFormDescription<EnumeratedDeviceTarget.CommsType>(mSelectedConnections[mPrimarySerial])))
                {
                    mRow.Cells[mConnectionColumn].Value = mSelectedConnections[mPrimarySerial];
                }
            }
        }

        //Properties
        internal bool PositionColumnVisibility
        {
            // True as soon as any top-level node with children has a child whose IsSited is true,
            // and false otherwise, including for an empty grid.
            get
            {
                foreach(TreeGridNode mNode in mGrid.Nodes)
                {
                    if (mNode.HasChildren)
                    {
                        foreach(TreeGridNode mSubNode in mNode.Nodes)
                        {
                            if (mSubNode.IsSited) { return true; }
                        }
                    }
                }
                return false;
            }
        }

        internal Dictionary<string, AttachedDevice> FavouriteDevices  //Favourite device indexed by Serial number
        {
            // Assigning the favourites rebuilds the whole grid from the last device list and
            // locked counts.
            set
            {
                mFavouriteDevices = value;
                RefreshGrid(mAttachedDeviceList, mLockedUsbDevices, mLockedSerialDevices);
            }
        }
        internal Dictionary<string, string> ModuleAlias   //List of alias indexed by Serial number
        {
            // No rebuild happens here, so new aliases appear only when rows are next created or
            // updated.
            set
            {
                mModuleAlias = value;
            }
        }

        internal string NonFavouriteTip
        {
            get
            {
                return NON_FAVOURITE_TIP;
            }
        }

        internal string FavouriteTip
        {
            get
            {
                return FAVOURITE_TIP;
            }
        }

        /// <summary>
        /// Lets grid event handlers skip events raised while this class is creating or filling
        /// rows.
        /// </summary>
        internal bool IgnorListEvents
        {
            get
            {
                return mIgnoreListEvents;
            }
        }
    }
}
