/*
 * Shows the folders in the backup plan in a grouped list and offers actions for each folder from a
 * context menu. LoadModules rebuilds the list from the system controller's module list, schedule
 * permissions and dead special folders. It also refills two dictionaries keyed by folder path,
 * which the menu handlers use to map a selected item back to its module and include. Each item's
 * Tag holds its path, and its ImageIndex also carries state: 6 marks a removed special folder and
 * 7 a paused one. ctxMain_Opening uses those values and IndentCount to decide which menu entries
 * appear. Handlers that change the plan or its permissions reload the list through LoadModules,
 * and so does a backup-schedule change raised by UISystemController.
 */
using System;
using System.Collections.Generic;
using System.Management;
using System.Windows.Forms;
using System.Drawing;

using System.IO;
using System.Diagnostics;


using Wormhole.Common;
using Wormhole.SystemController;
using Wormhole.UICommon;

namespace Wormhole.Manager.ControlPanel
{
    /// <summary>
    /// Designer-built control: a title bar docked at the top, then a filling panel that holds
    /// lstFolders next to a 16-pixel-wide listView1 docked on its left edge.
    /// </summary>
    public class BackupFoldersReviewPanel : System.Windows.Forms.UserControl
    {
        private Font font_Path = new Font("Arial", 7);
        
        private System.Windows.Forms.Panel pnlTitle;
        private System.Windows.Forms.Label lblTitle;
        private System.Windows.Forms.ListView lstFolders;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.ColumnHeader colName;
        
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Raised with the selected item's path by the edit menu item, and with an empty string by
        /// lannotoSmallButton1_ButtonClicked; handlers get the panel as sender.
        /// </summary>
        public event OnEditModeClicked EditModeClicked;
        private System.Windows.Forms.ListView listView1;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private System.Windows.Forms.ContextMenuStrip ctxMain;
        private System.Windows.Forms.ToolStripMenuItem backupSpecialFolderNowToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem browseFolderInWindowsToolStripMenuItem;
        private System.Windows.Forms.ImageList imgIcons;
        private System.Windows.Forms.Timer tmrUpdateStatus;

        /// <summary>
        /// Maps an include path (the same string stored in a top-level item's Tag) to the module,
        /// the include and the icon chosen for it. Menu handlers look the selected Tag up here, and
        /// a missing key leads to their "unable to" message. When two includes share a path, only
        /// the first one seen is kept.
        /// </summary>
        private Dictionary<string, BackupFoldersReviewPanelFolderProperties> folderProperties = new Dictionary<string, BackupFoldersReviewPanelFolderProperties>();
        /// <summary>
        /// Maps the full directory path of every include that belongs to a module other than "Main
        /// Module" to that module; the first module seen wins for a duplicate path. LoadModules
        /// clears and refills it on every reload.
        /// </summary>
        private Dictionary<string, XMLModule> specialFolders = new Dictionary<string, XMLModule>();
        private System.Windows.Forms.ToolStripMenuItem removeFolderToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem restoreFolderToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator div2;
        private System.Windows.Forms.ToolStripMenuItem pathToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator div1;
        private System.Windows.Forms.ToolStripMenuItem exitFolderUsingAddRemoveFolderPanelToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator div3;
        private System.Windows.Forms.ToolStripMenuItem pauseBackupsForThisFolderToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem resumeBackupsForThisFolderToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem permanantlyDeleteBackupForThisFolderToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem changeSavedMappedNetworkDriveCredentialsToolStripMenuItem;
        /// <summary>
        /// The setter replaces the dictionary object itself, so the next LoadModules clears and
        /// refills whatever dictionary the caller assigned.
        /// </summary>
        public Dictionary<string, XMLModule> SpecialFolders
        {
            get { return specialFolders; }
            set { specialFolders = value; }
        }

        /// <summary>
        /// The list is not filled here; it stays empty until a caller invokes LoadModules or the
        /// schedule-changed event fires.
        /// </summary>
        public BackupFoldersReviewPanel()
        {
            InitializeComponent();

            // The handler is attached to a static event, so UISystemController holds a reference
            // to this panel through it.
            UISystemController.BackupScheduleChangedEvent += new EventHandler(UISystemController_BackupScheduleChangedEvent);
        }

        /// <summary>
        /// Reloads the list whenever the backup schedule changes; any exception from the reload is
        /// discarded, so a failed refresh does not reach the code that raised the event and leaves
        /// the list in whatever state the reload reached.
        /// </summary>
        private void UISystemController_BackupScheduleChangedEvent(object sender, EventArgs e)
        {
            try
            {
                this.LoadModules();
            }
            catch { }
        }

