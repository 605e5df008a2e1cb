using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace CardioPlots.IOPlot
{
    /// <summary>
    /// A set of graphs in one panel with selectable regions
    /// </summary>
    public class RecordingsPlotWithSelection : Panel
    {
        ////////////////////////////////////////////////////////////////////////////////
        // Public Classes
        ////////////////////////////////////////////////////////////////////////////////
        #region Public Classes

        /// <summary>
        /// Data for recording selection changed event
        /// </summary>
        public class RecordingSelectionChangedEventArgs : EventArgs
        {
            /// <summary>
            /// Recording ID
            /// </summary>
            public int RecordingID { get; set; }

            /// <summary>
            /// Current selected state
            /// </summary>
            public bool IsSelected { get; set; }

            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="recordingID">Recording ID</param>
            /// <param name="isSelected">Current selected state</param>
            public RecordingSelectionChangedEventArgs(int recordingID, bool isSelected)
            {
                RecordingID = recordingID;
                IsSelected = isSelected;
            }
        }

        #endregion // Public Classes

        ////////////////////////////////////////////////////////////////////////////////
        // Public Delegates
        ////////////////////////////////////////////////////////////////////////////////
        #region Public Delegates

        /// <summary>
        /// Cutout recording selection changed event handler delegate
        /// </summary>
        /// <param name="sender">The RecordingsPlotWithSelection object that sent the event</param>
        /// <param name="e">Recording selection changed event arguments</param>
        public delegate void RecordingSelectionChangedEventHandler(object sender, RecordingSelectionChangedEventArgs e);

        #endregion // Public Delegates

        ////////////////////////////////////////////////////////////////////////////////
        // Public Events
        ////////////////////////////////////////////////////////////////////////////////
        #region Public Events

        /// <summary>
        /// Cut out edited event
        /// </summary>
        public event RawDataMultiROI.CutOutsChangedEventHandler EvtCutOutsChanged;

        /// <summary>
        /// Recordings selection changed event
        /// </summary>
        public event RecordingSelectionChangedEventHandler EvtRecordingSelectionChanged;

        #endregion // Public Events

        ////////////////////////////////////////////////////////////////////////////////
        // Public Properties
        ////////////////////////////////////////////////////////////////////////////////
        #region Public Properties

        /// <summary>
        /// IDs of the recordings on display. Setting it rebuilds all plots.
        /// </summary>
        public int[] RecordingIDs
        {
            get { return m_recordingIDs; }
            set
            {
                m_recordingIDs = value;
                if (value.Length >= 1) m_comboSetVoltage.Visible = true;
                else m_comboSetVoltage.Visible = false;
                SetRecordingPlots(value);
                AdjustPanelSizes();
            }
        }

        /// <summary>
        /// Channel ID shown in the trace names
        /// </summary>
        public int ChannelID { get; set; }

        /// <summary>
        /// Minimum height of each recording display
        /// </summary>
        public int MinDisplayHeight { get; set; }

        /// <summary>
        /// Maximum height of each recording display
        /// </summary>
        public int MaxDisplayHeight { get; set; }

        /// <summary>
        /// Visibility of the x-axes of all recordings
        /// </summary>
        public bool XAxesVisible
        {
            get { return m_dicMultiIOPlot[m_recordingIDs[0]].XAxisVisible; }
            set
            {
                foreach (RawDataMultiROI traces in m_dicMultiIOPlot.Values)
                    traces.XAxisVisible = value;
            }
        }

        /// <summary>
        /// Visibility of the y-axes of all recordings
        /// </summary>
        public bool YAxesVisible
        {
            get { return m_dicMultiIOPlot[m_recordingIDs[0]].YAxisVisible; }
            set
            {
                foreach (RawDataMultiROI traces in m_dicMultiIOPlot.Values)
                    traces.YAxisVisible = value;
            }
        }

        /// <summary>
        /// Enabled state of the x-axes of all recordings
        /// </summary>
        public bool XAxesEnabled
        {
            get { return m_dicMultiIOPlot[m_recordingIDs[0]].XAxisEnabled; }
            set
            {
                foreach (RawDataMultiROI traces in m_dicMultiIOPlot.Values)
                    traces.XAxisEnabled = value;
            }
        }

        /// <summary>
        /// Enabled state of the y-axes of all recordings
        /// </summary>
        public bool YAxesEnabled
        {
            get { return m_dicMultiIOPlot[m_recordingIDs[0]].YAxisEnabled; }
            set
            {
                foreach (RawDataMultiROI traces in m_dicMultiIOPlot.Values)
                    traces.YAxisEnabled = value;
            }
        }

        /// <summary>
        /// Start of the x-axis of all recordings
        /// </summary>
        public long XMin
        {
            get { return m_dicMultiIOPlot[m_recordingIDs[0]].XMin; }
            set
            {
                m_xMin = value;
                foreach (RawDataMultiROI traces in m_dicMultiIOPlot.Values)
                    traces.XMin = value;
            }
        }

        /// <summary>
        /// Span of the x-axis of all recordings
        /// </summary>
        public long XSpan
        {
            get { return m_dicMultiIOPlot[m_recordingIDs[0]].XSpan; }
            set
            {
                m_xSpan = value;
                foreach (RawDataMultiROI traces in m_dicMultiIOPlot.Values)
                    traces.XSpan = value;
            }
        }

        /// <summary>
        /// Visibility of the traces of all recordings
        /// </summary>
        public bool TracesVisible
        {
            get { return m_recordingIDs.Length > 0 && m_dicMultiIOPlot[m_recordingIDs[0]].TraceVisible; }
            set
            {
                foreach (RawDataMultiROI traces in m_dicMultiIOPlot.Values)
                    traces.TraceVisible = value;
            }
        }

        /// <summary>
        /// True to forward events to subscribers
        /// </summary>
        public bool Notify { get; set; }

        #endregion // Public Properties

        ////////////////////////////////////////////////////////////////////////////////
        // Private Data Member Variables
        ////////////////////////////////////////////////////////////////////////////////
        #region Private Data Member Variables

        private Panel m_plotsPanel = new Panel();
        private PanelToolStrip m_lowerToolBar = new PanelToolStrip();
        private System.Windows.Forms.ToolStripComboBox m_comboSetVoltage = new ToolStripComboBox();
        private List<long> m_voltagesSortedAscending = new List<long>();
        private int m_defaultVoltageIndex = -1;
        private System.Windows.Forms.ToolStripButton m_btnZoom = new ToolStripButton();
        private System.Windows.Forms.ToolStripButton m_btnZoom2 = new ToolStripButton();
        private PropertyPlotRawData m_ioPlotProperties = new PropertyPlotRawData();
        private int[] m_recordingIDs = new int[] {};
        private List<int> m_selectedIDs = new List<int>();
        private Dictionary<int, RawDataMultiROI> m_dicMultiIOPlot = new Dictionary<int, RawDataMultiROI>();
        private long m_tic = 0;
        private long m_signalFactor = 0;
        private long m_xMin = 0;
        private long m_xSpan = 30000000;

        #endregion // Private Data Member Variables

        ////////////////////////////////////////////////////////////////////////////////
        // Constructor
        ////////////////////////////////////////////////////////////////////////////////
        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public RecordingsPlotWithSelection()
        {
            ChannelID = -1;
            Notify = true;

            MinDisplayHeight = 150;
            MaxDisplayHeight = 500;

            m_ioPlotProperties.PlotAxisXUnitFactor = 1e-6;
            m_ioPlotProperties.PlotAxisYUnitFactor = 1e-3;

            m_plotsPanel.Dock = DockStyle.None;
            m_plotsPanel.AutoSize = false;
            m_plotsPanel.AutoScroll = true;

            m_lowerToolBar.Dock = DockStyle.Bottom;
            m_lowerToolBar.AutoSize = true;
            m_lowerToolBar.BackColor = Control.DefaultBackColor;

            m_comboSetVoltage.AutoSize = false;
            m_comboSetVoltage.FlatStyle = FlatStyle.Popup;
            m_comboSetVoltage.DropDownStyle = ComboBoxStyle.DropDownList;
            m_comboSetVoltage.DropDownHeight = 200;
            m_comboSetVoltage.Visible = false;
            m_comboSetVoltage.Margin = new Padding(3);
            SetVoltageRanges(new List<long>() { 1, 2, 5, 10, 20, 50, 100, 200, 500, 1000, 2000, 5000, 10000, 20000, 50000, 100000 }, 6);
            m_comboSetVoltage.SelectedIndexChanged += new System.EventHandler(Event_SelectedVoltageChanged);

            m_btnZoom.Image = Properties.Resources.zoom;
            m_btnZoom.AutoSize = false;
            m_btnZoom.ToolTipText = "Zoom in on traces with different number of peaks";
            m_btnZoom.Click += new System.EventHandler(Event_ZoomToFit);

            m_btnZoom2.Image = Properties.Resources.zoomPan;
            m_btnZoom2.CheckOnClick = true;
            m_btnZoom2.AutoSize = false;
            m_btnZoom2.ToolTipText = "Change mouse mode between zoom in and ROI movements";
            m_btnZoom2.Click += new System.EventHandler(Event_ZoomMode);

            m_lowerToolBar.AddToolStrip(DockStyle.None, false);
            m_lowerToolBar.AddToolStripItem(PanelToolStrip.enIndex.Left, m_comboSetVoltage);
            m_lowerToolBar.AddToolStripItem(PanelToolStrip.enIndex.Left, m_btnZoom);
            m_lowerToolBar.AddToolStripItem(PanelToolStrip.enIndex.Left, m_btnZoom2);

            Controls.Add(m_plotsPanel);
            Controls.Add(m_lowerToolBar);
        }


        /// <summary>
        /// Set range voltages that the user can manually change
        /// </summary>
        /// <param name="voltages">The set each voltage scale the user is allowed to change each recording to</param>
        /// <param name="defaultIndex">The index into the list of the default voltage</param>        
        public void SetVoltageRanges(List<long> voltages, int defaultIndex)
        {
            m_voltagesSortedAscending = voltages;
            m_voltagesSortedAscending.Sort();
            m_defaultVoltageIndex = defaultIndex;
            m_comboSetVoltage.Items.Clear();
            foreach (long voltage in m_voltagesSortedAscending)
                m_comboSetVoltage.Items.Add("±" + voltage.ToString() + " mV");
            m_comboSetVoltage.SelectedIndex = m_defaultVoltageIndex;
            Event_SelectedVoltageChanged(this, new EventArgs());
        }

        
        /// <summary>
        /// Set time offset between tick numbers and time-of-day.
        /// Call to adjust display x-axis to appear correct real-world times.
        /// </summary>
        /// <param name="tick">Total tick number at the 12:00 am to 12:00 am time-of-day</param>
        public void SetTick(long tick)
        {
            m_tic = tick;
            foreach (RawDataMultiROI traces in m_dicMultiIOPlot.Values)
            {
                traces.SetTick(tick);
            }
        }

        /// <summary>
        /// Set factor to convert to channel signal units to ADC units.
        /// Required for plotting of analog input signals.
        /// </summary>
        /// <param name="conversionFactor">ADC = CSU * ConversionFactor</param>
        public void SetSignal(long conversionFactor)
        {
            m_signalFactor = conversionFactor;
            foreach (RawDataMultiROI traces in m_dicMultiIOPlot.Values)
            {
                traces.SetSignal(conversionFactor);
            }
        }

        #endregion // Constructor

        #region Public Methods

        /// <summary>
        /// Zoom so that all visible recordings are of equal length
        /// </summary>
        public void ZoomToFitXIdentical()
        {
            // find biggest x-dimension
            long maxLength = 0;
            bool allTracesEmpty = true;
            foreach (RawDataMultiROI traces in m_dicMultiIOPlot.Values)
            {
                if (traces.TraceChIDs.Count > 0)
                {
                    long traceLength = (long)(traces.GetTrace(traces.TraceChIDs[0]).DataCollection.XMax / m_ioPlotProperties.PlotAxisXUnitFactor);
                    if (traceLength > maxLength)
                    {
                        maxLength = traceLength;
                        allTracesEmpty = false;
                    }
                }
            }
            if (allTracesEmpty) return;

            // apply it to all recordings
            foreach (RawDataMultiROI traces in m_dicMultiIOPlot.Values)
            {
                traces.XMin = 0;
                traces.XSpan = maxLength;
            }
        }


        /// <summary>
        /// Zooms each traces in x minimally required to fit all data
        /// </summary>
        public void ZoomToFitXIndividual()
        {
            foreach (RawDataMultiROI traces in m_dicMultiIOPlot.Values)
            {
                traces.ZoomToFitX();
            }
        }


        /// <summary>
        /// Zooms each traces in y to equal extent required to fit all data
        /// </summary>
        public void ZoomToFitYIdentical()
        {
            // find biggest y-dimension
            double maxMini = double.MaxValue;
            double maxMax = double.MinValue;
            bool allTracesEmpty = true;
            foreach (RawDataMultiROI traces in m_dicMultiIOPlot.Values)
            {
                if (traces.TraceChIDs.Count > 0)
                {
                    double rawMini = traces.GetTrace(traces.TraceChIDs[0]).YMin;
                    double rawMaxi = traces.GetTrace(traces.TraceChIDs[0]).YMax;
                    if (rawMini < maxMini)
                    {
                        maxMini = rawMini;
                        allTracesEmpty = false;
                    }
                    if (rawMaxi > maxMax)
                    {
                        maxMax = rawMaxi;
                        allTracesEmpty = false;
                    }
                }
            }
            if (allTracesEmpty) return;

            // make reasonable margins
            maxMini -= 0.1 * Math.Abs(maxMini);
            maxMax += 0.1 * Math.Abs(maxMax);

            // apply it to all recordings
            foreach (RawDataMultiROI traces in m_dicMultiIOPlot.Values)
            {
                traces.YMin = maxMini / m_ioPlotProperties.PlotAxisYUnitFactor;
                traces.YSpan = (maxMax - maxMini) / m_ioPlotProperties.PlotAxisYUnitFactor;
            }
        }


        /// <summary>
        /// Zooms each traces in y minimally required to fit all data
        /// </summary>
        public void ZoomToFitYIndividual()
        {
            foreach (RawDataMultiROI traces in m_dicMultiIOPlot.Values)
            {
                traces.ZoomToFitY();
            }
        }


        /// <summary>
        /// Removes all recordings on display.
        /// Recordings get replaced with a lesser number of empty entities.
        /// </summary>
        public void Clear()
        {
            foreach (RawDataMultiROI ioplot in m_dicMultiIOPlot.Values)
            {
                ioplot.EvtCutOutsChanged -= new RawDataMultiROI.CutOutsChangedEventHandler(Event_RawDataMultiROICutOutsChanged);
                m_plotsPanel.Controls.Remove(ioplot);
            }
            m_recordingIDs = new int[] { };
            m_dicMultiIOPlot.Clear();
            m_selectedIDs.Clear();
            m_comboSetVoltage.Enabled = false;
        }


        /// <summary>
        /// Clears plot area, trace data, and ROI of all recordings
        /// </summary>
        public void ClearDisplays()
        {
            foreach (int recordingID in RecordingIDs)
            {
                ClearDisplay(recordingID);
            }
        }

        /// <summary>
        /// Clears plot area, trace data, and ROI of a particular recording
        /// </summary>
        /// <param name="recordingID">Recording ID</param>
        public void ClearDisplay(int recordingID)
        {
            if (m_dicMultiIOPlot.Keys.Contains(recordingID))
            {
                m_dicMultiIOPlot[recordingID].RemoveAll();
                m_dicMultiIOPlot[recordingID].AddTrace(recordingID, "Recording " + recordingID.ToString() + " channel " + ChannelID.ToString(), false, true, true);
            }
        }


        /// <summary>
        /// Clear all trace data from all recordings
        /// </summary>
        public void ClearData()
        {
            foreach (int recordingID in m_recordingIDs)
            {
                ClearData(recordingID);
            }
        }

        /// <summary>
        /// Clear trace data from a particular recording
        /// </summary>
        /// <param name="recordingID">Recording ID</param>
        public void ClearData(int recordingID)
        {
            if (m_dicMultiIOPlot.Keys.Contains(recordingID))
            {
                m_dicMultiIOPlot[recordingID].ClearData();
            }
        }


        /// <summary>
        /// Clears ROI of all recordings
        /// </summary>
        public void ClearROI()
        {
            foreach (int recordingID in m_recordingIDs)
            {
                ClearROI(recordingID);
            }
        }

        /// <summary>
        /// Clears ROI of particular recording
        /// </summary>
        /// <param name="recordingID">Recording ID</param>
        public void ClearROI(int recordingID)
        {
            if (m_dicMultiIOPlot.Keys.Contains(recordingID))
            {
                m_dicMultiIOPlot[recordingID].ClearCutOutMarkers();
            }
        }

        /// <summary>
        /// Load data into a recording. Erases what is currently in the recording
        /// </summary>
        /// <param name="recordingID">Recording ID</param>
        /// <param name="data">Array of data to load</param>
        public void LoadData(int recordingID, int[] data)
        {
            if (m_dicMultiIOPlot.Keys.Contains(recordingID))
            {
                ClearData(recordingID);
                NewRawDataSegment(recordingID, 0, data);
                m_dicMultiIOPlot[recordingID].Update();
            }
        }

        /// <summary>
        /// Load data into a recording. Erases what is currently in the recording
        /// </summary>
        /// <param name="recordingID">Recording ID</param>
        /// <param name="data">Array of data to load</param>
        public void LoadData(int recordingID, double[] data)
        {
            if (TracesVisible)
            {
                if (m_dicMultiIOPlot.Keys.Contains(recordingID))
                {
                    m_dicMultiIOPlot[recordingID].TraceVisible = false;
                    ClearData(recordingID);
                    NewRawDataSegment(recordingID, 0, data);
                    m_dicMultiIOPlot[recordingID].TraceVisible = true;
                    m_dicMultiIOPlot[recordingID].Update();
                }
            }
            else
            {
                if (m_dicMultiIOPlot.Keys.Contains(recordingID))
                {
                    m_dicMultiIOPlot[recordingID].TraceVisible = false;
                    ClearData(recordingID);
                    NewRawDataSegment(recordingID, 0, data);
                    m_dicMultiIOPlot[recordingID].Update();
                }
            }
        }

        /// <summary>
        /// Load data into a recording. Erases what is currently in the recording
        /// </summary>
        /// <param name="recordingID">Recording ID</param>
        /// <param name="data">Array of data to load</param>
        public void LoadData(int recordingID, long[] data)
        {
            if (TracesVisible)
            {
                if (m_dicMultiIOPlot.Keys.Contains(recordingID))
                {
                    m_dicMultiIOPlot[recordingID].TraceVisible = false;
                    ClearData(recordingID);
                    NewRawDataSegment(recordingID, 0, data);
                    m_dicMultiIOPlot[recordingID].TraceVisible = true;
                    m_dicMultiIOPlot[recordingID].Update();
                }
            }
            else
            {
                if (m_dicMultiIOPlot.Keys.Contains(recordingID))
                {
                    m_dicMultiIOPlot[recordingID].TraceVisible = false;
                    ClearData(recordingID);
                    NewRawDataSegment(recordingID, 0, data);
                    m_dicMultiIOPlot[recordingID].Update();
                }
            }
        }


        /// <summary>
        /// Load ROI information into a recording. Erases what is currently in the recording
        /// </summary>
        /// <param name="recordingID">Recording ID</param>
        /// <param name="roi">ROI information</param>
        public void LoadROI(int recordingID, List<CutOut> roi)
        {
            if (m_dicMultiIOPlot.Keys.Contains(recordingID))
            {
                m_dicMultiIOPlot[recordingID].ClearCutOutMarkers();
                m_dicMultiIOPlot[recordingID].AddCutOutMarkers(roi.ToArray());
            }
        }



        /// <summary>
        /// Add new data to a recording
        /// </summary>
        /// <param name="recordingID">Recording ID</param>
        /// <param name="timeStamp">Tick number of signal[0]</param>
        /// <param name="data">Array of data to add</param>
        public void NewRawDataSegment(int recordingID, long timeStamp, int[] data)
        {
            if (m_dicMultiIOPlot.Keys.Contains(recordingID))
            {
                m_dicMultiIOPlot[recordingID].NewRawDataSegment(recordingID, timeStamp, data);
            }
        }

        /// <summary>
        /// Add new data to a recording
        /// </summary>
        /// <param name="recordingID">Recording ID</param>
        /// <param name="timeStamp">Tick number of signal[0]</param>
        /// <param name="data">Array of data to add</param>
        public void NewRawDataSegment(int recordingID, long timeStamp, double[] data)
        {
            if (m_dicMultiIOPlot.Keys.Contains(recordingID))
            {
                m_dicMultiIOPlot[recordingID].NewRawDataSegment(recordingID, timeStamp, data);
            }
        }

        /// <summary>
        /// Add new data to a recording
        /// </summary>
        /// <param name="recordingID">Recording ID</param>
        /// <param name="timeStamp">Tick number of signal[0]</param>
        /// <param name="data">Array of data to add</param>
        public void NewRawDataSegment(int recordingID, long timeStamp, long[] data)
        {
            if (m_dicMultiIOPlot.Keys.Contains(recordingID))
            {
                m_dicMultiIOPlot[recordingID].NewRawDataSegment(recordingID, timeStamp, data);
            }
        }



        /// <summary>
        /// Set selected state of a group of recordings
        /// </summary>
        /// <param name="recordingIDs">Array of Recording IDs</param>
        /// <param name="selected">Selected state to set to</param>
        public void SetSelected(int[] recordingIDs, bool selected)
        {
            foreach (int recordingID in recordingIDs)
            {
                SetSelected(recordingID, selected);
            }
        }


        /// <summary>
        /// Set selected state of a recordings
        /// </summary>
        /// <param name="recordingID">Recording ID</param>
        /// <param name="selected">Selected state to set to</param>
        public void SetSelected(int recordingID, bool selected)
        {
            if (m_dicMultiIOPlot.ContainsKey(recordingID))
            {
                m_dicMultiIOPlot[recordingID].IsSelected = selected;
            }
            if (!m_selectedIDs.Contains(recordingID) && selected)
            {
                m_selectedIDs.Add(recordingID);
                m_selectedIDs.Sort();
            }
            else if (m_selectedIDs.Contains(recordingID) && !selected)
            {
                m_selectedIDs.Remove(recordingID);
            }
        }

        /// <summary>
        /// Finds recordings with selected state on
        /// </summary>
        /// <returns>Array of Recording IDs that are selected</returns>
        public int[] GetSelectedRecordingIDs()
        {
            return m_selectedIDs.ToArray();
        }

        /// <summary>
        /// Enables or disables a recording. Disabled recordings cannot change selection state
        /// </summary>
        /// <param name="recordingID">Recording ID</param>
        /// <param name="enable">True to Enabled, False to Disabled</param>
        public void EnableRecording(int recordingID, bool enable)
        {
            if (m_dicMultiIOPlot.ContainsKey(recordingID))
            {
                m_dicMultiIOPlot[recordingID].Enabled = enable;
            }
        }

        /// <summary>
        /// Enables or disables a group of recordings. Disabled recordings cannot change selection state
        /// </summary>
        /// <param name="recordingIDs">Recording ID</param>
        /// <param name="enable">True to Enabled, False to Disabled</param>
        public void EnableRecordings(int[] recordingIDs, bool enable)
        {
            foreach (int recordingID in recordingIDs)
            {
                EnableRecording(recordingID, enable);
            }
        }

        #endregion // Public Methods

        ////////////////////////////////////////////////////////////////////////////////
        // Private Methods
        ////////////////////////////////////////////////////////////////////////////////
        #region Private Methods

        /// <summary>
        /// Adds new blank panels. 
        /// Call before adding blank traces as traces require a size as a parameter.
        /// </summary>
        /// <param name="recordingIDs">IDs of the recordings to display</param>
        private void SetRecordingPlots(int[] recordingIDs)
        {
            foreach (RawDataMultiROI ioplot in m_dicMultiIOPlot.Values)
            {
                ioplot.EvtCutOutsChanged -= new RawDataMultiROI.CutOutsChangedEventHandler(Event_RawDataMultiROICutOutsChanged);
                ioplot.EvtSelectedStateChanged -= new RawDataMultiROI.SelectedStateChangedEventHandler(Event_RawDataMultiROISelectedStateChanged);
                m_plotsPanel.Controls.Remove(ioplot);
                ioplot.Dispose();
            }
            m_dicMultiIOPlot.Clear();
            m_selectedIDs.Clear();

            foreach (int recordingID in recordingIDs)
            {
                RawDataMultiROI traces = new RawDataMultiROI(m_ioPlotProperties);
                traces.ID = recordingID;
                traces.Dock = DockStyle.None;
                traces.DownSampleRate = 2000;
                traces.SetTick(m_tic);
                traces.SetSignal(m_signalFactor);
                traces.XMin = m_xMin;
                traces.XSpan = m_xSpan;

                traces.AddTrace(recordingID, "Recording " + recordingID.ToString() + " channel " + ChannelID.ToString(), Color.Black, false, true, true);
                traces.CheckBoxAnalyzeText = "Rec " + recordingID.ToString("d2");
                traces.CheckBoxAnalyzeVisible = true;

                traces.EvtCutOutsChanged += new RawDataMultiROI.CutOutsChangedEventHandler(Event_RawDataMultiROICutOutsChanged);
                traces.EvtSelectedStateChanged += new RawDataMultiROI.SelectedStateChangedEventHandler(Event_RawDataMultiROISelectedStateChanged);
                m_dicMultiIOPlot.Add(recordingID, traces);

                m_plotsPanel.Controls.Add(traces);
            }

            if (recordingIDs.Length > 0)
            {
                if (m_comboSetVoltage.Items.Count > 0) m_comboSetVoltage.Enabled = true;
            }
            else m_comboSetVoltage.Enabled = false;

            Event_SelectedVoltageChanged(this, new EventArgs());
        }


        /// <summary>
        /// Propagate cut out change events
        /// </summary>
        /// <param name="sender">Object that generated the event</param>
        /// <param name="e">Event Arguments</param>
        private void Event_RawDataMultiROICutOutsChanged(object sender, RawDataMultiROI.CutOutsChangedEventArgs e)
        {
            if (Notify && EvtCutOutsChanged != null)
                EvtCutOutsChanged(this, e);
        }

        /// <summary>
        /// Sets selected status of the corresponding recording object. Propagates event
        /// </summary>
        /// <param name="sender">Object that generated the event</param>
        /// <param name="e">Event Arguments</param>
        private void Event_RawDataMultiROISelectedStateChanged(object sender, RawDataMultiROI.SelectedStateChangedEventArgs e)
        {
            if (m_selectedIDs.Contains(e.ID) && !e.Selected)
                m_selectedIDs.Remove(e.ID);
            if (!m_selectedIDs.Contains(e.ID) && e.Selected)
            {
                m_selectedIDs.Add(e.ID);
                m_selectedIDs.Sort();
            }

            if (Notify && EvtRecordingSelectionChanged != null)
                EvtRecordingSelectionChanged(this, new RecordingSelectionChangedEventArgs(e.ID, e.Selected));
        }


        /// <summary>
        /// Adjust sizes of the IOPlots to fit within the overall size
        /// </summary>
        private void AdjustPanelSizes()
        {
            if (m_recordingIDs.Length < 1) return;

            // resize subpanel to leave some space for the toolbar at the bottom
            m_plotsPanel.Height = Height - m_lowerToolBar.Height;
            m_plotsPanel.Width = Width;

            // resize each display evenly to fit the parent panel;
            // also, sanity check sizes so they don't become to small or too big.
            // This might lead to the need for a scroll bar.
            m_plotsPanel.Location = new System.Drawing.Point(0, 0);
            int height = m_plotsPanel.Height / m_recordingIDs.Length;
            // sanity check vertical size
            if (height < MinDisplayHeight) height = MinDisplayHeight;
            else if (height > MaxDisplayHeight) height = MaxDisplayHeight;
            // subtract scrollbar width if vertical scrollbar is presnet
            int width = m_plotsPanel.Width;
            if (m_recordingIDs.Length * height > m_plotsPanel.Height)
                width -= System.Windows.Forms.SystemInformation.VerticalScrollBarWidth;
            // adjust sizes of stacked graphs
            for (int i = 0; i < m_recordingIDs.Length; i++)
            {
                m_dicMultiIOPlot[m_recordingIDs[i]].Width = width;
                m_dicMultiIOPlot[m_recordingIDs[i]].Height = height;
                m_dicMultiIOPlot[m_recordingIDs[i]].Location = new System.Drawing.Point(
                    0, (i * height) - m_plotsPanel.VerticalScroll.Value);
            }

            Refresh();
        }


        /// <summary>
        /// Handle resize of the whole object. Forward it to panels as well
        /// </summary>
        /// <param name="e">Event Arguments</param>
        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            AdjustPanelSizes();
        }


        /// <summary>
        /// Handle when voltage combo box has changed.
        /// The user has changed the voltage range display of all recordings
        /// </summary>
        /// <param name="sender">Object that generated the event</param>
        /// <param name="e">Event Arguments</param>
        private void Event_SelectedVoltageChanged(object sender, EventArgs e)
        {
            if (m_comboSetVoltage.SelectedIndex == -1) return;

            if (m_comboSetVoltage.SelectedIndex >= 0 && m_comboSetVoltage.SelectedIndex < m_voltagesSortedAscending.Count)
            {
                foreach (RawDataMultiROI traces in m_dicMultiIOPlot.Values)
                {
                    long voltage = CaldaNor.Convert.Voltage(m_comboSetVoltage.SelectedItem.ToString(), -9);
                    traces.YMin = -voltage / 2;
                    traces.YSpan = voltage;
                }
            }
        }


        /// <summary>
        /// Handle button to zoom to fit.
        /// Fit each trace x- and y-dimension between 0 and max.
        /// Some may have empty space at the end; difference of x between all of them remains.
        /// </summary>
        /// <param name="sender">Object that generated the event</param>
        /// <param name="e">Event Arguments</param>
        private void Event_ZoomToFit(object sender, EventArgs e)
        {
            ZoomToFitXIdentical();
            ZoomToFitYIdentical();
        }


        /// <summary>
        /// Handle button to switch mouse modes between zoom boxing and ROI setting/dragging
        /// </summary>
        /// <param name="sender">Object that generated the event</param>
        /// <param name="e">Event Arguments</param>
        private void Event_ZoomMode(object sender, EventArgs e)
        {
            foreach (RawDataMultiROI traces in m_dicMultiIOPlot.Values)
            {
                if (((ToolStripButton)sender).Checked) traces.MouseMode = RawDataMultiROI.enMouseMode.ZoomBox;
                else traces.MouseMode = RawDataMultiROI.enMouseMode.SetROI;
            }
        }

        #endregion // Private Methods
    }
}
