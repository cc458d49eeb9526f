using System;
using System.Collections.Generic;
using Wormhole.Common;

namespace Wormhole.Interface
{
    /// <summary>
    /// The engine operations the manager uses. The engine serves one object with this interface
    /// (see ServiceControlAccessHost); the manager reaches it through SystemController.
    /// Every Message out parameter is a plain text the manager shows in its dialog box.
    /// </summary>
    public interface IServiceControlAccess
    {
        /// <summary>
        /// The engine's current state; the manager compares two of them to raise its events.
        /// </summary>
        EngineStatus GetStatus();

        /// <summary>
        /// The engine's master settings, including its module list.
        /// </summary>
        XMLMaster GetMaster();

        /// <summary>
        /// The drives of this machine. Without NoTimeout the listing may stop early and then
        /// returns Cancelled with the drives found so far.
        /// </summary>
        Definitions.ReturnResult ListLogicalDrives(bool NoTimeout, out List<LogicalDrive> Drives);

        /// <summary>
        /// Applies Start, Stop, Backup, CancelSnapshot or CancelRestore to a module. Flag is
        /// "last module of the batch" for Start and Backup, and "force" for CancelSnapshot.
        /// </summary>
        Definitions.ReturnResult ModuleAction(string ModuleName, Definitions.ModuleActions Action, bool Flag, out string Message);

        /// <summary>
        /// Adds a module to the master settings, without starting it.
        /// </summary>
        Definitions.ReturnResult AddModule(ref XMLModule Module, bool LastInBatch, out string Message);

        /// <summary>
        /// Replaces the settings of the module of the same name.
        /// </summary>
        Definitions.ReturnResult ModifyModuleDetails(ref XMLModule Module, bool LastInBatch, out string Message);

        /// <summary>
        /// Removes a module from the master settings; its backups stay on the drive.
        /// </summary>
        Definitions.ReturnResult RemoveModule(string ModuleName, bool LastInBatch, out string Message);

        /// <summary>
        /// Empties the module's log of changes not yet backed up.
        /// </summary>
        Definitions.ReturnResult CleanLogFile(string ModuleName, bool LastInBatch, out string Message);

        /// <summary>
        /// Queues a restore of the given paths of a module.
        /// </summary>
        Definitions.ReturnResult RestoreModule(string ModuleName, List<XMLRestoreParameters> Parameters, out string Message);

        /// <summary>
        /// The backed-up root of an include, in history when UseSelectedSnapshot is set (LatestPath
        /// is then its root in latest), else in latest (LatestPath is then "").
        /// </summary>
        string ConvertPathForRestore(XMLInclude Include, string ModuleName, bool UseSelectedSnapshot, out string LatestPath);

        /// <summary>
        /// The module's snapshot results, oldest first: the newest Count of them (-1 = all), or
        /// those taken since Since when Since is not DateTime.MinValue.
        /// </summary>
        Definitions.ReturnResult GetSnapshotList(string ModuleName, int Count, DateTime Since, out XMLResultsCollection Results);

        /// <summary>
        /// The module's changes not yet backed up, one entry per file, at most Max of them.
        /// </summary>
        Definitions.ReturnResult GetUniqueNewChanges(string ModuleName, int Max, out int TotalChanges, out XMLLog Changes);

        /// <summary>
        /// The per-module permissions (automatic, manual, restore).
        /// </summary>
        List<ScheduleSettings> GetSchedulePermissions();

        /// <summary>
        /// Stores the permissions of one module.
        /// </summary>
        Definitions.ReturnResult UpdatePermissions(ScheduleSettings Settings, out string Message);

        /// <summary>
        /// Backed-up special folders on the drive that no module holds any more.
        /// </summary>
        List<string> GetDeadSpecialFolders();

        /// <summary>
        /// Starts a mirror to the second drive now; Error when it cannot start.
        /// </summary>
        Definitions.ReturnResult SyncToMirrorDrive(out string Message);

        /// <summary>
        /// Stops a running mirror.
        /// </summary>
        Definitions.ReturnResult AbortSyncToMirrorDrive(out string Message);

        /// <summary>
        /// Sets the daily mirror time; Error when it cannot be stored.
        /// </summary>
        Definitions.ReturnResult ModifyRedundancyFrequency(int Hour, int Minute, int Retry, out string Message);

        /// <summary>
        /// Sets the second drive; an empty DeviceName and a null Drive remove it. Error on failure.
        /// </summary>
        Definitions.ReturnResult ModifyRedundancyDetails(string DeviceName, LogicalDrive Drive, string CustomRoot, int Hour, int Minute, int Retry, out string Message);

        /// <summary>
        /// Stops a running maintenance.
        /// </summary>
        void CancelMaintenance();

        /// <summary>
        /// Makes a drive, or the network path UNCPath when Drive is null, the backup destination,
        /// with DestinationFolder under its root.
        /// </summary>
        Definitions.ReturnResult SetChosenDrive(LogicalDrive Drive, string UNCPath, string DestinationFolder, out string Message);
    }

    /// <summary>
    /// A snapshot of the engine's state, sent to the manager by GetStatus.
    /// </summary>
    [Serializable]
    public class EngineStatus
    {
        public Definitions.GlobalStatus GlobalStatus;
        /// <summary>the attached backup drive, null while it is not connected</summary>
        public LogicalDrive ChosenDrive;
        /// <summary>a shadow copy is in use</summary>
        public bool VSSActive;
        /// <summary>engine messages that belong to no module</summary>
        public int MessageCount;
        public List<ModuleStatus> Modules = new List<ModuleStatus>();
    }

    /// <summary>
    /// The state of one module inside EngineStatus.
    /// </summary>
    [Serializable]
    public class ModuleStatus
    {
        public string ModuleName = "";
        public Definitions.Status Status;
        /// <summary>a scheduled backup waits for a retry</summary>
        public bool Postponed;
        /// <summary>a restore has been asked for and not started yet</summary>
        public bool RestoreQueued;
        public int SnapshotCount;
        /// <summary>time of the newest snapshot result, successful or not</summary>
        public DateTime LastSnapshotTime;
        /// <summary>end time of the last restore</summary>
        public DateTime LastRestoreTime;
        public bool LastRestoreHadErrors;
        /// <summary>work done and total of the running backup or restore</summary>
        public long Progress;
        public long Total;
        /// <summary>next automatic backup, to the minute; DateTime.MinValue when none</summary>
        public DateTime NextSnapshotTime;
        /// <summary>engine messages about this module</summary>
        public int MessageCount;
    }
}
