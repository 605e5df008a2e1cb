/*
 * Turns raw sample segments into points on Iocomp plot traces and keeps the plot axes in step with
 * a PropertyPlotRawData settings object. SetTick and SetSignal have to run before segments arrive.
 * SetTick fixes the sample spacing tick, the group size rate and the per-group spacing xz, and
 * SetSignal sets the y multiplier xy. Each NewRawDataSegment overload starts at the given time
 * stamp and either plots every sample or, when DownSampling is on and rate exceeds 1, reduces
 * groups of samples to min/max pairs or averages. Range changes, resets and data additions run
 * under the inherited update lock and cache the unit factors that every new point is multiplied
 * by.
 */
using System;
using Iocomp.Instrumentation.Plotting;
using Iocomp.Classes;
using Iocomp.Types;
using System.Diagnostics;

namespace CardioPlots.IOPlot
{
    /// <summary>
    /// Zeigt Rohdaten im plot an 
    /// </summary>
    public abstract class RawData : PanelIocomp
    {
        /// <summary>
        /// Settings source for colors, labels, axis limits, unit factors and range selections. The
        /// axis setters write into it first and then copy the scaled value to the plot.
        /// </summary>
        protected PropertyPlotRawData property;
        /// <summary>
        /// Arrow annotation marking a position on the x axis. It is created hidden and disabled in
        /// InitRawData and is moved through ProgressIndicatorX.
        /// </summary>
        protected PlotAnnotationImage progressIndicator;

        #region private fields
        /// <summary>
        /// xx is the running x position while a segment is plotted, advanced by tick per sample or
        /// by xz per averaged group. xy multiplies y values in the double and int overloads and
        /// stays zero until SetSignal sets it.
        /// </summary>
        long xx, xy;
        /// <summary>
        /// Sample spacing in x units before unit scaling, set by SetTick. The field is read by the
        /// MinMax and per-sample paths and by every recomputation of xz.
        /// </summary>
        protected long tick;
        /// <summary>
        /// tick multipliziert mit der angezeigten Downsamplingrate, entspricht dem Wertedelta im x-Plot zwischen zwei "Punkten"
        /// </summary>
        long xz;
        #endregion

        #region Properties

        #region AddChannelProperties
        /// <summary>
        /// Target point rate used by SetTick, where rate becomes the sample rate divided by this
        /// value, rounded down. Changing it takes effect only on the next SetTick call.
        /// </summary>
        private int downSampleRate = 5000;
        private bool downSampling;
        /// <summary>
        /// Downsampling, wird für die Darstellung bestimmt, wenn der Wert gt 1 ist werden jede "Rate" Werte zu 1 zusammengerechnet (Average)
        /// </summary>
        private int rate = 1;

        /// <summary>
        /// Downsampling Flag
        /// </summary>
        protected bool DownSampling
        {
            get
            {
                return downSampling;
            }
            set
            {
                downSampling = value;
            }
        }

        /// <summary>
        /// DownsamplingRate bezogen auf 5kHz = Anzahl Datenpunkt die auf einmal angezeigt werden sollen 
        /// </summary>
        protected int DownSampleRate
        {
            get
            {
                return downSampleRate;
            }
            set
            {
                downSampleRate = value;
            }
        }

        private enDownSamplingMode mode;

        /// <summary>
        /// Chooses the reduction NewRawDataSegment uses when DownSampling is set and rate is above
        /// 1. An unset field holds the enum's zero value, MinMax.
        /// </summary>
        protected enDownSamplingMode DownSamplingMode
        {
            get { return mode; }
            set { mode = value; }
        }
        #endregion AddChannelProperties

