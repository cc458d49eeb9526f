using System;
using System.IO;
using System.Text;
using System.Globalization;
using System.Collections.Generic;
using Wormhole.Common.Properties;

namespace Wormhole.Common
{
    /// <summary>
    /// Metadata of the history folders. Every history folder keeps a journal, altdata.dat, with
    /// one line "yyyy-MM-dd HH-mm-ss|action|name" per metadata change of an item of the matching
    /// latest folder in a snapshot (CopyMetaData, DateCreatedChanged, Excluded, MowFileFolder =
    /// removed; folder names end with '\'); the history root's journal also records
    /// "time|RootsPatched|include path". Before a journal is changed it is copied to
    /// altdata.dat-&lt;time&gt;.bak, and the .bak (or the new journal) is listed in the module's
    /// METADATA_CONSISTENCY file, so a failed snapshot can be rolled back.
    /// </summary>
    public static class HistoryFolderManager
    {
        private const string JournalName = "altdata.dat";
        private const string RootsPatched = "RootsPatched";
        private const string StampFormat = "yyyy-MM-dd HH-mm-ss";

        /// <summary>
        /// Rolls the history journals back to their state before the failed snapshot: every
        /// listed .bak goes back to altdata.dat and every listed new journal is removed.
        /// </summary>
        public static Definitions.ReturnResult RecoverHistory(XMLModule Module, out string Error, FileStream LogStream, object LogLock, int LogLevel)
        {
            Error = "";
            string list = ConsistencyFile(Module);
            if (!File.Exists(list))
            {
                return Definitions.ReturnResult.Success;
            }
            foreach (string line in File.ReadAllLines(list))
            {
                if (line == "")
                {
                    continue;
                }
                try
                {
                    if (line.EndsWith(".bak", StringComparison.OrdinalIgnoreCase))
                    {
                        if (File.Exists(line))
                        {
                            WhCopyUtilities.FileSafeMove(line, WhCopyUtilities.AddFinalSlashToPath(WhCopyUtilities.PathGetDirectoryName(line)) + JournalName);
                        }
                    }
                    else
                    {
                        WhCopyUtilities.FileDelete(line);
                    }
                    WhCopyUtilities.Trace(LogStream, LogLock, LogLevel, true, "History metadata recovered: " + line);
                }
                catch (Exception e)
                {
                    Error = Error == "" ? line + ": " + e.Message : Error;
                    WhCopyUtilities.Trace(LogStream, LogLock, LogLevel, false, "Cannot recover history metadata " + line + ": " + e.Message);
                }
            }
            return Error == "" ? Definitions.ReturnResult.Success : Definitions.ReturnResult.Failure;
        }

        /// <summary>
        /// Applies the snapshot's metadata changes (keys are latest paths): copied and created
        /// items get the times of their source, and every change is journalled in the matching
        /// history folder. Items whose times fail are listed in FilesWithErrors; Failure when the
        /// journals cannot be written.
        /// </summary>
        public static Definitions.ReturnResult UpdateMetaData(SortedDictionary<string, MetaDataEntry> Changes, XMLModule Module, DateTime SnapshotTime, List<string> FilesWithErrors, XMLErrors Errors, FileStream LogStream, object LogLock, int LogLevel, bool FirstTime)
        {
            foreach (KeyValuePair<string, MetaDataEntry> change in Changes)
            {
                string item = WhCopyUtilities.RemoveFinalSlashFromPath(change.Key);
                if (change.Value == MetaDataEntry.CopyMetaData || change.Value == MetaDataEntry.DateCreatedChanged)
                {
                    string source = WhCopyUtilities.SourceOfLatest(Module, item);
                    try
                    {
                        if (source != null && (File.Exists(source) || Directory.Exists(source)) && (File.Exists(item) || Directory.Exists(item)))
                        {
                            WhCopyUtilities.CopyTimes(source, item);
                        }
                    }
                    catch (Exception e)
                    {
                        FilesWithErrors.Add(item);
                        Errors.AddSS(false, item, source == null ? "" : source, WhCopyUtilities.ErrorHistory, "Cannot copy the times", e.Message, false);
                        WhCopyUtilities.Trace(LogStream, LogLock, LogLevel, false, "Cannot set the times of " + item + ": " + e.Message);
                    }
                }
            }
            return Journal(Changes, Module, SnapshotTime, FilesWithErrors, LogStream, LogLock, LogLevel);
        }

