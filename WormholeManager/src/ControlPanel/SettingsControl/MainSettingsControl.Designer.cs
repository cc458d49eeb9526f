namespace Wormhole.Manager.ControlPanel.SettingsControl
{
    partial class MainSettingsControl
    {
        private System.ComponentModel.IContainer components = null;

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainSettingsControl));
            System.Windows.Forms.ListViewItem listViewItem1 = new System.Windows.Forms.ListViewItem("Documents", 0);
            System.Windows.Forms.ListViewItem listViewItem2 = new System.Windows.Forms.ListViewItem("Outlook", 0);
            System.Windows.Forms.ListViewItem listViewItem3 = new System.Windows.Forms.ListViewItem("Photos", 0);
            System.Windows.Forms.ListViewItem listViewItem4 = new System.Windows.Forms.ListViewItem("All Other Folders", 0);
            this.pnlMain = new System.Windows.Forms.Panel();
            this.moduleSettingsControl1 = new ModuleSettingsControl();
            this.tlsMain = new System.Windows.Forms.Panel();
            this.btnSave = new Wormhole.Manager.Common.Controls.LannotoLargeButton2();
            this.pnlSep2 = new System.Windows.Forms.Panel();
            this.pnlDiv = new System.Windows.Forms.Panel();
            this.btnCancel = new Wormhole.Manager.Common.Controls.LannotoLargeButton2();
            this.splMain = new System.Windows.Forms.SplitContainer();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.label3 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.lstModules = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.pnlGeneral = new System.Windows.Forms.Panel();
            this.lblModule = new System.Windows.Forms.Label();
            this.panel2 = new System.Windows.Forms.Panel();
            this.label4 = new System.Windows.Forms.Label();
            this.chkCh1 = new System.Windows.Forms.CheckBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.chkCompletedNotifications = new System.Windows.Forms.CheckBox();
            this.lblTitlePart = new System.Windows.Forms.Label();
            this.pnlMain.SuspendLayout();
            this.tlsMain.SuspendLayout();
            this.splMain.Panel1.SuspendLayout();
            this.splMain.Panel2.SuspendLayout();
            this.splMain.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.pnlGeneral.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlMain
            // 
            this.pnlMain.Controls.Add(this.moduleSettingsControl1);
            this.pnlMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlMain.Location = new System.Drawing.Point(134, 128);
            this.pnlMain.Name = "pnlMain";
            this.pnlMain.Size = new System.Drawing.Size(551, 280);
            this.pnlMain.TabIndex = 20;
            // 
            // moduleSettingsControl1
            // 
            this.moduleSettingsControl1.ActiveTabIndex = 0;
            this.moduleSettingsControl1.BackColor = System.Drawing.Color.Transparent;
            this.moduleSettingsControl1.Closed = true;
            this.moduleSettingsControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.moduleSettingsControl1.Location = new System.Drawing.Point(0, 0);
            this.moduleSettingsControl1.Name = "moduleSettingsControl1";
            this.moduleSettingsControl1.Size = new System.Drawing.Size(551, 280);
            this.moduleSettingsControl1.TabIndex = 0;
            this.moduleSettingsControl1.XMLModule = null;
            // 
            // tlsMain
            // 
            this.tlsMain.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("tlsMain.BackgroundImage")));
            this.tlsMain.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.tlsMain.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.tlsMain.Controls.Add(this.btnSave);
            this.tlsMain.Controls.Add(this.pnlSep2);
            this.tlsMain.Controls.Add(this.pnlDiv);
            this.tlsMain.Controls.Add(this.btnCancel);
            this.tlsMain.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.tlsMain.Location = new System.Drawing.Point(0, 408);
            this.tlsMain.Name = "tlsMain";
            this.tlsMain.Size = new System.Drawing.Size(685, 50);
            this.tlsMain.TabIndex = 31;
            // 
            // btnSave
            // 
            this.btnSave.BackColor = System.Drawing.Color.Transparent;
            this.btnSave.Caption = "Save";
            this.btnSave.CaptionColor = System.Drawing.Color.SteelBlue;
            this.btnSave.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnSave.Dock = System.Windows.Forms.DockStyle.Right;
            this.btnSave.DownColor = System.Drawing.Color.Orange;
            this.btnSave.Enabled = false;
            this.btnSave.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.btnSave.HighlightedColor = System.Drawing.Color.Gold;
            this.btnSave.Icon = ((System.Drawing.Image)(resources.GetObject("btnSave.Icon")));
            this.btnSave.Location = new System.Drawing.Point(463, 0);
            this.btnSave.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(99, 48);
            this.btnSave.TabIndex = 0;
            this.btnSave.ButtonClicked += new System.EventHandler(this.btnSave_Click);
            // 
            // pnlSep2
            // 
            this.pnlSep2.BackColor = System.Drawing.Color.Transparent;
            this.pnlSep2.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("pnlSep2.BackgroundImage")));
            this.pnlSep2.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.pnlSep2.Dock = System.Windows.Forms.DockStyle.Right;
            this.pnlSep2.Location = new System.Drawing.Point(562, 0);
            this.pnlSep2.Name = "pnlSep2";
            this.pnlSep2.Size = new System.Drawing.Size(11, 48);
            this.pnlSep2.TabIndex = 32;
            // 
            // pnlDiv
            // 
            this.pnlDiv.BackColor = System.Drawing.Color.Transparent;
            this.pnlDiv.Dock = System.Windows.Forms.DockStyle.Left;
            this.pnlDiv.Location = new System.Drawing.Point(0, 0);
            this.pnlDiv.Name = "pnlDiv";
            this.pnlDiv.Size = new System.Drawing.Size(10, 48);
            this.pnlDiv.TabIndex = 29;
            // 
            // btnCancel
            // 
            this.btnCancel.BackColor = System.Drawing.Color.Transparent;
            this.btnCancel.Caption = "Cancel";
            this.btnCancel.CaptionColor = System.Drawing.Color.SteelBlue;
            this.btnCancel.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnCancel.Dock = System.Windows.Forms.DockStyle.Right;
            this.btnCancel.DownColor = System.Drawing.Color.Orange;
            this.btnCancel.Enabled = false;
            this.btnCancel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.btnCancel.HighlightedColor = System.Drawing.Color.Gold;
            this.btnCancel.Icon = ((System.Drawing.Image)(resources.GetObject("btnCancel.Icon")));
            this.btnCancel.Location = new System.Drawing.Point(573, 0);
            this.btnCancel.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(110, 48);
            this.btnCancel.TabIndex = 1;
            this.btnCancel.ButtonClicked += new System.EventHandler(this.btnCancel_Click);
            // 
            // splMain
            // 
            this.splMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splMain.Location = new System.Drawing.Point(0, 0);
            this.splMain.Name = "splMain";
            this.splMain.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splMain.Panel1
            // 
            this.splMain.Panel1.Controls.Add(this.pictureBox1);
            this.splMain.Panel1.Controls.Add(this.label3);
            this.splMain.Panel1.Controls.Add(this.label2);
            this.splMain.Panel1Collapsed = true;
            // 
            // splMain.Panel2
            // 
            this.splMain.Panel2.AutoScroll = true;
            this.splMain.Panel2.Controls.Add(this.pnlMain);
            this.splMain.Panel2.Controls.Add(this.lstModules);
            this.splMain.Panel2.Controls.Add(this.pnlGeneral);
            this.splMain.Size = new System.Drawing.Size(685, 408);
            this.splMain.SplitterDistance = 96;
            this.splMain.TabIndex = 32;
            // 
            // pictureBox1
            // 
            this.pictureBox1.Cursor = System.Windows.Forms.Cursors.Hand;
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new System.Drawing.Point(24, 22);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(28, 34);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pictureBox1.TabIndex = 47;
            this.pictureBox1.TabStop = false;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label3.ForeColor = System.Drawing.Color.DimGray;
            this.label3.Location = new System.Drawing.Point(54, 46);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(486, 30);
            this.label3.TabIndex = 5;
            this.label3.Text = "Please select one or more backup folders before setting their advanced settings.  \r\nYou may select your backup folders from the tree view on the left hand side of the screen.";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel);
            this.label2.ForeColor = System.Drawing.Color.Black;
            this.label2.Location = new System.Drawing.Point(54, 25);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(321, 15);
            this.label2.TabIndex = 4;
            this.label2.Text = "You have not yet selected any folders to backup.  ";
            // 
            // lstModules
            // 
            this.lstModules.BackColor = System.Drawing.Color.White;
            this.lstModules.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.lstModules.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1});
            this.lstModules.Dock = System.Windows.Forms.DockStyle.Left;
            this.lstModules.ForeColor = System.Drawing.Color.SteelBlue;
            this.lstModules.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.lstModules.Items.AddRange(new System.Windows.Forms.ListViewItem[] {
            listViewItem1,
            listViewItem2,
            listViewItem3,
            listViewItem4});
            this.lstModules.Location = new System.Drawing.Point(0, 128);
            this.lstModules.MultiSelect = false;
            this.lstModules.Name = "lstModules";
            this.lstModules.Size = new System.Drawing.Size(134, 280);
            this.lstModules.SmallImageList = this.imageList1;
            this.lstModules.TabIndex = 0;
            this.lstModules.UseCompatibleStateImageBehavior = false;
            this.lstModules.View = System.Windows.Forms.View.Details;
            this.lstModules.ItemSelectionChanged += new System.Windows.Forms.ListViewItemSelectionChangedEventHandler(this.lstModules_ItemSelectionChanged);
            this.lstModules.Click += new System.EventHandler(this.lstModules_Click);
            // 
            // columnHeader1
            // 
            this.columnHeader1.Width = 114;
            // 
            // imageList1
            // 
            this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList1.Images.SetKeyName(0, "Normal24.png");
            // 
            // pnlGeneral
            // 
            this.pnlGeneral.Controls.Add(this.lblModule);
            this.pnlGeneral.Controls.Add(this.panel2);
            this.pnlGeneral.Controls.Add(this.label4);
            this.pnlGeneral.Controls.Add(this.chkCh1);
            this.pnlGeneral.Controls.Add(this.panel1);
            this.pnlGeneral.Controls.Add(this.chkCompletedNotifications);
            this.pnlGeneral.Controls.Add(this.lblTitlePart);
            this.pnlGeneral.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlGeneral.Location = new System.Drawing.Point(0, 0);
            this.pnlGeneral.Name = "pnlGeneral";
            this.pnlGeneral.Size = new System.Drawing.Size(685, 128);
            this.pnlGeneral.TabIndex = 45;
            // 
            // lblModule
            // 
            this.lblModule.AutoSize = true;
            this.lblModule.Cursor = System.Windows.Forms.Cursors.Arrow;
            this.lblModule.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.lblModule.ForeColor = System.Drawing.Color.SteelBlue;
            this.lblModule.Location = new System.Drawing.Point(141, 98);
            this.lblModule.Name = "lblModule";
            this.lblModule.Size = new System.Drawing.Size(0, 15);
            this.lblModule.TabIndex = 50;
            // 
            // panel2
            // 
            this.panel2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panel2.BackColor = System.Drawing.Color.Gainsboro;
            this.panel2.Location = new System.Drawing.Point(11, 116);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(665, 2);
            this.panel2.TabIndex = 49;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Cursor = System.Windows.Forms.Cursors.Hand;
            this.label4.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.label4.ForeColor = System.Drawing.Color.Black;
            this.label4.Location = new System.Drawing.Point(11, 98);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(103, 15);
            this.label4.TabIndex = 48;
            this.label4.Text = "Backup Settings:";
            // 
            // chkCh1
            // 
            this.chkCh1.AutoSize = true;
            this.chkCh1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.chkCh1.Location = new System.Drawing.Point(14, 59);
            this.chkCh1.Name = "chkCh1";
            this.chkCh1.Size = new System.Drawing.Size(473, 17);
            this.chkCh1.TabIndex = 1;
            this.chkCh1.Text = "Help improve [%Product Name%] by automatically sending error reports to [%Company Name%].";
            this.chkCh1.UseVisualStyleBackColor = true;
            this.chkCh1.CheckedChanged += new System.EventHandler(this.ctrl_PropertyChanged);
            // 
            // panel1
            // 
            this.panel1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panel1.BackColor = System.Drawing.Color.Gainsboro;
            this.panel1.Location = new System.Drawing.Point(11, 28);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(665, 2);
            this.panel1.TabIndex = 47;
            // 
            // chkCompletedNotifications
            // 
            this.chkCompletedNotifications.AutoSize = true;
            this.chkCompletedNotifications.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.chkCompletedNotifications.Location = new System.Drawing.Point(14, 36);
            this.chkCompletedNotifications.Name = "chkCompletedNotifications";
            this.chkCompletedNotifications.Size = new System.Drawing.Size(206, 17);
            this.chkCompletedNotifications.TabIndex = 0;
            this.chkCompletedNotifications.Text = "Show backup completed notifications.";
            this.chkCompletedNotifications.UseVisualStyleBackColor = true;
            this.chkCompletedNotifications.CheckedChanged += new System.EventHandler(this.ctrl_PropertyChanged);
            // 
            // lblTitlePart
            // 
            this.lblTitlePart.AutoSize = true;
            this.lblTitlePart.Cursor = System.Windows.Forms.Cursors.Hand;
            this.lblTitlePart.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.lblTitlePart.ForeColor = System.Drawing.Color.Black;
            this.lblTitlePart.Location = new System.Drawing.Point(11, 10);
            this.lblTitlePart.Name = "lblTitlePart";
            this.lblTitlePart.Size = new System.Drawing.Size(120, 15);
            this.lblTitlePart.TabIndex = 45;
            this.lblTitlePart.Text = "Application Settings";
            // 
            // MainSettingsControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.splMain);
            this.Controls.Add(this.tlsMain);
            this.Name = "MainSettingsControl";
            this.Size = new System.Drawing.Size(685, 458);
            this.pnlMain.ResumeLayout(false);
            this.tlsMain.ResumeLayout(false);
            this.splMain.Panel1.ResumeLayout(false);
            this.splMain.Panel1.PerformLayout();
            this.splMain.Panel2.ResumeLayout(false);
            this.splMain.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.pnlGeneral.ResumeLayout(false);
            this.pnlGeneral.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Panel pnlMain;
        private System.Windows.Forms.Panel tlsMain;
        private Wormhole.Manager.Common.Controls.LannotoLargeButton2 btnCancel;
        private Wormhole.Manager.Common.Controls.LannotoLargeButton2 btnSave;
        private System.Windows.Forms.Panel pnlDiv;
        private System.Windows.Forms.SplitContainer splMain;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.CheckBox chkCompletedNotifications;
        private System.Windows.Forms.Panel pnlGeneral;
        private System.Windows.Forms.Panel panel1;
        protected System.Windows.Forms.Label lblTitlePart;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.CheckBox chkCh1;
        private System.Windows.Forms.ListView lstModules;
        private System.Windows.Forms.Panel panel2;
        protected System.Windows.Forms.Label label4;
        private System.Windows.Forms.ImageList imageList1;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private ModuleSettingsControl moduleSettingsControl1;
        protected System.Windows.Forms.Label lblModule;
        private System.Windows.Forms.Panel pnlSep2;
    }
}
