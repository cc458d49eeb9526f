/*
 * A status panel that follows the controller singleton's snapshot and restore events and redraws a
 * state line, a last-backup line and a progress bar. The constructor builds the three controls and
 * attaches handlers to the singleton. Each module event posts RefreshLabels, which rewrites the
 * state line, lets ToggleState show or hide the panel, and then rewrites the last-backup time.
 * Progress events turn the reported counts into a percentage for the bar and state line. Because
 * events can arrive off the UI thread, every update goes through BeginInvoke, and
 * UnregisterSystemControllerEventHandlers detaches the same handlers, which otherwise stay
 * attached to the singleton.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Wormhole.Common;
using Wormhole.SystemController;

namespace Wormhole.UICommon
{
    /// <summary>
    /// Shows what the engine is doing: a state line, the time of the last backup and the progress
    /// of a running backup or restore. It follows the engine's events itself.
    /// </summary>
    public class ProgressPanelControl : UserControl
    {
        private Label lblState;
        private Label lblStatus;
        private ProgressBar prgProgress;
        /// <summary>
        /// False by default, so the panel hides itself whenever no module is busy.
        /// </summary>
        private bool alwaysShow = false;
        /// <summary>
        /// Parameterless delegate type used to post label and bar updates to the UI thread.
        /// </summary>
        private delegate void UpdateInterface();

        /// <summary>
        /// Builds the labels and subscribes to the engine's events.
        /// </summary>
        public ProgressPanelControl()
        {
            lblState = new Label();
            lblStatus = new Label();
            prgProgress = new ProgressBar();
            lblState.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Bold);
            lblState.SetBounds(10, 10, 280, 18);
            lblStatus.SetBounds(10, 32, 280, 18);
            lblStatus.ForeColor = Color.DimGray;
            prgProgress.SetBounds(10, 56, 278, 14);
            prgProgress.Visible = false;
            lblState.Anchor = lblStatus.Anchor = prgProgress.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Right;
            Controls.Add(lblState);
            Controls.Add(lblStatus);
            Controls.Add(prgProgress);
            Size = new Size(298, 90);
            // The first state line is written when the window handle is created; from then on the
            // event handlers rewrite it.
            HandleCreated += delegate { SetModuleStateLabel(); };

            Wormhole.SystemController.SystemController sc = Wormhole.SystemController.SystemController.Instance;
            // Snapshot and restore progress share one handler, so the bar shows whichever reported
            // last.
            sc.SnapshotProgressChanged += new ProgressEventHandler(Instance_ProgressChanged);
            sc.RestoreProgressChanged += new ProgressEventHandler(Instance_ProgressChanged);
            sc.StartedSnapshot += new ModuleEventHandler(Instance_Event);
            sc.SnapshotQueued += new ModuleEventHandler(Instance_Event);
            sc.SnapshotFinished += new ModuleEventHandler(Instance_Event);
            sc.SnapshotFinishedWithErrors += new ModuleEventHandler(Instance_Event);
            sc.StartedRestore += new ModuleEventHandler(Instance_Event);
            sc.FinishedRestore += new ModuleEventHandler(Instance_Event);
        }

        /// <summary>
        /// When true the panel stays visible while the engine is idle.
        /// </summary>
        public bool AlwaysShow
        {
            get { return alwaysShow; }
            set { alwaysShow = value; }
        }

        /// <summary>
        /// Shows the panel when AlwaysShow is set or a module is busy, and hides it otherwise.
        /// </summary>
        public void ToggleState()
        {
            bool busy = Wormhole.SystemController.SystemController.Instance.IsAnyModuleBusy();
            Visible = alwaysShow || busy;
            // The bar appears only while busy, even when AlwaysShow keeps the panel itself
            // visible.
            prgProgress.Visible = busy;
        }

        /// <summary>
        /// Writes the time of the most recent backup of all modules.
        /// </summary>
        public void SetModuleStatusLabel()
        {
            // MinValue stands for "none found": with no modules, or none ever backed up, the label
            // below reports that no backup exists.
            DateTime last = DateTime.MinValue;
            foreach (XMLModule module in Wormhole.SystemController.SystemController.Instance.GetModuleList())
            {
                DateTime time = Wormhole.SystemController.SystemController.Instance.GetLastSnapshotTime(module.ModuleName);
                if (time > last)
                {
                    last = time;
                }
            }
            // Example: the latest time across all modules wins, so modules last backed up at 09:00
            // and 14:30 give "Last backup: ... 14:30" (formatted by the current culture).
            lblStatus.Text = last == DateTime.MinValue ? "No backup has been taken yet." :
                "Last backup: " + last.ToLongDateString() + " " + last.ToShortTimeString();
        }

        /// <summary>
        /// Writes what the engine is doing now.
        /// </summary>
        public void SetModuleStateLabel()
        {
            Wormhole.SystemController.SystemController sc = Wormhole.SystemController.SystemController.Instance;
            // An empty module list is checked first, so it wins over the busy test.
            if (sc.GetModuleList().Count == 0)
            {
                lblState.Text = "No folders are being backed up.";
            }
            else if (sc.IsAnyModuleBusy())
            {
                lblState.Text = "A backup is in progress...";
            }
            else
            {
                lblState.Text = "Waiting for the next backup.";
            }
            // Visibility is recomputed on every state refresh, so a finished backup hides the
            // panel unless AlwaysShow is set.
            ToggleState();
        }

        /// <summary>
        /// Detaches the handlers from the engine's events.
        /// </summary>
        public void UnregisterSystemControllerEventHandlers()
        {
            Wormhole.SystemController.SystemController sc = Wormhole.SystemController.SystemController.Instance;
            // Removing freshly created delegates works because delegate equality compares target
            // and method, so each matches the one added in the constructor.
            sc.SnapshotProgressChanged -= new ProgressEventHandler(Instance_ProgressChanged);
            sc.RestoreProgressChanged -= new ProgressEventHandler(Instance_ProgressChanged);
            sc.StartedSnapshot -= new ModuleEventHandler(Instance_Event);
            sc.SnapshotQueued -= new ModuleEventHandler(Instance_Event);
            sc.SnapshotFinished -= new ModuleEventHandler(Instance_Event);
            sc.SnapshotFinishedWithErrors -= new ModuleEventHandler(Instance_Event);
            sc.StartedRestore -= new ModuleEventHandler(Instance_Event);
            sc.FinishedRestore -= new ModuleEventHandler(Instance_Event);
        }

        private void Instance_Event(object sender, string ModuleName)
        {
            // The controller raises this from its own thread; posting keeps all label writes on
            // the UI thread.
            Invoke_ThreadSafe(new UpdateInterface(RefreshLabels));
        }

        private void RefreshLabels()
        {
            SetModuleStateLabel();
            SetModuleStatusLabel();
        }

        private void Instance_ProgressChanged(object sender, ProgressEventArgs e)
        {
            // Progress counts from 1, so Progress - 1 items are done.
            int percent = e.Total > 0 ? (int)Math.Max(0, Math.Min(100, (e.Progress - 1) * 100 / e.Total)) : 0;
            // The percentage is computed on the event's thread and captured by the posted
            // delegate.
            Invoke_ThreadSafe(new UpdateInterface(delegate
            {
                prgProgress.Visible = true;
                prgProgress.Value = percent;
                lblState.Text = e.ModuleName + ": " + percent + "% done";
            }));
        }

        private void Invoke_ThreadSafe(UpdateInterface Update)
        {
            try
            {
                // BeginInvoke throws when the control has no handle yet or has been disposed; the
                // update is then dropped and only written to the console.
                BeginInvoke(Update);
            }
            catch (Exception ex)
            {
                Console.WriteLine(">>>>>>>ProgressPanelControl: " + ex.Message);
            }
        }
    }
}
