/*
 * Runs TestMonkey's power screen against the Python device script serving one power module. Its
 * state file differs from the shipped power.state in three values, so the tests can tell values
 * read from the device apart from config defaults. PowerFixture writes that state, starts the
 * script and, on BreakerFixture's UI thread, creates a controller, a timer that answers every
 * modal form with Yes, and the screen opened through BreakerFixture.Open. Tests reach private
 * controls and handlers through BreakerFixture.Get and Call and query the device with raw terminal
 * commands. Tests that change device values set them back.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Renmeza.Torridon.StandardModules;
using Xunit;

namespace TestMonkey.Tests
{
    /// <summary>
    /// TestMonkey's selector opens the power module the stand-in plays at 127.0.0.81, whose state differs
    /// from the config's initial values (12v at 11000 mV, pre-record 25 %, 5v current threshold 1.5 A).
    /// Runs on BreakerFixture's UI thread; a timer answers dialogs with Yes.
    /// </summary>
    public class PowerFixture : IDisposable
    {
        readonly Process mStandIn;
        InternalController C;
        /// <summary>
        /// This is System.Windows.Forms.Timer, which ticks on the UI thread that creates it inside
        /// Ui.
        /// </summary>
        Timer mAnswer;
        public PowerMainScreen S;

        public PowerFixture()
        {
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(root, "stubs", "device"))) root = Path.GetDirectoryName(root);
            string state = Path.Combine(Path.GetTempPath(), "power-test.state");
            File.WriteAllText(state, File.ReadAllText(Path.Combine(root, "stubs", "device", "power.state"))
                .Replace("12v:level=12000", "12v:level=11000").Replace("pretrigger=10", "pretrigger=25").Replace("current=500000", "current=1500000"));
            mStandIn = Process.Start(new ProcessStartInfo("python3", Path.Combine(root, "stubs", "device", "torridon_device.py") +
                " 81:power,serial=QTL2300-01-00081,mac=02-54-44-23-00-81,kind=" + state) { UseShellExecute = false, RedirectStandardOutput = true });
            // Waits for the script's first output line before the controller starts looking for
            // devices.
            mStandIn.StandardOutput.ReadLine();
            BreakerFixture.Ui(() =>
            {
                // Goes through NewController so that this controller's start is at least a second
                // away from any other.
                C = BreakerFixture.NewController();
                C.SelectionScreen.SoftwareChecked = DateTime.Now;
                mAnswer = new Timer { Interval = 100 };
                // Answers every modal form with Yes and records no text, unlike the breaker
                // fixture.
                mAnswer.Tick += (o, e) => Application.OpenForms.Cast<Form>().Where(F => F.Modal).ToList().ForEach(F => F.DialogResult = DialogResult.Yes);
                mAnswer.Start();
                S = BreakerFixture.Open<PowerMainScreen>(C, "QTL2300-01-00081");
            });
        }

        public void Dispose()
        {
            BreakerFixture.Ui(() =>
            {
                mAnswer.Dispose();
                // Only forms that do not need Invoke, that is forms owned by this UI thread, are
                // closed here.
                foreach (Form F in Application.OpenForms.Cast<Form>().Where(F => !F.InvokeRequired).ToList()) F.Close();
                C.InternalController_FormClosing(null, null);
                C.Close();
            });
            mStandIn.Kill();
        }
    }

    public class PowerTests : IClassFixture<PowerFixture>
    {
        readonly PowerFixture F;

        public PowerTests(PowerFixture Fixture) { F = Fixture; }

        static T G<T>(object O, string Name) { return (T)BreakerFixture.Get(O, Name); }
        /// <summary>
        /// Handlers get a null sender and EventArgs.Empty.
        /// </summary>
        static void Call(object O, string Name) { BreakerFixture.Call(O, Name, null, EventArgs.Empty); }
        /// <summary>
        /// Returns the first response line without checking Success.
        /// </summary>
        static string Dev(PowerMainScreen S, string Line) { return S.Module.Device.ExecuteTerminalCommand(Line).TerminalResponse[0]; }
        static NumericUpDown Level(PowerMainScreen S, string Name) { return G<NumericUpDown>(S, Name); }
        static string Cell(object E, string Grid, int Row, int Col) { return G<DataGridView>(E, Grid).Rows[Row].Cells[Col].Value.ToString(); }

        void Ui(Action<PowerMainScreen> Body) { BreakerFixture.Ui(() => Body(F.S)); }

        PowerPatternEditor Editor(PowerMainScreen S)
        {
            // The click handler leaves the editor in the screen's mOutputEditor field, and the
            // test reads it from there.
            Call(S, "cmdOutputPatternEditor_Click");
            return G<PowerPatternEditor>(S, "mOutputEditor");
        }

        // The screen shows the settings the device holds.
        [Fact]
        public void OpenShowsTheDeviceSettings() => Ui(S =>
        {
            Assert.Contains("QTL2300-01-00081", S.Text);
            Assert.Equal(11000, Level(S, "numeric12vDcLevel").Value);
            Assert.Equal(25, G<NumericUpDown>(S, "numericPreRecord").Value);
            // The 1500000 in the state file shows as 1.5.
            Assert.Equal(1.5m, G<NumericUpDown>(S, "numeric5vCurrentThresh").Value);
            Assert.Equal("A", G<ComboBox>(S, "comboTrigOut5vCurrent").Text);
            Assert.True(G<CheckBox>(S, "cb12vCurrThreshDisable").Checked);
            Assert.Equal(13000, G<NumericUpDown>(S, "numeric12vOutputVoltageLimit").Value);
            Assert.Equal("16 samples", G<ComboBox>(S, "comboAveMode").Text);
        });

        // The status timer shows the device's measurements.
        [Fact]
        public void StatusTimerShowsMeasurements() => Ui(S =>
        {
            Dev(S, "run:pow up");
            Dev(S, "port 5v:level 4500");
            Call(S, "timerStatus_Tick");
            // Power is current times voltage: 11000 mV × 1200 mA gives 13200 mW.
            Assert.Equal(new[] { "11000 mV", "1200 mA", "13200 mW", "4500 mV", "700 mA" }, new[] { "tb12vValue", "tb12iValue", "tb12pValue", "tb5vValue", "tb5iValue" }.Select(T => G<TextBox>(S, T).Text));
            Assert.Equal(4500, Level(S, "numeric5vDcLevel").Value);
            // Puts the 5v level back to the value the other tests expect.
            Dev(S, "port 5v:level 5000");
        });

        // Power Up and Power Down reach the device and swap the buttons.
        [Fact]
        public void PowerUpAndDown() => Ui(S =>
        {
            Call(S, "bPowerUp_Click");
            Assert.Equal("up", Dev(S, "run:pow?"));
            Assert.True(G<Button>(S, "bPowerDown").Enabled && !G<Button>(S, "bPowerUp").Enabled);
            Assert.Equal("11000 mV", G<TextBox>(S, "tb12vValue").Text);
            Call(S, "bPowerDown_Click");
            Assert.Equal("down", Dev(S, "run:pow?"));
            Assert.True(G<Button>(S, "bPowerUp").Enabled && !G<Button>(S, "bPowerDown").Enabled);
        });

        // Points edited in the editor are synced, repeats are sent, and Load shows the device's patterns.
        [Fact]
        public void PatternEditorSyncsRepeatsAndLoads() => Ui(S =>
        {
            PowerPatternEditor E = Editor(S);
            // Clears the pattern, adds two points, sets row 0's column 2 to 3000 and removes row
            // 1. After the sync the device holds one point, "1000,3000,0".
            Call(E, "bClear12v_Click");
            Call(E, "b12vAddPoint_Click");
            Call(E, "b12vAddPoint_Click");
            G<DataGridView>(E, "gridPattern12v").Rows[0].Cells[2].Value = 3000;
            G<DataGridView>(E, "gridPattern12v").Rows.RemoveAt(1);
            Call(E, "bSyncPattern_Click");
            Assert.Equal(new[] { "1", "1000,3000,0" }, new[] { "port 12v:pattern:count?", "port 12v:pattern:point 0?" }.Select(L => Dev(S, L)));
            ComboBox mode = G<ComboBox>(E, "comboRunMode");
            // The repeat value follows the run mode: COUNT sends the count (7), CYCLE sends 65535,
            // ONCE sends 1.
            mode.SelectedItem = "COUNT";
            G<NumericUpDown>(E, "numericRunCount").Value = 7;
            Assert.Equal("7", Dev(S, "pattern:repeat?"));
            mode.SelectedItem = "CYCLE";
            Assert.Equal("65535", Dev(S, "pattern:repeat?"));
            mode.SelectedItem = "ONCE";
            Assert.Equal("1", Dev(S, "pattern:repeat?"));
            // Changes the device's patterns behind the editor. Load then empties the 12v grid and
            // shows "250,900,1" as 250uS, 900, True.
            Dev(S, "port 12v:pattern:count 0");
            Dev(S, "port 5v:pattern:point 0 250,900,1");
            Dev(S, "port 5v:pattern:count 1");
            Call(E, "bLoadPattern_Click");
            Assert.Empty(G<DataGridView>(E, "gridPattern12v").Rows);
            Assert.Equal(new[] { "250uS", "900", "True" }, new[] { 1, 2, 3 }.Select(C => Cell(E, "gridPattern5v", 0, C)));
            E.Close();
        });

        // A saved pattern file opens to the same patterns, repeats and DC levels.
        [Fact]
        public void PatternFileRoundTrip() => Ui(S =>
        {
            PowerPatternEditor E = Editor(S);
            string file = Path.Combine(Path.GetTempPath(), "roundtrip.pat");
            // Each status tick copies device levels into the level controls, so the timer is
            // stopped while the 12v level is set by hand and restarted at the end.
            G<Timer>(S, "timerStatus").Stop();
            Call(E, "bClear12v_Click");
            Call(E, "bClear5v_Click");
            Call(E, "b12vAddPoint_Click");
            Call(E, "b5vAddPoint_Click");
            Call(E, "b5vAddPoint_Click");
            G<ComboBox>(E, "comboRunMode").SelectedItem = "COUNT";
            G<NumericUpDown>(E, "numericRunCount").Value = 3;
            // Saved state: one 12v point, two 5v points, COUNT mode with 3 repeats, and the 11000
            // level from the device.
            Assert.True((bool)BreakerFixture.Call(E, "SaveCsvPowerPattern", file));
            Call(E, "bClear5v_Click");
            G<NumericUpDown>(E, "numericRunCount").Value = 5;
            G<ComboBox>(E, "comboRunMode").SelectedItem = "ONCE";
            Level(S, "numeric12vDcLevel").Value = 1;
            // Loading restores the saved values over the changes just made: two 5v points at 1000
            // and 2000, one 12v point, count 3 and level 11000.
            Assert.True((bool)BreakerFixture.Call(E, "LoadCsvPowerPattern", file));
            Assert.Equal(new[] { 1000, 2000 }, ((TorridonPowerModule)S.Module).Model_GetPort(1).OutputPattern.Select(P => P.Time));
            Assert.Single(((TorridonPowerModule)S.Module).Model_GetPort(0).OutputPattern);
            Assert.Equal(3, G<NumericUpDown>(E, "numericRunCount").Value);
            Assert.Equal(11000, Level(S, "numeric12vDcLevel").Value);
            Assert.Contains("RepeatMode=COUNT", File.ReadAllLines(file));
            E.Close();
            G<Timer>(S, "timerStatus").Start();
        });

        // A pattern file with a bad point or value, an unknown header, no lines or a section without @END is refused.
        [Fact]
        public void MalformedPatternFileIsRefused() => Ui(S =>
        {
            PowerPatternEditor E = Editor(S);
            string file = Path.Combine(Path.GetTempPath(), "malformed.pat");
            // In order: a non-numeric value, an unknown header, an empty file, a section without
            // @END, a non-numeric repeat count and a bad setup value. Each load must return false.
            foreach (string text in new[] { "#!TestMonkey.PowerPattern.2\n@12v\n1mS,high,False\n@END\n", "#!Other.Pattern\n@12v\n1mS,100,False\n@END\n", "",
                "#!TestMonkey.PowerPattern.2\n@12v\n1mS,100,False\n", "#!TestMonkey.PowerPattern.2\n@REPEAT\nRepeatCount=many\n@END\n", "#!TestMonkey.PowerPattern.2\n@SETUP\n12Vinit=12.5V\n@END\n" })
            {
                File.WriteAllText(file, text);
                Assert.False((bool)BreakerFixture.Call(E, "LoadCsvPowerPattern", file));
            }
            E.Close();
        });
    }
}
