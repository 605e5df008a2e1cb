/*
 * A plot panel built on RawData that adds a left toolbar with a cluster dropdown, step-backward
 * and step-forward buttons and a start/stop toggle, and plots min/max peak pairs on channel
 * traces. Each toolbar click becomes an enCommand value raised through EvtControl, and the
 * listener reads SelectedClusterID to know which cluster was picked. SetClusters must fill the
 * dropdown before a cluster can be chosen or shown. The owner can push state back in through the
 * SelectedClusterID setter and SetStartStop. AddPeak appends a pair to a trace that already
 * exists, after a null point placed one tick before it.
 */
using Iocomp.Classes;
using Iocomp.Types;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace CardioPlots.IOPlot
{
    public class RawDataNaPeaks : RawData
    {
        /// <summary>
        /// Commands carried by ControlEventArgs: Cluster after a dropdown pick, the two step
        /// commands from their buttons, and Start or Stop from the toggle.
        /// </summary>
        public enum enCommand
        {
            Cluster,
            StepBackward,
            StepForward,
            Start,
            Stop,
        }

        /// <summary>
        /// Target state passed to SetStartStop, compared against m_isRunning.
        /// </summary>
        public enum enStartStopButtonStatus
        {
            Running,
            Stopped,
        }

        public delegate void ControlEventHandler(object sender, ControlEventArgs e);
        /// <summary>
        /// Raised by every toolbar handler; the null-conditional call means clicks with no
        /// subscriber do nothing beyond the UI change.
        /// </summary>
        public event ControlEventHandler EvtControl;

        public class ControlEventArgs : EventArgs
        {
            private enCommand m_command;
            public enCommand Command
            {
                get
                {
                    return this.m_command;
                }
            }

            public ControlEventArgs(enCommand command)
                : base()
            {
                this.m_command = command;
            }
        }

        private ToolStripDropDownButton m_tStripClusters;
        private ToolStripButton m_tStripStepBackwards;
        private ToolStripButton m_tStripStepForwards;
        private ToolStripButton m_tStripStartStopSorting;
        /// <summary>
        /// Current toggle state; it starts false, so the first click on the start/stop button sends
        /// Start.
        /// </summary>
        private bool m_isRunning = false;
        /// <summary>
        /// Stays 0 until the setter or a dropdown click assigns it; SetClusters does not change it.
        /// </summary>
        private int m_selectedClusterID;

        public int SelectedClusterID
        {
            get => m_selectedClusterID;
            // Stores the ID first, then shows the icon of every dropdown item whose boxed int Tag
            // equals it. With no match, or before SetClusters, the button image is left as it was.
            // No event is raised.
            set
            {
                m_selectedClusterID = value;

                foreach (ToolStripItem item in m_tStripClusters.DropDownItems)
                {
                    if (Equals(item.Tag, m_selectedClusterID))
                    {
                        m_tStripClusters.Image = item.Image;
                    }
                }
            }
        }

        public RawDataNaPeaks(PropertyPlotRawData propPlotRawData)
            : base(propPlotRawData)
        {
            InitializeToolstripElements();
        }

        private void InitializeToolstripElements()
        {
            this.ProgressIndicatorVisible = true;

            // The returned position ties all four buttons to this one strip, in the order they are
            // added.
            int tsPosition = this.AddToolStrip(DockStyle.Left, false);

            {
                this.m_tStripClusters = new ToolStripDropDownButton();
                // Image-only, so the button's icon is how the current cluster is shown; it has
                // none until SetClusters or a pick sets one.
                this.m_tStripClusters.DisplayStyle = ToolStripItemDisplayStyle.Image;
                this.m_tStripClusters.ToolTipText = LanguageStrings.QC_Dropdown_Cluster;
                this.m_tStripClusters.DropDownItemClicked += this.Ts_Cluster_DropDownItemClicked;
                this.AddToolStripItem(tsPosition, this.m_tStripClusters);

                this.m_tStripStepBackwards = new ToolStripButton();
                this.m_tStripStepBackwards.ToolTipText = LanguageStrings.QC_Button_StepBackwards;
                this.m_tStripStepBackwards.Image = Properties.Resources.PlotTStrip_StepBackwards;
                this.m_tStripStepBackwards.Click += this.Ts_Backwards_Click;
                this.AddToolStripItem(tsPosition, this.m_tStripStepBackwards);

                this.m_tStripStepForwards = new ToolStripButton();
                this.m_tStripStepForwards.ToolTipText = LanguageStrings.QC_Button_StepForward;
                this.m_tStripStepForwards.Image = Properties.Resources.PlotTStrip_StepForwards;
                this.m_tStripStepForwards.Click += this.Ts_Forwards_Click;
                this.AddToolStripItem(tsPosition, this.m_tStripStepForwards);
            }

            this.m_tStripStartStopSorting = new ToolStripButton();
            this.m_tStripStartStopSorting.ToolTipText = LanguageStrings.QC_Button_Start;
            this.m_tStripStartStopSorting.Image = Properties.Resources.PlotTStrip_StartSorting;
            this.m_tStripStartStopSorting.Click += this.Ts_StartStop_Click;
            this.AddToolStripItem(tsPosition, this.m_tStripStartStopSorting);
        }

        /// <summary>
        /// Rebuilds the dropdown from scratch. IDs 0 to 3 get their own icons and any other ID gets
        /// none. The Tag keeps the int ID for the click handler and the SelectedClusterID setter.
        /// For [0, 2, 5], the items get the noise icon, the cluster-2 icon and no icon.
        /// </summary>
        public void SetClusters(List<int> clusterIDs)
        {
            this.m_tStripClusters.DropDownItems.Clear();

            for (int j = 0; j < clusterIDs.Count; j++)
            {
                var tsMenuItem = new ToolStripMenuItem();
                if (clusterIDs[j] == 0)
                {
                    tsMenuItem.Image = Properties.Resources.PlotTStrip_ClusterNoise;
                }
                else if (clusterIDs[j] == 1)
                {
                    tsMenuItem.Image = Properties.Resources.PlotTStrip_Cluster1;
                }
                else if (clusterIDs[j] == 2)
                {
                    tsMenuItem.Image = Properties.Resources.PlotTStrip_Cluster2;
                }
                else if (clusterIDs[j] == 3)
                {
                    tsMenuItem.Image = Properties.Resources.PlotTStrip_ClusterMulti;
                }
                tsMenuItem.Tag = clusterIDs[j];
                tsMenuItem.Text = LanguageStrings.QC_Unit + clusterIDs[j];
                this.m_tStripClusters.DropDownItems.Add(tsMenuItem);
            }

            // On an empty list the button keeps its old image; otherwise it shows the first item's
            // icon without selecting that ID.
            if (this.m_tStripClusters.DropDownItems.Count > 0)
            {
                var item = this.m_tStripClusters.DropDownItems[0];
                this.m_tStripClusters.Image = item.Image;
            }
        }

        /// <summary>
        /// Updates the icon and closes the list before raising Cluster, so m_selectedClusterID is
        /// already set when listeners read it. A Tag that is not an int leaves the old ID in place.
        /// </summary>
        private void Ts_Cluster_DropDownItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            this.m_tStripClusters.Image = e.ClickedItem.Image;
            this.m_tStripClusters.HideDropDown();
            if (e.ClickedItem.Tag is int)
            {
                this.m_selectedClusterID = (int)e.ClickedItem.Tag;
            }
            this.EvtControl?.Invoke(this, new ControlEventArgs(enCommand.Cluster));
        }

        private void Ts_Forwards_Click(object sender, EventArgs e)
        {
            this.EvtControl?.Invoke(this, new ControlEventArgs(enCommand.StepForward));
        }

        private void Ts_Backwards_Click(object sender, EventArgs e)
        {
            this.EvtControl?.Invoke(this, new ControlEventArgs(enCommand.StepBackward));
        }

        /// <summary>
        /// Flips m_isRunning, then sets the tooltip and image to match the new state and raises
        /// Start or Stop accordingly.
        /// </summary>
        private void Ts_StartStop_Click(object sender, EventArgs e)
        {
            enCommand command = enCommand.Stop;
            if (this.m_isRunning)
            {
                this.m_isRunning = false;
                command = enCommand.Stop;
                this.m_tStripStartStopSorting.ToolTipText = LanguageStrings.QC_Button_Start;
            }
            else
            {
                this.m_isRunning = true;
                command = enCommand.Start;
                this.m_tStripStartStopSorting.ToolTipText = LanguageStrings.QC_Button_Stop;
            }
            this.m_tStripStartStopSorting.Image = m_isRunning ? Properties.Resources.PlotTStrip_Stop : Properties.Resources.PlotTStrip_StartSorting;
            this.EvtControl?.Invoke(this, new ControlEventArgs(command));
        }

        /// <summary>
        /// Acts only when the requested status differs from m_isRunning, and then runs the click
        /// handler, so EvtControl fires too. For example, running plus Stopped leads to a Stop
        /// event; a matching status does nothing.
        /// </summary>
        public void SetStartStop(enStartStopButtonStatus buttonStatus)
        {
            if ((this.m_isRunning && buttonStatus == enStartStopButtonStatus.Stopped) || (!this.m_isRunning && buttonStatus == enStartStopButtonStatus.Running))
            {
                this.Ts_StartStop_Click(this, new EventArgs());
            }
        }

        /// <summary>
        /// Peaks for a channel missing from traces are ignored. A peak is also dropped unless the
        /// trace is empty or its last X lies before the earlier timestamp minus one tick.
        /// </summary>
        public void AddPeak(int chID, long minTimeStamp, long minAmplitude, long maxTimeStamp, long maxAmplitude)
        {
            PlotChannelTrace trace;
            if (this.traces.ContainsKey(chID) == true)
            {
                trace = this.GetTrace(chID);
                // Example with tick 1 and factor 1: XLast 100, min at 105 and max at 103 gives 100
                // < 102, so the peak is added; with XLast 102 it is skipped.
                if (trace.Count == 0 || trace.XLast < (Math.Min(minTimeStamp, maxTimeStamp) - this.tick) * this.xAxisUnitFactor)
                {
                    // Whichever timestamp is earlier is added first, so X stays increasing; equal
                    // timestamps take this branch.
                    if (minTimeStamp >= maxTimeStamp)
                    {
                        trace.AddNull((maxTimeStamp - this.tick) * this.xAxisUnitFactor); // null vor peak in if Abfrage tick

                        trace.AddXY(maxTimeStamp * this.xAxisUnitFactor, maxAmplitude * this.yAxisUnitFactor);
                        trace.AddXY(minTimeStamp * this.xAxisUnitFactor, minAmplitude * this.yAxisUnitFactor);
                    }
                    else
                    {
                        trace.AddNull((minTimeStamp - this.tick) * this.xAxisUnitFactor); // null vor peak in if Abfrage tick

                        trace.AddXY(minTimeStamp * this.xAxisUnitFactor, minAmplitude * this.yAxisUnitFactor);
                        trace.AddXY(maxTimeStamp * this.xAxisUnitFactor, maxAmplitude * this.yAxisUnitFactor);
                    }
                }
            }
        }
    }
}
