/*
 * Holds process-wide control panel state as static fields behind properties: UI flags, backup size
 * and its label, the license key, version type, evaluation expiry, a module queue, the menu, the
 * panel mode and the restore browser's folder and snapshot. Two events announce licensing and
 * backup schedule changes through their Fire methods. Hidden-file patterns are read lazily from a
 * text file on first access and cached. Version and evaluation days are computed on read, while
 * the other properties simply store and return their values.
 */
using System;
using System.Collections.Generic;
using Wormhole.Common;
using System.Text.RegularExpressions;
using System.IO;
using Wormhole.UICommon;
using Wormhole.Manager;
using Wormhole.Manager.ControlPanel;

namespace Wormhole.Manager
{
  public static class UISystemController
  {
    private static bool isWindowsServer = true;
    public static bool IsWindowsServer
    {
      get { return UISystemController.isWindowsServer; }
      set { UISystemController.isWindowsServer = value; }
    }

    private static bool sizeCalculationRequired = true;
    public static bool SizeCalculationRequired
    {
      get { return UISystemController.sizeCalculationRequired; }
      set { UISystemController.sizeCalculationRequired = value; }
    }

    private static long backupSize = 0;
    public static long BackupSize
    {
      get { return UISystemController.backupSize; }
      set { UISystemController.backupSize = value; }
    }

    private static string backupSizeLabel = "";
    public static string BackupSizeLabel
    {
      get { return UISystemController.backupSizeLabel; }
      set { UISystemController.backupSizeLabel = value; }
    }

    public static event EventHandler ProductLicensedEvent;
    
    /// <summary>
    /// Raises the event only when a handler is attached; the sender is a new Object rather than
    /// this class, so handlers cannot use it to tell where the event came from.
    /// </summary>
    public static void FireProductLicensedEvent()
    {
      if (ProductLicensedEvent != null)
        ProductLicensedEvent(new Object(), new EventArgs());
    }

    public static event EventHandler BackupScheduleChangedEvent;

    /// <summary>
    /// Same pattern as the licensing event: no handlers means nothing happens, and the sender is a
    /// fresh Object.
    /// </summary>
    public static void FireBackupScheduleChangedEvent()
    {
      if (BackupScheduleChangedEvent != null)
        BackupScheduleChangedEvent(new Object(), new EventArgs());
    }

    private static bool lockUI = false;
    public static bool LockUI
    {
      get { return UISystemController.lockUI; }
      set { UISystemController.lockUI = value; }
    }

    private static List<Regex> hiddenFilesRegularExpression = null;
    public static List<Regex> HiddenFilesRegularExpressions
    {
      get
      {
        // A null list triggers a load from file on read, so setting the property to null forces a
        // reload on the next read; an empty loaded list is not null and is kept.
        if (hiddenFilesRegularExpression == null)
          LoadRegEx();

        return UISystemController.hiddenFilesRegularExpression;
      }
      set { UISystemController.hiddenFilesRegularExpression = value; }
    }

    /// <summary>
    /// The list is created before any file access, so a missing file or read error still leaves an
    /// empty, non-null list. The file name is relative and resolves against the current working
    /// directory.
    /// </summary>
    private static void LoadRegEx()
    {
        hiddenFilesRegularExpression = new List<Regex>();
        hiddenFilesRegularExpression.Clear();
        
        try
      {
          FileInfo file = new FileInfo("RegExHiddenFiles.txt");
          if (file.Exists)
          {
              StreamReader nameStream = file.OpenText();
              string line = "";

              while ((line = nameStream.ReadLine()) != null)
              {
                  // Only truly empty lines are skipped; a line of spaces is still compiled as a
                  // pattern.
                  if (line != "")
                  {
                      // A pattern that fails to compile is logged and dropped, and the remaining
                      // lines are still read.
                      try
                      {
                          hiddenFilesRegularExpression.Add(new Regex(line));
                      }
                      catch (Exception ex)
                      {
                          UILogProvider.WriteToLog("Cannot load Regular Expression for Hidden File: " + line);
                          UILogProvider.WriteToLog(ex.Message);
                      }
                  }
              }
          }
      }
      catch (Exception ex)
      {
          // Errors opening or reading the file end the load, but patterns added before the error
          // stay in the list.
          UILogProvider.WriteToLog("Cannot load Regular Expressions File for Hidden Files.");
          UILogProvider.WriteToLog(ex.Message);
      }
    }

    private static bool incompleteDriveList = false;
    public static bool IncompleteDriveList
    {
      get { return UISystemController.incompleteDriveList; }
      set { UISystemController.incompleteDriveList = value; }
    }


    private static XMLLicenseKey xmlLicenseKey = null;
    public static XMLLicenseKey XMLLicenseKey
    {
      get { return UISystemController.xmlLicenseKey; }
      set { UISystemController.xmlLicenseKey = value; }
    }

    private static bool autoStartModuleBackup = true;
    public static bool AutoStartNewModuleBackup
    {
      get { return UISystemController.autoStartModuleBackup; }
      set { UISystemController.autoStartModuleBackup = value; }
    }

    private static VersionType versionType = VersionType.Evaluation;
    public static VersionType VersionType
    {
      get { return UISystemController.versionType; }
      set { UISystemController.versionType = value; }
    }

    private static string version = "";
    public static string Version
    {
      get
      {
        // An empty string marks the version as not yet read; the product version is fetched once
        // and then cached.
        if (version == "")
          version = System.Windows.Forms.Application.ProductVersion;

        return UISystemController.version;
      }
    }

    /// <summary>
    /// Starting at today makes EvaluationDaysLeft read 0 until the setter runs.
    /// </summary>
    private static DateTime evaluationExpiresOn = DateTime.Today;
    public static int EvaluationDaysLeft
    {
        get
        {
            // Both dates are midnight, so the difference is whole days: expiry tomorrow gives 1,
            // today gives 0, and the result is clamped to 0..30, so setting 45 reads back as 30.
            int retVal = (int)Math.Ceiling(evaluationExpiresOn.Subtract(DateTime.Today).TotalDays);
            if (retVal < 0)
                retVal = 0;
            if (retVal > 30)
                retVal = 30;

            return retVal;
        }
        set
        {
            // Stores an expiry date, not a count, so the value read back drops by one each day.
            evaluationExpiresOn = DateTime.Today.AddDays(value);    
        }
    }
      

    private static List<string> moduleQueue = new List<string>();
    public static List<string> ModuleQueue
    {
      // Returns the shared list itself, so changes by any caller are seen everywhere.
      get { return UISystemController.moduleQueue; }
      set { UISystemController.moduleQueue = value; }
    }

    private static Wormhole.Manager.ControlPanel.MenuControls.Menu menu = null;
    public static Wormhole.Manager.ControlPanel.MenuControls.Menu Menu
    {
      get { return UISystemController.menu; }
      set { UISystemController.menu = value; }
    }

    private static Mode controlPanelMode = Mode.Manager;
    public static Mode ControlPanelMode
    {
      get { return UISystemController.controlPanelMode; }
      set { UISystemController.controlPanelMode = value; }
    }

    /// <summary>
    /// The folder the restore browser opens at.
    /// </summary>
    public static string StartupPath { get; set; }

    /// <summary>
    /// The snapshot the restore browser shows.
    /// </summary>
    public static XMLResults ActiveSnapshot { get; set; }
  }
}
