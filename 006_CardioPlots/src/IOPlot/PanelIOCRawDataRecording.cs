using System;
using System.Drawing;
using System.Windows.Forms;
using Iocomp.Classes;
using Iocomp.Types;
using CaldaNor;

namespace CardioPlots.IOPlot
{
    /// <summary>Provides a panel, that inherits from PanelIOCRawData.
    /// The panel provides a toolstrip with 
    /// - buttons for zooming and resetting the zoomed view;
    /// - buttons for autoscale of the minimum and the maximum of the Y-axis;
    /// - a numeric up down box for the minimum of the Y-axis;
    /// - a numeric up down box for the maximum of the Y-axis;
    /// - a button which shows or hides the toolstrip of the base class.
    /// The minimum is set by the value of the event EvtMin. The maximum is set by the value of the event EvtMax.
    /// </summary>
    public class PanelIOCRawDataRecording : PanelIOCRawData
    {
        /// <summary>Button for the number of samples</summary>
        private ToolStripButton toolStripButtonNoOfSamples;
        /// <summary>Button for starting the zoom box</summary>
        private ToolStripButton toolStripButtonThreshold;
        /// <summary>Button for resetting the zoomed view</summary>
        private ToolStripButton toolStripButtonDerivative;
        /// <summary>Toolstrip seperator</summary>
        private ToolStripSeparator toolStripSeparatorTestMode;
        /// <summary>Checkbox for autoscaling the minimum of the Y-axis</summary>
        private ToolStripButton toolStripButtonYAutoscale;
        /// <summary>Checkbox for autoscaling the maximum of the Y-axis</summary>
        private ToolStripButton toolStripButtonZoom;
        /// <summary>Minium Y axis</summary>
        private ToolStripNumericUpDownUnit toolStripNumericUpDownUnitYMin;
        /// <summary>Maximum Y axis</summary>
        private ToolStripNumericUpDownUnit toolStripNumericUpDownUnitYMax;
        /// <summary>Toolstrip separator</summary>
        private ToolStripSeparator toolStripSeparator8;
        /// <summary>Button for showing or hiding the toolstrip of the base class</summary>
        private ToolStripButton toolStripButtonReset;
        /// <summary>private variable for storing the XMin</summary>
        private double resetXMin;
        /// <summary>private variable for storing the XSpan</summary>
        private double resetXSpan;
        /// <summary>private variable for storing the YMin</summary>
        private double resetYMin;
        /// <summary>private variable for storing the YSpan</summary>
        private double resetYSpan;
        
        private decimal valueIncrement = 100M;

        private decimal storeYMin;

        /// <summary>Constructor of the class for initialization of the GUI</summary>
        /// <param name="propPlotRawData">Gives the instance for the selected raw data.</param>
        public PanelIOCRawDataRecording(PropertyPlotRawData propPlotRawData)
            : base(propPlotRawData)
        {
            initializeUI();

            // Assign event handlers
            this.EvtMin +=new MinMaxEventHandler(onUpdateMinValue);
            this.EvtMax +=new MinMaxEventHandler(onUpdateMaxValue);
            
            // Set now initial values
            onUpdateMinValue(this, new MinMaxEventArgs(propPlotRawData.PlotAxisYMin));
            onUpdateMaxValue(this, new MinMaxEventArgs(propPlotRawData.PlotAxisYMin + propPlotRawData.PlotAxisYSpan));
         }

