/*
 * Prompts the user for credentials for each network-mapped drive named in a list of backup paths,
 * and caches them in MappedDrives.dat under the master path. SetMappedDriveCredentials reduces
 * each path to its two-character drive prefix and checks each prefix once against the system's
 * logical drives. For a matching network drive, it replaces any cached entry for that device and
 * UNC path with the newly entered user name and encrypted password. The cache file is read and
 * rewritten once per matching drive. Cancelling a login stops processing and returns false, while
 * other failures are logged and shown as warnings.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Wormhole.Common;
using static Wormhole.Common.Hardware;
using Wormhole.Manager.Common.Controls;
using Wormhole.SystemController;
using Wormhole.UICommon;

namespace Wormhole.Manager.Common
{
    public static class MappedDriveCredentialManager
    {
        /// <summary>
        /// Returns false only when the user dismisses a login dialog; caught errors, paths with no
        /// matching network drive and failed cache saves all still return true.
        /// </summary>
        public static bool SetMappedDriveCredentials(List<string> Paths)
        {
            try
            {
                List<string> drivesLettersChecked = new List<string>();

                foreach (string p in Paths)
                {
                    // Paths of two characters or fewer, such as "Z:", are skipped; for "Z:\Data"
                    // the prefix taken is "Z:".
                    if (p.Length > 2)
                    {
                        string driveLetter = p.Substring(0, 2);

                        // Each drive prefix is looked up once, so "Z:\A" and "Z:\B" lead to a
                        // single prompt.
                        if (!drivesLettersChecked.Contains(driveLetter))
                        {
                            drivesLettersChecked.Add(driveLetter);
                            List<LogicalDrive> drives = new List<LogicalDrive>();
                            SystemController.SystemController.Instance.ListLogicalDrives(ref drives);

                            List<LogicalDrive> activeDrives = new List<LogicalDrive>();
                            try
                            {
                                foreach (LogicalDrive curDrive in drives)
                                {
                                    activeDrives.Add(curDrive);
                                }
                            }
                            catch (Exception e)
                            {
                                UILogProvider.WriteToLog("Error enumerating logical drives. ERROR: " + e.Message);
                            }

                            foreach (LogicalDrive drive in activeDrives)
                            {
                                // The DeviceID comparison is ordinal and case-sensitive, so the
                                // path prefix must match the reported form exactly, for example
                                // "Z:".
                                if (drive.DriveType.Equals("NETWORK DRIVE", StringComparison.OrdinalIgnoreCase) && drive.DeviceID == driveLetter)
                                {
                                    string drvXMLPath = System.IO.Path.Combine(XMLMasterFile.GetMasterPath(), "MappedDrives.dat");
                                    XMLMappedDrives mapDrvs = new XMLMappedDrives();

                                    // A missing or unreadable cache leaves mapDrvs as a new, empty
                                    // collection, so the new entry is saved on its own.
                                    if (System.IO.File.Exists(drvXMLPath))
                                    {
                                        try
                                        {
                                            mapDrvs = XMLMappedDrives.Deserialize(drvXMLPath);
                                        }
                                        catch (Exception e)
                                        {
                                            UILogProvider.WriteToLog("Cannot load mapped drive cache.  ERROR: " + e.Message);
                                        }

                                    }

                                    string networkPath = Pathing.GetUNCPath(drive);

                                    foreach (XMLMappedDrivesEntry drvE in mapDrvs.Drives)
                                    {
                                        if (drvE.DeviceID == drive.DeviceID && drvE.NetworkPath == networkPath)
                                        {
                                            // Only the first entry with the same device and UNC
                                            // path is removed, and the break ends the loop before
                                            // the changed list is enumerated again, which would
                                            // throw. The removal reaches disk only if the dialog
                                            // returns OK.
                                            mapDrvs.Drives.Remove(drvE);
                                            break;
                                        }
                                    }

                                    frmLogIn login = new frmLogIn(driveLetter, drive.DeviceID, networkPath);

                                    if (login.ShowDialog() == DialogResult.OK)
                                    {
                                        XMLMappedDrivesEntry newDrv = new XMLMappedDrivesEntry();
                                        newDrv.DeviceID = drive.DeviceID;
                                        newDrv.NetworkPath = networkPath;
                                        newDrv.PasswordEncrypted = XMLMappedDrivesEntry.EncryptPassword(login.Password);
                                        newDrv.UserName = login.UserName;
                                        mapDrvs.Drives.Add(newDrv);
                                        try
                                        {
                                            XMLMappedDrives.Serialize(mapDrvs, drvXMLPath);
                                            login.Dispose();
                                            // continue moves to the next logical drive in
                                            // activeDrives, not to the next path.
                                            continue;
                                        }
                                        catch (Exception e)
                                        {
                                            MessageBox.Show("Backups for folders within this mapped drive may not succeed.", "The credentials for Mapped Drive " + driveLetter + " could not be cached.", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                            UILogProvider.WriteToLog("Cannot save mapped drive cache.  ERROR: " + e.Message);
                                            login.Dispose();
                                            continue;
                                        }
                                    }
                                    // Any dialog result other than OK abandons the remaining paths
                                    // without saving.
                                    login.Dispose();
                                    return false;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Errors not caught inside, such as those from listing drives or building the UNC
                // path, end the loop here and fall through to return true.
                MessageBox.Show("Backups for folders within Mapped Drives may not succeed.", "The credentials for your Mapped Drives could not be cached.", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                UILogProvider.WriteToLog("Cannot cache Mapped Drives.  ERROR: " + e.Message);
            }

            return true;
        }

    }
}
