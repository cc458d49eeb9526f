/*
 * Shows a modal choice between continuing with the current backup plan and creating a new one, and
 * reports the answer to the caller. Each of the two choice buttons sets one flag, sets the dialog
 * result to OK and closes the form. Cancel closes the form with a Cancel result and leaves the
 * flags untouched. The caller reads the NewBackupPlan and ReuseBackupPlan properties after the
 * dialog closes.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using System.Security.Principal;

namespace Wormhole.Manager.SetupWizard
{
    public class frmKeepPreviousBackupPlan : System.Windows.Forms.Form
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Panel pnlContainer;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Button btnNew;
        private System.Windows.Forms.Button btnReuse;
        private System.Windows.Forms.Panel pnlTop2;
        private System.Windows.Forms.PictureBox pictureBox2;
        private System.Windows.Forms.FolderBrowserDialog folderBrowserDialog1;
        private System.Windows.Forms.Button btnCancel;
        /// <summary>
        /// Both flags start false and stay false if the user cancels, so a caller that checks only
        /// the flags sees no choice made.
        /// </summary>
        private bool newBackupPlan = false;
        private bool reuseBackupPlan = false;

        #region Dispose

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #endregion

        #region InitializeComponent

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmKeepPreviousBackupPlan));
            pnlContainer = new System.Windows.Forms.Panel();
            btnNew = new System.Windows.Forms.Button();
            btnReuse = new System.Windows.Forms.Button();
            panel1 = new System.Windows.Forms.Panel();
            btnCancel = new System.Windows.Forms.Button();
            pnlTop2 = new System.Windows.Forms.Panel();
            pictureBox2 = new System.Windows.Forms.PictureBox();
            folderBrowserDialog1 = new System.Windows.Forms.FolderBrowserDialog();
            pnlContainer.SuspendLayout();
            panel1.SuspendLayout();
            pnlTop2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(pictureBox2)).BeginInit();
            SuspendLayout();
            // 
            // pnlContainer
            // 
            pnlContainer.AutoScroll = true;
            pnlContainer.BackColor = System.Drawing.Color.WhiteSmoke;
            pnlContainer.Controls.Add(btnNew);
            pnlContainer.Controls.Add(btnReuse);
            pnlContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            pnlContainer.Location = new System.Drawing.Point(0, 58);
            pnlContainer.Name = "pnlContainer";
            pnlContainer.Size = new System.Drawing.Size(568, 172);
            pnlContainer.TabIndex = 22;
            // 
            // btnNew
            // 
            btnNew.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            btnNew.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            btnNew.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            btnNew.Location = new System.Drawing.Point(119, 99);
            btnNew.Name = "btnNew";
            btnNew.Size = new System.Drawing.Size(329, 31);
            btnNew.TabIndex = 1;
            btnNew.Text = "Create a new Backup Plan";
            btnNew.UseVisualStyleBackColor = true;
            btnNew.Click += new System.EventHandler(btnNew_Click);
            // 
            // btnReuse
            // 
            btnReuse.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            btnReuse.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            btnReuse.Location = new System.Drawing.Point(119, 33);
            btnReuse.Name = "btnReuse";
            btnReuse.Size = new System.Drawing.Size(329, 31);
            btnReuse.TabIndex = 0;
            btnReuse.Text = "Continue using this Backup Plan";
            btnReuse.UseVisualStyleBackColor = true;
            btnReuse.Click += new System.EventHandler(btnReuse_Click);
            // 
            // panel1
            // 
            panel1.BackgroundImage = Wormhole.Manager.Properties.Resources.Dimmed;
            panel1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            panel1.Controls.Add(btnCancel);
            panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            panel1.Location = new System.Drawing.Point(0, 230);
            panel1.Name = "panel1";
            panel1.Size = new System.Drawing.Size(568, 36);
            panel1.TabIndex = 23;
            // 
            // btnCancel
            // 
            btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            btnCancel.Location = new System.Drawing.Point(453, 6);
            btnCancel.Name = "btnCancel";
            btnCancel.Size = new System.Drawing.Size(101, 23);
            btnCancel.TabIndex = 2;
            btnCancel.Text = "Cancel";
            btnCancel.UseVisualStyleBackColor = true;
            btnCancel.Click += new System.EventHandler(btnCancel_Click);
            // 
            // pnlTop2
            // 
            pnlTop2.BackgroundImage = Wormhole.Manager.Properties.Resources.LannotoBanner;
            pnlTop2.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            pnlTop2.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            pnlTop2.Controls.Add(pictureBox2);
            pnlTop2.Dock = System.Windows.Forms.DockStyle.Top;
            pnlTop2.Location = new System.Drawing.Point(0, 0);
            pnlTop2.Name = "pnlTop2";
            pnlTop2.Size = new System.Drawing.Size(568, 58);
            pnlTop2.TabIndex = 21;
            // 
            // pictureBox2
            // 
            pictureBox2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            pictureBox2.BackColor = System.Drawing.Color.Transparent;
            pictureBox2.Image = Wormhole.Manager.Properties.Resources.ProductLogoPlaceHolder_DarkBackground;
            pictureBox2.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            pictureBox2.Location = new System.Drawing.Point(385, -1);
            pictureBox2.Name = "pictureBox2";
            pictureBox2.Size = new System.Drawing.Size(179, 58);
            pictureBox2.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            pictureBox2.TabIndex = 4;
            pictureBox2.TabStop = false;
            // 
            // frmKeepPreviousBackupPlan
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            CancelButton = btnCancel;
            ClientSize = new System.Drawing.Size(568, 266);
            ControlBox = false;
            Controls.Add(pnlContainer);
            Controls.Add(panel1);
            Controls.Add(pnlTop2);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            MaximizeBox = false;
            MaximumSize = new System.Drawing.Size(584, 336);
            MinimizeBox = false;
            Name = "frmKeepPreviousBackupPlan";
            ShowIcon = false;
            ShowInTaskbar = false;
            StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            Text = "Continue using this Backup Plan?";
            pnlContainer.ResumeLayout(false);
            panel1.ResumeLayout(false);
            pnlTop2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(pictureBox2)).EndInit();
            ResumeLayout(false);
        }

        #endregion

        #region Properties

        public bool NewBackupPlan
        {
            get { return newBackupPlan; }
            set { newBackupPlan = value; }
        }

        public bool ReuseBackupPlan
        {
            get { return reuseBackupPlan; }
            set { reuseBackupPlan = value; }
        }

        #endregion

        /// <summary>
        /// The brand logo and icon replace the designer images, so this must run after
        /// InitializeComponent has created pictureBox2.
        /// </summary>
        public frmKeepPreviousBackupPlan()
        {
            InitializeComponent();
            pictureBox2.Image = Wormhole.Common.ProductBrandManager.ProductLogo_DarkBackground;
            Icon = Wormhole.Common.ProductBrandManager.ProductIcon;
        }

        #region EventHandlers

        private void btnCancel_Click(object sender, System.EventArgs e)
        {
            // Escape also lands here because this button is the form's CancelButton, and the
            // control box is hidden.
            DialogResult = DialogResult.Cancel;
            Close();
        }

        private void btnNew_Click(object sender, System.EventArgs e)
        {
            // Setting both flags keeps at most one of them true, even if the properties were set
            // before the dialog was shown.
            newBackupPlan = true; reuseBackupPlan = false;
            DialogResult = DialogResult.OK;
            Close();
        }

        private void btnReuse_Click(object sender, System.EventArgs e)
        {
            newBackupPlan = false; reuseBackupPlan = true;
            DialogResult = DialogResult.OK;
            Close();
        }

        #endregion
    }
}
