/*
 * Windows Forms control that edits one digital event definition and plots the samples at which
 * events were detected. Changing the ID, the combine mode or a bit control raises an event that
 * carries a whole new EventDefinition read from the form. SetEventDefinition writes a definition
 * back into the controls without raising those events. For each event ID, AddEvent creates three
 * entries that are kept together: the raw sample numbers in _packages, a chart series in _series
 * and a chart row in _seriesID. AddEventSample needs AddEvent to have run first for its ID. The
 * play button pauses the live view so the user can zoom and pan, and resuming redraws every series
 * from the stored samples.
 */
using System.Windows.Forms;
using System.Collections.Generic;
using System;
using Steema.TeeChart;
using System.Drawing;
using Steema.TeeChart.Styles;
using System.Linq;
using Branelor.FormsTools;

namespace Branelor.DigitalEventTool
{
    public partial class UIView : UserControl
    {

        /// <summary>
        /// Each of these three events carries a complete definition built by CreateEventDefinition,
        /// not only the field that changed.
        /// </summary>
        public event Action<UIView.SettingsEventArgs> EvtEventID;
        public event Action<UIView.SettingsEventArgs> EvtCombineMode;
        public event Action<UIView.SettingsEventArgs> EvtBitStates;

        /// <summary>
        /// Carries the ID shown in the spinner and a Clear or ClearAll command; the click handlers
        /// clear nothing themselves.
        /// </summary>
        public event Action<UIView.ControlEventArgs> EvtControl;

        /// <summary>
        /// The constructor replaces this null with a new SettingsEventPlot before anything reads
        /// it.
        /// </summary>
        public SettingsEventPlot Settings { get; set; } = null;

        /// <summary>
        /// Copied into every built definition as DigitalChannelID; stays -1 until a caller sets it.
        /// </summary>
        public int SelectedChannelID { get; set; } = -1;

        /// <summary>
        /// Taken by the methods that clear, remove or redraw stored samples and series.
        /// </summary>
        object _lock = new object();

        /// <summary>
        /// Holds the bit controls in bit order, so index j matches BitStates[j] in a definition.
        /// </summary>
        List<UIBitState> _bitStates = new List<UIBitState>();

        /// <summary>
        /// Raw sample numbers for each event ID. They are stored even while paused, so UpdateSeries
        /// can rebuild the plot from them.
        /// </summary>
        Dictionary<int, List<long>> _packages = new Dictionary<int, List<long>>();
        Dictionary<int, Points> _series = new Dictionary<int, Points>();
        /// <summary>
        /// Chart row (Y value) for each event ID, chosen as the lowest free integer from 0 to 999.
        /// </summary>
        Dictionary<int, int> _seriesID = new Dictionary<int, int>();

        /// <summary>
        /// True only while SetEventDefinition writes to the controls; the change handlers then
        /// return without raising events.
        /// </summary>
        bool _inCall_EventID = false;
        /// <summary>
        /// True means paused. New samples are stored but not plotted, axis scrolling stops, and
        /// zoom and pan are allowed.
        /// </summary>
        bool _processEvent = false;

