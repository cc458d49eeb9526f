using System;
using System.IO;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Serialization;
using Wormhole.Common.Properties;

namespace Wormhole.Common
{
    /// <summary>
    /// Reads and writes the XML documents, builds their paths and makes deep copies through XML.
    /// </summary>
    internal static class XMLDocument
    {
        /// <summary>held while a document is read, changed and written back</summary>
        internal static readonly object FileLock = new object();

        internal static T Clone<T>(T Source)
        {
            return FromXml<T>(ToXml(Source));
        }

        internal static string ToXml<T>(T Document)
        {
            StringWriter writer = new StringWriter();
            new XmlSerializer(typeof(T)).Serialize(writer, Document);
            return writer.ToString();
        }

        internal static T FromXml<T>(string Xml)
        {
            return (T)new XmlSerializer(typeof(T)).Deserialize(new StringReader(Xml));
        }

        internal static T Read<T>(string FilePath)
        {
            using (StreamReader reader = new StreamReader(FilePath))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
            }
        }

        internal static void Write<T>(T Document, string FilePath)
        {
            PutInPlace(FilePath, temp =>
            {
                using (StreamWriter writer = new StreamWriter(temp))
                {
                    new XmlSerializer(typeof(T)).Serialize(writer, Document);
                }
            });
        }

        internal static void WriteText(string Text, string FilePath)
        {
            PutInPlace(FilePath, temp => File.WriteAllText(temp, Text));
        }

        /// <summary>
        /// Writes a temporary file first, then puts it in place of FilePath; creates the folder.
        /// </summary>
        private static void PutInPlace(string FilePath, Action<string> WriteTemp)
        {
            string folder = Parent(FilePath);
            if (folder != "")
            {
                Directory.CreateDirectory(folder);
            }
            string temp = FilePath + ".tmp";
            WriteTemp(temp);
            if (File.Exists(FilePath))
            {
                File.Delete(FilePath);
            }
            File.Move(temp, FilePath);
        }

        /// <summary>
        /// Reads a document, or makes a new one when the file is missing.
        /// </summary>
        internal static T ReadOrNew<T>(string FilePath) where T : new()
        {
            return File.Exists(FilePath) ? Read<T>(FilePath) : new T();
        }

        /// <summary>
        /// Reads FilePath into Document (a new one when it fails): Success, or Failure when missing or unreadable.
        /// </summary>
        internal static Definitions.ReturnResult TryRead<T>(string FilePath, out T Document) where T : new()
        {
            try
            {
                Document = Read<T>(FilePath);
                return Definitions.ReturnResult.Success;
            }
            catch
            {
                Document = new T();
                return Definitions.ReturnResult.Failure;
            }
        }

        internal static Definitions.ReturnResult TryWrite<T>(T Document, string FilePath)
        {
            try
            {
                Write(Document, FilePath);
                return Definitions.ReturnResult.Success;
            }
            catch
            {
                return Definitions.ReturnResult.Failure;
            }
        }

        /// <summary>
        /// The folder that holds Path (trailing separators ignored), "" when there is none.
        /// </summary>
        internal static string Parent(string Path)
        {
            string trimmed = Path.TrimEnd('\\', '/');
            int index = trimmed.LastIndexOfAny(new char[] { '\\', '/' });
            return index < 0 ? "" : trimmed.Substring(0, index);
        }

        /// <summary>
        /// A path in the master folder made of the given parts.
        /// </summary>
        internal static string InMaster(params string[] Parts)
        {
            return XMLMasterFile.GetMasterPath() + "\\" + string.Join("\\", Parts);
        }

