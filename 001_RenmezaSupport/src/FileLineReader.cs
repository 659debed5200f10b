using System;
using System.Collections.Generic;
using System.IO;

namespace Renmeza.Support
{
    using FS = System.IO.FileStream;

    public class FileLineReader
    {

        FS mInFile;
        Queue<string> mReadLines;

        public FileLineReader(string FilePath)
        {

            // The file is opened for reading and others may still read it; the FileStream
            // constructor throws if the file cannot be opened.
            mInFile = new FileStream(FilePath, FileMode.Open, FileAccess.Read, FileShare.Read);
            if (mInFile == null)
                throw new Exception("File not found or could not be opened");

            mReadLines = new Queue<string>();
        }
        /// <summary>
        /// Gets next non-blank line or line that doesn't start with a # (hash)
        /// </summary>
        /// <returns>Next non-empty, non-comment line</returns>
        public string GetNextLine()
        {
            string Result;
            do
            {
                if (mReadLines.Count > 0)
                    Result = mReadLines.Dequeue();
                else
                    Result = ReadFileLine();

                // Null means end of file; a blank or '#' line only leads to another read.
                if (Result == null)
                    return null;

                // Only tabs and spaces are trimmed, so the '#' test applies after leading
                // indentation.
                Result = Result.Trim(new char[] { '\t', ' '});
            }
            while (Result.Length <= 0 || Result[0] == '#');

            return Result;
        }

        private string ReadFileLine()
        {
            string ReadString = "";
            while (mInFile.Position < mInFile.Length)
            {
                // Reads one byte as one char, so multi-byte UTF-8 text is not decoded into its
                // characters.
                char B = (char)mInFile.ReadByte();
                // '\r' ends the line; a '\n' ends a non-empty line and is otherwise skipped,
                // including one left at the start of the next read after "\r\n".
                if (B == '\r') // windows line ending
                    break;
                else if (B == '\n') // unix line ending
                {
                    if (ReadString.Length > 0)
                        break;
                    continue;
                }
                else
                    ReadString += B;
            }
            // An empty line read at end of file counts as end of input, so a final empty line is
            // dropped.
            if ((mInFile.Position >= mInFile.Length) && (ReadString.Length == 0))
                return null;
            else
                return ReadString;
        }

        /// <summary>
        /// Returned lines are queued and handed out before more of the file is read, in the order
        /// they were returned.
        /// </summary>
        public void ReturnLine(string Line)
        {
            mReadLines.Enqueue(Line);
        }

        public void Close()
        {
            if (mInFile != null)
                mInFile.Close();
        }
    }
}
