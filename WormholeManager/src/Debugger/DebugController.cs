/*
 * Runs a file-driven debug channel into the system controller. Start builds paths under the master
 * folder and, only when the DEBUGINSTRUCTIONS folder exists, opens manual and restore permissions
 * on every module, starts a 10-second poll timer and hooks the controller's snapshot and restore
 * events. Each tick renames DEBUGSCRIPT.dat to a _PROCESSED file, reads STARTBAK and STARTRESTORE
 * lines from it and asks the controller to snapshot or restore. Finish events, and failures found
 * while starting a job, append one line per outcome to DEBUGSCRIPT_RESPONSE.dat. The three path
 * fields are empty until Start sets them, and the tick and response code rely on them.
 */
using System;
using System.Collections.Generic;
using Wormhole.UICommon;
using System.Windows.Forms;
using System.IO;
using Wormhole.Common;
using Wormhole.SystemController;

namespace Wormhole.Manager.Debugger
{
    public static class DebugController
    {
        private static String debugFolderPath = "";
        private static String debugFilePath = "";
        private static String debugResponseFilePath = "";
        /// <summary>
        /// A Windows Forms timer, so Tick is raised through the owning thread's message loop; it
        /// stays null when Start returns false.
        /// </summary>
        private static Timer pollTimer;
        public static Boolean Start()
        {
            try
            {
                MessageEventArgs messageArgs;
                // All three paths hang off the master path, e.g.
                // <master>\DEBUGINSTRUCTIONS\DEBUGSCRIPT.dat and its _RESPONSE sibling in the same
                // folder.
                debugFolderPath = XMLMasterFile.GetMasterPath() + @"\DEBUGINSTRUCTIONS";
                debugFilePath = XMLMasterFile.GetMasterPath() + @"\DEBUGINSTRUCTIONS\DEBUGSCRIPT.dat";
                debugResponseFilePath = XMLMasterFile.GetMasterPath() + @"\DEBUGINSTRUCTIONS\DEBUGSCRIPT_RESPONSE.dat";
                // Without the folder nothing is changed: no permissions, no timer and no handlers,
                // and the caller gets false.
                if (Directory.Exists(debugFolderPath))
                {
                    //Need to allow full access to everything
                    foreach (var module in SystemController.SystemController.Instance.GetModuleList())
                    {
                        // Each module gets manual and restore allowed and automatic runs off, with
                        // Persistent off; the messageArgs result is not checked, so one module's
                        // failed update does not stop the loop.
                        var settings = new ScheduleSettings();
                        settings.AllowAuto = false;
                        settings.AllowManual = true;
                        settings.AllowRestore = true;
                        settings.Persistent = false;
                        settings.ModuleName = module.ModuleName;
                        SystemController.SystemController.Instance.UpdatePermissions(settings, out messageArgs);
                    }
                    pollTimer = new Timer();
                    pollTimer.Interval = 10000; //10 secs
                    pollTimer.Tick += new EventHandler(pollTimer_Tick);
                    pollTimer.Enabled = true;
                    // Handlers are hooked after the timer is enabled; a tick cannot run before
                    // Start returns, since Tick waits for the message loop.
                    RegisterSystemControllerEventHandlers();
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                UILogProvider.WriteToLog("DEBUGCONTROLLER: Cannot start Debug Controller: " + ex.Message);
                return false;
            }
        }
        /// <summary>
        /// Needs both DEBUGINSTRUCTIONS and TESTHARNESS, whereas Start checks only
        /// DEBUGINSTRUCTIONS, so Start can succeed while this returns false.
        /// </summary>
        public static Boolean IsDebugMode()
        {
            if (Directory.Exists(XMLMasterFile.GetMasterPath() + @"\DEBUGINSTRUCTIONS") && 
                Directory.Exists(XMLMasterFile.GetMasterPath() + @"\TESTHARNESS"))
            {
                return true;
            }
            return false;
        }
        private static void RegisterSystemControllerEventHandlers()
        {
            //Register System Controller Events for Debug Controller
                SystemController.SystemController.Instance.SnapshotProgressChanged += new ProgressEventHandler(Instance_SnapshotProgressChanged);
                SystemController.SystemController.Instance.SnapshotFinished += new ModuleEventHandler(Instance_SnapshotFinished);
                SystemController.SystemController.Instance.SnapshotFinishedWithErrors += new ModuleEventHandler(Instance_SnapshotFinishedWithErrors);
                SystemController.SystemController.Instance.FinishedRevert += new ModuleEventHandler(Instance_FinishedRevert);
                SystemController.SystemController.Instance.FinishedRestore += new ModuleEventHandler(Instance_FinishedRestore);
                SystemController.SystemController.Instance.FinishedRestoreWithErrors += new ModuleEventHandler(Instance_FinishedRestoreWithErrors);
                SystemController.SystemController.Instance.RestoreProgressChanged += new ProgressEventHandler(Instance_RestoreProgressChanged);
          
        }
        /// <summary>
        /// Percent is (Progress - 1) / Total, clamped below at 0 and rounded. Example: Progress 5,
        /// Total 10 gives 4 / 10 * 100 = 40; Progress 1 gives 0. With Total 0 the double division
        /// yields no exception, and any result outside 0 to 100 is replaced by 0.
        /// </summary>
        private static void Instance_SnapshotProgressChanged(object sender, ProgressEventArgs e)
        {
            try
            {
                int _PercentDoneThisItem = 0;
                long _forProgressBar = e.Progress - 1;
                if (_forProgressBar < 0)
                {
                    _forProgressBar = 0;
                }
                int _calcPercentDone = (int)Math.Round((double)_forProgressBar / (double)e.Total * 100.0D, 0);
                if (_calcPercentDone >= 0 && _calcPercentDone <= 100)
                {
                    _PercentDoneThisItem = _calcPercentDone;
                }
                else
                {
                    _PercentDoneThisItem = 0;
                }
                UpdateProgress(e.ModuleName, "BACKUP", _PercentDoneThisItem, 0);
            }
            catch (Exception ex)
            {
                UILogProvider.WriteToLog("DEBUGCONTROLLER: " + ex.Message);
            }
        }
        /// <summary>
        /// Error code 0 marks a clean finish; the WithErrors handler below sends 1 for the same
        /// operation.
        /// </summary>
        private static void Instance_SnapshotFinished(object sender, string ModuleName)
        {
            UpdateProgress(ModuleName, "FINISHEDBAK", 100, 0);
        }
        private static void Instance_SnapshotFinishedWithErrors(object sender, string ModuleName)
        {
            UpdateProgress(ModuleName, "FINISHEDBAK", 100, 1);
        }
        /// <summary>
        /// Same percent calculation as the snapshot handler, reported under RESTORE.
        /// </summary>
        private static void Instance_RestoreProgressChanged(object sender, ProgressEventArgs e)
        {
            try
            {
                    int _PercentDoneThisItem = 0;
                    long _forProgressBar = e.Progress - 1;
                    if (_forProgressBar < 0)
                    {
                        _forProgressBar = 0;
                    }
                    int _calcPercentDone = (int)Math.Round((double)_forProgressBar / (double)e.Total * 100.0D, 0);
                    if (_calcPercentDone >= 0 && _calcPercentDone <= 100)
                    {
                        _PercentDoneThisItem = _calcPercentDone;
                    }
                    else
                    {
                        _PercentDoneThisItem = 0;
                    }
                    UpdateProgress(e.ModuleName, "RESTORE", _PercentDoneThisItem, 0);
            }
            catch (Exception ex)
            {
                UILogProvider.WriteToLog("DEBUGCONTROLLER: " + ex.Message);
            }
        }
        /// <summary>
        /// FINISHEDRESTORE with code 0; the WithErrors variant sends 1.
        /// </summary>
        private static void Instance_FinishedRestore(object sender, string ModuleName)
        {
            UpdateProgress(ModuleName, "FINISHEDRESTORE", 100, 0);
        }
        private static void Instance_FinishedRestoreWithErrors(object sender, string ModuleName)
        {
            UpdateProgress(ModuleName, "FINISHEDRESTORE", 100, 1);
        }
        private static void Instance_FinishedRevert(object sender, string ModuleName)
        {
        }
        private delegate void UpdateProgressDelegate(String ModuleName, String Operation, int ProgressBarValue, int ErrorCode);
        /// <summary>
        /// Only FINISHEDBAK and FINISHEDRESTORE produce a response line; BACKUP, RESTORE and any
        /// other operation match no writing case and do nothing.
        /// </summary>
        private static void UpdateProgress(String ModuleName, String Operation, int ProgressBarValue, int ErrorCode)
        {
            try
            {
                switch (Operation)
                {
                    case "BACKUP":
                        break;
                    case "FINISHEDBAK":
                        SubmitResponse(ModuleName, Operation, ErrorCode);
                        break;
                    case "FINISHEDRESTORE":
                        SubmitResponse(ModuleName, Operation, ErrorCode);
                        break;
                }
            }
            catch (Exception ex)
            {
                UILogProvider.WriteToLog("DEBUGCONTROLLER: " + ex.Message);
            }
        }
        /// <summary>
        /// The timer is stopped while the script is handled so no second tick starts mid-file;
        /// finally restarts the 10-second wait even after an error.
        /// </summary>
        static void pollTimer_Tick(object sender, EventArgs e)
        {
            pollTimer.Enabled = false;
            try
            {
                // Renaming before reading takes the script off the watched name, so a new
                // DEBUGSCRIPT.dat written while this one runs is left for the next tick.
                if (Directory.Exists(debugFolderPath) && File.Exists(debugFilePath))
                {
                    //move the file so it can be processed
                    WhCopyUtilities.FileSafeMove(debugFilePath, debugFilePath + "_PROCESSED");
                    ProcessInstructions(debugFilePath + "_PROCESSED");
                }
            }
            catch (Exception ex)
            {
                UILogProvider.WriteToLog("DEBUGCONTROLLER: Cannot handle Debug Timer Tick: " + ex.Message);
            }
            finally
            {
                pollTimer.Enabled = true;
            }

        }
        /// <summary>
        /// Lines are pipe-separated: STARTBAK|module|options and STARTRESTORE|module|time
        /// label|restore path|restore target. Lines with other prefixes or too few fields are
        /// skipped silently and extra fields are ignored; instructions run in file order.
        /// </summary>
        private static void ProcessInstructions(String fileName)
        {
            StreamReader autFile = null;
            try
            {
                autFile = File.OpenText(fileName);
                String _lineRead = "";
                while (_lineRead != null)
                {
                    _lineRead = autFile.ReadLine();
                    if (_lineRead != null)
                    {
                        // A plain prefix test, so any line beginning with STARTBAK matches,
                        // whatever follows.
                        if (_lineRead.StartsWith("STARTBAK"))
                        {
                            String[] _lineParams = _lineRead.Split('|');
                            if (_lineParams.Length >= 3)
                            {
                                String ProcessModuleName = _lineParams[1];
                                String OtherOptions = _lineParams[2];
                                ProcessStartBakInstuction(ProcessModuleName, OtherOptions);
                            }
                        }
                        else if (_lineRead.StartsWith("STARTRESTORE"))
                        {
                            String[] _lineParams = _lineRead.Split('|');
                            if (_lineParams.Length >= 5)
                            {
                                String ProcessModuleName = _lineParams[1];
                                String ProcessSnapshotTimeLabel = _lineParams[2];
                                String ProcessRestorePath = _lineParams[3];
                                String ProcessRestoreTo = _lineParams[4];
                                ProcessStartRestoreInstuction(ProcessModuleName, ProcessSnapshotTimeLabel, ProcessRestorePath, ProcessRestoreTo);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                UILogProvider.WriteToLog("DEBUGCONTROLLER: Cannot process instruction file: " + ex.Message);
            }
            finally
            {
                //Make sure file reader and its underlying filestream have been disposed of so it can be deleted.
                try
                {
                    // If OpenText threw, autFile is null and Close throws into the empty catch, so
                    // File.Delete is skipped and the _PROCESSED file remains.
                    autFile.Close();
                    autFile.Dispose();
                    autFile = null;
                    File.Delete(fileName);
                }
                catch { }
            }
        }
        /// <summary>
        /// Only an immediate Failure is answered here with error 1; a started snapshot gets its
        /// response later from the SnapshotFinished or SnapshotFinishedWithErrors handler.
        /// </summary>
        private static void ProcessStartBakInstuction(String ModuleName, String OtherOptions)
        {
            try
            {
                MessageEventArgs e = null;
                if (SystemController.SystemController.Instance.StartSnapshot(ModuleName,true, out e) == Definitions.ReturnResult.Failure)
                {
                    SubmitResponse(ModuleName, "FINISHEDBAK", 1);
                }
            }
            catch (Exception ex)
            {
                UILogProvider.WriteToLog("DEBUGCONTROLLER: Cannot process instruction file: " + ex.Message);
            }
        }
        /// <summary>
        /// Restores one path from a module's snapshot. The time label must match yyyy-MM-dd
        /// HH-mm-ss, the same format SubmitResponse writes; a parse failure lands in the catch and
        /// is answered as FINISHEDRESTORE with error 1.
        /// </summary>
        private static void ProcessStartRestoreInstuction(String ModuleName, String SnapshotTimeLabel, String RestorePath, String RestoreTo)
        {
            try
            {
                MessageEventArgs e = null;
                bool defaultEnabledSnapshot = false;
                DateTime snapshotTime = DateTime.ParseExact(SnapshotTimeLabel, "yyyy-MM-dd HH-mm-ss", null);
                DateTime defaultTime = SystemController.SystemController.Instance.GetLastSnapshotTime(ModuleName);
                // A label equal to the module's last snapshot time leaves defaultEnabledSnapshot
                // false, so SnapshotTime is not set and the controller gets the default snapshot.
                if (snapshotTime != defaultTime)
                {
                    defaultEnabledSnapshot = true;
                }
                XMLModule item = null;
                XMLInclude includeItem = null;
                // The scan does not stop at a hit, so if names repeat the last matching module
                // wins.
                foreach (XMLModule module in SystemController.SystemController.Instance.GetModuleList())
                {
                    if (module.ModuleName == ModuleName)
                    {
                        item = module;
                    }
                }
                if (item == null)
                {
                    SubmitResponse(ModuleName, "FINISHEDRESTORE", 1);
                    return;
                }
                // Both sides get a final slash before the prefix test, so include C:\Data matches
                // C:\Data\Sub\ but not C:\Database\. When several includes match, the last one in
                // the list is used.
                foreach (XMLInclude include in item.IncludeList)
                {
                    if (WhCopyUtilities.AddFinalSlashToPath(RestorePath).StartsWith(WhCopyUtilities.AddFinalSlashToPath(include.Path)))
                    {
                        includeItem = include;
                    }
                }
                if (includeItem == null)
                {
                    SubmitResponse(ModuleName, "FINISHEDRESTORE", 1);
                    return;
                }
                String _overrideSourcePath = "";
                String _overrideRestorePath = "";
                // The controller returns the converted restore root and fills _overrideSourcePath
                // through the out parameter; both are prefixed to the relative path below.
                _overrideRestorePath = SystemController.SystemController.Instance.ConvertPathForRestore(includeItem, ModuleName, defaultEnabledSnapshot, out _overrideSourcePath);
                XMLRestoreParameters restore = new XMLRestoreParameters();
                List<XMLRestoreParameters> restores = new List<XMLRestoreParameters>();

                if (defaultEnabledSnapshot)
                {
                    restore.SnapshotTime = snapshotTime;
                }
                // A trailing backslash marks a folder, anything else a file. Replace strips the
                // include path, e.g. C:\Data\Sub\ becomes \Sub\, and LatestPath receives that
                // relative part only when the override source path is not empty.
                if (RestorePath.EndsWith("\\"))
                {
                    restore.IsFile = false;                    
                    restore.LatestPath = _overrideSourcePath + (_overrideSourcePath != "" ? RestorePath.Replace(includeItem.Path, "") : "");
                    restore.SourcePath = _overrideRestorePath + RestorePath.Replace(includeItem.Path, "");
                }
                else
                {
                    restore.IsFile = true;
                    String _justTheFileName = Path.GetFileName(RestorePath);                    
                    restore.LatestPath = _overrideSourcePath + (_overrideSourcePath != "" ? RestorePath.Replace(includeItem.Path, "") : "");
                    restore.SourcePath = _overrideRestorePath + RestorePath.Replace(includeItem.Path, "");
                }
                // CleanRestore and OverWrite are set for every debug restore, and the list always
                // holds this single entry.
                restore.RestorePath = RestoreTo;
                restore.CleanRestore = true;
                restore.OverWrite = true;
                restores.Add(restore);

                // As with backups, only an immediate Failure is answered here; a started restore
                // is answered by the FinishedRestore handlers.
                if (SystemController.SystemController.Instance.RestoreModule(ModuleName, restores, out e) == Definitions.ReturnResult.Failure)
                {
                    SubmitResponse(ModuleName, "FINISHEDRESTORE", 1);
                    return;
                }
            }
            catch (Exception ex)
            {
                UILogProvider.WriteToLog("DEBUGCONTROLLER: Cannot process instruction file: " + ex.Message);
                SubmitResponse(ModuleName, "FINISHEDRESTORE", 1);
            }
        }
        /// <summary>
        /// Appends Operation|Module|local time as yyyy-MM-dd HH-mm-ss|ErrorCode, e.g.
        /// FINISHEDBAK|Docs|&lt;time&gt;|0, creating the file when it does not exist. Write errors
        /// are logged and not retried.
        /// </summary>
        private static void SubmitResponse(String ModuleName, String Operation, int ErrorCode)
        {
            TextWriter txtOutFile = null;
            try
            {

                if (File.Exists(debugResponseFilePath))
                {
                    txtOutFile = File.AppendText(debugResponseFilePath);
                }
                else
                {
                    txtOutFile = File.CreateText(debugResponseFilePath);
                }
                txtOutFile.WriteLine(string.Format("{0}|{1}|{2}|{3}", Operation, ModuleName, DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss"),ErrorCode));

            }
            catch (Exception ex)
            {
                UILogProvider.WriteToLog("DEBUGCONTROLLER: Cannot process instruction file: " + ex.Message);
            }
            finally
            {
                //Make sure the writer and its underlying filestream have been disposed of.
                try
                {
                    // If opening the file failed, txtOutFile is null and the empty catch absorbs
                    // the resulting exception; otherwise closing flushes the line and releases the
                    // file.
                    txtOutFile.Close();
                    txtOutFile.Dispose();
                    txtOutFile = null;
                }
                catch { }
            }
        }
    }
}
