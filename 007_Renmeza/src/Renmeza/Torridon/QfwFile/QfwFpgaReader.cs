using System;
using System.Linq;
using Renmeza.Torridon.QfwHeader;
using Renmeza.Torridon.QfwInterfaces;
using Renmeza.Torridon.FixtureFlash;

namespace Renmeza.Torridon.QfwFile
{
    /// <summary>
    /// Chooses an image reader from the FPGA type in the header.
    /// </summary>
    public class QfwFpgaReader
    {
        /// <summary>
        /// Reads an FPGA image from a qfw file.
        /// </summary>
        /// <param name="headerInfo">The header of the file to process.</param>
        /// <returns>The image if successful, otherwise null.</returns>
        public static IFPGAImage ReadImage(FWHeaderInfo headerInfo, FPGAType fpgatype, JedChipTypeEnum ChipType = JedChipTypeEnum.NONE)
        {
            switch (fpgatype)
            {
                case FPGAType.None:
                    return null;
                case FPGAType.JTAG:
                    return Renmeza.JTAG.QfwFpgaReader.ReadImage(headerInfo.FilePath,
                        headerInfo.GetOption("CryptCode")?.ToLower().Trim() == "true");
                case FPGAType.Fixture:

                    //WARNING - This is overridden by  the JED file BD netlist file if found!! Note this for debugging!!!

                    // Applies if the FW07 part name is a JED device
                    if (JedFlashImage.IsFileRegistered() == true)
                    {
                        return new JedFlashImage(ChipType);
                    }
                    return new JedFlashImage(headerInfo.FilePath,
                    headerInfo.GetOption("CryptCode")?.ToLower().Trim() == "true", ChipType);

                default:
                    return null;
            }
        }
    }
}
