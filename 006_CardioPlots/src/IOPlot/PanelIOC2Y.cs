/*
 * A two-axis plot panel that takes its ranges, labels, colours and unit factors from a
 * PropertyPlotRawData and copies range changes into the plot axes. The constructor stores the
 * settings and runs Initialize. Initialize sets up the inherited X axis and first Y axis, docks an
 * extra Y axis on the right, and then calls SetupPlot for colours, labels and ranges. Each range
 * property first stores its value in the settings object, then sets the axis to that value
 * multiplied by the axis unit factor. Channel IDs map to trace IDs in a dictionary, and AddTraceY2
 * creates traces bound to the right-hand axis by name.
 */
using CardioPlots.IOPlot;
using Iocomp.Classes;
using Iocomp.Instrumentation.Plotting;
using Iocomp.Types;
using System.Collections.Generic;
using System.Windows.Forms;

namespace CardioPlots.IOPlot
{
    public class PanelIOC2Y : PanelIOC
    {
        /// <summary>
        /// Shared settings object; the range properties both read it and write it, so it always
        /// holds the unscaled values.
        /// </summary>
        protected PropertyPlotRawData propPlotRawData;
        private PlotYAxis yAxis2 = new PlotYAxis();
        /// <summary>
        /// Maps a caller's channel ID to the trace ID it was given, for traces on either Y axis.
        /// </summary>
        protected Dictionary<int, int> channels = new Dictionary<int, int>();
        /// <summary>
        /// Both stay -1 until Initialize replaces them with the settings factor and the index
        /// returned when the right-hand axis is added.
        /// </summary>
        protected double yAxis2UnitFactor = -1;
        protected int yAxis2ID = -1;

        public long XMin
        {
            get => propPlotRawData.PlotAxisXMin;
            set
            {
                propPlotRawData.PlotAxisXMin = value;
                // The axis works in scaled units, e.g. a stored Min of 200 with a unit factor of
                // 0.001 becomes an axis Min of 0.2.
                plot.XAxes[xAxisID].Min = propPlotRawData.PlotAxisXMin * propPlotRawData.PlotAxisXUnitFactor;
            }
        }

        public long XSpan
        {
            get => propPlotRawData.PlotAxisXSpan;
            set
            {
                propPlotRawData.PlotAxisXSpan = value;
                plot.XAxes[xAxisID].Span = propPlotRawData.PlotAxisXSpan * propPlotRawData.PlotAxisXUnitFactor;
            }
        }

        public string XRange
        {
            set
            {
                // After the selection string is assigned, Min, Span and the unit factor are read
                // back from the settings, so the axis shows whatever values they hold at that
                // point.
                propPlotRawData.XSelection = value;
                // The lock makes the Min, Span and cached unit factor update a single step.
                lock (setting)
                {
                    plot.XAxes[xAxisID].Min = propPlotRawData.PlotAxisXMin * propPlotRawData.PlotAxisXUnitFactor;
                    plot.XAxes[xAxisID].Span = propPlotRawData.PlotAxisXSpan * propPlotRawData.PlotAxisXUnitFactor;
                    xAxisUnitFactor = propPlotRawData.PlotAxisXUnitFactor;
                }
            }
        }

        public double YMin
        {
            get => propPlotRawData.PlotAxisYMin;
            set
            {
                propPlotRawData.PlotAxisYMin = value;
                plot.YAxes[yAxisID].Min = propPlotRawData.PlotAxisYMin * propPlotRawData.PlotAxisYUnitFactor;
            }
        }

        public double YSpan
        {
            get => propPlotRawData.PlotAxisYSpan;
            set
            {
                propPlotRawData.PlotAxisYSpan = value;
                plot.YAxes[yAxisID].Span = propPlotRawData.PlotAxisYSpan * propPlotRawData.PlotAxisYUnitFactor;
            }
        }

        public double Y2Min
        {
            get => propPlotRawData.PlotAxisY2Min;
            set
            {
                propPlotRawData.PlotAxisY2Min = value;
                // yAxis2ID is set in Initialize, which the constructor runs, so this index points
                // at the right-hand axis.
                plot.YAxes[yAxis2ID].Min = propPlotRawData.PlotAxisY2Min * propPlotRawData.PlotAxisY2UnitFactor;
            }
        }

