/*
 * Edits a line-based script in rtbScript, colours it, and runs it line by line against an
 * AttachedDevice, echoing each command and its colour-coded device response into rtbLog.
 * mScriptExecuteLine holds the zero-based line that runs next, and FormatScriptCursorLine shows it
 * in bold orange. Step runs one line on the UI thread and then raises parent sync events picked
 * from the command text. Run starts a background thread that calls ExecuteStep and
 * MoveExecuteLineTo once per line; both marshal back to the UI thread, and EndRunMode restores the
 * controls at the end. A 2-second timer reformats the whole script after user edits, and
 * mScriptAutoEdit keeps it away while the code itself is rewriting the box.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Threading;
using System.IO;
using Renmeza.Torridon.Devices;
using Renmeza.Torridon.Terminal;

namespace TorridonTerminal
{
    public partial class ScriptExecuter : Form
    {
        /// <summary>
        /// Win32 imports used to save and restore the script box's vertical scroll position and to
        /// freeze redraw while text is being reformatted.
        /// </summary>
        [DllImport("User32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr SendMessage(HandleRef hWnd, int msg, IntPtr wParam,
           IntPtr lParam);

        [DllImport("User32.dll", EntryPoint = "GetScrollPos", CharSet = CharSet.Auto)]
        private static extern int GetScrollPos(int hWnd, int nBar);

        [DllImport("User32.dll", EntryPoint = "SetScrollPos")]
        extern static int SetScrollPos(IntPtr hWnd, int nBar, int nPos, bool bRedraw);

        [DllImport("User32.dll", EntryPoint = "PostMessageA")]
        extern static bool PostMessageA(IntPtr hWnd, int nBar, int wParam, int lParam);

        /// <summary>
        /// Only one window can be locked at a time; passing IntPtr.Zero unlocks it, so each lock in
        /// the formatting methods is paired with an unlock on every return path.
        /// </summary>
        [DllImport("User32.dll", EntryPoint = "LockWindowUpdate")]
        extern static bool LockWindowUpdate(IntPtr hWnd);

        private const int SB_HORZ = 0x0;
        /// <summary>
        /// Selects the vertical scroll bar for GetScrollPos and SetScrollPos.
        /// </summary>
        private const int SB_VERT = 0x1;
        private const int WM_HSCROLL = 276; // Horizontal scroll 
        private const int WM_VSCROLL = 277; // Vertical scroll
        /// <summary>
        /// Goes in the low word of the WM_VSCROLL wParam; the target position goes in the high word
        /// (see VScriptScrollPos).
        /// </summary>
        private const int SB_THUMBPOSITION = 4;

        #region Variable Declarations

        private Font mStandardFont;
        private Font mBoldFont;
        private Font mItalicFont;
        private Color mCommentColor;
        private Color mStandardColor;
        private Color mErrorColor;
        private Color mOkColor;
        private Color mWarningColor;
        /// <summary>
        /// Both the cursor colour and the warning colour are orange, so the execute line and log
        /// warnings look alike.
        /// </summary>
        private Color mCursorColor;
        /// <summary>
        /// Set by every TextChanged and cleared by FormatAllScript; the timer reformats only while
        /// it is true.
        /// </summary>
        private bool mScriptTextChanged;
        /// <summary>
        /// Zero-based index of the next line to run; -1 means no execute point has been chosen yet.
        /// </summary>
        private int mScriptExecuteLine;
        /// <summary>
        /// True while code rewrites the script box (load, moving the execute point, timed
        /// reformat), so timerFormat_Tick skips its own full reformat.
        /// </summary>
        private bool mScriptAutoEdit;
        private AttachedDevice mDevice;
        /// <summary>
        /// Disabled during a run so the user cannot use it until EndRunMode enables it again.
        /// </summary>
        private Form mParentForm;
        /// <summary>
        /// Null or the thread from the last Run; Load and Clear refuse to act while it is alive.
        /// </summary>
        private Thread mRunThread;

        #endregion

        #region Public Events

        /// <summary>
        /// In the code shown, each sync event is raised only from bStep or from EndRunMode after it
        /// has moved to the UI thread, so handlers run on the UI thread.
        /// </summary>
        public delegate void SourceSync_Handler(int Source);
        public delegate void SignalSync_Handler(string Signal);
        public delegate void RunStateSync_Handler();
        public delegate void FullSync_Handler();
        public event FullSync_Handler FullSync_Required;
        public event SourceSync_Handler SourceSync_Required;
        public event SignalSync_Handler SignalSync_Required;
        public event RunStateSync_Handler RunStateSync_Required;

        #endregion

        #region Constructor

        public ScriptExecuter(AttachedDevice Device, Form ParentForm)
        {
            InitializeComponent();
            mParentForm = ParentForm;
            // Takes the designer font of the script box as the base; the bold and italic fonts are
            // built from it so all three share its face and size.
            mStandardFont = rtbScript.SelectionFont;
            mBoldFont = new Font(mStandardFont, FontStyle.Bold);
            mItalicFont = new Font(mStandardFont, FontStyle.Italic);
            mCommentColor = System.Drawing.Color.DarkGreen;
            mStandardColor = System.Drawing.Color.Black;
            mErrorColor = System.Drawing.Color.Red;
            mCursorColor = System.Drawing.Color.Orange;
            mWarningColor = System.Drawing.Color.Orange;
            mOkColor = System.Drawing.Color.Green;
            mScriptTextChanged = false;
            // -1 means no execute point until the form loads, a file is loaded or the user
            // double-clicks a line.
            mScriptExecuteLine = -1;
            mScriptAutoEdit = false;
            mDevice = Device;
        }

        #endregion

        #region Display Update Methods

        /// <summary>
        /// Full refresh: recolours every line, then highlights the execute line again, because
        /// FormatAllScript resets that line to the standard format.
        /// </summary>
        private bool FormatScript()
        {
            FormatAllScript();
            FormatScriptCursorLine(mScriptExecuteLine);
            rtbScript.Refresh();
            return true;
        }

        /// <summary>
        /// Recolours every line while redraw is locked, then restores the caret, the selection and
        /// the vertical scroll so the user keeps their place.
        /// </summary>
        private bool FormatAllScript()
        {
            LockWindowUpdate(this.Handle);
            //Hold the current position
            int Pos = rtbScript.SelectionStart;
            int Length = rtbScript.SelectionLength;
            // The scroll position is read before any selection changes, because moving the
            // selection scrolls the box.
            int VPos = this.VScriptScrollPos;
            //Scan the text line by line and reformat with syntax highlighting
            for (int Current = 0; Current < rtbScript.Lines.Length; Current++)
            {
                FormatScriptLine(Current);
            }
            rtbScript.SelectionStart = Pos;
            rtbScript.SelectionLength = 0;
            rtbScript.SelectionLength = Length;
            // Scrolling to the caret and then setting the saved scroll position gives back the
            // original view, not just a visible caret.
            rtbScript.ScrollToCaret();
            this.VScriptScrollPos = VPos;
            // Clears undo so the user cannot undo the colour changes made here.
            rtbScript.ClearUndo();
            LockWindowUpdate(IntPtr.Zero);
            // Cleared only after the formatting is done, so the timer does not reformat straight
            // away.
            mScriptTextChanged = false;
            return true;
        }

        /// <summary>
        /// Highlights one line as the execute point and updates the line label; returns false and
        /// does nothing when Line is past the end of the script.
        /// </summary>
        private bool FormatScriptCursorLine(int Line)
        {
            LockWindowUpdate(this.Handle);
            //Hold the current position
            int Pos = rtbScript.SelectionStart;
            int Length = rtbScript.SelectionLength;
            int VPos = this.VScriptScrollPos;
            //Find position into script
            int LineStart = this.GetLineStartPos(rtbScript, Line);
            // GetLineStartPos returns -1 for a line index at or past the last line, for example
            // after a run steps past the final line.
            if (LineStart == -1) { LockWindowUpdate(IntPtr.Zero); return false; }
            //Format line
            string Search = rtbScript.Lines[Line].Trim(new char[] { (' '), ('\t') });
            //Remove execute point formatting
            rtbScript.SelectionStart = LineStart;
            // The line is first reset to black standard text so no comment or error colouring
            // stays under the highlight.
            rtbScript.SelectionLength = rtbScript.Lines[Line].Length;
            rtbScript.SelectionColor = System.Drawing.Color.Black;
            rtbScript.SelectionFont = mStandardFont;
            //Add execute point formatting
            rtbScript.SelectionStart = LineStart;
            rtbScript.SelectionLength = rtbScript.Lines[Line].Length;
            rtbScript.SelectionColor = mCursorColor;
            rtbScript.SelectionFont = mBoldFont;
            //Restore original position and colour
            rtbScript.SelectionStart = Pos;
            rtbScript.SelectionLength = 0;
            rtbScript.SelectionLength = Length;
            rtbScript.ScrollToCaret();
            this.VScriptScrollPos = VPos;
            rtbScript.ClearUndo();
            LockWindowUpdate(IntPtr.Zero);
            // The label shows mScriptExecuteLine plus one, not the Line argument; index 4 is shown
            // as "Script Line: 5".
            labLine.Text = "Script Line: " + (mScriptExecuteLine + 1).ToString();
            return true;
        }

        /// <summary>
        /// Restores the plain syntax colouring of a single line, used to remove the highlight from
        /// the old execute line, and keeps the selection and scroll as they were.
        /// </summary>
        private bool FormatOneScriptLine(int Line)
        {
            LockWindowUpdate(this.Handle);
            //Hold the current position
            int Pos = rtbScript.SelectionStart;
            int Length = rtbScript.SelectionLength;
            int VPos = this.VScriptScrollPos;
            //Format Current Line
            this.FormatScriptLine(Line);
            //Restore original position and colour
            rtbScript.SelectionStart = Pos;
            rtbScript.SelectionLength = 0;
            rtbScript.SelectionLength = Length;
            rtbScript.ScrollToCaret();
            this.VScriptScrollPos = VPos;
            rtbScript.ClearUndo();
            LockWindowUpdate(IntPtr.Zero);
            return true;
        }

        /// <summary>
        /// Applies syntax colouring to one line without saving the selection or locking redraw;
        /// callers do that and must pass a line index that exists.
        /// </summary>
        private bool FormatScriptLine(int Line)
        {
            //Find into script
            int LineStart = this.GetLineStartPos(rtbScript, Line);
            //Format line
            string Search = rtbScript.Lines[Line].Trim(new char[] { (' '), ('\t') });
            //Remove existing formatting
            rtbScript.SelectionStart = LineStart;
            rtbScript.SelectionLength = rtbScript.Lines[Line].Length;
            rtbScript.SelectionColor = mStandardColor;
            rtbScript.SelectionFont = mStandardFont;
            //Add any colour coding
            if (Search.IndexOf('#') == 0)
            {
                rtbScript.SelectionStart = LineStart;
                rtbScript.SelectionLength = rtbScript.Lines[Line].Length;
                rtbScript.SelectionColor = mCommentColor;
            }
            else if (Search.IndexOf("Invalid") == 0)
            {
                rtbScript.SelectionStart = LineStart;
                rtbScript.SelectionLength = rtbScript.Lines[Line].Length;
                rtbScript.SelectionColor = mErrorColor;
            }
            else if (Search.IndexOf("FAIL") == 0)
            {
                rtbScript.SelectionStart = LineStart;
                rtbScript.SelectionLength = rtbScript.Lines[Line].Length;
                rtbScript.SelectionColor = mErrorColor;
            }
            else
            {
                rtbScript.SelectionStart = LineStart;
                rtbScript.SelectionLength = rtbScript.Lines[Line].Length;
                rtbScript.SelectionColor = System.Drawing.Color.Black;
                rtbScript.SelectionFont = mStandardFont;
            }
            return true;
        }

        /// <summary>
        /// Signature used to marshal ExecuteStep onto the UI thread.
        /// </summary>
        private delegate bool Bool_FuncInvoker_Void();

        /// <summary>
        /// Runs the line at mScriptExecuteLine: comments are copied to the log, blank lines are
        /// skipped, and anything else is sent to the device with the echo and response lines
        /// logged. It does not move the execute point. Returns false if anything throws.
        /// </summary>
        private bool ExecuteStep()
        {
            //Test invoking required
            if (this.InvokeRequired)
            {
                // Called from the run thread: the step is queued with BeginInvoke and not waited
                // on, so true means "queued", not "succeeded".
                Bool_FuncInvoker_Void Call = new Bool_FuncInvoker_Void(ExecuteStep);
                this.BeginInvoke((System.Delegate)Call);
                return true;
            }
            //Execute lines
            try
            {
                //Execuite the test line
                string TestLine = this.rtbScript.Lines[this.mScriptExecuteLine].Trim();
                //Log comments, run anything else that is not blank
                if (TestLine.Length > 0)
                {
                    if (TestLine[0] == '#')
                    {
                        rtbLog.SelectionColor = mCommentColor;
                        rtbLog.AppendText(TestLine + "\r\n");
                    }
                    else
                    {
                        // ExecuteTerminalCommand returns a SynchronousResponseReader;
                        // RunResult.Success and RunResult.TerminalResponse decide what gets logged
                        // below.
                        SynchronousResponseReader RunResult = mDevice.ExecuteTerminalCommand(TestLine);
                        if (RunResult.Success)
                        {
                            List<string> Response = RunResult.TerminalResponse;
                            rtbLog.SelectionColor = mStandardColor;
                            rtbLog.AppendText(TestLine + "\r\n");
                            foreach (string Current in Response)
                            {
                                // Each response line is coloured by its prefix: "FAIL" gets the
                                // error colour, "WARNING" the warning colour, and anything else
                                // the OK colour, all in italics.
                                if (Current.IndexOf("FAIL") == 0)
                                    rtbLog.SelectionColor = mErrorColor;
                                else if (Current.IndexOf("WARNING") == 0)
                                    rtbLog.SelectionColor = mWarningColor;
                                else
                                    rtbLog.SelectionColor = mOkColor;
                                rtbLog.SelectionFont = mItalicFont;
                                rtbLog.AppendText(Current + "\r\n");
                            }
                            rtbLog.Refresh();
                            rtbLog.ScrollToCaret();
                        }
                        else
                        {
                            // This message is appended in whatever colour the log selection last
                            // had.
                            rtbLog.AppendText("Fail: No response from module\r\n");
                        }
                    }
                }
                //Keep execution point visible
                int LinesToScript = this.rtbScript.Height / this.GetScriptLineHeight();
                if (this.mScriptExecuteLine >= LinesToScript)
                {
                    //Find position of line at top of script
                    int TopPos = rtbScript.GetFirstCharIndexFromLine((this.mScriptExecuteLine - LinesToScript) + 2);
                    //Move top of text edit to top line
                    rtbScript.SelectionStart = TopPos;
                    rtbScript.ScrollToCaret();
                    //Re-position top
                    Application.DoEvents();
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Gets the pixel height of a text line by comparing the Y of the last character of the
        /// first line with the Y of the first character of the second line. Returns -1, never 0, so
        /// dividing by it cannot throw.
        /// </summary>
        private int GetScriptLineHeight()
        {
            //Measure the offsets between the first line and its wrap, or second line
            int LinePos = this.rtbScript.Text.IndexOf('\n');
            // LinePos > 0 needs a non-empty first line, and the length test needs a character
            // after the newline; otherwise there is nothing to measure.
            if ((LinePos > 0) && (this.rtbScript.Text.Length > (LinePos + 1)))
            {
                //Take the positions of these
                Point LineStart = this.rtbScript.GetPositionFromCharIndex(LinePos - 1);
                int LineStartY = LineStart.Y;
                LineStart = this.rtbScript.GetPositionFromCharIndex(LinePos + 1);
                int LineEndY = LineStart.Y;
                //If two different find difference
                if ((LineEndY - LineStartY) > 0)
                    return LineEndY - LineStartY;
                else
                    return -1;
            }
            else
            {
                return -1;
            }
        }

        private delegate void Void_FuncInvoker_Int(int Value);

        private delegate void Void_FuncInvoker_Void();

        /// <summary>
        /// Moves the execute point: restores normal colouring on the old line if it is still inside
        /// the script, then highlights NewLine. Exceptions are swallowed.
        /// </summary>
        private void MoveExecuteLineTo(int NewLine)
        {
            try
            {
                //Test if invoke required
                if (this.InvokeRequired)
                {
                    Void_FuncInvoker_Int Call = new Void_FuncInvoker_Int(MoveExecuteLineTo);
                    // Invoke waits here, so the run thread does not go on until the highlight has
                    // moved.
                    this.Invoke((System.Delegate)Call, new object[] { NewLine });
                    return;
                }
                //Start editing
                mScriptAutoEdit = true;
                //Clear the current execute formatting
                if ((this.mScriptExecuteLine >= 0) && (this.mScriptExecuteLine < this.rtbScript.Lines.Length))
                    this.FormatOneScriptLine(mScriptExecuteLine);
                //Set new position
                mScriptExecuteLine = NewLine;
                //Add new execute formatting
                this.FormatScriptCursorLine(mScriptExecuteLine);
                rtbScript.Refresh();
                mScriptAutoEdit = false;
            }
            catch
            { }
        }

        private int GetLineStartPos(RichTextBox TextBox, int Line)
        {
            int Count = 0;
            int Pos = 0;
            try
            {
                foreach (string Current in TextBox.Lines)
                {
                    if (Count < Line)
                        Pos = Pos + Current.Length + 1;
                    else
                        return Pos;
                    Count++;
                }
            }
            catch
            { }
            //Error if no line found
            return -1;
        }

        /// <summary>
        /// Appends device INPUT and OUTPUT traffic to the script box, not to the log, so captured
        /// commands become script lines; other line types are ignored.
        /// </summary>
        public void AppendLogLine(CommsLogLine NewLine)
        {
            try
            {
                switch (NewLine.Type)
                {
                    case (CommsLogLine_Type.INPUT):
                    case (CommsLogLine_Type.OUTPUT):
                        rtbScript.AppendText(NewLine.Text + "\r\n");
                        break;
                    default:
                        break;
                }
            }
            catch
            { }
        }

        /// <summary>
        /// Leaves run mode on the UI thread: enables Run and Step, disables Stop, unlocks the
        /// script and the parent form, asks the parent for a full resync, then forces a redraw.
        /// </summary>
        private void EndRunMode()
        {
            //Test invoking required
            if (this.InvokeRequired)
            {
                Void_FuncInvoker_Void Call = new Void_FuncInvoker_Void(EndRunMode);
                // Invoke is synchronous, so the run thread's finally block waits until the UI has
                // been restored.
                this.Invoke((System.Delegate)Call);
                return;
            }
            //Update UI elements
            try
            {
                bRun.Enabled = true;
                bStep.Enabled = true;
                bStop.Enabled = false;
                rtbScript.ReadOnly = false;
                mParentForm.Enabled = true;
                // A run executes many lines without per-line sync, so one full sync is raised when
                // it ends.
                this.SyncAllParent();
                //Force UI redraw
                this.Visible = false;
                Application.DoEvents();
                this.Visible = true;
                this.ResumeLayout();
                this.Invalidate();
                Refresh();
                Application.DoEvents();
            }
            catch
            { }
        }

        #endregion

        #region Parent Form Sync

        private void SyncAllParent()
        {
            if (this.FullSync_Required != null)
                this.FullSync_Required();
        }

        private void SyncParentSource(int Source)
        {
            if (this.SourceSync_Required != null)
                this.SourceSync_Required(Source);
        }

        private void SyncParentSignal(string Signal)
        {
            // The signal name is lowercased here, so handlers always get lowercase text.
            if (this.SignalSync_Required != null)
                this.SignalSync_Required(Signal.ToLower());
        }

        private void SyncParentRunState()
        {
            if (this.RunStateSync_Required != null)
                this.RunStateSync_Required();
        }

        /// <summary>
        /// Chooses which parent sync event a just-run command needs. Comments, "read…" commands and
        /// queries ending in '?' need none; "write…" needs a full sync; source, run/power and
        /// signal commands get their own event; anything else or any exception gets a full sync.
        /// </summary>
        private void SyncRequiredParent(string Command)
        {
            // Commands are split on both ':' and ' ', so "SOUR:3" and "sour 3" both give the
            // tokens "sour" and "3".
            char[] Sep = new char[] { (':'), (' ') };

            //Test if comment
            try
            {
                Command = Command.ToLower().Trim();
                if (Command.IndexOf('#') == 0)
                    return;
                //Test if read command
                if (Command.IndexOf("read") == 0)
                    return;
                //Test if write command
                if (Command.IndexOf("write") == 0)
                {
                    this.SyncAllParent();
                    return;
                }
                //Test if query
                if (Command.LastIndexOf('?') == (Command.Length - 1))
                    return;
                //Split out command
                string[] Bits = Command.Split(Sep);
                if ((Bits != null) && (Bits.Length > 0))
                {
                    //Test if source command
                    if ((Bits[0] == "sour") || (Bits[0] == "source"))
                    {
                        if (Bits.Length > 1)
                        {
                            int Source;
                            // A missing or non-numeric source value, such as "source:abc", raises
                            // the source event with -1.
                            if (int.TryParse(Bits[1], out Source))
                            {
                                this.SyncParentSource(Source);
                                return;
                            }
                        }
                        this.SyncParentSource(-1);
                        return;
                    }
                    //Test if run state command
                    if ((Bits[0] == "power") || (Bits[0] == "run"))
                    {
                        this.SyncParentRunState();
                        return;
                    }
                    //Test if sig command
                    if ((Bits[0] == "sig") || (Bits[0] == "signal"))
                    {
                        // A signal command with no argument raises no event at all.
                        if (Bits.Length > 1)
                            this.SyncParentSignal(Bits[1]);
                    }
                    else
                        //General command, may effect more than one aspect
                        this.SyncAllParent();
                }
            }
            catch
            {
                //General command, may effect more than one aspect
                this.SyncAllParent();
            }
        }

        #endregion

        #region Script Run Methods

        /// <summary>
        /// Puts the form in run mode: only Stop is enabled, the script is read-only and the parent
        /// form is disabled, so nothing can change the script or device state while the thread
        /// runs.
        /// </summary>
        private void StartRunMode()
        {
            bRun.Enabled = false;
            bStep.Enabled = false;
            bStop.Enabled = true;
            rtbScript.ReadOnly = true;
            mParentForm.Enabled = false;
            Refresh();
            Application.DoEvents();
        }

        /// <summary>
        /// Puts the highlight on FirstLine from the UI thread, then starts a background thread that
        /// runs lines up to LastLine (inclusive). Errors while starting are swallowed.
        /// </summary>
        private void RunScript(int FirstLine, int LastLine)
        {
            //Execuite the test line
            try
            {
                //If not on 1st line, move to it
                if (this.mScriptExecuteLine != FirstLine)
                    this.MoveExecuteLineTo(FirstLine);
                //Configure the thread
                this.mRunThread = new Thread(new ParameterizedThreadStart(ScriptExecuteTask));
                // Below-normal priority keeps the UI thread responsive while it handles the
                // marshalled steps.
                this.mRunThread.Priority = ThreadPriority.BelowNormal;
                this.mRunThread.Name = "ScriptExecuteLine";
                //Start the script thread
                this.mRunThread.Start(LastLine);
                this.mRunThread.IsBackground = true;
            }
            catch
            { }
        }

        /// <summary>
        /// Thread body: while the execute line is at or before LastLine it runs a step, moves the
        /// highlight down one line and waits 500 ms. The loop ends once the highlight passes
        /// LastLine.
        /// </summary>
        private void ScriptExecuteTask(object Line)
        {
            int LastLine = (int)Line;
            try
            {
                while (this.mScriptExecuteLine <= LastLine)
                {
                    //Do Execute
                    this.ExecuteStep();
                    //Move execute line down
                    this.MoveExecuteLineTo(this.mScriptExecuteLine + 1);
                    Thread.Sleep(500);
                }
                //End of script
                return;
            }
            catch (ThreadAbortException Abort)
            {
                string Message = Abort.Message;
                return;
            }
            catch
            {
                return;
            }
            finally
            {
                // EndRunMode runs whether the loop finishes, throws or is aborted by bStop.
                this.EndRunMode();
            }
        }

        #endregion

        #region Event Handlers

        private void ScriptExecuter_Load(object sender, EventArgs e)
        {
            //Set initial execute point
            int StartLine = 0;
            if (rtbScript.Lines.Length > 0)
            {
                while (((StartLine < rtbScript.Lines.Length) && (rtbScript.Lines[StartLine].Trim().Length == 0)))
                    StartLine++;
                if (StartLine == rtbScript.Lines.Length)
                    StartLine = 0;
                mScriptExecuteLine = StartLine;
                FormatAllScript();
                FormatScriptCursorLine(mScriptExecuteLine);
            }
        }

        private void cmdSave_Click(object sender, EventArgs e)
        {
            // Each line is written followed by "\r\n", so the saved file always ends with a line
            // break.
            SaveFileDialog SaveFile = new SaveFileDialog();
            SaveFile.AddExtension = true;
            SaveFile.OverwritePrompt = true;
            SaveFile.CheckFileExists = false;
            SaveFile.CheckPathExists = true;
            SaveFile.DefaultExt = ".txt";
            SaveFile.DereferenceLinks = true;
            SaveFile.Filter = "Text files (*.txt)|*.txt|All files (*.*)|*.*";
            SaveFile.Title = "Select Save Location";
            if (SaveFile.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    StreamWriter Writer = new StreamWriter(SaveFile.FileName);
                    foreach (string Current in rtbScript.Lines)
                        Writer.Write(Current + "\r\n");
                    Writer.Close();
                }
                catch
                {
                    MessageBox.Show("Failed to save the file, check file permissions", "Save Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
            }
        }

        private void cmdLoad_Click(object sender, EventArgs e)
        {
            StreamReader Reader = null;
            // Loading is refused while a run is in progress, because the thread reads the script
            // lines.
            if ((mRunThread != null) && mRunThread.IsAlive) return;
            //Get import file
            OpenFileDialog OpenFile = new OpenFileDialog();
            OpenFile.AddExtension = true;
            OpenFile.CheckFileExists = true;
            OpenFile.CheckPathExists = true;
            OpenFile.DefaultExt = ".txt";
            OpenFile.DereferenceLinks = true;
            OpenFile.Title = "Select Import File";
            OpenFile.ValidateNames = true;
            OpenFile.Filter = "Text Files (*.txt)|*.txt|All files (*.*)|*.*";
            if (OpenFile.ShowDialog() == DialogResult.OK)
            {
                //Import data
                try
                {
                    Reader = new StreamReader(OpenFile.FileName);
                    // Set before Clear so the text changes caused by loading do not start a timed
                    // reformat partway through.
                    mScriptAutoEdit = true;
                    rtbScript.Clear();
                    //Read all lines
                    while (Reader.EndOfStream == false)
                    {
                        string CurrentLine = Reader.ReadLine();
                        rtbScript.AppendText(CurrentLine + "\r\n");
                    }
                    //Format lines
                    FormatAllScript();
                    rtbScript.SelectionStart = 0;
                    rtbScript.SelectionLength = 0;
                    mScriptExecuteLine = 0;
                    FormatScriptCursorLine(mScriptExecuteLine);
                    // Replaces the "Script Line:" text that FormatScriptCursorLine has just
                    // written with "Line: 1".
                    labLine.Text = "Line: " + (mScriptExecuteLine + 1).ToString();
                    rtbScript.Refresh();
                }
                catch
                {
                    MessageBox.Show("Failed to load the file, check file is not locked", "Load Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
                finally
                {
                    if (Reader != null)
                        Reader.Close();
                    mScriptAutoEdit = false;
                }
            }
        }

        private void rtbScript_TextChanged(object sender, EventArgs e)
        {
            mScriptTextChanged = true;
        }

        private void cmdExit_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Vertical scroll position of the script box, used by the formatting methods to put the
        /// view back after they move the selection.
        /// </summary>
        internal int VScriptScrollPos
        {
            private get
            {
                return GetScrollPos((int)this.rtbScript.Handle, SB_VERT);
            }
            set
            {
                SetScrollPos(rtbScript.Handle, SB_VERT, value, true);
                // Moving the scroll bar alone does not scroll the text, so WM_VSCROLL is posted as
                // well; for position 3 the wParam is 4 + 0x10000 * 3 = 196612.
                PostMessageA(rtbScript.Handle, WM_VSCROLL, SB_THUMBPOSITION + 0x10000 * value, 0);
            }
        }

        /// <summary>
        /// Fires every 2000 ms; if the user has edited the script and no code edit is in progress,
        /// it recolours everything and highlights the execute line again.
        /// </summary>
        private void timerFormat_Tick(object sender, EventArgs e)
        {
            //If text has been edited, scan and reformat whole script
            if ((mScriptTextChanged == true) && (mScriptAutoEdit == false))
            {
                mScriptAutoEdit = true;
                this.FormatAllScript();
                if (mScriptExecuteLine != -1)
                    FormatScriptCursorLine(mScriptExecuteLine);
                mScriptAutoEdit = false;
            }
        }

        private void rtbScript_SelectionChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Runs one line on the UI thread, moves the execute point down, and then raises parent
        /// sync events for the line that just ran. Refused when the device has no connection.
        /// </summary>
        private void bStep_Click(object sender, EventArgs e)
        {
            //Execuite the test line
            if (mDevice.ConnectionType != Device_ConnectionType.None)
            {
                if ((mScriptExecuteLine >= 0) && (mScriptExecuteLine < rtbScript.Lines.Length))
                {
                    // The text is saved before the step, because the execute point moves before
                    // SyncRequiredParent is called.
                    string LastLine = rtbScript.Lines[mScriptExecuteLine].Trim();
                    this.ExecuteStep();
                    this.MoveExecuteLineTo(mScriptExecuteLine + 1);
                    this.SyncRequiredParent(LastLine);
                }
                else
                    MessageBox.Show("Double click on a script line to select a line to run from", "End of Script!", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
            else
                MessageBox.Show("You cannot step/run a script in demo mode!", "Demo Device", MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }

        private void bClearLog_Click(object sender, EventArgs e)
        {
            rtbLog.Clear();
        }

        /// <summary>
        /// A double-click places the caret on the clicked line, and that line becomes the execute
        /// point; Step and Run continue from there.
        /// </summary>
        private void rtbScript_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            // When no execute point exists yet, it is first set to the clicked line, so
            // MoveExecuteLineTo restores that same line and then highlights it.
            if (mScriptExecuteLine == -1)
                mScriptExecuteLine = rtbScript.GetLineFromCharIndex(rtbScript.SelectionStart);
            MoveExecuteLineTo(rtbScript.GetLineFromCharIndex(rtbScript.SelectionStart));
        }

        private void rtbScript_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == (char)13)
            {
                if ((mScriptExecuteLine == -1) && (rtbScript.Lines.Length > 0))
                    mScriptExecuteLine = 0;
                FormatScript();
            }
        }

        private void bClearScript_Click(object sender, EventArgs e)
        {
            if ((mRunThread != null) && mRunThread.IsAlive) return;
            rtbScript.Clear();
            mScriptExecuteLine = 0;
        }

        /// <summary>
        /// Checks for a connection, a non-empty script and an execute point inside the script, then
        /// runs from that point to the last line on a background thread.
        /// </summary>
        private void bRun_Click(object sender, EventArgs e)
        {
            //Execuite the test line
            if (this.mDevice.ConnectionType != Device_ConnectionType.None)
            {
                if (rtbScript.Lines.Length == 0)
                    MessageBox.Show("Enter/Load/Record a script first", "No Script to run", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                else if (mScriptExecuteLine >= rtbScript.Lines.Length)
                    MessageBox.Show("Move the execute point to a location within the script", "At end of script", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                else
                {
                    //Setup the UI for running 
                    StartRunMode();
                    this.RunScript(mScriptExecuteLine, rtbScript.Lines.Length - 1);
                    Refresh();
                }
            }
            else
                MessageBox.Show("You cannot step/run a script in demo mode!", "Demo Device", MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }

        /// <summary>
        /// Aborts the run thread if there is one, then restores the UI; the thread's finally block
        /// also calls EndRunMode.
        /// </summary>
        private void bStop_Click(object sender, EventArgs e)
        {
            if (mRunThread != null)
            {
                this.mRunThread.Abort();
                mRunThread = null;
            }
            EndRunMode();
        }

        #endregion

    }
}