        /// <summary>
        /// Journals the changes (keys are latest paths, folders with a final '\') in the matching
        /// history folders, listing each journal in the consistency file first. Failure (listed in
        /// FilesWithErrors) when the journals cannot be written.
        /// </summary>
        public static Definitions.ReturnResult Journal(SortedDictionary<string, MetaDataEntry> Changes, XMLModule Module, DateTime SnapshotTime, List<string> FilesWithErrors, FileStream LogStream, object LogLock, int LogLevel)
        {
            string upper = UpperPath(Module);
            string latestRoot = upper + "\\" + FileNames.Default.LATEST_DIR;
            string historyRoot = upper + "\\" + FileNames.Default.HISTORY_DIR;
            string stamp = SnapshotTime.ToString(StampFormat, CultureInfo.InvariantCulture);
            SortedDictionary<string, StringBuilder> journals = new SortedDictionary<string, StringBuilder>(StringComparer.OrdinalIgnoreCase);
            foreach (KeyValuePair<string, MetaDataEntry> change in Changes)
            {
                string item = WhCopyUtilities.RemoveFinalSlashFromPath(change.Key);
                string folder = WhCopyUtilities.PathGetDirectoryName(item).Replace(latestRoot, historyRoot);
                if (!journals.ContainsKey(folder))
                {
                    journals.Add(folder, new StringBuilder());
                }
                journals[folder].Append(stamp + "|" + change.Value.ToString() + "|" + WhCopyUtilities.PathGetFileName(item) + (change.Key.EndsWith("\\") ? "\\" : "") + "\r\n");
            }
            if (journals.Count == 0)
            {
                return Definitions.ReturnResult.Success;
            }
            try
            {
                StringBuilder list = new StringBuilder();
                foreach (string folder in journals.Keys)
                {
                    string journal = WhCopyUtilities.AddFinalSlashToPath(folder) + JournalName;
                    if (File.Exists(journal))
                    {
                        File.Copy(journal, journal + "-" + stamp + ".bak", true);
                        list.Append(journal + "-" + stamp + ".bak\r\n");
                    }
                    else
                    {
                        list.Append(journal + "\r\n");
                    }
                }
                string listFile = ConsistencyFile(Module);
                Directory.CreateDirectory(WhCopyUtilities.PathGetDirectoryName(listFile));
                File.AppendAllText(listFile, list.ToString());
                foreach (KeyValuePair<string, StringBuilder> journal in journals)
                {
                    Directory.CreateDirectory(journal.Key);
                    File.AppendAllText(WhCopyUtilities.AddFinalSlashToPath(journal.Key) + JournalName, journal.Value.ToString());
                }
                WhCopyUtilities.Trace(LogStream, LogLock, LogLevel, true, "History metadata: " + Changes.Count.ToString() + " changes in " + journals.Count.ToString() + " folders");
                return Definitions.ReturnResult.Success;
            }
            catch (Exception e)
            {
                FilesWithErrors.Add(historyRoot + ": " + e.Message);
                WhCopyUtilities.Trace(LogStream, LogLock, LogLevel, false, "Cannot write the history metadata: " + e.Message);
                return Definitions.ReturnResult.Failure;
            }
        }

