/*
 * Drives the Updater's MainForm the way a user would. A Python device script is started with a
 * dump folder, the module is selected in the list, a file is chosen and Update is clicked, and the
 * WinForms message loop is pumped until the button is enabled again. Each update test then
 * compares the status line, and the files the script dumped, with what was sent. Other tests check
 * a QFW built from JTAG parts, a QFW read without a crypt code, and the refusal of bad files. Each
 * test gets its own temp folder, which Dispose deletes after stopping the script.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Torridon_Updater_2;
using Xunit;

namespace Renmeza.Tests
{
    /// <summary>
    /// The Updater's jobs through its MainForm against the device stand-in, which writes what a
    /// bootload leaves in a module to its dump folder. Runs inside the private network namespace.
    /// </summary>
    [Collection("LocateDevices")]
    public class UpdaterTests : IDisposable
    {
        /// <summary>
        /// Intel HEX text used as the firmware file; the dump check expects the device to hand back
        /// exactly this text.
        /// </summary>
        const string Pic32Hex = ":020000041D00DD\n:10000000101112131415161718191A1B1C1D1E1F78\n:10001000202122232425262728292A2B2C2D2E2F68\n:00000001FF\n";
        const string Pic18Hex = ":020000040000FA\n:100C0000101112131415161718191A1B1C1D1E1F6C\n:100C1000202122232425262728292A2B2C2D2E2F5C\n:00000001FF\n";

        /// <summary>
        /// A per-test folder that holds both the input files and the script's dump output.
        /// </summary>
        readonly string mDir = Path.Combine(Path.GetTempPath(), "UpdaterTests-" + Guid.NewGuid().ToString("N"));
        Process mDevice;

        public UpdaterTests()
        {
            Directory.CreateDirectory(mDir);
        }

        public void Dispose()
        {
            if (mDevice != null && !mDevice.HasExited)
            {
                // Stops the script with the system kill command, then waits up to five seconds for
                // it to exit.
                Process.Start("kill", mDevice.Id.ToString()).WaitForExit();
                mDevice.WaitForExit(5000);
            }
            Directory.Delete(mDir, true);
        }

        void StartDevice(string Spec)
        {
            string Root = AppDomain.CurrentDomain.BaseDirectory;
            // Climbs to the folder that holds Renmeza.sln, since the script path below is relative
            // to that working directory.
            while (!File.Exists(Path.Combine(Root, "Renmeza.sln")))
                Root = Path.GetDirectoryName(Root);
            // --dump sends bootload output to mDir; Spec gives the address or port and the kind,
            // e.g. "31:breaker,serial=..." or "ttyUSB33:...".
            mDevice = Process.Start(new ProcessStartInfo("python3", "stubs/device/torridon_device.py --dump " + mDir + " " + Spec) { WorkingDirectory = Root, UseShellExecute = false, RedirectStandardOutput = true });
            // Waits for the script's first output line before the form starts looking for devices.
            mDevice.StandardOutput.ReadLine();
        }

        string WriteFile(string Name, string Text)
        {
            File.WriteAllText(Path.Combine(mDir, Name), Text);
            return Path.Combine(mDir, Name);
        }

        static T Find<T>(Form Form, string Name) where T : Control
        {
            // Searches all nested controls; indexing [0] throws if no control has that name.
            return (T)Form.Controls.Find(Name, true)[0];
        }

        static bool Pump(Func<bool> Done, int Seconds)
        {
            // Runs the message loop in 20 ms steps until Done or the deadline, then checks Done
            // once more so a condition met at the end still counts.
            DateTime End = DateTime.Now.AddSeconds(Seconds);
            while (!Done() && DateTime.Now < End)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            return Done();
        }

        // Opens the Updater, selects the module with the serial number on the page, chooses the
        // file and runs Update; returns the status line.
        static string Update(string Page, string Serial, string FilePath)
        {
            MainForm Form = new MainForm();
            try
            {
                Form.Show();
                // The tab is named "tab" plus the page, e.g. tabModule or tabArray.
                Find<TabControl>(Form, "tabPages").SelectedTab = Find<TabPage>(Form, "tab" + Page);
                ListBox List = Find<ListBox>(Form, Page == "Array" ? "lstArray" : "lstModules");
                // Each poll looks for the row with the given serial and assigns it as the
                // selection; polling stops when that assignment is not null, within 60 seconds
                // while devices are found.
                Assert.True(Pump(() => (List.SelectedItem = List.Items.Cast<DisplayedDevice>().FirstOrDefault(Row => Row.Device.IdentityInfo.SerialNumber == Serial)) != null, 60));
                Assert.True(Form.ChooseFile(FilePath));
                Find<Button>(Form, "btnUpdate").PerformClick();
                // The Update button stays disabled while the job runs; the test waits up to 180
                // seconds for it to be enabled again.
                Assert.True(Pump(() => Find<Button>(Form, "btnUpdate").Enabled, 180));
                return Find<Label>(Form, "lblStatus").Text;
            }
            finally
            {
                // Closing in finally means a failed assert does not leave the form open for the
                // next test.
                Form.Close();
            }
        }

        [Fact]
        public void Pic32FirmwareOverTcp()
        {
            StartDevice("31:breaker,serial=QTL2100-01-00031");
            // Module 31 is reached over TCP, and its dump file is named after the serial with a
            // -pic32.hex suffix.
            Assert.Equal("Firmware update complete", Update("Module", "QTL2100-01-00031", WriteFile("fw.hex", Pic32Hex)));
            Assert.Equal(Pic32Hex, File.ReadAllText(Path.Combine(mDir, "QTL2100-01-00031-pic32.hex")));
        }

        [Fact]
        public void JtagUploadOverTcp()
        {
            // 150 algo bytes 0..149 and 300 data bytes i*7 cut to a byte, e.g. i=37 gives 259,
            // stored as 3.
            byte[] Algo = Enumerable.Range(0, 150).Select(i => (byte)i).ToArray(), Data = Enumerable.Range(0, 300).Select(i => (byte)(i * 7)).ToArray();
            File.WriteAllBytes(Path.Combine(mDir, "algo.bin"), Algo);
            File.WriteAllBytes(Path.Combine(mDir, "data.bin"), Data);
            // Packs the two parts into cpld.qfw, which the Update below sends.
            Assert.True(Renmeza.JTAG.QfwFpgaReader.CreateQFW(Path.Combine(mDir, "algo.bin"), Path.Combine(mDir, "data.bin"), Path.Combine(mDir, "cpld.qfw"), null, null));
            StartDevice("32:breaker,serial=QTL2100-01-00032");
            Assert.Equal("CPLD update: Complete", Update("Module", "QTL2100-01-00032", Path.Combine(mDir, "cpld.qfw")));
            // The script dumps the algo and data parts separately, so each must match its source
            // exactly.
            Assert.Equal(Algo, File.ReadAllBytes(Path.Combine(mDir, "QTL2100-01-00032-jtag-algo.bin")));
            Assert.Equal(Data, File.ReadAllBytes(Path.Combine(mDir, "QTL2100-01-00032-jtag-data.bin")));
        }

        [Fact]
        public void QfwWithoutCryptCodeReadsPlain()
        {
            Renmeza.Torridon.QfwHeader.FWHeaderInfo Header = Renmeza.Torridon.QfwHeader.FWHeaderInfo.GetQfwDetails(WriteFile("plain.qfw", "1,1.00,CPLD\r\nQTL1177\r\nTarget=FPGA\r\n2\r\n3\r\nabcde"));
            Header.FilePath = Path.Combine(mDir, "plain.qfw");
            Renmeza.JTAG.JtagImage Image = (Renmeza.JTAG.JtagImage)Renmeza.Torridon.QfwFile.QfwFpgaReader.ReadImage(Header, Renmeza.Torridon.QfwInterfaces.FPGAType.JTAG);
            Assert.Equal("ab", System.Text.Encoding.ASCII.GetString(Image.Algo));
            Assert.Equal("cde", System.Text.Encoding.ASCII.GetString(Image.Data));
        }

        [Fact]
        public void Pic18FirmwareOverSerial()
        {
            // A ttyUSB spec makes the script present the module on a serial port instead of TCP.
            StartDevice("ttyUSB33:breaker,serial=QTL2100-01-00033");
            Assert.Equal("Firmware update complete", Update("Module", "QTL2100-01-00033", WriteFile("fw.hex", Pic18Hex)));
            Assert.Equal(Pic18Hex, File.ReadAllText(Path.Combine(mDir, "QTL2100-01-00033-pic18.hex")));
        }

        [Fact]
        public void Pic18FirmwareThroughArrayController()
        {
            StartDevice("ttyUSB34:array");
            // The script plays an array controller on ttyUSB34; module QTL2100-01-00011 is reached
            // through it from the Array tab.
            Assert.Equal("Firmware update complete", Update("Array", "QTL2100-01-00011", WriteFile("fw.hex", Pic18Hex)));
            Assert.Equal(Pic18Hex, File.ReadAllText(Path.Combine(mDir, "QTL2100-01-00011-pic18.hex")));
        }

        [Fact]
        public void BadFilesAreRefused()
        {
            using (MainForm Form = new MainForm())
            {
                // The form is never shown; ChooseFile alone refuses the file and sets the status
                // text.
                Assert.False(Form.ChooseFile(WriteFile("notes.txt", "text")));
                Assert.Equal("Refused: not a .hex or .qfw file", Find<Label>(Form, "lblStatus").Text);
                // The extension is accepted here, but the header cannot be parsed.
                Assert.False(Form.ChooseFile(WriteFile("bad.qfw", "no header\n")));
                Assert.Equal("Refused: the .qfw header could not be read", Find<Label>(Form, "lblStatus").Text);
            }
        }
    }
}
