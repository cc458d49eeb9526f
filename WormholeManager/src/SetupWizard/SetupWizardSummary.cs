/*
 * Shows the last wizard step, a read-only summary of the plan in BackupModel.BackupPlan: the
 * included folders with their exclusions, the destination path and the schedule in plain words.
 * DisplayControl swaps the wizard buttons for Finish and calls BuildSummaryControls. That method
 * reconciles the lstIncludes rows with the plan's include and exclude lists, sets the destination
 * label and then calls SetFrequencyLabel. Each row keeps its full path in Tag and its kind in
 * ImageIndex, and every later rebuild depends on both. The schedule link opens the advanced
 * settings dialog and refreshes the schedule text once it closes.
 */
using Wormhole.Common;
using static Wormhole.Common.Definitions;
using Wormhole.UICommon;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
namespace Wormhole.Manager.SetupWizard
{
	public class SetupWizardSummary : BaseSetupWizardScreen
	{
		/// <summary>
		/// Schedule handed to the advanced settings dialog. Nothing in this class changes it, and
		/// SetFrequencyLabel reads the plan's modules rather than this field.
		/// </summary>
		private Frequencies frequency = Frequencies.Nightly;

		/// <summary>
		/// Built on 1 January of year 1 so that only the time of day is set: 12:00 here and 22:00
		/// in hour2. Both go unchanged to the advanced settings dialog.
		/// </summary>
		private DateTime hour1 = new DateTime(1, 1, 1, 12, 0, 0);

		private DateTime hour2 = new DateTime(1, 1, 1, 22, 0, 0);

		/// <summary>
		/// Container that owns imageList1. Dispose(bool) disposes it.
		/// </summary>
		private IContainer components;

		private Panel pnlSelected;

		private Label lblDeviceName;

		private PictureBox pictureBox2;

		private Label label1;

		private Label label2;

		private Label lblFrequencyConnector;

		private Panel pnlFrequency;

		private Label lblFrequency;

		private PictureBox pictureBox1;

		private Label lblChangeFrequency;

		private ListView lstIncludes;

		private ColumnHeader columnHeader1;

		private ColumnHeader columnHeader2;

		private ImageList imageList1;

		private Panel pnlOutlookWarning;

		private PictureBox pbAlert;

		private Label lblOutlookWarning;

		/// <summary>
		/// Only creates the controls. The summary content is filled in later by DisplayControl, so
		/// until then the labels show their layout text.
		/// </summary>
		public SetupWizardSummary(frmSetupWizard Wizard) : base(Wizard)
		{
			InitializeComponent();
		}

		private void SetupWizardBackupSourceOptions_SizeCalculated(string Path, string SizeLabel, long Size)
		{
		}

		public override void DisplayControl()
		{
			base.DisplayControl();
			// The summary is the last step, so Next is hidden and Finish is shown instead. Going
			// back stays allowed.
			Wizard.NextButtonVisible = false;
			Wizard.PreviousButtonEnabled = true;
			Wizard.ShowFinishButton(true);
			BuildSummaryControls();
		}

