/*
 * Browses either the live file system or a backup store as it stood at a chosen snapshot, in a
 * Windows Forms window. Three fields hold the shared state: sourcePath is always a live path such
 * as C:\docs, mode picks where listings come from, and snapshot holds the chosen time. Every
 * handler changes some of that state and then calls LoadLocation, which redraws lstFiles for the
 * current mode or opens the path when it names a file. LoadHistory fills the snapshot list from
 * the controller, and double-clicking a snapshot there switches mode and sets the time.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;
using Wormhole.Common;

namespace Wormhole.Manager.TestHarness
{
    public partial class frmTestHarness : Form
    {
        /// <summary>
        /// First module from the controller's list; its ModuleName is the folder under the backup
        /// destination where both the latest and history trees sit.
        /// </summary>
        private XMLModule xModule;
        /// <summary>
        /// Starts as Now, the enum's first member, so the constructor's first LoadLocation lists
        /// the live drive.
        /// </summary>
        private Modes mode;
        /// <summary>
        /// Stays null until a snapshot row is double-clicked; the Latest and History branches read
        /// snapshot.Value and rely on that handler having set it first.
        /// </summary>
        private DateTime? snapshot = null;
        /// <summary>
        /// Current live path, starting at the root of the working directory's drive, for example
        /// C:\. Backup modes map it into the store by removing the colon.
        /// </summary>
        private string sourcePath= System.IO.Path.GetPathRoot(Environment.CurrentDirectory);
        private string destPath = "";
        private enum Modes { Now, Latest, History }

        /// <summary>
        /// InitializeComponent must run first, because LoadLocation and LoadHistory fill controls
        /// it creates.
        /// </summary>
        public frmTestHarness()
        {
            InitializeComponent();
            xModule = SystemController.SystemController.Instance.GetModuleList()[0];
            txtSnapshot.Text = "NOW";
            LoadLocation();
            LoadHistory();
        }

        private void LoadHistory()
        {
            XMLResultsCollection resList = new XMLResultsCollection();
            SystemController.SystemController.Instance.GetSnapshotList(out resList, SystemController.SystemController.Instance.GetModuleList()[0].ModuleName, -1);
            lstHistory.Items.Clear();
            // lstHistory_DoubleClick treats the first row as the latest snapshot, so the order
            // built here decides which row opens the Latest view.
            resList.ResultsList.Reverse();
            foreach (XMLResults xRes in resList.ResultsList)
            {
                // Failed snapshots are left out, so they cannot be chosen.
                if (xRes.SnapshotResult == Wormhole.Common.Definitions.OperationResults.SUCCEED)
                {
                    // This text is what lstHistory_DoubleClick parses back with DateTime.Parse, so
                    // its format sets the snapshot time that is used.
                    ListViewItem item = lstHistory.Items.Add(xRes.SnapshotTime.ToString());
                    item.Tag = xRes;
                }
            }
        }

        /// <summary>
        /// Redraws lstFiles for the current mode. If sourcePath names a file, the file is opened
        /// with its associated program and the old listing stays on screen, while txtLocation
        /// already shows the file path.
        /// </summary>
        private void LoadLocation()
        {
            txtLocation.Text = sourcePath;
            switch (mode)
            {
                case Modes.Now:
                    txtSnapshot.Text = "NOW";
                    if (System.IO.File.Exists(sourcePath))
                    {
                        // Process.Start with a document path opens it with the shell's associated
                        // program; returning skips the listing.
                        Process.Start(sourcePath);
                        return;
                    }
                    lstFiles.Items.Clear();                    
                    string[] dirs = System.IO.Directory.GetDirectories(sourcePath);
                    foreach (string dir in dirs)
                    {
                        // Image 0 is the folder icon and image 1 the file icon. Tag holds the full
                        // path that lstFiles_DoubleClick makes the new sourcePath.
                        ListViewItem item = lstFiles.Items.Add(dir, 0);
                        item.Tag=dir;
                        item.ForeColor = System.Drawing.Color.Blue;
                        item.BackColor = System.Drawing.Color.White;
                    }
                    string[] files = System.IO.Directory.GetFiles(sourcePath);
                    foreach (string file in files)
                    {
                        ListViewItem item = lstFiles.Items.Add(file,1);
                        item.Tag = file;
                        item.BackColor = System.Drawing.Color.White;
                    }                    
                    break;
                case Modes.Latest:
                    txtSnapshot.Text = "LATEST (" + snapshot.Value + ")";
                    string latestPath, latestFullPath, historyPath, historyFullPath;

                    // The latest and history roots are built the same way and differ only in the
                    // last folder. For sourcePath C:\docs, latestFullPath becomes the latest root
                    // followed by \C\docs.
                    latestPath = SystemController.SystemController.Instance.GetGlobalDestinationPath(SystemController.SystemController.Instance.GetUNCPath(),
                        SystemController.SystemController.Instance.GetProcessID(),
                        SystemController.SystemController.Instance.GetProcessName(),
                        SystemController.SystemController.Instance.GetDestinationFolder());
                    latestPath = latestPath + "\\" + xModule.ModuleName + "\\" + Wormhole.Common.Properties.FileNames.Default.LATEST_DIR;                    
                    latestFullPath = latestPath + "\\" + sourcePath.Replace(":", "");

                    historyPath = SystemController.SystemController.Instance.GetGlobalDestinationPath(SystemController.SystemController.Instance.GetUNCPath(),
                        SystemController.SystemController.Instance.GetProcessID(),
                        SystemController.SystemController.Instance.GetProcessName(),
                        SystemController.SystemController.Instance.GetDestinationFolder());
                    historyPath = historyPath + "\\" + xModule.ModuleName + "\\" + Wormhole.Common.Properties.FileNames.Default.HISTORY_DIR;
                    historyFullPath = historyPath + "\\" + sourcePath.Replace(":", "");

                    // When the mirrored path is a file, the backed-up copy in the latest tree is
                    // opened instead of the live file.
                    if (System.IO.File.Exists(latestFullPath))
                    {
                        Process.Start(latestFullPath);
                        return;
                    }
                    lstFiles.Items.Clear();
                    // A folder kept only in history has no latest copy; its history entries are listed alone.
                    bool inLatest = System.IO.Directory.Exists(latestFullPath);
                    string[] latestFolders = inLatest ? System.IO.Directory.GetDirectories(latestFullPath) : new string[0];
                    foreach (string folder in latestFolders)
                    {
                        ListViewItem item = lstFiles.Items.Add(folder, 0);
                        // Turns a store path back into a live path. The latest root plus
                        // \C\docs\sub becomes C\docs\sub, and inserting a colon at index 1 gives
                        // C:\docs\sub. This depends on a one-letter drive name.
                        item.Tag = folder.Replace(latestPath + "\\", "").Insert(1, ":");
                        item.ForeColor = System.Drawing.Color.Blue;
                        item.BackColor = System.Drawing.Color.White;
                    }
                    string[] latestFiles = inLatest ? System.IO.Directory.GetFiles(latestFullPath) : new string[0];
                    foreach (string file in latestFiles)
                    {
                        ListViewItem item = lstFiles.Items.Add(file, 1);
                        item.Tag = file.Replace(latestPath + "\\", "").Insert(1, ":"); ;
                        item.BackColor = System.Drawing.Color.White;
                    }

                    XMLMetaData metaData = null;
                    // Each history folder can hold an altdata.dat file that describes the folders
                    // and files once seen there. Without it, only the latest tree is listed.
                    if (System.IO.File.Exists(historyFullPath + "\\altdata.dat"))
                    {
                        XMLMetaDataManager metaMan = new XMLMetaDataManager();
                        metaData = metaMan.Deserialize(historyFullPath + "\\altdata.dat");
                    }

                    if (metaData != null)
                    {
                        foreach (XMLMetaDataFolder folder in metaData.FolderDictionary.Values)
                        {
                            // Only entries that existed at the chosen time are shown. A light
                            // yellow background marks them as coming from history metadata, unlike
                            // the white rows from the latest tree.
                            if (folder.FolderExistedAt(snapshot.Value))
                            {
                                ListViewItem item = lstFiles.Items.Add(folder.Name);
                                item.Tag = sourcePath + "\\" + folder.Name;
                                if (folder.FolderBackupAt(snapshot.Value))
                                {
                                    item.ImageIndex = 0;
                                    item.ForeColor = System.Drawing.Color.Blue;
                                    item.BackColor = System.Drawing.Color.LightYellow;
                                }
                                else
                                {
                                    // Entries with no backup at that time get image 2 and gray
                                    // text; lstFiles_DoubleClick ignores gray rows, so they cannot
                                    // be opened.
                                    item.ImageIndex = 2;
                                    item.ForeColor = System.Drawing.Color.Gray;
                                    item.BackColor = System.Drawing.Color.LightYellow;
                                }
                            }
                        }
                        foreach (XMLMetaDataFile file in metaData.FileDictionary.Values)
                        {
                            if (file.FileExistedAt(snapshot.Value))
                            {
                                ListViewItem item = lstFiles.Items.Add(file.Name);
                                item.Tag = sourcePath + "\\" + file.Name;
                                if (file.FileBackupAt(snapshot.Value))
                                {
                                    item.ImageIndex = 1;
                                    item.ForeColor = System.Drawing.Color.Black;
                                    item.BackColor = System.Drawing.Color.LightYellow;
                                }
                                else
                                {
                                    item.ImageIndex = 2;
                                    item.ForeColor = System.Drawing.Color.Gray;
                                    item.BackColor = System.Drawing.Color.LightYellow;
                                }
                            }
                        }
                    }
                    break;
                case Modes.History:
                    txtSnapshot.Text = "HISTORY (" + snapshot.Value + ")";
                    latestPath = SystemController.SystemController.Instance.GetGlobalDestinationPath(SystemController.SystemController.Instance.GetUNCPath(),
                        SystemController.SystemController.Instance.GetProcessID(),
                        SystemController.SystemController.Instance.GetProcessName(),
                        SystemController.SystemController.Instance.GetDestinationFolder());
                    latestPath = latestPath + "\\" + xModule.ModuleName + "\\" + Wormhole.Common.Properties.FileNames.Default.LATEST_DIR;
                    latestFullPath = latestPath + "\\" + sourcePath.Replace(":", "");

                    historyPath = SystemController.SystemController.Instance.GetGlobalDestinationPath(SystemController.SystemController.Instance.GetUNCPath(),
                        SystemController.SystemController.Instance.GetProcessID(),
                        SystemController.SystemController.Instance.GetProcessName(),
                        SystemController.SystemController.Instance.GetDestinationFolder());
                    historyPath = historyPath + "\\" + xModule.ModuleName + "\\" + Wormhole.Common.Properties.FileNames.Default.HISTORY_DIR;
                    historyFullPath = historyPath + "\\" + sourcePath.Replace(":", "");

                    // History mode lists only what the metadata records. The latest tree is used
                    // here only as a fallback when a file is opened.
                    lstFiles.Items.Clear();

                    // A path counts as a file when its last segment contains a dot and the history
                    // tree holds no folder of that name.
                    if (sourcePath.LastIndexOf(".") > sourcePath.LastIndexOfAny(new char[] { '\\', '/' }) && !System.IO.Directory.Exists(historyFullPath)) //if dealing with a file
                    {
                        // For C:\docs\a.txt, fileName is a.txt and parentDir is the history root
                        // followed by \C\docs. That parent folder's altdata.dat describes the
                        // file.
                        string fileName = sourcePath.Substring(sourcePath.LastIndexOfAny(new char[] { '\\', '/' }) + 1);
                        string parentDir = historyFullPath.Substring(0, historyFullPath.LastIndexOfAny(new char[] { '\\', '/' }));

                        //metadata manipulating
                        XMLMetaData parentMetaData = null;
                        if (System.IO.File.Exists(parentDir + "\\altdata.dat"))
                        {
                            XMLMetaDataManager metaMan = new XMLMetaDataManager();
                            parentMetaData = metaMan.Deserialize(parentDir + "\\altdata.dat");
                        }
                        if (parentMetaData == null)
                        {
                            MessageBox.Show("There is no available backup at the chosen time.");
                            return;
                        }
                        XMLMetaDataFile metaFile = parentMetaData.FileDictionary[fileName];

                        if (metaFile.FileBackupAt(snapshot.Value))
                        {
                            //validate in history

                            string[] snapshotFiles = System.IO.Directory.GetFiles(parentDir, fileName + "-*");

                            if (snapshotFiles.Length == 0)
                            {
                                MessageBox.Show("Loading from latest.");
                                Process.Start(latestFullPath);
                                return;
                            }

                            //determine most recent prior file
                            string correctFile = "";
                            foreach (string file in snapshotFiles)
                            {
                                // Takes the 19 characters that end four characters before the end
                                // of the path. Year is read from positions 0 to 3, month from 5
                                // and 6, day from 8 and 9, hour from 11 and 12, minute from 14 and
                                // 15 and second from 17 and 18, and the characters between them
                                // are skipped. int.Parse throws if any of these fields is not
                                // numeric.
                                string datetime = file.Substring(file.Length - 23, 19);
                                DateTime file_datetime = new DateTime(int.Parse(datetime.Substring(0, 4)), int.Parse(datetime.Substring(5, 2)), int.Parse(datetime.Substring(8, 2)), int.Parse(datetime.Substring(11, 2)), int.Parse(datetime.Substring(14, 2)), int.Parse(datetime.Substring(17, 2)));
                                // Picks the first copy stamped at or after the snapshot time, in
                                // the order GetFiles returns them, and stops there.
                                if (snapshot <= file_datetime)
                                {
                                    correctFile = file;
                                    break;
                                }
                            }

                            // When no copy is stamped at or after the snapshot, the copy in the
                            // latest tree is opened instead.
                            if (correctFile == "")
                            {
                                MessageBox.Show("Loading from latest.");
                                Process.Start(latestFullPath);
                                return;
                            }
                            else
                            {
                                MessageBox.Show("Loading from snapshot: "+correctFile);
                                Process.Start(correctFile);
                                // Shows every dated copy with the chosen one in red. ShowDialog
                                // does not dispose the form when it closes, so it is disposed
                                // here.
                                frmFilePreview filePreview = new frmFilePreview(snapshotFiles, correctFile);
                                filePreview.ShowDialog(this);
                                filePreview.Dispose();
                                return;
                            }

                        }
                        else
                        {
                            MessageBox.Show("There is no available backup at the chosen time.");
                            return;
                        }
                    }

                    //metadata manipulating
                    XMLMetaData folderMetaData = null;
                    // Folders are listed from their own altdata.dat. Without that file the list
                    // stays empty after the Clear above.
                    if (System.IO.File.Exists(historyFullPath + "\\altdata.dat"))
                    {
                        XMLMetaDataManager metaMan = new XMLMetaDataManager();
                        folderMetaData = metaMan.Deserialize(historyFullPath + "\\altdata.dat");
                    }

                    if (folderMetaData != null)
                    {
                        foreach (XMLMetaDataFolder folder in folderMetaData.FolderDictionary.Values)
                        {
                            if (folder.FolderExistedAt(snapshot.Value))
                            {
                                ListViewItem item = lstFiles.Items.Add(folder.Name);
                                item.Tag = sourcePath + "\\" + folder.Name;
                                if (folder.FolderBackupAt(snapshot.Value))
                                {
                                    item.ImageIndex = 0;
                                    item.ForeColor = System.Drawing.Color.Blue;
                                    item.BackColor = System.Drawing.Color.LightYellow;
                                }
                                else
                                {
                                    item.ImageIndex = 2;
                                    item.ForeColor = System.Drawing.Color.Gray;
                                    item.BackColor = System.Drawing.Color.LightYellow;
                                }
                            }
                        }
                        foreach (XMLMetaDataFile file in folderMetaData.FileDictionary.Values)
                        {
                            if (file.FileExistedAt(snapshot.Value))
                            {
                                ListViewItem item = lstFiles.Items.Add(file.Name);
                                item.Tag = sourcePath + "\\" + file.Name;
                                if (file.FileBackupAt(snapshot.Value))
                                {
                                    item.ImageIndex = 1;
                                    item.ForeColor = System.Drawing.Color.Black;
                                    item.BackColor = System.Drawing.Color.LightYellow;
                                }
                                else
                                {
                                    item.ImageIndex = 2;
                                    item.ForeColor = System.Drawing.Color.Gray;
                                    item.BackColor = System.Drawing.Color.LightYellow;
                                }
                            }
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Only one selected, non-gray row is followed. Mode and snapshot are kept, so browsing
        /// stays at the same point in time.
        /// </summary>
        private void lstFiles_DoubleClick(object sender, EventArgs e)
        {
            if (lstFiles.SelectedItems.Count == 1)
                if (lstFiles.SelectedItems[0].ForeColor != System.Drawing.Color.Gray)
                {
                    // Tag always holds a live path, even in backup modes, which is why
                    // LoadLocation can map it into the store again.
                    sourcePath = lstFiles.SelectedItems[0].Tag.ToString();
                    LoadLocation();
                }
        }

        /// <summary>
        /// The first row opens the latest tree at that time, and any other row opens history at its
        /// own time; both take the time from the row's text.
        /// </summary>
        private void lstHistory_DoubleClick(object sender, EventArgs e)
        {
            if (lstHistory.SelectedItems.Count == 1)
            {
                if (lstHistory.SelectedIndices[0] == 0)
                {
                    mode = Modes.Latest;
                    snapshot = DateTime.Parse(lstHistory.SelectedItems[0].Text);
                    LoadLocation();
                }
                else
                {
                    mode = Modes.History;
                    snapshot = DateTime.Parse(lstHistory.SelectedItems[0].Text);
                    LoadLocation();
                }
            }
        }

        private void btnBack_Click(object sender, EventArgs e)
        {
            // Cuts at the last separator. C:\docs becomes C:, and the backslash is added back to
            // give C:\, so Back at the root stays at C:\.
            sourcePath = sourcePath.Substring(0, sourcePath.LastIndexOfAny(new char[] { '\\', '/' }));
            if (sourcePath.IndexOfAny(new char[] { '\\', '/' }) == -1)
                sourcePath += "\\";
            LoadLocation();
        }

        /// <summary>
        /// The snapshot field is left set, but the Now branch never reads it, so the live folder at
        /// sourcePath is shown.
        /// </summary>
        private void btnNow_Click(object sender, EventArgs e)
        {
            mode = Modes.Now;
            LoadLocation();
        }

        /// <summary>
        /// Reloads the snapshot list from the controller, so snapshots taken since the window
        /// opened become available.
        /// </summary>
        private void btnRefreshHistory_Click(object sender, EventArgs e)
        {
            LoadHistory();
        }

        
    }
}
