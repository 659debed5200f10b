/*
 * Checks attached modules for firmware and CPLD updates by fetching a page for each product number
 * on background threads, then reports the outcome to a selection screen. SearchForUpdate records
 * every device in a static map from product number to device identities and in a per-instance
 * waiting list keyed by primary serial number. It then either queues the product number as already
 * done or starts a StartUpdateScan thread. Each scan stores its parsed results in
 * ModuleUpdatesHandler.DeviceUpdates and queues the product number on mCompletedScans. A 100 ms
 * timer drains that queue, sorts every device of the product into a result, and reports the
 * collected messages once the waiting list is empty.
 */
using Renmeza.Torridon.Devices;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Cache;
using System.Text;
using System.Threading;
using System.Timers;

namespace Renmeza.Torridon.ModuleSelector
{
    public class SearchForModuleUpdates : IDisposable
    {
        /// <summary>
        /// Static, so every instance shares it: two searches that include the same product number
        /// append to one identity list.
        /// </summary>
        private static ConcurrentDictionary<string, List<DeviceIdentity>> mDevicesBeingLookedfor;
        /// <summary>
        /// Set only by the first instance whose constructor finds it null; the Selector passed to
        /// later instances is ignored.
        /// </summary>
        private static ModuleSelectorScreen mSelectionScreen;
        /// <summary>
        /// Product numbers whose HTTP scan is running. StartUpdateScan adds and removes entries
        /// under mScansInProgressLock, but SearchForUpdate reads the list without taking the lock.
        /// </summary>
        private static List<String> mScansInProgress;
        private static object mScansInProgressLock;

        private ModuleUpdatesHandler mDeviceUpdateChecker;
        private Dictionary<string, string> mUpdateMessages;
        private Dictionary<string, string> mErrorMessages;
        /// <summary>
        /// Hand-off from the scan threads, which enqueue, to the timer callback, which dequeues;
        /// they run on different threads, hence the concurrent queue.
        /// </summary>
        private ConcurrentQueue<string> mCompletedScans;
        private List<string> mNoInfoMessages;
        /// <summary>
        /// Serial numbers still without a result; when it reaches zero, the full result set is sent
        /// to the selection screen.
        /// </summary>
        private List<string> mWaitingForDevicesCheckResult;
        private System.Timers.Timer mDeviceUpdateScanTimer;
        /// <summary>
        /// When true, a search runs even if the frequency setting is Never, the same-day skip is
        /// not applied, and each device's outcome is tallied for the final report.
        /// </summary>
        private bool mWaitingForResults;
        private int mUpToDateDevices;
        private object mProcessingDeviceLock;

        public SearchForModuleUpdates(ModuleSelectorScreen Selector, bool Waiting)
        {
            if (mDevicesBeingLookedfor == null)
            {
                mDevicesBeingLookedfor = new ConcurrentDictionary<string, List<DeviceIdentity>>();
            }
            if (mSelectionScreen == null)
            {
                mSelectionScreen = Selector;
            }
            if (mScansInProgress == null)
            {
                mScansInProgress = new List<string>();
            }
            if (mScansInProgressLock == null)
            {
                mScansInProgressLock = new object();
            }
            mDeviceUpdateChecker            = new ModuleUpdatesHandler();
            mUpdateMessages                 = new Dictionary<string, string>();
            mErrorMessages                  = new Dictionary<string, string>();
            mCompletedScans                 = new ConcurrentQueue<string>();
            mNoInfoMessages                 = new List<string>();
            mWaitingForDevicesCheckResult   = new List<string>();
            mWaitingForResults              = Waiting;
            mUpToDateDevices                = 0;
            mProcessingDeviceLock           = new object();
            // The timer is not enabled here; SearchForUpdate enables it. Elapsed fires on pool
            // threads, which is why the tick handler takes a lock.
            mDeviceUpdateScanTimer          = new System.Timers.Timer();
            mDeviceUpdateScanTimer.Elapsed  += new ElapsedEventHandler(DeviceUpdateScanTimer_Tick);
            mDeviceUpdateScanTimer.Interval = 100;
        }

