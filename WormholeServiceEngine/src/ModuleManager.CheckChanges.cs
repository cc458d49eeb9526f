/*
 * Detects what changed in a backup module since its last snapshot and turns those differences into
 * tree-view operations. CheckForChanges stops the watcher, reopens the module log, restarts the
 * watcher, then calls BuildTreeviewChanges. That call fills the shared TreeViewChanges list by
 * diffing the current include and exclude lists against the module stored in the cached master
 * file. CheckForChanges then runs CompareFolder for include folders that pass the drive and access
 * checks. Finally it maps each TreeViewChanges entry to ADD, DELETE or EXCLUDE entries in
 * TreeViewOperations through AddTreeViewOperation, with exception paths gathered by
 * AddNewException.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Wormhole.Common;
using System.IO;
using System.Reflection;

namespace Wormhole.ServiceEngine
{
    public partial class ModuleManager
    {
        /// <summary>
        /// Rebuilds TreeViewChanges from scratch on each call. With FirstTime true, every current
        /// include becomes INCLUDE and every exclude becomes EXCLUDE. Otherwise the current lists
        /// are diffed against the same-named module in the cached master file, producing INCLUDE,
        /// UNINCLUDE, EXCLUDE and UNEXCLUDE entries, and each stored top-level rename is replayed
        /// as a rename event. Each entry is stamped with DateTime.Now. The non-first path reads
        /// InternalModule.IncludeList[0], so it needs at least one include.
        /// </summary>
        private void BuildTreeviewChanges(bool FirstTime)
        {
            LOG(Verb.Low, "Building treeview changes. FirstTime = " + FirstTime.ToString());

            // A new list replaces the old one before any early return, so a missing cache file or
            // module leaves TreeViewChanges empty rather than holding the previous run's entries.
            TreeViewChanges = new List<XMLIncludeExcludeWithAction>();

            if (FirstTime)
            {
                foreach (XMLInclude include in InternalModule.IncludeList)
                {
                    LOG(Verb.Low, "Present included: " + include.Path + ", " + include.LatestDestPath);

                    TreeViewChanges.Add(new XMLIncludeExcludeWithAction(include, Definitions.TreeViewChanges.INCLUDE, DateTime.Now));
                }
                foreach (XMLExclude exclude in InternalModule.ExcludeList)
                {
                    LOG(Verb.Low, "Present excluded: " + exclude.Path + ", " + exclude.FileFilter + ", " + exclude.Recursive.ToString());

                    TreeViewChanges.Add(new XMLIncludeExcludeWithAction(exclude, Definitions.TreeViewChanges.EXCLUDE, DateTime.Now));
                }
            }
            else
            {
                // OldModule is filled by CopyModules from the matching cached module and is what
                // the comparisons below read as the previous state.
                XMLModule OldModule = new XMLModule();

                // The cached master file is located from the upper destination path of the first
                // include; without it there is nothing to diff against, so no changes are
                // reported.
                if (!XMLMasterFile.CachedMasterFileExists(XMLFileUtilities.GetUpperDestPath(InternalModule.IncludeList[0], InternalModule.SpecialFolder)))
                {
                    LOG(Verb.High, "Cached master file does not exist");
                    return;
                }

                XMLMaster oldMaster;
                XMLMasterFile.GetCachedMasterFile(XMLFileUtilities.GetUpperDestPath(InternalModule.IncludeList[0], InternalModule.SpecialFolder), out  oldMaster);
                bool found = false;
                LOG(Verb.Low, "Loaded cached master file");
                // Only the first module whose name equals InternalModule.ModuleName exactly is
                // used; if none matches, the method returns with an empty change list.
                foreach (XMLModule module in oldMaster.ModuleList)
                {
                    if (module.ModuleName == InternalModule.ModuleName)
                    {
                        found = true;
                        LOG(Verb.Low, "Found: " + module.ModuleName);
                        XMLModule.CopyModules(module, ref OldModule);
                        break;
                    }
                }
                if (!found)
                    return;

                LOG(Verb.Low, "Comparing includes...");

                // Both lists hold include paths with any trailing slash stripped, so "C:\Data\"
                // and "C:\Data" compare equal; List.Contains is still an exact, case-sensitive
                // string match.
                List<string> NewIncludes = new List<string>();
                List<string> OldIncludes = new List<string>();
                foreach (XMLInclude include in OldModule.IncludeList)
                {
                    LOG(Verb.Low, "Adding old include: " + include.Path + ", " + include.LatestDestPath);

                    OldIncludes.Add(WhCopyUtilities.RemoveFinalSlashFromPath(include.Path));
                }
                foreach (XMLInclude include in InternalModule.IncludeList)
                {
                    LOG(Verb.Low, "Adding new include: " + include.Path + ", " + include.LatestDestPath);

                    NewIncludes.Add(WhCopyUtilities.RemoveFinalSlashFromPath(include.Path));
                }
                // An old include missing from the new list is reported as UNINCLUDE unless a
                // rename accounts for it. Example: old include "C:\Docs\", rename key "C:\Docs"
                // with value "C:\Papers", and new include "C:\Papers". Here tempPath becomes
                // "C:\Papers", is found in NewIncludes, and nothing is added.
                foreach (XMLInclude include in OldModule.IncludeList)
                {

                    if (!NewIncludes.Contains(WhCopyUtilities.RemoveFinalSlashFromPath(include.Path)))
                    {

                        LOG(Verb.High, "An old include path is no longer in the include list: " + include.Path);
                        string tempPath = WhCopyUtilities.RemoveFinalSlashFromPath(include.Path);

                        // Entries are scanned in enumeration order and tempPath is updated in
                        // place. A later entry whose key equals an earlier entry's value is
                        // therefore followed as well, and the last match decides the final path.
                        foreach (KeyValuePair<string, string> valuePair in TopLevelRenames)
                        {
                            if(WhCopyUtilities.RemoveFinalSlashFromPath(valuePair.Key)==tempPath)
                            {
                                LOG(Verb.High, "Found. Renamed to: " + valuePair.Value);
                                tempPath = WhCopyUtilities.RemoveFinalSlashFromPath(valuePair.Value);
                            }
                        }
                        if (!NewIncludes.Contains(WhCopyUtilities.RemoveFinalSlashFromPath(tempPath)))
                        {

                            LOG(Verb.High, "Adding unincluded: " + include.Path);

                            TreeViewChanges.Add(new XMLIncludeExcludeWithAction(include, Definitions.TreeViewChanges.UNINCLUDE, DateTime.Now));

                        }
                    }



                }
                // The reverse check: a new include absent from the old list is reported as INCLUDE
                // unless some rename maps it back to an old include.
                foreach (XMLInclude include in InternalModule.IncludeList)
                {
                    if (!OldIncludes.Contains(WhCopyUtilities.RemoveFinalSlashFromPath(include.Path)))
                    {

                        LOG(Verb.High, "A new include path was not in old exclude: " + include.Path);

                        string tempPath = WhCopyUtilities.RemoveFinalSlashFromPath(include.Path);

                        // Here the match is on the value, and tempPath moves to the key. The scan
                        // runs from the last index to the first, so an earlier index that matches
                        // the already updated path can still apply afterwards.
                        for (int x = TopLevelRenames.Count - 1; x > -1; x--)
                        {

                            if (WhCopyUtilities.RemoveFinalSlashFromPath(TopLevelRenames.Values[x])== WhCopyUtilities.RemoveFinalSlashFromPath(tempPath))
                            {
                                LOG(Verb.High, "Found. Renamed to: " + TopLevelRenames.Keys[x]);
                                tempPath = WhCopyUtilities.RemoveFinalSlashFromPath(TopLevelRenames.Keys[x]);
                            }
                        }
                        if (!OldIncludes.Contains(WhCopyUtilities.RemoveFinalSlashFromPath(tempPath)))
                        {

                            LOG(Verb.High, "Added included: " + include.Path);

                            TreeViewChanges.Add(new XMLIncludeExcludeWithAction(include, Definitions.TreeViewChanges.INCLUDE, DateTime.Now));

                        }

                    }
                }

                // Each top-level rename is fed to WormWatcher_Renamed_NoEvent as a synthetic
                // RenamedEventArgs. The directory comes from the value's parent. The event's Name
                // comes from the value's last segment and its OldName from the key's last segment,
                // both with a trailing slash added.
                if (TopLevelRenames != null && TopLevelRenames.Count > 0)
                {
                    LOG(Verb.High, "Checking Top Level Renames (Count = " + TopLevelRenames.Count.ToString() + ")");

                    foreach (KeyValuePair<string, string> valuePair in TopLevelRenames)
                    {
                        string tlpPath = WhCopyUtilities.PathGetDirectoryName(valuePair.Value);

                        string oldName = WhCopyUtilities.PathGetFileName(valuePair.Value);
                        string newName = WhCopyUtilities.PathGetFileName(valuePair.Key);

                        RenamedEventArgs RArgs = new RenamedEventArgs(WatcherChangeTypes.Renamed, tlpPath,
                            WhCopyUtilities.AddFinalSlashToPath(oldName),
                            WhCopyUtilities.AddFinalSlashToPath(newName));

                        LOG(Verb.High, "Adding rename event to FSW loop: " + tlpPath
                            + ", " + oldName
                            + ", " + newName);

                        WormWatcher_Renamed_NoEvent(RArgs, DateTime.Now);
                    }
                }
                LOG(Verb.Low, "Comparing old excludes...");

                // Excludes are matched on FileFilter, Path and Recursive together, using exact,
                // case-sensitive string equality. Changing only the filter or the recursive flag
                // therefore yields one UNEXCLUDE for the old entry and one EXCLUDE for the new
                // one. Unlike include paths, these paths are compared without slash normalising.
                foreach (XMLExclude exclude in OldModule.ExcludeList)
                {

                    bool OldExcludeFoundInCurrent = false;

                    foreach (XMLExclude exclude2 in InternalModule.ExcludeList)
                    {
                        if (exclude2.FileFilter == exclude.FileFilter
                            && exclude2.Path == exclude.Path
                            && exclude2.Recursive == exclude.Recursive)
                        {
                            LOG(Verb.Low, "Found: " + exclude.Path + ", " + exclude.FileFilter + ", " + exclude.Recursive.ToString());

                            OldExcludeFoundInCurrent = true;
                        }
                    }
                    // An old exclude listed twice and gone from the current list yields two
                    // UNEXCLUDE entries, one per occurrence.
                    if (!OldExcludeFoundInCurrent)
                    {
                        LOG(Verb.High, "Adding unexcluded: " + exclude.Path + ", " + exclude.FileFilter + ", " + exclude.Recursive.ToString());

                        TreeViewChanges.Add(new XMLIncludeExcludeWithAction(exclude, Definitions.TreeViewChanges.UNEXCLUDE, DateTime.Now));

                    }
                }
                LOG(Verb.Low, "Comparing new excludes...");

                // Mirror of the loop above: each current exclude with no identical old exclude
                // becomes an EXCLUDE entry.
                foreach (XMLExclude exclude in InternalModule.ExcludeList)
                {

                    bool NewExcludeFoundInOld = false;
                    foreach (XMLExclude exclude2 in OldModule.ExcludeList)
                    {
                        if (exclude2.FileFilter == exclude.FileFilter
                            && exclude2.Path == exclude.Path
                            && exclude2.Recursive == exclude.Recursive)
                        {
                            LOG(Verb.Low, "Found: " + exclude.Path + ", " + exclude.FileFilter + ", " + exclude.Recursive.ToString());

                            NewExcludeFoundInOld = true;
                        }
                    }
                    if (!NewExcludeFoundInOld)
                    {
                        LOG(Verb.High, "Adding excluded: " + exclude.Path + ", " + exclude.FileFilter + ", " + exclude.Recursive.ToString());

                        TreeViewChanges.Add(new XMLIncludeExcludeWithAction(exclude, Definitions.TreeViewChanges.EXCLUDE, DateTime.Now));
                    }
                }
            }

        }
        /// <summary>
        /// Adds TVO unless an operation with the same Path is already listed whose kind is not
        /// EXCLUDE. The first ADD or DELETE for a path wins, and an existing EXCLUDE operation
        /// never blocks a new one. Path comparison is exact string equality, and the list is only
        /// appended to.
        /// </summary>
        private void AddTreeViewOperation(ref List<TreeViewOperation> TreeViewOperations, TreeViewOperation TVO)
        {
            foreach (TreeViewOperation op1 in TreeViewOperations)
            {
                if (op1.Path == TVO.Path && op1.Operation != Definitions.TreeViewOperations.EXCLUDE)
                {
                    return;
                }
            }
            TreeViewOperations.Add(TVO);
        }
        /// <summary>
        /// Appends Path only when no identical string (exact, case-sensitive) is already in
        /// Exceptions, so repeated matches for one change produce a single exception each.
        /// </summary>
        private void AddNewException(ref List<string> Exceptions, string Path)
        {
            foreach (string exception in Exceptions)
            {
                if (exception == Path)
                    return;
            }
            Exceptions.Add(Path);
        }
        /// <summary>
        /// Runs one incremental check and builds TreeViewOperations from the tree-view diff. On
        /// success, ModuleFileCounts.AllFilesCount takes FileCount. When the try block fails,
        /// aborts or returns early without success, the counts from before the call are restored
        /// and LastSnapshotWasSuccess is cleared.
        /// </summary>
        public void CheckForChanges()
        {
            

            // Old holds the counts as they were before this check so the finally block can put
            // them back if the check does not succeed; ModuleFileCounts is then reset to an empty
            // set for this run.
            XMLFileCounts Old = new XMLFileCounts(InternalModule.ModuleName, ModuleFileCounts.WordCount, ModuleFileCounts.ExcelCount, ModuleFileCounts.PowerPointCount, ModuleFileCounts.PictureCount, ModuleFileCounts.MusicCount, ModuleFileCounts.AllFilesCount);


            ModuleFileCounts = new XMLFileCounts();
            ModuleFileCounts.ModuleName = InternalModule.ModuleName;

            LOG(Verb.Low, "Checking for changes in " + InternalModule.ModuleName);

            
            // The log file is closed and reopened between WormWatcherStop and WormWatcherStart, so
            // the watcher is not running during the swap.
            WormWatcherStop();

            LOG(Verb.Low, "Starting new log file");
            ModuleLogFile.FileClose();
            // A failed open is retried once after two seconds. If the second attempt also fails,
            // status 3000 is reported and the method returns before the try block is entered.
            if (OpenLogFile(false, false) == Definitions.ReturnResult.FAIL)
            {
                Thread.Sleep(2000);
                if (OpenLogFile(false, false) == Definitions.ReturnResult.FAIL)
                {
                    UpdateStatus(Definitions.BackupModes.INCREMENTAL, MethodBase.GetCurrentMethod().Name, null, Definitions.Status.FAIL, 3000, null);
                    return;
                }
            }
            
            WormWatcherStart();//For live changes

            DoNotRunCleanup = true;

            // Called with false, so TreeViewChanges reflects the diff against the cached master
            // file; it must be filled before the operations loop further down reads it.
            BuildTreeviewChanges(false);

            // TreeViewOperations and SkippedFiles start empty on every check, so entries from a
            // previous run are never carried over.
            TreeViewOperations = new List<TreeViewOperation>();

            SkippedFiles = new List<SkippedFile>();

            bool Success=false;
            try
            {
                // Lowest priority covers the folder comparison and the operation building; the
                // finally block sets it back to Normal.
                Thread.CurrentThread.Priority = ThreadPriority.Lowest;
                FileCount = 0;
                // When FirstTime() is true, status 3010 is reported and the method returns from
                // inside the try, so the finally block treats the run as failed and restores the
                // old counts.
                if (!FirstTime())
                {


                    UpdateStatus(Definitions.BackupModes.BACKUPPROGRESSUPDATE, MethodBase.GetCurrentMethod().Name, null, Definitions.Status.INFO, 504, null);


                    // FileCount is the number of files under the LATEST_DIR folder beneath the
                    // first include's upper destination path. It becomes the progress total in
                    // Progress[1], with Progress[0] reset to zero.
                    FileCount = WhCopyUtilities.Win32GetFileCount(XMLFileUtilities.GetUpperDestPath(InternalModule.IncludeList[0], InternalModule.SpecialFolder) + "\\" + Wormhole.Common.Properties.FileNames.Default.LATEST_DIR);

                    LOG(Verb.High, "Filecount = " + FileCount.ToString());

                    UpdateStatus(Definitions.BackupModes.BACKUPPROGRESSUPDATE, MethodBase.GetCurrentMethod().Name, FileCount.ToString(), Definitions.Status.FAIL, 505, null);

                    Progress[1]= FileCount;
                    Progress[0] = 0;

                    // The loop below enumerates this separate list of Path and LatestDestPath
                    // copies rather than InternalModule.IncludeList itself, so changes to that
                    // list while CompareFolder runs do not disturb the enumeration.
                    List<XMLInclude> IncludeListCopy = new List<XMLInclude>();


                    foreach (XMLInclude include in InternalModule.IncludeList)
                    {
                        XMLInclude newInclude = new XMLInclude();
                        newInclude.LatestDestPath = include.LatestDestPath;
                        newInclude.Path = include.Path;
                        IncludeListCopy.Add(newInclude);
                    }

                    
                    List<string> GoodList = new List<string>();
                    List<string> BadList = new List<string>();

                    // An include whose source folder no longer exists is passed over; the loop
                    // stops as soon as AbortCheck is set.
                    foreach (XMLInclude include in IncludeListCopy)
                    {
                        if (AbortCheck)
                            break;
                        
                        if (Directory.Exists(include.Path))
                        {

                            LogicalDrive IncludeDrive = new LogicalDrive();

                            

                            // Each drive letter is classified once per check and cached in the
                            // good or bad list. A drive that is not found is good, and so is one
                            // with no file system reported or one whose name contains "csc".
                            // Everything else is bad.
                            if (!BadList.Contains(include.Path.Substring(0, 1))
                                && !GoodList.Contains(include.Path.Substring(0, 1)))
                            {

                                if (Hardware.GetSingleLogicalDrive(ref IncludeDrive, include.Path.Substring(0, 1) + ":"))
                                    GoodList.Add(include.Path.Substring(0, 1));
                                else
                                    if (IncludeDrive.FileSystem == null || IncludeDrive.FileSystem == "" || IncludeDrive.FileSystem.IndexOf("csc", StringComparison.OrdinalIgnoreCase) > -1)
                                        GoodList.Add(include.Path.Substring(0, 1));
                                    else
                                        BadList.Add(include.Path.Substring(0, 1));


                            }
                            

                            // Only includes whose drive letter ended up in BadList are compared;
                            // includes on a GoodList drive are passed over.
                            if (!GoodList.Contains(include.Path.Substring(0, 1)))
                            {
                                // Listing the source folder tests read access.
                                // UnauthorizedAccessException reports status 2011 with the path
                                // and skips this include. Any other exception reaches the outer
                                // catch and fails the whole check with 3011.
                                try
                                {
                                    Directory.GetDirectories(include.Path);
                                }
                                catch (UnauthorizedAccessException)
                                {
                                    //Not Running As Admin
                                    UpdateStatus(Definitions.BackupModes.INCREMENTAL, MethodBase.GetCurrentMethod().Name, include.Path, Definitions.Status.FAIL, 2011, null);
                                    continue;
                                }


                                string destPath;
                                // The destination mirrors the source below its drive root.
                                // Example: LatestDestPath "E:\Backup\C" and include "C:\Users\Me"
                                // give "E:\Backup\C\" plus "Users\Me". A path with no backslash
                                // makes IndexOf return -1, so the whole path is appended.
                                destPath = include.LatestDestPath + (include.LatestDestPath.EndsWith("\\") ? "" : "\\");
                                destPath += (include.Path.Substring(include.Path.IndexOf('\\') + 1));
                                // Only UnauthorizedAccessException on the destination skips the
                                // include, with status 2012 and the destination path.
                                try
                                {
                                    Directory.GetDirectories(destPath);//Just checking that we have reading Dest
                                }
                                catch (UnauthorizedAccessException)
                                {
                                    //Not Running As Admin
                                    UpdateStatus(Definitions.BackupModes.INCREMENTAL, MethodBase.GetCurrentMethod().Name, destPath, Definitions.Status.FAIL, 2012, null);
                                    continue;
                                }
                                catch
                                {
                                    //Drop thru and if there is a fail it will happen during snapshot and we can fail whole module then
                                }

                                // The drive is queried a second time for its file system. A name
                                // starting with "FAT" sets isFat. Any exception, including one
                                // from a null FileSystem, leaves isFat false.
                                bool isFat = false;
                                try
                                {
                                    LogicalDrive ld = new LogicalDrive();
                                    Hardware.GetSingleLogicalDrive(ref ld, include.Path.Substring(0, 1) + ":");
                                    if (ld.FileSystem.StartsWith("FAT")) isFat = true;
                                }
                                catch { isFat = false; }

                                CompareFolder(include.Path, destPath, true, isFat);
                            }
                        }

                    }

                    // On abort, the flag is cleared and the thread waits half a second. Unless
                    // Discarding is set, status 3006 is reported and Postpone is called; otherwise
                    // only ModuleErrorNo records 3006. Either way the method returns with Success
                    // false, so the finally block restores the old counts.
                    if (AbortCheck)//a good drive has been removed during the check
                    {
                        AbortCheck = false; Thread.Sleep(500); //Wait for any uncompleted file to complete

                        if (!Discarding)
                        {
                            UpdateStatus(Definitions.BackupModes.INCREMENTAL, MethodBase.GetCurrentMethod().Name, null, Definitions.Status.FAIL, 3006, null);
                            Postpone(false, false, true, DateTime.Now);

                        }
                        else
                            ModuleErrorNo = 3006;
                        
                        return;

                    }

                    // Status 506 ends the comparison phase, and both progress slots are cleared.
                    UpdateStatus(Definitions.BackupModes.BACKUPPROGRESSUPDATE, MethodBase.GetCurrentMethod().Name, null, Definitions.Status.FAIL, 506, null);
                    Progress[0] = 0; Progress[1] = 0;

                }
                else
                {
                    UpdateStatus(Definitions.BackupModes.INCREMENTAL, MethodBase.GetCurrentMethod().Name, null, Definitions.Status.FAIL, 3010, null);
                    return;
                }
                // TookCheckYet is set only when the latest destination drive is still present; the
                // catch block clears it again if a later step throws.
                if (LatestDriveExists())
                {
                    TookCheckYet = true;
                    LOG(Verb.High, "Setting Took Check to true");
                }
                else
                {
                    LOG(Verb.High, "Cannot Set Took Check to true because destination path seems missing");
                }

                // Nothing more is done when no changes were counted, no immediate backup is
                // requested and the tree-view diff is empty. Success is set before returning, so
                // the finally block reports 5000 and stores FileCount.
                if (ChangeCount == 0 && !DoBackupNow && TreeViewChanges.Count== 0)
                {

                    UpdateStatus(Definitions.BackupModes.BACKUPPROGRESSUPDATE, MethodBase.GetCurrentMethod().Name, null, Definitions.Status.FAIL, 515, null);

                    Success = true;
                    return;
                }

                LOG(Verb.Low, "Building list of operations");

                // Each tree-view change yields at most one operation, with its own fresh exception
                // list. Containment tests below use case-insensitive IndexOf, which finds the
                // second path anywhere inside the first, not only as a leading prefix.
                foreach (XMLIncludeExcludeWithAction includeExcludeWithAction in TreeViewChanges)
                {
                    List<string> exceptions = new List<string>();

                    if (includeExcludeWithAction.Include!= null)
                        LOG(Verb.High, "Checking " + includeExcludeWithAction.Action.ToString() + ", " + includeExcludeWithAction.Include.Path);
                    if (includeExcludeWithAction.Exclude != null)
                        LOG(Verb.High, "Checking " + includeExcludeWithAction.Action.ToString() + ", "
                            + includeExcludeWithAction.Exclude.Path + ", "
                            + includeExcludeWithAction.Exclude.FileFilter + ", "
                            + includeExcludeWithAction.Exclude.Recursive.ToString());


                    switch (includeExcludeWithAction.Action)
                    {
                        case Definitions.TreeViewChanges.INCLUDE:
                            {
                                LOG(Verb.High, "Included: adding any excludes to exceptions");

                                // For a new include, every folder-wide exclude (empty FileFilter)
                                // whose path contains the include path becomes an exception of the
                                // ADD.
                                foreach (XMLExclude exclude in InternalModule.ExcludeList)
                                {

                                    if (exclude.Path.IndexOf(includeExcludeWithAction.Include.Path, StringComparison.OrdinalIgnoreCase) >= 0
                                        && exclude.FileFilter == "")
                                    {
                                        LOG(Verb.High, "Adding exception: " + exclude.Path);
                                        AddNewException(ref exceptions, exclude.Path);
                                    }
                                }

                                bool parentUnincludedInThisInstance = false;
                                LOG(Verb.High, "Adding any previous includes to exceptions");
                                // Any UNINCLUDE in this same change list whose path contains the
                                // include path also becomes an exception. It sets
                                // parentUnincludedInThisInstance, so the check below is skipped.
                                foreach (XMLIncludeExcludeWithAction changes in TreeViewChanges)
                                {
                                    if (changes.Action == Definitions.TreeViewChanges.UNINCLUDE && changes.Include.Path.IndexOf(includeExcludeWithAction.Include.Path, StringComparison.OrdinalIgnoreCase) >= 0)
                                    {
                                        LOG(Verb.High, "Adding exception: " + changes.Include.Path);
                                        AddNewException(ref exceptions, changes.Include.Path);
                                        parentUnincludedInThisInstance = true;
                                    }
                                }

                                bool checkAgainstOldUninclude = false;

                                // checkAgainstOldUninclude ends true when the include path
                                // contains some UNINCLUDE path and no UNEXCLUDE path with an empty
                                // filter. Example: UNINCLUDE "C:\Data" with INCLUDE "C:\Data\Sub"
                                // suppresses the ADD, unless an UNEXCLUDE of "C:\Data\Sub" with no
                                // filter is also present.
                                if (!parentUnincludedInThisInstance)
                                {
                                    LOG(Verb.High, "Skip copy if source is a child of uninclude (unless it's inside an unexclude)");
                                    //Do something so if the source is already a child of an uninclude, the copy is skipped (Relevant to multilimit issue)

                                    foreach (XMLIncludeExcludeWithAction includeExcludeToCheckAgainst in TreeViewChanges)
                                    {
                                        if (includeExcludeToCheckAgainst.Action == Definitions.TreeViewChanges.UNINCLUDE
                                            && includeExcludeWithAction.Include.Path.IndexOf(includeExcludeToCheckAgainst.Include.Path, StringComparison.OrdinalIgnoreCase) >= 0)
                                        {
                                            LOG(Verb.High, "It is a child of an uninclude");
                                            //if there are excludes that will effect this then we need to keep checking against the old excludes
                                            checkAgainstOldUninclude = true;

                                            foreach (XMLIncludeExcludeWithAction includeExcludeWithAction4 in TreeViewChanges)
                                            {

                                                if (includeExcludeWithAction4.Action == Definitions.TreeViewChanges.UNEXCLUDE)
                                                {
                                                    LOG(Verb.High, "Checking against unexclude: " + includeExcludeWithAction4.Exclude.Path + ", "
                                                        + includeExcludeWithAction4.Exclude.FileFilter + ", "
                                                        + includeExcludeWithAction4.Exclude.Recursive.ToString());
                                                    if (includeExcludeWithAction.Include.Path.IndexOf(includeExcludeWithAction4.Exclude.Path, StringComparison.OrdinalIgnoreCase) >= 0
                                                        && includeExcludeWithAction4.Exclude.FileFilter == "")
                                                    {
                                                        LOG(Verb.High, "It is part of an unexclude. Go ahead with copy");
                                                        checkAgainstOldUninclude = false;
                                                    }

                                                }
                                            }
                                        }
                                    }

                                }



                                // The ADD targets the include's LatestDestPath and carries the
                                // collected exceptions. AddTreeViewOperation drops it if an ADD or
                                // DELETE for the same path is already listed.
                                if (!checkAgainstOldUninclude)
                                {
                                    LOG(Verb.High, "Adding Treeview ADD operation: " + includeExcludeWithAction.Include.Path + ", " + includeExcludeWithAction.Include.LatestDestPath);
                                    AddTreeViewOperation(ref TreeViewOperations, new TreeViewOperation(includeExcludeWithAction.Include.Path, includeExcludeWithAction.Include.LatestDestPath, exceptions, Definitions.TreeViewOperations.ADD));
                                }
                                break;
                            }
                        case Definitions.TreeViewChanges.UNINCLUDE:
                            {
                                // The first current include whose path is contained in the
                                // unincluded path decides. If ExcludeEntry returns false for the
                                // unincluded path, the path counts as still covered and no DELETE
                                // is produced. The loop breaks on that first match even when the
                                // path is excluded.
                                bool parentExists = false;
                                LOG(Verb.High, "Checking unincluded");
                                foreach (XMLInclude newInclude in InternalModule.IncludeList)
                                {
                                    if (includeExcludeWithAction.Include.Path.IndexOf(newInclude.Path, StringComparison.OrdinalIgnoreCase) >= 0)
                                    {
                                        LOG(Verb.High, "A new include folder is it's parent: " + newInclude.Path);

                                        if (!WhCopyUtilities.ExcludeEntry(includeExcludeWithAction.Include.Path, InternalModule.ExcludeList))
                                        {
                                            LOG(Verb.High, "It is not excluded");

                                            parentExists = true;
                                        }
                                        else
                                        {
                                            LOG(Verb.High, "It is excluded");
                                        }
                                        break;
                                    }
                                }

                                if (!parentExists)
                                {
                                    // Each current include lying inside the unincluded folder adds
                                    // an exception under the LATEST_DIR tree. Example: upper
                                    // destination "E:\Backup" and include "C:\Data\Keep" give
                                    // "E:\Backup\" + LATEST_DIR + "\C\Data\Keep\".
                                    LOG(Verb.High, "No parent found... check if it holds a new include as a child");

                                    foreach (XMLInclude newInclude in InternalModule.IncludeList)
                                    {
                                        LOG(Verb.High, "Checking against " + newInclude.Path);

                                        if (newInclude.Path.IndexOf(includeExcludeWithAction.Include.Path, StringComparison.OrdinalIgnoreCase) >= 0)
                                        {

                                            string exception = XMLFileUtilities.GetUpperDestPath(InternalModule.IncludeList[0], InternalModule.SpecialFolder) + "\\" + Wormhole.Common.Properties.FileNames.Default.LATEST_DIR + "\\";

                                            exception += (newInclude.Path.Substring(0, 1) + "\\");
                                            exception += (newInclude.Path.Substring(newInclude.Path.IndexOf("\\") + 1) + (newInclude.Path.EndsWith("\\") ? "" : "\\"));

                                            LOG(Verb.High, "Adding exception: " + exception);
                                            AddNewException(ref exceptions, exception);
                                        }
                                    }

                                    // The DELETE's destination is the drive-letter folder under
                                    // LATEST_DIR, for instance "E:\Backup\" + LATEST_DIR + "\C"
                                    // for "C:\Old". This differs from the include's LatestDestPath
                                    // used for ADD.
                                    string newDestPath = XMLFileUtilities.GetUpperDestPath(InternalModule.IncludeList[0], InternalModule.SpecialFolder) + "\\" + Wormhole.Common.Properties.FileNames.Default.LATEST_DIR + "\\";
                                    newDestPath += includeExcludeWithAction.Include.Path.Substring(0, 1);
                                    LOG(Verb.High, "Adding Delete operation: " + includeExcludeWithAction.Include.Path + ", " + newDestPath);
                                    AddTreeViewOperation(ref TreeViewOperations, new TreeViewOperation(includeExcludeWithAction.Include.Path, newDestPath, exceptions, Definitions.TreeViewOperations.DELETE));
                                }
                                break;
                            }
                        case Definitions.TreeViewChanges.EXCLUDE:
                            {

                                LOG(Verb.High, "Checking excluded");

                                // A folder-wide exclude becomes a DELETE with no exceptions, aimed
                                // at the LatestDestPath of the first include whose path it
                                // contains. If no include contains it, only "NO DESTINATION" is
                                // logged.
                                if (includeExcludeWithAction.Exclude.FileFilter == "")
                                {
                                    LOG(Verb.High, "No filefilter");

                                    string destPath = "";

                                    foreach (XMLInclude newInclude in InternalModule.IncludeList)
                                    {
                                        LOG(Verb.High, "Checking against " + newInclude.Path);

                                        if (includeExcludeWithAction.Exclude.Path.IndexOf(newInclude.Path, StringComparison.OrdinalIgnoreCase) >= 0)
                                        {
                                            destPath = newInclude.LatestDestPath;
                                            break;
                                        }
                                    }

                                    LOG(Verb.High, "Adding Delete operation: " + includeExcludeWithAction.Exclude.Path + ", " + destPath);
                                    if (destPath == "")
                                        LOG(Verb.High, "NO DESTINATION");
                                    else
                                        AddTreeViewOperation(ref TreeViewOperations, new TreeViewOperation(includeExcludeWithAction.Exclude.Path, destPath, new List<string>(), Definitions.TreeViewOperations.DELETE));
                                }
                                else
                                {
                                    LOG(Verb.High, "We have a file filter pattern: " + includeExcludeWithAction.Exclude.FileFilter);

                                    // With a file filter, the operation is EXCLUDE, and its
                                    // exception list carries the single filter pattern instead of
                                    // paths.
                                    List<string> filterPath = new List<string>();
                                    filterPath.Add(includeExcludeWithAction.Exclude.FileFilter);

                                    // An empty exclude path applies the filter to the whole
                                    // LATEST_DIR tree with an empty source path. The continue
                                    // moves to the next change, which here has the same effect as
                                    // break.
                                    if (includeExcludeWithAction.Exclude.Path == "")//All
                                    {
                                        string deletePath = XMLFileUtilities.GetUpperDestPath(InternalModule.IncludeList[0], InternalModule.SpecialFolder) + "\\" + Wormhole.Common.Properties.FileNames.Default.LATEST_DIR;
                                        LOG(Verb.High, "No path found, adding exclude operation to: " + deletePath);
                                        AddTreeViewOperation(ref TreeViewOperations, new TreeViewOperation("", deletePath, filterPath, Definitions.TreeViewOperations.EXCLUDE));
                                        continue;
                                    }
                                    LOG(Verb.High, "Path is: " + includeExcludeWithAction.Exclude.Path);

                                    string destPath = "";
                                    foreach (XMLInclude newInclude in InternalModule.IncludeList)
                                    {
                                        LOG(Verb.High, "Checking against: " + newInclude.Path);

                                        // Both paths get a trailing backslash before the
                                        // containment test. Include "C:\Data" therefore does not
                                        // match exclude "C:\Database", because "C:\Data\" is not
                                        // inside "C:\Database\", while exclude "C:\Data\Sub" does
                                        // match.
                                        string includePath = newInclude.Path + (newInclude.Path.EndsWith("\\") ? "" : "\\");
                                        string excludePath = includeExcludeWithAction.Exclude.Path + (includeExcludeWithAction.Exclude.Path.EndsWith("\\") ? "" : "\\");
                                        LOG(Verb.High, "Include to check: " + includePath);
                                        LOG(Verb.High, "Exclude to check: " + excludePath);
                                        if (excludePath.IndexOf(includePath, StringComparison.OrdinalIgnoreCase) >= 0)
                                        {
                                            destPath = newInclude.LatestDestPath;
                                            break;
                                        }
                                    }

                                    LOG(Verb.High, "Adding exclude operation: " + includeExcludeWithAction.Exclude.Path + ", " + destPath);
                                    if (destPath == "")
                                        LOG(Verb.High, "NO DESTINATION");
                                    else
                                        AddTreeViewOperation(ref TreeViewOperations, new TreeViewOperation(includeExcludeWithAction.Exclude.Path, destPath, filterPath, Definitions.TreeViewOperations.EXCLUDE));


                                }
                                break;
                            }
                        case Definitions.TreeViewChanges.UNEXCLUDE:
                            {
                                LOG(Verb.High, "Checking unexcluded");

                                // Only a folder-wide unexclude is acted on. If its path contains
                                // some current include path, an ADD with no exceptions is queued
                                // to that include's LatestDestPath.
                                if (includeExcludeWithAction.Exclude.FileFilter == "")
                                {
                                    LOG(Verb.High, "Filefilter empty.. check that it is still part of an include");
                                    bool found = false;
                                    XMLInclude correctInclude = new XMLInclude();
                                    foreach (XMLInclude include in InternalModule.IncludeList)
                                    {
                                        LOG(Verb.High, "Checking against: " + include.Path);

                                        if (includeExcludeWithAction.Exclude.Path.IndexOf(include.Path, StringComparison.OrdinalIgnoreCase) >= 0)
                                        {
                                            found = true;
                                            correctInclude = include;
                                            break;
                                        }
                                    }
                                    if (found)
                                    {
                                        LOG(Verb.High, "Adding Treeview ADD operation: " + includeExcludeWithAction.Exclude.Path + ", " + correctInclude.LatestDestPath);
                                        AddTreeViewOperation(ref TreeViewOperations, new TreeViewOperation(includeExcludeWithAction.Exclude.Path, correctInclude.LatestDestPath, new List<string>(), Definitions.TreeViewOperations.ADD));
                                    }

                                }



                                break;
                            }

                    }
                }
                Success = true;

            }//try
            catch (Exception exc)
            {
                // Any exception from the steps above clears TookCheckYet, logs the message and
                // stack trace, and reports status 3011; Success stays false for the finally block.
                TookCheckYet = false;
                LOG(Verb.High, "EXCEPTION: " + exc.Message + ", " + exc.StackTrace);

                UpdateStatus(Definitions.BackupModes.INCREMENTAL, MethodBase.GetCurrentMethod().Name, null, Definitions.Status.FAIL, 3011, exc);

            }
            finally
            {
                // Runs on every exit from the try, including its early returns. Success reports
                // 5000; failure reports 5001, puts Old back and clears LastSnapshotWasSuccess.
                // AbortCheck is cleared in both cases.
                Thread.CurrentThread.Priority = ThreadPriority.Normal;
                if (Success)
                {
                    UpdateStatus(Definitions.BackupModes.BACKUPPROGRESSUPDATE, MethodBase.GetCurrentMethod().Name, null, Definitions.Status.BACKUPPROGRESSEND, 5000, null);
                    ModuleFileCounts.AllFilesCount = FileCount;

                }
                else
                {
                    UpdateStatus(Definitions.BackupModes.INCREMENTAL, MethodBase.GetCurrentMethod().Name, null, Definitions.Status.BACKUPPROGRESSEND, 5001, null);
                    ModuleFileCounts = Old;

                    LastSnapshotWasSuccess = false;
                }
                AbortCheck = false; 
            }




        }
    }
}
