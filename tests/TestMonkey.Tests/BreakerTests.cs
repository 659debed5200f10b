/*
 * Runs TestMonkey's breaker screens against a Python device script that serves two breakers, with
 * all UI work on one STA thread fed from a queue. BreakerFixture writes a state file for each
 * device, starts the script and waits for its first output line. Then, on the UI thread, it
 * creates the controller, starts a 100 ms timer that answers modal dialogs and records their text,
 * and opens both screens through the selector. Each test body goes through Ui, which blocks the
 * test thread until the queued action ends and rethrows any exception from it. Get and Call reach
 * private fields and methods by reflection, and Until pumps messages while it polls.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using Renmeza.Controls.TreeGrid;
using Renmeza.Torridon.Controls;
using Renmeza.Torridon.Devices;
using Renmeza.Torridon.Helpers;
using Renmeza.Torridon.ModuleSelector;
using Renmeza.Torridon.StandardModules;
using Xunit;

namespace TestMonkey.Tests
{
    /// <summary>
    /// TestMonkey started as Program.Main starts it, on one UI thread, with the device stand-in playing
    /// two breakers: 127.0.0.71 (refuses "source 2:delay 900uS") and 127.0.0.72 (self-test FAIL, refuses
    /// "run:pow up" with 0x41). Both are opened from the selector; a timer answers dialogs.
    /// </summary>
    public class BreakerFixture : IDisposable
    {
        /// <summary>
        /// Actions queued by Ui and run in order by the single UI thread started in the static
        /// constructor.
        /// </summary>
        static readonly BlockingCollection<Action> Work = new BlockingCollection<Action>();
        /// <summary>
        /// One temp folder holds the device state files and every file the tests save or load
        /// through dialogs.
        /// </summary>
        public static readonly string Dir = Path.Combine(Path.GetTempPath(), "testmonkey-breaker");
        readonly Process mStandIn;
        InternalController C;
        /// <summary>
        /// A WinForms timer ticks on the thread that created it, so AnswerDialogs runs on the UI
        /// thread and can reach forms; it still ticks while a modal dialog runs its own message
        /// loop.
        /// </summary>
        System.Windows.Forms.Timer mAnswer;
        public BreakerMainScreen A, B;
        /// <summary>
        /// Messages collects the text of each answered message box. OpenMessages is a copy taken
        /// once both screens are open, because each test's constructor clears Messages.
        /// </summary>
        public List<string> Messages = new List<string>(), OpenMessages;
        /// <summary>
        /// While this is non-null, any file dialog that appears is filled in with this path and
        /// confirmed.
        /// </summary>
        public string DialogFile;

        static BreakerFixture()
        {
            // WinForms forms and common dialogs need an STA thread. GetConsumingEnumerable blocks
            // until work arrives, and IsBackground keeps this thread from holding the test process
            // open.
            Thread T = new Thread(() => { foreach (Action W in Work.GetConsumingEnumerable()) W(); }) { IsBackground = true };
            // The apartment state has to be set before Start.
            T.SetApartmentState(ApartmentState.STA);
            T.Start();
        }

        public BreakerFixture()
        {
            // Walks up from the test binaries' folder until a folder with stubs/device is found.
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(root, "stubs", "device"))) root = Path.GetDirectoryName(root);
            string state = File.ReadAllText(Path.Combine(root, "stubs", "device", "breaker.state"));
            Directory.CreateDirectory(Dir);
            // Device .71 gets the base state plus a line that makes "source 2:delay 900uS" fail;
            // RefusedSetIsReadBack relies on this.
            File.WriteAllText(Path.Combine(Dir, "a.state"), state + "\nsource 2:delay 900uS=FAIL: 0x21 Value out of range\n");
            // Device .72 gets a failing self-test reply and a 0x41 failure for "run:pow up"; the
            // self-test and Load tests rely on this.
            File.WriteAllText(Path.Combine(Dir, "b.state"), state.Replace("test=OK", "test=FAIL: 0x31 ADC range") + "\nrun:pow up=FAIL: 0x41 Already powered\n");
            // One argument per device: a number, the kind, a serial, a MAC and the state file
            // path. Open later finds each device by that serial.
            mStandIn = Process.Start(new ProcessStartInfo("python3", Path.Combine(root, "stubs", "device", "torridon_device.py") +
                " 71:breaker,serial=QTL2100-01-00071,mac=02-54-44-21-00-71,kind=" + Path.Combine(Dir, "a.state") +
                " 72:breaker,serial=QTL2100-01-00072,mac=02-54-44-21-00-72,kind=" + Path.Combine(Dir, "b.state")) { UseShellExecute = false, RedirectStandardOutput = true });
            // Waits for the script's first output line before the controller starts. The content
            // of the line is not checked.
            mStandIn.StandardOutput.ReadLine();
            Ui(() =>
            {
                C = NewController();
                C.SelectionScreen.SoftwareChecked = DateTime.Now;
                C.SelectionScreen.Show();
                // The timer is created inside Ui so that it belongs to the UI thread's message
                // loop.
                mAnswer = new System.Windows.Forms.Timer { Interval = 100 };
                mAnswer.Tick += AnswerDialogs;
                mAnswer.Start();
                // A opens first, then B. Dialogs raised while they open, such as B's self-test
                // report, land in Messages.
                A = Open<BreakerMainScreen>(C, "QTL2100-01-00071");
                B = Open<BreakerMainScreen>(C, "QTL2100-01-00072");
                OpenMessages = Messages.ToList();
            });
        }

        /// <summary>Connects to a device from C's selector, as a user's Connect does, and returns its screen.</summary>
        public static T Open<T>(InternalController C, string Serial) where T : AbstractMainScreen
        {
            // Shows the selector so that its device grid is filled and its Connect handler works
            // as it does for a user.
            C.SelectionScreen.Show();
            TreeGridView grid = (TreeGridView)Get(C.SelectionScreen, "listPhysicalDevices");
            // A delegate rather than a row, so that each call searches the grid again; the rows
            // may change while devices are being found.
            Func<DataGridViewRow> row = () => grid.Rows.Cast<DataGridViewRow>().FirstOrDefault(R => R.Tag is AttachedDevice && ((AttachedDevice)R.Tag).IdentityInfo.PrimarySerialNumber == Serial);
            // Until pumps messages for up to 30 s until a row carrying an AttachedDevice with this
            // serial appears.
            Assert.True(Until(() => row() != null));
            // Clears the selection so that only the target row is selected when Connect runs.
            grid.ClearSelection();
            row().Selected = true;
            // Calls the private click handler directly, with a null sender and null event args.
            Call(C.SelectionScreen, "bConnect_Click", null, null);
            // Single throws unless exactly one open screen of type T has this serial, which keeps
            // A and B apart.
            return Application.OpenForms.OfType<T>().Single(S => S.Module.Device.IdentityInfo.PrimarySerialNumber == Serial);
        }

        void AnswerDialogs(object sender, EventArgs e)
        {
            // ToArray takes a copy first, because setting DialogResult closes forms and changes
            // OpenForms.
            foreach (Form F in Application.OpenForms.Cast<Form>().Where(F => F.Modal).ToArray())
            {
                // Forms are recognised by type name. A file dialog is filled only while DialogFile
                // is set.
                if (F.GetType().Name == "DialogForm" && DialogFile != null)
                {
                    // Fills the dialog's file name box through the private owner field, then
                    // clicks its open/save button.
                    object dialog = Get(F, "owner");
                    ((Control)Get(dialog, "fileNameComboBox")).Text = DialogFile;
                    ((Button)Get(dialog, "openSaveButton")).PerformClick();
                    continue;
                }
                // LoadModuleStateMessageBox keeps its text in a label; other message boxes keep it
                // in the msgbox_text field.
                Messages.Add(F.GetType().Name == "LoadModuleStateMessageBox" ? ((Label)Get(F, "labMessage")).Text : (string)Get(F, "msgbox_text"));
                // Setting DialogResult ends the modal loop, so the code that showed the dialog
                // carries on as if OK had been pressed.
                F.DialogResult = DialogResult.OK;
            }
        }

        public void Dispose()
        {
            Ui(() =>
            {
                // The timer goes first so that no tick answers dialogs during shutdown.
                mAnswer.Dispose();
                // Iterates over a ToList copy, because closing a form removes it from OpenForms.
                foreach (Form F in Application.OpenForms.Cast<Form>().ToList()) F.Close();
                // Runs the controller's closing handler directly with null arguments before Close.
                C.InternalController_FormClosing(null, null);
                C.Close();
                C.mNotifyApp.Dispose(); // shown by a FAIL reply; left to its finalizer it hangs the runner
            });
            // The script process is killed only after the UI cleanup has finished.
            mStandIn.Kill();
        }

        /// <summary>
        /// Static, so every caller of NewController shares the one-second spacing; PowerFixture
        /// uses it too.
        /// </summary>
        static string sLastStart;

        /// <summary>
        /// Each InternalController opens a debug log named after the second it starts in; a second one
        /// started in the same second can't open that file and waits on a message box, so starts are
        /// kept a second apart.
        /// </summary>
        public static InternalController NewController()
        {
            while (DateTime.Now.ToString("HH-mm-ss") == sLastStart) Thread.Sleep(50);
            // Example: if the last start was at 10-15-03 and it is now 10:15:03.4, the loop sleeps
            // until 10-15-04.
            InternalController C = new InternalController();
            // Recorded after construction, so the next start waits until the second in which this
            // one finished has passed.
            sLastStart = DateTime.Now.ToString("HH-mm-ss");
            return C;
        }

        /// <summary>
        /// Must be called from a thread other than the UI thread. From the UI thread the wait would
        /// never end, because the queued action could not run.
        /// </summary>
        public static void Ui(Action Body)
        {
            Exception error = null;
            ManualResetEventSlim done = new ManualResetEventSlim();
            // The catch keeps the UI thread alive and makes sure done is always set, so the wait
            // below always returns.
            Work.Add(() => { try { Body(); } catch (Exception E) { error = E; } done.Set(); });
            done.Wait();
            // ExceptionDispatchInfo rethrows on the test thread and keeps the original stack
            // trace, so xUnit reports the failing assertion.
            if (error != null) ExceptionDispatchInfo.Capture(error).Throw();
        }

        /// <summary>
        /// Returns true as soon as Condition holds, checked first before any wait. Otherwise it
        /// pumps messages every 20 ms, and returns false once Seconds have passed.
        /// </summary>
        public static bool Until(Func<bool> Condition, int Seconds = 30)
        {
            for (DateTime end = DateTime.Now.AddSeconds(Seconds); !Condition(); Thread.Sleep(20))
            {
                if (DateTime.Now > end) return false;
                // These callers run on the UI thread, so DoEvents is what lets timers, device
                // callbacks and dialogs make progress while polling.
                Application.DoEvents();
            }
            return true;
        }

        public static object Get(object O, string Name)
        {
            // Walks up the base types, because GetField never returns private fields declared in a
            // base class. Returns null when no type declares the name.
            for (Type T = O.GetType(); T != null; T = T.BaseType)
            {
                FieldInfo F = T.GetField(Name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
                if (F != null) return F.GetValue(O);
            }
            return null;
        }

        public static object Call(object O, string Name, params object[] Args)
        {
            // Searches only the object's own type, for non-public instance methods. Args is passed
            // as the parameter array, so Call(X, "name", null, null) passes two null arguments.
            return O.GetType().GetMethod(Name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(O, Args);
        }
    }

    /// <summary>
    /// xUnit shares one BreakerFixture across all these tests and runs them one after another, so a
    /// test that changes the model or the device sets it back.
    /// </summary>
    public class BreakerTests : IClassFixture<BreakerFixture>
    {
        readonly BreakerFixture F;

        /// <summary>
        /// xUnit builds a new instance for each test, so Messages holds only the current test's
        /// dialogs when Single, Last or an index is used.
        /// </summary>
        public BreakerTests(BreakerFixture Fixture) { F = Fixture; F.Messages.Clear(); }

        static T G<T>(object O, string Name) { return (T)BreakerFixture.Get(O, Name); }
        /// <summary>
        /// PerformClick is found by reflection so that the same helper works for Buttons and for
        /// ToolStripMenuItems.
        /// </summary>
        static void Click(object O, string Name) { BreakerFixture.Get(O, Name).GetType().GetMethod("PerformClick").Invoke(BreakerFixture.Get(O, Name), null); }
        /// <summary>
        /// Sends a raw terminal line. Returns the first response line on success, otherwise the
        /// error text.
        /// </summary>
        static string Dev(BreakerMainScreen S, string Line) { var R = S.Module.Device.ExecuteTerminalCommand(Line); return R.Success ? R.TerminalResponse[0] : R.Error; }
        static List<TimingSource> Sources(BreakerMainScreen S) { return G<List<TimingSource>>(S, "mSources"); }
        /// <summary>
        /// Takes the first row whose column 0 matches Row; First throws if there is none.
        /// </summary>
        static string Cell(BreakerMainScreen S, string Tree, string Row, int Col) { return G<TreeGridView>(S, Tree).Rows.Cast<DataGridViewRow>().First(R => (string)R.Cells[0].Value == Row).Cells[Col].Value.ToString(); }

        /// <summary>
        /// Every Ui test runs against screen A, device .71.
        /// </summary>
        void Ui(Action<BreakerMainScreen> Body) { BreakerFixture.Ui(() => Body(F.A)); }

        // Open syncs the screen from the device; a self-test reply "OK" reports nothing.
        [Fact]
        public void OpenShowsTheDeviceState() => Ui(S =>
        {
            Assert.Equal("PLUGGED", G<Label>(S, "labPlugState").Text);
            // The list is zero-based, so index 2 is source 3, just as index 3 is sent as "source
            // 4" below.
            Assert.Equal(1000, Sources(S)[2].InitialDelay.ToLongTime(TimeUnit.uS));
            Assert.Equal("12000", Cell(S, "treePicMeasurements", "12V (mV)", 1));
            Assert.Contains("QTL2100-01-00071", S.Text);
        });

        // An edited source goes to the device, once however often the screen has synced.
        [Fact]
        public void SourceTimingIsSent() => Ui(S =>
        {
            // Runs an extra full sync first, then checks that setupSource4 has exactly one
            // SettingsUpdated subscriber, so that syncing again does not send each change twice.
            BreakerFixture.Call(S, "mExecuteDialog_FullSync_Required");
            Assert.Single(G<Delegate>(G<TimingSourceSetup>(S, "setupSource4"), "SettingsUpdated").GetInvocationList());
            Sources(S)[3].InitialDelay = new TimeValue(3, TimeUnit.mS);
            Sources(S)[3].BounceDutyCycle = 40;
            Sources(S)[3].Enabled = false;
            BreakerFixture.Call(S, "SetupSource_SettingsUpdated");
            Assert.Equal(new[] { "3mS", "40", "OFF" }, new[] { "delay", "bounce:duty", "enable" }.Select(P => Dev(S, "source 4:" + P + "?")));
        });

        // A module with sources but none of them timed leaves the source setups disabled.
        [Fact]
        public void NoTimedSourceDisablesTheSetups() => Ui(S =>
        {
            List<ModuleSource> model = ((TorridonBreakerModule)S.Module).Model_GetSourceData();
            var types = model.Select(M => M.SourceType).ToList();
            // Makes every source always-on and rebuilds; the original types are restored and all
            // six setups re-enabled afterwards for later tests.
            model.ForEach(M => M.SourceType = ModuleSource_Type.SOURCE_ALWAYS_ON);
            BreakerFixture.Call(S, "SetupTimingPatternSources");
            Assert.False(G<TimingSourceSetup>(S, "setupSource1").Enabled);
            for (int i = 0; i < model.Count; i++) model[i].SourceType = types[i];
            BreakerFixture.Call(S, "SetupTimingPatternSources");
            for (int i = 1; i <= 6; i++) G<TimingSourceSetup>(S, "setupSource" + i).Enabled = true;
        });

        // Drive mode and group source from the grid; the grid shows NONE/HIGH/LOW and keeps its columns.
        [Fact]
        public void SignalGridSetsDriveAndGroupSource() => Ui(S =>
        {
            G<RadioButton>(S, "radioBySignals").Checked = true;
            // Column indices come from the screen's private fields rather than fixed numbers.
            int open = G<int>(S, "mSigDriveOpenCol"), state = G<int>(S, "mSigConnectionCol");
            // Only the cell value is set; the device assert on the next line shows that the edit
            // alone reaches the device.
            G<TreeGridView>(S, "treeSignalAssignment").Rows.Cast<DataGridViewRow>().First(R => (string)R.Cells[0].Value == "PRSNT").Cells[open].Value = "LOW";
            Assert.Equal("LOW", Dev(S, "signal PRSNT:drive:open?"));
            Assert.Equal("LOW", Cell(S, "treeSignalAssignment", "PRSNT", open));
            Assert.Equal("Connected", Cell(S, "treeSignalAssignment", "12V", state));
            G<RadioButton>(S, "radioByGroup").Checked = true;
            // In group mode, row "Lanes" column 1 is set to "Source 6", and the device's RX1 then
            // reports source 6.
            G<TreeGridView>(S, "treeSignalAssignment").Rows.Cast<DataGridViewRow>().First(R => (string)R.Cells[0].Value == "Lanes").Cells[1].Value = "Source 6";
            Assert.Equal("6", Dev(S, "signal RX1:source?"));
        });

        // Pull, then three timed plug/pull cycles.
        [Fact]
        public void PullAndCycle() => Ui(S =>
        {
            Click(S, "bPullModule");
            Assert.Equal("down", Dev(S, "run:pow?"));
            Assert.Equal("PULLED", G<Label>(S, "labPlugState").Text);
            // On and off times of 0.1 s with 3 cycles keep the run short. The button text going
            // back to "Start Cycling" marks the end, and power is then up.
            G<TextBox>(S, "tbOnTime").Text = G<TextBox>(S, "tbOffTime").Text = "0.1";
            G<NumericUpDown>(S, "nudCyclesToRun").Value = 3;
            Click(S, "bToggleCycle");
            Assert.True(BreakerFixture.Until(() => G<Button>(S, "bToggleCycle").Text == "Start Cycling"));
            Assert.Equal("up", Dev(S, "run:pow?"));
        });

        // Glitch length, PRBS ratio, start PRBS, stop.
        [Fact]
        public void GlitchControls() => Ui(S =>
        {
            G<TextBox>(S, "tbGlitchLength").Text = "300nS";
            // The text-changed handler is called directly after setting the text.
            BreakerFixture.Call(S, "GlitchLengthValue_Changed");
            G<ComboBox>(S, "comboPrbsValue").SelectedItem = "1/4";
            Click(S, "bGlitchPrbs");
            Assert.Equal(new[] { "300", "1/4", "PRBS" }, new[] { "glitch:length?", "glitch:prbs?", "run:glitch?" }.Select(L => Dev(S, L)));
            Click(S, "bStopGlitch");
            Assert.Equal("OFF", Dev(S, "run:glitch?"));
            Assert.True(G<Button>(S, "bGlitchPrbs").Enabled);
        });

        // A trigger mode goes to the device; the status poll shows TRIGGERED.
        [Fact]
        public void TriggersAndStatus() => Ui(S =>
        {
            G<ComboBox>(S, "comboTriggerInMode").SelectedItem = "PULL";
            Assert.Equal("PULL", Dev(S, "trigger:in:mode?"));
            // Sets the status on the device directly, runs one status tick, and resets the status
            // to IDLE for the other tests.
            Dev(S, "run:status TRIGGERED");
            BreakerFixture.Call(S, "timerStatus_Tick", null, EventArgs.Empty);
            Assert.Equal(Color.LightGreen, G<Panel>(S, "panelTriggerInStatus").BackColor);
            Dev(S, "run:status IDLE");
        });

        // Measurements follow the device; the injection status is read from it.
        [Fact]
        public void MeasurementsAndInjection() => Ui(S =>
        {
            Dev(S, "run:pow down");
            Click(S, "bUpdateVoltages");
            Assert.Equal("0", Cell(S, "treePicMeasurements", "12V (mV)", 1));
            Dev(S, "run:pow up");
            Click(S, "bUpdateVoltages");
            Assert.Equal("12000", Cell(S, "treePicMeasurements", "12V (mV)", 1));
            Dev(S, "power:inject ON");
            Click(S, "cmdInjectCheckStatus");
            // Single holds because Messages was cleared for this test and only the status check
            // shows a dialog.
            Assert.StartsWith("Mode: ON", F.Messages.Single());
        });

        // Send Full State puts the model back on the device.
        [Fact]
        public void SendFullState() => Ui(S =>
        {
            // 77mS is set behind the screen's back; Send Full State puts the model's 5mS back.
            Dev(S, "source 5:delay 77mS");
            Click(S, "cmdSendFullState");
            Assert.Equal("5mS", Dev(S, "source 5:delay?"));
        });

        // A saved .qbc holds the header, @GENERAL, the model's commands and the plug state last.
        [Fact]
        public void SaveState() => Ui(S =>
        {
            F.DialogFile = Path.Combine(BreakerFixture.Dir, "saved.qbc");
            // Deleted first so the lines read below come from this save.
            File.Delete(F.DialogFile);
            Click(S, "cmdSave");
            string[] lines = File.ReadAllLines(F.DialogFile);
            Assert.Equal("# Torridon Breaker Saved Configuration", lines[0]);
            Assert.Contains("DeviceNumbers=QTL2100-01", lines);
            // Looks only at the lines from @COMMANDS on.
            Assert.Contains("source 6:delay 10mS", lines.SkipWhile(L => L != "@COMMANDS"));
            Assert.Equal("run:pow " + Dev(S, "run:pow?"), lines.Last());
            ModuleSource source = ((TorridonBreakerModule)S.Module).Model_GetSourceData()[0];
            bool[] pattern = source.BouncePattern;
            // With a 512-entry bounce pattern the save is expected to fail; the pattern is
            // restored before asserting so that a failed assert doesn't leave the shared model
            // changed.
            source.BouncePattern = new bool[512];
            File.Delete(F.DialogFile);
            Click(S, "cmdSave");
            source.BouncePattern = pattern;
            Assert.Equal("Failed to save current Module state", F.Messages.Last());
        });

        // The Script Viewer loads a script, steps it to the device, logs the replies and saves it.
        [Fact]
        public void ScriptViewer() => Ui(S =>
        {
            Click(S, "cmdScriptExecute");
            // The execute click creates this dialog; the fixture timer answers its load and save
            // file dialogs with DialogFile.
            ScriptExecuter X = G<ScriptExecuter>(S, "mExecuteDialog");
            F.DialogFile = Path.Combine(BreakerFixture.Dir, "script.txt");
            File.WriteAllText(F.DialogFile, "signal TX1:source 3\r\nsource 6:bounce:duty 30\r\n");
            BreakerFixture.Call(X, "cmdLoad_Click", null, null);
            // Two steps send the script's two lines in order.
            Click(X, "bStep");
            Click(X, "bStep");
            Assert.Equal(new[] { "3", "30" }, new[] { "signal TX1:source?", "source 6:bounce:duty?" }.Select(L => Dev(S, L)));
            Assert.Contains("OK", G<RichTextBox>(X, "rtbLog").Text);
            F.DialogFile = Path.Combine(BreakerFixture.Dir, "script2.txt");
            File.Delete(F.DialogFile);
            BreakerFixture.Call(X, "cmdSave_Click", null, null);
            Assert.StartsWith("signal TX1:source 3\r\nsource 6:bounce:duty 30", File.ReadAllText(F.DialogFile));
            X.Close();
        });

        // An imported pattern is offered to the sources; Version; the missing spreadsheet is reported;
        // Open Debug Log opens the controller's log.
        [Fact]
        public void PatternsVersionSpreadsheetAndDebugLog() => Ui(S =>
        {
            F.DialogFile = Path.Combine(BreakerFixture.Dir, "importedpattern.bounce");
            File.WriteAllText(F.DialogFile, "1100110011");
            Click(S, "cmdEditPinBounce");
            Assert.Contains("importedpattern", G<TimingSourceSetup>(S, "setupSource1").BouncePatterns);
            Click(S, "cmdShowVersion");
            Click(S, "cmdCreatePattern");
            Click(S, "openDebugLogToolStripMenuItem");
            // The message order is Version, then the spreadsheet report, then the debug log path;
            // the pattern import shows only a file dialog, which is not recorded.
            Assert.StartsWith("Version: ", F.Messages[0]);
            Assert.EndsWith(G<string>(G<InternalController>(S, "mControllerClass"), "mDebugLogPath"), F.Messages[2]);
            Assert.EndsWith(Path.Combine(Path.GetDirectoryName(typeof(BreakerMainScreen).Assembly.Location), "Config", "PinBounceViewer.xlsm"), F.Messages[1]);
        });

        // A refused set leaves the screen on the value the module holds.
        [Fact]
        public void RefusedSetIsReadBack() => Ui(S =>
        {
            // 900uS is the value a.state refuses, so the screen falls back to the module's 200uS.
            Sources(S)[1].InitialDelay = new TimeValue(900, TimeUnit.uS);
            BreakerFixture.Call(S, "SetupSource_SettingsUpdated");
            Assert.Equal(200, Sources(S)[1].InitialDelay.ToLongTime(TimeUnit.uS));
            Assert.Equal("200uS", Dev(S, "source 2:delay?"));
        });

        // A self-test reply other than OK is reported when the screen opens.
        [Fact]
        public void SelfTestFailureIsReported()
        {
            // Only .72 fails: .71 answers "test?" with OK.
            Assert.Single(F.OpenMessages, M => M.StartsWith("Unit Self Test Error") && M.Contains("FAIL: 0x31 ADC range"));
        }

        // Load: a FAIL reply stops the load, except a run/pow reply with 0x41.
        [Fact]
        public void LoadStopsOnFailButNotOnRunPow0x41() => BreakerFixture.Ui(() =>
        {
            // Uses B, device .72, whose state refuses "run:pow up" with 0x41.
            BreakerMainScreen S = F.B;
            string head = "# Torridon Breaker Saved Configuration\n\n@GENERAL\nDeviceNumbers=QTL2100-01\n\n@COMMANDS\n";
            F.DialogFile = Path.Combine(BreakerFixture.Dir, "load.qbc");
            File.WriteAllText(F.DialogFile, head + "source 1:delay 5mS\nrun:pow up\n");
            Click(S, "cmdLoad");
            Assert.Equal("5mS", Dev(S, "source 1:delay?"));
            // The first load gets the 0x41 reply yet ends in a single message that is not "Load
            // Failed".
            Assert.DoesNotContain("Load Failed", F.Messages.Single());
            File.WriteAllText(F.DialogFile, head + "source 1:delay 6mS\nbogus 1\nsource 1:delay 7mS\n");
            Click(S, "cmdLoad");
            // The second load stops at "bogus 1", so 7mS is never sent and 6mS stays.
            Assert.Equal("6mS", Dev(S, "source 1:delay?"));
            Assert.StartsWith("Load Failed", F.Messages.Last());
        });
    }
}