        // Starts update scans for the given modules.
        public void SearchForUpdate(List<AttachedDevice> Devices)
        {
            int DevicesSkipped = 0;

            // In this case the method returns before the timer is enabled, so nothing is ever
            // reported back to the screen.
            if (SettingsScreen.ScanForDeviceUpdates == UpdateCheckerFrequency.Never && !mWaitingForResults)
            {
                return;
            }

            mDeviceUpdateScanTimer.Enabled = true;

            // Add seen devices to method tracking variables:
            foreach (AttachedDevice Device in Devices)
            {
                // Every device is registered before any scan starts, so the waiting list cannot
                // reach zero while devices from this call remain unregistered.
                mWaitingForDevicesCheckResult.Add(Device.IdentityInfo.PrimarySerialNumber);
                List<DeviceIdentity> TempList = new List<DeviceIdentity>();
                TempList.Add(Device.IdentityInfo);
                // A new product number gets a one-element list. An existing one has the identity
                // appended in place, so two devices sharing a product number end up under one key
                // with two identities.
                mDevicesBeingLookedfor.AddOrUpdate(Device.IdentityInfo.ProductNumber, TempList, delegate (string Number, List<DeviceIdentity> Identities)
                {
                    Identities.Add(Device.IdentityInfo);
                    return Identities;
                });
            }

            foreach (AttachedDevice Device in Devices)
            {
                bool Continue;
                // A non-null result means ModuleUpdatesHandler already holds update information
                // for this device.
                ModuleUpdateInfo Update = ModuleUpdatesHandler.UpdateForDevice(Device.IdentityInfo);

                // Module is already up to date (don't need to rescan)
                if (Update != null && SettingsScreen.GetLastScanForProduct(Device.IdentityInfo.ProductNumber) >= DateTime.Today)
                {
                    // Cached information plus a scan already made today means no request is sent.
                    // The product number goes straight to the queue, and the timer reads the
                    // cached DeviceUpdates entry.
                    mCompletedScans.Enqueue(Device.IdentityInfo.ProductNumber);
                    continue;
                }

                // We are not waiting on results and the product was already scanned today, move onto the next item.
                else if (!mWaitingForResults && SettingsScreen.ScanForDeviceUpdates == UpdateCheckerFrequency.Daily && SettingsScreen.GetLastScanForProduct(Device.IdentityInfo.ProductNumber) >= DateTime.Today)
                {
                    //Remove items from waiting list:
                    mWaitingForDevicesCheckResult.Remove(Device.IdentityInfo.PrimarySerialNumber);
                    List<DeviceIdentity> Temp;
                    // The product entry is taken out, this identity removed, and the list put back
                    // only if other devices of the same product remain; an emptied product drops
                    // out of the map.
                    mDevicesBeingLookedfor.TryRemove(Device.IdentityInfo.ProductNumber, out Temp);
                    Temp.Remove(Device.IdentityInfo);
                    if (Temp.Count > 0)
                    {
                        mDevicesBeingLookedfor.TryAdd(Device.IdentityInfo.ProductNumber, Temp);
                    }
                    // Only this branch counts as skipped. For example, three devices all scanned
                    // today in Daily mode give 3 == 3, and the screen receives the failure message
                    // below.
                    DevicesSkipped++;
                    continue;
                }

                // Valid, but the scan in progress tracker may have an item in it.
                else
                {
                    // Stamped before the scan starts, so a later call on the same day takes one of
                    // the branches above for this product.
                    SettingsScreen.SetLastScanForProduct(Device.IdentityInfo.ProductNumber);
                    if (mScansInProgress.Contains(Device.IdentityInfo.ProductNumber))
                    {
                        Continue = false;
                        Thread ScanWaitThread = new Thread(delegate (Object P)
                        {
                            while (mScansInProgress.Contains(Device.IdentityInfo.ProductNumber))
                            {
                                Thread.Sleep(10);
                            }
                            Update = ModuleUpdatesHandler.UpdateForDevice(Device.IdentityInfo);
                            if (Update != null)
                            {
                                mCompletedScans.Enqueue(Device.IdentityInfo.ProductNumber);
                                Continue = true;
                            }
                        });
                        ScanWaitThread.IsBackground = true;
                        if (Continue)
                        {
                            continue;
                        }
                    }

                    // Kick off a scan.
                    Thread UpdateScan = new Thread(new ParameterizedThreadStart(StartUpdateScan))
                    {
                        IsBackground = true,
                        Priority = ThreadPriority.Lowest
                    };
                    // Raises the calling thread's priority while the scan thread runs at Lowest;
                    // the change stays on the caller after this method returns.
                    Thread.CurrentThread.Priority = ThreadPriority.Highest;

                    UpdateScan.Name = "UpdateTestMonkey";
                    // The product number travels as the thread's object parameter, and
                    // StartUpdateScan casts it back to a string.
                    UpdateScan.Start(Device.IdentityInfo.ProductNumber);
                }
            }
            if (DevicesSkipped == Devices.Count)
            {
                mSelectionScreen.DeviceUpdateScanFailed("No devices were valid for update scan", mWaitingForResults, this);
            }
        }

