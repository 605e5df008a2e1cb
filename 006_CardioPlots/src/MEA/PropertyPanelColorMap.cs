/*
 * A PropertyGUI subclass that adds nothing and keeps all base defaults.
 */
using System.Drawing.Design;
using System.Windows.Forms;

namespace CardioPlots.MEA
{
    public class PropertyPanelColorMap : PropertyGUI
    {
        public PropertyPanelColorMap()
            : base()
        {
        }
    }
}
