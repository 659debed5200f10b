/*
 * Drives a USB bootloader on a target device to erase, write and CRC-check a firmware image held
 * in a VirtualPic. Every request goes through SendCommand, which puts a command byte and payload
 * into a fixed 504-byte buffer and hands it to the commonIO channel that the constructor takes
 * from the target. ProgramDevice runs the full sequence in order: enter bootloader mode, erase,
 * write ProgMem then BootMem in 488-byte packets, compare device CRCs of 8 KB ProgMem blocks
 * against locally computed CRCs, then signal PROGRAMDone. There are two sets of overloads. One set
 * reports through a ProgressUpdateInfo, and the other spreads a fixed percentage budget through
 * UpdaterProgress.
 */
using System;
using Renmeza.Support.Progress;
using Renmeza.Torridon.Terminal;
using Renmeza.Torridon.WinUsb;
using Renmeza.Torridon.CommonIONameSpace;

namespace Renmeza.Torridon.Bootload.Firmware
{
	public class BootloaderPic32mm : IUsbBootloader
	{
        //If higher than 488 bytes it has been seen to cause a locking error where the bootloader halts with an erasing request still in flight 
        //This is due to exceeding the CAN packet length similar to isssue QA-9150
        private const uint PROGRAM_BLOCK_SIZE = 488; 

        //Increased to improve bootloader transfer speeds 
        private const uint VERIFY_BLOCK_SIZE = 0x2000u;

        /// <summary>
        /// These values are sent as the first byte of a packet by SendCommand, except EnterBLMode
        /// and RESET_DEVICE, which SendBootCommand wraps in a CMD_BinaryCmd packet.
        /// </summary>
        enum BootCommands : byte
		{
			EnterBLMode = 0,
			IDENTIFY = 1,
			ERASE_IMAGE = 2,
			PROGRAM_ROM = 3,
			READ_ROM = 4,
			PROGRAMDone = 5,
			RESET_DEVICE = 6,
			ReturnCRC = 7,
			ExitBLMode = 8,
		};
		enum BootResponses : byte
		{
			STATES_OK = 0x00,
			ERROR_ADDRESS_RANGE = 0x10,
			ERROR_DATA_SIZE = 0x11
		}

		/// <summary>
		/// These are sub-command bytes placed inside a CMD_BinaryCmd payload. CMD_BinaryCmd has the
		/// same value as ERASE_IMAGE, so both go out with the same leading byte.
		/// </summary>
		const byte CMD_Enter_BOOT_MODE = 5;
		const byte CMD_MODE_RESET = 0;
		const byte CMD_BinaryCmd = 2;

		const int rxBufferSize = 512;
		/// <summary>
		/// Every packet is 504 bytes, so the command byte plus payload must fit. A full program
		/// block needs 1 + 7 + 488 = 496.
		/// </summary>
		const int txBufferSize = rxBufferSize - 8;

		private VirtualPic mImage = null;
		private WinUsbDevice mTarget = null;
		/// <summary>
		/// All traffic in this class goes through this channel, which either constructor takes from
		/// its target.
		/// </summary>
		private CommonIOAbstract commonIO;

		private ITerminalComms iTerminalComms;

		/// <summary>
		/// Only Target is null-checked. A null Image fails later, when ProgramDevice reads
		/// mImage.ProgMem, and the caller sees a false return.
		/// </summary>
		public BootloaderPic32mm(VirtualPic Image, WinUsbDevice Target)
		{
			if (Target == null)
			{
				throw new System.Exception("Target device cannot be null");
			}

			mImage = Image;
			mTarget = Target;
			commonIO = Target.commonIO;
		}

		public BootloaderPic32mm(VirtualPic Image, ITerminalComms Target)
		{
			if (Target == null)
			{
				throw new System.Exception("Target device cannot be null");
			}

			mImage = Image;
			iTerminalComms = Target;
			commonIO = Target.commonIO;
		}


