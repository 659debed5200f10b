/*
 * Runs the device script on a copy of the mux state file in which port 3's source becomes B, then
 * opens that module's mux screen through the selector and checks the colour of each port label on
 * the connection display. The script is killed in a finally block, so it stops even when the UI
 * part fails.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace TestMonkey.Tests
{
    public class MuxTests
    {
        // A mux module opened from the selector draws the connections the stand-in holds
        // (port 3 on B, where the config's demo model has none).
        [Fact]
        public void ScreenShowsTheDeviceConnections()
        {
            // Walks up from the build output until a folder holding stubs/device turns up.
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(root, "stubs", "device"))) root = Path.GetDirectoryName(root);
            string state = Path.Combine(Path.GetTempPath(), "mux-test.state");
            File.WriteAllText(state, File.ReadAllText(Path.Combine(root, "stubs", "device", "mux.state")).Replace("port 3:source=NONE", "port 3:source=B"));
            Process standIn = Process.Start(new ProcessStartInfo("python3", Path.Combine(root, "stubs", "device", "torridon_device.py") +
                " 91:mux,serial=QTL2200-01-00091,mac=02-54-44-22-00-91,kind=" + state) { UseShellExecute = false, RedirectStandardOutput = true });
            // Blocks until the script prints its first line, so the module is listening before the
            // controller scans.
            standIn.StandardOutput.ReadLine();
            try
            {
                BreakerFixture.Ui(() =>
                {
                    InternalController C = BreakerFixture.NewController();
                    C.SelectionScreen.SoftwareChecked = DateTime.Now;
                    MuxMainScreen S = BreakerFixture.Open<MuxMainScreen>(C, "QTL2200-01-00091");
                    MuxConnectionDisplay D = (MuxConnectionDisplay)BreakerFixture.Get(S, "displayConnections");
                    D.Refresh();
                    // The colours stay null until the display has drawn, so Until polls for them.
                    Assert.True(BreakerFixture.Until(() => D.PortTextColors != null));
                    // Ports A, B, 1..8: a solid line takes the input's colour, a one-way (dashed) one its faded colour.
                    Color O = Color.DarkOrange, G = Color.Green, K = Color.Black;
                    // Compared as ARGB values because Color equality also compares names, so
                    // Color.DarkOrange would not equal an unnamed colour with the same value.
                    Assert.Equal(new[] { O, G, O, Color.FromArgb(100, O), Color.FromArgb(100, G), G, K, K, K, K }.Select(X => X.ToArgb()), D.PortTextColors.Select(X => X.ToArgb()));
                    S.Close();
                    C.InternalController_FormClosing(null, null);
                    C.Close();
                });
            }
            finally
            {
                standIn.Kill();
            }
        }
    }
}
