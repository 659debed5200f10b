using System;
using Renmeza.Support.Progress;
using Renmeza.Torridon.WinUsb;



namespace Renmeza.Torridon.Bootload.Firmware
{
    /// <summary>
    /// This is the bootloader class which allows us to hanlder the 
    /// device upgrade over USB HID. It is intended to use the HID
    /// commands to the device, in order to program the flash data. 
    /// </summary>
    public class BootLoaderPic4550 : IUsbBootloader
    {
        // Private member variable to hold the target device to program
        VirtualPic mImage;
        /// <summary>
        /// Both fields are set only in the constructor. Target is checked for null there, but Image
        /// is stored without a check.
        /// </summary>
        WinUsbDevice mTarget;

        // Indicates that a fast data write control is available, which is used
        // to write 32 bytes of flash at a time instead of 16
        bool mDataWrite32;
        bool mBulkErase;
        bool mProgramConfig;

        /// <summary>
        /// This class constructor sets up the bootloader class to point to 
        /// a particular USB HID target device on the PC.
        /// </summary>
        /// <param name="Image">This is the virtual image of the target device</param>
        /// <param name="Target">This is the USB HID target device to bootload</param>
        public BootLoaderPic4550(VirtualPic Image, WinUsbDevice Target, float TargetBootVersion)
        {
            // Config words are written only after ProgramConfigBits is set to true, and that
            // setter is the only thing that changes this flag.
            mProgramConfig = false;

            // Check that the target was set
            if (Target == null)
            {
                throw new Exception("Target device cannot be null");
            }

            // Set all device ojects up in the class
            mImage = Image;
            mTarget = Target;

            // Check if data write 32 is available (L3 firmware)
            if (TargetBootVersion >= 2.4f)
            {
                mDataWrite32 = true;
                mBulkErase = true;
            }
            else
            {
                mDataWrite32 = false;
                mBulkErase = false;
            }
        }

        /// <summary>
        /// This delegate handles updating a progress counter.
        /// </summary>
        /// <param name="Incr">The value of the update. As there are
        /// may write packets in total, it will be a fraction of 100</param>
        /// <param name="Complete">Indicator of whether the entire programming
        /// is complete</param>
        public delegate void ProgressUpdater(int Incr, bool Complete);

