/*
 * Groups an XMLModule, an XMLInclude and an image index into one plain object with read-write
 * properties and no logic or validation.
 */
using Wormhole.Common;

namespace Wormhole.Manager.ControlPanel
{
    public class BackupFoldersReviewPanelFolderProperties
    {
        private XMLModule xmlModule;
        public XMLModule XmlModule
        {
            get { return xmlModule; }
            set { xmlModule = value; }
        }

        private XMLInclude xmlInclude;
        public XMLInclude XmlInclude
        {
            get { return xmlInclude; }
            set { xmlInclude = value; }
        }

        /// <summary>
        /// Not range-checked here; any int is accepted.
        /// </summary>
        private int imageIndex;
        public int ImageIndex
        {
            get { return imageIndex; }
            set { imageIndex = value; }
        }
    }
}
