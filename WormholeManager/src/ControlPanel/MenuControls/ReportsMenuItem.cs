/*
 * A collapsible control-panel menu entry with three sub-items that each swap the panel's main
 * control to a report view: backup history, changed files or backup errors. Clicking the header
 * itself shows the summary screen instead. The system controller's snapshot and change-check
 * events trigger a recount of messages, marshalled onto the UI thread. The count drives an error
 * badge on the header and the "Backup Errors" sub-item. ToggleActive resizes the item for expanded
 * or collapsed state and re-runs the same refresh.
 */
using System;
using Wormhole.Manager.ControlPanel.ErrorControl;
using Wormhole.Manager.ControlPanel.HistoryControl;
using Wormhole.SystemController;
using Wormhole.Common;
using System.Reflection;
using Wormhole.Manager.ControlPanel.ChangesControl;
using Wormhole.UICommon;

namespace Wormhole.Manager.ControlPanel.MenuControls
{
    public partial class ReportsMenuItem : MenuItem
    {
        /// <summary>
        /// Each report view is created once and kept, so switching sub-items only reassigns
        /// MainControl to the same instance and never rebuilds a view.
        /// </summary>
        HistoryControl.HistoryControl historyControl = new HistoryControl.HistoryControl();
        ChangesControl.ChangesControl changesControl = new ChangesControl.ChangesControl();
        ErrorControl.ErrorControl errorControl = new ErrorControl.ErrorControl();
        ReportMainScreen reportMainScreen;
        
        #region Constructor
        public ReportsMenuItem()
            : base()
        {
            InitializeComponent();

            // Runs after InitializeComponent because it reads pnlErrors, lblErrors and
            // mniBackupErrors; the badge state is correct before any controller event arrives.
            UpdatePoll();
            RegisterSystemControllerEventHandlers();

            // The summary screen receives this item so it can call back into it, for example
            // through FireReportButton.
            reportMainScreen = new ReportMainScreen(this);
            this.MainControl = reportMainScreen;

            mniBackupHistory.ButtonClicked   += new EventHandler(mniBackupHistory_ButtonClicked  );
            mniBackupErrors.ButtonClicked    += new EventHandler(mniBackupErrors_ButtonClicked   );
            mniChangedFiles.ButtonClicked    += new EventHandler(mniChangedFiles_ButtonClicked );

        }

        #endregion

        #region Local Methods

        /// <summary>
        /// Resets MainControl to the summary screen first, so clicking the header never leaves the
        /// last opened report showing.
        /// </summary>
        public override void FireButtonClicked()
        {
            MainControl = reportMainScreen;
            base.FireButtonClicked();
        }


        /// <summary>
        /// The flags are checked in a fixed order: history, then changed files, then errors, and
        /// only the first true one is shown. For (false, true, true) only the changes view opens;
        /// with all three false nothing happens.
        /// </summary>
        public void FireReportButton(bool BackupHistory, bool ChangedFiles, bool BackupErrors)
        {
            if (BackupHistory)
            {
                MainControl = historyControl;
                base.FireButtonClicked();
            }
            else if (ChangedFiles)
            {
                MainControl = changesControl;
                base.FireButtonClicked();
            }
            else if (BackupErrors)
            {
                MainControl = errorControl;
                base.FireButtonClicked();
            }
        }

        void mniChangedFiles_ButtonClicked(object sender, EventArgs e)
        {
            MainControl = changesControl;            
            base.FireButtonClicked();
        }

        /// <summary>
        /// The designer also wires the badge label, its panel and its picture to this handler, so
        /// clicking the header's error badge opens the error view.
        /// </summary>
        void mniBackupErrors_ButtonClicked(object sender, EventArgs e)
        {            
            MainControl = errorControl;
            base.FireButtonClicked();
        }


        void mniBackupHistory_ButtonClicked(object sender, EventArgs e)
        {            
            MainControl = historyControl;
            base.FireButtonClicked();
        }

        #endregion


        #region SystemController

        public override void RegisterSystemControllerEventHandlers()
        {
            // All three events share one handler, which ignores the module name and recounts every
            // module.
            SystemController.SystemController.Instance.SnapshotFinished += new ModuleEventHandler(Instance_Event);
            SystemController.SystemController.Instance.ChangeCheckFinished += new ModuleEventHandler(Instance_Event);
            SystemController.SystemController.Instance.SnapshotFinishedWithErrors += new ModuleEventHandler(Instance_Event);
        }

