/*
 * Edits one XMLModule's schedule, history trimming and copy options on three tabs, keeping the
 * edits in the controls until SaveSettings. LoadSettings and SaveSettings both go through the
 * XMLModule property, and ApplyTo is the single place that maps controls to module fields.
 * IsDifferentToSaved applies the shown values to a scratch module and compares field by field.
 * Every input reports through Value_Changed, which raises PropertyChanged unless LoadSettings is
 * running.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Wormhole.Common;
using Wormhole.Manager.Common.Controls;

namespace Wormhole.Manager.ControlPanel.SettingsControl
{
    /// <summary>
    /// The settings of one module: its schedule, how long its history is kept, and its copy
    /// options. Edits stay in the controls until SaveSettings writes them into XMLModule.
    /// </summary>
    public class ModuleSettingsControl : UserControl
    {
        private Label lblTitle;
        private TabControl tabSettings;
        private ScheduleEditor scheduleEditor;
        private NumericUpDown numDays;
        private NumericUpDown numSize;
        private NumericUpDown numCount;
        private CheckBox chkShadowCopy;
        private CheckBox chkContinue;
        /// <summary>
        /// Set while LoadSettings fills the controls, so filling them does not raise
        /// PropertyChanged.
        /// </summary>
        private bool loading = false;

        /// <summary>
        /// Raised when the user changes a value.
        /// </summary>
        public event EventHandler PropertyChanged;

        /// <summary>
        /// Builds the controls without a module.
        /// </summary>
        public ModuleSettingsControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Builds the controls and shows the module's settings.
        /// </summary>
        public ModuleSettingsControl(XMLModule Module)
            : this()
        {
            // XMLModule must be set before LoadSettings, which does nothing while it is null.
            XMLModule = Module;
            Title = Module.ModuleName;
            LoadSettings();
        }

        /// <summary>Whether the settings screen has put this control away.</summary>
        public bool Closed { get; set; }

        /// <summary>The module whose settings are edited.</summary>
        public XMLModule XMLModule { get; set; }

        /// <summary>What the settings are for, shown in the heading.</summary>
        public string Title
        {
            get { return lblTitle.Text; }
            // The getter returns the full heading, so a module named "Docs" reads back as
            // "Settings for Docs", and assigning Title to itself would double the prefix.
            set { lblTitle.Text = "Settings for " + value; }
        }

        /// <summary>The tab shown.</summary>
        public int ActiveTabIndex
        {
            get { return tabSettings.SelectedIndex; }
            // Clamps to an existing tab: with three tabs, 5 becomes 2 and -1 becomes 0.
            set { tabSettings.SelectedIndex = Math.Max(0, Math.Min(tabSettings.TabCount - 1, value)); }
        }

        /// <summary>
        /// Shows the module's saved settings again.
        /// </summary>
        public void LoadSettings()
        {
            if (XMLModule == null)
            {
                return;
            }
            loading = true;
            scheduleEditor.LoadSchedule(XMLModule.Frequency, XMLModule.FrequencyHoursOrMinutes, XMLModule.Hour1, XMLModule.Hour2);
            // NumericUpDown rejects values outside its range, so saved values are clamped to
            // 0..Maximum first. For example, 5000 days is shown as 3650.
            numDays.Value = Math.Max(0, Math.Min(numDays.Maximum, XMLModule.Details.TrimSnapshotsTime));
            numSize.Value = Math.Max(0, Math.Min(numSize.Maximum, XMLModule.Details.TrimSnapshotsSize));
            numCount.Value = Math.Max(0, Math.Min(numCount.Maximum, XMLModule.Details.TrimSnapshotsCount));
            chkShadowCopy.Checked = XMLModule.ShadowCopy;
            chkContinue.Checked = XMLModule.Details.ContinueWithSnapshotFail;
            loading = false;
        }

        /// <summary>
        /// Writes the shown settings into XMLModule.
        /// </summary>
        public void SaveSettings()
        {
            ApplyTo(XMLModule);
        }

        /// <summary>
        /// True when the shown settings differ from those saved in XMLModule.
        /// </summary>
        public bool IsDifferentToSaved()
        {
            if (XMLModule == null)
            {
                return false;
            }
            // The schedule fields are copied first, so any field SaveSchedule does not set keeps
            // the saved value and is not counted as a change.
            XMLModule shown = new XMLModule();
            shown.Frequency = XMLModule.Frequency;
            shown.FrequencyHoursOrMinutes = XMLModule.FrequencyHoursOrMinutes;
            shown.Hour1 = XMLModule.Hour1;
            shown.Hour2 = XMLModule.Hour2;
            ApplyTo(shown);
            // Hours are compared by time of day only, so two values with the same time but
            // different dates count as equal.
            return shown.Frequency != XMLModule.Frequency || shown.FrequencyHoursOrMinutes != XMLModule.FrequencyHoursOrMinutes ||
                shown.Hour1.TimeOfDay != XMLModule.Hour1.TimeOfDay || shown.Hour2.TimeOfDay != XMLModule.Hour2.TimeOfDay ||
                shown.Details.TrimSnapshotsTime != XMLModule.Details.TrimSnapshotsTime || shown.Details.TrimSnapshotsSize != XMLModule.Details.TrimSnapshotsSize ||
                shown.Details.TrimSnapshotsCount != XMLModule.Details.TrimSnapshotsCount || shown.ShadowCopy != XMLModule.ShadowCopy ||
                shown.Details.ContinueWithSnapshotFail != XMLModule.Details.ContinueWithSnapshotFail;
        }

        /// <summary>
        /// False, with the reason, when the shown schedule cannot work.
        /// </summary>
        public bool PerformVerification(out string ErrorMessage)
        {
            // Verify returns "" when the schedule is usable; any other text is the reason it is
            // not.
            ErrorMessage = scheduleEditor.Verify();
            if (ErrorMessage != "")
            {
                // The heading is prefixed so the message names the module, for example "Settings
                // for Docs: ...".
                ErrorMessage = lblTitle.Text + ": " + ErrorMessage;
                return false;
            }
            return true;
        }

        private void ApplyTo(XMLModule Module)
        {
            scheduleEditor.SaveSchedule(Module);
            Module.Details.TrimSnapshotsTime = (int)numDays.Value;
            // The decimal values fit in an int because the largest maximum is 10000000.
            Module.Details.TrimSnapshotsSize = (int)numSize.Value;
            Module.Details.TrimSnapshotsCount = (int)numCount.Value;
            Module.ShadowCopy = chkShadowCopy.Checked;
            Module.Details.ContinueWithSnapshotFail = chkContinue.Checked;
        }

        private void Value_Changed(object sender, EventArgs e)
        {
            // Raised only outside loading and only when there is a subscriber.
            if (!loading && PropertyChanged != null)
            {
                PropertyChanged(this, EventArgs.Empty);
            }
        }

        private NumericUpDown AddNumber(TabPage Page, string Text, int Top, int Maximum)
        {
            Label label = new Label();
            label.Text = Text;
            label.SetBounds(12, Top + 2, 300, 18);
            NumericUpDown number = new NumericUpDown();
            number.SetBounds(320, Top, 90, 20);
            number.Maximum = Maximum;
            number.ValueChanged += new EventHandler(Value_Changed);
            Page.Controls.Add(label);
            Page.Controls.Add(number);
            return number;
        }

        private CheckBox AddCheck(TabPage Page, string Text, int Top)
        {
            CheckBox check = new CheckBox();
            check.Text = Text;
            check.SetBounds(12, Top, 420, 22);
            check.CheckedChanged += new EventHandler(Value_Changed);
            Page.Controls.Add(check);
            return check;
        }

        /// <summary>
        /// Builds the three tabs. Every number, check box and the schedule editor are wired to
        /// Value_Changed, and the history maxima are 3650 days, 10000000 MB and 100000 backups,
        /// with 0 meaning no limit. tabSettings is added before lblTitle because docking is applied
        /// from the last-added control backwards, so the title takes its top strip before the tabs
        /// fill the rest.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblTitle = new Label();
            this.tabSettings = new TabControl();
            TabPage tbpSchedule = new TabPage("Schedule");
            TabPage tbpHistory = new TabPage("History");
            TabPage tbpOptions = new TabPage("Options");
            this.scheduleEditor = new ScheduleEditor();
            this.SuspendLayout();
            // 
            // lblTitle
            // 
            this.lblTitle.Dock = DockStyle.Top;
            this.lblTitle.Font = new Font("Tahoma", 11F);
            this.lblTitle.ForeColor = Color.SteelBlue;
            this.lblTitle.Height = 32;
            this.lblTitle.Padding = new Padding(6, 6, 0, 0);
            // 
            // tabSettings
            // 
            this.tabSettings.Dock = DockStyle.Fill;
            this.tabSettings.TabPages.AddRange(new TabPage[] { tbpSchedule, tbpHistory, tbpOptions });
            // 
            // scheduleEditor
            // 
            this.scheduleEditor.Location = new Point(12, 16);
            this.scheduleEditor.Changed += new EventHandler(Value_Changed);
            tbpSchedule.Controls.Add(this.scheduleEditor);
            this.numDays = AddNumber(tbpHistory, "Delete backups older than (days, 0 = keep all):", 16, 3650);
            this.numSize = AddNumber(tbpHistory, "Limit the history to (MB, 0 = no limit):", 46, 10000000);
            this.numCount = AddNumber(tbpHistory, "Keep at most this many backups (0 = all):", 76, 100000);
            this.chkShadowCopy = AddCheck(tbpOptions, "Back up files that are open in other programs (shadow copy)", 16);
            this.chkContinue = AddCheck(tbpOptions, "Finish the backup when some files cannot be copied", 46);
            // 
            // ModuleSettingsControl
            // 
            this.BackColor = Color.White;
            this.Controls.Add(this.tabSettings);
            this.Controls.Add(this.lblTitle);
            this.Name = "ModuleSettingsControl";
            this.Size = new Size(480, 300);
            this.ResumeLayout(false);
        }
    }
}
