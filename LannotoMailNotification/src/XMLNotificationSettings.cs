/*
 * Holds the user's notification options and SMTP connection details, saved as XML under a
 * MailNotificationSettings root. The SMTP password is kept only in encrypted form: Base64 text
 * produced by DES with a key and IV derived from a constant phrase through PasswordDeriveBytes.
 * The string Encrypt and Decrypt return an empty string on any failure, so callers cannot tell a
 * failed operation from empty text.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using System.IO;
using System.Security.Cryptography;

namespace Lannoto.MailNotification
{
    [Serializable()]
    [XmlRoot("MailNotificationSettings")]
    public class XMLNotificationSettings
    {
        [XmlIgnore()]
        private bool _notifySuccess = false;
        [XmlElement("NotifySuccess")]
        public bool NotifySuccess
        {
            get { return _notifySuccess; }
            set { _notifySuccess = value; }
        }

        [XmlIgnore()]
        private bool _notifyWarnings = false;
        [XmlElement("NotifyWarnings")]
        public bool NotifyWarnings
        {
            get { return _notifyWarnings; }
            set { _notifyWarnings = value; }
        }


        [XmlIgnore()]
        private bool _notifyFailure = false;
        [XmlElement("NotifyFailure")]
        public bool NotifyFailure
        {
            get { return _notifyFailure; }
            set { _notifyFailure = value; }
        }


        [XmlIgnore()]
        private bool _listWarnings = false;
        [XmlElement("ListWarnings")]
        public bool ListWarnings
        {
            get { return _listWarnings; }
            set { _listWarnings = value; }
        }

        [XmlIgnore()]
        private bool _listChanges = false;
        [XmlElement("ListChanges")]
        public bool ListChanges
        {
            get { return _listChanges; }
            set { _listChanges = value; }
        }

        [XmlIgnore()]
        private bool _sendAsDailyDigest = false;
        [XmlElement("SendAsDailyDigest")]
        public bool SendAsDailyDigest
        {
            get { return _sendAsDailyDigest; }
            set { _sendAsDailyDigest = value; }
        }

        /// <summary>
        /// DateTime.MinValue stands for "no digest time set".
        /// </summary>
        [XmlIgnore()]
        private DateTime _sendAsDailyDigestTime = DateTime.MinValue;
        [XmlElement("SendAsDailyDigestTime")]
        public DateTime SendAsDailyDigestTime
        {
            get { return _sendAsDailyDigestTime; }
            set { _sendAsDailyDigestTime = value; }
        }

        [XmlIgnore()]
        private string _smtpServer = "";
        [XmlElement("SmtpServer")]
        public string SmtpServer
        {
            get { return _smtpServer; }
            set { _smtpServer = value; }
        }

        /// <summary>
        /// Defaults to 25. MailEngine applies the port only when it is not 0.
        /// </summary>
        [XmlIgnore()]
        private int _smtpPort = 25;
        [XmlElement("SmtpPort")]
        public int SmtpPort
        {
            get { return _smtpPort; }
            set { _smtpPort = value; }
        }

        [XmlIgnore()]
        private string _smtpFrom = "";
        [XmlElement("SmtpFrom")]
        public string SmtpFrom
        {
            get { return _smtpFrom; }
            set { _smtpFrom = value; }
        }

        [XmlIgnore()]
        private string _smtpRecipients = "";
        [XmlElement("SmtpRecipients")]
        public string SmtpRecipients
        {
            get { return _smtpRecipients; }
            set { _smtpRecipients = value; }
        }


        [XmlIgnore()]
        private bool _smtpEnableSSL = false;
        [XmlElement("SmtpEnableSSL")]
        public bool SmtpEnableSSL
        {
            get { return _smtpEnableSSL; }
            set { _smtpEnableSSL = value; }
        }

        [XmlIgnore()]
        private string _smtpUserName = "";
        [XmlElement("SmtpUserName")]
        public string SmtpUserName
        {
            get { return _smtpUserName; }
            set { _smtpUserName = value; }
        }



        [XmlIgnore()]
        private string _smtpPassword = "";
        /// <summary>
        /// The XML element is named SmtpPassword but holds the Base64 cipher text, not the clear
        /// password.
        /// </summary>
        [XmlElement("SmtpPassword")]
        public string SmtpPasswordEncrypted
        {
            get { return _smtpPassword; }
            set { _smtpPassword = value; }
        }


        /// <summary>
        /// Both directions use the same constant phrase, so a value from EncryptPassword
        /// round-trips through DecryptPassword.
        /// </summary>
        public static string EncryptPassword(string Password)
        {
            return Encrypt(Password, "PASSWORD_KEY_PLACEHOLDER");
        }

        public static string DecryptPassword(string Password)
        {
            return Decrypt(Password, "PASSWORD_KEY_PLACEHOLDER");
        }

        public static void Serialize(XMLNotificationSettings instance, string Path)
        {
            string directory = System.IO.Path.GetDirectoryName(Path);
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }
            XmlSerializer ser = new XmlSerializer(typeof(XMLNotificationSettings));
            System.IO.TextWriter w = new StreamWriter(Path);
            ser.Serialize(w, instance);
            w.Close();
        }


        public static XMLNotificationSettings Deserialize(string Path)
        {
            XmlSerializer ser = new XmlSerializer(typeof(XMLNotificationSettings));
            System.IO.TextReader r = new StreamReader(Path);
            XMLNotificationSettings returnMe = (XMLNotificationSettings)ser.Deserialize(r);
            r.Close();

            return returnMe;
        }


        /// <summary>
        /// Key and IV must be 8 bytes each for DES. Closing the CryptoStream flushes the final
        /// block and strips the padding, so memStream is read only after Close.
        /// </summary>
        public static byte[] Decrypt(byte[] cipherData, byte[] Key, byte[] IV)
        {
            MemoryStream memStream = new MemoryStream();
            DES des = DES.Create();
            des.Key = Key;
            des.IV = IV;
            CryptoStream crStream = new CryptoStream(memStream, des.CreateDecryptor(), CryptoStreamMode.Write);

            crStream.Write(cipherData, 0, cipherData.Length);
            crStream.Close();

            byte[] clearData = memStream.ToArray();

            return clearData;
        }

        /// <summary>
        /// The two GetBytes(8) calls return consecutive derived bytes, the first used as the key
        /// and the second as the IV. Encrypt calls them in the same order, which is what makes the
        /// values match. The text is UTF-16 (Encoding.Unicode). Invalid Base64 or a wrong key gives
        /// an empty string.
        /// </summary>
        public static string Decrypt(string cipherText, string Password)
        {
            try
            {
                byte[] cipherBytes = Convert.FromBase64String(cipherText);

                PasswordDeriveBytes pdb = new PasswordDeriveBytes(Password, new byte[]
			{0x00, 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07});
                byte[] decryptedData = Decrypt(cipherBytes, pdb.GetBytes(8), pdb.GetBytes(8));

                return System.Text.Encoding.Unicode.GetString(decryptedData);
            }
            catch
            {
                //If the password is wrong, the decryption will fail, therefore we can swallow this error and just inform the caller.
                //If we rethrow, or don't catch we'll get undesired unhandled exceptions in the calling code
                return "";
            }

        }


        /// <summary>
        /// Mirrors the byte-level Decrypt. DES pads to 8-byte blocks, so the output is always a
        /// multiple of 8 bytes.
        /// </summary>
        public static byte[] Encrypt(byte[] clearData, byte[] Key, byte[] IV)
        {

            MemoryStream memStream = new MemoryStream();
            DES des = DES.Create();
            des.Key = Key;
            des.IV = IV;
            CryptoStream crStream = new CryptoStream(memStream, des.CreateEncryptor(), CryptoStreamMode.Write);

            crStream.Write(clearData, 0, clearData.Length);
            crStream.Close();

            byte[] cipherData = memStream.ToArray();

            return cipherData;

        }

        /// <summary>
        /// Returns Base64 cipher text. For example, a 5-character password becomes 10 UTF-16 bytes,
        /// is padded to 16 bytes, and is encoded as 24 Base64 characters.
        /// </summary>
        public static string Encrypt(string clearText, string Password)
        {
            try
            {

                byte[] clearBytes = System.Text.Encoding.Unicode.GetBytes(clearText);

                PasswordDeriveBytes pdb = new PasswordDeriveBytes(Password, new byte[]
			{0x00, 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07});

                byte[] cipherBytes = Encrypt(clearBytes, pdb.GetBytes(8), pdb.GetBytes(8));

                return Convert.ToBase64String(cipherBytes);
            }
            catch
            {
                return "";
            }
        }




    }

}