        #region XYAxis
        /// <summary>
        /// Minimum at x-axis
        /// </summary>
        public long XMin
        {
            get
            {
                return property.PlotAxisXMin;
            }
            set
            {
                // Stores the value in display units, then sets the axis in plot units. The cached
                // xAxisUnitFactor is not refreshed here, so new points keep the factor from the
                // last InitAppearance, XRange or ResetXYAxis.
                property.PlotAxisXMin = value;
                ((PlotAxis)plot.XAxes[xAxisID]).Min = ((long)property.PlotAxisXMin) * property.PlotAxisXUnitFactor;
            }
        }
        /// <summary>
        /// x-axis range
        /// </summary>
        public long XSpan
        {
            get
            {
                return property.PlotAxisXSpan;
            }
            set
            {
                property.PlotAxisXSpan = value;
                ((PlotAxis)plot.XAxes[xAxisID]).Span = ((long)property.PlotAxisXSpan) * property.PlotAxisXUnitFactor;
            }
        }
        /// <summary>
        /// Minimum vom y-axis
        /// </summary>
        public double YMin
        {
            get
            {
                return property.PlotAxisYMin;
            }
            set
            {
                property.PlotAxisYMin = value;
                ((PlotAxis)plot.YAxes[yAxisID]).Min = ((double)property.PlotAxisYMin * property.PlotAxisYUnitFactor);
            }
        }
        /// <summary>
        /// y-axis range
        /// </summary>
        public double YSpan
        {
            get
            {
                return property.PlotAxisYSpan;
            }
            set
            {
                property.PlotAxisYSpan = value;
                ((PlotAxis)plot.YAxes[yAxisID]).Span = ((double)property.PlotAxisYSpan * property.PlotAxisYUnitFactor);
            }
        }
        /// <summary>
        /// x-axis range by name
        /// </summary>
        public string XRange
        {
            set
            {
                // The Min, Span and unit factor read below come from property after the selection
                // is assigned, so they reflect whatever property derives from the new name.
                property.XSelection = value;
                lock (update)
                {
                    ((PlotAxis)plot.XAxes[xAxisID]).Min = ((long)property.PlotAxisXMin) * property.PlotAxisXUnitFactor;
                    ((PlotAxis)plot.XAxes[xAxisID]).Span = property.PlotAxisXSpan * property.PlotAxisXUnitFactor;
                    // Refreshing the cached factor makes points added after the switch use the new
                    // x unit. xz is recomputed from tick and rate, which this setter leaves
                    // unchanged.
                    xAxisUnitFactor = (double)property.PlotAxisXUnitFactor;
                    // ---
                    xz = tick * rate;
                }
            }
        }
        /// <summary>
        /// y-axis range by name
        /// </summary>
        public string YRange
        {
            set
            {
                // Same sequence as XRange but for the y axis, and it also copies the axis title
                // from property.
                property.YSelection = value;
                lock (update)
                {
                    ((PlotObject)plot.YAxes[yAxisID]).TitleText = property.PlotAxisYLabel;
                    ((PlotAxis)plot.YAxes[yAxisID]).Min = ((double)property.PlotAxisYMin) * property.PlotAxisYUnitFactor;
                    ((PlotAxis)plot.YAxes[yAxisID]).Span = ((double)property.PlotAxisYSpan) * property.PlotAxisYUnitFactor;
                    yAxisUnitFactor = (double)property.PlotAxisYUnitFactor;
                }
            }
        }
        #endregion XYAxis

        #region XYChannel
        /// <summary>
        /// Trace sichtbar
        /// </summary>
        public bool TraceVisible
        {
            get
            {
                // Affects only the first channel in the plot's Channels collection, whichever
                // trace that is.
                return plot.Channels[0].Visible;
            }
            set
            {
                plot.Channels[0].Visible = value;
            }
        }
        /// <summary>
        /// x-axis tracking
        /// </summary>
        public bool TrackingEnableX
        {
            get
            {
                return ((PlotAxis)plot.XAxes[xAxisID]).Tracking.Enabled;
            }
            set
            {
                ((PlotAxis)plot.XAxes[xAxisID]).Tracking.Enabled = value;
            }
        }
        /// <summary>
        /// y-axis tracking
        /// </summary>
        public bool TrackingEnableY
        {
            get
            {
                return ((PlotAxis)plot.YAxes[yAxisID]).Tracking.Enabled;
            }
            set
            {
                ((PlotAxis)plot.YAxes[yAxisID]).Tracking.Enabled = value;
            }
        }
        #endregion XYChannel

        #region progress indicator
        public bool ProgressIndicatorVisible
        {
            get { return progressIndicator.Visible; }
            set { progressIndicator.Visible = value; }
        }
        public double ProgressIndicatorX
        {
            // Converts between display units and plot x data units: the setter multiplies by
            // PlotAxisXUnitFactor and the getter divides. With a factor of 1000, setting 2.5
            // places the arrow at 2500 and reading it back gives 2.5.
            get { return progressIndicator.X / property.PlotAxisXUnitFactor; }
            set { progressIndicator.X = value * property.PlotAxisXUnitFactor; }
        }
        #endregion progress indicator
        #endregion Properties

