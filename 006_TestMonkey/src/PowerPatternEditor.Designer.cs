namespace TestMonkey
{
    partial class PowerPatternEditor
    {
        private System.ComponentModel.IContainer components = null;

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PowerPatternEditor));
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.fileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.cmdSavePatterns = new System.Windows.Forms.ToolStripMenuItem();
            this.cmdLoadPatterns = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripSeparator();
            this.cmdCloseWindow = new System.Windows.Forms.ToolStripMenuItem();
            this.viewToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.cmdShowRepeats = new System.Windows.Forms.ToolStripMenuItem();
            this.label28 = new System.Windows.Forms.Label();
            this.label10 = new System.Windows.Forms.Label();
            this.numericRunCount = new System.Windows.Forms.NumericUpDown();
            this.comboRunMode = new System.Windows.Forms.ComboBox();
            this.bLoadPattern = new System.Windows.Forms.Button();
            this.bSyncPattern = new System.Windows.Forms.Button();
            this.tableLayoutPanel1 = new Renmeza.Torridon.Controls.BufferedLayoutPanel();
            this.tableLayoutPanel3 = new Renmeza.Torridon.Controls.BufferedLayoutPanel();
            this.lab5V = new System.Windows.Forms.Label();
            this.b5vClearAll = new System.Windows.Forms.Button();
            this.b5vDelPoint = new System.Windows.Forms.Button();
            this.b5vAddPoint = new System.Windows.Forms.Button();
            this.scopePattern12v = new PowerModuleScope();
            this.gridPattern12v = new System.Windows.Forms.DataGridView();
            this.dataGridViewTextBoxColumn1 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn2 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn3 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataGridViewCheckBoxColumn1 = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.gridPattern5v = new System.Windows.Forms.DataGridView();
            this.colIndex = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.col5vTime = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.col5vVolt = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.col5vInterp = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.tableLayoutPanel2 = new Renmeza.Torridon.Controls.BufferedLayoutPanel();
            this.b12vClearAll = new System.Windows.Forms.Button();
            this.b12vDelPoint = new System.Windows.Forms.Button();
            this.b12vAddPoint = new System.Windows.Forms.Button();
            this.lab12V = new System.Windows.Forms.Label();
            this.statusMessages = new System.Windows.Forms.StatusStrip();
            this.striplabelError = new System.Windows.Forms.ToolStripStatusLabel();
            this.menuStrip1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericRunCount)).BeginInit();
            this.tableLayoutPanel1.SuspendLayout();
            this.tableLayoutPanel3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridPattern12v)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridPattern5v)).BeginInit();
            this.tableLayoutPanel2.SuspendLayout();
            this.statusMessages.SuspendLayout();
            this.SuspendLayout();
            // 
            // menuStrip1
            // 
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fileToolStripMenuItem,
            this.viewToolStripMenuItem});
            this.menuStrip1.Location = new System.Drawing.Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new System.Drawing.Size(1105, 24);
            this.menuStrip1.TabIndex = 13;
            this.menuStrip1.Text = "menuStrip1";
            // 
            // fileToolStripMenuItem
            // 
            this.fileToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.cmdSavePatterns,
            this.cmdLoadPatterns,
            this.toolStripMenuItem1,
            this.cmdCloseWindow});
            this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
            this.fileToolStripMenuItem.Size = new System.Drawing.Size(37, 20);
            this.fileToolStripMenuItem.Text = "File";
            // 
            // cmdSavePatterns
            // 
            this.cmdSavePatterns.Name = "cmdSavePatterns";
            this.cmdSavePatterns.Size = new System.Drawing.Size(144, 22);
            this.cmdSavePatterns.Text = "Save Pattern";
            this.cmdSavePatterns.Click += new System.EventHandler(this.cmdSavePatterns_Click);
            // 
            // cmdLoadPatterns
            // 
            this.cmdLoadPatterns.Name = "cmdLoadPatterns";
            this.cmdLoadPatterns.Size = new System.Drawing.Size(144, 22);
            this.cmdLoadPatterns.Text = "Open Pattern";
            this.cmdLoadPatterns.Click += new System.EventHandler(this.cmdLoadPatterns_Click);
            // 
            // toolStripMenuItem1
            // 
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            this.toolStripMenuItem1.Size = new System.Drawing.Size(141, 6);
            // 
            // cmdCloseWindow
            // 
            this.cmdCloseWindow.Name = "cmdCloseWindow";
            this.cmdCloseWindow.Size = new System.Drawing.Size(144, 22);
            this.cmdCloseWindow.Text = "Done";
            this.cmdCloseWindow.Click += new System.EventHandler(this.cmoCloseWindow_Click);
            // 
            // viewToolStripMenuItem
            // 
            this.viewToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.cmdShowRepeats});
            this.viewToolStripMenuItem.Name = "viewToolStripMenuItem";
            this.viewToolStripMenuItem.Size = new System.Drawing.Size(44, 20);
            this.viewToolStripMenuItem.Text = "View";
            // 
            // cmdShowRepeats
            // 
            this.cmdShowRepeats.Checked = true;
            this.cmdShowRepeats.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cmdShowRepeats.Name = "cmdShowRepeats";
            this.cmdShowRepeats.Size = new System.Drawing.Size(188, 22);
            this.cmdShowRepeats.Text = "Show Pattern Repeats";
            this.cmdShowRepeats.Click += new System.EventHandler(this.cmdShowRepeats_Click);
            // 
            // label28
            // 
            this.label28.AutoSize = true;
            this.label28.Location = new System.Drawing.Point(141, 34);
            this.label28.Name = "label28";
            this.label28.Size = new System.Drawing.Size(73, 13);
            this.label28.TabIndex = 29;
            this.label28.Text = "Repeat Count";
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Location = new System.Drawing.Point(4, 34);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(109, 13);
            this.label10.TabIndex = 28;
            this.label10.Text = "Pattern Repeat Mode";
            // 
            // numericRunCount
            // 
            this.numericRunCount.Location = new System.Drawing.Point(144, 50);
            this.numericRunCount.Maximum = new decimal(new int[] {
            65535,
            0,
            0,
            0});
            this.numericRunCount.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numericRunCount.Name = "numericRunCount";
            this.numericRunCount.Size = new System.Drawing.Size(93, 20);
            this.numericRunCount.TabIndex = 27;
            this.numericRunCount.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numericRunCount.ValueChanged += new System.EventHandler(this.numericRunCount_ValueChanged);
            // 
            // comboRunMode
            // 
            this.comboRunMode.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboRunMode.FormattingEnabled = true;
            this.comboRunMode.Items.AddRange(new object[] {
            "ONCE",
            "COUNT",
            "CYCLE"});
            this.comboRunMode.Location = new System.Drawing.Point(7, 49);
            this.comboRunMode.Name = "comboRunMode";
            this.comboRunMode.Size = new System.Drawing.Size(99, 21);
            this.comboRunMode.TabIndex = 26;
            this.comboRunMode.SelectedIndexChanged += new System.EventHandler(this.comboRunMode_SelectedIndexChanged);
            // 
            // bLoadPattern
            // 
            this.bLoadPattern.Location = new System.Drawing.Point(260, 48);
            this.bLoadPattern.Name = "bLoadPattern";
            this.bLoadPattern.Size = new System.Drawing.Size(75, 23);
            this.bLoadPattern.Text = "Load";
            this.bLoadPattern.Click += new System.EventHandler(this.bLoadPattern_Click);
            // 
            // bSyncPattern
            // 
            this.bSyncPattern.Location = new System.Drawing.Point(341, 48);
            this.bSyncPattern.Name = "bSyncPattern";
            this.bSyncPattern.Size = new System.Drawing.Size(75, 23);
            this.bSyncPattern.Text = "Sync";
            this.bSyncPattern.Click += new System.EventHandler(this.bSyncPattern_Click);
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tableLayoutPanel1.ColumnCount = 3;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 58.46614F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 41.53386F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 153F));
            this.tableLayoutPanel1.Controls.Add(this.tableLayoutPanel3, 2, 1);
            this.tableLayoutPanel1.Controls.Add(this.scopePattern12v, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.gridPattern12v, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this.gridPattern5v, 1, 1);
            this.tableLayoutPanel1.Controls.Add(this.tableLayoutPanel2, 2, 0);
            this.tableLayoutPanel1.Controls.Add(this.statusMessages, 0, 2);
            this.tableLayoutPanel1.Location = new System.Drawing.Point(2, 77);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 3;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(1091, 520);
            this.tableLayoutPanel1.TabIndex = 11;
            // 
            // tableLayoutPanel3
            // 
            this.tableLayoutPanel3.ColumnCount = 1;
            this.tableLayoutPanel3.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel3.Controls.Add(this.lab5V, 0, 0);
            this.tableLayoutPanel3.Controls.Add(this.b5vClearAll, 0, 3);
            this.tableLayoutPanel3.Controls.Add(this.b5vDelPoint, 0, 2);
            this.tableLayoutPanel3.Controls.Add(this.b5vAddPoint, 0, 1);
            this.tableLayoutPanel3.Location = new System.Drawing.Point(940, 253);
            this.tableLayoutPanel3.Name = "tableLayoutPanel3";
            this.tableLayoutPanel3.RowCount = 4;
            this.tableLayoutPanel3.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 25F));
            this.tableLayoutPanel3.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 25F));
            this.tableLayoutPanel3.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 25F));
            this.tableLayoutPanel3.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 25F));
            this.tableLayoutPanel3.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tableLayoutPanel3.Size = new System.Drawing.Size(58, 150);
            this.tableLayoutPanel3.TabIndex = 6;
            // 
            // lab5V
            // 
            this.lab5V.AutoSize = true;
            this.lab5V.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.lab5V.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lab5V.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lab5V.ForeColor = System.Drawing.Color.Red;
            this.lab5V.Location = new System.Drawing.Point(3, 0);
            this.lab5V.Name = "lab5V";
            this.lab5V.Size = new System.Drawing.Size(52, 37);
            this.lab5V.TabIndex = 11;
            this.lab5V.Text = "5V";
            this.lab5V.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // b5vClearAll
            // 
            this.b5vClearAll.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.b5vClearAll.Location = new System.Drawing.Point(4, 115);
            this.b5vClearAll.Name = "b5vClearAll";
            this.b5vClearAll.Size = new System.Drawing.Size(51, 31);
            this.b5vClearAll.TabIndex = 10;
            this.b5vClearAll.Text = "Clear";
            this.b5vClearAll.UseVisualStyleBackColor = true;
            this.b5vClearAll.Click += new System.EventHandler(this.bClear5v_Click);
            // 
            // b5vDelPoint
            // 
            this.b5vDelPoint.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.b5vDelPoint.Location = new System.Drawing.Point(4, 77);
            this.b5vDelPoint.Name = "b5vDelPoint";
            this.b5vDelPoint.Size = new System.Drawing.Size(51, 31);
            this.b5vDelPoint.TabIndex = 8;
            this.b5vDelPoint.Text = "Delete";
            this.b5vDelPoint.UseVisualStyleBackColor = true;
            this.b5vDelPoint.Click += new System.EventHandler(this.b5vDelPoint_Click);
            // 
            // b5vAddPoint
            // 
            this.b5vAddPoint.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.b5vAddPoint.Location = new System.Drawing.Point(4, 40);
            this.b5vAddPoint.Name = "b5vAddPoint";
            this.b5vAddPoint.Size = new System.Drawing.Size(51, 31);
            this.b5vAddPoint.TabIndex = 7;
            this.b5vAddPoint.Text = "Add";
            this.b5vAddPoint.UseVisualStyleBackColor = true;
            this.b5vAddPoint.Click += new System.EventHandler(this.b5vAddPoint_Click);
            // 
            // scopePattern12v
            // 
            this.scopePattern12v.AutoSize = true;
            this.scopePattern12v.BackImage = global::TestMonkey.Properties.Resources.RenmezaLogo_Dim;
            this.scopePattern12v.Dock = System.Windows.Forms.DockStyle.Fill;
            this.scopePattern12v.Location = new System.Drawing.Point(4, 4);
            this.scopePattern12v.Margin = new System.Windows.Forms.Padding(4);
            this.scopePattern12v.Name = "scopePattern12v";
            this.scopePattern12v.RepeatCount = 2;
            this.tableLayoutPanel1.SetRowSpan(this.scopePattern12v, 2);
            this.scopePattern12v.ShowControls = true;
            this.scopePattern12v.Size = new System.Drawing.Size(540, 492);
            this.scopePattern12v.TabIndex = 3;
            this.scopePattern12v.YAxisDisplayMax = 15000;
            // 
            // gridPattern12v
            // 
            this.gridPattern12v.AllowUserToAddRows = false;
            this.gridPattern12v.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.gridPattern12v.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.gridPattern12v.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.dataGridViewTextBoxColumn1,
            this.dataGridViewTextBoxColumn2,
            this.dataGridViewTextBoxColumn3,
            this.dataGridViewCheckBoxColumn1});
            this.gridPattern12v.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridPattern12v.Location = new System.Drawing.Point(551, 3);
            this.gridPattern12v.Name = "gridPattern12v";
            this.gridPattern12v.RowTemplate.Height = 24;
            this.gridPattern12v.Size = new System.Drawing.Size(383, 244);
            this.gridPattern12v.TabIndex = 2;
            this.gridPattern12v.CellValidating += new System.Windows.Forms.DataGridViewCellValidatingEventHandler(this.gridPattern12v_CellValidating);
            this.gridPattern12v.CellValueChanged += new System.Windows.Forms.DataGridViewCellEventHandler(this.gridPattern12v_CellValueChanged);
            this.gridPattern12v.CurrentCellDirtyStateChanged += new System.EventHandler(this.gridPattern12v_CurrentCellDirtyStateChanged);
            this.gridPattern12v.RowsAdded += new System.Windows.Forms.DataGridViewRowsAddedEventHandler(this.gridPattern12v_RowsAdded);
            this.gridPattern12v.RowsRemoved += new System.Windows.Forms.DataGridViewRowsRemovedEventHandler(this.gridPattern12v_RowsRemoved);
            // 
            // dataGridViewTextBoxColumn1
            // 
            this.dataGridViewTextBoxColumn1.HeaderText = "#";
            this.dataGridViewTextBoxColumn1.Name = "dataGridViewTextBoxColumn1";
            this.dataGridViewTextBoxColumn1.ReadOnly = true;
            // 
            // dataGridViewTextBoxColumn2
            // 
            this.dataGridViewTextBoxColumn2.HeaderText = "Time";
            this.dataGridViewTextBoxColumn2.Name = "dataGridViewTextBoxColumn2";
            // 
            // dataGridViewTextBoxColumn3
            // 
            this.dataGridViewTextBoxColumn3.HeaderText = "Voltage (mV)";
            this.dataGridViewTextBoxColumn3.Name = "dataGridViewTextBoxColumn3";
            // 
            // dataGridViewCheckBoxColumn1
            // 
            this.dataGridViewCheckBoxColumn1.HeaderText = "Interpolate?";
            this.dataGridViewCheckBoxColumn1.Name = "dataGridViewCheckBoxColumn1";
            // 
            // gridPattern5v
            // 
            this.gridPattern5v.AllowUserToAddRows = false;
            this.gridPattern5v.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.gridPattern5v.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.gridPattern5v.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.colIndex,
            this.col5vTime,
            this.col5vVolt,
            this.col5vInterp});
            this.gridPattern5v.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridPattern5v.Location = new System.Drawing.Point(551, 253);
            this.gridPattern5v.Name = "gridPattern5v";
            this.gridPattern5v.RowTemplate.Height = 24;
            this.gridPattern5v.Size = new System.Drawing.Size(383, 244);
            this.gridPattern5v.TabIndex = 0;
            this.gridPattern5v.CellValidating += new System.Windows.Forms.DataGridViewCellValidatingEventHandler(this.gridPatterns_CellValidating);
            this.gridPattern5v.CellValueChanged += new System.Windows.Forms.DataGridViewCellEventHandler(this.gridPatterns_CellValueChanged);
            this.gridPattern5v.CurrentCellDirtyStateChanged += new System.EventHandler(this.gridPatterns_CurrentCellDirtyStateChanged);
            this.gridPattern5v.RowsAdded += new System.Windows.Forms.DataGridViewRowsAddedEventHandler(this.gridPatterns_RowsAdded);
            this.gridPattern5v.RowsRemoved += new System.Windows.Forms.DataGridViewRowsRemovedEventHandler(this.gridPatterns_RowsRemoved);
            // 
            // colIndex
            // 
            this.colIndex.HeaderText = "#";
            this.colIndex.Name = "colIndex";
            this.colIndex.ReadOnly = true;
            // 
            // col5vTime
            // 
            this.col5vTime.HeaderText = "Time";
            this.col5vTime.Name = "col5vTime";
            // 
            // col5vVolt
            // 
            this.col5vVolt.HeaderText = "Voltage (mV)";
            this.col5vVolt.Name = "col5vVolt";
            // 
            // col5vInterp
            // 
            this.col5vInterp.HeaderText = "Interpolate?";
            this.col5vInterp.Name = "col5vInterp";
            // 
            // tableLayoutPanel2
            // 
            this.tableLayoutPanel2.ColumnCount = 1;
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel2.Controls.Add(this.b12vClearAll, 0, 3);
            this.tableLayoutPanel2.Controls.Add(this.b12vDelPoint, 0, 2);
            this.tableLayoutPanel2.Controls.Add(this.b12vAddPoint, 0, 1);
            this.tableLayoutPanel2.Controls.Add(this.lab12V, 0, 0);
            this.tableLayoutPanel2.Location = new System.Drawing.Point(940, 3);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            this.tableLayoutPanel2.RowCount = 4;
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 25F));
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 25F));
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 25F));
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 25F));
            this.tableLayoutPanel2.Size = new System.Drawing.Size(58, 150);
            this.tableLayoutPanel2.TabIndex = 5;
            // 
            // b12vClearAll
            // 
            this.b12vClearAll.Dock = System.Windows.Forms.DockStyle.Fill;
            this.b12vClearAll.Location = new System.Drawing.Point(3, 114);
            this.b12vClearAll.Name = "b12vClearAll";
            this.b12vClearAll.Size = new System.Drawing.Size(52, 33);
            this.b12vClearAll.TabIndex = 9;
            this.b12vClearAll.Text = "Clear";
            this.b12vClearAll.UseVisualStyleBackColor = true;
            this.b12vClearAll.Click += new System.EventHandler(this.bClear12v_Click);
            // 
            // b12vDelPoint
            // 
            this.b12vDelPoint.Dock = System.Windows.Forms.DockStyle.Fill;
            this.b12vDelPoint.Location = new System.Drawing.Point(3, 77);
            this.b12vDelPoint.Name = "b12vDelPoint";
            this.b12vDelPoint.Size = new System.Drawing.Size(52, 31);
            this.b12vDelPoint.TabIndex = 6;
            this.b12vDelPoint.Text = "Delete";
            this.b12vDelPoint.UseVisualStyleBackColor = true;
            this.b12vDelPoint.Click += new System.EventHandler(this.b12vDelPoint_Click);
            // 
            // b12vAddPoint
            // 
            this.b12vAddPoint.Dock = System.Windows.Forms.DockStyle.Fill;
            this.b12vAddPoint.Location = new System.Drawing.Point(3, 40);
            this.b12vAddPoint.Name = "b12vAddPoint";
            this.b12vAddPoint.Size = new System.Drawing.Size(52, 31);
            this.b12vAddPoint.TabIndex = 5;
            this.b12vAddPoint.Text = "Add";
            this.b12vAddPoint.UseVisualStyleBackColor = true;
            this.b12vAddPoint.Click += new System.EventHandler(this.b12vAddPoint_Click);
            // 
            // lab12V
            // 
            this.lab12V.AutoSize = true;
            this.lab12V.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.lab12V.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lab12V.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lab12V.ForeColor = System.Drawing.Color.Blue;
            this.lab12V.Location = new System.Drawing.Point(3, 0);
            this.lab12V.Name = "lab12V";
            this.lab12V.Size = new System.Drawing.Size(52, 37);
            this.lab12V.TabIndex = 10;
            this.lab12V.Text = "12V";
            this.lab12V.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // statusMessages
            // 
            this.statusMessages.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.striplabelError});
            this.statusMessages.Location = new System.Drawing.Point(0, 500);
            this.statusMessages.Name = "statusMessages";
            this.statusMessages.Size = new System.Drawing.Size(548, 20);
            this.statusMessages.TabIndex = 7;
            this.statusMessages.Text = "No Errors";
            // 
            // striplabelError
            // 
            this.striplabelError.Name = "striplabelError";
            this.striplabelError.Size = new System.Drawing.Size(12, 15);
            this.striplabelError.Text = "-";
            // 
            // PowerPatternEditor
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(1105, 601);
            this.Controls.Add(this.label28);
            this.Controls.Add(this.label10);
            this.Controls.Add(this.numericRunCount);
            this.Controls.Add(this.comboRunMode);
            this.Controls.Add(this.bLoadPattern);
            this.Controls.Add(this.bSyncPattern);
            this.Controls.Add(this.tableLayoutPanel1);
            this.Controls.Add(this.menuStrip1);
            this.DoubleBuffered = true;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MinimumSize = new System.Drawing.Size(659, 413);
            this.Name = "PowerPatternEditor";
            this.Text = "Output Pattern Editor";
            this.Load += new System.EventHandler(this.PowerPatternEditor_Load);
            this.Resize += new System.EventHandler(this.PowerPatternEditor_Resize);
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericRunCount)).EndInit();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.tableLayoutPanel3.ResumeLayout(false);
            this.tableLayoutPanel3.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridPattern12v)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridPattern5v)).EndInit();
            this.tableLayoutPanel2.ResumeLayout(false);
            this.tableLayoutPanel2.PerformLayout();
            this.statusMessages.ResumeLayout(false);
            this.statusMessages.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.Windows.Forms.DataGridView gridPattern5v;
        private System.Windows.Forms.DataGridViewTextBoxColumn colIndex;
        private System.Windows.Forms.DataGridViewTextBoxColumn col5vTime;
        private System.Windows.Forms.DataGridViewTextBoxColumn col5vVolt;
        private System.Windows.Forms.DataGridViewCheckBoxColumn col5vInterp;
        private System.Windows.Forms.DataGridView gridPattern12v;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn1;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn2;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn3;
        private System.Windows.Forms.DataGridViewCheckBoxColumn dataGridViewCheckBoxColumn1;
        private PowerModuleScope scopePattern12v;
        private System.Windows.Forms.Button b12vAddPoint;
        private System.Windows.Forms.Button b12vDelPoint;
        private System.Windows.Forms.Button b5vAddPoint;
        private System.Windows.Forms.Button b5vDelPoint;
        private System.Windows.Forms.Button b12vClearAll;
        private System.Windows.Forms.Button b5vClearAll;
        private Renmeza.Torridon.Controls.BufferedLayoutPanel tableLayoutPanel1;
        private Renmeza.Torridon.Controls.BufferedLayoutPanel tableLayoutPanel3;
        private Renmeza.Torridon.Controls.BufferedLayoutPanel tableLayoutPanel2;
        private System.Windows.Forms.MenuStrip menuStrip1;
        private System.Windows.Forms.ToolStripMenuItem fileToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem cmdSavePatterns;
        private System.Windows.Forms.ToolStripMenuItem cmdLoadPatterns;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem cmdCloseWindow;
        private System.Windows.Forms.ToolStripMenuItem viewToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem cmdShowRepeats;
        private System.Windows.Forms.StatusStrip statusMessages;
        private System.Windows.Forms.ToolStripStatusLabel striplabelError;
        private System.Windows.Forms.Label label28;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.NumericUpDown numericRunCount;
        private System.Windows.Forms.ComboBox comboRunMode;
        private System.Windows.Forms.Button bLoadPattern;
        private System.Windows.Forms.Button bSyncPattern;
        private System.Windows.Forms.Label lab5V;
        private System.Windows.Forms.Label lab12V;
    }
}
