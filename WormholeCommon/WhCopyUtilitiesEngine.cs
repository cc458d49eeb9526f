using System;
using System.IO;
using System.Collections.Generic;
using Wormhole.Delta;

namespace Wormhole.Common
{
    /// <summary>
    /// The backup operations on the destination. Layout: latest holds the current copy of every
    /// file under &lt;Upper&gt;\LATEST_DIR\&lt;drive letter&gt;\&lt;path&gt;; history has the same tree under
    /// &lt;Upper&gt;\HISTORY_DIR and holds the replaced versions as "name-yyyy-MM-dd HH-mm-ss.alt"
    /// (whole file), ".csdsig" (its signature) and ".dlt" (reverse delta), stamped with the time
    /// of the last snapshot that still had that version.
    /// </summary>
    public static partial class WhCopyUtilities
    {
        /// <summary>Error code of a file that could not be copied into latest (a skipped file).</summary>
        private const int ErrorCopy = 532;
        /// <summary>Error code of a file that could not be moved towards history, or whose metadata failed.</summary>
        internal const int ErrorHistory = 533;

        private static readonly string[] WordTypes = { ".doc", ".docx", ".docm", ".dot", ".dotx", ".rtf", ".odt" };
        private static readonly string[] ExcelTypes = { ".xls", ".xlsx", ".xlsm", ".xlsb", ".csv", ".ods" };
        private static readonly string[] PowerPointTypes = { ".ppt", ".pptx", ".pptm", ".pps", ".ppsx", ".pot", ".potx", ".odp" };
        private static readonly string[] MusicTypes = { ".mp3", ".wma", ".wav", ".m4a", ".aac", ".flac", ".ogg", ".mid" };
        private static readonly string[] PictureTypes = { ".jpg", ".jpeg", ".png", ".gif", ".bmp", ".tif", ".tiff", ".raw", ".heic" };

        /// <summary>
        /// State of one copy into latest or one move towards history.
        /// </summary>
        private class Job
        {
            public XMLErrors Errors;
            public List<string> FilesWithErrors;
            public List<string> IllegalChars;
            public List<XMLExclude> Excludes = new List<XMLExclude>();
            public List<string> Exceptions = new List<string>();
            public string MountPath = "";
            public string LatestRoot = "";
            public int ReverseDelta = -1;
            public ReverseDeltaOptions Options;
            public bool BackupDeviceIsFAT;
            public Stream Log;
            public object LogLock;
            public int LogLevel;
            public XMLFileCounts Counts;
            public long Bytes;
            public long Files;
            public bool DriveLost;
            public bool MetaDataFailed;
            public DateTime Time;
            public bool Keep;
            public List<string> Moved;
            public SizeResult Size;
            public bool Fatal;
            public SortedDictionary<string, MetaDataEntry> Copied = new SortedDictionary<string, MetaDataEntry>(StringComparer.OrdinalIgnoreCase);

            public Job(XMLErrors Errors, List<string> FilesWithErrors, WhLogFile Log, object LogLock, int LogLevel)
            {
                this.Errors = Errors;
                this.FilesWithErrors = FilesWithErrors;
                this.Log = Log == null ? null : Log.FStream;
                this.LogLock = LogLock;
                this.LogLevel = LogLevel;
            }

            /// <summary>The path to read a source file from: inside the shadow copy when there is one.</summary>
            public string ReadPath(string Source)
            {
                return MountPath == null || MountPath == "" ? Source : AddFinalSlashToPath(MountPath) + Source.Substring(3);
            }
        }

        #region Copy into latest

