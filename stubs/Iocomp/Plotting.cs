// Stand-in for the Iocomp plotting component (Iocomp.Instrumentation.Plotting): a plain Windows Forms control that
// draws axes, traces, annotations, labels and legends with GDI+, follows new data on tracking axes, lets the user
// drag annotations, click data points and zoom with a box, and raises the matching events.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using Iocomp.Classes;
using Iocomp.Types;

namespace Iocomp.Instrumentation.Plotting
{
    /// <summary>
    /// Style is only stored: this stub's Plot never reads it and draws no control border from it.
    /// In Iocomp the control's border is drawn in this style.
    /// </summary>
    public class PlotBorder
    {
        public BorderStyleControl Style { get; set; }
    }

    /// <summary>
    /// Switches the mouse mode of the plot's data view.
    /// </summary>
    public class PlotToolBarAdapter
    {
        private readonly Plot plot;

        internal PlotToolBarAdapter(Plot plot)
        {
            this.plot = plot;
        }

        public void DoButtonClickZoomBox()
        {
            plot.SetMouseMode(PlotDataViewMouseMode.ZoomBox);
        }

        public void DoButtonClickSelect()
        {
            plot.SetMouseMode(PlotDataViewMouseMode.Select);
        }
    }

    /// <summary>
    /// Tool bar whose buttons with a built-in command act on its plot.
    /// </summary>
    public class PlotToolBarStandard : ToolBar
    {
        public Plot Plot { get; set; }

        /// <summary>
        /// As on PlotToolBarButton, LoadingBegin and LoadingEnd are empty here, so the tool bar
        /// does nothing between them. In Iocomp they bracket the loading of its properties.
        /// </summary>
        public void LoadingBegin()
        {
        }

        public void LoadingEnd()
        {
        }

        protected override void OnButtonClick(ToolBarButtonClickEventArgs e)
        {
            PlotToolBarButton button = e.Button as PlotToolBarButton;
            if (Plot != null && button != null)
            {
                switch (button.Command)
                {
                    case PlotToolBarCommandStyle.ZoomToFitHorizontal:
                        Plot.ZoomToFit(true, false);
                        break;
                    case PlotToolBarCommandStyle.ZoomToFitVertical:
                        Plot.ZoomToFit(false, true);
                        break;
                    case PlotToolBarCommandStyle.Fit:
                        Plot.ZoomToFit(true, true);
                        break;
                    case PlotToolBarCommandStyle.MagnifyX:
                        Plot.Magnify(true, false);
                        break;
                    case PlotToolBarCommandStyle.MagnifyY:
                        Plot.Magnify(false, true);
                        break;
                    case PlotToolBarCommandStyle.Save:
                        Plot.SaveImage();
                        break;
                }
            }
            base.OnButtonClick(e);
        }
    }

    /// <summary>
    /// The plot control.
    /// </summary>
    public class Plot : Control
    {
        private const int Grip = 4;
        private readonly Timer updateTimer = new Timer();
        private volatile bool dataChanged;
        private int updateLevel;
        private double updateFrameRate = 5;
        private Rectangle dataRect;
        private PlotAnnotationBase dragged;
        private bool resizing;
        private PlotObject focused;
        private Point lastMouse;
        private Point? zoomStart;

        public Plot()
        {
            DoubleBuffered = true;
            BackColor = Color.White;
            XAxes = new PlotObjectCollection<PlotXAxis>(this);
            YAxes = new PlotObjectCollection<PlotYAxis>(this);
            Channels = new PlotObjectCollection<PlotChannelTrace>(this);
            Annotations = new PlotObjectCollection<PlotAnnotationBase>(this);
            DataViews = new PlotObjectCollection<PlotDataView>(this);
            DataCursors = new PlotObjectCollection<PlotDataCursorXY>(this);
            Labels = new PlotObjectCollection<PlotLabelBasic>(this);
            Legends = new PlotObjectCollection<PlotLegendBase>(this);
            ToolBarAdapter = new PlotToolBarAdapter(this);
            updateTimer.Interval = 200;
            updateTimer.Tick += (sender, e) => { if (dataChanged && updateLevel == 0) { RefreshData(); } };
            updateTimer.Start();
        }

