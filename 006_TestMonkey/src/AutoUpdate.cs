using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.ComponentModel;
using System.IO;

namespace TestMonkey
{


    /// <summary>
    ///  Helper class to parse module update info files from agents. This is meant to be very generic so it can be used across
    ///  many clients. A string is sent to the client when they request an update. The info in it must be understood and presented
    ///  to the user. 
    ///  
    /// </summary>
    public class ModuleUpdateItem
    {
        public String Version;
        public String FwNumber, FwVer;
        public String FpgaNumber, FpgaVer;
        public String Descrip;
        public String Error;
        public String PackageLink;
        


    }

    /// <summary>
    ///  List of update data
    /// </summary>
    public class ModuleUpdateInfo
    {
        /// <summary>
        /// List of updates
        /// </summary>
        public List<ModuleUpdateItem> UpdateItems;

        /// <summary>
        /// create a blank object
        /// </summary>
        public ModuleUpdateInfo()
        {
            UpdateItems = new List<ModuleUpdateItem>();
        }

        /// <summary>
        /// create from an API resposne string
        /// </summary>
        /// <param name="SetupStr">The string to parse</param>
        public ModuleUpdateInfo(String SetupStr)
        {
            UpdateItems = new List<ModuleUpdateItem>();
            if (!Parse(SetupStr)) throw new Exception("Failed to parse update setup string");
        }

        /// <summary>
        ///  Parse the text from the module API
        /// </summary>
        /// <param name="SetupStr">The input string from the module</param>
        /// <returns></returns>
        public bool Parse(String SetupStr)
        {
            try
            {

            //Remove all HTML
            SetupStr = System.Text.RegularExpressions.Regex.Replace(SetupStr, @"<(.|\n)*?>", string.Empty);

                //Split into lines
                String[] Lines = SetupStr.Split('\n');


            ModuleUpdateItem CurrUpdate = null;
            //For each line
            foreach (String CurrLine in Lines)
            {
                String Line = CurrLine.Trim();

                //If we have a new version
                if (Line.Trim().Length != 0)
                {
                    if (Line.ToUpper().IndexOf("VER:") == 0)
                    {
                        //Save the existing one, start a new one, and fill in the right value
                        if (CurrUpdate != null) UpdateItems.Add(CurrUpdate);
                        CurrUpdate = new ModuleUpdateItem();
                        CurrUpdate.Version = Line.Substring(4);
                    }
                    else if (Line.ToUpper().IndexOf("FW:") == 0)
                    {
                        //Fill out details of the new FW item
                        CurrUpdate.FwNumber = Line.Substring(3);
                        int CommaIndex = CurrUpdate.FwNumber.IndexOf(',');
                        CurrUpdate.FwNumber = CurrUpdate.FwNumber.Substring(0, CommaIndex);
                        CurrUpdate.FwVer = Line.Substring(3);
                        CommaIndex = CurrUpdate.FwVer.IndexOf(',');
                        CurrUpdate.FwVer = CurrUpdate.FwVer.Substring(CommaIndex + 1);
                    }
                    else if (Line.ToUpper().IndexOf("FPGA:") == 0)
                    {
                        //Fill out details of the new FW item
                        CurrUpdate.FpgaNumber = Line.Substring(5);
                        int CommaIndex = CurrUpdate.FpgaNumber.IndexOf(',');
                        CurrUpdate.FpgaNumber = CurrUpdate.FpgaNumber.Substring(0, CommaIndex);
                        CurrUpdate.FpgaVer = Line.Substring(3);
                        CommaIndex = CurrUpdate.FpgaVer.IndexOf(',');
                        CurrUpdate.FpgaVer = CurrUpdate.FpgaVer.Substring(CommaIndex + 1);
                    }
                    else if (Line.ToUpper().IndexOf("DESC:") == 0)
                    {
                        CurrUpdate.Descrip = Line.Substring(5);
                    }
                    else if (Line.ToUpper().IndexOf("ERROR:") == 0)
                    {
                        CurrUpdate.Error = Line.Substring(7);
                    }
                    else if (Line.ToUpper().IndexOf("LINK:") == 0)
                    {
                        CurrUpdate.PackageLink = Line.Substring(5);
                    }

                }

            }
            //Save last one
            if (CurrUpdate != null) UpdateItems.Add(CurrUpdate);
            return true;
        } catch {
                return false;
            }
    }

        

