/*
 * Shows a checkbox tree of the machine's folders, and optionally its files, and keeps the backup
 * selection in shared lists: includeList, excludeList and excludedFilesList, plus the default
 * excludes and the special folders. LoadNodes builds the root nodes, and folders fill in lazily: a
 * placeholder child makes a node expandable, and BeforeExpand replaces it with real children
 * through LoadDirectory. A user's click never toggles a checkbox directly. HandleBeforeCheck edits
 * the lists, cancels the native toggle, and then ParsePathList works out every checkbox again from
 * the lists while RedrawTreeView recolours the nodes. Special folders live in two dictionaries
 * keyed by name, one holding paths and one holding XMLModule settings, and their paths are
 * mirrored into includeList. Hosts read the lists through the public properties and are told about
 * changes through NewIncludeExcludePath and ChangesDetected.
 */
namespace Wormhole.Manager.Common.Controls
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;
    using System.IO;
    using Wormhole.Common;
    using Wormhole.SystemController;
    using Wormhole.UICommon;

    #endregion
    
    public partial class FileSystemBrowser : UserControl
    {
        #region Variables

        /// <summary>
        /// Backing delegate for ChangesDetected. In this class it is invoked only from
        /// trvFileSystem_AfterCheck, and only for keyboard or mouse actions.
        /// </summary>
        private EventHandler onChangesDetected;
        /// <summary>
        /// Backup destination path worked out in the constructor. It stays empty when the lookup
        /// fails or the process ID or name is null, and an empty value turns off the destination
        /// checks in AddInclude, setAsSpecialFolderToolStripMenuItem_Click and
        /// chkOutlookPST_CheckedChanged.
        /// </summary>
        private string backupLocation = "";
        /// <summary>
        /// Folder and file paths selected for backup. A node counts as included when its tag equals
        /// an entry or starts with one, so an entry covers everything under it. Special folder
        /// paths are added here too by PrepareSpecialFolderPaths and AddSpecialFolderInclude.
        /// </summary>
        private List<string> includeList = new List<string>();
        /// <summary>
        /// Folder paths that are excluded, including the defaults copied in by
        /// RegisterDefaultExcludes. Before matching, each entry is wrapped in a path-only
        /// XMLExclude and merged with excludedFilesList.
        /// </summary>
        private List<string> excludeList = new List<string>();
        /// <summary>
        /// Folder paths excluded by default. They also sit in excludeList. A new include or special
        /// folder inside one of them prompts the user to drop it, and the middle-man cleanup in
        /// HandleBeforeCheck never removes them.
        /// </summary>
        private List<string> defaultExcludes = new List<string>();
        /// <summary>
        /// File-filter defaults, such as ntuser.* in the profile folder. Each one is also appended
        /// to excludedFilesList, and SerializeDefaultExcludes writes back only the ones still found
        /// there.
        /// </summary>
        private List<XMLExclude> defaultFileExcludes = new List<XMLExclude>();
        /// <summary>
        /// File-level exclusions, each a Path, a FileFilter and a Recursive flag. An empty Path is
        /// used for filters that apply everywhere, as the by-type and same-extension options build
        /// them.
        /// </summary>
        private List<XMLExclude> excludedFilesList = new List<XMLExclude>();
        /// <summary>
        /// Special folders as name to path. ParsePathList looks for the key "Outlook PST Folder"
        /// here to sync the Outlook checkbox, and the context menu looks paths up to decide which
        /// actions to offer.
        /// </summary>
        private Dictionary<string, string> specialFolderList = new Dictionary<string, string>();
        /// <summary>
        /// Special folder module settings keyed by the same names as specialFolderList. The set and
        /// remove handlers add and drop entries in both dictionaries together.
        /// </summary>
        private Dictionary<string, XMLModule> specialFolders = new Dictionary<string, XMLModule>();
        /// <summary>
        /// The My Computer root created by the latest LoadNodes. Its text gets a loading suffix
        /// while the background drive refresh runs.
        /// </summary>
        private System.Windows.Forms.TreeNode myComputerNode = null;
        /// <summary>
        /// Set by the background worker before it refreshes drives. Once true, LoadNodes never
        /// starts the worker again, even if the drive list is still empty, so LoadNodes, the worker
        /// and its completion handler cannot call each other in an endless loop.
        /// </summary>
        private bool triedRefreshNoTimeout = false;
        /// <summary>
        /// Whether files appear as nodes. AddDummieSubFolders and LoadDirectory read it, so it must
        /// be set before the tree is rebuilt.
        /// </summary>
        private bool showFiles = false;
        /// <summary>
        /// Re-entrancy guard for trvFileSystem_BeforeCheck. It is true only while HandleBeforeCheck
        /// runs.
        /// </summary>
        private bool handlingCheck = false;
        #endregion
        
        #region Events

        /// <summary>
        /// Explicit accessors that forward to the private delegate, so the class can test it for
        /// null and invoke it directly.
        /// </summary>
        public event EventHandler ChangesDetected
        {
            add { onChangesDetected += value; }
            remove { onChangesDetected -= value; }
        }

        #endregion

        #region Properties

        /// <summary>
        /// A host can replace the path worked out in the constructor. Setting it to empty turns off
        /// every backup destination check.
        /// </summary>
        public string BackupLocation
        {
            get { return backupLocation; }
            set { backupLocation = value; }
        }

        /// <summary>
        /// Setting this also sets chkShow.Checked. When the value actually changes, that raises
        /// chkShow_CheckedChanged, which rebuilds the whole tree.
        /// </summary>
        public bool ShowFiles
        {
            get
            {
                return showFiles;
            }
            set
            {
                showFiles = value;
                chkShow.Checked = value;
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Raised at the end of every public ParsePathList call. The flag is true when the call
        /// came from LoadNodes and false when it followed a user edit.
        /// </summary>
        public event OnNewIncludeExcludeEvent NewIncludeExcludePath;

        #endregion

        #region Properties

        /// <summary>
        /// Returns the live list, not a copy. Edits made through it show in the tree only after
        /// ParsePathList and RedrawTreeView run.
        /// </summary>
        public List<string> IncludeList
        {
            get { return includeList; }
        }

        public List<string> ExcludeList
        {
            get { return excludeList; }
        }

        public List<string> DefaultExcludes
        {
            get { return defaultExcludes; }
        }

        public List<XMLExclude> DefaultFileExcludes
        {
            get { return defaultFileExcludes; }
        }

        public List<XMLExclude> ExcludedFilesList
        {
            get { return excludedFilesList; }
        }

        /// <summary>
        /// Replacing the dictionary does not touch includeList. PrepareSpecialFolderPaths has to
        /// run before the new paths count as included.
        /// </summary>
        public Dictionary<string, string> SpecialFolderList
        {
            get { return specialFolderList; }
            set { specialFolderList = value; }
        }

        /// <summary>
        /// Replacing this dictionary does not check that its keys match those of SpecialFolderList.
        /// </summary>
        public Dictionary<string, XMLModule> SpecialFolders
        {
            get { return specialFolders; }
            set { specialFolders = value; }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Creates the designer controls, hooks custom drawing, works out the backup destination
        /// and builds the tree. At this point every list is still empty, so each node starts
        /// unchecked until the lists are filled and ParsePathList runs again.
        /// </summary>
        public FileSystemBrowser()
        {
            InitializeComponent();

            // The designer sets OwnerDrawText on the tree, so without this handler
            // trvFileSystem_DrawNode would never run and header roots would be drawn the default
            // way.
            this.trvFileSystem.DrawNode += new DrawTreeNodeEventHandler(trvFileSystem_DrawNode);

            // The destination is used only to stop the user from selecting it. Backslashes from
            // the controller are turned into the platform's separator before any StartsWith
            // comparison.
            try
            {
                //First, we add the global destination path - this shouldn't be excludable.
                if (SystemController.Instance.GetProcessID() != null && SystemController.Instance.GetProcessName() != null)
                    backupLocation = SystemController.Instance.GetGlobalDestinationPath(SystemController.Instance.GetUNCPath(), SystemController.Instance.GetProcessID(), SystemController.Instance.GetProcessName(), SystemController.Instance.GetDestinationFolder()).Replace('\\', System.IO.Path.DirectorySeparatorChar);
            }
            catch (Exception ex)
            {
                // On any failure backupLocation keeps its empty value, which quietly turns off the
                // destination checks.
                UILogProvider.WriteToLog("FileSystemBrowser - Cannot get backup destination folder (Cannot prevent a user from backing up their backup destination).");
                UILogProvider.WriteToLog(ex.Message);
            }

            // Runs after backupLocation is set, although LoadNodes itself does not read it.
            LoadNodes();
        }

        #endregion

        #region Methods
        /// <summary>
        /// Draws root nodes whose icon is not 0 to 3, which are the Desktop, Documents, Pictures
        /// and Music roots, as plain headers. The text rectangle is moved 35 px left and painted
        /// white, the icon is drawn 20 px further left, and the text is drawn in SteelBlue. For
        /// example, a header with Bounds.X 60 gets its text drawn at 25 and its icon at 5. The
        /// checkbox is left out of the painted area. Every other node falls back to default
        /// drawing.
        /// </summary>
        private void trvFileSystem_DrawNode(object sender, DrawTreeNodeEventArgs e)
        {
            if (e.Node.Parent == null && e.Node.ImageIndex != 0 && e.Node.ImageIndex != 1 && e.Node.ImageIndex != 2 && e.Node.ImageIndex != 3)
            {
                    Color backColor = Color.White; 
                    Color foreColor = Color.SteelBlue;
                    
                    // Bounds is a copy of the node's rectangle, so shifting r changes only what is
                    // painted here.
                    Rectangle r = e.Node.Bounds;
                    r.X -= 35;
                    
                    using (SolidBrush backBrush = new SolidBrush(backColor))
                    {
                        e.Graphics.FillRectangle(backBrush, r);
                    }
                    // The icon's top edge is taken from e.Bounds.Y so it lines up with the row
                    // being drawn.
                    e.Graphics.DrawImage(trvFileSystem.ImageList.Images[e.Node.ImageIndex], new Point(r.X - 20, e.Bounds.Y));
                    TextRenderer.DrawText(e.Graphics, e.Node.Text, trvFileSystem.Font, r, foreColor, backColor);
                    if ((e.State & TreeNodeStates.Focused) == TreeNodeStates.Focused)
                    {
                        ControlPaint.DrawFocusRectangle(e.Graphics, r, foreColor, backColor);
                    } 
                    // Turns off default text drawing so it does not paint over the header drawn
                    // above.
                    e.DrawDefault = false;
            }
            else
            {
                //We don't want to override the normal drawing.
                e.DrawDefault = true;
            }    
        }
        
        /// <summary>
        /// Rebuilds the whole tree from scratch, so expansion state is lost; callers that need it
        /// restored save and reapply it themselves. Roots are appended in this order: the four user
        /// folders (desktop systems only), Local Folder Shares, then My Computer. Check marks and
        /// colours are then worked out again from the current lists.
        /// </summary>
        public void LoadNodes()
        {
            trvFileSystem.Nodes.Clear();

            //if we're on a desktop OS, we populate the special folder nodes
            if (!UISystemController.IsWindowsServer)
            {
                // The Outlook panel starts hidden in the designer, so on Windows Server it is
                // never shown.
                pnlSpecialFolders.Visible = true;
                LoadDesktopNode();
                LoadMyDocumentsNode();
                LoadMyPicturesNode();
                LoadMyMusicNode();
            }
            
            // The shares root comes before My Computer. Both have empty tags, which matters to
            // ExpandPath because it stops at the first root that matches.
            LoadLocalSharesNode();

            // load my computer node
            myComputerNode = LoadMyComputerNode();
            // An empty drive list triggers a single background refresh. When the worker finishes,
            // it calls LoadNodes again, and by then triedRefreshNoTimeout is true, so this block
            // does not start it a second time.
            try
            {
                // AddDummieSubFolders adds no placeholder to My Computer because its tag is empty,
                // so Count is zero only when no drive node was added.
                if (myComputerNode.Nodes.Count == 0 && !triedRefreshNoTimeout)
                {
                    myComputerNode.Text = myComputerNode.Text + " (Loading Drive List...)";
                    // The IsBusy test stops a second RunWorkerAsync, which would throw while the
                    // worker is still running.
                    if (!bgwLoadDrives.IsBusy) bgwLoadDrives.RunWorkerAsync();
                }               
            }
            catch(Exception ex)
            {
                // A failure here only skips the background refresh; the path lists and check marks
                // below are still applied.
                UILogProvider.WriteToLog("FileSystemBrowser - LoadNodes - ERROR: " + ex.Message);
            }

            // parse include/exclude path lists
            ParsePathList(true);

            // redo checks
            RedrawTreeView();
        }

        /// <summary>
        /// Rebuilds the default lists from scratch. The built-in system folders come first, then
        /// DefaultExcludes.txt in the working directory, then the copy under the master path.
        /// DefaultExcludes and DefaultFileExcludes are cleared first, but ExcludeList and
        /// ExcludedFilesList are only appended to, so entries already there stay. Each source has
        /// its own try block, so one failed lookup is logged and the rest are still registered.
        /// </summary>
        public void RegisterDefaultExcludes()
        {
            //Ultimate reset of the Default Exclucde Lists.
            try
            {
                // Clearing these lists does not remove entries they added to ExcludeList or
                // ExcludedFilesList on an earlier call.
                DefaultExcludes.Clear();
                DefaultFileExcludes.Clear();
            }
            catch (Exception e)
            {
                UILogProvider.WriteToLog("FileSystemBrowser - RegisterDefaultExcludes - Clear Lists: " + e.Message);
            }

            // program files
            try { DefaultExcludes.Add(PathTools.PreparePath(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles))); }
            catch(Exception e) { UILogProvider.WriteToLog("FileSystemBrowser - RegisterDefaultExcludes -- Program Files: " + e.Message); }

            // program files (x86)
            try 
            {
               // This variable is defined only on 64-bit Windows. When it is null, nothing is
               // added.
               string programFiles86 = Environment.GetEnvironmentVariable("ProgramFiles(x86)");
               // The path goes through PreparePath like the other defaults, so it matches the tags
               // built the same way for nodes.
               if (programFiles86 != null) DefaultExcludes.Add(PathTools.PreparePath(programFiles86));
            }
            catch (Exception e) { UILogProvider.WriteToLog("FileSystemBrowser - RegisterDefaultExcludes -- Program Files (x86): " + e.Message); }

            // documents and settings - all users
            try { DefaultExcludes.Add(PathTools.PreparePath(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData))); }
            catch(Exception e){ UILogProvider.WriteToLog("FileSystemBrowser - RegisterDefaultExcludes -- Common Application Data: " + e.Message); }

            // common shared files
            try { DefaultExcludes.Add(PathTools.PreparePath(Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles))); }
            catch(Exception e){ UILogProvider.WriteToLog("FileSystemBrowser - RegisterDefaultExcludes -- Common Program Files: " + e.Message); }

            // temp directory - ever changing
            try { DefaultExcludes.Add(PathTools.PreparePath(Environment.GetEnvironmentVariable("temp"))); }
            catch(Exception e) { UILogProvider.WriteToLog("FileSystemBrowser - RegisterDefaultExcludes - temp: " + e.Message); }
                        
            // windows system folder
            try { DefaultExcludes.Add(PathTools.PreparePath(Environment.GetFolderPath(Environment.SpecialFolder.System))); }
            catch (Exception e) { UILogProvider.WriteToLog("FileSystemBrowser - RegisterDefaultExcludes - System:" + e.Message); }

            // user's internet files - ever changing
            try { DefaultExcludes.Add(PathTools.PreparePath(Environment.GetFolderPath(Environment.SpecialFolder.InternetCache))); }
            catch(Exception e) { UILogProvider.WriteToLog("FileSystemBrowser - RegisterDefaultExcludes - InternetCache: " + e.Message); }

            // windows folder
            try { DefaultExcludes.Add(PathTools.PreparePath(Environment.GetEnvironmentVariable("windir"))); }
            catch(Exception e) { UILogProvider.WriteToLog("FileSystemBrowser - RegisterDefaultExcludes - windir: " + e.Message); }
                        
            // master path exclude
            try { DefaultExcludes.Add(PathTools.PreparePath(XMLMasterFile.GetMasterPath())); }
            catch(Exception e) { UILogProvider.WriteToLog("FileSystemBrowser - RegisterDefaultExcludes - Master Path: " + e.Message); }
            
            //Parse the hard coded list of excludes to the Exclude List (Folder list).
            try
            {
                // Copies every default into the live exclude list, so default folders show as
                // unchecked.
                foreach(string defaultExclude in DefaultExcludes)
                    ExcludeList.Add(defaultExclude);
            }
            catch (Exception e)
            {
                UILogProvider.WriteToLog("FileSystemBrowser - RegisterDefaultExcludes - Adding Default Excludes: " + e.Message);
            }

            //Parse the hard coded list of excludes (files this time, but with no extension).

            XMLExclude fileExclude;
            try
            {
                // Leaves out ntuser.* files directly in the profile folder. Recursive false keeps
                // the filter off subfolders.
                fileExclude = new XMLExclude();
                fileExclude.Path = PathTools.PreparePath(Environment.GetEnvironmentVariable("userprofile"));
                fileExclude.FileFilter = "ntuser.*";
                fileExclude.Recursive = false;
                // The entry goes into both file lists. SerializeDefaultExcludes later writes it
                // back only while ExcludedFilesList still contains it.
                DefaultFileExcludes.Add(fileExclude);
            }
            catch (Exception e)
            {
                UILogProvider.WriteToLog("FileSystemBrowser - RegisterDefaultExcludes - NTUSER: " + e.Message);
            }
            
            //Parse the hard coded list of Default File Excludes to the File Exclusion List.
            try
            {
                foreach (XMLExclude fileDefaultExclude in DefaultFileExcludes)
                    ExcludedFilesList.Add(fileDefaultExclude);
            }
            catch (Exception e)
            {
                UILogProvider.WriteToLog("FileSystemBrowser - RegisterDefaultExcludes Files - Adding Default File Excludes: " + e.Message);
            }

            //Here we parse the local file.
            try
            {
                // The relative name is resolved against the process's current directory, not the
                // program folder. Each line is "path|filter", for example "C:\Cache\|" for a
                // folder or "C:\Data\|*.tmp" for files.
                FileInfo file = new FileInfo("DefaultExcludes.txt");
                if (file.Exists)
                {
                    StreamReader r = file.OpenText();

                    String readLine = "";

                    // A line with no '|' makes the [1] index throw. The catch below then logs the
                    // error and stops reading the rest of the file.
                    while ((readLine = r.ReadLine()) != null)
                    {
                        String[] defaultExclude = readLine.Split('|');
                        String excludePath = defaultExclude[0];
                        String excludeFileFilter = defaultExclude[1];

                        // An empty filter, as in "C:\Cache\|", makes the line a folder exclude,
                        // and SerializeDefaultExcludes writes folder lines in exactly that form.
                        if (excludeFileFilter == "") //This means that the string is just a path.
                        {
                            DefaultExcludes.Add(excludePath);
                            ExcludeList.Add(excludePath);
                        }
                        else                        //The file Exclusions need to be added too - go to the Exclude controller for the logic
                        {
                            // A new object is made for each line, because every entry is added to
                            // two lists and has to stay a separate instance.
                            fileExclude = new XMLExclude();
                            fileExclude.FileFilter = excludeFileFilter;
                            fileExclude.Path = excludePath;

                            // When the path or filter is empty, Recursive keeps whatever value a
                            // new XMLExclude starts with.
                            if (fileExclude.FileFilter != "" && fileExclude.Path != "")
                                fileExclude.Recursive = false;

                            DefaultFileExcludes.Add(fileExclude);
                            ExcludedFilesList.Add(fileExclude);
                        }
                    }
                    // The reader is closed only when the loop ends normally.
                    r.Close();
                    r.Dispose();
                    r = null;
                }
            }
            catch (Exception e)
            {
                UILogProvider.WriteToLog("FileSystemBrowser - Unable to load default excludes from file - may be corrupt or missing.");
                UILogProvider.WriteToLog(e.Message);
            }

            //Here we parse the master path file.
            try
            {
                // The same format is read from the master path, after the local file, so entries
                // from both files pile up, duplicates included.
                FileInfo file = new FileInfo(XMLMasterFile.GetMasterPath() + "\\DefaultExcludes.txt");
                if (file.Exists)
                {
                    StreamReader r = file.OpenText();

                    String readLine = "";

                    while ((readLine = r.ReadLine()) != null)
                    {
                        String[] defaultExclude = readLine.Split('|');
                        String excludePath = defaultExclude[0];
                        String excludeFileFilter = defaultExclude[1];

                        if (excludeFileFilter == "") //This means that the string is just a path.
                        {
                            DefaultExcludes.Add(excludePath);
                            ExcludeList.Add(excludePath);
                        }
                        else                        //The file Exclusions need to be added too - go to the Exclude controller for the logic
                        {
                            fileExclude = new XMLExclude();
                            fileExclude.FileFilter = excludeFileFilter;
                            fileExclude.Path = excludePath;

                            if (fileExclude.FileFilter != "" && fileExclude.Path != "")
                                fileExclude.Recursive = false;

                            DefaultFileExcludes.Add(fileExclude);
                            ExcludedFilesList.Add(fileExclude);
                        }
                    }
                    r.Close();
                    r.Dispose();
                    r = null;
                }
            }
            catch (Exception e)
            {
                UILogProvider.WriteToLog("FileSystemBrowser - Unable to load default excludes from file - may be corrupt or missing.");
                UILogProvider.WriteToLog(e.Message);
            }


        }

        /// <summary>
        /// Reloads the defaults only from the master path file. The built-in system folders and
        /// ntuser.* are not added again. ExcludeList and ExcludedFilesList are appended to without
        /// being cleared.
        /// </summary>
        public void ReloadDefaultExcludes()
        {
            // Clearing both default lists first means that a missing or unreadable file leaves no
            // defaults at all.
            DefaultExcludes.Clear();
            DefaultFileExcludes.Clear();

            //Here we parse the master path file.
            try
            {
                FileInfo file = new FileInfo(XMLMasterFile.GetMasterPath() + "\\DefaultExcludes.txt");
                if (file.Exists)
                {
                    StreamReader r = file.OpenText();

                    String readLine = "";

                    while ((readLine = r.ReadLine()) != null)
                    {
                        // Splits the line the same way as RegisterDefaultExcludes, so the file
                        // format and the failure on a line without '|' are the same.
                        String[] defaultExclude = readLine.Split('|');
                        String excludePath = defaultExclude[0];
                        String excludeFileFilter = defaultExclude[1];

                        if (excludeFileFilter == "") //This means that the string is just a path.
                        {
                            DefaultExcludes.Add(excludePath);
                            ExcludeList.Add(excludePath);
                        }
                        else                        //The file Exclusions need to be added too - go to the Exclude controller for the logic
                        {
                            XMLExclude fileExclude = new XMLExclude();
                            fileExclude.FileFilter = excludeFileFilter;
                            fileExclude.Path = excludePath;

                            if (fileExclude.FileFilter != "" && fileExclude.Path != "")
                                fileExclude.Recursive = false;

                            DefaultFileExcludes.Add(fileExclude);
                            ExcludedFilesList.Add(fileExclude);
                        }
                    }
                    r.Close();
                    r.Dispose();
                    r = null;
                }
            }
            catch (Exception e)
            {
                UILogProvider.WriteToLog("FileSystemBrowser - Unable to load default excludes from file - may be corrupt or missing.");
                UILogProvider.WriteToLog(e.Message);
            }
        }

        /// <summary>
        /// Writes the defaults back to the master path file, keeping only the ones the user has not
        /// removed. A folder default survives only while ExcludeList still contains it, and a file
        /// default only while ExcludedFilesList contains it, as List.Contains judges. Surviving
        /// folders are written as "path|" and files as "path|filter", the format the readers above
        /// expect.
        /// </summary>
        public void SerializeDefaultExcludes()
        {
            List<string> tempListString = new List<string>();
            List<XMLExclude> tempListExcludes = new List<XMLExclude>();

            // Stale entries are gathered first and removed in a second loop, because removing from
            // a list while enumerating it with foreach throws.
            foreach (String s in DefaultExcludes)
            {
                if(!ExcludeList.Contains(s))
                    tempListString.Add(s);
            }

            foreach (String s in tempListString)
            {
                DefaultExcludes.Remove(s);
            }

            // For XMLExclude, Contains uses the type's Equals, so a default is kept only if that
            // comparison finds it in ExcludedFilesList.
            foreach (XMLExclude x in DefaultFileExcludes)
            {
                if (!ExcludedFilesList.Contains(x))
                    tempListExcludes.Add(x);
            }

            foreach (XMLExclude x in tempListExcludes)
            {
                DefaultFileExcludes.Remove(x);
            }

            //Now we serialize the master lists to the master path.
            StreamWriter objWriter = null;
            try
            {
                objWriter = null;
                FileInfo file = new FileInfo(XMLMasterFile.GetMasterPath() + "\\DefaultExcludes.txt");
                // The old file is deleted and a new one created, so the output holds only the
                // current lists.
                if (file.Exists) file.Delete();
                objWriter = file.CreateText();

                // Deduplicates by the whole output line. For example, two defaults that both give
                // "C:\Data\|*.tmp" are written once.
                List<string> alreadyAddedList = new List<string>();

                foreach (string s in DefaultExcludes)
                {
                    if (!alreadyAddedList.Contains(s + "|"))
                    {
                        alreadyAddedList.Add(s + "|");
                        objWriter.WriteLine(s + "|");
                    }
                }

                // A file default with an empty FileFilter is written as "path|" and will be read
                // back as a folder exclude.
                foreach (XMLExclude x in DefaultFileExcludes)
                {
                    if (!alreadyAddedList.Contains(x.Path + "|" + x.FileFilter))
                    {
                        alreadyAddedList.Add(x.Path + "|" + x.FileFilter);
                        objWriter.WriteLine(x.Path + "|" + x.FileFilter);
                    }
                }

                objWriter.Close();
                objWriter.Dispose();
                objWriter = null;
            }
            catch (Exception e)
            {
                // Any I/O error is only logged, so a failed save leaves the previous file deleted
                // or partly written.
                UILogProvider.WriteToLog("FileSystemBrowser - Unable to save default excludes to file - may be corrupt or missing.");
                UILogProvider.WriteToLog(e.Message);
            }  
        }
        
        /// <summary>
        /// Tries to include Path and returns true only if Path itself was added. It refuses
        /// anything inside the backup destination or containing it, asks before dropping any
        /// default exclude above the path, removes includes that lie under the new path, and adds
        /// nothing if a parent is already included. For example, with "C:\Data\Docs" included,
        /// adding "C:\Data" replaces it, while adding "C:\Data\Docs\Old" returns false and changes
        /// nothing. HandleBeforeCheck removes the path from excludeList whenever this returns
        /// false.
        /// </summary>
        private bool AddInclude(string Path)
        {
            // dont add include if backup path or super old path
            if (backupLocation != "")
            {
                // Tests both directions, so picking a folder inside the destination, or a parent
                // of it such as its drive, is refused.
                if (Path.StartsWith(backupLocation) || backupLocation.StartsWith(Path))
                {
                    MessageBox.Show(this, "This folder forms part of your Backup Destination which is where your backups are saved to and therefore cannot be backed up.", "You cannot select your Backup Destination.", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
            }
            
            // Default excludes the user agrees to drop are collected here and removed only after
            // the loop, so a No to any later prompt returns with the lists unchanged.
            List<string> tempExclude = new List<string>();
            // if parents are in default include list, prompt to remove them
            foreach (string exclude in DefaultExcludes)
            {
                // Plain string prefix test. Every default that contains the path gets its own
                // prompt.
                if (Path.StartsWith(exclude))
                {
                    // prompt
                    if (MessageBox.Show(this, String.Format("This folder / file is within a folder which has been excluded by default.  The folder is '{0}'.  Would you like to remove it as a default exclude?", exclude), "Parent folder has been excluded by default", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                    {
                        // remove from defaults and excludes
                        tempExclude.Add(exclude);
                    }
                    else
                        return false;
                }
            }
            foreach (string exclude in tempExclude)
            {
                // A dropped default is removed from both lists, so the folder stops being excluded
                // as well as stops being a default.
                defaultExcludes.Remove(exclude);
                excludeList.Remove(exclude);
            }

            // get list of childrent to possibly remove from include list
            List<string> removeIncludes = new List<string>();
            // remove current path recursively
            bool addInclude = true;
            // Note: the first branch collects includes at or under Path so they can be merged into
            // it, and the second spots a parent that already covers Path.
            foreach (string include in includeList)
            {
                if (include.Equals(Path) || include.StartsWith(Path))
                    removeIncludes.Add(include);
                else if (Path.Equals(include) || Path.StartsWith(include))
                    addInclude = false;
            }

            // remove the children paths from the includes
            foreach (string removeInclude in removeIncludes)
            {
                // Removal happens after the loop because includeList cannot change while it is
                // being enumerated.
                includeList.Remove(removeInclude);
            }

            // only add path if parent is not already included
            if (addInclude)
            {
                includeList.Add(Path);
                // A newly included path also drops an exact exclude of the same path.
                excludeList.Remove(Path);
            }
            // Child includes removed above may have been special folder paths. This puts them
            // back, so special folders always stay in includeList.
            PrepareSpecialFolderPaths();
            return addInclude;
        }

        /// <summary>
        /// Makes sure a special folder's path is included. Unlike AddInclude, it shows no prompts,
        /// does not check the destination and does not merge child includes. It only keeps one copy
        /// of the path in includeList and removes an exact exclude.
        /// </summary>
        private void AddSpecialFolderInclude(string Path)
        {
            if (!includeList.Contains(Path))
                includeList.Add(Path);
            if (excludeList.Contains(Path))
                excludeList.Remove(Path);
        }

        /// <summary>
        /// Works out every checkbox again from the lists. It merges excludeList, wrapped as
        /// path-only XMLExclude entries, with excludedFilesList, walks every root, syncs the
        /// Outlook checkbox and then tells listeners. The flag is passed on to
        /// NewIncludeExcludePath unchanged.
        /// </summary>
        public void ParsePathList(bool TriggeredByRefresh)
        {
            List<XMLExclude> tempExcludeList = new List<XMLExclude>();

            // Path-only entries leave FileFilter unset, so WhCopyUtilities.ExcludeEntry gets
            // folder and file rules in a single list.
            foreach (string s in excludeList)
            {
                XMLExclude x = new XMLExclude();
                x.Path = s;
                tempExcludeList.Add(x);
            }

            foreach (XMLExclude x in excludedFilesList)
            {
                tempExcludeList.Add(x);
            }

            // start with nodes
            foreach (TreeNode node in trvFileSystem.Nodes)
            {
                ParsePathList(node, tempExcludeList);
            }

            // Pick up the Outlook PST as a special folder - since they are unable to remove this via the regular special folder button:
            if (specialFolderList.ContainsKey("Outlook PST Folder"))
            {
                // Goes through CheckOutlookPST so that setting the box here does not fire its
                // handler and its dialogs.
                CheckOutlookPST(true);
            }
            else
            {
                CheckOutlookPST(false);
            }


            // notify of new include exclude
            if (NewIncludeExcludePath != null)
                NewIncludeExcludePath(this, TriggeredByRefresh);
        }

        /// <summary>
        /// Sets one node's checkbox and then recurses into every child, excluded ones included.
        /// Nodes with an empty or null tag, which are the container roots and placeholders, keep
        /// their current state. If the exclude test matches, the node is unchecked. Otherwise it is
        /// checked when its path equals or starts with any include, so the exclude test wins over
        /// includes.
        /// </summary>
        private void ParsePathList(TreeNode Node, List<XMLExclude> TempExcludeList)
        {
            // get path
            string path = "";
            // Tags are set to paths when nodes are created. My Computer and Local Folder Shares
            // have "" and placeholders have no tag, so all of those count as having no path.
            if (Node.Tag != null) path = Node.Tag.ToString();

            // skip if no path (root node)
            if (path != "")
            {
                // must add final slash for included items for accurate compare (trick -- C:\Program Files" and "C:\Program Files 2")
                bool exclude = false;

                // loop through exclusion list and only add items not excluded
                if (WhCopyUtilities.ExcludeEntry(WhCopyUtilities.AddFinalSlashToPath(path), TempExcludeList))
                    exclude = true;

                // The null checks never fail here, because Node was already dereferenced above.
                if (exclude)
                {
                    if (Node != null)
                        Node.Checked = false;
                }
                else
                {
                    if (Node != null)
                    {
                        // Reset first, so a node stays checked only if some include covers it on
                        // this pass.
                        Node.Checked = false;

                        foreach (string includePath in includeList)
                        {
                            // This is a plain prefix test on strings: whether an include of
                            // "C:\Data" also covers "C:\Database" depends on whether the stored
                            // path ends with a separator.
                            if (path.Equals(includePath) || path.StartsWith(includePath))
                            {
                                Node.Checked = true;
                            }
                        }
                        
                        // File nodes have icon 8. They are tested a second time with their path as
                        // it is, without the final slash added above, so filters that match a
                        // file's name can apply.
                        if (Node.ImageIndex == 8)
                        {
                            FileInfo file = new FileInfo(path);
                            if (WhCopyUtilities.ExcludeEntry(path, TempExcludeList))
                            {
                                Node.Checked = false;
                            }                               
                        }
                    }
                }
            }

            // go through child nodes
            foreach (TreeNode node in Node.Nodes)
            {
                ParsePathList(node, TempExcludeList);
            }
        }

        /// <summary>
        /// Recolours every node and swaps the special folder icon. Check marks are left alone, so
        /// run ParsePathList first when the lists have changed.
        /// </summary>
        public void RedrawTreeView()
        {
            foreach (TreeNode node in trvFileSystem.Nodes)
            {
                RedrawTreeView(node);
            }
        }

        /// <summary>
        /// First resets the node's look: file nodes turn grey, a star icon (9) goes back to the
        /// folder icon (5), and everything else turns black. Then it marks the node orange if any
        /// include contains its path as a substring, so ancestors of an include are marked too. For
        /// example, an include "C:\Data\Docs" turns both "C:\Data" and "C:\" orange. Last, a
        /// case-insensitive match with a special folder path gets the star and blue colours.
        /// </summary>
        private void RedrawTreeView(TreeNode Node)
        {
            if (Node.ImageIndex == 8)
            {
                Node.ForeColor = Color.DimGray;
                Node.BackColor = Color.Transparent;
            }
            else if(Node.ImageIndex == 9)
            {
                Node.ForeColor = Color.Black;
                Node.BackColor = Color.Transparent;
                // Without this reset, a folder removed from the special folders would keep its
                // star until the tree is rebuilt.
                Node.ImageIndex = 5;
                Node.SelectedImageIndex = 5;
            }
            else
            {
                Node.ForeColor = Color.Black;
                Node.BackColor = Color.Transparent;
            }
                

            // get path
            if (Node.Tag != null)
            {
                string path = Node.Tag.ToString();
                if (path != "")
                {
                    foreach (string include in includeList)
                    {
                        if (include.Contains(path))
                        {
                            Node.ForeColor = Color.DarkOrange;
                        }
                    }
                    
                    foreach (string specialFolderPath in specialFolderList.Values)
                    {
                        // The match ignores case, while the context menu and removal handlers
                        // compare special folder paths exactly.
                        if (specialFolderPath.Equals(path, StringComparison.CurrentCultureIgnoreCase))
                        {
                            Node.ForeColor = Color.SteelBlue;
                            Node.BackColor = Color.AliceBlue;
                            Node.ImageIndex = 9;
                            Node.SelectedImageIndex = 9;
                        }
                    }
                }
            }

            // go through child nodes
            foreach (TreeNode node in Node.Nodes)
            {
                RedrawTreeView(node);
            }
        }

        /// <summary>
        /// Removes an exact include and refreshes the tree. PrepareSpecialFolderPaths adds a
        /// special folder's path straight back, so special folders cannot be removed through this
        /// method.
        /// </summary>
        public void RemoveInclude(string Path)
        {
            if (includeList.Remove(Path))
            {
                PrepareSpecialFolderPaths();
                ParsePathList(false);
                RedrawTreeView();
            }
        }
        /// <summary>
        /// Removes an exact folder exclude and refreshes the tree only if something was actually
        /// removed.
        /// </summary>
        public void RemoveExclude(string Path)
        {
            if (excludeList.Remove(Path))
            {
                ParsePathList(false);
                RedrawTreeView();
            }
        }

        /// <summary>
        /// Collapses everything and then expands the nodes along Path, starting from the roots in
        /// order. The loop stops at the first root that reports a match, and a root with an empty
        /// tag always reports one.
        /// </summary>
        public void ExpandPath(string Path)
        {
            // refresh tree view
            trvFileSystem.CollapseAll();

            // go through each node
            foreach (TreeNode node in trvFileSystem.Nodes)
            {
                // don't iterate if change is made
                if (ExpandPath(Path, node))
                    break;
            }
        }

        /// <summary>
        /// A node matches when the target starts with its tag or the tag is empty. Expand raises
        /// BeforeExpand, which loads the children through LoadDirectory before this loop walks
        /// them. Results from children are ignored, so every sibling whose tag is a prefix of the
        /// target is expanded too. Placeholders have no tag and are skipped.
        /// </summary>
        private bool ExpandPath(string Path, TreeNode Node)
        {
            // get path
            if (Node.Tag != null)
            {
                string path = Node.Tag.ToString();
                if (Path.StartsWith(path) || path == "")
                {
                    Node.Expand();
                    // go through each node
                    foreach (TreeNode node in Node.Nodes)
                    {
                        ExpandPath(Path, node);
                        // dont care if it changes
                    }
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Adds a root for each module type in WhModuleTypes.xml, resolved against the working
        /// directory. A missing or invalid image index becomes 0, because TryParse sets the value
        /// to 0 when it fails. Any error is logged and leaves the roots added so far in place.
        /// </summary>
        private void LoadSpecialFolders()
        {
            try
            {
                TreeNode specialFolder = null;

                WhModuleTypes moduleTypeList = WhModuleTypes.Deserialize("WhModuleTypes.xml");

                foreach (WhModuleType moduleType in moduleTypeList.ModuleTypes)
                {
                    int imgIndex = 0;
                    int.TryParse(moduleType.ModuleImageIndex, out imgIndex);

                    specialFolder = trvFileSystem.Nodes.Add(moduleType.ModuleName);
                    specialFolder.ImageIndex = imgIndex;
                    specialFolder.SelectedImageIndex = imgIndex;
                    specialFolder.Tag = PathTools.PreparePath(moduleType.ModulePath);
                    AddDummieSubFolders(specialFolder);
                }
                
            }
            catch (Exception e)
            {
                UILogProvider.WriteToLog("FileSystemBrowser - Unable to load default Special Folder plugins - may be corrupt or missing.");
                UILogProvider.WriteToLog(e.Message);
            }          
        }

        /// <summary>
        /// Adds the Desktop root with icon 0. That icon value is one of those
        /// trvFileSystem_DrawNode and BeforeCollapse leave alone.
        /// </summary>
        private void LoadDesktopNode()
        {
            // load node
            TreeNode node = trvFileSystem.Nodes.Add(StatusMessages.GetMessageString("FILESYSTEMBROWSER_ROOTNODE_DESKTOP"));
            node.ImageIndex = 0;
            node.SelectedImageIndex = 0;
            node.Tag = PathTools.PreparePath(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory));
            DirectoryInfo dir = new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory));
            AddDummieSubFolders(node);
        }
        private void LoadMyPicturesNode()
        {
            // GetFolderPath returns an empty string when the folder does not exist on this system,
            // and then no root is added.
            if (Environment.GetFolderPath(Environment.SpecialFolder.MyPictures) != "") // handle no picture folders
            {
                TreeNode node = trvFileSystem.Nodes.Add(StatusMessages.GetMessageString("FILESYSTEMBROWSER_ROOTNODE_PICTURES"));
                node.Tag = PathTools.PreparePath(Environment.GetFolderPath(Environment.SpecialFolder.MyPictures));
                node.ImageIndex = 2;
                node.SelectedImageIndex = 2;
                AddDummieSubFolders(node);
            }
        }
        private void LoadMyMusicNode()
        {
            if (Environment.GetFolderPath(Environment.SpecialFolder.MyMusic) != "") // handle no music folders
            {
                TreeNode node = trvFileSystem.Nodes.Add(StatusMessages.GetMessageString("FILESYSTEMBROWSER_ROOTNODE_MUSIC"));
                node.Tag = PathTools.PreparePath(Environment.GetFolderPath(Environment.SpecialFolder.MyMusic));
                node.ImageIndex = 3;
                node.SelectedImageIndex = 3;
                AddDummieSubFolders(node);
            }
        }
        /// <summary>
        /// Personal is the user's Documents folder. Its icon 1 makes it draw and collapse like a
        /// normal node.
        /// </summary>
        private void LoadMyDocumentsNode()
        {
            if (Environment.GetFolderPath(Environment.SpecialFolder.Personal) != "") // handle no documents folders
            {
                TreeNode node = trvFileSystem.Nodes.Add(StatusMessages.GetMessageString("FILESYSTEMBROWSER_ROOTNODE_DOCUMENTS"));
                node.Tag = PathTools.PreparePath(Environment.GetFolderPath(Environment.SpecialFolder.Personal));
                node.ImageIndex = 1;
                node.SelectedImageIndex = 1;
                AddDummieSubFolders(node);
            }
        }

        /// <summary>
        /// Adds a root for the %userprofile% folder with the profile icon (10). Since 10 is not in
        /// the 0 to 3 range, the root is drawn as a header and cannot be collapsed.
        /// </summary>
        private void LoadProfileFolder()
        {
            // get the drives
            DirectoryInfo profileDir = new DirectoryInfo(Environment.GetEnvironmentVariable("userprofile"));
            // get the node and modify it
            TreeNode driveNode = trvFileSystem.Nodes.Add(profileDir.Name);
            driveNode.ImageIndex = 10;
            driveNode.SelectedImageIndex = 10;
            driveNode.Tag = PathTools.PreparePath(profileDir.FullName);
            AddDummieSubFolders(driveNode);
        }
        
        /// <summary>
        /// Builds the My Computer container. It has an empty tag, so it carries no path and cannot
        /// be checked. One child is added per logical drive reported by SystemController. Drive
        /// children get an unconditional placeholder, so they look expandable without their disks
        /// being read now.
        /// </summary>
        private TreeNode LoadMyComputerNode()
        {
            // my computer node
            TreeNode node = trvFileSystem.Nodes.Add(StatusMessages.GetMessageString("FILESYSTEMBROWSER_ROOTNODE_MYCOMPUTER"));
            node.Tag = "";
            node.ImageIndex = 4;
            node.SelectedImageIndex = 4;
            // With an empty tag this adds nothing. The container gets its children from the drive
            // loop below.
            AddDummieSubFolders(node);

            // --- logical Drives --- data location
            List<LogicalDrive> logicalDrives = new List<LogicalDrive>();
            SystemController.Instance.ListLogicalDrives(ref logicalDrives);

            List<LogicalDrive> successfulLogicalDrives = new List<LogicalDrive>();

            // Drives are copied in a try block, so an enumeration error keeps the drives copied
            // before the failure.
            try
            {
                foreach (LogicalDrive drive in logicalDrives)
                {
                    successfulLogicalDrives.Add(drive);
                }
            }
            catch (Exception e)
            {
                UILogProvider.WriteToLog("Error enumerating logical drives. ERROR: " + e.Message);
            }

            foreach (LogicalDrive drive in successfulLogicalDrives)
            {
                // Labels a drive as name plus volume label. For example, Name "D:" with an empty
                // VolumeName becomes "D: (" plus the untitled text plus ")".
                TreeNode driveNode = node.Nodes.Add(string.Format("{0} ({1})", drive.Name, drive.VolumeName == "" ? StatusMessages.GetMessageString("FILESYSTEMBROWSER_DRIVENODE_UNTITLED") : drive.VolumeName));
                driveNode.Tag = PathTools.PreparePath(drive.DeviceID);
                driveNode.ImageIndex = 7;
                driveNode.SelectedImageIndex = 7;
                // The NoCond variant adds the placeholder without reading the drive, so a slow or
                // missing disk is touched only when the user expands it.
                AddDummieSubFoldersNoCond(driveNode);
            }
            
            // expand node
            node.Expand();

            // Expand raises BeforeExpand, but LoadDirectory does nothing for the empty tag, so the
            // drive nodes stay as built.
            return node;
        }
        
        /// <summary>
        /// Builds the Local Folder Shares container from the machine's shares. Names ending in "$",
        /// such as administrative shares, are skipped. So is any share whose local path lies under
        /// a default exclude, compared without regard to case. defaultExcludes is empty until
        /// RegisterDefaultExcludes runs, so the constructor's first build skips no share for that
        /// reason.
        /// </summary>
        private void LoadLocalSharesNode()
        {
            // Local shares node
            TreeNode node = trvFileSystem.Nodes.Add("Local Folder Shares");
            node.Tag = "";
            node.ImageIndex = 11;
            node.SelectedImageIndex = 11;
            AddDummieSubFolders(node);

            // --- logical Drives --- data location
            Dictionary<string, string> shareNames = GetShareNames();

            foreach (KeyValuePair<string, string> shareName in shareNames)
            {
                // Check if it's a hidden share - if it is, then don't add it.
                if (shareName.Key.EndsWith("$"))
                {
                    // Logs the share's local path and name joined with a backslash.
                    UILogProvider.WriteToLog("Skipped hidden share: " + shareName.Value + @"\" + shareName.Key);
                    continue;
                }
                bool skip = false;
                // loop through default exclude paths
                foreach (string defaultExclude in defaultExcludes)
                {
                    // check if share path is excluded
                    if (PathTools.PreparePath(shareName.Value).StartsWith(defaultExclude, StringComparison.OrdinalIgnoreCase))
                    {
                        UILogProvider.WriteToLog("Skipped share due to default exclude: " + shareName.Value + @"\" + shareName.Key);
                        skip = true;
                        // One matching default is enough to skip the share.
                        break;      // don't continue looping, we have our answer
                    }
                }
                if (!skip)
                {
                    // The node shows the share name, but its tag holds the local folder path, so
                    // include and exclude matching uses local paths.
                    TreeNode shareNode = node.Nodes.Add(shareName.Key);
                    shareNode.Tag = PathTools.PreparePath(shareName.Value);
                    shareNode.ImageIndex = 12;
                    shareNode.SelectedImageIndex = 12;
                    AddDummieSubFoldersNoCond(shareNode);
                }
            }

            // expand node
            node.Expand();        
        }
        
        /// <summary>
        /// Adds the "Directory Contents" placeholder only when the folder has subfolders, or has
        /// files while files are shown, so the expand glyph appears only where expanding will show
        /// something. The placeholder has no tag, and LoadDirectory clears it on expand. Any error,
        /// such as access denied, is swallowed and the node gets no placeholder, so it cannot be
        /// expanded.
        /// </summary>
        private void AddDummieSubFolders(TreeNode TreeNode)
        {
            try
            {
                // get path
                if (TreeNode.Tag == null)
                    return;
                string path = TreeNode.Tag.ToString();

                // load sub-directories
                if (path != "")
                {
                    DirectoryInfo expandedDirectory = new DirectoryInfo(path);
                    if (expandedDirectory.Exists)
                    {
                        // Lists the directory's entries, so this touches the disk for every node
                        // it is called on.
                        if (expandedDirectory.GetDirectories().Length > 0 || (expandedDirectory.GetFiles().Length > 0 && showFiles))
                        {
                            TreeNode.Nodes.Add("Directory Contents");

                            // Icons 5 and 6 are both folder icons. A folder that has contents
                            // moves from 6 to 5.
                            if (TreeNode.ImageIndex == 6) //This fixes treenodes that are empty (have default Folder image) but have IncludedSubitems.
                            {
                                TreeNode.ImageIndex = 5;
                                TreeNode.SelectedImageIndex = 5;                             
                            }
                            
                        }
                    }
                }


            }
            catch
            {
            }
        }

        /// <summary>
        /// Adds the placeholder for any node with a non-empty tag without reading the disk. Drives
        /// and shares use it so the tree builds without touching them.
        /// </summary>
        private void AddDummieSubFoldersNoCond(TreeNode TreeNode)
        {
            try
            {
                // get path
                if (TreeNode.Tag == null)
                    return;
                string path = TreeNode.Tag.ToString();

                // load sub-directories
                if (path != "")
                {
                    TreeNode.Nodes.Add("Directory Contents");
                    if (TreeNode.ImageIndex == 6)
                    {
                        TreeNode.ImageIndex = 5;
                        TreeNode.SelectedImageIndex = 5;
                    }
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Replaces a node's children with a fresh listing every time it is expanded. Subfolders
        /// come first, then files when showFiles is on, each sorted without regard to case. Every
        /// new child's checkbox is set straight away from the lists, with the same include and
        /// exclude rules as ParsePathList. An empty tag leaves the node untouched, and errors are
        /// logged with whatever children were built so far.
        /// </summary>
        private void LoadDirectory(TreeNode TreeNode)
        {
            try
            {
                // get path
                if (TreeNode.Tag == null) return;
                string path = TreeNode.Tag.ToString();

                //Create a usable temp list of exclude files for use in this context.
                List<XMLExclude> tempExcludeList = new List<XMLExclude>();
                // Builds the same merged exclude list as ParsePathList, so expanded children get
                // the same check states a full pass would give them.
                foreach (string s in excludeList)
                {
                    XMLExclude x = new XMLExclude();
                    x.Path = s;
                    tempExcludeList.Add(x);
                }

                foreach (XMLExclude x in excludedFilesList)
                {
                    tempExcludeList.Add(x);
                }

                // load sub-directories
                if (path != "")
                {
                    TreeNode.Nodes.Clear();

                    DirectoryInfo expandedDirectory = new DirectoryInfo(path);
                    if (expandedDirectory.Exists)
                    {
                        TreeNode.Nodes.Clear();

                        // Folders are listed through the Win32 helper, and the result is sorted
                        // here because the listing order is not relied on.
                        List<string> directories = WhCopyUtilities.Win32GetDirectories(expandedDirectory.FullName);

                        // poulate with search options
                        directories.Sort(StringComparer.OrdinalIgnoreCase); // sort alphabetically

                        foreach (string directory in directories)
                        {
                            DirectoryInfo subDirectory = new DirectoryInfo(directory);

                            // Exclude Hard Coded Reparse Points
                            if (
                                (subDirectory.Attributes & FileAttributes.ReparsePoint) != 0 &&
                                (subDirectory.Attributes & FileAttributes.Hidden) != 0 &&
                                (subDirectory.Attributes & FileAttributes.System) != 0
                                )
                            {
                                continue;
                            }
                            // Skip over hidden directories in the root
                            if (expandedDirectory.Parent == null && ((subDirectory.Attributes & FileAttributes.Hidden) != 0
                                    || (subDirectory.Attributes & FileAttributes.System) != 0)) continue;

                            // New folders get the plain folder icon (6), which AddDummieSubFolders
                            // moves to 5 when the folder has contents.
                            TreeNode node = TreeNode.Nodes.Add(subDirectory.Name);
                            node.Tag = PathTools.PreparePath(subDirectory.FullName);
                            node.ImageIndex = 6;
                            node.SelectedImageIndex = 6;

                            // check for further sub-dirs - no need for security concern
                            AddDummieSubFolders(node);

                            // check if any parents are included
                            foreach (string include in includeList)
                            {
                                if (node.Tag != null)
                                {
                                    // The include test is the same prefix rule as in
                                    // ParsePathList, and the exclude test after it can clear the
                                    // mark.
                                    if (node.Tag.ToString().Equals(include) || node.Tag.ToString().StartsWith(include))
                                    {
                                        node.Checked = true;
                                    }
                                }
                            }

                            // check if any parents are excluded - add the final slash to prevent mix up of folders such as "program files" and "program files 2"
                            if (node.Tag != null && WhCopyUtilities.ExcludeEntry(WhCopyUtilities.AddFinalSlashToPath(node.Tag.ToString()), tempExcludeList))
                            {

                                node.Checked = false;
                            }
                                
                        }

                        if (showFiles)
                        {

                            // Files are added only while showFiles is on, and they get icon 8,
                            // which other code uses to tell file nodes apart.
                            List<string> files = WhCopyUtilities.Win32GetFilePattern(expandedDirectory.FullName,
                                                                                     "*");
                            files.Sort(StringComparer.OrdinalIgnoreCase); // sort alphabetically

                            foreach (string file in files)
                            {
                                FileInfo subFile = new FileInfo(file);
                                // Skip over hidden directories in the root
                                if (expandedDirectory.Parent == null && ((subFile.Attributes & FileAttributes.Hidden) != 0
                                                                             || (subFile.Attributes & FileAttributes.System) !=0))
                                continue;

                                TreeNode node = TreeNode.Nodes.Add(subFile.Name);
                                // A file's tag is its full path as it is, without PreparePath,
                                // unlike folder tags.
                                node.Tag = subFile.FullName;
                                node.ImageIndex = 8;
                                node.SelectedImageIndex = 8;
                                node.ForeColor = Color.DimGray;

                                // check if any parents are included
                                foreach (string include in includeList)
                                {
                                    if (node.Tag != null)
                                    {
                                        if (node.Tag.ToString().Equals(include) || node.Tag.ToString().StartsWith(include))
                                        {
                                            node.Checked = true;
                                        }
                                    }
                                }

                                // check if the file is excluded
                                if (node.Checked && node.Tag != null && WhCopyUtilities.ExcludeEntry(node.Tag.ToString(), tempExcludeList))
                                {
                                    node.Checked = false;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // On failure the node keeps whatever children were added before the error.
                UILogProvider.WriteToLog("FileSystemBrowser - Cannot expand directory in tree view.");
                UILogProvider.WriteToLog(ex.Message);
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Loads the real children just before the node opens, replacing the placeholder that made
        /// it expandable.
        /// </summary>
        private void trvFileSystem_BeforeExpand(object sender, TreeViewCancelEventArgs e)
        {
            LoadDirectory(e.Node);
        }

        /// <summary>
        /// Recolours the whole tree so the children just loaded get include and special folder
        /// colours. LoadDirectory sets only their check marks.
        /// </summary>
        private void trvFileSystem_AfterExpand(object sender, TreeViewEventArgs e)
        {
            RedrawTreeView();
        }

        /// <summary>
        /// Turns a user's click into list edits and then cancels the click itself. At this point
        /// e.Node.Checked still holds the old state, so a checked node is being unchecked. Checks
        /// set from code (action Unknown) pass through unchanged. After the edits, ParsePathList
        /// and RedrawTreeView set every mark from the lists. Nodes with an empty path cannot be
        /// toggled by the user at all.
        /// </summary>
        private void HandleBeforeCheck(object sender, TreeViewCancelEventArgs e)
        {
            if (e.Node.Tag != null)
            {
                // get path
                string path = e.Node.Tag.ToString();

                // Placeholders and container roots have no path, so clicks on them go straight to
                // the root guard at the end.
                if (path != "")
                {
                    // ignore selection actions, just check or uncheck
                    if (e.Action == TreeViewAction.ByKeyboard || e.Action == TreeViewAction.ByMouse)
                    {
                        // Files (icon 8) go through dialogs. A folder being checked goes to
                        // AddInclude, and when that returns false its exact exclude is still
                        // removed, so a folder under an included parent is checked again. A folder
                        // being unchecked goes to the exclusion logic further down.
                        if (e.Node.ImageIndex == 8)         // We are here if we are dealing with a file
                        {
                            // Get the filename and extension
                            FileInfo file = new FileInfo(e.Node.Tag.ToString());

                            // The file is being unchecked, so the user picks an exclusion. The
                            // dialog gets the file's name, extension and folder, and each option
                            // adds one XMLExclude to excludedFilesList.
                            if (e.Node.Checked) //Here we add a FileExclude - if the bool is true (we add the node to the fileexcludelist; if not - remove the node and it's tres...
                            {
                                UICommon.frmExcludeFolderDialog exclusionDialog = new UICommon.frmExcludeFolderDialog(file.Name, file.Extension, file.Directory.FullName, false);

                                if (exclusionDialog.ShowDialog(this) == DialogResult.OK)
                                //Add a file exclusion object for any of the following conditions arise.
                                {
                                    // Excludes only this file: its folder with a final slash, the
                                    // file name as the filter, and no recursion.
                                    if (exclusionDialog.ExcludeThisFileOnly) //Exclude only this file
                                    {
                                        XMLExclude tempFileExclude = new XMLExclude();
                                        tempFileExclude.Path = WhCopyUtilities.AddFinalSlashToPath(file.Directory.FullName);
                                        tempFileExclude.FileFilter = file.Name;
                                        tempFileExclude.Recursive = false;

                                        excludedFilesList.Add(tempFileExclude);
                                    }
                                    else if (exclusionDialog.ExcludeAllFilesWithTheSameExtension)
                                    {   //Exclude all the files with that extension.
                                        // Applies everywhere: an empty path, recursion on, and the
                                        // filter built from the extension. For example, ".log"
                                        // becomes "*.log".
                                        XMLExclude tempFileExclude = new XMLExclude();
                                        tempFileExclude.Path = "";
                                        tempFileExclude.FileFilter = "*" + file.Extension;
                                        tempFileExclude.Recursive = true;

                                        excludedFilesList.Add(tempFileExclude);
                                    }
                                    else if (exclusionDialog.ExcludeFilesInFolderWithTheSameExtension)
                                    {   //Exclude all the files in that folder with that extension
                                        // The same extension filter, but scoped to this file's
                                        // folder, and recursion comes from the dialog.
                                        XMLExclude tempFileExclude = new XMLExclude();
                                        tempFileExclude.Path = WhCopyUtilities.AddFinalSlashToPath(file.Directory.FullName);
                                        tempFileExclude.FileFilter = "*" + file.Extension;
                                        tempFileExclude.Recursive = exclusionDialog.Recurse;

                                        excludedFilesList.Add(tempFileExclude);
                                    }
                                    else if (exclusionDialog.CustomExclude)
                                    {   //Custom excludes may or may not have this enabled; just set any custom exclude options here.
                                        XMLExclude tempFileExclude = new XMLExclude();
                                        tempFileExclude.Path = WhCopyUtilities.AddFinalSlashToPath(exclusionDialog.ExcludePath);
                                        tempFileExclude.FileFilter = exclusionDialog.ExcludeFilter;
                                        tempFileExclude.Recursive = exclusionDialog.RecurseCustom;

                                        excludedFilesList.Add(tempFileExclude);
                                    }

                                }
                                else
                                {
                                    // The click is canceled anyway below. Here it just marks that
                                    // no exclusion was chosen.
                                    e.Cancel = true; //Stop the parent folder release if the user does not choose to select any exclutions
                                }
                            }
                            else   //Here we add the FileExclude to the Includelist -
                            {

                                //First we check the parent.
                                if (e.Node.Parent != null && !e.Node.Parent.Checked)
                                {
                                    MessageBox.Show(this, "You cannot add this file to your backup plan because the parent folder is not being backed up.  Please use the checkbox to select the parent folder for backup.", "The folder containing this file is not being backed up.", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                                    e.Cancel = true;
                                }
                                else
                                {
                               //Pass up the ExcludedFilesList to double check if a Smart Exclude is checked..
                                UICommon.frmIncludeFolderDialog includeFolderDialog = new UICommon.frmIncludeFolderDialog(file.Name, file.Extension, file.FullName, file.Directory.FullName, this.excludedFilesList);
                                // The dialog sees excludedFilesList and reports the exclusion that
                                // hides this file. Removing that entry lets ParsePathList check
                                // the file again.
                                if (includeFolderDialog.ShowDialog(this) == DialogResult.OK)
                                {
                                    //We have to remove the exclusion here.
                                    XMLExclude taggedExclude = includeFolderDialog.TaggedExclude;
                                    if (taggedExclude != null)
                                    {
                                        // Remove compares with the type's Equals, so the reported
                                        // object has to match an entry in the list.
                                        excludedFilesList.Remove(taggedExclude);
                                    }
                                }
                                else
                                {
                                    // Cancelling the include dialog can still ask for the rules
                                    // manager, which edits exclusions directly.
                                    if (includeFolderDialog.OpenCustomRulesManager)
                                    {
                                        //Open the Exclusion Review Dialog to allow the user to
                                        //disable or enable the Excludion list items here for this folder and file
                                        try
                                        {
                                            // The review dialog gets the same merged list as
                                            // ParsePathList, so folder and file excludes show side
                                            // by side.
                                            List<XMLExclude> tempExcludeList = new List<XMLExclude>();

                                            foreach (string s in excludeList)
                                            {
                                                XMLExclude x = new XMLExclude();
                                                x.Path = s;
                                                tempExcludeList.Add(x);
                                            }

                                            foreach (XMLExclude x in excludedFilesList)
                                            {
                                                tempExcludeList.Add(x);
                                            }

                                            Wormhole.Manager.ControlPanel.frmExclusionReview exclusionReview = new Wormhole.Manager.ControlPanel.frmExclusionReview(tempExcludeList);
                                            if (exclusionReview.ShowDialog(this) == DialogResult.OK)
                                            {
                                                //Loop through the ToAdd and add customExcludes
                                                foreach (XMLExclude x in exclusionReview.ExclusionsToAdd)
                                                {
                                                    // Everything the review adds goes into
                                                    // excludedFilesList, even entries with an empty
                                                    // filter.
                                                    excludedFilesList.Add(x);
                                                }

                                                //Loop through the ToRemove and remove from old lists.
                                                foreach (XMLExclude x in exclusionReview.ExclusionsToRemove)
                                                {
                                                    // An empty filter marks a folder exclude, which is
                                                    // removed from excludeList by its path.
                                                    if (x.FileFilter == "") //Remove the excludelist path.
                                                    {
                                                        excludeList.Remove(x.Path);
                                                    }
                                                    else
                                                    {
                                                        // Every file exclude with the same path and filter
                                                        // is collected and then removed, so duplicates go
                                                        // too and the list is not changed while it is being
                                                        // enumerated.
                                                        List<XMLExclude> tempFileExcludeList = new List<XMLExclude>();
                                                        foreach (XMLExclude fileExclude in excludedFilesList)
                                                        {
                                                            if (fileExclude.Path == x.Path && fileExclude.FileFilter == x.FileFilter)
                                                            {
                                                                tempFileExcludeList.Add(fileExclude);
                                                            }
                                                        }

                                                        foreach (XMLExclude x2 in tempFileExcludeList)
                                                        {
                                                            excludedFilesList.Remove(x2);
                                                        }
                                                    }
                                                }

                                                // The tree is refreshed only when the review changed
                                                // something.
                                                if (exclusionReview.ExclusionsToAdd.Count > 0 || exclusionReview.ExclusionsToRemove.Count > 0)
                                                {
                                                    ParsePathList(false);
                                                    RedrawTreeView();
                                                }
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            // A failure partway through keeps the edits made
                                            // before it, and the tree is not refreshed here.
                                            MessageBox.Show(this, "Please try again.", "Unable to update your exclusions", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                            UILogProvider.WriteToLog("Unable to update exclusions: " + ex.Message);
                                        }


                                    }
                                    // Cancelling the include dialog leaves the file unchecked.
                                    e.Cancel = true; //If the user doesn't want the Include Dialog - we just don't carry on - could be they had enough we don't know...
                                }
                                }

                            }
                        }
                        else if (!e.Node.Checked)
                        {
                            // add to includes, if not a children (or remove if necessary) and remove any of its parents from excludes
                            if (!AddInclude(path))
                                excludeList.Remove(path);
                        }
                        else // unchecking node
                        {
                            //  DETECT SPECIAL FODLER, prompt to remvoe it
                            //  NEVER _REMOVE_ A SPECIAL FODLER!!!!  that's counter-intuitive!
                            //  just move it back to _Include_ status.  if user wants to remove it, then they can right click + remove

                            // look for special folder matching same path
                            foreach (string specialFolderPath in specialFolderList.Values)
                            {
                                // Unchecking a special folder itself is refused and nothing
                                // changes. The early return also skips the refresh below, so the
                                // old mark stays.
                                if (path == specialFolderPath)
                                {
                                    e.Cancel = true;
                                    MessageBox.Show(this, "To remove a Special Folder please right click and choose 'remove' from the context menu", "Please use the 'remove' Special Folder option");
                                    return;
                                }
                            }
                            // removed include if previously checked, otherwise this must refresh the treeview and remove the highlight
                            if (!includeList.Remove(path))
                            {
                                // dont add to exclude if there is a child special folder
                                bool safeToAdd = true;
                                // This runs only when the path was not itself an include, meaning
                                // it was covered by a parent or not selected. An exclude here
                                // would hide any special folder below it, so a special folder
                                // under the path blocks the exclude.
                                foreach (string specialFolderPath in specialFolderList.Values)
                                {
                                    if (specialFolderPath.StartsWith(path))
                                    {
                                        safeToAdd = false;
                                        break;
                                    }
                                }

                                if (safeToAdd)
                                {
                                    // After adding the exclude, other excludes under it are
                                    // removed, except defaults and those that have an include
                                    // below them. For example, excluding "C:\Data" removes
                                    // "C:\Data\Tmp", but keeps "C:\Data\Old" while
                                    // "C:\Data\Old\Keep" is included.
                                    excludeList.Add(path);
                                    
                                    //Migrate any middle-man excludes (Excludes that reside as childfolders to other excludes) - this helps create a clean nicer exclude list.
                                    List<string> tempExcludeList = new List<string>();               
                                    // Matches are gathered first and removed after the loop,
                                    // because excludeList cannot change during the foreach.
                                    foreach (string s in excludeList)
                                    {
                                        if (s != path)
                                        {
                                            if(s.StartsWith(path))
                                            {
                                                if (!DefaultExcludes.Contains(s)) //Default Excludes Excluded
                                                {
                                                    bool isMiddleMan = false;
                                                    foreach (string s2 in includeList)
                                                    {
                                                        // The test is whether an include lies under this
                                                        // exclude, so the exclude still carves something
                                                        // out.
                                                        if (s2.StartsWith(s))
                                                        {
                                                            isMiddleMan = true;
                                                            break;
                                                        }
                                                    }
                                                    if (!isMiddleMan)
                                                       tempExcludeList.Add(s);
                                                    }
                                            }
                                        }
                                    }
                                    foreach (string s in tempExcludeList)
                                    {
                                        excludeList.Remove(s);
                                    }
                                       
                                    //Migration of Middle-External Folders Complete.
                                }
                                else
                                    MessageBox.Show(this, "This folder cannot be excluded because it is the parent of a special folder.", "Unable to exclude folder");
                            }
                            else  //Folder was Previously Included - we MUST now check for any childfolders in the ExclusionList as they will also need migration out of the exlusion list, plus
                                //any line references in the parent lists.
                            {
                                // The path was a direct include and has just been removed.
                                // Excludes under it are no longer needed, except defaults and
                                // those still under another include. For example, removing
                                // "C:\Data" drops the exclude "C:\Data\Tmp" unless "C:\" is still
                                // included.
                                List<string> tempExcludeList = new List<string>();
                                foreach (string s in excludeList)
                                {
                                    if (s != path)
                                    {
                                        if (s.StartsWith(path))
                                        {
                                            if (!DefaultExcludes.Contains(s)) //Default Excludes Excluded
                                            {
                                                bool isMiddleMan = false;
                                                foreach (string s2 in includeList)
                                                {
                                                    // The test here is the other way round from the one
                                                    // above: the exclude lies under a remaining include.
                                                    if (s.StartsWith(s2))
                                                    {
                                                        isMiddleMan = true;
                                                        break;
                                                    }
                                                }
                                                if (!isMiddleMan)
                                                    tempExcludeList.Add(s);
                                            }
                                        }
                                    }
                                }
                                foreach (string s in tempExcludeList)
                                {
                                    excludeList.Remove(s);
                                }  
                            }
                        }

                        // don't actually do anything
                        e.Cancel = true;

                        // redo checks - have to after
                        ParsePathList(false);
                        // The native toggle has been canceled, so the clicked node's mark comes
                        // only from the lists. ParsePathList sets Node.Checked, which raises
                        // BeforeCheck again, and handlingCheck makes those nested events return at
                        // once.
                        RedrawTreeView();
                    }
                }

                // don't allow root path manipulation
                if (path == "")
                {
                    // Container roots with an empty path can never be toggled by the user.
                    if (e.Action == TreeViewAction.ByKeyboard || e.Action == TreeViewAction.ByMouse)
                        e.Cancel = true;
                }
            }
        }
        
        #endregion

        /// <summary>
        /// Mono hands checks set from code while a click is handled the click's action; they pass
        /// through untouched here, as they do on Windows.
        /// </summary>
        private void trvFileSystem_BeforeCheck(object sender, TreeViewCancelEventArgs e)
        {
            // Any BeforeCheck raised while HandleBeforeCheck is running, such as those caused by
            // Node.Checked sets in ParsePathList or LoadDirectory, returns here. It is neither
            // canceled nor used to open dialogs.
            if (handlingCheck)
            {
                return;
            }
            // Set before the call and cleared in finally, so an exception or a dialog closing
            // early cannot leave the guard stuck on.
            handlingCheck = true;
            try
            {
                HandleBeforeCheck(sender, e);
            }
            finally
            {
                handlingCheck = false;
            }
        }

        /// <summary>
        /// Chooses the context menu items for the selected node, which trvFileSystem_NodeMouseClick
        /// sets on any click, including right clicks. My Computer (icon 4) gets only Refresh Drive
        /// List. A file gets Open File. A special folder gets Remove, and also Backup Now when its
        /// module allows a snapshot. Any other folder gets Set as Special Folder. Nodes with an
        /// empty or missing tag get no menu.
        /// </summary>
        private void ctxMain_Opening(object sender, CancelEventArgs e)
        {
            TreeNode selectedNode = trvFileSystem.SelectedNode;
         
            // menu options:  add to special folders, reparse path, open folder in explorer, special folder options
            if (selectedNode != null && selectedNode.ImageIndex == 4)
            {
                // my computer display
                refreshDriveListToolStripMenuItem.Visible = true;
                ctxDiv1.Visible = false;
                btnOpenFile.Visible = false;
                browseFolderInWindowsToolStripMenuItem.Visible = false;
                calculateSizeToolStripMenuItem.Visible = false;              
                setAsSpecialFolderToolStripMenuItem.Visible = false;
                removToolStripMenuItem.Visible = false;
                backupSpecialFolderNowToolStripMenuItem.Visible = false;

            }
            else
            if (selectedNode != null && selectedNode.Tag != null && selectedNode.Tag.ToString() != "")
            {
                // get path
                string path = selectedNode.Tag.ToString();
                refreshDriveListToolStripMenuItem.Visible = false;

                if (selectedNode.ImageIndex == 8)
                {
                    btnOpenFile.Visible = true;
                    browseFolderInWindowsToolStripMenuItem.Visible = false;
                    calculateSizeToolStripMenuItem.Visible = false;              
                    setAsSpecialFolderToolStripMenuItem.Visible = false;
                    removToolStripMenuItem.Visible = false;
                    backupSpecialFolderNowToolStripMenuItem.Visible = false;
                }
                else
                {
                    btnOpenFile.Visible = false;
                    browseFolderInWindowsToolStripMenuItem.Visible = true;
                    calculateSizeToolStripMenuItem.Visible = false;

                    // An exact, case-sensitive match on the path, unlike the star in
                    // RedrawTreeView, which ignores case.
                    if (specialFolderList.ContainsValue(path))
                    {
                        removToolStripMenuItem.Visible = true;
                        setAsSpecialFolderToolStripMenuItem.Visible = false;

                        backupSpecialFolderNowToolStripMenuItem.Visible = false;

                        string moduleName = "";
                        // If several names share this path, the last one found is used.
                        foreach (KeyValuePair<string, string> fullSpecialFolder in specialFolderList)
                        {
                            if (fullSpecialFolder.Value == path)
                            {
                                moduleName = fullSpecialFolder.Key;
                            }
                        }

                        // special folder module is only in place when the drive is not configured!
                        // hence, there is no point placing the "backup now" context menu on the fsb.

                        if (moduleName != "")
                        {
                            // Backup Now is shown only when a module with this name exists and
                            // CheckModuleLogic allows StartSnapshot.
                            foreach (XMLModule backupModule in SystemController.Instance.GetModuleList())
                            {
                                int ret = 0;
                                if (backupModule.ModuleName == moduleName && SystemController.Instance.CheckModuleLogic("StartSnapshot", moduleName, out ret))
                                {
                                    // Enabled is set again on each opening, because an earlier
                                    // opening may have disabled it.
                                    backupSpecialFolderNowToolStripMenuItem.Enabled = true;
                                    backupSpecialFolderNowToolStripMenuItem.Visible = true;

                                        // disable if drive isn't connected
                                        MessageEventArgs msgEvtArgs = null;
                                        // Shown but greyed out while any module is busy or the
                                        // chosen drive is not connected.
                                        if (SystemController.Instance.IsAnyModuleBusy() || !SystemController.Instance.IsChosenDriveConnected(out msgEvtArgs))
                                            backupSpecialFolderNowToolStripMenuItem.Enabled = false;
                                }
                            }
                        }
                    }
                    else
                    {
                        // visible when item needs to be special folder
                        setAsSpecialFolderToolStripMenuItem.Visible = true;
                        removToolStripMenuItem.Visible = false;
                        backupSpecialFolderNowToolStripMenuItem.Visible = false;
                    }
                }
            }
            else
            {
                // root node does not have tag & does not support sub menu options
                e.Cancel = true;
            }

        }

        /// <summary>
        /// TreeView does not select a node on right click by itself. This makes the context menu
        /// and its handlers act on the node under the mouse.
        /// </summary>
        private void trvFileSystem_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            trvFileSystem.SelectedNode = e.Node;
        }

        /// <summary>
        /// Also wired to Open File in the designer. Process.Start hands the tag to the shell, so a
        /// folder opens in a window and a file opens in its associated program. Any failure shows a
        /// warning.
        /// </summary>
        private void browseFolderInWindowsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // open explorer window to this selected location
            try
            {
                TreeNode selectedNode = trvFileSystem.SelectedNode;
                if (selectedNode != null && selectedNode.Tag != null && selectedNode.Tag.ToString() != "")
                    System.Diagnostics.Process.Start(selectedNode.Tag.ToString());
            }
            catch 
            {
                MessageBox.Show(this, StatusMessages.GetMessageString("FILESYSTEMBROWSER_BROWSEFOLDER_MESSAGE"), StatusMessages.GetMessageString("FILESYSTEMBROWSER_BROWSEFOLDER_TITLE"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Does nothing when clicked.
        /// </summary>
        private void calculateSizeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // we are here if this option is clicked by mistake.
        }

        /// <summary>
        /// Forwards a finished size calculation to SetSizeLabel.
        /// </summary>
        private void FileSystemBrowser_SizeCalculated(string Path, string SizeLabel, long Size)
        {
            SetSizeLabel(Path, SizeLabel, Size);
        }

        /// <summary>
        /// Searches every root, because the same folder can appear under more than one root, for
        /// example under Desktop and under its drive.
        /// </summary>
        private void SetSizeLabel(string Path, string SizeLabel, long Size)
        {
            // be sure to label root node as well
            foreach (TreeNode node in trvFileSystem.Nodes)
            {
                SetSizeLabel(node, Path, SizeLabel, Size);
            }
        }

        /// <summary>
        /// Renames every node whose tag exactly equals Path to its folder name followed by the
        /// label. For example, "C:\Data" with "1.2 GB" becomes "Data (1.2 GB)". A label starting
        /// with "-" becomes "Unknown Size".
        /// </summary>
        private void SetSizeLabel(TreeNode Node, string Path, string SizeLabel, long Size)
        {
            if (Node != null && Node.Tag != null && Node.Tag.ToString() != "" && Node.Tag.ToString() == Path)
            {
                DirectoryInfo dir = new DirectoryInfo(Node.Tag.ToString());
                if (SizeLabel.StartsWith("-"))
                    SizeLabel = "Unknown Size";
                Node.Text = dir.Name + " (" + SizeLabel + ")";
            }

            // go through child nodes
            foreach (TreeNode node in Node.Nodes)
            {
                SetSizeLabel(node, Path, SizeLabel, Size);
            }
        }


        /// <summary>
        /// Toggles file display by rebuilding the tree. Expanded paths are saved by tag, LoadNodes
        /// runs with the new flag, and the same paths are expanded again. Check marks come back
        /// from the unchanged lists.
        /// </summary>
        private void chkShow_CheckedChanged(object sender, EventArgs e)
        {
            // refresh files
            showFiles = chkShow.Checked;

            // save nodes checked & expanded
            List<string> expandedPaths = new List<string>();
            foreach (TreeNode node in trvFileSystem.Nodes)
            {
                CheckExpanded(node, expandedPaths);
            }

            // refresh nodes
            LoadNodes();

            // enable checked nodes
            foreach (TreeNode node in trvFileSystem.Nodes)
            {
                SetExpanded(node, expandedPaths);
            }
        }

        /// <summary>
        /// Records only expanded nodes, and descends only into expanded nodes, since children of
        /// collapsed nodes cannot be open on screen. Both container roots have the tag "", so each
        /// one that is expanded adds an empty string.
        /// </summary>
        private void CheckExpanded(TreeNode Node, List<string> ExpandedPaths)
        {
            if (Node.IsExpanded && Node.Tag != null)
            {
                ExpandedPaths.Add(Node.Tag.ToString());

                // go through child nodes
                foreach (TreeNode node in Node.Nodes)
                {
                    CheckExpanded(node, ExpandedPaths);
                }
            }
        }

        /// <summary>
        /// Expands before recursing, because expanding runs LoadDirectory, which creates the child
        /// nodes to walk. A saved "" matches both container roots.
        /// </summary>
        private void SetExpanded(TreeNode Node, List<string> ExpandedPaths)
        {
            if (Node.Tag != null && (ExpandedPaths.Contains(Node.Tag.ToString())))
            {
                Node.Expand();

                // go through child nodes
                foreach (TreeNode node in Node.Nodes)
                {
                    SetExpanded(node, ExpandedPaths);
                }
            }
        }

        /// <summary>
        /// Raises ChangesDetected only for keyboard or mouse checks, not for the Node.Checked sets
        /// made by ParsePathList and LoadDirectory.
        /// </summary>
        private void trvFileSystem_AfterCheck(object sender, TreeViewEventArgs e)
        {
            if (e.Action == TreeViewAction.ByKeyboard || e.Action == TreeViewAction.ByMouse)
            {
                // notify of new include exclude
                if (onChangesDetected != null)
                    onChangesDetected(this, new EventArgs());
            }
        }

        /// <summary>
        /// Adds any special folder path missing from includeList. It never removes anything.
        /// </summary>
        public void PrepareSpecialFolderPaths()
        {
            // add user defined special folders to incldues
            foreach (string specialPath in specialFolderList.Values)
            {
                if (!includeList.Contains(specialPath))
                    includeList.Add(specialPath);
            }
        }

        /// <summary>
        /// Marks the selected folder as a special folder after checks in this order: a prompt for
        /// each default exclude above it, the backup destination, an exact duplicate, then nesting
        /// with existing special folders. A dialog then supplies a unique name and the module
        /// settings. The result goes into both dictionaries and includeList, and the tree is
        /// refreshed.
        /// </summary>
        private void setAsSpecialFolderToolStripMenuItem_Click(object sender, EventArgs e)
        {
            TreeNode selectedNode = trvFileSystem.SelectedNode;
            if (selectedNode != null && selectedNode.Tag != null && selectedNode.Tag.ToString() != "")
            {
                // get path
                string specialPath = selectedNode.Tag.ToString();

                List<string> tempExclude = new List<string>();
                // if parents are in default include list, prompt to remove them
                foreach (string exclude in DefaultExcludes)
                {
                    if (specialPath.StartsWith(exclude))
                    {
                        // prompt
                        if (MessageBox.Show(this, String.Format("This folder / file is within a folder which has been excluded by default.  The folder is '{0}'.  Would you like to remove it as a default exclude?", exclude), "Parent folder has been exclude by default", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                        {
                            // remove from defaults and excludes
                            tempExclude.Add(exclude);
                        }
                        else
                            return;
                    }
                }
                // Default excludes are dropped here, before the checks below, so a later refusal
                // still leaves them removed.
                foreach (string exclude in tempExclude)
                {
                    defaultExcludes.Remove(exclude);
                    excludeList.Remove(exclude);
                }

                // not allow special folder creation in this path
                if (backupLocation != "" && (specialPath.StartsWith(backupLocation) || backupLocation.StartsWith(specialPath)))
                {
                    MessageBox.Show(this, "This folder forms part of your Backup Destination which is where your backups are saved to and therefore cannot be backed up.", "You cannot select your Backup Destination.", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

                // alert if its included already
                if (specialFolderList.ContainsValue(specialPath))
                {
                    MessageBox.Show(this, "This folder is already marked as a special folder.", "Unable to set this folder as a Special Folder");
                    return;
                }

                // do not allow this node + parents to exist already
                foreach (string existingSpecialPath in specialFolderList.Values)
                {
                    // Special folders cannot be nested. For example, an existing "C:\Data\Docs"
                    // blocks both "C:\Data" and "C:\Data\Docs\Sub".
                    if (existingSpecialPath.StartsWith(specialPath) || specialPath.StartsWith(existingSpecialPath))
                    {
                        MessageBox.Show(this, "This folder cannot be marked as a special folder because it is the parent of a special folder or it already belongs to a special folder.", "Unable to set this folder as a Special Folder");
                        return;
                    }
                }

                // The dialog gets the existing names so it can reject duplicates. The ContainsKey
                // test below checks again.
                List<string> specialNames = new List<string>();
                foreach (string s in specialFolderList.Keys)
                {
                    specialNames.Add(s);
                }

                // prompt for a special folder name for this particular path
                frmAddSpecialFolder dialog = new frmAddSpecialFolder(specialNames, specialPath);
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    string specialFolderName = dialog.NewName;
                    if (!specialFolderList.ContainsKey(specialFolderName))
                    {
                        // add to special folder list/special folders list
                        specialFolderList.Add(specialFolderName, specialPath);
                        // Clears a module left under this name without a matching path entry, so
                        // Add cannot throw on a duplicate key.
                        if (specialFolders.ContainsKey(specialFolderName))
                            specialFolders.Remove(specialFolderName);
                        specialFolders.Add(specialFolderName, dialog.XMLModule);

                        // add to include path list
                        AddSpecialFolderInclude(specialPath);

                        // refresh tree view
                        ParsePathList(false);
                        RedrawTreeView();
                    } 
                    else
                    {
                        MessageBox.Show(this, "The name given to this special folder is not unique.", "Unable to set this folder as a Special Folder");
                        return;
                    }
                }
                dialog.Dispose();
            }
        }

        /// <summary>
        /// Removes the special folder whose path exactly matches the selected node, after the user
        /// confirms. It is taken out of both dictionaries, and its exact path is taken out of
        /// includeList. Includes under it and any checks on it come only from the lists after the
        /// refresh.
        /// </summary>
        private void removToolStripMenuItem_Click(object sender, EventArgs e)
        {
            TreeNode selectedNode = trvFileSystem.SelectedNode;
            if (selectedNode != null && selectedNode.Tag != null && selectedNode.Tag.ToString() != "")
            {
                // get path
                string specialPath = selectedNode.Tag.ToString();

                string specialName = "";
                string includePath = "";
                // The loop leaves the name empty when no special folder has this path, and that
                // leads to the error message below.
                foreach (KeyValuePair<string, string> fullSpecialFolder in specialFolderList)
                {
                    if (fullSpecialFolder.Value == specialPath)
                    {
                        specialName = fullSpecialFolder.Key;
                        includePath = fullSpecialFolder.Value;
                    }
                }

                // check if user wants to remove special folder
                frmRemoveSpecialFolder dialog = new frmRemoveSpecialFolder(specialPath, specialName);
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    if (specialName != "" && includePath != "")
                    {
                        // remove from special folder list/special folders list
                        specialFolderList.Remove(specialName);
                        specialFolders.Remove(specialName);

                        // remove from include path list
                        includeList.Remove(includePath);

                        // refresh tree view
                        ParsePathList(false);
                        RedrawTreeView();
                    }
                    else
                    {
                        MessageBox.Show(this, "Please ensure that the selected Special Folder still exists and try again.", "Unable to remove the selected special folder");
                    }
                }
            }
        }

        /// <summary>
        /// Starts a snapshot for the special folder at the selected path. The first module whose
        /// name matches is gated by CheckModuleLogic, StartSnapshot runs, and a status dialog is
        /// shown unless the result is FAIL. The handler returns after that first match.
        /// </summary>
        private void backupSpecialFolderNowToolStripMenuItem_Click(object sender, EventArgs e)
        {
            TreeNode selectedNode = trvFileSystem.SelectedNode;
            if (selectedNode != null && selectedNode.Tag != null && selectedNode.Tag.ToString() != "")
            {
                // get path
                string specialPath = selectedNode.Tag.ToString();

                string specialName = "";
                foreach (KeyValuePair<string, string> fullSpecialFolder in specialFolderList)
                {
                    if (fullSpecialFolder.Value == specialPath)
                    {
                        specialName = fullSpecialFolder.Key;
                    }
                }

                // do nothing if there is no name
                if (specialName != "")
                {
                    // start module
                    foreach (XMLModule backupModule in SystemController.Instance.GetModuleList())
                    {
                        if (backupModule.ModuleName == specialName)
                        {
                            int ret = 0;
                            if (!SystemController.Instance.CheckModuleLogic("StartSnapshot", specialName, out ret))
                                return;

                            MessageEventArgs msgEvtArgs = null;
                            // The status dialog gets the message details that StartSnapshot passed
                            // back through its out argument.
                            if (SystemController.Instance.StartSnapshot(specialName, true, out msgEvtArgs) != Definitions.ReturnResult.FAIL)
                            {
                                // disply status dialog
                                frmWhDialogBox StatusDialogBox = new frmWhDialogBox(msgEvtArgs);
                                StatusDialogBox.ShowDialog(this);
                                StatusDialogBox.Dispose();
                            }

                            return;
                        }
                    }
                }
                // do nothing if there is no module associated.  although, there should be
            }
        }

        /// <summary>
        /// Wired to the Refresh button in the designer. It rebuilds the tree like
        /// chkShow_CheckedChanged, keeping open folders open, but leaves the file setting as it is.
        /// </summary>
        private void lblRefresh_Click(object sender, EventArgs e)
        {
            // save nodes checked & expanded
            List<string> expandedPaths = new List<string>();
            foreach (TreeNode node in trvFileSystem.Nodes)
            {
                CheckExpanded(node, expandedPaths);
            }

            // refresh nodes
            LoadNodes();

            // enable checked nodes
            foreach (TreeNode node in trvFileSystem.Nodes)
            {
                SetExpanded(node, expandedPaths);
            }
        }

        /// <summary>
        /// Opens the exclusion dialog in custom mode with no file details. Only a custom result
        /// adds an exclusion, but any OK refreshes the tree.
        /// </summary>
        private void btnCustomExclude_ButtonClicked(object sender, EventArgs e)
        {
            UICommon.frmExcludeFolderDialog exclusionDialog = new UICommon.frmExcludeFolderDialog("", "", "", true);
            if (exclusionDialog.ShowDialog(this) == DialogResult.OK)
            {
                if (exclusionDialog.CustomExclude)
                {
                    XMLExclude tempFileExclude = new XMLExclude();
                    // The path gets a final slash, the same as file-based exclusions, so entries
                    // built both ways compare the same way.
                    tempFileExclude.Path = WhCopyUtilities.AddFinalSlashToPath(exclusionDialog.ExcludePath);
                    tempFileExclude.FileFilter = exclusionDialog.ExcludeFilter;
                    tempFileExclude.Recursive = exclusionDialog.RecurseCustom;

                    excludedFilesList.Add(tempFileExclude);
                }
                ParsePathList(false);
                RedrawTreeView();
            }
        }

        /// <summary>
        /// Each filter picked in the dialog becomes an exclusion with an empty path and recursion
        /// on, the same shape as the "all files with this extension" option.
        /// </summary>
        private void btnExclude_Click(object sender, EventArgs e)
        {
            frmExcludeFilters exclusionFilter = new frmExcludeFilters();
            if (exclusionFilter.ShowDialog(this) == DialogResult.OK)
            {
                foreach (String filter in exclusionFilter.SelectedExcludes)
                {
                    XMLExclude tempFileExclude = new XMLExclude();
                    tempFileExclude.Path = "";
                    tempFileExclude.FileFilter = filter;
                    tempFileExclude.Recursive = true;

                    excludedFilesList.Add(tempFileExclude);
                }
                ParsePathList(false);
                RedrawTreeView();
            }
            exclusionFilter.Dispose();
        }

        /// <summary>
        /// Sets the Outlook checkbox without running its handler. The handler is detached and
        /// attached again around the change, which works because delegates for the same method on
        /// the same object compare equal.
        /// </summary>
        private void CheckOutlookPST(bool Checked)
        {
            chkOutlookPST.CheckedChanged -= new EventHandler(chkOutlookPST_CheckedChanged);
            chkOutlookPST.Checked = Checked;
            chkOutlookPST.CheckedChanged += new EventHandler(chkOutlookPST_CheckedChanged);
        }

        /// <summary>
        /// Checking the box adds the Outlook data folder as the special folder "Outlook PST
        /// Folder". It first looks for .pst or .ost files in the default folder or one level below,
        /// asks for a folder when none are found, and then runs the same default exclude,
        /// destination and nesting checks as the menu command. The module settings are built here.
        /// Unchecking the box runs the removal dialog. Every refusal or cancel puts the box back
        /// through CheckOutlookPST.
        /// </summary>
        private void chkOutlookPST_CheckedChanged(object sender, EventArgs e)
        {
                    if (chkOutlookPST.Checked)
                    {
                        // Built with literal backslashes and a final separator, under the user's
                        // local application data folder.
                        string pstPathFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Microsoft\Outlook\";

                        bool askFolder = false;
                        try
                        {
                            if (!Directory.Exists(pstPathFolder))
                            {
                                askFolder = true;
                            }
                            else
                            {
                                bool foundPST = false;
                                string[] files = Directory.GetFiles(pstPathFolder);
                                foreach (string file in files)
                                {
                                    // Upper-casing makes the extension test ignore case, so
                                    // "Mail.pst" and "mail.OST" both count.
                                    if (file.ToUpper().EndsWith(".PST") || file.ToUpper().EndsWith(".OST"))
                                    {
                                        foundPST = true;
                                        break;
                                    }
                                }

                                if (!foundPST)
                                {
                                    // identities to check.  some are complex
                                    string[] directories = Directory.GetDirectories(pstPathFolder);
                                    // Only direct subfolders are searched. Deeper folders are not
                                    // looked at.
                                    foreach (string dir in directories)
                                    {
                                        files = Directory.GetFiles(dir);
                                        foreach (string file in files)
                                        {
                                            if (file.ToUpper().EndsWith(".PST") || file.ToUpper().EndsWith(".OST"))
                                            {
                                                foundPST = true;
                                                break;
                                            }
                                        }
                                    }
                                }

                                if (!foundPST)
                                    askFolder = true;
                            }
                        }
                        catch
                        {
                            // Any I/O error while searching, such as access denied, leads to the
                            // folder prompt.
                            askFolder = true;
                        }

                        if (askFolder)
                        {
                            frmAddSpecialFolder_Outlook dialog = new frmAddSpecialFolder_Outlook(pstPathFolder);
                            DialogResult dlgResult = dialog.ShowDialog(this);
                            if (dlgResult == DialogResult.OK)
                            {
                                // The chosen folder goes through PreparePath, so it compares like
                                // node tags. The default guess above does not.
                                pstPathFolder = PathTools.PreparePath(dialog.NewPath);
                            }
                            else
                            {
                                CheckOutlookPST(false);
                                return;
                            }
                        }

                        List<string> tempExclude = new List<string>();
                        // if parents are in default include list, prompt to remove them
                        foreach (string exclude in DefaultExcludes)
                        {
                            // One shared prompt text is used for any default exclude above the
                            // folder. Answering No to any of them cancels the whole change.
                            if (pstPathFolder.StartsWith(exclude))
                            {
                                // prompt
                                if (MessageBox.Show(this, "Your Outlook PST Folder is saved within your Application Data folder which has been excluded by default.  Would you like to remove it as a default exclude?", "Your Outlook PST Folder is within an excluded folder", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                                {
                                    // remove from defaults and excludes
                                    tempExclude.Add(exclude);
                                }
                                else
                                {
                                    CheckOutlookPST(false);
                                    return;
                                }
                            }
                        }
                        foreach (string exclude in tempExclude)
                        {
                            defaultExcludes.Remove(exclude);
                            excludeList.Remove(exclude);
                        }



                        // not allow special folder creation in this path
                        if (backupLocation != "" && (pstPathFolder.StartsWith(backupLocation) || backupLocation.StartsWith(pstPathFolder)))
                        {
                            CheckOutlookPST(false);
                            MessageBox.Show(this, "This folder forms part of your Backup Destination which is where your backups are saved to and therefore cannot be backed up.", "You cannot select your Backup Destination.", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            return;
                        }

                        // alert if its included already
                        if (specialFolderList.ContainsValue(pstPathFolder))
                        {
                            CheckOutlookPST(false);
                            MessageBox.Show(this, "Your Outlook PST folder has already been added to your backup plan from the folder treeview below.", "Your Outlook PST Folder is already being backed up", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                            return;
                        }

                        // do not allow this node + parents to exist already
                        foreach (string existingSpecialPath in specialFolderList.Values)
                        {
                            if (existingSpecialPath.StartsWith(pstPathFolder) || pstPathFolder.StartsWith(existingSpecialPath))
                            {
                                CheckOutlookPST(false);
                                MessageBox.Show(this, "This folder cannot be marked as a special folder because it is the parent of a special folder or it already belongs to a special folder.", "Unable to set this folder as a Special Folder");
                                return;
                            }
                        }

                        List<string> specialNames = new List<string>();
                        foreach (string s in specialFolderList.Keys)
                        {
                            specialNames.Add(s);
                        }

                        {
                            // The name is fixed. ParsePathList checks for this same key to set the
                            // checkbox, so it must not change on its own.
                            string specialFolderName = "Outlook PST Folder";
                            if (!specialFolderList.ContainsKey(specialFolderName))
                            {
                                // build an XML module block
                                XMLModule xmlSpecialFolder = new XMLModule();
                                // Unlike the menu command, no dialog is shown. The module's
                                // schedule and retention values are fixed in code.
                                xmlSpecialFolder.ModuleName = specialFolderName;
                                xmlSpecialFolder.UseFSWList = false;
                                xmlSpecialFolder.SpecialFolder = true;
                                // changed to use default settings on purpose - Dec 5, 2007
                                xmlSpecialFolder.Details.TrimSnapshotsTime = 31; // extended from 7 days to 31 days
                                xmlSpecialFolder.Frequency = Wormhole.Common.Definitions.Frequencies.TIME_INTERVAL;
                                xmlSpecialFolder.FrequencyHoursOrMinutes = 24;
                                xmlSpecialFolder.Details.ReverseDelta = 5;
                                xmlSpecialFolder.Details.ReverseDeltaResetCount = 10;
                                xmlSpecialFolder.ShadowCopy = true;
                                xmlSpecialFolder.Details.ContinueWithSnapshotFail = false;

                                // add to special folder list/special folders list
                                specialFolderList.Add(specialFolderName, pstPathFolder);
                                if (specialFolders.ContainsKey(specialFolderName))
                                    specialFolders.Remove(specialFolderName);
                                specialFolders.Add(specialFolderName, xmlSpecialFolder);

                                // add to include path list
                                AddSpecialFolderInclude(pstPathFolder);

                                // refresh tree view
                                ParsePathList(false);
                                RedrawTreeView();
                            }
                            else
                            {
                                CheckOutlookPST(false);
                                MessageBox.Show(this, "The name given to this special folder is not unique.", "Unable to set this folder as a Special Folder");
                                return;
                            }
                        }
                    }
                    else
                    {
                        // check if user wants to remove special folder
                        if (specialFolderList.ContainsKey("Outlook PST Folder"))
                        {
                            // Takes the path under the fixed name, then finds the name again from
                            // that path. If another special folder has the same path, the last
                            // match wins.
                            string specialPath = specialFolderList["Outlook PST Folder"];
                            string specialName = "";
                            string includePath = "";
                            foreach (KeyValuePair<string, string> fullSpecialFolder in specialFolderList)
                            {
                                if (fullSpecialFolder.Value == specialPath)
                                {
                                    specialName = fullSpecialFolder.Key;
                                    includePath = fullSpecialFolder.Value;
                                }
                            }

                            frmRemoveSpecialFolder dialog = new frmRemoveSpecialFolder(specialPath, specialName);
                            if (dialog.ShowDialog(this) == DialogResult.OK)
                            {
                                if (specialName != "" && includePath != "")
                                {
                                    // remove from special folder list/special folders list
                                    specialFolderList.Remove(specialName);
                                    specialFolders.Remove(specialName);

                                    // remove from include path list
                                    includeList.Remove(includePath);

                                    // refresh tree view
                                    ParsePathList(false);
                                    RedrawTreeView();
                                }
                                else
                                {
                                    // Puts the box back to checked, because the special folder is
                                    // still present.
                                    CheckOutlookPST(true);
                                    MessageBox.Show(this, "Please ensure that the selected Special Folder still exists and try again.", "Unable to remove the selected special folder");
                                }
                            }
                            else
                            {
                                // Cancelling the removal dialog keeps the special folder, so the
                                // box is set back to checked.
                                CheckOutlookPST(true);
                            }
                        }
                    }        
        }

        /// <summary>
        /// Asks WMI's Win32_Share class for the machine's shares and maps each share name to its
        /// local path, keeping the first path when a name repeats. A WMI failure is not caught here
        /// and reaches the caller, LoadLocalSharesNode.
        /// </summary>
        public Dictionary<string, string> GetShareNames()
        {
          Dictionary<string, string> shareNames = new Dictionary<string, string>();

          using (System.Management.ManagementClass shareClass = new System.Management.ManagementClass("Win32_Share"))
          {
            using (System.Management.ManagementClass win32_computersystem = new System.Management.ManagementClass("Win32_computersystem"))
            {
              System.Management.ManagementObjectCollection shares = win32_computersystem.GetInstances();

              foreach (System.Management.ManagementObject share in shares)
              {
                string name = share["Name"].ToString();
              }
              System.Management.ManagementObjectCollection shareCollection = shareClass.GetInstances();
              foreach (System.Management.ManagementObject share in shareCollection)
              {
                // The name and path come straight from each share's properties, and PreparePath is
                // applied later by LoadLocalSharesNode.
                if (!shareNames.ContainsKey(share["Name"].ToString()))
                  shareNames.Add(share["Name"].ToString(), share["Path"].ToString());
              }
            }
          }
          return shareNames;
        }

        /// <summary>
        /// Runs on a worker thread. It marks the refresh as tried before doing the work, so a
        /// failure still stops LoadNodes from starting it again. The drive list filled here is not
        /// read afterwards. The completion handler rebuilds the tree, and LoadNodes gets the drives
        /// from SystemController again.
        /// </summary>
        private void bgwLoadDrives_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            try
            {
                triedRefreshNoTimeout = true;
                List<LogicalDrive> logicalDrives = new List<LogicalDrive>();
                SystemController.Instance.RefreshLogicalDrivesNoTimeout(ref logicalDrives);
            }
            catch (Exception ex)
            {
                UILogProvider.WriteToLog("FileSystemBrowser - bgwLoadDrives_DoWork - ERROR: " + ex.Message);
            }
        }

        /// <summary>
        /// BackgroundWorker raises this on the thread that started it, here the UI thread, so
        /// LoadNodes can rebuild the controls directly.
        /// </summary>
        private void bgwLoadDrives_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            try
            {
                LoadNodes();
            }
            catch (Exception ex)
            {
                UILogProvider.WriteToLog("FileSystemBrowser - bgwLoadDrives_RunWorkerCompleted - ERROR: " + ex.Message);
            }
        }

        /// <summary>
        /// Runs the background drive refresh on request. The suffix is added only while the text is
        /// exactly "My Computer", so it is not added twice. The completion handler calls LoadNodes,
        /// which replaces the node and its label.
        /// </summary>
        private void refreshDriveListToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (myComputerNode != null && myComputerNode.Text == "My Computer")
            {
                myComputerNode.Text = myComputerNode.Text + " (Loading Drive List...)";
            }
            if (!bgwLoadDrives.IsBusy) bgwLoadDrives.RunWorkerAsync();         
        }

        /// <summary>
        /// Uses the same condition as trvFileSystem_DrawNode. Roots drawn as headers stay open,
        /// while the four user folder roots can be collapsed.
        /// </summary>
        private void trvFileSystem_BeforeCollapse(object sender, System.Windows.Forms.TreeViewCancelEventArgs e)
        {
            if (e.Node.Parent == null && e.Node.ImageIndex != 0 && e.Node.ImageIndex != 1 && e.Node.ImageIndex != 2 && e.Node.ImageIndex != 3)
            {
                //Don't let the user collapse the named folderheader (We do this by restricting the collapse action.
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Before a backup, makes sure credentials are cached for every mapped network drive that
        /// holds an include. The drive letter is the first two characters of each include path, for
        /// example "Z:" from "Z:\Projects". Each distinct letter is checked once against a cache
        /// file under the master path. It returns false only when the user cancels a login; any
        /// other failure shows a warning and returns true.
        /// </summary>
        public bool MapNetworkDrives()
        {
            try
            {
                List<string> allMappedDevices = new List<string>();
                foreach (string includePath in IncludeList)
                {
                    // Paths of two characters or fewer are skipped. A UNC include gives "\\",
                    // which no drive's DeviceID matches.
                    if (includePath.Length > 2)
                    {
                        string deviceID = includePath.Substring(0, 2);
                        if (!allMappedDevices.Contains(deviceID))
                        {
                            allMappedDevices.Add(deviceID);
                            // --- logical Drives --- data location
                            List<LogicalDrive> logicalDrives = new List<LogicalDrive>();
                            // The drive list is fetched again for each distinct drive letter.
                            SystemController.Instance.ListLogicalDrives(ref logicalDrives);

                            List<LogicalDrive> successfulLogicalDrives = new List<LogicalDrive>();

                            try
                            {
                                foreach (LogicalDrive drive in logicalDrives)
                                {
                                    successfulLogicalDrives.Add(drive);
                                }
                            }
                            catch (Exception ex)
                            {
                                UILogProvider.WriteToLog("Error enumerating logical drives. ERROR: " + ex.Message);
                            }

                            foreach (LogicalDrive drive in successfulLogicalDrives)
                            {
                                // Only a drive that is both a network drive and this letter needs
                                // credentials; local drives are passed over.
                                if (drive.DriveType.Equals("NETWORK DRIVE", StringComparison.OrdinalIgnoreCase) && drive.DeviceID == deviceID)
                                {
                                    // show login box if not cached and cache this drive
                                    string cachedDrivePath = Path.Combine(XMLMasterFile.GetMasterPath(), "MappedDrives.dat");
                                    bool alreadyCached = false;
                                    XMLMappedDrives cachedDrives = new XMLMappedDrives();
                                    if (File.Exists(cachedDrivePath))
                                    {
                                        try
                                        {
                                            // An unreadable cache is logged and treated as empty,
                                            // so the user is asked to log in again.
                                            cachedDrives = XMLMappedDrives.Deserialize(cachedDrivePath);
                                        }
                                        catch (Exception ex2)
                                        {
                                            UILogProvider.WriteToLog("Cannot load mapped drive cache.  ERROR: " + ex2.Message);
                                        }
                                    }
                                    string networkPath = Wormhole.Common.Hardware.Pathing.GetUNCPath(drive);
                                    foreach (XMLMappedDrivesEntry cachedDrive in cachedDrives.Drives)
                                    {
                                        
                                        // A cache entry counts only if both the letter and the
                                        // current UNC path match, so a letter mapped to a new
                                        // share asks again.
                                        if (cachedDrive.DeviceID == drive.DeviceID && cachedDrive.NetworkPath == networkPath)
                                        {
                                            alreadyCached = true;
                                            break;
                                        }
                                    }
                                    if (!alreadyCached)
                                    {
                                        frmLogIn logInDialog = new frmLogIn(deviceID, drive.DeviceID, networkPath);
                                        if (logInDialog.ShowDialog(this) == DialogResult.OK)
                                        {
                                            XMLMappedDrivesEntry cachedDrive = new XMLMappedDrivesEntry();
                                            cachedDrive.DeviceID = drive.DeviceID;
                                            cachedDrive.NetworkPath = networkPath;
                                            // The password is stored only through
                                            // XMLMappedDrivesEntry.EncryptPassword, never as plain
                                            // text.
                                            cachedDrive.PasswordEncrypted = XMLMappedDrivesEntry.EncryptPassword(logInDialog.Password);
                                            cachedDrive.UserName = logInDialog.UserName;
                                            cachedDrives.Drives.Add(cachedDrive);
                                            try
                                            {
                                                // If saving fails, the user is warned but the pass
                                                // continues. The entry stays only in this in-memory
                                                // copy.
                                                XMLMappedDrives.Serialize(cachedDrives, cachedDrivePath);
                                            }
                                            catch (Exception ex2)
                                            {
                                                MessageBox.Show(this, "Backups for folders within this mapped drive may not succeed.", "The credentials for Mapped Drive " + deviceID + " could not be cached.", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                                UILogProvider.WriteToLog("Cannot save mapped drive cache.  ERROR: " + ex2.Message);
                                            }
                                        }
                                        else
                                        {
                                            // Cancelling one login stops the whole pass, leaving
                                            // the remaining drives unchecked.
                                            logInDialog.Dispose();
                                            return false;
                                        }
                                        logInDialog.Dispose();
                                    }
                                }
                            }
                        }
                    }
                }
                
                return true;
            }
            catch (Exception ex)
            {
                // An unexpected error is reported as a warning and still returns true, so the
                // caller goes on.
                MessageBox.Show(this, "Backups for folders within Mapped Drives may not succeed.", "The credentials for your Mapped Drives could not be cached.", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                UILogProvider.WriteToLog("Cannot cache Mapped Drives.  ERROR: " + ex.Message);
                return true;
            }
        }
    }
}
