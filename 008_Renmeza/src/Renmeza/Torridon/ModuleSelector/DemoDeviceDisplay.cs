/*
 * Shows attached demo devices in a DataGridView, one row per device, with the device object kept
 * in the row's Tag. RefreshGrid is the entry point. It moves to the grid's UI thread if needed,
 * stores the new array, remembers which devices were selected, rebuilds every row, sizes the
 * columns and reselects the remembered devices. Column positions are looked up by name at
 * construction, so the grid must already contain the four named columns. SyncColumnPositions must
 * run again if those columns move.
 */
namespace Renmeza.Torridon.ModuleSelector
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Windows.Forms;

    /// <summary>
    /// Plain data holder for one device; this file reads only Type, PartNumber and Versions, which
    /// fill the three visible columns.
    /// </summary>
    public class AttachedDemoDevice
    {
        public string Type;
        public string PartNumber;
        public List<string> Versions;
        public List<decimal> FirmwareNumbers;
        public List<decimal> FpgaNumbers;
        public List<string> HardwareNumbers;
        public List<int> IndexOfRelatedDevice;
    }

    public class DemoDeviceDisplay
    {
        /// <summary>
        /// Array from the last refresh; it is null until the first refresh, and Count treats that
        /// as zero devices.
        /// </summary>
        private AttachedDemoDevice[] mDemoDeviceList;
        /// <summary>
        /// Devices whose rows were selected before a refresh, used to reselect them after the rows
        /// are rebuilt.
        /// </summary>
        private List<AttachedDemoDevice> mSelectedDevices;
        private DataGridView mGrid;

        private int mTypeColumn;
        private int mPartNumberColumn;
        private int mVersionNumberColumn;
        private int mIndexColumn;

        /// <summary>
        /// Column indexes are looked up at once, so a grid missing any of the four named columns
        /// makes the constructor fail.
        /// </summary>
        public DemoDeviceDisplay(DataGridView List)
        {
            this.mDemoDeviceList = null;
            this.mSelectedDevices = new List<AttachedDemoDevice>();
            this.mGrid = List;
            this.SyncColumnPositions();
        }

        internal void RefreshGrid(AttachedDemoDevice[] DemoDeviceList)
        {
            // When called off the UI thread, the call is re-sent through Invoke, which waits until
            // the grid's thread has run the else branch.
            if (this.mGrid.InvokeRequired)
            {
                this.mGrid.Invoke((Delegate)new DemoDeviceDisplay.RefreshGridDelegate(this.RefreshGrid), (object)DemoDeviceList);
            }
            else
            {
                this.mDemoDeviceList = DemoDeviceList;
                // Selection must be read before ClearDisplay removes the rows whose Tags identify
                // the devices.
                this.RecordListState();
                this.ClearDisplay();
                for (int index = 0; index < this.Count; ++index)
                {
                    AttachedDemoDevice attachedDemoDevice = this.mDemoDeviceList[index];
                    // DeviceForRow and RowForDevice map rows back to devices through this Tag.
                    this.CreateDeviceRow(attachedDemoDevice).Tag = (object)attachedDemoDevice;
                    this.ResizeDeviceColumns();
                }
                this.RestoreListState();
            }
        }

        internal void ResizeDeviceColumns()
        {
            this.SetInitialWidth(this.mGrid.Columns[this.mTypeColumn]);
            this.SetInitialWidth(this.mGrid.Columns[this.mPartNumberColumn]);
            this.SetInitialWidth(this.mGrid.Columns[this.mVersionNumberColumn]);
            // Leftover width inside the margins: a 500-pixel grid with 3-pixel margins and visible
            // columns of 100, 150 and 80 gives 494 - 330 = 164, which is added to the Type column.
            int num = this.mGrid.Width - (this.mGrid.Margin.Left + this.mGrid.Margin.Right);
            foreach (DataGridViewColumn column in (BaseCollection)this.mGrid.Columns)
            {
                if (column.Visible)
                    num -= column.Width;
            }
            if (num > 0)
                this.mGrid.Columns[this.mTypeColumn].Width += num;
            this.mGrid.Columns[this.mVersionNumberColumn].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
        }

        internal void SyncColumnPositions()
        {
            this.mTypeColumn = this.mGrid.Columns["colDemoType"].Index;
            this.mPartNumberColumn = this.mGrid.Columns["colDemoPartNumber"].Index;
            this.mVersionNumberColumn = this.mGrid.Columns["colDemoVersionNumber"].Index;
            this.mIndexColumn = this.mGrid.Columns["colDemoDeviceIndex"].Index;
        }

        public void ClearDisplay()
        {
            this.mGrid.Rows.Clear();
        }

        private AttachedDemoDevice DeviceForRow(int RowIndex)
        {
            // Out-of-range indexes, including -1, give null; the upper bound is the device array
            // length, not the grid's row count.
            if (RowIndex < 0 || RowIndex > this.Count - 1)
                return (AttachedDemoDevice)null;
            return (AttachedDemoDevice)this.mGrid.Rows[RowIndex].Tag;
        }

        private DataGridViewRow RowForDevice(AttachedDemoDevice Device)
        {
            foreach (DataGridViewRow row in (IEnumerable)this.mGrid.Rows)
            {
                // AttachedDemoDevice does not override Equals, so this matches by reference, and a
                // selection survives a refresh only when the new array holds the same instances.
                if (((AttachedDemoDevice)row.Tag).Equals((object)Device))
                    return row;
            }
            return (DataGridViewRow)null;
        }

        private DataGridViewRow CreateDeviceRow(AttachedDemoDevice DemoDevice)
        {
            try
            {
                DataGridViewRow row = this.mGrid.Rows[this.mGrid.Rows.Add()];
                row.Cells[this.mTypeColumn].Value = (object)DemoDevice.Type;
                row.Cells[this.mPartNumberColumn].Value = (object)DemoDevice.PartNumber;
                try
                {
                    DataGridViewTextBoxCell TextCell = new DataGridViewTextBoxCell();
                    string Type;
                    bool isComboBox;
                    // Type receives the version text to show first, not the device type.
                    DataGridViewComboBoxCell outGridComboCell = this.CreateComboBox(DemoDevice.Versions, out Type, out isComboBox);
                    if (isComboBox)
                    {
                        // Only this row's version cell becomes an editable drop-down, so the user
                        // can pick a version.
                        row.Cells[this.mVersionNumberColumn] = (DataGridViewCell)outGridComboCell;
                        row.Cells[this.mVersionNumberColumn].ReadOnly = false;
                    }
                    else
                    {
                        row.Cells[this.mVersionNumberColumn] = (DataGridViewCell)TextCell;
                    }
                    row.Cells[this.mVersionNumberColumn].Value = (object)Type;
                }
                catch (Exception ex)
                {
                    // A failure while building the version cell is written into that cell, and the
                    // rest of the row stays in place.
                    row.Cells[this.mVersionNumberColumn].Value = (object)("Error: " + ex.Message);
                }
                return row;
            }
            catch (Exception ex)
            {
                // If the row cannot be added or filled, a message box is shown and null is
                // returned.
                MessageBox.Show("Failed to Display Module " + DemoDevice.PartNumber + ":\n" + ex.Message, "Error in Display", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return (DataGridViewRow)null;
            }
        }

        private DataGridViewComboBoxCell CreateComboBox(List<string> VersionNumbers, out string Type, out bool isComboBox)
        {
            DataGridViewComboBoxCell comboboxCell = new DataGridViewComboBoxCell();
            Type = "";
            isComboBox = true;
            //only 1 version - just show text
            if (VersionNumbers.Count == 1)
            {
                isComboBox = false;
                Type = VersionNumbers[0];
            }
            else
            {
                List<string> stringList = new List<string>();
                foreach (string compare in VersionNumbers)
                    stringList.Add(compare);
                // For an empty version list, a message is shown and null is returned, with
                // isComboBox still true and Type still empty.
                if (stringList.Count == 0)
                {
                    MessageBox.Show("Failed to load available version numbers", "List Error");
                    return (DataGridViewComboBoxCell)null;
                }
                // The drop-down lists a copy of the versions and starts on the first one.
                comboboxCell.DataSource = (object)stringList;
                Type = stringList[0];
            }
            return comboboxCell;
        }

        private void SetInitialWidth(DataGridViewColumn Column)
        {
            // Hidden columns keep their width; ResizeDeviceColumns also leaves them out of the
            // leftover sum.
            if (!Column.Visible)
                return;
            int Index = Column.Index;
            this.mGrid.AutoResizeColumn(Index, DataGridViewAutoSizeColumnMode.AllCells);
        }

        private void RecordListState()
        {
            this.mSelectedDevices.Clear();
            foreach (DataGridViewRow selectedRow in (BaseCollection)this.mGrid.SelectedRows)
                this.mSelectedDevices.Add(this.DeviceForRow(selectedRow.Index));
        }

        private void RestoreListState()
        {
            // Any selection the grid made while rows were added is dropped, so only the remembered
            // devices end up selected.
            this.mGrid.ClearSelection();
            foreach (AttachedDemoDevice Device in this.mSelectedDevices)
            {
                DataGridViewRow dataGridViewRow = this.RowForDevice(Device);
                if (dataGridViewRow != null)
                    dataGridViewRow.Selected = true;
            }
        }

        public int Count
        {
            get
            {
                if (this.mDemoDeviceList == null)
                    return 0;
                return this.mDemoDeviceList.Length;
            }
        }

        /// <summary>
        /// Matches RefreshGrid so Invoke can rerun it on the UI thread.
        /// </summary>
        private delegate void RefreshGridDelegate(AttachedDemoDevice[] DemoDeviceList);
    }
}
