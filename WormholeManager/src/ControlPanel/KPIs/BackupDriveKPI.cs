/*
 * Draws a dashboard chart of the chosen backup drive: a bar split into the space the backups take
 * and the free space, with both shown as sizes. LoadChart fills driveName, freeBytes and
 * backupBytes from the engine and calls Invalidate, and OnPaint draws only from those fields. The
 * constructor attaches to three events of the engine's singleton; each handler queues
 * LoadChart(false) on the control's thread. UnregisterSystemControllerEventHandlers detaches them.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Wormhole.Common;
using Wormhole.Manager.Common;
using Wormhole.SystemController;

namespace Wormhole.Manager.ControlPanel.KPIs
{
    /// <summary>
    /// Dashboard chart of the backup drive: how much of the space the backups take and how much is
    /// free. With no drive chosen it hides its panel of ParentSplitContainer.
    /// </summary>
    public class BackupDriveKPI : UserControl
    {
        /// <summary>
        /// An empty name means no drive is chosen; OnPaint and the panel collapse both test for it.
        /// </summary>
        private string driveName = "";
        private long backupBytes = 0;
        /// <summary>
        /// -1 means the free space is unknown, for example when the drive is not connected. OnPaint
        /// then writes a message instead of drawing the bar.
        /// </summary>
        private long freeBytes = -1;
        private delegate void UpdateInterface();

        /// <summary>
        /// Follows the drive and backup events of the engine.
        /// </summary>
        public BackupDriveKPI()
        {
            // Double-buffered custom painting; ResizeRedraw repaints on resize so the bar width
            // follows Width.
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.UserPaint, true);
            Wormhole.SystemController.SystemController.Instance.ChosenDriveConnected += new DriveEventHandler(Instance_DriveEvent);
            Wormhole.SystemController.SystemController.Instance.ChosenDriveDisconnected += new DriveEventHandler(Instance_DriveEvent);
            Wormhole.SystemController.SystemController.Instance.SnapshotFinished += new ModuleEventHandler(Instance_Event);
        }

        /// <summary>
        /// The split container holding this chart and the trend chart; may be null.
        /// </summary>
        public SplitContainer ParentSplitContainer { get; set; }

        /// <summary>
        /// Reads the drive and the backup sizes and redraws; Poll first asks the engine for news.
        /// </summary>
        public void LoadChart(bool Poll)
        {
            Wormhole.SystemController.SystemController sc = Wormhole.SystemController.SystemController.Instance;
            if (Poll)
            {
                sc.PollStatus();
            }
            MessageEventArgs message = null;
            LogicalDrive drive = null;
            // Reset before reading, so any failure below leaves it at -1.
            freeBytes = -1;
            // A null name becomes "" so the empty-name tests work.
            driveName = sc.ChosenDriveName() ?? "";
            if (sc.GetChosenDrive(ref drive, out message) == Definitions.ReturnResult.Success && drive != null)
            {
                long free;
                // FreeSpace is a string; if it does not parse, freeBytes stays -1.
                if (long.TryParse(drive.FreeSpace, out free))
                {
                    freeBytes = free;
                }
            }
            // Adds SizeOfLatest and SizeOfHistory of each module's newest snapshot; modules with
            // no snapshot add nothing.
            backupBytes = 0;
            foreach (XMLModule module in sc.GetModuleList())
            {
                XMLResultsCollection results = null;
                sc.GetSnapshotList(out results, module.ModuleName, 1);
                if (results != null && results.ResultsList.Count > 0)
                {
                    backupBytes += results.ResultsList[0].SizeOfLatest + results.ResultsList[0].SizeOfHistory;
                }
            }
            if (ParentSplitContainer != null)
            {
                // Hides this chart's panel while no drive is chosen and shows it again once a name
                // returns.
                ParentSplitContainer.Panel1Collapsed = driveName == "";
            }
            Invalidate();
        }

        /// <summary>
        /// Detaches the engine handlers.
        /// </summary>
        public void UnregisterSystemControllerEventHandlers()
        {
            // Removing a new delegate works because delegates compare equal when they have the
            // same target and method.
            Wormhole.SystemController.SystemController.Instance.ChosenDriveConnected -= new DriveEventHandler(Instance_DriveEvent);
            Wormhole.SystemController.SystemController.Instance.ChosenDriveDisconnected -= new DriveEventHandler(Instance_DriveEvent);
            Wormhole.SystemController.SystemController.Instance.SnapshotFinished -= new ModuleEventHandler(Instance_Event);
        }

        private void Instance_DriveEvent(object sender, DriveEventArgs e)
        {
            Reload_ThreadSafe();
        }

        private void Instance_Event(object sender, string ModuleName)
        {
            Reload_ThreadSafe();
        }

        private void Reload_ThreadSafe()
        {
            try
            {
                // BeginInvoke queues the call on the thread that owns the control's handle and
                // returns at once. It throws when there is no handle, which the catch writes to
                // the console.
                BeginInvoke(new UpdateInterface(delegate { LoadChart(false); }));
            }
            catch (Exception ex)
            {
                Console.WriteLine(">>>>>>>BackupDriveKPI: " + ex.Message);
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Graphics g = e.Graphics;
            g.Clear(Color.White);
            using (Font title = new Font("Tahoma", 9F, FontStyle.Bold))
            {
                TextRenderer.DrawText(g, "Backup Drive", title, new Point(8, 8), Color.SteelBlue);
            }
            TextRenderer.DrawText(g, driveName == "" ? "No backup drive chosen" : driveName, Font, new Point(8, 30), Color.Black);
            if (freeBytes < 0)
            {
                TextRenderer.DrawText(g, driveName == "" ? "" : "The drive is not connected.", Font, new Point(8, 52), Color.Firebrick);
                return;
            }
            // The bar is 20 pixels narrower than the control, and at least 10 wide.
            Rectangle bar = new Rectangle(8, 56, Math.Max(10, Width - 20), 22);
            // At least 1, so the division below never divides by zero.
            double total = Math.Max(1, backupBytes + freeBytes);
            // For example, with 30 GB of backups, 70 GB free and a 380-pixel bar, the blue part is
            // 380 × 30 / 100 = 114 pixels wide.
            int used = (int)(bar.Width * backupBytes / total);
            g.FillRectangle(Brushes.Honeydew, bar);
            g.FillRectangle(Brushes.SteelBlue, bar.X, bar.Y, used, bar.Height);
            g.DrawRectangle(Pens.Gray, bar);
            TextRenderer.DrawText(g, "Backups: " + SizeTools.FormatSize(backupBytes), Font, new Point(8, 86), Color.SteelBlue);
            TextRenderer.DrawText(g, "Free space: " + SizeTools.FormatSize(freeBytes), Font, new Point(8, 106), Color.DimGray);
        }
    }
}
