/*
 * Turns folder renames seen by the file system watchers into lines of the module's change log, and
 * later reads that log back into a sorted per-path change list for the next backup pass.
 * RenameFSW_Renamed rewrites the matching include and exclude paths and appends a Renamed line,
 * writing either to the main log or, while RotateLogFile is swapping files, to a temp log.
 * FileWriteLock and WriteToTemp are the shared state that keeps those writers apart from the
 * rotation. RotateLogFile snapshots the main log into ClosedFileName and merges the temp log back
 * into the main log. CheckRenames scans a copy of the main log for folder renames that overlap.
 * InsertIntoList parses ClosedFileName, so it needs RotateLogFile to have produced it first, and
 * uses ChangedCreated to build SortedChangeList, TotalSize and LogEntries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Collections;
using System.Reflection;
using System.Configuration;
using System.Configuration.Install;
using System.Reflection.Emit;
using System.Resources;
using System.Security.Principal;
using System.Security.Cryptography;
using System.Security.Permissions;
using System.Diagnostics;
using Wormhole.Common;
using ReturnResult = Wormhole.Common.Definitions.ReturnResult;
using OBModuleStatus = Wormhole.Common.Definitions.Status;

namespace Wormhole.ServiceEngine
{
    public partial class ModuleManager
    {
        #region Private Functions


        /// <summary>
        /// Handles a rename event from a watcher, and only for folders. A folder that is, or lies
        /// above, the first matching include rewrites that include and any watcher rooted at it.
        /// Every exclude that contains the old path is rewritten as well. If anything matched, one
        /// Renamed line is logged and the rename is recorded in TopLevelRenames. Errors while
        /// matching are swallowed, so a partial update is still logged.
        /// </summary>
        private void RenameFSW_Renamed(object sender, RenamedEventArgs e)
        {
            #region Renamed

            // Set when any include or exclude matched; nothing is logged unless it is true.
            bool FoundPath = false;
            // Goes up by one for each include visited, so after the loop it holds the index of the
            // matched include, or Count - 1 when none matched. With includes [A, B, C] and a
            // rename above B it ends at 1. If only an exclude matched, it stays at 2. The final
            // value is stored as PendingRename.
            int RenameInt = -1;
            // Catch any errors
            try
            {
                // Only bother doing this if this thing is a folder
                if (WhCopyUtilities.DirectoryExists(e.FullPath))
                {
                    // Go through each include
                    foreach (XMLInclude Include in InternalModule.IncludeList)
                    {
                        RenameInt++;

                        // Matches when the include path contains the old folder path anywhere,
                        // ignoring case. This covers renaming the include folder itself or any
                        // folder above it. Only the first matching include is updated because of
                        // the break below.
                        if (Include.Path.IndexOf(e.OldFullPath, StringComparison.OrdinalIgnoreCase) > -1)
                        {
                            LOG(Verb.High, "RENAMED INCLUDE: " + e.OldFullPath + " to " + e.FullPath);
                            LOG(Verb.High, "OLD INCLUDE: " + Include.Path);
                            // Watchers are compared with the include path before that path is
                            // rewritten below. This step must stay ahead of the include update, or
                            // no watcher would match.
                            foreach (FileSystemWatcher Watcher in WormWatcherList)
                            {
                                // The comparison is exact, so only watchers rooted exactly at the
                                // include are moved.
                                if (Watcher.Path == Include.Path)
                                {
                                    Watcher.Path = Watcher.Path.Replace(e.OldFullPath, e.FullPath);
                                }
                            }
                            // Example: include C:\Data\A\Docs with a rename from C:\Data\A to
                            // C:\Data\B becomes C:\Data\B\Docs.
                            Include.Path = Include.Path.Replace(e.OldFullPath, e.FullPath);
                            LOG(Verb.High, "NEW INCLUDE: " + Include.Path);
                            FoundPath = true;
                            break;
                        }
                    }
                    // Unlike includes, every exclude that contains the old path is rewritten, not
                    // just the first one.
                    foreach (XMLExclude Exclude in InternalModule.ExcludeList)
                    {
                        if (Exclude.Path != "")
                        {
                            if (Exclude.Path.IndexOf(e.OldFullPath, StringComparison.OrdinalIgnoreCase) > -1)
                            {
                                LOG(Verb.High, "RENAMED EXCLUDE: " + e.OldFullPath + " to " + e.FullPath);
                                LOG(Verb.High, "OLD EXCLUDE: " + Exclude.Path);
                                Exclude.Path = Exclude.Path.Replace(e.OldFullPath, e.FullPath);
                                LOG(Verb.High, "NEW EXCLUDE: " + Exclude.Path);
                                FoundPath = true;
                                // RenameInt can still be -1 here only when the include list is
                                // empty. It is raised to 0 so that PendingRename is never left at
                                // -1 after a match.
                                if (RenameInt == -1) { RenameInt = 0; }
                            }
                        }
                    }
                }
            }
            catch { }

            // Whop it in the log file
            if (FoundPath)
            {
                // Both paths are forced to end in a backslash. The parsers in CheckRenames and
                // InsertIntoList use that trailing backslash to tell folder renames from file
                // renames.
                try
                {
                    // Save what we got here..
                    string NewLogEntry = e.FullPath + (e.FullPath.EndsWith("\\") ? "" : "\\");
                    string OldLogEntry = e.OldFullPath + (e.OldFullPath.EndsWith("\\") ? "" : "\\");
                    // The line format is Type>OldPath>NewPath>timestamp. A rename of C:\Data\A to
                    // C:\Data\B gives "Renamed>C:\Data\A\>C:\Data\B\>" followed by the current
                    // time.
                    string StringToAdd = "Renamed" + ">" + OldLogEntry + ">"
                        + NewLogEntry + ">" + System.DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss");
                    StringToAdd = StringToAdd + "\r\n";

                    // Write to relevant file
                    if (WriteToTemp == false)
                    {
                        // Writes to the main log take FileWriteLock. RotateLogFile takes the same
                        // lock to flip WriteToTemp and to merge the temp log, so these writes
                        // never interleave with either step.
                        lock (FileWriteLock)
                        {
                            ModuleLogFile.FileWrite(StringToAdd, true);
                        }
                    }
                    else
                    {
                        // While RotateLogFile has WriteToTemp switched on, lines go to the temp
                        // log without the lock. RotateLogFile later copies them back into the main
                        // log.
                        TempLogFile.FileWrite(StringToAdd, true);
                    }
                    // Counts the lines written since RotateLogFile last reset the count to zero.
                    ChangeCount++;

                    // Prevent the main cleanup thread being run so often
                    DoNotRunCleanup = true;

                    // Remember the rename integer that we gathered so the last count to process is not lost
                    LOG(Verb.Low, "Setting Pending Rename to " + RenameInt.ToString());
                    // A later rename overwrites this value, so only the most recent include index
                    // is kept.
                    PendingRename = RenameInt;

                    // Both branches store the same old-to-new mapping, each first removing any
                    // earlier mapping for that old path. The only difference is that TookCheckYet
                    // is cleared when TreeViewOperations holds entries.
                    if ((TreeViewOperations != null) && (TreeViewOperations.Count > 0))
                    {
                        LOG(Verb.Low, "Set TookCheckYet to false");

                        TookCheckYet = false;

                        TopLevelRenames.Remove(OldLogEntry);
                        TopLevelRenames.Add(OldLogEntry, NewLogEntry);
                    }
                    else
                    {
                        if (!TookCheckYet)
                        {
                            LOG(Verb.High, "Adding to TopLevelRenames");
                            TopLevelRenames.Remove(OldLogEntry);
                            TopLevelRenames.Add(OldLogEntry, NewLogEntry);
                        }
                        else
                        {
                            LOG(Verb.High, "Adding to TopLevelRenames");
                            TopLevelRenames.Remove(OldLogEntry);
                            TopLevelRenames.Add(OldLogEntry, NewLogEntry);
                        }
                    }
                }
                catch (Exception Excep)
                {
                    // A failure while writing the log line clears TookCheckYet and raises error
                    // 7012 with the exception attached.
                    LOG(Verb.High, "EXCEPTION: " + Excep.Message + ", " + Excep.StackTrace);
                    TookCheckYet = false;
                    OnStatusChangedEventArgs OSCE = new OnStatusChangedEventArgs(
                        StatusType.Error,
                        InternalModule.ModuleName,
                        MethodBase.GetCurrentMethod().Name,
                        null,
                        true,
                            7012,
                        Excep);
                    RaiseStatusChanged(this, OSCE);
                }
            }

            #endregion

        }


        /// <summary>
        /// Handles a watcher error. A buffer overflow means events were lost and is reported as
        /// warning 7011; any other error is warning 7010. In both cases TookCheckYet is cleared
        /// afterwards.
        /// </summary>
        private void RenameFSW_Error(object sender, ErrorEventArgs e)
        {
            // This means we need to do a complete back up of this module and search the complete directory structure...
            if (e.GetException().GetType() == typeof(InternalBufferOverflowException))
            {
                OnStatusChangedEventArgs OSCE = new OnStatusChangedEventArgs(
                    StatusType.Warning,
                    InternalModule.ModuleName,
                    MethodBase.GetCurrentMethod().Name,
                    null,
                    true,
                        7011,
                    null);
                RaiseStatusChanged(this, OSCE);
            }
            else
            {
                OnStatusChangedEventArgs OSCE = new OnStatusChangedEventArgs(
                    StatusType.Warning,
                    InternalModule.ModuleName,
                    MethodBase.GetCurrentMethod().Name,
                    null,
                    true,
                        7010,
                    null);
                RaiseStatusChanged(this, OSCE);
            }

            TookCheckYet = false;
        }

        /// <summary>
        /// Called the first time when it opens to rotate that file over
        /// and then after that on OnInterval when you want to check the log file and continue
        /// </summary>
        public bool RotateLogFile()
        {
            // Returns false only when ClosedFileName exists after the copy and the main log was
            // reopened. Every early exit, the exception path and the case where the closed copy is
            // missing return true.
            try
            {
                // Put the forked main file into the 'LogFile' file
                TempLogFile = new WhLogFile();
                // The temp log lives in the master folder as <ModuleName>_temp.dat.
                TempLogFile.FileName = XMLMasterFile.GetMasterPath() + "\\" + InternalModule.ModuleName + "_temp.dat";
                // FileOpen returning true is treated as a failure, both here and in the reopen
                // attempts below. Here the method gives up with warning 4000 before touching the
                // main log.
                if (TempLogFile.FileOpen(true, FileAccess.ReadWrite, FileShare.Read) == true)
                {
                    // We can't open the temp file...
                    UpdateStatus(StatusType.Warning, System.Reflection.MethodBase.GetCurrentMethod().Name,
                        null, OBModuleStatus.Unknown, 4000, null);
                    return true;
                }

                OldPath = "";

                // Wait for the other threads to finish this write, then send new entries to the temp file
                lock (this.FileWriteLock)
                {
                    // The flip happens under FileWriteLock, so a rename handler already writing to
                    // the main log finishes first. From here on, new lines go to the temp log.
                    // ChangeCount restarts with the new log.
                    WriteToTemp = true;
                    ChangeCount = 0;
                }

                // The short pause gives a writer that read WriteToTemp just before the flip time
                // to finish before the main log is closed.
                Thread.Sleep(10);
                // The main log is closed so that File.Copy reads a stable snapshot into
                // ClosedFileName, which InsertIntoList later parses.
                ModuleLogFile.FileClose();

                // Create a separate closed file to allow us to do analysis and still write new entries
                // into the main log file at the same time
                File.Copy(ModuleLogFile.FileName, ClosedFileName, true);

                // Set only on the branch where the closed copy exists; it is what makes the method
                // return false.
                bool CopyFileSizeMismatch = false;
                // If the copy is missing, the main log is reopened and the merge still runs, but
                // with warning 4001 and a true result. If even that reopen fails, the watchers
                // stop, the module goes to Warning, 4006 is reported and nothing is merged.
                if (File.Exists(ClosedFileName) == false)
                {
                    if (ModuleLogFile.FileOpen(false, FileAccess.ReadWrite, FileShare.Read) == true)
                    {
                        WormWatcherStop();
                        ModuleStatus = OBModuleStatus.Warning;
                        // Switch back to main
                        WriteToTemp = false;

                        UpdateStatus(StatusType.Warning, System.Reflection.MethodBase.GetCurrentMethod().Name,
                            null, OBModuleStatus.Unknown, 4006, null);
                        return true;
                    }
                    UpdateStatus(StatusType.Warning, System.Reflection.MethodBase.GetCurrentMethod().Name,
                        null, OBModuleStatus.Unknown, 4001, null);
                }
                else
                {
                    CopyFileSizeMismatch = true;

                    // Reopens the main log, retrying twice with 2-second waits; the last attempt
                    // also lets other writers share the file. If all three attempts fail, the
                    // watchers stop, the module goes to Warning, 4007 is raised and the temp log
                    // is not merged.
                    Thread.Sleep(100);

                    // Try to re-open the main file
                    if (ModuleLogFile.FileOpen(true, FileAccess.ReadWrite, FileShare.Read) == true)
                    {
                        Thread.Sleep(2000);
                        if (ModuleLogFile.FileOpen(true, FileAccess.ReadWrite, FileShare.Read) == true)
                        {
                            Thread.Sleep(2000);
                            if (ModuleLogFile.FileOpen(true, FileAccess.ReadWrite, FileShare.ReadWrite) == true)
                            {
                                WormWatcherStop();
                                ModuleStatus = OBModuleStatus.Warning;
                                // Switch back to main
                                WriteToTemp = false;

                                UpdateStatus(StatusType.Warning, System.Reflection.MethodBase.GetCurrentMethod().Name,
                                    null, OBModuleStatus.Unknown, 4007, null);
                                return true;
                            }
                        }
                    }
                }

                // We had to wait for the FSWs to finish writing to our LogFile
                Thread.Sleep(10);
                // Switch back to main
                WriteToTemp = false;
                // We had to wait for the FSWs to finish writing to our LogFile
                Thread.Sleep(10);

                // Put temp file contents back into main log file

                int SizeToRead = 4096;
                // The loop below reads the temp log in 4096-byte blocks and continues only while a
                // read fills the whole block. With 9000 bytes queued it copies 4096, 4096, then
                // 808 and stops. With exactly 8192 bytes, the third read returns 0 and nothing
                // more is written.
                byte[] BufferContents = new byte[4096];

                // Rewinds the temp log so that everything written to it during the swap is read
                // back.
                TempLogFile.FileSeek(SeekOrigin.Begin);
                TempLogFile.FlushFile();
                // Wait for the other threads to finish this write
                lock (this.FileWriteLock)
                {
                    // The merge runs under FileWriteLock because rename handlers now write to the
                    // main log again. Holding the lock keeps them from splicing lines into the
                    // middle of the copied blocks.
                    while (SizeToRead >= 4096)
                    {
                        TempLogFile.FileRead(out BufferContents, ref SizeToRead);
                        if (SizeToRead > 0)
                        {
                            ModuleLogFile.FileWrite(BufferContents, SizeToRead);
                        }
                    }
                }

                // Flush this to disk..
                ModuleLogFile.FlushFile();

                // Return bool for check if it could not swap it back over...
                if (CopyFileSizeMismatch == true)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
            catch (Exception e)
            {
                // Any exception reports 4002 and still returns true. The finally block then closes
                // and deletes the temp log.
                UpdateStatus(StatusType.Warning, System.Reflection.MethodBase.GetCurrentMethod().Name,
                        null, OBModuleStatus.Unknown, 4002, e);
                return true;
            }
            finally
            {
                try
                {
                    // The temp log is closed and deleted on every exit, including the early
                    // returns. On the 4006 and 4007 exits its lines are therefore discarded
                    // without being merged.
                    TempLogFile.FileClose();
                    File.Delete(TempLogFile.FileName);
                }
                catch (Exception Excep)
                {
                    LOG(Verb.High, "CANNOT DELETE TEMP LOG FILE: " + Excep.Message + ", " + Excep.StackTrace);
                }
            }
        }
        /// <summary>
        /// Feeds each remembered skipped file back through WormWatcher_GeneralChange with its
        /// stored modification time and original event. Returns true if an exception reaches the
        /// catch, false otherwise. The list itself is not cleared here.
        /// </summary>
        public bool ReaddSkippedFiles()
        {
            try
            {
                if (SkippedFiles.Count == 0)
                {
                    LOG(Verb.Low, "No skipped files");
                }
                foreach (SkippedFile SF in SkippedFiles)
                {
                    LOG(Verb.Low, "Re-adding skipped file " + SF.FSEvent.FullPath);
                    WormWatcher_GeneralChange(SF.LastModTime, SF.FSEvent);
                }
            }
            catch
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Folds one parsed log entry into SortedChangeList, keeping one entry per path with the
        /// latest type, and records the path and time in ToAddToLogLater and TempEntries. A path
        /// without a trailing backslash is treated as a file if it exists on disk, otherwise as a
        /// folder or vanished item with size 0. A path with a trailing backslash is handled only
        /// for Deleted and Created; any other type leaves all collections untouched.
        /// </summary>
        private void ChangedCreated(string ReadLine, string Type, DateTime _DateTime, 
            ref long TotalSize, bool AddTotalSize, ref Dictionary<string, DateTime> ToAddToLogLater)
        {
            if (ReadLine.EndsWith("\\") == false)
            {
                // Check if file exists, otherwise it's a folder.
                if (WhCopyUtilities.FileExists(ReadLine))
                {
                    // For an existing file, the size stored is its current size on disk, not its
                    // size at the time it was logged.
                    LOG(Verb.Low, "File Exists: " + ReadLine);
                    // Sorted Dictionary
                    long FileSize = WhCopyUtilities.Win32GetFileSize(ReadLine);
                    // The entry is replaced rather than added, so a later entry for the same path
                    // overrides an earlier one.
                    if (SortedChangeList.ContainsKey(ReadLine))
                    {
                        SortedChangeList.Remove(ReadLine);
                    }
                    SortedChangeList.Add(ReadLine, new ListEntry(Type, FileSize, ""));
                    // A file's size counts toward TotalSize only the first time its path is seen
                    // in this pass: a 500-byte file changed three times adds 500 once. Callers
                    // that retry after an ArgumentException pass AddTotalSize false so the size is
                    // not counted again.
                    if (ToAddToLogLater.ContainsKey(ReadLine))
                    {
                        ToAddToLogLater.Remove(ReadLine);
                    }
                    else if (AddTotalSize == true)
                    {
                        TotalSize = TotalSize + FileSize;
                    }
                    // Write to temporary log so we can rollback if it is freaking out...
                    ToAddToLogLater.Add(ReadLine, _DateTime);
                    // Each processed entry is also appended to TempEntries. InsertIntoList checks
                    // the last TempEntries entry for a just-created folder when a folder rename
                    // arrives.
                    TempEntries.AddLogEntry(Type, ReadLine, "", 0, _DateTime);
                }
                else // Folder / Directory
                {
                    // A path that is not an existing file and is being deleted may be a folder.
                    // Every tracked key containing that path plus a backslash is dropped, except a
                    // Renamed entry for the folder itself. Deleting C:\Data\A removes
                    // C:\Data\A\x.txt and C:\Data\A\Sub\.
                    if (Type == "Deleted")
                    {
                        string TrailSlashReadLine = ReadLine + "\\";
                        // Remove all entries below this path, except a rename of the folder itself
                        List<string> AddToTempEntries = new List<string>();
                        // Keys are collected first and removed after the loop, because a
                        // SortedDictionary cannot be modified while it is being enumerated.
                        foreach (KeyValuePair<string, ListEntry> kv in SortedChangeList)
                        {
                            if (kv.Key.Contains(TrailSlashReadLine))
                            {
                                if (!((kv.Key == TrailSlashReadLine) && (kv.Value.Type == "Renamed")))
                                {
                                    AddToTempEntries.Add(kv.Key);
                                }
                            }
                        }
                        foreach (string s in AddToTempEntries)
                        {
                            SortedChangeList.Remove(s);
                        }
                    }

                    // Sorted Dictionary
                    if (SortedChangeList.ContainsKey(ReadLine))
                    {
                        // A change on something already deleted is ignored
                        ListEntry ExistingEntry;
                        // A Changed entry for a path already marked Deleted is dropped. The delete
                        // stays in place and ToAddToLogLater is left untouched.
                        if (SortedChangeList.TryGetValue(ReadLine, out ExistingEntry)
                            && ExistingEntry.Type == "Deleted" && Type == "Changed")
                        {
                            return;
                        }
                        SortedChangeList.Remove(ReadLine);
                    }
                    // Folders and missing paths carry size 0 and never add to TotalSize.
                    SortedChangeList.Add(ReadLine, new ListEntry(Type, 0, ""));
                    if (ToAddToLogLater.ContainsKey(ReadLine))
                    {
                        ToAddToLogLater.Remove(ReadLine);
                    }
                    ToAddToLogLater.Add(ReadLine, _DateTime);

                    // Write to temporary log so we can rollback if it is freaking out...
                    TempEntries.AddLogEntry(Type, ReadLine, "", 0, _DateTime);
                }
            }
            else
            {
                string ProcessedReadLine;
                // Folder delete: the same pruning as above, matching on the path with its
                // backslash. The delete itself is then stored without the trailing backslash, so
                // C:\Data\A\ becomes the key C:\Data\A.
                if (Type == "Deleted")
                {
                    // Remove all entries below this path, except a rename of the folder itself
                    List<string> AddToTempEntries = new List<string>();
                    foreach (KeyValuePair<string, ListEntry> kv in SortedChangeList)
                    {
                        if (kv.Key.Contains(ReadLine))
                        {
                            if (!((kv.Key == ReadLine) && (kv.Value.Type == "Renamed")))
                            {
                                AddToTempEntries.Add(kv.Key);
                            }
                        }
                    }
                    foreach (string s in AddToTempEntries)
                    {
                        SortedChangeList.Remove(s);
                    }

                    // The processing detail - remove the final backslash for dir
                    ProcessedReadLine = WhCopyUtilities.RemoveFinalSlashFromPath(ReadLine);
                    // Sorted Dictionary
                    SortedChangeList.Remove(ProcessedReadLine);
                    // The key was removed just above, so this Add cannot collide with an earlier
                    // entry.
                    SortedChangeList.Add(ProcessedReadLine, new ListEntry(Type, 0, ""));
                    if (ToAddToLogLater.ContainsKey(ProcessedReadLine))
                    {
                        ToAddToLogLater.Remove(ProcessedReadLine);
                    }
                    ToAddToLogLater.Add(ProcessedReadLine, _DateTime);

                    // Write to temporary log so we can rollback if it is freaking out...
                    TempEntries.AddLogEntry(Type, ProcessedReadLine, "", 0, _DateTime);
                }
                else if (Type == "Created")
                {
                    // If a file is deleted and recreated as a folder ("test.vbs" to "test.vbs\")
                    // delete the orphaned file as it's messing up the backups.
                    ListEntry _ListEntry;
                    if (SortedChangeList.TryGetValue(WhCopyUtilities.RemoveFinalSlashFromPath(ReadLine), out _ListEntry))
                    {
                        SortedChangeList.Remove(WhCopyUtilities.RemoveFinalSlashFromPath(ReadLine));
                    }

                    if (SortedChangeList.ContainsKey(ReadLine))
                    {
                        SortedChangeList.Remove(ReadLine);
                    }
                    // The new folder is kept with its trailing backslash and size 0.
                    SortedChangeList.Add(ReadLine, new ListEntry(Type, 0, ""));
                    if (ToAddToLogLater.ContainsKey(ReadLine))
                    {
                        ToAddToLogLater.Remove(ReadLine);
                    }
                    ToAddToLogLater.Add(ReadLine, _DateTime);

                    // Write to temporary log so we can rollback if it is freaking out...
                    TempEntries.AddLogEntry(Type, ReadLine, "", 0, _DateTime);
                }
            }
        }


        /// <summary>
        /// Scans a copy of the main log to decide whether folder renames can be handled one by one.
        /// Returns Error when two folder renames share a folder, and also when the log cannot be
        /// read or a timestamp does not parse (warning 4003). Returns Success otherwise, including
        /// for an empty log. File renames and other entry types are parsed but not checked.
        /// </summary>
        public ReturnResult CheckRenames()
        {
            LOG(Verb.Low, "Check Renames...");
            // Open the file to read from. 
            TextReader tr = null;

            // Holds both the old and the new path of every folder rename seen so far. A second
            // rename touching either path ends the scan.
            List<string> RenamedFolderCoverList;

            // Read the entire file
            string ReadLine;
            string RenameOldPath;
            string PathToCopyFrom;
            string LastWriteTime;
            DateTime Time;
            try
            {
                // Seeing weird exceptions here at times where the file
                // we are trying to access is being used by another process
                // even though the sharing locks allow us to do so
                lock (this.FileWriteLock)
                {
                    // Work on a copy of the log file
                    File.Copy(ModuleLogFile.FileName, ModuleLogFile.FileName + ".tempfile", true);
                }

                // Reading the copy lets rename handlers keep appending to the real log in the
                // meantime. The copy is deleted in the finally block.
                tr = new StreamReader(ModuleLogFile.FileName + ".tempfile");
                // Pass a list of the folders that we are renaming all the way back to the top level
                RenamedFolderCoverList = new List<string>();

                try
                {
                    ReadLine = tr.ReadLine();
                    // Only the first line is tested for being empty: a blank first line returns
                    // Success without reading any further.
                    if ((ReadLine == null) || (ReadLine == ""))
                    {
                        LOG(Verb.Low, "No changes found (1)");
                        return ReturnResult.Success;
                    }
                }
                catch
                {
                    LOG(Verb.Low, "No changes found (2)");
                    return ReturnResult.Success;
                }

                // Lines look like Type>Path>yyyy-MM-dd HH-mm-ss, or
                // Renamed>OldPath>NewPath>timestamp. Each field is cut from the front of ReadLine
                // up to the next '>'.
                do
                {
                    if (ReadLine.IndexOf('>') >= 0)
                    {
                        // The change type is everything before the first '>'. Lines without '>' or
                        // with an empty type are skipped.
                        string GetFileChangeType = ReadLine.Substring(0, ReadLine.IndexOf('>'));
                        if ((GetFileChangeType != null) && (GetFileChangeType != ""))
                        {
                            // Remove FileChange Type text up to and include ">"
                            ReadLine = ReadLine.Remove(0, ReadLine.IndexOf('>') + 1);

                            if (GetFileChangeType == "Renamed")
                            {
                                if (ReadLine.IndexOf('>') == -1)
                                {
                                    // A continue in a do-while still runs the loop condition, so a
                                    // truncated Renamed line is skipped and the next line is read.
                                    continue;
                                }
                                RenameOldPath = ReadLine.Substring(0, ReadLine.IndexOf('>'));
                                // Remove Rename Path up to and include ">"
                                ReadLine = ReadLine.Remove(0, ReadLine.IndexOf('>') + 1);
                            }
                            else
                            {
                                RenameOldPath = "";
                            }

                            if (ReadLine.IndexOf('>') != -1)
                            {
                                // Get the path
                                LastWriteTime = ReadLine.Substring(0, ReadLine.IndexOf('>'));

                                // Remove the path from the rest of the ReadLine contents
                                ReadLine = ReadLine.Remove(0, ReadLine.IndexOf('>') + 1);

                                // remove \r is here
                                if (ReadLine.EndsWith("\n"))
                                {
                                    ReadLine = ReadLine.Substring(0, ReadLine.Length - 2);
                                }

                                if (ReadLine.EndsWith("\r"))
                                {
                                    ReadLine = ReadLine.Substring(0, ReadLine.Length - 2);
                                }

                                // Every line's timestamp is parsed, even though only renames are
                                // checked. One malformed timestamp anywhere makes the whole check
                                // return Error through the catch.
                                Time = DateTime.ParseExact(ReadLine, "yyyy-MM-dd HH-mm-ss", null);

                                // PathToCopyFrom is the changed path; for a rename it is the new
                                // path, and RenameOldPath is the old one.
                                PathToCopyFrom = LastWriteTime;
                                if (GetFileChangeType == "Renamed")
                                {
                                    // Example: Renamed>C:\A\>C:\B\ followed by Renamed>C:\B\>C:\C\
                                    // returns Error, because the first line already recorded
                                    // C:\B\.
                                    if (PathToCopyFrom.EndsWith("\\"))
                                    {
                                        // PathToCopyFrom is folder, RenameOldPath is old folder
                                        if ((RenamedFolderCoverList.Contains(PathToCopyFrom))
                                            || (RenamedFolderCoverList.Contains(RenameOldPath)))
                                        {
                                            // If there are more than 1 changes for this folder, we need to return an error to stop
                                            // processing the renames using the whole remove / add paradigm
                                            return ReturnResult.Error;
                                        }
                                        else
                                        {
                                            RenamedFolderCoverList.Add(PathToCopyFrom);
                                            RenamedFolderCoverList.Add(RenameOldPath);
                                        }
                                    }
                                }
                            }
                        }
                    }
                } while ((ReadLine = tr.ReadLine()) != null);

                // If we got here, then there was just a simple rename
                return ReturnResult.Success;
            }
            catch (Exception e)
            {
                // Read, copy or parse failures report warning 4003 and return Error.
                UpdateStatus(StatusType.Warning, System.Reflection.MethodBase.GetCurrentMethod().Name,
                        null, OBModuleStatus.Unknown, 4003, e);
                return ReturnResult.Error;
            }
            finally
            {
                // Cleanup errors are swallowed so they cannot replace the result already chosen.
                try
                {
                    // Close the input and dump the temp file...
                    if (tr != null)
                    {
                        tr.Close();
                    }

                    if (File.Exists(ModuleLogFile.FileName + ".tempfile"))
                    {
                        File.Delete(ModuleLogFile.FileName + ".tempfile");
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// Rebuilds SortedChangeList from ClosedFileName, the log snapshot RotateLogFile leaves
        /// behind, and appends the results to LogEntries. Renames are applied to paths already
        /// tracked, and other entries go through ChangedCreated. At the end, entries with unusable
        /// paths or outside every include are dropped. TotalSize returns the summed size of the
        /// files seen. Per-entry failures go into ModuleErrors with codes 538 to 541, while a
        /// failure of the whole pass reports warning 4003 and returns Error. The reader is opened
        /// before the try block, so a failure to open it propagates to the caller.
        /// </summary>
        private ReturnResult InsertIntoList(ref XMLErrors ModuleErrors, out long TotalSize)
        {
            LOG(Verb.Low, "Insert into list...");

            TotalSize = 0;

            // Open the file to read from. 
            TextReader tr = new StreamReader(ClosedFileName);

            // Create a temporary list - replace the existing change list at the end
            // Sorted List
            SortedChangeList = new SortedDictionary<string, ListEntry>();
            SortedChangeList.Clear();
            // Holds all the ListEntries to write later after we've read the log file
            // and processed it into a sorted list
            Dictionary<string, DateTime> ToAddToLogLater = new Dictionary<string, DateTime>();

            // Structure to hold temporary entries for real-time updates
            // that we need to remove if we restore the main log file
            TempEntries = new XMLLog();

            try
            {
                // Holder generics
                string ReadLine;
                // Set from each line as it is parsed: the old path for Renamed lines and empty for
                // everything else.
                string RenameOldPath = null;
                string PathToCopyFrom;
                string LastWriteTime;
                DateTime Time;
                try
                {
                    ReadLine = tr.ReadLine();
                    // As in CheckRenames, a blank first line ends the pass with Success and an
                    // empty list.
                    if ((ReadLine == null) || (ReadLine == ""))
                    {
                        LOG(Verb.Low, "No changes found (1)");
                        return ReturnResult.Success;
                    }
                }
                catch
                {
                    LOG(Verb.Low, "No changes found (2)");
                    return ReturnResult.Success;
                }

                do
                {
                    LOG(Verb.Low, "Raw Entry: " + ReadLine);
                    if (ReadLine.IndexOf('>') >= 0)
                    {
                        string GetFileChangeType = ReadLine.Substring(0, ReadLine.IndexOf('>'));
                        if ((GetFileChangeType != null) && (GetFileChangeType != ""))
                        {
                            // Remove FileChange Type text up to and include ">"
                            ReadLine = ReadLine.Remove(0, ReadLine.IndexOf('>') + 1);

                            if (GetFileChangeType == "Renamed")
                            {
                                if (ReadLine.IndexOf('>') == -1)
                                {
                                    // Skips a truncated Renamed line; the do-while condition still
                                    // reads the next line.
                                    continue;
                                }
                                RenameOldPath = ReadLine.Substring(0, ReadLine.IndexOf('>'));
                                // Remove Rename Path up to and include ">"
                                ReadLine = ReadLine.Remove(0, ReadLine.IndexOf('>') + 1);
                            }
                            else
                            {
                                RenameOldPath = "";
                            }

                            if (ReadLine.IndexOf('>') != -1)
                            {
                                // Get the path
                                LastWriteTime = ReadLine.Substring(0, ReadLine.IndexOf('>'));

                                // Remove the path from the rest of the ReadLine contents
                                ReadLine = ReadLine.Remove(0, ReadLine.IndexOf('>') + 1);

                                // remove \r is here
                                if (ReadLine.EndsWith("\n"))
                                {
                                    ReadLine = ReadLine.Substring(0, ReadLine.Length - 2);
                                }


                                if (ReadLine.EndsWith("\r"))
                                {
                                    ReadLine = ReadLine.Substring(0, ReadLine.Length - 2);
                                }

                                // A malformed timestamp throws out of the loop to the outer catch,
                                // which abandons the whole pass with warning 4003.
                                Time = DateTime.ParseExact(ReadLine, "yyyy-MM-dd HH-mm-ss", null);


                                PathToCopyFrom = LastWriteTime;
                                if (GetFileChangeType == "Renamed")
                                {
                                    // File rename: the old name becomes a Deleted entry, and the
                                    // new name is processed as a fresh Created file so its size
                                    // counts toward TotalSize. For
                                    // Renamed>C:\Data\a.txt>C:\Data\b.txt, a.txt is marked Deleted
                                    // and b.txt is Created with its current size.
                                    if (PathToCopyFrom.EndsWith("\\") == false)
                                    {
                                        // PathToCopyFrom is a file, RenameOldPath is its old name
                                        if (RenameOldPath != null)
                                        {
                                            if (SortedChangeList.ContainsKey(RenameOldPath))
                                            {
                                                SortedChangeList.Remove(RenameOldPath);
                                            }
                                            // The old name is getting removed
                                            SortedChangeList.Add(RenameOldPath, new ListEntry("Deleted", 0, ""));
                                        }

                                        try
                                        {
                                            // An ArgumentException here is retried once after the
                                            // path is dropped from SortedChangeList, without
                                            // adding the size again. A failed retry is stored as
                                            // 538, and any other exception as 539.
                                            ChangedCreated(PathToCopyFrom, "Created", Time, ref TotalSize, true, ref ToAddToLogLater);
                                        }
                                        catch (ArgumentException)
                                        {
                                            try
                                            {
                                                if (SortedChangeList.ContainsKey(PathToCopyFrom))
                                                {
                                                    SortedChangeList.Remove(PathToCopyFrom);
                                                    ChangedCreated(PathToCopyFrom, "Created", Time, 
                                                        ref TotalSize, false, ref ToAddToLogLater);
                                                }
                                            }
                                            catch (Exception Excep)
                                            {
                                                LOG(Verb.High, PathToCopyFrom + " - Error 538: " + Excep.Message + ", " + Excep.StackTrace);
                                                ModuleErrors.AddSS(true, PathToCopyFrom, PathToCopyFrom, 538, "", Excep.Message, false);
                                            }
                                        }
                                        catch (Exception Excep)
                                        {
                                            LOG(Verb.High, PathToCopyFrom + " - Error 539: " + Excep.Message + ", " + Excep.StackTrace);
                                            ModuleErrors.AddSS(true, PathToCopyFrom, PathToCopyFrom, 539, "", Excep.Message, false);
                                        }

                                        // The rename itself is logged even if processing the new
                                        // name failed.
                                        LogEntries.AddLogEntry("Renamed", PathToCopyFrom, RenameOldPath, 0, Time);
                                    }
                                    else
                                    {
                                        // FoundInSorted becomes true when the renamed folder
                                        // itself was already tracked. FoundInLogTempEntries starts
                                        // true and is cleared when the last entry in LogEntries or
                                        // TempEntries is a Created for the old path, meaning the
                                        // folder was created just before this rename.
                                        bool FoundInSorted = false;
                                        bool FoundInLogTempEntries = true;

                                        // A folder that was only just created is not renamed recursively
                                        if (LogEntries.LogEntries.Count > 0
                                            && LogEntries.LogEntries[LogEntries.LogEntries.Count - 1].ChangeType == "Created"
                                            && LogEntries.LogEntries[LogEntries.LogEntries.Count - 1].FileName == RenameOldPath)
                                        {
                                            FoundInLogTempEntries = false;
                                        }
                                        if (TempEntries.LogEntries.Count > 0
                                            && TempEntries.LogEntries[TempEntries.LogEntries.Count - 1].ChangeType == "Created"
                                            && TempEntries.LogEntries[TempEntries.LogEntries.Count - 1].FileName == RenameOldPath)
                                        {
                                            FoundInLogTempEntries = false;
                                        }

                                        // Each tracked key containing the old folder path is moved
                                        // under the new path, except a Deleted entry for the old
                                        // folder without its backslash. With old C:\Data\A\ and
                                        // new C:\Data\B\, the key C:\Data\A\f.txt becomes
                                        // C:\Data\B\f.txt. A key equal to C:\Data\A\ becomes
                                        // C:\Data\B\ and sets FoundInSorted.
                                        if (FoundInLogTempEntries)
                                        {
                                            // Recursively rename all items matching rename contents
                                            SortedList<string, List<string>> TempRenameSLChi = new SortedList<string, List<string>>();
                                            // Matches are gathered into TempRenameSLChi first,
                                            // because SortedChangeList is rewritten in the second
                                            // loop and cannot change while being enumerated.
                                            foreach (KeyValuePair<string, ListEntry> KeyAndValue in SortedChangeList)
                                            {
                                                if (KeyAndValue.Key.Contains(RenameOldPath))
                                                {
                                                    if (KeyAndValue.Key == WhCopyUtilities.RemoveFinalSlashFromPath(RenameOldPath)
                                                        && KeyAndValue.Value.Type == "Deleted")
                                                    {
                                                        // As we have BOTH a delete and rename entry for this object, just ignore it..
                                                    }
                                                    else
                                                    {
                                                        List<string> StringList = new List<string>();
                                                        StringList.Add(PathToCopyFrom);
                                                        StringList.Add(RenameOldPath);
                                                        // Each match records the new and the old folder
                                                        // path, used below as a Replace of old with new on
                                                        // the key.
                                                        TempRenameSLChi.Add(KeyAndValue.Key, StringList);
                                                    }
                                                }
                                            }

                                            foreach (KeyValuePair<string, List<string>> PairParts in TempRenameSLChi)
                                            {
                                                ListEntry _Info;
                                                // The key is looked up again, since it may already
                                                // have been removed.
                                                if (SortedChangeList.TryGetValue(PairParts.Key, out _Info))
                                                {
                                                    List<string> StringList = PairParts.Value;

                                                    string NewKeyPartA = PairParts.Key.Replace(StringList[1], StringList[0]);
                                                    // Child entries also have any old path in OldName
                                                    // rewritten. The folder's own entry keeps its type
                                                    // and OldName.
                                                    if (RenameOldPath != PairParts.Key)
                                                    {
                                                        _Info.OldName = _Info.OldName.Replace(StringList[1], StringList[0]);
                                                    }
                                                    else
                                                    {
                                                        FoundInSorted = true;
                                                    }

                                                    SortedChangeList.Remove(PairParts.Key);
                                                    // Any entry already at the new path is overwritten
                                                    // by the moved one.
                                                    SortedChangeList.Remove(NewKeyPartA);
                                                    SortedChangeList.Add(NewKeyPartA, _Info);

                                                    DateTime RenamedTime;
                                                    // The pending log time moves with the key, so the
                                                    // final ToAddToLogLater pass finds it under the new
                                                    // path.
                                                    if (ToAddToLogLater.TryGetValue(PairParts.Key, out RenamedTime))
                                                    {
                                                        ToAddToLogLater.Remove(PairParts.Key);
                                                        ToAddToLogLater.Remove(NewKeyPartA);
                                                        ToAddToLogLater.Add(NewKeyPartA, RenamedTime);
                                                    }
                                                }
                                            }
                                        }

                                        // If the folder itself was not tracked, a Renamed entry
                                        // for the new path is added and logged, and the line is
                                        // finished. The continue skips the log call at the end.
                                        if (FoundInSorted == false)
                                        {
                                            try
                                            {
                                                if (RenameOldPath != null)
                                                {
                                                    SortedChangeList.Add(PathToCopyFrom, new ListEntry("Renamed", 0, RenameOldPath));
                                                    LogEntries.AddLogEntry("Renamed", PathToCopyFrom, RenameOldPath, 0, Time);
                                                }
                                                continue;
                                            }
                                            catch (ArgumentException)
                                            {
                                                try
                                                {
                                                    ListEntry _LE;
                                                    // The Add failed because the new path is already
                                                    // tracked. If that entry's type is not "Rename", it
                                                    // is replaced by the Renamed entry. When a Deleted
                                                    // entry also exists for the new path without its
                                                    // backslash, that entry and the one under the
                                                    // existing entry's OldName are removed, and a
                                                    // Deleted entry is stored for that OldName without
                                                    // its backslash.
                                                    if (SortedChangeList.TryGetValue(PathToCopyFrom, out _LE)
                                                        && _LE.Type != "Rename")
                                                    {
                                                        ListEntry _LE2;
                                                        if (SortedChangeList.TryGetValue(WhCopyUtilities.RemoveFinalSlashFromPath(PathToCopyFrom),
                                                            out _LE2)
                                                            && _LE2.Type == "Deleted")
                                                        {
                                                            SortedChangeList.Remove(WhCopyUtilities.RemoveFinalSlashFromPath(PathToCopyFrom));
                                                            SortedChangeList.Remove(_LE.OldName);
                                                            SortedChangeList.Add(WhCopyUtilities.RemoveFinalSlashFromPath(_LE.OldName), 
                                                                new ListEntry("Deleted", 0, ""));
                                                        }
                                                        SortedChangeList.Remove(PathToCopyFrom);
                                                        SortedChangeList.Add(PathToCopyFrom, new ListEntry("Renamed", 0, RenameOldPath));
                                                        LogEntries.AddLogEntry("Renamed", PathToCopyFrom, RenameOldPath, 0, Time);
                                                    }
                                                }
                                                catch (ArgumentException)
                                                {
                                                }
                                                continue;
                                            }
                                        }
                                        // Reached when the folder's own entry was moved above.
                                        // Only the rename is logged; no Renamed entry is added to
                                        // SortedChangeList.
                                        LogEntries.AddLogEntry("Renamed", PathToCopyFrom, RenameOldPath, 0, Time);
                                    }
                                }
                                else
                                {
                                    try
                                    {
                                        // Non-rename entries go through ChangedCreated with the
                                        // same retry pattern. An ArgumentException drops the key
                                        // and retries without counting the size (540 if that
                                        // fails), and other exceptions are stored as 541.
                                        ChangedCreated(PathToCopyFrom, GetFileChangeType, Time, ref TotalSize, true, ref ToAddToLogLater);
                                    }
                                    catch (ArgumentException AEx)
                                    {
                                        try
                                        {
                                            if (SortedChangeList.ContainsKey(PathToCopyFrom))
                                            {
                                                SortedChangeList.Remove(PathToCopyFrom);
                                                ChangedCreated(PathToCopyFrom, GetFileChangeType, Time, 
                                                    ref TotalSize, false, ref ToAddToLogLater);
                                            }
                                        }
                                        catch (Exception Excep)
                                        {
                                            LOG(Verb.High, PathToCopyFrom + " - Error 540: " + Excep.Message + ", " + Excep.StackTrace);
                                            ModuleErrors.AddSS(true, PathToCopyFrom, PathToCopyFrom, 540, "", Excep.Message, false);
                                        }
                                    }
                                    catch (Exception Excep)
                                    {
                                        LOG(Verb.High, PathToCopyFrom + " - Error 541: " + Excep.Message + ", " + Excep.StackTrace);
                                        ModuleErrors.AddSS(true, PathToCopyFrom, PathToCopyFrom, 541, "", Excep.Message, false);
                                    }
                                }
                            }
                        }
                    }
                } while ((ReadLine = tr.ReadLine()) != null);

                // Add all the real-time changes that are still in the sorted change list
                // to the log entries, as late as possible
                foreach (KeyValuePair<string, DateTime> AddLog in ToAddToLogLater)
                {
                    // A path removed from SortedChangeList after it was queued, for example by a
                    // later folder delete, is not logged. Paths still present are logged with
                    // their final type and size.
                    ListEntry LE;
                    if (SortedChangeList.TryGetValue(AddLog.Key, out LE))
                    {
                        LogEntries.AddLogEntry(LE.Type, AddLog.Key, "", LE.Size, AddLog.Value);
                    }
                }

                // Create a list of paths that have no colon, are too short, have double slashes
                // or are not below an include folder
                List<string> RemoveEntries = new List<string>();
                List<string> DoubleSlashFix = new List<string>();
                // Each tracked entry is classified in one pass and changed only afterwards, since
                // SortedChangeList cannot be modified while it is being enumerated.
                foreach (KeyValuePair<string, ListEntry> ir in SortedChangeList)
                {
                    // The first failing test wins. Keys or old names without a drive colon (or a / root) are
                    // removed, while doubled backslashes are repaired below rather than dropped.
                    if ((ir.Key.Contains(":") == false && !ir.Key.StartsWith("/")) || (ir.Value.OldName != "" && ir.Value.OldName.Contains(":") == false && !ir.Value.OldName.StartsWith("/")))
                    {
                        // Such keys are removed: a key must have a drive colon or start with /,
                        // and a non-empty OldName must meet the same test.
                        LOG(Verb.Low, "FOUND DOUBLE SLASH OR COLON MISSING: " + ir.Key + ", " + ir.Value.OldName);
                        RemoveEntries.Add(ir.Key);
                    }
                    else if ((ir.Key.Contains("\\\\") == true) || (ir.Value.OldName.Contains("\\\\") == true))
                    {
                        LOG(Verb.Low, "FOUND DOUBLE SLASH OR COLON MISSING: " + ir.Key + ", " + ir.Value.OldName);
                        DoubleSlashFix.Add(ir.Key);
                    }
                    else if ((ir.Key.Substring(Math.Max(ir.Key.IndexOf(':'), 0)).Length < 3)
                        || ((ir.Value.OldName != "") && (ir.Value.OldName.Substring(Math.Max(ir.Value.OldName.IndexOf(':'), 0)).Length < 3)))
                    {
                        LOG(Verb.Low, "STRING NOT LONG ENOUGH: " + ir.Key + ", " + ir.Value.OldName);
                        RemoveEntries.Add(ir.Key);
                    }
                    else
                    {
                        // Check that it is in an include dir or we don't want to keep it
                        bool IsChildOfAnInclude = false;
                        // The include match is a case-sensitive substring test on the key; a key
                        // outside every include is dropped.
                        foreach (XMLInclude IncludeFolder in InternalModule.IncludeList)
                        {
                            if (ir.Key.Contains(IncludeFolder.Path))
                            {
                                IsChildOfAnInclude = true;
                                break;
                            }
                        }
                        if (IsChildOfAnInclude == false)
                        {
                            LOG(Verb.Low, "NO PARENT INCLUDE FOUND: " + ir.Key + ", " + ir.Value.OldName);
                            RemoveEntries.Add(ir.Key);
                        }
                    }
                    LOG(Verb.Low, "Processed Entry: " + ir.Key + ", " + ir.Value.OldName + ", " + ir.Value.Size + ", " + ir.Value.Type);
                }

                // Now actually remove the Keys...
                foreach (string s in RemoveEntries)
                {
                    SortedChangeList.Remove(s);
                }

                // And add all the strings with a slash fix
                foreach (string s in DoubleSlashFix)
                {
                    ListEntry DoubleEntry;
                    if (SortedChangeList.TryGetValue(s, out DoubleEntry))
                    {
                        // Doubled backslashes collapse to single ones, so C:\Data\\x.txt becomes
                        // C:\Data\x.txt. The entry is removed first and re-added under the
                        // repaired key only if it passes the length check. The include test above
                        // is not applied to it.
                        string SlashFixKeyPlain = s.Replace("\\\\", "\\");
                        string SlashFixOldName = DoubleEntry.OldName.Replace("\\\\", "\\");
                        SortedChangeList.Remove(s);
                        try
                        {
                            if ((SlashFixKeyPlain.Substring(SlashFixKeyPlain.IndexOf(':')).Length < 3)
                            || ((SlashFixOldName != "") && (SlashFixOldName.Substring(SlashFixKeyPlain.IndexOf(':')).Length < 3)))
                            {
                                LOG(Verb.High, "STRING NOT LONG ENOUGH!! : " + SlashFixKeyPlain + ", " + SlashFixOldName);
                            }
                            else
                            {
                                if (SortedChangeList.ContainsKey(SlashFixKeyPlain))
                                    SortedChangeList.Remove(SlashFixKeyPlain);
                                // Any entry already at the repaired key is replaced.
                                SortedChangeList.Add(SlashFixKeyPlain, new ListEntry(
                                    DoubleEntry.Type, DoubleEntry.Size, SlashFixOldName));
                            }
                        }
                        catch (Exception Excep)
                        {
                            // If the check throws, for example on a key with no colon, the entry
                            // stays removed and only a log line is written.
                            LOG(Verb.Low, "Cannot update double slash entry: " + SlashFixKeyPlain
                                + ", " + DoubleEntry.OldName + ", " + Excep.Message + ", " + Excep.StackTrace);
                        }
                    }
                }

                // Sort the entries before they go into the main log file
                LogEntries.LogEntries.Sort();

                return ReturnResult.Success;
            }
            catch (Exception e)
            {
                // Any other failure, including a bad timestamp, reports warning 4003.
                // SortedChangeList keeps whatever was built up to that point.
                UpdateStatus(StatusType.Warning, System.Reflection.MethodBase.GetCurrentMethod().Name,
                        null, OBModuleStatus.Unknown, 4003, e);
                return ReturnResult.Error;
            }
            finally
            {
                // Close the input
                tr.Close();
                // TempEntries is emptied on every exit, so its entries exist only while this pass
                // runs.
                if (TempEntries != null)
                {
                    TempEntries.LogEntries.Clear();
                }
            }
        }

        #endregion

    }

}
