/*
 * Defines the XML shape of a file-type list: a FileTypes root holding repeated FileType elements,
 * each with a name, a group and an extensions string. Static helpers write or read the whole list
 * with XmlSerializer.
 */
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Collections.Generic;

namespace Wormhole.Manager.Common
{
    [XmlRoot("FileTypes")]
    public class WhFileTypes
    {
        [XmlIgnore]
        private List<WhFileType> fileTypes = new List<WhFileType>();

        /// <summary>
        /// XmlElement on the list places each item directly under the root as a FileType element,
        /// with no wrapping element.
        /// </summary>
        [XmlElement("FileType")]
        public List<WhFileType> FileTypes
        {
            get { return fileTypes; }
            set { fileTypes = value; }
        }

        public static void Serialize(WhFileTypes instance, string Path)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(WhFileTypes));

            // StreamWriter creates the file or overwrites an existing one.
            TextWriter textWriter = new StreamWriter(Path);
            serializer.Serialize(textWriter, instance);
            textWriter.Close();
        }

        public static WhFileTypes Deserialize(string Path)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(WhFileTypes));
            WhFileTypes instance;

            // The file must already hold a FileTypes root, or Deserialize throws.
            TextReader textReader = new StreamReader(Path);
            instance = (WhFileTypes)serializer.Deserialize(textReader);
            textReader.Close();

            return instance;
        }
    }


    [XmlRoot("FileType")]
    public class WhFileType
    {
        /// <summary>
        /// Fields start as empty strings, so an element absent from the XML reads back as "" rather
        /// than null.
        /// </summary>
        [XmlIgnore]
        private string fileTypeName = "";
        [XmlIgnore]
        private string fileTypeGroup = "";
        [XmlIgnore]
        private string fileTypeExtensions = "";

        [XmlElement("FileTypeName")]
        public string FileTypeName
        {
            get { return fileTypeName; }
            set { fileTypeName = value; }
        }

        [XmlElement("FileTypeGroup")]
        public string FileTypeGroup
        {
            get { return fileTypeGroup; }
            set { fileTypeGroup = value; }
        }

        [XmlElement("FileTypeExtensions")]
        public string FileTypeExtensions
        {
            get { return fileTypeExtensions; }
            set { fileTypeExtensions = value; }
        }

    }

}
