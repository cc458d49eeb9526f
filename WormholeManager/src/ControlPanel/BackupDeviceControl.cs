/*
 * Shows the chosen backup drive's name, icon and connection state, and opens the drive manager
 * when any part of it is clicked. LoadDevice sets everything from a LogicalDrive. The DeviceName
 * setter re-runs the Connected setter so the status line matches whether a drive is chosen.
 * Connection events from the SystemController singleton are posted to the control's thread through
 * BeginInvoke. The constructor subscribes to them and UnregisterSystemControllerEventHandlers
 * detaches them. RefreshRequired is raised once the drive manager has closed and reported a
 * change.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Wormhole.Common;
using Wormhole.Manager.Common;
using Wormhole.SystemController;

namespace Wormhole.Manager.ControlPanel
{
    /// <summary>
    /// Shows the chosen backup drive, its free space and whether it is connected. A click opens
    /// the drive manager; RefreshRequired tells that the drives were changed there.
    /// </summary>
    public class BackupDeviceControl : UserControl
    {
        private PictureBox pbDevice;
        private Label lblDeviceName;
        private Label lblStatus;
        /// <summary>
        /// Backing field for Connected; it is kept even while no drive is chosen, so choosing a
        /// drive later shows the right state.
        /// </summary>
        private bool connected = false;
        /// <summary>
        /// Never null; "" means no drive is chosen.
        /// </summary>
        private string deviceName = "";
        private delegate void ToggleConnectedDelegate(bool Connected);

        /// <summary>
        /// Raised after the drive manager changed a drive.
        /// </summary>
        public event EventHandler RefreshRequired;

        /// <summary>
        /// Builds the control and follows the chosen drive's connection events.
        /// </summary>
        public BackupDeviceControl()
        {
            pbDevice = new PictureBox();
            lblDeviceName = new Label();
            lblStatus = new Label();
            pbDevice.SetBounds(10, 20, 40, 40);
            pbDevice.SizeMode = PictureBoxSizeMode.CenterImage;
            lblDeviceName.SetBounds(56, 22, 230, 18);
            lblDeviceName.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Bold);
            lblDeviceName.AutoEllipsis = true;
            lblStatus.SetBounds(56, 44, 230, 18);
            lblDeviceName.Anchor = lblStatus.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Right;
            Controls.Add(pbDevice);
            Controls.Add(lblDeviceName);
            Controls.Add(lblStatus);
            Size = new Size(298, 90);
            Cursor = Cursors.Hand;
            // Clicks on the picture or labels do not reach the UserControl's own Click, so every
            // child gets the handler too.
            foreach (Control child in Controls)
            {
                child.Click += new EventHandler(OpenDriveManager);
            }
            Click += new EventHandler(OpenDriveManager);
            // The singleton holds these handlers, and with them this control, until
            // UnregisterSystemControllerEventHandlers removes them.
            Wormhole.SystemController.SystemController.Instance.ChosenDriveConnected += new DriveEventHandler(Instance_ChosenDriveConnected);
            Wormhole.SystemController.SystemController.Instance.ChosenDriveDisconnected += new DriveEventHandler(Instance_ChosenDriveDisconnected);
        }

        /// <summary>Whether the chosen drive is connected; shown in the status line.</summary>
        public bool Connected
        {
            get { return connected; }
            set
            {
                connected = value;
                // Without a drive the status is a prompt, whatever connected holds.
                if (deviceName == "")
                {
                    lblStatus.Text = "Click here to choose a backup drive.";
                    lblStatus.ForeColor = Color.DimGray;
                }
                else
                {
                    lblStatus.Text = connected ? "connected" : "disconnected";
                    lblStatus.ForeColor = connected ? Color.Green : Color.Red;
                }
            }
        }

        /// <summary>The name shown for the drive; "" when none is chosen.</summary>
        public string DeviceName
        {
            get { return deviceName; }
            set
            {
                deviceName = value ?? "";
                lblDeviceName.Text = deviceName == "" ? "No backup drive chosen" : deviceName;
                // Reassigning the same value reruns the setter, refreshing the status text for the
                // new name.
                Connected = connected;
            }
        }

        /// <summary>
        /// Shows a drive: null when none is chosen; a drive with only a name when it cannot be
        /// reached; otherwise a connected drive with its free space.
        /// </summary>
        public void LoadDevice(LogicalDrive Drive)
        {
            if (Drive == null)
            {
                pbDevice.Image = Wormhole.Manager.Properties.Resources.DriveAlert32;
                DeviceName = "";
                return;
            }
            pbDevice.Image = Wormhole.Manager.Properties.Resources.Drive_Primary_32;
            // Example: "E:" alone, or "E: (Backup)" when the volume has a label.
            string name = string.IsNullOrEmpty(Drive.VolumeName) ? Drive.Name : Drive.Name + " (" + Drive.VolumeName + ")";
            DeviceName = name ?? "";
            long free;
            // A drive counts as connected when it has a DeviceID.
            Connected = !string.IsNullOrEmpty(Drive.DeviceID);
            // When FreeSpace does not parse, the status stays the plain "connected" the setter
            // wrote.
            if (Connected && long.TryParse(Drive.FreeSpace, out free))
            {
                // Replaces the setter's text; a later connection event sets Connected again and
                // drops the free-space part.
                lblStatus.Text = "connected, " + SizeTools.FormatSize(free) + " free";
            }
        }

        /// <summary>
        /// Detaches the connection handlers.
        /// </summary>
        public void UnregisterSystemControllerEventHandlers()
        {
            // Removing a new delegate works because delegates to the same method on the same
            // instance compare equal.
            Wormhole.SystemController.SystemController.Instance.ChosenDriveConnected -= new DriveEventHandler(Instance_ChosenDriveConnected);
            Wormhole.SystemController.SystemController.Instance.ChosenDriveDisconnected -= new DriveEventHandler(Instance_ChosenDriveDisconnected);
        }

        private void Instance_ChosenDriveConnected(object sender, DriveEventArgs e)
        {
            ToggleConnected_ThreadSafe(true);
        }

        private void Instance_ChosenDriveDisconnected(object sender, DriveEventArgs e)
        {
            ToggleConnected_ThreadSafe(false);
        }

        private void ToggleConnected_ThreadSafe(bool IsConnected)
        {
            try
            {
                // BeginInvoke posts SetConnected to the control's thread and needs a window
                // handle; when the handle does not exist the exception is only written to the
                // console.
                BeginInvoke(new ToggleConnectedDelegate(SetConnected), IsConnected);
            }
            catch (Exception ex)
            {
                Console.WriteLine(">>>>>>>BackupDeviceControl: " + ex.Message);
            }
        }

        private void SetConnected(bool IsConnected)
        {
            // Runs on the control's thread, where the labels may be changed.
            Connected = IsConnected;
        }

        private void OpenDriveManager(object sender, EventArgs e)
        {
            frmDriveManager manager = new frmDriveManager();
            manager.ShowDialog(this);
            // Read before Dispose, and the event is raised only after the dialog has closed.
            bool refresh = manager.RefreshRequired;
            manager.Dispose();
            if (refresh && RefreshRequired != null)
            {
                RefreshRequired(this, EventArgs.Empty);
            }
        }
    }
}