        #region methods

        #region constructor / initialization
        /// <summary>
        /// The base constructor runs before this body, so InitRawData works on the inherited plot.
        /// property must be assigned first because both init methods read it.
        /// </summary>
        public RawData(PropertyPlotRawData propPlotRawData)
            : base()
        {
            property = propPlotRawData;

            InitRawData();
        }
        /// <summary>
        /// empty plot for all types of raw data
        /// </summary>
        private void InitRawData()
        {
            this.BackColor = property.ViewBackColor;
            plot.BackColor = this.BackColor;
            ((PlotAxis)plot.XAxes[xAxisID]).Visible = true;
            ((TextFormatDouble)((PlotAxis)plot.XAxes[xAxisID]).ScaleDisplay.TextFormatting).PrecisionStyle = PrecisionStyle.SignificantDigits;
            ((PlotAxis)plot.XAxes[xAxisID]).Title.Visible = true;
            ((PlotAxis)plot.XAxes[xAxisID]).Tracking.Enabled = false;
            ((PlotAxis)plot.XAxes[xAxisID]).Tracking.Style = PlotTrackingStyle.LineVertical;
            ((PlotAxis)plot.YAxes[yAxisID]).Visible = true;
            ((TextFormatDouble)((PlotAxis)plot.YAxes[yAxisID]).ScaleDisplay.TextFormatting).PrecisionStyle = PrecisionStyle.SignificantDigits;
            ((PlotAxis)plot.YAxes[yAxisID]).Title.Visible = true;
            ((PlotAxis)plot.YAxes[yAxisID]).Tracking.Enabled = false;
            // Placed in x data units so it moves with the axis, and in user units vertically. It
            // stays hidden until ProgressIndicatorVisible is set, and the user cannot move or edit
            // it.
            progressIndicator = new PlotAnnotationImage
            {
                Enabled = false,
                Visible = false,
                Name = "Progress Indicator",
                TitleText = "Progress Indicator",
                Image = Properties.Resources.rightarrow12x12,
                UnitTypeX = PlotUnitType.XData,
                UnitTypeY = PlotUnitType.User,
                UserCanEdit = false,
                UserCanMove = false,
                X = 0d,
                Y = 0d
            };
            plot.UpdateFrameRate = 5;
            plot.Annotations.Add(progressIndicator);
            // The plot joins this panel's controls only after it is configured. InitAppearance
            // then applies the view settings from property.
            Controls.Add(plot);

            InitAppearance(property);
        }

        private void InitAppearance(PropertyPlotRawData prop)
        {
            this.PaddingControls = prop.ViewPadding;
            // Grid, color and axis changes are batched between BeginUpdate and EndUpdate.
            plot.BeginUpdate();
            plot.BackColor = prop.ViewBackColor;
            // Gridlinien :
            plot.DefaultGridLineColor = prop.PlotGridLineColor; // standard -> grau dick, sehr eng
            // Farbe:
            plot.DataViews[viewID].FillInside.Brush.SolidColor = prop.PlotBackColor;
            // x-Achse :
            ((PlotAxis)plot.XAxes[xAxisID]).Tracking.RestoreValuesOnResume = false;
            ((PlotAxis)plot.XAxes[xAxisID]).TitleText = prop.PlotAxisXLabel;
            ((PlotAxis)plot.XAxes[xAxisID]).Color = prop.PlotAxisXColor;
            ((PlotAxis)plot.XAxes[xAxisID]).Min = ((long)prop.PlotAxisXMin) * prop.PlotAxisXUnitFactor;
            ((PlotAxis)plot.XAxes[xAxisID]).Span = ((long)prop.PlotAxisXSpan) * prop.PlotAxisXUnitFactor;
            // y-Achse :
            ((PlotAxis)plot.YAxes[yAxisID]).Tracking.RestoreValuesOnResume = false;
            ((PlotAxis)plot.YAxes[yAxisID]).TitleText = prop.PlotAxisYLabel;
            ((PlotAxis)plot.YAxes[yAxisID]).Color = prop.PlotAxisYColor;
            ((PlotAxis)plot.YAxes[yAxisID]).Min = ((double)prop.PlotAxisYMin) * prop.PlotAxisYUnitFactor;
            ((PlotAxis)plot.YAxes[yAxisID]).Span = ((double)prop.PlotAxisYSpan) * prop.PlotAxisYUnitFactor;

            // After the batch, both unit factors are copied into the fields that NewRawDataSegment
            // and HBDetected multiply into every point. The axis limits set above do not change
            // those fields.
            plot.EndUpdate();
            // unit factor separaft setzen !!!
            xAxisUnitFactor = prop.PlotAxisXUnitFactor;
            yAxisUnitFactor = prop.PlotAxisYUnitFactor;
        }
        #endregion constructor / initialization

