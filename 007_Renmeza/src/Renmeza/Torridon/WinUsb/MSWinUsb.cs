/*
 * Interop types matching WinUSB pipe information and the USB interface descriptor, laid out for
 * marshaling.
 */
using System.Runtime.InteropServices;

namespace Renmeza.Torridon.WinUsb
{
    #region Enums

    enum USBD_PIPE_TYPE
    {
        UsbdPipeTypeControl,
        UsbdPipeTypeIsochronous,
        UsbdPipeTypeBulk,
        UsbdPipeTypeInterrupt
    }

    #endregion

    #region Structs

    /// <summary>
    /// Default packing applies here, so padding may follow the enum field and the byte fields.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    struct WINUSB_PIPE_INFORMATION
    {
        internal USBD_PIPE_TYPE PipeType;
        internal byte PipeId;
        internal ushort MaximumPacketSize;
        internal byte Interval;
    }


    /// <summary>
    /// Pack = 1 keeps nine single-byte fields at nine bytes with no padding, the size of a USB
    /// interface descriptor.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    struct USB_INTERFACE_DESCRIPTOR
    {
        internal byte Length;
        internal byte DescriptorType;
        internal byte InterfaceNumber;
        internal byte AlternateSetting;
        internal byte NumEndpoints;
        internal byte InterfaceClass;
        internal byte InterfaceSubClass;
        internal byte InterfaceProtocol;
        internal byte Interface;
    }

    #endregion
}
