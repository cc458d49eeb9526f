using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Runtime.Remoting;
using System.Threading;
using Wormhole.Common;
using Wormhole.Interface;
using ReturnResult = Wormhole.Common.Definitions.ReturnResult;
using Status = Wormhole.Common.Definitions.Status;

namespace Wormhole.SystemController
{
    /// <summary>
    /// The manager's link to the backup engine. Requests go to the engine's IServiceControlAccess;
    /// when the engine cannot be reached they return the failure value. PollStatus, run by a timer
    /// every 10 seconds and by the forms, compares the engine's state with the previous poll and
    /// raises the events, on the UI thread that polled last once one is known.
    /// </summary>
    public class SystemController
    {
        private const int PollInterval = 10000;
        private const string NotRunning = "The backup engine is not running.";
        private const string NotConnected = "The backup drive is not connected.";

        private static readonly Lazy<SystemController> instance = new Lazy<SystemController>(() => new SystemController());

        private delegate ReturnResult Request(IServiceControlAccess Engine, out string Text);

        private IServiceControlAccess engine;
        private EngineStatus last;
        private List<LogicalDrive> drives;
        private List<Action> pending;
        private readonly object pollLock = new object();
        private readonly System.Threading.Timer pollTimer;
        private SynchronizationContext uiContext;
        private int uiThreadId;

        /// <summary>
        /// The one controller of the manager; the first use starts the polling.
        /// </summary>
        public static SystemController Instance
        {
            get { return instance.Value; }
        }

        /// <summary>Module state changes (see CompareModule for the state each one means).</summary>
        public event ModuleEventHandler StartedSnapshot, StartedFirstSnapshot, SnapshotQueued, SnapshotPostponed, SnapshotFinished, SnapshotFinishedWithErrors,
            QueuedCancelled, PostponedCancelled, ProcessingList, ChangeCheckStarted, ChangeCheckFinished, ModuleEnabled, ModuleDisabled, CalculatingSize,
            StartedHistory, StartedTreeviewUpdate, StartedRollback, StartedRevert, FinishedRevert, StartedRestore, FinishedRestore, FinishedRestoreWithErrors, RestoreQueued;
        /// <summary>The backup drive, or any drive of the machine, came or went.</summary>
        public event DriveEventHandler ChosenDriveConnected, ChosenDriveDisconnected, DriveConnected, DriveDisconnected;
        /// <summary>Progress of a running backup or restore.</summary>
        public event ProgressEventHandler SnapshotProgressChanged, RestoreProgressChanged;
        /// <summary>Engine-wide changes: nothing busy any more, shadow copy, mirror, maintenance.</summary>
        public event EventHandler EndBusy, VSSActive, VSSStarted, VSSStopped, DoingMirror, FinishedMirror, DoingMaintenance, FinishedMaintenance;
        /// <summary>A module's next automatic backup time changed.</summary>
        public event NewTimeEventHandler NewNextSnapshotTime;

        private SystemController()
        {
            CaptureContext();
            pollTimer = new System.Threading.Timer(delegate { PollStatus(); }, null, PollInterval, PollInterval);
        }

        #region Polling

        /// <summary>
        /// Reads the engine's state and drive list and raises the events for what changed since
        /// the previous poll. A poll that starts while another runs does nothing.
        /// </summary>
        public void PollStatus()
        {
            List<Action> events;
            if (!Monitor.TryEnter(pollLock))
            {
                return;
            }
            try
            {
                CaptureContext();
                pending = new List<Action>();
                EngineStatus current = ReadStatus();
                if (current != null)
                {
                    if (last != null)
                    {
                        Compare(last, current);
                    }
                    last = current;
                }
                List<LogicalDrive> before = drives;
                FetchDrives(false);
                if (before != null && drives != before)
                {
                    AddMissing(drives, before, DriveConnected);
                    AddMissing(before, drives, DriveDisconnected);
                }
                events = pending;
            }
            finally
            {
                Monitor.Exit(pollLock);
            }
            Raise(events);
        }

        private void CaptureContext()
        {
            if (SynchronizationContext.Current is System.Windows.Forms.WindowsFormsSynchronizationContext)
            {
                uiThreadId = Thread.CurrentThread.ManagedThreadId;
                uiContext = SynchronizationContext.Current;
            }
        }