        /// <summary>
        /// Rebuilds the whole list from scratch. It adds one item for each include of each module,
        /// places it in the "Folders" group for "Main Module" or "Special Folders" otherwise, and
        /// marks paused modules. For an include that is the user profile folder, it also lists that
        /// folder's non-excluded subfolders indented beneath it. Removed special folders are
        /// appended last in their own group. The group names and icon indices used here must match
        /// those set in InitializeComponent.
        /// </summary>
        public void LoadModules()
        {
            // All three collections are cleared together, so every Tag in the rebuilt list
            // resolves against dictionaries built in the same pass.
            lstFolders.Items.Clear();
            specialFolders.Clear();
            folderProperties.Clear();

            // Fetched once per reload and reused for every include below.
            List<ScheduleSettings> schedules = SystemController.SystemController.Instance.GetSchedulePermissions();

            foreach (XMLModule module in SystemController.SystemController.Instance.GetModuleList())
            {
                Dictionary<string, XMLInclude> exceludeList = new Dictionary<string, XMLInclude>();

                // Resets for each module, so the AliceBlue shading alternates per include within a
                // module: the first include of every module is left unshaded, the second is
                // shaded, and so on. Subfolder items do not advance it.
                bool useAltColor = false;

                foreach (XMLInclude include in module.IncludeList)
                {
                    if (!exceludeList.ContainsKey(include.Path))
                    {
                        exceludeList.Add(include.Path, include);
                    }

                    DirectoryInfo dir = new DirectoryInfo(include.Path);

                    // Image 3 is the plain folder icon; the branches below may replace it with a
                    // more specific one.
                    ListViewItem folderItem = lstFolders.Items.Add(dir.Name, 3);
                    folderItem.ForeColor = Color.Black;
                    folderItem.Tag = include.Path;

                    //Establish Sub Item Colors
                    folderItem.UseItemStyleForSubItems = false;

                    if (useAltColor == true)
                    {
                        folderItem.BackColor = Color.AliceBlue;
                    }
                    
                    // The module name is compared as an exact string; only a module named "Main
                    // Module" lands in the "Folders" group.
                    if (module.ModuleName == "Main Module")
                    {
                        folderItem.Group = lstFolders.Groups["BackupFolders"];
                        folderItem.ForeColor = Color.Black;
                        
                        if (WhCopyUtilities.RemoveFinalSlashFromPath(dir.FullName) == Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop))
                        {
                            folderItem.ImageIndex = 0;
                        }
                        else if (WhCopyUtilities.RemoveFinalSlashFromPath(dir.FullName) == Environment.GetFolderPath(System.Environment.SpecialFolder.Personal))
                        {
                            folderItem.ImageIndex = 1;
                        }
                        else if (WhCopyUtilities.RemoveFinalSlashFromPath(dir.FullName) == Environment.GetFolderPath(System.Environment.SpecialFolder.MyPictures))
                        {
                            folderItem.ImageIndex = 4;
                        }
                        else if (WhCopyUtilities.RemoveFinalSlashFromPath(dir.FullName) == Environment.GetFolderPath(System.Environment.SpecialFolder.MyMusic))
                        {
                            folderItem.ImageIndex = 2;
                        }
                        else
                        {
                            folderItem.ImageIndex = 3;
                        }
                    }
                    else
                    {
                        folderItem.Group = lstFolders.Groups["SpecialFolders"];
                        // Special-folder items show the module's name rather than the directory
                        // name.
                        folderItem.Text = module.ModuleName;

                        // Keyed by the DirectoryInfo full path, which may differ in form from
                        // include.Path, the key used by folderProperties.
                        if (!specialFolders.ContainsKey(dir.FullName))
                        {
                            specialFolders.Add(dir.FullName, module);
                        }

                        folderItem.ForeColor = Color.SteelBlue;

                        // Image 5 is the star icon used for special folders.
                        folderItem.ImageIndex = 5;
                    }

                    if (!folderProperties.ContainsKey(include.Path))
                    {
                        BackupFoldersReviewPanelFolderProperties properties = new BackupFoldersReviewPanelFolderProperties();
                        properties.XmlModule = module;
                        properties.XmlInclude = include;
                        // Captured before the pause check below, so the stored index keeps the
                        // folder's normal icon even when the list shows the pause icon 7.
                        properties.ImageIndex = folderItem.ImageIndex;

                        folderProperties.Add(include.Path, properties);
                    }

                    useAltColor = !useAltColor;

                    //Are backups paused for this folder?
                    foreach (ScheduleSettings schedule in schedules)
                    {
                        // Only the first schedule whose name matches the module is considered. A
                        // module with no schedule entry is shown as active.
                        if (schedule.ModuleName == module.ModuleName)
                        {
                            // A module counts as paused if any one of the three permissions is
                            // off; for example, pausing sets only AllowAuto to false, and that
                            // alone is enough.
                            if (schedule.AllowAuto && schedule.AllowManual && schedule.AllowRestore)
                            {
                                //All good
                            }
                            else
                            {
                                // Image 7 is the state ctxMain_Opening reads to offer Resume
                                // instead of Pause, and the " (Paused)" suffix is added to
                                // whichever text the item already has.
                                folderItem.ImageIndex = 7;
                                folderItem.Text = folderItem.Text + " (Paused)";
                            }
                            break;
                        }
                    }

                    // Any failure here, such as a directory that cannot be read or an unset
                    // USERPROFILE (DirectoryInfo throws on null), is swallowed. It only skips the
                    // subfolder listing for this include, and the loop continues with the next
                    // one.
                    try
                    {
                        // Subfolders are expanded only when this include is exactly the user
                        // profile directory, so the user sees what a profile-wide include actually
                        // covers.
                        if (WhCopyUtilities.RemoveFinalSlashFromPath(dir.FullName) == new DirectoryInfo(Environment.GetEnvironmentVariable("USERPROFILE")).FullName)
                        {
                            DirectoryInfo[] subDirs = dir.GetDirectories();

                            foreach (DirectoryInfo subdir in subDirs)
                            {
                                if ((subdir.Attributes & FileAttributes.ReparsePoint) == 0
                                    || (subdir.Attributes & FileAttributes.Hidden) == 0
                                    || (subdir.Attributes & FileAttributes.System) == 0)
                                {
                                    bool isEx = false;

                                    // The trailing slash is added so the exclusion test sees the
                                    // subfolder in directory form; excluded subfolders are left
                                    // out of the list.
                                    if (WhCopyUtilities.ExcludeEntry(WhCopyUtilities.AddFinalSlashToPath(subdir.FullName), module.ExcludeList))
                                    {
                                        isEx = true;
                                    }

                                    if (!isEx)
                                    {
                                        // Subfolder items are display only: they are not added to
                                        // folderProperties, and their IndentCount of 1 makes
                                        // ctxMain_Opening cancel the menu for them.
                                        ListViewItem subFolderItem = lstFolders.Items.Add(subdir.Name, 3);
                                        subFolderItem.Group = folderItem.Group;
                                        subFolderItem.ForeColor = Color.DimGray;
                                        subFolderItem.Tag = subdir.FullName;
                                        subFolderItem.UseItemStyleForSubItems = false;
                                        subFolderItem.IndentCount = 1;

                                        // Same icon mapping as for top-level items, applied to the
                                        // subfolder's path with its final slash removed.
                                        if (WhCopyUtilities.RemoveFinalSlashFromPath(subdir.FullName) == Environment.GetFolderPath(Environment.SpecialFolder.Desktop))
                                        {
                                            subFolderItem.ImageIndex = 0;
                                        }
                                        else if (WhCopyUtilities.RemoveFinalSlashFromPath(subdir.FullName) == Environment.GetFolderPath(Environment.SpecialFolder.Personal))
                                        {
                                            subFolderItem.ImageIndex = 1;
                                        }
                                        else if (WhCopyUtilities.RemoveFinalSlashFromPath(subdir.FullName) == Environment.GetFolderPath(Environment.SpecialFolder.MyPictures))
                                        {
                                            subFolderItem.ImageIndex = 4;
                                        }
                                        else if (WhCopyUtilities.RemoveFinalSlashFromPath(subdir.FullName) == Environment.GetFolderPath(Environment.SpecialFolder.MyMusic))
                                        {
                                            subFolderItem.ImageIndex = 2;
                                        }
                                        else
                                        {
                                            subFolderItem.ImageIndex = 3;
                                        }
                                    }
                                }
                            }

                        }
                    }
                    catch { }
                }
            }

            // Removed special folders get the ghost icon 6 and their own group. That icon is what
            // both ctxMain_Opening and the permanent-delete handler use to recognise them.
            List<string> deadSpecialFolders = SystemController.SystemController.Instance.GetDeadSpecialFolders();

            foreach (string specialFolder in deadSpecialFolders)
            {
                // The label is taken from the path after its final slash is removed, so a trailing
                // separator does not leave the file-name lookup with an empty last segment.
                string lablel = WhCopyUtilities.PathGetFileName(WhCopyUtilities.RemoveFinalSlashFromPath(specialFolder));
                ListViewItem folderItem = lstFolders.Items.Add(lablel, 6);
                folderItem.ForeColor = Color.DimGray;
                // The raw path is stored as the Tag and later passed to the purge dialog.
                folderItem.Tag = specialFolder;
                folderItem.UseItemStyleForSubItems = false;
                folderItem.Group = lstFolders.Groups["RemovedSpecialFolders"];
            }

        }

