/*
 * Wraps an Iocomp plot in an abstract panel with one x axis, one y axis, a data view, a legend, a
 * label and two draggable cursor annotations: a vertical line and a shaded x-interval rectangle.
 * Traces, optional per-trace marker channels and labels are kept in dictionaries keyed by caller
 * IDs and guarded by the update lock, and the plot's channel collection is changed in step with
 * them. Mouse, wheel and key handlers on the axis and on the annotations check where a cursor was
 * dropped. They convert annotation coordinates back to caller units through xAxisUnitFactor and
 * then call NotifyCursorChange, which raises the finished events with a snapshot of trace IDs. On
 * a size change the plot is laid into the inherited display rectangle, above the optional toolbar
 * docked at the bottom.
 */
using Iocomp.Classes;
using Iocomp.Types;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace CardioPlots.IOPlot
{
  public abstract class PanelIocomp : PanelToolStrip
  {
    /// <summary>
    /// The events raised in this file carry values already divided by xAxisUnitFactor, so
    /// subscribers see caller units rather than plotted units.
    /// </summary>
    public event CursorXIntervalChangedEventHandler EvtCursorXIntervalChanged;
    public event CursorXIntervalChangedEventHandler EvtCursorXIntervalChangedFinished; //Called after mouse up event
    public event CursorXChangedEventHandler EvtCursorXChanged;
    public event CursorXChangedEventHandler EvtCursorXChangedFinished; //Called after mouse up event
    public event MouseClickEventHandler EvtMouseClick; //Called when mouse is clicked
    /// <summary>
    /// Raised from Trace_DataPointClick for a left click on a point of a trace channel; marker
    /// channels are not subscribed.
    /// </summary>
    public event DataPointClickEventHandler EvtDataPointClick;
    /// <summary>
    /// Raised for every left-click data point event on a trace channel, after EvtDataPointClick,
    /// whether or not a point index was reported.
    /// </summary>
    public event LegendClickEventHandler EvtLegendClick;

    protected Iocomp.Instrumentation.Plotting.PlotToolBarStandard plotToolBar;
    private PlotToolBarButton pltbtn_zoomFit;
    private PlotToolBarButton btnCursor;
    private PlotToolBarButton btnSeparator;
    private PlotToolBarButton btnFit;
    private PlotToolBarButton btnAxisX;
    private PlotToolBarButton btnAxisY;
    private PlotToolBarButton btnMin;
    private PlotToolBarButton btnMax;
    private PlotToolBarButton btnLimit;
    private PlotToolBarButton btnSeparator_Decimate;
    private PlotToolBarButton btnSparkline;
    private PlotToolBarButton btnZScoreOff;
    private PlotToolBarButton btnZScoreOn;
    private PlotToolBarButton btnLock;
    private PlotToolBarButton btnSeparator_Z;
    private PlotToolBarButton btnSeparator_2;
    private PlotToolBarButton btnYAxis;
    private PlotToolBarButton btnSeparator_3;
    private PlotToolBarButton btnYAxisFit;
    private PlotToolBarButton btnSeparator_4;
    private ImageList ilsPlotToolBar;
    /// <summary>
    /// Changing visibility re-runs the layout, so the plot gives up or regains the toolbar's height
    /// at the bottom.
    /// </summary>
    public bool IocompToolStripVisible
    {
      get { return plotToolBar.Visible; }
      set { plotToolBar.Visible = value; HandleSizeChanged(); }
    }

    /// <summary>
    /// Lock object shared by every method that reads or changes traces, markers, chLabels or
    /// chAnnotations; Monitor locks are re-entrant, so the nested HasTrace calls inside locked
    /// methods do not deadlock.
    /// </summary>
    protected object update = new object();

    /// <summary>
    /// Registration indices into the plot's collections, -1 until InitializeComponent adds the
    /// view, the axes, the legend, the data cursor and the label.
    /// </summary>
    protected int viewID = -1;
    protected int xAxisID = -1;
    protected int yAxisID = -1;
    protected int cursorXYID = -1;
    protected int labelID = -1;
    protected int legendID = -1;

    protected long timeStampLastValue;

    protected Iocomp.Instrumentation.Plotting.Plot plot = new Iocomp.Instrumentation.Plotting.Plot();
    private PlotXAxis x1Axis = new PlotXAxis();
    private PlotYAxis y1Axis = new PlotYAxis();
    private PlotDataView dataView = new PlotDataView();
    private PlotDataCursorXY dataCursorXY = new PlotDataCursorXY();
    private PlotLabelBasic plotLabel = new PlotLabelBasic();
    private PlotLegendBase plotLegend = new PlotLegendBasic();

    private PlotAnnotationRectangle branelorCursorXInterval;
    private PlotAnnotationLine branelorCursorX;

    /// <summary>
    /// Scale between caller units and plotted units: values are multiplied on the way into the plot
    /// and divided on the way out, so with a factor of 1000 a caller value of 2.5 is drawn at 2500.
    /// </summary>
    protected double yAxisUnitFactor = 1.0;
    protected double xAxisUnitFactor = 1.0;

    /// <summary>
    /// Holds only the line and text annotations created by AddChAnnotation, so RemoveChAnnotations
    /// can clear them without touching the two cursor annotations.
    /// </summary>
    private List<PlotAnnotationBase> chAnnotations = new List<PlotAnnotationBase>();
    private static readonly System.Drawing.Font chAnnotationFont = new System.Drawing.Font("Microsoft Sans Serif", 8, System.Drawing.FontStyle.Bold);
    /// <summary>
    /// Trace channels keyed by caller ID; markers and chLabels use the same keys, which lets
    /// RemoveTrace drop all three together.
    /// </summary>
    protected Dictionary<int, PlotChannelTrace> traces = new Dictionary<int, PlotChannelTrace>();
    protected Dictionary<int, PlotChannelTrace> markers = new Dictionary<int, PlotChannelTrace>(); // For each trace, a marker channel can be added for separate rendering
    protected Dictionary<int, string> chLabels = new Dictionary<int, string>();

    protected PlotAnnotationRectangle BRANELORCursorXInterval { get { return branelorCursorXInterval; } }
    protected PlotAnnotationLine BRANELORCursorX { get { return branelorCursorX; } }

    /// <summary>
    /// Reads and writes the line cursor position in caller units. In Percent mode X is a fraction
    /// of the axis and is converted through the axis; in the other listed unit types X is already
    /// an axis value. With the initial Units type and a factor of 1000, X = 2500 reads as 2.5, and
    /// setting 2.5 writes 2500. A unit type that matches no case reads as -1 and is ignored on set.
    /// </summary>
    protected double CursorXValue
    {
      get
      {
        double ret = -1.0;
        switch (this.branelorCursorX.UnitTypeX)
        {
          case Iocomp.Types.PlotUnitType.Percent:
            ret = this.x1Axis.PercentToValue(this.branelorCursorX.X) / xAxisUnitFactor;
            break;
          case Iocomp.Types.PlotUnitType.Axis:
          case Iocomp.Types.PlotUnitType.XData:
          case Iocomp.Types.PlotUnitType.Seconds:
          case Iocomp.Types.PlotUnitType.index:
          case Iocomp.Types.PlotUnitType.Units:
            ret = this.branelorCursorX.X / xAxisUnitFactor;
            break;
        }
        return ret;
      }
      set
      {
        switch (this.branelorCursorX.UnitTypeX)
        {
          case Iocomp.Types.PlotUnitType.Percent:
            this.branelorCursorX.X = this.plot.XAxes[this.xAxisID].ValueToPercent(value * xAxisUnitFactor);
            break;
          case Iocomp.Types.PlotUnitType.Axis:
          case Iocomp.Types.PlotUnitType.XData:
          case Iocomp.Types.PlotUnitType.Seconds:
          case Iocomp.Types.PlotUnitType.index:
          case Iocomp.Types.PlotUnitType.Units:
            this.branelorCursorX.X = value * xAxisUnitFactor;
            break;
        }
      }
    }

    /// <summary>
    /// Left edge of the interval in caller units; it is kept in step with the rectangle by the
    /// setters and by UpdateCursorXInterval.
    /// </summary>
    double cursorXIntervalLeft; //Units in x axis
    protected double CursorXIntervalX1 { get { return cursorXIntervalLeft; } set { SetCursorXIntervalLeft(value); } }

    double cursorXIntervalRight;
    protected double CursorXIntervalX2 { get { return cursorXIntervalRight; } set { SetCursorXIntervalRight(value); } }

    /// <summary>
    /// The line cursor and the interval rectangle are enabled and shown together;
    /// NotifyCursorChange does nothing while they are disabled, and the BoundsChanged handlers pin
    /// Y only while they are enabled.
    /// </summary>
    public bool BRANELORCursorEnabled
    {
      get { return branelorCursorX.Enabled; }
      set { branelorCursorX.Enabled = value; branelorCursorXInterval.Enabled = value; }
    }

    public bool BRANELORCursorVisible
    {
      get { return branelorCursorX.Visible; }
      set { branelorCursorX.Visible = value; branelorCursorXInterval.Visible = value; }
    }

    public PlotLabelBasic PlotLabel { get { return plotLabel; } }

    public PlotLegendBase PlotLegend { get { return plotLegend; } }


    public string PlotAxisXLabel
    {
      set
      {
        x1Axis.Title.Text = value;
      }
    }

    public string PlotAxisYLabel
    {
      set
      {
        y1Axis.Title.Text = value;
      }
    }

    /// <summary>
    /// InitializeComponent turns the lower x limit on with a value of 0; while it is enabled, the
    /// cursor MouseUp handlers reject drops below LimitMinLowerValue.
    /// </summary>
    public bool LimitMinLower
    {
      get { return x1Axis.ScaleRange.LimitMinLowerEnabled; }
      set { x1Axis.ScaleRange.LimitMinLowerEnabled = value; }
    }

    public bool LimitMaxUpper
    {
      get { return x1Axis.ScaleRange.LimitMaxUpperEnabled; }
      set { x1Axis.ScaleRange.LimitMaxUpperEnabled = value; }
    }

    public double LimitMinLowerValue
    {
      get { return x1Axis.ScaleRange.LimitMinLowerValue; }
      set { x1Axis.ScaleRange.LimitMinLowerValue = value; }
    }

    public double LimitMaxUpperValue
    {
      get { return x1Axis.ScaleRange.LimitMaxUpperValue; }
      set { x1Axis.ScaleRange.LimitMaxUpperValue = value; }
    }

    /// <summary>
    /// Builds every plot part in the base constructor, so derived constructors can already use the
    /// IDs, the axes and the cursor annotations.
    /// </summary>
    public PanelIocomp()
    {
      InitializeComponent();
    }

    #region GUI Methods

    /// <summary>
    /// Creates the hidden bottom toolbar and its buttons, registers the view, axes, legend, data
    /// cursor and label with the plot, and sets up both cursor annotations as disabled and
    /// invisible. Each ImageIndex refers to ilsPlotToolBar in the order the images are added, so
    /// reordering the Images.Add calls shifts the icons. The line cursor uses Units for X and
    /// Percent for Y and height, pinned at Y 0.5 with height 2. The interval rectangle uses Units
    /// for X and width; X is its center, so it starts spanning -0.5 to 0.5.
    /// </summary>
    private void InitializeComponent()
    {
      this.plotToolBar = new Iocomp.Instrumentation.Plotting.PlotToolBarStandard();
      this.plotToolBar.Hide();
      this.btnCursor = new Iocomp.Classes.PlotToolBarButton();
      this.btnFit = new Iocomp.Classes.PlotToolBarButton();
      this.btnSeparator = new Iocomp.Classes.PlotToolBarButton();
      this.btnAxisX = new Iocomp.Classes.PlotToolBarButton();
      this.btnAxisY = new Iocomp.Classes.PlotToolBarButton();
      this.btnSeparator_Decimate = new Iocomp.Classes.PlotToolBarButton();
      this.btnMin = new Iocomp.Classes.PlotToolBarButton();
      this.btnMax = new Iocomp.Classes.PlotToolBarButton();
      this.btnSeparator_Z = new Iocomp.Classes.PlotToolBarButton();
      this.btnZScoreOn = new Iocomp.Classes.PlotToolBarButton();
      this.btnZScoreOff = new Iocomp.Classes.PlotToolBarButton();
      this.btnYAxisFit = new Iocomp.Classes.PlotToolBarButton();
      this.btnSeparator_2 = new Iocomp.Classes.PlotToolBarButton();
      this.btnLock = new Iocomp.Classes.PlotToolBarButton();
      this.btnSeparator_3 = new Iocomp.Classes.PlotToolBarButton();
      this.btnSparkline = new Iocomp.Classes.PlotToolBarButton();
      this.btnLimit = new Iocomp.Classes.PlotToolBarButton();
      this.btnSeparator_4 = new Iocomp.Classes.PlotToolBarButton();
      this.pltbtn_zoomFit = new Iocomp.Classes.PlotToolBarButton();
      this.btnYAxis = new Iocomp.Classes.PlotToolBarButton();
      this.ilsPlotToolBar = new System.Windows.Forms.ImageList();
      //
      // ilsPlotToolBar
      //
      this.ilsPlotToolBar.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
      this.ilsPlotToolBar.ImageSize = new System.Drawing.Size(16, 16);
      this.ilsPlotToolBar.TransparentColor = System.Drawing.Color.Transparent;
      this.ilsPlotToolBar.Images.Add(new Bitmap(CardioPlots.Properties.Resources.magPlus_16x16));
      this.ilsPlotToolBar.Images.Add(new Bitmap(CardioPlots.Properties.Resources.magEqual_16x16));
      this.ilsPlotToolBar.Images.Add(new Bitmap(CardioPlots.Properties.Resources.magPlusX_16x16));
      this.ilsPlotToolBar.Images.Add(new Bitmap(CardioPlots.Properties.Resources.magPlusY_16x16));
      this.ilsPlotToolBar.Images.Add(new Bitmap(CardioPlots.Properties.Resources.measure_16x16));
      this.ilsPlotToolBar.Images.Add(new Bitmap(CardioPlots.Properties.Resources.maximum_16x16));
      this.ilsPlotToolBar.Images.Add(new Bitmap(CardioPlots.Properties.Resources.maximumsx_16x16));
      this.ilsPlotToolBar.Images.Add(new Bitmap(CardioPlots.Properties.Resources.maximumsXY_16x16));
      this.ilsPlotToolBar.Images.Add(new Bitmap(CardioPlots.Properties.Resources.minimum_16x16));
      this.ilsPlotToolBar.Images.Add(new Bitmap(CardioPlots.Properties.Resources.minimumsx_16x16));
      this.ilsPlotToolBar.Images.Add(new Bitmap(CardioPlots.Properties.Resources.minimumsXY_16x16));
      this.ilsPlotToolBar.Images.Add(new Bitmap(CardioPlots.Properties.Resources.limit_16x16_2));
      this.ilsPlotToolBar.Images.Add(new Bitmap(CardioPlots.Properties.Resources.magMinus_16x16));
      this.ilsPlotToolBar.Images.Add(new Bitmap(CardioPlots.Properties.Resources.magMinusX_16x16));
      // 
      // plotToolBar
      // 
      this.plotToolBar.LoadingBegin();
      this.plotToolBar.Appearance = System.Windows.Forms.ToolBarAppearance.Flat;
      this.plotToolBar.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
            this.btnCursor,
            this.btnFit,
            this.btnSeparator,
            this.btnAxisX,
            this.btnAxisY,
            this.btnSeparator_Decimate,
            this.btnMin,
            this.btnMax,
            this.btnSeparator_Z,
            this.btnZScoreOn,
            this.btnZScoreOff,
            this.btnYAxisFit,
            this.btnSeparator_2,
            this.btnLock,
            this.btnSeparator_3,
            this.btnSparkline,
            this.btnLimit,
            this.btnSeparator_4,
            this.pltbtn_zoomFit,
            this.btnYAxis});
      this.plotToolBar.DropDownArrows = true;
      this.plotToolBar.Dock = System.Windows.Forms.DockStyle.Bottom;
      this.plotToolBar.ImageList = this.ilsPlotToolBar;
      this.plotToolBar.Location = new System.Drawing.Point(0, 0);
      this.plotToolBar.Name = "tbTools";
      this.plotToolBar.Plot = this.plot;
      this.plotToolBar.ShowToolTips = true;
      this.plotToolBar.Size = new System.Drawing.Size(707, 28);
      this.plotToolBar.TabIndex = 2;

      this.plotToolBar.LoadingEnd();
      // 
      // btnCursor
      //
      this.btnCursor.LoadingBegin();
      this.btnCursor.ImageIndex = 0;
      this.btnCursor.Name = "btnCursor";
      this.btnCursor.ToolTipText = "Pan";
      this.btnCursor.LoadingEnd();
      // 
      // btnFit
      //
      this.btnFit.LoadingBegin();
      this.btnFit.Command = Iocomp.Types.PlotToolBarCommandStyle.Fit;
      this.btnFit.ImageIndex = 1;
      this.btnFit.Name = "btnFit";
      this.btnFit.ToolTipText = "Auto Fit";
      this.btnFit.LoadingEnd();
      //
      // btnSeparator
      //
      this.btnSeparator.LoadingBegin();
      this.btnSeparator.Command = Iocomp.Types.PlotToolBarCommandStyle.None;
      this.btnSeparator.Enabled = false;
      this.btnSeparator.Name = "btnSeparator";
      this.btnSeparator.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
      this.btnSeparator.LoadingEnd();
      //
      // btnAxisX
      //
      this.btnAxisX.LoadingBegin();
      this.btnAxisX.Command = Iocomp.Types.PlotToolBarCommandStyle.MagnifyX;
      this.btnAxisX.ImageIndex = 2;
      this.btnAxisX.Name = "btnAxisX";
      this.btnAxisX.ToolTipText = "Magnify X-Axis";
      this.btnAxisX.LoadingEnd();
      //
      // btnAxisY
      //
      this.btnAxisY.LoadingBegin();
      this.btnAxisY.Command = Iocomp.Types.PlotToolBarCommandStyle.MagnifyY;
      this.btnAxisY.ImageIndex = 3;
      this.btnAxisY.Name = "btnAxisY";
      this.btnAxisY.ToolTipText = "Magnify Y-Axis";
      this.btnAxisY.LoadingEnd();
      //
      // btnSeparator_Decimate
      //
      this.btnSeparator_Decimate.LoadingBegin();
      this.btnSeparator_Decimate.Command = Iocomp.Types.PlotToolBarCommandStyle.None;
      this.btnSeparator_Decimate.Enabled = false;
      this.btnSeparator_Decimate.Name = "btnSeparator_Decimate";
      this.btnSeparator_Decimate.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
      this.btnSeparator_Decimate.LoadingEnd();
      //
      // btnMin
      //
      this.btnMin.LoadingBegin();
      this.btnMin.Command = Iocomp.Types.PlotToolBarCommandStyle.CustomCommand1;
      this.btnMin.ImageIndex = 4;
      this.btnMin.Name = "btnMin";
      this.btnMin.ToolTipText = "Minimum";
      this.btnMin.LoadingEnd();
      //
      // btnMax
      //
      this.btnMax.LoadingBegin();
      this.btnMax.Command = Iocomp.Types.PlotToolBarCommandStyle.CustomCommand2;
      this.btnMax.ImageIndex = 5;
      this.btnMax.Name = "btnMax";
      this.btnMax.ToolTipText = "Maximum";
      this.btnMax.LoadingEnd();
      //
      // btnSeparator_Z
      //
      this.btnSeparator_Z.LoadingBegin();
      this.btnSeparator_Z.Command = Iocomp.Types.PlotToolBarCommandStyle.None;
      this.btnSeparator_Z.Enabled = false;
      this.btnSeparator_Z.Name = "btnSeparator_Z";
      this.btnSeparator_Z.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
      this.btnSeparator_Z.LoadingEnd();
      //
      // btnZScoreOn
      //
      this.btnZScoreOn.LoadingBegin();
      this.btnZScoreOn.Command = Iocomp.Types.PlotToolBarCommandStyle.CustomCommand8;
      this.btnZScoreOn.ImageIndex = 6;
      this.btnZScoreOn.Name = "btnZScoreOn";
      this.btnZScoreOn.ToolTipText = "Enable Z-Score";
      this.btnZScoreOn.LoadingEnd();
      //
      // btnZScoreOff
      //
      this.btnZScoreOff.LoadingBegin();
      this.btnZScoreOff.Command = Iocomp.Types.PlotToolBarCommandStyle.CustomCommand3;
      this.btnZScoreOff.ImageIndex = 7;
      this.btnZScoreOff.Name = "btnZScoreOff";
      this.btnZScoreOff.ToolTipText = "Disable Z-Score";
      this.btnZScoreOff.LoadingEnd();
      //
      // btnYAxisFit
      //
      this.btnYAxisFit.LoadingBegin();
      this.btnYAxisFit.Command = Iocomp.Types.PlotToolBarCommandStyle.CustomCommand4;
      this.btnYAxisFit.ImageIndex = 8;
      this.btnYAxisFit.Name = "fitYAxis";
      this.btnYAxisFit.ToolTipText = "Fit Y Axis";
      this.btnYAxisFit.LoadingEnd();
      //
      // btnSeparator_2
      //
      this.btnSeparator_2.LoadingBegin();
      this.btnSeparator_2.Command = Iocomp.Types.PlotToolBarCommandStyle.None;
      this.btnSeparator_2.Enabled = false;
      this.btnSeparator_2.Name = "btnSeparator_2";
      this.btnSeparator_2.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
      this.btnSeparator_2.LoadingEnd();

      //
      // Write Access Button
      //
      this.btnLock.LoadingBegin();
      this.btnLock.Command = Iocomp.Types.PlotToolBarCommandStyle.CustomCommand5;
      this.btnLock.ImageIndex = 9;
      this.btnLock.Name = "toggleLockEditing";
      this.btnLock.ToolTipText = "Safety On - Editing Locked";
      this.btnLock.LoadingEnd();
      //
      // btnSeparator_3
      //
      this.btnSeparator_3.LoadingBegin();
      this.btnSeparator_3.Command = Iocomp.Types.PlotToolBarCommandStyle.None;
      this.btnSeparator_3.Enabled = false;
      this.btnSeparator_3.Name = "btnSeparator_3";
      this.btnSeparator_3.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
      this.btnSeparator_3.LoadingEnd();
      //
      // Sparkline Button
      //
      this.btnSparkline.LoadingBegin();
      this.btnSparkline.Command = PlotToolBarCommandStyle.CustomCommand6;
      this.btnSparkline.ImageIndex = 10;
      this.btnSparkline.Name = "sparkline";
      this.btnSparkline.ToolTipText = "Set to sparkline display";
      this.btnSparkline.LoadingEnd();

      //
      // Limit Button
      //
      this.btnLimit.LoadingBegin();
      this.btnLimit.Command = Iocomp.Types.PlotToolBarCommandStyle.CustomCommand7;
      this.btnLimit.ImageIndex = 11;
      this.btnLimit.Name = "limit";
      this.btnLimit.ToolTipText = "Limit";
      this.btnLimit.LoadingEnd();
      //
      // btnSeparator_4
      //
      this.btnSeparator_4.LoadingBegin();
      this.btnSeparator_4.Command = Iocomp.Types.PlotToolBarCommandStyle.None;
      this.btnSeparator_4.Enabled = false;
      this.btnSeparator_4.Name = "btnSeparator_4";
      this.btnSeparator_4.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
      this.btnSeparator_4.LoadingEnd();

      //
      // Auto Fit X Button
      //
      this.pltbtn_zoomFit.LoadingBegin();
      this.pltbtn_zoomFit.Command = Iocomp.Types.PlotToolBarCommandStyle.CustomCommand9;
      this.pltbtn_zoomFit.ImageIndex = 12;
      this.pltbtn_zoomFit.Name = "fit";
      this.pltbtn_zoomFit.ToolTipText = "X Orientation";
      this.pltbtn_zoomFit.LoadingEnd();
      //
      // btnYAxis
      //
      this.btnYAxis.LoadingBegin();
      this.btnYAxis.Command = Iocomp.Types.PlotToolBarCommandStyle.CustomCommand10;
      this.btnYAxis.ImageIndex = 13;
      this.btnYAxis.Name = "btnYAxis";
      this.btnYAxis.ToolTipText = "Y Orientation";
      this.btnYAxis.LoadingEnd();
      //
      //Add Tool Strip
      //
      this.Controls.Add(this.plotToolBar);

      //
      // plot
      //
      this.plot.Dock = DockStyle.None;
      this.plot.Border.Style = BorderStyleControl.None;
      x1Axis.ScaleRange.LimitMinLowerEnabled = true;
      this.x1Axis.ScaleRange.LimitMinLowerValue = 0;
      this.x1Axis.MouseUp += new System.Windows.Forms.MouseEventHandler(this.plot_XAxis_MouseUp);
      this.x1Axis.MouseWheel += new System.Windows.Forms.MouseEventHandler(x1Axis_MouseWheel);
      this.x1Axis.KeyUp += new System.Windows.Forms.KeyEventHandler(x1Axis_KeyUp);
      this.viewID = this.plot.DataViews.Add(this.dataView);
      this.xAxisID = this.plot.XAxes.Add(this.x1Axis);
      this.yAxisID = this.plot.YAxes.Add(this.y1Axis);
      this.legendID = this.plot.Legends.Add(this.plotLegend);
      this.cursorXYID = this.plot.DataCursors.Add(dataCursorXY);
      this.labelID = this.plot.Labels.Add(this.plotLabel);
      this.plot.TabIndex = 0;

      // 
      // plotLegend
      //
      this.plotLegend.ForeColor = Color.Black;
      this.plotLegend.Visible = false;
      // 
      // plotLabel
      //
      this.plot.Border.Style = Iocomp.Types.BorderStyleControl.None;
      this.plot.UpdateFrameRate = 5;
      //Invisible from start
      this.plotLabel.DockOrder = 0;
      this.plotLabel.Text = "";
      this.plotLabel.Visible = false;
      // 
      // dataCursorXY
      //
      this.dataCursorXY.Hint.Fill.Pen.Color = System.Drawing.SystemColors.InfoText;

      //
      // dataView
      //
      this.dataView.Visible = true; 
      this.dataView.Enabled = true;
      this.dataView.UserCanEdit = true;
      this.dataView.CanFocus = false;
      this.dataView.ContextMenuEnabled = true;
      this.dataView.CursorSelectMode = Cursors.Arrow;
      this.dataView.MouseUp += new System.Windows.Forms.MouseEventHandler(this.plot_MouseUp);
      this.dataView.AxesControlMouseStyle = PlotDataViewAxesControlStyle.XY;
      this.dataView.FillInside.Brush.Visible = true;

      //
      // plotCursorX
      //
      this.branelorCursorX = new PlotAnnotationLine();
      this.branelorCursorX.Enabled = false;
      this.branelorCursorX.Visible = false;
      this.branelorCursorX.Pen.Color = Color.Red;
      this.branelorCursorX.Pen.Thickness = 2.0;
      this.branelorCursorX.Name = "BRANELORCursorX";
      this.branelorCursorX.TitleText = "BRANELORCursorX";
      this.branelorCursorX.UnitTypeHeight = Iocomp.Types.PlotUnitType.Percent;
      this.branelorCursorX.UnitTypeWidth = Iocomp.Types.PlotUnitType.Percent;
      this.branelorCursorX.UnitTypeX = Iocomp.Types.PlotUnitType.Units;
      this.branelorCursorX.UnitTypeY = Iocomp.Types.PlotUnitType.Percent;
      this.branelorCursorX.UserCanEdit = false;
      this.branelorCursorX.UserCanMove = true;
      this.branelorCursorX.X = 0.5;
      this.branelorCursorX.Width = 0;
      this.branelorCursorX.Y = 0.5;
      this.branelorCursorX.Height = 2;
      this.branelorCursorX.BoundsChanged += new Iocomp.Delegates.BoundsChangeEventHandler(this.plotCursorX_BoundsChanged);
      this.branelorCursorX.MouseLeft += new System.Windows.Forms.MouseEventHandler(this.plotCursorX_MouseLeft);
      this.branelorCursorX.MouseUp += new System.Windows.Forms.MouseEventHandler(this.plotCursorX_MouseUp);
      this.plot.Annotations.Add(this.branelorCursorX);

      //
      // branelorCursorXInterval
      //
      this.branelorCursorXInterval = new PlotAnnotationRectangle();
      this.branelorCursorXInterval.Visible = false;
      this.branelorCursorXInterval.Enabled = false;
      this.branelorCursorXInterval.UserCanMove = true;
      this.branelorCursorXInterval.UserCanSize = true;
      this.branelorCursorXInterval.CanFocus = true;
      this.branelorCursorXInterval.ContextMenuEnabled = true;
      this.branelorCursorXInterval.UserCanEdit = true;
      this.branelorCursorXInterval.Fill.Brush.SolidColor = System.Drawing.Color.FromArgb(40, System.Drawing.Color.Red);
      this.branelorCursorXInterval.Fill.Brush.Style = Iocomp.Types.PlotBrushStyle.Solid;
      this.branelorCursorXInterval.Fill.Pen.Color = System.Drawing.Color.Red;
      this.branelorCursorXInterval.Fill.Pen.Thickness = 2;
      this.branelorCursorXInterval.Name = "BRANELORCursorXInterval";
      this.branelorCursorXInterval.TitleText = "BRANELORCursorXInterval";
      this.branelorCursorXInterval.UnitTypeY = Iocomp.Types.PlotUnitType.Percent;
      this.branelorCursorXInterval.UnitTypeHeight = Iocomp.Types.PlotUnitType.Percent;
      this.branelorCursorXInterval.Y = 0.5;
      this.branelorCursorXInterval.Height = 2;
      this.branelorCursorXInterval.UnitTypeX = Iocomp.Types.PlotUnitType.Units;
      this.branelorCursorXInterval.UnitTypeWidth = Iocomp.Types.PlotUnitType.Units;
      this.branelorCursorXInterval.X = 0;
      this.branelorCursorXInterval.Width = 1;
      this.branelorCursorXInterval.BoundsChanged += new Iocomp.Delegates.BoundsChangeEventHandler(this.plotCursorXInterval_BoundsChanged);
      this.branelorCursorXInterval.MouseLeft += new System.Windows.Forms.MouseEventHandler(this.plotCursorXInterval_MouseLeft);
      this.branelorCursorXInterval.MouseUp += new System.Windows.Forms.MouseEventHandler(this.plotCursorXInterval_MouseUp);
      this.plot.Annotations.Add(this.branelorCursorXInterval);
    }

    /// <summary>
    /// Converts the release position from pixels to axis values, then to caller units by dividing
    /// by each axis factor.
    /// </summary>
    private void plot_MouseUp(object sender, MouseEventArgs e)
    {
      EvtMouseClick?.Invoke(this, new MouseClickEventArgs(x1Axis.PixelsToValue(e.X) / xAxisUnitFactor, y1Axis.PixelsToValue(e.Y) / yAxisUnitFactor));
    }

    /// <summary>
    /// A Percent cursor keeps its place on screen while the axis moves, so its value changes after
    /// a pan or zoom on the axis; only in that case, and only for a visible cursor, is a
    /// notification sent.
    /// </summary>
    private void plot_XAxis_MouseUp(object sender, MouseEventArgs e)
    {
      switch (e.Button)
      {
        case MouseButtons.Left: //Only the left button does move the cursor
          if ((this.branelorCursorXInterval.UnitTypeX == PlotUnitType.Percent && this.branelorCursorXInterval.Visible) || (this.branelorCursorX.UnitTypeX == PlotUnitType.Percent && this.branelorCursorX.Visible))
            this.NotifyCursorChange();
          break;
      }
    }

    /// <summary>
    /// With Ctrl held, the wheel only sets mouseSpanFinished and leaves the notification to
    /// x1Axis_KeyUp; without Ctrl it notifies at once when a visible cursor uses Percent units.
    /// </summary>
    private void x1Axis_MouseWheel(object sender, MouseEventArgs e)
    {
      Keys keys = ModifierKeys;
      switch (keys)
      {
        case Keys.Control: //Changing the scaling factor, handled when the key is released
          mouseSpanFinished = true;
          return;
      }
      if ((this.branelorCursorXInterval.UnitTypeX == PlotUnitType.Percent && this.branelorCursorXInterval.Visible) || (this.branelorCursorX.UnitTypeX == PlotUnitType.Percent && this.branelorCursorX.Visible)) //Forward if user modifies scaling factor, so the cursor can be adapted
        this.NotifyCursorChange();
    }

    private bool mouseSpanFinished;

    /// <summary>
    /// Sends the deferred notification once per Ctrl-wheel sequence and clears the flag. Only the
    /// interval's visibility is checked here; NotifyCursorChange still chooses between the line and
    /// the interval.
    /// </summary>
    private void x1Axis_KeyUp(object sender, KeyEventArgs e)
    {
      if (mouseSpanFinished)
      {
        mouseSpanFinished = false;
        if (this.branelorCursorXInterval.Visible)
          this.NotifyCursorChange();
      }
    }

    /// <summary>
    /// Re-centers the line vertically after any bounds change while it is enabled, so dragging
    /// moves it only along x.
    /// </summary>
    private void plotCursorX_BoundsChanged(object sender, BoundsEventArgs e)
    {
      if (this.BRANELORCursorEnabled)
        this.branelorCursorX.Y = 0.5;
    }

    double leftMin = 0; // Cursor position before dragging, restored if the cursor is dropped out of range
    /// <summary>
    /// Remembers X when the MouseLeft event fires, so plotCursorX_MouseUp can restore it or tell
    /// that nothing moved.
    /// </summary>
    private void plotCursorX_MouseLeft(object sender, MouseEventArgs e)
    {
      leftMin = this.branelorCursorX.X;
    }
    
    /// <summary>
    /// Checks where the line cursor was dropped. In Percent mode X must lie within 0..1; in the
    /// other unit types only the lower x limit applies, so with LimitMinLower on and a value of 0,
    /// a drop at -0.3 snaps back to leftMin. A rejected or unmoved drop returns without an event;
    /// otherwise Y is re-pinned and NotifyCursorChange reports the new position.
    /// </summary>
    private void plotCursorX_MouseUp(object sender, MouseEventArgs e)
    {
      switch (this.branelorCursorX.UnitTypeX)
      {
        case Iocomp.Types.PlotUnitType.Percent:
          if (this.branelorCursorX.X < 0 || this.branelorCursorX.X > 1)
          {
            this.branelorCursorX.X = leftMin;
            return;
          }
          break;
        case Iocomp.Types.PlotUnitType.Axis:
        case Iocomp.Types.PlotUnitType.XData:
        case Iocomp.Types.PlotUnitType.Seconds:
        case Iocomp.Types.PlotUnitType.index:
        case Iocomp.Types.PlotUnitType.Units:
          if (LimitMinLower && this.branelorCursorX.X < this.LimitMinLowerValue)
          {
            this.branelorCursorX.X = leftMin;
            return;
          }
          break;
      }
      if (this.branelorCursorX.X == leftMin)
        return; //No movement was detected
      if (BRANELORCursorEnabled)
        this.branelorCursorX.Y = 0.5;
      this.NotifyCursorChange();
    }

    /// <summary>
    /// Keeps the interval rectangle pinned vertically at 0.5 while it is enabled, just as the line
    /// cursor is.
    /// </summary>
    private void plotCursorXInterval_BoundsChanged(object sender, BoundsEventArgs e)
    {
      if (this.BRANELORCursorEnabled)
        this.branelorCursorXInterval.Y = 0.5;
    }

    //Used to keep track of the width when dragging the entire cursor interval
    double cursorXIntervalCenter; //Percent or units depending on rectangle
    /// <summary>
    /// Width saved beside the center at MouseLeft, so a rejected drop can restore both.
    /// </summary>
    double cursorXIntervalWidth;
    private void plotCursorXInterval_MouseLeft(object sender, MouseEventArgs e)
    {
      cursorXIntervalCenter = this.branelorCursorXInterval.X;
      cursorXIntervalWidth = this.branelorCursorXInterval.Width;
    }

    /// <summary>
    /// Checks where the interval was dropped. In Percent mode it is rejected only when it lies
    /// wholly outside 0..1, so X = -0.05 with width 0.2 (right edge 0.05) is kept. In the other
    /// unit types it is rejected when its right edge falls below an enabled lower limit. Movement
    /// is detected by comparing the center only, so a change that leaves X the same raises no
    /// event.
    /// </summary>
    private void plotCursorXInterval_MouseUp(object sender, MouseEventArgs e)
    {
      switch (this.branelorCursorXInterval.UnitTypeX)
      {
        case Iocomp.Types.PlotUnitType.Percent:
          //Restrict movement to within the corresponding x-axis
          if (this.branelorCursorXInterval.X + this.branelorCursorXInterval.Width / 2 < 0 || this.branelorCursorXInterval.X - branelorCursorXInterval.Width / 2 > 1)
          {
            this.branelorCursorXInterval.X = cursorXIntervalCenter;
            this.branelorCursorXInterval.Width = cursorXIntervalWidth;
            return;
          }
          break;
        case Iocomp.Types.PlotUnitType.Axis:
        case Iocomp.Types.PlotUnitType.XData:
        case Iocomp.Types.PlotUnitType.Seconds:
        case Iocomp.Types.PlotUnitType.index:
        case Iocomp.Types.PlotUnitType.Units:
          //Restrict movement to the lower limit of the x-axis
          if (LimitMinLower && this.branelorCursorXInterval.X + this.branelorCursorXInterval.Width / 2 < this.LimitMinLowerValue)
          {
            this.branelorCursorXInterval.X = cursorXIntervalCenter;
            this.branelorCursorXInterval.Width = cursorXIntervalWidth;
            return;
          }
          break;
      }
      if (this.branelorCursorXInterval.X == cursorXIntervalCenter)
        return; //No movement was detected
      if (this.BRANELORCursorEnabled)
        this.branelorCursorXInterval.Y = 0.5;
      this.NotifyCursorChange();
    }


    /// <summary>
    /// X on the rectangle is its center. The width comes from both stored edges, and the center is
    /// anchored on the left edge: left 2, right 6 and factor 1 give width 4 and X 4. Since both
    /// edges are read from the fields, setting left and right in either order ends in the same
    /// rectangle.
    /// </summary>
    private void SetCursorXIntervalLeft(double value)
    {
      this.cursorXIntervalLeft = value;
      switch (this.branelorCursorXInterval.UnitTypeWidth)
      {
        case Iocomp.Types.PlotUnitType.Percent:
          this.branelorCursorXInterval.Width = this.plot.XAxes[this.xAxisID].ValueToPercent((this.cursorXIntervalRight - this.cursorXIntervalLeft) * xAxisUnitFactor);
          this.branelorCursorXInterval.X = this.plot.XAxes[this.xAxisID].ValueToPercent(this.cursorXIntervalLeft * xAxisUnitFactor) + this.branelorCursorXInterval.Width / 2;
          break;
        case Iocomp.Types.PlotUnitType.Axis:
        case Iocomp.Types.PlotUnitType.XData:
        case Iocomp.Types.PlotUnitType.Seconds:
        case Iocomp.Types.PlotUnitType.index:
        case Iocomp.Types.PlotUnitType.Units:
          this.branelorCursorXInterval.Width = (this.cursorXIntervalRight - this.cursorXIntervalLeft) * xAxisUnitFactor;
          this.branelorCursorXInterval.X = this.cursorXIntervalLeft * xAxisUnitFactor + this.branelorCursorXInterval.Width / 2;
          break;
      }
    }

    /// <summary>
    /// Mirror of SetCursorXIntervalLeft, anchored on the right edge: X is the right edge minus half
    /// the width, so right 6 with width 4 gives X 4.
    /// </summary>
    private void SetCursorXIntervalRight(double value)
    {
      this.cursorXIntervalRight = value;
      switch (this.branelorCursorXInterval.UnitTypeWidth)
      {
        case Iocomp.Types.PlotUnitType.Percent:
          this.branelorCursorXInterval.Width = this.plot.XAxes[this.xAxisID].ValueToPercent((this.cursorXIntervalRight - this.cursorXIntervalLeft) * xAxisUnitFactor);
          this.branelorCursorXInterval.X = this.plot.XAxes[this.xAxisID].ValueToPercent(this.cursorXIntervalRight * xAxisUnitFactor) - this.branelorCursorXInterval.Width / 2;
          break;
        case Iocomp.Types.PlotUnitType.Axis:
        case Iocomp.Types.PlotUnitType.XData:
        case Iocomp.Types.PlotUnitType.Seconds:
        case Iocomp.Types.PlotUnitType.index:
        case Iocomp.Types.PlotUnitType.Units:
          this.branelorCursorXInterval.Width = (this.cursorXIntervalRight - this.cursorXIntervalLeft) * xAxisUnitFactor;
          this.branelorCursorXInterval.X = this.cursorXIntervalRight * xAxisUnitFactor - this.branelorCursorXInterval.Width / 2;
          break;
      }
    }

    /// <summary>
    /// Reads the edges back from the rectangle after the user moved or resized it: X 4000, width
    /// 4000 and factor 1000 give left 2 and right 6. Percent values are converted through the x
    /// axis first.
    /// </summary>
    private void UpdateCursorXInterval()
    {
      switch (this.branelorCursorXInterval.UnitTypeWidth)
      {
        case Iocomp.Types.PlotUnitType.Percent:
          this.cursorXIntervalLeft = this.x1Axis.PercentToValue(this.branelorCursorXInterval.X - branelorCursorXInterval.Width / 2) / xAxisUnitFactor;
          this.cursorXIntervalRight = this.x1Axis.PercentToValue(this.branelorCursorXInterval.X + branelorCursorXInterval.Width / 2) / xAxisUnitFactor;
          break;
        case Iocomp.Types.PlotUnitType.Axis:
        case Iocomp.Types.PlotUnitType.XData:
        case Iocomp.Types.PlotUnitType.Seconds:
        case Iocomp.Types.PlotUnitType.index:
        case Iocomp.Types.PlotUnitType.Units:
          this.cursorXIntervalLeft = (this.branelorCursorXInterval.X - branelorCursorXInterval.Width / 2) / xAxisUnitFactor;
          this.cursorXIntervalRight = (this.branelorCursorXInterval.X + branelorCursorXInterval.Width / 2) / xAxisUnitFactor;
          break;
      }
    }

    /// <summary>
    /// Single path for cursor notifications. The interval fields are refreshed first so that
    /// CursorXIntervalX1 and X2 match the rectangle. The line cursor wins when it is visible and
    /// has a Finished subscriber; otherwise a visible interval raises
    /// EvtCursorXIntervalChangedFinished. Nothing is raised while the cursors are disabled.
    /// </summary>
    public void NotifyCursorChange()
    {
      if (!BRANELORCursorEnabled)
        return;
      UpdateCursorXInterval();
      if (this.branelorCursorX.Visible && this.EvtCursorXChangedFinished != null)
      {
        this.EvtCursorXChangedFinished(this, new CursorXChangedEventArgs(TraceChIDs, this.CursorXValue));
      }
      else if (this.branelorCursorXInterval.Visible)
      {
        if (this.EvtCursorXIntervalChangedFinished != null)
          this.EvtCursorXIntervalChangedFinished(this, new CursorXIntervalChangedEventArgs(TraceChIDs, this.CursorXIntervalX1, this.CursorXIntervalX2));
      }
    }

    /// <summary>
    /// Interval edges in caller units, plus the IDs of the traces present when the event was
    /// raised.
    /// </summary>
    public class CursorXIntervalChangedEventArgs : EventArgs
    {
      public double Left { get; private set; }
      public double Right { get; private set; }
      public List<int> TraceChIDs { get; private set; }

      public CursorXIntervalChangedEventArgs(List<int> traceChIDs, double left, double right)
      {
        this.TraceChIDs = traceChIDs;
        this.Left = left;
        this.Right = right;
      }
    }

    /// <summary>
    /// NotifyCursorChange passes the new list built by the TraceChIDs property, so later changes to
    /// the panel's traces do not alter it.
    /// </summary>
    public class CursorXChangedEventArgs : EventArgs
    {
      public double X { get; private set; }
      public List<int> TraceChIDs { get; private set; } //All these traces are displayed at cursor position x

      public CursorXChangedEventArgs(List<int> traceChIDs, double x)
      {
        this.TraceChIDs = traceChIDs;
        this.X = x;
      }
    }

    /// <summary>
    /// Click position in caller units on the x and y axes.
    /// </summary>
    public class MouseClickEventArgs : EventArgs
    {
      public double X { get; private set; }
      public double Y { get; private set; }

      public MouseClickEventArgs(double x, double y)
      {
        this.X = x;
        this.Y = y;
      }
    }

    /// <summary>
    /// TimeStamp is the point's x value divided by xAxisUnitFactor and truncated to long.
    /// </summary>
    public class DataPointClickEventArgs : EventArgs
    {
      public int TraceID { get; private set; }
      public int DataPointIndex { get; private set; }
      public long TimeStamp { get; private set; }

      public DataPointClickEventArgs(int traceID, int dataPointIndex, long timeStamp)
      {
        TraceID = traceID;
        DataPointIndex = dataPointIndex;
        TimeStamp = timeStamp;
      }
    }

    public class LegendClickEventArgs : EventArgs
    {
      public int TraceID { get; private set; }

      public LegendClickEventArgs(int traceID)
      {
        this.TraceID = traceID;
      }
    }

    public delegate void CursorXChangedEventHandler(object sender, CursorXChangedEventArgs e);
    public delegate void CursorXIntervalChangedEventHandler(object sender, CursorXIntervalChangedEventArgs e);
    public delegate void DataPointClickEventHandler(object sender, DataPointClickEventArgs e);
    public delegate void LegendClickEventHandler(object sender, LegendClickEventArgs e);
    public delegate void MouseClickEventHandler(object sender, MouseClickEventArgs e);

    #endregion

    #region Plot Building

    /// <summary>
    /// Clears the channel annotations, then the traces with their paired markers, then any markers
    /// left without a trace.
    /// </summary>
    public void RemoveAll()
    {
      this.RemoveChAnnotations();
      this.RemoveTraces();
      this.RemoveMarkers();
    }

    /// <summary>
    /// Replaces all traces and markers with one marker-only channel for chID, colored with the
    /// first trace color. RemoveMarkers has to run first, because AddNewMarker_OLD uses
    /// Dictionary.Add, which throws on an existing key.
    /// </summary>
    public void SetSingleMarker(int chID, string label)
    {
      this.RemoveTraces();
      this.RemoveMarkers();
      AddNewMarker_OLD(chID);
      this.GetMarker(chID).Color = PropertyGUI.GetTraceColor(0);
    }

    /// <summary>
    /// Replaces all traces and markers with a single trace, plus a marker channel of the same color
    /// when createMarkerChannel is set.
    /// </summary>
    public void SetSingleTrace(int chID, string label, bool withTraceMarker, bool createMarkerChannel, bool enableSelection = false)
    {
      this.RemoveTraces();
      this.RemoveMarkers();
      AddTrace(chID, label, PropertyGUI.GetTraceColor(0), withTraceMarker, createMarkerChannel, enableSelection);
      this.GetTrace(chID).Color = PropertyGUI.GetTraceColor(0);
      if (createMarkerChannel)
        this.GetMarker(chID).Color = this.GetTrace(chID).Color;
    }

    public bool HasTrace(int traceID)
    {
      lock (update)
        return traces.ContainsKey(traceID);
    }

    /// <summary>
    /// Sets Enabled separately on the trace channels and the marker channels.
    /// </summary>
    public void EnableSelection(bool enableTraceSelection, bool enableMarkerSelection)
    {
      lock (update)
      {
        foreach (PlotChannelTrace trace in this.traces.Values)
          trace.Enabled = enableTraceSelection;
        foreach (PlotChannelTrace marker in this.markers.Values)
          marker.Enabled = enableMarkerSelection;
      }
    }

    /// <summary>
    /// Adds a trace channel and, on request, a marker-only channel (hidden line, circle markers)
    /// under the same ID. A repeated ID is ignored, so the first label and color stay. Only the
    /// trace channel subscribes to DataPointClick, so clicks on the marker channel raise no panel
    /// events.
    /// </summary>
    public void AddTrace(int traceID, string label, Color color, bool withTraceMarker, bool createMarkerChannel, bool enableSelection)
    {
      lock (update)
      {
        if (HasTrace(traceID))
          return;

        PlotChannelTrace trace = new PlotChannelTrace()
        {
          Name = label,
          Color = color,
        };
        trace.Trace.Visible = true;
        trace.Markers.Visible = false;
        trace.DrawCustomDataPointAttributes = false;
        trace.UserCanEdit = false;
        trace.UserCanMoveDataPoints = false;
        trace.Enabled = enableSelection;
        this.traces.Add(traceID, trace);
        this.plot.Channels.Add(trace);
        chLabels.Add(traceID, label); //Just for viewing reasons.
        // withTraceMarker draws markers on the trace channel itself, while createMarkerChannel
        // adds a separate channel.
        if (withTraceMarker)
          trace.Markers.Visible = true;

        if (createMarkerChannel)
        {
          PlotChannelTrace traceMarker = new PlotChannelTrace()
          {
            Name = "Marker_" + label,
            Color = trace.Color,
          };
          traceMarker.Trace.Visible = false;
          traceMarker.Markers.Visible = true;
          traceMarker.Markers.Style = Iocomp.Types.PlotMarkerStyle.Circle;
          traceMarker.DrawCustomDataPointAttributes = false;
          traceMarker.UserCanEdit = false;
          traceMarker.UserCanMoveDataPoints = false;
          traceMarker.Enabled = enableSelection;
          this.markers.Add(traceID, traceMarker);
          this.plot.Channels.Add(traceMarker);
        }

        trace.DataPointClick += Trace_DataPointClick;
      }
    }

    /// <summary>
    /// Returns null for an unknown ID.
    /// </summary>
    public PlotChannelTrace GetTrace(int chID)
    {
      PlotChannelTrace ret = null;
      lock (update)
      {
        if (HasTrace(chID))
          ret = traces[chID];
      }
      return ret;
    }

    /// <summary>
    /// Finds the trace ID by comparing the sender channel with each dictionary value. A point index
    /// other than -1 raises EvtDataPointClick with the point's x value in caller units, and
    /// EvtLegendClick follows for every left click. Both events are raised while the update lock is
    /// held.
    /// </summary>
    private void Trace_DataPointClick(object sender, PlotChannelDataPointClickEventArgs e)
    {
      if (e.Button != MouseButtons.Left) //Only the left button is handled
        return;

      lock (update)
      {
        int traceId = -1;
        foreach (KeyValuePair<int, PlotChannelTrace> entry in traces)
          if (entry.Value == e.Channel)
          {
            traceId = entry.Key;
            break;
          }

        int dataPointIndex = e.Index;
        if (dataPointIndex != -1)
        {
          // For example, an x value of 2500.9 with a factor of 1000 gives 2.5009, which truncates
          // to 2.
          long timeStamp = (long)(traces[traceId].GetX(dataPointIndex) / xAxisUnitFactor);

          if (this.EvtDataPointClick != null)
            this.EvtDataPointClick(this, new DataPointClickEventArgs(traceId, dataPointIndex, timeStamp));
        }

        if(this.EvtLegendClick != null)
            this.EvtLegendClick(this, new LegendClickEventArgs(traceId));
      }
    }

    /// <summary>
    /// Returns null when chID has no marker channel.
    /// </summary>
    public PlotChannelTrace GetMarker(int chID)
    {
      PlotChannelTrace ret = null;
      lock (update)
      {
        if (markers.ContainsKey(chID))
          ret = markers[chID];
      }
      return ret;
    }

    /// <summary>
    /// Throws ArgumentException for an unknown ID. The click handler is detached before the channel
    /// leaves the plot, and Dictionary.Remove on a missing marker key just returns false.
    /// </summary>
    public void RemoveTrace(int chID)
    {
      lock (update)
      {
        if (!HasTrace(chID))
          throw new ArgumentException("Trace does not exist with id " + chID.ToString());
        traces[chID].DataPointClick -= Trace_DataPointClick;
        this.plot.Channels.Remove(traces[chID]);
        traces.Remove(chID);
        chLabels.Remove(chID);
        if (markers.ContainsKey(chID))
        {
          this.plot.Channels.Remove(markers[chID]);
        }
        markers.Remove(chID);
      }
    }

    /// <summary>
    /// Removes every trace together with its paired marker. Only markers changes during the loop,
    /// so enumerating traces stays valid, and traces is cleared afterwards. Markers without a
    /// trace, such as those from AddNewMarker_OLD, are left for RemoveMarkers.
    /// </summary>
    public void RemoveTraces()
    {
      lock (update)
      {
        foreach (KeyValuePair<int, PlotChannelTrace> trace in this.traces)
        {
          int chID = trace.Key;
          this.plot.Channels.Remove(traces[chID]);
          if (markers.ContainsKey(chID))
          {
            this.plot.Channels.Remove(markers[chID]);
            markers.Remove(chID);
          }
        }
        
        traces.Clear();
        chLabels.Clear();
      }
    }
    /// <summary>
    /// Creates a marker-only channel with no color and Enabled false; callers set the color
    /// afterwards through GetMarker.
    /// </summary>
    private void AddNewMarker_OLD(int chID)
    {
      lock (update)
      {
        PlotChannelTrace marker = new PlotChannelTrace()
        {
          Name = "Marker_" + chID.ToString(),
        };
        marker.Trace.Visible = false;
        marker.Markers.Visible = true;
        marker.Markers.Style = Iocomp.Types.PlotMarkerStyle.Circle;

        marker.DrawCustomDataPointAttributes = false;
        marker.UserCanEdit = false;
        marker.UserCanMoveDataPoints = false;
        marker.Enabled = false;

        this.markers.Add(chID, marker);
        this.plot.Channels.Add(marker);
      }
    }

    private void RemoveMarkers()
    {
      lock (update)
      {
        foreach (KeyValuePair<int, PlotChannelTrace> marker in this.markers)
          this.plot.Channels.Remove(marker.Value);
        this.markers.Clear();
      }
    }

    /// <summary>
    /// Removes only the annotations recorded in chAnnotations; the cursor annotations stay.
    /// </summary>
    public void RemoveChAnnotations()
    {
      lock (update)
      {
        foreach (PlotAnnotationBase chAnnotation in chAnnotations)
          plot.Annotations.Remove(chAnnotation);
        chAnnotations.Clear();
      }
    }

    /// <summary>
    /// Adds two annotations at timeStamp: a vertical line from 0 to 1 in Percent y units, and a
    /// bold label at 0.9 of the height. Both are bound to the x axis by name and take timeStamp in
    /// plotted units, without xAxisUnitFactor, so 2500 sits at 2500 on the axis.
    /// </summary>
    protected void AddChAnnotation(double timeStamp, string label)
    {
      lock (update)
      {
        PlotAnnotationLine annotationLine = new PlotAnnotationLine()
        {
          XAxisName = plot.XAxes[this.xAxisID].Name, //make sure the "x" is relative to correct axis
        };
        annotationLine.Pen.Color = Color.Red;
        annotationLine.Visible = true;
        annotationLine.Enabled = false;
        annotationLine.UnitTypeX = Iocomp.Types.PlotUnitType.Units;
        annotationLine.UnitTypeY = Iocomp.Types.PlotUnitType.Percent;
        annotationLine.Point1X = timeStamp;
        annotationLine.Point2X = timeStamp;
        annotationLine.Point1Y = 0;
        annotationLine.Point2Y = 1;
        chAnnotations.Add(annotationLine);
        plot.Annotations.Add(annotationLine);

        PlotAnnotationText annotationText = new PlotAnnotationText()
        {
          XAxisName = plot.XAxes[this.xAxisID].Name //make sure the "x" is relative to correct axis
        };
        annotationText.Text = label;
        annotationText.Font = chAnnotationFont;
        annotationText.FixedSize = true; //this will prevent the zooming on the annotation text
        annotationText.ForeColor = Color.Red;
        annotationText.Visible = true;
        annotationText.Enabled = false;
        annotationText.UnitTypeX = Iocomp.Types.PlotUnitType.Units;
        annotationText.UnitTypeY = Iocomp.Types.PlotUnitType.Percent;
        annotationText.X = timeStamp;
        annotationText.Y = 0.9;
        chAnnotations.Add(annotationText);
        plot.Annotations.Add(annotationText);
      }
    }

    /// <summary>
    /// Shows the label with empty text; call SetLabelText afterwards, because this method resets
    /// the text.
    /// </summary>
    protected void SetLabel(Font font, Color color)
    {
      plot.Labels[labelID].Visible = true;
      plot.Labels[labelID].Text = "";
      plot.Labels[labelID].ForeColor = color;
      plot.Labels[labelID].Font = font;
      plot.Labels[labelID].MarginOuter = 0;
    }

    protected void SetLabelText(string txt)
    {
      plot.Labels[labelID].Text = txt;
    }
    #endregion


    protected override void OnSizeChanged(EventArgs e)
    {
      base.OnSizeChanged(e);

      HandleSizeChanged();
    }

    /// <summary>
    /// Places the plot over rectDisplay and subtracts the toolbar height when the toolbar is
    /// visible, since the toolbar docks at the bottom. Layout is suspended so that the four
    /// assignments take effect together.
    /// </summary>
    private void HandleSizeChanged()
    {
      this.SuspendLayout();

      plot.Left = rectDisplay.Left;
      plot.Top = rectDisplay.Top;
      plot.Width = rectDisplay.Width;
      plot.Height = rectDisplay.Height;

      if (plotToolBar.Visible) { plot.Height -= plotToolBar.Height; }

      this.ResumeLayout();
    }

    /// <summary>
    /// Sets the x range from the smallest XMin to the largest XMax over all traces, so traces
    /// spanning 0..10 and 5..20 give Min 0 and Span 20. The axis is left alone when every trace is
    /// empty. A visible Percent cursor is then notified, because its value changes with the new
    /// range.
    /// </summary>
    public void ZoomToFitX()
    {
      double xMin = double.MaxValue;
      double xMax = double.MinValue;
      bool empty = true;
      lock (update)
      {
        foreach (KeyValuePair<int, PlotChannelTrace> trace in this.traces)
        {
          if (trace.Value.Count != 0)
            empty = false;
          if (trace.Value.XMin < xMin)
            xMin = trace.Value.XMin;
          if (trace.Value.XMax > xMax)
            xMax = trace.Value.XMax;
        }
      }
      if (!empty)
      {
        this.plot.XAxes[this.xAxisID].Min = xMin;
        this.plot.XAxes[this.xAxisID].Span = xMax - xMin;
      }
      if(BRANELORCursorX.Visible && BRANELORCursorX.UnitTypeX == PlotUnitType.Percent || BRANELORCursorXInterval.Visible && BRANELORCursorXInterval.UnitTypeX == PlotUnitType.Percent)
        this.NotifyCursorChange();
    }

    /// <summary>
    /// Works like ZoomToFitX for y, with 10% padding relative to the size of each end: YMin -2 and
    /// YMax 5 become -2.2 and 5.5, giving Span 7.7. An end at 0 gets no padding.
    /// </summary>
    public void ZoomToFitY()
    {
      double yMin = double.MaxValue;
      double yMax = double.MinValue;
      bool empty = true;
      lock (update)
      {
        foreach (KeyValuePair<int, PlotChannelTrace> trace in this.traces)
        {
          if (trace.Value.Count != 0)
            empty = false;
          if (trace.Value.YMin < yMin)
            yMin = trace.Value.YMin;
          if (trace.Value.YMax > yMax)
            yMax = trace.Value.YMax;
        }
      }
      if (!empty)
      {
        yMin -= 0.1 * Math.Abs(yMin);
        yMax += 0.1 * Math.Abs(yMax);
        this.plot.YAxes[this.yAxisID].Min = yMin;
        this.plot.YAxes[this.yAxisID].Span = yMax - yMin;
      }
    }

    /// <summary>
    /// Returns a new list of the current trace IDs, taken under the lock, so callers can keep it or
    /// iterate over it without holding the lock.
    /// </summary>
    public List<int> TraceChIDs
    {
      get
      {
        lock (update)
          return new List<int>(traces.Keys);
      }
    }
  }
}
