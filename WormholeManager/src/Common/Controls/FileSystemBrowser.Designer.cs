namespace Wormhole.Manager.Common.Controls
{
    partial class FileSystemBrowser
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FileSystemBrowser));
            this.imgIcons = new System.Windows.Forms.ImageList(this.components);
            this.ctxMain = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.backupSpecialFolderNowToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.setAsSpecialFolderToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.removToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.ctxDiv1 = new System.Windows.Forms.ToolStripSeparator();
            this.browseFolderInWindowsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.calculateSizeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.btnOpenFile = new System.Windows.Forms.ToolStripMenuItem();
            this.refreshDriveListToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.chkShow = new System.Windows.Forms.CheckBox();
            this.pnlBottom = new System.Windows.Forms.Panel();
            this.pnlSpecialFolders = new System.Windows.Forms.Panel();
            this.panel2 = new System.Windows.Forms.Panel();
            this.pnlOutlook = new System.Windows.Forms.Panel();
            this.chkOutlookPST = new System.Windows.Forms.CheckBox();
            this.label1 = new System.Windows.Forms.Label();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.bgwLoadDrives = new System.ComponentModel.BackgroundWorker();
            this.trvFileSystem = new SingleClickTreeView();
            this.btnCustomExclude = new LannotoSmallButton();
            this.btnRefresh = new LannotoSmallButton();
            this.btnExclude = new LannotoSmallButton();
            this.ctxMain.SuspendLayout();
            this.pnlBottom.SuspendLayout();
            this.pnlSpecialFolders.SuspendLayout();
            this.pnlOutlook.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // imgIcons
            // 
            this.imgIcons.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imgIcons.ImageStream")));
            this.imgIcons.TransparentColor = System.Drawing.Color.Transparent;
            this.imgIcons.Images.SetKeyName(0, "desktop20.png");
            this.imgIcons.Images.SetKeyName(1, "documents20.png");
            this.imgIcons.Images.SetKeyName(2, "pictures.png");
            this.imgIcons.Images.SetKeyName(3, "music20.png");
            this.imgIcons.Images.SetKeyName(4, "MyComputer20.png");
            this.imgIcons.Images.SetKeyName(5, "folderempty20.png");
            this.imgIcons.Images.SetKeyName(6, "folderempty20.png");
            this.imgIcons.Images.SetKeyName(7, "device20.png");
            this.imgIcons.Images.SetKeyName(8, "document20.png");
            this.imgIcons.Images.SetKeyName(9, "Star20.png");
            this.imgIcons.Images.SetKeyName(10, "profile20.png");
            this.imgIcons.Images.SetKeyName(11, "Networks.png");
            this.imgIcons.Images.SetKeyName(12, "NetworkShare.png");
            // 
            // ctxMain
            // 
            this.ctxMain.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.backupSpecialFolderNowToolStripMenuItem,
            this.setAsSpecialFolderToolStripMenuItem,
            this.removToolStripMenuItem,
            this.ctxDiv1,
            this.browseFolderInWindowsToolStripMenuItem,
            this.calculateSizeToolStripMenuItem,
            this.btnOpenFile,
            this.refreshDriveListToolStripMenuItem});
            this.ctxMain.Name = "ctxMain";
            this.ctxMain.Size = new System.Drawing.Size(221, 164);
            this.ctxMain.Opening += new System.ComponentModel.CancelEventHandler(this.ctxMain_Opening);
            // 
            // backupSpecialFolderNowToolStripMenuItem
            // 
            this.backupSpecialFolderNowToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("backupSpecialFolderNowToolStripMenuItem.Image")));
            this.backupSpecialFolderNowToolStripMenuItem.Name = "backupSpecialFolderNowToolStripMenuItem";
            this.backupSpecialFolderNowToolStripMenuItem.Size = new System.Drawing.Size(220, 22);
            this.backupSpecialFolderNowToolStripMenuItem.Text = "Backup Special Folder Now";
            this.backupSpecialFolderNowToolStripMenuItem.Click += new System.EventHandler(this.backupSpecialFolderNowToolStripMenuItem_Click);
            // 
            // setAsSpecialFolderToolStripMenuItem
            // 
            this.setAsSpecialFolderToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("setAsSpecialFolderToolStripMenuItem.Image")));
            this.setAsSpecialFolderToolStripMenuItem.Name = "setAsSpecialFolderToolStripMenuItem";
            this.setAsSpecialFolderToolStripMenuItem.Size = new System.Drawing.Size(220, 22);
            this.setAsSpecialFolderToolStripMenuItem.Text = "Set as Special Folder";
            this.setAsSpecialFolderToolStripMenuItem.Click += new System.EventHandler(this.setAsSpecialFolderToolStripMenuItem_Click);
            // 
            // removToolStripMenuItem
            // 
            this.removToolStripMenuItem.ForeColor = System.Drawing.Color.Red;
            this.removToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("removToolStripMenuItem.Image")));
            this.removToolStripMenuItem.Name = "removToolStripMenuItem";
            this.removToolStripMenuItem.Size = new System.Drawing.Size(220, 22);
            this.removToolStripMenuItem.Text = "Remove Special Folder";
            this.removToolStripMenuItem.Click += new System.EventHandler(this.removToolStripMenuItem_Click);
            // 
            // ctxDiv1
            // 
            this.ctxDiv1.Name = "ctxDiv1";
            this.ctxDiv1.Size = new System.Drawing.Size(217, 6);
            // 
            // browseFolderInWindowsToolStripMenuItem
            // 
            this.browseFolderInWindowsToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("browseFolderInWindowsToolStripMenuItem.Image")));
            this.browseFolderInWindowsToolStripMenuItem.Name = "browseFolderInWindowsToolStripMenuItem";
            this.browseFolderInWindowsToolStripMenuItem.Size = new System.Drawing.Size(220, 22);
            this.browseFolderInWindowsToolStripMenuItem.Text = "Browse folder in Windows...";
            this.browseFolderInWindowsToolStripMenuItem.Click += new System.EventHandler(this.browseFolderInWindowsToolStripMenuItem_Click);
            // 
            // calculateSizeToolStripMenuItem
            // 
            this.calculateSizeToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("calculateSizeToolStripMenuItem.Image")));
            this.calculateSizeToolStripMenuItem.Name = "calculateSizeToolStripMenuItem";
            this.calculateSizeToolStripMenuItem.Size = new System.Drawing.Size(220, 22);
            this.calculateSizeToolStripMenuItem.Text = "Calculate folder size...";
            this.calculateSizeToolStripMenuItem.Visible = false;
            // 
            // btnOpenFile
            // 
            this.btnOpenFile.Image = ((System.Drawing.Image)(resources.GetObject("btnOpenFile.Image")));
            this.btnOpenFile.Name = "btnOpenFile";
            this.btnOpenFile.Size = new System.Drawing.Size(220, 22);
            this.btnOpenFile.Text = "Open File...";
            this.btnOpenFile.Click += new System.EventHandler(this.browseFolderInWindowsToolStripMenuItem_Click);
            // 
            // refreshDriveListToolStripMenuItem
            // 
            this.refreshDriveListToolStripMenuItem.Name = "refreshDriveListToolStripMenuItem";
            this.refreshDriveListToolStripMenuItem.Size = new System.Drawing.Size(220, 22);
            this.refreshDriveListToolStripMenuItem.Text = "Refresh Drive List";
            this.refreshDriveListToolStripMenuItem.Click += new System.EventHandler(this.refreshDriveListToolStripMenuItem_Click);
            // 
            // chkShow
            // 
            this.chkShow.AutoSize = true;
            this.chkShow.BackColor = System.Drawing.Color.Transparent;
            this.chkShow.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.chkShow.ForeColor = System.Drawing.Color.SteelBlue;
            this.chkShow.Location = new System.Drawing.Point(11, 3);
            this.chkShow.Name = "chkShow";
            this.chkShow.Size = new System.Drawing.Size(77, 17);
            this.chkShow.TabIndex = 0;
            this.chkShow.Text = "Show Files";
            this.chkShow.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.chkShow.UseVisualStyleBackColor = false;
            this.chkShow.CheckedChanged += new System.EventHandler(this.chkShow_CheckedChanged);
            // 
            // pnlBottom
            // 
            this.pnlBottom.BackgroundImage = global::Wormhole.Manager.Properties.Resources.Normal;
            this.pnlBottom.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.pnlBottom.Controls.Add(this.btnCustomExclude);
            this.pnlBottom.Controls.Add(this.btnRefresh);
            this.pnlBottom.Controls.Add(this.btnExclude);
            this.pnlBottom.Controls.Add(this.chkShow);
            this.pnlBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pnlBottom.Location = new System.Drawing.Point(0, 338);
            this.pnlBottom.Name = "pnlBottom";
            this.pnlBottom.Size = new System.Drawing.Size(543, 44);
            this.pnlBottom.TabIndex = 2;
            // 
            // pnlSpecialFolders
            // 
            this.pnlSpecialFolders.BackColor = System.Drawing.Color.White;
            this.pnlSpecialFolders.Controls.Add(this.panel2);
            this.pnlSpecialFolders.Controls.Add(this.pnlOutlook);
            this.pnlSpecialFolders.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlSpecialFolders.Location = new System.Drawing.Point(0, 0);
            this.pnlSpecialFolders.Name = "pnlSpecialFolders";
            this.pnlSpecialFolders.Size = new System.Drawing.Size(543, 33);
            this.pnlSpecialFolders.TabIndex = 3;
            this.pnlSpecialFolders.Visible = false;
            // 
            // panel2
            // 
            this.panel2.BackColor = System.Drawing.Color.Gainsboro;
            this.panel2.Location = new System.Drawing.Point(26, 26);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(500, 2);
            this.panel2.TabIndex = 4;
            // 
            // pnlOutlook
            // 
            this.pnlOutlook.Controls.Add(this.chkOutlookPST);
            this.pnlOutlook.Controls.Add(this.label1);
            this.pnlOutlook.Controls.Add(this.pictureBox1);
            this.pnlOutlook.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlOutlook.Location = new System.Drawing.Point(0, 0);
            this.pnlOutlook.Name = "pnlOutlook";
            this.pnlOutlook.Size = new System.Drawing.Size(543, 24);
            this.pnlOutlook.TabIndex = 3;
            // 
            // chkOutlookPST
            // 
            this.chkOutlookPST.AutoSize = true;
            this.chkOutlookPST.Location = new System.Drawing.Point(26, 7);
            this.chkOutlookPST.Name = "chkOutlookPST";
            this.chkOutlookPST.Size = new System.Drawing.Size(15, 14);
            this.chkOutlookPST.TabIndex = 0;
            this.chkOutlookPST.UseVisualStyleBackColor = true;
            this.chkOutlookPST.CheckedChanged += new System.EventHandler(this.chkOutlookPST_CheckedChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.ForeColor = System.Drawing.Color.Black;
            this.label1.Location = new System.Drawing.Point(61, 7);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(100, 13);
            this.label1.TabIndex = 2;
            this.label1.Text = "Outlook PST Folder";
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new System.Drawing.Point(41, 4);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(20, 20);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.pictureBox1.TabIndex = 1;
            this.pictureBox1.TabStop = false;
            // 
            // bgwLoadDrives
            // 
            this.bgwLoadDrives.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bgwLoadDrives_DoWork);
            this.bgwLoadDrives.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.bgwLoadDrives_RunWorkerCompleted);
            // 
            // trvFileSystem
            // 
            this.trvFileSystem.BackColor = System.Drawing.Color.White;
            this.trvFileSystem.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.trvFileSystem.CheckBoxes = true;
            this.trvFileSystem.ContextMenuStrip = this.ctxMain;
            this.trvFileSystem.Dock = System.Windows.Forms.DockStyle.Fill;
            this.trvFileSystem.DrawMode = System.Windows.Forms.TreeViewDrawMode.OwnerDrawText;
            this.trvFileSystem.FullRowSelect = true;
            this.trvFileSystem.HideSelection = false;
            this.trvFileSystem.HotTracking = true;
            this.trvFileSystem.ImageIndex = 0;
            this.trvFileSystem.ImageList = this.imgIcons;
            this.trvFileSystem.Location = new System.Drawing.Point(0, 33);
            this.trvFileSystem.Name = "trvFileSystem";
            this.trvFileSystem.SelectedImageIndex = 0;
            this.trvFileSystem.Size = new System.Drawing.Size(543, 305);
            this.trvFileSystem.TabIndex = 0;
            this.trvFileSystem.AfterCheck += new System.Windows.Forms.TreeViewEventHandler(this.trvFileSystem_AfterCheck);
            this.trvFileSystem.BeforeExpand += new System.Windows.Forms.TreeViewCancelEventHandler(this.trvFileSystem_BeforeExpand);
            this.trvFileSystem.BeforeCollapse += new System.Windows.Forms.TreeViewCancelEventHandler(this.trvFileSystem_BeforeCollapse);
            this.trvFileSystem.NodeMouseClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.trvFileSystem_NodeMouseClick);
            this.trvFileSystem.BeforeCheck += new System.Windows.Forms.TreeViewCancelEventHandler(this.trvFileSystem_BeforeCheck);
            this.trvFileSystem.AfterExpand += new System.Windows.Forms.TreeViewEventHandler(this.trvFileSystem_AfterExpand);
            // 
            // btnCustomExclude
            // 
            this.btnCustomExclude.BackColor = System.Drawing.Color.Transparent;
            this.btnCustomExclude.Caption = "Custom Exclude...";
            this.btnCustomExclude.CaptionColor = System.Drawing.Color.SteelBlue;
            this.btnCustomExclude.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnCustomExclude.DownColor = System.Drawing.Color.Orange;
            this.btnCustomExclude.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.btnCustomExclude.HasSeparator = false;
            this.btnCustomExclude.HighlightedColor = System.Drawing.Color.Orange;
            this.btnCustomExclude.Icon = ((System.Drawing.Image)(resources.GetObject("btnCustomExclude.Icon")));
            this.btnCustomExclude.Location = new System.Drawing.Point(84, 20);
            this.btnCustomExclude.Margin = new System.Windows.Forms.Padding(2);
            this.btnCustomExclude.Name = "btnCustomExclude";
            this.btnCustomExclude.Size = new System.Drawing.Size(143, 23);
            this.btnCustomExclude.TabIndex = 7;
            this.btnCustomExclude.ButtonClicked += new System.EventHandler(this.btnCustomExclude_ButtonClicked);
            // 
            // btnRefresh
            // 
            this.btnRefresh.BackColor = System.Drawing.Color.Transparent;
            this.btnRefresh.Caption = "Refresh";
            this.btnRefresh.CaptionColor = System.Drawing.Color.SteelBlue;
            this.btnRefresh.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnRefresh.DownColor = System.Drawing.Color.Orange;
            this.btnRefresh.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.btnRefresh.HasSeparator = true;
            this.btnRefresh.HighlightedColor = System.Drawing.Color.Orange;
            this.btnRefresh.Icon = ((System.Drawing.Image)(resources.GetObject("btnRefresh.Icon")));
            this.btnRefresh.Location = new System.Drawing.Point(219, 1);
            this.btnRefresh.Margin = new System.Windows.Forms.Padding(2);
            this.btnRefresh.Name = "btnRefresh";
            this.btnRefresh.Size = new System.Drawing.Size(82, 23);
            this.btnRefresh.TabIndex = 6;
            this.btnRefresh.ButtonClicked += new System.EventHandler(this.lblRefresh_Click);
            // 
            // btnExclude
            // 
            this.btnExclude.BackColor = System.Drawing.Color.Transparent;
            this.btnExclude.Caption = "Exclude by file type...";
            this.btnExclude.CaptionColor = System.Drawing.Color.SteelBlue;
            this.btnExclude.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnExclude.DownColor = System.Drawing.Color.Orange;
            this.btnExclude.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.btnExclude.HasSeparator = true;
            this.btnExclude.HighlightedColor = System.Drawing.Color.Orange;
            this.btnExclude.Icon = ((System.Drawing.Image)(resources.GetObject("btnExclude.Icon")));
            this.btnExclude.Location = new System.Drawing.Point(84, 1);
            this.btnExclude.Margin = new System.Windows.Forms.Padding(2);
            this.btnExclude.Name = "btnExclude";
            this.btnExclude.Size = new System.Drawing.Size(143, 23);
            this.btnExclude.TabIndex = 4;
            this.btnExclude.ButtonClicked += new System.EventHandler(this.btnExclude_Click);
            // 
            // FileSystemBrowser
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.trvFileSystem);
            this.Controls.Add(this.pnlSpecialFolders);
            this.Controls.Add(this.pnlBottom);
            this.Name = "FileSystemBrowser";
            this.Size = new System.Drawing.Size(543, 382);
            this.ctxMain.ResumeLayout(false);
            this.pnlBottom.ResumeLayout(false);
            this.pnlBottom.PerformLayout();
            this.pnlSpecialFolders.ResumeLayout(false);
            this.pnlOutlook.ResumeLayout(false);
            this.pnlOutlook.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private SingleClickTreeView trvFileSystem;
        private System.Windows.Forms.ImageList imgIcons;
        private System.Windows.Forms.ContextMenuStrip ctxMain;
        private System.Windows.Forms.ToolStripMenuItem browseFolderInWindowsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem calculateSizeToolStripMenuItem;
        private System.Windows.Forms.CheckBox chkShow;
        private System.Windows.Forms.ToolStripMenuItem btnOpenFile;
        private System.Windows.Forms.ToolStripMenuItem setAsSpecialFolderToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator ctxDiv1;
        private System.Windows.Forms.ToolStripMenuItem removToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem backupSpecialFolderNowToolStripMenuItem;
        private System.Windows.Forms.Panel pnlBottom;
        private LannotoSmallButton btnExclude;
        private LannotoSmallButton btnRefresh;
        private System.Windows.Forms.Panel pnlSpecialFolders;
        private System.Windows.Forms.CheckBox chkOutlookPST;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Panel pnlOutlook;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Panel panel2;
        private LannotoSmallButton btnCustomExclude;
        private System.ComponentModel.BackgroundWorker bgwLoadDrives;
        private System.Windows.Forms.ToolStripMenuItem refreshDriveListToolStripMenuItem;
    }
}
