using System;
using System.IO;

namespace Wormhole.Common
{
    /// <summary>
    /// Reads and writes the master settings in the master folder.
    /// </summary>
    public static class XMLMasterFile
    {
        /// <summary>
        /// The master folder: CommonApplicationData\WORMHOLE_DIR\WORMHOLE_SUBDIR.
        /// </summary>
        public static string GetMasterPath()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                ProductBrandManager.WORMHOLE_DIR, ProductBrandManager.WORMHOLE_SUBDIR);
        }
    }
}
