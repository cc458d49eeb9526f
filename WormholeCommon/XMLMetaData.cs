using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace Wormhole.Common
{
    /// <summary>
    /// One item of a history folder's journal (altdata.dat): what happened to it at each snapshot.
    /// </summary>
    public class XMLMetaDataItem
    {
        public string Name = "";
        public SortedList<DateTime, MetaDataEntry> Changes = new SortedList<DateTime, MetaDataEntry>();

        /// <summary>
        /// The last change at or before Time; false when there is none.
        /// </summary>
        protected bool LastChange(DateTime Time, out MetaDataEntry Change)
        {
            Change = MetaDataEntry.Excluded;
            bool found = false;
            foreach (KeyValuePair<DateTime, MetaDataEntry> c in Changes)
            {
                if (c.Key > Time)
                {
                    break;
                }
                Change = c.Value;
                found = true;
            }
            return found;
        }

        /// <summary>
        /// The item was in the source at the snapshot of Time (it was not removed by then).
        /// </summary>
        protected bool ExistedAt(DateTime Time)
        {
            MetaDataEntry change;
            return LastChange(Time, out change) && change != MetaDataEntry.MowFileFolder;
        }

        /// <summary>
        /// The item was backed up at the snapshot of Time (existed and was not excluded).
        /// </summary>
        protected bool BackupAt(DateTime Time)
        {
            MetaDataEntry change;
            return LastChange(Time, out change) && change != MetaDataEntry.MowFileFolder && change != MetaDataEntry.Excluded;
        }

        /// <summary>
        /// Whether an item was backed up at the snapshot of Time. The journal's last change up to
        /// then decides; with only later changes, the item existed then unless the first of them
        /// copied it in without an older version kept in history (it was new then); with no
        /// journal, what latest or history holds exists since the first backup.
        /// </summary>
        public static bool InSnapshot(XMLMetaDataItem Entry, DateTime Time, bool InLatest, List<DateTime> Versions)
        {
            DateTime next = DateTime.MaxValue;
            if (Entry != null)
            {
                MetaDataEntry last = MetaDataEntry.Excluded;
                bool found = false;
                foreach (KeyValuePair<DateTime, MetaDataEntry> change in Entry.Changes)
                {
                    if (change.Key > Time)
                    {
                        if (!found && change.Value != MetaDataEntry.CopyMetaData)
                        {
                            return true;
                        }
                        next = change.Key;
                        break;
                    }
                    last = change.Value;
                    found = true;
                }
                if (found)
                {
                    return last != MetaDataEntry.MowFileFolder && last != MetaDataEntry.Excluded;
                }
            }
            if (next == DateTime.MaxValue && InLatest)
            {
                return true;
            }
            if (Versions != null)
            {
                foreach (DateTime stamp in Versions)
                {
                    if (stamp >= Time && stamp < next)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }

    public class XMLMetaDataFile : XMLMetaDataItem
    {
        public bool FileExistedAt(DateTime Time) { return ExistedAt(Time); }
        public bool FileBackupAt(DateTime Time) { return BackupAt(Time); }
    }

    public class XMLMetaDataFolder : XMLMetaDataItem
    {
        public bool FolderExistedAt(DateTime Time) { return ExistedAt(Time); }
        public bool FolderBackupAt(DateTime Time) { return BackupAt(Time); }
    }

    /// <summary>
    /// The files and folders of one history folder's journal, by name.
    /// </summary>
    public class XMLMetaData
    {
        public Dictionary<string, XMLMetaDataFile> FileDictionary = new Dictionary<string, XMLMetaDataFile>(StringComparer.OrdinalIgnoreCase);
        public Dictionary<string, XMLMetaDataFolder> FolderDictionary = new Dictionary<string, XMLMetaDataFolder>(StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Reads the journal that HistoryFolderManager writes: lines "time|change|name", folders ending in '\'.
    /// </summary>
    public class XMLMetaDataManager
    {
        public XMLMetaData Deserialize(string Path)
        {
            XMLMetaData data = new XMLMetaData();
            foreach (string line in File.ReadAllLines(Path))
            {
                string[] parts = line.Split(new char[] { '|' }, 3);
                DateTime time;
                MetaDataEntry change;
                if (parts.Length < 3 || !DateTime.TryParseExact(parts[0], "yyyy-MM-dd HH-mm-ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out time)
                    || !Enum.TryParse(parts[1], out change))
                {
                    continue;
                }
                XMLMetaDataItem item;
                if (parts[2].EndsWith("\\"))
                {
                    string name = parts[2].TrimEnd('\\');
                    XMLMetaDataFolder folder;
                    if (!data.FolderDictionary.TryGetValue(name, out folder))
                    {
                        folder = new XMLMetaDataFolder();
                        folder.Name = name;
                        data.FolderDictionary.Add(name, folder);
                    }
                    item = folder;
                }
                else
                {
                    XMLMetaDataFile file;
                    if (!data.FileDictionary.TryGetValue(parts[2], out file))
                    {
                        file = new XMLMetaDataFile();
                        file.Name = parts[2];
                        data.FileDictionary.Add(parts[2], file);
                    }
                    item = file;
                }
                item.Changes[time] = change;
            }
            return data;
        }
    }
}
