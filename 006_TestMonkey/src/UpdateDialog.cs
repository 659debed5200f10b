using System.Drawing;
using System.Windows.Forms;

namespace TestMonkey
{
    /// <summary>
    /// Window showing AutoUpdate.DownloadUpdateFiles at work: the file being fetched and its
    /// percentage, then the folder it was saved to or the download error.
    /// </summary>
    public class UpdateDialog : Form
    {
        private Label labProgress;

        public UpdateDialog()
        {
            labProgress = new Label() { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter };
            Controls.Add(labProgress);
            Text = "Downloading Update";
            Size = new Size(360, 100);
        }

        internal void SetProgress(AutoUpdate.FileDownloadProgress Progress)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new MethodInvoker(() => SetProgress(Progress)));
                return;
            }
            if (Progress.Error != null)
                labProgress.Text = "Download failed: " + Progress.Error;
            else if (Progress.UpdatePath != null)
                labProgress.Text = "Downloaded to " + Progress.UpdatePath;
            else
                labProgress.Text = Progress.FileName + " (" + Progress.FileNum + " of " + Progress.FileCount + "): " + (Progress.Progress < 0 ? "?" : Progress.Progress + "%");
            Application.DoEvents();
        }
    }
}
