/*
 * Shows a grid of per-channel plots and keeps their axes, selection and exclusion state in step
 * with toolbar controls and mouse clicks. Init builds the optional bottom toolbar from the
 * settings object held in propGUI, and the axis combo boxes push new ranges into every plot
 * through XRange and YRange. Plot clicks arrive in MeaPlot_MouseClick, which either toggles
 * exclusion, when the exclude button is checked, or changes selection. Each state change is
 * reported through EvtChannelClicked. AddChannel must run for a channel ID before any per-channel
 * method uses that ID.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;

namespace CardioPlots.MEA
{
    public class PanelRawData : PanelGrid
    {
        /// <summary>
        /// Settings object read for toolbar contents, axis ranges and colours; AddChannel, Reset
        /// and deselection all take the default plot background from it.
        /// </summary>
        protected PropertyPanelRawData propGUI;
        protected bool multibleSelection = false;
        /// <summary>
        /// Translucent green (alpha 50) background that marks a selected plot.
        /// </summary>
        protected Color colorSelectedPlot = Color.FromArgb(50, Color.Green);
        protected Color colorExcludedPlot = Color.DarkGray;

        public enum enState { Select, Deselect, Include, Exclude };
        public delegate void ChannelClickedEventHandler(object sender, ChannelClickedEventArgs e);
        public event ChannelClickedEventHandler EvtChannelClicked;
        public class ChannelClickedEventArgs : EventArgs
        {
            public int ChID { get; private set; }
            public enState State { get; private set; }

            public ChannelClickedEventArgs(int chID, enState state)
            {
                ChID = chID;
                State = state;
            }
        }

        public ToolStripComboBox ComboBoxX { get; private set; }
        public ToolStripComboBox ComboBoxY { get; private set; }
        public ToolStripButton ButtonExcludeChannel { get; private set; }
        /// <summary>
        /// When true, clicks toggle each channel independently; when false, selecting one channel
        /// deselects every other non-excluded selected channel first.
        /// </summary>
        public bool MultibleSelection { get { return multibleSelection; } set { multibleSelection = value; } }

        /// <summary>
        /// Stores the chosen range label in propGUI, then reads the axis minimum and span back from
        /// propGUI, so the plots take whatever values it gives for that label.
        /// </summary>
        public string XRange
        {
            set
            {
                propGUI.XSelection = value;
                for (int i = 0; i < this.panelGrid.Count; i++)
                {
                    KeyValuePair<int, Plot> kv = panelGrid.ElementAt(i);
                    ((MeaPlot)kv.Value).AxisXMin = propGUI.PlotAxisXMin;
                    ((MeaPlot)kv.Value).AxisXSpan = propGUI.PlotAxisXSpan;
                }
            }
        }
        public string YRange
        {
            set
            {
                propGUI.YSelection = value;
                for (int i = 0; i < this.panelGrid.Count; i++)
                {
                    KeyValuePair<int, Plot> kv = panelGrid.ElementAt(i);
                    ((MeaPlot)kv.Value).AxisYMin = propGUI.PlotAxisYMin;
                    ((MeaPlot)kv.Value).AxisYSpan = propGUI.PlotAxisYSpan;
                }
            }
        }
        /// <summary>
        /// Writes only to the plots, not to propGUI, so a channel added later through AddChannel
        /// still starts from propGUI's axis values.
        /// </summary>
        public long XMin
        {
            set
            {
                for (int i = 0; i < this.panelGrid.Count; i++)
                {
                    KeyValuePair<int, Plot> kv = panelGrid.ElementAt(i);
                    ((MeaPlot)kv.Value).AxisXMin = value;
                }
            }
        }
        public long XSpan
        {
            set
            {
                for (int i = 0; i < this.panelGrid.Count; i++)
                {
                    KeyValuePair<int, Plot> kv = panelGrid.ElementAt(i);
                    ((MeaPlot)kv.Value).AxisXSpan = value;
                }
            }
        }

        public PanelRawData(PropertyPanelRawData propGUI)
        {
            this.propGUI = propGUI;
            Init();
        }

        private void Init()
        {
            this.DoubleBuffered = true;
            
            this.BackgroundImageLayout = ImageLayout.Stretch;
            this.Controls.Add(panelGrid);

            // Stays -1 when neither axis control is shown, because no toolbar is created in that
            // case.
            int idx = -1;
            if (propGUI.ShowXAxisControl || propGUI.ShowYAxisControl)
                idx = AddToolStrip(DockStyle.Bottom, false);

            // The Y combo box is added before the X one, so it appears first on the toolbar.
            if (propGUI.ShowYAxisControl)
            {
                ComboBoxY = new ToolStripComboBox();
                ComboBoxY.ToolTipText = "Select Time Window";
                foreach (string range in propGUI.YRanges)
                    ComboBoxY.Items.Add(range);
                // SelectedIndex is set before the handler is attached, so the initial selection
                // does not fire YRange; FindStringExact gives -1 and leaves nothing selected when
                // the stored label is not in the list.
                ComboBoxY.SelectedIndex = ComboBoxY.FindStringExact(propGUI.YSelection);
                AddToolStripItem(idx, ComboBoxY, defaultComboboxSize);
                ComboBoxY.SelectedIndexChanged += ComboBoxY_SelectedIndexChanged;
            }
            if (propGUI.ShowXAxisControl)
            {
                ComboBoxX = new ToolStripComboBox();
                ComboBoxX.ToolTipText = "Select Time Window";
                foreach (string range in propGUI.XRanges)
                    ComboBoxX.Items.Add(range);
                ComboBoxX.SelectedIndex = ComboBoxX.FindStringExact(propGUI.XSelection);
                AddToolStripItem(idx, ComboBoxX, defaultComboboxSize);
                ComboBoxX.SelectedIndexChanged += ComboBoxX_SelectedIndexChanged;
            }
            if (propGUI.ShowExcludeControl)
            {
                ButtonExcludeChannel = new ToolStripButton();
                ButtonExcludeChannel.ToolTipText = "Exclude Channel";
                ButtonExcludeChannel.Image = Properties.Resources.deselect;
                ButtonExcludeChannel.Click += ButtonExcludeChannel_Click;
                ButtonExcludeChannel.Checked = false;
                AddToolStripItem(idx, ButtonExcludeChannel);
            }

            SetViewProperties(propGUI);
        }


        /// <summary>
        /// Only toggles the checked state; MeaPlot_MouseClick reads this state to decide whether a
        /// click excludes or selects.
        /// </summary>
        private void ButtonExcludeChannel_Click(object sender, EventArgs e)
        {
            this.ButtonExcludeChannel.Checked = !ButtonExcludeChannel.Checked;
        }

        private void ComboBoxX_SelectedIndexChanged(object sender, EventArgs e)
        {
            XRange = ((ToolStripComboBox)sender).SelectedItem.ToString();
        }
        private void ComboBoxY_SelectedIndexChanged(object sender, EventArgs e)
        {
            YRange = ((ToolStripComboBox)sender).SelectedItem.ToString();
        }
        private void SetViewProperties(PropertyPanelRawData p)
        {
            this.PaddingControls = p.ViewPadding;
            this.BackColor = p.ViewBackColor;
            this.panelGrid.PaddingControls = p.GridPadding;
            this.panelGrid.BackColor = p.GridBackColor;
            this.panelGrid.SetBorderLine(p.GridBorder, p.GridBorderColor);
        }
        /// <summary>
        /// Sets selection from code and raises the same events a click would. With multiple
        /// selection the event fires even if the state does not change. With single selection, only
        /// selecting a channel that is not yet selected has any effect: the other selected,
        /// non-excluded channels get Deselect events first, then the target gets Select.
        /// </summary>
        public void SetSelected(int chID, bool select)
        {
            if (multibleSelection)
            {
                this.panelGrid[chID].Selected = select;
                if (select)
                    this.panelGrid[chID].BackColor = this.colorSelectedPlot;
                else
                    this.panelGrid[chID].BackColor = this.propGUI.PlotBackColor;
                if (EvtChannelClicked != null)
                    this.EvtChannelClicked(this, new ChannelClickedEventArgs(chID, (select ? PanelRawData.enState.Select : PanelRawData.enState.Deselect)));
            }
            else
            {
                if (select && !this.panelGrid[chID].Selected)
                {
                    foreach (KeyValuePair<int, Plot> kv in panelGrid)
                    {
                        if (kv.Value.Excluded || !kv.Value.Selected)
                            continue;
                        kv.Value.Selected = false;
                        kv.Value.BackColor = this.propGUI.PlotBackColor;
                        if (this.EvtChannelClicked != null)
                            this.EvtChannelClicked(this, new ChannelClickedEventArgs(kv.Key, enState.Deselect));
                    }
                    this.panelGrid[chID].Selected = true;
                    this.panelGrid[chID].BackColor = this.colorSelectedPlot;

                    if (this.EvtChannelClicked != null)
                        this.EvtChannelClicked(this, new ChannelClickedEventArgs(chID, enState.Select));
                }
            }
        }
        public void SetSignal(long conversionFactor)
        {
            foreach (KeyValuePair<int, Plot> kv in panelGrid)
                ((MeaPlot)kv.Value).SignalConversionFactor = conversionFactor;
        }
        public void SetTick(long tick)
        {
            foreach (KeyValuePair<int, Plot> kv in panelGrid)
                ((MeaPlot)kv.Value).Tick = tick;
        }
        public void NewRawDataSegment(int chID, int[] data)
        {
            ((MeaPlot)(this.panelGrid[chID])).NewRawDataSegment(data);
        }
        public void NewRawDataSegment(int chID, double[] data)
        {
            ((MeaPlot)(this.panelGrid[chID])).NewRawDataSegment(data);
        }
        public void NewRawDataSegment(int chID, long[] data)
        {
            ((MeaPlot)(this.panelGrid[chID])).NewRawDataSegment(data);
        }
        public void ClearData()
        {
            foreach (KeyValuePair<int, Plot> kv in panelGrid)
                ((MeaPlot)kv.Value).ClearData();
        }
        public void ClearData(int chID)
        {
            ((MeaPlot)(panelGrid[chID])).ClearData();
        }
        /// <summary>
        /// Clears data, selection and background on every plot without raising events. Excluded
        /// flags are left unchanged.
        /// </summary>
        public void Reset()
        {
            foreach (KeyValuePair<int, Plot> kv in panelGrid)
            {
                MeaPlot plot = (MeaPlot)kv.Value;
                plot.ClearData();
                plot.Selected = false;

                plot.BackColor = propGUI.PlotBackColor;
            }
        }

        /// <summary>
        /// With the exclude button checked, a click toggles exclusion. Excluding a selected plot
        /// first clears its selection, so listeners receive Deselect and then Exclude. Including a
        /// plot leaves it unselected. Without the button, clicks on excluded plots are ignored.
        /// </summary>
        private void MeaPlot_MouseClick(object sender, Plot.MouseClickEventArgs e)
        {
            if (this.ButtonExcludeChannel != null && this.ButtonExcludeChannel.Checked)
            {
                if (this.panelGrid[e.ChID].Excluded)
                {
                    this.panelGrid[e.ChID].Excluded = false;                   
                    this.panelGrid[e.ChID].BackColor = this.propGUI.PlotBackColor;
                    if (this.EvtChannelClicked != null)
                        this.EvtChannelClicked(this, new ChannelClickedEventArgs(e.ChID, enState.Include));
                }
                else
                {
                    if (this.panelGrid[e.ChID].Selected)
                    {
                        this.panelGrid[e.ChID].Selected = false;
                        if (this.EvtChannelClicked != null)
                            this.EvtChannelClicked(this, new ChannelClickedEventArgs(e.ChID, enState.Deselect));
                    }
                    this.panelGrid[e.ChID].Excluded = true;
                    this.panelGrid[e.ChID].BackColor = this.colorExcludedPlot;
                    if (this.EvtChannelClicked != null)
                        this.EvtChannelClicked(this, new ChannelClickedEventArgs(e.ChID, enState.Exclude));
                }
            }
            else
            {
                if (this.panelGrid[e.ChID].Excluded)
                    return;

                // Multiple selection: each click flips only the clicked channel.
                if (multibleSelection)
                {
                    if (this.panelGrid[e.ChID].Selected)
                    {
                        this.panelGrid[e.ChID].Selected = false;                      
                        this.panelGrid[e.ChID].BackColor = this.propGUI.PlotBackColor;
                        if (this.EvtChannelClicked != null)
                            this.EvtChannelClicked(this, new ChannelClickedEventArgs(e.ChID, enState.Deselect));
                    }
                    else
                    {
                        this.panelGrid[e.ChID].Selected = true;                       
                        this.panelGrid[e.ChID].BackColor = this.colorSelectedPlot;
                        if (this.EvtChannelClicked != null)
                            this.EvtChannelClicked(this, new ChannelClickedEventArgs(e.ChID, enState.Select));
                    }
                }
                else
                {
                    // Single selection: clicking the already selected channel does nothing.
                    // Otherwise, with channel 3 selected, a click on channel 5 raises Deselect(3)
                    // and then Select(5).
                    if (!this.panelGrid[e.ChID].Selected)
                    {
                        foreach (KeyValuePair<int, Plot> kv in panelGrid)
                            if (!kv.Value.Excluded && kv.Value.Selected)
                            {
                                kv.Value.Selected = false;                              
                                kv.Value.BackColor = this.propGUI.PlotBackColor;
                                if (this.EvtChannelClicked != null)
                                    this.EvtChannelClicked(this, new ChannelClickedEventArgs(kv.Key, enState.Deselect));
                            }
                        this.panelGrid[e.ChID].Selected = true;
                        this.panelGrid[e.ChID].BackColor = this.colorSelectedPlot;

                        if (this.EvtChannelClicked != null)
                            this.EvtChannelClicked(this, new ChannelClickedEventArgs(e.ChID, enState.Select));
                    }
                }
            }
        }
        public void AddChannel(int chID, string name, int gridX, int gridY)
        {
            // Layout is suspended while the plot is positioned and styled, then resumed once the
            // grid has sized its plots.
            this.SuspendLayout();

            // The click handler later looks plots up by the ChID in the click event, and this plot
            // is stored under the same chID it is built with.
            MeaPlot plot = new MeaPlot(chID);
            this.SetRelativePlotPosition(plot, gridX, gridY);
            plot.Label = name;

            plot.BackColor = propGUI.PlotBackColor;
            plot.PaddingControls = propGUI.PlotPadding;
            plot.SetBorderLine(true, propGUI.PlotBorderColor);
            plot.SetPlotProperties(PropertyGUI.GetTraceColor(0), 1);
            plot.AxisXMin = propGUI.PlotAxisXMin;
            plot.AxisXSpan = propGUI.PlotAxisXSpan;
            plot.AxisYMin = propGUI.PlotAxisYMin;
            plot.AxisYSpan = propGUI.PlotAxisYSpan;
            // Routes this plot's clicks into the shared selection and exclusion logic in
            // MeaPlot_MouseClick.
            plot.EvtMouseClick += MeaPlot_MouseClick;

            this.panelGrid[chID] = plot;
            // Sizes the plots in the grid so the new plot gets a size from its relative position.
            this.panelGrid.SizePlots();

            this.ResumeLayout();
        }
        public void HideChannel(int chID, bool hide)
        {
            this.panelGrid[chID].Visible = !hide;
        }
        /// <summary>
        /// Sets exclusion from code without raising EvtChannelClicked and without changing the
        /// Selected flag.
        /// </summary>
        public void ExcludeChannel(int chID, bool exclude)
        {
            if (exclude)
            {
                this.panelGrid[chID].Excluded = true;
                this.panelGrid[chID].BackColor = this.colorExcludedPlot;
            }
            else
            {
                this.panelGrid[chID].Excluded = false;
                this.panelGrid[chID].BackColor = this.propGUI.PlotBackColor;
            }
        }
        public void EnableChannel(int chID, bool enable)
        {
            this.panelGrid[chID].Enabled = enable;
        }
    }
}
