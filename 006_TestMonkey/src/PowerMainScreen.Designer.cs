namespace TestMonkey
    {
    partial class PowerMainScreen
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

        #region Windows Form Designer generated code
        private void InitializeComponent()
            {
            this.components = new System.ComponentModel.Container();
            this.flowMain = new System.Windows.Forms.FlowLayoutPanel();
            this.groupPowerOutput = new System.Windows.Forms.GroupBox();
            this.tablePowerOutput = new System.Windows.Forms.TableLayoutPanel();
            this.labPort1ManualControl = new System.Windows.Forms.Label();
            this.numeric12vDcLevel = new System.Windows.Forms.NumericUpDown();
            this.labPort2ManualControl = new System.Windows.Forms.Label();
            this.numeric5vDcLevel = new System.Windows.Forms.NumericUpDown();
            this.bPowerUp = new System.Windows.Forms.Button();
            this.bPowerDown = new System.Windows.Forms.Button();
            this.groupMeasurements = new System.Windows.Forms.GroupBox();
            this.tableMeasurements = new System.Windows.Forms.TableLayoutPanel();
            this.lab12v = new System.Windows.Forms.Label();
            this.tb12vValue = new System.Windows.Forms.TextBox();
            this.lab12i = new System.Windows.Forms.Label();
            this.tb12iValue = new System.Windows.Forms.TextBox();
            this.lab12p = new System.Windows.Forms.Label();
            this.tb12pValue = new System.Windows.Forms.TextBox();
            this.lab5v = new System.Windows.Forms.Label();
            this.tb5vValue = new System.Windows.Forms.TextBox();
            this.lab5i = new System.Windows.Forms.Label();
            this.tb5iValue = new System.Windows.Forms.TextBox();
            this.lab5p = new System.Windows.Forms.Label();
            this.tb5pValue = new System.Windows.Forms.TextBox();
            this.groupRecord = new System.Windows.Forms.GroupBox();
            this.tableRecord = new System.Windows.Forms.TableLayoutPanel();
            this.checkRecord12v = new System.Windows.Forms.CheckBox();
            this.checkRecord12i = new System.Windows.Forms.CheckBox();
            this.checkRecord5v = new System.Windows.Forms.CheckBox();
            this.checkRecord5i = new System.Windows.Forms.CheckBox();
            this.labAveMode = new System.Windows.Forms.Label();
            this.comboAveMode = new System.Windows.Forms.ComboBox();
            this.labRecordTriggerMode = new System.Windows.Forms.Label();
            this.comboRecordTriggerMode = new System.Windows.Forms.ComboBox();
            this.labRecordTriggerType = new System.Windows.Forms.Label();
            this.comboRecordTriggerType = new System.Windows.Forms.ComboBox();
            this.labPreRecord = new System.Windows.Forms.Label();
            this.numericPreRecord = new System.Windows.Forms.NumericUpDown();
            this.labMemoryDepth = new System.Windows.Forms.Label();
            this.numericMemoryDepth = new System.Windows.Forms.NumericUpDown();
            this.labRecordTime = new System.Windows.Forms.Label();
            this.tbRecordTime = new System.Windows.Forms.TextBox();
            this.groupTriggers = new System.Windows.Forms.GroupBox();
            this.tableTriggers = new System.Windows.Forms.TableLayoutPanel();
            this.labPatternTriggerMode = new System.Windows.Forms.Label();
            this.comboPatternTriggerMode = new System.Windows.Forms.ComboBox();
            this.labPatternTriggerType = new System.Windows.Forms.Label();
            this.comboPatternTriggerType = new System.Windows.Forms.ComboBox();
            this.labTriggerOutAction = new System.Windows.Forms.Label();
            this.comboTriggerOutAction = new System.Windows.Forms.ComboBox();
            this.labPowerTriggerMode = new System.Windows.Forms.Label();
            this.comboPowerTriggerMode = new System.Windows.Forms.ComboBox();
            this.groupThresholds = new System.Windows.Forms.GroupBox();
            this.tableThresholds = new System.Windows.Forms.TableLayoutPanel();
            this.labTrigOutThresh_1 = new System.Windows.Forms.Label();
            this.numeric12vCurrentThresh = new System.Windows.Forms.NumericUpDown();
            this.comboTrigOut12vCurrent = new System.Windows.Forms.ComboBox();
            this.cb12vCurrThreshDisable = new System.Windows.Forms.CheckBox();
            this.numeric12vPowerThresh = new System.Windows.Forms.NumericUpDown();
            this.comboTrigOut12vPower = new System.Windows.Forms.ComboBox();
            this.cb12vPowerThreshDisable = new System.Windows.Forms.CheckBox();
            this.labTrigOutThresh_2 = new System.Windows.Forms.Label();
            this.numeric5vCurrentThresh = new System.Windows.Forms.NumericUpDown();
            this.comboTrigOut5vCurrent = new System.Windows.Forms.ComboBox();
            this.cb5vCurrThreshDisable = new System.Windows.Forms.CheckBox();
            this.numeric5vPowerThresh = new System.Windows.Forms.NumericUpDown();
            this.comboTrigOut5vPower = new System.Windows.Forms.ComboBox();
            this.cb5vPowerThreshDisable = new System.Windows.Forms.CheckBox();
            this.groupOutputLimit = new System.Windows.Forms.GroupBox();
            this.tableOutputLimit = new System.Windows.Forms.TableLayoutPanel();
            this.labOutputLimit12v = new System.Windows.Forms.Label();
            this.numeric12vOutputVoltageLimit = new System.Windows.Forms.NumericUpDown();
            this.labOutputLimit5v = new System.Windows.Forms.Label();
            this.numeric5vOutputVoltageLimit = new System.Windows.Forms.NumericUpDown();
            this.groupOutputConfig = new System.Windows.Forms.GroupBox();
            this.tableOutputConfig = new System.Windows.Forms.TableLayoutPanel();
            this.checkOutputPulldown12v = new System.Windows.Forms.CheckBox();
            this.checkOutputPulldown5v = new System.Windows.Forms.CheckBox();
            this.checkOutputCaps12v = new System.Windows.Forms.CheckBox();
            this.checkOutputCaps5v = new System.Windows.Forms.CheckBox();
            this.labOutputMode = new System.Windows.Forms.Label();
            this.comboOutputMode = new System.Windows.Forms.ComboBox();
            this.labOutModeValue = new System.Windows.Forms.Label();
            this.timerStatus = new System.Windows.Forms.Timer(this.components);
            this.timerPushGraph = new System.Windows.Forms.Timer(this.components);
            this.menuMain = new System.Windows.Forms.MenuStrip();
            this.menuFile = new System.Windows.Forms.ToolStripMenuItem();
            this.cmdChangeDevice = new System.Windows.Forms.ToolStripMenuItem();
            this.cmdExit = new System.Windows.Forms.ToolStripMenuItem();
            this.menuTools = new System.Windows.Forms.ToolStripMenuItem();
            this.cmdOutputPatternEditor = new System.Windows.Forms.ToolStripMenuItem();
            this.menuHelp = new System.Windows.Forms.ToolStripMenuItem();
            this.cmdShowVersion = new System.Windows.Forms.ToolStripMenuItem();
            this.flowMain.SuspendLayout();
            this.groupPowerOutput.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numeric12vDcLevel)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numeric5vDcLevel)).BeginInit();
            this.groupMeasurements.SuspendLayout();
            this.groupRecord.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericPreRecord)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericMemoryDepth)).BeginInit();
            this.groupTriggers.SuspendLayout();
            this.groupThresholds.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numeric12vCurrentThresh)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numeric12vPowerThresh)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numeric5vCurrentThresh)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numeric5vPowerThresh)).BeginInit();
            this.groupOutputLimit.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numeric12vOutputVoltageLimit)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numeric5vOutputVoltageLimit)).BeginInit();
            this.groupOutputConfig.SuspendLayout();
            this.SuspendLayout();
            // 
            // flowMain
            // 
            this.flowMain.AutoScroll = true;
            this.flowMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.flowMain.Controls.Add(this.groupPowerOutput);
            this.flowMain.Controls.Add(this.groupMeasurements);
            this.flowMain.Controls.Add(this.groupRecord);
            this.flowMain.Controls.Add(this.groupTriggers);
            this.flowMain.Controls.Add(this.groupThresholds);
            this.flowMain.Controls.Add(this.groupOutputLimit);
            this.flowMain.Controls.Add(this.groupOutputConfig);
            this.flowMain.Name = "flowMain";
            // 
            // groupPowerOutput
            // 
            this.groupPowerOutput.AutoSize = true;
            this.groupPowerOutput.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.groupPowerOutput.Controls.Add(this.tablePowerOutput);
            this.groupPowerOutput.Name = "groupPowerOutput";
            this.groupPowerOutput.Text = "Power Output";
            // 
            // tablePowerOutput
            // 
            this.tablePowerOutput.AutoSize = true;
            this.tablePowerOutput.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tablePowerOutput.ColumnCount = 2;
            this.tablePowerOutput.Location = new System.Drawing.Point(6, 19);
            this.tablePowerOutput.Name = "tablePowerOutput";
            this.tablePowerOutput.RowCount = 3;
            this.tablePowerOutput.Controls.Add(this.labPort1ManualControl, 0, 0);
            this.tablePowerOutput.Controls.Add(this.numeric12vDcLevel, 1, 0);
            this.tablePowerOutput.Controls.Add(this.labPort2ManualControl, 0, 1);
            this.tablePowerOutput.Controls.Add(this.numeric5vDcLevel, 1, 1);
            this.tablePowerOutput.Controls.Add(this.bPowerUp, 0, 2);
            this.tablePowerOutput.Controls.Add(this.bPowerDown, 1, 2);
            this.labPort1ManualControl.AutoSize = true;
            this.labPort1ManualControl.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.labPort1ManualControl.Name = "labPort1ManualControl";
            this.labPort1ManualControl.Text = "12v Output (mV)";
            this.numeric12vDcLevel.Maximum = new decimal(new int[] { 65535, 0, 0, 0 });
            this.numeric12vDcLevel.Name = "numeric12vDcLevel";
            this.labPort2ManualControl.AutoSize = true;
            this.labPort2ManualControl.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.labPort2ManualControl.Name = "labPort2ManualControl";
            this.labPort2ManualControl.Text = "5v Output (mV)";
            this.numeric5vDcLevel.Maximum = new decimal(new int[] { 65535, 0, 0, 0 });
            this.numeric5vDcLevel.Name = "numeric5vDcLevel";
            this.bPowerUp.AutoSize = true;
            this.bPowerUp.Name = "bPowerUp";
            this.bPowerUp.Text = "Power Up";
            this.bPowerUp.Click += new System.EventHandler(this.bPowerUp_Click);
            this.bPowerDown.AutoSize = true;
            this.bPowerDown.Name = "bPowerDown";
            this.bPowerDown.Text = "Power Down";
            this.bPowerDown.Click += new System.EventHandler(this.bPowerDown_Click);
            // 
            // groupMeasurements
            // 
            this.groupMeasurements.AutoSize = true;
            this.groupMeasurements.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.groupMeasurements.Controls.Add(this.tableMeasurements);
            this.groupMeasurements.Name = "groupMeasurements";
            this.groupMeasurements.Text = "Measurements";
            // 
            // tableMeasurements
            // 
            this.tableMeasurements.AutoSize = true;
            this.tableMeasurements.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tableMeasurements.ColumnCount = 2;
            this.tableMeasurements.Location = new System.Drawing.Point(6, 19);
            this.tableMeasurements.Name = "tableMeasurements";
            this.tableMeasurements.RowCount = 6;
            this.tableMeasurements.Controls.Add(this.lab12v, 0, 0);
            this.tableMeasurements.Controls.Add(this.tb12vValue, 1, 0);
            this.tableMeasurements.Controls.Add(this.lab12i, 0, 1);
            this.tableMeasurements.Controls.Add(this.tb12iValue, 1, 1);
            this.tableMeasurements.Controls.Add(this.lab12p, 0, 2);
            this.tableMeasurements.Controls.Add(this.tb12pValue, 1, 2);
            this.tableMeasurements.Controls.Add(this.lab5v, 0, 3);
            this.tableMeasurements.Controls.Add(this.tb5vValue, 1, 3);
            this.tableMeasurements.Controls.Add(this.lab5i, 0, 4);
            this.tableMeasurements.Controls.Add(this.tb5iValue, 1, 4);
            this.tableMeasurements.Controls.Add(this.lab5p, 0, 5);
            this.tableMeasurements.Controls.Add(this.tb5pValue, 1, 5);
            this.lab12v.AutoSize = true;
            this.lab12v.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.lab12v.Name = "lab12v";
            this.lab12v.Text = "12v Channel";
            this.tb12vValue.ReadOnly = true;
            this.tb12vValue.Name = "tb12vValue";
            this.lab12i.AutoSize = true;
            this.lab12i.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.lab12i.Name = "lab12i";
            this.lab12i.Text = "12v Channel";
            this.tb12iValue.ReadOnly = true;
            this.tb12iValue.Name = "tb12iValue";
            this.lab12p.AutoSize = true;
            this.lab12p.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.lab12p.Name = "lab12p";
            this.lab12p.Text = "12v Channel";
            this.tb12pValue.ReadOnly = true;
            this.tb12pValue.Name = "tb12pValue";
            this.lab5v.AutoSize = true;
            this.lab5v.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.lab5v.Name = "lab5v";
            this.lab5v.Text = "5v Channel";
            this.tb5vValue.ReadOnly = true;
            this.tb5vValue.Name = "tb5vValue";
            this.lab5i.AutoSize = true;
            this.lab5i.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.lab5i.Name = "lab5i";
            this.lab5i.Text = "5v Channel";
            this.tb5iValue.ReadOnly = true;
            this.tb5iValue.Name = "tb5iValue";
            this.lab5p.AutoSize = true;
            this.lab5p.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.lab5p.Name = "lab5p";
            this.lab5p.Text = "5v Channel";
            this.tb5pValue.ReadOnly = true;
            this.tb5pValue.Name = "tb5pValue";
            // 
            // groupRecord
            // 
            this.groupRecord.AutoSize = true;
            this.groupRecord.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.groupRecord.Controls.Add(this.tableRecord);
            this.groupRecord.Name = "groupRecord";
            this.groupRecord.Text = "Recording";
            // 
            // tableRecord
            // 
            this.tableRecord.AutoSize = true;
            this.tableRecord.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tableRecord.ColumnCount = 2;
            this.tableRecord.Location = new System.Drawing.Point(6, 19);
            this.tableRecord.Name = "tableRecord";
            this.tableRecord.RowCount = 8;
            this.tableRecord.Controls.Add(this.checkRecord12v, 0, 0);
            this.tableRecord.Controls.Add(this.checkRecord12i, 1, 0);
            this.tableRecord.Controls.Add(this.checkRecord5v, 0, 1);
            this.tableRecord.Controls.Add(this.checkRecord5i, 1, 1);
            this.tableRecord.Controls.Add(this.labAveMode, 0, 2);
            this.tableRecord.Controls.Add(this.comboAveMode, 1, 2);
            this.tableRecord.Controls.Add(this.labRecordTriggerMode, 0, 3);
            this.tableRecord.Controls.Add(this.comboRecordTriggerMode, 1, 3);
            this.tableRecord.Controls.Add(this.labRecordTriggerType, 0, 4);
            this.tableRecord.Controls.Add(this.comboRecordTriggerType, 1, 4);
            this.tableRecord.Controls.Add(this.labPreRecord, 0, 5);
            this.tableRecord.Controls.Add(this.numericPreRecord, 1, 5);
            this.tableRecord.Controls.Add(this.labMemoryDepth, 0, 6);
            this.tableRecord.Controls.Add(this.numericMemoryDepth, 1, 6);
            this.tableRecord.Controls.Add(this.labRecordTime, 0, 7);
            this.tableRecord.Controls.Add(this.tbRecordTime, 1, 7);
            this.checkRecord12v.AutoSize = true;
            this.checkRecord12v.Name = "checkRecord12v";
            this.checkRecord12v.Text = "Record 12v Voltage";
            this.checkRecord12i.AutoSize = true;
            this.checkRecord12i.Name = "checkRecord12i";
            this.checkRecord12i.Text = "Record 12v Current";
            this.checkRecord5v.AutoSize = true;
            this.checkRecord5v.Name = "checkRecord5v";
            this.checkRecord5v.Text = "Record 5v Voltage";
            this.checkRecord5i.AutoSize = true;
            this.checkRecord5i.Name = "checkRecord5i";
            this.checkRecord5i.Text = "Record 5v Current";
            this.labAveMode.AutoSize = true;
            this.labAveMode.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.labAveMode.Name = "labAveMode";
            this.labAveMode.Text = "Averaging";
            this.comboAveMode.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboAveMode.Items.AddRange(new object[] { "0 samples", "2 samples", "4 samples", "8 samples", "16 samples", "32 samples", "64 samples", "128 samples", "256 samples", "512 samples", "1k samples", "2k samples", "4k samples", "8k samples", "16k samples", "32k samples" });
            this.comboAveMode.Name = "comboAveMode";
            this.labRecordTriggerMode.AutoSize = true;
            this.labRecordTriggerMode.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.labRecordTriggerMode.Name = "labRecordTriggerMode";
            this.labRecordTriggerMode.Text = "Trigger Mode";
            this.comboRecordTriggerMode.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboRecordTriggerMode.Items.AddRange(new object[] { "MANUAL", "EXTERNAL", "PATTERN", "THRESHOLD" });
            this.comboRecordTriggerMode.Name = "comboRecordTriggerMode";
            this.labRecordTriggerType.AutoSize = true;
            this.labRecordTriggerType.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.labRecordTriggerType.Name = "labRecordTriggerType";
            this.labRecordTriggerType.Text = "Trigger Type";
            this.comboRecordTriggerType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboRecordTriggerType.Items.AddRange(new object[] { "RISING", "FALLING" });
            this.comboRecordTriggerType.Name = "comboRecordTriggerType";
            this.labPreRecord.AutoSize = true;
            this.labPreRecord.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.labPreRecord.Name = "labPreRecord";
            this.labPreRecord.Text = "Pre-Record (%)";
            this.numericPreRecord.Maximum = new decimal(new int[] { 100, 0, 0, 0 });
            this.numericPreRecord.Name = "numericPreRecord";
            this.labMemoryDepth.AutoSize = true;
            this.labMemoryDepth.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.labMemoryDepth.Name = "labMemoryDepth";
            this.labMemoryDepth.Text = "Memory Depth (%)";
            this.numericMemoryDepth.Maximum = new decimal(new int[] { 100, 0, 0, 0 });
            this.numericMemoryDepth.Value = new decimal(new int[] { 100, 0, 0, 0 });
            this.numericMemoryDepth.Name = "numericMemoryDepth";
            this.labRecordTime.AutoSize = true;
            this.labRecordTime.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.labRecordTime.Name = "labRecordTime";
            this.labRecordTime.Text = "Record Time";
            this.tbRecordTime.ReadOnly = true;
            this.tbRecordTime.Name = "tbRecordTime";
            // 
            // groupTriggers
            // 
            this.groupTriggers.AutoSize = true;
            this.groupTriggers.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.groupTriggers.Controls.Add(this.tableTriggers);
            this.groupTriggers.Name = "groupTriggers";
            this.groupTriggers.Text = "Triggers";
            // 
            // tableTriggers
            // 
            this.tableTriggers.AutoSize = true;
            this.tableTriggers.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tableTriggers.ColumnCount = 2;
            this.tableTriggers.Location = new System.Drawing.Point(6, 19);
            this.tableTriggers.Name = "tableTriggers";
            this.tableTriggers.RowCount = 4;
            this.tableTriggers.Controls.Add(this.labPatternTriggerMode, 0, 0);
            this.tableTriggers.Controls.Add(this.comboPatternTriggerMode, 1, 0);
            this.tableTriggers.Controls.Add(this.labPatternTriggerType, 0, 1);
            this.tableTriggers.Controls.Add(this.comboPatternTriggerType, 1, 1);
            this.tableTriggers.Controls.Add(this.labTriggerOutAction, 0, 2);
            this.tableTriggers.Controls.Add(this.comboTriggerOutAction, 1, 2);
            this.tableTriggers.Controls.Add(this.labPowerTriggerMode, 0, 3);
            this.tableTriggers.Controls.Add(this.comboPowerTriggerMode, 1, 3);
            this.labPatternTriggerMode.AutoSize = true;
            this.labPatternTriggerMode.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.labPatternTriggerMode.Name = "labPatternTriggerMode";
            this.labPatternTriggerMode.Text = "Pattern Trigger Mode";
            this.comboPatternTriggerMode.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboPatternTriggerMode.Items.AddRange(new object[] { "MANUAL", "EXTERNAL" });
            this.comboPatternTriggerMode.Name = "comboPatternTriggerMode";
            this.labPatternTriggerType.AutoSize = true;
            this.labPatternTriggerType.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.labPatternTriggerType.Name = "labPatternTriggerType";
            this.labPatternTriggerType.Text = "Pattern Trigger Type";
            this.comboPatternTriggerType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboPatternTriggerType.Items.AddRange(new object[] { "RISING", "FALLING" });
            this.comboPatternTriggerType.Name = "comboPatternTriggerType";
            this.labTriggerOutAction.AutoSize = true;
            this.labTriggerOutAction.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.labTriggerOutAction.Name = "labTriggerOutAction";
            this.labTriggerOutAction.Text = "Trigger Out Action";
            this.comboTriggerOutAction.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboTriggerOutAction.Items.AddRange(new object[] { "OFF", "PATTERN", "RECORD", "THRESHOLD" });
            this.comboTriggerOutAction.Name = "comboTriggerOutAction";
            this.labPowerTriggerMode.AutoSize = true;
            this.labPowerTriggerMode.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.labPowerTriggerMode.Name = "labPowerTriggerMode";
            this.labPowerTriggerMode.Text = "Power Trigger Mode";
            this.comboPowerTriggerMode.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboPowerTriggerMode.Items.AddRange(new object[] { "MANUAL", "EXTERNAL" });
            this.comboPowerTriggerMode.Name = "comboPowerTriggerMode";
            // 
            // groupThresholds
            // 
            this.groupThresholds.AutoSize = true;
            this.groupThresholds.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.groupThresholds.Controls.Add(this.tableThresholds);
            this.groupThresholds.Name = "groupThresholds";
            this.groupThresholds.Text = "Trigger Out Thresholds";
            // 
            // tableThresholds
            // 
            this.tableThresholds.AutoSize = true;
            this.tableThresholds.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tableThresholds.ColumnCount = 4;
            this.tableThresholds.Location = new System.Drawing.Point(6, 19);
            this.tableThresholds.Name = "tableThresholds";
            this.tableThresholds.RowCount = 4;
            this.tableThresholds.Controls.Add(this.labTrigOutThresh_1, 0, 0);
            this.tableThresholds.Controls.Add(this.numeric12vCurrentThresh, 1, 0);
            this.tableThresholds.Controls.Add(this.comboTrigOut12vCurrent, 2, 0);
            this.tableThresholds.Controls.Add(this.cb12vCurrThreshDisable, 3, 0);
            this.tableThresholds.Controls.Add(this.numeric12vPowerThresh, 1, 1);
            this.tableThresholds.Controls.Add(this.comboTrigOut12vPower, 2, 1);
            this.tableThresholds.Controls.Add(this.cb12vPowerThreshDisable, 3, 1);
            this.tableThresholds.Controls.Add(this.labTrigOutThresh_2, 0, 2);
            this.tableThresholds.Controls.Add(this.numeric5vCurrentThresh, 1, 2);
            this.tableThresholds.Controls.Add(this.comboTrigOut5vCurrent, 2, 2);
            this.tableThresholds.Controls.Add(this.cb5vCurrThreshDisable, 3, 2);
            this.tableThresholds.Controls.Add(this.numeric5vPowerThresh, 1, 3);
            this.tableThresholds.Controls.Add(this.comboTrigOut5vPower, 2, 3);
            this.tableThresholds.Controls.Add(this.cb5vPowerThreshDisable, 3, 3);
            this.labTrigOutThresh_1.AutoSize = true;
            this.labTrigOutThresh_1.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.labTrigOutThresh_1.Name = "labTrigOutThresh_1";
            this.labTrigOutThresh_1.Text = "12v Channel Thresholds";
            this.numeric12vCurrentThresh.DecimalPlaces = 3;
            this.numeric12vCurrentThresh.Maximum = new decimal(new int[] { 100, 0, 0, 0 });
            this.numeric12vCurrentThresh.Name = "numeric12vCurrentThresh";
            this.comboTrigOut12vCurrent.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboTrigOut12vCurrent.Items.AddRange(new object[] { "mA", "A" });
            this.comboTrigOut12vCurrent.Name = "comboTrigOut12vCurrent";
            this.cb12vCurrThreshDisable.AutoSize = true;
            this.cb12vCurrThreshDisable.Name = "cb12vCurrThreshDisable";
            this.cb12vCurrThreshDisable.Text = "Disable";
            this.numeric12vPowerThresh.DecimalPlaces = 3;
            this.numeric12vPowerThresh.Maximum = new decimal(new int[] { 100, 0, 0, 0 });
            this.numeric12vPowerThresh.Name = "numeric12vPowerThresh";
            this.comboTrigOut12vPower.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboTrigOut12vPower.Items.AddRange(new object[] { "uW", "mW", "W" });
            this.comboTrigOut12vPower.Name = "comboTrigOut12vPower";
            this.cb12vPowerThreshDisable.AutoSize = true;
            this.cb12vPowerThreshDisable.Name = "cb12vPowerThreshDisable";
            this.cb12vPowerThreshDisable.Text = "Disable";
            this.labTrigOutThresh_2.AutoSize = true;
            this.labTrigOutThresh_2.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.labTrigOutThresh_2.Name = "labTrigOutThresh_2";
            this.labTrigOutThresh_2.Text = "5v Channel Thresholds";
            this.numeric5vCurrentThresh.DecimalPlaces = 3;
            this.numeric5vCurrentThresh.Maximum = new decimal(new int[] { 100, 0, 0, 0 });
            this.numeric5vCurrentThresh.Name = "numeric5vCurrentThresh";
            this.comboTrigOut5vCurrent.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboTrigOut5vCurrent.Items.AddRange(new object[] { "mA", "A" });
            this.comboTrigOut5vCurrent.Name = "comboTrigOut5vCurrent";
            this.cb5vCurrThreshDisable.AutoSize = true;
            this.cb5vCurrThreshDisable.Name = "cb5vCurrThreshDisable";
            this.cb5vCurrThreshDisable.Text = "Disable";
            this.numeric5vPowerThresh.DecimalPlaces = 3;
            this.numeric5vPowerThresh.Maximum = new decimal(new int[] { 100, 0, 0, 0 });
            this.numeric5vPowerThresh.Name = "numeric5vPowerThresh";
            this.comboTrigOut5vPower.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboTrigOut5vPower.Items.AddRange(new object[] { "uW", "mW", "W" });
            this.comboTrigOut5vPower.Name = "comboTrigOut5vPower";
            this.cb5vPowerThreshDisable.AutoSize = true;
            this.cb5vPowerThreshDisable.Name = "cb5vPowerThreshDisable";
            this.cb5vPowerThreshDisable.Text = "Disable";
            // 
            // groupOutputLimit
            // 
            this.groupOutputLimit.AutoSize = true;
            this.groupOutputLimit.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.groupOutputLimit.Controls.Add(this.tableOutputLimit);
            this.groupOutputLimit.Name = "groupOutputLimit";
            this.groupOutputLimit.Text = "Output Voltage Limit (mV)";
            // 
            // tableOutputLimit
            // 
            this.tableOutputLimit.AutoSize = true;
            this.tableOutputLimit.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tableOutputLimit.ColumnCount = 2;
            this.tableOutputLimit.Location = new System.Drawing.Point(6, 19);
            this.tableOutputLimit.Name = "tableOutputLimit";
            this.tableOutputLimit.RowCount = 2;
            this.tableOutputLimit.Controls.Add(this.labOutputLimit12v, 0, 0);
            this.tableOutputLimit.Controls.Add(this.numeric12vOutputVoltageLimit, 1, 0);
            this.tableOutputLimit.Controls.Add(this.labOutputLimit5v, 0, 1);
            this.tableOutputLimit.Controls.Add(this.numeric5vOutputVoltageLimit, 1, 1);
            this.labOutputLimit12v.AutoSize = true;
            this.labOutputLimit12v.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.labOutputLimit12v.Name = "labOutputLimit12v";
            this.labOutputLimit12v.Text = "12v Voltage";
            this.numeric12vOutputVoltageLimit.Maximum = new decimal(new int[] { 100, 0, 0, 0 });
            this.numeric12vOutputVoltageLimit.Name = "numeric12vOutputVoltageLimit";
            this.labOutputLimit5v.AutoSize = true;
            this.labOutputLimit5v.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.labOutputLimit5v.Name = "labOutputLimit5v";
            this.labOutputLimit5v.Text = "5v Voltage";
            this.numeric5vOutputVoltageLimit.Maximum = new decimal(new int[] { 100, 0, 0, 0 });
            this.numeric5vOutputVoltageLimit.Name = "numeric5vOutputVoltageLimit";
            // 
            // groupOutputConfig
            // 
            this.groupOutputConfig.AutoSize = true;
            this.groupOutputConfig.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.groupOutputConfig.Controls.Add(this.tableOutputConfig);
            this.groupOutputConfig.Name = "groupOutputConfig";
            this.groupOutputConfig.Text = "Output Configuration";
            // 
            // tableOutputConfig
            // 
            this.tableOutputConfig.AutoSize = true;
            this.tableOutputConfig.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tableOutputConfig.ColumnCount = 2;
            this.tableOutputConfig.Location = new System.Drawing.Point(6, 19);
            this.tableOutputConfig.Name = "tableOutputConfig";
            this.tableOutputConfig.RowCount = 4;
            this.tableOutputConfig.Controls.Add(this.checkOutputPulldown12v, 0, 0);
            this.tableOutputConfig.Controls.Add(this.checkOutputPulldown5v, 1, 0);
            this.tableOutputConfig.Controls.Add(this.checkOutputCaps12v, 0, 1);
            this.tableOutputConfig.Controls.Add(this.checkOutputCaps5v, 1, 1);
            this.tableOutputConfig.Controls.Add(this.labOutputMode, 0, 2);
            this.tableOutputConfig.Controls.Add(this.comboOutputMode, 1, 2);
            this.tableOutputConfig.Controls.Add(this.labOutModeValue, 0, 3);
            this.checkOutputPulldown12v.AutoSize = true;
            this.checkOutputPulldown12v.Name = "checkOutputPulldown12v";
            this.checkOutputPulldown12v.Text = "12v Output Pull-Down Enable";
            this.checkOutputPulldown5v.AutoSize = true;
            this.checkOutputPulldown5v.Name = "checkOutputPulldown5v";
            this.checkOutputPulldown5v.Text = "5v Output Pull-Down Enable";
            this.checkOutputCaps12v.AutoSize = true;
            this.checkOutputCaps12v.Name = "checkOutputCaps12v";
            this.checkOutputCaps12v.Text = "12v Output Capacitance Enable";
            this.checkOutputCaps5v.AutoSize = true;
            this.checkOutputCaps5v.Name = "checkOutputCaps5v";
            this.checkOutputCaps5v.Text = "5v Output Capacitance Enable";
            this.labOutputMode.AutoSize = true;
            this.labOutputMode.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.labOutputMode.Name = "labOutputMode";
            this.labOutputMode.Text = "Output Mode";
            this.comboOutputMode.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboOutputMode.Items.AddRange(new object[] { "STANDARD", "EXTENDED" });
            this.comboOutputMode.Name = "comboOutputMode";
            this.labOutModeValue.AutoSize = true;
            this.labOutModeValue.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.labOutModeValue.Name = "labOutModeValue";
            this.labOutModeValue.Text = "-";
            // 
            // timerStatus
            // 
            this.timerStatus.Interval = 1000;
            this.timerStatus.Tick += new System.EventHandler(this.timerStatus_Tick);
            // 
            // timerPushGraph
            // 
            this.timerPushGraph.Interval = 500;
            // 
            // menuMain
            // 
            this.menuMain.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { this.menuFile, this.menuTools, this.menuHelp });
            this.menuMain.Name = "menuMain";
            this.menuFile.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] { this.cmdChangeDevice, this.cmdExit });
            this.menuFile.Text = "&File";
            this.cmdChangeDevice.Text = "&Change Device";
            this.cmdChangeDevice.Click += new System.EventHandler(this.cmdChangeDevice_Click);
            this.cmdExit.Text = "E&xit";
            this.cmdExit.Click += new System.EventHandler(this.cmdExit_Click);
            this.menuTools.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] { this.cmdOutputPatternEditor });
            this.menuTools.Text = "&Tools";
            this.cmdOutputPatternEditor.Text = "&Output Pattern Editor";
            this.cmdOutputPatternEditor.Click += new System.EventHandler(this.cmdOutputPatternEditor_Click);
            this.menuHelp.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] { this.cmdShowVersion });
            this.menuHelp.Text = "&Help";
            this.cmdShowVersion.Text = "&Version";
            this.cmdShowVersion.Click += new System.EventHandler(this.cmdShowVersion_Click);
            // 
            // PowerMainScreen
            // 
            this.ClientSize = new System.Drawing.Size(1000, 640);
            this.Controls.Add(this.flowMain);
            this.Controls.Add(this.menuMain);
            this.MainMenuStrip = this.menuMain;
            this.Icon = global::TestMonkey.Properties.Resources.TestMonkey;
            this.Name = "PowerMainScreen";
            this.Text = "TestMonkey 2";
            this.Load += new System.EventHandler(this.OnLoad);
            ((System.ComponentModel.ISupportInitialize)(this.numeric12vDcLevel)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numeric5vDcLevel)).EndInit();
            this.groupPowerOutput.ResumeLayout(false);
            this.groupPowerOutput.PerformLayout();
            this.groupMeasurements.ResumeLayout(false);
            this.groupMeasurements.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericPreRecord)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericMemoryDepth)).EndInit();
            this.groupRecord.ResumeLayout(false);
            this.groupRecord.PerformLayout();
            this.groupTriggers.ResumeLayout(false);
            this.groupTriggers.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numeric12vCurrentThresh)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numeric12vPowerThresh)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numeric5vCurrentThresh)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numeric5vPowerThresh)).EndInit();
            this.groupThresholds.ResumeLayout(false);
            this.groupThresholds.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numeric12vOutputVoltageLimit)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numeric5vOutputVoltageLimit)).EndInit();
            this.groupOutputLimit.ResumeLayout(false);
            this.groupOutputLimit.PerformLayout();
            this.groupOutputConfig.ResumeLayout(false);
            this.groupOutputConfig.PerformLayout();
            this.flowMain.ResumeLayout(false);
            this.flowMain.PerformLayout();
            this.ResumeLayout(false);
            }
        #endregion

        private System.Windows.Forms.FlowLayoutPanel flowMain;
        private System.Windows.Forms.GroupBox groupPowerOutput;
        private System.Windows.Forms.TableLayoutPanel tablePowerOutput;
        private System.Windows.Forms.Label labPort1ManualControl;
        internal System.Windows.Forms.NumericUpDown numeric12vDcLevel;
        private System.Windows.Forms.Label labPort2ManualControl;
        internal System.Windows.Forms.NumericUpDown numeric5vDcLevel;
        private System.Windows.Forms.Button bPowerUp;
        private System.Windows.Forms.Button bPowerDown;
        private System.Windows.Forms.GroupBox groupMeasurements;
        private System.Windows.Forms.TableLayoutPanel tableMeasurements;
        private System.Windows.Forms.Label lab12v;
        private System.Windows.Forms.TextBox tb12vValue;
        private System.Windows.Forms.Label lab12i;
        private System.Windows.Forms.TextBox tb12iValue;
        private System.Windows.Forms.Label lab12p;
        private System.Windows.Forms.TextBox tb12pValue;
        private System.Windows.Forms.Label lab5v;
        private System.Windows.Forms.TextBox tb5vValue;
        private System.Windows.Forms.Label lab5i;
        private System.Windows.Forms.TextBox tb5iValue;
        private System.Windows.Forms.Label lab5p;
        private System.Windows.Forms.TextBox tb5pValue;
        private System.Windows.Forms.GroupBox groupRecord;
        private System.Windows.Forms.TableLayoutPanel tableRecord;
        private System.Windows.Forms.CheckBox checkRecord12v;
        private System.Windows.Forms.CheckBox checkRecord12i;
        private System.Windows.Forms.CheckBox checkRecord5v;
        private System.Windows.Forms.CheckBox checkRecord5i;
        private System.Windows.Forms.Label labAveMode;
        private System.Windows.Forms.ComboBox comboAveMode;
        private System.Windows.Forms.Label labRecordTriggerMode;
        private System.Windows.Forms.ComboBox comboRecordTriggerMode;
        private System.Windows.Forms.Label labRecordTriggerType;
        private System.Windows.Forms.ComboBox comboRecordTriggerType;
        private System.Windows.Forms.Label labPreRecord;
        private System.Windows.Forms.NumericUpDown numericPreRecord;
        private System.Windows.Forms.Label labMemoryDepth;
        private System.Windows.Forms.NumericUpDown numericMemoryDepth;
        private System.Windows.Forms.Label labRecordTime;
        private System.Windows.Forms.TextBox tbRecordTime;
        private System.Windows.Forms.GroupBox groupTriggers;
        private System.Windows.Forms.TableLayoutPanel tableTriggers;
        private System.Windows.Forms.Label labPatternTriggerMode;
        private System.Windows.Forms.ComboBox comboPatternTriggerMode;
        private System.Windows.Forms.Label labPatternTriggerType;
        private System.Windows.Forms.ComboBox comboPatternTriggerType;
        private System.Windows.Forms.Label labTriggerOutAction;
        private System.Windows.Forms.ComboBox comboTriggerOutAction;
        private System.Windows.Forms.Label labPowerTriggerMode;
        private System.Windows.Forms.ComboBox comboPowerTriggerMode;
        private System.Windows.Forms.GroupBox groupThresholds;
        private System.Windows.Forms.TableLayoutPanel tableThresholds;
        private System.Windows.Forms.Label labTrigOutThresh_1;
        private System.Windows.Forms.NumericUpDown numeric12vCurrentThresh;
        private System.Windows.Forms.ComboBox comboTrigOut12vCurrent;
        private System.Windows.Forms.CheckBox cb12vCurrThreshDisable;
        private System.Windows.Forms.NumericUpDown numeric12vPowerThresh;
        private System.Windows.Forms.ComboBox comboTrigOut12vPower;
        private System.Windows.Forms.CheckBox cb12vPowerThreshDisable;
        private System.Windows.Forms.Label labTrigOutThresh_2;
        private System.Windows.Forms.NumericUpDown numeric5vCurrentThresh;
        private System.Windows.Forms.ComboBox comboTrigOut5vCurrent;
        private System.Windows.Forms.CheckBox cb5vCurrThreshDisable;
        private System.Windows.Forms.NumericUpDown numeric5vPowerThresh;
        private System.Windows.Forms.ComboBox comboTrigOut5vPower;
        private System.Windows.Forms.CheckBox cb5vPowerThreshDisable;
        private System.Windows.Forms.GroupBox groupOutputLimit;
        private System.Windows.Forms.TableLayoutPanel tableOutputLimit;
        private System.Windows.Forms.Label labOutputLimit12v;
        private System.Windows.Forms.NumericUpDown numeric12vOutputVoltageLimit;
        private System.Windows.Forms.Label labOutputLimit5v;
        private System.Windows.Forms.NumericUpDown numeric5vOutputVoltageLimit;
        private System.Windows.Forms.GroupBox groupOutputConfig;
        private System.Windows.Forms.TableLayoutPanel tableOutputConfig;
        private System.Windows.Forms.CheckBox checkOutputPulldown12v;
        private System.Windows.Forms.CheckBox checkOutputPulldown5v;
        private System.Windows.Forms.CheckBox checkOutputCaps12v;
        private System.Windows.Forms.CheckBox checkOutputCaps5v;
        private System.Windows.Forms.Label labOutputMode;
        private System.Windows.Forms.ComboBox comboOutputMode;
        private System.Windows.Forms.Label labOutModeValue;
        private System.Windows.Forms.Timer timerStatus;
        private System.Windows.Forms.Timer timerPushGraph;
        private System.Windows.Forms.MenuStrip menuMain;
        private System.Windows.Forms.ToolStripMenuItem menuFile;
        private System.Windows.Forms.ToolStripMenuItem cmdChangeDevice;
        private System.Windows.Forms.ToolStripMenuItem cmdExit;
        private System.Windows.Forms.ToolStripMenuItem menuTools;
        private System.Windows.Forms.ToolStripMenuItem cmdOutputPatternEditor;
        private System.Windows.Forms.ToolStripMenuItem menuHelp;
        private System.Windows.Forms.ToolStripMenuItem cmdShowVersion;
        }
    }
