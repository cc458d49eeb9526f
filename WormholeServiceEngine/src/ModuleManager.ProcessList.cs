/*
 * Walks a sorted list of source-side changes and mirrors each one into a backup tree that holds a
 * latest copy plus a history of replaced versions. For each entry it finds the first include whose
 * path occurs in the key and maps the key under that include's latest destination. It then acts on
 * the entry type: Renamed, Created or Changed, or Deleted. Replaced versions are renamed with a
 * timestamp and collected, then moved to history in one call after the whole list has been walked.
 * Directory renames and deletions move their files to history at once. Size deltas, metadata
 * actions and Progress[0] are updated along the way through shared instance state.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Wormhole.Common;
using static Wormhole.Common.Definitions;
using Wormhole.Delta;

namespace Wormhole.ServiceEngine
{
    public partial class ModuleManager {
        /// <summary>
        /// Applies every entry of SortedChangeList to the latest copy, in key order, and sends
        /// replaced versions to history. With Simulate set, nothing on disk is changed: each branch
        /// records a consistency entry in xConsistency instead, and logging is mostly off. Failures
        /// on a single entry are recorded in ModuleErrors and the loop goes on. Only
        /// directory-level failures, an abort, or an error outside the per-entry handler end the
        /// run with Failure.
        /// </summary>
        private ReturnResult ProcessList(ref Wormhole.Common.XMLErrors ModuleErrors, ref SortedDictionary<string, MetaDataEntry> MetaDataChanges, ref SizeResult _SizeResult, DateTime CurrentSnapshotTime, bool Simulate)
        {
            // An exception that escapes the per-entry handlers lands in the last catch and becomes
            // Failure. This covers work such as building the two root paths, merging queued
            // entries or the final history move. The method therefore reports problems through its
            // return value and status updates, not by throwing.
            try
            {
                // Collects latest-side paths of superseded versions, old signatures and delta
                // files that have already been renamed with a timestamp. They are sent to history
                // in a single MoveFilesToHistory call after the loop. Any early return skips that
                // call and leaves those files under the names the renames gave them. In simulation
                // nothing is ever added.
                List<String> ChangesMade = new List<string>();
                // Holds the latest-side path of the last true directory rename. Later entries at
                // or under that path are already covered by the rename's history move, so they
                // skip their own history step. Example: after \Marketing is renamed to \Sales, a
                // change to \Sales\Spec is applied in place.
                string RenameDirChange = "";
                // Entries found by CheckDirectoryCreations are collected here and merged only
                // after the loop. SortedChangeList is being enumerated, so adding to it inside the
                // loop would throw.
                SortedDictionary<string, ListEntry> SortedChangeListAddLater = new SortedDictionary<string, ListEntry>();
                // Both roots come from the first include only. Line 74 relies on every include's
                // LatestDestPath starting with PurePathToLatest, so the Replace can map a latest
                // path onto the matching history path.
                string PurePathToLatest = XMLFileUtilities.GetUpperDestPath(InternalModule.IncludeList[0], InternalModule.SpecialFolder) + "\\" + Wormhole.Common.Properties.FileNames.Default.LATEST_DIR;
                // Example: if GetUpperDestPath returns D:\Bk\Mod, the roots are D:\Bk\Mod\
                // followed by the configured latest or history folder name. A latest file under
                // the first root then maps to the same relative path under the second. Both roots
                // are handed to every MoveFilesToHistory call below.
                string PurePathToHistory = XMLFileUtilities.GetUpperDestPath(InternalModule.IncludeList[0], InternalModule.SpecialFolder) + "\\" + Wormhole.Common.Properties.FileNames.Default.HISTORY_DIR;
                // Remembers the drive letter last probed for its file system, so the FAT lookup
                // runs once per run of entries on the same drive.
                string TempDrive = "";

                // Set from the file system of the drive named by the current source key's first
                // character, not from the backup target. It is passed alongside IsBackupDeviceFAT
                // to CheckDirectoryCreations and ProcessListCopyFile. It starts false and keeps
                // its value across entries until the drive letter changes.
                bool BackupDeviceIsFAT = false;

                // Path setup is logged only in real runs; simulated passes keep the log quiet
                // here, as in most of the method.
                if (!Simulate)
                {
                    LOG(Verb.Low, "PurePathToLatest: " + PurePathToLatest);
                    LOG(Verb.Low, "PurePathToHistory: " + PurePathToHistory);
                }

                // Loop through all entries and perform actions required

                if (Simulate)
                {
                    // The status call marks the start of the pass. A simulated pass reports
                    // Status.CalcSpace and a real one Status.None, each with its own message
                    // number.
                    UpdateStatus(2, System.Reflection.MethodBase.GetCurrentMethod().Name, null, Status.CalcSpace, 512, null);
                }
                else
                {
                    UpdateStatus(2, System.Reflection.MethodBase.GetCurrentMethod().Name, null, Status.None, 523, null);
                }

                // BlockMoveResponse is true only while a latest-to-history move is running. If
                // that move throws, the catch handlers below log a non-fatal error against the
                // destination path, not a fatal error against the source entry. Each move must be
                // wrapped in true/false, or the reporting flips.
                bool BlockMoveResponse = false;
                // Entries are visited in the dictionary's key order. The RenameDirChange checks
                // rely on that order placing a renamed directory's entry before the entries
                // beneath it. A later entry can only be recognised as inside a renamed directory
                // once that rename has been processed.
                foreach (KeyValuePair<string, Wormhole.Common.ListEntry> entry in SortedChangeList)
                {
                    if (!Simulate)
                        LOG(Verb.Low, "Processing: " + entry.Key + ", " + entry.Value.Type + ", " + entry.Value.Size + ", " + entry.Value.OldName);

                    // The abort flag is read here, between entries, and by the helpers that take
                    // it by reference. Returning Failure at this point also skips the merge of
                    // queued entries and the final move of ChangesMade to history.
                    if (AbortSnapshot == true)
                        return ReturnResult.Failure;

                    // All three paths are reset for each entry. NewLatestDestMain becomes the
                    // entry's path in latest. NewLatestDestGlobal holds the include's latest root
                    // and, for renames, the old-name path. NewHistoryDestGlobal is the history
                    // counterpart of NewLatestDestMain.
                    string NewLatestDestMain = "";
                    string NewLatestDestGlobal = "";
                    string NewHistoryDestGlobal = "";

                    // Counter ends as the index of the first include whose path appears in the
                    // key. It selects the matching VSSPath slot, so IncludeList and VSSPath must
                    // stay in the same order. The match is a case-sensitive substring test, so the
                    // first hit wins when include paths overlap.
                    int Counter = 0;
                    // Example: with includes C:\Data and C:\Data2 in that order, key
                    // C:\Data2\x.txt contains C:\Data. Counter stays 0, so the first include's
                    // destination and VSSPath[0] are used. When nothing matches, Counter ends
                    // equal to the include count, but VSSPath[Counter] is only read inside the
                    // matched branch below.
                    foreach(XMLInclude part in InternalModule.IncludeList)
                    {
                        if(entry.Key.Contains(part.Path))
                        {
                            // The first matching include fixes the destination root for this
                            // entry. Its LatestDestPath is copied into both variables, and the
                            // loop stops so Counter keeps this include's index.
                            NewLatestDestMain = part.LatestDestPath;
                            // NewLatestDestGlobal starts as the include root so the Renamed case
                            // can append the old name to it; the other cases never change it.
                            NewLatestDestGlobal = NewLatestDestMain;
                            break;
                        }
                        Counter++;
                    }

                    // Entries that match no include keep an empty destination and are skipped
                    // entirely.
                    if(NewLatestDestMain != "")
                    {
                        // Drops everything up to and including the first backslash, which is the
                        // drive part. Example: "C:\Data\a.txt" becomes "Data\a.txt", appended to
                        // the include's latest path. A path with no drive part ("/data/dir\") stays whole.
                        NewLatestDestMain = WhCopyUtilities.AddFinalSlashToPath(NewLatestDestMain) + entry.Key.Substring(entry.Key.IndexOf('\\') < entry.Key.Length - 1 ? entry.Key.IndexOf('\\') + 1 : 0);

                        // The history location is the latest path with its root swapped. This only
                        // works when PurePathToLatest appears verbatim, including case, in the
                        // destination.
                        NewHistoryDestGlobal = NewLatestDestMain.Replace(PurePathToLatest, PurePathToHistory);

                        // These two log calls are not gated by Simulate, so they are written in
                        // simulated passes too, unlike the Processing line at the top of the loop.
                        LOG(Verb.Low, "NewLatestDest: " + NewLatestDestMain);
                        LOG(Verb.Low, "NewHistoryDest: " + NewHistoryDestGlobal);

                        // WritingFile is a shared field, not a local. Copy calls, session
                        // arguments, error records and the catch handlers below all read it, so it
                        // must hold the current key before the per-entry try begins.
                        WritingFile = entry.Key;
                        // The first character of the source key is taken as its drive letter.
                        string TempDrive2 = WritingFile.Substring(0, 1);
                        // The drive is probed again only when the first character differs from the
                        // last probed one. Example: keys C:\a, C:\b, D:\c, C:\d give three probes,
                        // for C, D and C again, because only the last letter is remembered.
                        if (TempDrive2 != TempDrive)
                        {
                            try
                            {
                                // Any failure to query the drive leaves it treated as non-FAT.
                                // TempDrive is not updated in that case, so the next entry on the
                                // same drive queries again.
                                BackupDeviceIsFAT = false;
                                // ld is filled by reference, with the drive named as its letter
                                // plus a colon, such as D:.
                                LogicalDrive ld = new LogicalDrive();
                                Hardware.GetSingleLogicalDrive(ref ld, TempDrive2 + ":");
                                TempDrive = TempDrive2;

                                // Any FAT variant counts, because every such name starts with
                                // "FAT".
                                if (ld.FileSystem.StartsWith("FAT"))
                                { 
                                    // The flag now stays true for every following entry on the
                                    // same drive, until a different letter triggers a new probe.
                                    BackupDeviceIsFAT = true; 
                                }
                            }
                            catch
                            {
                                BackupDeviceIsFAT = false;
                            }
                        }

                        // A return inside this block leaves the method at once. Only thrown
                        // exceptions reach the three handlers after the switch, and once one of
                        // them runs the loop moves on to the next entry.
                        try
                        {
                            // The type is matched as an exact, case-sensitive string. An entry
                            // whose type is none of Renamed, Created, Changed or Deleted falls
                            // through the switch and does nothing.
                            switch (entry.Value.Type)
                            {
                                // This case assumes a directory and tests existence with
                                // DirectoryExists on the old latest path and on the source. If the
                                // old path is not a directory in latest and the names differ, the
                                // creation branch runs. When the source key is not a directory
                                // either, the entry is then consumed with no change.
                                case "Renamed":
                                {
                                    // For a rename, NewLatestDestGlobal becomes the old name's
                                    // location in latest, and NewLatestDestMain stays the new
                                    // name's location.
                                    NewLatestDestGlobal = WhCopyUtilities.AddFinalSlashToPath(NewLatestDestGlobal) + entry.Value.OldName.Substring(entry.Value.OldName.IndexOf('\\') < entry.Value.OldName.Length - 1 ? entry.Value.OldName.IndexOf('\\') + 1 : 0);

                                    // Trailing backslashes are removed from both paths so the
                                    // existence tests, the case-insensitive comparison and the
                                    // directory move see plain paths. Example: E:\L\Data\Sales\
                                    // becomes E:\L\Data\Sales.
                                    NewLatestDestGlobal = WhCopyUtilities.RemoveFinalSlashFromPath(NewLatestDestGlobal);
                                    NewLatestDestMain = WhCopyUtilities.RemoveFinalSlashFromPath(NewLatestDestMain);

                                    // If the old-named directory is not in latest and the names
                                    // differ, there is nothing to rename. The new directory is
                                    // created and filled, as for a creation, and no history step
                                    // takes place.
                                    if (!WhCopyUtilities.DirectoryExists(NewLatestDestGlobal) && NewLatestDestGlobal != NewLatestDestMain)
                                    {
                                        if (!Simulate)
                                            LOG(Verb.Low, "Rename - Directory creation");

                                        // The source directory may already be gone. In that case
                                        // nothing is created, and the entry is still consumed by
                                        // the continue below.
                                        if (WhCopyUtilities.DirectoryExists(entry.Key)) // it may have been added in the same snapshot
                                        {
                                            // In a real run the new directory is created and its
                                            // metadata queued. In simulation a creation trace is
                                            // recorded instead, but only when the directory is not
                                            // under the last renamed directory.
                                            if (!Simulate)
                                            {
                                                if (!Simulate)
                                                    LOG(Verb.Low,"Creating directory: " + NewLatestDestMain);

                                                WhCopyUtilities.CreateDirectories(NewLatestDestMain);

                                                // Remove-then-Add keeps one metadata entry per path,
                                                // with the latest action winning. Dictionary.Add
                                                // would throw on a duplicate key. The same pattern
                                                // is used throughout this method.
                                                if (MetaDataChanges.ContainsKey(WhCopyUtilities.AddFinalSlashToPath(NewLatestDestMain)))
                                                    MetaDataChanges.Remove(WhCopyUtilities.AddFinalSlashToPath(NewLatestDestMain));

                                                // Directory metadata keys end with a backslash. One
                                                // is appended here, while in the Created branch the
                                                // path already ends with one, so both branches
                                                // produce keys of the same form.
                                                MetaDataChanges.Add(WhCopyUtilities.AddFinalSlashToPath(NewLatestDestMain), MetaDataEntry.CopyMetaData);
                                            }
                                            else if (RenameDirChange == "" || WhCopyUtilities.AddFinalSlashToPath(NewLatestDestMain).IndexOf(WhCopyUtilities.AddFinalSlashToPath(RenameDirChange), StringComparison.OrdinalIgnoreCase) < 0)
                                            {
                                                // The trace records the directory a real run would
                                                // create. Like every trace in this method, it is
                                                // stamped with PreviousSnapshotTime.
                                                xConsistency.ConsEntries.Add(new XMLConsistencyEntry(ConsistencyTrace.LatestDirCreation, NewLatestDestMain, "", new List<string>(), PreviousSnapshotTime));
                                            }

                                            // This queues the directory's contents, via
                                            // SortedChangeListAddLater, for copying after the
                                            // directory exists.
                                            CheckDirectoryCreations(true, ref SortedChangeList, ref MetaDataChanges, entry.Key, ref SortedChangeListAddLater, ref _SizeResult, NewLatestDestMain, ref ModuleErrors, Simulate, VSSPath[Counter], BackupDeviceIsFAT, CurrentSnapshotTime);

                                            // The count and size logs show what
                                            // CheckDirectoryCreations added, and they are written
                                            // only in real runs.
                                            if (!Simulate)
                                                LOG(Verb.Low, "Entries to add later: " + SortedChangeListAddLater.Count);

                                            if (!Simulate)
                                                LOG(Verb.Low, "Size result = " + _SizeResult.ChangeInLatest.ToString() + ", " + _SizeResult.DeltaInHistory.ToString());
                                        }
                                        // continue rather than break, so the common Progress
                                        // update after the switch is skipped for directory
                                        // entries.
                                        continue;
                                    }
                                    else if (string.Compare(NewLatestDestGlobal, NewLatestDestMain, true) == 0)
                                        break;

                                    // Reached only when the old-name directory exists in latest
                                    // and the two names differ even when case is ignored. Example:
                                    // Marketing renamed to Sales comes here. Sales renamed to
                                    // sales, with the old directory present, stops at the
                                    // case-insensitive check above and does nothing. If the old
                                    // directory were missing, the ordinal inequality would send it
                                    // to the creation branch instead.
                                    if (!Simulate)
                                        LOG(Verb.Low, "True Rename of a directory");

                                    // Only move this directory onto history if no rename took place that covers the directory change.
                                    // Rename example: \Marketing to \Sales then file rename \Sales\Spec to \Sales\Spec1
                                    List<string> MovedFiles = new List<string>();
                                    // A directory under an earlier renamed directory has already
                                    // had its history moved with that rename. Moving it again
                                    // would duplicate history.
                                    if ((RenameDirChange == "" || WhCopyUtilities.AddFinalSlashToPath(NewLatestDestMain).IndexOf(WhCopyUtilities.AddFinalSlashToPath(RenameDirChange), StringComparison.OrdinalIgnoreCase) < 0))
                                    {
                                        // First job is to check that the new directory does not exist on latest 
                                        if (!Simulate)
                                        {
                                            // A directory already holding the new name is first
                                            // sent to history as a deletion. The rename below
                                            // needs the target free.
                                            if (WhCopyUtilities.DirectoryExists(NewLatestDestMain))
                                            {
                                                // It does. This is an error...
                                                LOG(Verb.Low, "NEW NAME ALREADY EXISTS!!: " + NewLatestDestMain);
                                                // The flag decides how the list is treated. True
                                                // ends the run after the listed errors are reported;
                                                // false reports the items and carries on. The delete
                                                // call fills both.
                                                bool _bCreatedListErrors = false;
                                                List<string> _ListErrors = new List<string>();
                                                // The MovedFiles list filled here is then sent to
                                                // history in this branch. It is reset before the
                                                // old-name directory is processed next.
                                                if (WhCopyUtilities.Win32DeleteDirectoryWithExceptions(NewLatestDestMain, new List<string>(), true, InternalModule, ModuleErrors, _ListErrors, ref AbortSnapshot,
                                                CurrentSnapshotTime, PreviousSnapshotTime, ref MovedFiles, ref _SizeResult, false, ref xConsistency, false, true,
                                                ref ModuleManagerLogFile, ref LogTraceLock, LogLevel > 0 ? Verb.Low : Verb.High, out _bCreatedListErrors) == ReturnResult.Failure)
                                                {
                                                    // A Failure result from this delete ends the whole
                                                    // run, not just this entry, and the final history
                                                    // move never happens.
                                                    UpdateStatus(1, System.Reflection.MethodBase.GetCurrentMethod().Name, null, Status.None, 4080, null);
                                                    return ReturnResult.Failure;
                                                }
                                                // When the flag is set, a heading status is sent
                                                // first, then the listed errors, and then the run
                                                // fails.
                                                if (_bCreatedListErrors)
                                                {
                                                    int _iErrorCount = 0;
                                                    // The heading carries no exception; the individual
                                                    // errors follow as separate status updates.
                                                    UpdateStatus(1, System.Reflection.MethodBase.GetCurrentMethod().Name, null, Status.None, 4067, null);
                                                    // Only the first ten listed errors are reported.
                                                    // Further entries are dropped from the status
                                                    // output. Every error-list loop in this method
                                                    // follows this rule.
                                                    foreach (string _sError in _ListErrors)
                                                    {
                                                        // Example: with 12 listed errors the counter reaches
                                                        // 11 on the eleventh item and breaks, so ten are
                                                        // reported.
                                                        _iErrorCount++;
                                                        if (_iErrorCount > 10)
                                                            break;
                                                        // Each listed error is wrapped in an Exception so it
                                                        // travels through the same status call that carries
                                                        // thrown errors.
                                                        UpdateStatus(1, System.Reflection.MethodBase.GetCurrentMethod().Name, null, Status.None, 4071, new Exception(_sError));
                                                    }
                                                    return ReturnResult.Failure;
                                                }
                                                else
                                                {
                                                    // Without the flag, the listed items are still
                                                    // reported under the one message number that every
                                                    // non-failing list in this method uses, and
                                                    // processing continues.
                                                    int _iErrorCount = 0;
                                                    foreach (string _sError in _ListErrors)
                                                    {
                                                        _iErrorCount++;
                                                        if (_iErrorCount > 10)
                                                            break;
                                                        UpdateStatus(1, System.Reflection.MethodBase.GetCurrentMethod().Name, null, Status.None, 4049, new Exception(_sError));

                                                    }
                                                }

                                                if (!Simulate)
                                                {
                                                    // Files moved out of the existing new-name directory
                                                    // go to history now, before the old-name directory
                                                    // is processed. This call passes true as its fourth
                                                    // argument, while the move of the old-name
                                                    // directory's files below passes false.
                                                    if(MoveFilesToHistory(MovedFiles, PurePathToLatest, PurePathToHistory, true, ModuleErrors) == ReturnResult.Failure)
                                                    {
                                                        // Find a fatal path.
                                                        Exception _e1 = null;
                                                        // When several errors are fatal, the last one in the
                                                        // list is reported.
                                                        foreach (var xError in ModuleErrors.SnapshotErrors)
                                                        {
                                                            if (xError.IsFatal == true)
                                                            {
                                                                // The message joins path, code, description and
                                                                // detail with commas. If no recorded error is fatal,
                                                                // _e1 stays null and the status update is sent
                                                                // without an exception.
                                                                _e1 = new Exception(xError.Path + ", " + xError.ErrorCode + ", " + xError.Description + ", " + xError.ExceptionDetail);
                                                            }
                                                        }
                                                        // Reported with this step's own message number, and
                                                        // the run ends. Versions already gathered in
                                                        // ChangesMade from earlier entries are not moved to
                                                        // history.
                                                        UpdateStatus(1, System.Reflection.MethodBase.GetCurrentMethod().Name, null, Status.None, 4060, _e1);
                                                        return ReturnResult.Failure;
                                                    }
                                                }
                                            }
                                            // This log and the delete below run only in real runs,
                                            // because the enclosing block is the !Simulate branch.
                                            LOG(Verb.Low, "Delete Directory with Exceptions: " + NewLatestDestGlobal);
                                            bool _bCreatedListErrors1 = false;
                                            // A fresh list, so files from the previous delete are
                                            // not sent to history a second time below.
                                            MovedFiles = new List<string>();

                                            // A separate error list and flag keep this delete's
                                            // results apart from those of the new-name delete
                                            // above.
                                            List<string> _ListErrors1 = new List<string>();
                                            // This call passes true where the earlier calls pass
                                            // false, for the old-named directory whose versions go
                                            // to history before the rename.
                                            if ( WhCopyUtilities.Win32DeleteDirectoryWithExceptions(NewLatestDestGlobal, new List<string>(), true, InternalModule, ModuleErrors, _ListErrors1, ref AbortSnapshot,
                                                CurrentSnapshotTime, PreviousSnapshotTime, ref MovedFiles, ref _SizeResult, true, ref xConsistency, false, true,
                                                ref ModuleManagerLogFile, ref LogTraceLock, LogLevel > 0 ? Verb.Low : Verb.High, out _bCreatedListErrors1) == ReturnResult.Failure)
                                            {
                                                // A failure to process the old-name directory stops
                                                // the run before any rename is attempted.
                                                UpdateStatus(1, System.Reflection.MethodBase.GetCurrentMethod().Name, null, Status.None, 4081, null);
                                                return ReturnResult.Failure;
                                            }
                                            if (_bCreatedListErrors1)
                                            {
                                                int _iErrorCount = 0;
                                                // The message numbers here differ from those of the
                                                // new-name delete, so status output shows which of
                                                // the two deletes reported the errors.
                                                UpdateStatus(1, System.Reflection.MethodBase.GetCurrentMethod().Name, null, Status.None, 4068, null);
                                                foreach (string _sError in _ListErrors1)
                                                {
                                                    _iErrorCount++;
                                                    if (_iErrorCount > 10)
                                                        break;
                                                    UpdateStatus(1, System.Reflection.MethodBase.GetCurrentMethod().Name, null, Status.None, 4072, new Exception(_sError));
                                                }
                                                return ReturnResult.Failure;
                                            }
                                            else
                                            {
                                                int _iErrorCount = 0;
                                                foreach (string _sError in _ListErrors1)
                                                {
                                                    _iErrorCount++;
                                                    if (_iErrorCount > 10)
                                                        break;
                                                    UpdateStatus(1, System.Reflection.MethodBase.GetCurrentMethod().Name, null, Status.None, 4049, new Exception(_sError));
                                                }
                                            }

                                            // The totals reflect whatever the delete calls changed
                                            // through the _SizeResult argument they receive by
                                            // reference.
                                            LOG(Verb.Low, "Size result = " + _SizeResult.ChangeInLatest.ToString() + ", " + _SizeResult.DeltaInHistory.ToString());
                                        }
                                        else if (WhCopyUtilities.DirectoryExists(NewLatestDestMain))
                                        {
                                            // Only simulated runs reach this branch. When the new
                                            // name is already present in latest, the removal a
                                            // real run would perform is traced instead.
                                            xConsistency.ConsEntries.Add(
                                            new XMLConsistencyEntry(ConsistencyTrace.RemovedDirFromLatest,
                                            NewLatestDestMain, "", new List<string>(), PreviousSnapshotTime));
                                        }


                                        // Sends the old-named directory's moved files to history.
                                        // In simulation, MovedFiles stays empty.
                                        if (!Simulate)
                                            if (MoveFilesToHistory(MovedFiles, PurePathToLatest, PurePathToHistory, false, ModuleErrors) == ReturnResult.Failure)
                                            {
                                                // Find a fatal path.
                                                Exception _e1 = null;
                                                foreach (var xError in ModuleErrors.SnapshotErrors)
                                                {
                                                    if (xError.IsFatal == true)
                                                    {
                                                        _e1 = new Exception(xError.Path + ", " + xError.ErrorCode + ", " + xError.Description + ", " + xError.ExceptionDetail);
                                                    }
                                                }
                                                // Reported with its own message number, distinct
                                                // from the new-name move failure above, so the two
                                                // history moves can be told apart in status output.
                                                UpdateStatus(1, System.Reflection.MethodBase.GetCurrentMethod().Name, null, Status.None, 4061, _e1);
                                                return ReturnResult.Failure;
                                            }
                                    }
                                    else
                                    {
                                        if (!Simulate)
                                            LOG(Verb.Low, "Not adding to history because folder is within renamed folder: " + RenameDirChange);
                                    }

                                    // In a real run the old-name directory is now moved to the new
                                    // name. A simulated run records a rename trace instead, using
                                    // the same renamed-directory filter as the history step.
                                    if (!Simulate)
                                    {
                                        LOG(Verb.Low, "Now renaming folder...");

                                        // This still runs for directories inside a renamed parent,
                                        // where the history step above was skipped.
                                        if (WhCopyUtilities.DirectoryExists(NewLatestDestMain)) // in case it existed in latest
                                        {
                                            // For a directory whose history step was skipped
                                            // because it lies under an earlier renamed directory,
                                            // an existing target is removed here without any
                                            // history copy.
                                            LOG(Verb.Low, "Folder with new name already found... deleting");
                                            WhCopyUtilities.Win32DeleteDirectory(NewLatestDestMain);
                                        }

                                        try
                                        {
                                            // Long or UNC paths go through the UNC-converted move.
                                            // DirectoryInfo.MoveTo in .NET Framework 4.5 cannot
                                            // handle paths over MAX_PATH.
                                            if (WhCopyUtilities.IsPathTooLong(NewLatestDestGlobal) || WhCopyUtilities.IsPathUNC(NewLatestDestGlobal))
                                            {
                                                LOG(Verb.Low, "Renaming directory (long filename)");
                                                // Both paths are converted with ConvertToUNC before
                                                // MoveFile, which takes the place of DirectoryInfo
                                                // for long or UNC paths.
                                                WhCopyUtilities.MoveFile(WhCopyUtilities.ConvertToUNC(NewLatestDestGlobal), WhCopyUtilities.ConvertToUNC(NewLatestDestMain));
                                            }
                                            else
                                            {
                                                LOG(Verb.Low, "Renaming directory");
                                                DirectoryInfo DirInfo = new DirectoryInfo(NewLatestDestGlobal);
                                                // DirectoryInfo.MoveTo throws an IOException if the
                                                // target already exists, which is why any directory
                                                // with the new name is removed beforehand. The
                                                // exception is caught below and ends the run.
                                                DirInfo.MoveTo(NewLatestDestMain);
                                            }

                                            bool _bCreatedListErrors = false;
                                            List<string> _ListErrors = new List<string>();
                                            // After the move, metadata is reapplied to the renamed
                                            // directory in latest. Failures here fail the whole
                                            // run.
                                            if (WhCopyUtilities.Win32StartMetaData(NewLatestDestMain, InternalModule, ModuleErrors, _ListErrors,
                                                CurrentSnapshotTime, ref ModuleManagerLogFile, ref LogTraceLock, LogLevel > 0 ? Verb.Low : Verb.High, out _bCreatedListErrors,
                                                true) == ReturnResult.Failure)
                                            {
                                                // A Failure result here ends the run even though the
                                                // directory move itself has already succeeded.
                                                UpdateStatus(1, System.Reflection.MethodBase.GetCurrentMethod().Name, null, Status.None, 4079, null);
                                                return ReturnResult.Failure;
                                            }
                                            if (_bCreatedListErrors)
                                            {
                                                int _iErrorCount = 0;
                                                // Metadata list errors use the same
                                                // heading-then-ten-items reporting as the deletes,
                                                // under their own message numbers.
                                                UpdateStatus(1, System.Reflection.MethodBase.GetCurrentMethod().Name, null, Status.None, 4075, null);
                                                foreach (string _sError in _ListErrors)
                                                {
                                                    _iErrorCount++;
                                                    if (_iErrorCount > 10)
                                                        break;
                                                    UpdateStatus(1, System.Reflection.MethodBase.GetCurrentMethod().Name, null, Status.None, 4076, new Exception(_sError));
                                                }
                                                return ReturnResult.Failure;
                                            }
                                            else
                                            {
                                                int _iErrorCount = 0;
                                                foreach (string _sError in _ListErrors)
                                                {
                                                    _iErrorCount++;
                                                    if (_iErrorCount > 10)
                                                        break;
                                                    UpdateStatus(1, System.Reflection.MethodBase.GetCurrentMethod().Name, null, Status.None, 4049, new Exception(_sError));
                                                }
                                            }
                                        }
                                        catch (Exception e)
                                        {
                                            // Any exception from either move call or from the
                                            // metadata step lands here, including an IOException
                                            // from MoveTo.
                                            LOG(Verb.High,"Error 523: Cannot rename " + NewLatestDestGlobal + " to " + NewLatestDestMain + ": " + e.Message);
                                            // A failed rename ends the run, because later entries
                                            // under the new name would otherwise write into a
                                            // missing directory.
                                            ModuleErrors.AddSS(false, NewLatestDestMain, "", 523, "", e.Message, true);
                                            // The status update carries the caught exception
                                            // itself, unlike the list-based reports, which wrap
                                            // message strings.
                                            UpdateStatus(1, System.Reflection.MethodBase.GetCurrentMethod().Name, null, Status.None, 4082, e);
                                            return ReturnResult.Failure;
                                        }
                                        // The renamed directory's metadata is also queued under a
                                        // trailing-backslash key, replacing any earlier action for
                                        // the same directory, besides the Win32StartMetaData call
                                        // just made.
                                        if (MetaDataChanges.ContainsKey(WhCopyUtilities.AddFinalSlashToPath(NewLatestDestMain)))
                                            MetaDataChanges.Remove(WhCopyUtilities.AddFinalSlashToPath(NewLatestDestMain));
                                        MetaDataChanges.Add(WhCopyUtilities.AddFinalSlashToPath(NewLatestDestMain), MetaDataEntry.CopyMetaData);

                                        LOG(Verb.Low, "Renamed");
                                    }
                                    else if (RenameDirChange == "" || WhCopyUtilities.AddFinalSlashToPath(NewLatestDestMain).IndexOf(WhCopyUtilities.AddFinalSlashToPath(RenameDirChange), StringComparison.OrdinalIgnoreCase) < 0)
                                    {
                                        // The trace carries the new name first and the old name
                                        // second. It is skipped for directories under the last
                                        // renamed directory, matching the history filter.
                                        xConsistency.ConsEntries.Add(
                                            new XMLConsistencyEntry(ConsistencyTrace.RenameDirectory, NewLatestDestMain, NewLatestDestGlobal,
                                            new List<string>(), PreviousSnapshotTime));
                                    }

                                    // Set even in simulation and after a case-only no-op check has
                                    // passed. Every later entry under this path is treated as
                                    // inside a renamed directory.
                                    RenameDirChange = NewLatestDestMain;
                                    // The rename case adds nothing to Progress[0].
                                    break;
                                }
                                // Created and Changed share one path. Whether a file is updated or
                                // created depends on whether it already exists in latest, not on
                                // the type string, so a Created entry for a file already in latest
                                // goes through the update logic.
                                case "Created":
                                case "Changed":

                                    // Keys ending in a backslash denote directories. One already
                                    // in latest needs no work (the break below). A missing one is
                                    // created and its contents queued.
                                    if (NewLatestDestMain.EndsWith(@"\") && !WhCopyUtilities.DirectoryExists(NewLatestDestMain.Substring(0, NewLatestDestMain.Length - 1)))
                                    {
                                        if(!Simulate)
                                            LOG(Verb.Low, "1c. Creation of a directory");

                                        // If the source directory no longer exists, nothing is
                                        // created or queued and the entry is skipped.
                                        if (WhCopyUtilities.DirectoryExists(entry.Key)) // it may have been added in the same snapshot
                                        {
                                            if (!Simulate)
                                            {
                                                LOG(Verb.Low,"Creating directory: " + NewLatestDestMain);
                                                WhCopyUtilities.CreateDirectories(NewLatestDestMain);

                                                if (MetaDataChanges.ContainsKey(NewLatestDestMain))
                                                    MetaDataChanges.Remove(NewLatestDestMain);
                                                // The key is NewLatestDestMain as it stands, which
                                                // in this branch already ends with a backslash.
                                                MetaDataChanges.Add(NewLatestDestMain, MetaDataEntry.CopyMetaData);
                                            }
                                            else
                                            {
                                                // Unlike the rename branch, this simulated trace is
                                                // recorded whether or not the directory lies under a
                                                // renamed directory.
                                                xConsistency.ConsEntries.Add(
                                                new XMLConsistencyEntry(ConsistencyTrace.LatestDirCreation, NewLatestDestMain, "",
                                                new List<string>(), PreviousSnapshotTime));
                                            }
                                            // CheckDirectoryCreations receives the source key, the
                                            // new latest directory, this include's VSSPath slot
                                            // and the current drive's FAT flag. Its queued entries
                                            // come back through SortedChangeListAddLater.
                                            CheckDirectoryCreations(true, ref SortedChangeList, ref MetaDataChanges, entry.Key, ref SortedChangeListAddLater, ref _SizeResult, NewLatestDestMain, ref ModuleErrors, Simulate, VSSPath[Counter], BackupDeviceIsFAT, CurrentSnapshotTime);

                                            if (!Simulate)
                                                LOG(Verb.Low, "Entries to add later: " + SortedChangeListAddLater.Count);

                                            if (!Simulate)
                                                LOG(Verb.Low, "Size result = " + _SizeResult.ChangeInLatest.ToString() + ", " + _SizeResult.DeltaInHistory.ToString());
                                        }
                                        // The continue skips the Progress update at the end of
                                        // this case, so directory entries add nothing to
                                        // Progress[0].
                                        continue;
                                    }
                                    else if (NewLatestDestMain.EndsWith(@"\"))
                                        break;

                                    // Set only after a reverse-delta session succeeds; while it
                                    // stays false, the entry's size is added to Progress[0] at the
                                    // end of this case.
                                    bool _bOverrideOldSize = false;
                                    // Saved so Progress can be rolled back if a reverse-delta
                                    // session fails partway through.
                                    long OldFileSize = Progress[0];

                                    if (!Simulate)
                                        LOG(Verb.Low, "This is a file");

                                    // An existing file in latest makes this an update; otherwise
                                    // the entry is handled as a new file.
                                    if (WhCopyUtilities.FileExists(NewLatestDestMain))
                                    {
                                        LOG(Verb.Low, "2. This is an update of a file");

                                        // -1 means the size could not be read. The entry is
                                        // skipped without a history move or a copy.
                                        long iSize = WhCopyUtilities.Win32GetFileSize(NewLatestDestMain);
                                        if (iSize == -1)
                                        {
                                            if (!Simulate)
                                                LOG(Verb.Low, "Filesize -1, continuing...");
                                            continue;
                                        }

                                        // Times are compared between the source file and the copy
                                        // in latest, not with the detected change.
                                        DateTime FileMod = WhCopyUtilities.GetFileLastModTimeWrapper(WritingFile);
                                        // FileMod is read from the live source key, even when this
                                        // include has a VSS path.
                                        DateTime ExistingMod = WhCopyUtilities.GetFileLastModTimeWrapper(NewLatestDestMain);
                                        // Both sizes stay 0 unless the half-hour check below needs
                                        // them.
                                        long FileSize1 = 0, FileSize2 = 0;

                                        // remove milliseconds
                                        FileMod = new DateTime(FileMod.Year, FileMod.Month, FileMod.Day, FileMod.Hour, FileMod.Minute, FileMod.Second);
                                        // Example: 10:15:07.900 becomes 10:15:07, so sub-second
                                        // differences never count.
                                        ExistingMod = new DateTime(ExistingMod.Year, ExistingMod.Month, ExistingMod.Day, ExistingMod.Hour, ExistingMod.Minute, ExistingMod.Second);

                                        // Proceed starts false. Near-equal times therefore leave
                                        // it false, and the entry is skipped even if the file
                                        // content differs.
                                        bool Proceed = false;
                                        // Example: source 12:00:05 against latest 12:00:02 gives
                                        // Diff 3, which exceeds the tolerance. A source of
                                        // 12:00:04 against the same latest time gives 2 and is
                                        // ignored.
                                        double Diff = Math.Abs(FileMod.Subtract(ExistingMod).TotalSeconds);
                                        // Both times were cut to whole seconds above, so a gap of
                                        // two seconds or less counts as unchanged. This covers
                                        // FAT's two-second timestamp resolution.
                                        if (Diff > 2) // FAT time resolution: differences within two seconds are ignored
                                        {
                                            // 90100 s is just over 25 hours, which is more than
                                            // any time zone offset. A gap that large is always a
                                            // real change, whatever the file sizes are.
                                            if (Diff > 90100) // larger than any time zone difference
                                            {
                                                LOG(Verb.Low, "Changed on FAT file detected (1): " + BackupDeviceIsFAT + ", " + IsBackupDeviceFAT + ", " + WritingFile + ", " + NewLatestDestMain + ", " + FileMod.ToString() + ", " + ExistingMod.ToString());
                                                // Proceed true sends the entry through the
                                                // move-aside-and-replace path below.
                                                Proceed = true;
                                            }
                                            else
                                            {
                                                // either a local FAT to local FAT transfer
                                                // or an NTFS to FAT transfer. might be or might not be an actual change.
                                                bool Proceed2 = false;
                                                // A gap that is a whole number of half hours, within
                                                // two seconds, looks like a zone or daylight shift
                                                // rather than an edit. For example, Diff = 3601
                                                // gives 2.0006 half hours, so Full = 2 and Rem = 1,
                                                // and the sizes decide. Diff = 1000 gives Full = 1
                                                // and Rem = -800, so it proceeds as a change.
                                                double DoubleHalfHrs = (Diff / (30 * 60));
                                                // Math.Round with no mode rounds halves to the
                                                // nearest even number. Example: Diff 2700 gives 1.5
                                                // half hours, which rounds to 2, so Rem is -900 and
                                                // the file counts as changed.
                                                int Full = (int)Math.Round(DoubleHalfHrs, 0);
                                                // Example: Diff 5399 gives 2.9994 half hours, so
                                                // Full is 3 and Rem is -1, within two seconds of
                                                // three half hours.
                                                double Rem = Diff - (Full * 30 * 60);
                                                if (Math.Abs(Rem) <= 2)
                                                {
                                                    Proceed2 = true;
                                                }
                                                // After a suspected zone shift, only a size
                                                // difference marks the file as changed. Equal sizes
                                                // leave Proceed false, and the entry is skipped at
                                                // the continue below.
                                                if (Proceed2)
                                                {
                                                    // Both sizes are read fresh. A -1 from one side
                                                    // against a real size on the other also counts as
                                                    // different.
                                                    FileSize1 = WhCopyUtilities.Win32GetFileSize(WritingFile);
                                                    FileSize2 = WhCopyUtilities.Win32GetFileSize(NewLatestDestMain);
                                                    if (FileSize1 != FileSize2)
                                                    {
                                                        LOG(Verb.Low, "Changed on FAT file detected (2): " + BackupDeviceIsFAT + ", " + IsBackupDeviceFAT + ", " + WritingFile + ", " + NewLatestDestMain + ", " + FileMod.ToString() + ", " + ExistingMod.ToString() + ", " + FileSize1 + ", " + FileSize2);
                                                        Proceed = true; // FAT issue
                                                    }
                                                }
                                                else
                                                {
                                                    // Any gap over two seconds that is not near a whole
                                                    // number of half hours is treated as a real change
                                                    // without looking at sizes.
                                                    LOG(Verb.Low, "Changed on FAT file detected (3): " + BackupDeviceIsFAT + ", " + IsBackupDeviceFAT + ", " + WritingFile + ", " + NewLatestDestMain + ", " + FileMod.ToString() + ", " + ExistingMod.ToString());
                                                    Proceed = true;
                                                }

                                            }
                                        }

                                        if(Proceed) // Changed. Difference too large to be FAT
                                        {
                                            if (!Simulate)
                                                LOG(Verb.Low, "Filesize: " + iSize.ToString());

                                            // OldFile keeps the original latest path, and every
                                            // reinstatement below moves the timestamped version
                                            // back to it.
                                            string OldFile = NewLatestDestMain;

                                            // The replaced version gets an "alt" timestamped name
                                            // from PreviousSnapshotTime, so it carries the time of
                                            // the snapshot it belonged to.
                                            string OldFileWithTimestamp = WhCopyUtilities.AddTimeStamp(NewLatestDestMain, "alt", PreviousSnapshotTime);                                

                                            if (!Simulate)
                                                LOG(Verb.Low, "OldFileWithTimestamp: " + OldFileWithTimestamp);

                                            // A file inside an already renamed directory is copied
                                            // over in place, in the branch near the end, with no
                                            // history version kept.
                                            if (RenameDirChange == "" || WhCopyUtilities.AddFinalSlashToPath(NewLatestDestMain).IndexOf(WhCopyUtilities.AddFinalSlashToPath(RenameDirChange), StringComparison.OrdinalIgnoreCase) < 0)
                                            {
                                                // In a real run the old version is moved aside and
                                                // replaced. In simulation one of two traces is
                                                // recorded, chosen by the same reverse-delta test
                                                // the real run uses.
                                                if (!Simulate)
                                                {
                                                    LOG(Verb.Low, "2a. Adding to history");

                                                    LOG(Verb.Low, "Reverse Delta: " + InternalModule.Details.ReverseDelta.ToString() + ", " + entry.Value.Size.ToString());

                                                    // check if we should be doing Reverse Delta
                                                    if (InternalModule.Details.ReverseDelta != -1 && entry.Value.Size > (InternalModule.Details.ReverseDelta * 1024 * 1024) && !WhCopyUtilities.IsFileNameTooLongForReverseDelta(NewLatestDestMain) && !WhCopyUtilities.IsFileNameTooLongForReverseDelta(OldFileWithTimestamp))
                                                    {
                                                        // Reached when ReverseDelta is not -1, the entry's
                                                        // size is strictly above ReverseDelta megabytes, and
                                                        // neither latest name is too long for reverse delta.
                                                        // Example: ReverseDelta 10 gives a threshold of
                                                        // 10485760 bytes, so a 12 MB file qualifies and a
                                                        // file of exactly 10 MB does not.
                                                        LOG(Verb.Low, "Doing reverse delta");

                                                        string LatestDir = WhCopyUtilities.PathGetDirectoryName(NewLatestDestMain);
                                                        // OldSize is read from latest before the old version
                                                        // is moved aside, and it feeds the size accounting
                                                        // after a successful session.
                                                        long OldSize = WhCopyUtilities.Win32GetFileSize(NewLatestDestMain);

                                                        string OldSignatureFile, OldSignatureFileTimestamp;
                                                        // Without an existing signature there is nothing to
                                                        // diff against. The old file goes to history as a
                                                        // whole copy, and a new copy and signature are made
                                                        // in latest.
                                                        if (!GetAvailableSignature(WhCopyUtilities.PathGetFileName(NewLatestDestMain),
                                                            WhCopyUtilities.PathGetDirectoryName(NewLatestDestMain), out OldSignatureFile, out OldSignatureFileTimestamp))
                                                        // no signature file
                                                        {
                                                            LOG(Verb.Low, "No available signature");

                                                            // The old version is moved aside first so the new
                                                            // copy can take its name. Every failure path below
                                                            // moves it back to OldFile, so latest is never left
                                                            // without the file.
                                                            BlockMoveResponse = true;
                                                            WhCopyUtilities.FileSafeMoveCheckPerm(NewLatestDestMain, OldFileWithTimestamp);
                                                            BlockMoveResponse = false;

                                                            // The source defaults to the live file. Example with
                                                            // a VSSPath: S:\Snap with key C:\Data\a.txt gives
                                                            // S:\Snap\Data\a.txt, because Substring(3) drops the
                                                            // drive root. Keys are therefore expected to begin
                                                            // with a letter, a colon and a backslash.
                                                            string SourceToUse = WritingFile;

                                                            // For VSS, source = snapshot path
                                                            if (VSSPath[Counter] != "")
                                                                SourceToUse = WhCopyUtilities.AddFinalSlashToPath(VSSPath[Counter]) + WritingFile.Substring(3);

                                                            LOG(Verb.Low, "New source = " + SourceToUse);

                                                            // The options carry only the configured block size,
                                                            // and each session below builds its own.
                                                            ReverseDeltaOptions options = new ReverseDeltaOptions(InternalModule.Details.ReverseDeltaBlockSize);
                                                            // The second argument is empty here, where the delta
                                                            // session below passes OldFileWithTimestamp. The VSS
                                                            // flag is true when this include has a snapshot
                                                            // path, and logging goes to the module log stream or
                                                            // null.
                                                            Session xSession = new Session(SourceToUse, "", NewLatestDestMain, VSSPath[Counter] != "", WritingFile,
                                                                ModuleManagerLogFile == null ? null : ModuleManagerLogFile.FStream,
                                                                ref LogTraceLock,
                                                                options, LogLevel > 0 ? Verb.Low : Verb.High);
                                                            // The session advances Progress[0] itself, through
                                                            // the reference, and can stop when AbortSnapshot is
                                                            // set.
                                                            if(xSession.GenerateNewFileSignatureCopy(true, ref AbortSnapshot, ref Progress[0]) == Result.Failure)
                                                            {
                                                                // something went wrong.
                                                                Progress[0] = OldFileSize;
                                                                LOG(Verb.High, WritingFile + " - Error 40: Reverse Delta Error.");
                                                                // If the failure came from an abort, no file error
                                                                // is recorded. Only the first session error is
                                                                // recorded; the break stops after one.
                                                                if (AbortSnapshot == false)
                                                                {
                                                                    if (xSession.ErrorList.Count == 0)
                                                                    {
                                                                        LOG(Verb.High, WritingFile + " - Reverse Delta Error 524.");
                                                                        ModuleErrors.AddSS(true, WritingFile, WritingFile, 524, "", "" , false);
                                                                    }
                                                                    else
                                                                    {
                                                                        foreach (string _sError in xSession.ErrorList)
                                                                        {
                                                                            LOG(Verb.High, WritingFile + " - Reverse Delta Error 525: " + _sError);
                                                                            ModuleErrors.AddSS(true, WritingFile, WritingFile, 525, "", _sError, false);
                                                                            break;
                                                                        }
                                                                    }
                                                                }
                                                                // Reinstating uses FileSafeMove, not the
                                                                // permission-checking variant, and is not bracketed
                                                                // by BlockMoveResponse. A throw here is therefore
                                                                // recorded against the source key.
                                                                LOG(Verb.High, "Reinstating: " + OldFileWithTimestamp + " to " + OldFile);
                                                                WhCopyUtilities.FileSafeMove(OldFileWithTimestamp, OldFile);
                                                            }
                                                            else
                                                            {
                                                                // The override flag stops the generic Progress
                                                                // addition after the switch, because the session has
                                                                // already advanced Progress[0].
                                                                _bOverrideOldSize = true;
                                                                // Size accounting: the old file's bytes leave latest
                                                                // and join history, then the new copy and its
                                                                // signature are added to latest. Example: old 100,
                                                                // new copy 120, signature 5 gives ChangeInLatest +25
                                                                // and DeltaInHistory +100.
                                                                _SizeResult.ChangeInLatest -= OldSize;
                                                                // The old file's size moves from latest to history.
                                                                // No signature size is moved here, because there was
                                                                // no old signature.
                                                                _SizeResult.DeltaInHistory += OldSize;
                                                                LOG(Verb.Low,"Size result = " + _SizeResult.ChangeInLatest.ToString() + ", " + _SizeResult.DeltaInHistory.ToString());
                                                                // The new copy and new signature sizes are read from
                                                                // the session after it has run.
                                                                _SizeResult.ChangeInLatest += xSession.GetSignatureFileSize() + xSession.GetDestinationFileSize();
                                                                LOG(Verb.Low, "Size result = " + _SizeResult.ChangeInLatest.ToString() + ", " + _SizeResult.DeltaInHistory.ToString());

                                                                LOG(Verb.Low, "Adding " + OldFileWithTimestamp + " to history");
                                                                // Only the old file goes to ChangesMade on this
                                                                // path.
                                                                ChangesMade.Add(OldFileWithTimestamp);
                                                            }
                                                        }
                                                        else
                                                        {
                                                            LOG(Verb.Low, "Found signature file. Moving " + NewLatestDestMain + " to " + OldFileWithTimestamp);

                                                            BlockMoveResponse = true;
                                                            // If either move throws, the handlers below record
                                                            // the error against NewLatestDestMain, because
                                                            // BlockMoveResponse is true at that moment.
                                                            WhCopyUtilities.FileSafeMoveCheckPerm(NewLatestDestMain, OldFileWithTimestamp);
                                                            BlockMoveResponse = false;
                                                            // The signature's history name is built from the
                                                            // name without its last extension, plus the "csdsig"
                                                            // timestamp tag. This matches the ".csdsig" suffix
                                                            // it sits under in latest.
                                                            string OldSignatureFileWithTimestamp = WhCopyUtilities.AddTimeStamp(OldSignatureFile.Substring(0,OldSignatureFile.LastIndexOf('.')), "csdsig", PreviousSnapshotTime);
                                                            // Example: a signature at E:\L\a.txt.csdsig loses
                                                            // its last extension to become E:\L\a.txt, which
                                                            // AddTimeStamp then tags with csdsig and
                                                            // PreviousSnapshotTime.
                                                            LOG(Verb.Low, "Moving " + OldSignatureFile + " to " + OldSignatureFileWithTimestamp);
                                                            BlockMoveResponse = true;
                                                            WhCopyUtilities.FileSafeMoveCheckPerm(OldSignatureFile, OldSignatureFileWithTimestamp);
                                                            BlockMoveResponse = false;

                                                            LOG(Verb.Low, "Moved " + OldSignatureFile + " to " + OldSignatureFileWithTimestamp);

                                                            // The size is read after the move, from the
                                                            // timestamped copy.
                                                            long OldSignatureFileSize = new FileInfo(OldSignatureFileWithTimestamp).Length;
                                                            // FileInfo.Length throws FileNotFoundException if
                                                            // the moved signature is missing. That exception
                                                            // reaches the general handler for this entry, with
                                                            // BlockMoveResponse already false.
                                                            LOG(Verb.Low, "OldSignatureFileSize = " + OldSignatureFileSize.ToString());

                                                            string SourceToUse = WritingFile;

                                                            // For VSS, source = snapshot path
                                                            if (VSSPath[Counter] != "")
                                                                SourceToUse = WhCopyUtilities.AddFinalSlashToPath(VSSPath[Counter]) + WritingFile.Substring(3);

                                                            LOG(Verb.Low, "New source = " + SourceToUse);

                                                            ReverseDeltaOptions options = new ReverseDeltaOptions(InternalModule.Details.ReverseDeltaBlockSize);
                                                            // This session is given the timestamped old file as
                                                            // its second argument, alongside the same source,
                                                            // destination and VSS settings as before.
                                                            Session xSession = new Session(SourceToUse, OldFileWithTimestamp, NewLatestDestMain, VSSPath[Counter] != "", WritingFile,
                                                                ModuleManagerLogFile == null ? null : ModuleManagerLogFile.FStream,
                                                                ref LogTraceLock,
                                                                options, LogLevel > 0 ? Verb.Low : Verb.High);
                                                            // If the old signature cannot be loaded, the run
                                                            // falls back to a full new copy and signature. The
                                                            // old file and signature both stay in history as
                                                            // whole copies.
                                                            if (SignatureFile.GetDocument(out xSession.SessionSignatureOld, OldSignatureFileWithTimestamp) == Result.Failure)
                                                            {
                                                                LOG(Verb.Low, "Cannot get signature. Doing new signature/copy");
                                                                options = new ReverseDeltaOptions(InternalModule.Details.ReverseDeltaBlockSize);
                                                                // xSession2 is a fresh session with no old file, set
                                                                // up the same way as in the no-signature branch.
                                                                Session xSession2 = new Session(SourceToUse, "", NewLatestDestMain, VSSPath[Counter] != "", WritingFile,
                                                                    ModuleManagerLogFile == null ? null : ModuleManagerLogFile.FStream,
                                                                    ref LogTraceLock, options, LogLevel > 0 ? Verb.Low : Verb.High);
                                                                // Progress[0] again advances by reference, and it is
                                                                // restored to OldFileSize if the session fails.
                                                                if (xSession2.GenerateNewFileSignatureCopy(true, ref AbortSnapshot, ref Progress[0]) == Result.Failure)
                                                                {
                                                                    Progress[0] = OldFileSize;
                                                                    if (AbortSnapshot == false)
                                                                    {
                                                                        if(xSession2.ErrorList.Count == 0)
                                                                        {
                                                                            LOG(Verb.High, WritingFile + " - Reverse Delta Error 526.");
                                                                            ModuleErrors.AddSS(true, WritingFile, WritingFile, 526, "", "", false);
                                                                        }
                                                                        else
                                                                        {
                                                                            foreach (string _sError in xSession2.ErrorList)
                                                                            {
                                                                                LOG(Verb.High, WritingFile + " - Reverse Delta Error 527: " + _sError);
                                                                                ModuleErrors.AddSS(true, WritingFile, WritingFile, 527, "", _sError, false);
                                                                                break;
                                                                            }
                                                                        }
                                                                    }
                                                                    LOG(Verb.High, "Reinstating: " + OldFileWithTimestamp + " to " + OldFile);
                                                                    WhCopyUtilities.FileSafeMove(OldFileWithTimestamp, OldFile);
                                                                }
                                                                else
                                                                {
                                                                    // Example: old file 100, old signature 4, new copy
                                                                    // 120 and new signature 5 give ChangeInLatest +21
                                                                    // and DeltaInHistory +104.
                                                                    _bOverrideOldSize = true;
                                                                    _SizeResult.ChangeInLatest -= OldSize;
                                                                    _SizeResult.ChangeInLatest -= OldSignatureFileSize;
                                                                    LOG(Verb.Low, "Size result = " + _SizeResult.ChangeInLatest.ToString() + ", " + _SizeResult.DeltaInHistory.ToString());
                                                                    _SizeResult.DeltaInHistory += OldSize;
                                                                    _SizeResult.DeltaInHistory += OldSignatureFileSize;
                                                                    _SizeResult.ChangeInLatest += xSession2.GetSignatureFileSize() + xSession2.GetDestinationFileSize();
                                                                    LOG(Verb.Low,"Size result = " + _SizeResult.ChangeInLatest.ToString() + ", " + _SizeResult.DeltaInHistory.ToString());

                                                                    LOG(Verb.Low, "Adding " + OldFileWithTimestamp + " to history");
                                                                    LOG(Verb.Low, "Adding " + OldSignatureFileWithTimestamp + " to history");
                                                                    // Both the old file and its old signature are sent
                                                                    // to history by the final move.
                                                                    ChangesMade.Add(OldFileWithTimestamp);
                                                                    ChangesMade.Add(OldSignatureFileWithTimestamp);
                                                                }
                                                            }
                                                            else
                                                            {
                                                                // The loaded signature is pointed at its new
                                                                // timestamped location, which the reverse-delta
                                                                // session then uses.
                                                                xSession.SessionSignatureOld.FileName = OldSignatureFileWithTimestamp;

                                                                // bProto marks a signature whose protocol is not 1.
                                                                bool bProto = false;

                                                                int iProto = xSession.SessionSignatureOld.Protocol;
                                                                // Any signature protocol other than 1 forces a fresh
                                                                // full copy instead of a delta.
                                                                if (xSession.SessionSignatureOld.Protocol != 1)
                                                                    bProto = true;

                                                                // && binds tighter than ||. So a non-1 protocol
                                                                // always forces a rebase, while the sequence limit
                                                                // only applies when ResetCount is not -1. Example:
                                                                // ResetCount = 5 and Sequence = 5 forces a full
                                                                // copy.
                                                                if (InternalModule.Details.ReverseDeltaResetCount != -1 && xSession.SessionSignatureOld.Sequence >= InternalModule.Details.ReverseDeltaResetCount || bProto)
                                                                {
                                                                    // The log text names only the sequence, but this
                                                                    // branch also handles a signature with a protocol
                                                                    // other than 1.
                                                                    LOG(Verb.Low, "Sequence number too large! Count = " + InternalModule.Details.ReverseDeltaResetCount.ToString() + ", " + xSession.SessionSignatureOld.Sequence);
                                                                    // The rebase uses xSession, which still carries
                                                                    // OldFileWithTimestamp, but asks for a new file and
                                                                    // signature instead of a delta.
                                                                    if (xSession.GenerateNewFileSignatureCopy(true, ref AbortSnapshot, ref Progress[0]) == Result.Failure)
                                                                    {
                                                                        Progress[0] = OldFileSize;
                                                                        if (AbortSnapshot == false)
                                                                        {
                                                                            if (xSession.ErrorList.Count == 0)
                                                                            {
                                                                                LOG(Verb.High, WritingFile + " - Reverse Delta Error 528.");
                                                                                ModuleErrors.AddSS(true, WritingFile, WritingFile, 528, "", "" , false);
                                                                            }
                                                                            else
                                                                            {
                                                                                foreach (string _sError in xSession.ErrorList)
                                                                                {
                                                                                    LOG(Verb.High, WritingFile + " - Reverse Delta Error 529: " + _sError);
                                                                                    ModuleErrors.AddSS(true, WritingFile, WritingFile, 529, "", _sError, false);
                                                                                    break;
                                                                                }
                                                                            }
                                                                        }
                                                                        LOG(Verb.High, "Reinstating: " + OldFileWithTimestamp + " to " + OldFile);
                                                                        // On failure, both the file and its signature are
                                                                        // moved back, restoring latest as it was before this
                                                                        // entry.
                                                                        WhCopyUtilities.FileSafeMove(OldFileWithTimestamp, OldFile);
                                                                        LOG(Verb.Low, "Reinstating: " + OldSignatureFileWithTimestamp + " to " + OldSignatureFile);
                                                                        WhCopyUtilities.FileSafeMove(OldSignatureFileWithTimestamp, OldSignatureFile);
                                                                    }
                                                                    else
                                                                    {
                                                                        // A rebase keeps the old file and old signature
                                                                        // whole in history, and puts a new file and
                                                                        // signature in latest.
                                                                        _bOverrideOldSize = true; // new base size
                                                                        // Example: old file 100, old signature 4, new copy
                                                                        // 110 and new signature 5 give ChangeInLatest +11
                                                                        // and DeltaInHistory +104.
                                                                        _SizeResult.ChangeInLatest -= OldSize;
                                                                        _SizeResult.ChangeInLatest -= OldSignatureFileSize;
                                                                        LOG(Verb.Low, "Size result = " + _SizeResult.ChangeInLatest.ToString() + ", " + _SizeResult.DeltaInHistory.ToString());
                                                                        _SizeResult.DeltaInHistory += OldSize;
                                                                        _SizeResult.DeltaInHistory += OldSignatureFileSize;
                                                                        _SizeResult.ChangeInLatest += xSession.GetSignatureFileSize() + xSession.GetDestinationFileSize();
                                                                        LOG(Verb.Low,"Size result = " + _SizeResult.ChangeInLatest.ToString() + ", " + _SizeResult.DeltaInHistory.ToString());

                                                                        ChangesMade.Add(OldFileWithTimestamp);
                                                                        ChangesMade.Add(OldSignatureFileWithTimestamp);
                                                                    }
                                                                }
                                                                else
                                                                {
                                                                    // Otherwise a reverse delta is attempted against the
                                                                    // loaded signature.
                                                                    LOG(Verb.Low, "Sequence number OK. Attempt RD");
                                                                    // take it that the file changed.
                                                                    if (xSession.GenerateReverseDelta(ref AbortSnapshot, ref Progress[0]) == Result.Failure)
                                                                    {
                                                                        // Progress[0] goes back to its value before this
                                                                        // entry. _bOverrideOldSize stays false, so the
                                                                        // addition at the end of this case still adds the
                                                                        // entry's size.
                                                                        Progress[0] = OldFileSize;
                                                                        if (AbortSnapshot == false)
                                                                        {
                                                                            if (xSession.ErrorList.Count == 0)
                                                                            {
                                                                                LOG(Verb.High, WritingFile + " - Reverse Delta Error 530.");
                                                                                ModuleErrors.AddSS(true, WritingFile, WritingFile, 530, "", "" , false);
                                                                            }
                                                                            else
                                                                            {
                                                                                foreach (string _sError in xSession.ErrorList)
                                                                                {
                                                                                    LOG(Verb.High, WritingFile + " - Reverse Delta Error 531: " + _sError);
                                                                                    ModuleErrors.AddSS(true, WritingFile, WritingFile, 531, "", _sError, false);
                                                                                    break;
                                                                                }
                                                                            }
                                                                        }
                                                                        LOG(Verb.High, "Reinstating: " + OldFileWithTimestamp + " to " + OldFile);
                                                                        WhCopyUtilities.FileSafeMove(OldFileWithTimestamp, OldFile);
                                                                        LOG(Verb.High, "Reinstating: " + OldSignatureFileWithTimestamp + " to " + OldSignatureFile);
                                                                        WhCopyUtilities.FileSafeMove(OldSignatureFileWithTimestamp, OldSignatureFile);
                                                                    }
                                                                    else
                                                                    {
                                                                        LOG(Verb.Low, "RD Success");
                                                                        _bOverrideOldSize = true; // new final base size
                                                                        // The old file and signature leave latest's total.
                                                                        // The new pair is added, and the delta is counted in
                                                                        // history below.
                                                                        _SizeResult.ChangeInLatest -= OldSize;
                                                                        // Only latest changes at this step. History grows
                                                                        // later by the delta file's size or, when there is
                                                                        // no delta file, by the old file and signature.
                                                                        _SizeResult.ChangeInLatest -= OldSignatureFileSize;
                                                                        LOG(Verb.Low, "Size pre result = " + _SizeResult.ChangeInLatest.ToString());
                                                                        _SizeResult.ChangeInLatest += xSession.GetSignatureFileSize() +
                                                                            xSession.GetDestinationFileSize();
                                                                        LOG(Verb.Low, "Size result = " + _SizeResult.ChangeInLatest.ToString());
                                                                        // Add the delta to changes made and add the delta file size
                                                                        if (WhCopyUtilities.FileExists(xSession.GetDeltaFileName()))
                                                                        {
                                                                            LOG(Verb.Low, "Delta size pre result = " + _SizeResult.DeltaInHistory.ToString());
                                                                            LOG(Verb.Low, "Adding " + xSession.GetDeltaFileName() + " to history");
                                                                            // The delta file is what goes to history in this
                                                                            // case, so the old file and old signature are not
                                                                            // added to ChangesMade.
                                                                            ChangesMade.Add(xSession.GetDeltaFileName());
                                                                            // History grows by GetDeltaDataFileSize, not by the
                                                                            // old file's size. Example: an old file of 100 with
                                                                            // a delta of 7 gives DeltaInHistory +7.
                                                                            _SizeResult.DeltaInHistory += xSession.GetDeltaDataFileSize();
                                                                            LOG(Verb.Low, "Delta size result = " + _SizeResult.DeltaInHistory.ToString());
                                                                        }
                                                                        else
                                                                        {
                                                                            // Each of the timestamped old file and signature is
                                                                            // added, with its size, only if it still exists
                                                                            // under that name.
                                                                            LOG(Verb.Low, "Delta filename does not exist");
                                                                            LOG(Verb.Low, "Delta pre size result = " + _SizeResult.DeltaInHistory.ToString());
                                                                            // At least add the old file and signature...
                                                                            if (WhCopyUtilities.FileExists(OldFileWithTimestamp))
                                                                            {
                                                                                ChangesMade.Add(OldFileWithTimestamp);
                                                                                _SizeResult.DeltaInHistory += OldSize;
                                                                            }
                                                                            if (WhCopyUtilities.FileExists(OldSignatureFileWithTimestamp))
                                                                            {
                                                                                ChangesMade.Add(OldSignatureFileWithTimestamp);
                                                                                _SizeResult.DeltaInHistory += OldSignatureFileSize;
                                                                            }
                                                                            LOG(Verb.Low, "Delta size result = " + _SizeResult.DeltaInHistory.ToString());
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // Just recreate the file
                                                        LOG(Verb.Low, "No RD. Simple file copy");
                                                        LOG(Verb.Low, "Moving " + NewLatestDestMain + " to " + OldFileWithTimestamp);
                                                        BlockMoveResponse = true;

                                                        // Below the reverse-delta threshold, the old version
                                                        // is moved aside whole and the new file is copied
                                                        // in.
                                                        WhCopyUtilities.FileSafeMoveCheckPerm(NewLatestDestMain, OldFileWithTimestamp);
                                                        BlockMoveResponse = false;

                                                        // The copy receives this include's VSSPath slot and
                                                        // both FAT flags, the same arguments every
                                                        // ProcessListCopyFile call in this method uses.
                                                        LOG(Verb.Low, "Copying " + WritingFile + " to " + NewLatestDestMain + ", " + VSSPath[Counter]);
                                                        if (WhCopyUtilities.ProcessListCopyFile(WritingFile, NewLatestDestMain, ref ModuleErrors, VSSPath[Counter], IsBackupDeviceFAT, BackupDeviceIsFAT) == ReturnResult.Failure)
                                                        {
                                                            LOG(Verb.High, WritingFile + " - Error 79: ProcessListCopyFile failed. Reinstating " + OldFileWithTimestamp + " to " + OldFile);
                                                            // A failed copy puts the old version back, with no
                                                            // size change and no history entry.
                                                            WhCopyUtilities.FileSafeMove(OldFileWithTimestamp, OldFile);
                                                        }
                                                        else
                                                        {
                                                            LOG(Verb.Low, "File copied. Updating history size");
                                                            // The old size leaves latest here, and the new size
                                                            // is added after the signature step.
                                                            _SizeResult.ChangeInLatest -= iSize;
                                                            LOG(Verb.Low,"Size result = " + _SizeResult.ChangeInLatest.ToString() + ", " + _SizeResult.DeltaInHistory.ToString());

                                                            // The old version goes to ChangesMade only after the
                                                            // copy succeeds; on failure it has already been
                                                            // moved back.
                                                            ChangesMade.Add(OldFileWithTimestamp);

                                                            // A signature left by an earlier reverse-delta run
                                                            // no longer matches the new copy, so it goes to
                                                            // history with the replaced file.
                                                            if (WhCopyUtilities.FileExists(NewLatestDestMain + ".csdsig"))
                                                            {
                                                                LOG(Verb.Low, "Found sig file: " + NewLatestDestMain + ".csdsig");
                                                                string sigpath = NewLatestDestMain + ".csdsig";
                                                                long sigsize = WhCopyUtilities.Win32GetFileSize(sigpath);
                                                                LOG(Verb.Low, "Sig file size = " + sigsize.ToString());

                                                                _SizeResult.DeltaInHistory += sigsize;
                                                                _SizeResult.ChangeInLatest -= sigsize;
                                                                LOG(Verb.Low, "Size result = " + _SizeResult.ChangeInLatest.ToString() + ", " + _SizeResult.DeltaInHistory.ToString());

                                                                // Example: E:\L\a.txt.csdsig gives E:\L\a.txt, which
                                                                // AddTimeStamp tags with csdsig and
                                                                // PreviousSnapshotTime. The Deleted case builds its
                                                                // signature name from the same untagged path.
                                                                string sigpath2 = WhCopyUtilities.AddTimeStamp(sigpath.Substring(0,sigpath.LastIndexOf('.')), "csdsig", PreviousSnapshotTime);
                                                                LOG(Verb.Low, "Moving " + sigpath + " to " + sigpath2);
                                                                BlockMoveResponse = true;
                                                                // BlockMoveResponse again brackets the move, so a
                                                                // throw is reported against NewLatestDestMain.
                                                                WhCopyUtilities.FileSafeMoveCheckPerm(sigpath, sigpath2);

                                                                BlockMoveResponse = false;

                                                                ChangesMade.Add(sigpath2);
                                                            }
                                                            // Example: old 100, new 120, no signature gives
                                                            // ChangeInLatest +20 and DeltaInHistory +100.
                                                            _SizeResult.DeltaInHistory += iSize;
                                                            // The new size is the entry's recorded Size, not a
                                                            // fresh read of the copied file.
                                                            _SizeResult.ChangeInLatest += entry.Value.Size;
                                                            LOG(Verb.Low,"Size result = " + _SizeResult.ChangeInLatest.ToString() + ", " + _SizeResult.DeltaInHistory.ToString());
                                                        }
                                                    }

                                                    // Metadata is queued even when the copy or session
                                                    // failed and the old version was restored.
                                                    if (MetaDataChanges.ContainsKey(NewLatestDestMain))
                                                        MetaDataChanges.Remove(NewLatestDestMain);
                                                    MetaDataChanges.Add(NewLatestDestMain, MetaDataEntry.CopyMetaData);
                                                }
                                                else if (InternalModule.Details.ReverseDelta != -1 && entry.Value.Size > (InternalModule.Details.ReverseDelta * 1024 * 1024) && !WhCopyUtilities.IsFileNameTooLongForReverseDelta(NewLatestDestMain) && !WhCopyUtilities.IsFileNameTooLongForReverseDelta(OldFileWithTimestamp))
                                                {
                                                    // Simulation records RDCreationError for an entry
                                                    // that would take the reverse-delta path, using the
                                                    // same four-part test as the real run, and
                                                    // LatestDestFileModification otherwise.
                                                    xConsistency.ConsEntries.Add(
                                                        new XMLConsistencyEntry(ConsistencyTrace.RDCreationError, OldFileWithTimestamp, "",
                                                        new List<string>(), PreviousSnapshotTime));
                                                }
                                                else
                                                {
                                                    xConsistency.ConsEntries.Add(
                                                        new XMLConsistencyEntry(ConsistencyTrace.LatestDestFileModification, OldFileWithTimestamp, "",
                                                        new List<string>(), PreviousSnapshotTime)); 
                                                }
                                            }
                                            else if (!Simulate)
                                            {
                                                // Inside a renamed directory the file is simply
                                                // copied over in latest. No old version is moved
                                                // aside or sent to history.
                                                LOG(Verb.Low, "2b. File is within renamed folder: " + WritingFile + ", " + NewLatestDestMain);
                                                if (WhCopyUtilities.ProcessListCopyFile(WritingFile, NewLatestDestMain, ref ModuleErrors, VSSPath[Counter], IsBackupDeviceFAT, BackupDeviceIsFAT) == ReturnResult.Success)
                                                {
                                                    _SizeResult.ChangeInLatest += entry.Value.Size;
                                                    LOG(Verb.Low,"Size result = " + _SizeResult.ChangeInLatest.ToString() + ", " + _SizeResult.DeltaInHistory.ToString());
                                                    if (MetaDataChanges.ContainsKey(NewLatestDestMain))
                                                        MetaDataChanges.Remove(NewLatestDestMain);
                                                    MetaDataChanges.Add(NewLatestDestMain, MetaDataEntry.CopyMetaData);
                                                }
                                                else
                                                {
                                                    // On a failed copy this branch only logs; no
                                                    // metadata is queued.
                                                    LOG(Verb.High, WritingFile + " - Error 80: ProcessListCopyFile failed.");
                                                }                                

                                            }
                                        }
                                        else
                                        {
                                            // Times within FAT tolerance or a zone shift with
                                            // equal size mean no change, so the entry is skipped
                                            // without a Progress update.
                                            continue;
                                        }
                                    }
                                    else
                                    {
                                        // No file of this name exists in latest, so the entry is
                                        // handled as a new file whatever its type string says.
                                        if (!Simulate)
                                            LOG(Verb.Low, "3. This is the creation of a file");


                                        if (!Simulate)
                                            LOG(Verb.Low, "Reverse Delta: " + InternalModule.Details.ReverseDelta.ToString() + ", " + entry.Value.Size.ToString());
                                        // Just do a normal copy
                                        if (!Simulate)
                                        {
                                            LOG(Verb.Low, "3b. Simple file creation");
                                            LOG(Verb.Low, "Copying: " + WritingFile + " to " + NewLatestDestMain);

                                            // Reverse delta is never used for new files, whatever
                                            // their size.
                                            if (WhCopyUtilities.ProcessListCopyFile(WritingFile, NewLatestDestMain, ref ModuleErrors, VSSPath[Counter], IsBackupDeviceFAT, BackupDeviceIsFAT) == ReturnResult.Success)
                                            {
                                                // A failed copy still queues metadata below, and
                                                // still adds to Progress after the switch.
                                                _SizeResult.ChangeInLatest += entry.Value.Size;
                                            }
                                            else
                                            {
                                                LOG(Verb.High, WritingFile + " - Error 81: ProcessListCopyFile failed.");
                                            }
                                            LOG(Verb.Low,"Size result = " + _SizeResult.ChangeInLatest.ToString() + ", " + _SizeResult.DeltaInHistory.ToString());
                                            if (MetaDataChanges.ContainsKey(NewLatestDestMain))
                                                MetaDataChanges.Remove(NewLatestDestMain);
                                            MetaDataChanges.Add(NewLatestDestMain, MetaDataEntry.CopyMetaData);
                                        }
                                        else if (WhCopyUtilities.DirectoryExists(WhCopyUtilities.PathGetDirectoryName(NewLatestDestMain)))
                                        {
                                            // Simulation records a creation trace only if the
                                            // target's parent directory already exists in latest.
                                            // A file whose directory does not exist yet adds no
                                            // trace.
                                            xConsistency.ConsEntries.Add(
                                                new XMLConsistencyEntry(ConsistencyTrace.LatestDirCreation, NewLatestDestMain, "",
                                                new List<string>(), PreviousSnapshotTime));
                                        }
                                    }                   

                                    // Progress gets the entry's size unless a reverse-delta
                                    // session already moved it, or a session failure rolled it
                                    // back.
                                    if (!Simulate && !_bOverrideOldSize)
                                        Progress[0] += entry.Value.Size;
                                    break;
                                // A deletion is resolved against latest in order: an existing file
                                // first, then an existing directory, then a directory renamed in
                                // this same list.
                                case "Deleted":
                                    if (WhCopyUtilities.FileExists(NewLatestDestMain))
                                    {
                                        if (!Simulate)
                                            LOG(Verb.Low,"4b. This is the deletion of a file");

                                        // The size is read before any move. A -1 skips the
                                        // deletion in both real and simulated runs.
                                        long iSize = WhCopyUtilities.Win32GetFileSize(NewLatestDestMain);

                                        // An unreadable size skips the whole deletion, leaving the
                                        // file in latest.
                                        if (iSize == -1)
                                        {
                                            continue;
                                        }

                                        if (!Simulate)
                                            LOG(Verb.Low,"Filesize = " + iSize.ToString());
                                        if (!Simulate)
                                        {
                                            // The file and its signature are subtracted from
                                            // latest before the move. The signature's -1 case
                                            // below skips the rest of the entry after the file
                                            // size has already been taken off.
                                            _SizeResult.ChangeInLatest -= iSize;
                                            LOG(Verb.Low,"Size result = " + _SizeResult.ChangeInLatest.ToString() + ", " + _SizeResult.DeltaInHistory.ToString());
                                            // Check for signature file
                                            if (WhCopyUtilities.FileExists(NewLatestDestMain + ".csdsig"))
                                            {
                                                LOG(Verb.Low,"Found signature file");
                                                // A signature beside the file counts toward latest's
                                                // size too, so it is subtracted with the file.
                                                long sigsize = WhCopyUtilities.Win32GetFileSize(NewLatestDestMain + ".csdsig");
                                                if (sigsize == -1)
                                                {
                                                    LOG(Verb.Low, "File size = -1. Continuing...");
                                                    continue;
                                                }
                                                _SizeResult.ChangeInLatest -= sigsize;
                                                LOG(Verb.Low,"Size result = " + _SizeResult.ChangeInLatest.ToString() + ", " + _SizeResult.DeltaInHistory.ToString());
                                            }
                                        }



                                        // Outside any renamed directory, the file and its
                                        // signature are moved aside with timestamps and sent to
                                        // history. Inside one, the file is deleted outright.
                                        if (RenameDirChange == "" || WhCopyUtilities.AddFinalSlashToPath(NewLatestDestMain).IndexOf(WhCopyUtilities.AddFinalSlashToPath(RenameDirChange), StringComparison.OrdinalIgnoreCase) < 0)
                                        {
                                            // Stays empty unless the latest name itself carries a
                                            // timestamp, which ReturnTimeStamp signals with a
                                            // value other than DateTime.MinValue.
                                            string OriginalFileTimeStamp = "";
                                            // For a name that already carries a timestamp, the
                                            // plain name is kept so its metadata is cleared
                                            // instead of the timestamped one.
                                            if (WhCopyUtilities.ReturnTimeStamp(NewLatestDestMain) != DateTime.MinValue)
                                            {
                                                OriginalFileTimeStamp = WhCopyUtilities.RemoveTimeStamp(NewLatestDestMain);
                                            }

                                            // History names for the deleted file and its
                                            // signature, both tagged with PreviousSnapshotTime.
                                            string NewName = WhCopyUtilities.AddTimeStamp(NewLatestDestMain, "alt", PreviousSnapshotTime);
                                            // The signature name comes from the untagged latest
                                            // path, the same input the update branches use after
                                            // stripping .csdsig, so signature names in history
                                            // follow one pattern.
                                            string NewNameSig = WhCopyUtilities.AddTimeStamp(NewLatestDestMain, "csdsig", PreviousSnapshotTime);

                                            if (!Simulate)
                                                LOG(Verb.Low, "NewName: " + NewName);

                                            if (!Simulate)
                                                LOG(Verb.Low, "NewNameSig: " + NewNameSig);

                                            if (!Simulate)
                                            {
                                                // The file's size joins history before the move; the
                                                // signature's size is added only after its own move.
                                                _SizeResult.DeltaInHistory += iSize;
                                                LOG(Verb.Low,"Size result = " + _SizeResult.ChangeInLatest.ToString() + ", " + _SizeResult.DeltaInHistory.ToString());

                                                LOG(Verb.Low, "Moving " + NewLatestDestMain + " to " + NewName);
                                                BlockMoveResponse = true;
                                                WhCopyUtilities.FileSafeMoveCheckPerm(NewLatestDestMain, NewName);

                                                BlockMoveResponse = false;
                                                // The timestamped file is added to ChangesMade for
                                                // the final history move.
                                                ChangesMade.Add(NewName);

                                                // Check for signature file in latest and move to history with new name
                                                if (WhCopyUtilities.FileExists(NewLatestDestMain + ".csdsig"))
                                                {
                                                    LOG(Verb.Low, "Found signature: " + NewLatestDestMain + ".csdsig, moving to " + NewNameSig);
                                                    BlockMoveResponse = true;
                                                    string movefrom = NewLatestDestMain + ".csdsig";
                                                    WhCopyUtilities.FileSafeMoveCheckPerm(NewLatestDestMain + ".csdsig", NewNameSig);
                                                    BlockMoveResponse = false;
                                                    ChangesMade.Add(NewNameSig);

                                                    // The size is read from the moved copy. -1 skips the
                                                    // metadata step that follows.
                                                    long newsigsize = WhCopyUtilities.Win32GetFileSize(NewNameSig);
                                                    if (newsigsize == -1)
                                                    {
                                                        LOG(Verb.Low, "Filesize = -1. Continuing...");
                                                        continue;
                                                    }
                                                    _SizeResult.DeltaInHistory += newsigsize;

                                                    LOG(Verb.Low, "Found signature: " + NewLatestDestMain + ".csdsig, moving to " + NewNameSig);
                                                }

                                                // For a timestamped latest name, metadata removal
                                                // targets the untagged name, and only when no
                                                // untagged source file exists. For a plain name, the
                                                // deleted path itself is marked.
                                                if (OriginalFileTimeStamp != "")
                                                {
                                                    // check for original file in latest... wont exist if it has been moved 
                                                    // to history as part of a wider folder operation (e.g. a folder rename,
                                                    // then a file deletion or modify with timestamp.) 

                                                    string OriginalFile2 = "";
                                                    // The untimestamped source name is derived from the
                                                    // source key, not the latest path.
                                                    if (WhCopyUtilities.ReturnTimeStamp(WritingFile) != DateTime.MinValue)
                                                    {
                                                        // Stays empty when the source key carries no
                                                        // timestamp, which also leads to the metadata
                                                        // removal below.
                                                        OriginalFile2 = WhCopyUtilities.RemoveTimeStamp(WritingFile);
                                                    }


                                                    // The plain file's metadata is marked for removal
                                                    // only when no plain file is found there.
                                                    if (OriginalFile2 == "" || !WhCopyUtilities.FileExists(OriginalFile2))
                                                    {
                                                        if (MetaDataChanges.ContainsKey(OriginalFileTimeStamp))
                                                            MetaDataChanges.Remove(OriginalFileTimeStamp);
                                                        // Every removal in this method is queued as
                                                        // MowFileFolder, and every creation, copy or rename
                                                        // as CopyMetaData.
                                                        MetaDataChanges.Add(OriginalFileTimeStamp, MetaDataEntry.MowFileFolder);
                                                    }


                                                }
                                                else
                                                {
                                                    if (MetaDataChanges.ContainsKey(NewLatestDestMain))
                                                        MetaDataChanges.Remove(NewLatestDestMain);
                                                    MetaDataChanges.Add(NewLatestDestMain, MetaDataEntry.MowFileFolder);
                                                }
                                            }
                                            else
                                            {
                                                // Simulation traces NewName, the history name the
                                                // file would get, rather than its latest path.
                                                xConsistency.ConsEntries.Add(
                                                    new XMLConsistencyEntry(ConsistencyTrace.DeletedFileError, NewName, "",
                                                    new List<string>(), PreviousSnapshotTime));
                                            }
                                        }
                                        else if (!Simulate)
                                        {
                                            // if we are deleting a file within a renamed folder which has already been
                                            // moved to history e.g. folder rename \Marketing to \Sales then file delete \Sales\Spec
                                            LOG(Verb.Low, "File is within renamed folder " + RenameDirChange + ". Deleting.");
                                            // The file is removed without a history copy, and its
                                            // removal is queued in metadata.
                                            WhCopyUtilities.FileDelete(NewLatestDestMain);

                                            if (MetaDataChanges.ContainsKey(NewLatestDestMain))
                                                MetaDataChanges.Remove(NewLatestDestMain);
                                            MetaDataChanges.Add(NewLatestDestMain, MetaDataEntry.MowFileFolder);
                                        }

                                    }
                                    else if (WhCopyUtilities.DirectoryExists(NewLatestDestMain))
                                    {
                                        if (!Simulate)
                                            LOG(Verb.Low,"4c. This is the deletion of a directory");

                                        // A deleted directory outside any renamed directory sends
                                        // its contents to history through MovedFiles. One inside a
                                        // renamed directory is just removed.
                                        if (RenameDirChange == "" || WhCopyUtilities.AddFinalSlashToPath(NewLatestDestMain).IndexOf(WhCopyUtilities.AddFinalSlashToPath(RenameDirChange), StringComparison.OrdinalIgnoreCase) < 0)
                                        {
                                            if (!Simulate)
                                                LOG(Verb.Low,"Not within renamed folder");

                                            // MovedFiles collects what the delete moves out, so it
                                            // can be sent to history right after.
                                            List<string> MovedFiles = new List<string>();

                                            if (!Simulate)
                                            {


                                                bool _bCreatedListErrors = false;
                                                List<string> _ListErrors = new List<string>();

                                                LOG(Verb.Low,"Deleting directory with exceptions: " + NewLatestDestMain);
                                                // Handled like the new-name delete in the rename
                                                // case. Its own Failure result, or a set error flag,
                                                // ends the run.
                                                if (WhCopyUtilities.Win32DeleteDirectoryWithExceptions(NewLatestDestMain, new List<string>(), true, InternalModule, ModuleErrors, _ListErrors, ref AbortSnapshot,
                                                    CurrentSnapshotTime, PreviousSnapshotTime, ref MovedFiles, ref _SizeResult, false, ref xConsistency, false, true,
                                                    ref ModuleManagerLogFile, ref LogTraceLock, LogLevel > 0 ? Verb.Low : Verb.High, out _bCreatedListErrors) == ReturnResult.Failure)
                                                {
                                                    UpdateStatus(1, System.Reflection.MethodBase.GetCurrentMethod().Name, null, Status.None, 4083, null);
                                                    return ReturnResult.Failure;
                                                }
                                                if (_bCreatedListErrors)
                                                {
                                                    int _iErrorCount = 0;
                                                    UpdateStatus(1, System.Reflection.MethodBase.GetCurrentMethod().Name, null, Status.None, 4069, null);
                                                    foreach (string _sError in _ListErrors)
                                                    {
                                                        _iErrorCount++;
                                                        if (_iErrorCount > 10)
                                                            break;
                                                        UpdateStatus(1, System.Reflection.MethodBase.GetCurrentMethod().Name, null, Status.None, 4073, new Exception(_sError));
                                                    }
                                                    return ReturnResult.Failure;
                                                }
                                                else
                                                {
                                                    int _iErrorCount = 0;
                                                    foreach (string _sError in _ListErrors)
                                                    {
                                                        _iErrorCount++;
                                                        if (_iErrorCount > 10)
                                                            break;
                                                        UpdateStatus(1, System.Reflection.MethodBase.GetCurrentMethod().Name, null, Status.None, 4049, new Exception(_sError));
                                                    }
                                                }

                                                // A failure here ends the run with this branch's own
                                                // message number.
                                                if (MoveFilesToHistory(MovedFiles, PurePathToLatest, PurePathToHistory, true, ModuleErrors) == ReturnResult.Failure)
                                                {
                                                    // Find a fatal path.
                                                    Exception _e1 = null;
                                                    foreach (var xError in ModuleErrors.SnapshotErrors)
                                                    {
                                                        if (xError.IsFatal == true)
                                                        {
                                                            _e1 = new Exception(xError.Path + ", " + xError.ErrorCode + ", " + xError.Description + ", " + xError.ExceptionDetail);
                                                        }
                                                    }
                                                    UpdateStatus(1, System.Reflection.MethodBase.GetCurrentMethod().Name, null, Status.None, 4062, _e1);
                                                    return ReturnResult.Failure;
                                                }
                                            }
                                            else
                                            {
                                                // Simulation traces the directory a real run would
                                                // remove.
                                                xConsistency.ConsEntries.Add(
                                                    new XMLConsistencyEntry(ConsistencyTrace.RemovedDirFromLatest, NewLatestDestMain, "",
                                                    new List<string>(), PreviousSnapshotTime));
                                            }
                                        }
                                        else if (!Simulate)
                                        {
                                            LOG(Verb.Low,"Directory is part of a renamed folder... deleting");
                                            // Inside a renamed directory, the directory is removed
                                            // without history, and its removal is queued under a
                                            // trailing-backslash key.
                                            WhCopyUtilities.Win32DeleteDirectory(NewLatestDestMain);
                                            if (MetaDataChanges.ContainsKey(WhCopyUtilities.AddFinalSlashToPath(NewLatestDestMain)))
                                                MetaDataChanges.Remove(WhCopyUtilities.AddFinalSlashToPath(NewLatestDestMain));
                                            MetaDataChanges.Add(WhCopyUtilities.AddFinalSlashToPath(NewLatestDestMain), MetaDataEntry.MowFileFolder);
                                        }


                                    }
                                    else
                                    {
                                        // It doesnt exist. 
                                        // may have been the result of a folder rename, and then file deletion where processed in
                                        // the wrong order.

                                        if (!Simulate)
                                        {
                                            LOG(Verb.Low,"Directory " + NewLatestDestMain + " does not exist. Could be a renamed folder which was deleted");
                                        }

                                        // A missing latest path may be a directory renamed in this
                                        // same snapshot, whose entry is keyed with a trailing
                                        // backslash. The directory under its old name is then the
                                        // one removed.
                                        ListEntry value;
                                        // Example: a Deleted key C:\Data\Sales that is missing
                                        // from latest is checked against C:\Data\Sales\. If that
                                        // entry is Renamed with OldName C:\Data\Marketing, the
                                        // directory removed is Marketing in the same latest
                                        // parent. Reading the dictionary during the enumeration is
                                        // allowed; only changing it is not.
                                        if (SortedChangeList.TryGetValue(entry.Key + @"\", out value) && value.Type == "Renamed")
                                        {
                                            // The old name is rebuilt beside the new one, in the
                                            // same parent with the old last path part.
                                            string NameFolderOld = WhCopyUtilities.AddFinalSlashToPath(WhCopyUtilities.PathGetDirectoryName(NewLatestDestMain)) + WhCopyUtilities.PathGetFileName(value.OldName);

                                            if (!Simulate)
                                                LOG(Verb.Low, "Old Directory Name = " + NameFolderOld);

                                            // The rename directory may be part of a folder rename.
                                            if (RenameDirChange == "" || WhCopyUtilities.AddFinalSlashToPath(NameFolderOld).IndexOf(WhCopyUtilities.AddFinalSlashToPath(RenameDirChange), StringComparison.OrdinalIgnoreCase) < 0)
                                            {


                                                // Nothing happens when the old-name directory is
                                                // also missing from latest.
                                                if (WhCopyUtilities.DirectoryExists(NameFolderOld))
                                                {
                                                    if (!Simulate)
                                                    {
                                                        LOG(Verb.Low,"Old directory name exists");
                                                        List<string> MovedFiles = new List<string>();


                                                        bool _bCreatedListErrors = false;
                                                        List<string> _ListErrors = new List<string>();

                                                        LOG(Verb.Low,"Deleting with exceptions: " + NameFolderOld);
                                                        // Handled like any other directory deletion: the
                                                        // files moved out are sent to history, and a failure
                                                        // at either step ends the run.
                                                        if (WhCopyUtilities.Win32DeleteDirectoryWithExceptions(NameFolderOld, new List<string>(), true, InternalModule, ModuleErrors, _ListErrors, ref AbortSnapshot,
                                                CurrentSnapshotTime, PreviousSnapshotTime, ref MovedFiles, ref _SizeResult, false, ref xConsistency, false, true,
                                                ref ModuleManagerLogFile, ref LogTraceLock, LogLevel > 0 ? Verb.Low : Verb.High, out _bCreatedListErrors) == ReturnResult.Failure)
                                                        {
                                                            UpdateStatus(1, System.Reflection.MethodBase.GetCurrentMethod().Name, null, Status.None, 4084, null);
                                                            return ReturnResult.Failure;
                                                        }
                                                        if (_bCreatedListErrors)
                                                        {
                                                            int _iErrorCount = 0;
                                                            UpdateStatus(1, System.Reflection.MethodBase.GetCurrentMethod().Name, null, Status.None, 4070, null);
                                                            foreach (string _sError in _ListErrors)
                                                            {
                                                                _iErrorCount++;
                                                                if (_iErrorCount > 10)
                                                                    break;
                                                                UpdateStatus(1, System.Reflection.MethodBase.GetCurrentMethod().Name, null, Status.None, 4074, new Exception(_sError));
                                                            }
                                                            return ReturnResult.Failure;
                                                        }
                                                        else
                                                        {
                                                            int _iErrorCount = 0;
                                                            foreach (string _sError in _ListErrors)
                                                            {
                                                                _iErrorCount++;
                                                                if (_iErrorCount > 10)
                                                                    break;
                                                                UpdateStatus(1, System.Reflection.MethodBase.GetCurrentMethod().Name, null, Status.None, 4049, new Exception(_sError));
                                                            }
                                                        }

                                                        if (MoveFilesToHistory(MovedFiles, PurePathToLatest, PurePathToHistory, true, ModuleErrors) == ReturnResult.Failure)
                                                        {
                                                            // Find a fatal path.
                                                            Exception _e1 = null;
                                                            foreach (var xError in ModuleErrors.SnapshotErrors)
                                                            {
                                                                if (xError.IsFatal == true)
                                                                {
                                                                    _e1 = new Exception(xError.Path + ", " + xError.ErrorCode + ", " + xError.Description + ", " + xError.ExceptionDetail);
                                                                }
                                                            }
                                                            UpdateStatus(1, System.Reflection.MethodBase.GetCurrentMethod().Name, null, Status.None, 4063, _e1);
                                                            return ReturnResult.Failure;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // Simulation traces the old-name directory as
                                                        // removed.
                                                        xConsistency.ConsEntries.Add(
                                                        new XMLConsistencyEntry(ConsistencyTrace.RemovedDirFromLatest, NameFolderOld, "",
                                                        new List<string>(), PreviousSnapshotTime));
                                                    }
                                                }
                                            }
                                            else if (!Simulate)
                                            {
                                                LOG(Verb.Low,"Directory is part of a renamed folder... deleting");
                                                // As for a deleted directory inside a renamed one,
                                                // the old name is removed without history.
                                                WhCopyUtilities.Win32DeleteDirectory(NameFolderOld);
                                                if (MetaDataChanges.ContainsKey(WhCopyUtilities.AddFinalSlashToPath(NameFolderOld)))
                                                    MetaDataChanges.Remove(WhCopyUtilities.AddFinalSlashToPath(NameFolderOld));
                                                MetaDataChanges.Add(WhCopyUtilities.AddFinalSlashToPath(NameFolderOld), MetaDataEntry.MowFileFolder);
                                            }
                                        }
                                        else
                                        {
                                            // A deleted path that is neither in latest nor a
                                            // renamed directory needs no action.
                                            LOG(Verb.Low, "Could not get value");
                                        }

                                    }

                                    break;
                            }
                        }
                        catch (PathTooLongException)
                        {
                            // PathTooLongException gets its own error number. Unlike the two
                            // handlers below, it neither resets TookCheckYet nor logs a stack
                            // trace.
                            LOG(Verb.High, entry.Key + " - Error 534: Path Too Long: " + NewLatestDestMain);
                            // While a move was running, the error is recorded as non-fatal on
                            // NewLatestDestMain. Otherwise it is fatal on the source key. The same
                            // rule applies in the two handlers below.
                            ModuleErrors.AddSS(!BlockMoveResponse, BlockMoveResponse ? NewLatestDestMain : entry.Key, WritingFile, 534, "", "", false);
                        }
                        catch (UnauthorizedAccessException ex)
                        {
                            // The log records the entry's type, old name and size alongside the
                            // destination, then the exception's message and stack trace.
                            LOG(Verb.High, "Error 535: Access Denied Exception: " + entry.Key + ", " + entry.Value.Type + ", " + entry.Value.OldName + ", " + entry.Value.Size.ToString() + ", NEWLATESTDEST: " + NewLatestDestMain);
                            LOG(Verb.High, ex.Message + ", " + ex.StackTrace);
                            // TookCheckYet is reset after an access or general failure. The loop
                            // then carries on with the next entry.
                            TookCheckYet = false;
                            ModuleErrors.AddSS(!BlockMoveResponse, BlockMoveResponse ? NewLatestDestMain : entry.Key, WritingFile, 535, "", ex.Message, false);
                        }
                        catch (Exception ex)
                        {
                            LOG(Verb.High, "Error 536: " + entry.Key + ", " + entry.Value.Type + ", " + entry.Value.OldName + ", " + entry.Value.Size.ToString() + ", NEWLATESTDEST: " + NewLatestDestMain);
                            LOG(Verb.High, ex.Message + ", " + ex.StackTrace);
                            // Same reset and recording as the access-denied handler, under a
                            // general error number.
                            TookCheckYet = false;
                            ModuleErrors.AddSS(!BlockMoveResponse, BlockMoveResponse ? NewLatestDestMain : entry.Key, WritingFile, 536, "", ex.Message, false);
                        }
                    }
                }
                // The merge runs after the loop, once the enumeration has finished, so changing
                // SortedChangeList no longer throws. Entries merged here are not visited by this
                // call's loop.
                LOG(Verb.Low, "Adding entries to add");
                // Add the new items that we added earlier (this allows for directory creation to take place before copying to it)
                foreach (var xItem in SortedChangeListAddLater)
                {
                    try
                    {
                        // SortedDictionary.Add throws on a key already present. The empty catch
                        // leaves the existing entry in place and moves on to the next one.
                        SortedChangeList.Add(xItem.Key, xItem.Value);
                    }
                    catch
                    {

                    }
                }

                // Now move changes to history with timestamps
                if (!Simulate)
                {
                    // History moves run last, after all of latest has been updated, so a failure
                    // here leaves latest updated and only some versions moved to history.
                    UpdateStatus(2, System.Reflection.MethodBase.GetCurrentMethod().Name, null, Status.SnapshotMetaData, 514, null);

                    // Every timestamped version gathered in ChangesMade is moved to history here,
                    // passing true as the directory moves do.
                    if (MoveFilesToHistory(ChangesMade, PurePathToLatest, PurePathToHistory, true, ModuleErrors) == ReturnResult.Failure)
                    {
                        // Find a fatal path.
                        Exception _e1 = null;
                        foreach (var xError in ModuleErrors.SnapshotErrors)
                        {
                            if (xError.IsFatal == true)
                            {
                                _e1 = new Exception(xError.Path + ", " + xError.ErrorCode + ", " + xError.Description + ", " + xError.ExceptionDetail);
                            }
                        }
                        // A failure here comes after latest has been fully updated, yet the run is
                        // still reported as Failure.
                        UpdateStatus(1, System.Reflection.MethodBase.GetCurrentMethod().Name, null, Status.None, 4065, _e1);
                        return ReturnResult.Failure;
                    }
                }

                // Success is returned even if per-entry errors were recorded in ModuleErrors, so
                // callers must look there for them.
                return ReturnResult.Success;
            }
            catch (Exception ex)
            {
                // Reached only by exceptions outside the per-entry handlers. The message and stack
                // trace are logged before the status update.
                LOG(Verb.High, "EXCEPTION: Error 63: " + ex.Message + ", " + ex.StackTrace);
                UpdateStatus(1, System.Reflection.MethodBase.GetCurrentMethod().Name, null, Status.None, 4004, ex);
                return ReturnResult.Failure;
            }
        }
    }
}
