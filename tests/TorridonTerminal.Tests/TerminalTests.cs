/*
 * Drives the terminal program through its real forms against device modules served by a Python
 * script. One StandIn fixture is shared by every test in the collection, and each test runs its
 * body on a single STA thread. That thread is fed through a static queue, and Ui blocks the test
 * thread until the body has run, passing any exception back. The test constructor builds the
 * controller and selector and waits for the first scan to find modules. Private handlers and
 * fields are reached by reflection, and a 100 ms timer answers message boxes, file dialogs and
 * property windows, recording their text in Messages for the assertions.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Renmeza.Controls.TreeGrid;
using Renmeza.Torridon.Devices;
using Renmeza.Torridon.ModuleSelector;
using Xunit;

namespace TorridonTerminal.Tests
{
    /// <summary>
    /// The device stand-in (stubs/device) for the tests: modules on 127.0.0.2-7, and a spare
    /// breaker on 127.0.0.8 that tests stop, kill and restart.
    /// </summary>
    public class StandIn : IDisposable
    {
        /// <summary>
        /// Searched from the current directory first, then from the build output; FindRoot gives
        /// null once it climbs past the filesystem root.
        /// </summary>
        public static readonly string Root = FindRoot(Directory.GetCurrentDirectory()) ?? FindRoot(AppDomain.CurrentDomain.BaseDirectory);
        /// <summary>
        /// Kept as a constant so a test that kills the spare can start the same module again.
        /// </summary>
        public const string SPARE = "8:breaker,serial=QTL2100-01-008,mac=02-54-44-21-00-08";
        private Process mMain;
        /// <summary>
        /// Public and writable because a test replaces it after killing the process, and Dispose
        /// then kills the replacement.
        /// </summary>
        public Process Spare;

        public StandIn()
        {
            // One process serves all six modules; module 5 reports older firmware and module 7
            // sits in an enclosure at position 2.
            mMain = Start("2:breaker 3:mux 4:array 5:breaker,serial=QTL2100-01-00005,mac=02-54-44-21-00-05,firmware=QTL2101-01,3.40 " +
                "6:breaker,serial=QTL2100-01-00006,mac=02-54-44-21-00-06 7:breaker,serial=QTL2100-01-00007,mac=02-54-44-21-00-07,enclosure=QTL1995-01-00001,position=2");
            // The spare runs in its own process, so stopping or killing it leaves the other
            // modules answering.
            Spare = Start(SPARE);
        }

        private static string FindRoot(string Dir)
        {
            return Dir == null || Directory.Exists(Path.Combine(Dir, "stubs", "device")) ? Dir : FindRoot(Path.GetDirectoryName(Dir));
        }

        public static Process Start(string Modules)
        {
            // Output is redirected so the first printed line can be read as the sign that the
            // modules are up.
            Process P = Process.Start(new ProcessStartInfo("python3", Path.Combine(Root, "stubs", "device", "torridon_device.py") + " " + Modules) { UseShellExecute = false, RedirectStandardOutput = true });
            P.StandardOutput.ReadLine();
            return P;
        }

        public static void Signal(Process P, string Sig)
        {
            // Uses the kill command, so STOP freezes the process and CONT resumes it; waiting for
            // kill to exit means the signal has been delivered when this returns.
            Process.Start("kill", "-" + Sig + " " + P.Id).WaitForExit();
        }

        public void Dispose()
        {
            mMain.Kill();
            Spare.Kill();
        }
    }

    /// <summary>
    /// xUnit builds one StandIn for the whole collection and runs the collection's tests one at a
    /// time, so they never share the modules at once.
    /// </summary>
    [CollectionDefinition("StandIn")]
    public class StandInCollection : ICollectionFixture<StandIn> { }

    /// <summary>
    /// Each test starts the program's controller and selector as Program.Main does, on one UI
    /// thread; message boxes and file dialogs are answered by a timer on that thread.
    /// </summary>
    [Collection("StandIn")]
    public class TerminalTests : IDisposable
    {
        /// <summary>
        /// Static so every test uses the same UI thread; Ui adds actions here and the thread runs
        /// them in order.
        /// </summary>
        private static readonly BlockingCollection<Action> Work = new BlockingCollection<Action>();
        private readonly StandIn mStandIn;
        private InternalController C;
        private ModuleSelectorScreen S;
        private List<string> Messages = new List<string>();
        private string DialogFile;
        private System.Windows.Forms.Timer Answer;

        static TerminalTests()
        {
            // The loop never ends on its own; as a background thread it does not keep the test
            // process alive.
            Thread T = new Thread(() => { foreach (Action A in Work.GetConsumingEnumerable()) A(); }) { IsBackground = true };
            // WinForms needs a single-threaded apartment for the clipboard and for file dialogs.
            T.SetApartmentState(ApartmentState.STA);
            T.Start();
        }

        /// <summary>
        /// Everything after the field assignment runs on the UI thread, because the forms must be
        /// created and used on the thread that pumps their messages.
        /// </summary>
        public TerminalTests(StandIn Devices)
        {
            mStandIn = Devices;
            Ui(() =>
            {
                C = new InternalController();
                S = C.SelectionScreen;
                S.ScreenIcon = Properties.Resources.Terminal;
                // Marked as checked today, so the start-up update check calls no server.
                S.SoftwareChecked = DateTime.Now;
                S.Show();
                // A WinForms timer ticks only while this thread pumps messages, which it does
                // inside Until's DoEvents and inside modal loops. That is how it reaches a message
                // box opened from a handler the test has called.
                Answer = new System.Windows.Forms.Timer { Interval = 100 };
                Answer.Tick += AnswerDialogs;
                Answer.Start();
                // Both the first breaker and the spare in its separate process must appear before
                // the test starts, so the first scan has covered both processes.
                Assert.True(Until(() => Row("QTL2100-01-00001") != null && Row("QTL2100-01-008") != null));
            });
        }

        public void Dispose()
        {
            Ui(() =>
            {
                Answer.Dispose();
                // The list is copied first because closing forms changes OpenForms; the selector
                // is left for last.
                foreach (Form F in Application.OpenForms.Cast<Form>().Where(F => F != S).ToList()) F.Close();
                // Some tests already end with the selector closed.
                if (!S.IsDisposed) S.Close();
                C.InternalController_FormClosing(null, null);
                C.Close();
                C.Dispose();
                // A scan still running when the process ends keeps Mono from exiting.
                ((LocateDevices)Get(C, "mDevLocator")).StopScans(true);
            });
        }

        #region Helpers
        private static void Ui(Action A)
        {
            Exception Error = null;
            ManualResetEventSlim Done = new ManualResetEventSlim();
            // Done is set after the catch, so the waiting test thread is released even when the
            // action throws.
            Work.Add(() => { try { A(); } catch (Exception E) { Error = E; } Done.Set(); });
            Done.Wait();
            // Rethrowing through ExceptionDispatchInfo keeps the failing assertion's original
            // stack trace in the test report.
            if (Error != null) ExceptionDispatchInfo.Capture(Error).Throw();
        }

        /// <summary>
        /// Returns true as soon as the condition holds, or false after Seconds (default 20). It
        /// must run on the UI thread, because DoEvents there lets the forms, the scans' callbacks
        /// and the Answer timer run while it waits.
        /// </summary>
        private static bool Until(Func<bool> Condition, int Seconds = 20)
        {
            DateTime End = DateTime.Now.AddSeconds(Seconds);
            while (!Condition())
            {
                if (DateTime.Now > End) return false;
                Application.DoEvents();
                Thread.Sleep(20);
            }
            return true;
        }

        private static object Get(object O, string Name)
        {
            // The loop climbs through base types because GetField with Instance does not return
            // private fields declared in a base class. It returns null if no class in the chain
            // declares the name.
            for (Type T = O.GetType(); T != null; T = T.BaseType)
            {
                FieldInfo F = T.GetField(Name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
                if (F != null) return F.GetValue(O);
            }
            return null;
        }

        private static object Call(object O, string Name, params object[] Args)
        {
            // Finds only non-public instance methods. A wrong name makes GetMethod return null,
            // and the Invoke then throws a NullReferenceException.
            return O.GetType().GetMethod(Name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(O, Args);
        }

        /// <summary>
        /// Runs once per tick over a snapshot of the open forms. Setting DialogResult on a modal
        /// message box closes it, and Yes is picked whenever the box offers it, otherwise OK.
        /// </summary>
        private void AnswerDialogs(object sender, EventArgs e)
        {
            foreach (Form F in Application.OpenForms.Cast<Form>().ToArray())
            {
                if (F.GetType().Name == "MessageBoxForm")
                {
                    Messages.Add((string)Get(F, "msgbox_text"));
                    MessageBoxButtons B = (MessageBoxButtons)Get(F, "msgbox_buttons");
                    F.DialogResult = (B == MessageBoxButtons.YesNo || B == MessageBoxButtons.YesNoCancel) ? DialogResult.Yes : DialogResult.OK;
                }
                else if (F.GetType().Name == "DialogForm" && DialogFile != null)
                {
                    // A file dialog is answered only while DialogFile is set: the path goes into
                    // its name box and its open/save button is clicked.
                    object Dialog = Get(F, "owner");
                    ((Control)Get(Dialog, "fileNameComboBox")).Text = DialogFile;
                    ((Button)Get(Dialog, "openSaveButton")).PerformClick();
                }
                else if (F is DeviceProperties)
                {
                    // Each property row becomes a single message from its first two cells, for
                    // example "Part# QTL2100-01".
                    foreach (DataGridViewRow R in ((DataGridView)Get(F, "listProperties")).Rows) Messages.Add(R.Cells[0].Value + " " + R.Cells[1].Value);
                    F.Close();
                }
            }
        }

        private static IEnumerable<ToolStripItem> MenuItems(MenuStrip Bar)
        {
            // Returns the second-level items, such as Help's Version entry, not the top-level
            // headings.
            return Bar.Items.OfType<ToolStripMenuItem>().SelectMany(I => I.DropDownItems.Cast<ToolStripItem>());
        }

        /// <summary>
        /// Read again on every use, since it is a private field of the selector.
        /// </summary>
        private TreeGridView Grid { get { return (TreeGridView)Get(S, "listPhysicalDevices"); } }

        private TreeGridNode Row(string Serial)
        {
            // The special serial "Enclosure" matches the first enclosure row; rows without a Tag
            // are skipped, and null comes back when nothing matches.
            return Grid.Rows.Cast<DataGridViewRow>().FirstOrDefault(R => R.Tag != null && (((AttachedDevice)R.Tag).IdentityInfo.PrimarySerialNumber == Serial || Serial == "Enclosure" && ((AttachedDevice)R.Tag).IsEnclosure)) as TreeGridNode;
        }

        private AttachedDevice Device(string Serial)
        {
            // If the row never appears, the failure message lists the serials the grid does hold.
            Assert.True(Until(() => Row(Serial) != null), string.Join(",", Grid.Rows.Cast<DataGridViewRow>().Select(R => R.Cells["colPrimarySerial"].Value)));
            return (AttachedDevice)Row(Serial).Tag;
        }

        private TerminalMainScreen Open(string Serial)
        {
            Assert.True(Until(() => Row(Serial) != null));
            // Selection is cleared first so the connect handler sees only this row.
            Grid.ClearSelection();
            Row(Serial).Selected = true;
            Call(S, "bConnect_Click", null, null);
            TerminalMainScreen T = Application.OpenForms.OfType<TerminalMainScreen>().FirstOrDefault(F => F.Device.IdentityInfo.PrimarySerialNumber == Serial);
            Assert.NotNull(T);
            // A prompt ending in ">" means the connection is open and ready for input.
            Assert.True(Until(() => Text(T).EndsWith(">")));
            return T;
        }

        private static string Text(TerminalMainScreen T)
        {
            return ((RichTextBox)Get(T, "rtbTerminal")).Text;
        }

        private static void Type(TerminalMainScreen T, string Line, bool Enter = true)
        {
            // Each character goes through the text box's KeyPress handler, as typed keys would,
            // and the line is submitted by sending '\r' to the form's handler; with Enter false
            // the text is only typed.
            foreach (char Key in Line) Call(T, "rtbTerminal_KeyPress", T, new KeyPressEventArgs(Key));
            if (Enter) Call(T, "TerminalMainScreen_KeyPress", T, new KeyPressEventArgs('\r'));
        }

        private static string Send(string Ip, string Line)
        {
            using (TcpClient Client = new TcpClient(Ip, 9760))
            {
                byte[] Data = Encoding.ASCII.GetBytes(Line + "\r\n"), Reply = new byte[256];
                // Sends the module directly, bypassing the program, a two-byte length prefix, low
                // byte first, then the line with CRLF. For example, "*RST" gives six bytes and the
                // prefix {6, 0}. A single Read of at most 256 bytes is returned as the reply.
                Client.GetStream().Write(new byte[] { (byte)Data.Length, 0 }, 0, 2);
                Client.GetStream().Write(Data, 0, Data.Length);
                return Encoding.ASCII.GetString(Reply, 0, Client.GetStream().Read(Reply, 0, Reply.Length));
            }
        }
        #endregion

        [Fact]
        public void Selector_FindsModulesByBroadcastAndAddress_AndReportsAnAddressWithNothing()
        {
            Ui(() =>
            {
                Assert.NotNull(Row("QTL2200-01-00001"));
                // F5 starts a rescan, which also finds the array module.
                Call(S, "this_KeyDown", S, new KeyEventArgs(Keys.F5));
                Assert.True(Until(() => Row("QTL2400-01-00001") != null));
                // An address search started during a scan would outlive StopScans, and then block on
                // the lock tables that the next test's controller resets.
                Assert.True(Until(() => ((LocateDevices)Get(C, "mDevLocator")).GetStatusOfScan() == ScanStautus.Stopped));
                ((TextBox)Get(S, "tbIpAddress")).Text = "127.0.0.2, 3,9";
                // Of the three addresses in the entry, only the one with no module answering
                // yields a message, and exactly one.
                Call(S, "tbIpAddress_KeyDown", null, new KeyEventArgs(Keys.Return));
                Assert.True(Until(() => Messages.Count > 0));
                Assert.Equal(new[] { "Could not find a Renmeza module at IP Address 127.0.0.9" }, Messages);
            });
        }

        [Fact]
        public void Terminal_OpensFromTheSelector_AndRunsCommands()
        {
            Ui(() =>
            {
                TerminalMainScreen T = Open("QTL2100-01-00001");
                Assert.Contains("Connection Open", Text(T));
                Type(T, "*IDN?");
                Assert.True(Until(() => Text(T).Contains("Part#: QTL2100-01\n")));
                Type(T, "# note");
                // A comment line shows twice before the next prompt.
                Assert.True(Until(() => Text(T).EndsWith("# note\n# note\n>")));
                Type(T, "");
                // An empty line is answered with OK after blank lines.
                Assert.True(Until(() => Text(T).EndsWith("\n\n\nOK\n>")));
            });
        }

        [Fact]
        public void Terminal_HistoryAndClipboard()
        {
            Ui(() =>
            {
                TerminalMainScreen T = Open("QTL2100-01-00001");
                Type(T, "*SERIAL?");
                Type(T, "*IDN?");
                Until(() => Text(T).EndsWith("QTL2102,1.3\n>"));
                // A tab typed without Enter must not disturb history recall.
                Type(T, "\t", false);
                // Up recalls the older command and Down the newer one.
                Call(T, "rtbTerminal_KeyDown", T, new KeyEventArgs(Keys.Up));
                Assert.EndsWith(">*SERIAL?", Text(T));
                Call(T, "rtbTerminal_KeyDown", T, new KeyEventArgs(Keys.Down));
                Assert.EndsWith(">*IDN?", Text(T));
                RichTextBox Box = (RichTextBox)Get(T, "rtbTerminal");
                Box.Select(Box.Text.IndexOf("QTL2102"), 7);
                Call(T, "TerminalMainScreen_KeyDown", T, new KeyEventArgs(Keys.Control | Keys.C));
                Assert.Equal("QTL2102", Clipboard.GetText());
                // Only the text before the first line break is pasted, so ">*IDN?" becomes
                // ">*IDN?x".
                Clipboard.SetText("x\r\nsecond line");
                Call(T, "TerminalMainScreen_KeyDown", T, new KeyEventArgs(Keys.Control | Keys.V));
                Assert.EndsWith(">*IDN?x", Text(T));
            });
        }

        [Fact]
        public void ChangeDevice_ReturnsToTheSelector_AndExitSavesFullScreen()
        {
            Ui(() =>
            {
                TerminalMainScreen T = Open("QTL2100-01-00001");
                // Change Device disposes the terminal and shows the selector again.
                Call(T, "tsmiChangeDevice_Click", null, null);
                Assert.True(Until(() => T.IsDisposed) && S.Visible);
                T = Open("QTL2200-01-00001");
                // Without a window manager the window stays normal-sized, which Exit saves.
                Properties.Settings.Default.IsFullScreen = true;
                Call(T, "tsmiExit_Click", null, null);
                Assert.False(Properties.Settings.Default.IsFullScreen);
                // Exit closes the selector as well, which Dispose then allows for.
                Assert.True(S.IsDisposed);
            });
        }

        [Fact]
        public void Settings_AreSaved_AndTheNextScanUsesThem()
        {
            Ui(() =>
            {
                // Each pass turns TCP and UDP broadcast off, then on again (also when a check fails).
                Action<bool> Toggle = On =>
                {
                    // Each pass opens the settings screen through the controller's own button
                    // handler.
                    Call(C, "cmdSettings_Click");
                    SettingsScreen Settings = (SettingsScreen)Get(C, "mOpenSettingsScreen");
                    DataGridView Types = (DataGridView)Get(Settings, "listConnectionTypes");
                    Assert.True(Types.Columns[0].Width + Types.Columns[1].Width <= Types.ClientSize.Width);
                    int Tcp = Types.Rows.Cast<DataGridViewRow>().First(R => (string)R.Cells[0].Value == "TCP").Index;
                    // Clicking the TCP row's second cell flips TCP, so two passes return it to on.
                    Call(Settings, "listConnectionTypes_CellContentClick", null, new DataGridViewCellEventArgs(1, Tcp));
                    ((CheckBox)Get(Settings, "cbUdpBroadcastAllowed")).Checked = On;
                    Call(Settings, "bSave_Click", null, null);
                    Settings.Close();
                    // TCP and UDP broadcast must both match On, and the selector's allowed
                    // connection types must follow the same setting.
                    Assert.Equal(On, SettingsScreen.TcpEnabled && SettingsScreen.UdpBroadcastEnabled);
                    Assert.Equal(On, S.ConnectionsAllowed.Contains(EnumeratedDeviceTarget.CommsType.Tcp));
                    Assert.True(Until(() => (Row("QTL2100-01-00001") != null) == On));
                };
                // The settings are static and shared by later tests, so the second pass runs in
                // finally to turn them on again.
                try { Toggle(false); }
                finally { Toggle(true); }
            });
        }

        [Fact]
        public void RowActions_Properties_Favourite_Columns_AndArrayExpansion()
        {
            Ui(() =>
            {
                // The timer closes the properties window and turns its rows into messages.
                Row("QTL2100-01-00001").Selected = true;
                Call(S, "listPhysicalDevices_Properties_Click", null, null);
                Assert.Contains("Part# QTL2100-01", Messages);
                Assert.Contains("IP Address 127.0.0.2", Messages);

                // The alias editor takes serials of the form QTLXXXX-XX-XXX, as the spare's.
                Call(C, "ShowAliasSettings", "QTL2100-01-008");
                SettingsScreen Aliases = (SettingsScreen)Get(C, "mOpenSettingsScreen");
                Assert.Contains(((DataGridView)Get(Aliases, "listAliasSettings")).Rows.Cast<DataGridViewRow>(), R => (string)R.Cells[0].Value == "QTL2100-01-008");
                Aliases.Close();
                Assert.True(Until(() => Row("QTL2200-01-00001") != null));

                // The first click on the favourite cell adds the module to the favourites and the
                // second removes it.
                int Favourite = Grid.Columns["colFavourite"].Index;
                Call(S, "listDevices_CellClick", null, new DataGridViewCellEventArgs(Favourite, Row("QTL2200-01-00001").Index));
                Assert.True(SettingsScreen.FavouriteModules.ContainsKey("QTL2200-01-00001"));
                Call(S, "listDevices_CellClick", null, new DataGridViewCellEventArgs(Favourite, Row("QTL2200-01-00001").Index));
                Assert.False(SettingsScreen.FavouriteModules.ContainsKey("QTL2200-01-00001"));

                bool Shown = Grid.Columns["colFirmware"].Visible;
                // The handler reads the item's Checked state; passing the current visibility flips
                // the column, and the second call restores it.
                Call(S, "tsmiColumn_Clicked", new ToolStripMenuItem { Name = "colFirmware", Checked = Shown }, null);
                Assert.NotEqual(Shown, Grid.Columns["colFirmware"].Visible);
                Call(S, "tsmiColumn_Clicked", new ToolStripMenuItem { Name = "colFirmware", Checked = !Shown }, null);

                // Expanding the array row scans its children, which appear as rows of their own.
                Row("QTL2400-01-00001").Expand();
                Assert.True(Until(() => Row("QTL2100-01-00011") != null && Row("QTL2300-01-00012") != null));
                // No "already being scanned" box may have been answered during any of these steps.
                Assert.Empty(Messages.Where(M => M.Contains("already being scanned")));
            });
        }

        [Fact]
        public void LostDevice_IsReported_AndReconnects()
        {
            Ui(() =>
            {
                TerminalMainScreen T = Open("QTL2100-01-008");
                // Waiting for exit makes sure the next command finds the port closed.
                mStandIn.Spare.Kill();
                mStandIn.Spare.WaitForExit();
                // Up to three commands are sent, since the loss may show only after a later one.
                for (int i = 0; i < 3 && !Text(T).Contains("Device connection lost"); i++) Type(T, "version");
                Assert.Contains("Device connection lost", Text(T));
                // The same module spec is started again, so the next command reconnects to the
                // same serial.
                mStandIn.Spare = StandIn.Start(StandIn.SPARE);
                Type(T, "*SERIAL?");
                Assert.Contains("Reconnection Success - Sending command", Text(T));
                Assert.True(Until(() => Text(T).EndsWith("QTL2100-01-008\n>")));
            });
        }

        [Fact]
        public void ScriptViewer_LoadsStepsRunsAndSaves()
        {
            // Saved is a separate path, so the saved copy can be compared with the loaded script.
            string Script = Path.GetTempFileName(), Saved = Script + ".txt";
            File.WriteAllText(Script, "# script\n*SERIAL?\nsource 1:delay 200uS\nsource 1:delay?\n");
            Ui(() =>
            {
                TerminalMainScreen T = Open("QTL2100-01-00001");
                Assert.Equal(new[] { "File", "Tools", "Help" }, ((MenuStrip)Get(T, "menuStrip1")).Items.Cast<ToolStripItem>().Select(I => I.Text.Replace("&", "")));
                // The Script Viewer entry sits under one of the three top-level menus.
                MenuItems((MenuStrip)Get(T, "menuStrip1")).First(I => I.Text == "Script Viewer").PerformClick();
                ScriptExecuter X = Application.OpenForms.OfType<ScriptExecuter>().Single();
                RichTextBox Log = (RichTextBox)Get(X, "rtbLog");
                // With DialogFile set, the timer answers the open dialog with this path.
                DialogFile = Script;
                Call(X, "cmdLoad_Click", null, null);
                Assert.Equal("source 1:delay?", ((RichTextBox)Get(X, "rtbScript")).Lines[3]);
                // Two steps run the comment line and *SERIAL?, and the log shows each line
                // followed by any reply.
                Call(X, "bStep_Click", null, null);
                Call(X, "bStep_Click", null, null);
                Assert.Equal("# script\n*SERIAL?\nQTL2100-01-00001\n", Log.Text.Replace("\r", ""));
                // Run carries on from the third line to the end of the script.
                Call(X, "bRun_Click", null, null);
                Assert.True(Until(() => Log.Text.Replace("\r", "").EndsWith("source 1:delay?\n200uS\n")));
                // Stopping must leave the terminal enabled again.
                Call(X, "bStop_Click", null, null);
                Assert.True(T.Enabled);
                DialogFile = Saved;
                Call(X, "cmdSave_Click", null, null);
                Assert.True(Until(() => File.Exists(Saved)));
                // The saved file uses CRLF endings plus one more CRLF: the four-line script saves
                // as four CRLF-ended lines and an empty one.
                Assert.Equal(File.ReadAllText(Script).Replace("\n", "\r\n") + "\r\n", File.ReadAllText(Saved));
            });
            // Runs only after the UI work has returned.
            File.Delete(Script);
            File.Delete(Saved);
        }

        [Fact]
        public void HelpVersion_FromTheSelectorMenu_ShowsTheVersion()
        {
            Ui(() =>
            {
                MenuStrip Bar = (MenuStrip)Get(S, "msToolbar");
                // Every top-level menu must be visible before the version entry is used.
                Assert.All(Bar.Items.Cast<ToolStripItem>(), I => Assert.True(I.Visible));
                MenuItems(Bar).First(I => I.Name == "cmdShowVersion").PerformClick();
                // Exactly one message box is expected, and it opens with "Version: ".
                Assert.StartsWith("Version: ", Messages.Single());
            });
        }

        [Theory]
        [InlineData("QTL2100-01-00005", "The selected device has old firmware, please update to v3.5 or higher")]
        [InlineData("Enclosure", "Enclosures cannot be connected to, please select one of its child devices to connect to")]
        [InlineData("QTL2100-01-00006", "This device is in Bootloader Mode,\nPlease take it out of Bootloader mode in order to connect to it via Terminal")]
        public void Gates_RefuseWithTheirMessages(string Serial, string Message)
        {
            Ui(() =>
            {
                AttachedDevice D = Device(Serial);
                // Only module 6 needs setup: it is put into bootloader mode directly, then
                // identified again so the program sees the new mode.
                if (Serial.EndsWith("6"))
                {
                    Send("127.0.0.6", "conf:mode boot");
                    Assert.True(((LocateDevices)Get(C, "mDevLocator")).IdentifyTerminalDevice(D, true));
                }
                // Connecting goes straight through the controller, not the selector, and must
                // refuse with exactly one message and open no terminal.
                C.PhysicalDeviceSelected(D, EnumeratedDeviceTarget.CommsType.Tcp);
                Assert.StartsWith(Message, Messages.Single());
                Assert.Empty(Application.OpenForms.OfType<TerminalMainScreen>());
                // The reset takes module 6 out of bootloader mode for the tests that follow.
                if (Serial.EndsWith("6")) Send("127.0.0.6", "*RST");
            });
        }

        [Fact]
        public void Gate_RefusesAConnectionTypeTheSettingsDisallow()
        {
            Ui(() =>
            {
                AttachedDevice D = Device("QTL2100-01-00001");
                // A value of -1 disallows a type; the selector reloads its list so the refusal
                // uses these preferences.
                SettingsScreen.ConnectionPreferences = new System.Collections.Specialized.StringCollection { "USB=0", "Serial=1", "TCP=-1", "ReST=-1", "Telnet=-1" };
                S.LoadPhysicalDeviceList();
                C.PhysicalDeviceSelected(D, EnumeratedDeviceTarget.CommsType.Tcp);
                // The preferences are restored before the assertion, so a failing assertion leaves
                // TCP allowed for later tests.
                SettingsScreen.ConnectionPreferences = new System.Collections.Specialized.StringCollection { "USB=0", "Serial=1", "TCP=2", "ReST=3", "Telnet=4" };
                Assert.StartsWith("User Settings do not allow TCP connections", Messages.Single());
            });
        }

        [Fact]
        public void Command_WithNoReply_PrintsTheTimeoutMessage()
        {
            Ui(() =>
            {
                TerminalMainScreen T = Open("QTL2100-01-008");
                // SIGSTOP freezes the spare, so the command gets no reply, and CONT in finally
                // resumes it even when typing throws.
                StandIn.Signal(mStandIn.Spare, "STOP");
                try { Type(T, "version"); }
                finally { StandIn.Signal(mStandIn.Spare, "CONT"); }
                Assert.EndsWith("Failed to send command: version\n>", Text(T));
            });
        }
    }
}