		/// <summary>
		/// Builds the payload for one bootloader command and passes it to SendCommand. Any
		/// exception is caught and returns false with DataOut null, such as Data longer than Length
		/// in PROGRAM_ROM or READ_ROM. Unlisted commands also return false.
		/// </summary>
		private bool SendBootCommand(BootCommands CMD, byte Length, byte[] Address, byte[] Data, out byte[] DataOut)
		{
			bool success = false;
			try
			{
			
				byte[] temp = null;

				switch(CMD)
				{
					case BootCommands.EnterBLMode:

						// The outer packet starts with CMD_BinaryCmd, then 00 00 01, the
						// sub-command and the four ExternalCmdKey bytes, followed by zero padding.
						temp = new byte[] { 0x00, 0x00, 0x01, CMD_Enter_BOOT_MODE, ExternalCmdKey[0], ExternalCmdKey[1], ExternalCmdKey[2], ExternalCmdKey[3] };	
					
						success = SendCommand(CMD_BinaryCmd, rxBufferSize, temp, out DataOut);
					
						return success;

					case BootCommands.IDENTIFY:

						//Command is not yet implemented in current Bootloader

						temp = new byte[0];

						success = SendCommand((byte)CMD, rxBufferSize, temp, out DataOut);
					
						return success;

					case BootCommands.ERASE_IMAGE:

						temp = new byte[5];
						temp[0] = 0x00;
						temp[1] = 0x00;
						temp[2] = 0x00;
						temp[3] = 0x00;
						temp[4] = 0x00;					

						success = SendCommand((byte)CMD, rxBufferSize, temp, out DataOut);
						
						return success;

					case BootCommands.PROGRAM_ROM:

						// Address supplies three bytes in reverse order. For Address {0x1D, 0x00,
						// 0x01, ...} the header is 01 00 1D, followed by Length and then Data.
						temp = new byte[Length + 4];
						temp[0] = Address[2];
						temp[1] = Address[1];
						temp[2] = Address[0];
						temp[3] = Length;

						for(int i = 0; i < Data.Length; i++)
						{
							temp[i + 4] = Data[i];
						}

						success = SendCommand((byte)CMD, rxBufferSize, temp, out DataOut);

						return success;
    					
					case BootCommands.PROGRAMDone:

						temp = new byte[0];
						success = SendCommand((byte)CMD, rxBufferSize, temp, out DataOut);
						return success;

					case BootCommands.READ_ROM:

						temp = new byte[Length + 4];
						temp[0] = Address[2];
						temp[1] = Address[1];
						temp[2] = Address[0];
						temp[3] = Length;

						for(int i = 0; i < Data.Length; i++)
						{
							temp[i + 4] = Data[i];
						}

						success = SendCommand((byte)CMD, rxBufferSize, temp, out DataOut);

						return success;

					//Not including READ_CONFIG - but be aware if this is put back it needs to read the full RX_BUFFER and go "- 8" to get the true config bytes
					
					case BootCommands.RESET_DEVICE:

						temp = new byte[] { 0x00, 0x00, 0x01, CMD_MODE_RESET };
						
						success = SendCommand(CMD_BinaryCmd, 0, temp, out DataOut);

						return success;
					
					default:
						DataOut = null;
						return false;
				}
			}
			catch
			{
				success = false;
				DataOut = null;
			}
			return success;
		}

		/// <summary>
		/// Always sends a 504-byte buffer: byte 0 is Command, Data starts at byte 1 and the rest
		/// stays zero. A payload over 503 bytes makes Array.Copy throw, which is caught like a
		/// transport failure and returns false with DataOut null.
		/// </summary>
		public bool SendCommand(byte Command, int RxLength, byte[] Data, out byte[] DataOut)
		{
			byte[] temp = new byte[txBufferSize];

			bool success = true;
			temp[0] = Command;

			try
			{
				//WIC board sends back one less byte

				if (Data != null)
					Array.Copy(Data, 0, temp, 1, Data.Length);
				else
					Data = new byte[0];

				if (!commonIO.SendCommand(temp, out DataOut))
				{
					throw new System.Exception("Failed to send USB command");
				}

				success = true;
			}
			catch
			{
				success = false;
				DataOut = null;
			}
			return success;
		}

