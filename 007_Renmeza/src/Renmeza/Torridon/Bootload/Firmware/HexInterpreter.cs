/*
 * Loads a firmware image from a hex text file into a VirtualPic's memory arrays, writes those
 * arrays back out as hex text, and drives a serial bootloader that erases, writes and verifies a
 * device. HexInterpreter.ReadHEX can parse a three-line header first. It decrypts later lines when
 * the header's CryptCode option is true, routes each data record by its upper address word into
 * program, boot, EEPROM, ID or configuration arrays, then crops program memory. UsartBootLoader
 * then takes the filled VirtualPic. ConnectPic must succeed before ErasePic, Write or Verify, and
 * Write itself erases, writes, optionally verifies and finally sets the programmed flag.
 */
using System;
using System.IO;
using Renmeza.Torridon;
using Renmeza.Torridon.QfwFile;
using Renmeza.Torridon.QfwHeader;

namespace Renmeza.Torridon.Bootload.Firmware
{
	/// <summary>
	/// Known Issues
	/// 
	/// 1. No check for writing more than program memory size.
	/// 2. No check for address exceeding max address of PIC.
	/// </summary>

	public class HexInterpreter
	{
		/// <summary>
		/// Upper 16 bits of the record address, set by type 4 records and held for every following
		/// data record until the next type 4 record changes it.
		/// </summary>
		private short mAddressMSW;
		/// <summary>
		/// Full byte address of the current data record: 65536 times the upper word plus the
		/// record's 16-bit offset.
		/// </summary>
		private int mIntAddress;
		/// <summary>
		/// Set true at the start of each load branch. Cleared when a record fails its checksum,
		/// while the load still carries on, or when ReadHEX catches an exception.
		/// </summary>
		private bool mIsValid = true;
		/// <summary>
		/// Header filled by ReadHEX or CreateHeaderInfo, or an empty FWHeaderInfo for files without
		/// .qfw in the name; WriteFwHeader reads it back.
		/// </summary>
		private FWHeaderInfo mFwInfo;

		private string mFileName;

		private StreamReader mHexRead;
		private StreamWriter mHexWrite;

		public HexInterpreter(string filename)
		{
			mFileName = filename;
		}

