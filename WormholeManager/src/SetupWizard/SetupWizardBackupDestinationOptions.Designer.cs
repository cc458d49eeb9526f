namespace Wormhole.Manager.SetupWizard
{
	partial class SetupWizardBackupDestinationOptions
	{
		private System.ComponentModel.IContainer components = null;

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SetupWizardBackupDestinationOptions));
			this.lstDevices = new System.Windows.Forms.ListView();
			this.colTypeName = new System.Windows.Forms.ColumnHeader();
			this.colTypeDescripton = new System.Windows.Forms.ColumnHeader();
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
			this.imageList1 = new System.Windows.Forms.ImageList(this.components);
			this.pnlScanner = new System.Windows.Forms.Panel();
			this.lblExistingDrives = new System.Windows.Forms.Label();
			this.pnlDiv = new System.Windows.Forms.Panel();
			this.label2 = new System.Windows.Forms.Label();
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.label1 = new System.Windows.Forms.Label();
			this.pnlSelected = new System.Windows.Forms.Panel();
			this.lblTotalSize = new System.Windows.Forms.Label();
			this.panel2 = new System.Windows.Forms.Panel();
			this.pictureBox2 = new System.Windows.Forms.PictureBox();
			this.lblDeviceName = new System.Windows.Forms.Label();
			this.label6 = new System.Windows.Forms.Label();
			this.pnlBottom = new System.Windows.Forms.Panel();
			this.panel3 = new System.Windows.Forms.Panel();
			this.btnRefreshList = new System.Windows.Forms.Label();
			this.btnChooseFolder = new System.Windows.Forms.Label();
			this.pnlBackupLocation = new System.Windows.Forms.Panel();
			this.pictureBox5 = new System.Windows.Forms.PictureBox();
			this.lblBackupDestination = new System.Windows.Forms.Label();
			this.lblBackupFolderPath = new System.Windows.Forms.Label();
			this.pnlCalculatingSize = new System.Windows.Forms.Panel();
			this.label3 = new System.Windows.Forms.Label();
			this.progressBar1 = new System.Windows.Forms.ProgressBar();
			this.lstLeft = new System.Windows.Forms.ListView();
			this.colSpace = new System.Windows.Forms.ColumnHeader();
			this.lblUpdating = new System.Windows.Forms.Label();
			this.bgwDriveLoader = new System.ComponentModel.BackgroundWorker();
			this.prgMarquee = new System.Windows.Forms.ProgressBar();
			this.pnlWarning = new System.Windows.Forms.Panel();
			this.pbAlert = new System.Windows.Forms.PictureBox();
			this.btnLoadAll = new System.Windows.Forms.Label();
			this.pnlProgress = new System.Windows.Forms.Panel();
			this.pnlNetworkPath = new System.Windows.Forms.Panel();
			this.btnNetworkPath = new System.Windows.Forms.Button();
			this.pnlScanner.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
			this.pnlSelected.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).BeginInit();
			this.pnlBottom.SuspendLayout();
			this.pnlBackupLocation.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox5)).BeginInit();
			this.pnlCalculatingSize.SuspendLayout();
			this.pnlWarning.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.pbAlert)).BeginInit();
			this.pnlProgress.SuspendLayout();
			this.pnlNetworkPath.SuspendLayout();
			this.SuspendLayout();
			// 
			// lblMessage
			// 
			this.lblMessage.Location = new System.Drawing.Point(3, -42);
			this.lblMessage.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
			this.lblMessage.Size = new System.Drawing.Size(676, 13);
			this.lblMessage.Text = "Please connect your backup device, or check your computer for connected ones.  Your files and folders will be copied to the selected device.";
			// 
			// lstDevices
			// 
			this.lstDevices.BackColor = System.Drawing.Color.White;
			this.lstDevices.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.lstDevices.CheckBoxes = true;
			this.lstDevices.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
			this.colTypeName,
			this.colTypeDescripton,
			this.columnHeader1});
			this.lstDevices.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lstDevices.Font = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
			this.lstDevices.ForeColor = System.Drawing.Color.Black;
			this.lstDevices.FullRowSelect = true;
			this.lstDevices.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
			this.lstDevices.Location = new System.Drawing.Point(110, 208);
			this.lstDevices.Name = "lstDevices";
			this.lstDevices.Size = new System.Drawing.Size(674, 191);
			this.lstDevices.SmallImageList = this.imageList1;
			this.lstDevices.TabIndex = 4;
			this.lstDevices.UseCompatibleStateImageBehavior = false;
			this.lstDevices.View = System.Windows.Forms.View.Details;
			this.lstDevices.ItemChecked += new System.Windows.Forms.ItemCheckedEventHandler(this.lstDevices_ItemChecked);
			this.lstDevices.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.lstDevices_ItemCheck);
			// 
			// colTypeName
			// 
			this.colTypeName.Text = "Backup Device";
			this.colTypeName.Width = 431;
			// 
			// colTypeDescripton
			// 
			this.colTypeDescripton.Text = "Free Space";
			this.colTypeDescripton.Width = 100;
			// 
			// columnHeader1
			// 
			this.columnHeader1.Text = "File System";
			this.columnHeader1.Width = 94;
			// 
			// imageList1
			// 
			this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
			this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
			this.imageList1.Images.SetKeyName(0, "Drive32.png");
			this.imageList1.Images.SetKeyName(1, "Drive32_warning.png");
			this.imageList1.Images.SetKeyName(2, "Drive32_alert.png");
			// 
			// pnlScanner
			// 
			this.pnlScanner.BackColor = System.Drawing.Color.White;
			this.pnlScanner.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
			this.pnlScanner.Controls.Add(this.lblExistingDrives);
			this.pnlScanner.Controls.Add(this.pnlDiv);
			this.pnlScanner.Controls.Add(this.label2);
			this.pnlScanner.Controls.Add(this.pictureBox1);
			this.pnlScanner.Controls.Add(this.label1);
			this.pnlScanner.Dock = System.Windows.Forms.DockStyle.Top;
			this.pnlScanner.Location = new System.Drawing.Point(0, 0);
			this.pnlScanner.Name = "pnlScanner";
			this.pnlScanner.Size = new System.Drawing.Size(784, 104);
			this.pnlScanner.TabIndex = 5;
			// 
			// lblExistingDrives
			// 
			this.lblExistingDrives.AutoSize = true;
			this.lblExistingDrives.BackColor = System.Drawing.Color.Transparent;
			this.lblExistingDrives.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
			this.lblExistingDrives.ForeColor = System.Drawing.Color.DimGray;
			this.lblExistingDrives.Location = new System.Drawing.Point(116, 61);
			this.lblExistingDrives.Name = "lblExistingDrives";
			this.lblExistingDrives.Size = new System.Drawing.Size(0, 14);
			this.lblExistingDrives.TabIndex = 10;
			// 
			// pnlDiv
			// 
			this.pnlDiv.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.pnlDiv.BackColor = System.Drawing.Color.LightGray;
			this.pnlDiv.Location = new System.Drawing.Point(119, 83);
			this.pnlDiv.Name = "pnlDiv";
			this.pnlDiv.Size = new System.Drawing.Size(731, 3);
			this.pnlDiv.TabIndex = 8;
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.BackColor = System.Drawing.Color.Transparent;
			this.label2.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.label2.ForeColor = System.Drawing.Color.DimGray;
			this.label2.Location = new System.Drawing.Point(116, 40);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(323, 14);
			this.label2.TabIndex = 7;
			this.label2.Text = "Connect a drive now or choose one from the list below...";
			// 
			// pictureBox1
			// 
			this.pictureBox1.BackColor = System.Drawing.Color.Transparent;
			this.pictureBox1.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("pictureBox1.BackgroundImage")));
			this.pictureBox1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
			this.pictureBox1.Location = new System.Drawing.Point(24, 9);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size(75, 75);
			this.pictureBox1.TabIndex = 6;
			this.pictureBox1.TabStop = false;
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.BackColor = System.Drawing.Color.Transparent;
			this.label1.Font = new System.Drawing.Font("Tahoma", 16F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel);
			this.label1.ForeColor = System.Drawing.Color.Black;
			this.label1.Location = new System.Drawing.Point(114, 14);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(476, 19);
			this.label1.TabIndex = 1;
			this.label1.Text = "It is recommended that you backup to a removable drive.";
			// 
			// pnlSelected
			// 
			this.pnlSelected.BackColor = System.Drawing.Color.White;
			this.pnlSelected.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
			this.pnlSelected.Controls.Add(this.lblTotalSize);
			this.pnlSelected.Controls.Add(this.panel2);
			this.pnlSelected.Controls.Add(this.pictureBox2);
			this.pnlSelected.Controls.Add(this.lblDeviceName);
			this.pnlSelected.Controls.Add(this.label6);
			this.pnlSelected.Dock = System.Windows.Forms.DockStyle.Top;
			this.pnlSelected.Location = new System.Drawing.Point(0, 104);
			this.pnlSelected.Name = "pnlSelected";
			this.pnlSelected.Size = new System.Drawing.Size(784, 104);
			this.pnlSelected.TabIndex = 7;
			this.pnlSelected.Visible = false;
			// 
			// lblTotalSize
			// 
			this.lblTotalSize.AutoSize = true;
			this.lblTotalSize.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lblTotalSize.ForeColor = System.Drawing.Color.Black;
			this.lblTotalSize.Location = new System.Drawing.Point(116, 45);
			this.lblTotalSize.Name = "lblTotalSize";
			this.lblTotalSize.Size = new System.Drawing.Size(261, 14);
			this.lblTotalSize.TabIndex = 13;
			this.lblTotalSize.Text = "(calculating space required for initial backup...)";
			// 
			// panel2
			// 
			this.panel2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.panel2.BackColor = System.Drawing.Color.LightGray;
			this.panel2.Location = new System.Drawing.Point(119, 83);
			this.panel2.Name = "panel2";
			this.panel2.Size = new System.Drawing.Size(731, 3);
			this.panel2.TabIndex = 12;
			// 
			// pictureBox2
			// 
			this.pictureBox2.BackColor = System.Drawing.Color.Transparent;
			this.pictureBox2.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("pictureBox2.BackgroundImage")));
			this.pictureBox2.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
			this.pictureBox2.Location = new System.Drawing.Point(24, 9);
			this.pictureBox2.Name = "pictureBox2";
			this.pictureBox2.Size = new System.Drawing.Size(75, 75);
			this.pictureBox2.TabIndex = 11;
			this.pictureBox2.TabStop = false;
			// 
			// lblDeviceName
			// 
			this.lblDeviceName.AutoSize = true;
			this.lblDeviceName.BackColor = System.Drawing.Color.Transparent;
			this.lblDeviceName.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel);
			this.lblDeviceName.ForeColor = System.Drawing.Color.Black;
			this.lblDeviceName.Location = new System.Drawing.Point(326, 23);
			this.lblDeviceName.Name = "lblDeviceName";
			this.lblDeviceName.Size = new System.Drawing.Size(85, 14);
			this.lblDeviceName.TabIndex = 9;
			this.lblDeviceName.Text = "[Drive Name]";
			// 
			// label6
			// 
			this.label6.AutoSize = true;
			this.label6.BackColor = System.Drawing.Color.Transparent;
			this.label6.Font = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
			this.label6.ForeColor = System.Drawing.Color.SteelBlue;
			this.label6.Location = new System.Drawing.Point(116, 21);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(204, 17);
			this.label6.TabIndex = 1;
			this.label6.Text = "You have chosen Backup Drive:";
			// 
			// pnlBottom
			// 
			this.pnlBottom.Controls.Add(this.panel3);
			this.pnlBottom.Controls.Add(this.btnRefreshList);
			this.pnlBottom.Controls.Add(this.btnChooseFolder);
			this.pnlBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.pnlBottom.Location = new System.Drawing.Point(0, 455);
			this.pnlBottom.Name = "pnlBottom";
			this.pnlBottom.Size = new System.Drawing.Size(784, 45);
			this.pnlBottom.TabIndex = 9;
			// 
			// panel3
			// 
			this.panel3.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.panel3.BackColor = System.Drawing.Color.LightGray;
			this.panel3.Location = new System.Drawing.Point(119, 3);
			this.panel3.Name = "panel3";
			this.panel3.Size = new System.Drawing.Size(731, 3);
			this.panel3.TabIndex = 9;
			// 
			// btnRefreshList
			// 
			this.btnRefreshList.AutoSize = true;
			this.btnRefreshList.BackColor = System.Drawing.Color.Transparent;
			this.btnRefreshList.Cursor = System.Windows.Forms.Cursors.Hand;
			this.btnRefreshList.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Underline, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.btnRefreshList.ForeColor = System.Drawing.Color.SteelBlue;
			this.btnRefreshList.Location = new System.Drawing.Point(116, 9);
			this.btnRefreshList.Name = "btnRefreshList";
			this.btnRefreshList.Size = new System.Drawing.Size(92, 13);
			this.btnRefreshList.TabIndex = 2;
			this.btnRefreshList.Text = "Refresh Drive List";
			this.btnRefreshList.Click += new System.EventHandler(this.btnRefresh_Click);
			// 
			// btnChooseFolder
			// 
			this.btnChooseFolder.AutoSize = true;
			this.btnChooseFolder.BackColor = System.Drawing.Color.Transparent;
			this.btnChooseFolder.Cursor = System.Windows.Forms.Cursors.Hand;
			this.btnChooseFolder.Enabled = false;
			this.btnChooseFolder.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Underline, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.btnChooseFolder.ForeColor = System.Drawing.Color.SteelBlue;
			this.btnChooseFolder.Location = new System.Drawing.Point(116, 25);
			this.btnChooseFolder.Name = "btnChooseFolder";
			this.btnChooseFolder.Size = new System.Drawing.Size(179, 13);
			this.btnChooseFolder.TabIndex = 3;
			this.btnChooseFolder.Text = "Choose which folder to backup to...";
			this.btnChooseFolder.Click += new System.EventHandler(this.btnChooseFolder_Click);
			// 
			// pnlBackupLocation
			// 
			this.pnlBackupLocation.Controls.Add(this.pictureBox5);
			this.pnlBackupLocation.Controls.Add(this.lblBackupDestination);
			this.pnlBackupLocation.Controls.Add(this.lblBackupFolderPath);
			this.pnlBackupLocation.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.pnlBackupLocation.Location = new System.Drawing.Point(0, 500);
			this.pnlBackupLocation.Name = "pnlBackupLocation";
			this.pnlBackupLocation.Size = new System.Drawing.Size(784, 30);
			this.pnlBackupLocation.TabIndex = 12;
			this.pnlBackupLocation.Visible = false;
			// 
			// pictureBox5
			// 
			this.pictureBox5.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox5.Image")));
			this.pictureBox5.Location = new System.Drawing.Point(94, 2);
			this.pictureBox5.Name = "pictureBox5";
			this.pictureBox5.Size = new System.Drawing.Size(22, 28);
			this.pictureBox5.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
			this.pictureBox5.TabIndex = 11;
			this.pictureBox5.TabStop = false;
			// 
			// lblBackupDestination
			// 
			this.lblBackupDestination.AutoSize = true;
			this.lblBackupDestination.BackColor = System.Drawing.Color.Transparent;
			this.lblBackupDestination.Font = new System.Drawing.Font("Tahoma", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
			this.lblBackupDestination.ForeColor = System.Drawing.Color.DimGray;
			this.lblBackupDestination.Location = new System.Drawing.Point(116, 8);
			this.lblBackupDestination.Name = "lblBackupDestination";
			this.lblBackupDestination.Size = new System.Drawing.Size(142, 13);
			this.lblBackupDestination.TabIndex = 8;
			this.lblBackupDestination.Text = "Your backup location will be:";
			// 
			// lblBackupFolderPath
			// 
			this.lblBackupFolderPath.AutoSize = true;
			this.lblBackupFolderPath.BackColor = System.Drawing.Color.Transparent;
			this.lblBackupFolderPath.Cursor = System.Windows.Forms.Cursors.Hand;
			this.lblBackupFolderPath.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
			this.lblBackupFolderPath.ForeColor = System.Drawing.Color.Black;
			this.lblBackupFolderPath.Location = new System.Drawing.Point(264, 7);
			this.lblBackupFolderPath.Name = "lblBackupFolderPath";
			this.lblBackupFolderPath.Size = new System.Drawing.Size(135, 14);
			this.lblBackupFolderPath.TabIndex = 10;
			this.lblBackupFolderPath.Text = "[Backup Folder Path]";
			this.lblBackupFolderPath.Click += new System.EventHandler(this.btnChooseFolder_Click);
			// 
			// pnlCalculatingSize
			// 
			this.pnlCalculatingSize.Controls.Add(this.label3);
			this.pnlCalculatingSize.Controls.Add(this.progressBar1);
			this.pnlCalculatingSize.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.pnlCalculatingSize.Location = new System.Drawing.Point(0, 530);
			this.pnlCalculatingSize.Name = "pnlCalculatingSize";
			this.pnlCalculatingSize.Size = new System.Drawing.Size(784, 22);
			this.pnlCalculatingSize.TabIndex = 17;
			this.pnlCalculatingSize.Visible = false;
			// 
			// label3
			// 
			this.label3.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.label3.AutoSize = true;
			this.label3.BackColor = System.Drawing.Color.Transparent;
			this.label3.Font = new System.Drawing.Font("Tahoma", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
			this.label3.ForeColor = System.Drawing.Color.DimGray;
			this.label3.Location = new System.Drawing.Point(594, 4);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(122, 13);
			this.label3.TabIndex = 17;
			this.label3.Text = "Calculating Backup Size:";
			// 
			// progressBar1
			// 
			this.progressBar1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.progressBar1.Location = new System.Drawing.Point(717, 4);
			this.progressBar1.MarqueeAnimationSpeed = 25;
			this.progressBar1.Name = "progressBar1";
			this.progressBar1.Size = new System.Drawing.Size(64, 15);
			this.progressBar1.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
			this.progressBar1.TabIndex = 16;
			// 
			// lstLeft
			// 
			this.lstLeft.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.lstLeft.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
			this.colSpace});
			this.lstLeft.Dock = System.Windows.Forms.DockStyle.Left;
			this.lstLeft.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
			this.lstLeft.Location = new System.Drawing.Point(0, 208);
			this.lstLeft.Name = "lstLeft";
			this.lstLeft.Scrollable = false;
			this.lstLeft.Size = new System.Drawing.Size(110, 226);
			this.lstLeft.TabIndex = 10;
			this.lstLeft.UseCompatibleStateImageBehavior = false;
			this.lstLeft.View = System.Windows.Forms.View.Details;
			// 
			// colSpace
			// 
			this.colSpace.Text = "";
			// 
			// lblUpdating
			// 
			this.lblUpdating.AutoSize = true;
			this.lblUpdating.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lblUpdating.ForeColor = System.Drawing.Color.DimGray;
			this.lblUpdating.Location = new System.Drawing.Point(6, 6);
			this.lblUpdating.Name = "lblUpdating";
			this.lblUpdating.Size = new System.Drawing.Size(359, 14);
			this.lblUpdating.TabIndex = 14;
			this.lblUpdating.Text = "Scanning for connected Drives...  (this may take a few minutes)";
			// 
			// bgwDriveLoader
			// 
			this.bgwDriveLoader.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bgwDriveLoader_DoWork);
			this.bgwDriveLoader.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.bgwDriveLoader_RunWorkerCompleted);
			// 
			// prgMarquee
			// 
			this.prgMarquee.Location = new System.Drawing.Point(8, 24);
			this.prgMarquee.MarqueeAnimationSpeed = 25;
			this.prgMarquee.Name = "prgMarquee";
			this.prgMarquee.Size = new System.Drawing.Size(157, 15);
			this.prgMarquee.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
			this.prgMarquee.TabIndex = 15;
			// 
			// pnlWarning
			// 
			this.pnlWarning.Controls.Add(this.pbAlert);
			this.pnlWarning.Controls.Add(this.btnLoadAll);
			this.pnlWarning.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.pnlWarning.ForeColor = System.Drawing.Color.DarkRed;
			this.pnlWarning.Location = new System.Drawing.Point(0, 434);
			this.pnlWarning.Name = "pnlWarning";
			this.pnlWarning.Size = new System.Drawing.Size(784, 21);
			this.pnlWarning.TabIndex = 15;
			this.pnlWarning.Visible = false;
			// 
			// pbAlert
			// 
			this.pbAlert.Image = ((System.Drawing.Image)(resources.GetObject("pbAlert.Image")));
			this.pbAlert.Location = new System.Drawing.Point(92, -3);
			this.pbAlert.Name = "pbAlert";
			this.pbAlert.Size = new System.Drawing.Size(22, 27);
			this.pbAlert.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
			this.pbAlert.TabIndex = 12;
			this.pbAlert.TabStop = false;
			// 
			// btnLoadAll
			// 
			this.btnLoadAll.AutoSize = true;
			this.btnLoadAll.BackColor = System.Drawing.Color.Transparent;
			this.btnLoadAll.Cursor = System.Windows.Forms.Cursors.Hand;
			this.btnLoadAll.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Underline, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.btnLoadAll.ForeColor = System.Drawing.Color.Red;
			this.btnLoadAll.Location = new System.Drawing.Point(116, 3);
			this.btnLoadAll.Name = "btnLoadAll";
			this.btnLoadAll.Size = new System.Drawing.Size(444, 13);
			this.btnLoadAll.TabIndex = 13;
			this.btnLoadAll.Text = "The above list is incomplete... Click here to scan for all drives (this may take a few minutes)";
			this.btnLoadAll.Click += new System.EventHandler(this.btnLoadAll_Click);
			// 
			// pnlProgress
			// 
			this.pnlProgress.Controls.Add(this.prgMarquee);
			this.pnlProgress.Controls.Add(this.lblUpdating);
			this.pnlProgress.Dock = System.Windows.Forms.DockStyle.Top;
			this.pnlProgress.Location = new System.Drawing.Point(110, 208);
			this.pnlProgress.Name = "pnlProgress";
			this.pnlProgress.Size = new System.Drawing.Size(674, 45);
			this.pnlProgress.TabIndex = 16;
			this.pnlProgress.Visible = false;
			// 
			// pnlNetworkPath
			// 
			this.pnlNetworkPath.Controls.Add(this.btnNetworkPath);
			this.pnlNetworkPath.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.pnlNetworkPath.ForeColor = System.Drawing.Color.Black;
			this.pnlNetworkPath.Location = new System.Drawing.Point(110, 399);
			this.pnlNetworkPath.Name = "pnlNetworkPath";
			this.pnlNetworkPath.Size = new System.Drawing.Size(674, 35);
			this.pnlNetworkPath.TabIndex = 17;
			// 
			// btnNetworkPath
			// 
			this.btnNetworkPath.Location = new System.Drawing.Point(9, 6);
			this.btnNetworkPath.Name = "btnNetworkPath";
			this.btnNetworkPath.Size = new System.Drawing.Size(201, 23);
			this.btnNetworkPath.TabIndex = 0;
			this.btnNetworkPath.Text = "Back up to network path (UNC path)...";
			this.btnNetworkPath.UseVisualStyleBackColor = true;
			this.btnNetworkPath.Click += new System.EventHandler(this.btnNetworkPath_Click);
			// 
			// SetupWizardBackupDestinationOptions
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.AutoScroll = false;
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.pnlProgress);
			this.Controls.Add(this.lstDevices);
			this.Controls.Add(this.pnlNetworkPath);
			this.Controls.Add(this.lstLeft);
			this.Controls.Add(this.pnlSelected);
			this.Controls.Add(this.pnlScanner);
			this.Controls.Add(this.pnlWarning);
			this.Controls.Add(this.pnlBottom);
			this.Controls.Add(this.pnlBackupLocation);
			this.Controls.Add(this.pnlCalculatingSize);
			this.Margin = new System.Windows.Forms.Padding(4);
			this.Name = "SetupWizardBackupDestinationOptions";
			this.Size = new System.Drawing.Size(784, 552);
			this.Load += new System.EventHandler(this.SetupWizardBackupDestinationOptions_Load);
			this.Controls.SetChildIndex(this.pnlCalculatingSize, 0);
			this.Controls.SetChildIndex(this.pnlBackupLocation, 0);
			this.Controls.SetChildIndex(this.pnlBottom, 0);
			this.Controls.SetChildIndex(this.pnlWarning, 0);
			this.Controls.SetChildIndex(this.pnlScanner, 0);
			this.Controls.SetChildIndex(this.pnlSelected, 0);
			this.Controls.SetChildIndex(this.lstLeft, 0);
			this.Controls.SetChildIndex(this.pnlNetworkPath, 0);
			this.Controls.SetChildIndex(this.lblMessage, 0);
			this.Controls.SetChildIndex(this.lstDevices, 0);
			this.Controls.SetChildIndex(this.pnlProgress, 0);
			this.pnlScanner.ResumeLayout(false);
			this.pnlScanner.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
			this.pnlSelected.ResumeLayout(false);
			this.pnlSelected.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).EndInit();
			this.pnlBottom.ResumeLayout(false);
			this.pnlBottom.PerformLayout();
			this.pnlBackupLocation.ResumeLayout(false);
			this.pnlBackupLocation.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox5)).EndInit();
			this.pnlCalculatingSize.ResumeLayout(false);
			this.pnlCalculatingSize.PerformLayout();
			this.pnlWarning.ResumeLayout(false);
			this.pnlWarning.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.pbAlert)).EndInit();
			this.pnlProgress.ResumeLayout(false);
			this.pnlProgress.PerformLayout();
			this.pnlNetworkPath.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		private System.Windows.Forms.ListView lstDevices;
		private System.Windows.Forms.ColumnHeader colTypeName;
		private System.Windows.Forms.ColumnHeader colTypeDescripton;
		private System.Windows.Forms.ImageList imageList1;
		private System.Windows.Forms.Panel pnlScanner;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Panel pnlSelected;
		private System.Windows.Forms.Label lblDeviceName;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.PictureBox pictureBox1;
		private System.Windows.Forms.ColumnHeader columnHeader1;
		private System.Windows.Forms.PictureBox pictureBox2;
		private System.Windows.Forms.Panel pnlBottom;
		private System.Windows.Forms.Label btnRefreshList;
		private System.Windows.Forms.ListView lstLeft;
		private System.Windows.Forms.ColumnHeader colSpace;
		private System.Windows.Forms.Panel pnlDiv;
		private System.Windows.Forms.Panel panel2;
		private System.Windows.Forms.Label lblTotalSize;
		private System.Windows.Forms.Label btnChooseFolder;
		private System.Windows.Forms.PictureBox pictureBox5;
		private System.Windows.Forms.Label lblBackupFolderPath;
		private System.Windows.Forms.Panel panel3;
		private System.Windows.Forms.Label lblBackupDestination;
		private System.Windows.Forms.Panel pnlBackupLocation;
		private System.Windows.Forms.Label lblUpdating;
		private System.ComponentModel.BackgroundWorker bgwDriveLoader;
		private System.Windows.Forms.ProgressBar prgMarquee;
		private System.Windows.Forms.Panel pnlWarning;
		private System.Windows.Forms.PictureBox pbAlert;
		private System.Windows.Forms.Label btnLoadAll;
		private System.Windows.Forms.Panel pnlProgress;
		private System.Windows.Forms.Panel pnlNetworkPath;
		private System.Windows.Forms.Button btnNetworkPath;
		private System.Windows.Forms.Panel pnlCalculatingSize;
		private System.Windows.Forms.ProgressBar progressBar1;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label lblExistingDrives;
	}
}
