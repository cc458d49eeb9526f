namespace Wormhole.Manager.ControlPanel
{
    partial class AddRemoveFolderPanel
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

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AddRemoveFolderPanel));
            this.pnlSummary = new System.Windows.Forms.Panel();
            this.lblExclusions = new System.Windows.Forms.Label();
            this.tlsMain = new System.Windows.Forms.Panel();
            this.btnSave = new Wormhole.Manager.Common.Controls.LannotoLargeButton2();
            this.pnlSep2 = new System.Windows.Forms.Panel();
            this.pnlDiv = new System.Windows.Forms.Panel();
            this.btnCancel = new Wormhole.Manager.Common.Controls.LannotoLargeButton2();
            this.fileSystemBrowser1 = new Wormhole.Manager.Common.Controls.FileSystemBrowser();
            this.pnlSummary.SuspendLayout();
            this.tlsMain.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlSummary
            // 
            this.pnlSummary.BackColor = System.Drawing.Color.White;
            this.pnlSummary.BackgroundImage = global::Wormhole.Manager.Properties.Resources.Normal;
            this.pnlSummary.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.pnlSummary.Controls.Add(this.lblExclusions);
            this.pnlSummary.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pnlSummary.Location = new System.Drawing.Point(0, 329);
            this.pnlSummary.Name = "pnlSummary";
            this.pnlSummary.Size = new System.Drawing.Size(378, 25);
            this.pnlSummary.TabIndex = 21;
            this.pnlSummary.Visible = false;
            // 
            // lblExclusions
            // 
            this.lblExclusions.AutoSize = true;
            this.lblExclusions.BackColor = System.Drawing.Color.Transparent;
            this.lblExclusions.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.lblExclusions.ForeColor = System.Drawing.Color.DimGray;
            this.lblExclusions.Location = new System.Drawing.Point(28, 5);
            this.lblExclusions.Name = "lblExclusions";
            this.lblExclusions.Size = new System.Drawing.Size(170, 13);
            this.lblExclusions.TabIndex = 2;
            this.lblExclusions.Text = "You currently have [0] exclusions...";
            this.lblExclusions.Click += new System.EventHandler(this.lblExclusions_Click);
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
            this.tlsMain.Location = new System.Drawing.Point(0, 354);
            this.tlsMain.Name = "tlsMain";
            this.tlsMain.Size = new System.Drawing.Size(378, 50);
            this.tlsMain.TabIndex = 30;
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
            this.btnSave.Location = new System.Drawing.Point(160, 0);
            this.btnSave.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(95, 48);
            this.btnSave.TabIndex = 27;
            this.btnSave.ButtonClicked += new System.EventHandler(this.btnSave_Click);
            // 
            // pnlSep2
            // 
            this.pnlSep2.BackColor = System.Drawing.Color.Transparent;
            this.pnlSep2.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("pnlSep2.BackgroundImage")));
            this.pnlSep2.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.pnlSep2.Dock = System.Windows.Forms.DockStyle.Right;
            this.pnlSep2.Location = new System.Drawing.Point(255, 0);
            this.pnlSep2.Name = "pnlSep2";
            this.pnlSep2.Size = new System.Drawing.Size(11, 48);
            this.pnlSep2.TabIndex = 30;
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
            this.btnCancel.Location = new System.Drawing.Point(266, 0);
            this.btnCancel.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(110, 48);
            this.btnCancel.TabIndex = 23;
            this.btnCancel.ButtonClicked += new System.EventHandler(this.btnCancel_Click);
            // 
            // fileSystemBrowser1
            // 
            this.fileSystemBrowser1.BackColor = System.Drawing.Color.White;
            this.fileSystemBrowser1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.fileSystemBrowser1.Location = new System.Drawing.Point(0, 0);
            this.fileSystemBrowser1.Name = "fileSystemBrowser1";
            this.fileSystemBrowser1.Padding = new System.Windows.Forms.Padding(0, 10, 0, 0);
            this.fileSystemBrowser1.ShowFiles = false;
            this.fileSystemBrowser1.Size = new System.Drawing.Size(378, 329);
            this.fileSystemBrowser1.SpecialFolderList = null;
            this.fileSystemBrowser1.SpecialFolders = null;
            this.fileSystemBrowser1.TabIndex = 8;
            // 
            // AddRemoveFolderPanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Transparent;
            this.Controls.Add(this.fileSystemBrowser1);
            this.Controls.Add(this.pnlSummary);
            this.Controls.Add(this.tlsMain);
            this.Name = "AddRemoveFolderPanel";
            this.Size = new System.Drawing.Size(378, 404);
            this.pnlSummary.ResumeLayout(false);
            this.pnlSummary.PerformLayout();
            this.tlsMain.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private Wormhole.Manager.Common.Controls.FileSystemBrowser fileSystemBrowser1;
        private System.Windows.Forms.Panel pnlSummary;
        private System.Windows.Forms.Panel tlsMain;
        private Wormhole.Manager.Common.Controls.LannotoLargeButton2 btnCancel;
        private Wormhole.Manager.Common.Controls.LannotoLargeButton2 btnSave;
        private System.Windows.Forms.Panel pnlDiv;
        private System.Windows.Forms.Label lblExclusions;
        private System.Windows.Forms.Panel pnlSep2;
    }
}
