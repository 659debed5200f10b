using System;
using System.Collections.Generic;
using System.Linq;

namespace Renmeza.Support
{
    /// <summary>
    /// Helper class to interpret a simple CSV string into a set of settings - each setting may or may not have a value attached to it |
    /// For example name=joe,age=37 etc
    /// </summary>
    public class CSV
    {
        /// <summary>
        /// Split the input string by commas. Deal with any quotes accordingly.
        /// </summary>
        /// <param name="ReadLine"></param>
        /// <returns></returns>
        public static string[] CsvLineSplitter(string ReadLine)
        {
            bool InsideQuote = false;

            List<string> outputOld = new List<string>();

            int startpos = 0;
            int charcount = 0;
            int endOfwordPos = -1;

            string[] Output;

            bool checkforquote = false;

            bool SkipThisIteration = false;

            try
            {
                // A backslash skips the check of the next character, so an escaped quote or comma
                // never toggles quoting or splits; a trailing backslash pushes i past the end and
                // the catch returns null.
                for (int i = 0; i < ReadLine.Length; i++)
                {

                    if (ReadLine[i] == '\\')
                    {
                        SkipThisIteration = true;
                        i++;
                    }
                    else
                    {
                        SkipThisIteration = false;
                    }

                    // Quotes only toggle state; they stay in the text and are stripped later, and
                    // only from chunks that opened a quote.
                    if (ReadLine[i] == '"' && InsideQuote != false && SkipThisIteration == false)
                    {
                        InsideQuote = false;
                    }
                    else if (ReadLine[i] == '"' && InsideQuote == false && SkipThisIteration == false)
                    {
                        InsideQuote = true;
                        checkforquote = true;
                    }

                    // A comma inside quotes is kept as part of the current chunk.
                    if (ReadLine[i] == ',' && !InsideQuote && !SkipThisIteration)
                    {
                        string chunk;

                        // Only chunks that contained an opening quote have their unescaped quotes
                        // removed; in others, quotes are left as typed.
                        if (checkforquote)
                        {
                            charcount = i - startpos;
                            // This end position is the comma, as in the unquoted branch;
                            // it only feeds the check after the loop.
                            endOfwordPos = startpos + charcount;
                            chunk = ReadLine.Substring(startpos, charcount).Trim();

                            // Removing a quote shifts the rest left, so j steps back to re-examine
                            // the same index; a quote preceded by a backslash is kept.
                            for (int j = 0; j < chunk.Length; j++)
                            {
                                if (chunk[j] == '\"')
                                {
                                    if (j == 0 || (j > 0 && chunk[j - 1] != '\\'))
                                    {
                                        chunk = chunk.Remove(j, 1);
                                        j--;
                                    }
                                }
                            }

                            outputOld.Add(chunk);
                        }
                        else
                        {
                            charcount = i - startpos;
                            endOfwordPos = startpos + (charcount);
                            chunk = ReadLine.Substring(startpos, charcount).Trim();

                            outputOld.Add(chunk);
                        }

                        startpos = i + 1;
                        checkforquote = false;
                    }
                }

                // Adds the text after the last comma. With "a,b" the end position is 1 against a
                // limit of 2, so "b" is added; with "a," it is 1 against 1, so no empty trailing
                // chunk is added.
                if (endOfwordPos < ReadLine.Length - 1)
                {
                    if (!checkforquote)
                    {
                        charcount = ReadLine.Length - startpos;
                        string chunk = ReadLine.Substring(startpos, charcount).Trim();

                        outputOld.Add(chunk);
                    }
                    else
                    {
                        charcount = ReadLine.Length - startpos;
                        string chunk = ReadLine.Substring(startpos, charcount).Trim();

                        for (int j = 0; j < chunk.Length; j++)
                        {
                            if (chunk[j] == '\"')
                            {
                                if (j == 0 || (j > 0 && chunk[j - 1] != '\\'))
                                {
                                    chunk = chunk.Remove(j, 1);
                                    j--;
                                }
                            }
                        }

                        outputOld.Add(chunk);
                    }

                }

                Output = new string[outputOld.Count];
                for (int i = 0; i < outputOld.Count; i++)
                {
                    // Every backslash is dropped here, after the quote handling has used them, so
                    // a literal backslash cannot survive.
                    Output[i] = outputOld[i].Replace("\\", "");
                }

            }
            catch
            {
                // Any failure, including a null input or a trailing backslash, gives null rather
                // than a partial list.
                Output = null;
            }

            return Output;
        }


