/*
 * Parses FPGA version strings of the form "upper.lower" into two integers and orders versions by
 * the upper part, then the lower part. A string with no dot gets a lower part of 0, and any parse
 * failure (including null input) sets both parts to -1.
 */
using System;

namespace Renmeza.Torridon.Devices
{
    public class FpgaVersionNumber
    {
        public int VersionUpper;
        public int VersionLower;
        public FpgaVersionNumber(String VersionStr)
        {
            try
            {
                // Only the first dot splits the string, so "3.1.2" puts "1.2" in the lower part;
                // that fails to parse and sets both parts to -1.
                int DotPos = VersionStr.IndexOf(".");
                if (DotPos != -1)
                {
                    VersionUpper = Convert.ToInt32(VersionStr.Substring(0, DotPos),System.Globalization.CultureInfo.GetCultureInfo("en"));
                    VersionLower = Convert.ToInt32(VersionStr.Substring(DotPos + 1),System.Globalization.CultureInfo.GetCultureInfo("en"));
                }
                else
                {
                    // For example, "7" gives 7.0, which compares equal to "7.0".
                    VersionUpper = Convert.ToInt32(VersionStr, System.Globalization.CultureInfo.GetCultureInfo("en"));
                    VersionLower = 0;
                }
            }
            catch
            {
                // A failed parse shows as "-1.-1" from ToString.
                VersionUpper = -1;
                VersionLower = -1;
            }
        }

        public override string ToString()
        {
            return this.VersionUpper.ToString() + "." + this.VersionLower.ToString();
        }

        /// <summary>
        /// An ordered comparison like LessThan, but an equal version returns true.
        /// </summary>
        public bool LessOrEqual(FpgaVersionNumber FpgaVersion)
        {
            if (this.VersionUpper <= FpgaVersion.VersionUpper)
            {
                // The upper parts are already known to be less than or equal here, so the lower
                // parts only matter when the uppers match. For example, 2.5 against 3.1 gives
                // true, but 3.5 against 3.1 gives false.
                if (this.VersionUpper < FpgaVersion.VersionUpper || this.VersionLower <= FpgaVersion.VersionLower)
                    return true;
                else
                    return false;
            }
            return false;
        }
        public bool LessThan(FpgaVersionNumber FpgaVersion)
        {
            if (this.VersionUpper < FpgaVersion.VersionUpper)
            {
                return true;
            }
            else if (this.VersionUpper == FpgaVersion.VersionUpper)
            {
                if (this.VersionLower < FpgaVersion.VersionLower)
                    return true;
                else
                    return false;
            }
            return false;
        }
    }
}