        public PlotObjectCollection<PlotXAxis> XAxes { get; private set; }

        public PlotObjectCollection<PlotYAxis> YAxes { get; private set; }

        public PlotObjectCollection<PlotChannelTrace> Channels { get; private set; }

        public PlotObjectCollection<PlotAnnotationBase> Annotations { get; private set; }

        public PlotObjectCollection<PlotDataView> DataViews { get; private set; }

        public PlotObjectCollection<PlotDataCursorXY> DataCursors { get; private set; }

        public PlotObjectCollection<PlotLabelBasic> Labels { get; private set; }

        public PlotObjectCollection<PlotLegendBase> Legends { get; private set; }

        public PlotToolBarAdapter ToolBarAdapter { get; private set; }

        public PlotBorder Border { get; } = new PlotBorder();

        public Color DefaultGridLineColor { get; set; } = Color.LightGray;

        /// <summary>
        /// Repaints per second while data arrive.
        /// </summary>
        public double UpdateFrameRate
        {
            get { return updateFrameRate; }
            set
            {
                updateFrameRate = value;
                updateTimer.Interval = Math.Max(10, (int)(1000 / Math.Max(0.1, value)));
            }
        }

        public void BeginUpdate()
        {
            updateLevel++;
        }

        public void EndUpdate()
        {
            updateLevel = Math.Max(0, updateLevel - 1);
            if (updateLevel == 0)
            {
                RefreshData();
            }
        }

        public void ClearAllData()
        {
            foreach (PlotChannelTrace channel in Channels)
            {
                channel.Clear();
            }
        }

        internal void DataChanged()
        {
            dataChanged = true;
        }

        /// <summary>
        /// Lets the tracking axes follow the data and repaints.
        /// </summary>
        private void RefreshData()
        {
            dataChanged = false;
            foreach (PlotAxis axis in XAxes.Cast<PlotAxis>().Concat(YAxes))
            {
                if (axis.Tracking.Enabled)
                {
                    Track(axis);
                }
            }
            Invalidate();
        }

        private List<PlotChannelTrace> ChannelsOf(PlotAxis axis)
        {
            bool isX = axis is PlotXAxis;
            return Channels.Where(c => c.Visible && c.Count > 0 && AxisOf(c, isX) == axis).ToList();
        }

        private PlotAxis AxisOf(PlotChannelBase channel, bool isX)
        {
            return isX ? (PlotAxis)Find(XAxes, channel.XAxisName) : Find(YAxes, channel.YAxisName);
        }

        private static T Find<T>(PlotObjectCollection<T> axes, string name) where T : PlotObject
        {
            List<T> list = axes.ToList();
            return list.FirstOrDefault(a => !string.IsNullOrEmpty(name) && a.Name == name) ?? list.FirstOrDefault();
        }

        private void Track(PlotAxis axis)
        {
            List<PlotChannelTrace> channels = ChannelsOf(axis);
            if (channels.Count == 0)
            {
                return;
            }
            bool isX = axis is PlotXAxis;
            double low = channels.Min(c => isX ? c.XMin : c.YMin);
            double high = channels.Max(c => isX ? c.XMax : c.YMax);
            if (isX && (axis.Tracking.Style & PlotTrackingStyle.ScrollSmooth) != 0)
            {
                if (high > axis.Max)
                {
                    axis.Min = high - axis.Span;
                }
            }
            else if (high > low)
            {
                axis.Min = low;
                axis.Span = high - low;
            }
            Limit(axis);
        }

