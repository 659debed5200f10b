using System;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using Renmeza.Torridon.Devices;

namespace Renmeza.Torridon.ModuleSelector
{
    /// <summary>
    /// Form showing the General Properties for a module.
    /// The data properties and gridview properties are set to be the same as the ConnectedModuleListBox
    /// The reason for doing it this way is so that they have a consistent look for future development.
    /// </summary>
    public class DeviceProperties : Form
    {
        private VisualStyleRenderer Renderer;
        private System.ComponentModel.IContainer components;
        private DataGridView listProperties;
        private DataGridViewTextBoxColumn colTitle;
        private DataGridViewTextBoxColumn colValue;

        /// <summary>
        /// Program Constructor
        /// </summary>
        public DeviceProperties(DeviceIdentity Identity, string IpAddress, string MacAddress)
        {
            InitializeComponent();

            listProperties.Rows.Add("Serial#", DisplayData(Identity.PrimarySerialNumber));
            // Empty rows are blank spacer lines between groups. They still count toward the height
            // that ScreenContentTotalHeight adds up.
            listProperties.Rows.Add();
            listProperties.Rows.Add("Part#", DisplayData(Identity.PartNumber));
            listProperties.Rows.Add();
            listProperties.Rows.Add("Enclosure#", DisplayData(Identity.EnclosureSerialNumber));
            listProperties.Rows.Add();
            listProperties.Rows.Add("Enclosure Position", DisplayData(Identity.EnclosurePosition));
            listProperties.Rows.Add();
            listProperties.Rows.Add("Name", DisplayData(Identity.Name));
            listProperties.Rows.Add();
            listProperties.Rows.Add("Family", DisplayData(Identity.Family));
            listProperties.Rows.Add();
            // Group header row with an empty value. Its sub-rows are indented with leading spaces
            // in the title column.
            listProperties.Rows.Add("Processor:", "");
            listProperties.Rows.Add("    Number", DisplayData(Identity.FirmwareNumber));
            listProperties.Rows.Add("    Version", DisplayData(Identity.FirmwareVer.ToString()));
            listProperties.Rows.Add();

            // Only the first entry is checked. If it has a number, every entry is listed, and a
            // later entry with a null number shows "N/A" through DisplayData. An empty list or a
            // null first number gives a single "FPGA: N/A" row.
            if (Identity.FpgaNumbers.Count > 0 && Identity.FpgaNumbers[0].FpgaNumber != null)
            {
                listProperties.Rows.Add("FPGA:", "");
                foreach (Renmeza.Torridon.Devices.FpgaIdentity FpgaID in Identity.FpgaNumbers)
                {
                    listProperties.Rows.Add("    Number", DisplayData(FpgaID.FpgaNumber));
                    listProperties.Rows.Add("    Version", DisplayData(FpgaID.FpgaVersion.ToString()));
                }
            }
            else
            {
                listProperties.Rows.Add("FPGA:", "N/A");
            }
            listProperties.Rows.Add();

            // A non-null but blank bootloader number still gets the sub-rows, with "N/A" as the
            // number.
            if (Identity.BootloaderNumber != null)
            {
                listProperties.Rows.Add("Bootloader:", "");
                listProperties.Rows.Add("    Number", DisplayData(Identity.BootloaderNumber));
                listProperties.Rows.Add("    Version", DisplayData(Identity.BootloaderVer.ToString()));
            }
            else
            {
                listProperties.Rows.Add("Bootloader:", "N/A");
            }
            listProperties.Rows.Add();
            listProperties.Rows.Add("IP Address", DisplayData(IpAddress));
            listProperties.Rows.Add();
            listProperties.Rows.Add("NetBIOS Name", DisplayData(Identity.NetBios));

            // The title is set here, before Load, because TotalTitleBarWidth measures this.Text to
            // size the form.
            if (Identity.PartOfMultiDeviceEnclosure)
            {
                this.Text = Identity.EnclosureSerialNumber + "-" + Identity.EnclosurePosition + " Details";
            }
            else if (Identity.PartOfSingleDeviceEnclosure)
            {
                this.Text = Identity.EnclosureSerialNumber + " Details";
            }
            else
            {
                this.Text = Identity.PrimarySerialNumber + " Details";
            }
        }
        #region Methods
        //Methods called by this Form

