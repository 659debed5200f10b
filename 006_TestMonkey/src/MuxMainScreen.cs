/*
 * Shows a mux module's port connections and watches its link. The constructor builds the display,
 * the menus and a one-second status timer in code. OnLoad subscribes LogEventMessage to the
 * module's ScriptLineSent, titles the form, does the first sync and then starts the timer. Each
 * tick probes the device and, when there is no reply, closes the link and passes it to the
 * disconnect handling. SwitchToDemoMode and SwitchToLiveMode move the form between demo mode and a
 * newly created module, and the live switch resyncs the display.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Renmeza.Torridon.Devices;
using Renmeza.Torridon.StandardModules;

namespace TestMonkey
{
    /// <summary>
    /// Screen of a mux module: MuxConnectionDisplay draws the module's ports and which port each
    /// one is connected to, as read from the device when the screen opens.
    /// </summary>
    public class MuxMainScreen : AbstractMainScreen
    {
        /// <summary>
        /// The screen's module, typed as a mux module; only the Module setter assigns it, and
        /// SwitchToLiveMode replaces it that way.
        /// </summary>
        TorridonMuxModule mModule;
        MuxConnectionDisplay displayConnections;
        Timer timerStatus;

        public MuxMainScreen(TorridonMuxModule Module, InternalController ParentClass) : base(Module, ParentClass)
        {
            displayConnections = new MuxConnectionDisplay();
            // Takes the display's default size before Dock fills the form, so the form's client
            // area opens at that size.
            ClientSize = displayConnections.Size;
            displayConnections.Dock = DockStyle.Fill;
            displayConnections.MuxModule = mModule;
            Controls.Add(displayConnections);
            MenuStrip menuMain = new MenuStrip();
            menuMain.Items.Add(new ToolStripMenuItem("&File", null, new ToolStripMenuItem("&Change Device", null, cmdChangeDevice_Click, "cmdChangeDevice"),
                new ToolStripSeparator(), new ToolStripMenuItem("E&xit", null, delegate { Close(); }, "cmdExit")));
            // The log and the version are the controller's own Tools and Help entries.
            menuMain.Items.Add(new ToolStripMenuItem("&Tools", null, new ToolStripMenuItem("Open Debug Log", null, delegate { mControllerClass.cmdShowDebugLog.PerformClick(); }, "cmdShowDebugLog")));
            menuMain.Items.Add(new ToolStripMenuItem("&Help", null, new ToolStripMenuItem("&Version", null, delegate { mControllerClass.cmdShowVersion.PerformClick(); }, "cmdShowVersion")));
            Controls.Add(menuMain);
            MainMenuStrip = menuMain;
            // Created stopped; OnLoad enables it only after the first sync.
            timerStatus = new Timer { Interval = 1000 };
            timerStatus.Tick += timerStatus_Tick;
            Icon = Properties.Resources.TestMonkey;
            Load += OnLoad;
        }

        /// <summary>
        /// Reads the port connections from the device into the model and redraws them.
        /// </summary>
        public bool SyncAllFromDevice()
        {
            CommandResponse res = mModule.SyncFromDevice();
            LogCmdResponse(res);
            // Reassigned on every sync because SwitchToLiveMode replaces the module before calling
            // here, so the display must follow the new object.
            displayConnections.MuxModule = mModule;
            displayConnections.Invalidate();
            // The response is logged whatever its status, but only an OK status counts as success.
            return res.Status == CommandResponse_Status.OK;
        }

        private void cmdChangeDevice_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show("This will close the currently connected module", "Close Current Device?", MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.OK)
            {
                // The link is closed only after the user confirms, and before the controller takes
                // over the module change.
                mModule.Device.CloseConnection();
                mControllerClass.ChildFormChangeModule(this);
            }
        }

        /// <summary>
        /// One check at a time. A module that no longer answers is handled as the controller handles
        /// a command timeout: the link is closed, then reopened or the disconnect choices shown. A
        /// closing form is not checked again.
        /// </summary>
        private void timerStatus_Tick(object sender, EventArgs e)
        {
            timerStatus.Enabled = false;
            // The conditions are tested in order, so CheckComms reaches the device only for a
            // connected, live module on a form that is not closing.
            if (!mFormClosing && mConnected && !mModule.DemoMode && !mModule.Device.CheckComms())
            {
                mModule.Device.CloseConnection();
                DeviceConnectionsLost(mModule.Device, new List<EnumeratedDeviceTarget> { mModule.Device.DeviceTarget });
            }
            timerStatus.Enabled = !mFormClosing;
        }

        protected internal override void StopAllTimers()
        {
            // Records the timer's current state in a new dictionary, replacing any earlier record,
            // before stopping it.
            mPreviousEnabledStates = new Dictionary<Timer, bool> { { timerStatus, timerStatus.Enabled } };
            timerStatus.Enabled = false;
        }

        public override void DeviceDisconnected()
        {
            // The link is closed and the loss logged before the controller shows its disconnect
            // message for this screen.
            Module.Device.CloseConnection();
            LogEventMessage("#Module disconnected!", CommsLogLine_Type.ERROR);
            mControllerClass.DisplayDisconnectMessage(this);
        }

        internal override void SwitchToDemoMode()
        {
            // The title and mode change on the UI thread; a call from another thread runs this
            // method again there through Invoke and returns.
            if (InvokeRequired)
            {
                this.Invoke(new VoidDelegate(SwitchToDemoMode));
                return;
            }
            this.Text = this.Text + " (Demo Mode)";
            Module.DemoMode = true;
        }

        internal override void SwitchToLiveMode(AttachedDevice Device)
        {
            ITorridonBaseModule newModule = mControllerClass.CreateModuleForDevice(Device);
            // When the controller cannot build a module, the old one stays and the screen is
            // marked not connected.
            if (newModule == null)
            {
                MessageBox.Show(this, "The Device failed to load correctly\n\nContinuing in Offline Mode", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                mConnected = false;
                return;
            }
            // The new device starts with no timeout flagged.
            newModule.Device.TimeoutHasBeenFlagged = false;
            Module = newModule;
            // The log handler is subscribed on the new module, as OnLoad did for the first one.
            mModule.ScriptLineSent += LogEventMessage;
            this.Text = this.Text.Replace(" (Demo Mode)", "");
            if (!SyncAllFromDevice())
                MessageBox.Show(this, "Failed to Sync from the Module", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        public override ITorridonBaseModule Module
        {
            get { return mModule; }
            set
            {
                // Only a mux module is accepted; anything else is reported through ExceptionThrown
                // and mModule stays as it was.
                if (value is TorridonMuxModule)
                    mModule = (TorridonMuxModule)value;
                else
                    ExceptionThrown("Failed to setup Module screen", true, null);
            }
        }

        protected override void OnLoad(object sender, EventArgs e)
        {
            // An exception thrown before the timer starts skips the remaining steps and is
            // reported below, so the timer stays stopped.
            try
            {
                mEventView = new ScriptLogViewer(mControllerClass);
                mEventView.EventMode = true;
                mModule.ScriptLineSent += LogEventMessage;
                this.Text = "TestMonkey 2 - " + mModule.Device.IdentityInfo.PrimarySerialNumber + " - " + mModule.IdentityInfo.Name + (mModule.DemoMode ? " (Demo Mode)" : "");
                if (!SyncAllFromDevice())
                    ExceptionThrown("Error - Failed to sync correctly", true, null);
                mFormLoading = false;
                timerStatus.Enabled = true;
            }
            catch (Exception ex)
            {
                ExceptionThrown("Error on load of screen", true, ex);
            }
        }
    }
}
