// Stand-in for the Steema TeeChart charting component, which can't be had: a TChart control that hands the drawing of
// its point series, axes ranges, legend, zoom and panning on to ZedGraph. The look settings the caller sets (gradients,
// shadows, walls, fonts) are kept as plain properties.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Windows.Forms;
using Steema.TeeChart.Drawing;
using Steema.TeeChart.Styles;
using ZedGraph;

namespace Steema.TeeChart
{
    public enum ThemeType { Default, Dark }

    public enum LegendStyles { Auto, Series, Values }

    public enum ZoomDirections { None, Horizontal, Vertical, Both }

    public enum ScrollModes { None, Horizontal, Vertical, Both }

    public class Gradient
    {
        public Color StartColor { get; set; }
        public Color MiddleColor { get; set; }
        public Color EndColor { get; set; }
        public float SigmaFocus { get; set; }
        public float SigmaScale { get; set; }
        public bool UseMiddle { get; set; }
        public bool Visible { get; set; }
    }

    public class ChartBrush
    {
        public Color Color { get; set; }
        public bool Visible { get; set; } = true;
        public Gradient Gradient { get; } = new Gradient();
    }

    public class ChartPen
    {
        public Color Color { get; set; }
        public bool Visible { get; set; } = true;
        public int Width { get; set; } = 1;
    }

    public class Shadow
    {
        public int Height { get; set; }
        public int Width { get; set; }
        public bool Visible { get; set; }
    }

    public class Aspect
    {
        public SmoothingMode SmoothingMode { get; set; }
        public TextRenderingHint TextRenderingHint { get; set; }
        public bool View3D { get; set; }
    }

    /// <summary>
    /// The chart title; its visibility is the ZedGraph pane's title.
    /// </summary>
    public class Title
    {
        private readonly GraphPane pane;

        internal Title(GraphPane pane)
        {
            this.pane = pane;
        }

        public bool Visible { get => pane.Title.IsVisible; set => pane.Title.IsVisible = value; }
        public ChartFont Font { get; set; } = new ChartFont(null, SystemFonts.DefaultFont);
        public ChartBrush Brush { get; } = new ChartBrush();
        public ChartPen Pen { get; } = new ChartPen();
        public Shadow Shadow { get; } = new Shadow();
    }

    public class Legend
    {
        public ChartBrush Brush { get; } = new ChartBrush();
        public ChartFont Font { get; set; } = new ChartFont(null, SystemFonts.DefaultFont);
        public LegendStyles LegendStyle { get; set; }
        public ChartPen Pen { get; } = new ChartPen();
        public Shadow Shadow { get; } = new Shadow();
    }

    public class TeePanel
    {
        public ChartBrush Brush { get; } = new ChartBrush();
        public double MarginBottom { get; set; }
        public double MarginLeft { get; set; }
        public double MarginRight { get; set; }
        public double MarginTop { get; set; }
        public Shadow Shadow { get; } = new Shadow();
        public bool Transparent { get; set; }
    }

    public class Wall
    {
        public ChartBrush Brush { get; } = new ChartBrush();
        public ChartPen Pen { get; } = new ChartPen();
        public bool Transparent { get; set; }
        public bool Visible { get; set; } = true;
        public Color Color { get; set; }
    }

    public class Walls
    {
        public Wall Back { get; } = new Wall();
        public Wall Bottom { get; } = new Wall();
        public Wall Left { get; } = new Wall();
        public Wall Right { get; } = new Wall();
    }

    /// <summary>
    /// The chart's parts as a whole.
    /// </summary>
    public class Chart
    {
        public Walls Walls { get; } = new Walls();
    }

    public class AxisLabels
    {
        private readonly ZedGraph.Axis axis;

        internal AxisLabels(ZedGraph.Axis axis)
        {
            this.axis = axis;
        }

        public ChartFont Font { get; set; } = new ChartFont(null, SystemFonts.DefaultFont);
        public string ValueFormat { get; set; } = "";
        /// <summary>
        /// Here the Right, Top, Depth and DepthTop axes have no ZedGraph axis, so their label
        /// visibility always reads true and setting it is ignored; in TeeChart each axis keeps the
        /// label visibility it is given.
        /// </summary>
        public bool Visible { get => axis == null || axis.Scale.IsVisible; set { if (axis != null) axis.Scale.IsVisible = value; } }
    }