		/// <summary>
		/// Sends raw command 8 (the ExitBLMode value) with no payload, then the RESET_DEVICE
		/// packet. ok is overwritten, so the return value reflects only the reset request.
		/// </summary>
		public bool ExecuteCode()
		{
			bool ok = false;
			try
			{
				byte[] cmdOut = new byte[0];
				ok = SendCommand(8, 1, cmdOut, out cmdOut);

				ok = SendBootCommand(BootCommands.RESET_DEVICE, 1, cmdOut, cmdOut, out cmdOut);
			}
			catch
			{
				ok = false;
			}
			return ok;
		}

    	/// <summary>
    	/// Sends one erase packet and adds one progress tick on success. EndSubTask runs whether or
    	/// not the erase succeeded, and ProgramDevice calls it before StartSubTask for the write
    	/// phase.
    	/// </summary>
    	public bool EraseDevice(ProgressUpdateInfo Progress)
		{
			bool retVal = false;
			try
			{
				byte[] temp = new byte[5];
				temp[0] = 0x00;
				temp[1] = 0x00;
				temp[2] = 0x00;
				temp[3] = 0x00;
				temp[4] = 0x01; //Enable FULL Erase - application and bootloader

				byte[] cmdOut;

				// Because CMD_BinaryCmd equals ERASE_IMAGE, this packet matches the ERASE_IMAGE
				// case in SendBootCommand except for the final payload byte.
				if (!SendCommand(CMD_BinaryCmd, rxBufferSize, temp, out cmdOut))
				{
					throw new System.Exception("Failed to erase program memory");
				}

				Progress.AddProgress(1);
				retVal = true;
			}
			catch
			{
				retVal = false;
			}

			Progress.EndSubTask();

			return retVal;
		}

        /// <summary>
        /// Sends the same packet as the Progress overload, but a send failure throws instead of
        /// returning false.
        /// </summary>
        public bool EraseDevice()
		{
			byte[] temp = new byte[5];
			temp[0] = 0x00;
			temp[1] = 0x00;
			temp[2] = 0x00;
			temp[3] = 0x00;
			temp[4] = 0x01; //Enable FULL Erase - application and bootloader

			byte[] cmdOut;

			if (!SendCommand(CMD_BinaryCmd, rxBufferSize, temp, out cmdOut))
			{
				throw new System.Exception("Failed to erase program memory");
			}

			return true;
		}

		public bool EnterBLMode(ProgressUpdateInfo Progress)
		{
			bool retVal = false;
			try
			{
				byte[] responseToNULL;

				//Here we try to enter update/boot mode.
				if (!SendBootCommand(BootCommands.EnterBLMode, 0, null, null, out responseToNULL))
				{
					throw new System.Exception("Device failed to enter Flash Mode");
				}

				retVal = true;
			}
			catch
			{
				retVal = false;
			}
			return retVal;
		}

    	/// <summary>
    	/// Throws on failure, and ProgramDevice() relies on its own catch to turn that into false.
    	/// </summary>
    	public bool EnterBLMode()
			{
				byte[] responseToNULL;

			if (!SendBootCommand(BootCommands.EnterBLMode, 0, null, null, out responseToNULL))
			{
				throw new System.Exception("Device failed to enter Flash Mode");
			}
			return true;
		}

