using Renmeza.Torridon.Devices;

namespace Renmeza.Torridon.ModuleSelector
{
    /// <summary>
    /// Marshals PhysicalDeviceDisplay.RefreshDeviceDisplay to the UI thread.
    /// </summary>
    internal delegate void RefreshDeviceDisplayDelegate(AttachedDevice Device, AttachedDevice[] ChildDevices);
}