        /// <summary>
        ///  Get the update info hash for the given product
        /// </summary>
        /// <param name="Part"></param>
        /// <returns></returns>
        internal ModuleUpdateItem GetInfoForPart(String Part)
        {
            ModuleUpdateItem NoUpdate = new ModuleUpdateItem();
            NoUpdate.Error = "No update pack for this version of product yet, contact support@vendor.example";
            NoUpdate.Descrip = null;
            NoUpdate.FpgaNumber = null;
            NoUpdate.FpgaVer = null;
            NoUpdate.FwNumber = null;
            NoUpdate.FwVer = null;
            NoUpdate.PackageLink = null;
            NoUpdate.Version = null;

            if (UpdateItems == null || UpdateItems.Count == 0) return NoUpdate;

            foreach (ModuleUpdateItem CurrInfo in UpdateItems)
            {
                if (CurrInfo.Version == Part) return CurrInfo;
            }

            return NoUpdate;

            
        }

        public static bool IsUpdateNewer(ModuleUpdateItem UpdateInfo, Renmeza.Torridon.Devices.DeviceIdentity CurrentDevice)
        {
            if (UpdateInfo == null || CurrentDevice == null) return false;



            //Get the FW numbers against each other
            String UpdateFW = UpdateInfo.FwNumber;
            String CurrFW = CurrentDevice.FirmwareNumber;

            if (UpdateFW != CurrFW && UpdateFW != null) //If we don't match, then.. should be an upgrade?
            {
                return true;
            }

            //Bother with numbers if they are the same - 
            if (UpdateFW == CurrFW) //If we are the same, check the version...
            {

                decimal UpdateFWVer, CurrFWVer;

                decimal.TryParse(UpdateInfo.FwVer, out UpdateFWVer);
                CurrFWVer = CurrentDevice.FirmwareVer;

                if (UpdateFWVer > CurrFWVer)
                {
                    return true;
                }
            }

            //We should only have one FPGA, but may have zero !
            if (CurrentDevice.FpgaNumbers.Count > 0)
            {
                //Check the number is right
                String UpdateFPGA = UpdateInfo.FpgaNumber;
                String CurrFPGA = CurrentDevice.FpgaNumbers[0].FpgaNumber;

                //Catch if we have a mismatch
                if (UpdateFPGA != CurrFPGA && UpdateFPGA != null && CurrFPGA != null)
                {
                    return true;
                }

                //For FPGAs we use a dedciated FPGA version class
                if (UpdateFPGA == CurrFPGA || CurrFPGA == null)
                {
                    Renmeza.Torridon.Devices.FpgaVersionNumber UpdateFPGAVer = new Renmeza.Torridon.Devices.FpgaVersionNumber(UpdateInfo.FpgaVer);



                    if (CurrentDevice.FpgaNumbers[0].FpgaVersion.LessThan(UpdateFPGAVer))
                    {
                        return true;
                    }
                }
            }

            //No update needed !
            return false;

        }
    }



    public class AutoUpdate
    {

        //Pass through the version we already have
        Version mCurrVersion = null;

        //enum to track what file the event is responding to
        enum FileDownloaded { VersionFile, InstallFile}

        //Progress on file downloading
        FileDownloadProgress mProgress = null;

        //Flag to keep the app alive whilst downloading
        bool WaitForDownload = false;

        //Tell the app what we need to return when done
        Action<Version, bool> mFinalMethod;

