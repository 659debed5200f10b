using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using Renmeza.Torridon.Devices;
using Renmeza.Torridon.StandardModules;
using Renmeza.Torridon.ModuleSelector;
using System.Windows.Forms;

namespace TestMonkey
{
	/// <summary>
	/// The Windows Forms designer cannot create an instance of an abstract Form, so designer
	/// support for screens derived from this class goes through this provider.
	/// </summary>
	[TypeDescriptionProvider(typeof(DescriptionProvider<AbstractMainScreen, Form>))]
	public abstract class AbstractMainScreen : Form
	{
        /// <summary>
        /// Every occurrence of this message triggers UsbDeviceChange in WndProc, whatever its
        /// parameters.
        /// </summary>
        private const int WM_DEVICECHANGE = 0x219; //Windows message (as int) for a USB device change event
        internal InternalController mControllerClass;
        protected bool mFormLoading;
        internal bool mFormClosing;
        internal bool mConnected;
        private EnumeratedDeviceTarget.CommsType mCommunicationMethod;
        private EnumeratedDeviceTarget.CommsType mParentCommunicationMethod;
        /// <summary>
        /// RestoreAllTimers sets each timer here back to its stored value, so a timer missing from
        /// this map is left as it is.
        /// </summary>
        protected Dictionary<Timer, bool> mPreviousEnabledStates = new Dictionary<Timer, bool>();
        protected ScriptLogViewer mEventView;

        #region Constructors and Initializers

        /// <summary>
        /// Module is an abstract property, so assigning it here runs the derived setter before the
        /// derived constructor body has run.
        /// </summary>
        protected AbstractMainScreen(ITorridonBaseModule Mod, InternalController Controller)
        {
            this.mControllerClass = Controller;
            Module = Mod;
            // Mod.Device.DeviceTarget is only read for a live module; a demo module gets None
            // as its connection type.
            if (Mod.DemoMode == false)
                mCommunicationMethod = Mod.Device.DeviceTarget.DeviceComms;
            else
                mCommunicationMethod = EnumeratedDeviceTarget.CommsType.None;
            // Only an ArrayController connection goes through a parent device, so ParentDevice is
            // only dereferenced on that path. A demo module always gets None here too.
            if(mCommunicationMethod == EnumeratedDeviceTarget.CommsType.ArrayController)
                mParentCommunicationMethod = Mod.Device.ParentDevice.DeviceTarget.DeviceComms;
            else
                mParentCommunicationMethod = EnumeratedDeviceTarget.CommsType.None;

            this.mFormClosing = false;
            this.mConnected = false;
            // Only live modules start as connected. Demo screens start disconnected, so
            // DeviceConnectionsLost ignores them and DeviceConnectionsFound can still act on them.
            if (Module.DemoMode == false)
                mConnected = true;
            // This class never clears the flag; it only exposes it through FormLoading.
            this.mFormLoading = true;

            InitializeComponent();
        }

        /// <summary>
        /// Function to set up the form's base layout and events.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.ClientSize = new System.Drawing.Size(284, 261);
            this.Name = "AbstractMainScreen";
            this.FormClosing += new FormClosingEventHandler(this.OnClosing);
            this.ResumeLayout(false);
        }

        #endregion // Constructors and Initializers

        #region Abstract Functions and Properties

        /// <summary>
		/// Abstract function to allow stop all timers to be called from outside this scope incase the Module object changes.
		/// </summary>
		protected internal abstract void StopAllTimers();

		/// <summary>
		/// Abstract function to handle when a module disconnects.
		/// </summary>
		public abstract void DeviceDisconnected();

        /// <summary>
        /// Returns and allows you to set the internal module.
        /// </summary>
        public abstract ITorridonBaseModule Module { get; set;}

        /// <summary>
        /// Abstract function to allows switching to demo mode.
        /// </summary>
        internal abstract void SwitchToDemoMode();

        /// <summary>
        /// Abstract function to allows switching to live mode, using a new live Device.
        /// </summary>
        /// <param name="Device">new Device object</param>
        internal abstract void SwitchToLiveMode(AttachedDevice Device);

