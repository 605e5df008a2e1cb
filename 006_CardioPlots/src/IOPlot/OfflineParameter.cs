/*
 * Embeds an Iocomp plot in a panel to show recorded parameter values over time, with a bottom
 * toolbar for picking the parameter and toggling the settings toolbar. A
 * PropertyPlotOfflineParameter object supplies colours, labels, axis ranges and unit factors, and
 * it remembers the chosen parameter and which trace colours are in use. Axis range setters store
 * the raw value in that object and give the plot the value multiplied by the axis unit factor.
 * Range setters, trace changes and data input share one lock.
 */
namespace CardioPlots.IOPlot
{
  using System;
  using System.Drawing;
  using System.Windows.Forms;
  using Iocomp.Classes;
  using Iocomp.Types;

  public class OfflineParameter : PanelIocomp
  {
    /// <summary>
    /// Command kinds carried by ControlEventArgs. The shown code raises only Selection.
    /// </summary>
    public enum enCommand
    {
      Settings,
      Selection,
    }

    public delegate void ControlEventHandler(object sender, ControlEventArgs e);

    /// <summary>
    /// Raised after the user picks another parameter in the combo box. The selected text is passed
    /// in ControlEventArgs.Selection.
    /// </summary>
    public event ControlEventHandler EvtControl;
    /// <summary>
    /// The getter returns the stored unscaled value. The setter scales it for the axis: with XMin =
    /// 5 and PlotAxisXUnitFactor = 1000, the axis Min becomes 5000.
    /// </summary>
    public long XMin {
      get => property.PlotAxisXMin;
      set {
        lock (lockObject) {
          property.PlotAxisXMin = value; plot.XAxes[xAxisID].Min = property.PlotAxisXMin * property.PlotAxisXUnitFactor;
        }
      }
    }
    public long XSpan {
      get => property.PlotAxisXSpan;
      set {
        lock (lockObject) {
          property.PlotAxisXSpan = value; plot.XAxes[xAxisID].Span = property.PlotAxisXSpan * property.PlotAxisXUnitFactor;
        }
      }
    }
    public ScaleType XScaleType {
      get => plot.XAxes[xAxisID].ScaleType;
      set {
        lock (lockObject) { plot.XAxes[xAxisID].ScaleType = value; }
      }
    }
    /// <summary>
    /// These formatting accessors act on the axis directly and are not kept in the property object.
    /// The casts throw if the axis uses another formatting type.
    /// </summary>
    public PrecisionStyle XPrecisionStyle { get => ((TextFormatDouble)plot.XAxes[xAxisID].TextFormatting).PrecisionStyle; set => ((TextFormatDouble)plot.XAxes[xAxisID].TextFormatting).PrecisionStyle = value; }
    public int XPrecisionDigits { get => ((TextFormatDouble)plot.XAxes[xAxisID].TextFormatting).Precision; set => ((TextFormatDouble)plot.XAxes[xAxisID].TextFormatting).Precision = value; }
    public double XDesiredAutoIncrement { get => 
        ((ScaleDisplay)((PlotXAxis)plot.XAxes[xAxisID]).ScaleDisplay).GeneratorAuto.DesiredIncrement; set => 
        ((ScaleDisplay)((PlotXAxis)plot.XAxes[xAxisID]).ScaleDisplay).GeneratorAuto.DesiredIncrement = value; }
    public TextFormatDoubleStyle XTextFormatStyle { get => 
        ((ScaleDisplay)((PlotXAxis)plot.XAxes[xAxisID]).ScaleDisplay).TextFormatting.Style; set => 
        ((ScaleDisplay)((PlotXAxis)plot.XAxes[xAxisID]).ScaleDisplay).TextFormatting.Style = value; }
    /// <summary>
    /// Works like XMin but uses the Y unit factor, so YMin = 2 with factor 0.5 sets the axis Min to
    /// 1.
    /// </summary>
    public double YMin {
      get => property.PlotAxisYMin;
      set {
        lock (lockObject) {
          property.PlotAxisYMin = value; plot.YAxes[yAxisID].Min = property.PlotAxisYMin * property.PlotAxisYUnitFactor;
        }
      }
    }
    public double YSpan {
      get => property.PlotAxisYSpan;
      set {
        lock (lockObject) {
          property.PlotAxisYSpan = value; plot.YAxes[yAxisID].Span = property.PlotAxisYSpan * property.PlotAxisYUnitFactor;
        }
      }
    }
    public ScaleType YScaleType {
      get => plot.YAxes[yAxisID].ScaleType;
      set {
        lock (lockObject) { plot.YAxes[yAxisID].ScaleType = value; }
      }
    }
    public PrecisionStyle YPrecisionStyle { get => ((TextFormatDouble)plot.YAxes[yAxisID].TextFormatting).PrecisionStyle; set => ((TextFormatDouble)plot.YAxes[yAxisID].TextFormatting).PrecisionStyle = value; }
    public int YPrecisionDigits { get => ((TextFormatDouble)plot.YAxes[yAxisID].TextFormatting).Precision; set => ((TextFormatDouble)plot.YAxes[yAxisID].TextFormatting).Precision = value; }
    public double YDesiredAutoIncrement { get => 
        ((ScaleDisplay)((PlotYAxis)plot.YAxes[yAxisID]).ScaleDisplay).GeneratorAuto.DesiredIncrement; set => 
        ((ScaleDisplay)((PlotYAxis)plot.YAxes[yAxisID]).ScaleDisplay).GeneratorAuto.DesiredIncrement = value; }
    public TextFormatDoubleStyle YTextFormatStyle { get => 
        ((ScaleDisplay)((PlotYAxis)plot.YAxes[yAxisID]).ScaleDisplay).TextFormatting.Style; set => 
        ((ScaleDisplay)((PlotYAxis)plot.YAxes[yAxisID]).ScaleDisplay).TextFormatting.Style = value; }