        // Starts the scan for updates thread.
        private void StartUpdateScan(Object Parameters)
        {
            // The product number is appended to this address as the query value.
            string UpdateSiteURL = @"http://updates.example/product-check/firmware-search?field_part_number_value=";
            string PartNumber = (string)Parameters;

            // Taking the lock stops two concurrent scans of one product from both inserting it.
            lock (mScansInProgressLock)
            {
                if (!mScansInProgress.Contains(PartNumber))
                {
                    mScansInProgress.Add(PartNumber);
                }
            }

            // Results for a product are a dictionary keyed by each device's part number, created
            // empty on the first scan of that product.
            if (!ModuleUpdatesHandler.DeviceUpdates.ContainsKey(PartNumber))
            {
                ModuleUpdatesHandler.DeviceUpdates.TryAdd(PartNumber, new Dictionary<string, ModuleUpdateInfo>());
            }
            Dictionary<string, ModuleUpdateInfo> Updates = ModuleUpdatesHandler.DeviceUpdates[PartNumber];

            try
            {
                HttpWebRequest Request                    = (HttpWebRequest)WebRequest.Create(UpdateSiteURL + PartNumber);
                // Bypassing the cache and sending If-Modified-Since set to 100 days before now
                // makes each scan go to the server.
                HttpRequestCachePolicy RequestCachePolicy = new HttpRequestCachePolicy(HttpRequestCacheLevel.BypassCache);
                Request.CachePolicy                       = RequestCachePolicy;
                if (Request.Headers == null)
                {
                    Request.Headers                       = new WebHeaderCollection();
                }
                Request.IfModifiedSince                   = DateTime.UtcNow.Subtract(new TimeSpan(100, 0, 0, 0, 0));
                Request.Method                            = "GET";

                HttpWebResponse Response = (HttpWebResponse)Request.GetResponse();
                StreamReader readStream = new StreamReader(Response.GetResponseStream(), Encoding.UTF8);
                string MessageContent = readStream.ReadToEnd();
                Response.Close();

                // Break up individual updates, get last updated for that part number.
                int VersionDataStartIndex = MessageContent.ToUpper().IndexOf("VER:");
                // Upper-casing makes the marker search case-insensitive. The content is cut from
                // "VER:" up to the first "</SECTION>" after it, and CreateAndAddUpdate parses that
                // slice into Updates. If the closing tag is absent, End is -1, Substring throws,
                // and control passes to the catch below.
                if (VersionDataStartIndex != -1)
                {
                    MessageContent = MessageContent.Substring(VersionDataStartIndex);
                    int End = MessageContent.ToUpper().IndexOf("</SECTION>");
                    MessageContent = MessageContent.Substring(0, End);
                    MessageContent.Trim('\n');
                    Updates = ModuleUpdatesHandler.CreateAndAddUpdate(MessageContent, Updates);
                }
                // Version data not found:
                else
                {
                    // One shared error record goes to every device part number of this product
                    // that has no entry yet; the "Not Found" text later puts these devices in
                    // mNoInfoMessages.
                    ModuleUpdateInfo Update = new ModuleUpdateInfo();
                    Update.Error = "Not Found: No update information found";

                    // Add the default to dictionary for product number loaded
                    foreach (DeviceIdentity Device in mDevicesBeingLookedfor[PartNumber])
                    {
                        if (!Updates.ContainsKey(Device.PartNumber))
                        {
                            Updates.Add(Device.PartNumber, Update);
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Any failure in the request or the parsing gives the same "Not Found" default as
                // a page with no version data.
                ModuleUpdateInfo Update = new ModuleUpdateInfo();
                Update.Error = "Not Found: No update information found";
                try {
                    // Add the default to dictionary for product number loaded
                    foreach (DeviceIdentity Device in mDevicesBeingLookedfor[PartNumber])
                    {
                        if (!Updates.ContainsKey(Device.PartNumber))
                        {
                            Updates.Add(Device.PartNumber, Update);
                        }
                    }
                }
                catch
                {
                    ; //Sometimes, a device could be removed that is needed for the last version.
                }
            }
            // The product is released before its result is queued; a repeat request for it can
            // then start a new scan.
            lock (mScansInProgressLock)
            {
                if (mScansInProgress.Contains(PartNumber))
                {
                    mScansInProgress.Remove(PartNumber);
                }
            }
            // Written back because CreateAndAddUpdate returns the dictionary that holds the parsed
            // results.
            ModuleUpdatesHandler.DeviceUpdates[PartNumber] = Updates;
            // Queued last, so by the time the timer dequeues this product its results are already
            // stored.
            mCompletedScans.Enqueue(PartNumber);
        }

        // Updates all panel windows
        private void DeviceUpdateScanTimer_Tick(object sender, EventArgs e)
        {
            // Dispose sets the queue to null, so a tick that fires after disposal does nothing.
            if (mCompletedScans == null)
            {
                return;
            }
            // Elapsed can fire again while an earlier callback is still running; the lock keeps
            // queue processing to one callback at a time.
            lock (mProcessingDeviceLock)
            {
                try
                {
                    string DeviceTypeName;
                    // The loop stops as soon as the timer is disabled or released by Dispose,
                    // leaving any remaining items unprocessed.
                    while (mDeviceUpdateScanTimer != null && mDeviceUpdateScanTimer.Enabled && mCompletedScans.TryDequeue(out DeviceTypeName))
                    {
                        Dictionary<string, ModuleUpdateInfo> Updates = ModuleUpdatesHandler.DeviceUpdates[DeviceTypeName];

                        // Check again, device may have been removed while dequeueing:
                        if (!mDevicesBeingLookedfor.ContainsKey(DeviceTypeName))
                        {
                            // This ends the whole tick, not just this item; any product numbers
                            // still queued wait for the next tick.
                            return;
                        }
                        // Copied to an array so that scan threads appending to the shared list do
                        // not disturb this loop.
                        DeviceIdentity[] Identities            = mDevicesBeingLookedfor[DeviceTypeName].ToArray();
                        bool             HasBeenUpdatedInList  = true;
                        foreach (DeviceIdentity Device in Identities)
                        {
                            ModuleUpdateInfo Temp = new ModuleUpdateInfo();
                            // A device with no entry gets this default text. It contains neither
                            // "Error" nor "Not Found", so UpdateNotFound counts the device as up
                            // to date.
                            Temp.Error = "No Update Found";
                            if (Updates.ContainsKey(Device.PartNumber))
                            {
                                Temp = Updates[Device.PartNumber];
                            }
                            if (Temp.Error != null)
                            {
                                UpdateNotFound(Device.PrimarySerialNumber, Temp);
                            }
                            else
                            {
                                // Only a result with no error is compared against the device's own
                                // firmware and FPGA numbers.
                                bool FwUpdate   = ModuleUpdatesHandler.IsFirmwareUpdate(Temp, Device.FirmwareNumber, Device.FirmwareVer);
                                bool FpgaUpdate = ModuleUpdatesHandler.IsFpgaUpdate(Temp, Device.FpgaNumbers);
                                if (FwUpdate || FpgaUpdate)
                                {
                                    UpdateWasFound(Device.PrimarySerialNumber, Temp, FwUpdate, FpgaUpdate);
                                }
                                else
                                {
                                    UpdateNotFound(Device.PrimarySerialNumber, Temp);
                                }
                            }
                        }
                        if (HasBeenUpdatedInList)
                        {
                            List<DeviceIdentity> Removal;
                            // Dropping the product from the shared map lets a later search
                            // register it afresh.
                            mDevicesBeingLookedfor.TryRemove(DeviceTypeName, out Removal);
                        }
                    }
                }
                catch (NullReferenceException)
                {
                    return;
                }
            }
        }

        //Update the Waiting for device and call the selector to refresh the correlating device
        private void UpdateWasFound(string DeviceIdentityNumber, ModuleUpdateInfo Update, bool FwUpdate, bool FpgaUpdate)
        {
            if (mWaitingForDevicesCheckResult.Contains(DeviceIdentityNumber))
            {
                mWaitingForDevicesCheckResult.Remove(DeviceIdentityNumber);
            }

            // The CPLD part of each message uses the FPGA version from the update record.
            // Dictionary.Add throws if the same serial number is given a message twice.
            if (FwUpdate & FpgaUpdate)
            {
                mUpdateMessages.Add(DeviceIdentityNumber, $"FW Update: {Update.FwVer}, CPLD Update: {Update.FpgaVer}");
            }
            else if (FwUpdate)
            {
                mUpdateMessages.Add(DeviceIdentityNumber, $"FW Update: {Update.FwVer}");
            }
            else if (FpgaUpdate)
            {
                mUpdateMessages.Add(DeviceIdentityNumber, $"CPLD Update: {Update.FpgaVer}");
            }

            // The screen is told about each device as it is found; the combined report goes out
            // only when no serial number is left waiting.
            mSelectionScreen.DeviceUpdateWasFound(DeviceIdentityNumber);
            if (mWaitingForDevicesCheckResult.Count == 0)
            {
                mSelectionScreen.DeviceUpdateResults(mUpdateMessages, mErrorMessages, mNoInfoMessages, mUpToDateDevices, mWaitingForResults, this);
            }
        }

        private void UpdateNotFound(string DeviceIdentityNumber, ModuleUpdateInfo Update)
        {
            // Tallies are kept only when results are awaited. "Error" is checked first, and only
            // the text after the first colon is stored, so "Error: timeout" becomes " timeout".
            // Any other error text, or none, counts the device as up to date.
            if (mWaitingForResults)
            {
                if (Update.Error != null)
                {
                    if (Update.Error.Contains("Error"))
                    {
                        mErrorMessages.Add(DeviceIdentityNumber, Update.Error.Substring(Update.Error.IndexOf(':') + 1));
                    }
                    else if (Update.Error.Contains("Not Found"))
                    {
                        mNoInfoMessages.Add(DeviceIdentityNumber);
                    }
                    else
                    {
                        mUpToDateDevices++;
                    }
                }
                else
                {
                    mUpToDateDevices++;
                }
            }
            
            // Null checks cover a callback that runs after Dispose has cleared the instance
            // fields.
            if (mWaitingForDevicesCheckResult != null && mWaitingForDevicesCheckResult.Contains(DeviceIdentityNumber))
            {
                mWaitingForDevicesCheckResult.Remove(DeviceIdentityNumber);
            }

            // The final report can come from here or from UpdateWasFound, whichever removes the
            // last waiting serial number.
            if (mWaitingForDevicesCheckResult != null && mWaitingForDevicesCheckResult.Count == 0)
            {
                mSelectionScreen.DeviceUpdateResults(mUpdateMessages, mErrorMessages, mNoInfoMessages, mUpToDateDevices, mWaitingForResults, this);
            }
        }

        public void Dispose()
        {
            Dispose(true);
            // The finalizer call is suppressed because Dispose(true) has already released the
            // timer.
            GC.SuppressFinalize(this);
        }

        public void Dispose(bool Disposing)
        {
            if (Disposing)
            {
                // Disabling first makes the tick loop's Enabled check fail before the timer is
                // released. The static fields are left intact for other instances.
                mDeviceUpdateScanTimer.Enabled  = false;
                mDeviceUpdateScanTimer.Dispose();
                mDeviceUpdateScanTimer          = null;
                mDeviceUpdateChecker            = null;
                mUpdateMessages                 = null;
                mErrorMessages                  = null;
                mCompletedScans                 = null;
                mNoInfoMessages                 = null;
                mWaitingForDevicesCheckResult   = null;
                mProcessingDeviceLock           = null;
            }
        }
    }
}
