using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Net.Mail;
using System.Threading;
using System.ComponentModel;
using System.Timers;
using Wormhole.Common;
namespace Lannoto.MailNotification
{
    /// <summary>
    /// Notification Engine API
    /// </summary>
    public static class MailNotificationEngine
    {
        /// <summary>
        /// Sets up an Async caller
        /// </summary>
        private static BackgroundWorker bgWorker;
        /// <summary>
        /// Instance of the mail message to send
        /// </summary>
        private static MailMessage mail;
        /// <summary>
        /// Captured exceptions
        /// </summary>
        private static Exception error;
        /// <summary>
        /// Confirmation token of the email being sent
        /// </summary>
        private static int tempToken;
        /// <summary>
        /// Delegate
        /// </summary>
        private static EmailSentEventHandler emailSentHandlers;
        /// <summary>
        /// Externally exposed event that fires on send
        /// </summary>
        public static event EmailSentEventHandler EmailSentEvent
        {
            // Synchronized on a static accessor locks the type, so add and remove cannot
            // interleave and lose a subscriber.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add { emailSentHandlers += value; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove { emailSentHandlers -= value; }
        }
        #region ***INTERNAL VARIABLES***
        /// <summary>
        /// enabled flag
        /// </summary>
        private static bool enabled = false;
        /// <summary>
        /// is it currently sending
        /// </summary>
        static bool sending = false;
        /// <summary>
        /// notification settings
        /// </summary>
        public static XMLNotificationSettings settings = null;
        /// <summary>
        /// notification queue
        /// </summary>
        public static XMLNotificationQueue queue = null;
        /// <summary>
        /// notification log
        /// </summary>
        public static XMLNotificationResults log = null;
        /// <summary>
        /// notification timer
        /// </summary>
        private static System.Timers.Timer timer = null;
        /// <summary>
        /// SMTP Client
        /// </summary>
        private static SmtpClient smtp = null;
        /// <summary>
        /// Lock object for locking critical sections
        /// </summary>
        private static object lockObject = new Object();
        /// <summary>
        /// Holds all the confirmation/sent tokens waiting for confirmation
        /// </summary>
        private static SortedList<int, List<XMLResults>> sentItems = new SortedList<int, List<XMLResults>>();
        /// <summary>
        /// Holds all confirmation tokens that have been successfully sent
        /// </summary>
        private static List<int> confirmedTokens = new List<int>();
        /// <summary>
        /// Holds the last email sent datetime
        /// </summary>
        private static DateTime? lastEmailSent = null;
        /// <summary>
        /// Holds the last email failure datetime
        /// </summary>
        private static DateTime? lastEmailFailure = null;
        /// <summary>
        /// Holds the date of the last log entry
        /// </summary>
        private static DateTime? lastLogEntry = null;

        #endregion

        /// <summary>
        /// Initializer
        /// </summary>
        static MailNotificationEngine()
        {
            //set background worker
            bgWorker = new BackgroundWorker();
            // The worker runs the blocking smtp.Send off the timer thread. Its completion handler
            // confirms the token and logs the result.
            bgWorker.DoWork += new DoWorkEventHandler(bgWorker_DoWork);
            bgWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bgWorker_RunWorkerCompleted);
            // Set up SMTP client
            smtp = new SmtpClient();
            // Send is synchronous, so this handler never fires. It is only raised by SendAsync.
            smtp.SendCompleted += new SendCompletedEventHandler(smtp_SendCompleted);
            // setup the timer
            timer = new System.Timers.Timer(15000);
            // The 15-second tick is what drives both the 5-minute throttle and the digest minute
            // match.
            timer.Elapsed += new ElapsedEventHandler(timer_Elapsed);
            timer.Enabled = true;
            timer.Start();
        }

