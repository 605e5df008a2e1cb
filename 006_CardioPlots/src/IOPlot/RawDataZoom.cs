/*
 * Draws a down-sampled plot of one channel at a time, with combo boxes that set the X and Y ranges
 * from property lists, a reset button and a toggle for the Iocomp toolbar. InitChannel must run
 * first, because it adds the trace and sets both the current and the requested channel IDs that
 * DataSync relies on. SwitchChannel only records the requested ID and name. The switch takes
 * effect at the next DataSync, which moves the existing trace and marker entries to the new key
 * before adding a time-stamped annotation and redrawing.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace CardioPlots.IOPlot
{
    public class RawDataZoom : RawData
    {
        private int m_baseChannel;
        private string m_name;
        private int m_currChannel;
        private ToolStripComboBox cbxY;
        private ToolStripComboBox cbxX;
        private ToolStripButton btResetXY;
        private ToolStripButton bnShowControlPanel;


        public RawDataZoom(PropertyPlotRawData propPlotRawData)
            : base(propPlotRawData)
        {
            AddControls();
        }

        private void AddControls()
        {
            bool downsample = true;
            int downsampRate = 5000;

            // Down-sampling is always on here, so DownSampleRate is always set to 5000.
            DownSampling = downsample;
            if (downsample)
                DownSampleRate = downsampRate;

            int m_stripRHS = AddToolStrip();
            cbxY = new ToolStripComboBox();
            cbxY.ToolTipText = Localization.YRange;
            foreach (string m in property.YRanges)
            {
                cbxY.Items.Add(m);
            }
            // If property.YSelection is not among the listed ranges, FindStringExact returns -1
            // and the box starts with no selection; the handler is attached afterwards, so this
            // initial choice does not change YRange.
            cbxY.SelectedIndex = cbxY.FindStringExact(property.YSelection);
            cbxY.SelectedIndexChanged += CbxY_SelectedIndexChanged;
            AddToolStripItem(m_stripRHS, cbxY, defaultComboboxSize);

            cbxX = new ToolStripComboBox();
            cbxX.ToolTipText = Localization.XRange;
            foreach (string m in property.XRanges)
            {
                cbxX.Items.Add(m);
            }
            cbxX.SelectedIndex = cbxX.FindStringExact(property.XSelection);
            cbxX.SelectedIndexChanged += CbxX_SelectedIndexChanged;
            AddToolStripItem(m_stripRHS, cbxX, defaultComboboxSize);

            btResetXY = new ToolStripButton();
            btResetXY.ToolTipText = Localization.ResetXYRange;
            btResetXY.Image = CardioPlots.Properties.Resources.Gimp_enabled_icon;
            btResetXY.Click += ResetXYAxis;
            AddToolStripItem(m_stripRHS, btResetXY);

            bnShowControlPanel = new ToolStripButton();
            bnShowControlPanel.ToolTipText = Localization.ControlPanel;
            bnShowControlPanel.Image = CardioPlots.Properties.Resources.Magnifier_icon_16;
            bnShowControlPanel.Click += bnShowControlPanel_Click;
            AddToolStripItem(m_stripRHS, bnShowControlPanel);
        }

        private void CbxX_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The selected item's text is passed unchanged to XRange, so the strings in
            // property.XRanges must be in the form that setter expects.
            XRange = ((ToolStripComboBox)sender).SelectedItem.ToString();
        }

        private void CbxY_SelectedIndexChanged(object sender, EventArgs e)
        {
            YRange = ((ToolStripComboBox)sender).SelectedItem.ToString();
        }

        private void ResetXYAxis(object sender, EventArgs e)
        {
            ResetXYAxis();
        }

        private void bnShowControlPanel_Click(object sender, EventArgs e)
        {
            // Same toggle as the detection plot: the button's CheckState picks the next state and
            // the Iocomp toolbar visibility follows it.
            if (bnShowControlPanel.CheckState == CheckState.Unchecked)
            {
                bnShowControlPanel.CheckState = CheckState.Checked;
                IocompToolStripVisible = true;
            }
            else
            {
                bnShowControlPanel.CheckState = CheckState.Unchecked;
                IocompToolStripVisible = false;
            }
        }


        /// <summary>
        /// Only records the new channel; the trace keeps its old key until the next DataSync moves
        /// it.
        /// </summary>
        public void SwitchChannel(int chID, string name)
        {
            m_baseChannel = chID;
            m_name = name;
        }

        public void InitChannel(int chID, string name)
        {
            int indexID = chID;
            string legend = name;
            Color traceColor = PropertyGUI.GetTraceColor(0);
            bool integerYLabels = false;
            bool showStatistics = true;
            bool exportToXls = false;

            AddTrace(indexID, legend, traceColor, integerYLabels, showStatistics, exportToXls);

            GetTrace(indexID).Trace.Visible = true;
            GetTrace(indexID).RingBufferCount = 150000;
            GetTrace(indexID).Markers.Visible = false;
            m_currChannel = indexID;
            m_baseChannel = chID;
            m_name = name;
        }

        public void DataSync(long timeStamp)
        {
            // Moves the same trace and marker objects to the new channel ID rather than creating
            // new ones, so the switch does not add a second trace; m_currChannel is updated last
            // so the move runs once per switch.
            if (m_currChannel != m_baseChannel)
            {
                var trace = traces[m_currChannel];
                bool ret = traces.Remove(m_currChannel);
                traces.Add(m_baseChannel, trace);
                var marker = markers[m_currChannel];
                markers.Remove(m_currChannel);
                markers.Add(m_baseChannel, marker);
                m_currChannel = m_baseChannel;
            }

            lock (update)
            {
                // Scales the time stamp into X-axis units with PlotAxisXUnitFactor and labels the
                // annotation with the localized prefix followed by the channel name saved by
                // InitChannel or SwitchChannel.
                AddChAnnotation(timeStamp * property.PlotAxisXUnitFactor, Localization.NoParticipant + m_name);
                Invalidate();
            }
        }
    }
}