        /// <summary>
        /// First backup: copies every include of the module to its latest folder, honouring the
        /// excludes. VSSPaths[i] is the shadow copy of include i ("" = read the live files). Files
        /// above the reverse-delta size get a signature. Returns the bytes written to latest.
        /// WasPartial is set when the copy was aborted or the destination was lost.
        /// </summary>
        public static long FirstBackup(XMLModule Module, ref XMLErrors Errors, List<string> FilesWithErrors, ref XMLFileCounts Counts, List<string> FilesWithIllegalChars, List<string> VSSPaths, ref bool Abort, ref string WritingFile, ref long Progress, ref WhLogFile Log, ref object LogLock, bool BackupDeviceIsFAT, int LogLevel, DateTime SnapshotTime, out bool WasPartial)
        {
            Job job = new Job(Errors, FilesWithErrors, Log, LogLock, LogLevel);
            job.IllegalChars = FilesWithIllegalChars;
            job.Excludes = Module.ExcludeList;
            job.ReverseDelta = Module.Details.ReverseDelta;
            job.Options = new ReverseDeltaOptions(Module.Details.ReverseDeltaBlockSize);
            job.BackupDeviceIsFAT = BackupDeviceIsFAT;
            job.Counts = Counts;
            WasPartial = false;
            for (int i = 0; i < Module.IncludeList.Count && !Abort && !job.DriveLost; i++)
            {
                XMLInclude include = Module.IncludeList[i];
                if (!Directory.Exists(include.Path))
                {
                    Trace(job.Log, job.LogLock, LogLevel, false, "First backup: include not found, skipped: " + include.Path);
                    continue;
                }
                job.MountPath = VSSPaths != null && i < VSSPaths.Count ? VSSPaths[i] : "";
                job.LatestRoot = LatestPathOf(include.LatestDestPath, include.Path);
                Trace(job.Log, job.LogLock, LogLevel, false, "First backup: " + include.Path + " -> " + job.LatestRoot);
                if (!CopyRoot(job, include.Path, ref Abort, ref WritingFile, ref Progress))
                {
                    return job.Bytes;
                }
            }
            WasPartial = Abort || job.DriveLost;
            Journal(job, Module, SnapshotTime);
            Counts.AllFilesCount = job.Files;
            Trace(job.Log, job.LogLock, LogLevel, false, "First backup done: " + job.Files.ToString() + " files, " + job.Bytes.ToString() + " bytes" + (WasPartial ? " (partial)" : ""));
            return job.Bytes;
        }

        /// <summary>
        /// Copies a newly included folder into latest (Destination), leaving out what Excludes or
        /// Exceptions (source paths) cover. Files above ReverseDelta MB get a signature. The bytes
        /// written are added to Size.ChangeInLatest. Files that cannot be copied are listed in
        /// FilesWithErrors; AttributesFailed is set when times could not be given to the copies.
        /// </summary>
        public static Definitions.ReturnResult Win32CopyDirectoryWithExceptions(string Source, string Destination, bool x, DateTime SnapshotTime, XMLModule Module, XMLErrors Errors, List<string> FilesWithErrors, List<XMLExclude> Excludes, List<string> Exceptions, List<string> FilesWithIllegalChars, string MountPath, ref bool Abort, ref string WritingFile, ref long Progress, ref SizeResult Size, int ReverseDelta, ref WhLogFile Log, ref object LogLock, ReverseDeltaOptions Options, bool BackupDeviceIsFAT, bool SourceIsFAT, int LogLevel, out bool AttributesFailed)
        {
            Job job = new Job(Errors, FilesWithErrors, Log, LogLock, LogLevel);
            job.IllegalChars = FilesWithIllegalChars;
            job.Excludes = Excludes;
            job.Exceptions = Exceptions;
            job.MountPath = MountPath;
            job.LatestRoot = Destination;
            job.ReverseDelta = ReverseDelta;
            job.Options = Options;
            job.BackupDeviceIsFAT = BackupDeviceIsFAT;
            Trace(job.Log, job.LogLock, LogLevel, false, "Copying new folder: " + Source + " -> " + Destination);
            bool done = CopyRoot(job, Source, ref Abort, ref WritingFile, ref Progress);
            Journal(job, Module, SnapshotTime);
            Size.ChangeInLatest += job.Bytes;
            AttributesFailed = job.MetaDataFailed;
            return done && !Abort && !job.DriveLost ? Definitions.ReturnResult.Success : Definitions.ReturnResult.Failure;
        }