        /// <summary>
        /// True on a first backup, or when an include's root folders were never patched.
        /// </summary>
        public static bool IsPatchRequired(XMLModule Module, FileStream LogStream, object LogLock, int LogLevel, bool FirstTime)
        {
            if (FirstTime)
            {
                return true;
            }
            List<string> patched = new List<string>();
            string journal = RootJournal(Module);
            if (File.Exists(journal))
            {
                foreach (string line in File.ReadAllLines(journal))
                {
                    string[] parts = line.Split('|');
                    if (parts.Length == 3 && parts[1] == RootsPatched)
                    {
                        patched.Add(parts[2].ToUpperInvariant());
                    }
                }
            }
            foreach (XMLInclude include in Module.IncludeList)
            {
                if (!patched.Contains(include.Path.ToUpperInvariant()))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Gives the folders from the include's latest folder up to LatestRoot (and their history
        /// twins under HistoryRoot) the times of the matching source folders, and journals each
        /// of them in its parent history folder, so that history can be browsed from the root.
        /// Errors are listed.
        /// </summary>
        public static Definitions.ReturnResult PatchMetaDataForRootFolders(string IncludePath, string LatestRoot, string HistoryRoot, XMLModule Module, DateTime SnapshotTime, ref bool Abort, List<string> Errors, FileStream LogStream, object LogLock, int LogLevel, bool FirstTime)
        {
            XMLInclude include = Module.IncludeList.Find(delegate (XMLInclude Item) { return string.Equals(Item.Path, IncludePath, StringComparison.OrdinalIgnoreCase); });
            if (include == null)
            {
                Errors.Add(IncludePath + ": not an include of " + Module.ModuleName);
                return Definitions.ReturnResult.Failure;
            }
            string latest = WhCopyUtilities.RemoveFinalSlashFromPath(WhCopyUtilities.LatestPathOf(include.LatestDestPath, include.Path));
            string source = include.Path;
            SortedDictionary<string, MetaDataEntry> folders = new SortedDictionary<string, MetaDataEntry>(StringComparer.OrdinalIgnoreCase);
            while (latest.Length > WhCopyUtilities.RemoveFinalSlashFromPath(LatestRoot).Length && !Abort)
            {
                try
                {
                    if (Directory.Exists(latest) && Directory.Exists(source))
                    {
                        WhCopyUtilities.CopyTimes(source, latest);
                        string history = latest.Replace(LatestRoot, HistoryRoot);
                        if (WhCopyUtilities.PathGetFileName(latest) != "")
                        {
                            folders[latest + "\\"] = MetaDataEntry.CopyMetaData;
                        }
                        if (Directory.Exists(history))
                        {
                            WhCopyUtilities.CopyTimes(source, history);
                        }
                        WhCopyUtilities.Trace(LogStream, LogLock, LogLevel, true, "Patched root folder " + latest + " from " + source);
                    }
                }
                catch (Exception e)
                {
                    Errors.Add(latest + ": " + e.Message);
                }
                latest = WhCopyUtilities.PathGetDirectoryName(latest);
                source = WhCopyUtilities.PathGetDirectoryName(WhCopyUtilities.RemoveFinalSlashFromPath(source));
            }
            if (Journal(folders, Module, SnapshotTime, Errors, LogStream, LogLock, LogLevel) == Definitions.ReturnResult.Failure)
            {
                return Definitions.ReturnResult.Failure;
            }
            return Abort ? Definitions.ReturnResult.Failure : Definitions.ReturnResult.Success;
        }

        /// <summary>
        /// Records in the history root's journal that the root folders of every include are patched.
        /// </summary>
        public static void RegisterPatchComplete(XMLModule Module, FileStream LogStream, object LogLock, int LogLevel)
        {
            try
            {
                string journal = RootJournal(Module);
                StringBuilder lines = new StringBuilder();
                foreach (XMLInclude include in Module.IncludeList)
                {
                    lines.Append(DateTime.Now.ToString(StampFormat, CultureInfo.InvariantCulture) + "|" + RootsPatched + "|" + include.Path + "\r\n");
                }
                Directory.CreateDirectory(WhCopyUtilities.PathGetDirectoryName(journal));
                File.AppendAllText(journal, lines.ToString());
            }
            catch (Exception e)
            {
                WhCopyUtilities.Trace(LogStream, LogLock, LogLevel, false, "Cannot register the root folder patch: " + e.Message);
            }
        }

        private static string UpperPath(XMLModule Module)
        {
            return XMLFileUtilities.GetUpperDestPath(Module.IncludeList[0], Module.SpecialFolder);
        }

        private static string RootJournal(XMLModule Module)
        {
            return UpperPath(Module) + "\\" + FileNames.Default.HISTORY_DIR + "\\" + JournalName;
        }

        /// <summary>
        /// &lt;parent of Upper&gt;\WORMHOLE_SUBDIR\RECOVERY_DATA\&lt;module&gt;\METADATA_CONSISTENCY, as the engine reads it.
        /// </summary>
        private static string ConsistencyFile(XMLModule Module)
        {
            string upper = UpperPath(Module);
            return upper.Substring(0, upper.LastIndexOf('\\')) + "\\" + ProductBrandManager.WORMHOLE_SUBDIR + "\\" + FileNames.Default.RECOVERY_DATA + "\\" + Module.ModuleName + "\\" + FileNames.Default.METADATA_CONSISTENCY;
        }
    }
}