        /// <summary>
        /// Check for update - do a simple web request to see if we continue, and then pass the process to a method that gets the install completed.
        /// </summary>
        /// <returns></returns>
        public bool BeginCheckForUpdates(String CurrVersion, Action<Version, bool> MethodToEndWith)
        {
            //Create a WebClient to access the URL
            bool Success = false;
            WebClient Client = new WebClient();

            //Tell the app what todo with the result
            mFinalMethod = MethodToEndWith;

            //Get the current version for later comparson
            try
            {

                mCurrVersion = new Version(CurrVersion);

                Client.DownloadDataCompleted += new DownloadDataCompletedEventHandler(Client_DownloadDataCompleted);
                Client.DownloadDataAsync(new Uri("http://updates.example/software_update/testmonkey2/current_version.txt"), FileDownloaded.VersionFile);
                Success = true;

            } catch {
                Success = false;
            }

            return Success;

        }


        public void Client_DownloadDataCompleted(object sender, DownloadDataCompletedEventArgs e)
        {

            try
            {
                WaitForDownload = false;
                if ((FileDownloaded)e.UserState == FileDownloaded.VersionFile) //Only interested in this file, not the files we download
                {
                    //Convert the data to text
                    byte[] ReturnData = e.Result;
                    Version NewVersion = new Version(System.Text.Encoding.ASCII.GetString(ReturnData));

                    //Compare versions
                    if (NewVersion > mCurrVersion)
                    {
                        //Update the flag etc
                        Properties.Settings.Default.UpdateAvailable = true;
                        Properties.Settings.Default.VersionChecked = DateTime.Today;
                        Properties.Settings.Default.Save();
                        mFinalMethod(NewVersion, true);
                    }
                    else //No update install
                    {
                        //Update the flag etc
                        Properties.Settings.Default.UpdateAvailable = false;
                        Properties.Settings.Default.VersionChecked = DateTime.Today;
                        Properties.Settings.Default.Save();
                    }

                }
            }
            catch
            {

            }
        }


        internal void DownloadUpdateFiles(UpdateDialog Dialog)
        {

            //Create a WebClient to access the URL
            WebClient Client = new WebClient();
            String TempFile = Path.GetTempPath();

            mProgress = new FileDownloadProgress();

            //Save everything into the progress class
            mProgress.FileCount = 2;
            mProgress.FileName = "setup.exe";
            mProgress.FileNum = 1;
            mProgress.Progress = 0;
            Dialog.SetProgress(mProgress);



            Client.DownloadFileCompleted += new AsyncCompletedEventHandler(Client_DownloadFileCompleted);
            Client.DownloadProgressChanged += new DownloadProgressChangedEventHandler(Client_DownloadProgressChanged);

            WaitForDownload = true;
            Client.DownloadFileAsync(new Uri("https://updates.example/software_update/testmonkey2/setup.exe"), TempFile + "setup.exe", FileDownloaded.InstallFile);

            while (WaitForDownload)
            {
                Dialog.SetProgress(mProgress);
            }

            mProgress.FileName = "TestMonkey2 Installer.msi";
            mProgress.FileNum = 2;
            mProgress.Progress = 0;
            Dialog.SetProgress(mProgress);

            WaitForDownload = true;
            Client.DownloadFileAsync(new Uri("https://updates.example/software_update/testmonkey2/TestMonkey2 Installer.msi"), TempFile + "TestMonkey2 Installer.msi", FileDownloaded.InstallFile);


            while (WaitForDownload)
            {
                Dialog.SetProgress(mProgress);
            }

            mProgress.UpdatePath = TempFile;
            Dialog.SetProgress(mProgress);


        }

        //Get the progress from the downloading process.
        void Client_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {

            try
            {
                mProgress.Progress = e.ProgressPercentage;

                
            } 
            catch
            {
                mProgress.Progress = -1;
            }
        }

        //Notifiction everything finished okay ? Or hung 
        private void Client_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            WaitForDownload = false;

            if (e.Error != null)
            {
                mProgress.Error = e.Error.Message;
            }
        }


        



        internal class FileDownloadProgress
        {
            public FileDownloadProgress() { }

            internal int FileCount, FileNum;
            internal int Progress;
            internal String FileName;
            internal String UpdatePath;
            internal String Error;
        }
    }
}