        private static void Limit(PlotAxis axis)
        {
            if (axis.ScaleRange.LimitMinLowerEnabled && axis.Min < axis.ScaleRange.LimitMinLowerValue)
            {
                axis.Min = axis.ScaleRange.LimitMinLowerValue;
            }
            if (axis.ScaleRange.LimitMaxUpperEnabled && axis.Max > axis.ScaleRange.LimitMaxUpperValue)
            {
                axis.Span = axis.ScaleRange.LimitMaxUpperValue - axis.Min;
            }
        }

        internal void ZoomToFit(bool x, bool y)
        {
            foreach (PlotAxis axis in (x ? XAxes.Cast<PlotAxis>() : new PlotAxis[0]).Concat(y ? YAxes.Cast<PlotAxis>() : new PlotAxis[0]))
            {
                List<PlotChannelTrace> channels = ChannelsOf(axis);
                if (channels.Count > 0)
                {
                    bool isX = axis is PlotXAxis;
                    double low = channels.Min(c => isX ? c.XMin : c.YMin);
                    double high = channels.Max(c => isX ? c.XMax : c.YMax);
                    if (high > low)
                    {
                        axis.Min = low;
                        axis.Span = high - low;
                    }
                }
            }
            Invalidate();
        }

        internal void Magnify(bool x, bool y)
        {
            foreach (PlotAxis axis in (x ? XAxes.Cast<PlotAxis>() : new PlotAxis[0]).Concat(y ? YAxes.Cast<PlotAxis>() : new PlotAxis[0]))
            {
                axis.Min += axis.Span / 4;
                axis.Span /= 2;
            }
        }

