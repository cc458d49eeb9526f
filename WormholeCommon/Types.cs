using System;
using System.IO;
using System.Collections.Generic;

namespace Wormhole.Common
{
    /// <summary>
    /// A value of a module's change list: the kind of change, the size and the old name of a rename ("" when none).
    /// </summary>
    public class ListEntry
    {
        public string Type;
        public long Size;
        public string OldName;

        public ListEntry(string Type, long Size, string OldName)
        {
            this.Type = Type;
            this.Size = Size;
            this.OldName = OldName;
        }
    }

    /// <summary>
    /// A drive or folder that holds backups, as Hardware reports it.
    /// </summary>
    [Serializable]
    public class LogicalDrive
    {
        public string DeviceID = "";
        public string FileSystem = "";
        public string Name = "";
        public string VolumeName = "";
        public string DriveType = "";
        /// <summary>free bytes, as text</summary>
        public string FreeSpace = "";
    }

    [Serializable]
    public class UNCAccessWithCredentials
    {
        public string Domain = "";
        public string UNCPath = "";
        public string User = "";
        public string Password = "";
    }

    /// <summary>
    /// A weekly time: backup times (Simple) or maintenance times (MAINTENANCE).
    /// </summary>
    [Serializable]
    public class Schedule
    {
        public Definitions.ScheduleType ScheduleType;
        public int StartHour;
        public int StartMinute;
        public List<DayOfWeek> Days = new List<DayOfWeek>();
    }

    /// <summary>
    /// What the engine may do with a module: automatic and manual backups, restores.
    /// </summary>
    [Serializable]
    public class ScheduleSettings
    {
        public string ModuleName = "";
        public bool AllowAuto = true;
        public bool AllowManual = true;
        public bool AllowRestore = true;
        public bool Persistent;
    }

    public class SizeResult
    {
        public long ChangeInLatest;
        public long DeltaInHistory;
    }

    /// <summary>
    /// A source change that could not be read and is tried again at the next snapshot.
    /// </summary>
    public class SkippedFile
    {
        public DateTime LastModTime;
        public FileSystemEventArgs FSEvent;

        public SkippedFile(DateTime LastModTime, FileSystemEventArgs FSEvent)
        {
            this.LastModTime = LastModTime;
            this.FSEvent = FSEvent;
        }
    }

    /// <summary>
    /// A postponed backup; a new instance means "not postponed".
    /// </summary>
    public class PostponedClass
    {
        public bool TryAgain;
        public DateTime LastAttempt = DateTime.MinValue;
        public DateTime OriginalTime = DateTime.MinValue;
        public int RetryCount;
    }

    /// <summary>
    /// A change of the include/exclude tree to apply to the latest folder at the next snapshot.
    /// </summary>
    public class TreeViewOperation
    {
        public string Path;
        public string LatestDestPath;
        public List<string> Exception_Pattern;
        public Definitions.TreeViewOperations Operation;

        public TreeViewOperation(string Path, string LatestDestPath, List<string> Exception_Pattern, Definitions.TreeViewOperations Operation)
        {
            this.Path = Path;
            this.LatestDestPath = LatestDestPath;
            this.Exception_Pattern = Exception_Pattern;
            this.Operation = Operation;
        }
    }
}

namespace Wormhole.ServiceEngine
{
    /// <summary>
    /// A status change of a module, sent to the status delegate.
    /// </summary>
    [Serializable]
    public class OnStatusChangedEventArgs : EventArgs
    {
        public Wormhole.Common.StatusType Type { get; private set; }
        public string ModuleName { get; private set; }
        public string MethodName { get; private set; }
        public string ExtraInfo { get; private set; }
        public bool Notify { get; private set; }
        public int ErrorNo { get; private set; }
        public Exception Exception { get; private set; }
        public DateTime Time { get; private set; }

        public OnStatusChangedEventArgs(Wormhole.Common.StatusType Type, string ModuleName, string MethodName, string ExtraInfo, bool Notify, int ErrorNo, Exception Exception)
        {
            this.Type = Type;
            this.ModuleName = ModuleName;
            this.MethodName = MethodName;
            this.ExtraInfo = ExtraInfo;
            this.Notify = Notify;
            this.ErrorNo = ErrorNo;
            this.Exception = Exception;
            Time = DateTime.Now;
        }
    }
}
