using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Xml.Serialization;
using Wormhole.Common;
using static Wormhole.Common.Definitions;
using Wormhole.Common.Properties;
using Wormhole.Common.Security;
using Wormhole.Delta;
using System.Security.Cryptography;

namespace Wormhole.ServiceEngine
{
    /// <summary>
    /// ModuleManager Class:
    /// Provides the core-functionality for the ClientManager and BackupManager modules.
    /// </summary>
    public partial class ModuleManager
    {
        /// <summary>
        /// Copies the log file to a specified destination while decrypting the content while doing the copying
        /// </summary>
        /// <param name="Destination">String containing the destination path of the log file</param>
        void CopyLogFile(string Destination)
        {
            // Each line of the closed log is decrypted on its own, so the output keeps the same
            // line structure as the encrypted file.
            TextReader reader = new StreamReader(ClosedFileName);
            StreamWriter writer = new StreamWriter(Destination);

            try
            {
                //Read a line from the original source file
                string line = reader.ReadLine();

                //If at the end of file, return
                if (line == null || line == "") return;

                do
                {
                    //Decrypt each line that was read
                    writer.WriteLine(GeneralEncryption.Decrypt(line, FileNames.Default.ENCRYPTION_KEY));

                    line = reader.ReadLine();
                }
                while (line != null);
            }
            catch { }

            finally
            {
                //Close the streams
                reader.Close();
                writer.Close();
            }
        }


