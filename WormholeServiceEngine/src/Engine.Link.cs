using System;
using System.Collections.Generic;
using System.ServiceProcess;
using System.Threading;
using Wormhole.Common;
using Wormhole.Interface;

namespace Wormhole.ServiceEngine
{
    /// <summary>
    /// What the manager's link (ServiceControlAccess) keeps of the engine: the master's module list
    /// in step with the modules, the state snapshot, and what the modules report.
    /// </summary>
    public partial class Engine : ServiceBase
    {
        /// <summary>
        /// What the link knows of one module beyond its manager's fields.
        /// </summary>
        class LinkRecord
        {
            /// <summary>the module's LastSnapshotInList when SnapshotCount was counted</summary>
            public DateTime CountedAt = DateTime.MaxValue;
            public int SnapshotCount;
            public DateTime LastRestoreTime;
            public bool LastRestoreHadErrors;
            public int MessageCount;
        }

        object LinkLock = new object();
        Dictionary<ModuleManager, LinkRecord> LinkRecords = new Dictionary<ModuleManager, LinkRecord>();
        int EngineMessageCount;
        LogicalDrive LinkDrive;
        DateTime LinkDriveTime;
        int LinkRefreshing;

        /// <summary>
        /// Starts the link's view once the modules are loaded: the master lists the modules' own
        /// settings, their reports are heard and the destination is looked up.
        /// </summary>
        void StartLink()
        {
            foreach (ModuleManager mm in ModuleManagerList)
            {
                mm.StatusChanged += new OnStatusChanged(Link_StatusChanged);
            }
            SyncModuleList();
            RefreshLink();
        }

        /// <summary>
        /// The module of that name, unless it waits for removal.
        /// </summary>
        ModuleManager FindModule(string ModuleName)
        {
            return ModuleManagerList.Find(mm => !mm.MarkForDeletion && mm.InternalModule.ModuleName == ModuleName);
        }

        /// <summary>
        /// The master's module list becomes the settings the modules run with (shared, so the
        /// destination paths the engine fills in are saved too).
        /// </summary>
        void SyncModuleList()
        {
            xMaster.ModuleList = ModuleManagerList.FindAll(mm => !mm.MarkForDeletion).ConvertAll(mm => mm.InternalModule);
        }

        /// <summary>
        /// Writes the master with the current modules; false when it cannot be written.
        /// </summary>
        bool SaveMaster()
        {
            SyncModuleList();
            return XMLMasterFile.SetDocument(ref xMaster) == Definitions.ReturnResult.Success;
        }

        /// <summary>
        /// Drops the modules marked for deletion (closing and deleting their change logs), only
        /// while the job loop is not running, so its module indexes stay right.
        /// </summary>
        void PurgeModules()
        {
            if (!ModuleManagerList.Exists(mm => mm.MarkForDeletion) || !Monitor.TryEnter(JobLock))
            {
                return;
            }
            try
            {
                lock (LinkLock)
                {
                    List<ModuleManager> Keep = new List<ModuleManager>();
                    List<ModuleStatusEntry> KeepStatus = new List<ModuleStatusEntry>();
                    for (int i = 0; i < ModuleManagerList.Count; i++)
                    {
                        ModuleManager mm = ModuleManagerList[i];
                        if (mm.MarkForDeletion)
                        {
                            mm.Activate(Definitions.ModuleActions.Erase);
                            lock (LinkRecords)
                            {
                                LinkRecords.Remove(mm);
                            }
                            continue;
                        }
                        Keep.Add(mm);
                        KeepStatus.Add(xStatus.StatusList[i]);
                    }
                    xStatus.StatusList = KeepStatus;
                    ModuleManagerList = Keep;
                }
            }
            finally
            {
                Monitor.Exit(JobLock);
            }
        }

        /// <summary>
        /// Looks up whether the destination is attached, and drops modules waiting for removal.
        /// </summary>
        void RefreshLink()
        {
            try
            {
                LogicalDrive Drive;
                LinkDrive = XMLFileUtilities.GetAttachedDrive(ref xMaster, out Drive, false) ? null : Drive;
                LinkDriveTime = DateTime.Now;
                PurgeModules();
            }
            finally
            {
                LinkRefreshing = 0;
            }
        }

