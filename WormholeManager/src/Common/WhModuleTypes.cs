/*
 * Keeps a list of module type records and stores it as an XML file through XmlSerializer, with a
 * "ModuleTypes" root holding repeated "ModuleType" elements. Serialize writes an instance to a
 * file path. Deserialize reads one back, skipping any DTD and resolving no external references.
 * Each WhModuleType holds its settings as plain strings. Its ModulePath getter turns a stored
 * "SpecialFolder.<name>" token into that folder's path on the current machine; the setter stores
 * the value as given.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using System.IO;

namespace Wormhole.Manager.Common
{
    [XmlRootAttribute("ModuleTypes")]
    public class WhModuleTypes
    {
        /// <summary>
        /// Backing list for ModuleTypes, created empty so a new instance serializes as an empty
        /// root element rather than having no list at all.
        /// </summary>
        [XmlIgnoreAttribute]
        private List<WhModuleType> moduleTypes = new List<WhModuleType>();

        /// <summary>
        /// XmlElement on a list property writes each item as a sibling "ModuleType" element
        /// directly under the root, with no wrapping element around the items.
        /// </summary>
        [XmlElement("ModuleType")]
        public List<WhModuleType> ModuleTypes
        {
            get { return moduleTypes; }
            set { moduleTypes = value; }
        }

        /// <summary>
        /// The StreamWriter created here overwrites any existing file at Path, so the file ends up
        /// holding only this instance's XML.
        /// </summary>
        public static void Serialize(WhModuleTypes instance, string Path)
        {
            XmlSerializer ser = new XmlSerializer(typeof(WhModuleTypes));
            TextWriter writer = new StreamWriter(Path);
            ser.Serialize(writer, instance);
            writer.Close();
        }

        /// <summary>
        /// Wraps the StreamReader in an XmlReader so that the reader settings below apply before
        /// the serializer sees any input.
        /// </summary>
        public static WhModuleTypes Deserialize(string Path)
        {
            WhModuleTypes moduleTypes;
            XmlSerializer ser = new XmlSerializer(typeof(WhModuleTypes));
            TextReader reader = new StreamReader(Path);
            XmlReaderSettings settings = new XmlReaderSettings();
            // With Ignore, a DOCTYPE in the file is skipped instead of causing an exception, as
            // Prohibit would.
            settings.DtdProcessing = DtdProcessing.Ignore;
            // A null resolver means no external entity or schema is fetched while the file is
            // read.
            settings.XmlResolver = null;
            using (XmlReader xmlReader = XmlReader.Create(reader, settings))
            {
                // The root element must be "ModuleTypes" to match the XmlRoot attribute, or
                // XmlSerializer throws InvalidOperationException.
                moduleTypes = (WhModuleTypes)ser.Deserialize(xmlReader);
            }
            reader.Close();

            return moduleTypes;
        }
    }

    /// <summary>
    /// This root name only applies when a WhModuleType is serialized on its own; inside
    /// WhModuleTypes the element name comes from the XmlElement attribute on the list.
    /// </summary>
    [XmlRootAttribute("ModuleType")]
    public class WhModuleType
    {
        /// <summary>
        /// All six fields start as empty strings, so an element missing from the XML reads back as
        /// "" rather than null.
        /// </summary>
        [XmlIgnoreAttribute]
        string moduleName = "";

        [XmlIgnoreAttribute]
        string modulePath = "";

        [XmlIgnoreAttribute]
        string moduleDescription = "";

        [XmlIgnoreAttribute]
        string moduleIncludes = "";

        [XmlIgnoreAttribute]
        string moduleExcludes = "";

        [XmlIgnoreAttribute]
        string moduleImageIndex = "";

        [XmlElement("ModuleName")]
        public string ModuleName
        {
            get { return moduleName; }
            set { moduleName = value; }
        }

        [XmlElement("ModulePath")]
        public string ModulePath 
        {
            // XmlSerializer reads this getter when writing, so a loaded "SpecialFolder.Desktop"
            // token is saved back as the resolved desktop path, and the token is lost after one
            // load and save.
            get 
            { 
                // If the ModulePath is one of the SpecialFolders strings then convert
                // it. Version 1.1 set the module path to be a named special folder,
                // but we can't do that as it was hard coded for a random user, so
                // we need to convert it to a folder path now.

                if(modulePath.StartsWith("SpecialFolder.",StringComparison.CurrentCultureIgnoreCase))
                {
                    string newPath = modulePath.Replace("SpecialFolder.","");

                    // The switch matches names exactly and is case-sensitive; for example,
                    // "SpecialFolder.MyMusic" becomes "MyMusic" and returns
                    // GetFolderPath(SpecialFolder.MyMusic).
                    switch(newPath)
                    {
                        case "ApplicationData":
                            return System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                        case "CommonApplicationData":
                            return System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                        case "CommonProgramFiles":
                            return System.Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles);
                        case "Cookies":
                            return System.Environment.GetFolderPath(Environment.SpecialFolder.Cookies);
                        case "Desktop":
                            return System.Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                        case "DesktopDirectory":
                            return System.Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
                        case "Favorites":
                            return System.Environment.GetFolderPath(Environment.SpecialFolder.Favorites);
                        case "History":
                            return System.Environment.GetFolderPath(Environment.SpecialFolder.History);
                        case "InternetCache":
                            return System.Environment.GetFolderPath(Environment.SpecialFolder.InternetCache);
                        case "LocalApplicationData":
                            return System.Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                        case "MyComputer":
                            return System.Environment.GetFolderPath(Environment.SpecialFolder.MyComputer);
                        // Both "MyDocuments" and "Personal" resolve through
                        // SpecialFolder.Personal, so either name gives the same folder.
                        case "MyDocuments":
                            return System.Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                        case "MyMusic":
                            return System.Environment.GetFolderPath(Environment.SpecialFolder.MyMusic);
                        case "Personal":
                            return System.Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                        case "ProgramFiles":
                            return System.Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
                        case "Programs":
                            return System.Environment.GetFolderPath(Environment.SpecialFolder.Programs);
                        case "Recent":
                            return System.Environment.GetFolderPath(Environment.SpecialFolder.Recent);
                        case "SendTo":
                            return System.Environment.GetFolderPath(Environment.SpecialFolder.SendTo);
                        case "StartMenu":
                            return System.Environment.GetFolderPath(Environment.SpecialFolder.StartMenu);
                        case "Startup":
                            return System.Environment.GetFolderPath(Environment.SpecialFolder.Startup);
                        case "System":
                            return System.Environment.GetFolderPath(Environment.SpecialFolder.System);
                        case "Templates":
                            return System.Environment.GetFolderPath(Environment.SpecialFolder.Templates);
                        // An unknown name, such as "SpecialFolder.Fonts", is returned exactly as
                        // stored, prefix included.
                        default:
                            return modulePath;
                    }
                }
                // A value without the prefix, such as an ordinary absolute path, passes through
                // unchanged.
                return modulePath; 
            }
            set { modulePath = value; }
        }

        [XmlElement("ModuleDescription")]
        public string ModuleDescription
        {
            get { return moduleDescription; }
            set { moduleDescription = value; }
        }

        [XmlElement("ModuleIncludes")]
        public string ModuleIncludes
        {
            get { return moduleIncludes; }
            set { moduleIncludes = value; }
        }

        [XmlElement("ModuleExcludes")]
        public string ModuleExcludes
        {
            get { return moduleExcludes; }
            set { moduleExcludes = value; }
        }

        [XmlElement("ModuleImageIndex")]
        public string ModuleImageIndex
        {
            get { return moduleImageIndex; }
            set { moduleImageIndex = value; }
        }

    }
}