		/// <summary>
		/// Can run more than once on the same instance because it reuses existing rows and applies
		/// only the differences from the plan. The destination comes from Device.DeviceID when a
		/// device is set, and from UncPath otherwise. CustomRootPath must be non-null because its
		/// Length is read.
		/// </summary>
		public void BuildSummaryControls()
		{
			try
			{
				pnlOutlookWarning.Visible = false;
				foreach (XMLModule module in BackupModel.BackupPlan.Modules)
				{
					// The warning appears only when the mailbox folder module keeps snapshots for
					// exactly 31. Any other value, or no such module, leaves the panel hidden.
					if (module.ModuleName == "Outlook PST Folder" && module.Details.TrimSnapshotsTime == 31)
					{
						pnlOutlookWarning.Visible = true;
						break;
					}
				}
			}
			catch (Exception ex)
			{
				// A failure while checking modules is only logged. The rest of the summary is
				// still built, with the warning left hidden.
				UILogProvider.WriteToLog("Cannot display Outlook maintenance warning message EXCEPTION: " + ex.Message);
			}
			lblDeviceName.Text = "";
			if (BackupModel.BackupPlan.Device != null)
			{
				string[] parts = new string[5];
				parts[0] = BackupModel.BackupPlan.Device.DeviceID;
				// The separator is added only for a non-empty custom root. Without it the result
				// would be "device\\\\root" with a doubled slash. Example: "E:" + "" + "\\" +
				// ROOT_DEST gives "E:\\ROOT_DEST".
				parts[1] = ((BackupModel.BackupPlan.CustomRootPath.Length > 0) ? "\\" : "");
				parts[2] = BackupModel.BackupPlan.CustomRootPath;
				parts[3] = "\\";
				parts[4] = ProductBrandManager.ROOT_DEST;
				lblDeviceName.Text = string.Concat(parts);
			}
			else
			{
				string[] parts = new string[5];
				parts[0] = BackupModel.BackupPlan.UncPath;
				parts[1] = ((BackupModel.BackupPlan.CustomRootPath.Length > 0) ? "\\" : "");
				parts[2] = BackupModel.BackupPlan.CustomRootPath;
				parts[3] = "\\";
				parts[4] = ProductBrandManager.ROOT_DEST;
				lblDeviceName.Text = string.Concat(parts);
			}
			// Collects the Tag paths of include rows already on screen, so the loop after this one
			// adds only plan entries that have no row yet.
			List<string> listedPaths = new List<string>();
			foreach (ListViewItem row in lstIncludes.Items)
			{
				if (row.ImageIndex == 0)
				{
					string includePath = row.Tag.ToString();
					listedPaths.Add(includePath);
					if (!BackupModel.BackupPlan.IncludeList.Contains(includePath))
					{
						// Removing an item while enumerating lstIncludes.Items changes the
						// collection under the foreach. The nested loop below also removes items
						// from the collection it is iterating.
						lstIncludes.Items.Remove(row);
						foreach (ListViewItem childRow in lstIncludes.Items)
						{
							string childPath = childRow.Tag.ToString();
							// This is a prefix match on the string. Removing the include C:\Data
							// therefore also removes a row whose path is C:\Data2.
							if (childPath.StartsWith(includePath))
							{
								lstIncludes.Items.Remove(childRow);
							}
						}
					}
				}
			}
			// Includes already shown (image 0) are kept as listed. Only plan entries with no row
			// yet are appended, so calling this again adds no duplicate include rows.
			foreach (string includePath in BackupModel.BackupPlan.IncludeList)
			{
				if (!listedPaths.Contains(includePath))
				{
					// DirectoryInfo.Name is the last path segment, so D:\Users\Photos is shown as
					// "Photos".
					DirectoryInfo includeFolder = new DirectoryInfo(includePath);
					AddInclude(includeFolder.Name, includePath);
				}
			}
			// Exclusions are reconciled after includes so that AddExclude can find the parent
			// include row each exclusion belongs under.
			listedPaths = new List<string>();
			foreach (ListViewItem row in lstIncludes.Items)
			{
				if (row.ImageIndex == 1)
				{
					string excludePath = row.Tag.ToString();
					listedPaths.Add(excludePath);
					// An exclusion that is no longer in the plan loses only its own row. No other
					// rows are removed here.
					if (!BackupModel.BackupPlan.ExcludeList.Contains(excludePath))
					{
						lstIncludes.Items.Remove(row);
					}
				}
			}
			// AddExclude places new exclusions under matching include rows. An exclusion with no
			// matching include gets no row, so it is missing from listedPaths again on the next
			// call and is tried again.
			foreach (string excludePath in BackupModel.BackupPlan.ExcludeList)
			{
				if (!listedPaths.Contains(excludePath))
				{
					DirectoryInfo excludeFolder = new DirectoryInfo(excludePath);
					AddExclude(excludeFolder.Name, excludePath);
				}
			}
			SetFrequencyLabel();
		}

