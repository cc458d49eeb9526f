using System.ComponentModel;
using System.Drawing;
#if NETCORE
using System.Windows.Forms.VisualStyles;
#endif
using System.Windows.Forms;

namespace Wormhole.Manager.ControlPanel
{
    public class MainControlBase : System.Windows.Forms.UserControl
    {

        private System.ComponentModel.IContainer components;

        public MainControlBase()
            : base()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private bool unsavedChanges=false;

        public virtual bool UnsavedChanges
        {
            get
            {
                return unsavedChanges;
            }
            set
            {
                unsavedChanges = value;
            }
        }



        public virtual void Reload()
        {
        }
        public virtual void RegisterSystemControllerEventHandlers()
        {
        }
        public virtual void UnregisterSystemControllerEventHandlers()
        {
        }
        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        }
        #endregion
    }
}
