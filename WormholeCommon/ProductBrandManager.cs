using System;

namespace Wormhole.Common
{
    /// <summary>
    /// Names of the product, its services and its folders, in one place.
    /// </summary>
    public static class ProductBrandManager
    {
        public const string ProductName = "Wormhole Backup";
        public const string ShortProductName = "Wormhole";
        public const string CompanyName = "Lannoto";
        public const string ServiceName = "WormholeServiceEngine";
        public const string ServiceExecutableName = "WormholeServiceEngine";
        public const string ServiceMonitorName = "Wormhole Service Monitor";
        public const string ServiceMonitorExecutableName = "OopsBackupServiceMonitor";
        /// <summary>folder under CommonApplicationData that holds the master folder</summary>
        public const string WORMHOLE_DIR = "Wormhole";
        /// <summary>the master folder, and the folder of the backups on a destination drive</summary>
        public const string WORMHOLE_SUBDIR = "WormholeMaster";
        /// <summary>root folder of the backups on a destination drive</summary>
        public const string ROOT_DEST = "WormholeBackups";
    }
}