        /// <summary>
        /// The function packages a bootloader command according to the 
        /// bootloader command structure, and sends to device
        /// </summary>
        /// <param name="CMD">This is the command to be sent</param>
        /// <param name="Length">This is the length of the command to be sent</param>
        /// <param name="Address">This is the 4 byte starting address value to be sent 
        /// with the command, MSB first</param>
        /// <param name="Data">The Data bytes to be sent with the command</param>
        /// <param name="DataOut">Out parameter: the Data received from the device in 
        /// response to the command</param>
        /// <returns>True - Command succeeded, False - otherwise</returns>
        public bool SendBootCommand(BootCommands CMD, byte Length, byte[] Address, byte[] Data, out byte[] DataOut)
        {
            // Any exception, including one from a null Address or Data, is caught here, and the
            // caller only sees false with DataOut set to null.
            bool retVal = false;
            try
            {
                retVal = false;

                byte[] Buffer;

                switch (CMD)
                {
                    // ROM program commands
                    case BootCommands.WRITE_FLASH:
                    case BootCommands.WRITE_EEDATA:
                    case BootCommands.WRITE_CONFIG:
                        // Prepare data to send to device
                        Buffer = new byte[4 + Data.Length];
                        // The length byte comes from Data.Length, not from the Length argument, so
                        // writes ignore Length. For example, EEPROM writes pass 0 and still send
                        // 16 bytes.
                        Buffer[0] = (byte)Data.Length;
                        // The caller's address is {upper, high, low}, and it goes on the wire low
                        // byte first. For example, {0x00, 0x12, 0x34} is sent as 0x34, 0x12, 0x00.
                        Buffer[1] = Address[2];
                        Buffer[2] = Address[1];
                        Buffer[3] = Address[0];
                        for (int i = 0; i < Data.Length; i++)
                        {
                            Buffer[i + 4] = Data[i];
                        }
                        // Send data to device
                        retVal = SendCommand((byte)CMD, 1, Buffer, out DataOut);
                        if (!retVal)
                        {
                            return retVal;
                        }
                        break;
                    // ROM read commands
                    case BootCommands.READ_FLASH:
                    case BootCommands.READ_EEDATA:
                    case BootCommands.READ_CONFIG:
                        Buffer = new byte[4];
                        Buffer[0] = Length;
                        Buffer[1] = Address[2];
                        Buffer[2] = Address[1];
                        Buffer[3] = Address[0];
                        // The reply repeats a 5-byte header (command, length and address) before
                        // the data. That is why 5 is added to the expected length and the copy
                        // below starts at offset 5.
                        retVal = SendCommand((byte)CMD, 5 + Length, Buffer, out DataOut);

                        // Extract requested data
                        byte[] DataOut1 = new byte[Length];
                        // This copy runs before retVal is checked. If the send failed, DataOut is
                        // null, the copy throws, and the catch turns that into false.
                        for (int i = 0; i < Length; i++)
                        {
                            DataOut1[i] = DataOut[i + 5];
                        }
                        DataOut = DataOut1;

                        if (!retVal)
                        {
                            return retVal;
                        }
                        return true;

                    // Erase
                    case BootCommands.ERASE_FLASH:
                        Buffer = new byte[4];
                        // For erase, the Length byte is a count of erase units, not of bytes: 16
                        // in the 1024-byte bulk loop and 1 in the 64-byte loop.
                        Buffer[0] = Length;
                        Buffer[1] = Address[2];
                        Buffer[2] = Address[1];
                        Buffer[3] = Address[0];
                        retVal = SendCommand((byte)CMD, 1, Buffer, out DataOut);
                        return retVal;

                    case BootCommands.RESET:
                        Buffer = new byte[0];
                        // After RESET the device restarts, so this send's outcome cannot be
                        // confirmed and true is returned regardless.
                        retVal = SendCommand((byte)CMD, 0, Buffer, out DataOut);
                        // Deliberate return ignoring returned value - device
                        // resets upon receiving command
                        return true;

                    case BootCommands.LOCK_BOOTMODE:
                        Buffer = new byte[0];
                        retVal = SendCommand((byte)CMD, 0, Buffer, out DataOut);
                        return retVal;

                    case BootCommands.PROGRAM_DONE:
                        Buffer = new byte[0];
                        retVal = SendCommand((byte)CMD, 0, Buffer, out DataOut);
                        return retVal;

                    case BootCommands.READ_VERSION:
                        Buffer = new byte[0];
                        retVal = SendCommand((byte)CMD, 4, Buffer, out DataOut);
                        return retVal;

                    // fail when unrecognized command
                    default:
                        // Any command without a case here is never sent.
                        DataOut = null;
                        return false;
                }
                retVal = true;
            }
            catch
            {
                retVal = false;
                DataOut = null;
            }
            return retVal;
        }