        public UIView()
        {

            this.InitializeComponent();

            this.SelectedChannelID = -1;

            this.Settings = new SettingsEventPlot();

            foreach (object xRange in this.Settings.XRanges)
            {
                this.cb_x_range.Items.Add(xRange);
            }

            // The handler is attached only after the first selection is made, so setting the
            // initial index does not run it.
            this.cb_x_range.SelectedIndex = this.cb_x_range.FindStringExact(this.Settings.XSelection);
            this.cb_x_range.SelectedIndexChanged += new System.EventHandler(this.cb_x_range_SelectedIndexChanged);

            this.Settings.XSelection = this.Settings.XSelection;


            this.chart.Dock = DockStyle.Fill;
            this.chart.Header.Visible = false;

            // The bottom axis runs from PlotAxisXMin to PlotAxisXMin + PlotAxisXSpan, scaled by
            // PlotAxisXUnitFactor; with min 0, span 2000 and factor 0.001 it shows 0 to 2.
            this.chart.Axes.Bottom.SetMinMax((this.Settings.PlotAxisXMin * this.Settings.PlotAxisXUnitFactor), ((this.Settings.PlotAxisXMin + this.Settings.PlotAxisXSpan) * this.Settings.PlotAxisXUnitFactor));

            // Zoom is off in live mode; pausing with btn_play turns it on.
            this.chart.Zoom.Direction = ZoomDirections.None;
            this.chart.CurrentTheme = ThemeType.Dark;


            Font font = new Font(new FontFamily("Segoe UI"), 8);

            this.chart.Axes.Bottom.Title.Font = new Steema.TeeChart.Drawing.ChartFont(this.chart.Chart, font);
            this.chart.Axes.Bottom.Labels.Font = new Steema.TeeChart.Drawing.ChartFont(this.chart.Chart, font);

            this.chart.Axes.Left.Title.Font = new Steema.TeeChart.Drawing.ChartFont(this.chart.Chart, font);
            this.chart.Axes.Left.Labels.Font = new Steema.TeeChart.Drawing.ChartFont(this.chart.Chart, font);

            this.chart.Header.Font = new Steema.TeeChart.Drawing.ChartFont(this.chart.Chart, font);



            // This runs after InitializeComponent, so it overrides the designer settings that hide
            // the back wall.
            this.chart.Chart.Walls.Back.Visible = true;
            this.chart.Chart.Walls.Back.Transparent = false;
            this.chart.Chart.Walls.Back.Color = Color.White;
            this.chart.Chart.Walls.Back.Pen.Visible = true;
            this.chart.Chart.Walls.Back.Pen.Color = Color.Black;
            this.chart.Chart.Walls.Back.Pen.Width = 1;
        }

        public void Enable(bool enable)
        {

            // Calls from other threads are passed to the UI thread and run there.
            if (this.InvokeRequired)
            {
                this.Invoke(new Action<bool>(this.Enable), enable);
                return;
            }

            this.Enabled = enable;

            this.toolStrip.Enabled = enable;
        }

        /// <summary>
        /// Bits are laid out 8 per row, 40 px apart, with rows 60 px apart. Because y is raised
        /// before the first row, that row sits at y = 75. For example, bit 9 lands at (60, 135).
        /// Repeated calls append more controls.
        /// </summary>
        internal void BuildBitStates(int n)
        {
            int xStep = 40;
            int yStep = 60;
            int y = 15;

            for (int i = 0; i < n; i++)
            {
                UIBitState bitState = new UIBitState(i);
                bitState.State = enBitState.Ignore;
                int x = 20 + (i % 8) * xStep;
                if (i % 8 == 0)
                    y += yStep;
                bitState.Location = new Point(x, y);

                
                bitState.EvtBitState += new System.Action<UIBitState.BitStateEventArgs>(this.UIBitState_EvtBitState);
                _bitStates.Add(bitState);
                this.panel.Controls.Add(bitState);
            }
        }

        /// <summary>
        /// Setting index 0 throws if the list is empty. Otherwise it fires
        /// cb_combine_SelectedValueChanged, which raises EvtCombineMode if anyone is subscribed.
        /// </summary>
        internal void BuildCombinenModes(List<enCombineMode> combineModes)
        {
            for (int i = 0; i < combineModes.Count; i++)
            {
                int idx = this.cb_combine.Items.Add(combineModes[i]);
            }
            this.cb_combine.SelectedIndex = 0;
        }

        /// <summary>
        /// The definition must hold no more bit states than _bitStates, or the indexer throws.
        /// </summary>
        internal void SetEventDefinition(EventDefinition eventDefinition)
        {
            this._inCall_EventID = true;

            this.num_event_id.Value = eventDefinition.EventID;
            // The items are enum values, so their displayed text is their ToString, which
            // FindStringExact matches against the mode's name.
            this.cb_combine.SelectedIndex = this.cb_combine.FindStringExact(eventDefinition.CombineMode.ToString());
            for (int j = 0; j < eventDefinition.BitStates.Count; j++)
            {
                this._bitStates[j].State = eventDefinition.BitStates[j];
            }

            this._inCall_EventID = false;
        }

