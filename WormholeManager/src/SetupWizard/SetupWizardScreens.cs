/*
 * Holds three parts of the setup wizard: a welcome screen, a source screen and a schedule dialog.
 * The welcome screen always leads to the source screen. The source screen turns the ticked folders
 * into the modules of BackupPlan. The wizard moves on by calling GetNextScreen: the source screen
 * validates, saves and flags a size calculation before returning the destination screen, or
 * returns null to stay. Its SaveInput rebuilds the plan's modules and lists from scratch each
 * time. The schedule dialog writes one schedule to whatever modules the plan holds when OK is
 * pressed.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Wormhole.Common;
using Wormhole.Manager.BackupModel;
using Wormhole.Manager.Common;
using Wormhole.Manager.Common.Controls;

namespace Wormhole.Manager.SetupWizard
{
    /// <summary>
    /// First screen of the wizard: what the wizard will do.
    /// </summary>
    public class SetupWizardWelcome : BaseSetupWizardScreen
    {
        /// <summary>
        /// Builds the welcome text.
        /// </summary>
        public SetupWizardWelcome(frmSetupWizard Wizard)
            : base(Wizard)
        {
            lblMessage.Text = "Welcome to " + ProductBrandManager.ProductName;
            lblMessage.Font = new Font("Tahoma", 14F);
            lblMessage.ForeColor = Color.SteelBlue;
            lblMessage.SetBounds(30, 30, 700, 32);
            Label text = new Label();
            text.Text = "This wizard sets up your backup plan in three steps:" + Environment.NewLine + Environment.NewLine +
                "1.  Choose what to back up: all of your documents and settings, or the folders you pick." + Environment.NewLine +
                "2.  Choose where to back up to: a drive connected to this computer, or a network path." + Environment.NewLine +
                "3.  Review the summary of your backup plan and press Finish." + Environment.NewLine + Environment.NewLine +
                ProductBrandManager.ProductName + " then backs up your files on its schedule.  Press Next to begin.";
            text.Font = new Font("Tahoma", 9.75F);
            text.SetBounds(30, 80, 700, 200);
            Controls.Add(text);
        }

        public override BaseSetupWizardScreen GetNextScreen()
        {
            // Always moves on; this screen has no input to check.
            return Wizard.SetupWizardBackupSourceControl;
        }
    }

    /// <summary>
    /// The "choose folders" screen: a folder browser in which the user includes and excludes
    /// folders and files. Its choices become a "Main Module" plus one module per special folder.
    /// </summary>
    public class SetupWizardBackupSourceOptions : BaseSetupWizardScreen
    {
        private FileSystemBrowser fileSystemBrowser;
        /// <summary>
        /// Lets DisplayControl register default excludes and load the tree only on the first
        /// showing, so coming back to this screen keeps the earlier ticks.
        /// </summary>
        private bool loaded = false;

        /// <summary>
        /// Builds the screen around a folder browser.
        /// </summary>
        public SetupWizardBackupSourceOptions(frmSetupWizard Wizard)
            : base(Wizard)
        {
            lblMessage.Text = "Tick the folders you would like to back up.";
            lblMessage.Dock = DockStyle.Top;
            lblMessage.Height = 24;
            lblMessage.Padding = new Padding(6, 6, 0, 0);
            fileSystemBrowser = new FileSystemBrowser();
            fileSystemBrowser.Dock = DockStyle.Fill;
            fileSystemBrowser.ShowFiles = false;
            Controls.Add(fileSystemBrowser);
            // Index 0 puts the browser at the front of the z-order. Docking then lays out the
            // top-docked label first, and the browser fills what is left.
            Controls.SetChildIndex(fileSystemBrowser, 0);
        }

        public override void DisplayControl()
        {
            base.DisplayControl();
            if (!loaded)
            {
                fileSystemBrowser.RegisterDefaultExcludes();
                fileSystemBrowser.LoadNodes();
                loaded = true;
            }
        }

        public override bool ValidateInput()
        {
            base.ValidateInput();
            // Special folder paths are prepared first because the loop compares each include with
            // SpecialFolderList. The check passes as soon as one include is not a special folder
            // path. For example, a special folder path plus C:\Work passes, while special folder
            // paths alone fail and show the error.
            fileSystemBrowser.PrepareSpecialFolderPaths();
            foreach (string include in fileSystemBrowser.IncludeList)
            {
                if (!fileSystemBrowser.SpecialFolderList.ContainsValue(include))
                {
                    return true;
                }
            }
            DisplayValidationError();
            return false;
        }

        public override void DisplayValidationError()
        {
            base.DisplayValidationError();
            Wizard.ShowErrorMessage("Please choose at least one folder to back up besides your special folders.");
        }

        /// <summary>
        /// Sorts the included folders into the main module and the special folder modules, each
        /// with the exclusions that lie under its folders.
        /// </summary>
        public override void SaveInput()
        {
            base.SaveInput();
            // All three lists are emptied first, so saving again after going back replaces the
            // earlier choices instead of adding to them.
            BackupPlan.Modules.Clear();
            BackupPlan.IncludeList.Clear();
            BackupPlan.ExcludeList.Clear();
            // Each include goes to this module unless it equals the path of a special folder.
            XMLModule main = ModuleDefaults.Create("Main Module", false);
            BackupPlan.Modules.Add(main);
            foreach (string includePath in fileSystemBrowser.IncludeList)
            {
                XMLModule target = main;
                foreach (KeyValuePair<string, string> special in fileSystemBrowser.SpecialFolderList)
                {
                    if (special.Value == includePath)
                    {
                        // A special folder reuses the module stored under its key in
                        // SpecialFolders, or else gets a new module named after the key. Its lists
                        // are cleared before this include is added.
                        target = fileSystemBrowser.SpecialFolders.ContainsKey(special.Key) ? fileSystemBrowser.SpecialFolders[special.Key] : ModuleDefaults.Create(special.Key, true);
                        target.IncludeList.Clear();
                        target.ExcludeList.Clear();
                        BackupPlan.Modules.Add(target);
                    }
                }
                XMLInclude include = new XMLInclude();
                include.Path = includePath;
                target.IncludeList.Add(include);
                BackupPlan.IncludeList.Add(includePath);
                // The candidates are the browser's excluded folders plus, for the main module
                // only, every special folder path, so folders with their own module are left out
                // of the main one. Only paths below the include are kept: with include C:\Data,
                // C:\Data\Temp is added but C:\Data itself is not.
                List<string> folders = new List<string>(fileSystemBrowser.ExcludeList);
                if (target == main)
                {
                    folders.AddRange(fileSystemBrowser.SpecialFolderList.Values);
                }
                foreach (string excludePath in folders)
                {
                    if (excludePath.StartsWith(includePath) && excludePath != includePath)
                    {
                        XMLExclude exclude = new XMLExclude();
                        exclude.Path = excludePath;
                        exclude.FileFilter = "";
                        target.ExcludeList.Add(exclude);
                        // The flat plan list keeps each path once, even when several includes
                        // cover it.
                        if (!BackupPlan.ExcludeList.Contains(excludePath))
                        {
                            BackupPlan.ExcludeList.Add(excludePath);
                        }
                    }
                }
                foreach (XMLExclude fileExclude in fileSystemBrowser.ExcludedFilesList)
                {
                    // A file exclusion with an empty Path applies under every include; others
                    // apply only under includes they start with, after PathTools.PreparePath on
                    // both sides. The Contains check stops a second include of the same module
                    // from adding the same entry again.
                    if ((fileExclude.Path == "" || PathTools.PreparePath(fileExclude.Path).StartsWith(PathTools.PreparePath(includePath))) && !target.ExcludeList.Contains(fileExclude))
                    {
                        target.ExcludeList.Add(fileExclude);
                    }
                }
            }
            fileSystemBrowser.SerializeDefaultExcludes();
        }

        public override BaseSetupWizardScreen GetNextScreen()
        {
            // Any earlier error is hidden first. A failed check shows a new one and returns null,
            // so the wizard stays on this screen.
            Wizard.HideErrorMessage();
            if (!ValidateInput())
            {
                return base.GetNextScreen();
            }
            SaveInput();
            // Flags that sizes must be worked out again for the plan just saved.
            UISystemController.SizeCalculationRequired = true;
            return Wizard.SetupWizardBackupDestinationOptionsControl;
        }
    }

    /// <summary>
    /// Sets one schedule for every module of the backup plan.
    /// </summary>
    public class frmAdvancedSettings : Wormhole.UICommon.BaseDialog
    {
        private ScheduleEditor scheduleEditor;

        /// <summary>
        /// Opens with the given schedule.
        /// </summary>
        public frmAdvancedSettings(Definitions.Frequencies Frequency, DateTime Hour1, DateTime Hour2)
        {
            SetupDialog("Backup schedule", 460);
            AddLabel("Choose when your files are backed up:");
            scheduleEditor = AddControl(new ScheduleEditor(), 12, 162);
            scheduleEditor.LoadSchedule(Frequency, 1, Hour1, Hour2);
            FinishLayout();
            btnOK.Click += new EventHandler(btnOK_Click);
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            // An empty string from Verify means the schedule can be used. Otherwise the message is
            // shown, and DialogResult.None keeps this click from closing the dialog.
            string error = scheduleEditor.Verify();
            if (error != "")
            {
                MessageBox.Show(this, error, "The schedule cannot be used", MessageBoxButtons.OK, MessageBoxIcon.Information);
                DialogResult = DialogResult.None;
                return;
            }
            // A valid schedule is written to every module in the plan, so all modules share the
            // same timing.
            foreach (XMLModule module in BackupPlan.Modules)
            {
                scheduleEditor.SaveSchedule(module);
            }
        }
    }
}