        /// <summary>
        /// Raises EditModeClicked with an empty path, if anything is subscribed.
        /// </summary>
        private void lannotoSmallButton1_ButtonClicked(object sender, EventArgs e)
        {
            if (this.EditModeClicked != null)
            {
                this.EditModeClicked(this, "");
            }
        }

        /// <summary>
        /// Rebuilds the menu's visibility and enabled state every time it opens, because the items
        /// keep their settings between openings. It opens only for exactly one top-level item;
        /// removed special folders get just the delete entry, and every other item gets the full
        /// set, filtered by drive state, pause state, licence state and drive type.
        /// </summary>
        private void ctxMain_Opening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Indented subfolder items and empty selections fall to the else branch, which cancels
            // the menu.
            if (lstFolders.SelectedItems.Count == 1 && lstFolders.SelectedItems[0].IndentCount == 0)
            {
                // Icon 6 means a removed special folder, for which permanent deletion is the only
                // action offered.
                if (lstFolders.SelectedItems[0].ImageIndex == 6)
                {
                    pathToolStripMenuItem.Visible = false;
                    div1.Visible = false;
                    div2.Visible = false;
                    div3.Visible = false;

                    backupSpecialFolderNowToolStripMenuItem.Visible = false;
                    browseFolderInWindowsToolStripMenuItem.Visible = false;
                    removeFolderToolStripMenuItem.Visible = false;
                    restoreFolderToolStripMenuItem.Visible = false;
                    pauseBackupsForThisFolderToolStripMenuItem.Visible = false;
                    resumeBackupsForThisFolderToolStripMenuItem.Visible = false;
                    exitFolderUsingAddRemoveFolderPanelToolStripMenuItem.Visible = false;
                    changeSavedMappedNetworkDriveCredentialsToolStripMenuItem.Visible = false;

                    permanantlyDeleteBackupForThisFolderToolStripMenuItem.Visible = true;
                }
                else
                {
                    pathToolStripMenuItem.Visible = true;
                    div1.Visible = true;
                    div2.Visible = true;
                    div3.Visible = true;

                    backupSpecialFolderNowToolStripMenuItem.Visible = true;
                    browseFolderInWindowsToolStripMenuItem.Visible = true;
                    removeFolderToolStripMenuItem.Visible = true;
                    restoreFolderToolStripMenuItem.Visible = true;
                    pauseBackupsForThisFolderToolStripMenuItem.Visible = true;
                    resumeBackupsForThisFolderToolStripMenuItem.Visible = true;
                    exitFolderUsingAddRemoveFolderPanelToolStripMenuItem.Visible = true;
                    // The credentials entry starts hidden on each opening and is shown only after
                    // the network-drive match below succeeds.
                    changeSavedMappedNetworkDriveCredentialsToolStripMenuItem.Visible = false;

                    // Re-enabled here before the checks below, so a state that disabled these
                    // items on an earlier opening does not carry over.
                    backupSpecialFolderNowToolStripMenuItem.Enabled = true;
                    restoreFolderToolStripMenuItem.Enabled = true;
                    permanantlyDeleteBackupForThisFolderToolStripMenuItem.Visible = false;

                    // The first, disabled menu entry simply shows the selected folder's full path.
                    if (lstFolders.SelectedItems[0].Tag != null)
                    {
                        pathToolStripMenuItem.Text = lstFolders.SelectedItems[0].Tag.ToString();
                    }
                    else
                    {
                        pathToolStripMenuItem.Text = "";
                    }

                    MessageEventArgs errorMessage = null;

                    // Backup and restore are blocked while any module is working or while the
                    // chosen drive is not connected; the out message is fetched but not shown.
                    if (SystemController.SystemController.Instance.IsAnyModuleBusy() || !SystemController.SystemController.Instance.IsChosenDriveConnected(out errorMessage))
                    {
                        backupSpecialFolderNowToolStripMenuItem.Enabled = false;

                        restoreFolderToolStripMenuItem.Enabled = false;
                    }

                    // Icon 7 marks a paused folder, so the menu swaps Pause for Resume.
                    if (lstFolders.SelectedItems[0].ImageIndex == 7)
                    {
                        pauseBackupsForThisFolderToolStripMenuItem.Visible = false;
                        resumeBackupsForThisFolderToolStripMenuItem.Visible = true;

                        // For a paused folder, a Regular edition with zero evaluation days left
                        // also loses backup and restore.
                        if ((int)UISystemController.VersionType == (int)Definitions.Version.Regular && UISystemController.EvaluationDaysLeft == 0)
                        {
                            backupSpecialFolderNowToolStripMenuItem.Enabled = false;

                            restoreFolderToolStripMenuItem.Enabled = false;
                        }
                    }
                    else
                    {
                        pauseBackupsForThisFolderToolStripMenuItem.Visible = true;
                        resumeBackupsForThisFolderToolStripMenuItem.Visible = false;
                    }

                    // The same licence test disables Resume and the edit entry for any folder,
                    // paused or not.
                    if ((int)UISystemController.VersionType == (int)Definitions.Version.Regular && UISystemController.EvaluationDaysLeft == 0)
                    {
                        resumeBackupsForThisFolderToolStripMenuItem.Enabled = false;
                        exitFolderUsingAddRemoveFolderPanelToolStripMenuItem.Enabled = false;
                    }
                    else
                    {
                        resumeBackupsForThisFolderToolStripMenuItem.Enabled = true;
                        exitFolderUsingAddRemoveFolderPanelToolStripMenuItem.Enabled = true;
                    }


                    //Can we change it's credintials.
                    if (lstFolders.SelectedItems[0].Tag != null && lstFolders.SelectedItems[0].Tag.ToString().Length > 2)
                    {
                        string devId = lstFolders.SelectedItems[0].Tag.ToString().Substring(0, 2);
                        List<LogicalDrive> logicalDrives = new List<LogicalDrive>();
                        SystemController.SystemController.Instance.ListLogicalDrives(ref logicalDrives);

                        List<LogicalDrive> verifiedDrives = new List<LogicalDrive>();

                        // Drives are copied one by one. If enumerating the returned list throws,
                        // the error is logged and the drives copied so far are still checked
                        // below.
                        try
                        {
                            foreach (LogicalDrive drive in logicalDrives)
                            {
                                verifiedDrives.Add(drive);
                            }
                        }
                        catch (Exception ex)
                        {
                            UILogProvider.WriteToLog("Error enumerating logical drives. ERROR: " + ex.Message);
                        }

                        foreach (LogicalDrive drive in verifiedDrives)
                        {
                            // The entry is shown only when the folder's drive prefix equals the
                            // DeviceID of a drive whose type is "NETWORK DRIVE", compared without
                            // regard to case.
                            if (drive.DriveType.Equals("NETWORK DRIVE", StringComparison.OrdinalIgnoreCase) && drive.DeviceID == devId)
                            {
                                changeSavedMappedNetworkDriveCredentialsToolStripMenuItem.Visible = true;
                                break;
                            }
                        }

                    }
                }
            }
            else
            {
                // Cancelling suppresses the menu entirely for no selection or for indented
                // subfolder items.
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Starts an immediate backup of the selected folder's module after CheckModuleLogic
        /// approves a "StartSnapshot" for it. If the check refuses, nothing is shown. A start that
        /// does not return TRUE shows the returned message in a dialog, and a path missing from
        /// folderProperties gets a generic message box.
        /// </summary>
        private void backupSpecialFolderNowToolStripMenuItem_Click(object sender, EventArgs e)
        {
            
            if (lstFolders.SelectedItems.Count == 1)
            {
                // Every item created by LoadModules has a Tag, so ToString is called without a
                // null check.
                string tag = lstFolders.SelectedItems[0].Tag.ToString();

                if (folderProperties.ContainsKey(tag))
                {
                    XMLModule module = folderProperties[tag].XmlModule;

                    string snapType = module.ModuleName;

                    if (snapType != "")
                    {
                        if (module.ModuleName == snapType)
                        {
                            int errorCode = 0;

                            if (SystemController.SystemController.Instance.CheckModuleLogic("StartSnapshot", snapType, out errorCode))
                            {
                                MessageEventArgs retMessage = null;

                                // The true argument is passed through to StartSnapshot unchanged;
                                // any result other than TRUE counts as a failure here.
                                if (SystemController.SystemController.Instance.StartSnapshot(snapType, true, out retMessage) != Definitions.ReturnResult.TRUE)
                                {
                                    frmWhDialogBox dialog = new frmWhDialogBox(retMessage);
                                    dialog.ShowDialog(this);
                                    dialog.Dispose();
                                }
                                else
                                {
                                    return;
                                }
                            }
                        }
                    }
                }
                else
                {
                    MessageBox.Show(this, ProductBrandManager.ProductName + " is unable to start a backup for the selected folder.", "Unable to start a backup");
                }
            }

        }

        /// <summary>
        /// Hands the folder path to Process.Start, which opens it in the shell; any exception, such
        /// as a missing or inaccessible folder, is turned into a message box.
        /// </summary>
        private void browseFolderInWindowsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (lstFolders.SelectedItems.Count == 1)
            {
                try
                {
                    System.Diagnostics.Process.Start(lstFolders.SelectedItems[0].Tag.ToString());
                }
                catch
                {
                    MessageBox.Show(this, "Please ensure that you have access to the selected folder and that it still exists.", "Cannot browse selected folder");
                }
                
                
            }
        }