        /// <summary>
        /// Abstract function to handle when the form loads.
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">Event arguments</param>
        protected abstract void OnLoad(object sender, EventArgs e);

        #endregion // Abstract Functions and Properties

        #region Form Functions

        /// <summary>
        /// Function to restore all disabled timers that had previously been enabled.
        /// </summary>
        internal void RestoreAllTimers()
        {
            //Loop through all stored timers and restore their status.
            foreach (KeyValuePair<Timer, bool> Tmr in mPreviousEnabledStates)
                Tmr.Key.Enabled = Tmr.Value;
        }

        /// <summary>
        /// Function to handle when some connection methods to a Module may have been lost (including, but not limited to, USB, LAN and Serial)
        /// </summary>
        /// <param name="Device">Device that may have changed some of its connection methods</param>
        /// <param name="ConnectionsLost">Connection methods that may have been lost to the device.</param>
        internal void DeviceConnectionsLost(AttachedDevice Device, List<EnumeratedDeviceTarget> ConnectionsLost)
        {
            //If the Module isn't connected then don't try to handle anything. Also if the module is in demo mode then don't worry.
            if (mConnected == false || Module.DemoMode == true)
                return;

            //Don't take action if the module doesn't match that this form is for.
            if (Module.Device.IdentityInfo != Device.IdentityInfo)
                return;

            //Loop through all of the connections that have been lost.
            foreach (EnumeratedDeviceTarget Conn in ConnectionsLost)
            {
                //If the connection that was lost matches the existing connection type then check if it can be re-connected with the same information.
                if(Conn.DeviceComms == ConnectionType)
                {
                    //If the connection hasn't actually been lost then exit the function.
                    if (Device.CheckComms() == true) //CannotCheckComms is no longer an option so we can ignore it.
                        break;

                    //Quickly try to reconnect to the device, however if this fails then show the dialog to give the user the chance to save.
                    if (Device.OpenConnection() == true)
                        return;

                    //If the module can't be connected to then handle the disconnect.
                    mConnected = false;
                    // The flag is cleared before the handler runs, so the handler sees the screen
                    // as disconnected and a later DeviceConnectionsFound for this device can
                    // proceed.
                    DeviceDisconnected();
                    return;
                }
            }
        }

        /// <summary>
        /// Function to handle when new connection methods may be avaliable to a Module object (including, but not limited to, LAN and Serial).
        /// Note: Should only ever be called when Device has found their physical-device already.
        /// </summary>
        /// <param name="Device">Device that may now have new connection methods available.</param>
        /// <param name="ConnectionsGained">Connection methods that may have been gained by the device.</param>
        internal void DeviceConnectionsFound(AttachedDevice Device, List<EnumeratedDeviceTarget> ConnectionsGained)
        {
            //If the module is still connected then don't bother trying to find it again.
            if (mConnected == true)
                return;

            //Don't take action if the module doesn't match that this form is for.
            if (Module.Device.IdentityInfo != Device.IdentityInfo)
                return;

            //Loop through all the additional connections the module has found to see if desired connection type has been found.
            foreach (EnumeratedDeviceTarget Conn in ConnectionsGained)
            {
                //If a connection of the right type has been found then hand the device over to the reconnect handling.
                if (Conn.DeviceComms == ConnectionType)
                {
                    // Set before handing over, so further found events are ignored while the
                    // reconnect runs. DeviceReconnected clears it again on every failure path and
                    // when the user declines.
                    mConnected = true;
                    DeviceReconnected(Device);
                    return;
                }
            }
        }

