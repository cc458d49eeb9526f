/*
 * Shows the dashboard's tabs, each a bold title over a header-less list of one-line entries about
 * the backups. The base control builds the title, the list and the footer. Each derived tab
 * overrides LoadDetails: it first calls the base, which may poll the engine, then builds one
 * string per module, error or sync entry and passes them to ShowLines, which fills and stripes the
 * rows. LatestSnapshot and FolderName let the tabs read a module's newest snapshot and name it the
 * same way. frmBackupWarnings is a separate window that lists backups with errors and opens a
 * backup's changed-files window on double click.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Wormhole.Common;

namespace Wormhole.Manager.ControlPanel.Dashboard
{
    /// <summary>
    /// Base of the dashboard's tabs: a title over a borderless list of one-line entries.
    /// </summary>
    public class DashboardSummaryControl : UserControl
    {
        /// <summary>
        /// Details view with two columns, but ShowLines adds items with text only, so every entry
        /// sits in the first column and colModule only takes up width.
        /// </summary>
        protected ListView lstSummary;
        protected Panel pnlHeader;
        protected Panel pnlFooter;
        protected Panel pnlTitle;
        protected Label lblTitle;
        protected ImageList imageList1;
        private ColumnHeader colText;
        private ColumnHeader colModule;

        /// <summary>
        /// Builds the title and the list.
        /// </summary>
        public DashboardSummaryControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Refills the list; Poll first asks the engine for news. False when nothing could be read.
        /// </summary>
        public virtual bool LoadDetails(bool Poll)
        {
            // Overrides call this before reading snapshots, so a poll brings the engine up to date
            // before the lines are built.
            if (Poll)
            {
                Wormhole.SystemController.SystemController.Instance.PollStatus();
            }
            return true;
        }

        /// <summary>
        /// Gives every other row a light background.
        /// </summary>
        protected void SetAlernativeBackColor()
        {
            // Starts false, so the first row is white and the second AliceBlue. The placeholder
            // row from ShowLines is striped too.
            bool alternate = false;
            foreach (ListViewItem item in lstSummary.Items)
            {
                Color color = alternate ? Color.AliceBlue : Color.White;
                item.BackColor = color;
                // Sub-items get the same colour as the item, so the whole row is shaded alike.
                foreach (ListViewItem.ListViewSubItem sub in item.SubItems)
                {
                    sub.BackColor = color;
                }
                alternate = !alternate;
            }
        }

        /// <summary>
        /// Replaces the rows by the given lines, or by the Empty text when there are none.
        /// </summary>
        protected void ShowLines(List<string> Lines, string Empty)
        {
            // BeginUpdate and EndUpdate enclose the rebuild, so the list is not redrawn after
            // every added row.
            lstSummary.BeginUpdate();
            lstSummary.Items.Clear();
            foreach (string line in Lines)
            {
                // The tooltip repeats the whole line, since a long entry can be cut off at the
                // column edge.
                lstSummary.Items.Add(line).ToolTipText = line;
            }
            // The placeholder is added only when there are no real lines, in grey to set it apart
            // from them.
            if (Lines.Count == 0)
            {
                lstSummary.Items.Add(Empty).ForeColor = Color.DimGray;
            }
            SetAlernativeBackColor();
            // The text column fills what is left beside colModule, less 4 pixels, and is never
            // narrower than 200. For example, a client width of 400 gives 400 - 120 - 4 = 276, and
            // a width of 300 gives 176, which is raised to 200.
            colText.Width = Math.Max(200, lstSummary.ClientSize.Width - colModule.Width - 4);
            lstSummary.EndUpdate();
        }

        /// <summary>
        /// The latest snapshot of the module, or null when it has none.
        /// </summary>
        protected static XMLResults LatestSnapshot(string ModuleName)
        {
            XMLResultsCollection results = null;
            // Asks for at most one snapshot. The returned code is not checked: a null collection
            // or an empty list both mean no snapshot.
            Wormhole.SystemController.SystemController.Instance.GetSnapshotList(out results, ModuleName, 1);
            return results != null && results.ResultsList.Count > 0 ? results.ResultsList[0] : null;
        }

        /// <summary>
        /// The name a module is shown under.
        /// </summary>
        protected static string FolderName(string ModuleName)
        {
            // Only the exact name "Main Module" is renamed; any other name is shown as it is.
            return ModuleName == "Main Module" ? "All other folders" : ModuleName;
        }

        /// <summary>
        /// The list is added to Controls before the footer and the header. Docking is laid out from
        /// the last-added control back, so the header and the footer take the edges first and the
        /// Fill list gets the space between them.
        /// </summary>
        private void InitializeComponent()
        {
            this.lstSummary = new ListView();
            this.pnlHeader = new Panel();
            this.pnlFooter = new Panel();
            this.pnlTitle = new Panel();
            this.lblTitle = new Label();
            this.imageList1 = new ImageList();
            this.colText = new ColumnHeader();
            this.colModule = new ColumnHeader();
            this.pnlHeader.SuspendLayout();
            this.pnlTitle.SuspendLayout();
            this.SuspendLayout();
            // 
            // imageList1
            // 
            this.imageList1.ColorDepth = ColorDepth.Depth32Bit;
            this.imageList1.ImageSize = new Size(16, 16);
            // 
            // pnlHeader
            // 
            this.pnlHeader.Controls.Add(this.pnlTitle);
            this.pnlHeader.Dock = DockStyle.Top;
            this.pnlHeader.Name = "pnlHeader";
            this.pnlHeader.Size = new Size(400, 24);
            // 
            // pnlTitle
            // 
            this.pnlTitle.Controls.Add(this.lblTitle);
            this.pnlTitle.Dock = DockStyle.Fill;
            this.pnlTitle.Name = "pnlTitle";
            // 
            // lblTitle
            // 
            this.lblTitle.AutoSize = true;
            this.lblTitle.Font = new Font("Tahoma", 8.25F, FontStyle.Bold);
            this.lblTitle.ForeColor = Color.SteelBlue;
            this.lblTitle.Location = new Point(6, 5);
            this.lblTitle.Name = "lblTitle";
            // 
            // pnlFooter
            // 
            this.pnlFooter.Dock = DockStyle.Bottom;
            this.pnlFooter.Name = "pnlFooter";
            this.pnlFooter.Size = new Size(400, 20);
            // 
            // lstSummary
            // 
            this.lstSummary.BorderStyle = BorderStyle.None;
            this.lstSummary.Columns.AddRange(new ColumnHeader[] { this.colText, this.colModule });
            this.lstSummary.Dock = DockStyle.Fill;
            this.lstSummary.FullRowSelect = true;
            this.lstSummary.HeaderStyle = ColumnHeaderStyle.None;
            this.lstSummary.MultiSelect = false;
            this.lstSummary.Name = "lstSummary";
            this.lstSummary.ShowItemToolTips = true;
            this.lstSummary.SmallImageList = this.imageList1;
            this.lstSummary.View = View.Details;
            this.colText.Width = 450;
            this.colModule.Width = 120;
            // 
            // DashboardSummaryControl
            // 
            this.BackColor = Color.White;
            this.Controls.Add(this.lstSummary);
            this.Controls.Add(this.pnlFooter);
            this.Controls.Add(this.pnlHeader);
            this.Name = "DashboardSummaryControl";
            this.Size = new Size(400, 300);
            this.pnlTitle.ResumeLayout(false);
            this.pnlTitle.PerformLayout();
            this.pnlHeader.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }

    /// <summary>
    /// Dashboard tab with the latest backup of each module.
    /// </summary>
    public class DashboardHistoryControl : DashboardSummaryControl
    {
        /// <summary>
        /// Names the tab.
        /// </summary>
        public DashboardHistoryControl()
        {
            // The base constructor has already created lblTitle, so only its text is set here.
            lblTitle.Text = "Latest Backups";
        }

        public override bool LoadDetails(bool Poll)
        {
            base.LoadDetails(Poll);
            List<string> lines = new List<string>();
            // One line per module; a module with no snapshot gets the "not backed up yet" line
            // instead of details.
            foreach (XMLModule module in Wormhole.SystemController.SystemController.Instance.GetModuleList())
            {
                XMLResults latest = LatestSnapshot(module.ModuleName);
                if (latest == null)
                {
                    lines.Add(FolderName(module.ModuleName) + ": not backed up yet.");
                }
                else
                {
                    // Builds folder, long date, short time, result in brackets, and the sum of
                    // ChangeInLatest and ChangeInHistory as a size. The ", N errors" part is added
                    // only when TotalErrors is above zero.
                    lines.Add(string.Format("{0}: backed up {1} at {2} ({3}), {4} changed{5}.", FolderName(module.ModuleName),
                        latest.SnapshotTime.ToLongDateString(), latest.SnapshotTime.ToShortTimeString(), latest.SnapshotResult,
                        Wormhole.Manager.Common.SizeTools.FormatSize(latest.ChangeInLatest + latest.ChangeInHistory),
                        latest.TotalErrors > 0 ? ", " + latest.TotalErrors + " errors" : ""));
                }
            }
            // The placeholder appears only when the engine returns no modules.
            ShowLines(lines, "No folders are being backed up yet.");
            return true;
        }
    }

    /// <summary>
    /// Dashboard tab with the errors of the latest backup of each module.
    /// </summary>
    public class DashboardErrorsControl : DashboardSummaryControl
    {
        /// <summary>
        /// Names the tab.
        /// </summary>
        public DashboardErrorsControl()
        {
            lblTitle.Text = "Errors Since Last Backup";
        }

        public override bool LoadDetails(bool Poll)
        {
            base.LoadDetails(Poll);
            List<string> lines = new List<string>();
            foreach (XMLModule module in Wormhole.SystemController.SystemController.Instance.GetModuleList())
            {
                XMLResults latest = LatestSnapshot(module.ModuleName);
                XMLErrors errors = null;
                // The error file is opened only for a latest backup that reports errors. It is
                // looked up by module name and snapshot time, and a module whose file cannot be
                // read adds no lines.
                if (latest != null && latest.TotalErrors > 0 &&
                    XMLErrorsFile.GetDocument(out errors, module.ModuleName, latest.SnapshotTime) == Definitions.ReturnResult.SUCCESS)
                {
                    foreach (XMLError error in errors.SnapshotErrors)
                    {
                        // Shows SourcePath when it is present, otherwise Path.
                        lines.Add((string.IsNullOrEmpty(error.SourcePath) ? error.Path : error.SourcePath) + ": " + error.Description);
                    }
                }
            }
            // The placeholder also shows when there were errors but no error file could be read.
            ShowLines(lines, "There were no errors during the last backups.");
            return true;
        }
    }

    /// <summary>
    /// Dashboard tab with the synchronisations of the 2nd backup drive, newest first.
    /// </summary>
    public class DashboardSyncHistoryControl : DashboardSummaryControl
    {
        /// <summary>
        /// Names the tab.
        /// </summary>
        public DashboardSyncHistoryControl()
        {
            lblTitle.Text = "2nd Backup Drive History";
        }

        public override bool LoadDetails(bool Poll)
        {
            base.LoadDetails(Poll);
            List<string> lines = new List<string>();
            XMLSyncCollection syncs = null;
            // Any exception while reading the log is written to the UI log. The lines gathered
            // until then are still shown, or the placeholder if there are none.
            try
            {
                if (XMLSyncLog.GetDocument(out syncs) == Definitions.ReturnResult.SUCCESS)
                {
                    // Walks the log from its last entry to its first, so the last recorded sync is
                    // at the top.
                    for (int i = syncs.ResultsList.Count - 1; i >= 0; i--)
                    {
                        XMLSyncSecondResults sync = syncs.ResultsList[i];
                        // "hh" is the hours part of the TimeSpan, from 0 to 23, so whole days are
                        // not shown.
                        lines.Add(string.Format("{0} at {1}: {2}, took {3}, {4} errors.", sync.SyncTime.ToLongDateString(), sync.SyncTime.ToShortTimeString(),
                            sync.SyncResult, sync.SyncDuration.ToString(@"hh\:mm\:ss"), sync.ErrorCount));
                    }
                }
            }
            catch (Exception ex)
            {
                Wormhole.UICommon.UILogProvider.WriteToLog("DashboardSyncHistoryControl - Cannot read the sync log: " + ex.Message);
            }
            ShowLines(lines, "The 2nd backup drive has not been brought up to date yet.");
            return true;
        }
    }

    /// <summary>
    /// Lists the latest backups that had errors; a double click shows that backup's changes.
    /// </summary>
    public class frmBackupWarnings : Form
    {
        /// <summary>
        /// Lists the given backups.
        /// </summary>
        public frmBackupWarnings(List<XMLResults> Results)
        {
            Text = "Files that could not be backed up";
            Icon = ProductBrandManager.ProductIcon;
            Size = new Size(560, 300);
            StartPosition = FormStartPosition.CenterParent;
            ListView list = new ListView();
            list.Dock = DockStyle.Fill;
            list.View = View.Details;
            list.FullRowSelect = true;
            list.Columns.Add("Folder", 200);
            list.Columns.Add("Backup Time", 180);
            list.Columns.Add("Files Not Backed Up", 140);
            foreach (XMLResults result in Results)
            {
                // Maps the module name as FolderName does.
                ListViewItem item = list.Items.Add(result.ModuleName == "Main Module" ? "All other folders" : result.ModuleName);
                item.SubItems.Add(result.SnapshotTime.ToString("g"));
                item.SubItems.Add(result.TotalErrors.ToString());
                // The XMLResults is kept in Tag so the double-click handler can hand that backup
                // on.
                item.Tag = result;
            }
            list.DoubleClick += delegate
            {
                // Acts only when exactly one row is selected; the list allows multiple selection.
                if (list.SelectedItems.Count == 1)
                {
                    // Opened without blocking, with this form as owner.
                    new frmChangedFilesForBackup((XMLResults)list.SelectedItems[0].Tag).Show(this);
                }
            };
            Controls.Add(list);
        }
    }
}
