namespace Wormhole.Manager.ControlPanel.MenuControls
{
    partial class ReportsMenuItem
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
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ReportsMenuItem));
            this.lblErrors = new System.Windows.Forms.Label();
            this.pnlErrors = new System.Windows.Forms.Panel();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.mniChangedFiles = new Wormhole.Manager.ControlPanel.MenuControls.SubMenuItem();
            this.mniBackupHistory = new Wormhole.Manager.ControlPanel.MenuControls.SubMenuItem();
            this.mniBackupErrors = new Wormhole.Manager.ControlPanel.MenuControls.SubMenuItem();
            this.pnlContainer.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pbIcon)).BeginInit();
            this.pnlTop.SuspendLayout();
            this.pnlErrors.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // pnlContainer
            // 
            this.pnlContainer.AutoScroll = true;
            this.pnlContainer.Controls.Add(this.mniBackupErrors);
            this.pnlContainer.Controls.Add(this.mniBackupHistory);
            this.pnlContainer.Controls.Add(this.mniChangedFiles);
            this.pnlContainer.Size = new System.Drawing.Size(325, 88);
            // 
            // pnlTop
            // 
            this.pnlTop.Controls.Add(this.pnlErrors);
            this.pnlTop.Controls.SetChildIndex(this.pnlRight, 0);
            this.pnlTop.Controls.SetChildIndex(this.lblCaption, 0);
            this.pnlTop.Controls.SetChildIndex(this.pbIcon, 0);
            this.pnlTop.Controls.SetChildIndex(this.pnlErrors, 0);
            // 
            // lblErrors
            // 
            this.lblErrors.AutoEllipsis = true;
            this.lblErrors.AutoSize = true;
            this.lblErrors.BackColor = System.Drawing.Color.Transparent;
            this.lblErrors.Cursor = System.Windows.Forms.Cursors.Hand;
            this.lblErrors.Font = new System.Drawing.Font("Tahoma", 8.25F, ((System.Drawing.FontStyle)((System.Drawing.FontStyle.Regular | System.Drawing.FontStyle.Underline))), System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblErrors.ForeColor = System.Drawing.Color.Firebrick;
            this.lblErrors.Location = new System.Drawing.Point(24, 8);
            this.lblErrors.Name = "lblErrors";
            this.lblErrors.Size = new System.Drawing.Size(52, 13);
            this.lblErrors.TabIndex = 9;
            this.lblErrors.Text = "[Caption]";
            this.lblErrors.Click += new System.EventHandler(this.mniBackupErrors_ButtonClicked);
            // 
            // pnlErrors
            // 
            this.pnlErrors.Controls.Add(this.pictureBox1);
            this.pnlErrors.Controls.Add(this.lblErrors);
            this.pnlErrors.Dock = System.Windows.Forms.DockStyle.Right;
            this.pnlErrors.Location = new System.Drawing.Point(211, 0);
            this.pnlErrors.Name = "pnlErrors";
            this.pnlErrors.Size = new System.Drawing.Size(99, 30);
            this.pnlErrors.TabIndex = 10;
            this.pnlErrors.Click += new System.EventHandler(this.mniBackupErrors_ButtonClicked);
            // 
            // pictureBox1
            // 
            this.pictureBox1.BackColor = System.Drawing.Color.Transparent;
            this.pictureBox1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.pictureBox1.Cursor = System.Windows.Forms.Cursors.Hand;
            this.pictureBox1.Dock = System.Windows.Forms.DockStyle.Left;
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new System.Drawing.Point(0, 0);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(24, 30);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.pictureBox1.TabIndex = 10;
            this.pictureBox1.TabStop = false;
            this.pictureBox1.Click += new System.EventHandler(this.mniBackupErrors_ButtonClicked);
            // 
            // mniChangedFiles
            // 
            this.mniChangedFiles.Active = false;
            this.mniChangedFiles.ActiveColor = System.Drawing.Color.SteelBlue;
            this.mniChangedFiles.BackColor = System.Drawing.Color.Transparent;
            this.mniChangedFiles.Caption = "Changed Files Since the Last Backup";
            this.mniChangedFiles.CaptionColor = System.Drawing.Color.DimGray;
            this.mniChangedFiles.Dock = System.Windows.Forms.DockStyle.Top;
            this.mniChangedFiles.DownColor = System.Drawing.Color.Orange;
            this.mniChangedFiles.HighlightedColor = System.Drawing.Color.Orange;
            this.mniChangedFiles.Icon = ((System.Drawing.Image)(resources.GetObject("mniChangedFiles.Icon")));
            this.mniChangedFiles.Location = new System.Drawing.Point(0, 0);
            this.mniChangedFiles.Name = "mniChangedFiles";
            this.mniChangedFiles.Padding = new System.Windows.Forms.Padding(0, 2, 0, 2);
            this.mniChangedFiles.Size = new System.Drawing.Size(325, 28);
            this.mniChangedFiles.TabIndex = 0;
            // 
            // mniBackupHistory
            // 
            this.mniBackupHistory.Active = false;
            this.mniBackupHistory.ActiveColor = System.Drawing.Color.SteelBlue;
            this.mniBackupHistory.BackColor = System.Drawing.Color.Transparent;
            this.mniBackupHistory.Caption = "Backup History";
            this.mniBackupHistory.CaptionColor = System.Drawing.Color.DimGray;
            this.mniBackupHistory.Dock = System.Windows.Forms.DockStyle.Top;
            this.mniBackupHistory.DownColor = System.Drawing.Color.Orange;
            this.mniBackupHistory.HighlightedColor = System.Drawing.Color.Orange;
            this.mniBackupHistory.Icon = ((System.Drawing.Image)(resources.GetObject("mniBackupHistory.Icon")));
            this.mniBackupHistory.Location = new System.Drawing.Point(0, 28);
            this.mniBackupHistory.Name = "mniBackupHistory";
            this.mniBackupHistory.Padding = new System.Windows.Forms.Padding(0, 2, 0, 2);
            this.mniBackupHistory.Size = new System.Drawing.Size(325, 28);
            this.mniBackupHistory.TabIndex = 1;
            // 
            // mniBackupErrors
            // 
            this.mniBackupErrors.Active = false;
            this.mniBackupErrors.ActiveColor = System.Drawing.Color.SteelBlue;
            this.mniBackupErrors.BackColor = System.Drawing.Color.Transparent;
            this.mniBackupErrors.Caption = "Backup Errors";
            this.mniBackupErrors.CaptionColor = System.Drawing.Color.Red;
            this.mniBackupErrors.Dock = System.Windows.Forms.DockStyle.Top;
            this.mniBackupErrors.DownColor = System.Drawing.Color.Orange;
            this.mniBackupErrors.HighlightedColor = System.Drawing.Color.Orange;
            this.mniBackupErrors.Icon = ((System.Drawing.Image)(resources.GetObject("mniBackupErrors.Icon")));
            this.mniBackupErrors.Location = new System.Drawing.Point(0, 56);
            this.mniBackupErrors.Name = "mniBackupErrors";
            this.mniBackupErrors.Padding = new System.Windows.Forms.Padding(0, 2, 0, 2);
            this.mniBackupErrors.Size = new System.Drawing.Size(325, 28);
            this.mniBackupErrors.TabIndex = 2;
            // 
            // ReportsMenuItem
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "ReportsMenuItem";
            this.Size = new System.Drawing.Size(325, 122);
            this.pnlContainer.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pbIcon)).EndInit();
            this.pnlTop.ResumeLayout(false);
            this.pnlTop.PerformLayout();
            this.pnlErrors.ResumeLayout(false);
            this.pnlErrors.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion

        protected System.Windows.Forms.Label lblErrors;
        private System.Windows.Forms.Panel pnlErrors;
        protected System.Windows.Forms.PictureBox pictureBox1;
        private SubMenuItem mniBackupErrors;
        private SubMenuItem mniBackupHistory;
        private SubMenuItem mniChangedFiles;

    }
}