        /// <summary>
        /// Checks the directories for new directories that were created after the snapshot was taken
        /// </summary>
        /// <param name="FileList">List containing the file items enumerated.</param>
        /// <param name="MetaDataChanges">Metadata change records</param>
        /// <param name="SourcePath">String containing the source path</param>
        /// <param name="ModuleErrors">XML error log</param>
        void CheckDirectoryCreations(bool FirstCall, ref SortedDictionary<string, ListEntry> FileList, ref SortedDictionary<string, MetaDataEntry> MetaDataChanges, string SourcePath, ref SortedDictionary<string, ListEntry> EntriesToAddLater, ref SizeResult _SizeResult, string NewLatestDest, ref XMLErrors ModuleErrors, bool Simulate, string GlobalPath, bool IsSourceFAT, DateTime SnapshotTime)
        {
            try
            {
                if (!Directory.Exists(SourcePath))
                    return;

                string[] Files = Directory.GetFiles(SourcePath);
                string[] Dirs = Directory.GetDirectories(SourcePath);
                NewLatestDest = WhCopyUtilities.AddFinalSlashToPath(NewLatestDest);

                // A directory whose path has illegal characters is recorded and skipped entirely,
                // together with its contents.
                if (WhCopyUtilities.ContainsIllegalCharacters(WhCopyUtilities.AddFinalSlashToPath(SourcePath)))
                {
                    UpdateStatus(1, System.Reflection.MethodBase.GetCurrentMethod().Name, null, Status.UPDATING_BACKUP, 4500, new Exception(SourcePath));
                    IllegalCharacterFiles.Add(SourcePath);
                    return;
                }

                // Was his directory excluded
                if (WhCopyUtilities.ExcludeEntry(WhCopyUtilities.AddFinalSlashToPath(SourcePath), this.InternalModule.ExcludeList))
                {
                    if (!Simulate)
                    {
                        // An excluded directory records Excluded for its Latest path and returns
                        // before any of its files or subdirectories are visited.
                        if (MetaDataChanges.ContainsKey(NewLatestDest)) MetaDataChanges.Remove(NewLatestDest);
                        MetaDataChanges.Add(NewLatestDest, MetaDataEntry.Excluded);
                    }

                    return;
                }
                else
                {
                    // This directory is not excluded, so let's add it's DateCreated to our Metadata changes.
                    if (!Simulate && !FirstCall)
                    {
                        if (MetaDataChanges.ContainsKey(NewLatestDest)) MetaDataChanges.Remove(NewLatestDest);
                        MetaDataChanges.Add(NewLatestDest, MetaDataEntry.DateCreatedChanged);
                    }
                }

                // Let's check for new files.
                foreach (string f in Files)
                {
                    ListEntry _F;
                    // Only files absent from the previous snapshot's list are treated as
                    // creations. Files already listed are left to other processing.
                    if (!FileList.TryGetValue(f, out _F))
                    {
                        // If this file does not exist in our List then do something
                        try
                        {
                            // Check if the file exists; some times we get a file name that is more than 256 bytes and it does not exist.
                            FileInfo fiFile = new FileInfo(f);
                            if (fiFile.Exists)
                            {
                                // A file already present in Latest under the same name is skipped,
                                // so a repeated pass does not copy it again.
                                if (!WhCopyUtilities.FileExists(NewLatestDest + WhCopyUtilities.PathGetFileName(f)))
                                {
                                    // Added because GetFile does not find file if non-process-specific illegal character exists.
                                    if (WhCopyUtilities.ContainsIllegalCharacters(WhCopyUtilities.AddFinalSlashToPath(f)))
                                    {
                                        UpdateStatus(1, System.Reflection.MethodBase.GetCurrentMethod().Name, null, Status.UPDATING_BACKUP, 4500, new Exception(f));
                                        IllegalCharacterFiles.Add(f);
                                        continue;
                                    }

                                    // Was this file excluded
                                    if (WhCopyUtilities.ExcludeEntry(f, this.InternalModule.ExcludeList))
                                    {
                                        if (!Simulate)
                                        {
                                            // Remove-then-Add keeps one entry per destination
                                            // path, with the latest state winning. Plain Add would
                                            // throw on a repeat.
                                            if (MetaDataChanges.ContainsKey(NewLatestDest + WhCopyUtilities.PathGetFileName(f))) MetaDataChanges.Remove(NewLatestDest + WhCopyUtilities.PathGetFileName(f));
                                            MetaDataChanges.Add(NewLatestDest + WhCopyUtilities.PathGetFileName(f), MetaDataEntry.Excluded);
                                        }
                                    }
                                    else
                                    {
                                        // Only copy the file if it is created prior to Snapshot creation.
                                        if (fiFile.CreationTime.CompareTo(SnapshotTime) < 0)
                                        {
                                            if (!Simulate)
                                            {
                                                //First add it into entriestoaddlater, so the list can be processed later
                                                EntriesToAddLater.Add(f, new ListEntry("Created", fiFile.Length, ""));

                                                WritingFile = f;

                                                // Copy the file
                                                if (WhCopyUtilities.ProcessListCopyFile(WritingFile, NewLatestDest + WhCopyUtilities.PathGetFileName(WritingFile), ref ModuleErrors, GlobalPath, this.IsBackupDeviceFAT, IsSourceFAT) ==
                                                    ReturnResult.SUCCESS)
                                                {
                                                    // Add its size to the Result sizes, but not to the ModuleDataInfo.
                                                    _SizeResult.ChangeInLatest += fiFile.Length;

                                                    // Log it
                                                    LogEntries.AddLogEntry("Created", f, "", fiFile.Length, fiFile.CreationTime);

                                                    // Now set this file's metadata to be changed too
                                                    if (MetaDataChanges.ContainsKey(NewLatestDest + WhCopyUtilities.PathGetFileName(WritingFile))) MetaDataChanges.Remove(NewLatestDest + WhCopyUtilities.PathGetFileName(WritingFile));
                                                    MetaDataChanges.Add(NewLatestDest + WhCopyUtilities.PathGetFileName(WritingFile), MetaDataEntry.DateCreatedChanged);
                                                }
                                                else
                                                    LOG(Verb.High, WritingFile + " - Error 78: ProcessListCopyFile failed.");
                                            }
                                            else
                                            {
                                                // Build a list of new items that need to be deleted from a snapshot.
                                                xConsistency.ConsEntries.Add(new XMLConsistencyEntry(ConsistencyTrace.Created, NewLatestDest, "", new List<string>(), PreviousSnapshotTime));
                                            }
                                        }
                                    }
                                } //FileExists
                            } // fiFile Exists
                        }
                        catch (Exception c)
                        {
                            LOG(Verb.High, f + " - Error 542: " + c.Message + c.StackTrace);
                            ModuleErrors.AddSS(false, f, "", 542, "", c.Message, false);
                        }
                    }
                }

                foreach (string D in Dirs)
                {
                    // Recursion mirrors the source tree by adding each subdirectory's name to the
                    // destination path. FirstCall is false so that subdirectories record their
                    // DateCreated metadata.
                    CheckDirectoryCreations(false, ref FileList, ref MetaDataChanges, D, ref EntriesToAddLater, ref _SizeResult, NewLatestDest + WhCopyUtilities.PathGetFileName(D), ref ModuleErrors, Simulate, GlobalPath, IsSourceFAT, SnapshotTime);
                }
            }
            catch (Exception e)
            {
                LOG(Verb.High, "Exception in CheckDirectoryCreations: " + e.Message + ", " + e.StackTrace);
            }
        }


