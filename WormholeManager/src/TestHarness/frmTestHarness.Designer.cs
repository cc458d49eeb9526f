namespace Wormhole.Manager.TestHarness
{
    partial class frmTestHarness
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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmTestHarness));
            this.lstFiles = new System.Windows.Forms.ListView();
            this.FileName = new System.Windows.Forms.ColumnHeader();
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.lstHistory = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.panel1 = new System.Windows.Forms.Panel();
            this.txtSnapshot = new System.Windows.Forms.TextBox();
            this.btnBack = new System.Windows.Forms.Button();
            this.txtLocation = new System.Windows.Forms.TextBox();
            this.panel2 = new System.Windows.Forms.Panel();
            this.btnNow = new System.Windows.Forms.Button();
            this.btnRefreshHistory = new System.Windows.Forms.Button();
            this.panel1.SuspendLayout();
            this.panel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // lstFiles
            // 
            this.lstFiles.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.FileName});
            this.lstFiles.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lstFiles.GridLines = true;
            this.lstFiles.Location = new System.Drawing.Point(0, 66);
            this.lstFiles.Name = "lstFiles";
            this.lstFiles.Size = new System.Drawing.Size(963, 556);
            this.lstFiles.SmallImageList = this.imageList1;
            this.lstFiles.TabIndex = 0;
            this.lstFiles.UseCompatibleStateImageBehavior = false;
            this.lstFiles.View = System.Windows.Forms.View.Details;
            this.lstFiles.DoubleClick += new System.EventHandler(this.lstFiles_DoubleClick);
            // 
            // FileName
            // 
            this.FileName.Text = "Name";
            this.FileName.Width = 905;
            // 
            // imageList1
            // 
            this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList1.Images.SetKeyName(0, "Normal24.png");
            this.imageList1.Images.SetKeyName(1, "file24.png");
            this.imageList1.Images.SetKeyName(2, "cancelSmall24.png");
            // 
            // lstHistory
            // 
            this.lstHistory.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1});
            this.lstHistory.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lstHistory.Location = new System.Drawing.Point(0, 23);
            this.lstHistory.Name = "lstHistory";
            this.lstHistory.Size = new System.Drawing.Size(167, 533);
            this.lstHistory.TabIndex = 1;
            this.lstHistory.UseCompatibleStateImageBehavior = false;
            this.lstHistory.View = System.Windows.Forms.View.Details;
            this.lstHistory.DoubleClick += new System.EventHandler(this.lstHistory_DoubleClick);
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "Snapshots";
            this.columnHeader1.Width = 138;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.btnRefreshHistory);
            this.panel1.Controls.Add(this.txtSnapshot);
            this.panel1.Controls.Add(this.btnBack);
            this.panel1.Controls.Add(this.txtLocation);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(1130, 66);
            this.panel1.TabIndex = 2;
            // 
            // txtSnapshot
            // 
            this.txtSnapshot.Location = new System.Drawing.Point(12, 34);
            this.txtSnapshot.Name = "txtSnapshot";
            this.txtSnapshot.Size = new System.Drawing.Size(569, 20);
            this.txtSnapshot.TabIndex = 2;
            // 
            // btnBack
            // 
            this.btnBack.Location = new System.Drawing.Point(587, 7);
            this.btnBack.Name = "btnBack";
            this.btnBack.Size = new System.Drawing.Size(98, 23);
            this.btnBack.TabIndex = 1;
            this.btnBack.Text = "Back";
            this.btnBack.UseVisualStyleBackColor = true;
            this.btnBack.Click += new System.EventHandler(this.btnBack_Click);
            // 
            // txtLocation
            // 
            this.txtLocation.Location = new System.Drawing.Point(12, 9);
            this.txtLocation.Name = "txtLocation";
            this.txtLocation.Size = new System.Drawing.Size(569, 20);
            this.txtLocation.TabIndex = 0;
            this.txtLocation.Text = "C:\\";
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.lstHistory);
            this.panel2.Controls.Add(this.btnNow);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Right;
            this.panel2.Location = new System.Drawing.Point(963, 66);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(167, 556);
            this.panel2.TabIndex = 3;
            // 
            // btnNow
            // 
            this.btnNow.Dock = System.Windows.Forms.DockStyle.Top;
            this.btnNow.Location = new System.Drawing.Point(0, 0);
            this.btnNow.Name = "btnNow";
            this.btnNow.Size = new System.Drawing.Size(167, 23);
            this.btnNow.TabIndex = 2;
            this.btnNow.Text = "NOW";
            this.btnNow.UseVisualStyleBackColor = true;
            this.btnNow.Click += new System.EventHandler(this.btnNow_Click);
            // 
            // btnRefreshHistory
            // 
            this.btnRefreshHistory.Location = new System.Drawing.Point(691, 7);
            this.btnRefreshHistory.Name = "btnRefreshHistory";
            this.btnRefreshHistory.Size = new System.Drawing.Size(175, 23);
            this.btnRefreshHistory.TabIndex = 3;
            this.btnRefreshHistory.Text = "Refresh Snapshot List";
            this.btnRefreshHistory.UseVisualStyleBackColor = true;
            this.btnRefreshHistory.Click += new System.EventHandler(this.btnRefreshHistory_Click);
            // 
            // frmTestHarness
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1130, 622);
            this.Controls.Add(this.lstFiles);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.panel1);
            this.Name = "frmTestHarness";
            this.Text = "Form1";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.panel2.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.ListView lstFiles;
        private System.Windows.Forms.ColumnHeader FileName;
        private System.Windows.Forms.ListView lstHistory;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Button btnBack;
        private System.Windows.Forms.TextBox txtLocation;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Button btnNow;
        private System.Windows.Forms.TextBox txtSnapshot;
        private System.Windows.Forms.ImageList imageList1;
        private System.Windows.Forms.Button btnRefreshHistory;
    }
}