        internal void SaveImage()
        {
            using (SaveFileDialog dialog = new SaveFileDialog { Filter = "PNG|*.png" })
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    using (Bitmap bitmap = new Bitmap(Math.Max(1, Width), Math.Max(1, Height)))
                    {
                        DrawToBitmap(bitmap, new Rectangle(0, 0, bitmap.Width, bitmap.Height));
                        bitmap.Save(dialog.FileName, System.Drawing.Imaging.ImageFormat.Png);
                    }
                }
            }
        }

        internal void SetMouseMode(PlotDataViewMouseMode mode)
        {
            foreach (PlotDataView view in DataViews)
            {
                view.MouseMode = mode;
            }
        }

        #region layout and coordinates

        private void Layout()
        {
            bool title = Labels.Any(l => l.Visible && !string.IsNullOrEmpty(l.Text));
            bool rightAxis = YAxes.Any(a => a.Visible && a.DockSide == AlignmentQuadSide.Right);
            int left = 55, right = rightAxis ? 55 : 10, top = title ? 22 : 8, bottom = 30;
            dataRect = new Rectangle(left, top, Math.Max(1, Width - left - right), Math.Max(1, Height - top - bottom));
            foreach (PlotXAxis axis in XAxes)
            {
                axis.PixelStart = dataRect.Left;
                axis.PixelLength = dataRect.Width;
            }
            foreach (PlotYAxis axis in YAxes)
            {
                axis.PixelStart = dataRect.Top;
                axis.PixelLength = dataRect.Height;
            }
        }

        private PlotAxis XAxisFor(PlotAnnotationBase a) => Find(XAxes, a.XAxisName);

        private PlotAxis YAxisFor(PlotAnnotationBase a) => Find(YAxes, a.YAxisName);

        /// <summary>
        /// Pixel of a position in the given unit system, along X or Y.
        /// </summary>
        private float ToPixel(double value, PlotUnitType unit, PlotAxis axis, bool isX)
        {
            int start = isX ? dataRect.Left : dataRect.Top;
            int length = isX ? dataRect.Width : dataRect.Height;
            switch (unit)
            {
                case PlotUnitType.Percent:
                case PlotUnitType.DataView:
                case PlotUnitType.Normalized:
                case PlotUnitType.RELATIVE:
                    return (float)(isX ? start + value * length : start + (1 - value) * length);
                case PlotUnitType.pixel:
                case PlotUnitType.iocPlotUnitTypeAbsoluteLeft:
                case PlotUnitType.iocPlotUnitTypeAbsoluteTop:
                    return (float)(start + value);
                default:
                    return axis != null ? axis.ValueToPixels(value) : start;
            }
        }

        /// <summary>
        /// Length in pixels of a size in the given unit system.
        /// </summary>
        private float ToPixelSpan(double size, PlotUnitType unit, PlotAxis axis, bool isX)
        {
            return Math.Abs(ToPixel(size, unit, axis, isX) - ToPixel(0, unit, axis, isX));
        }

        /// <summary>
        /// Value in the given unit system of a pixel move.
        /// </summary>
        private double FromPixelSpan(int pixels, PlotUnitType unit, PlotAxis axis, bool isX)
        {
            float perUnit = ToPixel(1, unit, axis, isX) - ToPixel(0, unit, axis, isX);
            return perUnit == 0 ? 0 : pixels / perUnit;
        }

        private RectangleF Bounds(PlotAnnotationBase a)
        {
            float x = ToPixel(a.X, a.UnitTypeX, XAxisFor(a), true);
            float y = ToPixel(a.Y, a.UnitTypeY, YAxisFor(a), false);
            float w = ToPixelSpan(a.Width, a.UnitTypeWidth, XAxisFor(a), true);
            float h = a.Height == 0 ? dataRect.Height : ToPixelSpan(a.Height, a.UnitTypeHeight, YAxisFor(a), false);
            if (a is PlotAnnotationRectangle)
            {
                return new RectangleF(x - w / 2, a.Height == 0 ? dataRect.Top : y - h / 2, w, h);
            }
            return new RectangleF(x, y, w, h);
        }

        private PointF[] LinePoints(PlotAnnotationLine line)
        {
            return new[]
            {
                new PointF(ToPixel(line.X + line.Point1X, line.UnitTypeX, XAxisFor(line), true), ToPixel(line.Y + line.Point1Y, line.UnitTypeY, YAxisFor(line), false)),
                new PointF(ToPixel(line.X + line.Point2X, line.UnitTypeX, XAxisFor(line), true), ToPixel(line.Y + line.Point2Y, line.UnitTypeY, YAxisFor(line), false))
            };
        }

        #endregion

        #region drawing

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Layout();
            Graphics g = e.Graphics;
            PlotDataView view = DataViews.FirstOrDefault();
            using (Brush background = new SolidBrush(view != null && view.FillInside.Brush.Visible ? view.FillInside.Brush.SolidColor : BackColor))
            {
                g.FillRectangle(background, dataRect);
            }
            DrawAxes(g);
            g.SetClip(dataRect);
            foreach (PlotChannelTrace channel in Channels.Where(c => c.Visible))
            {
                DrawChannel(g, channel);
            }
            foreach (PlotAnnotationBase annotation in Annotations.Where(a => a.Visible))
            {
                DrawAnnotation(g, annotation);
            }
            if (zoomStart.HasValue)
            {
                g.DrawRectangle(Pens.Gray, Rectangle.FromLTRB(Math.Min(zoomStart.Value.X, lastMouse.X), Math.Min(zoomStart.Value.Y, lastMouse.Y), Math.Max(zoomStart.Value.X, lastMouse.X), Math.Max(zoomStart.Value.Y, lastMouse.Y)));
            }
            g.ResetClip();
            g.DrawRectangle(Pens.Gray, dataRect);
            DrawLabelsAndLegend(g);
        }

        private void DrawAxes(Graphics g)
        {
            using (Pen grid = new Pen(DefaultGridLineColor))
            {
                foreach (PlotXAxis axis in XAxes.Where(a => a.Visible))
                {
                    for (int i = 0; i <= 5; i++)
                    {
                        double value = axis.PercentToValue(i * 0.2);
                        float x = axis.ValueToPixels(value);
                        g.DrawLine(grid, x, dataRect.Top, x, dataRect.Bottom);
                        DrawText(g, axis.TextFormatting.Format(value), axis.Color, x, dataRect.Bottom + 2, StringAlignment.Center, StringAlignment.Near);
                    }
                    if (axis.Title.Visible)
                    {
                        DrawText(g, axis.Title.Text != "" ? axis.Title.Text : axis.TitleText, axis.Color, dataRect.Right, dataRect.Bottom + 15, StringAlignment.Far, StringAlignment.Near);
                    }
                }
                foreach (PlotYAxis axis in YAxes.Where(a => a.Visible))
                {
                    bool right = axis.DockSide == AlignmentQuadSide.Right;
                    for (int i = 0; i <= 4; i++)
                    {
                        double value = axis.PercentToValue(i * 0.25);
                        float y = axis.ValueToPixels(value);
                        g.DrawLine(grid, dataRect.Left, y, dataRect.Right, y);
                        DrawText(g, axis.TextFormatting.Format(value), axis.Color, right ? dataRect.Right + 3 : dataRect.Left - 3, y, right ? StringAlignment.Near : StringAlignment.Far, StringAlignment.Center);
                    }
                }
            }
        }

        private void DrawText(Graphics g, string text, Color color, float x, float y, StringAlignment horizontal, StringAlignment vertical, Font font = null)
        {
            using (Brush brush = new SolidBrush(color))
            using (StringFormat format = new StringFormat { Alignment = horizontal, LineAlignment = vertical })
            {
                g.DrawString(text ?? "", font ?? Font, brush, x, y, format);
            }
        }

        private void DrawChannel(Graphics g, PlotChannelTrace channel)
        {
            PlotAxis xAxis = AxisOf(channel, true);
            PlotAxis yAxis = AxisOf(channel, false);
            if (xAxis == null || yAxis == null)
            {
                return;
            }
            double[] xs, ys;
            channel.GetPoints(out xs, out ys);
            using (Pen pen = new Pen(channel.Color))
            using (Brush brush = new SolidBrush(channel.Color))
            {
                PointF? previous = null;
                for (int i = 0; i < xs.Length; i++)
                {
                    if (double.IsNaN(ys[i]))
                    {
                        previous = null;
                        continue;
                    }
                    PointF point = new PointF(xAxis.ValueToPixels(xs[i]), yAxis.ValueToPixels(ys[i]));
                    if (channel.Trace.Visible && previous.HasValue)
                    {
                        g.DrawLine(pen, previous.Value, point);
                    }
                    if (channel.Markers.Visible)
                    {
                        if (channel.Markers.Style == PlotMarkerStyle.Square)
                        {
                            g.FillRectangle(brush, point.X - 3, point.Y - 3, 6, 6);
                        }
                        else
                        {
                            g.FillEllipse(brush, point.X - 3, point.Y - 3, 6, 6);
                        }
                    }
                    previous = point;
                }
            }
        }

        private void DrawAnnotation(Graphics g, PlotAnnotationBase annotation)
        {
            if (annotation is PlotAnnotationLine line)
            {
                using (Pen pen = new Pen(line.Pen.Color, (float)Math.Max(1, line.Pen.Thickness)))
                {
                    PointF[] points = LinePoints(line);
                    g.DrawLine(pen, points[0], points[1]);
                }
                return;
            }
            RectangleF bounds = Bounds(annotation);
            if (annotation is PlotAnnotationRectangle rectangle)
            {
                if (rectangle.Fill.Brush.Visible && rectangle.Fill.Brush.Style == PlotBrushStyle.Solid)
                {
                    using (Brush brush = new SolidBrush(Color.FromArgb(Math.Min(rectangle.Fill.Brush.SolidColor.A, (byte)96), rectangle.Fill.Brush.SolidColor)))
                    {
                        g.FillRectangle(brush, bounds);
                    }
                }
                using (Pen pen = new Pen(rectangle.Fill.Pen.Color, (float)Math.Max(1, rectangle.Fill.Pen.Thickness)))
                {
                    g.DrawRectangle(pen, bounds.X, bounds.Y, bounds.Width, bounds.Height);
                }
            }
            else if (annotation is PlotAnnotationText text)
            {
                DrawText(g, text.Text, text.ForeColor, bounds.X, bounds.Y, StringAlignment.Center, StringAlignment.Center, text.Font);
            }
            else if (annotation is PlotAnnotationImage image && image.Image != null)
            {
                g.DrawImage(image.Image, bounds.X, bounds.Y);
            }
        }

        private void DrawLabelsAndLegend(Graphics g)
        {
            PlotLabelBasic title = Labels.Where(l => l.Visible && !string.IsNullOrEmpty(l.Text)).OrderBy(l => l.DockOrder).FirstOrDefault();
            if (title != null)
            {
                DrawText(g, title.Text, title.ForeColor, dataRect.Left + dataRect.Width / 2f, 3, StringAlignment.Center, StringAlignment.Near, title.Font);
            }
            PlotLegendBase legend = Legends.FirstOrDefault(l => l.Visible);
            if (legend != null)
            {
                float y = dataRect.Top + 2;
                foreach (PlotChannelTrace channel in Channels.Where(c => c.Visible && c.VisibleInLegend))
                {
                    using (Brush brush = new SolidBrush(channel.Color))
                    {
                        g.FillRectangle(brush, dataRect.Right - 110, y + 4, 8, 8);
                    }
                    DrawText(g, channel.Name, legend.ForeColor, dataRect.Right - 98, y, StringAlignment.Near, StringAlignment.Near);
                    y += 16;
                }
            }
        }

        #endregion

        #region mouse and keyboard

        private PlotAnnotationBase HitAnnotation(Point p, out bool edge)
        {
            edge = false;
            foreach (PlotAnnotationBase annotation in Annotations.Reverse().Where(a => a.Visible && a.Enabled))
            {
                if (annotation is PlotAnnotationLine line)
                {
                    PointF[] points = LinePoints(line);
                    if (DistanceToSegment(p, points[0], points[1]) <= Grip)
                    {
                        return annotation;
                    }
                    continue;
                }
                RectangleF bounds = Bounds(annotation);
                if (annotation is PlotAnnotationRectangle && annotation.UserCanSize && Math.Abs(p.X - bounds.Right) <= Grip && p.Y >= bounds.Top && p.Y <= bounds.Bottom)
                {
                    edge = true;
                    return annotation;
                }
                if (RectangleF.Inflate(bounds, Grip, Grip).Contains(p))
                {
                    return annotation;
                }
            }
            return null;
        }

        private static double DistanceToSegment(PointF p, PointF a, PointF b)
        {
            double dx = b.X - a.X, dy = b.Y - a.Y;
            double t = dx == 0 && dy == 0 ? 0 : Math.Max(0, Math.Min(1, ((p.X - a.X) * dx + (p.Y - a.Y) * dy) / (dx * dx + dy * dy)));
            double x = a.X + t * dx - p.X, y = a.Y + t * dy - p.Y;
            return Math.Sqrt(x * x + y * y);
        }

        private bool HitDataPoint(Point p, MouseButtons button)
        {
            foreach (PlotChannelTrace channel in Channels.Where(c => c.Visible && c.Enabled))
            {
                PlotAxis xAxis = AxisOf(channel, true), yAxis = AxisOf(channel, false);
                double[] xs, ys;
                channel.GetPoints(out xs, out ys);
                for (int i = 0; i < xs.Length; i++)
                {
                    if (!double.IsNaN(ys[i]) && Math.Abs(xAxis.ValueToPixels(xs[i]) - p.X) <= Grip && Math.Abs(yAxis.ValueToPixels(ys[i]) - p.Y) <= Grip)
                    {
                        channel.RaiseDataPointClick(i, button);
                        return true;
                    }
                }
            }
            return false;
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            Focus();
            Layout();
            lastMouse = e.Location;
            bool edge;
            PlotAnnotationBase annotation = HitAnnotation(e.Location, out edge);
            PlotDataView view = DataViews.FirstOrDefault();
            if (annotation != null)
            {
                focused = annotation;
                annotation.RaiseMouseDown(e);
                if (e.Button == MouseButtons.Left && (annotation.UserCanMove || edge))
                {
                    dragged = annotation;
                    resizing = edge;
                }
            }
            else if (!HitDataPoint(e.Location, e.Button) && view != null && dataRect.Contains(e.Location))
            {
                focused = view;
                view.RaiseMouseDown(e);
                if (view.MouseMode == PlotDataViewMouseMode.ZoomBox && e.Button == MouseButtons.Left)
                {
                    zoomStart = e.Location;
                }
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            int dx = e.X - lastMouse.X, dy = e.Y - lastMouse.Y;
            lastMouse = e.Location;
            if (dragged != null)
            {
                PlotAxis xAxis = XAxisFor(dragged), yAxis = YAxisFor(dragged);
                double moveX = FromPixelSpan(dx, dragged.UnitTypeX, xAxis, true);
                if (resizing)
                {
                    dragged.Width += FromPixelSpan(dx, dragged.UnitTypeWidth, xAxis, true);
                    dragged.X += FromPixelSpan(dx, dragged.UnitTypeWidth, xAxis, true) / 2;
                }
                else if (dragged is PlotAnnotationLine line)
                {
                    // a vertical line (a cursor) moves along X, a horizontal one along Y
                    if (line.Point1X == line.Point2X)
                    {
                        line.X += moveX;
                    }
                    else if (line.Point1Y == line.Point2Y)
                    {
                        line.Y += FromPixelSpan(dy, line.UnitTypeY, yAxis, false);
                    }
                }
                else
                {
                    dragged.X += moveX;
                    dragged.Y += FromPixelSpan(dy, dragged.UnitTypeY, yAxis, false);
                }
                dragged.RaiseBoundsChanged();
                Invalidate();
            }
            else if (zoomStart.HasValue)
            {
                Invalidate();
            }
            DataViews.FirstOrDefault()?.RaiseMouseMove(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (zoomStart.HasValue)
            {
                Rectangle box = Rectangle.FromLTRB(Math.Min(zoomStart.Value.X, e.X), Math.Min(zoomStart.Value.Y, e.Y), Math.Max(zoomStart.Value.X, e.X), Math.Max(zoomStart.Value.Y, e.Y));
                zoomStart = null;
                if (box.Width > Grip && box.Height > Grip)
                {
                    foreach (PlotXAxis axis in XAxes)
                    {
                        double low = axis.PixelsToValue(box.Left);
                        axis.Span = axis.PixelsToValue(box.Right) - low;
                        axis.Min = low;
                    }
                    foreach (PlotYAxis axis in YAxes)
                    {
                        double low = axis.PixelsToValue(box.Bottom);
                        axis.Span = axis.PixelsToValue(box.Top) - low;
                        axis.Min = low;
                    }
                }
                Invalidate();
            }
            PlotObject target = (PlotObject)dragged ?? (focused as PlotDataView);
            dragged = null;
            resizing = false;
            target?.RaiseMouseUp(e);
            if (e.Y > dataRect.Bottom)
            {
                XAxes.FirstOrDefault()?.RaiseMouseUp(e);
            }
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            XAxes.FirstOrDefault()?.RaiseMouseWheel(e);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            focused?.RaiseKeyDown(e);
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            base.OnKeyUp(e);
            XAxes.FirstOrDefault()?.RaiseKeyUp(e);
        }

        protected override bool IsInputKey(Keys keyData)
        {
            return keyData == Keys.Left || keyData == Keys.Right || keyData == Keys.Up || keyData == Keys.Down || base.IsInputKey(keyData);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                updateTimer.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion
    }
}
