using System;

namespace Renmeza.Torridon.ModuleSelector
{
    /// <summary>
    /// One software update check result: the version the server offers (null when it could not
    /// be parsed) and the error met while checking, if any.
    /// </summary>
    public class SoftwareUpdateInfo
    {
        public Version BuildVersion;
        public string Error;
    }
}