        /// <summary>Initializes the GUI.</summary>
        private void initializeUI() 
        {
            DownSampling = false;

            // Creating toolstrips
            int IDToolStrip = this.AddToolStrip(DockStyle.Bottom, false);

            //Recording
            this.toolStripButtonNoOfSamples = new ToolStripButton();
            this.toolStripButtonNoOfSamples.ToolTipText = "Select to show the no of Samples and no of Events in the Title";
            this.toolStripButtonNoOfSamples.Image = Properties.Resources.plot_no_of_samples;
            this.toolStripButtonNoOfSamples.Click += new EventHandler(OnRecording);
            this.AddToolStripItem(IDToolStrip, this.toolStripButtonNoOfSamples);

            //Threshold
            this.toolStripButtonThreshold = new ToolStripButton();
            this.toolStripButtonThreshold.ToolTipText = "Toggle Zoombox for displaying a selected range";
            this.toolStripButtonThreshold.Image = Properties.Resources.zoom_selection;
            this.toolStripButtonThreshold.Click += new EventHandler(OnToggleZoomBox);
            this.AddToolStripItem(IDToolStrip, this.toolStripButtonThreshold);

            //Spike Derivative
            this.toolStripButtonDerivative = new ToolStripButton();
            this.toolStripButtonDerivative.ToolTipText = "Reset to original / unzoomed view";
            this.toolStripButtonDerivative.Image = Properties.Resources.arrow_in;
            this.toolStripButtonDerivative.Click += new EventHandler(OnReset);
            this.AddToolStripItem(IDToolStrip, this.toolStripButtonDerivative);

            this.toolStripSeparatorTestMode = new ToolStripSeparator();
            this.AddToolStripItem(IDToolStrip, this.toolStripSeparatorTestMode);

            this.toolStripButtonYAutoscale = new ToolStripButton();
            this.toolStripButtonYAutoscale.ToolTipText = "Toogle Y-autoscale for displaying minimum and maximum Y-data range";
            this.toolStripButtonYAutoscale.Image = Properties.Resources.auto_scale;
            this.toolStripButtonYAutoscale.Click += new EventHandler(OnToggleYAutoScale);
            this.AddToolStripItem(IDToolStrip, this.toolStripButtonYAutoscale);

            
            // YMin
            this.toolStripNumericUpDownUnitYMin = new ToolStripNumericUpDownUnit();
            this.toolStripNumericUpDownUnitYMin.NumericUpDownUnit.ReadOnly = false;
            this.toolStripNumericUpDownUnitYMin.AutoSize = false;
            this.toolStripNumericUpDownUnitYMin.Size = new System.Drawing.Size(70, 18);
            this.toolStripNumericUpDownUnitYMin.ToolTipText = "Minimum of the value";
            this.toolStripNumericUpDownUnitYMin.NumericUpDownUnit.Unit = "µV";
            this.toolStripNumericUpDownUnitYMin.NumericUpDownUnit.BorderStyle = BorderStyle.None;
            this.toolStripNumericUpDownUnitYMin.NumericUpDownUnit.Maximum = 100000;
            this.toolStripNumericUpDownUnitYMin.NumericUpDownUnit.Minimum = -100000;
            this.toolStripNumericUpDownUnitYMin.NumericUpDownUnit.Value = -1000M;
            this.toolStripNumericUpDownUnitYMin.NumericUpDownUnit.Increment = valueIncrement;
            this.toolStripNumericUpDownUnitYMin.NumericUpDownUnit.ValueChanged += new EventHandler(OnValueChangedMin);
            this.AddToolStripItem(IDToolStrip, this.toolStripNumericUpDownUnitYMin);


            this.toolStripButtonZoom = new ToolStripButton();
            this.toolStripButtonZoom.ToolTipText = "Toogle Y-autoscale for displaying the maximum Y-data range";
            this.toolStripButtonZoom.Image = Properties.Resources.auto_scale;
            this.toolStripButtonZoom.Click += new EventHandler(OnToggleYMaxAutoScale);
            this.AddToolStripItem(IDToolStrip, this.toolStripButtonZoom);
           
            // YMax
            this.toolStripNumericUpDownUnitYMax = new ToolStripNumericUpDownUnit();
            this.toolStripNumericUpDownUnitYMax.NumericUpDownUnit.ReadOnly = false;
            this.toolStripNumericUpDownUnitYMax.AutoSize = false;
            this.toolStripNumericUpDownUnitYMax.Size = new System.Drawing.Size(70, 18);
            this.toolStripNumericUpDownUnitYMax.ToolTipText = "Maximum of the value";
            this.toolStripNumericUpDownUnitYMax.NumericUpDownUnit.Unit = "µV";
            this.toolStripNumericUpDownUnitYMax.NumericUpDownUnit.BorderStyle = BorderStyle.None;
            this.toolStripNumericUpDownUnitYMax.NumericUpDownUnit.Maximum = 100000;
            this.toolStripNumericUpDownUnitYMax.NumericUpDownUnit.Minimum = -100000;
            this.toolStripNumericUpDownUnitYMax.NumericUpDownUnit.Value = 0;
            this.toolStripNumericUpDownUnitYMax.NumericUpDownUnit.Increment = valueIncrement;
            this.toolStripNumericUpDownUnitYMax.NumericUpDownUnit.ValueChanged += new EventHandler(OnValueChangedMax);
            this.AddToolStripItem(IDToolStrip, this.toolStripNumericUpDownUnitYMax);

            
            //Separator
            this.toolStripSeparator8 = new ToolStripSeparator();
            this.AddToolStripItem(IDToolStrip, this.toolStripSeparator8);

            this.toolStripButtonReset = new ToolStripButton();
            this.toolStripButtonReset.ToolTipText = "Show or hide the plot toolbar";
            this.toolStripButtonReset.Image = Properties.Resources.arrow_in;
            this.toolStripButtonReset.Click += new EventHandler(onSelectHideToolstrip);
            this.AddToolStripItem(IDToolStrip, this.toolStripButtonReset); 
        }

