/*
 * Holds one OpenParameters object, created with the instance so it starts non-null.
 */
using Renmeza.Torridon.Terminal;

namespace Renmeza.Torridon.Devices
    {
    public class LocateParameters
        {
        public OpenParameters openParameters = new OpenParameters();
        }
    }
