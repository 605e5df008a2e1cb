/*
 * Turns the raw-data plot into a region-of-interest view with a bottom tool strip that switches
 * between a snapshot mode (one X cursor) and a movie mode (an X interval cursor). Button handlers
 * update the button states and raise EvtControl with a ControlEventArgs command. Cursor positions
 * in these commands are rounded and aligned to multiples of the base class value tick. The
 * listener answers through SetMovieSampleInterval, SetCursorX, SetCursorXInterval and
 * MovieFinished, and MovieFinished restores the controls that OnStartClick disabled. The Mode
 * setter keeps button enablement and cursor visibility consistent with the current mode.
 */
namespace CardioPlots.IOPlot
{
    using Iocomp.Classes;
    using Iocomp.Instrumentation.Plotting;
    using Iocomp.Types;
    using System;
    using System.Drawing;
    using System.Runtime.CompilerServices;
    using System.ComponentModel;
    using System.Windows.Forms;

    public class RawDataROIZoom : RawData
    {
        private ToolStripComboBox comboYRange;
        private ToolStripButton btnSnapshot;
        private ToolStripButton btnMovie;
        private ToolStripButton btnStepForward;
        private ToolStripButton btnStepBackward;
        private ToolStripButton btnStart;
        private ToolStripButton btnPause;
        private ToolStripButton btnStop;
        private ToolStripButton btnZoomToFit;
        private ToolStripButton btnZoomBox;
        private ToolStripButton btnTrackData;
        private ToolStripNumericUpDownUnit nudSampleInterval;

        /// <summary>
        /// Raised by the playback and mode handlers. Subscribers read Command and whichever of
        /// From, To and SampleInterval that command fills in.
        /// </summary>
        public event ControlEventHandler EvtControl;

        public delegate void ControlEventHandler(object sender, ControlEventArgs e);

        public enum enCommand
        {
            Settings,
            Snapshot,
            MakeSnapshot,
            StepBackward,
            StepForward,
            Movie,
            MovieSampleInterval,
            Start,
            Pause,
            Resume,
            Stop
        }

        public enum enMode
        {
            Snapshot,
            Movie
        }

        /// <summary>
        /// Fields a command does not use stay at -1, so the receiver can tell which values were
        /// sent. Step commands fill only To, Movie and Start fill From and To, and
        /// MovieSampleInterval fills only SampleInterval.
        /// </summary>
        public class ControlEventArgs : EventArgs
        {
            private RawDataROIZoom.enCommand command;
            private long fromValue;
            private long toValue;
            private long sampleInterval;

            public ControlEventArgs(RawDataROIZoom.enCommand command)
            {
                Command = command;
                From = -1L;
                To = -1L;
                SampleInterval = -1L;
            }

            public ControlEventArgs(RawDataROIZoom.enCommand command, long sampleInterval)
            {
                Command = command;
                From = -1L;
                To = -1L;
                SampleInterval = sampleInterval;
            }

            public ControlEventArgs(RawDataROIZoom.enCommand command, long from, long to)
            {
                Command = command;
                From = from;
                To = to;
                SampleInterval = -1L;
            }

            public RawDataROIZoom.enCommand Command
            {
                get { return this.command; }
                private set { this.command = value; }
            }
            public long From
            {
                get { return this.fromValue; }
                private set { this.fromValue = value; }
            }
            public long To
            {
                get { return this.toValue; }
                private set { this.toValue = value; }
            }
            public long SampleInterval
            {
                get { return this.sampleInterval; }
                private set { this.sampleInterval = value; }
            }
        }

