/*
 * Reads the three comma-separated header lines at the top of a firmware file into an FWHeaderInfo,
 * and writes them back out in the same shape. Line one holds the header version, firmware version
 * and description, line two the compatible products, and line three name=value options. Target
 * entries are split into a target option and a file-type option. GetQfwDetails opens the file and
 * hands the lines to ParseRenmezaFWHeader, which returns null for anything it cannot accept.
 * IsCompatible and GetOption then query the result.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;

namespace Renmeza.Torridon.QfwHeader
{
    [ComVisible(true)]

    public class OptionString
    {
        public string Name;
        public string Setting;
        public OptionString(string Name, string Setting)
        {
            this.Name = Name;
            this.Setting = Setting;
        }

        /// <summary>
        /// Splits at the last =, so a=b=c gives name a=b and setting c. An = at position 0, or no =
        /// at all, throws.
        /// </summary>
        public OptionString(string Option)
        {
            int loc = Option.LastIndexOf("=");
            if (loc < 1)
            {
                throw new ArgumentException("Option string corrupt", Option);
            }
            Name = Option.Substring(0,loc);
            Setting = Option.Substring(loc+1);
        }

        public override string ToString()
        {
            return Name + "=" + Setting;
        }

    }

    [ComVisible(true)]

    public class FWHeaderInfo
    {
        public const string FileTypeLegacy = "Legacy";
        public const string OptionTarget = "Target";
        private const string TargetsFileType = "TargetsFileType";

        public string FilePath;
        public int HeaderVersion;
        public float FirmwareVersion;
        public string FirmwareDescrip;

        /// <summary>
        /// Both arrays are filled through the properties below. A null product list becomes one
        /// empty string, and option slots can be null when a string had no usable =.
        /// </summary>
        string[] mCompatibleProducts;
        OptionString[] mOptions;

        public Boolean IsCompatible(string DeviceName)
        {
            bool bCheckShortNames = false;

            // Names are normalised to begin with QTL, so 1234-A becomes QTL1234-A, with short name
            // QTL1234, the part before the first hyphen.
            if (DeviceName.IndexOf("QTL") != 0)
            {
                DeviceName = "QTL" + DeviceName;
            }

            int i = DeviceName.IndexOf('-');
            string ShortName;
            if (i != -1)
            {
                ShortName = DeviceName.Substring(0, i);
            }
            else
            {
                ShortName = DeviceName;
            }
            // From here on, DeviceName is the short name with no hyphen. In this mode the first
            // branch below never matches, and each product is cut to its own short name instead,
            // so QTL1234-?? then matches QTL1234-B.
            if (DeviceName.Contains("-??"))
            {
                //Unknown variant - check short name compatible
                DeviceName = ShortName;
                bCheckShortNames = true;            
            }

            foreach (string CDS in mCompatibleProducts)
            {
                //If compatable device is a variant or test header also is use that
                if (CDS.Contains("-") && DeviceName.Contains("-"))
                {
                    if (CDS.ToLower() == DeviceName.ToLower())
                    {
                        return true;
                    }
                }
                else if (bCheckShortNames == false)
                {
                    //Compatible with base device
                    if (CDS.ToLower() == ShortName.ToLower())
                    {
                        return true;
                    }
                }
                else
                {
                    //Base devices only fw don't know if its compatible with device.
                    i = CDS.IndexOf('-');
                    string CompatibleShortName;
                    if (i != -1)
                    {
                        CompatibleShortName = CDS.Substring(0, i);
                    }
                    else
                    {
                        CompatibleShortName = CDS;
                    }
                    if (CompatibleShortName.ToLower() == ShortName.ToLower())
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public string GetOption(string OptionName)
        {
            string RetString = null;
            // Tests OptionsList, which returns the same array as mOptions. Null slots are skipped,
            // names compare case-insensitively, the first match wins, and null comes back when
            // nothing matches.
            if (OptionsList != null)
            {

                foreach (OptionString Option in mOptions)
                {
                    if (Option == null)
                    {
                        continue;
                    }

                    if (Option.Name.ToLower() == OptionName.ToLower())
                    {
                        RetString = Option.Setting;
                        break;
                    }
                }
            }
            else
            {
                RetString = null;
            }
            return RetString;
        }
        public string[] CompatibleProducts {
            get
            {
                return mCompatibleProducts;
            }
            set
            {
                if (value == null)
                    mCompatibleProducts = new string[] { "" };
                else
                    mCompatibleProducts = value;
            }
        }

        public string[] Options
        {
            set
            {
                int iLoc = -1;
                int i = 0;
                if (value == null)
                {
                    mOptions = null;
                    return;
                }

                mOptions = new OptionString[value.Length];
                foreach (string Option in value)
                {
                    // Splits at the last =, like OptionString. A string whose = sits at index 0 or
                    // 1, such as a=1, or that has no =, leaves a null slot, so the array keeps one
                    // slot per input string.
                    iLoc = Option.LastIndexOf("=");
                    if (iLoc > 1)
                    {
                        mOptions[i] = new OptionString(Option.Substring(0, iLoc), Option.Substring(iLoc + 1, Option.Length - iLoc -1));
                    }
                    i++;
                    
                }
            }
        }

        public OptionString[] OptionsList
        {
            get
            {
                return mOptions;
            }
            set
            {
                mOptions = value;
            }
        }

        #region Console Information
        public string[] GetHeaderStrings()
        {
            string[] HeaderStrings;
            try
            {
                HeaderStrings = new string[3];

                // The first field is always written as 1, whatever HeaderVersion holds. The
                // version uses the en culture so it prints with a dot, matching the parser.
                HeaderStrings[0] = 1 + "," + FirmwareVersion.ToString(CultureInfo.GetCultureInfo("en")) + "," + FirmwareDescrip;

                HeaderStrings[1] = "";
                foreach (string Device in mCompatibleProducts)
                {
                    HeaderStrings[1] += Device + ",";
                }
                // Trim drops the trailing comma. For the one-empty-string product list, it turns
                // the lone comma into an empty line.
                HeaderStrings[1] = HeaderStrings[1].Trim(',');

                HeaderStrings[2] = "";
                // Null option slots are skipped. A null mOptions throws, and the catch then
                // returns null for the whole result.
                foreach (OptionString Option in mOptions)
                {
                    if (Option == null)
                    {
                        continue;
                    }
                    HeaderStrings[2] += Option.ToString() + ",";
                }
                HeaderStrings[2] = HeaderStrings[2].Trim(',');
            }
            catch
            {
                HeaderStrings = null;
            }
            return HeaderStrings;
        }
        #endregion

        public static FWHeaderInfo ParseRenmezaFWHeader(string Header1, string Header2, string Header3)
        {
            List<string> Options = new List<string>();
            FWHeaderInfo Header = new FWHeaderInfo();
            string[] sHeader1 = Header1.Split(',');
            string[] sHeader2 = Header2.Split(',');
            foreach(string Header3Element in Header3.Split(','))
            {
                // Header3 elements are not trimmed before this test, so only an element starting
                // exactly with the word Target, in any case, is split at its first hyphen.
                // Target=ABC-XYZ yields Target=ABC and TargetsFileType=XYZ, and Target=ABC alone
                // yields TargetsFileType=Legacy.
                if (Header3Element.ToLower().StartsWith(OptionTarget.ToLower()))
                {
                    string[] TargetSplit = Header3Element.Split('-');
                    if (TargetSplit.Length > 0)
                    {
                        Options.Add(TargetSplit[0].Trim());
                    }
                    if (TargetSplit.Length > 1)
                    {
                        Options.Add(TargetsFileType + "=" + TargetSplit[1].Trim());
                    }
                    else
                    {
                        Options.Add(TargetsFileType + "=" + FileTypeLegacy);
                    }
                }
                else
                {
                    Options.Add(Header3Element.Trim());
                }
            }

            for (int i = 0; i < sHeader2.Length; i++)
            {
                sHeader2[i] = sHeader2[i].Trim();
            }

            // A non-numeric version throws here and reaches the caller. Only versions 1 and 2 with
            // exactly three fields on line one are accepted, and anything else returns null.
            int HeaderVersion = Convert.ToInt32(sHeader1[0],CultureInfo.GetCultureInfo("en"));
            if(HeaderVersion == 1 || HeaderVersion == 2)
            {
                if (sHeader1.Length == 3 && sHeader2.Length > 0)
                {
                    Header.HeaderVersion = HeaderVersion;
                    // Parsed with the en culture, so a dot is the decimal separator whatever the
                    // machine's settings.
                    Header.FirmwareVersion = Convert.ToSingle(sHeader1[1], CultureInfo.GetCultureInfo("en"));                
                    Header.FirmwareDescrip = sHeader1[2];
                    Header.CompatibleProducts = sHeader2;
                    Header.Options = Options.ToArray();
                }
                else
                {
                    Header = null;
                }
            }
            else
            {
                Header = null;
            }
            return Header;
        }

        public static FWHeaderInfo GetQfwDetails(string Path)
        {
            StreamReader Sr = null;
            FWHeaderInfo Header = null;
            try
            {
                // Any failure, including a missing file or an absent line that makes Split meet
                // null, is caught and gives a null result. The finally block closes the reader
                // either way.
                Sr = new StreamReader(Path);
                string Header1 = Sr.ReadLine();
                string Header2 = Sr.ReadLine();
                string Header3 = Sr.ReadLine();
                Header = ParseRenmezaFWHeader(Header1, Header2, Header3);
            }
            catch
            {
                Header = null;
            }
            finally
            {
                if (Sr != null)
                {
                    Sr.Close();
                }
            }

            return Header;
        }
    }
}
