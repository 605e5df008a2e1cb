/*
 * Wraps an Iocomp Plot in an abstract WinForms panel. The panel builds an Iocomp toolbar, which
 * starts hidden, plus one X axis, one Y axis, a data view, a legend and a label. Derived panels
 * add traces and optional marker channels under integer IDs. These are kept in dictionaries that
 * mirror the plot's channel collection, and derived panels can also place channel annotations, ROI
 * rectangles and vertical line cursors. Positions enter as long values and are multiplied by
 * xAxisUnitFactor into axis units. When a user finishes dragging a cursor, or clicks a trace
 * point, the axis value is divided back and truncated to a long before EvtROICursor, EvtLineCursor
 * or EvtDataPointClick is raised. The plot's bounds are set by hand from rectDisplay whenever the
 * panel resizes or the toolbar is shown or hidden.
 */
using Iocomp.Instrumentation.Plotting;
using Iocomp.Classes;
using System.Collections.Generic;
using System;
using System.Windows.Forms;
using System.Drawing;
using Iocomp.Types;

namespace CardioPlots.IOPlot
{
    /// <summary>
    /// A IOPlot control which consists of a toolstip, panel containing Iocomp PlotToolbar and an IOcomp Plot.
    /// The IocompToolStripVisible property can be used to turn of the associated Iocomp tool bar.
    /// </summary>
    public abstract class PanelIOC : PanelToolStrip
    {
        #region Controls
        /// <summary>
        /// Protected so derived panels can reach the Iocomp toolbar; while it is visible,
        /// ResizePlotPanel subtracts its height from the plot.
        /// </summary>
        protected PlotToolBarStandard plotToolBar;
        private PlotToolBarButton toolBarButtonPlotToolOptions;
        private PlotToolBarButton toolBarButtonSep0;
        private PlotToolBarButton toolBarButtonPointMark;
        private PlotToolBarButton toolBarButtonSep1;
        private PlotToolBarButton toolBarButtonZoomToFitX;
        private PlotToolBarButton toolBarButtonZoomToFitY;
        private PlotToolBarButton toolBarButtonSep2;
        private PlotToolBarButton toolBarButtonPrint;
        private PlotToolBarButton toolBarButtonSave;
        private System.Windows.Forms.ImageList imageListPlot;
        #endregion
        #region Control Properties
        /// <summary>
        /// The setter calls ResizePlotPanel so the plot grows into, or gives back, the strip the
        /// bottom-docked toolbar uses. InitializeComponent hides the toolbar, so this reads false
        /// at first; the WinForms Visible getter also reports false while the panel itself is not
        /// shown.
        /// </summary>
        public bool IocompToolStripVisible
        {
            set
            {
                plotToolBar.Visible = value;
                ResizePlotPanel();
            }
            get
            {
                return plotToolBar.Visible;
            }
        }
        /// <summary>
        /// Returns the live label object registered with the plot, so changes made through it show
        /// on the plot directly.
        /// </summary>
        public PlotLabelBasic PlotLabel
        {
            get
            {
                return label;
            }
        }
        /// <summary>
        /// Returns the live legend, which InitializeComponent adds to the plot hidden with black
        /// text.
        /// </summary>
        public PlotLegendBase PlotLegend
        {
            get
            {
                return legend;
            }
        }
        /// <summary>
        /// Write-only; it sets the title text of the single X axis.
        /// </summary>
        public string PlotAxisXLabel
        {
            set
            {
                xAxis.Title.Text = value;
            }
        }
        public string PlotAxisYLabel
        {
            set
            {
                yAxis.Title.Text = value;
            }
        }
        /// <summary>
        /// Applies to the X axis only. InitializeComponent enables this limit with
        /// LimitMinLowerValue 0 before any caller can change it.
        /// </summary>
        public bool LimitMinLower
        {
            set
            {
                xAxis.ScaleRange.LimitMinLowerEnabled = value;
            }
            get
            {
                return xAxis.ScaleRange.LimitMinLowerEnabled;
            }
        }
        public bool LimitMaxUpper
        {
            set
            {
                xAxis.ScaleRange.LimitMaxUpperEnabled = value;
            }
            get
            {
                return xAxis.ScaleRange.LimitMaxUpperEnabled;
            }
        }
        /// <summary>
        /// Unlike the cursor methods, this value goes to the axis as is, in axis units, without
        /// xAxisUnitFactor.
        /// </summary>
        public double LimitMinLowerValue
        {
            set
            {
                xAxis.ScaleRange.LimitMinLowerValue = value;
            }
            get
            {
                return xAxis.ScaleRange.LimitMinLowerValue;
            }
        }
        public double LimitMaxUpperValue
        {
            set
            {
                xAxis.ScaleRange.LimitMaxUpperValue = value;
            }
            get
            {
                return xAxis.ScaleRange.LimitMaxUpperValue;
            }
        }
        /// <summary>
        /// Builds a new list from the dictionary keys, so callers get a snapshot and editing it
        /// does not add or remove traces.
        /// </summary>
        public List<int> TraceIDs  
        {
            get
            {
                return new List<int>(traces.Keys);
            }
        }
        #endregion
        #region Cursors
        #region ROI Cursor
        /// <summary>
        /// ROI cursors keyed by the caller's id; each entry's rectangle annotation is also in
        /// plot.Annotations until RemoveROICursor takes it out.
        /// </summary>
        private Dictionary<int, ROICursor> roiDict = new Dictionary<int, ROICursor>();
        public delegate void ROICursorEventHandler(Object sender, ROICursorEventArgs e);
        /// <summary>
        /// Raised once per finished drag of an ROI rectangle, with its edges already converted back
        /// to caller units by ROICursorChanged.
        /// </summary>
        public event ROICursorEventHandler EvtROICursor;
        /// <summary>
        /// Edges are long values in caller units, truncated from axis units, so fractional axis
        /// positions are lost.
        /// </summary>
        public class ROICursorEventArgs : System.EventArgs
        {
            #region Properties
            public int ID { get; private set; }
            public long Left { get; private set; }
            public long Right { get; private set; }
            #endregion 
            #region Constructor
            public ROICursorEventArgs(int id, long left, long right)
            {
                ID = id;
                Left = left;
                Right = right;
            }
            #endregion
        }
        /// <summary>
        /// Converts caller units to axis units before building the rectangle; for example, with
        /// xAxisUnitFactor 0.001, left 1000 and right 3000 become 1.0 and 3.0. An id that already
        /// exists is ignored and the existing cursor keeps its color and position.
        /// </summary>
        public void AddROICursor(int id, System.Drawing.Color color, long left, long right)
        {
            if (!roiDict.ContainsKey(id))
            {
                ROICursor cursor = new ROICursor(id, color, left * xAxisUnitFactor, right * xAxisUnitFactor);
                cursor.EvtROIFinished += new ROICursor.ROIChangedEventHandler(ROICursorChanged);
                roiDict.Add(id, cursor);
                plot.Annotations.Add(cursor.ROIAnnotation);
            }
        }
        /// <summary>
        /// An unknown id is silently ignored.
        /// </summary>
        public void ShowROICursor(int id, bool visible)
        {
            if (roiDict.ContainsKey(id))
                roiDict[id].Visible = visible;
        }
        /// <summary>
        /// A new delegate instance can detach the handler AddROICursor attached, because delegate
        /// equality compares target and method. The annotation is taken off the plot before the
        /// dictionary entry is dropped.
        /// </summary>
        public void RemoveROICursor(int id)
        {
            if (roiDict.ContainsKey(id))
            {
                roiDict[id].EvtROIFinished -= new ROICursor.ROIChangedEventHandler(ROICursorChanged);
                plot.Annotations.Remove(roiDict[id].ROIAnnotation);
                roiDict.Remove(id);
            }
        }
        /// <summary>
        /// The keys are copied to an array first because RemoveROICursor(id) removes entries from
        /// roiDict, and changing a Dictionary while enumerating its Keys throws
        /// InvalidOperationException.
        /// </summary>
        public void RemoveROICursor()
        {
            int[] keysAsArray = new int[roiDict.Keys.Count];
            roiDict.Keys.CopyTo(keysAsArray, 0);
            for (int i = 0; i < keysAsArray.Length; i++)
            {
                RemoveROICursor(keysAsArray[i]);
            }
        }
        /// <summary>
        /// Left is applied before Right, and each setter keeps the opposite edge fixed, so the
        /// second assignment sees the new left edge. An unknown id does nothing.
        /// </summary>
        public void SetROICursor(int id, double left, double right)
        {
            if (roiDict.ContainsKey(id))
                roiDict[id].Left = left * xAxisUnitFactor;
            if (roiDict.ContainsKey(id))
                roiDict[id].Right = right * xAxisUnitFactor;
        }
        /// <summary>
        /// Divides axis positions by xAxisUnitFactor and casts to long, which truncates toward
        /// zero; with factor 0.001, an edge dragged to 2.5 becomes 2500, and with factor 1, an edge
        /// at 2.9 becomes 2.
        /// </summary>
        private void ROICursorChanged(Object sender, ROICursor.ROIChangedEventArgs e)
        {
            long left = (long)(e.Left / xAxisUnitFactor);
            long right = (long)(e.Right / xAxisUnitFactor);
            if (EvtROICursor != null)
                EvtROICursor(this, new ROICursorEventArgs(e.ID, left, right));
        }
        /// <summary>
        /// Returns null rather than throwing when the id is not registered.
        /// </summary>
        protected ROICursor GetROICursor(int id)
        {
            if (roiDict.ContainsKey(id))
                return roiDict[id];
            else
                return null;
        }
        #endregion
        #region Line Cursor
        public delegate void LineCursorEventHandler(Object sender, LineCursorEventArgs e);
        /// <summary>
        /// Raised once per finished drag of a line cursor, with X converted back to caller units by
        /// LineCursorChanged.
        /// </summary>
        public event LineCursorEventHandler EvtLineCursor;
        public class LineCursorEventArgs : System.EventArgs
        {
            #region Properties
            public int ID { get; private set; }
            public long X { get; private set; }
            #endregion
            #region Constructor
            public LineCursorEventArgs(int id, long x)
            {
                ID = id;
                X = x;
            }
            #endregion
        }
        /// <summary>
        /// Line cursors keyed by an id that AddLineCursor picks itself; each cursor's line
        /// annotation is also in plot.Annotations.
        /// </summary>
        private Dictionary<int, LineCursor> lineDict = new Dictionary<int, LineCursor>();
        /// <summary>
        /// Picks the lowest unused id starting at 0; with ids 0, 1 and 3 in use it returns 2. The
        /// caller's x is multiplied by xAxisUnitFactor before the line is placed, and the chosen id
        /// is returned for later calls.
        /// </summary>
        protected int AddLineCursor(System.Drawing.Color color, long x)
        {
            int id = 0;
            while (lineDict.ContainsKey(id))
                id++;

            if (!lineDict.ContainsKey(id))
            {
                LineCursor cursor = new LineCursor(id, color, x * xAxisUnitFactor);
                cursor.EvtPosFinished += new LineCursor.PosChangedEventHandler(LineCursorChanged);
                lineDict.Add(id, cursor);
                plot.Annotations.Add(cursor.LineAnnotation);
            }

            return id;
        }
        /// <summary>
        /// Same conversion as ROICursorChanged: the axis position is divided by xAxisUnitFactor and
        /// truncated to a long.
        /// </summary>
        private void LineCursorChanged(Object sender, LineCursor.PosChangedEventArgs e)
        {
            long x = (long)(e.X / xAxisUnitFactor);
            if (EvtLineCursor != null)
                EvtLineCursor(this, new LineCursorEventArgs(e.ID, x));
        }
        protected void RemoveLineCursor()
        {

        }
        protected void RemoveLineCursor(int id)
        {
            if (lineDict.ContainsKey(id))
            {

            }
        }
        /// <summary>
        /// Returns null when the id is not registered.
        /// </summary>
        protected LineCursor GetLineCursor(int id)
        {
            if (lineDict.ContainsKey(id))
                return lineDict[id];
            else
                return null;
        }
        /// <summary>
        /// x is in caller units and is scaled by xAxisUnitFactor; an unknown id is ignored.
        /// </summary>
        protected void SetLineCursor(int id, double x)
        {
            if (lineDict.ContainsKey(id))
                lineDict[id].X = x * xAxisUnitFactor;
        }
        #endregion
        #endregion
        #region Base class implementation for basic plot functionality (add and remove traces, mouse, label etc.)
        public class MouseClickEventArgs : System.EventArgs
        {
            #region Properties
            public double X { get; private set; }
            public double Y { get; private set; }
            #endregion
            #region Constructor
            public MouseClickEventArgs(double x, double y)
            {
                X = x;
                Y = y;
            }
            #endregion
        }
        /// <summary>
        /// Event argument class used when clicking a data point on a trace (channel) on the plot.
        /// </summary>
        public class DataPointClickEventArgs : System.EventArgs
        {
            #region Declarations