        public double Y2Span
        {
            get => propPlotRawData.PlotAxisY2Span;
            set
            {
                propPlotRawData.PlotAxisY2Span = value;
                plot.YAxes[yAxis2ID].Span = propPlotRawData.PlotAxisY2Span * propPlotRawData.PlotAxisY2UnitFactor;
            }
        }

        public PanelIOC2Y(PropertyPlotRawData propPlotRawData)
        {
            this.propPlotRawData = propPlotRawData;

            // Initialize must run after the settings are stored, because every step in it reads
            // propPlotRawData.
            Initialize();
        }

        private void Initialize()
        {
            BackColor = propPlotRawData.ViewBackColor;

            plot.UpdateFrameRate = 5;

            plot.XAxes[xAxisID].Visible = true;
            plot.XAxes[xAxisID].UserCanEdit = false;
            plot.XAxes[xAxisID].ScaleDisplay.TextFormatting.PrecisionStyle = PrecisionStyle.Precision;
            plot.XAxes[xAxisID].Title.Visible = true;
            plot.XAxes[xAxisID].Tracking.Enabled = false;
            plot.XAxes[xAxisID].Tracking.Style = PlotTrackingStyle.TrackPoints;
            xAxisUnitFactor = propPlotRawData.PlotAxisXUnitFactor;

            plot.YAxes[yAxisID].Visible = true;
            plot.YAxes[yAxisID].UserCanEdit = true;
            plot.YAxes[yAxisID].ScaleDisplay.TextFormatting.PrecisionStyle = PrecisionStyle.Precision;
            plot.YAxes[yAxisID].Title.Visible = true;
            plot.YAxes[yAxisID].Tracking.Enabled = false;
            yAxisUnitFactor = propPlotRawData.PlotAxisYUnitFactor;

            // The dock side is set before the axis is added, and the returned index is kept so all
            // later access to this axis goes through yAxis2ID.
            yAxis2.DockSide = AlignmentQuadSide.Right;
            yAxis2ID = plot.YAxes.Add(yAxis2);
            plot.YAxes[yAxis2ID].Visible = true;
            plot.YAxes[yAxis2ID].UserCanEdit = true;
            plot.YAxes[yAxis2ID].ScaleDisplay.TextFormatting.PrecisionStyle = PrecisionStyle.Precision;
            plot.YAxes[yAxis2ID].Title.Visible = true;
            plot.YAxes[yAxis2ID].Tracking.Enabled = false;
            yAxis2UnitFactor = propPlotRawData.PlotAxisY2UnitFactor;

            // SetupPlot indexes yAxis2ID, so it has to come after the extra axis has been added
            // above.
            SetupPlot(propPlotRawData);
        }

        private void SetupPlot(PropertyPlotRawData property)
        {
            PaddingControls = property.ViewPadding;

            // The BeginUpdate and EndUpdate pair groups all the colour, label and range changes
            // between them into one batch.
            plot.BeginUpdate();
            
            plot.BackColor = property.ViewBackColor;
            plot.DefaultGridLineColor = property.PlotGridLineColor;
            plot.DataViews[viewID].FillInside.Brush.SolidColor = property.PlotBackColor;

            plot.XAxes[xAxisID].Tracking.RestoreValuesOnResume = false;
            plot.XAxes[xAxisID].TitleText = property.PlotAxisXLabel;
            plot.XAxes[xAxisID].Color = property.PlotAxisXColor;
            plot.XAxes[xAxisID].Min = property.PlotAxisXMin * property.PlotAxisXUnitFactor;
            plot.XAxes[xAxisID].Span = property.PlotAxisXSpan * property.PlotAxisXUnitFactor;
            xAxisUnitFactor = property.PlotAxisXUnitFactor;

            plot.YAxes[yAxisID].Tracking.RestoreValuesOnResume = false;
            plot.YAxes[yAxisID].TitleText = property.PlotAxisYLabel;
            plot.YAxes[yAxisID].Color = property.PlotAxisYColor;
            plot.YAxes[yAxisID].Min = property.PlotAxisYMin * property.PlotAxisYUnitFactor;
            plot.YAxes[yAxisID].Span = property.PlotAxisYSpan * property.PlotAxisYUnitFactor;
            yAxisUnitFactor = property.PlotAxisYUnitFactor;

            plot.YAxes[yAxis2ID].Tracking.RestoreValuesOnResume = false;
            plot.YAxes[yAxis2ID].TitleText = property.PlotAxisY2Label;
            plot.YAxes[yAxis2ID].Color = property.PlotAxisY2Color;
            plot.YAxes[yAxis2ID].Min = property.PlotAxisY2Min * property.PlotAxisY2UnitFactor;
            plot.YAxes[yAxis2ID].Span = property.PlotAxisY2Span * property.PlotAxisY2UnitFactor;
            yAxis2UnitFactor = property.PlotAxisY2UnitFactor;

            plot.EndUpdate();
        }