        /// <summary>
        /// Function to handle disconnected module that has found a matching module after a USB change event.
        /// </summary>
        /// <param name="NewInstance">New module to replace the previous module used by this form.</param>
        public void DeviceReconnected(AttachedDevice NewInstance)
        {
            // This can be called from device-event threads, but message boxes and SwitchToLiveMode
            // have to run on the UI thread.
            if (this.InvokeRequired == true)
            {
                // Invoke is synchronous, so the calling thread waits for the whole reconnect,
                // including any message box the user has to answer.
                this.Invoke(new DeviceReconnectedDelegate(DeviceReconnected), new object[] { NewInstance });
                return;
            }

            //If we can't change the connection type then don't head in!
            if (NewInstance.ChangeConnectionType(ConnectionType) == false)
            {
                // Reset so that a later DeviceConnectionsFound can try again.
                mConnected = false;
                return;
            }

            //If the new module can't be connected then leave the function.
            if (NewInstance.OpenConnection() == false)
            {
                mConnected = false;
                return;
            }

            //Hide the device disconnection message form.
			mControllerClass.CloseDisconnectMessage(this);

            // Logged before the modal message box, so the event appears while the dialog is still
            // waiting for the user.
            LogEventMessage("#Module reconnected!", CommsLogLine_Type.SUCCESS);

            //If the module is in demo mode then give the user the choice whether they want to reconnect.
            if (Module.DemoMode == true)
            {
                //Depending on the users wishes switch to live mode or leave the form.
                if (MessageBox.Show(this, "The Module has reconnected,\n\nSwitch to the live Module?", "Module Reconnected", MessageBoxButtons.YesNo, MessageBoxIcon.Information) == DialogResult.Yes)
                    SwitchToLiveMode(NewInstance);
                else
                    mConnected = false;
                // If the user declines, the screen stays in demo mode and is marked disconnected,
                // so the next matching reconnection asks again.
                return;
            }
            else
            {
                //Otherwise the module wasn't in demo mode so just keep going quietly.
                MessageBox.Show(this, "The Module has reconnected", "Module Reconnected", MessageBoxButtons.OK, MessageBoxIcon.Information);
                // The message box is modal, so the switch to live mode only happens after the user
                // dismisses it.
                SwitchToLiveMode(NewInstance);
                return;
            }
            
        }

        /// <summary>
        /// Function to lock all of the controls on a screen, so that only the disconnect message buttons will be avaliable.
        /// </summary>
        private void LockControls()
        {
            // Only the timers are paused here; the enabled state of the controls is not changed.
            StopAllTimers();
        }

        /// <summary>
        /// Function to unlock all controls on a screen.
        /// </summary>
        private void UnlockControls()
        {
            // Paired with LockControls through ReconnectMode; the timers go back to the states
            // stored in mPreviousEnabledStates.
            RestoreAllTimers();
        }

        /// <summary>
        /// Function to log a message to the comms log.
        /// </summary>
        /// <param name="Message">Message to log to output.</param>
        /// <param name="Type">Col shade for the message.</param>
        protected void LogEventMessage(string Message, CommsLogLine_Type Type)
        {
            // Null messages are dropped. For any other message, mEventView must already be
            // assigned by the derived class.
            if (Message != null)
                mEventView.LogLine(Message, Type);
        }
        /// <summary>
        /// Function to log an error message to the comms log for a Command Response.
        /// Responses that are OK or INFO are not logged.
        /// </summary>
        /// <param name="Response">Response to check and record.</param>
        protected internal void LogCmdResponse(CommandResponse Response)
        {
            // Only statuses other than OK and INFO reach the log, and all of them use the ERROR
            // shade.
            if (Response.Status != CommandResponse_Status.OK && Response.Status != CommandResponse_Status.INFO)
            {
                if (Response.Status == CommandResponse_Status.DRIVE_MODE_CHANGE)
                    mEventView.LogLine(Response.Status.ToString() + ": " + Response.Message, CommsLogLine_Type.ERROR);
                else
                    mEventView.LogLine(Response.Status.ToString() + ": " + Response.Message, CommsLogLine_Type.ERROR);
            }
            return;
        }

        #endregion // Form Functions

        #region Form Events

        /// <summary>
        /// Method to override window process message to catch the WM_DEVICECHANGE event
        /// </summary>
        /// <param name="aMessage">Message from windows to be processed</param>
        protected override void WndProc(ref Message aMessage)
        {
            // Base processing runs first, so Windows handling of every message, including
            // WM_DEVICECHANGE, finishes before the controller is notified.
            base.WndProc(ref aMessage);

            if (aMessage.Msg == WM_DEVICECHANGE)
            {
                //If a new USB device has been connected then call internal controler to check.
                mControllerClass.UsbDeviceChange();
            }
        }

