using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Wormhole.Common;
using Wormhole.UICommon;

namespace Wormhole.Manager.Common.Controls
{
    /// <summary>
    /// Asks for the user name and password of a mapped network drive.
    /// </summary>
    public class frmLogIn : BaseDialog
    {
        private TextBox txtUserName;
        private TextBox txtPassword;

        /// <summary>
        /// Names the drive and its network path in the prompt.
        /// </summary>
        public frmLogIn(string DriveLabel, string DeviceID, string NetworkPath)
        {
            SetupDialog("Log in to " + DriveLabel, 380);
            AddLabel("Please enter the user name and password for the mapped drive " + DeviceID + " (" + NetworkPath + ").  They are needed to back up folders on this drive.");
            AddLabel("User name (DOMAIN\\user):");
            txtUserName = AddTextBox("", 12);
            AddLabel("Password:");
            txtPassword = AddTextBox("", 12);
            txtPassword.UseSystemPasswordChar = true;
            FinishLayout();
            btnOK.Click += new EventHandler(btnOK_Click);
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            if (txtUserName.Text.Trim() == "")
            {
                MessageBox.Show(this, "Please enter a user name.", "User name missing", MessageBoxButtons.OK, MessageBoxIcon.Information);
                DialogResult = DialogResult.None;
            }
        }

        /// <summary>The user name, prefilled by the caller or as entered.</summary>
        public string UserName
        {
            get { return txtUserName.Text.Trim(); }
            set { txtUserName.Text = value; }
        }

        /// <summary>The password as entered.</summary>
        public string Password
        {
            get { return txtPassword.Text; }
        }
    }

    /// <summary>
    /// Asks whether a special folder is to be removed from the backup plan.
    /// </summary>
    public class frmRemoveSpecialFolder : BaseDialog
    {
        /// <summary>
        /// Names the special folder and its path; OK means remove.
        /// </summary>
        public frmRemoveSpecialFolder(string SpecialPath, string SpecialName)
        {
            SetupDialog("Remove special folder", 400);
            AddLabel("Would you like to stop backing up the special folder '" + SpecialName + "' (" + SpecialPath + ")?");
            AddLabel("Backups already taken of this folder are kept on your backup drive.");
            btnOK.Text = "Remove";
            FinishLayout();
        }
    }

    /// <summary>
    /// Asks for the unique name of a new special folder, which gets a module of its own.
    /// </summary>
    public class frmAddSpecialFolder : BaseDialog
    {
        private TextBox txtName;
        private List<string> existingNames;
        private string specialPath;

        /// <summary>
        /// Offers the folder's own name; ExistingNames are refused.
        /// </summary>
        public frmAddSpecialFolder(List<string> ExistingNames, string SpecialPath)
        {
            existingNames = ExistingNames;
            specialPath = SpecialPath;
            SetupDialog("Set as special folder", 400);
            AddLabel("The folder " + SpecialPath + " will be backed up on its own, with its own settings.  Please give it a name:");
            txtName = AddTextBox(WhCopyUtilities.PathGetFileName(WhCopyUtilities.RemoveFinalSlashFromPath(SpecialPath)), 12);
            FinishLayout();
            btnOK.Click += new EventHandler(btnOK_Click);
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            string name = NewName;
            if (name == "" || name == "Main Module" || existingNames.Contains(name))
            {
                MessageBox.Show(this, "Please enter a name that no other special folder uses.", "The name is not unique", MessageBoxButtons.OK, MessageBoxIcon.Information);
                DialogResult = DialogResult.None;
            }
        }

        /// <summary>The name entered.</summary>
        public string NewName
        {
            get { return txtName.Text.Trim(); }
        }

        /// <summary>A new module for the special folder, with the default settings.</summary>
        public XMLModule XMLModule
        {
            get
            {
                XMLModule module = ModuleDefaults.Create(NewName, true);
                XMLInclude include = new XMLInclude();
                include.Path = specialPath;
                module.IncludeList.Add(include);
                return module;
            }
        }
    }

    /// <summary>
    /// Asks for the folder that holds the Outlook data files when they were not found.
    /// </summary>
    public class frmAddSpecialFolder_Outlook : BaseDialog
    {
        private TextBox txtPath;

        /// <summary>
        /// Starts from the folder that was searched.
        /// </summary>
        public frmAddSpecialFolder_Outlook(string PstFolder)
        {
            SetupDialog("Outlook data files", 420);
            AddLabel("No Outlook data files (.pst) were found in " + PstFolder + ".  Please choose the folder that holds them:");
            txtPath = AddTextBox(PstFolder, 12);
            Button btnBrowse = AddControl(new Button(), 12, 24);
            btnBrowse.Text = "Browse...";
            btnBrowse.Width = 90;
            btnBrowse.Click += new EventHandler(btnBrowse_Click);
            FinishLayout();
            btnOK.Click += new EventHandler(btnOK_Click);
        }