		/// <summary>
		/// Builds the phrase shown after the "every..." label from the plan's modules, not from the
		/// frequency field.
		/// </summary>
		private void SetFrequencyLabel()
		{
			int interval = 1;
			Frequencies planFrequency = default(Frequencies);
			bool firstModule = true;
			bool sameSchedule = true;
			// The first module seeds the reference frequency. Any module that differs in type or
			// interval makes the schedule count as mixed. With no modules, the defaults (1 and the
			// zero enum value) are what gets described.
			foreach (XMLModule module in BackupModel.BackupPlan.Modules)
			{
				if (firstModule)
				{
					interval = module.FrequencyHoursOrMinutes;
					planFrequency = module.Frequency;
					firstModule = false;
				}
				// Every module is compared, the first included. The first always matches itself
				// because it has just set both reference values.
				if (module.FrequencyHoursOrMinutes != interval || module.Frequency != planFrequency)
				{
					sameSchedule = false;
					break;
				}
			}
			if (!sameSchedule)
			{
				lblFrequency.Text = "(You have multiple backup schedules set.  Click Advanced Settings to view them.)";
				return;
			}
			if (planFrequency == Frequencies.Advanced)
			{
				lblFrequency.Text = "(There are custom backup schedules set.  Click Advanced Settings to view them.)";
				return;
			}
			if (planFrequency == Frequencies.UponDrive)
			{
				lblFrequency.Text = "Time I connect my backup drive.";
				return;
			}
			if (planFrequency == Frequencies.Minute)
			{
				// Interval 1 gives "1 minute." and interval 15 gives "15 minutes."
				lblFrequency.Text = string.Format("{0} minute{1}.", interval, (interval == 1) ? "" : "s");
				return;
			}
			if (planFrequency == Frequencies.MinuteAndDrive)
			{
				lblFrequency.Text = string.Format("{0} minute{1} AND each time I connect my backup drive.", interval, (interval == 1) ? "" : "s");
				return;
			}
			if (planFrequency == Frequencies.Hourly)
			{
				// Intervals of 24 hours or more are shown in whole days using integer division.
				// For example, 48 gives "2 days." and 36 gives "1 day.", with the remainder
				// dropped.
				if (interval >= 24)
				{
					int days = interval / 24;
					lblFrequency.Text = string.Format("{0} day{1}.", days, (days == 1) ? "" : "s");
					return;
				}
				lblFrequency.Text = string.Format("{0} hour{1}.", interval, (interval == 1) ? "" : "s");
				return;
			}
			if (planFrequency == Frequencies.HourAndDrive)
			{
				if (interval >= 24)
				{
					int days = interval / 24;
					lblFrequency.Text = string.Format("{0} day{1} AND each time I connect my backup drive.", days, (days == 1) ? "" : "s");
					return;
				}
				lblFrequency.Text = string.Format("{0} hour{1} AND each time I connect my backup drive.", interval, (interval == 1) ? "" : "s");
				return;
			}
			if (planFrequency == Frequencies.Nightly)
			{
				lblFrequency.Text = "night.";
				return;
			}
			// Any enum value not handled above gets the custom-schedule text.
			lblFrequency.Text = "(There are custom backup schedules set.  Click Advanced Settings to view them.)";
		}

		/// <summary>
		/// Appends an include row with image 0 at the end of the list and stores the full path in
		/// Tag so later rebuilds can match the row against the plan.
		/// </summary>
		private void AddInclude(string ModuleName, string FolderPath)
		{
			// A drive root such as "C:\\" has DirectoryInfo.Name "C:\\", so it is shown as "Drive
			// C" using its first character.
			if (ModuleName.EndsWith("\\") && ModuleName.IndexOf(':') > -1)
			{
				ModuleName = "Drive " + ModuleName.Substring(0, 1);
			}
			ListViewItem includeRow = new ListViewItem(ModuleName, 0);
			// Without this, the sub-item's own colours and font would be replaced by the row's
			// style.
			includeRow.UseItemStyleForSubItems = false;
			includeRow.BackColor = System.Drawing.Color.AliceBlue;
			ListViewItem.ListViewSubItem pathSubItem = includeRow.SubItems.Add(FolderPath);
			pathSubItem.ForeColor = System.Drawing.Color.DimGray;
			pathSubItem.Font = new System.Drawing.Font("Tahoma", 7f, System.Drawing.FontStyle.Italic);
			pathSubItem.BackColor = System.Drawing.Color.AliceBlue;
			includeRow.Tag = FolderPath;
			lstIncludes.Items.Add(includeRow);
		}

