/*
 * Three list reports built on one base class: backup history, files changed since the last backup,
 * and backup errors. Each Reload override clears the list and refills it from the system
 * controller, then calls FitColumns before EndUpdate so the widths match the new rows. History and
 * Errors both read AllSnapshots, which gathers every module's snapshots newest first. Rows from
 * those two reports carry their XMLResults in Tag, which the shared double-click handler needs to
 * open a backup's changed files. Rows of the changes report carry a file name instead, which its
 * context menu uses to exclude that file.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Wormhole.Common;
using Wormhole.UICommon;

namespace Wormhole.Manager.ControlPanel
{
    /// <summary>
    /// Base of the report screens: a title over a list that is refilled on every Reload.
    /// </summary>
    public class ReportListControl : MainControlBase
    {
        /// <summary>
        /// Protected so each report fills its own rows; a row's Tag decides whether a double click
        /// opens anything.
        /// </summary>
        protected ListView lstReport;
        private Label lblTitle;

        /// <summary>
        /// Builds the title and the list with the given columns.
        /// </summary>
        protected ReportListControl(string Title, params string[] Columns)
        {
            lblTitle = new Label();
            lblTitle.Text = Title;
            lblTitle.Font = new Font("Tahoma", 12F);
            lblTitle.ForeColor = Color.SteelBlue;
            lblTitle.Dock = DockStyle.Top;
            lblTitle.Height = 36;
            lblTitle.Padding = new Padding(10, 8, 0, 0);
            lstReport = new ListView();
            lstReport.Dock = DockStyle.Fill;
            lstReport.View = View.Details;
            lstReport.FullRowSelect = true;
            lstReport.MultiSelect = false;
            foreach (string column in Columns)
            {
                // 140 is only a starting width; FitColumns replaces it after each refill.
                lstReport.Columns.Add(column, 140);
            }
            // Docking is applied from the last-added control backwards, so lblTitle takes its top
            // strip first and the list fills the rest. Adding them in the other order would let
            // the list cover the title.
            Controls.Add(lstReport);
            Controls.Add(lblTitle);
            BackColor = Color.White;
            lstReport.DoubleClick += new EventHandler(lstReport_DoubleClick);
        }

        /// <summary>
        /// The name a module is shown under.
        /// </summary>
        protected static string FolderName(string ModuleName)
        {
            // Only the exact name "Main Module" is renamed; any other name, empty included, is
            // shown unchanged.
            return ModuleName == "Main Module" ? "All other folders" : ModuleName;
        }

        /// <summary>
        /// Every snapshot of every module, newest first.
        /// </summary>
        protected static List<XMLResults> AllSnapshots()
        {
            List<XMLResults> all = new List<XMLResults>();
            foreach (XMLModule module in Wormhole.SystemController.SystemController.Instance.GetModuleList())
            {
                // Modules that return no collection are skipped.
                XMLResultsCollection results = null;
                Wormhole.SystemController.SystemController.Instance.GetSnapshotList(out results, module.ModuleName, -1);
                if (results != null)
                {
                    foreach (XMLResults result in results.ResultsList)
                    {
                        // An empty module name is filled in from the module being queried, so
                        // FolderName and ErrorControl's errors lookup by module name get a real
                        // name.
                        if (result.ModuleName == "")
                        {
                            result.ModuleName = module.ModuleName;
                        }
                        all.Add(result);
                    }
                }
            }
            // Compares b to a, which sorts in descending order: snapshots at 10:00 and 12:00 come
            // out as 12:00, then 10:00.
            all.Sort(delegate (XMLResults a, XMLResults b) { return b.SnapshotTime.CompareTo(a.SnapshotTime); });
            return all;
        }

        /// <summary>
        /// Resizes the columns to their contents after a refill, never narrower than their headers.
        /// </summary>
        protected void FitColumns()
        {
            // On an empty list there is no content to measure, so the content resize is skipped
            // and only the header minimum below applies.
            if (lstReport.Items.Count > 0)
            {
                lstReport.AutoResizeColumns(ColumnHeaderAutoResizeStyle.ColumnContent);
            }
            foreach (ColumnHeader column in lstReport.Columns)
            {
                // The header text plus 16 pixels is the minimum width. For example, a header
                // measuring 70 pixels keeps its column at least 86 pixels wide, even when the
                // content is narrower.
                column.Width = Math.Max(column.Width, TextRenderer.MeasureText(column.Text, lstReport.Font).Width + 16);
            }
        }

        /// <summary>
        /// A row that holds a snapshot opens the changed files of that backup.
        /// </summary>
        private void lstReport_DoubleClick(object sender, EventArgs e)
        {
            // Only an XMLResults tag opens the form, so rows of the changes report, which hold
            // file names, ignore double clicks.
            if (lstReport.SelectedItems.Count == 1 && lstReport.SelectedItems[0].Tag is XMLResults)
            {
                frmChangedFilesForBackup form = new frmChangedFilesForBackup((XMLResults)lstReport.SelectedItems[0].Tag);
                // Passing the containing form makes it the owner of the new window.
                form.Show(FindForm());
            }
        }
    }
}

namespace Wormhole.Manager.ControlPanel.HistoryControl
{
    /// <summary>
    /// Report of every backup taken. A double click shows the files a backup changed.
    /// </summary>
    public class HistoryControl : ReportListControl
    {
        /// <summary>
        /// Builds the empty report.
        /// </summary>
        public HistoryControl()
            : base("Backup History", "Backup Time", "Folder", "Duration", "Changed", "Total Size", "Result", "Errors")
        {
        }

        /// <summary>
        /// Lists one row per snapshot from AllSnapshots, newest first.
        /// </summary>
        public override void Reload()
        {
            base.Reload();
            // BeginUpdate holds repainting until EndUpdate, so the clear and refill show up as a
            // single redraw.
            lstReport.BeginUpdate();
            lstReport.Items.Clear();
            foreach (XMLResults result in AllSnapshots())
            {
                ListViewItem item = lstReport.Items.Add(result.SnapshotTime.ToString("g"));
                item.SubItems.Add(FolderName(result.ModuleName));
                item.SubItems.Add(result.SnapshotDuration.ToString(@"hh\:mm\:ss"));
                // The Changed column adds the latest and history changes together; Total Size adds
                // the two sizes in the same way.
                item.SubItems.Add(Wormhole.Manager.Common.SizeTools.FormatSize(result.ChangeInLatest + result.ChangeInHistory));
                item.SubItems.Add(Wormhole.Manager.Common.SizeTools.FormatSize(result.SizeOfLatest + result.SizeOfHistory));
                item.SubItems.Add(result.SnapshotResult.ToString());
                item.SubItems.Add(result.TotalErrors.ToString());
                item.Tag = result;
                // Snapshots with at least one error are drawn in red.
                if (result.TotalErrors > 0)
                {
                    item.ForeColor = Color.Firebrick;
                }
            }
            FitColumns();
            lstReport.EndUpdate();
        }
    }
}

namespace Wormhole.Manager.ControlPanel.ChangesControl
{
    /// <summary>
    /// Report of the files changed since the last backup, which go into the next one.
    /// </summary>
    public class ChangesControl : ReportListControl
    {
        /// <summary>
        /// Builds the empty report with an exclude action on its rows.
        /// </summary>
        public ChangesControl()
            : base("Changed Files Since the Last Backup", "Time", "Change", "File", "Folder")
        {
            // The menu's only item excludes the single selected file.
            ContextMenuStrip menu = new ContextMenuStrip();
            menu.Items.Add("Exclude this file from future backups...", null, new EventHandler(Exclude_Click));
            lstReport.ContextMenuStrip = menu;
        }

        public override void Reload()
        {
            base.Reload();
            lstReport.BeginUpdate();
            lstReport.Items.Clear();
            // Reads each module's new changes; a module whose call returns RETURN_FALSE adds no
            // rows.
            foreach (XMLModule module in Wormhole.SystemController.SystemController.Instance.GetModuleList())
            {
                XMLLog log = new XMLLog();
                int total;
                if (Wormhole.SystemController.SystemController.Instance.GetUniqueNewChanges(module.ModuleName, int.MaxValue, out total, ref log) == Definitions.ReturnResult.RETURN_FALSE)
                {
                    continue;
                }
                foreach (XMLLogEntry change in log.LogEntries)
                {
                    // A change without a time, held as DateTime.MinValue, shows an empty cell
                    // rather than that date.
                    ListViewItem item = lstReport.Items.Add(change.DateTime == DateTime.MinValue ? "" : change.DateTime.ToString("g"));
                    item.SubItems.Add(change.ChangeType);
                    item.SubItems.Add(change.FileName);
                    item.SubItems.Add(FolderName(module.ModuleName));
                    // The file name goes into Tag for Exclude_Click. Because it is not an
                    // XMLResults, double clicks do nothing on this report.
                    item.Tag = change.FileName;
                }
            }
            FitColumns();
            lstReport.EndUpdate();
        }

        private void Exclude_Click(object sender, EventArgs e)
        {
            if (lstReport.SelectedItems.Count == 1)
            {
                // Acts only when exactly one row is selected.
                FileExcludeManager.ExcludeFile(this, lstReport.SelectedItems[0].Tag.ToString());
            }
        }
    }
}

namespace Wormhole.Manager.ControlPanel.ErrorControl
{
    /// <summary>
    /// Report of the files backups could not copy. A double click shows the backup's changes.
    /// </summary>
    public class ErrorControl : ReportListControl
    {
        /// <summary>
        /// Builds the empty report.
        /// </summary>
        public ErrorControl()
            : base("Backup Errors", "Backup Time", "Folder", "File", "Error")
        {
        }

        public override void Reload()
        {
            base.Reload();
            lstReport.BeginUpdate();
            lstReport.Items.Clear();
            foreach (XMLResults result in AllSnapshots())
            {
                XMLErrors errors = null;
                // Snapshots with no errors are skipped before any errors file is read. Snapshots
                // whose errors document does not load with SUCCESS are skipped as well.
                if (result.TotalErrors == 0 || XMLErrorsFile.GetDocument(out errors, result.ModuleName, result.SnapshotTime) != Definitions.ReturnResult.SUCCESS)
                {
                    continue;
                }
                foreach (XMLError error in errors.SnapshotErrors)
                {
                    ListViewItem item = lstReport.Items.Add(result.SnapshotTime.ToString("g"));
                    item.SubItems.Add(FolderName(result.ModuleName));
                    // The source path is preferred; Path is used only when the source path is null
                    // or empty.
                    item.SubItems.Add(string.IsNullOrEmpty(error.SourcePath) ? error.Path : error.SourcePath);
                    item.SubItems.Add(error.Description);
                    // Every error row of a snapshot holds that snapshot, so a double click opens
                    // the backup's changed files.
                    item.Tag = result;
                }
            }
            FitColumns();
            lstReport.EndUpdate();
        }
    }
}
