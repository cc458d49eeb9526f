#pragma warning disable 108 // Method ... hides inherited method

namespace Wormhole.Manager.SetupWizard
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    public class BreadCrumbsControl : System.Windows.Forms.UserControl
	{
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripLabel lbl1;
        private System.Windows.Forms.ToolStripLabel lbl2;
        private System.Windows.Forms.ToolStripLabel lbl3;
        private System.Windows.Forms.ToolStripLabel lbl4;
        private System.Windows.Forms.ToolStripLabel toolStripLabel1;
        private System.Windows.Forms.ToolStripLabel lbl4b;
        private System.Windows.Forms.ToolStripLabel lbl3b;
        private System.Windows.Forms.ToolStripLabel lbl2b;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if(disposing && (components != null))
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
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.toolStripLabel1 = new System.Windows.Forms.ToolStripLabel();
            this.lbl1 = new System.Windows.Forms.ToolStripLabel();
            this.lbl2 = new System.Windows.Forms.ToolStripLabel();
            this.lbl3 = new System.Windows.Forms.ToolStripLabel();
            this.lbl4b = new System.Windows.Forms.ToolStripLabel();
            this.lbl3b = new System.Windows.Forms.ToolStripLabel();
            this.lbl2b = new System.Windows.Forms.ToolStripLabel();
            this.lbl4 = new System.Windows.Forms.ToolStripLabel();
            this.toolStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // toolStrip1
            // 
            this.toolStrip1.BackColor = System.Drawing.Color.Transparent;
            this.toolStrip1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.toolStrip1.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripLabel1,
            this.lbl1,
            this.lbl2,
            this.lbl3,
            this.lbl4b,
            this.lbl3b,
            this.lbl2b,
            this.lbl4});
            this.toolStrip1.Location = new System.Drawing.Point(0, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(650, 28);
            this.toolStrip1.TabIndex = 8;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // toolStripLabel1
            // 
            this.toolStripLabel1.Name = "toolStripLabel1";
            this.toolStripLabel1.Size = new System.Drawing.Size(19, 25);
            this.toolStripLabel1.Text = "    ";
            // 
            // lbl1
            // 
            this.lbl1.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.lbl1.Font = new System.Drawing.Font("Tahoma", 10F);
            this.lbl1.ForeColor = System.Drawing.Color.Black;
            this.lbl1.Image = global::Wormhole.Manager.Properties.Resources.SaveSmall16;
            this.lbl1.Name = "lbl1";
            this.lbl1.Size = new System.Drawing.Size(305, 25);
            this.lbl1.Text = "Welcome to the [%Product Name%] Setup Wizard...    ";
            // 
            // lbl2
            // 
            this.lbl2.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.lbl2.Font = new System.Drawing.Font("Tahoma", 10F);
            this.lbl2.ForeColor = System.Drawing.Color.Black;
            this.lbl2.Image = global::Wormhole.Manager.Properties.Resources.nextSmall16;
            this.lbl2.Name = "lbl2";
            this.lbl2.Size = new System.Drawing.Size(259, 25);
            this.lbl2.Text = "Step 1 of 3: Choose what to backup...    ";
            // 
            // lbl3
            // 
            this.lbl3.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.lbl3.Font = new System.Drawing.Font("Tahoma", 10F);
            this.lbl3.ForeColor = System.Drawing.Color.Black;
            this.lbl3.Image = global::Wormhole.Manager.Properties.Resources.nextSmall16;
            this.lbl3.Name = "lbl3";
            this.lbl3.Size = new System.Drawing.Size(283, 17);
            this.lbl3.Text = "Step 2 of 3: Choose where to backup to...    ";
            // 
            // lbl4b
            // 
            this.lbl4b.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.lbl4b.Font = new System.Drawing.Font("Tahoma", 10F);
            this.lbl4b.ForeColor = System.Drawing.Color.Black;
            this.lbl4b.Image = global::Wormhole.Manager.Properties.Resources.nextSmall16;
            this.lbl4b.Name = "lbl4b";
            this.lbl4b.Size = new System.Drawing.Size(299, 17);
            this.lbl4b.Text = "Step 3 of 3: Restore the selected Backup Plan...";
            // 
            // lbl3b
            // 
            this.lbl3b.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.lbl3b.Font = new System.Drawing.Font("Tahoma", 10F);
            this.lbl3b.ForeColor = System.Drawing.Color.Black;
            this.lbl3b.Image = global::Wormhole.Manager.Properties.Resources.nextSmall16;
            this.lbl3b.Name = "lbl3b";
            this.lbl3b.Size = new System.Drawing.Size(391, 17);
            this.lbl3b.Text = "Step 2 of 3: Review which folders are available to be restored...";
            // 
            // lbl2b
            // 
            this.lbl2b.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.lbl2b.Font = new System.Drawing.Font("Tahoma", 10F);
            this.lbl2b.ForeColor = System.Drawing.Color.Black;
            this.lbl2b.Image = global::Wormhole.Manager.Properties.Resources.nextSmall16;
            this.lbl2b.Name = "lbl2b";
            this.lbl2b.Size = new System.Drawing.Size(296, 17);
            this.lbl2b.Text = "Step 2 of 3: Choose a Backup Plan to restore...";
            // 
            // lbl4
            // 
            this.lbl4.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.lbl4.Font = new System.Drawing.Font("Tahoma", 10F);
            this.lbl4.ForeColor = System.Drawing.Color.Black;
            this.lbl4.Image = global::Wormhole.Manager.Properties.Resources.nextSmall16;
            this.lbl4.Name = "lbl4";
            this.lbl4.Size = new System.Drawing.Size(157, 17);
            this.lbl4.Text = "Step 3 of 3: Summary...";
            // 
            // BreadCrumbsControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Transparent;
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.Controls.Add(this.toolStrip1);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Name = "BreadCrumbsControl";
            this.Size = new System.Drawing.Size(650, 28);
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
		#endregion

        public BreadCrumbsControl() { 
            InitializeComponent();
            lbl1.Text = lbl1.Text.Replace("[%Product Name%]",Wormhole.Common.ProductBrandManager.ProductName);
        }

        public void ToggleStage(int StageNumber)
        {
            switch (StageNumber)
            {
                case 1:
                    lbl1.Image = Wormhole.Manager.Properties.Resources.nextSmall16;
                    lbl2.Image = Wormhole.Manager.Properties.Resources.nextSmall16;
                    lbl3.Image = Wormhole.Manager.Properties.Resources.nextSmall16;
                    lbl4.Image = Wormhole.Manager.Properties.Resources.nextSmall16;

                    lbl1.Visible = true;
                    lbl2.Visible = false;
                    lbl3.Visible = false;
                    lbl4.Visible = false;

                    lbl2b.Visible = false;
                    lbl3b.Visible = false;
                    lbl4b.Visible = false;
                    break;
                case 2:
                    lbl1.Image = Wormhole.Manager.Properties.Resources.SaveSmall16;
                    lbl2.Image = Wormhole.Manager.Properties.Resources.nextSmall16;
                    lbl3.Image = Wormhole.Manager.Properties.Resources.nextSmall16;
                    lbl4.Image = Wormhole.Manager.Properties.Resources.nextSmall16;
                    lbl1.Visible = false;
                    lbl2.Visible = true;
                    lbl3.Visible = false;
                    lbl4.Visible = false;

                    lbl2b.Visible = false;
                    lbl3b.Visible = false;
                    lbl4b.Visible = false;
                    break;
                case 3:
                    lbl1.Image = Wormhole.Manager.Properties.Resources.SaveSmall16;
                    lbl2.Image = Wormhole.Manager.Properties.Resources.SaveSmall16;
                    lbl3.Image = Wormhole.Manager.Properties.Resources.nextSmall16;
                    lbl4.Image = Wormhole.Manager.Properties.Resources.nextSmall16;
                    lbl1.Visible = false;
                    lbl2.Visible = false;
                    lbl3.Visible = true;
                    lbl4.Visible = false;

                    lbl2b.Visible = false;
                    lbl3b.Visible = false;
                    lbl4b.Visible = false;
                    break;
                case 4:
                    lbl1.Image = Wormhole.Manager.Properties.Resources.SaveSmall16;
                    lbl2.Image = Wormhole.Manager.Properties.Resources.SaveSmall16;
                    lbl3.Image = Wormhole.Manager.Properties.Resources.SaveSmall16;
                    lbl4.Image = Wormhole.Manager.Properties.Resources.nextSmall16;

                    lbl1.Visible = false;
                    lbl2.Visible = false;
                    lbl3.Visible = false;
                    lbl4.Visible = true;

                    lbl2b.Visible = false;
                    lbl3b.Visible = false;
                    lbl4b.Visible = false;
                    break;
                case 5:
                    lbl1.Image = Wormhole.Manager.Properties.Resources.SaveSmall16;
                    lbl2b.Image = Wormhole.Manager.Properties.Resources.SaveSmall16;
                    lbl3b.Image = Wormhole.Manager.Properties.Resources.SaveSmall16;
                    lbl4b.Image = Wormhole.Manager.Properties.Resources.nextSmall16;
                    lbl1.Visible = false;
                    lbl2.Visible = false;
                    lbl3.Visible = false;
                    lbl4.Visible = false;

                    lbl2b.Visible = true;
                    lbl3b.Visible = false;
                    lbl4b.Visible = false;
                    break;
                case 6:
                    lbl1.Image = Wormhole.Manager.Properties.Resources.SaveSmall16;
                    lbl2b.Image = Wormhole.Manager.Properties.Resources.SaveSmall16;
                    lbl3b.Image = Wormhole.Manager.Properties.Resources.SaveSmall16;
                    lbl4b.Image = Wormhole.Manager.Properties.Resources.nextSmall16;

                    lbl1.Visible = false;
                    lbl2.Visible = false;
                    lbl3.Visible = false;
                    lbl4.Visible = false;

                    lbl2b.Visible = false;
                    lbl3b.Visible = true;
                    lbl4b.Visible = false;
                    break;
                case 7:
                    lbl1.Image = Wormhole.Manager.Properties.Resources.SaveSmall16;
                    lbl2b.Image = Wormhole.Manager.Properties.Resources.SaveSmall16;
                    lbl3b.Image = Wormhole.Manager.Properties.Resources.SaveSmall16;
                    lbl4b.Image = Wormhole.Manager.Properties.Resources.nextSmall16;
                    lbl1.Visible = false;
                    lbl2.Visible = false;
                    lbl3.Visible = false;
                    lbl4.Visible = false;

                    lbl2b.Visible = false;
                    lbl3b.Visible = false;
                    lbl4b.Visible = true;
                    break;
            }
        }


    }
}