        public void AddChannel(int chID)
        {
            // A duplicate channel ID is ignored, so a channel stays on whichever axis it was first
            // added to, even if AddChannelY2 is called later.
            if (!channels.ContainsKey(chID))
            {
                // The new trace has an empty label and takes its colour from the left axis colour;
                // the trace ID it returns is what the dictionary stores.
                int traceID = AddTrace("", propPlotRawData.PlotAxisYColor);

                channels.Add(chID, traceID);
            }
        }

        public void AddChannelY2(int chID)
        {
            if (!channels.ContainsKey(chID))
            {
                // Same as AddChannel, except the trace is placed on the right-hand axis and
                // coloured with its colour.
                int traceID = AddTraceY2("", propPlotRawData.PlotAxisY2Color);

                channels.Add(chID, traceID);
            }
        }

        public void RemoveChannel(int chID)
        {
            if (channels.ContainsKey(chID))
            {
                RemoveTrace(channels[chID]);
                channels.Remove(chID);
            }
        }

        public void RemoveChannels()
        {
            // The keys are copied into a list first, because the loop removes entries from the
            // dictionary it is iterating over.
            foreach (var chID in new List<int>(channels.Keys))
            {
                RemoveChannel(chID);
                channels.Remove(chID);
            }
        }

        protected int AddTraceY2(string label, System.Drawing.Color color)
        {
            // Counts up from 0 until HasTrace returns false, so the first free ID is used; with 0
            // and 1 taken, the new trace gets 2.
            int traceID = 0;
            while (HasTrace(traceID)) ++traceID;

            AddTraceY2(traceID, label, color, false, false);

            return traceID;
        }

        protected void AddTraceY2(int traceID, string label, System.Drawing.Color color, bool withTraceMarker, bool createMarkerChannel)
        {
            // An ID that is already in use returns without changes, so an existing trace or marker
            // is never replaced.
            if (HasTrace(traceID)) return;

            // The trace is bound to the right-hand axis through that axis's Name, not its index.
            PlotChannelTrace trace = new PlotChannelTrace()
            {
                Name = label,
                YAxisName = plot.YAxes[yAxis2ID].Name,
                Color = color,
            };

            trace.Trace.Visible = true;
            trace.Markers.Visible = false;
            trace.DrawCustomDataPointAttributes = false;
            trace.UserCanEdit = false;
            trace.UserCanMoveDataPoints = false;

            // The same traceID is the key in traces, chLabels and, when created, markers, so all
            // three stay aligned per trace.
            traces.Add(traceID, trace);
            plot.Channels.Add(trace);

            chLabels.Add(traceID, label);

            // Markers are switched off just above and only turned back on here when the caller
            // asks for them.
            if (withTraceMarker) trace.Markers.Visible = true;
            if (createMarkerChannel)
            {
                // The marker channel shares the trace colour but shows only markers, with its line
                // hidden; it is bound to the right-hand axis like the trace.
                PlotChannelTrace marker = new PlotChannelTrace()
                {
                    Name = $"Marker {label}",
                    YAxisName = plot.YAxes[yAxis2ID].Name,
                    Color = trace.Color,
                };

                marker.Trace.Visible = false;
                marker.Markers.Visible = true;
                marker.Markers.Style = PlotMarkerStyle.Marker;
                marker.DrawCustomDataPointAttributes = false;
                marker.UserCanEdit = false;
                marker.UserCanMoveDataPoints = false;

                markers.Add(traceID, marker);
                plot.Channels.Add(marker);
            }
        }
    }
}
