/*
 * Wraps the native calls that WinUsbDevice and the module search need, and uses them to find
 * attached modules. FindAttachedDevicesAndPaths enumerates present devices of one interface class
 * through setupapi, keeps those whose path carries vendor 0x16D0, and test-opens each one to sort
 * it into the free or Locked list. FindAttachedDevicesInformation then takes one of those paths,
 * opens it as a WinUsbDevice, and reads the device descriptor and its serial number string. Each
 * setupapi list and native buffer is released in a finally block, so an early return or an
 * exception does not leak it.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace Renmeza.Torridon.WinUsb
{
    /// <summary>
    /// The kernel32, winusb and setupapi calls behind WinUsbDevice, and the search for attached
    /// modules (USB vendor 0x16D0). Where setupapi cannot be loaded no device is found.
    /// </summary>
    internal static class WinUsbInterface
    {
        /// <summary>
        /// The device interface class passed to SetupDiGetClassDevs and
        /// SetupDiEnumDeviceInterfaces; both calls take it by ref, so it is copied into a local
        /// before use.
        /// </summary>
        private static readonly Guid UsbDeviceInterface = new Guid("A5DCBF10-6530-11D2-901F-00C04FB951ED");
        private const uint DigcfPresent = 0x02;
        private const uint DigcfDeviceInterface = 0x10;
        private const uint SpdrpLocationInformation = 0x0D;
        private const byte StringDescriptorType = 3;

        /// <summary>
        /// Pack of 1 keeps the standard 18-byte USB device descriptor layout.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct USB_DEVICE_DESCRIPTOR
        {
            /// <summary>
            /// Fields follow the USB device descriptor order; changing any type or order shifts
            /// every later field when PtrToStructure fills it.
            /// </summary>
            internal byte Length;
            internal byte DescriptorType;
            internal ushort UsbVersion;
            internal byte DeviceClass;
            internal byte DeviceSubClass;
            internal byte DeviceProtocol;
            internal byte MaxPacketSize0;
            internal ushort VendorId;
            internal ushort ProductId;
            internal ushort DeviceVersion;
            internal byte ManufacturerIndex;
            internal byte ProductIndex;
            internal byte SerialNumberIndex;
            internal byte NumConfigurations;
        }

        /// <summary>
        /// setupapi checks Size against the layout it expects, so callers set it with
        /// Marshal.SizeOf before every call.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct SP_DEVICE_INTERFACE_DATA
        {
            internal int Size;
            internal Guid InterfaceClassGuid;
            internal int Flags;
            internal IntPtr Reserved;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct SP_DEVINFO_DATA
        {
            internal int Size;
            internal Guid ClassGuid;
            internal int DevInst;
            internal IntPtr Reserved;
        }

        #region P/Invoke

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        internal static extern SafeFileHandle CreateFile(string FileName, uint DesiredAccess, int ShareMode, IntPtr SecurityAttributes, int CreationDisposition, int FlagsAndAttributes, int TemplateFile);

        [DllImport("winusb.dll", SetLastError = true)]
        internal static extern bool WinUsb_Initialize(SafeFileHandle DeviceHandle, ref IntPtr InterfaceHandle);

        [DllImport("winusb.dll", SetLastError = true)]
        internal static extern bool WinUsb_QueryInterfaceSettings(IntPtr InterfaceHandle, byte AlternateInterfaceNumber, ref USB_INTERFACE_DESCRIPTOR UsbAltInterfaceDescriptor);

        [DllImport("winusb.dll", SetLastError = true)]
        internal static extern bool WinUsb_QueryPipe(IntPtr InterfaceHandle, byte AlternateInterfaceNumber, byte PipeIndex, ref WINUSB_PIPE_INFORMATION PipeInformation);

        [DllImport("winusb.dll", SetLastError = true)]
        internal static extern bool WinUsb_SetPipePolicy(IntPtr InterfaceHandle, byte PipeID, uint PolicyType, uint ValueLength, ref byte Value);

        /// <summary>
        /// Same native entry point as WinUsb_SetPipePolicy, declared again so that policies with a
        /// four-byte value can be passed as a uint instead of a byte.
        /// </summary>
        [DllImport("winusb.dll", SetLastError = true, EntryPoint = "WinUsb_SetPipePolicy")]
        internal static extern bool WinUsb_SetPipePolicy1(IntPtr InterfaceHandle, byte PipeID, uint PolicyType, uint ValueLength, ref uint Value);

        [DllImport("winusb.dll", SetLastError = true)]
        internal static extern bool WinUsb_GetDescriptor(IntPtr InterfaceHandle, byte DescriptorType, byte Index, ushort LanguageID, IntPtr Buffer, int BufferLength, out int LengthTransferred);

        [DllImport("winusb.dll", SetLastError = true)]
        internal static extern bool WinUsb_Free(IntPtr InterfaceHandle);

        [DllImport("winusb.dll", SetLastError = true)]
        internal static extern bool WinUsb_WritePipe(IntPtr InterfaceHandle, byte PipeID, byte[] Buffer, uint BufferLength, ref uint LengthTransferred, IntPtr Overlapped);

        [DllImport("winusb.dll", SetLastError = true)]
        internal static extern bool WinUsb_ReadPipe(IntPtr InterfaceHandle, byte PipeID, byte[] Buffer, uint BufferLength, ref uint LengthTransferred, IntPtr Overlapped);

        [DllImport("setupapi.dll", SetLastError = true)]
        private static extern IntPtr SetupDiGetClassDevs(ref Guid ClassGuid, IntPtr Enumerator, IntPtr HwndParent, uint Flags);

        [DllImport("setupapi.dll", SetLastError = true)]
        private static extern bool SetupDiEnumDeviceInterfaces(IntPtr DeviceInfoSet, IntPtr DeviceInfoData, ref Guid InterfaceClassGuid, uint MemberIndex, ref SP_DEVICE_INTERFACE_DATA DeviceInterfaceData);

        [DllImport("setupapi.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool SetupDiGetDeviceInterfaceDetail(IntPtr DeviceInfoSet, ref SP_DEVICE_INTERFACE_DATA DeviceInterfaceData, IntPtr DeviceInterfaceDetailData, int DetailSize, out int RequiredSize, ref SP_DEVINFO_DATA DeviceInfoData);

        [DllImport("setupapi.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool SetupDiGetDeviceRegistryProperty(IntPtr DeviceInfoSet, ref SP_DEVINFO_DATA DeviceInfoData, uint Property, out uint PropertyRegDataType, byte[] PropertyBuffer, int PropertyBufferSize, out int RequiredSize);

        [DllImport("setupapi.dll", SetLastError = true)]
        private static extern bool SetupDiDestroyDeviceInfoList(IntPtr DeviceInfoSet);

        #endregion

        /// <summary>
        /// Lists the attached modules as device path to USB port (e.g. "Port_#0002.Hub_#0003").
        /// A module that another program holds open cannot be opened here and goes to Locked.
        /// </summary>
        internal static Dictionary<string, string> FindAttachedDevicesAndPaths(out List<string> Locked)
        {
            Dictionary<string, string> devices = new Dictionary<string, string>();
            Locked = new List<string>();
            Guid guid = UsbDeviceInterface;

            try
            {
                // Present plus device-interface flags limit the set to currently attached devices
                // listed by interface; a result of -1 is the invalid-handle failure value, and an
                // empty dictionary is returned.
                IntPtr infoSet = SetupDiGetClassDevs(ref guid, IntPtr.Zero, IntPtr.Zero, DigcfPresent | DigcfDeviceInterface);
                if (infoSet == new IntPtr(-1))
                    return devices;

                try
                {
                    SP_DEVICE_INTERFACE_DATA ifaceData = new SP_DEVICE_INTERFACE_DATA();
                    ifaceData.Size = Marshal.SizeOf(ifaceData);
                    // Enumeration ends when SetupDiEnumDeviceInterfaces returns false past the
                    // last member; ifaceData is reused, so only its Size must stay set.
                    for (uint index = 0; SetupDiEnumDeviceInterfaces(infoSet, IntPtr.Zero, ref guid, index, ref ifaceData); index++)
                    {
                        SP_DEVINFO_DATA infoData = new SP_DEVINFO_DATA();
                        infoData.Size = Marshal.SizeOf(infoData);
                        int size;
                        // This first call, with no buffer, is made only to learn the required
                        // detail size; its false result is expected and ignored.
                        SetupDiGetDeviceInterfaceDetail(infoSet, ref ifaceData, IntPtr.Zero, 0, out size, ref infoData);
                        IntPtr detail = Marshal.AllocHGlobal(size);
                        string path = null;
                        try
                        {
                            // cbSize of SP_DEVICE_INTERFACE_DETAIL_DATA_W: 8 on 64-bit, 6 on 32-bit.
                            Marshal.WriteInt32(detail, (IntPtr.Size == 8) ? 8 : 6);
                            // The device path follows the four-byte cbSize field in the detail
                            // structure, hence the read at offset 4.
                            if (SetupDiGetDeviceInterfaceDetail(infoSet, ref ifaceData, detail, size, out size, ref infoData))
                                path = Marshal.PtrToStringUni(detail + 4);
                        }
                        finally
                        {
                            Marshal.FreeHGlobal(detail);
                        }

                        // The comparison is case-insensitive because paths may carry "vid_16d0" in
                        // lower case. Any other vendor, or a path that could not be read, is
                        // skipped before any registry read or open.
                        if ((path == null) || (path.ToUpper().Contains("VID_16D0") == false))
                            continue;

                        byte[] port = new byte[512];
                        uint regType;
                        string location = "";
                        // The property arrives as UTF-16 bytes with a trailing null. For example,
                        // 42 bytes decode to "Port_#0002.Hub_#0003" after TrimEnd. If the property
                        // cannot be read, the location stays an empty string.
                        if (SetupDiGetDeviceRegistryProperty(infoSet, ref infoData, SpdrpLocationInformation, out regType, port, port.Length, out size))
                            location = System.Text.Encoding.Unicode.GetString(port, 0, size).TrimEnd('\0');

                        // The open only tests whether the device is free, and the handle is
                        // disposed at once. A module whose open fails is reported in Locked and
                        // left out of the dictionary.
                        using (SafeFileHandle handle = CreateFile(path, 0xC0000000, 3, IntPtr.Zero, 3, 0x40000080, 0))
                        {
                            if (handle.IsInvalid)
                                Locked.Add(path);
                            else
                                devices[path] = location;
                        }
                    }
                }
                finally
                {
                    // Runs even when the loop returns early or throws, so the device info list is
                    // always destroyed once it has been created.
                    SetupDiDestroyDeviceInfoList(infoSet);
                }
            }
            catch (DllNotFoundException)
            {
            }
            catch (EntryPointNotFoundException)
            {
            }

            // If winusb or setupapi is missing, this returns the devices gathered before the
            // failure, which is none when the first native call fails.
            return devices;
        }

        /// <summary>
        /// Reads the serial number string descriptor of the module at DevicePath; null when it
        /// cannot be read.
        /// </summary>
        internal static string FindAttachedDevicesInformation(string DevicePath, uint Timeout)
        {
            string serial = null;
            // Both the write and the read timeouts are set before Open, so that every transfer on
            // this short-lived device uses the caller's Timeout.
            WinUsbDevice device = new WinUsbDevice(DevicePath);
            device.WriteTimeout = Timeout;
            device.commonIO.fmReadTimeout = Timeout;

            if (device.Open())
            {
                IntPtr buffer = Marshal.AllocHGlobal(255);
                try
                {
                    int read;
                    USB_DEVICE_DESCRIPTOR info = new USB_DEVICE_DESCRIPTOR();
                    // Descriptor type 1 with index 0 asks for the device descriptor, and the
                    // request length is exactly the 18-byte struct size.
                    if (WinUsb_GetDescriptor(device.WinUsbHandle, 1, 0, 0x0409, buffer, Marshal.SizeOf(info), out read))
                    {
                        info = (USB_DEVICE_DESCRIPTOR)Marshal.PtrToStructure(buffer, typeof(USB_DEVICE_DESCRIPTOR));
                        // An index of 0 means the device declares no serial string. Otherwise, the
                        // first two bytes of the string descriptor are its length and type,
                        // followed by UTF-16 text. For example, read = 26 gives (26 - 2) / 2 = 12
                        // characters. A reply of two bytes or fewer leaves serial null.
                        if ((info.SerialNumberIndex != 0) && WinUsb_GetDescriptor(device.WinUsbHandle, StringDescriptorType, info.SerialNumberIndex, 0x0409, buffer, 255, out read) && (read > 2))
                            serial = Marshal.PtrToStringUni(buffer + 2, (read - 2) / 2);
                    }
                }
                finally
                {
                    Marshal.FreeHGlobal(buffer);
                    // The WinUsb interface handle is freed before Close releases the device, and
                    // this also happens when a descriptor read fails.
                    WinUsb_Free(device.WinUsbHandle);
                    device.Close();
                }
            }

            return serial;
        }
    }
}