        /// <summary>
        /// The setter applies the whole snapshot-or-movie button layout, so assigning the current
        /// value again reapplies it, which MovieFinished relies on. Snapshot enables the step
        /// buttons and shows the single cursor; Movie enables the sample interval and Start and
        /// shows the interval cursor.
        /// </summary>
        public enMode Mode
        {
            get { return this.mode; }
            private set
            {
                this.mode = value;
                bool isSnapshot = value == enMode.Snapshot;
                this.btnSnapshot.Checked = isSnapshot;
                this.btnStepBackward.Enabled = isSnapshot;
                this.btnStepForward.Enabled = isSnapshot;
                this.btnMovie.Checked = !isSnapshot;
                this.nudSampleInterval.Enabled = !isSnapshot;
                this.btnStart.Enabled = !isSnapshot;
                // Pause and Stop are disabled in both modes; OnStartClick is the only place that
                // enables them.
                this.btnPause.Enabled = false;
                this.btnStop.Enabled = false;
                this.BRANELORCursorX.Visible = isSnapshot;
                this.BRANELORCursorXInterval.Visible = !isSnapshot;
            }
        }

        /// <summary>
        /// Defaults to Snapshot because it is the first enum member, which matches the button
        /// states set at the end of Initialize.
        /// </summary>
        private enMode mode;

        /// <summary>
        /// The position restored by OnCursorMouseUp. It starts at 0.5, the middle of the relative
        /// axis, in case no MouseLeft event has recorded a position yet.
        /// </summary>
        private double lastCursorX = 0.5;

        public RawDataROIZoom(PropertyPlotRawData propPlotRawData)
            : base(propPlotRawData)
        {
            this.Initialize();
        }

