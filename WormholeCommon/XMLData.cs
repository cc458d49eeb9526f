using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Wormhole.Common.Properties;
using Wormhole.Common.Security;

namespace Wormhole.Common
{
    /// <summary>
    /// The result of one snapshot of a module.
    /// </summary>
    [Serializable]
    public class XMLResults : IComparable<XMLResults>
    {
        /// <summary>
        /// Results sort by their snapshot time.
        /// </summary>
        public int CompareTo(XMLResults Other)
        {
            return SnapshotTime.CompareTo(Other.SnapshotTime);
        }

        public string ModuleName = "";
        public DateTime SnapshotTime;
        public Definitions.OperationResults SnapshotResult;
        public int ErrNo;
        public int TotalErrors;
        public int TotalChanges;
        public int TotalTreeViewOperations;
        public long ChangeInLatest;
        public long ChangeInHistory;
        /// <summary>total bytes in the latest folder after this snapshot</summary>
        public long SizeOfLatest;
        /// <summary>total bytes in the history folder after this snapshot</summary>
        public long SizeOfHistory;
        public long FileCount;
        public bool FirstBackup;
        public bool TreeViewChanged;
        public bool Maintained;
        public bool Deleted;
        public bool HistorySizeMaintained;
        public bool ManualBackup;
        public DateTime PostponedFrom = DateTime.MinValue;
        /// <summary>a counter for the manager's grouping of results</summary>
        public int GenericCounter;
        [XmlIgnore]
        public TimeSpan SnapshotDuration;

        /// <summary>SnapshotDuration as stored in XML</summary>
        public long SnapshotDurationTicks
        {
            get { return SnapshotDuration.Ticks; }
            set { SnapshotDuration = new TimeSpan(value); }
        }

        [XmlIgnore]
        public string moduleName
        {
            get { return ModuleName; }
            set { ModuleName = value; }
        }
    }

    [Serializable]
    public class XMLResultsCollection
    {
        public List<XMLResults> ResultsList = new List<XMLResults>();
    }

    /// <summary>
    /// A module's trimming, change threshold and reverse delta settings.
    /// </summary>
    [Serializable]
    public class XMLModuleDetails
    {
        public int FuzzyCount;
        public int TrimSnapshotsCount;
        /// <summary>days</summary>
        public int TrimSnapshotsTime;
        /// <summary>MB</summary>
        public int TrimSnapshotsSize;
        /// <summary>MB from which files get a reverse delta, -1 = never</summary>
        public int ReverseDelta = -1;
        /// <summary>bytes per block of a reverse delta</summary>
        public int ReverseDeltaBlockSize = 2048;
        /// <summary>deltas before a full copy, -1 = never</summary>
        public int ReverseDeltaResetCount = -1;
        public bool ContinueWithSnapshotFail;
    }

    [Serializable]
    public class XMLInclude
    {
        public string Path = "";
        /// <summary>the include's folder in latest, "" until computed (XMLFileUtilities.GetLatestDestPath)</summary>
        public string LatestDestPath = "";
    }

    [Serializable]
    public class XMLExclude
    {
        public string Path = "";
        /// <summary>"" = the whole folder</summary>
        public string FileFilter = "";
        public bool Recursive;
    }

    /// <summary>
    /// A backup set: folders included and excluded and its schedule.
    /// </summary>
    [Serializable]
    public class XMLModule
    {
        public string ModuleName = "";
        public List<XMLInclude> IncludeList = new List<XMLInclude>();
        public List<XMLExclude> ExcludeList = new List<XMLExclude>();
        public bool SpecialFolder;
        public bool UseFSWList;
        public List<Schedule> Schedules = new List<Schedule>();
        public Definitions.Frequencies Frequency;
        public DateTime Hour1;
        public DateTime Hour2;
        public int FrequencyHoursOrMinutes;
        public XMLModuleDetails Details = new XMLModuleDetails();
        public bool ShadowCopy;

        /// <summary>
        /// Deep copy of Source into Destination.
        /// </summary>
        public static void CopyModules(XMLModule Source, ref XMLModule Destination)
        {
            Destination = XMLDocument.Clone(Source);
        }
    }

    /// <summary>
    /// The master settings: modules, default schedule, primary and redundant (r...) destination.
    /// </summary>
    [Serializable]
    public class XMLMaster
    {
        public List<XMLModule> ModuleList = new List<XMLModule>();
        public Definitions.Frequencies DefaultFrequency;
        public DateTime DefaultHour1;
        public DateTime DefaultHour2;
        /// <summary>a drive ("E:") or a folder of this machine ("/srv/backup"), see XMLFileUtilities</summary>
        public string DeviceID = "";
        public string DeviceName = "";
        public string DeviceUNC = "";
        public string UNCBackupPath = "";
        public string DestinationFolder = "";
        public bool DeviceIsNAS;
        public int LogTraces;
        public string ProcessID = "";
        public string ProcessName = "";
        public string rDestinationFolder = "";
        public string rDeviceID = "";
        public string rDeviceName = "";
        public string rDeviceUNC = "";
        public string rUNCPath = "";
        public int rFrequencyHour;
        public int rFrequencyMinute;
        public int rFrequencyRetry;

