using System;
using System.Diagnostics;
using Renmeza.Torridon.WinUsb;
using Renmeza.Torridon.BinaryCommands;
using Renmeza.Torridon.QfwInterfaces;
using Renmeza.Torridon.Terminal;
using Renmeza.Torridon.CommonIONameSpace;
using Renmeza.Support.Progress;

namespace Renmeza.JTAG
{
    /// <summary>
    /// Static helpers that push a JtagImage to a device by answering its requests for algorithm and
    /// data chunks until it reports an exit status.
    /// </summary>
    public class JtagUSBProgrammer
    {
        /// <summary>
        /// Non-negative values keep the transfer going; negative values end it, and
        /// RespondToRequest casts a nonzero device exit code straight to this enum.
        /// </summary>
        public enum JtagReturnStatus
        {
            Complete = 0,
            Continue = 1,
            Err_Verify_Fail = -1,
            Err_NoAlgo = -2,
            Err_NoData = -3,
            Err_Version = -4,
            Err_Algo_Corrupt = -5,
            Err_Data_Corrupt = -6,
            FailCrash = -7,
            FailAborted = -8,
            FailComms = -9
        }

        /// <summary>
        /// USB Packet size
        /// </summary>
        public static int UsbPacketSize = 64;

        /// <summary>
        /// Uploads JTAG code to the device using the USB connection - single threaded.
        /// </summary>
        /// <param name="DevIo">An opened Canalyser IO object</param>
        /// <param name="Image">A JtagImage object containing the algorithm and upload data</param>
        /// <param name="Progress">A progress update object that will be kept up to date</param>
        public static JtagReturnStatus UploadJtagCode(CommonIOAbstract DevIo, JtagImage Image, ProgressUpdateInfo Progress)
        {
            Trace.TraceInformation("JtagProgrammer.UploadJtagCode: Starting FPGA JTAG upload");
            // Stays FailCrash unless the loop sets a result, so a loop that ends on timeout or
            // abort without a device exit never reports Complete.
            JtagReturnStatus retVal = JtagReturnStatus.FailCrash;
            bool complete = false;
            byte[] requestData;
            // Starts at 200, so the first progress report comes only after about 200 answered
            // requests.
            int progressCount = 200; //For legacy devices
            // Counts in steps of 200 per failed 2000 ms poll, so the 200000 limit allows about
            // 1000 empty polls before giving up.
            int timeoutCount = 0;	//For legacy devices

            try
            {
                if ((DevIo == null) || (Image == null))
                {
                    throw new Exception("Missing required parameter");
                }

                if (DevIo.TorridonBin_LockUsbMode() == false)
                {
                    throw new Exception("Failed to lock device in USB mode");
                }

                // Tells the device the algorithm and data sizes up front; the device then asks for
                // ranges inside those sizes.
                if (DevIo.TorridonBin_UpdateFPGA(Image.AlgoSize, Image.DataSize, 64) == true)
                {
                    // Progress must not be null here, since Abort is read before any request is
                    // answered.
                    while ((complete == false) && (Progress.Abort == false) && (timeoutCount <= 200000))
                    {
                        if (DevIo.TorridonBin_GetDeviceRequest(out requestData, 2000) == true)
                        {
                            // Any answered request resets the timeout, so only a run of
                            // consecutive empty polls can hit the limit.
                            timeoutCount = 0;

                            Renmeza.Torridon.BinaryCommands.CmdDevRequests request;
                            int sourceAddr;
                            int dataSize;

                            JtagReturnStatus requestStatus = RespondToRequest(DevIo, Image, requestData, out request, out sourceAddr, out dataSize);
                            Trace.TraceInformation("JTAG-Req: " + request.ToString() + " : " + sourceAddr + " : " + dataSize);

                            if (requestStatus == JtagReturnStatus.Complete)
                            {
                                complete = true;
                                retVal = JtagReturnStatus.Complete;
                                Trace.TraceInformation("Device completed update");
                            }
                            else if (requestStatus < 0)
                            {
                                complete = true;
                                retVal = requestStatus;
                                Trace.TraceInformation("Device aborted update");
                            }

                            // Basic mode adds a fixed 200 per batch; the other mode weights each
                            // batch by the size of the latest request, e.g. a 64 byte request adds
                            // 12800.
                            if (Progress.CustomMode == ProgressUpdateInfo.ProgressMode.Basic)
                            {
                                if (progressCount <= 0)
                                {
                                    Progress.AddProgress(200);
                                    progressCount += 200;
                                }
                                else
                                {
                                    progressCount--;
                                }
                            }
                            else
                            {
                                if (progressCount <= 0)
                                {
                                    Progress.AddProgress(200 * dataSize);
                                    progressCount += 200;
                                    Trace.TraceInformation("FPGA prog update. At byte: " + sourceAddr);
                                }
                                else
                                {
                                    progressCount--;
                                }
                            }
                        }
                        else
                        {
                            // A zero increment still reports progress while the device is silent,
                            // which keeps the progress object active during waits.
                            Progress.AddProgress(0);
                            timeoutCount += 200;
                        }
                    }
                }
                else
                {
                    retVal = JtagReturnStatus.FailComms; //Device busy or not connected
                }

                Trace.TraceInformation("JtagProgrammer.UploadJtagCode: Completed FPGA JTAG upload");

                // The loop exits once timeoutCount passes 200000, so this test catches every
                // timeout exit.
                if (timeoutCount >= 200000)
                {
                    Trace.TraceInformation("JtagProgrammer.UploadJtagCode: Timeout abort limit reached");
                    Progress.Abort = true;
                }

                // An abort or timeout overrides any result set earlier, including Complete if the
                // abort flag was set in the same pass.
                if (Progress.Abort == true)
                {
                    retVal = JtagReturnStatus.FailAborted;
                }
            }
            catch
            {
                retVal = JtagReturnStatus.FailCrash;
            }

            return retVal;
        }

