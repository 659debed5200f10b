/*
 * Shows an editable script of device terminal commands beside an execution log, and runs those
 * commands one line at a time against the attached device. A zero-based execute line, -1 when
 * unset, marks the next command to run. Step and Repeat run it on the UI thread, while Run hands a
 * line range to a background thread that calls ExecuteStep and MoveExecuteLineTo, which move
 * themselves onto the UI thread with BeginInvoke or Invoke. After commands run, SyncRequiredParent
 * or EndRunMode raise events so the parent form can resync its view of the device. A two-second
 * timer recolours the script after edits, and skips this while mScriptAutoEdit is set.
 */
using Renmeza.Torridon.Devices;
using Renmeza.Torridon.Helpers;
using Renmeza.Torridon.LookAndFeel;
using Renmeza.Torridon.Terminal;
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Renmeza.Torridon.StandardModules;

namespace TestMonkey
{
    public partial class ScriptExecuter : Form
    {
        #region Win32/External features
        /// <summary>
        /// GetScrollPos and SetScrollPos read and write the script box's vertical scrollbar
        /// position; VScriptScrollPos wraps them so the formatting code can restore the view it
        /// disturbs.
        /// </summary>
        [DllImport("USER32.DLL")]
        static extern int GetScrollPos(int hWnd, int nBar);
        [DllImport("user32.dll")]
        static extern int SetScrollPos(IntPtr hWnd, int nBar, int nPos, bool bRedraw);
        /// <summary>
        /// PostMessageA queues the WM_VSCROLL message that scrolls the box's content to match the
        /// bar position that SetScrollPos set.
        /// </summary>
        [DllImport("user32.dll")]
        static extern bool PostMessageA(IntPtr hWnd, int nBar, int wParam, int lParam);
        [DllImport("USER32.DLL", CharSet = CharSet.Auto)]
        public static extern IntPtr SendMessage(HandleRef hWnd, int msg, IntPtr wParam, IntPtr lParam);
        const int SB_HORZ = 0x0;
        const int SB_VERT = 0x1;
        const int WM_HSCROLL = 276; // Horizontal scroll
        const int WM_VSCROLL = 277; // Vertical scroll
        /// <summary>
        /// Scroll code that tells WM_VSCROLL to jump to the position carried in the high word of
        /// wParam; the VScriptScrollPos setter passes the same value as a literal 4.
        /// </summary>
        const int SB_THUMBPOSITION = 4;
        /// <summary>
        /// LockWindowUpdate with a window handle freezes painting of that window, and with
        /// IntPtr.Zero releases it; each formatting method brackets its selection changes with this
        /// pair so the selection is not seen jumping from line to line.
        /// </summary>
        [DllImport("user32.dll")]
        static extern bool LockWindowUpdate(IntPtr hWnd);
        #endregion

        #region Delegate functions to provide thread-safety
        /// <summary>
        /// Delegate types used to re-enter a method through Invoke or BeginInvoke when it is called
        /// from the run thread.
        /// </summary>
        private delegate bool Bool_FuncInvoker_Void();
        private delegate void Void_FuncInvoker_Void();
        private delegate void Void_FuncInvoker_Int(int Value);
        #endregion

        /// <summary>
        /// Raised by SyncAllParent when a command, or the end of a run, may have changed device
        /// state in ways that cannot be pinned down.
        /// </summary>
        public delegate void FullSync_Handler();
        public event FullSync_Handler FullSync_Required;

        /// <summary>
        /// Raised with the parsed source number, or with -1 when a source command carried no
        /// number.
        /// </summary>
        public delegate void SourceSync_Handler(int Source);
        public event SourceSync_Handler SourceSync_Required;

        /// <summary>
        /// Raised with the lower-cased word that followed a signal command.
        /// </summary>
        public delegate void SignalSync_Handler(string Signal);
        public event SignalSync_Handler SignalSync_Required;

        /// <summary>
        /// Raised after power or run commands.
        /// </summary>
        public delegate void RunStateSync_Handler();
        public event RunStateSync_Handler RunStateSync_Required;

        #region Private members
        /// <summary>
        /// Fonts derived in the constructor from the script box's initial selection font.
        /// </summary>
        private Font mStandardFont;
        private Font mBoldFont;
        private Font mItalicFont;
        private Color mCommentColor;
        private Color mStandardColor;
        private Color mErrorColor;
        private Color mOkColor;
        private Color mWarningColor;
        private Color mCursorColor;