        /// <summary>Updates the event min in the case of a change.</summary>
        private void onUpdateMinValue(object sender, MinMaxEventArgs e)
        {
            double dblMinimumDefault = 0.05;

            int intEventData = (int)(e.Value * yAxisUnitFactor);
            
            intEventData = (int)(System.Math.Floor(((double)intEventData - System.Math.Abs((double)intEventData * dblMinimumDefault)) / 100));

            this.toolStripNumericUpDownUnitYMin.NumericUpDownUnit.Value = (decimal)(intEventData * 100);

            this.YMin = (double)this.toolStripNumericUpDownUnitYMin.NumericUpDownUnit.Value / yAxisUnitFactor;
            this.YSpan = (double)(this.toolStripNumericUpDownUnitYMax.NumericUpDownUnit.Value - this.toolStripNumericUpDownUnitYMin.NumericUpDownUnit.Value) / yAxisUnitFactor;
        }
        
        /// <summary>Updates the max event value in the case of a change.</summary>
        private void onUpdateMaxValue(object sender, MinMaxEventArgs e)
        {
            double dblSpanMaximumDefault = 0.05;

            int intEventData = (int)(e.Value * yAxisUnitFactor);

            intEventData = (int)(System.Math.Ceiling(((double)intEventData + System.Math.Abs((double)intEventData * dblSpanMaximumDefault)) / 100));

            this.toolStripNumericUpDownUnitYMax.NumericUpDownUnit.Value = (decimal)(intEventData * 100);

            this.YMin = (double)this.toolStripNumericUpDownUnitYMin.NumericUpDownUnit.Value / yAxisUnitFactor;
            this.YSpan = (double)(this.toolStripNumericUpDownUnitYMax.NumericUpDownUnit.Value - this.toolStripNumericUpDownUnitYMin.NumericUpDownUnit.Value) / yAxisUnitFactor;
        }

        /// <summary>Method on button for recording click.</summary>
        private void OnRecording(object sender, EventArgs e)
        {
        }

        // this toggles the autoscale of the Y-axis minimum
        /// <summary>Switch to autoscale of the waveform.</summary>
        private void OnToggleYAutoScale(object sender, EventArgs e)
        {
            toolStripButtonYAutoscale.Checked = !toolStripButtonYAutoscale.Checked;

            // switching on 
            if (toolStripButtonYAutoscale.Checked == true)
            {
                plot.YAxes[yAxisID].Tracking.Enabled = true;

                toolStripNumericUpDownUnitYMin.Enabled = false;
                
                enableMin = true;

                if (toolStripButtonZoom.Checked == true)
                {
                    plot.YAxes[yAxisID].Tracking.Style = PlotTrackingStyle.ExpandCollapse;
                }
                else
                {
                    plot.YAxes[yAxisID].Tracking.Style = PlotTrackingStyle.Minimum;
                }  
            }
            else
            {
                toolStripNumericUpDownUnitYMin.Enabled = true;
                
                enableMin = false;

                // switching off 
                if (toolStripButtonZoom.Checked == true)
                {
                    plot.YAxes[yAxisID].Tracking.Style = PlotTrackingStyle.Maximum;
                }
                else
                {
                    plot.YAxes[yAxisID].Tracking.Enabled = false;
                }   
            }
            
        }

