/*
 * Enums naming which page and which file type a bootload targets; None comes first, so it is each
 * enum's zero and default value.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using System.Net.NetworkInformation;
using System.Timers;
using Renmeza.JTAG;
using Renmeza.Support;
using Renmeza.Support.Progress;
using Renmeza.Torridon.Bootload;
using Renmeza.Torridon.BinaryCommands;
using Renmeza.Torridon.Devices;
using Renmeza.Torridon.FixtureFlash;
using Renmeza.Torridon.Terminal;
using Microsoft.Win32;

namespace Torridon_Updater_2
{
    enum BootloadTargetPage
    {
        None,
        Module,
        Array
    }

    enum BootloadFileType
    {
        None,
        Firmware,
        CPLD
    }

}
