/*
 * Enumerations for how a device is connected, which mode it runs in and how far a scan has got;
 * each Description attribute holds a member's display text.
 */
using System;
using Renmeza.Support.Progress;
using Renmeza.Torridon.Terminal;
using Renmeza.Torridon.BinaryCommands;
using System.ComponentModel;

namespace Renmeza.Torridon.Devices
{
    /// <summary>
    /// Members take implicit values 0 to 4 in declaration order, so DirectWinUsb is the default
    /// value.
    /// </summary>
    public enum Usb_ConnectionType {
        [Description("Direct")]
        DirectWinUsb,

        [Description("Terminal")]
        TerminalWinUsb,

        [Description("4550 Boot")]
        UsbBoot4550,

        [Description("87J50 Boot")]
        UsbBoot87J50,

        [Description("None")]
        None
    }

    public enum Ethernet_ConnectionType {
        [Description("ReST")]
        Rest,

        [Description("TCP")]
        Tcp,

        [Description("Telnet")]
        Telnet,

        [Description("None")]
        None
    }

    /// <summary>
    /// None is declared first here, so it is zero and the default value, while the other enums in
    /// this file declare None last.
    /// </summary>
    public enum Device_ConnectionType {
        [Description("None")]
        None,

        [Description("USB")]
        Usb,

        [Description("Serial")]
        Serial,

        [Description("Ethernet")]
        Ethernet,

        [Description("Array Controller")]
        ArrayController,

        [Description("Fixture Hub")]
        FixtureHub


    }
    public enum Device_Mode {

        [Description("Bootload")]
        BootloaderMode,

        [Description("Run")]
        RunMode,

        [Description("None")]
        None
    }

    public enum ScanStautus{
        Starting,
        Running,
        Stopped
    }

 
}