        /// <summary>
        /// Set by every TextChanged event and cleared by FormatAllScript; the timer only recolours
        /// while it is set.
        /// </summary>
        private bool mScriptTextChanged;
        /// <summary>
        /// Zero-based index of the next script line to execute, or -1 before one has been chosen.
        /// </summary>
        private int mScriptExecuteLine;
        /// <summary>
        /// True while code rather than the user is changing the script; the timer tick skips
        /// formatting while it is set.
        /// </summary>
        private bool mScriptAutoEdit;
        private AttachedDevice mDevice;
        /// <summary>
        /// Disabled during a run and re-enabled by EndRunMode, so the parent form cannot be used
        /// while the script drives the device.
        /// </summary>
        private Form mParentForm;
        /// <summary>
        /// Background thread created by RunScript; Load and Clear Script do nothing while it is
        /// alive.
        /// </summary>
        private Thread mRunThread;
        private bool mIsEthernetConnection = false;
        private uint mTimeout = 500;//500ms is about the fastest we could possibly allow
        #endregion

        #region Public Interfaces
        /// <summary>
        /// Reads mStandardFont from rtbScript only after InitializeComponent has created the
        /// control, then starts with no execute line and with only Run and Step enabled.
        /// </summary>
        public ScriptExecuter(AttachedDevice Device, Form ParentForm)
        {
            InitializeComponent();

            mParentForm = ParentForm;
            mStandardFont = rtbScript.SelectionFont;

            mBoldFont = new Font(mStandardFont, FontStyle.Bold);

            mItalicFont = new Font(mStandardFont, FontStyle.Italic);

            mCommentColor = Color.DarkGreen;
            mStandardColor = Color.Black;
            mErrorColor = Color.Red;
            mCursorColor = Color.Orange;
            mWarningColor = Color.Orange;
            mOkColor = Color.Green;

            mScriptTextChanged = false;
            mScriptExecuteLine = -1;
            mScriptAutoEdit = false;
            mDevice = Device;

            bRun.Enabled = true;
            bStep.Enabled = true;
            bStop.Enabled = false;
        }

        public uint Timeout { 
            get => mTimeout;
            set => mTimeout = value;
        }
        public bool IsEthernetConnection {
            get => mIsEthernetConnection;
            set => mIsEthernetConnection = value;
        }

        #endregion

        #region Script Formatting / Highlighting
        /// <summary>
        /// A full recolour comes first and the cursor highlight second, because FormatAllScript
        /// paints every line, the execute line included, back to its plain colour.
        /// </summary>
        private bool FormatScript()
        {
            FormatAllScript();
            FormatScriptCursorLine(mScriptExecuteLine);
            rtbScript.Refresh();

            return (true);
        }

        /// <summary>
        /// Recolours every line while painting is frozen, then restores the user's selection and
        /// vertical scroll position so only the colours change on screen. It then clears the undo
        /// history and mScriptTextChanged.
        /// </summary>
        private bool FormatAllScript()
        {
            //Stop the window updating while we carry out our work
            LockWindowUpdate(this.Handle);

            //Preserve the text cursor position
            int sStart = rtbScript.SelectionStart;
            int sLength = rtbScript.SelectionLength;
            // Read before the loop because moving the selection onto each line scrolls the box.
            int ExecutePos = VScriptScrollPos;

            //Look at the lines within the text cursor start
            for(int Line = 0; Line <= (rtbScript.Lines.Length - 1); Line++)
            {
                FormatScriptLine(Line);
            }

            //Restore the text cursor position, but null the selection away
            rtbScript.SelectionStart = sStart;
            rtbScript.SelectionLength = 0;
            rtbScript.SelectionLength = sLength;

            //Go back to the last location
            rtbScript.ScrollToCaret();
            VScriptScrollPos = ExecutePos;
            rtbScript.ClearUndo();

            //Let the window start updating again
            LockWindowUpdate(IntPtr.Zero);

            mScriptTextChanged = false;

            return (true);
        }