        /// <summary>
        /// Copies one include root; false (with a fatal error) when its latest folder cannot be made.
        /// </summary>
        private static bool CopyRoot(Job J, string Source, ref bool Abort, ref string WritingFile, ref long Progress)
        {
            try
            {
                Directory.CreateDirectory(J.LatestRoot);
            }
            catch (Exception e)
            {
                J.Errors.AddSS(false, J.LatestRoot, Source, ErrorHistory, "Cannot create the latest folder", e.Message, true);
                Trace(J.Log, J.LogLock, J.LogLevel, false, "Cannot create " + J.LatestRoot + ": " + e.Message);
                return false;
            }
            try
            {
                CopyTree(J, Source, J.LatestRoot, ref Abort, ref WritingFile, ref Progress);
            }
            catch (Exception e)
            {
                CopyFailed(J, Source, e);
            }
            return true;
        }

        /// <summary>
        /// Copies a source folder into latest; the folder gets its times after its content.
        /// </summary>
        private static void CopyTree(Job J, string Source, string Destination, ref bool Abort, ref string WritingFile, ref long Progress)
        {
            string from = AddFinalSlashToPath(Source);
            string to = AddFinalSlashToPath(Destination);
            DirectoryInfo info = new DirectoryInfo(J.ReadPath(from));
            Directory.CreateDirectory(to);
            foreach (FileInfo file in info.GetFiles())
            {
                if (Abort || J.DriveLost)
                {
                    return;
                }
                string source = from + file.Name;
                if (ExcludeEntry(source, J.Excludes) || IsException(source, J.Exceptions))
                {
                    continue;
                }
                if (ContainsIllegalCharacters(source))
                {
                    J.IllegalChars.Add(source);
                    continue;
                }
                WritingFile = source;
                CopyOne(J, source, to + file.Name, file.Length, ref Abort, ref Progress);
            }
            foreach (DirectoryInfo folder in info.GetDirectories())
            {
                if (Abort || J.DriveLost)
                {
                    return;
                }
                string source = from + folder.Name;
                if (ExcludeEntry(source + "\\", J.Excludes) || IsException(source, J.Exceptions))
                {
                    continue;
                }
                if (ContainsIllegalCharacters(source + "\\"))
                {
                    J.IllegalChars.Add(source);
                    continue;
                }
                try
                {
                    CopyTree(J, source, to + folder.Name, ref Abort, ref WritingFile, ref Progress);
                    J.Copied[to + folder.Name + "\\"] = MetaDataEntry.CopyMetaData;
                }
                catch (Exception e)
                {
                    CopyFailed(J, source, e);
                }
            }
            SetTimes(J, J.ReadPath(from), to);
        }

        /// <summary>
        /// Copies one file into latest: through a reverse-delta session (copy + signature) above
        /// the module's size, else a plain copy.
        /// </summary>
        private static void CopyOne(Job J, string Source, string Destination, long Size, ref bool Abort, ref long Progress)
        {
            try
            {
                string read = J.ReadPath(Source);
                if (J.ReverseDelta != -1 && Size > J.ReverseDelta * 1024L * 1024L && !IsFileNameTooLongForReverseDelta(Destination))
                {
                    Session session = new Session(read, "", Destination, J.MountPath != null && J.MountPath != "", Source, J.Log, ref J.LogLock, J.Options, J.LogLevel);
                    if (session.GenerateNewFileSignatureCopy(true, ref Abort, ref Progress) == Result.Failure)
                    {
                        if (!Abort)
                        {
                            throw new IOException(session.ErrorList.Count > 0 ? session.ErrorList[0] : "Signature copy failed");
                        }
                        return;
                    }
                    J.Bytes += session.GetDestinationFileSize() + session.GetSignatureFileSize();
                }
                else
                {
                    CopyFile(read, Destination, J.BackupDeviceIsFAT);
                    Progress += Size;
                    J.Bytes += Size;
                    SetTimes(J, read, Destination);
                }
                J.Files++;
                J.Copied[Destination] = MetaDataEntry.CopyMetaData;
                CountFile(J.Counts, Destination);
                Trace(J.Log, J.LogLock, J.LogLevel, true, "Copied " + Source + " -> " + Destination);
            }
            catch (Exception e)
            {
                CopyFailed(J, Source, e);
            }
        }