        /// <summary>
        /// Deep copy of Source into Destination.
        /// </summary>
        public static void Clone(ref XMLMaster Source, ref XMLMaster Destination)
        {
            Destination = XMLDocument.Clone(Source);
        }
    }

    [Serializable]
    public class XMLError
    {
        public bool IsFatal;
        public bool IsSkippedFile;
        public string Path = "";
        public string SourcePath = "";
        public int ErrorCode;
        public string Description = "";
        public string ExceptionDetail = "";
    }

    /// <summary>
    /// The errors of one snapshot.
    /// </summary>
    [Serializable]
    public class XMLErrors
    {
        public List<XMLError> SnapshotErrors = new List<XMLError>();
        public Definitions.OperationResults SnapshotResult;
        public int ErrNo;
        public DateTime SnapshotTime;

        /// <summary>
        /// Adds an error; a skipped source file is added with IsSkippedFile and its SourcePath to be tried again.
        /// </summary>
        public void AddSS(bool IsSkippedFile, string Path, string SourcePath, int ErrorCode, string Description, string ExceptionDetail, bool IsFatal)
        {
            XMLError error = new XMLError();
            error.IsSkippedFile = IsSkippedFile;
            error.Path = Path;
            error.SourcePath = SourcePath;
            error.ErrorCode = ErrorCode;
            error.Description = Description;
            error.ExceptionDetail = ExceptionDetail;
            error.IsFatal = IsFatal;
            SnapshotErrors.Add(error);
        }
    }

    /// <summary>
    /// Number of files of each kind in a module.
    /// </summary>
    [Serializable]
    public class XMLFileCounts
    {
        public string ModuleName = "";
        public long WordCount;
        public long ExcelCount;
        public long PowerPointCount;
        public long MusicCount;
        public long PictureCount;
        public long AllFilesCount;

        public XMLFileCounts()
        {
        }

        public XMLFileCounts(string ModuleName, long WordCount, long ExcelCount, long PowerPointCount, long PictureCount, long MusicCount, long AllFilesCount)
        {
            this.ModuleName = ModuleName;
            this.WordCount = WordCount;
            this.ExcelCount = ExcelCount;
            this.PowerPointCount = PowerPointCount;
            this.PictureCount = PictureCount;
            this.MusicCount = MusicCount;
            this.AllFilesCount = AllFilesCount;
        }
    }

    [Serializable]
    public class XMLFileCountsCollection
    {
        public List<XMLFileCounts> Collection = new List<XMLFileCounts>();
    }

    /// <summary>
    /// One change of a snapshot; entries sort by time, then by file name.
    /// </summary>
    [Serializable]
    public class XMLLogEntry : IComparable<XMLLogEntry>
    {
        public string ModuleName = "";
        public string ChangeType = "";
        public DateTime DateTime;
        public string FileName = "";
        public long FileSize;
        /// <summary>the old name of a rename, else ""</summary>
        public string Renamed = "";

        public int CompareTo(XMLLogEntry Other)
        {
            int result = DateTime.CompareTo(Other.DateTime);
            return result != 0 ? result : string.CompareOrdinal(FileName, Other.FileName);
        }
    }

    /// <summary>
    /// The changes of one snapshot.
    /// </summary>
    [Serializable]
    public class XMLLog
    {
        public List<XMLLogEntry> LogEntries = new List<XMLLogEntry>();
        public DateTime SnapshotTime;

        public void AddLogEntry(string ChangeType, string FileName, string Renamed, long FileSize, DateTime Time)
        {
            XMLLogEntry entry = new XMLLogEntry();
            entry.ChangeType = ChangeType;
            entry.FileName = FileName;
            entry.Renamed = Renamed;
            entry.FileSize = FileSize;
            entry.DateTime = Time;
            LogEntries.Add(entry);
        }
    }

    /// <summary>
    /// One step of a snapshot in progress, so that a crash can be rolled back.
    /// </summary>
    [Serializable]
    public class XMLConsistencyEntry
    {
        public Definitions.ConsistencyTrace ChangeType;
        public string FileName = "";
        public string OldFileName = "";
        public List<string> Exceptions = new List<string>();
        public DateTime previousSnapshotTime;

        [XmlIgnore]
        public DateTime PreviousSnapshotTime
        {
            get { return previousSnapshotTime; }
            set { previousSnapshotTime = value; }
        }

        public XMLConsistencyEntry()
        {
        }

        public XMLConsistencyEntry(Definitions.ConsistencyTrace ChangeType, string FileName, string OldFileName, List<string> Exceptions, DateTime PreviousSnapshotTime)
        {
            this.ChangeType = ChangeType;
            this.FileName = FileName;
            this.OldFileName = OldFileName;
            this.Exceptions = Exceptions ?? new List<string>();
            previousSnapshotTime = PreviousSnapshotTime;
        }
    }

