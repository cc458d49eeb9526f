/*
 * Builds the wizard page where the user chooses between backing up the whole user profile and
 * picking folders by hand, and turns that choice into modules on the shared backup plan. The
 * constructor calls BuildModuleList once, which fills a two-group list view from the profile's
 * top-level folders and from module templates, and records hidden or system profile folders in
 * excludeList. When the wizard moves on in automatic mode, GetNextScreen calls SaveInput, which
 * creates one profile-wide module and adds excludes gathered by RegisterDefaultExcludes. SaveInput
 * then adds the checked template modules and calls SerializeDefaultExcludes, which writes
 * defaultExcludeList to a text file in the same format RegisterDefaultExcludes reads back.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Wormhole.Common;
using Wormhole.Manager.Common;
using Wormhole.UICommon;

namespace Wormhole.Manager.SetupWizard
{
    public partial class SetupWizardBackupSource : BaseSetupWizardScreen
    {
        #region Public Properties
        /// <summary>
        /// True when the "backup everything" radio button is selected; the designer checks it by
        /// default, and both radio buttons share this control as parent, so only one of AutoSetup
        /// and ManualSetup can be true at a time.
        /// </summary>
        public bool AutoSetup
        {
            get
            {
                return rbEverything.Checked;
            }
        }

        /// <summary>
        /// True when the user asked to pick folders themselves; GetNextScreen uses it to route to
        /// the options screen instead of saving here.
        /// </summary>
        public bool ManualSetup
        {
            get
            {
                return rbManual.Checked;
            }
        }
        #endregion

        #region Private Variables
        /// <summary>
        /// Profile folders that BuildModuleList left out of the list because they are hidden or
        /// system, each with a trailing slash; SaveInput copies them into the profile module's
        /// excludes.
        /// </summary>
        private List<XMLExclude> excludeList = new List<XMLExclude>();
        /// <summary>
        /// Every exclude produced by RegisterDefaultExcludes, including lines read from both
        /// exclude files; SerializeDefaultExcludes writes this list out, so RegisterDefaultExcludes
        /// must run first.
        /// </summary>
        private List<XMLExclude> defaultExcludeList = new List<XMLExclude>();
        #endregion

        #region class public

        /// <summary>
        /// Requires the owning wizard, which the base class keeps for screen navigation.
        /// </summary>
        public SetupWizardBackupSource(frmSetupWizard Wizard)
            : base(Wizard)
        {

            InitializeComponent();
            // Swaps the product-name placeholder in the designer text for the branded short name.
            textBox1.Text = textBox1.Text.Replace("[%Product Name%]", ProductBrandManager.ShortProductName);

            // The folder list is built once here, so it reflects the disk as it was when this
            // screen was created.
            BuildModuleList();
        }

        #endregion

        #region Private Helper Methods
        /// <summary>
        /// Fills lstDocumentsAndSettingsFolders with two groups: group 0 holds the profile's
        /// top-level folders tagged with their full path, group 1 holds template modules tagged
        /// with an XMLModule; SaveInput relies on this group order and on these tag types.
        /// </summary>
        private void BuildModuleList()
        {
            try
            {
                // Clearing first keeps a rebuild from duplicating rows or excludes.
                excludeList.Clear();
                lstDocumentsAndSettingsFolders.Groups.Clear();
                lstDocumentsAndSettingsFolders.Items.Clear();
                ListViewGroup group = null;

                // The profile root is read from the USERPROFILE environment variable; a missing
                // variable makes this throw and the catch below ends the whole build.
                DirectoryInfo info = new DirectoryInfo(Environment.GetEnvironmentVariable("USERPROFILE"));
                group = lstDocumentsAndSettingsFolders.Groups.Add(StatusMessages.GetMessageString("SETUPWIZARDBACKUPSOURCEOPTIONS_USERPROFILEGROUP_KEY"), StatusMessages.GetMessageString("SETUPWIZARDBACKUPSOURCEOPTIONS_USERPROFILEGROUP_HEADER"));

                foreach (DirectoryInfo profileFolder in info.GetDirectories())
                {
                    // A folder is listed when its attributes name neither Hidden nor System, or
                    // when it is the start of one of the three application-data paths, so AppData
                    // stays visible even if hidden; every other folder goes to the exclude list.
                    if ((!profileFolder.Attributes.ToString().Contains("Hidden") && !profileFolder.Attributes.ToString().Contains("System")) ||
                        (Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData).StartsWith(profileFolder.FullName)) ||
                        (Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData).StartsWith(profileFolder.FullName)) ||
                        (Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData).StartsWith(profileFolder.FullName)))
                    {
                        // Because the three tests are joined with OR, a folder is dropped here
                        // only when it is at once a reparse point, hidden and system.
                        if ((profileFolder.Attributes & FileAttributes.ReparsePoint) == 0 || (profileFolder.Attributes & FileAttributes.Hidden) == 0 || (profileFolder.Attributes & FileAttributes.System) == 0)
                        {
                            int imgindex = GetImageIndex(profileFolder.FullName, profileFolder.Name);
                            ListViewItem item = lstDocumentsAndSettingsFolders.Items.Add(profileFolder.Name, imgindex);
                            item.UseItemStyleForSubItems = false;
                            item.Checked = true;
                            // Application-data folders, the parent of LocalApplicationData and any
                            // folder named .ssh are listed but start unchecked; for example a
                            // LocalApplicationData of ...\AppData\Local is cut at its last slash
                            // to give ...\AppData, which then matches the AppData folder.
                            if ((profileFolder.FullName == Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)) ||
                                (profileFolder.FullName == Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData)) ||
                                (profileFolder.FullName == Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData)) ||
                                (profileFolder.FullName == Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData).Substring(0, Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData).LastIndexOfAny(new char[] { '\\', '/' }))) ||
                                (profileFolder.Name == ".ssh"))
                            {
                                item.Checked = false;
                            }
                            item.Group = group;
                            // The full path stored here is what SaveInput turns into an exclude
                            // when the item is unchecked.
                            item.Tag = profileFolder.FullName;

                            string contents = "";
                            // Builds the grey second column as a comma list of visible subfolders,
                            // with My Pictures and My Music moved to the front; for subfolders A,
                            // Music, B found in that order the text goes "A", then "Music, A",
                            // then "Music, A, B".
                            foreach (DirectoryInfo dir in profileFolder.GetDirectories())
                            {
                                if (!dir.Attributes.ToString().Contains("Hidden") && !dir.Attributes.ToString().Contains("System"))
                                {
                                    if (dir.FullName.Equals(Environment.GetFolderPath(Environment.SpecialFolder.MyPictures)) ||
                                        dir.FullName.Equals(Environment.GetFolderPath(Environment.SpecialFolder.MyMusic)))
                                    {
                                        if (contents != "")
                                        {
                                            contents = dir.Name + ", " + contents;
                                        }
                                        else
                                        {
                                            contents += dir.Name;
                                        }
                                    }
                                    else
                                    {
                                        if (contents != "")
                                        {
                                            contents += ", ";
                                        }
                                        contents += dir.Name;
                                    }
                                }
                            }
                            ListViewItem.ListViewSubItem sub1 = item.SubItems.Add(contents);
                            sub1.ForeColor = Color.Gray;
                            sub1.Font = new Font("Arial", 8F, FontStyle.Italic);
                        }
                    }
                    else
                    {
                        //add this directory to the default excludes
                        XMLExclude excludePath = new XMLExclude();
                        // Stored with a final slash so the exclude names the folder itself rather
                        // than any path that merely begins with the same text.
                        excludePath.Path = WhCopyUtilities.AddFinalSlashToPath(profileFolder.FullName);
                        excludeList.Add(excludePath);

                    }
                }

                // Module templates are read from WhModuleTypes.xml in the working directory; if
                // this fails, group 1 is never added and SaveInput skips its template loop.
                WhModuleTypes types = WhModuleTypes.Deserialize("WhModuleTypes.xml");

                group = lstDocumentsAndSettingsFolders.Groups.Add(StatusMessages.GetMessageString("SETUPWIZARDBACKUPSOURCEOPTIONS_SPECIALITEMSGROUP_KEY"), StatusMessages.GetMessageString("SETUPWIZARDBACKUPSOURCEOPTIONS_SPECIALITEMSGROUP_HEADER"));

                foreach (WhModuleType type in types.ModuleTypes)
                {
                    // A special folder this machine does not have resolves to "" and cannot be backed up.
                    if (type.ModulePath == "")
                    {
                        continue;
                    }
                    XMLModule newModule = new XMLModule();
                    newModule.ModuleName = type.ModuleName;
                    newModule.UseFSWList = false;

                    XMLInclude include = new XMLInclude();
                    include.Path = type.ModulePath;
                    newModule.IncludeList.Add(include);

                    int imageindex = 0;
                    // TryParse leaves 0 on a missing or non-numeric index, so such templates show
                    // the first icon.
                    Int32.TryParse(type.ModuleImageIndex, out imageindex);

                    ListViewItem item = lstDocumentsAndSettingsFolders.Items.Add(newModule.ModuleName, imageindex);
                    // The tag keeps the module built here, which SaveInput casts back and adds to
                    // the plan when the row stays checked.
                    item.Tag = newModule;
                    item.UseItemStyleForSubItems = false;
                    item.Checked = true;
                    item.Group = group;
                }
            }
            catch
            {

                // Any failure stops the build silently, leaving whatever rows and excludes were
                // added before it.
                Console.WriteLine("Cannot load module templates.");
            }
        }

        /// <summary>
        /// Maps a folder name to a position in imgMyDocumentsIcons as keyed in the designer, with
        /// the older "My ..." names sharing the index of their newer counterparts; the match is
        /// exact and case-sensitive.
        /// </summary>
        private int GetImageIndex(string Path, string Name)
        {
            switch (Name)
            {
                case "Contacts": return 1;
                case "Desktop": return 2;
                case "Documents": return 3;
                case "My Documents": return 3;
                case "Downloads": return 4;
                case "Favorites": return 5;
                case "Links": return 6;
                case "Music": return 7;
                case "My Music": return 7;
                case "Pictures": return 8;
                case "My Pictures": return 8;
                case "Saved Games": return 9;
                case "Videos": return 10;
                case "My Videos": return 10;
            }

            // Unknown names get index 0, the generic folder icon.
            return 0;
        }

        /// <summary>
        /// Collects system locations, other users' profile folders, the profile's ntuser files and
        /// lines from two DefaultExcludes.txt files; all of them go into defaultExcludeList, but
        /// only those under IncludePath, or with an empty path, are added to Module.ExcludeList.
        /// </summary>
        public void RegisterDefaultExcludes(XMLModule Module, string IncludePath)
        {
            defaultExcludeList.Clear();

            {
                // This local list hides the excludeList field inside this block, so the field
                // filled by BuildModuleList is not touched here.
                List<string> excludeList = new List<string>();

                // Each location sits in its own try so one that cannot be resolved is logged and
                // the rest are still collected.
                try { excludeList.Add(Wormhole.Manager.Common.PathTools.PreparePath(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData))); }
                catch (Exception ex) { UILogProvider.WriteToLog("FileSystemBrowser - RegisterDefaultExcludes -- Common Application Data: " + ex.Message); }
                try { excludeList.Add(Wormhole.Manager.Common.PathTools.PreparePath(Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles))); }
                catch (Exception ex) { UILogProvider.WriteToLog("FileSystemBrowser - RegisterDefaultExcludes -- Common Program Files: " + ex.Message); }
                try { excludeList.Add(Wormhole.Manager.Common.PathTools.PreparePath(Environment.GetEnvironmentVariable("temp"))); }
                catch (Exception ex) { UILogProvider.WriteToLog("FileSystemBrowser - RegisterDefaultExcludes - temp: " + ex.Message); }
                try { excludeList.Add(Wormhole.Manager.Common.PathTools.PreparePath(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles))); }
                catch (Exception ex) { UILogProvider.WriteToLog("RegisterDefaultExcludes - Environment.SpecialFolder.ProgramFiles: " + ex.Message); }
                try
                {
                    string programFilesX86 = Environment.GetEnvironmentVariable("ProgramFiles(x86)");
                    // The x86 program files variable exists only on some systems, so a null value
                    // is skipped rather than prepared.
                    if (programFilesX86 != null) { excludeList.Add(Wormhole.Manager.Common.PathTools.PreparePath(programFilesX86)); }
                }
                catch (Exception ex) { UILogProvider.WriteToLog("RegisterDefaultExcludes - RegisterDefaultExcludes -- Program Files (x86): " + ex.Message); }
                try { excludeList.Add(Wormhole.Manager.Common.PathTools.PreparePath(Environment.GetFolderPath(Environment.SpecialFolder.System))); }
                catch (Exception ex) { UILogProvider.WriteToLog("RegisterDefaultExcludes - Environment.SpecialFolder.System: " + ex.Message); }
                try { excludeList.Add(Wormhole.Manager.Common.PathTools.PreparePath(Environment.GetFolderPath(Environment.SpecialFolder.InternetCache))); }
                catch (Exception ex) { UILogProvider.WriteToLog("RegisterDefaultExcludes - Environment.SpecialFolder.InternetCache: " + ex.Message); }
                try { excludeList.Add(Wormhole.Manager.Common.PathTools.PreparePath(Environment.GetEnvironmentVariable("windir"))); }
                catch (Exception ex) { UILogProvider.WriteToLog("RegisterDefaultExcludes - windir: " + ex.Message); }
                try { excludeList.Add(Wormhole.Manager.Common.PathTools.PreparePath(XMLMasterFile.GetMasterPath())); }
                catch (Exception ex) { UILogProvider.WriteToLog("RegisterDefaultExcludes - XMLMasterFile.GetMasterPath(): " + ex.Message); }
                try
                {
                    // Every sibling of the current profile folder except the profile itself is
                    // excluded, which covers other accounts' profiles under the same parent.
                    DirectoryInfo parent = new DirectoryInfo(PathTools.PreparePath(Environment.GetEnvironmentVariable("USERPROFILE"))).Parent;
                    DirectoryInfo di = new DirectoryInfo(PathTools.PreparePath(Environment.GetEnvironmentVariable("USERPROFILE")));

                    foreach (DirectoryInfo subFolder in parent.GetDirectories())
                    {
                        if (subFolder.Name != di.Name)
                        {
                            excludeList.Add(PathTools.PreparePath(subFolder.FullName));
                        }
                    }
                }
                catch (Exception ex) { UILogProvider.WriteToLog("RegisterDefaultExcludes - User Folder: " + ex.Message); }

                // Every collected location goes into the default list whether or not it lies under
                // the include path.
                foreach (string path in excludeList)
                {
                    XMLExclude exclude = new XMLExclude();
                    exclude.FileFilter = "";
                    exclude.Path = path;
                    defaultExcludeList.Add(exclude);
                }
                try
                {
                    foreach (string path in excludeList)
                    {
                        // A plain prefix test decides membership in the module, so only locations
                        // inside the included tree become module excludes.
                        if (path.StartsWith(IncludePath))
                        {
                            XMLExclude exclude = new XMLExclude();
                            exclude.Path = path;
                            Module.ExcludeList.Add(exclude);
                        }
                    }
                }
                catch (Exception ex) { UILogProvider.WriteToLog("RegisterDefaultExcludes - Adding excludes to Module: " + ex.Message); }
                // Excludes files matching ntuser.* in the profile root only, since Recursive is
                // false.
                try
                {
                    XMLExclude exclude = new XMLExclude();
                    exclude.Path = PathTools.PreparePath(Environment.GetEnvironmentVariable("userprofile"));
                    exclude.FileFilter = "ntuser.*";
                    exclude.Recursive = false;
                    defaultExcludeList.Add(exclude);
                    if (exclude.Path.StartsWith(IncludePath))
                    {
                        Module.ExcludeList.Add(exclude);
                    }
                }
                catch (Exception ex) { UILogProvider.WriteToLog("FileSystemBrowser - RegisterDefaultExcludes - NTUSER: " + ex.Message); }
                try
                {
                    // The relative name is resolved against the current working directory, which
                    // makes this a separate file from the one under the master path read next.
                    FileInfo fi = new FileInfo("DefaultExcludes.txt");
                    if (fi.Exists)
                    {
                        StreamReader excludeReader = fi.OpenText();
                        string excludeString = "";
                        while ((excludeString = excludeReader.ReadLine()) != null)
                        {
                            // Each line is "path|filter"; a line without a bar makes the second
                            // index throw, which the catch logs and which stops reading the rest
                            // of that file.
                            string[] splittedString = excludeString.Split(new string[] { "|" }, StringSplitOptions.None);
                            string excludePath = splittedString[0];
                            string excludeFilter = splittedString[1];
                            XMLExclude exclude = new XMLExclude();
                            exclude.FileFilter = excludeFilter;
                            exclude.Path = excludePath;
                            // An exclude with both a path and a filter applies to that folder
                            // only, not to its subfolders.
                            if (exclude.FileFilter != "" && exclude.Path != "")
                            {
                                exclude.Recursive = false;
                            }
                            // An empty path marks an exclude that applies everywhere, so it is
                            // always added to the module.
                            if (exclude.Path == "" || exclude.Path.StartsWith(IncludePath))
                            {
                                Module.ExcludeList.Add(exclude);
                            }
                            defaultExcludeList.Add(exclude);
                        }
                        excludeReader.Close();
                        excludeReader.Dispose();
                        excludeReader = null;
                    }
                }
                catch (Exception ex)
                {
                    UILogProvider.WriteToLog("SetupWizardbackupSource - RegisterDefaultExcludes - Unable to load default excludes from file - may be corrupt or missing.");
                    UILogProvider.WriteToLog(ex.Message);
                }
                try
                {
                    // This is the file SerializeDefaultExcludes writes, so excludes saved on an
                    // earlier run are read back here.
                    FileInfo fi = new FileInfo(XMLMasterFile.GetMasterPath() + "\\DefaultExcludes.txt");
                    if (fi.Exists)
                    {
                        StreamReader spExcludeReader = fi.OpenText();
                        string spExcludeString = "";
                        while ((spExcludeString = spExcludeReader.ReadLine()) != null)
                        {
                            string[] splittedString = spExcludeString.Split(new string[] { "|" }, StringSplitOptions.None);
                            string excludePath = splittedString[0];
                            string excludeFilter = splittedString[1];
                            XMLExclude exclude = new XMLExclude();
                            exclude.FileFilter = excludeFilter;
                            exclude.Path = excludePath;
                            if (exclude.FileFilter != "" && exclude.Path != "")
                            {
                                exclude.Recursive = false;
                            }
                            if (exclude.Path == "" || exclude.Path.StartsWith(IncludePath))
                            {
                                Module.ExcludeList.Add(exclude);
                            }
                            defaultExcludeList.Add(exclude);
                        }
                        spExcludeReader.Close();
                        spExcludeReader.Dispose();
                        spExcludeReader = null;
                    }
                }
                catch (Exception ex)
                {
                    UILogProvider.WriteToLog("SetupWizardbackupSource - RegisterDefaultExcludes - Unable to load default excludes from file - may be corrupt or missing.");
                    UILogProvider.WriteToLog(ex.Message);
                }
            }
        }

        #endregion

        #region BaseSetupWizardScreen overrides

        /// <summary>
        /// Rebuilds the backup plan from scratch: one daily module covering the whole profile,
        /// minus hidden folders, default excludes and unchecked profile folders, followed by each
        /// checked template module.
        /// </summary>
        public override void SaveInput()
        {
            base.SaveInput();

            // Clearing here makes repeated calls replace the plan instead of adding to it.
            BackupModel.BackupPlan.Modules.Clear();
            BackupModel.BackupPlan.IncludeList.Clear();
            BackupModel.BackupPlan.ExcludeList.Clear();
            DirectoryInfo info = new DirectoryInfo(Environment.GetEnvironmentVariable("USERPROFILE"));
            XMLModule newModule = new XMLModule();
            newModule.ModuleName = StatusMessages.GetMessageString("SETUPWIZARDBACKUPSOURCEOPTIONS_DEFAULTMODULENAME");
            newModule.UseFSWList = false;

            XMLInclude include = new XMLInclude();
            include.Path = PathTools.PreparePath(info.FullName);
            newModule.IncludeList.Add(include);

            BackupModel.BackupPlan.IncludeList.Add(PathTools.PreparePath(info.FullName));

            newModule.Frequency = Definitions.Frequencies.Daily;
            newModule.FrequencyHoursOrMinutes = 1;
            newModule.Details.ReverseDelta = 5;
            newModule.Details.ReverseDeltaResetCount = 30;
            newModule.ShadowCopy = false;
            newModule.Details.ContinueWithSnapshotFail = false;

            // Hidden and system profile folders found by BuildModuleList are excluded first.
            newModule.ExcludeList.AddRange(excludeList);

            // Must run before SerializeDefaultExcludes at the end, since it refills
            // defaultExcludeList.
            RegisterDefaultExcludes(newModule, include.Path);

            // Group 0 rows carry path strings; an unchecked row excludes that folder both from the
            // module and from the plan's flat exclude list.
            foreach (ListViewItem item in lstDocumentsAndSettingsFolders.Groups[0].Items)
            {
                if (item.Checked == false)
                {
                    XMLExclude exclude = new XMLExclude();
                    exclude.Path = PathTools.PreparePath(item.Tag.ToString());
                    exclude.FileFilter = "";
                    BackupModel.BackupPlan.ExcludeList.Add(PathTools.PreparePath(exclude.Path));
                    newModule.ExcludeList.Add(exclude);
                }
            }

            BackupModel.BackupPlan.Modules.Add(newModule);

            // Group 1 exists only when the template file loaded, as BuildModuleList adds it after
            // reading that file.
            if (lstDocumentsAndSettingsFolders.Groups.Count > 1)
            {
                foreach (ListViewItem item in lstDocumentsAndSettingsFolders.Groups[1].Items)
                {
                    if (item.Checked)
                    {
                        // Group 1 tags are the XMLModule objects built in BuildModuleList; each
                        // checked one is scheduled twice daily and its include paths are added to
                        // the plan.
                        XMLModule module = (XMLModule)item.Tag;
                        module.Frequency = Definitions.Frequencies.TwiceDaily;
                        module.Details.ReverseDelta = 5;
                        module.Details.ReverseDeltaResetCount = 30;
                        module.ShadowCopy = false;
                        module.Details.ContinueWithSnapshotFail = false;
                        BackupModel.BackupPlan.Modules.Add(module);
                        foreach (XMLInclude moduleInclude in module.IncludeList)
                        {
                            BackupModel.BackupPlan.IncludeList.Add(PathTools.PreparePath(moduleInclude.Path));
                        }
                    }
                }
            }

            SerializeDefaultExcludes();
        }

        /// <summary>
        /// Writes defaultExcludeList to DefaultExcludes.txt under the master path, replacing the
        /// previous file; any failure is logged and the old file may be left deleted.
        /// </summary>
        public void SerializeDefaultExcludes()
        {
            try
            {
                StreamWriter excludeFile = null;
                FileInfo fi = new FileInfo(XMLMasterFile.GetMasterPath() + "\\DefaultExcludes.txt");
                // FileInfo.Delete does nothing when the file does not exist, so a first run still
                // reaches CreateText.
                fi.Delete();
                excludeFile = fi.CreateText();

                foreach (XMLExclude exclude in defaultExcludeList)
                {
                    // Same "path|filter" layout that RegisterDefaultExcludes splits on the bar
                    // when it reads the file back.
                    excludeFile.WriteLine(exclude.Path + "|" + exclude.FileFilter);
                }

                excludeFile.Close();
                excludeFile.Dispose();
                excludeFile = null;
            }
            catch (Exception ex)
            {
                UILogProvider.WriteToLog("FileSystemBrowser - Unable to save default excludes to file - may be corrupt or missing.");
                UILogProvider.WriteToLog(ex.Message);
            }
        }

        /// <summary>
        /// Empties the plan and then picks the next wizard screen from the radio choice; only the
        /// automatic branch fills the plan again.
        /// </summary>
        public override BaseSetupWizardScreen GetNextScreen()
        {
            //Reset the saved data so we start with a clean slate when modifying it below
            BackupModel.BackupPlan.Modules.Clear();
            BackupModel.BackupPlan.ExcludeList.Clear();
            BackupModel.BackupPlan.IncludeList.Clear();

            // Manual mode leaves the plan empty here and hands folder selection to the options
            // screen.
            if (this.ManualSetup)
            {
                return this.Wizard.SetupWizardBackupSourceOptionsControl;
            }
            else
            {
                // Automatic mode saves immediately and flags that the backup size must be
                // recalculated before showing the destination screen.
                SaveInput();
                UISystemController.SizeCalculationRequired = true;
                return Wizard.SetupWizardBackupDestinationOptionsControl;
            }
        }
        #endregion

        /// <summary>
        /// Reveals the folder panel and moves the manual option below it, re-anchoring it to the
        /// bottom so it stays clear of the panel when the control is resized.
        /// </summary>
        private void lblShow_Click(object sender, EventArgs e)
        {
            pnlAuto.Visible = true;
            lblShow.Visible = false;
            rbManual.Anchor = (AnchorStyles.Bottom | AnchorStyles.Left);
            textBox2.Anchor = (AnchorStyles.Bottom | AnchorStyles.Left);
            // At designer sizes the panel starts at 73 with height 243, so its bottom is 316,
            // rbManual moves to 326 and textBox2 to 356.
            rbManual.Top = pnlAuto.Bottom + 10 ;
            textBox2.Top = pnlAuto.Bottom + 40;
        }
    }
}