        private bool FormatScriptCursorLine(int Line)
        {
            int LineStart;

            //Stop the window updating while we carry out our work
            LockWindowUpdate(this.Handle);

            //Preserve the text cursor position
            int sStart = rtbScript.SelectionStart;
            int sLength = rtbScript.SelectionLength;
            int ExecutePos = VScriptScrollPos;

            //Get the start of the cursor line
            LineStart = GetLineStartPos(rtbScript, Line);
            if (LineStart == -1)
            {
                LockWindowUpdate(IntPtr.Zero);
                return false;
            }

            rtbScript.Lines[Line] = rtbScript.Lines[Line].Trim(new char[] {' ','\t'});

            //Format the original
            rtbScript.SelectionStart = LineStart;
            rtbScript.SelectionLength = rtbScript.Lines[Line].Length;
            rtbScript.SelectionColor = Color.Black;
            rtbScript.SelectionFont = mStandardFont;

            //Now add the new line with the cursor
            rtbScript.SelectionStart = LineStart;
            rtbScript.SelectionLength = rtbScript.Lines[Line].Length;
            rtbScript.SelectionColor = mCursorColor;
            rtbScript.SelectionFont = mBoldFont;
            
            //Restore the text cursor position, but null the selection away
            rtbScript.SelectionStart = sStart;
            rtbScript.SelectionLength = 0;
            rtbScript.SelectionLength = sLength;

            //Go back to the last location
            rtbScript.ScrollToCaret();
            VScriptScrollPos = ExecutePos;
            rtbScript.ClearUndo();

            LockWindowUpdate(IntPtr.Zero); //Let the window start updating again

            labLine.Text = "Script Line: " + (mScriptExecuteLine + 1).ToString();

            return (true);
        }

        /// <summary>
        /// Applies the same selection and scroll preservation as FormatAllScript to a single line;
        /// MoveExecuteLineTo uses it to remove the highlight from the old execute line.
        /// </summary>
        private bool FormatOneScriptLine(int Line)
        {
            //Stop the window updating while we carry out our work
            LockWindowUpdate(this.Handle);

            //Preserve the text cursor position
            int sStart = rtbScript.SelectionStart;
            int sLength = rtbScript.SelectionLength;
            int ExecutePos = VScriptScrollPos;

            //Look at the lines within the text cursor start
            FormatScriptLine(Line);

            //Restore the text cursor position, but null the selection away
            rtbScript.SelectionStart = sStart;
            rtbScript.SelectionLength = 0;
            rtbScript.SelectionLength = sLength;

            //Go back to the last location
            rtbScript.ScrollToCaret();
            VScriptScrollPos = ExecutePos;
            rtbScript.ClearUndo();

            LockWindowUpdate(IntPtr.Zero); //Let the window start updating again

            return (true);
        }

        /// <summary>
        /// Colours one line from its text with surrounding spaces and tabs ignored: a leading #
        /// gives the comment colour, a leading Invalid or FAIL gives the error colour, and anything
        /// else is black. It leaves the selection on that line, so callers restore the user's
        /// selection afterwards. For example, "  # setup" is coloured as a comment.
        /// </summary>
        private bool FormatScriptLine(int Line)
        {
            int LineStart;
            string trimmedLine;

            LineStart = GetLineStartPos(rtbScript, Line);

            //Strip any leading whitespace
            trimmedLine = rtbScript.Lines[Line].Trim(new char[] { ' ', '\t' });

            //Reset the colors to default black
            rtbScript.SelectionStart = LineStart;
            rtbScript.SelectionLength = rtbScript.Lines[Line].Length;
            rtbScript.SelectionColor = mStandardColor;
            rtbScript.SelectionFont = mStandardFont;

            // IndexOf == 0 is a prefix test: -1 means the text is absent, and any later position
            // means it is not at the start.
            if (trimmedLine.IndexOf((char)'#') == 0)
            {
                rtbScript.SelectionStart = LineStart;
                rtbScript.SelectionLength = rtbScript.Lines[Line].Length;
                rtbScript.SelectionColor = mCommentColor;
            }
            else if (trimmedLine.IndexOf("Invalid") == 0)
            {
                rtbScript.SelectionStart = LineStart;
                rtbScript.SelectionLength = rtbScript.Lines[Line].Length;
                rtbScript.SelectionColor = mErrorColor;
            }
            else if (trimmedLine.IndexOf("FAIL") == 0)
            {
                rtbScript.SelectionStart = LineStart;
                rtbScript.SelectionLength = rtbScript.Lines[Line].Length;
                rtbScript.SelectionColor = mErrorColor;
            }
            else
            {
                rtbScript.SelectionStart = LineStart;
                rtbScript.SelectionLength = rtbScript.Lines[Line].Length;
                rtbScript.SelectionColor = Color.Black;
                rtbScript.SelectionFont = mStandardFont;
            }


            return (true);
        }
        #endregion

