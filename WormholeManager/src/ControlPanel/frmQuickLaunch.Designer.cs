namespace Wormhole.Manager.ControlPanel
{
    partial class frmQuickLaunch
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

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmQuickLaunch));
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.pnlMain = new System.Windows.Forms.Panel();
            this.pnlContainer = new System.Windows.Forms.Panel();
            this.btnBackupNow = new Wormhole.Manager.Common.Controls.LannotoLargeButton();
            this.btnLoadManager = new Wormhole.Manager.Common.Controls.LannotoLargeButton();
            this.btnBrowse = new Wormhole.Manager.Common.Controls.LannotoLargeButton();
            this.lblEvaluation = new System.Windows.Forms.Label();
            this.lblVersion = new System.Windows.Forms.Label();
            this.pnlDevice = new System.Windows.Forms.Panel();
            this.backupDeviceControl1 = new BackupDeviceControl();
            this.pnlProgress = new System.Windows.Forms.Panel();
            this.progressPanelControl1 = new Wormhole.UICommon.ProgressPanelControl();
            this.pnlSearch = new System.Windows.Forms.Panel();
            this.prgSearchProgressBar = new System.Windows.Forms.ProgressBar();
            this.btnStopSearch = new System.Windows.Forms.PictureBox();
            this.label4 = new System.Windows.Forms.Label();
            this.lblSearchNoResults = new System.Windows.Forms.Label();
            this.txtSearch = new System.Windows.Forms.TextBox();
            this.btnSearch = new System.Windows.Forms.PictureBox();
            this.panel2 = new System.Windows.Forms.Panel();
            this.pictureBox4 = new System.Windows.Forms.PictureBox();
            this.label3 = new System.Windows.Forms.Label();
            this.btnClose = new System.Windows.Forms.PictureBox();
            this.tmrPoll = new System.Windows.Forms.Timer(this.components);
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.picMain = new System.Windows.Forms.PictureBox();
            this.bgwSearchThread = new System.ComponentModel.BackgroundWorker();
            this.pnlMain.SuspendLayout();
            this.pnlContainer.SuspendLayout();
            this.pnlDevice.SuspendLayout();
            this.pnlProgress.SuspendLayout();
            this.pnlSearch.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.btnStopSearch)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.btnSearch)).BeginInit();
            this.panel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox4)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.btnClose)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picMain)).BeginInit();
            this.SuspendLayout();
            // 
            // label2
            // 
            this.label2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.label2.AutoSize = true;
            this.label2.BackColor = System.Drawing.Color.Transparent;
            this.label2.Font = new System.Drawing.Font("Tahoma", 10F);
            this.label2.ForeColor = System.Drawing.Color.AliceBlue;
            this.label2.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.label2.Location = new System.Drawing.Point(575, 32);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(55, 17);
            this.label2.TabIndex = 1;
            this.label2.Text = "first run";
            // 
            // label1
            // 
            this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.label1.AutoSize = true;
            this.label1.BackColor = System.Drawing.Color.Transparent;
            this.label1.Font = new System.Drawing.Font("Tahoma", 16F);
            this.label1.ForeColor = System.Drawing.Color.AliceBlue;
            this.label1.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.label1.Location = new System.Drawing.Point(526, 5);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(107, 27);
            this.label1.TabIndex = 0;
            this.label1.Text = "[%Product Name%]";
            // 
            // pnlMain
            // 
            this.pnlMain.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.pnlMain.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pnlMain.Controls.Add(this.pnlContainer);
            this.pnlMain.Controls.Add(this.pnlDevice);
            this.pnlMain.Controls.Add(this.pnlProgress);
            this.pnlMain.Controls.Add(this.pnlSearch);
            this.pnlMain.Controls.Add(this.panel2);
            this.pnlMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlMain.Location = new System.Drawing.Point(0, 0);
            this.pnlMain.Name = "pnlMain";
            this.pnlMain.Size = new System.Drawing.Size(300, 425);
            this.pnlMain.TabIndex = 10;
            // 
            // pnlContainer
            // 
            this.pnlContainer.BackColor = System.Drawing.Color.WhiteSmoke;
            this.pnlContainer.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("pnlContainer.BackgroundImage")));
            this.pnlContainer.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.pnlContainer.Controls.Add(this.btnBackupNow);
            this.pnlContainer.Controls.Add(this.btnLoadManager);
            this.pnlContainer.Controls.Add(this.btnBrowse);
            this.pnlContainer.Controls.Add(this.lblEvaluation);
            this.pnlContainer.Controls.Add(this.lblVersion);
            this.pnlContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlContainer.Location = new System.Drawing.Point(0, 253);
            this.pnlContainer.Name = "pnlContainer";
            this.pnlContainer.Size = new System.Drawing.Size(298, 170);
            this.pnlContainer.TabIndex = 10;
            // 
            // btnBackupNow
            // 
            this.btnBackupNow.BackColor = System.Drawing.Color.Transparent;
            this.btnBackupNow.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("btnBackupNow.BackgroundImage")));
            this.btnBackupNow.Caption = "Backup Now";
            this.btnBackupNow.CaptionColor = System.Drawing.Color.Black;
            this.btnBackupNow.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnBackupNow.DownColor = System.Drawing.Color.SlateGray;
            this.btnBackupNow.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.btnBackupNow.HighlightedColor = System.Drawing.Color.DarkOrange;
            this.btnBackupNow.Icon = global::Wormhole.Manager.Properties.Resources.play38;
            this.btnBackupNow.Location = new System.Drawing.Point(20, 19);
            this.btnBackupNow.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.btnBackupNow.Name = "btnBackupNow";
            this.btnBackupNow.Size = new System.Drawing.Size(258, 45);
            this.btnBackupNow.TabIndex = 28;
            this.btnBackupNow.ButtonClicked += new System.EventHandler(this.btnTakeSnapshot_Click);
            // 
            // btnLoadManager
            // 
            this.btnLoadManager.BackColor = System.Drawing.Color.Transparent;
            this.btnLoadManager.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("btnLoadManager.BackgroundImage")));
            this.btnLoadManager.Caption = "Manage";
            this.btnLoadManager.CaptionColor = System.Drawing.Color.Black;
            this.btnLoadManager.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnLoadManager.DownColor = System.Drawing.Color.SlateGray;
            this.btnLoadManager.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.btnLoadManager.HighlightedColor = System.Drawing.Color.DarkOrange;
            this.btnLoadManager.Icon = global::Wormhole.Manager.Properties.Resources.Manage38;
            this.btnLoadManager.Location = new System.Drawing.Point(20, 95);
            this.btnLoadManager.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.btnLoadManager.Name = "btnLoadManager";
            this.btnLoadManager.Size = new System.Drawing.Size(258, 45);
            this.btnLoadManager.TabIndex = 30;
            this.btnLoadManager.ButtonClicked += new System.EventHandler(this.btnManage_Click);
            // 
            // btnBrowse
            // 
            this.btnBrowse.BackColor = System.Drawing.Color.Transparent;
            this.btnBrowse.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("btnBrowse.BackgroundImage")));
            this.btnBrowse.Caption = "Go BackInTime™ and Restore";
            this.btnBrowse.CaptionColor = System.Drawing.Color.Black;
            this.btnBrowse.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnBrowse.DownColor = System.Drawing.Color.SlateGray;
            this.btnBrowse.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.btnBrowse.HighlightedColor = System.Drawing.Color.DarkOrange;
            this.btnBrowse.Icon = global::Wormhole.Manager.Properties.Resources.restore38;
            this.btnBrowse.Location = new System.Drawing.Point(20, 57);
            this.btnBrowse.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.btnBrowse.Name = "btnBrowse";
            this.btnBrowse.Size = new System.Drawing.Size(258, 45);
            this.btnBrowse.TabIndex = 29;
            this.btnBrowse.ButtonClicked += new System.EventHandler(this.btnBrowseSnapshots_Click);
            // 
            // lblEvaluation
            // 
            this.lblEvaluation.AutoSize = true;
            this.lblEvaluation.BackColor = System.Drawing.Color.Transparent;
            this.lblEvaluation.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.lblEvaluation.ForeColor = System.Drawing.Color.DimGray;
            this.lblEvaluation.Location = new System.Drawing.Point(57, 152);
            this.lblEvaluation.Name = "lblEvaluation";
            this.lblEvaluation.Size = new System.Drawing.Size(213, 13);
            this.lblEvaluation.TabIndex = 10;
            this.lblEvaluation.Text = "This evaluation version will expire in X days.";
            // 
            // lblVersion
            // 
            this.lblVersion.AutoSize = true;
            this.lblVersion.BackColor = System.Drawing.Color.Transparent;
            this.lblVersion.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.lblVersion.ForeColor = System.Drawing.Color.DimGray;
            this.lblVersion.Location = new System.Drawing.Point(10, 153);
            this.lblVersion.Name = "lblVersion";
            this.lblVersion.Size = new System.Drawing.Size(43, 12);
            this.lblVersion.TabIndex = 3;
            this.lblVersion.Text = "[Version]";
            // 
            // pnlDevice
            // 
            this.pnlDevice.BackColor = System.Drawing.Color.White;
            this.pnlDevice.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.pnlDevice.Controls.Add(this.backupDeviceControl1);
            this.pnlDevice.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlDevice.Location = new System.Drawing.Point(0, 163);
            this.pnlDevice.Name = "pnlDevice";
            this.pnlDevice.Size = new System.Drawing.Size(298, 90);
            this.pnlDevice.TabIndex = 1;
            // 
            // backupDeviceControl1
            // 
            this.backupDeviceControl1.BackColor = System.Drawing.Color.Transparent;
            this.backupDeviceControl1.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("backupDeviceControl1.BackgroundImage")));
            this.backupDeviceControl1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.backupDeviceControl1.Connected = false;
            this.backupDeviceControl1.DeviceName = "";
            this.backupDeviceControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.backupDeviceControl1.Location = new System.Drawing.Point(0, 0);
            this.backupDeviceControl1.Name = "backupDeviceControl1";
            this.backupDeviceControl1.Size = new System.Drawing.Size(298, 90);
            this.backupDeviceControl1.TabIndex = 0;
            // 
            // pnlProgress
            // 
            this.pnlProgress.BackColor = System.Drawing.Color.Transparent;
            this.pnlProgress.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("pnlProgress.BackgroundImage")));
            this.pnlProgress.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.pnlProgress.Controls.Add(this.progressPanelControl1);
            this.pnlProgress.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlProgress.Location = new System.Drawing.Point(0, 73);
            this.pnlProgress.Name = "pnlProgress";
            this.pnlProgress.Size = new System.Drawing.Size(298, 90);
            this.pnlProgress.TabIndex = 2;
            // 
            // progressPanelControl1
            // 
            this.progressPanelControl1.AlwaysShow = false;
            this.progressPanelControl1.BackColor = System.Drawing.Color.Transparent;
            this.progressPanelControl1.Cursor = System.Windows.Forms.Cursors.Arrow;
            this.progressPanelControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.progressPanelControl1.Location = new System.Drawing.Point(0, 0);
            this.progressPanelControl1.Name = "progressPanelControl1";
            this.progressPanelControl1.Size = new System.Drawing.Size(298, 90);
            this.progressPanelControl1.TabIndex = 0;
            // 
            // pnlSearch
            // 
            this.pnlSearch.BackColor = System.Drawing.Color.Transparent;
            this.pnlSearch.BackgroundImage = global::Wormhole.Manager.Properties.Resources.Dimmed;
            this.pnlSearch.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.pnlSearch.Controls.Add(this.prgSearchProgressBar);
            this.pnlSearch.Controls.Add(this.btnStopSearch);
            this.pnlSearch.Controls.Add(this.label4);
            this.pnlSearch.Controls.Add(this.lblSearchNoResults);
            this.pnlSearch.Controls.Add(this.txtSearch);
            this.pnlSearch.Controls.Add(this.btnSearch);
            this.pnlSearch.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlSearch.Location = new System.Drawing.Point(0, 37);
            this.pnlSearch.Name = "pnlSearch";
            this.pnlSearch.Size = new System.Drawing.Size(298, 36);
            this.pnlSearch.TabIndex = 31;
            // 
            // prgSearchProgressBar
            // 
            this.prgSearchProgressBar.Location = new System.Drawing.Point(61, 21);
            this.prgSearchProgressBar.MarqueeAnimationSpeed = 25;
            this.prgSearchProgressBar.Name = "prgSearchProgressBar";
            this.prgSearchProgressBar.Size = new System.Drawing.Size(197, 6);
            this.prgSearchProgressBar.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
            this.prgSearchProgressBar.TabIndex = 1;
            this.prgSearchProgressBar.Visible = false;
            // 
            // btnStopSearch
            // 
            this.btnStopSearch.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnStopSearch.BackColor = System.Drawing.Color.Transparent;
            this.btnStopSearch.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("btnStopSearch.BackgroundImage")));
            this.btnStopSearch.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.btnStopSearch.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnStopSearch.Location = new System.Drawing.Point(264, 10);
            this.btnStopSearch.Name = "btnStopSearch";
            this.btnStopSearch.Size = new System.Drawing.Size(21, 16);
            this.btnStopSearch.TabIndex = 27;
            this.btnStopSearch.TabStop = false;
            this.toolTip1.SetToolTip(this.btnStopSearch, "Cancel Search");
            this.btnStopSearch.Visible = false;
            this.btnStopSearch.Click += new System.EventHandler(this.btnStopSearch_Click);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.BackColor = System.Drawing.Color.Transparent;
            this.label4.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.label4.ForeColor = System.Drawing.Color.DimGray;
            this.label4.Location = new System.Drawing.Point(17, 12);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(33, 12);
            this.label4.TabIndex = 27;
            this.label4.Text = "search";
            // 
            // lblSearchNoResults
            // 
            this.lblSearchNoResults.AutoSize = true;
            this.lblSearchNoResults.BackColor = System.Drawing.Color.AliceBlue;
            this.lblSearchNoResults.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.lblSearchNoResults.ForeColor = System.Drawing.Color.DarkGray;
            this.lblSearchNoResults.Location = new System.Drawing.Point(214, 12);
            this.lblSearchNoResults.Name = "lblSearchNoResults";
            this.lblSearchNoResults.Size = new System.Drawing.Size(44, 12);
            this.lblSearchNoResults.TabIndex = 1;
            this.lblSearchNoResults.Text = "0 Results";
            this.lblSearchNoResults.Visible = false;
            // 
            // txtSearch
            // 
            this.txtSearch.BackColor = System.Drawing.Color.AliceBlue;
            this.txtSearch.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtSearch.Location = new System.Drawing.Point(60, 8);
            this.txtSearch.Name = "txtSearch";
            this.txtSearch.Size = new System.Drawing.Size(199, 20);
            this.txtSearch.TabIndex = 25;
            // 
            // btnSearch
            // 
            this.btnSearch.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnSearch.BackColor = System.Drawing.Color.Transparent;
            this.btnSearch.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("btnSearch.BackgroundImage")));
            this.btnSearch.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.btnSearch.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnSearch.Location = new System.Drawing.Point(264, 8);
            this.btnSearch.Name = "btnSearch";
            this.btnSearch.Size = new System.Drawing.Size(21, 20);
            this.btnSearch.TabIndex = 26;
            this.btnSearch.TabStop = false;
            this.toolTip1.SetToolTip(this.btnSearch, "Perform Search");
            this.btnSearch.Click += new System.EventHandler(this.btnSearch_Click);
            // 
            // panel2
            // 
            this.panel2.BackColor = System.Drawing.Color.White;
            this.panel2.BackgroundImage = global::Wormhole.Manager.Properties.Resources.LannotoBanner;
            this.panel2.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.panel2.Controls.Add(this.pictureBox4);
            this.panel2.Controls.Add(this.label3);
            this.panel2.Controls.Add(this.btnClose);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel2.Location = new System.Drawing.Point(0, 0);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(298, 37);
            this.panel2.TabIndex = 9;
            // 
            // pictureBox4
            // 
            this.pictureBox4.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.pictureBox4.BackColor = System.Drawing.Color.Transparent;
            this.pictureBox4.Image = global::Wormhole.Manager.Properties.Resources.ProductLogoPlaceHolder_DarkBackground;
            this.pictureBox4.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.pictureBox4.Location = new System.Drawing.Point(2, 4);
            this.pictureBox4.Name = "pictureBox4";
            this.pictureBox4.Size = new System.Drawing.Size(202, 29);
            this.pictureBox4.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pictureBox4.TabIndex = 7;
            this.pictureBox4.TabStop = false;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.BackColor = System.Drawing.Color.Transparent;
            this.label3.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F);
            this.label3.ForeColor = System.Drawing.Color.DarkGray;
            this.label3.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.label3.Location = new System.Drawing.Point(5, 6);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(146, 20);
            this.label3.TabIndex = 6;
            this.label3.Text = "[%Product Name%]";
            // 
            // btnClose
            // 
            this.btnClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnClose.BackColor = System.Drawing.Color.Transparent;
            this.btnClose.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("btnClose.BackgroundImage")));
            this.btnClose.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.btnClose.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnClose.Location = new System.Drawing.Point(274, 9);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(20, 20);
            this.btnClose.TabIndex = 5;
            this.btnClose.TabStop = false;
            this.toolTip1.SetToolTip(this.btnClose, "Hide");
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // tmrPoll
            // 
            this.tmrPoll.Interval = 10000;
            this.tmrPoll.Tick += new System.EventHandler(this.tmrPoll_Tick);
            // 
            // picMain
            // 
            this.picMain.Location = new System.Drawing.Point(118, 13);
            this.picMain.Name = "picMain";
            this.picMain.Size = new System.Drawing.Size(100, 50);
            this.picMain.TabIndex = 11;
            this.picMain.TabStop = false;
            // 
            // bgwSearchThread
            // 
            this.bgwSearchThread.WorkerReportsProgress = true;
            this.bgwSearchThread.WorkerSupportsCancellation = true;
            this.bgwSearchThread.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bgwSearchThread_DoWork);
            this.bgwSearchThread.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.bgwSearchThread_RunWorkerCompleted);
            this.bgwSearchThread.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.bgwSearchThread_ProgressChanged);
            // 
            // frmQuickLaunch
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.WhiteSmoke;
            this.ClientSize = new System.Drawing.Size(300, 425);
            this.Controls.Add(this.pnlMain);
            this.Controls.Add(this.picMain);
            this.DoubleBuffered = true;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(300, 400);
            this.Name = "frmQuickLaunch";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "[%Product Name%] Quick Launch";
            this.Load += new System.EventHandler(this.frmQuickLaunch_Load);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmControlPanel2_FormClosing);
            this.pnlMain.ResumeLayout(false);
            this.pnlContainer.ResumeLayout(false);
            this.pnlContainer.PerformLayout();
            this.pnlDevice.ResumeLayout(false);
            this.pnlProgress.ResumeLayout(false);
            this.pnlSearch.ResumeLayout(false);
            this.pnlSearch.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.btnStopSearch)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.btnSearch)).EndInit();
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox4)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.btnClose)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picMain)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Panel pnlMain;
        private System.Windows.Forms.Panel pnlDevice;
        private System.Windows.Forms.Panel pnlProgress;
        private BackupDeviceControl backupDeviceControl1;
        private Wormhole.UICommon.ProgressPanelControl progressPanelControl1;
        private System.Windows.Forms.Label lblVersion;
        private System.Windows.Forms.PictureBox picMain;
        private System.Windows.Forms.Panel pnlContainer;
        private System.Windows.Forms.Timer tmrPoll;
        private System.Windows.Forms.PictureBox btnClose;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.PictureBox pictureBox4;
        private System.Windows.Forms.Panel pnlSearch;
        private System.Windows.Forms.Label lblSearchNoResults;
        private System.Windows.Forms.ProgressBar prgSearchProgressBar;
        private System.Windows.Forms.TextBox txtSearch;
        private System.Windows.Forms.PictureBox btnSearch;
        private System.ComponentModel.BackgroundWorker bgwSearchThread;
        private System.Windows.Forms.Label lblEvaluation;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.PictureBox btnStopSearch;
        private Wormhole.Manager.Common.Controls.LannotoLargeButton btnBackupNow;
        private Wormhole.Manager.Common.Controls.LannotoLargeButton btnBrowse;
        private Wormhole.Manager.Common.Controls.LannotoLargeButton btnLoadManager;
    }
}
