using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Renmeza.Torridon.WinUsb;
using System.Text;
using System.Security.AccessControl;
using System.Diagnostics;
using Renmeza.Torridon.CommonIONameSpace;

namespace Renmeza.Torridon.Terminal
{
    /// <summary>
    /// This file provides the implementation for communication with a Torridon terminal device over USB.
    /// The class here is instantiated by the front-end user classes eg QtrTerminal, which them use it transparently to 
    /// naviagte communication to a Renmeza programming module.
    /// </summary>
    public class UsbComms : ITerminalComms
    {

        private WinUsbDevice mUsbDevice;
        public bool bufferSizeIs512 = false; //used when writing to 512 buffer devices

        //Constructor
        public UsbComms(WinUsbDevice UsbDevice, UInt32 Timeout)
        {
            if (UsbDevice == null)
            {
                throw new Exception("Could not create USB communication with no UsbDevice");
            }

            mTimeout = Timeout;
            mUsbDevice = UsbDevice;
            mLastErrors = new List<string>();
            mSupportsStream = false;
        }

        /// <summary>
        /// Separate from the other command cycle, as this requires continuous 2-way communication
        /// </summary>
        private void TerminalStreamCommandThread(object AsyncReaderObj)
        {
            byte[] inputBytes = null;

            bool commandFlag = true;
            int length;
            int offset;
            
            AsyncResponseReader thisCommand = (AsyncResponseReader)AsyncReaderObj;
            try
            {
                //create a byte array encoded from our command string
                byte[] outputBytes = System.Text.Encoding.ASCII.GetBytes(thisCommand.Command.ToLower());

                //if we are able to send the packet of bytes to the module
                if (mUsbDevice.WriteData(outputBytes))
                {

                    // CommandSent is set on mAsyncReader rather than thisCommand; both are the
                    // same object only while no newer async command has replaced mAsyncReader.
                    mAsyncReader.CommandSent = true;
                    while (true)
                    {
                        //try to read some data off the hardware
                        if (mUsbDevice.ReadData(ref inputBytes) && inputBytes != null)
                        {
                            //top 2 bytes are the total length (max 512)
                            // - the first byte contains the first 256 bytes
                            // - the second byte contains multiples of 256
                            // - therefore: length = [byte_2]*256 + [byte_1]
                            if (bufferSizeIs512)
                            {
                                offset = 2;
                                // Little-endian 16-bit length: e.g. bytes 0x2C, 0x01 give 44 +
                                // 1*256 = 300.
                                length = inputBytes[0] + inputBytes[1] * 256;
                            }
                            else
                            {
                                offset = 1;
                                length = inputBytes[0];
                            }

                            //even before reading bytes out of it, we signal as
                            //soon as anything comes in
                            //reason for this is command cannot validate until is
                            //response has return (responseRecieved set)
                            if (commandFlag)
                            {
                                commandFlag = false;
                                thisCommand.ResponseStarted = true;
                                // The first byte queued is the header width (1 or 2), not device
                                // data, so a reader can tell which framing was used before any
                                // payload arrives.
                                thisCommand.BinaryQueue.Enqueue((byte)(offset & 0xFF));
                            }
                            //read the length, ignoring the top 2 bytes, which contain total length
                            //which we already checked
                            if (length < mUsbDevice.MaxOutPacketSize - offset)
                            {
                                // Only the bytes within the stated length are queued, so padding
                                // after them is left out.
                                for (int i = offset; i < inputBytes.Length && i < offset + length; i++)
                                {
                                    thisCommand.BinaryQueue.Enqueue(inputBytes[i]);
                                }
                                break;
                            }
                            else
                            {
                                for (int i = offset; i < inputBytes.Length; i++)
                                {
                                    thisCommand.BinaryQueue.Enqueue(inputBytes[i]);
                                }
                            }
                        }
                        else break;

                    }
                }
                else
                {
                    thisCommand.Error = "TIMEOUT";
                    mLastErrors.Add("Errors:TIMEOUT");
                }
            }
            catch (IOException)
            {
                thisCommand.Error = "TIMEOUT";
                mLastErrors.Add("Errors:TIMEOUT");
            }
            catch
            {
            }
            finally
            {
                try
                {
                    // One extra read in finally drains any leftover packet so it is not taken as
                    // the reply to the next command; its failure is ignored.
                    if (mUsbDevice.ReadData(ref inputBytes))
                        inputBytes = null;
                }
                catch { }

                // The 30 ms pause comes before ResponseComplete is set, so a consumer waiting on
                // that flag sees the device settled first.
                System.Threading.Thread.Sleep(30);
                if (thisCommand != null)
                {
                    thisCommand.ResponseComplete = true;
                }
            }
        }

