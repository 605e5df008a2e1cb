/*
 * Shows a set of recordings for one channel as traces on a raw-data plot, and switches their
 * visibility between the Test type, the Apply type or both, using a combo box on an extra bottom
 * toolbar. Two dictionaries keyed by recording ID hold each recording's type and sample count, and
 * are kept in step with the base class's traces whenever traces are added, removed or cleared.
 * SetRecordingData is the data entry point: it moves onto the UI thread, creates a trace the first
 * time an ID appears, and replaces that trace's data on later calls. A label at the corner of the
 * data view shows the channel name and is moved again whenever an axis or the control size
 * changes. The overlay button zooms X to a fixed peak window and remembers the previous range,
 * which the zoom-to-fit button restores.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Linq;
using System.Collections.Generic;

using Iocomp.Instrumentation.Plotting;
using Iocomp.Classes;

using CardioPlots.Properties;
using Branelor.CardioFileIO;


namespace CardioPlots.IOPlot
{
    /// <summary>
    /// Extends RawData with per-recording type tracking, overlay filtering and a channel label
    /// drawn on top of the plot.
    /// </summary>
    public class RecordingOverlay : RawData
    {
        #region Variables 

        /// <summary>
        /// Floating channel label placed inside the plot's data view; it stays hidden until
        /// LabelChID first runs.
        /// </summary>
        private Label lbChSelect;
        private string channelName;
        private int chID;

        private ToolStripButton tsbOverlay;
        private ToolStripComboBox tscbOverlayType;
        /// <summary>
        /// The three overlay choices are matched by comparing text with SelectedItem.ToString(), so
        /// these fields must hold exactly the strings put into tscbOverlayType.
        /// </summary>
        private string overlayZero;
        private string overlayApply;
        private string overlayBoth;
        
        private ToolStripComboBox tscbAmps;
        private ToolStripButton tsbZoomToFit;
        private ToolStripButton tsbShowToolbar;
        /// <summary>
        /// Recording type per recording ID. Visibility code calls GetTrace(key) for every key, so
        /// each key here must also exist as a base trace.
        /// </summary>
        private Dictionary<int, enRecordingType> recordings;
        /// <summary>
        /// Sample count per recording ID. A count above zero is what makes a recording count as
        /// non-empty for visibility and for the label text.
        /// </summary>
        private Dictionary<int, int> samplesInRecording;

        /// <summary>
        /// X range to return to on zoom-to-fit. It starts as the configured axis range and is
        /// overwritten each time the overlay button leaves a different range.
        /// </summary>
        private long saveXMin;
        private long saveXSpan;

        private bool hideEmptyRecordings;
        /// <summary>
        /// Bounds of the peak zoom window. With the defaults of -3000 and 3000, the overlay button
        /// sets XMin to -3000 and XSpan to 6000.
        /// </summary>
        private long naPeakZoomMinimum;
        private long naPeakZoomMaximum;

        /// <summary>
        /// Matches SetRecordingData's signature so the call can be re-posted through
        /// Control.Invoke.
        /// </summary>
        private delegate void dlgSetRecordingData(int recordingID, enRecordingType recordingType, long preHBTime, long[] data, int samples);

        #endregion

        #region Properties

        /// <summary>
        /// Channel name
        /// </summary>
        public string ChannelName
        {
            // Setting the name also rewrites the label text and makes the label visible, so it
            // needs the overlay combo to exist already.
            set
            {
                channelName = value;
                LabelChID(value);
            }
            get
            {
                return channelName;
            }
        }

        /// <summary>
        /// Channel ID
        /// </summary>
        public int ChannelID
        {
            get { return chID; }
            set { chID = value; }
        }

        /// <summary>
        /// Flag for hiding empty recordings
        /// </summary>
        public bool HideEmptyRecordings
        {
            get { return hideEmptyRecordings; }
            set { hideEmptyRecordings = value; }
        }

        /// <summary>
        /// Ranges for toolbutton action
        /// </summary>
        public long NaPeakZoomMinimum
        {
            get
            {
                return naPeakZoomMinimum;
            }
            set
            {
                naPeakZoomMinimum = value;
            }
        }
        /// <summary>
        /// Ranges for toolbutton action
        /// </summary>
        public long NaPeakZoomMaximum
        {
            get
            {
                return naPeakZoomMaximum;
            }
            set
            {
                naPeakZoomMaximum = value;
            }
        }

        #endregion

        #region Construction

        public RecordingOverlay(PropertyPlotRawData propPlotRawData) : base(propPlotRawData)
        {
            initializeRecordingOverlayVariable();
        }

        /// <summary>
        /// Builds the dictionaries first and the overlay combo before anything can call LabelChID,
        /// because LabelChID reads both.
        /// </summary>
        private void initializeRecordingOverlayVariable()
        {
            recordings = new Dictionary<int, enRecordingType>();
            samplesInRecording = new Dictionary<int, int>();
            saveXMin = property.PlotAxisXMin;
            saveXSpan = property.PlotAxisXSpan;

            // Defaults: hide empty recordings, use a peak window of -3000 to 3000, and -1 as the
            // channel ID until one is assigned.
            HideEmptyRecordings = true;
            NaPeakZoomMinimum = -3000;
            NaPeakZoomMaximum = 3000;
            ChannelID = -1;

            #region Channel name and ID

            lbChSelect = new Label
            {
                AutoSize = true,
                Text = "",
                Visible = false,
                BackColor = Color.White,
                ForeColor = Color.Black,
                BorderStyle = BorderStyle.FixedSingle
            };
            ((Control)plot).Controls.Add(lbChSelect);
            // Keeps the label above the plot surface it was added to.
            lbChSelect.BringToFront();

            #endregion

            #region Toolbar

            // Adds a second tool strip docked at the bottom; the returned ID places each following
            // item on that strip.
            int tsiIDRow2 = AddToolStrip(DockStyle.Bottom, false);

            overlayZero = Resources.strZero;
            overlayApply = Resources.strApply;
            overlayBoth = Resources.strOverlayBoth;
            // Zero is selected in the initializer before the handler is attached, so no
            // SelectedIndexChanged fires during setup.
            tscbOverlayType = new ToolStripComboBox
            {
                Items = { overlayZero, overlayApply, overlayBoth },
                AutoSize = true,
                SelectedItem = overlayZero,
                ToolTipText = Resources.strRecordingOverlayToUse
            };
            tscbOverlayType.SelectedIndexChanged += tscbOverlayType_SelectedIndexChanged;
            AddToolStripItem(tsiIDRow2, tscbOverlayType, new Size(125, DefaultComboboxSize.Height));

            tscbAmps = new ToolStripComboBox { ToolTipText = Resources.strAmplitudeLimits };
            foreach (string item in property.YRanges)
            {
                tscbAmps.Items.Add(item);
            }
            // FindStringExact gives -1 when YSelection is not among YRanges, which leaves no item
            // selected. The handler is attached afterwards, so this initial choice does not write
            // YRange.
            tscbAmps.SelectedIndex = tscbAmps.FindStringExact(property.YSelection);
            tscbAmps.SelectedIndexChanged += tscbAmps_SelectedIndexChanged;
            AddToolStripItem(tsiIDRow2, tscbAmps, defaultComboboxSize);

            tsbOverlay = new ToolStripButton
            {
                Image = Resources.ang,
                ToolTipText = Resources.strOverlay
            };
            tsbOverlay.Click += tsbOverlay_Click;
            AddToolStripItem(tsiIDRow2, tsbOverlay, 3, 3);

            tsbZoomToFit = new ToolStripButton
            {
                ToolTipText = Resources.strZoomToFit,
                Image = Resources.anm
            };
            tsbZoomToFit.Click += tsbZoomToFit_Click;
            AddToolStripItem(tsiIDRow2, tsbZoomToFit);

            tsbShowToolbar = new ToolStripButton
            {
                ToolTipText = Resources.strShowToolbar,
                Image = Resources.anq,
            };
            tsbShowToolbar.Click += tsbShowToolbar_Click;
            AddToolStripItem(tsiIDRow2, tsbShowToolbar);

            #endregion
            
            #region Recording Overlay Legend

            PlotLegend.Visible = true;
            #endregion

            #region Limits

            LimitMinLower = false;

            #endregion

            //  Add delegate for heigth and width change
            plot.XAxes[xAxisID].PropertyChanged += updateLableChIDLocation;
            // The data view's pixel bounds come from both axes, so a property change on either one
            // moves the label.
            plot.YAxes[yAxisID].PropertyChanged += updateLableChIDLocation;
            SizeChanged += RawData_SizeChanged;
            updateLableChIDLocation();
        }

        /// <summary>
        /// Forces a synchronous repaint first, so the axes' DataViewPixelsMin values reflect the
        /// current layout. It then sets the label 3 pixels inside the data view's minimum pixel on
        /// each axis.
        /// </summary>
        private void updateLableChIDLocation()
        {
            //  Redraw the plot so the channel name is placed correctly
            ((Control)plot).Invalidate(true);
            ((Control)plot).Update();

            //  Top-left corner
            int locationX = plot.XAxes[xAxisID].DataViewPixelsMin + 3;
            int locationY = plot.YAxes[yAxisID].DataViewPixelsMin + 3;

            lbChSelect.Location = new Point(locationX, locationY);
        }

        private void updateLableChIDLocation(object sender, PropertyChangedEventArgs e)
        {
            updateLableChIDLocation();
        }

        # endregion

        #region Private method
        
        private void RawData_SizeChanged(object sender, EventArgs e)
        {
            updateLableChIDLocation();
        }
        // Zooms the X axis to the peak range (saving the previous range) and fits the Y axis
        private void tsbOverlay_Click(object sender, EventArgs e)
        {
                // The current range is saved only when it differs from the peak window. Example:
                // XMin 0 and XSpan 10000 are saved, then replaced by -3000 and 6000. A second
                // click while already in the peak window keeps the earlier saved range, so
                // zoom-to-fit still goes back to the wider view. The Y fit runs on every click.
                if (XMin != NaPeakZoomMinimum || XSpan != NaPeakZoomMaximum - NaPeakZoomMinimum)
                {
                    saveXMin = XMin;
                    saveXSpan = XSpan;
                    
                    XMin = NaPeakZoomMinimum;
                    
                    XSpan = NaPeakZoomMaximum - NaPeakZoomMinimum;
                }

                ZoomToFitY();
            
        }

        /// <summary>
        /// Channel and Recording Overlay graph display
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tscbOverlayType_SelectedIndexChanged(object sender, EventArgs e)
        {
            // A recording is shown only when it has samples and its type matches the selection,
            // and Both matches either type. Every other recording is hidden in both the plot and
            // the legend, whatever HideEmptyRecordings is set to.
            foreach (int key in recordings.Keys)
            {
                if (tscbOverlayType.SelectedItem.ToString() == overlayBoth &&
                    samplesInRecording[key] > 0)
                {
                    ((PlotObject)GetTrace(key)).Visible = true;
                    ((PlotChannelBase)GetTrace(key)).VisibleInLegend = true;
                }
                else if (tscbOverlayType.SelectedItem.ToString() == overlayApply && 
                    recordings[key] == enRecordingType.Apply &&
                    samplesInRecording[key] > 0)
                {
                    ((PlotObject)GetTrace(key)).Visible = true;
                    ((PlotChannelBase)GetTrace(key)).VisibleInLegend = true;
                }
                else if (tscbOverlayType.SelectedItem.ToString() == overlayZero &&
                    recordings[key] == enRecordingType.Test &&
                    samplesInRecording[key] > 0)
                {
                    ((PlotObject)GetTrace(key)).Visible = true;
                    ((PlotChannelBase)GetTrace(key)).VisibleInLegend = true;
                }
                else
                {
                    ((PlotObject)GetTrace(key)).Visible = false;
                    ((PlotChannelBase)GetTrace(key)).VisibleInLegend = false;
                }
            }
            // The label is refreshed only when it is already showing, so changing the overlay type
            // never reveals a label that was cleared.
            if (lbChSelect.Visible)
            {
                LabelChID(channelName);
            }
        }

        private void tscbAmps_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Passes the chosen range text to the base YRange property, which sets the amplitude
            // limits.
            YRange = ((ToolStripComboBox)sender).SelectedItem.ToString();
        }

        private void tsbZoomToFit_Click(object sender, EventArgs e)
        {
            // Puts back the X range saved by the overlay button or set in the constructor, then
            // resets the axes through the base class.
            XMin = saveXMin;
            XSpan = saveXSpan;
            ResetXYAxis();
        }

        private void tsbShowToolbar_Click(object sender, EventArgs e)
        {
            // The button is not set to CheckOnClick, so the check state is toggled here and
            // mirrored onto IocompToolStripVisible.
            if (tsbShowToolbar.CheckState == CheckState.Unchecked)
            {
                tsbShowToolbar.CheckState = CheckState.Checked;
                IocompToolStripVisible = true;
            }
            else
            {
                tsbShowToolbar.CheckState = CheckState.Unchecked;
                IocompToolStripVisible = false;
            }
        }

        /// <summary>
        /// Channel ID and name for Recording Overlay and view plot
        /// </summary>
        /// <param name="labelString"></param>
        private void LabelChID(string labelString)
        {
            // checkChannel stays true unless some recording of the selected type has samples.
            // Example: with Apply selected, recordings {1: Apply with 0 samples, 2: Test with 500}
            // leave it true, so the extra resource suffix is appended. When there are no
            // recordings at all, it also stays true.
            bool checkChannel = true;
            foreach (int key in samplesInRecording.Keys)
            {
                if ((tscbOverlayType.SelectedItem.ToString() == overlayBoth
                    || (tscbOverlayType.SelectedItem.ToString() == overlayApply && recordings[key] == enRecordingType.Apply)
                    || (tscbOverlayType.SelectedItem.ToString() == overlayZero && recordings[key] == enRecordingType.Test)))
                {
                    if (samplesInRecording[key] > 0)
                    {
                        checkChannel = false;
                        break;
                    }
                }
            }
            if (checkChannel)
                lbChSelect.Text = Resources.strChNum + labelString + Resources.strNoRecord;
            else
                lbChSelect.Text = Resources.strChNum + labelString;
            // Every call shows the label, whichever text was chosen.
            lbChSelect.Visible = true;
        }


        /// <summary>
        /// Implementation of Add channel and recording and display in RawData graph
        /// </summary>
        /// <param name="recordingID"></param>
        /// <param name="recordingType"></param>
        /// <param name="preHBTime"></param>
        /// <param name="data"></param>
        /// <param name="samples"></param>
        private void addRecording(int recordingID, enRecordingType recordingType, long preHBTime, long[] data, int samples)
        {
            // The trace name includes the sample count, so SetRecordingData rebuilds it when the
            // count changes.
            string traceName = Resources.strChannelRecordPrefix + recordingID.ToString(Resources.strChannelRecordFormat)
                + Resources.strChannelRecordContent + samples.ToString() + Resources.strChannelRecordSuffix;

            AddTrace(recordingID, traceName, false, false, false);
            // With null data the trace is created without a segment and is then treated as empty.
            if (data != null)
                NewRawDataSegment(recordingID, preHBTime, data);
            // Dictionary.Add throws on a duplicate ID. SetRecordingData sends only IDs without a
            // trace here.
            recordings.Add(recordingID, recordingType);
            samplesInRecording.Add(recordingID, samples);

            // An empty recording is hidden only when HideEmptyRecordings is set. A non-empty
            // recording of the other type is hidden only in that case too: when
            // HideEmptyRecordings is false, the type check is skipped and the trace keeps the
            // visibility AddTrace gave it.
            if (samples <= 0 || data == null || data.Length == 0)
            {
                if (hideEmptyRecordings)
                {
                    ((PlotObject)GetTrace(recordingID)).Visible = false;
                    ((PlotChannelBase)GetTrace(recordingID)).VisibleInLegend = false;
                    return;
                }
            } 
            else if (tscbOverlayType.SelectedItem.ToString() == overlayBoth)
            {
            }
            else if (tscbOverlayType.SelectedItem.ToString() == overlayZero)
            {
                if (recordingType == enRecordingType.Test || !hideEmptyRecordings)
                { }
                else
                {
                    ((PlotObject)GetTrace(recordingID)).Visible = false;
                    ((PlotChannelBase)GetTrace(recordingID)).VisibleInLegend = false;
                    return;
                }
            }
            else if (tscbOverlayType.SelectedItem.ToString() == overlayApply)
            {
                if (recordingType == enRecordingType.Apply || !hideEmptyRecordings)
                { }
                else
                {
                    ((PlotObject)GetTrace(recordingID)).Visible = false;
                    ((PlotChannelBase)GetTrace(recordingID)).VisibleInLegend = false;
                    return;
                }
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Removes a recording trace overlay
        /// </summary>
        /// <param name="recordingID"></param>
        public void RemoveRecording(int recordingID)
        {
            // The RemoveTrace called here is this class's hiding version, which already removes
            // the dictionary entries. Dictionary.Remove returns false for a missing key, so the
            // repeated removes do nothing.
            RemoveTrace(recordingID);
            recordings.Remove(recordingID);
            samplesInRecording.Remove(recordingID);
        }

        /// <summary>
        /// Sets the channel or recording data
        /// </summary>
        /// <param name="recordingID"></param>
        /// <param name="recordingType"></param>
        /// <param name="preHBTime"></param>
        /// <param name="data"></param>
        /// <param name="samples"></param>
        public void SetRecordingData(int recordingID, enRecordingType recordingType, long preHBTime, long[] data, int samples)
        {
            // Invoke blocks the calling thread until the call has run on the UI thread, so callers
            // from worker threads wait for the plot update.
            if (base.InvokeRequired)
            {
                this.Invoke(new dlgSetRecordingData(SetRecordingData), recordingID, recordingType, preHBTime, data, samples);
                return;
            }

            // The first call for an ID creates the trace. On later calls the recordingType
            // argument is ignored, and the type stored at creation is kept.
            if (!HasTrace(recordingID))
            {
                addRecording(recordingID, recordingType, preHBTime, data, samples);
                return;
            }

            // Old samples are cleared before the new segment is loaded, so each call replaces the
            // data instead of adding to it.
            base.ClearData(recordingID);
            if (data != null)
                NewRawDataSegment(recordingID, preHBTime, data);
            ((PlotObject)GetTrace(recordingID)).Name = Resources.strChannelRecordPrefix 
                + recordingID.ToString(Resources.strChannelRecordFormat) 
                + Resources.strChannelRecordContent + samples.ToString() + Resources.strChannelRecordSuffix;

            // Shown when the recording has data and its stored type matches the selection. Hidden
            // when it is empty and hiding is on. Otherwise the current visibility stays, so a
            // non-empty recording of the other type is not hidden by this call.
            if (samples > 0 && data != null && data.Length > 0 && ((recordings[recordingID] == enRecordingType.Apply &&
                tscbOverlayType.SelectedItem.ToString() == overlayApply) ||
                (recordings[recordingID] == enRecordingType.Test &&
                tscbOverlayType.SelectedItem.ToString() == overlayZero) ||
                tscbOverlayType.SelectedItem.ToString() == overlayBoth))
            {
                ((PlotObject)GetTrace(recordingID)).Visible = true;
                ((PlotChannelBase)GetTrace(recordingID)).VisibleInLegend = true;
            }
            else if (hideEmptyRecordings && (samples <= 0 || data == null || data.Length == 0))
            {
                ((PlotObject)GetTrace(recordingID)).Visible = false;
                ((PlotChannelBase)GetTrace(recordingID)).VisibleInLegend = false;
            }

            // The count is updated last, and later combo changes and label refreshes read this new
            // value.
            samplesInRecording[recordingID] = samples;
        }

        /// <summary>
        /// Refreshes the label text for the current name and overlay selection, and shows the
        /// label.
        /// </summary>
        public void UpdateLabelChID()
        {
            LabelChID(ChannelName);
        }

        /// <summary>
        /// Only hides the label; its text stays until the next LabelChID or RemoveAll.
        /// </summary>
        public void ClearLabelChID()
        {
            lbChSelect.Visible = false;
        }

        /// <summary>
        /// Removes all channels and recordings.
        /// </summary>
        public new void RemoveAll()
        {
            // Declared with new, so this runs only through a RecordingOverlay reference. A call
            // through a RawData reference skips the dictionary and label cleanup.
            base.RemoveAll();
            recordings.Clear();
            samplesInRecording.Clear();
            lbChSelect.Text = "";
            lbChSelect.Visible = false;
        }

        /// <summary>
        /// Removes a single trace.
        /// </summary>
        /// <param name="chID">Channel number</param>
        public new void RemoveTrace(int chID)
        {
            // The dictionaries are updated after the base removal, so no later visibility pass
            // reaches a key whose trace is gone.
            base.RemoveTrace(chID);
            recordings.Remove(chID);
            samplesInRecording.Remove(chID);
        }

        /// <summary>
        /// Remove all Traces
        /// </summary>
        public new void RemoveTraces()
        {
            // Clears both dictionaries to match the base having dropped every trace; unlike
            // RemoveAll, the label is left as it is.
            base.RemoveTraces();
            recordings.Clear();
            samplesInRecording.Clear();
        }

        /// <summary>
        /// Clears all data traces in the plot
        /// </summary>
        public new void ClearData()
        {
            base.ClearData();

            // The keys are copied first, because writing values through the indexer while
            // enumerating Keys can invalidate the enumerator.
            int[] indexes = samplesInRecording.Keys.ToArray();
            foreach (int key in indexes)
            {
                samplesInRecording[key] = 0;
                // Hides each now-empty trace only when HideEmptyRecordings is set; otherwise
                // cleared traces stay visible with no data.
                if (hideEmptyRecordings)
                {
                    ((PlotObject)GetTrace(key)).Visible = false;
                    ((PlotChannelBase)GetTrace(key)).VisibleInLegend = false;
                }
            }
            // All counts are now zero, so the label always gets the appended suffix here.
            LabelChID(ChannelName);
        }

        /// <summary>
        /// Clear a trace data
        /// </summary>
        /// <param name="recordingID">Recording ID</param>
        public new void ClearData(int recordingID)
        {
            base.ClearData(recordingID);

            // A zero count makes later overlay changes hide this recording, and makes LabelChID
            // ignore it when choosing the label text.
            samplesInRecording[recordingID] = 0;
            if (hideEmptyRecordings)
            {
                ((PlotObject)GetTrace(recordingID)).Visible = false;
                ((PlotChannelBase)GetTrace(recordingID)).VisibleInLegend = false;
            }
            LabelChID(ChannelName);
        }

        #endregion
    }
}
