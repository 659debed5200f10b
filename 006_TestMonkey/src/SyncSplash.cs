using System.Drawing;
using System.Windows.Forms;

namespace TestMonkey
{
    /// <summary>
    /// Small borderless notice shown, centred on the given point, while a screen syncs with its module.
    /// </summary>
    public class SyncSplash : Form
    {
        public SyncSplash(Point Centre)
        {
            FormBorderStyle = FormBorderStyle.FixedSingle;
            ControlBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            Size = new Size(260, 70);
            Location = new Point(Centre.X - Width / 2, Centre.Y - Height / 2);
            Controls.Add(new Label() { Text = "Synchronising with module, please wait...", Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter });
        }
    }
}
