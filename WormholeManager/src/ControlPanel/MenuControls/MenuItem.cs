using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Wormhole.Manager.ControlPanel.MenuControls
{
    /// <summary>
    /// An item of the control panel's menu: a header with an icon and a caption, a container for
    /// sub-items below it, and the screen (MainControl) that the item shows when chosen.
    /// </summary>
    public class MenuItem : System.Windows.Forms.UserControl
    {
        protected System.Windows.Forms.Panel pnlContainer;
        protected System.Windows.Forms.Panel pnlTop;
        protected System.Windows.Forms.Panel pnlRight;
        protected System.Windows.Forms.Label lblCaption;
        protected System.Windows.Forms.PictureBox pbIcon;
        private bool active = false;
        private bool hot = false;
        private Color activeColor = Color.AliceBlue;
        private Color captionColor = Color.DimGray;
        private Color downColor = Color.Peru;
        private Color highlightedColor = Color.Orange;
        private MainControlBase mainControl = null;

        /// <summary>
        /// Raised when the header is clicked.
        /// </summary>
        public event EventHandler ButtonClicked;

        /// <summary>
        /// Builds the header and the container.
        /// </summary>
        public MenuItem()
        {
            InitializeComponent();
        }

        /// <summary>The item is the chosen one; setting it redraws the item.</summary>
        public bool Active
        {
            get { return active; }
            set
            {
                active = value;
                ToggleActive();
            }
        }

        /// <summary>Header colour of the chosen item.</summary>
        public Color ActiveColor
        {
            get { return activeColor; }
            set { activeColor = value; ToggleActive(); }
        }

        /// <summary>The text of the header.</summary>
        public string Caption
        {
            get { return lblCaption.Text; }
            set { lblCaption.Text = value; }
        }

        /// <summary>Colour of the caption at rest.</summary>
        public Color CaptionColor
        {
            get { return captionColor; }
            set { captionColor = value; lblCaption.ForeColor = value; }
        }

        /// <summary>Colour of the caption while pressed.</summary>
        public Color DownColor
        {
            get { return downColor; }
            set { downColor = value; }
        }

        /// <summary>Colour of the caption under the mouse.</summary>
        public Color HighlightedColor
        {
            get { return highlightedColor; }
            set { highlightedColor = value; }
        }

        /// <summary>The image of the header.</summary>
        public Image Icon
        {
            get { return pbIcon.Image; }
            set { pbIcon.Image = value; }
        }

        /// <summary>The screen the item shows.</summary>
        public MainControlBase MainControl
        {
            get { return mainControl; }
            set { mainControl = value; }
        }

        /// <summary>
        /// Raises ButtonClicked, as a click on the header does.
        /// </summary>
        public virtual void FireButtonClicked()
        {
            if (ButtonClicked != null)
            {
                ButtonClicked(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Subscribes the item to the engine events it follows; none here.
        /// </summary>
        public virtual void RegisterSystemControllerEventHandlers()
        {
        }

        /// <summary>
        /// Detaches what RegisterSystemControllerEventHandlers attached.
        /// </summary>
        public virtual void UnregisterSystemControllerEventHandlers()
        {
        }

        /// <summary>
        /// Redraws the header for the Active state.
        /// </summary>
        public virtual void ToggleActive()
        {
            pnlTop.BackColor = active ? activeColor : Color.Transparent;
            lblCaption.Font = new Font(lblCaption.Font, active ? FontStyle.Bold : FontStyle.Regular);
            lblCaption.ForeColor = hot ? highlightedColor : captionColor;
        }

        /// <summary>
        /// Refreshes what the item shows from the engine; nothing here.
        /// </summary>
        public virtual void UpdatePoll()
        {
        }

        private void Header_MouseEnter(object sender, EventArgs e)
        {
            hot = true;
            lblCaption.ForeColor = highlightedColor;
        }

        private void Header_MouseLeave(object sender, EventArgs e)
        {
            hot = false;
            lblCaption.ForeColor = captionColor;
        }

        private void Header_MouseDown(object sender, MouseEventArgs e)
        {
            lblCaption.ForeColor = downColor;
        }

        private void Header_Click(object sender, EventArgs e)
        {
            lblCaption.ForeColor = hot ? highlightedColor : captionColor;
            FireButtonClicked();
        }

        private void InitializeComponent()
        {
            this.pnlContainer = new System.Windows.Forms.Panel();
            this.pnlTop = new System.Windows.Forms.Panel();
            this.pnlRight = new System.Windows.Forms.Panel();
            this.lblCaption = new System.Windows.Forms.Label();
            this.pbIcon = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.pbIcon)).BeginInit();
            this.pnlTop.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlContainer
            // 
            this.pnlContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlContainer.Name = "pnlContainer";
            this.pnlContainer.Padding = new System.Windows.Forms.Padding(30, 0, 0, 0);
            // 
            // pnlTop
            // 
            this.pnlTop.Controls.Add(this.lblCaption);
            this.pnlTop.Controls.Add(this.pnlRight);
            this.pnlTop.Controls.Add(this.pbIcon);
            this.pnlTop.Cursor = System.Windows.Forms.Cursors.Hand;
            this.pnlTop.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlTop.Name = "pnlTop";
            this.pnlTop.Size = new System.Drawing.Size(260, 30);
            // 
            // pnlRight
            // 
            this.pnlRight.Dock = System.Windows.Forms.DockStyle.Right;
            this.pnlRight.Name = "pnlRight";
            this.pnlRight.Size = new System.Drawing.Size(10, 30);
            // 
            // lblCaption
            // 
            this.lblCaption.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.lblCaption.Location = new System.Drawing.Point(34, 0);
            this.lblCaption.Size = new System.Drawing.Size(216, 30);
            this.lblCaption.Font = new System.Drawing.Font("Tahoma", 9F);
            this.lblCaption.ForeColor = System.Drawing.Color.DimGray;
            this.lblCaption.Name = "lblCaption";
            this.lblCaption.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // pbIcon
            // 
            this.pbIcon.Dock = System.Windows.Forms.DockStyle.Left;
            this.pbIcon.Name = "pbIcon";
            this.pbIcon.Size = new System.Drawing.Size(30, 30);
            this.pbIcon.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            // 
            // MenuItem
            // 
            this.Controls.Add(this.pnlContainer);
            this.Controls.Add(this.pnlTop);
            this.Name = "MenuItem";
            this.Size = new System.Drawing.Size(260, 36);
            foreach (System.Windows.Forms.Control header in new System.Windows.Forms.Control[] { this.pnlTop, this.lblCaption, this.pbIcon })
            {
                header.Click += new EventHandler(this.Header_Click);
                header.MouseEnter += new EventHandler(this.Header_MouseEnter);
                header.MouseLeave += new EventHandler(this.Header_MouseLeave);
                header.MouseDown += new MouseEventHandler(this.Header_MouseDown);
            }
            this.pnlTop.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pbIcon)).EndInit();
            this.ResumeLayout(false);
        }
    }

    /// <summary>
    /// A sub-item of a menu item: an icon and a caption that raises ButtonClicked when clicked.
    /// The chosen sub-item shows its caption bold, in ActiveColor.
    /// </summary>
    public class SubMenuItem : Wormhole.Manager.Common.Controls.LannotoButtonBase
    {
        private bool active = false;
        private Color activeColor = Color.SteelBlue;

        /// <summary>
        /// Builds the sub-item with the menu's colours.
        /// </summary>
        public SubMenuItem()
        {
            CaptionColor = Color.DimGray;
            DownColor = Color.Orange;
            HighlightedColor = Color.Orange;
            Cursor = System.Windows.Forms.Cursors.Hand;
            Size = new Size(260, 28);
        }

        /// <summary>The sub-item is the chosen one.</summary>
        public bool Active
        {
            get { return active; }
            set
            {
                active = value;
                Font = new Font(Font, active ? FontStyle.Bold : FontStyle.Regular);
                Invalidate();
            }
        }

        /// <summary>Caption colour of the chosen sub-item.</summary>
        public Color ActiveColor
        {
            get { return activeColor; }
            set { activeColor = value; Invalidate(); }
        }

        protected override Color RestColor
        {
            get { return active ? activeColor : CaptionColor; }
        }
    }
}
