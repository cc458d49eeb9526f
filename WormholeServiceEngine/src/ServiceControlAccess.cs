/*
 * Serves the manager's requests against the running engine. Each public method looks up a module
 * or the master settings on Host, acts on them, and answers with a ReturnResult, mostly with a
 * message for the user. The methods that add, change or remove modules, or change permissions or
 * destination settings, hold Host.LinkLock for the whole change, and most of them then write the
 * master through SaveMaster. Saved turns a failed write into the caller's own failure code. Module
 * lists are replaced by edited copies instead of being changed in place, and pending changes are
 * read straight from the module's log file.
 */
#region Using directives
using System;
using System.Collections.Generic;
using System.IO;
using System.ServiceProcess;
using System.Xml.Serialization;
using Wormhole.Common;
using Wormhole.Common.Properties;
using Wormhole.Interface;

#endregion

namespace Wormhole.ServiceEngine
{
    /// <summary>
    /// Signature for status-change notifications; handlers receive the sender and an
    /// OnStatusChangedEventArgs with the change details.
    /// </summary>
    public delegate void OnStatusChanged(object sender, OnStatusChangedEventArgs EventArgs);

    public partial class Engine : ServiceBase
    {
        /// <summary>
        /// The engine as the manager reaches it (see ServiceControlAccessHost). Calls come on
        /// remoting threads while the job loop runs; they take LinkLock and never wait for the
        /// job loop's JobLock, so they are answered while a backup runs.
        /// </summary>
        public class ServiceControlAccess : ServiceControlAccessBase, IServiceControlAccess
        {
            /// <summary>
            /// Milliseconds that ListLogicalDrives waits for the drive scan before it answers
            /// Cancelled; 5000 is five seconds.
            /// </summary>
            private const int DriveListTimeout = 5000;
            private readonly Engine Host;
            /// <summary>
            /// The list from the last scan that finished. It starts empty, so a timeout before any
            /// scan has completed hands back an empty list with Cancelled.
            /// </summary>
            private List<LogicalDrive> LastDrives = new List<LogicalDrive>();

            /// <summary>
            /// The link of Host; Host's modules must be loaded.
            /// </summary>
            public ServiceControlAccess(Engine Host)
            {
                this.Host = Host;
                // StartLink is called once, when the access object is made, before any request can
                // reach it.
                Host.StartLink();
            }

            /// <summary>
            /// The engine's state, from memory only.
            /// </summary>
            public Wormhole.Interface.EngineStatus GetStatus()
            {
                return Host.LinkStatus();
            }

            /// <summary>
            /// The master settings with the modules as they run.
            /// </summary>
            public XMLMaster GetMaster()
            {
                return Host.xMaster;
            }

            /// <summary>
            /// The drives; past the time limit, Cancelled with the last complete list.
            /// </summary>
            public Definitions.ReturnResult ListLogicalDrives(bool NoTimeout, out List<LogicalDrive> Drives)
            {
                // The scan runs through the delegate's BeginInvoke, so the wait below can give up
                // without stopping it. A scan that outlives the limit keeps running, its result is
                // never collected, and LastDrives is not updated from it.
                Func<List<LogicalDrive>> List = Hardware.GetLogicalDrives;
                IAsyncResult Call = List.BeginInvoke(null, null);
                // With NoTimeout the wait is skipped and EndInvoke below blocks until the scan
                // ends. Otherwise WaitOne returns false after DriveListTimeout and the cached list
                // is returned.
                if (!NoTimeout && !Call.AsyncWaitHandle.WaitOne(DriveListTimeout))
                {
                    Drives = LastDrives;
                    return Definitions.ReturnResult.Cancelled;
                }
                Drives = List.EndInvoke(Call);
                // Only a completed scan refreshes the list that later timeouts fall back on.
                LastDrives = Drives;
                return Definitions.ReturnResult.Success;
            }

