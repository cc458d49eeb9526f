/*
 * Undoes a partly finished backup snapshot for one module, using a consistency trace kept in a
 * recovery folder next to the module's destination. Every helper builds its paths the same way:
 * take GetUpperDestPath for the first include entry, cut it at its last backslash, then go down
 * through WORMHOLE_SUBDIR into a per-module folder. IncludeList must therefore be non-empty, and
 * the upper path must contain a backslash. RevertSnapshot reads the trace, may record a failed
 * result, and replays the entries in reverse to move files between Latest, History and a
 * recovered-files folder. The other helpers write, test for or delete the file and history
 * consistency files, mirror the results folder and clear the recovered-files folder.
 */
using System;
using System.Collections.Generic;
using Wormhole.Common;
using Wormhole.Common.Properties;
using Wormhole.Delta;
using System.Threading;
using System.IO;

namespace Wormhole.ServiceEngine
{
    public partial class ModuleManager
    {
        #region METHODS - PRIVATE
        /// <summary>
        /// Saves the shared xConsistency trace to the module's file consistency file. SetDocument
        /// receives the field by ref. Returns false and logs SetDocument's error text when it
        /// reports FAILED, and true otherwise. DeleteConsistency calls it after putting a new empty
        /// trace into the field.
        /// </summary>
        private bool WriteConsistency()
        {
            // Example of the path build: if GetUpperDestPath returns X\Dest\Mod, cutting at the
            // last backslash gives X\Dest, and the file becomes X\Dest\<subdir>\<recovery
            // data>\<module name>\<consistency file>. With no backslash, LastIndexOf returns -1
            // and Substring throws ArgumentOutOfRangeException.
            string ConsistencyFilename = XMLFileUtilities.GetUpperDestPath(InternalModule.IncludeList[0], InternalModule.SpecialFolder);
            ConsistencyFilename = ConsistencyFilename.Substring(0, ConsistencyFilename.LastIndexOf('\\'));
            ConsistencyFilename = ConsistencyFilename + "\\" + ProductBrandManager.WORMHOLE_SUBDIR + "\\" + FileNames.Default.RECOVERY_DATA + "\\" + InternalModule.ModuleName + "\\" + FileNames.Default.FILE_CONSISTENCY;

            string err = "";
            if (XMLConsistencyFile.SetDocument(ref xConsistency, ConsistencyFilename, out err) == Definitions.ReturnResult.FAILED)
            {
                LOG(Verb.Low, "Failed to write consistency to " + ConsistencyFilename + " " + err);
                return false;
            }
            return true;
        }
        #region "HISTORY CONSISTENCY
        /// <summary>
        /// Reports whether the history metadata consistency file exists. It sits in the same
        /// per-module recovery folder as the file consistency file but is named
        /// METADATA_CONSISTENCY. DeleteHistoryConsistency reads and removes this file.
        /// </summary>
        private bool HistoryConsistencyExists()
        {
            string ConsistencyFilename = XMLFileUtilities.GetUpperDestPath(InternalModule.IncludeList[0], InternalModule.SpecialFolder);
            ConsistencyFilename = ConsistencyFilename.Substring(0, ConsistencyFilename.LastIndexOf('\\'));
            ConsistencyFilename = ConsistencyFilename + "\\" + ProductBrandManager.WORMHOLE_SUBDIR + "\\" + FileNames.Default.RECOVERY_DATA;
            ConsistencyFilename = ConsistencyFilename + "\\" + InternalModule.ModuleName + "\\" + FileNames.Default.METADATA_CONSISTENCY;

            if (File.Exists(ConsistencyFilename))
                return true;
            else
                return false;
        }
        #endregion "HISTORY CONSISTENCY
        /// <summary>
        /// Uses the same path as WriteConsistency and only tests that the file is present. It does
        /// not check that the file parses.
        /// </summary>
        private bool ConsistencyFileExists()
        {
            string ConsistencyFilename = XMLFileUtilities.GetUpperDestPath(InternalModule.IncludeList[0], InternalModule.SpecialFolder);
            ConsistencyFilename = ConsistencyFilename.Substring(0, ConsistencyFilename.LastIndexOf('\\'));
            ConsistencyFilename = ConsistencyFilename + "\\" + ProductBrandManager.WORMHOLE_SUBDIR + "\\" + FileNames.Default.RECOVERY_DATA + "\\" + InternalModule.ModuleName + "\\" + FileNames.Default.FILE_CONSISTENCY;

            if (File.Exists(ConsistencyFilename))
                return true;
            else
                return false;
        }
        /// <summary>
        /// xTrace is set to an empty trace first, so it is assigned even when the file is missing.
        /// Because &amp;&amp; short-circuits, GetDocument runs only for an existing file. In that
        /// case a false result leaves xTrace as whatever GetDocument produced. Returns true only
        /// when the file exists and GetDocument reports SUCCESS.
        /// </summary>
        private bool CanReadConsistency(out XMLConsistencyTrace xTrace) 
        {
            xTrace = new XMLConsistencyTrace();
            string ConsistencyFilename = XMLFileUtilities.GetUpperDestPath(InternalModule.IncludeList[0], InternalModule.SpecialFolder);
            ConsistencyFilename = ConsistencyFilename.Substring(0, ConsistencyFilename.LastIndexOf('\\'));
            ConsistencyFilename = ConsistencyFilename + "\\" + ProductBrandManager.WORMHOLE_SUBDIR + "\\" + FileNames.Default.RECOVERY_DATA + "\\" + InternalModule.ModuleName + "\\" + FileNames.Default.FILE_CONSISTENCY;

            if (File.Exists(ConsistencyFilename) && XMLConsistencyFile.GetDocument(out xTrace, ConsistencyFilename) == Definitions.ReturnResult.SUCCESS) 
                return true;  
            else
                return false;
        }

