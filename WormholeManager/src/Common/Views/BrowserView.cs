/*
 * Lets the user pick a module and one of its snapshots, walk the folders that snapshot held, and
 * restore an item from it. LoadSnapshot reads the module, snapshot and start folder from
 * UISystemController, fills both combo boxes, then calls ShowFolder. Every later action updates
 * the shared include/folder pair and calls ShowFolder again: a module or snapshot change, a
 * double-click or Up. ShowFolder writes the folder and snapshot back to UISystemController. At the
 * top level it lists the module's includes; below that, ListFolder merges the engine's latest and
 * history folders with the journal. btnRestore turns the selection into one XMLRestoreParameters
 * for RestoreModule.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Wormhole.Common;
using Wormhole.Manager.ControlPanel;
using Wormhole.SystemController;
using Wormhole.UICommon;

namespace Wormhole.Manager.Common.Views
{
    /// <summary>
    /// The restore browser: the folders and files of a module's snapshot, by their original paths,
    /// and the restore of the chosen one. It opens at UISystemController.StartupPath and
    /// ActiveSnapshot and keeps both up to date while the user browses (no snapshot = the latest).
    /// </summary>
    public class BrowserView : UserControl
    {
        private ComboBox cboModules = new ComboBox();
        private ComboBox cboSnapshots = new ComboBox();
        private TextBox txtPath = new TextBox();
        private Button btnUp = new Button();
        private Button btnRestore = new Button();
        private ListView lstItems = new ListView();
        /// <summary>
        /// Kept parallel to the cboModules items, so cboModules.SelectedIndex indexes straight into
        /// this list.
        /// </summary>
        private List<XMLModule> modules = new List<XMLModule>();
        /// <summary>
        /// Kept parallel to the cboSnapshots items, newest first, so index 0 is the latest backup
        /// and any higher index is an older one.
        /// </summary>
        private List<XMLResults> snapshots = new List<XMLResults>();
        /// <summary>
        /// The include root that folder lies under; null means the top level, where the rows are
        /// the module's includes themselves.
        /// </summary>
        private XMLInclude include = null;
        /// <summary>
        /// Full original path of the folder shown, or "" at the top level; while include is set it
        /// starts with include.Path, which ShowFolder and btnRestore_Click rely on when they cut
        /// include.Path.Length characters off it.
        /// </summary>
        private string folder = "";
        /// <summary>
        /// True while LoadSnapshot refills the combo boxes, so the SelectedIndexChanged events it
        /// raises neither reset the state nor list a half-built folder.
        /// </summary>
        private bool loading = false;

        /// <summary>
        /// One row of the list.
        /// </summary>
        private class Entry
        {
            /// <summary>
            /// Original full path of the row; for a top-level row this is the include's own Path.
            /// </summary>
            public string Path;
            public bool IsFile;
            /// <summary>
            /// The include the row belongs to, so double-clicking or restoring it knows which root
            /// to map against.
            /// </summary>
            public XMLInclude Include;
        }

        /// <summary>
        /// Builds the view; LoadSnapshot fills it.
        /// </summary>
        public BrowserView()
        {
            Size = new Size(640, 400);
            Panel top = new Panel();
            top.Size = new Size(640, 70);
            top.Dock = DockStyle.Top;
            Label lblSnapshot = new Label();
            lblSnapshot.Text = "Backup:";
            lblSnapshot.SetBounds(10, 12, 60, 20);
            cboSnapshots.SetBounds(75, 9, 260, 21);
            cboModules.SetBounds(345, 9, 180, 21);
            // DropDownList allows only listed items, so SelectedIndex is always -1 or a valid
            // index into modules or snapshots.
            cboModules.DropDownStyle = cboSnapshots.DropDownStyle = ComboBoxStyle.DropDownList;
            cboModules.SelectedIndexChanged += new EventHandler(cboModules_SelectedIndexChanged);
            cboSnapshots.SelectedIndexChanged += new EventHandler(cboSnapshots_SelectedIndexChanged);
            btnUp.Text = "Up";
            btnUp.SetBounds(10, 39, 60, 23);
            btnUp.Click += new EventHandler(btnUp_Click);
            txtPath.ReadOnly = true;
            txtPath.SetBounds(75, 40, 450, 21);
            txtPath.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Right;
            btnRestore.Text = "Restore...";
            btnRestore.SetBounds(535, 39, 100, 23);
            btnRestore.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            btnRestore.Click += new EventHandler(btnRestore_Click);
            top.Controls.AddRange(new Control[] { lblSnapshot, cboModules, cboSnapshots, btnUp, txtPath, btnRestore });

            lstItems.Dock = DockStyle.Fill;
            lstItems.View = View.Details;
            lstItems.FullRowSelect = true;
            lstItems.MultiSelect = false;
            lstItems.HideSelection = false;
            lstItems.Columns.Add("Name", 360);
            lstItems.Columns.Add("Type", 100);
            lstItems.DoubleClick += new EventHandler(lstItems_DoubleClick);
            // The list is added before the top panel so the panel docks first and the Fill list
            // takes only the space below it.
            Controls.Add(lstItems);
            Controls.Add(top);
            BackColor = Color.White;
        }

        /// <summary>
        /// Lists the modules and their snapshots and opens the folder of
        /// UISystemController.StartupPath in UISystemController.ActiveSnapshot (its module's
        /// latest snapshot when it is not one of the module's).
        /// </summary>
        public void LoadSnapshot()
        {
            // Set before any SelectedIndex assignment below, because each one raises
            // SelectedIndexChanged.
            loading = true;
            modules = Wormhole.SystemController.SystemController.Instance.GetModuleList();
            XMLResults active = UISystemController.ActiveSnapshot;
            string start = UISystemController.StartupPath ?? "";
            XMLModule chosen = null;
            // A module whose name matches the active snapshot wins even after an earlier path
            // match. Otherwise the first module with an include holding start is kept. Example: A
            // holds start and B owns the active snapshot; A is chosen first, then B replaces it.
            foreach (XMLModule module in modules)
            {
                if ((active != null && active.ModuleName == module.ModuleName) || (chosen == null && FindInclude(module, start) != null))
                {
                    chosen = module;
                }
            }
            cboModules.Items.Clear();
            foreach (XMLModule module in modules)
            {
                cboModules.Items.Add(module.ModuleName);
            }
            // With a single module there is nothing to choose, so the combo box is hidden.
            cboModules.Visible = modules.Count > 1;
            // -1 for no modules; 0 when neither the active snapshot nor the start path matched any
            // module.
            cboModules.SelectedIndex = modules.Count == 0 ? -1 : (chosen == null ? 0 : modules.IndexOf(chosen));
            // If active is not among this module's snapshots, LoadSnapshots falls back to index 0,
            // the newest.
            LoadSnapshots(active);
            // The chosen module may not hold start (it was picked by the active snapshot); include
            // is then null and the view opens at the top level instead.
            include = cboModules.SelectedIndex < 0 ? null : FindInclude(modules[cboModules.SelectedIndex], start);
            folder = include == null ? "" : start;
            // Cleared before ShowFolder, which returns at once while loading is set.
            loading = false;
            ShowFolder();
        }

        /// <summary>
        /// Fills the snapshot list of the chosen module, newest first, and selects Active (or the newest).
        /// </summary>
        private void LoadSnapshots(XMLResults Active)
        {
            // Reset even when no module is selected, so SnapshotTime then yields MaxValue and the
            // list is empty.
            snapshots = new List<XMLResults>();
            cboSnapshots.Items.Clear();
            if (cboModules.SelectedIndex < 0)
            {
                return;
            }
            XMLResultsCollection results;
            Wormhole.SystemController.SystemController.Instance.GetSnapshotList(out results, modules[cboModules.SelectedIndex].ModuleName, -1);
            int selected = 0;
            // Walks ResultsList from its end, so its last entry becomes index 0, labelled "Latest
            // backup". Example: for [t1, t2, t3] with Active at t2, t3 gets index 0 and t2 index
            // 1, so selected is 1.
            for (int i = results.ResultsList.Count - 1; i >= 0; i--)
            {
                XMLResults result = results.ResultsList[i];
                // Matched by SnapshotTime rather than by reference, since Active comes from
                // UISystemController, not from this list.
                if (Active != null && result.SnapshotTime == Active.SnapshotTime)
                {
                    selected = snapshots.Count;
                }
                cboSnapshots.Items.Add((snapshots.Count == 0 ? "Latest backup, " : "") + result.SnapshotTime.ToString());
                snapshots.Add(result);
            }
            if (snapshots.Count > 0)
            {
                // Raises SelectedIndexChanged and so ShowFolder, unless loading is set; with no
                // snapshots nothing is selected and nothing is raised.
                cboSnapshots.SelectedIndex = selected;
            }
        }

        /// <summary>
        /// The include of the module that holds Path, or null.
        /// </summary>
        private static XMLInclude FindInclude(XMLModule Module, string Path)
        {
            foreach (XMLInclude item in Module.IncludeList)
            {
                // Both sides get a final slash so the prefix test stops at folder boundaries.
                // Example: C:\Data\x matches include C:\Data ("C:\Data\x\" starts with
                // "C:\Data\"), but C:\Database does not. The comparison ignores case, and an empty
                // Path never matches.
                if (Path != "" && WhCopyUtilities.AddFinalSlashToPath(Path).StartsWith(WhCopyUtilities.AddFinalSlashToPath(item.Path), StringComparison.OrdinalIgnoreCase))
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// The time of the chosen snapshot; MaxValue (everything in latest) when there is none.
        /// </summary>
        private DateTime SnapshotTime
        {
            // Reads snapshots by the combo index, relying on the two lists staying parallel.
            get { return cboSnapshots.SelectedIndex < 0 ? DateTime.MaxValue : snapshots[cboSnapshots.SelectedIndex].SnapshotTime; }
        }

        /// <summary>
        /// Lists the folder as it was in the chosen snapshot: the module's folders at the top,
        /// else the items of latest and history that the snapshot held.
        /// </summary>
        private void ShowFolder()
        {
            // Suppressed during LoadSnapshot, which calls this once at its end.
            if (loading)
            {
                return;
            }
            // Written back so the next LoadSnapshot reopens the same place; the newest snapshot
            // (index 0) is stored as null, the "no snapshot = latest" convention.
            UISystemController.StartupPath = folder;
            UISystemController.ActiveSnapshot = cboSnapshots.SelectedIndex > 0 ? snapshots[cboSnapshots.SelectedIndex] : null;
            txtPath.Text = folder;
            // At the top level there is no parent to go up to.
            btnUp.Enabled = include != null;
            // Paired with EndUpdate in the finally block, so redrawing resumes even if the listing
            // throws.
            lstItems.BeginUpdate();
            lstItems.Items.Clear();
            try
            {
                if (include == null)
                {
                    if (cboModules.SelectedIndex >= 0)
                    {
                        // Each include row is tagged with its own include, so double-clicking it
                        // sets include and folder to that root.
                        foreach (XMLInclude item in modules[cboModules.SelectedIndex].IncludeList)
                        {
                            AddItem(item.Path, item.Path, false, item);
                        }
                    }
                    return;
                }
                string latest;
                // true requests the history mapping: the history root is returned and the latest
                // root comes back through the out parameter.
                string history = Wormhole.SystemController.SystemController.Instance.ConvertPathForRestore(include, modules[cboModules.SelectedIndex].ModuleName, true, out latest);
                // Example: include C:\Data and folder C:\Data\Docs give "\Docs", which is appended
                // to both mapped roots.
                string relative = folder.Substring(include.Path.Length);
                latest += relative;
                history += relative;
                ListFolder(latest, history, SnapshotTime);
            }
            catch (Exception ex)
            {
                // A failure is only logged; the list keeps whatever rows were added before it.
                UILogProvider.WriteToLog("BrowserView - ShowFolder - " + folder + ": " + ex.Message);
            }
            finally
            {
                lstItems.EndUpdate();
            }
        }

        /// <summary>
        /// Adds the folders, then the files, that were backed up at Time: what latest holds, the
        /// versions history keeps (stamped with the last snapshot that had them) and what the
        /// history folder's journal (altdata.dat) records.
        /// </summary>
        private void ListFolder(string Latest, string History, DateTime Time)
        {
            // Given a final slash so each child's full path is parent plus its name.
            string parent = WhCopyUtilities.AddFinalSlashToPath(folder);
            // Without a journal file an empty one is used, so only what exists on disk is
            // considered.
            XMLMetaData journal = File.Exists(History + "\\altdata.dat") ? new XMLMetaDataManager().Deserialize(History + "\\altdata.dat") : new XMLMetaData();
            // Case-insensitive sorted maps merge a name coming from the journal, history and
            // latest into one alphabetical row. The value is true only when the name exists in
            // latest.
            SortedDictionary<string, bool> folders = new SortedDictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
            SortedDictionary<string, bool> files = new SortedDictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
            Dictionary<string, List<DateTime>> stamps = new Dictionary<string, List<DateTime>>(StringComparer.OrdinalIgnoreCase);
            foreach (string name in journal.FolderDictionary.Keys)
            {
                folders[name] = false;
            }
            foreach (string name in journal.FileDictionary.Keys)
            {
                files[name] = false;
            }
            if (Directory.Exists(History))
            {
                foreach (string path in Directory.GetDirectories(History))
                {
                    folders[Path.GetFileName(path)] = false;
                }
                foreach (string path in Directory.GetFiles(History))
                {
                    string name = Path.GetFileName(path);
                    DateTime stamp = WhCopyUtilities.ReturnTimeStamp(name);
                    // Only names carrying a timestamp count as history versions, and .csdsig files
                    // are left out; other files in the history folder are ignored.
                    if (stamp != DateTime.MinValue && !name.EndsWith(".csdsig", StringComparison.OrdinalIgnoreCase))
                    {
                        name = WhCopyUtilities.RemoveTimeStamp(name);
                        // Adds the name as not-in-latest while keeping the flag of any existing
                        // entry.
                        files[name] = files.ContainsKey(name) && files[name];
                        // Every stamped copy of the same file adds its time to one list, which
                        // InSnapshot gets as that file's versions.
                        if (!stamps.ContainsKey(name))
                        {
                            stamps.Add(name, new List<DateTime>());
                        }
                        stamps[name].Add(stamp);
                    }
                }
            }
            // Processed after history so presence in latest sets the flag to true over any earlier
            // false.
            if (Directory.Exists(Latest))
            {
                foreach (string path in Directory.GetDirectories(Latest))
                {
                    folders[Path.GetFileName(path)] = true;
                }
                foreach (string path in Directory.GetFiles(Latest))
                {
                    files[Path.GetFileName(path)] = true;
                }
            }
            foreach (KeyValuePair<string, bool> item in folders)
            {
                XMLMetaDataFolder entry;
                journal.FolderDictionary.TryGetValue(item.Key, out entry);
                // The journal entry is null when the name is absent from the journal; folders pass
                // no version list.
                if (XMLMetaDataItem.InSnapshot(entry, Time, item.Value, null))
                {
                    // Child folders keep the current include, so navigation stays within the same
                    // root.
                    AddItem(item.Key, parent + item.Key, false, include);
                }
            }
            foreach (KeyValuePair<string, bool> item in files)
            {
                XMLMetaDataFile entry;
                List<DateTime> versions;
                journal.FileDictionary.TryGetValue(item.Key, out entry);
                stamps.TryGetValue(item.Key, out versions);
                if (XMLMetaDataItem.InSnapshot(entry, Time, item.Value, versions))
                {
                    AddItem(item.Key, parent + item.Key, true, include);
                }
            }
        }

        private void AddItem(string Name, string ItemPath, bool IsFile, XMLInclude ItemInclude)
        {
            Entry entry = new Entry();
            entry.Path = ItemPath;
            entry.IsFile = IsFile;
            entry.Include = ItemInclude;
            ListViewItem row = lstItems.Items.Add(Name);
            row.SubItems.Add(IsFile ? "File" : "Folder");
            // Folders are blue and files black; the Tag Entry is what double-click and restore
            // read back.
            row.ForeColor = IsFile ? Color.Black : Color.Blue;
            row.Tag = entry;
        }

        private void cboModules_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (loading)
            {
                return;
            }
            // A new module starts at its top level with its newest snapshot, since null matches no
            // snapshot time.
            include = null;
            folder = "";
            LoadSnapshots(null);
            // Called explicitly because LoadSnapshots raises no event when the module has no
            // snapshots.
            ShowFolder();
        }

        private void cboSnapshots_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Keeps the same folder and lists it again as of the newly chosen time.
            ShowFolder();
        }

        private void lstItems_DoubleClick(object sender, EventArgs e)
        {
            // Only folder rows navigate; double-clicking a file does nothing.
            if (lstItems.SelectedItems.Count == 1 && !((Entry)lstItems.SelectedItems[0].Tag).IsFile)
            {
                Entry entry = (Entry)lstItems.SelectedItems[0].Tag;
                include = entry.Include;
                folder = entry.Path;
                ShowFolder();
            }
        }

        private void btnUp_Click(object sender, EventArgs e)
        {
            if (include == null)
            {
                return;
            }
            // At the include root, Up returns to the top-level list of includes.
            if (WhCopyUtilities.AddFinalSlashToPath(folder) == WhCopyUtilities.AddFinalSlashToPath(include.Path))
            {
                include = null;
                folder = "";
            }
            else
            {
                // Drops the last path segment. Example: C:\Data\Docs\Old becomes C:\Data\Docs.
                folder = folder.Substring(0, folder.LastIndexOfAny(new char[] { '\\', '/' }));
            }
            ShowFolder();
        }

        /// <summary>
        /// Restores the selected item, or the folder shown when none is selected, from the chosen
        /// snapshot to the place the restore dialog gives.
        /// </summary>
        private void btnRestore_Click(object sender, EventArgs e)
        {
            Entry entry = lstItems.SelectedItems.Count == 1 ? (Entry)lstItems.SelectedItems[0].Tag : null;
            // With nothing selected inside an include, the folder being shown is restored; IsFile
            // stays false.
            if (entry == null && include != null)
            {
                entry = new Entry();
                entry.Path = folder;
                entry.Include = include;
            }
            // At the top level with no selection, or when the module has no snapshots, there is
            // nothing to restore.
            if (entry == null || cboSnapshots.SelectedIndex < 0)
            {
                MessageBox.Show(this, "Please choose a backed-up file or folder to restore.", "Restore");
                return;
            }
            string moduleName = modules[cboModules.SelectedIndex].ModuleName;
            // Any snapshot but the newest is an older one. Only older restores get a LatestPath
            // and a SnapshotTime; the newest is restored without a time.
            bool older = cboSnapshots.SelectedIndex > 0;
            string latest;
            // The history flag follows older here, whereas ShowFolder always passes true.
            string source = Wormhole.SystemController.SystemController.Instance.ConvertPathForRestore(entry.Include, moduleName, older, out latest);
            string relative = entry.Path.Substring(entry.Include.Path.Length);
            XMLRestoreParameters restore = new XMLRestoreParameters();
            restore.IsFile = entry.IsFile;
            restore.SourcePath = source + relative;
            restore.LatestPath = older ? latest + relative : "";
            if (older)
            {
                restore.SnapshotTime = SnapshotTime;
            }
            // entry.Path is both the shown source and the default destination, so "original place"
            // restores over the original location; "" makes the dialog name the latest backup.
            using (frmWhRestoreDialogBox dialog = new frmWhRestoreDialogBox(entry.Path, entry.Path, older ? SnapshotTime.ToString() : ""))
            {
                if (dialog.ShowDialog(this) != DialogResult.OK)
                {
                    // Cancelling the dialog leaves the restore undone.
                    return;
                }
                restore.RestorePath = dialog.DestinationPath;
                restore.CleanRestore = dialog.CleanRestore;
                restore.OverWrite = dialog.Overwrite;
            }
            MessageEventArgs message;
            List<XMLRestoreParameters> restores = new List<XMLRestoreParameters>();
            restores.Add(restore);
            // Exactly one restore is sent; on failure the engine's message is shown in a dialog.
            if (Wormhole.SystemController.SystemController.Instance.RestoreModule(moduleName, restores, out message) != Definitions.ReturnResult.Success)
            {
                using (frmWhDialogBox error = new frmWhDialogBox(message))
                {
                    error.ShowDialog(this);
                }
            }
        }
    }
}
