/*
 * Checks in the background whether a newer build of the running product is published, then reports
 * the result on the UI thread. SearchForUpdate starts a low-priority worker thread and a
 * one-second Windows Forms timer. The worker fetches a version text and stores the parsed result
 * in the shared SoftwareUpdateHandler, then raises its found flag. Each timer tick polls that flag
 * and, once it is set, stops and either prompts to install or reports no update. The worker only
 * writes the shared handler; all message boxes and the install callback run from the timer or
 * caller thread.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Cache;
using System.Text;
using System.Threading;
using System.Diagnostics;
using System.Windows.Forms;
using System.Collections.Generic;

namespace Renmeza.Torridon.ModuleSelector
{
    public class SearchForSoftwareUpdates
    {
        /// <summary>
        /// When false, "up to date" and error outcomes stay silent. A newer build is always
        /// prompted for.
        /// </summary>
        private bool mWaitingForSoftwareCheckResult = false;
        private System.Windows.Forms.Timer mSoftwareUpdateScanTimer;
        private SoftwareUpdateHandler mSoftwareUpdateChecker;
        private ModuleSelectorScreen mSelectionScreen;
        private Action<SoftwareUpdateHandler> mInstallOption;
        /// <summary>
        /// Blocks a second worker thread while one is running. The tick clears it once a result
        /// arrives.
        /// </summary>
        private bool mScanIsUnderway = false;

        public SearchForSoftwareUpdates(ModuleSelectorScreen Screen, Action<SoftwareUpdateHandler> InstallAction)
        {
            Trace.TraceInformation("AvailableUpdates.SearchForSoftwareUpdates: Creating update checker");
            mSelectionScreen = Screen;
            mInstallOption = InstallAction;
            mSoftwareUpdateChecker = new SoftwareUpdateHandler(Application.ProductVersion);
        }

        public void SearchForUpdate(bool WaitingForResponse)
        {
            Trace.TraceInformation("AvailableUpdates.SearchForUpdate: Starting update search");
            mWaitingForSoftwareCheckResult = WaitingForResponse;
            // A finished scan leaves the found flag set, so later calls re-evaluate the stored
            // result at once and start no new request.
            if (mSoftwareUpdateChecker.UpdateHasBeenFound)
            {
                Trace.TraceInformation("AvailableUpdates.SearchForUpdate: update info was found");
                if (mSoftwareUpdateChecker.IsValidUpdate(mSoftwareUpdateChecker.SoftwareUpdate) && mSoftwareUpdateChecker.IsUpdate(mSoftwareUpdateChecker.SoftwareUpdate))
                    UpdateWasFound(mSoftwareUpdateChecker.SoftwareUpdate);
                else
                    UpdateNotFound(mSoftwareUpdateChecker.SoftwareUpdate);
            }
            else if (mScanIsUnderway == false)
            {
                //If we're not waiting for the result, we may not have set the timer yet
                if (mSoftwareUpdateScanTimer == null)
                {
                    mSoftwareUpdateScanTimer = new System.Windows.Forms.Timer();
                    mSoftwareUpdateScanTimer.Interval = 1000;
                    mSoftwareUpdateScanTimer.Tick += softwareUpdatescanTimer_Tick;
                    mSoftwareUpdateScanTimer.Start();
                }
                //And we may have already set and disabled the timer, in which case we need to re-enable it
                if (!mSoftwareUpdateScanTimer.Enabled)
                    mSoftwareUpdateScanTimer.Enabled = true;

                mSoftwareUpdateChecker.UpdateHasBeenFound = false;

                Trace.TraceInformation("AvailableUpdates.SearchForUpdate: Starting update search thread");

                // ParameterizedThreadStart passes a single object, so the checker and the product
                // name travel together in one dictionary.
                Dictionary<string, object> OfflineChecker = new Dictionary<string, object>();
                OfflineChecker.Add("Checker", mSoftwareUpdateChecker);
                OfflineChecker.Add("Software", Application.ProductName);
                Thread T = new Thread(new ParameterizedThreadStart(StartUpdateScan));
                T.IsBackground = true;
                T.Priority = ThreadPriority.Lowest;
                Thread.CurrentThread.Priority = ThreadPriority.Highest;
                T.Name = "Update" + Application.ProductName;
                mScanIsUnderway = true;
                T.Start(OfflineChecker);
            }
        }

        /// <summary>
        /// Runs on the worker thread. Any failure is turned into an Error on the result rather than
        /// thrown, so the tick always receives a result to report.
        /// </summary>
        private void StartUpdateScan(Object Params)
        {
            Dictionary<string, object> Dictionary = (Dictionary<string, object>)Params;
            SoftwareUpdateHandler SetupChecker = (SoftwareUpdateHandler)Dictionary["Checker"];
            string softwareName = (string)Dictionary["Software"];
            SoftwareUpdateInfo info = new SoftwareUpdateInfo();
            string url = "";
            // A product name not listed here leaves url empty. WebRequest.Create then throws, and
            // the catch reports "Scan failed to initialise".
            switch (softwareName.ToLower())
            {
                case "testmonkey":
                    url = "http://www.vendor-updates.example/software_update/testmonkey2/current_version.txt";
                    break;

                case "torridon updater 2":
                case "torridon updater":
                    url = "http://www.vendor-updates.example/software_update/updater/current_version.txt";
                    break;

                case "torridon terminal":
                    url = "http://www.vendor-updates.example/software_update/terminal/current_version.txt";
                    break;
            }

            try
            {
                Trace.TraceInformation("AvailableUpdates.StartUpdateScan: Creating web request");
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                HttpRequestCachePolicy policy = new HttpRequestCachePolicy(HttpRequestCacheLevel.BypassCache);
                request.CachePolicy = policy;
                if (request.Headers == null)
                {
                    request.Headers = new WebHeaderCollection();
                }

                // Sends an If-Modified-Since header of 100 days before now, alongside the cache
                // bypass.
                request.IfModifiedSince = DateTime.UtcNow.Subtract(new TimeSpan(100, 0, 0, 0, 0));
                request.Method = "GET";

                String result;

                using (StreamReader reader = new StreamReader(request.GetResponse().GetResponseStream(), Encoding.UTF8))
                {
                    result = reader.ReadToEnd();
                }

                Trace.TraceInformation("AvailableUpdates.StartUpdateScan: Update web request returned");

                info = SetupChecker.CreateUpdate(result);
                if (!SetupChecker.IsValidUpdate(info) && info.Error == null)
                    info.Error = "Error: Discovered update is not valid";
            }
            catch (Exception E)
            {
                Trace.TraceInformation("AvailableUpdates.StartUpdateScan: Exception:" + E.Message);
                info.Error = "Error: Scan failed to initialise";
            }

            // The result is stored before the flag is raised, because the tick reads the flag
            // first and then reads SoftwareUpdate.
            SetupChecker.SoftwareUpdate = info;
            SetupChecker.UpdateHasBeenFound = true;
        }

        /// <summary>
        /// Fires every 1000 ms on the UI thread and does nothing until the worker has raised the
        /// found flag.
        /// </summary>
        private void softwareUpdatescanTimer_Tick(object sender, EventArgs e)
        {
            Trace.TraceInformation("AvailableUpdates.softwareUpdatescanTimer_Tick: Update timer scan tick");
            if (mSoftwareUpdateChecker.UpdateHasBeenFound)
            {
                mSoftwareUpdateScanTimer.Stop();
                mScanIsUnderway = false;
                SoftwareUpdateInfo thisUpdate = mSoftwareUpdateChecker.SoftwareUpdate;
                // Error results go to UpdateNotFound, which shows them only when the caller asked
                // to wait for a response.
                if (thisUpdate.Error != null)
                {
                    UpdateNotFound(thisUpdate);
                    return;
                }

                if (mSoftwareUpdateChecker.IsUpdate(thisUpdate))
                {
                    UpdateWasFound(thisUpdate);
                }
                else
                {
                    UpdateNotFound(thisUpdate);
                }
            }
        }

        /// <summary>
        /// The prompt wording depends on the product name. An unlisted product leaves nextWords
        /// null, so the message ends after "is available.".
        /// </summary>
        private void UpdateWasFound(SoftwareUpdateInfo Update)
        {
            string nextWords = null;
            
            switch (Application.ProductName.ToLower())
            {
                case "testmonkey":
                    nextWords = "Install now?";
                    break;

                case "torridon updater 2":
                case "torridon updater":
                    nextWords = "Download now?";
                    break;

                case "torridon terminal":
                    nextWords = "Download now?";
                    break;
            }

            if (MessageBox.Show(Application.ProductName + " " + Update.BuildVersion.ToString() + " is available.\n\n" + nextWords, Application.ProductName + " Update Available", MessageBoxButtons.YesNo) == DialogResult.Yes)
            {
                // The callback receives the checker, whose SoftwareUpdate holds the version just
                // announced.
                mInstallOption(mSoftwareUpdateChecker);
            }
        }

        private void UpdateNotFound(SoftwareUpdateInfo Update)
        {
            if (mWaitingForSoftwareCheckResult)
            {
                //Display an error if there was one
                if (Update.Error != null)
                    MessageBox.Show(Update.Error, "An Error Occurred when Searching for Updates", MessageBoxButtons.OK);
                else
                    MessageBox.Show(Application.ProductName + " is up to date");
            }
            //Otherwise, do nothing
        }
    }
}
