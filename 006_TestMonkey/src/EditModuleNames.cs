/*
 * Edits a list of module aliases, each keyed by serial number, stored in the ModuleNames setting
 * as one "Serial=Name,Serial=Name" string. On load the saved string is parsed through
 * CSV.ParseCsvSettingString into grid rows, and the connected module's serial is added if it is
 * missing. Save rebuilds the whole string from the grid and persists it only when no alias holds a
 * separator character. The static GetName reads the same setting to look up one alias without
 * opening the form.
 */
using Renmeza.Support;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace TestMonkey
{
    public class EditModuleNames : Form
    {
        /// <summary>
        /// Object to contain the serial number of the currently attached module, 
        /// or null if there is no current module.
        /// </summary>
        private string mCurrModuleSerial;

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.DataGridView gridNames;
        private System.Windows.Forms.DataGridViewTextBoxColumn colPrimarySerial;
        private System.Windows.Forms.DataGridViewTextBoxColumn colAlias;
        private System.Windows.Forms.Button bSave;
        private System.Windows.Forms.Button bCancel;
        private System.Windows.Forms.Button bDelete;

        public EditModuleNames(string CurrentModuleSerial)
        {
            InitializeComponent();
            mCurrModuleSerial = CurrentModuleSerial;
        }

        private void EditModuleNames_Load(object sender, EventArgs e)
        {
            string moduleNames;
            List<CSV.StringSetting> nameList;
            int currentModuleFound = -1;

            // Clear current values incase the form is reopened, we don't want to double them up!
            gridNames.Rows.Clear();

            // Get the saved values
            moduleNames = Properties.Settings.Default.ModuleNames;

            // Populate grid from saved names
            if (moduleNames != null)
            {
                nameList = CSV.ParseCsvSettingString(moduleNames);
                if ((nameList != null) && (nameList.Count > 0))
                {
                    // Populate data grid with saved values
                    foreach (CSV.StringSetting ss in nameList)
                        gridNames.Rows.Add(ss.Setting, ss.Value);
                }
            }

            // With no current serial the user is only warned; the saved rows stay editable. The
            // loop records the last matching row, but only whether any match was found (-1 or not)
            // is used afterwards.
            if (mCurrModuleSerial != null)
            {
                // Make sure the grid is populated with the current module
                for (int i = 0; i < gridNames.Rows.Count; i++)
                {
                    if (gridNames[0, i].Value.ToString() == mCurrModuleSerial)
                        currentModuleFound = i;
                }

                // If the current module wasn't found in the grid then add it.
                if (currentModuleFound == -1)
                    gridNames.Rows.Add(mCurrModuleSerial, "Current Module");
            }
            else
            {
                MessageBox.Show("A Serial Numbered module must be connected before you can name it!", "No Current Module", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        private void bCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void bSave_Click(object sender, EventArgs e)
        {
            string Serial = "";
            string Name = "";
            string ModuleNames = "";
            bool InvalidCell = false;

            // Each row adds "Serial=Name", and a comma goes after every row but the last. For
            // example, rows ("1234", "Bench") and ("5678", "Spare") give "1234=Bench,5678=Spare".
            for (int i = 0; i < gridNames.Rows.Count; i++)
            {
                // Create a string set containing key and value
                Serial = gridNames[0, i].Value.ToString();
                Name = gridNames[1, i].Value.ToString();
                // A quote, comma or equals sign in an alias would clash with the "Serial=Name,"
                // layout when the string is parsed again, so the cell is flagged instead.
                if(Name.LastIndexOfAny(new char[] {'"', ',', '='}) != -1)
                {
                    gridNames[1, i].Style.BackColor = System.Drawing.Color.LightSalmon; //Red
                    gridNames[1, i].ErrorText = "Name contains invalid special characters!";
                    InvalidCell = true;
                    // Checking continues past a bad row so that every invalid alias is highlighted
                    // in one pass, not just the first.
                    continue;
                }
                else
                {
                    // This clears any highlight left from an earlier failed save once the alias
                    // has been corrected.
                    gridNames[1, i].Style.BackColor = System.Drawing.Color.White;
                    gridNames[1, i].ErrorText = null;
                }

                // Append the string.
                ModuleNames += Serial + "=" + Name;

                // Prepare to write next pair
                if (i < (gridNames.Rows.Count - 1))
                    ModuleNames += ",";
            }

            // If any alias was rejected, nothing is saved and the form stays open so the flagged
            // cells can be edited.
            if (!InvalidCell)
            {
                // Save the ModuleNames string
                Properties.Settings.Default.ModuleNames = ModuleNames;
                Properties.Settings.Default.Save();

                //close the form.
                this.Close();
            }
        }

        // Function to be used by external applications to get the Alias for a Module Serial
        public static string GetName(string SerialNumber)
        {
            // Returns null when the setting is empty, unparsed or has no matching serial. The
            // first matching pair wins. A leading "QTL" is removed only at index 0, so "QTL1234"
            // is looked up as "1234".
            string ModuleNames = Properties.Settings.Default.ModuleNames;
            string ModuleName = null;
            List<CSV.StringSetting> List;


            //Strip the "QTL" part of the serial if it exists, 
            //because this may not be present on the customer-report generation page for legacy reasons.
            if (SerialNumber.IndexOf("QTL") == 0)
                SerialNumber = SerialNumber.Substring(3);

            if (ModuleNames != null)
            {
                List = Renmeza.Support.CSV.ParseCsvSettingString(ModuleNames);
                if ((List != null) && (List.Count > 0))
                {
                    foreach (CSV.StringSetting s in List)
                    {
                        if (s.Setting == SerialNumber)
                        {
                            ModuleName = s.Value;
                            break;
                        }
                    }
                }
            }
            return ModuleName;
        }

        /// <summary>
        /// The grid uses full-row selection, so this removes whole pairs. The removal only reaches
        /// the setting when Save succeeds.
        /// </summary>
        private void bDelete_Click(object sender, EventArgs e)
        {
            foreach (DataGridViewRow Row in gridNames.SelectedRows)
                gridNames.Rows.Remove(Row);
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Users cannot add or delete rows in the grid itself. Rows come only from Load and the
        /// Delete button, and the serial column is read-only, so only aliases can be edited.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EditModuleNames));
            this.gridNames = new System.Windows.Forms.DataGridView();
            this.colPrimarySerial = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colAlias = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.bSave = new System.Windows.Forms.Button();
            this.bCancel = new System.Windows.Forms.Button();
            this.bDelete = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.gridNames)).BeginInit();
            this.SuspendLayout();
            // 
            // gridNames
            // 
            this.gridNames.AllowUserToAddRows = false;
            this.gridNames.AllowUserToDeleteRows = false;
            this.gridNames.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.gridNames.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.gridNames.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.gridNames.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.colPrimarySerial,
            this.colAlias});
            this.gridNames.Location = new System.Drawing.Point(12, 12);
            this.gridNames.Name = "gridNames";
            this.gridNames.RowHeadersVisible = false;
            this.gridNames.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.gridNames.Size = new System.Drawing.Size(463, 169);
            this.gridNames.TabIndex = 0;
            // 
            // colPrimarySerial
            // 
            this.colPrimarySerial.HeaderText = "Serial Number";
            this.colPrimarySerial.Name = "colPrimarySerial";
            this.colPrimarySerial.ReadOnly = true;
            // 
            // colAlias
            // 
            this.colAlias.FillWeight = 300F;
            this.colAlias.HeaderText = "Alias";
            this.colAlias.Name = "colAlias";
            // 
            // bSave
            // 
            this.bSave.Location = new System.Drawing.Point(288, 199);
            this.bSave.Name = "bSave";
            this.bSave.Size = new System.Drawing.Size(75, 51);
            this.bSave.TabIndex = 1;
            this.bSave.Text = "Save";
            this.bSave.UseVisualStyleBackColor = true;
            this.bSave.Click += new System.EventHandler(this.bSave_Click);
            // 
            // bCancel
            // 
            this.bCancel.Location = new System.Drawing.Point(128, 199);
            this.bCancel.Name = "bCancel";
            this.bCancel.Size = new System.Drawing.Size(75, 51);
            this.bCancel.TabIndex = 2;
            this.bCancel.Text = "Cancel";
            this.bCancel.UseVisualStyleBackColor = true;
            this.bCancel.Click += new System.EventHandler(this.bCancel_Click);
            // 
            // bDelete
            // 
            this.bDelete.Location = new System.Drawing.Point(12, 187);
            this.bDelete.Name = "bDelete";
            this.bDelete.Size = new System.Drawing.Size(70, 37);
            this.bDelete.TabIndex = 3;
            this.bDelete.Text = "Delete Selected";
            this.bDelete.UseVisualStyleBackColor = true;
            this.bDelete.Click += new System.EventHandler(this.bDelete_Click);
            // 
            // EditModuleNames
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(487, 262);
            this.Controls.Add(this.bDelete);
            this.Controls.Add(this.bCancel);
            this.Controls.Add(this.bSave);
            this.Controls.Add(this.gridNames);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "EditModuleNames";
            this.Text = "Custom Module Names";
            this.Load += new System.EventHandler(this.EditModuleNames_Load);
            ((System.ComponentModel.ISupportInitialize)(this.gridNames)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
