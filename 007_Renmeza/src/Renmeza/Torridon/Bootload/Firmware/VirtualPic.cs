using System;

namespace Renmeza.Torridon.Bootload.Firmware
{
    /// <summary>
    /// Holds the memory images of one target microcontroller and the address layout chosen by chip
    /// type. Start, capacity and config-word values are fixed by the constructor; only the start
    /// addresses can be changed afterwards.
    /// </summary>
    public class VirtualPic
    {
        private byte[] mProgMem;         //Contains all program memory content of the device
        private byte[] mBootMem;         //Contains all Bootloader memory content of the device
        private byte[] mEeprom;          //Contains all EEPROM content of the device
        private byte[] mIDlocs;          //Contains ID location locations
        private byte[] mConfigWords;     //Contains the config words of the device
        
        private uint mProgMemCapacity;   //Number of valid program memory words for this device
        private uint mBootMemCapacity;   //Number of valid boot memory words for this device
        private uint mEepromCapacity;    //See mProgMemCapacity
        private uint mConfigWordsNumBytes;
        private int mConfigWordsStart;
        private int mConfigWordsEnd;
        private uint mProgMemStart;
        private uint mBootMemStart;

        public enum TargetChipType
        {
            PIC18F4550,
			PIC18F87J50,
            PIC32MZ
        }

        private TargetChipType mChip;

        public VirtualPic(TargetChipType Chip)
        {
            mChip = Chip;

            switch (Chip)
            {
                case TargetChipType.PIC18F4550:

					mProgMemStart = mProgMemStart = 0xC00;
					mProgMemCapacity = 0x8000;
					mEepromCapacity = 0x100;
					mConfigWordsNumBytes = 14;
                    // -1 in both config-word bounds means this chip has no separate config-word
                    // address range.
                    mConfigWordsStart = -1;
                    mConfigWordsEnd = -1;
                    break;

                case TargetChipType.PIC18F87J50:

                    mProgMemStart = mProgMemStart = 0x1400;
                    // Capacity stops at 0x1FFF7, one below mConfigWordsStart, so program memory
                    // and the config words never overlap.
                    mProgMemCapacity = 0x1FFF7;
                    mEepromCapacity = 0;
                    mConfigWordsNumBytes = 8;
                    // The range 0x1FFF8..0x1FFFF is inclusive: 0x1FFFF - 0x1FFF8 + 1 = 8 bytes,
                    // matching mConfigWordsNumBytes.
                    mConfigWordsStart = 0x1FFF8;
                    mConfigWordsEnd = 0x1FFFF;
                    break;

                case TargetChipType.PIC32MZ:
                    mProgMemStart = 0x1d000000;
                    // For this chip the capacity values lie in the same address range as the start
                    // values: program memory 0x1d000000..0x1d07ffff and boot memory
                    // 0x1fc00000..0x1FC13FFF. Only this chip sets boot memory; the others leave
                    // BootMemStart and BootMemCapacity at 0.
                    mProgMemCapacity = 0x1d07ffff;
                    mEepromCapacity = 0;
                    mConfigWordsNumBytes = 0;
                    mConfigWordsStart = -1;
                    mConfigWordsEnd = -1;
                    mBootMemCapacity = 0x1FC13FFF;
                    mBootMemStart = 0x1fc00000;
                    break;

                // Only reached by an integer cast to TargetChipType that matches no listed member.
                default:
                    throw new ArgumentOutOfRangeException("ProcType", "Processor type not supported");
            }
        }

        /// <summary>
        /// The caller's arrays are kept, not cloned, so later changes to them show up here. BootMem
        /// is not set here and stays null.
        /// </summary>
        public VirtualPic(TargetChipType Chip, byte[] Progmem, byte[] Eeprom, byte[] IdLocations, byte[] ConfigWords) : this(Chip)
        {
            //Copy values passed into this object instance
            mProgMem = Progmem;
            mEeprom = Eeprom;
            mIDlocs = IdLocations;
            mConfigWords = ConfigWords;
            mChip = Chip;
        }

        /// <summary>
        /// Returns a string formatted for display of the passed in array
        /// </summary>
        /// <param name="Data">The byte array to format</param>
        /// <returns>String formatted for display of the passed in array</returns>
        private string ChunkDisplayArray(ref byte[] Data)
        {
            bool Filler = true;
            string Output = "";
            // Temp is reused for every row; all 16 slots are overwritten on each pass, so nothing
            // stale carries over.
            byte[] Temp = new byte[16];

            // Works in 16-byte rows. A row whose bytes are all 0xFF counts as empty memory and is
            // left out; an empty Data array gives an empty string.
            for (int i = 0; i < Data.Length; i += 16)
            {
                Filler = true;
                for (int j = 0; j < 16; j++)
                {
                    if ((i + j) < Data.Length)
                    {
                        Temp[j] = Data[i + j];
                        //This section of code will ignore empty memory space
                        //where data is FF.  It quickly becomes a memory and processing
                        //hungry operation and is not fully optimized.  The entire chunk
                        //must be read, then compared for empty memory, and only the portions
                        //that aren't empty are returned for display
                        if (Data[i + j] != 0xFF)
                        {
                            Filler = false;
                        }
                    }
                    else
                    {
                        // The short last row is padded with 0xFF so that the padding alone never
                        // makes the row count as data.
                        Temp[j] = 0xFF;
                    }
                }

                if (!Filler)
                {
                    // The row offset is written as two bytes, high then low. For example, i =
                    // 0x1230 gives 0x12, 0x30. Offsets from 0x10000 on repeat from 0x0000.
                    Output += "[" + HexEncoding.ToString(new byte[] { (byte)(i / 256 % 256), (byte)(i % 256) }) + "]";
                    Output += HexEncoding.ToString(Temp, true) + "\r\n";
                }
            }
            return Output;
        }

        #region Properties

        public byte[] ProgMem
        {
            get { return mProgMem; }
            set { mProgMem = value; }
        }

        public byte[] BootMem
        {
            get { return mBootMem; }
            set { mBootMem = value; }
        }


        public byte[] Eeprom
        {
            get { return mEeprom; }
            set { mEeprom = value; }
        }


        public byte[] IDlocs
        {
            get { return mIDlocs; }
            set { mIDlocs = value; }
        }


        public byte[] ConfigWords
        {
            get { return mConfigWords; }
            set { mConfigWords = value; }
        }


        public TargetChipType Chip
        {
            get { return mChip; }
        }

        public uint ProgMemCapacity
        {
            get { return mProgMemCapacity; }
        }

        public uint BootMemCapacity
        {
            get { return mBootMemCapacity; }
        }

        public uint ProgMemStart
        {
            get { return mProgMemStart; }
            set { mProgMemStart = value; }
        }

        public uint BootMemStart
        {
            get { return mBootMemStart; }
            set { mBootMemStart = value; }
        }


        public uint EepromCapacity
        {
            get { return mEepromCapacity; }
        }

        public uint ConfigWordsNumBytes
        {
            get { return mConfigWordsNumBytes; }
        }

        public int ConfigWordsStart
        {
            get { return mConfigWordsStart; }
        }

        public int ConfigWordsEnd
        {
            get { return mConfigWordsEnd; }
        }
        #endregion //Properties

	}
}