        /// <summary>
        /// Journals what the job copied into latest as new at the snapshot, in the history folders.
        /// </summary>
        private static void Journal(Job J, XMLModule Module, DateTime SnapshotTime)
        {
            if (HistoryFolderManager.Journal(J.Copied, Module, SnapshotTime, J.FilesWithErrors, J.Log as FileStream, J.LogLock, J.LogLevel) == Definitions.ReturnResult.Failure)
            {
                J.MetaDataFailed = true;
            }
        }

        private static void CopyFailed(Job J, string Source, Exception e)
        {
            J.Errors.AddSS(true, Source, Source, ErrorCopy, "Cannot copy the file", e.Message, false);
            J.FilesWithErrors.Add(Source);
            Trace(J.Log, J.LogLock, J.LogLevel, false, "Error " + ErrorCopy.ToString() + ": cannot copy " + Source + ": " + e.Message);
            if (!Directory.Exists(J.LatestRoot))
            {
                J.DriveLost = true;
            }
        }

        private static void SetTimes(Job J, string From, string To)
        {
            try
            {
                CopyTimes(From, To);
            }
            catch (Exception e)
            {
                J.MetaDataFailed = true;
                J.FilesWithErrors.Add(To);
                Trace(J.Log, J.LogLock, J.LogLevel, false, "Cannot set the times of " + To + ": " + e.Message);
            }
        }

        private static void CountFile(XMLFileCounts Counts, string FileName)
        {
            if (Counts == null)
            {
                return;
            }
            string type = System.IO.Path.GetExtension(PathGetFileName(FileName)).ToLowerInvariant();
            if (Array.IndexOf(WordTypes, type) >= 0) Counts.WordCount++;
            else if (Array.IndexOf(ExcelTypes, type) >= 0) Counts.ExcelCount++;
            else if (Array.IndexOf(PowerPointTypes, type) >= 0) Counts.PowerPointCount++;
            else if (Array.IndexOf(MusicTypes, type) >= 0) Counts.MusicCount++;
            else if (Array.IndexOf(PictureTypes, type) >= 0) Counts.PictureCount++;
        }

        /// <summary>
        /// Copies one changed or new file into latest (from the shadow copy when VSSPath is set),
        /// with the source's times. A failure is recorded as a skipped file.
        /// </summary>
        public static Definitions.ReturnResult ProcessListCopyFile(string Source, string Destination, ref XMLErrors Errors, string VSSPath, bool BackupDeviceIsFAT, bool SourceIsFAT)
        {
            try
            {
                string read = VSSPath == null || VSSPath == "" ? Source : AddFinalSlashToPath(VSSPath) + Source.Substring(3);
                CopyFile(read, Destination, BackupDeviceIsFAT);
                CopyTimes(read, Destination);
                return Definitions.ReturnResult.Success;
            }
            catch (Exception e)
            {
                Errors.AddSS(true, Source, Source, ErrorCopy, "Cannot copy the file", e.Message, false);
                return Definitions.ReturnResult.Failure;
            }
        }

        /// <summary>
        /// Before a first backup: removes from latest everything that is not on the way to an include's folder.
        /// </summary>
        public static void DirectoryCleanup(string LatestPath, List<XMLInclude> Includes)
        {
            if (!Directory.Exists(LatestPath))
            {
                return;
            }
            List<string> roots = new List<string>();
            foreach (XMLInclude include in Includes)
            {
                roots.Add(AddFinalSlashToPath(LatestPathOf(include.LatestDestPath, include.Path)));
            }
            CleanFolder(AddFinalSlashToPath(LatestPath), roots);
        }

        private static void CleanFolder(string Folder, List<string> Roots)
        {
            DirectoryInfo info = new DirectoryInfo(Folder);
            foreach (FileInfo file in info.GetFiles())
            {
                FileDelete(Folder + file.Name);
            }
            foreach (DirectoryInfo sub in info.GetDirectories())
            {
                string path = Folder + sub.Name + "\\";
                if (Roots.Exists(delegate (string Root) { return Root.Length > path.Length && Root.StartsWith(path, StringComparison.OrdinalIgnoreCase); }))
                {
                    CleanFolder(path, Roots);
                }
                else
                {
                    Win32DeleteDirectory(path);
                }
            }
        }