        private void Raise(List<Action> Events)
        {
            if (Events.Count == 0)
            {
                return;
            }
            SendOrPostCallback run = delegate
            {
                foreach (Action raise in Events)
                {
                    raise();
                }
            };
            if (uiContext == null || Thread.CurrentThread.ManagedThreadId == uiThreadId)
            {
                run(null);
                return;
            }
            try
            {
                uiContext.Post(run, null);
            }
            catch (Exception e)
            {
                // The UI thread has ended, so the events have no one left to refresh.
                Console.WriteLine(">>>>>>>PollStatus: " + e.Message);
            }
        }

        private void Compare(EngineStatus Before, EngineStatus After)
        {
            foreach (ModuleStatus module in After.Modules)
            {
                ModuleStatus was = Find(Before, module.ModuleName);
                if (was != null)
                {
                    CompareModule(was, module);
                }
            }
            if (Before.ChosenDrive == null && After.ChosenDrive != null)
            {
                Add(ChosenDriveConnected, After.ChosenDrive);
            }
            if (Before.ChosenDrive != null && After.ChosenDrive == null)
            {
                Add(ChosenDriveDisconnected, Before.ChosenDrive);
            }
            Edge(Before.GlobalStatus == Definitions.GlobalStatus.Mirroring, After.GlobalStatus == Definitions.GlobalStatus.Mirroring, DoingMirror, FinishedMirror);
            Edge(Before.GlobalStatus == Definitions.GlobalStatus.Maintenance, After.GlobalStatus == Definitions.GlobalStatus.Maintenance, DoingMaintenance, FinishedMaintenance);
            Edge(Before.VSSActive, After.VSSActive, VSSActive, VSSStopped);
            Edge(Before.Modules.Exists(m => m.Status == Status.PendingShadowCopyCreation), After.Modules.Exists(m => m.Status == Status.PendingShadowCopyCreation), VSSStarted, null);
            Edge(IsBusy(Before), IsBusy(After), null, EndBusy);
        }

        private void CompareModule(ModuleStatus Before, ModuleStatus After)
        {
            string name = After.ModuleName;
            Status was = Before.Status, now = After.Status;
            // A queued or postponed backup that ran is not reported as cancelled.
            bool ran = IsSnapshotting(now) || After.LastSnapshotTime != Before.LastSnapshotTime;
            Edge(was == Status.Disabled, now == Status.Disabled, ModuleDisabled, ModuleEnabled, name);
            Edge(was == Status.queued, now == Status.queued, SnapshotQueued, ran ? null : QueuedCancelled, name);
            Edge(Before.Postponed, After.Postponed, SnapshotPostponed, ran ? null : PostponedCancelled, name);
            Edge(IsSnapshotting(was), IsSnapshotting(now), After.SnapshotCount == 0 ? StartedFirstSnapshot : StartedSnapshot, null, name);
            Edge(was == Status.Creating, now == Status.Creating, ChangeCheckStarted, ChangeCheckFinished, name);
            Edge(was == Status.CalcSpace, now == Status.CalcSpace, CalculatingSize, null, name);
            Edge(was == Status.Loading, now == Status.Loading, ProcessingList, null, name);
            Edge(was == Status.Treeview, now == Status.Treeview, StartedTreeviewUpdate, null, name);
            Edge(was == Status.Moving || was == Status.SnapshotMetaData, now == Status.Moving || now == Status.SnapshotMetaData, StartedHistory, null, name);
            Edge(was == Status.Preparing, now == Status.Preparing, StartedRollback, null, name);
            Edge(was == Status.Reverting, now == Status.Reverting, StartedRevert, FinishedRevert, name);
            Edge(Before.RestoreQueued, After.RestoreQueued, RestoreQueued, null, name);
            Edge(was == Status.Restoring, now == Status.Restoring, StartedRestore, null, name);
            if (After.LastSnapshotTime != Before.LastSnapshotTime)
            {
                XMLResults latest = LatestResult(name);
                bool errors = latest != null && (latest.SnapshotResult != Definitions.OperationResults.Successful || latest.TotalErrors > 0);
                Add(errors ? SnapshotFinishedWithErrors : SnapshotFinished, name);
            }
            if (After.LastRestoreTime != Before.LastRestoreTime)
            {
                Add(After.LastRestoreHadErrors ? FinishedRestoreWithErrors : FinishedRestore, name);
            }
            if (After.Progress != Before.Progress || After.Total != Before.Total)
            {
                Add(now == Status.Restoring ? RestoreProgressChanged : IsSnapshotting(now) ? SnapshotProgressChanged : null, After);
            }
            if (After.NextSnapshotTime != Before.NextSnapshotTime && NewNextSnapshotTime != null)
            {
                NewTimeEventHandler handler = NewNextSnapshotTime;
                NewTimeEventArgs e = new NewTimeEventArgs();
                e.ModuleName = name;
                e.NextSnapshotTime = After.NextSnapshotTime;
                pending.Add(delegate { handler(this, e); });
            }
        }