        private void Initialize()
        {
            this.DownSampling = false;

            this.BRANELORCursorX.Visible = true;
            // Cursors use relative units, so the visible plot width spans 0 to 1; OnCursorMouseUp
            // depends on this when it compares X against 0 and 1.
            this.BRANELORCursorX.UnitTypeX = PlotUnitType.RELATIVE;
            this.BRANELORCursorX.UnitTypeWidth = PlotUnitType.RELATIVE;
            this.CursorXValue = this.property.CursorXTimeStamp;
            // Both cursors share the same handler pair: MouseLeft records the position in
            // lastCursorX, and MouseUp can put it back there.
            this.BRANELORCursorX.MouseLeft += new MouseEventHandler(this.OnCursorMouseLeft);
            this.BRANELORCursorX.MouseUp += new MouseEventHandler(this.OnCursorMouseUp);
    
            this.BRANELORCursorXInterval.Visible = false;
            this.BRANELORCursorXInterval.UnitTypeX = PlotUnitType.RELATIVE;
            this.BRANELORCursorXInterval.UnitTypeWidth = PlotUnitType.RELATIVE;
            this.CursorXIntervalX1 = this.property.CursorXIntervalTimeStamp1;
            this.CursorXIntervalX2 = this.property.CursorXIntervalTimeStamp2;
            this.BRANELORCursorXInterval.MouseLeft += new MouseEventHandler(this.OnCursorMouseLeft);
            this.BRANELORCursorXInterval.MouseUp += new MouseEventHandler(this.OnCursorMouseUp);

            // Every control below is appended to this one strip, in the order they are added.
            int toolStripIndex = base.AddToolStrip(DockStyle.Bottom, false);

            this.comboYRange = new ToolStripComboBox();
            this.comboYRange.ToolTipText = o.aig(0x849A);
            foreach (string range in this.property.YRanges)
            {
                this.comboYRange.Items.Add(range);
            }
            // The selection is set before SelectedIndexChanged is subscribed, so the initial
            // selection does not run OnYRangeChanged. If the stored selection is not in the list,
            // FindStringExact returns -1 and no item is selected.
            this.comboYRange.SelectedIndex = this.comboYRange.FindStringExact(this.property.YSelection);
            this.comboYRange.SelectedIndexChanged += new EventHandler(this.OnYRangeChanged);
            base.AddToolStripItem(toolStripIndex, this.comboYRange, defaultComboboxSize);

            this.btnSnapshot = new ToolStripButton();
            this.btnSnapshot.ToolTipText = o.aig(0x8713);
            this.btnSnapshot.Image = CardioPlots.Properties.Resources.anr;
            this.btnSnapshot.Click += new EventHandler(this.OnSnapshotClick);
            base.AddToolStripItem(toolStripIndex, this.btnSnapshot, 0x19, 0);

            this.btnStepBackward = new ToolStripButton();
            this.btnStepBackward.ToolTipText = o.aig(0x87F2);
            this.btnStepBackward.Image = CardioPlots.Properties.Resources.ane;
            this.btnStepBackward.Click += new EventHandler(this.OnStepBackwardClick);
            base.AddToolStripItem(toolStripIndex, this.btnStepBackward);

            this.btnStepForward = new ToolStripButton();
            this.btnStepForward.ToolTipText = o.aig(0x87E0);
            this.btnStepForward.Image = CardioPlots.Properties.Resources.anf;
            this.btnStepForward.Click += new EventHandler(this.OnStepForwardClick);
            base.AddToolStripItem(toolStripIndex, this.btnStepForward, 0, 0x19);

            this.btnMovie = new ToolStripButton();
            this.btnMovie.ToolTipText = o.aig(0x87D5);
            this.btnMovie.Image = CardioPlots.Properties.Resources.anc;
            this.btnMovie.Click += new EventHandler(this.OnMovieClick);
            base.AddToolStripItem(toolStripIndex, this.btnMovie);

            this.nudSampleInterval = new ToolStripNumericUpDownUnit();
            // The value is read-only here; it is bounded by Maximum below, while Minimum and
            // Increment come later from SetMovieSampleInterval.
            this.nudSampleInterval.NumericUpDownUnit.ReadOnly = true;
            this.nudSampleInterval.AutoSize = false;
            this.nudSampleInterval.Size = new Size(70, 0x12);
            this.nudSampleInterval.ToolTipText = o.aig(0x87B9);
            this.nudSampleInterval.NumericUpDownUnit.Unit = o.aig(0x87A3);
            this.nudSampleInterval.NumericUpDownUnit.BorderStyle = BorderStyle.None;
            this.nudSampleInterval.NumericUpDownUnit.Maximum = 100000M;
            // The value is set before ValueChanged is subscribed, so no MovieSampleInterval
            // command is raised during construction.
            this.nudSampleInterval.NumericUpDownUnit.Value = 0M;
            this.nudSampleInterval.NumericUpDownUnit.ValueChanged += new EventHandler(this.OnSampleIntervalChanged);
            base.AddToolStripItem(toolStripIndex, this.nudSampleInterval);
            
            this.btnStart = new ToolStripButton();
            this.btnStart.ToolTipText = o.aig(0x879F);
            this.btnStart.Image = CardioPlots.Properties.Resources.anj;
            this.btnStart.Click += new EventHandler(this.OnStartClick);
            base.AddToolStripItem(toolStripIndex, this.btnStart);

            this.btnPause = new ToolStripButton();
            this.btnPause.ToolTipText = o.aig(0x8793);
            this.btnPause.Image = CardioPlots.Properties.Resources.ani;
            this.btnPause.Click += new EventHandler(this.OnPauseClick);
            base.AddToolStripItem(toolStripIndex, this.btnPause);

            this.btnStop = new ToolStripButton();
            this.btnStop.ToolTipText = o.aig(0x8787);
            this.btnStop.Image = CardioPlots.Properties.Resources.ans;
            this.btnStop.Click += new EventHandler(this.OnStopClick);
            base.AddToolStripItem(toolStripIndex, this.btnStop, 0, 0x19);

            this.btnZoomBox = new ToolStripButton();
            this.btnZoomBox.ToolTipText = o.aig(0x871A);
            this.btnZoomBox.Image = CardioPlots.Properties.Resources.amq;
            this.btnZoomBox.Click += new EventHandler(this.OnZoomBoxClick);
            base.AddToolStripItem(toolStripIndex, this.btnZoomBox);

            this.btnZoomToFit = new ToolStripButton();
            this.btnZoomToFit.ToolTipText = o.aig(0x848D);
            this.btnZoomToFit.Image = CardioPlots.Properties.Resources.anm;
            this.btnZoomToFit.Click += new EventHandler(this.OnZoomToFitClick);
            base.AddToolStripItem(toolStripIndex, this.btnZoomToFit);

            this.btnTrackData = new ToolStripButton();
            this.btnTrackData.ToolTipText = o.aig(0x88B1);
            this.btnTrackData.Image = CardioPlots.Properties.Resources.anq;
            this.btnTrackData.Click += new EventHandler(this.OnTrackDataClick);
            base.AddToolStripItem(toolStripIndex, this.btnTrackData);

            // These states match Snapshot mode, but they are set directly rather than through
            // Mode, so the cursor visibility set at the top of Initialize is left as it is.
            this.btnSnapshot.Checked = true;
            this.btnMovie.Checked = false;
            this.nudSampleInterval.Enabled = false;
            this.btnStart.Enabled = false;
            this.btnPause.Enabled = false;
            this.btnStop.Enabled = false;

            this.PlotLegend.Visible = true;
        }