        /// <summary>
        /// Same splitting as CsvLineSplitter, but in quoted chunks only the backslash before each
        /// character is removed, so an escaped backslash keeps one of its pair; unquoted chunks
        /// keep their backslashes.
        /// </summary>
        public static string[] CsvLineSplitterNew(string ReadLine)
        {
            bool InsideQuote = false;

            List<string> outputOld = new List<string>();

            int startpos = 0;
            int charcount = 0;
            int endOfwordPos = -1;

            string[] Output;

            bool checkforquote = false;

            bool SkipThisIteration = false;

            bool LastWasBackslash = false;

            try
            {
                for (int i = 0; i < ReadLine.Length; i++)
                {
                    if (ReadLine[i] == '\\')
                    {
                        SkipThisIteration = true;

                        i++;
                    }
                    else
                    {
                        SkipThisIteration = false;
                    }

                    if (ReadLine[i] == '"' && InsideQuote != false && SkipThisIteration == false)
                    {
                        InsideQuote = false;
                    }
                    else if (ReadLine[i] == '"' && InsideQuote == false && SkipThisIteration == false)
                    {
                        InsideQuote = true;
                        checkforquote = true;
                    }

                    if (ReadLine[i] == ',' && !InsideQuote && !SkipThisIteration)
                    {
                        string chunk;

                        if (checkforquote)
                        {
                            // Reset per chunk so a backslash removed at the end of one chunk does
                            // not affect the next.
                            LastWasBackslash = false;

                            charcount = i - startpos;
                            endOfwordPos = startpos + charcount;
                            chunk = ReadLine.Substring(startpos, charcount).Trim();

                            for (int j = 0; j < chunk.Length; j++)
                            {
                                if (chunk[j] == '\"')
                                {
                                    if (j == 0 || (j > 0 && chunk[j - 1] != '\\'))
                                    {
                                        chunk = chunk.Remove(j, 1);
                                        j--;
                                        continue;
                                    }

                                }
                                
                                // Removes the escaping backslash; setting LastWasBackslash stops
                                // the kept character from being treated as an escape for the one
                                // after it, so "\\\\x" keeps one backslash.
                                if (j > 0 && chunk[j - 1] == '\\' && !LastWasBackslash)
                                {
                                    chunk = chunk.Remove(j - 1, 1);
                                    j--;
                                    LastWasBackslash = true;
                                }
                                else
                                {
                                    LastWasBackslash = false;
                                }
                            }

                            outputOld.Add(chunk);
                        }
                        else
                        {


                            charcount = i - startpos;
                            endOfwordPos = startpos + (charcount);
                            chunk = ReadLine.Substring(startpos, charcount).Trim();

                            outputOld.Add(chunk);
                        }

                        startpos = i + 1;
                        checkforquote = false;
                    }
                }

                // Same trailing-chunk rule as in CsvLineSplitter.
                if (endOfwordPos < ReadLine.Length - 1)
                {
                    if (!checkforquote)
                    {
                        charcount = ReadLine.Length - startpos;
                        string chunk = ReadLine.Substring(startpos, charcount).Trim();

                        outputOld.Add(chunk);
                    }
                    else
                    {
                        LastWasBackslash = false;

                        charcount = ReadLine.Length - startpos;
                        string chunk = ReadLine.Substring(startpos, charcount).Trim();

                        for (int j = 0; j < chunk.Length; j++)
                        {
                            if (chunk[j] == '\"')
                            {
                                if (j == 0 || (j > 0 && chunk[j - 1] != '\\'))
                                {
                                    chunk = chunk.Remove(j, 1);
                                    j--;
                                    continue;
                                }
                            }
                          
                            if (j > 0 && chunk[j - 1] == '\\' && !LastWasBackslash)
                            {
                                chunk = chunk.Remove(j - 1, 1);
                                j--;
                                LastWasBackslash = true;
                            }
                            else
                            {
                                LastWasBackslash = false;
                            }
                        }

                        outputOld.Add(chunk);
                    }

                }

                Output = new string[outputOld.Count];
                for (int i = 0; i < outputOld.Count; i++)
                {
                    // Unlike CsvLineSplitter, backslashes are not stripped wholesale here.
                    Output[i] = outputOld[i];
                }

            }
            catch
            {
                Output = null;
            }

            return Output;
             
        }

        /// <summary>
        /// Code to parse a list of CSV type setting lines, quoting any line that contains a comma - allowing an unbounded list of settings|
        /// The value split character doesn't have to appear in any particular place, independent of whitesapce (trimmed).| 
        /// </summary>
        /// <param name="Lines"> Lines that were read from the stream</param>
        /// <returns>List of the settings. Returns null if no settings could be split or a setting is invalid</returns>
        public static List<StringSetting> ParseCsvSettingLines(List<string> Lines)
        {
            string CsvrLine ="";
            foreach(string l in Lines)
            {
                // A line holding a comma is wrapped in quotes so the splitter keeps it whole; a
                // line that already holds quotes is not escaped.
                if(l.Contains(","))
                {
                    //take account of strings with commas in
                    CsvrLine = CsvrLine + "\"" + l + "\""+ ",";
                }
                else
                {
                    CsvrLine = CsvrLine + l + ",";
                }
            }
                
            // Removes the trailing comma, and also any commas at either end of the joined text, so
            // an empty last line is lost.
            CsvrLine = CsvrLine.Trim(new char[] { ',' });

            return ParseCsvSettingString(CsvrLine);

        }

