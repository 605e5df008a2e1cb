using System;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;

namespace CardioPlots
{
    public class PropertyGUI
    {
        // Canvas (Panel 01) Backgound Area Color
        public Color ViewBackColor
        {
            get; set;
        }

        // Specifies Background Margins from Panel 01
        public Padding ViewPadding
        {
            get; set;
        }

        // Specifies whether to have a Transparent Border or Not around the Background Panel
        public bool ViewBorder
        {
            get; set;
        }

        // Specifies the color of the Transparent Border around the Background Panel
        public Color ViewBorderColor
        {
            get; set;
        }

        

        // Blue Color of the Grid Panel (02)
        public Color GridBackColor
        {
            get; set;
        }

        // Set Grid Panel 02 Margins from the Canvas (Panel 01)
        public Padding GridPadding
        {
            get; set;
        }

        // Determines whether to have a Transparent border around Panel 02
        public bool GridBorder
        {
            get; set;
        }

        // Specifies the color of the Panel 02 Transparent Border Color
        public Color GridBorderColor
        {
            get; set;
        }

        // Specifies the Background Color of Plot Panel 03
        public Color PlotBackColor
        {
            get; set;
        }

        // Specifies the Horizontal and Vertical lines of Plot 03 Grid Color
        public Color PlotGridLineColor
        {
            get; set;
        }

        // Specifies the Distance of Plot Panel 03 from Panel 02
        public Padding PlotPadding
        {
            get; set;
        }

        // Determines whether to have a Transparent Border around Panel 03 or not
        public bool PlotBorder
        {
            get; set;
        }

        // Specifies the color of Transparent Border of Planel 03
        public Color PlotBorderColor
        {
            get; set;
        }

        // Specifies the X-Axis Names of Graphs/Plots
        public string PlotAxisXLabel
        {
            get; set;
        }

        // Specifies the Default X-Axis Minimum Valuien Plot
        public Int64 PlotAxisXMin
        {
            get; set;
        }

        // Specifies the default X-Axis Range of each Plot
        public Int64 PlotAxisXSpan
        {
            get; set;
        }

        // Specifies the default X-Axis Value Factor used in the Axis Labels
        public double PlotAxisXUnitFactor
        {
            get; set;
        }

        // Specifies the Color of the XxAXIS Text in the Gaphs/Plots
        public Color PlotAxisXColor
        {
            get; set;
        }

        // Writes the Name of the Y-Axis in Each Graph/Plot
        public string PlotAxisYLabel
        {
            get; set;
        }

        // Specifies the Default Y-Axis Minimum  Valuien Plot
        public double PlotAxisYMin
        {
            get; set;
        }

        // Specifies the Default Y-Axis Range in Each Plot
        public double PlotAxisYSpan
        {
            get; set;
        }

        // Specifies the Factor for the Y-Axis Labels Value
        public double PlotAxisYUnitFactor
        {
            get; set;
        }

        // Specifies the Color of the Y-Axis Text in the Gaphs/Plots
        public Color PlotAxisYColor
        {
            get; set;
        }

        // Specifies the Name of the Y-2Axis in Each Graph/Plot
        public string PlotAxisY2Label
        {
            get; set;
        }

        // Specifies the Y2-Axix Minimum Valuien Plot
        public double PlotAxisY2Min
        {
            get; set;
        }

        // Specifies the Defualt Y2-Axis Range in Each Plot
        public double PlotAxisY2Span
        {
            get; set;
        }

        // Specifies the Y2-Axis Value Factor For Lables
        public double PlotAxisY2UnitFactor
        {
            get; set;
        }

        // Specifies the Color of the Y-2Axis Text in the Gaphs/Plots
        public Color PlotAxisY2Color
        {
            get; set;
        }

        // Specifies the Color of the Label Text in the Gaphs/Plots
        public Color PlotLabelColor
        {
            get; set;
        }

        private bool[] UsedColor = new bool[14];

        public PropertyGUI() {

        // Default values

            ViewBackColor = SystemColors.Control;
            ViewPadding = new Padding(0);
            ViewBorder = false;
            ViewBorderColor = Color.Black;

            GridBackColor = SystemColors.Control;
            GridPadding = new Padding(0);
            GridBorder = false;
            GridBorderColor = Color.Black;

            PlotBackColor = SystemColors.Control;
            PlotGridLineColor = SystemColors.Control;
            PlotPadding = new Padding(0);
            PlotBorder = false;
            PlotBorderColor = Color.Black;

            PlotAxisXLabel = "";
            PlotAxisXMin = 0;
            PlotAxisXSpan = 0;
            PlotAxisXUnitFactor = 1;
            PlotAxisXColor = Color.Black;

            PlotAxisYLabel = "";
            PlotAxisYMin = 0;
            PlotAxisYSpan = 0;
            PlotAxisYUnitFactor = 1;
            PlotAxisYColor = Color.Black;

            PlotAxisY2Label = "";
            PlotAxisY2Min = 0;
            PlotAxisY2Span = 0;
            PlotAxisY2UnitFactor = 1;
            PlotAxisY2Color = Color.Black;

            PlotLabelColor = Color.Black;
        }

        // Colors
        private static Color[] TraceColorIndex = new Color[] {
        Color.Black,
        Color.Green,
        Color.Blue,
        Color.Orange,
        Color.YellowGreen,
        Color.Aqua,
        Color.Violet,
        Color.Yellow,
        Color.Crimson,
        Color.MediumPurple,
        Color.Salmon,
        Color.Chocolate,
        Color.Olive,
        Color.Magenta };

        public Color GetNextUnusedColor()
        {
            int ID = 0;
            while (ID < UsedColor.Length)
            {
                if (!UsedColor[ID])
                {
                    UsedColor[ID] = true;
                    return TraceColorIndex[ID];
                }
                ID++;
            }
            return Color.Black;
        }

        public void ResetUsedColor(Color color)
        {
            int ID = 0;
            while (ID < TraceColorIndex.Length) {
                if (TraceColorIndex[ID] == color) { UsedColor[ID] = false;  return; }
                ID++;
             }
        }

        public void ResetUsedColor()
        {
            int ID = 0;
            while (ID < UsedColor.Length)
            {
                UsedColor[ID] = false;
                ID++;
            }
        }

        public static Color GetTraceColor(int ID)
        {
            int index = ID % TraceColorIndex.Length;
            return TraceColorIndex[index];
        }

    }
}
