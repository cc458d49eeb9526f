/*
 * A WinForms control that stacks five menu items (dashboard, reports, advanced settings, email
 * notifications, backup folder selection) and keeps exactly one of them active. When an item is
 * picked, the control marks that item active, switches MainControl to the item's panel and raises
 * MainControlToggled so the host can show the new panel. Before any switch, if the current panel
 * reports unsaved changes, an OK/Cancel box asks for confirmation, and Cancel leaves everything as
 * it was. On Load a loading placeholder is shown and clicks are ignored until a 2000 ms timer
 * switches to the dashboard.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Wormhole.Common;

namespace Wormhole.Manager.ControlPanel.MenuControls
{
	public class Menu : UserControl
	{
		/// <summary>
		/// Raised after every change of MainControl, including the load-time placeholder and the
		/// timer switch; it carries no data, so handlers read MainControl.
		/// </summary>
		public event EventHandler MainControlToggled;
		/// <summary>
		/// Starts as a plain MainControlBase so the UnsavedChanges checks have an object to query
		/// before any item has been chosen.
		/// </summary>
		private MainControlBase mainControl = new MainControlBase();
		public MainControlBase MainControl
		{
			get
			{
				return mainControl;
			}
			set
			{
				mainControl = value;
			}
		}

		public Menu()
		{
			InitializeComponent();
			// Any item resize recomputes this control's height in mni_Resize.
			this.mniDashboard.Resize += new EventHandler(mni_Resize);
			this.mniReports.Resize += new EventHandler(mni_Resize);
			this.mniSettings.Resize += new EventHandler(mni_Resize);
            this.mniNotifications.Resize += new EventHandler(mni_Resize);
            this.mniAddRemoveFolders.Resize += new EventHandler(mni_Resize);
		}

		/// <summary>
		/// Forwards to all five items in a fixed order; the matching unregister call below mirrors
		/// it.
		/// </summary>
		public virtual void RegisterSystemControllerEventHandlers()
		{
			mniDashboard.RegisterSystemControllerEventHandlers();
			mniReports.RegisterSystemControllerEventHandlers();
			mniSettings.RegisterSystemControllerEventHandlers();
            mniNotifications.RegisterSystemControllerEventHandlers();
            mniAddRemoveFolders.RegisterSystemControllerEventHandlers();
		}

		public virtual void UnregisterSystemControllerEventHandlers()
		{
			mniDashboard.UnregisterSystemControllerEventHandlers();
			mniReports.UnregisterSystemControllerEventHandlers();
			mniSettings.UnregisterSystemControllerEventHandlers();
            mniNotifications.UnregisterSystemControllerEventHandlers();
            mniAddRemoveFolders.UnregisterSystemControllerEventHandlers();
        }

		/// <summary>
		/// Only the reports item receives poll updates.
		/// </summary>
		public void UpdatePoll()
		{
			mniReports.UpdatePoll();
		}

		private void mni_Resize(object sender, EventArgs e)
		{
            // With every item at its designer height of 36, the height is 5 * 36 + 30 = 210.
            Height = mniDashboard.Height + mniReports.Height + mniSettings.Height + 
                mniNotifications.Height + mniAddRemoveFolders.Height + 30;
		}

		/// <summary>
		/// Unlike the click handlers this does not check startingup, so during startup it still
		/// switches to reports, and the later timer tick then switches back to the dashboard.
		/// </summary>
		public void FireReportButton(bool BackupHistory, bool ChangedFiles, bool BackupErrors)
		{
			if(MainControl.UnsavedChanges)
			{
				if (MessageBox.Show(this, StatusMessages.GetMessageString("MENU_UNSAVEDCHANGES_MESSAGE"), 
					StatusMessages.GetMessageString("MENU_UNSAVEDCHANGES_TITLE"), 
					MessageBoxButtons.OKCancel, MessageBoxIcon.Question) 
					== DialogResult.Cancel)
				{
					return;
				}
			}

			// The three flags reach the reports item only after the unsaved-changes prompt passes,
			// so Cancel leaves the item untouched.
			mniReports.FireReportButton(BackupHistory, ChangedFiles, BackupErrors);

			mniDashboard.Active = false;
			mniReports.Active = true;
			mniSettings.Active = false;
            mniNotifications.Active = false;
            mniAddRemoveFolders.Active = false;

			// MainControl must be set before the event fires, because handlers read it to find the
			// new panel.
			MainControl = mniReports.MainControl;	

			if (MainControlToggled != null)
			{
				MainControlToggled(this, new EventArgs());
			}
		}

		/// <summary>
		/// True from Load until the first timer tick; while it is set, every menu click handler
		/// returns at once.
		/// </summary>
		private bool startingup = false;
		private void mniDashboard_ButtonClicked(object sender, EventArgs e)
		{
			if (startingup)
			{
				return;
			}
			// OK lets the switch go ahead even though the current panel has unsaved changes;
			// Cancel aborts it.
			if(MainControl.UnsavedChanges)
			{
				if (MessageBox.Show(this, StatusMessages.GetMessageString("MENU_UNSAVEDCHANGES_MESSAGE"), 
					StatusMessages.GetMessageString("MENU_UNSAVEDCHANGES_TITLE"), 
					MessageBoxButtons.OKCancel, MessageBoxIcon.Question) 
					== DialogResult.Cancel)
				{
					return;
				}
			}

			// All five Active flags are set on every switch so that only the chosen item stays
			// highlighted.
			mniDashboard.Active = true;
			mniReports.Active = false;
			mniSettings.Active = false;
            mniNotifications.Active = false;
            mniAddRemoveFolders.Active = false;

			MainControl = mniDashboard.MainControl;	

			if (MainControlToggled != null)
			{
				MainControlToggled(this, new EventArgs());
			}
		}

		private void mniReports_ButtonClicked(object sender, EventArgs e)
		{
			if (startingup)
			{
				return;
			}
			if(MainControl.UnsavedChanges)
			{
				if (MessageBox.Show(this, StatusMessages.GetMessageString("MENU_UNSAVEDCHANGES_MESSAGE"), 
					StatusMessages.GetMessageString("MENU_UNSAVEDCHANGES_TITLE"), 
					MessageBoxButtons.OKCancel, MessageBoxIcon.Question) 
					== DialogResult.Cancel)
				{
					return;
				}
			}

			mniDashboard.Active = false;
			mniReports.Active = true;
			mniSettings.Active = false;
            mniNotifications.Active = false;
            mniAddRemoveFolders.Active = false;

			MainControl = mniReports.MainControl;	

			if (MainControlToggled != null)
			{
				MainControlToggled(this, new EventArgs());
			}
		}

		private void mniSettings_ButtonClicked(object sender, EventArgs e)
		{
			if (startingup)
			{
				return;
			}
			if(MainControl.UnsavedChanges)
			{
				if (MessageBox.Show(this, StatusMessages.GetMessageString("MENU_UNSAVEDCHANGES_MESSAGE"), 
					StatusMessages.GetMessageString("MENU_UNSAVEDCHANGES_TITLE"), 
					MessageBoxButtons.OKCancel, MessageBoxIcon.Question) 
					== DialogResult.Cancel)
				{
					return;
				}
			}

			mniDashboard.Active = false;
			mniReports.Active = false;
			mniSettings.Active = true;
            mniNotifications.Active = false;
            mniAddRemoveFolders.Active = false;

			MainControl = mniSettings.MainControl;	

			if (MainControlToggled != null)
			{
				MainControlToggled(this, new EventArgs());
			}
		}

        private void notificationsMenuItem1_ButtonClicked(object sender, EventArgs e)
        {
            if (startingup)
            {
                return;
            }
            if (MainControl.UnsavedChanges)
            {
                if (MessageBox.Show(this, StatusMessages.GetMessageString("MENU_UNSAVEDCHANGES_MESSAGE"),
                    StatusMessages.GetMessageString("MENU_UNSAVEDCHANGES_TITLE"),
                    MessageBoxButtons.OKCancel, MessageBoxIcon.Question) 
                    == DialogResult.Cancel)
                {
                    return;
                }
            }

            mniDashboard.Active = false;
            mniReports.Active = false;
            mniSettings.Active = false;
            mniNotifications.Active = true;
            mniAddRemoveFolders.Active = false;

            //refresh notifications
            ((ControlPanel.SettingsControl.MailNotificationSettingsControl)
                this.mniNotifications.MainControl).LoadSettings();

            // The notifications panel is cast and reloaded on every visit, before the switch is
            // announced, so the host shows freshly loaded values. If the panel were some other
            // type, the cast would throw InvalidCastException.
            MainControl = mniNotifications.MainControl;

            if (MainControlToggled != null)
            {
                MainControlToggled(this, new EventArgs());
            }
        }

        private void mniAddRemoveFolders_ButtonClicked(object sender, EventArgs e)
        {
            ToggleAddRemoveFolderPanel();
        }

        /// <summary>
        /// Public so other code can open the folder selection panel through the same startup guard
        /// and confirmation as a click.
        /// </summary>
        public void ToggleAddRemoveFolderPanel()
        {
            if (startingup)
            {
                return;
            }
            if (MainControl.UnsavedChanges)
            {
                if (MessageBox.Show(this, StatusMessages.GetMessageString("MENU_UNSAVEDCHANGES_MESSAGE"),
                    StatusMessages.GetMessageString("MENU_UNSAVEDCHANGES_TITLE"),
                    MessageBoxButtons.OKCancel, MessageBoxIcon.Question)
                    == DialogResult.Cancel)
                {
                    return;
                }
            }

            mniDashboard.Active = false;
            mniReports.Active = false;
            mniSettings.Active = false;
            mniNotifications.Active = false;
            mniAddRemoveFolders.Active = true;

            ((AddRemoveFolderPanelContainer)this.mniAddRemoveFolders.MainControl).SetupFileSystemBrowser();

            // SetupFileSystemBrowser runs before the panel becomes MainControl, so the browser is
            // ready when the host displays it.
            MainControl = mniAddRemoveFolders.MainControl;

            if (MainControlToggled != null)
            {
                MainControlToggled(this, new EventArgs());
            }
        }

		/// <summary>
		/// Only the dashboard item is marked active here, while MainControl is a loading
		/// placeholder rather than the dashboard's panel.
		/// </summary>
		private void Menu_Load(object sender, EventArgs e)
		{
			startingup = true;

			mniDashboard.Active = true;
			MainControl = new MenuLoadingControl();

			if (MainControlToggled != null)
			{
				MainControlToggled(this, new EventArgs());
			}

			// Starts the 2000 ms pause, whose interval is set in InitializeComponent; clicks stay
			// blocked until it ticks.
			tmrPause.Enabled = true;
		}

		private void tmrPause_Tick(object sender, EventArgs e)
		{
			// The timer is disabled first so this tick runs only once.
			tmrPause.Enabled = false;
			startingup = false;

			mniDashboard.Active = true;
			MainControl = mniDashboard.MainControl;

			if (MainControlToggled != null)
			{
				MainControlToggled(this, new EventArgs());
			}
		}

		/// <summary>
		/// Asks the reports, dashboard, settings and notifications items, in that order, to dispose
		/// their controls.
		/// </summary>
		public void DisposeControls()
		{
			mniReports.DisposeControls();
			mniDashboard.DisposeControls();
			mniSettings.DisposeControls();
            mniNotifications.DisposeControls();
		}

		#region Component Designer generated code
		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Only managed disposal releases the designer container, which owns the timer.
			if( disposing )
			{
				if(components != null)
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;
        /// <summary>
        /// The five menu items are docked Top, so their combined heights drive mni_Resize.
        /// </summary>
        private DashboardMenuItem mniDashboard;
        private NotificationsMenuItem mniNotifications;
        private ReportsMenuItem mniReports;
        private SettingsMenuItem mniSettings;
        private Timer tmrPause;
        private AddRemoveFoldersMenuItem mniAddRemoveFolders;

		/// <summary>
		/// The Top-docked items are added in reverse order, so the dashboard, added last, sits at
		/// the top, matching their locations from 0 down to 144 in steps of 36.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Menu));
            this.tmrPause = new System.Windows.Forms.Timer(this.components);
            this.mniAddRemoveFolders = new Wormhole.Manager.ControlPanel.MenuControls.AddRemoveFoldersMenuItem();
            this.mniNotifications = new Wormhole.Manager.ControlPanel.MenuControls.NotificationsMenuItem();
            this.mniSettings = new Wormhole.Manager.ControlPanel.MenuControls.SettingsMenuItem();
            this.mniReports = new Wormhole.Manager.ControlPanel.MenuControls.ReportsMenuItem();
            this.mniDashboard = new Wormhole.Manager.ControlPanel.MenuControls.DashboardMenuItem();
            this.SuspendLayout();
            // 
            // tmrPause
            // 
            this.tmrPause.Interval = 2000;
            this.tmrPause.Tick += new System.EventHandler(this.tmrPause_Tick);
            // 
            // mniAddRemoveFolders
            // 
            this.mniAddRemoveFolders.Active = false;
            this.mniAddRemoveFolders.ActiveColor = System.Drawing.Color.AliceBlue;
            this.mniAddRemoveFolders.BackColor = System.Drawing.Color.Transparent;
            this.mniAddRemoveFolders.Caption = "Select Backup Folders";
            this.mniAddRemoveFolders.CaptionColor = System.Drawing.Color.DimGray;
            this.mniAddRemoveFolders.Dock = System.Windows.Forms.DockStyle.Top;
            this.mniAddRemoveFolders.DownColor = System.Drawing.Color.Peru;
            this.mniAddRemoveFolders.HighlightedColor = System.Drawing.Color.Orange;
            this.mniAddRemoveFolders.Icon = global::Wormhole.Manager.Properties.Resources.Normal24;
            this.mniAddRemoveFolders.Location = new System.Drawing.Point(0, 144);
            this.mniAddRemoveFolders.Name = "mniAddRemoveFolders";
            this.mniAddRemoveFolders.Padding = new System.Windows.Forms.Padding(0, 0, 0, 4);
            this.mniAddRemoveFolders.Size = new System.Drawing.Size(260, 36);
            this.mniAddRemoveFolders.TabIndex = 4;
            this.mniAddRemoveFolders.ButtonClicked += new System.EventHandler(this.mniAddRemoveFolders_ButtonClicked);
            // 
            // mniNotifications
            // 
            this.mniNotifications.Active = false;
            this.mniNotifications.ActiveColor = System.Drawing.Color.AliceBlue;
            this.mniNotifications.BackColor = System.Drawing.Color.Transparent;
            this.mniNotifications.Caption = "Email Notifications";
            this.mniNotifications.CaptionColor = System.Drawing.Color.DimGray;
            this.mniNotifications.Dock = System.Windows.Forms.DockStyle.Top;
            this.mniNotifications.DownColor = System.Drawing.Color.Peru;
            this.mniNotifications.HighlightedColor = System.Drawing.Color.Orange;
            this.mniNotifications.Icon = ((System.Drawing.Image)(resources.GetObject("mniNotifications.Icon")));
            this.mniNotifications.Location = new System.Drawing.Point(0, 108);
            this.mniNotifications.Name = "mniNotifications";
            this.mniNotifications.Padding = new System.Windows.Forms.Padding(0, 0, 0, 4);
            this.mniNotifications.Size = new System.Drawing.Size(260, 36);
            this.mniNotifications.TabIndex = 3;
            this.mniNotifications.ButtonClicked += new System.EventHandler(this.notificationsMenuItem1_ButtonClicked);
            // 
            // mniSettings
            // 
            this.mniSettings.Active = false;
            this.mniSettings.ActiveColor = System.Drawing.Color.AliceBlue;
            this.mniSettings.BackColor = System.Drawing.Color.Transparent;
            this.mniSettings.Caption = "Advanced Settings";
            this.mniSettings.CaptionColor = System.Drawing.Color.DimGray;
            this.mniSettings.Dock = System.Windows.Forms.DockStyle.Top;
            this.mniSettings.DownColor = System.Drawing.Color.Peru;
            this.mniSettings.HighlightedColor = System.Drawing.Color.Orange;
            this.mniSettings.Icon = ((System.Drawing.Image)(resources.GetObject("mniSettings.Icon")));
            this.mniSettings.Location = new System.Drawing.Point(0, 72);
            this.mniSettings.Name = "mniSettings";
            this.mniSettings.Padding = new System.Windows.Forms.Padding(0, 0, 0, 4);
            this.mniSettings.Size = new System.Drawing.Size(260, 36);
            this.mniSettings.TabIndex = 2;
            this.mniSettings.ButtonClicked += new System.EventHandler(this.mniSettings_ButtonClicked);
            // 
            // mniReports
            // 
            this.mniReports.Active = false;
            this.mniReports.ActiveColor = System.Drawing.Color.AliceBlue;
            this.mniReports.BackColor = System.Drawing.Color.Transparent;
            this.mniReports.Caption = "Reports";
            this.mniReports.CaptionColor = System.Drawing.Color.DimGray;
            this.mniReports.Dock = System.Windows.Forms.DockStyle.Top;
            this.mniReports.DownColor = System.Drawing.Color.Peru;
            this.mniReports.HighlightedColor = System.Drawing.Color.Orange;
            this.mniReports.Icon = ((System.Drawing.Image)(resources.GetObject("mniReports.Icon")));
            this.mniReports.Location = new System.Drawing.Point(0, 36);
            this.mniReports.Name = "mniReports";
            this.mniReports.Padding = new System.Windows.Forms.Padding(0, 0, 0, 4);
            this.mniReports.Size = new System.Drawing.Size(260, 36);
            this.mniReports.TabIndex = 1;
            this.mniReports.ButtonClicked += new System.EventHandler(this.mniReports_ButtonClicked);
            // 
            // mniDashboard
            // 
            this.mniDashboard.Active = false;
            this.mniDashboard.ActiveColor = System.Drawing.Color.AliceBlue;
            this.mniDashboard.BackColor = System.Drawing.Color.Transparent;
            this.mniDashboard.Caption = "Dashboard";
            this.mniDashboard.CaptionColor = System.Drawing.Color.DimGray;
            this.mniDashboard.Dock = System.Windows.Forms.DockStyle.Top;
            this.mniDashboard.DownColor = System.Drawing.Color.Peru;
            this.mniDashboard.HighlightedColor = System.Drawing.Color.Orange;
            this.mniDashboard.Icon = ((System.Drawing.Image)(resources.GetObject("mniDashboard.Icon")));
            this.mniDashboard.Location = new System.Drawing.Point(0, 0);
            this.mniDashboard.Name = "mniDashboard";
            this.mniDashboard.Padding = new System.Windows.Forms.Padding(0, 0, 0, 4);
            this.mniDashboard.Size = new System.Drawing.Size(260, 36);
            this.mniDashboard.TabIndex = 0;
            this.mniDashboard.ButtonClicked += new System.EventHandler(this.mniDashboard_ButtonClicked);
            // 
            // Menu
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Transparent;
            this.Controls.Add(this.mniAddRemoveFolders);
            this.Controls.Add(this.mniNotifications);
            this.Controls.Add(this.mniSettings);
            this.Controls.Add(this.mniReports);
            this.Controls.Add(this.mniDashboard);
            this.Margin = new System.Windows.Forms.Padding(3, 0, 3, 3);
            this.Name = "Menu";
            this.Size = new System.Drawing.Size(260, 209);
            this.Load += new System.EventHandler(this.Menu_Load);
            this.ResumeLayout(false);

		}
		#endregion
    }
}