        #region Script execution
        /// <summary>
        /// Runs the command on the execute line and writes it and its reply to the log without
        /// moving the execute line; callers advance it. Off the UI thread it queues itself with
        /// BeginInvoke and returns true at once, so the run thread does not wait for the command
        /// here. Blank lines log nothing, comment lines are logged in the comment colour, and any
        /// other line is sent to the device.
        /// </summary>
        private bool ExecuteStep()
        {
            SynchronousResponseReader TermReply;
            string TXLine;
            int MinExecutionDist;
            int ScriptScrollPos;

            //Don't clear the selection - this is used to highlight the execute line!
            if (InvokeRequired)
            {
                Bool_FuncInvoker_Void d = new Bool_FuncInvoker_Void(ExecuteStep);
                BeginInvoke(d);
                return (true);
            }


            // Trim removes all surrounding whitespace; the index must lie within Lines, which the
            // Step and Repeat handlers check.
            TXLine = rtbScript.Lines[mScriptExecuteLine].Trim();

            if (TXLine.Length > 0)
            {
                if (TXLine[0] == '#') //Comment lines in the script are just printed
                {
                    rtbLog.SelectionColor = mCommentColor;
                    rtbLog.AppendText(TXLine + "\r\n");
                }
                else
                {
                    // The reply reports whether the device answered and, on success, holds its
                    // response lines.
                    TermReply = mDevice.ExecuteTerminalCommand(TXLine);

                    //Successful response
                    if(TermReply.Success)
                    {
                        rtbLog.SelectionColor = mStandardColor;
                        rtbLog.AppendText(TXLine + "\r\n");
                        // Each reply line is logged in italics and coloured by its prefix: FAIL in
                        // the error colour, WARNING in the warning colour, and anything else in
                        // the ok colour.
                        foreach (string RXLine in TermReply.TerminalResponse)
                        {
                            if (RXLine.IndexOf("FAIL") == 0)
                            {
                                rtbLog.SelectionColor = mErrorColor;
                            }
                            else if (RXLine.IndexOf("WARNING") == 0)
                            {
                                rtbLog.SelectionColor = mWarningColor;
                            }
                            else
                            {
                                rtbLog.SelectionColor = mOkColor;
                            }
                            rtbLog.SelectionFont = mItalicFont;
                            rtbLog.AppendText(RXLine + "\r\n");
                        }
                        rtbLog.Refresh();
                        rtbLog.ScrollToCaret();
                    }
                    //No response / command rejected
                    else
                    {
                        rtbLog.AppendText("Fail: No response from module\r\n");
                    }
                }
            }

            //Check to see if the script needs to be scrolled up
            if (GetScriptLineHeight() > 0)
            {
                //How far can we get from the caret to the end?
                MinExecutionDist = rtbScript.Height / GetScriptLineHeight();

                //Is the caret too close to the bottom?
                if (mScriptExecuteLine >= MinExecutionDist)
                {
                    ScriptScrollPos = rtbScript.GetFirstCharIndexFromLine(mScriptExecuteLine - MinExecutionDist + 2);

                    rtbScript.SelectionStart = ScriptScrollPos;
                    rtbScript.ScrollToCaret();

                    // Lets the window repaint the scrolled view before the next step.
                    Application.DoEvents();
                }
            }


            return (true);
        }

        /// <summary>
        /// Measures line height as the vertical distance between the character before the first
        /// newline and the character after it. Returns -1 when the text has no newline, when the
        /// first line is empty so the newline is at index 0, when nothing follows the newline, or
        /// when the distance is not positive.
        /// </summary>
        private int GetScriptLineHeight()
        {
            int X1Y, X2Y;
            int X1;

            X1 = rtbScript.Text.IndexOf('\n');

            if ((X1 > 0) && ((rtbScript.Text.Length > X1 + 1)))
            {
                X1Y = rtbScript.GetPositionFromCharIndex(X1 - 1).Y;
                X2Y = rtbScript.GetPositionFromCharIndex(X1 + 1).Y;

                if (X2Y - X1Y > 0)
                {
                    return (X2Y - X1Y);
                }
            }

            return (-1);//Default case
        }
        #endregion

        #region Script flow
        /// <summary>
        /// Repaints the old execute line plainly if it is in range, stores NewLine and highlights
        /// it. From the run thread it uses Invoke, which waits, so mScriptExecuteLine is updated
        /// before the caller reads it again. NewLine may be one past the last line: the field still
        /// takes it, but FormatScriptCursorLine finds no such line and highlights nothing.
        /// </summary>
        private void MoveExecuteLineTo(int NewLine)
        {
            try
            {
                if (InvokeRequired)
                {
                    Void_FuncInvoker_Int d = new Void_FuncInvoker_Int(MoveExecuteLineTo);
                    Invoke(d, new object[] { NewLine });
                    return;
                }

                //Prevents the onchange event triggering
                mScriptAutoEdit = true;

                if ((mScriptExecuteLine >= 0) && (mScriptExecuteLine < rtbScript.Lines.Length))
                {
                    FormatOneScriptLine(mScriptExecuteLine);
                }

                mScriptExecuteLine = NewLine;
                FormatScriptCursorLine(mScriptExecuteLine);
                rtbScript.Refresh();

                mScriptAutoEdit = false;
            }
            catch (Exception E)
            {
                //do nothing
                string DoNothing = E.Message;
            }
        }