        /// <summary>
        /// Binary direct conversion from byte[] to string version
        /// </summary>
        /// <param name="ba">Binary byte array coming from http response</param>
        /// <returns>String representation of the binary file</returns>
        public static string ByteArrayToString(byte[] ba)
        {
            int i = 0;

            // Throws if ba is null; an empty array gives an empty string.
            StringBuilder hex = new StringBuilder(ba.Length * 2);
            foreach (byte b in ba)
            {
                hex.AppendFormat("{0:x2}", b);
                // A newline follows the bytes at index 1, 7, 13, 19 and so on, so the first line
                // holds two bytes and each later line six.
                if (i == 1 || ((i - 1) % 6) == 0)
                    hex.Append("\n");

                i++;
            }
            return hex.ToString();
        }

        /// <summary>
        /// Separate from the other command cycle, as this requires iterative
        /// connections
        /// </summary>
        private void TerminalBinCommandThread(object AsyncReaderObj)
        {
            byte[] inputBytes = null;
            bool commandFlag = true;
            int length;
            int offset;
            int totalResponseLen = 0;

            AsyncResponseReader thisCommand = (AsyncResponseReader)AsyncReaderObj;
            try
            {
                //create a byte array encoded from our command string
                byte[] outputBytes = System.Text.Encoding.ASCII.GetBytes(thisCommand.Command.ToLower());


                //if we are able to send the packet of bytes to the module
                if (mUsbDevice.WriteData(outputBytes))
                {

                    mAsyncReader.CommandSent = true;
                    while (true)
                    {
                        //try to read some data off the hardware
                        if (mUsbDevice.ReadData(ref inputBytes) && inputBytes != null)
                        {
                            //top 2 bytes are the total length (max 512)
                            // - the first byte contains the first 256 bytes
                            // - the second byte contains multiples of 256
                            // - therefore: length = [byte_2]*256 + [byte_1]
                            if (bufferSizeIs512)
                            {
                                offset = 2;
                                length = inputBytes[0] + inputBytes[1] * 256;
                            }
                            else
                            {
                                offset = 1;
                                length = inputBytes[0];
                            }

                            //even before reading bytes out of it, we signal as
                            //soon as anything comes in
                            //reason for this is command cannot validate until is
                            //response has return (responseRecieved set)
                            if (commandFlag)
                            {
                                commandFlag = false;
                                thisCommand.ResponseStarted = true;
                                // Same header-width marker as the stream reader; consumers must
                                // skip this first byte before the payload.
                                thisCommand.BinaryQueue.Enqueue((byte)(offset&0xFF));   //special terminating character - overloads the first channel to indicate if buffer size is > 64 bytes
                            }

                            //read the length, ignoring the top 2 bytes, which contain total length
                            //which we already checked
                            if (length < mUsbDevice.MaxOutPacketSize - offset)
                            {
                                for (int i = offset; i < inputBytes.Length && i < offset + length; i++)
                                {
                                    thisCommand.BinaryQueue.Enqueue(inputBytes[i]);
                                    totalResponseLen++;
                                }

                                break;
                            }
                            else
                            {
                                for (int i = offset; i < inputBytes.Length; i++)
                                {
                                    thisCommand.BinaryQueue.Enqueue(inputBytes[i]);
                                    totalResponseLen++;
                                }
                            }
                        }
                        else break;

                    }
                }
                else
                {
                    thisCommand.Error = "TIMEOUT";
                    mLastErrors.Add("Errors:TIMEOUT");
                }
            }
            catch (IOException)
            {
                thisCommand.Error = "TIMEOUT";
                mLastErrors.Add("Errors:TIMEOUT");
            }
            catch
            {
                // Unlike the stream reader, unknown exceptions here are recorded as an error on
                // the command instead of being swallowed.
                thisCommand.Error = "UNKNOWN";
                mLastErrors.Add("Errors:UNKNOWS exception");
            }
            finally
            {
                try
                {
                    if (mUsbDevice.ReadData(ref inputBytes))
                        inputBytes = null;
                }
                catch { }

                System.Threading.Thread.Sleep(30);
                thisCommand.ResponseComplete = true;

                // The count is the number of payload bytes queued after the header-width marker.
                Trace.TraceInformation("TOTAL-BIN-BYTES: " + totalResponseLen.ToString());
            }
        }