        #endregion

        #region Latest to history

        /// <summary>
        /// Takes a latest folder out of the backup, except Exceptions (latest paths): each file
        /// (and its signature) is renamed to its version name stamped PreviousSnapshotTime and
        /// listed in MovedFiles, then each folder left empty is listed with a final '\', for the
        /// caller's move to history. KeepInLatest copies the versions and leaves the folder (a
        /// renamed folder). Simulate changes nothing and records the move in Consistency. Files
        /// that cannot be moved go to ListErrors and set FatalErrors.
        /// </summary>
        public static Definitions.ReturnResult Win32DeleteDirectoryWithExceptions(string Path, List<string> Exceptions, bool x, XMLModule Module, XMLErrors Errors, List<string> ListErrors, ref bool Abort, DateTime SnapshotTime, DateTime PreviousSnapshotTime, ref List<string> MovedFiles, ref SizeResult Size, bool KeepInLatest, ref XMLConsistencyTrace Consistency, bool Simulate, bool y, ref WhLogFile Log, ref object LogLock, int LogLevel, out bool FatalErrors)
        {
            FatalErrors = false;
            string folder = RemoveFinalSlashFromPath(Path);
            if (!Directory.Exists(folder))
            {
                return Definitions.ReturnResult.Success;
            }
            if (Simulate)
            {
                Consistency.ConsEntries.Add(new XMLConsistencyEntry(Definitions.ConsistencyTrace.Move, folder, "", Exceptions, PreviousSnapshotTime));
                return Definitions.ReturnResult.Success;
            }
            Job job = StampJob(Errors, ListErrors, Log, LogLock, LogLevel, PreviousSnapshotTime, MovedFiles, Size);
            job.Exceptions = Exceptions;
            job.Keep = KeepInLatest;
            Trace(job.Log, job.LogLock, LogLevel, false, (KeepInLatest ? "Versioning folder: " : "Removing folder to history: ") + folder);
            try
            {
                StampFolder(job, folder, ref Abort);
            }
            catch (Exception e)
            {
                ListErrors.Add(folder + ": " + e.Message);
                Trace(job.Log, job.LogLock, LogLevel, false, "Cannot read " + folder + ": " + e.Message);
                return Definitions.ReturnResult.Failure;
            }
            FatalErrors = job.Fatal;
            return Abort ? Definitions.ReturnResult.Failure : Definitions.ReturnResult.Success;
        }

        /// <summary>
        /// Win32DeleteDirectoryWithExceptions with the log level given as the engine's Verb.
        /// </summary>
        public static Definitions.ReturnResult Win32DeleteDirectoryWithExceptions(string Path, List<string> Exceptions, bool x, XMLModule Module, XMLErrors Errors, List<string> ListErrors, ref bool Abort, DateTime SnapshotTime, DateTime PreviousSnapshotTime, ref List<string> MovedFiles, ref SizeResult Size, bool KeepInLatest, ref XMLConsistencyTrace Consistency, bool Simulate, bool y, ref WhLogFile Log, ref object LogLock, Enum LogLevel, out bool FatalErrors)
        {
            return Win32DeleteDirectoryWithExceptions(Path, Exceptions, x, Module, Errors, ListErrors, ref Abort, SnapshotTime, PreviousSnapshotTime, ref MovedFiles, ref Size, KeepInLatest, ref Consistency, Simulate, y, ref Log, ref LogLock, Convert.ToInt32(LogLevel), out FatalErrors);
        }

