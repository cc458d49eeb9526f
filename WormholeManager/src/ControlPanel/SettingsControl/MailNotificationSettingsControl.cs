/*
 * Edits the e-mail notification settings in hand-placed controls and writes them to a .dat file
 * under the master path. LoadSettings fills the controls from that file, and ReadControls turns
 * the controls back into a settings object for both saving and the test mail. The loading flag
 * keeps LoadSettings' own assignments from counting as edits, which matters because every input
 * shares Value_Changed. The SMTP password box stays blank, and the encrypted password in
 * storedPassword is kept until a new one is typed. A test mail is sent from the current, possibly
 * unsaved, controls; its outcome arrives through MailEngine's static EmailSentEvent, which is
 * unsubscribed on Dispose.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Lannoto.MailNotification;
using Wormhole.Common;
using Wormhole.UICommon;

namespace Wormhole.Manager.ControlPanel.SettingsControl
{
    /// <summary>
    /// The e-mail notification settings: which backup results are mailed, as they happen or as a
    /// daily digest, and the mail server. They are saved for the mail notification in the master
    /// folder; a test mail checks the server settings.
    /// </summary>
    public class MailNotificationSettingsControl : MainControlBase
    {
        private CheckBox chkSuccess, chkWarnings, chkFailure, chkListWarnings, chkListChanges, chkDigest, chkSSL;
        private DateTimePicker dtDigest;
        private TextBox txtServer, txtPort, txtFrom, txtRecipients, txtUserName, txtPassword;
        private Button btnSave, btnTest;
        /// <summary>
        /// The encrypted password last loaded or saved. It is used whenever the password box is
        /// left blank.
        /// </summary>
        private string storedPassword = "";
        /// <summary>
        /// True while LoadSettings is filling the controls, so Value_Changed ignores those changes.
        /// </summary>
        private bool loading = false;
        private delegate void UpdateInterface();

        /// <summary>
        /// Builds the screen and listens for the result of test mails.
        /// </summary>
        public MailNotificationSettingsControl()
        {
            BackColor = Color.White;
            AutoScroll = true;
            // Each Add helper places its control at top and moves top down the form: 30 pixels for
            // a heading, 28 for a check box or a text row.
            int top = 12;
            AddHeading("Email Notifications", ref top);
            chkSuccess = AddCheck("Send an email when a backup succeeds", ref top);
            chkWarnings = AddCheck("Send an email when a backup has warnings", ref top);
            chkFailure = AddCheck("Send an email when a backup fails", ref top);
            chkListWarnings = AddCheck("List the files that could not be backed up", ref top);
            chkListChanges = AddCheck("List the files that were backed up", ref top);
            chkDigest = AddCheck("Send one summary a day at", ref top);
            dtDigest = new DateTimePicker();
            dtDigest.Format = DateTimePickerFormat.Custom;
            dtDigest.CustomFormat = "HH:mm";
            dtDigest.ShowUpDown = true;
            // After the digest check box, top has already moved 28 past that row, so top - 28 puts
            // the picker on the same row at x = 240. The heading starts at 12, so the six check
            // boxes sit at 42 through 182, and the picker lands at 182.
            dtDigest.SetBounds(240, top - 28, 80, 20);
            dtDigest.ValueChanged += new EventHandler(Value_Changed);
            Controls.Add(dtDigest);
            AddHeading("Mail Server", ref top);
            txtServer = AddText("SMTP server:", ref top);
            txtPort = AddText("Port (0 = default):", ref top);
            chkSSL = AddCheck("Use SSL", ref top);
            txtFrom = AddText("From address:", ref top);
            txtRecipients = AddText("Send to (separate with commas):", ref top);
            txtUserName = AddText("User name:", ref top);
            txtPassword = AddText("Password (blank = unchanged):", ref top);
            txtPassword.UseSystemPasswordChar = true;
            btnSave = AddButton("Save", 20, top);
            btnTest = AddButton("Send a test email", 130, top);
            btnSave.Click += new EventHandler(btnSave_Click);
            btnTest.Click += new EventHandler(btnTest_Click);
            // MailEngine's event is static and holds this control through the handler, which is
            // why Dispose removes it.
            MailEngine.EmailSentEvent += new EmailSentEventHandler(MailEngine_EmailSentEvent);
        }

        private static string SettingsPath
        {
            get { return Path.Combine(XMLMasterFile.GetMasterPath(), "MailNotification\\XMLMailNotificationSettings.dat"); }
        }

        /// <summary>
        /// Shows the saved settings, or empty ones when none are saved.
        /// </summary>
        public void LoadSettings()
        {
            // Starts from a new settings object, so a missing file or a failed read shows its
            // defaults. A failure is only logged.
            XMLNotificationSettings settings = new XMLNotificationSettings();
            try
            {
                if (File.Exists(SettingsPath))
                {
                    settings = XMLNotificationSettings.Deserialize(SettingsPath);
                }
            }
            catch (Exception ex)
            {
                UILogProvider.WriteToLog("MailNotificationSettingsControl - Cannot load the settings: " + ex.Message);
            }
            loading = true;
            chkSuccess.Checked = settings.NotifySuccess;
            chkWarnings.Checked = settings.NotifyWarnings;
            chkFailure.Checked = settings.NotifyFailure;
            chkListWarnings.Checked = settings.ListWarnings;
            chkListChanges.Checked = settings.ListChanges;
            chkDigest.Checked = settings.SendAsDailyDigest;
            // Only the hour and minute are kept. The fixed date 2000-01-01 is arbitrary because
            // the picker shows just HH:mm.
            dtDigest.Value = new DateTime(2000, 1, 1, settings.SendAsDailyDigestTime.Hour, settings.SendAsDailyDigestTime.Minute, 0);
            txtServer.Text = settings.SmtpServer;
            txtPort.Text = settings.SmtpPort.ToString();
            chkSSL.Checked = settings.SmtpEnableSSL;
            txtFrom.Text = settings.SmtpFrom;
            txtRecipients.Text = settings.SmtpRecipients;
            txtUserName.Text = settings.SmtpUserName;
            // The saved password is never put back into the box. A blank box means "unchanged",
            // and ReadControls then reuses storedPassword.
            txtPassword.Text = "";
            // A null saved password becomes "", so ReadControls never passes null through.
            storedPassword = settings.SmtpPasswordEncrypted ?? "";
            loading = false;
            UnsavedChanges = false;
            btnSave.Enabled = false;
        }

        private XMLNotificationSettings ReadControls()
        {
            int port;
            XMLNotificationSettings settings = new XMLNotificationSettings();
            settings.NotifySuccess = chkSuccess.Checked;
            settings.NotifyWarnings = chkWarnings.Checked;
            settings.NotifyFailure = chkFailure.Checked;
            settings.ListWarnings = chkListWarnings.Checked;
            settings.ListChanges = chkListChanges.Checked;
            settings.SendAsDailyDigest = chkDigest.Checked;
            // The chosen time is attached to today's date; the picker's own date part is dropped.
            settings.SendAsDailyDigestTime = DateTime.Today.Add(dtDigest.Value.TimeOfDay);
            settings.SmtpServer = txtServer.Text.Trim();
            // Text that is not a whole number is saved as port 0, which the label presents as the
            // default.
            settings.SmtpPort = int.TryParse(txtPort.Text.Trim(), out port) ? port : 0;
            settings.SmtpEnableSSL = chkSSL.Checked;
            settings.SmtpFrom = txtFrom.Text.Trim();
            settings.SmtpRecipients = txtRecipients.Text.Trim();
            settings.SmtpUserName = txtUserName.Text.Trim();
            // A blank box keeps the stored encrypted password; any typed text is encrypted and
            // replaces it.
            settings.SmtpPasswordEncrypted = txtPassword.Text == "" ? storedPassword : XMLNotificationSettings.EncryptPassword(txtPassword.Text);
            return settings;
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            try
            {
                XMLNotificationSettings settings = ReadControls();
                XMLNotificationSettings.Serialize(settings, SettingsPath);
                // After a successful save, the password just written becomes the stored one and
                // the box is cleared, so a later save with a blank box keeps it. If Serialize
                // throws, none of this state changes and Save stays enabled.
                storedPassword = settings.SmtpPasswordEncrypted;
                txtPassword.Text = "";
                UnsavedChanges = false;
                btnSave.Enabled = false;
                MessageBox.Show(this, "The email notification settings have been saved.", "New Settings Saved", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception ex)
            {
                UILogProvider.WriteToLog("MailNotificationSettingsControl - Cannot save the settings: " + ex.Message);
                MessageBox.Show(this, "The settings could not be saved: " + ex.Message, "Unable to save", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void btnTest_Click(object sender, EventArgs e)
        {
            string message;
            // Sends with the current control values rather than the saved file, so server settings
            // can be tried before saving. The meaning of the three trailing arguments is set by
            // MailEngine.
            if (MailEngine.SendEmail(ReadControls(), ProductBrandManager.ProductName + " test email",
                "This is a test email from " + ProductBrandManager.ProductName + ".  Your email notification settings work.", false, 0, new List<string>(), out message))
            {
                // A true result means the mail is on its way. The button stays disabled until
                // EmailSentEvent reports the outcome.
                btnTest.Enabled = false;
                btnTest.Text = "Sending...";
            }
            else
            {
                MessageBox.Show(this, message, "The test email could not be sent", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void MailEngine_EmailSentEvent(object sender, EmailSentEventArgs e)
        {
            try
            {
                // BeginInvoke queues the button reset and message box to run on the control's UI
                // thread, whichever thread raised the event.
                BeginInvoke(new UpdateInterface(delegate
                {
                    btnTest.Enabled = true;
                    btnTest.Text = "Send a test email";
                    if (e.Error == null)
                    {
                        MessageBox.Show(this, "The test email has been sent.", "Test email sent", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                    else
                    {
                        MessageBox.Show(this, e.Error.Message, "The test email could not be sent", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }));
            }
            catch (Exception ex)
            {
                // BeginInvoke throws when the control has no window handle, for example once it is
                // disposed. That case is written to the console and otherwise ignored.
                Console.WriteLine(">>>>>>>MailNotificationSettingsControl: " + ex.Message);
            }
        }

        protected override void Dispose(bool disposing)
        {
            // A new delegate with the same target and method compares equal, so this removes the
            // handler added in the constructor.
            MailEngine.EmailSentEvent -= new EmailSentEventHandler(MailEngine_EmailSentEvent);
            base.Dispose(disposing);
        }

        private void Value_Changed(object sender, EventArgs e)
        {
            // Shared by every check box, text box and the time picker; any edit outside loading
            // enables Save.
            if (!loading)
            {
                UnsavedChanges = true;
                btnSave.Enabled = true;
            }
        }

        private void AddHeading(string Text, ref int Top)
        {
            Label label = new Label();
            label.Text = Text;
            label.Font = new Font("Tahoma", 11F);
            label.ForeColor = Color.SteelBlue;
            label.SetBounds(12, Top, 400, 24);
            Controls.Add(label);
            Top += 30;
        }

        private CheckBox AddCheck(string Text, ref int Top)
        {
            CheckBox check = new CheckBox();
            check.Text = Text;
            check.SetBounds(20, Top, 220, 22);
            check.AutoSize = true;
            check.CheckedChanged += new EventHandler(Value_Changed);
            Controls.Add(check);
            Top += 28;
            return check;
        }

        private TextBox AddText(string Text, ref int Top)
        {
            Label label = new Label();
            label.Text = Text;
            label.SetBounds(20, Top + 3, 200, 18);
            TextBox box = new TextBox();
            box.SetBounds(230, Top, 300, 20);
            box.TextChanged += new EventHandler(Value_Changed);
            Controls.Add(label);
            Controls.Add(box);
            Top += 28;
            return box;
        }

        private Button AddButton(string Text, int Left, int Top)
        {
            Button button = new Button();
            button.Text = Text;
            // Captions longer than 10 characters get a 140-pixel button: "Send a test email" is 17
            // characters wide enough for 140, while "Save" gets 100. The button sits 8 pixels
            // below top, and top is not advanced.
            button.SetBounds(Left, Top + 8, Text.Length > 10 ? 140 : 100, 26);
            Controls.Add(button);
            return button;
        }
    }
}
