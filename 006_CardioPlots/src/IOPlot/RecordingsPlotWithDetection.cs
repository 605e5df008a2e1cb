/*
 * Hosts one QTDetermination plot per recording ID inside a scrolling panel, stacked vertically,
 * with a voltage-range combo box underneath. Setting RecordingIDs rebuilds the plots and lays them
 * out. The shared settings (tick, conversion factor, x-range and voltage range) are kept in fields
 * so that plots created later get the same values, and the setters also push them into existing
 * plots. Callers then feed each plot by recording ID through SetData, SetQTInterval and
 * SetRecordingInfo, which ignore unknown IDs. Selection changes and manual QT edits raised by the
 * plots are collected here and re-raised as this control's own events, gated by Notify.
 */
using CardioPlots;
using CaldaNor;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace CardioPlots.IOPlot
{
    //-------------------------------------------------------------------------
    public class RecordingsPlotWithDetection : Panel
    {
        //---------------------
        // event argument
        //
        public class QTIntervalManuallyChangedEventArgs : EventArgs
        {
            /// <summary>
            /// Recording whose QT interval was edited, copied from the plot's own event arguments
            /// in OnQTIntervalManuallyChanged.
            /// </summary>
            public int RecordingID { get; private set; }
            /// <summary>
            /// The edited value exactly as the plot passed it; no unit conversion happens here.
            /// </summary>
            public long QTInterval { get; private set; }
        
            public QTIntervalManuallyChangedEventArgs(int recordingID, long qtInterval)
            {
                RecordingID = recordingID;
                QTInterval = qtInterval;
            }
        }
        //-------------------------------------------------------------------------
        //---------------------
        // event delegate
        //
        public delegate void QTIntervalManuallyChangedEventHandler(object sender, QTIntervalManuallyChangedEventArgs e);
        //-------------------------------------------------------------------------
        //---------------------
        // event
        //
        public event QTIntervalManuallyChangedEventHandler EvtQTIntervalManuallyChanged;
        //-------------------------------------------------------------------------
        //---------------------
        // property
        //
        public bool Notify { get; set; } = true;    // should an event be notified?

        /// <summary>
        /// Lower clamp for each plot's height in layoutControls; when this clamp makes the stack
        /// taller than the panel, the panel scrolls instead of shrinking the plots further.
        /// </summary>
        public int MinDisplayHeight { get; set; } = 150;        // in pixel
        /// <summary>
        /// Upper clamp, so a single recording in a tall window does not stretch over the whole
        /// panel.
        /// </summary>
        public int MaxDisplayHeight { get; set; } = 500;        // in pixel
        //create controls for all recording IDs
        public int[] RecordingIDs
        {
            get => recordingIDs;
            set
            {
                // Stored before setRecordingIDs and layoutControls run, because layoutControls
                // reads this field to order and size the plots. A null value fails at the Length
                // check below.
                recordingIDs = value;

                // The combo box is shown as soon as there is at least one recording; an empty
                // array hides it.
                comboVoltageScale.Visible = value.Length >= 1;

                // IDs must be distinct, because a duplicate makes the dictionary Add in
                // setRecordingIDs throw ArgumentException.
                setRecordingIDs(value);

                layoutControls();
            }
        }
        //---------------------
        // timestamp in Âµs
        //
        public long Tick
        {
            get { return tick; }
            set
            {
                // Kept in the field so that plots built later by setRecordingIDs get the same
                // tick; existing plots are updated right away.
                tick = value;
                foreach(var d in detections)
                {
                    d.Value.SetTick(value);
                }
            }
        }
        //---------------------
        // signal
        //
        public long ConversionFactor
        {
            get { return conversionFactor; }
            set
            {
                // Same pattern as Tick: stored for future plots and pushed into the current ones.
                conversionFactor = value;
                foreach (var d in detections)
                {
                    d.Value.SetSignal(value);
                }
            }
        }

        //---------------------
        // should the x-axis be visible?
        //
        public bool XAxesVisible
        {
            // The axis-flag getters read only the first plot, so they need at least one recording;
            // First throws InvalidOperationException on an empty dictionary. The setters do
            // nothing on an empty control, and the value is not remembered for plots created
            // later.
            get { return detections.Values.First().XAxisVisible; }
            set
            {
                foreach(var d in detections.Values)
                {
                    d.XAxisVisible = value;
                }
            }
        }
        //---------------------
        // should the y-axis be visible?
        //
        public bool YAxesVisible
        {
            get { return detections.Values.First().YAxisVisible; }
            set
            {
                foreach (var d in detections.Values)
                {
                    d.YAxisVisible = value;
                }
            }
        }

        //---------------------
        // should the x-axis be enabled (scrollable, zoomable)?
        //
        public bool XAxesEnabled
        {
            get { return detections.Values.First().XAxisEnabled; }
            set
            {
                foreach (var d in detections.Values)
                {
                    d.XAxisEnabled = value;
                }
            }
        }
        //---------------------
        // should the y-axis be enabled (scrollable, zoomable)?
        //
        public bool YAxesEnabled
        {
            get { return detections.Values.First().YAxisEnabled; }
            set
            {
                foreach (var d in detections.Values)
                {
                    d.YAxisEnabled = value;
                }
            }
        }
        //---------------------
        // start of x-axis in ms
        //
        public long XMin
        {
            // With plots present, the getter reports the first plot's own XMin rather than the
            // field; with none, it falls back to the stored value.
            get => detections.Count > 0 ? detections.Values.First().XMin : xMin;
            set
            {
                // Stored so that setRecordingIDs can apply it to plots created later.
                this.xMin = value;

                foreach (var d in detections.Values)
                {
                    d.XMin = value;
                }
            }
        }
        //---------------------
        // size of x-axis in ms
        //
        public long XSpan
        {
            // The defaults 550 here and -50 for xMin give a window from -50 to 500 on the x-axis.
            get => detections.Count > 0 ? detections.Values.First().XSpan : xSpan;
            set
            {
                this.xSpan = value;

                foreach (var d in detections.Values)
                {
                    d.XSpan = value;
                }
            }
        }
        //<SelectionChangedEventHandler>
        //---------------------
        // selection
        //
        public class RecordingsSelectionChangedEventArgs : EventArgs
        {
            /// <summary>
            /// A snapshot of the sorted selection list taken with ToArray, so later changes to the
            /// list do not alter it.
            /// </summary>
            public int[] SelectedRecordingIDs { get; private set; }

            public RecordingsSelectionChangedEventArgs(int[] selectedRecordingIDs)
            {
                SelectedRecordingIDs = selectedRecordingIDs;
            }
        }
        public delegate void RecordingSelectionChangedEventHandler(object sender, RecordingsSelectionChangedEventArgs e);

        public event RecordingSelectionChangedEventHandler EvtRecordingSelectionChanged;
        //</SelectionChangedEventHandler

        private Panel panelRecordings = new Panel();
        /// <summary>
        /// Lists the sorted voltage ranges; its item indexes match commonVoltages one to one.
        /// </summary>
        private ComboBox comboVoltageScale = new ComboBox();
        /// <summary>
        /// The same list object the caller passed to SetVoltageRanges, sorted in place.
        /// </summary>
        private List<long> commonVoltages = new List<long>();
        private int defaultVoltageIndex = -1;

        private Button buttonSelectAll = new Button();

        /// <summary>
        /// One settings object shared by every QTDetermination this control creates.
        /// </summary>
        private PropertyPlotRawData propertyPlot = new PropertyPlotRawData();

        private int[] recordingIDs = Array.Empty<int>();

        /// <summary>
        /// IDs of selected recordings in ascending order; it can hold IDs that have no plot, since
        /// SetSelected adds them either way.
        /// </summary>
        private List<int> selectedRecordings = new List<int>();
        /// <summary>
        /// Maps each recording ID to its plot; filled by setRecordingIDs and emptied by it and by
        /// Clear.
        /// </summary>
        private Dictionary<int, QTDetermination> detections = new Dictionary<int, QTDetermination>();

        /// <summary>
        /// Gap in pixels used around the combo box in layoutControls.
        /// </summary>
        private int margin = 1;         // left/right margin in pixels
        private long xMin = -50;             // left edge of the plot on the x-axis
        private long xSpan = 550;            // width of the plot on the x-axis

        //---------------------
        // timestamp in Âµs
        //
        private long tick = 0;
        //---------------------
        // signal
        //
        private long conversionFactor = 0;
        //-------------------------------------------------------------------------

        //-------------------------------------------------------------------------
        public RecordingsPlotWithDetection()
        {
            // Set before any plot exists, so every QTDetermination built from propertyPlot starts
            // with these factors.
            propertyPlot.PlotAxisXUnitFactor = 1.0E-3;
            propertyPlot.PlotAxisYUnitFactor = 1.0E-3;

            //---------------------
            // comboBox settings
            //
            comboVoltageScale.FlatStyle = FlatStyle.Popup;
            // DropDownList lets the user only pick one of the listed ranges, never type one.
            comboVoltageScale.DropDownStyle = ComboBoxStyle.DropDownList;
            comboVoltageScale.DropDownHeight = 200;
            comboVoltageScale.Visible = false;
            //<spacing>
            comboVoltageScale.Margin = new Padding(3);              // spacing from control border to element
            //</spacing>

            //---------------------
            // select fill options for display y-axis
            //
            List<long> voltages = new List<long>();
            // The order of adding does not matter because SetVoltageRanges sorts the list; in
            // sorted order, default index 6 selects 100.
            voltages.Add(1);
            voltages.Add(2);
            voltages.Add(5);
            voltages.Add(10);
            voltages.Add(20);
            voltages.Add(50);
            voltages.Add(100);
            voltages.Add(200);
            voltages.Add(500);
            voltages.Add(1000);
            voltages.Add(2000);
            voltages.Add(5000);
            // Runs before the SelectedIndexChanged handler is attached, so only the explicit call
            // inside SetVoltageRanges applies the range, and with no plots yet it changes nothing.
            SetVoltageRanges(voltages, 6);

            comboVoltageScale.SelectedIndexChanged += onVoltageRangeSelectionChanged;

            //---------------------
            // panel for display
            //
            panelRecordings.Dock = DockStyle.None;
            panelRecordings.AutoSize = false;
            // Docking is off and sizes are set by hand in layoutControls; AutoScroll lets the
            // stacked plots overflow the panel and scroll.
            panelRecordings.AutoScroll = true;

            //---------------------
            // add the controls
            //
            Controls.Add(panelRecordings);
            Controls.Add(comboVoltageScale);
            Controls.Add(buttonSelectAll);
        }
        //-------------------------------------------------------------------------
        //-------------------------------------------------------------------------
        //---------------------
        // public
        //
        // set voltage ranges and default voltage
        //
        public void SetVoltageRanges(List<long> voltages, int defaultIndex)
        {
            // The list is kept by reference and sorted in place, so the caller's list is reordered
            // too, and defaultIndex refers to a position in the sorted order.
            this.commonVoltages = voltages;
            this.defaultVoltageIndex = defaultIndex;

            commonVoltages.Sort();

            //---------------------
            // select fill options for detection y-axis
            //
            comboVoltageScale.Items.Clear();
            foreach (long v in commonVoltages)
            {
                comboVoltageScale.Items.Add("Â± " + v.ToString() + " uV");
            }
            // The index must be -1 or within the items, otherwise the ComboBox throws
            // ArgumentOutOfRangeException. Once the handler is attached, a changed index already
            // fires it, so the explicit call below may apply the range a second time with the same
            // result.
            comboVoltageScale.SelectedIndex = defaultVoltageIndex;

            onVoltageRangeSelectionChanged(this, new EventArgs());
        }

        //---------------------
        // public
        //
        // reset the display - no content at all.
        // To add recordings, set the ReecordingIDs property
        // to a non-empty array
        //
        public void Clear()
        {
            // Handlers are detached before Dispose so that disposed plots no longer call back into
            // this control.
            foreach(var pl in detections.Values)
            {
                pl.EvtQTIntervalManuallyChanged -= OnQTIntervalManuallyChanged;
                pl.EvtRecordingSelectionChanged -= OnRecordingSelectionChanged;
                panelRecordings.Controls.Remove(pl);
                pl.Dispose();
            }

            // Unlike the RecordingIDs setter, no layout is run here; the panel is simply emptied.
            this.recordingIDs = new int[] { };
            detections.Clear();
            selectedRecordings.Clear();

            // setRecordingIDs enables the combo box again when there are both recordings and
            // voltage items.
            comboVoltageScale.Enabled = false;
        }

        //---------------------
        // public
        //
        // keep all recordings - just clear all the
        // displays
        //
        public void ClearDisplays()
        {
            // The plots stay in place with their settings; only their data and T-component markers
            // are cleared, and each plot is repainted at once.
            foreach (var d in detections.Values)
            {
                d.ClearData();
                d.ClearTComponentTimeStamp();
                d.Refresh();
            }

            // The selection list is emptied, but each plot's own Selected flag is not touched
            // here.
            selectedRecordings.Clear();
        }

        //---------------------
        // public
        //
        // clear display, but keep layout
        //
        public void ClearDisplay(int recordingID)
        {
            // Unknown IDs are ignored, and no Refresh is called, unlike ClearDisplays.
            if (detections.Keys.Contains(recordingID))
            {
                detections[recordingID].ClearData();
                detections[recordingID].ClearTComponentTimeStamp();
            }
        }

        //---------------------
        // public
        //
        // display data for a given recording ID
        //  hbInterval in ms
        //
        public void SetData(int recordingID, int[] data, long preHBInterval)
        {
            // The int and double overloads clear the plot, load the data with the pre-heartbeat
            // interval, then fit the x-axis to it, which replaces any XMin or XSpan set on the
            // control for that plot.
            if (detections.Keys.Contains(recordingID))
            {
                detections[recordingID].ClearData();
                detections[recordingID].SetHBInterval(preHBInterval, data);
                detections[recordingID].ZoomToFitX();
            }
        }
        //---------------------
        // public
        //
        // display data for a given recording ID
        //  hbInterval in ms
        //
        public void SetData(int recordingID, double[] data, long preHBInterval)
        {
            if (detections.Keys.Contains(recordingID))
            {
                detections[recordingID].ClearData();
                detections[recordingID].SetHBInterval(preHBInterval, data);
                detections[recordingID].ZoomToFitX();
            }
        }
        //---------------------
        // public
        //
        // display data for a given recording ID
        //  hbInterval in ms
        //
        public void SetData(int recordingID, long[] data, long preHBInterval)
        {
            // This overload does not call ZoomToFitX, so the plot keeps its current x-range.
            if (detections.Keys.Contains(recordingID))
            {
                detections[recordingID].ClearData();
                detections[recordingID].SetHBInterval(preHBInterval, data);              
            }
        }

        //---------------------
        // public
        //
        // display time stamps for a given recording ID
        //  either automatically or manually determined
        //
        public void SetQTInterval(int recordingID, long qtInterval, bool manuallyChanged)
        {
            if (detections.Keys.Contains(recordingID))
            {
                detections[recordingID].SetTComponentTimeStamp(qtInterval);
                // The manual flag is taken from the caller as given, so a value set from code can
                // still be marked as manual.
                detections[recordingID].QTManuallyChanged = manuallyChanged;
            }
        }

        //---------------------
        // public
        //
        // display recording info for a given recording ID
        //
        public void SetRecordingInfo(int recordingID, string concentration, int samples)
        {
            if (detections.Keys.Contains(recordingID))
            {
                // The info is shown as soon as it is set.
                detections[recordingID].SetRecordingInfo(concentration, samples);
                detections[recordingID].RecordingInfoVisible = true;
            }
        }

        //---------------------
        // private
        //
        // create layout
        //
        private void setRecordingIDs(int[] recs)
        {
            //---------------------
            // remove the old ones
            //
            foreach (var pl in detections.Values)
            {
                // Old plots are detached from both events, removed from the panel and disposed
                // before the new ones are built.
                pl.EvtQTIntervalManuallyChanged -= OnQTIntervalManuallyChanged;
                pl.EvtRecordingSelectionChanged -= OnRecordingSelectionChanged;
                panelRecordings.Controls.Remove(pl);
                pl.Dispose();
            }

            //---------------------
            // remove all
            //
            detections.Clear();
            // Rebuilding always drops the selection, so earlier selected IDs are not carried over
            // even when they appear again in recs.
            selectedRecordings.Clear();

            //---------------------
            // activate all
            //

            foreach (var batch in recs)
            {
                // Each plot gets the shared propertyPlot plus the stored tick, conversion factor
                // and x-range, so values set before RecordingIDs still reach the new plots.
                QTDetermination pl = new QTDetermination(propertyPlot);

                pl.RecordingID = batch;

                pl.Dock = DockStyle.None;
                pl.SetTick(tick);
                pl.SetSignal(conversionFactor);

                pl.XMin = xMin;
                pl.XSpan = xSpan;

                // Plots are added in recs order; layoutControls then positions them by their index
                // in recordingIDs.
                panelRecordings.Controls.Add(pl);
                pl.EvtQTIntervalManuallyChanged += OnQTIntervalManuallyChanged;
                pl.EvtRecordingSelectionChanged += OnRecordingSelectionChanged;
                detections.Add(batch, pl);
            }

            // The combo box is enabled only with at least one recording and at least one voltage
            // item.
            if (recs.Length > 0)
            {
                if (comboVoltageScale.Items.Count > 0)
                {
                    comboVoltageScale.Enabled = true;
                }
                
            }
            else
            {
                comboVoltageScale.Enabled = false;
            }
            // Applies the current voltage selection so that the new plots get the selected
            // y-range.
            onVoltageRangeSelectionChanged(this, new EventArgs());
        }

        //---------------------
        // public
        //
        // select a list of recordings
        //
        public void SetSelected(int[] recordingIDs, bool selected)
        {
            // Each ID goes through the single-ID overload, so no selection event is raised.
            foreach(int recordingID in recordingIDs)
            {
                SetSelected(recordingID, selected);
            } 
        }

        //---------------------
        // public
        //
        // mark a recording A selected (or unselected),
        // without invoking an event
        //
        public void SetSelected(int recordingID, bool selected)
        {
            // The plot's flag is set only when the ID has a plot, but the list below is updated
            // either way.
            if (detections.ContainsKey(recordingID))
            {
                QTDetermination p = detections[recordingID];

                p.Selected = selected;
            }
            // The non-short-circuit & gives the same result as && here. Adding keeps the list
            // sorted, and selecting an ID that is already selected adds no duplicate.
            if (!selectedRecordings.Contains(recordingID) & selected)
            {
                selectedRecordings.Add(recordingID);
                selectedRecordings.Sort();
            }
            // Unselecting an ID that is not in the list does nothing.
            if (selectedRecordings.Contains(recordingID) & !selected)
            {
                selectedRecordings.Remove(recordingID);
            }
        }

        //---------------------
        // public
        //
        // get the IDs of the selected recordings
        //
        public int[] GetSelectedRecordingIDs()
                {
                    // Returns a new array, so callers cannot change the internal list through it.
                    return selectedRecordings.ToArray();
                }

        //---------------------
        // public
        //
        // switch editing for a given recording
        //
        public void EnableRecording(int recordingID, bool enable)
        {
            if (detections.ContainsKey(recordingID))
            {
                // Uses the plot's Control.Enabled flag; unknown IDs are ignored.
                detections[recordingID].Enabled = enable;
            }
        }

        //---------------------
        // public
        //
        // switch editing for a given list of recordings
        //
        public void EnableRecordings(int[] recordingIDs, bool enable)
        {
            foreach (int recordingID in recordingIDs)
            {
                EnableRecording(recordingID, enable);
            }
        }

        //-------------------------------------------------------------------------
        //---------------------
        // private
        //
        // notify event if a recording has been selected or unselected
        //
        private void OnRecordingSelectionChanged(object sender, QTDetermination.RecordingSelectionChangedEventArgs e)
        {
            // Does the same bookkeeping as SetSelected for changes made on a plot, then reports
            // the whole sorted selection rather than just the changed ID. Example: with {2, 7}
            // selected and plot 4 selected, the list becomes {2, 4, 7} and the event carries [2,
            // 4, 7].
            if (!selectedRecordings.Contains(e.RecordingID) & e.Selected)
            {
                selectedRecordings.Add(e.RecordingID);
                selectedRecordings.Sort();
            }
            else if (selectedRecordings.Contains(e.RecordingID) & !e.Selected)
            {
                selectedRecordings.Remove(e.RecordingID);
            }

            // With Notify false the list is still updated; only the event is suppressed.
            if (Notify)
            {
                if (EvtRecordingSelectionChanged != null)
                {
                    EvtRecordingSelectionChanged(this, new RecordingsSelectionChangedEventArgs(selectedRecordings.ToArray()));
                }
            }
        }

        //---------------------
        // private
        //
        // notify an event if the QT interval was manually changed
        // pass this information to the GUI
        //
        private void OnQTIntervalManuallyChanged(object sender, QTDetermination.QTIntervalManuallyChangedEventArgs e)
        {
            if (Notify)
            {
                if(EvtQTIntervalManuallyChanged != null)
                {
                    // The plot's arguments are rewrapped into this class's own type, and the
                    // sender becomes this control instead of the plot.
                    EvtQTIntervalManuallyChanged(this, new QTIntervalManuallyChangedEventArgs(e.RecordingID, e.QTInterval));
                }
            }
        }

        //---------------------
        // private
        //
        // layout controls in window
        //
        private void layoutControls()
        {
            // There is nothing to lay out without recordings, and this return also prevents a
            // division by zero below.
            if (recordingIDs.Length < 1)
            {
                return;
            }

            // The panel height leaves room for the combo box plus a margin above and below it.
            panelRecordings.Height = this.Height - comboVoltageScale.Height - 2 * margin;

            panelRecordings.Width = this.Width;
            panelRecordings.Location = new Point(0, 0);

            // Example: a Height of 400, a combo height of 21 and a margin of 1 give a panel height
            // of 377. Three recordings give 125, which is clamped up to MinDisplayHeight 150. Then
            // 3 × 150 = 450 exceeds 377, so the plots are narrowed by the scroll bar width.
            int control_height = panelRecordings.Height / recordingIDs.Length;
            int control_width = panelRecordings.Width;
            if (control_height < MinDisplayHeight) control_height = MinDisplayHeight;
            else if (control_height > MaxDisplayHeight) control_height = MaxDisplayHeight;

            int width;

            //---------------------
            // if the displays don't fit vertically,
            // leave room for the vertical scroll bar
            //
            if (recordingIDs.Length * control_height > panelRecordings.Height)
            {
                // Narrowing keeps the vertical scroll bar from covering the right edge of the
                // plots.
                width = control_width - SystemInformation.VerticalScrollBarWidth;
            }
            else
            {
                width = control_width;
            }
            for (int i = 0; i < recordingIDs.Length; i++)
            {
                detections[recordingIDs[i]].Width = width;
                detections[recordingIDs[i]].Height = control_height;
                // Subtracting the current scroll offset places each plot relative to the visible
                // area, because a scrolled AutoScroll panel measures child locations from its
                // visible top.
                detections[recordingIDs[i]].Location = new Point(0, i * control_height - panelRecordings.VerticalScroll.Value);
            }

            //---------------------
            // put the combobox underneath
            //
            comboVoltageScale.Location = new Point(margin, panelRecordings.Height + margin);
            // Repaints the whole control once all sizes and positions are set.
            this.Refresh();
        }

        //------------------
        // overridden method from the Control class
        // re-layout the displays when the size changes
        //
        protected override void OnSizeChanged(EventArgs e)
        {
            // The base call comes first so SizeChanged subscribers run; laying out again on every
            // resize keeps the plot sizes tied to the window.
            base.OnSizeChanged(e);
            layoutControls();
        }

        //---------------------
        // private
        //
        // select the desired voltage range
        //
        private void onVoltageRangeSelectionChanged(object sender, EventArgs e)
        {
            // Returns when nothing is selected, for example when SetVoltageRanges was given -1.
            if (comboVoltageScale.SelectedIndex == -1) return;  // no selection yet
            int selectedIndex = comboVoltageScale.SelectedIndex;

            // The index is checked against commonVoltages, the list whose entries the combo box
            // shows.
            if (selectedIndex < commonVoltages.Count)
            {
                foreach (QTDetermination d in detections.Values)
                {
                    // The value comes from the displayed item's text, not from commonVoltages, and
                    // is parsed by CaldaNor.Convert.Voltage with the argument -9.
                    long voltage = CaldaNor.Convert.Voltage(comboVoltageScale.SelectedItem.ToString(), -9);
                    // The range is centred on zero: YMin is minus half the value and YSpan is the
                    // full value, so 200 gives -100 to +100. Integer division truncates toward
                    // zero, so an odd value such as 5 gives a YMin of -2.
                    d.YMin = -voltage / 2;
                    d.YSpan = voltage;
                }
            }
        }
        //-------------------------------------------------------------------------
    }
    //-------------------------------------------------------------------------
}
