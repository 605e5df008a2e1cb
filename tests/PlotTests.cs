/*
 * Builds the application's plot panels in memory, creates their window handles and feeds them
 * data. It then checks the resulting traces, annotations, layout and events. Mouse input is
 * simulated by calling the controls' protected handlers through reflection. Show sizes a panel,
 * finds its single plot and paints it once before the test reads pixel positions or annotations.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using CardioPlots;
using CardioPlots.IOPlot;
using CardioPlots.MEA;
using Iocomp.Classes;
using Xunit;
using IocompPlot = Iocomp.Instrumentation.Plotting.Plot;

namespace Cardio2D.Tests
{
    using Control = System.Windows.Forms.Control;

    /// <summary>
    /// The plot panels of 006 on the Iocomp stand-in (need a display: xvfb-run).
    /// </summary>
    public class PlotTests
    {
        /// <summary>
        /// Walks depth-first and lazily, yielding each control before its children.
        /// </summary>
        private static IEnumerable<Control> All(Control parent)
        {
            foreach (Control child in parent.Controls)
            {
                yield return child;
                foreach (Control grandChild in All(child)) yield return grandChild;
            }
        }

        private static void Invoke(Control control, string method, EventArgs e)
        {
            // The handler is looked up with exactly the runtime type of e as its parameter, so the
            // EventArgs subtype passed must match the handler's signature.
            typeof(Control).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { e.GetType() }, null).Invoke(control, new object[] { e });
        }

        private static IocompPlot Show(Control panel)
        {
            // The size is set before the handle is created, so the layout uses it.
            panel.Size = new Size(600, 400);
            panel.CreateControl();
            // Single throws unless the panel holds exactly one plot.
            IocompPlot plot = All(panel).OfType<IocompPlot>().Single();
            // Paints the plot once into a throwaway bitmap; the image itself is not used.
            plot.DrawToBitmap(new Bitmap(plot.Width, plot.Height), new Rectangle(0, 0, plot.Width, plot.Height));
            return plot;
        }

        [Fact]
        public void RawDataShowsAPacketDownSampled()
        {
            var property = new PropertyPlotRawData();
            var panel = new RawDataZoom(property);
            panel.SetTick(50);                     // 20 kHz: 4 samples a point
            panel.SetSignal(1);
            panel.AddTrace(7, "E7", false, true);
            // 800 samples: every eighth is 100, the rest −100.
            int[] data = Enumerable.Range(0, 800).Select(i => i % 8 == 0 ? 100 : -100).ToArray();

            panel.NewRawDataSegment(7, 1000000, data);

            PlotChannelTrace trace = panel.GetTrace(7);
            // 800 samples at 4 samples a point give 200 points.
            Assert.Equal(200, trace.Count);
            Assert.Equal(1000000 * property.PlotAxisXUnitFactor, trace.XMin, 6);
            // The last raw sample lies 799 × 50 = 39,950 ticks after the first; the span may fall
            // short of that by up to 400 ticks.
            Assert.InRange((trace.XMax - trace.XMin) / property.PlotAxisXUnitFactor, 799 * 50 - 400, 799 * 50);
            // The 100 spikes, one in every eight samples, must still reach the trace maximum.
            Assert.Equal(100 * property.PlotAxisYUnitFactor, trace.YMax, 6);
        }

        [Fact]
        public void MEAControlLaysOutTheGridAndReportsASelection()
        {
            var panel = new PanelMEAControl(new PropertyPanelMEAControl());
            panel.SetGridLayout(8, 8);
            for (int i = 0; i < 60; i++)
            {
                // Channel i goes to column i % 8 and row i / 8, so 60 channels fill seven full
                // rows and part of the eighth.
                panel.AddChannel(i, "E" + i, i % 8, i / 8, false, 1);
            }
            panel.Size = new Size(400, 400);
            panel.CreateControl();
            var shown = new List<int>();
            panel.EvtShowChannelData += (s, e) => shown.Add(e.ChID);

            List<CardioPlots.MEA.Plot> plots = All(panel).OfType<CardioPlots.MEA.Plot>().ToList();
            CardioPlots.MEA.Plot channel12 = plots.Single(p => p.ID == 12);
            // The click at (5,5) lies inside plot 12.
            Invoke(channel12, "OnMouseClick", new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0));

            Assert.Equal(60, plots.Count);
            // Channel 12 is at column 4, row 1; channel 11 is one column to its left and channel 4
            // one row above.
            Assert.True(channel12.Left > plots.Single(p => p.ID == 11).Left);
            Assert.True(channel12.Top > plots.Single(p => p.ID == 4).Top);
            Assert.Equal(12, Assert.Single(shown));
            Assert.Equal(12, panel.ShowChannelDataChID);
        }

        [Fact]
        public void ColorMapPanelTakesAMapAndALegend()
        {
            var panel = new PanelColorMap(new PropertyPanelColorMap());
            var map = new Bitmap(120, 90);
            var legend = new Bitmap(30, 90);

            panel.SetColorMap(map, 5000);
            panel.SetColorMapLegend(legend);

            Assert.Equal(map.Size, panel.InteractivePictureBox.Size);
            Assert.Equal(5000, panel.InteractivePictureBox.CurrentTimeStamp);
            // The legend goes into the only picture box that is not the interactive one.
            Assert.Same(legend, All(panel).OfType<PictureBox>().Single(p => !(p is InteractivePictureBox)).Image);
        }

        [Fact]
        public void QTDeterminationReportsAManuallyMovedCursor()
        {
            var property = new PropertyPlotRawData();
            var panel = new QTDetermination(property);
            panel.SetTick(100);
            panel.SetSignal(1);
            panel.XMin = 0;
            panel.XSpan = 600000;
            // 6000 samples at tick 100 cover exactly the 600,000-tick view.
            panel.SetHBInterval(50000, Enumerable.Range(0, 6000).Select(i => Math.Sin(i / 100.0) * 100).ToArray());
            panel.SetTComponentTimeStamp(300000);
            var moves = new List<QTDetermination.QTIntervalManuallyChangedEventArgs>();
            panel.EvtQTIntervalManuallyChanged += (s, e) => moves.Add(e);
            IocompPlot plot = Show(panel);

            // ValueToPixels is non-public; it turns the T-component time, scaled to axis units,
            // into the cursor's pixel x.
            float x = (float)plot.XAxes[0].GetType().GetMethod("ValueToPixels", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(plot.XAxes[0], new object[] { 300000 * property.PlotAxisXUnitFactor });
            int y = plot.Height / 3;
            // Down, move 40 px right, up: a drag starting on the cursor.
            Invoke(plot, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, (int)x, y, 0));
            Invoke(plot, "OnMouseMove", new MouseEventArgs(MouseButtons.Left, 0, (int)x + 40, y, 0));
            Invoke(plot, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, (int)x + 40, y, 0));

            QTDetermination.QTIntervalManuallyChangedEventArgs move = Assert.Single(moves);
            // Dragging to the right must lengthen the QT interval beyond 300,000.
            Assert.True(move.QTInterval > 300000);
            Assert.True(panel.QTManuallyChanged);
        }

        [Fact]
        public void DoseResponsePlotShowsMeansWithScaledErrorBars()
        {
            var property = new PropertyPlotRawData();
            var panel = new DoseResponsePlot(property);
            panel.SetResults(new[]
            {
                new DoseResponseResult { RecordingID = 0, Dose = 0, MeanQT = 300000, StdDev = 10000, MinQT = 280000, MaxQT = 320000 },
                new DoseResponseResult { RecordingID = 2, Dose = 1000, MeanQT = 350000, StdDev = 20000, MinQT = 310000, MaxQT = 390000 },
            });
            panel.ZoomXAxis(new long[] { 0, 1000 });
            IocompPlot plot = Show(panel);

            PlotChannelTrace trace = panel.GetTrace(0);
            Assert.Equal(2, trace.Count);
            Assert.Equal(350000 * property.PlotAxisYUnitFactor, trace.GetY(1), 6);
            PlotAnnotationLine bar = plot.Annotations.OfType<PlotAnnotationLine>().Single(l => l.Visible && l.Point1X == trace.GetX(1));
            // The bar spans mean ± StdDev (350,000 ± 20,000), not MinQT to MaxQT.
            Assert.Equal(330000 * property.PlotAxisYUnitFactor, bar.Point1Y, 6);
            Assert.Equal(370000 * property.PlotAxisYUnitFactor, bar.Point2Y, 6);
            Assert.InRange(trace.GetY(1), plot.YAxes[0].Min, plot.YAxes[0].Min + plot.YAxes[0].Span);   // QT in ms on the Y axis

            panel.RemoveSingleResult(2);        // its point and its bar go
            Assert.Equal(1, trace.Count);
            Assert.DoesNotContain(bar, plot.Annotations);
            panel.RemoveSingleResult(0);        // the last one too
            Assert.Equal(0, trace.Count);
            // Only visibility is checked here, so hidden annotation lines may remain in the
            // collection.
            Assert.DoesNotContain(plot.Annotations.OfType<PlotAnnotationLine>(), l => l.Visible);
        }
    }
}
