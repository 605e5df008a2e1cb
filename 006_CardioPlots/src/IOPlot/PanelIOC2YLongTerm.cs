/*
 * Adds a bottom toolbar to a plot panel with two Y axes: buttons for a zoom box and its undo, a
 * tracking toggle for each Y axis, numeric fields that reshape each Y axis range, and a switch for
 * the plot's own toolstrip. Initialize builds every item once from the constructor and wires the
 * click and value handlers. The zoom-box and restore handlers share the saved X and primary Y
 * ranges, so restore only acts after a zoom-box click has stored them. The two tracking handlers
 * read each other's check state to pick a tracking style, and a checked tracking button disables
 * that axis's numeric fields.
 */
namespace CardioPlots.IOPlot
{
    using Iocomp.Types;
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    public class PanelIOC2YLongTerm : PanelIOC2Y
    {
        private ToolStripButton btnZoomNormal;
        private ToolStripButton btnZoomZoomBox;
        private ToolStripButton btnZoomZoomRestore;
        private ToolStripSeparator tssAxisZoom;
        private ToolStripButton btnTracking;
        private ToolStripButton btnTrackingY2;
        private ToolStripNumericUpDownUnit nupdAxisYMult;
        private ToolStripNumericUpDownUnit nupdAxisYMove;
        private ToolStripNumericUpDownUnit nupdAxisY2Mult;
        private ToolStripNumericUpDownUnit nupdAxisY2Move;
        private ToolStripSeparator tssTracking;
        private ToolStripButton btnToolbar;
        /// <summary>
        /// Serves both as the step of every numeric field and as the smallest axis span the value
        /// handlers accept; with 100, any entry that would leave a span under 100 is rejected.
        /// </summary>
        private decimal nupdIncrement = 100M;
        /// <summary>
        /// These four hold the X axis min and span and the primary Y axis min and span, captured
        /// when a zoom-box session starts; btnZoomZoomRestore_Click writes them back.
        /// </summary>
        private double savedZ2Min;
        private double savedZ2Span;
        private double savedZMin;
        private double savedZSpan;
        /// <summary>
        /// Last value of the second Y axis field that produced an accepted span; a rejected entry
        /// snaps the field back to it. Starts at 0, matching that field's initial value.
        /// </summary>
        private decimal savedZY2Offset;

        public event ControlEventHandler EvtControl;

        /// <summary>
        /// Builds the base panel from the raw plot data, then adds the bottom toolbar.
        /// </summary>
        public PanelIOC2YLongTerm(PropertyPlotRawData propPlotRawData) : base(propPlotRawData)
        {
            this.Initialize();
        }

        /// <summary>
        /// Toggles tracking for the second Y axis and keeps its style in step with the primary
        /// axis's tracking button.
        /// </summary>
        private void btnTrackingY2_Click(object sender, EventArgs e)
        {
            // The check state is flipped by hand, so the branches below act on the new state.
            this.btnTrackingY2.Checked = !this.btnTrackingY2.Checked;
            if (this.btnTrackingY2.Checked)
            {
                this.plot.YAxes[this.yAxis2ID].Tracking.Enabled = true;
                this.nupdAxisY2Mult.Enabled = false;
                this.nupdAxisY2Move.Enabled = false;
                // ExpandCollapse is chosen when the primary Y axis also tracks, ScrollSmooth when
                // only this axis tracks.
                if (this.btnTracking.Checked)
                {
                    this.plot.YAxes[this.yAxis2ID].Tracking.Style = PlotTrackingStyle.ExpandCollapse;
                }
                else
                {
                    this.plot.YAxes[this.yAxis2ID].Tracking.Style = PlotTrackingStyle.ScrollSmooth;
                }
            }
            else
            {
                this.nupdAxisY2Mult.Enabled = true;
                this.nupdAxisY2Move.Enabled = true;
                // If the primary Y axis still tracks, tracking stays enabled here with only the
                // style dropped to Expand; otherwise tracking is switched off.
                if (this.btnTracking.Checked)
                {
                    this.plot.YAxes[this.yAxis2ID].Tracking.Style = PlotTrackingStyle.Expand;
                }
                else
                {
                    this.plot.YAxes[this.yAxis2ID].Tracking.Enabled = false;
                }
            }
        }

        private void btnZoomNormal_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Only a click while unchecked acts: it marks a zoom session open, captures the ranges to
        /// restore, then starts the zoom-box action through the plot's toolbar adapter. Clicks
        /// while already checked do nothing.
        /// </summary>
        private void btnZoomZoomBox_Click(object sender, EventArgs e)
        {
            if (!this.btnZoomZoomBox.Checked)
            {
                this.btnZoomZoomBox.Checked = true;
                // Captured before DoButtonClickZoomBox, so the saved ranges are the ones shown
                // before any zoom.
                this.savedZMin = this.plot.XAxes[this.xAxisID].Min;
                this.savedZSpan = this.plot.XAxes[this.xAxisID].Span;
                this.savedZ2Min = this.plot.YAxes[this.yAxisID].Min;
                this.savedZ2Span = this.plot.YAxes[this.yAxisID].Span;
                this.plot.ToolBarAdapter.DoButtonClickZoomBox();
            }
        }

        /// <summary>
        /// Acts only while a zoom session is open: unchecks the zoom button, writes back the X and
        /// primary Y ranges captured at its start, and calls the adapter's zoom-box action again.
        /// With no session open the saved fields are not written back.
        /// </summary>
        private void btnZoomZoomRestore_Click(object sender, EventArgs e)
        {
            if (this.btnZoomZoomBox.Checked)
            {
                this.btnZoomZoomBox.Checked = false;
                this.plot.XAxes[this.xAxisID].Min = this.savedZMin;
                this.plot.XAxes[this.xAxisID].Span = this.savedZSpan;
                this.plot.YAxes[this.yAxisID].Min = this.savedZ2Min;
                this.plot.YAxes[this.yAxisID].Span = this.savedZ2Span;
                this.plot.ToolBarAdapter.DoButtonClickZoomBox();
            }
        }

        /// <summary>
        /// Toggles its own check state and shows or hides the plot's own toolstrip to match; an
        /// Indeterminate state counts as on and turns off.
        /// </summary>
        private void btnToolbar_Click(object sender, EventArgs e)
        {
            if (this.btnToolbar.CheckState != CheckState.Unchecked)
            {
                this.btnToolbar.CheckState = CheckState.Unchecked;
            }
            else
            {
                this.btnToolbar.CheckState = CheckState.Checked;
            }
            this.IocompToolStripVisible = this.btnToolbar.CheckState == CheckState.Checked;
        }

        /// <summary>
        /// Primary Y axis counterpart of btnTrackingY2_Click: checking enables tracking and
        /// disables the axis fields, with ExpandCollapse if the second axis also tracks and
        /// ScrollSmooth otherwise.
        /// </summary>
        private void btnTrackingY_Click(object sender, EventArgs e)
        {
            this.btnTracking.Checked = !this.btnTracking.Checked;
            if (this.btnTracking.Checked)
            {
                this.plot.YAxes[this.yAxisID].Tracking.Enabled = true;
                this.nupdAxisYMult.Enabled = false;
                this.nupdAxisYMove.Enabled = false;
                if (this.btnTrackingY2.Checked)
                {
                    this.plot.YAxes[this.yAxisID].Tracking.Style = PlotTrackingStyle.ExpandCollapse;
                }
                else
                {
                    this.plot.YAxes[this.yAxisID].Tracking.Style = PlotTrackingStyle.ScrollSmooth;
                }
            }
            else
            {
                this.nupdAxisYMult.Enabled = true;
                this.nupdAxisYMove.Enabled = true;
                // Unchecking while the second axis still tracks leaves tracking on with
                // ScrollSmooth; with neither tracking it is turned off.
                if (this.btnTrackingY2.Checked)
                {
                    this.plot.YAxes[this.yAxisID].Tracking.Style = PlotTrackingStyle.ScrollSmooth;
                }
                else
                {
                    this.plot.YAxes[this.yAxisID].Tracking.Enabled = false;
                }
            }
        }

        /// <summary>
        /// Creates one bottom toolstrip and fills it with the zoom buttons, the primary Y tracking
        /// button and fields, the second Y tracking button and fields, and the toolbar switch, with
        /// separators between groups.
        /// </summary>
        private void Initialize()
        {
            // The returned index is passed to every AddToolStripItem call so all items land on
            // this one strip.
            int index = this.AddToolStrip(DockStyle.Bottom, false);
            this.btnZoomNormal = new ToolStripButton();
            this.btnZoomNormal.ToolTipText = o.aig(0x8a68);
            this.btnZoomNormal.Image = CardioPlots.Properties.Resources.aml;
            this.btnZoomNormal.Click += new EventHandler(this.btnZoomNormal_Click);
            this.AddToolStripItem(index, this.btnZoomNormal);
            this.btnZoomZoomBox = new ToolStripButton();
            this.btnZoomZoomBox.ToolTipText = o.aig(0x8a53);
            this.btnZoomZoomBox.Image = CardioPlots.Properties.Resources.amq;
            this.btnZoomZoomBox.Click += new EventHandler(this.btnZoomZoomBox_Click);
            this.AddToolStripItem(index, this.btnZoomZoomBox);
            this.btnZoomZoomRestore = new ToolStripButton();
            this.btnZoomZoomRestore.ToolTipText = o.aig(0x8a44);
            this.btnZoomZoomRestore.Image = CardioPlots.Properties.Resources.anm;
            this.btnZoomZoomRestore.Click += new EventHandler(this.btnZoomZoomRestore_Click);
            this.AddToolStripItem(index, this.btnZoomZoomRestore);
            this.tssAxisZoom = new ToolStripSeparator();
            this.AddToolStripItem(index, this.tssAxisZoom);
            this.btnTracking = new ToolStripButton();
            this.btnTracking.ToolTipText = o.aig(0x8a3e);
            this.btnTracking.Image = CardioPlots.Properties.Resources.anu;
            this.btnTracking.Click += new EventHandler(this.btnTrackingY_Click);
            this.AddToolStripItem(index, this.btnTracking);
            this.nupdAxisYMult = new ToolStripNumericUpDownUnit();
            this.nupdAxisYMult.NumericUpDownUnit.ReadOnly = false;
            this.nupdAxisYMult.AutoSize = false;
            // Fixed 70 by 18 pixel box; AutoSize is off so this size holds.
            this.nupdAxisYMult.Size = new Size(70, 0x12);
            this.nupdAxisYMult.ToolTipText = o.aig(0x8a2c);
            this.nupdAxisYMult.NumericUpDownUnit.Unit = o.aig(0x8a1b);
            this.nupdAxisYMult.NumericUpDownUnit.BorderStyle = BorderStyle.None;
            // Allowed range is plus or minus 100000 in the field's units, stepped by
            // nupdIncrement.
            this.nupdAxisYMult.NumericUpDownUnit.Maximum = 100000M;
            this.nupdAxisYMult.NumericUpDownUnit.Minimum = -100000M;
            // The start value is set before ValueChanged is subscribed, so it does not reshape the
            // axis while the toolbar is built.
            this.nupdAxisYMult.NumericUpDownUnit.Value = -1000M;
            this.nupdAxisYMult.NumericUpDownUnit.Increment = this.nupdIncrement;
            // Subscribed on the inner NumericUpDownUnit, so the handler receives that control as
            // sender and casts it.
            this.nupdAxisYMult.NumericUpDownUnit.ValueChanged += new EventHandler(this.nupdAxisYMult_ValueChanged);
            this.AddToolStripItem(index, this.nupdAxisYMult);
            this.nupdAxisYMove = new ToolStripNumericUpDownUnit();
            this.nupdAxisYMove.NumericUpDownUnit.ReadOnly = false;
            this.nupdAxisYMove.AutoSize = false;
            this.nupdAxisYMove.Size = new Size(70, 0x12);
            this.nupdAxisYMove.ToolTipText = o.aig(0x8a16);
            this.nupdAxisYMove.NumericUpDownUnit.Unit = o.aig(0x8afd);
            this.nupdAxisYMove.NumericUpDownUnit.BorderStyle = BorderStyle.None;
            this.nupdAxisYMove.NumericUpDownUnit.Maximum = 100000M;
            this.nupdAxisYMove.NumericUpDownUnit.Minimum = -100000M;
            this.nupdAxisYMove.NumericUpDownUnit.Value = -1000M;
            this.nupdAxisYMove.NumericUpDownUnit.Increment = this.nupdIncrement;
            this.nupdAxisYMove.NumericUpDownUnit.ValueChanged += new EventHandler(this.nupdAxisYMult_ValueChanged);
            this.AddToolStripItem(index, this.nupdAxisYMove);
            this.btnTrackingY2 = new ToolStripButton();
            this.btnTrackingY2.ToolTipText = o.aig(0x8af8);
            this.btnTrackingY2.Image = CardioPlots.Properties.Resources.ant;
            this.btnTrackingY2.Click += new EventHandler(this.btnTrackingY2_Click);
            this.AddToolStripItem(index, this.btnTrackingY2);
            this.nupdAxisY2Mult = new ToolStripNumericUpDownUnit();
            this.nupdAxisY2Mult.NumericUpDownUnit.ReadOnly = false;
            this.nupdAxisY2Mult.AutoSize = false;
            this.nupdAxisY2Mult.Size = new Size(70, 0x12);
            this.nupdAxisY2Mult.ToolTipText = o.aig(0x8a2c);
            this.nupdAxisY2Mult.NumericUpDownUnit.Unit = o.aig(0x8a1b);
            this.nupdAxisY2Mult.NumericUpDownUnit.BorderStyle = BorderStyle.None;
            this.nupdAxisY2Mult.NumericUpDownUnit.Maximum = 100000M;
            this.nupdAxisY2Mult.NumericUpDownUnit.Minimum = -100000M;
            // The second Y fields start at 0, the same value savedZY2Offset starts with.
            this.nupdAxisY2Mult.NumericUpDownUnit.Value = 0M;
            this.nupdAxisY2Mult.NumericUpDownUnit.Increment = this.nupdIncrement;
            this.nupdAxisY2Mult.NumericUpDownUnit.ValueChanged += new EventHandler(this.nupdAxisY2Mult_ValueChanged);
            this.AddToolStripItem(index, this.nupdAxisY2Mult);
            this.nupdAxisY2Move = new ToolStripNumericUpDownUnit();
            this.nupdAxisY2Move.NumericUpDownUnit.ReadOnly = false;
            this.nupdAxisY2Move.AutoSize = false;
            this.nupdAxisY2Move.Size = new Size(70, 0x12);
            this.nupdAxisY2Move.ToolTipText = o.aig(0x8a16);
            this.nupdAxisY2Move.NumericUpDownUnit.Unit = o.aig(0x8afd);
            this.nupdAxisY2Move.NumericUpDownUnit.BorderStyle = BorderStyle.None;
            this.nupdAxisY2Move.NumericUpDownUnit.Maximum = 100000M;
            this.nupdAxisY2Move.NumericUpDownUnit.Minimum = -100000M;
            this.nupdAxisY2Move.NumericUpDownUnit.Value = 0M;
            this.nupdAxisY2Move.NumericUpDownUnit.Increment = this.nupdIncrement;
            this.nupdAxisY2Move.NumericUpDownUnit.ValueChanged += new EventHandler(this.nupdAxisY2Mult_ValueChanged);
            this.AddToolStripItem(index, this.nupdAxisY2Move);
            this.tssTracking = new ToolStripSeparator();
            this.AddToolStripItem(index, this.tssTracking);
            this.btnToolbar = new ToolStripButton();
            this.btnToolbar.ToolTipText = o.aig(0x88b1);
            this.btnToolbar.Image = CardioPlots.Properties.Resources.anq;
            this.btnToolbar.Click += new EventHandler(this.btnToolbar_Click);
            this.AddToolStripItem(index, this.btnToolbar);
        }

        /// <summary>
        /// Sets the primary Y axis minimum from the field value while keeping its top edge fixed.
        /// Example with factor 1, YMin 0, YSpan 2000: a value of -1000 gives num 1000 and num2
        /// 3000, so the axis becomes -1000 to 2000. A value of 1950 gives num2 50, below the 100
        /// limit, so the field is reset to the current minimum scaled to field units and the axis
        /// is left as is.
        /// </summary>
        private void nupdAxisYMult_ValueChanged(object sender, EventArgs e)
        {
            // num is old minimum minus new minimum in axis units; adding it to the span keeps YMin
            // + YSpan unchanged.
            double num = this.YMin - (((double) ((NumericUpDownUnit) sender).Value) / this.yAxisUnitFactor);
            double num2 = this.YSpan + num;
            if (num2 < ((double) this.nupdIncrement))
            {
                ((NumericUpDownUnit) sender).Value = (decimal) (this.YMin * this.yAxisUnitFactor);
            }
            else
            {
                // num2 was computed from the old YMin, so setting the new minimum and then this
                // span leaves the top edge where it was.
                this.YMin = ((double) ((NumericUpDownUnit) sender).Value) / this.yAxisUnitFactor;
                this.YSpan = num2;
            }
        }

        /// <summary>
        /// Sets the second Y axis top edge from the field value while its minimum stays fixed: num2
        /// works out to value/factor minus Y2Min. Example with factor 1, Y2Min 0, Y2Span 500: a
        /// value of 1000 gives num -500 and num2 1000, so the span grows to 1000. A value of 50
        /// gives num2 50, under the 100 limit, so the field returns to the last accepted value.
        /// </summary>
        private void nupdAxisY2Mult_ValueChanged(object sender, EventArgs e)
        {
            double num = (this.Y2Min + this.Y2Span) - (((double) ((NumericUpDownUnit) sender).Value) / this.yAxis2UnitFactor);
            double num2 = this.Y2Span - num;
            if (num2 < ((double) this.nupdIncrement))
            {
                ((NumericUpDownUnit) sender).Value = this.savedZY2Offset;
            }
            else
            {
                // Remembered so a later rejected entry can restore this value.
                this.savedZY2Offset = ((NumericUpDownUnit) sender).Value;
                this.Y2Span = num2;
            }
        }

        /// <summary>
        /// Signature of EvtControl: the sender plus a ControlEventArgs.
        /// </summary>
        public delegate void ControlEventHandler(object sender, ControlEventArgs e);
    }
}
