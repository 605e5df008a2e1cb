using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace CardioPlots.IOPlot
{
    /// <summary>
    /// Provides the properties for the plot of offline parameters.
    /// </summary>
    public class PropertyPlotOfflineParameter : PropertyGUI
    {
        /// <summary>Contains the offline parameter.</summary>
        List<string> offlineParameter = new List<string>();
        /// <summary>Contains the selected offline parameter.</summary>
        string selectedParameter = "";

        /// <summary>
        /// Constructor for initialization.
        /// </summary>
        public PropertyPlotOfflineParameter()
        {
            // Init arrays
            PlotParameter = new List<string>();

            SelectedPlotParameter = "";
            
            // Drawing
            ViewPadding = new Padding(0, 0, 0, 0);
            PlotBackColor = Color.White;

            // Axis X
            PlotAxisXMin = 0;
            PlotAxisXSpan = 10 * 1000 * 1000;
            PlotAxisXLabel = "";
            PlotAxisXUnitFactor = 0.000001;

            // Axis Y
            PlotAxisYMin = 0;
            PlotAxisYSpan = 10000;
            PlotAxisYLabel = "";
            PlotAxisYUnitFactor = 0.001;
            
        }
        
        /// <summary>Sets the available plot parameter into a list.</summary>
        public List<string> PlotParameter
        {
            get
            {
                return offlineParameter;
            }
            set
            {
                offlineParameter = value;
            }
        }

        /// <summary>Sets a parameter for plotting.</summary>
        public string SelectedPlotParameter 
        { 
            get
            {
                return selectedParameter;
            }
            set
            {
                selectedParameter = value;
            }
        }
    }
}
