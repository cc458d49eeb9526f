/*
 * Holds the control panel's smaller dialogs. Most are built with the BaseDialog helpers, starting
 * with SetupDialog and ending with FinishLayout. frmExclusionReview hands its added and removed
 * rules back through two properties. DriveSelectorBase lists the drives and calls a virtual Apply
 * on OK, which frmDriveSelector and frmSecondDriveSelector override to reach the engine. A failed
 * OK sets DialogResult to None so the dialog stays open. frmWhRestoreDialogBox collects the
 * destination and options for BrowserView's restore. frmWhPurgeDeletedSpecialFolderDialogBox
 * checks the folder against the backup destination before a BackgroundWorker deletes it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using Wormhole.Common;
using Wormhole.Manager.Common;
using Wormhole.Manager.Common.Controls;
using Wormhole.SystemController;
using Wormhole.UICommon;

namespace Wormhole.Manager.ControlPanel
{
    /// <summary>
    /// Lists exclusion rules with check boxes. Unchecking a rule removes it and "Add a rule..."
    /// adds a custom one; OK hands both lists back.
    /// </summary>
    public class frmExclusionReview : BaseDialog
    {
        private ListView lstRules;
        /// <summary>
        /// Holds only rules created in this dialog; they are also rows of lstRules, found again by
        /// reference.
        /// </summary>
        private List<XMLExclude> exclusionsToAdd = new List<XMLExclude>();

        /// <summary>
        /// Shows the given rules, all checked.
        /// </summary>
        public frmExclusionReview(List<XMLExclude> Exclusions)
        {
            SetupDialog("Review your exclusions", 560);
            AddLabel("These files and folders are left out of your backups.  Uncheck a rule to back them up again.");
            lstRules = AddControl(new ListView(), 12, 260);
            lstRules.View = View.Details;
            lstRules.CheckBoxes = true;
            lstRules.FullRowSelect = true;
            lstRules.Columns.Add("Folder", 330);
            lstRules.Columns.Add("Files", 110);
            lstRules.Columns.Add("Subfolders", 80);
            foreach (XMLExclude exclude in Exclusions)
            {
                AddRule(exclude);
            }
            Button btnAdd = AddControl(new Button(), 12, 24);
            btnAdd.Text = "Add a rule...";
            btnAdd.Width = 110;
            btnAdd.Click += new EventHandler(btnAdd_Click);
            FinishLayout();
        }

        private void AddRule(XMLExclude Exclude)
        {
            // An empty Path is shown as "(every folder)" and an empty FileFilter as the whole
            // folder.
            ListViewItem item = lstRules.Items.Add(Exclude.Path == "" ? "(every folder)" : Exclude.Path);
            item.SubItems.Add(Exclude.FileFilter == "" ? "(the whole folder)" : Exclude.FileFilter);
            item.SubItems.Add(Exclude.Recursive ? "yes" : "no");
            item.Tag = Exclude;
            item.Checked = true;
        }

        private void btnAdd_Click(object sender, EventArgs e)
        {
            frmExcludeFolderDialog dialog = new frmExcludeFolderDialog("", "", "", true);
            if (dialog.ShowDialog(this) == DialogResult.OK)
            {
                XMLExclude exclude = new XMLExclude();
                // The chosen path gets a final slash before the rule is stored.
                exclude.Path = WhCopyUtilities.AddFinalSlashToPath(dialog.ExcludePath);
                exclude.FileFilter = dialog.ExcludeFilter;
                exclude.Recursive = dialog.RecurseCustom;
                // The same object goes into both the list and the row's Tag, which lets IsChecked
                // find its row.
                exclusionsToAdd.Add(exclude);
                AddRule(exclude);
            }
            dialog.Dispose();
        }

        /// <summary>The rules added and still checked.</summary>
        public List<XMLExclude> ExclusionsToAdd
        {
            get
            {
                // A rule added here and then unchecked is dropped, so it is neither added nor
                // removed.
                return exclusionsToAdd.FindAll(delegate (XMLExclude x) { return IsChecked(x); });
            }
        }

        /// <summary>The given rules that were unchecked.</summary>
        public List<XMLExclude> ExclusionsToRemove
        {
            get
            {
                List<XMLExclude> removed = new List<XMLExclude>();
                foreach (ListViewItem item in lstRules.Items)
                {
                    XMLExclude exclude = (XMLExclude)item.Tag;
                    // New rules are skipped so that unchecking one is not reported as removing an
                    // existing rule.
                    if (!item.Checked && !exclusionsToAdd.Contains(exclude))
                    {
                        removed.Add(exclude);
                    }
                }
                return removed;
            }
        }

        private bool IsChecked(XMLExclude Exclude)
        {
            foreach (ListViewItem item in lstRules.Items)
            {
                // Tag is an object, so == compares references, not rule contents.
                if (item.Tag == Exclude)
                {
                    return item.Checked;
                }
            }
            // A rule with no row counts as unchecked.
            return false;
        }
    }

    /// <summary>
    /// Base of the drive choosers: the engine's drives with their free space, and network paths
    /// the user adds.
    /// </summary>
    public class DriveSelectorBase : BaseDialog
    {
        protected ListView lstDrives;

        /// <summary>
        /// Lists the drives, leaving out optical drives and the drive named Excluded.
        /// </summary>
        protected void BuildList(string Title, string Text, string Excluded)
        {
            SetupDialog(Title, 460);
            AddLabel(Text);
            lstDrives = AddControl(new ListView(), 12, 200);
            lstDrives.View = View.Details;
            lstDrives.FullRowSelect = true;
            lstDrives.MultiSelect = false;
            lstDrives.HideSelection = false;
            lstDrives.Columns.Add("Drive", 300);
            lstDrives.Columns.Add("Free Space", 110);
            List<LogicalDrive> drives = new List<LogicalDrive>();
            Wormhole.SystemController.SystemController.Instance.ListLogicalDrives(ref drives);
            foreach (LogicalDrive drive in drives)
            {
                long free;
                // Optical drives are hidden, as is any drive whose DeviceID or Name equals
                // Excluded; a null DriveType is read as "".
                if ((drive.DriveType ?? "").ToUpper() == "OPTICAL DRIVE" || drive.DeviceID == Excluded || drive.Name == Excluded)
                {
                    continue;
                }
                ListViewItem item = lstDrives.Items.Add(string.Format("{0} ({1})", drive.Name, string.IsNullOrEmpty(drive.VolumeName) ? "Untitled Drive" : drive.VolumeName));
                // The free-space column stays blank when FreeSpace does not parse as a number.
                item.SubItems.Add(long.TryParse(drive.FreeSpace, out free) ? SizeTools.FormatSize(free) : "");
                // Drive rows carry a LogicalDrive and network rows a string, which btnOK_Click
                // separates with "as" casts.
                item.Tag = drive;
            }
            Button btnNetwork = AddControl(new Button(), 12, 24);
            btnNetwork.Text = "Back up to a network path (UNC path)...";
            btnNetwork.Width = 240;
            btnNetwork.Click += new EventHandler(btnNetwork_Click);
            FinishLayout();
            btnOK.Click += new EventHandler(btnOK_Click);
        }

        private void btnNetwork_Click(object sender, EventArgs e)
        {
            frmAddNetworkPath dialog = new frmAddNetworkPath();
            if (dialog.ShowDialog(this) == DialogResult.OK)
            {
                ListViewItem item = lstDrives.Items.Add(dialog.Path);
                item.SubItems.Add(SizeTools.FormatSize(dialog.FreeSpace));
                // Selecting the new row means OK takes the network path without another click.
                item.Tag = dialog.Path;
                item.Selected = true;
            }
            dialog.Dispose();
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            if (lstDrives.SelectedItems.Count != 1)
            {
                MessageBox.Show(this, "Please choose a drive.", "No drive chosen", MessageBoxButtons.OK, MessageBoxIcon.Information);
                // Setting DialogResult back to None during the click keeps the dialog open.
                DialogResult = DialogResult.None;
                return;
            }
            MessageEventArgs message = null;
            object choice = lstDrives.SelectedItems[0].Tag;
            // Exactly one of the two casts is non-null, matching the kind of Tag.
            if (!Apply(choice as LogicalDrive, choice as string, out message))
            {
                frmWhDialogBox box = new frmWhDialogBox(message);
                box.ShowDialog(this);
                box.Dispose();
                DialogResult = DialogResult.None;
            }
        }

        /// <summary>
        /// Hands the choice (a drive, or a network path) to the engine; false on failure.
        /// </summary>
        protected virtual bool Apply(LogicalDrive Drive, string NetworkPath, out MessageEventArgs Message)
        {
            // The base accepts every choice without contacting the engine.
            Message = null;
            return true;
        }
    }

    /// <summary>
    /// Changes the primary backup drive.
    /// </summary>
    public class frmDriveSelector : DriveSelectorBase
    {
        /// <summary>
        /// Lists the drives; OK makes the chosen one the backup destination.
        /// </summary>
        public frmDriveSelector()
        {
            BuildList("Choose your backup drive", "Choose the drive your files are backed up to.  The backups on the old drive are kept.", null);
        }

        protected override bool Apply(LogicalDrive Drive, string NetworkPath, out MessageEventArgs Message)
        {
            // The network path is passed only when no drive was chosen; any result but FAILURE
            // counts as success.
            return Wormhole.SystemController.SystemController.Instance.SetChosenDrive(Drive, Drive == null ? NetworkPath : "", "", out Message) != Definitions.ReturnResult.FAILURE;
        }
    }

    /// <summary>
    /// Chooses the 2nd backup drive, which mirrors the primary one every day.
    /// </summary>
    public class frmSecondDriveSelector : DriveSelectorBase
    {
        /// <summary>
        /// Lists the drives other than the primary one.
        /// </summary>
        public frmSecondDriveSelector()
        {
            BuildList("Choose a 2nd backup drive", "Choose the drive that keeps a copy of your backup drive.  It is brought up to date every day at 20:00; you can change the time in the drive manager.",
                Wormhole.SystemController.SystemController.Instance.ChosenDriveName());
        }

        protected override bool Apply(LogicalDrive Drive, string NetworkPath, out MessageEventArgs Message)
        {
            // A network choice is named by its path, a drive by its Name.
            string name = Drive == null ? NetworkPath : Drive.Name;
            // Any result other than Error counts as success.
            return Wormhole.SystemController.SystemController.Instance.ModifyRedundancyDetails(name, Drive, "", 20, 0, 3, out Message) != Definitions.ReturnResult.Error;
        }
    }

    /// <summary>
    /// Lists the files a backup skipped, with the reason, from the backup's error file.
    /// </summary>
    public class frmSkippedFilesForBackup : Form
    {
        /// <summary>
        /// Reads the skipped files of the snapshot.
        /// </summary>
        public frmSkippedFilesForBackup(XMLResults Snapshot)
        {
            Text = "Files skipped by the backup of " + Snapshot.SnapshotTime.ToLongDateString() + " " + Snapshot.SnapshotTime.ToShortTimeString();
            Icon = ProductBrandManager.ProductIcon;
            Size = new System.Drawing.Size(700, 420);
            StartPosition = FormStartPosition.CenterParent;
            ListView list = new ListView();
            list.Dock = DockStyle.Fill;
            list.View = View.Details;
            list.FullRowSelect = true;
            list.Columns.Add("File", 400);
            list.Columns.Add("Reason", 260);
            Controls.Add(list);
            XMLErrors errors = null;
            // If the error file cannot be read the list stays empty.
            if (XMLErrorsFile.GetDocument(out errors, Snapshot.ModuleName, Snapshot.SnapshotTime) == Definitions.ReturnResult.SUCCESS)
            {
                foreach (XMLError error in errors.SnapshotErrors)
                {
                    if (error.IsSkippedFile)
                    {
                        // SourcePath is preferred, with Path used when it is empty.
                        list.Items.Add(error.SourcePath != "" ? error.SourcePath : error.Path).SubItems.Add(error.Description);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Asks where a folder is restored to, and whether existing files are overwritten and files
    /// not in the backup removed.
    /// </summary>
    public class frmWhRestoreDialogBox : BaseDialog
    {
        private RadioButton rbOriginal = new RadioButton();
        private RadioButton rbOther = new RadioButton();
        private TextBox txtOther;
        private CheckBox chkOverwrite = new CheckBox();
        private CheckBox chkClean = new CheckBox();
        private string restorePath;

        /// <summary>
        /// RestoreDateTime names the backup; "" means the latest one.
        /// </summary>
        public frmWhRestoreDialogBox(string SourcePath, string RestorePath, string RestoreDateTime)
        {
            restorePath = RestorePath;
            SetupDialog("Restore", 460);
            AddLabel("Restore " + SourcePath + " from " + (RestoreDateTime == "" ? "the latest backup" : "the backup of " + RestoreDateTime) + " to:");
            // "Original place" is preselected, so OK with no other change restores to RestorePath.
            AddOption(rbOriginal, "its original place (" + RestorePath + ")", 12).Checked = true;
            AddOption(rbOther, "another folder:", 12);
            txtOther = AddTextBox("", 32);
            Button btnBrowse = AddControl(new Button(), 32, 24);
            btnBrowse.Text = "Browse...";
            btnBrowse.Width = 90;
            btnBrowse.Click += new EventHandler(btnBrowse_Click);
            // Overwriting is on by default and cleaning off.
            AddOption(chkOverwrite, "Overwrite files that exist there", 12).Checked = true;
            AddOption(chkClean, "Delete files there that are not in the backup", 12);
            btnOK.Text = "Restore";
            FinishLayout();
        }

        private void btnBrowse_Click(object sender, EventArgs e)
        {
            using (FolderBrowserDialog dialog = new FolderBrowserDialog())
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    txtOther.Text = dialog.SelectedPath;
                    // Picking a folder also switches the choice to "another folder".
                    rbOther.Checked = true;
                }
            }
        }

        /// <summary>The folder to restore into.</summary>
        public string DestinationPath
        {
            // If "another folder" is checked but the box is blank, the original path is returned;
            // PreparePath is applied only to the typed path.
            get { return rbOther.Checked && txtOther.Text.Trim() != "" ? PathTools.PreparePath(txtOther.Text) : restorePath; }
        }

        /// <summary>Remove files that are not in the backup.</summary>
        public bool CleanRestore
        {
            get { return chkClean.Checked; }
        }

        /// <summary>Replace files that exist.</summary>
        public bool Overwrite
        {
            get { return chkOverwrite.Checked; }
        }
    }

    /// <summary>
    /// Deletes, with a progress line, the backup of a special folder that left the backup plan.
    /// Only a folder inside the backup destination is deleted.
    /// </summary>
    public class frmWhPurgeDeletedSpecialFolderDialogBox : BaseDialog
    {
        private string folder;
        private Label lblProgress;
        private BackgroundWorker worker = new BackgroundWorker();

        /// <summary>
        /// Starts deleting the folder as soon as the dialog shows.
        /// </summary>
        public frmWhPurgeDeletedSpecialFolderDialogBox(string SpecialFolderPath)
        {
            folder = SpecialFolderPath;
            SetupDialog("Deleting the backup", 420);
            lblProgress = AddLabel("Deleting " + SpecialFolderPath + "...");
            lblProgress.Height = 40;
            // There is no cancel, and OK stays disabled until deleting ends; FinishLayout runs
            // before OK takes Cancel's place.
            btnOK.Enabled = false;
            btnCancel.Visible = false;
            FinishLayout();
            btnOK.Left = btnCancel.Left;
            worker.WorkerReportsProgress = true;
            worker.DoWork += new DoWorkEventHandler(worker_DoWork);
            worker.ProgressChanged += new ProgressChangedEventHandler(worker_ProgressChanged);
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);
            // Work starts on Shown, so the dialog is visible before the check and the deletion
            // run.
            Shown += new EventHandler(frmWhPurgeDeletedSpecialFolderDialogBox_Shown);
        }

        private void frmWhPurgeDeletedSpecialFolderDialogBox_Shown(object sender, EventArgs e)
        {
            Wormhole.SystemController.SystemController sc = Wormhole.SystemController.SystemController.Instance;
            string destination = sc.GetGlobalDestinationPath(sc.GetUNCPath(), sc.GetProcessID(), sc.GetProcessName(), sc.GetDestinationFolder());
            // The folder must begin with the backup destination after both pass through
            // PreparePath, ignoring case; with no destination nothing is deleted.
            if (string.IsNullOrEmpty(destination) || !PathTools.PreparePath(folder).StartsWith(PathTools.PreparePath(destination), StringComparison.OrdinalIgnoreCase))
            {
                lblProgress.Text = folder + " is not a folder of your backup drive and was not deleted.";
                btnOK.Enabled = true;
                return;
            }
            worker.RunWorkerAsync(folder);
        }

        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on the worker thread; an exception ends the work and arrives in
            // RunWorkerCompleted as e.Error.
            DeleteTree(new DirectoryInfo((string)e.Argument));
        }

        /// <summary>
        /// Depth-first: subfolders and files go before their folder, because Directory.Delete
        /// without the recursive flag needs an empty folder.
        /// </summary>
        private void DeleteTree(DirectoryInfo Directory)
        {
            foreach (DirectoryInfo sub in Directory.GetDirectories())
            {
                DeleteTree(sub);
            }
            foreach (FileInfo file in Directory.GetFiles())
            {
                // Attributes are reset first so read-only files can be deleted.
                file.Attributes = FileAttributes.Normal;
                file.Delete();
            }
            // Reported from the worker thread; ProgressChanged shows the name in the label, and
            // the percentage is unused.
            worker.ReportProgress(0, Directory.FullName);
            Directory.Delete();
        }

        private void worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            lblProgress.Text = "Deleted " + e.UserState;
        }

        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // The first failure stops the deletion, so part of the tree may already be gone.
            if (e.Error != null)
            {
                UILogProvider.WriteToLog("Purge of " + folder + " failed: " + e.Error.Message);
                lblProgress.Text = "The backup could not be deleted completely: " + e.Error.Message;
            }
            else
            {
                lblProgress.Text = "The backup of " + folder + " has been deleted.";
            }
            btnOK.Enabled = true;
        }
    }
}
