/*
 * Records each notification attempt as an entry holding a timestamp, a numeric result, an error
 * text and the recipients, and saves the list as XML under a NotificationResults root. The
 * timestamp is stored as text in a fixed format, and TimeStamp converts it in both directions.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.IO;


namespace Lannoto.MailNotification
{
    [Serializable()]
    [XmlRoot("NotificationResultsEntry")]
    public class XMLNotificationResultsEntry
    {

        [XmlIgnore()]
        private string timeStampAsString = "";
        /// <summary>
        /// This text form is what gets serialized. TimeStamp reads and writes it.
        /// </summary>
        [XmlElement("TimeStampAsString")]
        public string TimeStampAsString
        {
            get { return timeStampAsString; }
            set { timeStampAsString = value; }
        }

        /// <summary>
        /// Parses the text with the exact format and no culture. Text that does not parse yields
        /// DateTime.MinValue, because TryParseExact sets its out value to default on failure. The
        /// time part uses hyphens, so 14:05:09 is stored as 14-05-09.
        /// </summary>
        [XmlIgnore()]
        public DateTime TimeStamp
        {
            get 
            {
                DateTime dt = DateTime.MinValue;
                DateTime.TryParseExact(timeStampAsString, "yyyy-MM-dd HH-mm-ss",null , System.Globalization.DateTimeStyles.None, out dt);
                return dt;
            }
            set { timeStampAsString = value.ToString("yyyy-MM-dd HH-mm-ss"); }
        }


        [XmlIgnore()]
        private int result = 0;
        [XmlElement("Result")]
        public int Result
        {
            get { return result; }
            set { result = value; }
        }

        [XmlIgnore()]
        private string error = "";
        [XmlElement("Error")]
        public string Error
        {
            get { return error; }
            set { error = value; }
        }

        [XmlIgnore()]
        private string recipients = "";
        [XmlElement("Recipients")]
        public string Recipients
        {
            get { return recipients; }
            set { recipients = value; }
        }
    }


    /// <summary>
    /// The list is serialized with Queue as its element name, not Log.
    /// </summary>
    [Serializable()]
    [XmlRoot("NotificationResults")]
    public class XMLNotificationResults
    {

        [XmlIgnore()]
        private List<XMLNotificationResultsEntry> log = new List<XMLNotificationResultsEntry>();
        [XmlElement("Queue")]
        public List<XMLNotificationResultsEntry> Log
        {
            get { return log; }
            set { log = value; }
        }

        /// <summary>
        /// Creates the folder first, then overwrites any existing file.
        /// </summary>
        internal static void Serialize(XMLNotificationResults instance, string Path)
        {
            string directory = System.IO.Path.GetDirectoryName(Path);
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }
            XmlSerializer ser = new XmlSerializer(typeof(XMLNotificationResults));
            System.IO.TextWriter w = new StreamWriter(Path);
            ser.Serialize(w, instance);
            w.Close();
        }


        /// <summary>
        /// Throws if the file is missing or malformed.
        /// </summary>
        public static XMLNotificationResults Deserialize(string Path)
        {
            XmlSerializer ser = new XmlSerializer(typeof(XMLNotificationResults));
            System.IO.TextReader r = new StreamReader(Path);
            XMLNotificationResults returnMe = (XMLNotificationResults)ser.Deserialize(r);
            r.Close();

            return returnMe;
        }

    }

}
