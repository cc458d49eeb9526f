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

        /// <summary>the icon of the product's windows (a blank placeholder)</summary>
        public static System.Drawing.Icon ProductIcon
        {
            get { return new System.Drawing.Icon(typeof(ProductBrandManager).Assembly.GetManifestResourceStream("Wormhole.Common.Resources.ProductIcon.ico")); }
        }

        /// <summary>the product's logo for dark backgrounds (a blank placeholder)</summary>
        public static System.Drawing.Image ProductLogo_DarkBackground
        {
            get { return System.Drawing.Image.FromStream(typeof(ProductBrandManager).Assembly.GetManifestResourceStream("Wormhole.Common.Resources.ProductLogo_DarkBackground.png")); }
        }
    }
}
