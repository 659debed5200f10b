namespace TestMonkey {
    partial class BreakerMainScreen {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BreakerMainScreen));
            this.tabControls = new System.Windows.Forms.TabControl();
            this.pageActions = new System.Windows.Forms.TabPage();
            this.groupPicMeasurements = new System.Windows.Forms.GroupBox();
            this.labVoltText2 = new System.Windows.Forms.Label();
            this.labVoltText1 = new System.Windows.Forms.Label();
            this.treePicMeasurements = new Renmeza.Controls.TreeGrid.TreeGridView();
            this.groupPowerMeasurements = new System.Windows.Forms.GroupBox();
            this.treePowerMeasurements = new Renmeza.Controls.TreeGrid.TreeGridView();
            this.bUpdateVoltages = new System.Windows.Forms.Button();
            this.groupTrigger = new System.Windows.Forms.GroupBox();
            this.label29 = new System.Windows.Forms.Label();
            this.comboTriggerInSource = new System.Windows.Forms.ComboBox();
            this.label28 = new System.Windows.Forms.Label();
            this.comboTriggerInGlitchMode = new System.Windows.Forms.ComboBox();
            this.panelTriggerInStatus = new System.Windows.Forms.Panel();
            this.labelTriggerInStatus = new System.Windows.Forms.Label();
            this.labTriggerInLight = new System.Windows.Forms.Label();
            this.comboTriggerOutMode = new System.Windows.Forms.ComboBox();
            this.label23 = new System.Windows.Forms.Label();
            this.label9 = new System.Windows.Forms.Label();
            this.comboTriggerInType = new System.Windows.Forms.ComboBox();
            this.comboTriggerInMode = new System.Windows.Forms.ComboBox();
            this.label22 = new System.Windows.Forms.Label();
            this.cbUpdateVolt = new System.Windows.Forms.CheckBox();
            this.pictureBoxGlitchAdv = new System.Windows.Forms.PictureBox();
            this.labOffLength = new System.Windows.Forms.Label();
            this.labGlitLength = new System.Windows.Forms.Label();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.label26 = new System.Windows.Forms.Label();
            this.label15 = new System.Windows.Forms.Label();
            this.label25 = new System.Windows.Forms.Label();
            this.label24 = new System.Windows.Forms.Label();
            this.tbCyclesRun = new System.Windows.Forms.TextBox();
            this.nudCyclesToRun = new System.Windows.Forms.NumericUpDown();
            this.label13 = new System.Windows.Forms.Label();
            this.label12 = new System.Windows.Forms.Label();
            this.tbOffTime = new System.Windows.Forms.TextBox();
            this.tbOnTime = new System.Windows.Forms.TextBox();
            this.bToggleCycle = new System.Windows.Forms.Button();
            this.groupGlitching = new System.Windows.Forms.GroupBox();
            this.label20 = new System.Windows.Forms.Label();
            this.label21 = new System.Windows.Forms.Label();
            this.label19 = new System.Windows.Forms.Label();
            this.label18 = new System.Windows.Forms.Label();
            this.label11 = new System.Windows.Forms.Label();
            this.tbGlitchLength = new System.Windows.Forms.TextBox();
            this.label10 = new System.Windows.Forms.Label();
            this.labGlitchCycleCount = new System.Windows.Forms.Label();
            this.tbCycleCount = new System.Windows.Forms.TextBox();
            this.comboPrbsValue = new System.Windows.Forms.ComboBox();
            this.bStopGlitch = new System.Windows.Forms.Button();
            this.bGlitchPrbs = new System.Windows.Forms.Button();
            this.bGlitchCycle = new System.Windows.Forms.Button();
            this.bGlitOnce = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.label27 = new System.Windows.Forms.Label();
            this.label14 = new System.Windows.Forms.Label();
            this.labPlugState = new System.Windows.Forms.Label();
            this.label8 = new System.Windows.Forms.Label();
            this.bPullModule = new System.Windows.Forms.Button();
            this.bPlugModule = new System.Windows.Forms.Button();
            this.pictureBoxGlitch = new System.Windows.Forms.PictureBox();
            this.pageSignals = new System.Windows.Forms.TabPage();
            this.label17 = new System.Windows.Forms.Label();
            this.label16 = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.radioBySignals = new System.Windows.Forms.RadioButton();
            this.radioByGroup = new System.Windows.Forms.RadioButton();
            this.treeSourceStates = new Renmeza.Controls.TreeGrid.TreeGridView();
            this.treeSignalAssignment = new Renmeza.Controls.TreeGrid.TreeGridView();
            this.pagePatterns = new System.Windows.Forms.TabPage();
            this.setupSource6 = new Renmeza.Torridon.Controls.TimingSourceSetup();
            this.setupSource5 = new Renmeza.Torridon.Controls.TimingSourceSetup();
            this.setupSource4 = new Renmeza.Torridon.Controls.TimingSourceSetup();
            this.setupSource3 = new Renmeza.Torridon.Controls.TimingSourceSetup();
            this.setupSource2 = new Renmeza.Torridon.Controls.TimingSourceSetup();
            this.setupSource1 = new Renmeza.Torridon.Controls.TimingSourceSetup();
            this.displayPattern1 = new Renmeza.Torridon.Controls.TimingDisplay();
            this.menuMain = new System.Windows.Forms.MenuStrip();
            this.fileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.cmdChangeDevice = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.cmdExit = new System.Windows.Forms.ToolStripMenuItem();
            this.viewToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.cmdScriptExecute = new System.Windows.Forms.ToolStripMenuItem();
            this.scriptingToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.cmdSendFullState = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.cmdSave = new System.Windows.Forms.ToolStripMenuItem();
            this.cmdLoad = new System.Windows.Forms.ToolStripMenuItem();
            this.menuTools = new System.Windows.Forms.ToolStripMenuItem();
            this.cmdEditPinBounce = new System.Windows.Forms.ToolStripMenuItem();
            this.cmdCreatePattern = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem3 = new System.Windows.Forms.ToolStripSeparator();
            this.openDebugLogToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.menuInjection = new System.Windows.Forms.ToolStripMenuItem();
            this.cmdInjectSyncEnable = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem4 = new System.Windows.Forms.ToolStripSeparator();
            this.cmdInjectCheckStatus = new System.Windows.Forms.ToolStripMenuItem();
            this.helpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.cmdHelp = new System.Windows.Forms.ToolStripMenuItem();
            this.cmdShowVersion = new System.Windows.Forms.ToolStripMenuItem();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.timerCycle = new System.Windows.Forms.Timer(this.components);
            this.timerMeasure = new System.Windows.Forms.Timer(this.components);
            this.helpProvider1 = new System.Windows.Forms.HelpProvider();
            this.timerStatus = new System.Windows.Forms.Timer(this.components);
            this.tabControls.SuspendLayout();
            this.pageActions.SuspendLayout();
            this.groupPicMeasurements.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.treePicMeasurements)).BeginInit();
            this.groupPowerMeasurements.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.treePowerMeasurements)).BeginInit();
            this.groupTrigger.SuspendLayout();
            this.panelTriggerInStatus.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxGlitchAdv)).BeginInit();
            this.groupBox3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudCyclesToRun)).BeginInit();
            this.groupGlitching.SuspendLayout();
            this.groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxGlitch)).BeginInit();
            this.pageSignals.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.treeSourceStates)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.treeSignalAssignment)).BeginInit();
            this.pagePatterns.SuspendLayout();
            this.menuMain.SuspendLayout();
            this.SuspendLayout();
            // 
            // tabControls
            // 
            this.tabControls.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tabControls.Controls.Add(this.pageActions);
            this.tabControls.Controls.Add(this.pageSignals);
            this.tabControls.Controls.Add(this.pagePatterns);
            this.tabControls.Location = new System.Drawing.Point(0, 24);
            this.tabControls.Name = "tabControls";
            this.tabControls.SelectedIndex = 0;
            this.tabControls.Size = new System.Drawing.Size(1122, 482);
            this.tabControls.TabIndex = 0;
            // 
            // pageActions
            // 
            this.pageActions.Controls.Add(this.groupPicMeasurements);
            this.pageActions.Controls.Add(this.groupPowerMeasurements);
            this.pageActions.Controls.Add(this.bUpdateVoltages);
            this.pageActions.Controls.Add(this.groupTrigger);
            this.pageActions.Controls.Add(this.cbUpdateVolt);
            this.pageActions.Controls.Add(this.pictureBoxGlitchAdv);
            this.pageActions.Controls.Add(this.labOffLength);
            this.pageActions.Controls.Add(this.labGlitLength);
            this.pageActions.Controls.Add(this.groupBox3);
            this.pageActions.Controls.Add(this.groupGlitching);
            this.pageActions.Controls.Add(this.groupBox1);
            this.pageActions.Controls.Add(this.pictureBoxGlitch);
            this.pageActions.Location = new System.Drawing.Point(4, 22);
            this.pageActions.Name = "pageActions";
            this.pageActions.Padding = new System.Windows.Forms.Padding(3);
            this.pageActions.Size = new System.Drawing.Size(1114, 456);
            this.pageActions.TabIndex = 2;
            this.pageActions.Text = "Actions";
            this.pageActions.UseVisualStyleBackColor = true;
            // 
            // groupPicMeasurements
            // 
            this.groupPicMeasurements.Controls.Add(this.labVoltText2);
            this.groupPicMeasurements.Controls.Add(this.labVoltText1);
            this.groupPicMeasurements.Controls.Add(this.treePicMeasurements);
            this.groupPicMeasurements.Location = new System.Drawing.Point(821, 220);
            this.groupPicMeasurements.Name = "groupPicMeasurements";
            this.groupPicMeasurements.Size = new System.Drawing.Size(274, 199);
            this.groupPicMeasurements.TabIndex = 19;
            this.groupPicMeasurements.TabStop = false;
            this.groupPicMeasurements.Text = "Module Measurements";
            // 
            // labVoltText2
            // 
            this.labVoltText2.AutoSize = true;
            this.labVoltText2.Location = new System.Drawing.Point(10, 179);
            this.labVoltText2.Name = "labVoltText2";
            this.labVoltText2.Size = new System.Drawing.Size(258, 13);
            this.labVoltText2.TabIndex = 16;
            this.labVoltText2.Text = "- \'OUT\' voltages are on the device side of the module";
            // 
            // labVoltText1
            // 
            this.labVoltText1.AutoSize = true;
            this.labVoltText1.Location = new System.Drawing.Point(10, 166);
            this.labVoltText1.Name = "labVoltText1";
            this.labVoltText1.Size = new System.Drawing.Size(234, 13);
            this.labVoltText1.TabIndex = 15;
            this.labVoltText1.Text = "- \'IN\' voltages are on the host side of the module";
            // 
            // treePicMeasurements
            // 
            this.treePicMeasurements.AllowUserToAddRows = false;
            this.treePicMeasurements.AllowUserToDeleteRows = false;
            this.treePicMeasurements.AllowUserToResizeColumns = false;
            this.treePicMeasurements.AllowUserToResizeRows = false;
            this.treePicMeasurements.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.treePicMeasurements.EditMode = System.Windows.Forms.DataGridViewEditMode.EditProgrammatically;
            this.treePicMeasurements.ImageList = null;
            this.treePicMeasurements.Location = new System.Drawing.Point(17, 19);
            this.treePicMeasurements.Name = "treePicMeasurements";
            this.treePicMeasurements.RowHeadersVisible = false;
            this.treePicMeasurements.Size = new System.Drawing.Size(240, 134);
            this.treePicMeasurements.TabIndex = 0;
            // 
            // groupPowerMeasurements
            // 
            this.groupPowerMeasurements.Controls.Add(this.treePowerMeasurements);
            this.groupPowerMeasurements.Location = new System.Drawing.Point(821, 15);
            this.groupPowerMeasurements.Name = "groupPowerMeasurements";
            this.groupPowerMeasurements.Size = new System.Drawing.Size(274, 203);
            this.groupPowerMeasurements.TabIndex = 17;
            this.groupPowerMeasurements.TabStop = false;
            this.groupPowerMeasurements.Text = "Internal Measurements";
            // 
            // treePowerMeasurements
            // 
            this.treePowerMeasurements.AllowUserToAddRows = false;
            this.treePowerMeasurements.AllowUserToDeleteRows = false;
            this.treePowerMeasurements.AllowUserToResizeColumns = false;
            this.treePowerMeasurements.AllowUserToResizeRows = false;
            this.treePowerMeasurements.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.treePowerMeasurements.EditMode = System.Windows.Forms.DataGridViewEditMode.EditProgrammatically;
            this.treePowerMeasurements.ImageList = null;
            this.treePowerMeasurements.Location = new System.Drawing.Point(17, 19);
            this.treePowerMeasurements.Name = "treePowerMeasurements";
            this.treePowerMeasurements.RowHeadersVisible = false;
            this.treePowerMeasurements.Size = new System.Drawing.Size(240, 174);
            this.treePowerMeasurements.TabIndex = 0;
            // 
            // bUpdateVoltages
            // 
            this.bUpdateVoltages.Location = new System.Drawing.Point(1042, 421);
            this.bUpdateVoltages.Name = "bUpdateVoltages";
            this.bUpdateVoltages.Size = new System.Drawing.Size(53, 25);
            this.bUpdateVoltages.TabIndex = 18;
            this.bUpdateVoltages.Text = "Update";
            this.toolTip1.SetToolTip(this.bUpdateVoltages, "Updates to show the current voltages");
            this.bUpdateVoltages.UseVisualStyleBackColor = true;
            this.bUpdateVoltages.Click += new System.EventHandler(this.bUpdateVoltages_Click);
            // 
            // groupTrigger
            // 
            this.groupTrigger.Controls.Add(this.label29);
            this.groupTrigger.Controls.Add(this.comboTriggerInSource);
            this.groupTrigger.Controls.Add(this.label28);
            this.groupTrigger.Controls.Add(this.comboTriggerInGlitchMode);
            this.groupTrigger.Controls.Add(this.panelTriggerInStatus);
            this.groupTrigger.Controls.Add(this.labTriggerInLight);
            this.groupTrigger.Controls.Add(this.comboTriggerOutMode);
            this.groupTrigger.Controls.Add(this.label23);
            this.groupTrigger.Controls.Add(this.label9);
            this.groupTrigger.Controls.Add(this.comboTriggerInType);
            this.groupTrigger.Controls.Add(this.comboTriggerInMode);
            this.groupTrigger.Controls.Add(this.label22);
            this.groupTrigger.Location = new System.Drawing.Point(23, 311);
            this.groupTrigger.Name = "groupTrigger";
            this.groupTrigger.Size = new System.Drawing.Size(353, 137);
            this.groupTrigger.TabIndex = 18;
            this.groupTrigger.TabStop = false;
            this.groupTrigger.Text = "Triggering";
            // 
            // label29
            // 
            this.label29.AutoSize = true;
            this.label29.Location = new System.Drawing.Point(230, 21);
            this.label29.Name = "label29";
            this.label29.Size = new System.Drawing.Size(91, 13);
            this.label29.TabIndex = 68;
            this.label29.Text = "Trigger IN Source";
            // 
            // comboTriggerInSource
            // 
            this.comboTriggerInSource.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboTriggerInSource.FormattingEnabled = true;
            this.comboTriggerInSource.Location = new System.Drawing.Point(231, 36);
            this.comboTriggerInSource.Name = "comboTriggerInSource";
            this.comboTriggerInSource.Size = new System.Drawing.Size(91, 21);
            this.comboTriggerInSource.TabIndex = 67;
            this.toolTip1.SetToolTip(this.comboTriggerInSource, "Selects the signal type used for trigger IN");
            this.comboTriggerInSource.SelectedIndexChanged += new System.EventHandler(this.comboTriggerInSource_SelectedIndexChanged);
            // 
            // label28
            // 
            this.label28.AutoSize = true;
            this.label28.Location = new System.Drawing.Point(135, 65);
            this.label28.Name = "label28";
            this.label28.Size = new System.Drawing.Size(64, 13);
            this.label28.TabIndex = 66;
            this.label28.Text = "Glitch Mode";
            // 
            // comboTriggerInGlitchMode
            // 
            this.comboTriggerInGlitchMode.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboTriggerInGlitchMode.FormattingEnabled = true;
            this.comboTriggerInGlitchMode.Location = new System.Drawing.Point(136, 80);
            this.comboTriggerInGlitchMode.Name = "comboTriggerInGlitchMode";
            this.comboTriggerInGlitchMode.Size = new System.Drawing.Size(91, 21);
            this.comboTriggerInGlitchMode.TabIndex = 65;
            this.toolTip1.SetToolTip(this.comboTriggerInGlitchMode, "Selects the glitch type to run on trigger in");
            this.comboTriggerInGlitchMode.SelectedIndexChanged += new System.EventHandler(this.comboTriggerInGlitchMode_SelectedIndexChanged);
            // 
            // panelTriggerInStatus
            // 
            this.panelTriggerInStatus.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.panelTriggerInStatus.BackColor = System.Drawing.SystemColors.ControlLight;
            this.panelTriggerInStatus.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panelTriggerInStatus.Controls.Add(this.labelTriggerInStatus);
            this.panelTriggerInStatus.Location = new System.Drawing.Point(304, 113);
            this.panelTriggerInStatus.Name = "panelTriggerInStatus";
            this.panelTriggerInStatus.Size = new System.Drawing.Size(23, 18);
            this.panelTriggerInStatus.TabIndex = 64;
            this.toolTip1.SetToolTip(this.panelTriggerInStatus, "Trigger IN");
            // 
            // labelTriggerInStatus
            // 
            this.labelTriggerInStatus.AutoSize = true;
            this.labelTriggerInStatus.Location = new System.Drawing.Point(6, 2);
            this.labelTriggerInStatus.Name = "labelTriggerInStatus";
            this.labelTriggerInStatus.Size = new System.Drawing.Size(10, 13);
            this.labelTriggerInStatus.TabIndex = 0;
            this.labelTriggerInStatus.Text = "I";
            this.toolTip1.SetToolTip(this.labelTriggerInStatus, "Trigger IN");
            // 
            // labTriggerInLight
            // 
            this.labTriggerInLight.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.labTriggerInLight.Location = new System.Drawing.Point(279, 90);
            this.labTriggerInLight.Name = "labTriggerInLight";
            this.labTriggerInLight.Size = new System.Drawing.Size(72, 18);
            this.labTriggerInLight.TabIndex = 63;
            this.labTriggerInLight.Text = "Trigger";
            this.labTriggerInLight.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // comboTriggerOutMode
            // 
            this.comboTriggerOutMode.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboTriggerOutMode.FormattingEnabled = true;
            this.comboTriggerOutMode.Location = new System.Drawing.Point(7, 80);
            this.comboTriggerOutMode.Name = "comboTriggerOutMode";
            this.comboTriggerOutMode.Size = new System.Drawing.Size(121, 21);
            this.comboTriggerOutMode.TabIndex = 61;
            this.toolTip1.SetToolTip(this.comboTriggerOutMode, "Selects the action that will cause a trigger OUT");
            this.comboTriggerOutMode.SelectedIndexChanged += new System.EventHandler(this.comboTriggerOutMode_SelectedIndexChanged);
            // 
            // label23
            // 
            this.label23.AutoSize = true;
            this.label23.Location = new System.Drawing.Point(6, 65);
            this.label23.Name = "label23";
            this.label23.Size = new System.Drawing.Size(99, 13);
            this.label23.TabIndex = 62;
            this.label23.Text = "Trigger OUT Action";
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(133, 21);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(81, 13);
            this.label9.TabIndex = 60;
            this.label9.Text = "Trigger IN Type";
            // 
            // comboTriggerInType
            // 
            this.comboTriggerInType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboTriggerInType.FormattingEnabled = true;
            this.comboTriggerInType.Location = new System.Drawing.Point(134, 36);
            this.comboTriggerInType.Name = "comboTriggerInType";
            this.comboTriggerInType.Size = new System.Drawing.Size(91, 21);
            this.comboTriggerInType.TabIndex = 59;
            this.toolTip1.SetToolTip(this.comboTriggerInType, "Selects the signal type used for trigger IN");
            this.comboTriggerInType.SelectedIndexChanged += new System.EventHandler(this.comboTriggerInType_SelectedIndexChanged);
            // 
            // comboTriggerInMode
            // 
            this.comboTriggerInMode.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboTriggerInMode.FormattingEnabled = true;
            this.comboTriggerInMode.Location = new System.Drawing.Point(7, 36);
            this.comboTriggerInMode.Name = "comboTriggerInMode";
            this.comboTriggerInMode.Size = new System.Drawing.Size(121, 21);
            this.comboTriggerInMode.TabIndex = 57;
            this.toolTip1.SetToolTip(this.comboTriggerInMode, "Selects the action to occur on trigger IN");
            this.comboTriggerInMode.SelectedIndexChanged += new System.EventHandler(this.comboTriggerInMode_SelectedIndexChanged);
            // 
            // label22
            // 
            this.label22.AutoSize = true;
            this.label22.Location = new System.Drawing.Point(6, 21);
            this.label22.Name = "label22";
            this.label22.Size = new System.Drawing.Size(87, 13);
            this.label22.TabIndex = 58;
            this.label22.Text = "Trigger IN Action";
            // 
            // cbUpdateVolt
            // 
            this.cbUpdateVolt.AutoSize = true;
            this.cbUpdateVolt.Location = new System.Drawing.Point(821, 431);
            this.cbUpdateVolt.Name = "cbUpdateVolt";
            this.cbUpdateVolt.Size = new System.Drawing.Size(136, 17);
            this.cbUpdateVolt.TabIndex = 17;
            this.cbUpdateVolt.Text = "Auto Update Voltages?";
            this.toolTip1.SetToolTip(this.cbUpdateVolt, "Constantly updates the voltages when selected");
            this.cbUpdateVolt.UseVisualStyleBackColor = true;
            // 
            // pictureBoxGlitchAdv
            // 
            this.pictureBoxGlitchAdv.Image = global::TestMonkey.Properties.Resources.GlitchTimingAdv;
            this.pictureBoxGlitchAdv.Location = new System.Drawing.Point(415, 311);
            this.pictureBoxGlitchAdv.Name = "pictureBoxGlitchAdv";
            this.pictureBoxGlitchAdv.Size = new System.Drawing.Size(374, 101);
            this.pictureBoxGlitchAdv.TabIndex = 17;
            this.pictureBoxGlitchAdv.TabStop = false;
            this.toolTip1.SetToolTip(this.pictureBoxGlitchAdv, "Diagram of a cycling glitch sequence");
            // 
            // labOffLength
            // 
            this.labOffLength.Location = new System.Drawing.Point(588, 349);
            this.labOffLength.Name = "labOffLength";
            this.labOffLength.Size = new System.Drawing.Size(136, 23);
            this.labOffLength.TabIndex = 16;
            this.labOffLength.Text = "-";
            this.labOffLength.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // labGlitLength
            // 
            this.labGlitLength.Location = new System.Drawing.Point(494, 348);
            this.labGlitLength.Name = "labGlitLength";
            this.labGlitLength.Size = new System.Drawing.Size(75, 23);
            this.labGlitLength.TabIndex = 15;
            this.labGlitLength.Text = "-";
            this.labGlitLength.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.label26);
            this.groupBox3.Controls.Add(this.label15);
            this.groupBox3.Controls.Add(this.label25);
            this.groupBox3.Controls.Add(this.label24);
            this.groupBox3.Controls.Add(this.tbCyclesRun);
            this.groupBox3.Controls.Add(this.nudCyclesToRun);
            this.groupBox3.Controls.Add(this.label13);
            this.groupBox3.Controls.Add(this.label12);
            this.groupBox3.Controls.Add(this.tbOffTime);
            this.groupBox3.Controls.Add(this.tbOnTime);
            this.groupBox3.Controls.Add(this.bToggleCycle);
            this.groupBox3.Location = new System.Drawing.Point(176, 14);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(200, 291);
            this.groupBox3.TabIndex = 1;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "Auto Hot-Swap Cycle";
            // 
            // label26
            // 
            this.label26.AutoSize = true;
            this.label26.Location = new System.Drawing.Point(5, 210);
            this.label26.Name = "label26";
            this.label26.Size = new System.Drawing.Size(121, 13);
            this.label26.TabIndex = 21;
            this.label26.Text = "  hot-swap multiple times";
            // 
            // label15
            // 
            this.label15.AutoSize = true;
            this.label15.Location = new System.Drawing.Point(5, 197);
            this.label15.Name = "label15";
            this.label15.Size = new System.Drawing.Size(169, 13);
            this.label15.TabIndex = 20;
            this.label15.Text = "- Use hot-swap cycle to repeat the";
            // 
            // label25
            // 
            this.label25.Location = new System.Drawing.Point(108, 79);
            this.label25.Name = "label25";
            this.label25.Size = new System.Drawing.Size(85, 13);
            this.label25.TabIndex = 19;
            this.label25.Text = "Cycles Complete";
            this.label25.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // label24
            // 
            this.label24.Location = new System.Drawing.Point(13, 79);
            this.label24.Name = "label24";
            this.label24.Size = new System.Drawing.Size(78, 13);
            this.label24.TabIndex = 18;
            this.label24.Text = "Cycles to Run";
            this.label24.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // tbCyclesRun
            // 
            this.tbCyclesRun.Location = new System.Drawing.Point(111, 95);
            this.tbCyclesRun.Name = "tbCyclesRun";
            this.tbCyclesRun.ReadOnly = true;
            this.tbCyclesRun.Size = new System.Drawing.Size(69, 20);
            this.tbCyclesRun.TabIndex = 4;
            this.tbCyclesRun.Text = "0";
            this.toolTip1.SetToolTip(this.tbCyclesRun, "Number of cycles completed");
            // 
            // nudCyclesToRun
            // 
            this.nudCyclesToRun.Location = new System.Drawing.Point(16, 95);
            this.nudCyclesToRun.Maximum = new decimal(new int[] {
            999999,
            0,
            0,
            0});
            this.nudCyclesToRun.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            65536});
            this.nudCyclesToRun.Name = "nudCyclesToRun";
            this.nudCyclesToRun.Size = new System.Drawing.Size(71, 20);
            this.nudCyclesToRun.TabIndex = 3;
            this.nudCyclesToRun.Value = new decimal(new int[] {
            999999,
            0,
            0,
            0});
            // 
            // label13
            // 
            this.label13.Location = new System.Drawing.Point(115, 32);
            this.label13.Name = "label13";
            this.label13.Size = new System.Drawing.Size(78, 13);
            this.label13.TabIndex = 15;
            this.label13.Text = "Off Time (S)";
            this.label13.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // label12
            // 
            this.label12.Location = new System.Drawing.Point(5, 32);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(78, 13);
            this.label12.TabIndex = 14;
            this.label12.Text = "On Time (S)";
            this.label12.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // tbOffTime
            // 
            this.tbOffTime.Location = new System.Drawing.Point(123, 48);
            this.tbOffTime.Name = "tbOffTime";
            this.tbOffTime.Size = new System.Drawing.Size(57, 20);
            this.tbOffTime.TabIndex = 1;
            this.tbOffTime.Text = "30.0";
            this.toolTip1.SetToolTip(this.tbOffTime, "Enter the off time in seconds");
            this.tbOffTime.TextChanged += new System.EventHandler(this.tbOffTime_TextChanged);
            // 
            // tbOnTime
            // 
            this.tbOnTime.Location = new System.Drawing.Point(16, 48);
            this.tbOnTime.Name = "tbOnTime";
            this.tbOnTime.Size = new System.Drawing.Size(57, 20);
            this.tbOnTime.TabIndex = 0;
            this.tbOnTime.Text = "30.0";
            this.toolTip1.SetToolTip(this.tbOnTime, "Enter the on time in seconds");
            this.tbOnTime.TextChanged += new System.EventHandler(this.tbOnTime_TextChanged);
            // 
            // bToggleCycle
            // 
            this.bToggleCycle.Location = new System.Drawing.Point(43, 130);
            this.bToggleCycle.Name = "bToggleCycle";
            this.bToggleCycle.Size = new System.Drawing.Size(105, 45);
            this.bToggleCycle.TabIndex = 2;
            this.bToggleCycle.Text = "Start Cycling";
            this.toolTip1.SetToolTip(this.bToggleCycle, "Plug the module, using the current hot-swap pattern setup");
            this.bToggleCycle.UseVisualStyleBackColor = true;
            this.bToggleCycle.Click += new System.EventHandler(this.bToggleCycle_Click);
            // 
            // groupGlitching
            // 
            this.groupGlitching.Controls.Add(this.label20);
            this.groupGlitching.Controls.Add(this.label21);
            this.groupGlitching.Controls.Add(this.label19);
            this.groupGlitching.Controls.Add(this.label18);
            this.groupGlitching.Controls.Add(this.label11);
            this.groupGlitching.Controls.Add(this.tbGlitchLength);
            this.groupGlitching.Controls.Add(this.label10);
            this.groupGlitching.Controls.Add(this.labGlitchCycleCount);
            this.groupGlitching.Controls.Add(this.tbCycleCount);
            this.groupGlitching.Controls.Add(this.comboPrbsValue);
            this.groupGlitching.Controls.Add(this.bStopGlitch);
            this.groupGlitching.Controls.Add(this.bGlitchPrbs);
            this.groupGlitching.Controls.Add(this.bGlitchCycle);
            this.groupGlitching.Controls.Add(this.bGlitOnce);
            this.groupGlitching.Location = new System.Drawing.Point(382, 14);
            this.groupGlitching.Name = "groupGlitching";
            this.groupGlitching.Size = new System.Drawing.Size(433, 434);
            this.groupGlitching.TabIndex = 2;
            this.groupGlitching.TabStop = false;
            this.groupGlitching.Text = "Signal Glitching";
            // 
            // label20
            // 
            this.label20.AutoSize = true;
            this.label20.Location = new System.Drawing.Point(26, 246);
            this.label20.Name = "label20";
            this.label20.Size = new System.Drawing.Size(111, 13);
            this.label20.TabIndex = 17;
            this.label20.Text = "  press \'Stop Glitching\'";
            // 
            // label21
            // 
            this.label21.AutoSize = true;
            this.label21.Location = new System.Drawing.Point(25, 233);
            this.label21.Name = "label21";
            this.label21.Size = new System.Drawing.Size(259, 13);
            this.label21.TabIndex = 16;
            this.label21.Text = "- Glitch Cycle and PRBS modes will continue until you";
            // 
            // label19
            // 
            this.label19.AutoSize = true;
            this.label19.Location = new System.Drawing.Point(26, 210);
            this.label19.Name = "label19";
            this.label19.Size = new System.Drawing.Size(163, 13);
            this.label19.TabIndex = 15;
            this.label19.Text = "  on the \'Signal Assignment\' page";
            // 
            // label18
            // 
            this.label18.AutoSize = true;
            this.label18.Location = new System.Drawing.Point(25, 197);
            this.label18.Name = "label18";
            this.label18.Size = new System.Drawing.Size(283, 13);
            this.label18.TabIndex = 14;
            this.label18.Text = "- Glitch controls affect only the signals enabled for glitching";
            // 
            // label11
            // 
            this.label11.Location = new System.Drawing.Point(35, 32);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(105, 13);
            this.label11.TabIndex = 13;
            this.label11.Text = "Glitch Length";
            this.label11.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // tbGlitchLength
            // 
            this.tbGlitchLength.Location = new System.Drawing.Point(35, 48);
            this.tbGlitchLength.Name = "tbGlitchLength";
            this.tbGlitchLength.Size = new System.Drawing.Size(105, 20);
            this.tbGlitchLength.TabIndex = 0;
            this.toolTip1.SetToolTip(this.tbGlitchLength, "The length of each glitch (integer value and time unit - nS, mS etc)");
            this.tbGlitchLength.TextChanged += new System.EventHandler(this.tbGlitchLength_TextChanged);
            this.tbGlitchLength.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.tbGlitchLength_KeyPress);
            this.tbGlitchLength.Leave += new System.EventHandler(this.tbGlitchLength_Leave);
            // 
            // label10
            // 
            this.label10.Location = new System.Drawing.Point(281, 32);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(105, 13);
            this.label10.TabIndex = 11;
            this.label10.Text = "PRBS Ratio";
            this.label10.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // labGlitchCycleCount
            // 
            this.labGlitchCycleCount.Location = new System.Drawing.Point(158, 32);
            this.labGlitchCycleCount.Name = "labGlitchCycleCount";
            this.labGlitchCycleCount.Size = new System.Drawing.Size(105, 13);
            this.labGlitchCycleCount.TabIndex = 10;
            this.labGlitchCycleCount.Text = "Glitch Cycle Count";
            this.labGlitchCycleCount.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // tbCycleCount
            // 
            this.tbCycleCount.Location = new System.Drawing.Point(158, 48);
            this.tbCycleCount.Name = "tbCycleCount";
            this.tbCycleCount.Size = new System.Drawing.Size(105, 20);
            this.tbCycleCount.TabIndex = 1;
            this.toolTip1.SetToolTip(this.tbCycleCount, "Enter the cycle (off) count as a number");
            this.tbCycleCount.TextChanged += new System.EventHandler(this.tbCycleCount_TextChanged);
            this.tbCycleCount.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.tbCycleCount_KeyPress);
            this.tbCycleCount.Leave += new System.EventHandler(this.tbCycleCount_Leave);
            // 
            // comboPrbsValue
            // 
            this.comboPrbsValue.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboPrbsValue.FormattingEnabled = true;
            this.comboPrbsValue.Location = new System.Drawing.Point(281, 48);
            this.comboPrbsValue.Name = "comboPrbsValue";
            this.comboPrbsValue.Size = new System.Drawing.Size(105, 21);
            this.comboPrbsValue.TabIndex = 2;
            this.toolTip1.SetToolTip(this.comboPrbsValue, "Select the PRBS ratio to use");
            this.comboPrbsValue.SelectedIndexChanged += new System.EventHandler(this.comboPrbsValue_SelectedIndexChanged);
            // 
            // bStopGlitch
            // 
            this.bStopGlitch.Enabled = false;
            this.bStopGlitch.Location = new System.Drawing.Point(281, 132);
            this.bStopGlitch.Name = "bStopGlitch";
            this.bStopGlitch.Size = new System.Drawing.Size(105, 45);
            this.bStopGlitch.TabIndex = 6;
            this.bStopGlitch.Text = "Stop Glitching";
            this.toolTip1.SetToolTip(this.bStopGlitch, "Stops the current glitch sequence (RUN:GLITch STOP)");
            this.bStopGlitch.UseVisualStyleBackColor = true;
            this.bStopGlitch.Click += new System.EventHandler(this.bStopGlitch_Click);
            // 
            // bGlitchPrbs
            // 
            this.bGlitchPrbs.Location = new System.Drawing.Point(281, 81);
            this.bGlitchPrbs.Name = "bGlitchPrbs";
            this.bGlitchPrbs.Size = new System.Drawing.Size(105, 45);
            this.bGlitchPrbs.TabIndex = 5;
            this.bGlitchPrbs.Text = "Start Glitch PRBS Sequence";
            this.toolTip1.SetToolTip(this.bGlitchPrbs, "Starts a PRBS sequence of glitches (RUN:GLITch PRBS)");
            this.bGlitchPrbs.UseVisualStyleBackColor = true;
            this.bGlitchPrbs.Click += new System.EventHandler(this.bGlitchPrbs_Click);
            // 
            // bGlitchCycle
            // 
            this.bGlitchCycle.Location = new System.Drawing.Point(158, 81);
            this.bGlitchCycle.Name = "bGlitchCycle";
            this.bGlitchCycle.Size = new System.Drawing.Size(105, 45);
            this.bGlitchCycle.TabIndex = 4;
            this.bGlitchCycle.Text = "Start Glitch Cycle";
            this.toolTip1.SetToolTip(this.bGlitchCycle, "Starts a repeating sequence of glitches (RUN:GLITch CYCle)");
            this.bGlitchCycle.UseVisualStyleBackColor = true;
            this.bGlitchCycle.Click += new System.EventHandler(this.bGlitchCycle_Click);
            // 
            // bGlitOnce
            // 
            this.bGlitOnce.Location = new System.Drawing.Point(35, 81);
            this.bGlitOnce.Name = "bGlitOnce";
            this.bGlitOnce.Size = new System.Drawing.Size(105, 45);
            this.bGlitOnce.TabIndex = 3;
            this.bGlitOnce.Text = "Glitch Once";
            this.toolTip1.SetToolTip(this.bGlitOnce, "Runs a single glitch sequence (RUN:GLITch ONCE)");
            this.bGlitOnce.UseVisualStyleBackColor = true;
            this.bGlitOnce.Click += new System.EventHandler(this.bGlitchOnce_Click);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.label27);
            this.groupBox1.Controls.Add(this.label14);
            this.groupBox1.Controls.Add(this.labPlugState);
            this.groupBox1.Controls.Add(this.label8);
            this.groupBox1.Controls.Add(this.bPullModule);
            this.groupBox1.Controls.Add(this.bPlugModule);
            this.groupBox1.Location = new System.Drawing.Point(23, 14);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(147, 291);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Hot-Swap State";
            // 
            // label27
            // 
            this.label27.AutoSize = true;
            this.label27.Location = new System.Drawing.Point(6, 210);
            this.label27.Name = "label27";
            this.label27.Size = new System.Drawing.Size(130, 13);
            this.label27.TabIndex = 9;
            this.label27.Text = "  uses the current patterns";
            // 
            // label14
            // 
            this.label14.AutoSize = true;
            this.label14.Location = new System.Drawing.Point(6, 197);
            this.label14.Name = "label14";
            this.label14.Size = new System.Drawing.Size(135, 13);
            this.label14.TabIndex = 8;
            this.label14.Text = "- Hot-Swapping the module";
            // 
            // labPlugState
            // 
            this.labPlugState.AutoSize = true;
            this.labPlugState.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labPlugState.Location = new System.Drawing.Point(26, 46);
            this.labPlugState.Name = "labPlugState";
            this.labPlugState.Size = new System.Drawing.Size(96, 20);
            this.labPlugState.TabIndex = 3;
            this.labPlugState.Text = "PLUGGED";
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(6, 25);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(35, 13);
            this.label8.TabIndex = 2;
            this.label8.Text = "State:";
            // 
            // bPullModule
            // 
            this.bPullModule.Location = new System.Drawing.Point(22, 130);
            this.bPullModule.Name = "bPullModule";
            this.bPullModule.Size = new System.Drawing.Size(105, 45);
            this.bPullModule.TabIndex = 1;
            this.bPullModule.Text = "Pull Module";
            this.toolTip1.SetToolTip(this.bPullModule, "Pull the module, using the current hot-swap pattern setup (RUN:POWer DOWN)");
            this.bPullModule.UseVisualStyleBackColor = true;
            this.bPullModule.Click += new System.EventHandler(this.bPullModule_Click);
            // 
            // bPlugModule
            // 
            this.bPlugModule.Location = new System.Drawing.Point(22, 79);
            this.bPlugModule.Name = "bPlugModule";
            this.bPlugModule.Size = new System.Drawing.Size(105, 45);
            this.bPlugModule.TabIndex = 0;
            this.bPlugModule.Text = "Plug Module";
            this.toolTip1.SetToolTip(this.bPlugModule, "Plug the module, using the current hot-swap pattern setup (RUN:POWer UP)");
            this.bPlugModule.UseVisualStyleBackColor = true;
            this.bPlugModule.Click += new System.EventHandler(this.bPlugModule_Click);
            // 
            // pictureBoxGlitch
            // 
            this.pictureBoxGlitch.Image = global::TestMonkey.Properties.Resources.GlitchTiming;
            this.pictureBoxGlitch.Location = new System.Drawing.Point(415, 311);
            this.pictureBoxGlitch.Name = "pictureBoxGlitch";
            this.pictureBoxGlitch.Size = new System.Drawing.Size(374, 101);
            this.pictureBoxGlitch.TabIndex = 6;
            this.pictureBoxGlitch.TabStop = false;
            this.toolTip1.SetToolTip(this.pictureBoxGlitch, "Diagram of a cycling glitch sequence");
            // 
            // pageSignals
            // 
            this.pageSignals.Controls.Add(this.label17);
            this.pageSignals.Controls.Add(this.label16);
            this.pageSignals.Controls.Add(this.label7);
            this.pageSignals.Controls.Add(this.label6);
            this.pageSignals.Controls.Add(this.label5);
            this.pageSignals.Controls.Add(this.label4);
            this.pageSignals.Controls.Add(this.label3);
            this.pageSignals.Controls.Add(this.label2);
            this.pageSignals.Controls.Add(this.label1);
            this.pageSignals.Controls.Add(this.radioBySignals);
            this.pageSignals.Controls.Add(this.radioByGroup);
            this.pageSignals.Controls.Add(this.treeSourceStates);
            this.pageSignals.Controls.Add(this.treeSignalAssignment);
            this.pageSignals.Location = new System.Drawing.Point(4, 22);
            this.pageSignals.Name = "pageSignals";
            this.pageSignals.Padding = new System.Windows.Forms.Padding(3);
            this.pageSignals.Size = new System.Drawing.Size(1114, 456);
            this.pageSignals.TabIndex = 1;
            this.pageSignals.Text = "Signal Assignment";
            this.pageSignals.UseVisualStyleBackColor = true;
            // 
            // label17
            // 
            this.label17.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.label17.AutoSize = true;
            this.label17.Location = new System.Drawing.Point(791, 428);
            this.label17.Name = "label17";
            this.label17.Size = new System.Drawing.Size(113, 13);
            this.label17.TabIndex = 12;
            this.label17.Text = "  on the \'Actions\' Page";
            // 
            // label16
            // 
            this.label16.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.label16.AutoSize = true;
            this.label16.Location = new System.Drawing.Point(791, 415);
            this.label16.Name = "label16";
            this.label16.Size = new System.Drawing.Size(297, 13);
            this.label16.TabIndex = 11;
            this.label16.Text = "- Enable the Signal Glitch for each signal you want to interrupt";
            // 
            // label7
            // 
            this.label7.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(791, 388);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(231, 13);
            this.label7.TabIndex = 10;
            this.label7.Text = "  \'Plug\' or \'Pull\' the module on the \'Actions\' page";
            // 
            // label6
            // 
            this.label6.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(791, 375);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(293, 13);
            this.label6.TabIndex = 9;
            this.label6.Text = "- Signals on \'Timed\' Sources will only change state when you";
            // 
            // label5
            // 
            this.label5.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(791, 350);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(285, 13);
            this.label5.TabIndex = 8;
            this.label5.Text = "  will immediately change the connection state of the Signal";
            // 
            // label4
            // 
            this.label4.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(791, 337);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(245, 13);
            this.label4.TabIndex = 7;
            this.label4.Text = "- Moving a Signal to a Source in the opposite state";
            // 
            // label3
            // 
            this.label3.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(791, 314);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(139, 13);
            this.label3.TabIndex = 6;
            this.label3.Text = "  of each Signal and Source";
            // 
            // label2
            // 
            this.label2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(791, 301);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(237, 13);
            this.label2.TabIndex = 5;
            this.label2.Text = "- The \'Connection State\' shows the current state ";
            // 
            // label1
            // 
            this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(791, 278);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(161, 13);
            this.label1.TabIndex = 4;
            this.label1.Text = "- Assign each Signal to a Source";
            // 
            // radioBySignals
            // 
            this.radioBySignals.AutoSize = true;
            this.radioBySignals.Location = new System.Drawing.Point(140, 8);
            this.radioBySignals.Name = "radioBySignals";
            this.radioBySignals.Size = new System.Drawing.Size(100, 17);
            this.radioBySignals.TabIndex = 2;
            this.radioBySignals.Text = "View By Signals";
            this.toolTip1.SetToolTip(this.radioBySignals, "View each signal separately");
            this.radioBySignals.UseVisualStyleBackColor = true;
            // 
            // radioByGroup
            // 
            this.radioByGroup.AutoSize = true;
            this.radioByGroup.Checked = true;
            this.radioByGroup.Location = new System.Drawing.Point(24, 8);
            this.radioByGroup.Name = "radioByGroup";
            this.radioByGroup.Size = new System.Drawing.Size(100, 17);
            this.radioByGroup.TabIndex = 1;
            this.radioByGroup.TabStop = true;
            this.radioByGroup.Text = "View By Groups";
            this.toolTip1.SetToolTip(this.radioByGroup, "View signals in nested groups");
            this.radioByGroup.UseVisualStyleBackColor = true;
            this.radioByGroup.CheckedChanged += new System.EventHandler(this.radioByGroup_CheckedChanged);
            // 
            // treeSourceStates
            // 
            this.treeSourceStates.AllowUserToAddRows = false;
            this.treeSourceStates.AllowUserToDeleteRows = false;
            this.treeSourceStates.AllowUserToResizeColumns = false;
            this.treeSourceStates.AllowUserToResizeRows = false;
            this.treeSourceStates.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.treeSourceStates.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.treeSourceStates.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            this.treeSourceStates.EditMode = System.Windows.Forms.DataGridViewEditMode.EditProgrammatically;
            this.treeSourceStates.ImageList = null;
            this.treeSourceStates.Location = new System.Drawing.Point(777, 31);
            this.treeSourceStates.Name = "treeSourceStates";
            this.treeSourceStates.RowHeadersVisible = false;
            this.treeSourceStates.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.DisableResizing;
            this.treeSourceStates.Size = new System.Drawing.Size(307, 225);
            this.treeSourceStates.TabIndex = 1;
            this.toolTip1.SetToolTip(this.treeSourceStates, "The current state of each source");
            // 
            // treeSignalAssignment
            // 
            this.treeSignalAssignment.AllowUserToAddRows = false;
            this.treeSignalAssignment.AllowUserToDeleteRows = false;
            this.treeSignalAssignment.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.treeSignalAssignment.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.treeSignalAssignment.EditMode = System.Windows.Forms.DataGridViewEditMode.EditProgrammatically;
            this.treeSignalAssignment.ImageList = null;
            this.treeSignalAssignment.Location = new System.Drawing.Point(3, 31);
            this.treeSignalAssignment.Name = "treeSignalAssignment";
            this.treeSignalAssignment.ShowEditingIcon = false;
            this.treeSignalAssignment.Size = new System.Drawing.Size(768, 422);
            this.treeSignalAssignment.TabIndex = 0;
            this.toolTip1.SetToolTip(this.treeSignalAssignment, "The current setup and state of each signal");
            this.treeSignalAssignment.CellValueChanged += new System.Windows.Forms.DataGridViewCellEventHandler(this.treeSignalAssignment_CellValueChanged);
            this.treeSignalAssignment.CurrentCellDirtyStateChanged += new System.EventHandler(this.treeSignalAssignment_CurrentCellDirtyStateChanged);
            // 
            // pagePatterns
            // 
            this.pagePatterns.BackColor = System.Drawing.SystemColors.Control;
            this.pagePatterns.Controls.Add(this.setupSource6);
            this.pagePatterns.Controls.Add(this.setupSource5);
            this.pagePatterns.Controls.Add(this.setupSource4);
            this.pagePatterns.Controls.Add(this.setupSource3);
            this.pagePatterns.Controls.Add(this.setupSource2);
            this.pagePatterns.Controls.Add(this.setupSource1);
            this.pagePatterns.Controls.Add(this.displayPattern1);
            this.pagePatterns.Location = new System.Drawing.Point(4, 22);
            this.pagePatterns.Name = "pagePatterns";
            this.pagePatterns.Padding = new System.Windows.Forms.Padding(3);
            this.pagePatterns.Size = new System.Drawing.Size(1114, 456);
            this.pagePatterns.TabIndex = 0;
            this.pagePatterns.Text = "Hot-Swap Patterns";
            // 
            // setupSource6
            // 
            this.setupSource6.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.setupSource6.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.setupSource6.BouncePatterns = ((System.Collections.Generic.List<string>)(resources.GetObject("setupSource6.BouncePatterns")));
            this.setupSource6.Location = new System.Drawing.Point(931, 224);
            this.setupSource6.Margin = new System.Windows.Forms.Padding(4);
            this.setupSource6.MaximumSize = new System.Drawing.Size(300, 300);
            this.setupSource6.MinimumSize = new System.Drawing.Size(100, 100);
            this.setupSource6.Name = "setupSource6";
            this.setupSource6.Size = new System.Drawing.Size(179, 224);
            this.setupSource6.Source = null;
            this.setupSource6.TabIndex = 5;
            // 
            // setupSource5
            // 
            this.setupSource5.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.setupSource5.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.setupSource5.BouncePatterns = ((System.Collections.Generic.List<string>)(resources.GetObject("setupSource5.BouncePatterns")));
            this.setupSource5.Location = new System.Drawing.Point(746, 224);
            this.setupSource5.Margin = new System.Windows.Forms.Padding(4);
            this.setupSource5.MaximumSize = new System.Drawing.Size(300, 300);
            this.setupSource5.MinimumSize = new System.Drawing.Size(100, 100);
            this.setupSource5.Name = "setupSource5";
            this.setupSource5.Size = new System.Drawing.Size(179, 224);
            this.setupSource5.Source = null;
            this.setupSource5.TabIndex = 4;
            // 
            // setupSource4
            // 
            this.setupSource4.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.setupSource4.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.setupSource4.BouncePatterns = ((System.Collections.Generic.List<string>)(resources.GetObject("setupSource4.BouncePatterns")));
            this.setupSource4.Location = new System.Drawing.Point(561, 224);
            this.setupSource4.Margin = new System.Windows.Forms.Padding(4);
            this.setupSource4.MaximumSize = new System.Drawing.Size(300, 300);
            this.setupSource4.MinimumSize = new System.Drawing.Size(100, 100);
            this.setupSource4.Name = "setupSource4";
            this.setupSource4.Size = new System.Drawing.Size(179, 224);
            this.setupSource4.Source = null;
            this.setupSource4.TabIndex = 3;
            // 
            // setupSource3
            // 
            this.setupSource3.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.setupSource3.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.setupSource3.BouncePatterns = ((System.Collections.Generic.List<string>)(resources.GetObject("setupSource3.BouncePatterns")));
            this.setupSource3.Location = new System.Drawing.Point(376, 224);
            this.setupSource3.Margin = new System.Windows.Forms.Padding(4);
            this.setupSource3.MaximumSize = new System.Drawing.Size(300, 300);
            this.setupSource3.MinimumSize = new System.Drawing.Size(100, 100);
            this.setupSource3.Name = "setupSource3";
            this.setupSource3.Size = new System.Drawing.Size(179, 224);
            this.setupSource3.Source = null;
            this.setupSource3.TabIndex = 2;
            // 
            // setupSource2
            // 
            this.setupSource2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.setupSource2.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.setupSource2.BouncePatterns = ((System.Collections.Generic.List<string>)(resources.GetObject("setupSource2.BouncePatterns")));
            this.setupSource2.Location = new System.Drawing.Point(191, 224);
            this.setupSource2.Margin = new System.Windows.Forms.Padding(4);
            this.setupSource2.MaximumSize = new System.Drawing.Size(300, 300);
            this.setupSource2.MinimumSize = new System.Drawing.Size(100, 100);
            this.setupSource2.Name = "setupSource2";
            this.setupSource2.Size = new System.Drawing.Size(179, 224);
            this.setupSource2.Source = null;
            this.setupSource2.TabIndex = 1;
            // 
            // setupSource1
            // 
            this.setupSource1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.setupSource1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.setupSource1.BouncePatterns = ((System.Collections.Generic.List<string>)(resources.GetObject("setupSource1.BouncePatterns")));
            this.setupSource1.Location = new System.Drawing.Point(6, 224);
            this.setupSource1.Margin = new System.Windows.Forms.Padding(4);
            this.setupSource1.MaximumSize = new System.Drawing.Size(300, 300);
            this.setupSource1.MinimumSize = new System.Drawing.Size(100, 100);
            this.setupSource1.Name = "setupSource1";
            this.setupSource1.Size = new System.Drawing.Size(179, 224);
            this.setupSource1.Source = null;
            this.setupSource1.TabIndex = 0;
            // 
            // displayPattern1
            // 
            this.displayPattern1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.displayPattern1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.displayPattern1.BackImage = global::TestMonkey.Properties.Resources.RenmezaLogo_Dim;
            this.displayPattern1.Location = new System.Drawing.Point(3, 3);
            this.displayPattern1.Margin = new System.Windows.Forms.Padding(4);
            this.displayPattern1.Name = "displayPattern1";
            this.displayPattern1.Size = new System.Drawing.Size(1108, 210);
            this.displayPattern1.TabIndex = 0;
            this.toolTip1.SetToolTip(this.displayPattern1, "Drag and drop the source timing points");
            // 
            // menuMain
            // 
            this.menuMain.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fileToolStripMenuItem,
            this.viewToolStripMenuItem,
            this.scriptingToolStripMenuItem,
            this.menuTools,
            this.menuInjection,
            this.helpToolStripMenuItem});
            this.menuMain.Location = new System.Drawing.Point(0, 0);
            this.menuMain.Name = "menuMain";
            this.menuMain.Size = new System.Drawing.Size(1122, 24);
            this.menuMain.TabIndex = 1;
            this.menuMain.Text = "menuStrip1";
            // 
            // fileToolStripMenuItem
            // 
            this.fileToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.cmdChangeDevice,
            this.toolStripSeparator1,
            this.cmdExit});
            this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
            this.fileToolStripMenuItem.Size = new System.Drawing.Size(37, 20);
            this.fileToolStripMenuItem.Text = "&File";
            // 
            // cmdChangeDevice
            // 
            this.cmdChangeDevice.Name = "cmdChangeDevice";
            this.cmdChangeDevice.Size = new System.Drawing.Size(153, 22);
            this.cmdChangeDevice.Text = "&Change Device";
            this.cmdChangeDevice.Click += new System.EventHandler(this.cmdChangeDevice_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(150, 6);
            // 
            // cmdExit
            // 
            this.cmdExit.Name = "cmdExit";
            this.cmdExit.Size = new System.Drawing.Size(153, 22);
            this.cmdExit.Text = "E&xit";
            this.cmdExit.Click += new System.EventHandler(this.cmdExit_Click);
            // 
            // viewToolStripMenuItem
            // 
            this.viewToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.cmdScriptExecute});
            this.viewToolStripMenuItem.Name = "viewToolStripMenuItem";
            this.viewToolStripMenuItem.Size = new System.Drawing.Size(44, 20);
            this.viewToolStripMenuItem.Text = "&View";
            // 
            // cmdScriptExecute
            // 
            this.cmdScriptExecute.Name = "cmdScriptExecute";
            this.cmdScriptExecute.Size = new System.Drawing.Size(142, 22);
            this.cmdScriptExecute.Text = "Script &Viewer";
            this.cmdScriptExecute.ToolTipText = "Open the script executor window";
            this.cmdScriptExecute.Click += new System.EventHandler(this.cmdScriptExecute_Click);
            // 
            // scriptingToolStripMenuItem
            // 
            this.scriptingToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.cmdSendFullState,
            this.toolStripSeparator2,
            this.cmdSave,
            this.cmdLoad});
            this.scriptingToolStripMenuItem.Name = "scriptingToolStripMenuItem";
            this.scriptingToolStripMenuItem.Size = new System.Drawing.Size(66, 20);
            this.scriptingToolStripMenuItem.Text = "&Scripting";
            // 
            // cmdSendFullState
            // 
            this.cmdSendFullState.Name = "cmdSendFullState";
            this.cmdSendFullState.Size = new System.Drawing.Size(171, 22);
            this.cmdSendFullState.Text = "&Send Full State";
            this.cmdSendFullState.ToolTipText = "Transmits the entire module state to the device";
            this.cmdSendFullState.Click += new System.EventHandler(this.cmdSendFullState_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(168, 6);
            // 
            // cmdSave
            // 
            this.cmdSave.Name = "cmdSave";
            this.cmdSave.Size = new System.Drawing.Size(171, 22);
            this.cmdSave.Text = "&Save Module State";
            this.cmdSave.ToolTipText = "Save the current state of the module to file";
            this.cmdSave.Click += new System.EventHandler(this.cmdSave_Click);
            // 
            // cmdLoad
            // 
            this.cmdLoad.Name = "cmdLoad";
            this.cmdLoad.Size = new System.Drawing.Size(171, 22);
            this.cmdLoad.Text = "&Load Module State";
            this.cmdLoad.ToolTipText = "Load a module state from file";
            this.cmdLoad.Click += new System.EventHandler(this.cmdLoad_Click);
            // 
            // menuTools
            // 
            this.menuTools.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.cmdEditPinBounce,
            this.cmdCreatePattern,
            this.toolStripMenuItem3,
            this.openDebugLogToolStripMenuItem});
            this.menuTools.Name = "menuTools";
            this.menuTools.Size = new System.Drawing.Size(47, 20);
            this.menuTools.Text = "&Tools";
            // 
            // cmdEditPinBounce
            // 
            this.cmdEditPinBounce.Name = "cmdEditPinBounce";
            this.cmdEditPinBounce.Size = new System.Drawing.Size(201, 22);
            this.cmdEditPinBounce.Text = "&Import Custom Patterns";
            this.cmdEditPinBounce.ToolTipText = "Allows import of custom pin-bounce patterns";
            this.cmdEditPinBounce.Click += new System.EventHandler(this.cmdEditPinBounce_Click);
            // 
            // cmdCreatePattern
            // 
            this.cmdCreatePattern.Name = "cmdCreatePattern";
            this.cmdCreatePattern.Size = new System.Drawing.Size(201, 22);
            this.cmdCreatePattern.Text = "&Create Custom Patterns";
            this.cmdCreatePattern.Click += new System.EventHandler(this.cmdCreatePattern_Click);
            // 
            // toolStripMenuItem3
            // 
            this.toolStripMenuItem3.Name = "toolStripMenuItem3";
            this.toolStripMenuItem3.Size = new System.Drawing.Size(198, 6);
            // 
            // openDebugLogToolStripMenuItem
            // 
            this.openDebugLogToolStripMenuItem.Name = "openDebugLogToolStripMenuItem";
            this.openDebugLogToolStripMenuItem.Size = new System.Drawing.Size(201, 22);
            this.openDebugLogToolStripMenuItem.Text = "Open Debug Log";
            this.openDebugLogToolStripMenuItem.Click += new System.EventHandler(this.openDebugLogToolStripMenuItem_Click);
            // 
            // menuInjection
            // 
            this.menuInjection.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.cmdInjectSyncEnable,
            this.toolStripMenuItem4,
            this.cmdInjectCheckStatus});
            this.menuInjection.Name = "menuInjection";
            this.menuInjection.Size = new System.Drawing.Size(65, 20);
            this.menuInjection.Text = "&Injection";
            this.menuInjection.ToolTipText = "Controls for Power Injection";
            this.menuInjection.Visible = false;
            // 
            // cmdInjectSyncEnable
            // 
            this.cmdInjectSyncEnable.Name = "cmdInjectSyncEnable";
            this.cmdInjectSyncEnable.Size = new System.Drawing.Size(191, 22);
            this.cmdInjectSyncEnable.Text = "&Enable Injection Sync";
            this.cmdInjectSyncEnable.ToolTipText = "Enables power injection sync mode (Default: ON)";
            this.cmdInjectSyncEnable.Click += new System.EventHandler(this.cmdInjectSyncEnable_Click);
            // 
            // toolStripMenuItem4
            // 
            this.toolStripMenuItem4.Name = "toolStripMenuItem4";
            this.toolStripMenuItem4.Size = new System.Drawing.Size(188, 6);
            // 
            // cmdInjectCheckStatus
            // 
            this.cmdInjectCheckStatus.Name = "cmdInjectCheckStatus";
            this.cmdInjectCheckStatus.Size = new System.Drawing.Size(191, 22);
            this.cmdInjectCheckStatus.Text = "&Check Injection Status";
            this.cmdInjectCheckStatus.ToolTipText = "Checks the status of the Power Injection jumper";
            this.cmdInjectCheckStatus.Click += new System.EventHandler(this.cmdInjectCheckStatus_Click);
            // 
            // helpToolStripMenuItem
            // 
            this.helpToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.cmdHelp,
            this.cmdShowVersion});
            this.helpToolStripMenuItem.Name = "helpToolStripMenuItem";
            this.helpToolStripMenuItem.Size = new System.Drawing.Size(44, 20);
            this.helpToolStripMenuItem.Text = "&Help";
            // 
            // cmdHelp
            // 
            this.cmdHelp.Name = "cmdHelp";
            this.cmdHelp.Size = new System.Drawing.Size(112, 22);
            this.cmdHelp.Text = "&Help";
            this.cmdHelp.ToolTipText = "Open the TestMonkey Manual";
            this.cmdHelp.Click += new System.EventHandler(this.cmdHelp_Click);
            // 
            // cmdShowVersion
            // 
            this.cmdShowVersion.Name = "cmdShowVersion";
            this.cmdShowVersion.Size = new System.Drawing.Size(112, 22);
            this.cmdShowVersion.Text = "&Version";
            this.cmdShowVersion.ToolTipText = "Display the current software version";
            this.cmdShowVersion.Click += new System.EventHandler(this.cmdShowVersion_Click);
            // 
            // timerCycle
            // 
            this.timerCycle.Interval = 1000;
            this.timerCycle.Tick += new System.EventHandler(this.timerCycle_Tick);
            // 
            // timerMeasure
            // 
            this.timerMeasure.Interval = 3000;
            this.timerMeasure.Tick += new System.EventHandler(this.timerMeasure_Tick);
            // 
            // helpProvider1
            // 
            this.helpProvider1.HelpNamespace = ".\\\\TestMonkey2.chm";
            // 
            // timerStatus
            // 
            this.timerStatus.Interval = 1000;
            this.timerStatus.Tick += new System.EventHandler(this.timerStatus_Tick);
            // 
            // BreakerMainScreen
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(1122, 506);
            this.Controls.Add(this.tabControls);
            this.Controls.Add(this.menuMain);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MainMenuStrip = this.menuMain;
            this.MinimumSize = new System.Drawing.Size(399, 399);
            this.Name = "BreakerMainScreen";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "TestMonkey 2";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.BreakerMainScreen_FormClosing);
            this.Load += new System.EventHandler(this.OnLoad);
            this.Resize += new System.EventHandler(this.MainScreen_Resize);
            this.tabControls.ResumeLayout(false);
            this.pageActions.ResumeLayout(false);
            this.pageActions.PerformLayout();
            this.groupPicMeasurements.ResumeLayout(false);
            this.groupPicMeasurements.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.treePicMeasurements)).EndInit();
            this.groupPowerMeasurements.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.treePowerMeasurements)).EndInit();
            this.groupTrigger.ResumeLayout(false);
            this.groupTrigger.PerformLayout();
            this.panelTriggerInStatus.ResumeLayout(false);
            this.panelTriggerInStatus.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxGlitchAdv)).EndInit();
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudCyclesToRun)).EndInit();
            this.groupGlitching.ResumeLayout(false);
            this.groupGlitching.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxGlitch)).EndInit();
            this.pageSignals.ResumeLayout(false);
            this.pageSignals.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.treeSourceStates)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.treeSignalAssignment)).EndInit();
            this.pagePatterns.ResumeLayout(false);
            this.menuMain.ResumeLayout(false);
            this.menuMain.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        private System.Windows.Forms.TabControl tabControls;
        private System.Windows.Forms.TabPage pagePatterns;
        private System.Windows.Forms.MenuStrip menuMain;
        private Renmeza.Torridon.Controls.TimingDisplay displayPattern1;
        private Renmeza.Torridon.Controls.TimingSourceSetup setupSource1;
        private Renmeza.Torridon.Controls.TimingSourceSetup setupSource6;
        private Renmeza.Torridon.Controls.TimingSourceSetup setupSource5;
        private Renmeza.Torridon.Controls.TimingSourceSetup setupSource4;
        private Renmeza.Torridon.Controls.TimingSourceSetup setupSource3;
        private Renmeza.Torridon.Controls.TimingSourceSetup setupSource2;
        private System.Windows.Forms.ToolStripMenuItem viewToolStripMenuItem;
        private System.Windows.Forms.TabPage pageSignals;
        private Renmeza.Controls.TreeGrid.TreeGridView treeSignalAssignment;
        private System.Windows.Forms.RadioButton radioBySignals;
        private System.Windows.Forms.RadioButton radioByGroup;
        private Renmeza.Controls.TreeGrid.TreeGridView treeSourceStates;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.TabPage pageActions;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Button bPullModule;
        private System.Windows.Forms.Button bPlugModule;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.Label labPlugState;
        private System.Windows.Forms.GroupBox groupGlitching;
        private System.Windows.Forms.Button bGlitchPrbs;
        private System.Windows.Forms.Button bGlitchCycle;
        private System.Windows.Forms.Button bGlitOnce;
        private System.Windows.Forms.Button bStopGlitch;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.Label labGlitchCycleCount;
        private System.Windows.Forms.TextBox tbCycleCount;
        private System.Windows.Forms.ComboBox comboPrbsValue;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.TextBox tbGlitchLength;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.Label label12;
        private System.Windows.Forms.TextBox tbOffTime;
        private System.Windows.Forms.TextBox tbOnTime;
        private System.Windows.Forms.Button bToggleCycle;
        private System.Windows.Forms.TextBox tbCyclesRun;
        private System.Windows.Forms.NumericUpDown nudCyclesToRun;
        private System.Windows.Forms.Label label13;
        private System.Windows.Forms.Timer timerCycle;
        private System.Windows.Forms.Timer timerMeasure;
        private System.Windows.Forms.PictureBox pictureBoxGlitch;
        private System.Windows.Forms.Label label17;
        private System.Windows.Forms.Label label16;
        private System.Windows.Forms.ToolStripMenuItem scriptingToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem cmdSendFullState;
        private System.Windows.Forms.Label label25;
        private System.Windows.Forms.Label label24;
        private System.Windows.Forms.ToolStripMenuItem helpToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem cmdHelp;
        private System.Windows.Forms.HelpProvider helpProvider1;
        private System.Windows.Forms.Label labOffLength;
        private System.Windows.Forms.Label labGlitLength;
        private System.Windows.Forms.Label label26;
        private System.Windows.Forms.Label label15;
        private System.Windows.Forms.Label label20;
        private System.Windows.Forms.Label label21;
        private System.Windows.Forms.Label label19;
        private System.Windows.Forms.Label label18;
        private System.Windows.Forms.Label label27;
        private System.Windows.Forms.Label label14;
        private System.Windows.Forms.Button bUpdateVoltages;
        private System.Windows.Forms.CheckBox cbUpdateVolt;
        private System.Windows.Forms.ToolStripMenuItem cmdScriptExecute;
        private System.Windows.Forms.ToolStripMenuItem cmdShowVersion;
        private System.Windows.Forms.ToolStripMenuItem menuTools;
        private System.Windows.Forms.ToolStripMenuItem cmdEditPinBounce;
        private System.Windows.Forms.ToolStripMenuItem cmdCreatePattern;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem3;
        private System.Windows.Forms.PictureBox pictureBoxGlitchAdv;
        private System.Windows.Forms.GroupBox groupTrigger;
        private System.Windows.Forms.ComboBox comboTriggerOutMode;
        private System.Windows.Forms.Label label23;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.ComboBox comboTriggerInType;
        private System.Windows.Forms.ComboBox comboTriggerInMode;
        private System.Windows.Forms.Label label22;
        private System.Windows.Forms.Timer timerStatus;
        private System.Windows.Forms.Panel panelTriggerInStatus;
        private System.Windows.Forms.Label labelTriggerInStatus;
        private System.Windows.Forms.Label labTriggerInLight;
        private System.Windows.Forms.Label label28;
        private System.Windows.Forms.ComboBox comboTriggerInGlitchMode;
        private System.Windows.Forms.ToolStripMenuItem menuInjection;
        private System.Windows.Forms.ToolStripMenuItem cmdInjectSyncEnable;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem4;
        private System.Windows.Forms.ToolStripMenuItem cmdInjectCheckStatus;
        private System.Windows.Forms.ToolStripMenuItem openDebugLogToolStripMenuItem;
        private System.Windows.Forms.GroupBox groupPowerMeasurements;
        private Renmeza.Controls.TreeGrid.TreeGridView treePowerMeasurements;
        private System.Windows.Forms.GroupBox groupPicMeasurements;
        private System.Windows.Forms.Label labVoltText2;
        private System.Windows.Forms.Label labVoltText1;
        private Renmeza.Controls.TreeGrid.TreeGridView treePicMeasurements;
        private System.Windows.Forms.Label label29;
        private System.Windows.Forms.ComboBox comboTriggerInSource;
        private System.Windows.Forms.ToolStripMenuItem cmdSave;
        private System.Windows.Forms.ToolStripMenuItem cmdLoad;
        private System.Windows.Forms.ToolStripMenuItem fileToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem cmdChangeDevice;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripMenuItem cmdExit;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
    }
}
