/*
 * Lets a user pick a .hex or .qfw file and write it to a module found by a LocateDevices scan,
 * either one attached directly or one behind an array controller. Locator events arrive off the UI
 * thread and reach ListDevices through BeginInvoke, which rebuilds both lists. ChooseFile sets the
 * file type and header that btnUpdate_Click, the background worker and the update methods read
 * later, so a file must be accepted before an update can start. The worker picks UpdateCpld or
 * UpdateFirmware by that type, and its text result goes to the status label while a timer copies
 * the shared progress object's percentage to the bar.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Renmeza.JTAG;
using Renmeza.Support.Progress;
using Renmeza.Torridon.Bootload;
using Renmeza.Torridon.Bootload.Firmware;
using Renmeza.Torridon.Devices;
using Renmeza.Torridon.QfwHeader;
using Renmeza.Torridon.QfwInterfaces;

namespace Torridon_Updater_2
{
    /// <summary>
    /// Lists the modules LocateDevices finds (and those behind array controllers) and writes the
    /// chosen firmware or CPLD file to the selected one.
    /// </summary>
    public partial class MainForm : Form
    {
        private LocateDevices mLocator;
        /// <summary>
        /// Created anew for each update: the worker reports into it, the timer reads it, and
        /// btnCancel_Click sets its Abort flag.
        /// </summary>
        private ProgressUpdateInfo mProgress;
        /// <summary>
        /// Parsed .qfw header from ChooseFile, and the source UpdateCpld reads its image from. It
        /// is null for a .hex file or after a failed parse.
        /// </summary>
        private FWHeaderInfo mHeader;
        private string mFilePath;
        /// <summary>
        /// Stays None until ChooseFile accepts a file, and btnUpdate_Click refuses to start while
        /// it is None.
        /// </summary>
        private BootloadFileType mFileType = BootloadFileType.None;

        public MainForm()
        {
            InitializeComponent();
            Icon = Properties.Resources.Updater;

            mLocator = new LocateDevices();
            // Sets the locator's connection preference order: USB, then TCP, then serial, then
            // array controller.
            mLocator.ConnectionPreferenceOrder = new EnumeratedDeviceTarget.CommsType[] { EnumeratedDeviceTarget.CommsType.Usb, EnumeratedDeviceTarget.CommsType.Tcp, EnumeratedDeviceTarget.CommsType.Serial, EnumeratedDeviceTarget.CommsType.ArrayController };
            mLocator.LockLegacyBootDevices = true;
            mLocator.NewDeviceWasDiscovered += DeviceFound;
            mLocator.DeviceConnectionsWereChanged += DevicesChanged;
            mLocator.DeviceWasRemoved += DevicesChanged;
            // ControllerScanComplete carries plain EventArgs, so null is passed as the change
            // details, which DevicesChanged does not read.
            mLocator.ControllerScanComplete += (sender, e) => DevicesChanged(sender, null);
            // Scanning starts on Load, once the window handle exists, so DevicesChanged can
            // marshal results to the UI thread.
            Load += (sender, e) => mLocator.ScanForDevices();
            FormClosed += (sender, e) => mLocator.Close();
        }

        // Raised on a pool thread: an array controller gets its modules searched for.
        private void DeviceFound(object sender, ConnectionsChangedEventArgs e)
        {
            string Error;
            // Only controllers get a sub-device search. A failure puts its error text in the
            // status label, marshalled because this does not run on the UI thread.
            if (e.DeviceAffected.IsController && !mLocator.SearchForControllerSubDevices(e.DeviceAffected, false, out Error))
                BeginInvoke((MethodInvoker)(() => lblStatus.Text = Error));
            DevicesChanged(sender, e);
        }

        private void DevicesChanged(object sender, ConnectionsChangedEventArgs e)
        {
            // Events that come before the handle exists are dropped, since BeginInvoke needs a
            // handle.
            if (IsHandleCreated)
                BeginInvoke((MethodInvoker)ListDevices);
        }

        // Refills both lists, keeping the selected device selected.
        private void ListDevices()
        {
            // Selections are captured by reference before the clear, so AddRow can reselect the
            // same AttachedDevice objects when it meets them again.
            AttachedDevice Module = (lstModules.SelectedItem as DisplayedDevice)?.Device;
            AttachedDevice Child = (lstArray.SelectedItem as DisplayedDevice)?.Device;
            lstModules.Items.Clear();
            lstArray.Items.Clear();
            foreach (AttachedDevice Device in mLocator.AttachedDevices)
            {
                // Sub-devices appear only in the array list, under their controller, and never in
                // the module list.
                if (Device.IsControllerSubDevice)
                    continue;
                AddRow(lstModules, Device, Module);
                if (Device.IsController)
                    foreach (AttachedDevice SubDevice in mLocator.FindChildren(Device))
                        AddRow(lstArray, SubDevice, Child);
            }
        }

        private static void AddRow(ListBox List, AttachedDevice Device, AttachedDevice Selected)
        {
            int Row = List.Items.Add(new DisplayedDevice(Device));
            if (ReferenceEquals(Device, Selected))
                List.SelectedIndex = Row;
        }

        private void btnBrowse_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog Dialog = new OpenFileDialog() { Filter = "Firmware files (*.hex;*.qfw)|*.hex;*.qfw" })
                if (Dialog.ShowDialog(this) == DialogResult.OK)
                    ChooseFile(Dialog.FileName);
        }

        /// <summary>
        /// A .hex is firmware; a .qfw is CPLD when its Target option starts with FPGA, else firmware.
        /// Anything else, or a .qfw whose header doesn't parse, is refused with the reason.
        /// </summary>
        internal bool ChooseFile(string FilePath)
        {
            // ToLower makes the match case-insensitive: for example, FW.QFW gives .qfw.
            string Extension = System.IO.Path.GetExtension(FilePath).ToLower();
            // The path, type and header are reset first, so a refused file leaves no type or
            // header from the previous choice.
            mFilePath = txtFile.Text = FilePath;
            mFileType = BootloadFileType.None;
            mHeader = null;

            if (Extension == ".hex")
                mFileType = BootloadFileType.Firmware;
            else if (Extension == ".qfw" && (mHeader = FWHeaderInfo.GetQfwDetails(FilePath)) != null)
            {
                mHeader.FilePath = FilePath;
                string Target = mHeader.GetOption(FWHeaderInfo.OptionTarget);
                // A missing Target option counts as firmware. For example, a Target of FPGA_X
                // gives CPLD, and any other value gives Firmware.
                mFileType = (Target != null && Target.StartsWith("FPGA")) ? BootloadFileType.CPLD : BootloadFileType.Firmware;
            }

            if (mFileType == BootloadFileType.None)
                lblStatus.Text = (Extension == ".qfw" ? "Refused: the .qfw header could not be read" : "Refused: not a .hex or .qfw file");
            else
                lblStatus.Text = mFileType + " file chosen";
            return mFileType != BootloadFileType.None;
        }

        private void btnUpdate_Click(object sender, EventArgs e)
        {
            // The open tab decides which list's selection is the target, not the list that was
            // clicked last.
            BootloadTargetPage Page = (tabPages.SelectedTab == tabArray) ? BootloadTargetPage.Array : BootloadTargetPage.Module;
            DisplayedDevice Target = ((Page == BootloadTargetPage.Array) ? lstArray : lstModules).SelectedItem as DisplayedDevice;

            // IsBusy keeps a second update from starting while one is still running.
            if (Target == null || mFileType == BootloadFileType.None || mWorker.IsBusy)
            {
                lblStatus.Text = "Choose a file and a device first";
                return;
            }

            // The JTAG upload weights its progress by the bytes it moves.
            mProgress = new ProgressUpdateInfo((mFileType == BootloadFileType.CPLD) ? ProgressUpdateInfo.ProgressMode.Bytes : ProgressUpdateInfo.ProgressMode.Basic);
            tmrProgress.Start();
            btnUpdate.Enabled = false;
            lblStatus.Text = "Updating " + Target + "...";
            // The device and page go to the worker as an object array, which mWorker_DoWork
            // unpacks in that order.
            mWorker.RunWorkerAsync(new object[] { Target, Page });
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            if (mProgress != null)
                mProgress.Abort = true;
        }

        private void mWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            object[] Args = (object[])e.Argument;
            // Runs on the worker thread. The returned text is shown by RunWorkerCompleted, and an
            // exception arrives there as e.Error instead.
            e.Result = (mFileType == BootloadFileType.CPLD) ? UpdateCpld(((DisplayedDevice)Args[0]).Device)
                : UpdateFirmware((DisplayedDevice)Args[0], (BootloadTargetPage)Args[1]);
        }

        private void mWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            tmrProgress.Stop();
            // One last tick after the timer stops shows the final percentage.
            tmrProgress_Tick(sender, e);
            lblStatus.Text = (e.Error != null) ? "Error: " + e.Error.Message : (string)e.Result;
            btnUpdate.Enabled = true;
        }

        private void tmrProgress_Tick(object sender, EventArgs e)
        {
            prgUpdate.Value = (int)mProgress.Percent;
        }

        private string UpdateCpld(AttachedDevice Device)
        {
            // Reads the JTAG image from the header parsed in ChooseFile, so no second parse of the
            // file is needed.
            JtagImage Image = Renmeza.Torridon.QfwFile.QfwFpgaReader.ReadImage(mHeader, FPGAType.JTAG) as JtagImage;
            if (Image == null)
                return "The CPLD image could not be read";
            if (!mLocator.ConnectToDevice(Device))
                return "Could not connect to the device";
            // Sizes the sub-task by the algorithm plus data byte count, matching the Bytes mode
            // chosen in btnUpdate_Click.
            mProgress.StartSubTask(Image.AlgoSize + Image.DataSize, 100);
            try
            {
                // Uses the terminal link when the device has one, and otherwise its USB link.
                return "CPLD update: " + JtagUSBProgrammer.UploadJtagCode(Device.TerminalComms != null ? Device.TerminalComms.commonIO : Device.UsbComms.commonIO, Image, mProgress);
            }
            finally
            {
                // The connection is closed whether the upload returns or throws.
                Device.CloseConnection();
            }
        }

        /// <summary>
        /// Serial modules and modules behind an array controller go through the PIC18 serial
        /// bootloader; USB boot devices through their PIC18 bootloader; multi-mode devices through
        /// the PIC32 bootloader.
        /// </summary>
        private string UpdateFirmware(DisplayedDevice Target, BootloadTargetPage Page)
        {
            AttachedDevice Device = Target.Device;
            // Every Array-page target counts as serial, whatever its own connection type.
            bool Serial = (Page == BootloadTargetPage.Array || Device.ConnectionType == Device_ConnectionType.Serial);
            // Serial or UsbBoot4550 gives PIC18F4550, UsbBoot87J50 gives PIC18F87J50, and any
            // other device gets PIC32MZ.
            VirtualPic Pic = new VirtualPic((Serial || Device.UsbConnectionType == Usb_ConnectionType.UsbBoot4550) ? VirtualPic.TargetChipType.PIC18F4550
                : (Device.UsbConnectionType == Usb_ConnectionType.UsbBoot87J50) ? VirtualPic.TargetChipType.PIC18F87J50 : VirtualPic.TargetChipType.PIC32MZ);
            HexInterpreter Hex = new HexInterpreter(mFilePath);

            // A zero from ReadHEX or an invalid result refuses the file before any connection is
            // opened.
            if (Hex.ReadHEX(ref Pic) == 0 || !Hex.IsValid)
                return "The firmware file could not be read";
            if (Serial)
                return UpdateSerial(Device, Pic, Page == BootloadTargetPage.Array) ?? "Firmware update complete";

            if (Pic.Chip == VirtualPic.TargetChipType.PIC32MZ)
                Target.setBLRequested(true);
            if (!mLocator.ConnectToDevice(Device))
                return "Could not connect to the device";
            try
            {
                IUsbBootloader Loader;
                // The loader follows the chip chosen above. For PIC32, the terminal link is used
                // over USB when the device has one.
                if (Pic.Chip == VirtualPic.TargetChipType.PIC18F4550)
                    Loader = new BootLoaderPic4550(Pic, Device.UsbComms, (float)Device.IdentityInfo.BootloaderVer);
                else if (Pic.Chip == VirtualPic.TargetChipType.PIC18F87J50)
                    Loader = new BootloaderPicJ(Pic, Device.UsbComms);
                else if (Device.TerminalComms != null)
                    Loader = new BootloaderPic32mm(Pic, Device.TerminalComms);
                else
                    Loader = new BootloaderPic32mm(Pic, Device.UsbComms);
                // The PIC32 bootloader leaves boot mode itself at the end of ProgramDevice.
                return (Loader.ProgramDevice(mProgress) && (Pic.Chip == VirtualPic.TargetChipType.PIC32MZ || Loader.ExecuteCode())) ? "Firmware update complete" : "Firmware update failed";
            }
            finally
            {
                Device.CloseConnection();
            }
        }

        /// <summary>
        /// Returns null on success, else the reason. On the Array page the controller's port is
        /// switched through to the module's slot for the update.
        /// </summary>
        private string UpdateSerial(AttachedDevice Device, VirtualPic Pic, bool ThroughController)
        {
            // Through a controller, the COM port and open link belong to the parent controller,
            // not to the module.
            AttachedDevice PortOwner = ThroughController ? Device.ParentDevice : Device;
            string ComPort = PortOwner.DeviceTarget.DevicePath;
            string Response = null;
            bool Bypass = false;
            UsartBootLoader Loader = new UsartBootLoader();

            // The existing link is closed so the loader can open the COM port itself.
            PortOwner.CloseConnection();
            try
            {
                // On the Array page, a first connection, differing only in its last argument, asks
                // the controller to switch its port to the module's address. Bypass records that
                // this succeeded, so the finally block undoes it.
                if (ThroughController && !(Loader.ConnectPic(ComPort, 19200, false, false, true) && (Bypass = Loader.StartPortUpdate(Convert.ToInt32(Device.DeviceTarget.Address), out Response, false))))
                    return "The controller refused port " + Device.DeviceTarget.Address + ": " + Response;
                if (!Loader.ConnectPic(ComPort, 19200, false, false, false))
                    return "The device did not enter boot mode";
                // A return of 0 from Write counts as a failed update.
                if (Loader.Write(ref Pic, true, false, mProgress) == 0)
                    return "Firmware update failed";
                // Execute is called on the loader before success is reported.
                Loader.Execute();
                return null;
            }
            finally
            {
                // EndPortUpdate runs only when the port switch succeeded, and before the port is
                // released.
                if (Bypass)
                    Loader.EndPortUpdate();
                Loader.DisconnectPic();
            }
        }
    }
}
