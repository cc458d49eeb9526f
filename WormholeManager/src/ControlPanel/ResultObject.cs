using System;
using System.IO;
using Wormhole.Common;

namespace Wormhole.Manager.ControlPanel
{
    /// <summary>
    /// Raised to open the restore browser at a module's include: the flags are whether to show
    /// the browser, whether to keep the current snapshot and whether to select the path.
    /// </summary>
    public delegate void OnNavigateBrowserEvent(object sender, bool ShowBrowser, XMLModule Module, XMLInclude Include, bool KeepSnapshot, bool SelectPath, string Path);

    /// <summary>
    /// Raised to edit the backup folders, starting at Path ("" for no particular folder).
    /// </summary>
    public delegate void OnEditModeClicked(object sender, string Path);

    /// <summary>
    /// One file found by the quick launch search: the backed-up file, the module and include it
    /// belongs to, and what the results panel works out about it.
    /// </summary>
    public class ResultObject
    {
        /// <summary>
        /// Records where the file was found.
        /// </summary>
        public ResultObject(FileInfo FInfo, XMLModule XModule, XMLInclude XModuleInclude)
        {
            this.FInfo = FInfo;
            this.XModule = XModule;
            this.XModuleInclude = XModuleInclude;
        }

        /// <summary>The file in the backup.</summary>
        public FileInfo FInfo { get; set; }
        /// <summary>The module that backs it up.</summary>
        public XMLModule XModule { get; set; }
        /// <summary>The include it lies under.</summary>
        public XMLInclude XModuleInclude { get; set; }
        /// <summary>True for an older version kept in the history.</summary>
        public bool History { get; set; }
        /// <summary>Snapshot of a history version; null for the latest backup.</summary>
        public DateTime? SnapshotTime { get; set; }
        /// <summary>The file's name at its source.</summary>
        public string OriginalName { get; set; }
        /// <summary>The file's full path at its source.</summary>
        public string OriginalPath { get; set; }
    }
}
