/*
 * Builds an enclosure record from one of its child devices, taking the child's enclosure serial
 * number and its name with " Enclosure" appended.
 */
namespace Renmeza.Torridon.Devices
    {
    public class AttachedEnclosure : AttachedDevice
        {
        internal AttachedEnclosure(AttachedDevice ChildDevice) : base()
            {
            this.mIsEnclosure = true;
            this.IdentityInfo = new DeviceIdentity();
            this.IdentityInfo.SerialNumber = ChildDevice.IdentityInfo.EnclosureSerialNumber;
            this.IdentityInfo.Name = ChildDevice.IdentityInfo.Name + " Enclosure";
            }

        /// <summary>
        /// Exact, case-sensitive equality with PrimarySerialNumber; a null argument matches only
        /// when that value is also null.
        /// </summary>
        internal bool IsEnclosureForDevice(string DeviceEnclosureNumber)
            {
            if (DeviceEnclosureNumber == this.IdentityInfo.PrimarySerialNumber)
                return true;
            else
                return false;
            }
        }
    }