		/// <summary>
		/// Returns 1 when the file was read with no exception and 0 otherwise; a 1 can still come
		/// with IsValid false after a checksum failure. The reader is closed in the finally block
		/// on both paths.
		/// </summary>
		public UInt32 ReadHEX(ref VirtualPic Pic)
		{
			bool isJSeries   = false;
			UInt32 result    = 0;
			bool mCryptIsOn  = false;
			int curLineCount = 0;

			try
			{
				// Open the file and create the StreamReader.
				mHexRead = new StreamReader( mFileName );

				// Any '.qfw' found after position 0 of the name, not only as the extension, means
				// the first three lines are a header, so record parsing starts at the fourth line.
				if (mFileName.ToLower().LastIndexOf(".qfw") > 0)
				{
					//parse the header information first
					String strLine1 = mHexRead.ReadLine();
					String strLine2 = mHexRead.ReadLine();
					String strLine3 = mHexRead.ReadLine();
					mFwInfo = FWHeaderInfo.ParseRenmezaFWHeader(strLine1, strLine2, strLine3);
				}
				else
				{
					mFwInfo = new FWHeaderInfo();
				}

				// Decryption is on only when the CryptCode option reads true in any letter case; a
				// missing option leaves it off.
				String cryptVal = mFwInfo.GetOption("CryptCode");
				if(cryptVal != null && cryptVal.ToLower() == "true")
				    mCryptIsOn = true;
				else
					mCryptIsOn = false;

				if (Pic.Chip == VirtualPic.TargetChipType.PIC18F4550 ||
					Pic.Chip == VirtualPic.TargetChipType.PIC18F87J50)
				{
					if (Pic.Chip == VirtualPic.TargetChipType.PIC18F87J50)
					{
						isJSeries = true;
					}

					// Put the entire Pic.ProgMem to 0xFF
					if( Pic != null )
					{
						// A fresh full-capacity array filled with 0xFF keeps gaps between records
						// blank and lets the crop below find the last written byte.
						Pic.ProgMem = new byte[Pic.ProgMemCapacity];
						for( int i = 0; i < Pic.ProgMem.Length; i++ )
						{
							Pic.ProgMem[i] = 0xFF;
						}

						mIsValid = true;

						// Read the first line to start our loop.
						string sLine = mHexRead.ReadLine();
						HexLine hLine;
						curLineCount++;
						if (curLineCount > FwQfwFile.mStartCryptLine)
						{
							if (mCryptIsOn)
							{
								hLine = new HexLine(sLine, true);
							}
							else
							{
								hLine = new HexLine(sLine);
							}
						}
						else
						{
							hLine = new HexLine(sLine);
						}
						
						// Loop until we hit EOF.
						while( hLine.Type != 1 && !mHexRead.EndOfStream )
						{
							switch( hLine.Type )
							{
								case 0: // Data Line
									// Example: upper word 1 with address bytes 0x00, 0x10 gives
									// 65536 + 16 = 65552.
									mIntAddress = 65536 * mAddressMSW + 256 * hLine.Address[0] + hLine.Address[1];

									// Upper words 0 and 1 cover byte addresses 0 to 131071,
									// written straight into ProgMem at mIntAddress.
									if (mAddressMSW == 0 || mAddressMSW == 1) // Writing to the flash memory areas of the device.
									{
										// Write the data line out.
										if (isJSeries && mAddressMSW == 1 &&
											mIntAddress >= Pic.ConfigWordsStart && mIntAddress <= Pic.ConfigWordsEnd)
										{
											// For isJSeries chips, records inside
											// ConfigWordsStart..ConfigWordsEnd go to ConfigWords
											// at an offset from ConfigWordsStart instead of into
											// ProgMem.
											try
											{
												// ConfigWords is created on first use and filled
												// with 0xFF, so several records can fill it
												// piecewise.
												if (Pic.ConfigWords == null)
												{
													Pic.ConfigWords = new byte[Pic.ConfigWordsNumBytes];
													for (int i = 0; i<Pic.ConfigWordsNumBytes; i++)
													{
														Pic.ConfigWords[i] = 0xFF;
													}
												}

												int CwAddress = mIntAddress - Pic.ConfigWordsStart;

												for (int i = 0; i<hLine.Length; i++)
												{
													Pic.ConfigWords[i + CwAddress] = hLine.Data[i];
												}
											}
											catch
											{
												// Column out of range exception
												throw new Exception("Bad J Config Words");
											}
										}
										else
										{
											// An index past ProgMem's end is rethrown as a general
											// exception, which the outer catch turns into a 0
											// result.
											try
											{
												for (int i = 0; i < hLine.Length; i++)
												{
													Pic.ProgMem[i + mIntAddress] = hLine.Data[i];
												}
											}
											catch
											{
												throw new Exception("Bad Data Words");
											}
										}
									}
									else if (mAddressMSW == 0xF0 && !isJSeries) // EEPROM
									{
										// EEPROM records (upper word 0xF0, non-J only) are placed
										// by the low address byte alone, so the offset is 0 to 255
										// plus the record's length.
										try
										{
											if (Pic.Eeprom == null)
											{
												Pic.Eeprom = new byte[Pic.EepromCapacity];
												for (int i=0; i<Pic.EepromCapacity; i++)
												{
													Pic.Eeprom[i] = 0xFF;
												}
											}

											for (int i=0; i<hLine.Length; i++)
											{
												Pic.Eeprom[i + hLine.Address[1]] = hLine.Data[i];
											}
										}
										catch
										{
											// Column out of range exception
											throw new Exception("Bad EEPROM Words");
										}
									}
									else if (mAddressMSW == 0x20) // ID Locations
									{
										try
										{
											// ID locations are a fixed 8-byte array left
											// zero-filled, not 0xFF-filled; the low address byte
											// is the offset.
											if (Pic.IDlocs == null)
											{
												Pic.IDlocs = new byte[8];
											}

											for (int i=0; i<hLine.Length; i++)
											{
												Pic.IDlocs[i + hLine.Address[1]] = hLine.Data[i];
											}
										}
										catch
										{
											// Column out of range exception
											throw new Exception("Bad ID Locations");
										}

									}
									else if (mAddressMSW == 0x30 && !isJSeries) // Config Words
									{
										// Config records (upper word 0x30, non-J only) also use
										// only the low address byte as their offset into
										// ConfigWords.
										try
										{
											if (Pic.ConfigWords == null)
											{
												Pic.ConfigWords = new byte[Pic.ConfigWordsNumBytes];
												for (int i = 0; i<Pic.ConfigWordsNumBytes; i++)
												{
													Pic.ConfigWords[i] = 0xFF;
												}
											}

											for (int i=0; i<hLine.Length; i++)
											{
												Pic.ConfigWords[i + hLine.Address[1]] = hLine.Data[i];
											}
										}
										catch
										{
											// Column out of range exception
											throw new Exception("Bad Config Words");
										}
									}
									// Data records under any other upper word are skipped without
									// error.
									break;
								case 4: // Extended Address
									// Only the low data byte is kept, so this branch can select
									// upper words 0 to 0xFF only.
									mAddressMSW = (short)hLine.Data[1];
									break;
								default:
									break;
							}

							// Read the next line.
							sLine = mHexRead.ReadLine();
							curLineCount++;
							if (curLineCount >= FwQfwFile.mStartCryptLine && mCryptIsOn != false)
							{
								hLine = new HexLine(sLine, true);
							}
							else
							{
								hLine = new HexLine(sLine);
							}

							// A failed checksum marks the image invalid but the loop keeps going,
							// so callers must check IsValid as well as the return value.
							if (!hLine.IsValid())
							{
								mIsValid = false;
							}
						}

						// Crop Pic.ProgMem
						int Valid_Data_Pos;
						// Scans down for the last byte not equal to 0xFF; the loop stops at index
						// 0, so an all-blank image ends at 0.
						for (Valid_Data_Pos = (int)Pic.ProgMemCapacity - 1; Valid_Data_Pos > 0; Valid_Data_Pos--)
						{
							if( Pic.ProgMem[Valid_Data_Pos] != 0xFF )
								break;
						}

						// Rounds up to the next 32-byte boundary past that byte: last data at 100
						// gives 100 - 4 + 32 = 128, at 96 also 128, and a blank image gives 32.
						int End_Pos = Valid_Data_Pos - (Valid_Data_Pos % 32) + 32;

						byte[] CroppedProgMem = new byte[End_Pos];
						
						for( int i = 0; i < End_Pos; i++ )
						{
							CroppedProgMem[i] = Pic.ProgMem[i];
						}

						// ProgMem now covers addresses 0 to End_Pos - 1; UsartBootLoader.Write and
						// Verify use its Length as their upper limit.
						Pic.ProgMem = CroppedProgMem;
						}
				}
				else if (Pic.Chip == VirtualPic.TargetChipType.PIC32MZ)
				{
					if( Pic != null )
					{
						// Set up mProgMem with 0xFF
						Pic.ProgMem = new byte[Pic.ProgMemCapacity - Pic.ProgMemStart];
						Pic.BootMem = new byte[Pic.BootMemCapacity - Pic.BootMemStart];

						for( int i = 0; i < Pic.ProgMem.Length; i++ )
						{
							Pic.ProgMem[i] = 0xFF;
						}

						for( int i = 0; i < Pic.BootMem.Length; i++ )
						{
							Pic.BootMem[i] = 0xFF;
						}

						mIsValid = true;

						// Read the first line to start our loop.
						string sLine = mHexRead.ReadLine();
						HexLine hLine;
						curLineCount++;
						if (curLineCount > FwQfwFile.mStartCryptLine)
						{
							if (mCryptIsOn)
							{
								hLine = new HexLine(sLine, true);
							}
							else
							{
								hLine = new HexLine(sLine);
							}
						}
						else
						{
							hLine = new HexLine(sLine);
						}

						// Loop until we hit EOF.
						while( hLine.Type != 1 && !mHexRead.EndOfStream )
						{
							switch( hLine.Type )
							{
								case 0: // Data Line
									// Example: upper word 0x1D00 and offset 0x0100 give
									// 0x1D000100; subtracting ProgMemStart then makes it an index
									// into ProgMem.
									mIntAddress = 65536 * mAddressMSW + 256 * hLine.Address[0] + hLine.Address[1];
									
									// Write the two LSB instructions.
									if (mAddressMSW < 0x1FC0)
									{
										try
										{
											mIntAddress -= (int)Pic.ProgMemStart;
											for( int i = 0; i < hLine.Length; i++ )
											{
												Pic.ProgMem[i + mIntAddress] = hLine.Data[i];
											}
										}
										catch
										{
											// Column out of range exception
											throw new Exception("Bad Data Words");
										}
									}
									else if (mAddressMSW >= 0x1FC0)
									{
										// Boot records are rebased on BootMemStart; with no inner
										// try, a bad index reaches the outer catch as its original
										// exception, still giving 0.
										mIntAddress -= (int)Pic.BootMemStart;

										for( int i = 0; i < hLine.Length; i++ )
										{
											Pic.BootMem[i + mIntAddress] = hLine.Data[i];
										}
									}
									else
									{
										throw new Exception("Bad MSB");
									}
									break;
								case 4: // Extended Address
									// Builds the full 16-bit upper word from both data bytes,
									// first byte high: 0x1F, 0xC0 give 0x1FC0.
									mAddressMSW  = (short)hLine.Data[1];
									mAddressMSW += (short)(hLine.Data[0] << 8);
									break;
								default:
									break;
							}

							// Read the next line.
							sLine = mHexRead.ReadLine();
							curLineCount++;
							if (curLineCount >= FwQfwFile.mStartCryptLine && mCryptIsOn != false)
							{
								hLine = new HexLine(sLine, true);
							}
							else
							{
								hLine = new HexLine(sLine);
							}

							if (!hLine.IsValid())
							{
								mIsValid = false;
							}
						}

						// Crop Pic.ProgMem
						int Valid_Data_Pos;
						// Same 32-byte rounding as above, applied in turn to ProgMem and BootMem;
						// a blank region is cropped to 32 bytes.
						for (Valid_Data_Pos = Pic.ProgMem.Length - 1; Valid_Data_Pos > 0; Valid_Data_Pos--)
						{
							if( Pic.ProgMem[Valid_Data_Pos] != 0xFF )
								break;
						}

						int End_Pos = Valid_Data_Pos - (Valid_Data_Pos % 32) + 32;

						byte[] CroppedProgMem = new byte[End_Pos];
						
						for( int i = 0; i < End_Pos; i++ )
						{
							CroppedProgMem[i] = Pic.ProgMem[i];
						}

						Pic.ProgMem = CroppedProgMem;


						// Crop Pic.BootMem

						for (Valid_Data_Pos = Pic.BootMem.Length - 1; Valid_Data_Pos > 0; Valid_Data_Pos--)
						{
							if( Pic.BootMem[Valid_Data_Pos] != 0xFF )
								break;
						}

						End_Pos = Valid_Data_Pos - (Valid_Data_Pos % 32) + 32;

						byte[] CroppedBootMem = new byte[End_Pos];

						for( int i = 0; i < End_Pos; i++ )
						{
							CroppedBootMem[i] = Pic.BootMem[i];
						}

						Pic.BootMem = CroppedBootMem;
					}
				}

				// Also reached for a chip type neither branch handles, in which case nothing is
				// loaded yet 1 is returned.
				result = 1;
			}
			catch (System.Exception)
			{
				result = 0;
				mIsValid = false;
			}
			finally
			{
				if (mHexRead != null)
				{
					mHexRead.Close();
				}
			}

			return result;
		}