            /// <summary>
            /// Start, Stop, Backup, CancelSnapshot or CancelRestore through the module's Activate.
            /// </summary>
            public Definitions.ReturnResult ModuleAction(string ModuleName, Definitions.ModuleActions Action, bool Flag, out string Message)
            {
                ModuleManager mm = Host.FindModule(ModuleName);
                // mm == null short-circuits, so Activate is only called on a module that was
                // found; a false Activate gets the generic message below.
                if (mm == null || !mm.Activate(Action))
                {
                    Message = mm == null ? NoModule(ModuleName) : "The request (" + Action.ToString() + ") could not be carried out for " + ModuleName + ".";
                    return Definitions.ReturnResult.Failure;
                }
                // Only Start and Stop write the master afterwards. If that write fails, the module
                // is still switched, but the caller gets Failure with the message from Saved.
                if (Action == Definitions.ModuleActions.Start || Action == Definitions.ModuleActions.Stop)
                {
                    return Saved(Host.SaveMaster(), ModuleName + (Action == Definitions.ModuleActions.Start ? " is switched on." : " is switched off."), Definitions.ReturnResult.Failure, out Message);
                }
                Message = Action == Definitions.ModuleActions.Backup ? "The backup of " + ModuleName + " starts in a moment." : ModuleName + ": " + Action.ToString() + " done.";
                return Definitions.ReturnResult.Success;
            }

            /// <summary>
            /// Adds a module, not started; Module becomes the module as the engine keeps it.
            /// </summary>
            public Definitions.ReturnResult AddModule(ref XMLModule Module, bool LastInBatch, out string Message)
            {
                // The lock makes the name check and the append one step, so two AddModule calls
                // with the same name cannot both pass the check.
                lock (Host.LinkLock)
                {
                    if (Host.FindModule(Module.ModuleName) != null)
                    {
                        Message = "A backup set named " + Module.ModuleName + " exists already.";
                        return Definitions.ReturnResult.Failure;
                    }
                    ModuleManager mm = new ModuleManager(Module, Host.xMaster.LogTraces);
                    // Both handlers are attached before the module is put into ModuleManagerList,
                    // so Host hears its status changes from the moment other code can reach it.
                    mm.StatusChanged += new OnStatusChanged(Host.Module_StatusChanged);
                    mm.StatusChanged += new OnStatusChanged(Host.Link_StatusChanged);
                    // Copies replace the lists, so the job loop never sees one change under it
                    Host.xStatus.StatusList = new List<ModuleStatusEntry>(Host.xStatus.StatusList) { new ModuleStatusEntry() };
                    // Both lists gain one item at the end, so the new status entry and the new
                    // module take the same position if the two lists were in step before.
                    Host.ModuleManagerList = new List<ModuleManager>(Host.ModuleManagerList) { mm };
                    Module = mm.InternalModule;
                    // AddModule writes the master on every call, whatever LastInBatch says. A
                    // failed write leaves the module added in memory and answers Failure.
                    return Saved(Host.SaveMaster(), Module.ModuleName + " is added.", Definitions.ReturnResult.Failure, out Message);
                }
            }

            /// <summary>
            /// Gives the module new settings and restarts its watchers on them.
            /// </summary>
            public Definitions.ReturnResult ModifyModuleDetails(ref XMLModule Module, bool LastInBatch, out string Message)
            {
                lock (Host.LinkLock)
                {
                    ModuleManager mm = Host.FindModule(Module.ModuleName);
                    // IsBusy refuses the change while a backup or restore is flagged or running
                    // for this module.
                    if (mm == null || IsBusy(mm))
                    {
                        Message = mm == null ? NoModule(Module.ModuleName) : Module.ModuleName + " is busy; try again when its backup or restore has ended.";
                        return Definitions.ReturnResult.Failure;
                    }
                    // Settings is a new object filled by CopyModules, so the engine does not keep
                    // the caller's object itself.
                    XMLModule Settings = new XMLModule();
                    XMLModule.CopyModules(Module, ref Settings);
                    // An incoming include with an empty LatestDestPath takes the one the running
                    // module has for the same Path. For example, resending C:\Docs with an empty
                    // LatestDestPath keeps where C:\Docs already goes, while a path with no match
                    // stays "". Paths are compared with ==, so case matters.
                    foreach (XMLInclude Include in Settings.IncludeList)
                    {
                        XMLInclude Old = mm.InternalModule.IncludeList.Find(i => i.Path == Include.Path);
                        if (Include.LatestDestPath == "" && Old != null)
                        {
                            Include.LatestDestPath = Old.LatestDestPath;
                        }
                    }
                    mm.InternalModule = Settings;
                    // A disabled module is not activated, so changing a switched-off module does
                    // not switch it on.
                    if (mm.ModuleStatus != Definitions.Status.Disabled)
                    {
                        mm.Activate(Definitions.ModuleActions.Reconfigured);
                    }
                    Module = Settings;
                    // When LastInBatch is false the || short-circuits: SaveMaster is not called
                    // and the result counts as written. A batch of edits thus writes the master
                    // once, on its last call.
                    return Saved(!LastInBatch || Host.SaveMaster(), Module.ModuleName + " is changed.", Definitions.ReturnResult.Failure, out Message);
                }
            }

