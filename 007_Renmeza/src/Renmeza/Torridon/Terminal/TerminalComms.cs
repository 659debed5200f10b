using Renmeza.Torridon.BinaryCommands;
using Renmeza.Support.Progress;

namespace Renmeza.Torridon.Terminal
{
}