		private void AddExclude(string ModuleName, string FolderPath)
		{
			// Each inserted row uses image 1, so the ImageIndex check never takes it for an
			// include row.
			foreach (ListViewItem includeRow in lstIncludes.Items)
			{
				if (includeRow.ImageIndex == 0)
				{
					string includePath = includeRow.Tag.ToString();
					// StartsWith is a plain prefix test on the path string, not a folder-boundary
					// test. An exclusion is inserted under every include whose path is a prefix of
					// it, directly after that include row.
					if (FolderPath.StartsWith(includePath))
					{
						ListViewItem excludeRow = new ListViewItem(ModuleName, 1);
						excludeRow.UseItemStyleForSubItems = false;
						// Image index 1 marks an exclusion row and index 0 an include row.
						// BuildSummaryControls tells the two kinds apart by ImageIndex alone.
						excludeRow.IndentCount++;
						excludeRow.ForeColor = System.Drawing.Color.DimGray;
						excludeRow.Font = new System.Drawing.Font("Tahoma", 8f, System.Drawing.FontStyle.Italic);
						ListViewItem.ListViewSubItem pathSubItem = excludeRow.SubItems.Add(FolderPath);
						pathSubItem.ForeColor = System.Drawing.Color.DimGray;
						pathSubItem.Font = new System.Drawing.Font("Tahoma", 7f, System.Drawing.FontStyle.Italic);
						excludeRow.Tag = FolderPath;
						// Inserting at Index + 1 puts each new exclusion directly below its
						// include. Several exclusions under one include therefore end up in the
						// reverse of the order they were added.
						lstIncludes.Items.Insert(includeRow.Index + 1, excludeRow);
					}
				}
			}
		}

		/// <summary>
		/// Returns the backup source screen rather than any later step.
		/// </summary>
		public override BaseSetupWizardScreen GetNextScreen()
		{
			return Wizard.SetupWizardBackupSourceControl;
		}

		private void btnStart_ButtonClicked(object sender, EventArgs e)
		{
			Wizard.Next();
		}

		private void btnCancel_ButtonClicked(object sender, EventArgs e)
		{
			Wizard.Cancel();
		}

		private void lblChangeFrequency_Click(object sender, EventArgs e)
		{
			// The dialog always opens with this screen's own frequency and hours, whatever
			// schedule the plan holds. The label is recomputed afterwards from the plan's modules.
			frmAdvancedSettings dialog = new frmAdvancedSettings(frequency, hour1, hour2);
			// ShowDialog returns only after the dialog closes. Its result is ignored, and the
			// dialog is disposed before the label is refreshed.
			dialog.ShowDialog(this);
			dialog.Dispose();
			SetFrequencyLabel();
		}

