/*
 * Tests the Torridon module classes and the module loader. Each breaker test starts one Python
 * device script that serves two simulated modules on loopback addresses. It then opens a TCP
 * connection to one of them and asks the loader for the matching interface. The script process is
 * started at most once per test instance and is killed in Dispose. The other tests use the
 * loader's demo interface, a temporary extra config folder, or a bare TcpListener that feeds a
 * reply in pieces.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Renmeza.Torridon.Devices;
using Renmeza.Torridon.Helpers;
using Renmeza.Torridon.StandardModules;
using Renmeza.Torridon.Terminal;
using Xunit;

namespace Renmeza.Tests
{
    /// <summary>
    /// The module classes against the device stand-in (stubs/device) and ModuleLoader on the
    /// configs TestMonkey ships. Run inside the private network namespace (.ci/run).
    /// </summary>
    public class ModuleTests : IDisposable
    {
        /// <summary>
        /// Resolved once for the class by walking up from the test binary folder, so the tests must
        /// run from inside a tree that contains stubs/device.
        /// </summary>
        static readonly string Root = FindRoot();
        /// <summary>
        /// Reads the configs in TestMonkey's Config folder and passes null for the second folder;
        /// the loader test fills that folder with extra configs.
        /// </summary>
        readonly ModuleLoader mLoader = new ModuleLoader(Path.Combine(Root, "006_TestMonkey", "Config"), null);
        /// <summary>
        /// Null until the first Breaker call starts the script, so Dispose only stops a process
        /// that a test actually started.
        /// </summary>
        Process mStandIn;

        static string FindRoot()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(dir, "stubs", "device"))) dir = Path.GetDirectoryName(dir);
            return dir;
        }

        /// <summary>
        /// Builds an identity without any connection; by default it has firmware QTL0000-01 at 4.1
        /// and one FPGA at 1.3, so a call such as Device("QTL2200-01") changes only the fields the
        /// loader matches on.
        /// </summary>
        static AttachedDevice Device(string Part, string Firmware = "QTL0000-01", decimal Version = 4.1m, string Fpga = "QTL0000")
        {
            AttachedDevice device = new AttachedDevice();
            device.IdentityInfo = new DeviceIdentity { PartNumber = Part, FirmwareNumber = Firmware, FirmwareVer = Version };
            device.IdentityInfo.FpgaNumbers.Add(new FpgaIdentity { FpgaNumber = Fpga, FpgaVersion = new FpgaVersionNumber("1.3") });
            return device;
        }

        // The breaker the stand-in plays on 127.0.0.N, opened over TCP as the selector opens it.
        TorridonBreakerModule Breaker(int N)
        {
            if (mStandIn == null)
            {
                mStandIn = Process.Start(new ProcessStartInfo("python3", "\"" + Path.Combine(Root, "stubs", "device", "torridon_device.py") + "\" 61:breaker 62:breaker,kind=mux")
                    { UseShellExecute = false, RedirectStandardOutput = true });
                // Blocks until the script prints its first line, so connections are not attempted
                // before it has started.
                mStandIn.StandardOutput.ReadLine();
            }
            AttachedDevice device = Device("QTL2100-01");
            // All modules share port 9760, so the last octet N alone chooses which simulated
            // module answers.
            device.DeviceTarget = new EnumeratedDeviceTarget { DevicePath = "127.0.0." + N, DeviceComms = EnumeratedDeviceTarget.CommsType.Tcp, TcpPort = "9760" };
            device.LanTimeout = 2000;
            // Tries up to 50 times, 100 ms apart (about five seconds), while the script begins
            // accepting connections.
            for (int i = 0; i < 50 && !device.OpenConnection(); i++) Thread.Sleep(100);
            // The loader chooses the module class from the part number QTL2100-01, and the cast
            // expects a breaker interface.
            return (TorridonBreakerModule)mLoader.CreateModuleInterface(device);
        }

        public void Dispose()
        {
            // Waits after Kill so that the process is gone before another test starts its own
            // script on the same addresses.
            if (mStandIn != null) { mStandIn.Kill(); mStandIn.WaitForExit(); }
        }

        [Fact]
        public void SetAndQueryGoToTheDeviceAndIntoTheModel()
        {
            TorridonBreakerModule breaker = Breaker(61);
            List<string> lines = new List<string>();
            // Records every line the module exchanges as "type text", which produces the "Send
            // ..." and "response ..." entries checked below.
            breaker.ScriptLineSent += (text, type) => lines.Add(type + " " + text);

            Assert.Equal(CommandResponse_Status.OK, breaker.SetSourceInitialDelay(2, new TimeValue(0.25, TimeUnit.mS)).Status);
            // A delay of 0.25 mS goes over the wire as 250uS, and the call produces exactly one
            // send line and one response line.
            Assert.Equal(new[] { "Send source 2:delay 250uS", "response OK" }, lines);

            TimeValue delay;
            bool[] pattern;
            int source;
            // With the last argument true the getter asks the device; the fail test calls the same
            // getter without it and gets the model's value.
            breaker.GetSourceInitialDelay(2, out delay, true);
            breaker.GetSourceBouncePattern(1, out pattern, true);
            Assert.Equal(CommandResponse_Status.OK, breaker.GetSignalSource("tx0", out source, true).Status);
            // 250 µs is 250000 ns, so the value read back matches the value that was set.
            Assert.Equal(250000, delay.ToLongTime(TimeUnit.nS));
            // Only the first eight steps of the pattern are compared.
            Assert.Equal(new[] { true, true, true, true, false, false, false, false }, pattern.Take(8));
            Assert.Equal(5, source);

            // The stand-in computes the measurement from the plug state the module sets.
            double volts;
            string unit;
            // Unplugged, the 12V rail reads 0; plugged in, it reads 12000 in unit "mV", so the
            // reading is in millivolts.
            breaker.RunHotPlugEvent(false);
            breaker.GetPicMeasurement("12V", "Voltage", out volts, out unit);
            Assert.Equal(0, volts);
            breaker.RunHotPlugEvent(true);
            breaker.GetPicMeasurement("12V", "Voltage", out volts, out unit);
            Assert.Equal(12000, volts);
            Assert.Equal("mV", unit);
        }

        [Fact]
        public void FailReplyIsAnErrorAndTheModelKeepsItsValue()
        {
            // 127.0.0.62 plays a module that knows none of the breaker's commands.
            TorridonBreakerModule breaker = Breaker(62);
            // This module replies FAIL to every breaker command, so the set is rejected.
            CommandResponse res = breaker.SetSourceInitialDelay(1, new TimeValue(5, TimeUnit.uS));
            TimeValue delay;
            // Read without the device flag, so this returns the model's value; it stays at 100000
            // ns (100 µs) because the failed set did not change it.
            breaker.GetSourceInitialDelay(1, out delay);
            bool plugged;

            Assert.Equal(CommandResponse_Status.ERROR, res.Status);
            // The error message carries the device's FAIL reply text.
            Assert.Contains("FAIL: 0x10", res.Message);
            Assert.Equal(100000, delay.ToLongTime(TimeUnit.nS));
            // Reads that go to the device, and a full sync from it, also fail on this module.
            Assert.Equal(CommandResponse_Status.ERROR, breaker.GetHotPlugState(out plugged, true).Status);
            Assert.Equal(CommandResponse_Status.ERROR, breaker.SyncFromDevice().Status);
        }

        [Fact]
        public void DemoModeAnswersFromTheModelAlone()
        {
            // Single throws unless exactly one header has DeviceClass TorridonModule.
            ConfigHeaderInfo config = mLoader.GetConfigFileDetails().Single(c => c.DeviceClass == "TorridonModule");
            TorridonBreakerModule breaker = (TorridonBreakerModule)mLoader.CreateDemoModuleInterface(config);
            int lines = 0;
            // Counts every line sent, so that the test can show demo mode sends nothing.
            breaker.ScriptLineSent += (text, type) => lines++;

            Assert.True(breaker.DemoMode);
            // Setting source 6 on the Lanes group marks the group connected in the model.
            Assert.Equal(CommandResponse_Status.OK, breaker.SetSignalSource("Lanes", 6).Status);
            Assert.Equal(ConnectionState.STATE_CONNECTED, breaker.Model_GetGroupConnectionState("Lanes"));
            // Unplugging disconnects Lanes, while the GND signal stays connected.
            breaker.RunHotPlugEvent(false);
            Assert.Equal(ConnectionState.STATE_DISCONNECTED, breaker.Model_GetGroupConnectionState("Lanes"));
            Assert.Equal(ConnectionState.STATE_CONNECTED, breaker.Model_GetSignalConnectionState("GND"));

            string error;
            // The command text is built from the model: the source set on Lanes shows up as a
            // command for signal RX1.
            Assert.Contains("signal RX1:source 6", breaker.SyncToDeviceCommands(out error));
            Assert.Null(error);
            // Zero lines confirms that the model answered every call above without any traffic.
            Assert.Equal(0, lines);
        }

        [Fact]
        public void LoaderMatchesByPartOrFirmwareAndReportsBadConfigs()
        {
            // A random folder under the temp path serves as the extra config folder, so no other
            // run's files get in.
            string appData = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(appData);
            // This config has no DeviceClass line.
            File.WriteAllText(Path.Combine(appData, "NoClass.qfg"), "DeviceDescription=X\nDeviceNumbers=QTL9000-01\nMinFirmwareRequired=3.5\n");
            // A copy of the mux config with one extra Initial line that names port Z, which the
            // loader reports as an error.
            File.WriteAllLines(Path.Combine(appData, "BadModel.qfg"), File.ReadAllLines(Path.Combine(Root, "006_TestMonkey", "Config", "TorridonMux.qfg")).Concat(new[] { "Initial=port Z:source=A" }));
            ModuleLoader loader = new ModuleLoader(Path.Combine(Root, "006_TestMonkey", "Config"), appData);

            // Each error reads "file: message"; taking the text before the first colon and sorting
            // it gives both bad files in alphabetical order.
            Assert.Equal(new[] { "BadModel.qfg", "NoClass.qfg" }, loader.Errors.Select(e => e.Split(':')[0]).OrderBy(e => e));
            Assert.Equal(3, loader.GetConfigFileDetails().Count);
            // The mux config matches on part number QTL2200-01.
            Assert.IsType<TorridonMuxModule>(loader.CreateModuleInterface(Device("QTL2200-01")));
            // The part number is unknown, but firmware QTL2301-01 at 4.1 with FPGA QTL2302 selects
            // the power module, so matching also works on firmware.
            Assert.IsType<TorridonPowerModule>(loader.CreateModuleInterface(Device("QTL9999-01", "QTL2301-01", 4.1m, "QTL2302")));
            // A config matches the breaker part (ConfigMatches is 1), yet no interface is made for
            // this device with firmware 3.0.
            Assert.Null(loader.CreateModuleInterface(Device("QTL2100-01", "QTL2101-01", 3.0m)));
            Assert.Equal(1, loader.ConfigMatches);
            // Nothing matches an unknown part that has the default firmware, so both the interface
            // and ConfigMatches are empty.
            Assert.Null(loader.CreateModuleInterface(Device("QTL9999-01")));
            Assert.Equal(0, loader.ConfigMatches);
        }

        // A device may send its reply and its prompt in separate frames, and TCP may hand over a
        // frame in pieces; the command still reads the whole reply.
        [Fact]
        public void ReplyInSeveralPiecesIsReadWhole()
        {
            // Port 0 lets the OS choose a free port; the listener plays the device.
            TcpListener device = new TcpListener(IPAddress.Loopback, 0);
            device.Start();
            TCPComms comms = new TCPComms("127.0.0.1", ((IPEndPoint)device.LocalEndpoint).Port, 2000);
            Assert.True(comms.OpenPort());
            using (Socket link = device.AcceptSocket())
            {
                // Starts the command without waiting; the reader is polled below until it
                // completes.
                AsyncResponseReader reader = comms.BeginTerminalCommand("ver?", ReaderType.TerminalAscii, ReaderParseMode.Default);
                // Takes the command bytes off the socket before the reply is sent.
                link.Receive(new byte[64]);
                // The reply frame is split across two sends and the prompt comes in a third, with
                // pauses between them so that each arrives as a separate read.
                link.Send(new byte[] { 6, 0, (byte)'4', (byte)'.', (byte)'1' });
                Thread.Sleep(200);
                link.Send(new byte[] { (byte)'0', 13, 10 });
                Thread.Sleep(200);
                link.Send(new byte[] { 1, 0, (byte)'>' });
                // Polls for up to about five seconds until the reader reports Complete or a later
                // status.
                for (int i = 0; i < 50 && reader.GetAsyncReaderStatus() < ReaderStatus.Complete; i++) Thread.Sleep(100);
                Assert.Null(reader.Error);
                // Only the reply text "4.10" is returned, without the line end or the prompt
                // frame.
                Assert.Equal("4.10", reader.Dequeue());
            }
            comms.Close();
            device.Stop();
        }
    }
}