        private void Edge(bool Was, bool Is, ModuleEventHandler OnStart, ModuleEventHandler OnEnd, string ModuleName)
        {
            Add(Is && !Was ? OnStart : Was && !Is ? OnEnd : null, ModuleName);
        }

        private void Edge(bool Was, bool Is, EventHandler OnStart, EventHandler OnEnd)
        {
            EventHandler handler = Is && !Was ? OnStart : Was && !Is ? OnEnd : null;
            if (handler != null)
            {
                pending.Add(delegate { handler(this, EventArgs.Empty); });
            }
        }

        private void Add(ModuleEventHandler Handler, string ModuleName)
        {
            if (Handler != null)
            {
                pending.Add(delegate { Handler(this, ModuleName); });
            }
        }

        private void Add(DriveEventHandler Handler, LogicalDrive Drive)
        {
            if (Handler != null)
            {
                DriveEventArgs e = new DriveEventArgs();
                e.Drive = Drive;
                pending.Add(delegate { Handler(this, e); });
            }
        }

        private void Add(ProgressEventHandler Handler, ModuleStatus Module)
        {
            if (Handler != null)
            {
                ProgressEventArgs e = new ProgressEventArgs();
                e.ModuleName = Module.ModuleName;
                e.Progress = Module.Progress;
                e.Total = Module.Total;
                pending.Add(delegate { Handler(this, e); });
            }
        }

        /// <summary>
        /// Raises Handler for each drive of From that In lacks.
        /// </summary>
        private void AddMissing(List<LogicalDrive> From, List<LogicalDrive> In, DriveEventHandler Handler)
        {
            foreach (LogicalDrive drive in From)
            {
                if (!In.Exists(d => d.DeviceID == drive.DeviceID))
                {
                    Add(Handler, drive);
                }
            }
        }

        /// <summary>
        /// A backup runs: the range the abort button uses, less the change check.
        /// </summary>
        private static bool IsSnapshotting(Status State)
        {
            return State >= Status.indexingSource && State <= Status.copyingSystemState && State != Status.Creating;
        }

        /// <summary>
        /// From waiting for a shadow copy to restoring, less the change check.
        /// </summary>
        private static bool IsBusy(Status State)
        {
            return State >= Status.PendingShadowCopyCreation && State <= Status.restoring && State != Status.Creating;
        }

        private static bool IsBusy(EngineStatus State)
        {
            return State.GlobalStatus != Definitions.GlobalStatus.Idle || State.Modules.Exists(m => IsBusy(m.Status));
        }

        #endregion

        #region Engine access

        private IServiceControlAccess Engine
        {
            get
            {
                if (engine == null)
                {
                    engine = ServiceControlAccessHost.Connect();
                }
                return engine;
            }
        }

        /// <summary>
        /// A query: Failed when the engine cannot be reached.
        /// </summary>
        private T Ask<T>(Func<IServiceControlAccess, T> Call, T Failed)
        {
            try
            {
                return Call(Engine);
            }
            catch (Exception)
            {
                return Failed;
            }
        }

        /// <summary>
        /// A request: the engine's result and text, or Failed and why.
        /// </summary>
        private ReturnResult Send(Request Call, ReturnResult Failed, out MessageEventArgs Message)
        {
            string text;
            ReturnResult result;
            try
            {
                result = Call(Engine, out text);
            }
            catch (Exception e)
            {
                text = e is SocketException || e is RemotingException ? NotRunning : e.Message;
                result = Failed;
            }
            Message = Note(text, result);
            return result;
        }

