using System.Collections.Generic;
using Wormhole.Common;

namespace Wormhole.Manager.BackupModel
{
    /// <summary>
    /// The backup plan the setup wizard builds: the modules with their includes and excludes, and
    /// the destination (a drive or a UNC path, with a folder under its root).
    /// </summary>
    public static class BackupPlan
    {
        /// <summary>The modules to create.</summary>
        public static List<XMLModule> Modules = new List<XMLModule>();
        /// <summary>The included folders, for the summary.</summary>
        public static List<string> IncludeList = new List<string>();
        /// <summary>The excluded folders, for the summary.</summary>
        public static List<string> ExcludeList = new List<string>();
        /// <summary>The destination UNC path; "" when the destination is a drive.</summary>
        public static string UncPath = "";
        /// <summary>The destination drive; null when the destination is a UNC path.</summary>
        public static LogicalDrive Device = null;
        /// <summary>Folder under the destination's root; "" for the root itself.</summary>
        public static string CustomRootPath = "";
        /// <summary>Whether the destination drive is a USB disk.</summary>
        public static bool IsDriveUSB = false;
    }
}