            int _traceIndex;
            int _dataPointIndex;
            long _timeStamp;

            #endregion

            #region Properties

            /// <summary>
            /// Index of the clicked trace.
            /// </summary>
            public int TraceIndex
            {
                private set { _traceIndex = value; }
                get { return _traceIndex; }
            }

            /// <summary>
            /// Index of the clicked data point.
            /// </summary>
            public int DataPointIndex
            {
                private set { _dataPointIndex = value; }
                get { return _dataPointIndex; }
            }

            /// <summary>
            /// Time stamp of the clicked data point.
            /// </summary>
            public long TimeStamp
            {
                private set { _timeStamp = value; }
                get { return _timeStamp; }
            }
            #endregion

            #region Constructor

            /// <summary>
            /// TraceIndex receives the trace's dictionary key from TraceClicked, not its position
            /// in the plot's channel list, and TimeStamp is already in caller units.
            /// </summary>
            public DataPointClickEventArgs(int traceIndex, int dataPointIndex, long timeStamp)
            {
                TraceIndex = traceIndex;
                DataPointIndex = dataPointIndex;
                TimeStamp = timeStamp;
            }

            #endregion
        }
        public delegate void MouseClickEventHandler(Object sender, MouseClickEventArgs e);
        public event MouseClickEventHandler EvtMouseClick;
        /// <summary>
        /// Delegate defining the event handler used when a data point on a trace (channel) is clicked on the plot.
        /// </summary>
        public delegate void DataPointClickEventHandler(object sender, DataPointClickEventArgs e);
        /// <summary>
        /// Event signalling that a data point on a trace (channel) on the plot was clicked.
        /// </summary>
        public event DataPointClickEventHandler EvtDataPointClick;
        protected object setting = new object();
        /// <summary>
        /// Indexes returned by the plot's collection Add calls in InitializeComponent; they stay -1
        /// until then and are used afterwards to reach the axis, label and so on through
        /// plot.XAxes, plot.Labels and the like.
        /// </summary>
        protected int viewID = -1;
        protected int xAxisID = -1;
        protected int yAxisID = -1;
        protected int labelID = -1;
        protected int legendID = -1;
        /// <summary>
        /// Created as a field initializer, so it already exists when the constructor's
        /// InitializeComponent links the toolbar to it.
        /// </summary>
        protected Plot plot = new Plot();
        private PlotXAxis xAxis = new PlotXAxis();
        private PlotYAxis yAxis = new PlotYAxis();
        private PlotDataView data = new PlotDataView();
        private PlotLabelBasic label = new PlotLabelBasic();
        private PlotLegendBase legend = new PlotLegendBasic();
        protected double yAxisUnitFactor = 1.0;
        /// <summary>
        /// Multiplier from caller units to X axis units, used by every cursor method and by
        /// TraceClicked. It is also the divisor on the way back, so a value of 0 would give
        /// infinite or NaN positions.
        /// </summary>
        protected double xAxisUnitFactor = 1.0;
        /// <summary>
        /// Every line and text annotation created by AddChAnnotation, kept so RemoveChAnnotations
        /// can take exactly those off the plot.
        /// </summary>
        List<PlotAnnotationBase> chAnnotations = new List<PlotAnnotationBase>();
        /// <summary>
        /// Trace channels keyed by trace ID; chLabels always receives the same keys in AddTrace and
        /// loses them in RemoveTrace and RemoveTraces.
        /// </summary>
        protected Dictionary<int, PlotChannelTrace> traces = new Dictionary<int, PlotChannelTrace>();
        /// <summary>
        /// Marker channels keyed by the ID of the trace they belong to, filled by AddTrace with
        /// createMarkerChannel or by AddMarker.
        /// </summary>
        protected Dictionary<int, PlotChannelTrace> markers = new Dictionary<int, PlotChannelTrace>();
        protected Dictionary<int, string> chLabels = new Dictionary<int, string>();
        protected long timeStampLastValue = Int64.MinValue;

