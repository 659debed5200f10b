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
    public class BootloaderPicJ : IUsbBootloader
    {
        // Private member variable to hold the target device to program
        VirtualPic mImage;
        /// <summary>
        /// Both fields are set only in the constructor, and only Target is checked for null.
        /// </summary>
        WinUsbDevice mTarget;

        /// <summary>
        /// These are the command IDs placed in byte 0 of each report. WriteFlashPacket sends 0x03
        /// and 0x04 directly, so those two must stay equal to PROGRAM_ROM and READ_ROM.
        /// </summary>
        private enum BootCommands : byte
        {
            IDENTIFY = 0x01,
            ERASE_1024 = 0x02,
            PROGRAM_ROM = 0x03,
            READ_ROM = 0x04,
            PROGRAM_COMPLETE = 0x05,
            RESET_DEVICE = 0x06,
        }

        // Bootloader response codes (read by master)
        private enum BootResponses : byte
        {
            STATES_OK = 0x00,
            ERROR_ADDRESS_RANGE = 0x10,
            ERROR_DATA_SIZE = 0x11,
        }

        /// <summary>
        /// This class constructor sets up the bootloader class to point to 
        /// a particular USB HID target device on the PC.
        /// </summary>
        /// <param name="Image">This is the virtual image of the target device</param>
        /// <param name="Target">This is the USB HID target device to bootload</param>
        public BootloaderPicJ(VirtualPic Image, WinUsbDevice Target)
        {

            // Check that the target was set
            if (Target == null)
            {
                throw new Exception("Target device cannot be null");
            }

            // Set all device ojects up in the class
            mImage = Image;
            mTarget = Target;
        }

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
        private bool SendBootCommand(BootCommands CMD, byte Length, byte[] Address, byte[] Data, out byte[] DataOut)
        {
            bool retVal = false;
            try
            {
                byte[] Buffer;

                switch (CMD)
                {
                    // ROM identify command
                    case BootCommands.IDENTIFY:
                        Buffer = new byte[0];
                        retVal = SendCommand((byte)CMD, 64, Buffer, out DataOut);
                        return retVal;

                    // Erase
                    case BootCommands.ERASE_1024:
                        Buffer = new byte[4];
                        // This layout is address low, high, upper and then length, with no length
                        // byte first as in the PIC4550 loader.
                        Buffer[0] = Address[2];
                        Buffer[1] = Address[1];
                        Buffer[2] = Address[0];
                        Buffer[3] = Length;
                        retVal = SendCommand((byte)CMD, 64, Buffer, out DataOut);
                        return retVal;

                    // ROM write commands
                    case BootCommands.PROGRAM_ROM:
                        // Prepare data to send to device
                        Buffer = new byte[4 + Length];
                        Buffer[0] = Address[2];
                        Buffer[1] = Address[1];
                        Buffer[2] = Address[0];
                        Buffer[3] = Length;
                        for (int i = 0; i < Data.Length; i++)
                        {
                            Buffer[4 + i] = Data[i];
                        }
                        // Send data to device
                        retVal = SendCommand((byte)CMD, 64, Buffer, out DataOut);
                        return retVal;

                    // Program complete
                    case BootCommands.PROGRAM_COMPLETE:
                        Buffer = new byte[0];
                        retVal = SendCommand((byte)CMD, 64, Buffer, out DataOut);
                        return retVal;

                    // ROM read commands
                    case BootCommands.READ_ROM:
                        Buffer = new byte[4 + Length];
                        Buffer[0] = Address[2];
                        Buffer[1] = Address[1];
                        Buffer[2] = Address[0];
                        Buffer[3] = Length;
                        for (int i = 0; i < Data.Length; i++)
                        {
                            Buffer[4 + i] = Data[i];
                        }
                        // Send data to device
                        retVal = SendCommand((byte)CMD, 64, Buffer, out DataOut);
                        return retVal;

                    // Reset device
                    case BootCommands.RESET_DEVICE:
                        Buffer = new byte[0];
                        retVal = SendCommand((byte)CMD, 0, Buffer, out DataOut);
                        return retVal;

                    // fail when unrecognized command
                    default:
                        DataOut = null;
                        return false;
                }
            }
            catch
            {
                retVal = false;
                DataOut = null;
            }
            return retVal;

        }

        /// <summary>
        /// Unlike the PIC4550 loader, every command here waits for a reply, RESET_DEVICE included.
        /// </summary>
        public bool SendCommand(byte Command, int RxLength, byte[] Data, out byte[] DataOut)
        {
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

                // Send command over USB, read response if there is one 
                if (!mTarget.SendCommand(usbCommand, out DataOut))
                {
                    throw new Exception("Failed to send USB command");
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
                // The empty arrays are never read, because RESET_DEVICE sends no address or data.
                retVal = SendBootCommand(BootCommands.RESET_DEVICE, 1, discard, discard, out discard);
            }
            catch
            {
                retVal = false;
            }
            return retVal;
        }



        /// <summary>
        /// This function erases the memory of the generic HID device. This must be called
        /// before programming takes place. After erase, all data in the device is cleared, 
        /// including configuration options. If the programmed image does not automatically 
        /// configure the device, the device will not operate on its target test system.
        /// </summary>
        /// <returns> True on success or an attempted control request packet, false otherwise.</returns>
        ///
        public bool EraseDevice(ProgressUpdateInfo Progress)
        {
            bool retVal = false;

            try
            { 
                // The start page is rounded to the nearest 1024. For example, ProgMemStart 0x1000
                // gives page 4, and capacity 65536 gives 64 - 4 = 60 erases.
                int leftExtras = (int)((mImage.ProgMemStart) / 1024.0 + 0.5);    // first 1024 byte page from the start point
                int rightBalance = (int)((mImage.ProgMemCapacity) / 1024);    // up to the end of flash
                Progress.StartSubTask(rightBalance - leftExtras, 100);

                for (int i = leftExtras; i < rightBalance; i++)
                {
                    // This is sent straight through SendCommand, so the page number goes in report
                    // byte 1 and the count of 1 in byte 5. The byte cast wraps page numbers of 256
                    // and above.
                    byte[] buffer = new byte[5];

                    buffer[0] = (byte)i;
                    buffer[1] = 0;
                    buffer[2] = 0;
                    buffer[3] = 0;
                    buffer[4] = 1; //1024 bytes at a time

                    byte[] result;
                    if (SendCommand((byte)BootCommands.ERASE_1024, 64, buffer, out result) == false)
                    {
                        throw new Exception("Failed to erase program memory");
                    }

                    Progress.AddProgress(1.0);
                }
                retVal = true;
            }
            catch
            {
                retVal = false;
            }

            // This sits after the catch, so the sub-task is closed on both success and failure.
            Progress.EndSubTask();

            return retVal;
        }

        /// <summary>
        /// There is no catch, so exceptions reach the caller after the finally block has topped
        /// progress up to TotalTaskPogress. The per-step cap keeps rounding from overshooting it.
        /// </summary>
        public bool EraseDevice(int TotalTaskPogress)
        {
            bool result = false;
            double erase_progress = 0.0;

            try
            {
                int leftExtras = (int)((mImage.ProgMemStart) / 1024.0 + 0.5);    // first 1024 byte page from the start point
                int rightBalance = (int)((mImage.ProgMemCapacity) / 1024);    // up to the end of flash

                int eraseCount = rightBalance - leftExtras;
                double Progress_Factor = (double)TotalTaskPogress / (double)eraseCount;

                for (int i = leftExtras; i < rightBalance; i++)
                {
                    byte[] buffer = new byte[5];

                    buffer[0] = (byte)i;
                    buffer[1] = 0;
                    buffer[2] = 0;
                    buffer[3] = 0;
                    buffer[4] = 1; //1024 bytes at a time

                    byte[] resultData;
                    if (SendCommand((byte)BootCommands.ERASE_1024, 64, buffer, out resultData) == false)
                    {
                        throw new Exception("Failed to erase program memory");
                    }

                    if (erase_progress + Progress_Factor <= TotalTaskPogress)
                    {
                        UpdaterProgress.SlaveWorkerProgressIncrement(Progress_Factor);
                        erase_progress += Progress_Factor;
                    }
                }
                result = true;
            }
            finally
            {
                double increment = TotalTaskPogress - erase_progress;
                if (increment > 0)
                {
                    UpdaterProgress.SlaveWorkerProgressIncrement(increment);
                }
            }

            return result;
        }


        /// <summary>
        /// This function takes the image and sends a program blocks to the device to program 
        /// the flash memory with the updated content. The process is:
        /// 
        /// 1) Erase device. This erases all flash memory (excluding the ID flash area), including  
        /// EEPROM and user configuration word settings.
        /// 2) Block program memory of 16 bytes - write, verify, next
        /// 3) Indicate packet is done - normally causes a reset
        /// </summary>
        /// <param name="Progress"></param>
        /// <returns></returns>
        public bool ProgramDevice(ProgressUpdateInfo Progress)
        {
            bool retVal = false;
            // This is a 4-byte address, most significant byte first. WriteFlashPacket reverses it
            // for the wire.
            byte[] buffer = new byte[4];

            try
            {
                uint bufferLength = 16;
                byte[] writeBuffer = new byte[bufferLength];

                // 25% on erase, rest on memory writes
                Progress.StartSubTask(25);

                // Erase device
                if (EraseDevice(Progress) == false)
                {
                    throw new Exception("Failed to erase device");
                }
                Progress.EndSubTask();

                // 75% on mem writes
                Progress.StartSubTask((int)((double)(mImage.ProgMem.Length - mImage.ProgMemStart) / (double)(bufferLength)), 75);
                // Write memory in 16 byte blocks, having read them correctly
                for (uint index = mImage.ProgMemStart; index < mImage.ProgMem.Length - (bufferLength - 1); index += bufferLength)
                {
                    // For example, index 0x00012340 gives {0x00, 0x01, 0x23, 0x40}.
                    buffer[0] = (byte)((index & 0xff000000) >> 24);
                    buffer[1] = (byte)((index & 0x00ff0000) >> 16);
                    buffer[2] = (byte)((index & 0x0000ff00) >> 8);
                    buffer[3] = (byte)((index & 0x000000ff));
                    Array.Copy(mImage.ProgMem, index, writeBuffer, 0, bufferLength);

                    if (WriteFlashPacket(buffer, writeBuffer) == false)
                    {
                        throw new Exception("Program memory failed to write/verify");
                    }
                    Progress.AddProgress(1.0);
                }

                // Program done in all cases (no configs to write)
                if (SendBootCommand(BootCommands.PROGRAM_COMPLETE, 0, null, null, out byte[] discard) == false)
                {
                    throw new Exception("Unable to flag program as complete");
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
        /// Command from IBootLoader: This version does not take the progress parameter
        /// </summary>
        public bool ProgramDevice()
        {

            byte[] buffer = new byte[4];

            double erase_progress = 0.0;

            uint bufferLength = 16;
            byte[] writeBuffer = new byte[bufferLength];

            // Erase device
            if (EraseDevice(25) == false)
            {
                throw new Exception("Failed to erase device");
            }

            erase_progress = 25;

            int total_progress = 75;
            // Subtracting 15 first can undercount by one. For 4096 bytes from 0, this gives 4081 /
            // 16 = 255 while the loop writes 256 blocks. The cap below and the final top-up keep
            // the total at 100.
            int total_packets = (int)((mImage.ProgMem.Length - (bufferLength - 1) - mImage.ProgMemStart) / (double)(bufferLength));
            double Progress_Factor = (double)total_progress / (double)total_packets;

            // Write memory in 16 byte blocks, having read them correctly
            for (uint index = mImage.ProgMemStart; index < mImage.ProgMem.Length - (bufferLength - 1); index += bufferLength)
            {
                buffer[0] = (byte)((index & 0xff000000) >> 24);
                buffer[1] = (byte)((index & 0x00ff0000) >> 16);
                buffer[2] = (byte)((index & 0x0000ff00) >> 8);
                buffer[3] = (byte)((index & 0x000000ff));
                Array.Copy(mImage.ProgMem, index, writeBuffer, 0, bufferLength);

                if (WriteFlashPacket(buffer, writeBuffer) == false)
                {
                    throw new Exception("Program memory failed to write/verify");
                }
                if (erase_progress + (double)Progress_Factor <= (total_progress + 25.0))
                {
                    UpdaterProgress.SlaveWorkerProgressIncrement(Progress_Factor);
                    erase_progress += Progress_Factor;
                }

            }

            double increment = 100.0 - erase_progress;
            if (increment > 0)
            {
                UpdaterProgress.SlaveWorkerProgressIncrement(increment);
            }

            // Program done in all cases (no configs to write)
            if (SendBootCommand(BootCommands.PROGRAM_COMPLETE, 0, null, null, out byte[] discard) == false)
            {
                throw new Exception("Unable to flag program as complete");
            }


            return true;
        }


        /// <summary>
        /// This function writes a completed block packet to the device to program a section of 
        /// flash memory. The data is written and then read back for verification before reporting
        /// a success.
        /// </summary>
        /// <param name="Address">This is the 4 byte address at which the memory block will be 
        /// written in program flash.</param>
        /// <param name="Data">This is the data to be programmed to the flash, as an array
        /// with 16 bytes.</param>
        /// <returns>Returns true on success, false otherwise.</returns>
        private bool WriteFlashPacket(byte[] Address, byte[] Data)
        {
            bool success = false;
            try
            {
                byte[] dataPacket = new byte[5 + Data.Length];
                // The address goes out least significant byte first. For example, {0x00, 0x01,
                // 0x23, 0x40} is sent as 0x40, 0x23, 0x01, 0x00, followed by the length.
                dataPacket[0] = Address[3];
                dataPacket[1] = Address[2];
                dataPacket[2] = Address[1];
                dataPacket[3] = Address[0];
                dataPacket[4] = (byte)Data.Length;
                for (int i = 0; i < Data.Length; i++)
                {
                    dataPacket[5 + i] = Data[i];
                }

                byte[] discard;
                if (SendCommand(0x03, 64, dataPacket, out discard) == false)
                {
                    throw new Exception("Failed to write flash data");
                }

                // Verify operation by reading back
                dataPacket = new byte[] { Address[3], Address[2], Address[1], Address[0], (byte)Data.Length };
                if (SendCommand(0x04, 64, dataPacket, out discard) == false)
                {
                    throw new Exception("Failed to read (for verify) flash data");
                }

                // The read reply's data starts at index 3. A null or short reply throws here and
                // gives false.
                byte[] data = new byte[Data.Length];
                for (int i = 0; i < Data.Length; i++)
                {
                    data[i] = discard[i + 3];
                }

                // Compare verification data to original
                if (Compare(Data, data) == false)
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
        /// The loop runs over Array1 only. A longer Array1 throws and gives false, while a shorter
        /// one compares just its own bytes. Null arrays give false.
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


    }

}
