/*
 * Hosts a NumericUpDownUnit control in a tool strip and exposes it, already cast, through a
 * property.
 */
using System.Windows.Forms;

namespace CardioPlots
{
    public class ToolStripNumericUpDownUnit : ToolStripControlHost
    {
        // Constructor
        public ToolStripNumericUpDownUnit() : base(new NumericUpDownUnit())
        {
        }

        // Public access to our NumericUpDownUnit control
        public NumericUpDownUnit NumericUpDownUnit => (NumericUpDownUnit)Control;
    }
}