        private void OnSampleIntervalChanged(object sender, EventArgs e)
        {
            if (this.EvtControl != null)
            {
                // decimal.ToInt64 truncates any fraction toward zero before the value is sent as
                // SampleInterval.
                long interval = (long) decimal.ToInt64(this.nudSampleInterval.NumericUpDownUnit.Value);
                this.EvtControl(this, new ControlEventArgs(enCommand.MovieSampleInterval, interval));
            }
        }

        /// <summary>
        /// Mode is switched first so the snapshot cursor is visible before the base class is told
        /// the cursor changed.
        /// </summary>
        private void OnSnapshotClick(object sender, EventArgs e)
        {
            this.Mode = enMode.Snapshot;
            base.NotifyCursorChange();
            if (this.EvtControl != null)
            {
                this.EvtControl(this, new ControlEventArgs(enCommand.Snapshot));
            }
        }

        private void OnStepBackwardClick(object sender, EventArgs e)
        {
            // Rounds the cursor, truncates it to a tick multiple, then moves one tick back. For
            // example, 1234.6 with tick 100 rounds to 1235, aligns to 1200 and gives 1100. A
            // cursor already on 1200 also goes to 1100.
            long position = (long) Math.Round(this.CursorXValue, MidpointRounding.AwayFromZero);
            long aligned = (position / this.tick) * this.tick;
            position = aligned - this.tick;
            // The cursor is moved locally before the event, so the plot shows the new position
            // even with no subscriber.
            this.CursorXValue = position;
            if (this.EvtControl != null)
            {
                this.EvtControl(this, new ControlEventArgs(enCommand.StepBackward, -1L, position));
            }
        }

        private void OnStepForwardClick(object sender, EventArgs e)
        {
            // Same alignment as stepping backward, but it adds a tick: 1234.6 with tick 100 gives
            // 1235, then 1200, then 1300.
            long position = (long) Math.Round(this.CursorXValue, MidpointRounding.AwayFromZero);
            long aligned = (position / this.tick) * this.tick;
            position = aligned + this.tick;
            this.CursorXValue = position;
            if (this.EvtControl != null)
            {
                this.EvtControl(this, new ControlEventArgs(enCommand.StepForward, -1L, position));
            }
        }

        private void OnMovieClick(object sender, EventArgs e)
        {
            this.Mode = enMode.Movie;
            base.NotifyCursorChange();
            // Both ends of the interval are aligned the same way as the step cursor. For example,
            // X1 of 1049.5 rounds away from zero to 1050 and, with tick 100, gives from = 1000.
            // Integer division truncates toward zero, so -150 aligns to -100.
            long start = (long) Math.Round((double) this.CursorXIntervalX1, MidpointRounding.AwayFromZero);
            long from = (start / this.tick) * this.tick;
            long end = (long) Math.Round(this.CursorXIntervalX2, MidpointRounding.AwayFromZero);
            long to = (end / this.tick) * this.tick;
            if (this.EvtControl != null)
            {
                this.EvtControl(this, new ControlEventArgs(enCommand.Movie, from, to));
            }
        }

