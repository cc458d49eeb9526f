/*
 * Keeps an in-memory cache of each module's snapshot results and uses it to trim, delete, undelete
 * and physically clean up backup snapshots on the attached destination drive. The public requests
 * DeleteSnapshot, UndeleteSnapshots and TrimSnapshots first change the results store through
 * XMLResultsCollectionFile and then mirror that change in ResultsCache. When a store call fails,
 * they reload the whole cache. DoMaintenance runs when a schedule matches or when forced: it
 * locates the drive, picks the due modules, removes the tree of the newest snapshot marked Deleted
 * but not Maintained, then marks snapshots Maintained and deletes old change and error log files.
 * Shared state is the cache, guarded by ResultsCacheLock for rebuilds and some edits, plus public
 * abort, force and busy flags that callers set or read.
 */
using System;
using System.Collections.Generic;
using Wormhole.Common;
using Wormhole.Common.Properties;

namespace Wormhole.ServiceEngine
{
    class Maintenance : IDisposable
    {
        /// <summary>
        /// Pairs a results entry with a size change and the name of the module it belongs to.
        /// </summary>
        private class ResultsData
        {
            public XMLResults xResults;
            public long SizeChange;
            public string ModuleName;
        }

        //#################################################################################
        //#################################################################################
        //OBJECTS
        //#################################################################################
        //#################################################################################

        private Object ResultsCacheLock;
        /// <summary>
        /// Maps module name to that module's results. A module appears only if its store held at
        /// least one entry when the cache was loaded, so every lookup below checks both ContainsKey
        /// and a non-zero count. The code treats the last list entry as the newest snapshot.
        /// </summary>
        private Dictionary<string, XMLResultsCollection> ResultsCache;
        private XMLMaster xMaster;
        /// <summary>
        /// Lock and log come from the caller, so trace lines written here and by the caller's other
        /// users of the same lock are serialized into one file.
        /// </summary>
        private Object WriteToLogLock;
        private WhLogFile ErrorLog;
        /// <summary>
        /// Holds, per module, the time its last maintenance pass finished or was found to have
        /// nothing to do. DoMaintenance reads it to decide whether a schedule missed in the
        /// previous 15 minutes still needs a catch-up run.
        /// </summary>
        private SortedDictionary<string, DateTime> LastMaintenanceSuccess;
        private List<UNCAccessWithCredentials> CredentialsList;
        /// <summary>
        /// Set by DoMaintenance from the drive lookup. While it is null, GetGlobalDestinationPath
        /// returns an empty string, so paths are only built after DoMaintenance has found a drive.
        /// </summary>
        private LogicalDrive ChosenDrive;
        /// <summary>
        /// Checked on every step of the DoMaintenance snapshot loop and passed by reference into
        /// the tree delete. Setting it to true stops a pass in progress. DoMaintenance clears it at
        /// the start and in its finally block.
        /// </summary>
        public bool AbortMaintenance;
        /// <summary>
        /// One-shot request: the next DoMaintenance call runs every module regardless of schedule
        /// and then resets this to false.
        /// </summary>
        public bool ForceMaintenance;
        /// <summary>
        /// True only while DoMaintenance is inside its try block. The finally block always clears
        /// it.
        /// </summary>
        public bool DoingMaintenance;

        //#################################################################################
        //#################################################################################
        //CONSTRUCTORS / INTERFACE
        //#################################################################################
        //#################################################################################

        public Maintenance()
        {
        }

        //constructor
        public Maintenance(XMLMaster PassMaster, ref Object WriteToLogLock,ref WhLogFile ErrorLog, List<UNCAccessWithCredentials> CredentialsList)
        {
            // The lock, master, log and lock object are assigned before the first
            // GetFullSnapshotList call because that call locks ResultsCacheLock, reads
            // xMaster.ModuleList and may trace through the error log.
            ResultsCacheLock = new Object();
            xMaster = PassMaster;
            this.WriteToLogLock = WriteToLogLock;
            this.ErrorLog = ErrorLog;
            ChosenDrive = null;

            GetFullSnapshotList();
            AbortMaintenance = false;
            ForceMaintenance = false;
            DoingMaintenance = false;
            LastMaintenanceSuccess = new SortedDictionary<string, DateTime>();
            this.CredentialsList = CredentialsList;

            //Initialize the local support
            GetFullSnapshotList();
        }

        /// <summary>
        /// Asks any running maintenance pass to stop, then drops the cache. Any later call that
        /// reads ResultsCache would then fail on the null dictionary.
        /// </summary>
        public void Dispose()
        {
            FTRACE("DISPOSING MAINTENANCE CLASS");
            AbortMaintenance = true;
            ForceMaintenance = false;
            // Gives a DoMaintenance loop, which polls AbortMaintenance once per snapshot step, two
            // seconds to notice the flag before the cache is cleared.
            System.Threading.Thread.Sleep(2000);
            ResultsCache = null;
        }

        //FTRACE send the line to the error log
        private void FTRACE(string LogText)
        {
            lock (WriteToLogLock)
            {
                // Writes one line with a date from ToShortDateString, which follows the current
                // culture, and a zero-padded time such as 09:05:03, followed by the text and CRLF.
                // The shared lock keeps lines from interleaving.
                ErrorLog.FileWrite("6| " + DateTime.Now.ToShortDateString() + " " + DateTime.Now.Hour.ToString("00") + ":" + DateTime.Now.Minute.ToString("00") + ":" + DateTime.Now.Second.ToString("00") + "~ TRACE^ " + LogText + "\r\n", true);
            }
        }

        public void UpdateXMLMaster( XMLMaster xMaster )
        {
            // Swapping under the cache lock means a full cache rebuild in progress finishes
            // against a single master. The cache itself is not reloaded here, so new modules
            // appear only after the next full reload.
            lock ( ResultsCacheLock )
            {
                this.xMaster = xMaster;
            }
        }
        //#################################################################################
        //METHOD SUPPORT
        //#################################################################################