    public class AxisTitle
    {
        public ChartFont Font { get; set; } = new ChartFont(null, SystemFonts.DefaultFont);
    }

    public class AxisGrid
    {
        public Color Color { get; set; }
        public DashStyle Style { get; set; }
        public bool Visible { get; set; }
    }

    public class AxisTicks
    {
        public int Length { get; set; }
        public Color Color { get; set; }
        public bool Visible { get; set; }
    }

    /// <summary>
    /// An axis; bottom and left are the ZedGraph X and Y axes, the others only keep their settings.
    /// </summary>
    public class Axis
    {
        private readonly ZedGraph.Axis axis;
        private readonly TChart owner;
        private double minimum;
        private double maximum;

        internal Axis(TChart owner, ZedGraph.Axis axis)
        {
            this.owner = owner;
            this.axis = axis;
            Labels = new AxisLabels(axis);
        }

        public bool Automatic { get; set; }
        public bool AutomaticMaximum { get; set; }
        public bool AutomaticMinimum { get; set; }
        public ChartPen AxisPen { get; } = new ChartPen();
        public AxisGrid Grid { get; } = new AxisGrid();
        public AxisLabels Labels { get; }
        public AxisTitle Title { get; } = new AxisTitle();
        public AxisTicks Ticks { get; } = new AxisTicks();
        public AxisTicks TicksInner { get; } = new AxisTicks();
        public AxisTicks MinorTicks { get; } = new AxisTicks();

        public double Minimum
        {
            get => minimum;
            set => SetMinMax(value, maximum);
        }

        public double Maximum
        {
            get => maximum;
            set => SetMinMax(minimum, value);
        }

        /// <summary>
        /// Fixes the range of the axis.
        /// </summary>
        public void SetMinMax(double min, double max)
        {
            minimum = min;
            maximum = max;
            if (axis == null)
                return;
            axis.Scale.MinAuto = false;
            axis.Scale.MaxAuto = false;
            axis.Scale.Min = min;
            axis.Scale.Max = max;
            owner.Redraw();
        }
    }

    public class Axes
    {
        internal Axes(TChart owner, GraphPane pane)
        {
            Bottom = new Axis(owner, pane.XAxis);
            Left = new Axis(owner, pane.YAxis);
            Right = new Axis(owner, null);
            Top = new Axis(owner, null);
            Depth = new Axis(owner, null);
            DepthTop = new Axis(owner, null);
        }

        public bool Automatic { get; set; }
        public Axis Bottom { get; }
        public Axis Left { get; }
        public Axis Right { get; }
        public Axis Top { get; }
        public Axis Depth { get; }
        public Axis DepthTop { get; }
    }

    /// <summary>
    /// Zoom with the mouse box; Undo shows the whole range again.
    /// </summary>
    public class Zoom
    {
        private readonly ZedGraphControl control;

        internal Zoom(ZedGraphControl control)
        {
            this.control = control;
        }

        /// <summary>
        /// The direction can only be set here; in TeeChart it can also be read back.
        /// </summary>
        public ZoomDirections Direction
        {
            set
            {
                control.IsEnableHZoom = value == ZoomDirections.Horizontal || value == ZoomDirections.Both;
                control.IsEnableVZoom = value == ZoomDirections.Vertical || value == ZoomDirections.Both;
            }
        }

        public void Undo()
        {
            control.ZoomOutAll(control.GraphPane);
            control.Invalidate();
        }
    }

    /// <summary>
    /// Panning with a mouse button.
    /// </summary>
    public class Scroll
    {
        private readonly ZedGraphControl control;

        internal Scroll(ZedGraphControl control)
        {
            this.control = control;
            control.PanModifierKeys = Keys.None;
        }

        public ScrollModes Allow
        {
            set
            {
                control.IsEnableHPan = value == ScrollModes.Horizontal || value == ScrollModes.Both;
                control.IsEnableVPan = value == ScrollModes.Vertical || value == ScrollModes.Both;
            }
        }

        public MouseButtons MouseButton
        {
            set { control.PanButtons = value; }
        }
    }

    /// <summary>
    /// The series of the chart; each is drawn as a ZedGraph curve.
    /// </summary>
    public class SeriesCollection
    {
        private readonly TChart owner;

        internal SeriesCollection(TChart owner)
        {
            this.owner = owner;
        }

        public void Add(Series series)
        {
            series.Attach(owner);
            owner.Redraw();
        }

        public void Remove(Series series)
        {
            series.Detach();
            owner.Redraw();
        }
    }

