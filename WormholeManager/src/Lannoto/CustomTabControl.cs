using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Lannoto.Controls
{
    /// <summary>
    /// How a CustomTabControl draws its tabs.
    /// </summary>
    public enum TabStyle
    {
        None,
        Default,
        Rounded
    }

    /// <summary>
    /// Colours and shape of the tabs of a CustomTabControl.
    /// </summary>
    public class TabStyleProvider
    {
        /// <summary>Border of a tab at rest.</summary>
        public Color BorderColor = SystemColors.ControlDark;
        /// <summary>Border of a tab under the mouse.</summary>
        public Color BorderColorHot = SystemColors.ControlDark;
        /// <summary>Border of the selected tab.</summary>
        public Color BorderColorSelected = SystemColors.ControlDark;
        /// <summary>Colour of a tab's close mark.</summary>
        public Color CloserColor = Color.DarkGray;
        /// <summary>Text of a tab at rest.</summary>
        public Color TextColor = SystemColors.ControlText;
        /// <summary>Text of a disabled tab.</summary>
        public Color TextColorDisabled = SystemColors.ControlDark;
        /// <summary>Text of the selected tab.</summary>
        public Color TextColorSelected = SystemColors.ControlText;
        /// <summary>Marks the focused tab.</summary>
        public bool FocusTrack;
        /// <summary>Highlights the tab under the mouse.</summary>
        public bool HotTrack;
        /// <summary>Shows a close mark on the tabs.</summary>
        public bool ShowTabCloser;
        /// <summary>Where a tab's image sits.</summary>
        public ContentAlignment ImageAlign = ContentAlignment.MiddleLeft;
        /// <summary>Opacity of the tabs, 0 to 1.</summary>
        public float Opacity = 1F;
        /// <summary>Pixels by which tabs overlap.</summary>
        public int Overlap;
        /// <summary>Corner radius of rounded tabs.</summary>
        public int Radius = 10;
        /// <summary>Space around a tab's text.</summary>
        public Point Padding = new Point(6, 3);
    }

    /// <summary>
    /// A tab control that draws its tab headers itself, with rounded top corners in the Rounded
    /// style, using the colours of its DisplayStyleProvider.
    /// </summary>
    public class CustomTabControl : TabControl
    {
        private TabStyle displayStyle = TabStyle.Default;
        private TabStyleProvider displayStyleProvider = new TabStyleProvider();

        /// <summary>
        /// Draws the headers itself.
        /// </summary>
        public CustomTabControl()
        {
            DrawMode = TabDrawMode.OwnerDrawFixed;
        }

        /// <summary>The drawing style; None leaves the headers to the system.</summary>
        public TabStyle DisplayStyle
        {
            get { return displayStyle; }
            set
            {
                displayStyle = value;
                DrawMode = value == TabStyle.None ? TabDrawMode.Normal : TabDrawMode.OwnerDrawFixed;
                Invalidate();
            }
        }

        /// <summary>The colours and shape used for the headers.</summary>
        public TabStyleProvider DisplayStyleProvider
        {
            get { return displayStyleProvider; }
        }

        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            base.OnDrawItem(e);
            TabStyleProvider style = displayStyleProvider;
            bool selected = e.Index == SelectedIndex;
            Rectangle r = GetTabRect(e.Index);
            r.Inflate(-1, 0);
            using (GraphicsPath path = new GraphicsPath())
            {
                int radius = displayStyle == TabStyle.Rounded ? System.Math.Max(1, System.Math.Min(style.Radius, r.Height / 2)) : 1;
                path.AddArc(r.Left, r.Top, radius * 2, radius * 2, 180, 90);
                path.AddArc(r.Right - radius * 2, r.Top, radius * 2, radius * 2, 270, 90);
                path.AddLine(r.Right, r.Bottom, r.Left, r.Bottom);
                path.CloseFigure();
                e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
                using (Brush fill = new SolidBrush(selected ? Color.White : Color.FromArgb(235, 238, 242)))
                using (Pen border = new Pen(selected ? style.BorderColorSelected : style.BorderColor))
                {
                    e.Graphics.FillPath(fill, path);
                    e.Graphics.DrawPath(border, path);
                }
            }
            Color text = !Enabled ? style.TextColorDisabled : selected ? style.TextColorSelected : style.TextColor;
            TextRenderer.DrawText(e.Graphics, TabPages[e.Index].Text, Font, r, text, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
        }
    }
}
