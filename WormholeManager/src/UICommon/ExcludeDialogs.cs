using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Wormhole.Common;
using Wormhole.SystemController;

namespace Wormhole.UICommon
{
    /// <summary>
    /// Asks how a file is to be left out of the backups: this file only, every file of its type,
    /// its type in its folder, or a custom folder and filter rule.
    /// </summary>
    public class frmExcludeFolderDialog : BaseDialog
    {
        private RadioButton rbThisFile = new RadioButton();
        private RadioButton rbExtension = new RadioButton();
        private RadioButton rbFolderExtension = new RadioButton();
        private RadioButton rbCustom = new RadioButton();
        private CheckBox chkRecurse = new CheckBox();
        private CheckBox chkRecurseCustom = new CheckBox();
        private TextBox txtPath;
        private TextBox txtFilter;

        /// <summary>
        /// With CustomOnly only the custom rule is offered, prefilled with FolderPath.
        /// </summary>
        public frmExcludeFolderDialog(string FileName, string Extension, string FolderPath, bool CustomOnly)
        {
            SetupDialog("Exclude from backups", 440);
            if (!CustomOnly)
            {
                AddLabel("How would you like to exclude '" + FileName + "' from future backups?");
                AddOption(rbThisFile, "Exclude only this file (" + FileName + ")", 12).Checked = true;
                AddOption(rbExtension, "Exclude all files of type *" + Extension, 12);
                AddOption(rbFolderExtension, "Exclude files of type *" + Extension + " in " + FolderPath, 12);
                AddOption(chkRecurse, "and in its subfolders", 32).Checked = true;
            }
            AddOption(rbCustom, "Exclude by a custom rule:", 12).Checked = CustomOnly;
            AddLabel("Folder:");
            txtPath = AddTextBox(FolderPath, 32);
            AddLabel("Files matching (for example *.tmp):");
            txtFilter = AddTextBox("", 32);
            AddOption(chkRecurseCustom, "Apply to subfolders as well", 32).Checked = true;
            rbCustom.Visible = !CustomOnly;
            FinishLayout();
            btnOK.Click += new EventHandler(btnOK_Click);
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            if (rbCustom.Checked && (txtPath.Text.Trim() == "" || txtFilter.Text.Trim() == ""))
            {
                MessageBox.Show(this, "Please enter both a folder and a file filter.", "Incomplete rule", MessageBoxButtons.OK, MessageBoxIcon.Information);
                DialogResult = DialogResult.None;
            }
        }

        /// <summary>Leave out this one file.</summary>
        public bool ExcludeThisFileOnly { get { return rbThisFile.Checked; } }
        /// <summary>Leave out every file with this file's extension, everywhere.</summary>
        public bool ExcludeAllFilesWithTheSameExtension { get { return rbExtension.Checked; } }
        /// <summary>Leave out files with this extension in this file's folder.</summary>
        public bool ExcludeFilesInFolderWithTheSameExtension { get { return rbFolderExtension.Checked; } }
        /// <summary>The custom rule was chosen.</summary>
        public bool CustomExclude { get { return rbCustom.Checked; } }
        /// <summary>The folder rule also covers subfolders.</summary>
        public bool Recurse { get { return chkRecurse.Checked; } }
        /// <summary>The custom rule also covers subfolders.</summary>
        public bool RecurseCustom { get { return chkRecurseCustom.Checked; } }
        /// <summary>Folder of the custom rule.</summary>
        public string ExcludePath { get { return txtPath.Text.Trim(); } }
        /// <summary>File filter of the custom rule.</summary>
        public string ExcludeFilter { get { return txtFilter.Text.Trim(); } }
    }

    /// <summary>
    /// Asks whether an excluded file is to be backed up again, which drops the rule that excludes
    /// it, or whether the custom rules manager is to be opened.
    /// </summary>
    public class frmIncludeFolderDialog : BaseDialog
    {
        private XMLExclude taggedExclude = null;
        private bool openCustomRulesManager = false;

        /// <summary>
        /// Finds the rule in ExcludedFiles that leaves out FileFullName.
        /// </summary>
        public frmIncludeFolderDialog(string FileName, string Extension, string FileFullName, string FolderPath, List<XMLExclude> ExcludedFiles)
        {
            SetupDialog("Include in backups", 440);
            foreach (XMLExclude exclude in ExcludedFiles)
            {
                if (FileExcludeManager.Matches(exclude, FileFullName))
                {
                    taggedExclude = exclude;
                    break;
                }
            }
            if (taggedExclude != null)
            {
                AddLabel("'" + FileName + "' is excluded by the rule: files matching " + taggedExclude.FileFilter +
                    (taggedExclude.Path == "" ? " in every folder" : " in " + taggedExclude.Path) +
                    ".  Press OK to remove this rule and back up the file again.");
            }
            else
            {
                AddLabel("Press OK to back up '" + FileName + "' again.");
            }
            Button btnRules = AddControl(new Button(), 12, 24);
            btnRules.Text = "Manage custom rules...";
            btnRules.Width = 160;
            btnRules.Click += new EventHandler(btnRules_Click);
            FinishLayout();
        }

