/*
 * Holds the property set for an MEA control panel: five visibility flags, all true by default,
 * plus a selected cluster index. The constructor overrides the inherited PropertyGUI appearance
 * settings.
 */
using System.Drawing.Design;
using System.Windows.Forms;
using System.Drawing;

namespace CardioPlots.MEA
{
    public class PropertyPanelMEAControl : PropertyGUI
    {
        /// <summary>
        /// These flags and SelectedCluster are plain stored values; unlike the axis selections in
        /// PropertyPanelRawData, their setters have no side effects.
        /// </summary>
        private bool showToolStrip = true;
        private bool showControlRemove = true;
        private bool showControlShowChannelData = true;
        private bool showControlCluster = true;
        private bool showControlHB = true;
        private int selectedCluster = 0;

        public bool ShowToolStrip { get { return showToolStrip; } set{showToolStrip =value;} }
        public bool ShowControlRemove { get { return showControlRemove; } set { showControlRemove = value; } }
        public bool ShowControlShowChannelData { get { return showControlShowChannelData; } set { showControlShowChannelData = value; } }
        public bool ShowControlCluster { get { return showControlCluster; } set { showControlCluster = value; } }
        public bool ShowControlHB { get { return showControlHB; } set { showControlHB = value; } }
        public int SelectedCluster{ get { return selectedCluster; } set { selectedCluster = value;} }

        public PropertyPanelMEAControl()
            : base()
        {
            // The view keeps a larger bottom padding (40) than its other sides (30), and the grid
            // is framed with a black border. Grid and plot share a beige fill.
            ViewBackColor = SystemColors.Control;
            ViewPadding = new System.Windows.Forms.Padding(30, 30, 30, 40);
            GridBackColor = Color.Beige;
            GridPadding = new System.Windows.Forms.Padding(2, 2, 2, 2);
            GridBorder = true;
            GridBorderColor = Color.Black;
            PlotBackColor = Color.Beige;
            PlotPadding = new System.Windows.Forms.Padding(1, 1, 1, 1);
        }
    }
}
