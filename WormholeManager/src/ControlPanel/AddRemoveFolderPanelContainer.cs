using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Wormhole.Manager.ControlPanel
{
	/// <summary>
	/// Replacement for the add/remove panel for the new winform design
	/// </summary>
	public class AddRemoveFolderPanelContainer : MainControlBase
	{

		#region Private members

		private AddRemoveFolderPanel addRemoveFolderPanel1;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.addRemoveFolderPanel1 = new Wormhole.Manager.ControlPanel.AddRemoveFolderPanel();
            this.SuspendLayout();
            // 
            // addRemoveFolderPanel1
            // 
            this.addRemoveFolderPanel1.BackColor = System.Drawing.Color.Transparent;
            this.addRemoveFolderPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.addRemoveFolderPanel1.Location = new System.Drawing.Point(0, 0);
            this.addRemoveFolderPanel1.Name = "addRemoveFolderPanel1";
            this.addRemoveFolderPanel1.Size = new System.Drawing.Size(501, 348);
            this.addRemoveFolderPanel1.TabIndex = 0;
            // 
            // AddRemoveFolderPanelContainer
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.addRemoveFolderPanel1);
            this.Name = "AddRemoveFolderPanelContainer";
            this.Size = new System.Drawing.Size(501, 348);
            this.ResumeLayout(false);

        }
		#endregion

		#endregion

		#region Constructor

		/// <summary>
		/// Constructor
		/// </summary>
		public AddRemoveFolderPanelContainer()
		{
			// The child panel's browser is set up once here. Callers of SetupFileSystemBrowser
			// below set it up again.
			InitializeComponent();

			addRemoveFolderPanel1.SetupFileSystemBrowser();
		}

		#endregion

		#region Public methods

		public void SetupFileSystemBrowser()
		{
			addRemoveFolderPanel1.SetupFileSystemBrowser();
		}

		/// <summary>
		/// Passes the path through unchanged to the child panel.
		/// </summary>
		public void ExpandTreeViewPath(string Path)
		{
			addRemoveFolderPanel1.ExpandTreeViewPath(Path);
		}

		#endregion

		#region Public properties

		/// <summary>
		/// Change UnsavedChanges to refer directly to the child control and avoid being recursive
		/// </summary>
		public override bool UnsavedChanges
		{
			get
			{
				return addRemoveFolderPanel1.UnsavedChanges;
			}
			set
			{
				base.UnsavedChanges = value;
			}
		}

		#endregion
	}
}
