/*
 * Lets the user pick one backup destination, either a logical drive or a network (UNC) path they
 * have added, and writes the choice into BackupPlan. Drive discovery runs on bgwDriveLoader:
 * DoWork fills hdList and Mappings off the UI thread, and RunWorkerCompleted calls
 * BuildDeviceList, which rebuilds lstDevices from the logical drives plus uncList. Whenever the
 * calculator reports a total, UpdateSummary compares it with each entry's free space and marks
 * entries that are too small with image 2 and red text. lstDevices_ItemCheck blocks checking those
 * entries and keeps at most one entry checked. GetNextScreen runs ValidateInput and then SaveInput
 * before moving on.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using Wormhole.SystemController;
using Wormhole.Common;
using Wormhole.UICommon;
using Wormhole.Manager.BackupModel;
using Wormhole.Manager.Common;
using Wormhole.Manager.Common.Controls;

namespace Wormhole.Manager.SetupWizard
{
	public partial class SetupWizardBackupDestinationOptions : BaseSetupWizardScreen
	{
		/// <summary>
		/// UNC paths the user has added, keyed by path, with free space in bytes. It survives list
		/// rebuilds because BuildDeviceList adds these entries again after clearing the list.
		/// </summary>
		private Dictionary<String, long> uncList = new Dictionary<string, long>();
		/// <summary>
		/// Physical disks, replaced on the worker thread in DoWork and read on the UI thread in
		/// BuildDeviceList to find each drive's media type.
		/// </summary>
		private List<HardDrive> hdList = new List<HardDrive>();
		/// <summary>
		/// Links a physical disk's DeviceID to the logical drive names it holds. BuildDeviceList
		/// uses it to join a logical drive to an hdList entry.
		/// </summary>
		private List<Wormhole.Common.Mappings> Mappings = new List<Wormhole.Common.Mappings>();
		/// <summary>
		/// Drives placed in the removable group because their disk's media type is "USB". SaveInput
		/// tests Contains against the checked item's Tag, which is the same object added here
		/// during the same build.
		/// </summary>
		private List<LogicalDrive> usbDrives = new List<LogicalDrive>();
		/// <summary>
		/// Gates the swap from pnlScanner to pnlSelected when an entry is checked in
		/// lstDevices_ItemCheck.
		/// </summary>
		private bool showDriveSelectedPanel = true;

		/// <summary>
		/// Last total from the size calculator, set in UpdateSummary and compared against each
		/// entry's free space there.
		/// </summary>
		private long backupSize = 0;
		/// <summary>
		/// Free bytes of the entry checked most recently. It stays 0 until one is checked, which
		/// sends UpdateSummary to the LABEL4 text.
		/// </summary>
		private long freespace = 0;
		private Boolean backupSizeFinal = false;
		/// <summary>
		/// Compared with each drive's Name after removing backslashes and upper-casing, so "e:\"
		/// matches a drive named "E:". A match gets checked during a rebuild.
		/// </summary>
		private String addedDrive = "";
		/// <summary>
		/// Text of the entry checked last. BuildDeviceList uses it to check the same entry again
		/// after a rebuild, and ItemCheck uses it to decide whether customFolderPath must be reset.
		/// </summary>
		private String checkedDrive = "";
		/// <summary>
		/// Folder relative to the chosen drive root or UNC path, with no leading backslash. Empty
		/// means the backup root sits directly under the drive or path.
		/// </summary>
		private String customFolderPath = "";
		/// <summary>
		/// Makes the incomplete-list message box appear only on the first build of the list; later
		/// rebuilds show only pnlWarning.
		/// </summary>
		private bool firstLoad = true;
		private FolderSizeCalculator2 sizeCalculator;

		/// <summary>
		/// Used with BeginInvoke to run UpdateDrives on the control's UI thread.
		/// </summary>
		private delegate void UpdateDelegate();
		private delegate void UpdateDeviceList();
		
		#region Constructor

		public SetupWizardBackupDestinationOptions(frmSetupWizard Wizard)
			: base(Wizard)
		{
			InitializeComponent();
			sizeCalculator = new FolderSizeCalculator2();
			// The handler reads the running total, so each partial result refreshes the summary
			// and the red-lock marks.
			sizeCalculator.SizeCalculated += new FolderSizeCalculator2.OnSizeCalculated(sizeCalculator_SizeCalculated);
		}

		#endregion

		#region Form Load (load drive list and then backup plan settings for display once direct control is made active)

		/// <summary>
		/// Shows the progress panel in place of the list and scans without a logical-drive refresh
		/// (argument false). The IsBusy check skips the request if a scan is already running;
		/// RunWorkerAsync would throw on a busy worker, and the request is dropped, not queued.
		/// </summary>
		private void SetupWizardBackupDestinationOptions_Load(object sender, EventArgs e)
		{
			pnlProgress.Visible = true;
			lstDevices.Visible = false;
			try
			{
				if (!bgwDriveLoader.IsBusy)
				{
					bgwDriveLoader.RunWorkerAsync(false);
				}
			}
			catch (Exception ex)
			{
				UILogProvider.WriteToLog("Cannot start Drive Loader Thread");
				UILogProvider.WriteToLog(ex.Message);
			}
		}

		#endregion

		#region SystemController

		/// <summary>
		/// Both connect and disconnect events go to one handler, because either one needs the same
		/// full rescan.
		/// </summary>
		protected override void RegisterSystemControllerEvents()
		{
			SystemController.SystemController.Instance.DriveConnected += new Wormhole.SystemController.DriveEventHandler(Instance_DriveConnected);
			SystemController.SystemController.Instance.DriveDisconnected += new Wormhole.SystemController.DriveEventHandler(Instance_DriveConnected);
		}

		public override void UnRegisterSystemControllerEvents()
		{
			// Removing a freshly created delegate works because delegate equality compares the
			// target and the method, not the instance.
			SystemController.SystemController.Instance.DriveConnected -= new Wormhole.SystemController.DriveEventHandler(Instance_DriveConnected);
			SystemController.SystemController.Instance.DriveDisconnected -= new Wormhole.SystemController.DriveEventHandler(Instance_DriveConnected);
		}

		private void Instance_DriveConnected(object sender, DriveEventArgs e)
		{
			Update_ThreadSafe();
		}

		/// <summary>
		/// Drive events may come from any thread. BeginInvoke queues UpdateDrives on the thread
		/// that owns the handle and returns without waiting. If the handle does not exist yet it
		/// throws, and that is written to the console.
		/// </summary>
		public void Update_ThreadSafe()
		{
			try
			{
				BeginInvoke(new UpdateDelegate(UpdateDrives));
			}
			catch (Exception ex)
			{
				System.Console.WriteLine(ex.Message);
			}
		}

		private void UpdateDrives()
		{
			pnlProgress.Visible = true;
			lstDevices.Visible = false;
			try
			{
				if (!bgwDriveLoader.IsBusy)
				{
					bgwDriveLoader.RunWorkerAsync(false);
				}
			}
			catch (Exception ex)
			{
				UILogProvider.WriteToLog("Cannot start Drive Loader Thread");
				UILogProvider.WriteToLog(ex.Message);
			}
		}

		#endregion

		#region File Size calculation events

		/// <summary>
		/// The arguments are ignored; the running total is read back from the calculator. The local
		/// backupSize shadows the field, and UpdateSummary sets the field itself.
		/// </summary>
		private void sizeCalculator_SizeCalculated(string Path, string SizeLabel, long Size)
		{
			Boolean finalSize = true;
			String backupSizeLbl = "";
			long backupSize = sizeCalculator.GetTotalSize(out finalSize, out backupSizeLbl);
			// Hide the "Calculating..." panel once the calculation is complete.
			if (finalSize)
			{
				pnlCalculatingSize.Visible = false;
				//Store backupsize & label into global vars - so they are available outside this controller
				UISystemController.SizeCalculationRequired = false;
				UISystemController.BackupSize = backupSize;
				UISystemController.BackupSizeLabel = backupSizeLbl;
			}

			UpdateSummary();

		}
		#endregion

		#region Device Controllers and Helper Methods

		/// <summary>
		/// Creates a group the first time a type is seen, keyed by DeviceType exactly as given and
		/// matched case-insensitively for the header text. Removable disks are inserted at index 0
		/// so they list first. Every other type is appended in the order first seen, so the group
		/// order depends on drive enumeration.
		/// </summary>
		private void BuildDeviceGroup(String DeviceType)
		{
			if (lstDevices.Groups[DeviceType] == null)
			{
				String tmpgroup = "";

				switch (DeviceType.ToUpper())
				{
					case "LOCAL DISK":
						tmpgroup = "Local Disks";
						lstDevices.Groups.Add(DeviceType, tmpgroup);
						break;
					case "REMOVABLE DISK":
						tmpgroup = "Removable Disks (Recommended)";
						lstDevices.Groups.Insert(0, new ListViewGroup(DeviceType, tmpgroup));
						break;
					case "OPTICAL DRIVE":
						tmpgroup = "Optical Drives - CDs, DVDs and Blu-Ray disks cannot be used as backup devices.";
						lstDevices.Groups.Add(DeviceType, tmpgroup);
						break;
					default:
						tmpgroup = DeviceType;
						lstDevices.Groups.Add(DeviceType, tmpgroup);
						break;
				}
			}
		}

		/// <summary>
		/// A drive is not recommended when any included path begins with its letter, ignoring case.
		/// For example, DeviceID "D:" with an include "d:\Docs" returns false. With no modules or
		/// includes, every drive is recommended.
		/// </summary>
		private Boolean IsRecommended(String DriveLetter)
		{
			foreach (XMLModule mod in BackupPlan.Modules)
			{
				foreach (XMLInclude ms in mod.IncludeList)
				{
					if (ms.Path.StartsWith(DriveLetter, StringComparison.CurrentCultureIgnoreCase))
						return false;
				}
			}
			return true;
		}

		#endregion

		#region Drive Loader Delegate

		/// <summary>
		/// Runs on the UI thread when the worker was started from it, so BuildDeviceList can touch
		/// controls. DoWork catches its own exceptions, so e.Error is not consulted.
		/// </summary>
		private void bgwDriveLoader_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			BuildDeviceList();
		}

		private void bgwDriveLoader_DoWork(object sender, DoWorkEventArgs e)
		{
			// Both lists are replaced rather than cleared, so BuildDeviceList never sees a mix of
			// old and new entries.
			hdList = new List<HardDrive>();
			Mappings = new List<Wormhole.Common.Mappings>();
			
			//Get all physical drives
			try
			{
				Hardware.GetHardDrives(ref hdList);
				Hardware.AssignMappings(ref Mappings);
			}
			catch (Exception ex)
			{
				UILogProvider.WriteToLog("SetupWizardBackupDestinationOptions - BuildDeviceList - Cannot get HardDisk List.");
				UILogProvider.WriteToLog(ex.Message);
			}

			//Re-initiate LogicalDrive list to ensure same data is always used.
			try
			{
				// Only Refresh and Load All pass true. Only a forced refresh updates
				// IncompleteDriveList: Cancelled sets it to true, and any other result sets it to
				// false. With false, the flag keeps its previous value.
				if ((Boolean)e.Argument)
				{
					List<Wormhole.Common.LogicalDrive> drives = new List<LogicalDrive>();
					if (Wormhole.SystemController.SystemController.Instance.RefreshLogicalDrivesNoTimeout(ref drives) == Definitions.ReturnResult.Cancelled)
					{
						UISystemController.IncompleteDriveList = true;
					}
					else
					{
						UISystemController.IncompleteDriveList = false;
					}
				}
			}
			catch (Exception ex)
			{
				UILogProvider.WriteToLog("SetupWizardBackupDestinationOptions - BuildDeviceList - Cannot refresh drive List.");
				UILogProvider.WriteToLog(ex.Message);
			}
			
		}
		#endregion

		#region BuildDeviceList
		/// <summary>
		/// Rebuilds lstDevices from scratch on the UI thread: it shows the list and warning state,
		/// clears items, groups and usbDrives, copies the logical drives, adds one item per usable
		/// drive, and then adds the UNC entries again.
		/// </summary>
		private void BuildDeviceList()
		{
			//Hide progress bar & display Logical drive list
			pnlProgress.Visible = false;
			lstDevices.Visible = true;

			if (UISystemController.IncompleteDriveList)
			{
				pnlWarning.Visible = true;
				if (firstLoad)
				{
					System.Windows.Forms.MessageBox.Show(this, "If you wish to list all drives connected to this computer simply select the refresh button.", "The drive list being displayed is incomplete", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				}
			}
			else
			{
				pnlWarning.Visible = false;
			}

			firstLoad = false;

			// With nothing checked, forgetting checkedDrive stops the rebuild from checking an
			// entry the user has since unchecked.
			if (this.lstDevices.CheckedItems.Count == 0)
				checkedDrive = "";

			this.lstDevices.Items.Clear();
			this.lstDevices.Groups.Clear();
			usbDrives.Clear();

			List<Wormhole.Common.LogicalDrive> logicals = new List<LogicalDrive>();
			SystemController.SystemController.Instance.ListLogicalDrives(ref logicals);

			List<LogicalDrive> driveList = new List<LogicalDrive>();

			//===============
			// After an extended period of time, using all available options you will recieve
			// a COM Error within BuildDeviceList.  We are looking into this COM Error 
			// which would seem to get triggered when a drive is completely recently unused (Fine once an active drive)
			// Cannot recreate it so far. Place a try/catch around the initial enumeration.
			try
			{
				foreach (Wormhole.Common.LogicalDrive frmList in logicals)
				{
					driveList.Add(frmList);
				}
			}
			catch (Exception ex)
			{
				Wormhole.UICommon.UILogProvider.WriteToLog("Error enumerating logical drives. ERROR: " + ex.Message);
			}
			//===============

			foreach (Wormhole.Common.LogicalDrive lDrive in driveList)
			{
				double aval = 0;
				string spaceVal = "";

				//===============
				// It was brought to our attention that on remote drives free space could be blank.
				// Do a try parse to ensure if this does occur we at least list the drive.
				if (Double.TryParse(lDrive.FreeSpace, out aval))
				{
					// Converts bytes to GiB, rounded to two places. For example, "53687091200"
					// becomes 50, and the item shows "50" followed by the LABEL2 text.
					aval /= Math.Pow(1024, 3);
					aval = Math.Round(aval, 2);
					spaceVal = aval + Wormhole.Common.StatusMessages.GetMessageString("SETUPWIZARDBACKUPDESTINATIONOPTIONS_LABEL2");
				}

				// Required to check aval prior to do not list optican drives with no discs ...
				if ((aval != 0) && (lDrive.DriveType.ToUpper() != "OPTICAL DRIVE"))
				{
					// Item text takes the form "E: (Backup)", or "E: (Untitled Drive)" when the
					// volume has no label. UpdateSummary rebuilds exactly this text.
					var itm = this.lstDevices.Items.Add(string.Format("{0} ({1})", lDrive.Name, (lDrive.VolumeName == "" ? "Untitled Drive" : lDrive.VolumeName), 0));
					itm.ImageIndex = 0;

					// The check is restored only when the item's text at this point, before any
					// suffix is added, equals checkedDrive.
					if (itm.Text == checkedDrive)
					{
						itm.Checked = true;
					}

					String DriveType = "";
					String MediaType = "";
					
					//Need to retrieve media type of drive.
					foreach (Mappings map in Mappings)
					{
						foreach (String id in map.DriveNames)
						{
							if (id == lDrive.DeviceID)
							{
								foreach (HardDrive hd in hdList)
								{
									if (hd.DeviceID == map.DeviceID)
									{
										MediaType = hd.Type;
										break;
									}
								}
								break;
							}
						}
					}

					// A USB disk goes in the removable group whatever its reported DriveType, and
					// it is remembered for SaveInput.
					if (MediaType == "USB")
					{
						DriveType = "REMOVABLE DISK";
						usbDrives.Add(lDrive);
					}
					else
					{
						DriveType = lDrive.DriveType;
					}

					BuildDeviceGroup(DriveType);
					itm.Group = lstDevices.Groups[DriveType];
					//===========

					// Update recommended status
					Boolean driveRec = IsRecommended(lDrive.DeviceID);

					if (driveRec)
					{
						itm.ImageIndex = 0;
						itm.ForeColor = System.Drawing.Color.Black;
					}
					else
					{
						// A drive that already holds included paths gets the LABEL1 suffix and
						// image 1. RefreshRecommendedStatus strips this suffix and adds it again
						// so it never repeats.
						itm.Text += Wormhole.Common.StatusMessages.GetMessageString("SETUPWIZARDBACKUPDESTINATIONOPTIONS_LABEL1");
						itm.ImageIndex = 1;
						itm.ForeColor = System.Drawing.Color.Black;
					}


					itm.SubItems.Add(spaceVal);
					itm.SubItems.Add(lDrive.FileSystem);
					// Tag holds the LogicalDrive. The other methods tell drives from UNC entries,
					// whose Tag is a string, by testing it with "is LogicalDrive".
					itm.Tag = lDrive;

					//Update Summary including backup size based on the just found backup devices
					UpdateSummary();

					if (addedDrive != "")
					{
						if (addedDrive.ToUpper().Replace("\\", "") == lDrive.Name.ToUpper())
						{
							itm.Checked = true;
						}
					}
				}
			}

			//Add UNC paths to lstDevices
			foreach (KeyValuePair<String, long> uncPath in uncList)
			{
				AddUNCPathToDriveList(uncPath.Key, uncPath.Value);
			}

			pnlProgress.Visible = false;
		}

		/// <summary>
		/// UNC entries use the path string as both text and Tag. Their free space comes from the
		/// value given by frmAddNetworkPath, converted to GiB in the same way as for drives.
		/// </summary>
		private ListViewItem AddUNCPathToDriveList(String uncPath, long FreeSpace)
		{
			ListViewItem itm = lstDevices.Items.Add(uncPath, 0);
			itm.ImageIndex = 0;

			//Format UNC freespace
			double aval = Convert.ToDouble(FreeSpace);
			String spaceVal = "";
			aval /= Math.Pow(1024, 3);
			aval = Math.Round(aval, 2);
			spaceVal = aval + Wormhole.Common.StatusMessages.GetMessageString("SETUPWIZARDBACKUPDESTINATIONOPTIONS_LABEL2");


			if (itm.Text == checkedDrive)
			{
				itm.Checked = true;
			}

			String DriveType = "UNC Path";

			BuildDeviceGroup(DriveType);
			itm.Group = lstDevices.Groups[DriveType];
			//===========

			// Update recommended status

			itm.ImageIndex = 0;
			itm.ForeColor = System.Drawing.Color.Black;

			itm.SubItems.Add(spaceVal);
			// The third column, SubItems[2], holds the file system. DisplayValidationError
			// compares it with "NTFS", so an entry showing "UNC Path" fails that comparison.
			itm.SubItems.Add("UNC Path");
			itm.Tag = uncPath;

			//Update Summary including backup size based on the just found backup devices
			UpdateSummary();

			return itm;
		}

		/// <summary>
		/// Items under the red lock (image 2) are left alone so the lack of space stays visible.
		/// Other drives get image 0, or image 1 with exactly one LABEL1 suffix; UNC entries are
		/// never changed here.
		/// </summary>
		private void RefreshRecommendedStatus()
		{
			//Update recommended status
			foreach (ListViewItem lvi in lstDevices.Items)
			{
				//Don't re-evaluate disk size here. If the disk has insufficent space then just leave it alone...
				if (lvi.ImageIndex != 2)
				{
					if (lvi.Tag is LogicalDrive)
					{
						LogicalDrive lDrive = (LogicalDrive)lvi.Tag;
						Boolean driveRec = IsRecommended(lDrive.DeviceID);

						if (driveRec)
						{
							lvi.ImageIndex = 0;
							lvi.ForeColor = System.Drawing.Color.Black;
						}
						else
						{
							lvi.Text = lvi.Text.Replace(Wormhole.Common.StatusMessages.GetMessageString("SETUPWIZARDBACKUPDESTINATIONOPTIONS_LABEL1"), "")
								+ Wormhole.Common.StatusMessages.GetMessageString("SETUPWIZARDBACKUPDESTINATIONOPTIONS_LABEL1");
							lvi.ImageIndex = 1;
							lvi.ForeColor = System.Drawing.Color.Black;
						}
					}
				}
			}
		}

		#endregion



		#region Base Methods

		public override void DisplayControl()
		{
			base.DisplayControl();


			// Runs on every display of the screen; UnRegisterSystemControllerEvents removes the
			// handlers.
			RegisterSystemControllerEvents();

			this.label1.Text = "Choose a drive where you would like to store your backed up files.";
			this.lblExistingDrives.Text = "(" + ProductBrandManager.ProductName + " will never delete or modify the existing files on the selected drive.)";
			if (UISystemController.SizeCalculationRequired == true)
			{
				pnlCalculatingSize.Visible = false;
				// Starts an asynchronous calculation over the plan's modules; its results arrive
				// through sizeCalculator_SizeCalculated.
				sizeCalculator.CalculateSize(BackupPlan.Modules);
			}
			else
			{
				pnlCalculatingSize.Visible = false;
			}


			Wizard.NextButtonVisible = true;
			Wizard.PreviousButtonEnabled = true;

			// Refresh recommended status (requested after issue with Users side OpenDrive folder scanning ...
			RefreshRecommendedStatus();


			// Refresh summary side backup size label
			UpdateSummary();
		}

		/// <summary>
		/// Sets the size label and the lock marks from the current calculator total. For example, a
		/// 5 GB backup on 200 GB free gives 2.5 %, and Math.Round rounds half to even, so the label
		/// shows 2. A 100 MB backup on 500 GB gives 0.02, shown as "less than 1".
		/// </summary>
		private void UpdateSummary()
		{
			Boolean finalSize = false;
			String backupSizeLbl = "";
			long backupSize = sizeCalculator.GetTotalSize(out finalSize, out backupSizeLbl);



			// Updated backupsize & backupsizefinal globals.
			this.backupSize = backupSize;
			this.backupSizeFinal = finalSize;

			if (finalSize)
			{
				// Update total size label (works like this...
				// 1. Backup Size < Disk Size - Remove Backup Size from Disk Size calculate percentage and display
				// 2. Disk size < Backup Size - Calculate how much of the Backup Size exceeds the Disk Size and Display
				if ((this.freespace > 0) && (this.freespace > this.backupSize))
				{
					double pct = Math.Round(((this.backupSize * 100d) / this.freespace), 0);
					string pctStr = pct.ToString();
					if (pct == 0)
						pctStr = "less than 1";

					lblTotalSize.Text = String.Format(Wormhole.Common.StatusMessages.GetMessageString("SETUPWIZARDBACKUPDESTINATIONOPTIONS_LABEL3"), pctStr);
				}
				else
				{
					lblTotalSize.Text = Wormhole.Common.StatusMessages.GetMessageString("SETUPWIZARDBACKUPDESTINATIONOPTIONS_LABEL4");
				}
			}
			else
			{
				lblTotalSize.Text = Wormhole.Common.StatusMessages.GetMessageString("SETUPWIZARDBACKUPDESTINATIONOPTIONS_LABEL5");
			}


			//========
			// Iterate through lstDevices and update UI Icons / Colours etc to indicate
			// any disks with insufficent space for requested backup.
			foreach (ListViewItem lvi in lstDevices.Items)
			{
				if (lvi.Tag is LogicalDrive)
				{
					LogicalDrive lDrive = (LogicalDrive)lvi.Tag;
					double aval = 0;
					// A drive whose free space does not parse is left exactly as it was.
					if (Double.TryParse(lDrive.FreeSpace, out aval))
					{
						// The check uses <=, so a backup exactly equal to free space also gets the
						// lock. Until the size is final, entries are never locked, and only
						// entries without the image 1 warning are cleared.
						if ((finalSize) && (aval <= this.backupSize))
						{
							// Show Red Lock when insuffient space...
							lvi.ImageIndex = 2;
							lvi.ForeColor = System.Drawing.Color.Red;
							lvi.Text = string.Format("{0} ({1})", lDrive.Name, (lDrive.VolumeName == "" ? "Untitled Drive" : lDrive.VolumeName));
							lvi.Text += Wormhole.Common.StatusMessages.GetMessageString("SETUPWIZARDBACKUPDESTINATIONOPTIONS_LABEL6");
						}
						else
						{
							// Only clear locks / red text etc if device isn't flagged with alert triangle.
							if (lvi.ImageIndex != 1)
							{
								lvi.ImageIndex = 0;
								lvi.ForeColor = System.Drawing.Color.Black;
								lvi.Text = string.Format("{0} ({1})", lDrive.Name, (lDrive.VolumeName == "" ? "Untitled Drive" : lDrive.VolumeName));
							}
						}
					}
				}
				else
				{
					String uncPath = lvi.Tag.ToString();

					long uncPathLng = 0;
					// A UNC entry missing from uncList counts as 0 bytes free, so it is locked as
					// soon as the size is final.
					if (uncList.ContainsKey(uncPath))
					{
						uncPathLng = uncList[uncPath];
					}

					if ((finalSize) && (uncPathLng <= this.backupSize))
					{
						// Show Red Lock when insuffient space...
						lvi.ImageIndex = 2;
						lvi.ForeColor = System.Drawing.Color.Red;
						lvi.Text = uncPath;
						lvi.Text += Wormhole.Common.StatusMessages.GetMessageString("SETUPWIZARDBACKUPDESTINATIONOPTIONS_LABEL6");
					}
					else
					{
						// Only clear locks / red text etc if device isn't flagged with alert triangle.
						if (lvi.ImageIndex != 1)
						{
							lvi.ImageIndex = 0;
							lvi.ForeColor = System.Drawing.Color.Black;
							lvi.Text = uncPath;
						}
					}
				}
			}

			// Refresh recommended status (requested after issue with Users side OpenDrive folder scanning ...
			RefreshRecommendedStatus();
		}


		public override bool ValidateInput()
		{
			base.ValidateInput();

			// Exactly one checked entry is required. Zero or several entries go to
			// DisplayValidationError; within this class, that is the only path that calls it.
			if (this.lstDevices.CheckedItems.Count == 1)
			{
				// Verify selected backup destination doesn't contain a folder with files being backed up.
				if (this.lstDevices.CheckedItems[0].Tag != null)
				{
					// This check cannot be performed on network paths
					if (this.lstDevices.CheckedItems[0].Tag is LogicalDrive)
					{
						LogicalDrive ld = (LogicalDrive)this.lstDevices.CheckedItems[0].Tag;
						// For example, DeviceID "E:" with custom folder "Backups" gives
						// "E:\Backups\" followed by ROOT_DEST, and an empty folder gives "E:\"
						// followed by ROOT_DEST.
						String BackupDestination = ld.DeviceID + (this.customFolderPath.Length > 0 ? "\\" : "") + this.customFolderPath + "\\" + ProductBrandManager.ROOT_DEST;
						if (DriveFolderContainsInclude(BackupDestination))
						{
							MessageBox.Show(this, "You cannot backup to a folder which contains files that are being backed up.", "The selected Backup Destination cannot be used.", MessageBoxButtons.OK, MessageBoxIcon.Error);
							return false;
						}
					}
				}

				// Double check we don't have a red alert triangle attached to the selected device during validation.
				if (this.lstDevices.CheckedItems[0].ImageIndex == 2)
				{
					// Display Error Dialog - attached device lacks sufficent disk space.
					Wizard.ShowErrorMessage(Wormhole.Common.StatusMessages.GetMessageString("SETUPWIZARDBACKUPDESTINATIONOPTIONS_GENVALIDATIONERROR_MESSAGE"));
					return false;
				}

				return true;
			}
			else
			{
				DisplayValidationError();
				return false;
			}
		}

		public override void SaveInput()
		{
			base.SaveInput();

			// Save UNC path if one has been selected...
			foreach (ListViewItem l in this.lstDevices.CheckedItems)
			{
				if (l.Tag is LogicalDrive)
				{
					BackupPlan.UncPath = "";
					BackupPlan.Device = ((LogicalDrive)l.Tag);
					BackupPlan.CustomRootPath = this.customFolderPath;

					if (this.usbDrives.Contains(BackupPlan.Device))
					{
						BackupPlan.IsDriveUSB = true;
					}
					else
					{
						BackupPlan.IsDriveUSB = false;
					}
					break;
				}
				else
				{
					BackupPlan.UncPath = l.Tag.ToString();
					BackupPlan.Device = null;
					BackupPlan.CustomRootPath = this.customFolderPath;
					BackupPlan.IsDriveUSB = false;
					break;
				}
			}
		}

		public override void DisplayValidationError()
		{
			base.DisplayValidationError();

			if (this.lstDevices.CheckedItems.Count != 1)
			{
				Wizard.ShowErrorMessage(Wormhole.Common.StatusMessages.GetMessageString("SETUPWIZARDBACKUPDESTINATIONOPTIONS_SELVALIDATIONERROR_MESSAGE"));
			}
			else if (this.lstDevices.CheckedItems[0].SubItems[2].Text != "NTFS")
			{
				Wizard.ShowErrorMessage(Wormhole.Common.StatusMessages.GetMessageString("SETUPWIZARDBACKUPDESTINATIONOPTIONS_NTFSVALIDATIONERROR_MESSAGE"));
			}
		}

		public override void ResetValidationError()
		{
			base.ResetValidationError();

			Wizard.HideErrorMessage();
		}

		public override BaseSetupWizardScreen GetNextScreen()
		{
			// The calculation is stopped before validation, even if validation then keeps the user
			// on this screen.
			sizeCalculator.StopSizeCalculation();

			ResetValidationError();

			if (ValidateInput())
			{
				SaveInput();
				return Wizard.SetupWizardBackupSummaryControl;
			}
			else
			{
				return base.GetNextScreen();
			}
		}

		public void StopSizeCalculation()
		{
			sizeCalculator.StopSizeCalculation();
		}

		#endregion

		#region Event Handlers

		/// <summary>
		/// Raised before the check state changes; setting e.NewValue back to e.CurrentValue cancels
		/// the change. Checking one entry unchecks the others, and each of those raises this
		/// handler again with Unchecked, which only resets BackColor.
		/// </summary>
		private void lstDevices_ItemCheck(object sender, ItemCheckEventArgs e)
		{
			try
			{
				ListViewItem itm = this.lstDevices.Items[e.Index];

				// Whichever Drive is checked last it the one that should have
				// its custom folder location re-reset.
				if ((e.NewValue == CheckState.Checked) && (itm.Text != checkedDrive))
				{
					if (this.customFolderPath != "")
					{
						MessageBox.Show(this, "You previously chose to backup to the folder '" + this.customFolderPath + "'.  The backup folder location has been reverted to the default since you have selected a different backup drive.", "", MessageBoxButtons.OK, MessageBoxIcon.Information);
					}
					this.customFolderPath = "";
				}

				if (itm.Tag is LogicalDrive)
				{
					LogicalDrive LogicalDrv = (LogicalDrive)itm.Tag;

					if ((itm.ImageIndex == 2) && (e.NewValue == CheckState.Checked))
					{
						// Lock action - check is blocked by a red lock (insufficient space)
						e.NewValue = e.CurrentValue;
					}
					else
					{
						if (e.NewValue == CheckState.Checked)
						{
							// Uncheck all other drives
							foreach (ListViewItem lvi in this.lstDevices.Items)
							{
								if ((lvi != itm))
								{
									if (lvi.Checked)
									{
										lvi.Checked = false;
									}
								}
							}

							// End of selection foreach

							itm.BackColor = System.Drawing.Color.White;

							lblDeviceName.Text = itm.Text;
							this.lblBackupFolderPath.Text = LogicalDrv.DeviceID + ((this.customFolderPath.Length > 0 ? "\\" : "")) + this.customFolderPath + "\\" + ProductBrandManager.ROOT_DEST;
							freespace = 0;
							// If parsing fails, freespace stays 0, and the summary then shows the
							// LABEL4 text.
							Int64.TryParse(LogicalDrv.FreeSpace, out freespace);

							UpdateSummary();

							// Toggle visibility of right hand Summary panel
							if (this.showDriveSelectedPanel)
							{
								pnlScanner.Visible = false;
								pnlSelected.Visible = true;
							}
						}
						else
						{
							itm.BackColor = System.Drawing.Color.White;
						}
					}
				}
				else
				{
					// UNC processing
					String uncPath = itm.Tag.ToString();
					if ((itm.ImageIndex == 2) && (e.NewValue == CheckState.Checked))
					{
						// Lock action - check is blocked by a red lock (insufficient space)
						e.NewValue = e.CurrentValue;
					}
					else
					{
						if (e.NewValue == CheckState.Checked)
						{
							// Uncheck all other drives
							foreach (ListViewItem lvi in this.lstDevices.Items)
							{
								if ((lvi != itm))
								{
									if (lvi.Checked)
									{
										lvi.Checked = false;
									}
								}
							}

							// End of selection foreach

							itm.BackColor = System.Drawing.Color.White;

							lblDeviceName.Text = itm.Text;
							this.lblBackupFolderPath.Text = uncPath + ((this.customFolderPath.Length > 0 ? "\\" : "")) + this.customFolderPath + "\\" + ProductBrandManager.ROOT_DEST;
							freespace = 0;

							// Free space of a UNC path is known only from uncList; a path missing
							// from it leaves 0.
							if (uncList.ContainsKey(uncPath))
							{
								freespace = uncList[uncPath];
							}

							UpdateSummary();

							// Toggle visibility of right hand Summary panel
							if (this.showDriveSelectedPanel)
							{
								pnlScanner.Visible = false;
								pnlSelected.Visible = true;
							}
						}
						else
						{
							itm.BackColor = System.Drawing.Color.White;
						}
					}
				}
			}
			catch (Exception ex)
			{
				UILogProvider.WriteToLog("SetupWizardBackupDestinationOptions - lstDevices_ItemCheck - Cannot Handle Event.");
				UILogProvider.WriteToLog(ex.Message);
			}
		}

		/// <summary>
		/// Returns TRUE if it finds a file being backed up in the backup destination folder. (returns FALSE otherwise)
		/// </summary>
		/// <param name="BackupDestination"></param>
		/// <returns></returns>
		private Boolean DriveFolderContainsInclude(String BackupDestination)
		{
			foreach (XMLModule mod in BackupPlan.Modules)
			{
				foreach (XMLInclude ms in mod.IncludeList)
				{
					if (ms.Path.StartsWith(BackupDestination) || (BackupDestination.StartsWith(ms.Path)))
					{
						// Cannot backup to folder which contains files selected for backup
						return true;
					}
				}
			}

			return false;
		}


		/// <summary>
		/// Runs after the state has changed, so CheckedItems.Count already reflects this change.
		/// That count decides which panels show and whether a folder can be chosen.
		/// </summary>
		private void lstDevices_ItemChecked(object sender, ItemCheckedEventArgs e)
		{
			if (e.Item.Checked)
			{
				checkedDrive = e.Item.Text;
			}

			if (lstDevices.CheckedItems.Count == 0)
			{
				pnlScanner.Visible = true;
				pnlSelected.Visible = false;
				pnlBackupLocation.Visible = false;
				this.btnChooseFolder.Enabled = false;
			}
			else
			{
				pnlScanner.Visible = false;
				pnlSelected.Visible = true;
				pnlBackupLocation.Visible = true;
				this.btnChooseFolder.Enabled = true;
			}
		}

		private void btnRefresh_Click(object sender, EventArgs e)
		{
			pnlProgress.Visible = true;
			lstDevices.Visible = false;

			try
			{
				if (!bgwDriveLoader.IsBusy)
				{
					// Passing true forces a full logical-drive refresh, which also updates
					// IncompleteDriveList.
					bgwDriveLoader.RunWorkerAsync(true);
				}
			}
			catch (Exception ex)
			{
				UILogProvider.WriteToLog("Cannot start Drive Loader Thread");
				UILogProvider.WriteToLog(ex.Message);
			}
		}

		private void btnChooseFolder_Click(object sender, EventArgs e)
		{
			if (this.lstDevices.CheckedItems.Count == 0)
			{
				MessageBox.Show(this, "You must select a Drive before you can select which folder to backup to.", "Please select a Backup Drive", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			else if (this.lstDevices.CheckedItems.Count == 1)
			{
				ListViewItem lvi = this.lstDevices.CheckedItems[0];

				if (lvi.Tag is LogicalDrive)
				{
					LogicalDrive LogicalDrv = (LogicalDrive)lvi.Tag;

					frmFolderBrowserDialog frm = new frmFolderBrowserDialog(LogicalDrv.DeviceID + "\\", "Drive " + LogicalDrv.DeviceID.Substring(0, 1));
					if (frm.ShowDialog(this) == System.Windows.Forms.DialogResult.OK)
					{
						if (frm.SelectedPath.StartsWith(LogicalDrv.DeviceID))
						{
							// The drive prefix is removed from the chosen path. For example,
							// "E:\Data\Bk" gives "Data\Bk", and choosing "E:\" gives an empty
							// folder.
							this.customFolderPath = frm.SelectedPath.Replace(LogicalDrv.DeviceID + "\\", "").Replace(LogicalDrv.DeviceID + "\\", "");
							this.lblBackupFolderPath.Text = LogicalDrv.DeviceID + ((this.customFolderPath.Length > 0 ? "\\" : "")) + this.customFolderPath + "\\" + ProductBrandManager.ROOT_DEST + "\\";
						}
						else
						{
							MessageBox.Show(this, "You must select a folder within the selected drive.", "The selected folder cannot be used.", MessageBoxButtons.OK, MessageBoxIcon.Warning);
						}
					}

					frm.Dispose();
				}
				else
				{
					String uncPath = lvi.Tag.ToString();
					frmFolderBrowserDialog frm = new frmFolderBrowserDialog(uncPath, uncPath);
					if (frm.ShowDialog(this) == System.Windows.Forms.DialogResult.OK)
					{
						if (frm.SelectedPath.StartsWith(uncPath))
						{
							// Choosing the UNC root itself clears the custom folder. Any other
							// path inside it keeps only the part after "path\".
							if (frm.SelectedPath == uncPath)
							{
								this.customFolderPath = "";
							}
							else
							{
								this.customFolderPath = frm.SelectedPath.Replace(uncPath + "\\", "");
							}
							
							this.lblBackupFolderPath.Text = uncPath + ((this.customFolderPath.Length > 0 ? "\\" : "")) + this.customFolderPath + "\\" + ProductBrandManager.ROOT_DEST + "\\";
						}
						else
						{
							MessageBox.Show(this, "You must select a folder within the selected drive.", "The selected folder cannot be used.", MessageBoxButtons.OK, MessageBoxIcon.Warning);
						}
					}

					frm.Dispose();
				}
			}
		}

		/// <summary>
		/// Does the same as Refresh: a forced scan that clears pnlWarning when it completes without
		/// cancellation.
		/// </summary>
		private void btnLoadAll_Click(object sender, EventArgs e)
		{
			pnlProgress.Visible = true;
			lstDevices.Visible = false;

			try
			{
				if (!bgwDriveLoader.IsBusy)
				{
					bgwDriveLoader.RunWorkerAsync(true);
				}
			}
			catch (Exception ex)
			{
				UILogProvider.WriteToLog("Cannot start Drive Loader Thread");
				UILogProvider.WriteToLog(ex.Message);
			}
		}

		private void btnNetworkPath_Click(object sender, EventArgs e)
		{
			frmAddNetworkPath frm = new frmAddNetworkPath();


			if (frm.ShowDialog(this) == System.Windows.Forms.DialogResult.OK)
			{
				// A path that is already known keeps its first free-space value in uncList, but a
				// list entry is added on every OK.
				if (!uncList.ContainsKey(frm.Path))
				{
					uncList.Add(frm.Path, frm.FreeSpace);
				}

				ListViewItem nLVI = AddUNCPathToDriveList(frm.Path, frm.FreeSpace);
				foreach (ListViewItem l in this.lstDevices.Items)
				{
					l.Checked = false;
				}
				// Checking the new entry raises ItemCheck, which shows the selection panels and
				// takes freespace from uncList.
				nLVI.Checked = true;
			}

			frm.Dispose();
		}

		#endregion

	}
}
