using System;
using System.IO;
using Renmeza.Torridon.QfwInterfaces;

namespace Renmeza.Torridon.FixtureFlash
{
    /// <summary>
    /// A fixture FPGA image: the JED file that QfwFpgaReader.CreateJedQFW packs, as Data, with no
    /// algorithm. A plain JED file named Fixture.jed beside the program is the registered file,
    /// which overrides the package for debugging.
    /// </summary>
    public class JedFlashImage : IFPGAImage
    {
        private static readonly string RegisteredFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Fixture.jed");

        public static bool IsFileRegistered()
        {
            return File.Exists(RegisteredFilePath);
        }

        /// <summary>
        /// Reads the registered JED file.
        /// </summary>
        public JedFlashImage(JedChipTypeEnum ChipType)
        {
            Data = File.ReadAllBytes(RegisteredFilePath);
        }

        /// <summary>
        /// Reads a JED package: three header lines, then the JED file, each byte inverted when
        /// CryptCode is set.
        /// </summary>
        public JedFlashImage(string FilePath, bool CryptCode, JedChipTypeEnum ChipType)
        {
            byte[] file = File.ReadAllBytes(FilePath);
            int start = 0;
            for (int line = 0; line < 3; line++)
            {
                start = Array.IndexOf(file, (byte)'\n', start) + 1;
                if (start == 0)
                    throw new InvalidDataException("JED package header is incomplete");
            }

            Data = new byte[file.Length - start];
            for (int i = 0; i < Data.Length; i++)
            {
                Data[i] = CryptCode ? (byte)~file[start + i] : file[start + i];
            }
        }

        public int DataSize
        {
            get { return (Data == null) ? 0 : Data.Length; }
        }

        public int AlgoSize
        {
            get { return (Algo == null) ? 0 : Algo.Length; }
        }

        public byte[] Algo { get; set; }

        public byte[] Data { get; set; }
    }
}
