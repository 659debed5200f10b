/*
 * Provides a Windows Forms terminal window through which a user types commands to one attached
 * device and reads the replies in a read-only rich text box. The key handlers build
 * mCurrentCommand themselves and append each character to the box. The box is made writable only
 * for brief edits. On Enter, the form's KeyPress handler reconnects if needed, records history,
 * starts an asynchronous reader and polls it on the UI thread with Thread.Sleep and
 * Application.DoEvents until it closes or times out. Connection loss and return arrive through
 * DeviceConnectionLost and DeviceConnectionsFound, which toggle mConnected and
 * mDeviceChangeInProgress; the send path waits on these flags. Sent lines are logged to an open
 * ScriptExecuter dialog, or buffered in mScriptLog until one is opened.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Threading;

using Renmeza.Torridon.Devices;
using Renmeza.Torridon.Terminal;
using Renmeza.Torridon.LookAndFeel;

namespace TorridonTerminal {
    /// <summary>
    /// One instance serves one AttachedDevice. The == operator and Equals compare forms by their
    /// Device, while GetHashCode keeps the base form's hash.
    /// </summary>
    public class TerminalMainScreen : Form  {
        #region Delegates and Enums
        /// <summary>
        /// Lets CommandNotSent re-enter itself on the UI thread through Invoke when it is called
        /// from another thread.
        /// </summary>
        private delegate void CommandNotSentDelegate(AsyncResponseReader ReaderDuringDisconnect, Boolean ResponseStarted);
        /// <summary>
        /// Lets DisplayApplicationMessage re-enter itself on the UI thread through Invoke when it
        /// is called from another thread.
        /// </summary>
        private delegate void DisplayApplicationMessageDelegate(string Messgae, Boolean FollowByCursor);

        /// <summary>
        /// Picks the style in ChangeFont: Standard is the box's own font in black, System is that
        /// font in italic red.
        /// </summary>
        private enum FontType { Standard, System }
        #endregion

        //Constants
        private const int WM_DEVICECHANGE = 0x0219;     // device change event
        /// <summary>
        /// SB_BOTTOM is sent with WM_VSCROLL in CursorToEnd so the box also scrolls its scrollbar
        /// to the last line after ScrollToCaret.
        /// </summary>
        private const int SB_BOTTOM = 7;
        private const int WM_VSCROLL = 277;

        /// <summary>
        /// CommandNotSent compares trimmed command text with these entries, ignoring case. A failed
        /// send of one of them is reported as "Reset command sent" instead of as a failure.
        /// </summary>
        private static readonly String[] RESET_COMMANDS = new String[] { "*RST" };

        #region Windows Media Messager
        /// <summary>
        /// Used only by CursorToEnd to post the scroll-to-bottom message to the text box handle.
        /// </summary>
        [DllImport("User32.dll", CharSet = CharSet.Auto)]
        protected static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);
        #endregion

        #region Constructor and Destructor
        //Create a new Form
        public TerminalMainScreen(AttachedDevice Device, InternalController Controller) { 

            mControllerClass = Controller;
            mDevice = Device;


            // The connection type is fixed at construction. Lost and found connections are matched
            // against it, and DeviceReconnected reopens this same type.
            mCommunicationMethod = Device.DeviceTarget.DeviceComms;

            // These flags gate the key handlers: running blocks typing, being-typed makes messages
            // redraw the partial line, and history mode enables Up/Down.
            mCommandRunning = false;
            mCommandBeingTyped = false;
            mReconnecting = false;
            mCommandHistoryMode = false;
            mDeviceChangeInProgress = false; 

            //Set history command buffer to last one as last one will be current command being typed
            mCmdHistoryIndex = 1; 

            // For an array controller the parent device's connection type is also kept and exposed
            // through ParentConnection.
            if (mCommunicationMethod == EnumeratedDeviceTarget.CommsType.ArrayController) {
                mParentCommunicationMethod = mDevice.ParentDevice.DeviceTarget.DeviceComms;
            }

            //Open communication channel to the device
            mConnected = mDevice.OpenConnection();
            // Runs after OpenConnection, and must run before the font setup below because it
            // creates rtbTerminal.
            InitializeComponent();

            // Restores the maximized state that OnClosing saved at the end of the previous
            // session.
            if (TorridonTerminal.Properties.Settings.Default.IsFullScreen) {
                //Change to full screen
                this.WindowState = FormWindowState.Maximized;
            }
            
            mStandardColor = Color.Black;
            mSystemColor = Color.Red;
            // The standard font is read from the box's current selection, which at this point is
            // the font set in InitializeComponent. The italic font is derived from it.
            mStandardFont = this.rtbTerminal.SelectionFont;
            mItalicFont = new Font(this.mStandardFont, FontStyle.Italic);
            // -1 means the line height is not yet known; OnLoad measures it, and ScrollClearScreen
            // refreshes it.
            mLineHeight = -1;

            // Command history, oldest first; pruning after each Enter keeps it at no more than 10
            // entries.
            mCmdHistory = new List<string>();
            mCurrentCommand = "";
            mTerminalLocked = false;
            mScriptLog = new List<CommsLogLine>();
            // Stays null until Script Viewer is opened; until then, log lines collect in
            // mScriptLog.
            mExecuteDialog = null;

        } 
        #endregion

        #region Public Methods
        /// <summary>
        /// Appends the message without restoring a prompt, so the next text continues on the same
        /// line.
        /// </summary>
        internal void DisplayApplicationMessage(string Message) {
            // Progress text, such as the reconnect dots, continues on the same line without a prompt.
            DisplayApplicationMessage(Message, false);
        }
        /// <summary>
        /// Prints a message in the System style and puts the prompt back where needed. It may be
        /// called from any thread.
        /// </summary>
        internal void DisplayApplicationMessage(string Message, Boolean FollowByCursor) {

            // Invoke blocks the calling thread until the UI thread has finished printing.
            if (this.InvokeRequired) {
                this.Invoke(new DisplayApplicationMessageDelegate(DisplayApplicationMessage), new object[] { Message, FollowByCursor });
                return;
            }

            // Messages that arrive after the form has been disposed are dropped without output.
            if (this.IsDisposed) {
                return;
            }

            String CommandLine = rtbTerminal.Text;
            // This is the last '>' anywhere in the text. It is -1 before the first prompt has been
            // printed.
            int PromptIndex = CommandLine.LastIndexOf('>');

            // SelectedText edits need the box writable; ReadOnly is set back once the message has
            // been printed.
            rtbTerminal.ReadOnly = false;

            // When the user is part-way through a line, that line is cut from its prompt onward
            // and redrawn under the message. For example, a text ending "\n>ab" loses ">ab", the
            // message is printed, and "\n>ab" is appended again.
            if (mCommandBeingTyped) {
                //Remove current partially typed line
                rtbTerminal.SelectionStart = PromptIndex;
                rtbTerminal.SelectionLength = CommandLine.Length - PromptIndex;
                rtbTerminal.SelectedText = String.Empty;

                //Print details
                ChangeFont(FontType.System);
                rtbTerminal.AppendText(Message);
                ChangeFont(FontType.Standard);

                //Restore prompt and commmand being typed
                rtbTerminal.AppendText("\n>" + mCurrentCommand);
            }
            else {
                // A bare trailing prompt is removed so the message does not follow a dangling '>'.
                // For example, a text ending "\n>" becomes "\n" before the message is appended.
                if ((PromptIndex > -1) && (CommandLine.Length == PromptIndex + 1)) {
                    rtbTerminal.SelectionStart = PromptIndex;
                    rtbTerminal.SelectionLength = 1;
                    rtbTerminal.SelectedText = String.Empty;
                }
                ChangeFont(FontType.System);
                rtbTerminal.AppendText(Message);
                ChangeFont(FontType.Standard);

                //Add line re-start
                if (FollowByCursor) {
                    rtbTerminal.AppendText("\n>");
                }
            }
            rtbTerminal.ReadOnly = true;
            this.CursorToEnd();
        }
        /// <summary>
        /// Acts only while connected, and only when the lost device has this window's IdentityInfo
        /// and one of the lost targets uses this window's connection type.
        /// </summary>
        internal void DeviceConnectionLost(AttachedDevice Device, List<EnumeratedDeviceTarget> ConnectionsLost) {

            if (!mConnected) {
                return;
            }

            if (mDevice.IdentityInfo == Device.IdentityInfo) {
                //Same device

                foreach(EnumeratedDeviceTarget Connection in ConnectionsLost) {
                    //See if lost connection was the one we have
                    if (Connection.DeviceComms == this.ConnectionType) {
                        // mDeviceChangeInProgress is raised around the state change so the Enter
                        // handler's wait loop does not continue until the change has been
                        // reported.
                        mDeviceChangeInProgress = true;
                        this.mConnected = false;
                        mDevice.CloseConnection();
                        this.DisplayApplicationMessage("\n\nDevice connection lost\n", true);
                        mDeviceChangeInProgress = false;
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// Mirrors DeviceConnectionLost: it acts only while disconnected and only for this device
        /// and connection type.
        /// </summary>
        internal void DeviceConnectionsFound(AttachedDevice Device, List<EnumeratedDeviceTarget> ConnectionsGained) {

            if (mConnected) {
                return;
            }
            if (mDevice.IdentityInfo == Device.IdentityInfo) {
                //Same device

                foreach (EnumeratedDeviceTarget Connection in ConnectionsGained) {
                    //See if new connection was the one we had
                    if (Connection.DeviceComms == this.ConnectionType) {
                        mDeviceChangeInProgress = true;
                        // mConnected is set before DeviceReconnected is called, and that method
                        // clears it again if reopening fails.
                        mConnected = true;
                        DeviceReconnected(Device);

                        mDeviceChangeInProgress = false;
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// Reports a command that failed. ResponseStarted separates "nothing was received" from
        /// "the response was cut off part-way".
        /// </summary>
        public void CommandNotSent(AsyncResponseReader ReaderDuringDisconnect, Boolean ResponseStarted) {

            if (this.InvokeRequired) {
                // After Invoke returns, this call has already done its work on the UI thread, so
                // the else branch is skipped.
                this.Invoke(new CommandNotSentDelegate(CommandNotSent), new object[] { ReaderDuringDisconnect, ResponseStarted});
            }
            else {
                //Are we sending from the menu?
                if (ReaderDuringDisconnect == null) {
                    if (!ResponseStarted) {
                        DisplayApplicationMessage("\nFailed to send command", true);
                    }
                    else {
                        DisplayApplicationMessage("\nResponse interrupted", true);
                    }
                    return;
                }




                // The command text is trimmed. In StripTerminalAddress mode, everything from the
                // last '<' onward is also dropped before display.
                String CommandSent = ReaderDuringDisconnect.Command.Trim();

                //Strip the port address to be more readable
                if (ReaderDuringDisconnect.ParseMode == ReaderParseMode.StripTerminalAddress) {
                    CommandSent = this.StripPortAddressFromCommand(CommandSent);
                }

                if (ReaderDuringDisconnect != null) {
                    //Check if was a reset command
                    if (Array.Exists(RESET_COMMANDS, delegate (String element) { return element.Equals(CommandSent, StringComparison.InvariantCultureIgnoreCase); })) {
                        this.DisplayApplicationMessage("\nReset command sent", true);
                        return;
                    }
                    else {
                        //Failed to even send
                        if (!ResponseStarted) {
                            this.DisplayApplicationMessage("\nFailed to send command: " + CommandSent, true);
                        } else {
                            this.DisplayApplicationMessage("\nResponse interrupted: " + CommandSent, true);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Prints an opening notice without a prompt, then reopens the saved connection type on the
        /// new device instance. The stored device is replaced only when opening succeeds.
        /// </summary>
        public void DeviceReconnected(AttachedDevice NewInstance) {
            this.DisplayApplicationMessage("\nOpening a " + EnumHandler.GetDescriptionFromEnum(this.mCommunicationMethod) +  " connection to device\n", false);

            if (NewInstance.OpenConnectionType(this.ConnectionType)) {
                mDevice = NewInstance;
                this.DisplayApplicationMessage("\nDevice connection re-established\n", true);
            }
            else {
                // Staying disconnected means the next Enter goes through the controller's
                // Reconnect path again.
                this.mConnected = false;
                this.DisplayApplicationMessage("\nUnable to open a " + EnumHandler.GetDescriptionFromEnum(this.mCommunicationMethod) + " connection to device\n", true);
            }
        }

        //Compares objects by device 
        public static Boolean operator ==(TerminalMainScreen Form1, TerminalMainScreen Form2) {

            // The casts to object make these null checks reference comparisons, so they do not
            // recurse into this operator.
            if (((object)Form1 == null) && ((object)Form2 == null)) {
                return true;
            }
            else if (((object)Form1 == null) || ((object)Form2 == null)) {
                return false;
            }

            // Two non-null forms are equal when their Device values are Equal.
            if (Form1.Device.Equals(Form2.Device)) {
                return true;
            }

            return false;
        }
        public static Boolean operator !=(TerminalMainScreen Form1, TerminalMainScreen Form2) {
            return !(Form1 == Form2);
        }
        /// <summary>
        /// Any object that is not a TerminalMainScreen, including null, is unequal; otherwise the
        /// result comes from the == operator.
        /// </summary>
        public override bool Equals(Object obj) {
            return obj is TerminalMainScreen && this == (TerminalMainScreen)obj;
        }
        public override int GetHashCode() {
            // The hash comes from the base Form and is not derived from Device.
            return base.GetHashCode();
        }
        #endregion

        #region Protected Methods
        /// <summary>
        /// Every message gets normal base handling first. WM_DEVICECHANGE is then also forwarded to
        /// the controller's UsbDeviceChange.
        /// </summary>
        protected override void WndProc(ref Message aMessage) {
            // if we get the WM_DEVICECHANGE window message, call the UsbDeviceChange
            // method in InternalController.
            base.WndProc(ref aMessage);
            if (aMessage.Msg == WM_DEVICECHANGE) {
                mControllerClass.UsbDeviceChange();
            }
        }
        #endregion

        #region Event Handlers

        #region Terminal Events
        /// <summary>
        /// KeyPreview is on, so this handler runs before the text box's own KeyDown. While
        /// reconnecting, all keys are swallowed.
        /// </summary>
        private void TerminalMainScreen_KeyDown(object sender, KeyEventArgs e) {

            if (mReconnecting) {
                e.Handled = true;
                return;
            }

            //We need to handle the key down as well, otherwise we go to next control
            if (e.KeyCode == Keys.Return) {
                // Return is swallowed here so focus does not move to the next control; the command
                // is actually sent by the form's KeyPress handler on '\r'.
                e.Handled = true;
                return;
            }

            //Copy
            if (e.Control && (e.KeyCode == Keys.C)) {
                // Copies the current selection. Clipboard errors are ignored, and the key is
                // consumed either way.
                try {
                    Clipboard.SetText(rtbTerminal.SelectedText);
                }
                catch { }

                e.Handled = true;
                return;
            }
            //Paste
            else if (e.Control && (e.KeyCode == Keys.V)) {
                try {
                    // Pastes only the first line of the clipboard text, appended character by
                    // character until the command holds 64 characters. For example, with "abc"
                    // already typed, at most 61 characters of a longer line are added.
                    String Text = Clipboard.GetText(TextDataFormat.Text);
                    if (!String.IsNullOrEmpty(Text)) {
                        // Splitting on both '\r' and '\n' turns "a\r\nb" into "a", "", "b". If the
                        // clipboard text starts with a line break, the first element is empty and
                        // nothing is pasted.
                        String[] Lines = Text.Split(new char[] { '\r', '\n' });
                        if ((Lines != null) && (Lines.Length > 0) && ((Lines[0]).Length > 0)) {
                            Text = Lines[0];
                            while (((mCurrentCommand).Length < 64) && (Text.Length > 0)) {
                                rtbTerminal.AppendText(Text[0].ToString()); ;
                                mCurrentCommand = mCurrentCommand + Text[0].ToString();
                                Text = Text.Remove(0, 1);
                            }
                        }
                    }
                }
                catch { }
                e.Handled = true;
                return;
            }
        }
        /// <summary>
        /// Sends the typed command when Enter arrives. Handlers that fire while the polling loop
        /// below runs are re-entered through DoEvents.
        /// </summary>
        private void TerminalMainScreen_KeyPress(object sender, KeyPressEventArgs e) {
            if (mReconnecting) {
                e.Handled = true;
                return;
            }

            int timeoutSeconds;
            try {
                // The device timeout is in milliseconds and is rounded up to whole seconds; 2500
                // ms becomes 3. Any exception while reading it falls back to 3.
                timeoutSeconds = (int)Math.Ceiling(Device.TerminalComms.Timeout / (double)1000);
            }
            catch { 
                // Unable to get timeout from device - default to 3 seconds
                timeoutSeconds = 3;
            }
            AsyncResponseReader Reader = null;

            // A locked terminal ignores every key here, and rtbTerminal_KeyPress also ignores
            // typing.
            if (mTerminalLocked == false)
            {
                if (e.KeyChar == '\r')
                {
                    mCommandBeingTyped = false;

                    // Because the send loop pumps messages with DoEvents, a second Enter can
                    // arrive while a command is running. That Enter only discards the typed buffer
                    // and does not start a nested send.
                    if (mCommandRunning)
                    {
                        mCurrentCommand = "";
                        e.Handled = true;
                        return;
                    }

                    if (!mConnected)
                    {
                        // mReconnecting makes all key handlers drop input while the controller
                        // attempts the reconnect.
                        mReconnecting = true;
                        this.mControllerClass.Reconnect(this);
                        mReconnecting = false;

                        // Waits, still pumping messages, until any DeviceConnectionsFound or
                        // DeviceConnectionLost handler in progress has cleared its flag.
                        while (this.mDeviceChangeInProgress) {
                            Thread.Sleep(100);
                            Application.DoEvents();
                        }

                        if (!mConnected) {
                            this.DisplayApplicationMessage("Reconnection Fail - Failed to send command\n", true);
                            mCurrentCommand = "";
                            e.Handled = true;
                            return;
                        }
                        else {
                            this.DisplayApplicationMessage("Reconnection Success - Sending command\n", true);
                        }
                    } 

                    //Special case for empty line (Renmeza.Utility LF bug)
                    if (String.IsNullOrWhiteSpace(mCurrentCommand))
                    {
                        mCurrentCommand = "*CLR";                           
                    }
                    //Cannot have two entries of the same command in history
                    else if (mCmdHistory.Count == 0 || mCmdHistory[mCmdHistory.Count - 1] != mCurrentCommand )
                    {
                        mCmdHistory.Add(mCurrentCommand);
                    }

                    //Prune history
                    if (mCmdHistory.Count > 10) {
                        mCmdHistory.RemoveAt(0);
                    }
                    // The index is set one past the newest entry; Tab later sets it to the newest
                    // entry itself.
                    mCmdHistoryIndex = mCmdHistory.Count;

                    rtbTerminal.AppendText("\n");


                    // Lines starting with '#' are comments: they are echoed locally, logged as
                    // LineComment and never sent. The command is never empty here because blank
                    // input became "*CLR".
                    if (mCurrentCommand[0] != '#') {
                        try {
                            mCommandRunning = true;
                            Reader = mDevice.BeginTerminalCommand(mCurrentCommand);


                            // The timeout counts from the most recent flush of output, not from
                            // when the command was sent.
                            DateTime LastProgress = System.DateTime.Now;
                            //If this is an RST command, we expect no response and should exit early
                            if (mCurrentCommand.ToLower() == "*rst" && timeoutSeconds > 3) {
                                timeoutSeconds = 3;
                            }

                            //Wait until response has finished
                            while (Reader.GetAsyncReaderStatus() != ReaderStatus.Closed) { 
                                //Print pending lines once the response is complete or enough data is buffered, and reset answer timeout
                                if ((Reader.GetAsyncReaderStatus() == ReaderStatus.Complete) || (Reader.DataCount > 20))
                                {
                                    while (Reader.DataCount > 0)
                                    {
                                        DisplayReturnedLine((String)Reader.Dequeue());
                                    }

                                    LastProgress = System.DateTime.Now;
                                }

                                // Sleeping 100 ms and then pumping messages keeps the window
                                // responsive during the wait. This re-entry is why mCommandRunning
                                // guards the key handlers.
                                Thread.Sleep(100);
                                Application.DoEvents();

                                // With timeoutSeconds at 3, the loop gives up once more than 3
                                // seconds pass without a flush, and it marks the reader with the
                                // "TIMEOUT" error text.
                                if ((DateTime.Now - LastProgress).TotalSeconds > timeoutSeconds) {
                                    Reader.Error = "TIMEOUT";
                                    break;
                                }
                            }

                            //Print and remaining response
                            if (Reader.Error != null) {
                                if (Reader.Error == "TIMEOUT") {
                                    //Check to see whether it was a failure to send, or simply no response
                                    //Do not need to log the returned lines.
                                    CommandNotSent(Reader, Reader.DataCount > 0);
                                    Reader.Close();

                                    //Log the lost command - need to call this before resetting the variables for logging check of which module is being commanded
                                    mDevice_ScriptLineSent(mCurrentCommand, CommsLogLine_Type.Command);
                                    mCurrentCommand = "";
                                    mCommandRunning = false;
                                    CursorToEnd();
                                    e.Handled = true;
                                    return;
                                }
                                else {
                                    // Any other reader error is printed with the reader's message,
                                    // and the command is not logged.
                                    DisplayApplicationMessage("Error occurred when sending/recieving command:\n" + Reader.Error, true);
                                    Reader.Close();
                                    mCurrentCommand = "";
                                    mCommandRunning = false;
                                    CursorToEnd();
                                    e.Handled = true;
                                    return;
                                }
                            }
                        }
                        catch (Exception Ex) {
                            mCurrentCommand = "";
                            mCommandRunning = false;

                            // Only an inner exception whose message is "DISCONNECTED" is treated
                            // as a lost connection. It is then handled in the same order as
                            // DeviceConnectionLost.
                            if (Ex.InnerException != null && Ex.InnerException.Message == "DISCONNECTED") {
                                // Reader is still null if BeginTerminalCommand itself threw, in
                                // which case CommandNotSent prints its generic message.
                                this.CommandNotSent(Reader, false);

                                mDeviceChangeInProgress = true;
                                this.mConnected = false;
                                mDevice.CloseConnection();
                                this.DisplayApplicationMessage("\n\nDevice connection lost\n" + Ex.Message, true);
                                mDeviceChangeInProgress = false;
                            }
                            else {
                                this.DisplayApplicationMessage("\nFailed to send command: " + Ex.Message + "\n", true);
                            }
                            if (Reader != null) {
                                Reader.Close();
                            }
                        }

                        //Final cursor
                        if (!rtbTerminal.Text.EndsWith(">")) {
                            rtbTerminal.AppendText(">");
                        }

                        mDevice_ScriptLineSent(mCurrentCommand, CommsLogLine_Type.Command);
                    }
                    else {
                        // The comment line is echoed in the standard style, as if it were a
                        // returned line.
                        this.DisplayReturnedLine(mCurrentCommand);
                        if (!rtbTerminal.Text.EndsWith(">")) {
                            rtbTerminal.AppendText(">");
                        }
                        mDevice_ScriptLineSent(mCurrentCommand, CommsLogLine_Type.LineComment);
                    }
                    
                    mCurrentCommand = "";
                    mCommandRunning = false;
                    this.CursorToEnd();
                    mCommandHistoryMode = false;
                    e.Handled = true;
                }
            }
        }
        /// <summary>
        /// Edits the typed-command buffer and mirrors each change in the box. All keys are ignored
        /// when there is no device, the terminal is locked, a command is running or a reconnect is
        /// under way.
        /// </summary>
        private void rtbTerminal_KeyPress(object sender, KeyPressEventArgs e) {
            //Do nothing if main terminal is not in focus
            if ((mDevice == null) || mTerminalLocked || mCommandRunning || mReconnecting) {
                e.Handled = true;
                return;
            }

            // Any key leaves history mode, and only Tab turns it back on, so Up and Down work only
            // after Tab.
            mCommandHistoryMode = false;

            // Backspace removes the last character from both the buffer and the display. When the
            // buffer is empty nothing is removed, so the prompt itself is never deleted.
            if (e.KeyChar == 0x08) {
                //Back space is interrupted and displayed
                if (mCurrentCommand.Length > 0) {
                    mCurrentCommand = mCurrentCommand.Substring(0, mCurrentCommand.Length - 1);
                    rtbTerminal.SelectionStart = rtbTerminal.Text.Length - 1;
                    rtbTerminal.SelectionLength = 1;

                    rtbTerminal.ReadOnly = false;
                    rtbTerminal.SelectedText = String.Empty;
                    rtbTerminal.ReadOnly = true;
                    CursorToEnd();
                }
                if (mCurrentCommand.Length < 1) {
                    mCommandBeingTyped = false;
                }
                e.Handled = true;
            }
            else if (e.KeyChar == '\t') {
                //Non-Empty history, display line in terminal with focus at end
                if (mCmdHistory.Count > 0) {
                    mCommandBeingTyped = true;
                    mCommandHistoryMode = true;
                    rtbTerminal.SelectionStart = rtbTerminal.Text.Length - mCurrentCommand.Length;
                    rtbTerminal.SelectionLength = mCurrentCommand.Length;
                    rtbTerminal.ReadOnly = false;
                    rtbTerminal.SelectedText = String.Empty;
                    rtbTerminal.ReadOnly = true;

                    mCurrentCommand = mCmdHistory[mCmdHistory.Count - 1];
                    //Set to last history item, as up will return to item before last one
                    //Current command is only index past this
                    mCmdHistoryIndex = mCmdHistory.Count - 1;
                    rtbTerminal.AppendText(mCurrentCommand);

                    CursorToEnd();
                }
                e.Handled = true;
            }
            else if ((e.KeyChar < 0x20) || (e.KeyChar > 127)) {
                //We want to ignore all unprintable or non ASCII characters
                CursorToEnd();
                e.Handled = true;
            }
            else {
                //Print who's key has been pressed, and add to buffer
                mCommandBeingTyped = true;
                rtbTerminal.AppendText(e.KeyChar.ToString());
                mCurrentCommand = mCurrentCommand + e.KeyChar.ToString();
                e.Handled = true;
            }
        }
        /// <summary>
        /// Up (38) and Down (40) are always swallowed so the caret never leaves the input line.
        /// They move through history only in history mode.
        /// </summary>
        private void rtbTerminal_KeyDown(object sender, KeyEventArgs e) {
            if (mReconnecting) {
                e.Handled = true;
                return;
            }
            else if (e.KeyValue == 40 || e.KeyValue == 38) {
                e.Handled = true;

                //If up or down arrow, and vaiid history, iterate and change displayed line
                if (mCommandHistoryMode && (mCmdHistory.Count >= 1)) {
                    String cmd = "";

                    if (e.KeyValue == 38) {
                        //Stop at the first history item
                        if ((mCmdHistoryIndex <= 0) || (mCmdHistoryIndex > mCmdHistory.Count)) {
                            return;
                        }
                        cmd = mCmdHistory[--mCmdHistoryIndex];
                    }
                    else {
                        //Stop at the last history item
                        if (mCmdHistoryIndex >= mCmdHistory.Count - 1) {
                            return;
                        }
                        cmd = mCmdHistory[++mCmdHistoryIndex];
                    }

                    // Erases the command currently shown at the end of the text before appending
                    // the chosen entry.
                    rtbTerminal.SelectionStart = rtbTerminal.Text.Length - mCurrentCommand.Length;
                    rtbTerminal.SelectionLength = mCurrentCommand.Length;
                    rtbTerminal.ReadOnly = false;
                    rtbTerminal.SelectedText = String.Empty;
                    rtbTerminal.ReadOnly = true;

                    mCurrentCommand = cmd;
                    rtbTerminal.AppendText(mCurrentCommand);

                    CursorToEnd();
                }

                e.Handled = true;
                return;
            }
        }
        #endregion

        #region Controls Events
        /// <summary>
        /// Rewrapping after a resize can move the caret's line, so the view is scrolled back to the
        /// end.
        /// </summary>
        void MainForm_Resize(object sender, EventArgs e) {
            //Ensure cursor is still available after line wrap location change
            CursorToEnd();
        }
        private void cmdExitApp_Click(object sender, EventArgs e) {
            Application.Exit();
        }
        /// <summary>
        /// Hands this form to the controller without closing the device connection first, unlike
        /// Change Device.
        /// </summary>
        private void cmdDisconnect_Click(object sender, EventArgs e) {
            mControllerClass.ChildFormChangeModule(this);
        }
        private void cmdVersion_Click(object sender, EventArgs e) {
            mControllerClass.cmdShowVersion_Click();
        }
        /// <summary>
        /// A new viewer is created on each click. Buffered log lines are passed into it and then
        /// cleared, and later lines go straight to it while it stays open.
        /// </summary>
        private void cmdScriptRun_Click(object sender, EventArgs e) {
            mExecuteDialog = new ScriptExecuter(mDevice, this);
            foreach (CommsLogLine Line in mScriptLog) {
                mExecuteDialog.AppendLogLine(Line);
            }
            mScriptLog.Clear();
            mExecuteDialog.Show();
        }

        private void tsmiChangeDevice_Click(object sender, EventArgs e) {
            DialogResult Result = MessageBox.Show("This will close the current session", "Close Current Device?", MessageBoxButtons.OKCancel, MessageBoxIcon.Question);
            // Only on OK is the connection closed before the controller is asked to change module.
            if (Result == DialogResult.OK) {
                mDevice.CloseConnection();
                mControllerClass.ChildFormChangeModule(this);
            }
        }

        private void tsmiExit_Click(object sender, EventArgs e) {
            // Closing the form runs OnClosing, which closes the connection and saves the window
            // state.
            Close();
        }

        private void tsmiVersion_Click(object sender, EventArgs e) {
            MessageBox.Show("Version: " + Application.ProductVersion.ToString(), "Software Version", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
        #endregion

        #region Form Events
        private void OnLoad(object sender, EventArgs e) {


            //Hack to sort out dodgy line height after load
            rtbTerminal.AppendText("Hello\nWorld\n\n");
            // The sample text gives GetTerminalLineHeight a first line with text after it to
            // measure. The result is -1 if the measurement fails.
            mLineHeight = GetTerminalLineHeight();
            rtbTerminal.Clear();

            if (mDevice == null) {
                DisplayApplicationMessage("NO DEVICE CONNECTED", false);
            }
            else {
                

                DisplayApplicationMessage("\nConnection Open\n", false);

                // Send newline to clear any junk response
                List<String> Response = mDevice.TerminalComms.RunCommand("*clr").TerminalResponse;

                if (Response != null) {
                    foreach (String Line in Response) {
                        this.DisplayReturnedLine(Line);
                    }
                    rtbTerminal.AppendText(">");
                    rtbTerminal.ScrollToCaret();
                }
                else {
                    // With no response, no prompt is appended.
                    this.DisplayApplicationMessage("\nNo response from module!\n", false);
                }
                this.CursorToEnd();
            }
        }
        /// <summary>
        /// Sends a log line straight to the viewer while it is open and not disposed; otherwise the
        /// line is held in mScriptLog for the next viewer.
        /// </summary>
        private void mDevice_ScriptLineSent(String Text, CommsLogLine_Type Type) {
            if ((mExecuteDialog != null) && (!mExecuteDialog.IsDisposed)) {
                //Script executer dialog open, display
                mExecuteDialog.AppendLogLine(new CommsLogLine(Type, Text));
            }
            else {
                mScriptLog.Add(new CommsLogLine(Type, Text));
            }
        }
        /// <summary>
        /// Forwards the exception to the controller together with this form.
        /// </summary>
        protected void ExceptionThrown(Exception Ex) {
            mControllerClass.ExceptionThrown(this,  Ex);
        }
        private void OnClosing(object sender, FormClosingEventArgs e) {

            if (mDevice != null) {
                mDevice.CloseConnection();
            }
            // Saves whether the window is maximized; the constructor reads this setting back.
            TorridonTerminal.Properties.Settings.Default.IsFullScreen = this.WindowState == FormWindowState.Maximized;
            TorridonTerminal.Properties.Settings.Default.Save();
        }
        #endregion

        #endregion

        #region Properties
        internal AttachedDevice Device {
            get {
                return mDevice;
            }
        }
        /// <summary>
        /// Compared with each target's DeviceComms in DeviceConnectionLost and
        /// DeviceConnectionsFound.
        /// </summary>
        internal EnumeratedDeviceTarget.CommsType ConnectionType {
            get {
                return this.mCommunicationMethod;
            }
        }
        internal EnumeratedDeviceTarget.CommsType ParentConnection {
            get {
                return this.mParentCommunicationMethod;
            }
        }
        internal Boolean Connected {
            get {
                return this.mConnected;
            }
        }
        #endregion

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Variables

        //Child and controller
        private InternalController mControllerClass;
        private AttachedDevice mDevice;
        private EnumeratedDeviceTarget.CommsType mCommunicationMethod;
        private EnumeratedDeviceTarget.CommsType mParentCommunicationMethod; 

        //Font Handling
        private Color mStandardColor;
        private Color mSystemColor;
        private Font mStandardFont;
        private Font mItalicFont;

        //Terminal variables
        private List<CommsLogLine> mScriptLog;
        /// <summary>
        /// Null until Script Viewer is first opened, and possibly disposed later, which
        /// mDevice_ScriptLineSent checks.
        /// </summary>
        private ScriptExecuter mExecuteDialog; 

        private List<String> mCmdHistory;
        /// <summary>
        /// Text typed after the current prompt, kept in step with the end of the box's text.
        /// </summary>
        private String mCurrentCommand;

        private int mLineHeight;
        /// <summary>
        /// Position within mCmdHistory for Up and Down; Tab sets it to the newest entry.
        /// </summary>
        private int mCmdHistoryIndex;
        private Boolean mTerminalLocked;
        private Boolean mCommandRunning;
        private Boolean mCommandBeingTyped;
        private Boolean mCommandHistoryMode;
        /// <summary>
        /// volatile because these flags are polled by the wait loop while other calls change them.
        /// </summary>
        private volatile Boolean mReconnecting;
        private volatile Boolean mDeviceChangeInProgress;
        private volatile Boolean mConnected;
        #endregion



        #region Private Methods
        /// <summary>
        /// Sets the style at the current selection. Callers switch to System before appending a
        /// message and back to Standard after it, so only the message is red and italic.
        /// </summary>
        private void ChangeFont(FontType Type) {
            switch (Type) {
                case FontType.Standard:
                    rtbTerminal.SelectionFont = this.mStandardFont;
                    rtbTerminal.SelectionColor = this.mStandardColor;
                    break;
                case FontType.System:
                    rtbTerminal.SelectionFont = this.mItalicFont;
                    rtbTerminal.SelectionColor = this.mSystemColor;
                    break;
                default:
                    rtbTerminal.SelectionFont = this.mStandardFont;
                    rtbTerminal.SelectionColor = this.mStandardColor;
                    break;
            }
        }
        /// <summary>
        /// Only a leading ANSI clear-screen sequence "\x1b[2J" (four characters) is acted on. It
        /// scrolls the old content out and recurses on the rest. For example, "\x1b[2J\x1b[2JOK"
        /// clears twice and then prints "OK".
        /// </summary>
        private void DisplayReturnedLine(String Line) {
            //Determine if line should do a full clear
            //If so, move lines to scroll through the history and move past the command prompt

            int Index = Line.IndexOf("\x1b[2J");
            if (Index == 0) {
                //Scroll out all content
                this.ScrollClearScreen();
                DisplayReturnedLine(Line.Substring(4));
                return;
            }

            //Printe returned line
            rtbTerminal.AppendText(Line + "\n");
        }
        /// <summary>
        /// Clears the view by adding blank lines, not by deleting text. The count is the box height
        /// divided by the line height, rounded: 341 / 19 = 17.9, and adding 0.5 gives 18.
        /// </summary>
        private void ScrollClearScreen() {

            //Get current height
            int Height = GetTerminalLineHeight();
            // A failed measurement keeps the previously stored line height.
            if (Height != -1) {
                mLineHeight = Height;
            }

            //How many new lines do we need to add to the current display?
            int NumLines = (int)(((double)rtbTerminal.Height / (double)mLineHeight) + 0.5f);

            if (NumLines > 0) {
                for (int i = 0; i < NumLines; i++) {
                    rtbTerminal.AppendText("\n");
                }
            }
        }
        /// <summary>
        /// Measures the vertical distance between the character just before the first newline and
        /// the character just after it. It returns -1 when the newline is at index 0, when nothing
        /// follows it, or when the distance is not positive.
        /// </summary>
        private int GetTerminalLineHeight() {
            int FirstLine = rtbTerminal.Text.IndexOf('\n');

            //Get size of first line after scrolling has started
            if ((FirstLine > 0) && (rtbTerminal.Text.Length > FirstLine + 1)) {
                //If found, find position on screen (lower left hand corner of that line)
                Point ScreenPointOfLastChar = rtbTerminal.GetPositionFromCharIndex(FirstLine - 1);
                int StartOfLine1 = ScreenPointOfLastChar.Y;

                ScreenPointOfLastChar = rtbTerminal.GetPositionFromCharIndex(FirstLine + 1);
                int StartOfLine2 = ScreenPointOfLastChar.Y;
                int LineHeight = StartOfLine2 - StartOfLine1;
                if (LineHeight > 0) {
                    return LineHeight;
                }
            }
            return -1;
        }
        /// <summary>
        /// Moves the caret to the end and scrolls there twice: once through ScrollToCaret and once
        /// with a WM_VSCROLL bottom message.
        /// </summary>
        private void CursorToEnd() {
            //Set cursor to end and cause a scroll down
            rtbTerminal.SelectionStart = rtbTerminal.Text.Length;
            rtbTerminal.SelectionLength = 0;
            rtbTerminal.ScrollToCaret();
            SendMessage(rtbTerminal.Handle, WM_VSCROLL, new IntPtr(SB_BOTTOM), new IntPtr(0));
        }
        /// <summary>
        /// While locked, the gray background shows the state, and mTerminalLocked blocks both
        /// KeyPress handlers.
        /// </summary>
        private void LockTerminal() {
            rtbTerminal.BackColor = Color.LightGray;
            mTerminalLocked = true;
        }
        private void UnlockTerminal() {
            rtbTerminal.BackColor = Color.White;
            mTerminalLocked = false;
        }
        /// <summary>
        /// Cuts from the last '&lt;' and trims the rest, so "READ? &lt;3&gt;" becomes "READ?". Text
        /// with no '&lt;' is returned unchanged.
        /// </summary>
        private String StripPortAddressFromCommand(String Command) {
            int CutIndex = Command.LastIndexOf('<');

            if (CutIndex > -1) {
                return Command.Substring(0, CutIndex).Trim();
            }
            else {
                return Command;
            }
        }
        #endregion

        #region Windows Form Designer generated code
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Created read-only in InitializeComponent; every character shown is appended by the key
        /// handlers or message methods, not by the control's own editing.
        /// </summary>
        private RichTextBox rtbTerminal;
        private MenuStrip menuStrip1;
        private ToolStripMenuItem fileToolStripMenuItem;
        private ToolStripMenuItem cmdDisconnect;
        private ToolStripSeparator toolStripMenuItem1;
        private ToolStripMenuItem cmdExitApp;
        private ToolStripMenuItem helpToolStripMenuItem;
        private ToolStripMenuItem cmdVersion;
        private ToolStripMenuItem toolsToolStripMenuItem;
        private ToolStripMenuItem cmdScriptRun;
        private ToolStripMenuItem fileToolStripMenuItem1;
        private ToolStripMenuItem tsmiExit;
        private ToolStripMenuItem helpToolStripMenuItem1;
        private ToolStripMenuItem tsmiVersion;
        private ToolStripMenuItem tsmiChangeDevice;
        private ToolStripSeparator toolStripSeparator1;
        
        
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TerminalMainScreen));
            this.rtbTerminal = new System.Windows.Forms.RichTextBox();
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.fileToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiChangeDevice = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.tsmiExit = new System.Windows.Forms.ToolStripMenuItem();
            this.helpToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiVersion = new System.Windows.Forms.ToolStripMenuItem();
            this.fileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.cmdDisconnect = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripSeparator();
            this.cmdExitApp = new System.Windows.Forms.ToolStripMenuItem();
            this.helpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.cmdVersion = new System.Windows.Forms.ToolStripMenuItem();
            this.toolsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.cmdScriptRun = new System.Windows.Forms.ToolStripMenuItem();
            this.menuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // rtbTerminal
            // 
            this.rtbTerminal.AcceptsTab = true;
            this.rtbTerminal.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.rtbTerminal.Dock = System.Windows.Forms.DockStyle.Fill;
            this.rtbTerminal.Font = new System.Drawing.Font("Consolas", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.rtbTerminal.Location = new System.Drawing.Point(0, 24);
            this.rtbTerminal.Name = "rtbTerminal";
            this.rtbTerminal.ReadOnly = true;
            this.rtbTerminal.Size = new System.Drawing.Size(594, 341);
            this.rtbTerminal.TabIndex = 1;
            this.rtbTerminal.Text = "";
            this.rtbTerminal.KeyDown += new System.Windows.Forms.KeyEventHandler(this.rtbTerminal_KeyDown);
            this.rtbTerminal.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.rtbTerminal_KeyPress);
            // 
            // menuStrip1
            // 
            this.menuStrip1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(47)))), ((int)(((byte)(91)))), ((int)(((byte)(130)))));
            this.menuStrip1.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fileToolStripMenuItem1,
            this.toolsToolStripMenuItem,
            this.helpToolStripMenuItem1});
            this.menuStrip1.Location = new System.Drawing.Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new System.Drawing.Size(594, 24);
            this.menuStrip1.TabIndex = 2;
            this.menuStrip1.Text = "menuStrip1";
            // 
            // fileToolStripMenuItem1
            // 
            this.fileToolStripMenuItem1.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsmiChangeDevice,
            this.toolStripSeparator1,
            this.tsmiExit});
            this.fileToolStripMenuItem1.ForeColor = System.Drawing.Color.White;
            this.fileToolStripMenuItem1.Name = "fileToolStripMenuItem1";
            this.fileToolStripMenuItem1.Size = new System.Drawing.Size(38, 20);
            this.fileToolStripMenuItem1.Text = "File";
            // 
            // tsmiChangeDevice
            // 
            this.tsmiChangeDevice.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.tsmiChangeDevice.Name = "tsmiChangeDevice";
            this.tsmiChangeDevice.Size = new System.Drawing.Size(158, 22);
            this.tsmiChangeDevice.Text = "Change Device";
            this.tsmiChangeDevice.Click += new System.EventHandler(this.tsmiChangeDevice_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(155, 6);
            // 
            // tsmiExit
            // 
            this.tsmiExit.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.tsmiExit.Name = "tsmiExit";
            this.tsmiExit.Size = new System.Drawing.Size(158, 22);
            this.tsmiExit.Text = "&Exit";
            this.tsmiExit.Click += new System.EventHandler(this.tsmiExit_Click);
            // 
            // helpToolStripMenuItem1
            // 
            this.helpToolStripMenuItem1.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsmiVersion});
            this.helpToolStripMenuItem1.ForeColor = System.Drawing.Color.White;
            this.helpToolStripMenuItem1.Name = "helpToolStripMenuItem1";
            this.helpToolStripMenuItem1.Size = new System.Drawing.Size(44, 20);
            this.helpToolStripMenuItem1.Text = "Help";
            // 
            // tsmiVersion
            // 
            this.tsmiVersion.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.tsmiVersion.Name = "tsmiVersion";
            this.tsmiVersion.Size = new System.Drawing.Size(115, 22);
            this.tsmiVersion.Text = "&Version";
            this.tsmiVersion.Click += new System.EventHandler(this.tsmiVersion_Click);
            // 
            // fileToolStripMenuItem
            // 
            this.fileToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.cmdDisconnect,
            this.toolStripMenuItem1,
            this.cmdExitApp});
            this.fileToolStripMenuItem.ForeColor = System.Drawing.Color.WhiteSmoke;
            this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
            this.fileToolStripMenuItem.Size = new System.Drawing.Size(38, 20);
            this.fileToolStripMenuItem.Text = "&File";
            // 
            // cmdDisconnect
            // 
            this.cmdDisconnect.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cmdDisconnect.Name = "cmdDisconnect";
            this.cmdDisconnect.Size = new System.Drawing.Size(136, 22);
            this.cmdDisconnect.Text = "&Disconnect";
            this.cmdDisconnect.Click += new System.EventHandler(this.cmdDisconnect_Click);
            // 
            // toolStripMenuItem1
            // 
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            this.toolStripMenuItem1.Size = new System.Drawing.Size(133, 6);
            // 
            // cmdExitApp
            // 
            this.cmdExitApp.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cmdExitApp.Name = "cmdExitApp";
            this.cmdExitApp.Size = new System.Drawing.Size(136, 22);
            this.cmdExitApp.Text = "E&xit";
            this.cmdExitApp.Click += new System.EventHandler(this.cmdExitApp_Click);
            // 
            // helpToolStripMenuItem
            // 
            this.helpToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.cmdVersion});
            this.helpToolStripMenuItem.ForeColor = System.Drawing.Color.WhiteSmoke;
            this.helpToolStripMenuItem.Name = "helpToolStripMenuItem";
            this.helpToolStripMenuItem.Size = new System.Drawing.Size(44, 20);
            this.helpToolStripMenuItem.Text = "&Help";
            // 
            // cmdVersion
            // 
            this.cmdVersion.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cmdVersion.Name = "cmdVersion";
            this.cmdVersion.Size = new System.Drawing.Size(115, 22);
            this.cmdVersion.Text = "&Version";
            this.cmdVersion.Click += new System.EventHandler(this.cmdVersion_Click);
            // 
            // toolsToolStripMenuItem
            // 
            this.toolsToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.cmdScriptRun});
            this.toolsToolStripMenuItem.ForeColor = System.Drawing.Color.WhiteSmoke;
            this.toolsToolStripMenuItem.Name = "toolsToolStripMenuItem";
            this.toolsToolStripMenuItem.Size = new System.Drawing.Size(49, 20);
            this.toolsToolStripMenuItem.Text = "&Tools";
            // 
            // cmdScriptRun
            // 
            this.cmdScriptRun.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cmdScriptRun.Name = "cmdScriptRun";
            this.cmdScriptRun.Size = new System.Drawing.Size(145, 22);
            this.cmdScriptRun.Text = "Script Viewer";
            this.cmdScriptRun.Click += new System.EventHandler(this.cmdScriptRun_Click);
            // 
            // TerminalMainScreen
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(594, 365);
            this.Controls.Add(this.rtbTerminal);
            this.Controls.Add(this.menuStrip1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.MainMenuStrip = this.menuStrip1;
            this.Name = "TerminalMainScreen";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Torridon Terminal";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.OnClosing);
            this.Load += new System.EventHandler(this.OnLoad);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.TerminalMainScreen_KeyDown);
            this.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.TerminalMainScreen_KeyPress);
            this.Resize += new System.EventHandler(this.MainForm_Resize);
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