        internal void ResetBitStates()
        {
            for (int i = 0; i < this._bitStates.Count; i++)
            {
                UIBitState bitState = this._bitStates[i];
                // Sets each bit control to the enum's zero value.
                bitState.State = default(enBitState);
            }
        }

        /// <summary>
        /// Does nothing if the ID already exists. For example, if rows 0 and 2 are taken, the new
        /// event gets row 1 and the left axis becomes -1 to 3.
        /// </summary>
        internal void AddEvent(int eventID)
        {
            if (!this._series.ContainsKey(eventID))
            {
                this._packages.Add(eventID, new List<long>());
                this._series.Add(eventID, this.BuildSeries(eventID, SettingsGUI.GetTraceColor(eventID)));
                this.chart.Series.Add(this._series[eventID]);

                for (int idx = 0; idx < 1000; idx++)
                {
                    if (!this._seriesID.Values.Contains<int>(idx))
                    {
                        this._seriesID.Add(eventID, idx);
                        break;
                    }
                }

                // One row of margin above and below keeps the top and bottom rows of markers off
                // the chart edges.
                this.chart.Axes.Left.SetMinMax(this._seriesID.Values.Min() - 1, this._seriesID.Values.Max() + 1);

            }
        }

        /// <summary>
        /// Empties the stored samples and points but keeps the series and its row; unknown IDs are
        /// ignored.
        /// </summary>
        internal void ResetEvent(int eventID)
        {
            lock (this._lock)
            {
                if (this._packages.ContainsKey(eventID))
                {
                    this._packages[eventID].Clear();
                }
                if (this._series.ContainsKey(eventID))
                {
                    this._series[eventID].Clear();
                }
            }
        }

        internal void ResetAllEvent()
        {
            // ResetEvent does not add or remove keys, so enumerating Keys here stays valid.
            foreach (int eventIndex in this._series.Keys)
            {
                this.ResetEvent(eventIndex);
            }
        }

        /// <summary>
        /// Frees the event's row, so the next AddEvent can reuse it.
        /// </summary>
        internal void RemoveEvent(int eventID)
        {
            lock (this._lock)
            {
                if (this._seriesID.ContainsKey(eventID))
                {
                    this._seriesID.Remove(eventID);
                }
                if (this._packages.ContainsKey(eventID))
                {
                    this._packages.Remove(eventID);
                }
                if (this._series.ContainsKey(eventID))
                {
                    this.chart.Series.Remove(this._series[eventID]);
                }
                this._series.Remove(eventID);
            }
        }

        internal void RemoveAllEvent()
        {
            lock (this._lock)
            {
                // Only _seriesID and _packages change inside the loop, because changing _series
                // while enumerating its Keys would throw; _series is cleared after the loop.
                foreach (int eventIndex in this._series.Keys)
                {
                    if (this._seriesID.ContainsKey(eventIndex))
                    {
                        this._seriesID.Remove(eventIndex);
                    }

                    if (this._packages.ContainsKey(eventIndex))
                    {
                        this._packages.Remove(eventIndex);
                    }

                    if (this._series.ContainsKey(eventIndex))
                    {
                        this.chart.Series.Remove(this._series[eventIndex]);
                    }
                }
                this._series.Clear();
            }
        }

        internal void UpdatePlotSetting()
        {
            // Stored samples are discarded first, so no points are left outside the new axis
            // range.
            this.ResetAllEvent();

            this.chart.Axes.Bottom.SetMinMax((Settings.PlotAxisXMin * Settings.PlotAxisXUnitFactor), ((Settings.PlotAxisXMin + Settings.PlotAxisXSpan) * Settings.PlotAxisXUnitFactor));
        }

