namespace Wormhole.Manager.ControlPanel
{
    partial class MainToolStrip
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainToolStrip));
            this.pnlTools = new System.Windows.Forms.Panel();
            this.pnlB = new System.Windows.Forms.Panel();
            this.pnlA = new System.Windows.Forms.Panel();
            this.pnlDiv = new System.Windows.Forms.Panel();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.pbLoader = new System.Windows.Forms.PictureBox();
            this.btnManage = new Wormhole.Manager.Common.Controls.LannotoLargeButton();
            this.btnBrowse = new Wormhole.Manager.Common.Controls.LannotoLargeButton();
            this.btnAbort = new Wormhole.Manager.Common.Controls.LannotoLargeButton();
            this.btnBackupNow = new Wormhole.Manager.Common.Controls.LannotoLargeButton();
            this.pnlTools.SuspendLayout();
            this.pnlB.SuspendLayout();
            this.pnlA.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pbLoader)).BeginInit();
            this.SuspendLayout();
            // 
            // pnlTools
            // 
            this.pnlTools.BackColor = System.Drawing.Color.Transparent;
            this.pnlTools.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.pnlTools.Controls.Add(this.pnlB);
            this.pnlTools.Controls.Add(this.pnlA);
            this.pnlTools.Controls.Add(this.pnlDiv);
            this.pnlTools.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlTools.Location = new System.Drawing.Point(0, 0);
            this.pnlTools.Name = "pnlTools";
            this.pnlTools.Size = new System.Drawing.Size(761, 90);
            this.pnlTools.TabIndex = 29;
            // 
            // pnlB
            // 
            this.pnlB.Controls.Add(this.btnManage);
            this.pnlB.Controls.Add(this.btnBrowse);
            this.pnlB.Location = new System.Drawing.Point(2, 41);
            this.pnlB.Name = "pnlB";
            this.pnlB.Size = new System.Drawing.Size(759, 45);
            this.pnlB.TabIndex = 31;
            // 
            // pnlA
            // 
            this.pnlA.Controls.Add(this.btnAbort);
            this.pnlA.Controls.Add(this.btnBackupNow);
            this.pnlA.Location = new System.Drawing.Point(2, 0);
            this.pnlA.Name = "pnlA";
            this.pnlA.Size = new System.Drawing.Size(759, 45);
            this.pnlA.TabIndex = 30;
            // 
            // pnlDiv
            // 
            this.pnlDiv.BackColor = System.Drawing.Color.Transparent;
            this.pnlDiv.Dock = System.Windows.Forms.DockStyle.Left;
            this.pnlDiv.Location = new System.Drawing.Point(0, 0);
            this.pnlDiv.Name = "pnlDiv";
            this.pnlDiv.Size = new System.Drawing.Size(2, 90);
            this.pnlDiv.TabIndex = 29;
            // 
            // pbLoader
            // 
            this.pbLoader.BackColor = System.Drawing.Color.Gold;
            this.pbLoader.Location = new System.Drawing.Point(0, 0);
            this.pbLoader.Name = "pbLoader";
            this.pbLoader.Size = new System.Drawing.Size(10, 35);
            this.pbLoader.TabIndex = 0;
            this.pbLoader.TabStop = false;
            this.pbLoader.Visible = false;
            // 
            // btnManage
            // 
            this.btnManage.BackColor = System.Drawing.Color.Transparent;
            this.btnManage.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("btnManage.BackgroundImage")));
            this.btnManage.Caption = "Manage";
            this.btnManage.CaptionColor = System.Drawing.Color.Black;
            this.btnManage.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnManage.Dock = System.Windows.Forms.DockStyle.Left;
            this.btnManage.DownColor = System.Drawing.Color.SlateGray;
            this.btnManage.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.btnManage.HighlightedColor = System.Drawing.Color.DarkOrange;
            this.btnManage.Icon = global::Wormhole.Manager.Properties.Resources.Manage38;
            this.btnManage.Location = new System.Drawing.Point(300, 0);
            this.btnManage.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.btnManage.Name = "btnManage";
            this.btnManage.Size = new System.Drawing.Size(300, 45);
            this.btnManage.TabIndex = 28;
            this.btnManage.Visible = false;
            this.btnManage.ButtonClicked += new System.EventHandler(this.btnBrowse_ButtonClicked);
            // 
            // btnBrowse
            // 
            this.btnBrowse.BackColor = System.Drawing.Color.Transparent;
            this.btnBrowse.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("btnBrowse.BackgroundImage")));
            this.btnBrowse.Caption = "Go BackInTime™ and Restore";
            this.btnBrowse.CaptionColor = System.Drawing.Color.Black;
            this.btnBrowse.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnBrowse.Dock = System.Windows.Forms.DockStyle.Left;
            this.btnBrowse.DownColor = System.Drawing.Color.SlateGray;
            this.btnBrowse.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.btnBrowse.HighlightedColor = System.Drawing.Color.DarkOrange;
            this.btnBrowse.Icon = global::Wormhole.Manager.Properties.Resources.restore38;
            this.btnBrowse.Location = new System.Drawing.Point(0, 0);
            this.btnBrowse.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.btnBrowse.Name = "btnBrowse";
            this.btnBrowse.Size = new System.Drawing.Size(300, 45);
            this.btnBrowse.TabIndex = 23;
            this.btnBrowse.ButtonClicked += new System.EventHandler(this.btnBrowse_ButtonClicked);
            // 
            // btnAbort
            // 
            this.btnAbort.BackColor = System.Drawing.Color.Transparent;
            this.btnAbort.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("btnAbort.BackgroundImage")));
            this.btnAbort.Caption = "Abort";
            this.btnAbort.CaptionColor = System.Drawing.Color.Black;
            this.btnAbort.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnAbort.Dock = System.Windows.Forms.DockStyle.Left;
            this.btnAbort.DownColor = System.Drawing.Color.SlateGray;
            this.btnAbort.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.btnAbort.HighlightedColor = System.Drawing.Color.DarkOrange;
            this.btnAbort.Icon = global::Wormhole.Manager.Properties.Resources.Abort38;
            this.btnAbort.Location = new System.Drawing.Point(300, 0);
            this.btnAbort.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.btnAbort.Name = "btnAbort";
            this.btnAbort.Size = new System.Drawing.Size(300, 45);
            this.btnAbort.TabIndex = 21;
            this.btnAbort.Visible = false;
            this.btnAbort.ButtonClicked += new System.EventHandler(this.btnAbort_ButtonClicked);
            // 
            // btnBackupNow
            // 
            this.btnBackupNow.BackColor = System.Drawing.Color.Transparent;
            this.btnBackupNow.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("btnBackupNow.BackgroundImage")));
            this.btnBackupNow.Caption = "Backup Now";
            this.btnBackupNow.CaptionColor = System.Drawing.Color.Black;
            this.btnBackupNow.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnBackupNow.Dock = System.Windows.Forms.DockStyle.Left;
            this.btnBackupNow.DownColor = System.Drawing.Color.SlateGray;
            this.btnBackupNow.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.btnBackupNow.HighlightedColor = System.Drawing.Color.DarkOrange;
            this.btnBackupNow.Icon = global::Wormhole.Manager.Properties.Resources.play38;
            this.btnBackupNow.Location = new System.Drawing.Point(0, 0);
            this.btnBackupNow.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.btnBackupNow.Name = "btnBackupNow";
            this.btnBackupNow.Size = new System.Drawing.Size(300, 45);
            this.btnBackupNow.TabIndex = 27;
            this.btnBackupNow.ButtonClicked += new System.EventHandler(this.btnBackupNow_ButtonClicked);
            // 
            // MainToolStrip
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.pbLoader);
            this.Controls.Add(this.pnlTools);
            this.Name = "MainToolStrip";
            this.Size = new System.Drawing.Size(761, 90);
            this.Resize += new System.EventHandler(this.MainToolStrip_Resize);
            this.pnlTools.ResumeLayout(false);
            this.pnlB.ResumeLayout(false);
            this.pnlA.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pbLoader)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Panel pnlTools;
        private Wormhole.Manager.Common.Controls.LannotoLargeButton btnManage;
        private Wormhole.Manager.Common.Controls.LannotoLargeButton btnBrowse;
        private Wormhole.Manager.Common.Controls.LannotoLargeButton btnAbort;
        private Wormhole.Manager.Common.Controls.LannotoLargeButton btnBackupNow;
        private System.Windows.Forms.PictureBox pbLoader;
        private System.Windows.Forms.Panel pnlDiv;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.Panel pnlB;
        private System.Windows.Forms.Panel pnlA;
    }
}
