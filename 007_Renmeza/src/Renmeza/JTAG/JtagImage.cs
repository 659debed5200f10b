using Renmeza.Torridon.QfwInterfaces;

namespace Renmeza.JTAG
{
    /// <summary>
    /// Holds the algorithm and data byte images for one upload; either may be null, and the sizes
    /// then read as zero.
    /// </summary>
    public class JtagImage : IFPGAImage
    {
        /// <summary>
        /// FPGA Algorithm byte array
        /// </summary>
        private byte[] algo;

        /// <summary>
        /// Data byte array
        /// </summary>
        private byte[] data;

        /// <summary>
        /// Constructor
        /// </summary>
        public JtagImage()
        {
            Data = null;
            Algo = null;
        }

        /// <summary>
        /// Gets the size of the data component
        /// </summary>
        public int DataSize
        {
            get
            {
                // Zero for a null image, so the device is told an empty size instead of this
                // throwing.
                if (Data == null) { return 0; }
                return Data.Length;
            }
        }

        /// <summary>
        /// Gets the size of the FPGA algorithm
        /// </summary>
        public int AlgoSize
        {
            get
            {
                if (Algo == null) { return 0; }
                return Algo.Length;
            }
        }

        /// <summary>
        /// Gets and sets the FPGA algorithm
        /// </summary>
        public byte[] Algo
        {
            get { return algo; }
            set { algo = value; }
        }

        /// <summary>
        /// Gets and sets the FPGA data image
        /// </summary>
        public byte[] Data
        {
            get { return data; }
            set { data = value; }
        }
    }
}