        /// <summary>
        /// Scrolls only in live mode, and only when sampleNumber is a multiple of 1,000,000. The
        /// axis moves forward only when the scaled position passes the current maximum. For
        /// example, with factor 0.001 and span 2000, sample 3,000,000 sets the axis to 2998..3000.
        /// </summary>
        internal void StartMeasurement(long sampleNumber)
        {
            if (_processEvent)
                return;

            long residual = (sampleNumber % 1000000);

            if (residual != 0)
                return;

            double position = sampleNumber * Settings.PlotAxisXUnitFactor;

            if (position <= this.chart.Axes.Bottom.Maximum)
                return;

            double maxPlot = position;

            double minPlot = maxPlot - Settings.PlotAxisXSpan * Settings.PlotAxisXUnitFactor;

            this.chart.Axes.Bottom.SetMinMax(minPlot, maxPlot);
            
        }

        /// <summary>
        /// Throws KeyNotFoundException for an ID that AddEvent has not created. The sample is
        /// always stored, but it becomes a point only in live mode, at X = sample × factor and Y =
        /// the event's row.
        /// </summary>
        internal void AddEventSample(int eventID, long sampleNumber)
        {
            lock (_lock)
            {
                _packages[eventID].Add(sampleNumber);

                if (_processEvent == false)
                {

                    double ticks = sampleNumber * Settings.PlotAxisXUnitFactor;

                    _series[eventID].Add(ticks, _seriesID[eventID]);

                    Invalidate();
                }
            }
        }

        /// <summary>
        /// Reads every control. An empty combine selection makes the unboxing cast throw
        /// NullReferenceException.
        /// </summary>
        EventDefinition CreateEventDefinition()
        {
            EventDefinition eventDefinition = new EventDefinition();

            eventDefinition.EventID = (int)this.num_event_id.Value;

            eventDefinition.DigitalChannelID = this.SelectedChannelID;

            eventDefinition.Label = "Event " + eventDefinition.EventID;

            for (int i = 0; i < this._bitStates.Count; i++)
            {
                eventDefinition.BitStates.Add(this._bitStates[i].State);
            }

            eventDefinition.CombineMode = (enCombineMode)this.cb_combine.SelectedItem;

            return eventDefinition;
        }

        void cb_x_range_SelectedIndexChanged(object sender, EventArgs e)
        {

            // The new selection is stored first, so the axis below is computed from the updated
            // Settings.
            this.Settings.XSelection = (((ToolStripComboBox)sender).SelectedItem.ToString());

            this.chart.Axes.Bottom.SetMinMax((this.Settings.PlotAxisXMin * this.Settings.PlotAxisXUnitFactor), ((this.Settings.PlotAxisXMin + this.Settings.PlotAxisXSpan) * this.Settings.PlotAxisXUnitFactor));

            // Redraws from the stored samples in both live and paused mode.
            this.UpdateSeries();

        }

        void num_event_id_ValueChanged(object sender, EventArgs e)
        {

            if (this._inCall_EventID)
                return;

            // Copying the delegate to a local means an unsubscribe between the null check and the
            // call cannot leave it null.
            Action<SettingsEventArgs> evtEventID = this.EvtEventID;

            if (evtEventID != null)
            {
                evtEventID(new SettingsEventArgs(this.CreateEventDefinition()));
            }
        }

        void cb_combine_SelectedValueChanged(object sender, EventArgs e)
        {

            if (this._inCall_EventID)
                return;

            Action<SettingsEventArgs> evt = this.EvtCombineMode;
            if (evt != null)
            {
                evt.Invoke(new SettingsEventArgs(this.CreateEventDefinition()));
            }
        }
        void UIBitState_EvtBitState(UIBitState.BitStateEventArgs args)
        {
            if (this._inCall_EventID)
                return;

            Action<SettingsEventArgs> evt = this.EvtBitStates;
            if (evt != null)
            {
                evt.Invoke(new SettingsEventArgs(this.CreateEventDefinition()));
            }
        }

        void btn_reset_Click(object sender, EventArgs e)
        {
            Action<ControlEventArgs> evt = this.EvtControl;
            if (evt != null)
            {
                // The ID is taken from the spinner, not from any plotted series.
                int evtIndex = (int)num_event_id.Value;
                evt.Invoke(new ControlEventArgs(evtIndex, enCommand.Clear));
            }
        }

