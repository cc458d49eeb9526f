/*
 * Drives the control panel's button strip from the backup engine's state: every
 * SystemController.Instance event this control subscribes to is marshalled onto the UI thread and
 * ends in ToggleButtons. ToggleButtons works out which of Backup Now or Abort/Postpone, and which
 * of Browse or Manage, is shown and enabled. It derives its flags from each module's
 * allowed-button list, the global status and each module's status, then applies only the values
 * that differ. Before the first change in a pass, SuspendPanelLayout paints pnlTools into a bitmap
 * shown in pbLoader over the live buttons, and ResumePanelLayout removes that overlay when the
 * pass ends or the control is resized. The click handlers call into the SystemController to start,
 * stop, snapshot or abort modules and show frmWhDialogBox with the returned message when a call
 * does not pass.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Reflection;

using Wormhole.Common;
using static Wormhole.Common.Definitions;
using Wormhole.Manager.Common.Controls;
using Wormhole.UICommon;
using WormholeManager;
using Wormhole.Manager.Properties;
using Wormhole.SystemController;

namespace Wormhole.Manager.ControlPanel
{
    using SystemController = Wormhole.SystemController.SystemController;

    public partial class MainToolStrip : UserControl
    {
        #region eventhandlers

        /// <summary>
        /// Custom accessors store subscribers in showBrowserHandlers. Both Browse and Manage raise
        /// this event, and ToggleButtons picks which of the two is visible from
        /// UISystemController.ControlPanelMode.
        /// </summary>
        public event EventHandler ShowBrowserEvent
        {
            // Combines the new handler into showBrowserHandlers; adding the same handler twice
            // makes btnBrowse_ButtonClicked call it twice.
            add
            {
                this.showBrowserHandlers += value;
            }
            remove
            {
                // Removing a handler that was never added leaves showBrowserHandlers unchanged;
                // removing the last one sets it to null, which btnBrowse_ButtonClicked checks for.
                this.showBrowserHandlers -= value;
                return;
            }
        }
        #endregion

        #region private variables

        private List<ModuleButtons> waitButtons = new List<ModuleButtons>();
        /// <summary>
        /// prevbrowse, prevbackup, prevabort, prevenable and prevdisable hold the flags computed by
        /// the previous ToggleButtons pass and all start true; the end of each pass compares
        /// against them to decide whether to reset the wait cursor.
        /// </summary>
        private bool prevbrowse = true, prevbackup = true, prevabort = true, prevenable = true, prevdisable = true, prevmanage = true;
        /// <summary>
        /// Backing delegate for ShowBrowserEvent; null while nobody subscribes.
        /// </summary>
        private EventHandler showBrowserHandlers;
        private bool postponeAvailable = false;
        /// <summary>
        /// True from the first SuspendPanelLayout of a ToggleButtons pass until the following
        /// ResumePanelLayout, so each pass takes at most one snapshot and every later change in
        /// that pass skips it.
        /// </summary>
        private bool layoutSuspended = false;
        /// <summary>
        /// Host form set through ControlPanelForm; only btnBackupNow_ButtonClicked reads it, to ask
        /// about unsaved changes, and it skips that question while this is null.
        /// </summary>
        private frmControlPanel controlPanelForm;

        #endregion

        #region Public Fucntions

        /// <summary>
        /// Builds the designer controls first, because everything below uses them. ToggleButtons is
        /// called directly rather than through BeginInvoke, since BeginInvoke needs a window handle
        /// that does not exist yet.
        /// </summary>
        public MainToolStrip()
        {
            InitializeComponent();

            //Set button backgrounds
            btnBackupNow.SetButtonBackgrounds();
            btnAbort.SetButtonBackgrounds();
            btnBrowse.SetButtonBackgrounds();
            btnManage.SetButtonBackgrounds();

            //Setup Loading icon
            pbLoader.Dock = DockStyle.Fill;
            pbLoader.Visible = false;
            // pbLoader is docked to fill the whole strip and raised above pnlTools in z-order, so
            // when SuspendPanelLayout makes it visible it covers the buttons completely.
            pbLoader.BringToFront();
            
            // The prev flags all start true, so any flag that comes out false here triggers
            // ResetWaitCursor. One example is abortEnabled when nothing is running.
            // ResetWaitCursor does nothing at this point, because ParentForm is still null.
            ToggleButtons();

            // Because subscribing happens last, SystemController events raised before this point
            // cause no refresh. Each subscription also keeps this control referenced by the
            // singleton until UnregisterSystemControllerEventHandlers runs.
            RegisterSystemControllerEventHandlers();
        }

        public void ToggleColorTheme(Mode Mode)
        {


        }

        /// <summary>
        /// Registers System Contorller Event Handlers
        /// </summary>
        public void RegisterSystemControllerEventHandlers()
        {
            //Subscribe to events
            SystemController.Instance.StartedSnapshot += Instance_Event;
            // Calling this method again without unregistering adds each handler a second time, so
            // every event would then queue two ToggleButtons passes.
            SystemController.Instance.StartedFirstSnapshot += Instance_Event;
            SystemController.Instance.SnapshotQueued += Instance_Event;
            SystemController.Instance.SnapshotPostponed += Instance_Event;
            SystemController.Instance.SnapshotFinished += Instance_Event;
            SystemController.Instance.QueuedCancelled += Instance_Event;
            SystemController.Instance.ProcessingList += Instance_Event;
            SystemController.Instance.ChangeCheckStarted += Instance_Event;
            SystemController.Instance.ChangeCheckFinished += Instance_Event;
            SystemController.Instance.PostponedCancelled += Instance_Event;
            // NewNextSnapshotTime carries NewTimeEventArgs and so needs its own handler; like the
            // others, it only triggers ToggleButtons_ThreadSafe.
            SystemController.Instance.NewNextSnapshotTime += Instance_TimeEvent;
            SystemController.Instance.ModuleEnabled += Instance_Event;
            SystemController.Instance.ModuleDisabled += Instance_Event;
            SystemController.Instance.CalculatingSize += Instance_Event;
            SystemController.Instance.StartedHistory += Instance_Event;
            SystemController.Instance.SnapshotFinishedWithErrors += Instance_Event;
            SystemController.Instance.StartedTreeviewUpdate += Instance_Event;
            // EndBusy and the VSS, mirror and maintenance events use the plain EventArgs signature
            // and route to Instance_DefaultHandler.
            SystemController.Instance.EndBusy += Instance_DefaultHandler;
            SystemController.Instance.StartedRollback += Instance_Event;
            SystemController.Instance.StartedRevert += Instance_Event;
            SystemController.Instance.StartedRestore += Instance_Event;
            SystemController.Instance.FinishedRevert += Instance_Event;
            SystemController.Instance.FinishedRestore += Instance_Event;
            SystemController.Instance.FinishedRestoreWithErrors += Instance_Event;
            SystemController.Instance.RestoreQueued += Instance_Event;
            // Connect and disconnect share one handler; the DriveEventArgs are not inspected.
            SystemController.Instance.ChosenDriveConnected += Instance_DriveConnected;
            SystemController.Instance.ChosenDriveDisconnected += Instance_DriveConnected;
            SystemController.Instance.VSSActive += Instance_DefaultHandler;
            SystemController.Instance.VSSStarted += Instance_DefaultHandler;
            SystemController.Instance.VSSStopped += Instance_DefaultHandler;
            SystemController.Instance.DoingMirror += Instance_DefaultHandler;
            SystemController.Instance.FinishedMirror += Instance_DefaultHandler;
            SystemController.Instance.DoingMaintenance += Instance_DefaultHandler;
            SystemController.Instance.FinishedMaintenance += Instance_DefaultHandler;
           
        }

        /// <summary>
        /// Must remove the same handler methods from the same events that Register added. Otherwise
        /// the singleton keeps delivering events to this control after it is gone, and a
        /// ToggleButtons_ThreadSafe call on a disposed control fails in BeginInvoke and is only
        /// written to the console.
        /// </summary>
        public void UnregisterSystemControllerEventHandlers()
        {
            //Unsubscribe from events
            SystemController.Instance.StartedSnapshot -= Instance_Event;
            SystemController.Instance.StartedFirstSnapshot -= Instance_Event;
            SystemController.Instance.SnapshotQueued -= Instance_Event;
            SystemController.Instance.SnapshotPostponed -= Instance_Event;
            SystemController.Instance.SnapshotFinished -= Instance_Event;
            SystemController.Instance.QueuedCancelled -= Instance_Event;
            SystemController.Instance.ProcessingList -= Instance_Event;
            SystemController.Instance.ChangeCheckStarted -= Instance_Event;
            SystemController.Instance.ChangeCheckFinished -= Instance_Event;
            SystemController.Instance.PostponedCancelled -= Instance_Event;
            SystemController.Instance.NewNextSnapshotTime -= Instance_TimeEvent;
            SystemController.Instance.ModuleEnabled -= Instance_Event;
            SystemController.Instance.ModuleDisabled -= Instance_Event;
            SystemController.Instance.CalculatingSize -= Instance_Event;
            SystemController.Instance.StartedHistory -= Instance_Event;
            SystemController.Instance.SnapshotFinishedWithErrors -= Instance_Event;
            SystemController.Instance.StartedTreeviewUpdate -= Instance_Event;
            SystemController.Instance.EndBusy -= Instance_DefaultHandler;
            SystemController.Instance.StartedRollback -= Instance_Event;
            SystemController.Instance.StartedRevert -= Instance_Event;
            SystemController.Instance.StartedRestore -= Instance_Event;
            SystemController.Instance.FinishedRevert -= Instance_Event;
            SystemController.Instance.FinishedRestore -= Instance_Event;
            SystemController.Instance.FinishedRestoreWithErrors -= Instance_Event;
            SystemController.Instance.RestoreQueued -= Instance_Event;
            SystemController.Instance.ChosenDriveConnected -= Instance_DriveConnected;
            SystemController.Instance.ChosenDriveDisconnected -= Instance_DriveConnected;
            SystemController.Instance.VSSActive -= Instance_DefaultHandler;
            SystemController.Instance.VSSStarted -= Instance_DefaultHandler;
            SystemController.Instance.VSSStopped -= Instance_DefaultHandler;
            SystemController.Instance.DoingMirror -= Instance_DefaultHandler;
            SystemController.Instance.FinishedMirror -= Instance_DefaultHandler;
            SystemController.Instance.DoingMaintenance -= Instance_DefaultHandler;
            SystemController.Instance.FinishedMaintenance -= Instance_DefaultHandler;


        }

        #endregion

        #region private Functions

        /// <summary>
        /// Neither this handler nor the ones below read their event arguments. Each queues a full
        /// ToggleButtons pass on the UI thread, so the result never depends on which event fired.
        /// </summary>
        void Instance_DriveConnected(object sender, DriveEventArgs e)
        {
            ToggleButtons_ThreadSafe();
        }

        void Instance_DefaultHandler(object sender, EventArgs e)
        {
            ToggleButtons_ThreadSafe();
        }

        /// <summary>
        /// Manages events coming from the SystemController
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="ModuleName"></param>
        void Instance_Event(object sender, string ModuleName)
        {
            // ModuleName is ignored; ToggleButtons rereads every module's state itself.
            ToggleButtons_ThreadSafe();
        }


        void Instance_TimeEvent(object sender, NewTimeEventArgs e)
        {
            ToggleButtons_ThreadSafe();
        }

        /// <summary>
        /// Gives the same refresh for progress events; the ProgressEventArgs are not read.
        /// </summary>
        void Instance_ProgressChangedEvent(object sender, ProgressEventArgs e)
        {
            ToggleButtons_ThreadSafe();
        }

        /// <summary>
        /// Stops and resets all wait cursors
        /// </summary>
        private void ResetWaitCursor_ThreadSafe()
        {
            try
            {
                // BeginInvoke returns at once and runs ResetWaitCursor later on the UI thread. It
                // throws when the control has no window handle, and the catch below turns that
                // into a console line.
                this.BeginInvoke(new ResetWaitCursorDelegate(this.ResetWaitCursor));
            }
            //This code is called during shutdown which means that the form will be null - hence an exception is thrown - this is captured below and just written to the output stream
            catch (Exception ex)
            {
                Console.WriteLine(">>>>>>>" + MethodInfo.GetCurrentMethod().Name + ": " + ex.Message);
            }
        }

        /// <summary>
        /// Stops and resets all wait cursors
        /// </summary>
        private void ResetWaitCursor()
        {
            // ParentForm is null while the control is not hosted in a form, as during the
            // constructor's first ToggleButtons pass.
            if (this.ParentForm != null)
            {
                this.ParentForm.Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// Starts all wait cursors
        /// </summary>
        private void StartWaitCursor()
        {
            // Call only while the control is hosted on a form, since ParentForm is used directly
            // here.
            this.ParentForm.Cursor = Cursors.WaitCursor;
        }

        /// <summary>
        /// This is the entry point for every SystemController event. It queues ToggleButtons on the
        /// control's UI thread and returns immediately, so the raising thread never touches
        /// controls. A burst of events queues one pass per event, and each pass recomputes from
        /// scratch.
        /// </summary>
        public void ToggleButtons_ThreadSafe()
        {
            //Update form via thread safe call
            try
            {
                // Throws when no window handle exists, before the control is created or after it
                // is disposed; such a refresh is written to the console and dropped.
                this.BeginInvoke(new UpdateInterface(this.ToggleButtons));
            }
            catch (Exception ex)
            {
                Console.WriteLine(">>>>>>>" + MethodInfo.GetCurrentMethod().Name + ": " + ex.Message);
            }
        }

        /// <summary>
        /// Works in three stages: flags from the module list and each module's allowed buttons,
        /// then overrides from the global and per-module status, then applying the flags to the
        /// controls. A button is only touched when its Visible or Enabled value differs. Exactly
        /// one of btnBackupNow and btnAbort ends visible: Abort when abortEnabled is true,
        /// otherwise Backup Now, enabled or greyed. Must run on the UI thread; use
        /// ToggleButtons_ThreadSafe from elsewhere.
        /// </summary>
        public void ToggleButtons()
        {
            // These are the defaults when modules exist: Backup Now on and Abort off.
            // modeButtonEnabled and the two switch flags only feed the change check at the end of
            // the pass.
            bool modeButtonEnabled = true;
            bool backupNowEnabled = true;
            bool abortEnabled = false;
            bool switchOnEnabled = true;
            bool switchOffEnabled = true;
            bool postponeEnabled = false;

            // Gets a true entry for each allowed ViewLocalLogButton, ViewEventLog or
            // PostponeAvailable in any module. A single true entry turns abortEnabled on further
            // down.
            List<bool> backupPreviouslyDisabled = new List<bool>();

            // Serialises passes that lock on this same instance; the lock is re-entrant, so a
            // nested call on the same thread is not blocked.
            lock (this)
            {
                //check whether there are any modules installed
                if (SystemController.Instance.GetModuleList().Count == 0)
                {
                    // With no modules installed every flag starts off, but the global status
                    // checks below can still turn Abort on.
                    backupNowEnabled = false;
                    abortEnabled = false;
                    switchOffEnabled = false;
                    switchOnEnabled = false;
                    modeButtonEnabled = false;
                }
                else
                {
                    // Each module adds one copy of every value from BrowseFiles to UndoRestore and
                    // removes one copy per allowed button. With no repeats in the allowed lists, a
                    // value stays in wildCards when at least one module does not allow it. Example
                    // with two modules where only the first allows ApplyFilterButton: two copies
                    // are added and one removed, so it remains.
                    List<ModuleButtons> wildCards = new List<ModuleButtons>();

                    //For each module check which buttons are available and disable any that are sticky
                    foreach (XMLModule myModule in SystemController.Instance.GetModuleList())
                    {
                        // Null entries add no wildcards and remove none.
                        if (myModule != null)
                        {
                            List<ModuleButtons> myButtons = SystemController.Instance.AllowedButtons(myModule.ModuleName);
                            //First add all modulebuttons to wildcard list
                            for (int i = (int)ModuleButtons.BrowseFiles; i <= (int)ModuleButtons.UndoRestore; i++)
                            {
                                // Walks the integer values of the range; a button whose value lies
                                // outside BrowseFiles..UndoRestore is never added, so Contains
                                // never finds it.
                                wildCards.Add((ModuleButtons)i);
                            }

                            //Then go through all the sticky states and remove the necessary buttons from the wildcard list
                            foreach (ModuleButtons myButton in myButtons)
                            {
                                // Only the values listed here are removed; any other allowed
                                // button leaves its copy in wildCards. The three cases that also
                                // add to backupPreviouslyDisabled are the ones that can enable
                                // Abort.
                                switch (myButton)
                                {
                                    case ModuleButtons.ViewLocalLogButton:
                                        backupPreviouslyDisabled.Add(true);
                                        wildCards.Remove(ModuleButtons.ViewLocalLogButton);
                                        break;
                                    case ModuleButtons.ShowInExplorerButton:
                                        wildCards.Remove(ModuleButtons.ShowInExplorerButton);
                                        break;
                                    case ModuleButtons.ShowBackupsInDataOnDriveButton:
                                        wildCards.Remove(ModuleButtons.ShowBackupsInDataOnDriveButton);
                                        break;
                                    case ModuleButtons.ShowOnDriveInExplorerButton:
                                        wildCards.Remove(ModuleButtons.ShowOnDriveInExplorerButton);
                                        break;
                                    case ModuleButtons.CreateShortcutButton:
                                        wildCards.Remove(ModuleButtons.CreateShortcutButton);
                                        break;
                                    case ModuleButtons.ShowBackupsInDataButton:
                                        wildCards.Remove(ModuleButtons.ShowBackupsInDataButton);
                                        break;
                                    case ModuleButtons.ApplyFilterButton:
                                        wildCards.Remove(ModuleButtons.ApplyFilterButton);
                                        break;
                                    case ModuleButtons.ClearHistoryButton:
                                        wildCards.Remove(ModuleButtons.ClearHistoryButton);
                                        break;
                                    case ModuleButtons.ViewHistoryButton:
                                        wildCards.Remove(ModuleButtons.ViewHistoryButton);
                                        break;
                                    case ModuleButtons.ViewDiffLogButton:
                                        wildCards.Remove(ModuleButtons.ViewDiffLogButton);
                                        break;
                                    case ModuleButtons.ViewDriveLogButton:
                                        wildCards.Remove(ModuleButtons.ViewDriveLogButton);
                                        break;
                                    case ModuleButtons.ViewEventLog:
                                        backupPreviouslyDisabled.Add(true);
                                        wildCards.Remove(ModuleButtons.ViewEventLog);
                                        break;
                                    case ModuleButtons.PostponeAvailable:
                                        backupPreviouslyDisabled.Add(true);
                                        wildCards.Remove(ModuleButtons.PostponeAvailable);
                                        break;
                                    case ModuleButtons.RefreshButton:
                                        wildCards.Remove(ModuleButtons.RefreshButton);
                                        break;
                                }
                            }
                        }
                    }

                    // Adds false only when all three Abort-enabling buttons are still in
                    // wildCards; the loop at the end acts on true entries only.
                    if (wildCards.Contains(ModuleButtons.ViewLocalLogButton) &&
                        wildCards.Contains(ModuleButtons.ViewEventLog) &&
                        wildCards.Contains(ModuleButtons.PostponeAvailable))
                    {
                        backupPreviouslyDisabled.Add(false);
                    }

                    //Now disable/enable any non-sticky buttons
                    if (wildCards.Contains(ModuleButtons.ShowInExplorerButton))
                    {
                        // Each button left in wildCards switches off the flag it is mapped to:
                        // ShowInExplorerButton the mode flag, ApplyFilterButton the switch-off
                        // flag, ClearHistoryButton the switch-on flag and ViewDriveLogButton
                        // Backup Now.
                        modeButtonEnabled = false;
                    }
                    if (wildCards.Contains(ModuleButtons.ApplyFilterButton))
                    {
                        switchOffEnabled = false;
                    }
                    if (wildCards.Contains(ModuleButtons.ClearHistoryButton))
                    {
                        switchOnEnabled = false;
                    }
                    if (wildCards.Contains(ModuleButtons.ViewDriveLogButton))
                    {
                        backupNowEnabled = false;
                    }
                    // abortEnabled ends true if any entry is true, for example when one module
                    // allows PostponeAvailable even though another does not.
                    foreach (bool cond in backupPreviouslyDisabled)
                    {
                        if (cond == true)
                        {
                            abortEnabled = true;
                        }
                    }
                }

                // A global mirror or maintenance run overrides the module result: Abort is turned
                // on and Backup Now off, whatever the modules allowed and even with no modules
                // installed.
                if (SystemController.Instance.GetGlobalStatus() == GlobalStatus.Mirroring)
                {
                    abortEnabled = true;
                    backupNowEnabled = false;
                    postponeEnabled = true;
                    btnAbort.Caption = "Postpone";
                }

                if (SystemController.Instance.GetGlobalStatus() == GlobalStatus.Maintenance)
                {
                    abortEnabled = true;
                    backupNowEnabled = false;
                    postponeEnabled = true;
                    btnAbort.Caption = "Abort";
                }

                // Resets the caption on every pass, which also overwrites the Postpone set for
                // mirroring above and any Aborting... left by btnAbort_ButtonClicked. Only the
                // queued-module check below and the visibility blocks, which read postponeEnabled,
                // set Postpone again.
                btnAbort.Caption = "Abort";

                //Set Abort Button Caption
                if (abortEnabled)
                {
                    // Any module in Status.queued makes the button read Postpone and sets
                    // postponeEnabled; otherwise the caption stays Abort.
                    foreach (XMLModule module in SystemController.Instance.GetModuleList())
                    {
                        Status modState = SystemController.Instance.GetModuleStatus(module.ModuleName);
                        if (modState == Status.queued)
                        {
                            postponeEnabled = true;
                            btnAbort.Caption = "Postpone";
                        }
                    }
                }


                //BACKUP NOW BUTTON
                if (backupNowEnabled)
                {
                    // Each change first calls SuspendPanelLayout unless an earlier change in this
                    // pass already did. The strip is therefore snapshotted once, just before its
                    // first visible change, and not at all when nothing changes.
                    if (!btnBackupNow.Visible)
                    {
                        if (!layoutSuspended) SuspendPanelLayout();
                        btnBackupNow.Visible = true;
                    }
                    if (!btnBackupNow.Enabled)
                    {
                        if (!layoutSuspended) SuspendPanelLayout();
                        btnBackupNow.Enabled = true;
                    }

                    // Both buttons in pnlA dock left, so hiding Abort lets Backup Now occupy the
                    // left edge on its own.
                    if (btnAbort.Visible)
                    {
                        if (!layoutSuspended) SuspendPanelLayout();
                        btnAbort.Visible = false;
                        if (postponeEnabled && btnAbort.Caption != "Postpone")
                        {
                            btnAbort.Caption = "Postpone";
                        }
                        else
                        {
                            btnAbort.Caption = "Abort";
                        }
                    }
                    if (btnAbort.Enabled)
                    {
                        if (!layoutSuspended) SuspendPanelLayout();
                        btnAbort.Enabled = false;
                        if (postponeEnabled && btnAbort.Caption != "Postpone")
                        {
                            btnAbort.Caption = "Postpone";
                        }
                        else
                        {
                            btnAbort.Caption = "Abort";
                        }
                    }
                }
                else
                {
                    // When backupNowEnabled is false, Backup Now stays visible but greyed, unless
                    // the Abort block below hides it.
                    if (!btnBackupNow.Visible)
                    {
                        if (!layoutSuspended) SuspendPanelLayout();
                        btnBackupNow.Visible = true;
                    }
                    if (btnBackupNow.Enabled)
                    {
                        if (!layoutSuspended) SuspendPanelLayout();
                        btnBackupNow.Enabled = false;
                    }
                }

                // Runs after the Backup Now block and can override it: when Abort is on, Backup
                // Now is hidden and disabled even if it was just shown.
                if (abortEnabled)
                {
                    if (btnBackupNow.Visible)
                    {
                        if (!layoutSuspended) SuspendPanelLayout();
                        btnBackupNow.Visible = false;
                    }
                    if (btnBackupNow.Enabled)
                    {
                        if (!layoutSuspended) SuspendPanelLayout();
                        btnBackupNow.Enabled = false;
                    }
                    if (!btnAbort.Visible)
                    {
                        if (!layoutSuspended) SuspendPanelLayout();
                        btnAbort.Visible = true;
                        // The caption is rewritten here only when Abort changes state; a pass that
                        // leaves Abort visible and enabled keeps the caption set near the top of
                        // the pass.
                        if (postponeEnabled)
                        {
                            if (btnAbort.Caption != "Postpone")
                            {
                                btnAbort.Caption = "Postpone";
                            }
                        }
                        else
                        {
                            btnAbort.Caption = "Abort";
                        }
                    }
                    if (!btnAbort.Enabled)
                    {
                        if (!layoutSuspended) SuspendPanelLayout();
                        btnAbort.Enabled = true;
                        if (postponeEnabled)
                        {
                            if (btnAbort.Caption != "Postpone")
                            {
                                btnAbort.Caption = "Postpone";
                            }
                        }
                        else
                        {
                            btnAbort.Caption = "Abort";
                        }
                    }
                }
                else //Abort Button
                {
                    // With Abort off, it is hidden and disabled, leaving Backup Now as the only
                    // visible button in pnlA.
                    if (btnAbort.Visible)
                    {
                        if (!layoutSuspended) SuspendPanelLayout();
                        btnAbort.Visible = false;
                        if (postponeEnabled)
                        {
                            if (btnAbort.Caption != "Postpone")
                            {
                                btnAbort.Caption = "Postpone";
                            }
                        }
                        else
                        {
                            btnAbort.Caption = "Abort";
                        }
                    }
                    if (btnAbort.Enabled)
                    {
                        if (!layoutSuspended) SuspendPanelLayout();
                        btnAbort.Enabled = false;
                        if (postponeEnabled)
                        {
                            if (btnAbort.Caption != "Postpone")
                            {
                                btnAbort.Caption = "Postpone";
                            }
                        }
                        else
                        {
                            btnAbort.Caption = "Abort";
                        }
                    }
                }

                //MODE BUTTON
                if (UISystemController.ControlPanelMode == Mode.Browser)
                {
                    // Browser mode shows Manage and any other mode shows Browse. Both buttons
                    // raise ShowBrowserEvent with the strip as sender, so a subscriber can tell
                    // them apart only through UISystemController.ControlPanelMode.
                    if (btnBrowse.Visible)
                    {
                        if (!layoutSuspended) SuspendPanelLayout();
                        btnBrowse.Visible = false;
                    }
                    if (!btnManage.Visible)
                    {
                        if (!layoutSuspended) SuspendPanelLayout();
                        btnManage.Visible = true;
                    }
                }
                else
                {
                    if (!btnBrowse.Visible)
                    {
                        if (!layoutSuspended) SuspendPanelLayout();
                        btnBrowse.Visible = true;
                    }
                    if (btnManage.Visible)
                    {
                        if (!layoutSuspended) SuspendPanelLayout();
                        btnManage.Visible = false;
                    }
                }

                // Pairs with the first SuspendPanelLayout of this pass: hides the snapshot and
                // lets the layout catch up with all the changes at once.
                if (layoutSuspended) ResumePanelLayout();

                // The wait cursor is cleared when any of the five flags differs from the previous
                // pass, for example when Abort switches off after a snapshot ends; postponeEnabled
                // and the caption are not compared.
                if ((prevabort != abortEnabled ||
                    prevbackup != backupNowEnabled ||
                    prevbrowse != modeButtonEnabled ||
                    prevdisable != switchOffEnabled ||
                    prevenable != switchOnEnabled))
                {
                    ResetWaitCursor();
                }
                // Stored inside the lock so the next pass compares against this one.
                prevabort = abortEnabled;
                prevbackup = backupNowEnabled;
                prevbrowse = modeButtonEnabled;
                prevdisable = switchOffEnabled;
                prevenable = switchOnEnabled;
            }
        }

        /// <summary>
        /// Creates temp bitmap and refreshes
        /// </summary>
        public void SuspendPanelLayout()
        {
            try
            {
                // Set first, so later changes in the same ToggleButtons pass skip the snapshot
                // even if painting fails below.
                layoutSuspended = true;

                // The Bitmap constructor rejects zero sizes, so a collapsed strip gets no
                // snapshot, no overlay and no SuspendLayout, yet layoutSuspended is still true.
                if(pnlTools.Height > 0 && pnlTools.Width > 0)
                {
                    Bitmap bmp = new Bitmap(pnlTools.Width, pnlTools.Height);
                    // Paints the current buttons into the bitmap; once it is shown in pbLoader,
                    // the user sees this frozen image while buttons are shown, hidden or
                    // re-captioned underneath.
                    this.pnlTools.DrawToBitmap(bmp, new Rectangle(0, 0, pnlTools.Width, pnlTools.Height));
                    pbLoader.Image = bmp;

                    pbLoader.Visible = true;
                    // Holds layout of the whole control until ResumePanelLayout.
                    this.SuspendLayout();
                }
            }
            catch (Exception ex)
            {
                // If the snapshot fails, the overlay is still shown with whatever image it last
                // held and layout is suspended, so ResumePanelLayout has the same state to undo.
                UILogProvider.WriteToLog("Cannot Suspend MainToolStrip Layout");
                UILogProvider.WriteToLog(ex.Message);
                layoutSuspended = true;
                pbLoader.Visible = true;
                this.SuspendLayout();
            }
        }


        public void ResumePanelLayout()
        {
            // Hides the snapshot and releases the layout suspended in SuspendPanelLayout. This
            // also runs on every resize, so resizing drops any pending overlay.
            pbLoader.Visible = false;
            this.ResumeLayout();
            // Cleared last, so the first change of the next pass takes a fresh snapshot.
            layoutSuspended = false;
        }

        #endregion

        #region Events

        /// <summary>
        /// Stops each module that CheckModuleLogic allows to stop, with one StopModule call per
        /// module. A failure resets the cursor, shows its message and moves on to the next module.
        /// Otherwise the wait cursor stays until ToggleButtons sees a flag change.
        /// </summary>
        private void btnSwitchOff_ButtonClicked(object sender, EventArgs e)
        {
            StartWaitCursor(); 

            MessageEventArgs messageArgs = null;

            foreach (XMLModule module in SystemController.Instance.GetModuleList())
            {
                int statusIndex = 0;
                if (SystemController.Instance.CheckModuleLogic("StopModule", module.ModuleName, out statusIndex))
                {
                    if (SystemController.Instance.StopModule(module.ModuleName, out messageArgs) != ReturnResult.Passed)
                    {
                        ResetWaitCursor();
                        frmWhDialogBox f = new frmWhDialogBox(messageArgs);
                        f.ShowDialog(this);
                        f.Dispose();
                    }
                }
            }      
        }

        /// <summary>
        /// Unlike switch-off, this first gathers the modules allowed to start and then starts them
        /// with a single StartModule call, so there is at most one failure dialog.
        /// </summary>
        private void btnSwitchOn_ButtonClicked(object sender, EventArgs e)
        {
            StartWaitCursor();

            MessageEventArgs messageArgs = null;

            List<string> myModules = new List<string>();

            int statusIndex = 0;
            foreach (XMLModule module in SystemController.Instance.GetModuleList())
            {
                if (SystemController.Instance.CheckModuleLogic("StartModule", module.ModuleName, out statusIndex)) 
                {
                    myModules.Add(module.ModuleName); 
                }
            }

            // Runs even when no module passed CheckModuleLogic, with an empty list.
            if (SystemController.Instance.StartModule(myModules, out messageArgs) != ReturnResult.Passed)
            {
                ResetWaitCursor();
                frmWhDialogBox f = new frmWhDialogBox(messageArgs);
                f.ShowDialog(this);
                f.Dispose();
            }
        }

        /// <summary>
        /// Asks before snapshotting when the host form reports unsaved changes; Cancel ends the
        /// whole action and OK continues.
        /// </summary>
        private void btnBackupNow_ButtonClicked(object sender, EventArgs e)
        {
            if (controlPanelForm != null && controlPanelForm.UnsavedChanges)
            {
                if (MessageBox.Show(this, StatusMessages.GetMessageString("BACKUPNOW_UNSAVEDCHANGES_MESSAGE"), StatusMessages.GetMessageString("BACKUPNOW_UNSAVEDCHANGES_TITLE"), MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == System.Windows.Forms.DialogResult.Cancel)
                {
                    return;
                }
            }

            List<string> myModules = new List<string>();

            foreach (XMLModule module in SystemController.Instance.GetModuleList())
            {
                myModules.Add(module.ModuleName);
            }

            // With no modules, the user gets a message instead and the cursor is left unchanged.
            if (myModules.Count > 0)
            {
                int modInc = 0;
                MessageEventArgs messageArgs = null;
                foreach (string myModule in myModules)
                {
                    modInc++;
                    // The second argument is true only for the last module: with three modules the
                    // calls pass false, false, true. A failed module shows its dialog and the loop
                    // continues with the next one.
                    if (SystemController.Instance.StartSnapshot(myModule, modInc == myModules.Count, out messageArgs) != ReturnResult.Passed)
                    {
                        frmWhDialogBox f = new frmWhDialogBox(messageArgs);
                        f.ShowDialog(this);
                        f.Dispose();
                    }
                    else
                    {
                        // Set after each successful start; ToggleButtons resets it once Abort or
                        // another tracked flag changes.
                        StartWaitCursor();
                    }
                }
            }
            else MessageBox.Show(this, StatusMessages.GetMessageString("QUICKLAUNCH_ALLMODULESDISABLED_MESSAGE"), StatusMessages.GetMessageString("QUICKLAUNCH_ALLMODULESDISABLED_TITLE"), MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }

        /// <summary>
        /// Chooses what to abort from the global status first: mirroring and maintenance are
        /// cancelled as a whole. Otherwise every module is handled according to its own state.
        /// </summary>
        private void btnAbort_ButtonClicked(object sender, EventArgs e)
        {
            MessageEventArgs messageArgs = null;

            //Force caption change, because Application.DoEvents doesn't work on the toolstrip
            btnAbort.Caption = "Aborting...";
            // Pumps pending messages so Aborting... paints before the SystemController calls
            // below. This also runs any ToggleButtons pass already queued through BeginInvoke,
            // which can put the caption back.
            Application.DoEvents();

            if (SystemController.Instance.GetGlobalStatus() == GlobalStatus.Mirroring)
            {
                // Only ReturnResult.Fail shows a dialog here; other results that do not pass give
                // no message.
                if (SystemController.Instance.AbortSyncToMirrorDrive(out messageArgs) == ReturnResult.Fail)
                {
                    frmWhDialogBox f = new frmWhDialogBox(messageArgs);
                    f.ShowDialog(this);
                    f.Dispose();
                }
            }
            else if (SystemController.Instance.GetGlobalStatus() == GlobalStatus.Maintenance)
            {
                SystemController.Instance.CancelMaintenance();
            }
            else
            {
                foreach (XMLModule module in SystemController.Instance.GetModuleList())
                {
                    Status modState = SystemController.Instance.GetModuleStatus(module.ModuleName);

                    if (modState == Status.preparing)
                    {
                        SystemController.Instance.AbortPreparation(module.ModuleName, true, out messageArgs);
                    }
                    else if (modState >= Status.indexingSource && modState <= Status.copyingSystemState)
                    {
                        // Status is compared by its enum order, so every state declared from
                        // indexingSource through copyingSystemState counts as a running backup and
                        // goes to AbortModule. Queued modules, and any other state, match no
                        // branch and are left alone.
                        SystemController.Instance.AbortModule(module.ModuleName, true, out messageArgs);
                    }
                    else if (modState == Status.restoring)
                    {
                        SystemController.Instance.AbortRestore(module.ModuleName, out messageArgs);
                    }
                }
            }
            
        }

        private void MainToolStrip_Resize(object sender, EventArgs e)
        {
            // A resize clears the overlay and the layout suspension even outside a ToggleButtons
            // pass.
            ResumePanelLayout();
        }

        #endregion

        /// <summary>
        /// Signatures for BeginInvoke, matching ResetWaitCursor and ToggleButtons.
        /// </summary>
        public delegate void ResetWaitCursorDelegate();
        public delegate void UpdateInterface();

        /// <summary>
        /// Wired to both btnBrowse and btnManage. Forwards the click to ShowBrowserEvent
        /// subscribers with the strip as sender and empty EventArgs, and does nothing when there
        /// are none.
        /// </summary>
        private void btnBrowse_ButtonClicked(object sender, EventArgs e)
        {
            
            if (this.showBrowserHandlers != null)
            {
                this.showBrowserHandlers(this, new EventArgs());
            }
        }


        /// <summary>
        /// Set by the host so Backup Now can check frmControlPanel.UnsavedChanges; leaving it null
        /// skips that check.
        /// </summary>
        public frmControlPanel ControlPanelForm
        {
            get { return controlPanelForm; }
            set { controlPanelForm = value; }
        }
    }
}