        /// <summary>
        /// Function to make exception handling easier on forms.
        /// </summary>
        /// <param name="Message">Message to go to the user.</param>
        /// <param name="FatalError">Determines whether internal controller is told of the error</param>
        /// <param name="Ex">Exception that was thrown.</param>
        protected void ExceptionThrown(string Message, bool FatalError, Exception Ex)
        {
            //If this is a fatal error then tell the internal controller and let it handle it.
            if(FatalError)
                mControllerClass.ExceptionThrown(this, Ex);
            else
            {
                //If this isn't being called from the users thread then we need to do some invocation.
                if (this.InvokeRequired == true)
                {
                    // On a worker thread, Invoke blocks until the user dismisses the box. The
                    // fatal path above is not marshalled and reaches the controller on the calling
                    // thread.
                    this.Invoke(new MethodInvoker(delegate ()
                    {
                        MessageBox.Show(Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }));
                    return;
                }

                //Else the message was already in the right thread and could be sent to the user.
                MessageBox.Show(Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

        }

        /// <summary>
        /// Event for when form closing.
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">Event arguments</param>
        protected void OnClosing(object sender, FormClosingEventArgs e)
        {
            // Close module connection
            if (Module != null)
                Module.Device.CloseConnection();

            // This is set after the device connection has been closed.
            mFormClosing = true;
        }

        #endregion // Form Events

        #region Properties

        /// <summary>
        /// Property to return the connection type used by this form.
        /// </summary>
        internal EnumeratedDeviceTarget.CommsType ConnectionType { get { return mCommunicationMethod; } }

        /// <summary>
        /// Property to return the connection type to the parent device of a parent-child relationship.
        /// </summary>
        internal EnumeratedDeviceTarget.CommsType ParentConnection { get { return mParentCommunicationMethod; } }

        /// <summary>
        /// Property to allow setting the reconnect mode.
        /// </summary>
        internal bool ReconnectMode { set { if (value == true) LockControls(); else UnlockControls(); } }

        /// <summary>
        /// Property to expose the connected status (if the module is off-line or missing).
        /// </summary>
        internal bool Connected { get { return mConnected; } }

        /// <summary>
        /// Property to check if the form has finished loading.
        /// </summary>
        internal bool FormLoading { get { return mFormLoading; } }


        #endregion // Properties

        #region Operators

        /// <summary>
        /// Two screens compare equal when their modules' devices are ExactlyEquals, whatever the
        /// form instances are. ReferenceEquals handles nulls without recursing into this operator.
        /// Both screens must have a non-null Module and Device.
        /// </summary>
        public static bool operator ==(AbstractMainScreen Form1, AbstractMainScreen Form2)
        {

            //Check if the form variables, they could be null.
            if (ReferenceEquals(Form1, null) && ReferenceEquals(Form2, null))
                return true;
            else if (ReferenceEquals(Form1, null) || ReferenceEquals(Form2, null))
                return false;

            //Compare the devices associated with each form instead.
            if (Form1.Module.Device.ExactlyEquals(Form2.Module.Device) == true)
                return true;
            else
                return false;
        }

        public static bool operator !=(AbstractMainScreen Form1, AbstractMainScreen Form2)
        {
            // Defined in terms of == so the two operators can never disagree.
            return !(Form1 == Form2);
        }

        #endregion // Operators

        #region Access Overrides

        /// <summary>
        /// Method to override and work out if Forms are equal or not.
        /// </summary>
        /// <param name="obj">Object to compare</param>
        /// <returns>True if objects are the same, false if not</returns>
        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            if (!(obj is AbstractMainScreen))
                return false;

            // The cast makes the compiler pick the overloaded == above instead of plain reference
            // equality.
            return (this == (AbstractMainScreen)obj);
        }

        /// <summary>
        /// Method to override and get the Hashcode of an object.
        /// </summary>
        /// <returns>Object Hashcode</returns>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        #endregion // Access Overrides

        //Delegates used mainly for disconnects/reconnects.
        protected delegate void DeviceReconnectedDelegate(AttachedDevice NewInstance);
        protected delegate void VoidDelegate();
	}
}
