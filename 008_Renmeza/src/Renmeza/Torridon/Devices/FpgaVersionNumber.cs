/*
 * Parses an "upper.lower" version string into two integers and compares versions by upper number
 * first, then by lower. Parsing uses English culture. A string without a dot gets a lower part of
 * 0. Any parse failure sets both parts to -1, so bad input compares below any version with
 * non-negative parts.
 */
using System;
using System.Globalization;
using System.Linq;

namespace Renmeza.Torridon.Devices
    {
    public class FpgaVersionNumber
        {
        public int VersionUpper;
        public int VersionLower;

        public FpgaVersionNumber(string VersionStr)
            {
            //covert from string to number
            try
                {
                // Splits at the first dot only: "2.15" gives 2 and 15, while "1.2.3" leaves "2.3"
                // for the lower part, which fails to convert and falls into the catch.
                int BreakPoint = VersionStr.IndexOf(".");
                if (BreakPoint != -1)
                    {
                    VersionUpper = Convert.ToInt32(VersionStr.Substring(0, BreakPoint), CultureInfo.GetCultureInfo("en"));
                    VersionLower = Convert.ToInt32(VersionStr.Substring(BreakPoint + 1), CultureInfo.GetCultureInfo("en"));
                    }
                else
                    {
                    // No dot: "7" becomes 7.0.
                    VersionUpper = Convert.ToInt32(VersionStr, CultureInfo.GetCultureInfo("en"));
                    VersionLower = 0;
                    }
                }
            catch
                {
                // Reached for non-numeric text, overflow or a null string, since the catch takes
                // every exception.
                VersionUpper = -1;
                VersionLower = -1;
                }
            }
        /// <summary>
        /// Leading zeros are not kept: "1.05" parses to lower 5 and prints as "1.5", and a failed
        /// parse prints "-1.-1".
        /// </summary>
        public override string ToString()
            {
            //convert back to string to return
            return VersionUpper.ToString() + "." + VersionLower.ToString();
            }

        /// <summary>
        /// Example: 2.3 against 2.3 gives true and 2.4 against 2.3 gives false, as does 3.0 against
        /// 2.9 because upper numbers decide first. A null argument throws.
        /// </summary>
        public bool LessOrEqual(FpgaVersionNumber FpgaVersion)
            {
            if (this.VersionUpper < FpgaVersion.VersionUpper)
                {// if upper number is less
                return true;
                }
            //if upper number is same
            else if (this.VersionUpper == FpgaVersion.VersionUpper)
                {//and also lower number is same or less, return 'true'
                if (VersionLower <= FpgaVersion.VersionLower)
                    return true;
                else
                    return false;
                }
            else
                {
                return false;
                }
            }

        /// <summary>
        /// Same ordering as LessOrEqual but strict, so equal versions give false.
        /// </summary>
        public bool LessThan(FpgaVersionNumber FpgaVersion)
            {
            if (this.VersionUpper < FpgaVersion.VersionUpper)
                {// if upper number is less
                return true;
                }
            else if (this.VersionUpper == FpgaVersion.VersionUpper)
                {//if uppper number is same and lower numebr less, return 'true'
                if (this.VersionLower < FpgaVersion.VersionLower)
                    return true;
                else
                    return false;
                }
            else
                {
                return false;
                }
            }
        }
    }