        private int GetLineStartPos(RichTextBox TextBox, int Line)
        {
            int RTBLine = 0;
            int Char = 0;

            try
            {
                //Search for the line start
                foreach (string TCLine in TextBox.Lines)
                {
                    if (RTBLine < Line)
                    {
                        // The second plus is a unary plus, so this adds the line length and one.
                        Char += TCLine.Length + + 1;
                    }
                    else
                    {
                        return (Char);
                    }
                    RTBLine += 1;
                }
            }
            catch (Exception E)
            {
                string DoNothing = E.Message;
            }

            return (-1);
        }

        /// <summary>
        /// Records Send and Response traffic by appending it as new lines of the script box, not of
        /// the log; other line types are ignored. Beyond 1000 lines the first line is deleted, so
        /// the box keeps only the most recent traffic.
        /// </summary>
        public void AppendLogLine(CommsLogLine NewLine)
        {
            try
            {
                switch (NewLine.Type)
                {
                    case (CommsLogLine_Type.Send):
                    case (CommsLogLine_Type.Response):
                        {
                            // Lines end in a bare \n: GetLineStartPos counts one separator
                            // character per line (Mono's RichTextBox keeps both of \r\n).
                            if (rtbScript.Text.EndsWith("\n") == false)
                            {
                                rtbScript.AppendText("\n");
                            }
                            rtbScript.AppendText(NewLine.Text + "\n");
                            if (rtbScript.Lines.Length > 1000)
                            {
                                rtbScript.Select(0, rtbScript.GetFirstCharIndexFromLine(1));
                                rtbScript.SelectedText = "";
                            }
                            break;
                        }
                }
            }
            catch
            {
                //do nothing
            }
        }
        #endregion

        #region Cross-thread functions
        /// <summary>
        /// Returns the controls to the idle state: Run and Step on, Stop off, the script editable
        /// and the parent enabled, followed by a full parent resync, since a run does not sync
        /// after each command. It uses Invoke, which waits, because it is reached from the run
        /// thread's finally block.
        /// </summary>
        private void EndRunMode()
        {
            if (InvokeRequired)
            {
                Void_FuncInvoker_Void d = new Void_FuncInvoker_Void(EndRunMode);
                Invoke(d);
                return;
            }

            try
            {
                bRun.Enabled = true;
                bStep.Enabled = true;
                bStop.Enabled = false;

                rtbScript.ReadOnly = false;

                mParentForm.Enabled = true;
                SyncAllParent();
                this.Refresh();
                Application.DoEvents();
            }
            catch (Exception E)
            {
                string DoNothing = E.Message;
            }
        }
        #endregion

        #region Parental Event Calls
        /// <summary>
        /// Each Sync method checks for subscribers first, so raising an event with none attached
        /// does nothing.
        /// </summary>
        private void SyncAllParent()
        {
            if (FullSync_Required != null)
            {
                FullSync_Required();
            }
        }

        private void SyncParentSource(int Source)
        {
            if (SourceSync_Required != null)
            {
                SourceSync_Required(Source);
            }
        }

        /// <summary>
        /// Lower-cases the signal before raising SignalSync_Required.
        /// </summary>
        private void SyncParentSignal(string Signal)
        {
            if (SignalSync_Required != null)
            {
                SignalSync_Required(Signal.ToLower());
            }
        }

        private void SyncParentRunState()
        {
            if (RunStateSync_Required != null)
            {
                RunStateSync_Required();
            }
        }