        /// <summary>
        /// Resizes the Form
        /// </summary>
        private void DeviceProperties_Load(object sender, EventArgs e)
        {
            // Leaves no row marked as selected when the window opens, since selected rows are what
            // the snapshot code copies.
            if (listProperties.CurrentRow != null)
            {
                listProperties.CurrentRow.Selected = false;
            }
            Application.DoEvents();

            int width = ScreenContentTotalWidth();  //Gets the width needed to display the content on this screen
            int height = ScreenContentTotalHeight();    //Gets the height needed to display the content on this screen
            int titleBarWidth = TotalTitleBarWidth();   //Gets the width needed to display the title bar on this screen

            //Sets The Size of the gridview to the perfect size to display the data
            listProperties.Size = new Size(width, height);

            // The form can only shrink toward the content size, never grow past its designer size.
            // It is then widened to fit the title. Example: content 300 wide, title 380 gives 380.
            // MinimumSize still keeps the width at 350 or more.
            int formHeight = this.Height;
            int formWidth = this.Width;

            if (formHeight > height)
            {
                formHeight = height;
            }
            if (formWidth > width)
            {
                formWidth = width;
            }
            if (formWidth < titleBarWidth)
            {
                formWidth = titleBarWidth;
            }

            //Sets the form to be the perfect size for the gridview.
            this.Size = new Size(formWidth, formHeight);
        }

        /// <summary>
        /// Gets the width needed to display the content of the datagridview
        /// Those items in the gridview seem too close, so i've added some padding all of the place to make it look better
        /// </summary>
        /// <returns>Returns the width needed for this form to properly display the content in the data grid</returns>
        private int ScreenContentTotalWidth()
        {
            // Any exception returns 0.
            int width = 0;

            try
            {
                // Example: columns of 120 and 200 give 6 + 320 + 24 = 350.
                width = 6;  //Padding around the table
                foreach (DataGridViewColumn e in listProperties.Columns)
                {
                    width += e.Width;   //+= width of each column
                }
                width += (24);  //Extra width padding
            }
            catch (Exception e)
            {
                width = 0;
            }

            return width;
        }

        /// <summary>
        /// Gets the height needed to display the content of the datagridview
        /// </summary>
        /// <returns>Returns the height needed for this form to properly display the content in the data grid</returns>
        private int ScreenContentTotalHeight()
        {
            // Any exception returns 0.
            int height = 0;

            try
            {
                // Example: 20 rows of 22 px give 6 + 440 + 24 = 470. Spacer rows are included.
                height = 6; //Padding around the table
                foreach (DataGridViewRow e in listProperties.Rows)
                {
                    height += e.Height; //+= height of each row
                }
                height += (6 * 4);    //Extra height from the padding for lists
            }
            catch (Exception e)
            {
                height = 0;
            }

            return height;
        }

        /// <summary>
        /// Gets the width needed for the title bar to display everything on this screen
        /// </summary>
        /// <returns>Returns the width needed to display the title of this form</returns>
        private int TotalTitleBarWidth()
        {
            // On any exception, the width added up so far is returned.
            int totalLength = 0;
            try
            {
                Graphics graphics = this.CreateGraphics();
                totalLength += TextRenderer.MeasureText(this.Text, SystemFonts.CaptionFont).Width;    //Width needed for the title text

                //minimize width
                if (SetRenderer(VisualStyleElement.Window.CloseButton.Normal))
                {
                    // The close button's width times three stands in for all three caption
                    // buttons.
                    totalLength += (Renderer.GetPartSize(graphics, ThemeSizeType.True).Width * 3);
                }
                //icon width
                if (ShowIcon == true)
                {
                    totalLength += Icon.Width;
                }
                if (SetRenderer(VisualStyleElement.Window.FrameLeft.Active))
                {
                    totalLength += (Renderer.GetPartSize(graphics, ThemeSizeType.True).Width * 2);  //Left & right border width
                }
            }
            catch (Exception ex)
            {
            }
            return totalLength;
        }

        /// <summary>
        /// One renderer is shared. The first defined element creates it, and later calls repoint
        /// it. Callers add a part's size only when this returns true.
        /// </summary>
        private bool SetRenderer(VisualStyleElement element)
        {
            bool isDefined = VisualStyleRenderer.IsElementDefined(element);   //Is the colour theme title defined?
            if (isDefined == true && Renderer == null)
            {
                Renderer = new VisualStyleRenderer(element);
                return isDefined;
            }
            Renderer.SetParameters(element);
            return isDefined;
        }

        /// <summary>
        /// Null, empty or whitespace-only values become "N/A". Other values are returned untrimmed.
        /// </summary>
        private string DisplayData(string Value)
        {
            if (Value == null || Value.Trim() == "")
            {
                return "N/A";
            }
            return Value;
        }

