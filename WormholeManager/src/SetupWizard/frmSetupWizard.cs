/*
 * Shows one wizard screen at a time inside pnlScreen. Next asks the current screen for its
 * successor and pushes the current screen onto history, and Previous pops it back. ShowScreen
 * resets the button bar, detaches the outgoing screen and marks the breadcrumb stage before
 * letting the new screen display itself. On the summary screen, Next runs Finish instead. Finish
 * sets the destination through SystemController, may reuse a plan already stored there and copy
 * its results back, and then adds each module. The dialog result is OK only when at least one
 * module was added.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Wormhole.Common;
using Wormhole.Manager.BackupModel;
using Wormhole.SystemController;
using Wormhole.UICommon;

namespace Wormhole.Manager.SetupWizard
{
    /// <summary>
    /// The setup wizard: welcome, what to back up (all documents or chosen folders), where to
    /// back up to, and a summary. Finish sets the destination, adds the plan's modules to the
    /// engine and starts them; when the destination already holds a plan, the user may keep it.
    /// </summary>
    public class frmSetupWizard : Form
    {
        private BreadCrumbsControl breadCrumbs;
        private Panel pnlScreen;
        private Panel pnlButtons;
        private Label lblError;
        private Button btnPrevious;
        private Button btnNext;
        private Button btnFinish;
        private Button btnCancel;
        private BaseSetupWizardScreen currentScreen;
        /// <summary>
        /// Holds the screens that were left through Next, most recent on top. Previous therefore
        /// retraces the path actually taken, and the folder-options screen comes back only if it
        /// was visited.
        /// </summary>
        private Stack<BaseSetupWizardScreen> history = new Stack<BaseSetupWizardScreen>();
        private SetupWizardWelcome welcomeControl;

        /// <summary>The "what to back up" screen.</summary>
        public SetupWizardBackupSource SetupWizardBackupSourceControl;
        /// <summary>The "choose folders" screen.</summary>
        public SetupWizardBackupSourceOptions SetupWizardBackupSourceOptionsControl;
        /// <summary>The "where to back up to" screen.</summary>
        public SetupWizardBackupDestinationOptions SetupWizardBackupDestinationOptionsControl;
        /// <summary>The summary screen.</summary>
        public SetupWizardSummary SetupWizardBackupSummaryControl;

        /// <summary>
        /// Creates the screens and shows the welcome screen.
        /// </summary>
        public frmSetupWizard()
        {
            InitializeComponent();
            Text = ProductBrandManager.ProductName + " Setup Wizard";
            Icon = ProductBrandManager.ProductIcon;
            welcomeControl = new SetupWizardWelcome(this);
            SetupWizardBackupSourceControl = new SetupWizardBackupSource(this);
            SetupWizardBackupSourceOptionsControl = new SetupWizardBackupSourceOptions(this);
            SetupWizardBackupDestinationOptionsControl = new SetupWizardBackupDestinationOptions(this);
            SetupWizardBackupSummaryControl = new SetupWizardSummary(this);
            ShowScreen(welcomeControl);
        }

        /// <summary>Shows or hides the Next button.</summary>
        public bool NextButtonVisible
        {
            set { btnNext.Visible = value; }
        }

        /// <summary>Enables or disables the Previous button.</summary>
        public bool PreviousButtonEnabled
        {
            // Previous stays disabled on the first screen even when a screen asks to enable it,
            // because history is empty there.
            set { btnPrevious.Enabled = value && history.Count > 0; }
        }

        /// <summary>
        /// Shows or hides the Finish button.
        /// </summary>
        public void ShowFinishButton(bool Show)
        {
            btnFinish.Visible = Show;
        }

        /// <summary>
        /// Shows an error text above the buttons.
        /// </summary>
        public void ShowErrorMessage(string Message)
        {
            lblError.Text = Message;
            lblError.Visible = true;
        }

        /// <summary>
        /// Hides the error text.
        /// </summary>
        public void HideErrorMessage()
        {
            lblError.Visible = false;
        }

        /// <summary>
        /// Goes to the screen the current one names; on the summary this finishes the wizard.
        /// </summary>
        public void Next()
        {
            // The Next and Finish buttons both call Next, so the summary screen's forward action
            // reaches Finish through this check.
            if (currentScreen == SetupWizardBackupSummaryControl)
            {
                Finish();
                return;
            }
            BaseSetupWizardScreen next = currentScreen.GetNextScreen();
            // When the current screen returns null or itself, the wizard stays where it is and
            // history is left unchanged.
            if (next != null && next != currentScreen)
            {
                history.Push(currentScreen);
                ShowScreen(next);
            }
        }

        /// <summary>
        /// Asks whether to leave the wizard, and closes it without a plan.
        /// </summary>
        public void Cancel()
        {
            if (MessageBox.Show(this, "Your backup plan has not been saved.  Would you like to leave the setup wizard?", "Leave the setup wizard?",
                MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                DialogResult = DialogResult.Cancel;
                Close();
            }
        }

        private void Previous()
        {
            if (history.Count > 0)
            {
                ShowScreen(history.Pop());
            }
        }

        private void ShowScreen(BaseSetupWizardScreen Screen)
        {
            if (currentScreen != null)
            {
                // Events are detached before the screen is replaced, so a hidden screen no longer
                // receives controller events.
                currentScreen.UnRegisterSystemControllerEvents();
            }
            // currentScreen still refers to the screen being left at this point, because it is
            // reassigned only on the next step.
            if (currentScreen == SetupWizardBackupDestinationOptionsControl)
            {
                SetupWizardBackupDestinationOptionsControl.StopSizeCalculation();
            }
            currentScreen = Screen;
            // The screens are single instances created in the constructor, so a screen keeps its
            // state when the user returns to it.
            pnlScreen.Controls.Clear();
            Screen.Dock = DockStyle.Fill;
            pnlScreen.Controls.Add(Screen);
            HideErrorMessage();
            btnNext.Visible = true;
            btnFinish.Visible = false;
            btnPrevious.Enabled = history.Count > 0;
            // Breadcrumb stages are 1 for welcome, 2 for either source screen, 3 for the
            // destination, and 4 for anything else, which is the summary.
            if (Screen == welcomeControl)
            {
                breadCrumbs.ToggleStage(1);
            }
            else if (Screen == SetupWizardBackupSourceControl || Screen == SetupWizardBackupSourceOptionsControl)
            {
                breadCrumbs.ToggleStage(2);
            }
            else if (Screen == SetupWizardBackupDestinationOptionsControl)
            {
                breadCrumbs.ToggleStage(3);
            }
            else
            {
                breadCrumbs.ToggleStage(4);
            }
            // DisplayControl runs last so that a screen can change the defaults just set, for
            // example by showing Finish or hiding Next through the public setters.
            Screen.DisplayControl();
        }

        /// <summary>
        /// Sets the destination, keeps or replaces a plan found there, adds the modules and
        /// starts them.
        /// </summary>
        private void Finish()
        {
            Wormhole.SystemController.SystemController sc = Wormhole.SystemController.SystemController.Instance;
            MessageEventArgs message = null;
            Cursor = Cursors.WaitCursor;
            try
            {
                // A local device is passed with an empty UNC argument, and the UNC path is sent
                // only when no device was chosen. If this step fails, the engine's message is
                // shown and the wizard stays open.
                if (sc.SetChosenDrive(BackupPlan.Device, BackupPlan.Device == null ? BackupPlan.UncPath : "", BackupPlan.CustomRootPath, out message) == Definitions.ReturnResult.FAILURE)
                {
                    ShowMessage(message);
                    return;
                }
                List<XMLModule> modules = BackupPlan.Modules;
                string upper;
                // This call comes after SetChosenDrive because PreviousPlan builds its path from
                // the engine's current destination.
                XMLMaster previous = PreviousPlan(out upper);
                if (previous != null && previous.ModuleList.Count > 0)
                {
                    frmKeepPreviousBackupPlan keep = new frmKeepPreviousBackupPlan();
                    DialogResult choice = keep.ShowDialog(this);
                    bool reuse = keep.ReuseBackupPlan;
                    keep.Dispose();
                    // Closing the keep-or-replace dialog in any way other than OK leaves Finish at
                    // this point. The destination has already been set by then.
                    if (choice != DialogResult.OK)
                    {
                        return;
                    }
                    if (reuse)
                    {
                        modules = previous.ModuleList;
                        // The engine continues a module whose results are in the master folder: they come back from the destination.
                        foreach (XMLModule kept in modules)
                        {
                            // For a module named Docs, this gives "\" + DATA_DIR + "\" +
                            // RESULTS_DIR + "\Docs". That folder is copied from under upper to the
                            // same relative path under the master path.
                            string results = "\\" + Wormhole.Common.Properties.FileNames.Default.DATA_DIR + "\\" + Wormhole.Common.Properties.FileNames.Default.RESULTS_DIR + "\\" + kept.ModuleName;
                            if (Directory.Exists(upper + results))
                            {
                                WhCopyUtilities.Win32RawCopyDirectory(upper + results, XMLMasterFile.GetMasterPath() + results);
                            }
                        }
                    }
                }
                // AddModule starts each module and its first backup; a later Start would cancel that backup.
                UISystemController.AutoStartNewModuleBackup = true;
                // Only modules the engine accepted are recorded here, and their count decides the
                // dialog result.
                List<string> names = new List<string>();
                for (int i = 0; i < modules.Count; i++)
                {
                    XMLModule module = modules[i];
                    // LastInBatch is true only for the final module, so with three modules it is
                    // true only when i is 2. A failure shows its message and the loop carries on
                    // with the remaining modules.
                    if (sc.AddModule(ref module, i == modules.Count - 1, out message) == Definitions.ReturnResult.FAILURE)
                    {
                        ShowMessage(message);
                    }
                    else
                    {
                        names.Add(module.ModuleName);
                    }
                }
                // The result is Cancel when the list was empty or every AddModule failed.
                DialogResult = names.Count > 0 ? DialogResult.OK : DialogResult.Cancel;
                Close();
            }
            finally
            {
                // This runs on every exit, including the early returns for a failed destination
                // and a declined dialog.
                Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// The plan kept at the destination by an earlier installation, or null; upper is the folder that keeps it.
        /// </summary>
        private static XMLMaster PreviousPlan(out string upper)
        {
            // If an exception occurs before upper is assigned, upper stays null.
            upper = null;
            try
            {
                Wormhole.SystemController.SystemController sc = Wormhole.SystemController.SystemController.Instance;
                // destination is "" while no drive is attached, and the check below then skips the
                // lookup.
                string destination = sc.GetGlobalDestinationPath(sc.GetUNCPath(), sc.GetProcessID(), sc.GetProcessName(), sc.GetDestinationFolder());
                // The cached master sits in Global\WORMHOLE_SUBDIR, beside the modules' folders.
                upper = destination + "\\" + ProductBrandManager.WORMHOLE_SUBDIR;
                XMLMaster master = null;
                // The existence check must pass before the cached master is read. A read that does
                // not return Success falls through to null.
                if (!string.IsNullOrEmpty(destination) && XMLMasterFile.CachedMasterFileExists(upper) &&
                    XMLMasterFile.GetCachedMasterFile(upper, out master) == Definitions.ReturnResult.Success)
                {
                    return master;
                }
            }
            catch (Exception ex)
            {
                // Any exception is logged and treated as if no previous plan exists.
                UILogProvider.WriteToLog("frmSetupWizard - Cannot look for a previous backup plan: " + ex.Message);
            }
            return null;
        }

        private void ShowMessage(MessageEventArgs Message)
        {
            frmWhDialogBox box = new frmWhDialogBox(Message);
            box.ShowDialog(this);
            box.Dispose();
        }

        private void frmSetupWizard_FormClosing(object sender, FormClosingEventArgs e)
        {
            // The size calculation is stopped on close whichever screen is current, and the
            // current screen's events are then detached.
            SetupWizardBackupDestinationOptionsControl.StopSizeCalculation();
            if (currentScreen != null)
            {
                currentScreen.UnRegisterSystemControllerEvents();
            }
        }

        private void InitializeComponent()
        {
            this.breadCrumbs = new BreadCrumbsControl();
            this.pnlScreen = new Panel();
            this.pnlButtons = new Panel();
            this.lblError = new Label();
            this.btnPrevious = new Button();
            this.btnNext = new Button();
            this.btnFinish = new Button();
            this.btnCancel = new Button();
            this.pnlButtons.SuspendLayout();
            this.SuspendLayout();
            // 
            // breadCrumbs
            // 
            this.breadCrumbs.Dock = DockStyle.Top;
            this.breadCrumbs.Name = "breadCrumbs";
            // 
            // pnlScreen
            // 
            this.pnlScreen.BackColor = Color.White;
            this.pnlScreen.Dock = DockStyle.Fill;
            this.pnlScreen.Name = "pnlScreen";
            // 
            // pnlButtons
            // 
            this.pnlButtons.BackColor = Color.WhiteSmoke;
            this.pnlButtons.Controls.AddRange(new Control[] { this.lblError, this.btnPrevious, this.btnNext, this.btnFinish, this.btnCancel });
            this.pnlButtons.Dock = DockStyle.Bottom;
            this.pnlButtons.Height = 48;
            this.pnlButtons.Name = "pnlButtons";
            // 
            // lblError
            // 
            this.lblError.ForeColor = Color.Firebrick;
            this.lblError.SetBounds(12, 8, 400, 32);
            this.lblError.Visible = false;
            // 
            // buttons
            // 
            this.btnPrevious.Text = "< Previous";
            this.btnPrevious.SetBounds(440, 12, 100, 26);
            this.btnPrevious.Click += delegate { Previous(); };
            this.btnNext.Text = "Next >";
            this.btnNext.SetBounds(546, 12, 100, 26);
            this.btnNext.Click += delegate { Next(); };
            this.btnFinish.Text = "Finish";
            this.btnFinish.SetBounds(546, 12, 100, 26);
            this.btnFinish.Visible = false;
            this.btnFinish.Click += delegate { Next(); };
            this.btnCancel.Text = "Cancel";
            this.btnCancel.SetBounds(664, 12, 100, 26);
            this.btnCancel.Click += delegate { Cancel(); };
            // 
            // frmSetupWizard
            // 
            this.AutoScaleMode = AutoScaleMode.None;
            this.ClientSize = new Size(784, 640);
            this.Controls.Add(this.pnlScreen);
            this.Controls.Add(this.pnlButtons);
            this.Controls.Add(this.breadCrumbs);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "frmSetupWizard";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.FormClosing += new FormClosingEventHandler(this.frmSetupWizard_FormClosing);
            this.pnlButtons.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