        /// <summary>
        /// Top level command send method. Prefix for a given command is added from the input function
        /// </summary>
        /// <param name="Command">Command ID for the command to be sent</param>
        /// <param name="RxLength">Expecrted response length</param>
        /// <param name="Data">Data bytes for command, applicable for write operations and command with 
        /// data or address parameters</param>
        /// <param name="DataOut">Data received from response</param>
        /// <returns>Returns  True - Successful send, False - failed send</returns>
        public bool SendCommand(byte Command, int RxLength, byte[] Data, out byte[] DataOut)
        {
            // Every command goes out as one fixed 64-byte report, with the command ID at byte 0
            // and the data from byte 1. Data longer than 63 bytes makes Array.Copy throw, which
            // gives false. A 32-byte flash write needs 1 + 4 + 32 = 37 bytes, so it fits.
            byte[] usbCommand = new byte[64];
            bool retVal = true;

            // Insert command ID before input data
            usbCommand[0] = Command;

            try
            {
                if (Data != null)
                {
                    Array.Copy(Data, 0, usbCommand, 1, Data.Length);
                }
                else
                {
                    Data = new byte[0];
                }

                // We don't get a response from Reset or Program Done 
                // commands - the device immedidately resets 
                if ((Command == (byte)(BootCommands.RESET)) || (Command == (byte)(BootCommands.PROGRAM_DONE)))
                {
                    DataOut = null;
                    mTarget.SendCommand(usbCommand);
                }
                else
                {
                    // Send command over USB, read response if there is one 
                    if (!mTarget.SendCommand(usbCommand, out DataOut))
                    {
                        throw new Exception("Failed to send USB command");
                    }
                }

                retVal = true;
            }
            catch
            {
                retVal = false;
                DataOut = null;
            }
            return retVal;
        }



     
        /// <summary>
        /// This function writes a completed block packet to the device to program a section of 
        /// flash memory. The data is written and then read back for verification before reporting
        /// a success.
        /// </summary>
        /// <param name="Address">This is the 4 byte address at which the memory block will be 
        /// written in program flash.</param>
        /// <param name="Data">This is the data to be programmed to the flash, as an array
        /// with 32 (RT) or 16 (RX/TX) bytes.</param>
        /// <returns>Returns true on success, false otherwise.</returns>
        private bool WriteFlashPacket(byte[] Address, byte[] Data)
        {
            bool success = false;
            try
            {
                // Write the data to the target by send a command
                byte[] discard;

                // The block size is cast to a byte, which holds for the 16- and 32-byte blocks
                // used here.
                if (SendBootCommand(BootCommands.WRITE_FLASH, (byte)Data.Length, Address, Data, out discard) == false)
                {
                    throw new Exception("Failed to write flash data");
                }

                // Verify operation by reading back
                if (SendBootCommand(BootCommands.READ_FLASH, (byte)Data.Length, Address, null, out discard) == false)
                {
                    throw new Exception("Failed to read (for verify) flash data");
                }

                // Compare verification data to original
                if (Compare(discard, Data) == false)
                {
                    throw new Exception("Flash verification failed");
                }

                // Done, return a success
                success = true;
            }
            catch
            {
                success = false;
            }

            return success;
        }


        /// <summary>
        /// Returns true only when both arrays are non-null, the same length and equal at every
        /// byte. The loop does not stop at the first difference, so it always scans the full
        /// length.
        /// </summary>
        protected bool Compare(byte[] Array1, byte[] Array2)
        {
            bool retVal = true;
            try
            {
                if ((Array1 == null) || (Array2 == null))
                {
                    retVal = false;
                }
                else if (Array1.Length != Array2.Length)
                {
                    retVal = false;
                }
                else
                {
                    for (int i = 0; i < Array1.Length; i++)
                    {
                        if (Array1[i] != Array2[i])
                        {
                            retVal = false;
                        }

                    }
                }
            }
            catch
            {
                retVal = false;
            }

            return retVal;
        }



