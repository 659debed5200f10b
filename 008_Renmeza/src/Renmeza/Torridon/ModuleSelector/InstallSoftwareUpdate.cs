/*
 * Downloads a newer build of the running program on a background thread, then launches it or
 * reports where it was saved. Run packs the progress form, a DownloadInfo, the handler, a flag and
 * the failure callback into a dictionary for UpdateDownload_Start. That method checks the update
 * with the handler, picks URLs and a target folder from the lowercased product name, and downloads
 * with WebClient while pushing progress to the form. The form is built with Install and Abort as
 * its callbacks, and Install receives the final DownloadInfo.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace Renmeza.Torridon.ModuleSelector
{
    /// <summary>
    /// Ties one progress form to one download thread. Abort needs Run to have started the thread
    /// first, because it aborts mDownloadThread.
    /// </summary>
    class InstallSoftwareUpdate
    {
        SoftwareUpdateHandler mHandler;
        UpdateInstallerProgress mProgressForm;

        DownloadInfo mDownload;
        Thread mDownloadThread;

        Action<string> mDownloadFailAction;
        bool mDownloadComplete;

        internal InstallSoftwareUpdate(SoftwareUpdateHandler Handler, Action<string> DownloadFailAction)
        {
            mHandler = Handler;
            mDownload = new DownloadInfo() { DownloadComplete = false };
            // The form gets Install and Abort as callbacks, so the form decides when either one
            // runs.
            mProgressForm = new UpdateInstallerProgress(Install, Abort);
            // Reading Handle makes WinForms create the window handle now. The download thread's
            // later Invoke calls then have a window to marshal onto before the form is ever shown.
            IntPtr FormHandle = mProgressForm.Handle;
            mDownloadFailAction = DownloadFailAction;
        }

        internal void Run()
        {
            Dictionary<string, object> TParams = new Dictionary<string, object>();
            TParams.Add("Form", mProgressForm);
            TParams.Add("Progress", mDownload);
            TParams.Add("Handler", mHandler);
            // The bool is boxed into the dictionary. The worker gets only its starting value and
            // tracks completion in its own local, so mDownloadComplete is not updated.
            TParams.Add("Flag", mDownloadComplete);
            TParams.Add("Method", mDownloadFailAction);

            mDownloadThread = new Thread(UpdateDownload_Start);
            mDownloadThread.IsBackground = true;
            mDownloadThread.Priority = ThreadPriority.Lowest;
            // This raises the calling thread's priority, not just the worker's, and it stays
            // raised after Run returns.
            Thread.CurrentThread.Priority = ThreadPriority.Highest;

            mDownloadThread.Name = "DownloadFiles";

            //Start download form in own thread and show download progress
            //Parameterised thread to pass in reference to the progress form and variable with latest progress
            mDownloadThread.Start(TParams);
        }

        /// <summary>
        /// Closes the form first, then stores the finished DownloadInfo. A null UpdatePath means
        /// nothing was downloaded, and nothing more happens.
        /// </summary>
        internal void Install(DownloadInfo Download)
        {
            mProgressForm.Close();

            mDownload = Download;

            if (mDownload.UpdatePath != null)
            {
                // The two-file product runs the downloaded setup and exits so the installer can
                // proceed. Any other product only shows the saved path.
                switch (Application.ProductName.ToLower())
                {
                    case "testmonkey":
                        try
                        {
                            Process.Start(mDownload.UpdatePath);
                            Trace.TraceInformation("AvailableUpdates.Install, Exiting to allow install");
                            Application.Exit();
                        }
                        catch
                        {
                            MessageBox.Show("An error occurred when attempting to execute the setup file at\n\t" + mDownload.UpdatePath, "Installation Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                        break;

                    default:
                        MessageBox.Show("The new .exe file can be found here:\n" + mDownload.UpdatePath, "Download Complete", MessageBoxButtons.OK);
                        break;
                }
            }
        }

        /// <summary>
        /// Closes the form before aborting the worker. mDownloadThread is null until Run has been
        /// called.
        /// </summary>
        internal void Abort()
        {
            mProgressForm.Close();
            mDownloadThread.Abort();
        }

        /// <summary>
        /// Runs on the background thread. All dictionary entries are unboxed into locals, so
        /// Progress is this thread's own copy of the struct. The completion and progress lambdas
        /// share that copy and the DownloadComplete local through their closures.
        /// </summary>
        private void UpdateDownload_Start(object Params)
        {
            Dictionary<string, object> TParams = (Dictionary<string, object>)Params;
            UpdateInstallerProgress ProgressForm = (UpdateInstallerProgress)TParams["Form"];
            DownloadInfo Progress = (DownloadInfo)TParams["Progress"];
            SoftwareUpdateHandler TempHandler = (SoftwareUpdateHandler)TParams["Handler"];
            bool DownloadComplete = (bool)TParams["Flag"];
            Action<string> DownloadFailAction = (Action<string>)TParams["Method"];

            bool CheckExeLocation = true;

            // Each failed check closes the form, passes a message to the failure callback and
            // returns before any download starts.
            if (!TempHandler.IsValidUpdate(mHandler.SoftwareUpdate))
            {
                ProgressForm.Close();
                DownloadFailAction("No Update detected");
                return;
            }
            if (!TempHandler.IsUpdate(mHandler.SoftwareUpdate))
            {
                ProgressForm.Close();
                DownloadFailAction("You are currently running the latest version of " + Application.ProductName);
                return;
            }

            WebClient Client = new WebClient();
            Client.DownloadFileCompleted += (sender, e) =>
            {
                // The flag is set even when e.Error is not null, so the waiting loop still ends on
                // a failed download; the error text travels in Progress.Error.
                DownloadComplete = true;
                if (e.Error != null)
                {
                    Progress.Error = e.Error.Message;
                }
                ProgressForm.UpdateDownloadProgress(Progress);
            };

            Client.DownloadProgressChanged += (sender, e) =>
            {
                try
                {
                    Progress.Progress = e.ProgressPercentage;
                }
                catch
                {
                    // A failure to read the percentage is reported to the form as -1 rather than
                    // thrown.
                    Progress.Progress = -1;
                }
                ProgressForm.UpdateDownloadProgress(Progress);
            };

            string TargetUrl = null;
            string SecondTargetUrl = null;
            string TargetDownloadDirectory = null;
            string TargetDownloadFileName = null;


            // An unmatched product name leaves TargetUrl null and CheckExeLocation true. That case
            // skips the location test and ends in the "not a recognised software" message below.
            switch (Application.ProductName.ToLower())
            {
                case "testmonkey":
                    TargetUrl = "https://updates.example/software_update/testmonkey2/setup.exe";
                    SecondTargetUrl = "https://updates.example/software_update/testmonkey2/TestMonkey2 Installer.msi";
                    TargetDownloadDirectory = System.IO.Path.GetTempPath();
                    TargetDownloadFileName = "setup.exe";
                    CheckExeLocation = true;
                    break;
                case "torridon updater 2":
                case "torridon updater":
                    TargetUrl = "https://updates.example/software_update/updater/Torridon Updater.exe";
                    SecondTargetUrl = null;
                    TargetDownloadDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), @"Downloads");
                    TargetDownloadFileName = "Torridon Updater.exe";
                    CheckExeLocation = false;
                    break;
                case "torridon terminal":
                    TargetUrl = "https://updates.example/software_update/terminal/Torridon Terminal.exe";
                    SecondTargetUrl = null;
                    TargetDownloadDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), @"Downloads");
                    TargetDownloadFileName = "Torridon Terminal.exe";
                    CheckExeLocation = false;
                    break;
            }

            //Check if other software is correctly located if required
            if (!CheckExeLocation && Assembly.GetExecutingAssembly().CodeBase.Contains("Program Files"))
            {
                DownloadFailAction(Application.ProductName + " is an .exe file within TestMonkey and cannot be updated alone\n\nPlease update TestMonkey and " + Application.ProductName + " will be updated too");
                return;
            }


            // Invoke runs Show on the thread that owns the form's handle, not on this worker
            // thread.
            ProgressForm.Invoke(new MethodInvoker(ProgressForm.Show));

            if (TargetUrl == null)
            {
                DownloadFailAction(Application.ProductName + " is not a recognised software");
            }
            else
            {
                try
                {
                    Progress.FileCount = 2;
                    Progress.FileName = TargetDownloadFileName;
                    // FileNum counts from 1; the second download below sets it to 2.
                    Progress.FileNum = 1;
                    Progress.Progress = 0;
                    ProgressForm.Invoke(new MethodInvoker(ProgressForm.BringToFront));
                    ProgressForm.UpdateDownloadProgress(Progress);
                    DownloadComplete = false;
                    // The download is asynchronous. The loop below spins, resending the same
                    // progress, until the completion handler sets the captured DownloadComplete.
                    Client.DownloadFileAsync(new Uri(TargetUrl), Path.Combine(TargetDownloadDirectory, TargetDownloadFileName));
                    string UpdatePath = Path.Combine(TargetDownloadDirectory, TargetDownloadFileName);
                    while (!DownloadComplete)
                    {
                        ProgressForm.UpdateDownloadProgress(Progress);
                    }
                }
                catch
                {
                    ProgressForm.Close();
                    DownloadFailAction("An error occurred during download of the setup file");
                }

                // Runs even if the first download's catch block ran, because that block does not
                // return.
                if (Application.ProductName.ToLower() == "testmonkey")
                {
                    try
                    {
                        Progress.FileName = "TestMonkey2 Installer.msi";
                        Progress.FileNum = 2;
                        Progress.Progress = 0;
                        ProgressForm.UpdateDownloadProgress(Progress);
                        DownloadComplete = false;
                        // GetTempPath returns a folder ending in a separator, so plain
                        // concatenation places the installer beside setup.exe in the temp folder.
                        Client.DownloadFileAsync(new Uri(SecondTargetUrl), TargetDownloadDirectory + "TestMonkey2 Installer.msi");
                        while (!DownloadComplete)
                        {
                            ProgressForm.UpdateDownloadProgress(Progress);
                        }
                    }
                    catch
                    {
                        ProgressForm.Close();
                        DownloadFailAction("An error occurred during download of the Installer file");
                    }
                }

                // UpdatePath always names the first file, the one Install launches or reports.
                // DownloadComplete = true tells the form the whole sequence has finished.
                Progress.UpdatePath = Path.Combine(TargetDownloadDirectory, TargetDownloadFileName);
                Progress.DownloadComplete = true;
                ProgressForm.UpdateDownloadProgress(Progress);
            }
        }
        /// <summary>
        /// A value type, so every assignment copies it. The form sees each state only through the
        /// copy passed to UpdateDownloadProgress.
        /// </summary>
        internal struct DownloadInfo
        {
            internal int FileCount;
            internal int FileNum;
            /// <summary>
            /// Percentage from 0 to 100 for the current file, or -1 when it could not be read.
            /// </summary>
            internal int Progress;
            internal string FileName;
            internal string UpdatePath;
            /// <summary>
            /// Holds the WebClient error message and stays null when the download succeeded.
            /// </summary>
            internal string Error;
            internal bool DownloadComplete;
        }
    }
}
