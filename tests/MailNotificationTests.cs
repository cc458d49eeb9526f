/*
 * Tests the mail notification engine and the direct mail sender against a local SmtpServer. The
 * assertions check the text that arrives, the daily result log, the settings that filter which
 * results are queued, attachments, and password encryption. The engine is static, so each test
 * detaches its EmailSentEvent handlers and disables notifications in finally. EndWaitBetweenMails
 * resets a private static timestamp with reflection so that a mail sent by an earlier test cannot
 * hold back the next one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Lannoto.MailNotification;
using Wormhole.Common;
using Xunit;

namespace Wormhole.Tests
{
    [Collection("master folder")]
    public class MailNotificationTests
    {
        /// <summary>
        /// Each call builds a new object pointed at the local server's fixed port, with both
        /// success and failure notices on. Tests can change their copy without affecting the
        /// others.
        /// </summary>
        internal static XMLNotificationSettings Settings()
        {
            XMLNotificationSettings s = new XMLNotificationSettings();
            s.SmtpServer = "127.0.0.1";
            s.SmtpPort = SmtpServer.Port;
            s.SmtpFrom = "backup@localhost";
            s.SmtpRecipients = "owner@localhost";
            s.NotifySuccess = true;
            s.NotifyFailure = true;
            return s;
        }

        /// <summary>
        /// An earlier test's mail starts the library's 5-minute wait between mails; this ends it.
        /// </summary>
        internal static void EndWaitBetweenMails()
        {
            // The field is static, so both the target and the new value are null. If the field is
            // renamed, GetField returns null and this line throws NullReferenceException.
            typeof(MailNotificationEngine).GetField("lastEmailSent", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
        }

        [Fact]
        public void QueuedResultsAreMailedAsAReportAndLogged()
        {
            EndWaitBetweenMails();
            string mailDir = Path.Combine(XMLMasterFile.GetMasterPath(), "MailNotification");
            // Deleting the whole folder also removes logs from earlier runs. That lets the Single
            // check on the log count only this test's entry.
            if (Directory.Exists(mailDir)) Directory.Delete(mailDir, true);
            // The settings are written before EnableNotifications is called, at the path the
            // engine is expected to read them from.
            XMLNotificationSettings.Serialize(Settings(), Path.Combine(mailDir, "XMLMailNotificationSettings.dat"));
            using (SmtpServer server = new SmtpServer())
            {
                // The sent event can come from another thread. The reset event lets the test block
                // on it, and the lambda keeps the event arguments for the Error check.
                ManualResetEvent sent = new ManualResetEvent(false);
                EmailSentEventArgs args = null;
                EmailSentEventHandler handler = (o, e) => { args = e; sent.Set(); };
                MailNotificationEngine.EmailSentEvent += handler;
                try
                {
                    MailNotificationEngine.InitializeLogFile();
                    Assert.True(MailNotificationEngine.EnableNotifications());
                    // 2048 bytes is expected in the report as "2 KB" (2048 / 1024). Both results
                    // go in one QueueNotification call, and the test expects one mail and one log
                    // entry.
                    XMLResults ok = new XMLResults { ModuleName = "Documents", SnapshotTime = DateTime.Now, SnapshotResult = Definitions.OperationResults.Successful, FirstBackup = true, SizeOfLatest = 2048 };
                    XMLResults bad = new XMLResults { ModuleName = "Pictures", SnapshotTime = DateTime.Now, SnapshotResult = Definitions.OperationResults.Unsuccessful, ErrNo = 1 };
                    Assert.True(MailNotificationEngine.QueueNotification(new List<XMLResults> { ok, bad }));
                    // The wait allows up to 40 s. A null Error then means the send reported
                    // success.
                    Assert.True(sent.WaitOne(TimeSpan.FromSeconds(40)));
                    Assert.Null(args.Error);
                    Assert.True(server.WaitFor("Backup Report", 10));
                    Assert.True(server.WaitFor("First Backup: 2 KB backed up.", 5));
                    Assert.True(server.WaitFor("Failed Backup", 5));
                    // The log name uses today's date in yyyy-MM-dd format, taken after the mail
                    // was sent.
                    string log = Path.Combine(mailDir, "Results", "XMLMailNotificationLog_" + DateTime.Now.ToString("yyyy-MM-dd") + ".dat");
                    Thread.Sleep(500);
                    Assert.Single(XMLNotificationResults.Deserialize(log).Log);
                }
                finally
                {
                    // Detaching the handler and disabling notifications keeps the static engine
                    // state from carrying into the next test.
                    MailNotificationEngine.EmailSentEvent -= handler;
                    MailNotificationEngine.DisableNotifications();
                }
            }
        }

        [Fact]
        public void SettingsFilterWhichResultsAreQueued()
        {
            string mailDir = Path.Combine(XMLMasterFile.GetMasterPath(), "MailNotification");
            XMLNotificationSettings s = Settings();
            // With NotifySuccess off, a successful result must not be queued. A false return from
            // QueueNotification shows that it was dropped.
            s.NotifySuccess = false;
            XMLNotificationSettings.Serialize(s, Path.Combine(mailDir, "XMLMailNotificationSettings.dat"));
            Assert.True(MailNotificationEngine.EnableNotifications());
            try
            {
                XMLResults ok = new XMLResults { ModuleName = "Documents", SnapshotResult = Definitions.OperationResults.Success };
                Assert.False(MailNotificationEngine.QueueNotification(new List<XMLResults> { ok }));
            }
            finally
            {
                MailNotificationEngine.DisableNotifications();
            }
            // After notifications are disabled, an empty list also returns false.
            Assert.False(MailNotificationEngine.QueueNotification(new List<XMLResults>()));
        }

        [Fact]
        public void DirectMailWithAttachmentArrives()
        {
            string file = Path.Combine(Path.GetTempPath(), "wh-attachment.txt");
            File.WriteAllText(file, "attached text");
            using (SmtpServer server = new SmtpServer())
            {
                ManualResetEvent sent = new ManualResetEvent(false);
                EmailSentEventHandler handler = (o, e) => sent.Set();
                MailEngine.EmailSentEvent += handler;
                try
                {
                    string message;
                    // MailEngine sends straight from the settings, with no queue, and raises its
                    // own EmailSentEvent. Only the attachment file name is checked in the received
                    // data.
                    Assert.True(MailEngine.SendEmail(Settings(), "Test mail", "Hello", false, 7, new List<string> { file }, out message));
                    Assert.True(sent.WaitOne(TimeSpan.FromSeconds(20)));
                    Assert.True(server.WaitFor("wh-attachment.txt", 10));
                }
                finally
                {
                    MailEngine.EmailSentEvent -= handler;
                }
            }
        }

        [Fact]
        public void SmtpPasswordIsStoredEncrypted()
        {
            string path = Path.Combine(Path.GetTempPath(), "wh-settings.dat");
            XMLNotificationSettings s = Settings();
            // The encrypted value is the one that gets serialized. The file must not contain the
            // plain text, yet a Deserialize and DecryptPassword round trip must give it back.
            // Decrypt with a different key is expected to return "" rather than throw.
            s.SmtpPasswordEncrypted = XMLNotificationSettings.EncryptPassword("s3cret-word");
            XMLNotificationSettings.Serialize(s, path);
            Assert.DoesNotContain("s3cret-word", File.ReadAllText(path));
            Assert.Equal("s3cret-word", XMLNotificationSettings.DecryptPassword(XMLNotificationSettings.Deserialize(path).SmtpPasswordEncrypted));
            Assert.Equal("", XMLNotificationSettings.Decrypt(s.SmtpPasswordEncrypted, "another key"));
        }
    }
}