        /// <summary>
        /// Decides which parent event a command needs after Step or Repeat. Comments, read commands
        /// and queries ending in ? need none, and write commands force a full sync. Otherwise the
        /// first word before a colon or space decides: "SOUR:3" raises SourceSync_Required with 3,
        /// "source x" raises it with -1, power and run raise RunStateSync_Required, and sig or
        /// signal pass on the next word. Anything else, and any exception, falls back to a full
        /// sync.
        /// </summary>
        private void SyncRequiredParent(string Command)
        {
            int Source;
            string[] Split;

            char[] SplitChar = new char[] { ':', ' ' };

            try
            {
                Command = Command.ToLower();
                // After trimming, an empty command returns at the query check, because
                // LastIndexOf('?') and Length - 1 are both -1.
                Command = Command.Trim();

                //Exit if a comment
                if (Command.IndexOf((char)'#') == 0) return;

                //Exit for a Read command 
                if (Command.IndexOf("read") == 0) return;

                //Write code causes un-anticipable changes
                if (Command.IndexOf("write") == 0)
                {
                    SyncAllParent();
                    return;
                }

                //Exit for a query
                if (Command.LastIndexOf('?') == (Command.Length - 1)) return;

                //OK, desynchronisation is possible

                //Split at : or space, to get the leading word
                Split = Command.Split(SplitChar);

                if ((Split != null) && (Split.Length > 0))
                {
                    if ((Split[0] == "sour") || ((Split[0] == "source")))
                    {
                        // "sour 3" parses like "sour:3", but "sour: 3" splits into "sour", "" and
                        // "3", so Split[1] is empty, the parse fails and -1 is sent.
                        if ((Split.Length > 1) && (int.TryParse(Split[1], out Source)))
                        {
                            //A specific source has been set
                            SyncParentSource(Source);
                        }
                        else
                        {
                            //No valid source has been specified - must be a channel command
                            SyncParentSource(-1);
                        }
                    }
                    else if ((Split[0] == "power") || (Split[0] == "run"))
                    {
                        SyncParentRunState();
                    }
                    else if ((Split[0]=="sig") || (Split[0]=="signal"))
                    {
                        //Whatever the case send the signals update event which the parent uses to sync it's readings
                        if (Split.Length > 1)
                        {
                            // A bare sig with no following word raises nothing.
                            SyncParentSignal(Split[1]);
                        }
                    }
                    else //cannot tell what changed but it was probably no source, so resync
                    {
                        SyncAllParent();
                    }
                }
            }
            catch
            {
                //Something unexpected occured - don't know what so recover this event as a full parent refresh to be safe
                SyncAllParent();
            }
        }

        /// <summary>
        /// Puts the form into run state before RunScript starts the thread: Run and Step off, Stop
        /// on, the script read-only and the parent form disabled; EndRunMode reverses each of these
        /// settings.
        /// </summary>
        private void StartRunMode()
        {
            bRun.Enabled = false;
            bStep.Enabled = false;
            bStop.Enabled = true;

            rtbScript.ReadOnly = true;

            mParentForm.Enabled = false;
            this.Refresh();
            Application.DoEvents();
        }

        /// <summary>
        /// Moves the highlight to FirstLine if it is elsewhere, then starts the
        /// below-normal-priority run thread with LastLine as its inclusive limit.
        /// </summary>
        private void RunScript(int FirstLine, int LastLine)
        {
            try
            {
                if (mScriptExecuteLine != FirstLine)
                {
                    MoveExecuteLineTo(FirstLine);
                }

                mRunThread = new Thread(new ParameterizedThreadStart(ScriptExecuteTask));
                mRunThread.Priority = ThreadPriority.BelowNormal;
                mRunThread.Name = "ScriptExecuteLine";
                mRunThread.Start(LastLine);
            }
            catch (Exception E)
            {
                string DoNothing = E.Message;
            }
        }

        /// <summary>
        /// Executes lines from the current execute line up to the inclusive limit, advancing one
        /// line per step and pausing 500 ms between steps. mScriptExecuteLine is read here on the
        /// worker thread but written only on the UI thread, through MoveExecuteLineTo's Invoke.
        /// However the loop ends, whether normally, by the abort from Stop or by an exception, the
        /// finally block restores the idle state.
        /// </summary>
        private void ScriptExecuteTask(object Line)
        {
            int ExecuteLine = (int)Line;

            try
            {
                while (mScriptExecuteLine <= ExecuteLine)
                {
                    ExecuteStep();
                    MoveExecuteLineTo(mScriptExecuteLine + 1);
                    Thread.Sleep(500);
                }
            }
            catch(ThreadAbortException E)
            {
                string DoNothing = E.Message;
            }
            catch
            {
                //do nothing
            }
            finally //Remember this always gets called no matter what the exit reason
            {
                EndRunMode();
            }
        }
        #endregion

        #region GUI Control
        /// <summary>
        /// Chooses the first non-blank line as the execute line and falls back to 0 when every line
        /// is blank; with lines "", "  ", "read x" it chooses 2. An empty box chooses nothing,
        /// which leaves the execute line at -1.
        /// </summary>
        private void ScriptExecuter_Load(object sender, EventArgs e)
        {
            int Line = 0;

            //Find the first non-whitespace command
            if (rtbScript.Lines.Length > 0)
            {
                while ((Line < rtbScript.Lines.Length) && (rtbScript.Lines[Line].Trim().Length == 0)) Line += 1;
                if (Line == rtbScript.Lines.Length) Line = 0;
                mScriptExecuteLine = Line;

                FormatAllScript();
                FormatScriptCursorLine(mScriptExecuteLine);
            }
        }

