namespace Wormhole.Manager.ControlPanel
{
    partial class frmSearchResultsPanel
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmSearchResultsPanel));
            this.pnlSearch = new System.Windows.Forms.Panel();
            this.pnlSep = new System.Windows.Forms.Panel();
            this.lstResults = new System.Windows.Forms.ListView();
            this.colName = new System.Windows.Forms.ColumnHeader("(none)");
            this.colPath = new System.Windows.Forms.ColumnHeader("(none)");
            this.colSize = new System.Windows.Forms.ColumnHeader();
            this.colLastModified = new System.Windows.Forms.ColumnHeader("(none)");
            this.colBackupDate = new System.Windows.Forms.ColumnHeader();
            this.imgSearchIcons = new System.Windows.Forms.ImageList(this.components);
            this.panel1 = new System.Windows.Forms.Panel();
            this.btnUp = new System.Windows.Forms.Button();
            this.btnDown = new System.Windows.Forms.Button();
            this.btnCloseSearch = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.splSearch = new System.Windows.Forms.Splitter();
            this.pnlSearch.SuspendLayout();
            this.pnlSep.SuspendLayout();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlSearch
            // 
            this.pnlSearch.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pnlSearch.Controls.Add(this.pnlSep);
            this.pnlSearch.Controls.Add(this.panel1);
            this.pnlSearch.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlSearch.Location = new System.Drawing.Point(0, 0);
            this.pnlSearch.Name = "pnlSearch";
            this.pnlSearch.Size = new System.Drawing.Size(771, 103);
            this.pnlSearch.TabIndex = 30;
            // 
            // pnlSep
            // 
            this.pnlSep.BackColor = System.Drawing.Color.Gainsboro;
            this.pnlSep.Controls.Add(this.lstResults);
            this.pnlSep.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlSep.Location = new System.Drawing.Point(0, 18);
            this.pnlSep.Name = "pnlSep";
            this.pnlSep.Padding = new System.Windows.Forms.Padding(3);
            this.pnlSep.Size = new System.Drawing.Size(769, 83);
            this.pnlSep.TabIndex = 25;
            this.pnlSep.MouseLeave += new System.EventHandler(this.pnlSep_MouseLeave);
            this.pnlSep.MouseMove += new System.Windows.Forms.MouseEventHandler(this.pnlSep_MouseMove);
            this.pnlSep.MouseEnter += new System.EventHandler(this.pnlSep_MouseEnter);
            // 
            // lstResults
            // 
            this.lstResults.BackColor = System.Drawing.Color.WhiteSmoke;
            this.lstResults.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.colName,
            this.colPath,
            this.colSize,
            this.colLastModified,
            this.colBackupDate});
            this.lstResults.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lstResults.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lstResults.FullRowSelect = true;
            this.lstResults.GridLines = true;
            this.lstResults.Location = new System.Drawing.Point(3, 3);
            this.lstResults.MultiSelect = false;
            this.lstResults.Name = "lstResults";
            this.lstResults.Size = new System.Drawing.Size(763, 77);
            this.lstResults.SmallImageList = this.imgSearchIcons;
            this.lstResults.TabIndex = 7;
            this.lstResults.UseCompatibleStateImageBehavior = false;
            this.lstResults.View = System.Windows.Forms.View.Details;
            this.lstResults.DoubleClick += new System.EventHandler(this.lstResults_DoubleClick);
            this.lstResults.MouseEnter += new System.EventHandler(this.pnlSep_MouseEnter);
            this.lstResults.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.lstResults_ColumnClick);
            this.lstResults.MouseMove += new System.Windows.Forms.MouseEventHandler(this.pnlSep_MouseMove);
            this.lstResults.MouseLeave += new System.EventHandler(this.pnlSep_MouseLeave);
            // 
            // colName
            // 
            this.colName.Text = "File Name";
            this.colName.Width = 247;
            // 
            // colPath
            // 
            this.colPath.Text = "Path";
            this.colPath.Width = 106;
            // 
            // colSize
            // 
            this.colSize.Text = "Size";
            this.colSize.Width = 70;
            // 
            // colLastModified
            // 
            this.colLastModified.Text = "Last Modified";
            this.colLastModified.Width = 144;
            // 
            // colBackupDate
            // 
            this.colBackupDate.Text = "Backup Time";
            this.colBackupDate.Width = 165;
            // 
            // imgSearchIcons
            // 
            this.imgSearchIcons.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imgSearchIcons.ImageStream")));
            this.imgSearchIcons.TransparentColor = System.Drawing.Color.Transparent;
            this.imgSearchIcons.Images.SetKeyName(0, "file24.png");
            this.imgSearchIcons.Images.SetKeyName(1, "blankSmall.png");
            this.imgSearchIcons.Images.SetKeyName(2, "blankSmall.png");
            this.imgSearchIcons.Images.SetKeyName(3, "blankSmall.png");
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.Color.Transparent;
            this.panel1.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("panel1.BackgroundImage")));
            this.panel1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.panel1.Controls.Add(this.btnUp);
            this.panel1.Controls.Add(this.btnDown);
            this.panel1.Controls.Add(this.btnCloseSearch);
            this.panel1.Controls.Add(this.label2);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(769, 18);
            this.panel1.TabIndex = 24;
            this.panel1.MouseLeave += new System.EventHandler(this.pnlSep_MouseLeave);
            this.panel1.MouseMove += new System.Windows.Forms.MouseEventHandler(this.pnlSep_MouseMove);
            this.panel1.MouseEnter += new System.EventHandler(this.pnlSep_MouseEnter);
            // 
            // btnUp
            // 
            this.btnUp.BackColor = System.Drawing.Color.Transparent;
            this.btnUp.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("btnUp.BackgroundImage")));
            this.btnUp.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.btnUp.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnUp.Dock = System.Windows.Forms.DockStyle.Right;
            this.btnUp.FlatAppearance.BorderSize = 0;
            this.btnUp.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnUp.Location = new System.Drawing.Point(706, 0);
            this.btnUp.Name = "btnUp";
            this.btnUp.Size = new System.Drawing.Size(21, 18);
            this.btnUp.TabIndex = 12;
            this.btnUp.UseVisualStyleBackColor = false;
            this.btnUp.Visible = false;
            this.btnUp.Click += new System.EventHandler(this.btnUp_Click);
            // 
            // btnDown
            // 
            this.btnDown.BackColor = System.Drawing.Color.Transparent;
            this.btnDown.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("btnDown.BackgroundImage")));
            this.btnDown.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.btnDown.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnDown.Dock = System.Windows.Forms.DockStyle.Right;
            this.btnDown.FlatAppearance.BorderSize = 0;
            this.btnDown.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnDown.Location = new System.Drawing.Point(727, 0);
            this.btnDown.Name = "btnDown";
            this.btnDown.Size = new System.Drawing.Size(21, 18);
            this.btnDown.TabIndex = 11;
            this.btnDown.UseVisualStyleBackColor = false;
            this.btnDown.Click += new System.EventHandler(this.btnDown_Click);
            // 
            // btnCloseSearch
            // 
            this.btnCloseSearch.BackColor = System.Drawing.Color.Transparent;
            this.btnCloseSearch.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("btnCloseSearch.BackgroundImage")));
            this.btnCloseSearch.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.btnCloseSearch.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnCloseSearch.Dock = System.Windows.Forms.DockStyle.Right;
            this.btnCloseSearch.FlatAppearance.BorderSize = 0;
            this.btnCloseSearch.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnCloseSearch.Location = new System.Drawing.Point(748, 0);
            this.btnCloseSearch.Name = "btnCloseSearch";
            this.btnCloseSearch.Size = new System.Drawing.Size(21, 18);
            this.btnCloseSearch.TabIndex = 10;
            this.btnCloseSearch.UseVisualStyleBackColor = false;
            this.btnCloseSearch.MouseLeave += new System.EventHandler(this.pnlSep_MouseLeave);
            this.btnCloseSearch.MouseMove += new System.Windows.Forms.MouseEventHandler(this.pnlSep_MouseMove);
            this.btnCloseSearch.Click += new System.EventHandler(this.btnCloseSearch_Click);
            this.btnCloseSearch.MouseEnter += new System.EventHandler(this.pnlSep_MouseEnter);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.BackColor = System.Drawing.Color.Transparent;
            this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.label2.ForeColor = System.Drawing.Color.SteelBlue;
            this.label2.Location = new System.Drawing.Point(5, 3);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(95, 13);
            this.label2.TabIndex = 6;
            this.label2.Text = "Search Results:";
            this.label2.MouseLeave += new System.EventHandler(this.pnlSep_MouseLeave);
            this.label2.MouseMove += new System.Windows.Forms.MouseEventHandler(this.pnlSep_MouseMove);
            this.label2.MouseEnter += new System.EventHandler(this.pnlSep_MouseEnter);
            // 
            // splSearch
            // 
            this.splSearch.BackColor = System.Drawing.Color.Gainsboro;
            this.splSearch.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.splSearch.Location = new System.Drawing.Point(0, 103);
            this.splSearch.MinSize = 50;
            this.splSearch.Name = "splSearch";
            this.splSearch.Size = new System.Drawing.Size(771, 3);
            this.splSearch.TabIndex = 31;
            this.splSearch.TabStop = false;
            this.splSearch.Visible = false;
            // 
            // frmSearchResultsPanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(771, 106);
            this.Controls.Add(this.pnlSearch);
            this.Controls.Add(this.splSearch);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "frmSearchResultsPanel";
            this.Opacity = 0D;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "frmSearchResultsPanel";
            this.Deactivate += new System.EventHandler(this.frmSearchResultsPanel_Deactivate);
            this.Activated += new System.EventHandler(this.frmSearchResultsPanel_Activated);
            this.pnlSearch.ResumeLayout(false);
            this.pnlSep.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Panel pnlSearch;
        private System.Windows.Forms.Panel pnlSep;
        private System.Windows.Forms.ListView lstResults;
        private System.Windows.Forms.ColumnHeader colName;
        private System.Windows.Forms.ColumnHeader colPath;
        private System.Windows.Forms.ColumnHeader colSize;
        private System.Windows.Forms.ColumnHeader colLastModified;
        private System.Windows.Forms.ColumnHeader colBackupDate;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Button btnCloseSearch;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Splitter splSearch;
        private System.Windows.Forms.Button btnUp;
        private System.Windows.Forms.Button btnDown;
        private System.Windows.Forms.ImageList imgSearchIcons;
    }
}
