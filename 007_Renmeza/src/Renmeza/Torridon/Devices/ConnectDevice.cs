using Renmeza.Torridon.Devices;
using ftd2xx;

namespace Renmeza.Torridon.Devices
{
}