        public static List<StringSetting> ParseCsvSettingString (string Settings)
        {
            List<StringSetting> FinalOutput = new List<StringSetting>();
            StringSetting tSetting;

            string[] RawCsvSplit = CsvLineSplitter(Settings);    //split with comma delimiter

            // Null from the splitter, an error, becomes a null list rather than an empty one.
            if ((RawCsvSplit == null) || (RawCsvSplit.Length == 0)) //handle no settings could be split
            {
                FinalOutput = null;
                return FinalOutput;
            }

            foreach (string item in RawCsvSplit)
            {
                // Only the first '=' splits, so "url=a=b" gives name "url" and value "a=b". An
                // empty item, as from ",,", has no '=' and fails the whole list.
                int pos = item.IndexOf('=');  //Find index of '=' character
                if (pos >= 0)							//character has been found 
                {
                    string set = item.Substring(0, pos).Trim();		//characters before '=' must be the setting name
                    string val = item.Substring(pos + 1).Trim();		//characters immediately after '=' are the value

                    tSetting = new StringSetting();				   // create new setting
                    tSetting.Setting = set;
                    tSetting.Value = val;							// add to return data
                    FinalOutput.Add(tSetting);
                }
                else
                {
                    // One item without '=' discards all settings parsed so far.
                    FinalOutput = null;
                    break;																		// '=' sign not found - indicates invalid csv setting list
                }
            }

            return FinalOutput;

        }


        /// <summary>
        /// Parses a single item without splitting on commas; null when there is no '='.
        /// </summary>
        public static StringSetting ParseSettingString(string Item)
        {

            int pos = Item.IndexOf('=');  //Find index of '=' character
            if (pos >= 0)     //character has been found 
            {
                string set = Item.Substring(0, pos).Trim(); //characters before '=' must be the setting name
                string val = Item.Substring(pos + 1).Trim(); //characters immediately after '=' are the value

                return new StringSetting { Setting = set, Value = val };    // add to return data
            }

            // '=' sign not found - indicates invalid csv setting list
            return null;

        }


        #region SettingsGroup
        public class StringSetting
        {
            public String Setting;
            public String Value;
        }

        public class SettingsGroup
        {
            public List<StringSetting> Settings;

            /// <summary>
            /// Create empty settings group, then use Setting() to populate
            /// </summary>
            public SettingsGroup()
            {
                Settings = new List<StringSetting>();
            }

            /// <summary>
            /// Populate a SettingsGroup from a comma-seperated list
            /// </summary>
            /// <param name="Params"></param>
            public SettingsGroup(string Params)
            {
                // When parsing fails the group is empty, so the lookups below find nothing.
                Settings = ParseCsvSettingString(Params) ?? new List<StringSetting>();
            }

            public SettingsGroup(List<string> Params)
            {
                Settings = ParseCsvSettingLines(Params);
            }

            /// <summary>
            /// Attempt to read setting |
            /// </summary>
            /// <param name="Setting"></param>
            /// <returns></returns>
            public string GetValue(string Setting)
            {

                // Lookup compares lower-cased names, so names match case-insensitively; with
                // duplicates the first one wins.
                foreach (StringSetting s in Settings)
                {
                    if (Setting.ToLower() == s.Setting.ToLower())      //find desired setting
                    {
                        return s.Value;
                    }
                }

                return null;
            }

            /// <summary>
            /// Attempt to read  all values of a setting |
            /// </summary>
            /// <param name="Setting"></param>
            /// <returns>List of strings</returns>
            public List<string> GetAllValues(string Setting)
            {
                List<string> values = new List<string>();

                foreach (StringSetting s in Settings)
                {
                    if (Setting.ToLower() == s.Setting.ToLower())      //find desired setting
                    {
                        values.Add(s.Value);
                    }
                }

                // Null rather than an empty list when the setting is absent.
                if (values.Count == 0)
                {
                    return null;
                }

                return values;
            }

            /// <summary>
            /// Get list of all the setting strings
            /// </summary>
            /// <returns></returns>
            public List<string> GetSettingNames()
            {
                List<string> listofsettings = new List<string>();
                foreach (StringSetting s in Settings)
                {

                     listofsettings.Add(s.Setting);
                    
                }
                return listofsettings;
            }

            /// <summary>
            /// Find a StringSetting by name
            /// </summary>
            /// <param name="Setting">Name of setting to look for</param>
            /// <returns>Found StringSetting or null</returns>
            public StringSetting GetSettingData(string Setting)
            {
                foreach ( StringSetting s in Settings )
                {
                    if ( Setting.ToLower() == s.Setting.ToLower() )      //find desired setting
                    {
                        return s;
                    }
                }

                return null;
            }

            /// <summary>
            /// Only the first match is removed; returning right after Remove avoids continuing to
            /// enumerate a modified list.
            /// </summary>
            internal bool DeleteSetting(string Setting)
            {
                foreach (StringSetting s in Settings)
                {
                    if (Setting.ToLower() == s.Setting.ToLower())      //find desired setting
                    {
                        Settings.Remove(s);
                        return true;
                    }
                }
                return false;
            }
        }
        #endregion
    }
}
