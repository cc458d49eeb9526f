/*
 * Supplies the fixed names of the product's files and folders through one shared instance,
 * Default, whose read-only properties return the same constant string on every call, so no name
 * can change at run time.
 */
namespace Wormhole.Common.Properties
{
    /// <summary>
    /// Names of the files and folders kept in the master folder and on the destination.
    /// </summary>
    public sealed class FileNames
    {
        /// <summary>
        /// Created once, when the class is first used; Default returns this same object on each
        /// call, and the class holds no other state.
        /// </summary>
        private static readonly FileNames defaultInstance = new FileNames();
        public static FileNames Default { get { return defaultInstance; } }
        public string MAIL_NOTIF_LOG { get { return "MailNotification.log"; } }
        public string ARCHIVE_DIR { get { return "Archive"; } }
        public string CHANGES_DIR { get { return "Changes"; } }
        public string CMDB_FILE { get { return "Credentials.dat"; } }
        public string DATA_DIR { get { return "Data"; } }
        public string ENCRYPTION_KEY { get { return "WormholeChangeLog"; } }
        public string ERROR_DIR { get { return "Errors"; } }
        public string FILE_CONSISTENCY { get { return "FileConsistency.xml"; } }
        public string HISTORY_DIR { get { return "History"; } }
        public string LATEST_DIR { get { return "Latest"; } }
        public string METADATA_CONSISTENCY { get { return "MetaDataConsistency.txt"; } }
        public string MIRROR_DATA { get { return "Mirror"; } }
        public string MIRROR_ERRORS { get { return "MirrorErrors.log"; } }
        public string MIRROR_LAST { get { return "MirrorLast.txt"; } }
        /// <summary>suffix of a module's error log (after the module name)</summary>
        public string MODULE_ERRORLOG { get { return "_Errors.log"; } }
        /// <summary>
        /// RECOVERED_FILES and RECOVERY_DATA differ by one word; check which one a path needs
        /// before using it.
        /// </summary>
        public string RECOVERED_FILES { get { return "Recovered"; } }
        public string RECOVERY_DATA { get { return "Recovery"; } }
        public string RESULTS_DIR { get { return "Results"; } }
        public string TRASH_DIR { get { return "Trash"; } }
        public string VSS_ERRORLOG { get { return "VSSErrors.log"; } }
    }
}
