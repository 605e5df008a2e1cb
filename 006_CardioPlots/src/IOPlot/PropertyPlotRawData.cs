using System;
using System.Drawing;
using System.Windows.Forms;

namespace CardioPlots.IOPlot
{
    /// <summary>
    /// Provides the visualization as a plot and sets properties for it
    /// </summary>
    public class PropertyPlotRawData : PropertyGUI
    {
        // Provides event for switching the channel
        public class SwitchedChannelEventArgs : EventArgs
        {
            private int _chID;
            public SwitchedChannelEventArgs(int chID)
            {
                this._chID = chID;
            }
            public int ChID
            {
                get { return _chID; }
            }
        }

        public delegate void SwitchedChannelEventHandler(object sender, SwitchedChannelEventArgs e);

        /// <summary>Channel number</summary>
        int _chID;
        
        /// <summary>Contains the ranges of the X-axis that are selectable.</summary>
        string[] xAxisRange =
            {
                "0 μs", 
                "1 s", 
                "10 s",
                "30 s",
                "1 min", 
                "10 min", 
                "30 min"
            };

        /// <summary>Contains the ranges of the Y-axis that are selectable.</summary>
        string[] yAxisRange =
            {
                "1 mV",
                "100 µV",
                "50 µV",
                "40 µV",
                "30 µV",
                "20 µV",
                "10 µV",
                "5 µV",
                "2500 µV",
                "1500 µV",
                "1000 µV",
                "500 µV"
            };
        /// <summary>Contains the range of the X-axis that should be shown.</summary>
        string _xSelect = "30 s";

        /// <summary>Contains the range of the Y-axis that should be shown.</summary>
        string _ySelect = "2500 µV";

        /// <summary>Current (time) stamp of cursor - moves with mouse and tracking</summary>
        long cursorXTimeStamp = 0;

        /// <summary>Start of interval for which data to be saved</summary>
        long cursorXIntervalTimeStamp1 = 0;

        /// <summary>End of interval for which data to be saved</summary>
        long cursorXIntervalTimeStamp2 = 1000000;

        /// <summary>X Axis Span in μs</summary>
        long _xAxisSpan = 10000;
        
        /// <summary>In this event, an update of another GUI may be caused.</summary>
        public event SwitchedChannelEventHandler EvtSwitchedChannel;

        /// <summary>Constructor for initialization</summary>
        public PropertyPlotRawData()
        {
            this._xAxisSpan = 10000;

            XSelection = _xSelect;

            YSelection = _ySelect;

            ViewPadding = new Padding(0, 0, 0, 0);
            PlotBackColor = Color.White;

            PlotAxisXLabel = "Time [s]";

            PlotAxisYLabel = "Voltage [μV]";

            this._chID = 0;

            this.cursorXTimeStamp = 0;
            this.cursorXIntervalTimeStamp1 = 0;
            this.cursorXIntervalTimeStamp2 = 1000000;
        }
        
        /// <summary>Provides property.</summary>
        public int ChID
        {
            get { return _chID; }
            set
            {
                this._chID = value;

                // Send event, other GUI may react
                if (EvtSwitchedChannel != null)
                {
                    this.EvtSwitchedChannel(this, new SwitchedChannelEventArgs(this._chID));
                }
            }
        }

        /// <summary>Provides property.
        /// The dropped-down list shows the selectable ranges of the X-axis.</summary>
        public string[] XRanges
        {
            get { return xAxisRange; }
        }
        /// <summary>Provides property.
        /// The dropped-down list shows the selectable ranges of the Y-axis.</summary>
        public string[] YRanges
        {
            get { return yAxisRange; }
        }
        
        /// <summary>Provides property.
        /// This is the selected range of the X-axis.
        /// </summary>       
        public string XSelection
        {
            get { return _xSelect; }
            set
            {
                _xSelect = value;

                // Update Plot Axis X
                long lngPlotXSpan = CaldaNor.Convert.Time(_xSelect);
                PlotAxisXMin = 0;   // μs
                PlotAxisXSpan = lngPlotXSpan;

                if (_xSelect.Contains("μs"))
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
            get { return _ySelect; }
            set
            {
                // Update Plot Axis Y
                _ySelect = value;
                double lngPlotYSpan = CaldaNor.Convert.Voltage(_ySelect, -9);
                PlotAxisYMin = -(lngPlotYSpan / 2);  // -Span/2
                PlotAxisYSpan = lngPlotYSpan;        // Span Factor

                if (_ySelect.Contains("µV"))
                {
                    // Adjust Y-label to float of specified unit
                    PlotAxisYLabel = "Voltage [μV]";
                    // Adjust Y-range to float of specified unit
                    PlotAxisYUnitFactor = 0.001;    
                }
            }
        }
        
        /// <summary>Provides property.</summary>
        public long CursorXTimeStamp
        {
            get { return cursorXTimeStamp; }
            set { this.cursorXTimeStamp = value; }
        }
     
        /// <summary>Provides property.</summary>
        public long CursorXIntervalTimeStamp1
        {
            get { return cursorXIntervalTimeStamp1; }
            set { this.cursorXIntervalTimeStamp1 = value; }
        }

        /// <summary>Provides property.</summary>
        public long CursorXIntervalTimeStamp2
        {
            get { return cursorXIntervalTimeStamp2; }
            set { this.cursorXIntervalTimeStamp2 = value; }
        }

        /// <summary>Provides property.</summary>
        public long XSpan
        {
            get { return _xAxisSpan; }
            set { _xAxisSpan = value; }
        }
    }
}