            /// <summary>
            /// Stops the module and drops it from the master; its backups stay.
            /// </summary>
            public Definitions.ReturnResult RemoveModule(string ModuleName, bool LastInBatch, out string Message)
            {
                lock (Host.LinkLock)
                {
                    ModuleManager mm = Host.FindModule(ModuleName);
                    if (mm == null)
                    {
                        Message = NoModule(ModuleName);
                        return Definitions.ReturnResult.Failure;
                    }
                    // The flag is set before Stop and PurgeModules, so both already see the module
                    // as marked.
                    mm.MarkForDeletion = true;
                    mm.Activate(Definitions.ModuleActions.Stop);
                    Host.PurgeModules();
                    // Same batching as ModifyModuleDetails: only the last removal of a batch
                    // writes the master.
                    return Saved(!LastInBatch || Host.SaveMaster(), ModuleName + " is removed; its backups are kept.", Definitions.ReturnResult.Failure, out Message);
                }
            }

            /// <summary>
            /// Empties the module's change log; a module that was not watching stays so.
            /// </summary>
            public Definitions.ReturnResult CleanLogFile(string ModuleName, bool LastInBatch, out string Message)
            {
                lock (Host.LinkLock)
                {
                    ModuleManager mm = Host.FindModule(ModuleName);
                    // Watching is read before Reconfigure runs, so the Stop below can return a
                    // module that was not watching to that state.
                    bool Watching = mm != null && mm.WormWatcherStatus();
                    // The || chain runs in order and stops at the first true term. A busy module
                    // is not touched, and Stop runs only after a successful Reconfigure on a
                    // module that had not been watching. The master is not written here.
                    if (mm == null || IsBusy(mm) || !mm.Activate(Definitions.ModuleActions.Reconfigure) || (!Watching && !mm.Activate(Definitions.ModuleActions.Stop)))
                    {
                        Message = mm == null ? NoModule(ModuleName) : "The changes of " + ModuleName + " could not be cleared.";
                        return Definitions.ReturnResult.Failure;
                    }
                    Message = "The changes of " + ModuleName + " are cleared.";
                    return Definitions.ReturnResult.Success;
                }
            }

            /// <summary>
            /// Queues the restores for the job loop.
            /// </summary>
            public Definitions.ReturnResult RestoreModule(string ModuleName, List<XMLRestoreParameters> Parameters, out string Message)
            {
                ModuleManager mm = Host.FindModule(ModuleName);
                if (mm == null)
                {
                    Message = NoModule(ModuleName);
                    return Definitions.ReturnResult.Failure;
                }
                foreach (XMLRestoreParameters p in Parameters)
                {
                    // A non-empty LatestPath, as ConvertPathForRestore gives for a snapshot, is
                    // passed in place of SourcePath.
                    mm.QueueRestore(p.SnapshotTime, p.LatestPath != "" ? p.LatestPath : p.SourcePath, p.IsFile, p.RestorePath, p.OverWrite, p.CleanRestore);
                }
                // Activate is called once, after every entry is queued, and also when Parameters
                // is empty.
                if (!mm.Activate(Definitions.ModuleActions.Restore))
                {
                    Message = "The restore of " + ModuleName + " could not be started.";
                    return Definitions.ReturnResult.Failure;
                }
                Message = "The restore of " + ModuleName + " starts in a moment.";
                return Definitions.ReturnResult.Success;
            }

