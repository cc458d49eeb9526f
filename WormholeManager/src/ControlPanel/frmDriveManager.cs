/*
 * Shows the primary and secondary backup drives and lets the user pick either one, remove the
 * secondary, set UNC credentials, start a sync now and choose the daily sync time. LoadDevice
 * reads the current state from the SystemController singleton and sets every label, image and
 * button. It runs on Load, after a selector dialog returns OK, after a removal succeeds, and after
 * each connect or disconnect event, which BeginInvoke moves onto the UI thread. FrequencyHour and
 * FrequencyMinute keep the sync time from the last load. On closing, the picker is compared with
 * them, checked for clashes against module schedules, and saved only if it changed.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.IO;

using Wormhole.Common;
using Wormhole.SystemController;
using Wormhole.UICommon;
using Wormhole.Manager.Common.Controls;
using Wormhole.Manager.Common.Views.HTML.Views;
using Wormhole.Manager.Common.Views;

using ReturnResult = Wormhole.Common.Definitions.ReturnResult;
using ScheduleType = Wormhole.Common.Definitions.ScheduleType;
using Frequencies = Wormhole.Common.Definitions.Frequencies;

namespace Wormhole.Manager.ControlPanel
{
	using SystemController = Wormhole.SystemController.SystemController;

	public class frmDriveManager : Form
	{
		private bool primaryDriveConnected;
		/// <summary>
		/// The setter also redraws the primary status. Both branches use the same image; only the
		/// text and colour differ. The label is AutoSize, so its width changes with its text and
		/// its X is worked out again afterwards to line up with pnlDiv's right edge. For example,
		/// pnlDiv.Right is 54+400=454 and a 102-wide label gives X=352, the designer position.
		/// </summary>
		public bool PrimaryDriveConnected
		{
			get { return primaryDriveConnected; }
			set
			{
				primaryDriveConnected = value;

				if (primaryDriveConnected)
				{
					pbDeviceImage.Image = Wormhole.Manager.Properties.Resources.Drive_Primary_32;
					lblDeviceStatus.Text = "connected";
					lblDeviceStatus.ForeColor = Color.Green;
					lblDeviceStatus.Location = new Point(pnlDiv.Right - lblDeviceStatus.Width,  lblDeviceStatus.Top);
				}
				else
				{
					pbDeviceImage.Image = Wormhole.Manager.Properties.Resources.Drive_Primary_32;
					lblDeviceStatus.Text = "disconnected";
					lblDeviceStatus.ForeColor = Color.Red;
					lblDeviceStatus.Location = new Point(pnlDiv.Right - lblDeviceStatus.Width, lblDeviceStatus.Top);
				}
			}
		}

		private bool secondDriveConnected;
		/// <summary>
		/// Mirrors PrimaryDriveConnected for the secondary controls. Both LoadDevice branches hide
		/// lblDevice2Status, so this text is only seen if something shows that label again.
		/// </summary>
		public bool SecondDriveConnected
		{
			get { return secondDriveConnected; }
			set
			{
				secondDriveConnected = value;

				if (secondDriveConnected)
				{
					pbDevice2Image.Image = Wormhole.Manager.Properties.Resources.Drive2nd_32;
					lblDevice2Status.Text = "connected";
					lblDevice2Status.ForeColor = Color.Green;
					lblDevice2Status.Location = new Point(pnlDiv.Right - lblDevice2Status.Width, lblDevice2Status.Top);
				}
				else
				{
					pbDevice2Image.Image = Wormhole.Manager.Properties.Resources.Drive2nd_32;
					lblDevice2Status.Text = "disconnected";
					lblDevice2Status.ForeColor = Color.Red;
					lblDevice2Status.Location = new Point(pnlDiv.Right - lblDevice2Status.Width, lblDevice2Status.Top);
				}
			}
		}

		/// <summary>
		/// Set to true after a drive is selected or the secondary is removed successfully, and
		/// never reset here. Callers read it through RefreshRequired after the dialog closes.
		/// </summary>
		private bool refreshRequired;

		public bool RefreshRequired
		{
			get { return refreshRequired; }
		}

		/// <summary>
		/// Filled by GetMirrorDetails only when a secondary drive exists. Otherwise they keep their
		/// previous values (0 at first). FormClosing treats them as the saved sync time.
		/// </summary>
		private int FrequencyHour;
		private int FrequencyMinute;

		public frmDriveManager()
		{
			InitializeComponent();

			// Attaches handlers to the singleton. They stay attached until
			// UnregisterSystemControllerEventHandlers runs.
			RegisterSystemControllerEventHandlers();

			Icon = ProductBrandManager.ProductIcon;
		}

		public void RegisterSystemControllerEventHandlers()
		{
			SystemController.Instance.ChosenDriveConnected +=new DriveEventHandler(Instance_ChosenDriveConnected);
			SystemController.Instance.ChosenDriveDisconnected += new DriveEventHandler(Instance_ChosenDriveDisconnected);
		}

		/// <summary>
		/// Removing a new delegate instance works because delegates compare equal when their target
		/// and method match.
		/// </summary>
		public void UnregisterSystemControllerEventHandlers()
		{
			SystemController.Instance.ChosenDriveConnected -= new DriveEventHandler(Instance_ChosenDriveConnected);
			SystemController.Instance.ChosenDriveDisconnected -= new DriveEventHandler(Instance_ChosenDriveDisconnected);
		}

		private void Instance_ChosenDriveDisconnected(object sender, DriveEventArgs e)
		{
			ToggleConnected_ThreadSafe(false);
		}

		private void Instance_ChosenDriveConnected(object sender, DriveEventArgs e)
		{
			ToggleConnected_ThreadSafe(true);
		}

		public delegate void ToggleConnectedDelegate(bool Connected);
		/// <summary>
		/// Drive events can arrive on a non-UI thread, so the update is posted to the form's
		/// thread. BeginInvoke throws if the window handle does not exist yet or is gone. That
		/// exception is caught and only written to the console, so the update is dropped.
		/// </summary>
		private void ToggleConnected_ThreadSafe(bool Connected)
		{
			try
			{
				ToggleConnectedDelegate d = new ToggleConnectedDelegate(ToggleConnected);
				this.BeginInvoke(d, new object[] { Connected });
			}
			catch (Exception ex)
			{
				Console.WriteLine(">>>>>>>" + System.Reflection.MethodBase.GetCurrentMethod().Name + ": " + ex.Message);
			}
		}

		/// <summary>
		/// Both events affect only the primary drive. LoadDevice then asks for the connection state
		/// again, and its answer replaces the event's value whenever a primary drive name is set.
		/// </summary>
		private void ToggleConnected(bool Connected)
		{
			PrimaryDriveConnected = Connected;
			LoadDevice();
		}


		/// <summary>
		/// Rebuilds the whole view from SystemController. It is safe to call repeatedly because
		/// every control it touches is set in each branch.
		/// </summary>
		public void LoadDevice()
		{
			MessageEventArgs evtArgs = null;

			//Get Chosen Drive Name
			string strPrimaryDriveName = SystemController.Instance.ChosenDriveName();

			if (strPrimaryDriveName == null || strPrimaryDriveName == "")
			{
				// PrimaryDriveConnected keeps its old value here. That does no harm, because the
				// sync check below also requires a non-empty primary name.
				pbDeviceImage.Image = Wormhole.Manager.Properties.Resources.DriveAlert32;
				lblDeviceName.Text = "No Drive Selected";
				lblDeviceStatus.Visible = false;
				
			}
			else
			{
				lblDeviceStatus.Visible = true;
				lblDeviceName.Text = strPrimaryDriveName;
				PrimaryDriveConnected = SystemController.Instance.IsChosenDriveConnected(out evtArgs);
			}

			string strSecondaryName = SystemController.Instance.GetRedundantDriveDescription();

			if (string.IsNullOrEmpty(strSecondaryName))
			{
				lblDevice2Status.Visible = false;
				pbDevice2Image.Image = Wormhole.Manager.Properties.Resources.Drive2nd_32;
				lblDevice2Name.Text = "No Drive Selected";
				dtSyncTime.Enabled = false;
			}
			else
			{
				string PrimaryDrive = null;
				Int32 scheduleDays = 0;
				// Only the hour and minute are used; the returned primary drive and schedule days
				// are discarded.
				SystemController.Instance.GetMirrorDetails(out PrimaryDrive, out FrequencyHour, out FrequencyMinute, out scheduleDays);
				pbDevice2Image.Image = Wormhole.Manager.Properties.Resources.Drive2nd_32;
				lblDevice2Status.Visible = false;
				lblDevice2Name.Text = strSecondaryName;
				dtSyncTime.Enabled = true;
				// The date part is a placeholder, because the picker shows only HH:mm and
				// FormClosing compares only Hour and Minute. An hour outside 0–23 or a minute
				// outside 0–59 would make DateTime throw.
				dtSyncTime.Value = new DateTime(2000, 1, 1, FrequencyHour, FrequencyMinute, 0);
			}

			// Sync Now needs all three conditions: a primary name, the primary connected, and a
			// secondary name.
			if (string.IsNullOrEmpty(strPrimaryDriveName) == false && PrimaryDriveConnected && string.IsNullOrEmpty(strSecondaryName) == false)
			{
				btnSyncNow.Enabled = true;
			}
			else
			{
				btnSyncNow.Enabled = false;
			}

			// This visibility is later read by FormClosing as the sign that a secondary drive is
			// configured.
			btnRemoveDrive.Visible = string.IsNullOrEmpty(strSecondaryName) == false;
			// A leading backslash marks a UNC path. For example, "\\server\share" shows the
			// credentials button and "E:\" hides it.
			btnCredentials1.Visible = (string.IsNullOrEmpty(strPrimaryDriveName) == false && strPrimaryDriveName.StartsWith(@"\"));
			btnCredentials2.Visible = (string.IsNullOrEmpty(strSecondaryName) == false && strSecondaryName.StartsWith(@"\"));
		}

		private void frmDriveManager_Load(object sender, EventArgs e)
		{
			LoadDevice();
		}

		private void btnSelectDrive_Click(object sender, EventArgs e)
		{
			frmDriveSelector frmReplace = new frmDriveSelector();

			// The child form is disposed explicitly because a form shown with ShowDialog is not
			// disposed when it closes.
			if (frmReplace.ShowDialog(this) == DialogResult.OK)
			{
				LoadDevice();
				refreshRequired = true;
			}

			frmReplace.Dispose();
		}

		private void btnSelectSecondDrive_Click(object sender, EventArgs e)
		{
			frmSecondDriveSelector frmSelectDrive = new frmSecondDriveSelector();

			if (frmSelectDrive.ShowDialog(this) == DialogResult.OK)
			{
				LoadDevice();
				refreshRequired = true;
			}

			frmSelectDrive.Dispose();
		}

		private void btnSyncNow_Click(object sender, EventArgs e)
		{
			MessageEventArgs evtArgs = null;
			// On Error, the returned evtArgs explain the failure in frmWhDialogBox. Any other
			// result shows the "started" message.
			if (SystemController.Instance.SyncToMirrorDrive(out evtArgs) == ReturnResult.Error)
			{
				frmWhDialogBox FrmDialogBox = new frmWhDialogBox(evtArgs);
				FrmDialogBox.ShowDialog(this);
				FrmDialogBox.Dispose();
			}
			else
			{
				MessageBox.Show(this, "Synchronization between both drives has started - you can monitor its progress from the backup progress bar in the QuickLaunch panel or the Manager screen.", "Your backup folder will be synchronised to the second drive", MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
		}

		private void frmDriveManager_FormClosing(object sender, FormClosingEventArgs e)
		{
			// Runs for every close, including the Close button. A change is detected by hour and
			// minute only.
			DateTime Day = dtSyncTime.Value;
			bool noTimeChange = (Day.Hour == this.FrequencyHour && Day.Minute == this.FrequencyMinute);

			if (!noTimeChange)
			{
				// A changed time is ignored, and not saved, when no secondary drive is configured.
				if (btnRemoveDrive.Visible)
				{
                    //check for schedule times that would clash with new drive backup time
                    foreach (XMLModule Module in SystemController.Instance.GetModuleList())
                    {
						foreach (Wormhole.Common.Schedule Schedule in Module.Schedules)
						{

							// Trimming schedules count only for modules with a trim time or trim
							// size above zero.
							if (Module.Details.TrimSnapshotsTime > 0 || Module.Details.TrimSnapshotsSize > 0)
							{
								if (Schedule.ScheduleType == ScheduleType.TrimmingSchedule)
								{
                                    // Only an exact hour-and-minute match is a clash. For example,
                                    // a trim at 02:00 blocks a sync at 02:00 but not at 02:01.
                                    if (Schedule.StartHour == dtSyncTime.Value.Hour
                                        && Schedule.StartMinute == dtSyncTime.Value.Minute)
										{
											MessageBox.Show(this, string.Format("The scheduled synchronization time {0:00}:{1:00} is conflicting with one of the scheduled version maintenance times." + Environment.NewLine + Environment.NewLine + "Please increase / decrease the synchronisation scheduled time by a few minutes.", Schedule.StartHour, Schedule.StartMinute), "The new settings have scheduling conflicts",
                                                MessageBoxButtons.OK, MessageBoxIcon.Error);
											// Cancelling keeps the form open and the return skips
											// the save. The form will not close with this time
											// until it is changed.
											e.Cancel = true;
											return;
										}
								}
							}


							// Full-backup schedules are checked only for modules whose frequency
							// is not one of the listed parent-inherited or volume-event
							// frequencies.
							if (Module.Frequency != Frequencies.UseParentSchedulingOptions
                                && Module.Frequency != Frequencies.AsLocalVolumeOccurs
                                && Module.Frequency != Frequencies.AsVolumeDismounted
                                && Module.Frequency != Frequencies.AsEveryVolumeIsDismounted
                                && Schedule.ScheduleType == ScheduleType.FullBackupSchedule)
							{
								if (Schedule.StartHour == dtSyncTime.Value.Hour
									&& Schedule.StartMinute == dtSyncTime.Value.Minute)
								{
									MessageBox.Show(this, string.Format("The scheduled synchronization time {0:00}:{1:00} is conflicting with one of the scheduled backup times." + Environment.NewLine + Environment.NewLine + "Please increase / decrease the synchronisation scheduled time by a few minutes.", Schedule.StartHour, Schedule.StartMinute), "The new settings have scheduling conflicts",
											MessageBoxButtons.OK, MessageBoxIcon.Error);
									e.Cancel = true;
									return;
								}
							}
						}
                    }

					// save changes
					MessageEventArgs evtArgs = null;
					// On Error the failure is shown, but e.Cancel is not set, so the form still
					// closes with the time unsaved.
					if (SystemController.Instance.ModifyRedundancyFrequency(dtSyncTime.Value.Hour, dtSyncTime.Value.Minute, 3, out evtArgs) == ReturnResult.Error)
					{
						frmWhDialogBox FrmDialogBox = new frmWhDialogBox(evtArgs);
						FrmDialogBox.ShowDialog(this);
						FrmDialogBox.Dispose();
					}
				}
			}
		}

		private void btnClose_Click(object sender, EventArgs e)
		{
			Close();
		}

		private void btnRemoveDrive_Click(object sender, EventArgs e)
		{
			if (MessageBox.Show(this, "By doing this, your backup will no longer be synchronized to your secondary drive.", "Are you sure you would like to remove your secondary drive?", MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.OK)
			{
				MessageEventArgs evtArgs = null;
				// Empty and zero values clear the redundancy settings. On success, LoadDevice
				// hides Remove, disables the picker and sync button, and hides the second
				// credentials button.
				if (SystemController.Instance.ModifyRedundancyDetails("", null, "", 0, 0, 0, out evtArgs) == ReturnResult.Error)
				{
					frmWhDialogBox FrmDialogBox = new frmWhDialogBox(evtArgs);
					FrmDialogBox.ShowDialog(this);
					FrmDialogBox.Dispose();
				}
				else
				{
					refreshRequired = true;
					LoadDevice();
				}
			}
		}

		/// <summary>
		/// If no store file exists, an empty manager is used. If the store exists but cannot be
		/// decrypted, the user chooses between aborting and going on with an empty manager.
		/// </summary>
		private void btnCredentials1_Click(object sender, EventArgs e)
		{
			try
			{
				string credentialStorePath = Path.Combine(XMLMasterFile.GetMasterPath(), Wormhole.Common.Properties.FileNames.Default.CMDB_FILE);
                XMLCredentialManager credManager = new XMLCredentialManager();

				if (File.Exists(credentialStorePath))
				{
					try
					{
						credManager = XMLCredentialManager.DecryptAndDeserialize(credentialStorePath);
					}
					catch (Exception loadEx)
					{
						UILogProvider.WriteToLog("Cannot load credential manager cache.  ERROR: " + loadEx.Message);
						if (MessageBox.Show(this, "An error occured while loading the Credential Manager store and any saved credentials could not be loaded.  To proceed the old store must be overwritten and any saved credentials should be readded to avoid interruptions to your scheduled backups.  Would you like to proceed and overwrite the old store?", "The Credential Manager Store could not be loaded", MessageBoxButtons.OKCancel, MessageBoxIcon.Exclamation) == DialogResult.Cancel)
						{
							return;
						}
					}
				}

				string deviceName = lblDeviceName.Text;
				// The label text is passed through RemoveFinalSlashFromPath before it is compared
				// with the stored NetworkPath values.
				deviceName = WhCopyUtilities.RemoveFinalSlashFromPath(deviceName);

				// A new entry is the fallback when nothing matches, so the dialog opens with that
				// entry's Domain and UserName.
				XMLCredentialManagerEntry entry = new XMLCredentialManagerEntry();
				// The first ordinal, case-insensitive match wins; any later duplicates are
				// ignored.
				foreach (XMLCredentialManagerEntry candidate in credManager.Credentials)
				{
					if (candidate.NetworkPath.Equals(deviceName, StringComparison.OrdinalIgnoreCase))
					{
						entry = candidate;
						break;
					}
				}

				// No credential data is written in this method; it only passes the path and the
				// matched Domain and UserName to frmAddNetworkPath.
				frmAddNetworkPath frm = new frmAddNetworkPath(true, deviceName, entry.Domain, entry.UserName);
				frm.ShowDialog(this);
				frm.Dispose();
			}
			catch (Exception ex)
			{
				UILogProvider.WriteToLog("DriveManager - Update Credentials 1 - ERROR: " + ex.Message);
				MessageBox.Show(this, "An error occured while attempting to load the stored credentials from the Credential Store.  Please try again.", "Unable to update credentials", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		/// <summary>
		/// Same flow as btnCredentials1_Click, applied to the secondary drive path in
		/// lblDevice2Name.
		/// </summary>
		private void btnCredentials2_Click(object sender, EventArgs e)
		{
			try
			{
				string credentialStorePath = Path.Combine(XMLMasterFile.GetMasterPath(), Wormhole.Common.Properties.FileNames.Default.CMDB_FILE);
				XMLCredentialManager credManager = new XMLCredentialManager();

				if (File.Exists(credentialStorePath))
				{
					try
					{
						credManager = XMLCredentialManager.DecryptAndDeserialize(credentialStorePath);
					}
					catch (Exception loadEx)
					{
						UILogProvider.WriteToLog("Cannot load credential manager cache.  ERROR: " + loadEx.Message);
						if (MessageBox.Show(this, "An error occured while loading the Credential Manager store and any saved credentials could not be loaded.  To proceed the old store must be overwritten and any saved credentials should be readded to avoid interruptions to your scheduled backups.  Would you like to proceed and overwrite the old store?", "The Credential Manager Store could not be loaded", MessageBoxButtons.OKCancel, MessageBoxIcon.Exclamation) == DialogResult.Cancel)
						{
							return;
						}
					}
				}
				
				string networkPath = lblDevice2Name.Text;
				networkPath = WhCopyUtilities.RemoveFinalSlashFromPath(networkPath);

				XMLCredentialManagerEntry entry = new XMLCredentialManagerEntry();
				foreach (XMLCredentialManagerEntry candidate in credManager.Credentials)
				{
					if (candidate.NetworkPath.Equals(networkPath, StringComparison.OrdinalIgnoreCase))
					{
						entry = candidate;
						break;
					}
				}

				frmAddNetworkPath frm = new frmAddNetworkPath(true, networkPath, entry.Domain, entry.UserName);
				frm.ShowDialog(this);
				frm.Dispose();
			}
			catch (Exception ex)
			{
				UILogProvider.WriteToLog("DriveManager - Update Credentials 1 - ERROR: " + ex.Message);
				MessageBox.Show(this, "An error occured while attempting to load the stored credentials from the Credential Store.  Please try again.", "Unable to update credentials", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		private IContainer components;
		private Label lblDeviceStatus;
		private PictureBox pbDeviceImage;
		private Label label1;
		private Panel pnlDiv;
		private Panel pnlDiv2;
		private Label label2;
		private Label lblDevice2Status;
		private PictureBox pbDevice2Image;
		private Button btnSelectDrive;
		private Button btnSelectSecondDrive;
		private Label lblDeviceName;
		private Label lblDevice2Name;
		private DateTimePicker dtSyncTime;
		private Label label7;
		private Panel panel2;
		private Button btnSyncNow;
		private Panel panel3;
		private Label label8;
		private PictureBox pictureBox2;
		private Label label3;
		private Button btnClose;
		private Button btnRemoveDrive;
		private Button btnCredentials2;
		private Button btnCredentials1;

		/// <summary>
		/// Components in the container are disposed only on an explicit Dispose (disposing true),
		/// before the base Form cleanup.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Designer layout. Code elsewhere depends on pnlDiv's position and width, because both
		/// status labels are right-aligned to pnlDiv.Right. dtSyncTime uses the custom HH:mm format
		/// with up-down arrows, so only the time of day can be edited. panel3 starts hidden.
		/// </summary>
		private void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager(typeof(frmDriveManager));
			this.lblDeviceStatus = new Label();
			this.pbDeviceImage = new PictureBox();
			this.label1 = new Label();
			this.pnlDiv = new Panel();
			this.pnlDiv2 = new Panel();
			this.label2 = new Label();
			this.lblDevice2Status = new Label();
			this.pbDevice2Image = new PictureBox();
			this.btnSelectDrive = new Button();
			this.btnSelectSecondDrive = new Button();
			this.lblDeviceName = new Label();
			this.lblDevice2Name = new Label();
			this.dtSyncTime = new DateTimePicker();
			this.label7 = new Label();
			this.panel2 = new Panel();
			this.btnSyncNow = new Button();
			this.panel3 = new Panel();
			this.label8 = new Label();
			this.pictureBox2 = new PictureBox();
			this.label3 = new Label();
			this.btnClose = new Button();
			this.btnRemoveDrive = new Button();
			this.btnCredentials2 = new Button();
			this.btnCredentials1 = new Button();
			((ISupportInitialize)(this.pbDeviceImage)).BeginInit();
			((ISupportInitialize)(this.pbDevice2Image)).BeginInit();
			this.panel3.SuspendLayout();
			((ISupportInitialize)(this.pictureBox2)).BeginInit();
			this.SuspendLayout();
			// 
			// lblDeviceStatus
			// 
			this.lblDeviceStatus.AutoSize = true;
			this.lblDeviceStatus.BackColor = Color.Transparent;
			this.lblDeviceStatus.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Bold, GraphicsUnit.Pixel, ((byte)(0)));
			this.lblDeviceStatus.ForeColor = Color.Green;
			this.lblDeviceStatus.Location = new Point(352, 24);
			this.lblDeviceStatus.Name = "lblDeviceStatus";
			this.lblDeviceStatus.Size = new Size(102, 15);
			this.lblDeviceStatus.TabIndex = 6;
			this.lblDeviceStatus.Text = "[Device Status]";
			// 
			// pbDeviceImage
			// 
			this.pbDeviceImage.BackColor = Color.Transparent;
			this.pbDeviceImage.BackgroundImageLayout = ImageLayout.Zoom;
			this.pbDeviceImage.Cursor = Cursors.Arrow;
			this.pbDeviceImage.Image = Wormhole.Manager.Properties.Resources.Drive_Primary_32;
			this.pbDeviceImage.Location = new Point(12, 20);
			this.pbDeviceImage.Name = "pbDeviceImage";
			this.pbDeviceImage.Size = new Size(32, 32);
			this.pbDeviceImage.SizeMode = PictureBoxSizeMode.Zoom;
			this.pbDeviceImage.TabIndex = 7;
			this.pbDeviceImage.TabStop = false;
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Font = new Font("Arial", 12F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
			this.label1.Location = new Point(50, 22);
			this.label1.Name = "label1";
			this.label1.Size = new Size(175, 19);
			this.label1.TabIndex = 9;
			this.label1.Text = "Primary Backup Drive";
			// 
			// pnlDiv
			// 
			this.pnlDiv.BackColor = Color.LightGray;
			this.pnlDiv.Location = new Point(54, 45);
			this.pnlDiv.Name = "pnlDiv";
			this.pnlDiv.Size = new Size(400, 1);
			this.pnlDiv.TabIndex = 10;
			// 
			// pnlDiv2
			// 
			this.pnlDiv2.BackColor = Color.LightGray;
			this.pnlDiv2.Location = new Point(54, 190);
			this.pnlDiv2.Name = "pnlDiv2";
			this.pnlDiv2.Size = new Size(400, 1);
			this.pnlDiv2.TabIndex = 14;
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Font = new Font("Arial", 12F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
			this.label2.Location = new Point(50, 167);
			this.label2.Name = "label2";
			this.label2.Size = new Size(199, 19);
			this.label2.TabIndex = 13;
			this.label2.Text = "Secondary Backup Drive";
			// 
			// lblDevice2Status
			// 
			this.lblDevice2Status.AutoSize = true;
			this.lblDevice2Status.BackColor = Color.Transparent;
			this.lblDevice2Status.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Bold, GraphicsUnit.Pixel, ((byte)(0)));
			this.lblDevice2Status.ForeColor = Color.Green;
			this.lblDevice2Status.Location = new Point(352, 169);
			this.lblDevice2Status.Name = "lblDevice2Status";
			this.lblDevice2Status.Size = new Size(102, 15);
			this.lblDevice2Status.TabIndex = 11;
			this.lblDevice2Status.Text = "[Device Status]";
			// 
			// pbDevice2Image
			// 
			this.pbDevice2Image.BackColor = Color.Transparent;
			this.pbDevice2Image.BackgroundImageLayout = ImageLayout.Zoom;
			this.pbDevice2Image.Cursor = Cursors.Arrow;
			this.pbDevice2Image.Image = Wormhole.Manager.Properties.Resources.Drive2nd_32;
			this.pbDevice2Image.Location = new Point(12, 165);
			this.pbDevice2Image.Name = "pbDevice2Image";
			this.pbDevice2Image.Size = new Size(32, 32);
			this.pbDevice2Image.SizeMode = PictureBoxSizeMode.Zoom;
			this.pbDevice2Image.TabIndex = 12;
			this.pbDevice2Image.TabStop = false;
			// 
			// btnSelectDrive
			// 
			this.btnSelectDrive.Location = new Point(54, 77);
			this.btnSelectDrive.Name = "btnSelectDrive";
			this.btnSelectDrive.Size = new Size(181, 23);
			this.btnSelectDrive.TabIndex = 15;
			this.btnSelectDrive.Text = "Select Backup Drive...";
			this.btnSelectDrive.UseVisualStyleBackColor = true;
			this.btnSelectDrive.Click += new EventHandler(this.btnSelectDrive_Click);
			// 
			// btnSelectSecondDrive
			// 
			this.btnSelectSecondDrive.Location = new Point(54, 222);
			this.btnSelectSecondDrive.Name = "btnSelectSecondDrive";
			this.btnSelectSecondDrive.Size = new Size(181, 23);
			this.btnSelectSecondDrive.TabIndex = 16;
			this.btnSelectSecondDrive.Text = "Select 2nd Backup Drive...";
			this.btnSelectSecondDrive.UseVisualStyleBackColor = true;
			this.btnSelectSecondDrive.Click += new EventHandler(this.btnSelectSecondDrive_Click);
			// 
			// lblDeviceName
			// 
			this.lblDeviceName.AutoSize = true;
			this.lblDeviceName.Font = new Font("Arial", 12F, FontStyle.Regular, GraphicsUnit.Pixel, ((byte)(0)));
			this.lblDeviceName.ForeColor = Color.Black;
			this.lblDeviceName.Location = new Point(51, 50);
			this.lblDeviceName.Name = "lblDeviceName";
			this.lblDeviceName.Size = new Size(105, 15);
			this.lblDeviceName.TabIndex = 18;
			this.lblDeviceName.Text = "No Drive Selected";
			// 
			// lblDevice2Name
			// 
			this.lblDevice2Name.AutoSize = true;
			this.lblDevice2Name.Font = new Font("Arial", 12F, FontStyle.Regular, GraphicsUnit.Pixel, ((byte)(0)));
			this.lblDevice2Name.ForeColor = Color.Black;
			this.lblDevice2Name.Location = new Point(51, 194);
			this.lblDevice2Name.Name = "lblDevice2Name";
			this.lblDevice2Name.Size = new Size(105, 15);
			this.lblDevice2Name.TabIndex = 19;
			this.lblDevice2Name.Text = "No Drive Selected";
			// 
			// dtSyncTime
			// 
			this.dtSyncTime.CustomFormat = "HH:mm";
			this.dtSyncTime.Format = DateTimePickerFormat.Custom;
			this.dtSyncTime.Location = new Point(343, 304);
			this.dtSyncTime.Name = "dtSyncTime";
			this.dtSyncTime.ShowUpDown = true;
			this.dtSyncTime.Size = new Size(77, 20);
			this.dtSyncTime.TabIndex = 22;
			this.dtSyncTime.Value = new DateTime(2010, 6, 2, 12, 0, 0, 0);
			// 
			// label7
			// 
			this.label7.AutoSize = true;
			this.label7.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Regular, GraphicsUnit.Pixel, ((byte)(0)));
			this.label7.ForeColor = Color.DimGray;
			this.label7.Location = new Point(51, 282);
			this.label7.Name = "label7";
			this.label7.Size = new Size(146, 15);
			this.label7.TabIndex = 23;
			this.label7.Text = "Secondary Drive Settings:";
			// 
			// panel2
			// 
			this.panel2.BackColor = Color.LightGray;
			this.panel2.Location = new Point(54, 339);
			this.panel2.Name = "panel2";
			this.panel2.Size = new Size(400, 1);
			this.panel2.TabIndex = 24;
			// 
			// btnSyncNow
			// 
			this.btnSyncNow.Location = new Point(54, 360);
			this.btnSyncNow.Name = "btnSyncNow";
			this.btnSyncNow.Size = new Size(303, 23);
			this.btnSyncNow.TabIndex = 25;
			this.btnSyncNow.Text = "Synchronize your Backup to the 2nd Backup Drive Now";
			this.btnSyncNow.UseVisualStyleBackColor = true;
			this.btnSyncNow.Click += new EventHandler(this.btnSyncNow_Click);
			// 
			// panel3
			// 
			this.panel3.BackColor = Color.LightYellow;
			this.panel3.BorderStyle = BorderStyle.FixedSingle;
			this.panel3.Controls.Add(this.label8);
			this.panel3.Controls.Add(this.pictureBox2);
			this.panel3.Location = new Point(450, 89);
			this.panel3.Name = "panel3";
			this.panel3.Size = new Size(400, 52);
			this.panel3.TabIndex = 26;
			this.panel3.Visible = false;
			// 
			// label8
			// 
			this.label8.AutoSize = true;
			this.label8.Font = new Font("Microsoft Sans Serif", 10F, FontStyle.Regular, GraphicsUnit.Pixel, ((byte)(0)));
			this.label8.ForeColor = Color.Black;
			this.label8.Location = new Point(22, 4);
			this.label8.Name = "label8";
			this.label8.Size = new Size(370, 39);
			this.label8.TabIndex = 19;
			this.label8.Text = resources.GetString("label8.Text");
			// 
			// pictureBox2
			// 
			this.pictureBox2.BackColor = Color.Transparent;
			this.pictureBox2.BackgroundImageLayout = ImageLayout.Center;
			this.pictureBox2.Cursor = Cursors.Arrow;
			this.pictureBox2.Image = ((Image)(resources.GetObject("pictureBox2.Image")));
			this.pictureBox2.Location = new Point(3, 3);
			this.pictureBox2.Name = "pictureBox2";
			this.pictureBox2.Size = new Size(16, 16);
			this.pictureBox2.SizeMode = PictureBoxSizeMode.Zoom;
			this.pictureBox2.TabIndex = 8;
			this.pictureBox2.TabStop = false;
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new Point(51, 307);
			this.label3.Name = "label3";
			this.label3.Size = new Size(286, 13);
			this.label3.TabIndex = 27;
			this.label3.Text = "Synchronize your Backup to the 2nd Backup Drive daily at ";
			// 
			// btnClose
			// 
			this.btnClose.Location = new Point(366, 360);
			this.btnClose.Name = "btnClose";
			this.btnClose.Size = new Size(88, 23);
			this.btnClose.TabIndex = 28;
			this.btnClose.Text = "Close";
			this.btnClose.UseVisualStyleBackColor = true;
			this.btnClose.Click += new EventHandler(this.btnClose_Click);
			// 
			// btnRemoveDrive
			// 
			this.btnRemoveDrive.Location = new Point(54, 249);
			this.btnRemoveDrive.Name = "btnRemoveDrive";
			this.btnRemoveDrive.Size = new Size(181, 23);
			this.btnRemoveDrive.TabIndex = 29;
			this.btnRemoveDrive.Text = "Remove 2nd Backup Drive";
			this.btnRemoveDrive.UseVisualStyleBackColor = true;
			this.btnRemoveDrive.Click += new EventHandler(this.btnRemoveDrive_Click);
			// 
			// btnCredentials2
			// 
			this.btnCredentials2.Location = new Point(239, 222);
			this.btnCredentials2.Name = "btnCredentials2";
			this.btnCredentials2.Size = new Size(181, 23);
			this.btnCredentials2.TabIndex = 54;
			this.btnCredentials2.Text = "Set UNC Path Credentials...";
			this.btnCredentials2.UseVisualStyleBackColor = true;
			this.btnCredentials2.Click += new EventHandler(this.btnCredentials2_Click);
			// 
			// btnCredentials1
			// 
			this.btnCredentials1.Location = new Point(239, 77);
			this.btnCredentials1.Name = "btnCredentials1";
			this.btnCredentials1.Size = new Size(181, 23);
			this.btnCredentials1.TabIndex = 53;
			this.btnCredentials1.Text = "Set UNC Path Credentials...";
			this.btnCredentials1.UseVisualStyleBackColor = true;
			this.btnCredentials1.Click += new EventHandler(this.btnCredentials1_Click);
			// 
			// frmDriveManager
			// 
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.BackColor = Color.WhiteSmoke;
			this.ClientSize = new Size(489, 408);
			this.Controls.Add(this.btnCredentials2);
			this.Controls.Add(this.btnCredentials1);
			this.Controls.Add(this.btnRemoveDrive);
			this.Controls.Add(this.btnClose);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.panel3);
			this.Controls.Add(this.btnSyncNow);
			this.Controls.Add(this.panel2);
			this.Controls.Add(this.label7);
			this.Controls.Add(this.dtSyncTime);
			this.Controls.Add(this.lblDevice2Name);
			this.Controls.Add(this.lblDeviceName);
			this.Controls.Add(this.btnSelectSecondDrive);
			this.Controls.Add(this.btnSelectDrive);
			this.Controls.Add(this.pnlDiv2);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.lblDevice2Status);
			this.Controls.Add(this.pbDevice2Image);
			this.Controls.Add(this.pnlDiv);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.lblDeviceStatus);
			this.Controls.Add(this.pbDeviceImage);
			this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
			this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "frmDriveManager";
			this.StartPosition = FormStartPosition.CenterScreen;
			this.Text = "Drive Manager";
			this.Load += new EventHandler(this.frmDriveManager_Load);
			this.FormClosing += new FormClosingEventHandler(this.frmDriveManager_FormClosing);
			((ISupportInitialize)(this.pbDeviceImage)).EndInit();
			((ISupportInitialize)(this.pbDevice2Image)).EndInit();
			this.panel3.ResumeLayout(false);
			this.panel3.PerformLayout();
			((ISupportInitialize)(this.pictureBox2)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