        private string GetGlobalDestinationPath( string UNCPath,string ProcessID, string ProcessName, string DestinationFolder)
        {
            // Without a drive from DoMaintenance there is no root to build from, and the empty
            // string propagates into the caller's paths.
            if (ChosenDrive == null)
            {
                return "";
            }

            string ServerName;

            // Only the part after the first backslash is kept. For example, "HOST\ABCDEFGH" gives
            // "ABCDEFGH", while a name with no backslash is used whole.
            if (ProcessName.IndexOf('\\') > -1)
            {
                ServerName = ProcessName.Substring(ProcessName.IndexOf('\\') + 1);
            }
            else
            {
                ServerName = ProcessName;
            }

            //LIMIT THE SERVER NAME TO 6 CHARACTERS
            if (ServerName.Length > 6)
            {
                // Continuing the example, "ABCDEFGH" becomes "ABCDEF". With ProcessID "42", the
                // final folder is "ABCDEF_42" under ProductBrandManager.ROOT_DEST.
                ServerName = ServerName.Substring(0, 6);
            }

            // An empty UNC path falls back to the drive's DeviceID as the root. Otherwise the UNC
            // path gets a trailing slash and the same tail is appended. DestinationFolder is
            // inserted only when it is non-empty.
            if (UNCPath == "")
            {
                //OBSOLETE WAY
                return ChosenDrive.DeviceID + "\\" + (DestinationFolder != "" ? DestinationFolder + "\\" : "") + ProductBrandManager.ROOT_DEST + "\\" + ServerName + "_" + ProcessID;
                
            }
            //NEW WAY
            return WhCopyUtilities.AddFinalSlashToPath(UNCPath) + (DestinationFolder != "" ? DestinationFolder + "\\" : "") + ProductBrandManager.ROOT_DEST + "\\" + ServerName + "_" + ProcessID;
               
        }
        
        /// <summary>
        /// Reads the destination folder and frequency settings from the current master into the out
        /// parameters and returns its device name.
        /// </summary>
        private string GetMirrorDetails(out string CustomRoot, out int FrequencyHour, out int FrequencyMinute, out int FrequencyRetry)
        {
            CustomRoot = xMaster.rDestinationFolder;
            FrequencyHour = xMaster.rFrequencyHour;
            FrequencyMinute = xMaster.rFrequencyMinute;
            FrequencyRetry = xMaster.rFrequencyRetry;
            return xMaster.rDeviceName;
        }

        private void GetFullSnapshotList()
        {
            lock (ResultsCacheLock)
            {
                // Replaces the whole cache under the lock, so readers never see a half-built
                // dictionary swapped in. Every module is reloaded, not just the one that triggered
                // the rebuild.
                ResultsCache = new Dictionary<string, XMLResultsCollection>();

                XMLResultsCollection ModuleCollection = new XMLResultsCollection();
                string ErrorMessage;
                Exception RuleException;

                //Load results files into memory 
                foreach (XMLModule Module in xMaster.ModuleList)
                {
                    //Check to see if there are any results
                    if (XMLResultsCollectionFile.GetDocument(ref ModuleCollection, Module.ModuleName, -1, out ErrorMessage, out RuleException) == Definitions.ReturnResult.FAILED)
                    {
                        // A failed load is only traced. The count check below still runs, so a
                        // module whose load failed simply stays out of the cache.
                        FTRACE("Cannot get results file!!!! " + RuleException.Message + ", " + RuleException.StackTrace);
                    }

                    //add in
                    if (ModuleCollection.ResultsList.Count > 0)
                    {
                        ResultsCache.Add(Module.ModuleName, ModuleCollection);
                    }

                    // A fresh collection for each module means the one just stored in the cache is
                    // not reused for the next module's load.
                    ModuleCollection = new XMLResultsCollection();
                }
            }
        }

        /// <summary>
        /// Brings one module's cached list up to date by appending only entries newer than the
        /// newest cached one. If the module has no cached entries, it falls back to a full reload
        /// of every module.
        /// </summary>
        private void UpdateSnapshotList(string ModuleName)
        {
            XMLResultsCollection ModuleCollection = new XMLResultsCollection();

            //empty or cleaned collection
            if (ResultsCache.ContainsKey(ModuleName) && ResultsCache[ModuleName].ResultsList.Count > 0)
            {
                lock (ResultsCacheLock)
                {
                    // Starts from the newest cached time. The store is asked for results using
                    // this time, and anything not strictly later is ignored below.
                    DateTime CheckTime = ResultsCache[ModuleName].ResultsList[ResultsCache[ModuleName].ResultsList.Count - 1].SnapshotTime;

                    Exception RuleException;
                    if (XMLResultsCollectionFile.GetDocumentTimeStamp(ref ModuleCollection, ModuleName, CheckTime, out RuleException) == Definitions.ReturnResult.FAILED)
                    {
                        FTRACE("Cannot get results file!!!! " + RuleException.Message + ", " + RuleException.StackTrace);
                    }
                    else if (ModuleCollection.ResultsList.Count  > 0)
                    {
                        foreach (XMLResults xResults in ModuleCollection.ResultsList)
                        {
                            // CheckTime advances after each append, so entries must arrive in
                            // rising time order to be taken. For example, cached newest T, fetched
                            // T-1, T+1, T+2 appends T+1 and T+2. A later T+1 duplicate would be
                            // skipped.
                            if (xResults.SnapshotTime.CompareTo(CheckTime) > 0)
                            {
                                ResultsCache[ModuleName].ResultsList.Add(xResults);
                                CheckTime = ResultsCache[ModuleName].ResultsList[ResultsCache[ModuleName].ResultsList.Count - 1].SnapshotTime;
                            }
                        }
                    }
                }
            }
            else //Empty module collection - first time to check for it
            {
                // A full reload rebuilds the cache for all modules, so a module whose results
                // appear for the first time is picked up here.
                GetFullSnapshotList();
            }
        }