        /// <summary>
        /// Takes the latest files matching Pattern in Path (and below it when Recursive) out of
        /// the backup, as Win32DeleteDirectoryWithExceptions does for a folder. Simulate records
        /// each file as deleted in Consistency.
        /// </summary>
        public static Definitions.ReturnResult Win32DeleteFilePattern(string Path, bool Recursive, string Pattern, ref bool Abort, XMLModule Module, XMLErrors Errors, List<string> FilesWithErrors, DateTime SnapshotTime, DateTime PreviousSnapshotTime, ref List<string> MovedFiles, ref SizeResult Size, ref XMLConsistencyTrace Consistency, bool Simulate, ref WhLogFile Log, ref object LogLock, int LogLevel, out bool FatalErrors)
        {
            FatalErrors = false;
            if (!Directory.Exists(Path))
            {
                return Definitions.ReturnResult.Success;
            }
            Job job = StampJob(Errors, FilesWithErrors, Log, LogLock, LogLevel, PreviousSnapshotTime, MovedFiles, Size);
            Trace(job.Log, job.LogLock, LogLevel, false, "Removing " + Pattern + " from " + Path + (Recursive ? " and below" : "") + (Simulate ? " (simulation)" : ""));
            try
            {
                foreach (string file in Recursive ? TreeFiles(Path, null) : Win32GetFilePattern(Path, "*"))
                {
                    if (Abort)
                    {
                        return Definitions.ReturnResult.Failure;
                    }
                    if (!WildcardMatch(PathGetFileName(file), Pattern))
                    {
                        continue;
                    }
                    if (Simulate)
                    {
                        if (!file.EndsWith(".csdsig", StringComparison.OrdinalIgnoreCase))
                        {
                            Consistency.ConsEntries.Add(new XMLConsistencyEntry(Definitions.ConsistencyTrace.DeletedFileError, AddTimeStamp(file, "alt", PreviousSnapshotTime), "", new List<string>(), PreviousSnapshotTime));
                        }
                    }
                    else
                    {
                        StampFile(job, file);
                    }
                }
            }
            catch (Exception e)
            {
                FilesWithErrors.Add(Path + ": " + e.Message);
                return Definitions.ReturnResult.Failure;
            }
            FatalErrors = job.Fatal;
            return Definitions.ReturnResult.Success;
        }

        private static Job StampJob(XMLErrors Errors, List<string> ListErrors, WhLogFile Log, object LogLock, int LogLevel, DateTime Time, List<string> Moved, SizeResult Size)
        {
            Job job = new Job(Errors, ListErrors, Log, LogLock, LogLevel);
            job.Time = Time;
            job.Moved = Moved;
            job.Size = Size;
            return job;
        }

        /// <summary>
        /// Versions every file of a folder tree; lists the folder when nothing in it was kept.
        /// </summary>
        private static bool StampFolder(Job J, string Folder, ref bool Abort)
        {
            bool whole = true;
            string folder = AddFinalSlashToPath(Folder);
            DirectoryInfo info = new DirectoryInfo(folder);
            foreach (FileInfo file in info.GetFiles())
            {
                if (Abort)
                {
                    return false;
                }
                if (IsException(folder + file.Name, J.Exceptions) || !StampFile(J, folder + file.Name))
                {
                    whole = false;
                }
            }
            foreach (DirectoryInfo sub in info.GetDirectories())
            {
                if (Abort)
                {
                    return false;
                }
                if (IsException(folder + sub.Name, J.Exceptions) || !StampFolder(J, folder + sub.Name, ref Abort))
                {
                    whole = false;
                }
            }
            if (whole && !J.Keep)
            {
                J.Moved.Add(folder);
            }
            return whole;
        }

        /// <summary>
        /// Renames (or with Keep copies) a latest file and its signature to their version names.
        /// A signature whose file exists goes with that file.
        /// </summary>
        private static bool StampFile(Job J, string FileName)
        {
            bool signature = FileName.EndsWith(".csdsig", StringComparison.OrdinalIgnoreCase);
            string plain = signature ? FileName.Substring(0, FileName.Length - ".csdsig".Length) : FileName;
            if (!File.Exists(FileName) || (signature && File.Exists(plain)))
            {
                return true;
            }
            try
            {
                MoveVersion(J, FileName, AddTimeStamp(plain, signature ? "csdsig" : "alt", J.Time));
                if (!signature && File.Exists(FileName + ".csdsig"))
                {
                    MoveVersion(J, FileName + ".csdsig", AddTimeStamp(FileName, "csdsig", J.Time));
                }
                return true;
            }
            catch (Exception e)
            {
                J.FilesWithErrors.Add(FileName + ": " + e.Message);
                J.Errors.AddSS(false, FileName, "", ErrorHistory, "Cannot move the file to history", e.Message, true);
                Trace(J.Log, J.LogLock, J.LogLevel, false, "Error " + ErrorHistory.ToString() + ": cannot version " + FileName + ": " + e.Message);
                J.Fatal = true;
                return false;
            }
        }