		/// <summary>
		/// Writes the three header lines ReadHEX parses: "1", the firmware version and description;
		/// the compatible products joined by commas; the options joined by commas. Nothing is
		/// written unless mFwInfo exists with HeaderVersion 1.
		/// </summary>
		private void WriteFwHeader(StreamWriter Writer)
		{
			if (mFwInfo != null && mFwInfo.HeaderVersion == 1)
			{
				string line1 = "1" + "," + mFwInfo.FirmwareVersion.ToString() + "," + mFwInfo.FirmwareDescrip;
				Writer.WriteLine(line1);
					
				string line2 = null;
				foreach (string ash in mFwInfo.CompatibleProducts)
				{
					// Each entry gets a trailing comma and the last one is removed below; an empty
					// list leaves the string null, and WriteLine(null) writes an empty line, so
					// three lines are still written.
					line2 += ash + ",";
				}
				if (line2 != null)
				{
					line2 = line2.Remove(line2.Length-1);
				}
				Writer.WriteLine(line2);
					
				string line3 = null;
				foreach (OptionString titan in mFwInfo.OptionsList)
				{
					line3 += titan.ToString() + ",";
				}
				if (line3 != null)
				{
					line3 = line3.Remove(line3.Length-1);
				}
				Writer.WriteLine(line3);
					
			}
		}