        /// <summary>
        /// Picks the oldest snapshot that is neither Maintained nor Deleted, but only when a second
        /// such snapshot exists after it. ChangeInHistory is read from that second snapshot, not
        /// from the one returned.
        /// </summary>
        private XMLResults OldestSnapshot(string ModuleName, out long ChangeInHistory)
        {
            ChangeInHistory = 0;
            

            if (ResultsCache.ContainsKey(ModuleName) && ResultsCache[ModuleName].ResultsList.Count > 0)
            {
                //check to see if there is more than 1 snapshot and that the latest snapshot can be set to maintained
                bool FirstFlag = false;
                XMLResults FirstSnapshot = null;

                //From start - get the 2 snapshots
                foreach (XMLResults xRes in ResultsCache[ModuleName].ResultsList)
                {
                    // Entries already deleted or maintained are passed over, so repeated calls
                    // move forward through the list as MarkOldestForMaintenance flags each
                    // returned entry Deleted.
                    if ((!xRes.Maintained) && (!xRes.Deleted))
                    {

                        //second snapshot - all done
                        if (FirstFlag)
                        {
                            if (xRes.SnapshotResult == Definitions.OperationResults.DELETED)
                            {
                                // If the next live snapshot was itself a deleted run, the reported
                                // freed size is 0. For example, live entries A (complete) and B
                                // (DELETED result) return A with a size of 0.
                                ChangeInHistory = 0;
                            }
                            else
                            {
                                ChangeInHistory = xRes.ChangeInHistory;
                            }
                            // Returning as soon as the second live entry is seen keeps the newest
                            // live snapshot from ever being chosen. With only one live entry, the
                            // method falls through to null.
                            return FirstSnapshot;
                        }
                        else
                        {
                            FirstSnapshot = xRes;
                            FirstFlag = true;
                        }
                    }
                }
            }
            // Null is returned for a missing or empty module, or when fewer than two live
            // snapshots remain.
            return null;
        }

        /// <summary>
        /// Returns the bytes freed by deleting the oldest live snapshot. It returns -1 when the
        /// store delete fails (after the cache is reloaded) or when no snapshot qualifies. The
        /// size loop stops on -1.
        /// </summary>
        private long MarkOldestForMaintenance(string ModuleName)
        {
            SortedList<DateTime, ResultsData> ResultsToClean = new SortedList<DateTime, ResultsData>();
            long ChangeInHistory;

            // The size comes back through the out parameter. A null result ends the size loop in
            // TrimSnapshots through the -1 path below.
            XMLResults oldest = OldestSnapshot(ModuleName, out ChangeInHistory);

            if (oldest != null)
            {
                Exception Ex;
                FTRACE("Deleting: " + ModuleName + ": " + oldest.SnapshotTime.ToString() + ", Size = " + ChangeInHistory);

                // The store is changed first. The cache flag is set only after the store reports
                // success, so the cache never shows a deletion the store lacks.
                if (XMLResultsCollectionFile.DeleteSingleTimeStamp(oldest.SnapshotTime, ModuleName, out Ex) == Definitions.ReturnResult.SUCCEEDED)
                {
                    lock (ResultsCacheLock)
                    {
                        if (ResultsCache.ContainsKey(ModuleName) && ResultsCache[ModuleName].ResultsList.Count > 0)
                        {
                            foreach (XMLResults xRes in ResultsCache[ModuleName].ResultsList)
                            {
                                // Matched by exact SnapshotTime. Only the first match is flagged.
                                if (xRes.SnapshotTime == oldest.SnapshotTime)
                                {
                                    xRes.Deleted = true;
                                    break;
                                }
                            }
                        }
                    }
                    return ChangeInHistory;
                    
                }
                else
                {
                    FTRACE("EXCEPTION IN DELETE SINGLE TIMESTAMP: " + Ex.Message + ", " + Ex.StackTrace);
                    // After a failed store call the cache may disagree with the store, so the
                    // whole cache is reloaded from it.
                    GetFullSnapshotList();
                    return -1;
                }
            }
            else
            {
                FTRACE("OldestModuleResults = null");
            }
            return -1;
        }

       
      
        //#################################################################################
        //METHODS
        //#################################################################################


        public Definitions.ReturnResult DeleteSnapshot(string ModuleName, DateTime SnapshotTime)
        {
            // Marks every snapshot at or before SnapshotTime as deleted in the store and in the
            // cache. This happens only if a completed snapshot at or before that time leads the
            // module's list, ignoring entries whose result is DELETED.
            Exception Ex = new Exception();
            
            try
            {
                FTRACE("Received Delete Snapshot request: Modulename = " + ModuleName + ", Snapshot Time = " + SnapshotTime.ToString());

                //EXTREMELY CHECK THAT TRIMMING IS IN ORDER
                if (ResultsCache.ContainsKey(ModuleName) && ResultsCache[ModuleName].ResultsList.Count > 0)
                {
                    bool FoundCompletion = false;
                    foreach (XMLResults xRes in ResultsCache[ModuleName].ResultsList)
                    {
                        // The scan runs from the oldest entry and stops at the first entry that is
                        // neither qualifying nor a DELETED result. For example, with DELETED,
                        // COMPLETE(≤time) the delete proceeds, but with FAILED, COMPLETE(≤time) it
                        // stops at FAILED and nothing is deleted.
                        if (xRes.SnapshotTime.CompareTo(SnapshotTime) <= 0 && xRes.SnapshotResult == Definitions.OperationResults.COMPLETE)
                        {
                            //found suitable completion to mark snapshots before and including SnapshotTime
                            if (xMaster.LogTraces > 0)
                            {
                                FTRACE("Found: " + xRes.SnapshotTime.ToString());
                            }
                            FoundCompletion = true;
                            break;
                        }

                        if (xRes.SnapshotResult != Definitions.OperationResults.DELETED)
                        {
                            break;
                        }
                    }

                    if (!FoundCompletion)
                    {
                        // With no qualifying completion, nothing is deleted and success is still
                        // reported, so TrimSnapshots continues with its other rules.
                        return Definitions.ReturnResult.SUCCEEDED; //can be used if not trimming a timestamp number
                    }
                    else
                    {
                        FTRACE("Deleting from timestamp");

                        // The store deletes from this timestamp. The cache loop below then flags
                        // only entries up to and including SnapshotTime, stopping at the first
                        // later one.
                        if (XMLResultsCollectionFile.DeleteFromTimeStamp(SnapshotTime, ModuleName, out Ex) == Definitions.ReturnResult.SUCCEEDED)
                        {
                            FTRACE("Delete from timestamp returned success");

                            foreach (XMLResults xRes in ResultsCache[ModuleName].ResultsList)
                            {
                                if (xRes.SnapshotTime.CompareTo(SnapshotTime) > 0)
                                {
                                    break;
                                }
                                else
                                {
                                    if (!xRes.Deleted)
                                    {
                                        FTRACE("Marking " + xRes.SnapshotTime.ToString() + " as deleted");
                                        xRes.Deleted = true;
                                    }
                                }
                            }
                        }
                        else
                        {
                            FTRACE("Error in DeleteSnapshot: " + Ex.Message + ", " + Ex.StackTrace);

                            // On a store failure the cache is reloaded so it matches whatever the
                            // store now holds, and FAILED makes TrimSnapshots stop.
                            GetFullSnapshotList();

                            return Definitions.ReturnResult.FAILED;
                        }
                    }
                }
                else
                {
                    FTRACE("Cannot load any results");
                }
                return Definitions.ReturnResult.SUCCEEDED;
            }
            catch (Exception e)
            {
                FTRACE("Exception in Delete Snapshot: " + e.Message + ", " + e.StackTrace);
                return Definitions.ReturnResult.FAILED;
            }
        }