        #endregion
        #region User Interface Events
        //UI events on this form

        /// <summary>
        /// Clears the datagridview selection
        /// </summary>
        private void DeviceProperties_MouseClick(object sender, MouseEventArgs e)
        {
            // Clicking the form background, outside the grid, clears the selection.
            listProperties.ClearSelection();
        }

        /// <summary>
        /// Clears the selected row if the user clicks outside the datagridview
        /// This is because there is snapshot code in core that copies any rows that are marked as selected and outputs them to CSV
        /// </summary>
        private void listProperties_MouseClick(object sender, MouseEventArgs e)
        {
            //Gets the width of all the columns added together
            int width = 0;
            int height = 0;

            //Width
            foreach (DataGridViewColumn column in listProperties.Columns)
            {
                width += column.Width;
            }

            //width of all the rows added together
            foreach (DataGridViewRow row in listProperties.Rows)
            {
                height += row.Height;
            }

            //if the user clicks outside of the table, mark the rows as unselected
            if (e.X > width || e.Y > height)
            {
                listProperties.ClearSelection();
            }
        }
        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Columns and rows auto-size to their cells and scrollbars are off, so Load must size the
        /// grid to show every row. The designer column widths of 5 are replaced by the auto-size.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DeviceProperties));
            listProperties = new DataGridView();
            colTitle = new DataGridViewTextBoxColumn();
            colValue = new DataGridViewTextBoxColumn();
            ((System.ComponentModel.ISupportInitialize)listProperties).BeginInit();
            this.SuspendLayout();

            listProperties.AllowUserToAddRows = false;
            listProperties.AllowUserToDeleteRows = false;
            listProperties.AllowUserToResizeColumns = false;
            listProperties.AllowUserToResizeRows = false;
            listProperties.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCells;
            listProperties.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.AllCells;
            listProperties.BackgroundColor = Color.White;
            listProperties.BorderStyle = BorderStyle.None;
            listProperties.CellBorderStyle = DataGridViewCellBorderStyle.None;
            listProperties.ClipboardCopyMode = DataGridViewClipboardCopyMode.EnableWithoutHeaderText;
            listProperties.ColumnHeadersBorderStyle = DataGridViewHeaderBorderStyle.None;
            listProperties.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            listProperties.ColumnHeadersVisible = false;
            listProperties.Columns.AddRange(new DataGridViewColumn[] { colTitle, colValue });
            listProperties.EditMode = DataGridViewEditMode.EditProgrammatically;
            listProperties.GridColor = Color.White;
            listProperties.Location = new Point(12, 12);
            listProperties.Name = "listProperties";
            listProperties.RowHeadersBorderStyle = DataGridViewHeaderBorderStyle.None;
            listProperties.RowHeadersVisible = false;
            listProperties.RowHeadersWidthSizeMode = DataGridViewRowHeadersWidthSizeMode.DisableResizing;
            listProperties.ScrollBars = ScrollBars.None;
            listProperties.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            listProperties.ShowCellErrors = false;
            listProperties.ShowCellToolTips = false;
            listProperties.ShowEditingIcon = false;
            listProperties.ShowRowErrors = false;
            listProperties.Size = new Size(554, 442);
            listProperties.TabIndex = 0;
            listProperties.MouseClick += new MouseEventHandler(listProperties_MouseClick);

            colTitle.AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
            colTitle.Frozen = true;
            colTitle.HeaderText = "Column1";
            colTitle.Name = "colTitle";
            colTitle.Resizable = DataGridViewTriState.False;
            colTitle.SortMode = DataGridViewColumnSortMode.NotSortable;
            colTitle.Width = 5;

            colValue.AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
            colValue.Frozen = true;
            colValue.HeaderText = "Column1";
            colValue.Name = "colValue";
            colValue.Resizable = DataGridViewTriState.False;
            colValue.SortMode = DataGridViewColumnSortMode.NotSortable;
            colValue.Width = 5;

            this.AutoScaleDimensions = new SizeF(6F, 14F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.AutoSize = true;
            this.BackColor = Color.White;
            this.ClientSize = new Size(578, 465);
            this.Controls.Add(listProperties);
            this.Font = new Font("Arial", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.MinimumSize = new Size(350, 0);
            this.Name = "DeviceProperties";
            this.Load += new EventHandler(DeviceProperties_Load);
            this.MouseClick += new MouseEventHandler(DeviceProperties_MouseClick);
            ((System.ComponentModel.ISupportInitialize)listProperties).EndInit();
            this.ResumeLayout(false);
        }
    }
}
