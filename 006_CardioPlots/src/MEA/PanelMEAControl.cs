/*
 * Shows one plot per MEA channel in a grid, with an optional bottom tool strip whose buttons pick
 * what a click on a plot does: highlight it for data display, clear its cluster marking, or put it
 * in a cluster. Plot clicks all go through Plot_MouseClick, which recolors plots and tells the
 * host through EvtShowChannelData or EvtSelectChannel. Per-channel state lives in _plotClusters
 * and _plotBPDetected, both filled by AddChannel and read by the later calls. Beat redraws take
 * two steps: HBDetected marks a channel and DataSync redraws the marked ones and clears the marks,
 * both only while the start/pause toggle is in its started state. Enable(false) stops click
 * handling and greys all borders, and Enable(true) brings back each channel's cluster color.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

namespace CardioPlots.MEA
{
    /// <summary>
    /// Display multiple streams of data in a grid.
    /// </summary>
    public class PanelMEAControl : PanelGrid
    {
        // event interface

        /// <summary>
        /// Trigger when showing channel data is requested
        /// The channel ID is stored in the event args
        /// </summary>
        public event ShowChannelDataEventHandler EvtShowChannelData;

        /// <summary>
        /// Event Handler fore ShowChannelData
        /// </summary>
        public delegate void ShowChannelDataEventHandler(object sender, ShowChannelDataEventArgs e);

        /// <summary>
        /// Event Argument for ShowChannelData event.
        /// </summary>
        public class ShowChannelDataEventArgs : EventArgs
        {
            private int _chID;

            /// <summary>
            /// Channel Event that triggered channel selection
            /// </summary>
            public int ChID
            {
                get { return _chID; }
            }

            /// <summary>
            /// Create Event Argument for ShowChannelData event
            /// </summary>
            /// <param name="chID">Channel that triggered dats selection</param>
            public ShowChannelDataEventArgs(int chID)
            {
                _chID = chID;
            }
        }

        /// <summary>
        /// Trigger when selecting channel should occur
        /// </summary>
        public event SelectChannelEventHandler EvtSelectChannel;

        /// <summary>
        /// Event Handler fore SelectChannel
        /// </summary>
        public delegate void SelectChannelEventHandler(object sender, SelectChannelEventArgs e);

        /// <summary>
        /// Event Argument for SelectChannel
        /// </summary>
        public class SelectChannelEventArgs : EventArgs
        {
            private int _chID;
            private bool _selected;
            private int _cluster;

            /// <summary>
            /// Channel
            /// </summary>
            public int ChID
            {
                get { return _chID; }
            }

            /// <summary>
            /// Selected or deselected
            /// </summary>
            public bool Selected
            {
                get { return _selected; }
            }

            /// <summary>
            /// Selected cluster
            /// </summary>
            public int Cluster
            {
                get { return _cluster; }
            }

            /// <summary>
            /// Create Event Argument for SelectChannel event
            /// </summary>
            public SelectChannelEventArgs(int chID, bool selected, int cluster)
            {
                _chID = chID;
                _selected = selected;
                _cluster = cluster;
            }
        }

        // GUI controls

        private PropertyPanelMEAControl _propGUI;

        /// <summary>
        /// Start/Pause data control
        /// </summary>
        public ToolStripButton ButtonStartPause { get; private set; }

        /// <summary>
        /// Created in InitPanel when the tool strip is shown; which of the clear, show-data and
        /// cluster buttons is checked decides the branch Plot_MouseClick takes.
        /// </summary>
        private ToolStripButton _btnClear;
        private ToolStripButton _btnShowChannelData;
        /// <summary>
        /// Each cluster button's Tag equals its index in this list (0 to 3), and btnCluster_Click
        /// relies on that to find the clicked button again.
        /// </summary>
        private List<ToolStripButton> _btnClusters = new List<ToolStripButton>();

        // members

        private bool _startPause = false;

        /// <summary>
        /// Beat flag per channel, set by HBDetected and cleared by DataSync; entries exist only for
        /// channels added through AddChannel.
        /// </summary>
        private Dictionary<int, bool> _plotBPDetected = new Dictionary<int, bool>();

        /// <summary>
        /// Plot_MouseClick writes this field directly and does the same highlighting itself, so the
        /// setter below runs only when outside code assigns the property.
        /// </summary>
        private int _showChannelDataChID;
        /// <summary>
        /// Channel which show the data
        /// </summary>
        public int ShowChannelDataChID
        {
            get { return _showChannelDataChID; }
            set {
                _showChannelDataChID = value;
                // Every plot is unflagged first, so only the chosen plot carries SelectedSelect
                // afterwards; ArrowNavigation takes the first flagged plot as the current one.
                foreach (var plot in panelGrid)
                {
                    ((PlotMEA)plot.Value).SelectedSelect = false;
                    ((PlotMEA)plot.Value).Invalidate();
                }
                // Highlights only when the grid returns a plot for the id.
                if (panelGrid[_showChannelDataChID] != null)
                {
                    ((PlotMEA)panelGrid[_showChannelDataChID]).SelectedSelect = true;
                    ((PlotMEA)panelGrid[_showChannelDataChID]).Invalidate();
                }
            }
        }

        /// <summary>
        /// Cluster index per channel, seeded by AddChannel and overwritten by cluster-mode clicks;
        /// Enable and EnableChannel read it to restore border colors.
        /// </summary>
        private Dictionary<int, int> _plotClusters = new Dictionary<int, int>();

        /// <summary>
        /// False while Enable(false) is in force; Plot_MouseClick then ignores every click.
        /// </summary>
        private bool _UIupdate = true;

        /// <summary>
        /// Create a MEA control.
        /// </summary>
        /// <param name="propGUI">Setting of MEA GUI</param>
        public PanelMEAControl(PropertyPanelMEAControl propGUI)
        {
            // _propGUI has to be set before InitPanel, which reads all of its layout, color and
            // visibility settings from it.
            _propGUI = propGUI;
            InitPanel();
        }

        /// <summary>
        /// Processes a dialog key.
        /// ProcessDialogKey is called by form that owns PanelMEAControl, thus
        /// it has to be overriden and mapped to call arrow navigation.
        /// </summary>
        /// <param name="keyData">The key to process.</param>
        /// <returns>True if key triggered navigation, False otherwise.</returns>
        protected override bool ProcessDialogKey(Keys keyData)
        {
            // The four arrow keys are always consumed (return true), even when ArrowNavigation
            // does nothing, so the base class never gets them to move focus between controls.
            switch (keyData)
            {
                case Keys.Left:
                case Keys.Right:
                case Keys.Up:
                case Keys.Down:
                    ArrowNavigation(keyData);
                    return true;
            }
            return base.ProcessDialogKey(keyData);
        }

        // Only use arrows for navigating channels when channel data are
        // displayed. 
        private void ArrowNavigation(Keys key)
        {
            // In clear or cluster mode the arrows do nothing.
            if (!_btnShowChannelData.Checked)
            {
                return;
            }

            // -1 means no flagged plot was found, and then navigation stops.
            int selChID = -1;
            foreach (var plot in panelGrid)
            {
                if (!((PlotMEA)plot.Value).SelectedSelect)
                {
                    continue;
                }
                selChID = plot.Value.ID;
                break;
            }

            if (selChID == -1)
            {
                return;
            }

            // The current plot's location is the origin for the search below.
            int Xcur = panelGrid[selChID].Location.X;
            int Ycur = panelGrid[selChID].Location.Y;

            // Finds the nearest plot, by straight-line distance, that lies strictly on the
            // requested side. For example, with the current plot at (100,50) and others at (40,50)
            // and (40,110), Left gives dX 60 for both, distances 60 and about 84.9, so (40,50)
            // wins. Because the test is strict, ties keep the first plot found.
            double dToCur = double.MaxValue;
            int ChID = selChID;
            foreach (var plot in panelGrid)
            {
                if (plot.Value.ID == selChID)
                {
                    continue;
                }

                int dX = Xcur - plot.Value.Location.X;
                int dY = Ycur - plot.Value.Location.Y;

                // A diagonal neighbour can win when no plot lies straight in that direction,
                // because only the sign of one axis is tested.
                double d = Math.Sqrt(dX * dX + dY * dY);

                if (key == Keys.Left && dX > 0 && d < dToCur)
                {
                    dToCur = d;
                    ChID = plot.Value.ID;
                }
                else if (key == Keys.Right && dX < 0 && d < dToCur)
                {
                    dToCur = d;
                    ChID = plot.Value.ID;
                }
                else if (key == Keys.Up && dY > 0 && d < dToCur)
                {
                    dToCur = d;
                    ChID = plot.Value.ID;
                }
                else if (key == Keys.Down && dY < 0 && d < dToCur)
                {
                    dToCur = d;
                    ChID = plot.Value.ID;
                }
            }

            // ChID still equal to selChID means no plot lies on that side. The highlight is not
            // moved here; only assigning ShowChannelDataChID or clicking a plot moves it.
            if (ChID == selChID || EvtShowChannelData == null)
            {
                return;
            }

            EvtShowChannelData(this, new ShowChannelDataEventArgs(ChID));
        }

        private void InitPanel()
        {
            // change panel configuration based on used settings

            ForceSquareGrid = true;
            // Double buffering cuts flicker when many plots are invalidated together.
            DoubleBuffered = true;
            BackgroundImageLayout = ImageLayout.Stretch;
            PaddingControls = _propGUI.ViewPadding;
            BackColor = _propGUI.ViewBackColor;
            panelGrid.PaddingControls = _propGUI.GridPadding;
            panelGrid.BackColor = _propGUI.GridBackColor;
            panelGrid.SetBorderLine(_propGUI.GridBorder, _propGUI.GridBorderColor, 1);

            // add tool strip

            if (_propGUI.ShowToolStrip)
            {
                // Buttons go onto this bottom strip in the order they are added below.
                int stripID = AddToolStrip(DockStyle.Bottom, false);

                // Each button is created whenever the strip is shown, and its Show flag only
                // decides whether it is added. So the mode fields are set whenever ShowToolStrip
                // is true.
                _btnShowChannelData = new ToolStripButton();
                _btnShowChannelData.ToolTipText = CardioPlots.Resources.StrPanelMEAControlShowChannel;
                _btnShowChannelData.Image = Properties.Resources.PanelMEAControlShowChannel;
                _btnShowChannelData.Click += _btnShowChannelData_Click;
                _btnShowChannelData.Checked = false;
                if (_propGUI.ShowControlShowChannelData)
                {
                    AddToolStripItem(stripID, _btnShowChannelData);
                }

                _btnClear = new ToolStripButton();
                _btnClear.ToolTipText = CardioPlots.Resources.StrPanelMEAControlClear;
                _btnClear.Image = Properties.Resources.PanelMEAControlClear;
                _btnClear.Click += _btnClear_Click;
                _btnClear.Checked = false;
                if (_propGUI.ShowControlRemove)
                {
                    AddToolStripItem(stripID, _btnClear);
                }

                // Buttons 0, 2 and 3 start hidden, and only the cluster 1 button is visible after
                // setup, though all four are added to the strip together when ShowControlCluster
                // is set.
                ToolStripButton btnCluster0 = new ToolStripButton();
                btnCluster0.ToolTipText = CardioPlots.Resources.StrPanelMEAControlClusterNA;
                btnCluster0.Tag = 0;
                btnCluster0.Image = Properties.Resources.PanelMEAControlCluster0;
                btnCluster0.Checked = false;
                btnCluster0.Visible = false;
                btnCluster0.Click += btnCluster_Click;
                _btnClusters.Add(btnCluster0);

                ToolStripButton btnCluster1 = new ToolStripButton();
                btnCluster1.ToolTipText = CardioPlots.Resources.StrPanelMEAControlClusterGreen;
                btnCluster1.Tag = 1;
                btnCluster1.Image = Properties.Resources.PanelMEAControlCluster1;
                btnCluster1.Checked = false;
                btnCluster1.Click += btnCluster_Click;
                _btnClusters.Add(btnCluster1);

                ToolStripButton btnCluster2 = new ToolStripButton();
                btnCluster2.ToolTipText = CardioPlots.Resources.StrPanelMEAControlClusterBlue;
                btnCluster2.Tag = 2;
                btnCluster2.Image = Properties.Resources.PanelMEAControlCluster2;
                btnCluster2.Checked = false;
                btnCluster2.Visible = false;
                btnCluster2.Click += btnCluster_Click;
                _btnClusters.Add(btnCluster2);

                ToolStripButton btnCluster3 = new ToolStripButton();
                btnCluster3.ToolTipText = CardioPlots.Resources.StrPanelMEAControlClusterRed;
                btnCluster3.Tag = 3;
                btnCluster3.Image = Properties.Resources.PanelMEAControlCluster3;
                btnCluster3.Checked = false;
                btnCluster3.Visible = false;
                btnCluster3.Click += btnCluster_Click;
                _btnClusters.Add(btnCluster3);

                if (_propGUI.ShowControlCluster)
                {
                    AddToolStripItem(stripID, btnCluster0, 20, 0);
                    AddToolStripItem(stripID, btnCluster1, 0, 0);
                    AddToolStripItem(stripID, btnCluster2, 0, 0);
                    AddToolStripItem(stripID, btnCluster3, 0, 0);
                }

                ButtonStartPause = new ToolStripButton();
                ButtonStartPause.ToolTipText = CardioPlots.Resources.StrPanelMEAControlStart;
                ButtonStartPause.Image = Properties.Resources.PanelMEAControlStart;
                ButtonStartPause.Checked = false;
                // The start/pause button changes only its own icon, tooltip and _startPause; that
                // flag gates HBDetected and DataSync.
                ButtonStartPause.Click += btn_Click;
                if (_propGUI.ShowControlHB)
                {
                    AddToolStripItem(stripID, ButtonStartPause);
                }
            }

            // enable proper initial data

            if (_propGUI.ShowToolStrip && _propGUI.ShowControlShowChannelData)
            {
                _btnShowChannelData.Checked = true;
            }
            else if (_propGUI.ShowToolStrip && _propGUI.ShowControlCluster)
            {
                _btnClusters[0].Checked = true;
            }

            Controls.Add(panelGrid);
        }

        /// <summary>
        /// This handler and the two after it make the mode buttons act as a radio group: each
        /// checks its own button and unchecks all the others.
        /// </summary>
        private void _btnClear_Click(object sender, EventArgs e)
        {
            _btnClear.Checked = true;
            _btnShowChannelData.Checked = false;
            foreach (var v in _btnClusters)
            {
                v.Checked = false;
            }
        }

        private void _btnShowChannelData_Click(object sender, EventArgs e)
        {
            _btnClear.Checked = false;
            _btnShowChannelData.Checked = true;
            foreach (var v in _btnClusters)
            {
                v.Checked = false;
            }
        }

        private void btnCluster_Click(object sender, EventArgs e)
        {

            _btnClear.Checked = false;
            _btnShowChannelData.Checked = false;
            foreach (var v in _btnClusters)
            {
                v.Checked = false;
            }

            // The boxed int in Tag is both the cluster number and the list index. Storing it in
            // the shared settings object makes later cluster-mode clicks use it.
            int cluster = (int)((ToolStripButton)sender).Tag;
            _btnClusters[cluster].Checked = true;
            _propGUI.SelectedCluster = cluster;

            // Shift held alone while clicking a cluster button applies that cluster to every plot
            // at once; the comparison is exact, so Ctrl+Shift does not qualify.
            if (Control.ModifierKeys == Keys.Shift)
            {
                UpdateSelectedChannels();
            }
        }

        private void UpdateSelectedChannels()
        {
            // Recolors every plot with the selected cluster's color and raises one
            // EvtSelectChannel per plot with Selected true.
            foreach (var plot in panelGrid)
            {
                ((PlotMEA)plot.Value).BorderColor = PropertyGUI.GetTraceColor(_propGUI.SelectedCluster);
                ((PlotMEA)plot.Value).SelectedColor = PropertyGUI.GetTraceColor(_propGUI.SelectedCluster);
                ((PlotMEA)plot.Value).Invalidate();

                if (EvtSelectChannel != null)
                {
                    EvtSelectChannel(this, new SelectChannelEventArgs(plot.Value.ID, true, _propGUI.SelectedCluster));
                }
            }
        }

        private void Plot_MouseClick(object sender, Plot.MouseClickEventArgs e)
        {
            // The whole handler does nothing while controls are disabled.
            if (_UIupdate)
            {
                // Modes are checked in a fixed order: clear first, then show-data, and otherwise
                // cluster mode.
                bool removeMode = _btnClear.Checked;

                if (removeMode)
                {
                    // remove channel from cluster

                    PlotMEA removedPlot = (PlotMEA)panelGrid[e.ChID];
                    // A transparent border hides the cluster marking, and the host is told the
                    // channel is deselected with cluster 0.
                    removedPlot.BorderColor = Color.Transparent;
                    removedPlot.Invalidate();

                    if (EvtSelectChannel == null)
                    {
                        return;
                    }
                    EvtSelectChannel(this, new SelectChannelEventArgs(e.ChID, false, 0));
                    return;
                }

                // Same single-highlight steps as the ShowChannelDataChID setter, done inline
                // before the event is raised.
                if (_btnShowChannelData.Checked)
                {
                    // data display

                    foreach (var plot in panelGrid)
                    {
                        ((PlotMEA)plot.Value).SelectedSelect = false;
                        ((PlotMEA)plot.Value).Invalidate();
                    }

                    ((PlotMEA)panelGrid[e.ChID]).SelectedSelect = true;
                    ((PlotMEA)panelGrid[e.ChID]).Invalidate();
                    // Writing the backing field skips a second pass of the setter's highlighting,
                    // which was just done above.
                    _showChannelDataChID = e.ChID;

                    if (EvtShowChannelData == null)
                    {
                        return;
                    }
                    EvtShowChannelData(this, new ShowChannelDataEventArgs(e.ChID));
                    return;
                }

                // cluster mode

                _plotClusters[e.ChID] = _propGUI.SelectedCluster;

                ((PlotMEA)panelGrid[e.ChID]).BorderColor = PropertyGUI.GetTraceColor(_propGUI.SelectedCluster);
                ((PlotMEA)panelGrid[e.ChID]).SelectedColor = PropertyGUI.GetTraceColor(_propGUI.SelectedCluster);

                ((PlotMEA)panelGrid[e.ChID]).Invalidate();

                // By this point cluster mode has recorded the channel's cluster and recolored its
                // border; the host is then told the channel is selected in SelectedCluster.
                if (EvtSelectChannel == null)
                {
                    return;
                }
                EvtSelectChannel(this, new SelectChannelEventArgs(e.ChID, true, _propGUI.SelectedCluster));
            }
        }

        private void btn_Click(object sender, EventArgs e)
        {
            // Each click flips _startPause and shows the opposite action's icon and tooltip, so a
            // started control offers Pause and a paused one offers Start.
            if (!_startPause)
            {
                ButtonStartPause.ToolTipText = CardioPlots.Resources.StrPanelMEAControlPause;
                _startPause = true;
                ButtonStartPause.Image = Properties.Resources.PanelMEAControlPause;
            }
            else
            {
                ButtonStartPause.ToolTipText = CardioPlots.Resources.StrPanelMEAControlStart;
                _startPause = false;
                ButtonStartPause.Image = Properties.Resources.PanelMEAControlStart;
            }
        }

        /// <summary>
        /// Enable/disable controls.
        /// </summary>
        /// <param name="enable">True to enable controls, False to disable.</param>
        public void Enable(bool enable)
        {
            // Set first so plot clicks are blocked or allowed together with the buttons.
            _UIupdate = enable;

            _btnShowChannelData.Enabled = enable;
            _btnClear.Enabled = enable;

            foreach (var v in _btnClusters)
            {
                v.Enabled = enable;
            }

            // enable channels with selected highlighting
            if (enable)
            {
                // Looks up _plotClusters by each grid key, so every plot in the grid needs an
                // entry made by AddChannel, or the lookup throws KeyNotFoundException.
                foreach (var plot in panelGrid)
                {
                    ((PlotMEA)plot.Value).BorderColor = PropertyGUI.GetTraceColor(_plotClusters[plot.Key]);
                    ((PlotMEA)plot.Value).SelectedColor = PropertyGUI.GetTraceColor(_plotClusters[plot.Key]);
                    ((PlotMEA)plot.Value).Invalidate();
                }
            }
            else
            {
                // Grey borders show the disabled state; the cluster indexes stay in _plotClusters
                // for the next Enable(true).
                foreach (var plot in panelGrid)
                {
                    ((PlotMEA)plot.Value).BorderColor = Color.Gray;
                    ((PlotMEA)plot.Value).SelectedColor = Color.Gray;
                    ((PlotMEA)plot.Value).Invalidate();
                }
            }
        }

        /// <summary>
        /// Update dislayed channels based on detected beats
        /// HBDetected needs to be called first
        /// </summary>
        public void DataSync()
        {
            // While paused, HBDetected sets no flags and this method redraws nothing, so no
            // backlog of beats builds up.
            if (_startPause == true)
            {
                // The keys are copied first so the loop can write flags without enumerating the
                // live Keys collection it is changing.
                int[] keys = new int[_plotBPDetected.Keys.Count];
                _plotBPDetected.Keys.CopyTo(keys, 0);

                foreach (int chID in keys)
                {
                    // Only flagged channels are redrawn, and each flag is cleared either way. For
                    // example, HBDetected(5) twice and then DataSync redraws channel 5 once and
                    // leaves it unflagged.
                    if (_plotBPDetected[chID])
                    {
                        ((PlotMEA)panelGrid[chID]).UpdateData();
                    }
                    _plotBPDetected[chID] = false; 
                }
            }
        }

        /// <summary>
        /// Notify that a heartbeat was detecetd for selected channel.
        /// DataSync needs to be called then in order to update the grids.
        /// </summary>
        /// <param name="chID">Channel with detected beat.</param>
        public void HBDetected(int chID)
        {
            if (_startPause == true)
            {
                // Ids that were never added through AddChannel are ignored instead of gaining a
                // new entry.
                if (_plotBPDetected.ContainsKey(chID))
                {
                    _plotBPDetected[chID] = true;
                }
            }
        }

        /// <summary>
        /// Add channel to panel.
        /// </summary>
        /// <param name="chID">Channel ID.</param>
        /// <param name="name">Channel label.</param>
        /// <param name="gridX">Grid X position.</param>
        /// <param name="gridY">Grid Y position.</param>
        /// <param name="selected">Selected/deselected.</param>
        /// <param name="cluster">Cluster on which it belongs.</param>
        public void AddChannel(int chID, string name, int gridX, int gridY, bool selected, int cluster)
        {
            // Layout is suspended while the plot is built and placed, then resumed once at the
            // end.
            SuspendLayout();

            // Calling again with an id already present overwrites its flag and cluster.
            _plotBPDetected[chID] = false;
            _plotClusters[chID] = cluster;

            PlotMEA plot = new PlotMEA(chID);
            SetRelativePlotPosition(plot, gridX, gridY);

            plot.Label = name;
            plot.LabelCentered = true;
            plot.LabelBrush = Brushes.Black;
            plot.BackColor = _propGUI.PlotBackColor;

            // A channel added deselected gets a transparent border, but its cluster is still
            // recorded, so Enable(true) or EnableChannel later colors it by that cluster.
            if (selected)
            {
                plot.BorderColor = PropertyGUI.GetTraceColor(cluster);
                plot.SelectedColor = PropertyGUI.GetTraceColor(cluster);
            }
            else
            {
                plot.BorderColor = Color.Transparent;
            }
            plot.PaddingControls = _propGUI.PlotPadding;
            plot.SetBorderLine(_propGUI.PlotBorder, _propGUI.PlotBorderColor, 1);
            // Every plot routes its clicks to Plot_MouseClick, which finds the plot again through
            // e.ChID.
            plot.EvtMouseClick += Plot_MouseClick;

            panelGrid[chID] = plot;
            panelGrid.SizePlots();

            ResumeLayout();
        }

        /// <summary>
        /// (De)select channel.
        /// </summary>
        /// <param name="chID">Channel ID.</param>
        /// <param name="enable">Selected/Deselected.</param>
        public void EnableChannel(int chID, bool enable)
        {
            // Channels with no plot in the grid are skipped. Enabling restores the color of the
            // channel's stored cluster, and disabling greys the borders.
            if (panelGrid[chID] != null)
            {
                if (enable)
                {
                    panelGrid[chID].Enabled = true;
                    ((PlotMEA)panelGrid[chID]).BorderColor = PropertyGUI.GetTraceColor(_plotClusters[chID]);
                    ((PlotMEA)panelGrid[chID]).SelectedColor = PropertyGUI.GetTraceColor(_plotClusters[chID]);
                    ((PlotMEA)panelGrid[chID]).Invalidate();
                }
                else
                {
                    panelGrid[chID].Enabled = false;
                    ((PlotMEA)panelGrid[chID]).BorderColor = Color.Gray;
                    ((PlotMEA)panelGrid[chID]).SelectedColor = Color.Gray;
                    ((PlotMEA)panelGrid[chID]).Invalidate();
                }
            }
        }
    }
}
