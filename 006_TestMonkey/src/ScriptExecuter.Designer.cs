namespace TestMonkey
{
    partial class ScriptExecuter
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ScriptExecuter));
            this.rtbScript = new System.Windows.Forms.RichTextBox();
            this.rtbLog = new System.Windows.Forms.RichTextBox();
            this.bStep = new System.Windows.Forms.Button();
            this.bRun = new System.Windows.Forms.Button();
            this.bStop = new System.Windows.Forms.Button();
            this.menuMain = new System.Windows.Forms.MenuStrip();
            this.fileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.cmdLoad = new System.Windows.Forms.ToolStripMenuItem();
            this.cmdSave = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripSeparator();
            this.cmdExit = new System.Windows.Forms.ToolStripMenuItem();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.timerFormat = new System.Windows.Forms.Timer(this.components);
            this.bClearLog = new System.Windows.Forms.Button();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.bRepeat = new System.Windows.Forms.Button();
            this.bClearScript = new System.Windows.Forms.Button();
            this.labLine = new System.Windows.Forms.Label();
            this.menuMain.SuspendLayout();
            this.SuspendLayout();
            // 
            // rtbScript
            // 
            this.rtbScript.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.rtbScript.Location = new System.Drawing.Point(12, 99);
            this.rtbScript.Name = "rtbScript";
            this.rtbScript.Size = new System.Drawing.Size(487, 410);
            this.rtbScript.TabIndex = 0;
            this.rtbScript.Text = "";
            this.rtbScript.WordWrap = false;
            this.rtbScript.SelectionChanged += new System.EventHandler(this.rtbScript_SelectionChanged);
            this.rtbScript.TextChanged += new System.EventHandler(this.rtbScript_TextChanged);
            this.rtbScript.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.rtbScript_KeyPress);
            this.rtbScript.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.rtbScript_MouseDoubleClick);
            // 
            // rtbLog
            // 
            this.rtbLog.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.rtbLog.Location = new System.Drawing.Point(505, 99);
            this.rtbLog.Name = "rtbLog";
            this.rtbLog.ReadOnly = true;
            this.rtbLog.Size = new System.Drawing.Size(337, 410);
            this.rtbLog.TabIndex = 1;
            this.rtbLog.Text = "";
            this.rtbLog.WordWrap = false;
            // 
            // bStep
            // 
            this.bStep.Location = new System.Drawing.Point(12, 32);
            this.bStep.Name = "bStep";
            this.bStep.Size = new System.Drawing.Size(75, 25);
            this.bStep.TabIndex = 2;
            this.bStep.Text = "Step";
            this.toolTip1.SetToolTip(this.bStep, "Run the hilighted command");
            this.bStep.UseVisualStyleBackColor = true;
            this.bStep.Click += new System.EventHandler(this.bStep_Click);
            // 
            // bRun
            // 
            this.bRun.Location = new System.Drawing.Point(93, 32);
            this.bRun.Name = "bRun";
            this.bRun.Size = new System.Drawing.Size(75, 25);
            this.bRun.TabIndex = 3;
            this.bRun.Text = "Run";
            this.toolTip1.SetToolTip(this.bRun, "Run to the end of the script");
            this.bRun.UseVisualStyleBackColor = true;
            this.bRun.Click += new System.EventHandler(this.bRun_Click);
            // 
            // bStop
            // 
            this.bStop.Location = new System.Drawing.Point(174, 32);
            this.bStop.Name = "bStop";
            this.bStop.Size = new System.Drawing.Size(75, 25);
            this.bStop.TabIndex = 4;
            this.bStop.Text = "Stop";
            this.toolTip1.SetToolTip(this.bStop, "Stop running the script");
            this.bStop.UseVisualStyleBackColor = true;
            this.bStop.Click += new System.EventHandler(this.bStop_Click);
            // 
            // menuMain
            // 
            this.menuMain.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fileToolStripMenuItem});
            this.menuMain.Location = new System.Drawing.Point(0, 0);
            this.menuMain.Name = "menuMain";
            this.menuMain.Size = new System.Drawing.Size(855, 24);
            this.menuMain.TabIndex = 5;
            this.menuMain.Text = "menuStrip1";
            // 
            // fileToolStripMenuItem
            // 
            this.fileToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.cmdLoad,
            this.cmdSave,
            this.toolStripMenuItem1,
            this.cmdExit});
            this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
            this.fileToolStripMenuItem.Size = new System.Drawing.Size(37, 20);
            this.fileToolStripMenuItem.Text = "File";
            // 
            // cmdLoad
            // 
            this.cmdLoad.Name = "cmdLoad";
            this.cmdLoad.Size = new System.Drawing.Size(100, 22);
            this.cmdLoad.Text = "&Load";
            this.cmdLoad.Click += new System.EventHandler(this.cmdLoad_Click);
            // 
            // cmdSave
            // 
            this.cmdSave.Name = "cmdSave";
            this.cmdSave.Size = new System.Drawing.Size(100, 22);
            this.cmdSave.Text = "&Save";
            this.cmdSave.Click += new System.EventHandler(this.cmdSave_Click);
            // 
            // toolStripMenuItem1
            // 
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            this.toolStripMenuItem1.Size = new System.Drawing.Size(97, 6);
            // 
            // cmdExit
            // 
            this.cmdExit.Name = "cmdExit";
            this.cmdExit.Size = new System.Drawing.Size(100, 22);
            this.cmdExit.Text = "E&xit";
            this.cmdExit.Click += new System.EventHandler(this.cmdExit_Click);
            // 
            // label1
            // 
            this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(12, 71);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(487, 25);
            this.label1.TabIndex = 6;
            this.label1.Text = "Script";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // label2
            // 
            this.label2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label2.Location = new System.Drawing.Point(505, 71);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(337, 25);
            this.label2.TabIndex = 7;
            this.label2.Text = "Execution Log";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // timerFormat
            // 
            this.timerFormat.Enabled = true;
            this.timerFormat.Interval = 2000;
            this.timerFormat.Tick += new System.EventHandler(this.timerFormat_Tick);
            // 
            // bClearLog
            // 
            this.bClearLog.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.bClearLog.Location = new System.Drawing.Point(768, 71);
            this.bClearLog.Name = "bClearLog";
            this.bClearLog.Size = new System.Drawing.Size(75, 25);
            this.bClearLog.TabIndex = 9;
            this.bClearLog.Text = "Clear";
            this.bClearLog.UseVisualStyleBackColor = true;
            this.bClearLog.Click += new System.EventHandler(this.bClearLog_Click);
            // 
            // bRepeat
            // 
            this.bRepeat.Location = new System.Drawing.Point(12, 64);
            this.bRepeat.Name = "bRepeat";
            this.bRepeat.Size = new System.Drawing.Size(75, 25);
            this.bRepeat.TabIndex = 11;
            this.bRepeat.Text = "Repeat";
            this.toolTip1.SetToolTip(this.bRepeat, "Repeats the hilighted command");
            this.bRepeat.UseVisualStyleBackColor = true;
            this.bRepeat.Click += new System.EventHandler(this.button1_Click);
            // 
            // bClearScript
            // 
            this.bClearScript.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.bClearScript.Location = new System.Drawing.Point(424, 71);
            this.bClearScript.Name = "bClearScript";
            this.bClearScript.Size = new System.Drawing.Size(75, 25);
            this.bClearScript.TabIndex = 10;
            this.bClearScript.Text = "Clear";
            this.bClearScript.UseVisualStyleBackColor = true;
            this.bClearScript.Click += new System.EventHandler(this.bClearScript_Click);
            // 
            // labLine
            // 
            this.labLine.AutoSize = true;
            this.labLine.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labLine.Location = new System.Drawing.Point(350, 42);
            this.labLine.Name = "labLine";
            this.labLine.Size = new System.Drawing.Size(0, 16);
            this.labLine.TabIndex = 12;
            // 
            // ScriptExecuter
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 14F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(855, 524);
            this.Controls.Add(this.labLine);
            this.Controls.Add(this.bRepeat);
            this.Controls.Add(this.bClearScript);
            this.Controls.Add(this.bClearLog);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.bStop);
            this.Controls.Add(this.bRun);
            this.Controls.Add(this.bStep);
            this.Controls.Add(this.rtbLog);
            this.Controls.Add(this.rtbScript);
            this.Controls.Add(this.menuMain);
            this.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MainMenuStrip = this.menuMain;
            this.Name = "ScriptExecuter";
            this.Text = "Script Viewer";
            this.Load += new System.EventHandler(this.ScriptExecuter_Load);
            this.menuMain.ResumeLayout(false);
            this.menuMain.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.RichTextBox rtbScript;
        private System.Windows.Forms.RichTextBox rtbLog;
        private System.Windows.Forms.Button bStep;
        private System.Windows.Forms.Button bRun;
        private System.Windows.Forms.Button bStop;
        private System.Windows.Forms.MenuStrip menuMain;
        private System.Windows.Forms.ToolStripMenuItem fileToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem cmdLoad;
        private System.Windows.Forms.ToolStripMenuItem cmdSave;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem cmdExit;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Timer timerFormat;
        private System.Windows.Forms.Button bClearLog;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.Button bClearScript;
        private System.Windows.Forms.Button bRepeat;
        private System.Windows.Forms.Label labLine;
    }
}
