/*
 * Shows each attached device as a grid row and checks a vendor web page for newer firmware and
 * FPGA versions. On load, the form fills the grid and then starts a low-priority worker thread.
 * For each part number, the worker fetches the page, cuts out the text from "VER:" to
 * "</SECTION>", and parses it into a ModuleUpdateInfo. It then marshals onto the UI thread through
 * VersionCheckDone to fill in that row. mModules, mResults and mUpdateInfo are parallel lists
 * indexed by grid row, and LastRowUpdated tells VersionCheckDone which row to fill. The download
 * button saves the row's package link to a folder the user picks.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.Cache;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Renmeza.Torridon.Devices;
namespace TestMonkey
{
    public class ModuleUpdate : System.Windows.Forms.Form
    {
        private System.Collections.Generic.List<Renmeza.Torridon.Devices.AttachedDevice> mAttachedDevices;
        private System.Threading.Thread mUpdateThread;
        /// <summary>
        /// Part numbers in row order, appended by AddDeviceToGrid; the worker thread reads this
        /// list to know what to query.
        /// </summary>
        private System.Collections.Generic.List<string> mModules;
        /// <summary>
        /// Per-row raw page text or an "Error:..." message; the text after the first ':' is shown
        /// when a row has no parsed info.
        /// </summary>
        private System.Collections.Generic.List<string> mResults;
        /// <summary>
        /// Per-row parsed update data, left null for a row until its page yields a "VER:" section;
        /// a null entry sends VersionCheckDone down the error branch.
        /// </summary>
        private System.Collections.Generic.List<TestMonkey.ModuleUpdateInfo> mUpdateInfo;
        /// <summary>
        /// Called after each part is checked, whether or not the check succeeded.
        /// </summary>
        private System.Action mCompleteCallback;
        /// <summary>
        /// Set to true by VersionCheckDone once any row's update is newer than the device, and
        /// never cleared afterwards.
        /// </summary>
        private bool UpdatesFound ;
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.DataGridView gridModules;
        private System.Windows.Forms.DataGridViewTextBoxColumn colSerial;
        private System.Windows.Forms.DataGridViewTextBoxColumn colPart;
        private System.Windows.Forms.DataGridViewTextBoxColumn colFwId;
        private System.Windows.Forms.DataGridViewTextBoxColumn colFpga;
        private System.Windows.Forms.DataGridViewTextBoxColumn colUpdateAvail;
        private System.Windows.Forms.DataGridViewTextBoxColumn colLatestFw;
        private System.Windows.Forms.DataGridViewTextBoxColumn colLatestFpga;
        private System.Windows.Forms.DataGridViewTextBoxColumn colUpdateDescrip;
        private System.Windows.Forms.DataGridViewButtonColumn colDownload;
        /// <summary>
        /// Row index that VersionCheckDone fills next; -1 means no row yet. It is written by the
        /// worker just before each VersionCheckDone call.
        /// </summary>
        private int LastRowUpdated = -1;
        /// <summary>
        /// StayHidden minimizes the form and keeps it out of the taskbar, so the check can run
        /// without being seen. The callback is stored only when it is given.
        /// </summary>
        public ModuleUpdate( List<AttachedDevice> AvailableDevices, bool StayHidden, Action CheckCompleteCallback )
        {
            if ( StayHidden )
            {
                this.WindowState = FormWindowState.Minimized;
                this.ShowInTaskbar = false;
            }

            mAttachedDevices = AvailableDevices;
            if ( CheckCompleteCallback != null )
            {
                mCompleteCallback = CheckCompleteCallback;
            }
            InitializeComponent();
        }

        private void ModuleUpdate_Load( object sender, EventArgs e )
        {
            // The lists are rebuilt on every load so that their indexes line up with the rows
            // added below; the grid cannot add rows itself, so row i is the i-th added device.
            mModules = new List<string>();
            mResults = new List<string>();
            mUpdateInfo = new List<ModuleUpdateInfo>();
            LastRowUpdated = -1;
            try
            {
                for( int i = 0 ; i < mAttachedDevices.Count ; i++ )
                {
                    // A device whose serial number already shows in the grid is skipped, so it
                    // gets no row and no list entries.
                    if( !IsDeviceInGrid( mAttachedDevices[i] ) )
                    {
                        AddDeviceToGrid( mAttachedDevices[i] );
                    }
                }
                // The check runs off the UI thread because each web request blocks until the page
                // arrives or fails.
                this.mUpdateThread = new Thread( new ParameterizedThreadStart( ModuleUpdateCheckTask ) );
                this.mUpdateThread.Priority = ThreadPriority.Lowest;
                Thread.CurrentThread.Priority = ThreadPriority.Highest;
                this.mUpdateThread.Name = "UpdateTestMonkey";
                // The same mModules list object is passed in, so the worker reads the part numbers
                // gathered above.
                this.mUpdateThread.Start( mModules );
            }
            catch( Exception ex )
            {
                MessageBox.Show( "Crashed when trying to display modules\n" + ex.Message, "Failed to display modules", MessageBoxButtons.OK, MessageBoxIcon.Hand );
            }
        }

        /// <summary>
        /// True once any checked row showed a newer update; read this after the completion callback
        /// has fired.
        /// </summary>
        public bool UpdatesAvailable
        {
            get { return UpdatesFound; }
        }

        /// <summary>
        /// Populates the grid rows, and makes relavent connections to the known data
        /// </summary>
        /// <param name="Device"></param>
        private void AddDeviceToGrid( Renmeza.Torridon.Devices.AttachedDevice Device )
        {
            // The FPGA text comes from the first FPGA entry only: "number,version" when a number
            // exists, otherwise just the version, and "NONE" when there are no entries.
            string tempFpga = "NONE";
            if ( Device.IdentityInfo.FpgaNumbers != null && Device.IdentityInfo.FpgaNumbers.Count > 0 )
            {
                if ( Device.IdentityInfo.FpgaNumbers[0].FpgaNumber != null )
                {
                    tempFpga = Device.IdentityInfo.FpgaNumbers[0].FpgaNumber + "," + Device.IdentityInfo.FpgaNumbers[0].FpgaVersion;
                }
                else
                {
                    tempFpga = Device.IdentityInfo.FpgaNumbers[0].FpgaVersion.ToString();
                }
            }
            // Only the first four columns are filled here; columns 4 to 8 stay empty until the
            // version check for this row completes.
            int rowIndex = gridModules.Rows.Add( new object[]
            {
                Device.IdentityInfo.PrimarySerialNumber     ,
                Device.IdentityInfo.PartNumber  ,
                Device.IdentityInfo.FirmwareNumber+ ","  + Device.IdentityInfo.FirmwareVer.ToString()      ,
                tempFpga
            }
            );

            // The device is kept on the row so that VersionCheckDone can compare versions and set
            // HasUpdateAvailable on it.
            gridModules.Rows[rowIndex].Tag = Device;
            mModules.Add( Device.IdentityInfo.PartNumber );
            // Placeholders keep mResults and mUpdateInfo the same length as the grid, so the
            // worker can assign by index.
            mResults.Add( null );
            mUpdateInfo.Add( null );
        }

        /// <summary>
        /// checks if the passed in AttachedDevice is already in the grid.
        /// </summary>
        /// <param name="Device"></param>
        /// <returns></returns>
        private bool IsDeviceInGrid( Renmeza.Torridon.Devices.AttachedDevice Device )
        {
            for( int i = 0 ; i < this.gridModules.Rows.Count ; i++ )
            {
                // Matches on the serial number text in column 0; the comparison is exact and
                // case-sensitive.
                if( gridModules.Rows[i].Cells[0].Value.ToString() == Device.IdentityInfo.PrimarySerialNumber  )
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Populates the grid with the return information that was received. It further colorises the update flags
        /// to show which devices our updated
        /// </summary>
        private void VersionCheckDone()
        {
            ModuleUpdateItem CurrItem;
            bool IsUpdate = false;
            // Work happens only when InvokeRequired is true, which holds when the worker thread
            // calls this method. Invoke waits for the UI thread, so LastRowUpdated cannot change
            // while the row is being filled.
            if( this.InvokeRequired )
            {
                this.Invoke( (MethodInvoker)( () => 
                {
                    // No parsed info means the page had no "VER:" section. The Download button is
                    // swapped for a plain text cell, and the message after the first ':' is shown;
                    // for example, "Error:No update info..." becomes "No update info...".
                    if (mUpdateInfo[LastRowUpdated] == null)
                    {
                        string errorResult = "";
                        gridModules.Rows[LastRowUpdated].Cells[4].Value = "?";
                        gridModules.Rows[LastRowUpdated].Cells[8] = new DataGridViewTextBoxCell();//to replace the download button
                        errorResult = mResults[LastRowUpdated];
                        int SourceCut = errorResult.IndexOf(':');
                        if (SourceCut != -1)
                        {
                            errorResult = errorResult.Substring(SourceCut + 1);//to cut the name of the class
                        }
                        gridModules.Rows[LastRowUpdated].Cells[7].Value = errorResult;
                        return;
                    }
                    // Looks up the entry for this row's part number (column 1) in the parsed page
                    // data.
                    CurrItem = mUpdateInfo[LastRowUpdated].GetInfoForPart( gridModules.Rows[LastRowUpdated].Cells[1].Value.ToString() );
                    // An entry with neither a description nor a package link is treated as no data
                    // at all: the row shows "NOT FOUND" in place of a button, and its error text
                    // is either the entry's error or a fixed message.
                    if ( CurrItem.Descrip == null && CurrItem.PackageLink == null)
                    {
                        gridModules.Rows[LastRowUpdated].Cells[4].Value = "NO DATA";
                        gridModules.Rows[LastRowUpdated].Cells[5].Value = "?";
                        gridModules.Rows[LastRowUpdated].Cells[6].Value = "?";
                        gridModules.Rows[LastRowUpdated].Cells[7].Value = "No update info was found for this product, this may be added in the future";
                        gridModules.Rows[LastRowUpdated].Cells[8] = new DataGridViewTextBoxCell();//to replace the download button
                        gridModules.Rows[LastRowUpdated].Cells[8].Value = "NOT FOUND";
                        if (CurrItem.Error != null)
                        {
                            gridModules.Rows[LastRowUpdated].ErrorText = CurrItem.Error;
                        }
                        else
                        {
                            gridModules.Rows[LastRowUpdated].ErrorText = "No update info was found for this product, this may be added in the future";
                        }

                        return;
                    }
                    //make sure we arent getting a double QTL since the reply contains what should be in the stream
                    if (CurrItem.FwNumber.IndexOf("QTL") != 0)
                        gridModules.Rows[LastRowUpdated].Cells[5].Value = "QTL" + CurrItem.FwNumber + "," + CurrItem.FwVer;
                    else
                        gridModules.Rows[LastRowUpdated].Cells[5].Value = CurrItem.FwNumber + "," + CurrItem.FwVer;
                    // The "QTL" prefix is added only when the number does not already start with
                    // it. For example, "123" with version 4 shows "QTL123,4", while "QTL123" shows
                    // "QTL123,4".
                    if (CurrItem.FpgaNumber.IndexOf("QTL") != 0)
                        gridModules.Rows[LastRowUpdated].Cells[6].Value = "QTL" + CurrItem.FpgaNumber + "," + CurrItem.FpgaVer;
                    else
                        gridModules.Rows[LastRowUpdated].Cells[6].Value = CurrItem.FpgaNumber + "," + CurrItem.FpgaVer;
                    // The description goes in column 7; if it is null and the entry carries an
                    // error, the error text is shown there instead.
                    gridModules.Rows[LastRowUpdated].Cells[7].Value = CurrItem.Descrip;
                    if( CurrItem.Error != null )
                    {
                        gridModules.Rows[LastRowUpdated].ErrorText = CurrItem.Error;
                        if(CurrItem.Descrip == null)
                        {
                            gridModules.Rows[LastRowUpdated].Cells[7].Value = CurrItem.Error;
                        }
                    }

                    // ModuleUpdateInfo.IsUpdateNewer decides from the web entry and the device's
                    // identity whether this row offers a newer version.
                    IsUpdate = ModuleUpdateInfo.IsUpdateNewer( CurrItem, (gridModules.Rows[LastRowUpdated].Tag as AttachedDevice).IdentityInfo );

                    if( IsUpdate )
                    {
                        // A newer update marks the row "YES" in green, records that updates exist
                        // on the form, and flags the device itself.
                        gridModules.Rows[LastRowUpdated].Cells[4].Value = "YES";
                        gridModules.Rows[LastRowUpdated].Cells[4].Style.BackColor = Color.LightGreen;
                        ( gridModules.Rows[LastRowUpdated].Cells[8] as DataGridViewButtonCell ).Value = "Download";
                        UpdatesFound = true;
                        ( gridModules.Rows[LastRowUpdated].Tag as AttachedDevice ).HasUpdateAvailable = true;
                        
                    }
                    else
                    {
                        // A row that is not newer still gets a "Download" label, so its package
                        // can be fetched anyway.
                        gridModules.Rows[LastRowUpdated].Cells[4].Value = "No";
                        ( gridModules.Rows[LastRowUpdated].Cells[8] as DataGridViewButtonCell ).Value = "Download";
                        ( gridModules.Rows[LastRowUpdated].Tag as AttachedDevice ).HasUpdateAvailable = false;
                    }
                } ) );
            }

        }
        /// <summary>
        /// A backgorund worker task to search the website for update data. Once the data had been garnered, it will call the 
        /// VersionCheckDone method from a seperate task.
        /// </summary>
        /// <param name="Modules"></param>
        private void ModuleUpdateCheckTask( Object Modules )
        {
            List<string> parts = (List<string>)Modules;
            // Base query address; the part number is appended as the value of the query field.
            string UpdateWebsite = @"http://vendor.example/product-check/firmware-search?field_part_number_value=";
            for (int i = 0; i < parts.Count; i++)
            {
                try
                {
                    //for Software compliance calls, we added the subfaimly part number to the part number, the following corrects this
                    int samIndex = parts[i].IndexOf('-');
                    // Only the text before the first '-' is sent; for example, "ABC123-7" is
                    // queried as "ABC123".
                    string QueryString = samIndex >= 0 ? parts[i].Substring(0, samIndex) : parts[i];
                    HttpWebRequest httpReq = (HttpWebRequest)WebRequest.Create(UpdateWebsite + QueryString);

                    //have to disable caching or it might give the old data after it had be uploaded
                    HttpRequestCachePolicy noCachePolicy = new HttpRequestCachePolicy(HttpRequestCacheLevel.BypassCache);
                    // Bypassing the cache makes each run see the current page rather than a stored
                    // copy.
                    httpReq.CachePolicy = noCachePolicy;
                    if (httpReq.Headers == null)
                        httpReq.Headers = new WebHeaderCollection();
                    //the current page back in the past seems to work well
                    httpReq.IfModifiedSince = DateTime.UtcNow.Subtract(new System.TimeSpan(100, 0, 0, 0));
                    httpReq.Method = "GET";

                    //make the request
                    HttpWebResponse response = (HttpWebResponse)httpReq.GetResponse();//breaks on no internet access
                                                                                    //make the response
                    StreamReader sr = new StreamReader(response.GetResponseStream(), System.Text.Encoding.UTF8);
                    String PageSource = sr.ReadToEnd();
                    //chop off half of the page that cones before the info we want
                    int SourceCut = PageSource.ToUpper().IndexOf("VER:");//the Ver refers to the firmware version 
                    if (SourceCut != -1)
                    {
                        PageSource = PageSource.Substring(SourceCut);
                        //chop off the part after the section we need
                        SourceCut = PageSource.ToUpper().IndexOf("</SECTION>");
                        // Keeps only the text up to the closing section tag, so ModuleUpdateInfo
                        // parses just the version block.
                        PageSource = PageSource.Substring(0, SourceCut);
                        PageSource.Trim(new char[] { '\n' });
                        mResults[i] = PageSource;
                        mUpdateInfo[i] = new ModuleUpdateInfo(PageSource);
                        // The loop index equals the grid row, because the part list was built in
                        // row order.
                        LastRowUpdated = i;
                        VersionCheckDone();


                    }
                    else
                    { //if we have a no page
                        LastRowUpdated = i;
                        // The "Error:" prefix is there so that VersionCheckDone can strip it at
                        // the first ':'. mUpdateInfo[i] stays null, which selects
                        // VersionCheckDone's error branch.
                        mResults[i] = "Error:No update info was found for this product, this may be added in the future";
                        LastRowUpdated = i;
                        VersionCheckDone();
                    }
                }
                catch
                {
                    // Any failure, such as no network access, records a message, but
                    // VersionCheckDone is not called for this part, so the row's check columns
                    // stay empty.
                    mResults[i] = "Error:Failed to check version";
                }
                finally
                {
                    // Running in finally makes the callback fire once per part, after success, a
                    // missing page or an exception.
                    if (mCompleteCallback != null)
                    {
                        mCompleteCallback();
                    }
                }
            }
        }

        private void gridModules_CellContentClick(object Sender, DataGridViewCellEventArgs e )
        {
            DataGridView dg = (Sender as DataGridView);
            try
            {
                // Only clicks in the button column count; RowIndex -1 is the header row.
                if( dg.Columns[e.ColumnIndex] is DataGridViewButtonColumn && e.RowIndex >= 0 )//its the download button and not on a column name
                {
                    //if we are on a module without data, we are on a text column now and not a button
                    if (!(gridModules.Rows[e.RowIndex].Cells[8] is DataGridViewButtonCell) || (gridModules.Rows[e.RowIndex].Cells[8] as DataGridViewButtonCell).Value == null)
                    {
                        return;
                    }
                    string DownloadLink = mUpdateInfo[e.RowIndex].GetInfoForPart( gridModules.Rows[e.RowIndex].Cells[1].Value.ToString() ).PackageLink;
                    //figure out a file name
                    int SrcToFileNameSplit = DownloadLink.LastIndexOf('/');
                    string FileName;
                    if (SrcToFileNameSplit != 0)
                    {
                        FileName = DownloadLink.Substring(SrcToFileNameSplit + 1);
                        FileName = FileName.Replace("%20", " ");//quick whitespace fix
                    }//since a name coulld not be extraceted, use a default one
                    else FileName = "Vendor Update Pack.zip";
                    //the name must be a plain file name inside the chosen folder
                    if (FileName.Length == 0 || FileName == "." || FileName == ".." || FileName.IndexOfAny(Path.GetInvalidFileNameChars()) != -1)
                    {
                        FileName = "Vendor Update Pack.zip";
                    }

                    //create a dl path and subpath
                    WebClient downloader = new WebClient();
                    //get the savepath from the user
                    FolderBrowserDialog folderDlg = new FolderBrowserDialog();
                    folderDlg.Description = "Select Save Location";
                    folderDlg.RootFolder = System.Environment.SpecialFolder.Desktop;
                    folderDlg.ShowNewFolderButton = true;
                    // A cancelled folder choice ends the click without downloading anything.
                    if (folderDlg.ShowDialog() != DialogResult.OK)
                    {
                        return;
                    }
                    try
                    {
                        // DownloadFile blocks the UI thread until the transfer finishes or fails.
                        downloader.DownloadFile(DownloadLink, folderDlg.SelectedPath + "\\" + FileName);
                        MessageBox.Show("The update pack has been downloaded sucessfully", "Download Complete", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    }
                    catch( Exception ex )
                    {
                        //not sure what would cause a fail, lets see what it is
                        MessageBox.Show( "Failed to download update pack\n" + ex.Message, "Download Failed", MessageBoxButtons.OK, MessageBoxIcon.Hand );
                    }
                }
            }
            catch( Exception ex )
            {
                
                MessageBox.Show( "Contact support@vendor.example for help\n" + ex.Message, "Failed to download update pack", MessageBoxButtons.OK, MessageBoxIcon.Hand );
            }

        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds nine columns whose order fixes the cell indexes used above: 0 serial, 1 part, 2
        /// and 3 current firmware and FPGA, 4 update flag, 5 and 6 latest firmware and FPGA, 7
        /// description, and 8 download button.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ModuleUpdate));
            this.gridModules = new System.Windows.Forms.DataGridView();
            this.colSerial = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colPart = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colFwId = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colFpga = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colUpdateAvail = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colLatestFw = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colLatestFpga = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colUpdateDescrip = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colDownload = new System.Windows.Forms.DataGridViewButtonColumn();
            ((System.ComponentModel.ISupportInitialize)(this.gridModules)).BeginInit();
            this.SuspendLayout();
            // 
            // gridModules
            // 
            this.gridModules.AllowUserToAddRows = false;
            this.gridModules.AllowUserToDeleteRows = false;
            this.gridModules.AllowUserToOrderColumns = true;
            this.gridModules.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.gridModules.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.gridModules.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.colSerial,
            this.colPart,
            this.colFwId,
            this.colFpga,
            this.colUpdateAvail,
            this.colLatestFw,
            this.colLatestFpga,
            this.colUpdateDescrip,
            this.colDownload});
            this.gridModules.Location = new System.Drawing.Point(12, 12);
            this.gridModules.Name = "gridModules";
            this.gridModules.Size = new System.Drawing.Size(1372, 238);
            this.gridModules.TabIndex = 0;
            this.gridModules.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler( this.gridModules_CellContentClick);
            // 
            // colSerial
            // 
            this.colSerial.HeaderText = "Serial Number";
            this.colSerial.Name = "colSerial";
            this.colSerial.ReadOnly = true;
            // 
            // colPart
            // 
            this.colPart.HeaderText = "Part Number";
            this.colPart.Name = "colPart";
            this.colPart.ReadOnly = true;
            // 
            // colFwId
            // 
            this.colFwId.HeaderText = "Current Firmware";
            this.colFwId.Name = "colFwId";
            this.colFwId.ReadOnly = true;
            this.colFwId.Width = 110;
            // 
            // colFpga
            // 
            this.colFpga.HeaderText = "Current FPGA";
            this.colFpga.Name = "colFpga";
            this.colFpga.ReadOnly = true;
            // 
            // colUpdateAvail
            // 
            this.colUpdateAvail.FillWeight = 115F;
            this.colUpdateAvail.HeaderText = "Update Needed?";
            this.colUpdateAvail.Name = "colUpdateAvail";
            this.colUpdateAvail.ReadOnly = true;
            this.colUpdateAvail.Width = 115;
            // 
            // colLatestFw
            // 
            this.colLatestFw.HeaderText = "Latest FW";
            this.colLatestFw.Name = "colLatestFw";
            this.colLatestFw.ReadOnly = true;
            // 
            // colLatestFpga
            // 
            this.colLatestFpga.HeaderText = "Latest FPGA";
            this.colLatestFpga.Name = "colLatestFpga";
            this.colLatestFpga.ReadOnly = true;
            // 
            // colUpdateDescrip
            // 
            this.colUpdateDescrip.HeaderText = "Description";
            this.colUpdateDescrip.Name = "colUpdateDescrip";
            this.colUpdateDescrip.ReadOnly = true;
            this.colUpdateDescrip.Width = 500;
            // 
            // colDownload
            // 
            this.colDownload.HeaderText = "Download Pack";
            this.colDownload.Name = "colDownload";
            this.colDownload.ReadOnly = true;
            // 
            // ModuleUpdate
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1396, 262);
            this.Controls.Add(this.gridModules);
            this.Icon = ( (System.Drawing.Icon)( resources.GetObject( "$this.Icon" ) ) );
            this.Name = "ModuleUpdate";
            this.Text = "Module Firmware";
            this.Load += new System.EventHandler(this.ModuleUpdate_Load);
            ((System.ComponentModel.ISupportInitialize)(this.gridModules)).EndInit();
            this.ResumeLayout( false );

        }
    }
}
