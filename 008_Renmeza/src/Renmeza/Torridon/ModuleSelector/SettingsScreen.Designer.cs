namespace Renmeza.Torridon.ModuleSelector
{
    partial class SettingsScreen
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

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

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SettingsScreen));
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle3 = new System.Windows.Forms.DataGridViewCellStyle();
            this.panelConnectionScreen = new System.Windows.Forms.Panel();
            this.cbUdpAllowed = new System.Windows.Forms.CheckBox();
            this.label7 = new System.Windows.Forms.Label();
            this.label8 = new System.Windows.Forms.Label();
            this.nudLanTimeout = new System.Windows.Forms.NumericUpDown();
            this.label5 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.nudSerialTimeout = new System.Windows.Forms.NumericUpDown();
            this.bConnectionPreferenceDecrease = new System.Windows.Forms.Button();
            this.bConnectionPreferenceIncrease = new System.Windows.Forms.Button();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.label4 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.labTimeout = new System.Windows.Forms.Label();
            this.nudUsbTimeout = new System.Windows.Forms.NumericUpDown();
            this.cbUdpBroadcastAllowed = new System.Windows.Forms.CheckBox();
            this.label1 = new System.Windows.Forms.Label();
            this.labEnableWarning = new System.Windows.Forms.Label();
            this.labEnableTitle = new System.Windows.Forms.Label();
            this.listConnectionPreference = new System.Windows.Forms.DataGridView();
            this.colType = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colListConnectionIndex = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.listConnectionTypes = new System.Windows.Forms.DataGridView();
            this.colConnType = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colState = new System.Windows.Forms.DataGridViewImageColumn();
            this.panelUpdateScreen = new System.Windows.Forms.Panel();
            this.cbDeviceUpdateCheck = new System.Windows.Forms.ComboBox();
            this.labDeviceUpdateFrequency = new System.Windows.Forms.Label();
            this.cbSoftwareUpdateCheck = new System.Windows.Forms.ComboBox();
            this.labSoftwareUpdateFrequency = new System.Windows.Forms.Label();
            this.bSave = new System.Windows.Forms.Button();
            this.bCancel = new System.Windows.Forms.Button();
            this.bRevert = new System.Windows.Forms.Button();
            this.bUpdates = new System.Windows.Forms.Button();
            this.bConnectionOption = new System.Windows.Forms.Button();
            this.bAliasSettings = new System.Windows.Forms.Button();
            this.panelAliasScreen = new System.Windows.Forms.Panel();
            this.bRemoveAlias = new System.Windows.Forms.Button();
            this.bAddAlias = new System.Windows.Forms.Button();
            this.label9 = new System.Windows.Forms.Label();
            this.listAliasSettings = new System.Windows.Forms.DataGridView();
            this.colSerialNumber = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ColSoftAlias = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.panelConnectionScreen.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudLanTimeout)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudSerialTimeout)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudUsbTimeout)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.listConnectionPreference)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.listConnectionTypes)).BeginInit();
            this.panelUpdateScreen.SuspendLayout();
            this.panelAliasScreen.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.listAliasSettings)).BeginInit();
            this.SuspendLayout();
            // 
            // panelConnectionScreen
            // 
            this.panelConnectionScreen.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panelConnectionScreen.AutoSize = true;
            this.panelConnectionScreen.BackColor = System.Drawing.Color.White;
            this.panelConnectionScreen.Controls.Add(this.cbUdpAllowed);
            this.panelConnectionScreen.Controls.Add(this.label7);
            this.panelConnectionScreen.Controls.Add(this.label8);
            this.panelConnectionScreen.Controls.Add(this.nudLanTimeout);
            this.panelConnectionScreen.Controls.Add(this.label5);
            this.panelConnectionScreen.Controls.Add(this.label6);
            this.panelConnectionScreen.Controls.Add(this.nudSerialTimeout);
            this.panelConnectionScreen.Controls.Add(this.bConnectionPreferenceDecrease);
            this.panelConnectionScreen.Controls.Add(this.bConnectionPreferenceIncrease);
            this.panelConnectionScreen.Controls.Add(this.pictureBox1);
            this.panelConnectionScreen.Controls.Add(this.label4);
            this.panelConnectionScreen.Controls.Add(this.label3);
            this.panelConnectionScreen.Controls.Add(this.label2);
            this.panelConnectionScreen.Controls.Add(this.labTimeout);
            this.panelConnectionScreen.Controls.Add(this.nudUsbTimeout);
            this.panelConnectionScreen.Controls.Add(this.cbUdpBroadcastAllowed);
            this.panelConnectionScreen.Controls.Add(this.label1);
            this.panelConnectionScreen.Controls.Add(this.labEnableWarning);
            this.panelConnectionScreen.Controls.Add(this.labEnableTitle);
            this.panelConnectionScreen.Controls.Add(this.listConnectionPreference);
            this.panelConnectionScreen.Controls.Add(this.listConnectionTypes);
            this.panelConnectionScreen.Location = new System.Drawing.Point(169, 13);
            this.panelConnectionScreen.Name = "panelConnectionScreen";
            this.panelConnectionScreen.Size = new System.Drawing.Size(535, 519);
            this.panelConnectionScreen.TabIndex = 1;
            // 
            // cbUdpAllowed
            // 
            this.cbUdpAllowed.AutoSize = true;
            this.cbUdpAllowed.Location = new System.Drawing.Point(23, 378);
            this.cbUdpAllowed.Name = "cbUdpAllowed";
            this.cbUdpAllowed.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.cbUdpAllowed.Size = new System.Drawing.Size(81, 18);
            this.cbUdpAllowed.TabIndex = 20;
            this.cbUdpAllowed.Text = "Enable UDP";
            this.cbUdpAllowed.UseVisualStyleBackColor = true;
            this.cbUdpAllowed.CheckedChanged += new System.EventHandler(this.cbUdpAllowed_CheckedChanged);
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(20, 485);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(252, 14);
            this.label7.TabIndex = 19;
            this.label7.Text = "Maximum time to wait for a response over Ethernet";
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(340, 484);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(22, 14);
            this.label8.TabIndex = 18;
            this.label8.Text = "mS";
            // 
            // nudLanTimeout
            // 
            this.nudLanTimeout.Location = new System.Drawing.Point(279, 482);
            this.nudLanTimeout.Maximum = new decimal(new int[] {
            -1,
            0,
            0,
            0});
            this.nudLanTimeout.Name = "nudLanTimeout";
            this.nudLanTimeout.Size = new System.Drawing.Size(59, 20);
            this.nudLanTimeout.TabIndex = 17;
            this.nudLanTimeout.ValueChanged += new System.EventHandler(this.nudTimeout_ValueChanged);
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(20, 462);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(239, 14);
            this.label5.TabIndex = 16;
            this.label5.Text = "Maximum time to wait for a response over Serial";
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(340, 461);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(22, 14);
            this.label6.TabIndex = 15;
            this.label6.Text = "mS";
            // 
            // nudSerialTimeout
            // 
            this.nudSerialTimeout.Location = new System.Drawing.Point(279, 459);
            this.nudSerialTimeout.Maximum = new decimal(new int[] {
            -1,
            0,
            0,
            0});
            this.nudSerialTimeout.Name = "nudSerialTimeout";
            this.nudSerialTimeout.Size = new System.Drawing.Size(59, 20);
            this.nudSerialTimeout.TabIndex = 14;
            this.nudSerialTimeout.ValueChanged += new System.EventHandler(this.nudTimeout_ValueChanged);
            // 
            // bConnectionPreferenceDecrease
            // 
            this.bConnectionPreferenceDecrease.BackgroundImage = global::Renmeza.Torridon.ModuleSelector.Resources.DoubleDownArrow;
            this.bConnectionPreferenceDecrease.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.bConnectionPreferenceDecrease.FlatAppearance.BorderColor = System.Drawing.Color.White;
            this.bConnectionPreferenceDecrease.FlatAppearance.BorderSize = 0;
            this.bConnectionPreferenceDecrease.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.bConnectionPreferenceDecrease.Location = new System.Drawing.Point(174, 283);
            this.bConnectionPreferenceDecrease.Name = "bConnectionPreferenceDecrease";
            this.bConnectionPreferenceDecrease.Size = new System.Drawing.Size(21, 68);
            this.bConnectionPreferenceDecrease.TabIndex = 3;
            this.bConnectionPreferenceDecrease.UseVisualStyleBackColor = true;
            this.bConnectionPreferenceDecrease.Click += new System.EventHandler(this.bConnectionPreferenceDecrease_Click);
            // 
            // bConnectionPreferenceIncrease
            // 
            this.bConnectionPreferenceIncrease.BackgroundImage = global::Renmeza.Torridon.ModuleSelector.Resources.DoubleUpArrow;
            this.bConnectionPreferenceIncrease.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.bConnectionPreferenceIncrease.FlatAppearance.BorderColor = System.Drawing.Color.White;
            this.bConnectionPreferenceIncrease.FlatAppearance.BorderSize = 0;
            this.bConnectionPreferenceIncrease.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.bConnectionPreferenceIncrease.Location = new System.Drawing.Point(174, 218);
            this.bConnectionPreferenceIncrease.Name = "bConnectionPreferenceIncrease";
            this.bConnectionPreferenceIncrease.Size = new System.Drawing.Size(21, 68);
            this.bConnectionPreferenceIncrease.TabIndex = 2;
            this.bConnectionPreferenceIncrease.UseVisualStyleBackColor = true;
            this.bConnectionPreferenceIncrease.Click += new System.EventHandler(this.bConnectionPreferenceIncrease_Click);
            // 
            // pictureBox1
            // 
            this.pictureBox1.BackgroundImage = global::Renmeza.Torridon.ModuleSelector.Resources.Preference;
            this.pictureBox1.Location = new System.Drawing.Point(203, 216);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(33, 136);
            this.pictureBox1.TabIndex = 13;
            this.pictureBox1.TabStop = false;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(242, 328);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(209, 14);
            this.label4.TabIndex = 12;
            this.label4.Text = "Least Preferred Method of Communication";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(242, 229);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(205, 14);
            this.label3.TabIndex = 11;
            this.label3.Text = "Most Preferred Method of Communication";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(20, 439);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(233, 14);
            this.label2.TabIndex = 10;
            this.label2.Text = "Maximum time to wait for a response over USB";
            // 
            // labTimeout
            // 
            this.labTimeout.AutoSize = true;
            this.labTimeout.Location = new System.Drawing.Point(340, 438);
            this.labTimeout.Name = "labTimeout";
            this.labTimeout.Size = new System.Drawing.Size(22, 14);
            this.labTimeout.TabIndex = 9;
            this.labTimeout.Text = "mS";
            // 
            // nudUsbTimeout
            // 
            this.nudUsbTimeout.Location = new System.Drawing.Point(279, 436);
            this.nudUsbTimeout.Maximum = new decimal(new int[] {
            -1,
            0,
            0,
            0});
            this.nudUsbTimeout.Name = "nudUsbTimeout";
            this.nudUsbTimeout.Size = new System.Drawing.Size(59, 20);
            this.nudUsbTimeout.TabIndex = 8;
            this.nudUsbTimeout.ValueChanged += new System.EventHandler(this.nudTimeout_ValueChanged);
            // 
            // cbUdpBroadcastAllowed
            // 
            this.cbUdpBroadcastAllowed.AutoSize = true;
            this.cbUdpBroadcastAllowed.Location = new System.Drawing.Point(47, 402);
            this.cbUdpBroadcastAllowed.Name = "cbUdpBroadcastAllowed";
            this.cbUdpBroadcastAllowed.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.cbUdpBroadcastAllowed.Size = new System.Drawing.Size(130, 18);
            this.cbUdpBroadcastAllowed.TabIndex = 6;
            this.cbUdpBroadcastAllowed.Text = "Allow UDP Broadcast";
            this.cbUdpBroadcastAllowed.UseVisualStyleBackColor = true;
            this.cbUdpBroadcastAllowed.CheckedChanged += new System.EventHandler(this.cbUdpBroadcastAllowed_CheckedChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(16, 197);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(216, 16);
            this.label1.TabIndex = 5;
            this.label1.Text = "Order of Connection Preferences";
            // 
            // labEnableWarning
            // 
            this.labEnableWarning.AutoSize = true;
            this.labEnableWarning.Location = new System.Drawing.Point(280, 44);
            this.labEnableWarning.Name = "labEnableWarning";
            this.labEnableWarning.Size = new System.Drawing.Size(238, 126);
            this.labEnableWarning.TabIndex = 5;
            this.labEnableWarning.Text = resources.GetString("labEnableWarning.Text");
            // 
            // labEnableTitle
            // 
            this.labEnableTitle.AutoSize = true;
            this.labEnableTitle.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labEnableTitle.Location = new System.Drawing.Point(16, 16);
            this.labEnableTitle.Name = "labEnableTitle";
            this.labEnableTitle.Size = new System.Drawing.Size(231, 16);
            this.labEnableTitle.TabIndex = 4;
            this.labEnableTitle.Text = "Enable/Disable Connection Options";
            // 
            // listConnectionPreference
            // 
            this.listConnectionPreference.AllowUserToAddRows = false;
            this.listConnectionPreference.AllowUserToDeleteRows = false;
            this.listConnectionPreference.AllowUserToResizeColumns = false;
            this.listConnectionPreference.AllowUserToResizeRows = false;
            this.listConnectionPreference.BackgroundColor = System.Drawing.Color.White;
            this.listConnectionPreference.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.listConnectionPreference.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.listConnectionPreference.ColumnHeadersVisible = false;
            this.listConnectionPreference.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.colType,
            this.colListConnectionIndex});
            this.listConnectionPreference.EditMode = System.Windows.Forms.DataGridViewEditMode.EditProgrammatically;
            this.listConnectionPreference.GridColor = System.Drawing.Color.White;
            this.listConnectionPreference.Location = new System.Drawing.Point(19, 216);
            this.listConnectionPreference.MultiSelect = false;
            this.listConnectionPreference.Name = "listConnectionPreference";
            this.listConnectionPreference.ReadOnly = true;
            this.listConnectionPreference.RowHeadersVisible = false;
            this.listConnectionPreference.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.CellSelect;
            this.listConnectionPreference.Size = new System.Drawing.Size(178, 136);
            this.listConnectionPreference.TabIndex = 1;
            this.listConnectionPreference.CellStateChanged += new System.Windows.Forms.DataGridViewCellStateChangedEventHandler(this.listConnectionPreference_CellStateChanged);
            // 
            // colType
            // 
            this.colType.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.colType.HeaderText = "";
            this.colType.Name = "colType";
            this.colType.ReadOnly = true;
            this.colType.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.colType.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Programmatic;
            // 
            // colListConnectionIndex
            // 
            this.colListConnectionIndex.HeaderText = "";
            this.colListConnectionIndex.Name = "colListConnectionIndex";
            this.colListConnectionIndex.ReadOnly = true;
            this.colListConnectionIndex.Visible = false;
            // 
            // listConnectionTypes
            // 
            this.listConnectionTypes.AllowUserToAddRows = false;
            this.listConnectionTypes.AllowUserToDeleteRows = false;
            this.listConnectionTypes.AllowUserToResizeColumns = false;
            this.listConnectionTypes.AllowUserToResizeRows = false;
            this.listConnectionTypes.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.listConnectionTypes.BackgroundColor = System.Drawing.Color.White;
            this.listConnectionTypes.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.listConnectionTypes.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.colConnType,
            this.colState});
            this.listConnectionTypes.GridColor = System.Drawing.Color.White;
            this.listConnectionTypes.Location = new System.Drawing.Point(16, 35);
            this.listConnectionTypes.Name = "listConnectionTypes";
            this.listConnectionTypes.ReadOnly = true;
            this.listConnectionTypes.RowHeadersVisible = false;
            this.listConnectionTypes.ScrollBars = System.Windows.Forms.ScrollBars.None;
            this.listConnectionTypes.Size = new System.Drawing.Size(243, 149);
            this.listConnectionTypes.TabIndex = 0;
            this.listConnectionTypes.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.listConnectionTypes_CellContentClick);
            this.listConnectionTypes.CellStateChanged += new System.Windows.Forms.DataGridViewCellStateChangedEventHandler(this.listConnectionTypes_CellStateChanged);
            // 
            // colConnType
            // 
            this.colConnType.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.colConnType.HeaderText = "Connection Type";
            this.colConnType.Name = "colConnType";
            this.colConnType.ReadOnly = true;
            this.colConnType.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.colConnType.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Programmatic;
            // 
            // colState
            // 
            this.colState.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            this.colState.HeaderText = "Enabled";
            this.colState.Name = "colState";
            this.colState.ReadOnly = true;
            this.colState.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.colState.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Programmatic;
            this.colState.Width = 70;
            // 
            // panelUpdateScreen
            // 
            this.panelUpdateScreen.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panelUpdateScreen.AutoSize = true;
            this.panelUpdateScreen.BackColor = System.Drawing.Color.White;
            this.panelUpdateScreen.Controls.Add(this.cbDeviceUpdateCheck);
            this.panelUpdateScreen.Controls.Add(this.labDeviceUpdateFrequency);
            this.panelUpdateScreen.Controls.Add(this.cbSoftwareUpdateCheck);
            this.panelUpdateScreen.Controls.Add(this.labSoftwareUpdateFrequency);
            this.panelUpdateScreen.Location = new System.Drawing.Point(168, 13);
            this.panelUpdateScreen.Name = "panelUpdateScreen";
            this.panelUpdateScreen.Size = new System.Drawing.Size(535, 519);
            this.panelUpdateScreen.TabIndex = 2;
            this.panelUpdateScreen.Visible = false;
            // 
            // cbDeviceUpdateCheck
            // 
            this.cbDeviceUpdateCheck.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbDeviceUpdateCheck.FormattingEnabled = true;
            this.cbDeviceUpdateCheck.Items.AddRange(new object[] {
            "On Detection",
            "Daily",
            "Never"});
            this.cbDeviceUpdateCheck.Location = new System.Drawing.Point(280, 65);
            this.cbDeviceUpdateCheck.Name = "cbDeviceUpdateCheck";
            this.cbDeviceUpdateCheck.Size = new System.Drawing.Size(121, 22);
            this.cbDeviceUpdateCheck.TabIndex = 3;
            this.cbDeviceUpdateCheck.SelectedIndexChanged += new System.EventHandler(this.cbDeviceUpdateCheck_SelectedIndexChanged);
            // 
            // labDeviceUpdateFrequency
            // 
            this.labDeviceUpdateFrequency.AutoSize = true;
            this.labDeviceUpdateFrequency.Location = new System.Drawing.Point(17, 68);
            this.labDeviceUpdateFrequency.Name = "labDeviceUpdateFrequency";
            this.labDeviceUpdateFrequency.Size = new System.Drawing.Size(128, 14);
            this.labDeviceUpdateFrequency.TabIndex = 2;
            this.labDeviceUpdateFrequency.Text = "Scan for Module updates";
            // 
            // cbSoftwareUpdateCheck
            // 
            this.cbSoftwareUpdateCheck.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbSoftwareUpdateCheck.FormattingEnabled = true;
            this.cbSoftwareUpdateCheck.Items.AddRange(new object[] {
            "On Startup",
            "Daily",
            "Never"});
            this.cbSoftwareUpdateCheck.Location = new System.Drawing.Point(280, 24);
            this.cbSoftwareUpdateCheck.Name = "cbSoftwareUpdateCheck";
            this.cbSoftwareUpdateCheck.Size = new System.Drawing.Size(121, 22);
            this.cbSoftwareUpdateCheck.TabIndex = 1;
            this.cbSoftwareUpdateCheck.SelectedIndexChanged += new System.EventHandler(this.cbSoftwareUpdateCheck_SelectedIndexChanged);
            // 
            // labSoftwareUpdateFrequency
            // 
            this.labSoftwareUpdateFrequency.AutoSize = true;
            this.labSoftwareUpdateFrequency.Location = new System.Drawing.Point(17, 27);
            this.labSoftwareUpdateFrequency.Name = "labSoftwareUpdateFrequency";
            this.labSoftwareUpdateFrequency.Size = new System.Drawing.Size(151, 14);
            this.labSoftwareUpdateFrequency.TabIndex = 0;
            this.labSoftwareUpdateFrequency.Text = "Scan for TestMonkey updates";
            // 
            // bSave
            // 
            this.bSave.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.bSave.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(164)))), ((int)(((byte)(212)))), ((int)(((byte)(241)))));
            this.bSave.FlatAppearance.BorderSize = 0;
            this.bSave.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.bSave.Location = new System.Drawing.Point(602, 541);
            this.bSave.Name = "bSave";
            this.bSave.Size = new System.Drawing.Size(101, 43);
            this.bSave.TabIndex = 3;
            this.bSave.Text = "Apply and Save";
            this.bSave.UseVisualStyleBackColor = false;
            this.bSave.Click += new System.EventHandler(this.bSave_Click);
            // 
            // bCancel
            // 
            this.bCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.bCancel.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(164)))), ((int)(((byte)(212)))), ((int)(((byte)(241)))));
            this.bCancel.FlatAppearance.BorderSize = 0;
            this.bCancel.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.bCancel.Location = new System.Drawing.Point(168, 541);
            this.bCancel.Name = "bCancel";
            this.bCancel.Size = new System.Drawing.Size(101, 43);
            this.bCancel.TabIndex = 4;
            this.bCancel.Text = "Cancel";
            this.bCancel.UseVisualStyleBackColor = false;
            this.bCancel.Click += new System.EventHandler(this.bCancel_Click);
            // 
            // bRevert
            // 
            this.bRevert.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.bRevert.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(243)))), ((int)(((byte)(238)))), ((int)(((byte)(232)))));
            this.bRevert.FlatAppearance.BorderSize = 0;
            this.bRevert.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.bRevert.Location = new System.Drawing.Point(5, 489);
            this.bRevert.Name = "bRevert";
            this.bRevert.Size = new System.Drawing.Size(126, 43);
            this.bRevert.TabIndex = 7;
            this.bRevert.Text = "Restore Default Settings";
            this.bRevert.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.bRevert.UseVisualStyleBackColor = false;
            this.bRevert.Click += new System.EventHandler(this.bRevert_Click);
            // 
            // bUpdates
            // 
            this.bUpdates.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(243)))), ((int)(((byte)(238)))), ((int)(((byte)(232)))));
            this.bUpdates.FlatAppearance.BorderSize = 0;
            this.bUpdates.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.bUpdates.Location = new System.Drawing.Point(5, 81);
            this.bUpdates.Name = "bUpdates";
            this.bUpdates.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.bUpdates.Size = new System.Drawing.Size(157, 25);
            this.bUpdates.TabIndex = 6;
            this.bUpdates.Text = "Updates";
            this.bUpdates.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.bUpdates.UseVisualStyleBackColor = false;
            this.bUpdates.Click += new System.EventHandler(this.bUpdates_Click);
            // 
            // bConnectionOption
            // 
            this.bConnectionOption.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(243)))), ((int)(((byte)(238)))), ((int)(((byte)(232)))));
            this.bConnectionOption.FlatAppearance.BorderSize = 0;
            this.bConnectionOption.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.bConnectionOption.Location = new System.Drawing.Point(5, 25);
            this.bConnectionOption.Name = "bConnectionOption";
            this.bConnectionOption.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.bConnectionOption.Size = new System.Drawing.Size(157, 25);
            this.bConnectionOption.TabIndex = 5;
            this.bConnectionOption.Text = "Module Connection";
            this.bConnectionOption.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.bConnectionOption.UseVisualStyleBackColor = false;
            this.bConnectionOption.Click += new System.EventHandler(this.bConnectionOption_Click);
            // 
            // bAliasSettings
            // 
            this.bAliasSettings.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(243)))), ((int)(((byte)(238)))), ((int)(((byte)(232)))));
            this.bAliasSettings.FlatAppearance.BorderSize = 0;
            this.bAliasSettings.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.bAliasSettings.Location = new System.Drawing.Point(5, 53);
            this.bAliasSettings.Name = "bAliasSettings";
            this.bAliasSettings.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.bAliasSettings.Size = new System.Drawing.Size(157, 25);
            this.bAliasSettings.TabIndex = 8;
            this.bAliasSettings.Text = "Module Alias";
            this.bAliasSettings.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.bAliasSettings.UseVisualStyleBackColor = false;
            this.bAliasSettings.Click += new System.EventHandler(this.bAliasSettings_Click);
            // 
            // panelAliasScreen
            // 
            this.panelAliasScreen.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panelAliasScreen.AutoSize = true;
            this.panelAliasScreen.BackColor = System.Drawing.Color.White;
            this.panelAliasScreen.Controls.Add(this.bRemoveAlias);
            this.panelAliasScreen.Controls.Add(this.bAddAlias);
            this.panelAliasScreen.Controls.Add(this.label9);
            this.panelAliasScreen.Controls.Add(this.listAliasSettings);
            this.panelAliasScreen.Location = new System.Drawing.Point(168, 12);
            this.panelAliasScreen.Name = "panelAliasScreen";
            this.panelAliasScreen.Size = new System.Drawing.Size(536, 519);
            this.panelAliasScreen.TabIndex = 4;
            this.panelAliasScreen.Visible = false;
            // 
            // bRemoveAlias
            // 
            this.bRemoveAlias.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.bRemoveAlias.Location = new System.Drawing.Point(294, 147);
            this.bRemoveAlias.Name = "bRemoveAlias";
            this.bRemoveAlias.Size = new System.Drawing.Size(117, 23);
            this.bRemoveAlias.TabIndex = 8;
            this.bRemoveAlias.Text = "Remove Alias";
            this.bRemoveAlias.UseVisualStyleBackColor = true;
            this.bRemoveAlias.Click += new System.EventHandler(this.bRemoveAlias_Click);
            // 
            // bAddAlias
            // 
            this.bAddAlias.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.bAddAlias.Location = new System.Drawing.Point(294, 93);
            this.bAddAlias.Name = "bAddAlias";
            this.bAddAlias.Size = new System.Drawing.Size(117, 23);
            this.bAddAlias.TabIndex = 7;
            this.bAddAlias.Text = "New Alias";
            this.bAddAlias.UseVisualStyleBackColor = true;
            this.bAddAlias.Click += new System.EventHandler(this.bAddAlias_Click);
            // 
            // label9
            // 
            this.label9.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.label9.Location = new System.Drawing.Point(294, 283);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(170, 169);
            this.label9.TabIndex = 6;
            this.label9.Text = resources.GetString("label9.Text");
            // 
            // listAliasSettings
            // 
            dataGridViewCellStyle1.BackColor = System.Drawing.SystemColors.GradientInactiveCaption;
            dataGridViewCellStyle1.ForeColor = System.Drawing.Color.Black;
            dataGridViewCellStyle1.SelectionBackColor = System.Drawing.Color.WhiteSmoke;
            dataGridViewCellStyle1.SelectionForeColor = System.Drawing.Color.Black;
            this.listAliasSettings.AlternatingRowsDefaultCellStyle = dataGridViewCellStyle1;
            this.listAliasSettings.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.listAliasSettings.BackgroundColor = System.Drawing.Color.White;
            this.listAliasSettings.CellBorderStyle = System.Windows.Forms.DataGridViewCellBorderStyle.None;
            this.listAliasSettings.ColumnHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.Single;
            dataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle2.BackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle2.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle2.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle2.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle2.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle2.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.listAliasSettings.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle2;
            this.listAliasSettings.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.listAliasSettings.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.colSerialNumber,
            this.ColSoftAlias});
            dataGridViewCellStyle3.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle3.BackColor = System.Drawing.SystemColors.Window;
            dataGridViewCellStyle3.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle3.ForeColor = System.Drawing.SystemColors.ControlText;
            dataGridViewCellStyle3.SelectionBackColor = System.Drawing.Color.WhiteSmoke;
            dataGridViewCellStyle3.SelectionForeColor = System.Drawing.Color.Black;
            dataGridViewCellStyle3.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.listAliasSettings.DefaultCellStyle = dataGridViewCellStyle3;
            this.listAliasSettings.Location = new System.Drawing.Point(24, 16);
            this.listAliasSettings.Name = "listAliasSettings";
            this.listAliasSettings.RowHeadersVisible = false;
            this.listAliasSettings.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.listAliasSettings.Size = new System.Drawing.Size(264, 486);
            this.listAliasSettings.TabIndex = 0;
            this.listAliasSettings.CellValueChanged += new System.Windows.Forms.DataGridViewCellEventHandler(this.listAliasSettings_CellValueChanged);
            // 
            // colSerialNumber
            // 
            this.colSerialNumber.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
            this.colSerialNumber.Frozen = true;
            this.colSerialNumber.HeaderText = "Module Serial Number";
            this.colSerialNumber.Name = "colSerialNumber";
            this.colSerialNumber.Width = 136;
            // 
            // ColSoftAlias
            // 
            this.ColSoftAlias.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.ColSoftAlias.HeaderText = "Alias";
            this.ColSoftAlias.Name = "ColSoftAlias";
            // 
            // SettingsScreen
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 14F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(243)))), ((int)(((byte)(238)))), ((int)(((byte)(232)))));
            this.ClientSize = new System.Drawing.Size(716, 597);
            this.Controls.Add(this.bAliasSettings);
            this.Controls.Add(this.bRevert);
            this.Controls.Add(this.bUpdates);
            this.Controls.Add(this.bConnectionOption);
            this.Controls.Add(this.bCancel);
            this.Controls.Add(this.bSave);
            this.Controls.Add(this.panelAliasScreen);
            this.Controls.Add(this.panelUpdateScreen);
            this.Controls.Add(this.panelConnectionScreen);
            this.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "SettingsScreen";
            this.Text = "TestMonkey2 Settings";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.SettingsScreen_FormClosing);
            this.Load += new System.EventHandler(this.SettingsScreen_Load);
            this.panelConnectionScreen.ResumeLayout(false);
            this.panelConnectionScreen.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudLanTimeout)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudSerialTimeout)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudUsbTimeout)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.listConnectionPreference)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.listConnectionTypes)).EndInit();
            this.panelUpdateScreen.ResumeLayout(false);
            this.panelUpdateScreen.PerformLayout();
            this.panelAliasScreen.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.listAliasSettings)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
        private System.Windows.Forms.Panel panelConnectionScreen;
        private System.Windows.Forms.DataGridView listConnectionTypes;
        private System.Windows.Forms.DataGridView listConnectionPreference;
        private System.Windows.Forms.DataGridViewTextBoxColumn colConnType;
        private System.Windows.Forms.DataGridViewImageColumn colState;
        private System.Windows.Forms.DataGridViewTextBoxColumn colType;
        private System.Windows.Forms.DataGridViewTextBoxColumn colListConnectionIndex;
        private System.Windows.Forms.Button bConnectionPreferenceDecrease;
        private System.Windows.Forms.Button bConnectionPreferenceIncrease;
        private System.Windows.Forms.Panel panelUpdateScreen;
        private System.Windows.Forms.Button bSave;
        private System.Windows.Forms.Button bCancel;
        private System.Windows.Forms.Label labEnableWarning;
        private System.Windows.Forms.Label labEnableTitle;
        private System.Windows.Forms.CheckBox cbUdpBroadcastAllowed;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label labTimeout;
        private System.Windows.Forms.NumericUpDown nudUsbTimeout;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Button bRevert;
        private System.Windows.Forms.Button bUpdates;
        private System.Windows.Forms.Button bConnectionOption;
        private System.Windows.Forms.Label labSoftwareUpdateFrequency;
        private System.Windows.Forms.ComboBox cbSoftwareUpdateCheck;
        private System.Windows.Forms.Label labDeviceUpdateFrequency;
        private System.Windows.Forms.ComboBox cbDeviceUpdateCheck;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.NumericUpDown nudLanTimeout;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.NumericUpDown nudSerialTimeout;
        private System.Windows.Forms.CheckBox cbUdpAllowed;
        private System.Windows.Forms.Button bAliasSettings;
        private System.Windows.Forms.Panel panelAliasScreen;
        private System.Windows.Forms.DataGridView listAliasSettings;
        private System.Windows.Forms.DataGridViewTextBoxColumn colSerialNumber;
        private System.Windows.Forms.DataGridViewTextBoxColumn ColSoftAlias;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.Button bRemoveAlias;
        private System.Windows.Forms.Button bAddAlias;
    }
}