            /// <summary>
            /// The include's folder in latest, or in history (LatestPath then gets the latest one).
            /// </summary>
            public string ConvertPathForRestore(XMLInclude Include, string ModuleName, bool UseSelectedSnapshot, out string LatestPath)
            {
                // Root is a separate include, so working out a missing LatestDestPath never writes
                // into the caller's Include.
                XMLInclude Root = new XMLInclude();
                Root.Path = Include.Path;
                Root.LatestDestPath = Include.LatestDestPath;
                if (Root.LatestDestPath == "")
                {
                    LogicalDrive Drive = Host.LinkDrive;
                    XMLMaster Master = Host.xMaster;
                    // Master and Drive are locals because GetLatestDestPath takes them by ref;
                    // anything it assigns to them lands in these locals, not in Host's fields.
                    Root.LatestDestPath = XMLFileUtilities.GetLatestDestPath(ref Master, ModuleName, Include, ref Drive, false);
                }
                // The part of Path after its first backslash is put under LatestDestPath: for
                // C:\Docs\Work, Docs\Work is appended. A Path with no backslash makes IndexOf
                // return -1, so the whole Path is appended.
                string Latest = WhCopyUtilities.AddFinalSlashToPath(Root.LatestDestPath) + Include.Path.Substring(Include.Path.IndexOf('\\') + 1);
                string Upper = XMLFileUtilities.GetUpperDestPath(Root, false);
                LatestPath = UseSelectedSnapshot ? Latest : "";
                // For a snapshot, Latest is taken to be Upper\LATEST_DIR\Docs\Work. Skipping
                // Upper, the separator and LATEST_DIR leaves \Docs\Work, which is put after
                // Upper\HISTORY_DIR.
                return UseSelectedSnapshot ? Upper + "\\" + FileNames.Default.HISTORY_DIR + Latest.Substring(Upper.Length + FileNames.Default.LATEST_DIR.Length + 1) : Latest;
            }

            /// <summary>
            /// The newest Count results (-1 = all), or those after Since; oldest first.
            /// </summary>
            public Definitions.ReturnResult GetSnapshotList(string ModuleName, int Count, DateTime Since, out XMLResultsCollection Results)
            {
                Results = new XMLResultsCollection();
                string InFile;
                Exception Ex;
                // DateTime.MinValue in Since means no time filter; the whole results document is
                // then loaded (-1) and trimmed below.
                Definitions.ReturnResult Result = Since != DateTime.MinValue ? XMLResultsCollectionFile.GetDocumentTimeStamp(ref Results, ModuleName, Since, out Ex)
                    : XMLResultsCollectionFile.GetDocument(ref Results, ModuleName, -1, out InFile, out Ex);
                // The list is oldest first, so dropping from the front keeps the newest. With 10
                // results and Count 3 the first 7 are removed; Count -1 keeps all and Count 0
                // empties the list. The loader's result is returned unchanged.
                if (Count >= 0 && Results.ResultsList.Count > Count)
                {
                    Results.ResultsList.RemoveRange(0, Results.ResultsList.Count - Count);
                }
                return Result;
            }

            /// <summary>
            /// The newest Max of the module's pending changes, one per path, with their sizes.
            /// </summary>
            public Definitions.ReturnResult GetUniqueNewChanges(string ModuleName, int Max, out int TotalChanges, out XMLLog Changes)
            {
                Changes = new XMLLog();
                TotalChanges = 0;
                // An unknown module gets Failure with an empty log and TotalChanges 0.
                if (Host.FindModule(ModuleName) == null)
                {
                    return Definitions.ReturnResult.Failure;
                }
                List<XMLLogEntry> Pending = PendingChanges(ModuleName);
                // TotalChanges counts unique paths before trimming to Max, so the caller can tell
                // how many are not shown. For example, 50 paths with Max 20 give TotalChanges 50
                // and the newest 20 entries.
                TotalChanges = Pending.Count;
                if (Max >= 0 && Pending.Count > Max)
                {
                    Pending.RemoveRange(0, Pending.Count - Max);
                }
                foreach (XMLLogEntry Entry in Pending)
                {
                    // Sizes are read now, not when the change was logged. A path that no longer
                    // exists, or is a folder, gets 0.
                    Entry.FileSize = File.Exists(Entry.FileName) ? new FileInfo(Entry.FileName).Length : 0;
                }
                Changes.LogEntries = Pending;
                return Definitions.ReturnResult.Success;
            }

