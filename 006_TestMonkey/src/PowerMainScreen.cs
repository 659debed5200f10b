/*
 * Shows a two-port power module in a WinForms screen: it reads the module's settings, output
 * patterns and live readings into controls, and sends button commands back. SyncAllFromDevice is
 * the main path: it shows a wait splash, syncs the module, reads the patterns, then sets labels,
 * control ranges, control values and measurements in that order. Ranges come before values because
 * a NumericUpDown rejects a value outside its Minimum and Maximum. Port 0 feeds the controls named
 * 12v and port 1 those named 5v. After a good first sync, a status timer keeps calling
 * UpdateAllMeasurements, and mIsSyncing is raised while controls are filled.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Renmeza.Torridon.StandardModules;
using Renmeza.Torridon.Devices;
using Renmeza.Torridon.LookAndFeel;
using System.Threading;
using System.Diagnostics;
using Renmeza.Torridon.Helpers;
using TestMonkey.Properties;
using Renmeza.Torridon.WinUsb;


namespace TestMonkey
    {
    public partial class PowerMainScreen : AbstractMainScreen
        {   

        // define how many points we push to the powermodule scope
        // we want to see about 30 seconds of data
        // 30 seconds / ( (time duration per point / 1000 == secs per point) * points visible )
        private static readonly int PUSH_CHART_LENGTH = 60;

        //Module, read by the output pattern editor
        internal TorridonPowerModule mModule;

        /// <summary>
        /// Set while controls are filled from the device, so their change handlers can tell these
        /// changes from user edits.
        /// </summary>
        bool mIsSyncing;
        /// <summary>
        /// Splash shown during a sync; it is null when no splash is open, so ShowSyncDialog and
        /// CloseSyncDialog can both be called more than once without harm.
        /// </summary>
        SyncSplash mSyncWaitDialog;
        /// <summary>
        /// The output pattern editor while it is open; UpdateAllMeasurements redraws it.
        /// </summary>
        PowerPatternEditor mOutputEditor;

        /// <summary>
        /// The last good measurements per port (mV, mA, mW); a failed read keeps these on screen.
        /// </summary>
        int mLast5vValue, mLast5iValue, mLast5pValue;
        int mLast12vValue, mLast12iValue, mLast12pValue;

        //Constructors
        public PowerMainScreen(TorridonPowerModule Module, InternalController ParentClass) : base(Module, ParentClass)
            {
            // The splash and the pattern editor start out null; each is created only when needed
            // and checked for null before use.
            InitializeComponent();
            mSyncWaitDialog = null;
            mOutputEditor = null;
            mIsSyncing = false;
            }

        /// <summary>
        /// Reads every setting and both output patterns from the module, then fills the labels,
        /// ranges, controls and measurements. A failed read is reported and gives false.
        /// </summary>
        public bool SyncAllFromDevice()
            {
            bool blRetValue = false;
            try
                {
                // The splash opens before the long device exchange so it is on screen while the
                // module is read.
                ShowSyncDialog();
                mIsSyncing = true;
                // Reads all settings from the device; the response is logged whether it succeeds
                // or fails.
                CommandResponse resTmp = mModule.SyncFromDevice();
                LogCmdResponse(resTmp);

                // Pattern reads run only when the main sync succeeded, because of &&
                // short-circuiting. The screen is filled only if both succeed.
                if (resTmp.Status == CommandResponse_Status.RESPONSE_OK && SyncPatternsFromDevice())
                    {
                    // Labels, then ranges, then values: SetControlOptions sets the NumericUpDown
                    // limits that the values written by UpdateScreenControls must fit inside.
                    SetControlLabels();
                    SetControlOptions();
                    UpdateScreenControls();
                    UpdateAllMeasurements();
                    blRetValue = true;
                    }
                else
                    {
                    // The message includes the main sync response, even when only the pattern read
                    // failed.
                    ExceptionThrown("Error - Failed to sync correctly\nCheck connections and contact support@device-vendor.example if the problem persists\n\nException: " + resTmp.Message, true, null);
                    }
                }
            catch
                {
                // Any exception during the sync gives false without a message of its own. The
                // finally block still clears the flag and closes the splash.
                blRetValue = false;
                }
            finally
                {
                // UpdateScreenControls and UpdateAllMeasurements each clear mIsSyncing when they
                // finish, so the flag does not nest. This line makes sure it is false after every
                // path.
                mIsSyncing = false;
                CloseSyncDialog();
                }
            return blRetValue;
            }

        /// <summary>
        /// Reads the output pattern of each port and the repeat count from the module into the
        /// model, which the output pattern editor shows.
        /// </summary>
        internal bool SyncPatternsFromDevice()
            {
            // Starts true and is ANDed with each port's result, so one failed port makes the whole
            // result false while the other ports are still read and logged.
            bool blRetValue = true;
            List<PowerModulePort.PowerModulePatternPoint> points;
            int repeats;
            CommandResponse res;
            foreach (PowerModulePort port in mModule.Model_GetPortData())
                {
                // The final true argument goes with the model update described above; the local
                // points list is not used here.
                res = mModule.GetOutputPattern(port.PortName, out points, true);
                LogCmdResponse(res);
                blRetValue &= res.Status == CommandResponse_Status.RESPONSE_OK;
                }
            // The repeat count is read after every port, and a failure here also makes the result
            // false.
            res = mModule.GetPatternRepeats(out repeats, true);
            LogCmdResponse(res);
            return blRetValue && res.Status == CommandResponse_Status.RESPONSE_OK;
            }

        /// <summary>
        /// Sends the output pattern of each port, as edited in the model, to the module.
        /// </summary>
        internal void UpdateModulePatterns()
            {
            foreach (PowerModulePort port in mModule.Model_GetPortData())
                {
                // One set command per port, in the model's port order; each response is logged but
                // not checked, so a failed upload does not stop the rest.
                LogCmdResponse(mModule.SetOutputPattern(port.PortName));
                }
            }

        /// <summary>
        /// Copies the device's current settings into the controls. Each section runs only when the
        /// module model reports that feature, and any exception is traced and reported through
        /// ExceptionThrown.
        /// </summary>
        private bool UpdateScreenControls()
            {

            bool returnVal = true;

            try
                {
                // Raised so the change handlers ignore the values written below; the finally block
                // lowers it.
                mIsSyncing = true;
                String readVal;
                int powerVal;
                bool boolVal;

                mModule.Model_GetPortData();

                // Port 1's DC level goes to the 5v control and port 0's to the 12v control; this
                // cross mapping is used all through this file.
                mModule.GetPortDcLevel(mModule.Model_GetPort(1).PortName, out powerVal);
                this.numeric5vDcLevel.Value = powerVal;

                mModule.GetPortDcLevel(mModule.Model_GetPort(0).PortName, out powerVal);
                this.numeric12vDcLevel.Value = powerVal;

                // Exactly one power button is enabled: Power Down while the module reports powered
                // up, Power Up otherwise.
                mModule.GetPowerUpState(out boolVal);
                if (boolVal)
                    {
                    bPowerDown.Enabled = true;
                    bPowerUp.Enabled = false;
                    }
                else
                    {
                    bPowerDown.Enabled = false;
                    bPowerUp.Enabled = true;
                    }
                mModule.GetRecordAverageMode(out readVal);
                // The average mode text is matched by its leading token, including the trailing
                // space, so "2 " and "2k ", or "32 " and "32k ", cannot be confused. For example
                // "1k ..." selects index 10. Text that matches none of these leaves the selection
                // as it was.
                if (readVal.IndexOf("0 ") == 0) { comboAveMode.SelectedIndex = 0; }
                else if (readVal.IndexOf("2 ") == 0) { comboAveMode.SelectedIndex = 1; }
                else if (readVal.IndexOf("4 ") == 0) { comboAveMode.SelectedIndex = 2; }
                else if (readVal.IndexOf("8 ") == 0) { comboAveMode.SelectedIndex = 3; }
                else if (readVal.IndexOf("16 ") == 0) { comboAveMode.SelectedIndex = 4; }
                else if (readVal.IndexOf("32 ") == 0) { comboAveMode.SelectedIndex = 5; }
                else if (readVal.IndexOf("64 ") == 0) { comboAveMode.SelectedIndex = 6; }
                else if (readVal.IndexOf("128 ") == 0) { comboAveMode.SelectedIndex = 7; }
                else if (readVal.IndexOf("256 ") == 0) { comboAveMode.SelectedIndex = 8; }
                else if (readVal.IndexOf("512 ") == 0) { comboAveMode.SelectedIndex = 9; }
                else if (readVal.IndexOf("1k ") == 0) { comboAveMode.SelectedIndex = 10; }
                else if (readVal.IndexOf("2k ") == 0) { comboAveMode.SelectedIndex = 11; }
                else if (readVal.IndexOf("4k ") == 0) { comboAveMode.SelectedIndex = 12; }
                else if (readVal.IndexOf("8k ") == 0) { comboAveMode.SelectedIndex = 13; }
                else if (readVal.IndexOf("16k ") == 0) { comboAveMode.SelectedIndex = 14; }
                else if (readVal.IndexOf("32k ") == 0) { comboAveMode.SelectedIndex = 15; }

                mModule.GetRecordTriggerMode(out readVal);
                // SelectedItem is set to the raw device string; a string that is not in the
                // combo's list selects nothing.
                comboRecordTriggerMode.SelectedItem = readVal;

                mModule.GetRecordTriggerType(out readVal);
                comboRecordTriggerType.SelectedItem = readVal;

                mModule.GetPatternRunExternalTriggerType(out readVal);
                comboPatternTriggerType.SelectedItem = readVal;

                mModule.GetTriggerOutMode(out readVal);
                comboTriggerOutAction.SelectedItem = readVal;

                // Four record checkboxes: voltage and current for port 1 (5v) and for port 0
                // (12v). UpdateRecordTime reads them later.
                mModule.GetRecordChannelEnableState(mModule.Model_GetPort(1).PortName, TorridonPowerModule.RecordChannelType.voltage, out boolVal);
                checkRecord5v.Checked = boolVal;

                mModule.GetRecordChannelEnableState(mModule.Model_GetPort(1).PortName, TorridonPowerModule.RecordChannelType.current, out boolVal);
                checkRecord5i.Checked = boolVal;

                mModule.GetRecordChannelEnableState(mModule.Model_GetPort(0).PortName, TorridonPowerModule.RecordChannelType.voltage, out boolVal);
                checkRecord12v.Checked = boolVal;

                mModule.GetRecordChannelEnableState(mModule.Model_GetPort(0).PortName, TorridonPowerModule.RecordChannelType.current, out boolVal);
                checkRecord12i.Checked = boolVal;


                // The pattern trigger mode is shown as EXTERNAL when the external run trigger is
                // enabled, and as MANUAL otherwise.
                if (mModule.Model_TriggeringPresent())
                    {
                    mModule.GetPatternRunExternalTriggerEnable(out boolVal);
                    if (boolVal)
                        {
                        comboPatternTriggerMode.SelectedItem = "EXTERNAL";
                        }
                    else
                        {
                        comboPatternTriggerMode.SelectedItem = "MANUAL";
                        }
                    }

                // The threshold blocks decode each stored threshold. -1 means disabled. Otherwise
                // a scale is chosen and shown in the unit combo.
                if (mModule.Model_TriggeringPresent() || mModule.Model_ThresholdRecordTrigger_Present())
                    {
                    long LongTempVal;
                    //Trig Thresh
                    mModule.GetTriggerOutThreshold(mModule.Model_GetPort(1).PortName, TorridonPowerModule.ThresholdChannelType.current, out LongTempVal);
                    // Disabled: the box shows the top of the current range, the box and unit combo
                    // are locked, and the combo is set to its last entry.
                    if (LongTempVal == -1)
                        {
                        cb5vCurrThreshDisable.Checked = true;
                        numeric5vCurrentThresh.Value = mModule.Model_GetPort(1).CurrentMeasureLimits.GetClosestValue(Int32.MaxValue);
                        numeric5vCurrentThresh.Enabled = false;
                        comboTrigOut5vCurrent.Enabled = false;
                        comboTrigOut5vCurrent.SelectedIndex = comboTrigOut5vCurrent.Items.Count - 1;
                        }
                    else
                        {
                        numeric5vCurrentThresh.Enabled = true;
                        cb5vCurrThreshDisable.Checked = false;
                        // Current thresholds under 1,000,000 are divided by 1000 with unit index
                        // 0; larger ones by 1,000,000 with index 1. For example 250,000 shows 250
                        // and 2,500,000 shows 2.5.
                        if (LongTempVal < 1000000)
                            {
                            numeric5vCurrentThresh.Value = (decimal)((decimal)LongTempVal / (decimal)1000);
                            comboTrigOut5vCurrent.SelectedIndex = 0;
                            }
                        else
                            {
                            numeric5vCurrentThresh.Value = (decimal)((decimal)LongTempVal / (decimal)1000000);
                            comboTrigOut5vCurrent.SelectedIndex = 1;
                            }
                        comboTrigOut5vCurrent.Enabled = true;
                        }

                    // The same decoding for port 0's current threshold, feeding the 12v controls.
                    mModule.GetTriggerOutThreshold(mModule.Model_GetPort(0).PortName, TorridonPowerModule.ThresholdChannelType.current, out LongTempVal);
                    if (LongTempVal == -1)
                        {
                        cb12vCurrThreshDisable.Checked = true;
                        numeric12vCurrentThresh.Value = mModule.Model_GetPort(0).CurrentMeasureLimits.GetClosestValue(Int32.MaxValue);
                        numeric12vCurrentThresh.Enabled = false;
                        comboTrigOut12vCurrent.Enabled = false;
                        comboTrigOut12vCurrent.SelectedIndex = comboTrigOut12vCurrent.Items.Count - 1;
                        }
                    else
                        {
                        numeric12vCurrentThresh.Enabled = true;
                        cb12vCurrThreshDisable.Checked = false;
                        if (LongTempVal < 1000000)
                            {
                            numeric12vCurrentThresh.Value = (decimal)((decimal)LongTempVal / (decimal)1000);
                            comboTrigOut12vCurrent.SelectedIndex = 0;
                            }
                        else
                            {
                            numeric12vCurrentThresh.Value = (decimal)((decimal)LongTempVal / (decimal)1000000);
                            comboTrigOut12vCurrent.SelectedIndex = 1;
                            }
                        comboTrigOut12vCurrent.Enabled = true;
                        }

                    // Power thresholds have three scales: under 1000 shown raw with index 0, under
                    // 1,000,000 divided by 1000 with index 1, else divided by 1,000,000 with index
                    // 2. For example 45,000 shows 45 with index 1.
                    mModule.GetTriggerOutThreshold(mModule.Model_GetPort(1).PortName, TorridonPowerModule.ThresholdChannelType.power, out LongTempVal);
                    if (LongTempVal == -1)
                        {
                        cb5vPowerThreshDisable.Checked = true;
                        // When disabled, the box shows the largest power the range allows: the top
                        // current times the top voltage divided by 1000, the same product
                        // SetControlOptions uses for its Maximum.
                        numeric5vPowerThresh.Value = (decimal)((decimal)mModule.Model_GetPort(1).CurrentMeasureLimits.GetClosestValue(Int32.MaxValue) *
                                                (decimal)((decimal)mModule.Model_GetPort(1).VoltageLimits.GetClosestValue(Int64.MaxValue) / (decimal)1000));
                        numeric5vPowerThresh.Enabled = false;
                        comboTrigOut5vPower.Enabled = false;
                        comboTrigOut5vPower.SelectedIndex = comboTrigOut5vPower.Items.Count - 1;
                        }
                    else
                        {
                        numeric5vPowerThresh.Enabled = true;
                        cb5vPowerThreshDisable.Checked = false;
                        if (LongTempVal < 1000)
                            {
                            numeric5vPowerThresh.Value = (decimal)(LongTempVal);
                            comboTrigOut5vPower.SelectedIndex = 0;
                            }
                        else if (LongTempVal < 1000000)
                            {
                            numeric5vPowerThresh.Value = (decimal)((decimal)LongTempVal / (decimal)1000);
                            comboTrigOut5vPower.SelectedIndex = 1;
                            }
                        else
                            {
                            numeric5vPowerThresh.Value = (decimal)((decimal)LongTempVal / (decimal)1000000);
                            comboTrigOut5vPower.SelectedIndex = 2;
                            }
                        comboTrigOut5vPower.Enabled = true;
                        }

                    // The same three-scale decoding for port 0's power threshold.
                    mModule.GetTriggerOutThreshold(mModule.Model_GetPort(0).PortName, TorridonPowerModule.ThresholdChannelType.power, out LongTempVal);
                    if (LongTempVal == -1)
                        {
                        cb12vPowerThreshDisable.Checked = true;
                        numeric12vPowerThresh.Value = (decimal)((decimal)mModule.Model_GetPort(0).CurrentMeasureLimits.GetClosestValue(Int32.MaxValue) *
                                                (decimal)((decimal)mModule.Model_GetPort(0).VoltageLimits.GetClosestValue(Int64.MaxValue) / (decimal)1000));
                        numeric12vPowerThresh.Enabled = false;
                        comboTrigOut12vPower.Enabled = false;
                        comboTrigOut12vPower.SelectedIndex = comboTrigOut12vPower.Items.Count - 1;
                        }
                    else
                        {
                        numeric12vPowerThresh.Enabled = true;
                        cb12vPowerThreshDisable.Checked = false;
                        if (LongTempVal < 1000)
                            {
                            numeric12vPowerThresh.Value = (decimal)(LongTempVal);
                            comboTrigOut12vPower.SelectedIndex = 0;
                            }
                        else if (LongTempVal < 1000000)
                            {
                            numeric12vPowerThresh.Value = (decimal)((decimal)LongTempVal / (decimal)1000);
                            comboTrigOut12vPower.SelectedIndex = 1;
                            }
                        else
                            {
                            numeric12vPowerThresh.Value = (decimal)((decimal)LongTempVal / (decimal)1000000);
                            comboTrigOut12vPower.SelectedIndex = 2;
                            }
                        comboTrigOut12vPower.Enabled = true;
                        }

                    // Without multi-range thresholds, all four unit combos are locked on the scale
                    // just decoded, so the user can change the number but not its unit.
                    if (!mModule.Model_MultiRangeThresh_Present())
                        {
                        comboTrigOut12vPower.Enabled = false;
                        comboTrigOut5vPower.Enabled = false;

                        comboTrigOut5vCurrent.Enabled = false;
                        comboTrigOut12vCurrent.Enabled = false;
                        }

                    //Power Mode
                    if (mModule.Model_OutputVoltageLimit_Present())
                        {
                        // The power-up trigger mode is read only inside the threshold block and
                        // only when the output voltage limit feature is also present.
                        mModule.GetPowerUpTriggerMode(out readVal);
                        comboPowerTriggerMode.SelectedItem = readVal;
                        }
                    }

                //limit selection control
                if (mModule.Model_OutputVoltageLimit_Present())
                    {
                    // A device limit above the control's Maximum is cut down to that Maximum
                    // before it is assigned, so the assignment cannot throw.
                    mModule.GetPortVoltageLimit(mModule.Model_GetPort(1).PortName, out powerVal);
                    if (powerVal > this.numeric5vOutputVoltageLimit.Maximum)
                        {
                        powerVal = (int)Math.Floor(this.numeric5vOutputVoltageLimit.Maximum);
                        }
                    this.numeric5vOutputVoltageLimit.Value = powerVal;

                    mModule.GetPortVoltageLimit(mModule.Model_GetPort(0).PortName, out powerVal);
                    if (powerVal > this.numeric12vOutputVoltageLimit.Maximum)
                        {
                        powerVal = (int)Math.Floor(this.numeric12vOutputVoltageLimit.Maximum);
                        }
                    this.numeric12vOutputVoltageLimit.Value = powerVal;
                    }

                // The output config group is enabled if pull-down or capacitance is present. The
                // capacitance branch below only disables it when pull-down is absent too, so the
                // order of these two blocks sets the final state.
                if (mModule.Model_OutputPullDown_Present())
                    {
                    groupOutputConfig.Enabled = true;
                    mModule.GetOutputPulldownEnable(mModule.Model_GetPort(0).PortName, out boolVal);
                    this.checkOutputPulldown12v.Checked = boolVal;
                    mModule.GetOutputPulldownEnable(mModule.Model_GetPort(1).PortName, out boolVal);
                    this.checkOutputPulldown5v.Checked = boolVal;
                    }
                else
                    {
                    groupOutputConfig.Enabled = false;
                    // Unsupported options are hidden, not just greyed out.
                    this.checkOutputPulldown12v.Visible = false;
                    this.checkOutputPulldown5v.Visible = false;
                    }

                if (mModule.Model_OutputCapacitance_Present())
                    {
                    groupOutputConfig.Enabled = true;
                    mModule.GetOutputCapacitanceEnable(mModule.Model_GetPort(0).PortName, out boolVal);
                    this.checkOutputCaps12v.Checked = boolVal;
                    mModule.GetOutputCapacitanceEnable(mModule.Model_GetPort(1).PortName, out boolVal);
                    this.checkOutputCaps5v.Checked = boolVal;
                    }
                else
                    {
                    if (!mModule.Model_OutputPullDown_Present())
                        {
                        groupOutputConfig.Enabled = false;
                        }
                    this.checkOutputCaps12v.Visible = false;
                    this.checkOutputCaps5v.Visible = false;
                    }

                //OUT Mode
                if (mModule.Model_OutputModeSwitch_Present())
                    {
                    // The mode combo is enabled whenever the feature exists, which overrides the
                    // cable-based setting SetControlOptions made earlier in the same sync. A
                    // "DISABLED" reading leaves the selection unchanged.
                    mModule.GetOutputMode(out readVal);
                    comboOutputMode.Enabled = true;
                    labOutputMode.Enabled = true;
                    if (readVal != "DISABLED")
                        comboOutputMode.SelectedItem = readVal;
                    }

                if (mModule.Model_PreTriggerOffset_Present())
                    {
                    //Pre Record
                    this.numericPreRecord.Visible = true;
                    // The pre-record offset is shown only on hardware that reports a pre-trigger
                    // offset.
                    mModule.GetTriggerOffset(out powerVal);
                    this.numericPreRecord.Value = powerVal;
                    }
                else
                    {
                    //hide pre-record a particular hardware
                    this.numericPreRecord.Visible = false;
                    }

                if (mModule.Model_MemorySizable_Present())
                    {
                    //Memory Depth
                    this.numericMemoryDepth.Enabled = true;
                    float floatVar;
                    mModule.GetRecordDepth(out floatVar);
                    // The depth percentage is truncated to an integer, but a value strictly
                    // between 0 and 1 shows as 1, so a small nonzero depth never appears as 0.
                    if (floatVar < 1 && floatVar > 0)
                        {
                        //special case (<1% is not an integer)
                        this.numericMemoryDepth.Value = 1;
                        }
                    else
                        {
                        this.numericMemoryDepth.Value = (int)floatVar;
                        }
                    }
                else
                    {
                    // Hardware without sizable memory is fixed at 100 percent, so UpdateRecordTime
                    // uses the full capacity.
                    this.numericMemoryDepth.Enabled = false;
                    this.numericMemoryDepth.Value = 100;
                    }
                // Runs last because it reads the memory depth, record checkboxes and average mode
                // set above.
                UpdateRecordTime();
                }
            catch (Exception e)
                {
                Trace.TraceInformation("PowerMainScreen.UpdateScreenControls, Exception: " + e.Message);
                Trace.TraceInformation("\tTrace:" + e.StackTrace);

                // Exceptions are traced with their stack and then reported through the screen's
                // ExceptionThrown handler. Controls filled before the failure keep their new
                // values.
                this.ExceptionThrown("Failed to update screen controls", true, e);
                }
            finally
                {
                mIsSyncing = false;
                }
            return returnVal;
            }

        private void CloseSyncDialog()
            {
            // Safe to call when no splash exists; the field is cleared so the next ShowSyncDialog
            // creates a new one.
            if (mSyncWaitDialog != null)
                {
                mSyncWaitDialog.Close();
                mSyncWaitDialog = null;
                }
            }

        private void ShowSyncDialog()
            {
            if (mSyncWaitDialog == null)
                {
                // The splash is placed from the form's center, half its Width and Height from
                // Location.
                mSyncWaitDialog = new SyncSplash(new Point(Location.X + Width / 2, Location.Y + Height / 2));
                mSyncWaitDialog.Show();
                // DoEvents lets the splash paint before the synchronous device calls block the UI
                // thread.
                Application.DoEvents();
                }
            }

        /// <summary>
        /// Estimates the record length for tbRecordTime from memory size, depth percentage,
        /// recorded channels and averaging.
        /// </summary>
        private void UpdateRecordTime()
            {
            //Get the capacioty
            long temp = mModule.Model_MemoryCapacity() * 2; //Bytes of memory

            //Scale memory size
            float percent = (float)numericMemoryDepth.Value / 100.0f;
            // Applies the depth percentage with rounding. Example: 2,000,000 bytes at 50 percent
            // gives 1,000,000.
            temp = (int)((double)temp * percent + 0.5);

            //Calculate channel usage
            int totalChans = 0;
            // Each voltage channel counts 2; each current channel counts the model's current
            // measurement size. The scaled memory is divided by this total to get samples per
            // channel.
            if (checkRecord12v.Checked) { totalChans += 2; }
            if (checkRecord5v.Checked) { totalChans += 2; }
            if (checkRecord12i.Checked) { totalChans += mModule.Model_CurrentMeasSize(); }
            if (checkRecord5i.Checked) { totalChans += mModule.Model_CurrentMeasSize(); }
            // With no channel checked, the result is 0 and the box shows a plain 0 with no unit.
            if (totalChans != 0) { temp = temp / totalChans; }
            else { temp = 0; }


            //calc averaging
            long temp2 = 4; //base rate
            // Starts at 4 and doubles once per average-mode index, so index 0 gives 4, index 3
            // gives 32 and index 15 gives 131,072. This is then multiplied by the sample count.
            for (int i = 0; i < comboAveMode.SelectedIndex; i++)
                {
                temp2 = temp2 * 2;
                }
            temp2 = temp2 * temp;

            int divVal;
            string units, Reading;
            // Unit choice: below 1000 the value stays raw as uS; below 5,000,000 it is divided by
            // 1000 as mS; otherwise by 1,000,000 as S. Example: 1,000,000 samples at index 0 gives
            // 4,000,000, shown as 4000 mS.
            if (temp2 == 0)
                {
                divVal = 1;
                units = "";
                }
            else if (temp2 < 1000)
                {
                divVal = 1;
                units = "uS";
                }
            else if (temp2 < 5000000)
                {
                divVal = 1000;
                units = "mS";
                }
            else
                {
                divVal = 1000000;
                units = "S";
                }

            float res = (float)temp2 / (float)divVal;
            // Floor drops the fraction, so 4,999,999 shows as 4999 mS.
            res = (float)Math.Floor(res);
            if (units != "")
                {
                Reading = res + " " + units;
                }
            else
                {
                Reading = res.ToString();
                }

            tbRecordTime.Text = Reading;
            }


        /// <summary>
        /// Polls voltage, current and temperature for each port and writes the text boxes. It is
        /// called from the status timer, the power buttons and SyncAllFromDevice.
        /// </summary>
        private void UpdateAllMeasurements()
            {

            int voltage, current, power, temp;
            int i = 0;
            mIsSyncing = true;

            foreach (PowerModulePort port in mModule.Model_GetPortData())
                {
                // A failed read sets -1. The checks below then keep the last good value on screen
                // instead of showing the failure.
                if (mModule.GetPortVoltageMeasurement(port.PortName, out voltage).Status != CommandResponse_Status.control_response_status_ok)
                    {
                    voltage = -1;
                    }
                if (mModule.GetPortCurrentMeasurement(port.PortName, out current).Status != CommandResponse_Status.control_response_status_ok)
                    {
                    current = -1;
                    }
                if (mModule.GetPortTemperatureMeasurement(port.PortName, out temp).Status != CommandResponse_Status.control_response_status_ok)
                    {
                    temp = -1;
                    }

                // Power in mW from mV and mA with rounding: 5000 mV and 200 mA give 5.0 × 0.2 =
                // 1.0, times 1000 plus 0.5, so 1000.
                power = (int)((float)((float)voltage / (float)(1000) * ((float)current / (float)1000)) * (float)(1000) + 0.5);

                // Ports are routed by case-insensitive name: "5v" or "3v3" feed the 5v boxes,
                // "12v" the 12v boxes, and any other name updates nothing.
                if (port.PortName.ToLower() == "5v" || port.PortName.ToLower() == "3v3")
                    {
                    //5v        
                    if (voltage >= 0) { mLast5vValue = voltage; }
                    if (current >= 0) { mLast5iValue = current; }
                    if (power >= 0) { mLast5pValue = power; }

                    // The boxes show the cached values, so they keep the last good reading when
                    // this poll failed.
                    this.tb5vValue.Text = mLast5vValue.ToString() + " mV";
                    this.tb5iValue.Text = mLast5iValue.ToString() + " mA";
                    this.tb5pValue.Text = mLast5pValue.ToString() + " mW";

                    int s;
                    // The DC level is read again on each poll; the control then takes the port
                    // object's DcVoltage.
                    mModule.GetPortDcLevel(port.PortName, out s, true); //ask module not port object
                    numeric5vDcLevel.Value = port.DcVoltage;
                    }
                else if (port.PortName.ToLower() == "12v")
                    {
                    //12v
                    if (voltage >= 0) { mLast12vValue = voltage; }
                    if (current >= 0) { mLast12iValue = current; }
                    if (power >= 0) { mLast12pValue = power; }

                    this.tb12vValue.Text = mLast12vValue.ToString() + " mV";
                    this.tb12iValue.Text = mLast12iValue.ToString() + " mA";
                    this.tb12pValue.Text = mLast12pValue.ToString() + " mW";

                    int s;
                    // The same DC-level refresh as on the 5v side, for the 12v control.
                    mModule.GetPortDcLevel(port.PortName, out s, true); //ask module not port object
                    numeric12vDcLevel.Value = port.DcVoltage;
                    }
                i++;
                }

            // An open editor is redrawn on each poll; a closed, disposed one is skipped.
            if (mOutputEditor != null && !mOutputEditor.IsDisposed)
                {
                mOutputEditor.RedrawGraphics(false, false);
                }

            mIsSyncing = false;
            }

        /// <summary>
        /// Sets the NumericUpDown Minimum and Maximum from the model's port limits. It must run
        /// before values are written, or out-of-range assignments throw.
        /// </summary>
        private void SetControlOptions ()
            {
            if (mModule.Model_TriggeringPresent() || mModule.Model_ThresholdRecordTrigger_Present())
                {
                // GetClosestValue with Int32.MinValue and Int32.MaxValue gives the nearest ends of
                // the current range.
                this.numeric5vCurrentThresh.Minimum = (decimal)mModule.Model_GetPort(1).CurrentMeasureLimits.GetClosestValue(Int32.MinValue);
                this.numeric5vCurrentThresh.Maximum = (decimal)mModule.Model_GetPort(1).CurrentMeasureLimits.GetClosestValue(Int32.MaxValue);


                this.numeric12vCurrentThresh.Minimum = (decimal)mModule.Model_GetPort(0).CurrentMeasureLimits.GetClosestValue(Int32.MinValue);
                this.numeric12vCurrentThresh.Maximum = (decimal)mModule.Model_GetPort(0).CurrentMeasureLimits.GetClosestValue(Int32.MaxValue);

                // Power range: the current end times the top voltage divided by 1000. For example,
                // current ends 10 and 1000 with a top voltage of 5000 give 50 to 5000.
                this.numeric5vPowerThresh.Minimum = (decimal)((decimal)mModule.Model_GetPort(1).CurrentMeasureLimits.GetClosestValue(Int32.MinValue) * (decimal)((decimal)mModule.Model_GetPort(1).VoltageLimits.GetClosestValue(Int32.MaxValue) / (decimal)1000));
                this.numeric5vPowerThresh.Maximum = (decimal)((decimal)mModule.Model_GetPort(1).CurrentMeasureLimits.GetClosestValue(Int32.MaxValue) * (decimal)((decimal)mModule.Model_GetPort(1).VoltageLimits.GetClosestValue(Int32.MaxValue) / (decimal)1000));

                this.numeric12vPowerThresh.Minimum = (decimal)((decimal)mModule.Model_GetPort(0).CurrentMeasureLimits.GetClosestValue(Int32.MinValue) * (decimal)((decimal)mModule.Model_GetPort(0).VoltageLimits.GetClosestValue(Int32.MaxValue) / (decimal)1000));
                this.numeric12vPowerThresh.Maximum = (decimal)((decimal)mModule.Model_GetPort(0).CurrentMeasureLimits.GetClosestValue(Int32.MaxValue) * (decimal)((decimal)mModule.Model_GetPort(0).VoltageLimits.GetClosestValue(Int32.MaxValue) / (decimal)1000));
                }

            if (mModule.Model_OutputVoltageLimit_Present())
                {
                // With the limit feature, the box spans the port's voltage range and resets to its
                // maximum on every sync; UpdateScreenControls then writes the device's real value.
                this.numeric5vOutputVoltageLimit.Minimum = (decimal)mModule.Model_GetPort(1).VoltageLimits.GetClosestValue(Int32.MinValue);
                this.numeric5vOutputVoltageLimit.Maximum = (decimal)mModule.Model_GetPort(1).VoltageLimits.GetClosestValue(Int32.MaxValue);

                this.numeric12vOutputVoltageLimit.Minimum = (decimal)mModule.Model_GetPort(0).VoltageLimits.GetClosestValue(Int32.MinValue);
                this.numeric12vOutputVoltageLimit.Maximum = (decimal)mModule.Model_GetPort(0).VoltageLimits.GetClosestValue(Int32.MaxValue);

                this.numeric5vOutputVoltageLimit.Value = this.numeric5vOutputVoltageLimit.Maximum;
                this.numeric12vOutputVoltageLimit.Value = this.numeric12vOutputVoltageLimit.Maximum;
                }
            else
                {
                // Without the feature, the range is opened to 0 through Int32.MaxValue so that the
                // port's top voltage always fits as the value.
                this.numeric5vOutputVoltageLimit.Minimum = 0;
                this.numeric5vOutputVoltageLimit.Maximum = Int32.MaxValue;

                this.numeric12vOutputVoltageLimit.Minimum = 0;
                this.numeric12vOutputVoltageLimit.Maximum = Int32.MaxValue;


                //reset to max on sync
                this.numeric5vOutputVoltageLimit.Value = mModule.Model_GetPort(1).VoltageLimits.GetClosestValue(Int32.MaxValue);
                this.numeric12vOutputVoltageLimit.Value = mModule.Model_GetPort(0).VoltageLimits.GetClosestValue(Int32.MaxValue);
                }
            // The output mode combo is locked when the module reports no cable.
            if (mModule.CableState == TorridonPowerModule.CableStatus.NOT_DETECTED)
                {
                this.comboOutputMode.Enabled = false;
                }
            else
                this.comboOutputMode.Enabled = true;
            }

        /// <summary>
        /// Names the labels and checkboxes after the module's port names: port 0 for the controls
        /// named 12v and port 1 for those named 5v, so they read correctly for any pair of port
        /// names.
        /// </summary>
        private void SetControlLabels()
            {
            labPort1ManualControl.Text = mModule.Model_GetPort(0).PortName + " Output (mV)";
            labPort2ManualControl.Text = mModule.Model_GetPort(1).PortName + " Output (mV)";

            //config panel  
            lab12v.Text = mModule.Model_GetPort(0).PortName + " Channel";
            lab5v.Text = mModule.Model_GetPort(1).PortName + " Channel";

            lab12i.Text = mModule.Model_GetPort(0).PortName + " Channel";
            lab5i.Text = mModule.Model_GetPort(1).PortName + " Channel";

            lab12p.Text = mModule.Model_GetPort(0).PortName + " Channel";
            lab5p.Text = mModule.Model_GetPort(1).PortName + " Channel";

            checkRecord12v.Text = "Record " + mModule.Model_GetPort(0).PortName + " Voltage";
            checkRecord12i.Text = "Record " + mModule.Model_GetPort(0).PortName + " Current";

            checkRecord5v.Text = "Record " + mModule.Model_GetPort(1).PortName + " Voltage";
            checkRecord5i.Text = "Record " + mModule.Model_GetPort(1).PortName + " Current";


            labTrigOutThresh_1.Text = mModule.Model_GetPort(0).PortName + " Channel Thresholds";
            labTrigOutThresh_2.Text = mModule.Model_GetPort(1).PortName + " Channel Thresholds";

            labOutputLimit12v.Text = mModule.Model_GetPort(0).PortName + " Voltage";
            labOutputLimit5v.Text = mModule.Model_GetPort(1).PortName + " Voltage";

            checkOutputPulldown12v.Text = mModule.Model_GetPort(0).PortName + "Output Pull-Down Enable";
            checkOutputPulldown5v.Text = mModule.Model_GetPort(1).PortName + "Output Pull-Down Enable";

            checkOutputCaps12v.Text = mModule.Model_GetPort(0).PortName + "Output Capacitance Enable";
            checkOutputCaps5v.Text = mModule.Model_GetPort(1).PortName + "Output Capacitance Enable";

            // The output mode label shows the description attribute of the module's
            // DetailedOutputMode enum value.
            labOutModeValue.Text = EnumHandler.GetDescriptionFromEnum(mModule.DetailedOutputMode);
            }

        // needed as the Record Data Log would cause events
        protected internal override void StopAllTimers()
            {
            // A new dictionary records whether each timer was running before both are switched
            // off.
            mPreviousEnabledStates = new Dictionary<System.Windows.Forms.Timer, bool>();
            mPreviousEnabledStates.Add(timerPushGraph, timerPushGraph.Enabled);
            mPreviousEnabledStates.Add(timerStatus, timerStatus.Enabled);

            timerPushGraph.Enabled = false;
            timerStatus.Enabled = false;
            }

        public override void DeviceDisconnected()
            {
            // The connection is closed before the log entry and before the controller shows its
            // disconnect message.
            this.Module.Device.CloseConnection();
            LogEventMessage("#Module disconnected!", CommsLogLine_Type.response);

            mControllerClass.DisplayDisconnectMessage(this);
            }

        internal override void SwitchToDemoMode()
            {
            // Calls from another thread are sent to the UI thread with Invoke, and this call
            // returns; the re-entered call does the work.
            if (InvokeRequired)
                {
                this.Invoke(new VoidDelegate(SwitchToDemoMode));
                return;
                }
            //toggle on screen text
            this.Text = this.Text + " (Demo Mode)";
            //set module demo mode
            this.Module.DemoMode = true;
            }

        internal override void SwitchToLiveMode(AttachedDevice Device)
            {
            //set module actual module
            ITorridonBaseModule newModule = mControllerClass.CreateModuleForDevice (Device);

            if (newModule == null)
                {
                MessageBox.Show(this, "The Device failed to load correctly\n\nContinuing in Offline Mode", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                // The screen stays in its current mode and is marked unconnected; no sync is
                // tried.
                mConnected = false;
                return;
                }

            // ignore initial comm time out
            newModule.Device.TimeoutHasBeenFlagged = false;

            // Assigned through the Module property, whose setter checks that this is a power
            // module before storing it in mModule.
            Module = newModule as TorridonPowerModule;

            //toggle on screen flag
            this.Text = this.Text.Replace(" (Demo Mode)", "");

            //sync up the control values to the live module
            if (!SyncAllFromDevice())
                {
                MessageBox.Show(this, "Failed to Sync from the Module", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }


        

        protected override void OnLoad(object sender, EventArgs e)
            {
            try
                {
                // The event view exists before the first sync, so that sync's traffic is logged.
                mEventView = new ScriptLogViewer(mControllerClass);
                // EventMode is set, and the module's ScriptLineSent event is wired to
                // LogEventMessage so each script line sent to the device is logged.
                mEventView.EventMode = true;
                mModule.ScriptLineSent += LogEventMessage;

                // The title is the device serial number, the module name and, in demo mode, a
                // suffix that SwitchToLiveMode later removes.
                this.Text = "TestMonkey 2 - " + mModule.Device.IdentityInfo.PrimarySerialNumber + " - " + mModule.IdentityInfo.Name + (mModule.DemoMode ? " (Demo Mode)" : "");
                // The measurements are polled only once the screen holds the device's values.
                timerStatus.Enabled = SyncAllFromDevice();
                // mFormLoading is cleared only after the first sync; an exception skips this line
                // and goes to ExceptionThrown.
                mFormLoading = false;
                }
            catch (Exception ex)
                {
                ExceptionThrown("Error on load of screen", true, ex);
                }
            }

        private void timerStatus_Tick(object sender, EventArgs e)
            {
            // One poll at a time; a closing form is not polled again.
            timerStatus.Enabled = false;
            // UpdateAllMeasurements blocks on device reads. With the timer stopped during the
            // poll, ticks cannot queue up behind a slow device.
            UpdateAllMeasurements();
            timerStatus.Enabled = !mFormClosing;
            }

        private void bPowerUp_Click(object sender, EventArgs e)
            {
            // The buttons show the state the module accepted.
            LogCmdResponse(mModule.SetPowerUpState(true));
            // Both screen refreshes run even if the command failed, so the buttons and readings
            // match the device.
            UpdateScreenControls();
            UpdateAllMeasurements();
            }

        private void bPowerDown_Click(object sender, EventArgs e)
            {
            LogCmdResponse(mModule.SetPowerUpState(false));
            // The same refresh after powering down; the buttons switch back through
            // UpdateScreenControls.
            UpdateScreenControls();
            UpdateAllMeasurements();
            }

        private void cmdOutputPatternEditor_Click(object sender, EventArgs e)
            {
            // One editor per screen; it edits the model's pattern lists and closes with the screen.
            if (mOutputEditor == null || mOutputEditor.IsDisposed)
                {
                // The editor gets port 1's pattern list first and port 0's second, matching the
                // 5v-then-12v order used elsewhere.
                mOutputEditor = new PowerPatternEditor(this, mModule.Model_GetPort(1).OutputPattern, mModule.Model_GetPort(0).OutputPattern);
                mOutputEditor.Show(this);
                }
            // Activate brings an existing editor to the front instead of opening a second one.
            mOutputEditor.Activate();
            }

        private void cmdChangeDevice_Click(object sender, EventArgs e)
            {
            // Nothing happens unless the user confirms with OK.
            if (MessageBox.Show("This will close the currently connected module", "Close Current Device?", MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.OK)
                {
                // The current device connection is closed before the controller is asked to switch
                // to another module.
                mModule.Device.CloseConnection();
                mControllerClass.ChildFormChangeModule(this);
                }
            }

        private void cmdExit_Click(object sender, EventArgs e)
            {
            // Closes the form; timerStatus_Tick checks mFormClosing so polling stops.
            Close();
            }

        private void cmdShowVersion_Click(object sender, EventArgs e)
            {
            // Shows the application's ProductVersion in a message box.
            MessageBox.Show("Version: " + Application.ProductVersion.ToString(), "Software Version", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }

        //property overrides, this enforces the type of the base class
        public override ITorridonBaseModule Module
            {
            get
                {
                // Returns the power module typed as the base interface.
                return mModule;
                }
            set
                {
                // A value of another type is reported through ExceptionThrown before the cast
                // below.
                if (!(value is TorridonPowerModule))
                    {
                    ExceptionThrown("Failed to setup Module screen", true, null);
                    }
                // The cast stores the value as the power-module type that the rest of this screen
                // uses.
                mModule = (TorridonPowerModule)value;
                }
            }

        }
    }
