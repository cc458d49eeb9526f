namespace Wormhole.Manager.ControlPanel.KPIs
{
    partial class TrendKPI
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TrendKPI));
            dotnetCHARTING.WinForms.Annotation annotation1 = new dotnetCHARTING.WinForms.Annotation();
            dotnetCHARTING.WinForms.Label label1 = new dotnetCHARTING.WinForms.Label();
            this.tmrPause = new System.Windows.Forms.Timer(this.components);
            this.tlsMain = new System.Windows.Forms.ToolStrip();
            this.lblTitle = new System.Windows.Forms.ToolStripLabel();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.cmbFolders = new System.Windows.Forms.ToolStripDropDownButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.cmbReports = new System.Windows.Forms.ToolStripDropDownButton();
            this.totalBackupSizeTimeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.dataTransferedTimeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.backupDurationTimeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.numberOfBackupsDayToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.pnlChart = new System.Windows.Forms.Panel();
            this.chart1 = new dotnetCHARTING.WinForms.Chart();
            this.backgroundWorker1 = new System.ComponentModel.BackgroundWorker();
            this.tlsMain.SuspendLayout();
            this.pnlChart.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.chart1)).BeginInit();
            this.SuspendLayout();
            // 
            // tmrPause
            // 
            this.tmrPause.Interval = 500;
            this.tmrPause.Tick += new System.EventHandler(this.tmrPause_Tick);
            // 
            // tlsMain
            // 
            this.tlsMain.BackColor = System.Drawing.Color.WhiteSmoke;
            this.tlsMain.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.tlsMain.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.tlsMain.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.tlsMain.ImageScalingSize = new System.Drawing.Size(12, 12);
            this.tlsMain.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.lblTitle,
            this.toolStripSeparator1,
            this.cmbFolders,
            this.toolStripSeparator2,
            this.cmbReports});
            this.tlsMain.Location = new System.Drawing.Point(0, 0);
            this.tlsMain.Name = "tlsMain";
            this.tlsMain.Size = new System.Drawing.Size(450, 25);
            this.tlsMain.TabIndex = 1;
            this.tlsMain.Text = "toolStrip1";
            // 
            // lblTitle
            // 
            this.lblTitle.Font = new System.Drawing.Font("Arial", 11F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel);
            this.lblTitle.ForeColor = System.Drawing.Color.SteelBlue;
            this.lblTitle.Name = "lblTitle";
            this.lblTitle.Size = new System.Drawing.Size(130, 22);
            this.lblTitle.Text = "Total Backup Size / Day";
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 25);
            // 
            // cmbFolders
            // 
            this.cmbFolders.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.cmbFolders.Image = ((System.Drawing.Image)(resources.GetObject("cmbFolders.Image")));
            this.cmbFolders.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.cmbFolders.Name = "cmbFolders";
            this.cmbFolders.Size = new System.Drawing.Size(78, 22);
            this.cmbFolders.Text = "Choose Folder";
            this.cmbFolders.DropDownItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.cmbFolders_DropDownItemClicked);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 25);
            // 
            // cmbReports
            // 
            this.cmbReports.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.cmbReports.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.totalBackupSizeTimeToolStripMenuItem,
            this.dataTransferedTimeToolStripMenuItem,
            this.backupDurationTimeToolStripMenuItem,
            this.numberOfBackupsDayToolStripMenuItem});
            this.cmbReports.Image = ((System.Drawing.Image)(resources.GetObject("cmbReports.Image")));
            this.cmbReports.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.cmbReports.Name = "cmbReports";
            this.cmbReports.Size = new System.Drawing.Size(115, 22);
            this.cmbReports.Text = "Total Backup Size / Day";
            this.cmbReports.DropDownItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.cmbReports_DropDownItemClicked);
            // 
            // totalBackupSizeTimeToolStripMenuItem
            // 
            this.totalBackupSizeTimeToolStripMenuItem.Name = "totalBackupSizeTimeToolStripMenuItem";
            this.totalBackupSizeTimeToolStripMenuItem.Size = new System.Drawing.Size(185, 22);
            this.totalBackupSizeTimeToolStripMenuItem.Text = "Total Backup Size / Day";
            // 
            // dataTransferedTimeToolStripMenuItem
            // 
            this.dataTransferedTimeToolStripMenuItem.Name = "dataTransferedTimeToolStripMenuItem";
            this.dataTransferedTimeToolStripMenuItem.Size = new System.Drawing.Size(185, 22);
            this.dataTransferedTimeToolStripMenuItem.Text = "Data Backed Up / Day";
            // 
            // backupDurationTimeToolStripMenuItem
            // 
            this.backupDurationTimeToolStripMenuItem.Name = "backupDurationTimeToolStripMenuItem";
            this.backupDurationTimeToolStripMenuItem.Size = new System.Drawing.Size(185, 22);
            this.backupDurationTimeToolStripMenuItem.Text = "Avg. Backup Duration / Day";
            // 
            // numberOfBackupsDayToolStripMenuItem
            // 
            this.numberOfBackupsDayToolStripMenuItem.Name = "numberOfBackupsDayToolStripMenuItem";
            this.numberOfBackupsDayToolStripMenuItem.Size = new System.Drawing.Size(185, 22);
            this.numberOfBackupsDayToolStripMenuItem.Text = "Number of Backups / Day";
            // 
            // pnlChart
            // 
            this.pnlChart.Controls.Add(this.chart1);
            this.pnlChart.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlChart.Location = new System.Drawing.Point(0, 25);
            this.pnlChart.Name = "pnlChart";
            this.pnlChart.Size = new System.Drawing.Size(450, 246);
            this.pnlChart.TabIndex = 2;
            // 
            // chart1
            // 
            this.chart1.Background.Color = System.Drawing.Color.White;
            annotation1.Background.Color = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(219)))));
            annotation1.DynamicSize = true;
            annotation1.InteriorLine.Color = System.Drawing.Color.FromArgb(((int)(((byte)(70)))), ((int)(((byte)(128)))), ((int)(((byte)(128)))), ((int)(((byte)(128)))));
            annotation1.InteriorLine.Visible = true;
            annotation1.Line.Color = System.Drawing.Color.Gray;
            annotation1.Line.Visible = true;
            annotation1.Orientation = dotnetCHARTING.WinForms.Orientation.TopRight;
            annotation1.Shadow.Visible = false;
            annotation1.Size = new System.Drawing.Size(449, 245);
            annotation1.Visible = true;
            this.chart1.Box = annotation1;
            this.chart1.ChartArea.Background.Color = System.Drawing.Color.FromArgb(((int)(((byte)(232)))), ((int)(((byte)(235)))), ((int)(((byte)(238)))));
            this.chart1.ChartArea.CornerTopLeft = dotnetCHARTING.WinForms.BoxCorner.Square;
            this.chart1.ChartArea.DefaultElement.DefaultSubValue.Line.Color = System.Drawing.Color.FromArgb(((int)(((byte)(93)))), ((int)(((byte)(28)))), ((int)(((byte)(59)))));
            this.chart1.ChartArea.DefaultElement.DefaultSubValue.Line.Visible = true;
            this.chart1.ChartArea.DefaultElement.DefaultSubValue.Visible = true;
            this.chart1.ChartArea.DefaultElement.LegendEntry.DividerLine.Color = System.Drawing.Color.Empty;
            this.chart1.ChartArea.DefaultElement.LegendEntry.DividerLine.Visible = true;
            this.chart1.ChartArea.DefaultElement.Outline.Visible = true;
            this.chart1.ChartArea.InteriorLine.Color = System.Drawing.Color.LightGray;
            this.chart1.ChartArea.InteriorLine.Visible = true;
            this.chart1.ChartArea.Label.Font = new System.Drawing.Font("Tahoma", 8F);
            this.chart1.ChartArea.LegendBox.Background.Color = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(219)))));
            this.chart1.ChartArea.LegendBox.CornerBottomRight = dotnetCHARTING.WinForms.BoxCorner.Cut;
            this.chart1.ChartArea.LegendBox.DefaultEntry.DividerLine.Color = System.Drawing.Color.Empty;
            this.chart1.ChartArea.LegendBox.DefaultEntry.DividerLine.Visible = true;
            this.chart1.ChartArea.LegendBox.HeaderEntry.DividerLine.Color = System.Drawing.Color.Gray;
            this.chart1.ChartArea.LegendBox.HeaderEntry.DividerLine.Visible = true;
            this.chart1.ChartArea.LegendBox.HeaderEntry.Name = "Name";
            this.chart1.ChartArea.LegendBox.HeaderEntry.SortOrder = -1;
            this.chart1.ChartArea.LegendBox.HeaderEntry.Value = "Value";
            this.chart1.ChartArea.LegendBox.HeaderEntry.Visible = false;
            this.chart1.ChartArea.LegendBox.InteriorLine.Color = System.Drawing.Color.FromArgb(((int)(((byte)(70)))), ((int)(((byte)(128)))), ((int)(((byte)(128)))), ((int)(((byte)(128)))));
            this.chart1.ChartArea.LegendBox.InteriorLine.Visible = true;
            this.chart1.ChartArea.LegendBox.Line.Color = System.Drawing.Color.Gray;
            this.chart1.ChartArea.LegendBox.Line.Visible = true;
            this.chart1.ChartArea.LegendBox.Padding = 4;
            this.chart1.ChartArea.LegendBox.Position = dotnetCHARTING.WinForms.LegendBoxPosition.Top;
            this.chart1.ChartArea.LegendBox.Visible = true;
            this.chart1.ChartArea.Line.Color = System.Drawing.Color.Gray;
            this.chart1.ChartArea.Line.Visible = true;
            this.chart1.ChartArea.StartDateOfYear = new System.DateTime(((long)(0)));
            this.chart1.ChartArea.TitleBox.Background.Color = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(219)))));
            this.chart1.ChartArea.TitleBox.InteriorLine.Color = System.Drawing.Color.FromArgb(((int)(((byte)(70)))), ((int)(((byte)(128)))), ((int)(((byte)(128)))), ((int)(((byte)(128)))));
            this.chart1.ChartArea.TitleBox.InteriorLine.Visible = true;
            this.chart1.ChartArea.TitleBox.Label.Color = System.Drawing.Color.FromArgb(((int)(((byte)(97)))), ((int)(((byte)(45)))), ((int)(((byte)(38)))));
            this.chart1.ChartArea.TitleBox.Label.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Bold);
            this.chart1.ChartArea.TitleBox.Line.Color = System.Drawing.Color.Gray;
            this.chart1.ChartArea.TitleBox.Line.Visible = true;
            this.chart1.ChartArea.TitleBox.Visible = true;
            this.chart1.ChartArea.XAxis.DefaultTick.GridLine.Color = System.Drawing.Color.LightGray;
            this.chart1.ChartArea.XAxis.DefaultTick.GridLine.Visible = true;
            this.chart1.ChartArea.XAxis.DefaultTick.Line.Length = 3;
            this.chart1.ChartArea.XAxis.DefaultTick.Line.Visible = true;
            this.chart1.ChartArea.XAxis.MinorTimeIntervalAdvanced.Start = new System.DateTime(((long)(0)));
            this.chart1.ChartArea.XAxis.TickLabelSeparatorLine.Visible = true;
            this.chart1.ChartArea.XAxis.TimeIntervalAdvanced.Start = new System.DateTime(((long)(0)));
            this.chart1.ChartArea.XAxis.ZeroTick.GridLine.Color = System.Drawing.Color.Red;
            this.chart1.ChartArea.XAxis.ZeroTick.GridLine.Visible = true;
            this.chart1.ChartArea.XAxis.ZeroTick.Line.Length = 3;
            this.chart1.ChartArea.XAxis.ZeroTick.Line.Visible = true;
            this.chart1.ChartArea.YAxis.DefaultTick.GridLine.Color = System.Drawing.Color.LightGray;
            this.chart1.ChartArea.YAxis.DefaultTick.GridLine.Visible = true;
            this.chart1.ChartArea.YAxis.DefaultTick.Line.Length = 3;
            this.chart1.ChartArea.YAxis.DefaultTick.Line.Visible = true;
            this.chart1.ChartArea.YAxis.TickLabelSeparatorLine.Visible = true;
            this.chart1.ChartArea.YAxis.TimeIntervalAdvanced.Start = new System.DateTime(((long)(0)));
            this.chart1.ChartArea.YAxis.ZeroTick.GridLine.Color = System.Drawing.Color.Red;
            this.chart1.ChartArea.YAxis.ZeroTick.GridLine.Visible = true;
            this.chart1.ChartArea.YAxis.ZeroTick.Line.Length = 3;
            this.chart1.ChartArea.YAxis.ZeroTick.Line.Visible = true;
            this.chart1.DataGrid = null;
            this.chart1.DefaultElement.DefaultSubValue.Line.Visible = true;
            this.chart1.DefaultElement.DefaultSubValue.Visible = true;
            this.chart1.DefaultElement.LegendEntry.DividerLine.Color = System.Drawing.Color.Empty;
            this.chart1.DefaultElement.LegendEntry.DividerLine.Visible = true;
            this.chart1.DefaultElement.Outline.Visible = true;
            this.chart1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.chart1.Location = new System.Drawing.Point(0, 0);
            this.chart1.Name = "chart1";
            this.chart1.NoDataLabel.Text = "No Data";
            this.chart1.ObjectChart = label1;
            this.chart1.Size = new System.Drawing.Size(450, 246);
            this.chart1.SmartLabelLine.Visible = true;
            this.chart1.StartDateOfYear = new System.DateTime(((long)(0)));
            this.chart1.TabIndex = 0;
            this.chart1.TempDirectory = "C:\\Users\\User\\AppData\\Local\\Temp\\";
            // 
            // backgroundWorker1
            // 
            this.backgroundWorker1.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundWorker1_DoWork);
            this.backgroundWorker1.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.backgroundWorker1_RunWorkerCompleted);
            // 
            // TrendKPI
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Transparent;
            this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.Controls.Add(this.pnlChart);
            this.Controls.Add(this.tlsMain);
            this.Name = "TrendKPI";
            this.Size = new System.Drawing.Size(450, 271);
            this.Load += new System.EventHandler(this.TrendKPI_Load);
            this.Resize += new System.EventHandler(this.pbChart_Resize);
            this.tlsMain.ResumeLayout(false);
            this.tlsMain.PerformLayout();
            this.pnlChart.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.chart1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Timer tmrPause;
        private System.Windows.Forms.ToolStrip tlsMain;
        private System.Windows.Forms.ToolStripLabel lblTitle;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripDropDownButton cmbFolders;
        private System.Windows.Forms.ToolStripDropDownButton cmbReports;
        private System.Windows.Forms.ToolStripMenuItem totalBackupSizeTimeToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem dataTransferedTimeToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem backupDurationTimeToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripMenuItem numberOfBackupsDayToolStripMenuItem;
        private System.Windows.Forms.Panel pnlChart;
        private dotnetCHARTING.WinForms.Chart chart1;
        private System.ComponentModel.BackgroundWorker backgroundWorker1;
    }
}