        /// <summary>
        /// Moves a given set of files from Latest to History.
        /// </summary>
        /// <param name="HistoryFiles">List of the files to be moved.</param>
        /// <param name="PurePathToLatest">The path to the folder in which all the exchange sets are located.</param>
        /// <param name="PurePathToHistory">The path to the folder in which all the exchange sets are located.</param>
        /// <param name="DeleteDirs">Whether or not to delete dirs if their timestamp dirs are moved to history</param>
        /// <param name="ModuleErrors">The XMLErrors module for the backupset being processed.</param>
        /// <returns>Success/Failure</returns>
        ReturnResult MoveFilesToHistory(List<string> HistoryFiles, string PurePathToLatest, string PurePathToHistory, bool DeleteDirs, XMLErrors ModuleErrors)
        {
            string CurrentMovingItem = "";
            int NumErrors = 0;
            LOG(Verb.High, "Moving " + HistoryFiles.Count.ToString() + " files to History.");

            try
            {
                //add the final forward slash if its not there
                string TempPath = WhCopyUtilities.AddFinalSlashToPath(Environment.GetFolderPath(Environment.SpecialFolder.Favorites));
                //remove all : characters
                TempPath = TempPath.Replace(":", "");

                List<string> NonProcessList = new List<string>();

                foreach (string ToMove in HistoryFiles)
                {
                    CurrentMovingItem = ToMove;
                    // Is this a directory
                    if (ToMove.EndsWith("\\") || ToMove.EndsWith("/"))
                    {
                        if (DeleteDirs)
                        {
                            // Only if it exists
                            if (WhCopyUtilities.DirectoryExists(ToMove))
                            {
                                LOG(Verb.Low, "Deleting Directory: " + ToMove);
                                if (WhCopyUtilities.Win32DeleteDirectory(ToMove) == ReturnResult.FAILED)
                                {
                                    LOG(Verb.High, ToMove + " - Error 520: Cannot delete directory.");
                                    // Log this error also.
                                    string sPath = ToMove.Replace(PurePathToLatest, "");
                                    if (sPath.StartsWith("\\"))
                                        sPath = sPath.Substring(1);
                                    // Turns a Latest-relative path into a drive-style path by
                                    // inserting a colon after the first character, e.g.
                                    // "\C\Data\x" loses its leading slash to "C\Data\x" and
                                    // becomes "C:\Data\x". A relative part shorter than one
                                    // character would make Substring throw, and the outer catch
                                    // would then end the whole move with Error 522.
                                    sPath = sPath.Substring(0, 1) + ":" + sPath.Substring(1);
                                    ModuleErrors.AddSS(false, ToMove, sPath, 520, "", "", false);
                                    // NumErrors is shared between directory-delete and
                                    // Favorites-move failures. Status updates stop after nine,
                                    // while every failure is still logged and added to
                                    // ModuleErrors.
                                    if (++NumErrors < 10)
                                        UpdateStatus(1, System.Reflection.MethodBase.GetCurrentMethod().Name, ToMove, Status.UPDATING_BACKUP, 4078, new Exception("Cannot delete directory: " + ToMove));
                                }
                            }
                        }
                    }
                    else
                    {
                        // These files SHOULD exist. However, during my testing, I had certain files from a SS missing that cause this exception.
                        // It fails on STEP (3.1), and hence I cannot delete the snapshot to get around this problem.
                        // Because of this exception the SS cannot be deleted (since the final set of files are moved AFTER an exception has occured
                        // we are left with some files still in Latest.
                        if (WhCopyUtilities.FileExists(ToMove))
                        {
                            LOG(Verb.Low, "Moving: " + ToMove);
                            // Paths containing the Favorites folder path, with its colons removed
                            // and a final slash added, get their own try/catch, so a failed move
                            // of these files is recorded and skipped. Any other move failure falls
                            // through to the outer catch and stops the loop with FAILED.
                            if (ToMove.IndexOf(TempPath, StringComparison.OrdinalIgnoreCase) >= 0)
                            {
                                // If the file to be moved is a Favourites.xml, we need to ignore all possible locking exceptions
                                try
                                {
                                    WhCopyUtilities.FileSafeMove(ToMove, ToMove.Replace(PurePathToLatest, PurePathToHistory));
                                }
                                catch (Exception fcd)
                                {
                                    LOG(Verb.High, ToMove + " - Error 591: Failed to move Favorites file: " + fcd.Message + ", " + fcd.StackTrace);

                                    string sPath = ToMove.Replace(PurePathToLatest, "");
                                    if (sPath.StartsWith("\\")) sPath = sPath.Substring(1);
                                    // Same drive-letter rebuild as for directories. It runs inside
                                    // the catch, so an exception here escapes to the outer handler
                                    // and stops the remaining moves.
                                    sPath = sPath.Substring(0, 1) + ":" + sPath.Substring(1);

                                    ModuleErrors.AddSS(false, ToMove, sPath, 591, "", fcd.Message, false);
                                    if (++NumErrors < 10) UpdateStatus(1, System.Reflection.MethodBase.GetCurrentMethod().Name, ToMove, Status.UPDATING_BACKUP, 4501, fcd);
                                }
                            }
                            else WhCopyUtilities.FileSafeMove(ToMove, ToMove.Replace(PurePathToLatest, PurePathToHistory));
                        }
                        else
                        {
                            LOG(Verb.High, ToMove + " - Error 21: File with timestamp does not exist.");
                            // Missing files do not stop the loop. They are collected and reported
                            // after all moves are done.
                            NonProcessList.Add(ToMove);
                        }
                    }
                }

                int count = 10;
                // Add all the Non-Processing Entries in the XML Log.
                foreach (string s in NonProcessList)
                {
                    int Count = 0;
                    foreach (string f in HistoryFiles)
                    {
                        // Counts how often a missing path appears in HistoryFiles. Error 521 is
                        // recorded only when it appears once, so a path listed twice or more is
                        // not added to the XML error log.
                        if (f == s) Count++;
                    }
                    if (Count < 2) ModuleErrors.AddSS(false, s, "", 521, "", "", false);

                    // The countdown is shared across all missing entries, so at most ten status
                    // updates with code 4077 are raised however many files are missing.
                    if (count-- > 0)
                        UpdateStatus(1, System.Reflection.MethodBase.GetCurrentMethod().Name, null, Status.UPDATING_BACKUP, 4077, new Exception(s + ": Count = " + Count.ToString()));
                }

                LOG(Verb.High, "Moved files to History.");

                return ReturnResult.SUCCESS;
            }
            catch (Exception e)
            {
                LOG(Verb.High, CurrentMovingItem + " - Error 522: Cannot move files to history: " + e.Message + ", " + e.StackTrace + ", " + CurrentMovingItem);

                ModuleErrors.AddSS(false, CurrentMovingItem, "", 522, "", e.Message, true);

                return ReturnResult.FAILED;
            }
        }