		/// <summary>
		/// Overwrites mFileName with an optional header, then one type 4 record before each region,
		/// its data as 16-byte records and a final end-of-file record. In the first branch, EEPROM,
		/// ID and config sections appear only when their arrays exist.
		/// </summary>
		public void WriteHEX( VirtualPic pic, bool WriteHeader )
		{
			mHexWrite = new StreamWriter( mFileName );

			if (WriteHeader)
			{
				WriteFwHeader(mHexWrite);
			}

			if( pic.Chip == VirtualPic.TargetChipType.PIC18F4550 ||
				pic.Chip == VirtualPic.TargetChipType.PIC18F87J50)
			{
				mHexWrite.WriteLine(":020000040000FA");

				// ChunkWriteArray addresses start at 0 within each array, so the type 4 record
				// written just before supplies the region's upper address word.
				ChunkWriteArray(pic.ProgMem, ref mHexWrite);

				if( pic.Eeprom != null )
				{
					mHexWrite.WriteLine(":0200000400F00A");
					ChunkWriteArray(pic.Eeprom, ref mHexWrite);
				}
				
				if( pic.IDlocs != null )
				{
					mHexWrite.WriteLine(":020000040020DA");
					ChunkWriteArray(pic.IDlocs, ref mHexWrite);
				}
				
				if( pic.ConfigWords != null )
				{
					mHexWrite.WriteLine(":020000040030CA");
					ChunkWriteArray(pic.ConfigWords, ref mHexWrite);
				}
				
				mHexWrite.WriteLine(":00000001FF");
			}
			else if (pic.Chip == VirtualPic.TargetChipType.PIC32MZ)
			{
				// Write Program Memory
				mHexWrite.WriteLine(":020000041D00DD");
				ChunkWriteArray(pic.ProgMem, ref mHexWrite);

				// Write Boot Memory
				mHexWrite.WriteLine(":020000041FC01B");
				ChunkWriteArray(pic.BootMem, ref mHexWrite);

				mHexWrite.WriteLine(":00000001FF");
			}

			// A chip type matching neither branch still gets the header, if requested, and no
			// records.
			mHexWrite.Close();
		}

