using System;
using System.IO;
using System.Text;
using System.Globalization;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Wormhole.Common
{
    /// <summary>
    /// The copy engine and its file and path helpers. Paths are Windows strings with '\'
    /// ('/' is accepted too); a final '\' marks a folder.
    /// </summary>
    public static partial class WhCopyUtilities
    {
        /// <summary>
        /// Format of the time stamp in versioned names: "name-yyyy-MM-dd HH-mm-ss.tag".
        /// </summary>
        private const string StampFormat = "yyyy-MM-dd HH-mm-ss";
        private static readonly Regex StampedName = new Regex(@"^(.*)-(\d{4}-\d{2}-\d{2} \d{2}-\d{2}-\d{2})\.(alt|csdsig|dlt)$", RegexOptions.IgnoreCase);
        private static readonly Regex StampText = new Regex(@"\d{4}-\d{2}-\d{2} \d{2}-\d{2}-\d{2}", RegexOptions.RightToLeft);
        private static readonly char[] Slashes = { '\\', '/' };
        private const int MaxPath = 260;

        #region Paths

        /// <summary>
        /// Appends '\' ('/' to a path written only with '/') unless the path already ends with a slash.
        /// </summary>
        public static string AddFinalSlashToPath(string Path)
        {
            return Path.EndsWith("\\") || Path.EndsWith("/") ? Path : Path + (Path.IndexOf('\\') < 0 && Path.IndexOf('/') >= 0 ? "/" : "\\");
        }

        /// <summary>
        /// Removes one final slash, if any.
        /// </summary>
        public static string RemoveFinalSlashFromPath(string Path)
        {
            return Path.EndsWith("\\") || Path.EndsWith("/") ? Path.Substring(0, Path.Length - 1) : Path;
        }

        /// <summary>
        /// The folder part of a path, keeping its backslashes ("C:\a\b.txt" gives "C:\a", "C:\a" gives "C:\").
        /// </summary>
        public static string PathGetDirectoryName(string Path)
        {
            int index = Path.LastIndexOfAny(Slashes);
            if (index < 0)
            {
                return "";
            }
            string parent = Path.Substring(0, index == 0 ? 1 : index);
            return parent.EndsWith(":") ? parent + "\\" : parent;
        }

        /// <summary>
        /// The last part of a path ("" when it ends with a slash).
        /// </summary>
        public static string PathGetFileName(string Path)
        {
            return Path.Substring(Path.LastIndexOfAny(Slashes) + 1);
        }

        /// <summary>
        /// True when the path is longer than Windows' MAX_PATH allows.
        /// </summary>
        public static bool IsPathTooLong(string Path)
        {
            return Path.Length >= MaxPath;
        }

        /// <summary>
        /// True for a network path (\\server\share).
        /// </summary>
        public static bool IsPathUNC(string Path)
        {
            return Path.StartsWith("\\\\");
        }

        /// <summary>
        /// The long-path form (\\?\ prefix) on Windows; the path itself elsewhere.
        /// </summary>
        public static string ConvertToUNC(string Path)
        {
            if (Environment.OSVersion.Platform == PlatformID.Unix || Path.StartsWith("\\\\?\\"))
            {
                return Path;
            }
            return IsPathUNC(Path) ? "\\\\?\\UNC\\" + Path.Substring(2) : "\\\\?\\" + Path;
        }

        /// <summary>
        /// True when the path holds a character Windows does not allow in names.
        /// </summary>
        public static bool ContainsIllegalCharacters(string Path)
        {
            if (Path.StartsWith("\\\\?\\"))
            {
                Path = Path.Substring(4);
            }
            for (int i = 0; i < Path.Length; i++)
            {
                char c = Path[i];
                if (c < 32 || "<>\"|?*".IndexOf(c) >= 0 || (c == ':' && i != 1))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True if one of the excludes covers the path: a folder exclude (empty FileFilter) covers
        /// everything under its Path; a filter matches file names in Path (and below it when
        /// Recursive), or everywhere when Path is "". Folders are given with a final '\'.
        /// </summary>
        public static bool ExcludeEntry(string Path, List<XMLExclude> Excludes)
        {
            bool folder = Path.EndsWith("\\") || Path.EndsWith("/");
            string parent = AddFinalSlashToPath(PathGetDirectoryName(Path));
            foreach (XMLExclude exclude in Excludes)
            {
                string root = exclude.Path == null ? "" : exclude.Path;
                if (exclude.FileFilter == null || exclude.FileFilter == "")
                {
                    if (root != "" && (AddFinalSlashToPath(Path).StartsWith(AddFinalSlashToPath(root), StringComparison.OrdinalIgnoreCase)))
                    {
                        return true;
                    }
                }
                else if (!folder && WildcardMatch(PathGetFileName(Path), exclude.FileFilter) && (root == ""
                    || (exclude.Recursive ? parent.StartsWith(AddFinalSlashToPath(root), StringComparison.OrdinalIgnoreCase)
                        : string.Equals(parent, AddFinalSlashToPath(root), StringComparison.OrdinalIgnoreCase))))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True when Name matches a Windows wildcard pattern (* and ?), ignoring case.
        /// </summary>
        internal static bool WildcardMatch(string Name, string Pattern)
        {
            if (Pattern == "*" || Pattern == "*.*")
            {
                return true;
            }
            string expression = "^" + Regex.Escape(Pattern).Replace("\\*", ".*").Replace("\\?", ".") + "$";
            return Regex.IsMatch(Name, expression, RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// True when Path is one of Exceptions or lies under one of them.
        /// </summary>
        internal static bool IsException(string Path, List<string> Exceptions)
        {
            foreach (string exception in Exceptions)
            {
                if (AddFinalSlashToPath(Path).StartsWith(AddFinalSlashToPath(exception), StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The place of a source path in latest: the include's latest folder plus the path
        /// after its drive part ("C:\Docs\a.txt" under "...\Latest\C" gives "...\Latest\C\Docs\a.txt").
        /// </summary>
        internal static string LatestPathOf(string LatestDestPath, string SourcePath)
        {
            return AddFinalSlashToPath(LatestDestPath) + SourcePath.Substring(SourcePath.IndexOf('\\') + 1);
        }

        /// <summary>
        /// The source path of a path in latest, found through the module's includes; null if none covers it.
        /// </summary>
        internal static string SourceOfLatest(XMLModule Module, string LatestPath)
        {
            foreach (XMLInclude include in Module.IncludeList)
            {
                string root = AddFinalSlashToPath(LatestPathOf(include.LatestDestPath, include.Path));
                if (AddFinalSlashToPath(LatestPath).StartsWith(root, StringComparison.OrdinalIgnoreCase))
                {
                    string rest = LatestPath.Length > root.Length ? LatestPath.Substring(root.Length) : "";
                    return rest == "" ? include.Path : AddFinalSlashToPath(include.Path) + rest;
                }
            }
            return null;
        }

        #endregion

        #region Time stamps

        /// <summary>
        /// The versioned name of a file: FileName + "-yyyy-MM-dd HH-mm-ss." + Tag (Tag is "alt", "csdsig" or "dlt").
        /// </summary>
        public static string AddTimeStamp(string FileName, string Tag, DateTime Time)
        {
            return FileName + "-" + Time.ToString(StampFormat, CultureInfo.InvariantCulture) + "." + Tag;
        }

        /// <summary>
        /// The name without the time stamp and tag that AddTimeStamp added (unchanged if it has none).
        /// </summary>
        public static string RemoveTimeStamp(string FileName)
        {
            Match match = StampedName.Match(FileName);
            return match.Success ? match.Groups[1].Value : FileName;
        }

        /// <summary>
        /// The time in a versioned name, or DateTime.MinValue when it has none.
        /// </summary>
        public static DateTime ReturnTimeStamp(string FileName)
        {
            Match match = StampedName.Match(FileName);
            return match.Success ? ParseStamp(match.Groups[2].Value) : DateTime.MinValue;
        }

        /// <summary>
        /// The time in the name of a change or error log file (the last "yyyy-MM-dd HH-mm-ss" in
        /// its name), or DateTime.MinValue when it has none.
        /// </summary>
        public static DateTime ReturnTimeStampResultsFile(string FileName)
        {
            Match match = StampText.Match(PathGetFileName(FileName));
            return match.Success ? ParseStamp(match.Value) : DateTime.MinValue;
        }

        private static DateTime ParseStamp(string Text)
        {
            return DateTime.ParseExact(Text, StampFormat, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The tag of a versioned name ("alt", "csdsig", "dlt"), "" when it has none.
        /// </summary>
        private static string StampTag(string FileName)
        {
            Match match = StampedName.Match(FileName);
            return match.Success ? match.Groups[3].Value.ToLowerInvariant() : "";
        }

        /// <summary>
        /// True when FileName is a version stamped with the given snapshot time (to the second).
        /// </summary>
        private static bool HasStamp(string FileName, DateTime Time)
        {
            Match match = StampedName.Match(FileName);
            return match.Success && match.Groups[2].Value == Time.ToString(StampFormat, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The plain name a version goes back to: a signature version gets ".csdsig" back.
        /// </summary>
        private static string UnstampedName(string FileName)
        {
            return RemoveTimeStamp(FileName) + (StampTag(FileName) == "csdsig" ? ".csdsig" : "");
        }

        #endregion

        #region Files and folders

        /// <summary>
        /// True if the folder exists (a final slash is allowed).
        /// </summary>
        public static bool DirectoryExists(string Path)
        {
            return Directory.Exists(Path);
        }

        /// <summary>
        /// True if the file exists.
        /// </summary>
        public static bool FileExists(string Path)
        {
            return File.Exists(Path);
        }

        /// <summary>
        /// Creates the folder and its parents.
        /// </summary>
        public static void CreateDirectories(string Path)
        {
            Directory.CreateDirectory(Path);
        }

        /// <summary>
        /// Makes sure the folder exists; false if it cannot be created.
        /// </summary>
        public static bool CheckDirectory(string Path)
        {
            try
            {
                Directory.CreateDirectory(Path);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Removes an empty folder (throws if it is not empty).
        /// </summary>
        public static void RemoveDirectory(string Path)
        {
            Directory.Delete(Path, false);
        }

        /// <summary>
        /// Deletes a file, read-only or not, if it exists.
        /// </summary>
        public static void FileDelete(string Path)
        {
            if (File.Exists(Path))
            {
                ClearReadOnly(Path);
                File.Delete(Path);
            }
        }

        /// <summary>
        /// Moves a file, replacing the destination and creating its folder. Throws on failure.
        /// </summary>
        public static bool FileSafeMove(string Source, string Destination)
        {
            if (!File.Exists(Source))
            {
                throw new FileNotFoundException("File not found: " + Source, Source);
            }
            Directory.CreateDirectory(PathGetDirectoryName(Destination));
            FileDelete(Destination);
            File.Move(Source, Destination);
            return true;
        }

        /// <summary>
        /// Moves a file like FileSafeMove; access and path errors are thrown to the caller.
        /// </summary>
        public static void FileSafeMoveCheckPerm(string Source, string Destination)
        {
            FileSafeMove(Source, Destination);
        }

        /// <summary>
        /// Copies a file, replacing the destination and creating its folder.
        /// </summary>
        public static void FileSafeCopy(string Source, string Destination, string Unused)
        {
            Directory.CreateDirectory(PathGetDirectoryName(Destination));
            ClearReadOnly(Destination);
            File.Copy(Source, Destination, true);
        }

        /// <summary>
        /// Moves a file or a folder.
        /// </summary>
        public static void MoveFile(string Source, string Destination)
        {
            if (Directory.Exists(Source))
            {
                Directory.Move(Source, Destination);
            }
            else
            {
                File.Move(Source, Destination);
            }
        }

        /// <summary>
        /// The last write time of a file.
        /// </summary>
        public static DateTime GetFileLastModTimeWrapper(string Path)
        {
            return File.GetLastWriteTime(Path);
        }

        /// <summary>
        /// True when the name, with the signature suffix a reverse delta adds, would pass MAX_PATH.
        /// </summary>
        public static bool IsFileNameTooLongForReverseDelta(string Path)
        {
            return Path.Length + ".csdsig".Length >= MaxPath;
        }

        /// <summary>
        /// The size of a file, -1 if it cannot be read.
        /// </summary>
        public static long Win32GetFileSize(string Path)
        {
            try
            {
                return new FileInfo(Path).Length;
            }
            catch
            {
                return -1;
            }
        }

        /// <summary>
        /// Deletes a folder and everything in it (read-only files too).
        /// </summary>
        public static Definitions.ReturnResult Win32DeleteDirectory(string Path)
        {
            try
            {
                if (Directory.Exists(Path))
                {
                    foreach (string file in TreeFiles(Path, null))
                    {
                        ClearReadOnly(file);
                    }
                    Directory.Delete(Path, true);
                }
                return Definitions.ReturnResult.Success;
            }
            catch
            {
                return Definitions.ReturnResult.Failure;
            }
        }

        /// <summary>
        /// Copies a folder tree, replacing files that exist.
        /// </summary>
        public static void Win32RawCopyDirectory(string Source, string Destination)
        {
            Directory.CreateDirectory(Destination);
            DirectoryInfo info = new DirectoryInfo(AddFinalSlashToPath(Source));
            foreach (FileInfo file in info.GetFiles())
            {
                FileSafeCopy(AddFinalSlashToPath(Source) + file.Name, AddFinalSlashToPath(Destination) + file.Name, "");
            }
            foreach (DirectoryInfo folder in info.GetDirectories())
            {
                Win32RawCopyDirectory(AddFinalSlashToPath(Source) + folder.Name, AddFinalSlashToPath(Destination) + folder.Name);
            }
        }

        /// <summary>
        /// The number of files in a folder tree (0 if it does not exist).
        /// </summary>
        public static long Win32GetFileCount(string Path)
        {
            long count = 0;
            bool abort = false;
            string message = "";
            Win32GetFileCountWithMessage(Path, ref count, ref message, ref abort);
            return count;
        }

        /// <summary>
        /// Adds the number of files in a folder tree to Count, showing the progress in Message; stops when Abort is set.
        /// </summary>
        public static void Win32GetFileCountWithMessage(string Path, ref long Count, ref string Message, ref bool Abort)
        {
            if (!Directory.Exists(Path))
            {
                return;
            }
            foreach (string file in TreeFiles(Path, null))
            {
                if (Abort)
                {
                    return;
                }
                if (++Count % 500 == 0)
                {
                    Message = "Scanning all files... " + Count.ToString() + " found";
                }
            }
        }

        /// <summary>
        /// Full paths of the files in a folder whose names match Pattern (not recursive; empty if the folder is missing).
        /// </summary>
        public static List<string> Win32GetFilePattern(string Path, string Pattern)
        {
            List<string> files = new List<string>();
            if (Directory.Exists(Path))
            {
                foreach (FileInfo file in new DirectoryInfo(AddFinalSlashToPath(Path)).GetFiles())
                {
                    if (WildcardMatch(file.Name, Pattern))
                    {
                        files.Add(AddFinalSlashToPath(Path) + file.Name);
                    }
                }
            }
            return files;
        }

        /// <summary>
        /// Full paths of the sub-folders of a folder (empty if it is missing).
        /// </summary>
        public static List<string> Win32GetDirectories(string Path)
        {
            List<string> folders = new List<string>();
            if (Directory.Exists(Path))
            {
                foreach (DirectoryInfo folder in new DirectoryInfo(AddFinalSlashToPath(Path)).GetDirectories())
                {
                    folders.Add(AddFinalSlashToPath(Path) + folder.Name);
                }
            }
            return folders;
        }

        /// <summary>
        /// Bytes and number of the files in a tree that no exclude or exception covers.
        /// </summary>
        public static long Win32GetDirectorySizeWithExceptions(string Path, List<XMLExclude> Excludes, List<string> Exceptions, out long FileCount)
        {
            long size = 0;
            FileCount = 0;
            foreach (string file in TreeFiles(Path, delegate (string Folder) { return ExcludeEntry(AddFinalSlashToPath(Folder), Excludes) || IsException(Folder, Exceptions); }))
            {
                if (!ExcludeEntry(file, Excludes) && !IsException(file, Exceptions))
                {
                    size += Win32GetFileSize(file);
                    FileCount++;
                }
            }
            return size;
        }

        /// <summary>
        /// The files of a tree, as the folder path plus '\' plus the name; folders for which
        /// SkipFolder returns true are not entered.
        /// </summary>
        internal static IEnumerable<string> TreeFiles(string Folder, Func<string, bool> SkipFolder)
        {
            Stack<string> folders = new Stack<string>();
            folders.Push(AddFinalSlashToPath(Folder));
            while (folders.Count > 0)
            {
                string folder = folders.Pop();
                DirectoryInfo info = new DirectoryInfo(folder);
                foreach (FileInfo file in info.GetFiles())
                {
                    yield return folder + file.Name;
                }
                foreach (DirectoryInfo sub in info.GetDirectories())
                {
                    if (SkipFolder == null || !SkipFolder(folder + sub.Name))
                    {
                        folders.Push(folder + sub.Name + "\\");
                    }
                }
            }
        }

        /// <summary>
        /// Removes the empty folders under Folder (not Folder itself), deepest first.
        /// </summary>
        internal static void RemoveEmptyFolders(string Folder)
        {
            foreach (DirectoryInfo sub in new DirectoryInfo(AddFinalSlashToPath(Folder)).GetDirectories())
            {
                string path = AddFinalSlashToPath(Folder) + sub.Name;
                RemoveEmptyFolders(path);
                if (Directory.GetFileSystemEntries(path).Length == 0)
                {
                    Directory.Delete(path);
                }
            }
        }

        internal static void ClearReadOnly(string Path)
        {
            if (File.Exists(Path) && (File.GetAttributes(Path) & FileAttributes.ReadOnly) != 0)
            {
                File.SetAttributes(Path, File.GetAttributes(Path) & ~FileAttributes.ReadOnly);
            }
        }

        /// <summary>
        /// Copies a file into the backup (replacing it); a file over 4 GB cannot go to a FAT device.
        /// A partly written copy is removed.
        /// </summary>
        internal static void CopyFile(string Source, string Destination, bool BackupDeviceIsFAT)
        {
            FileInfo info = new FileInfo(Source);
            if (BackupDeviceIsFAT && info.Length > uint.MaxValue)
            {
                throw new IOException("File too large for a FAT backup device: " + Source);
            }
            Directory.CreateDirectory(PathGetDirectoryName(Destination));
            ClearReadOnly(Destination);
            try
            {
                info.CopyTo(Destination, true);
            }
            catch
            {
                try { File.Delete(Destination); } catch { }
                throw;
            }
        }

        /// <summary>
        /// Gives a file or folder the creation and write times of another.
        /// </summary>
        internal static void CopyTimes(string From, string To)
        {
            if (Directory.Exists(To))
            {
                Directory.SetCreationTimeUtc(To, Directory.GetCreationTimeUtc(From));
                Directory.SetLastWriteTimeUtc(To, Directory.GetLastWriteTimeUtc(From));
            }
            else
            {
                File.SetCreationTimeUtc(To, File.GetCreationTimeUtc(From));
                File.SetLastWriteTimeUtc(To, File.GetLastWriteTimeUtc(From));
            }
        }

        /// <summary>
        /// Writes a line to a module log: Detail lines only at level 0 (verbose), others always.
        /// </summary>
        internal static void Trace(Stream Log, object LogLock, int LogLevel, bool Detail, string Text)
        {
            if (Log == null || (Detail && LogLevel != 0))
            {
                return;
            }
            try
            {
                byte[] data = Encoding.UTF8.GetBytes(DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToString("HH:mm:ss") + ": " + Text + "\r\n");
                lock (LogLock == null ? Log : LogLock)
                {
                    Log.Write(data, 0, data.Length);
                    Log.Flush();
                }
            }
            catch
            {
            }
        }

        #endregion
    }
}