		/// <summary>
		/// The order matters: the device must be in bootloader mode before erasing and erased
		/// before writing. Any failure up to PROGRAMDone is caught and returns false, with no retry
		/// or rollback.
		/// </summary>
		public bool ProgramDevice(ProgressUpdateInfo Progress)
		{
			bool retVal = false;
			byte[] blVerCmd = new byte[4];

			try
			{
				if (!EnterBLMode(Progress))
				{
					throw new System.Exception("Device failed to enter Flash Mode");
				}

				if (!EraseDevice(Progress))
				{
					throw new System.Exception("Failed to erase device");
				}

				int total_transaction = (int)(mImage.ProgMem.Length / (double)PROGRAM_BLOCK_SIZE);
				total_transaction += (int)(mImage.BootMem.Length / (double)PROGRAM_BLOCK_SIZE);

				// Block counts are truncated. Example: a 9760-byte ProgMem and an empty BootMem
				// give 20, and 20 * 488 / 8192 truncates to 1, so StartSubTask receives 21.
				Progress.StartSubTask((int) (total_transaction + (total_transaction * ((long) (PROGRAM_BLOCK_SIZE)) / (long) VERIFY_BLOCK_SIZE)), 100);
				WriteImage(Progress, PROGRAM_BLOCK_SIZE);

				VerifyWrittenImage(Progress);

				//Flag the complete of the programming
				byte[] responseToNULL;

				// PROGRAMDone carries no payload, so SendBootCommand sends only the command byte.
				if (!SendBootCommand(BootCommands.PROGRAMDone, 0, null, null, out responseToNULL))
				{
					throw new System.Exception("Unable to flag program as complete");
				}

				//Tell bootloader we are done and ready to exit
				try
				{
					byte[] temp = new byte[0];
					// The result is not checked, so a failed exit request leaves retVal unchanged.
					SendCommand((byte)BootCommands.ExitBLMode, 1, temp, out temp);
				}
				catch
				{
				}//This call fails, but it is because the device is shutting down before its recieved confirmation.

				retVal = true;
			}
			catch (System.Exception)
			{
				retVal = false;
			}
			return retVal;
		}

        /// <summary>
        /// Spends 80 of the progress budget on writing and 20 on verifying. Unlike the Progress
        /// overload, it sends no ExitBLMode after PROGRAMDone.
        /// </summary>
        public bool ProgramDevice()
		{
			bool retVal = false;
			byte[] blVerCmd = new byte[4];

			try
			{
				if (!EnterBLMode())
				{
					throw new System.Exception("Device failed to enter Flash Mode");
				}

				if (!EraseDevice())
				{
					throw new System.Exception("Failed to erase device");
				}

				WriteImage(PROGRAM_BLOCK_SIZE, 80);
				VerifyWrittenImage(20);
							
				//Flag the complete of the programming
				byte[] responseToNULL;

				if (!SendBootCommand(BootCommands.PROGRAMDone, 0, null, null, out responseToNULL))
				{
					throw new System.Exception("Unable to flag program as complete");
				}

				retVal = true;
			}
			catch
			{
				retVal = false;
			}
			return retVal;
		}

        /// <summary>
        /// Walks ProgMem in 8192-byte blocks, asks the device for the CRC of each flash range and
        /// compares it with the CRC of the same image bytes; the first mismatch throws. BootMem is
        /// not covered. Example: 9760 bytes give blocks at offset 0 (8192 bytes) and offset 8192
        /// (1568 bytes).
        /// </summary>
        private void VerifyWrittenImage(ProgressUpdateInfo Progress)
		{
			byte[] cmdData = new byte[4];

			for (uint i = 0; i < mImage.ProgMem.Length; i += VERIFY_BLOCK_SIZE)
			{
				uint addr = mImage.ProgMemStart + i;
				
				Uint32ToBytes(cmdData, addr);

				//Check final block size is not beyond end of image and adjust accordingly
				uint block_size;
				if ((mImage.ProgMem.Length - i) < VERIFY_BLOCK_SIZE)
					block_size = (uint)mImage.ProgMem.Length - i;
				else
					block_size = VERIFY_BLOCK_SIZE;

				ushort imageCrc = calcCRC(mImage.ProgMem, i, block_size);
				ushort flashCrc = CRCFlashMem(cmdData, block_size);

				if (flashCrc != imageCrc)
				{
					throw new System.Exception("Program memory failed to write/verify");
				}

				Progress.AddProgress(1);
			}
		}

