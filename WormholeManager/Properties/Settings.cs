using System.Configuration;
using System.Drawing;

namespace Wormhole.Manager.Properties
{
    /// <summary>
    /// The user's manager settings, kept between runs by the settings provider.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        private static Settings defaultInstance = (Settings)Synchronized(new Settings());

        /// <summary>
        /// The one settings object of the program.
        /// </summary>
        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// Last position of the quick launch window.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("0, 0")]
        public Point MainFormLocation
        {
            get { return (Point)this["MainFormLocation"]; }
            set { this["MainFormLocation"] = value; }
        }

        /// <summary>
        /// Last size of the quick launch window.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("300, 425")]
        public Size MainFormSize
        {
            get { return (Size)this["MainFormSize"]; }
            set { this["MainFormSize"] = value; }
        }

        /// <summary>
        /// Whether a tray balloon tells of each finished backup.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool ShowBackupCompletedToolTip
        {
            get { return (bool)this["ShowBackupCompletedToolTip"]; }
            set { this["ShowBackupCompletedToolTip"] = value; }
        }

        /// <summary>
        /// Whether error and usage reports may be sent.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool SendErrorUsageReports
        {
            get { return (bool)this["SendErrorUsageReports"]; }
            set { this["SendErrorUsageReports"] = value; }
        }
    }
}