        private static MessageEventArgs Note(string Text, ReturnResult Result)
        {
            MessageEventArgs message = new MessageEventArgs();
            message.Title = ProductBrandManager.ProductName;
            message.Message = Text ?? "";
            message.MessageCode = (int)Result;
            return message;
        }

        private EngineStatus ReadStatus()
        {
            return Ask(e => e.GetStatus(), null);
        }

        private XMLMaster ReadMaster()
        {
            return Ask(e => e.GetMaster(), null);
        }

        private static ModuleStatus Find(EngineStatus State, string ModuleName)
        {
            return State == null ? null : State.Modules.Find(m => m.ModuleName == ModuleName);
        }

        private ReturnResult FetchDrives(bool NoTimeout)
        {
            List<LogicalDrive> found = null;
            ReturnResult result = Ask(e => e.ListLogicalDrives(NoTimeout, out found), ReturnResult.Failure);
            if (found != null)
            {
                drives = found;
            }
            return result;
        }

        private XMLResults LatestResult(string ModuleName)
        {
            XMLResultsCollection results;
            GetSnapshotList(out results, ModuleName, 1);
            return results.ResultsList.Count > 0 ? results.ResultsList[results.ResultsList.Count - 1] : null;
        }

        #endregion

        #region Modules

        /// <summary>
        /// The engine's modules; empty when it cannot be reached.
        /// </summary>
        public List<XMLModule> GetModuleList()
        {
            XMLMaster master = ReadMaster();
            return master != null ? master.ModuleList : new List<XMLModule>();
        }

        /// <summary>
        /// The module's state; Unknown when the engine or the module is not there.
        /// </summary>
        public Definitions.Status GetModuleStatus(string ModuleName)
        {
            ModuleStatus module = Find(ReadStatus(), ModuleName);
            return module != null ? module.Status : Status.Unknown;
        }

        /// <summary>
        /// Mirroring, maintenance or idle.
        /// </summary>
        public Definitions.GlobalStatus GetGlobalStatus()
        {
            EngineStatus s = ReadStatus();
            return s != null ? s.GlobalStatus : Definitions.GlobalStatus.Idle;
        }

        /// <summary>
        /// True while a module waits for, prepares or runs a backup or restore.
        /// </summary>
        public bool IsAnyModuleBusy()
        {
            EngineStatus s = ReadStatus();
            return s != null && s.Modules.Exists(m => IsBusy(m.Status));
        }

        /// <summary>
        /// The buttons the module allows in its state.
        /// </summary>
        public List<ModuleButtons> AllowedButtons(string ModuleName)
        {
            List<ModuleButtons> buttons = new List<ModuleButtons>();
            EngineStatus s = ReadStatus();
            ModuleStatus module = Find(s, ModuleName);
            if (module == null)
            {
                return buttons;
            }
            Status state = module.Status;
            buttons.Add(ModuleButtons.BrowseFiles);
            if (Allowed("StartSnapshot", state) && s.ChosenDrive != null)
            {
                buttons.Add(ModuleButtons.SnapNow);
            }
            if (state == Status.Preparing || IsSnapshotting(state))
            {
                buttons.Add(ModuleButtons.CancelNow);
            }
            if (state == Status.Restoring)
            {
                buttons.Add(ModuleButtons.ViewEvent);
            }
            if (state == Status.queued)
            {
                buttons.Add(ModuleButtons.Postpone);
            }
            if (Allowed("StopModule", state))
            {
                buttons.Add(ModuleButtons.Pause);
            }
            if (Allowed("StartModule", state))
            {
                buttons.Add(ModuleButtons.Resume);
            }
            return buttons;
        }

        /// <summary>
        /// Whether Action ("StartSnapshot", "StopModule" or "StartModule") suits the module's
        /// state, which StatusIndex receives.
        /// </summary>
        public bool CheckModuleLogic(string Action, string ModuleName, out int StatusIndex)
        {
            Status state = GetModuleStatus(ModuleName);
            StatusIndex = (int)state;
            return Allowed(Action, state);
        }