        /// <summary>
        /// Uploads JTAG code to the device using the USB connection - multi threaded in slave mode.
        /// <remarks>This mode requires processing of events in the hosting application to correctly update the UI</remarks>
        /// </summary>
        /// <param name="DevIo">An opened Canalyser IO object</param>
        /// <param name="Image">A JtagImage object containing the algorithm and upload data</param>
        /// <param name="EstimatedProgressTotal">Updates in milliseconds the upload will take. The progress bar will be shown at this level once cimpleted</param>
        public static JtagReturnStatus UploadJtagCode(CommonIOAbstract DevIo, JtagImage Image, int EstimatedProgressTotal)
        {
            Trace.TraceInformation("JtagProgrammer.UploadJtagCode: Starting FPGA JTAG upload");
            JtagReturnStatus retVal = JtagReturnStatus.FailCrash;
            bool complete = false;
            byte[] requestData;
            int timeoutCount = 0;   //Legacy devices
            double progress = 0;

            // Unlike the overload that takes a progress object, this one lets setup failures
            // escape as exceptions to the caller.
            if ((DevIo == null) || (Image == null))
            {
                throw new Exception("Missing required parameter");
            }

            if (DevIo.TorridonBin_LockUsbMode() == false)
            {
                throw new Exception("Failed to lock device in USB mode");
            }

            if (DevIo.TorridonBin_UpdateFPGA(Image.AlgoSize, Image.DataSize, 64) != true)
            {
                throw new Exception("Failed to put device into FPGA update mode");
            }

            //Work out our number of increments
            int slaveProgressTotal = 100;
            int progessActual = EstimatedProgressTotal;
            // Each answered request moves the bar by 100 divided by the estimate, e.g. an estimate
            // of 400 gives 0.25 per request; an estimate of zero gives an infinite step, which the
            // bound check below never lets through.
            double progressStep = (double)slaveProgressTotal / progessActual;

            // The timeout limit here is 20000, about 100 empty 2000 ms polls, a tenth of the other
            // overload's limit.
            while ((complete == false) && (timeoutCount <= 20000))
            {
                Renmeza.Torridon.BinaryCommands.CmdDevRequests request;
                int sourceAddr;
                int dataSize;
                if (DevIo.TorridonBin_GetDeviceRequest(out requestData, 2000) == true)
                {
                    timeoutCount = 0;
                    JtagReturnStatus requestStatus = RespondToRequest(DevIo, Image, requestData, out request, out sourceAddr, out dataSize);

                    if (requestStatus == JtagReturnStatus.Complete)
                    {
                        complete = true;
                        retVal = JtagReturnStatus.Complete;
                    }
                    else if (requestStatus < 0)
                    {
                        complete = true;
                        retVal = requestStatus;
                    }

                    // Keeps the running total from going over 100 when there are more requests
                    // than the estimate.
                    if (progress + progressStep <= slaveProgressTotal)
                    {
                        UpdaterProgress.SlaveWorkerProgressIncrement(progressStep);
                        progress += progressStep;
                    }
                }
                else
                {
                    timeoutCount += 200;
                }
            }

            // Catch zero progress (timeout) - requirement for larger timeout
            if (timeoutCount >= 20000)
            {
                retVal = JtagReturnStatus.FailAborted;
            }

            // Tops the bar up to exactly 100 whatever the outcome, so the UI always finishes.
            double remainingProgress = slaveProgressTotal - progress;
            if (remainingProgress > 0)
            {
                UpdaterProgress.SlaveWorkerProgressIncrement(remainingProgress);
            }

            Trace.TraceInformation("JtagProgrammer.UploadJtagCode: Completed FPGA JTAG upload");
            return retVal;
        }

        /// <summary>
        /// Upload JTAG code to a connected Win USB device in full featured mode.
        /// </summary>
        /// <param name="Device">The WinUSB device</param>
        /// <param name="Image">The fully populated JtagImage object</param>
        /// <param name="Progress">A progress update object to keep updated</param>
        public static JtagReturnStatus UploadJtagCode(WinUsbDevice Device, JtagImage Image, ProgressUpdateInfo Progress)
        {
            return UploadJtagCode(Device.commonIO, Image, Progress);
        }