		/// <summary>
		/// Disposes the component container, which includes imageList1, before the base control
		/// does its own cleanup.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Lays out the screen with lstIncludes at the top and the destination and schedule panels
		/// below it. The warning panel docks to the bottom and stays hidden until
		/// BuildSummaryControls shows it. imageList1 positions 0 and 1 supply the include and
		/// exclusion icons that the row logic tests through ImageIndex.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new global::System.ComponentModel.Container();
			global::System.ComponentModel.ComponentResourceManager componentResourceManager = new global::System.ComponentModel.ComponentResourceManager(typeof(global::Wormhole.Manager.SetupWizard.SetupWizardSummary));
			this.pnlSelected = new global::System.Windows.Forms.Panel();
			this.lblDeviceName = new global::System.Windows.Forms.Label();
			this.pictureBox2 = new global::System.Windows.Forms.PictureBox();
			this.label1 = new global::System.Windows.Forms.Label();
			this.label2 = new global::System.Windows.Forms.Label();
			this.lblFrequencyConnector = new global::System.Windows.Forms.Label();
			this.pnlFrequency = new global::System.Windows.Forms.Panel();
			this.lblFrequency = new global::System.Windows.Forms.Label();
			this.pictureBox1 = new global::System.Windows.Forms.PictureBox();
			this.lblChangeFrequency = new global::System.Windows.Forms.Label();
			this.lstIncludes = new global::System.Windows.Forms.ListView();
			this.columnHeader1 = new global::System.Windows.Forms.ColumnHeader();
			this.columnHeader2 = new global::System.Windows.Forms.ColumnHeader();
			this.imageList1 = new global::System.Windows.Forms.ImageList(this.components);
			this.pnlOutlookWarning = new global::System.Windows.Forms.Panel();
			this.pbAlert = new global::System.Windows.Forms.PictureBox();
			this.lblOutlookWarning = new global::System.Windows.Forms.Label();
			this.pnlSelected.SuspendLayout();
			((global::System.ComponentModel.ISupportInitialize)this.pictureBox2).BeginInit();
			this.pnlFrequency.SuspendLayout();
			((global::System.ComponentModel.ISupportInitialize)this.pictureBox1).BeginInit();
			this.pnlOutlookWarning.SuspendLayout();
			((global::System.ComponentModel.ISupportInitialize)this.pbAlert).BeginInit();
			base.SuspendLayout();
			this.lblMessage.Location = new global::System.Drawing.Point(3, 421);
			this.lblMessage.Margin = new global::System.Windows.Forms.Padding(4, 0, 4, 0);
			this.lblMessage.Size = new global::System.Drawing.Size(198, 13);
			this.lblMessage.Text = "Below is a summary of your Backup Plan";
			this.pnlSelected.Anchor = (global::System.Windows.Forms.AnchorStyles.Bottom | global::System.Windows.Forms.AnchorStyles.Left | global::System.Windows.Forms.AnchorStyles.Right);
			this.pnlSelected.BackColor = global::System.Drawing.Color.GhostWhite;
			this.pnlSelected.BackgroundImageLayout = global::System.Windows.Forms.ImageLayout.Stretch;
			this.pnlSelected.BorderStyle = global::System.Windows.Forms.BorderStyle.FixedSingle;
			this.pnlSelected.Controls.Add(this.lblDeviceName);
			this.pnlSelected.Controls.Add(this.pictureBox2);
			this.pnlSelected.Location = new global::System.Drawing.Point(40, 246);
			this.pnlSelected.Name = "pnlSelected";
			this.pnlSelected.Size = new global::System.Drawing.Size(712, 50);
			this.pnlSelected.TabIndex = 13;
			this.lblDeviceName.AutoSize = true;
			this.lblDeviceName.BackColor = global::System.Drawing.Color.Transparent;
			this.lblDeviceName.ForeColor = global::System.Drawing.Color.Black;
			this.lblDeviceName.Location = new global::System.Drawing.Point(73, 18);
			this.lblDeviceName.Name = "lblDeviceName";
			this.lblDeviceName.Size = new global::System.Drawing.Size(69, 13);
			this.lblDeviceName.TabIndex = 9;
			this.lblDeviceName.Text = "[Drive Name]";
			this.pictureBox2.BackColor = global::System.Drawing.Color.Transparent;
			this.pictureBox2.BackgroundImage = (global::System.Drawing.Image)componentResourceManager.GetObject("pictureBox2.BackgroundImage");
			this.pictureBox2.BackgroundImageLayout = global::System.Windows.Forms.ImageLayout.Center;
			this.pictureBox2.Location = new global::System.Drawing.Point(3, 3);
			this.pictureBox2.Name = "pictureBox2";
			this.pictureBox2.Size = new global::System.Drawing.Size(57, 39);
			this.pictureBox2.TabIndex = 6;
			this.pictureBox2.TabStop = false;
			this.label1.AutoSize = true;
			this.label1.BackColor = global::System.Drawing.Color.Transparent;
			this.label1.Font = new global::System.Drawing.Font("Microsoft Sans Serif", 14f, global::System.Drawing.FontStyle.Bold, global::System.Drawing.GraphicsUnit.Pixel, 0);
			this.label1.ForeColor = global::System.Drawing.Color.Black;
			this.label1.Location = new global::System.Drawing.Point(37, 19);
			this.label1.Name = "label1";
			this.label1.Size = new global::System.Drawing.Size(141, 17);
			this.label1.TabIndex = 14;
			this.label1.Text = "I want to backup...";
			this.label2.Anchor = (global::System.Windows.Forms.AnchorStyles.Bottom | global::System.Windows.Forms.AnchorStyles.Left | global::System.Windows.Forms.AnchorStyles.Right);
			this.label2.AutoSize = true;
			this.label2.BackColor = global::System.Drawing.Color.Transparent;
			this.label2.Font = new global::System.Drawing.Font("Microsoft Sans Serif", 14f, global::System.Drawing.FontStyle.Bold, global::System.Drawing.GraphicsUnit.Pixel, 0);
			this.label2.ForeColor = global::System.Drawing.Color.Black;
			this.label2.Location = new global::System.Drawing.Point(37, 226);
			this.label2.Name = "label2";
			this.label2.Size = new global::System.Drawing.Size(60, 17);
			this.label2.TabIndex = 15;
			this.label2.Text = "on to...";
			this.lblFrequencyConnector.Anchor = (global::System.Windows.Forms.AnchorStyles.Bottom | global::System.Windows.Forms.AnchorStyles.Left | global::System.Windows.Forms.AnchorStyles.Right);
			this.lblFrequencyConnector.AutoSize = true;
			this.lblFrequencyConnector.BackColor = global::System.Drawing.Color.Transparent;
			this.lblFrequencyConnector.Font = new global::System.Drawing.Font("Microsoft Sans Serif", 14f, global::System.Drawing.FontStyle.Bold, global::System.Drawing.GraphicsUnit.Pixel, 0);
			this.lblFrequencyConnector.ForeColor = global::System.Drawing.Color.Black;
			this.lblFrequencyConnector.Location = new global::System.Drawing.Point(37, 299);
			this.lblFrequencyConnector.Name = "lblFrequencyConnector";
			this.lblFrequencyConnector.Size = new global::System.Drawing.Size(63, 17);
			this.lblFrequencyConnector.TabIndex = 16;
			this.lblFrequencyConnector.Text = "every...";
			this.pnlFrequency.Anchor = (global::System.Windows.Forms.AnchorStyles.Bottom | global::System.Windows.Forms.AnchorStyles.Left | global::System.Windows.Forms.AnchorStyles.Right);
			this.pnlFrequency.BackColor = global::System.Drawing.Color.GhostWhite;
			this.pnlFrequency.BackgroundImageLayout = global::System.Windows.Forms.ImageLayout.Stretch;
			this.pnlFrequency.BorderStyle = global::System.Windows.Forms.BorderStyle.FixedSingle;
			this.pnlFrequency.Controls.Add(this.lblFrequency);
			this.pnlFrequency.Controls.Add(this.pictureBox1);
			this.pnlFrequency.Location = new global::System.Drawing.Point(40, 316);
			this.pnlFrequency.Name = "pnlFrequency";
			this.pnlFrequency.Size = new global::System.Drawing.Size(712, 50);
			this.pnlFrequency.TabIndex = 17;
			this.lblFrequency.AutoSize = true;
			this.lblFrequency.BackColor = global::System.Drawing.Color.Transparent;
			this.lblFrequency.ForeColor = global::System.Drawing.Color.Black;
			this.lblFrequency.Location = new global::System.Drawing.Point(73, 18);
			this.lblFrequency.Name = "lblFrequency";
			this.lblFrequency.Size = new global::System.Drawing.Size(375, 13);
			this.lblFrequency.TabIndex = 7;
			this.lblFrequency.Text = "...hour if there have been changes AND each time I connect by backup drive.";
			this.pictureBox1.BackColor = global::System.Drawing.Color.Transparent;
			this.pictureBox1.BackgroundImage = (global::System.Drawing.Image)componentResourceManager.GetObject("pictureBox1.BackgroundImage");
			this.pictureBox1.BackgroundImageLayout = global::System.Windows.Forms.ImageLayout.Center;
			this.pictureBox1.Location = new global::System.Drawing.Point(3, 3);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new global::System.Drawing.Size(57, 42);
			this.pictureBox1.TabIndex = 6;
			this.pictureBox1.TabStop = false;
			this.lblChangeFrequency.Anchor = (global::System.Windows.Forms.AnchorStyles.Bottom | global::System.Windows.Forms.AnchorStyles.Left);
			this.lblChangeFrequency.AutoSize = true;
			this.lblChangeFrequency.BackColor = global::System.Drawing.Color.Transparent;
			this.lblChangeFrequency.Cursor = global::System.Windows.Forms.Cursors.Hand;
			this.lblChangeFrequency.Font = new global::System.Drawing.Font("Microsoft Sans Serif", 9f, global::System.Drawing.FontStyle.Bold | global::System.Drawing.FontStyle.Underline, global::System.Drawing.GraphicsUnit.Point, 0);
			this.lblChangeFrequency.ForeColor = global::System.Drawing.Color.SteelBlue;
			this.lblChangeFrequency.Location = new global::System.Drawing.Point(37, 370);
			this.lblChangeFrequency.Name = "lblChangeFrequency";
			this.lblChangeFrequency.Size = new global::System.Drawing.Size(182, 15);
			this.lblChangeFrequency.TabIndex = 8;
			this.lblChangeFrequency.Text = "Modify Advanced Settings...";
			this.lblChangeFrequency.Click += new global::System.EventHandler(this.lblChangeFrequency_Click);
			this.lstIncludes.Anchor = (global::System.Windows.Forms.AnchorStyles.Top | global::System.Windows.Forms.AnchorStyles.Bottom | global::System.Windows.Forms.AnchorStyles.Left | global::System.Windows.Forms.AnchorStyles.Right);
			this.lstIncludes.BackColor = global::System.Drawing.Color.White;
			this.lstIncludes.Columns.AddRange(new global::System.Windows.Forms.ColumnHeader[]
			{
				this.columnHeader1,
				this.columnHeader2
			});
			this.lstIncludes.Font = new global::System.Drawing.Font("Tahoma", 12f, global::System.Drawing.FontStyle.Regular, global::System.Drawing.GraphicsUnit.Pixel, 0);
			this.lstIncludes.ForeColor = global::System.Drawing.Color.Black;
			this.lstIncludes.FullRowSelect = true;
			this.lstIncludes.Location = new global::System.Drawing.Point(40, 38);
			this.lstIncludes.MultiSelect = false;
			this.lstIncludes.Name = "lstIncludes";
			this.lstIncludes.Size = new global::System.Drawing.Size(712, 185);
			this.lstIncludes.SmallImageList = this.imageList1;
			this.lstIncludes.TabIndex = 18;
			this.lstIncludes.UseCompatibleStateImageBehavior = false;
			this.lstIncludes.View = global::System.Windows.Forms.View.Details;
			this.columnHeader1.Text = "Folder";
			this.columnHeader1.Width = 161;
			this.columnHeader2.Text = "Folder Path";
			this.columnHeader2.Width = 469;
			this.imageList1.ImageStream = (global::System.Windows.Forms.ImageListStreamer)componentResourceManager.GetObject("imageList1.ImageStream");
			this.imageList1.TransparentColor = global::System.Drawing.Color.Transparent;
			this.imageList1.Images.SetKeyName(0, "Normal24.png");
			this.imageList1.Images.SetKeyName(1, "deleteSmall.png");
			this.imageList1.Images.SetKeyName(2, "Add16.png");
			this.pnlOutlookWarning.Controls.Add(this.pbAlert);
			this.pnlOutlookWarning.Controls.Add(this.lblOutlookWarning);
			this.pnlOutlookWarning.Dock = global::System.Windows.Forms.DockStyle.Bottom;
			this.pnlOutlookWarning.ForeColor = global::System.Drawing.Color.DarkRed;
			this.pnlOutlookWarning.Location = new global::System.Drawing.Point(0, 389);
			this.pnlOutlookWarning.Name = "pnlOutlookWarning";
			this.pnlOutlookWarning.Size = new global::System.Drawing.Size(784, 45);
			this.pnlOutlookWarning.TabIndex = 19;
			this.pnlOutlookWarning.Visible = false;
			this.pbAlert.Image = (global::System.Drawing.Image)componentResourceManager.GetObject("pbAlert.Image");
			this.pbAlert.Location = new global::System.Drawing.Point(13, 1);
			this.pbAlert.Name = "pbAlert";
			this.pbAlert.Size = new global::System.Drawing.Size(22, 27);
			this.pbAlert.SizeMode = global::System.Windows.Forms.PictureBoxSizeMode.CenterImage;
			this.pbAlert.TabIndex = 12;
			this.pbAlert.TabStop = false;
			this.lblOutlookWarning.AutoSize = true;
			this.lblOutlookWarning.BackColor = global::System.Drawing.Color.Transparent;
			this.lblOutlookWarning.Cursor = global::System.Windows.Forms.Cursors.Arrow;
			this.lblOutlookWarning.Font = new global::System.Drawing.Font("Tahoma", 8f, global::System.Drawing.FontStyle.Regular, global::System.Drawing.GraphicsUnit.Point, 0);
			this.lblOutlookWarning.ForeColor = global::System.Drawing.Color.Red;
			this.lblOutlookWarning.Location = new global::System.Drawing.Point(37, 7);
			this.lblOutlookWarning.Name = "lblOutlookWarning";
			this.lblOutlookWarning.Size = new global::System.Drawing.Size(630, 26);
			this.lblOutlookWarning.TabIndex = 13;
			this.lblOutlookWarning.Text = "Your Outlook Backup has been set by default to keep versions which are less than one Month old and discard any older versions.  \r\nYou can change this from the \"Advanced Settings\" above.";
			base.AutoScaleDimensions = new global::System.Drawing.SizeF(6f, 13f);
			base.AutoScaleMode = global::System.Windows.Forms.AutoScaleMode.Font;
			this.AutoScroll = false;
			this.BackColor = global::System.Drawing.Color.White;
			base.Controls.Add(this.pnlOutlookWarning);
			base.Controls.Add(this.lstIncludes);
			base.Controls.Add(this.lblChangeFrequency);
			base.Controls.Add(this.pnlFrequency);
			base.Controls.Add(this.lblFrequencyConnector);
			base.Controls.Add(this.label2);
			base.Controls.Add(this.label1);
			base.Controls.Add(this.pnlSelected);
			base.Margin = new global::System.Windows.Forms.Padding(4);
			base.Name = "SetupWizardSummary";
			base.Size = new global::System.Drawing.Size(784, 434);
			base.Controls.SetChildIndex(this.lblMessage, 0);
			base.Controls.SetChildIndex(this.pnlSelected, 0);
			base.Controls.SetChildIndex(this.label1, 0);
			base.Controls.SetChildIndex(this.label2, 0);
			base.Controls.SetChildIndex(this.lblFrequencyConnector, 0);
			base.Controls.SetChildIndex(this.pnlFrequency, 0);
			base.Controls.SetChildIndex(this.lblChangeFrequency, 0);
			base.Controls.SetChildIndex(this.lstIncludes, 0);
			base.Controls.SetChildIndex(this.pnlOutlookWarning, 0);
			this.pnlSelected.ResumeLayout(false);
			this.pnlSelected.PerformLayout();
			((global::System.ComponentModel.ISupportInitialize)this.pictureBox2).EndInit();
			this.pnlFrequency.ResumeLayout(false);
			this.pnlFrequency.PerformLayout();
			((global::System.ComponentModel.ISupportInitialize)this.pictureBox1).EndInit();
			this.pnlOutlookWarning.ResumeLayout(false);
			this.pnlOutlookWarning.PerformLayout();
			((global::System.ComponentModel.ISupportInitialize)this.pbAlert).EndInit();
			base.ResumeLayout(false);
			base.PerformLayout();
		}
	}
}
