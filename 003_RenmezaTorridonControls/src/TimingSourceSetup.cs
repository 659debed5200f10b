/*
 * Editor panel that shows one TimingSource and writes the user's edits back into it. Assigning
 * Source rebuilds every control from the object while a guard flag is set. Control handlers that
 * run during that rebuild may still write to the source, but they raise no SettingsUpdated. After
 * the rebuild, each control handler copies its value into the source, re-applies which inputs are
 * enabled from the source's Enabled flag and bounce mode, then raises SettingsUpdated. User bounce
 * pattern names come from BouncePatterns, and their data is fetched by name through the callback
 * given to SetCustomBounceRequest.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Renmeza.Torridon.Helpers;

namespace Renmeza.Torridon.Controls
{
    public class TimingSourceSetup : UserControl
    {
        /// <summary>
        /// Raised after a control edit has been copied into the source; never raised while
        /// mSettingUp is true.
        /// </summary>
        public delegate void SettingUpdated_Handler();
        public event SettingUpdated_Handler SettingsUpdated;

        /// <summary>
        /// Callback that returns the pattern bits for a pattern name, or null when it finds none.
        /// </summary>
        public delegate bool[] CustomPatternRequest(string FileName);
        /// <summary>
        /// Stays null until SetCustomBounceRequest is called; until then every comboPattern
        /// selection ends in the warning box.
        /// </summary>
        CustomPatternRequest BounceRequest;

        private TimingSource mSource;
        /// <summary>
        /// True only while SourcePresentSetup loads values into the controls, so
        /// Notify_SettingUpdated can tell loading from user edits.
        /// </summary>
        private bool mSettingUp;
        private List<string> mBouncePatterns;

        public TimingSourceSetup()
        {
            InitializeComponent();
            InitControls();
            mSource = null;
            mBouncePatterns = new List<string>();
            BounceRequest = null;
        }

        public void SetCustomBounceRequest(CustomPatternRequest RequestHandler)
        {
            BounceRequest = RequestHandler;
        }

        #region Control Handling

        /// <summary>
        /// Starts the panel in its no-source state, with every input disabled and all times zeroed.
        /// </summary>
        private void InitControls()
        {
            ttbInitialDelay.Enabled = false;
            ttbLength.Enabled = false;
            ttbPeriod.Enabled = false;
            comboEnabled.Enabled = false;
            comboMode.Enabled = false;
            comboPattern.Enabled = false;
            ttbInitialDelay.Time = new TimeValue(0, TimeUnit.nS);
            ttbLength.Time = new TimeValue(0, TimeUnit.nS);
            ttbPeriod.Time = new TimeValue(0, TimeUnit.nS);

            // At run time this fires comboEnabled_SelectedIndexChanged; with mSource still null,
            // that only disables comboEnabled.
            if (!DesignMode)
                comboEnabled.SelectedIndex = 0;
        }

        /// <summary>
        /// Copies mSource into the controls, or resets them when it is null. The mode list is built
        /// from the source's availability flags, so only supported modes can be selected.
        /// </summary>
        private void SourcePresentSetup()
        {
            mSettingUp = true;

            if (mSource == null)
            {
                ttbInitialDelay.Enabled = false;
                ttbLength.Enabled = false;
                ttbPeriod.Enabled = false;
                comboEnabled.Enabled = false;
                comboMode.Enabled = false;
                comboPattern.Enabled = false;
                ttbInitialDelay.Time = new TimeValue(0, TimeUnit.nS);
                ttbLength.Time = new TimeValue(0, TimeUnit.nS);
                ttbPeriod.Time = new TimeValue(0, TimeUnit.nS);
                comboEnabled.SelectedIndex = 0;
                comboMode.Items.Clear();
            }
            else
            {
                // Items must exist before SelectedItem is assigned below, or the selection cannot
                // match.
                comboMode.Items.Clear();
                comboMode.Items.Add("None");
                if (mSource.BounceAvail)
                    comboMode.Items.Add("Simple");
                if (mSource.UserBounceAvail)
                    comboMode.Items.Add("User");

                ttbInitialDelay.Time = mSource.InitialDelay;

                if (mSource.BounceAvail)
                {
                    ttbLength.Time = mSource.BounceLength;
                    // A zero length is shown as None whatever PinBounceMode holds. Selecting None
                    // runs comboMode_SelectedIndexChanged, which sets the source's mode to None,
                    // its length to 0 and its period to 10 µs.
                    if (mSource.BounceLength.TimeVal > 0)
                        comboMode.SelectedItem = mSource.PinBounceMode.ToString();
                    else
                        comboMode.SelectedItem = "None";
                    // The period is read after the mode is selected, so it shows any period the
                    // mode handler just wrote.
                    ttbPeriod.Time = mSource.BouncePeriod;
                    numericDuty.Value = mSource.BounceDutyCycle;
                }
                else
                {
                    comboMode.SelectedItem = "None";
                    // Without bounce support the mode stays on None and cannot be changed.
                    comboMode.Enabled = false;
                }

                if (mSource.EnableAvail)
                {
                    if (mSource.Enabled)
                        comboEnabled.SelectedItem = "ENABLED";
                    else
                        comboEnabled.SelectedItem = "DISABLED";
                    comboEnabled.Enabled = true;
                }
                else
                {
                    // A source without an enable option is shown as enabled, with the combo
                    // locked.
                    comboEnabled.SelectedItem = "ENABLED";
                    comboEnabled.Enabled = false;
                }

                labHeading.Text = mSource.Name;
                labHeading.ForeColor = mSource.SourceColor;

                // Runs last because the selection handlers above may have changed Enabled or
                // PinBounceMode.
                SetEnableState();
            }
            mSettingUp = false;
        }

        /// <summary>
        /// Re-reads the current source into the controls without raising SettingsUpdated.
        /// </summary>
        public void RefreshDisplay()
        {
            SourcePresentSetup();
        }

        /// <summary>
        /// When the source is disabled, every input below the State combo is off. When it is
        /// enabled, length, period and duty need Simple or User mode, and the pattern list needs
        /// User mode.
        /// </summary>
        private void SetEnableState()
        {
            if (mSource != null)
            {
                if (mSource.Enabled)
                {
                    ttbInitialDelay.Enabled = true;
                    if (mSource.BounceAvail)
                        comboMode.Enabled = true;

                    if (mSource.PinBounceMode == TimingSource.BouncePatternType.None)
                    {
                        ttbLength.Enabled = false;
                        ttbPeriod.Enabled = false;
                        comboPattern.Enabled = false;
                        numericDuty.Enabled = false;
                    }
                    else if (mSource.PinBounceMode == TimingSource.BouncePatternType.Simple)
                    {
                        ttbLength.Enabled = true;
                        ttbPeriod.Enabled = true;
                        comboPattern.Enabled = false;
                        numericDuty.Enabled = true;
                    }
                    else if (mSource.PinBounceMode == TimingSource.BouncePatternType.User)
                    {
                        ttbLength.Enabled = true;
                        ttbPeriod.Enabled = true;
                        comboPattern.Enabled = true;
                        numericDuty.Enabled = true;
                    }
                }
                else
                {
                    ttbInitialDelay.Enabled = false;
                    comboMode.Enabled = false;
                    ttbLength.Enabled = false;
                    ttbPeriod.Enabled = false;
                    comboPattern.Enabled = false;
                    numericDuty.Enabled = false;
                }
            }
            else
                comboEnabled.Enabled = false;
        }

        private void Notify_SettingUpdated()
        {
            if ((SettingsUpdated != null) && (!mSettingUp))
                SettingsUpdated();
        }

        #endregion

        #region Object Supplied Properties and Parameters

        /// <summary>
        /// Any assignment, including null or the same object, rebuilds the whole display.
        /// </summary>
        public TimingSource Source
        {
            set
            {
                mSource = value;
                SourcePresentSetup();
            }

            get
            {
                return mSource;
            }
        }

        /// <summary>
        /// Replaces the list and refills comboPattern; null leaves the combo empty.
        /// </summary>
        public List<string> BouncePatterns
        {
            set
            {
                mBouncePatterns = value;
                comboPattern.Items.Clear();
                if (mBouncePatterns != null)
                {
                    foreach (string s in mBouncePatterns)
                        comboPattern.Items.Add(s);
                }
            }
            get
            {
                return mBouncePatterns;
            }
        }

        #endregion

        #region Notifications and Handling of control events

        /// <summary>
        /// Sets Enabled from the selected text; any text other than "ENABLED" counts as disabled.
        /// </summary>
        private void comboEnabled_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (mSource != null)
            {
                if (comboEnabled.SelectedItem.ToString() == "ENABLED")
                    mSource.Enabled = true;
                else
                    mSource.Enabled = false;
            }
            SetEnableState();
            Notify_SettingUpdated();
        }

        private void ttbInitialDelay_TimeChanged()
        {
            if (mSource != null)
            {
                mSource.InitialDelay = ttbInitialDelay.Time;
            }
            Notify_SettingUpdated();
        }

        /// <summary>
        /// These mode defaults are written into the source's TimeValue objects by SetTime; this
        /// handler does not copy them into the text boxes.
        /// </summary>
        private void comboMode_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (mSource != null)
            {
                if (comboMode.Text == "None")
                {
                    mSource.PinBounceMode = TimingSource.BouncePatternType.None;
                    mSource.BounceLength.SetTime(0, TimeUnit.uS);
                    // Choosing None resets the period to 10 µs, which is within ttbPeriod's 0.1 nS
                    // minimum.
                    mSource.BouncePeriod.SetTime(10, TimeUnit.uS);
                }
                else if (comboMode.Text == "Simple")
                {
                    mSource.PinBounceMode = TimingSource.BouncePatternType.Simple;
                    // A length of 0 or less would make the display show None again on the next
                    // refresh, so a 1 ms length is supplied.
                    if (mSource.BounceLength.TimeVal <= 0)
                        mSource.BounceLength.SetTime(1, TimeUnit.mS);

                }
                else if (comboMode.Text == "User")
                {
                    mSource.PinBounceMode = TimingSource.BouncePatternType.User;
                    if (mSource.BounceLength.TimeVal <= 0)
                        mSource.BounceLength.SetTime(1, TimeUnit.mS);
                    // User mode gets a 112-element all-false pattern if the source has none yet.
                    if (mSource.CustomPattern == null)
                        mSource.CustomPattern = new bool[112];
                }
            }
            SetEnableState();
            Notify_SettingUpdated();
        }

        private void ttbLength_TimeChanged()
        {
            if (mSource != null)
                mSource.BounceLength = ttbLength.Time;
            Notify_SettingUpdated();
        }

        private void ttbPeriod_TimeChanged()
        {
            if (mSource != null)
                mSource.BouncePeriod = ttbPeriod.Time;
            Notify_SettingUpdated();
        }

        /// <summary>
        /// Asks the callback for the selected name's data. On null it shows a warning and keeps the
        /// previous pattern, but SettingsUpdated is raised in both cases.
        /// </summary>
        private void comboPattern_SelectedIndexChanged(object sender, EventArgs e)
        {
            bool[] newCustom = null;

            if (BounceRequest != null)
                newCustom = BounceRequest(comboPattern.Text);

            if (newCustom == null)
            {
                MessageBox.Show("Bounce pattern name invalid or no pattern data found!",
                    "No Pattern Found", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            else
                mSource.CustomPattern = newCustom;

            Notify_SettingUpdated();
        }

        /// <summary>
        /// The NumericUpDown keeps its default 0 to 100 range, since no minimum or maximum is set;
        /// the cast drops the decimal fraction.
        /// </summary>
        private void numericDuty_ValueChanged(object sender, EventArgs e)
        {
            if (mSource != null)
                mSource.BounceDutyCycle = (int)numericDuty.Value;

            Notify_SettingUpdated();
        }


        #endregion

        #region Windows Form Designer generated code

        /// <summary>
        /// Designer container released in Dispose; no component is added to it in
        /// InitializeComponent.
        /// </summary>
        private IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout and subscribes the handlers above to their controls' change events.
        /// Period has a 0.1 nS minimum, while length and initial delay may be zero.
        /// </summary>
        private void InitializeComponent()
        {
            labHeading = new Label();
            label1 = new Label();
            label2 = new Label();
            label3 = new Label();
            comboMode = new ComboBox();
            label4 = new Label();
            groupBox1 = new GroupBox();
            numericDuty = new NumericUpDown();
            label7 = new Label();
            comboPattern = new ComboBox();
            label5 = new Label();
            ttbPeriod = new TimeTextBox();
            ttbLength = new TimeTextBox();
            groupBox2 = new GroupBox();
            label6 = new Label();
            ttbInitialDelay = new TimeTextBox();
            comboEnabled = new ComboBox();
            groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)numericDuty).BeginInit();
            groupBox2.SuspendLayout();
            SuspendLayout();
            // 
            // labHeading
            // 
            labHeading.Font = new Font("Trebuchet MS", 12F, FontStyle.Regular, GraphicsUnit.Point, 0);
            labHeading.Location = new System.Drawing.Point(0, 0);
            labHeading.Name = "labHeading";
            labHeading.Size = new System.Drawing.Size(179, 20);
            labHeading.TabIndex = 0;
            labHeading.Text = "Source X";
            labHeading.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // label1
            // 
            label1.Location = new System.Drawing.Point(6, 39);
            label1.Name = "label1";
            label1.Size = new System.Drawing.Size(68, 13);
            label1.TabIndex = 2;
            label1.Text = "Initial Delay";
            label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // label2
            // 
            label2.Location = new System.Drawing.Point(9, 37);
            label2.Name = "label2";
            label2.Size = new System.Drawing.Size(66, 20);
            label2.TabIndex = 4;
            label2.Text = "Length";
            label2.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // label3
            // 
            label3.Location = new System.Drawing.Point(9, 59);
            label3.Name = "label3";
            label3.Size = new System.Drawing.Size(66, 20);
            label3.TabIndex = 6;
            label3.Text = "Period";
            label3.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // comboMode
            // 
            comboMode.DropDownStyle = ComboBoxStyle.DropDownList;
            comboMode.FormattingEnabled = true;
            comboMode.Location = new System.Drawing.Point(77, 17);
            comboMode.Name = "comboMode";
            comboMode.Size = new System.Drawing.Size(86, 21);
            comboMode.TabIndex = 7;
            comboMode.SelectedIndexChanged += comboMode_SelectedIndexChanged;
            // 
            // label4
            // 
            label4.Location = new System.Drawing.Point(9, 16);
            label4.Name = "label4";
            label4.Size = new System.Drawing.Size(66, 21);
            label4.TabIndex = 8;
            label4.Text = "Mode";
            label4.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // groupBox1
            // 
            groupBox1.Controls.Add(numericDuty);
            groupBox1.Controls.Add(label7);
            groupBox1.Controls.Add(comboPattern);
            groupBox1.Controls.Add(label5);
            groupBox1.Controls.Add(ttbPeriod);
            groupBox1.Controls.Add(ttbLength);
            groupBox1.Controls.Add(label4);
            groupBox1.Controls.Add(label3);
            groupBox1.Controls.Add(comboMode);
            groupBox1.Controls.Add(label2);
            groupBox1.Location = new System.Drawing.Point(4, 87);
            groupBox1.Name = "groupBox1";
            groupBox1.Size = new System.Drawing.Size(170, 132);
            groupBox1.TabIndex = 9;
            groupBox1.TabStop = false;
            groupBox1.Text = "Pin Bounce Settings";
            // 
            // numericDuty
            // 
            numericDuty.Location = new System.Drawing.Point(77, 83);
            numericDuty.Name = "numericDuty";
            numericDuty.Size = new System.Drawing.Size(86, 20);
            numericDuty.TabIndex = 14;
            numericDuty.Value = new decimal(new int[] { 1, 0, 0, 0 });
            numericDuty.ValueChanged += numericDuty_ValueChanged;
            // 
            // label7
            // 
            label7.Location = new System.Drawing.Point(9, 80);
            label7.Name = "label7";
            label7.Size = new System.Drawing.Size(66, 20);
            label7.TabIndex = 13;
            label7.Text = "Duty Cycle";
            label7.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // comboPattern
            // 
            comboPattern.DropDownStyle = ComboBoxStyle.DropDownList;
            comboPattern.DropDownWidth = 200;
            comboPattern.FormattingEnabled = true;
            comboPattern.Location = new System.Drawing.Point(77, 104);
            comboPattern.Name = "comboPattern";
            comboPattern.Size = new System.Drawing.Size(86, 21);
            comboPattern.TabIndex = 12;
            comboPattern.SelectedIndexChanged += comboPattern_SelectedIndexChanged;
            // 
            // label5
            // 
            label5.Location = new System.Drawing.Point(9, 103);
            label5.Name = "label5";
            label5.Size = new System.Drawing.Size(66, 21);
            label5.TabIndex = 11;
            label5.Text = "User Pattern";
            label5.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // ttbPeriod
            // 
            ttbPeriod.Location = new System.Drawing.Point(77, 62);
            ttbPeriod.Maximum = new TimeValue(double.MaxValue, TimeUnit.S);
            ttbPeriod.Minimum = new TimeValue(0.1D, TimeUnit.nS);
            ttbPeriod.Name = "ttbPeriod";
            ttbPeriod.Size = new System.Drawing.Size(86, 20);
            ttbPeriod.TabIndex = 10;
            ttbPeriod.Text = "10 uS";
            ttbPeriod.Time = new TimeValue(10D, TimeUnit.uS);
            ttbPeriod.TimeChanged += ttbPeriod_TimeChanged;
            // 
            // ttbLength
            // 
            ttbLength.Location = new System.Drawing.Point(77, 40);
            ttbLength.Maximum = new TimeValue(double.MaxValue, TimeUnit.S);
            ttbLength.Minimum = new TimeValue(0D, TimeUnit.nS);
            ttbLength.Name = "ttbLength";
            ttbLength.Size = new System.Drawing.Size(86, 20);
            ttbLength.TabIndex = 9;
            ttbLength.Text = "0";
            ttbLength.Time = new TimeValue(0D, TimeUnit.nS);
            ttbLength.TimeChanged += ttbLength_TimeChanged;
            // 
            // groupBox2
            // 
            groupBox2.Controls.Add(label6);
            groupBox2.Controls.Add(ttbInitialDelay);
            groupBox2.Controls.Add(comboEnabled);
            groupBox2.Controls.Add(label1);
            groupBox2.Location = new System.Drawing.Point(5, 23);
            groupBox2.Name = "groupBox2";
            groupBox2.Size = new System.Drawing.Size(170, 62);
            groupBox2.TabIndex = 10;
            groupBox2.TabStop = false;
            groupBox2.Text = "Basic Settings";
            // 
            // label6
            // 
            label6.Location = new System.Drawing.Point(6, 18);
            label6.Name = "label6";
            label6.Size = new System.Drawing.Size(68, 13);
            label6.TabIndex = 14;
            label6.Text = "State";
            label6.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // ttbInitialDelay
            // 
            ttbInitialDelay.Location = new System.Drawing.Point(76, 36);
            ttbInitialDelay.Maximum = new TimeValue(double.MaxValue, TimeUnit.S);
            ttbInitialDelay.Minimum = new TimeValue(0D, TimeUnit.nS);
            ttbInitialDelay.Name = "ttbInitialDelay";
            ttbInitialDelay.Size = new System.Drawing.Size(86, 20);
            ttbInitialDelay.TabIndex = 3;
            ttbInitialDelay.Text = "0";
            ttbInitialDelay.Time = new TimeValue(0D, TimeUnit.nS);
            ttbInitialDelay.TimeChanged += ttbInitialDelay_TimeChanged;
            // 
            // comboEnabled
            // 
            comboEnabled.FormattingEnabled = true;
            comboEnabled.Items.AddRange(new object[] { "ENABLED", "DISABLED" });
            comboEnabled.Location = new System.Drawing.Point(76, 15);
            comboEnabled.Name = "comboEnabled";
            comboEnabled.Size = new System.Drawing.Size(86, 21);
            comboEnabled.TabIndex = 13;
            comboEnabled.SelectedIndexChanged += comboEnabled_SelectedIndexChanged;
            // 
            // TimingSourceSetup
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            BorderStyle = BorderStyle.FixedSingle;
            Controls.Add(groupBox2);
            Controls.Add(groupBox1);
            Controls.Add(labHeading);
            DoubleBuffered = true;
            MaximumSize = new System.Drawing.Size(300, 300);
            MinimumSize = new System.Drawing.Size(100, 100);
            Name = "TimingSourceSetup";
            Size = new System.Drawing.Size(179, 224);
            groupBox1.ResumeLayout(false);
            groupBox1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)numericDuty).EndInit();
            groupBox2.ResumeLayout(false);
            groupBox2.PerformLayout();
            ResumeLayout(false);
        }

        private Label labHeading;
        private Label label1;
        private Label label2;
        private Label label3;
        private ComboBox comboMode;
        private Label label4;
        private GroupBox groupBox1;
        private GroupBox groupBox2;
        private TimeTextBox ttbPeriod;
        private TimeTextBox ttbLength;
        private TimeTextBox ttbInitialDelay;
        private ComboBox comboPattern;
        private Label label5;
        private Label label6;
        private ComboBox comboEnabled;
        private NumericUpDown numericDuty;
        private Label label7;

        #endregion

    }
}
