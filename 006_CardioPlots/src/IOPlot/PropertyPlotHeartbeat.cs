using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace CardioPlots.IOPlot
{
    /// <summary>Provides the visualization as a plot and sets properties for it</summary>
    public class PropertyPlotHeartbeat : PropertyGUI
    {
        /// <summary>Contains the units that are selectable.</summary>
        private List<string> _units = new List<string>();
        /// <summary>Contains the unit that should be shown.
        /// If it does not contain one of the member in _units,
        /// then the unit is not changed.
        /// </summary>
        private string _selectedUnit = "";

        /// <summary>Channel index of data provider</summary>
        private int chID = -1;

        /// <summary>Constructor for initialization</summary>
        public PropertyPlotHeartbeat()
        {
            _units.Add("bpm");
            _units.Add("hm");

            PlotAxisYUnitFactor = 1;
            PlotAxisYMin = 0;
            PlotAxisYSpan = 1000;
            SelectedUnit = "bpm";

            this.chID = 0;

            ViewPadding = new Padding(0, 0, 0, 0);
            PlotBackColor = Color.White;

            PlotAxisXLabel = "Time [s]";
            PlotAxisXMin = 0;
            PlotAxisXSpan = 30000000;
            PlotAxisXUnitFactor = 0.000001;
        }

        /// <summary>Provides property.
        /// The dropped-down list shows the members of list _units.
        /// The member that is contained in _selectedUnit is highlighted.</summary>
        public List<string> Units 
        {
            get { return _units; }
        }

        /// <summary>Provides property.
        /// This is the unit of the selected plot parameter and 
        /// it should be contained in the list _units.
        /// </summary>
        public string SelectedUnit 
        {
            get { return _selectedUnit; }
            set 
            {
                _selectedUnit = value;

                if (_selectedUnit.Contains("bpm"))
                {
                    // Unit of plotted parameter
                    PlotAxisYLabel = "Heartbeat";
                    // Min of plotted parameter
                    PlotAxisYMin = 0;
                    // Span of plotted parameter
                    PlotAxisYSpan = 50000;
                    // Adjust Y-range to float of specified unit
                    PlotAxisYUnitFactor = 0.001;
                }
                else if (_selectedUnit.Contains("hm"))
                {
                    // Unit of plotted parameter
                    PlotAxisYLabel = "Hz [1/min]";
                    // Min of plotted parameter
                    PlotAxisYMin = 0;
                    // Span of plotted parameter
                    PlotAxisYSpan = 5;
                    // Adjust Y-range to float of specified unit
                    PlotAxisYUnitFactor = 1;
                }
            }
        }
        
        /// <summary>Provides property.
        /// This is the selected channel to display data from.
        /// </summary>
        public int ChID
        {
             get { return chID; }
             set { chID = value; }
        }
    }
}