        /// <summary>
        /// Uploads JTAG code to a connected Win USB device in single threaded slave mode.
        /// <remarks>This mode requires processing of events in the hosting application to correctly update the UI</remarks>
        /// </summary>
        /// <param name="Device">The windows liusbk device object</param>
        /// <param name="Image">The fully populated JTAG image object</param>
        /// <param name="EstimatedProgressTotal">The total duration in ms estimated and the number to go up to at completion</param>
        public static JtagReturnStatus UploadJtagCode(WinUsbDevice Device, JtagImage Image, int EstimatedProgressTotal)
        {
            return UploadJtagCode(Device.commonIO, Image, EstimatedProgressTotal);
        }

        /// <summary>
        /// Upload JTAG code to a connected Terminal device in full featured mode.
        /// </summary>
        /// <param name="Device">The Terminal device</param>
        /// <param name="Image">The fully populated JtagImage object</param>
        /// <param name="Progress">A progress update object to keep updated</param>
        public static JtagReturnStatus UploadJtagCode(ITerminalComms Device, JtagImage Image, ProgressUpdateInfo Progress)
        {
            return UploadJtagCode(Device.commonIO, Image, Progress);
        }

        /// <summary>
        /// Uploads JTAG code to a connected Terminal device in single threaded slave mode.
        /// <remarks>This mode requires processing of events in the hosting application to correctly update the UI</remarks>
        /// </summary>
        /// <param name="Device">The Terminal device object</param>
        /// <param name="Image">The fully populated JTAG image object</param>
        /// <param name="EstimatedProgressTotal">The total duration in ms estimated and the number to go up to at completion</param>
        public static JtagReturnStatus UploadJtagCode(ITerminalComms Device, JtagImage Image, int EstimatedProgressTotal)
        {
            return UploadJtagCode(Device.commonIO, Image, EstimatedProgressTotal);
        }

        #region Private Functions

        /// <summary>
        /// Responds to a request from the device during programming
        /// </summary>
        static JtagReturnStatus RespondToRequest(CommonIOAbstract DevIo, JtagImage Image, byte[] Request, out CmdDevRequests Req, out int ReqAddr, out int DataSize)
        {

            JtagReturnStatus retVal = JtagReturnStatus.Continue;

            byte[] tempData = new byte[4];
            ReqAddr = 0;
            Req = CmdDevRequests.DEV_EXIT_MASTER;
            DataSize = 0;

            try
            {
                // The request buffer has the byte count at index 4, the request code at 5, then
                // little-endian 32-bit address at 6 and size at 10; a buffer shorter than 14 bytes
                // throws and becomes FailCrash.
                byte length = Request[4];
                CmdDevRequests reqCode = (CmdDevRequests)Request[5];

                Array.ConstrainedCopy(Request, 6, tempData, 0, 4);
                int tempSource = BitConverter.ToInt32(tempData, 0);
                Array.Copy(Request, 10, tempData, 0, 4);
                int tempSize = BitConverter.ToInt32(tempData, 0);

                ReqAddr = tempSource;
                DataSize = tempSize;

                // Only a body length of 7 is handled; any other length yields Continue with
                // nothing sent.
                if (length == 7)
                {
                    if (reqCode == CmdDevRequests.JTAG_REQ_ALGO)
                    {
                        // Send a chunk of algo
                        byte[] returnData = new byte[tempSize];

                        // A range outside the image throws and is reported as FailCrash instead of
                        // sending partial data.
                        Array.Copy(Image.Algo, tempSource, returnData, 0, tempSize);

                        DevIo.TorridonBin_SendJtagAlgo(returnData, 64);
                        Req = CmdDevRequests.JTAG_REQ_ALGO;
                    }
                    else if (reqCode == CmdDevRequests.JTAG_REQ_DATA)
                    {
                        // Send a chunk of data
                        byte[] returnData = new byte[tempSize];

                        Array.Copy(Image.Data, tempSource, returnData, 0, tempSize);
                        DevIo.TorridonBin_SendJtagData(returnData, UsbPacketSize);
                        Req = CmdDevRequests.JTAG_REQ_DATA;
                    }
                    else if (reqCode == CmdDevRequests.DEV_EXIT_MASTER)
                    {
                        // Reponse to the device indicating completion / return of application state
                        if (tempSource == 0)
                        {
                            retVal = JtagReturnStatus.Complete;
                        }
                        else
                        {
                            // A nonzero address field on exit carries the device's own status
                            // code, e.g. -1 maps to Err_Verify_Fail.
                            retVal = (JtagReturnStatus)tempSource;
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Invalid response received while talking. Device may have timed out to App mode.
                // Abort transfer
                retVal = JtagReturnStatus.FailCrash;
            }

            return retVal;
        }
        #endregion 
    }
}