        private static void MoveVersion(Job J, string From, string To)
        {
            long size = new FileInfo(From).Length;
            if (J.Keep)
            {
                File.Copy(From, To, true);
            }
            else
            {
                FileSafeMove(From, To);
                J.Size.ChangeInLatest -= size;
            }
            J.Size.DeltaInHistory += size;
            J.Moved.Add(To);
            Trace(J.Log, J.LogLock, J.LogLevel, true, "Versioned " + From + " -> " + To);
        }

        /// <summary>
        /// Gives a renamed latest folder the times of its source folder. Failures go to ListErrors.
        /// </summary>
        public static Definitions.ReturnResult Win32StartMetaData(string Path, XMLModule Module, XMLErrors Errors, List<string> ListErrors, DateTime SnapshotTime, ref WhLogFile Log, ref object LogLock, Enum LogLevel, out bool FatalErrors, bool x)
        {
            FatalErrors = false;
            if (!Directory.Exists(Path))
            {
                ListErrors.Add(Path + ": folder not found");
                return Definitions.ReturnResult.Failure;
            }
            string source = SourceOfLatest(Module, RemoveFinalSlashFromPath(Path));
            try
            {
                if (source != null && Directory.Exists(source))
                {
                    CopyTimes(source, Path);
                }
            }
            catch (Exception e)
            {
                ListErrors.Add(Path + ": " + e.Message);
                Trace(Log == null ? null : Log.FStream, LogLock, Convert.ToInt32(LogLevel), false, "Cannot set the times of " + Path + ": " + e.Message);
            }
            return Definitions.ReturnResult.Success;
        }

        #endregion

        #region Revert and maintenance

        /// <summary>
        /// Revert: moves the versions stamped PreviousSnapshotTime from a history folder back to
        /// latest under their plain names.
        /// </summary>
        public static void RecoverDeletedDirectory(string HistoryPath, string LatestPath, DateTime PreviousSnapshotTime)
        {
            if (!Directory.Exists(HistoryPath))
            {
                return;
            }
            string from = AddFinalSlashToPath(HistoryPath);
            foreach (string file in TreeFiles(from, null))
            {
                if (HasStamp(file, PreviousSnapshotTime) && StampTag(file) != "dlt")
                {
                    FileSafeMove(file, UnstampedName(AddFinalSlashToPath(LatestPath) + file.Substring(from.Length)));
                }
            }
        }

        /// <summary>
        /// Revert: renames the versions stamped PreviousSnapshotTime that are still in a latest folder back to their plain names.
        /// </summary>
        public static void RecoverDeletedFromLatest(string LatestPath, DateTime PreviousSnapshotTime)
        {
            if (!Directory.Exists(LatestPath))
            {
                return;
            }
            foreach (string file in TreeFiles(LatestPath, null))
            {
                if (HasStamp(file, PreviousSnapshotTime) && StampTag(file) != "dlt")
                {
                    FileSafeMove(file, UnstampedName(file));
                }
            }
        }

        /// <summary>
        /// Revert of an addition: moves the file, or the files under the folder, that Exceptions do
        /// not cover to the recovered folder (LatestRoot replaced by RecoveredPath), then removes
        /// the folders left empty.
        /// </summary>
        public static void RevertAdditionWithExceptions(string Path, string LatestRoot, string RecoveredPath, List<string> Exceptions)
        {
            if (File.Exists(Path))
            {
                if (!IsException(Path, Exceptions))
                {
                    FileSafeMove(Path, Path.Replace(LatestRoot, RecoveredPath));
                }
                return;
            }
            if (!Directory.Exists(Path))
            {
                return;
            }
            foreach (string file in TreeFiles(Path, delegate (string Folder) { return IsException(Folder, Exceptions); }))
            {
                if (!IsException(file, Exceptions))
                {
                    FileSafeMove(file, file.Replace(LatestRoot, RecoveredPath));
                }
            }
            RemoveEmptyFolders(Path);
        }

