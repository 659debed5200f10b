/*
 * Runs discovery end to end: each test starts a Python device script with module specs, sets the
 * locator up as the selector does, and then either runs a TCP scan and waits for ScanComplete or
 * searches typed addresses and polls EthernetSearchResults. Found then looks devices up by serial
 * number in AttachedDevices. Dispose closes the locator and kills the script after each test.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Renmeza.Torridon.Devices;
using Xunit;

namespace Renmeza.Tests
{
    /// <summary>
    /// Device discovery through LocateDevices against the device stand-in (stubs/device), which
    /// this test starts on loopback addresses. Run inside the private network namespace (.ci/run).
    /// Each new LocateDevices resets the static device-communication locks, so the classes that
    /// create one share a collection and do not run side by side.
    /// </summary>
    [Collection("LocateDevices")]
    public class DiscoveryTests : IDisposable
    {
        /// <summary>
        /// Stays null in tests that start no script, which Dispose checks for.
        /// </summary>
        Process mStandIn;
        readonly LocateDevices mLocator = new LocateDevices();

        // As ModuleSelectorScreen sets the locator up from the default settings.
        void SetUp(bool UdpEnabled)
        {
            mLocator.UsbTimeout = 500;
            mLocator.SerialTimeout = 250;
            mLocator.LanTimeout = 3000;
            mLocator.UdpEnabled = UdpEnabled;
            mLocator.UdpBroadcastEnabled = true;
            mLocator.ConnectionPreferenceOrder = new[] { EnumeratedDeviceTarget.CommsType.Usb, EnumeratedDeviceTarget.CommsType.Serial, EnumeratedDeviceTarget.CommsType.Tcp,
                EnumeratedDeviceTarget.CommsType.Rest, EnumeratedDeviceTarget.CommsType.Telnet, EnumeratedDeviceTarget.CommsType.ArrayController };
            mLocator.EnableStreamingMode();
        }

        void StartStandIn(string Specs)
        {
            // Walks up from the output directory until one holds stubs/device; if none does,
            // GetDirectoryName reaches null and Path.Combine throws.
            string Root = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(Root, "stubs", "device"))) Root = Path.GetDirectoryName(Root);
            mStandIn = Process.Start(new ProcessStartInfo("python3", "stubs/device/torridon_device.py " + Specs) { WorkingDirectory = Root, UseShellExecute = false, RedirectStandardOutput = true });
            // Blocks until the script prints its first line, so the test waits for it to be ready
            // before searching.
            mStandIn.StandardOutput.ReadLine();
        }

        static string Module(int N, string Serial, string Firmware, string Extra = "")
        {
            // Module(21, "S", "P,4.10") gives
            // "21:serial=S,firmware=P,4.10,fpga=QTL0003,1.2,mac=02-00-00-00-00-21" in quotes, one
            // argument to the script; the last MAC field is N in decimal.
            return "\"" + N + ":serial=" + Serial + ",firmware=" + Firmware + ",fpga=QTL0003,1.2,mac=02-00-00-00-00-" + N + Extra + "\"";
        }

        // Searches the typed-in addresses as the selector does, then merges what was found.
        Dictionary<string, bool> Search(params string[] Addresses)
        {
            mLocator.SearchForDeviceAtIpAddress(Addresses);
            Dictionary<string, bool> Results = null;
            // Polls up to 600 times at 100 ms, about 60 s; if no results arrive, null is returned
            // and the caller's indexing throws.
            for (int i = 0; i < 600 && (Results = mLocator.EthernetSearchResults) == null; i++) Thread.Sleep(100);
            // Called directly with a null sender to merge the found devices into AttachedDevices.
            mLocator.CheckFoundDevices(null, EventArgs.Empty);
            return Results;
        }

        AttachedDevice Found(string Serial)
        {
            // Null when no attached device has that serial.
            return mLocator.AttachedDevices.FirstOrDefault(d => d.IdentityInfo.SerialNumber == Serial);
        }

        public void Dispose()
        {
            mLocator.Close();
            // WaitForExit after Kill makes sure the script has ended before the next test starts
            // its own.
            if (mStandIn != null) { mStandIn.Kill(); mStandIn.WaitForExit(); }
        }

        [Fact]
        public void ScanFindsAndIdentifiesEachModule()
        {
            StartStandIn(Module(21, "QTL1234-01-00021", "QTL1235-01,4.10") + " " + Module(22, "QTL5678-02-00022", "QTL5679-02,3.60"));
            SetUp(true);
            ManualResetEvent Done = new ManualResetEvent(false);
            mLocator.ScanComplete += (s, e) => Done.Set();
            List<string> Errors;
            // The LAN scan only, as ControllerAbstract asks for one kind of connection.
            Assert.True(mLocator.ScanForDevices(out Errors, new List<EnumeratedDeviceTarget.CommsType> { EnumeratedDeviceTarget.CommsType.Tcp }));
            // Fails the test if the scan does not finish within 60 s.
            Assert.True(Done.WaitOne(60000));
            foreach (var Expected in new[] { new { Serial = "QTL1234-01-00021", Part = "QTL1234-01", Firmware = "QTL1235-01", Version = 4.10m, Mac = "02-00-00-00-00-21" },
                                             new { Serial = "QTL5678-02-00022", Part = "QTL5678-02", Firmware = "QTL5679-02", Version = 3.60m, Mac = "02-00-00-00-00-22" } })
            {
                AttachedDevice Device = Found(Expected.Serial);
                Assert.NotNull(Device);
                Assert.True(Device.IdentityInfo.CompleteIdentity);
                Assert.Equal(Expected.Part, Device.IdentityInfo.PartNumber);
                Assert.Equal(Expected.Firmware, Device.IdentityInfo.FirmwareNumber);
                // The decimal 4.10m is what the version field "4.10" of the firmware spec should
                // parse to.
                Assert.Equal(Expected.Version, Device.IdentityInfo.FirmwareVer);
                Assert.Equal("QTL0003", Device.IdentityInfo.FpgaNumbers[0].FpgaNumber);
                Assert.Equal(Expected.Mac, Device.ConnectionSignature.MacAddress);
            }
        }

        [Fact]
        public void TypedAddressWhoseVersionLacksFirmwareVersionIsNotAdded()
        {
            StartStandIn(Module(23, "QTL1234-01-00023", "QTL1235-01,4.10", ",version=Boot Version 1.00") + " " + Module(24, "QTL1234-01-00024", "QTL1235-01,4.10"));
            SetUp(false);   // UDP off in the settings: the address is probed over TCP with "version"
            Dictionary<string, bool> Results = Search("127.0.0.23", "127.0.0.24");
            // Module 23 answers with a version string that has no firmware version, so it is
            // reported not found and is not added, while module 24 is added with a complete
            // identity.
            Assert.False(Results["127.0.0.23"]);
            Assert.Null(Found("QTL1234-01-00023"));
            Assert.True(Results["127.0.0.24"]);
            Assert.True(Found("QTL1234-01-00024").IdentityInfo.CompleteIdentity);
        }

        [Fact]
        public void AddressWhereNothingAnswersIsReportedNotFound()
        {
            SetUp(true);
            // No script is started, so nothing answers at this address; the result still holds an
            // entry for it, set to false.
            Assert.False(Search("127.0.0.29")["127.0.0.29"]);
        }
    }
}