        #region trace handling
        /// <summary>
        /// Löscht alle Traces von IOPlot + löscht Invalid Zone...
        /// </summary>
        public void RemoveAll()
        {
            // Color bookkeeping in property is reset before the base removes the traces. This
            // pairs with AddTrace, which takes each color from property.GetNextUnusedColor.
            property.ResetUsedColor();
            base.RemoveAll();
        }
        /// <summary>
        /// remove just one channel
        /// </summary>
        /// <param name="chID"></param>
        public void RemoveTrace(int chID)
        {
            // The trace's color is handed back to property before base.RemoveTrace, while the
            // trace still exists to be read.
            property.ResetUsedColor(GetTrace(chID).Color);
            base.RemoveTrace(chID);
        }
        public void RemoveTraces()
        {
            property.ResetUsedColor();
            base.RemoveTraces();
        }

        /// <summary>
        /// Setzt die Plot-Achsen  für x und y zurück auf den im Prpoerty definierten Wert
        /// </summary>
        public void ResetXYAxis()
        {
            // Restores axis limits and cached unit factors from property under the update lock, so
            // no segment is plotted while the factors change. xz is recomputed as in XRange.
            lock (update) {
                plot.BeginUpdate();
                // x-Achse :
                ((PlotAxis)plot.XAxes[xAxisID]).Min = ((long)property.PlotAxisXMin) * property.PlotAxisXUnitFactor;
                ((PlotAxis)plot.XAxes[xAxisID]).Span = ((long)property.PlotAxisXSpan) * property.PlotAxisXUnitFactor;
                // y-Achse :
                ((PlotAxis)plot.YAxes[yAxisID]).Min = ((double)property.PlotAxisYMin) * property.PlotAxisYUnitFactor;
                ((PlotAxis)plot.YAxes[yAxisID]).Span = ((double)property.PlotAxisYSpan) * property.PlotAxisYUnitFactor;
                plot.EndUpdate();
                // unit factor separaft setzen !!!
                xAxisUnitFactor = property.PlotAxisXUnitFactor;
                yAxisUnitFactor = property.PlotAxisYUnitFactor;
                // ----------------------------
                xz = tick * rate;
            }

            // update Cursors
            if (BRANELORCursorX.Enabled && BRANELORCursorX.UnitTypeX == PlotUnitType.User || BRANELORCursorXInterval.Enabled && BRANELORCursorXInterval.UnitTypeX == PlotUnitType.User)
            {
                // Runs outside the lock. The condition groups as (X cursor enabled and in User
                // units) or (interval cursor enabled and in User units), and cursors are notified
                // only in that case.
                NotifyCursorChange();
            }
        }

        public void AddTrace(int recordingID, string label, bool withTraceMarker, bool createMarkerChannel, bool enableSelection = false)
        {
            lock (update) {
                // Takes the next free color from property while holding the lock, then passes it
                // to the six-argument overload with the other arguments unchanged.
                AddTrace(recordingID, label, property.GetNextUnusedColor(), withTraceMarker, createMarkerChannel, enableSelection);
            }
        }