        /// <summary>
        /// Looks in the destination folder for a file with the given name and for its *.csdsig signature file.
        /// Returns true only if both the file and its signature exist.
        /// </summary>
        /// <param name="FileName">String containing the file name based on which we need to find any similar signatures or files</param>
        /// <param name="DestinationFolder">String containing the destination of the folder</param>
        /// <param name="SigFileName">Out string containing the signature file name we found</param>
        /// <param name="OldFileName">Out string containing the old file name</param>
        /// <returns>Boolean indicating if both the old file and its signature were found</returns>
        static bool GetAvailableSignature(string FileName, string DestinationFolder, out string SigFileName, out string OldFileName)
        {
            //the default value, in case neither of the options are available
            SigFileName = "";
            OldFileName = "";

            DestinationFolder = WhCopyUtilities.AddFinalSlashToPath(DestinationFolder);
            //Get all the files in the temp directory for the current backupset
            string[] FilesInTemp = Directory.GetFiles(DestinationFolder, FileName + "*");

            bool OldFileFound = false;
            bool SigFileFound = false;

            foreach (string File in FilesInTemp)
            {
                //First see if there is a file with the same name ( an old file)
                if (WhCopyUtilities.PathGetFileName(File) == FileName) //old sig file that didnt finish its job
                {
                    OldFileFound = true;
                    OldFileName = DestinationFolder + FileName;
                }
                //Then see if there is a file with the same name and the csdsig extension
                if (WhCopyUtilities.PathGetFileName(File) == FileName + ".csdsig")
                {
                    SigFileFound = true;
                    SigFileName = DestinationFolder + FileName + ".csdsig";
                }
            }

            // True requires both the bare file and its ".csdsig" file. With only the signature
            // present, SigFileName is still set but the result is false.
            if (OldFileFound)
            {
                //If we also found the sig file then we can continue to generate the signature
                if (SigFileFound)
                    return true;
            }
            //At this point we did not find any sig file, but we did find an old file, or we did not even find any old file
            //So either way we return false
            return false;
        }
    }
}