        private void tmrUpdateStatus_Tick(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Restores the latest backup of the selected folder. It asks the system controller for the
        /// backed-up source path and latest path, then lets the user confirm or change the
        /// destination in frmWhRestoreDialogBox. On OK it submits one restore parameter for the
        /// whole folder. Only a FALSE result from RestoreModule shows an error dialog.
        /// </summary>
        private void restoreFolderToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (lstFolders.SelectedItems.Count == 1)
            {
                string tag = lstFolders.SelectedItems[0].Tag.ToString();

                if (folderProperties.ContainsKey(tag))
                {
                    XMLModule module = folderProperties[tag].XmlModule;

                    XMLInclude include = folderProperties[tag].XmlInclude;

                    string snapType = module.ModuleName;

                    if (snapType != "")
                    {
                        string latestPath = "";
                        string srcPath = "";

                        // Passed to the restore dialog as an empty string; no date is chosen here.
                        string restoreDateTime = "";

                        // latestPath comes back through the out parameter; the false argument is
                        // passed through unchanged.
                        srcPath = SystemController.SystemController.Instance.ConvertPathForRestore(include, snapType, false, out latestPath);

                        XMLRestoreParameters restoreParam = new XMLRestoreParameters();
                        List<XMLRestoreParameters> restoreParams = new List<XMLRestoreParameters>();


                        // IsFile is false because the whole folder is restored, and the restore
                        // target defaults to the folder's original path.
                        restoreParam.IsFile = false;
                        restoreParam.LatestPath = latestPath;
                        restoreParam.RestorePath = include.Path;
                        restoreParam.SourcePath = srcPath;


                        frmWhRestoreDialogBox dialog = new frmWhRestoreDialogBox(restoreParam.SourcePath, restoreParam.RestorePath, restoreDateTime);

                        if (dialog.ShowDialog(this) == DialogResult.OK)
                        {
                            // The dialog's destination overrides the default set above, and its
                            // clean-restore and overwrite choices are copied onto the parameter.
                            restoreParam.RestorePath = dialog.DestinationPath;
                            restoreParam.CleanRestore = dialog.CleanRestore;
                            restoreParam.OverWrite = dialog.Overwrite;

                            restoreParams.Add(restoreParam);

                            MessageEventArgs retMessage = null;

                            if (SystemController.SystemController.Instance.RestoreModule(snapType, restoreParams, out retMessage) == Definitions.ReturnResult.FALSE)
                            {
                                frmWhDialogBox error = new frmWhDialogBox(retMessage);
                                error.ShowDialog(this);
                                error.Dispose();
                            }

                        }
                    }
                }
                else
                {
                    MessageBox.Show(this, ProductBrandManager.ProductName + " is unable to restore the selected folder.", "Unable to restore folder");
                }

            }
        }

