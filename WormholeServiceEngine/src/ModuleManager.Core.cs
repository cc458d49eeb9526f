using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;
using Wormhole.Common;
using Wormhole.Common.Properties;
using Wormhole.Delta;

namespace Wormhole.ServiceEngine
{
    public partial class ModuleManager
    {
        /// <summary>
        /// Log verbosity: Low lines are written only when the log level is above 0.
        /// </summary>
        public enum Verb { Low = 0, High = 1 }

        #region Status

        /// <summary>
        /// Raised for every status report of the module (UpdateStatus and the watcher errors).
        /// </summary>
        public event OnStatusChanged StatusChanged
        {
            add { StatusDelegate += value; }
            remove { StatusDelegate -= value; }
        }

        /// <summary>
        /// Raises the status event when someone listens.
        /// </summary>
        private void RaiseStatusChanged(object sender, OnStatusChangedEventArgs e)
        {
            OnStatusChanged Handler = StatusDelegate;
            if (Handler != null)
            {
                Handler(sender, e);
            }
        }

        /// <summary>
        /// Reports a status or an error of the module. Severity 1 is an error or warning, 2 a
        /// progress message. NewStatus becomes ModuleStatus unless it is None, Unknown, Error or
        /// INFO, which only report. Codes 1000 to 4999 are errors and are kept in ModuleErrorNo
        /// and the Last... fields.
        /// </summary>
        internal void UpdateStatus(int Severity, string Method, string ExtraInfo, Definitions.Status NewStatus, int ErrorNo, Exception Ex)
        {
            if (NewStatus != Definitions.Status.None && NewStatus != Definitions.Status.Unknown
                && NewStatus != Definitions.Status.Error && NewStatus != Definitions.Status.INFO)
            {
                ModuleStatus = NewStatus;
            }

            bool IsError = ErrorNo >= 1000 && ErrorNo < 5000;
            if (IsError)
            {
                ModuleErrorNo = ErrorNo;
                LastModuleError = DateTime.Now;
                LastExtraInfo = ExtraInfo == null ? "" : ExtraInfo;
                LastExceptionDetails = Ex == null ? "" : Ex.Message + ", " + Ex.StackTrace;
            }

            LOG(IsError ? Verb.High : Verb.Low, Method + ": " + ErrorNo + " " + StatusMessages.TranslateError(ErrorNo) + ", " + NewStatus
                + (ExtraInfo == null ? "" : ", " + ExtraInfo) + (Ex == null ? "" : ", " + Ex.Message));

            RaiseStatusChanged(this, new OnStatusChangedEventArgs((StatusType)Severity, InternalModule.ModuleName, Method, ExtraInfo, true, ErrorNo, Ex));
        }

        /// <summary>
        /// UpdateStatus with an enum severity (StatusType, Definitions.Sev, Definitions.BackupModes).
        /// </summary>
        internal void UpdateStatus(Enum Severity, string Method, string ExtraInfo, Definitions.Status NewStatus, int ErrorNo, Exception Ex)
        {
            UpdateStatus(Convert.ToInt32(Severity), Method, ExtraInfo, NewStatus, ErrorNo, Ex);
        }

        #endregion

        #region Watchers and change log

