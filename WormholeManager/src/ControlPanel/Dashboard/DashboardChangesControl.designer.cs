namespace Wormhole.Manager.ControlPanel.Dashboard
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Windows.Forms;
  using System.Drawing;
  using System.Text.RegularExpressions;

    public class DashboardChangesControl : DashboardSummaryControl
    {
        private bool showHiddenTemporaryFiles = false;
        private int hiddenTemporyFilesCount = 0;
        private int totalChanges = 0;
        private int maxItems = 0;

        public int GetMaxItemsCount()
        {
            int nGuard;
            bool bForceClear = false;

            if (lstSummary.Items.Count == 0)
            {
                lstSummary.Items.Add("");
                bForceClear = true;
            }

            nGuard = lstSummary.Height / lstSummary.GetItemRect(0).Height;

            if (bForceClear)
            {
                lstSummary.Items.Clear();
            }

            return nGuard - 2;
        }
        
        /// <summary>
        /// Load the change list
        /// </summary>
        private List<Wormhole.Common.XMLLogEntry> changesList = new List<Wormhole.Common.XMLLogEntry>();

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ContextMenuStrip ctxMenuStrip;
        private System.Windows.Forms.ToolStripMenuItem btnExcludeFile;
        private System.ComponentModel.BackgroundWorker backgroundWorker1;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DashboardChangesControl));
            this.ctxMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.btnExcludeFile = new System.Windows.Forms.ToolStripMenuItem();
            this.backgroundWorker1 = new System.ComponentModel.BackgroundWorker();
            this.pnlHeader.SuspendLayout();
            this.pnlFooter.SuspendLayout();
            this.pnlTitle.SuspendLayout();
            this.ctxMenuStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlHeader
            // 
            this.pnlHeader.Location = new System.Drawing.Point(0, 10);
            // 
            // pnlFooter
            // 
            this.pnlFooter.Visible = false;
            // 
            // lstSummary
            // 
            this.lstSummary.ContextMenuStrip = this.ctxMenuStrip;
            this.lstSummary.Click += new System.EventHandler(this.lstSummary_Click);
            // 
            // lblTitle
            // 
            this.lblTitle.Size = new System.Drawing.Size(130, 13);
            this.lblTitle.Text = "Events Since Last Backup";
            this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.Images.SetKeyName(0, "Edit_add16.png");
            this.imageList1.Images.SetKeyName(1, "editSmall16.png");
            this.imageList1.Images.SetKeyName(2, "deleteSmall.png");
            this.imageList1.Images.SetKeyName(3, "PendingMessage.png");
            this.imageList1.Images.SetKeyName(4, "searchSmall16.png");
            // 
            // ctxMenuStrip
            // 
            this.ctxMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnExcludeFile});
            this.ctxMenuStrip.Name = "ctxMenuStrip";
            this.ctxMenuStrip.Size = new System.Drawing.Size(276, 26);
            this.ctxMenuStrip.Opening += new System.ComponentModel.CancelEventHandler(this.ctxMenuStrip_Opening);
            // 
            // btnExcludeFile
            // 
            this.btnExcludeFile.Image = ((System.Drawing.Image)(resources.GetObject("btnExcludeFile.Image")));
            this.btnExcludeFile.Name = "btnExcludeFile";
            this.btnExcludeFile.Size = new System.Drawing.Size(275, 22);
            this.btnExcludeFile.Text = "Exclude this file from future backups...";
            this.btnExcludeFile.Click += new System.EventHandler(this.btnExcludeFile_Click);
            // 
            // backgroundWorker1
            // 
            this.backgroundWorker1.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundWorker1_DoWork);
            this.backgroundWorker1.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.backgroundWorker1_RunWorkerCompleted);
            // 
            // DashboardChangesControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "DashboardChangesControl";
            this.Controls.SetChildIndex(this.pnlHeader, 0);
            this.Controls.SetChildIndex(this.pnlFooter, 0);
            this.Controls.SetChildIndex(this.lstSummary, 0);
            this.pnlHeader.ResumeLayout(false);
            this.pnlFooter.ResumeLayout(false);
            this.pnlFooter.PerformLayout();
            this.pnlTitle.ResumeLayout(false);
            this.pnlTitle.PerformLayout();
            this.ctxMenuStrip.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="DashboardChangesControl" /> class.
        /// </summary>
        public DashboardChangesControl()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Loads the details.
        /// </summary>
        /// <param name="Poll">if set to <c>true</c> Poll Storage.</param>
        /// <returns>
        /// False if no changes available otherwise true
        /// </returns>
        public override bool LoadDetails(bool Poll)
        {
            maxItems = GetMaxItemsCount();
            if (!backgroundWorker1.IsBusy)
            {
                backgroundWorker1.RunWorkerAsync(Poll);
            }

            return true;
        }

        /// <summary>
        /// Adds the change.
        /// </summary>
        /// <param name="ModuleName">Name of the module.</param>
        /// <param name="PendingBackup">if set to <c>true</c> [pending backup].</param>
        /// <param name="TimeStamp">The time stamp.</param>
        /// <param name="Action">The action.</param>
        /// <param name="FileName">Name of the file.</param>
        /// <param name="Folder">if set to <c>true</c> [folder].</param>
        /// <param name="Path">The path.</param>
        public void AddChange(String ModuleName, Boolean PendingBackup, DateTime TimeStamp, String Action, String FileName, Boolean Folder, String Path, out bool specFolder)
        {
            specFolder = false;

            string sDesc = "";
            if (FileName.EndsWith("\\"))
            {
                FileName = FileName.Substring(0, FileName.LastIndexOf("\\"));
            }

            FileName = FileName.Substring(FileName.LastIndexOf("\\") + 1);

            string myDate = "";
            if (TimeStamp == DateTime.MinValue)
            {
                myDate = "Unknown";
            }
            else if (TimeStamp.Date == DateTime.Today)
            {
                myDate = "Today";
            }
            else if (TimeStamp.Date == DateTime.Today.AddDays(-1))
            {
                myDate = "Yesterday";
            }
            else if (TimeStamp.Date == DateTime.Today.AddDays(-2))
            {
                myDate = "2 Days Ago";
            }
            else if (TimeStamp.Date == DateTime.Today.AddDays(-3))
            {
                myDate = "3 Days Ago";
            }
            else
            {
                myDate = TimeStamp.ToLongDateString();
            }

            if (TimeStamp == DateTime.MinValue)
            {
                sDesc = string.Format("You {2} the {0} '{1}'.", Folder ? "folder" : "file", FileName, Action.ToLower());
            }
            else
            {
                sDesc = string.Format("{3} at {4}: You {2} the {0} '{1}'.",
                    Folder ? "folder" : "file", FileName, Action.ToLower(), myDate, TimeStamp.ToShortTimeString());
            }
            ListViewItem itemToAdd = this.lstSummary.Items.Add(sDesc, 0);
            itemToAdd.Tag = Path;
            itemToAdd.UseItemStyleForSubItems = false;
            itemToAdd.ToolTipText = sDesc;
            if (ModuleName != "Main Module" && ModuleName != "")
            {
                System.Windows.Forms.ListViewItem.ListViewSubItem subItem = itemToAdd.SubItems.Add(ModuleName);
                subItem.ForeColor = Color.SteelBlue;
                specFolder = true;
            }
            else
            {
                System.Windows.Forms.ListViewItem.ListViewSubItem subItem = itemToAdd.SubItems.Add("");
                subItem.ForeColor = Color.SteelBlue;
                itemToAdd.UseItemStyleForSubItems = false;
            }

            // Set the icon
            switch (Action.ToLower())
            {
                case "created":
                    itemToAdd.ImageIndex = 0;
                    break;

                case "changed":
                case "renamed":
                    itemToAdd.ImageIndex = 1;
                    break;

                case "deleted":
                    itemToAdd.ImageIndex = 2;
                    break;
            }
        }

        private void lstSummary_Click(object sender, EventArgs e)
        {
            if (this.lstSummary.SelectedItems.Count == 1 && this.lstSummary.SelectedItems[0].ImageIndex == 3)
            {
                UISystemController.Menu.FireReportButton(false, true, false);
            }
            else if (this.lstSummary.SelectedItems.Count == 1 && this.lstSummary.SelectedItems[0].ImageIndex == 4)
            {
                showHiddenTemporaryFiles = true;

                // Reload the changes
                LoadDetails(false);
            }
        }

        private void btnExcludeFile_Click(object sender, EventArgs e)
        {
            try
            {
                if (this.lstSummary.SelectedItems.Count == 1 && this.lstSummary.SelectedItems[0].Tag != null)
                {
                    UICommon.FileExcludeManager.ExcludeFile(this, this.lstSummary.SelectedItems[0].Tag.ToString());
                }
            }
            catch(Exception ex)
            {
                UICommon.UILogProvider.WriteToLog("Unable to add exclude ERROR: " + ex.Message);
            }
        }

        private void ctxMenuStrip_Opening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (this.lstSummary.SelectedItems.Count == 1 && this.lstSummary.SelectedItems[0].Tag != null)
            {
                // only allow files to be excluded
                string FileSessionPath = this.lstSummary.SelectedItems[0].Tag.ToString();
                string FileSessionExtension = System.IO.Path.GetExtension(FileSessionPath);
                if (FileSessionExtension != "")
                {
                    return;
                }
            }
            e.Cancel = true;
        }

        private void backgroundWorker1_DoWork(object sender, DoWorkEventArgs e)
        {
			e.Result = true;

            try
            {
                // Force a poll to storage
                if (e.Argument != null && e.Argument is bool && (bool)e.Argument) 
                {
                    SystemController.SystemController.Instance.PollStatus();
                }

                changesList.Clear();
                totalChanges = 0;
                hiddenTemporyFilesCount = 0;

                // for each module
                foreach (Wormhole.Common.XMLModule Module in SystemController.SystemController.Instance.GetModuleList())
                {
                    Wormhole.Common.XMLLog theList = new Wormhole.Common.XMLLog();
                    int nTotalChanges;

                    if (SystemController.SystemController.Instance.GetUniqueNewChanges(Module.ModuleName, 50, out nTotalChanges, ref theList) == Wormhole.Common.Definitions.ReturnResult.RETURN_FALSE)
                    {
                        e.Result = false;
                        return;
                    }
                    totalChanges += theList.LogEntries.Count;

                    foreach (Wormhole.Common.XMLLogEntry change in theList.LogEntries)
                    {
                        bool bSkip = false;
                        if (!showHiddenTemporaryFiles) 
                        {
                            // Remove any hidden or temporary (Office ~) files
                            string PathToCheck = change.FileName;
                            string FileName = PathToCheck;

                            if (FileName.EndsWith("\\"))
                            {
                                FileName = FileName.Substring(0, FileName.LastIndexOf("\\"));
                            }

                            FileName = FileName.Substring(FileName.LastIndexOf("\\") + 1);

                            try
                            {
                                if (System.IO.File.Exists(PathToCheck) && (System.IO.File.GetAttributes(PathToCheck) & System.IO.FileAttributes.Hidden) == System.IO.FileAttributes.Hidden)
                                {
                                    hiddenTemporyFilesCount++;
                                    bSkip = true;
                                }
                            }
                            catch
                            {

                            }

                            try
                            {
                                // Check the regular expressions
                                foreach(Regex HiddenRegEx in UISystemController.HiddenFilesRegularExpressions)
                                {
                                    if (!bSkip && HiddenRegEx.IsMatch(FileName))
                                    {
                                        hiddenTemporyFilesCount++;
                                        bSkip = true;
                                    }
                                }
                            }
                            catch
                            {

                            }
                        }

                        if (!bSkip) 
                        {
                            change.ModuleName = Module.ModuleName;
                            this.changesList.Add(change);
                        }
                    }
                }

                // Sort the list
                this.changesList.Sort();
                
                // chop to size
                int nGuard = 0;
                if (changesList.Count > this.maxItems)
                {
                    for (int nExcess = changesList.Count - this.maxItems; nGuard < nExcess; ++nGuard)
                    {
                        if (changesList.Count > 0)
                        {
                            changesList.RemoveAt(changesList.Count - 1);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                e.Result = false;
                Wormhole.UICommon.UILogProvider.WriteToLog("DashboardChangesControl - Load - EXCEPTION: " + ex.Message);   
            }
        }

        private void backgroundWorker1_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                if (e.Result != null && e.Result is bool && (bool)e.Result)
                {
                    this.lstSummary.Items.Clear();

                    //now add the items to the control as we need it
                    bool specialFolders = false;
                    bool resized = false;
                    foreach (Wormhole.Common.XMLLogEntry change in changesList)
                    {
                        try
                        {
                            Boolean bIsFolder = false;
                            if (change.FileName.EndsWith("\\") || change.Renamed.EndsWith("\\"))
                            {
                                bIsFolder = true;
                            }

                            this.AddChange(change.ModuleName, true, change.DateTime, change.ChangeType, change.FileName, bIsFolder, change.FileName, out resized);

                            if (resized)
                            {
                                specialFolders = true;
                            }
                        }
                        catch (Exception ex)
                        {
                            Wormhole.UICommon.UILogProvider.WriteToLog("ChangesControl - Cannot list change entry - Exception: " + ex.Message);
                        }
                    }

                    // see if there are hidden files
                    if (this.hiddenTemporyFilesCount > 0)
                    {
                        ListViewItem hiddenChanges = this.lstSummary.Items.Add(string.Format((this.hiddenTemporyFilesCount == 1) ? "+ {0} hidden event..." :
                            "+ {0} hidden events...", this.hiddenTemporyFilesCount), 4);
                        hiddenChanges.ForeColor = Color.SteelBlue;
                        hiddenChanges.Font = new Font(hiddenChanges.Font, FontStyle.Italic | FontStyle.Underline);
                        hiddenChanges.UseItemStyleForSubItems = false;
                    }

                    if (this.totalChanges - this.hiddenTemporyFilesCount > this.lstSummary.Items.Count - (hiddenTemporyFilesCount > 0 ? 1 : 0))
                    {
                        int nMore = (this.totalChanges - this.hiddenTemporyFilesCount) - (this.lstSummary.Items.Count - (hiddenTemporyFilesCount > 0 ? 1 : 0));
                        ListViewItem previousChanges = this.lstSummary.Items.Add(string.Format((nMore == 1) ? "+ {0} previous change..." :
                            "+ {0} previous changes...", nMore), 3);
                        previousChanges.ForeColor = Color.SteelBlue;
                        previousChanges.Font = new Font(previousChanges.Font, FontStyle.Italic | FontStyle.Underline);
                        previousChanges.UseItemStyleForSubItems = false;
                    }

                    this.SetAlernativeBackColor();

                    if (specialFolders)
                    {
                        this.lstSummary.Columns[1].DisplayIndex = 0;
                        this.lstSummary.AutoResizeColumn(1, ColumnHeaderAutoResizeStyle.ColumnContent);
                    }
                    else
                    {
                        foreach (ListViewItem item in this.lstSummary.Items)
                        {
                            item.IndentCount = 1;
                        }
                    }

                    // Must turn off according to microsoft
                    this.lstSummary.Scrollable = false;
                }
            }
            catch (Exception ex)
            {
                Wormhole.UICommon.UILogProvider.WriteToLog("DashboardChangesControl - Load - EXCEPTION: " + ex.Message);   
            }
 
        }
    }
}
