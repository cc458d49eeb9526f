/*
 * Mirrors the latest backup tree to a redundant drive or UNC share, then records how the run went;
 * the file also adds a delayed maintenance status update, temp email cleanup and credential
 * loading to the service. SyncRedundantDrive works out a source root and a short destination
 * folder and probes both for write access. SyncRedundantDriveScanChanges then fills a sorted
 * instruction dictionary, and SyncProcessInstructions applies it. Progress is shared through the
 * MirrorFile, MirrorProgress and AbortMirroring fields. Its finally block runs even after an early
 * return, writing the errors file, the last-success stamp and a sync log entry. LoadCredentials
 * rebuilds CredentialsList from the encrypted credentials file.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Timers;
using Lannoto.MailNotification;
using Wormhole.Common;
using static Wormhole.Common.Definitions;
using Wormhole.Common.Properties;
using Wormhole.Delta;
using IEnumerable = System.Collections.IEnumerable;

namespace Wormhole.ServiceEngine
{
    /// <summary>
    /// Service Engine.
    /// </summary>
    public partial class Engine : ServiceBase
    {
        /// <summary>
        /// Perform Synchronization to a Redundant Drive
        /// </summary>
        /// <param name="RedundantDestDrive">Logical Drive of the Destination</param>
        private void SyncRedundantDrive(LogicalDrive RedundantDestDrive)
        {
            // Starts empty because the source root is built up below by appending path components.
            string strSourcePath = "";
            string strDestPath = "";
            // Each entry is a timestamped message; the finally block writes them to the errors
            // file, sends up to ten to UpdateStatus and stores their count in the sync log.
            List<string> list_SyncErrors = new List<string>();
            // Read by the finally block to decide whether the old errors file is removed, whether
            // the last-complete file is written and which result is logged.
            bool SyncOperationFailed = false;
            
            // Used at the end to work out SyncDuration for the sync log entry.
            DateTime StartTime = DateTime.Now;

            // GENERATE PATHS ****************************************

            // INIT
            try
            {
                // Source path
                string lastDestPathTemp = ModuleManagerList[0].InternalModule.IncludeList[0].LatestDestPath;
                // An empty cached path on the first include item of the first module is looked up
                // from the master XML instead, and that call also receives DestDrive by ref.
                if(lastDestPathTemp == "")
                {
                    lastDestPathTemp = XMLFileUtilities.GetLatestDestPath(ref xMaster, ModuleManagerList[0].InternalModule.ModuleName, ModuleManagerList[0].InternalModule.IncludeList[0], ref DestDrive, ModuleManagerList[0].InternalModule.SpecialFolder);
                }

                // The last three components are dropped to get the source root: "E:\A\B\C\D\E"
                // splits into 6 parts, and the loop keeps 3, giving "E:\A\B\". A trailing
                // backslash adds an empty last part, which counts as one of the three, and a path
                // with fewer than four parts leaves the source empty.
                string[] components = lastDestPathTemp.Split('\\');
                for (int i = 0; i < components.Length - 3; i++)
                {
                    strSourcePath += components[i] + "\\";
                }

                // Dest path
                // Extract the first six letters of the process name. This is done to keep the destination path short. In case of extreme server environments
                // the originalDestPath could be exceeding the MAX_PATH limit which prohibits Wormhole from running API copy methods. Hence we need to 
                // make the destination path short.

                // Strip the user name from the process name. This is done because clients storing the backups in scheduled task profile, the process name equals to the username.
                // we need to strip that slash out for redundant drive to work.
                string ProcessNameWithoutUser = "";
                if(xMaster.ProcessName.IndexOf('\\') > - 1)
                {
                    ProcessNameWithoutUser = xMaster.ProcessName.Substring(xMaster.ProcessName.IndexOf('\\') + 1);
                }
                else
                {
                    ProcessNameWithoutUser = xMaster.ProcessName;
                }
                    
                string endPathComponent = ProcessNameWithoutUser;
                // Cuts the name to six characters, for example "Scheduler" becomes "Schedu", so
                // the folder ends up as "Schedu_" followed by the process ID.
                if(endPathComponent.Length > 6)
                {
                   	endPathComponent = endPathComponent.Substring(0, 6); 
                }
               
                // An empty redundant UNC path means a local drive, so the path is rooted at its
                // DeviceID (such as "F:" plus a backslash). Otherwise the UNC path is used, with a
                // final slash added if it lacks one.
                if(xMaster.rUNCPath == "")
                {
                    strDestPath = RedundantDestDrive.DeviceID + "\\" + 
                                (xMaster.rDestinationFolder != "" ? xMaster.rDestinationFolder + "\\" : "") + 
                                ProductBrandManager.ROOT_DEST + "\\" + 
                                endPathComponent + "_" + 
                                xMaster.ProcessID + "\\";
                }
                else
                {
                    strDestPath = WhCopyUtilities.AddFinalSlashToPath(xMaster.rUNCPath) +
                                (xMaster.rDestinationFolder != "" ? xMaster.rDestinationFolder + "\\" : "") +
                                ProductBrandManager.ROOT_DEST + "\\" + 
                                endPathComponent + "_" + 
                                xMaster.ProcessID + "\\";
                }

                // GENERATE PATHS ****************************************

                bool blnSourceDestSameFilesystem = false;
                // This flag is ORed with the source flag before the scan, so either one being true
                // sends the scan the same true value.
                bool blnDestDestSameFilesystem = false;
                // Gives ex a value before the calls below assign it through their out parameters.
                Exception ex = new Exception("NULL");

                // checks if we can write to redundant drive
                WhCopyUtilities.CanWriteToPath(strSourcePath, XMLMasterFile.GetMasterPath() + "\\alttemp.txt", true, out blnSourceDestSameFilesystem, out ex, false);

                // Returning here still runs the finally block, so the message is saved to the
                // errors file and the run is logged as a failure.
                if(!WhCopyUtilities.CheckDirectory(strDestPath))
                {
                    list_SyncErrors.Add(DateTime.Now.ToString() + ":  Cannot write to redundant drive! Please check your permissions.");
                    FTRACE("Cannot write to redundant drive! Please check your permissions.");
                    SyncOperationFailed = true;
                    return;
                }
                else
                {
                    // Probes the destination itself and sets blnDestDestSameFilesystem; a failed
                    // probe stops the sync, and the exception details go only to the trace.
                    if (!WhCopyUtilities.CanWriteToPath(strDestPath, XMLMasterFile.GetMasterPath() + "\\alttemp.txt", true, out blnDestDestSameFilesystem, out ex, false))
                    {
                        list_SyncErrors.Add(DateTime.Now.ToString() + ":  Cannot write to redundant drive! Please check your permissions.");
                        FTRACE("Cannot write to redundant drive! Please check your permissions: " + ex.Message + ", " + ex.StackTrace);
                        SyncOperationFailed = true;
                        return;
                    }
                }

                //check if we can use advanced copy 
                if (DestDrive.FileSystem.StartsWith("FAT") || xMaster.DeviceIsNAS)
                {
                    // source is on FAT and so redundant drive cannot support the advanced copy
                    blnSourceDestSameFilesystem = true;
                }

                // check whether the redundant is on a simpler filesystem
                if (RedundantDestDrive.FileSystem.StartsWith("FAT") || RedundantDestDrive.FileSystem == "exFAT")
                {
                    //destination does not support advanced copy
                    blnDestDestSameFilesystem = true;
                }


                // find the total number of files that need scanning.
                MirrorFile = "Scanning all files...";
                // Filled by reference; the counting call also gets MirrorFile and AbortMirroring
                // by ref, so it can update the status text and watch for an abort.
                long FileCount = 0;
                WhCopyUtilities.Win32GetFileCountWithMessage(strSourcePath, ref FileCount, ref MirrorFile, ref AbortMirroring);


                // we separate syncing process into 2 tasks to save memory over copying all files. We scan all files for sizes algorithm, as well as simultaneously building the instructions dictionary, then, we process these instructions using 
                // a separate method for syncing process.

                // drawing backup progress
                MirrorFile = "Building list of files to synchronize...";
                // Built up during the scan and then passed to SyncProcessInstructions as the total
                // size for progress.
                long completedSize = 0;
                MirrorProgress = 0;
                // A SortedDictionary keeps the instructions in key order, so they are applied in a
                // fixed order.
                SortedDictionary<string, string> instructionsDictionary = new SortedDictionary<string, string>();
                long numDeletedFilesCount = 0;
                // scan the folders.
                if (SyncRedundantDriveScanChanges(strSourcePath,
                    strDestPath, ref FileCount, ref numDeletedFilesCount, ref completedSize,
                    instructionsDictionary, (blnSourceDestSameFilesystem || blnDestDestSameFilesystem),
                    list_SyncErrors) == ReturnResult.FAILURE)
                {
                    // A failed scan ends the run before any instruction is applied.
                    SyncOperationFailed = true;
                    return;
                }
                // Resets progress so the apply phase reports from zero, separately from the scan
                // phase.
                MirrorProgress = 0;
                MirrorFile = "Synchronizing drives...";

                // Applies the instructions; a failure here skips the rewrite of the cached
                // document below.
                if (SyncProcessInstructions(instructionsDictionary, list_SyncErrors, completedSize) == ReturnResult.FAILURE)
                {
                    SyncOperationFailed = true;
                    return;
                }
            
                // Update the cached document (but swap round the allocations, dest->source, rDest->dest)
                XMLMaster newMasterXML = new XMLMaster();
                // Works on a clone so the live xMaster is left as it is. The copy's redundant
                // fields become the primary ones and are then cleared, so the document written to
                // the redundant drive names that drive as its destination.
                XMLMaster.Clone(ref xMaster, ref newMasterXML);

                newMasterXML.DeviceID = newMasterXML.rDeviceID;
                newMasterXML.DeviceName = newMasterXML.rDeviceName;
                newMasterXML.DeviceUNC = newMasterXML.rDeviceUNC;
                newMasterXML.UNCBackupPath = newMasterXML.rUNCPath;
                newMasterXML.DestinationFolder = newMasterXML.rDestinationFolder;

                newMasterXML.rDestinationFolder = "";
                newMasterXML.rDeviceID = "";
                newMasterXML.rDeviceName = "";
                newMasterXML.rDeviceUNC = "";
                newMasterXML.rUNCPath = "";
                
                // A true return is traced as an exception, but the run is still counted as a
                // success.
                if (XMLMasterFile.SetCachedDocument(ref newMasterXML, strDestPath + ProductBrandManager.WORMHOLE_SUBDIR))
                {
                    FTRACE("Exception in SetCachedDocument");
                }
                TRACE("Completed");
                return;
            }
            catch(Exception ex)
            {
                // Any unexpected exception marks the run as failed and adds a message, so the
                // finally block records it like the early returns.
                FTRACE("Error while syncing redundant drive: " + ex.Message + ", " + ex.StackTrace);
                list_SyncErrors.Add(DateTime.Now.ToString() + ":  Error while synchronizing to redundant drive: " + ex.Message);
                SyncOperationFailed = true;
            }
            finally
            {
                try
                {
                    // WRITE THE SYNC ERRORS FILE ********************************************
                    // Write any new errors to a file, for review later

                    string syncErrorsFile = WhCopyUtilities.AddFinalSlashToPath(XMLMasterFile.GetMasterPath())
                                        + Wormhole.Common.Properties.FileNames.Default.MIRROR_DATA
                                        + "\\"
                                        + Wormhole.Common.Properties.FileNames.Default.MIRROR_ERRORS;

                    // The errors file sits at the master path, under the MIRROR_DATA folder, named
                    // MIRROR_ERRORS.
                    if (list_SyncErrors.Count > 0)
                    {
                        WhLogFile sfErrorFile = new WhLogFile();
                        try
                        {
                            sfErrorFile.FileName = syncErrorsFile;
                            sfErrorFile.FileOpen(true, FileAccess.ReadWrite, FileShare.Read);

                            foreach (string se in list_SyncErrors)
                            {
                                sfErrorFile.FileWrite(se + "\r\n", true);
                            }

                            sfErrorFile.FileClose();
                            // Set to null after closing so the finally below does not close it
                            // again; if a write throws first, that finally closes it instead.
                            sfErrorFile = null;

                            // Log a maximum of 10 of these errors to the event log..
                            int LoggedCount = 0;
                            foreach (string e in list_SyncErrors)
                            {
                                // The pre-increment breaks on the eleventh message, so at most ten
                                // reach UpdateStatus, each wrapped in an Exception with code 4058.
                                if (++LoggedCount > 10) break;
                                ModuleManagerList[0].UpdateStatus(1,
                                        MethodBase.GetCurrentMethod().Name,
                                        null,
                                        Status.NULL, 4058,
                                        new Exception(e));
                            }
                        }
                        catch (Exception SyncFileError)
                        {
                            FTRACE("Exception when writing Errors File for Sync to Mirror: " + SyncFileError.Message + ", " + SyncFileError.StackTrace);
                        }
                        finally
                        {
                            if (sfErrorFile != null)
                            {
                                sfErrorFile.FileClose();
                            }

                        }
                    }
                    else
                    {
                        // With no messages, the old errors file is deleted only on success, so a
                        // run that failed without adding messages keeps the previous file.
                        if (!SyncOperationFailed)
                        {
                            if (File.Exists(syncErrorsFile))
                            {
                                File.Delete(syncErrorsFile);
                            }
                        }
                    }
                    // WRITE THE SYNC ERRORS FILE 

                    // WRITE THE LAST COMPLETED SYNC LOCATION ************************************
                    try
                    {
                        string syncLastCompleteFile = WhCopyUtilities.AddFinalSlashToPath(XMLMasterFile.GetMasterPath())
                                + Wormhole.Common.Properties.FileNames.Default.MIRROR_DATA
                                + "\\"
                                + Wormhole.Common.Properties.FileNames.Default.MIRROR_LAST;

                        // The last-complete stamp is written only for a successful run.
                        if (!SyncOperationFailed)
                        {
                            WhLogFile sfLastCompleteFile = new WhLogFile();
                            sfLastCompleteFile.FileName = syncLastCompleteFile;

                            if (!Directory.Exists(Path.GetDirectoryName(syncLastCompleteFile)))
                            {
                                Directory.CreateDirectory(Path.GetDirectoryName(syncLastCompleteFile));
                            }
                            // Checks again after trying to create the folder; a failure is only
                            // traced, and FileOpen is still tried and caught below.
                            if (!Directory.Exists(Path.GetDirectoryName(syncLastCompleteFile)))
                            {
                                FTRACE("Cannot create directory: " + Path.GetDirectoryName(syncLastCompleteFile));
                            }

                            sfLastCompleteFile.FileOpen(true, FileAccess.ReadWrite, FileShare.Read);
                            // Writes "yyyy-MM-dd HH-mm-ss>" followed by the destination path. Each
                            // part reads DateTime.Now on its own, so the parts come from separate
                            // clock reads.
                            sfLastCompleteFile.FileWrite(DateTime.Now.Year.ToString("0000") + "-" + DateTime.Now.Month.ToString("00") + "-" + DateTime.Now.Day.ToString("00") + " " + DateTime.Now.Hour.ToString("00") + "-" + DateTime.Now.Minute.ToString("00") + "-" + DateTime.Now.Second.ToString("00") + ">" + strDestPath, false);
                            sfLastCompleteFile.FileClose();
                        }

                    }
                    catch (Exception SyncFileError)
                    {
                        FTRACE("Exception when writing Success File for Sync to Mirror: " + SyncFileError.Message + ", " + SyncFileError.StackTrace);
                    }
                    // WRITE THE LAST COMPLETED SYNC LOCATION 

                }
                catch(Exception SyncXMLError)
                {
                    FTRACE("Exception when finalising Sync to Mirror: " + SyncXMLError.Message + ", " + SyncXMLError.StackTrace);
                }
                finally
                {
                    // Traced in every case, whether or not writing the files above threw.
                    FTRACE("SYNC COMPLETED");
                }

                // Write the results to the XML file..
                try
                {
                    // One log entry per run, holding its time, result, duration and error count.
                    XMLSyncSecondResults xL = new XMLSyncSecondResults();
                    xL.SyncTime = DateTime.Now;
                    xL.SyncResult = SyncOperationFailed ? OperationResults.FAILURE : OperationResults.SUCCESS;
                    xL.SyncDuration = DateTime.Now.Subtract(StartTime);
                    xL.ErrorCount = list_SyncErrors.Count;
                    
                    XMLSyncCollection syncList = new XMLSyncCollection();
                    XMLSyncLog.GetDocument(out syncList);
                    // Only the oldest entry is removed, and only when there are more than 25
                    // before adding, so the log grows to 26 and then stays there.
                    if(syncList.ResultsList.Count > 25)
                    {
                        syncList.ResultsList.RemoveAt(0);
                    }
                    syncList.ResultsList.Add(xL);
                    XMLSyncLog.SetDocument(ref syncList);
                }
                catch(Exception SyncWriteXMLError)
                {
                    FTRACE("Exception when finalising Sync to Mirror (writing XML files): " + SyncWriteXMLError.Message + ", " + SyncWriteXMLError.StackTrace);

                }
                // Write the results to the XML file.
            }
        }


        /// <summary>
        /// Waits four seconds, then marks the engine as under maintenance only if maintenance is
        /// still running, changing status under SendMaintenanceGlobalStatusLock.
        /// </summary>
        private void SendMaintenanceGlobalStatusThread()
        {
            // We delay this sending our of the Maintenance Global Status, due to the fact that the timer may start as actually we want user to
            // see progress... This is meant to be used for daily maintenance schedule instead.
            
            Thread.Sleep(4000);
            // A maintenance pass that ends within the wait leaves GlobalStatus untouched.
            if(EngineMaintenance.DoingMaintenance)
            {
                lock (SendMaintenanceGlobalStatusLock)
                {
                    GlobalStatus = GlobalStatus.EngineMaintenance;
                    WriteStatus("Doing Maintenance");
                }
            }
        }
        #region Mail Engine Events

        private void MailEngine_EmailSentEvent(object sender, EmailSentEventArgs e)
        {
            // Clean temp email directory with attachments...
            // Clean directory
            try
            {
                // Each sent email empties the whole temp email folder, and any error while listing
                // or deleting is ignored.
                string m_TemporaryEmailLogDir = XMLMasterFile.GetMasterPath() + "\\Lannoto_Temp_Email\\";
                List<string> list_servicefiles = WhCopyUtilities.Win32GetFilePattern(m_TemporaryEmailLogDir, "*");
                foreach (string file in list_servicefiles)
                {
                    WhCopyUtilities.FileDelete(file);
                }
            }
            catch
            {
            }
        }
        #endregion

        private ReturnResult LoadCredentials()
        {
            // The list is replaced before anything is read, so a failed decrypt returns FAILURE
            // with an empty list.
            CredentialsList = new List<UNCAccessWithCredentials>();

            try
            {
                XMLCredentialManager credentialsFile = new XMLCredentialManager();
                string credentialsFilePath = Path.Combine(XMLMasterFile.GetMasterPath(), Wormhole.Common.Properties.FileNames.Default.CMDB_FILE);

                try
                {
                    // Failing to decrypt or read the file returns at once, with no entries added.
                    credentialsFile = XMLCredentialManager.DecryptAndDeserialize(credentialsFilePath);
                }
                catch(Exception e)
                {
                    FTRACE("EXCEPTION IN LOAD CREDENTIALS: " + e.Message + ", " + e.StackTrace);
                    return ReturnResult.FAILURE;
                }

                foreach (XMLCredentialManagerEntry cme in credentialsFile.Credentials)
                {
                    UNCAccessWithCredentials credentialsEntry = new UNCAccessWithCredentials();
                    credentialsEntry.Domain = cme.Domain;
                    credentialsEntry.UNCPath = cme.NetworkPath;
                    credentialsEntry.User = cme.UserName;
                    // Each password is decrypted while its entry is built; an exception in this
                    // loop reaches the outer catch, leaving the entries added so far in
                    // CredentialsList.
                    credentialsEntry.Password = XMLCredentialManagerEntry.DecryptPassword(cme.PasswordEncrypted);
                    CredentialsList.Add(credentialsEntry);
                }


                return ReturnResult.SUCCESS;
            }
            catch (Exception e)
            {
                FTRACE("EXCEPTION IN LOAD CREDENTIALS: " + e.Message + ", " + e.StackTrace);
                return ReturnResult.FAILURE;
            }
        }
    }


}