        private static bool Allowed(string Action, Status State)
        {
            bool running = State != Status.Unknown && State != Status.Disabled && State != Status.MarkedForDeletion;
            switch (Action)
            {
                case "StartSnapshot":
                    return running && !IsBusy(State);
                case "StopModule":
                    return running;
                case "StartModule":
                    return State == Status.Disabled;
            }
            return false;
        }

        /// <summary>
        /// Asks for a backup of the module now; LastInBatch marks the last of several.
        /// </summary>
        public ReturnResult StartSnapshot(string ModuleName, bool LastInBatch, out MessageEventArgs Message)
        {
            return Act(ModuleName, Definitions.ModuleActions.Backup, LastInBatch, out Message);
        }

        /// <summary>
        /// Starts the modules; stops at the first failure. An empty list passes.
        /// </summary>
        public ReturnResult StartModule(List<string> ModuleNames, out MessageEventArgs Message)
        {
            ReturnResult result = ReturnResult.Success;
            Message = null;
            for (int i = 0; i < ModuleNames.Count && result == ReturnResult.Success; i++)
            {
                result = Act(ModuleNames[i], Definitions.ModuleActions.Start, i == ModuleNames.Count - 1, out Message);
            }
            return result;
        }

        /// <summary>
        /// Switches the module off.
        /// </summary>
        public ReturnResult StopModule(string ModuleName, out MessageEventArgs Message)
        {
            return Act(ModuleName, Definitions.ModuleActions.Stop, false, out Message);
        }

        /// <summary>
        /// Cancels the module's running backup.
        /// </summary>
        public ReturnResult AbortModule(string ModuleName, bool Force, out MessageEventArgs Message)
        {
            return Act(ModuleName, Definitions.ModuleActions.CancelSnapshot, Force, out Message);
        }

        /// <summary>
        /// Cancels the backup the module is preparing.
        /// </summary>
        public ReturnResult AbortPreparation(string ModuleName, bool Force, out MessageEventArgs Message)
        {
            return Act(ModuleName, Definitions.ModuleActions.CancelSnapshot, Force, out Message);
        }

        /// <summary>
        /// Cancels the module's running restore.
        /// </summary>
        public ReturnResult AbortRestore(string ModuleName, out MessageEventArgs Message)
        {
            return Act(ModuleName, Definitions.ModuleActions.CancelRestore, false, out Message);
        }

        private ReturnResult Act(string ModuleName, Definitions.ModuleActions Action, bool Flag, out MessageEventArgs Message)
        {
            return Send((IServiceControlAccess e, out string t) => e.ModuleAction(ModuleName, Action, Flag, out t), ReturnResult.Failure, out Message);
        }

        /// <summary>
        /// Adds the module; unless UISystemController.AutoStartNewModuleBackup is off, also starts
        /// it and its first backup.
        /// </summary>
        public ReturnResult AddModule(ref XMLModule Module, bool LastInBatch, out MessageEventArgs Message)
        {
            XMLModule module = Module;
            ReturnResult result = Send((IServiceControlAccess e, out string t) => e.AddModule(ref module, LastInBatch, out t), ReturnResult.Failure, out Message);
            Module = module;
            if (result == ReturnResult.Success && Wormhole.Manager.UISystemController.AutoStartNewModuleBackup)
            {
                result = StartModule(new List<string> { module.ModuleName }, out Message);
                if (result == ReturnResult.Success)
                {
                    result = StartSnapshot(module.ModuleName, LastInBatch, out Message);
                }
            }
            return result;
        }

        /// <summary>
        /// Stores the module's new settings.
        /// </summary>
        public ReturnResult ModifyModuleDetails(ref XMLModule Module, bool LastInBatch, out MessageEventArgs Message)
        {
            XMLModule module = Module;
            ReturnResult result = Send((IServiceControlAccess e, out string t) => e.ModifyModuleDetails(ref module, LastInBatch, out t), ReturnResult.Failure, out Message);
            Module = module;
            return result;
        }

        /// <summary>
        /// Removes the module; its backups stay.
        /// </summary>
        public ReturnResult RemoveModule(string ModuleName, bool LastInBatch, out MessageEventArgs Message)
        {
            return Send((IServiceControlAccess e, out string t) => e.RemoveModule(ModuleName, LastInBatch, out t), ReturnResult.Failure, out Message);
        }

