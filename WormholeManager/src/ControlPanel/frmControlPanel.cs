/*
 * Hosts the control panel and switches its main area between two modes kept in
 * UISystemController.ControlPanelMode. In Manager mode the menu sits on the left and the main area
 * shows the menu's active screen; in Browser mode the menu is hidden and the folder list sits
 * beside the browser view. The constructor publishes the menu through UISystemController.Menu,
 * wires the tool strip, menu, folder panel and device control events, loads the backup drive, then
 * shows the current mode. A 10000 ms timer polls the engine and the menu. Closing first asks about
 * unsaved changes, then stops the timer, detaches engine handlers and clears the shared menu
 * reference.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Wormhole.Common;
using Menu = Wormhole.Manager.ControlPanel.MenuControls.Menu;

namespace Wormhole.Manager.ControlPanel
{
    /// <summary>
    /// The control panel: the tool strip on top, and below it either the menu with the screen of
    /// the active menu item (Manager mode) or the list of backed-up folders and the restore
    /// browser (Browser mode).
    /// </summary>
    public class frmControlPanel : Form
    {
        private System.ComponentModel.IContainer components;
        private MainToolStrip mainToolStrip;
        private Panel pnlMenu;
        private Menu menu;
        private BackupDeviceControl backupDeviceControl;
        private Panel pnlMain;
        private BackupFoldersReviewPanel backupFoldersReviewPanel;
        private Wormhole.Manager.Common.Views.BrowserView browserView;
        private Timer tmrPoll;

        /// <summary>
        /// Opens the panel in the mode held by UISystemController.ControlPanelMode.
        /// </summary>
        public frmControlPanel()
        {
            InitializeComponent();
            Text = ProductBrandManager.ProductName + " Control Panel";
            Icon = ProductBrandManager.ProductIcon;
            // The menu is shared through UISystemController only while this form is open;
            // frmControlPanel_FormClosing sets it back to null.
            UISystemController.Menu = menu;
            mainToolStrip.ControlPanelForm = this;
            mainToolStrip.ShowBrowserEvent += new EventHandler(mainToolStrip_ShowBrowserEvent);
            menu.MainControlToggled += new EventHandler(menu_MainControlToggled);
            backupFoldersReviewPanel.EditModeClicked += new OnEditModeClicked(backupFoldersReviewPanel_EditModeClicked);
            backupDeviceControl.RefreshRequired += new EventHandler(backupDeviceControl_RefreshRequired);
            LoadDevice();
            // With no argument, ShowMode uses the mode the caller stored in
            // UISystemController.ControlPanelMode before constructing this form.
            ShowMode();
        }

        /// <summary>
        /// True when the screen shown in Manager mode holds changes that are not saved.
        /// </summary>
        public bool UnsavedChanges
        {
            // False in Browser mode or when the menu has no active screen, so closing the form
            // from Browser mode never prompts.
            get { return UISystemController.ControlPanelMode == Mode.Manager && menu.MainControl != null && menu.MainControl.UnsavedChanges; }
        }

        /// <summary>
        /// Switches to the given mode.
        /// </summary>
        public void ShowMode(Mode NewMode)
        {
            UISystemController.ControlPanelMode = NewMode;
            ShowMode();
        }

        private void ShowMode()
        {
            // Layout is suspended while the panel is emptied and refilled, so the docked controls
            // are arranged in one pass at ResumeLayout.
            pnlMain.SuspendLayout();
            pnlMain.Controls.Clear();
            if (UISystemController.ControlPanelMode == Mode.Browser)
            {
                pnlMenu.Visible = false;
                // Both views are reloaded every time Browser mode is entered, not only the first
                // time.
                backupFoldersReviewPanel.LoadModules();
                browserView.LoadSnapshot();
                // The Fill view is added before the Left-docked folder panel because docking lays
                // out the last-added control first. The panel therefore takes its 300 pixels on
                // the left, and the browser fills the rest.
                pnlMain.Controls.Add(browserView);
                pnlMain.Controls.Add(backupFoldersReviewPanel);
            }
            else
            {
                pnlMenu.Visible = true;
                ShowMainControl();
            }
            pnlMain.ResumeLayout();
            // Called after every mode change and after layout resumes, so the tool strip acts on
            // the mode just stored.
            mainToolStrip.ToggleButtons();
        }

        private void ShowMainControl()
        {
            // Shows whatever screen the menu currently holds; with none, the main area stays
            // empty. Reload is called each time the screen is placed, not only the first time.
            MainControlBase control = menu.MainControl;
            pnlMain.Controls.Clear();
            if (control != null)
            {
                control.Dock = DockStyle.Fill;
                pnlMain.Controls.Add(control);
                control.Reload();
            }
        }

        private void menu_MainControlToggled(object sender, EventArgs e)
        {
            // In Browser mode the menu is hidden, so the new screen is not placed until ShowMode
            // returns to Manager mode and calls ShowMainControl.
            if (UISystemController.ControlPanelMode == Mode.Manager)
            {
                ShowMainControl();
            }
        }

        private void mainToolStrip_ShowBrowserEvent(object sender, EventArgs e)
        {
            // The tool strip event toggles the mode. From Manager it goes to Browser unless the
            // user cancels the unsaved-changes prompt; from Browser it always goes back to
            // Manager.
            if (UISystemController.ControlPanelMode == Mode.Manager)
            {
                if (UnsavedChanges && MessageBox.Show(this, StatusMessages.GetMessageString("MENU_UNSAVEDCHANGES_MESSAGE"),
                    StatusMessages.GetMessageString("MENU_UNSAVEDCHANGES_TITLE"), MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.Cancel)
                {
                    return;
                }
                ShowMode(Mode.Browser);
            }
            else
            {
                ShowMode(Mode.Manager);
            }
        }

        /// <summary>
        /// Opens the folder panel at the chosen folder.
        /// </summary>
        private void backupFoldersReviewPanel_EditModeClicked(object sender, string Path)
        {
            // Manager mode is set before the menu switches to the folder panel. If the menu's
            // screen is not an AddRemoveFolderPanelContainer, or Path is empty, nothing is
            // expanded.
            ShowMode(Mode.Manager);
            menu.ToggleAddRemoveFolderPanel();
            AddRemoveFolderPanelContainer folders = menu.MainControl as AddRemoveFolderPanelContainer;
            if (folders != null && Path != "")
            {
                folders.ExpandTreeViewPath(Path);
            }
        }

        private void backupDeviceControl_RefreshRequired(object sender, EventArgs e)
        {
            LoadDevice();
        }

        /// <summary>
        /// Shows the chosen backup drive, or its name alone when it cannot be read.
        /// </summary>
        private void LoadDevice()
        {
            Wormhole.SystemController.MessageEventArgs args = null;
            LogicalDrive drive = null;
            // There are three cases. A readable drive is shown in full. If it cannot be read but a
            // chosen drive name exists, a LogicalDrive carrying only that name is shown. With no
            // chosen drive, null is passed.
            if (Wormhole.SystemController.SystemController.Instance.GetChosenDrive(ref drive, out args) == Definitions.ReturnResult.Success)
            {
                backupDeviceControl.LoadDevice(drive);
            }
            else if (Wormhole.SystemController.SystemController.Instance.ChosenDriveName() != null)
            {
                drive = new LogicalDrive();
                drive.Name = Wormhole.SystemController.SystemController.Instance.ChosenDriveName();
                backupDeviceControl.LoadDevice(drive);
            }
            else
            {
                backupDeviceControl.LoadDevice(null);
            }
        }

        /// <summary>
        /// Polls the engine and lets the menu refresh its counts.
        /// </summary>
        private void tmrPoll_Tick(object sender, EventArgs e)
        {
            Wormhole.SystemController.SystemController.Instance.PollStatus();
            // The menu updates only after the engine poll of the same tick.
            menu.UpdatePoll();
        }

        private void frmControlPanel_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Cancelling the prompt keeps the form open; ManagerContext.Exit checks for a form
            // that is still undisposed and abandons exiting.
            if (UnsavedChanges && MessageBox.Show(this, StatusMessages.GetMessageString("MENU_UNSAVEDCHANGES_MESSAGE"),
                StatusMessages.GetMessageString("MENU_UNSAVEDCHANGES_TITLE"), MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.Cancel)
            {
                e.Cancel = true;
                return;
            }
            // The timer and engine handlers are stopped before the screens are removed and
            // disposed, so no later tick or engine event reaches them through this form.
            tmrPoll.Enabled = false;
            mainToolStrip.UnregisterSystemControllerEventHandlers();
            menu.UnregisterSystemControllerEventHandlers();
            backupDeviceControl.UnregisterSystemControllerEventHandlers();
            // The main area is emptied before menu.DisposeControls, so no screen is still hosted
            // when the menu disposes it.
            pnlMain.Controls.Clear();
            menu.DisposeControls();
            UISystemController.Menu = null;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.mainToolStrip = new MainToolStrip();
            this.pnlMenu = new Panel();
            this.menu = new Menu();
            this.backupDeviceControl = new BackupDeviceControl();
            this.pnlMain = new Panel();
            this.backupFoldersReviewPanel = new BackupFoldersReviewPanel();
            this.browserView = new Wormhole.Manager.Common.Views.BrowserView();
            this.tmrPoll = new Timer(this.components);
            this.pnlMenu.SuspendLayout();
            this.SuspendLayout();
            // 
            // mainToolStrip
            // 
            this.mainToolStrip.Dock = DockStyle.Top;
            this.mainToolStrip.Name = "mainToolStrip";
            // 
            // pnlMenu
            // 
            this.pnlMenu.BackColor = Color.WhiteSmoke;
            this.pnlMenu.Controls.Add(this.menu);
            this.pnlMenu.Controls.Add(this.backupDeviceControl);
            this.pnlMenu.Dock = DockStyle.Left;
            this.pnlMenu.Name = "pnlMenu";
            this.pnlMenu.Padding = new Padding(5);
            this.pnlMenu.Width = 270;
            // 
            // menu
            // 
            this.menu.Dock = DockStyle.Top;
            this.menu.Name = "menu";
            // 
            // backupDeviceControl
            // 
            this.backupDeviceControl.Dock = DockStyle.Bottom;
            this.backupDeviceControl.Name = "backupDeviceControl";
            this.backupDeviceControl.Height = 90;
            // 
            // pnlMain
            // 
            this.pnlMain.BackColor = Color.White;
            this.pnlMain.Dock = DockStyle.Fill;
            this.pnlMain.Name = "pnlMain";
            // 
            // backupFoldersReviewPanel
            // 
            this.backupFoldersReviewPanel.Dock = DockStyle.Left;
            this.backupFoldersReviewPanel.Name = "backupFoldersReviewPanel";
            this.backupFoldersReviewPanel.Width = 300;
            // 
            // browserView
            // 
            this.browserView.Dock = DockStyle.Fill;
            this.browserView.Name = "browserView";
            // 
            // tmrPoll
            // 
            this.tmrPoll.Interval = 10000;
            this.tmrPoll.Enabled = true;
            this.tmrPoll.Tick += new EventHandler(this.tmrPoll_Tick);
            // 
            // frmControlPanel
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(960, 680);
            this.Controls.Add(this.pnlMain);
            this.Controls.Add(this.pnlMenu);
            this.Controls.Add(this.mainToolStrip);
            this.MinimumSize = new Size(800, 600);
            this.Name = "frmControlPanel";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.FormClosing += new FormClosingEventHandler(this.frmControlPanel_FormClosing);
            this.pnlMenu.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