        /// <summary>
        /// Each block adds TotalTaskPogress / TotalTransaction to UpdaterProgress while the running
        /// sum stays within budget. The finally block tops up the remainder, so exactly the budget
        /// is reported even if a block throws. Example: 9760 bytes give an increment of 20, and the
        /// second block's 40 exceeds 20, so it is skipped.
        /// </summary>
        private void VerifyWrittenImage(int TotalTaskPogress)
		{
			byte[] cmdData = new byte[4];

			double VerifyProgress = 0;
			// If ProgMem is shorter than one block, TotalTransaction is 0 and the increment is
			// positive infinity. No per-block tick then passes the check, and the finally block
			// awards the whole budget.
			int TotalTransaction = (int)(mImage.ProgMem.Length / ((double)VERIFY_BLOCK_SIZE));
			double progressIncrement = (double)TotalTaskPogress / (double)TotalTransaction;

			try
			{
				for (uint i = 0; i < mImage.ProgMem.Length; i += VERIFY_BLOCK_SIZE)
				{
					uint addr = mImage.ProgMemStart + i;

					Uint32ToBytes(cmdData, addr);

					//Check final block size is not beyond end of image and adjust accordingly
					uint block_size;
					if ((mImage.ProgMem.Length - i) < VERIFY_BLOCK_SIZE)
						block_size = (uint)mImage.ProgMem.Length - i;
					else
						block_size = VERIFY_BLOCK_SIZE;

					ushort imageCrc = calcCRC(mImage.ProgMem, i, block_size);
					ushort flashCrc = CRCFlashMem(cmdData, block_size);

					if (flashCrc != imageCrc)
					{
						throw new System.Exception("Program memory failed to write/verify");
					}

					if ((VerifyProgress + progressIncrement) <= TotalTaskPogress)
					{
						UpdaterProgress.SlaveWorkerProgressIncrement(progressIncrement);
						VerifyProgress += progressIncrement;
					}
				}
			}
			finally
			{
				//Check to see if all the progress ticks have been awarded.
				double ex = (TotalTaskPogress - VerifyProgress); 
				if (ex > 0)
					UpdaterProgress.SlaveWorkerProgressIncrement(ex);
			}
		}

        /// <summary>
        /// Writes ProgMem and then BootMem, each from its own start address, sending one packet and
        /// adding one progress tick per block. The first failed packet throws.
        /// </summary>
        private void WriteImage(ProgressUpdateInfo Progress, uint BlockSize)
		{
			byte[] tempAddr = new byte[4];
			// This buffer is reused for every block, so on a short final block the bytes past
			// block_size remain from the previous block. WriteFlashPacket copies only dataLen
			// bytes.
			byte[] tempData = new byte[BlockSize];

			// program all blocks
			for (uint i = 0; i < mImage.ProgMem.Length; i += BlockSize)
			{
				uint addr = mImage.ProgMemStart + i;
				Uint32ToBytes(tempAddr, addr);

				//Check final block size is not beyond end of image and adjust accordingly
				uint block_size;
				if ((mImage.ProgMem.Length - i) < BlockSize)
					block_size = (uint)mImage.ProgMem.Length - i;
				else
					block_size = BlockSize;

				System.Array.Copy(mImage.ProgMem, i, tempData, 0, block_size);

				if (!WriteFlashPacket(tempAddr, tempData, block_size))
				{
					throw new System.Exception("Program memory failed to write/verify");
				}
				Progress.AddProgress(1);
			}

			// program all blocks
			for (uint i = 0; i < mImage.BootMem.Length; i += BlockSize)
			{
				uint addr = mImage.BootMemStart + i;
				Uint32ToBytes(tempAddr, addr);

				//Check final block size is not beyond end of image and adjust accordingly
				uint block_size;
				if ((mImage.BootMem.Length - i) < BlockSize)
					block_size = (uint)mImage.BootMem.Length - i;
				else
					block_size = BlockSize;

				System.Array.Copy(mImage.BootMem, i, tempData, 0, block_size);

				if (!WriteFlashPacket(tempAddr, tempData, block_size))
				{
					throw new System.Exception("Program memory failed to write/verify");
				}
				Progress.AddProgress(1);
			}
		}

