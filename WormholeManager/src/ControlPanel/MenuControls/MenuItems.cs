/*
 * Holds the control panel's menu items, each building the control it shows as MainControl, plus a
 * loading placeholder and the Reports landing page. The dashboard item listens for finished
 * backups and change checks from SystemController.Instance and queues a full dashboard reload onto
 * the dashboard's own thread. It also drops its engine subscriptions and the dashboard's own on
 * request. Report links store their position in Tag and pass it to the owning ReportsMenuItem as
 * one true flag among three.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Wormhole.Manager.ControlPanel.Dashboard;
using Wormhole.Manager.ControlPanel.SettingsControl;
using Wormhole.SystemController;

namespace Wormhole.Manager.ControlPanel.MenuControls
{
    /// <summary>
    /// The Dashboard item. Its dashboard loads its charts when first shown and reloads everything
    /// after each backup or change check.
    /// </summary>
    public class DashboardMenuItem : MenuItem
    {
        /// <summary>
        /// Null after DisposeControls, which is why Instance_Event and
        /// UnregisterSystemControllerEventHandlers check it before use.
        /// </summary>
        private DashboardControl dashboard;
        private delegate void UpdateInterface();

        /// <summary>
        /// Creates the dashboard and follows the engine's backup events.
        /// </summary>
        public DashboardMenuItem()
        {
            dashboard = new DashboardControl();
            // The first load waits until the dashboard has a window handle.
            dashboard.HandleCreated += new EventHandler(dashboard_HandleCreated);
            MainControl = dashboard;
            RegisterSystemControllerEventHandlers();
        }

        private void dashboard_HandleCreated(object sender, EventArgs e)
        {
            dashboard.LoadDashboard(false, false, false, false, true, false);
        }

        public override void RegisterSystemControllerEventHandlers()
        {
            // One handler serves all three events, so each of them triggers the same full reload.
            Wormhole.SystemController.SystemController.Instance.SnapshotFinished += new ModuleEventHandler(Instance_Event);
            Wormhole.SystemController.SystemController.Instance.SnapshotFinishedWithErrors += new ModuleEventHandler(Instance_Event);
            Wormhole.SystemController.SystemController.Instance.ChangeCheckFinished += new ModuleEventHandler(Instance_Event);
        }

        public override void UnregisterSystemControllerEventHandlers()
        {
            // Removal works with new delegates because delegates built from the same method and
            // target compare equal.
            Wormhole.SystemController.SystemController.Instance.SnapshotFinished -= new ModuleEventHandler(Instance_Event);
            Wormhole.SystemController.SystemController.Instance.SnapshotFinishedWithErrors -= new ModuleEventHandler(Instance_Event);
            Wormhole.SystemController.SystemController.Instance.ChangeCheckFinished -= new ModuleEventHandler(Instance_Event);
            if (dashboard != null)
            {
                dashboard.UnregisterSystemControllerEventHandlers();
            }
        }

        private void Instance_Event(object sender, string ModuleName)
        {
            try
            {
                // BeginInvoke needs a window handle, so events that come before the dashboard is
                // shown, or after it is disposed, are dropped. BeginInvoke queues ReloadAll on the
                // dashboard's thread and returns without waiting for it.
                if (dashboard != null && dashboard.IsHandleCreated)
                {
                    dashboard.BeginInvoke(new UpdateInterface(ReloadAll));
                }
            }
            catch (Exception ex)
            {
                // A failure here, such as the dashboard being disposed between the check and the
                // call, is only written to the console.
                Console.WriteLine(">>>>>>>DashboardMenuItem: " + ex.Message);
            }
        }

        private void ReloadAll()
        {
            // Runs on the dashboard's thread. The trend module list is refreshed before
            // LoadDashboard, which here runs with more flags set than the first load does.
            dashboard.ReloadTrendKPIModuleList();
            dashboard.LoadDashboard(true, true, true, true, true, false);
        }

        /// <summary>
        /// Disposes the dashboard.
        /// </summary>
        public void DisposeControls()
        {
            if (dashboard != null)
            {
                // Nulling the field makes a second call do nothing.
                dashboard.Dispose();
                dashboard = null;
            }
        }
    }

    /// <summary>
    /// The Advanced Settings item, showing the settings of each module.
    /// </summary>
    public class SettingsMenuItem : MenuItem
    {
        /// <summary>
        /// Creates the settings screen.
        /// </summary>
        public SettingsMenuItem()
        {
            MainControl = new MainSettingsControl();
        }

        /// <summary>
        /// Disposes the settings screen.
        /// </summary>
        public void DisposeControls()
        {
            if (MainControl != null)
            {
                // MainControl is nulled after disposal, so repeated calls are harmless.
                MainControl.Dispose();
                MainControl = null;
            }
        }
    }

    /// <summary>
    /// The Email Notifications item.
    /// </summary>
    public class NotificationsMenuItem : MenuItem
    {
        /// <summary>
        /// Creates the notification settings screen.
        /// </summary>
        public NotificationsMenuItem()
        {
            MainControl = new MailNotificationSettingsControl();
        }

        /// <summary>
        /// Disposes the notification settings screen.
        /// </summary>
        public void DisposeControls()
        {
            if (MainControl != null)
            {
                MainControl.Dispose();
                MainControl = null;
            }
        }
    }

    /// <summary>
    /// The Select Backup Folders item.
    /// </summary>
    public class AddRemoveFoldersMenuItem : MenuItem
    {
        /// <summary>
        /// Creates the folder panel.
        /// </summary>
        public AddRemoveFoldersMenuItem()
        {
            MainControl = new AddRemoveFolderPanelContainer();
        }
    }

    /// <summary>
    /// Shown while the control panel starts.
    /// </summary>
    public class MenuLoadingControl : MainControlBase
    {
        /// <summary>
        /// A centred "Loading..." text.
        /// </summary>
        public MenuLoadingControl()
        {
            Label label = new Label();
            label.Text = "Loading...";
            // Filling the control and centring the text keeps the label in the middle at any size.
            label.Dock = DockStyle.Fill;
            label.TextAlign = ContentAlignment.MiddleCenter;
            label.Font = new Font("Tahoma", 12F);
            label.ForeColor = Color.DimGray;
            Controls.Add(label);
        }
    }

    /// <summary>
    /// The Reports landing page: a link to each report.
    /// </summary>
    public class ReportMainScreen : MainControlBase
    {
        private ReportsMenuItem owner;

        /// <summary>
        /// The links open the reports through Owner.
        /// </summary>
        public ReportMainScreen(ReportsMenuItem Owner)
        {
            owner = Owner;
            BackColor = Color.White;
            Label title = new Label();
            title.Text = "Reports";
            title.Font = new Font("Tahoma", 14F);
            title.ForeColor = Color.SteelBlue;
            title.SetBounds(20, 20, 400, 30);
            Controls.Add(title);
            AddLink(0, "Backup History", "Every backup taken, with its time, size and result.");
            AddLink(1, "Changed Files Since the Last Backup", "The files that will go into the next backup.");
            AddLink(2, "Backup Errors", "The files that could not be backed up.");
        }

        private void AddLink(int Index, string Text, string Description)
        {
            LinkLabel link = new LinkLabel();
            link.Text = Text;
            link.Font = new Font("Tahoma", 10F);
            // Each link takes a 60-pixel row, with its description 22 pixels below it. For index
            // 2, the link sits at y 190 and the description at y 212.
            link.SetBounds(30, 70 + Index * 60, 400, 20);
            // The boxed index is read back in link_LinkClicked, so Tag must stay an int.
            link.Tag = Index;
            link.LinkClicked += new LinkLabelLinkClickedEventHandler(link_LinkClicked);
            Label description = new Label();
            description.Text = Description;
            description.ForeColor = Color.DimGray;
            description.SetBounds(30, 92 + Index * 60, 500, 18);
            Controls.Add(link);
            Controls.Add(description);
        }

        private void link_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // The index turns into exactly one true flag. For example, index 1 gives (false, true,
            // false), which opens the changed-files report.
            int index = (int)((Control)sender).Tag;
            owner.FireReportButton(index == 0, index == 1, index == 2);
        }
    }
}
