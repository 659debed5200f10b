using System;
using Renmeza.Torridon.Terminal;
using Renmeza.Support.Progress;

namespace Renmeza.Torridon.Bootload
{
    /// <summary>
    /// Each call returns false on failure; erase is expected before program, and execute last.
    /// </summary>
    public interface IUsbBootloader
    {
        /// <summary>
        /// Start the device code
        /// </summary>
        bool ExecuteCode();

        /// <summary>
        /// Erase the device
        /// </summary>
        bool EraseDevice(ProgressUpdateInfo Progress);

        /// <summary>
        /// Program the device.
        /// </summary>
        bool ProgramDevice(ProgressUpdateInfo Progress);
    }
}
