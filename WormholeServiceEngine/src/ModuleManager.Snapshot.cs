/*
 * Runs one backup snapshot for a module. A first run makes a full copy into the latest folder.
 * Later runs first apply pending tree-view operations, then process the queued change list, and
 * then update history metadata. TakeSnapshot works in three stages linked by try/finally: the main
 * work, a summary that fills the XMLResults and saves include and exclude changes, and a final
 * stage that makes the run permanent or rolls it back. Any return or exception before the last
 * line of the main try leaves CopyResultsToDest false, so every early exit still goes through
 * postponement, result writing and rollback. Instance state such as AbortSnapshot, Progress,
 * LogEntries, xConsistency and the operation lists is read and reset along the way.
 */
using System;
using System.IO;
using System.Collections.Generic;
 using System.Reflection;
using System.Threading;
using System.Diagnostics;

using Wormhole.Common;
using static Wormhole.Common.Definitions;
using Wormhole.Common.Properties;
using Wormhole.Delta;





namespace Wormhole.ServiceEngine
{
    public partial class ModuleManager
    {

        #region Backup and patching methods

        // TakeSnapshot
        /// <summary>
        /// The main routine for taking a snapshot, includes UI update
        /// </summary>
        public void TakeSnapshot(DateTime SnapshotTime, long FreeSpace, out XMLResults xResult)
        {
            // The out value is filled before any work so it is defined even if something throws
            // before the main try. On every path that reaches the inner finally it is replaced by
            // xSnapshotResult, so these fields only act as that fallback.
            xResult = new XMLResults();
            xResult.SnapshotTime = SnapshotTime;
            xResult.ModuleName = InternalModule.ModuleName;
            xResult.SnapshotResult = OperationResults.Unsuccessful;
            LOG(Verb.Low, "TakeSnapshot started");




            // Both summary branches and the summary catch derive SnapshotDuration from this start
            // time, so it has to be taken before any work begins.
            DateTime SnapshotStarted = DateTime.Now;
            XMLResults xSnapshotResult = new XMLResults();
            XMLErrors xSnapshotErrors = new XMLErrors();
            // SkippedFiles is rebuilt for each run. Only the success branch of the final stage
            // fills it, from error entries flagged IsSkippedFile.
            SkippedFiles = new List<SkippedFile>();
            
            // DoBackupNow is captured here because the last finally resets it to false. Both
            // summaries read ManualBackup to set xSnapshotResult.ManualBackup for non-first runs.
            bool ManualBackup = DoBackupNow; 


            // A fresh log for each run. Tree-view operation entries are inserted at its front and
            // counted in TreeViewOpsInLogFile so the summary can subtract them. For example, 7
            // entries with 2 operations give TotalChanges 5.
            LogEntries = new XMLLog();
            
            // These flags carry state from the main stage into the finally stages. Deleted stops a
            // second drive-missing report. WroteConsistency gates RevertSnapshot.
            // LastRunNotCompleted changes the time passed to Postpone. Reverted prevents a second
            // rollback attempt. MadeChangesOk picks the final status. FirstTimeBackup selects the
            // first-backup result fields.
            bool Deleted = false;
            // Set to true only by the last statement of the main try. Any early return or
            // exception leaves it false, which sends both finally stages down the failure path.
            bool CopyResultsToDest = false;
            bool WroteConsistency = false;
            int TreeViewOpsInLogFile = 0;
            bool LastRunNotCompleted = false;
            bool Reverted = false;
            bool MadeChangesOk = false;
            bool FirstTimeBackup = false;

            // Size deltas build up here by ref through the copy, delete and ProcessList calls.
            // Only the success summary of a non-first run copies them into ChangeInLatest and
            // ChangeInHistory. The failure summary writes zeros instead.
            SizeResult xSizeResult = new SizeResult();
            xSizeResult.DeltaInHistory = 0;
            xSizeResult.ChangeInLatest = 0;

            try
            {
                // Removes any history consistency before new work starts, so that
                // HistoryConsistencyExists in the rollback paths reflects only this run.
                DeleteHistoryConsistency();
                UpdateStatus(2, MethodInfo.GetCurrentMethod().Name, null, Status.StartingSnapshot, 509, null);
                // Priority is lowered for the whole snapshot. The summary stage restores it to
                // Normal inside the finally, which runs on every exit, including the early returns
                // below.
                Thread.CurrentThread.Priority = System.Threading.ThreadPriority.Lowest;
                // FirstTime chooses between a full copy into the latest folder and an incremental
                // pass that applies tree-view operations and the change list. Both branches then
                // meet at the metadata patch step.
                if (FirstTime())
                {
                    LOG(Verb.High, "Doing First Time Backup");
                    LOG(Verb.High, "Latest Dest Path = " + InternalModule.IncludeList[0].LatestDestPath);
                    // The destination drive is checked before anything is deleted. Substring(0, 3)
                    // keeps the drive root for the message: "E:\Backup\Latest" gives "E:\".
                    // Deleted is set so the final stage does not report the same missing drive
                    // again with 4052.
                    if (!LatestDriveExists())
                    { Deleted = true; UpdateStatus(1, MethodInfo.GetCurrentMethod().Name, "Drive: " + InternalModule.IncludeList[0].LatestDestPath.Substring(0, 3), Status.Error, 4047, null); return; }
                    else { FirstTimeBackup = true; }

                    try
                    {
                        // A first backup starts from empty destinations. The latest folder under
                        // the upper destination path is cleaned against the include list, and the
                        // history folder is removed if it exists. Any exception here returns with
                        // 4018 before the results files are touched.
                        LOG(Verb.High, "Cleaning up directories: " + XMLFileUtilities.GetUpperDestPath(InternalModule.IncludeList[0], InternalModule.SpecialFolder) + "\\" + FileNames.Default.LATEST_DIR);
                        WhCopyUtilities.DirectoryCleanup(XMLFileUtilities.GetUpperDestPath(InternalModule.IncludeList[0], InternalModule.SpecialFolder) + "\\" + FileNames.Default.LATEST_DIR, InternalModule.IncludeList);
                        LOG(Verb.High, "Deleting History");
                        if (WhCopyUtilities.DirectoryExists(XMLFileUtilities.GetUpperDestPath(InternalModule.IncludeList[0], InternalModule.SpecialFolder) + "\\" + FileNames.Default.HISTORY_DIR))
                            WhCopyUtilities.Win32DeleteDirectory(XMLFileUtilities.GetUpperDestPath(InternalModule.IncludeList[0], InternalModule.SpecialFolder) + "\\" + FileNames.Default.HISTORY_DIR);
                        
                    }
                    catch (Exception e)
                    {
                        UpdateStatus(1, MethodInfo.GetCurrentMethod().Name, null, Status.Error, 4018, e);
                        return;
                    }



                    
                    // Earlier results files for the module are deleted and FoundOneSnapshotSuccess
                    // is cleared, since the history they described was removed just above.
                    FoundOneSnapshotSuccess = false;
                    XMLResultsCollectionFile.DeleteAllResultsFiles(InternalModule.ModuleName);


                    // FileCount restarts at zero and is summed over the includes below. It is
                    // stored in xSnapshotResult now and again by whichever summary runs.
                    FileCount = 0;

                    long FilesProcessed = 0;



                    List<string> ExcludeTopOnly = new List<string>(); 
                    foreach (XMLExclude CurrentItem in InternalModule.ExcludeList)
                    {
			    if (CurrentItem.FileFilter == "")
			    {
                            ExcludeTopOnly.Add(CurrentItem.Path); // exclude all subdirectories and files in Path
			    }
                    }


                    List<XMLInclude> IncludeCopy = new List<XMLInclude>();
                    foreach (XMLInclude CurrentItem in InternalModule.IncludeList)
                    {
                        XMLInclude Item = new XMLInclude();
                        Item.LatestDestPath = CurrentItem.LatestDestPath;
                        Item.Path = CurrentItem.Path;
                        IncludeCopy.Add(Item);
                    }

                    // Each include that exists as a directory is measured against the module's
                    // exclude list with no extra exception patterns. A missing include adds
                    // nothing to FilesProcessed or FileCount. The summed return values become
                    // Progress[1], the total that Progress[0] moves toward during the copy.
                    foreach (XMLInclude Item in IncludeCopy)
                    {
                        long CurrentFileCount = 0;

                        if (System.IO.Directory.Exists(Item.Path))
                        {
                            
                            FilesProcessed += WhCopyUtilities.Win32GetDirectorySizeWithExceptions(Item.Path, InternalModule.ExcludeList, new List<string>(), out CurrentFileCount);
                            FileCount += CurrentFileCount;
                        }

                    }
                    



                    LOG(Verb.High, "Filecount = " + FileCount);
                    xSnapshotResult.FileCount = FileCount;

                    UpdateStatus(2, MethodInfo.GetCurrentMethod().Name, null, Status.StartingCopy, 510, null);
                    // Progress[1] holds the total and Progress[0] the running amount. Progress[0]
                    // is passed by ref into FirstBackup so it can advance while the copy runs.
                    // Both are reset to 0 in the finally on every outcome.
                    Progress[1] = FilesProcessed;
                    Progress[0] = 0;

                    // copy include->latest
                    bool WasPartial = false;
                    LOG(Verb.High, "Starting first backup");


                    List<string> xFileNamesWithErrors = new List<string>();

                    List<string> xFileNamesWithIllegalChars = new List<string>();

                    // The counts are passed by ref into FirstBackup. They are published to
                    // ModuleFileCounts only after the fatal-error check, so a run that stops on a
                    // fatal error leaves the previous counts in place.
                    XMLFileCounts xModuleFileCounts = new XMLFileCounts();

                    xModuleFileCounts = new XMLFileCounts();
                    xModuleFileCounts.ModuleName = InternalModule.ModuleName;
                    xModuleFileCounts.AllFilesCount = FileCount;

                    // FirstBackup returns the size stored as SizeOfLatest. It shares
                    // AbortSnapshot, WritingFile and Progress[0] by ref, so an abort request and
                    // progress are visible while it runs. A LogLevel above 0 passes 0, otherwise
                    // 1; every later helper call uses the same mapping. WasPartial reports a copy
                    // that did not complete.
                    xSnapshotResult.SizeOfLatest = WhCopyUtilities.FirstBackup(InternalModule, ref xSnapshotErrors, xFileNamesWithErrors, ref xModuleFileCounts, xFileNamesWithIllegalChars, VSSPath, ref AbortSnapshot, ref WritingFile, ref Progress[0], ref ModuleManagerLogFile, ref LogTraceLock, IsBackupDeviceFAT, LogLevel > 0 ? 0 : 1, SnapshotTime, out WasPartial);

                    LOG(Verb.High, "Size of latest = " + xSnapshotResult.SizeOfLatest);


                    // Any error marked IsFatal ends the run with 4089. The exception text joins
                    // the path, description and detail of the first fatal error in the list,
                    // separated by ", ".
                    foreach (XMLError CheckError in xSnapshotErrors.SnapshotErrors)
                    {
                        if (CheckError.IsFatal)
                        {
                            UpdateStatus(1, MethodInfo.GetCurrentMethod().Name, null, Status.Error, 4089, new Exception(CheckError.Path + ", " + CheckError.Description + ", " + CheckError.ExceptionDetail));
                            return;
                        }
                    }

                    ModuleFileCounts = xModuleFileCounts;

                    // A partial copy fails the run either way. A pending abort is consumed and
                    // reported as 4012, or only stored in ModuleErrorNo while Discarding.
                    // Otherwise a missing drive gives 4048, and anything else gives 4013 followed
                    // by up to ten failed file names as 4054.
                    if (WasPartial)
                    {
                        if (AbortSnapshot)
                        {
                            // The abort flag is cleared so the next run starts clean.
                            // LastRunNotCompleted makes the failure summary pass DateTime.Now
                            // rather than SnapshotTime to Postpone. While Discarding, no status is
                            // sent, and the failure summary copies ModuleErrorNo into ErrNo.
                            AbortSnapshot = false;
                            LastRunNotCompleted = true;
                            Thread.Sleep(500);
                            if (!Discarding)
                                UpdateStatus(1, MethodInfo.GetCurrentMethod().Name, null, Status.Error, 4012, null);
                            else ModuleErrorNo = 4012;    
                        }
                        else
                        {
                            if (!LatestDriveExists())
                            {
                                Deleted = true;
                                UpdateStatus(1, MethodInfo.GetCurrentMethod().Name, "Drive: " + InternalModule.IncludeList[0].LatestDestPath.Substring(0, 3), Status.Error, 4048, null);
                                return;
                            }


                            UpdateStatus(1, MethodInfo.GetCurrentMethod().Name, null, Status.Error, 4013, null);

                            // ErrorCount is incremented before the test, so the eleventh name
                            // breaks out and at most ten names are reported.
                            int ErrorCount = 0;
                            foreach (string CurrentFileName in xFileNamesWithErrors)
                            {
                                ErrorCount++;
                                if (ErrorCount > 10)
                                    break;
                                UpdateStatus(1, MethodInfo.GetCurrentMethod().Name, null, Status.Error, 4054, new Exception(CurrentFileName));
                            }
                        }
                        return;
                    }
                    else
                    {
                        // When the copy completed, per-file errors are reported but do not fail
                        // the run. The report stops after ten names, each sent as 4049.
                        int ErrorCount = 0;
                        foreach (string CurrentFileName in xFileNamesWithErrors)
                        {
                            ErrorCount++;
                            if (ErrorCount > 10)
                                break;
                            UpdateStatus(1, MethodInfo.GetCurrentMethod().Name, null, Status.Error, 4049, new Exception(CurrentFileName));
                        }

                        ErrorCount = 0;

                        // Here the test is ErrorCount < 10, so only the first nine names are
                        // reported as 4500. Every name is still added to IllegalCharacterFiles,
                        // which the success path later turns into error entries with code 537. The
                        // last finally clears that list.
                        foreach (string CurrentFileName in xFileNamesWithIllegalChars)
                        {
                            ErrorCount++;
                            if (ErrorCount < 10)
                                UpdateStatus(1, MethodInfo.GetCurrentMethod().Name, null, Status.Error, 4500, new Exception(CurrentFileName));
                            IllegalCharacterFiles.Add(CurrentFileName);
                        }

                        // BuildTreeviewChanges(true) runs only when no abort is pending. An abort
                        // seen at this point ends the run just below with 4012.
                        if (!AbortSnapshot)
                        {
                            BuildTreeviewChanges(true);
                        }

                        // create TreeViewOperations
                        LOG(Verb.High, "Final Operations 1");

                        // TookCheckYet is set before the abort test. The final failure path resets
                        // it to false, so it stays true only after a successful run.
                        TookCheckYet = true;

                        if (AbortSnapshot)
                        {
                            AbortSnapshot = false;
                            LastRunNotCompleted = true;
                            Thread.Sleep(500);
                            if (!Discarding)
                                UpdateStatus(1, MethodInfo.GetCurrentMethod().Name, null, Status.Error, 4012, null);
                            else ModuleErrorNo = 4012;

                            return;
                        }

                        // add includes
                        foreach (XMLInclude Item in InternalModule.IncludeList)
                        {

                            // Each include is logged as a "TVO: ADD" entry of size 0 at the front
                            // of the log and counted in TreeViewOpsInLogFile. The first-backup
                            // summary sets TotalChanges to 0 regardless of these entries.
                            XMLLogEntry TempLogEntry = new XMLLogEntry();
                            TempLogEntry.ChangeType = "TVO: ADD";
                            TempLogEntry.DateTime = DateTime.Now;
                            TempLogEntry.FileName = Item.Path;
                            TempLogEntry.FileSize = 0;
                            LOG(Verb.High, "Adding TVO Add: " + TempLogEntry.ChangeType + ", " + TempLogEntry.FileName + ", " + TempLogEntry.FileSize.ToString() + ", " + TempLogEntry.Renamed);

                            LogEntries.LogEntries.Insert(0, TempLogEntry);
                            TreeViewOpsInLogFile++;
                        }

                        // add excludes
                        foreach (XMLExclude Item in InternalModule.ExcludeList)
                        {
                            XMLLogEntry TempLogEntry = new XMLLogEntry();
                            // An exclude with an empty file filter is logged as "TVO: DELETE", and
                            // one with a filter as "TVO: EXCLUDE". The name joins path and filter
                            // with nothing between, so "C:\Data\" and "*.tmp" give
                            // "C:\Data\*.tmp".
                            if (Item.FileFilter == "")
                                TempLogEntry.ChangeType = "TVO: DELETE";
                            else
                                TempLogEntry.ChangeType = "TVO: EXCLUDE";
                            TempLogEntry.DateTime = DateTime.Now;
                            TempLogEntry.FileName = Item.Path + Item.FileFilter;
                            TempLogEntry.FileSize = 0;
                            LOG(Verb.High, "Adding TVO Add: " + TempLogEntry.ChangeType + ", " + TempLogEntry.FileName + ", " + TempLogEntry.FileSize.ToString() + ", " + TempLogEntry.Renamed);

                            LogEntries.LogEntries.Insert(0, TempLogEntry);
                            TreeViewOpsInLogFile++;

                        }

                    }
                    
                }
                else
                {

                    LOG(Verb.Low, "Starting regular snapshot...");
                    UpdateStatus(2, MethodInfo.GetCurrentMethod().Name, null, Status.Loading, 511, null);



                    long TotalSize = 0;
                    // InsertIntoList fills the pending change list and returns its total size
                    // through TotalSize. On Failure the method returns without a status report of
                    // its own, which leaves CopyResultsToDest false.
                    if (InsertIntoList(ref xSnapshotErrors, out TotalSize) == ReturnResult.Failure)
                        return;

                    LOG(Verb.High, "Checking total size and free space (" + TotalSize.ToString() + "/" + FreeSpace.ToString() + ")");
                    // For example, TotalSize 800 and FreeSpace 500 stop the run with 4042 and
                    // "800, 500" in the exception, before any destination is touched.
                    if (TotalSize > FreeSpace)
                    {

                        UpdateStatus(1, MethodInfo.GetCurrentMethod().Name, null, Status.Error, 4042, new Exception(TotalSize.ToString() + ", " + FreeSpace.ToString()));
                        return;
                    }


                    // A new consistency trace for this snapshot collects the Copy and Move entries
                    // built below. WriteConsistency saves it before the destructive steps. Each
                    // successful write sets WroteConsistency, which later gates the RevertSnapshot
                    // call on failure.
                    xConsistency = new XMLConsistencyTrace();
                    xConsistency.SnapshotTime = SnapshotTime;


                    // Only a non-empty operation list enters this block; a null or empty list goes
                    // straight on to cleanup and ProcessList. The operations are swept three
                    // times: once for logging and consistency, once for NEW copies, and then twice
                    // for DELETED and EXCEPTION removals.
                    if ((TreeViewOperations != null) && (TreeViewOperations.Count > 0))
                    {

                        LOG(Verb.Low, "Processing TVOs");

                        UpdateStatus(2, MethodInfo.GetCurrentMethod().Name, null, Status.Treeview, 524, null);

                        xSnapshotResult.TreeViewChanged = true;

                        // Progress[1] is restarted so it sums only the sizes of new directories.
                        // These are checked together with TotalSize against FreeSpace after the
                        // sweep.
                        Progress[1] = 0;
                        
                        long CurrentFileCount = 0;

                        // save consistency info
                        foreach (TreeViewOperation Item in TreeViewOperations)
                        {
                            // The patterns are joined only for the log line. A trailing ", " is
                            // left after each one, so ["a", "b"] gives "a, b, ".
                            string ExceptionsText = "";
                            foreach (string Exc in Item.Exception_Pattern)
                            {
                                ExceptionsText += Exc + ", ";
                            }

                            LOG(Verb.High, "Processing: " + Item.Operation + ", " + Item.Path + ", " + Item.LatestDestPath + ", " + ExceptionsText);
                            
                            // Every operation gets a log entry named "TVO: " plus its operation,
                            // inserted at the front of the log and counted in TreeViewOpsInLogFile
                            // so it is kept out of TotalChanges.
                            XMLLogEntry TempLogEntry = new XMLLogEntry();
                            TempLogEntry.ChangeType = "TVO: " + Item.Operation;
                            TempLogEntry.DateTime = DateTime.Now;

                            // For an EXCEPTION operation the entry name is the first pattern,
                            // prefixed by the path and a space when the path is non-empty, as in
                            // "C:\Data *.tmp". Exception_Pattern[0] needs at least one pattern; an
                            // empty list throws, which the outer catch reports as 4005.
                            if (Item.Operation == Wormhole.Common.Definitions.TreeViewOperations.EXCEPTION)
                            {
                                if (Item.Path == "")
                                    TempLogEntry.FileName = Item.Exception_Pattern[0];
                                else
                                    TempLogEntry.FileName = Item.Path + " " + Item.Exception_Pattern[0];
                            }
                            else
                                TempLogEntry.FileName = Item.Path;
                            TempLogEntry.FileSize = 0;

                            
                            LogEntries.LogEntries.Insert(0, TempLogEntry);

                            TreeViewOpsInLogFile++;

                            // NEW operations whose source directory exists are sized here, before
                            // any copy, so the free-space test after the sweep covers them. Status
                            // is set to 525 while sizing and back to 524 afterwards.
                            if ((Item.Operation == Wormhole.Common.Definitions.TreeViewOperations.NEW) && (Directory.Exists(Item.Path)))
                            {
                                UpdateStatus(2, MethodInfo.GetCurrentMethod().Name, null, Status.StartingSnapshot, 525, null);
                                Progress[1] += WhCopyUtilities.Win32GetDirectorySizeWithExceptions(Item.Path, InternalModule.ExcludeList, Item.Exception_Pattern, out CurrentFileCount);
                                LOG(Verb.Low, "Progress[1] = " + Progress[1]);
                                LOG(Verb.Low, "Added FileCount = " + CurrentFileCount);
                                UpdateStatus(2, MethodInfo.GetCurrentMethod().Name, null, Status.Treeview, 524, null);


                                // The destination drops everything up to the first backslash of
                                // the source. LatestDestPath "E:\WH\Latest" and path
                                // "C:\Users\Docs" give "E:\WH\Latest\Users\Docs". A path with no
                                // backslash gives IndexOf -1, so Substring(0) keeps the whole
                                // path.
                                string xLatestPath = WhCopyUtilities.AddFinalSlashToPath(Item.LatestDestPath);
                                xLatestPath += Item.Path.Substring(Item.Path.IndexOf('\\') + 1);


                                List<string> xDestinationExceptions = new List<string>();

                                // Exception patterns are mapped to destination paths the same way.
                                // The Copy entry therefore names the destination folder and the
                                // parts the copy leaves out, and it is stamped with
                                // PreviousSnapshotTime.
                                foreach (string CurrentException in Item.Exception_Pattern)
                                {
                                    string TempPath = WhCopyUtilities.AddFinalSlashToPath(Item.LatestDestPath);
                                    TempPath += CurrentException.Substring(CurrentException.IndexOf('\\') + 1);
                                    xDestinationExceptions.Add(TempPath);
                                }
                                xConsistency.ConsEntries.Add(new XMLConsistencyEntry(ConsistencyTrace.Copy, xLatestPath, "", xDestinationExceptions, PreviousSnapshotTime));
                            }

                        }
                        LOG(Verb.Low, "Total Progress[1] = " + Progress[1]);
                        LOG(Verb.Low, "Total Added FileCount = " + CurrentFileCount);

                        FileCount += CurrentFileCount;

                        // For example, TotalSize 800, new directories 300 and FreeSpace 1000 give
                        // 1100 > 1000. The run ends with 4051 and "800, 300, 1000" before any copy
                        // is made.
                        if (Progress[1] + TotalSize > FreeSpace)
                        {
                            UpdateStatus(1, MethodInfo.GetCurrentMethod().Name, null, Status.Error, 4051, new Exception(TotalSize + ", " + Progress[1] + ", " + FreeSpace));
                            return;
                        }

                        // The trace is written before the first copy. A failed write is only
                        // logged, and WroteConsistency keeps its previous value.
                        if (WriteConsistency())
                        {
                            LOG(Verb.Low, "Wrote consistency file OK");
                            WroteConsistency = true;
                        }
                        else
                        {
                            LOG(Verb.Low, "Failed to write consistency file");
                        }

                        LOG(Verb.Low, "Processing additions");

                        // copy additions
                        foreach (TreeViewOperation Item in TreeViewOperations)
                        {
                            // This sweep handles only NEW. Other operation kinds are skipped here
                            // and dealt with in the deletion passes below.
                            switch (Item.Operation)
                            {
                                case Wormhole.Common.Definitions.TreeViewOperations.NEW:
                                    
                                    string ExceptionsText = "";
                                    foreach (string Exc in Item.Exception_Pattern)
                                    {
                                        ExceptionsText += Exc + ", ";
                                    }
                                    LOG(Verb.Low, "Processing: " + Item.Operation + ", " + Item.Path + ", " + Item.LatestDestPath + ", " + ExceptionsText);
                                    
                                    if (Directory.Exists(Item.Path))
                                    {
                                        // This builds the same destination mapping as the
                                        // consistency entry, using an EndsWith test in place of
                                        // AddFinalSlashToPath.
                                        string TempLatest = Item.LatestDestPath + (Item.LatestDestPath.EndsWith("\\")?"":"\\");
                                       


                                        TempLatest += Item.Path.Substring(Item.Path.IndexOf('\\') + 1);
                                        
                                        LOG(Verb.High, "Copying " + Item.Path + " recursively with exceptions to " + TempLatest);
                                       

                                        string MountPath = "";
                                        // With shadow copy on, the mount path comes from VSSPath
                                        // at the index of the first include whose path is a
                                        // substring of the operation path. Includes "C:\A" and
                                        // "D:\B" with path "D:\B\New" give index 1. When nothing
                                        // matches, the loop ends on the last index. An empty
                                        // VSSPath entry leaves MountPath empty.
                                        if (InternalModule.ShadowCopy)
                                        {
                                            int Index = -1;

                                            foreach (XMLInclude CurrentInclude in InternalModule.IncludeList)
                                            {
                                                Index++;
                                                if (Item.Path.Contains(CurrentInclude.Path))
                                                {
                                                    break;
                                                }
                                            }

                                            if (VSSPath[Index] != "")
                                                MountPath = VSSPath[Index];
                                        }

                                        LOG(Verb.High, "VSS path = " + MountPath);



                                        // The reverse delta options take their block size from the
                                        // module details. The copy call below also receives the
                                        // ReverseDelta setting.
                                        ReverseDeltaOptions ReverseDeltaOps = new ReverseDeltaOptions(InternalModule.Details.ReverseDeltaBlockSize);

                                        // The FAT test reads the file system of the drive named by
                                        // the first character of Item.Path plus a colon, such as
                                        // "C:". A name starting with "FAT" sets the flag. Any
                                        // exception while querying leaves it false. The flag is
                                        // passed to the copy next to IsBackupDeviceFAT.
                                        bool ItemDestPathIsFAT = false;
                                        try
                                        {
                                            LogicalDrive Drive = new LogicalDrive();
                                            Wormhole.Common.Hardware.GetSingleLogicalDrive(ref Drive, Item.Path.Substring(0, 1) + ":");

                                            if (Drive.FileSystem.StartsWith("FAT"))
                                                ItemDestPathIsFAT = true;
                                        }
                                        catch
                                        {
                                            ItemDestPathIsFAT = false;
                                        }


                                        List<string> xLatestFileNamesWithErrors = new List<string>();
                                        List<string> xLatestFileNamesWithIllegalChars = new List<string>();
                                        bool xLatestFileAttributesOk = false;
                                        // The copy shares AbortSnapshot, WritingFile, Progress[0]
                                        // and xSizeResult by ref and appends to xSnapshotErrors.
                                        // It fills lists of failed and illegally named files that
                                        // belong to this operation only.
                                        if (WhCopyUtilities.Win32CopyDirectoryWithExceptions(Item.Path, TempLatest, 
                                            true, SnapshotTime, InternalModule, xSnapshotErrors, 
                                            xLatestFileNamesWithErrors, InternalModule.ExcludeList, Item.Exception_Pattern, 
                                            xLatestFileNamesWithIllegalChars, MountPath, ref AbortSnapshot, ref WritingFile, 
                                            ref Progress[0], ref xSizeResult, InternalModule.Details.ReverseDelta, 
                                            ref ModuleManagerLogFile, ref LogTraceLock, ReverseDeltaOps, IsBackupDeviceFAT, 
                                            ItemDestPathIsFAT, LogLevel > 0 ? 0 : 1, out xLatestFileAttributesOk) 
                                            == ReturnResult.Failure)
                                        {
                                            // A Failure result ends the run. A pending abort is
                                            // reported as 4011; otherwise a missing destination
                                            // drive root gives 4048, and anything else gives 4015.
                                            if (AbortSnapshot)
                                            {
                                                AbortSnapshot = false;
                                                LastRunNotCompleted = true;
                                                Thread.Sleep(500);
                                                if (!Discarding)
                                                    UpdateStatus(1, MethodInfo.GetCurrentMethod().Name, null, Status.Error, 4011, null);
                                                else ModuleErrorNo = 4011;
                                            }
                                            else
                                            {
                                                // Drive presence is checked here through its root,
                                                // such as "E:\", in the same way LatestDriveExists
                                                // is used elsewhere.
                                                if (!Directory.Exists(Path.GetPathRoot(InternalModule.IncludeList[0].LatestDestPath)))
                                                {
                                                    Deleted = true;
                                                    UpdateStatus(1, MethodInfo.GetCurrentMethod().Name, "Drive: " + InternalModule.IncludeList[0].LatestDestPath.Substring(0, 3), Status.Error, 4048, null);
                                                    return;
                                                }


                                                UpdateStatus(1, MethodInfo.GetCurrentMethod().Name, null, Status.Error, 4015, null);
                                            }
                                            return;
                                        }
                                        else
                                        {
                                            // A true xLatestFileAttributesOk also ends the run.
                                            // The same abort and drive checks apply, otherwise it
                                            // reports 4053 and then up to ten names as 4055.
                                            if (xLatestFileAttributesOk)
                                            {
                                                if (AbortSnapshot)
                                                {
                                                    AbortSnapshot = false;
                                                    LastRunNotCompleted = true;
                                                    Thread.Sleep(500);
                                                    if (!Discarding)
                                                        UpdateStatus(1, MethodInfo.GetCurrentMethod().Name, null, Status.Error, 4011, null);
                                                    else ModuleErrorNo = 4011;
                                                }
                                                else
                                                {
                                                    if (!LatestDriveExists())
                                                    {
                                                        Deleted = true;
                                                        UpdateStatus(1, MethodInfo.GetCurrentMethod().Name, "Drive: " + InternalModule.IncludeList[0].LatestDestPath.Substring(0, 3), Status.Error, 4048, null);
                                                        return;
                                                    }


                                                    UpdateStatus(1, MethodInfo.GetCurrentMethod().Name, null, Status.Error, 4053, null);
                                                    int ErrorCount = 0;
                                                    foreach (string CurrentFileName in xLatestFileNamesWithErrors)
                                                    {
                                                        ErrorCount++;
                                                        if (ErrorCount > 10)
                                                            break;

                                                        UpdateStatus(1, MethodInfo.GetCurrentMethod().Name, null, Status.Error, 4055, new Exception(CurrentFileName));
                                                    }
                                                }

                                                return;
                                            }
                                            else
                                            {
                                                // Otherwise per-file errors are only reported, at
                                                // most ten as 4049. Illegal names follow the same
                                                // rule as in the first backup: nine reported, all
                                                // recorded.
                                                int ErrorCount = 0;
                                                foreach (string CurrentFileName in xLatestFileNamesWithErrors)
                                                {
                                                    ErrorCount++;
                                                    if (ErrorCount > 10)
                                                        break;
                                                    UpdateStatus(1, MethodInfo.GetCurrentMethod().Name, null, Status.Error, 4049, new Exception(CurrentFileName));
                                                }

                                                ErrorCount = 0;

                                                foreach (string CurrentFileName in xLatestFileNamesWithIllegalChars)
                                                {
                                                    ErrorCount++;
                                                    if (ErrorCount < 10)
                                                        UpdateStatus(1, MethodInfo.GetCurrentMethod().Name, null, Status.Error, 4500, new Exception(CurrentFileName));
                                                    IllegalCharacterFiles.Add(CurrentFileName);
                                                }
                                            }


                                        }


                                    }
                                    break;
                            }
                        }

                        // Records which removal failed and drives the shared exit after each
                        // operation. 0 means none, 1 means a directory delete returned Failure, 2
                        // means a pattern delete returned Failure, and 3 means fatal errors in the
                        // real pass. Nonzero values map to 4016, 4017 and 4019.
                        int AdditionalDeletedFolders = 0;

                        // delete deletions
                        LOG(Verb.Low, "Processing deletions");


                        // The roots of the latest and history trees. Pass 1 passes them to
                        // MoveFilesToHistory after each operation.
                        string PurePathToLatest = XMLFileUtilities.GetUpperDestPath(InternalModule.IncludeList[0], InternalModule.SpecialFolder) + "\\" + FileNames.Default.LATEST_DIR;
                        string PurePathToHistory = XMLFileUtilities.GetUpperDestPath(InternalModule.IncludeList[0], InternalModule.SpecialFolder) + "\\" + FileNames.Default.HISTORY_DIR;

                        LOG(Verb.Low, "PurePathToLatest: " + PurePathToLatest);
                        LOG(Verb.Low, "PurePathToHistory: " + PurePathToHistory);

                        // first simulation then deletion
                        for (int Pass = 0; Pass < 2; Pass++)
                        {
                            // Pass 0 runs each removal with its simulation argument set and writes
                            // the trace after each success. Pass 1 performs the removals. A
                            // failure in pass 0 therefore stops the run before any pass-1 change.
                            // MovedItems is created per operation, so each operation moves only
                            // its own items to history.
                            foreach (TreeViewOperation Item in TreeViewOperations)
                            {
                                List<string> MovedItems = new List<string>();
                                switch (Item.Operation)
                                {
                                    case Wormhole.Common.Definitions.TreeViewOperations.DELETED:
                                        
                                        string ExceptionsText = "";
                                        foreach (string Exc in Item.Exception_Pattern)
                                        {
                                            ExceptionsText += Exc + ", ";
                                        }
                                        LOG(Verb.Low, "Processing: " + Item.Operation + ", " + Item.Path + ", " + Item.LatestDestPath + ", " + ExceptionsText);

                                        // The same destination mapping as for NEW: "C:\Users\Old"
                                        // under "E:\WH\Latest" gives "E:\WH\Latest\Users\Old".
                                        string TempPath = WhCopyUtilities.AddFinalSlashToPath(Item.LatestDestPath);
                                        TempPath += Item.Path.Substring(Item.Path.IndexOf('\\') + 1);

                                        LOG(Verb.High, "TVO path: " + Item.Path + ", Destination path: " + TempPath);

                                        if (Pass == 0)
                                        {
                                            // In pass 0 only deletions that carry exception
                                            // patterns are simulated. A plain deletion just gets a
                                            // Move consistency entry further down.
                                            if (Item.Exception_Pattern.Count != 0)
                                            {
                                            LOG(Verb.High, "Deleting (simulation)");

                                            bool tempFatalErrors = false;

                                            // The simulation gets a throwaway list for directories
                                            // with errors and ignores tempFatalErrors. Only a
                                            // Failure result counts here, and it sets code 1.
                                            if (WhCopyUtilities.Win32DeleteDirectoryWithExceptions(TempPath, Item.Exception_Pattern, true, InternalModule, xSnapshotErrors, new List<string>(), ref AbortSnapshot, SnapshotTime, PreviousSnapshotTime, ref MovedItems, ref xSizeResult, false, ref xConsistency, true, false, ref ModuleManagerLogFile, ref LogTraceLock, LogLevel > 0 ? 0 : 1, out tempFatalErrors) == ReturnResult.Failure)
                                                {
                                                    AdditionalDeletedFolders = 1;
                                                }
                                                else
                                                {
                                                    // xConsistency is passed by ref, and the trace is
                                                    // written after each successful simulation so the
                                                    // file on disk keeps up with it.
                                                    LOG(Verb.Low, "Writing consistency");
                                                    if (WriteConsistency())
                                                    {
                                                        LOG(Verb.Low, "Wrote consistency file OK");
                                                        WroteConsistency = true;
                                                    }
                                                    else
                                                    {
                                                        LOG(Verb.Low, "Failed to write consistency file");
                                                    }
                                                }
                                            }
                                        }
                                        else
                                        {
                                            LOG(Verb.High, "Deleting directory with exceptions");

                                            bool tempFatalErrors = false;
                                            List<string> DirectoriesWithErrors = new List<string>();
                                            // In the real pass, Failure sets code 1. Success with
                                            // tempFatalErrors sets 3, reports up to ten directory
                                            // names as 4056, and the break leaves the switch at
                                            // once, skipping the consistency and move bookkeeping
                                            // below.
                                            if (WhCopyUtilities.Win32DeleteDirectoryWithExceptions(TempPath, Item.Exception_Pattern, true, InternalModule, xSnapshotErrors, DirectoriesWithErrors, ref AbortSnapshot, SnapshotTime, PreviousSnapshotTime, ref MovedItems, ref xSizeResult, false, ref xConsistency, false, false, ref ModuleManagerLogFile, ref LogTraceLock, LogLevel > 0 ? 0 : 1, out tempFatalErrors) == ReturnResult.Failure)
                                            {
                                                AdditionalDeletedFolders = 1;
                                            }
                                            else
                                            {
                                                if (tempFatalErrors)
                                                {
                                                    AdditionalDeletedFolders = 3;
                                                    int ErrorCount = 0;
                                                    foreach (string CurrentFileName in DirectoriesWithErrors)
                                                    {
                                                        ErrorCount++;
                                                        if (ErrorCount > 10)
                                                            break;
                                                        UpdateStatus(1, MethodInfo.GetCurrentMethod().Name, null, Status.Error, 4056, new Exception(CurrentFileName));
                                                    }
                                                    break;
                                                }
                                                else
                                                {


                                                    // Directory errors that are not fatal are reported,
                                                    // at most ten as 4049, and the run goes on.
                                                    int ErrorCount = 0;
                                                    foreach (string CurrentFileName in DirectoriesWithErrors)
                                                    {
                                                        ErrorCount++;
                                                        if (ErrorCount > 10)
                                                            break;
                                                        UpdateStatus(1, MethodInfo.GetCurrentMethod().Name, null, Status.Error, 4049, new Exception(CurrentFileName));
                                                    }

                                                }
                                            }
                                        }



                                        // For a deletion without patterns, pass 0 records a Move
                                        // of the whole destination path in the trace. Pass 1 adds
                                        // that path to MovedItems, which MoveFilesToHistory
                                        // handles after the switch. With patterns, MovedItems is
                                        // filled only by the delete call, which receives it by
                                        // ref.
                                        if (AdditionalDeletedFolders != 3)
                                        {
                                            if (Item.Exception_Pattern.Count == 0)
                                            {
                                                if (Pass == 0)
                                                    xConsistency.ConsEntries.Add(new XMLConsistencyEntry(ConsistencyTrace.Move, TempPath, "", new List<string>(), PreviousSnapshotTime));
                                                else
                                                {
                                                    MovedItems.Add(TempPath);
                                                }
                                            }

                                        }

                                        break;
                                    case Wormhole.Common.Definitions.TreeViewOperations.EXCEPTION:

                                        
                                        string ExceptionsText1 = "";
                                        foreach (string Exc in Item.Exception_Pattern)
                                        {
                                            ExceptionsText1 += Exc + ", ";
                                        }
                                        LOG(Verb.Low, "Processing: " + Item.Operation + ", " + Item.Path + ", " + Item.LatestDestPath + ", " + ExceptionsText1);

                                        // The base folder for the pattern removal uses the same
                                        // destination mapping as the other operations.
                                        string TempPath1 = Item.LatestDestPath + (Item.LatestDestPath.EndsWith("\\") ? "" : "\\");
                                        TempPath1 += Item.Path.Substring(Item.Path.IndexOf('\\') + 1);

                                        LOG(Verb.High, "TVO path: " + Item.Path + ", Destination path: " + TempPath1);


                                        // Recursion follows the exclude whose filter equals the
                                        // first pattern and whose path equals the operation path
                                        // after both pass through AddFinalSlashToPath, or whose
                                        // path is empty. When several match, the last one wins.
                                        // With none, recursion stays false.
                                        bool tempRecursive = false;


                                        foreach (XMLExclude CurrentExclude in InternalModule.ExcludeList)
                                        {
                                            if (CurrentExclude.FileFilter == Item.Exception_Pattern[0])
                                            {
                                                if ((WhCopyUtilities.AddFinalSlashToPath(CurrentExclude.Path) == WhCopyUtilities.AddFinalSlashToPath(Item.Path)) || (CurrentExclude.Path == "")) {
                                                    tempRecursive = CurrentExclude.Recursive;
                                                }
                                            }
                                        }


                                        // Pass 0 simulates the pattern removal. Failure sets code
                                        // 2. Success writes the trace, as for directory deletions.
                                        if (Pass == 0)
                                        {
                                            LOG(Verb.High, "Deleting (simulation)");
                                            bool tempFatalErrors = false;
                                            if (WhCopyUtilities.Win32DeleteFilePattern(TempPath1, tempRecursive,
                                                Item.Exception_Pattern[0], ref AbortSnapshot, InternalModule,
                                                xSnapshotErrors, new List<string>(), SnapshotTime,
                                                PreviousSnapshotTime, ref MovedItems, ref xSizeResult, ref xConsistency,
                                                true, ref ModuleManagerLogFile, ref LogTraceLock, LogLevel > 0 ? 0 : 1, out tempFatalErrors) == ReturnResult.Failure)
                                            {
                                                AdditionalDeletedFolders = 2;
                                            }
                                            else
                                            {
                                                if (WriteConsistency())
                                                {
                                                    LOG(Verb.Low, "Wrote consistency file OK");
                                                    WroteConsistency = true;
                                                }
                                                else
                                                {
                                                    LOG(Verb.Low, "Failed to write consistency file");
                                                }

                                            }
                                        }
                                        else
                                        {
                                            LOG(Verb.High, "Deleting file pattern");

                                            bool tempFatalErrors = false;
                                            List<string> FilesWithErrors = new List<string>();
                                            // In the real removal, Failure sets code 2. Fatal
                                            // errors set 3, report up to ten names as 4056, and
                                            // break out of the switch. Other errors are reported
                                            // as 4049 and the run continues.
                                            if (WhCopyUtilities.Win32DeleteFilePattern(TempPath1, tempRecursive,
                                                Item.Exception_Pattern[0], ref AbortSnapshot, InternalModule,
                                                xSnapshotErrors, FilesWithErrors, SnapshotTime,
                                                PreviousSnapshotTime, ref MovedItems, ref xSizeResult, ref xConsistency,
                                                false, ref ModuleManagerLogFile, ref LogTraceLock, LogLevel > 0 ? 0 : 1, out tempFatalErrors) == ReturnResult.Failure)
                                            {
                                                AdditionalDeletedFolders = 2;
                                            }
                                            else
                                            {
                                                if (tempFatalErrors)
                                                {
                                                    AdditionalDeletedFolders = 3;
                                                    int ErrorCount = 0;
                                                    foreach (string CurrentFileName in FilesWithErrors)
                                                    {
                                                        ErrorCount++;
                                                        if (ErrorCount > 10)
                                                            break;
                                                        UpdateStatus(1, MethodInfo.GetCurrentMethod().Name, null, Status.Error, 4056, new Exception(CurrentFileName));
                                                    }
                                                    break;
                                                }
                                                else
                                                {

                                                    int ErrorCount = 0;
                                                    foreach (string CurrentFileName in FilesWithErrors)
                                                    {
                                                        ErrorCount++;
                                                        if (ErrorCount > 10)
                                                            break;
                                                        UpdateStatus(1, MethodInfo.GetCurrentMethod().Name, null, Status.Error, 4049, new Exception(CurrentFileName));
                                                    }
                                                }
                                            }

                                        }

                                        break;
                                }
                                // Any nonzero code ends the whole method after the current
                                // operation. An abort is reported as 4011. Otherwise a missing
                                // drive root gives 4048, and the code selects 4016, 4017 or 4019.
                                if (AdditionalDeletedFolders != 0)
                                {
                                    if (AbortSnapshot)
                                    {
                                        AbortSnapshot = false;
                                        LastRunNotCompleted = true;
                                        Thread.Sleep(500);
                                        if (!Discarding)
                                            UpdateStatus(1, MethodInfo.GetCurrentMethod().Name, null, Status.Error, 4011, null);
                                        else ModuleErrorNo = 4011;
                                    }
                                    else
                                    {
                                        if (!Directory.Exists(Path.GetPathRoot(InternalModule.IncludeList[0].LatestDestPath)))
                                        {
                                            Deleted = true;
                                            UpdateStatus(1, MethodInfo.GetCurrentMethod().Name, "Drive: " + InternalModule.IncludeList[0].LatestDestPath.Substring(0, 3), Status.Error, 4048, null);
                                            return;
                                        }

                                        switch (AdditionalDeletedFolders)
                                        {
                                            case 1: UpdateStatus(1, MethodInfo.GetCurrentMethod().Name, null, Status.Error, 4016, null);
                                                break;
                                            case 2: UpdateStatus(1, MethodInfo.GetCurrentMethod().Name, null, Status.Error, 4017, null);
                                                break;
                                            case 3: UpdateStatus(1, MethodInfo.GetCurrentMethod().Name, null, Status.Error, 4019, null);
                                                break;
                                            default:
                                                break;
                                        }
                                        
                                    }
                                    return;
                                }
                                else if ((Pass != 0) && (MoveFilesToHistory(MovedItems, PurePathToLatest, PurePathToHistory, true, xSnapshotErrors) == ReturnResult.Failure))
                                {
                                    // In pass 1, each operation's MovedItems are moved to history
                                    // right after its removal. On Failure, the exception carries
                                    // path, code, description and detail of the last fatal error
                                    // in the list, or is null if there is none, and the run ends
                                    // with 4064.
                                    Exception ex = null;
                                    foreach (XMLError CheckError in xSnapshotErrors.SnapshotErrors)
                                    {
                                        if (CheckError.IsFatal)
                                        {
                                            ex = new Exception(CheckError.Path + ", " + CheckError.ErrorCode + ", " + CheckError.Description + ", " + CheckError.ExceptionDetail);
                                        }
                                    }

                                    UpdateStatus(1, MethodInfo.GetCurrentMethod().Name, null, Status.Error, 4064, ex);
                                    return;
                                }
                            }
                        }
                    }
                    
                    // delete empty dirs
                    if (!DoNotRunCleanup)
                    {
                        // When DoNotRunCleanup is clear, only the latest path is logged. When it
                        // is set, it is cleared here, so it affects a single run.
                        string xPresetLatestPath = XMLFileUtilities.GetUpperDestPath(InternalModule.IncludeList[0], InternalModule.SpecialFolder) + "\\" + FileNames.Default.LATEST_DIR;
                        LOG(Verb.High, "Cleaning directory: " + xPresetLatestPath);
                    }
                    else DoNotRunCleanup = false;


                    // The list is emptied whether or not it held operations. Every early return
                    // above leaves it unchanged.
                    if (TreeViewOperations != null)
                    {
                        TreeViewOperations.Clear();
                    }
                    
                    // The progress total is reset to the change-list size from InsertIntoList,
                    // which drops the new-directory sizes summed above.
                    Progress[1] = TotalSize;

                    // Keys use case-insensitive ordinal comparison, so "C:\A.txt" and "c:\a.TXT"
                    // share one entry. Both ProcessList calls fill this set, and UpdateMetaData
                    // reads it afterwards.
                    SortedDictionary<string, MetaDataEntry> xFinalChanges = new SortedDictionary<string, MetaDataEntry>(StringComparer.OrdinalIgnoreCase);

                    // process filemanager.
                    
                    LOG(Verb.Low, "Process List simulation... ");
                    // The first call, with true as its last argument, is the simulation; the real
                    // call follows only after the trace is written. A non-success result returns.
                    // Only an abort is reported, as 4011; other failures return without a status
                    // from here.
                    if (ProcessList(ref xSnapshotErrors, ref xFinalChanges, ref xSizeResult, SnapshotTime, true) != ReturnResult.Success)
                    {
                        if (AbortSnapshot)
                        {
                            AbortSnapshot = false;
                            LastRunNotCompleted = true;
                            Thread.Sleep(500);
                            if (!Discarding)
                                UpdateStatus(1, MethodInfo.GetCurrentMethod().Name, null, Status.Error, 4011, null);
                            else ModuleErrorNo = 4011;
                        }

                        return;
                    }

                    // save consistency...
                    LOG(Verb.Low, "Writing consistency");
                    // A failed write is only logged. The run continues, and WroteConsistency is
                    // left as the earlier writes set it.
                    if (!WriteConsistency())
                    {
                        LOG(Verb.Low, "Write consistency failed!");
                    }
                    else
                    {
                        LOG(Verb.Low, "Wrote consistency file OK");
                        WroteConsistency = true;
                    }

                    LOG(Verb.Low, "Processing List... ");
                    // process start
                    if (ProcessList(ref xSnapshotErrors, ref xFinalChanges, ref xSizeResult, SnapshotTime, false) != ReturnResult.Success)
                    {
                        if (AbortSnapshot)
                        {
                            AbortSnapshot = false;
                            LastRunNotCompleted = true;
                            Thread.Sleep(500);
                            if (!Discarding)
                                UpdateStatus(1, MethodInfo.GetCurrentMethod().Name, null, Status.Error, 4011, null);
                            else ModuleErrorNo = 4011;
                        }


                        return;
                    }

                    // An abort that arrives after ProcessList succeeded still fails the run with
                    // 4011, before any history metadata is touched.
                    if (AbortSnapshot)
                    {
                        AbortSnapshot = false;
                        LastRunNotCompleted = true;
                        Thread.Sleep(500);
                        if (!Discarding)
                            UpdateStatus(1, MethodInfo.GetCurrentMethod().Name, null, Status.Error, 4011, null);
                        else ModuleErrorNo = 4011;
                        return;
                    }

                    // handle history folder...

                    UpdateStatus(2, MethodInfo.GetCurrentMethod().Name, null, Status.Moving, 514, null);

                    List<string> xFileNamesWithErrors = new List<string>();
                    // UpdateMetaData receives the final change set and FirstTimeBackup, which is
                    // false on this path. On Failure, an abort gives 4011, a missing drive 4048,
                    // and anything else 4014 plus up to ten names as 4043. On success, up to ten
                    // per-file errors are reported as 4049.
                    if (HistoryFolderManager.UpdateMetaData(xFinalChanges, InternalModule, SnapshotTime, xFileNamesWithErrors, xSnapshotErrors,
                        ModuleManagerLogFile.FStream, LogTraceLock, LogLevel > 0 ? 0 : 1, FirstTimeBackup) == ReturnResult.Failure)
                    {
                        if (AbortSnapshot)
                        {
                            AbortSnapshot = false;
                            LastRunNotCompleted = true;
                            Thread.Sleep(500);
                            if (!Discarding)
                                UpdateStatus(1, MethodInfo.GetCurrentMethod().Name, null, Status.Error, 4011, null);
                            else ModuleErrorNo = 4011;
                        }
                        else
                        {
                            if (!LatestDriveExists())
                            {
                                Deleted = true;
                                UpdateStatus(1, MethodInfo.GetCurrentMethod().Name, "Drive: " + InternalModule.IncludeList[0].LatestDestPath.Substring(0, 3), Status.Error, 4048, null);
                                return;
                            }

                            UpdateStatus(1, MethodInfo.GetCurrentMethod().Name, null, Status.Error, 4014, null);
                            int ErrorCount = 0;
                            foreach (string CurrentFileName in xFileNamesWithErrors)
                            {
                                ErrorCount++;
                                if (ErrorCount > 10)
                                    break;
                                UpdateStatus(1, MethodInfo.GetCurrentMethod().Name, null, Status.Error, 4043, new Exception(CurrentFileName));
                            }
                        }

                        return;
                    }
                    else
                    {
                        int ErrorCount = 0;
                        foreach (string CurrentFileName in xFileNamesWithErrors)
                        {
                            ErrorCount++;
                            if (ErrorCount > 10)
                                break;
                            UpdateStatus(1, MethodInfo.GetCurrentMethod().Name, null, Status.Error, 4049, new Exception(CurrentFileName));
                        }
                    }


                }


                // This runs after both the first and the incremental path. Root-folder metadata of
                // each include is patched between the latest and history trees.
                // xAtLeastOneProcessed starts true and turns false on any Failure, so
                // RegisterPatchComplete is called only when no include failed. Patch failures do
                // not fail the snapshot.
                if (HistoryFolderManager.IsPatchRequired(InternalModule, ModuleManagerLogFile.FStream, LogTraceLock, LogLevel > 0 ? 0 : 1, FirstTimeBackup))
                {
                    List<string> xSnapshotErrorsSource = new List<string>();
                    string xSourcePath = XMLFileUtilities.GetUpperDestPath(InternalModule.IncludeList[0], InternalModule.SpecialFolder) + "\\" + FileNames.Default.LATEST_DIR;
                    string xDestinationPath = XMLFileUtilities.GetUpperDestPath(InternalModule.IncludeList[0], InternalModule.SpecialFolder) + "\\" + FileNames.Default.HISTORY_DIR;

                    bool xAtLeastOneProcessed = true;


                    foreach (XMLInclude Item in InternalModule.IncludeList)
                    {
                        if (HistoryFolderManager.PatchMetaDataForRootFolders(Item.Path, xSourcePath, xDestinationPath, InternalModule, 
                            SnapshotTime, ref AbortSnapshot, xSnapshotErrorsSource, ModuleManagerLogFile.FStream, LogTraceLock, LogLevel > 0 ? 0 : 1, FirstTimeBackup) == ReturnResult.Failure)
                        {
                            xAtLeastOneProcessed = false;
                        }
                    }

                    // Up to ten names from the patch step are reported as 4057, whether or not
                    // every include succeeded.
                    int ErrorCount = 0;
                    foreach (string CurrentFileName in xSnapshotErrorsSource)
                    {
                        ErrorCount++;
                        if (ErrorCount > 10)
                            break;
                        UpdateStatus(1, MethodInfo.GetCurrentMethod().Name, null, Status.Error, 4057, new Exception(CurrentFileName));
                    }

                    if (xAtLeastOneProcessed)
                        HistoryFolderManager.RegisterPatchComplete(InternalModule, ModuleManagerLogFile.FStream, LogTraceLock, LogLevel > 0 ? 0 : 1);
                }

                // This is reached only when there was no early return or exception. It is the
                // single place that marks the main stage as successful.
                CopyResultsToDest = true;

            }
            catch (Exception ex)
            {
                // Any exception from the main stage is logged with its stack trace and reported as
                // 4005. CopyResultsToDest stays false.
                LOG(Verb.High, "EXCEPTION: " + ex.Message + ", " + ex.StackTrace);
                UpdateStatus(1, MethodInfo.GetCurrentMethod().Name, null, Status.Error, 4005, ex);
            }
            finally
            {
                try
                {
                    // The summary stage runs on every exit from the main stage, including the
                    // early returns. It fills xSnapshotResult and xSnapshotErrors for either
                    // outcome and saves include and exclude changes.
                    LOG(Verb.Low, "Final Operations 2");
                    Thread.CurrentThread.Priority = System.Threading.ThreadPriority.Normal;
                    if (CopyResultsToDest)
                    {
                        LOG(Verb.Low, "Snapshot success");


                        xSnapshotResult.SnapshotResult = OperationResults.Successful;
                        xSnapshotResult.ModuleName = InternalModule.ModuleName;

                        xSnapshotErrors.SnapshotResult = OperationResults.Successful;

                        // Duration is measured from SnapshotStarted. TotalErrors counts the errors
                        // gathered so far; the illegal-name entries added in the final stage come
                        // after this count.
                        xSnapshotResult.SnapshotDuration = DateTime.Now.Subtract(SnapshotStarted);
                        xSnapshotResult.ErrNo = 0;

                        xSnapshotResult.FileCount = FileCount;
                        xSnapshotErrors.ErrNo = 0;
                        xSnapshotResult.TotalErrors = xSnapshotErrors.SnapshotErrors.Count;
                        xSnapshotErrors.SnapshotTime = SnapshotTime;
                        xSnapshotResult.SnapshotTime = SnapshotTime;
                        xSnapshotResult.Deleted = false;
                        xSnapshotResult.Maintained = false;
                        

                        if (!FirstTimeBackup)
                        {
                            // A manual run is flagged. Otherwise PostponedFrom is filled only when
                            // PostponedData.TryAgain is set.
                            if (ManualBackup)
                                xSnapshotResult.ManualBackup = true;
                            else
                                if (PostponedData.TryAgain)
                                {
                                    xSnapshotResult.PostponedFrom = PostponedData.OriginalTime;
                                }

                            xSnapshotResult.ChangeInLatest = xSizeResult.ChangeInLatest;
                            xSnapshotResult.ChangeInHistory = xSizeResult.DeltaInHistory;
                            // The log is saved under the module name. TotalChanges leaves out
                            // tree-view entries: 12 entries with 3 operations give 9.
                            if (LogEntries != null)
                            {
                                LOG(Verb.Low, "Setting Logentries");
                                LogEntries.SnapshotTime = SnapshotTime;
                                XMLLogFile.SetDocument(ref LogEntries, InternalModule.ModuleName);
                                xSnapshotResult.TotalChanges = LogEntries.LogEntries.Count - TreeViewOpsInLogFile;
                                xSnapshotResult.TotalTreeViewOperations = TreeViewOpsInLogFile;
                            }
                        }
                        else
                        {
                            // For a first backup the log is still saved, but TotalChanges is 0 and
                            // only the operation count is kept.
                            xSnapshotResult.FirstBackup = true;
                            if (LogEntries != null)
                            {
                                LOG(Verb.Low, "Setting Logentries (first time)");
                                LogEntries.SnapshotTime = SnapshotTime;
                                XMLLogFile.SetDocument(ref LogEntries, InternalModule.ModuleName);
                                xSnapshotResult.TotalChanges = 0;
                                xSnapshotResult.TotalTreeViewOperations = TreeViewOpsInLogFile;
                            }
                        }
                        LOG(Verb.Low, "Deleting closed log file");
                        // On success the closed log file is deleted. On failure it is handed to
                        // LoadOldChanges instead.
                        File.Delete(ClosedFileName);
                    }
                    else
                    {
                        LOG(Verb.Low, "Backup failed");
                        // should be in case module is manually changed, else use original value...
                        Postpone(FirstTimeBackup, ManualBackup, LastRunNotCompleted, LastRunNotCompleted ? DateTime.Now : SnapshotTime);
                        
                        xSnapshotResult.PostponedFrom = PostponedData.OriginalTime;
                        xSnapshotResult.SnapshotResult = OperationResults.Unsuccessful;
                        xSnapshotResult.ModuleName = InternalModule.ModuleName;
                        xSnapshotResult.ErrNo = ModuleErrorNo;
                        xSnapshotErrors.ErrNo = ModuleErrorNo;
                        xSnapshotResult.SnapshotDuration = DateTime.Now.Subtract(SnapshotStarted);
                        xSnapshotResult.TotalErrors = xSnapshotErrors.SnapshotErrors.Count;
                        xSnapshotErrors.SnapshotTime = SnapshotTime;
                        xSnapshotResult.SnapshotTime = SnapshotTime;
                        xSnapshotResult.Deleted = false;
                        xSnapshotResult.Maintained = false;
                        xSnapshotResult.FileCount = FileCount;


                        
                        if (!FirstTimeBackup)
                        {
                            if (ManualBackup)
                                xSnapshotResult.ManualBackup = true;
                            // A failed run reports no size change in either tree, whatever
                            // xSizeResult built up.
                            xSnapshotResult.ChangeInHistory = 0;
                            xSnapshotResult.ChangeInLatest = 0;
                            xSnapshotResult.TotalChanges = LogEntries.LogEntries.Count - TreeViewOpsInLogFile;
                            xSnapshotResult.TotalTreeViewOperations = TreeViewOpsInLogFile;
                        }
                        else
                        {
                            xSnapshotResult.FirstBackup = true;
                            xSnapshotResult.TotalTreeViewOperations = TreeViewOpsInLogFile;
                        }

                        // read logs
                        List<string> ZipFilesToLoadFrom = new List<string>();
                        // The closed log file is passed to LoadOldChanges as a single-item list.
                        ZipFilesToLoadFrom.Add(ClosedFileName);
                        LoadOldChanges(ZipFilesToLoadFrom);
                    }
                    
                    // this should be persistent..
                    Progress[0] = 0;
                    Progress[1] = 0;

                    WritingFile = "";


                    Urgency_LastSnapshotFinished = DateTime.Now;


                    try
                    {
                        // Each top-level rename pair becomes two actions at SnapshotTime: its
                        // Value as a NewInclude and its Key as a DeleteInclude. They are appended
                        // to the module's stored include and exclude document, or to a new
                        // collection when reading it fails. Errors here are only logged, and the
                        // dictionary is cleared afterwards either way.
                        if ((TopLevelRenames != null) && (TopLevelRenames.Count > 0))
                        {
                            List<XMLIncludeExcludeWithAction> xIncExList = new List<XMLIncludeExcludeWithAction>();

                            foreach (KeyValuePair<string, string> KvP in TopLevelRenames)
                            {
                                XMLInclude TempInclude1 = new XMLInclude();
                                XMLInclude TempInclude2 = new XMLInclude();

                                TempInclude1.Path = KvP.Value;
                                TempInclude2.Path = KvP.Key;
                                xIncExList.Add(new XMLIncludeExcludeWithAction(TempInclude1, Wormhole.Common.Definitions.TreeViewChanges.NewInclude, SnapshotTime));
                                xIncExList.Add(new XMLIncludeExcludeWithAction(TempInclude2, Wormhole.Common.Definitions.TreeViewChanges.DeleteInclude, SnapshotTime));
                            }


                            XMLIncludeExcludeCollection xActionList;

                            if (XMLIncludeExcludeFile.GetDocument(out xActionList, InternalModule.ModuleName) == ReturnResult.Failure)
                            {
                                xActionList = new XMLIncludeExcludeCollection();

                                foreach (XMLIncludeExcludeWithAction xItem in xIncExList)
                                {
                                    xActionList.XIncExcList.Add(xItem);
                                }
                                LOG(Verb.High, "Setting IncExcCollection document (update) - CHECK");
                                XMLIncludeExcludeFile.SetDocument(ref xActionList, InternalModule.ModuleName);
                            }
                            else
                            {
                                foreach (XMLIncludeExcludeWithAction xItem in xIncExList)
                                {
                                    xActionList.XIncExcList.Add(xItem);
                                }
                                LOG(Verb.High, "Setting IncExcCollection document (new) - CHECK");
                                XMLIncludeExcludeFile.SetDocument(ref xActionList, InternalModule.ModuleName);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        LOG(Verb.High, "Exception when adding TopLevelRenames (Snapshot): " + ex.Message + ", " + ex.StackTrace);
                    }

                    if (TopLevelRenames != null)
                    {
                        TopLevelRenames.Clear();
                    }
                    
                    

                    bool TVChanged = false;
                    if (TreeViewChanges != null)
                    {
                        if (TreeViewChanges.Count != 0)
                            TVChanged = true;
                    }

                    // A first backup rewrites the document from scratch, with every include as
                    // NewInclude and every exclude as NewExclude. Otherwise pending
                    // TreeViewChanges are appended to the stored document, or to a new one if it
                    // cannot be read.
                    if ((TVChanged) || (FirstTimeBackup))
                    {
                        if (FirstTimeBackup)
                        {
                            XMLIncludeExcludeCollection xActionList = new XMLIncludeExcludeCollection();
                            foreach (XMLInclude IncItem in InternalModule.IncludeList)
                            {
                                XMLIncludeExcludeWithAction Item = new XMLIncludeExcludeWithAction(IncItem, Wormhole.Common.Definitions.TreeViewChanges.NewInclude, SnapshotTime);
                                xActionList.XIncExcList.Add(Item);
                            }
                            foreach (XMLExclude ExcItem in InternalModule.ExcludeList)
                            {
                                XMLIncludeExcludeWithAction Item = new XMLIncludeExcludeWithAction(ExcItem, Wormhole.Common.Definitions.TreeViewChanges.NewExclude, SnapshotTime);
                                xActionList.XIncExcList.Add(Item);
                            }
                            LOG(Verb.High, "Setting IncExcCollection document (first time)");
                            XMLIncludeExcludeFile.SetDocument(ref xActionList, InternalModule.ModuleName);
                        }
                        else if (TreeViewChanges != null)
                        {
                            XMLIncludeExcludeCollection xActionList;

                            if (XMLIncludeExcludeFile.GetDocument(out xActionList, InternalModule.ModuleName) == ReturnResult.Failure)
                            {
                                xActionList = new XMLIncludeExcludeCollection();

                                foreach (XMLIncludeExcludeWithAction xItem in TreeViewChanges)
                                {
                                    xActionList.XIncExcList.Add(xItem);
                                }
                                LOG(Verb.High, "Setting IncExcCollection document (update)");
                                XMLIncludeExcludeFile.SetDocument(ref xActionList, InternalModule.ModuleName);
                            }
                            else
                            {
                                foreach (XMLIncludeExcludeWithAction xItem in TreeViewChanges)
                                {
                                    xActionList.XIncExcList.Add(xItem);
                                }
                                LOG(Verb.High, "Setting IncExcCollection document (new)");
                                XMLIncludeExcludeFile.SetDocument(ref xActionList, InternalModule.ModuleName);
                            }
                        }
                        
                    }
                    // TreeViewChanges is emptied on every outcome once it has been saved or
                    // skipped.
                    if (TreeViewChanges != null)
                    {
                        TreeViewChanges.Clear();
                    }
                    



                }
                catch (Exception ex)
                {
                    // An exception in the summary stage is reported as 4041 and forces the failure
                    // fields. Setting CopyResultsToDest false sends the final stage down the
                    // failure path.
                    LOG(Verb.High, "EXCEPTION: " + ex.Message + ", " + ex.StackTrace);
                    UpdateStatus(1, MethodInfo.GetCurrentMethod().Name, null, Status.Error, 4041, ex);

                    xSnapshotResult.SnapshotResult = OperationResults.Unsuccessful;
                    xSnapshotResult.PostponedFrom = PostponedData.OriginalTime;
                    xSnapshotResult.SnapshotResult = OperationResults.Unsuccessful;
                    xSnapshotResult.ModuleName = InternalModule.ModuleName;
                    xSnapshotResult.ErrNo = ModuleErrorNo;
                    xSnapshotErrors.ErrNo = ModuleErrorNo;
                    xSnapshotResult.SnapshotDuration = DateTime.Now.Subtract(SnapshotStarted);
                    xSnapshotResult.FileCount = FileCount;
                    xSnapshotResult.TotalErrors = xSnapshotErrors.SnapshotErrors.Count;
                    xSnapshotErrors.SnapshotTime = SnapshotTime;
                    xSnapshotResult.SnapshotTime = SnapshotTime;
                    xSnapshotResult.Deleted = false;
                    xSnapshotResult.Maintained = false;
                    CopyResultsToDest = false;
                }
                finally
                {
                    // The out parameter is assigned in a finally, so the caller gets
                    // xSnapshotResult even if the summary stage threw. A null or empty ModuleName
                    // falls back to the module's own name.
                    xResult = xSnapshotResult;
                    if (xResult.ModuleName == null || xResult.ModuleName == "")
                        xResult.ModuleName = InternalModule.ModuleName;
                }

                #region 3rd part

                try
                {
                    // The final stage makes the snapshot permanent or rolls it back, then clears
                    // the lists used for this run.
                    LOG(Verb.Low, "Final Operations 3");

                    // A destination drive that is missing now overrides success. Deleted, set
                    // where an earlier drive check already reported, suppresses a second message.
                    if (!LatestDriveExists())
                    {
                        if (!Deleted)
                            UpdateStatus(1, MethodInfo.GetCurrentMethod().Name, "- Drive: " + InternalModule.IncludeList[0].LatestDestPath.Substring(0, 3),
                                                         Status.Error, 4052, null);

                        CopyResultsToDest = false;
                    }


                    if (CopyResultsToDest)
                    {

                        // Each illegally named file becomes an error entry with code 537 just
                        // before the results are written.
                        foreach (string CurrentIllegalFile in IllegalCharacterFiles)
                        {
                            xSnapshotErrors.AddSS(true, CurrentIllegalFile, CurrentIllegalFile, 537, "", "", false);
                        }


                        LOG(Verb.High, "MAKING SNAPSHOT PERMANENT");
                        WriteResults(ref xSnapshotResult, ref xSnapshotErrors, FirstTimeBackup);

                        CopyResultsFileToDest();
                        // If the drive disappears after the results are copied, the last success
                        // entry is changed to a failure. MadeChangesOk then stays false, so the
                        // last finally takes the rollback path.
                        if (!LatestDriveExists())
                        {
                            UpdateStatus(1, MethodInfo.GetCurrentMethod().Name, "-- Drive: " + InternalModule.IncludeList[0].LatestDestPath.Substring(0, 3), Status.Error, 4052, null);
                            Exception xe;
                            if (XMLResultsCollectionFile.ChangeLastSuccessToFailure(InternalModule.ModuleName, out xe))
                            {
                                LOG(Verb.High, "Cannot remove last success: " + xe.Message + ", " + xe.StackTrace);
                            }                        

                        }
                        else
                        {
                            // Both consistency records are removed only after the results are in
                            // place. A failure at any earlier point still finds them for rollback.
                            LOG(Verb.Low, "Deleting Consistency");
                            DeleteConsistency();
                            LOG(Verb.Low, "Deleted Consistency");

                            DeleteHistoryConsistency();

                            

                            FoundOneSnapshotSuccess = true;

                            LOG(Verb.High, "MADE SNAPSHOT PERMANENT");

                            // For incremental runs, the cached master file under the upper
                            // destination path gets this module's current include and exclude
                            // lists. They replace the lists of the entry with the same ModuleName,
                            // or InternalModule is added when no entry matches. A failed read or
                            // an exception is only logged.
                            if (!FirstTimeBackup)
                            {
                                try
                                {
                                    LOG(ModuleManager.Verb.High, "Updating Cached XMLMaster");
                                    XMLMaster xMaster = new XMLMaster();
                                    if (XMLMasterFile.GetCachedMasterFile(WhCopyUtilities.AddFinalSlashToPath(XMLFileUtilities.GetUpperDestPath(InternalModule.IncludeList[0], InternalModule.SpecialFolder)), out xMaster) == ReturnResult.Success)
                                    {
                                        LOG(ModuleManager.Verb.High, "Got Cached XMLMaster");
                                        bool xExists = false;
                                        foreach (XMLModule CurrentModule in xMaster.ModuleList)
                                        {
                                            if (CurrentModule.ModuleName == InternalModule.ModuleName)
                                            {
                                                CurrentModule.IncludeList.Clear();
                                                CurrentModule.ExcludeList.Clear();

                                                foreach (XMLInclude CurrentInclude in InternalModule.IncludeList)
                                                {
                                                    CurrentModule.IncludeList.Add(CurrentInclude);
                                                }
                                                foreach (XMLExclude CurrentExclude in InternalModule.ExcludeList)
                                                {
                                                    CurrentModule.ExcludeList.Add(CurrentExclude);
                                                }
                                                xExists = true;
                                                break;
                                            }
                                        }
                                        if (!xExists)
                                        {
                                            xMaster.ModuleList.Add(InternalModule);
                                        }

                                        XMLMasterFile.SetCachedDocument(ref xMaster, XMLFileUtilities.GetUpperDestPath(InternalModule.IncludeList[0], InternalModule.SpecialFolder));
                                        LOG(ModuleManager.Verb.High, "Updated Cached XMLMaster");
                                    }
                                    else
                                    {
                                        LOG(ModuleManager.Verb.High, "Did not get Cached XMLMaster");
                                    }
                                }
                                catch (Exception ex)
                                {
                                    LOG(ModuleManager.Verb.High, "EXCEPTION While Updating Cached XMLMaster: " + ex.Message + ", " + ex.StackTrace);
                                }
                            }
                            // MadeChangesOk is set only here, after results, consistency cleanup
                            // and the cache update attempt. It decides the final status and
                            // whether a second rollback is tried.
                            MadeChangesOk = true;
                        }

                        LOG(ModuleManager.Verb.Low, "ADDING SKIPPED FILES. Module Errors = " + xSnapshotErrors.SnapshotErrors.Count);
                        // Errors flagged IsSkippedFile whose SourcePath is non-empty and still
                        // exists become SkippedFile entries. Each holds the file's last write time
                        // and a Changed event built from its folder and name. This runs even when
                        // the drive check above failed. Per-entry exceptions are logged and the
                        // loop goes on.
                        if (xSnapshotErrors.SnapshotErrors.Count>0)
                            foreach (XMLError Item in xSnapshotErrors.SnapshotErrors)
                            {
                                LOG(ModuleManager.Verb.Low, "Processing: " + Item.Path);
                                try
                                {
                                    if (Item.IsSkippedFile && (Item.SourcePath != "") && File.Exists(Item.SourcePath))
                                    {
                                        FileSystemEventArgs xFsea = new FileSystemEventArgs(WatcherChangeTypes.Changed, WhCopyUtilities.PathGetDirectoryName(Item.SourcePath), WhCopyUtilities.PathGetFileName(Item.SourcePath));
                                        FileInfo xFInfo = new FileInfo(Item.SourcePath);

                                        LOG(ModuleManager.Verb.Low, "Adding skipped file: " + xFsea.FullPath);
                                        SkippedFiles.Add(new SkippedFile(xFInfo.LastWriteTime, xFsea));
                                    }
                                    else
                                    {
                                        LOG(ModuleManager.Verb.Low, "File not added");
                                    }
                                }
                                catch (Exception ex)
                                {
                                    LOG(ModuleManager.Verb.High, "Error when adding file: " + ex.Message + ", " + ex.StackTrace);
                                }
                            }
                    }
                    else
                    {
                        // Failure results are written and copied too. Unless Discarding,
                        // RevertSnapshot is tried when a trace was written, and RecoverHistory
                        // when a history consistency exists. Each consistency is deleted only
                        // after its own rollback succeeds; a failed rollback reports 4203 or 4204
                        // and leaves it in place.
                        LOG(Verb.Low, "Snapshot failure...");
                        WriteResults(ref xSnapshotResult, ref xSnapshotErrors, FirstTimeBackup);
                        CopyResultsFileToDest();

                        if (!Discarding)
                        {
                            if (!FirstTimeBackup)
                                UpdateStatus(2, MethodInfo.GetCurrentMethod().Name, null, Status.Reverting, 517, null);

                            if (WroteConsistency)
                            {
                                LOG(Verb.Low, "Wrote consistency... trying revert");
                                if (RevertSnapshot(false))
                                {
                                    LOG(Verb.Low, "Revert succeeded");
                                    DeleteConsistency();
                                    LOG(Verb.Low, "Deleted Consistency");
                                }
                                else
                                {
                                    UpdateStatus(2, MethodInfo.GetCurrentMethod().Name, null, Status.Error, 4203, null);
                                }
                            }

                            if (HistoryConsistencyExists())
                            {
                                LOG(Verb.Low, "Only trying history revert");
                                string tempMessage;
                                if (HistoryFolderManager.RecoverHistory(InternalModule, out tempMessage, ModuleManagerLogFile == null ? null : ModuleManagerLogFile.FStream, LogTraceLock, LogLevel > 0 ? 0 : 1) == ReturnResult.Failure)
                                {
                                    UpdateStatus(2, MethodInfo.GetCurrentMethod().Name, null, Status.Error, 4204, new Exception(tempMessage));
                                }
                                else // successfully patched and moved back... remove the consistency
                                {
                                    DeleteHistoryConsistency();
                                }
                            }


                            // Reverted is set after the attempts whatever their outcome, so the
                            // last finally does not try again.
                            Reverted = true;
                        }

                    }

                    // The log entries, the sorted change list and the error list are cleared at
                    // the end of this stage on both outcomes.
                    FoundOneSnapshotEntry = true;

                    

                    if (LogEntries != null)
                        LogEntries.LogEntries.Clear();

                    if (SortedChangeList != null)
                        SortedChangeList.Clear();

                    if (xSnapshotErrors != null)
                        xSnapshotErrors.SnapshotErrors.Clear();
                }
                catch (Exception ex) 
                {
                    // An exception here is reported as 4010. Reverted and MadeChangesOk may still
                    // be false, and the last finally handles that case.
                    LOG(Verb.High, "EXCEPTION: " + ex.Message + ", " + ex.StackTrace);
                    UpdateStatus(1, MethodInfo.GetCurrentMethod().Name, null, Status.Error, 4010, ex);
                }
                finally
                {
                    // The abort flag, the manual flag and the illegal-name list are reset on every
                    // outcome, so the next run starts clean.
                    AbortSnapshot = false;
                    DoBackupNow = false;
                    IllegalCharacterFiles.Clear();
                    Thread.Sleep(100);

                    // Success sets LastSnapshotWasSuccess, reports 5002, and only then calls
                    // DeleteRecoveredFiles.
                    if (MadeChangesOk)
                    {
                        LOG(Verb.Low, "SnapshotSuccess2");
                        LastSnapshotWasSuccess = true;
                        UpdateStatus(2, MethodInfo.GetCurrentMethod().Name, null, Status.OperationSuccessfullyCompleted, 5002, null);

                        DeleteRecoveredFiles();
                    }
                    else
                    {
                        // might happen if there was more than one failure condition met...
                        TookCheckYet = false;

                        // This is a second rollback for runs where the final stage did not reach
                        // its own. Examples are an exception in that stage, or the success branch
                        // that lost the drive after copying results. It uses the same conditions
                        // as before, reporting 4206 or 4207.
                        if (!Reverted && !Discarding)
                        {
                            LOG(Verb.Low, "Not reverted yet!!");
                            UpdateStatus(2, MethodInfo.GetCurrentMethod().Name, null, Status.Reverting, 517, null);

                            if (WroteConsistency)
                            {
                                LOG(Verb.Low, "Wrote consistency... trying revert (2)");
                                if (RevertSnapshot(false))
                                {
                                    LOG(Verb.Low, "Revert succeeded");
                                    DeleteConsistency();
                                    LOG(Verb.Low, "Deleted Consistency");
                                }
                                else
                                {
                                    UpdateStatus(2, MethodInfo.GetCurrentMethod().Name, null, Status.Error, 4206, null);
                                }
                            }

                            if (HistoryConsistencyExists())
                            {
                                LOG(Verb.Low, "Only trying history revert");
                                string tempMessage;
                                if (HistoryFolderManager.RecoverHistory(InternalModule, out tempMessage, ModuleManagerLogFile == null ? null : ModuleManagerLogFile.FStream, LogTraceLock, LogLevel > 0 ? 0 : 1) == ReturnResult.Failure)
                                {
                                    UpdateStatus(2, MethodInfo.GetCurrentMethod().Name, null, Status.Error, 4207, new Exception(tempMessage));
                                }
                                else // successfully patched and moved back... remove the consistency
                                {
                                    DeleteHistoryConsistency();
                                }
                            }
                        }

                        // Any run without MadeChangesOk ends with LastSnapshotWasSuccess false.
                        // Status 5003 is sent unless Discarding.
                        LastSnapshotWasSuccess = false;
                        if (!Discarding)
                            UpdateStatus(1, MethodInfo.GetCurrentMethod().Name, null, Status.OperationSuccessfullyCompleted, 5003, null);
                    }



                }

                #endregion
            }
        }

        #endregion
    }
}