		public void SetHexPath(string Path)
		{
			mFileName = Path; 
		}

		/// <summary>
		/// Emits the array as data records of up to 16 bytes whose addresses are offsets into the
		/// array; 40 bytes give records at 0, 16 and 32 of 16, 16 and 8 bytes. All-0xFF chunks are
		/// skipped, so blank ranges produce no lines.
		/// </summary>
		private void ChunkWriteArray( byte[] Data, ref StreamWriter OutFile )
		{
			int ChunkLen = 16;
			
			for( int i = 0; i < Data.Length; i += ChunkLen )
			{
				if( Data.Length - i < ChunkLen )
					ChunkLen = Data.Length - i;

				HexLine hLine = new HexLine( ref Data, i, ChunkLen );
				
				if( !hLine.IsEmpty() )
					OutFile.WriteLine( hLine.ToString() );
			}
		}

		/// <summary>
		/// Reads only the header, by the same .qfw rule as ReadHEX, so HeaderInfo is available
		/// without loading records; the opened reader stays in mHexRead.
		/// </summary>
		public void CreateHeaderInfo()
		{
			mHexRead = new StreamReader( mFileName );

			if (mFileName.ToLower().LastIndexOf(".qfw") > 0)
			{
				//parse the header information first
				String strLine1 = mHexRead.ReadLine();
				String strLine2 = mHexRead.ReadLine();
				String strLine3 = mHexRead.ReadLine();
				mFwInfo = FWHeaderInfo.ParseRenmezaFWHeader(strLine1, strLine2, strLine3);
			}
			else
			{
				mFwInfo = new FWHeaderInfo();
			}
		}

		public FWHeaderInfo HeaderInfo
		{
			get {return mFwInfo;}
		}

		public bool IsValid
		{
			get { return mIsValid; }
		}

	}

	/// <summary>
	/// This class handles the u-Controllers erase function and program function.
	/// </summary>
public class UsartBootLoader
	{
		public delegate void ProgressUpdater( Int32 Incr, bool Complete );

		private UsartBootloadLibrary UsartLib;
		/// <summary>
		/// First program memory address the bootloader writes and verifies from; erase starts at
		/// this value rounded down to 1024.
		/// </summary>
		private uint mProgMemStart;

		/// <summary>
		/// Controls ConnectPic's retry loop; another caller can clear it through the TryToGrabPic
		/// setter.
		/// </summary>
		private bool mTryToGrabPic;