        void btn_resetAll_Click(object sender, EventArgs e)
        {
            Action<ControlEventArgs> evt = this.EvtControl;
            if (evt != null)
            {
                int evtIndex = (int)num_event_id.Value;
                // ClearAll still passes the spinner's current ID.
                evt.Invoke(new ControlEventArgs(evtIndex, enCommand.ClearAll));
            }
        }

        void btn_maximize_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// The title is the event ID, which the legend shows. Sorting X values ascending keeps
        /// points in sample order, and ColorEach false gives every point the trace color.
        /// </summary>
        Points BuildSeries(int index, Color color)
        {
            Points result = new Points();

            result.Color = color;
            result.ColorEach = false;
            result.LinePen.Color = color;
            result.Pointer.Brush.Color = color;
            result.Pointer.Brush.Gradient.Visible = false;
            result.Pointer.Dark3D = false;
            result.Pointer.Draw3D = false;
            result.Pointer.Style = PointerStyles.Triangle;
            result.Title = index.ToString();
            result.TreatNulls = TreatNullsStyle.Ignore;
            result.XValues.Order = ValueListOrder.Ascending;
            result.YValues.DataMember = "";

            return result;
        }

        void btn_play_Click(object sender, EventArgs e)
        {

            // Toggled on every click; the button then offers the opposite action.
            this._processEvent = !_processEvent;

            if (this._processEvent == true)
            {
                this.btn_play.Image = global::Branelor.DigitalEventTool.Properties.Resources.Play;
                this.btn_play.ToolTipText = "Play";

                // When pausing, zoom in both directions and right-button panning are enabled. The
                // early return keeps the current view and points.
                this.chart.Zoom.Direction = ZoomDirections.Both;
                this.chart.Panning.Allow = ScrollModes.Both;
                this.chart.Panning.MouseButton = System.Windows.Forms.MouseButtons.Right;
                return;
            }
            else
            {
                this.btn_play.Image = global::Branelor.DigitalEventTool.Properties.Resources.Stop;
                this.btn_play.ToolTipText = "Stop";
                this.chart.Zoom.Direction = ZoomDirections.None;
            }
            // When resuming, any zoom is undone and panning is turned off. The series are then
            // rebuilt, which also plots the samples that arrived while paused.
            this.chart.Zoom.Undo();


            this.chart.Panning.Allow = ScrollModes.None;

            this.UpdateSeries();
            
        }

        /// <summary>
        /// Clears each series and re-adds every stored sample, so the cost grows with the total
        /// sample count. Every key in _packages must also be present in _series and _seriesID,
        /// which AddEvent and the remove methods keep in step.
        /// </summary>
        void UpdateSeries()
        {
            lock (this._lock)
            {
                foreach (int eventIndex in this._packages.Keys)
                {
                    this._series[eventIndex].Clear();
                    for (int i = 0; i < this._packages[eventIndex].Count; i++)
                    {
                        double ticks = this._packages[eventIndex][i] * Settings.PlotAxisXUnitFactor;

                        _series[eventIndex].Add(ticks, this._seriesID[eventIndex]);
                    }
                }
            }
        }

        public class SettingsEventArgs
        {
            public SettingsEventArgs(EventDefinition eventDefinition)
            {
                this.EventDefinition = eventDefinition;
            }

            public EventDefinition EventDefinition { get; private set; }
        }

        /// <summary>
        /// EventID is the spinner value at the time of the click.
        /// </summary>
        public class ControlEventArgs : EventArgs
        {
            public ControlEventArgs(int eventID, enCommand command)
            {
                EventID = eventID;
                Command = command;
            }

            public int EventID { get; private set; }

            public enCommand Command { get; private set; }
        }

        /// <summary>
        /// Clear targets the event in ControlEventArgs.EventID; ClearAll targets all traces.
        /// </summary>
        public enum enCommand
        {
            Clear = 0,
            ClearAll = 1,
        }
    }
}