        /// <summary>
        /// Clears the deleted state for the module in the store and then in the cache. In the
        /// cache, only the leading run of entries that are Deleted but not yet Maintained is
        /// restored.
        /// </summary>
        public Definitions.ReturnResult UndeleteSnapshots(string ModuleName)
        {
            Exception Ex = new Exception();

            try
            {

                // The store is changed first. If it fails, the cache is reloaded instead of
                // edited.
                if (XMLResultsCollectionFile.UnDeleteAll(ModuleName, out Ex) == Definitions.ReturnResult.SUCCEEDED)
                {
                    if (ResultsCache.ContainsKey(ModuleName) && ResultsCache[ModuleName].ResultsList.Count > 0)
                    {
                        foreach (XMLResults xRes in ResultsCache[ModuleName].ResultsList)
                        {
                            // The walk stops at the first entry that is not deleted or has already
                            // been maintained. For example, Deleted, Deleted, Live, Deleted
                            // restores only the first two, and a Maintained entry at the front
                            // restores nothing.
                            if (!xRes.Deleted)
                            {
                                break;
                            }
                            else
                            {
                                if (!xRes.Maintained)
                                {
                                    xRes.Deleted = false;
                                }
                                else
                                {
                                    break;
                                }
                            }
                        }
                    }

                    FTRACE("Undeleted all for " + ModuleName);

                    return Definitions.ReturnResult.SUCCEEDED;
                }
                else
                {
                    FTRACE("Error in UnDeleteSnapshot: " + Ex.Message + ", " + Ex.StackTrace);
                    GetFullSnapshotList();
                    return Definitions.ReturnResult.FAILED;
                }
            }
            catch (Exception e)
            {
                FTRACE("Exception in UnDelete Snapshot: " + e.Message + ", " + e.StackTrace);
                return Definitions.ReturnResult.FAILED;
            }
        }