        /// <summary>
        /// Mirrors the module's results folder from under the master path to a matching
        /// DATA_DIR\RESULTS_DIR\module folder one level above the upper destination. The
        /// destination is deleted first, so the copy replaces it instead of merging into it. If the
        /// source is missing, the destination is simply left absent. Any exception is logged at
        /// high verbosity and swallowed.
        /// </summary>
        private void CopyResultsFileToDest()
        {
            try
            {
                string SearchPath = XMLMasterFile.GetMasterPath() + "\\" + FileNames.Default.DATA_DIR + "\\" + FileNames.Default.RESULTS_DIR + "\\" + InternalModule.ModuleName;
                string DestPath = XMLFileUtilities.GetUpperDestPath(InternalModule.IncludeList[0], InternalModule.SpecialFolder);
                DestPath = DestPath.Substring(0, DestPath.LastIndexOf("\\"));
                DestPath = DestPath + "\\" + ProductBrandManager.WORMHOLE_SUBDIR + "\\" + FileNames.Default.DATA_DIR + "\\" + FileNames.Default.RESULTS_DIR + "\\" + InternalModule.ModuleName;

                if (Directory.Exists(DestPath))
                    WhCopyUtilities.Win32DeleteDirectory(DestPath);
                if (Directory.Exists(SearchPath))
                    WhCopyUtilities.Win32RawCopyDirectory(SearchPath, DestPath);
            }
            catch (Exception ex)
            {
                LOG(Verb.High, "EXCEPION: " + ex.Message + ", " + ex.StackTrace);
            }
        }
        /// <summary>
        /// Removes the module's recovered-files folder. This is the same folder that RevertSnapshot
        /// builds as path and moves displaced files into. Errors are logged, not thrown.
        /// </summary>
        private void DeleteRecoveredFiles()
        {
            try
            {
                string path = XMLFileUtilities.GetUpperDestPath(InternalModule.IncludeList[0], InternalModule.SpecialFolder);
                path = path.Substring(0, path.LastIndexOf('\\'));
                path = path + "\\" + ProductBrandManager.WORMHOLE_SUBDIR + "\\" + FileNames.Default.RECOVERED_FILES + "\\" + InternalModule.ModuleName;
                

                if (Directory.Exists(path))
                    WhCopyUtilities.Win32DeleteDirectory(path);
            }
            catch (Exception ex)
            {
                LOG(Verb.High, "Cannot Delete Recovered Directory: " + ex.Message + ", " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Deletes the module's file consistency file, then checks again after a 100 ms pause. If
        /// the file is still present, it is overwritten with an empty trace through
        /// WriteConsistency, so a later CanReadConsistency finds no entries to replay. This also
        /// replaces the shared xConsistency field.
        /// </summary>
        private void DeleteConsistency()
        {
            string ConsistencyFilename = XMLFileUtilities.GetUpperDestPath(InternalModule.IncludeList[0], InternalModule.SpecialFolder);
            ConsistencyFilename = ConsistencyFilename.Substring(0, ConsistencyFilename.LastIndexOf('\\'));
            ConsistencyFilename = ConsistencyFilename + "\\" + ProductBrandManager.WORMHOLE_SUBDIR + "\\" + FileNames.Default.RECOVERY_DATA + "\\" + InternalModule.ModuleName + "\\" + FileNames.Default.FILE_CONSISTENCY;

            if (File.Exists(ConsistencyFilename))
                File.Delete(ConsistencyFilename);

            Thread.Sleep(100);
            // The second existence check decides whether the fallback overwrite is needed.
            if (File.Exists(ConsistencyFilename))
            {
                xConsistency = new XMLConsistencyTrace();
                this.WriteConsistency();
            }
        }

        #region "HISTORY CONSISTENCY
        /// <summary>
        /// Reads the history metadata consistency file line by line, treating each line as a full
        /// file path. It deletes the listed files whose name begins with altdata.dat- and ends with
        /// .bak. The file is first moved to a _TEMP name and read from there. The finally block
        /// deletes both the original name and the _TEMP name, so the metadata file is gone
        /// afterwards whether processing succeeded or not.
        /// </summary>
        private void DeleteHistoryConsistency()
        {
            StreamReader RECO_METADATA_CONSISTENCY_FILE_RDR = null;
            string ConsistencyFilename = XMLFileUtilities.GetUpperDestPath(InternalModule.IncludeList[0], InternalModule.SpecialFolder);
            ConsistencyFilename = ConsistencyFilename.Substring(0, ConsistencyFilename.LastIndexOf('\\'));
            ConsistencyFilename = ConsistencyFilename + "\\" + ProductBrandManager.WORMHOLE_SUBDIR + "\\" + FileNames.Default.RECOVERY_DATA;
            ConsistencyFilename = ConsistencyFilename + "\\" + InternalModule.ModuleName + "\\" + FileNames.Default.METADATA_CONSISTENCY;

            String RECO_METADATA_CONSISTENCY_FILE = ConsistencyFilename;
            // Keeps the original path, because RECO_METADATA_CONSISTENCY_FILE is reassigned to the
            // _TEMP name below and the finally block needs both names.
            String RECO_METADATA_CONSISTENCY_FILE_OLD = RECO_METADATA_CONSISTENCY_FILE;
            String RECO_METADATA_BACK_FILE_PATH;
            String RECO_METADATA_BACK_FILE_NAME;
            String RECO_METADATA_BACK_FOLDER_PATH;

            try
            {
                if (File.Exists(RECO_METADATA_CONSISTENCY_FILE))
                {
                    // If this move throws, the outer catch logs it, the reassignment below is
                    // skipped, and the finally block still deletes the original file.
                    WhCopyUtilities.FileSafeMove(RECO_METADATA_CONSISTENCY_FILE, RECO_METADATA_CONSISTENCY_FILE + "_TEMP");
                }

                //because files was updated after(deleted deleting-back, preparing for writing new one) we need TEMP
                RECO_METADATA_CONSISTENCY_FILE = RECO_METADATA_CONSISTENCY_FILE + "_TEMP";

                // Also true when a _TEMP file remains from an earlier run although no original
                // existed, so a leftover list is still processed.
                if (File.Exists(RECO_METADATA_CONSISTENCY_FILE))//If consistency file exist
                {
                    LOG(Verb.Low, "STARTED DeleteHistoryConsistency");
                    
                    // File.OpenText reads the list as UTF-8. The reader is closed in the finally
                    // block even when an exception ends the loop.
                    RECO_METADATA_CONSISTENCY_FILE_RDR = File.OpenText(RECO_METADATA_CONSISTENCY_FILE); //Opening consistency file for reading lines
                   

                    RECO_METADATA_BACK_FILE_PATH = "";                    
                    // The loop ends when ReadLine returns null at end of file; the empty-string
                    // seed only lets the first pass run.
                    while (RECO_METADATA_BACK_FILE_PATH != null)
                    {
                        // Each line has its own try, so one bad line is logged and the rest of the
                        // list is still handled.
                        try
                        {
                            RECO_METADATA_BACK_FILE_PATH = RECO_METADATA_CONSISTENCY_FILE_RDR.ReadLine(); //To make sure we are reading each line one by one and not going in loop

                            if (RECO_METADATA_BACK_FILE_PATH != null)
                            {
                                LOG(Verb.Low, ">> DELETING BACK FILE - " + RECO_METADATA_BACK_FILE_PATH);//Current line containes path of back(originally removed) file 
                                // Example: the line C:\B\X\altdata.dat-7.bak gives the name
                                // altdata.dat-7.bak and the folder C:\B\X. For a line with no
                                // backslash, the name is the whole line, but the folder Substring
                                // gets length -1 and throws. That line is then skipped through the
                                // per-line catch.
                                RECO_METADATA_BACK_FILE_NAME = RECO_METADATA_BACK_FILE_PATH.Substring(RECO_METADATA_BACK_FILE_PATH.LastIndexOf("\\")+1);
                                RECO_METADATA_BACK_FOLDER_PATH = RECO_METADATA_BACK_FILE_PATH.Substring(0, RECO_METADATA_BACK_FILE_PATH.LastIndexOf("\\"));
                                LOG(Verb.Low, "fileName: " + RECO_METADATA_BACK_FILE_PATH);
                                LOG(Verb.Low, "folderPath: " + RECO_METADATA_BACK_FOLDER_PATH);
                                
                                // Both checks use OrdinalIgnoreCase, so ALTDATA.DAT-1.BAK matches
                                // too. Any other file on the list is only logged and left in
                                // place.
                                if ((RECO_METADATA_BACK_FILE_NAME.StartsWith("altdata.dat-", StringComparison.OrdinalIgnoreCase)) && (RECO_METADATA_BACK_FILE_NAME.EndsWith(".bak", StringComparison.OrdinalIgnoreCase)))
                                {
                                    LOG(Verb.Low, "File is BAK File");
                                    
                                    // Get altdata.bak file path in Older folder.
                                    string RECO_DATA_OLDER_BAK_FILE = RECO_METADATA_BACK_FILE_PATH;//Current line containes path of back(originally removed) file
                                    LOG(Verb.Low, "backFilePath: " + RECO_DATA_OLDER_BAK_FILE);

                                    //Delete back alt data
                                    if (Common.WhCopyUtilities.FileExists(RECO_DATA_OLDER_BAK_FILE))
                                    {
                                        Common.WhCopyUtilities.FileDelete(RECO_DATA_OLDER_BAK_FILE);
                                        LOG(Verb.Low, "File deleted successfully");
                                    }
                                    else
                                    {
                                        LOG(Verb.Low, "File NOT deleted as BAK file could not be found");
                                    }
                                }
                            }

                        }
                        catch (Exception ex)
                        {
                            LOG(Verb.High, "DeleteHistoryConsistency: File NOT deleted due to exception: " + ex.StackTrace + " " + ex.Message);
                        }
                    }
                    LOG(Verb.Low, "ENDED CONSISTENCY DELETE FOR HISTORY");
                }
                else
                {
                    LOG(Verb.Low, "NO NEED FOR HISTORY CONSISTENCY DELETE");
                }
            }
            catch (Exception ex)
            {
                LOG(Verb.High, "DeleteHistoryConsistency: Files NOT deleted due to exception: " + ex.StackTrace + " " + ex.Message); 
            }
            finally
            {
                // The reader is closed before the deletes below, because File.OpenText holds the
                // _TEMP file open and File.Delete would fail on it.
                try 
                { 
                    if (RECO_METADATA_CONSISTENCY_FILE_RDR != null) 
                    {
                        RECO_METADATA_CONSISTENCY_FILE_RDR.Close(); 
                        RECO_METADATA_CONSISTENCY_FILE_RDR.Dispose(); 
                        RECO_METADATA_CONSISTENCY_FILE_RDR = null; 
                    } 
                }
                catch (Exception ex) 
                {
                    LOG(Verb.High, "DeleteHistoryConsistency: Cannot close reader: " + ex.StackTrace + " " + ex.Message); 
                }                

                try
                {
                    // Removes the original name. This covers the case where the move to _TEMP
                    // never happened, so the file is removed either way.
                    if (File.Exists(RECO_METADATA_CONSISTENCY_FILE_OLD))
                    {
                        File.Delete(RECO_METADATA_CONSISTENCY_FILE_OLD);
                    }
                }
                catch (Exception ex)
                {
                    LOG(Verb.High, "DeleteHistoryConsistency: Consistency File NOT deleted due to exception: " + ex.StackTrace + " " + ex.Message);
                }

                try
                {
                    // This holds the _TEMP name unless the move threw before the reassignment. In
                    // that case it is the original name, which the step above has already handled.
                    if (File.Exists(RECO_METADATA_CONSISTENCY_FILE))
                    {
                        File.Delete(RECO_METADATA_CONSISTENCY_FILE);
                    }
                }
                catch (Exception ex)
                {
                    LOG(Verb.High, "DeleteHistoryConsistency: Temp Consistency File NOT deleted due to exception: " + ex.StackTrace + " " + ex.Message);
                }
  
            }
           
        }
        #endregion "HISTORY CONSISTENCY
        #endregion

        #region METHODS - PUBLIC
        /// <summary>
        /// Replays the consistency trace backwards so Latest and History return to their state
        /// before the interrupted snapshot. Returns false when the trace cannot be read or when any
        /// entry fails, but every entry is still attempted after a failure. Startup controls
        /// whether a failed result is recorded for the interrupted snapshot. The consistency file
        /// itself is not changed here.
        /// </summary>
        public  bool RevertSnapshot(bool Startup)
        {
            // errors becomes true at the first failing entry. It limits status reporting to that
            // first failure and also decides the return value.
            bool errors = false;
            LOG(Verb.High, "Entered Revert Snapshot");

            //Check to see if the consistency file can be read and get the results if it can
            XMLConsistencyTrace xTrace;
            // If the trace is unreadable, no file is touched before returning false.
            if (!CanReadConsistency(out xTrace))
            {
                LOG(Verb.High, "Cannot read consistency");
                return false;
            }

            //Add the failed results for the failed snapshot
            if (Startup && xTrace.SnapshotTime != DateTime.MinValue) //We only add a failed snapshot if its the first time Revert Snapshot has run on service start and the consistency holds a snapshot time.
            {
                //Create results for failed snapshot
                XMLResults failedResults = new XMLResults();
                // The failed result has zero change counts, error number 4050, FirstBackup false
                // and the interrupted snapshot's time. It is added to the module's results
                // collection.
                failedResults.ChangeInHistory = 0;
                failedResults.ChangeInLatest = 0;
                failedResults.ErrNo = 4050;
                failedResults.FirstBackup = false;
                failedResults.ModuleName = this.InternalModule.ModuleName;
                failedResults.SnapshotTime = xTrace.SnapshotTime;
                failedResults.SnapshotResult = Definitions.OperationResults.FAILED;
                Exception ex;
                if (XMLResultsCollectionFile.AddResult(ref failedResults, this.InternalModule.ModuleName, out ex))
                {
                    LOG(Verb.High, "Cannot add failed snapshot in revert: " + ex.Message + ", " + ex.StackTrace);                    
                }
                else
                {
                    LastSnapshotInList = failedResults.SnapshotTime;
                }
            }

            //Create Path to Latest and History
            string PathToUpperLatest = XMLFileUtilities.GetUpperDestPath(this.InternalModule.IncludeList[0], this.InternalModule.SpecialFolder) + "\\" + FileNames.Default.LATEST_DIR;
            // Both paths sit directly under the upper destination, not one level up like the
            // recovery and recovered-files folders. String.Replace of the PathToUpperLatest prefix
            // maps an entry path under Latest to its twin under History or the recovered folder. A
            // path without that prefix comes back unchanged.
            string PathToUpperHistory = XMLFileUtilities.GetUpperDestPath(this.InternalModule.IncludeList[0], this.InternalModule.SpecialFolder) + "\\" + FileNames.Default.HISTORY_DIR;
            LOG(Verb.High, "Pure Path to Latest: " + PathToUpperLatest);
            LOG(Verb.High, "Pure Path to History: " + PathToUpperHistory);

            //Get a list of original filenames that have changed i.e. files that were deleted later that should be left deleted
            List<int> OldList = new List<int>();            
            // Builds OldList from the indexes of METADATA_CHANGED entries whose name equals the
            // timestamp-stripped name of some DELETED entry. These entries are skipped during the
            // revert. Example: entry 2 is METADATA_CHANGED for L\a.txt, and entry 5 is DELETED for
            // a name that RemoveTimeStamp turns into L\a.txt, so 2 is added. An index can appear
            // more than once; Contains still works. The nested scan is quadratic in the entry
            // count.
            for (int i = 0; i < xTrace.ConsEntries.Count; i++)            
            {
                if (xTrace.ConsEntries [i].ChangeType == Definitions.ConsistencyTrace.METADATA_CHANGED)
                {
                    //Find matching filenames
                    for (int j = 0; j < xTrace.ConsEntries.Count; j++)
                    {
                        if (xTrace.ConsEntries[j].ChangeType == Definitions.ConsistencyTrace.DELETED)
                        {
                            // RemoveTimeStamp is applied only to the DELETED entry's name. The
                            // METADATA_CHANGED name is compared as stored, with case-sensitive
                            // string equality.
                            if (WhCopyUtilities.RemoveTimeStamp(xTrace.ConsEntries[j].FileName) == xTrace.ConsEntries[i].FileName)
                            {
                                OldList.Add(i);
                            }
                        }
                    }
                }
            }

            //Do The Revert
            for (int i = xTrace.ConsEntries.Count-1; i > -1; i--)
            {

                //Check that the file wasnt moved later. i.e. was the same file all along
                if (!OldList.Contains(i))
                {   
                    try
                    {
                        #region Revert

                        // Null entries are skipped without counting as an error.
                        if (xTrace.ConsEntries[i] != null)
                        {
                            //Create Entry Struct
                            XMLConsistencyEntry xEntry = new XMLConsistencyEntry(xTrace.ConsEntries[i].ChangeType,
                                                                             xTrace.ConsEntries[i].FileName,
                                                                             xTrace.ConsEntries[i].OldFileName,
                                                                             xTrace.ConsEntries[i].Exceptions,
                                                                             xTrace.ConsEntries[i].PreviousSnapshotTime);
                            // temp joins the exception paths only for the log line; for p1 and p2
                            // it becomes "p1, p2, ".
                            string temp = "";
                            if (xEntry.Exceptions.Count > 0)
                            {
                                foreach (string s in xEntry.Exceptions)
                                {
                                    temp = temp + s + ", ";
                                }
                            }

                            LOG(Verb.Low, "Doing: " + xEntry.ChangeType.ToString() + ", " + xEntry.FileName + ", " + xEntry.OldFileName + ", " + xEntry.previousSnapshotTime + ", " + xEntry.PreviousSnapshotTime.ToString() + ", " + temp);

                            // path is the module's recovered-files folder, one level above the
                            // upper destination. Anything that would be overwritten, or that must
                            // leave Latest, is moved there with Replace(PathToUpperLatest, path).
                            // It is rebuilt for each entry but is the same every time.
                            string path = XMLFileUtilities.GetUpperDestPath(this.InternalModule.IncludeList[0], this.InternalModule.SpecialFolder);
                            path = path.Substring(0, path.LastIndexOf('\\'));
                            path = path + "\\" + ProductBrandManager.WORMHOLE_SUBDIR + "\\" + FileNames.Default.RECOVERED_FILES + "\\" + InternalModule.ModuleName;
                            switch (xTrace.ConsEntries[i].ChangeType)
                            {
                                // CREATED: undoes an addition. RevertAdditionWithExceptions first
                                // handles the contents using the entry's exception list. With no
                                // exceptions, the directory at FileName is then deleted outright.
                                // Otherwise RemoveDirectory is tried on each exception path and
                                // then on FileName itself, and its errors are ignored.
                                case Definitions.ConsistencyTrace.CREATED: 
                                    WhCopyUtilities.RevertAdditionWithExceptions(xEntry.FileName, PathToUpperLatest, path, xEntry.Exceptions); //We move files that were not recovered to the delete folder, and delete empty directories. We use the exception list to do this
                                    if (xEntry.Exceptions.Count == 0 && WhCopyUtilities.DirectoryExists(xEntry.FileName))
                                    {
                                        WhCopyUtilities.Win32DeleteDirectory(xEntry.FileName);         
                                    }
                                    else if (WhCopyUtilities.DirectoryExists(xEntry.FileName))
                                    {
                                        //Delete empty directories that could exist due to the recovery exceptions
                                        foreach (string excepPath in xEntry.Exceptions)
                                        {
                                            try
                                            {
                                                WhCopyUtilities.RemoveDirectory(WhCopyUtilities.ConvertToUNC(excepPath));
                                            }
                                            catch { }
                                        }
                                        try
                                        {
                                            WhCopyUtilities.RemoveDirectory(WhCopyUtilities.ConvertToUNC(xEntry.FileName));
                                        }
                                        catch { }
                                    }
                                    break;

                                // LAST_CHANGE: xEntry.FileName is a timestamped copy, and
                                // pureFileNameCreate is that name with RemoveTimeStamp applied.
                                // The copy is looked for in Latest first, then at the same
                                // relative path in History. Whatever holds the plain name now is
                                // moved into the recovered folder, and then the copy and its
                                // signature are moved back onto the plain name.
                                case Definitions.ConsistencyTrace.LAST_CHANGE:
                                    string pureFileNameCreate = WhCopyUtilities.RemoveTimeStamp(xEntry.FileName); //To delete version from history in case it is there
                                    if (WhCopyUtilities.FileExists(xEntry.FileName))
                                    {
                                        if (WhCopyUtilities.FileExists(pureFileNameCreate)) //Can be in history because something else took that name
                                        {
                                            WhCopyUtilities.FileSafeMove(pureFileNameCreate, pureFileNameCreate.Replace(PathToUpperLatest, path));
                                        }
                                        WhCopyUtilities.FileSafeMove(xEntry.FileName, pureFileNameCreate);
                                        // The copy's signature replaces everything after the last
                                        // dot with .csdsig and moves to the plain name plus
                                        // .csdsig. Example: L\x.v has the signature L\x.csdsig. A
                                        // name without a dot makes Substring throw, and the entry
                                        // fails through the per-entry catch.
                                        if (WhCopyUtilities.FileExists(xEntry.FileName.Substring(0, xEntry.FileName.LastIndexOf('.')) + ".csdsig"))
                                        {
                                            WhCopyUtilities.FileSafeMove(xEntry.FileName.Substring(0, xEntry.FileName.LastIndexOf('.')) + ".csdsig", pureFileNameCreate + ".csdsig");
                                        }
                                    }
                                    else if (WhCopyUtilities.FileExists(xEntry.FileName.Replace(PathToUpperLatest, PathToUpperHistory)))
                                    {
                                        //If File in History
                                        if (WhCopyUtilities.FileExists(pureFileNameCreate)) //Can be in history because something else took that name
                                        {
                                            WhCopyUtilities.FileSafeMove(pureFileNameCreate, pureFileNameCreate.Replace(PathToUpperLatest, path));
                                        }
                                        WhCopyUtilities.FileSafeMove(xEntry.FileName.Replace(PathToUpperLatest, PathToUpperHistory), pureFileNameCreate);
                                        // The same signature rule, applied to the History copy.
                                        string sigFile = xEntry.FileName.Replace(PathToUpperLatest, PathToUpperHistory);
                                        sigFile = sigFile.Substring(0, sigFile.LastIndexOf('.')) + ".csdsig";
                                        if(WhCopyUtilities.FileExists(sigFile))
                                        {
                                            WhCopyUtilities.FileSafeMove(sigFile, pureFileNameCreate + ".csdsig");
                                        }
                                    }
                                    break;

                                // VERSIONED: the plain name is found by cutting off the last five
                                // dash-separated parts, so L\r.doc-p1-p2-p3-p4-p5 gives L\r.doc.
                                // With fewer than five dashes Substring throws and the entry
                                // fails. The stored version comes from the first source found in
                                // this order: the Latest file, the History file, a Latest .dlt, a
                                // History .dlt. All six candidate files are then deleted.
                                case Definitions.ConsistencyTrace.VERSIONED:
                                    string pureFileName = xEntry.FileName.Substring(0, xEntry.FileName.LastIndexOf('-'));
                                    pureFileName = pureFileName.Substring(0, pureFileName.LastIndexOf('-'));
                                    pureFileName = pureFileName.Substring(0, pureFileName.LastIndexOf('-'));
                                    pureFileName = pureFileName.Substring(0, pureFileName.LastIndexOf('-'));
                                    pureFileName = pureFileName.Substring(0, pureFileName.LastIndexOf('-'));

                                    //Some versions stored the signature file in a different way. Try to move that version back
                                    string signatureFile = pureFileName + ".csdsig";

                                    string file = xEntry.FileName;
                                    // sig and dlt replace the part after the last dot of the entry
                                    // name. Each of the three candidates has a History twin made
                                    // by prefix replacement.
                                    string sig = xEntry.FileName.Substring(0, xEntry.FileName.LastIndexOf('.')) + ".csdsig";
                                    string dlt = xEntry.FileName.Substring(0, xEntry.FileName.LastIndexOf('.')) + ".dlt";
                                    string fileHistory = file.Replace(PathToUpperLatest, PathToUpperHistory);
                                    string sigHistory = sig.Replace(PathToUpperLatest, PathToUpperHistory);
                                    string dltHistory = dlt.Replace(PathToUpperLatest, PathToUpperHistory);
                                    if (WhCopyUtilities.FileExists(pureFileName)) //Something else took that name, move it to deleted
                                    {
                                        // The occupant is moved aside only when one of the four
                                        // stored sources exists. Its old signature at
                                        // signatureFile is deleted, which leaves that name free
                                        // for the restored signature.
                                        if (WhCopyUtilities.FileExists(file) || WhCopyUtilities.FileExists(fileHistory) || WhCopyUtilities.FileExists(dlt) || WhCopyUtilities.FileExists(dltHistory)) //We only want to move something else if it is backup, otherwise it is an unintentionally moved file later that will be sent to the back folder later
                                        {
                                            WhCopyUtilities.FileSafeMove(pureFileName, pureFileName.Replace(PathToUpperLatest, path));
                                            if (WhCopyUtilities.FileExists(signatureFile)) //Its signature belongs to the moved file, delete it
                                            {
                                                WhCopyUtilities.FileDelete(signatureFile);
                                            }
                                        }
                                    }
                                    // Only one source is restored, checked in the order Latest
                                    // file, History file, Latest delta, History delta. If none
                                    // exists, nothing is restored, but the cleanup below still
                                    // runs.
                                    if (WhCopyUtilities.FileExists(file))
                                    {
                                        WhCopyUtilities.FileSafeMove(file, pureFileName);                                      
                                        if (WhCopyUtilities.FileExists(sig))
                                        {
                                            WhCopyUtilities.FileSafeMove(sig, signatureFile);
                                        }
                                    }
                                    else if (WhCopyUtilities.FileExists(fileHistory))
                                    {
                                        WhCopyUtilities.FileSafeMove(fileHistory, pureFileName);
                                        if (WhCopyUtilities.FileExists(sigHistory))
                                        {
                                            WhCopyUtilities.FileSafeMove(sigHistory, signatureFile);
                                        }

                                    }
                                    else if (WhCopyUtilities.FileExists(dlt))
                                    {
                                        //Restore delta file and put it in history
                                        string outputPath = pureFileName.Replace(PathToUpperLatest, path);

                                        List<String> items;
                                        bool Deleted = false;

                                        // RestoreDeltaFile receives the recovered-folder twin of
                                        // the plain name as outputPath, the delta file and the
                                        // plain name. On FAILED, the returned messages are joined
                                        // with CRLF into the thrown exception, which the per-entry
                                        // catch reports as the revert error.
                                        Result restoreresult = Session.RestoreDeltaFile(outputPath, dlt, pureFileName, out items, ref Deleted);
                                        if (restoreresult == Result.FAILED)
                                        {
                                            string err = "";
                                            foreach (string it in items)
                                            {
                                                err = err + it + "\r\n";
                                            }
                                            throw new Exception("Cannot restore delta file " + dlt + ": " + err);
                                        }
                                    }
                                    else if (WhCopyUtilities.FileExists(dltHistory))
                                    {
                                        //Restore delta file and put it in history
                                        string outputPath = pureFileName.Replace(PathToUpperLatest, path);

                                        List<String> items;
                                        bool Deleted = false;

                                        // The same delta restore, reading the History copy of the
                                        // delta.
                                        Result restoreresult = Session.RestoreDeltaFile(outputPath, dltHistory, pureFileName, out items, ref Deleted);

                                        if (restoreresult == Result.FAILED)
                                        {
                                            string err = "";
                                            foreach (string it in items)
                                            {
                                                err = err + it + "\r\n";
                                            }
                                            throw new Exception("Cannot restore delta file " + dltHistory + ": " + err);
                                        }
                                    }
                                    // The cleanup runs only when nothing above threw. Afterwards
                                    // no stored version, signature or delta of this entry remains
                                    // in Latest or History.
                                    if (WhCopyUtilities.FileExists(file))
                                    {
                                        WhCopyUtilities.FileDelete(file);
                                    }
                                    if (WhCopyUtilities.FileExists(sig))
                                    {
                                        WhCopyUtilities.FileDelete(sig);
                                    }
                                    if (WhCopyUtilities.FileExists(dlt))
                                    {
                                        WhCopyUtilities.FileDelete(dlt);
                                    }
                                    if (WhCopyUtilities.FileExists(fileHistory))
                                    {
                                        WhCopyUtilities.FileDelete(fileHistory);
                                    }
                                    if (WhCopyUtilities.FileExists(sigHistory))
                                    {
                                        WhCopyUtilities.FileDelete(sigHistory);
                                    }
                                    if (WhCopyUtilities.FileExists(dltHistory))
                                    {
                                        WhCopyUtilities.FileDelete(dltHistory);
                                    }
                                    break;
                                // METADATA_CHANGED: moves the file, or the whole directory, out of
                                // Latest into the recovered folder. For a directory, a missing
                                // parent of the target is created. Otherwise an existing target is
                                // deleted first so the move does not meet an existing directory.
                                case Definitions.ConsistencyTrace.METADATA_CHANGED:
                                    if (WhCopyUtilities.FileExists(xEntry.FileName))
                                    {
                                        WhCopyUtilities.FileSafeMove(xEntry.FileName, xEntry.FileName.Replace(PathToUpperLatest, path));
                                    }
                                    else if (WhCopyUtilities.DirectoryExists(xEntry.FileName)) 
                                    {
                                        string destinto = WhCopyUtilities.RemoveFinalSlashFromPath(xEntry.FileName.Replace(PathToUpperLatest, path));

                                        //Create directories if parent does not exist
                                        if (!WhCopyUtilities.DirectoryExists(WhCopyUtilities.PathGetDirectoryName(destinto)))
                                        {
                                            WhCopyUtilities.CreateDirectories(WhCopyUtilities.PathGetDirectoryName(destinto));
                                        }

                                        //If the directory exisist now which would have been renamed, delete it
                                        else if (WhCopyUtilities.DirectoryExists(destinto))
                                        {
                                            WhCopyUtilities.Win32DeleteDirectory(destinto);
                                        }

                                        //Move the directory back
                                        WhCopyUtilities.MoveFile(WhCopyUtilities.ConvertToUNC(xEntry.FileName), WhCopyUtilities.ConvertToUNC(destinto));
                                    }
                                    break;

                                // METADATA_AND_LAST_CHANGE_UPDATE: the file is moved to the
                                // recovered folder if present, and FileName plus .csdsig is
                                // deleted. Here the signature name is appended to the full name
                                // instead of replacing the extension.
                                case Definitions.ConsistencyTrace.METADATA_AND_LAST_CHANGE_UPDATE 
                                    : if (WhCopyUtilities.FileExists(xEntry.FileName))
                                    {
                                        WhCopyUtilities.FileSafeMove(xEntry.FileName, xEntry.FileName.Replace(PathToUpperLatest, path));
                                    }
                                    if (WhCopyUtilities.FileExists(xEntry.FileName + ".csdsig"))
                                    {
                                        WhCopyUtilities.FileDelete(xEntry.FileName + ".csdsig");
                                    }

                                    break;
                                // DELETED: works like LAST_CHANGE but moves no signatures. The
                                // timestamped copy goes back onto its plain name from Latest, or
                                // else from History. A file already holding the plain name is
                                // moved into the recovered folder at the twin of xEntry.FileName,
                                // the timestamped name.
                                case Definitions.ConsistencyTrace.DELETED:
                                    string pureFileNameDeleted = WhCopyUtilities.RemoveTimeStamp(xEntry.FileName); //To delete version from history in case it is there
                                    if (WhCopyUtilities.FileExists(xEntry.FileName))
                                    {
                                        if (WhCopyUtilities.FileExists(pureFileNameDeleted)) //Can be in history because something else took that name
                                        {
                                            WhCopyUtilities.FileSafeMove(pureFileNameDeleted, xEntry.FileName.Replace(PathToUpperLatest, path));
                                        }
                                        WhCopyUtilities.FileSafeMove(xEntry.FileName, pureFileNameDeleted);
                                    }
                                    else if (WhCopyUtilities.FileExists(xEntry.FileName.Replace(PathToUpperLatest, PathToUpperHistory)))
                                    {
                                        if (WhCopyUtilities.FileExists(pureFileNameDeleted)) //Can be in history because something else took that name
                                        {
                                            WhCopyUtilities.FileSafeMove(pureFileNameDeleted, xEntry.FileName.Replace(PathToUpperLatest, path));
                                        }
                                        WhCopyUtilities.FileSafeMove(xEntry.FileName.Replace(PathToUpperLatest, PathToUpperHistory), pureFileNameDeleted);
                                    }
                                    break;

                                // METADATA_AND_LAST_CHANGE_REVERTED: RecoverDeletedDirectory gets
                                // the History twin and the Latest path, and
                                // RecoverDeletedFromLatest gets the Latest path. Both receive the
                                // entry's PreviousSnapshotTime.
                                case Definitions.ConsistencyTrace.METADATA_AND_LAST_CHANGE_REVERTED:

                                    string FileNameHistory = xEntry.FileName.Replace(PathToUpperLatest, PathToUpperHistory);
                                    WhCopyUtilities.RecoverDeletedDirectory(FileNameHistory, xEntry.FileName, xEntry.PreviousSnapshotTime);                                   
                                    WhCopyUtilities.RecoverDeletedFromLatest(xEntry.FileName, xEntry.PreviousSnapshotTime);

                                    break;
                                // RENAMED: a directory at the new name is copied into the
                                // recovered folder, replacing any earlier copy there, and is then
                                // deleted from Latest. Then the old name is recovered from History
                                // and Latest as of PreviousSnapshotTime. The reused
                                // FileNameHistory variable is the one declared in the previous
                                // case, since all cases share the switch scope.
                                case Definitions.ConsistencyTrace.RENAMED: 
                                    //Move original one to whatever path wormhole sees it as
                                    if (WhCopyUtilities.DirectoryExists(xEntry.FileName))
                                    {
                                        string newPath = xEntry.FileName.Replace(PathToUpperLatest, path);
                                        if (WhCopyUtilities.DirectoryExists(newPath))
                                            WhCopyUtilities.Win32DeleteDirectory(newPath);
                                        // Copy then delete, after removing any previous recovered
                                        // copy, so the recovered folder holds only this
                                        // directory's contents.
                                        WhCopyUtilities.Win32RawCopyDirectory(xEntry.FileName, newPath);
                                        WhCopyUtilities.Win32DeleteDirectory(xEntry.FileName);
                                    }

                                    //Recover the original files that were deleted because there was another file already there until this point
                                    FileNameHistory = xEntry.OldFileName.Replace(PathToUpperLatest, PathToUpperHistory);
                                    WhCopyUtilities.RecoverDeletedDirectory(FileNameHistory, xEntry.OldFileName, xEntry.PreviousSnapshotTime);                             
                                    WhCopyUtilities.RecoverDeletedFromLatest(xEntry.OldFileName, xEntry.PreviousSnapshotTime);
                                    break;
                            }
                        }

                        #endregion
                    }
                    catch (Exception ex)
                    {
                        //If the consistency tracker can not find and revert the file we record it as an error in the remoting host and email the user at the end.
                        if (!errors)
                        {
                            // Only the first failing entry is reported through UpdateStatus, with
                            // code 4208, its file name and its change type, and only it is logged
                            // in detail. Later failures are swallowed but do not change the
                            // result, since errors is already true.
                            UpdateStatus(Definitions.Sev.Error, System.Reflection.MethodInfo.GetCurrentMethod().Name, xTrace.ConsEntries[i].FileName + ", " + xTrace.ConsEntries[i].ChangeType.ToString(), Definitions.Status.None, 4208, ex);
                            try
                            {
                                // Logs whether the entry's name and its timestamp-stripped name
                                // exist. A failure while logging is itself logged and does not
                                // hide the original error.
                                string RECO_ERROR_REVERT_CONSISTENCY_FILE_PATH = Common.WhCopyUtilities.RemoveTimeStamp(xTrace.ConsEntries[i].FileName);//To delete version from history in case it is there
                                LOG(Verb.High, "CHANGE TYPE: " + xTrace.ConsEntries [i].ChangeType);
                                LOG(Verb.High, "FILE NAME: " + xTrace.ConsEntries[i].FileName);
                                LOG(Verb.High, "OLD FILENAME: " + xTrace.ConsEntries [i].OldFileName);
                                LOG(Verb.High, Common.WhCopyUtilities.FileExists(xTrace.ConsEntries[i].FileName).ToString());
                                LOG(Verb.High, Common.WhCopyUtilities.FileExists(RECO_ERROR_REVERT_CONSISTENCY_FILE_PATH).ToString());
                            }
                            catch (Exception e)
                            {
                                LOG(Verb.High, "EXCEPTION: " + e.Message + ", " + e.StackTrace);
                            }
                            errors = true;
                        }
                        
                    }
                }

            }



            // false means at least one entry failed. Entries that succeeded stay reverted, because
            // nothing is rolled back.
            if (errors)
            {
                LOG(Verb.High, "Finished Revert with errors");
                return false;
            }
            LOG(Verb.High, "Finished Revert without errors");
            return true;
        }
        #endregion
    }
}
