/*
 * Per-module engine state and control. The constructor takes the module configuration, opens a
 * module error log and rebuilds snapshot history from the stored results; after that, Activate
 * carries out start, stop, erase, reconfigure, backup, restore, postpone and cancel requests.
 * Scheduling state lives in PreviousAutoSnapshotTime and PostponedData, which Postpone,
 * PostponeNormally and AdjustPreviousAutoTime update together; on each path shown,
 * AdjustPreviousAutoTime runs before PostponeCancel resets the postpone record. Cancelling uses
 * shared flags such as AbortCheck, AbortSnapshot and AbortRestore: Activate sets one and polls
 * until another thread clears it or about five seconds pass. Starting a module opens its change
 * log and replays saved change lines through LoadOldChanges, and only then starts the file system
 * watchers.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Threading;
using System.IO;
using System.Data;
using System.Security;
using System.Security.Permissions;
using System.Reflection;

using Wormhole.Common;


namespace Wormhole.ServiceEngine
{
    public partial class ModuleManager
    {
        List<FileSystemWatcher> WormWatcherList;
        List<FileSystemWatcher> RenameWatchers;
        WhLogFile ModuleLogFile;
        WhLogFile TempLogFile;
        internal DateTime Urgency_LastSnapshotFinished;

        internal XMLModule InternalModule;
        SortedDictionary<string, ListEntry> SortedChangeList;
        internal List<XMLIncludeExcludeWithAction> TreeViewChanges;
        internal List<TreeViewOperation> TreeViewOperations;
        internal XMLConsistencyTrace xConsistency;
        XMLLog LogEntries;
        XMLLog TempEntries;
        /// <summary>
        /// Set by InitialiseSnapshotCount when any stored result is a success; FirstTime treats
        /// false as a first run.
        /// </summary>
        internal bool FoundOneSnapshotSuccess;
        internal bool FoundOneSnapshotEntry;
        /// <summary>
        /// Time of the last successful snapshot, taken in the stored results' list order; MinValue
        /// when there is none.
        /// </summary>
        internal DateTime PreviousSnapshotTime;
        /// <summary>
        /// Base for automatic scheduling. It is the last non-manual success's PostponedFrom, or its
        /// SnapshotTime when PostponedFrom is MinValue, with whole seconds removed.
        /// AdjustPreviousAutoTime moves it after a postponement.
        /// </summary>
        internal DateTime PreviousAutoSnapshotTime;
        /// <summary>
        /// Taken from the final stored result, whatever the outcome of that result.
        /// </summary>
        internal bool LastSnapshotWasSuccess;
        internal DateTime LastSnapshotInList;

        /// <summary>
        /// OriginalTime keeps the first postponed schedule time, LastAttempt keeps the latest
        /// attempt, and RetryCount and TryAgain hold the retry state. PostponeCancel replaces the
        /// whole record with a new instance.
        /// </summary>
        internal PostponedClass PostponedData;

        internal Definitions.Status ModuleStatus;
        internal int ModuleErrorNo;
        internal DateTime LastModuleError;
        internal string LastExtraInfo;
        internal string LastExceptionDetails;
        internal int ChangeCount;
        internal long FileCount;
        internal Int64[] Progress;
        internal string WritingFile;
        internal string OldPath;
        /// <summary>
        /// Set by Activate on Backup and Restore, and cleared by every other action except None.
        /// </summary>
        internal bool DoBackupNow;
        internal bool DoRestoreNow;
        public bool MarkForDeletion;

        bool WriteToTemp;
        internal bool TookCheckYet;

        internal List<string> FoundFolderMissing;

        internal bool CheckUponBackupOnly;

        internal bool IsBackupDeviceFAT;

        internal bool IsSourceNetworkDrive;
        /// <summary>
        /// When non-empty, LatestDriveExists checks this path instead of the root of the first
        /// include entry's destination.
        /// </summary>
        internal string UNCBackupPath;

        internal Definitions.VSSResult VSSResult;
        internal List<string> VSSPath;

        /// <summary>
        /// Closed-changes file: the module name plus "_closed.dat" in the master folder.
        /// OpenLogFile builds the same path when it reloads closed changes.
        /// </summary>
        internal string ClosedFileName;

        /// <summary>
        /// Cancel handshakes. Activate sets one of these to true and waits for it to become false,
        /// so the worker that honours it must reset it once it has stopped. Otherwise Activate
        /// times out and returns false.
        /// </summary>
        bool AbortSnapshot;
        bool AbortCheck;
        public bool AbortRestore;
        public int PendingRename;
        bool DoNotRunCleanup;

        /// <summary>
        /// Cleared by Activate on Start, Erase and Reconfigure.
        /// </summary>
        SortedList<string, string> TopLevelRenames;

        public XMLFileCounts ModuleFileCounts;

        object FileWriteLock;
        /// <summary>
        /// Guards writes to ModuleManagerLogFile. History recovery receives this lock together with
        /// the log stream.
        /// </summary>
        object LogTraceLock;
        /// <summary>
        /// A value of 0 makes LOG drop Verb.Low messages. It also chooses the verbosity passed to
        /// history recovery.
        /// </summary>
        int LogLevel;

        bool Discarding;

        OnStatusChanged StatusDelegate;

        /// <summary>
        /// Module error log, opened in the constructor. LOG writes to it, and history recovery
        /// writes to it through its stream.
        /// </summary>
        WhLogFile ModuleManagerLogFile;

        List<SkippedFile> SkippedFiles;

        List<string> IllegalCharacterFiles;

        /// <summary>
        /// Later calls read InternalModule, which is filled by XMLModule.CopyModules from
        /// SetupModule. The error log is opened before InitialiseSnapshotCount runs, so that
        /// method's LOG calls have a file to write to.
        /// </summary>
        public ModuleManager(XMLModule SetupModule, int LogLevel)
        {
            this.InternalModule = new XMLModule();
            XMLModule.CopyModules(SetupModule, ref InternalModule);

            this.Urgency_LastSnapshotFinished = DateTime.MinValue;

            ModuleLogFile = null;
            this.ModuleStatus = Definitions.Status.Idle;
            ModuleErrorNo = 0;
            this.LastModuleError = DateTime.MinValue;
            LastExceptionDetails = "";
            LastExtraInfo = "";
            this.ChangeCount = 0;
            this.FileCount = -1;
            Progress = new Int64[2];
            Progress[0] = 0;
            Progress[1] = 0;
            this.WritingFile = "";
            this.OldPath = "";
            DoBackupNow = false;
            DoRestoreNow = false;
            this.TookCheckYet = false;
            FoundFolderMissing = new List<string>();

            CheckUponBackupOnly = false;
            IsBackupDeviceFAT = false;
            IsSourceNetworkDrive = false;
            UNCBackupPath = "";

            PostponedData = new PostponedClass();

            MarkForDeletion = false;


            WriteToTemp = false;

            VSSResult = Definitions.VSSResult.NoAttemptedVss;
            VSSPath = new List<string>();

            ClosedFileName = XMLMasterFile.GetMasterPath() + "\\" + InternalModule.ModuleName + "_closed.dat";

            AbortCheck = false;
            AbortSnapshot = false;
            AbortRestore = false;
            PendingRename = -1;
            DoNotRunCleanup = false;

            TopLevelRenames = new SortedList<string, string>();

            FileWriteLock = new object();
            LogTraceLock = new object();
            this.LogLevel = LogLevel;
            Discarding = false;

            SkippedFiles = new List<SkippedFile>();

            IllegalCharacterFiles = new List<string>();


            ModuleFileCounts = new XMLFileCounts();
            ModuleManagerLogFile = new WhLogFile();
            // Example: master path "C:\M" and module "Docs" give "C:\M\Docs" followed by
            // MODULE_ERRORLOG; AddFinalSlashToPath supplies the separator.
            ModuleManagerLogFile.FileName = (WhCopyUtilities.AddFinalSlashToPath(XMLMasterFile.GetMasterPath()) + InternalModule.ModuleName + Wormhole.Common.Properties.FileNames.Default.MODULE_ERRORLOG);
            // Opened for writing with read sharing, so the log can be read while the engine holds
            // it.
            ModuleManagerLogFile.FileOpen(true, FileAccess.Write, FileShare.Read);
            // Must stay after the log file setup, because it reports through LOG.
            InitialiseSnapshotCount();
        }

        /// <summary>
        /// Drops Verb.Low text when LogLevel is 0, while Verb.High text is always written. Each
        /// line starts with the short date and a zero-padded time, so 7:05:09 becomes "07:05:09",
        /// and ends with CRLF.
        /// </summary>
        private void LOG(Verb Verbosity, string LogText)
        {
            if (LogLevel == 0 && Verbosity == Verb.Low)
            {
                return;
            }
            if (ModuleManagerLogFile != null)
            {
                LogText = DateTime.Now.ToShortDateString() + " " + DateTime.Now.Hour.ToString("00") + ":" + DateTime.Now.Minute.ToString("00") + ":" + DateTime.Now.Second.ToString("00") + ": " + LogText + "\r\n";
                // Locked because the startup consistency thread and callers on other threads can
                // log at the same time.
                lock (LogTraceLock)
                {
                    ModuleManagerLogFile.FileWrite(LogText, true);
                }
            }
        }

        /// <summary>
        /// Reports whether the backup target can be reached. A set UNC path takes precedence over
        /// the drive of the first include entry.
        /// </summary>
        public bool LatestDriveExists()
        {
            if (UNCBackupPath != "")
            {
                return Directory.Exists(UNCBackupPath);
            }
            else
            {
                // The path's root, such as "D:\", is taken as the drive. IncludeList must be
                // non-empty.
                return Directory.Exists(Path.GetPathRoot(this.InternalModule.IncludeList[0].LatestDestPath));
            }
        }

        /// <summary>
        /// Returns false only when a successful snapshot is on record and the cached master file is
        /// found at the module's upper destination path. Every other case returns true. IncludeList
        /// must hold an entry.
        /// </summary>
        public bool FirstTime()
        {
            if (!this.FoundOneSnapshotSuccess)
            {
                LOG(Verb.High, "First time because FoundOneSnapshotSuccess = false");
                return true;
            }
            else
            {
                if (XMLMasterFile.CachedMasterFileExists(XMLFileUtilities.GetUpperDestPath(this.InternalModule.IncludeList[0], this.InternalModule.SpecialFolder)))
                {
                    return false;
                }
                else
                {
                    // The path built below only feeds the log message; the method returns true
                    // whichever file is checked. From an upper destination such as
                    // "E:\Backup\Docs" it keeps "E:\Backup", then appends the WORMHOLE_SUBDIR
                    // folder and the master file name. If that file is absent, it uses the
                    // DATA_DIR folder instead.
                    string CrashPath = XMLFileUtilities.GetUpperDestPath(this.InternalModule.IncludeList[0], this.InternalModule.SpecialFolder);
                    if (CrashPath != "")
                    {
                        CrashPath = CrashPath.Substring(0, CrashPath.LastIndexOf("\\"));
                        CrashPath = CrashPath + (CrashPath.EndsWith(@"\") ? "" : @"\") + ProductBrandManager.WORMHOLE_SUBDIR + @"\" + XMLMasterFile.GetMasterFileName();
                        if (!File.Exists(CrashPath))
                        {
                            CrashPath = XMLFileUtilities.GetUpperDestPath(this.InternalModule.IncludeList[0], this.InternalModule.SpecialFolder);
                            CrashPath = CrashPath.Substring(0, CrashPath.LastIndexOf("\\"));
                            CrashPath = CrashPath + (CrashPath.EndsWith(@"\") ? "" : @"\") + Wormhole.Common.Properties.FileNames.Default.DATA_DIR + @"\" + XMLMasterFile.GetMasterFileName();
                        }
                        LOG(Verb.High, "First time because file does not exist: " + CrashPath);
                    }
                    // Logged on every branch that reaches here, even after the more specific
                    // message above.
                    LOG(Verb.High, "First time because destpath does not exist");
                    return true;
                }
            }
        }

        /// <summary>
        /// Rebuilds the snapshot history fields from the stored results. It resets them, reads the
        /// module's results document, and walks the entries in list order, so later successes
        /// overwrite earlier ones.
        /// </summary>
        private void InitialiseSnapshotCount()
        {

            PreviousSnapshotTime = DateTime.MinValue;
            PreviousAutoSnapshotTime = DateTime.MinValue;
            FoundOneSnapshotSuccess = false;
            FoundOneSnapshotEntry = false;

            LastSnapshotInList = DateTime.MinValue;

            XMLResultsCollection ResultsAtom = new XMLResultsCollection();
            string InFile;
            Exception EXCEPTION;
            // On failure the exception is logged and the fields keep the reset values set above.
            if (XMLResultsCollectionFile.GetDocument(ref ResultsAtom, this.InternalModule.ModuleName, 1, out InFile, out EXCEPTION) == Definitions.ReturnResult.Failure)
            {
                LOG(Verb.High, "Cannot get results file!! " + EXCEPTION.Message + ", " + EXCEPTION.StackTrace);
            }
            else
            {
                if (ResultsAtom.ResultsList.Count > 0)
                {
                    FoundOneSnapshotEntry = true;
                    foreach (XMLResults Results in ResultsAtom.ResultsList)
                    {
                        if (Results.SnapshotResult == Definitions.OperationResults.Success)
                        {
                            FoundOneSnapshotSuccess = true;
                            PreviousSnapshotTime = Results.SnapshotTime;
                            if (!Results.ManualBackup)
                            {
                                // A postponed success counts from PostponedFrom, so the automatic
                                // base is the time the run was first due rather than when it
                                // finally ran.
                                if (Results.PostponedFrom != DateTime.MinValue)
                                {
                                    PreviousAutoSnapshotTime = Results.PostponedFrom;
                                }
                                else
                                {
                                    PreviousAutoSnapshotTime = Results.SnapshotTime;
                                }

                                // Removes whole seconds only, because Second excludes fractions:
                                // 14:30:45.250 becomes 14:30:00.250.
                                PreviousAutoSnapshotTime = PreviousAutoSnapshotTime.Subtract(TimeSpan.FromSeconds(PreviousAutoSnapshotTime.Second));
                            }
                        }
                    }
                }
            }

            // Read from the final entry, whether or not that entry succeeded.
            if (ResultsAtom.ResultsList.Count > 0)
            {
                LastSnapshotWasSuccess = (ResultsAtom.ResultsList[ResultsAtom.ResultsList.Count - 1].SnapshotResult == Definitions.OperationResults.Success);
                LastSnapshotInList = (ResultsAtom.ResultsList[ResultsAtom.ResultsList.Count - 1].SnapshotTime);
            }

            LOG(Verb.Low, "Initialised SnapshotCount.");
        }

        /// <summary>
        /// Discards the whole postponement record. A caller that still needs OriginalTime must call
        /// AdjustPreviousAutoTime first.
        /// </summary>
        public void PostponeCancel()
        {
            PostponedData = new PostponedClass(); //deactivated
            LOG(Verb.High, "Cancelled Postpone");
        }

        /// <summary>
        /// Decides where the automatic schedule counts from once a postponement ends. If the
        /// regular slot after OriginalTime has already passed, the base becomes SnapshotTime;
        /// otherwise it stays at OriginalTime. It reads PostponedData, so it must run before
        /// PostponeCancel.
        /// </summary>
        private void AdjustPreviousAutoTime(DateTime SnapshotTime)
        {
            DateTime DestinationTime;

            //calculate destinationtime
            if (InternalModule.Frequency == Definitions.Frequencies.Minutes_10 || InternalModule.Frequency == Definitions.Frequencies.Minutes_15)
            {
                // Example: OriginalTime 10:00 and FrequencyHoursOrMinutes 15. At 10:20 the
                // DestinationTime of 10:15 has passed, so the base becomes SnapshotTime; at 10:10
                // it stays at 10:00.
                DestinationTime = this.PostponedData.OriginalTime.AddMinutes(InternalModule.FrequencyHoursOrMinutes);
                if (DateTime.Now.CompareTo(DestinationTime) > 0)
                {
                    PreviousAutoSnapshotTime = SnapshotTime;
                    LOG(Verb.High, "Postponement trace 1");
                }
                else
                {
                    PreviousAutoSnapshotTime = this.PostponedData.OriginalTime;
                    LOG(Verb.High, "Postponement trace 2");
                }
                
            }
            else if (InternalModule.Frequency == Definitions.Frequencies.Hours_4 || InternalModule.Frequency == Definitions.Frequencies.Hours_6)
            {
                // Same rule in hours: with 4 and an OriginalTime of 08:00, any time after 12:00
                // moves the base to SnapshotTime.
                DestinationTime = this.PostponedData.OriginalTime.AddHours(InternalModule.FrequencyHoursOrMinutes);
                if (DateTime.Now.CompareTo(DestinationTime) > 0)
                {
                    PreviousAutoSnapshotTime = SnapshotTime;
                    LOG(Verb.High, "Postponement trace 3");
                }
                else
                {
                    PreviousAutoSnapshotTime = this.PostponedData.OriginalTime;
                    LOG(Verb.High, "Postponement trace 4");
                }
            }
            else
            {
                // Any other frequency always returns to the original time.
                PreviousAutoSnapshotTime = this.PostponedData.OriginalTime;
                LOG(Verb.High, "Postponement trace 5");
            }
            PreviousAutoSnapshotTime = PreviousAutoSnapshotTime.Subtract(TimeSpan.FromSeconds(PreviousAutoSnapshotTime.Second)); //remove second
        }

        /// <summary>
        /// Either records one more retry for a missed automatic snapshot, or gives up and settles
        /// the schedule through AdjustPreviousAutoTime and PostponeCancel.
        /// </summary>
        private void PostponeNormally(DateTime SnapshotTime)
        {
            // Post-increment compares the old count. Counts of 0, 1 and 2 postpone, and the call
            // that finds 3 cancels.
            if (this.PostponedData.RetryCount++ > 2)
            {
                //cancel
                LOG(Verb.High, "Too many retries... not postponing");
                AdjustPreviousAutoTime(SnapshotTime);
                PostponeCancel();
                return;
            }
            else
            {
                //postpone
                TimeSpan BlacklistTimeLeft;
                // If the module is blacklisted five minutes after SnapshotTime, no retry is
                // recorded; the schedule is settled and the record dropped.
                if (WhCopyUtilities.IsModuleBlacklisted(InternalModule, SnapshotTime.AddMinutes(5), out BlacklistTimeLeft)) //five minutes at least
                {
                    AdjustPreviousAutoTime(SnapshotTime);
                    PostponeCancel();
                    return;
                }

                // Only the first postponement sets OriginalTime. Later retries update LastAttempt
                // alone, so AdjustPreviousAutoTime still measures from the first missed time.
                if (!this.PostponedData.TryAgain)
                {
                    LOG(Verb.High, "Postponed class 1");
                    this.PostponedData.OriginalTime = SnapshotTime;
                    this.PostponedData.LastAttempt = SnapshotTime;
                    this.PostponedData.TryAgain = true;
                }
                else
                {
                    LOG(Verb.High, "Postponed class 2");    
                    this.PostponedData.LastAttempt = SnapshotTime;
                }
                return;
            }
        }

        /// <summary>
        /// Chooses how an unfinished snapshot affects scheduling. Aborted runs settle at once.
        /// First runs postpone even when manual. Other manual runs leave scheduling untouched, and
        /// other automatic runs postpone.
        /// </summary>
        public void Postpone(bool FirstTime, bool WasManualBackup, bool SnapshotWasAborted, DateTime SnapshotTime)
        {
            if (SnapshotWasAborted)
            {
                LOG(Verb.High, "Postponed class A");
                // OriginalTime is set to SnapshotTime before AdjustPreviousAutoTime runs, so every
                // branch there yields SnapshotTime with its seconds removed.
                this.PostponedData.LastAttempt = SnapshotTime;
                this.PostponedData.OriginalTime = SnapshotTime;
                AdjustPreviousAutoTime(SnapshotTime);
                PostponeCancel();
                return;
            }

            if (FirstTime)
            {
                LOG(Verb.High, "Postponed class B");
                PostponeNormally(SnapshotTime);
                return;
            }

            if (WasManualBackup)
            {
                LOG(Verb.High, "Postponed class C");
                return;
            }
            
            LOG(Verb.High, "Postponed class D");
            PostponeNormally(SnapshotTime);
        }

        /// <summary>
        /// Runs startup recovery on a new thread, so the caller does not wait through
        /// RevertSnapshotAtStartup's sleeps and reverts. The thread object is not kept.
        /// </summary>
        public void CheckConsistency()
        {
            //the caller must make sure that LatestDestpath.Count causes no exception
            if (InternalModule.IncludeList.Count > 0 && InternalModule.IncludeList[0].LatestDestPath != "")
            {
                Thread ConsistencyThread = new Thread(new ThreadStart(RevertSnapshotAtStartup));
                ConsistencyThread.Start();
            }
        }

        /// <summary>
        /// Undoes interrupted work. A consistency file triggers RevertSnapshot(true), and a history
        /// consistency file triggers HistoryFolderManager.RecoverHistory. Each marker file is
        /// deleted only after its recovery succeeds. On failure the marker is left in place and
        /// status code 4200 or 4201 is raised.
        /// </summary>
        private void RevertSnapshotAtStartup()
        {
            if (ConsistencyFileExists())
            {
                UpdateStatus(2, MethodBase.GetCurrentMethod().Name, null, Definitions.Status.Preparing, 518, null);
                Thread.Sleep(3000);

                if (this.RevertSnapshot(true))
                {
                    LOG(Verb.Low, "Deleting Consistency");
                    DeleteConsistency();
                    LOG(Verb.Low, "Deleted Consistency");
                }
                else
                {
                    UpdateStatus(2, MethodBase.GetCurrentMethod().Name, null, Definitions.Status.Idle, 4200, null);
                }

            }

            if (HistoryConsistencyExists())
            {
                UpdateStatus(2, MethodBase.GetCurrentMethod().Name, null, Definitions.Status.Preparing, 518, null);

                string HistoryError;
                // Recovery writes into the same error log stream under LogTraceLock. A LogLevel
                // above 0 passes Verb.Low as the verbosity, otherwise Verb.High.
                if (HistoryFolderManager.RecoverHistory(this.InternalModule, out HistoryError, ModuleManagerLogFile == null ? null :  ModuleManagerLogFile.FStream,
                    this.LogTraceLock, (int)(LogLevel > 0 ? Verb.Low : Verb.High)) == Definitions.ReturnResult.Failure)
                {
                    UpdateStatus(2, MethodBase.GetCurrentMethod().Name, null, Definitions.Status.Idle, 4201, new Exception(HistoryError));
                }
                else
                {
                    DeleteHistoryConsistency();
                }
            }

            Thread.Sleep(200);
            // Runs on every path, so the status ends as OK with code 519 even after a failed
            // revert or history recovery.
            UpdateStatus(2, MethodBase.GetCurrentMethod().Name, null, Definitions.Status.OK, 519, null);
        }

        /// <summary>
        /// Replays saved change lines into the watcher handlers with their recorded times, then
        /// deletes each file. Lines take the form "Type&gt;path&gt;time" or
        /// "Renamed&gt;oldPath&gt;newPath&gt;time", with the time as yyyy-MM-dd HH-mm-ss. A path
        /// ending in a backslash is a folder. Types other than Changed, Created and Renamed are
        /// replayed as Deleted.
        /// </summary>
        private void LoadOldChanges(List<string> FileNames)
        {
            TextReader Reader = null;

            string Temp;
            string eventType;
            string oldPath;
            int TotalLinesLoaded = 0;
            foreach (string FileName in FileNames)
            {
                try
                {
                    if (FileName == "")
                    {
                        continue;
                    }


                    if (File.Exists(FileName))
                    {
                        Reader = new StreamReader(FileName);

                        oldPath = ""; //for rename event

                        try
                        {
                            Temp = ((StreamReader)Reader).ReadLine();
                            // An empty first line skips the whole file; the finally block still
                            // deletes it.
                            if (Temp == null || Temp == "")
                            {
                                continue;
                            }

                        }
                        catch
                        {//an empty file
                            continue;
                        }

                        // The line cap is counted per file.
                        TotalLinesLoaded = 0;

                        while (Temp != null)
                        {
                            if (Temp.IndexOf('>') >= 0 && Temp.IndexOf('>') != -1)
                            {
                                #region eventType and old path
                                eventType = Temp.Substring(0, Temp.IndexOf('>'));
                                if (eventType != null && eventType != "")
                                {
                                    Temp = Temp.Remove(0, Temp.IndexOf('>') + 1);

                                    if (eventType == "Renamed")
                                    {
                                        // A Renamed line missing its new-path separator is
                                        // skipped: Temp no longer holds '>', so the next pass
                                        // reads the following line.
                                        if (Temp.IndexOf('>') == -1)
                                        {
                                            //invalid renamed format
                                            continue;
                                        }
                                        oldPath = Temp.Substring(0, Temp.IndexOf('>'));
                                        Temp = Temp.Remove(0, Temp.IndexOf('>') + 1);
                                    }
                                    else
                                    {
                                        oldPath = "";
                                    }

                                    if (Temp.IndexOf('>') != -1)
                                    {
                                        #endregion

                                        string path = Temp.Substring(0, Temp.IndexOf('>'));
                                        DateTime dt;
                                        Temp = Temp.Remove(0, Temp.IndexOf('>') + 1);

                                        if (Temp.EndsWith("\n"))
                                        {
                                            Temp = Temp.Substring(0, Temp.Length - 2);
                                        }
                                        if (Temp.EndsWith("\r"))
                                        {
                                            Temp = Temp.Substring(0, Temp.Length - 2);
                                        }


                                        // ParseExact throws on a malformed time. The catch below
                                        // then logs it, and the rest of that file is dropped.
                                        dt = DateTime.ParseExact(Temp, "yyyy-MM-dd HH-mm-ss", null);
                                        Temp = path;

                                        if (eventType == "Renamed")
                                        {
                                            RenamedEventArgs eUpdated;
                                            if (Temp.EndsWith("\\"))
                                            {
                                                // For folder paths the name gets a trailing
                                                // backslash appended, so the handler can still tell
                                                // it apart from a file.
                                                eUpdated = new RenamedEventArgs(WatcherChangeTypes.Renamed, WhCopyUtilities.PathGetDirectoryName(Temp), WhCopyUtilities.PathGetFileName(Temp) + "\\", oldPath);
                                            }
                                            else
                                            {
                                                eUpdated = new RenamedEventArgs(WatcherChangeTypes.Renamed, WhCopyUtilities.PathGetDirectoryName(Temp), WhCopyUtilities.PathGetFileName(Temp), oldPath);
                                            }
                                            // Passing dt keeps the time the change was recorded
                                            // with, rather than the reload time.
                                            WormWatcher_Renamed_NoEvent(eUpdated, dt);
                                        }
                                        else
                                        {
                                            WatcherChangeTypes wct;
                                            if (eventType == "Changed")
                                            {
                                                wct = WatcherChangeTypes.Changed;
                                            }
                                            else if (eventType == "Created")
                                            {
                                                wct = WatcherChangeTypes.Created;
                                            }
                                            else
                                            {
                                                wct = WatcherChangeTypes.Deleted;
                                            }

                                            FileSystemEventArgs eUpdated;
                                            if (Temp.EndsWith("\\"))
                                            {
                                                eUpdated = new FileSystemEventArgs(wct, WhCopyUtilities.PathGetDirectoryName(Temp), WhCopyUtilities.PathGetFileName(Temp) + "\\");
                                            }
                                            else
                                            {
                                                eUpdated = new FileSystemEventArgs(wct, WhCopyUtilities.PathGetDirectoryName(Temp), WhCopyUtilities.PathGetFileName(Temp));
                                            }
                                            WormWatcher_GeneralChange(dt, eUpdated);

                                        }

                                        // Post-increment means the check sees 999 on the
                                        // thousandth replayed line, so at most 1000 valid lines
                                        // are replayed from a file.
                                        if (TotalLinesLoaded++ >= 999)
                                        {//to prevent too much memory consumption
                                            break;
                                        }

                                    }
                                }
                            }
                            Temp = Reader.ReadLine();
                        }
                        // Reaching the cap also ends the loop over files, so any remaining files
                        // are neither read nor deleted.
                        if (TotalLinesLoaded >= 999)
                        {//to prevent too much memory consumption
                            break;
                        }

                    }//if file exists
                }
                catch (Exception e)
                {
                    LOG(Verb.High, "EXCEPTION: " + e.Message + ": " + e.StackTrace);
                    continue;
                }
                finally
                {
                    if (Reader != null)
                    {
                        Reader.Close();
                    }
                    // A processed file is deleted whether its replay finished or failed, so its
                    // changes are replayed at most once.
                    if (File.Exists(FileName))
                    {
                        File.Delete(FileName);
                    }
                }
            }//foreach
        }

        /// <summary>
        /// Opens the module's change log, "&lt;module&gt;.dat" in the master folder, then
        /// optionally replays earlier changes from it and from the closed-changes file. Returns
        /// Failure with ModuleLogFile null when the file cannot be opened. Also returns Failure,
        /// without clearing ModuleLogFile, when any step throws.
        /// </summary>
        public Definitions.ReturnResult OpenLogFile(bool ReloadOldChanges, bool ReloadClosedChanges)
        {
            try
            {
                ModuleLogFile = new WhLogFile();
                ModuleLogFile.FileName = XMLMasterFile.GetMasterPath() + "\\" + InternalModule.ModuleName + ".dat";

                if (File.Exists(ModuleLogFile.FileName))
                {
                    if (ReloadOldChanges)
                    {
                        // The current contents are copied to ".old" before FileOpen, so the replay
                        // reads a separate file, which LoadOldChanges then deletes.
                        File.Copy(ModuleLogFile.FileName, ModuleLogFile.FileName + ".old", true);
                    }
                }

                // FileOpen returning true is handled as failure here.
                if (ModuleLogFile.FileOpen(true, FileAccess.ReadWrite, FileShare.Read) == true)
                {
                    ModuleLogFile = null;
                    LOG(Verb.High, "Cannot open new log file");
                    return Definitions.ReturnResult.Failure;
                }

                List<string> FilesToReload = new List<string>();
                // The ".old" file is replayed before the closed-changes file.
                if (ReloadOldChanges)
                {
                    LOG(Verb.Low, "Reloading old changes: " + ModuleLogFile.FileName + ".old");
                    FilesToReload.Add(ModuleLogFile.FileName + ".old");
                }
                if (ReloadClosedChanges)
                {
                    LOG(Verb.Low, "Reloading closed changes: " + XMLMasterFile.GetMasterPath() + "\\" + InternalModule.ModuleName + "_closed.dat");
                    FilesToReload.Add(XMLMasterFile.GetMasterPath() + "\\" + InternalModule.ModuleName + "_closed.dat");
                }

                LoadOldChanges(FilesToReload);

                return Definitions.ReturnResult.Success;
            }
            catch (Exception e)
            {
                LOG(Verb.High, "Exception: " + e.Message + ", " + e.StackTrace);
                return Definitions.ReturnResult.Failure;
            }
        }

        /// <summary>
        /// Carries out one action and returns false when it cannot. That happens when the module is
        /// marked for deletion, a cancel handshake times out, opening the log or starting the
        /// watchers fails, or an exception occurs; an exception is also reported with status code
        /// 2000.
        /// </summary>
        public bool Activate(Definitions.ModuleActions Action) // from topmanager
        {
            // Pending top-level renames are dropped on Start, Erase and Reconfigure, even when the
            // module then turns out to be marked for deletion.
            switch(Action)
            {
                case Wormhole.Common.Definitions.ModuleActions.Start:
                case Wormhole.Common.Definitions.ModuleActions.Erase:
                case Wormhole.Common.Definitions.ModuleActions.Reconfigure:
                    {
                        if (this.TopLevelRenames != null)
                        {
                            this.TopLevelRenames.Clear();
                        }
                        break ;
                    }
            }

            if (this.ModuleStatus == Definitions.Status.MarkedForDeletion)
            {
                return false;
            }

            // Any action other than None cancels outstanding backup and restore requests and the
            // pending postpone retry.
            if (Action != Definitions.ModuleActions.None)
            {
                DoBackupNow = false;
            }
            if (Action != Definitions.ModuleActions.None)
            {
                DoRestoreNow = false;
            }
            if (Action != Definitions.ModuleActions.None)
            {
                PostponedData.TryAgain = false;
            }

            int Waited;
            int Waited2;
            int Waited3;
            try
            {

                switch (Action)
                {
                    case Definitions.ModuleActions.Stop:
                    case Definitions.ModuleActions.Erase:
                    case Definitions.ModuleActions.Reconfigure:
                    case Definitions.ModuleActions.Delete:
                        {
                            // Waited starts at 500 with 10 ms sleeps, which gives roughly five
                            // seconds for another thread to clear AbortCheck. On timeout the
                            // method returns false before the action itself, so the Stop, Erase or
                            // Reconfigure step below is not carried out.
                            if (this.ModuleStatus == Definitions.Status.Creating)
                            {
                                Waited = 500;
                                //need to stop check
                                this.AbortCheck = true;
                                while (this.AbortCheck)
                                {
                                    Thread.Sleep(10);
                                    if (Waited-- == 0)
                                    {
                                        break;
                                    }
                                }
                                if (this.AbortCheck)
                                {//timed out
                                    return false;
                                }
                            }

                            break;
                        }
                }

                switch (Action)
                {
                    case Definitions.ModuleActions.CancelSnapshot:
                        {
                            // Relies on the order of Definitions.Status: any status from Running
                            // to Updating counts as a snapshot in progress. Same five-second
                            // handshake with AbortSnapshot.
                            if (this.ModuleStatus >= Definitions.Status.Running && this.ModuleStatus <= Definitions.Status.Updating)
                            {
                                Waited2 = 500;
                                //need to stop check
                                this.AbortSnapshot = true;
                                while (this.AbortSnapshot)
                                {
                                    Thread.Sleep(10);
                                    if (Waited2-- == 0)
                                    {
                                        break;
                                    }
                                }
                                if (this.AbortSnapshot)
                                {//timed out
                                    return false;
                                }
                            }

                            break;
                        }

                    case Definitions.ModuleActions.Reconfigured:
                        {

                            //stop and start watchers
                            this.WormWatcherStop();
                            // Watchers are stopped and started again; the start result is not
                            // checked on this path.
                            this.WormWatcherStart();

                            break;
                        }

                    case Definitions.ModuleActions.Start:
                        {
                            // An existing change log is kept. Otherwise a new one is opened with
                            // old and closed changes replayed, before the watchers start.
                            if (this.ModuleLogFile == null)
                            {
                                this.ModuleLogFile = new WhLogFile();
                                if (OpenLogFile(true, true) == Definitions.ReturnResult.Failure)
                                {
                                    this.ModuleLogFile = null;
                                    LOG(Verb.Low, "Cannot open log file");
                                    return false;
                                }

                            }

                            // On failure the watchers are stopped again and the module is
                            // disabled.
                            if (!this.WormWatcherStart())
                            {
                                LOG(Verb.Low, "Cannot start filesystem watchers");
                                this.WormWatcherStop();
                                ModuleStatus = Definitions.Status.Disabled;
                                return false;
                            }

                            ModuleStatus = Definitions.Status.OK;
                            break;


                        }

                    case Definitions.ModuleActions.Backup:
                        {
                            this.DoBackupNow = true;
                            break;
                        }

                    case Definitions.ModuleActions.Postpone:
                        {
                            // Treated as an aborted snapshot at the current time, so the schedule
                            // settles at once and no retry is kept.
                            Postpone(false, false, true, DateTime.Now);
                            break;
                        }

                    #region stop
                    case Definitions.ModuleActions.Stop:
                        {
                            //stop module watchers

                            WormWatcherStop();
                            ModuleStatus = Definitions.Status.Disabled;

                            break;
                        }

                    case Definitions.ModuleActions.Erase:
                        {
                            //stop module watchers

                            WormWatcherStop();
                            if (this.ModuleLogFile != null)
                            {
                                this.ModuleLogFile.FileClose();
                            }
                            // The log is closed before deletion. A failed delete, including a null
                            // ModuleLogFile, is swallowed and the module is still disabled.
                            try
                            {
                                System.IO.File.Delete(ModuleLogFile.FileName);
                            }
                            catch (Exception ExceptionEvent)
                            {
                            }
                            ModuleStatus = Definitions.Status.Disabled;

                            break;
                        }


                    #endregion

                    case Definitions.ModuleActions.Reconfigure:
                        {
                            //stop module watchers
                            //reconfigure
                            //start module watchers

                            WormWatcherStop();
                            if (this.ModuleLogFile != null)
                            {
                                this.ModuleLogFile.FileClose();
                            }
                            try
                            {
                                System.IO.File.Delete(ModuleLogFile.FileName);
                            }
                            catch (Exception ExceptionEvent)
                            {
                            }
                            this.ModuleLogFile = new WhLogFile();
                            // Reopened without replay, so changes recorded before the reconfigure
                            // are discarded along with the deleted file.
                            if (OpenLogFile(false, false) == Definitions.ReturnResult.Failure)
                            {
                                this.ModuleLogFile = null;
                                return false;
                            }
                            if (!WormWatcherStart())
                            {
                                WormWatcherStop();
                                ModuleStatus = Definitions.Status.Disabled;
                                return false;

                            }

                            ModuleStatus = Definitions.Status.OK;


                            break;
                        }

                    case Definitions.ModuleActions.Restore:
                        {
                            this.DoRestoreNow = true;

                            break;
                        }
                    case Definitions.ModuleActions.CancelRestore:
                        {
                            // Same handshake with AbortRestore, applied only while the module is
                            // Restoring.
                            if (this.ModuleStatus == Definitions.Status.Restoring)
                            {
                                Waited3 = 500;

                                this.AbortRestore = true;
                                while (this.AbortRestore)
                                {
                                    Thread.Sleep(10);
                                    if (Waited3-- == 0)
                                    {
                                        break;
                                    }
                                }
                                if (this.AbortRestore)
                                {//timed out
                                    return false;
                                }
                            }

                            break;
                        }
                }
            }

            catch (Exception EventException)
            {
                UpdateStatus(1, MethodBase.GetCurrentMethod().Name, "", Wormhole.Common.Definitions.Status.Idle, 2000, EventException);
                return false;
            }

            return true;
        }

    }
}