        /// <summary>
        /// Starts a watcher on each include folder, which logs its changes, and one on the parent
        /// of the include, which follows renames of the include itself (RenameFSW_Renamed).
        /// Include folders that do not exist are listed in FoundFolderMissing. False when a
        /// watcher cannot be started.
        /// </summary>
        internal bool WormWatcherStart()
        {
            WormWatcherStop();
            FoundFolderMissing.Clear();
            WormWatcherList = new List<FileSystemWatcher>();
            RenameWatchers = new List<FileSystemWatcher>();
            FileSystemEventHandler OnChange = delegate (object Sender, FileSystemEventArgs e) { WormWatcher_GeneralChange(DateTime.Now, e); };
            try
            {
                foreach (XMLInclude Include in InternalModule.IncludeList)
                {
                    if (!WhCopyUtilities.DirectoryExists(Include.Path))
                    {
                        LOG(Verb.High, "Include folder missing: " + Include.Path);
                        FoundFolderMissing.Add(Include.Path);
                        continue;
                    }
                    FileSystemWatcher Watcher = new FileSystemWatcher(WatcherFolder(Include.Path));
                    Watcher.IncludeSubdirectories = true;
                    Watcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.LastWrite | NotifyFilters.Size;
                    Watcher.Changed += OnChange;
                    Watcher.Created += OnChange;
                    Watcher.Deleted += OnChange;
                    Watcher.Renamed += delegate (object Sender, RenamedEventArgs e) { WormWatcher_Renamed_NoEvent(e, DateTime.Now); };
                    Watcher.Error += RenameFSW_Error;
                    WormWatcherList.Add(Watcher);

                    string IncludeFolder = WhCopyUtilities.RemoveFinalSlashFromPath(Include.Path);
                    string Parent = WhCopyUtilities.PathGetDirectoryName(IncludeFolder);
                    if (!string.IsNullOrEmpty(Parent) && WhCopyUtilities.DirectoryExists(Parent))
                    {
                        FileSystemWatcher RenameWatcher = new FileSystemWatcher(WatcherFolder(Parent), WhCopyUtilities.PathGetFileName(IncludeFolder));
                        RenameWatcher.NotifyFilter = NotifyFilters.DirectoryName;
                        RenameWatcher.Renamed += RenameFSW_Renamed;
                        RenameWatcher.Error += RenameFSW_Error;
                        RenameWatchers.Add(RenameWatcher);
                    }
                }
                foreach (FileSystemWatcher Watcher in WormWatcherList)
                {
                    Watcher.EnableRaisingEvents = true;
                }
                foreach (FileSystemWatcher Watcher in RenameWatchers)
                {
                    Watcher.EnableRaisingEvents = true;
                }
                LOG(Verb.Low, "Started " + WormWatcherList.Count + " watchers");
                return true;
            }
            catch (Exception e)
            {
                LOG(Verb.High, "Cannot start watchers: " + e.Message + ", " + e.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// A folder as the watcher takes it: Mono on Unix watches the literal path, so '/' there.
        /// </summary>
        private static string WatcherFolder(string Folder)
        {
            return Path.DirectorySeparatorChar == '/' ? Folder.Replace('\\', '/') : Folder;
        }

        /// <summary>
        /// Stops and drops all watchers of the module.
        /// </summary>
        internal void WormWatcherStop()
        {
            foreach (List<FileSystemWatcher> Watchers in new List<FileSystemWatcher>[] { WormWatcherList, RenameWatchers })
            {
                if (Watchers != null)
                {
                    foreach (FileSystemWatcher Watcher in Watchers)
                    {
                        Watcher.EnableRaisingEvents = false;
                        Watcher.Dispose();
                    }
                }
            }
            WormWatcherList = null;
            RenameWatchers = null;
        }

        /// <summary>
        /// True while the watchers are started and raising events.
        /// </summary>
        internal bool WormWatcherStatus()
        {
            if (WormWatcherList == null)
            {
                return false;
            }
            foreach (FileSystemWatcher Watcher in WormWatcherList)
            {
                if (!Watcher.EnableRaisingEvents)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Logs a created, changed or deleted file or folder (a folder with a final backslash).
        /// Also replays logged and skipped changes.
        /// </summary>
        private void WormWatcher_GeneralChange(DateTime Time, FileSystemEventArgs e)
        {
            try
            {
                string FullPath = EventPath(e.Name, e.FullPath);
                string Type = e.ChangeType == WatcherChangeTypes.Created ? "Created" : e.ChangeType == WatcherChangeTypes.Changed ? "Changed" : "Deleted";
                if (!FullPath.EndsWith("\\") && Type != "Deleted" && WhCopyUtilities.DirectoryExists(FullPath))
                {
                    // A folder only changes because of a change inside it, which is logged itself
                    if (Type == "Changed")
                    {
                        return;
                    }
                    FullPath += "\\";
                }
                WriteChange(Type, FullPath, Time);
            }
            catch (Exception Excep)
            {
                LOG(Verb.High, "EXCEPTION: " + Excep.Message + ", " + Excep.StackTrace);
            }
        }

        /// <summary>
        /// Logs a rename as Renamed>old>new>time. A rename into the exclusions is logged as a
        /// deletion of the old name, one out of them as a creation of the new name.
        /// </summary>
        private void WormWatcher_Renamed_NoEvent(RenamedEventArgs e, DateTime Time)
        {
            try
            {
                string NewPath = EventPath(e.Name, e.FullPath);
                string OldPath = EventPath(e.OldName, e.OldFullPath);
                if (NewPath.EndsWith("\\") || WhCopyUtilities.DirectoryExists(NewPath))
                {
                    NewPath = WhCopyUtilities.AddFinalSlashToPath(NewPath);
                    OldPath = WhCopyUtilities.AddFinalSlashToPath(OldPath);
                }
                if (WhCopyUtilities.ExcludeEntry(NewPath, InternalModule.ExcludeList))
                {
                    WriteChange("Deleted", OldPath, Time);
                }
                else if (WhCopyUtilities.ExcludeEntry(OldPath, InternalModule.ExcludeList))
                {
                    WriteChange("Created", NewPath, Time);
                }
                else
                {
                    WriteChangeLine("Renamed>" + OldPath + ">" + NewPath + ">" + Time.ToString("yyyy-MM-dd HH-mm-ss"));
                }
            }
            catch (Exception Excep)
            {
                LOG(Verb.High, "EXCEPTION: " + Excep.Message + ", " + Excep.StackTrace);
            }
        }

        /// <summary>
        /// The full path of a watcher event. A replayed event carries the whole path as its name.
        /// </summary>
        private static string EventPath(string Name, string FullPath)
        {
            if (Name != null && (Name.IndexOf(':') == 1 || Name.StartsWith("\\\\")))
            {
                FullPath = Name;
            }
            return FullPath;
        }

        /// <summary>
        /// Logs Type>path>time unless the path is excluded.
        /// </summary>
        private void WriteChange(string Type, string Path, DateTime Time)
        {
            if (!WhCopyUtilities.ExcludeEntry(Path, InternalModule.ExcludeList))
            {
                WriteChangeLine(Type + ">" + Path + ">" + Time.ToString("yyyy-MM-dd HH-mm-ss"));
            }
        }

        /// <summary>
        /// Appends a line to the change log, or to the temp log while the log is rotated.
        /// </summary>
        private void WriteChangeLine(string Line)
        {
            lock (FileWriteLock)
            {
                if (WriteToTemp)
                {
                    TempLogFile.FileWrite(Line + "\r\n", true);
                }
                else
                {
                    ModuleLogFile.FileWrite(Line + "\r\n", true);
                }
                ChangeCount++;
            }
        }

        /// <summary>
        /// Logs the differences between a source folder and its copy in latest, for sources whose
        /// changes the watchers do not report: files and folders missing from latest as Created,
        /// files of another size or time as Changed, and what latest holds beyond the source as
        /// Deleted. On FAT a shift by whole hours with the same size is no change.
        /// </summary>
        private void CompareFolder(string SourcePath, string LatestPath, bool Recursive, bool SourceIsFAT)
        {
            try
            {
                if (AbortCheck)
                {
                    return;
                }
                SourcePath = WhCopyUtilities.AddFinalSlashToPath(SourcePath);
                LatestPath = WhCopyUtilities.AddFinalSlashToPath(LatestPath);
                DateTime Now = DateTime.Now;

                Dictionary<string, FileInfo> Copies = new Dictionary<string, FileInfo>(StringComparer.OrdinalIgnoreCase);
                Dictionary<string, bool> CopyFolders = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
                if (WhCopyUtilities.DirectoryExists(LatestPath))
                {
                    DirectoryInfo Latest = new DirectoryInfo(LatestPath);
                    foreach (FileInfo Copy in Latest.GetFiles())
                    {
                        if (!Copy.Name.EndsWith(".csdsig"))
                        {
                            Copies[Copy.Name] = Copy;
                        }
                    }
                    foreach (DirectoryInfo Folder in Latest.GetDirectories())
                    {
                        CopyFolders[Folder.Name] = true;
                    }
                }

                DirectoryInfo Source = new DirectoryInfo(SourcePath);
                foreach (FileInfo File in Source.GetFiles())
                {
                    Progress[0]++;
                    FileInfo Copy;
                    if (!Copies.TryGetValue(File.Name, out Copy))
                    {
                        WriteChange("Created", SourcePath + File.Name, Now);
                        continue;
                    }
                    Copies.Remove(File.Name);
                    double Diff = Math.Abs(File.LastWriteTime.Subtract(Copy.LastWriteTime).TotalSeconds);
                    if (File.Length != Copy.Length || (Diff > 2 && !(SourceIsFAT && Math.Abs(Diff - Math.Round(Diff / 3600) * 3600) <= 2)))
                    {
                        WriteChange("Changed", SourcePath + File.Name, Now);
                    }
                }
                foreach (string Gone in Copies.Keys)
                {
                    WriteChange("Deleted", SourcePath + Gone, Now);
                }

                foreach (DirectoryInfo Folder in Source.GetDirectories())
                {
                    if (!CopyFolders.Remove(Folder.Name))
                    {
                        WriteChange("Created", SourcePath + Folder.Name + "\\", Now);
                    }
                    else if (Recursive && !WhCopyUtilities.ExcludeEntry(SourcePath + Folder.Name + "\\", InternalModule.ExcludeList))
                    {
                        CompareFolder(SourcePath + Folder.Name, LatestPath + Folder.Name, true, SourceIsFAT);
                    }
                }
                foreach (string Gone in CopyFolders.Keys)
                {
                    WriteChange("Deleted", SourcePath + Gone + "\\", Now);
                }
            }
            catch (Exception e)
            {
                LOG(Verb.High, "Exception in CompareFolder: " + SourcePath + ", " + e.Message + ", " + e.StackTrace);
            }
        }

        #endregion

        #region Results

        /// <summary>
        /// Makes the snapshot's result and errors permanent: the result is added to the results
        /// file with the latest and history totals carried on from the last success, the errors
        /// go to the module's errors file (XMLErrorsFile). After a success the previous snapshot
        /// times move on and a postponement ends.
        /// </summary>
        private void WriteResults(ref XMLResults Results, ref XMLErrors Errors, bool FirstTime)
        {
            try
            {
                if (!FirstTime)
                {
                    XMLResultsCollection Collection = new XMLResultsCollection();
                    string InFile;
                    Exception GetEx;
                    if (XMLResultsCollectionFile.GetDocument(ref Collection, InternalModule.ModuleName, -1, out InFile, out GetEx) == Definitions.ReturnResult.Success)
                    {
                        for (int i = Collection.ResultsList.Count - 1; i > -1; i--)
                        {
                            if (Collection.ResultsList[i].SnapshotResult == Definitions.OperationResults.Success)
                            {
                                Results.SizeOfLatest = Collection.ResultsList[i].SizeOfLatest + Results.ChangeInLatest;
                                Results.SizeOfHistory = Collection.ResultsList[i].SizeOfHistory + Results.ChangeInHistory;
                                break;
                            }
                        }
                    }
                }

                Exception Ex;
                if (XMLResultsCollectionFile.AddResult(ref Results, InternalModule.ModuleName, out Ex))
                {
                    LOG(Verb.High, "Cannot add result: " + Ex.Message + ", " + Ex.StackTrace);
                }
                else
                {
                    LastSnapshotInList = Results.SnapshotTime;
                }

                XMLErrorsFile.SetDocument(ref Errors, InternalModule.ModuleName);

                if (Results.SnapshotResult == Definitions.OperationResults.Success)
                {
                    PreviousSnapshotTime = Results.SnapshotTime;
                    if (!Results.ManualBackup)
                    {
                        // Anchored as at startup: the planned time of a postponed run, whole minutes
                        PreviousAutoSnapshotTime = Results.PostponedFrom != DateTime.MinValue ? Results.PostponedFrom : Results.SnapshotTime;
                        PreviousAutoSnapshotTime = PreviousAutoSnapshotTime.Subtract(TimeSpan.FromSeconds(PreviousAutoSnapshotTime.Second));
                    }
                    if (PostponedData.TryAgain)
                    {
                        PostponeCancel();
                    }
                }
            }
            catch (Exception e)
            {
                LOG(Verb.High, "Exception in WriteResults: " + e.Message + ", " + e.StackTrace);
            }
        }

        #endregion

        #region Restore

        /// <summary>
        /// One restore waiting for RestoreNow (see QueueRestore).
        /// </summary>
        private class RestoreRequest
        {
            public DateTime SnapshotTime;
            public string ItemPath;
            public bool IsFile;
            public string RestorePath;
            public bool OverWrite;
            public bool CleanRestore;
        }

        List<RestoreRequest> RestoreQueue = new List<RestoreRequest>();

        /// <summary>
        /// Queues a file or folder to restore as it was at the snapshot of SnapshotTime (MinValue =
        /// the latest). ItemPath is its path in latest or its original path. A file goes into
        /// RestorePath when that is a folder (or ends with a backslash), else to that name; the
        /// content of a folder goes into RestorePath. OverWrite replaces files already there;
        /// CleanRestore also removes from the folder what the snapshot did not hold.
        /// Activate(Restore) then asks for RestoreNow.
        /// </summary>
        internal void QueueRestore(DateTime SnapshotTime, string ItemPath, bool IsFile, string RestorePath, bool OverWrite, bool CleanRestore)
        {
            RestoreRequest Request = new RestoreRequest();
            Request.SnapshotTime = SnapshotTime == DateTime.MinValue ? DateTime.MaxValue : SnapshotTime;
            Request.ItemPath = ItemPath;
            Request.IsFile = IsFile;
            Request.RestorePath = RestorePath;
            Request.OverWrite = OverWrite;
            Request.CleanRestore = CleanRestore;
            lock (RestoreQueue)
            {
                RestoreQueue.Add(Request);
            }
        }

        /// <summary>
        /// Runs the queued restores and returns Success, Failure (some items failed) or Cancelled
        /// (AbortRestore; the rest of the queue is dropped). While it runs ModuleStatus is
        /// Restoring, Progress[1] and Progress[0] count the items to do and done, WritingFile
        /// names the current one. Clears DoRestoreNow.
        /// </summary>
        public Definitions.ReturnResult RestoreNow()
        {
            string Method = MethodBase.GetCurrentMethod().Name;
            List<RestoreRequest> Requests;
            lock (RestoreQueue)
            {
                Requests = new List<RestoreRequest>(RestoreQueue);
                RestoreQueue.Clear();
            }
            UpdateStatus(2, Method, null, Definitions.Status.Restoring, 516, null);
            Definitions.ReturnResult Outcome = Definitions.ReturnResult.Success;
            List<string> Errors = new List<string>();
            try
            {
                // Each item: the target and the files that rebuild it (null for a folder)
                List<KeyValuePair<string, List<string>>> Plan = new List<KeyValuePair<string, List<string>>>();
                List<string> Extras = new List<string>();
                foreach (RestoreRequest Request in Requests)
                {
                    try
                    {
                        PlanRestore(Request, Plan, Extras, Errors);
                    }
                    catch (Exception e)
                    {
                        Errors.Add(Request.ItemPath + ": " + e.Message);
                    }
                }

                foreach (string Extra in Extras)
                {
                    if (Extra.EndsWith("\\"))
                    {
                        Directory.Delete(Extra, true);
                    }
                    else
                    {
                        File.Delete(Extra);
                    }
                }

                Progress[1] = Plan.Count;
                Progress[0] = 0;
                foreach (KeyValuePair<string, List<string>> Item in Plan)
                {
                    if (AbortRestore)
                    {
                        Outcome = Definitions.ReturnResult.Cancelled;
                        lock (RestoreQueue)
                        {
                            RestoreQueue.Clear();
                        }
                        break;
                    }
                    WritingFile = Item.Key;
                    try
                    {
                        if (Item.Value == null)
                        {
                            Directory.CreateDirectory(Item.Key);
                        }
                        else
                        {
                            RestoreFile(Item.Key, Item.Value);
                        }
                    }
                    catch (Exception e)
                    {
                        Errors.Add(Item.Key + ": " + e.Message);
                    }
                    Progress[0]++;
                }
            }
            catch (Exception e)
            {
                Errors.Add(e.Message);
            }
            finally
            {
                AbortRestore = false;
                DoRestoreNow = false;
                WritingFile = "";
            }

            int Count = 0;
            foreach (string Error in Errors)
            {
                if (++Count > 10)
                {
                    break;
                }
                UpdateStatus(1, Method, null, Definitions.Status.None, 4209, new Exception(Error));
            }
            if (Outcome == Definitions.ReturnResult.Cancelled)
            {
                UpdateStatus(1, Method, null, Definitions.Status.OperationSuccessfullyCompleted, 4210, null);
            }
            else if (Errors.Count > 0)
            {
                Outcome = Definitions.ReturnResult.Failure;
                UpdateStatus(1, Method, null, Definitions.Status.OperationSuccessfullyCompleted, 5005, null);
            }
            else
            {
                UpdateStatus(2, Method, null, Definitions.Status.OperationSuccessfullyCompleted, 5004, null);
            }
            return Outcome;
        }

        /// <summary>
        /// Adds the items of one restore to Plan (and with CleanRestore what to remove to Extras).
        /// </summary>
        private void PlanRestore(RestoreRequest Request, List<KeyValuePair<string, List<string>>> Plan, List<string> Extras, List<string> Errors)
        {
            string Upper = XMLFileUtilities.GetUpperDestPath(InternalModule.IncludeList[0], InternalModule.SpecialFolder);
            string LatestRoot = Upper + "\\" + FileNames.Default.LATEST_DIR;
            string HistoryRoot = Upper + "\\" + FileNames.Default.HISTORY_DIR;

            // The item's path in latest: as given, or mapped from its original path as the
            // snapshot maps it (the drive part is dropped under the include's latest path)
            string Latest = WhCopyUtilities.RemoveFinalSlashFromPath(Request.ItemPath);
            foreach (XMLInclude Include in InternalModule.IncludeList)
            {
                if (!Latest.StartsWith(LatestRoot, StringComparison.OrdinalIgnoreCase)
                    && WhCopyUtilities.AddFinalSlashToPath(Latest).StartsWith(WhCopyUtilities.AddFinalSlashToPath(Include.Path), StringComparison.OrdinalIgnoreCase))
                {
                    Latest = WhCopyUtilities.AddFinalSlashToPath(Include.LatestDestPath) + Latest.Substring(Latest.IndexOf('\\') + 1);
                    break;
                }
            }

            bool Found;
            if (Request.IsFile)
            {
                string Name = WhCopyUtilities.PathGetFileName(Latest);
                string Target = Request.RestorePath.EndsWith("\\") || WhCopyUtilities.DirectoryExists(Request.RestorePath) ? WhCopyUtilities.AddFinalSlashToPath(Request.RestorePath) + Name : Request.RestorePath;
                SortedList<DateTime, string> Versions;
                HistoryVersions(WhCopyUtilities.PathGetDirectoryName(Latest).Replace(LatestRoot, HistoryRoot), Request.SnapshotTime).TryGetValue(Name, out Versions);
                Found = Versions != null || WhCopyUtilities.FileExists(Latest);
                if (Found && (Request.OverWrite || !File.Exists(Target)))
                {
                    Plan.Add(new KeyValuePair<string, List<string>>(Target, VersionChain(Latest, Versions)));
                }
            }
            else
            {
                Found = PlanFolder(Latest, Latest.Replace(LatestRoot, HistoryRoot), WhCopyUtilities.RemoveFinalSlashFromPath(Request.RestorePath), Request, Plan, Extras);
            }
            if (!Found)
            {
                Errors.Add(Request.ItemPath + ": not in the backup");
            }
        }

        /// <summary>
        /// Adds to Plan the files of a latest folder and of its history as at the snapshot, and the
        /// subfolders, under Target. With CleanRestore, what Target holds beyond that goes into
        /// Extras (folders with a final backslash). False when the folder held nothing then.
        /// </summary>
        private bool PlanFolder(string Latest, string History, string Target, RestoreRequest Request, List<KeyValuePair<string, List<string>>> Plan, List<string> Extras)
        {
            int Start = Plan.Count;
            bool InLatest = WhCopyUtilities.DirectoryExists(Latest);
            Plan.Add(new KeyValuePair<string, List<string>>(Target, null));

            Dictionary<string, SortedList<DateTime, string>> Versions = HistoryVersions(History, Request.SnapshotTime);
            Dictionary<string, bool> Files = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
            Dictionary<string, bool> Folders = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
            foreach (string Name in Versions.Keys)
            {
                Files[Name] = true;
            }
            if (InLatest)
            {
                foreach (FileInfo File in new DirectoryInfo(Latest).GetFiles())
                {
                    if (!File.Name.EndsWith(".csdsig"))
                    {
                        Files[File.Name] = true;
                    }
                }
            }
            foreach (string Root in new string[] { Latest, History })
            {
                if (WhCopyUtilities.DirectoryExists(Root))
                {
                    foreach (DirectoryInfo Folder in new DirectoryInfo(Root).GetDirectories())
                    {
                        Folders[Folder.Name] = false;
                    }
                }
            }

            // The history folder's journal tells the files that came after the snapshot.
            XMLMetaData Journal = Request.SnapshotTime != DateTime.MinValue && File.Exists(History + "\\altdata.dat") ? new XMLMetaDataManager().Deserialize(History + "\\altdata.dat") : null;
            foreach (string Name in Files.Keys)
            {
                SortedList<DateTime, string> FileVersions;
                Versions.TryGetValue(Name, out FileVersions);
                if (Journal != null)
                {
                    XMLMetaDataFile Entry;
                    Journal.FileDictionary.TryGetValue(Name, out Entry);
                    if (!XMLMetaDataItem.InSnapshot(Entry, Request.SnapshotTime, File.Exists(Latest + "\\" + Name), FileVersions == null ? null : new List<DateTime>(FileVersions.Keys)))
                    {
                        continue;
                    }
                }
                if (Request.OverWrite || !File.Exists(Target + "\\" + Name))
                {
                    Plan.Add(new KeyValuePair<string, List<string>>(Target + "\\" + Name, VersionChain(Latest + "\\" + Name, FileVersions)));
                }
            }
            bool Held = InLatest || Files.Count > 0;
            foreach (string Name in new List<string>(Folders.Keys))
            {
                Folders[Name] = PlanFolder(Latest + "\\" + Name, History + "\\" + Name, Target + "\\" + Name, Request, Plan, Extras);
                Held = Held || Folders[Name];
            }
            if (!Held)
            {
                Plan.RemoveAt(Start);
                return false;
            }
            if (Request.CleanRestore && WhCopyUtilities.DirectoryExists(Target))
            {
                DirectoryInfo Info = new DirectoryInfo(Target);
                foreach (FileInfo File in Info.GetFiles())
                {
                    if (!Files.ContainsKey(File.Name))
                    {
                        Extras.Add(Target + "\\" + File.Name);
                    }
                }
                foreach (DirectoryInfo Folder in Info.GetDirectories())
                {
                    bool InSnapshot;
                    if (!Folders.TryGetValue(Folder.Name, out InSnapshot) || !InSnapshot)
                    {
                        Extras.Add(Target + "\\" + Folder.Name + "\\");
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// The versions in a history folder of the snapshot at SnapshotTime or later, by file name
        /// and time stamp: whole copies (.alt) and reverse deltas (.dlt).
        /// </summary>
        private static Dictionary<string, SortedList<DateTime, string>> HistoryVersions(string History, DateTime SnapshotTime)
        {
            Dictionary<string, SortedList<DateTime, string>> Versions = new Dictionary<string, SortedList<DateTime, string>>(StringComparer.OrdinalIgnoreCase);
            if (!WhCopyUtilities.DirectoryExists(History))
            {
                return Versions;
            }
            foreach (FileInfo File in new DirectoryInfo(History).GetFiles())
            {
                string Tag = File.Name.Substring(File.Name.LastIndexOf('.') + 1);
                DateTime Stamp = WhCopyUtilities.ReturnTimeStamp(File.Name);
                if ((Tag == "alt" || Tag == "dlt") && Stamp != DateTime.MinValue && Stamp >= SnapshotTime)
                {
                    string Name = WhCopyUtilities.RemoveTimeStamp(File.Name);
                    if (!Versions.ContainsKey(Name))
                    {
                        Versions.Add(Name, new SortedList<DateTime, string>());
                    }
                    if (Tag == "alt" || !Versions[Name].ContainsKey(Stamp))
                    {
                        Versions[Name][Stamp] = History + "\\" + File.Name;
                    }
                }
            }
            return Versions;
        }

        /// <summary>
        /// The files that rebuild a version: a whole copy first, then the reverse deltas to apply
        /// in turn. The wanted version is the oldest one stamped at or after the snapshot; a delta
        /// needs the next newer version (or latest) rebuilt first. No versions: latest itself.
        /// </summary>
        private static List<string> VersionChain(string LatestFile, SortedList<DateTime, string> Versions)
        {
            List<string> Chain = new List<string>();
            if (Versions != null)
            {
                foreach (string Version in Versions.Values)
                {
                    Chain.Insert(0, Version);
                    if (Version.EndsWith(".alt"))
                    {
                        return Chain;
                    }
                }
            }
            Chain.Insert(0, LatestFile);
            return Chain;
        }

        /// <summary>
        /// Writes one version to Target from its chain: copies the whole copy, or rebuilds it
        /// delta by delta (intermediate versions next to the target, removed afterwards).
        /// </summary>
        private static void RestoreFile(string Target, List<string> Chain)
        {
            Directory.CreateDirectory(WhCopyUtilities.PathGetDirectoryName(Target));
            if (Chain.Count == 1)
            {
                File.Copy(Chain[0], Target, true);
                File.SetLastWriteTimeUtc(Target, File.GetLastWriteTimeUtc(Chain[0]));
                return;
            }
            string Source = Chain[0];
            try
            {
                for (int i = 1; i < Chain.Count; i++)
                {
                    string Output = i == Chain.Count - 1 ? Target : Target + ".rst" + i;
                    List<string> Messages;
                    bool DeleteSource = i > 1;
                    if (Session.RestoreDeltaFile(Source, Chain[i], Output, out Messages, ref DeleteSource) == Result.Failure)
                    {
                        throw new Exception(string.Join(", ", Messages.ToArray()));
                    }
                    Source = Output;
                }
            }
            finally
            {
                if (Source != Chain[0] && Source != Target && File.Exists(Source))
                {
                    File.Delete(Source);
                }
            }
        }

        #endregion
    }
}
