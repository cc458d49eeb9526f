using System;
using System.Xml.Serialization;

namespace Wormhole.Common
{
    /// <summary>
    /// The result of one snapshot of a module.
    /// </summary>
    [Serializable()]
    public class XMLResults
    {
        public string ModuleName = "";
        public DateTime SnapshotTime = DateTime.MinValue;
        public Definitions.OperationResults SnapshotResult = Definitions.OperationResults.Unsuccessful;
        public int ErrNo = 0;
        public int TotalErrors = 0;
        public int TotalChanges = 0;
        public long ChangeInLatest = 0;
        public long ChangeInHistory = 0;
        public long SizeOfLatest = 0;
        public bool FirstBackup = false;
        public bool TreeViewChanged = false;

        [XmlIgnore()]
        public string moduleName
        {
            get { return ModuleName; }
            set { ModuleName = value; }
        }
    }
}