		public UsartBootLoader()
		{
			// C# has no octal literals, so the leading zero is ignored and this is decimal 3072
			// (0xC00).
			mProgMemStart = 03072; // Default location for Renmeza boot loader.
			UsartLib = new UsartBootloadLibrary();
		}

		public UsartBootLoader(uint ProgramMemoryStart)
		{
			mProgMemStart = ProgramMemoryStart;
			UsartLib = new UsartBootloadLibrary();
		}

		/// <summary>
		/// Returns true when the port opened and either boot mode was skipped or LockInBootMode
		/// succeeded, and, with HiSpeed, GotoHighSpeedMode also succeeded; any exception gives
		/// false.
		/// </summary>
		public bool ConnectPic( string ComPort, uint BitRate, bool UserWillReset, bool HiSpeed, bool SkipBootMode )
		{
			int tries = 0;
			bool success;
		
			try
			{
				success = false;

				// Closing an already open port first lets ConnectPic be called again after an
				// earlier connection.
				if ( UsartLib.IsPortOpen )
				{
					UsartLib.ClosePort();
				}

				// Open port communications.
				if( UsartLib.OpenPort( ComPort, (int)BitRate, 500 ) )
				{
					if( !SkipBootMode )
					{
						// When the user will reset the board by hand, no reset command is sent and
						// the loop below waits for them.
						if( !UserWillReset )
						{
							UsartLib.ResetToBootMode();
						}

						mTryToGrabPic = true;
						while( mTryToGrabPic )
						{
							if( UsartLib.LockInBootMode() )
							{
								success = true;
								break;
							}

							tries++;

							// Without a manual reset the attempt ends after the sixth failed lock;
							// with one it keeps trying until a lock succeeds or TryToGrabPic is
							// set false.
							if( tries > 5 && UserWillReset == false )
							{
								mTryToGrabPic = false;
							}

							// DoEvents keeps the UI message loop running during the wait, which is
							// how a TryToGrabPic = false from the UI can reach this loop.
							System.Windows.Forms.Application.DoEvents();
							
						}
					}
					else
					{
						success = true;
					}
					
				}
			}
			catch
			{
				success = false;
			}

			if( success)
			{
				if( HiSpeed )
				{
					if( !UsartLib.GotoHighSpeedMode() )
						return false;
				}
				
				return true;
			}
			else
			{
				return false;
			}
		}


		public bool DisconnectPic()
		{
			UsartLib.ClosePort();

			return true;
		}


		/// <summary>
		/// Erases 1024-byte blocks from mProgMemStart rounded down, e.g. 3100 becomes 3072. The
		/// loop ends before ProgMemCapacity - 1025, so with capacity 32768 and start 3072 the last
		/// block begins at 30720. It stops at the first failed block, and EndSubTask runs in every
		/// case.
		/// </summary>
		public bool ErasePic( uint ProgMemCapacity, Renmeza.Support.Progress.ProgressUpdateInfo Progress )
		{
		    bool result;
			try
			{
				result = true;

				Progress.StartSubTask( (int)((ProgMemCapacity - mProgMemStart - 1025) / 1024), 100 );

				// Floor Round Program Memory Start Address
				for( uint i = (mProgMemStart & 0xFFFFFC00); i < ProgMemCapacity-1025; i += 1024 )
				{
					if( !UsartLib.EraseDataBlock1024( i ) )
					{
						result = false;
						break;
					}
				
					Progress.AddProgress( 1 );
				}
			}
			catch
			{
				
				result = false;
			}
			finally
			{
				Progress.EndSubTask();
			}

			return result;
		}


		public bool Execute()
		{
			var result = false;

			try
			{
				// Any exception from the library call is reported as false, the same as a refused
				// request.
				result = UsartLib.ExecuteUserCode();
			}
			catch
			{
				result = false;
			}

			return result;
		}