        /// <summary>
        /// Removes the selected folder from the plan. A special-folder module is confirmed through
        /// frmRemoveSpecialFolder, has its log cleaned and is removed entirely. An include of "Main
        /// Module" is removed only if the module has more than one include, after an OK/Cancel
        /// prompt that defaults to Cancel. Any other module, or a path missing from
        /// folderProperties, gets an "unable" message.
        /// </summary>
        private void removeFolderToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (lstFolders.SelectedItems.Count == 1)
            {
                string tag = lstFolders.SelectedItems[0].Tag.ToString();

                if (folderProperties.ContainsKey(tag))
                {
                    XMLModule module = folderProperties[tag].XmlModule;

                    XMLInclude include = folderProperties[tag].XmlInclude;

                    string snapType = module.ModuleName;

                    if (snapType != "")
                    {
                        if (module.SpecialFolder)
                        {
                            System.Windows.Forms.DialogResult result = System.Windows.Forms.DialogResult.Cancel;

                            Wormhole.Manager.Common.Controls.frmRemoveSpecialFolder ffDialog = new Wormhole.Manager.Common.Controls.frmRemoveSpecialFolder(tag, snapType);
                            result = ffDialog.ShowDialog(this);

                            if (result == System.Windows.Forms.DialogResult.OK)
                            {
                                MessageEventArgs cleanMessage = null;

                                //Clean out the log file.
                                if (SystemController.SystemController.Instance.CleanLogFile(module.ModuleName, false, out cleanMessage) == Definitions.ReturnResult.FALSE)
                                {
                                    Console.WriteLine("Cannot clean module log file: " + module.ModuleName);
                                }


                                MessageEventArgs retMessage = null;

                                // On failure the dialog is shown and the method returns without
                                // reloading, so the list still shows the folder.
                                if (SystemController.SystemController.Instance.RemoveModule(module.ModuleName, true, out retMessage) == Definitions.ReturnResult.FALSE)
                                {
                                    frmWhDialogBox dialog = new frmWhDialogBox(retMessage);
                                    dialog.ShowDialog(this);
                                    dialog.Dispose();
                                    return;
                                }

                                LoadModules();
                            }

                        }
                        else if (snapType == "Main Module")
                        {
                            // The last remaining include of "Main Module" cannot be removed; for
                            // example, with a single include the user gets the explanation below
                            // instead.
                            if (module.IncludeList.Count > 1)
                            {
                                DialogResult dlgResult = MessageBox.Show(this,
                                "Removing this folder from your Backup Plan, will cause it to be excluded from future Backups.  Previously backed up versions of this folder will not be deleted.",
                                "Are you sure you would like to remove this folder?",
                                MessageBoxButtons.OKCancel,
                                MessageBoxIcon.Exclamation,
                                MessageBoxDefaultButton.Button2);

                                if (dlgResult == System.Windows.Forms.DialogResult.OK)
                                {
                                    // The include is removed from the module object before the
                                    // save, so ModifyModuleDetails receives the shortened list.
                                    module.IncludeList.Remove(include);

                                    MessageEventArgs retMessage = null;

                                    if (SystemController.SystemController.Instance.ModifyModuleDetails(ref module, true, out retMessage) == Definitions.ReturnResult.FALSE)
                                    {
                                        frmWhDialogBox dialog = new frmWhDialogBox(retMessage);
                                        dialog.ShowDialog(this);
                                        dialog.Dispose();
                                    }
                                    else
                                    {
                                        LoadModules();
                                    }
                                }

                            }
                            else
                            {
                                MessageBox.Show(this, "You must have at least one normal folder besides your special folders.  Currently this folder is your only normal folder, and therefore cannot be deleted.", "Cannot remove your last normal folder from your Backup Plan.");
                                return;
                            }
                        }
                        else
                        {
                            MessageBox.Show(this, ProductBrandManager.ProductName + " is unable to remove the selected folder from your Backup Plan.", "Unable to remove folder");
                            return;
                        }
                    }
                }
                else
                {
                    MessageBox.Show(this, ProductBrandManager.ProductName + " is unable to remove the selected folder from your Backup Plan.", "Unable to remove folder");
                }

            }
        }

        /// <summary>
        /// Passes the selected folder's path to EditModeClicked subscribers, who handle the
        /// editing; nothing else happens here.
        /// </summary>
        private void exitFolderUsingAddRemoveFolderPanelToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (lstFolders.SelectedItems.Count == 1)
            {
                string tag = lstFolders.SelectedItems[0].Tag.ToString();

                if (this.EditModeClicked != null)
                {
                    this.EditModeClicked(this, tag);
                }
            }
        }

        /// <summary>
        /// Pauses automatic backups for the selected folder's module. It starts from default
        /// permissions (all allowed, not persistent) and replaces them with the first stored
        /// schedule for the module, if there is one. It then writes a persistent setting that turns
        /// AllowAuto off and keeps the stored manual and restore flags.
        /// </summary>
        private void pauseBackupsForThisFolderToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (lstFolders.SelectedItems.Count == 1)
            {
                string tag = lstFolders.SelectedItems[0].Tag.ToString();

                if (folderProperties.ContainsKey(tag))
                {
                    XMLModule module = folderProperties[tag].XmlModule;

                    XMLInclude include = folderProperties[tag].XmlInclude;

                    string snapType = module.ModuleName;

                    if (snapType != "")
                    {
                        MessageEventArgs retMessage = null;

                        ScheduleSettings settingsOld = new ScheduleSettings();

                        //Ensure that we have the default settings.
                        settingsOld.AllowAuto = true;
                        settingsOld.AllowManual = true;
                        settingsOld.AllowRestore = true;
                        settingsOld.ModuleName = snapType;
                        settingsOld.Persistent = false;

                        List<ScheduleSettings> schedules = SystemController.SystemController.Instance.GetSchedulePermissions();

                        foreach (ScheduleSettings schedule in schedules)
                        {
                            if (schedule.ModuleName == snapType)
                            {
                                settingsOld = schedule;
                                break;
                            }
                        }

                        // For example, stored {Auto true, Manual true, Restore true} becomes
                        // {false, true, true}. On reload, LoadModules sees AllowAuto off and shows
                        // the pause icon and suffix.
                        ScheduleSettings settings = new ScheduleSettings();
                        settings.AllowAuto = false;
                        settings.AllowManual = settingsOld.AllowManual;
                        settings.AllowRestore = settingsOld.AllowRestore;
                        settings.ModuleName = snapType;
                        settings.Persistent = true;

                        // A failed update shows the returned message and skips the reload, so the
                        // list keeps its previous state.
                        if (SystemController.SystemController.Instance.UpdatePermissions(settings, out retMessage) == Definitions.ReturnResult.FALSE)
                        {
                            frmWhDialogBox dialog = new frmWhDialogBox(retMessage);
                            dialog.ShowDialog(this);
                            dialog.Dispose();
                            return;
                        }

                        //Update UI
                        this.LoadModules();

                    }
                }
                else
                {
                    MessageBox.Show(this, ProductBrandManager.ProductName + " is unable to pause the selected folder.", "Unable to pause folder");
                }

            }
        }

        /// <summary>
        /// Resumes the selected folder's module by writing a persistent setting that allows
        /// automatic, manual and restore operations. With all three flags on, the next LoadModules
        /// no longer marks the module as paused.
        /// </summary>
        private void resumeBackupsForThisFolderToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (lstFolders.SelectedItems.Count == 1)
            {
                string tag = lstFolders.SelectedItems[0].Tag.ToString();

                if (folderProperties.ContainsKey(tag))
                {
                    XMLModule module = folderProperties[tag].XmlModule;

                    XMLInclude include = folderProperties[tag].XmlInclude;

                    string snapType = module.ModuleName;

                    if (snapType != "")
                    {
                        MessageEventArgs retMessage = null;

                        ScheduleSettings settingsOld = new ScheduleSettings();

                        //Ensure that we have the default settings.
                        settingsOld.AllowAuto = true;
                        settingsOld.AllowManual = true;
                        settingsOld.AllowRestore = true;
                        settingsOld.ModuleName = snapType;
                        settingsOld.Persistent = false;

                        List<ScheduleSettings> schedules = SystemController.SystemController.Instance.GetSchedulePermissions();

                        foreach (ScheduleSettings schedule in schedules)
                        {
                            if (schedule.ModuleName == snapType)
                            {
                                settingsOld = schedule;
                                break;
                            }
                        }

                        // All three flags are set to true outright, so a module that was paused in
                        // any way becomes fully allowed.
                        ScheduleSettings settings = new ScheduleSettings();
                        settings.AllowAuto = true;
                        settings.AllowManual = true;
                        settings.AllowRestore = true;
                        settings.ModuleName = snapType;
                        settings.Persistent = true;

                        if (SystemController.SystemController.Instance.UpdatePermissions(settings, out retMessage) == Definitions.ReturnResult.FALSE)
                        {
                            frmWhDialogBox dialog = new frmWhDialogBox(retMessage);
                            dialog.ShowDialog(this);
                            dialog.Dispose();
                            return;
                        }

                        //Update UI
                        this.LoadModules();

                    }
                }
                else
                {
                    MessageBox.Show(this, ProductBrandManager.ProductName + " is unable to resume the selected folder.", "Unable to resume folder");
                }

            }
        }

        /// <summary>
        /// Permanently deletes the stored backup of a removed special folder, recognised by icon 6,
        /// after an OK/Cancel warning that names the path. The deletion runs in
        /// frmWhPurgeDeletedSpecialFolderDialogBox, and the list is reloaded after that dialog
        /// closes, whatever its result.
        /// </summary>
        private void permanantlyDeleteBackupForThisFolderToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (lstFolders.SelectedItems.Count == 1 && lstFolders.SelectedItems[0].ImageIndex == 6)
            {
                string tag = lstFolders.SelectedItems[0].Tag.ToString();

                DialogResult result = MessageBox.Show(this,
                "Deleting the backup for this folder on your Backup Drive is permanent and cannot be reversed.  You will be deleting the folder: " + tag,
                "Are you sure you would like to delete the backup for this folder?",
                MessageBoxButtons.OKCancel,
                MessageBoxIcon.Exclamation);

                if (result == System.Windows.Forms.DialogResult.OK)
                {
                    frmWhPurgeDeletedSpecialFolderDialogBox dialog = new frmWhPurgeDeletedSpecialFolderDialogBox(tag);
                    dialog.ShowDialog(this);
                    dialog.Dispose();

                    //Update UI
                    this.LoadModules();
                }
            }
        }

        /// <summary>
        /// Lets the user set the saved credentials for the mapped network drive that holds the
        /// selected folder. The drive is found by the folder's two-character prefix, as in
        /// ctxMain_Opening. The cached entry for that drive and its UNC path is loaded from
        /// MappedDrives.dat in the master path and used to prefill the user name. On OK, a new
        /// entry with the entered user name and the password passed through EncryptPassword is
        /// written back to the file.
        /// </summary>
        private void changeSavedMappedNetworkDriveCredentialsToolStripMenuItem_Click(object sender, EventArgs e)
        {

            // Checks Count > 0 rather than exactly one, but MultiSelect is off, so at most one
            // item can be selected.
            if (lstFolders.SelectedItems.Count > 0
                && lstFolders.SelectedItems[0].Tag != null
                && lstFolders.SelectedItems[0].Tag.ToString().Length > 2)
            {


                string devId = lstFolders.SelectedItems[0].Tag.ToString().Substring(0, 2);

                List<LogicalDrive> logicalDrives = new List<LogicalDrive>();
                SystemController.SystemController.Instance.ListLogicalDrives(ref logicalDrives);

                List<LogicalDrive> verifiedDrives = new List<LogicalDrive>();

                try
                {
                    foreach (LogicalDrive drive in logicalDrives)
                    {
                        verifiedDrives.Add(drive);
                    }
                }
                catch (Exception ex)
                {
                    UILogProvider.WriteToLog("Error enumerating logical drives. ERROR: " + ex.Message);
                }

                foreach (LogicalDrive drive in verifiedDrives)
                {
                    if (drive.DriveType.Equals("NETWORK DRIVE", StringComparison.OrdinalIgnoreCase) && drive.DeviceID == devId)
                    {
                        //Remove first.
                        string filePath = System.IO.Path.Combine(XMLMasterFile.GetMasterPath(), "MappedDrives.dat");
                        XMLMappedDrives mappedDrivesCache = new XMLMappedDrives();

                        // A missing file or one that fails to deserialize leaves an empty cache,
                        // so the dialog opens without a prefilled user name.
                        if (System.IO.File.Exists(filePath))
                        {
                            try
                            {
                                mappedDrivesCache = XMLMappedDrives.Deserialize(filePath);
                            }
                            catch (Exception ex)
                            {
                                UILogProvider.WriteToLog("Cannot load mapped drive cache.  ERROR: " + ex.Message);
                            }
                        }

                        // The cached entry must match both the drive letter and its current UNC
                        // path; an entry saved for a different share on the same letter is not
                        // reused.
                        string unc = Wormhole.Common.Hardware.Pathing.GetUNCPath(drive);

                        XMLMappedDrivesEntry user = null;

                        foreach (XMLMappedDrivesEntry cachedDrive in mappedDrivesCache.Drives)
                        {
                            if (cachedDrive.DeviceID == drive.DeviceID
                                && cachedDrive.NetworkPath == unc)
                            {
                                // The loop breaks right after the removal, so enumeration does not
                                // continue over the changed collection. The removal only changes
                                // the in-memory cache; the file is rewritten only on OK, so
                                // cancelling leaves the stored entry in place.
                                mappedDrivesCache.Drives.Remove(cachedDrive);
                                user = cachedDrive;
                                break;
                            }
                        }

                        Wormhole.Manager.Common.Controls.frmLogIn dialog = new Wormhole.Manager.Common.Controls.frmLogIn(devId, drive.DeviceID, unc);

                        if (user != null)
                        {
                            dialog.UserName = user.UserName;
                        }

                        // The new entry replaces the one removed above when the cache is
                        // serialized.
                        if (dialog.ShowDialog(this) == System.Windows.Forms.DialogResult.OK)
                        {

                            //New one!!!
                            XMLMappedDrivesEntry newItem = new XMLMappedDrivesEntry();
                            newItem.DeviceID = drive.DeviceID;
                            newItem.NetworkPath = unc;
                            newItem.PasswordEncrypted = XMLMappedDrivesEntry.EncryptPassword(dialog.Password);
                            newItem.UserName = dialog.UserName;

                            mappedDrivesCache.Drives.Add(newItem);

                            try
                            {
                                // A failed save is reported to the user and logged, and the dialog
                                // is still disposed below.
                                XMLMappedDrives.Serialize(mappedDrivesCache, filePath);

                            }
                            catch (Exception ex)
                            {
                                MessageBox.Show(this, "Backups for folders within this mapped drive may not succeed.", "The credentials for Mapped Drive " + devId + " could not be cached.", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                                UILogProvider.WriteToLog("Cannot save mapped drive cache.  ERROR: " + ex.Message);
                            }

                        }

                        dialog.Dispose();
                        // Only the first matching network drive is handled.
                        break;
                    }
                }

            }
        }

        /// <summary>
        /// Disposes the components container that owns the context menu, image list and timer, then
        /// lets the base class dispose the child controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer-generated layout. The ListViewGroup names "BackupFolders", "SpecialFolders" and
        /// "RemovedSpecialFolders" are the keys LoadModules uses to look groups up, and the image
        /// list order fixes the icon indices used throughout: 0 desktop, 1 documents, 2 music, 3
        /// plain folder, 4 pictures, 5 star, 6 ghost, 7 pause. lstFolders has single selection and
        /// uses ctxMain as its context menu.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.Windows.Forms.ListViewGroup groupBackupFolders = new System.Windows.Forms.ListViewGroup("Folders", System.Windows.Forms.HorizontalAlignment.Left);
            System.Windows.Forms.ListViewGroup groupSpecialFolders = new System.Windows.Forms.ListViewGroup("Special Folders", System.Windows.Forms.HorizontalAlignment.Left);
            System.Windows.Forms.ListViewGroup groupRemovedSpecialFolders = new System.Windows.Forms.ListViewGroup("Removed Special Folders", System.Windows.Forms.HorizontalAlignment.Left);
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BackupFoldersReviewPanel));
            this.pnlTitle = new System.Windows.Forms.Panel();
            this.lblTitle = new System.Windows.Forms.Label();
            this.lstFolders = new System.Windows.Forms.ListView();
            this.colName = new System.Windows.Forms.ColumnHeader();
            this.ctxMain = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.pathToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.div1 = new System.Windows.Forms.ToolStripSeparator();
            this.backupSpecialFolderNowToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.restoreFolderToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.div2 = new System.Windows.Forms.ToolStripSeparator();
            this.browseFolderInWindowsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.removeFolderToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.exitFolderUsingAddRemoveFolderPanelToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.div3 = new System.Windows.Forms.ToolStripSeparator();
            this.pauseBackupsForThisFolderToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.resumeBackupsForThisFolderToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.permanantlyDeleteBackupForThisFolderToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.changeSavedMappedNetworkDriveCredentialsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.imgIcons = new System.Windows.Forms.ImageList(this.components);
            this.panel2 = new System.Windows.Forms.Panel();
            this.listView1 = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.tmrUpdateStatus = new System.Windows.Forms.Timer(this.components);
            this.pnlTitle.SuspendLayout();
            this.ctxMain.SuspendLayout();
            this.panel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlTitle
            // 
            this.pnlTitle.BackColor = System.Drawing.Color.WhiteSmoke;
            this.pnlTitle.Controls.Add(this.lblTitle);
            this.pnlTitle.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlTitle.Location = new System.Drawing.Point(0, 0);
            this.pnlTitle.Name = "pnlTitle";
            this.pnlTitle.Size = new System.Drawing.Size(230, 23);
            this.pnlTitle.TabIndex = 20;
            // 
            // lblTitle
            // 
            this.lblTitle.AutoSize = true;
            this.lblTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblTitle.Location = new System.Drawing.Point(18, 2);
            this.lblTitle.Name = "lblTitle";
            this.lblTitle.Size = new System.Drawing.Size(106, 15);
            this.lblTitle.TabIndex = 0;
            this.lblTitle.Text = "Backup Folders";
            // 
            // lstFolders
            // 
            this.lstFolders.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.lstFolders.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.colName});
            this.lstFolders.ContextMenuStrip = this.ctxMain;
            this.lstFolders.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lstFolders.FullRowSelect = true;
            groupBackupFolders.Header = "Folders";
            groupBackupFolders.Name = "BackupFolders";
            groupSpecialFolders.Header = "Special Folders";
            groupSpecialFolders.Name = "SpecialFolders";
            groupRemovedSpecialFolders.Header = "Removed Special Folders";
            groupRemovedSpecialFolders.Name = "RemovedSpecialFolders";
            this.lstFolders.Groups.AddRange(new System.Windows.Forms.ListViewGroup[] {
            groupBackupFolders,
            groupSpecialFolders,
            groupRemovedSpecialFolders});
            this.lstFolders.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.lstFolders.HideSelection = false;
            this.lstFolders.Location = new System.Drawing.Point(16, 0);
            this.lstFolders.MultiSelect = false;
            this.lstFolders.Name = "lstFolders";
            this.lstFolders.Size = new System.Drawing.Size(214, 346);
            this.lstFolders.SmallImageList = this.imgIcons;
            this.lstFolders.TabIndex = 23;
            this.lstFolders.UseCompatibleStateImageBehavior = false;
            this.lstFolders.View = System.Windows.Forms.View.Details;
            // 
            // colName
            // 
            this.colName.Text = "Folder Name";
            this.colName.Width = 190;
            // 
            // ctxMain
            // 
            this.ctxMain.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.pathToolStripMenuItem,
            this.div1,
            this.backupSpecialFolderNowToolStripMenuItem,
            this.restoreFolderToolStripMenuItem,
            this.div2,
            this.browseFolderInWindowsToolStripMenuItem,
            this.removeFolderToolStripMenuItem,
            this.exitFolderUsingAddRemoveFolderPanelToolStripMenuItem,
            this.div3,
            this.pauseBackupsForThisFolderToolStripMenuItem,
            this.resumeBackupsForThisFolderToolStripMenuItem,
            this.permanantlyDeleteBackupForThisFolderToolStripMenuItem,
            this.changeSavedMappedNetworkDriveCredentialsToolStripMenuItem});
            this.ctxMain.Name = "ctxMain";
            this.ctxMain.Size = new System.Drawing.Size(337, 264);
            this.ctxMain.Opening += new System.ComponentModel.CancelEventHandler(this.ctxMain_Opening);
            // 
            // pathToolStripMenuItem
            // 
            this.pathToolStripMenuItem.Enabled = false;
            this.pathToolStripMenuItem.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Italic);
            this.pathToolStripMenuItem.Name = "pathToolStripMenuItem";
            this.pathToolStripMenuItem.Size = new System.Drawing.Size(336, 22);
            this.pathToolStripMenuItem.Text = "Path";
            // 
            // div1
            // 
            this.div1.Name = "div1";
            this.div1.Size = new System.Drawing.Size(333, 6);
            // 
            // backupSpecialFolderNowToolStripMenuItem
            // 
            this.backupSpecialFolderNowToolStripMenuItem.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
            this.backupSpecialFolderNowToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("backupSpecialFolderNowToolStripMenuItem.Image")));
            this.backupSpecialFolderNowToolStripMenuItem.Name = "backupSpecialFolderNowToolStripMenuItem";
            this.backupSpecialFolderNowToolStripMenuItem.Size = new System.Drawing.Size(336, 22);
            this.backupSpecialFolderNowToolStripMenuItem.Text = "Backup Folder Now";
            this.backupSpecialFolderNowToolStripMenuItem.Click += new System.EventHandler(this.backupSpecialFolderNowToolStripMenuItem_Click);
            // 
            // restoreFolderToolStripMenuItem
            // 
            this.restoreFolderToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("restoreFolderToolStripMenuItem.Image")));
            this.restoreFolderToolStripMenuItem.Name = "restoreFolderToolStripMenuItem";
            this.restoreFolderToolStripMenuItem.Size = new System.Drawing.Size(336, 22);
            this.restoreFolderToolStripMenuItem.Text = "Restore Latest Backup of Folder";
            this.restoreFolderToolStripMenuItem.Click += new System.EventHandler(this.restoreFolderToolStripMenuItem_Click);
            // 
            // div2
            // 
            this.div2.Name = "div2";
            this.div2.Size = new System.Drawing.Size(333, 6);
            // 
            // browseFolderInWindowsToolStripMenuItem
            // 
            this.browseFolderInWindowsToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("browseFolderInWindowsToolStripMenuItem.Image")));
            this.browseFolderInWindowsToolStripMenuItem.Name = "browseFolderInWindowsToolStripMenuItem";
            this.browseFolderInWindowsToolStripMenuItem.Size = new System.Drawing.Size(336, 22);
            this.browseFolderInWindowsToolStripMenuItem.Text = "Browse Folder in Windows...";
            this.browseFolderInWindowsToolStripMenuItem.Click += new System.EventHandler(this.browseFolderInWindowsToolStripMenuItem_Click);
            // 
            // removeFolderToolStripMenuItem
            // 
            this.removeFolderToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("removeFolderToolStripMenuItem.Image")));
            this.removeFolderToolStripMenuItem.Name = "removeFolderToolStripMenuItem";
            this.removeFolderToolStripMenuItem.Size = new System.Drawing.Size(336, 22);
            this.removeFolderToolStripMenuItem.Text = "Remove Folder from Backup Plan";
            this.removeFolderToolStripMenuItem.Click += new System.EventHandler(this.removeFolderToolStripMenuItem_Click);
            // 
            // exitFolderUsingAddRemoveFolderPanelToolStripMenuItem
            // 
            this.exitFolderUsingAddRemoveFolderPanelToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("exitFolderUsingAddRemoveFolderPanelToolStripMenuItem.Image")));
            this.exitFolderUsingAddRemoveFolderPanelToolStripMenuItem.Name = "exitFolderUsingAddRemoveFolderPanelToolStripMenuItem";
            this.exitFolderUsingAddRemoveFolderPanelToolStripMenuItem.Size = new System.Drawing.Size(336, 22);
            this.exitFolderUsingAddRemoveFolderPanelToolStripMenuItem.Text = "Edit Folder using the Add / Remove folder panel...";
            this.exitFolderUsingAddRemoveFolderPanelToolStripMenuItem.Click += new System.EventHandler(this.exitFolderUsingAddRemoveFolderPanelToolStripMenuItem_Click);
            // 
            // div3
            // 
            this.div3.Name = "div3";
            this.div3.Size = new System.Drawing.Size(333, 6);
            // 
            // pauseBackupsForThisFolderToolStripMenuItem
            // 
            this.pauseBackupsForThisFolderToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("pauseBackupsForThisFolderToolStripMenuItem.Image")));
            this.pauseBackupsForThisFolderToolStripMenuItem.Name = "pauseBackupsForThisFolderToolStripMenuItem";
            this.pauseBackupsForThisFolderToolStripMenuItem.Size = new System.Drawing.Size(336, 22);
            this.pauseBackupsForThisFolderToolStripMenuItem.Text = "Pause backups for this Folder";
            this.pauseBackupsForThisFolderToolStripMenuItem.Click += new System.EventHandler(this.pauseBackupsForThisFolderToolStripMenuItem_Click);
            // 
            // resumeBackupsForThisFolderToolStripMenuItem
            // 
            this.resumeBackupsForThisFolderToolStripMenuItem.Name = "resumeBackupsForThisFolderToolStripMenuItem";
            this.resumeBackupsForThisFolderToolStripMenuItem.Size = new System.Drawing.Size(336, 22);
            this.resumeBackupsForThisFolderToolStripMenuItem.Text = "Resume backups for this Folder";
            this.resumeBackupsForThisFolderToolStripMenuItem.Click += new System.EventHandler(this.resumeBackupsForThisFolderToolStripMenuItem_Click);
            // 
            // permanantlyDeleteBackupForThisFolderToolStripMenuItem
            // 
            this.permanantlyDeleteBackupForThisFolderToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("permanantlyDeleteBackupForThisFolderToolStripMenuItem.Image")));
            this.permanantlyDeleteBackupForThisFolderToolStripMenuItem.Name = "permanantlyDeleteBackupForThisFolderToolStripMenuItem";
            this.permanantlyDeleteBackupForThisFolderToolStripMenuItem.Size = new System.Drawing.Size(336, 22);
            this.permanantlyDeleteBackupForThisFolderToolStripMenuItem.Text = "Permanantly delete the backup for this Folder";
            this.permanantlyDeleteBackupForThisFolderToolStripMenuItem.Visible = false;
            this.permanantlyDeleteBackupForThisFolderToolStripMenuItem.Click += new System.EventHandler(this.permanantlyDeleteBackupForThisFolderToolStripMenuItem_Click);
            // 
            // changeSavedMappedNetworkDriveCredentialsToolStripMenuItem
            // 
            this.changeSavedMappedNetworkDriveCredentialsToolStripMenuItem.Name = "changeSavedMappedNetworkDriveCredentialsToolStripMenuItem";
            this.changeSavedMappedNetworkDriveCredentialsToolStripMenuItem.Size = new System.Drawing.Size(336, 22);
            this.changeSavedMappedNetworkDriveCredentialsToolStripMenuItem.Text = "Set the credentials for this Mapped Drive";
            this.changeSavedMappedNetworkDriveCredentialsToolStripMenuItem.Visible = false;
            this.changeSavedMappedNetworkDriveCredentialsToolStripMenuItem.Click += new System.EventHandler(this.changeSavedMappedNetworkDriveCredentialsToolStripMenuItem_Click);
            // 
            // imgIcons
            // 
            this.imgIcons.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imgIcons.ImageStream")));
            this.imgIcons.TransparentColor = System.Drawing.Color.Transparent;
            this.imgIcons.Images.SetKeyName(0, "folder_desktop24.png");
            this.imgIcons.Images.SetKeyName(1, "folder_mydocuments24.png");
            this.imgIcons.Images.SetKeyName(2, "folder_music24.png");
            this.imgIcons.Images.SetKeyName(3, "folder24.png");
            this.imgIcons.Images.SetKeyName(4, "folder_mypictures24.png");
            this.imgIcons.Images.SetKeyName(5, "Star24.png");
            this.imgIcons.Images.SetKeyName(6, "folder_ghost24.png");
            this.imgIcons.Images.SetKeyName(7, "PAUSE24_SMALL.png");
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.lstFolders);
            this.panel2.Controls.Add(this.listView1);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel2.Location = new System.Drawing.Point(0, 23);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(230, 346);
            this.panel2.TabIndex = 24;
            // 
            // listView1
            // 
            this.listView1.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.listView1.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1});
            this.listView1.Dock = System.Windows.Forms.DockStyle.Left;
            this.listView1.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.listView1.Location = new System.Drawing.Point(0, 0);
            this.listView1.Name = "listView1";
            this.listView1.Scrollable = false;
            this.listView1.Size = new System.Drawing.Size(16, 346);
            this.listView1.TabIndex = 24;
            this.listView1.UseCompatibleStateImageBehavior = false;
            this.listView1.View = System.Windows.Forms.View.Details;
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "";
            this.columnHeader1.Width = 154;
            // 
            // tmrUpdateStatus
            // 
            this.tmrUpdateStatus.Interval = 5000;
            this.tmrUpdateStatus.Tick += new System.EventHandler(this.tmrUpdateStatus_Tick);
            // 
            // BackupFoldersReviewPanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.pnlTitle);
            this.Name = "BackupFoldersReviewPanel";
            this.Size = new System.Drawing.Size(230, 369);
            this.pnlTitle.ResumeLayout(false);
            this.pnlTitle.PerformLayout();
            this.ctxMain.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.ResumeLayout(false);

        }


    }
}
