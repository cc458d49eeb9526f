using System;
using Wormhole.Common;

namespace Wormhole.SystemController
{
    public delegate void ModuleEventHandler(object sender, string ModuleName);
    public delegate void DriveEventHandler(object sender, DriveEventArgs e);
    public delegate void ProgressEventHandler(object sender, ProgressEventArgs e);
    public delegate void NewTimeEventHandler(object sender, NewTimeEventArgs e);

    /// <summary>
    /// The outcome of a request to the engine, as shown by frmWhDialogBox.
    /// </summary>
    public class MessageEventArgs : EventArgs
    {
        public string Title = "";
        public string Message = "";
        public int MessageCode;
    }

    /// <summary>
    /// The drive that was connected or disconnected.
    /// </summary>
    public class DriveEventArgs : EventArgs
    {
        public LogicalDrive Drive;
    }

    /// <summary>
    /// Progress of a module's backup or restore: Progress of Total.
    /// </summary>
    public class ProgressEventArgs : EventArgs
    {
        public string ModuleName = "";
        public long Progress;
        public long Total;
    }

    /// <summary>
    /// The next automatic backup time of a module (DateTime.MinValue when none).
    /// </summary>
    public class NewTimeEventArgs : EventArgs
    {
        public string ModuleName = "";
        public DateTime NextSnapshotTime;
    }

    /// <summary>
    /// Buttons a module allows in its current state. Two naming schemes share the values: the
    /// quick launch uses BrowseFiles..UndoRestore, the tool strip the names ending in Button etc.
    /// </summary>
    public enum ModuleButtons
    {
        BrowseFiles = 0, ShowInExplorerButton = BrowseFiles,
        SnapNow = 1, ViewDriveLogButton = SnapNow,
        CancelNow = 2, ViewLocalLogButton = CancelNow,
        Pause = 3, ApplyFilterButton = Pause,
        Resume = 4, ClearHistoryButton = Resume,
        Restore = 5, ShowBackupsInDataButton = Restore,
        Settings = 6, ViewHistoryButton = Settings,
        Vault = 7, ShowBackupsInDataOnDriveButton = Vault,
        Preview = 8, ShowOnDriveInExplorerButton = Preview,
        Encryption = 9, CreateShortcutButton = Encryption,
        DiskExport = 10, ViewDiffLogButton = DiskExport,
        FilePreview = 11, RefreshButton = FilePreview,
        Postpone = 12, PostponeAvailable = Postpone,
        ViewEvent = 13, ViewEventLog = ViewEvent,
        UndoRestore = 14,
        Empty = 15
    }
}
