#pragma warning disable 1591

namespace Wormhole.Manager.SetupWizard {
    partial class SetupWizardBackupSource {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SetupWizardBackupSource));
            this.rbEverything = new System.Windows.Forms.RadioButton();
            this.rbManual = new System.Windows.Forms.RadioButton();
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.textBox2 = new System.Windows.Forms.TextBox();
            this.chkManual = new System.Windows.Forms.CheckBox();
            this.lstModules = new System.Windows.Forms.ListView();
            this.imgModuleIcons = new System.Windows.Forms.ImageList(this.components);
            this.lstDocumentsAndSettingsFolders = new System.Windows.Forms.ListView();
            this.colMain = new System.Windows.Forms.ColumnHeader();
            this.colFolders = new System.Windows.Forms.ColumnHeader();
            this.imgMyDocumentsIcons = new System.Windows.Forms.ImageList(this.components);
            this.panel1 = new System.Windows.Forms.Panel();
            this.pnlAuto = new System.Windows.Forms.Panel();
            this.lblShow = new System.Windows.Forms.Label();
            this.pnlAuto.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblMessage
            // 
            this.lblMessage.Location = new System.Drawing.Point(3, 410);
            this.lblMessage.Size = new System.Drawing.Size(445, 13);
            this.lblMessage.Text = "You can either choose what you would like to backup or let the system choose auto" +
                "matically.";
            // 
            // rbEverything
            // 
            this.rbEverything.Checked = true;
            this.rbEverything.Cursor = System.Windows.Forms.Cursors.Hand;
            this.rbEverything.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel);
            this.rbEverything.ForeColor = System.Drawing.Color.Black;
            this.rbEverything.Location = new System.Drawing.Point(61, 46);
            this.rbEverything.Name = "rbEverything";
            this.rbEverything.Size = new System.Drawing.Size(426, 24);
            this.rbEverything.TabIndex = 21;
            this.rbEverything.TabStop = true;
            this.rbEverything.Text = "Backup all of my documents and settings folder";
            this.rbEverything.UseVisualStyleBackColor = true;
            // 
            // rbManual
            // 
            this.rbManual.Cursor = System.Windows.Forms.Cursors.Hand;
            this.rbManual.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel);
            this.rbManual.ForeColor = System.Drawing.Color.Black;
            this.rbManual.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.rbManual.Location = new System.Drawing.Point(61, 181);
            this.rbManual.Name = "rbManual";
            this.rbManual.Size = new System.Drawing.Size(527, 24);
            this.rbManual.TabIndex = 22;
            this.rbManual.Text = "Let me choose which folders to backup...";
            this.rbManual.UseVisualStyleBackColor = true;
            // 
            // textBox1
            // 
            this.textBox1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.textBox1.BackColor = System.Drawing.Color.White;
            this.textBox1.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.textBox1.Cursor = System.Windows.Forms.Cursors.Arrow;
            this.textBox1.Font = new System.Drawing.Font("Tahoma", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.textBox1.ForeColor = System.Drawing.Color.DimGray;
            this.textBox1.Location = new System.Drawing.Point(30, 4);
            this.textBox1.Multiline = true;
            this.textBox1.Name = "textBox1";
            this.textBox1.ReadOnly = true;
            this.textBox1.Size = new System.Drawing.Size(620, 13);
            this.textBox1.TabIndex = 6;
            this.textBox1.TabStop = false;
            this.textBox1.Text = "The following folders have been chosen automatically by [%Product Name%].  You ma" +
                "y exclude any folder by unchecking it:";
            // 
            // textBox2
            // 
            this.textBox2.BackColor = System.Drawing.Color.White;
            this.textBox2.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.textBox2.Cursor = System.Windows.Forms.Cursors.Arrow;
            this.textBox2.Font = new System.Drawing.Font("Tahoma", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.textBox2.ForeColor = System.Drawing.Color.DimGray;
            this.textBox2.Location = new System.Drawing.Point(77, 211);
            this.textBox2.Multiline = true;
            this.textBox2.Name = "textBox2";
            this.textBox2.ReadOnly = true;
            this.textBox2.Size = new System.Drawing.Size(578, 51);
            this.textBox2.TabIndex = 7;
            this.textBox2.TabStop = false;
            this.textBox2.Text = "Choose this option if you want more control over which folders are backed up.  Th" +
                "e wizard will provide you with a list of folders that can be backed up.";
            // 
            // chkManual
            // 
            this.chkManual.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.chkManual.AutoSize = true;
            this.chkManual.Font = new System.Drawing.Font("Tahoma", 9F);
            this.chkManual.Location = new System.Drawing.Point(52, 289);
            this.chkManual.Name = "chkManual";
            this.chkManual.Size = new System.Drawing.Size(140, 18);
            this.chkManual.TabIndex = 18;
            this.chkManual.Text = "Choose other folders";
            this.chkManual.UseVisualStyleBackColor = true;
            // 
            // lstModules
            // 
            this.lstModules.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.lstModules.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.lstModules.CheckBoxes = true;
            this.lstModules.Font = new System.Drawing.Font("Tahoma", 9F);
            this.lstModules.Location = new System.Drawing.Point(12, 168);
            this.lstModules.Name = "lstModules";
            this.lstModules.Size = new System.Drawing.Size(44, 102);
            this.lstModules.SmallImageList = this.imgModuleIcons;
            this.lstModules.TabIndex = 19;
            this.lstModules.UseCompatibleStateImageBehavior = false;
            this.lstModules.View = System.Windows.Forms.View.SmallIcon;
            this.lstModules.Visible = false;
            // 
            // imgModuleIcons
            // 
            this.imgModuleIcons.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imgModuleIcons.ImageStream")));
            this.imgModuleIcons.TransparentColor = System.Drawing.Color.Transparent;
            this.imgModuleIcons.Images.SetKeyName(0, "FolderFull24_2.png");
            this.imgModuleIcons.Images.SetKeyName(1, "Desktop24_2.png");
            this.imgModuleIcons.Images.SetKeyName(2, "Device24_2.png");
            this.imgModuleIcons.Images.SetKeyName(3, "Documents24_2.png");
            this.imgModuleIcons.Images.SetKeyName(4, "File24png.png");
            this.imgModuleIcons.Images.SetKeyName(5, "FolderEmpty24_2.png");
            this.imgModuleIcons.Images.SetKeyName(6, "Music24_2.png");
            this.imgModuleIcons.Images.SetKeyName(7, "MyComputer24_2.png");
            this.imgModuleIcons.Images.SetKeyName(8, "Pictures24_2.png");
            // 
            // lstDocumentsAndSettingsFolders
            // 
            this.lstDocumentsAndSettingsFolders.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.lstDocumentsAndSettingsFolders.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.lstDocumentsAndSettingsFolders.CheckBoxes = true;
            this.lstDocumentsAndSettingsFolders.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.colMain,
            this.colFolders});
            this.lstDocumentsAndSettingsFolders.Font = new System.Drawing.Font("Tahoma", 9F);
            this.lstDocumentsAndSettingsFolders.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.lstDocumentsAndSettingsFolders.Location = new System.Drawing.Point(28, 26);
            this.lstDocumentsAndSettingsFolders.Name = "lstDocumentsAndSettingsFolders";
            this.lstDocumentsAndSettingsFolders.Size = new System.Drawing.Size(658, 211);
            this.lstDocumentsAndSettingsFolders.SmallImageList = this.imgMyDocumentsIcons;
            this.lstDocumentsAndSettingsFolders.TabIndex = 23;
            this.lstDocumentsAndSettingsFolders.UseCompatibleStateImageBehavior = false;
            this.lstDocumentsAndSettingsFolders.View = System.Windows.Forms.View.Details;
            // 
            // colMain
            // 
            this.colMain.Text = "Main";
            this.colMain.Width = 150;
            // 
            // colFolders
            // 
            this.colFolders.Text = "Folders";
            this.colFolders.Width = 450;
            // 
            // imgMyDocumentsIcons
            // 
            this.imgMyDocumentsIcons.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imgMyDocumentsIcons.ImageStream")));
            this.imgMyDocumentsIcons.TransparentColor = System.Drawing.Color.Transparent;
            this.imgMyDocumentsIcons.Images.SetKeyName(0, "Normal24.png");
            this.imgMyDocumentsIcons.Images.SetKeyName(1, "Contacts24.png");
            this.imgMyDocumentsIcons.Images.SetKeyName(2, "Desktop24.png");
            this.imgMyDocumentsIcons.Images.SetKeyName(3, "Documents24.png");
            this.imgMyDocumentsIcons.Images.SetKeyName(4, "Downloads24.png");
            this.imgMyDocumentsIcons.Images.SetKeyName(5, "Favorites24.png");
            this.imgMyDocumentsIcons.Images.SetKeyName(6, "Links24.png");
            this.imgMyDocumentsIcons.Images.SetKeyName(7, "Music24.png");
            this.imgMyDocumentsIcons.Images.SetKeyName(8, "Pictures24.png");
            this.imgMyDocumentsIcons.Images.SetKeyName(9, "SavedGames24.png");
            this.imgMyDocumentsIcons.Images.SetKeyName(10, "Videos24.png");
            // 
            // panel1
            // 
            this.panel1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)));
            this.panel1.BackColor = System.Drawing.Color.AliceBlue;
            this.panel1.Location = new System.Drawing.Point(12, 7);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(10, 230);
            this.panel1.TabIndex = 24;
            // 
            // pnlAuto
            // 
            this.pnlAuto.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.pnlAuto.BackColor = System.Drawing.Color.Transparent;
            this.pnlAuto.Controls.Add(this.panel1);
            this.pnlAuto.Controls.Add(this.lstModules);
            this.pnlAuto.Controls.Add(this.lstDocumentsAndSettingsFolders);
            this.pnlAuto.Controls.Add(this.textBox1);
            this.pnlAuto.Location = new System.Drawing.Point(49, 73);
            this.pnlAuto.Name = "pnlAuto";
            this.pnlAuto.Size = new System.Drawing.Size(689, 243);
            this.pnlAuto.TabIndex = 26;
            this.pnlAuto.Visible = false;
            // 
            // lblShow
            // 
            this.lblShow.AutoSize = true;
            this.lblShow.Cursor = System.Windows.Forms.Cursors.Hand;
            this.lblShow.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Underline, System.Drawing.GraphicsUnit.Point);
            this.lblShow.ForeColor = System.Drawing.Color.SteelBlue;
            this.lblShow.Location = new System.Drawing.Point(74, 73);
            this.lblShow.Name = "lblShow";
            this.lblShow.Size = new System.Drawing.Size(211, 13);
            this.lblShow.TabIndex = 27;
            this.lblShow.Text = "Show me which folders will be backed up...";
            this.lblShow.Click += new System.EventHandler(this.lblShow_Click);
            // 
            // SetupWizardBackupSource
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.Controls.Add(this.rbManual);
            this.Controls.Add(this.textBox2);
            this.Controls.Add(this.pnlAuto);
            this.Controls.Add(this.rbEverything);
            this.Controls.Add(this.lblShow);
            this.Name = "SetupWizardBackupSource";
            this.Size = new System.Drawing.Size(784, 434);
            this.Controls.SetChildIndex(this.lblShow, 0);
            this.Controls.SetChildIndex(this.rbEverything, 0);
            this.Controls.SetChildIndex(this.pnlAuto, 0);
            this.Controls.SetChildIndex(this.textBox2, 0);
            this.Controls.SetChildIndex(this.lblMessage, 0);
            this.Controls.SetChildIndex(this.rbManual, 0);
            this.pnlAuto.ResumeLayout(false);
            this.pnlAuto.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.RadioButton rbEverything;
        private System.Windows.Forms.RadioButton rbManual;
        private System.Windows.Forms.TextBox textBox1;
        private System.Windows.Forms.TextBox textBox2;
        private System.Windows.Forms.CheckBox chkManual;
        private System.Windows.Forms.ListView lstModules;
        private System.Windows.Forms.ImageList imgModuleIcons;
        private System.Windows.Forms.ListView lstDocumentsAndSettingsFolders;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Panel pnlAuto;
        private System.Windows.Forms.ImageList imgMyDocumentsIcons;
        private System.Windows.Forms.ColumnHeader colMain;
        private System.Windows.Forms.ColumnHeader colFolders;
        private System.Windows.Forms.Label lblShow;
    }
}