        private void btnRules_Click(object sender, EventArgs e)
        {
            openCustomRulesManager = true;
            DialogResult = DialogResult.Cancel;
        }

        /// <summary>The rule to drop, or null when no rule of the list excludes the file.</summary>
        public XMLExclude TaggedExclude { get { return taggedExclude; } }

        /// <summary>True when the dialog was left to open the custom rules manager.</summary>
        public bool OpenCustomRulesManager { get { return openCustomRulesManager; } }
    }

    /// <summary>
    /// Adds a file exclusion, chosen by the user, to the module that backs the file up.
    /// </summary>
    public static class FileExcludeManager
    {
        /// <summary>
        /// Asks how to exclude FilePath and saves the rule into each module that includes it.
        /// </summary>
        public static void ExcludeFile(IWin32Window Owner, string FilePath)
        {
            string folder = ParentFolder(FilePath);
            string name = FilePath.Substring(folder.Length).TrimStart('\\', '/');
            int dot = name.LastIndexOf('.');
            string extension = dot >= 0 ? name.Substring(dot) : "";

            frmExcludeFolderDialog dialog = new frmExcludeFolderDialog(name, extension, folder, false);
            if (dialog.ShowDialog(Owner) != DialogResult.OK)
            {
                dialog.Dispose();
                return;
            }
            XMLExclude exclude = new XMLExclude();
            exclude.Path = WhCopyUtilities.AddFinalSlashToPath(folder);
            exclude.Recursive = false;
            if (dialog.ExcludeThisFileOnly)
            {
                exclude.FileFilter = name;
            }
            else if (dialog.ExcludeAllFilesWithTheSameExtension)
            {
                exclude.Path = "";
                exclude.FileFilter = "*" + extension;
                exclude.Recursive = true;
            }
            else if (dialog.ExcludeFilesInFolderWithTheSameExtension)
            {
                exclude.FileFilter = "*" + extension;
                exclude.Recursive = dialog.Recurse;
            }
            else
            {
                exclude.Path = WhCopyUtilities.AddFinalSlashToPath(dialog.ExcludePath);
                exclude.FileFilter = dialog.ExcludeFilter;
                exclude.Recursive = dialog.RecurseCustom;
            }
            dialog.Dispose();

            List<XMLModule> targets = new List<XMLModule>();
            foreach (XMLModule module in Wormhole.SystemController.SystemController.Instance.GetModuleList())
            {
                foreach (XMLInclude include in module.IncludeList)
                {
                    if (Normalize(FilePath).StartsWith(Normalize(include.Path), StringComparison.OrdinalIgnoreCase) && !targets.Contains(module))
                    {
                        targets.Add(module);
                    }
                }
            }
            for (int i = 0; i < targets.Count; i++)
            {
                XMLModule target = targets[i];
                target.ExcludeList.Add(exclude);
                MessageEventArgs message = null;
                if (Wormhole.SystemController.SystemController.Instance.ModifyModuleDetails(ref target, i == targets.Count - 1, out message) == Definitions.ReturnResult.FAILURE)
                {
                    frmWhDialogBox box = new frmWhDialogBox(message);
                    box.ShowDialog(Owner);
                    box.Dispose();
                }
            }
        }

        /// <summary>
        /// True when the rule leaves out the file: its folder matches the rule's folder (or any
        /// folder below it when recursive, or every folder when the rule has no folder) and its
        /// name matches the rule's wildcard filter.
        /// </summary>
        internal static bool Matches(XMLExclude Exclude, string FileFullName)
        {
            string folder = Normalize(ParentFolder(FileFullName));
            string name = FileFullName.Substring(FileFullName.LastIndexOfAny(new char[] { '\\', '/' }) + 1);
            if (Exclude.Path != "")
            {
                string rule = Normalize(Exclude.Path);
                bool inFolder = string.Equals(folder, rule, StringComparison.OrdinalIgnoreCase) ||
                    (Exclude.Recursive && folder.StartsWith(rule, StringComparison.OrdinalIgnoreCase));
                if (!inFolder)
                {
                    return false;
                }
            }
            string pattern = "^" + Regex.Escape(Exclude.FileFilter ?? "").Replace("\\*", ".*").Replace("\\?", ".") + "$";
            return Regex.IsMatch(name, pattern, RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// The folder part of a path, split on '\' or '/'.
        /// </summary>
        private static string ParentFolder(string FilePath)
        {
            int cut = FilePath.TrimEnd('\\', '/').LastIndexOfAny(new char[] { '\\', '/' });
            return cut > 0 ? FilePath.Substring(0, cut) : FilePath;
        }

        /// <summary>
        /// A path with '\' separators and one final '\', for prefix tests.
        /// </summary>
        private static string Normalize(string Path)
        {
            return Path.Replace('/', '\\').TrimEnd('\\') + "\\";
        }
    }
}