		/// <summary>
		/// Returns 1 when erase, program write, optional config write, optional verify and the
		/// programmed flag all succeed. Any failure throws inside, skips the later steps and
		/// returns 0.
		/// </summary>
		public uint Write( ref VirtualPic VPic, bool VerifyReqd, bool WriteConfig, Renmeza.Support.Progress.ProgressUpdateInfo Progress)
		{
		    uint result;
			var DataBlock64      = new byte[64];
			uint dataBlockPointer = 0;
			var DataBlock2       = new byte[2];

			try
			{
				// Erase Program Memory
				Progress.StartSubTask( 25 );
				// The VirtualPic overload erases up to ProgMemCapacity, not just the cropped
				// ProgMem length.
				if (!ErasePic( VPic, Progress )) throw new Exception("Failed to erase device");
				Progress.EndSubTask();

				// Write Program Memory
				if( VerifyReqd )
					Progress.StartSubTask( (int)((VPic.ProgMem.Length) - mProgMemStart), 37 );
				else
					Progress.StartSubTask( (int)((VPic.ProgMem.Length) - mProgMemStart), 75 );

				// Full 64-byte blocks are sent while a whole block fits, and the 2-byte loop sends
				// the rest. Example: Length 3168 and start 3072 give one block at 3072, then
				// 3136..3167 as 16 pairs.
				for( dataBlockPointer = mProgMemStart; dataBlockPointer < (VPic.ProgMem.Length) - 63; dataBlockPointer += 64 )
				{
					for( var i = 0; i < 64; i++ )
					{
						DataBlock64[i] = VPic.ProgMem[dataBlockPointer+i];
					}

					if( !UsartLib.WriteDataBlock64( dataBlockPointer, DataBlock64 ) )
						throw new Exception("Program memory failed to write");

					Progress.AddProgress(64);
				}
				for (; dataBlockPointer < VPic.ProgMem.Length; dataBlockPointer += 2)
				{
					for (var i = 0; i < 2; i++)
					{
						DataBlock2[i] = VPic.ProgMem[dataBlockPointer + i];
					}

					if (!UsartLib.WriteDataBlock2(dataBlockPointer, DataBlock2))
						throw new Exception("Program memory failed to write");
					Progress.AddProgress(64);

				}

				// Config words are sent as 2-byte writes at their device addresses,
				// ConfigWordsNumBytes bytes from ConfigWordsStart.
				if (WriteConfig)
				{
					for (dataBlockPointer = (uint) VPic.ConfigWordsStart; dataBlockPointer < VPic.ConfigWordsStart + VPic.ConfigWordsNumBytes; dataBlockPointer += 2)
					{
						for (var i = 0; i < 2; i++)
						{
							// ReadHEX stores ConfigWords starting at offset 0, so the index is
							// relative to ConfigWordsStart.
							DataBlock2[i] = VPic.ConfigWords[dataBlockPointer - (uint)VPic.ConfigWordsStart + i];
						}

						if (!UsartLib.WriteDataBlock2(dataBlockPointer, DataBlock2))
							throw new Exception("Program memory failed to write");
					}
				}


				Progress.EndSubTask();

				if( VerifyReqd )
				{
					Progress.StartSubTask( 38 );
					if( !Verify( VPic, Progress ) ) throw new Exception("Failed to verify PIC code");
					Progress.EndSubTask();
				}

				// Written last, so the flag is set only after writing and any requested verify
				// have succeeded.
				if( !UsartLib.WriteProgrammedFlag() ) throw new Exception("Failed to write 'program complete' flag");

				result = 1;

			}
			catch
			{
				result = 0;
			}

			return result;
		}