        #region ***PUBLIC FUNCTIONS***
        /// <summary>
        /// Initializes the log file
        /// </summary>
        public static void InitializeLogFile()
        {
            //initialize the log file
            LogProvider.InitializeLogFile();
            //quit
            return;
        }
        /// <summary>
        /// Enable Notifications
        /// </summary>
        /// <returns>True/False</returns>
        public static bool EnableNotifications()
        {
            // The timer is stopped while settings, queue and log are reloaded so a tick never sees
            // a half-loaded state. If settings fail to load, the timer stays off and notifications
            // stay disabled.
            try
            {
                //disable the timer
                timer.Enabled = false;
                //clear the template cache
                HTMLTemplateProvider.ClearTemplateCache();
                //get the settings file
                settings = XMLNotificationSettings.Deserialize(Path.Combine(XMLMasterFile.GetMasterPath(), "MailNotification\\XMLMailNotificationSettings.dat"));
                //get the queue
                try {queue = XMLNotificationQueue.Deserialize(Path.Combine(XMLMasterFile.GetMasterPath(), "MailNotification\\XMLMailNotificationQueue.dat")); }
                catch { queue = new XMLNotificationQueue(); }
                //get the log
                try 
                {
                    log = XMLNotificationResults.Deserialize(
                        Path.Combine(XMLMasterFile.GetMasterPath(),
                            string.Format("MailNotification\\Results\\XMLMailNotificationLog_{0}.dat", DateTime.Now.Date.ToString("yyyy-MM-dd"))));
                    // lastLogEntry records which day the loaded log belongs to. When the day's
                    // file is missing or unreadable it is null, so the first entry does not clear
                    // the empty log.
                    lastLogEntry = DateTime.Now.Date;
                }
                catch { log = new XMLNotificationResults(); lastLogEntry = null; }
                //mark as enabled
                enabled = true;
                //start the timer
                timer.Enabled = true;
                //make the log entry
                LogProvider.WriteToLog("Notifications Enabled");
                //true
                return true;
            }
            catch (Exception ex)
            {
                //make the log entry
                LogProvider.WriteToLog("Cannot Enable Notifications.  ERROR:" + ex.Message);
                //mark it as disabled
                enabled = false;
            }
            return false;
        }
        /// <summary>
        /// Disable Notifications
        /// </summary>
        /// <returns></returns>
        public static bool DisableNotifications()
        {
            //disable the timer
            timer.Enabled = false;
            //dispose the settings
            settings = null;
            //flag as disabled
            enabled = false;
            //clear items if sent
            if (queue != null && queue.Queue.Count > 0)
            {
                // This runs without lockObject, so a timer tick or QueueNotification on another
                // thread can touch the queue at the same time.
                bool modified = false;
                //remove all of the confirmed items
                foreach (int i in confirmedTokens)
                {
                    // This is the same confirmed-item cleanup as the timer's, so results already
                    // emailed are not saved back to disk and sent again after a restart.
                    if (sentItems.ContainsKey(i))
                    {
                        foreach (XMLResults r in sentItems[i])
                        {
                            queue.Queue.Remove(r);
                            modified = true;
                        }
                        sentItems.Remove(i);
                    }
                }
                //modifed the queue?
                if (modified)
                {
                    //save the queue
                    XMLNotificationQueue.Serialize(queue,
                        Path.Combine(XMLMasterFile.GetMasterPath(), "MailNotification\\XMLMailNotificationQueue.dat"));
                }
                //clear the confirmations
                confirmedTokens.Clear();
            }
            //make the log entry
            LogProvider.WriteToLog("Notifications Disabled");
            //true
            return true;
        }
        /// <summary>
        /// Timer elapsed function
        /// </summary>
        /// <param name="sender">Object</param>
        /// <param name="e">Event Args</param>
        private static void timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // The timer is turned off while this runs so a slow serialize or send cannot overlap
            // the next tick. After an exception the catch block turns the timer back on, so the
            // next tick still runs.
            try
            {
                //if its sending skip
                if (sending) { return; }
                //disable the timer
                timer.Enabled = false;
                //lock
                lock (lockObject)
                {
                    //clear items if sent
                    if (queue != null && queue.Queue.Count > 0)
                    {
                        //flag
                        bool modified = false;
                        //remove all of the confirmed items
                        foreach (int i in confirmedTokens)
                        {
                            // A token is confirmed only after its email went out without error.
                            // Removing the items it sent, and not the whole queue, keeps any
                            // results queued since the send so they go in the next email.
                            if (sentItems.ContainsKey(i))
                            {
                                foreach (XMLResults r in sentItems[i])
                                {
                                    // This removes by reference, so it deletes the same XMLResults
                                    // objects captured in SendNotifications. Items already trimmed
                                    // from the queue by the 100-item cap are simply not found.
                                    queue.Queue.Remove(r);
                                    modified = true;
                                }
                                // Dropping the token here keeps sentItems from growing. Tokens
                                // whose send failed are never confirmed and stay in sentItems, and
                                // their items stay in the queue to be retried.
                                sentItems.Remove(i);
                            }
                        }
                        //modifed the queue?
                        if (modified)
                        {
                            //save the queue
                            XMLNotificationQueue.Serialize(queue,
                                Path.Combine(XMLMasterFile.GetMasterPath(), "MailNotification\\XMLMailNotificationQueue.dat"));
                        }
                        //clear the confirmations
                        confirmedTokens.Clear();
                    }
                    //do we have the ability to send yet?
                    if (enabled
                        && settings != null
                        && queue != null && queue.Queue.Count > 0)
                    {
                        //not daily digest
                        if (!settings.SendAsDailyDigest)
                        {
                            //if it was sent in the last 5 minutes, skip
                            if (lastEmailSent != null &&
                                DateTime.Now.Subtract((DateTime)lastEmailSent).TotalMinutes < 5) { }
                            //if it failed in the last 15 minutes skip
                            else if (lastEmailFailure != null &&
                                DateTime.Now.Subtract((DateTime)lastEmailFailure).TotalMinutes < 15) { }
                            //else send(
                            else
                            {
                                // Immediate mode sends at most once every 5 minutes and waits 15
                                // minutes after a failure. With the timer at 15 seconds, a batch
                                // can arrive up to 15 seconds after the window opens.
                                SendNotifications();
                            }
                        }
                        else
                        {
                            //daily digest at x hours
                            if (DateTime.Now.Hour == settings.SendAsDailyDigestTime.Hour)
                            {
                                //daily digest at x minutes
                                if (DateTime.Now.Minute == settings.SendAsDailyDigestTime.Minute)
                                {
                                    // Digest mode sends only while the clock reads the configured
                                    // hour and minute. The 15-second timer can fire up to four
                                    // times in that minute. lastEmailSent is set by the first
                                    // send, but this branch never checks it, so only the sending
                                    // flag and bgWorker.IsBusy stand between it and several sends
                                    // in that minute.
                                    SendNotifications();
                                }
                            }
                        }
                    }
                }
                //renable the timer
                timer.Enabled = true;

            }
            catch (Exception ex)
            {
                LogProvider.WriteToLog("Cannot fire Notification Timer.  ERROR:" + ex.Message);
                //renable the timer
                timer.Enabled = true;
            }
        }
        /// <summary>
        /// Queues a notification to be sent
        /// </summary>
        /// <param name="Results">list of XML Results</param>
        /// <returns>True/False</returns>
        public static bool QueueNotification(List<XMLResults> Results)
        {
            try
            {
                //lock access
                lock (lockObject)
                {
                    //if its not enabled, quit
                    if (!enabled || queue == null || settings == null)
                    {
                        //make the log entry only
                        LogProvider.WriteToLog("Cannot send notification - notifications are not enabled");
                        return false;
                    }
                    bool filechanged = false;
                    //loop
                    foreach (XMLResults xml in Results)
                    {
                        //is it one to send
                        if ((settings.NotifySuccess && xml.SnapshotResult == Definitions.OperationResults.Success)
                            || (settings.NotifyWarnings && xml.TotalErrors > 0)
                            || (settings.NotifyFailure && xml.SnapshotResult == Definitions.OperationResults.Aborted))
                        {
                            // One result can match several flags, for example Success and
                            // TotalErrors > 0. It is still added only once per call because the
                            // conditions are ORed.
                            queue.Queue.Add(xml);
                            filechanged = true;
                        }
                    }
                    if (filechanged)
                    {
                        //clear anything over 100 in the queue
                        if (queue.Queue.Count > 100)
                        {
                            // The cap keeps only the newest 100 results by dropping from the
                            // front, the oldest end. For example, 95 queued plus 10 new gives 105,
                            // and the first 5 are removed.
                            queue.Queue.RemoveRange(0, queue.Queue.Count - 100);  
                        }
                        //save the queue
                        XMLNotificationQueue.Serialize(queue,
                                    Path.Combine(XMLMasterFile.GetMasterPath(), "MailNotification\\XMLMailNotificationQueue.dat"));
                        //make the log entry only
                        LogProvider.WriteToLog("Notification Queued");
                    }
                    else
                    {
                        //make the log entry only
                        LogProvider.WriteToLog("Notification Not Queued - settings are not enabled for this type of result");
                        return false;
                    }
                }
                //true
                return true;
            }
            catch (Exception ex)
            {
                LogProvider.WriteToLog("Cannot Queue Notification.  ERROR:" + ex.Message);
            }
            return false;
        }
        #endregion

        #region ***INTERNAL FUNCTIONS***
        /// <summary>
        /// Sends the queued notifications
        /// </summary>
        /// <returns>True/False</returns>
        private static bool SendNotifications()
        {
            //set the random token
            Random rnd = new Random(DateTime.Now.Millisecond);
            // The token keys this send's batch in sentItems. A fresh Random seeded from the
            // current millisecond can repeat a value; if the key already exists the items are
            // appended to that earlier batch's list, and both are confirmed together.
            int token = rnd.Next(0, int.MaxValue);
            //add the token
            if (!sentItems.ContainsKey(token))
            {
                sentItems.Add(token, new List<XMLResults>());
            }
            //holder for Jobs to send
            List<XMLResults> orderedSend = new List<XMLResults>();
            //loop
            foreach (XMLResults xml in queue.Queue)
            {
                //add them to the list to send backwards
                orderedSend.Insert(0, xml);
                //record the sent items
                sentItems[token].Add(xml);
            }
            //set the last send flag immediately to avoid sending multiple emails
            lastEmailSent = DateTime.Now;
            //text version
            string TextBody = "";
            //HTML Version
            string HTMLBody = "";
            //Sender
            string MachineName = "Unknown Server";
            try { MachineName = System.Environment.MachineName; }
            catch (Exception ex)
            {
                LogProvider.WriteToLog("Cannot Get Machine Name: ERROR:" + ex.Message);
            }
            //build the results text list
            HTMLBody = HTMLTemplateProvider.BuildTemplate(orderedSend, out TextBody);
            //subject
            string Subject = string.Format("{0}: Backup Report for {1} ({2})",ProductBrandManager.ProductName, MachineName, DateTime.Now.ToString("dd MMM yyyy HH:mm"));
            //message
            string Message = "";
            //send the email
            SendEmail(settings, Subject, HTMLBody, TextBody, true, token, out Message);
            //quit
            return true;
        }
        /// <summary>
        /// Sends an email
        /// </summary>
        /// <param name="SmtpSettings">Settings</param>
        /// <param name="Subject">Message Subject</param>
        /// <param name="Body">Message Body</param>
        /// <param name="IsHtml">IsHTML Message Body</param>
        /// <param name="Token">Confrimation Token</param>
        /// <param name="Message">Out Message</param>
        /// <returns>True/False</returns>
        public static bool SendEmail(XMLNotificationSettings SmtpSettings, string Subject, string Body, bool IsHtml, int Token, out string Message)
        {
            //initialize
            Message = "";
            try
            {
                //if settings are null quit
                if (SmtpSettings == null)
                {
                    Message = "Settings are null";
                    return false;
                }
                //setup the smtp client
                smtp.Host = SmtpSettings.SmtpServer;
                // A port of 0 means none is configured, so the SmtpClient keeps its own default
                // port.
                if (SmtpSettings.SmtpPort != 0) { smtp.Port = SmtpSettings.SmtpPort; }
                smtp.EnableSsl = SmtpSettings.SmtpEnableSSL;
                smtp.UseDefaultCredentials = false;
                smtp.Credentials = new System.Net.NetworkCredential(SmtpSettings.SmtpUserName,
                    (SmtpSettings.SmtpPasswordEncrypted == "") ? "" : XMLNotificationSettings.DecryptPassword(SmtpSettings.SmtpPasswordEncrypted));
                // Timeout is in milliseconds, so 60000 is one minute for the synchronous Send on
                // the worker thread.
                smtp.Timeout = 60000;
                //setup the message
                mail = new MailMessage();
                mail.From = new MailAddress(SmtpSettings.SmtpFrom, SmtpSettings.SmtpFrom);
                // To.Add accepts a comma-separated list, so SmtpRecipients may hold several
                // addresses.
                mail.To.Add(SmtpSettings.SmtpRecipients);
                mail.Subject = Subject;
                mail.Body = Body;
                mail.IsBodyHtml = IsHtml;
                //is an html body, so add the resources			
                //linked resources...
                if (IsHtml)
                {
                    AlternateView htmlView = AlternateView.CreateAlternateViewFromString(Body, null, "text/html");
                    // The HTML template refers to the logo by cid:productlogo, so this ContentId
                    // must match that reference. The logo is always attached, while the icons are
                    // attached only when the body references them.
                    LinkedResource picLogo = new LinkedResource(Path.Combine(XMLMasterFile.GetMasterPath(), "MailNotification\\Templates\\Images\\productlogo.png"), "image/png");
                    picLogo.ContentId = "productlogo";
                    picLogo.TransferEncoding = System.Net.Mime.TransferEncoding.Base64;
                    htmlView.LinkedResources.Add(picLogo);
                    if (Body.Contains("cid:iconSuccess"))
                    {
                        LinkedResource iconSuccess = new LinkedResource(Path.Combine(XMLMasterFile.GetMasterPath(), "MailNotification\\Templates\\Images\\iconSuccess.png"), "image/png");
                        iconSuccess.ContentId = "iconSuccess";
                        iconSuccess.TransferEncoding = System.Net.Mime.TransferEncoding.Base64;
                        htmlView.LinkedResources.Add(iconSuccess);
                    }
                    if (Body.Contains("cid:iconWarning"))
                    {
                        LinkedResource iconWarning = new LinkedResource(Path.Combine(XMLMasterFile.GetMasterPath(), "MailNotification\\Templates\\Images\\iconWarning.png"), "image/png");
                        iconWarning.ContentId = "iconWarning";
                        iconWarning.TransferEncoding = System.Net.Mime.TransferEncoding.Base64;
                        htmlView.LinkedResources.Add(iconWarning);
                    }
                    if (Body.Contains("cid:iconError"))
                    {
                        LinkedResource iconError=new LinkedResource(Path.Combine(XMLMasterFile.GetMasterPath(), "MailNotification\\Templates\\Images\\iconError.png"), "image/png");
                        iconError.ContentId = "iconError";
                        iconError.TransferEncoding = System.Net.Mime.TransferEncoding.Base64;
                        htmlView.LinkedResources.Add(iconError);
                    }
                    //add the HTML one
                    mail.AlternateViews.Add(htmlView);
                }
                //confirm background worker isnt busy
                if (!bgWorker.IsBusy)
                {
                    // tempToken, error and mail are shared statics read by the worker. If the
                    // worker is busy, nothing is started, the new mail object replaces the one the
                    // running send may still be using, and the method still returns true.
                    tempToken = Token;
                    error = null;
                    bgWorker.RunWorkerAsync();
                }
                return true;
            }
            catch (Exception ex)
            {
                // Recording the failure time makes the timer wait 15 minutes before retrying. The
                // queued items stay queued because no token is confirmed.
                lastEmailFailure = DateTime.Now;
                AddEntryToLog(1, DateTime.Now, ex.Message, "");
                sending = false;
                Message = ex.Message;
                LogProvider.WriteToLog("Cannot send Email.  ERROR:" + ex.Message);
            }
            return false;
        }
        /// <summary>
        /// Sends an email
        /// </summary>
        /// <param name="SmtpSettings">Settings</param>
        /// <param name="Subject">Message Subject</param>
        /// <param name="Body">Message Body</param>
        /// <param name="TextBody">Text only alternative for a html email</param>
        /// <param name="IsHtml">IsHTML Message Body</param>
        /// <param name="Token">Confrimation Token</param>
        /// <param name="Message">Out Message</param>
        /// <returns>True/False</returns>
        public static bool SendEmail(XMLNotificationSettings SmtpSettings, string Subject, string Body, string TextBody, bool IsHtml, int Token, out string Message)
        {
            //initialize
            Message = "";
            try
            {
                //if settings are null quit
                if (SmtpSettings == null)
                {
                    Message = "Settings are null";
                    return false;
                }
                //setup the smtp client
                smtp.Host = SmtpSettings.SmtpServer;
                if (SmtpSettings.SmtpPort != 0) { smtp.Port = SmtpSettings.SmtpPort; }
                smtp.EnableSsl = SmtpSettings.SmtpEnableSSL;
                smtp.UseDefaultCredentials = false;
                smtp.Credentials = new System.Net.NetworkCredential(SmtpSettings.SmtpUserName,
                    (SmtpSettings.SmtpPasswordEncrypted == "") ? "" : XMLNotificationSettings.DecryptPassword(SmtpSettings.SmtpPasswordEncrypted));
                smtp.Timeout = 60000;
                //setup the message
                mail = new MailMessage();
                mail.From = new MailAddress(SmtpSettings.SmtpFrom, SmtpSettings.SmtpFrom);
                mail.To.Add(SmtpSettings.SmtpRecipients);
                mail.Subject = Subject;
                mail.Body = Body;
                mail.IsBodyHtml = IsHtml;
                //is an html body, so add the resources			
                //linked resources...
                if (IsHtml)
                {
                    AlternateView htmlView = AlternateView.CreateAlternateViewFromString(Body, null, "text/html");
                    LinkedResource picLogo = new LinkedResource(Path.Combine(XMLMasterFile.GetMasterPath(), "MailNotification\\Templates\\Images\\productlogo.png"), "image/png");
                    picLogo.ContentId = "productlogo";
                    picLogo.TransferEncoding = System.Net.Mime.TransferEncoding.Base64;
                    htmlView.LinkedResources.Add(picLogo);
                    if (Body.Contains("cid:iconSuccess"))
                    {
                        LinkedResource iconSuccess = new LinkedResource(Path.Combine(XMLMasterFile.GetMasterPath(), "MailNotification\\Templates\\Images\\iconSuccess.png"), "image/png");
                        iconSuccess.ContentId = "iconSuccess";
                        iconSuccess.TransferEncoding = System.Net.Mime.TransferEncoding.Base64;
                        htmlView.LinkedResources.Add(iconSuccess);
                    }
                    if (Body.Contains("cid:iconWarning"))
                    {
                        LinkedResource iconWarning = new LinkedResource(Path.Combine(XMLMasterFile.GetMasterPath(), "MailNotification\\Templates\\Images\\iconWarning.png"), "image/png");
                        iconWarning.ContentId = "iconWarning";
                        iconWarning.TransferEncoding = System.Net.Mime.TransferEncoding.Base64;
                        htmlView.LinkedResources.Add(iconWarning);
                    }
                    if (Body.Contains("cid:iconError"))
                    {
                        LinkedResource iconError = new LinkedResource(Path.Combine(XMLMasterFile.GetMasterPath(), "MailNotification\\Templates\\Images\\iconError.png"), "image/png");
                        iconError.ContentId = "iconError";
                        iconError.TransferEncoding = System.Net.Mime.TransferEncoding.Base64;
                        htmlView.LinkedResources.Add(iconError);
                    }
                    //plain text view
                    AlternateView plainView = AlternateView.CreateAlternateViewFromString(TextBody, System.Text.Encoding.ASCII, "text/plain");
                    //add the PLAIN TEXT one
                    mail.AlternateViews.Add(plainView);
                    //add the HTML one
                    mail.AlternateViews.Add(htmlView);
                }
                //confirm background worker isnt busy
                if (!bgWorker.IsBusy)
                {
                    // Order matters less than it seems: both values must be set before
                    // RunWorkerAsync, because DoWork and RunWorkerCompleted read them from static
                    // fields.
                    error = null;
                    tempToken = Token;
                    bgWorker.RunWorkerAsync();
                }
                return true;
            }
            catch (Exception ex)
            {
                lastEmailFailure = DateTime.Now;
                AddEntryToLog(1, DateTime.Now, ex.Message, "");
                sending = false;
                Message = ex.Message;
                LogProvider.WriteToLog("Cannot send Email.  ERROR:" + ex.Message);
            }
            return false;
        }
        #endregion

        #region ***EVENT FUNCTIONS***
        /// <summary>
        /// triggered when the background worker completes
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">event args</param>
        private static void bgWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            //if it worked, mark as confirmed
            if (error == null)
            {
                // Only a successful send confirms its token. The queue items are removed on the
                // next timer tick or on disable, not here.
                confirmedTokens.Add(tempToken);
            }
            //trigger the event
            if (emailSentHandlers != null)
            {
                // The event fires for failures too; subscribers must check Error for null.
                emailSentHandlers(new object(), new EmailSentEventArgs(error, tempToken));
            }
            //make a log entry
            LogProvider.WriteToLog("Email sent - confirmed. ID: " + tempToken.ToString());
            if (error != null)
            {
                LogProvider.WriteToLog(error.Message);
                // A send error caught on the worker also triggers the 15-minute retry back-off.
                lastEmailFailure = DateTime.Now;
                AddEntryToLog(1, DateTime.Now, error.Message, "");
            }
            else
            {
                //log the send
                AddEntryToLog(0, DateTime.Now, "", "");
            }
            //mark as not sending
            sending = false;
        }
        /// <summary>
        /// Triggered when the background worker runs
        /// </summary>
        /// <param name="sender">Object</param>
        /// <param name="e">Event Args</param>
        private static void bgWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            //mark as sending
            sending = true;
            //make a log entry
            LogProvider.WriteToLog("Sending Email - waiting for confirmation. ID: " + tempToken.ToString());
            //try to send it (dont allow exceptions to break on the background thread)
            try
            {
                smtp.Send(mail);
            }
            catch (Exception ex)
            {
                // The exception is stored instead of thrown so that RunWorkerCompleted can report
                // it through the static error field.
                error = ex;
            }
        }
        /// <summary>
        /// Occurs when the mail send has completed
        /// </summary>
        /// <param name="sender">Object</param>
        /// <param name="e">Async Completed Event Args</param>
        private static void smtp_SendCompleted(object sender, AsyncCompletedEventArgs e)
        {
            //nothing - this doesnt complete here as its a thread and is async
        }
        #endregion

        #region ***PRIVATE FUNCTIONS***
        /// <summary>
        /// Adds an entry to the log
        /// </summary>
        /// <param name="Result">Result</param>
        /// <param name="TimeStamp">Timestamp</param>
        /// <param name="Error">Error</param>
        /// <param name="Recipients">Recipients</param>
        private static void AddEntryToLog(int Result, DateTime TimeStamp, string Error, string Recipients)
        {
            try
            {
                //if the log is present
                if (log != null)
                {
                    //if the timestamp is later than the current day clear the log
                    if (lastLogEntry != null)
                    {
                        // The log holds one day of entries. On a date change it is cleared, and
                        // the entries are written to a new file named by the entry's date, for
                        // example XMLMailNotificationLog_2024-03-05.dat.
                        if (((DateTime)lastLogEntry).Date != TimeStamp.Date)
                        {
                            log.Log.Clear();
                        }
                    }
                    //add the entry
                    XMLNotificationResultsEntry e = new XMLNotificationResultsEntry();
                    e.Error = Error;
                    e.Recipients = Recipients;
                    e.Result = Result;
                    e.TimeStamp = TimeStamp;
                    //add it
                    log.Log.Add(e);
                    //increment the last log entry
                    lastLogEntry = TimeStamp.Date;
                    //save the file
                    XMLNotificationResults.Serialize(log,
                        Path.Combine(XMLMasterFile.GetMasterPath(),
                        string.Format("MailNotification\\Results\\XMLMailNotificationLog_{0}.dat", TimeStamp.Date.ToString("yyyy-MM-dd"))));
                }
            }
            catch (Exception ex)
            {
                LogProvider.WriteToLog("Cannot write to the Notification results log.  ERROR:" + ex.Message);
            }
            //quit
            return;
        }

        #endregion
    }
    /// <summary>
    /// Argument for confrimation events
    /// </summary>
    public class EmailSentEventArgs
    {
        /// <summary>
        /// Error
        /// </summary>
        private Exception error;
        /// <summary>
        /// Token number
        /// </summary>
        private int token;
        /// <summary>
        /// Error
        /// </summary>
        public Exception Error
        {
            get { return error; }
            set { error = value; }
        }
        /// <summary>
        /// Token number
        /// </summary>
        public int Token
        {
            get { return token; }
            set { token = value; }
        }
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="Error">Error</param>
        /// <param name="Token">Token</param>
        public EmailSentEventArgs(Exception Error, int Token)
        {
            error = Error;
            token = Token;
            //quit
            return;
        }
    }
    /// <summary>
    /// Provides access to the log file
    /// </summary>
    public static class LogProvider
    {
        private static WhLogFile logFile;
        /// <summary>
        /// Initializes the logfile
        /// </summary>
        public static bool InitializeLogFile()
        {
            try
            {
                //setup the logfile
                logFile = new WhLogFile();
                //if the log already exists, move it to an archive
                if (File.Exists(XMLMasterFile.GetMasterPath() + "\\" + Wormhole.Common.Properties.FileNames.Default.MAIL_NOTIF_LOG))
                {
                    //move it
                    WhCopyUtilities.FileSafeMove(XMLMasterFile.GetMasterPath() + "\\" + Wormhole.Common.Properties.FileNames.Default.MAIL_NOTIF_LOG,
                        XMLMasterFile.GetMasterPath() + "\\" + Wormhole.Common.Properties.FileNames.Default.MAIL_NOTIF_LOG + ".old");
                }
                logFile.FileName = XMLMasterFile.GetMasterPath() + "\\" + Wormhole.Common.Properties.FileNames.Default.MAIL_NOTIF_LOG;
                logFile.FileOpen(true, FileAccess.Write, FileShare.Read);
                //quit
                return true;
            }
            catch { return false; }
        }
        /// <summary>
        /// Writes to the log file
        /// </summary>
        /// <param name="Text">text to log</param>
        /// <returns>true/false</returns>
        public static bool WriteToLog(string Text)
        {
            try
            {
                // Until InitializeLogFile succeeds, writes are silently dropped and this returns
                // false.
                if (logFile != null)
                {
                    // DateTime.Now uses the current culture's format for each line's timestamp.
                    logFile.FileWrite(DateTime.Now + ": " + Text + "\r\n", true);
                    //quit
                    return true;
                }
            }
            catch { }
            return false;
        }
        /// <summary>
        /// Closes the log file
        /// </summary>
        public static void CloseLog()
        {
            if (logFile != null)
            {
                logFile.FileClose();
            }
        }
    }
    /// <summary>
    /// Handler for the email sent event
    /// </summary>
    /// <param name="sender">Sender</param>
    /// <param name="e">Event Args</param>
    public delegate void EmailSentEventHandler(object sender, EmailSentEventArgs e);
}