        private void OnStartClick(object sender, EventArgs e)
        {
            // Disables everything except Pause and Stop during playback, including the plot
            // control itself. MovieFinished re-enables the plot and the zoom, fit and track
            // buttons.
            this.btnSnapshot.Enabled = false;
            this.btnMovie.Enabled = false;
            this.nudSampleInterval.Enabled = false;
            this.btnStart.Enabled = false;
            this.btnPause.Enabled = true;
            this.btnStop.Enabled = true;
            this.plot.Enabled = false;
            this.btnZoomBox.Enabled = false;
            this.btnZoomToFit.Enabled = false;
            this.btnTrackData.Enabled = false;
            long start = (long) Math.Round((double) this.CursorXIntervalX1, MidpointRounding.AwayFromZero);
            long from = (start / this.tick) * this.tick;
            long end = (long) Math.Round((double) this.CursorXIntervalX2, MidpointRounding.AwayFromZero);
            long to = (end / this.tick) * this.tick;
            // The progress indicator starts at the aligned start of the interval. MovieFinished
            // hides it again.
            this.ProgressIndicatorX = from;
            this.ProgressIndicatorVisible = true;
            if (this.EvtControl != null)
            {
                this.EvtControl(this, new ControlEventArgs(enCommand.Start, from, to));
            }
        }

        private void OnPauseClick(object sender, EventArgs e)
        {
            // The Checked state of Pause stands for "paused", so each click toggles it and sends
            // the opposite command: Pause when it becomes checked, Resume when it is cleared.
            if (this.btnPause.Checked)
            {
                this.btnPause.Checked = false;
                if (this.EvtControl != null)
                {
                    this.EvtControl(this, new ControlEventArgs(enCommand.Resume));
                }
            }
            else
            {
                this.btnPause.Checked = true;
                if (this.EvtControl != null)
                {
                    this.EvtControl(this, new ControlEventArgs(enCommand.Pause));
                }
            }
        }

        private void OnStopClick(object sender, EventArgs e)
        {
            // Restores the mode and playback buttons and unchecks Pause, so the next Start begins
            // unpaused.
            this.btnSnapshot.Enabled = true;
            this.btnMovie.Enabled = true;
            this.nudSampleInterval.Enabled = true;
            this.btnStart.Enabled = true;
            this.btnPause.Enabled = false;
            this.btnPause.Checked = false;
            this.btnStop.Enabled = false;
            this.plot.Enabled = true;
            if (this.EvtControl != null)
            {
                this.EvtControl(this, new ControlEventArgs(enCommand.Stop));
            }
        }

        /// <summary>
        /// Called by the listener to set the allowed sample interval. Minimum and Increment both
        /// become tick, so each arrow step moves by one tick. Minimum is set before Value so the
        /// new value is checked against the new lower bound.
        /// </summary>
        public void SetMovieSampleInterval(long tick, long currentValue)
        {
            this.nudSampleInterval.NumericUpDownUnit.Minimum = tick;
            this.nudSampleInterval.NumericUpDownUnit.Increment = tick;
            this.nudSampleInterval.NumericUpDownUnit.Value = currentValue;
        }

        /// <summary>
        /// Called when playback ends and undoes what OnStartClick disabled.
        /// </summary>
        public void MovieFinished()
        {
            this.plot.Enabled = true;
            this.ProgressIndicatorVisible = false;
            this.btnZoomBox.Enabled = true;
            this.btnZoomToFit.Enabled = true;
            this.btnTrackData.Enabled = true;
            // Reassigning the current mode runs the setter again, which disables Pause and Stop
            // and, in movie mode, re-enables Start and the sample interval.
            this.Mode = this.Mode;
            this.btnSnapshot.Enabled = true;
            this.btnMovie.Enabled = true;
        }

        public void AddTrace(int chID, string label, bool withTraceMarker, bool createMarkerChannel, bool enableSelection = false)
        {
            // Each new trace takes the next unused color from the property object. RemoveTrace and
            // RemoveTraces give those colors back.
            base.AddTrace(chID, label, this.property.GetNextUnusedColor(), withTraceMarker, createMarkerChannel, enableSelection);
        }

        public void RemoveTrace(int chID)
        {
            // The HasTrace check ensures a color is only released for a channel that actually has
            // a trace.
            if (this.HasTrace(chID) == true)
            {
                Color color = this.GetTrace(chID).Color;
                this.property.ResetUsedColor(color);
                base.RemoveTrace(chID);
            }
        }

