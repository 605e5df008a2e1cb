/*
 * Builds a single-trace raw-data plot whose X window can be centred on a detection time stamp,
 * with a toolbar for changing that window's span. The constructor calls AddControls, which sets up
 * trace 0, turns on the X cursor in seconds and adds a span spinner and a toggle button for the
 * Iocomp toolbar. SetDetectionTimeStamp moves the cursor and window to a given time using the span
 * stored in property.XSpan. Changing the spinner writes a new span into property.XSpan and then
 * tells EvtControl subscribers which trace it applies to.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace CardioPlots.IOPlot
{
    public class RawDataWithDetection : RawData
    {
        public delegate void ControlEventHandler(object sender, ControlEventArgs e);

        public event ControlEventHandler EvtControl;
        /// <summary>
        /// Commands carried by ControlEventArgs; XSpan is the only one, raised when the span
        /// spinner changes.
        /// </summary>
        public enum enCommand
        {
            XSpan,
        }

        public class ControlEventArgs : EventArgs
        {
            public enCommand Command { get; private set; }
            public int ID { get; private set; }
            public ControlEventArgs(enCommand command, int id)
            {
                Command = command;
                ID = id;
            }
        }

        private ToolStripNumericUpDownUnit nudXTimeSpan;
        private ToolStripButton bnDetectionCursor;

        public RawDataWithDetection(PropertyPlotRawData propPlotRawData)
            : base(propPlotRawData)
        {
            AddControls();
        }

        private void AddControls()
        {
            // Trace ID 0 is the only trace this plot adds, and NudXTimeSpan_ValueChanged reports
            // it back as the single key in traces.
            int indexID = 0;
            string legend = "";
            Color traceColor = PropertyGUI.GetTraceColor(0);
            bool integerYLabels = false;
            bool showStatistics = true;
            bool exportToXls = true;

            bool downsample = false;

            DownSampling = downsample;
            AddTrace(indexID, legend, traceColor, integerYLabels, showStatistics, exportToXls);

            GetTrace(indexID).Trace.Visible = true;
            GetTrace(indexID).RingBufferCount = 150000;
            GetTrace(indexID).Markers.Visible = false;
            
            /*BRANELOR cursor*/
            BRANELORCursorEnabled = Enabled;
            BRANELORCursorX.Visible = true;
            BRANELORCursorX.UnitTypeX = Iocomp.Types.PlotUnitType.Seconds;
            BRANELORCursorX.UnitTypeWidth = Iocomp.Types.PlotUnitType.Seconds;
            CursorXValue = 0;


            int m_stripRHS = AddToolStrip();

            nudXTimeSpan = new ToolStripNumericUpDownUnit();
            nudXTimeSpan.NumericUpDownUnit.ReadOnly = true;
            nudXTimeSpan.AutoSize = false;
            nudXTimeSpan.Size = new System.Drawing.Size(70, 18);
            nudXTimeSpan.ToolTipText = Localization.XTimeSpan_ms;
            nudXTimeSpan.NumericUpDownUnit.Unit = "(s)";
            nudXTimeSpan.NumericUpDownUnit.BorderStyle = BorderStyle.None;
            nudXTimeSpan.NumericUpDownUnit.Maximum = 200;
            // Converts the stored span to the spinner's seconds with truncation, e.g. XSpan 10500
            // shows 10; the handler is attached only after this, so the initial value raises no
            // event.
            nudXTimeSpan.NumericUpDownUnit.Value = (long)(property.XSpan * .001);
            nudXTimeSpan.NumericUpDownUnit.ValueChanged += NudXTimeSpan_ValueChanged;
            AddToolStripItem(m_stripRHS, nudXTimeSpan);

            bnDetectionCursor = new ToolStripButton();
            bnDetectionCursor.ToolTipText = Localization.DetectionCursor;
            bnDetectionCursor.Image = CardioPlots.Properties.Resources.Magnifier_icon_16;
            bnDetectionCursor.Click += bnDetectionCursor_Click;
            AddToolStripItem(m_stripRHS, bnDetectionCursor);
        }

        public void SetDetectionTimeStamp(long timeStamp)
        {
            CursorXValue = timeStamp;
            // Centres the window on the time stamp, e.g. timeStamp 50000 and XSpan 10000 give XMin
            // 45000, so the window runs 45000 to 55000 with the cursor in the middle.
            XMin = timeStamp - property.XSpan / 2;
            XSpan = property.XSpan;
        }


        private void NudXTimeSpan_ValueChanged(object sender, EventArgs e)
        {
            // Scales the spinner value back up by 1000, the inverse of the factor used in
            // AddControls, e.g. 12 becomes 12000.
            property.XSpan = (long)nudXTimeSpan.NumericUpDownUnit.Value * 1000;

            int[] ids;
            ControlEventHandler RawTimeSpanChangedEvent = EvtControl;
            // With no subscriber the new span is still stored in property.XSpan, so the next
            // SetDetectionTimeStamp uses it, but no event is raised.
            if (RawTimeSpanChangedEvent == null)
                return;
            // The event only carries one trace ID, so it is raised just when exactly one trace
            // exists and ids[0] is that trace's key.
            if (traces.Keys.Count == 1)
            {
                ids = new int[traces.Count];
                traces.Keys.CopyTo(ids, 0);
                EvtControl(this, new ControlEventArgs(enCommand.XSpan, ids[0]));
            }
            
        }
        private void bnDetectionCursor_Click(object sender, EventArgs e)
        {
            // The button's own CheckState decides the next state, and the Iocomp toolbar
            // visibility always follows it.
            if (bnDetectionCursor.CheckState == CheckState.Unchecked)
            {
                bnDetectionCursor.CheckState = CheckState.Checked;
                IocompToolStripVisible = true;
            }
            else
            {
                bnDetectionCursor.CheckState = CheckState.Unchecked;
                IocompToolStripVisible = false;
            }
        }
    }
}