    private ToolStripComboBox parameterComboBox;
    private ToolStripButton settingsButton;
    private PropertyPlotOfflineParameter property;
    /// <summary>
    /// Guards the pairing of stored and scaled axis values and all trace and data changes, so calls
    /// from other threads don't interleave with them.
    /// </summary>
    private object lockObject = new object();

    public OfflineParameter(PropertyPlotOfflineParameter property)
    {
      // Assigned before Initialize, because Initialize reads the parameter list, the selected
      // parameter and the styling from this object.
      this.property = property;
      Initialize();
    }

    private void Initialize()
    {
      plot.XAxes[xAxisID].Visible = true;
      plot.XAxes[xAxisID].Tracking.Enabled = true;
      plot.XAxes[xAxisID].ScaleDisplay.TextFormatting.PrecisionStyle = PrecisionStyle.Precise;
      plot.XAxes[xAxisID].Title.Visible = true;
      plot.YAxes[yAxisID].Visible = true;
      plot.YAxes[yAxisID].ScaleDisplay.TextFormatting.PrecisionStyle = PrecisionStyle.Precise;
      plot.YAxes[yAxisID].Title.Visible = true;
      plot.YAxes[yAxisID].Tracking.Enabled = false;

      // Both toolbar items below are added to this one bottom toolbar.
      int id = AddToolStrip(DockStyle.Bottom, false);

      parameterComboBox = new ToolStripComboBox();
      parameterComboBox.ToolTipText = "Untersuchungsparameter auswählen";
      foreach (string s in property.PlotParameter) {
        parameterComboBox.Items.Add(s);
      }
      // If the stored name is not in the list, FindStringExact gives -1 and nothing is selected.
      // The handler is attached only afterwards, so this initial selection raises no EvtControl.
      parameterComboBox.SelectedIndex = parameterComboBox.FindStringExact(property.SelectedPlotParameter);
      AddToolStripItem(id, parameterComboBox, defaultComboboxSize);
      parameterComboBox.SelectedIndexChanged += ParameterComboBox_SelectedIndexChanged;

      settingsButton = new ToolStripButton();
      settingsButton.ToolTipText = "Einstellungen anzeigen";
      settingsButton.Image = CardioPlots.Properties.Resources.anq;
      settingsButton.Click += SettingsButton_Click;
      AddToolStripItem(id, settingsButton);

      PlotLegend.Visible = true;

      this.Controls.Add(plot);

      // Runs last, so the stored colours and ranges override the defaults set above.
      ApplyProperty(property);
    }