        /// <summary>
        /// Counts a module's error reports and notes the end of its restores.
        /// </summary>
        void Link_StatusChanged(object sender, OnStatusChangedEventArgs EventArgs)
        {
            lock (LinkRecords)
            {
                LinkRecord Record = RecordOf((ModuleManager)sender);
                if (EventArgs.ErrorNo >= 1000 && EventArgs.ErrorNo < 5000)
                {
                    Record.MessageCount++;
                }
                // RestoreNow ends with 5004 (done), 5005 (with errors) or 4210 (cancelled)
                if (EventArgs.ErrorNo == 5004 || EventArgs.ErrorNo == 5005 || EventArgs.ErrorNo == 4210)
                {
                    Record.LastRestoreTime = EventArgs.Time;
                    Record.LastRestoreHadErrors = EventArgs.ErrorNo != 5004;
                }
            }
        }

        private LinkRecord RecordOf(ModuleManager mm)
        {
            LinkRecord Record;
            if (!LinkRecords.TryGetValue(mm, out Record))
            {
                Record = new LinkRecord();
                LinkRecords.Add(mm, Record);
            }
            return Record;
        }

        /// <summary>
        /// The state for the manager, from memory: the destination as last looked up (again in
        /// the background when that is 5 seconds old) and the results counted after each snapshot.
        /// </summary>
        Wormhole.Interface.EngineStatus LinkStatus()
        {
            Wormhole.Interface.EngineStatus State = new Wormhole.Interface.EngineStatus();
            lock (LinkLock)
            {
                State.GlobalStatus = GlobalStatus;
                State.ChosenDrive = LinkDrive;
                State.MessageCount = EngineMessageCount;
                for (int i = 0; i < ModuleManagerList.Count; i++)
                {
                    ModuleManager mm = ModuleManagerList[i];
                    if (mm.MarkForDeletion)
                    {
                        continue;
                    }
                    ModuleStatus Module = new ModuleStatus();
                    Module.ModuleName = mm.InternalModule.ModuleName;
                    Module.Status = mm.DoBackupNow && (mm.ModuleStatus < Definitions.Status.Running || mm.ModuleStatus > Definitions.Status.Updating) ? Definitions.Status.queued : mm.ModuleStatus;
                    Module.Postponed = mm.PostponedData.TryAgain;
                    Module.RestoreQueued = mm.DoRestoreNow;
                    Module.LastSnapshotTime = mm.LastSnapshotInList;
                    Module.Progress = mm.Progress[0];
                    Module.Total = mm.Progress[1];
                    int Minutes = GetNextTime(i);
                    DateTime Next = DateTime.Now.AddMinutes(Minutes);
                    Module.NextSnapshotTime = Minutes < 0 ? DateTime.MinValue : new DateTime(Next.Year, Next.Month, Next.Day, Next.Hour, Next.Minute, 0);
                    State.VSSActive |= mm.VSSResult == Definitions.VSSResult.VssCreated;
                    lock (LinkRecords)
                    {
                        LinkRecord Record = RecordOf(mm);
                        if (Record.CountedAt != mm.LastSnapshotInList)
                        {
                            Record.CountedAt = mm.LastSnapshotInList;
                            Record.SnapshotCount = CountSnapshots(Module.ModuleName);
                        }
                        Module.SnapshotCount = Record.SnapshotCount;
                        Module.LastRestoreTime = Record.LastRestoreTime;
                        Module.LastRestoreHadErrors = Record.LastRestoreHadErrors;
                        Module.MessageCount = Record.MessageCount;
                    }
                    State.Modules.Add(Module);
                }
            }
            if (DateTime.Now.Subtract(LinkDriveTime).TotalSeconds >= 5 && Interlocked.Exchange(ref LinkRefreshing, 1) == 0)
            {
                ThreadPool.QueueUserWorkItem(delegate { RefreshLink(); });
            }
            return State;
        }

        /// <summary>
        /// The module's successful snapshots that are still kept.
        /// </summary>
        private static int CountSnapshots(string ModuleName)
        {
            XMLResultsCollection Results = new XMLResultsCollection();
            string InFile;
            Exception Ex;
            XMLResultsCollectionFile.GetDocument(ref Results, ModuleName, -1, out InFile, out Ex);
            return Results.ResultsList.FindAll(r => r.SnapshotResult == Definitions.OperationResults.Successful && !r.Deleted).Count;
        }

        /// <summary>
        /// The destination's folder of this machine's backups (Global), as the module paths are built.
        /// </summary>
        string GlobalPath()
        {
            XMLInclude Probe = new XMLInclude();
            Probe.Path = "\\";
            LogicalDrive Drive = LinkDrive;
            Probe.LatestDestPath = XMLFileUtilities.GetLatestDestPath(ref xMaster, "_", Probe, ref Drive, false);
            return WhCopyUtilities.PathGetDirectoryName(XMLFileUtilities.GetUpperDestPath(Probe, false));
        }
    }
}
