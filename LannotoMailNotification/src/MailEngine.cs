/*
 * Sends one email at a time, asynchronously, through a single shared SmtpClient, and reports the
 * outcome through a static event. SendEmail configures the client from the settings, builds the
 * message and starts SendAsync with the caller's token. The static sending flag rejects new calls
 * until smtp_SendCompleted clears it. The completion handler disposes the attachments, raises
 * EmailSentEvent with the error and the token, and logs the result. lastEmailFailure records the
 * time of the latest failure from either path.
 */
using System;
using System.Net.Mail;
using System.Net;
using System.Collections.Generic;

namespace Lannoto.MailNotification
{
    /// <summary>
    /// This engine provides Email dispatch functionality.
    /// Dispatch of an Email isn't guaranteed
    /// as there's many things that can prevent this from happening(smtp servers being unavailable etc)
    /// </summary>
    public static class MailEngine
    {
        /// <summary>
        /// Raised from the completion handler with the send error (null on success) and the
        /// caller's token.
        /// </summary>
        public static event EmailSentEventHandler EmailSentEvent;

        /// <summary>
        /// sending stays true from the moment a send is accepted until its completion. mail holds
        /// the message in flight so the handler can dispose its attachments.
        /// </summary>
        private static bool sending;
        private static SmtpClient smtp;
        private static MailMessage mail;


        private static DateTime? lastEmailSent;
        private static DateTime? lastEmailFailure;

        /// <summary>
        /// Creates the single client and attaches the completion handler exactly once. Every send
        /// reuses this client, so host, port and credentials carry over between calls unless they
        /// are set again.
        /// </summary>
        static MailEngine()
        {
            sending = false;
            smtp = null;
            mail = null;
            lastEmailSent = null;
            lastEmailFailure = null;

            smtp = new SmtpClient();
            smtp.SendCompleted += new SendCompletedEventHandler(smtp_SendCompleted);
        }


        /// <summary>
        /// Returns true only when the send has started. Delivery success or failure arrives later
        /// through EmailSentEvent. It returns false with a Message when busy, when the settings are
        /// null, or when setup throws.
        /// </summary>
        public static bool SendEmail(XMLNotificationSettings SmtpSettings, string Subject, string Body, bool IsHtml,int Token, List<string> FilesToAttach, out string Message)
        {
            Message = "";

            try
            {

                if (sending)
                {
                    Message = "Busy sending another Email";
                    return false;
                }

                sending = true;
                if (SmtpSettings == null)
                {
                    Message = "Settings are null";
                    sending = false;
                    return false;
                }

                smtp.Host = SmtpSettings.SmtpServer;
                // A port of 0 leaves the client's previous port unchanged.
                if(SmtpSettings.SmtpPort != 0)
                {
                    smtp.Port = SmtpSettings.SmtpPort;
                }
                smtp.EnableSsl = SmtpSettings.SmtpEnableSSL;
                smtp.UseDefaultCredentials = false;
                // An empty stored password stays empty and is not decrypted. DecryptPassword
                // returns an empty string for bad cipher text, so the login then uses an empty
                // password.
                smtp.Credentials = new NetworkCredential(SmtpSettings.SmtpUserName, SmtpSettings.SmtpPasswordEncrypted == "" ? "" : XMLNotificationSettings.DecryptPassword(SmtpSettings.SmtpPasswordEncrypted)); 


                mail = new MailMessage();
                mail.From = new MailAddress(SmtpSettings.SmtpFrom, SmtpSettings.SmtpFrom);
                // MailAddressCollection.Add accepts a comma-separated list, so SmtpRecipients may
                // name several addresses.
                mail.To.Add(SmtpSettings.SmtpRecipients);
                mail.Subject = Subject;
                mail.Body = Body;
                mail.IsBodyHtml = IsHtml;
                // FilesToAttach must not be null. Each Attachment opens its file here and holds it
                // until it is disposed.
                foreach (string file in FilesToAttach)
                {
                    mail.Attachments.Add(new Attachment(file));
                }


                sending = true;

                //pass the token along so it can be recovered later on in the async callback
                smtp.SendAsync(mail, Token);

                LogProvider.WriteToLog ("Email sent - waiting for confirmation. ID: " + Token.ToString ());

                return true;
            }
            catch (Exception ex)
            {
                // Clearing the flag lets the next call try again. Disposing the attachments
                // created so far releases their file handles.
                lastEmailFailure = DateTime.Now;
                sending = false;

                Message = ex.Message;
                LogProvider.WriteToLog("Cannot send Email.  ERROR:" + ex.Message);

                if (mail != null)
                {
                    foreach (Attachment attachment in mail.Attachments)
                    {
                        attachment.Dispose();
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Runs when the asynchronous send ends, whether it succeeded, failed or was cancelled. It
        /// releases the attachment files before notifying subscribers.
        /// </summary>
        private static void smtp_SendCompleted(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {
            sending = false;
            if (mail != null)
            {
                foreach (Attachment attachment in mail.Attachments)
                {
                    attachment.Dispose();
                }
            }


            if (EmailSentEvent != null)
            {
                // The token travels as UserState. A state that is not an int is reported as token
                // 0.
                if (e.UserState is int)
                {
                    EmailSentEvent(new object(), new EmailSentEventArgs(e.Error, (int)e.UserState));
                }
                else
                {
                    EmailSentEvent(new object(), new EmailSentEventArgs(e.Error, 0));
                }
            }

            LogProvider.WriteToLog ("Email sent - confirmed. ID: " + e.UserState.ToString());

            // A send error is logged and its time is stored in lastEmailFailure.
            if (e.Error != null)
            {
                LogProvider.WriteToLog(e.Error.Message);
                lastEmailFailure = DateTime.Now;
            }
            sending = false;
        }

    }
}