    /// <summary>
    /// The chart control.
    /// </summary>
    public class TChart : UserControl
    {
        private readonly ZedGraphControl graph = new ZedGraphControl { Dock = DockStyle.Fill };

        public TChart()
        {
            Controls.Add(graph);
            graph.GraphPane.Title.Text = "";
            graph.GraphPane.XAxis.Title.Text = "";
            graph.GraphPane.YAxis.Title.Text = "";
            Axes = new Axes(this, graph.GraphPane);
            Header = new Title(graph.GraphPane);
            Zoom = new Zoom(graph);
            Panning = new Scroll(graph);
            Series = new SeriesCollection(this);
        }

        internal GraphPane Pane => graph.GraphPane;

        public Aspect Aspect { get; } = new Aspect();
        public Axes Axes { get; }
        public ThemeType CurrentTheme { get; set; }
        public Title Header { get; }
        public Legend Legend { get; } = new Legend();
        public TeePanel Panel { get; } = new TeePanel();
        public Chart Chart { get; } = new Chart();
        public Walls Walls => Chart.Walls;
        public Zoom Zoom { get; }
        public Scroll Panning { get; }
        public SeriesCollection Series { get; }

        internal void Redraw()
        {
            graph.AxisChange();
            graph.Invalidate();
        }
    }
}

namespace Steema.TeeChart.Drawing
{
    public class ChartFont
    {
        public ChartFont(Chart chart, Font font)
        {
            Name = font.Name;
        }

        public string Name { get; set; }
        public ChartBrush Brush { get; } = new ChartBrush();
    }
}

namespace Steema.TeeChart.Styles
{
    public enum PointerStyles { Rectangle, Circle, Triangle }

    public enum TreatNullsStyle { Skip, Ignore }

    public enum ValueListOrder { None, Ascending, Descending }

    public class ValueList
    {
        public ValueListOrder Order { get; set; }
        public string DataMember { get; set; } = "";
    }

    public class SeriesPointer
    {
        public ChartBrush Brush { get; } = new ChartBrush();
        public bool Dark3D { get; set; }
        public bool Draw3D { get; set; }
        public PointerStyles Style { get; set; }
    }

    /// <summary>
    /// A series of the chart.
    /// </summary>
    public abstract class Series
    {
        internal abstract void Attach(TChart chart);

        internal abstract void Detach();
    }

    /// <summary>
    /// Points without lines, in the order of their X values; drawn as a ZedGraph curve of symbols.
    /// </summary>
    public class Points : Series
    {
        private readonly PointPairList points = new PointPairList();
        private TChart chart;
        private LineItem curve;

        public string Title { get; set; } = "";
        public Color Color { get; set; }
        public bool ColorEach { get; set; }
        public ChartPen LinePen { get; } = new ChartPen();
        public SeriesPointer Pointer { get; } = new SeriesPointer();
        public TreatNullsStyle TreatNulls { get; set; }
        public ValueList XValues { get; } = new ValueList();
        public ValueList YValues { get; } = new ValueList();

        /// <summary>
        /// This stub returns nothing; TeeChart's Add returns the index of the new point.
        /// </summary>
        public void Add(double x, double y)
        {
            lock (points)
            {
                points.Add(x, y);
                if (XValues.Order == ValueListOrder.Ascending && points.Count > 1 && points[points.Count - 2].X > x)
                    points.Sort();
            }
            chart?.Redraw();
        }

        public void Clear()
        {
            lock (points)
                points.Clear();
            chart?.Redraw();
        }

        internal override void Attach(TChart owner)
        {
            chart = owner;
            // Title, Color and Pointer.Style are read once, when the series is added to the chart,
            // so later changes are not drawn in this stub; TeeChart draws a series with its
            // current settings.
            SymbolType symbol = Pointer.Style == PointerStyles.Triangle ? SymbolType.Triangle : Pointer.Style == PointerStyles.Circle ? SymbolType.Circle : SymbolType.Square;
            curve = owner.Pane.AddCurve(Title, points, Color, symbol);
            // ColorEach and LinePen are ignored in this stub and points are never joined by lines,
            // while in TeeChart these settings change how the series is drawn.
            curve.Line.IsVisible = false;
            curve.Symbol.Fill = new Fill(Color);
        }

        internal override void Detach()
        {
            chart?.Pane.CurveList.Remove(curve);
            chart = null;
        }
    }
}