    private void ParameterComboBox_SelectedIndexChanged(object sender, EventArgs e)
    {
      string value = ((ToolStripComboBox)sender).SelectedItem.ToString();
      // Stores the choice before notifying listeners, so handlers that read the property see the
      // new parameter.
      property.SelectedPlotParameter = value;
      EvtControl?.Invoke(this, new ControlEventArgs(enCommand.Selection, value));
    }

    private void SettingsButton_Click(object sender, EventArgs e)
    {
      // Toggles the button: an unchecked button becomes checked and shows the Iocomp toolbar, and
      // any other state unchecks it and hides the toolbar.
      switch (settingsButton.CheckState) {
        case CheckState.Unchecked: settingsButton.CheckState = CheckState.Checked; IocompToolStripVisible = true; break;
        default: settingsButton.CheckState = CheckState.Unchecked; IocompToolStripVisible = false; break;
      }
    }

    public void AddTrace(int recordingID, string label, bool withTraceMarker, bool createMarkerChannel, bool enableSelection = true)
    {
      lock (lockObject) {
        // Takes the next free colour from the property object, so each new trace gets its own
        // colour until colours are released.
        AddTrace(recordingID, label, property.GetNextUnusedColor(), withTraceMarker, createMarkerChannel, enableSelection);
      }
    }

    public new void RemoveAll()
    {
      lock (lockObject) {
        // Clears the traces first, then marks every colour as free again.
        base.RemoveAll();
        property.ResetUsedColor();
      }
    }

    public new void RemoveTrace(int chID)
    {
      lock (lockObject) {
        // Unknown channel ids are ignored. The trace's colour is released while the trace still
        // exists, because it is read from that trace.
        if (HasTrace(chID)) {
          property.ResetUsedColor(GetTrace(chID).Color);
          base.RemoveTrace(chID);
        }
      }
    }

    public new void RemoveTraces()
    {
      lock (lockObject) {
        property.ResetUsedColor();
        base.RemoveTraces();
      }
    }

    /// <summary>
    /// NaN samples are dropped without taking the lock. Other samples are scaled like the axes, so
    /// they line up with XMin and YMin: timestamp 3 with X factor 1000 is plotted at 3000.
    /// </summary>
    public void AddData(int recordingID, long timeStamp, double value)
    {
      if (!double.IsNaN(value)) {
        lock (lockObject) {
          GetTrace(recordingID).AddXY(timeStamp * property.PlotAxisXUnitFactor, value * property.PlotAxisYUnitFactor);
        }
      }
    }

    /// <summary>
    /// Copies the styling onto the plot, scales the axis ranges the same way the setters do, and
    /// keeps both unit factors in the inherited fields.
    /// </summary>
    private void ApplyProperty(PropertyPlotOfflineParameter pop)
    {
      lock (lockObject) {
        plot.BackColor = pop.ViewBackColor;
        plot.DataViews[viewID].FillInside.Brush.SolidColor = pop.PlotBackColor;
        plot.DefaultGridLineColor = pop.PlotGridLineColor;
        plot.XAxes[xAxisID].TitleText = pop.PlotAxisXLabel;
        plot.XAxes[xAxisID].Color = pop.PlotAxisXColor;
        plot.XAxes[xAxisID].Min = pop.PlotAxisXMin * pop.PlotAxisXUnitFactor;
        plot.XAxes[xAxisID].Span = pop.PlotAxisXSpan * pop.PlotAxisXUnitFactor;
        plot.YAxes[yAxisID].TitleText = pop.PlotAxisYLabel;
        plot.YAxes[yAxisID].Color = pop.PlotAxisYColor;
        plot.YAxes[yAxisID].Min = pop.PlotAxisYMin * pop.PlotAxisYUnitFactor;
        plot.YAxes[yAxisID].Span = pop.PlotAxisYSpan * pop.PlotAxisYUnitFactor;
        PaddingControls = pop.ViewPadding;
        xAxisUnitFactor = pop.PlotAxisXUnitFactor;
        yAxisUnitFactor = pop.PlotAxisYUnitFactor;
      }
    }

    /// <summary>
    /// Carries the command kind and the selected text. Both are fixed at construction.
    /// </summary>
    public class ControlEventArgs : EventArgs
    {
      public enCommand Command { get; private set; }
      public string Selection { get; private set; }

      public ControlEventArgs(enCommand command, string selection)
      {
        Command = command;
        Selection = selection;
      }
    }
  }
}