        /// <summary>
        /// Empties the module's log of changes not yet backed up.
        /// </summary>
        public ReturnResult CleanLogFile(string ModuleName, bool LastInBatch, out MessageEventArgs Message)
        {
            return Send((IServiceControlAccess e, out string t) => e.CleanLogFile(ModuleName, LastInBatch, out t), ReturnResult.Failure, out Message);
        }

        /// <summary>
        /// Per-module permissions; empty when the engine cannot be reached.
        /// </summary>
        public List<ScheduleSettings> GetSchedulePermissions()
        {
            return Ask(e => e.GetSchedulePermissions(), null) ?? new List<ScheduleSettings>();
        }

        /// <summary>
        /// Stores one module's permissions.
        /// </summary>
        public ReturnResult UpdatePermissions(ScheduleSettings Settings, out MessageEventArgs Message)
        {
            return Send((IServiceControlAccess e, out string t) => e.UpdatePermissions(Settings, out t), ReturnResult.Failure, out Message);
        }

        /// <summary>
        /// Backed-up special folders that no module holds any more.
        /// </summary>
        public List<string> GetDeadSpecialFolders()
        {
            return Ask(e => e.GetDeadSpecialFolders(), null) ?? new List<string>();
        }

        /// <summary>
        /// Engine messages about the module ("" = about no module).
        /// </summary>
        public int GetNumberOfMessages(string ModuleName)
        {
            EngineStatus s = ReadStatus();
            if (s == null)
            {
                return 0;
            }
            if (ModuleName == "")
            {
                return s.MessageCount;
            }
            ModuleStatus module = Find(s, ModuleName);
            return module != null ? module.MessageCount : 0;
        }

        /// <summary>
        /// Files that failed in the last backup of every module.
        /// </summary>
        public int GetNumberOfWarnings()
        {
            int warnings = 0;
            foreach (XMLModule module in GetModuleList())
            {
                XMLResults latest = LatestResult(module.ModuleName);
                if (latest != null)
                {
                    warnings += latest.TotalErrors;
                }
            }
            return warnings;
        }

        #endregion

        #region Snapshots and restore

        /// <summary>
        /// The module's newest Count snapshot results (-1 = all), oldest first.
        /// </summary>
        public ReturnResult GetSnapshotList(out XMLResultsCollection Results, string ModuleName, int Count)
        {
            return Snapshots(out Results, ModuleName, Count, DateTime.MinValue);
        }

        /// <summary>
        /// The module's snapshot results since Since, oldest first.
        /// </summary>
        public ReturnResult GetSnapshotList(out XMLResultsCollection Results, string ModuleName, DateTime Since)
        {
            return Snapshots(out Results, ModuleName, -1, Since);
        }

        private ReturnResult Snapshots(out XMLResultsCollection Results, string ModuleName, int Count, DateTime Since)
        {
            XMLResultsCollection found = null;
            ReturnResult result = Ask(e => e.GetSnapshotList(ModuleName, Count, Since, out found), ReturnResult.Failure);
            Results = found ?? new XMLResultsCollection();
            return result;
        }

        /// <summary>
        /// Number of snapshots of the module (0 = never backed up).
        /// </summary>
        public int GetSnapshotCount(string ModuleName)
        {
            ModuleStatus module = Find(ReadStatus(), ModuleName);
            return module != null ? module.SnapshotCount : 0;
        }

        /// <summary>
        /// Time of the module's newest snapshot.
        /// </summary>
        public DateTime GetLastSnapshotTime(string ModuleName)
        {
            ModuleStatus module = Find(ReadStatus(), ModuleName);
            return module != null ? module.LastSnapshotTime : DateTime.MinValue;
        }

        /// <summary>
        /// The module's changes not yet backed up, at most Max of them.
        /// </summary>
        public ReturnResult GetUniqueNewChanges(string ModuleName, int Max, out int TotalChanges, ref XMLLog Changes)
        {
            int total = 0;
            XMLLog found = null;
            ReturnResult result = Ask(e => e.GetUniqueNewChanges(ModuleName, Max, out total, out found), ReturnResult.Failure);
            TotalChanges = total;
            if (found != null)
            {
                Changes = found;
            }
            return result;
        }