            /// <summary>
            /// The permissions of the modules that have any.
            /// </summary>
            public List<ScheduleSettings> GetSchedulePermissions()
            {
                return Host.SchedulePermissions;
            }

            /// <summary>
            /// Replaces the module's permissions; the persistent ones are written to SchedulePermissions.xml.
            /// </summary>
            public Definitions.ReturnResult UpdatePermissions(ScheduleSettings Settings, out string Message)
            {
                lock (Host.LinkLock)
                {
                    // The new list is built beside the old one and then swapped in, so readers of
                    // SchedulePermissions see either the old or the new list. Every earlier entry
                    // of this module is dropped, so it ends with exactly one.
                    List<ScheduleSettings> List = Host.SchedulePermissions.FindAll(s => s.ModuleName != Settings.ModuleName);
                    List.Add(Settings);
                    Host.SchedulePermissions = List;
                    try
                    {
                        using (StreamWriter Writer = new StreamWriter(SchedulePermissionsFile))
                        {
                            // The file is overwritten and holds only the Persistent entries; the
                            // others stay in memory only.
                            new XmlSerializer(typeof(List<ScheduleSettings>)).Serialize(Writer, List.FindAll(s => s.Persistent));
                        }
                    }
                    catch (Exception e)
                    {
                        // The in-memory list is already replaced when the write fails, so the new
                        // permissions apply even though the call answers Failure.
                        Message = "The permissions could not be saved: " + e.Message;
                        return Definitions.ReturnResult.Failure;
                    }
                    Message = "The permissions of " + Settings.ModuleName + " are saved.";
                    return Definitions.ReturnResult.Success;
                }
            }

            /// <summary>
            /// The module folders on the attached destination that no module has any more.
            /// </summary>
            public List<string> GetDeadSpecialFolders()
            {
                List<string> Dead = new List<string>();
                // Without a destination drive there is no global path, and the list stays empty.
                string Global = Host.LinkDrive == null ? "" : Host.GlobalPath();
                if (Global != "" && Directory.Exists(Global))
                {
                    foreach (DirectoryInfo Folder in new DirectoryInfo(Global).GetDirectories())
                    {
                        // A folder counts only if it has a LATEST_DIR subfolder and no module has
                        // its name, so other folders under the global path are left out.
                        if (Host.FindModule(Folder.Name) == null && Directory.Exists(Global + "\\" + Folder.Name + "\\" + FileNames.Default.LATEST_DIR))
                        {
                            Dead.Add(Global + "\\" + Folder.Name);
                        }
                    }
                }
                return Dead;
            }

            /// <summary>
            /// Starts the mirror to the 2nd drive; Error when it cannot start.
            /// </summary>
            public Definitions.ReturnResult SyncToMirrorDrive(out string Message)
            {
                // The empty-ID check comes first, so StartMirror is not tried without a 2nd drive.
                // Both cases answer Error, not Failure.
                if (Host.xMaster.rDeviceID == "" || !Host.StartMirror())
                {
                    Message = Host.xMaster.rDeviceID == "" ? "No 2nd drive is chosen." : "The 2nd drive is not connected, or it is being synchronized already.";
                    return Definitions.ReturnResult.Error;
                }
                Message = "The 2nd drive is being synchronized.";
                return Definitions.ReturnResult.Success;
            }

            /// <summary>
            /// Asks the running mirror to stop.
            /// </summary>
            public Definitions.ReturnResult AbortSyncToMirrorDrive(out string Message)
            {
                if (!Host.Mirroring)
                {
                    Message = "The 2nd drive is not being synchronized.";
                    return Definitions.ReturnResult.Failure;
                }
                // Only a flag is set; the call returns at once without waiting for the mirror to
                // stop.
                Host.AbortMirroring = true;
                Message = "The synchronization of the 2nd drive stops.";
                return Definitions.ReturnResult.Success;
            }

