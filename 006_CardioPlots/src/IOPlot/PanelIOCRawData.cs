/*
 * Plots raw integer sample segments as time-stamped traces on an Iocomp plot, optionally keeping
 * only every Nth sample, and reports new running minimum and maximum values through events. The
 * panel reads axis ranges, unit factors and colours from a PropertyPlotRawData object and caches
 * the unit factors in the base class. AddRawDataSegment then uses those factors to scale each
 * point. Members that change axes, factors, traces or the min/max state take the shared setting
 * lock, so plotting and axis updates do not interleave. Call ClearTraces to restart the running
 * extremes.
 */
using Iocomp.Classes;
using Iocomp.Instrumentation.Plotting;
using Iocomp.Types;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace CardioPlots.IOPlot
{
    public abstract class PanelIOCRawData : PanelIOCMode
    {
        /// <summary>
        /// Setting the tick also picks the down-sample step. For example, tick 20 gives 1000000/20
        /// = 50000 and a step of 50000/5000 = 10. A tick of 500 gives 2000, which is below 5000, so
        /// the step is 1. The tick must be non-zero because it is a divisor.
        /// </summary>
        public long Tick
        {
            get { return tick; }

            set
            {
                tick = value;

                int downSampleRateTemp = (int)(1000000 / tick);

                // The value 25000 is matched on its own and mapped to a step of 5.
                if (downSampleRateTemp == 25000)
                {
                    downSampleRate = 5;
                }
                else
                    if (downSampleRateTemp >= downSampleRateValue)
                    downSampleRate = downSampleRateTemp / downSampleRateValue;
                else
                    downSampleRate = 1;

                // tickToPlot is the time gap between two kept samples, so the x spacing stays true
                // after samples are skipped.
                tickToPlot = tick * downSampleRate;
            }
        }

        protected PlotAnnotationImage progressIndicator;
        /// <summary>
        /// Effective step used by AddRawDataSegment. Only the Tick setter computes it.
        /// </summary>
        private int downSampleRate = 1;
        /// <summary>
        /// Sample-rate threshold and divisor for the step. The default is 5000.
        /// </summary>
        private int downSampleRateValue = 5000;
        private long timeStamp;
        private long tick;
        private long tickToPlot;
        /// <summary>
        /// Running extremes of raw (unscaled) sample values across all segments. They start at the
        /// opposite limits so the first sample always replaces them. Only ClearTraces resets them.
        /// </summary>
        private double minData = double.MaxValue;
        private double maxData = double.MinValue;
        protected bool enableMin = false;
        protected bool enableMax = false;
        /// <summary>
        /// Per-segment flags that are set when the current segment moved an extreme. They decide
        /// whether EvtMin or EvtMax fire.
        /// </summary>
        private bool findMin = false;
        private bool findMax = false;
        protected event MinMaxEventHandler EvtMin;
        protected event MinMaxEventHandler EvtMax;
        private bool downSampling = false;

        protected bool DownSampling
        {
            get { return downSampling; }
            set
            {
                downSampling = value;
            }
        }

        /// <summary>
        /// Reads and writes the threshold, not the effective step. A new value changes the step
        /// only when Tick is set again.
        /// </summary>
        protected int DownSampleRate
        {
            get { return downSampleRateValue; }
            set
            {
                downSampleRateValue = value;
            }
        }

        /// <summary>
        /// Stores the minimum in data units, then pushes it to the axis multiplied by the unit
        /// factor. Unlike XRange, this setter does not take the lock.
        /// </summary>
        public long XMin
        {
            get { return propPlotRawData.PlotAxisXMin; }
            set
            {
                propPlotRawData.PlotAxisXMin = value;
                plot.XAxes[xAxisID].Min = propPlotRawData.PlotAxisXMin * propPlotRawData.PlotAxisXUnitFactor;
            }
        }

        public long XSpan
        {
            get { return propPlotRawData.PlotAxisXSpan; }
            set
            {
                propPlotRawData.PlotAxisXSpan = value;
                plot.XAxes[xAxisID].Span = propPlotRawData.PlotAxisXSpan * propPlotRawData.PlotAxisXUnitFactor;
            }
        }

        public double YMin
        {
            get { return propPlotRawData.PlotAxisYMin; }
            set
            {
                propPlotRawData.PlotAxisYMin = value;
                plot.YAxes[yAxisID].Min = propPlotRawData.PlotAxisYMin * propPlotRawData.PlotAxisYUnitFactor;
            }
        }

        public double YSpan
        {
            get { return propPlotRawData.PlotAxisYSpan; }
            set
            {
                propPlotRawData.PlotAxisYSpan = value;
                plot.YAxes[yAxisID].Span = propPlotRawData.PlotAxisYSpan * propPlotRawData.PlotAxisYUnitFactor;
            }
        }

        /// <summary>
        /// Hands the selection string to propPlotRawData, then reads back its x minimum, span and
        /// unit factor under the lock. It also refreshes the cached xAxisUnitFactor, so later
        /// segments are scaled with the new factor.
        /// </summary>
        public string XRange
        {
            set
            {
                propPlotRawData.XSelection = value;
                lock (setting)
                {
                    plot.XAxes[xAxisID].Min = propPlotRawData.PlotAxisXMin * propPlotRawData.PlotAxisXUnitFactor;
                    plot.XAxes[xAxisID].Span = propPlotRawData.PlotAxisXSpan * propPlotRawData.PlotAxisXUnitFactor;
                    xAxisUnitFactor = propPlotRawData.PlotAxisXUnitFactor;
                    tickToPlot = tick * downSampleRate;
                }
            }
        }

        /// <summary>
        /// Same pattern as XRange for the y axis, and it also copies the axis label from
        /// propPlotRawData.
        /// </summary>
        public string YRange
        {
            set
            {
                propPlotRawData.YSelection = value;
                lock (setting)
                {
                    plot.YAxes[yAxisID].TitleText = propPlotRawData.PlotAxisYLabel;
                    plot.YAxes[yAxisID].Min = propPlotRawData.PlotAxisYMin * propPlotRawData.PlotAxisYUnitFactor;
                    plot.YAxes[yAxisID].Span = propPlotRawData.PlotAxisYSpan * propPlotRawData.PlotAxisYUnitFactor;
                    yAxisUnitFactor = propPlotRawData.PlotAxisYUnitFactor;
                }
            }
        }

        /// <summary>
        /// Only shows or hides channel 0, not every trace.
        /// </summary>
        public bool TraceVisible
        {
            get { return plot.Channels[0].Visible; }
            set { plot.Channels[0].Visible = value; }
        }

        public bool TrackingEnableX
        {
            get { return plot.XAxes[xAxisID].Tracking.Enabled; }
            set { plot.XAxes[xAxisID].Tracking.Enabled = value; }
        }

        public bool TrackingEnableY
        {
            get { return plot.YAxes[yAxisID].Tracking.Enabled; }
            set { plot.YAxes[yAxisID].Tracking.Enabled = value; }
        }

        public bool ProgressIndicatorVisible
        {
            get { return progressIndicator.Visible; }
            set { progressIndicator.Visible = value; }
        }

        /// <summary>
        /// Converts between data units and plot units with the x unit factor. For example, with a
        /// factor of 0.001, a value of 2000 puts the marker at plot x 2.
        /// </summary>
        public double ProgressIndicatorX
        {
            get { return progressIndicator.X / propPlotRawData.PlotAxisXUnitFactor; }
            set { progressIndicator.X = value * propPlotRawData.PlotAxisXUnitFactor; }
        }

        /// <summary>
        /// The base constructor runs first, so plot, xAxisID and yAxisID are already set up when
        /// initializePanelIOCRawData uses them.
        /// </summary>
        public PanelIOCRawData(PropertyPlotRawData propPlotRawData) : base(propPlotRawData)
        {
            initializePanelIOCRawData();
        }

        /// <summary>
        /// Sets fixed axis behaviour and builds the progress marker. SetPlotRawData runs last and
        /// applies the configurable colours, labels and ranges.
        /// </summary>
        private void initializePanelIOCRawData()
        {
            BackColor = propPlotRawData.ViewBackColor;
            plot.BackColor = BackColor;
            // Limits plot redraws to 5 per second while segments stream in.
            plot.UpdateFrameRate = 5;

            plot.XAxes[xAxisID].Visible = true;
            plot.XAxes[xAxisID].UserCanEdit = false;
            plot.XAxes[xAxisID].ScaleDisplay.TextFormatting.PrecisionStyle = PrecisionStyle.Significant;
            plot.XAxes[xAxisID].Title.Visible = true;
            plot.XAxes[xAxisID].Tracking.Enabled = false;
            plot.XAxes[xAxisID].Tracking.Style = PlotTrackingStyle.Crosshair|PlotTrackingStyle.Xy;

            plot.YAxes[yAxisID].Visible = true;
            plot.YAxes[yAxisID].UserCanEdit = true;
            plot.YAxes[yAxisID].ScaleDisplay.TextFormatting.PrecisionStyle = PrecisionStyle.Significant;
            plot.YAxes[yAxisID].Title.Visible = true;
            plot.YAxes[yAxisID].Tracking.Enabled = false;

            // The marker starts disabled and hidden at 0,0. ProgressIndicatorVisible and
            // ProgressIndicatorX control it afterwards.
            progressIndicator = new PlotAnnotationImage();
            progressIndicator.Enabled = false;
            progressIndicator.Visible = false;
            progressIndicator.Name = "progressIndicator";
            progressIndicator.TitleText = "progressIndicator";
            progressIndicator.Image = CardioPlots.Properties.Resources.arrows10;
            progressIndicator.UnitTypeX = PlotUnitType.iocPlotUnitTypeAbsoluteLeft;
            progressIndicator.UnitTypeY = PlotUnitType.iocPlotUnitTypeAbsoluteTop;
            progressIndicator.UserCanEdit = false;
            progressIndicator.UserCanMove = false;
            progressIndicator.X = 0;
            progressIndicator.Y = 0;
            xAxisUnitFactor = propPlotRawData.PlotAxisXUnitFactor;
            yAxisUnitFactor = propPlotRawData.PlotAxisYUnitFactor;
            plot.Annotations.Add(progressIndicator);
            SetPlotRawData(propPlotRawData);
        }

        /// <summary>
        /// Puts both axes back to the ranges stored in propPlotRawData, for example after the user
        /// has edited the y axis. BeginUpdate and EndUpdate group the four changes into one redraw.
        /// </summary>
        public void ResetXYAxis()
        {
            lock (setting)
            {
                plot.BeginUpdate();
                plot.XAxes[xAxisID].Min = propPlotRawData.PlotAxisXMin * propPlotRawData.PlotAxisXUnitFactor;
                plot.XAxes[xAxisID].Span = propPlotRawData.PlotAxisXSpan * propPlotRawData.PlotAxisXUnitFactor;
                plot.YAxes[yAxisID].Min = propPlotRawData.PlotAxisYMin * propPlotRawData.PlotAxisYUnitFactor;
                plot.YAxes[yAxisID].Span = propPlotRawData.PlotAxisYSpan * propPlotRawData.PlotAxisYUnitFactor;
                plot.EndUpdate();
                xAxisUnitFactor = propPlotRawData.PlotAxisXUnitFactor;
                yAxisUnitFactor = propPlotRawData.PlotAxisYUnitFactor;
                tickToPlot = tick * downSampleRate;
            }
        }

        /// <summary>
        /// Appends one segment to the trace for the given well and recording. Points start at
        /// timeStamp and are spaced by the tick parameter, or by the tick times the step when
        /// down-sampling. Unknown channel ids are ignored.
        /// </summary>
        public void AddRawDataSegment(int chID, int wellID, int recordingID, long timeStamp, int[] data, long tick)
        {
            if (channels.ContainsKey(chID))
            {
                TraceKey tkKey = new TraceKey(wellID, recordingID);

                int channelTrace = -1;
                switch (DisplayMode)
                {
                    case enDisplayMode.Overlay:
                        // A null entry means no trace exists yet for this channel, so a lookup
                        // dictionary is created and a trace is added.
                        if (channels[chID] == null)
                        {
                            SortedDictionary<TraceKey, int> trackChannelTrace = new SortedDictionary<TraceKey, int>();
                            channels[chID] = trackChannelTrace;
                            channelTrace = AddChannelTrace(chID, wellID, recordingID);
                        }
                        else if (channels[chID].ContainsKey(tkKey))
                        {
                            channelTrace = channels[chID][tkKey];
                        }
                        else
                        {
                            channelTrace = AddChannelTrace(chID, wellID, recordingID);
                        }
                        break;
                    // Single mode shows one well and recording at a time. A key that has not been
                    // seen removes all existing traces before the new trace is added.
                    case enDisplayMode.Single:
                        if (channels[chID] == null)
                        {
                            SortedDictionary<TraceKey, int> trackChannelTrace = new SortedDictionary<TraceKey, int>();
                            channels[chID] = trackChannelTrace;
                            channelTrace = AddChannelTrace(chID, wellID, recordingID);
                        }
                        else if (channels[chID].ContainsKey(tkKey))
                        {
                            channelTrace = channels[chID][tkKey];
                        }
                        else
                        {
                            RemoveChannelTraces();
                            channelTrace = AddChannelTrace(chID, wellID, recordingID);
                        }
                        break;
                }
                // If no trace was resolved, for example when channelTrace is still -1, nothing is
                // plotted.
                if (traces.ContainsKey(channelTrace))
                {
                    lock (setting)
                    {
                        plot.BeginUpdate();
                        this.timeStamp = timeStamp;
                        findMin = false;
                        findMax = false;
                        // The tick parameter hides the field here, so the spacing comes from the
                        // segment's own tick. The step still comes from the last Tick assignment.
                        tickToPlot = tick * downSampleRate;
                        PlotChannelTrace plotTrace = GetTrace(channelTrace);
                        // For example, with step 10 and tick 20, a segment of 1000 samples gives
                        // 100 points spaced 200 apart. The min/max scan only looks at the kept
                        // samples.
                        if (DownSampling)
                        {
                            for (int i = 0; i < data.Length; i += downSampleRate)
                            {
                                if (data[i] < minData)
                                {
                                    minData = data[i];
                                    findMin = true;
                                }
                                if (data[i] > maxData)
                                {
                                    maxData = data[i];
                                    findMax = true;
                                }
                                plotTrace.AddXY(xAxisUnitFactor * this.timeStamp, yAxisUnitFactor * data[i]);
                                this.timeStamp += tickToPlot;
                            }
                        }
                        else
                        {
                            for (int i = 0; i < data.Length; i++)
                            {
                                if (data[i] < minData)
                                {
                                    minData = data[i];
                                    findMin = true;
                                }
                                if (data[i] > maxData)
                                {
                                    maxData = data[i];
                                    findMax = true;
                                }
                                plotTrace.AddXY(xAxisUnitFactor * this.timeStamp, yAxisUnitFactor * data[i]);
                                this.timeStamp += tick;
                            }
                        }
                        // Records the time one step past the last plotted sample, which is where
                        // the next contiguous segment would start.
                        timeStampLastValue = this.timeStamp;
                        plot.EndUpdate();

                        // The events fire only when enabled and when this segment set a new
                        // extreme. They run while the lock is still held. The value passed is the
                        // raw sample, without the y unit factor.
                        if (enableMin && findMin)
                        {
                            if (EvtMin != null)
                            {
                                EvtMin(this, new MinMaxEventArgs(minData));
                            }
                        }
                        if (enableMax && findMax)
                        {
                            if (EvtMax != null)
                            {
                                EvtMax(this, new MinMaxEventArgs(maxData));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Applies panel padding, colours, axis labels and axis ranges from pp in one batched
        /// update. It then caches the unit factors that AddRawDataSegment multiplies by.
        /// </summary>
        private void SetPlotRawData(PropertyPlotRawData pp)
        {
            PaddingControls = pp.ViewPadding;

            plot.BeginUpdate();
            plot.BackColor = pp.ViewBackColor;

            plot.DefaultGridLineColor = pp.PlotGridLineColor;
            plot.DataViews[viewID].FillInside.Brush.SolidColor = pp.PlotBackColor;

            plot.XAxes[xAxisID].Tracking.RestoreValuesOnResume = false;
            plot.XAxes[xAxisID].TitleText = pp.PlotAxisXLabel;
            plot.XAxes[xAxisID].Color = pp.PlotAxisXColor;
            plot.XAxes[xAxisID].Min = pp.PlotAxisXMin * pp.PlotAxisXUnitFactor;
            plot.XAxes[xAxisID].Span = pp.PlotAxisXSpan * pp.PlotAxisXUnitFactor;

            plot.YAxes[yAxisID].Tracking.RestoreValuesOnResume = false;
            plot.YAxes[yAxisID].TitleText = pp.PlotAxisYLabel;
            plot.YAxes[yAxisID].Color = pp.PlotAxisYColor;
            plot.YAxes[yAxisID].Min = pp.PlotAxisYMin * pp.PlotAxisYUnitFactor;
            plot.YAxes[yAxisID].Span = pp.PlotAxisYSpan * pp.PlotAxisYUnitFactor;

            plot.EndUpdate();

            xAxisUnitFactor = pp.PlotAxisXUnitFactor;
            yAxisUnitFactor = pp.PlotAxisYUnitFactor;
        }

        /// <summary>
        /// Removes every trace and channel annotation and resets the extremes and flags, so the
        /// next segment reports fresh minimum and maximum values.
        /// </summary>
        public void ClearTraces()
        {
            lock (setting)
            {
                plot.BeginUpdate();
                minData = double.MaxValue;
                maxData = double.MinValue;
                findMin = false;
                findMax = false;
                // AddRawDataSegment replaces this start time with its own timeStamp argument.
                this.timeStamp = this.tickToPlot;
                RemoveChannelTraces();
                RemoveChAnnotations();
                plot.EndUpdate();
            }
        }

        /// <summary>
        /// Carries one raw extreme value to EvtMin or EvtMax handlers.
        /// </summary>
        protected class MinMaxEventArgs : EventArgs
        {
            public double Value { get; private set; }

            public MinMaxEventArgs(double value)
            {
                Value = value;
            }
        }

        protected delegate void MinMaxEventHandler(object sender, MinMaxEventArgs e);
    }
}
