/*
 * Builds a settings screen with two application-wide checkboxes and one ModuleSettingsControl per
 * module returned by SystemController. Reload rebuilds both the module list and the per-module
 * controls, keeps them in moduleControlList keyed by module name, and hosts only the selected one
 * in pnlMain. Any change from a checkbox or module control runs ctrl_PropertyChanged, which
 * compares everything with the saved values and turns Save and Cancel on or off. Save checks every
 * module before it writes anything. Cancel, and a finished save, reload every control from the
 * saved values.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Wormhole.Common;

namespace Wormhole.Manager.ControlPanel.SettingsControl
{
    public partial class MainSettingsControl : MainControlBase
    {
        /// <summary>
        /// Holds every module control built by Reload, keyed by the raw ModuleName, including the
        /// ones not currently shown in pnlMain.
        /// </summary>
        Dictionary<string, ModuleSettingsControl> moduleControlList = new Dictionary<string, ModuleSettingsControl>();
        /// <summary>
        /// The outgoing control's active tab, carried over so the next module opens on the same
        /// tab.
        /// </summary>
        private int currentControlTabIndex = 0;
        /// <summary>
        /// The ModuleName of the shown module; empty until one is chosen, and empty makes "Main
        /// Module" the default in both Reload and LoadModuleList.
        /// </summary>
        private string currentControl = "";

       public MainSettingsControl()
        {
            // The checkbox text from the designer holds the placeholders, so the replacements must
            // follow InitializeComponent.
            InitializeComponent();

            // replace title placeholders with branded names
            this.chkCh1.Text = this.chkCh1.Text.Replace("[%Product Name%]", Wormhole.Common.ProductBrandManager.ProductName);
            this.chkCh1.Text = this.chkCh1.Text.Replace("[%Company Name%]", Wormhole.Common.ProductBrandManager.CompanyName);
        }

        private void DisposeControls()
        {
            try
            {
                // An exception from any Dispose ends the loop and is logged rather than thrown, so
                // the remaining controls in that pass are skipped.
                foreach (KeyValuePair<string, ModuleSettingsControl> module in this.moduleControlList)
                {
                    module.Value.Dispose();
                }
            }
            catch (Exception ex)
            {
                UICommon.UILogProvider.WriteToLog("Main Settings Control: Cannot Dispose Control.  ERROR: " + ex.Message);
            }
        }

        public override void Reload()
        {
            // Runs first so the list highlight and lblModule reflect currentControl as it was
            // before this rebuild.
            this.LoadModuleList();

            this.splMain.Panel1Collapsed = false;
            this.splMain.Panel2Collapsed = true;

            this.SuspendLayout();
            this.splMain.Panel2.SuspendLayout();
            
            this.chkCompletedNotifications.Checked = Wormhole.Manager.Properties.Settings.Default.ShowBackupCompletedToolTip;
            this.chkCh1.Checked = Wormhole.Manager.Properties.Settings.Default.SendErrorUsageReports;
            // Old controls are detached and disposed, and the dictionary emptied, before new ones
            // are built; Dictionary.Add below would otherwise throw on a name already present.
            this.pnlMain.Controls.Clear();
            this.DisposeControls();
            this.moduleControlList.Clear();

            // Used only to choose the Main Module title: with one module it covers all files,
            // otherwise the rest.
            int modCount = SystemController.SystemController.Instance.GetModuleList().Count;

            foreach (XMLModule module in SystemController.SystemController.Instance.GetModuleList())
            {
                ModuleSettingsControl ctrl = new ModuleSettingsControl(module);
                ctrl.PropertyChanged += new EventHandler(ctrl_PropertyChanged);
                ctrl.Dock = DockStyle.Fill;
                ctrl.Closed = false;

                // Only the module matching currentControl, or Main Module when nothing is chosen
                // yet, is hosted; the others wait in moduleControlList for ToggleModule.
                if (currentControl == "" && module.ModuleName == "Main Module")
                {
                    this.pnlMain.Controls.Add(ctrl);
                    currentControl = module.ModuleName;
                }
                else if (currentControl == module.ModuleName)
                {
                    this.pnlMain.Controls.Add(ctrl);
                    currentControl = module.ModuleName;
                }

                if (module.ModuleName == "Main Module")
                {
                    if (modCount == 1)
                    {
                        ctrl.Title = "all files and folders";
                    }
                    else
                    {
                        ctrl.Title = "all other files and folders";
                    }
                }

                // Two modules with the same ModuleName would make this Add throw.
                this.moduleControlList.Add(module.ModuleName, ctrl);
            }

            // No module matched currentControl, so Panel1 with its no-folders message is shown
            // above the empty module area.
            if (this.pnlMain.Controls.Count == 0)
            {
                this.splMain.Panel1Collapsed = false;
                this.splMain.Panel2Collapsed = false;
            }
            else
            {
                this.splMain.Panel1Collapsed = true;
                this.splMain.Panel2Collapsed = false;
            }

            this.splMain.Panel2.ResumeLayout();
            this.ResumeLayout();
        }

        private void LoadModuleList()
        {
            // With exactly one module there is nothing to pick, so the list and its label are
            // hidden.
            if (SystemController.SystemController.Instance.GetModuleList().Count == 1)
            {
                this.lblModule.Visible = false;
                this.lstModules.Visible = false;
            }
            else
            {
                this.lblModule.Visible = true;
                this.lstModules.Visible = true;
            }

            this.lstModules.Items.Clear();

            foreach (XMLModule module in SystemController.SystemController.Instance.GetModuleList())
            {
                bool show = false;
                string modName = module.ModuleName;

                if (modName == "Main Module")
                {
                    // Only the displayed text changes; the Tag below keeps the raw name that
                    // moduleControlList and currentControl use.
                    modName = "All other folders";
                }

                if ((this.currentControl == module.ModuleName) ||
                    ((currentControl == "") && (module.ModuleName == "Main Module")))
                {
                    show = true;
                }

                // Inserting at 0 reverses order: modules A then Main Module list as "All other
                // folders" above A.
                ListViewItem item = this.lstModules.Items.Insert(0, modName, 0);
                item.Tag = module.ModuleName;

                if (show)
                {
                    item.ForeColor = Color.AliceBlue;
                    item.BackColor = Color.SteelBlue;
                    this.lblModule.Text = item.Text;
                }
            }
        }

        void ctrl_PropertyChanged(object sender, EventArgs e)
        {
            // Checks stop at the first difference: module controls first, then each checkbox
            // against its saved setting.
            bool needToEnableButton = false;
            foreach (KeyValuePair<string, ModuleSettingsControl> set in this.moduleControlList)
            {
                if (set.Value.IsDifferentToSaved())
                {
                    needToEnableButton = true;
                    break;
                }
            }

            if (!needToEnableButton)
            {
                if (this.chkCompletedNotifications.Checked != Wormhole.Manager.Properties.Settings.Default.ShowBackupCompletedToolTip)
                {
                    needToEnableButton = true;
                }
            }

            if (!needToEnableButton)
            {
                if (this.chkCh1.Checked != Wormhole.Manager.Properties.Settings.Default.SendErrorUsageReports)
                {
                    needToEnableButton = true;
                }
            }

            if (needToEnableButton)
            {
                this.btnSave.Enabled = true;
                this.btnCancel.Enabled = true;
            }
            else
            {
                this.btnSave.Enabled = false;
                this.btnCancel.Enabled = false;
            }

            // The same flag drives both buttons and UnsavedChanges, so they always agree after any
            // change.
            this.UnsavedChanges = needToEnableButton;
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            // Restores the checkboxes and reloads every module control, including the ones not
            // hosted, from saved values.
            this.chkCompletedNotifications.Checked = Wormhole.Manager.Properties.Settings.Default.ShowBackupCompletedToolTip;
            this.chkCh1.Checked = Wormhole.Manager.Properties.Settings.Default.SendErrorUsageReports;
            foreach (KeyValuePair<string, ModuleSettingsControl> set in this.moduleControlList)
            {
                set.Value.LoadSettings();
            }

            this.UnsavedChanges = false;
            this.btnSave.Enabled = false;
            this.btnCancel.Enabled = false;
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            string errorMsg;
            // All modules are verified before anything is written, so one conflict aborts the
            // whole save with nothing changed.
            foreach (KeyValuePair<string, ModuleSettingsControl> set in this.moduleControlList)
            {
                if (!set.Value.PerformVerification(out errorMsg))
                {
                    System.Windows.Forms.MessageBox.Show(this, errorMsg, "The new settings have scheduling conflicts", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
            }

            if (this.chkCompletedNotifications.Checked != Wormhole.Manager.Properties.Settings.Default.ShowBackupCompletedToolTip)
            {
                Wormhole.Manager.Properties.Settings.Default.ShowBackupCompletedToolTip = this.chkCompletedNotifications.Checked;
                // Each application setting is saved only when it differs from its stored value.
                Wormhole.Manager.Properties.Settings.Default.Save();
            }

            if (this.chkCh1.Checked != Wormhole.Manager.Properties.Settings.Default.SendErrorUsageReports)
            {
                Wormhole.Manager.Properties.Settings.Default.SendErrorUsageReports = this.chkCh1.Checked;
                Wormhole.Manager.Properties.Settings.Default.Save();
                // Pushes the new error-report choice to UICommonSystemController so it takes
                // effect without a restart.
                Wormhole.UICommon.UICommonSystemController.SendErrorUsageReports = Wormhole.Manager.Properties.Settings.Default.SendErrorUsageReports;
            }

            //save them
            bool allofThem = true;

            int idx = 0;
            foreach (KeyValuePair<string, ModuleSettingsControl> set in this.moduleControlList)
            {
                idx++;

                set.Value.SaveSettings();

                SystemController.MessageEventArgs result = null;
                XMLModule module = set.Value.XMLModule;
                // The flag is true only for the last dictionary entry: with three modules the
                // calls pass false, false, true.
                if (SystemController.SystemController.Instance.ModifyModuleDetails(ref module, (idx == this.moduleControlList.Count), out result) == Definitions.ReturnResult.FAILURE)
                {
                    // A failure shows a dialog but the loop goes on, so later modules are still
                    // saved.
                    UICommon.frmWhDialogBox frm = new UICommon.frmWhDialogBox(result);
                    frm.ShowDialog(this);
                    frm.Dispose();
                    allofThem = false;
                }
            }

            // Reloads from what was stored, so controls of modules that failed to save show their
            // saved values again.
            this.chkCompletedNotifications.Checked = Wormhole.Manager.Properties.Settings.Default.ShowBackupCompletedToolTip;
            foreach (KeyValuePair<string, ModuleSettingsControl> set in this.moduleControlList)
            {
                set.Value.LoadSettings();
            }

            // After any module failure the buttons stay on and UnsavedChanges is left as it was.
            if (allofThem)
            {
                this.UnsavedChanges = false;
                this.btnSave.Enabled = false;
                this.btnCancel.Enabled = false;

                if (SystemController.SystemController.Instance.IsAnyModuleBusy())
                {
                    System.Windows.Forms.MessageBox.Show(this, Wormhole.Common.ProductBrandManager.ProductName + " is currently busy performing a backup.  Your new settings will be applied once the backup is complete.",
                        "The new settings will be applied when the current backup is completed.", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                else
                {
                    System.Windows.Forms.MessageBox.Show(this, "The settings of these backup folders have been changed successfully.",
                        "New Settings Saved", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
        }

        private void ToggleModule()
        {
            // ItemSelectionChanged also fires when an item is deselected; with nothing selected
            // the view is left as it is.
            if (this.lstModules.SelectedItems.Count > 0)
            {
                ListViewItem lvi = this.lstModules.SelectedItems[0];

                lvi.ForeColor = Color.AliceBlue;
                lvi.BackColor = Color.SteelBlue;

                this.lblModule.Text = lvi.Text;

                foreach (ListViewItem it in this.lstModules.Items)
                {
                    if (it != lvi)
                    {
                        it.ForeColor = Color.SteelBlue;
                        it.BackColor = Color.Transparent;
                    }
                }

                // Tag holds the raw ModuleName set in LoadModuleList, not the display text.
                this.currentControl = lvi.Tag.ToString();

                if (this.pnlMain.Controls.Count > 0)
                {
                    // Assumes pnlMain hosts only a ModuleSettingsControl. Example: on tab 2 of one
                    // module, choosing another opens it on tab 2.
                    this.currentControlTabIndex = ((ModuleSettingsControl)this.pnlMain.Controls[0]).ActiveTabIndex;
                }

                // If the list names a module with no control built, the shown control stays
                // unchanged.
                if (this.moduleControlList.ContainsKey(currentControl))
                {
                    this.pnlMain.Controls.Clear();
                    this.pnlMain.Controls.Add(this.moduleControlList[currentControl]);
                    this.moduleControlList[currentControl].ActiveTabIndex = this.currentControlTabIndex;
                }
            }
        }

        private void lstModules_Click(object sender, EventArgs e)
        {
            // Both Click and ItemSelectionChanged call this, so clicking the already selected item
            // re-applies its highlight and view.
            ToggleModule();
        }

        private void lstModules_ItemSelectionChanged(object sender, ListViewItemSelectionChangedEventArgs e)
        {
            ToggleModule();
        }



        protected override void Dispose(bool disposing)
        {
            // Module controls not hosted in pnlMain are not children of this control, so base
            // disposal would not reach them.
            DisposeControls();

            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }


    }
}