        /// <summary>
        /// Queues a restore.
        /// </summary>
        public ReturnResult RestoreModule(string ModuleName, List<XMLRestoreParameters> Parameters, out MessageEventArgs Message)
        {
            return Send((IServiceControlAccess e, out string t) => e.RestoreModule(ModuleName, Parameters, out t), ReturnResult.Failure, out Message);
        }

        /// <summary>
        /// The backed-up root of an include, in history when UseSelectedSnapshot is set, else in
        /// latest; LatestPath receives its root in latest (or "").
        /// </summary>
        public string ConvertPathForRestore(XMLInclude Include, string ModuleName, bool UseSelectedSnapshot, out string LatestPath)
        {
            string latest = "";
            string root = Ask(e => e.ConvertPathForRestore(Include, ModuleName, UseSelectedSnapshot, out latest), "");
            LatestPath = latest ?? "";
            return root;
        }

        #endregion

        #region Drives and destination

        /// <summary>
        /// The drives found by the last poll or refresh.
        /// </summary>
        public ReturnResult ListLogicalDrives(ref List<LogicalDrive> Drives)
        {
            ReturnResult result = drives == null ? FetchDrives(false) : ReturnResult.Success;
            Drives = new List<LogicalDrive>(drives ?? new List<LogicalDrive>());
            return result;
        }

        /// <summary>
        /// Lists every drive, however long it takes; Cancelled when the list is incomplete.
        /// </summary>
        public ReturnResult RefreshLogicalDrivesNoTimeout(ref List<LogicalDrive> Drives)
        {
            ReturnResult result = FetchDrives(true);
            Drives = new List<LogicalDrive>(drives ?? new List<LogicalDrive>());
            return result;
        }

        /// <summary>
        /// The backup destination's name (its UNC path for a network destination); null when none.
        /// </summary>
        public string ChosenDriveName()
        {
            XMLMaster master = ReadMaster();
            if (master == null)
            {
                return null;
            }
            string name = !string.IsNullOrEmpty(master.UNCBackupPath) ? master.UNCBackupPath : master.DeviceName;
            return string.IsNullOrEmpty(name) ? null : name;
        }

        /// <summary>
        /// Whether the backup drive is attached; Message says why not.
        /// </summary>
        public bool IsChosenDriveConnected(out MessageEventArgs Message)
        {
            return ReadChosenDrive(out Message) != null;
        }

        /// <summary>
        /// The attached backup drive (Success), else Failure with the reason.
        /// </summary>
        public ReturnResult GetChosenDrive(ref LogicalDrive Drive, out MessageEventArgs Message)
        {
            LogicalDrive drive = ReadChosenDrive(out Message);
            if (drive == null)
            {
                return ReturnResult.Failure;
            }
            Drive = drive;
            return ReturnResult.Success;
        }

        private LogicalDrive ReadChosenDrive(out MessageEventArgs Message)
        {
            EngineStatus s = ReadStatus();
            LogicalDrive drive = s != null ? s.ChosenDrive : null;
            Message = Note(s == null ? NotRunning : drive == null ? NotConnected : "", drive != null ? ReturnResult.Success : ReturnResult.Failure);
            return drive;
        }

        /// <summary>
        /// The folder under the destination root ("" = the root).
        /// </summary>
        public string GetDestinationFolder()
        {
            XMLMaster master = ReadMaster();
            return master != null ? master.DestinationFolder : "";
        }

        /// <summary>
        /// The network destination ("" for a drive).
        /// </summary>
        public string GetUNCPath()
        {
            XMLMaster master = ReadMaster();
            return master != null ? master.UNCBackupPath : "";
        }

        /// <summary>
        /// The process ID part of the backup folder's name; null when the engine cannot be reached.
        /// </summary>
        public string GetProcessID()
        {
            XMLMaster master = ReadMaster();
            return master != null ? master.ProcessID : null;
        }

        /// <summary>
        /// The process name the backup folder's name comes from; null when the engine cannot be reached.
        /// </summary>
        public string GetProcessName()
        {
            XMLMaster master = ReadMaster();
            return master != null ? master.ProcessName : null;
        }

