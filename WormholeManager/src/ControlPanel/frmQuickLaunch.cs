/*
 * Runs a small borderless quick-launch window in the bottom-right of the working area. It shows
 * the backup device and progress state, enables or disables Backup Now from the system
 * controller's module state, and searches backed-up files by name. The constructor builds the UI,
 * polls the controller once and registers for controller events; those events can arrive off the
 * UI thread, so they go through BeginInvoke before ToggleButtons touches any control. A ten-second
 * timer alternates between polling the controller and refreshing the progress labels. Searches run
 * on a BackgroundWorker that walks each module's latest and history folders and streams matches to
 * a separate results form; closing cancels the search and detaches the form's controller handlers
 * and those of both child controls.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.Reflection;
using System.Linq;
using System.Threading;

using Wormhole.UICommon;
using Wormhole.Common;
using static Wormhole.Common.Definitions;
using Wormhole.SystemController;

namespace Wormhole.Manager.ControlPanel
{
    public partial class frmQuickLaunch : Form
    {
        /// <summary>
        /// Raised when Manage is pressed; btnManage_Click closes this form only when there is a
        /// subscriber.
        /// </summary>
        public event EventHandler LaunchControlPanelEvent;
        public event EventHandler LaunchBrowserEvent;
        /// <summary>
        /// Raised when a search result is picked, asking the browser to open that file's snapshot
        /// location.
        /// </summary>
        public event OnNavigateBrowserEvent NavigateBrowserEvent;

        /// <summary>
        /// Signatures used with BeginInvoke to move controller callbacks onto the UI thread.
        /// </summary>
        public delegate void ToggleConnectedDelegate(bool Connected);
        public delegate void UpdateInterface();

        /// <summary>
        /// One results form is created with this form and reused for every search; ClearResults
        /// empties it instead of replacing it.
        /// </summary>
        frmSearchResultsPanel frmSearchPanel = new frmSearchResultsPanel();
        /// <summary>
        /// Set by Instance_Event to the module named in the latest controller event; no shown code
        /// reads it.
        /// </summary>
        string lastModule = "";

        #region Properties

        /// <summary>
        /// These expose the search controls; the search code itself uses them interchangeably with
        /// the private fields.
        /// </summary>
        public TextBox SearchBox { get { return txtSearch; } }
        public Label SearchLabel { get { return lblSearchNoResults; } }
        public ProgressBar SearchProgressBar { get { return prgSearchProgressBar; } }

        #endregion

        /// <summary>
        /// Build order matters here: InitializeComponent must run first so the controls exist.
        /// SetupLocation needs the final form size, and ToggleButtons needs the module list that
        /// PollStatus has just refreshed.
        /// </summary>
        public frmQuickLaunch()
        {
            InitializeComponent();

            // Layout is suspended again so the text, image and visibility changes below trigger
            // one layout pass, not one per change.
            pnlMain.SuspendLayout();
            pnlContainer.SuspendLayout();
            pnlDevice.SuspendLayout();
            pnlProgress.SuspendLayout();
            pnlSearch.SuspendLayout();
            panel2.SuspendLayout();
            SuspendLayout();

            btnBackupNow.SetButtonBackgrounds();
            btnBrowse.SetButtonBackgrounds();
            btnLoadManager.SetButtonBackgrounds();

            // Each "[%Product Name%]" placeholder set in the designer is replaced with the current
            // brand name, and so is the logo.
            Text = Text.Replace("[%Product Name%]", ProductBrandManager.ProductName);
            label1.Text = label1.Text.Replace("[%Product Name%]", ProductBrandManager.ProductName);
            label3.Text = label3.Text.Replace("[%Product Name%]", ProductBrandManager.ProductName);
            pictureBox4.Image = ProductBrandManager.ProductLogo_DarkBackground;

            Icon = ProductBrandManager.ProductIcon;
            lblVersion.Text = UISystemController.Version;
            // EvaluationDaysLeft of 0 means expired. Otherwise the count gets a plural suffix: 1
            // gives "expire in 1 day", 5 gives "expire in 5 days". Licensed builds hide the label.
            if (UISystemController.VersionType == VersionType.Evaluation && UISystemController.EvaluationDaysLeft == 0)
            {
                lblEvaluation.Visible = true;
                lblEvaluation.Text = "This evaluation version has expired";
            }
            else if (UISystemController.VersionType == VersionType.Evaluation)
            {
                lblEvaluation.Visible = true;
                lblEvaluation.Text = String.Format("This evaluation version will expire in {0} day{1}", UISystemController.EvaluationDaysLeft, UISystemController.EvaluationDaysLeft == 1 ? "" : "s");
            }
            else
            {
                lblEvaluation.Visible = false;
            }

            // One immediate poll is needed because the timer's first tick comes only after its
            // interval, which is 10 s.
            SystemController.SystemController.Instance.PollStatus();
            tmrPoll.Enabled = true;
            progressPanelControl1.SetModuleStatusLabel();

            progressPanelControl1.AlwaysShow = true;
            progressPanelControl1.ToggleState();

            backupDeviceControl1.RefreshRequired += new EventHandler(backupDeviceControl1_RefreshRequired);

            SearchBox.KeyDown += new KeyEventHandler(SearchBox_KeyDown);

            // The results form starts hidden and fully transparent.
            // bgwSearchThread_ProgressChanged sets Opacity to 1 and shows it when the first match
            // arrives.
            frmSearchPanel.Opacity = 0;
            frmSearchPanel.Hide();
            frmSearchPanel.ResultSelected += new frmSearchResultsPanel.OnResultSelected(frmSearchPanel_ResultSelected);
            // SearchStopped comes from the results form and closes it through CancelSearch(true).
            frmSearchPanel.SearchStopped += frmSearchPanel_SearchStopped;

            SetupLocation();
            Display();

            ToggleButtons();
            // Handlers are registered last, after the button state has been computed once, so a
            // controller event cannot race the initial setup.
            RegisterSystemControllerEventHandlers();

            // ResumeLayout(false) ends the suspension without forcing an immediate layout; the
            // form lays itself out when it is shown.
            pnlMain.ResumeLayout(false);
            pnlContainer.ResumeLayout(false);
            pnlDevice.ResumeLayout(false);
            pnlProgress.ResumeLayout(false);
            pnlSearch.ResumeLayout(false);
            panel2.ResumeLayout(false);
            ResumeLayout(false);
        }

        #region Event Handlers

        /// <summary>
        /// Every module event shares Instance_Event, because each one only needs the Backup Now
        /// state recomputed. The handlers added here must match, one for one, the ones removed in
        /// UnregisterSystemControllerEventHandlers.
        /// </summary>
        public void RegisterSystemControllerEventHandlers()
        {
            SystemController.SystemController.Instance.ChosenDriveConnected += new DriveEventHandler(Instance_ChosenDriveConnected);
            SystemController.SystemController.Instance.ChosenDriveDisconnected += new DriveEventHandler(Instance_ChosenDriveDisconnected);

            SystemController.SystemController.Instance.StartedSnapshot += new ModuleEventHandler(Instance_Event);
            SystemController.SystemController.Instance.StartedFirstSnapshot += new ModuleEventHandler(Instance_Event);
            SystemController.SystemController.Instance.SnapshotQueued += new ModuleEventHandler(Instance_Event);
            SystemController.SystemController.Instance.SnapshotPostponed += new ModuleEventHandler(Instance_Event);
            SystemController.SystemController.Instance.SnapshotFinished += new ModuleEventHandler(Instance_Event);
            SystemController.SystemController.Instance.QueuedCancelled += new ModuleEventHandler(Instance_Event);
            SystemController.SystemController.Instance.ChangeCheckStarted += new ModuleEventHandler(Instance_Event);
            SystemController.SystemController.Instance.ChangeCheckFinished += new ModuleEventHandler(Instance_Event);
            SystemController.SystemController.Instance.PostponedCancelled += new ModuleEventHandler(Instance_Event);
            SystemController.SystemController.Instance.CalculatingSize += new ModuleEventHandler(Instance_Event);
            SystemController.SystemController.Instance.EndBusy += new EventHandler(Instance_RefreshConfigPanelRequest);

            UISystemController.ProductLicensedEvent += new EventHandler(UISystemController_ProductLicensedEvent);
        }

        /// <summary>
        /// Removing with a new delegate works because delegates compare equal when their target and
        /// method match. The controller is a long-lived singleton, so any handler left attached
        /// would keep this form reachable and still call into it after it closes.
        /// </summary>
        public void UnregisterSystemControllerEventHandlers()
        {
            SystemController.SystemController.Instance.ChosenDriveConnected -= new DriveEventHandler(Instance_ChosenDriveConnected);
            SystemController.SystemController.Instance.ChosenDriveDisconnected -= new DriveEventHandler(Instance_ChosenDriveDisconnected);

            SystemController.SystemController.Instance.StartedSnapshot -= new ModuleEventHandler(Instance_Event);
            SystemController.SystemController.Instance.StartedFirstSnapshot -= new ModuleEventHandler(Instance_Event);
            SystemController.SystemController.Instance.SnapshotQueued -= new ModuleEventHandler(Instance_Event);
            SystemController.SystemController.Instance.SnapshotPostponed -= new ModuleEventHandler(Instance_Event);
            SystemController.SystemController.Instance.SnapshotFinished -= new ModuleEventHandler(Instance_Event);
            SystemController.SystemController.Instance.QueuedCancelled -= new ModuleEventHandler(Instance_Event);
            SystemController.SystemController.Instance.ChangeCheckStarted -= new ModuleEventHandler(Instance_Event);
            SystemController.SystemController.Instance.ChangeCheckFinished -= new ModuleEventHandler(Instance_Event);
            SystemController.SystemController.Instance.PostponedCancelled -= new ModuleEventHandler(Instance_Event);
            SystemController.SystemController.Instance.CalculatingSize -= new ModuleEventHandler(Instance_Event);
            SystemController.SystemController.Instance.EndBusy -= new EventHandler(Instance_RefreshConfigPanelRequest);

            UISystemController.ProductLicensedEvent -= new EventHandler(UISystemController_ProductLicensedEvent);
        }

        /// <summary>
        /// Controller events may be raised on a worker thread, so this method only records the
        /// module name and hands the UI update to the form's thread.
        /// </summary>
        private void Instance_Event(object sender, string ModuleName)
        {
            lastModule = ModuleName;
            ToggleButtons_ThreadSafe();
        }

        private void Instance_RefreshConfigPanelRequest(object sender, EventArgs e)
        {
            ToggleButtons_ThreadSafe();
        }

        void Instance_ChosenDriveDisconnected(object sender, DriveEventArgs e)
        {
            ToggleConnected_ThreadSafe(false);
        }

        void Instance_ChosenDriveConnected(object sender, DriveEventArgs e)
        {
            ToggleConnected_ThreadSafe(true);
        }

        #endregion

        /// <summary>
        /// BeginInvoke queues ToggleConnected on the UI thread and returns at once. If the form has
        /// no window handle, for example after it is disposed, it throws. The catch writes the
        /// error to the console and drops that update.
        /// </summary>
        private void ToggleConnected_ThreadSafe(bool Connected)
        {
            try
            {
                ToggleConnectedDelegate c = new
                    ToggleConnectedDelegate(ToggleConnected);
                BeginInvoke(c, Connected);
            }
            catch (Exception e) { Console.WriteLine(">>>>>>>" + MethodBase.GetCurrentMethod().Name + ": " + e.Message); }
        }

        /// <summary>
        /// This is the same marshalling as ToggleConnected_ThreadSafe, used by every module event
        /// and by EndBusy.
        /// </summary>
        private void ToggleButtons_ThreadSafe()
        {
            try
            {
                BeginInvoke(new UpdateInterface(ToggleButtons));
            }
            catch (Exception e) { Console.WriteLine(">>>>>>>" + MethodBase.GetCurrentMethod().Name + ": " + e.Message); }
        }

        /// <summary>
        /// ToggleButtons is called directly here, not through BeginInvoke. The label logic below
        /// repeats the constructor's so that a newly licensed or expired state shows without
        /// reopening the form.
        /// </summary>
        void UISystemController_ProductLicensedEvent(object sender, EventArgs e)
        {
            ToggleButtons();

            if (UISystemController.VersionType == VersionType.Evaluation && UISystemController.EvaluationDaysLeft == 0)
            {
                lblEvaluation.Visible = true;
                lblEvaluation.Text = "This evaluation version has expired";
            }
            else if (UISystemController.VersionType == VersionType.Evaluation)
            {
                lblEvaluation.Visible = true;
                lblEvaluation.Text = String.Format("This evaluation version will expire in {0} day{1}", UISystemController.EvaluationDaysLeft, UISystemController.EvaluationDaysLeft == 1 ? "" : "s");
            }
            else
            {
                lblEvaluation.Visible = false;
            }
        }

        /// <summary>
        /// Recomputes whether Backup Now is usable. Restore is always enabled. Backup is blocked
        /// when there are no modules or when any module's allowed buttons lack SnapNow.
        /// </summary>
        private void ToggleButtons()
        {
            if (!btnBrowse.Enabled)
            {
                btnBrowse.Enabled = true;
            }

            // An empty module list leaves running false, so the button is disabled with a caption
            // chosen by drive connection.
            bool running = true;
            List<XMLModule> modules = SystemController.SystemController.Instance.GetModuleList();
            if (modules.Count == 0)
            {
                running = false;
            }
            else
            {
                // For each non-null module, the full BrowseFiles..UndoRestore range is appended,
                // then each button that module allows is removed once. List.Remove drops only the
                // first copy, so copies from modules that do not allow a button stay in the list.
                List<ModuleButtons> disabledButtons = new List<ModuleButtons>();
                List<ModuleButtons> allowedButtons;

                foreach (XMLModule module in SystemController.SystemController.Instance.GetModuleList())
                {
                    if (module != null)
                    {
                        allowedButtons = SystemController.SystemController.Instance.AllowedButtons(module.ModuleName);
                        // Worked case with two modules, where A allows SnapNow and B does not.
                        // After A, the list has no SnapNow. B adds one SnapNow and never removes
                        // it, so the Contains check below sees it and backup is disabled. If both
                        // allow it, each removal cancels one addition.
                        for (int i = (int)ModuleButtons.BrowseFiles; i <= (int)ModuleButtons.UndoRestore; i++)
                        {
                            disabledButtons.Add((ModuleButtons)i);
                        }

                        foreach (ModuleButtons button in allowedButtons)
                        {
                            switch (button)
                            {
                                case ModuleButtons.Vault:
                                    disabledButtons.Remove(ModuleButtons.Vault); break;
                                case ModuleButtons.Preview:
                                    disabledButtons.Remove(ModuleButtons.Preview); break;
                                case ModuleButtons.Encryption:
                                    disabledButtons.Remove(ModuleButtons.Encryption); break;
                                case ModuleButtons.Settings:
                                    disabledButtons.Remove(ModuleButtons.Settings); break;
                                case ModuleButtons.BrowseFiles:
                                    disabledButtons.Remove(ModuleButtons.BrowseFiles); break;
                                case ModuleButtons.DiskExport:
                                    disabledButtons.Remove(ModuleButtons.DiskExport); break;
                                case ModuleButtons.SnapNow:
                                    disabledButtons.Remove(ModuleButtons.SnapNow); break;
                                case ModuleButtons.CancelNow:
                                    disabledButtons.Remove(ModuleButtons.CancelNow); break;
                                case ModuleButtons.Restore:
                                    disabledButtons.Remove(ModuleButtons.Restore); break;
                                case ModuleButtons.Pause:
                                    disabledButtons.Remove(ModuleButtons.Pause); break;
                                case ModuleButtons.Resume:
                                    disabledButtons.Remove(ModuleButtons.Resume); break;
                                case ModuleButtons.FilePreview:
                                    disabledButtons.Remove(ModuleButtons.FilePreview); break;
                                case ModuleButtons.UndoRestore:
                                    disabledButtons.Remove(ModuleButtons.UndoRestore); break;
                                case ModuleButtons.Empty:
                                    disabledButtons.Remove(ModuleButtons.Empty); break;
                            }
                        }
                    }
                }

                if (disabledButtons.Contains(ModuleButtons.SnapNow))
                {
                    running = false;
                }
            }

            // The caption and Enabled state change only when the state flips. Repeated events with
            // no change leave an existing caption alone, including the expired caption set below.
            if (running)
            {
                if (!btnBackupNow.Enabled)
                {
                    btnBackupNow.Enabled = true;
                    btnBackupNow.Enabled = true;
                    btnBackupNow.Caption = StatusMessages.GetMessageString("QUICKLAUNCH_BACKUPBUTTON_ENABLED");
                }
            }
            else
            {
                if (btnBackupNow.Enabled)
                {
                    MessageEventArgs args = null;
                    // Only the caption depends on the connection: a connected drive gets the plain
                    // disabled message, a disconnected one gets the _DC message.
                    if (SystemController.SystemController.Instance.IsChosenDriveConnected(out args))
                    {
                        btnBackupNow.Enabled = false;
                        btnBackupNow.Enabled = false;
                        btnBackupNow.Caption = StatusMessages.GetMessageString("QUICKLAUNCH_BACKUPBUTTON_DISABLED");
                    }
                    else
                    {
                        btnBackupNow.Enabled = false;
                        btnBackupNow.Enabled = false;
                        btnBackupNow.Caption = StatusMessages.GetMessageString("QUICKLAUNCH_BACKUPBUTTON_DISABLED_DC");
                    }
                }
            }

            // An expired evaluation overrides whichever disabled caption was just set, but only
            // while the button is disabled.
            if (UISystemController.VersionType == VersionType.Evaluation && UISystemController.EvaluationDaysLeft == 0)
            {
                if (!btnBackupNow.Enabled)
                {
                    btnBackupNow.Caption = "Evaluation has expired";
                }
            }
        }

        /// <summary>
        /// The Connected argument is not used; the drive state is read again inside ToggleButtons.
        /// </summary>
        private void ToggleConnected(bool Connected)
        {
            ToggleButtons();
        }

        private void backupDeviceControl1_RefreshRequired(object sender, EventArgs e)
        {
            Display();
        }

        /// <summary>
        /// Shows the chosen backup drive. If the controller cannot return it, a LogicalDrive with
        /// only the remembered name is loaded. If there is no name either, null is loaded.
        /// </summary>
        private void Display()
        {
            MessageEventArgs args = null;
            LogicalDrive ld = null;
            if (SystemController.SystemController.Instance.GetChosenDrive(ref ld, out args) == ReturnResult.Success)
            {
                backupDeviceControl1.LoadDevice(ld);
            }
            else
            {
                if (SystemController.SystemController.Instance.ChosenDriveName() != null)
                {
                    ld = new LogicalDrive();
                    ld.Name = SystemController.SystemController.Instance.ChosenDriveName();
                    backupDeviceControl1.LoadDevice(ld);
                }
                else
                {
                    backupDeviceControl1.LoadDevice(null);
                }
            }
        }

        private void SetupLocation()
        {
            // Position form at bottom right of Desktop
            Size wa = SystemInformation.WorkingArea.Size;
            // The SetDesktopLocation values are overwritten by the Top and Left assignments just
            // after. With a 1920x1040 working area and the 300x425 form, those put the form at
            // Left 1620, Top 615.
            int hoff = wa.Height + Size.Height;
            int woff = wa.Width + Size.Width + Size.Width;
            SetDesktopLocation(hoff, woff);
            Top = wa.Height - Size.Height;
            Left = wa.Width - Size.Width;

            // Now place the search panel ready for when it is needed
            Point p = this.PointToScreen(new Point(this.Left - frmSearchPanel.Width, this.Top));
            // This placement is temporary; bgwSearchThread_ProgressChanged moves the results form
            // under the search bar and sets its height to 250 when results arrive.
            frmSearchPanel.Location = p;
            frmSearchPanel.Height = this.Height;
        }

        /// <summary>
        /// CancelAsync only sets the worker's cancellation flag. SearchFolder checks that flag when
        /// it enters each folder, so a running walk stops at the next folder. Any exception from
        /// the check is swallowed so the handler detaching below still runs.
        /// </summary>
        private void frmControlPanel2_FormClosing(object sender, FormClosingEventArgs e)
        {
            try
            {
                if (bgwSearchThread.IsBusy)
                {
                    bgwSearchThread.CancelAsync();
                }
            }
            catch { }

            progressPanelControl1.UnregisterSystemControllerEventHandlers();
            backupDeviceControl1.UnregisterSystemControllerEventHandlers();
            UnregisterSystemControllerEventHandlers();
        }

        /// <summary>
        /// The form closes only if someone handled the request; with no subscriber the click does
        /// nothing.
        /// </summary>
        private void browseToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (LaunchBrowserEvent != null)
            {
                LaunchBrowserEvent(this, new EventArgs());
                this.Close();
            }
        }

        private void btnManage_Click(object sender, EventArgs e)
        {
            if (LaunchControlPanelEvent != null)
            {
                LaunchControlPanelEvent(this, new EventArgs());
                this.Close();
            }
        }

        /// <summary>
        /// These store the current location and size in application settings; nothing here saves
        /// the settings.
        /// </summary>
        private void frmControlPanel2_Move(object sender, EventArgs e)
        {
            Properties.Settings.Default.MainFormLocation = this.Location;
        }

        private void frmControlPanel2_Resize(object sender, EventArgs e)
        {
            Properties.Settings.Default.MainFormSize = this.Size;
        }

        /// <summary>
        /// Unlike Manage, this leaves the quick-launch form open after asking for the browser.
        /// </summary>
        private void btnBrowseSnapshots_Click(object sender, EventArgs e)
        {
            if (LaunchBrowserEvent != null)
            {
                LaunchBrowserEvent(this, new EventArgs());
            }
        }

        /// <summary>
        /// Starts a snapshot for every module in turn. The second StartSnapshot argument is true
        /// only for the last one: with three modules it is false, false, true.
        /// </summary>
        private void btnTakeSnapshot_Click(object sender, EventArgs e)
        {
            List<string> moduleList = new List<string>();
            foreach (XMLModule mod in SystemController.SystemController.Instance.GetModuleList())
            {
                moduleList.Add(mod.ModuleName);
            }

            if (moduleList.Count > 0)
            {
                int count = 0;
                MessageEventArgs args = null;
                foreach (String modName in moduleList)
                {
                    count++;
                    // On failure the controller's message is shown in a modal dialog, and the loop
                    // then continues with the next module.
                    if (SystemController.SystemController.Instance.StartSnapshot(modName, (count == moduleList.Count), out args) != ReturnResult.Success)
                    {
                        frmWhDialogBox result = new frmWhDialogBox(args);
                        result.ShowDialog(this);
                        result.Dispose();
                    }
                }
            }
            else
            {
                MessageBox.Show(this,
                    StatusMessages.GetMessageString("QUICKLAUNCH_ALLMODULESDISABLED_MESSAGE"),
                    StatusMessages.GetMessageString("QUICKLAUNCH_ALLMODULESDISABLED_TITLE"),
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Placed again on Load because the constructor's placement can be changed by window
        /// creation before the form is shown.
        /// </summary>
        private void frmQuickLaunch_Load(object sender, EventArgs e)
        {
            SetupLocation();
        }

        /// <summary>
        /// Flips on every tick so polling and label refresh alternate. At the 10 s interval, each
        /// runs every 20 s.
        /// </summary>
        bool pollTickCounter = true;

        private void tmrPoll_Tick(object sender, EventArgs e)
        {
            if (pollTickCounter)
            {
                SystemController.SystemController.Instance.PollStatus();
            }
            else
            {
                progressPanelControl1.SetModuleStateLabel();
                progressPanelControl1.SetModuleStatusLabel();
            }
            pollTickCounter = !pollTickCounter;
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            Close();
        }

        #region Search

        /// <summary>
        /// Runs on a worker thread, so nothing here may touch a control. Matches go to the UI only
        /// through ReportProgress in SearchFolder. e.Argument is the search text passed to
        /// RunWorkerAsync.
        /// </summary>
        private void bgwSearchThread_DoWork(object sender, DoWorkEventArgs e)
        {
            String sQueryString = e.Argument.ToString();

            Console.WriteLine("____________________________________________________________________");
            foreach (XMLModule mod in SystemController.SystemController.Instance.GetModuleList())
            {
                List<String> searchedPaths = new List<string>();

                //We start by adding the standard include paths, but we keep them in a dictionary to make sure there are no duplicates
                SortedList<String, XMLInclude> includePaths = new SortedList<string, XMLInclude>();
                foreach (XMLInclude include in mod.IncludeList)
                {
                    if (!includePaths.ContainsKey(include.Path))
                    {
                        includePaths.Add(include.Path, include);
                    }
                }

                //Then we look at includes in include / exclude list and append these. Again we're using a dictionary for sorting and to ensure uniqueness
                XMLIncludeExcludeCollection includeExcludes = new XMLIncludeExcludeCollection();
                // Only entries whose action is Include and that carry an include object are added;
                // exclusions are not applied to the search.
                if (XMLIncludeExcludeFile.GetDocument(out includeExcludes, mod.ModuleName) == ReturnResult.Success)
                {
                    foreach (XMLIncludeExcludeWithAction incexc in includeExcludes.XIncExcList)
                    {
                        if (incexc.Action == TreeViewChanges.Include && incexc.Include != null && !includePaths.ContainsKey(incexc.Include.Path))
                        {
                            includePaths.Add(incexc.Include.Path, incexc.Include);
                        }
                    }
                }

                // Includes are visited in SortedList key order. For each one, the module's latest
                // folder is searched and then its history folder, and the destination root is
                // fetched again each time.
                foreach (XMLInclude include in includePaths.Values)
                {
                        String sLatestPath = SystemController.SystemController.Instance.GetGlobalDestinationPath(
                            SystemController.SystemController.Instance.GetUNCPath(),
                            SystemController.SystemController.Instance.GetProcessID(),
                            SystemController.SystemController.Instance.GetProcessName(),
                            SystemController.SystemController.Instance.GetDestinationFolder());
                        sLatestPath = sLatestPath + "\\" + mod.ModuleName + "\\" + Wormhole.Common.Properties.FileNames.Default.LATEST_DIR;
                        // Colons are removed so a source path maps to a folder under the backup
                        // root. For example, include "C:\Data" becomes "<root>\<module>\<latest
                        // dir>\C\Data".
                        String sLatest = sLatestPath + "\\" + include.Path.Replace(":", "");

                        Console.WriteLine("Searching: " + sLatest);
                        SearchFolder((BackgroundWorker)sender, sLatest, sQueryString, mod, include);

                        String sHistoryPath = SystemController.SystemController.Instance.GetGlobalDestinationPath(
                            SystemController.SystemController.Instance.GetUNCPath(),
                            SystemController.SystemController.Instance.GetProcessID(),
                            SystemController.SystemController.Instance.GetProcessName(),
                            SystemController.SystemController.Instance.GetDestinationFolder());
                        sHistoryPath = sHistoryPath + "\\" + mod.ModuleName + "\\" + Wormhole.Common.Properties.FileNames.Default.HISTORY_DIR;
                        String sHistory = sHistoryPath + "\\" + include.Path.Replace(":", "");

                        Console.WriteLine("Searching: " + sHistory);
                        SearchFolder((BackgroundWorker)sender, sHistory, sQueryString, mod, include);

                            searchedPaths.Add(include.Path);
                }
            }
        }

        /// <summary>
        /// Recursive depth-first walk; recursion depth follows folder depth. Any exception, such as
        /// a folder that cannot be listed, abandons this folder and all its unvisited subfolders,
        /// while sibling folders still get searched.
        /// </summary>
        private void SearchFolder(BackgroundWorker Worker, String FolderPath, String QueryString, XMLModule xModule, XMLInclude xModuleInclude)
        {
            try
            {
                if (Worker.CancellationPending)
                {
                    return;
                }

                // An empty query would match every file, so it returns at once. Search() never
                // starts a worker with fewer than four characters anyway.
                if (QueryString == "")
                {
                    return;
                }

                if (Directory.Exists(FolderPath))
                {
                    String[] files = Directory.GetFiles(FolderPath);

                    String sFileName;
                    foreach (String file in files)
                    {
                        sFileName = Path.GetFileName(file);

                        // Names are compared upper-cased, so "report" matches "Q3_REPORT.doc".
                        // Names that begin with ALTDATA.DAT or end in .CSDSIG never appear in
                        // results, even when they match.
                        if (sFileName.ToUpper().Contains(QueryString.ToUpper()) && !sFileName.ToUpper().StartsWith("ALTDATA.DAT") &&
                            !sFileName.ToUpper().EndsWith(".CSDSIG"))
                        {
                            // Each match waits 50 ms before it is reported, so 200 matches take at
                            // least 10 s. The wait is skipped once cancellation is pending.
                            if (!Worker.CancellationPending)
                            {
                                // Hang around a while
                                Thread.Sleep(50);
                            }

                            ResultObject rsoItem = new ResultObject(new FileInfo(file), xModule, xModuleInclude);
                            // The percentage is always 0; only UserState carries data. It arrives
                            // in bgwSearchThread_ProgressChanged as a ResultObject.
                            Worker.ReportProgress(0, rsoItem);
                        }

                    }

                    String[] folders = Directory.GetDirectories(FolderPath);

                    foreach (String folder in folders)
                    {
                        SearchFolder(Worker, folder, QueryString, xModule, xModuleInclude);
                    }
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Enter starts a search only while the search button is visible, which is the same moment
        /// the button itself can be clicked.
        /// </summary>
        private void SearchBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                if (btnSearch.Visible)
                {
                    Search();
                }
            }
        }

        private void btnSearch_Click(object sender, EventArgs e)
        {
            Search();
        }

        /// <summary>
        /// A non-empty query is refused when any module has no snapshot yet. After that the length
        /// rule applies: "abc" is rejected and "abcd" is accepted, and an empty box also gets the
        /// too-short message.
        /// </summary>
        private void Search()
        {
            if (SearchBox.Text != "")
            {
                foreach (XMLModule module in SystemController.SystemController.Instance.GetModuleList())
                {
                    if (SystemController.SystemController.Instance.GetSnapshotCount(module.ModuleName) == 0)
                    {
                        MessageBox.Show(this, "Searching is not available until the first backup has been taken for all folders selected.  Please press Backup Now to start a backup.", "Searching is not yet available.", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;
                    }
                }
            }

            // Perform search
            if (SearchBox.Text.Length > 3)
            {

                // A worker can still be busy here after CancelSearch has reset the UI, because
                // cancellation takes effect only at the next folder. A fresh worker is then
                // created with the same handlers. The old one keeps running until it notices the
                // flag, and its events are ignored by the sender checks below.
                if (bgwSearchThread.IsBusy)
                {
                    bgwSearchThread.CancelAsync();
                    bgwSearchThread = new BackgroundWorker();
                    bgwSearchThread.WorkerSupportsCancellation = true;
                    bgwSearchThread.WorkerReportsProgress = true;
                    bgwSearchThread.DoWork += new DoWorkEventHandler(bgwSearchThread_DoWork);
                    bgwSearchThread.ProgressChanged += new ProgressChangedEventHandler(bgwSearchThread_ProgressChanged);
                    bgwSearchThread.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bgwSearchThread_RunWorkerCompleted);
                }

                // Clear down all previous results
                frmSearchPanel.ClearResults();

                frmSearchPanel.Opacity = 0;
                frmSearchPanel.Hide();

                SearchProgressBar.Visible = true;
                SearchLabel.Visible = false;
                btnStopSearch.Visible = true;

                // While a search runs, the search button is hidden and the text box is disabled,
                // so neither click nor Enter can start another search.
                btnSearch.Visible = false;

                txtSearch.Enabled = false;
                bgwSearchThread.RunWorkerAsync(SearchBox.Text);
            }
            else
            {
                MessageBox.Show(this, "The search criteria must be longer than 3 characters to avoid returning too many results, please enter a longer search criteria and try again", "Search criteria is too short", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        /// <summary>
        /// Resets the search UI at once without waiting for the worker. CloseResults is true when
        /// the results form asked to stop and false for the inline stop button, which leaves the
        /// current results visible.
        /// </summary>
        private void CancelSearch(bool CloseResults)
        {
            if (bgwSearchThread.IsBusy)
            {
                bgwSearchThread.CancelAsync();
            }

            btnStopSearch.Visible = false;
            btnSearch.Visible = true;

            // Clearing the text also means RunWorkerCompleted will not show the "0 Results" label
            // for a cancelled search.
            txtSearch.Text = "";
            txtSearch.Enabled = true;

            SearchProgressBar.Visible = false;

            if (CloseResults)
            {
                // Close search pane
                frmSearchPanel.Visible = false;
            }
        }

        private void bgwSearchThread_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Drops reports from a worker that Search() has replaced, so stale matches never mix
            // into the new result list.
            if (sender != bgwSearchThread)
            {
                return;
            }
            try
            {
                // Add Result
                ResultObject ro = (ResultObject)e.UserState;
                frmSearchPanel.AddResult(ro);

                // DISPLAY SEARCH RESULTS PANEL
                frmSearchPanel.Opacity = 1;

                // Each result moves the results form again, right-aligned under the search bar in
                // screen coordinates, so it follows the form if that has moved.
                System.Drawing.Point p = this.PointToScreen(new Point(pnlSearch.Right - frmSearchPanel.Width, pnlSearch.Bottom));
                frmSearchPanel.Location = p;
                frmSearchPanel.Height = 250;

                // The form is shown owned by this one only the first time, and focus goes back to
                // the search box so typing can continue.
                if (!frmSearchPanel.Visible)
                {
                    frmSearchPanel.Show(this);
                    SearchBox.Focus();
                }
            }
            catch (Exception ex)
            {
                UILogProvider.WriteToLog("frmQuickLaunch - bgwSearchThread_ProgressChanged - Cannot insert result");
                UILogProvider.WriteToLog(ex.Message);
            }
        }

        /// <summary>
        /// Runs on the UI thread after a normal finish or a cancellation, and restores the controls
        /// that Search() disabled.
        /// </summary>
        private void bgwSearchThread_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (sender != bgwSearchThread)
            {
                return;
            }
            try
            {
                SearchProgressBar.Visible = false;
                btnStopSearch.Visible = false;
                btnSearch.Visible = true;
                txtSearch.Enabled = true;

                // Display message saying are no resutls
                if (frmSearchPanel.ResultsCount == 0 && SearchBox.Text != "")
                {
                    SearchLabel.Visible = true;
                }
            }
            catch (Exception ex)
            {
                UILogProvider.WriteToLog("frmQuickLaunch - bgwSearchThread_RunWorkerCompleted - Cannot mark search as complete");
                UILogProvider.WriteToLog(ex.Message);
            }
        }

        private void frmSearchPanel_SearchStopped(object sender, EventArgs e)
        {
            CancelSearch(true);
        }

        private void btnStopSearch_Click(object sender, EventArgs e)
        {
            CancelSearch(false);
        }

        #endregion

        /// <summary>
        /// Raised by the results form with the module, include and file path of the chosen entry.
        /// The fixed flags are passed through unchanged to the subscriber.
        /// </summary>
        private void frmSearchPanel_ResultSelected(XMLModule XModule, XMLInclude XInclude, String Path)
        {
            // Navigate the Brower to a specific snapshot
            if (NavigateBrowserEvent != null)
            {
                NavigateBrowserEvent(this, true, XModule, XInclude, false, true, Path);
            }
        }
    }
}