        /// <summary>
        /// Writes each script line followed by \r\n; a failure while opening or writing shows an
        /// error box.
        /// </summary>
        private void cmdSave_Click(object sender, EventArgs e)
        {
            SaveFileDialog Save = new SaveFileDialog();
            Save.AddExtension = true;
            Save.OverwritePrompt = true;
            Save.CheckFileExists = false;
            Save.CheckPathExists = true;
            Save.DefaultExt = ".txt";
            Save.DereferenceLinks = true;
            Save.Filter = "Text files (*.txt)|*.txt|All files (*.*)|*.*";
            Save.Title = "Select Save Location";

            if(Save.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    StreamWriter Out = new StreamWriter(Save.FileName);
                    foreach(string TCLine in rtbScript.Lines)
                    {
                        Out.Write(TCLine + "\r\n");
                    }
                    Out.Close();
                }
                catch
                {
                    MessageBox.Show("Failed to save the file, check file permissions", "Save Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        private void cmdExit_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Does nothing while a run is in progress. Otherwise it replaces the script with the
        /// file's lines, each ended with \n, with mScriptAutoEdit set so the timer does not
        /// reformat partway through. It then formats everything and makes the first line the
        /// execute line. The finally block clears mScriptAutoEdit and closes the reader whatever
        /// happens.
        /// </summary>
        private void cmdLoad_Click(object sender, EventArgs e)
        {
            OpenFileDialog Open;
            StreamReader In = null;

            if ((mRunThread != null) && mRunThread.IsAlive) return;

            Open = new OpenFileDialog();
            Open.AddExtension = true;
            Open.CheckFileExists = true;
            Open.CheckPathExists = true;
            Open.DefaultExt = ".txt";
            Open.DereferenceLinks = true;
            Open.Title = "Select Import File";
            Open.ValidateNames = true;
            Open.Filter = "Text Files (*.txt)|*.txt|All files (*.*)|*.*";

            if (Open.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    In = new StreamReader(Open.FileName);
                    mScriptAutoEdit = true;
                    rtbScript.Clear();
                    while(In.EndOfStream == false)
                    {
                        string NewLine = In.ReadLine();
                        rtbScript.AppendText(NewLine + "\n");
                    }
                    FormatAllScript();
                    rtbScript.SelectionStart = 0;
                    rtbScript.SelectionLength = 0;

                    mScriptExecuteLine = 0;
                    FormatScriptCursorLine(mScriptExecuteLine);
                    // Overwrites the label text that FormatScriptCursorLine has just set.
                    labLine.Text = "Line: " + (mScriptExecuteLine + 1).ToString();

                    rtbScript.Refresh();
                }
                catch
                {
                    MessageBox.Show("Failed to load the file, check file is not locked", "Load Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                finally
                {
                    mScriptAutoEdit = false;
                    if (In != null) In.Close();
                }
            }

        }

        private void rtbScript_TextChanged(object sender, EventArgs e)
        {
            mScriptTextChanged = true;
        }

        /// <summary>
        /// Reads and sets the script box's vertical scrollbar position. The setter moves the bar,
        /// then posts WM_VSCROLL with SB_THUMBPOSITION in the low word and the position in the high
        /// word; for position 12, wParam is 4 + 65536 * 12 = 786436. Because the message is posted,
        /// the scroll takes effect when the UI thread next processes its messages.
        /// </summary>
        internal int VScriptScrollPos
        {
            private get
            {
                return GetScrollPos((int)(rtbScript.Handle), SB_VERT);
            }

            set
            {
                SetScrollPos(rtbScript.Handle, SB_VERT, value, true);
                PostMessageA(rtbScript.Handle, WM_VSCROLL, 4 + 0x10000 * value, 0);
            }
        }

        /// <summary>
        /// Runs every 2000 ms and reformats only when the text has changed since the last full
        /// format and no programmatic edit is under way, holding mScriptAutoEdit for the duration.
        /// </summary>
        private void timerFormat_Tick(object sender, EventArgs e)
        {
            if (mScriptTextChanged && (mScriptAutoEdit == false))
            {
                mScriptAutoEdit = true;
                FormatAllScript();
                if (mScriptExecuteLine != -1)
                {
                    FormatScriptCursorLine(mScriptExecuteLine);
                }
                mScriptAutoEdit = false;
            }
        }

        private void rtbScript_SelectionChanged(object sender, EventArgs e)
        {
        }
        #endregion

        #region Button handling
        /// <summary>
        /// Runs the execute line, moves the highlight down one line and then lets the parent resync
        /// for that command. The command text is read before ExecuteStep, so the sync uses the line
        /// that ran even though the highlight has moved. Refused when the device's connection type
        /// is None or when no valid execute line is set.
        /// </summary>
        private void bStep_Click(object sender, EventArgs e)
        {
            string TCLine;

            if (mDevice.ConnectionType != Device_ConnectionType.None)
            {

                if ((mScriptExecuteLine >= 0) && (mScriptExecuteLine < rtbScript.Lines.Length) && (rtbScript.Lines.Length > 0))
                {
                    TCLine = rtbScript.Lines[mScriptExecuteLine].Trim();
                    ExecuteStep();
                    MoveExecuteLineTo(mScriptExecuteLine + 1);
                    SyncRequiredParent(TCLine);
                }
                else
                {
                    MessageBox.Show("Double click on a script line to select a line to run from", "End of Script!", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            else
            {
                MessageBox.Show("You cannot step/run a script in demo mode!", "Demo Device", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Repeat runs the execute line without advancing, so pressing it again sends the same
        /// command. A comment line shows a warning and then still goes through ExecuteStep, which
        /// only writes it to the log.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            string TCLine;

            if (mDevice.ConnectionType != Device_ConnectionType.None)
            {
                //Exit if there are no lines
                if ((mScriptExecuteLine >= 0) && (mScriptExecuteLine < rtbScript.Lines.Length) && (rtbScript.Lines.Length > 0))
                {
                    TCLine = rtbScript.Lines[mScriptExecuteLine].Trim();
                    if (TCLine.IndexOf((char)'#') == 0)
                    {
                        MessageBox.Show("Comment lines cannot be executed, select a valid command", "Comment line selected", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                    ExecuteStep();
                    SyncRequiredParent(TCLine);
                }
                else
                {
                    MessageBox.Show("Double click on a script line to select a line to run from", "End of Script!", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            else
            {
                MessageBox.Show("You cannot step/run a script in demo mode!", "Demo Device", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void bClearLog_Click(object sender, EventArgs e)
        {
            rtbLog.Clear();
        }

        /// <summary>
        /// Moves the execute point to the line holding the caret. When none was set, storing the
        /// clicked line first makes MoveExecuteLineTo treat it as the old line, so it is repainted
        /// plainly before being highlighted.
        /// </summary>
        private void rtbScript_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            //If we set the execute line to a line then select and cursor it we will hopefully guarentee the software
            //has processed the cursor change event already prior to setting the execute line and cursor
            //Otherwise we can find that an inconsistent start position errors in
            if (mScriptExecuteLine == -1)
            {
                mScriptExecuteLine = rtbScript.GetLineFromCharIndex(rtbScript.SelectionStart);
            }
            MoveExecuteLineTo(rtbScript.GetLineFromCharIndex(rtbScript.SelectionStart));
        }

        private void rtbScript_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == '\r')//ENTER
            {
                if ((mScriptExecuteLine == -1) && (rtbScript.Lines.Length > 0)) mScriptExecuteLine = 0;
                FormatScript();
            }
        }

        /// <summary>
        /// Does nothing during a run; otherwise clears the script and sets the execute line to 0,
        /// not -1.
        /// </summary>
        private void bClearScript_Click(object sender, EventArgs e)
        {
            if ((mRunThread != null) && mRunThread.IsAlive) return;
            rtbScript.Clear();
            mScriptExecuteLine = 0;
        }

        /// <summary>
        /// Checks that there is a script and a valid execute line, then locks the UI and runs from
        /// the execute line to the last line.
        /// </summary>
        private void bRun_Click(object sender, EventArgs e)
        {
            if (mDevice.ConnectionType != Device_ConnectionType.None)
            {
                if (rtbScript.Lines.Length == 0)
                {
                    MessageBox.Show("Enter/Load/Record a script first", "No Script to run", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

                if ((mScriptExecuteLine < 0) || (mScriptExecuteLine >= rtbScript.Lines.Length))
                {
                    MessageBox.Show("Move the execute point to a location within the script", "Invalid execute point", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

                StartRunMode();
                RunScript(mScriptExecuteLine, rtbScript.Lines.Length - 1);
                this.Refresh();
            }
            else
            {
                MessageBox.Show("You cannot step/run a script in demo mode!", "Demo Device", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Aborts the run thread, whose finally block also calls EndRunMode, and then restores the
        /// idle state directly, so EndRunMode can run twice and apply the same settings each time.
        /// </summary>
        private void bStop_Click(object sender, EventArgs e)
        {
            if (mRunThread != null)
            {
                mRunThread.Abort();
                mRunThread = null;
            }
            EndRunMode();
        }
        #endregion
    }
}