        /// <summary>
        /// Progress works as in VerifyWrittenImage(int), dividing the budget by the combined block
        /// count of both regions. Example: 9760 bytes in total at 488 per block give 20 blocks, so
        /// a budget of 80 yields 4.0 per block.
        /// </summary>
        private void WriteImage(uint BlockSize, int TotalTaskPogress)
		{
			byte[] tempAddr = new byte[4];
			byte[] tempData = new byte[BlockSize];
			double ProgressUpdated = 0;

			int TotalTransaction = (int)((mImage.ProgMem.Length + mImage.BootMem.Length) / ((double)BlockSize));

			double progressIncrement = (double)TotalTaskPogress / (double)TotalTransaction;
			
			try
			{
				// program all blocks
				for (uint i = 0; i < mImage.ProgMem.Length; i += BlockSize)
				{
					uint addr = mImage.ProgMemStart + i;
					Uint32ToBytes(tempAddr, addr);

					//Check final block size is not beyond end of image and adjust accordingly
					uint block_size;
					if ((mImage.ProgMem.Length - i) < BlockSize)
						block_size = (uint)mImage.ProgMem.Length - i;
					else
						block_size = BlockSize;

					System.Array.Copy(mImage.ProgMem, i, tempData, 0, block_size);

					if (!WriteFlashPacket(tempAddr, tempData, block_size))
					{
						throw new System.Exception("Program memory failed to write/verify");
					}

					if ((ProgressUpdated + progressIncrement) <= TotalTaskPogress)
					{
						UpdaterProgress.SlaveWorkerProgressIncrement(progressIncrement);
						ProgressUpdated += progressIncrement;
					}
				}

				// program all blocks
				for (uint i = 0; i < mImage.BootMem.Length; i += BlockSize)
				{
					uint addr = mImage.BootMemStart + i;
					Uint32ToBytes(tempAddr, addr);

					//Check final block size is not beyond end of image and adjust accordingly
					uint block_size;
					if ((mImage.BootMem.Length - i) < BlockSize)
						block_size = (uint)mImage.BootMem.Length - i;
					else
						block_size = BlockSize;

					System.Array.Copy(mImage.BootMem, i, tempData, 0, block_size);

					if (!WriteFlashPacket(tempAddr, tempData, block_size))
					{
						throw new System.Exception("Program memory failed to write/verify");
					}
					if ((ProgressUpdated + progressIncrement) <= TotalTaskPogress)
					{
						UpdaterProgress.SlaveWorkerProgressIncrement(progressIncrement);
						ProgressUpdated += progressIncrement;
					}
				}
			}
			finally
			{
				//Check to see if all the progress ticks have been awarded.
				double ex = (TotalTaskPogress - ProgressUpdated); 
				if (ex > 0)
					UpdaterProgress.SlaveWorkerProgressIncrement(ex);
			}
		}

        /// <summary>
        /// Produces big-endian order: 0x1D000100 becomes {0x1D, 0x00, 0x01, 0x00}. Callers reverse
        /// it where the device expects least significant byte first.
        /// </summary>
        static void Uint32ToBytes(byte[] bytes, uint addr)
		{
			bytes[0] = (byte)((addr & 0xFF000000) >> 24);
			bytes[1] = (byte)((addr & 0x00FF0000) >> 16);
			bytes[2] = (byte)((addr & 0x0000FF00) >> 8);
			bytes[3] = (byte)((addr & 0x000000FF));
		}

