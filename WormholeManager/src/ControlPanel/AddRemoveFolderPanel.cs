/*
 * Hosts a folder browser where the user picks folders to include in or exclude from backup, and
 * turns those choices into backup modules. SetupFileSystemBrowser copies each module's includes
 * and excludes from the system controller into the browser's lists. Every edit in the browser
 * raises NewIncludeExcludePath, which marks the panel dirty and rebuilds the exclusion summary.
 * Save sorts the browser's includes into the "Main Module" or into a module named after a special
 * folder, attaches the excludes lying under each include, then modifies, removes or adds modules
 * through the controller. Cancel reloads from the modules, and the summary label opens a review
 * dialog whose changes feed back into the browser's lists.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Wormhole.Manager.ControlPanel
{
    public partial class AddRemoveFolderPanel : UserControl
    {
        /// <summary>
        /// Raised at the end of a completed Save, after the success message and after the dirty
        /// flag is cleared; it is not raised when Save returns early on a validation error.
        /// </summary>
        public event EventHandler SaveEvent;
        /// <summary>
        /// Raised by the Cancel button after the browser has been reloaded from the saved modules.
        /// </summary>
        public event EventHandler CancelEvent;
        /// <summary>
        /// Raised only from lannotoSmallButton1_ButtonClicked.
        /// </summary>
        public event EventHandler ReviewButtonClicked;

        /// <summary>
        /// Set when the browser reports a user edit, and cleared by SetupFileSystemBrowser, a
        /// completed Save and Cancel; it is exposed read-only through UnsavedChanges.
        /// </summary>
        private bool unsavedChanges = false;
        public bool UnsavedChanges { get { return unsavedChanges; } }

        /// <summary>
        /// Summary cache rebuilt by UpdateSummary on each browser change; its count drives the
        /// label text, and it is the list handed to the review dialog.
        /// </summary>
        private List<Wormhole.Common.XMLExclude> exclusions = new List<Wormhole.Common.XMLExclude>();

        /// <summary>
        /// The browser is set to list folders only, and its NewIncludeExcludePath event is hooked
        /// here so every include or exclude change reaches this panel.
        /// </summary>
        public AddRemoveFolderPanel()
        {
            InitializeComponent();
            fileSystemBrowser1.ShowFiles = false;
            fileSystemBrowser1.NewIncludeExcludePath += new Wormhole.Manager.Common.Controls.OnNewIncludeExcludeEvent(fileSystemBrowser1_NewIncludeExcludePath);
        }

        /// <summary>
        /// Asks the browser to load its nodes again; the include and exclude lists and the dirty
        /// flag are left as they are.
        /// </summary>
        public void RefreshTreeView()
        {
            fileSystemBrowser1.LoadNodes();
        }

        /// <summary>
        /// Passes the path straight to the browser to expand; no check is made here that the path
        /// exists.
        /// </summary>
        public void ExpandTreeViewPath(string Path)
        {
            fileSystemBrowser1.ExpandPath(Path);
        }

        /// <summary>
        /// This function retrieves each module and joins the lists of the inclusions and exclusions
        /// </summary>
        public void SetupFileSystemBrowser()
        {
            //Clear the include and exclude lists
            fileSystemBrowser1.IncludeList.Clear();
            // The three lists are emptied first so the loop below rebuilds them from the modules
            // alone; without this, entries from a previous setup or from unsaved edits would
            // remain.
            fileSystemBrowser1.ExcludeList.Clear();
            fileSystemBrowser1.ExcludedFilesList.Clear();
            // The designer leaves both dictionaries null, so they are created on the first call
            // and only cleared on later ones.
            if (fileSystemBrowser1.SpecialFolders == null)
            {
                fileSystemBrowser1.SpecialFolders = new Dictionary<string, Wormhole.Common.XMLModule>();
            }
            fileSystemBrowser1.SpecialFolders.Clear();
            if (fileSystemBrowser1.SpecialFolderList == null)
            {
                fileSystemBrowser1.SpecialFolderList = new Dictionary<string, string>();
            }
            fileSystemBrowser1.SpecialFolderList.Clear();

            // With no modules, RegisterDefaultExcludes is used; once any module exists,
            // ReloadDefaultExcludes is used instead. Save writes them back through
            // SerializeDefaultExcludes.
            if (SystemController.SystemController.Instance.GetModuleList().Count == 0)
            {
                fileSystemBrowser1.RegisterDefaultExcludes();
            }
            else
            {
                fileSystemBrowser1.ReloadDefaultExcludes();
            }

            //Retrieve the include list and exclude list from each available module, then add them to
            //the current include list and exclude list.
            foreach (Wormhole.Common.XMLModule Module in SystemController.SystemController.Instance.GetModuleList())
            {
                // The module named "Main Module" holds the ordinary folders: all of its includes
                // go to the browser's include list, deduplicated by path.
                if (Module.ModuleName == "Main Module")
                {
                    foreach (Wormhole.Common.XMLInclude Include in Module.IncludeList)
                    {
                        if (!fileSystemBrowser1.IncludeList.Contains(Include.Path))
                        {
                            fileSystemBrowser1.IncludeList.Add(Include.Path);
                        }
                    }
                    foreach (Wormhole.Common.XMLExclude Exclude in Module.ExcludeList)
                    {
                        // An exclude with an empty FileFilter is a folder exclusion, kept as a
                        // bare path in ExcludeList; one with a filter is kept whole in
                        // ExcludedFilesList so its filter and Recursive flag survive. Save and
                        // UpdateSummary rely on the same split.
                        if (Exclude.FileFilter == "")
                        {
                            fileSystemBrowser1.ExcludeList.Add(Exclude.Path);
                        }
                        else
                        {
                            fileSystemBrowser1.ExcludedFilesList.Add(Exclude);
                        }
                    }
                }
                else
                {
                    // Any other module is treated as a special folder, and only its first include
                    // path is registered, under the module name. A module with no includes, or
                    // whose name is already registered, is skipped entirely, its excludes
                    // included.
                    if (!fileSystemBrowser1.SpecialFolderList.ContainsKey(Module.ModuleName) && Module.IncludeList.Count > 0)
                    {
                        fileSystemBrowser1.SpecialFolderList.Add(Module.ModuleName, Module.IncludeList[0].Path);
                        //Make sure special folders are not inside their own exclusion list.
                        if (fileSystemBrowser1.ExcludeList.Contains(Module.IncludeList[0].Path))
                        {
                            // Save adds each special folder path as an exclusion of the main
                            // module, so that exclusion is dropped here to keep the folder shown
                            // as included. This check only sees excludes added by modules earlier
                            // in the list.
                            fileSystemBrowser1.ExcludeList.Remove(Module.IncludeList[0].Path);
                        }
                        if (!fileSystemBrowser1.IncludeList.Contains(Module.IncludeList[0].Path))
                        {
                            fileSystemBrowser1.IncludeList.Add(Module.IncludeList[0].Path);
                        }
                        foreach (Wormhole.Common.XMLExclude Exclude in Module.ExcludeList)
                        {
                            if (Exclude.FileFilter == "")
                            {
                                fileSystemBrowser1.ExcludeList.Add(Exclude.Path);
                            }
                            else
                            {
                                fileSystemBrowser1.ExcludedFilesList.Add(Exclude);
                            }
                        }
                    }
                }
            }

            // The tree is built only after all lists are filled, and the panel is then marked
            // clean because the lists now match the saved modules.
            fileSystemBrowser1.LoadNodes();
            //Enable or Disable the Save and Cancel buttons
            unsavedChanges = false;
            btnSave.Enabled = false;
            btnCancel.Enabled = false;
        }

        /// <summary>
        /// TriggeredByRefresh separates changes the browser makes while reloading from user edits.
        /// Only user edits enable Save and Cancel and set the dirty flag, but the summary is
        /// rebuilt in both cases.
        /// </summary>
        private void fileSystemBrowser1_NewIncludeExcludePath(object sender, bool TriggeredByRefresh)
        {
            if (!TriggeredByRefresh)
            {
                btnSave.Enabled = true;
                btnCancel.Enabled = true;
                unsavedChanges = true;
            }
            UpdateSummary();
        }

        // Sets the visibility of the summary label based upon whether
        // you have items added to backup, and sets its content to
        // your exclusions.
        private void UpdateSummary()
        {
            // The summary bar is shown only while at least one folder is included.
            if (fileSystemBrowser1.IncludeList.Count == 0)
            {
                pnlSummary.Visible = false;
            }
            else
            {
                pnlSummary.Visible = true;
            }

            // The cache is rebuilt from scratch on each call. PrepareSpecialFolderPaths is called
            // before SpecialFolderList is read below, the same order Save uses.
            exclusions.Clear();
            fileSystemBrowser1.PrepareSpecialFolderPaths();
            foreach (string Include in fileSystemBrowser1.IncludeList)
            {
                //Directory exclusions
                foreach (string Exclude in fileSystemBrowser1.ExcludeList)
                {
                    // A folder exclusion counts when its path starts with an included path, unless
                    // it is itself a special folder path, since Save adds those itself. Example:
                    // include C:\Data with exclude C:\Data\Temp gives one entry. An exclusion
                    // lying under two includes is counted once because of ExclusionAlreadyCached.
                    if (Exclude.StartsWith(Include) && !fileSystemBrowser1.SpecialFolderList.ContainsValue(Exclude))
                    {
                        Wormhole.Common.XMLExclude e = new Wormhole.Common.XMLExclude();
                        e.Path = Exclude;
                        e.FileFilter = "";
                        if (!ExclusionAlreadyCached(e))
                        {
                            exclusions.Add(e);
                        }
                    }
                }
                //File exclusions
                foreach (Wormhole.Common.XMLExclude Exclude in fileSystemBrowser1.ExcludedFilesList)
                {
                    // File exclusions compare both paths after PathTools.PreparePath. When the
                    // prefix test fails, an exclusion with an empty Path is still counted,
                    // matching how Save attaches such exclusions to every include's module.
                    if (Manager.Common.PathTools.PreparePath(Exclude.Path).StartsWith(Manager.Common.PathTools.PreparePath(Include)))
                    {
                        if (!ExclusionAlreadyCached(Exclude))
                        {
                            exclusions.Add(Exclude);
                        }
                    }
                    else if (Exclude.Path == "")
                    {
                        if (!ExclusionAlreadyCached(Exclude))
                        {
                            exclusions.Add(Exclude);
                        }
                    }
                }
            }

            // Example: 1 entry gives "You currently have 1 exclusion...", and 3 entries give "...3
            // exclusions...". With a nonzero count, the label turns red with a hand cursor to show
            // it can be clicked to open the review dialog.
            lblExclusions.Text = string.Format("You currently have {0} {1}...", exclusions.Count, exclusions.Count == 1 ? "exclusion" : "exclusions");
            if (exclusions.Count > 0)
            {
                lblExclusions.ForeColor = System.Drawing.Color.Red;
                lblExclusions.Cursor = Cursors.Hand;                
            }
            else
            {
                lblExclusions.ForeColor = System.Drawing.Color.DimGray;
                lblExclusions.Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// Two exclusions are the same when FileFilter, Path and Recursive all match. The scan is
        /// linear, so building the summary takes time in proportion to the square of the exclusion
        /// count.
        /// </summary>
        private bool ExclusionAlreadyCached(Wormhole.Common.XMLExclude Exclude)
        {
            foreach (Wormhole.Common.XMLExclude e in exclusions)
            {
                if (e.FileFilter == Exclude.FileFilter &&
                    e.Path == Exclude.Path &&
                    e.Recursive == Exclude.Recursive)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// A running backup does not block the save; the user is only told that the settings apply
        /// after it. The UISystemController size fields are reset so the backup size is worked out
        /// again for the new folder set.
        /// </summary>
        private void btnSave_Click(object sender, EventArgs e)
        {
            if (SystemController.SystemController.Instance.IsAnyModuleBusy())
            {
                MessageBox.Show(this, Wormhole.Common.ProductBrandManager.ProductName + " is currently busy performing a backup.  Your new settings will be applied once the backup is complete.", "The new settings will be applied when the current backup is completed.", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            UISystemController.SizeCalculationRequired = true;
            UISystemController.BackupSize = 0;
            UISystemController.BackupSizeLabel = "";
            Save();
        }

        /// <summary>
        /// Returns true when the destination lies inside an include or an include lies inside the
        /// destination, using plain string prefixes after AddFinalSlashToPath. Example: include
        /// C:\Data with destination C:\Data\Backups\X matches because the destination starts with
        /// the include.
        /// </summary>
        private bool DriveFolderContainsInclude(string BackupDestination)
        {
            BackupDestination = Wormhole.Common.WhCopyUtilities.AddFinalSlashToPath(BackupDestination);
            foreach (string Include in fileSystemBrowser1.IncludeList)
            {
                if (Include.StartsWith(BackupDestination) || BackupDestination.StartsWith(Include))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// This function saves the inclusions and exclusions selected by the user.
        /// </summary>
        private void Save()
        {
            SystemController.MessageEventArgs e = null;
            Wormhole.Common.LogicalDrive chosenDrive = new Wormhole.Common.LogicalDrive();
            // Validation runs first, and each failure returns before any module is touched:
            // destination inside an include, then no includes, then network drive mapping. The
            // destination check is skipped when GetChosenDrive returns FAILURE.
            if (SystemController.SystemController.Instance.GetChosenDrive(ref chosenDrive, out e) != Wormhole.Common.Definitions.ReturnResult.FAILURE)
            {
                string chosenFolder = SystemController.SystemController.Instance.GetDestinationFolder();
                // The path is built as drive, optional folder, then ROOT_DEST. Example: DeviceID
                // E: with folder Backups gives E:\Backups\ followed by ROOT_DEST, and with no
                // folder it gives E:\ followed by ROOT_DEST.
                if (DriveFolderContainsInclude(chosenDrive.DeviceID + (chosenFolder.Length > 0 ? @"\" : "") + chosenFolder + @"\" + Wormhole.Common.ProductBrandManager.ROOT_DEST))
                {
                    MessageBox.Show(this, "You cannot backup a folder which contains the folder where " + Wormhole.Common.ProductBrandManager.ProductName + " is backing up your files to.", "The selected folder cannot be backed up.", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
            }

            if (fileSystemBrowser1.IncludeList.Count == 0)
            {
                MessageBox.Show(this, "You must include at least one folder in your Backup Plan.", "Please choose a folder", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // Check that the selected network drive credentials are valid
            if (!fileSystemBrowser1.MapNetworkDrives())
            {
                // A false result from MapNetworkDrives ends the save here; this method shows no
                // message for it.
                return;
            }

            // addedModules maps module names to the objects being rebuilt, and modulesToUpdate
            // keeps the order in which they will be sent to the controller.
            fileSystemBrowser1.PrepareSpecialFolderPaths();
            Dictionary<string, Wormhole.Common.XMLModule> addedModules = new Dictionary<string, Wormhole.Common.XMLModule>();
            List<Wormhole.Common.XMLModule> modulesToUpdate = new List<Wormhole.Common.XMLModule>();

            // Each existing module has its lists cleared and is queued, so a module that gets no
            // include below ends up with an empty IncludeList and is removed in the apply loop. A
            // duplicate module name would make Dictionary.Add throw ArgumentException.
            foreach (Wormhole.Common.XMLModule Module in SystemController.SystemController.Instance.GetModuleList())
            {
                Module.IncludeList.Clear();
                Module.ExcludeList.Clear();
                modulesToUpdate.Add(Module);
                addedModules.Add(Module.ModuleName, Module);
            }
            List<Wormhole.Common.LogicalDrive> logicalDriveList = new List<Wormhole.Common.LogicalDrive>();
            SystemController.SystemController.Instance.ListLogicalDrives(ref logicalDriveList);
            List<Wormhole.Common.LogicalDrive> logicalDriveListWeak = new List<Wormhole.Common.LogicalDrive>();
            try
            {
                foreach (Wormhole.Common.LogicalDrive drive in logicalDriveList)
                {
                    logicalDriveListWeak.Add(drive);
                }
            }
            catch (Exception ex)
            {
                UICommon.UILogProvider.WriteToLog("Error enumerating logical drives. ERROR: " + ex.Message);
            }

            foreach (string IncludePath in fileSystemBrowser1.IncludeList)
            {
                //Determine if this include is a special folder. If so, place it in the module it
                //belongs to. Else, sort the data into the main module
                System.IO.DirectoryInfo cdi = new System.IO.DirectoryInfo(IncludePath);
                Wormhole.Common.XMLModule TargetModule = null;
                // An include whose path is a SpecialFolderList value goes to the module named by
                // that key; if several keys share the path, the last key seen wins. A module
                // already in addedModules is reused; otherwise it is taken from SpecialFolders
                // when present, or else made by ModuleDefaults.Create.
                if (fileSystemBrowser1.SpecialFolderList.ContainsValue(IncludePath))
                {
                    string SpecialFolderName = "";
                    foreach (KeyValuePair<string, string> Folder in fileSystemBrowser1.SpecialFolderList)
                    {
                        if (Folder.Value == IncludePath)
                        {
                            SpecialFolderName = Folder.Key;
                        }
                    }
                    if (addedModules.ContainsKey(SpecialFolderName))
                    {
                        TargetModule = addedModules[SpecialFolderName];
                        if (!modulesToUpdate.Contains(TargetModule))
                        {
                            modulesToUpdate.Add(TargetModule);
                        }
                    }
                    else
                    {
                        if (fileSystemBrowser1.SpecialFolders.ContainsKey(SpecialFolderName))
                        {
                            // Preserve settings for Special Folder modules
                            TargetModule = fileSystemBrowser1.SpecialFolders[SpecialFolderName];
                        }
                        else
                        {
                            TargetModule = Wormhole.Manager.Common.ModuleDefaults.Create(SpecialFolderName, true);
                        }
                        addedModules.Add(SpecialFolderName, TargetModule);
                        modulesToUpdate.Add(TargetModule);
                    }
                }
                else
                {
                    // Every other include goes to "Main Module", which is created with
                    // ModuleDefaults.Create when no such module exists yet.
                    if (addedModules.ContainsKey("Main Module"))
                    {
                        TargetModule = addedModules["Main Module"];
                        if (!modulesToUpdate.Contains(TargetModule))
                        {
                            modulesToUpdate.Add(TargetModule);
                        }
                    }
                    else
                    {
                        TargetModule = Wormhole.Manager.Common.ModuleDefaults.Create("Main Module", false);
                        addedModules.Add("Main Module", TargetModule);
                        modulesToUpdate.Add(TargetModule);
                    }
                }

                // Includes are stored as DirectoryInfo.FullName, the absolute form of the path. A
                // path already in the target module is logged instead of being added twice.
                bool includeAlreadyExists = false;
                foreach (Wormhole.Common.XMLInclude include in TargetModule.IncludeList)
                {
                    if (include.Path == cdi.FullName)
                    {
                        includeAlreadyExists = true;
                        break;
                    }
                }
                if (!includeAlreadyExists)
                {
                    Wormhole.Common.XMLInclude newInclude = new Wormhole.Common.XMLInclude();
                    newInclude.Path = cdi.FullName;
                    TargetModule.IncludeList.Add(newInclude);
                }
                else
                {
                    Wormhole.UICommon.UILogProvider.WriteToLog("Include not added to XMLMaster because it already exists: " + cdi.FullName);
                }

                // Using PlusMinus system as a fall-back. It will re-check for nested exclusions in second-order modules as well.

                //Now that everything's from the special folders is moved into their modules, add all the exclusions that are contained
                //within this include into the module
                if (TargetModule.ModuleName == "Main Module")
                {
                    // For the main module, each special folder path under this include is added as
                    // an exclusion, so those folders are backed up only by their own modules.
                    // Example: include C:\Users\Me with special folder C:\Users\Me\Documents gives
                    // the main module an exclusion of C:\Users\Me\Documents.
                    foreach (string additionalExclude in fileSystemBrowser1.SpecialFolderList.Values)
                    {
                        if (additionalExclude.StartsWith(IncludePath))
                        {
                            Wormhole.Common.XMLExclude toAdd = new Wormhole.Common.XMLExclude();
                            toAdd.Path = additionalExclude;
                            toAdd.FileFilter = "";
                            bool toBeAdded = true;
                            foreach (Wormhole.Common.XMLExclude existingExclude in TargetModule.ExcludeList)
                            {
                                if (existingExclude.Path == toAdd.Path &&
                                    existingExclude.FileFilter == toAdd.FileFilter &&
                                    existingExclude.Recursive == toAdd.Recursive)
                                {
                                    // Skip this duplicate exclusion
                                    toBeAdded = false;
                                }
                            }
                            if (toBeAdded) TargetModule.ExcludeList.Add(toAdd);
                        }
                    }
                }
                // Folder exclusions under this include go to whichever module received the
                // include, except an exclusion equal to the include itself. Each one is skipped if
                // an entry with the same Path, FileFilter and Recursive is already there.
                foreach (string additionalExclude in fileSystemBrowser1.ExcludeList)
                {
                    if (additionalExclude.StartsWith(IncludePath) && additionalExclude != IncludePath)
                    {
                        Wormhole.Common.XMLExclude toAdd = new Wormhole.Common.XMLExclude();
                        toAdd.Path = additionalExclude;
                        toAdd.FileFilter = "";
                        bool toBeAdded = true;
                        foreach (Wormhole.Common.XMLExclude existingExclude in TargetModule.ExcludeList)
                        {
                            if (existingExclude.Path == toAdd.Path &&
                                existingExclude.FileFilter == toAdd.FileFilter &&
                                existingExclude.Recursive == toAdd.Recursive)
                            {
                                // Skip this duplicate exclusion
                                toBeAdded = false;
                            }
                        }
                        if (toBeAdded) TargetModule.ExcludeList.Add(toAdd);
                    }
                }
                // File exclusions use the same PreparePath prefix test as UpdateSummary. One with
                // an empty Path is added to the target module of every include.
                foreach (Wormhole.Common.XMLExclude FileExclude in fileSystemBrowser1.ExcludedFilesList)
                {
                    if (Manager.Common.PathTools.PreparePath(FileExclude.Path).StartsWith(Manager.Common.PathTools.PreparePath(IncludePath)))
                    {
                        bool toBeAdded = true;
                        foreach (Wormhole.Common.XMLExclude existingExclude in TargetModule.ExcludeList)
                        {
                            if (existingExclude.Path == FileExclude.Path &&
                                existingExclude.FileFilter == FileExclude.FileFilter &&
                                existingExclude.Recursive == FileExclude.Recursive)
                            {
                                // Skip this duplicate exclusion
                                toBeAdded = false;
                            }
                        }
                        if (toBeAdded) TargetModule.ExcludeList.Add(FileExclude);
                    }
                    else if (FileExclude.Path == "")
                    {
                        bool toBeAdded = true;
                        foreach (Wormhole.Common.XMLExclude existingExclude in TargetModule.ExcludeList)
                        {
                            if (existingExclude.Path == FileExclude.Path &&
                                existingExclude.FileFilter == FileExclude.FileFilter &&
                                existingExclude.Recursive == FileExclude.Recursive)
                            {
                                // Skip this duplicate exclusion
                                toBeAdded = false;
                            }
                        }
                        if (toBeAdded) TargetModule.ExcludeList.Add(FileExclude);
                    }
                }
            }
            //Make sure Main Module always exists
            if (!addedModules.ContainsKey("Main Module") || addedModules["Main Module"].IncludeList.Count == 0)
            {
                // The main module must end up with at least one include, so a plan made only of
                // special folders is refused here before any controller call.
                MessageBox.Show(this, "You must include at least one normal folder in your Backup Plan besides your special folders.", "Please choose a normal folder", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // The names present now decide the action for each queued module: an existing one with
            // includes is modified, an existing one left empty has its log cleaned and is then
            // removed, and any other is added and then started.
            List<Wormhole.Common.XMLModule> currentlyPresentModules = SystemController.SystemController.Instance.GetModuleList();
            List<string> currentlyPresentModuleNames = new List<string>();
            foreach (Wormhole.Common.XMLModule m in currentlyPresentModules)
            {
                currentlyPresentModuleNames.Add(m.ModuleName);
            }

            foreach (Wormhole.Common.XMLModule m in modulesToUpdate)
            {
                if (currentlyPresentModuleNames.Contains(m.ModuleName))
                {
                    Wormhole.Common.XMLModule tmpModule = m;
                    if (tmpModule.IncludeList.Count > 0)
                    {
                        //Modify module
                        if (SystemController.SystemController.Instance.ModifyModuleDetails(ref tmpModule, true, out e) == Wormhole.Common.Definitions.ReturnResult.FAILURE)
                        {
                            // Each controller failure shows the returned MessageEventArgs in a
                            // dialog, and the loop goes on with the next module.
                            UICommon.frmWhDialogBox wb = new UICommon.frmWhDialogBox(e);
                            wb.ShowDialog(this);
                            wb.Dispose();
                        }
                    }
                    else
                    {
                        //Remove module
                        if (SystemController.SystemController.Instance.CleanLogFile(tmpModule.ModuleName, false, out e) == Wormhole.Common.Definitions.ReturnResult.FAILURE)
                        {
                            // A failure to clean the log is only written to the console; removal
                            // is still attempted.
                            Console.WriteLine("Cannot clean module log file: " + tmpModule.ModuleName);
                        }
                        if (SystemController.SystemController.Instance.RemoveModule(tmpModule.ModuleName, true, out e) == Wormhole.Common.Definitions.ReturnResult.FAILURE)
                        {
                            UICommon.frmWhDialogBox b = new UICommon.frmWhDialogBox(e);
                            b.ShowDialog(this);
                            b.Dispose();
                        }
                    }
                }
                else
                {
                    // [[Adding modules but not starting backups]]
                    UISystemController.AutoStartNewModuleBackup = false;
                    // AutoStartNewModuleBackup is set to false before AddModule, and the new
                    // module is then started explicitly with StartModule.
                    Wormhole.Common.XMLModule tmpModuleForAddition = m;
                    if (SystemController.SystemController.Instance.AddModule(ref tmpModuleForAddition, true, out e) == Wormhole.Common.Definitions.ReturnResult.FAILURE)
                    {
                        UICommon.frmWhDialogBox b = new UICommon.frmWhDialogBox(e);
                        b.ShowDialog(this);
                        b.Dispose();
                    }
                    List<string> moduleToStart = new List<string>();
                    moduleToStart.Add(tmpModuleForAddition.ModuleName);
                    if (SystemController.SystemController.Instance.StartModule(moduleToStart, out e) == Wormhole.Common.Definitions.ReturnResult.FAILURE)
                    {
                        UICommon.frmWhDialogBox b = new UICommon.frmWhDialogBox(e);
                        b.ShowDialog(this);
                        b.Dispose();
                    }
                }
            }
            // SerializeDefaultExcludes runs only after the module loop. The panel is marked clean
            // before SaveEvent is raised, so handlers see no unsaved changes.
            fileSystemBrowser1.SerializeDefaultExcludes();
            MessageBox.Show(this, "The new backup folder settings have been saved successfully", "New Settings Saved", MessageBoxButtons.OK, MessageBoxIcon.Information);
            btnSave.Enabled = false;
            btnCancel.Enabled = false;
            unsavedChanges = false;
            if (SaveEvent != null)
            {
                SaveEvent(this, new EventArgs());
            }
        }

        /// <summary>
        /// Reloading from the modules discards every unsaved include and exclude edit before
        /// CancelEvent is raised.
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            SetupFileSystemBrowser();
            btnSave.Enabled = false;
            btnCancel.Enabled = false;
            unsavedChanges = false;
            if (CancelEvent != null)
            {
                CancelEvent(this, new EventArgs());
            }
        }

        /// <summary>
        /// The review dialog gets the current summary cache. On OK, added exclusions go to
        /// ExcludedFilesList, and a removed folder exclusion is taken out of ExcludeList by path,
        /// which removes only its first occurrence.
        /// </summary>
        private void lblExclusions_Click(object sender, EventArgs e)
        {
            try
            {
                frmExclusionReview toBeModified = new frmExclusionReview(exclusions);

                if (toBeModified.ShowDialog(this) == DialogResult.OK)
                {
                    foreach (Wormhole.Common.XMLExclude newExcludes in toBeModified.ExclusionsToAdd)
                    {
                        fileSystemBrowser1.ExcludedFilesList.Add(newExcludes);
                    }
                    foreach (Wormhole.Common.XMLExclude toDelete in toBeModified.ExclusionsToRemove)
                    {
                        if (toDelete.FileFilter == "")
                        {
                            fileSystemBrowser1.ExcludeList.Remove(toDelete.Path);
                        }
                        else
                        {
                            // Matches are gathered first and removed afterwards, because removing
                            // from a List while a foreach enumerates it throws
                            // InvalidOperationException.
                            List<Wormhole.Common.XMLExclude> toRemove = new List<Wormhole.Common.XMLExclude>();
                            foreach (Wormhole.Common.XMLExclude exclude in fileSystemBrowser1.ExcludedFilesList)
                            {
                                if (exclude.Path == toDelete.Path &&
                                   exclude.FileFilter == toDelete.FileFilter &&
                                   exclude.Recursive == toDelete.Recursive)
                                {
                                    toRemove.Add(exclude);
                                }
                            }
                            foreach (Wormhole.Common.XMLExclude remove in toRemove)
                            {
                                fileSystemBrowser1.ExcludedFilesList.Remove(remove);
                            }
                        }
                    }
                    // The browser reparses and redraws only when the dialog added or removed
                    // something.
                    if (toBeModified.ExclusionsToAdd.Count > 0 || toBeModified.ExclusionsToRemove.Count > 0)
                    {
                        fileSystemBrowser1.ParsePathList(false);
                        fileSystemBrowser1.RedrawTreeView();
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception from the dialog or the list updates is shown as a retry message
                // and logged, and changes already made to the lists stay in place.
                MessageBox.Show(this, "Please try again.", "Unable to update your exclusions", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Wormhole.UICommon.UILogProvider.WriteToLog("Unable to update exclusions: " + ex.Message);
            }
        }

        /// <summary>
        /// Raises ReviewButtonClicked with this panel as sender when a handler is attached.
        /// </summary>
        private void lannotoSmallButton1_ButtonClicked(object sender, EventArgs e)
        {
            if (ReviewButtonClicked != null)
            {
                ReviewButtonClicked(this, new EventArgs());
            }
        }
    }
}
