/*
 * Builds and reads the QFW container that carries an FPGA algorithm and data image as a JtagImage.
 * The Create methods write three ASCII header lines; the JTAG, MCS and SVF forms then add two
 * decimal size lines (algorithm, then data), while the JED form goes straight on to its body.
 * Every body is stored with each byte bitwise inverted. ReadImage(string, bool) reverses the JTAG
 * layout by skipping the three header lines, parsing the two sizes and reading algorithm then
 * data, undoing the inversion when asked. ReadImage(string, string) loads raw algorithm and data
 * files with no header, and every public method turns exceptions into a null or false result.
 */
using Renmeza.Torridon.QfwHeader;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace Renmeza.JTAG
{
    /// <summary>
    /// All members are static and the class keeps no state between calls.
    /// </summary>
    public class QfwFpgaReader
    {
        /// <summary>
        /// Reads data and algorithm from two files, which can be separate or multiple of the same.
        /// </summary>
        /// <param name="DataFilePath"></param>
        /// <param name="AlgoFilePath"></param>
        public static JtagImage ReadImage(string DataFilePath, string AlgoFilePath)
        {
            JtagImage retVal;

            try
            {
                retVal = new JtagImage();

                // Either path missing throws, and the catch below turns that into a null result.
                // The same file may be given for both paths, in which case Data and Algo end up
                // holding identical bytes.
                if ((File.Exists(DataFilePath) == false) || (File.Exists(AlgoFilePath) == false))
                {
                    throw new Exception("One or more input file paths are invalid");
                }

                // Each file is read whole into a buffer sized from its FileInfo length; closing
                // the BinaryReader also closes the FileStream beneath it.
                FileInfo fileInfo = new FileInfo(DataFilePath);
                FileStream fs = new FileStream(DataFilePath, FileMode.Open, FileAccess.Read);
                retVal.Data = new byte[fileInfo.Length];
                BinaryReader br = new BinaryReader(fs);
                br.Read(retVal.Data, 0, (int)fileInfo.Length);
                br.Close();

                fileInfo = new FileInfo(AlgoFilePath);
                fs = new FileStream(AlgoFilePath, FileMode.Open, FileAccess.Read);
                retVal.Algo = new byte[fileInfo.Length];
                br = new BinaryReader(fs);
                br.Read(retVal.Algo, 0, (int)fileInfo.Length);
                br.Close();
            }
            catch
            {
                // Any failure, whether a missing file or an I/O error, discards the partly filled
                // image so callers only ever see a complete image or null.
                retVal = null;
            }

            return retVal;
        }

        /// <summary>
        /// Reads the details from a .qfw file
        /// </summary>
        /// <param name="Path">The path to the Qfw file to use</param>
        /// <returns>Information from the .qfw file or NULL if problem, e.g. bad target</returns>
        private static FWHeaderInfo GetQfwDetails(string Path)
        {
            StreamReader sr = null;
            FWHeaderInfo header = null;

            try
            {
                sr = new StreamReader(Path);
                // Only the first three lines are read; they form the text header and are parsed by
                // FWHeaderInfo.ParseRenmezaFWHeader. An exception in opening, reading or parsing
                // gives a null header.
                string header1 = sr.ReadLine();
                string header2 = sr.ReadLine();
                string header3 = sr.ReadLine();

                header = FWHeaderInfo.ParseRenmezaFWHeader(header1, header2, header3);
            }
            catch
            {
                header = null;
            }
            finally
            {
                // Closing in finally releases the file handle whether parsing succeeded or not.
                if (sr != null) { sr.Close(); }
            }

            return header;

        }

        /// <summary>
        /// Reads a complete .qfw file.
        /// </summary>
        /// <param name="QfwFilePath">The path of the file to read.</param>
        /// <param name="CryptCode">Whether the file should have de-cryption applied as it is read.</param>
        public static JtagImage ReadImage(string QfwFilePath, bool CryptCode)
        {
            // pos accumulates the byte offset where the binary body starts. Each line adds its
            // character count plus 2 for a CRLF ending, which assumes CRLF line ends and
            // single-byte characters. For example, header lines of 30, 9 and 60 characters
            // followed by "1024" and "2048" give pos = 32 + 11 + 62 + 6 + 6 = 117.
            long pos = 0;
            JtagImage image;
            try
            {
                image = new JtagImage();

                StreamReader sr = new StreamReader(QfwFilePath);
                pos += (sr.ReadLine().Length + 2);  //fpga name
                pos += (sr.ReadLine().Length + 2);  //fpga function
                pos += (sr.ReadLine().Length + 2);  //fpga type

                sr.BaseStream.Position = 0;

                string temp = sr.ReadLine();    //erase algo
                // The algorithm size is parsed as a decimal integer under a fixed culture, so the
                // result does not depend on the machine's locale. A non-numeric line throws and
                // the method returns null.
                int eraseAlgoSize = Convert.ToInt32(temp, CultureInfo.GetCultureInfo("en"));
                pos += (temp.Length + 2);

                temp = sr.ReadLine();   //programming algo
                int dataSize = Convert.ToInt32(temp, CultureInfo.GetCultureInfo("en"));
                pos += (temp.Length + 2);

                // The text reader is closed before the file is reopened as a binary stream, whose
                // position can be set to the exact byte offset held in pos.
                sr.Close();

                image.Algo = new byte[eraseAlgoSize];
                BinaryReader fs = new BinaryReader(new FileStream(QfwFilePath, FileMode.Open, FileAccess.Read));
                fs.BaseStream.Position = pos;
                fs.Read(image.Algo, 0, eraseAlgoSize);

                if (CryptCode == true)
                {
                    for (int i = 0; i < eraseAlgoSize; i++)
                    {
                        // Bitwise NOT is its own inverse, so applying it again restores the bytes
                        // CreateQFW inverted. For example, 0x3C is stored as 0xC3 and reads back
                        // as 0x3C.
                        image.Algo[i] = (byte)(~image.Algo[i]);
                    }
                }

                // The data block size comes from the fifth text line; a size of 0 gives an empty
                // Data array.
                image.Data = new byte[dataSize];
                fs.Read(image.Data, 0, dataSize);

                fs.Close();

                if (CryptCode == true)
                {
                    for (int i = 0; i < dataSize; i++)
                    {
                        image.Data[i] = (byte)(~(image.Data[i]));
                    }
                }
            }
            catch (Exception)
            {
                // Any parse, seek or read failure returns null rather than a partly filled image.
                image = null;
            }

            return image;
        }


        /// <summary>
        /// Creates a .Qfw file using the data from the input files
        /// </summary>
        /// <param name="AlgoFile">Path to the File containing the algo for module to host</param>
        /// <param name="DataFile">Path to the File containing the data for module to host</param>
        /// <param name="QfwOutputFile">Output location of the Qfw file</param>
        /// <param name="Header1">Header Line 1 (optional)</param>
        /// <param name="Header2">Header Line 2 (optional)</param>
        /// <returns>True if created successfully - false otherwise</returns>
        public static bool CreateQFW(string AlgoFile, string DataFile, string QfwOutputFile, string Header1, string Header2)
        {
            bool retVal = false;

            try
            {
                // Both sizes come from FileInfo before the files are opened. They set the size
                // header lines and also how many bytes are copied into the body.
                FileInfo fileInfo = new FileInfo(DataFile);
                long dataSize = fileInfo.Length;
                fileInfo = new FileInfo(AlgoFile);
                long algoSize = fileInfo.Length;

                BinaryReader algoReader = new BinaryReader(new FileStream(AlgoFile, FileMode.Open));
                BinaryReader dataReader = new BinaryReader(new FileStream(DataFile, FileMode.Open));
                BinaryWriter writer = new BinaryWriter(new FileStream(QfwOutputFile, FileMode.Create));

                string headerRow;
                // A null Header1 uses the default line, which ends in CRLF. Caller-supplied lines
                // are written exactly as given, so they need their own CRLF for ReadImage's line
                // counting to find the sizes.
                if (Header1 == null)
                    headerRow = "1,1.00,2.5\" HS Drive Card\r\n";
                else
                    headerRow = Header1;

                byte[] temp = Encoding.ASCII.GetBytes(headerRow);
                writer.Write(temp, 0, temp.Length);

                if (Header2 == null)
                    headerRow = "QTL1177\r\n";
                else
                    headerRow = Header2;

                temp = Encoding.ASCII.GetBytes(headerRow);
                writer.Write(temp, 0, temp.Length);

                // The third header line always declares CryptCode=true, because the body below is
                // inverted unconditionally.
                headerRow = "Target=FPGA,CryptCode=true,DateTime=" + System.DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss") + "\r\n";
                temp = Encoding.ASCII.GetBytes(headerRow);
                writer.Write(temp, 0, temp.Length);

                //size of algo
                headerRow = algoSize.ToString() + "\r\n";
                temp = Encoding.ASCII.GetBytes(headerRow);
                writer.Write(temp, 0, temp.Length);

                //size of data
                headerRow = dataSize.ToString() + "\r\n";
                temp = Encoding.ASCII.GetBytes(headerRow);
                writer.Write(temp, 0, temp.Length);

                //Algo
                temp = new byte[algoSize];
                algoReader.Read(temp, 0, (int)algoSize);
                // Each algorithm byte is inverted before writing, and the data block gets the same
                // treatment; for example, 0x00 is stored as 0xFF.
                for (int i = 0; i < algoSize; i++) { temp[i] = (byte)(~temp[i]); }
                writer.Write(temp, 0, (int)algoSize);

                //Data
                temp = new byte[dataSize];
                dataReader.Read(temp, 0, (int)dataSize);
                for (int i = 0; i < dataSize; i++) { temp[i] = (byte)(~temp[i]); }
                writer.Write(temp, 0, (int)dataSize);

                algoReader.Close();
                dataReader.Close();
                writer.Close();

                retVal = true;
            }
            catch
            {
                retVal = false;
            }

            return retVal;
        }

        /// <summary>
        /// Writes a QFW for a JED file. It has three header lines, the third naming FPGA-JED and
        /// the ChipType text, followed directly by the inverted JED bytes with no size lines in
        /// between.
        /// </summary>
        public static bool CreateJedQFW(string JedFile, string QfwOutputFile, string Header1, string Header2, string ChipType)
        {
            bool retVal = false;
            try
            {
                FileInfo fileInfo = new FileInfo(JedFile);
                long dataSize = fileInfo.Length;

                BinaryReader jedReader = new BinaryReader(new FileStream(JedFile, FileMode.Open));
                BinaryWriter writer = new BinaryWriter(new FileStream(QfwOutputFile, FileMode.Create));

                string headerRow;
                if (Header1 == null)
                    headerRow = "1,1.00,2.5\" HS Drive Card\r\n";
                else
                    headerRow = Header1;

                byte[] temp = Encoding.ASCII.GetBytes(headerRow);
                writer.Write(temp, 0, temp.Length);

                if (Header2 == null)
                    headerRow = "QTL1177\r\n";
                else
                    headerRow = Header2;

                temp = Encoding.ASCII.GetBytes(headerRow);
                writer.Write(temp, 0, temp.Length);

                headerRow = "Target=FPGA-JED,TargetChip=" + ChipType + ",CryptCode=true,DateTime=" + System.DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss") + "\r\n";
                temp = Encoding.ASCII.GetBytes(headerRow);
                writer.Write(temp, 0, temp.Length);

                //Jed
                temp = new byte[dataSize];
                jedReader.Read(temp, 0, (int)dataSize);
                // The whole JED file is inverted byte by byte, the same transform the other Create
                // methods use.
                for (int i = 0; i < dataSize; i++) { temp[i] = (byte)(~temp[i]); }
                writer.Write(temp, 0, (int)dataSize);

                jedReader.Close();
                writer.Close();

                retVal = true;
            }
            catch (Exception exp)
            {
                // The exception message is traced and the method reports failure as false.
                Trace.TraceInformation("Exception: " + exp.Message);
                retVal = false;
            }

            return retVal;
        }


        /// <summary>
        /// Converts a hex-record MCS text file into a QFW whose body is the concatenated data
        /// bytes, inverted. The MCS file is fully parsed before any header is written, so a parse
        /// error leaves the output with nothing written to it.
        /// </summary>
        public static bool CreateMcsQFW(string McsFile, string QfwOutputFile, string Header1, string Header2)
        {
            bool retVal = false;

            BinaryWriter writer = null;
            StreamReader reader = null;
            List<byte> byteList = new List<byte>();
            // No chip name is taken from the MCS input, so the header always records this
            // placeholder.
            string targetchip = "NA";

            try
            {
                reader = new StreamReader(new FileStream(McsFile, FileMode.Open));
                writer = new BinaryWriter(new FileStream(QfwOutputFile, FileMode.Create));

                string temp;

                int size, address, type;

                while (!reader.EndOfStream)
                {
                    temp = reader.ReadLine();

                    // Each record is parsed as fixed hex fields: characters 1-2 hold the byte
                    // count, 3-6 the address and 7-8 the record type. Index 0, the record's start
                    // character, is skipped.
                    size = int.Parse(temp.Substring(1, 2), System.Globalization.NumberStyles.HexNumber);

                    //5:9   = 0000, Address uint16, but not used in this application as we don't have to skip blank data
                    address = int.Parse(temp.Substring(3, 4), System.Globalization.NumberStyles.HexNumber);

                    //7:2   = Type of record
                    type = int.Parse(temp.Substring(7, 2), System.Globalization.NumberStyles.HexNumber);

                    // For a data record, the first 9 characters and the trailing 2-character
                    // checksum are removed, and then size hex pairs are decoded. For example, a
                    // count of 0x10 reads 16 bytes from 32 hex characters.
                    if (type == 0)
                    {
                        temp = temp.Substring(9);
                        temp = temp.Substring(0, temp.Length - 2);

                        for (int i = 0; i < size * 2; i += 2)
                        {
                            byteList.Add((byte)(int.Parse(temp.Substring(i, 2), System.Globalization.NumberStyles.HexNumber)));
                        }
                    }
                    else if (type == 1)
                    {
                        //All data should be submitted to us so no point really in carrying on past this point
                        //File complete.
                        break;
                    }
                }

                string headerRow;

                //Create file and write header
                if (Header1 == null)
                    headerRow = "1,1.00,2.5\" HS Drive Card\r\n";
                else
                    headerRow = Header1;

                byte[] temp2 = Encoding.ASCII.GetBytes(headerRow);
                writer.Write(temp2, 0, temp2.Length);

                //io details line
                if (Header2 == null)
                    headerRow = "QTL1177\r\n";
                else
                    headerRow = Header2;

                temp2 = Encoding.ASCII.GetBytes(headerRow);
                writer.Write(temp2, 0, temp2.Length);

                //info line
                headerRow = "Target=FPGA-MCS,TargetChip=" + targetchip + ",CryptCode=true,DateTime=" + System.DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss") + "\r\n";
                temp2 = Encoding.ASCII.GetBytes(headerRow);
                writer.Write(temp2, 0, temp2.Length);

                //old format config, v1 header
                headerRow = "0\r\n";
                temp2 = Encoding.ASCII.GetBytes(headerRow);
                writer.Write(temp2, 0, temp2.Length);

                //amount of data
                headerRow = byteList.Count.ToString() + "\r\n";
                temp2 = Encoding.ASCII.GetBytes(headerRow);
                writer.Write(temp2, 0, temp2.Length);

                temp2 = byteList.ToArray();
                for (int i = 0; i < temp2.Length; i++) { temp2[i] = (byte)(~temp2[i]); }
                writer.Write(temp2, 0, temp2.Length);

                retVal = true;
            }
            catch (Exception exp)
            {
                Trace.TraceInformation("Exception: " + exp.Message);
                retVal = false;
            }
            finally
            {
                // Both streams are closed on every path, including after a parse or write
                // exception.
                if (reader != null)
                    reader.Close();
                if (writer != null)
                    writer.Close();
            }

            return retVal;
        }


        /// <summary>
        /// Converts an SVF text file into a QFW. Lines are grouped into statements, and statements
        /// of 10000 characters or more are split into chunks of at most 8192 bits. The whole text
        /// is then inverted, and it is written after the headers, the third of which records its
        /// byte count.
        /// </summary>
        public static bool CreateSvfQFW(string DataFile, string QfwOutputFile, string Header1, string Header2)
        {
            bool retVal = false;

            BinaryWriter writer = null;
            StreamReader reader = null;
            StringBuilder wholeFile = new StringBuilder();

            try
            {
                Trace.TraceInformation("Starting SVF export");

                reader = new StreamReader(new FileStream(DataFile, FileMode.Open));
                writer = new BinaryWriter(new FileStream(QfwOutputFile, FileMode.Create));

                string temp;

                //Create file and write header
                if (Header1 == null)
                    temp = "1,1.00,2.5\" HS Drive Card\r\n";
                else
                    temp = Header1;

                byte[] temp2 = Encoding.ASCII.GetBytes(temp);
                writer.Write(temp2, 0, temp2.Length);

                //io details line
                if (Header2 == null)
                    temp = "QTL1177\r\n";
                else
                    temp = Header2;

                while (!reader.EndOfStream)
                {
                    string readLine = "";
                    StringBuilder line = new StringBuilder();

                    //Get next non-null line
                    while (true)
                    {
                        readLine = reader.ReadLine();

                        // A null read means the stream is exhausted; the partly built group is
                        // then judged by the check below.
                        if (readLine == null) { break; }

                        //Comment line only but containing endif, can't ignore!!
                        if (readLine.Contains("//"))
                        {
                            line.Append(readLine + "\r\n");
                            break;
                        }

                        //Any line containing semicolon is a command end line which finishes that operation
                        if (readLine.Contains(";"))
                        {
                            line.Append(readLine + "\r\n");
                            break;
                        }

                        line.Append(readLine + "\r\n");
                    }

                    //Reduce commands to smaller size if > 10000 chars, e.g. DR and IR commands hold the data flow.
                    if (!reader.EndOfStream || readLine != null)
                    {
                        if (line.Length < 10000)
                        {
                            wholeFile.Append(line.ToString());
                        }
                        else
                        {
                            try
                            {
                                // The statement is taken as "PREFIX LENGTH KEYWORD (HEX);". For
                                // "SDR 20000 TDI (…);" this gives prefix "SDR", type "20000 " and
                                // endLength "TDI ". int.Parse accepts the trailing space in type.
                                int cutoff = 8192;

                                readLine = line.ToString();
                                readLine = readLine.Replace("\r\n", "");
                                int spacePosition = readLine.IndexOf(' ');

                                string prefix = readLine.Substring(0, spacePosition);
                                readLine = readLine.Substring(spacePosition + 1);

                                //Split prefix: SDR |lengthInBits| TDI(hex);
                                spacePosition = readLine.IndexOf(' ');
                                string type = readLine.Substring(0, spacePosition + 1);
                                readLine = readLine.Substring(spacePosition + 1);

                                spacePosition = readLine.IndexOf(' ');
                                string endLength = readLine.Substring(0, spacePosition + 1);
                                readLine = readLine.Substring(spacePosition);

                                string hexData = readLine.Trim(new char[] { ';', '(', ')', ' ' });

                                int lengthToGo = int.Parse(type);

                                do
                                {
                                    line = new StringBuilder();

                                    line.Append(prefix);
                                    line.Append(" ");

                                    int length;

                                    // Each chunk covers at most 8192 bits, and charNum rounds up
                                    // to whole hex digits. For 20000 bits the chunks are 8192,
                                    // 8192 and 3616 bits, using 2048, 2048 and 904 digits.
                                    if (lengthToGo > cutoff)
                                    {
                                        length = cutoff;
                                    }
                                    else
                                    {
                                        length = lengthToGo;
                                    }

                                    int charNum = length / 4;

                                    if (length % 4 > 0) { charNum++; }

                                    line.Append(length.ToString());
                                    line.Append(" ");
                                    line.Append(endLength);
                                    line.Append("(");

                                    try
                                    {
                                        // Digits are taken from the right-hand end of the hex
                                        // string, so the first chunk emitted holds the
                                        // lowest-order bits.
                                        line.Append(hexData.Substring(hexData.Length - charNum));
                                    }
                                    catch (Exception exp)
                                    {
                                        Trace.TraceInformation("Exception on line append: " + exp.Message);
                                    }

                                    line.Append(");\r\n");

                                    // This removes the digits just emitted. If fewer than charNum
                                    // remained, it throws, and the catch below makes the whole
                                    // export fail.
                                    hexData = hexData.Substring(0, hexData.Length - charNum);

                                    // Long chunk lines get a CRLF inserted every 256 positions
                                    // starting at 254, so no physical line carries more than 254
                                    // characters before a break.
                                    if (line.Length > 255)
                                    {
                                        //Insert new line points
                                        for (int i = 254; i < line.Length; i += 256)
                                        {
                                            line.Insert(i, "\r\n");
                                        }
                                    }

                                    wholeFile.Append(line.ToString());

                                    lengthToGo -= length;

                                } while (lengthToGo > 0);
                            }
                            catch (Exception exp)
                            {
                                Trace.TraceInformation("Exception reducing command: " + exp.Message);
                                // The error is rethrown to the method's outer catch, so the export
                                // returns false.
                                throw (new Exception("Failed to split down large command\n" + exp.Message));
                            }
                        }
                    }
                }

                Trace.TraceInformation("Converting to bytes");

                // The body is built and inverted before any header after the first is written,
                // because the third header line needs its final byte count as ProgressCount.
                temp2 = Encoding.ASCII.GetBytes(wholeFile.ToString());

                Trace.TraceInformation("Encrypting");

                for (int i = 0; i < temp2.Length; i++) { temp2[i] = (byte)(~temp2[i]); }

                Trace.TraceInformation("Writing header");
                byte[] headers = Encoding.ASCII.GetBytes(temp);
                writer.Write(headers, 0, headers.Length);

                temp = "Target=FPGA-SVF,CryptCode=true,DateTime=" + System.DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss") + ",ProgressCount=" + temp2.Length.ToString() + "\r\n";
                headers = Encoding.ASCII.GetBytes(temp);
                writer.Write(headers, 0, headers.Length);

                //old format config, v1 header
                temp = "0\r\n";
                headers = Encoding.ASCII.GetBytes(temp);
                writer.Write(headers, 0, headers.Length);

                //amount of data
                temp = temp2.Length.ToString() + "\r\n";
                headers = Encoding.ASCII.GetBytes(temp);
                writer.Write(headers, 0, headers.Length);

                Trace.TraceInformation("Writing data block");
                writer.Write(temp2, 0, temp2.Length);

                retVal = true;
            }
            catch (Exception exp)
            {
                Trace.TraceInformation("Exception in export: " + exp.Message);
                retVal = false;
            }
            finally
            {
                if (reader != null)
                    reader.Close();
                if (writer != null)
                    writer.Close();
            }

            return retVal;
        }
    }
}
