namespace Wormhole.Common.Properties
{
    /// <summary>
    /// Names of the folders and files that the engine keeps in the master folder and on the destination.
    /// </summary>
    public sealed class FileNames
    {
        private static readonly FileNames defaultInstance = new FileNames();

        public static FileNames Default
        {
            get { return defaultInstance; }
        }

        public string MAIL_NOTIF_LOG { get { return "MailNotification.log"; } }
    }
}