        /// <summary>
        /// Appends one segment of double samples to trace chID, starting at x = timeStamp; unknown
        /// channel IDs are ignored. Each x is scaled by xAxisUnitFactor and each y by
        /// yAxisUnitFactor and xy.
        /// </summary>
        public void NewRawDataSegment(int chID, long timeStamp, double[] data)
        {
            if (traces.ContainsKey(chID)) {
                lock (update) {
                    plot.BeginUpdate();
                    // setze interne Stamp (xx) auf Start Segment
                    xx = timeStamp;
                    PlotChannelTrace ch = GetTrace(chID);
                    // protect against 0-Division
                    if (DownSampling && rate > 1) {
                        // MinMax turns every group of rate*2 samples into two points, its minimum
                        // and its maximum, each at the x where it first occurred. The two are
                        // added in x order so the trace runs left to right. Example: rate 5 and 23
                        // samples give groups ending at i = 9 and 19, so 4 points; the last 3
                        // samples add none, though xx still advances past them.
                        if (DownSamplingMode == enDownSamplingMode.MinMax) {
                            double vmin = Double.MaxValue; long amin = -1;
                            double vmax = Double.MinValue; long amax = -1;
                            for (int i = 0; i < data.Length; i++) {
                                if (data[i] < vmin) {
                                    vmin = data[i]; amin = xx;
                                }
                                if (data[i] > vmax) {
                                    vmax = data[i]; amax = xx;
                                }
                                // A group closes when i+1 is a multiple of rate*2. At that point
                                // amin and amax hold the x of the first strict minimum and maximum
                                // within the group.
                                if ((i + 1) % (rate * 2) == 0) {
                                    // gleicher smapling X-Wert -> vergrößert (plus SR) oder verkleinert (minus SR) die Min/Max Amplitude
                                    if (amin == amax) {
                                        // The same sample was both minimum and maximum, as happens
                                        // in a flat group. Shifting the max one tick to the right
                                        // keeps the two points at distinct x values.
                                        amax += tick;
                                    }
                                    if (amax > amin) {
                                        ch.AddXY(xAxisUnitFactor * amin, yAxisUnitFactor * vmin * xy);
                                        ch.AddXY(xAxisUnitFactor * amax, yAxisUnitFactor * vmax * xy);
                                    } else {
                                        ch.AddXY(xAxisUnitFactor * amax, yAxisUnitFactor * vmax * xy);
                                        ch.AddXY(xAxisUnitFactor * amin, yAxisUnitFactor * vmin * xy);
                                    }
                                    // Reset
                                    vmin = Double.MaxValue; amin = -1;
                                    vmax = Double.MinValue; amax = -1;
                                }
                                xx += tick;
                            }
                        } else if (DownSamplingMode == enDownSamplingMode.Average) {
                            // Average turns each group of rate samples into one point at the
                            // group's first x, and x advances by xz = tick*rate per group.
                            // Example: rate 5 and 12 samples give groups starting at 0, 5 and 10;
                            // the last holds 2 samples and is divided by Math.Min(5, 2) = 2.
                            for (int i = 0; i < data.Length; i += rate) {
                                double y = 0d;
                                for (int j = i; j < i + rate && j < data.Length; ++j) {
                                    y += data[j];
                                }
                                y /= Math.Min(rate, data.Length - i);
                                ch.AddXY(xAxisUnitFactor * xx, yAxisUnitFactor * y * xy);
                                xx += xz;
                            }
                        }
                    } else {
                        // With DownSampling off or rate at 1, every sample becomes one point,
                        // spaced by tick.
                        for (int i = 0; i < data.Length; ++i) {
                            ch.AddXY(xAxisUnitFactor * xx, yAxisUnitFactor * data[i] * xy);
                            xx += tick;
                        }
                    }
                    // Records the x one step past the segment. That is timeStamp + n*tick on the
                    // per-sample and MinMax paths, and timeStamp + groups*xz on the Average path.
                    timeStampLastValue = xx;
                    plot.EndUpdate();
                }
            }
        }

