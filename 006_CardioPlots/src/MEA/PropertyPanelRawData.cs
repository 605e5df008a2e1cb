/*
 * Holds the property set for a raw-data panel, offering fixed lists of time and voltage ranges for
 * the axes. Choosing a range through XSelection or YSelection stores the label and immediately
 * turns it into the inherited plot axis minimum and span. The constructor replays the default
 * selections through those setters, so the axes are set before any user choice is made.
 */
using System;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Drawing;

namespace CardioPlots.MEA
{
    public class PropertyPanelRawData : PropertyGUI
    {
        /// <summary>
        /// XRanges and YRanges return these arrays themselves, not copies, so a caller that edits
        /// an entry changes the lists every later reader sees.
        /// </summary>
        string[] XSTime = new string[] { "10ms", "50ms", "100ms", "500ms","1s","5s","10s"};
        string[] YVolt = new string [] { "100uV","500uV", "1mV", "5mV", "10mV", "20mV", "30mV", "40mV", "50mV", "60mV", "70mV", "80mV", "90mV", "100mV", "1V", "2V", "3V", "4V", "5V" };
        string selectXValue = "500ms";
        string selectYValue = "50mV";

        private bool showXControl;
        private bool showYControl;
        private bool showExcludeControl;

        public bool ShowXAxisControl { get { return showXControl; } set { showXControl = value; } }
        public bool ShowYAxisControl { get { return showYControl; } set { showYControl = value; } }
        public bool ShowExcludeControl { get { return showExcludeControl; } set { showExcludeControl = value; } }
        public string[] XRanges { get { return XSTime; } }
        public string[] YRanges { get { return YVolt; } }
        public string XSelection { 
                get 
                {
                    return selectXValue; 
                }
                set{
                    selectXValue = value;
                    // The X axis always starts at 0 and spans the converted time, so the window
                    // shows the most recent chosen span.
                    long span = CaldaNor.Convert.Time(selectXValue);
                    PlotAxisXMin = 0;
                    PlotAxisXSpan = span;
                }
            }
        public string YSelection
        {
            get
            {
                return selectYValue;
            }
            set
            {
                selectYValue = value;
                // The Y axis is centred on zero: a converted span S gives an axis from -S/2 to
                // S/2. The -9 argument is passed to the voltage conversion unchanged.
                long span = CaldaNor.Convert.Voltage(selectYValue, -9);
                PlotAxisYMin = -span / 2;
                PlotAxisYSpan = span;
            }
        }


        public PropertyPanelRawData()
            : base()
        {
            ShowXAxisControl = false;
            ShowYAxisControl = false;
            ShowExcludeControl = false;

            // The defaults "500ms" and "50mV" are assigned through the setters, not just the
            // fields, so PlotAxisX/Y values are computed from them here.
            XSelection = selectXValue;
            YSelection = selectYValue;

           ViewBackColor = SystemColors.Control;
            ViewPadding = new Padding(30, 30, 30, 40);
            ViewBorder = false;
            GridBackColor = SystemColors.Control;
            GridPadding = new Padding(2, 2, 2, 2);
            GridBorder = false;
            GridBorderColor = Color.Black;
        }
    }
}
