/*
 * Holds the backup results waiting to be notified and stores them as XML with XmlSerializer under
 * a NotificationQueue root, one Queue element per result. Serialize creates the target folder and
 * overwrites the file. Deserialize reads it back and throws if the file is missing or malformed.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.IO;
using Wormhole.Common;

namespace Lannoto.MailNotification
{
    [Serializable()]
    [XmlRoot("NotificationQueue")]
    public class XMLNotificationQueue
    {

        [XmlIgnore()]
        private List<XMLResults> queue = new List<XMLResults>();
        /// <summary>
        /// XmlSerializer works through this public property. The private field only supplies an
        /// empty list for new instances.
        /// </summary>
        [XmlElement("Queue")]
        public List<XMLResults> Queue
        {
            get { return queue; }
            set { queue = value; }
        }


        /// <summary>
        /// Creates the folder first, because StreamWriter cannot create missing directories.
        /// StreamWriter replaces any existing file.
        /// </summary>
        internal static void Serialize(XMLNotificationQueue instance, string Path)
        {
            string directory = System.IO.Path.GetDirectoryName(Path);
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }
            XmlSerializer ser = new XmlSerializer(typeof(XMLNotificationQueue));
            System.IO.TextWriter w = new StreamWriter(Path);
            ser.Serialize(w, instance);
            w.Close();
        }


        /// <summary>
        /// Throws if the file does not exist or is not valid queue XML, so callers must handle
        /// those cases.
        /// </summary>
        internal static XMLNotificationQueue Deserialize(string Path)
        {
            XmlSerializer ser = new XmlSerializer(typeof(XMLNotificationQueue));
            System.IO.TextReader r = new StreamReader(Path);
            XMLNotificationQueue returnMe = (XMLNotificationQueue)ser.Deserialize(r);
            r.Close();

            return returnMe;
        }
    }

}