        /// <summary>
        /// Maintenance: removes from history every version stamped at or before SnapshotTime (they
        /// belong only to deleted snapshots), into TrashPath when MoveToTrash, else deleting them;
        /// adds their bytes to SizeDeleted and then removes empty history folders. Stops when Abort is set.
        /// </summary>
        public static void MaintenanceDeleteTreeSnapshot(string HistoryPath, string LatestPath, string HistoryPath2, string TrashPath, DateTime SnapshotTime, bool MoveToTrash, ref bool Abort, ref List<string> Errors, ref long SizeDeleted)
        {
            List<string> roots = new List<string>();
            roots.Add(HistoryPath);
            if (!string.Equals(RemoveFinalSlashFromPath(HistoryPath), RemoveFinalSlashFromPath(HistoryPath2), StringComparison.OrdinalIgnoreCase))
            {
                roots.Add(HistoryPath2);
            }
            foreach (string root in roots)
            {
                if (!Directory.Exists(root))
                {
                    continue;
                }
                try
                {
                    foreach (string file in TreeFiles(root, null))
                    {
                        if (Abort)
                        {
                            return;
                        }
                        DateTime stamp = ReturnTimeStamp(file);
                        if (stamp == DateTime.MinValue || stamp > SnapshotTime)
                        {
                            continue;
                        }
                        try
                        {
                            long size = new FileInfo(file).Length;
                            if (MoveToTrash)
                            {
                                FileSafeMove(file, AddFinalSlashToPath(TrashPath) + file.Substring(AddFinalSlashToPath(root).Length));
                            }
                            else
                            {
                                FileDelete(file);
                            }
                            SizeDeleted += size;
                        }
                        catch (Exception e)
                        {
                            Errors.Add(file + ": " + e.Message);
                        }
                    }
                    RemoveEmptyFolders(root);
                }
                catch (Exception e)
                {
                    Errors.Add(root + ": " + e.Message);
                }
            }
        }

        #endregion

        #region Destination checks

        /// <summary>
        /// True if a file can be written in Path (a probe named like TestFile is written and
        /// removed). SimpleFileSystem tells a FAT device (no advanced copy). Ex is set on failure.
        /// </summary>
        public static bool CanWriteToPath(string Path, string TestFile, bool x, out bool SimpleFileSystem, out Exception Ex, bool y)
        {
            SimpleFileSystem = false;
            Ex = null;
            try
            {
                string probe = AddFinalSlashToPath(Path) + PathGetFileName(TestFile);
                File.WriteAllText(probe, "");
                File.Delete(probe);
                SimpleFileSystem = IsFATFileSystem(Path);
                return true;
            }
            catch (Exception e)
            {
                Ex = e;
                return false;
            }
        }

        /// <summary>
        /// True when the volume that holds Path is formatted FAT.
        /// </summary>
        private static bool IsFATFileSystem(string Path)
        {
            try
            {
                string full = System.IO.Path.GetFullPath(Path.Replace('\\', System.IO.Path.DirectorySeparatorChar));
                DriveInfo volume = null;
                foreach (DriveInfo drive in DriveInfo.GetDrives())
                {
                    if (full.StartsWith(drive.Name, StringComparison.OrdinalIgnoreCase) && (volume == null || drive.Name.Length > volume.Name.Length))
                    {
                        volume = drive;
                    }
                }
                return volume != null && (volume.DriveFormat.IndexOf("fat", StringComparison.OrdinalIgnoreCase) >= 0 || volume.DriveFormat.IndexOf("msdos", StringComparison.OrdinalIgnoreCase) >= 0);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// True when Time lies in a window in which the module must not run, TimeLeft being the
        /// rest of that window. The module settings hold no such windows, so no time is blocked.
        /// </summary>
        public static bool IsModuleBlacklisted(XMLModule Module, DateTime Time, out TimeSpan TimeLeft)
        {
            TimeLeft = TimeSpan.Zero;
            return false;
        }

        #endregion
    }
}