		/// <summary>
		/// Reads back from mProgMemStart in the same 64-byte blocks and 2-byte tail that Write uses
		/// and compares with VPic.ProgMem. Returns false when a block still fails after its retries
		/// or an exception occurs.
		/// </summary>
		public bool Verify(VirtualPic VPic, Renmeza.Support.Progress.ProgressUpdateInfo Progress)
		{
			var currentlyReadWord = new byte[64];
			var currentlyReadWord2 = new byte[2];
			var wordToBeWrote = new byte[64];
			var wordToBeWrote2 = new byte[2];

			UInt32 i = 0;
			bool success = true;

			try
			{
				// Verify Program Memory
				Progress.StartSubTask( (int)(VPic.ProgMem.Length - mProgMemStart), 100 );

				int retryCount = 0;

				int retryCountTotal = 0;

				var Timeout = true;

				var RetryRequired = false;

				for( i = mProgMemStart; i < VPic.ProgMem.Length - 63; i += 64 )
				{
					for( int j = 0; j < 64; j++ )
					{
						wordToBeWrote[j] = VPic.ProgMem[i+j];
					}

					retryCount = 0;
					currentlyReadWord = null;
					// Timeout here means the read matched: it stays true only when every byte of a
					// non-null read equals the expected data.
					Timeout = true;
					RetryRequired = true;
					while (retryCount < 10 && RetryRequired != false)
					{
						Timeout = true;

						currentlyReadWord = UsartLib.ReadDataBlock64(i);

						retryCount++;

						if (currentlyReadWord != null)
						    for (var j = 0; j < 64; j++)
						    {
						        if (wordToBeWrote[j] != currentlyReadWord[j])
						        {
						            Timeout = false;
						        }
						    }

						if (Timeout && currentlyReadWord != null)
						{
							RetryRequired = false;
						}
						else
						{
							// The wait grows with each try, 100, 200 and so on, so a block that
							// never matches waits 5500 ms in all over its ten tries.
							System.Threading.Thread.Sleep(100 * retryCount);
							RetryRequired = true;
							currentlyReadWord = null;
						}
					}

					// A mismatch on the last try also nulls the read, so a failed read and wrong
					// data both end here.
					if (currentlyReadWord == null)
					{
						throw new Exception("Program memory failed to read");
					}

					if (retryCount > 1)
					{
						retryCountTotal++;
					}

					Progress.AddProgress(64);
				}

			    for (; i < VPic.ProgMem.Length; i += 2)
			    {
			        for (var j = 0; j < 2; j++)
			        {
			            wordToBeWrote2[j] = VPic.ProgMem[i + j];
			        }

			        retryCount = 0;
			        currentlyReadWord2 = null;
			        Timeout = true;
			        RetryRequired = true;
			        // The tail uses up to five tries with a fixed 250 ms wait, at most 1250 ms per
			        // pair.
			        while (retryCount < 5 && RetryRequired != false)
			        {
			            Timeout = true;

			            currentlyReadWord2 = UsartLib.ReadDataBlock2(i);

			            retryCount++;

						if (currentlyReadWord2 != null)
							for (var j = 0; j < 2; j++)
							{
								if (wordToBeWrote2[j] != currentlyReadWord2[j])
								{
									Timeout = false;
								}
							}

						if (Timeout && currentlyReadWord2 != null)
						{
							RetryRequired = false;
						}
						else
						{
							System.Threading.Thread.Sleep(250);
							RetryRequired = true;
							currentlyReadWord2 = null;
						}
			        }

			        if (currentlyReadWord2 == null)
			        {
			            throw new Exception("Program memory failed to read");
			        }

			        if (retryCount > 1)
			        {
			            retryCountTotal++;
			        }

			        Progress.AddProgress(2);
			    }

			}
			catch
			{
				success = false;
			}
			finally
			{
				Progress.EndSubTask();
			}

			return success;
		}

		public string GetBootId()
		{
			try
			{
				byte[] BootId = UsartLib.GetBootloaderId();
				// The reply bytes are decoded as ASCII; any exception in reading or decoding gives
				// null.
				return System.Text.Encoding.ASCII.GetString( BootId );
			}
			catch
			{
				return null;
			}
		}

		public bool ErasePic( VirtualPic VPic, Renmeza.Support.Progress.ProgressUpdateInfo Progress )
		{
			return ErasePic( VPic.ProgMemCapacity, Progress );
		}


		public string GetFwId()
		{
			try
			{
				byte[] FwId = UsartLib.GetFirmwareId();

				// A 0xFF in either of the first two bytes is treated as no firmware id and gives
				// null.
				if( FwId[0] == 0xFF || FwId[1] == 0xFF )
					return null;
				else
				{
					return System.Text.Encoding.ASCII.GetString( FwId );
				}
			}
			catch
			{
				return null;
			}
		}


		public bool StartPortUpdate( int Port, out string Response, bool HiSpeed)
		{
			return UsartLib.StartBypassMode( Port, out Response, HiSpeed);
		}


		public void EndPortUpdate()
		{
			UsartLib.ExitBypassMode();
		}

		public void IssueSystemReset()
		{
			UsartLib.ResetSystem();
		}


		public uint ProgMemStart
		{
			get { return mProgMemStart; }
		}


		/// <summary>
		/// Write-only; setting false ends ConnectPic's wait loop on its next pass.
		/// </summary>
		public bool TryToGrabPic
		{
			set { mTryToGrabPic = value; }
		}


		public void StartBootloadSequence()
		{
			UsartLib.StartBootloadSequence();
		}

		public void GotoHighSpeed()
		{
			UsartLib.GotoHighSpeedExecuteMode();
		}


	}
}