        public void RemoveTraces()
        {
            this.property.ResetUsedColor();
            base.RemoveTraces();
        }

        /// <summary>
        /// With notify false the cursor moves without NotifyCursorChange being called.
        /// </summary>
        public void SetCursorX(long x, bool notify)
        {
            this.CursorXValue = (double) x;
            if (notify == true)
            {
                base.NotifyCursorChange();
            }
        }

        public void SetCursorXInterval(long x1, long x2, bool notify)
        {
            this.CursorXIntervalX1 = (double) x1;
            this.CursorXIntervalX2 = (double) x2;
            if (notify == true)
            {
                base.NotifyCursorChange();
            }
        }

        /// <summary>
        /// A right-button release puts a cursor back at lastCursorX if it ends up entirely outside
        /// the visible range of 0 to 1. Only the visible cursor type is checked.
        /// </summary>
        private void OnCursorMouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                bool cursorVisible = this.BRANELORCursorX.Visible;
                if (cursorVisible == true)
                {
                    // The single cursor counts as outside when X is below 0 or at least 1. For
                    // example, X = 1.0 is reset.
                    if ((this.BRANELORCursorX.X >= 1.0) || (this.BRANELORCursorX.X < 0.0))
                    {
                        this.BRANELORCursorX.X = this.lastCursorX;
                        base.NotifyCursorChange();
                    }
                }
                else if (this.BRANELORCursorXInterval.Visible == true)
                {
                    // The interval counts as outside only when its whole band is off screen. For
                    // example, X = 1.2 with Width = 0.3 has a left edge of 1.05 and is reset,
                    // while X = 1.1 with Width = 0.3 has a left edge of 0.95 and stays.
                    if (((this.BRANELORCursorXInterval.X - (this.BRANELORCursorXInterval.Width / 2.0)) >= 1.0) ||
                        ((this.BRANELORCursorXInterval.X + (this.BRANELORCursorXInterval.Width / 2.0)) < 0.0))
                    {
                        this.BRANELORCursorXInterval.X = this.lastCursorX;
                        base.NotifyCursorChange();
                    }
                }
            }
        }

        /// <summary>
        /// Records the current X of whichever cursor is visible, as the fallback that
        /// OnCursorMouseUp restores.
        /// </summary>
        private void OnCursorMouseLeft(object sender, MouseEventArgs e)
        {
            bool cursorVisible = this.BRANELORCursorX.Visible;
            if (cursorVisible == true)
            {
                this.lastCursorX = this.BRANELORCursorX.X;
            }
            else
            {
                if (this.BRANELORCursorXInterval.Visible == true)
                {
                    this.lastCursorX = this.BRANELORCursorXInterval.X;
                }
            }
        }

        private void OnYRangeChanged(object sender, EventArgs e)
        {
            // The Y range is set from the item's text, which comes from property.YRanges.
            YRange = this.comboYRange.SelectedItem.ToString();
        }

        private void OnZoomToFitClick(object sender, EventArgs e)
        {
            this.ZoomToFitX();
            this.ZoomToFitY();
        }

        private void OnZoomBoxClick(object sender, EventArgs e)
        {
            // The button's Checked state mirrors the plot tool mode: checked means zoom box, and
            // unchecking returns the plot to select mode.
            if (this.btnZoomBox.Checked)
            {
                this.btnZoomBox.Checked = false;
                plot.ToolBarAdapter.DoButtonClickSelect();
            }
            else
            {
                this.btnZoomBox.Checked = true;
                plot.ToolBarAdapter.DoButtonClickZoomBox();
            }
        }

        private void OnTrackDataClick(object sender, EventArgs e)
        {
            // Toggles the check state and shows the plot's own tool strip while the button is
            // checked, hiding it when unchecked.
            if (this.btnTrackData.CheckState == CheckState.Unchecked)
            {
                this.btnTrackData.CheckState = CheckState.Checked;
                this.IocompToolStripVisible = true;
            }
            else
            {
                this.btnTrackData.CheckState = CheckState.Unchecked;
                this.IocompToolStripVisible = false;
            }
        }
    }
}