        public PanelIOC()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Builds the toolbar and its buttons inside LoadingBegin/LoadingEnd pairs, links it to the
        /// plot, and fills the image list. It then adds the data view, axes, legend and label to
        /// the plot and stores their collection indexes. The toolbar is hidden at the start and the
        /// plot uses DockStyle.None, so ResizePlotPanel alone sets the plot's bounds. The label
        /// stays hidden and empty until SetLabel is called.
        /// </summary>
        private void InitializeComponent()
        {
            plotToolBar = new PlotToolBarStandard();
            plotToolBar.Hide();
            toolBarButtonPlotToolOptions = new PlotToolBarButton();

            toolBarButtonSep0 = new PlotToolBarButton();
            toolBarButtonPointMark = new PlotToolBarButton();
            toolBarButtonSep1 = new PlotToolBarButton();
            toolBarButtonZoomToFitX = new PlotToolBarButton();
            toolBarButtonZoomToFitY = new PlotToolBarButton();
            toolBarButtonSep2 = new PlotToolBarButton();
            toolBarButtonPrint = new PlotToolBarButton();
            toolBarButtonSave = new PlotToolBarButton();
            imageListPlot = new System.Windows.Forms.ImageList();
            plotToolBar.LoadingBegin();
            plotToolBar.Appearance = System.Windows.Forms.ToolBarAppearance.Flat;

            //
            // plotToolBar
            //
            this.plotToolBar.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
            this.toolBarButtonPlotToolOptions,
            this.toolBarButtonSep0,
            this.toolBarButtonPointMark,
            this.toolBarButtonSep1,
            this.toolBarButtonZoomToFitX,
            this.toolBarButtonZoomToFitY,
            this.toolBarButtonSep2,
            this.toolBarButtonPrint,
            this.toolBarButtonSave});
            this.plotToolBar.DropDownArrows = true;
            this.plotToolBar.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.plotToolBar.ImageList = this.imageListPlot;
            this.plotToolBar.Location = new System.Drawing.Point(0, 0);
            this.plotToolBar.Name = "plotToolBar";
            this.plotToolBar.Plot = this.plot;
            this.plotToolBar.ShowToolTips = true;
            this.plotToolBar.Size = new System.Drawing.Size(707, 28);
            this.plotToolBar.TabIndex = 2;
            this.plotToolBar.LoadingEnd();

