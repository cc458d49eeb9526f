using System;

namespace Wormhole.Common
{
    /// <summary>
    /// The enums shared by the engine, the manager and the mail notification.
    /// Several spellings of one meaning are aliases of one value (first name = the one ToString and XML write).
    /// </summary>
    public static class Definitions
    {
        public enum OperationResults
        {
            Unsuccessful = 0, FAILED = Unsuccessful, FAILURE = Unsuccessful, Aborted = Unsuccessful,
            Successful = 1, Success = Successful, success = Successful, SUCCESS = Successful, SUCCEED = Successful,
            SUCCESSFUL = Successful, COMPLETE = Successful,
            DELETED = 2
        }

        /// <summary>
        /// Result of an operation; 0 is failure. Error, FileNotPresent and Cancelled are distinct outcomes.
        /// </summary>
        public enum ReturnResult
        {
            Failure = 0, FAILURE = Failure, FAILED = Failure, FAIL = Failure, Fail = Failure, FALSE = Failure, RETURN_FALSE = Failure,
            Success = 1, SUCCESS = Success, SUCCEEDED = Success, Passed = Success, TRUE = Success,
            Error = 2, FileNotPresent = 3, Cancelled = 4
        }

        /// <summary>
        /// Module status; Running..Updating is "snapshot running" (compared as a range).
        /// </summary>
        public enum Status
        {
            NULL = 0, None = NULL, Unknown, Idle, OK, Disabled, Warning, Error, FAIL = Error, INFO, MarkedForDeletion, PendingShadowCopyCreation,
            queued, Preparing, preparing = Preparing,
            Running, indexingSource = Running, Creating, Loading, StartingSnapshot, StartingCopy, Treeview, CalcSpace, Moving,
            SnapshotMetaData, UPDATING_BACKUP, Reverting, Updating, copyingSystemState = Updating,
            Restoring, restoring = Restoring, BACKUPPROGRESSEND, OperationSuccessfullyCompleted
        }

        /// <summary>
        /// Severities (MSG..WARN) and message codes of the engine's log (codes have texts in StatusMessages).
        /// </summary>
        public enum Errors
        {
            MSG = 1, INFORMATION = 2, WARN = 3,
            FIRST = 6000, DEVICE_IS_UNAVAILABLE, FAIL_EXCEPTION_GET_JOBLIST, FAIL_EXCEPTION_PROC_JOBLIST,
            MSG_AUTO_EVERY_HOUR, MSG_AUTO_EVERY_MINS, MSG_AUTO_EVERY_ODD_HOURS, MSG_AUTO_EVERY_TWO_HOURS, MSG_AUTO_ONCE_DAILY,
            MSG_AUTO_ON_CHANGED, MSG_AUTO_TWICE_DAILY, MSG_CHANGES, MSG_CHECK_JOBLIST_INCOMPLETE, MSG_COMPLETED_UPDATE,
            MSG_FORCE_CHECK, MSG_GET_JOBLIST_INCOMPLETE, MSG_HAS_NEVER_INITIALISED, MSG_HAS_PREVIOUS_AND_IS_ATTACHED,
            MSG_HAS_PREVIOUS_AND_WAS_ATTACHED, MSG_IS_BACKOFF_OR_AUTO, MSG_MODULE_PP_VSS, MSG_NOT_TRIGGERED, MSG_NO_CHANGES,
            MSG_NO_CHANGES_INIT_AND_ATTACHED, MSG_NO_CHANGES_INIT_AND_NOT_ATTACHED, MSG_NO_CHANGES_INIT_BUT_DISCONNECTED,
            MSG_PICK_A_DEVICE, MSG_SRC_IS_NET_XXX, MSG_TOOK_CHECK_YET
        }

        /// <summary>
        /// Backup frequency of a module. The manager's names are aliases of the engine's schedules.
        /// </summary>
        public enum Frequencies
        {
            None = 0, UseDefault, UseParentSchedulingOptions = UseDefault, OnChangedOnly, EveryThirty, EveryHour, EveryTwoHours, EveryOddHours,
            OnceDaily, Daily = OnceDaily, Nightly = OnceDaily, TwiceDaily,
            EveryFrequencyMinutes, Minute = EveryFrequencyMinutes, Minutes_10 = EveryFrequencyMinutes,
            EveryXHours, Hourly = EveryXHours, TIME_INTERVAL = EveryXHours, Hours_4 = EveryXHours,
            Schedule, Advanced = Schedule,
            BackoffMinutes, MinuteAndDrive = BackoffMinutes, Minutes_15 = BackoffMinutes,
            BackoffHours, HourAndDrive = BackoffHours, Hours_6 = BackoffHours,
            BackoffSchedule, UponDrive, AsLocalVolumeOccurs, AsVolumeDismounted, AsEveryVolumeIsDismounted
        }

        public enum ScheduleType { Simple = 0, FullBackupSchedule = Simple, MAINTENANCE = 1, TrimmingSchedule = MAINTENANCE }
        public enum ModuleActions { None = 0, Start, Stop, Erase, Reconfigure, Reconfigured, Delete, Backup, Restore, CancelSnapshot, CancelRestore, Postpone }

        /// <summary>
        /// Kind of a consistency entry: the writers' names are aliases of the revert cases.
        /// </summary>
        public enum ConsistencyTrace
        {
            CREATED = 0, Created = CREATED, Copy = CREATED, LatestDirCreation = CREATED,
            DELETED = 1, DeletedFileError = DELETED,
            LAST_CHANGE = 2, LatestDestFileModification = LAST_CHANGE,
            VERSIONED = 3, RDCreationError = VERSIONED,
            METADATA_CHANGED = 4, METADATA_AND_LAST_CHANGE_UPDATE = 5,
            METADATA_AND_LAST_CHANGE_REVERTED = 6, RemovedDirFromLatest = METADATA_AND_LAST_CHANGE_REVERTED, Move = METADATA_AND_LAST_CHANGE_REVERTED,
            RENAMED = 7, RenameDirectory = RENAMED
        }

        public enum TreeViewChanges { INCLUDE = 0, NewInclude = INCLUDE, Include = INCLUDE, UNINCLUDE = 1, DeleteInclude = UNINCLUDE, EXCLUDE = 2, NewExclude = EXCLUDE, UNEXCLUDE = 3 }
        public enum TreeViewOperations { ADD = 0, NEW = ADD, DELETE = 1, DELETED = DELETE, EXCLUDE = 2, EXCEPTION = EXCLUDE }

        /// <summary>
        /// Used as an UpdateStatus severity: 1 = error, 2 = progress.
        /// </summary>
        public enum BackupModes { INCREMENTAL = 1, BACKUPPROGRESSUPDATE = 2 }
        public enum Sev { Error = 1, Information = 2 }

        /// <summary>
        /// A request from the manager that waits for the engine's next job run.
        /// </summary>
        public enum PendingStatus { None = 0, BackupPending, RestorePending }
        public enum VSSResult { NoAttemptedVss = 0, VssCreated, VssFailed }
        public enum GlobalStatus { Idle = 0, EngineMaintenance = 1, Maintenance = EngineMaintenance, Mirroring = 2 }

        /// <summary>
        /// Licence kind; the manager compares it as an int with its own VersionType.
        /// </summary>
        public enum Version { Regular = 0, Evaluation = 1 }
    }

    public enum StatusType { Error = 1, Warning = 1, Information = 2 }
    public enum MetaDataEntry { Excluded, DateCreatedChanged, CopyMetaData, MowFileFolder }
}
