// Stand-in for the Iocomp plotting component (Iocomp.Classes): the plot objects 006 uses. The objects keep their
// values; Iocomp.Instrumentation.Plotting.Plot draws them and raises their events from the mouse and the keyboard.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Iocomp.Delegates;
using Iocomp.Instrumentation.Plotting;
using Iocomp.Types;

namespace Iocomp.Classes
{
    public class PropertyChangedEventArgs : EventArgs
    {
        public string Name { get; private set; }

        public PropertyChangedEventArgs(string name)
        {
            Name = name;
        }
    }

    public class BoundsEventArgs : EventArgs
    {
    }

    public class PlotChannelDataPointClickEventArgs : EventArgs
    {
        public MouseButtons Button { get; private set; }

        public PlotChannelBase Channel { get; private set; }

        public int Index { get; private set; }

        public PlotChannelDataPointClickEventArgs(PlotChannelBase channel, int index, MouseButtons button)
        {
            Channel = channel;
            Index = index;
            Button = button;
        }
    }

    /// <summary>
    /// Base of every plot object: visibility, interaction switches and the mouse and keyboard events.
    /// </summary>
    public class PlotObject
    {
        public string Name { get; set; } = "";

        public string TitleText { get; set; } = "";

        public bool Visible { get; set; } = true;

        public bool Enabled { get; set; } = true;

        public bool UserCanEdit { get; set; }

        public bool CanFocus { get; set; }

        public bool ContextMenuEnabled { get; set; }

        public event KeyEventHandler KeyDown;
        public event KeyEventHandler KeyUp;
        /// <summary>Left mouse button pressed on the object.</summary>
        public event MouseEventHandler MouseLeft;
        /// <summary>Right mouse button pressed on the object.</summary>
        public event MouseEventHandler MouseRight;
        public event MouseEventHandler MouseUp;
        public event MouseEventHandler MouseWheel;
        public event PropertyChangeEventHandler PropertyChanged;

        /// <summary>
        /// The plot the object belongs to.
        /// </summary>
        internal Plot Plot { get; set; }

        protected void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            Plot?.Invalidate();
        }

        internal void RaiseMouseDown(MouseEventArgs e)
        {
            (e.Button == MouseButtons.Right ? MouseRight : MouseLeft)?.Invoke(this, e);
        }

        internal void RaiseMouseUp(MouseEventArgs e) => MouseUp?.Invoke(this, e);

        internal void RaiseMouseWheel(MouseEventArgs e) => MouseWheel?.Invoke(this, e);

        internal void RaiseKeyDown(KeyEventArgs e) => KeyDown?.Invoke(this, e);