            /// <summary>
            /// Sets the daily time of the mirror.
            /// </summary>
            public Definitions.ReturnResult ModifyRedundancyFrequency(int Hour, int Minute, int Retry, out string Message)
            {
                lock (Host.LinkLock)
                {
                    Host.xMaster.rFrequencyHour = Hour;
                    Host.xMaster.rFrequencyMinute = Minute;
                    Host.xMaster.rFrequencyRetry = Retry;
                    // The values are stored as given. The message pads them to two digits, so Hour
                    // 7 and Minute 5 read 07:05, and a failed master write answers Error.
                    return Saved(Host.SaveMaster(), "The 2nd drive is synchronized daily at " + Hour.ToString("00") + ":" + Minute.ToString("00") + ".", Definitions.ReturnResult.Error, out Message);
                }
            }

            /// <summary>
            /// Sets the 2nd drive (a network path when DeviceName starts with \\); ("", null, ...) removes it.
            /// </summary>
            public Definitions.ReturnResult ModifyRedundancyDetails(string DeviceName, LogicalDrive Drive, string CustomRoot, int Hour, int Minute, int Retry, out string Message)
            {
                lock (Host.LinkLock)
                {
                    // "\\\\" in C# source is two backslashes, so a name like \\server\share counts
                    // as a network path.
                    bool Network = DeviceName.StartsWith("\\\\");
                    Host.xMaster.rDeviceName = DeviceName;
                    // Without a Drive, the device name itself serves as the ID. ("", null, ...)
                    // leaves rDeviceID as "", which SyncToMirrorDrive reads as no 2nd drive.
                    Host.xMaster.rDeviceID = Drive != null ? Drive.DeviceID : DeviceName;
                    Host.xMaster.rUNCPath = Network ? DeviceName : "";
                    Host.xMaster.rDestinationFolder = CustomRoot;
                    // ModifyRedundancyFrequency takes LinkLock again on the same thread. C# lock
                    // is reentrant, so this does not deadlock, and one master write covers both
                    // changes.
                    return ModifyRedundancyFrequency(Hour, Minute, Retry, out Message);
                }
            }

            /// <summary>
            /// Asks the running maintenance to stop.
            /// </summary>
            public void CancelMaintenance()
            {
                // Only a flag is set, without LinkLock, and the call does not wait.
                Host.EngineMaintenance.AbortMaintenance = true;
            }

            /// <summary>
            /// Makes a drive, or the network path UNCPath when Drive is null, the destination, with
            /// DestinationFolder under its root. The first one also names this machine's backup
            /// folder (ProcessName, ProcessID).
            /// </summary>
            public Definitions.ReturnResult SetChosenDrive(LogicalDrive Drive, string UNCPath, string DestinationFolder, out string Message)
            {
                lock (Host.LinkLock)
                {
                    // Master refers to Host.xMaster itself, so the assignments below change the
                    // engine's settings directly.
                    XMLMaster Master = Host.xMaster;
                    Master.DeviceID = Drive != null ? Drive.DeviceID : "";
                    Master.DeviceName = Drive != null ? Drive.Name : UNCPath;
                    Master.UNCBackupPath = Drive != null ? "" : UNCPath;
                    Master.DestinationFolder = DestinationFolder;
                    // ProcessName and ProcessID are set only while ProcessName is empty, so later
                    // drive changes keep the same backup folder name.
                    if (Master.ProcessName == "")
                    {
                        // The same machine always gets the same folder, so a new install finds its backups
                        uint Hash = 2166136261;
                        // Each upper-cased character of the machine name is XORed into the hash
                        // and the result multiplied by the fixed factor. The ID therefore depends
                        // only on the name, whatever its case, and X8 writes it as eight hex
                        // digits with leading zeros.
                        foreach (char c in Environment.MachineName.ToUpperInvariant())
                        {
                            Hash = (Hash ^ c) * 16777619u;
                        }
                        Master.ProcessName = Environment.MachineName;
                        Master.ProcessID = Hash.ToString("X8");
                    }
                    // The LatestDestPath of every include of every module is worked out again for
                    // the new destination. None passes no drive, and the module's SpecialFolder
                    // setting is handed along.
                    foreach (ModuleManager mm in Host.ModuleManagerList)
                    {
                        foreach (XMLInclude Include in mm.InternalModule.IncludeList)
                        {
                            LogicalDrive None = null;
                            Include.LatestDestPath = XMLFileUtilities.GetLatestDestPath(ref Master, mm.InternalModule.ModuleName, Include, ref None, mm.InternalModule.SpecialFolder);
                        }
                    }
                    Host.RefreshLink();
                    // With an empty DestinationFolder, Trim drops the trailing space from the
                    // message.
                    return Saved(Host.SaveMaster(), "The backups go to " + (Master.DeviceName + " " + DestinationFolder).Trim() + ".", Definitions.ReturnResult.Failure, out Message);
                }
            }

