using System;
using System.IO;

namespace Wormhole.Common
{
    /// <summary>
    /// Reads and writes the master settings: the master file in the master folder, and the cached copy
    /// kept on the destination in Global\WORMHOLE_SUBDIR.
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

        /// <summary>
        /// The name (no folder) of the master file.
        /// </summary>
        public static string GetMasterFileName()
        {
            return "XMLMaster.xml";
        }

        /// <summary>
        /// Reads the master settings; Failure (and an empty master) when missing or unreadable.
        /// </summary>
        public static Definitions.ReturnResult GetDocument(out XMLMaster Master)
        {
            return XMLDocument.TryRead(GetMasterPath() + "\\" + GetMasterFileName(), out Master);
        }

        /// <summary>
        /// Writes the master settings.
        /// </summary>
        public static Definitions.ReturnResult SetDocument(ref XMLMaster Master)
        {
            return XMLDocument.TryWrite(Master, GetMasterPath() + "\\" + GetMasterFileName());
        }

        /// <summary>
        /// The cached master beside a folder of the destination: (its parent)\WORMHOLE_SUBDIR\master file.
        /// Both a module's folder (Global\Module) and Global\WORMHOLE_SUBDIR give Global\WORMHOLE_SUBDIR.
        /// </summary>
        private static string CachedFile(string DestPath)
        {
            return XMLDocument.Parent(DestPath) + "\\" + ProductBrandManager.WORMHOLE_SUBDIR + "\\" + GetMasterFileName();
        }

        /// <summary>
        /// Writes the cached copy of the master for the destination folder DestPath. Returns true on error.
        /// </summary>
        public static bool SetCachedDocument(ref XMLMaster Master, string DestPath)
        {
            return XMLDocument.TryWrite(Master, CachedFile(DestPath)) == Definitions.ReturnResult.Failure;
        }

        public static bool CachedMasterFileExists(string UpperDestPath)
        {
            return File.Exists(CachedFile(UpperDestPath));
        }

        /// <summary>
        /// Reads the cached master of a module's destination folder; Master is empty on failure.
        /// </summary>
        public static Definitions.ReturnResult GetCachedMasterFile(string UpperDestPath, out XMLMaster Master)
        {
            return XMLDocument.TryRead(CachedFile(UpperDestPath), out Master);
        }
    }
}
