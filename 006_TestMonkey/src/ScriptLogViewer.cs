using System;
using System.Drawing;
using System.Windows.Forms;
using Renmeza.Torridon.StandardModules;

namespace TestMonkey
{
    /// <summary>
    /// Window holding a screen's comms traffic, one line per entry. In event mode each line is also
    /// stored in the controller's log file.
    /// </summary>
    public class ScriptLogViewer : Form
    {
        private InternalController mController;
        private ListBox listLog;

        public bool EventMode;

        public ScriptLogViewer(InternalController Controller)
        {
            mController = Controller;
            listLog = new ListBox();
            listLog.Dock = DockStyle.Fill;
            listLog.HorizontalScrollbar = true;
            Controls.Add(listLog);
            Text = "Comms Log";
            Size = new Size(600, 400);
        }

        public void LogLine(string Text, CommsLogLine_Type Type)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Action<string, CommsLogLine_Type>(LogLine), Text, Type);
                return;
            }
            listLog.Items.Add(Type.ToString() + ": " + Text);
            if (EventMode)
                mController.StoreLogLine(Text, Type);
        }
    }
}
