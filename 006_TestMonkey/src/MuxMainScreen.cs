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
        TorridonMuxModule mModule;
        MuxConnectionDisplay displayConnections;

        public MuxMainScreen(TorridonMuxModule Module, InternalController ParentClass) : base(Module, ParentClass)
        {
            displayConnections = new MuxConnectionDisplay();
            ClientSize = displayConnections.Size;
            displayConnections.Dock = DockStyle.Fill;
            displayConnections.MuxModule = mModule;
            Controls.Add(displayConnections);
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
            displayConnections.MuxModule = mModule;
            displayConnections.Invalidate();
            return res.Status == CommandResponse_Status.OK;
        }

        protected internal override void StopAllTimers()
        {
            // The mux screen runs no timers, so there is nothing for RestoreAllTimers to restart.
            mPreviousEnabledStates = new Dictionary<Timer, bool>();
        }

        public override void DeviceDisconnected()
        {
            Module.Device.CloseConnection();
            LogEventMessage("#Module disconnected!", CommsLogLine_Type.ERROR);
            mControllerClass.DisplayDisconnectMessage(this);
        }

        internal override void SwitchToDemoMode()
        {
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
            if (newModule == null)
            {
                MessageBox.Show(this, "The Device failed to load correctly\n\nContinuing in Offline Mode", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                mConnected = false;
                return;
            }
            newModule.Device.TimeoutHasBeenFlagged = false;
            Module = newModule;
            this.Text = this.Text.Replace(" (Demo Mode)", "");
            if (!SyncAllFromDevice())
                MessageBox.Show(this, "Failed to Sync from the Module", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        public override ITorridonBaseModule Module
        {
            get { return mModule; }
            set
            {
                if (value is TorridonMuxModule)
                    mModule = (TorridonMuxModule)value;
                else
                    ExceptionThrown("Failed to setup Module screen", true, null);
            }
        }

        protected override void OnLoad(object sender, EventArgs e)
        {
            try
            {
                mEventView = new ScriptLogViewer(mControllerClass);
                mEventView.EventMode = true;
                mModule.ScriptLineSent += LogEventMessage;
                this.Text = "TestMonkey 2 - " + mModule.Device.IdentityInfo.PrimarySerialNumber + " - " + mModule.IdentityInfo.Name + (mModule.DemoMode ? " (Demo Mode)" : "");
                if (!SyncAllFromDevice())
                    ExceptionThrown("Error - Failed to sync correctly", true, null);
                mFormLoading = false;
            }
            catch (Exception ex)
            {
                ExceptionThrown("Error on load of screen", true, ex);
            }
        }
    }
}