        /// <summary>
        /// The file of a snapshot's document in a module folder: "yyyy-MM-dd HH-mm-ss.xml" (the snapshot time).
        /// </summary>
        internal static string SnapshotFile(string Folder, string ModuleName, DateTime SnapshotTime)
        {
            return InMaster(FileNames.Default.DATA_DIR, Folder, ModuleName, SnapshotTime.ToString("yyyy-MM-dd HH-mm-ss", CultureInfo.InvariantCulture) + ".xml");
        }
    }

    /// <summary>
    /// The layout of the backups on the destination and whether the destination is attached.
    /// Global = (UNCBackupPath, or the DeviceID) \ [DestinationFolder \] ROOT_DEST \ (6 letters of the process name)_ProcessID;
    /// an include's latest folder is Global \ Module \ LATEST_DIR \ (first character of the include path, e.g. "D" or "/").
    /// On this machine a DeviceID that is not a drive letter is a local folder (e.g. "/srv/backup"): it is attached
    /// when it exists or can be created, and Hardware describes it.
    /// </summary>
    public static class XMLFileUtilities
    {
        /// <summary>
        /// The latest folder of an include: Global\Module\LATEST_DIR\drive letter.
        /// </summary>
        public static string GetLatestDestPath(ref XMLMaster Master, string ModuleName, XMLInclude Include, ref LogicalDrive Drive, bool SpecialFolder)
        {
            string device = (Drive != null && !string.IsNullOrEmpty(Drive.DeviceID)) ? Drive.DeviceID : Master.DeviceID;
            string root = Master.UNCBackupPath != "" ? Master.UNCBackupPath.TrimEnd('\\') : device;
            string server = Master.ProcessName.Substring(Master.ProcessName.IndexOf('\\') + 1);
            if (server.Length > 6)
            {
                server = server.Substring(0, 6);
            }
            return root + "\\" + (Master.DestinationFolder != "" ? Master.DestinationFolder + "\\" : "") + ProductBrandManager.ROOT_DEST + "\\"
                + server + "_" + Master.ProcessID + "\\" + ModuleName + "\\" + FileNames.Default.LATEST_DIR + "\\" + Include.Path.Substring(0, 1);
        }

        /// <summary>
        /// The module's folder on the destination (Global\Module, no final slash), "" when the latest path is not known.
        /// </summary>
        public static string GetUpperDestPath(XMLInclude Include, bool SpecialFolder)
        {
            int index = Include.LatestDestPath.LastIndexOf("\\" + FileNames.Default.LATEST_DIR + "\\");
            return index < 0 ? "" : Include.LatestDestPath.Substring(0, index);
        }

        /// <summary>
        /// Finds the master's destination. Returns true when it is NOT attached (Drive is then empty).
        /// </summary>
        public static bool GetAttachedDrive(ref XMLMaster Master, out LogicalDrive Drive, bool CreateFolder)
        {
            Exception ex;
            return !Attach(Master, out Drive, CreateFolder, out ex);
        }

        /// <summary>
        /// Finds the master's destination: SUCCEEDED when it is attached, else FAILED with the reason in Ex.
        /// A share is reached through the host's own mount or logon, so the credentials are not needed to test it here.
        /// </summary>
        public static Definitions.ReturnResult GetAttachedDriveAuthenticate(ref XMLMaster Master, out LogicalDrive Drive, bool CreateFolder, List<UNCAccessWithCredentials> Credentials, out Exception Ex)
        {
            return Attach(Master, out Drive, CreateFolder, out Ex) ? Definitions.ReturnResult.SUCCEEDED : Definitions.ReturnResult.FAILED;
        }

        private static bool Attach(XMLMaster Master, out LogicalDrive Drive, bool CreateFolder, out Exception Ex)
        {
            string device = Master.UNCBackupPath != "" ? Master.UNCBackupPath : Master.DeviceID;
            Drive = new LogicalDrive();
            Ex = null;
            try
            {
                bool found = !Hardware.GetSingleLogicalDrive(ref Drive, device);
                bool isFolder = device != "" && !device.StartsWith("\\\\") && !(device.TrimEnd('\\').Length == 2 && device[1] == ':');
                if (!found && CreateFolder && isFolder)
                {
                    Directory.CreateDirectory(device);
                    found = !Hardware.GetSingleLogicalDrive(ref Drive, device);
                }
                if (found && !string.IsNullOrEmpty(Drive.FileSystem))
                {
                    return true;
                }
            }
            catch (Exception e)
            {
                Ex = e;
            }
            Drive = new LogicalDrive();
            Ex = Ex ?? new Exception("The backup destination " + device + " is not attached.");
            return false;
        }
    }

    /// <summary>
    /// The results of a module's snapshots, oldest first, in one file: master\DATA_DIR\RESULTS_DIR\Module\Results.xml.
    /// </summary>
    public static class XMLResultsCollectionFile
    {
        private static string FolderOf(string ModuleName)
        {
            return XMLDocument.InMaster(FileNames.Default.DATA_DIR, FileNames.Default.RESULTS_DIR, ModuleName);
        }

        private static string FileOf(string ModuleName)
        {
            return FolderOf(ModuleName) + "\\Results.xml";
        }

        /// <summary>
        /// Reads, changes and writes back a module's results; returns the exception, null on success.
        /// </summary>
        private static Exception Update(string ModuleName, Action<List<XMLResults>> Change)
        {
            try
            {
                lock (XMLDocument.FileLock)
                {
                    XMLResultsCollection collection = XMLDocument.ReadOrNew<XMLResultsCollection>(FileOf(ModuleName));
                    Change(collection.ResultsList);
                    XMLDocument.Write(collection, FileOf(ModuleName));
                }
                return null;
            }
            catch (Exception e)
            {
                return e;
            }
        }

        private static Definitions.ReturnResult ResultOf(Exception Ex)
        {
            return Ex == null ? Definitions.ReturnResult.SUCCEEDED : Definitions.ReturnResult.FAILED;
        }

        /// <summary>
        /// Reads the module's results (none when there is no file). Count is the number of results files
        /// wanted, newest first (-1 = all); a module keeps one file, so every Count reads all its results.
        /// InFile names the file read.
        /// </summary>
        public static Definitions.ReturnResult GetDocument(ref XMLResultsCollection Collection, string ModuleName, int Count, out string InFile, out Exception Ex)
        {
            InFile = FileOf(ModuleName);
            Ex = null;
            try
            {
                lock (XMLDocument.FileLock)
                {
                    Collection = XMLDocument.ReadOrNew<XMLResultsCollection>(InFile);
                }
            }
            catch (Exception e)
            {
                Ex = e;
            }
            return ResultOf(Ex);
        }

        /// <summary>
        /// The results taken after the given time.
        /// </summary>
        public static Definitions.ReturnResult GetDocumentTimeStamp(ref XMLResultsCollection Collection, string ModuleName, DateTime After, out Exception Ex)
        {
            string file;
            XMLResultsCollection all = new XMLResultsCollection();
            Definitions.ReturnResult result = GetDocument(ref all, ModuleName, -1, out file, out Ex);
            Collection = new XMLResultsCollection();
            Collection.ResultsList = all.ResultsList.FindAll(r => r.SnapshotTime > After);
            return result;
        }

        /// <summary>
        /// Marks the snapshot taken at SnapshotTime as deleted (FAILED when there is none).
        /// </summary>
        public static Definitions.ReturnResult DeleteSingleTimeStamp(DateTime SnapshotTime, string ModuleName, out Exception Ex)
        {
            Ex = Update(ModuleName, list =>
            {
                XMLResults found = list.Find(r => r.SnapshotTime == SnapshotTime);
                if (found == null)
                {
                    throw new Exception("No snapshot of " + ModuleName + " at " + SnapshotTime.ToString());
                }
                found.Deleted = true;
            });
            return ResultOf(Ex);
        }

        /// <summary>
        /// Marks every snapshot up to and including SnapshotTime as deleted.
        /// </summary>
        public static Definitions.ReturnResult DeleteFromTimeStamp(DateTime SnapshotTime, string ModuleName, out Exception Ex)
        {
            Ex = Update(ModuleName, list => list.ForEach(r => r.Deleted |= r.SnapshotTime <= SnapshotTime));
            return ResultOf(Ex);
        }

        /// <summary>
        /// Undeletes the deleted snapshots whose history is still there (not maintained).
        /// </summary>
        public static Definitions.ReturnResult UnDeleteAll(string ModuleName, out Exception Ex)
        {
            Ex = Update(ModuleName, list => list.ForEach(r => r.Deleted &= r.Maintained));
            return ResultOf(Ex);
        }

        /// <summary>
        /// Records that the history of the snapshots up to SnapshotTime is gone: they become maintained and DELETED.
        /// The latest valid completion and later ones are never touched.
        /// </summary>
        public static Definitions.ReturnResult MarkMaintainedFromTimeStamp(DateTime SnapshotTime, DateTime LatestValidCompletion, string ModuleName, out Exception Ex)
        {
            Ex = Update(ModuleName, list =>
            {
                foreach (XMLResults r in list)
                {
                    if (r.SnapshotTime <= SnapshotTime && r.SnapshotTime < LatestValidCompletion)
                    {
                        r.Maintained = true;
                        r.SnapshotResult = Definitions.OperationResults.DELETED;
                    }
                }
            });
            return ResultOf(Ex);
        }

        /// <summary>
        /// Takes SizeDeleted off the history size of the newest results, back to the newest successful one.
        /// Returns true on error.
        /// </summary>
        public static bool UpdateHistorySize(string ModuleName, long SizeDeleted, out Exception Ex)
        {
            Ex = Update(ModuleName, list =>
            {
                for (int i = list.Count - 1; i > -1; i--)
                {
                    list[i].SizeOfHistory -= SizeDeleted;
                    list[i].HistorySizeMaintained = true;
                    if (list[i].SnapshotResult == Definitions.OperationResults.Successful)
                    {
                        break;
                    }
                }
            });
            return Ex != null;
        }

        /// <summary>
        /// Deletes all results of the module.
        /// </summary>
        public static void DeleteAllResultsFiles(string ModuleName)
        {
            lock (XMLDocument.FileLock)
            {
                if (Directory.Exists(FolderOf(ModuleName)))
                {
                    Directory.Delete(FolderOf(ModuleName), true);
                }
            }
        }

        /// <summary>
        /// Turns the newest result into a failure when it is a success. Returns true on error.
        /// </summary>
        public static bool ChangeLastSuccessToFailure(string ModuleName, out Exception Ex)
        {
            Ex = Update(ModuleName, list =>
            {
                if (list.Count > 0 && list[list.Count - 1].SnapshotResult == Definitions.OperationResults.Successful)
                {
                    list[list.Count - 1].SnapshotResult = Definitions.OperationResults.Unsuccessful;
                }
            });
            return Ex != null;
        }

        /// <summary>
        /// Appends a result. Except after a first backup, its SizeOfLatest and SizeOfHistory become the newest
        /// result's totals plus its changes. Returns true on error.
        /// </summary>
        public static bool AddResult(ref XMLResults Result, string ModuleName, out Exception Ex)
        {
            XMLResults added = Result;
            Ex = Update(ModuleName, list =>
            {
                if (!added.FirstBackup && list.Count > 0)
                {
                    added.SizeOfLatest = list[list.Count - 1].SizeOfLatest + added.ChangeInLatest;
                    added.SizeOfHistory = list[list.Count - 1].SizeOfHistory + added.ChangeInHistory;
                }
                list.Add(added);
            });
            return Ex != null;
        }
    }

    /// <summary>
    /// The file counts of all modules: master\FileCounts.xml.
    /// </summary>
    public static class XMLFileCountsFile
    {
        private static string FilePath
        {
            get { return XMLDocument.InMaster("FileCounts.xml"); }
        }

        /// <summary>
        /// FileNotPresent when there is no file yet.
        /// </summary>
        public static Definitions.ReturnResult GetDocument(out XMLFileCountsCollection Collection)
        {
            if (!File.Exists(FilePath))
            {
                Collection = new XMLFileCountsCollection();
                return Definitions.ReturnResult.FileNotPresent;
            }
            return XMLDocument.TryRead(FilePath, out Collection);
        }

        public static Definitions.ReturnResult SetDocument(XMLFileCountsCollection Collection)
        {
            return XMLDocument.TryWrite(Collection, FilePath);
        }
    }

    /// <summary>
    /// The history of the mirror runs: master\MIRROR_DATA\SyncHistory.xml.
    /// </summary>
    public static class XMLSyncLog
    {
        private static string FilePath
        {
            get { return XMLDocument.InMaster(FileNames.Default.MIRROR_DATA, "SyncHistory.xml"); }
        }

        /// <summary>
        /// Reads the history; an empty one when there is none.
        /// </summary>
        public static Definitions.ReturnResult GetDocument(out XMLSyncCollection Collection)
        {
            if (!File.Exists(FilePath))
            {
                Collection = new XMLSyncCollection();
                return Definitions.ReturnResult.Success;
            }
            return XMLDocument.TryRead(FilePath, out Collection);
        }

        public static Definitions.ReturnResult SetDocument(ref XMLSyncCollection Collection)
        {
            return XMLDocument.TryWrite(Collection, FilePath);
        }
    }

    /// <summary>
    /// The consistency trace of a snapshot in progress, in the file the caller names.
    /// </summary>
    public static class XMLConsistencyFile
    {
        public static Definitions.ReturnResult SetDocument(ref XMLConsistencyTrace Trace, string FileName, out string Error)
        {
            Error = "";
            try
            {
                XMLDocument.Write(Trace, FileName);
                return Definitions.ReturnResult.Success;
            }
            catch (Exception e)
            {
                Error = e.Message;
                return Definitions.ReturnResult.Failure;
            }
        }

        public static Definitions.ReturnResult GetDocument(out XMLConsistencyTrace Trace, string FileName)
        {
            return XMLDocument.TryRead(FileName, out Trace);
        }
    }

    /// <summary>
    /// The history of a module's include and exclude changes: master\DATA_DIR\Module_IncludeExclude.xml.
    /// </summary>
    public static class XMLIncludeExcludeFile
    {
        private static string FileOf(string ModuleName)
        {
            return XMLDocument.InMaster(FileNames.Default.DATA_DIR, ModuleName + "_IncludeExclude.xml");
        }

        /// <summary>
        /// Failure when the file is missing or unreadable.
        /// </summary>
        public static Definitions.ReturnResult GetDocument(out XMLIncludeExcludeCollection Collection, string ModuleName)
        {
            return XMLDocument.TryRead(FileOf(ModuleName), out Collection);
        }

        public static Definitions.ReturnResult SetDocument(ref XMLIncludeExcludeCollection Collection, string ModuleName)
        {
            return XMLDocument.TryWrite(Collection, FileOf(ModuleName));
        }
    }

    /// <summary>
    /// The changes of each snapshot: master\DATA_DIR\CHANGES_DIR\Module\(snapshot time).xml.
    /// </summary>
    public static class XMLLogFile
    {
        public static Definitions.ReturnResult SetDocument(ref XMLLog Log, string ModuleName)
        {
            return XMLDocument.TryWrite(Log, XMLDocument.SnapshotFile(FileNames.Default.CHANGES_DIR, ModuleName, Log.SnapshotTime));
        }

        public static Definitions.ReturnResult GetDocument(out XMLLog Log, string ModuleName, DateTime SnapshotTime)
        {
            return XMLDocument.TryRead(XMLDocument.SnapshotFile(FileNames.Default.CHANGES_DIR, ModuleName, SnapshotTime), out Log);
        }
    }

    /// <summary>
    /// The errors of each snapshot: master\DATA_DIR\ERROR_DIR\Module\(snapshot time).xml.
    /// </summary>
    public static class XMLErrorsFile
    {
        public static Definitions.ReturnResult SetDocument(ref XMLErrors Errors, string ModuleName)
        {
            return XMLDocument.TryWrite(Errors, XMLDocument.SnapshotFile(FileNames.Default.ERROR_DIR, ModuleName, Errors.SnapshotTime));
        }

        public static Definitions.ReturnResult GetDocument(out XMLErrors Errors, string ModuleName, DateTime SnapshotTime)
        {
            return XMLDocument.TryRead(XMLDocument.SnapshotFile(FileNames.Default.ERROR_DIR, ModuleName, SnapshotTime), out Errors);
        }
    }
}
