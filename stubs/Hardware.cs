// STAND-IN for the Windows hosts behind Wormhole.Common.Hardware and IdleTime: WMI's disk, partition
// and logical-drive listing (Win32_DiskDrive, Win32_LogicalDisk), WNetGetConnection and the user's idle
// time (GetLastInputInfo). They don't exist under Mono on Linux; this lists the machine's mounts
// (/proc/mounts) as drives, takes a folder path as a drive's DeviceID, and reports the user as idle.
using System;
using System.Collections.Generic;
using System.IO;

namespace Wormhole.Common
{
    public class HardDrive
    {
        public string DeviceID = "";
        public string Type = "";
    }

    /// <summary>
    /// The drives (DeviceIDs) on one physical disk.
    /// </summary>
    public class Mappings
    {
        public string DeviceID = "";
        public List<string> DriveNames = new List<string>();
    }

    public static class IdleTime
    {
        /// <summary>
        /// Milliseconds since the user's last input.
        /// </summary>
        public static long GetIdleTime()
        {
            return long.MaxValue;
        }
    }

    public static class Hardware
    {
        /// <summary>
        /// Fills a drive from a DeviceID: a drive letter ("C:", taken as the root folder) or a folder path.
        /// True when there is no such drive, as the engine's change check reads it.
        /// </summary>
        public static bool GetSingleLogicalDrive(ref LogicalDrive Drive, string DeviceID)
        {
            string path = DeviceID.Length == 2 && DeviceID[1] == ':' ? "/" : DeviceID;
            if (Drive == null)
            {
                Drive = new LogicalDrive();
            }
            if (!Directory.Exists(path))
            {
                return true;
            }
            DriveInfo info = new DriveInfo(path);
            Drive.DeviceID = DeviceID;
            Drive.Name = DeviceID;
            Drive.VolumeName = info.VolumeLabel;
            Drive.FileSystem = info.DriveFormat.ToUpper().StartsWith("VFAT") ? "FAT32" : "NTFS";
            Drive.DriveType = "LOCAL DISK";
            Drive.FreeSpace = info.AvailableFreeSpace.ToString();
            return false;
        }

        /// <summary>
        /// The mounted file systems, as drives: the root and each one that lives on a device, not
        /// those the kernel marks "nodev" in /proc/filesystems (proc, sysfs, cgroup, devpts, tmpfs...).
        /// </summary>
        public static List<LogicalDrive> GetLogicalDrives()
        {
            List<string> virtualTypes = new List<string>();
            foreach (string line in File.ReadAllLines("/proc/filesystems"))
            {
                if (line.StartsWith("nodev"))
                {
                    virtualTypes.Add(line.Substring(5).Trim());
                }
            }
            List<LogicalDrive> drives = new List<LogicalDrive>();
            foreach (string line in File.ReadAllLines("/proc/mounts"))
            {
                string[] parts = line.Split(' ');
                LogicalDrive drive = new LogicalDrive();
                if (parts[1] == "/" || !virtualTypes.Contains(parts[2]))
                {
                    // The root is "/./": the code joins a DeviceID and what follows with '\' ("C:" + "\" + ...),
                    // and a path that starts "/\" is a malformed UNC path to Mono.
                    if (!GetSingleLogicalDrive(ref drive, parts[1] == "/" ? "/./" : parts[1]))
                    {
                        drives.Add(drive);
                    }
                }
            }
            return drives;
        }

        public static void GetHardDrives(ref List<HardDrive> List)
        {
            HardDrive disk = new HardDrive();
            disk.DeviceID = "disk0";
            disk.Type = "Fixed hard disk media";
            List.Add(disk);
        }

        public static void AssignMappings(ref List<Mappings> List)
        {
            Mappings map = new Mappings();
            map.DeviceID = "disk0";
            foreach (LogicalDrive drive in GetLogicalDrives())
            {
                map.DriveNames.Add(drive.DeviceID);
            }
            List.Add(map);
        }

        public static class Pathing
        {
            /// <summary>
            /// The network path behind a mapped drive; no drive is mapped here, so its DeviceID.
            /// </summary>
            public static string GetUNCPath(LogicalDrive Drive)
            {
                return Drive.DeviceID;
            }
        }
    }
}