        /// <summary>
        /// Schreibt ein Segment rein...
        /// </summary>
        /// <param name="chID"></param>
        /// <param name="data"></param>
        /// <param name="timeStamp"></param>
        public void NewRawDataSegment(int chID, long timeStamp, int[] data)
        {
            // Same steps as the double overload; only the min/max trackers are int. The Average
            // sum accumulates in a double, and y products become double through yAxisUnitFactor.
            if (traces.ContainsKey(chID)) {
                lock (update) {
                    plot.BeginUpdate();
                    // setze interne Stamp (xx) auf Start Segment
                    xx = timeStamp;
                    PlotChannelTrace ch = GetTrace(chID);
                    // protect against 0-Division
                    if (DownSampling && rate > 1) {
                        if (DownSamplingMode == enDownSamplingMode.MinMax) {
                            int vmin = Int32.MaxValue; long amin = -1;
                            int vmax = Int32.MinValue; long amax = -1;
                            for (int i = 0; i < data.Length; i++) {
                                if (data[i] < vmin) {
                                    vmin = data[i]; amin = xx;
                                }
                                if (data[i] > vmax) {
                                    vmax = data[i]; amax = xx;
                                }
                                if ((i + 1) % (rate * 2) == 0) {
                                    // gleicher smapling X-Wert -> vergrößert (plus SR) oder verkleinert (minus SR) die Min/Max Amplitude
                                    if (amin == amax) {
                                        amax += tick;
                                    }
                                    if (amax > amin) {
                                        ch.AddXY(xAxisUnitFactor * amin, yAxisUnitFactor * vmin * xy);
                                        ch.AddXY(xAxisUnitFactor * amax, yAxisUnitFactor * vmax * xy);
                                    } else {
                                        ch.AddXY(xAxisUnitFactor * amax, yAxisUnitFactor * vmax * xy);
                                        ch.AddXY(xAxisUnitFactor * amin, yAxisUnitFactor * vmin * xy);
                                    }
                                    // Reset
                                    vmin = Int32.MaxValue; amin = -1;
                                    vmax = Int32.MinValue; amax = -1;
                                }
                                xx += tick;
                            }
                        } else if (DownSamplingMode == enDownSamplingMode.Average) {
                            for (int i = 0; i < data.Length; i += rate) {
                                double y = 0d;
                                for (int j = i; j < i + rate && j < data.Length; ++j) {
                                    y += data[j];
                                }
                                y /= Math.Min(rate, data.Length - i);
                                ch.AddXY(xAxisUnitFactor * xx, yAxisUnitFactor * y * xy);
                                xx += xz;
                            }
                        }
                    } else {
                        for (int i = 0; i < data.Length; ++i) {
                            ch.AddXY(xAxisUnitFactor * xx, yAxisUnitFactor * data[i] * xy);
                            xx += tick;
                        }
                    }
                    timeStampLastValue = xx;
                    plot.EndUpdate();
                }
            }
        }

        /// <summary>
        /// Schreibt ein Segment rein...
        /// </summary>
        /// <param name="chID"></param>
        /// <param name="data"></param>
        /// <param name="timeStamp"></param>
        public void NewRawDataSegment(int chID, long timeStamp, long[] data)
        {
            // Same steps again, except that y values are not multiplied by xy. For long data only
            // yAxisUnitFactor scales the amplitude, so SetSignal has no effect here.
            if (traces.ContainsKey(chID)) {
                lock (update) {
                    plot.BeginUpdate();
                    // setze interne Stamp (xx) auf Start Segment
                    xx = timeStamp;
                    PlotChannelTrace ch = GetTrace(chID);
                    // protect against 0-Division
                    if (DownSampling && rate > 1) {
                        if (DownSamplingMode == enDownSamplingMode.MinMax) {
                            long vmin = Int64.MaxValue; long amin = -1;
                            long vmax = Int64.MinValue; long amax = -1;
                            for (int i = 0; i < data.Length; i++) {
                                if (data[i] < vmin) {
                                    vmin = data[i]; amin = xx;
                                }
                                if (data[i] > vmax) {
                                    vmax = data[i]; amax = xx;
                                }
                                if ((i + 1) % (rate * 2) == 0) {
                                    // gleicher smapling X-Wert -> vergrößert (plus SR) oder verkleinert (minus SR) die Min/Max Amplitude
                                    if (amin == amax) {
                                        amax += tick;
                                    }
                                    if (amax > amin) {
                                        ch.AddXY(xAxisUnitFactor * amin, yAxisUnitFactor * vmin);
                                        ch.AddXY(xAxisUnitFactor * amax, yAxisUnitFactor * vmax);
                                    } else {
                                        ch.AddXY(xAxisUnitFactor * amax, yAxisUnitFactor * vmax);
                                        ch.AddXY(xAxisUnitFactor * amin, yAxisUnitFactor * vmin);
                                    }
                                    // Reset
                                    vmin = Int64.MaxValue; amin = -1;
                                    vmax = Int64.MinValue; amax = -1;
                                }
                                xx += tick;
                            }
                        } else if (DownSamplingMode == enDownSamplingMode.Average) {
                            for (int i = 0; i < data.Length; i += rate) {
                                double y = 0d;
                                for (int j = i; j < i + rate && j < data.Length; ++j) {
                                    y += data[j];
                                }
                                y /= Math.Min(rate, data.Length - i);
                                ch.AddXY(xAxisUnitFactor * xx, yAxisUnitFactor * y);
                                xx += xz;
                            }
                        }
                    } else {
                        for (int i = 0; i < data.Length; ++i) {
                            ch.AddXY(xAxisUnitFactor * xx, yAxisUnitFactor * data[i]);
                            xx += tick;
                        }
                    }
                    timeStampLastValue = xx;
                    plot.EndUpdate();
                }
            }
        }

