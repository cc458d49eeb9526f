/*
 * Runs the backup engine as a Windows service. OnStart opens Engine.log, reads credentials,
 * schedule permissions and the master settings, makes one ModuleManager per module, and starts a
 * five-second timer and the control host; OnStop stops these roughly in reverse order. On the
 * first tick of each new minute, the job loop runs the check and snapshot job lists, maintenance
 * and the scheduled mirror, and on every tick it serves manual backups and restores. The mirror
 * scan builds a sorted list of COPY and DELETE instructions, which SyncProcessInstructions then
 * carries out; both stop when AbortMirroring is set. All log lines are written under
 * WriteToLogLock.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Reflection;
using System.ServiceProcess;
using System.Threading;
using System.Xml.Serialization;
using Lannoto.MailNotification;
using Wormhole.Common;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("WormholeTests")]

namespace Wormhole.ServiceEngine
{
    /// <summary>
    /// The engine's start and stop, its timers and the job loop that runs checks, snapshots,
    /// restores, maintenance and the mirror.
    /// </summary>
    public partial class Engine : ServiceBase
    {
        /// <summary>
        /// Kept index-aligned with xStatus.StatusList, because StartModule adds to both in one
        /// step; the module indexes in JobList, RunSnapshot and WriteToLog refer to this list.
        /// </summary>
        List<ModuleManager> ModuleManagerList = new List<ModuleManager>();
        XMLMaster xMaster = new XMLMaster();
        LogicalDrive DestDrive;
        /// <summary>
        /// Module indexes filled by GetJobList; the timer tick snapshots each listed module and
        /// then clears the list.
        /// </summary>
        List<int> JobList = new List<int>();
        DateTime StartTime;
        bool BreakJoblist;
        bool AbortMirroring;
        string MirrorFile = "";
        long MirrorProgress;
        bool Mirroring;
        List<UNCAccessWithCredentials> CredentialsList = new List<UNCAccessWithCredentials>();
        List<ScheduleSettings> SchedulePermissions = new List<ScheduleSettings>();
        Maintenance EngineMaintenance;
        /// <summary>
        /// Guards GlobalStatus, which both the job loop and StartMirror set.
        /// </summary>
        object SendMaintenanceGlobalStatusLock = new object();
        /// <summary>
        /// Serializes writes to Engine.log; OnStart hands the same lock and log to Maintenance.
        /// </summary>
        object WriteToLogLock = new object();
        /// <summary>
        /// Held for a whole job-loop tick; OnStop takes it too, so shutdown waits for a running
        /// tick to finish.
        /// </summary>
        object JobLock = new object();
        WhLogFile ErrorLog;
        bool ThisIs64Bit = IntPtr.Size == 8;
        bool Vista2003 = Environment.OSVersion.Version.Major >= 6;
        Definitions.GlobalStatus GlobalStatus;
        EngineStatus xStatus = new EngineStatus();
        string StatusText = "";
        System.Timers.Timer JobTimer;
        /// <summary>
        /// Starts at MinValue so the first tick always counts as a new minute.
        /// </summary>
        DateTime LastMinute = DateTime.MinValue;

        /// <summary>
        /// The pending work of each module, by module index.
        /// </summary>
        class EngineStatus
        {
            public List<ModuleStatusEntry> StatusList = new List<ModuleStatusEntry>();
        }

        class ModuleStatusEntry
        {
            public Definitions.PendingStatus PendingStatus = Definitions.PendingStatus.None;
        }

        static void Main()
        {
            ServiceBase.Run(new ServiceBase[] { new Engine() });
        }

        public Engine()
        {
            ServiceName = ProductBrandManager.ServiceName;
        }

        static string SchedulePermissionsFile
        {
            get { return Path.Combine(XMLMasterFile.GetMasterPath(), "SchedulePermissions.xml"); }
        }

        protected override void OnStart(string[] args)
        {
            // Registered first so that a crash anywhere later in startup still leaves a crash
            // dump.
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
            StartTime = DateTime.Now;
            Directory.CreateDirectory(XMLMasterFile.GetMasterPath());
            ErrorLog = new WhLogFile();
            ErrorLog.FileName = WhCopyUtilities.AddFinalSlashToPath(XMLMasterFile.GetMasterPath()) + "Engine.log";
            // FileShare.Read lets other processes read the log while the engine keeps it open for
            // writing.
            ErrorLog.FileOpen(false, FileAccess.Write, FileShare.Read);
            FTRACE("Engine starting");
            LoadCredentials();
            // A missing or unreadable permissions file leaves an empty list, so
            // GetScheduleSettings finds no entry and manual backups are not refused.
            try
            {
                using (StreamReader r = new StreamReader(SchedulePermissionsFile))
                {
                    SchedulePermissions = (List<ScheduleSettings>)new XmlSerializer(typeof(List<ScheduleSettings>)).Deserialize(r);
                }
            }
            catch
            {
                SchedulePermissions = new List<ScheduleSettings>();
            }
            // Master settings that cannot be read are replaced by an empty default, so the engine
            // still starts.
            if (XMLMasterFile.GetDocument(out xMaster) != Definitions.ReturnResult.Success)
            {
                xMaster = new XMLMaster();
            }
            // The backups' place must be known before a half-done snapshot can be rolled back.
            bool Detached = XMLFileUtilities.GetAttachedDrive(ref xMaster, out DestDrive, true);
            foreach (XMLModule Module in xMaster.ModuleList)
            {
                foreach (XMLInclude Include in Module.IncludeList)
                {
                    // Latest paths are filled in here only when the drive is attached; otherwise
                    // RunSnapshot fills them once the drive is back.
                    if (!Detached && Include.LatestDestPath == "")
                    {
                        Include.LatestDestPath = XMLFileUtilities.GetLatestDestPath(ref xMaster, Module.ModuleName, Include, ref DestDrive, Module.SpecialFolder);
                    }
                }
                StartModule(Module);
            }
            EngineMaintenance = new Maintenance(xMaster, ref WriteToLogLock, ref ErrorLog, CredentialsList);
            MailNotificationEngine.InitializeLogFile();
            MailNotificationEngine.EnableNotifications();
            MailNotificationEngine.EmailSentEvent += new EmailSentEventHandler(MailEngine_EmailSentEvent);
            // The timer fires every 5000 ms; LastMinute limits the scheduled work to once per
            // minute, while manual requests are polled on every tick.
            JobTimer = new System.Timers.Timer(5000);
            JobTimer.Elapsed += new System.Timers.ElapsedEventHandler(JobTimer_Elapsed);
            JobTimer.Start();
            // The control host is started last, after the modules and the timer exist.
            Wormhole.Interface.ServiceControlAccessHost.Start(new ServiceControlAccess(this));
            FTRACE("Engine started with " + ModuleManagerList.Count.ToString() + " modules");
        }

        protected override void OnStop()
        {
            FTRACE("Engine stopping");
            // Stopping the host and the timer first keeps new requests and ticks from starting;
            // AbortMirroring and AbortMaintenance ask work that is already running to stop.
            Wormhole.Interface.ServiceControlAccessHost.Stop();
            JobTimer.Stop();
            AbortMirroring = true;
            EngineMaintenance.AbortMaintenance = true;
            foreach (ModuleManager mm in ModuleManagerList)
            {
                mm.Activate(Definitions.ModuleActions.CancelSnapshot);
                mm.Activate(Definitions.ModuleActions.Stop);
            }
            // A tick that is already running still holds JobLock; waiting for it here keeps the
            // log and maintenance from being closed while that tick uses them.
            lock (JobLock)
            {
                MailNotificationEngine.DisableNotifications();
                MailNotificationEngine.EmailSentEvent -= new EmailSentEventHandler(MailEngine_EmailSentEvent);
                LogProvider.CloseLog();
                EngineMaintenance.Dispose();
                FTRACE("Engine stopped");
                ErrorLog.FileClose();
            }
        }

        /// <summary>
        /// Makes the manager of one module, rolls back a snapshot that a crash left half done,
        /// and starts its watchers.
        /// </summary>
        private ModuleManager StartModule(XMLModule Module)
        {
            ModuleManager mm = new ModuleManager(Module, xMaster.LogTraces);
            mm.StatusChanged += new OnStatusChanged(Module_StatusChanged);
            ModuleManagerList.Add(mm);
            // Added in the same step as the manager so that StatusList entry i stays the status of
            // ModuleManagerList[i].
            xStatus.StatusList.Add(new ModuleStatusEntry());
            // The consistency check runs before Start, so the rollback is done before the watchers
            // begin.
            mm.CheckConsistency();
            mm.Activate(Definitions.ModuleActions.Start);
            return mm;
        }

        private void Module_StatusChanged(object sender, OnStatusChangedEventArgs EventArgs)
        {
            TRACE(((ModuleManager)sender).InternalModule.ModuleName + ": " + EventArgs.ToString());
        }

        /// <summary>
        /// An unhandled crash leaves CrashDump.dat in the master folder, so that the monitor
        /// restarts the engine.
        /// </summary>
        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            try
            {
                // Any failure while writing the dump is swallowed, so the handler cannot throw
                // itself.
                File.WriteAllText(WhCopyUtilities.AddFinalSlashToPath(XMLMasterFile.GetMasterPath()) + "CrashDump.dat", DateTime.Now.ToString() + ": " + e.ExceptionObject.ToString());
            }
            catch
            {
            }
        }

        private void JobTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // System.Timers.Timer can raise Elapsed again while an earlier tick is still running;
            // such a tick returns at once instead of queueing behind it.
            if (!Monitor.TryEnter(JobLock))
            {
                return;
            }
            try
            {
                DateTime Now = DateTime.Now;
                // Seconds are dropped: ticks at 10:15:05 and 10:15:55 both give 10:15:00, so only
                // the first tick of a minute passes the test below.
                DateTime Minute = new DateTime(Now.Year, Now.Month, Now.Day, Now.Hour, Now.Minute, 0);
                SortedList<int, bool> ScheduleTypes;
                if (Minute != LastMinute)
                {
                    LastMinute = Minute;
                    // The list from the false call goes to ProcessCheckJobList and the list from
                    // the true call goes to RunSnapshot, so a minute's checks run before its
                    // snapshots.
                    GetJobList(false, Now, out ScheduleTypes);
                    if (JobList.Count > 0)
                    {
                        ProcessCheckJobList();
                    }
                    GetJobList(true, Now, out ScheduleTypes);
                    // A copy is enumerated so that JobList can change during the snapshots without
                    // breaking the loop.
                    foreach (int i in new List<int>(JobList))
                    {
                        RunSnapshot(i, Minute);
                    }
                    JobList.Clear();
                    if (EngineMaintenance.DoMaintenance(Now))
                    {
                        // The status is sent on a separate thread so the loop does not wait for
                        // it.
                        new Thread(SendMaintenanceGlobalStatusThread).Start();
                    }
                    // An empty rDeviceID turns the mirror off; because this sits in the
                    // once-per-minute block, the mirror starts at most once at the set hour and
                    // minute.
                    if (xMaster.rDeviceID != "" && xMaster.rFrequencyHour == Now.Hour && xMaster.rFrequencyMinute == Now.Minute)
                    {
                        StartMirror();
                    }
                }
                for (int i = 0; i < ModuleManagerList.Count; i++)
                {
                    if (ModuleManagerList[i].DoBackupNow)
                    {
                        // The fraction of a second is cut off: 10:15:42.738 becomes 10:15:42.000.
                        RunSnapshot(i, Now.AddTicks(-(Now.Ticks % TimeSpan.TicksPerSecond)));
                    }
                    if (ModuleManagerList[i].DoRestoreNow)
                    {
                        ModuleManagerList[i].RestoreNow();
                    }
                }
                // GlobalStatus is set to Idle only when neither maintenance nor a mirror is
                // running.
                if (!EngineMaintenance.DoingMaintenance && !Mirroring)
                {
                    lock (SendMaintenanceGlobalStatusLock)
                    {
                        GlobalStatus = Definitions.GlobalStatus.Idle;
                    }
                }
            }
            catch (Exception ex)
            {
                FTRACE("Exception in the job loop: " + ex.Message + ", " + ex.StackTrace);
            }
            finally
            {
                // Released in finally so that an exception in one tick does not block all later
                // ticks.
                Monitor.Exit(JobLock);
            }
        }

        /// <summary>
        /// Takes one snapshot of a module: the change log is closed off, renames are resolved,
        /// the snapshot runs and the changes skipped meanwhile are logged again.
        /// </summary>
        private void RunSnapshot(int Index, DateTime SnapshotTime)
        {
            ModuleManager mm = ModuleManagerList[Index];
            ScheduleSettings SchedSettings;
            // Only a manual run (DoBackupNow) with a permission entry whose AllowManual is false
            // is refused; a module with no entry may always be backed up. DoBackupNow is cleared
            // so the next tick does not try again.
            if (mm.DoBackupNow && GetScheduleSettings(mm.InternalModule.ModuleName, out SchedSettings) && !SchedSettings.AllowManual)
            {
                FTRACE("Module: " + mm.InternalModule.ModuleName + " cannot be backed up because permission is denied.");
                mm.DoBackupNow = false;
                return;
            }
            // The drive is looked up again for each snapshot. A true result is treated as the
            // device being unavailable and logged as information, which WriteToLog writes only
            // when traces are on.
            if (XMLFileUtilities.GetAttachedDrive(ref xMaster, out DestDrive, true))
            {
                WriteToLog((int)Definitions.Errors.INFORMATION, MethodBase.GetCurrentMethod().Name, Index, (int)Definitions.Errors.DEVICE_IS_UNAVAILABLE);
                mm.DoBackupNow = false;
                return;
            }
            foreach (XMLInclude Include in mm.InternalModule.IncludeList)
            {
                if (Include.LatestDestPath == "")
                {
                    Include.LatestDestPath = XMLFileUtilities.GetLatestDestPath(ref xMaster, mm.InternalModule.ModuleName, Include, ref DestDrive, mm.InternalModule.SpecialFolder);
                }
            }
            mm.UNCBackupPath = xMaster.UNCBackupPath;
            // One empty VSS path per include keeps VSSPath's indexes aligned with IncludeList.
            mm.VSSPath.Clear();
            foreach (XMLInclude Include in mm.InternalModule.IncludeList)
            {
                mm.VSSPath.Add("");
            }
            // Skipped for a module's first snapshot; a manual run also looks for changes before
            // the log is rotated.
            if (!mm.FirstTime())
            {
                if (mm.DoBackupNow)
                {
                    mm.CheckForChanges();
                }
                mm.RotateLogFile();
                mm.CheckRenames();
            }
            XMLResults Result;
            long FreeSpace;
            // A FreeSpace string that cannot be parsed leaves FreeSpace at 0.
            long.TryParse(DestDrive.FreeSpace, out FreeSpace);
            FTRACE("Snapshot of " + mm.InternalModule.ModuleName + " started");
            mm.TakeSnapshot(SnapshotTime, FreeSpace, out Result);
            mm.ReaddSkippedFiles();
            // A null result sends no mail and trims nothing, and the trace below then shows an
            // empty result.
            if (Result != null)
            {
                // The mail settings are read again, as the manager may have changed them.
                MailNotificationEngine.EnableNotifications();
                MailNotificationEngine.QueueNotification(new List<XMLResults>() { Result });
                if (Result.SnapshotResult == Definitions.OperationResults.Successful)
                {
                    // Old snapshots are trimmed only after a successful snapshot.
                    EngineMaintenance.TrimSnapshots(mm.InternalModule.ModuleName);
                }
            }
            FTRACE("Snapshot of " + mm.InternalModule.ModuleName + " ended: " + (Result == null ? "" : Result.SnapshotResult.ToString()));
            // Runs after every snapshot that gets this far, whatever its result.
            CheckCachedXMLMaster();
        }

        /// <summary>
        /// Mirrors the backups to the 2nd drive on a thread of its own.
        /// </summary>
        internal bool StartMirror()
        {
            LogicalDrive Redundant = new LogicalDrive();
            // Refused while a mirror is running, or when the lookup of rDeviceID returns true,
            // which ends here without mirroring.
            if (Mirroring || Hardware.GetSingleLogicalDrive(ref Redundant, xMaster.rDeviceID))
            {
                return false;
            }
            // Mirroring is set before the thread starts, so a second call made right away is
            // refused.
            Mirroring = true;
            AbortMirroring = false;
            lock (SendMaintenanceGlobalStatusLock)
            {
                GlobalStatus = Definitions.GlobalStatus.Mirroring;
            }
            new Thread(delegate ()
            {
                try
                {
                    SyncRedundantDrive(Redundant);
                }
                finally
                {
                    // Reset in finally so that a failed sync does not block later mirrors; a later
                    // tick then sets GlobalStatus back to Idle.
                    Mirroring = false;
                }
            }).Start();
            return true;
        }

        private void FTRACE(string LogText)
        {
            lock (WriteToLogLock)
            {
                try
                {
                    // Lines take the form "6| date time~ TRACE^ text", the same shape WriteToLog
                    // uses with a severity and a module; write errors are swallowed so tracing
                    // never throws.
                    ErrorLog.FileWrite("6| " + DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToString("HH:mm:ss") + "~ TRACE^ " + LogText + "\r\n", true);
                }
                catch
                {
                }
            }
        }

        private void TRACE(string LogText)
        {
            if (xMaster.LogTraces > 0)
            {
                FTRACE(LogText);
            }
        }

        private void WriteStatus(string Text)
        {
            // StatusText keeps the last status; every status is also logged, whatever LogTraces
            // is.
            StatusText = Text;
            FTRACE("STATUS: " + Text);
        }

        /// <summary>
        /// Logs an engine message; ModuleIndex -1 is the engine itself. Warnings are always written,
        /// messages and information only when traces are on.
        /// </summary>
        private void WriteToLog(int Severity, string Method, int ModuleIndex, int Code, string Extra = null, Exception Ex = null)
        {
            if (Severity != (int)Definitions.Errors.WARN && xMaster.LogTraces == 0)
            {
                return;
            }
            // An index outside the list, such as -1, is reported as the engine.
            string Module = ModuleIndex < 0 || ModuleIndex >= ModuleManagerList.Count ? "Engine" : ModuleManagerList[ModuleIndex].InternalModule.ModuleName;
            if (Module == "Engine" && Severity == (int)Definitions.Errors.WARN)
            {
                // Counts the warnings logged for the engine itself.
                EngineMessageCount++;
            }
            lock (WriteToLogLock)
            {
                try
                {
                    ErrorLog.FileWrite(Severity.ToString() + "| " + DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToString("HH:mm:ss") + "~ " + Method + "^ " + Module + ": "
                        + StatusMessages.TranslateError(Code) + (Extra == null ? "" : " " + Extra) + (Ex == null ? "" : " " + Ex.Message + ", " + Ex.StackTrace) + "\r\n", true);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Keeps the copy of the master settings on the destination up to date.
        /// </summary>
        private void CheckCachedXMLMaster()
        {
            try
            {
                // Needs at least one module and a known drive. The path comes from the first
                // module's first include, so an empty include list throws and ends in the catch
                // below.
                if (ModuleManagerList.Count == 0 || DestDrive == null)
                {
                    return;
                }
                string Upper = XMLFileUtilities.GetUpperDestPath(ModuleManagerList[0].InternalModule.IncludeList[0], ModuleManagerList[0].InternalModule.SpecialFolder);
                // The upper destination path loses its final slash, is cut to its parent folder,
                // and that folder gets a final slash.
                string Global = WhCopyUtilities.AddFinalSlashToPath(WhCopyUtilities.PathGetDirectoryName(WhCopyUtilities.RemoveFinalSlashFromPath(Upper)));
                // A true result is taken to mean the write failed.
                if (XMLMasterFile.SetCachedDocument(ref xMaster, Global + ProductBrandManager.WORMHOLE_SUBDIR))
                {
                    FTRACE("Cannot write the cached master to " + Global);
                }
            }
            catch (Exception e)
            {
                FTRACE("Exception in CheckCachedXMLMaster: " + e.Message);
            }
        }

        /// <summary>
        /// The user's permissions for a module's automatic and manual backups; false when none are set.
        /// </summary>
        private bool GetScheduleSettings(string ModuleName, out ScheduleSettings Settings)
        {
            // The first entry whose name matches exactly (case-sensitive) is used.
            Settings = SchedulePermissions.Find(delegate (ScheduleSettings s) { return s.ModuleName == ModuleName; });
            return Settings != null;
        }

        /// <summary>
        /// Compares the backups with the mirror and lists what to do: "COPY" for a file that is
        /// new or changed, "DELETE" for one that is gone from the backups, keyed by mirror path.
        /// </summary>
        private Definitions.ReturnResult SyncRedundantDriveScanChanges(string SourceRoot, string DestRoot, ref long FileCount, ref long DeletedCount, ref long CompletedSize,
            SortedDictionary<string, string> Instructions, bool SimpleCopyOnly, List<string> Errors)
        {
            try
            {
                string Source = WhCopyUtilities.AddFinalSlashToPath(SourceRoot);
                string Dest = WhCopyUtilities.AddFinalSlashToPath(DestRoot);
                // The mirror folder is created even during the scan, so the later listing of Dest
                // cannot fail on a missing folder.
                Directory.CreateDirectory(Dest);
                // Subfolders are scanned depth-first before this folder's files; an abort or a
                // failed subtree returns FAILURE all the way up.
                foreach (string Dir in Directory.GetDirectories(Source))
                {
                    if (AbortMirroring)
                    {
                        return Definitions.ReturnResult.FAILURE;
                    }
                    string Name = WhCopyUtilities.PathGetFileName(Dir);
                    if (SyncRedundantDriveScanChanges(Dir, Dest + Name, ref FileCount, ref DeletedCount, ref CompletedSize, Instructions, SimpleCopyOnly, Errors) == Definitions.ReturnResult.FAILURE)
                    {
                        return Definitions.ReturnResult.FAILURE;
                    }
                }
                foreach (string File in Directory.GetFiles(Source))
                {
                    FileInfo Src = new FileInfo(File);
                    FileInfo Dst = new FileInfo(Dest + Src.Name);
                    // During the scan MirrorProgress counts files; SyncProcessInstructions later
                    // adds the copied bytes to it.
                    MirrorFile = Src.FullName;
                    MirrorProgress++;
                    // A file is copied when it is missing, has another length, or (unless
                    // SimpleCopyOnly is set) has another UTC write time. For example, the same
                    // size with a one-second time difference gives COPY, but with SimpleCopyOnly
                    // it gives nothing.
                    if (!Dst.Exists || Dst.Length != Src.Length || (!SimpleCopyOnly && Dst.LastWriteTimeUtc != Src.LastWriteTimeUtc))
                    {
                        // Keyed by mirror path, so a later entry for the same path replaces an
                        // earlier one; the source path follows the first '>'.
                        Instructions[Dst.FullName] = "COPY>" + Src.FullName;
                        // Totals the bytes that need copying.
                        CompletedSize += Src.Length;
                    }
                }
                foreach (string Dir in Directory.GetDirectories(Dest))
                {
                    // A mirror folder with no backup counterpart is later removed as a whole; its
                    // contents are never scanned, because recursion follows only the backup's
                    // folders.
                    if (!Directory.Exists(Source + WhCopyUtilities.PathGetFileName(Dir)))
                    {
                        Instructions[Dir] = "DELETEDIR>";
                        DeletedCount++;
                    }
                }
                foreach (string File in Directory.GetFiles(Dest))
                {
                    if (!System.IO.File.Exists(Source + WhCopyUtilities.PathGetFileName(File)))
                    {
                        Instructions[File] = "DELETE>";
                        DeletedCount++;
                    }
                }
                return Definitions.ReturnResult.SUCCESS;
            }
            catch (Exception e)
            {
                // The error is recorded and FAILURE is returned, which also stops the caller's
                // loop.
                Errors.Add(DateTime.Now.ToString() + ":  Cannot scan " + SourceRoot + ": " + e.Message);
                return Definitions.ReturnResult.FAILURE;
            }
        }

        /// <summary>
        /// Carries out the mirror's instructions; a file that fails is listed and the rest go on.
        /// </summary>
        private Definitions.ReturnResult SyncProcessInstructions(SortedDictionary<string, string> Instructions, List<string> Errors, long CompletedSize)
        {
            foreach (KeyValuePair<string, string> Instruction in Instructions)
            {
                // The abort flag is checked before each instruction; an abort records one error
                // and returns FAILURE.
                if (AbortMirroring)
                {
                    Errors.Add(DateTime.Now.ToString() + ":  Synchronization aborted");
                    return Definitions.ReturnResult.FAILURE;
                }
                MirrorFile = Instruction.Key;
                try
                {
                    // Split at the first '>' only: "COPY>path" gives COPY and the whole source
                    // path, while "DELETE>" gives DELETE and an empty part.
                    string[] Parts = Instruction.Value.Split(new char[] { '>' }, 2);
                    if (Parts[0] == "COPY")
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(Instruction.Key));
                        File.Copy(Parts[1], Instruction.Key, true);
                        // The source's write time is copied too, so the next scan's time
                        // comparison finds the two files equal.
                        File.SetLastWriteTimeUtc(Instruction.Key, File.GetLastWriteTimeUtc(Parts[1]));
                        MirrorProgress += new FileInfo(Instruction.Key).Length;
                    }
                    else if (Parts[0] == "DELETEDIR")
                    {
                        // Removes the folder with everything in it.
                        Directory.Delete(Instruction.Key, true);
                    }
                    else
                    {
                        // Any instruction that is neither COPY nor DELETEDIR deletes a single
                        // file.
                        File.Delete(Instruction.Key);
                    }
                }
                catch (Exception e)
                {
                    // A failed instruction is recorded and the remaining instructions still run.
                    Errors.Add(DateTime.Now.ToString() + ":  Cannot synchronize " + Instruction.Key + ": " + e.Message);
                }
            }
            // Returns SUCCESS even when some instructions failed; those failures appear only in
            // Errors.
            return Definitions.ReturnResult.SUCCESS;
        }
    }
}