        private void TerminalCommandThread(object AsyncReaderObj)
        {
            byte[] inputBytes = null;
            string inputstring;
            int index;
            int commandLen = 0;
            bool commandsFlag = true;
            AsyncResponseReader thisCommand = (AsyncResponseReader)AsyncReaderObj;
            try
            {
                //create a byte array encoded from our command string
                byte[] outputBytes = System.Text.Encoding.ASCII.GetBytes(thisCommand.Command.ToLower());

                //if we are able to send the packet of bytes to the module
                if (mUsbDevice.WriteData(outputBytes))
                {
                    mAsyncReader.CommandSent = true;

                    while (true)
                    {
                        //try to read some data off the hardware
                        if (mUsbDevice.ReadData(ref inputBytes) && inputBytes != null)
                        {

                            //even before reading bytes out of it, we signal as
                            //soon as anything comes in
                            //reason for this is command cannot validate until is
                            //response has return (responseRecieved set)
                            if (commandsFlag)
                            {
                                commandsFlag = false;
                                thisCommand.ResponseStarted = true;
                            }
                            //convert the incoming bytes to our parsable string
                            inputstring = System.Text.Encoding.ASCII.GetString(inputBytes);
                            // commandLen counts packets received and is not otherwise used.
                            commandLen++;

                            // Packets are zero-padded to the buffer size, so the padding is
                            // trimmed before looking for terminators.
                            inputstring = inputstring.Trim('\0');

                            //should never happen, but just making sure
                            //we should always have at least one '>' terminating each command response:
                            //if we have just '>' then this is implicitly ignored (10 lines below)
                            if (inputstring.Length > 0)
                            {
                                //if first character is terminator, our response is complete and we exit
                                if (inputstring[0] == '>') break;
                            }

                            //index is number of characters from 0 to first '\r', or -1 if no more lines are contained
                            index = inputstring.IndexOf('\r');

                            //while lines are contained
                            while (index != -1)
                            {
                                string message = inputstring.Substring(0, index);  //extract the line

                                //parse it if required
                                if (mAsyncReader.ParseMode == ReaderParseMode.StripTerminalAddress)
                                {
                                    // A disconnect line marks the command as timed out and
                                    // replaces all earlier errors with a single message; an empty
                                    // line is still queued in its place.
                                    if (IsArrayControllerDisconnect(message))
                                    {
                                        //our comms has terminated
                                        thisCommand.Error = "TIMEOUT";
                                        mLastErrors.Clear();
                                        mLastErrors.Add("Port not responding");
                                        message = "";
                                    }
                                    else
                                    {
                                        message = StripPortAddress(message);
                                    }
                                }

                                mAsyncReader.TerminalQueue.Enqueue(message);  //save to parsed queue

                                //if there is stuff in the message after the line, delete the line, continue looking for more lines
                                if (index < inputstring.Length - 2)
                                {
                                    inputstring = inputstring.Remove(0, index + 1);
                                    index = inputstring.IndexOf('\r');
                                }
                                else break;
                            }
                        }
                        else break;
                    }
                }
                else
                {
                    thisCommand.Error = "TIMEOUT";
                    mLastErrors.Add("Errors:TIMEOUT");
                }
            }
            catch (IOException)
            {
                thisCommand.Error = "TIMEOUT";
                mLastErrors.Add("Errors:TIMEOUT");
            }
            catch (Exception ex)
            {
                // As in the binary readers, other exceptions are recorded as an error on the
                // command; finally still marks the response complete.
                thisCommand.Error = "UNKNOWN";
                mLastErrors.Add("Unexpected exception: " + ex.Message);
            }
            finally
            {
                System.Threading.Thread.Sleep(30);
                thisCommand.ResponseComplete = true;
            }
        }

