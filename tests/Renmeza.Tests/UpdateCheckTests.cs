/*
 * Tests the software and module update checks against a Python update-server script. The script is
 * started for each test on a free loopback port and installed as the process-wide default web
 * proxy, so the checks' web requests reach it. The constructor writes a temporary folder of
 * version files and firmware zips for the script to serve. Dispose stops the script, restores the
 * previous proxy and deletes the folder. Software checks invoke the selector's private scan method
 * by reflection; module checks run the module scanner and poll the static update store until a
 * result appears.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using Renmeza.Torridon.Devices;
using Renmeza.Torridon.ModuleSelector;
using Xunit;

namespace Renmeza.Tests
{
    /// <summary>
    /// The software and module update checks against the update-server stand-in
    /// (stubs/update_server), reached as the proxy a run names in http_proxy.
    /// </summary>
    public class UpdateCheckTests : IDisposable
    {
        /// <summary>
        /// A fresh random folder that the server script serves as its root; each test gets its own.
        /// </summary>
        readonly string mFolder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        /// <summary>
        /// DefaultWebProxy is shared by the whole process, so the previous value is saved here and
        /// restored in Dispose.
        /// </summary>
        readonly IWebProxy mProxy = WebRequest.DefaultWebProxy;
        readonly Process mServer;

        public UpdateCheckTests()
        {
            // Both programs have 2.1.0 as the current version on the server.
            Write("software_update/terminal/current_version.txt", "2.1.0\n");
            Write("software_update/testmonkey2/current_version.txt", "2.1.0\n");
            // Two builds of one module's firmware, 4.00 and 4.20; the contents "old" and "new"
            // show which one a download fetched.
            Write("firmware/QTL2100-01/QTL2101-01_4.00_QTL2102_1.3.zip", "old");
            Write("firmware/QTL2100-01/QTL2101-01_4.20_QTL2102_1.3.zip", "new");
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(root, "stubs", "update_server"))) root = Path.GetDirectoryName(root);
            // Binds to port 0 to learn a free port, then releases it so the script can listen on
            // it.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            string script = Path.Combine(root, "stubs", "update_server", "update_server.py");
            // Stderr is redirected and read asynchronously so the script cannot block on a full
            // pipe.
            mServer = Process.Start(new ProcessStartInfo("python3", $"\"{script}\" --port {port} \"{mFolder}\"") { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
            mServer.BeginErrorReadLine();
            // Waits for the script's first output line before any request is made.
            mServer.StandardOutput.ReadLine();
            // Every WebRequest that uses the default proxy now goes to the script, including the
            // update checks.
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + port);
        }

        void Write(string Name, string Text)
        {
            // Creates the nested folders in a path such as firmware/QTL2100-01 before the file is
            // written.
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(mFolder, Name)));
            File.WriteAllText(Path.Combine(mFolder, Name), Text);
        }

        public void Dispose()
        {
            // The unreachable-server test has already killed the script, hence the HasExited
            // check.
            if (!mServer.HasExited) { mServer.Kill(); mServer.WaitForExit(); }
            WebRequest.DefaultWebProxy = mProxy;
            // A recursive delete, which also removes the zip downloaded into the folder.
            Directory.Delete(mFolder, true);
        }

        // The scan thread SearchForSoftwareUpdates.SearchForUpdate starts, given the program's name.
        static SoftwareUpdateHandler Check(string Program, string Running)
        {
            SoftwareUpdateHandler handler = new SoftwareUpdateHandler(Running);
            // GetUninitializedObject creates the selector object without running its constructor.
            // The private scan receives the same dictionary its thread would get, and it runs to
            // completion on the test thread.
            typeof(SearchForSoftwareUpdates).GetMethod("StartUpdateScan", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(
                FormatterServices.GetUninitializedObject(typeof(SearchForSoftwareUpdates)),
                new object[] { new Dictionary<string, object> { { "Checker", handler }, { "Software", Program } } });
            // This is true even when the scan fails (the unreachable test reads an Error after
            // it), so it marks a finished scan rather than a newer version.
            Assert.True(handler.UpdateHasBeenFound);
            return handler;
        }

        // What the selector's module scan finds for a module, once the scan thread has stored it.
        static ModuleUpdateInfo ModuleScan(DeviceIdentity Identity)
        {
            using (SearchForModuleUpdates scanner = new SearchForModuleUpdates(null, true))
            {
                scanner.SearchForUpdate(new List<AttachedDevice> { new AttachedDevice { IdentityInfo = Identity } });
                // Polls the static store for up to ten seconds; if nothing arrives, the caller
                // gets null.
                for (int i = 0; i < 100 && ModuleUpdatesHandler.UpdateForDevice(Identity) == null; i++) Thread.Sleep(100);
            }
            return ModuleUpdatesHandler.UpdateForDevice(Identity);
        }

        static DeviceIdentity Module(string Serial)
        {
            // The part number is the first ten characters of the serial, e.g. QTL2100-01 from
            // QTL2100-01-00001; firmware QTL2101-01 at 4.10 and FPGA QTL2102 1.3 line up with the
            // zips on the server.
            DeviceIdentity identity = new DeviceIdentity(Serial) { PartNumber = Serial.Substring(0, 10), FirmwareNumber = "QTL2101-01", FirmwareVer = 4.10m };
            identity.FpgaNumbers.Add(new FpgaIdentity { FpgaNumber = "QTL2102", FpgaVersion = new FpgaVersionNumber("1.3") });
            return identity;
        }

        [Fact]
        public void NewerVersionOnTheServerIsOffered()
        {
            // 2.0.9 is below the server's 2.1.0, so an update is offered with BuildVersion 2.1.0.
            SoftwareUpdateHandler terminal = Check("Torridon Terminal", "2.0.9");
            Assert.True(terminal.IsUpdate(terminal.SoftwareUpdate));
            Assert.Equal(new Version(2, 1, 0), terminal.SoftwareUpdate.BuildVersion);
            SoftwareUpdateHandler testMonkey = Check("TestMonkey", "1.0.0");
            Assert.True(testMonkey.IsUpdate(testMonkey.SoftwareUpdate));
        }

        [Fact]
        public void SameVersionIsNoUpdate()
        {
            // An equal version is a valid answer with no error, but it is not an update.
            SoftwareUpdateHandler handler = Check("TestMonkey", "2.1.0");
            Assert.True(handler.IsValidUpdate(handler.SoftwareUpdate));
            Assert.Null(handler.SoftwareUpdate.Error);
            Assert.False(handler.IsUpdate(handler.SoftwareUpdate));
        }

        [Fact]
        public void NewerModuleFirmwareIsOfferedAndDownloaded()
        {
            DeviceIdentity module = Module("QTL2100-01-00001");
            ModuleUpdateInfo update = ModuleScan(module);

            // The newer zip, 4.20, is chosen over 4.00.
            Assert.Equal("4.20", update.FwVer);
            // Running firmware 4.10 is below 4.20, so this is a firmware update; FPGA 1.3 equals
            // the zip's 1.3, so there is no FPGA update.
            Assert.True(ModuleUpdatesHandler.IsFirmwareUpdate(update, module.FirmwareNumber, module.FirmwareVer));
            Assert.False(ModuleUpdatesHandler.IsFpgaUpdate(update, module.FpgaNumbers));
            // Downloads into the served folder itself, under the zip's name, where the file's text
            // "new" identifies the 4.20 build.
            DownloadModuleUpdates.DownloadUpdate(update, mFolder);
            Assert.Equal("new", File.ReadAllText(Path.Combine(mFolder, "QTL2101-01_4.20_QTL2102_1.3.zip")));
        }

        [Fact]
        public void UnreachableServerIsReported()
        {
            // Stops the server before either check so that no request can reach it.
            mServer.Kill();
            mServer.WaitForExit();
            Assert.Equal("Error: Scan failed to initialise", Check("Torridon Terminal", "1.0.0").SoftwareUpdate.Error);
            // A serial that no other test uses, so the static store cannot already hold a result
            // for it.
            Assert.StartsWith("Not Found", ModuleScan(Module("QTL2300-01-00001")).Error);
        }
    }
}