            //
            // toolBarButtonPlotToolOptions
            //
            this.toolBarButtonPlotToolOptions.LoadingBegin();
            this.toolBarButtonPlotToolOptions.Command = Iocomp.Types.PlotToolBarCommandStyle.PlotToolOptions;
            this.toolBarButtonPlotToolOptions.ImageIndex = 8;
            this.toolBarButtonPlotToolOptions.Name = "toolBarButtonPlotToolOptions";
            this.toolBarButtonPlotToolOptions.ToolTipText = "Plot Tools Options";
            this.toolBarButtonPlotToolOptions.LoadingEnd();


            //
            // toolBarButtonSep0
            //
            this.toolBarButtonSep0.LoadingBegin();
            this.toolBarButtonSep0.Command = Iocomp.Types.PlotToolBarCommandStyle.None;
            this.toolBarButtonSep0.Enabled = false;
            this.toolBarButtonSep0.Name = "toolBarButtonSep0";
            this.toolBarButtonSep0.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
            this.toolBarButtonSep0.LoadingEnd();

            // toolBarButtonPointMark
            //
            this.toolBarButtonPointMark.LoadingBegin();
            this.toolBarButtonPointMark.Command = Iocomp.Types.PlotToolBarCommandStyle.PointMark;
            this.toolBarButtonPointMark.ImageIndex = 9;
            this.toolBarButtonPointMark.Name = "toolBarButtonPointMark";
            this.toolBarButtonPointMark.ToolTipText = "Point Mark";
            this.toolBarButtonPointMark.LoadingEnd();

            // toolBarButtonSep1
            //
            this.toolBarButtonSep1.LoadingBegin();
            this.toolBarButtonSep1.Command = Iocomp.Types.PlotToolBarCommandStyle.None;
            this.toolBarButtonSep1.Enabled = false;
            this.toolBarButtonSep1.Name = "toolBarButtonSep1";
            this.toolBarButtonSep1.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
            this.toolBarButtonSep1.LoadingEnd();

            // toolBarButtonZoomToFitX
            //
            this.toolBarButtonZoomToFitX.LoadingBegin();
            this.toolBarButtonZoomToFitX.Command = Iocomp.Types.PlotToolBarCommandStyle.ZoomToFitHorizontal;
            this.toolBarButtonZoomToFitX.ImageIndex = 10;
            this.toolBarButtonZoomToFitX.Name = "toolBarButtonZoomToFitX";
            this.toolBarButtonZoomToFitX.ToolTipText = "Zoom to Fit X";
            this.toolBarButtonZoomToFitX.LoadingEnd();

            // toolBarButtonZoomToFitY
            //
            this.toolBarButtonZoomToFitY.LoadingBegin();
            this.toolBarButtonZoomToFitY.Command = Iocomp.Types.PlotToolBarCommandStyle.ZoomToFitVertical;
            this.toolBarButtonZoomToFitY.ImageIndex = 11;
            this.toolBarButtonZoomToFitY.Name = "toolBarButtonZoomToFitY";
            this.toolBarButtonZoomToFitY.ToolTipText = "Zoom to Fit Y";
            this.toolBarButtonZoomToFitY.LoadingEnd();

            // toolBarButtonSep2
            //
            this.toolBarButtonSep2.LoadingBegin();
            this.toolBarButtonSep2.Command = Iocomp.Types.PlotToolBarCommandStyle.None;
            this.toolBarButtonSep2.Enabled = false;
            this.toolBarButtonSep2.Name = "toolBarButtonSep2";
            this.toolBarButtonSep2.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
            this.toolBarButtonSep2.LoadingEnd();

            // toolBarButtonPrint
            //
            this.toolBarButtonPrint.LoadingBegin();
            this.toolBarButtonPrint.Command = Iocomp.Types.PlotToolBarCommandStyle.Print;
            this.toolBarButtonPrint.ImageIndex = 12;
            this.toolBarButtonPrint.Name = "toolBarButtonPrint";
            this.toolBarButtonPrint.ToolTipText = "Print...";
            this.toolBarButtonPrint.LoadingEnd();

            // toolBarButtonSave
            //
            this.toolBarButtonSave.LoadingBegin();
            this.toolBarButtonSave.Command = Iocomp.Types.PlotToolBarCommandStyle.Save;
            this.toolBarButtonSave.ImageIndex = 13;
            this.toolBarButtonSave.Name = "toolBarButtonSave";
            this.toolBarButtonSave.ToolTipText = "Save to File...";
            this.toolBarButtonSave.LoadingEnd();

            this.imageListPlot.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
            this.imageListPlot.ImageSize = new System.Drawing.Size(16, 16);
            this.imageListPlot.TransparentColor = System.Drawing.Color.Transparent;
            this.imageListPlot.Images.Add(new Bitmap(Properties.Resources.ToolOptions));
            this.imageListPlot.Images.Add(new Bitmap(Properties.Resources.Pointmark));
            this.imageListPlot.Images.Add(new Bitmap(Properties.Resources.CH0));
            this.imageListPlot.Images.Add(new Bitmap(Properties.Resources.CH1));
            this.imageListPlot.Images.Add(new Bitmap(Properties.Resources.CH2));
            this.imageListPlot.Images.Add(new Bitmap(Properties.Resources.CH3));
            this.imageListPlot.Images.Add(new Bitmap(Properties.Resources.CH4));
            this.imageListPlot.Images.Add(new Bitmap(Properties.Resources.CH5));
            this.imageListPlot.Images.Add(new Bitmap(Properties.Resources.CH6));
            this.imageListPlot.Images.Add(new Bitmap(Properties.Resources.CH7));
            this.imageListPlot.Images.Add(new Bitmap(Properties.Resources.CH8));
            this.imageListPlot.Images.Add(new Bitmap(Properties.Resources.CH9));
            this.imageListPlot.Images.Add(new Bitmap(Properties.Resources.CH10));
            this.imageListPlot.Images.Add(new Bitmap(Properties.Resources.ZoomToFit));

            this.Controls.Add(plotToolBar);

            //
            // plot
            //
            plot.Dock = System.Windows.Forms.DockStyle.None;
            plot.Border.Style = Iocomp.Types.BorderStyleControl.None;
            this.xAxis.ScaleRange.LimitMinLowerEnabled = true;
            this.xAxis.ScaleRange.LimitMinLowerValue = 0;
            viewID = plot.DataViews.Add(data);
            xAxisID = plot.XAxes.Add(xAxis);
            this.yAxis.DockSide = AlignmentQuadSide.Left;
            yAxisID = plot.YAxes.Add(yAxis);
            legendID = plot.Legends.Add(legend);
            labelID = plot.Labels.Add(label);
            plot.TabIndex = 0;
            plot.Border.Style = Iocomp.Types.BorderStyleControl.None;
            plot.UpdateFrameRate = 5;