        /// <summary>
        /// Applies a module's age, count and size limits, in that order, to its cached snapshots
        /// after refreshing the cache. A module with all three settings at zero, or absent from the
        /// master, is left alone and success is returned.
        /// </summary>
        public Definitions.ReturnResult TrimSnapshots(string ModuleName)
        {
            try
            {
                FTRACE("Received Trim Snapshots request for " + ModuleName);
                // The refresh runs before the limits are read, so snapshots recorded since the
                // last load count toward the trim.
                UpdateSnapshotList(ModuleName);
                foreach (XMLModule xModule in xMaster.ModuleList)
                {
                    if (xModule.ModuleName == ModuleName)
                    {
                        // Any one positive setting enables trimming. Each rule below is then
                        // checked separately against its own non-zero value.
                        if (xModule.Details.TrimSnapshotsCount > 0 || xModule.Details.TrimSnapshotsTime > 0 || xModule.Details.TrimSnapshotsSize > 0)
                        {
                            FTRACE("Module has positive setting");
                            //TRIM BY TIME - CHECK TO FIND TIME

                            DateTime LatestValidCompletion = DateTime.MinValue;

                            if (ResultsCache.ContainsKey(ModuleName) && ResultsCache[ModuleName].ResultsList.Count > 0)
                            { 
                                //take max for process
                                if (xModule.Details.TrimSnapshotsTime != 0)
                                {
                                    FTRACE("Trimming Snapshots by AGE");
                                    // The search runs from the newest entry back to the first
                                    // COMPLETE one. If none exists, the age rule does nothing.
                                    for (int i = ResultsCache[ModuleName].ResultsList.Count - 1; i > -1; i--)
                                    {
                                        if (ResultsCache[ModuleName].ResultsList[i].SnapshotResult == Definitions.OperationResults.COMPLETE)
                                        {
                                            LatestValidCompletion = ResultsCache[ModuleName].ResultsList[i].SnapshotTime;
                                            FTRACE("Calculated date and time to subtract as " + LatestValidCompletion.ToString());
                                            break;
                                        }
                                    }

                                    // For example, with TrimSnapshotsTime 30, the cut-off is 30
                                    // days before the newest completed snapshot, not before the
                                    // current clock. DeleteSnapshot then removes everything at or
                                    // before the cut-off if a completion leads the list.
                                    if (LatestValidCompletion != DateTime.MinValue)
                                    {
                                        //Calculate the date that is > than x days
                                        DateTime DeleteBefore = LatestValidCompletion.Subtract(TimeSpan.FromDays(xModule.Details.TrimSnapshotsTime));
                                        FTRACE("Calculated Delete Before date as " + DeleteBefore.ToString());

                                        //if snapshots have been deleted correctly it will return ok
                                        if (DeleteSnapshot(ModuleName, DeleteBefore) == Definitions.ReturnResult.FAILED)
                                        {
                                            return Definitions.ReturnResult.FAILED;
                                        }
                                    }
                                }

                                if (xModule.Details.TrimSnapshotsCount != 0)
                                {
                                    // The count setting only produces a trace line. No snapshots
                                    // are removed for it.
                                    FTRACE("Trimming Snapshots by COUNT");
                                    //not implemented
                                }

                                if (xModule.Details.TrimSnapshotsSize != 0)
                                {
                                    FTRACE("Trimming Snapshots by SIZE");
                                    //FIND TOTAL SPACE USED
                                    bool MarkedForMaintenance = false;
                                    //CHECK FOR EXISTANCE OF 0 SIZE, (not marked for maintenance but deleted)
                                    foreach (XMLResults xResults in ResultsCache[ModuleName].ResultsList)
                                    {
                                        // Scans from the oldest entry. Entries that are both
                                        // deleted and maintained are skipped, a deleted but
                                        // unmaintained entry means a removal is already waiting
                                        // for DoMaintenance, and the first live entry ends the
                                        // scan. A pending removal skips the size rule so the same
                                        // space is not counted twice.
                                        if (!xResults.Maintained && xResults.Deleted)
                                        {
                                            MarkedForMaintenance = true;
                                            break;
                                        }
                                        else
                                        {
                                            if (!xResults.Deleted)
                                            {
                                                break;
                                            }
                                        }
                                    }

                                    if (!MarkedForMaintenance)
                                    {
                                        long TotalSize = 0;

                                        // Only the newest completed snapshot's SizeOfHistory is
                                        // taken, because the loop breaks after the first COMPLETE
                                        // found. If there is no completed snapshot, TotalSize
                                        // stays 0 and nothing is trimmed.
                                        for (int i = ResultsCache[ModuleName].ResultsList.Count - 1; i > -1; i--)
                                        {
                                            if (ResultsCache[ModuleName].ResultsList[i].SnapshotResult == Definitions.OperationResults.COMPLETE)
                                            {
                                                TotalSize += ResultsCache[ModuleName].ResultsList[i].SizeOfHistory;

                                                break;
                                            }
                                        }

                                        long AllowedSpace = (long)xModule.Details.TrimSnapshotsSize;
                                        // The setting is in megabytes. For example, 500 gives 500
                                        // × 1024 × 1024 = 524,288,000 bytes.
                                        AllowedSpace = AllowedSpace * 1024 * 1024;
                                        FTRACE("TotalSize = " + TotalSize + ", AllowedSpace = " + AllowedSpace );

                                        if (TotalSize > AllowedSpace)
                                        {
                                            // For example, a history of 600 MB against a 500 MB
                                            // limit leaves 100 MB to free. Snapshots of 40, 30 and
                                            // 35 MB are then marked, and the loop exits once the
                                            // remainder drops to -5 MB.
                                            long SizeToDelete = TotalSize - AllowedSpace;

                                            // Each pass removes one snapshot and subtracts its
                                            // reported size. A failed delete returns -1, which
                                            // ends the loop until the next trim request.
                                            while (SizeToDelete > 0)
                                            {
                                                FTRACE("Exceeded Size = " + SizeToDelete);
                                                long NewSize = MarkOldestForMaintenance(ModuleName);

                                                //error condition
                                                if (NewSize == -1)
                                                {
                                                    break;
                                                }
                                                // A return of 0 still makes progress, because that
                                                // snapshot is now flagged Deleted and the next call
                                                // moves on to the following live one. The loop ends
                                                // when OldestSnapshot runs out and -1 comes back.
                                                SizeToDelete -= NewSize;
                                            }
                                            FTRACE("Exited loop");
                                        }
                                    }
                                    else
                                    {
                                        FTRACE("Found Maintenance Pending");
                                    }
                                }
                            }
                        }
                    }
                }


                return Definitions.ReturnResult.SUCCEEDED;
            }
            catch (Exception Ex)
            {
                FTRACE("Exception in TrimSnapshots: " + Ex.Message + ", " + Ex.StackTrace);
                return Definitions.ReturnResult.FAILED;
            }
        }