        /// <summary>
        /// Returns false on any failure instead of throwing, and ends with PROGRAM_DONE only if
        /// every earlier step succeeded.
        /// </summary>
        public bool ProgramDevice(ProgressUpdateInfo Progress)
        {
            bool retVal = false;
            // The address buffer is {upper, high, low}. The upper byte stays 0 for flash and
            // EEPROM, so those addresses stay below 64 KB.
            byte[] buffer = new byte[3];

            try
            {
                uint bufferLength;
                if (mDataWrite32)
                {
                    bufferLength = 32;
                }
                else
                {
                    bufferLength = 16;
                }

                byte[] writeBuffer = new byte[bufferLength];

                // 25% on erase, rest on memory writes
                Progress.StartSubTask(25);

                // Erase device
                if (EraseDevice(Progress) == false)
                {
                    throw new Exception("Failed to erase device");
                }
                Progress.EndSubTask();

                // 70% on mem writes
                Progress.StartSubTask((int)(((mImage.ProgMem.Length - mImage.ProgMemStart) / (double)(bufferLength))), 70);
                // Write memory in 16 byte blocks, having read them correctly
                for (uint index = mImage.ProgMemStart; index < mImage.ProgMem.Length - (bufferLength - 1); index += bufferLength)
                {
                    buffer[0] = 0;
                    // This splits the index into a high and a low byte. For example, 0x1A20 gives
                    // buffer[1] = 0x1A and buffer[2] = 0x20.
                    buffer[1] = (byte)((index / 256) % 256);
                    buffer[2] = (byte)(index % 256);
                    Array.Copy(mImage.ProgMem, index, writeBuffer, 0, bufferLength);

                    if (WriteFlashPacket(buffer, writeBuffer) == false)
                    {
                        throw new Exception("Program memory failed to write/verify");
                    }
                    Progress.AddProgress(1.0);
                }

                Progress.EndSubTask();

                // 5% on Write EEPROM DATA
                // Write EEPROM - mandatory
                Progress.StartSubTask((int)((mImage.Eeprom?.Length ?? 0) / 16.0), 5);
                if (mImage.Eeprom != null)
                {
                    int index;
                    writeBuffer = new byte[16];
                    // EEPROM goes in whole 16-byte chunks, each written, read back and compared
                    // before the next. With 40 bytes, offsets 0 and 16 are sent and the last 8
                    // bytes are not.
                    for (index = 0; index < mImage.Eeprom.Length - 15; index += 16)
                    {
                        buffer[0] = 0;
                        buffer[1] = (byte)(((index) / 256) % 256);
                        buffer[2] = (byte)((index) % 256);
                        Array.Copy(mImage.Eeprom, index, writeBuffer, 0, writeBuffer.Length);
                        if (SendBootCommand(BootCommands.WRITE_EEDATA, 0, buffer, writeBuffer, out byte[] discard) == false)
                        {
                            throw new Exception("EEPROM failed to write");
                        }

                        // Verify operation by reading back
                        if (SendBootCommand(BootCommands.READ_EEDATA, (byte)writeBuffer.Length, buffer, null, out discard) == false)
                        {
                            throw new Exception("EEPROM failed verify read");
                        }

                        // Compare verification data to original
                        if (Compare(discard, writeBuffer) == false)
                        {
                            throw new Exception("EEPROM failed comparison check");
                        }
                    }
                }

                // Write CONFIG words - optional
                if (mProgramConfig)
                {
                    if (mImage.ConfigWords != null)
                    {
                        // An upper byte of 0x30 with zero high and low bytes addresses the
                        // configuration area.
                        buffer[0] = 0x30;
                        buffer[1] = 0;
                        buffer[2] = 0;
                        if (SendBootCommand(BootCommands.WRITE_CONFIG, 0, buffer, mImage.ConfigWords, out    byte[] discard) == false)
                        {
                            throw new Exception("CONFIG bits failed to write");
                        }
                        // The read-back asks for 14 bytes, so the comparison can only pass when
                        // ConfigWords is exactly 14 bytes long.
                        if (SendBootCommand(BootCommands.READ_CONFIG, 14, buffer, null, out discard) == false)
                        {
                            throw new Exception("CONFIG bits failed to read");
                        }

                        if (Compare(discard, mImage.ConfigWords) == false)
                        {
                            throw new Exception("CONFIG words failed verify check");
                        }

                    }
                    else
                    {
                        // If config programming was requested but the image has no config words,
                        // the whole run fails before PROGRAM_DONE is sent.
                        throw new Exception("CONFIG words are not present in the image");
                    }
                }
                Progress.EndSubTask();

                // program done 
                if (SendBootCommand(BootCommands.PROGRAM_DONE, 0, null, null, out byte[] dummy) == false)
                {
                    throw new Exception("Failed to flag program code as valid");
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
        /// This function takes the image and sends a program blocks to the device to program 
        /// the flash memory with the updated content. The process is:
        /// 
        /// 1) Erase device. This erases all flash memory (excluding the ID flash area), including  
        /// EEPROM and user configuration word settings.
        /// 2) Block program memory of 16 bytes - write, verify, next
        /// 3) Write EEPROM
        /// 4) Write Configuration words
        /// 5) Indicate packet is done - normally causes a reset
        /// </summary>
        /// <returns></returns>
        public bool ProgramDevice()
        {
            
            byte[] buffer = new byte[3];
            double erase_progress = 00.0;
            uint bufferLength;
            if (mDataWrite32)
            {
                bufferLength = 32;
            }
            else
            {
                bufferLength = 16;
            }

            byte[] writeBuffer = new byte[bufferLength];
            // 25% on erase, rest on memory writes
            // Erase device
            if (EraseDevice(25) == false)
            {
                throw new Exception("Failed to erase device");
            }
            erase_progress = 25.0;

            int total_progress = 70;
            int total_packets = (int)((mImage.ProgMem.Length - mImage.ProgMemStart) / (double)(bufferLength));
            // This is the share per block. For example, 192 blocks gives 70 / 192 ≈ 0.365 each.
            double Progress_Factor = total_progress / (double)total_packets;

            // Write memory in 16 byte blocks, having read them correctly
            for (uint index = mImage.ProgMemStart; index < mImage.ProgMem.Length - (bufferLength - 1); index += bufferLength)
            {
                buffer[0] = 0;
                buffer[1] = (byte)((index / 256) % 256);
                buffer[2] = (byte)(index % 256);
                Array.Copy(mImage.ProgMem, index, writeBuffer, 0, bufferLength);

                if (WriteFlashPacket(buffer, writeBuffer) == false)
                {
                    throw new Exception("Program memory failed to write/verify");
                }
                // The cap stops rounding in the per-block share from pushing the reported total
                // past 95.
                if (erase_progress + (double)Progress_Factor <= (total_progress + 25.0))
                {
                    UpdaterProgress.SlaveWorkerProgressIncrement(Progress_Factor);
                    erase_progress += Progress_Factor;
                }
            }

            // This tops the bar up to exactly 95 after the flash writes, whatever rounding was
            // lost per block.
            double increment = 95.0 - erase_progress;
            if (increment > 0)
            {
                UpdaterProgress.SlaveWorkerProgressIncrement(increment);
            }


            // Write EEPROM - mandatory
            if (mImage.Eeprom != null)
            {
                int index;
                writeBuffer = new byte[16];
                for (index = 0; index < mImage.Eeprom.Length - 15; index += 16)
                {
                    buffer[0] = 0;
                    buffer[1] = (byte)(((index) / 256) % 256);
                    buffer[2] = (byte)((index) % 256);
                    Array.Copy(mImage.Eeprom, index, writeBuffer, 0, writeBuffer.Length);
                    if (SendBootCommand(BootCommands.WRITE_EEDATA, 0, buffer, writeBuffer, out byte[] discard) == false)
                    {
                        throw new Exception("EEPROM failed to write");
                    }

                    // Verify operation by reading back
                    if (SendBootCommand(BootCommands.READ_EEDATA, (byte)writeBuffer.Length, buffer, null, out discard) == false)
                    {
                        throw new Exception("EEPROM failed verify read");
                    }

                    // Compare verification data to original
                    if (Compare(discard, writeBuffer) == false)
                    {
                        throw new Exception("EEPROM failed comparison check");
                    }
                }
            }

            // Write CONFIG words - optional
            if (mProgramConfig)
            {
                if (mImage.ConfigWords != null)
                {
                    buffer[0] = 0x30;
                    buffer[1] = 0;
                    buffer[2] = 0;
                    if (SendBootCommand(BootCommands.WRITE_CONFIG, 0, buffer, mImage.ConfigWords, out byte[] discard) == false)
                    {
                        throw new Exception("CONFIG bits failed to write");
                    }

                    if (SendBootCommand(BootCommands.READ_CONFIG, 14, buffer, null, out  discard) == false)
                    {
                        throw new Exception("CONFIG bits failed to read");
                    }

                    if (Compare(discard, mImage.ConfigWords) == false)
                    {
                        throw new Exception("CONFIG words failed verify check");
                    }

                }
                else
                {
                    throw new Exception("CONFIG words are not present in the image");
                }
            }

            // erase_progress is not raised after the top-up to 95, so this step adds the last 5 to
            // reach 100.
            increment = 100.0 - erase_progress;
            if (increment > 0)
            {
                UpdaterProgress.SlaveWorkerProgressIncrement(increment);
            }

            // program done 
            if (SendBootCommand(BootCommands.PROGRAM_DONE, 0, null, null, out byte[] dummy) == false)
            {
                throw new Exception("Failed to flag program code as valid");
            }


            return true;
        }


        /// <summary>
        /// This function commands the device to stop current execution and reset into the 
        /// updated firmware.
        /// </summary>
        /// <returns>Returns true on successful or attempted control request packet, returns
        /// false otherwise</returns>
        public bool ExecuteCode()
        {
            bool retVal = false;

            try
            {
                byte[] discard = new byte[0];
                // The empty arrays are never read, because RESET sends no address or data.
                retVal = SendBootCommand(BootCommands.RESET, 1, discard, discard, out discard);
            }
            catch
            {
                retVal = false;
            }
            return retVal;
        }
  



        /// <summary>
        /// This function erases the memory of the generic HID device. This must be called
        /// before programming takes place.
        /// </summary>
        /// <returns> True on success or an attempted control request packet, false otherwise.</returns>
        ///
        public bool EraseDevice(ProgressUpdateInfo Progress)
        {
            bool retVal = false;
            byte[] buffer = new byte[3];
            uint currentLocation = 0;

            try
            {

                // The start page is rounded to the nearest 1024. For example, ProgMemStart 0x800
                // gives page 2, so capacity 32768 gives 32 - 2 = 30 bulk steps.
                int pageEraseStart = (int)((mImage.ProgMemStart / 1024.0) + 0.5);
                int pageEraseSize = (int)(mImage.ProgMemCapacity / 1024);


                if (mBulkErase)
                {
                    Progress.StartSubTask(pageEraseSize - pageEraseStart, 100);
                }
                else
                {
                    // Without bulk erase, the step count is capacity / 64 taken over the whole
                    // capacity, while the loop starts at ProgMemStart.
                    Progress.StartSubTask((int)(mImage.ProgMemCapacity / 64), 100);
                }

                currentLocation = mImage.ProgMemStart;

                if (mBulkErase)
                {
                    while (currentLocation < mImage.ProgMemCapacity)
                    {
                        // buffer[0] is the upper address byte and stays 0 from allocation for
                        // every step until it is set to 0x20 below.
                        buffer[1] = (byte)((currentLocation / 256) % 256);
                        buffer[2] = (byte)((currentLocation) % 256);
                        if (SendBootCommand(BootCommands.ERASE_FLASH, 16, buffer, null, out byte[] discard) == false)
                        {
                            throw new Exception("Failed to erase program memory");
                        }

                        Progress.AddProgress(1.0);
                        // This step must match the 16 x 64-byte units requested per erase command.
                        currentLocation += 1024;
                    }


                }
                else
                {

                    while (currentLocation < mImage.ProgMemCapacity)
                    {
                        buffer[1] = (byte)((currentLocation / 256) % 256);
                        buffer[2] = (byte)((currentLocation) % 256);
                        if (SendBootCommand(BootCommands.ERASE_FLASH, 1, buffer, null, out byte[] discard) == false)
                        {
                            throw new Exception("Failed to erase program memory");
                        }

                        Progress.AddProgress(1.0);
                        currentLocation += 64;
                    }
                }

                // EEPROM - write all 255s
                byte[] writeBuffer = new byte[32];
                for (int i = 0; i < writeBuffer.Length; i++)
                {
                    writeBuffer[i] = 0xff;
                }
                for (int index = 0; index < mImage.EepromCapacity; index += 32)
                {
                    buffer[1] = (byte)(((index) / 256) % 256);
                    buffer[2] = (byte)((index) % 256);
                    if (SendBootCommand(BootCommands.WRITE_EEDATA, (byte)writeBuffer.Length, buffer, writeBuffer, out byte[] discard) == false)
                    {
                        throw new Exception("Failed to erase EEPROM");
                    }
                }

                // Config words - mask out device ID flags
                buffer[0] = 0x20;
                buffer[1] = 0;
                buffer[2] = 0;
                if (SendBootCommand(BootCommands.ERASE_FLASH, 1, buffer, null, out byte[] discard2) == false)
                {
                    throw new Exception("Failed to erase ID locations");
                }

                retVal = true;
            }
            catch
            {
                retVal = false;
            }
            finally
            {
                Progress.EndSubTask();
            }
            return retVal;
        }



        /// <summary>
        /// This overload has no catch, so failures reach the caller as exceptions. The finally
        /// block still tops progress up to TotalTaskPogress first.
        /// </summary>
        public bool EraseDevice(int TotalTaskPogress)
        {
            bool retVal = false;
            byte[] buffer = new byte[3];
            uint currentLocation = 0;
            double erase_progress = 0.0;

            try
            {

                int pageEraseStart = (int)((mImage.ProgMemStart / 1024.0) + 0.5);
                int pageEraseSize = (int)(mImage.ProgMemCapacity / 1024);
                int eraseCount;

                if (mBulkErase)
                {
                    eraseCount = (pageEraseSize - pageEraseStart);
                }
                else
                {
                    eraseCount = (int)(mImage.ProgMemCapacity / 64);
                }

                // This is the share per erase step. For example, 25 / 30 bulk steps ≈ 0.833 each.
                double Progress_Factor = (double)TotalTaskPogress / (double)eraseCount;

                currentLocation = mImage.ProgMemStart;

                if (mBulkErase)
                {
                    while (currentLocation < mImage.ProgMemCapacity)
                    {
                        buffer[1] = (byte)((currentLocation / 256) % 256);
                        buffer[2] = (byte)((currentLocation) % 256);
                        if (SendBootCommand(BootCommands.ERASE_FLASH, 16, buffer, null, out byte[] discard) == false)
                        {
                            throw new Exception("Failed to erase program memory");
                        }
                        // The cap keeps the sum of the shares from exceeding TotalTaskPogress
                        // through rounding.
                        if (erase_progress + Progress_Factor <= TotalTaskPogress)
                        {
                            UpdaterProgress.SlaveWorkerProgressIncrement(Progress_Factor);
                            erase_progress += Progress_Factor;
                        }
                        currentLocation += 1024;
                    }


                }
                else
                {

                    while (currentLocation < mImage.ProgMemCapacity)
                    {
                        buffer[1] = (byte)((currentLocation / 256) % 256);
                        buffer[2] = (byte)((currentLocation) % 256);
                        if (SendBootCommand(BootCommands.ERASE_FLASH, 1, buffer, null, out byte[] discard) == false)
                        {
                            throw new Exception("Failed to erase program memory");
                        }

                        if (erase_progress + Progress_Factor <= TotalTaskPogress)
                        {
                            UpdaterProgress.SlaveWorkerProgressIncrement(Progress_Factor);
                            erase_progress += Progress_Factor;
                        }
                        currentLocation += 64;
                    }
                }

                // EEPROM - write all 255s
                byte[] writeBuffer = new byte[32];
                for (int i = 0; i < writeBuffer.Length; i++)
                {
                    writeBuffer[i] = 0xff;
                }
                for (int index = 0; index < mImage.EepromCapacity; index += 32)
                {
                    buffer[1] = (byte)(((index) / 256) % 256);
                    buffer[2] = (byte)((index) % 256);
                    if (SendBootCommand(BootCommands.WRITE_EEDATA, (byte)writeBuffer.Length, buffer, writeBuffer, out byte[] discard) == false)
                    {
                        throw new Exception("Failed to erase EEPROM");
                    }
                }

                // Config words - mask out device ID flags
                buffer[0] = 0x20;
                buffer[1] = 0;
                buffer[2] = 0;
                if (SendBootCommand(BootCommands.ERASE_FLASH, 1, buffer, null, out byte[] discard2) == false)
                {
                    throw new Exception("Failed to erase ID locations");
                }

                retVal = true;
            }
            finally
            {
              // This runs on success and on an exception alike, so the caller's erase share is
              // always fully reported.
              double increment = TotalTaskPogress - erase_progress;
               if (increment > 0)
               {
                    UpdaterProgress.SlaveWorkerProgressIncrement(increment);
                }
            }
            return retVal;
        }

        /// <summary>
        /// Indicate whether to program the CONFIG bits, which are the configuration
        /// fuses of the device. These include configuration for USB clocking, security
        /// enable, etc. 
        /// 
        /// This should be set false if the user wants to manually control the device
        /// configuration (such as clock sources)
        /// </summary>
        public bool ProgramConfigBits
        {
            // Write-only, and it must be set before ProgramDevice for config words to be written
            // and verified.
            set
            {
                mProgramConfig = value;
            }
        }

        /// <summary>
        /// This enumeration holds a list of the bootloader commands, which defines the
        /// commands used over USB to update the device's firmware.
        /// </summary>
        public enum BootCommands : byte
        {

            READ_VERSION = 0x00,

            READ_FLASH = 0x01,
            WRITE_FLASH = 0x02,
            ERASE_FLASH = 0x03,

            READ_EEDATA = 0x04,
            WRITE_EEDATA = 0x05,

            READ_CONFIG = 0x06,
            WRITE_CONFIG = 0x07,

            LOCK_BOOTMODE = 0x08,
            PROGRAM_DONE = 0x09,

            RESET = 0xff,
        }

    }

}
