/*
 * Tests the module selector's toolbar and connect jobs through InternalController on
 * BreakerFixture's UI thread. Run can start the Python device script with module specs, builds a
 * controller, and runs a 100 ms timer that answers each modal form. File dialogs get sDialogFile
 * and Open; other modal forms have their message text recorded and are answered Yes. After the
 * body, Run closes the other forms, runs the controller's closing handler, closes and disposes it,
 * and then kills the script. Private members are reached by reflection through BreakerFixture.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Renmeza.Controls.TreeGrid;
using Renmeza.Torridon.Devices;
using Renmeza.Torridon.ModuleSelector;
using Xunit;

namespace TestMonkey.Tests
{
    /// <summary>
    /// The selector's jobs through InternalController as Program starts it, on BreakerFixture's UI
    /// thread; a timer answers each dialog (Yes, or the file in sDialogFile) and records its text.
    /// </summary>
    public class ControllerJobTests
    {
        /// <summary>
        /// Static so that the timer handler can read the file path a test sets before it clicks
        /// Import.
        /// </summary>
        static string sDialogFile;
        /// <summary>
        /// Static so that the disconnect test can replace it with a restarted script that Run's
        /// finally still kills.
        /// </summary>
        static Process sStandIn;

        static object G(object O, string Name) { return BreakerFixture.Get(O, Name); }

        static Process StandIn(string Specs)
        {
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(root, "stubs", "device"))) root = Path.GetDirectoryName(root);
            // Specs is a space-separated list of module specs passed straight to the script.
            Process P = Process.Start(new ProcessStartInfo("python3", Path.Combine(root, "stubs", "device", "torridon_device.py") + " " + Specs) { UseShellExecute = false, RedirectStandardOutput = true });
            P.StandardOutput.ReadLine();
            return P;
        }

        static void Run(string Specs, Action<InternalController, List<string>> Body)
        {
            // With null specs no script is started, for tests that need no devices.
            sStandIn = Specs == null ? null : StandIn(Specs);
            try
            {
                BreakerFixture.Ui(() =>
                {
                    InternalController C = BreakerFixture.NewController();
                    List<string> messages = new List<string>();
                    Timer T = new Timer { Interval = 100 };
                    T.Tick += (o, e) =>
                    {
                        // Copied with ToArray because answering a dialog changes OpenForms during
                        // the loop.
                        foreach (Form F in Application.OpenForms.Cast<Form>().Where(F => F.Modal).ToArray())
                        {
                            // A file dialog's form: its owner object holds the file-name box and
                            // the Open button, which get sDialogFile and a click.
                            if (F.GetType().Name == "DialogForm")
                            {
                                ((Control)G(G(F, "owner"), "fileNameComboBox")).Text = sDialogFile;
                                ((Button)G(G(F, "owner"), "openSaveButton")).PerformClick();
                                // File dialogs add no entry to messages.
                                continue;
                            }
                            messages.Add((string)G(F, "msgbox_text"));
                            // Yes closes the modal form, so the timer records each message only
                            // once.
                            F.DialogResult = DialogResult.Yes;
                        }
                    };
                    T.Start();
                    try
                    {
                        C.SelectionScreen.SoftwareChecked = DateTime.Now;
                        Body(C, messages);
                    }
                    finally
                    {
                        T.Dispose();
                        // Closes every other form before the controller, then calls its closing
                        // handler directly with null arguments, because Close alone is not relied
                        // on here.
                        foreach (Form F in Application.OpenForms.Cast<Form>().Where(F => F != C).ToList()) F.Close();
                        C.InternalController_FormClosing(null, null);
                        C.Close();
                        C.mNotifyApp.Dispose();
                    }
                });
            }
            finally
            {
                // This may be the replacement script from the disconnect test.
                if (sStandIn != null && !sStandIn.HasExited) sStandIn.Kill();
            }
        }

        static void Open(InternalController C, string Serial)
        {
            C.SelectionScreen.Show();
            TreeGridView grid = (TreeGridView)G(C.SelectionScreen, "listPhysicalDevices");
            // Matches rows whose tag is an AttachedDevice with the given primary serial; the wait
            // lets the device scan list it.
            Func<DataGridViewRow> row = () => grid.Rows.Cast<DataGridViewRow>().FirstOrDefault(R => R.Tag is AttachedDevice && ((AttachedDevice)R.Tag).IdentityInfo.PrimarySerialNumber == Serial);
            Assert.True(BreakerFixture.Until(() => row() != null));
            // Clears any earlier selection so that only this row is connected.
            grid.ClearSelection();
            row().Selected = true;
            BreakerFixture.Call(C.SelectionScreen, "bConnect_Click", null, null);
        }

        static void Click(InternalController C, string Item)
        {
            ToolStripItem item = (ToolStripItem)G(C, Item);
            // Calls the private toolbar handler with the item's owner as the sender, as a menu
            // click would.
            BreakerFixture.Call(C, "MsToolbar_ItemClicked", item.OwnerItem, new ToolStripItemClickedEventArgs(item));
        }

        // Old firmware and a PoE/LAN controller's firmware are refused with their messages.
        [Fact]
        public void GatesRefuseOldFirmwareAndLanController() => Run(
            "101:breaker,serial=QTL2100-01-00101,mac=02-54-44-21-01-01,firmware=QTL2101-01,3.10 " +
            "102:breaker,serial=QTL2100-01-00102,mac=02-54-44-21-01-02,firmware=QTL1580-01,4.10", (C, M) =>
        {
            Open(C, "QTL2100-01-00101");
            Open(C, "QTL2100-01-00102");
            // Compares the first line of each recorded message; neither attempt opens a main
            // screen.
            Assert.Equal(new[] { "The selected device has old firmware, please update to v3.5 or higher", "You selected a PoE/LAN controller, not the actual module.  Please select a valid Torridon module." }, M.Select(S => S.Split('\n')[0]));
            Assert.Empty(Application.OpenForms.OfType<AbstractMainScreen>());
        });

        // An imported config lands in the application-data folder and its part joins the demo list.
        [Fact]
        public void ImportConfigAddsADemoDevice() => Run(null, (C, M) =>
        {
            // The import copies into the CommonAppDataPath folder, where copy expects the file.
            string root = AppDomain.CurrentDomain.BaseDirectory, copy = Path.Combine(Application.CommonAppDataPath, "imported.qfg");
            sDialogFile = Path.Combine(Path.GetTempPath(), "imported.qfg");
            // The mux config with its part QTL2200-01 replaced by two part numbers.
            File.WriteAllText(sDialogFile, File.ReadAllText(Path.Combine(root, "Config", "TorridonMux.qfg")).Replace("QTL2200-01", "QTL2290-01,QTL2291-01"));
            // Deleted first so that File.Exists afterwards proves the import wrote it.
            File.Delete(copy);
            try
            {
                Click(C, "cmdImportConfig");
                // Single also checks that the import produced no other message.
                Assert.Equal("1 Config files were successfully added", M.Single());
                Assert.True(File.Exists(copy));
                // Each part number the config lists gets its own demo entry.
                IEnumerable<string> parts = ((DataGridView)G(C.SelectionScreen, "listDemoDevices")).Rows.Cast<DataGridViewRow>().Select(R => ((AttachedDemoDevice)R.Tag).PartNumber);
                // Demo entries carry the part without its -01 suffix.
                Assert.Contains("QTL2290", parts);
                Assert.Contains("QTL2291", parts);
            }
            finally
            {
                File.Delete(copy);
                File.Delete(sDialogFile);
            }
        });

        // Advanced View toggles, Version and Debug log report, Settings opens once.
        [Fact]
        public void AdvancedViewVersionDebugLogSettings() => Run(null, (C, M) =>
        {
            // The starting mode is read first, so the test holds whatever mode the controller
            // starts in.
            bool advanced = (bool)G(C, "mAdvancedMode");
            Click(C, "cmdAdvancedView");
            Assert.Equal(!advanced, ((ToolStripMenuItem)G(C, "menuAdvancedView")).Checked);
            Click(C, "cmdAdvancedView");
            // A second click restores the original mode.
            Assert.Equal(advanced, (bool)G(C, "mAdvancedMode"));
            Click(C, "cmdShowVersion");
            Click(C, "cmdShowDebugLog");
            // Messages arrive in click order: the version, then text ending with the debug log
            // path.
            Assert.Equal("Version: " + typeof(InternalController).Assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>().InformationalVersion, M[0]);
            Assert.EndsWith((string)G(C, "mDebugLogPath"), M[1]);
            Click(C, "cmdSettings");
            // Settings opens as a normal form; trying again from the menu gives the third message
            // instead.
            Assert.Single(Application.OpenForms.OfType<SettingsScreen>());
            Click(C, "menuSettings");
            Assert.StartsWith("A Settings screen is already open", M[2]);
        });

        // With no Utils folder beside the program, Terminal and Updater report the missing file.
        [Fact]
        public void TerminalAndUpdaterReportTheMissingProgram() => Run(null, (C, M) =>
        {
            // Utils is looked for beside the selector's assembly; the test output has no such
            // folder.
            string utils = Path.Combine(Path.GetDirectoryName(typeof(InternalController).Assembly.Location), "Utils");
            Click(C, "cmdOpenTerminal");
            Click(C, "cmdOpenUpdater");
            Assert.Equal(new[] { "Could not find " + Path.Combine(utils, "Torridon Terminal.exe"), "Could not find " + Path.Combine(utils, "Torridon Updater.exe") }, M.Select(S => S.Split('\n')[0]));
        });

        // A device given on the command line opens its screen when the selector starts.
        [Fact]
        public void CommandLineDeviceOpensDirectly() => Run("103:breaker,serial=QTL2100-01-00103,mac=02-54-44-21-01-03", (C, M) =>
        {
            BreakerFixture.Call(C, "parseCommandLineArgs", new object[] { new[] { "TestMonkey.exe", "ip=127.0.0.103" } });
            C.SelectionScreen.Show();
            Assert.Single(Application.OpenForms.OfType<BreakerMainScreen>(), S => S.Module.Device.IdentityInfo.PrimarySerialNumber == "QTL2100-01-00103");
            // No messages were recorded, so the connect passed without any refusal.
            Assert.Empty(M);
        });

        // The stand-in stops, the disconnect dialog comes up; Reconnect after its restart goes live again.
        const string Spec104 = "104:breaker,serial=QTL2100-01-00104,mac=02-54-44-21-01-04";

        [Fact]
        public void DisconnectDialogReconnects() => Run(Spec104, (C, M) =>
        {
            Open(C, "QTL2100-01-00104");
            BreakerMainScreen S = Application.OpenForms.OfType<BreakerMainScreen>().Single();
            // Killing the script makes the open module go silent, which brings up the disconnect
            // box.
            sStandIn.Kill();
            sStandIn.WaitForExit();
            Func<Form> box = () => Application.OpenForms.OfType<ModuleDiconnectedMessageBox>().FirstOrDefault();
            Assert.True(BreakerFixture.Until(() => box() != null));
            // Restarted with the same spec before Reconnect is clicked, and stored in sStandIn so
            // that Run kills it.
            sStandIn = StandIn(Spec104);
            ((Button)G(box(), "bReconnect")).PerformClick();
            Assert.True(BreakerFixture.Until(() => M.Contains("The Module has reconnected")));
            Assert.True((bool)G(S, "mConnected"));
            // A live reply to run:pow? shows commands flow again over the new connection.
            Assert.Equal("up", S.Module.Device.ExecuteTerminalCommand("run:pow?").TerminalResponse[0]);
        });
    }
}