        public override void UnregisterSystemControllerEventHandlers()
        {
            // Removal works with fresh delegate instances because delegates compare equal when
            // target and method match.
            SystemController.SystemController.Instance.SnapshotFinished -= new ModuleEventHandler(Instance_Event);
            SystemController.SystemController.Instance.ChangeCheckFinished -= new ModuleEventHandler(Instance_Event);
            SystemController.SystemController.Instance.SnapshotFinishedWithErrors -= new ModuleEventHandler(Instance_Event);
        }

        private void Instance_Event(object sender, string ModuleName)
        {
            UpdatePoll_ThreadSafe();
        }

        #endregion // SystemController

        #region GUI Interral Stuff

        /// <summary>
        /// Controller events may be raised on a non-UI thread, so the refresh is queued onto this
        /// control's thread. If BeginInvoke throws, for example before the window handle exists,
        /// that refresh is only logged to the console and dropped.
        /// </summary>
        private void UpdatePoll_ThreadSafe()
        {
            try
            {
                this.BeginInvoke(new UpdateInterface(this.UpdatePoll));
            }
            catch (Exception ex)
            {
                Console.WriteLine(">>>>>>>" + MethodBase.GetCurrentMethod().Name + ": " + ex.Message);
            }
        }

        /// <summary>
        /// The heights are fixed pixel values: 124 expanded and 36 collapsed at 96 DPI, otherwise
        /// 150 and 44. The final UpdatePoll makes the badge follow the new Active state.
        /// </summary>
        public override void ToggleActive()
        {
            base.ToggleActive();

            if (this.Active)
            {
                pnlContainer.AutoScroll = true;
                if (UICommonSystemController.DPI == Const.DPI_96)
                    this.Height = 124;
                else
                    this.Height = 150;
            }
            else
            {
                pnlContainer.AutoScroll = false;
                if (UICommonSystemController.DPI == Const.DPI_96)
                    this.Height = 36;
                else
                    this.Height = 44;
            }

            UpdatePoll();
        }

        public delegate void UpdateInterface();

        public override void UpdatePoll()
        {
            base.UpdatePoll();

            // Returns early while the designer controls have not been created yet.
            if (pnlErrors == null) return;

            // determine if we need to show messages section (active/not active)
            int numeberOfErrors = 0;

            // system errors
            numeberOfErrors += SystemController.SystemController.Instance.GetNumberOfMessages("");

            // module errors
            foreach (XMLModule xmlModule in SystemController.SystemController.Instance.GetModuleList())
            {
                // The empty module name counts system-level messages, and each module adds its own
                // count. For example, 1 system message plus 2 in one module gives "3 errors..."
                // and "Backup Errors (3)".
                numeberOfErrors += SystemController.SystemController.Instance.GetNumberOfMessages(xmlModule.ModuleName);
            }

            if (numeberOfErrors > 0)
            {
                // The header badge appears only while the item is collapsed. When expanded, the
                // visible sub-item caption carries the count instead.
                if (!this.Active && !pnlErrors.Visible)
                {
                    pnlErrors.Visible = true;
                }
                else if (this.Active && pnlErrors.Visible)
                {
                    pnlErrors.Visible = false;
                }

                if (!this.mniBackupErrors.Visible)
                {
                    mniBackupErrors.Visible = true;
                }

                // update text
                lblErrors.Text  = numeberOfErrors.ToString() + (numeberOfErrors == 1 ? " error..." : " errors...");
                mniBackupErrors.Caption = String.Format("Backup Errors ({0})", numeberOfErrors);
            }
            else
            {
                // With zero messages both the badge and the errors sub-item are hidden, and their
                // texts go back to empty and plain.
                if (pnlErrors.Visible)
                {
                    pnlErrors.Visible = false;
                }


                if (mniBackupErrors.Visible)
                {
                    mniBackupErrors.Visible =false;
                }

                mniBackupErrors.Caption = String.Format("Backup Errors", numeberOfErrors);
                lblErrors.Text = "";
            }

        }

        /// <summary>
        /// Each field is set to null after Dispose, so a repeated call skips the views already
        /// disposed.
        /// </summary>
        public void DisposeControls()
        {
            if (this.reportMainScreen != null)
            {
                this.reportMainScreen.Dispose();
                this.reportMainScreen = null;
            }

            if (this.historyControl != null)
            {
                this.historyControl.Dispose();
                this.historyControl = null;
            }

            if (this.changesControl != null)
            {
                this.changesControl.Dispose();
                this.changesControl = null;
            }

            if (this.errorControl != null)
            {
                this.errorControl.Dispose();
                this.errorControl = null;
            }
        }

        #endregion
    }
}