        /// <summary>
        /// The backup folder: drive or UNC path, [folder\]ROOT_DEST\server_processID, the server
        /// being the process name without its domain, cut to 6 letters. "" while no drive is attached.
        /// </summary>
        public string GetGlobalDestinationPath(string UNCPath, string ProcessID, string ProcessName, string DestinationFolder)
        {
            EngineStatus s = ReadStatus();
            if (s == null || s.ChosenDrive == null)
            {
                return "";
            }
            string server = ProcessName.Substring(ProcessName.IndexOf('\\') + 1);
            if (server.Length > 6)
            {
                server = server.Substring(0, 6);
            }
            string root = string.IsNullOrEmpty(UNCPath) ? s.ChosenDrive.DeviceID + "\\" : WhCopyUtilities.AddFinalSlashToPath(UNCPath);
            return root + (!string.IsNullOrEmpty(DestinationFolder) ? DestinationFolder + "\\" : "") + ProductBrandManager.ROOT_DEST + "\\" + server + "_" + ProcessID;
        }

        #endregion

        #region Second drive, mirror and maintenance

        /// <summary>
        /// The second drive's name (its UNC path for a network drive); null or "" when none.
        /// </summary>
        public string GetRedundantDriveDescription()
        {
            XMLMaster master = ReadMaster();
            if (master == null)
            {
                return null;
            }
            return !string.IsNullOrEmpty(master.rUNCPath) ? master.rUNCPath : master.rDeviceName;
        }

        /// <summary>
        /// The mirror settings; returns the second drive's device name.
        /// </summary>
        public string GetMirrorDetails(out string CustomRoot, out int FrequencyHour, out int FrequencyMinute, out int FrequencyRetry)
        {
            XMLMaster master = ReadMaster() ?? new XMLMaster();
            CustomRoot = master.rDestinationFolder;
            FrequencyHour = master.rFrequencyHour;
            FrequencyMinute = master.rFrequencyMinute;
            FrequencyRetry = master.rFrequencyRetry;
            return master.rDeviceName;
        }

        /// <summary>
        /// Sets the daily mirror time; Error on failure.
        /// </summary>
        public ReturnResult ModifyRedundancyFrequency(int Hour, int Minute, int Retry, out MessageEventArgs Message)
        {
            return Send((IServiceControlAccess e, out string t) => e.ModifyRedundancyFrequency(Hour, Minute, Retry, out t), ReturnResult.Error, out Message);
        }

        /// <summary>
        /// Makes a drive, or the network path UNCPath when Drive is null, the backup destination.
        /// </summary>
        public ReturnResult SetChosenDrive(LogicalDrive Drive, string UNCPath, string DestinationFolder, out MessageEventArgs Message)
        {
            return Send((IServiceControlAccess e, out string t) => e.SetChosenDrive(Drive, UNCPath, DestinationFolder, out t), ReturnResult.Failure, out Message);
        }

        /// <summary>
        /// Sets the second drive, or removes it with ("", null, "", 0, 0, 0); Error on failure.
        /// </summary>
        public ReturnResult ModifyRedundancyDetails(string DeviceName, LogicalDrive Drive, string CustomRoot, int Hour, int Minute, int Retry, out MessageEventArgs Message)
        {
            return Send((IServiceControlAccess e, out string t) => e.ModifyRedundancyDetails(DeviceName, Drive, CustomRoot, Hour, Minute, Retry, out t), ReturnResult.Error, out Message);
        }

        /// <summary>
        /// Starts mirroring to the second drive now; Error when it cannot start.
        /// </summary>
        public ReturnResult SyncToMirrorDrive(out MessageEventArgs Message)
        {
            return Send((IServiceControlAccess e, out string t) => e.SyncToMirrorDrive(out t), ReturnResult.Error, out Message);
        }

        /// <summary>
        /// Stops the running mirror.
        /// </summary>
        public ReturnResult AbortSyncToMirrorDrive(out MessageEventArgs Message)
        {
            return Send((IServiceControlAccess e, out string t) => e.AbortSyncToMirrorDrive(out t), ReturnResult.Failure, out Message);
        }

        /// <summary>
        /// Stops the running maintenance.
        /// </summary>
        public void CancelMaintenance()
        {
            Ask(e => { e.CancelMaintenance(); return true; }, false);
        }

        #endregion
    }
}