        /// <summary>
        /// einzelner X-Wert (HB detected ...)
        /// </summary>
        /// <param name="chID"></param>
        /// <param name="timeStamp"></param>
        /// <param name="amplitude"></param>
        public void HBDetected(int chID, long timeStamp, long amplitude)
        {
            lock (update) {
                if (markers.ContainsKey(chID)) {
                    // Marker points use the cached unit factors directly, without xy. A chID with
                    // no marker channel is skipped silently, and the check happens inside the
                    // lock.
                    markers[chID].AddXY(timeStamp * xAxisUnitFactor, amplitude * yAxisUnitFactor);
                }
            }
        }

        #endregion trace handling

        /// <param name="conversionFactor"></param>
        public void SetSignal(long conversionFactor)
        {
            // Stored as the y multiplier for the double and int segment overloads. It applies from
            // the next segment on and does not rescale points already plotted.
            xy = conversionFactor;
        }
        /// <summary>
        /// Anzahl tick pro sampling x-Wert (20kHz = 50µs, 4 ticks)
        /// </summary>
        /// <param name="tick"></param>
        public void SetTick(long tick)
        {
            // rate and xz are derived from the tick, with sr = 1000000 / tick by integer division.
            // With DownSampleRate 5000: tick 50 gives sr 20000, rate 4 and xz 200; tick 200 gives
            // sr 5000 and rate 1; tick 40 gives sr 25000, pinned to rate 5 whatever DownSampleRate
            // is. A tick above 1000000 gives sr 0 and rate 1, and tick 0 throws
            // DivideByZeroException.
            this.tick = tick;
            // sampling rate in Hz; 5000Hz ~ 200µs
            int sr = (int)((long)1000000 / tick);
            // downsampling 25kHz ~ 40µs
            if (sr == 25000)
                rate = 5;
            else if (sr >= downSampleRate)
                rate = sr / (int)downSampleRate;
            else
                rate = 1;
            xz = tick * rate;
        }
        /// <summary>
        /// Löscht alle Daten
        /// </summary>
        public void ClearData()
        {
            lock (update) {
                plot.BeginUpdate();
                // onlinevorwert; .._last setzen
                xx = xz;
                // Clears plotted data and channel annotations and resets timeStampLastValue to 0.
                // The traces dictionary is not touched, so NewRawDataSegment still accepts the
                // same chIDs afterwards.
                plot.ClearAllData();
                RemoveChAnnotations();
                timeStampLastValue = 0;
                plot.EndUpdate();
            }
            return;
        }
        /// <summary>
        /// Clear chn data from plot an marker(?)
        /// </summary>
        /// <param name="chID"></param>
        public void ClearData(int chID)
        {
            if (traces.ContainsKey(chID)) {
                lock (update) {
                    plot.BeginUpdate();
                    // Only this trace and its marker channel, if one exists, are emptied.
                    // timeStampLastValue and the shared xx keep their values.
                    GetTrace(chID).Clear();
                    // Test Marker
                    if (GetMarker(chID) != null)
                        GetMarker(chID).Clear();
                    plot.EndUpdate();
                }
            }
        }

        #endregion methods
    }

    /// <summary>
    /// How the samples of a raw data segment are reduced to the points of a trace.
    /// </summary>
    public enum enDownSamplingMode
    {
        /// <summary>The minimum and the maximum of every group of samples</summary>
        MinMax,
        /// <summary>The average of every group of samples</summary>
        Average,
        /// <summary>The extreme values of every group of samples (same as MinMax)</summary>
        Extremum = MinMax
    }
}