        // this toggles the autoscale of the Y-axis maximum
        /// <summary>Switch to autoscale of the maximum of the waveform.</summary>
        private void OnToggleYMaxAutoScale(object sender, EventArgs e)
        {
            toolStripButtonZoom.Checked = !toolStripButtonZoom.Checked;

            // switching on 
            if (toolStripButtonZoom.Checked == true)
            {
                plot.YAxes[yAxisID].Tracking.Enabled = true;

                toolStripNumericUpDownUnitYMax.Enabled = false;

                enableMax = true;

                if (toolStripButtonYAutoscale.Checked == true)
                {
                    plot.YAxes[yAxisID].Tracking.Style = PlotTrackingStyle.ExpandCollapse;
                }
                else
                {
                    plot.YAxes[yAxisID].Tracking.Style = PlotTrackingStyle.Maximum;
                }
            }
            else
            {
                toolStripNumericUpDownUnitYMax.Enabled = true;

                enableMax = false;

                // switching off 
                if (toolStripButtonYAutoscale.Checked == true)
                {
                    plot.YAxes[yAxisID].Tracking.Style = PlotTrackingStyle.Minimum;
                }
                else
                {
                    plot.YAxes[yAxisID].Tracking.Enabled = false;
                }
            }
        }
        
        // toggle zoom 
        private void OnToggleZoomBox(object sender, EventArgs e)
        {
            if (toolStripButtonThreshold.Checked == false)
            {
                toolStripButtonThreshold.Checked = true;

                // store local values of XAxis and YAxis data
                resetXMin = plot.XAxes[xAxisID].Min;
                resetXSpan = plot.XAxes[xAxisID].Span;
                resetYMin = plot.YAxes[yAxisID].Min;
                resetYSpan = plot.YAxes[yAxisID].Span;

                plot.ToolBarAdapter.DoButtonClickZoomBox();
            }
        }

        private void OnReset(object sender, EventArgs e)
        {
            // reset XAxis
            if (toolStripButtonThreshold.Checked == true)
            {
                toolStripButtonThreshold.Checked = false;

                plot.XAxes[xAxisID].Min = resetXMin;
                plot.XAxes[xAxisID].Span = resetXSpan;
                plot.YAxes[yAxisID].Min = resetYMin;
                plot.YAxes[yAxisID].Span = resetYSpan;

                plot.ToolBarAdapter.DoButtonClickZoomBox();
            }
        }
        
        /// <summary>Toogle Y Axis Min</summary>
        private void OnValueChangedMin(object sender, EventArgs e)
        {
            double difference = this.YMin - (double)((NumericUpDownUnit)sender).Value / this.yAxisUnitFactor;
            double temp = this.YSpan + difference;

            if (temp < (double)valueIncrement / this.yAxisUnitFactor)
            {
                ((NumericUpDownUnit)sender).Value = (decimal)(this.YMin * this.yAxisUnitFactor);
            }
            else
            {
                this.YMin = (double)((NumericUpDownUnit)sender).Value / this.yAxisUnitFactor;
                this.YSpan = temp;
            }
        }

        /// <summary>Toogle Y Axis Max</summary>
        private void OnValueChangedMax(object sender, EventArgs e)
        {
            double difference = (this.YMin + this.YSpan) - (double)((NumericUpDownUnit)sender).Value / this.yAxisUnitFactor;           
            double temp = this.YSpan - difference;

            if (temp < (double)valueIncrement / this.yAxisUnitFactor)
            {
                ((NumericUpDownUnit)sender).Value = storeYMin;
            }
            else
            {
                this.storeYMin = ((NumericUpDownUnit)sender).Value;
                this.YSpan = temp;
            }
        }

        /// <summary>Method switches on and off the 
        /// (base class) toolstrip on the bottom.
        /// </summary>
        private void onSelectHideToolstrip(object sender, EventArgs e)
        {
            if (this.toolStripButtonReset.CheckState == CheckState.Unchecked)
            {
                // Checkboard
                this.toolStripButtonReset.CheckState = CheckState.Checked;
                // Show IOC Toolstrip
                this.IocompToolStripVisible = true;
            }
            else
            {
                // Checkboard
                this.toolStripButtonReset.CheckState = CheckState.Unchecked;
                // Hide IOC Toolstrip
                this.IocompToolStripVisible = false;
            }
        }




    }
}