        public bool RunCommand_Binary(String Command, int Timeout, out byte[] Response, WinUsbDevice.ProgressCallBack ProgUpdate)
        {
            bool failed = false;
            int timeout = -1;
            Response = null;

            try
            {
                mLastErrors.Clear();
                // The current device timeout is saved so finally can restore it; timeout stays -1
                // if this read throws, and then nothing is restored.
                timeout = (int)mUsbDevice.ReadTimeout;
                if (Timeout != timeout)
                {
                    mUsbDevice.ReadTimeout = (uint)Timeout;
                }

                if (!mUsbDevice.SendTerminalCommand_Binary(Command, out Response, ProgUpdate))
                {
                    // Thrown to reach the generic catch below, so the message is recorded in
                    // mLastErrors and the method returns false.
                    throw new Exception("Command failed to return valid data");
                }
            }
            catch (IOException)
            {
                mLastErrors.Add("Errors:TIMEOUT");
                failed = true;
            }
            catch (Exception e)
            {
                mLastErrors.Add(e.Message);
                failed = true;
            }
            finally
            {
                // A failure while restoring the timeout also makes the call fail even if the
                // command itself succeeded.
                try
                {
                    if (timeout != -1)
                    {
                        mUsbDevice.ReadTimeout = (uint)timeout;
                    }
                }
                catch (Exception e)
                {
                    mLastErrors.Add(e.Message);
                    failed = true;
                }
            }

            if (!failed)
            {
                return true;
            }

            return false;
        }


        /// <summary>
        /// Opens the physical USB port
        /// </summary>
        /// <returns>True for comm success</returns>
        public override bool OpenPort()
        {
            bool result = false;
            // Reset before opening so a stale flag from an earlier device never changes the
            // framing of a new one.
            bufferSizeIs512 = false;

            using (new TerminalCommsLock(this))
            {
                try
                {
                    mLastErrors.Clear();
                    
                        //try to open the USB connection if it wasn't already opened
                    if (mUsbDevice.Handle == null)
                    {
                        if (mUsbDevice.Open())
                        {
                            //check to see if this is a 512 byte buffer device
                            if (mUsbDevice.MaxOutPacketSize > 64)
                                bufferSizeIs512 = true;

                            //initialise comms with the terminal device
                            bool commsEnabled;

                            if (mSupportsStream) //tell the device to switch to bin terminal mode
                                commsEnabled = mUsbDevice.TorridonBin_LockUsbMode_Stream();
                            else
                                commsEnabled = mUsbDevice.commonIO.TorridonBin_LockUsbMode();

                            if (commsEnabled)
                            {
                                // mbootloadIO is only set when this call opened the handle; when
                                // the handle was already open it is left as it was.
                                mbootloadIO = mUsbDevice.commonIO;
                                return true;
                            }
                            else
                                mLastErrors.Add("ERROR: Unable to lock device to USB mode");
                        }
                        else
                            mLastErrors.Add("ERROR: Failed to open device handles");
                    }
                    else
                    {
                        // When the handle is already open, the non-stream lock is used even if
                        // mSupportsStream is set.
                        if (mUsbDevice.commonIO.TorridonBin_LockUsbMode())
                        {
                            return true;
                        }
                        else
                            mLastErrors.Add("ERROR: Unable to lock device to USB mode");
                    }
                }
                catch
                {
                    // A throw from Open or the lock calls leaves the handle open while the method
                    // returns false.
                    result = false;
                    mLastErrors.Add("ERROR: Crashed while opening the USB connection");
                }
            }
            return result;
        }

        /// <summary>
        /// Close the physical USB port
        /// </summary>
        public override void Close()
        {
            using (new TerminalCommsLock(this))
            {
                if (mUsbDevice.Handle != null)
                {
                    // USB mode is unlocked before the handle closes, since the unlock has to go
                    // over the open link.
                    mUsbDevice.TorridonBin_UnlockUsbMode();
                    mUsbDevice.Close();
                }
            }
        }