            this.legend.ForeColor = System.Drawing.Color.Black;
            this.legend.Visible = false;
            this.label.DockOrder = 0;
            this.label.Text = "";
            this.label.Visible = false;
            data.Visible = true;
            data.Enabled = true;
            data.UserCanEdit = true;
            data.CanFocus = false;
            data.ContextMenuEnabled = true;
            data.CursorSelectMode = System.Windows.Forms.Cursors.Arrow;
            data.AxesControlMouseStyle = Iocomp.Types.PlotDataViewAxesControlStyle.None;
            data.FillInside.Brush.Visible = true;

            this.Controls.Add(plot);
        }

        /// <summary>
        /// Clears channel annotations, traces and then markers; RemoveMarkers runs last so it also
        /// catches markers whose ID has no trace, which RemoveTraces does not reach.
        /// </summary>
        public virtual void RemoveAll()
        {
            RemoveChAnnotations();
            RemoveTraces();
            RemoveMarkers();
        }

        protected bool HasTrace(int traceID)
        {
            return traces.ContainsKey(traceID);
        }

        /// <summary>
        /// Chooses the lowest unused trace ID, so after removing trace 1 from IDs 0, 1 and 2 the
        /// next call reuses 1. The trace is created without visible markers or a marker channel.
        /// </summary>
        protected int AddTrace(string label, System.Drawing.Color color)
        {
            int id = 0;
            while (HasTrace(id))
                id++;
            AddTrace(id, label, color, false, false);
            return id;
        }
        /// <summary>
        /// A trace ID already in use returns at once without changing anything. The new channel is
        /// tied to the Y axis by name and added to the plot, traces and chLabels together. With
        /// createMarkerChannel, a second channel with a hidden line and square markers in the same
        /// color is added under the same ID; Dictionary.Add throws if that ID already has a marker.
        /// </summary>
        protected void AddTrace(int traceID, string label, System.Drawing.Color color, bool withTraceMarker, bool createMarkerChannel)
        {
            if (HasTrace(traceID))
                return;

            PlotChannelTrace trace = new PlotChannelTrace();
            trace.Name = label;
            trace.YAxisName = yAxis.Name;
            trace.Color = color;
            trace.Trace.Visible = true;
            trace.Markers.Visible = false;
            trace.DrawCustomDataPointAttributes = false;
            trace.UserCanEdit = false;
            trace.UserCanMoveDataPoints = false;
            traces.Add(traceID, trace);
            this.plot.Channels.Add(trace);
            chLabels.Add(traceID, label);

            if (withTraceMarker)
                trace.Markers.Visible = true;

            if (createMarkerChannel)
            {
                PlotChannelTrace marker = new PlotChannelTrace();
                marker.Name = "MarkerChannel_" + label;
                marker.Color = trace.Color;
                marker.Trace.Visible = false;
                marker.Markers.Visible = true;
                marker.Markers.Style = PlotMarkerStyle.Square;
                marker.DrawCustomDataPointAttributes = false;
                marker.UserCanEdit = false;
                marker.UserCanMoveDataPoints = false;
                markers.Add(traceID, marker);
                plot.Channels.Add(marker);
            }

            // Every trace, with or without markers, routes point clicks to TraceClicked; marker
            // channels get no such handler.
            trace.DataPointClick += new Iocomp.Delegates.PlotChannelDataPointClickEventHandler(TraceClicked);
        }
        /// <summary>
        /// Returns null for an unknown trace ID instead of throwing.
        /// </summary>
        protected PlotChannelTrace GetTrace(int traceID)
        {
            PlotChannelTrace traceReturned = null;
            if (HasTrace(traceID))
                traceReturned = traces[traceID];
            return traceReturned;
        }
        /// <summary>
        /// Removes the specified trace from the plot
        /// </summary>
        /// <param name="traceID">The ID of the trace to be removed</param>
        /// <exception cref="ArgumentException">Exception thrown when the specified trace does not exist.</exception>
        protected virtual void RemoveTrace(int traceID)
        {
            // Unlike most lookups in this class, an unknown ID throws ArgumentException here; a
            // marker channel under the same ID is removed along with the trace.
            if (!HasTrace(traceID))
                throw new ArgumentException("RemoveTrace(): The trace dictionary does not contain a trace with ID: " + traceID.ToString() + ". Please make sure traces are added before attempting to remove any.");
            plot.Channels.Remove(traces[traceID]);
            traces.Remove(traceID);
            chLabels.Remove(traceID);
            if (markers.ContainsKey(traceID))
                RemoveMarker(traceID);
        }
        /// <summary>
        /// Removes all traces from the plot
        /// </summary>
        protected virtual void RemoveTraces()
        {
            // Only markers are removed inside the loop; traces itself is cleared after the loop,
            // because removing from a Dictionary while enumerating it throws
            // InvalidOperationException.
            foreach (KeyValuePair<int, PlotChannelTrace> item in traces)
            {
                int key = item.Key;
                plot.Channels.Remove(traces[key]);
                if (markers.ContainsKey(key))
                    RemoveMarker(key);
            }
            traces.Clear();
            chLabels.Clear();
        }

        /// <summary>
        /// Adds a marker channel under traceID whether or not such a trace exists, with hidden line
        /// and square markers. Dictionary.Add throws ArgumentException if that ID already has a
        /// marker.
        /// </summary>
        protected void AddMarker(int traceID)
        {
            PlotChannelTrace marker = new PlotChannelTrace();
            marker.Name = "Marker_" + traceID.ToString();
            marker.Trace.Visible = false;
            marker.Markers.Visible = true;
            marker.Markers.Style = PlotMarkerStyle.Square;
            marker.DrawCustomDataPointAttributes = false;
            marker.UserCanEdit = false;
            marker.UserCanMoveDataPoints = false;
            markers.Add(traceID, marker);
            plot.Channels.Add(marker);
        }
        /// <summary>
        /// Removes the specified marker from the plot
        /// </summary>
        /// <param name="traceID">The ID of the marker to be removed</param>
        /// <exception cref="ArgumentException">Exception thrown when the specified marker does not exist.</exception>
        protected void RemoveMarker(int traceID)
        {
            // An unknown ID throws ArgumentException, so RemoveTrace and RemoveTraces check
            // ContainsKey before calling this.
            if (!markers.ContainsKey(traceID))
                throw new ArgumentException("RemoveTrace(): The marker dictionary does not contain a marker with ID: " + traceID.ToString() + ". Please make sure traces are added before attempting to remove any.");
            plot.Channels.Remove(markers[traceID]);
            markers.Remove(traceID);
        }
        /// <summary>
        /// Removes all markers from the plot
        /// </summary>
        protected void RemoveMarkers()
        {
            // Each channel is taken off the plot during the loop and the dictionary is cleared
            // only afterwards, since it cannot change while being enumerated.
            foreach (KeyValuePair<int, PlotChannelTrace> item in markers)
            {
                plot.Channels.Remove(item.Value);
            }
            markers.Clear();
        }
        /// <summary>
        /// Returns null when no marker exists for the ID.
        /// </summary>
        protected PlotChannelTrace GetMarker(int traceID)
        {
            PlotChannelTrace traceReturned = null;
            if (markers.ContainsKey(traceID))
                traceReturned = markers[traceID];
            return traceReturned;
        }

        /// <summary>
        /// Finds which trace ID owns the clicked channel by reference comparison over traces. It
        /// returns quietly if the channel is not a registered trace or the click hit no point
        /// (Index -1). Otherwise it converts the point's axis X back to caller units, truncating to
        /// a long, before raising EvtDataPointClick.
        /// </summary>
        private void TraceClicked(Object sender, PlotChannelDataPointClickEventArgs e)
        {
            int traceIndex = -1;
            foreach (KeyValuePair<int, PlotChannelTrace> item in traces)
                if (item.Value == e.Channel)
                {
                    traceIndex = item.Key;
                    break;
                }

            int index = e.Index;
            if (index == -1 || traceIndex == -1)
                return;
            long timeStamp = (long)(traces[traceIndex].GetX(index) / xAxisUnitFactor);

            if (EvtDataPointClick != null)
                EvtDataPointClick(this, new DataPointClickEventArgs(traceIndex, index, timeStamp));
        }
        /// <summary>
        /// Removes only annotations recorded in chAnnotations, so ROI and line cursor annotations
        /// on the same plot stay in place.
        /// </summary>
        public void RemoveChAnnotations()
        {
            foreach (PlotAnnotationBase item in chAnnotations)
            {
                plot.Annotations.Remove(item);
            }
            chAnnotations.Clear();
        }

        /// <summary>
        /// Draws a red vertical line spanning normalized Y 0 to 1 at the given X, plus a bold label
        /// at 90% height. timeStamp is used directly in axis units, without xAxisUnitFactor. Both
        /// annotations have Enabled false and are recorded in chAnnotations for
        /// RemoveChAnnotations.
        /// </summary>
        protected void AddChAnnotation(double timeStamp, string label)
        {
            PlotAnnotationLine line = new PlotAnnotationLine();
            line.XAxisName = plot.XAxes[xAxisID].Name;
            line.Pen.Color = System.Drawing.Color.Red;
            line.Visible = true;
            line.Enabled = false;
            line.UnitTypeX = PlotUnitType.Axis;
            line.UnitTypeY = PlotUnitType.Normalized;
            line.Point1X = timeStamp;
            line.Point2X = timeStamp;
            line.Point1Y = 0;
            line.Point2Y = 1;
            chAnnotations.Add(line);
            plot.Annotations.Add(line);

            //Add the label as a text annotation
            PlotAnnotationText text = new PlotAnnotationText();
            text.XAxisName = plot.XAxes[xAxisID].Name;
            text.Text = label;
            text.Font = new System.Drawing.Font("Tahoma", 8, System.Drawing.FontStyle.Bold);
            text.FixedSize = true;
            text.ForeColor = System.Drawing.Color.Red;
            text.Visible = true;
            text.Enabled = false;
            text.UnitTypeX = PlotUnitType.Axis;
            text.UnitTypeY = PlotUnitType.Normalized;
            text.X = timeStamp;
            text.Y = 0.9;
            chAnnotations.Add(text);
            plot.Annotations.Add(text);
        }

        /// <summary>
        /// Makes the label visible with the given font and color but clears its text and outer
        /// margin; SetLabelText supplies the text afterwards.
        /// </summary>
        protected void SetLabel(System.Drawing.Font font, System.Drawing.Color color)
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

        /// <summary>
        /// The base handler runs first, then the plot is refitted to the new size.
        /// </summary>
        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            ResizePlotPanel();
        }
        /// <summary>
        /// Places the plot at rectDisplay, and when the bottom-docked toolbar is visible it
        /// shortens the plot by the toolbar's height so the two do not overlap. Layout is suspended
        /// so the four bound changes apply as one.
        /// </summary>
        private void ResizePlotPanel()
        {
            this.SuspendLayout();
            plot.Left = rectDisplay.Left;
            plot.Top = rectDisplay.Top;
            plot.Width = rectDisplay.Width;
            plot.Height = rectDisplay.Height;
            if (plotToolBar.Visible)
                plot.Height -= plotToolBar.Height;
            this.ResumeLayout();
        }

        /// <summary>
        /// Takes the smallest XMin and largest XMax over non-empty traces only, ignoring marker
        /// channels. For example, traces spanning 2 to 10 and 5 to 14 give Min 2 and Span 12. With
        /// no points at all, the axis is left untouched.
        /// </summary>
        public void ZoomToFitX()
        {
            double min = double.MaxValue;
            double max = double.MinValue;
            bool emptyChannel = true;
            foreach (KeyValuePair<int, PlotChannelTrace> item in traces)
            {
                if (item.Value.Count == 0)
                    continue;
                emptyChannel = false;
                if (item.Value.XMin < min)
                    min = item.Value.XMin;
                if (item.Value.XMax > max)
                    max = item.Value.XMax;
            }

            if (emptyChannel)
                return;

            plot.XAxes[xAxisID].Min = min;
            plot.XAxes[xAxisID].Span = max - min;
        }
        /// <summary>
        /// Same scan as ZoomToFitX but over Y, skipping empty traces and leaving the axis unchanged
        /// if every trace is empty.
        /// </summary>
        public void ZoomToFitY()
        {
            double min = double.MaxValue;
            double max = double.MinValue;
            bool emptyChannel = true;
            foreach (KeyValuePair<int, PlotChannelTrace> item in traces)
            {
                if (item.Value.Count == 0)
                    continue;
                emptyChannel = false;
                if (item.Value.YMin < min)
                    min = item.Value.YMin;
                if (item.Value.YMax > max)
                    max = item.Value.YMax;
            }

            if (emptyChannel)
                return;

            // Adds 10% of the data range on each side; YMin -1 and YMax 3 give a pad of 0.4, so
            // Min becomes -1.4 and Span 4.8. When all values are equal, the pad is 0 and so is the
            // span.
            double pad = 0.1 * (max - min);
            min = min - pad;
            max = max + pad;

            plot.YAxes[yAxisID].Min = min;
            plot.YAxes[yAxisID].Span = max - min;
        }

        #endregion // Base class implementation for basic plot functionality (add and remove traces, mouse, label etc.)

        #region Annotations
        /// <summary>
        /// Class containing information regarding a ROI cursor.
        /// </summary>
        public class ROICursor
        {
            #region Declarations
            /// <summary>
            /// Event used when changes to the properties "Left" and "Right" has occurred.
            /// </summary>
            public class ROIChangedEventArgs : System.EventArgs
            {
                #region Declarations
                private int _id;
                private double _left;
                private double _right;
                #endregion
                #region Properties
                /// <summary>
                /// Returns the ID of this cursor.
                /// </summary>
                public int ID
                {
                    private set { _id = value; }
                    get { return _id; }
                }
                /// <summary>
                /// Returns the lower end of the ROI range.
                /// </summary>
                public double Left
                {
                    private set { _left = value; }
                    get { return _left; }
                }
                /// <summary>
                /// Returns the upper end of the ROI range.
                /// </summary>
                public double Right
                {
                    private set { _right = value; }
                    get { return _right; }
                }
                #endregion

                #region Constructor

                /// <summary>
                /// Constructs an instance of ROIChangedEventArgs with the specified arguments
                /// </summary>
                /// <param name="id">The ID of the related cursor</param>
                /// <param name="left">The lower bounds of the ROI</param>
                /// <param name="right">The upper bounds of the ROI</param>
                public ROIChangedEventArgs(int id, double left, double right)
                {
                    ID = id;
                    Left = left;
                    Right = right;
                }

                #endregion //Constructor
            }
            /// <summary>
            /// Delegate defining the event handler used when a left and/or right bounds of an ROI range has changed.
            /// </summary>
            public delegate void ROIChangedEventHandler(object sender, ROIChangedEventArgs e);
            /// <summary>
            /// Event signalling that the ROI is finished, either by moving the right or left of the ROI been completed or resizing it.
            /// </summary>
            public event ROIChangedEventHandler EvtROIFinished;
            /// <summary>
            /// Set when a bounds change arrives while the cursor is enabled, and cleared on
            /// mouse-up, so EvtROIFinished fires once per drag rather than on every intermediate
            /// move.
            /// </summary>
            private bool mouseDown = false;
            #endregion
            #region Properties
            /// <summary>
            /// The rectangle drawn on the plot; PanelIOC adds and removes this object from
            /// plot.Annotations, and the cursor's properties read and write it directly.
            /// </summary>
            public PlotAnnotationRectangle ROIAnnotation { get; private set; }
            public int ID
            {
                private set;
                get;
            }
            public bool Enabled
            {
                get
                {
                    return ROIAnnotation.Enabled;
                }
                set
                {
                    ROIAnnotation.Enabled = value;
                }
            }
            /// <summary>
            /// Reads the left edge from the annotation. Setting it keeps the current right edge and
            /// recomputes center and width: with right 10 and a new left of 4, X becomes 7 and
            /// Width 6.
            /// </summary>
            public double Left
            {
                get
                {
                    return ROIAnnotation.Left;
                }
                set
                {
                    double right = ROIAnnotation.Right;
                    ROIAnnotation.X = value + (right - value) / 2;
                    ROIAnnotation.Width = right - value;
                }
            }
            /// <summary>
            /// Setting it keeps the current left edge: with left 2 and a new right of 8, X becomes
            /// 5 and Width 6.
            /// </summary>
            public double Right
            {
                get
                {
                    return ROIAnnotation.Right;
                }
                set
                {
                    double left = ROIAnnotation.Left;
                    ROIAnnotation.X = left + (value - left) / 2;
                    ROIAnnotation.Width = value - left;
                }
            }
            public bool Visible
            {
                get
                {
                    return ROIAnnotation.Visible;
                }
                set
                {
                    ROIAnnotation.Visible = value;
                }
            }
            #endregion
            #region Constructor

            /// <summary>
            /// Constructs an instance of ROICursor with specified arguments
            /// </summary>
            /// <param name="id">The ID of the cursor</param>
            /// <param name="color">The colour of the cursor</param>
            /// <param name="left">The left side of the ROI range</param>
            /// <param name="right">The right side of the ROI range</param>
            public ROICursor(int id, System.Drawing.Color color, double left, double right)
            {
                // X and Width are in axis units while Y and Height are normalized, so the
                // rectangle covers a span of the X axis across the plot's height.
                ROIAnnotation = new PlotAnnotationRectangle();
                ID = id;
                ROIAnnotation.ClippingStyle = PlotClippingStyle.None;
                ROIAnnotation.Visible = true;
                ROIAnnotation.Enabled = true;
                ROIAnnotation.UserCanMove = true;
                ROIAnnotation.UserCanSize = true;
                ROIAnnotation.CanFocus = true;
                ROIAnnotation.ContextMenuEnabled = true;
                ROIAnnotation.UserCanEdit = true;
                // Alpha 40 of 255 makes the fill a faint version of the outline color, so traces
                // stay visible underneath.
                ROIAnnotation.Fill.Brush.SolidColor = System.Drawing.Color.FromArgb(40, color); ;
                ROIAnnotation.Fill.Brush.Style = PlotBrushStyle.Solid;
                ROIAnnotation.Fill.Pen.Color = color;
                ROIAnnotation.Fill.Pen.Thickness = 2;
                ROIAnnotation.Name = "ROI_" + ID.ToString();
                ROIAnnotation.TitleText = "ROI_" + ID.ToString();
                ROIAnnotation.UnitTypeY = PlotUnitType.Normalized;
                ROIAnnotation.UnitTypeHeight = PlotUnitType.Normalized;
                // A center at 0.5 with normalized height 2 reaches from -0.5 to 1.5, past both
                // edges of the plot area.
                ROIAnnotation.Y = 0.5;
                ROIAnnotation.Height = 2;
                ROIAnnotation.UnitTypeX = PlotUnitType.Axis;
                ROIAnnotation.UnitTypeWidth = PlotUnitType.Axis;
                // X is the center of the rectangle, so left 1 and right 5 give X 3 and Width 4.
                ROIAnnotation.X = left + (right - left) / 2;
                ROIAnnotation.Width = right - left;
                // Bounds changes only arm the finished event; the event itself is raised from the
                // mouse-up handler.
                ROIAnnotation.BoundsChanged += new Iocomp.Delegates.BoundsChangeEventHandler(this.OnAnnotationBoundsChanged);
                ROIAnnotation.MouseUp += new System.Windows.Forms.MouseEventHandler(this.OnAnnotationMouseUp);
            }
            #endregion // Constructor
            /// <summary>
            /// While enabled, every bounds change marks a drag in progress and pins the vertical
            /// center back to 0.5, so user drags can only shift or resize the rectangle
            /// horizontally.
            /// </summary>
            private void OnAnnotationBoundsChanged(object sender, BoundsEventArgs e)
            {
                if (Enabled)
                {
                    mouseDown = true;
                    ROIAnnotation.Y = 0.5;
                }
            }
            /// <summary>
            /// Raises EvtROIFinished with the current edges in axis units only if a bounds change
            /// happened since the last mouse-up; a plain click without movement raises nothing.
            /// </summary>
            private void OnAnnotationMouseUp(object sender, MouseEventArgs e)
            {
                if (mouseDown)
                {
                    mouseDown = false;
                    if (EvtROIFinished != null)
                        EvtROIFinished(this, new ROIChangedEventArgs(ID, Left, Right));
                }
            }
        }
        /// <summary>
        /// Vertical line annotation the user can drag sideways; it reports its final X position
        /// through EvtPosFinished, which PanelIOC converts to caller units.
        /// </summary>
        protected class LineCursor
        {
            #region Declarations
            /// <summary>
            /// Event used when changes to the property "X" has occurred.
            /// </summary>
            public class PosChangedEventArgs : System.EventArgs
            {
                #region Declarations
                private int _id;
                private double _x;
                #endregion
                #region Properties
                /// <summary>
                /// Returns the ID of this cursor.
                /// </summary>
                public int ID
                {
                    private set { _id = value; }
                    get { return _id; }
                }
                /// <summary>
                /// Returns the position of the cursor.
                /// </summary>
                public double X
                {
                    private set { _x = value; }
                    get { return _x; }
                }
                #endregion

                #region Constructor

                /// <summary>
                /// Constructs an instance of PosChangedEventArgs with the specified arguments
                /// </summary>
                /// <param name="id">The ID of the related cursor</param>
                /// <param name="x">The position of the cursor</param>
                public PosChangedEventArgs(int id, double x)
                {
                    ID = id;
                    X = x;
                }

                #endregion //Constructor
            }
            /// <summary>
            /// Delegate defining the event handler used when the position of the line cursor has changed.
            /// </summary>
            public delegate void PosChangedEventHandler(object sender, PosChangedEventArgs e);
            /// <summary>
            /// Event signalling that moving the line cursor is finished.
            /// </summary>
            public event PosChangedEventHandler EvtPosFinished;
            /// <summary>
            /// Armed by a bounds change while enabled and cleared on mouse-up, so EvtPosFinished
            /// fires once per completed drag.
            /// </summary>
            private bool mouseDown = false;
            #endregion
            #region Properties
            public PlotAnnotationLine LineAnnotation { get; private set; }
            public int ID
            {
                private set;
                get;
            }
            public bool Enabled
            {
                get
                {
                    return LineAnnotation.Enabled;
                }
                set
                {
                    LineAnnotation.Enabled = value;
                }
            }
            /// <summary>
            /// Read and written in axis units; PanelIOC applies xAxisUnitFactor before setting it.
            /// </summary>
            public double X
            {
                get
                {
                    return LineAnnotation.X;
                }
                set
                {
                    LineAnnotation.X = value;
                }
            }
            public bool Visible
            {
                get
                {
                    return LineAnnotation.Visible;
                }
                set
                {
                    LineAnnotation.Visible = value;
                }
            }
            #endregion
            #region Constructor

            /// <summary>
            /// Constructs an instance of LineCursor with specified arguments
            /// </summary>
            /// <param name="id">The ID of the cursor</param>
            /// <param name="color">The colour of the cursor</param>
            /// <param name="x">The position of the cursor</param>
            public LineCursor(int id, System.Drawing.Color color, double x)
            {
                // Width 0 with normalized Y 0.5 and Height 2 draws a vertical line at X that
                // extends past the top and bottom of the plot area; UserCanMove is true while
                // UserCanEdit is false.
                ID = id;
                LineAnnotation = new PlotAnnotationLine();
                LineAnnotation.ClippingStyle = PlotClippingStyle.None;
                LineAnnotation.Enabled = true;
                LineAnnotation.Visible = true;
                LineAnnotation.UserCanEdit = false;
                LineAnnotation.UserCanMove = true;
                LineAnnotation.Pen.Color = color;
                LineAnnotation.Pen.Thickness = 2;
                LineAnnotation.Name = "Line_" + ID.ToString();
                LineAnnotation.TitleText = "Line_" + ID.ToString();
                LineAnnotation.UnitTypeX = Iocomp.Types.PlotUnitType.Axis;
                LineAnnotation.X = x;
                LineAnnotation.Width = 0;
                LineAnnotation.UnitTypeY = PlotUnitType.Normalized;
                LineAnnotation.UnitTypeHeight = PlotUnitType.Normalized;
                LineAnnotation.Y = 0.5;
                LineAnnotation.Height = 2;
                LineAnnotation.BoundsChanged += new Iocomp.Delegates.BoundsChangeEventHandler(this.OnAnnotationBoundsChanged);
                LineAnnotation.MouseUp += new System.Windows.Forms.MouseEventHandler(this.OnAnnotationMouseUp);
            }
            #endregion // Constructor
            /// <summary>
            /// While enabled, a bounds change marks a drag and resets Y to 0.5, so the line can
            /// only move horizontally.
            /// </summary>
            private void OnAnnotationBoundsChanged(object sender, BoundsEventArgs e)
            {
                if (Enabled)
                {
                    mouseDown = true;
                    LineAnnotation.Y = 0.5;
                }
            }
            /// <summary>
            /// Raises EvtPosFinished with the current axis X only when a bounds change was seen
            /// since the last mouse-up.
            /// </summary>
            private void OnAnnotationMouseUp(object sender, MouseEventArgs e)
            {
                if (mouseDown)
                {
                    mouseDown = false;
                    if (EvtPosFinished != null)
                        EvtPosFinished(this, new PosChangedEventArgs(ID, X));
                }
            }
        }
        #endregion
    }
}
