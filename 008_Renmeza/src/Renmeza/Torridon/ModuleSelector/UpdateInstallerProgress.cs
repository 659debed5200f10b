/*
 * Shows download progress in a small window from reports that may arrive on another thread.
 * UpdateDownloadProgress moves each report onto the UI thread, updates the bar and labels, and
 * then hands off to one of two actions given to the constructor. On an error it shows a message
 * and calls the abort action. On completion it passes the report to the completion action.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Renmeza.Torridon.ModuleSelector
{
    internal class UpdateInstallerProgress : Form
    {
        /// <summary>
        /// Receives the final report once its DownloadComplete flag is true.
        /// </summary>
        private Action<InstallSoftwareUpdate.DownloadInfo> mDownloadCompleteAction;
        /// <summary>
        /// Runs after the user closes the download error message.
        /// </summary>
        private Action mDownloadAbortAction;

        private IContainer components = null;
        private ProgressBar progDownload;
        private Label labDownloadProgress;
        private Label labCurrentFileWork;

        internal UpdateInstallerProgress(Action<InstallSoftwareUpdate.DownloadInfo> DownloadCompleteAction, Action DownloadAbort)
        {
            InitializeComponent();

            mDownloadCompleteAction = DownloadCompleteAction;
            mDownloadAbortAction = DownloadAbort;
        }

        /// <summary>
        /// Progress must stay within the bar's range, 0 to 100 by default, because the
        /// ProgressBar.Value setter throws otherwise.
        /// </summary>
        internal void UpdateDownloadProgress(InstallSoftwareUpdate.DownloadInfo DownloadProgress)
        {
            if (this.InvokeRequired)
            {
                // Invoke is synchronous, so the calling thread waits until this method has run
                // again on the UI thread, including any error message box.
                this.Invoke(new UpdateDownloadProgressCallback(UpdateDownloadProgress), new object[] { DownloadProgress });
            }
            else
            {
                //Update the progress bar and download label details
                progDownload.Value = DownloadProgress.Progress;

                // For example, 0 shows "Connecting..." and 42 shows "42%".
                if (DownloadProgress.Progress > 0)
                {
                    labDownloadProgress.Text = DownloadProgress.Progress.ToString() + "%";
                }
                else
                {
                    labDownloadProgress.Text = "Connecting...";
                }

                labCurrentFileWork.Text = "Downloading file " + DownloadProgress.FileNum.ToString() + "/" + DownloadProgress.FileCount.ToString() + ": " + DownloadProgress.FileName;
                // Lets the labels repaint before a message box or callback takes over the UI
                // thread.
                Application.DoEvents();

                //Display a warning message if there was an error downloading the file(s) and aborts the update process
                if (DownloadProgress.Error != null)
                {
                    MessageBox.Show("Falid with message:\n" + DownloadProgress.Error, "Download Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    mDownloadAbortAction();
                }

                //If the downloads have completed perform other actions (exit/continue/etc)
                if (DownloadProgress.DownloadComplete == true)
                {
                    mDownloadCompleteAction(DownloadProgress);
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(UpdateInstallerProgress));
            this.progDownload = new ProgressBar();
            this.labDownloadProgress = new Label();
            this.labCurrentFileWork = new Label();
            this.SuspendLayout();
            // 
            // progDownload
            // 
            this.progDownload.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right));
            this.progDownload.ForeColor = SystemColors.HighlightText;
            this.progDownload.Location = new Point(18, 15);
            this.progDownload.Name = "progDownload";
            this.progDownload.Size = new Size(272, 23);
            this.progDownload.TabIndex = 1;
            // 
            // labDownloadProgress
            // 
            this.labDownloadProgress.Anchor = ((AnchorStyles)(AnchorStyles.Top | AnchorStyles.Right));
            this.labDownloadProgress.AutoSize = true;
            this.labDownloadProgress.Location = new Point(296, 20);
            this.labDownloadProgress.Name = "labDownloadProgress";
            this.labDownloadProgress.Size = new Size(70, 14);
            this.labDownloadProgress.TabIndex = 4;
            this.labDownloadProgress.Text = "Connecting...";
            // 
            // labCurrentFileWork
            // 
            this.labCurrentFileWork.AutoSize = true;
            this.labCurrentFileWork.Location = new Point(15, 57);
            this.labCurrentFileWork.Name = "labCurrentFileWork";
            this.labCurrentFileWork.Size = new Size(89, 14);
            this.labCurrentFileWork.TabIndex = 6;
            this.labCurrentFileWork.Text = "File Downloading";
            // 
            // UpdateInstallerProgress
            // 
            this.AutoScaleDimensions = new SizeF(6F, 14F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.White;
            this.ClientSize = new Size(381, 82);
            this.Controls.Add(this.labCurrentFileWork);
            this.Controls.Add(this.labDownloadProgress);
            this.Controls.Add(this.progDownload);
            this.Font = new Font("Arial", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.Name = "UpdateInstallerProgress";
            this.Text = "Downloading Update";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Matches UpdateDownloadProgress so it can be passed to Invoke.
        /// </summary>
        private delegate void UpdateDownloadProgressCallback(InstallSoftwareUpdate.DownloadInfo DownloadProgress);
    }
}
