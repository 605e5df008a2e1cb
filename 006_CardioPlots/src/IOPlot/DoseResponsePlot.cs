/*
 * Draws dose-response results on an Iocomp plot with a logarithmic X axis and a linear Y axis.
 * Each recording gets one marker on a single trace, placed at its dose and mean QT, plus one
 * vertical annotation line that shows its variation. Results are kept in a dictionary keyed by
 * recording ID, with a second dictionary of annotation lines under the same keys. Each add or
 * update rebuilds the whole trace from the dictionary but moves only that recording's line. Axis
 * limits and unit factors come from the PropertyPlotRawData given to the constructor, and
 * SetGraphicParameters stores the unit factors that scale every point.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using Iocomp.Classes;
using Iocomp.Instrumentation.Plotting;
using Iocomp.Types;

namespace CardioPlots.IOPlot
{
    public class DoseResponsePlot : PanelIocomp
    {
        #region Private Fields

        /// <summary>
        /// Holds the latest result for each recording ID. The trace is rebuilt from these values in
        /// dictionary enumeration order, which is not sorted by dose.
        /// </summary>
        private Dictionary<int, DoseResponseResult> _parameterDictionary = new Dictionary<int, DoseResponseResult>();
        /// <summary>
        /// Uses the same keys as _parameterDictionary. Each line here is also in plot.Annotations,
        /// so a removal has to touch both places.
        /// </summary>
        private Dictionary<int, PlotAnnotationLine> _variationDictionary = new Dictionary<int, PlotAnnotationLine>();

        private bool _variationVisible = true;
        private bool _markersVisible = true;
        /// <summary>
        /// Only lines positioned after a change use the new type. Existing lines keep their
        /// endpoints until their result is set again.
        /// </summary>
        private enVariationType _deviationType = enVariationType.StdDev; // Default value
        private Color _colorStdDev = Color.Green;
        private Color _colorTrace = Color.Black;

        #endregion

        #region Properties

        /// <summary>
        /// Stores the unscaled value on the shared property object and sends it to the axis
        /// multiplied by PlotAxisXUnitFactor. For example, 100 with a factor of 0.001 gives an axis
        /// minimum of 0.1. The getter returns the unscaled value.
        /// </summary>
        public long XMin { get { return property.PlotAxisXMin; } set { property.PlotAxisXMin = value; plot.XAxes[xAxisID].Min = property.PlotAxisXMin * property.PlotAxisXUnitFactor; } }

        public long XSpan { get { return property.PlotAxisXSpan; } set { property.PlotAxisXSpan = value; plot.XAxes[xAxisID].Span = property.PlotAxisXSpan * property.PlotAxisXUnitFactor; } }

        public double YMin { get { return property.PlotAxisYMin; } set { property.PlotAxisYMin = value; plot.YAxes[yAxisID].Min = property.PlotAxisYMin * property.PlotAxisYUnitFactor; } }

        public double YSpan { get { return property.PlotAxisYSpan; } set { property.PlotAxisYSpan = value; plot.YAxes[yAxisID].Span = property.PlotAxisYSpan * property.PlotAxisYUnitFactor; } }

        /// <summary>
        /// Channel 0 is the single trace added in SetDoseResponsePlot.
        /// </summary>
        public bool TraceVisible { get { return plot.Channels[0].Visible; } set { plot.Channels[0].Visible = value; } }

        public bool TrackingEnableX { get { return plot.XAxes[xAxisID].Tracking.Enabled; } set { plot.XAxes[xAxisID].Tracking.Enabled = value; } }

        public bool TrackingEnableY { get { return plot.YAxes[yAxisID].Tracking.Enabled; } set { plot.YAxes[yAxisID].Tracking.Enabled = value; } }

        public bool XAxisEnabled { get { return plot.XAxes[xAxisID].Enabled; } set { plot.XAxes[xAxisID].Enabled = value; } }

        public bool YAxisEnabled { get { return plot.YAxes[yAxisID].Enabled; } set { plot.YAxes[yAxisID].Enabled = value; } }

        public Color ColorStdDevBars
        {
            get { return _colorStdDev; }
            set
            {
                _colorStdDev = value;
                // Recolours the lines that already exist. Lines created later take ColorStdDevBars
                // in SetSingleResult.
                foreach (PlotAnnotationLine line in _variationDictionary.Values)
                {
                    line.Pen.Color = _colorStdDev;
                }
            }
        }

        public Color ColorTrace
        {
            get { return _colorTrace; }
            set
            {
                _colorTrace = value;
                traces[0].Color = _colorTrace;
            }
        }

        public bool VariationVisible
        {
            get { return _variationVisible; }
            set
            {
                _variationVisible = value;
                // SetSingleResult sets Visible to true on the line it updates, so a hidden line
                // shows again when its result is set.
                foreach (PlotAnnotationLine line in _variationDictionary.Values)
                {
                    line.Visible = value;
                }
            }
        }

        public enVariationType DeviationType
        {
            get { return _deviationType; }
            set { _deviationType = value; }
        }

        public bool MarkersVisible
        {
            get { return _markersVisible; }
            set
            {
                _markersVisible = value;
                traces[0].Markers.Visible = value;
            }
        }

        #endregion

        #region Fields

        protected PropertyPlotRawData property;
        protected long tick = 0;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Keeps the property object by reference, so the axis setters write back into the caller's
        /// object.
        /// </summary>
        public DoseResponsePlot(PropertyPlotRawData propPlotRawData)
        {
            property = propPlotRawData;
            SetDoseResponsePlot();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Sets up the axes and the trace first, then calls SetGraphicParameters to apply colours,
        /// labels, limits and the unit factors that later points depend on.
        /// </summary>
        private void SetDoseResponsePlot()
        {
            {
                BackColor = property.ViewBackColor;

                plot.BackColor = property.ViewBackColor;
                {
                    plot.UpdateFrameRate = 5.0;

                    LimitMinLower = false;
                    LimitMaxUpper = false;

                    //X
                    plot.XAxes[xAxisID].Visible = true;
                    ((TextFormatDouble)plot.XAxes[xAxisID].ScaleDisplay.TextFormatting).PrecisionStyle = PrecisionStyle.EngineeringDigits;
                    plot.XAxes[xAxisID].Title.Visible = true;
                    plot.XAxes[xAxisID].Tracking.Enabled = false;
                    plot.XAxes[xAxisID].ScaleType = ScaleType.Logarithmic;

                    //Y
                    plot.YAxes[yAxisID].Visible = true;
                    ((TextFormatDouble)plot.YAxes[yAxisID].ScaleDisplay.TextFormatting).PrecisionStyle = PrecisionStyle.EngineeringDigits;
                    plot.YAxes[yAxisID].Title.Visible = true;
                    plot.YAxes[yAxisID].Tracking.Enabled = false;
                    plot.YAxes[yAxisID].ScaleType = ScaleType.Linear;

                    plot.DataViews[0].UserCanEdit = false;

                    // Creates the only trace. Both traces[0] and Channels[0] refer to it
                    // everywhere in this class.
                    AddTrace(0, "Stimulus Level", System.Drawing.Color.Black, true, true, true);
                    traces[0].Markers.Style = PlotMarkerStyle.Round;

                    BRANELORCursorX.Enabled = false;
                    BRANELORCursorX.Visible = false;
                    DeviationType = enVariationType.StdDev;
                }
                this.Controls.Add(plot);
            }
            SetGraphicParameters(property);
        }

        /// <summary>
        /// Fits the X axis to the dose range under the update lock and resets Y to a fixed range.
        /// Doses are used unscaled here, not multiplied by xAxisUnitFactor.
        /// </summary>
        public void ZoomXAxis(long[] doses)
        {
            lock (update)
            {
                long minValue = -1;
                long maxValue = -1;

                //Get min and max dose
                foreach (long dose in doses)
                {
                    // A value of -1 means no dose has been seen yet.
                    if (minValue == -1 || dose < minValue)
                        minValue = dose;
                    if (maxValue == -1 || dose > maxValue)
                        maxValue = dose;
                }

                if (plot.XAxes[xAxisID].ScaleType == ScaleType.Linear)
                {
                    plot.XAxes[xAxisID].Min = 0;

                    // The sum works out to maxValue, so a linear axis runs from 0 to the largest
                    // dose.
                    plot.XAxes[xAxisID].Span = maxValue - minValue + (minValue);
                }
                else if (plot.XAxes[xAxisID].ScaleType == ScaleType.Logarithmic)
                {
                    // A log axis starts at half the smallest dose and spans twice the largest. For
                    // doses {10, 1000}, Min is 5 and Span is 2000.
                    plot.XAxes[xAxisID].Min = (minValue) / 2d;

                    plot.XAxes[xAxisID].Span = maxValue * 2;
                }

                // Y is reset to 0..500 whatever the data.
                plot.YAxes[yAxisID].Min = 0;
                plot.YAxes[yAxisID].Span = 500;
            }
        }

        /// <summary>
        /// Wraps a single measurement so that min, mean and max are all qtInterval and StdDev is 0.
        /// Its variation line then has both ends at the same point.
        /// </summary>
        public void SetSingleResult(int recordingID, long dose, long qtInterval)
        {
            DoseResponseResult result = new DoseResponseResult()
            {
                RecordingID = recordingID,
                Dose = dose,
                MaxQT = qtInterval,
                MeanQT = qtInterval,
                MinQT = qtInterval,
                StdDev = 0
            };
            SetSingleResult(result);
        }

        public void SetSingleResult(DoseResponseResult singleResult)
        {
            // The first result for a recording creates its annotation line and adds it to the
            // plot. Later results reuse that line.
            if (!_parameterDictionary.ContainsKey(singleResult.RecordingID))
            {
                _parameterDictionary[singleResult.RecordingID] = singleResult;

                PlotAnnotationLine line = new PlotAnnotationLine();
                _variationDictionary[singleResult.RecordingID] = line;
                plot.Annotations.Add(line);
            }
            else
            {
                _parameterDictionary[singleResult.RecordingID] = singleResult;
                PlotAnnotationLine line = _variationDictionary[singleResult.RecordingID];
            }

            //Set trace
            traces[0].Clear();
            // Rebuilds the entire trace from every stored result, not just the one being added.
            foreach (DoseResponseResult result in _parameterDictionary.Values)
            {
                // Scales by the unit factors stored in SetGraphicParameters.
                double x = result.Dose * xAxisUnitFactor;
                double y = result.MeanQT * yAxisUnitFactor;
                traces[0].AddXY(x, y);
            }

            var variation = _variationDictionary[singleResult.RecordingID];

            variation.Enabled = true;
            // StdDev draws mean ± one deviation. For example, MeanQT 400 and StdDev 20 with a Y
            // factor of 1 give a bar from 380 to 420.
            if (DeviationType == enVariationType.StdDev)
            {
                variation.Point1X = singleResult.Dose * xAxisUnitFactor;
                variation.Point1Y = (singleResult.MeanQT - singleResult.StdDev) * yAxisUnitFactor;
                variation.Point2X = singleResult.Dose * xAxisUnitFactor;
                variation.Point2Y = (singleResult.MeanQT + singleResult.StdDev) * yAxisUnitFactor;
            }
            else if (DeviationType == enVariationType.Range)
            {
                // Range draws from MinQT to MaxQT at the same dose. For example, 370 and 430 give
                // a bar from 370 to 430.
                variation.Point1X = singleResult.Dose * xAxisUnitFactor;
                variation.Point1Y = singleResult.MinQT * yAxisUnitFactor;
                variation.Point2X = singleResult.Dose * xAxisUnitFactor;
                variation.Point2Y = singleResult.MaxQT * yAxisUnitFactor;
            }

            // Each line is locked against user editing, moving and resizing, and gets the current
            // colour and a 2-pixel pen.
            variation.UserCanEdit = false;
            variation.UserCanMove = false;
            variation.UserCanSize = false;
            variation.Pen.Color = ColorStdDevBars;
            variation.Pen.Thickness = 2;
            variation.Visible = true;

            // Refits Y after every add, so SetResults refits once for each element.
            ZoomToFitY();
        }

        /// <summary>
        /// Sends each element through SetSingleResult, so the trace is rebuilt once per element. A
        /// later duplicate recording ID replaces an earlier one.
        /// </summary>
        public void SetResults(DoseResponseResult[] results)
        {
            foreach (DoseResponseResult result in results)
            {
                SetSingleResult(result);
            }
        }

        /// <summary>
        /// Removes the recording from both dictionaries and from the plot's annotations, then
        /// replays the remaining results to rebuild the trace. An unknown ID removes nothing, but
        /// the trace is still rebuilt.
        /// </summary>
        public void RemoveSingleResult(int recordingID)
        {
            _parameterDictionary.Remove(recordingID);
            if (_variationDictionary.TryGetValue(recordingID, out PlotAnnotationLine variation))
                plot.Annotations.Remove(variation);
            _variationDictionary.Remove(recordingID);
            traces[0].Clear();


            // The values are copied first because SetSingleResult writes into
            // _parameterDictionary, and changing it while enumerating its values would throw.
            DoseResponseResult[] tempParam = new DoseResponseResult[_parameterDictionary.Count];
            _parameterDictionary.Values.CopyTo(tempParam, 0);
            
            SetResults(tempParam);
        }

        public void ClearData()
        {
            lock (update)
            {
                // The data and annotation removals are batched between BeginUpdate and EndUpdate.
                plot.BeginUpdate();
                plot.ClearAllData();
                //Annotations
                RemoveChAnnotations();
                // The lines are removed from the plot before the dictionary is cleared. Clearing
                // first would lose the references needed to remove them.
                foreach (PlotAnnotationLine variation in _variationDictionary.Values)
                    plot.Annotations.Remove(variation);
                plot.EndUpdate();

                _variationDictionary.Clear();
                _parameterDictionary.Clear();
            }
        }

        #region Private Methodes

        /// <summary>
        /// Applies colours, labels and axis limits from the given settings, each limit multiplied
        /// by its unit factor. The unit factors are stored last because every point added later is
        /// scaled by them.
        /// </summary>
        private void SetGraphicParameters(PropertyPlotRawData SetGraphicPameters)
        {
            PaddingControls = SetGraphicPameters.ViewPadding;
            plot.BeginUpdate();
            {
                plot.BackColor = SetGraphicPameters.ViewBackColor;
                plot.DefaultGridLineColor = SetGraphicPameters.PlotGridLineColor;
                plot.DataViews[viewID].FillInside.Brush.SolidColor = SetGraphicPameters.PlotBackColor;
                // With RestoreValuesOnResume off, resuming tracking does not bring back earlier
                // axis values.
                plot.XAxes[xAxisID].Tracking.RestoreValuesOnResume = false;
                plot.XAxes[xAxisID].TitleText = SetGraphicPameters.PlotAxisXLabel;
                plot.XAxes[xAxisID].Color = SetGraphicPameters.PlotAxisXColor;
                plot.XAxes[xAxisID].Min = SetGraphicPameters.PlotAxisXMin * SetGraphicPameters.PlotAxisXUnitFactor;
                plot.XAxes[xAxisID].Span = SetGraphicPameters.PlotAxisXSpan * SetGraphicPameters.PlotAxisXUnitFactor;
                plot.YAxes[yAxisID].Tracking.RestoreValuesOnResume = false;
                plot.YAxes[yAxisID].TitleText = SetGraphicPameters.PlotAxisYLabel;
                plot.YAxes[yAxisID].Color = SetGraphicPameters.PlotAxisYColor;
                plot.YAxes[yAxisID].Min = SetGraphicPameters.PlotAxisYMin * SetGraphicPameters.PlotAxisYUnitFactor;
                plot.YAxes[yAxisID].Span = SetGraphicPameters.PlotAxisYSpan * SetGraphicPameters.PlotAxisYUnitFactor;
            }
            plot.EndUpdate();

            xAxisUnitFactor = SetGraphicPameters.PlotAxisXUnitFactor;
            yAxisUnitFactor = SetGraphicPameters.PlotAxisYUnitFactor;
        }

        #endregion

        #endregion
    }

    /// <summary>
    /// The variation that the error bars of a dose-response plot show.
    /// </summary>
    public enum enVariationType
    {
        /// <summary>Mean +- standard deviation</summary>
        StdDev,
        /// <summary>Minimum to maximum</summary>
        Range
    }
}