        internal void RaiseKeyUp(KeyEventArgs e) => KeyUp?.Invoke(this, e);
    }

    /// <summary>
    /// Objects of one kind in a plot, addressed by index.
    /// </summary>
    public class PlotObjectCollection<T> : IEnumerable<T> where T : PlotObject
    {
        private readonly List<T> items = new List<T>();
        private readonly Plot plot;

        internal PlotObjectCollection(Plot plot)
        {
            this.plot = plot;
        }

        public int Count
        {
            get { lock (items) { return items.Count; } }
        }

        public T this[int index]
        {
            get { lock (items) { return items[index]; } }
        }

        public int Add(T item)
        {
            lock (items)
            {
                item.Plot = plot;
                items.Add(item);
                plot.Invalidate();
                return items.Count - 1;
            }
        }

        public void Remove(T item)
        {
            lock (items)
            {
                items.Remove(item);
            }
            plot.Invalidate();
        }

        internal List<T> ToList()
        {
            lock (items)
            {
                return new List<T>(items);
            }
        }

        public IEnumerator<T> GetEnumerator() => ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class PlotPen
    {
        public Color Color { get; set; } = Color.Black;

        public double Thickness { get; set; } = 1;
    }

    public class PlotBrush
    {
        public Color SolidColor { get; set; } = Color.White;

        public PlotBrushStyle Style { get; set; } = PlotBrushStyle.Solid;

        public bool Visible { get; set; } = true;
    }

    public class PlotFill
    {
        public PlotBrush Brush { get; } = new PlotBrush();

        public PlotPen Pen { get; } = new PlotPen();
    }

    public class PlotHint
    {
        public PlotFill Fill { get; } = new PlotFill();
    }

    public class PlotMarkers
    {
        public PlotMarkerStyle Style { get; set; } = PlotMarkerStyle.Circle;

        public bool Visible { get; set; }
    }

    public class PlotTraceLine
    {
        public bool Visible { get; set; } = true;
    }

    public class PlotAxisTitle
    {
        public string Text { get; set; } = "";

        public bool Visible { get; set; } = true;
    }

    /// <summary>
    /// Whether and how an axis follows the data (see Plot: tracking is applied when data change).
    /// </summary>
    public class PlotAxisTracking
    {
        public bool Enabled { get; set; }

        public bool RestoreValuesOnResume { get; set; }

        public PlotTrackingStyle Style { get; set; } = PlotTrackingStyle.ScrollSmooth;
    }

    /// <summary>
    /// Limits the range an axis may take while it tracks the data or is zoomed.
    /// </summary>
    public class PlotScaleRange
    {
        public bool LimitMinLowerEnabled { get; set; }

        public double LimitMinLowerValue { get; set; }

        public bool LimitMaxUpperEnabled { get; set; }

        public double LimitMaxUpperValue { get; set; }

        public event PropertyChangeEventHandler PropertyChanged;

        internal void RaisePropertyChanged(object sender, string name)
        {
            PropertyChanged?.Invoke(sender, new PropertyChangedEventArgs(name));
        }
    }

    public class TextFormatDouble
    {
        public int Precision { get; set; } = 3;

        public PrecisionStyle PrecisionStyle { get; set; } = PrecisionStyle.SignificantDigits;

        public TextFormatDoubleStyle Style { get; set; }

        internal string Format(double value)
        {
            return PrecisionStyle == PrecisionStyle.Precision || PrecisionStyle == PrecisionStyle.Precise
                ? value.ToString("F" + Math.Max(0, Math.Min(15, Precision)))
                : value.ToString("G" + Math.Max(1, Math.Min(15, Precision)));
        }
    }

    public class ScaleGeneratorAuto
    {
        public double DesiredIncrement { get; set; }
    }

    public class ScaleDisplay
    {
        public ScaleGeneratorAuto GeneratorAuto { get; } = new ScaleGeneratorAuto();

        public TextFormatDouble TextFormatting { get; } = new TextFormatDouble();
    }

    /// <summary>
    /// An axis: its range (Min, Span) and the conversions between values, percent of the data view and pixels.
    /// </summary>
    public class PlotAxis : PlotObject
    {
        private double min;
        private double span = 10;

        public Color Color { get; set; } = Color.Black;

        public AlignmentQuadSide DockSide { get; set; }

        public ScaleDisplay ScaleDisplay { get; } = new ScaleDisplay();

        public PlotScaleRange ScaleRange { get; } = new PlotScaleRange();

        public ScaleType ScaleType { get; set; }

        public TextFormatDouble TextFormatting => ScaleDisplay.TextFormatting;

        public PlotAxisTitle Title { get; } = new PlotAxisTitle();

        public PlotAxisTracking Tracking { get; } = new PlotAxisTracking();

        public double Min
        {
            get { return min; }
            set
            {
                if (min != value)
                {
                    min = value;
                    ScaleRange.RaisePropertyChanged(this, "Min");
                    OnPropertyChanged("Min");
                }
            }
        }

        public double Span
        {
            get { return span; }
            set
            {
                if (span != value)
                {
                    span = value;
                    ScaleRange.RaisePropertyChanged(this, "Span");
                    OnPropertyChanged("Span");
                }
            }
        }

        public double Max => Min + Span;

        /// <summary>
        /// Pixel where the data view starts along this axis (left for X, top for Y), and its length in pixels.
        /// </summary>
        internal int PixelStart { get; set; }

        internal int PixelLength { get; set; } = 1;

        /// <summary>
        /// Pixel of the data-view edge along this axis.
        /// </summary>
        public int DataViewPixelsMin => PixelStart;

        internal virtual bool Vertical => false;

        private double Transform(double value) => ScaleType == ScaleType.Logarithmic ? Math.Log10(Math.Max(value, double.Epsilon)) : value;

        private double Untransform(double value) => ScaleType == ScaleType.Logarithmic ? Math.Pow(10, value) : value;

        public double ValueToPercent(double value)
        {
            double low = Transform(Min);
            double high = Transform(Max);
            return high == low ? 0 : (Transform(value) - low) / (high - low);
        }

        public double PercentToValue(double percent)
        {
            double low = Transform(Min);
            return Untransform(low + percent * (Transform(Max) - low));
        }

        /// <summary>
        /// Value at a pixel of the plot control.
        /// </summary>
        public double PixelsToValue(int pixels)
        {
            double fraction = (double)(pixels - PixelStart) / Math.Max(1, PixelLength);
            return PercentToValue(Vertical ? 1 - fraction : fraction);
        }

        /// <summary>
        /// Value span covered by a number of pixels.
        /// </summary>
        public double PixelSpanToValue(int pixels) => Span * pixels / Math.Max(1, PixelLength);

        public double GetMouseValue(MouseEventArgs e) => PixelsToValue(Vertical ? e.Y : e.X);

        internal float ValueToPixels(double value)
        {
            double fraction = ValueToPercent(value);
            return (float)(PixelStart + (Vertical ? 1 - fraction : fraction) * PixelLength);
        }
    }

    public class PlotXAxis : PlotAxis
    {
    }

    public class PlotYAxis : PlotAxis
    {
        internal override bool Vertical => true;
    }

    public class PlotChannelDataCollection
    {
        private readonly PlotChannelBase channel;

        internal PlotChannelDataCollection(PlotChannelBase channel)
        {
            this.channel = channel;
        }

        public double XMax => channel.XMax;
    }

    /// <summary>
    /// A channel of (x, y) points; a null point (y = NaN) breaks the line.
    /// </summary>
    public class PlotChannelBase : PlotObject
    {
        protected readonly List<double> xs = new List<double>();
        protected readonly List<double> ys = new List<double>();

        public Color Color { get; set; } = Color.Blue;

        public bool VisibleInLegend { get; set; } = true;

        public string YAxisName { get; set; } = "";

        public string XAxisName { get; set; } = "";

        public int Count
        {
            get { lock (xs) { return xs.Count; } }
        }

        public double XMin => Extreme(xs, true);

        public double XMax => Extreme(xs, false);

        public double YMin => Extreme(ys, true);

        public double YMax => Extreme(ys, false);

        private double Extreme(List<double> values, bool minimum)
        {
            lock (xs)
            {
                IEnumerable<double> valid = values.Where((v, i) => !double.IsNaN(ys[i]));
                return valid.Any() ? (minimum ? valid.Min() : valid.Max()) : 0;
            }
        }

        public void Clear()
        {
            lock (xs)
            {
                xs.Clear();
                ys.Clear();
            }
            Plot?.DataChanged();
        }

        /// <summary>
        /// A copy of the points, for drawing.
        /// </summary>
        internal void GetPoints(out double[] x, out double[] y)
        {
            lock (xs)
            {
                x = xs.ToArray();
                y = ys.ToArray();
            }
        }
    }

    public class PlotChannelTrace : PlotChannelBase
    {
        public PlotChannelTrace()
        {
            DataCollection = new PlotChannelDataCollection(this);
        }

        public PlotChannelDataCollection DataCollection { get; private set; }

        public bool DrawCustomDataPointAttributes { get; set; }

        public PlotMarkers Markers { get; } = new PlotMarkers();

        /// <summary>
        /// Maximum number of points kept; older points are dropped. 0 keeps all.
        /// </summary>
        public int RingBufferCount { get; set; }

        public PlotTraceLine Trace { get; } = new PlotTraceLine();

        public bool UserCanMoveDataPoints { get; set; }

        public event PlotChannelDataPointClickEventHandler DataPointClick;

        public int AddXY(double x, double y)
        {
            int index;
            lock (xs)
            {
                xs.Add(x);
                ys.Add(y);
                if (RingBufferCount > 0 && xs.Count > RingBufferCount)
                {
                    xs.RemoveRange(0, xs.Count - RingBufferCount);
                    ys.RemoveRange(0, ys.Count - RingBufferCount);
                }
                index = xs.Count - 1;
            }
            Plot?.DataChanged();
            return index;
        }

        public int AddNull(double x) => AddXY(x, double.NaN);

        public double GetX(int index)
        {
            lock (xs) { return xs[index]; }
        }

        public double GetY(int index)
        {
            lock (xs) { return ys[index]; }
        }

        public double XLast
        {
            get { lock (xs) { return xs.Count > 0 ? xs[xs.Count - 1] : 0; } }
        }

        internal void RaiseDataPointClick(int index, MouseButtons button)
        {
            DataPointClick?.Invoke(this, new PlotChannelDataPointClickEventArgs(this, index, button));
        }
    }

    /// <summary>
    /// An annotation placed at X/Y with Width/Height, each in the coordinate system its unit type names.
    /// </summary>
    public class PlotAnnotationBase : PlotObject
    {
        public double X { get; set; }

        public double Y { get; set; }

        public double Width { get; set; }

        public double Height { get; set; }

        public double Left => X - Width / 2;

        public double Right => X + Width / 2;

        public PlotUnitType UnitTypeX { get; set; }

        public PlotUnitType UnitTypeY { get; set; }

        public PlotUnitType UnitTypeWidth { get; set; }

        public PlotUnitType UnitTypeHeight { get; set; }

        public PlotUnitType UnitTypeAll
        {
            set { UnitTypeX = UnitTypeY = UnitTypeWidth = UnitTypeHeight = value; }
        }

        public PlotUnitType UnitTypeLocation
        {
            set { UnitTypeX = UnitTypeY = value; }
        }

        public PlotUnitType UnitTypeSize
        {
            set { UnitTypeWidth = UnitTypeHeight = value; }
        }

        public string XAxisName { get; set; } = "";

        public string YAxisName { get; set; } = "";

        public bool UserCanMove { get; set; }

        public bool UserCanSize { get; set; }

        public PlotClippingStyle ClippingStyle { get; set; }

        /// <summary>Raised while the user moves or resizes the annotation.</summary>
        public event BoundsChangeEventHandler BoundsChanged;

        internal void RaiseBoundsChanged() => BoundsChanged?.Invoke(this, new BoundsEventArgs());
    }

    public class PlotAnnotationImage : PlotAnnotationBase
    {
        public Image Image { get; set; }
    }

    public class PlotAnnotationLine : PlotAnnotationBase
    {
        public PlotPen Pen { get; } = new PlotPen();

        public double Point1X { get; set; }

        public double Point1Y { get; set; }

        public double Point2X { get; set; }

        public double Point2Y { get; set; }
    }

    public class PlotAnnotationRectangle : PlotAnnotationBase
    {
        public PlotFill Fill { get; } = new PlotFill();
    }

    public class PlotAnnotationText : PlotAnnotationBase
    {
        public bool FixedSize { get; set; }

        public Font Font { get; set; } = SystemFonts.DefaultFont;

        public Color ForeColor { get; set; } = Color.Black;

        public string Text { get; set; } = "";
    }

    /// <summary>
    /// The area in which the data are drawn, with its mouse events.
    /// </summary>
    public class PlotDataView : PlotObject
    {
        public PlotDataViewAxesControlStyle AxesControlMouseStyle { get; set; }

        public Cursor CursorSelectMode { get; set; } = Cursors.Arrow;

        public PlotFill FillInside { get; } = new PlotFill();

        public PlotDataViewMouseMode MouseMode { get; internal set; }

        public event MouseEventHandler MouseMove;

        internal void RaiseMouseMove(MouseEventArgs e) => MouseMove?.Invoke(this, e);
    }

    /// <summary>
    /// This stub keeps data cursors in Plot.DataCursors but never draws or moves them, so Hint.Fill
    /// has no visible effect. In Iocomp a data cursor is shown in the plot with its hint.
    /// </summary>
    public class PlotDataCursorXY : PlotObject
    {
        public PlotHint Hint { get; } = new PlotHint();
    }

    public class PlotLabelBasic : PlotObject
    {
        public int DockOrder { get; set; }

        public Font Font { get; set; } = SystemFonts.DefaultFont;

        public Color ForeColor { get; set; } = Color.Black;

        public double MarginOuter { get; set; }

        public string Text { get; set; } = "";
    }

    public class PlotLegendBase : PlotObject
    {
        public Color ForeColor { get; set; } = Color.Black;
    }

    public class PlotLegendBasic : PlotLegendBase
    {
    }

    public class PlotToolBarButton : ToolBarButton
    {
        public PlotToolBarCommandStyle Command { get; set; }

        /// <summary>
        /// LoadingBegin and LoadingEnd have empty bodies in this stub, so calls around setting the
        /// button's properties change nothing. In Iocomp they mark the start and end of loading an
        /// object's properties.
        /// </summary>
        public void LoadingBegin()
        {
        }

        public void LoadingEnd()
        {
        }
    }
}
