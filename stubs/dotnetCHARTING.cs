// STAND-IN for the dotnetCHARTING WinForms chart (a commercial control that is not available here).
// It has only the members the manager's TrendKPI sets, and draws the first series itself with GDI+:
// bars, columns or a line, one point per element, labelled with the element names and the Y axis
// FormatString. Styling members are kept as plain values and are not drawn.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace dotnetCHARTING.WinForms
{
    public enum BoxCorner { Square, Cut }
    public enum LegendBoxPosition { Top }
    public enum Orientation { TopRight }
    public enum Scale { Normal, Stacked }
    public enum SeriesType { Bar, Column, Spline }
    public enum ShadingEffectMode { Five }
    public enum TimeInterval { Day }

    public class Line { public Color Color; public bool Visible; public int Length; public int Width; }
    public class Shadow { public bool Visible; }
    public class SmartLabel { public string Text; }
    public class SubValue { public Line Line = new Line(); public bool Visible; }
    public class TimeIntervalAdvanced { public DateTime Start; }
    public class AxisTick { public Line GridLine = new Line(); public Line Line = new Line(); }
    public class Label { public string Text; public Font Font; public Color Color; }
    public class LegendEntry { public Line DividerLine = new Line(); public string Name; public string Value; public int SortOrder; public bool Visible; }

    public class Background
    {
        public Color Color = Color.White;
        public int Transparency;
        public Background() { }
        /// <summary>
        /// This stub keeps only the first colour. The real library's two-colour Background paints a
        /// gradient toward the second colour, but here SecondColor is ignored and the fill is
        /// plain.
        /// </summary>
        public Background(Color Color, Color SecondColor) { this.Color = Color; }
    }

    public class Box { public Background Background = new Background(); public Line InteriorLine = new Line(); public Line Line = new Line(); public Label Label = new Label(); public bool Visible; }

    public class Annotation
    {
        public Background Background = new Background();
        public bool DynamicSize;
        public bool Visible;
        public Line InteriorLine = new Line();
        public Line Line = new Line();
        public Orientation Orientation;
        public Shadow Shadow = new Shadow();
        public Size Size;
    }

    public class Element
    {
        public Color Color = Color.Empty;
        public string Name = "";
        public DateTime XDateTime;
        public double YValue;
        public int Transparency;
        public SubValue DefaultSubValue = new SubValue();
        public LegendEntry LegendEntry = new LegendEntry();
        public Line Outline = new Line();
        public SmartLabel SmartLabel = new SmartLabel();
        public Element() { }
        public Element(string Name, DateTime XDateTime, double YValue)
        {
            this.Name = Name;
            this.XDateTime = XDateTime;
            this.YValue = YValue;
        }
    }

    public class ElementCollection : List<Element>
    {
        /// <summary>Adds an element and returns its index.</summary>
        public new int Add(Element Item)
        {
            base.Add(Item);
            return Count - 1;
        }
    }

    public class Series
    {
        public Element DefaultElement = new Element();
        public ElementCollection Elements = new ElementCollection();
        public string Name = "";
        public SeriesType Type;
    }

    public class SeriesCollection : List<Series>
    {
        internal Control Owner;
        /// <summary>Adds a series and redraws the chart.</summary>
        public new void Add(Series Item) { base.Add(Item); if (Owner != null) Owner.Invalidate(); }
        /// <summary>Removes all series and redraws the chart.</summary>
        public new void Clear() { base.Clear(); if (Owner != null) Owner.Invalidate(); }
    }

    public class Axis
    {
        public bool ClusterColumns;
        public Scale Scale;
        public string FormatString = "{0}";
        public AxisTick DefaultTick = new AxisTick();
        public AxisTick ZeroTick = new AxisTick();
        public TimeIntervalAdvanced TimeIntervalAdvanced = new TimeIntervalAdvanced();
        public TimeIntervalAdvanced MinorTimeIntervalAdvanced = new TimeIntervalAdvanced();
        public Line TickLabelSeparatorLine = new Line();
    }

    public class LegendBox
    {
        public Background Background = new Background();
        public BoxCorner CornerBottomRight;
        public LegendEntry DefaultEntry = new LegendEntry();
        public LegendEntry HeaderEntry = new LegendEntry();
        public Line InteriorLine = new Line();
        public Line Line = new Line();
        public int Padding;
        public LegendBoxPosition Position;
        public bool Visible;
    }

    public class ChartArea
    {
        public Background Background = new Background();
        public BoxCorner CornerTopLeft;
        public Element DefaultElement = new Element();
        public Line InteriorLine = new Line();
        public Line Line = new Line();
        public Label Label = new Label();
        public LegendBox LegendBox = new LegendBox();
        public DateTime StartDateOfYear;
        public Box TitleBox = new Box();
        public Axis XAxis = new Axis();
        public Axis YAxis = new Axis();
    }

    public class Chart : Control, System.ComponentModel.ISupportInitialize
    {
        public BorderStyle BorderStyle;
        public string Application;
        public string TempDirectory;
        public string Title;
        public Background Background = new Background();
        public Annotation Box;
        public ChartArea ChartArea = new ChartArea();
        public object DataGrid;
        public TimeInterval DateGrouping;
        public Element DefaultElement = new Element();
        public Series DefaultSeries = new Series();
        public int Depth;
        public LegendBox LegendBox = new LegendBox();
        public Label NoDataLabel = new Label();
        public Label ObjectChart;
        public SeriesCollection SeriesCollection = new SeriesCollection();
        public bool ShadingEffect;
        public bool Use3D;
        public ShadingEffectMode ShadingEffectMode;
        public Line SmartLabelLine = new Line();
        public DateTime StartDateOfYear;
        public Axis XAxis = new Axis();
        public Axis YAxis = new Axis();

        public Chart()
        {
            SeriesCollection.Owner = this;
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.UserPaint, true);
        }

        /// <summary>Part of the designer's initialisation; nothing to do.</summary>
        public void BeginInit()
        {
        }

        /// <summary>Part of the designer's initialisation; redraws the chart.</summary>
        public void EndInit()
        {
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.Clear(Background.Color);
            Font font = ChartArea.Label.Font ?? Font;
            Series s = SeriesCollection.Count > 0 ? SeriesCollection[0] : null;
            if (s == null || s.Elements.Count == 0)
            {
                TextRenderer.DrawText(g, NoDataLabel.Text ?? "", font, ClientRectangle, Color.Gray,
                    TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
                return;
            }

            double max = 0;
            foreach (Element el in s.Elements)
                max = Math.Max(max, el.YValue);
            if (max <= 0)
                max = 1;

            Rectangle area = new Rectangle(50, 10, Math.Max(1, Width - 60), Math.Max(1, Height - 35));
            using (Pen axisPen = new Pen(Color.Gray))
            {
                g.DrawLine(axisPen, area.Left, area.Top, area.Left, area.Bottom);
                g.DrawLine(axisPen, area.Left, area.Bottom, area.Right, area.Bottom);
            }
            TextRenderer.DrawText(g, String.Format(YAxis.FormatString ?? "{0}", Math.Round(max, 2)), font, new Point(2, area.Top), Color.DimGray);
            TextRenderer.DrawText(g, String.Format(YAxis.FormatString ?? "{0}", 0), font, new Point(2, area.Bottom - font.Height), Color.DimGray);

            Color color = s.DefaultElement.Color.IsEmpty ? Color.SteelBlue : s.DefaultElement.Color;
            int n = s.Elements.Count;
            float slot = (float)area.Width / n;
            PointF? last = null;
            using (Brush brush = new SolidBrush(color))
            using (Pen pen = new Pen(color, 2))
            {
                for (int i = 0; i < n; i++)
                {
                    Element el = s.Elements[i];
                    float h = (float)(el.YValue / max * area.Height);
                    float x = area.Left + i * slot;
                    // A Spline series in the real library is drawn as a smoothed curve. This stub
                    // joins the point centres with straight segments, each of width 2, so only the
                    // order and height of the points match.
                    if (s.Type == SeriesType.Spline)
                    {
                        PointF p = new PointF(x + slot / 2, area.Bottom - h);
                        if (last.HasValue)
                            g.DrawLine(pen, last.Value, p);
                        last = p;
                    }
                    else
                    {
                        g.FillRectangle(brush, x + slot * 0.15f, area.Bottom - h, slot * 0.7f, h);
                    }
                    if (n <= 15 || i % (n / 10 + 1) == 0)
                        TextRenderer.DrawText(g, el.Name, font, new Point((int)x, area.Bottom + 3), Color.DimGray);
                }
            }
        }
    }
}