            /// <summary>
            /// The module's logged changes not yet backed up, the last one of each path, oldest first.
            /// </summary>
            private static List<XMLLogEntry> PendingChanges(string ModuleName)
            {
                Dictionary<string, XMLLogEntry> ByPath = new Dictionary<string, XMLLogEntry>();
                // The log is ModuleName.dat in the master's folder; a missing file yields an empty
                // list.
                string LogFile = XMLMasterFile.GetMasterPath() + "\\" + ModuleName + ".dat";
                if (File.Exists(LogFile))
                {
                    // FileShare.ReadWrite | FileShare.Delete lets the file open while another
                    // handle writes to it or deletes it.
                    using (StreamReader Reader = new StreamReader(new FileStream(LogFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete)))
                    {
                        string Line;
                        while ((Line = Reader.ReadLine()) != null)
                        {
                            // Type>path>time, or Renamed>old path>new path>time
                            string[] Parts = Line.Split('>');
                            DateTime Time;
                            // Lines with fewer than three parts, or whose last part is not a time
                            // in this format, are skipped. TryParseExact with a null provider uses
                            // the current culture.
                            if (Parts.Length > 2 && DateTime.TryParseExact(Parts[Parts.Length - 1], "yyyy-MM-dd HH-mm-ss", null, System.Globalization.DateTimeStyles.None, out Time))
                            {
                                XMLLogEntry Entry = new XMLLogEntry();
                                Entry.ModuleName = ModuleName;
                                Entry.ChangeType = Parts[0];
                                Entry.DateTime = Time;
                                // The path is the part before the time: the only path in a
                                // three-part line, or the new path in a four-part Renamed line,
                                // whose old path goes to Renamed.
                                Entry.FileName = Parts[Parts.Length - 2];
                                Entry.Renamed = Parts.Length > 3 ? Parts[1] : "";
                                // Keyed by path, a later line replaces an earlier one, so only the
                                // last change of each path remains. Keys compare case-sensitively,
                                // so one file logged in two spellings gives two entries.
                                ByPath[Entry.FileName] = Entry;
                            }
                        }
                    }
                }
                List<XMLLogEntry> Pending = new List<XMLLogEntry>(ByPath.Values);
                // The order comes from XMLLogEntry's own comparison.
                Pending.Sort();
                return Pending;
            }

            /// <summary>
            /// A module is busy when a backup or restore is flagged to run now, or when its status
            /// is Preparing, Restoring or any value from Running to Updating. The range test relies
            /// on the order of the Status values.
            /// </summary>
            private static bool IsBusy(ModuleManager mm)
            {
                Definitions.Status State = mm.ModuleStatus;
                return mm.DoBackupNow || mm.DoRestoreNow || State == Definitions.Status.Preparing || State == Definitions.Status.Restoring
                    || (State >= Definitions.Status.Running && State <= Definitions.Status.Updating);
            }

            /// <summary>
            /// Turns the outcome of a master write into the reply. A successful write gives Text
            /// and Success; otherwise the message names the master path and Failed is returned, so
            /// each caller picks its own failure code, Failure or Error.
            /// </summary>
            private static Definitions.ReturnResult Saved(bool Written, string Text, Definitions.ReturnResult Failed, out string Message)
            {
                Message = Written ? Text : "The settings could not be written to " + XMLMasterFile.GetMasterPath() + ".";
                return Written ? Definitions.ReturnResult.Success : Failed;
            }

            private static string NoModule(string ModuleName)
            {
                return "There is no backup set named " + ModuleName + ".";
            }
        }
    }
}
