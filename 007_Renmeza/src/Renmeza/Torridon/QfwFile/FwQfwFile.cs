/*
 * Writes a hex text file out as a QFW text file: the header lines from FWHeaderInfo first, then
 * the hex lines copied in order. When the header's CryptCode option is present and not exactly
 * "false", each line from the 17th onward that is longer than 9 characters keeps its first 9
 * characters. Every hex digit after those is replaced by its 4-bit complement through
 * ByteFlipCryptString.
 */
using System;
using System.IO;
using Renmeza.Torridon.QfwHeader;
using Renmeza.Torridon.FixtureFlash;
using Renmeza.JTAG;
using Renmeza.Torridon.QfwInterfaces;

namespace Renmeza.Torridon.QfwFile
{
    public class FwQfwFile
    {
        /// <summary>
        /// Creates a QFW file using the supplied hex and header file
        /// </summary>
        /// <param name="HexPath">Path to the hex file</param>
        /// <param name="Header">Header information object, including the crypt option for the body of the code</param>
        /// <param name="QfwCreatePath">Path for the created file</param>
        public static bool CreateFile(string HexPath, FWHeaderInfo Header, string QfwCreatePath)
        {
            bool retVal = false;
            StreamReader hexInFile = null;
            StreamWriter qfwOutFile = null;
            int lineCount = 0;

            try
            {
                hexInFile = new StreamReader(HexPath);
                qfwOutFile = new StreamWriter(QfwCreatePath, false); //Overwite the file if it exists

                string[] headerLines = Header.GetHeaderStrings();
                string cryptCode = Header.GetOption("CryptCode");

                // The comparison is case-sensitive, so a value such as "False" selects the crypted
                // path.
                if (cryptCode == null || cryptCode == "false")
                {
                    foreach (string header in headerLines)
                        qfwOutFile.WriteLine(header);

                    while (!hexInFile.EndOfStream)
                    {
                        string readLine = hexInFile.ReadLine();
                        qfwOutFile.WriteLine(readLine);
                    }
                }
                else
                {
                    foreach (string header in headerLines)
                        qfwOutFile.WriteLine(header);

                    while (!hexInFile.EndOfStream)
                    {
                        string readLine = hexInFile.ReadLine();
                        lineCount++;

                        if (readLine.Length <= mCryptLineSplitPoint)
                        {
                            qfwOutFile.WriteLine(readLine);
                            continue;
                        }

                        // Split line into pre/post key 
                        string part1 = readLine.Substring(0, mCryptLineSplitPoint);
                        string part2 = readLine.Substring(mCryptLineSplitPoint);

                        if (lineCount >= mStartCryptLine)
                        {
                            part2 = ByteFlipCryptString(part2);
                        }
                        qfwOutFile.WriteLine(part1 + part2);
                    }
                } 

                retVal = true;
            }
            catch
            {
                retVal = false;
            }
            finally
            {
                if (qfwOutFile != null) { qfwOutFile.Close(); }
                if (hexInFile != null) { hexInFile.Close(); }
            }

            return retVal;
        }

        public static string ByteFlipCryptString(string Line)
        {
            string outputString = "";

            string input = Line;

            for (int i = 0; i < input.Length; i++)
            {
                char currThisChar = input[i];

                // Each character is parsed as a single hex digit and its low 4 bits are inverted.
                // For example, 'A' (10) becomes 5 and '3' becomes 'C'. A non-hex character throws,
                // and CreateFile then returns false.
                byte bThisByte = (byte)Convert.ToInt32(currThisChar.ToString(), 16);
                bThisByte = (byte)(~bThisByte & 0x0F);

                // The "X" format emits uppercase digits, so lowercase input comes out uppercase.
                outputString += string.Format("{0:X}", bThisByte);
            }

            return outputString;
        }

        /// <summary>
        /// mStartCryptLine is the 1-based hex line where inversion begins, and mCryptLineSplitPoint
        /// is the count of leading characters left untouched.
        /// </summary>
        public static readonly int mStartCryptLine = 17;
        public static readonly int mCryptLineSplitPoint = 9;

    }
}