        /// <summary>
        /// Checks that the USB communication with the device is functional
        /// </summary>
        /// <returns>True for comms OK</returns>
        public override bool CheckComms()
        {
            try
            {
                SynchronousResponseReader testCommand;

                testCommand = RunCommand("hello?");
                if (testCommand.Success)
                {
                    //make sure we have at least 1 line in the list:
                    if (testCommand.TerminalResponse != null
                        && testCommand.TerminalResponse.Count >= 1
                        && testCommand.TerminalResponse[0].Length > 5)
                    {
                        return true;
                    }
                    else return false;
                }
                else return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Send a command to the device synchrnously
        /// </summary>
        /// <param name="Command">ASCII command string, most should be lower case</param>
        /// <returns>Reader object containing response</returns>
        public override SynchronousResponseReader RunCommand(String Command)
        {
            // Only one synchronous command at a time: a reader that is neither Complete nor Closed
            // blocks the next command with an exception.
            if (mSyncReader != null && (
                mSyncReader.Status != ReaderStatus.Complete
                && mSyncReader.Status != ReaderStatus.Closed))
            {
                throw new Exception("A command is already being sent to the device");
            }

            mSyncReader = new SynchronousResponseReader(Command, ReaderType.TerminalAscii, ReaderParseMode.Default);

            try
            {
                mLastErrors.Clear();

                //set the desired timeout:
                if (mTimeout != (int)mUsbDevice.ReadTimeout)
                {
                    // Applies the stored mTimeout each call, so a change made through Timeout
                    // takes effect on the next command.
                    mUsbDevice.ReadTimeout = mTimeout;
                }

                //send the command and read reply:
                Trace.TraceInformation("COMMAND: " + Command + "(USB)");
                List<string> response;
                if (!mUsbDevice.SendTerminalCommand(Command, out response))
                {
                    mSyncReader.Error = "TIMEOUT";
                    mLastErrors.Add("ERROR:TIMEOUT");
                    // The reader is returned with CommandSent and ResponseRecieved still false.
                    return mSyncReader;  //success is false by default
                }

                //record data:
                mSyncReader.CommandSent = true;
                mSyncReader.ResponseRecieved = true;
                mSyncReader.TerminalResponse = response;
            }
            catch (IOException)
            {
                mSyncReader.Error = "TIMEOUT";
                mLastErrors.Add("Errors:TIMEOUT");
            }
            catch (Exception e)
            {
                mSyncReader.Error = e.Message;
                mLastErrors.Add(e.Message);
            }
            return mSyncReader;
        }

        /// <summary>
        /// Begins an asynchronous terminal command
        /// </summary>
        /// <param name="Command">ASCII command string, most should be lower case</param>
        /// <returns>Reader object for data access</returns>
        public override AsyncResponseReader BeginTerminalCommand(String Command, ReaderType ReadType, ReaderParseMode ParseMode)
        {
            // Only a Closed async reader allows a new command; a Complete one still blocks until
            // the caller closes it.
            if (mAsyncReader != null && mAsyncReader.GetAsyncReaderStatus() != ReaderStatus.Closed)
            {
                throw new Exception("A command is already in progress");
            }

            AsyncResponseReader newReader = new AsyncResponseReader(Command, ReadType, ParseMode);
            mAsyncReader = newReader;
      
            //start the thread if an appropriate command
            if (ReadType == ReaderType.TerminalAscii)
            {
                // Background threads so an unfinished read never keeps the process alive on exit.
                Thread commandThread = new Thread(TerminalCommandThread);
                commandThread.Name = "TerminalReader";
                commandThread.IsBackground = true;
                commandThread.Start(mAsyncReader);
            }
            else if (ReadType == ReaderType.TerminalBinary)
            {
                Thread commandBinThread = new Thread(TerminalBinCommandThread);
                commandBinThread.Name = "TerminalBinaryReader";
                commandBinThread.IsBackground = true;
                commandBinThread.Start(mAsyncReader);
            }
            else if (ReadType == ReaderType.StreamBinary)
            {
                Thread commandBinThread = new Thread(TerminalStreamCommandThread);
                commandBinThread.Name = "TerminalBinaryStreamReader";
                commandBinThread.IsBackground = true;
                commandBinThread.Start(mAsyncReader);
            }

            // An unknown ReadType starts no thread, so the returned reader never completes.
            return newReader;
        }

        /// <summary>
        /// Set the module to boot from USB mode
        /// </summary>
        public override bool SetToBootloaderMode()
        {
            if (mSyncReader != null && (
                mSyncReader.Status != ReaderStatus.Complete
                && mSyncReader.Status != ReaderStatus.Closed))
            {
                throw new Exception("A command is already being sent to the device");
            }

            string bootCommand = "conf mode:boot";

            // mSyncReader is replaced so the busy check above blocks other sync commands, but it
            // is never sent or updated here.
            mSyncReader = new SynchronousResponseReader(bootCommand, ReaderType.TerminalAscii, ReaderParseMode.Default);

            try
            {
                mLastErrors.Clear();

                //send the command and read reply:
                return mUsbDevice.SendTerminalCommand(bootCommand);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// The communication timeout (ms)
        /// </summary>
        public override UInt32 Timeout { get { return mTimeout; } set { mTimeout = value; } }

        /// <summary>
        /// True if the communication is open
        /// </summary>
        public override bool IsPortOpen { get { using (new TerminalCommsLock(this)) { if (mUsbDevice.Handle != null) return true; else return false; } } }

        /// <summary>
        /// The motherboard device
        /// </summary>
        public WinUsbDevice UsbDevice { get { return mUsbDevice; } }
    }
}