        /// <summary>
        /// Sends ReturnCRC with an 8-byte payload: the address and then the length, each least
        /// significant byte first. Example: Address {0x1D, 0x00, 0x01, 0x00} and length 0x2000 give
        /// 00 01 00 1D 00 20 00 00.
        /// </summary>
        private ushort CRCFlashMem(byte[] Address, uint dataLen)
		{
			byte[] cmdData = new byte[4];
			byte[] cmdBuf = new byte[8];
			cmdBuf[0] = Address[3];
			cmdBuf[1] = Address[2];
			cmdBuf[2] = Address[1];
			cmdBuf[3] = Address[0];

			Uint32ToBytes(cmdData, dataLen);

			cmdBuf[4] = cmdData[3];
			cmdBuf[5] = cmdData[2];
			cmdBuf[6] = cmdData[1];
			cmdBuf[7] = cmdData[0];

			byte[] cmdOut;

			if (!SendCommand((byte)BootCommands.ReturnCRC, rxBufferSize, cmdBuf, out cmdOut))
			{
				throw new System.Exception("Failed to write flash data");
			}

			//Response is 3 bytes [status][low CRC byte][high CRC byte] due to byte alignment
			return (ushort)((cmdOut[2] << 8) + cmdOut[1]);
		}

        /// <summary>
        /// The payload is the address, a 16-bit length, a zero byte and the data. The buffer is
        /// sized from Data.Length, so a short block is zero-padded and only the length field says
        /// how many bytes count. Example: dataLen 488 = 0x1E8 gives length bytes E8 01.
        /// </summary>
        private bool WriteFlashPacket(byte[] Address, byte[] Data, uint dataLen)
		{
			bool retVal = false;

			try
			{
				byte[] cmdBuf = new byte[7 + Data.Length];

				//LSB First
				cmdBuf[0] = Address[3];
				cmdBuf[1] = Address[2];
				cmdBuf[2] = Address[1];
				cmdBuf[3] = Address[0];

				//LSB First
				cmdBuf[4] = (byte)(dataLen & 0xFF);
				cmdBuf[5] = (byte)((dataLen >> 8) & 0xFF);
				cmdBuf[6] = 0x00; //Input validation of 0x00

				int i = 0;
				for (i = 0; (uint)i < dataLen; i++)
				{
					cmdBuf[7 + i] = Data[i];
				}

				byte[] cmdOut;

				if (!SendCommand((byte)BootCommands.PROGRAM_ROM, rxBufferSize, cmdBuf, out cmdOut))
				{
					throw new System.Exception("Failed to write flash data");
				}
				retVal = true;
			}
			catch
			{
				retVal = false;
			}

			return retVal;
		}

        /// <summary>
        /// Sixteen entries indexed by a 4-bit value, so the CRC advances one nibble at a time.
        /// </summary>
        ushort[] crc_table = {
			0x0000, 0x1021, 0x2042, 0x3063,
			0x4084, 0x50A5, 0x60C6, 0x70E7,
			0x8108, 0x9129, 0xA14A, 0xB16B,
			0xC18C, 0xD1AD, 0xE1CE, 0xF1EF,
		};

		/// <summary>
		/// Copies dataLen bytes from offset i, so the CRC covers the same range that CRCFlashMem
		/// asks the device about.
		/// </summary>
		ushort calcCRC(byte[] data, uint i, uint dataLen)
		{
			byte[] temp = new byte[dataLen];
			System.Array.Copy(data, i, temp, 0, dataLen);

			return APP_CalculateCrc(temp, dataLen);
		}

		/// <summary>
		/// Computes a 16-bit CRC from zero, high nibble of each byte first. The top four bits of
		/// crc are xored with the nibble to pick a table entry, which is then xored with crc
		/// shifted left four. In the second step the full byte is xored, but only its low nibble
		/// survives the mask.
		/// </summary>
		ushort APP_CalculateCrc(byte[] data, uint len)
		{
			ushort crc = 0;

			uint index = 0;
			while (len-- != 0)
			{
				ushort word = (ushort)((crc >> 12) ^ (data[index] >> 4));
				crc = (ushort)(crc_table[word & 0xF] ^ (crc << 4));
				word = (ushort)((crc >> 12) ^ (data[index]));
				crc = (ushort)(crc_table[word & 0xF] ^ (crc << 4));
				index++;
			}

			return crc;
		}

        /// <summary>
        /// Copied into the last four bytes of the EnterBLMode packet.
        /// </summary>
        static byte[] ExternalCmdKey = { 0, 0, 0, 0 };
	}
}