        //DO MAINTENANCE - a wrapper for all the commands that are to be executed
        private bool CheckMaintenanceMatch(List<Schedule> Schedules, DateTime Time)
        {
            // A schedule matches only on an exact hour and minute on one of its listed weekdays,
            // so the caller must test each minute it wants covered.
            foreach (Schedule Sched in Schedules)
            {
                if (Sched.ScheduleType == Definitions.ScheduleType.MAINTENANCE)
                {
                    if (Time.Hour == Sched.StartHour)
                    {
                        if (Time.Minute == Sched.StartMinute)
                        {
                            if (Sched.Days.Contains(Time.DayOfWeek))
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }


        /// <summary>
        /// Runs one maintenance pass at CurrentTime and returns true only if at least one module
        /// was due and work was started. It returns false at once when no destination drive can be
        /// reached.
        /// </summary>
        public bool DoMaintenance(DateTime CurrentTime)
        {
            List<XMLModule> ModulesToCheck = new List<XMLModule>();
            
            bool Launched = false;
            
            // The drive lookup fills ChosenDrive, which every destination path below depends on,
            // and receives the master by reference.
            Exception Ex = new Exception("NULL");
            //GET THE CURRENT ATTACHED DEVICE
            if (XMLFileUtilities.GetAttachedDriveAuthenticate(ref xMaster, out ChosenDrive, true, CredentialsList, out Ex) == Definitions.ReturnResult.SUCCEEDED)
            {
                //FORCED MAINTENANCE
                if (ForceMaintenance)
                {
                    FTRACE("Forced Maintenance Detected");
                    foreach (XMLModule xModule in xMaster.ModuleList)
                    {
                        ModulesToCheck.Add (xModule);
                    }
                    // Forcing is one-shot: it is cleared here, before any module is processed, so
                    // a failure later in the pass does not repeat the forced run.
                    ForceMaintenance = false;
                }
                else //CHECK IF ITS THE TIME TO DO MAINTENACE
                {
                    foreach (XMLModule xModule in xMaster.ModuleList)
                    {
                        //Accept only if scheduled       
                        if (CheckMaintenanceMatch(xModule.Schedules, CurrentTime))
                        {
                            FTRACE("Maintenance Schedule Match for: " + xModule.ModuleName);
                            ModulesToCheck.Add(xModule);
                        }
                        else //check if in the past 15 minutes a maintenance had been scheduled
                        {
                            bool ScheduleMatch = false;
                            // Looks back 1 to 15 minutes for a missed slot. For example, with a
                            // 02:00 schedule and a call at 02:07, the 7-minute step matches.
                            for ( int i = 1; i < 16; i++ )
                            {
                                if (CheckMaintenanceMatch(xModule.Schedules, CurrentTime.Subtract(TimeSpan.FromMinutes(i) )))
                                {
                                    ScheduleMatch = true;
                                    break;
                                }
                            }

                            if (ScheduleMatch)
                            {
                                //the module had been scheduled in the previous 15 minutes, check to see if the last success is > 15 minutes
                                DateTime Last;
                                if (LastMaintenanceSuccess.TryGetValue(xModule.ModuleName, out Last))
                                {
                                    // The catch-up runs only if the last recorded success is older
                                    // than 15 minutes. For example, a success at 01:30 allows it,
                                    // while one at 02:01 blocks it, so a slot is not run twice.
                                    if (Last < CurrentTime.Subtract(TimeSpan.FromMinutes(15)))
                                    {
                                        FTRACE("Delayed Maintenance (1) Schedule Match for: " + xModule.ModuleName);
                                        ModulesToCheck.Add(xModule);
                                    }
                                }
                                else
                                {
                                    // A module with no recorded success yet, such as after a
                                    // service restart, always takes the catch-up run.
                                    FTRACE("Delayed Maintenance (2) Schedule Match for: " + xModule.ModuleName);
                                    ModulesToCheck.Add(xModule);
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                FTRACE("Cannot do maintenance: drive not connected");
                FTRACE("Cannot access drive. Exception = " + Ex.Message + ", " + Ex.StackTrace);
                //NO DRIVE DETECTED - NOTHING TO DO
                return false;
            }

            try
            {
                new XMLResultsCollection();
          
                // The flag is cleared before work starts, so an abort requested between passes
                // does not cancel this one.
                AbortMaintenance = false;
                if (ModulesToCheck.Count > 0)
                {
                    DoingMaintenance = true;
                    Launched = true;
                    // ENDED UP WITH THE ISSUE THAT IT WAS DELETING THE INCORRECT HISTORY 
                    // CAUSE WAS THE MAINTENANCE STARTING BEFORE THE SERVICE REALIZED THERE
                    // THE CACHE WAS NOT UPDATED CORRECTLY
                    //WAIT FOR INITIAL COPY TO FINISH BEFORE STARTING
                    System.Threading.Thread.Sleep(5000);
                }

                //GO THROUGH THE MATCHED MODULES ONLY
                foreach (XMLModule xModule in ModulesToCheck)
                {
                    FTRACE("Maintenance: Checking Module " + xModule.ModuleName);
                    //Load module snapshots
                    if (ResultsCache.ContainsKey(xModule.ModuleName) && ResultsCache[xModule.ModuleName].ResultsList.Count > 0)
                    {
      
                        // Set only when a deleted but unmaintained snapshot is found. If none
                        // exists, the module is recorded as done without touching the drive.
                        bool FoundNonMaintainedDeletedSnapshot = false;
                        //Case (1) Deleted but not Maintained
                        for (int i = ResultsCache[xModule.ModuleName].ResultsList.Count - 1; i > -1; i--)
                        {
                            // Returning from inside the try block still runs the finally block,
                            // which clears the flags and records the abort time for every selected
                            // module.
                            if (AbortMaintenance)
                            {
                                return Launched;
                            }

                            // The scan goes from newest to oldest, so the newest snapshot waiting
                            // for removal is the one handled. MarkMaintainedSnapshots then covers
                            // all older ones in the same step.
                            if ( ResultsCache[xModule.ModuleName].ResultsList[i].Deleted && ( !ResultsCache[xModule.ModuleName].ResultsList[i].Maintained ) )
                            {
                               
                                FoundNonMaintainedDeletedSnapshot = true; 
   
                                FTRACE("Found deleted but not maintained: " + ResultsCache[xModule.ModuleName].ResultsList[i].SnapshotTime.ToString());

                                List<string> ErrorCollection = new List<string>();

                                DateTime SnapshotTime = ResultsCache[xModule.ModuleName].ResultsList[i].SnapshotTime;

                                // The history, latest and trash folders all hang off the same
                                // destination root as ModuleName subfolders, built from the master
                                // and the drive found above.
                                string SourcePath  = GetGlobalDestinationPath(xMaster.UNCBackupPath, xMaster.ProcessID, xMaster.ProcessName, xMaster.DestinationFolder) + "\\" + xModule.ModuleName + "\\" + FileNames.Default.HISTORY_DIR;
                            
                                string LatestPath = GetGlobalDestinationPath(xMaster.UNCBackupPath, xMaster.ProcessID, xMaster.ProcessName, xMaster.DestinationFolder) + "\\" + xModule.ModuleName + "\\" + FileNames.Default.LATEST_DIR;
                                
                                string TrashPath =  GetGlobalDestinationPath(xMaster.UNCBackupPath, xMaster.ProcessID, xMaster.ProcessName, xMaster.DestinationFolder) + "\\" + xModule.ModuleName + "\\" + FileNames.Default.TRASH_DIR;
                              
                                long SizeDeleted = 0;

                                FTRACE("Calling MaintenanceDeleteTreeSnapshot: " + SourcePath + ", " + LatestPath + ", " + SnapshotTime.ToString());

                                // Passing AbortMaintenance by reference lets the tree delete see
                                // an abort set on this object while it runs. Errors come back in
                                // ErrorCollection and the freed byte count in SizeDeleted.
                                WhCopyUtilities.MaintenanceDeleteTreeSnapshot(SourcePath, LatestPath, SourcePath, TrashPath, SnapshotTime, false, ref AbortMaintenance, ref ErrorCollection, ref SizeDeleted);

                                FTRACE("Size deleted = " + SizeDeleted);
                                // Size bookkeeping happens only when bytes were actually freed.
                                if (SizeDeleted > 0)
                                {
                                    FTRACE("Updating history");
                                    Exception UpdateHistoryException;

                                    if (XMLResultsCollectionFile.UpdateHistorySize(xModule.ModuleName, SizeDeleted, out UpdateHistoryException))
                                    {
                                        FTRACE("Error while updating history size! " + UpdateHistoryException.Message + ", " + UpdateHistoryException.StackTrace);
                                        ErrorCollection.Add("Error while updating history size! " + UpdateHistoryException.Message);
                                        //HOUSEKEEPING
                                        GetFullSnapshotList();
                                    }
                                    else
                                    {
                                        // In this branch the cached history sizes are reduced by
                                        // the freed amount, without a reload.
                                        lock (ResultsCacheLock)
                                        {
                                            if (ResultsCache.ContainsKey(xModule.ModuleName) && ResultsCache[xModule.ModuleName].ResultsList.Count > 0)
                                            {
                                                // Adjusts entries from the newest back to and
                                                // including the newest COMPLETE one, so only the
                                                // latest run's reported history size shrinks. For
                                                // example, with the newest three entries FAILED,
                                                // FAILED, COMPLETE, all three drop by SizeDeleted.
                                                for (int j = ResultsCache[xModule.ModuleName].ResultsList.Count - 1; j > -1; j--)
                                                {
                                                    ResultsCache[xModule.ModuleName].ResultsList[j].SizeOfHistory -= SizeDeleted;
                                                    ResultsCache[xModule.ModuleName].ResultsList[j].HistorySizeMaintained = true ;
                                                    if (ResultsCache[xModule.ModuleName].ResultsList[j].SnapshotResult == Definitions.OperationResults.COMPLETE)
                                                    {
                                                        break;
                                                    }
                                                }

                                            }
                                        }
                                    }
                                }

                                // Any error leaves the snapshot unmaintained and skips recording a
                                // success time, so the next due or catch-up pass tries again.
                                if (ErrorCollection.Count > 0)
                                {
                                    FTRACE("Maintenance of " + xModule.ModuleName + " finished with errors");
                                    foreach (string err in ErrorCollection)
                                    {
                                        FTRACE(err);
                                    }
                                    break; //exit for loop. will try to maintain next time the condition exists
                                }
                                else
                                {
                                    //Success
                                    FTRACE("Calling MarkMaintainedSnapshots");
                                    // Maintenance is recorded, and old logs are removed, only
                                    // after the store has accepted the Maintained marks.
                                    if (MarkMaintainedSnapshots(xModule.ModuleName, SnapshotTime) == Definitions.ReturnResult.SUCCEEDED)
                                    {
                                        FTRACE("Success - now deleting logs");
                                        if (LastMaintenanceSuccess.ContainsKey(xModule.ModuleName))
                                        {
                                            LastMaintenanceSuccess.Remove(xModule.ModuleName);
                                        }
                                        // Removing the key before adding it keeps Add from
                                        // throwing on an existing key.
                                        LastMaintenanceSuccess.Add(xModule.ModuleName, DateTime.Now);
  
                                        //Delete existing logs
                                        try
                                        {
                                            //Change Files
                                            if (System.IO.Directory.Exists( XMLMasterFile.GetMasterPath()  + "\\" + FileNames.Default.DATA_DIR + "\\" + FileNames.Default.CHANGES_DIR + "\\" + xModule.ModuleName) )
                                            {
                                                string[] AllChangesFiles = System.IO.Directory.GetFiles( XMLMasterFile.GetMasterPath()  + "\\" + FileNames.Default.DATA_DIR + "\\" + FileNames.Default.CHANGES_DIR + "\\" + xModule.ModuleName );


                                                if (AllChangesFiles.Length > 0)
                                                {
                                                    Dictionary<DateTime, string> ChangeFileTimestamps = new Dictionary<DateTime, string>();
                                                    foreach (string ChgFile in AllChangesFiles)
                                                    {
                                                        // Two files that yield the same timestamp would make
                                                        // Add throw. That exception is caught below and ends
                                                        // the log cleanup for this module.
                                                        ChangeFileTimestamps.Add(WhCopyUtilities.ReturnTimeStampResultsFile(ChgFile), ChgFile);
                                                    }

                                                    foreach (KeyValuePair<DateTime, string> TimePath in ChangeFileTimestamps)
                                                    {
                                                        // Files stamped at or before the maintained snapshot
                                                        // are deleted. The walk stops at the first later
                                                        // timestamp in the dictionary's enumeration.
                                                        if ( TimePath.Key.CompareTo(SnapshotTime) > 0 )
                                                        {
                                                            break;
                                                        }
                                                        else
                                                        {
                                                            System.IO.File.Delete(TimePath.Value);  
                                                        }
                                                    }
                                                }
                                            }

                                            //Error Files
                                            if (System.IO.Directory.Exists(XMLMasterFile.GetMasterPath() + "\\" + FileNames.Default.DATA_DIR + "\\" + FileNames.Default.ERROR_DIR + "\\" + xModule.ModuleName))
                                            {
                                                string[] AllErrorFiles = System.IO.Directory.GetFiles(XMLMasterFile.GetMasterPath() + "\\" + FileNames.Default.DATA_DIR + "\\" + FileNames.Default.ERROR_DIR + "\\" + xModule.ModuleName);


                                                if (AllErrorFiles.Length > 0)
                                                {
                                                    Dictionary<DateTime, string> ErrorFileTimestamps = new Dictionary<DateTime, string>();
                                                    foreach (string ErrFile in AllErrorFiles)
                                                    {
                                                        ErrorFileTimestamps.Add(WhCopyUtilities.ReturnTimeStampResultsFile(ErrFile), ErrFile);
                                                    }

                                                    foreach (KeyValuePair<DateTime, string> TimePath in ErrorFileTimestamps)
                                                    {
                                                        // Error files follow the same rule as change files:
                                                        // delete at or before SnapshotTime and stop at the
                                                        // first later one.
                                                        if ( TimePath.Key.CompareTo(SnapshotTime) <= 0 )
                                                        {
                                                            System.IO.File.Delete(TimePath.Value);
                                                        }
                                                        else
                                                        {
                                                            
                                                            break;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            // A log cleanup failure is only traced. The snapshot
                                            // stays maintained and the success time stays
                                            // recorded.
                                            FTRACE("Exception in Maintenance (1): " + ex.Message + ", " + ex.StackTrace);
                                        } 
                                    }
                                    // Only one snapshot per module is handled per pass, whether or
                                    // not the marking succeeded.
                                    break;
                                }
                            }
                        }

                        //CASE (2) NONE
                        if (!FoundNonMaintainedDeletedSnapshot)
                        {
                            // With nothing waiting for removal, the module counts as successfully
                            // maintained now, which stops catch-up runs for the next 15 minutes.
                            if (LastMaintenanceSuccess.ContainsKey(xModule.ModuleName))
                            {
                                LastMaintenanceSuccess.Remove(xModule.ModuleName);
                            }
                            LastMaintenanceSuccess.Add(xModule.ModuleName, DateTime.Now);    
                        }
                    }
                    else
                    {
                        //CASE (3) NONE
                        if (LastMaintenanceSuccess.ContainsKey(xModule.ModuleName))
                        {
                            // A module with no cached results is likewise recorded as done.
                            LastMaintenanceSuccess.Remove(xModule.ModuleName);
                        }
                        LastMaintenanceSuccess.Add(xModule.ModuleName, DateTime.Now);
                    }
                }
            }
            catch (Exception e)
            {
                // Any other failure is traced and the pass ends. Launched still reports whether
                // work was started.
                FTRACE("Exception in Maintenance (2): " + e.Message + ", " + e.StackTrace);
            }
            finally
            {
                if (AbortMaintenance)
                {
                    // After an abort, every selected module gets the current time as its last
                    // success, which keeps the 15-minute catch-up from re-running a pass that was
                    // cancelled.
                    AbortMaintenance = false;

                    //FIX FOR BUG where scheduled maintenance after cancellation is cancelled as successful and last success is reset
                    foreach (XMLModule xModule in ModulesToCheck)
                    {
                        if (LastMaintenanceSuccess.ContainsKey(xModule.ModuleName))
                        {
                            LastMaintenanceSuccess.Remove(xModule.ModuleName);
                        }
                        LastMaintenanceSuccess.Add(xModule.ModuleName, DateTime.Now);
                    }
                    
                }
                // Cleared on every exit path, including the abort return and exceptions.
                DoingMaintenance = false;
            }

            // Launched is true whenever modules were selected, even if no snapshot was found to
            // remove.
            return Launched;
        }

        //support for the delete snapshot command to be called by the other delete snapshot and by maintenance
        private Definitions.ReturnResult MarkMaintainedSnapshots(string ModuleName, DateTime SnapshotTime)
        {
            // Marks snapshots up to SnapshotTime as maintained, first in the store, using the
            // newest completed snapshot as the range's other bound, and then in the cache.
            try
            {
                FTRACE("Received Mark Maintained Snapshots request for " + ModuleName + " for timestamp " + SnapshotTime.ToString());

                Exception Ex; 

                //FIND LATEST VALID COMPLETION
                DateTime LatestValidCompletion = DateTime.MaxValue;

                if (ResultsCache.ContainsKey(ModuleName) && ResultsCache[ModuleName].ResultsList.Count > 0)
                {
                    for (int i = ResultsCache[ModuleName].ResultsList.Count - 1; i > -1; i--)
                    {
                        if (ResultsCache[ModuleName].ResultsList[i].SnapshotResult == Definitions.OperationResults.COMPLETE)
                        {
                            LatestValidCompletion = ResultsCache[ModuleName].ResultsList[i].SnapshotTime;
                            break;
                        }
                    }
                }

                // With no completed snapshot in the cache, nothing is marked and success is
                // returned, so DoMaintenance still records the module as maintained.
                if (LatestValidCompletion == DateTime.MaxValue)
                {
                    return Definitions.ReturnResult.SUCCEEDED;
                }

                // The store receives both SnapshotTime and the newest completion time, while the
                // cache loop below uses only SnapshotTime as its upper limit.
                if (XMLResultsCollectionFile.MarkMaintainedFromTimeStamp(SnapshotTime, LatestValidCompletion, ModuleName, out Ex) == Definitions.ReturnResult.SUCCEEDED)
                {
                    FTRACE("Mark maintained snapshots succeeded");

                    if (ResultsCache.ContainsKey(ModuleName) && ResultsCache[ModuleName].ResultsList.Count > 0)
                    {
                        int NumberChanged = 0; 

                        lock (ResultsCacheLock)
                        {
                            foreach (XMLResults xRes in ResultsCache[ModuleName].ResultsList)
                            {
                                // The cache walk runs from the oldest entry and stops at the first
                                // entry after SnapshotTime. Entries already maintained are left as
                                // they are.
                                if (xRes.SnapshotTime.CompareTo(SnapshotTime) > 0)
                                {
                                    break;
                                }
                                if (!xRes.Maintained)
                                {
                                    if (xMaster.LogTraces > 0)
                                    {
                                        FTRACE("Marking " + xRes.SnapshotTime.ToString() + " as maintained");
                                    }
                                    xRes.Maintained = true;
                                    NumberChanged++;
                                }
                            }
                        }
                    }
                    return Definitions.ReturnResult.SUCCEEDED;
                }
                else
                {
                    FTRACE("Error in MaintainSnapshots: " + Ex.Message + ", " + Ex.StackTrace);
                    // The cache is reloaded after a store failure, and FAILED makes DoMaintenance
                    // skip recording a success and deleting logs.
                    GetFullSnapshotList();
                    return Definitions.ReturnResult.FAILED;
                }
            }
            catch (Exception e)
            {
                // Exceptions, including a missing cache, are traced and reported as FAILED rather
                // than thrown to DoMaintenance.
                FTRACE("Exception in Mark Maintained Snapshots: " + e.Message + ", " + e.StackTrace);
                return Definitions.ReturnResult.FAILED;
            }
        }
    }
}
