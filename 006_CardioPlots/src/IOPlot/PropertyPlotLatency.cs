using System;
using System.Drawing;
using System.Windows.Forms;
using CaldaNor;

namespace CardioPlots.IOPlot
{
    /// <summary>Provides the visualization as a plot and sets properties for it</summary>
    public class PropertyPlotLatency : PropertyGUI
    {
        /// <summary>Contains the ranges of the X-axis that are selectable.</summary>
        string[] intervalTestRanges =
            {
                "0 μs", 
                "1 s", 
                "10 s",
                "30 s",
                "1 min", 
                "10 min", 
                "30 min", 
                "10 ms"
            };

        /// <summary>Contains the ranges of the Y-axis that are selectable.</summary>
        string[] yAxisRanges =    
            {
                "4000 s",
                "5000 s",
                "6000 s",
                "7000 s",
                "8000 s",
                "9000 s",
                "10000 s",
                "12000 s",
                "1 h"
            };
        /// <summary>Contains the range of the X-axis that should be shown.</summary>
        string _selectionX = "30 min";
        
        /// <summary>Contains the range of the Y-axis that should be shown.</summary>
        string _selectionY = "9000 s";

        /// <summary>Channel index of data provider</summary>
        private int _chIDReference = -1;

        /// <summary>Channel ID of data provider</summary>
        private int _chID = -1;

        /// <summary>Constructor for initialization.</summary>
        public PropertyPlotLatency()
        {
            this._chIDReference = 0;
            this._chID = 1;

            ViewPadding = new Padding(0, 0, 0, 0);
            PlotBackColor = Color.White;

            XSelection = _selectionX;
            YSelection = _selectionY;
            
            PlotAxisXLabel = "Time [s]";
            PlotAxisXUnitFactor = 0.000001;

            PlotAxisYLabel = "Latency [ms]";
            PlotAxisYUnitFactor = 0.001;
        }

        /// <summary>Provides property.
        /// The dropped-down list shows the selectable ranges of the X-axis.</summary>
        public string[] XRanges
        {
            get { return intervalTestRanges; }
        }
        /// <summary>Provides property.
        /// The dropped-down list shows the selectable ranges of the Y-axis.</summary>
        public string[] YRanges
        {
            get { return yAxisRanges; }
        }

        /// <summary>Provides property.
        /// This is the selected range of the X-axis.
        /// </summary>
        public string XSelection
        {
            get { return _selectionX; }
            set 
            {
                _selectionX = value;

                // Update Plot Axis X
                long lngPlotXSpan = CaldaNor.Convert.Time(_selectionX);
                PlotAxisXMin = 0;
                PlotAxisXSpan = lngPlotXSpan;

                if (_selectionX.Contains("μs"))
                {
                    // Adjust X-range to float of specified unit
                    PlotAxisXUnitFactor = 0.000001;
                }
            }
        }

        /// <summary>Provides property.
        /// This is the selected range of the Y-axis.
        /// </summary>
        public string YSelection
        {
            get { return _selectionY; }
            set
            {
                _selectionY = value;

                // Update Plot Axis Y
                long lngPlotYSpan = CaldaNor.Convert.Time(_selectionY);
                PlotAxisYMin = 0;   // 0 µs
                PlotAxisYSpan = lngPlotYSpan;

                if (_selectionY.Contains("ms"))
                {
                    PlotAxisYUnitFactor = 0.001;
                }
            }
        }
        
        /// <summary>Provides property.
        /// This is the selected channel to display data from.
        /// </summary>
        public int ChIDReference
        {
             get { return _chIDReference; }
             set { _chIDReference = value; }
        }
       
        /// <summary>Provides property.
        /// This is the selected channel id to spike detector (soma).
        /// </summary>
        public int ChID
        {
             get { return _chID; }
             set { _chID = value; }
        }
    }
}
