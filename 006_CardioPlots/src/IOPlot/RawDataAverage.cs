/*
 * Shows averaged segments, one trace per recording, with downsampling off so every sample is
 * plotted at tick spacing. A bottom toolstrip offers a y-range picker that feeds YRange, a reset
 * button that calls ResetXYAxis and a button that toggles the Iocomp toolstrips. Each NewAverage
 * plots its data from preHBTime and appends the sample count to the trace name. ClearData puts the
 * plain labels back.
 */
using System;
using Iocomp.Instrumentation.Plotting;
using Iocomp.Classes;
using Iocomp.Types;


namespace CardioPlots.IOPlot
{
    /// <summary>
    /// for averages (no markers, no selection cursors ...)
    /// </summary>
    public class RawDataAverage : RawData
    {
        #region UI _ Elements
        System.Windows.Forms.ToolStripComboBox tscbScaleY;
        System.Windows.Forms.ToolStripButton tsbScalerYReset;
        System.Windows.Forms.ToolStripButton tsbToolbars;
        #endregion UI Elements

        public RawDataAverage(PropertyPlotRawData prop) : base(prop)
        {
            InitLocalUI();
        }
        /// <summary>
        /// initialize additional UI elements
        /// </summary>
        private void InitLocalUI()
        {
            // Toolbars
            DownSampling = false;
            // The returned strip id is what every AddToolStripItem call below uses to place its
            // item on this bottom strip.
            int id = AddToolStrip(System.Windows.Forms.DockStyle.Bottom, false);

            #region Scaler Y-Achse
            tscbScaleY = new System.Windows.Forms.ToolStripComboBox();
            tscbScaleY.ToolTipText = "Yakse Scalieren";
            foreach (string str in property.YRanges) {
                tscbScaleY.Items.Add(str);
            }
            // The selection is set before the handler is attached, so initializing it does not
            // call YRange. If property.YSelection matches no item, FindStringExact returns -1 and
            // nothing is selected.
            tscbScaleY.SelectedIndex = tscbScaleY.FindStringExact(property.YSelection);
            tscbScaleY.SelectedIndexChanged += tscbScaleY_SelectedIndexChanged;
            AddToolStripItem(id, this.tscbScaleY, defaultComboboxSize);

            tsbScalerYReset = new System.Windows.Forms.ToolStripButton();
            tsbScalerYReset.ToolTipText = "Skalierung Reset";
            tsbScalerYReset.Image = Properties.Resources.reset12x12;
            tsbScalerYReset.Click += new System.EventHandler(this.tsbReset_Click);
            AddToolStripItem(id, this.tsbScalerYReset);
            #endregion Scaler Y-Achse

            #region toolbars
            //+ Hide Button 12x12
            tsbToolbars = new System.Windows.Forms.ToolStripButton();
            tsbToolbars.ToolTipText = "Toolbars togglen";
            tsbToolbars.Image = Properties.Resources.planet12x12;
            tsbToolbars.Click += tsbToolbars_Click;
            AddToolStripItem(id, this.tsbToolbars);
            #endregion toolbars

            PlotLegend.Visible = true;

            // no limit to lower ...
            LimitMinLower = false;
        }

        private void tscbScaleY_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            YRange = ((System.Windows.Forms.ToolStripComboBox)sender).SelectedItem.ToString();
        }
        private void tsbReset_Click(object sender, System.EventArgs e)
        {
            this.ResetXYAxis();
        }
        private void tsbToolbars_Click(object sender, System.EventArgs e)
        {
            // Unchecked becomes Checked, while Checked and Indeterminate both become Unchecked.
            // The Iocomp toolstrips are shown only in the Checked state.
            switch (tsbToolbars.CheckState) {
                case System.Windows.Forms.CheckState.Unchecked:
                    tsbToolbars.CheckState = System.Windows.Forms.CheckState.Checked;
                    break;
                default:
                    tsbToolbars.CheckState = System.Windows.Forms.CheckState.Unchecked;
                    break;
            }
            IocompToolStripVisible = tsbToolbars.CheckState == System.Windows.Forms.CheckState.Checked;
        }

        public void NewAverage(int recordingID, long preHBTime, double[] data, int samples)
        {
            NewRawDataSegment(recordingID, preHBTime, data);
            // The data is plotted first, then the trace is renamed. With samples 12, the name
            // becomes the channel label followed by " (12x)".
            GetTrace(recordingID).Name = chLabels[recordingID] + " (" + samples.ToString() + "x)";
        }

        public void NewAverage(int recordingID, long preHBTime, long[] data, int samples)
        {
            NewRawDataSegment(recordingID, preHBTime, data);
            GetTrace(recordingID).Name = chLabels[recordingID] + " (" + samples.ToString() + "x)";
        }

        /// <summary>
        /// This hides the base method rather than overriding it. Callers holding a RawData
        /// reference therefore get the base version, and the trace names keep their counts.
        /// </summary>
        new public void ClearData()
        {
            base.ClearData();
            foreach (int chID in traces.Keys) {
                GetTrace(chID).Name = chLabels[chID];
            }
        }

        /// <param name="chID"></param>
        new public void ClearData(int chID)
        {
            // Acts only if chID is one of the trace keys, clearing that trace and restoring its
            // plain label. Any other ID does nothing.
            foreach (int recordingID in traces.Keys) {
                if (chID == recordingID) {
                    base.ClearData(chID);
                    GetTrace(chID).Name = chLabels[chID];
                    break;
                }
            }
        }
    }
}
