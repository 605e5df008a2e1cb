/*
 * A RawData plot for choosing a region. It enables downsampling and shows a green X-interval
 * cursor that starts at the property's timestamps, with the single X cursor hidden. A left toolbar
 * gets a pointer/zoom-box toggle, a reset-view button and a toggle for the Iocomp toolbar.
 * SetCursorXInterval moves the interval from code and can notify listeners.
 */
using Iocomp.Classes;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace CardioPlots.IOPlot
{
    public class RawDataROI : RawData
    {
        private ToolStripButton imgBtnStretch;
        private ToolStripButton imgBtnPointer;
        private ToolStripButton imgBtnIocompToolStrip;

        public RawDataROI(PropertyPlotRawData propPlotRawData)
            : base(propPlotRawData)
        {
            InitializeToolstripElements();
        }

        private void InitializeToolstripElements()
        {
            // Downsampling is switched on before the cursor and toolbar are set up.
            this.DownSampling = true;
            this.DownSampleRate = 5000;

            {
                this.BRANELORCursorXInterval.Visible = true;
                this.BRANELORCursorXInterval.UnitTypeX = Iocomp.Types.PlotUnitType.pixel;
                this.BRANELORCursorXInterval.UnitTypeWidth = Iocomp.Types.PlotUnitType.pixel;
                this.BRANELORCursorXInterval.Fill.Pen.Color = Color.Green;
                this.BRANELORCursorXInterval.Fill.Brush.SolidColor = Color.FromArgb(40, Color.Green);
                this.BRANELORCursorXInterval.Fill.Brush.Style = Iocomp.Types.PlotBrushStyle.Solid;
                // These replace the pixel unit types set a few lines above, so the interval's
                // position and width are in index units.
                this.BRANELORCursorXInterval.UnitTypeX = Iocomp.Types.PlotUnitType.index;
                this.BRANELORCursorXInterval.UnitTypeWidth = Iocomp.Types.PlotUnitType.index;

                // The interval starts at the two timestamps stored in the property object handed
                // to the constructor.
                this.CursorXIntervalX1 = property.CursorXIntervalTimeStamp1;
                this.CursorXIntervalX2 = property.CursorXIntervalTimeStamp2;

                {
                    // Only the interval cursor stays visible.
                    this.BRANELORCursorX.Visible = false;
                }
            }

            int tsPosition = this.AddToolStrip(DockStyle.Left, false);

            this.imgBtnPointer = new ToolStripButton();
            this.imgBtnPointer.ToolTipText = LanguageStrings.QC_Button_Pointer;
            this.imgBtnPointer.Image = Properties.Resources.PlotTStrip_Choose;
            this.imgBtnPointer.Click += this.imgBtnPointer_Click;
            this.AddToolStripItem(tsPosition, this.imgBtnPointer);

            this.imgBtnStretch = new ToolStripButton();
            this.imgBtnStretch.ToolTipText = LanguageStrings.QC_Button_ResetView;
            this.imgBtnStretch.Image = Properties.Resources.PlotTStrip_ResetView;
            this.imgBtnStretch.Click += this.imgBtnStretch_Click;
            this.AddToolStripItem(tsPosition, this.imgBtnStretch);

            this.imgBtnIocompToolStrip = new ToolStripButton();
            this.imgBtnIocompToolStrip.ToolTipText = LanguageStrings.QC_Button_ShowIocompToolStrip;
            this.imgBtnIocompToolStrip.Image = Properties.Resources.PlotTStrip_Arrow;
            this.imgBtnIocompToolStrip.Click += this.imgBtnIocompPlotToolStrip_Click;
            this.AddToolStripItem(tsPosition, this.imgBtnIocompToolStrip);
        }

        /// <summary>
        /// Fits X first, then Y, so all data comes into view.
        /// </summary>
        private void imgBtnStretch_Click(object sender, EventArgs e)
        {
            //alles vom Plot in den Sichtbaren Bereich bringen X und Y
            {
                this.ZoomToFitX();
                this.ZoomToFitY();
            }
        }

        /// <summary>
        /// Flips the button's check state and switches the plot's mode to match: checked enters
        /// zoom-box mode and unchecked returns to select mode. The button starts unchecked, so the
        /// first click enables the zoom box.
        /// </summary>
        private void imgBtnPointer_Click(object sender, EventArgs e)
        {
            CheckState checkState = this.imgBtnPointer.CheckState;
            if (checkState == CheckState.Checked)
            {
                this.imgBtnPointer.CheckState = CheckState.Unchecked;
                this.plot.ToolBarAdapter.DoButtonClickSelect();
            }
            else
            {
                this.imgBtnPointer.CheckState = CheckState.Checked;
                this.plot.ToolBarAdapter.DoButtonClickZoomBox();
            }
        }

        /// <summary>
        /// The Iocomp toolbar's visibility follows the button's new check state.
        /// </summary>
        private void imgBtnIocompPlotToolStrip_Click(object sender, EventArgs e)
        {
            CheckState checkState = this.imgBtnIocompToolStrip.CheckState;
            if (checkState == CheckState.Checked)
            {
                this.imgBtnIocompToolStrip.CheckState = CheckState.Unchecked;
                this.IocompToolStripVisible = false;
            }
            else
            {
                this.imgBtnIocompToolStrip.CheckState = CheckState.Checked;
                this.IocompToolStripVisible = true;
            }
        }

        /// <summary>
        /// Sets both ends in order x1 then x2. NotifyCursorChange runs only when notify is true, so
        /// with false the interval moves without any notification.
        /// </summary>
        public void SetCursorXInterval(long x1, long x2, bool notify)
        {
            this.CursorXIntervalX1 = x1;
            this.CursorXIntervalX2 = x2;

            if (notify)
            {
                this.NotifyCursorChange();
            }
        }
    }
}
