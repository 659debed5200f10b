/*
 * Converts between one hex-file text record and its fields: length, 16-bit address, type, data and
 * checksum. One constructor builds a data record from a slice of a memory array for writing. The
 * other two parse a text line, the last one optionally through decryption, for reading.
 */
using System;
using System.Windows.Forms;

namespace Renmeza.Torridon.Bootload.Firmware
{
	internal class HexLine
	{
		private int mDiscarded;
		private byte mLength;
		private byte mType;
		private byte mChecksum;
		private byte[] mAddress;
		private byte[] mByteLine;
		private byte[] mData;

		public HexLine(ref byte[] MemArray, int StartIndex, int DataLen)
		{
			mAddress = new byte[2];
			mByteLine = new byte[0];

			mLength  = (byte)DataLen;
			mType    = 0x00;
			mData    = new byte[DataLen];
			
			// Only the low 16 bits of StartIndex are kept: 0x12345 gives address bytes 0x23, 0x45.
			mAddress[0] = (byte)((StartIndex/256)%256);
			mAddress[1] = (byte)(StartIndex%256);

			// Two's complement of the byte sum: length 2, address 0x00 0x10 and data 0x01 0x02 sum
			// to 21, giving 235 (0xEB); type 0 adds nothing.
			mChecksum = (byte)(DataLen + mAddress[0] + mAddress[1]);

			for( int i = 0; i < DataLen; i++ )
			{
				mData[i] = MemArray[i+StartIndex];
				mChecksum += mData[i];
			}

			mChecksum = (byte)(256 - mChecksum);
		}

		public HexLine(string line)
		{
			mAddress = new byte[2];
			mByteLine = new byte[0];
			
			// Drops the leading record mark, then reads the bytes as length, address high, address
			// low, type, data, with the checksum last.
			mByteLine = HexEncoding.GetBytes(line.Substring(1, line.Length - 1), out mDiscarded);

			mLength   = mByteLine[0];
			mAddress[0] = mByteLine[1];
			mAddress[1] = mByteLine[2];
			mType   = mByteLine[3];
			mData     = new byte[mLength];

			for( int i = 0; i < mLength; i++ )
			{
				mData[i] = mByteLine[4+i];
			}

			mChecksum = mByteLine[mByteLine.Length-1];
		}

		public HexLine(string line, bool CryptLine)
		{
			mAddress = new byte[2];
			mByteLine = new byte[0];
			// Decrypts only when asked and the line is longer than FwQfwFile.mCryptLineSplitPoint;
			// shorter lines decode as plain hex.
			if (CryptLine && line.Length > QfwFile.FwQfwFile.mCryptLineSplitPoint)
			{
				mByteLine = HexEncoding.GetCryptBytes(line.Substring(1, line.Length - 1), out mDiscarded);
			}
			else
			{
				mByteLine = HexEncoding.GetBytes(line.Substring(1, line.Length - 1), out mDiscarded);
			}
			

			mLength = mByteLine[0];
			mAddress[0] = mByteLine[1];
			mAddress[1] = mByteLine[2];
			mType = mByteLine[3];
			mData = new byte[mLength];

			for (int i = 0; i < mLength; i++)
			{
				mData[i] = mByteLine[4 + i];
			}

			mChecksum = mByteLine[mByteLine.Length - 1];
		}

		public override string ToString()
		{
			// Always writes type 00, so only data records round-trip through this method.
			return ":"+HexEncoding.ToString(new byte[] {(byte)mData.Length})
						+HexEncoding.ToString(mAddress)+"00"
						+HexEncoding.ToString(mData)
						+HexEncoding.ToString(new byte[] {mChecksum});
		}

		public bool IsValid()
		{
			int check = mLength + mAddress[0] + mAddress[1] + mType;
			for( int i = 0; i < mLength; i++ )
			{
				check += mData[i];
			}

			// Same rule as the building constructor; a sum that is a multiple of 256 gives 256,
			// which the byte cast turns into 0.
			check = (256 - (check % 256));

			return ((byte)check == mChecksum);
		}

		/// <summary>
		/// True for an all-0xFF record, letting ChunkWriteArray skip blank ranges; a zero-length
		/// record also counts as empty.
		/// </summary>
		public bool IsEmpty()
		{
			for( int i = 0; i < mData.Length; i++ )
				if( mData[i] != 0xFF )
					return false;

			return true;
		}

		public int Discarded
		{
			get { return mDiscarded; }
			set { mDiscarded = value; }
		}

		public byte Length
		{
			get { return mLength; }
			set { mLength = value; }
		}
		
		public byte Checksum
		{
			get { return mChecksum; }
			set { mChecksum = value; }
		}

		public byte Type
		{
			get { return mType; }
			set { mType = value; }
		}

		public byte[] Address
		{
			get { return mAddress; }
			set { mAddress = value; }
		}

		public byte[] ByteLine
		{
			get { return mByteLine; }
			set { mByteLine = value; }
		}

		public byte[] Data
		{
			get { return mData; }
			set { mData = value; }
		}
	
	}
}