    [Serializable]
    public class XMLConsistencyTrace
    {
        /// <summary>the snapshot in progress, MinValue = none</summary>
        public DateTime SnapshotTime = DateTime.MinValue;
        public List<XMLConsistencyEntry> ConsEntries = new List<XMLConsistencyEntry>();
    }

    /// <summary>
    /// An include or an exclude (the other is null) with what was done to it and when.
    /// </summary>
    [Serializable]
    public class XMLIncludeExcludeWithAction
    {
        public XMLInclude Include;
        public XMLExclude Exclude;
        public Definitions.TreeViewChanges Action;
        public DateTime Time;

        public XMLIncludeExcludeWithAction()
        {
        }

        public XMLIncludeExcludeWithAction(XMLInclude Include, Definitions.TreeViewChanges Action, DateTime Time)
        {
            this.Include = Include;
            this.Action = Action;
            this.Time = Time;
        }

        public XMLIncludeExcludeWithAction(XMLExclude Exclude, Definitions.TreeViewChanges Action, DateTime Time)
        {
            this.Exclude = Exclude;
            this.Action = Action;
            this.Time = Time;
        }
    }

    [Serializable]
    public class XMLIncludeExcludeCollection
    {
        public List<XMLIncludeExcludeWithAction> XIncExcList = new List<XMLIncludeExcludeWithAction>();
    }

    /// <summary>
    /// One run of the mirror to the redundant drive.
    /// </summary>
    [Serializable]
    public class XMLSyncSecondResults
    {
        public DateTime SyncTime;
        public Definitions.OperationResults SyncResult;
        [XmlIgnore]
        public TimeSpan SyncDuration;
        public int ErrorCount;

        /// <summary>SyncDuration as stored in XML</summary>
        public long SyncDurationTicks
        {
            get { return SyncDuration.Ticks; }
            set { SyncDuration = new TimeSpan(value); }
        }
    }

    [Serializable]
    public class XMLSyncCollection
    {
        public List<XMLSyncSecondResults> ResultsList = new List<XMLSyncSecondResults>();
    }

    /// <summary>
    /// What to restore: a file or folder of a snapshot (MinValue = latest) from LatestPath to RestorePath.
    /// </summary>
    [Serializable]
    public class XMLRestoreParameters
    {
        public string SourcePath = "";
        public string LatestPath = "";
        public string RestorePath = "";
        public DateTime SnapshotTime = DateTime.MinValue;
        public bool IsFile;
        public bool OverWrite;
        public bool CleanRestore;
    }

    /// <summary>
    /// Stored logons for network destinations. The file is the XML encrypted as a whole, and each password again.
    /// </summary>
    [Serializable]
    public class XMLCredentialManager
    {
        public List<XMLCredentialManagerEntry> Credentials = new List<XMLCredentialManagerEntry>();

        /// <summary>
        /// Reads a credentials file; throws when it is missing or cannot be decrypted.
        /// </summary>
        public static XMLCredentialManager DecryptAndDeserialize(string FilePath)
        {
            return XMLDocument.FromXml<XMLCredentialManager>(GeneralEncryption.Decrypt(File.ReadAllText(FilePath), FileNames.Default.ENCRYPTION_KEY));
        }

        /// <summary>
        /// Writes a credentials file.
        /// </summary>
        public static void EncryptAndSerialize(XMLCredentialManager Manager, string FilePath)
        {
            XMLDocument.WriteText(GeneralEncryption.Encrypt(XMLDocument.ToXml(Manager), FileNames.Default.ENCRYPTION_KEY), FilePath);
        }
    }

    [Serializable]
    public class XMLCredentialManagerEntry
    {
        public string Domain = "";
        public string NetworkPath = "";
        public string UserName = "";
        public string PasswordEncrypted = "";

        public static string EncryptPassword(string Password)
        {
            return GeneralEncryption.Encrypt(Password, FileNames.Default.ENCRYPTION_KEY);
        }

        public static string DecryptPassword(string PasswordEncrypted)
        {
            return GeneralEncryption.Decrypt(PasswordEncrypted, FileNames.Default.ENCRYPTION_KEY);
        }
    }

    /// <summary>
    /// The manager's cache of logons to mapped network drives.
    /// </summary>
    [Serializable]
    public class XMLMappedDrives
    {
        public List<XMLMappedDrivesEntry> Drives = new List<XMLMappedDrivesEntry>();

        public static XMLMappedDrives Deserialize(string FilePath)
        {
            return XMLDocument.Read<XMLMappedDrives>(FilePath);
        }

        public static void Serialize(XMLMappedDrives Drives, string FilePath)
        {
            XMLDocument.Write(Drives, FilePath);
        }
    }

    [Serializable]
    public class XMLMappedDrivesEntry
    {
        public string DeviceID = "";
        public string NetworkPath = "";
        public string UserName = "";
        public string PasswordEncrypted = "";

        public static string EncryptPassword(string Password)
        {
            return XMLCredentialManagerEntry.EncryptPassword(Password);
        }
    }

    /// <summary>
    /// A licence key of the product. The manager holds none.
    /// </summary>
    [Serializable]
    public class XMLLicenseKey
    {
    }
}