        private void btnBrowse_Click(object sender, EventArgs e)
        {
            using (FolderBrowserDialog dialog = new FolderBrowserDialog())
            {
                dialog.SelectedPath = txtPath.Text;
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    txtPath.Text = dialog.SelectedPath;
                }
            }
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            if (!Directory.Exists(NewPath))
            {
                MessageBox.Show(this, "Please choose a folder that exists.", "Folder not found", MessageBoxButtons.OK, MessageBoxIcon.Information);
                DialogResult = DialogResult.None;
            }
        }

        /// <summary>The folder chosen.</summary>
        public string NewPath
        {
            get { return txtPath.Text.Trim(); }
        }
    }

    /// <summary>
    /// Lets the user pick file types, read from WhFileTypes.xml, to leave out of every backup.
    /// </summary>
    public class frmExcludeFilters : BaseDialog
    {
        private CheckedListBox lstTypes;
        private List<WhFileType> types = new List<WhFileType>();

        /// <summary>
        /// Lists the known file types.
        /// </summary>
        public frmExcludeFilters()
        {
            SetupDialog("Exclude file types", 420);
            AddLabel("Choose the types of files that should never be backed up:");
            lstTypes = AddControl(new CheckedListBox(), 12, 220);
            lstTypes.CheckOnClick = true;
            try
            {
                types = WhFileTypes.Deserialize("WhFileTypes.xml").FileTypes;
            }
            catch (Exception ex)
            {
                UILogProvider.WriteToLog("frmExcludeFilters - Cannot load file types: " + ex.Message);
            }
            foreach (WhFileType type in types)
            {
                lstTypes.Items.Add(type.FileTypeGroup + ": " + type.FileTypeName + " (" + type.FileTypeExtensions + ")");
            }
            FinishLayout();
        }

        /// <summary>The filters of the checked types, such as "*.tmp".</summary>
        public List<string> SelectedExcludes
        {
            get
            {
                List<string> filters = new List<string>();
                foreach (int index in lstTypes.CheckedIndices)
                {
                    foreach (string filter in types[index].FileTypeExtensions.Split(';'))
                    {
                        if (filter.Trim() != "" && !filters.Contains(filter.Trim()))
                        {
                            filters.Add(filter.Trim());
                        }
                    }
                }
                return filters;
            }
        }
    }

    /// <summary>
    /// Lets the user pick a folder below a root (a drive or a network path).
    /// </summary>
    public class frmFolderBrowserDialog : BaseDialog
    {
        private TreeView trvFolders;
        private string selectedPath = "";

        /// <summary>
        /// Shows the root under RootLabel; its subfolders load as they are expanded, each as its parent's path,
        /// '\' and its name (as "E:\Data\Bk" under "E:\"), which the callers take apart.
        /// </summary>
        public frmFolderBrowserDialog(string RootPath, string RootLabel)
        {
            SetupDialog("Choose a folder", 400);
            AddLabel("Choose the folder to back up to:");
            trvFolders = AddControl(new TreeView(), 12, 280);
            trvFolders.BeforeExpand += new TreeViewCancelEventHandler(trvFolders_BeforeExpand);
            TreeNode root = trvFolders.Nodes.Add(RootLabel);
            root.Tag = RootPath;
            root.Nodes.Add("");
            trvFolders.SelectedNode = root;
            FinishLayout();
            FormClosing += new FormClosingEventHandler(frmFolderBrowserDialog_FormClosing);
        }

        // Under Mono the tree's selection is back at the root once the dialog has closed.
        private void frmFolderBrowserDialog_FormClosing(object sender, FormClosingEventArgs e)
        {
            selectedPath = trvFolders.SelectedNode == null ? "" : trvFolders.SelectedNode.Tag.ToString();
        }

        private void trvFolders_BeforeExpand(object sender, TreeViewCancelEventArgs e)
        {
            e.Node.Nodes.Clear();
            try
            {
                foreach (DirectoryInfo dir in new DirectoryInfo(e.Node.Tag.ToString()).GetDirectories())
                {
                    if ((dir.Attributes & (FileAttributes.Hidden | FileAttributes.System)) == 0)
                    {
                        TreeNode node = e.Node.Nodes.Add(dir.Name);
                        node.Tag = e.Node.Tag.ToString().TrimEnd('\\') + "\\" + dir.Name;
                        node.Nodes.Add("");
                    }
                }
            }
            catch (Exception ex)
            {
                UILogProvider.WriteToLog("frmFolderBrowserDialog - Cannot list " + e.Node.Tag + ": " + ex.Message);
            }
        }

        /// <summary>The full path of the selected folder.</summary>
        public string SelectedPath
        {
            get { return selectedPath; }
        }
    }

    /// <summary>
    /// Adds a network (UNC) path as a backup destination, or updates the credentials stored for
    /// one; the credentials go into the encrypted credential store in the master folder.
    /// </summary>
    public class frmAddNetworkPath : BaseDialog
    {
        private TextBox txtPath;
        private TextBox txtDomain;
        private TextBox txtUserName;
        private TextBox txtPassword;
        private bool updateCredentials = false;
        private long freeSpace = 0;

        /// <summary>
        /// Asks for a new network path.
        /// </summary>
        public frmAddNetworkPath()
            : this(false, "", "", "")
        {
        }

        /// <summary>
        /// With UpdateCredentials the path is fixed and only the credentials are asked for.
        /// </summary>
        public frmAddNetworkPath(bool UpdateCredentials, string NetworkPath, string Domain, string UserName)
        {
            updateCredentials = UpdateCredentials;
            SetupDialog(UpdateCredentials ? "Update network credentials" : "Back up to a network path", 400);
            AddLabel("Network path (for example \\\\server\\share):");
            txtPath = AddTextBox(NetworkPath, 12);
            txtPath.ReadOnly = UpdateCredentials;
            AddLabel("Domain:");
            txtDomain = AddTextBox(Domain ?? "", 12);
            AddLabel("User name:");
            txtUserName = AddTextBox(UserName ?? "", 12);
            AddLabel("Password:");
            txtPassword = AddTextBox("", 12);
            txtPassword.UseSystemPasswordChar = true;
            FinishLayout();
            btnOK.Click += new EventHandler(btnOK_Click);
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            string path = Path;
            if (!updateCredentials)
            {
                if (path == "" || !Directory.Exists(path))
                {
                    MessageBox.Show(this, "The network path " + path + " cannot be reached.  Please check the path and try again.", "Network path not found", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    DialogResult = DialogResult.None;
                    return;
                }
                freeSpace = FreeSpaceOf(path);
            }
            if (txtUserName.Text.Trim() != "" || updateCredentials)
            {
                try
                {
                    SaveCredentials(path);
                }
                catch (Exception ex)
                {
                    UILogProvider.WriteToLog("frmAddNetworkPath - Cannot save credentials: " + ex.Message);
                    MessageBox.Show(this, "The credentials could not be saved.  Backups to this path may not succeed.", "Unable to save credentials", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
        }

        /// <summary>
        /// Replaces the stored entry of the path, or adds one, in the credential store.
        /// </summary>
        private void SaveCredentials(string NetworkPath)
        {
            string store = System.IO.Path.Combine(XMLMasterFile.GetMasterPath(), Wormhole.Common.Properties.FileNames.Default.CMDB_FILE);
            XMLCredentialManager manager = new XMLCredentialManager();
            if (File.Exists(store))
            {
                try
                {
                    manager = XMLCredentialManager.DecryptAndDeserialize(store);
                }
                catch (Exception ex)
                {
                    UILogProvider.WriteToLog("frmAddNetworkPath - The credential store could not be read and is rewritten: " + ex.Message);
                }
            }
            manager.Credentials.RemoveAll(delegate (XMLCredentialManagerEntry c) { return string.Equals(c.NetworkPath, NetworkPath, StringComparison.OrdinalIgnoreCase); });
            XMLCredentialManagerEntry entry = new XMLCredentialManagerEntry();
            entry.NetworkPath = NetworkPath;
            entry.Domain = txtDomain.Text.Trim();
            entry.UserName = txtUserName.Text.Trim();
            entry.PasswordEncrypted = XMLCredentialManagerEntry.EncryptPassword(txtPassword.Text);
            manager.Credentials.Add(entry);
            Directory.CreateDirectory(XMLMasterFile.GetMasterPath());
            XMLCredentialManager.EncryptAndSerialize(manager, store);
        }

        /// <summary>
        /// Free bytes of the volume that holds the path: the mounted volume with the longest root
        /// that the path starts with; 0 when none is known.
        /// </summary>
        internal static long FreeSpaceOf(string FolderPath)
        {
            long free = 0;
            int best = -1;
            foreach (DriveInfo drive in DriveInfo.GetDrives())
            {
                try
                {
                    string root = drive.RootDirectory.FullName;
                    if (FolderPath.StartsWith(root, StringComparison.OrdinalIgnoreCase) && root.Length > best && drive.IsReady)
                    {
                        best = root.Length;
                        free = drive.AvailableFreeSpace;
                    }
                }
                catch
                {
                }
            }
            return free;
        }

        /// <summary>The network path without a final separator.</summary>
        public string Path
        {
            get { return WhCopyUtilities.RemoveFinalSlashFromPath(txtPath.Text.Trim()); }
        }

        /// <summary>Free bytes at the path, known after OK.</summary>
        public long FreeSpace
        {
            get { return freeSpace; }
        }
    }
}
