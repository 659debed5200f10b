using System.Windows.Forms;
using Renmeza.Torridon.Devices;
using Renmeza.Torridon.StandardModules;
using Renmeza.Torridon.Helpers;
using Monkey.Resources;
using Renmeza.Torridon.WinUsb;
using Renmeza.Definitions.Physical;

namespace TestMonkey
{
    public partial class PowerMainScreen : AbstractMainScreen
    {

        // define how many points we push to the powermodule scope
        // we want to see about 30 seconds of data
        // 30 seconds / ( (time duration per point / 1000 == secs per point) * points visible )
        private static readonly int PUSH_CHART_LENGTH = 60;
    }
}
