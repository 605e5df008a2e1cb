/*
 * Holds the event plot's axis choices: a fixed list of time range labels for X and a Y list that
 * starts empty. Each selection setter turns the chosen label into the plot axis minimum and span,
 * plus a unit factor for X, written to PlotAxis members inherited from SettingsGUI.
 */
using System.Linq;
using Branelor.InstrumentBase;
using Branelor.FormsTools;

namespace Branelor.DigitalEventTool
{
  public class SettingsEventPlot : SettingsGUI
  {
    private string[] xRanges = new string[]
    {
      "1 µs",
      "5 µs",
      "10 µs",
      "50 µs",
      "100 µs",
      "500 µs",
      "1 ms",
      "5 ms",
      "10 ms",
      "20 ms",
      "50 ms",
      "100 ms",
      "500 ms",
      "1 s",
      "3 s"
    };
    /// <summary>
    /// The initializer bypasses the XSelection setter, so the axis members are not updated until
    /// the property is assigned.
    /// </summary>
    private string xSelection = "1 ms";
    private string[] yRanges = new string[0];
    private string ySelection = "";

    public string[] XRanges
    {
      get
      {
        return this.xRanges;
      }
    }

    public string[] YRanges
    {
      get
      {
        return this.yRanges;
      }
    }

    public string XSelection
    {
      get
      {
        return this.xSelection;
      }
      set
      {
        this.xSelection = value;
        long num1 = CaldaNor.Convert.Time(this.xSelection);
        long num2 = 0;
        this.PlotAxisXMin = num2;
        long num3 = num1;
        this.PlotAxisXSpan = num3;
        // The bare "s" test must stay last, since "ms", "µs" and "ns" all contain "s"; for "1 ms"
        // the first branch gives a factor of 1/1000.
        if (this.xSelection.Contains("ms"))
          this.PlotAxisXUnitFactor = 1.0 / 1000.0;
        else if (this.xSelection.Contains("µs"))
          this.PlotAxisXUnitFactor = 1.0;
        else if (this.xSelection.Contains("ns"))
          this.PlotAxisXUnitFactor = 1.0 / 60000000.0;
        else if (this.xSelection.Contains("s"))
          this.PlotAxisXUnitFactor = 1.0 / 1000000.0;
      }
    }

    public string YSelection
    {
      get
      {
        return this.ySelection;
      }
      set
      {
        this.ySelection = value;
        long num1 = Convert.Voltage(this.ySelection);
        // The division is integer and happens before the cast, so a value of 5 gives a minimum of
        // -2 while the span stays 5, placing the axis roughly around zero.
        double num2 = (double) (-num1 / 2L);
        this.PlotAxisYMin = num2;
        double num3 = (double) num1;
        this.PlotAxisYSpan = num3;
      }
    }
  }
}
