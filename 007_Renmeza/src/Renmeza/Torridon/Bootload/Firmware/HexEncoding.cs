using System;
using System.Text;
using Renmeza.Torridon.QfwFile;

namespace Renmeza.Torridon.Bootload.Firmware
{
	/// <summary>
	/// Converts between the hex text of a hex file record and its bytes.
	/// </summary>
	internal static class HexEncoding
	{
		/// <summary>
		/// Reads pairs of hex digits into bytes. Characters that are not hex digits are skipped and
		/// a last unpaired digit is dropped; Discarded counts both.
		/// </summary>
		public static byte[] GetBytes(string HexString, out int Discarded)
		{
			StringBuilder digits = new StringBuilder();
			Discarded = 0;
			foreach (char c in HexString)
			{
				if (Uri.IsHexDigit(c))
					digits.Append(c);
				else
					Discarded++;
			}
			if (digits.Length % 2 != 0)
			{
				digits.Length--;
				Discarded++;
			}

			byte[] bytes = new byte[digits.Length / 2];
			for (int i = 0; i < bytes.Length; i++)
			{
				bytes[i] = Convert.ToByte(digits.ToString(i * 2, 2), 16);
			}
			return bytes;
		}

		/// <summary>
		/// Reads a record whose digits past the split point FwQfwFile.ByteFlipCryptString inverted.
		/// The text starts after the ':', so the split falls one character earlier than in the line.
		/// </summary>
		public static byte[] GetCryptBytes(string HexString, out int Discarded)
		{
			int split = FwQfwFile.mCryptLineSplitPoint - 1;
			return GetBytes(HexString.Substring(0, split) + FwQfwFile.ByteFlipCryptString(HexString.Substring(split)), out Discarded);
		}

		public static string ToString(byte[] Bytes)
		{
			return ToString(Bytes, false);
		}

		/// <summary>
		/// Two upper-case hex digits per byte; Spaced puts a space between bytes for display.
		/// </summary>
		public static string ToString(byte[] Bytes, bool Spaced)
		{
			StringBuilder text = new StringBuilder();
			foreach (byte b in Bytes)
			{
				if (Spaced && text.Length > 0)
					text.Append(' ');
				text.Append(b.ToString("X2"));
			}
			return text.ToString();
		}
	}
}
