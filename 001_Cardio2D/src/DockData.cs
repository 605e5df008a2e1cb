/*
 * The data dock of the main window: one tab per selected MEA, following Control's EvtAddMEA and
 * EvtRemoveMEA, and a summary tab with the latency maps of all MEAs when the summary page is
 * enabled. An MEA's tab shows the electrode grid (heartbeat blinks), the raw data traces and the
 * propagation map that its ControlMEA produces, and a toolbar opening the MEA's analyzer settings,
 * lab book and stimulation dialogs.
 */
using Branelor.CardioFileIO;
using CardioPlots;
using CardioPlots.MEA;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Cardio2D
{
    internal class DockData : UserControl
    {
        private readonly Control control;
        private readonly TabControl tabControl = new TabControl { Dock = DockStyle.Fill };
        private readonly Dictionary<int, MEAPage> pages = new Dictionary<int, MEAPage>();
        private readonly DockSummaryPage summary;
        private readonly TabPage summaryTab = new TabPage("Summary");

        public DockData(Control control)
        {
            this.control = control;
            Controls.Add(tabControl);

            summary = new DockSummaryPage(control) { Dock = DockStyle.Fill };
            summaryTab.Controls.Add(summary);
            summary.EvtMeaClicked += e => SelectTab(e.MEAID);
            summary.EvtSelectionChanged += e => control.Settings.MEAs.Select(e.MEAID, e.Selected);

            control.EvtAddMEA += e => OnUiThread(() => AddPage(e.CtrlMEA));
            control.EvtRemoveMEA += e => OnUiThread(() => RemovePage(e.CtrlMEA.MEAID));
            control.EvtStateSwitch += e => OnUiThread(() => OnControlEvtStateSwitch(e));
            tabControl.SelectedIndexChanged += (s, e) =>
            {
                if (tabControl.SelectedTab?.Tag is int meaID)
                    summary.SetFocused(meaID);
            };
        }

        /// <summary>
        /// Shows or hides the summary tab.
        /// </summary>
        public bool EnableSummaryPage
        {
            set
            {
                if (value && !tabControl.TabPages.Contains(summaryTab))
                    tabControl.TabPages.Insert(0, summaryTab);
                else if (!value && tabControl.TabPages.Contains(summaryTab))
                    tabControl.TabPages.Remove(summaryTab);
                control.Settings.SummaryPage.Enabled = value;
            }
        }

        public bool SummaryPageActivated => tabControl.TabPages.Contains(summaryTab);

        public void SelectTab(int meaID)
        {
            if (pages.ContainsKey(meaID))
            {
                tabControl.SelectedTab = pages[meaID].Tab;
                summary.SetFocused(meaID);
            }
        }

        private void OnUiThread(Action action)
        {
            if (InvokeRequired)
                Invoke(action);
            else
                action();
        }

        private void OnControlEvtStateSwitch(Control.StateSwitchEventArgs e)
        {
            summary.MeaSelectionEnabled = !control.IsTaskRunning(enTask.Experiment) && !control.IsTaskRunning(enTask.Viability);
            if (e.Task == enTask.DataAcquisitionSetup && e.TaskState == enTaskState.Finished)
                summary.SetChipCountAndRouting(DeviceHelper.GetChipCountFromMeaConnectors(control.Settings.DataSource.MEAConnectors), control.Settings.DataSource.ChannelRouting);
        }

        private void AddPage(ControlMEA ctrlMEA)
        {
            RemovePage(ctrlMEA.MEAID);
            MEAPage page = new MEAPage(control, ctrlMEA);
            pages[ctrlMEA.MEAID] = page;
            tabControl.TabPages.Add(page.Tab);
        }

        private void RemovePage(int meaID)
        {
            MEAPage page;
            if (pages.TryGetValue(meaID, out page))
            {
                tabControl.TabPages.Remove(page.Tab);
                page.Dispose();
                pages.Remove(meaID);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                summary.Dispose();
                foreach (MEAPage page in pages.Values.ToList())
                    page.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The tab of one MEA: its panels, fed by the MEA's engine.
        /// </summary>
        private class MEAPage : IDisposable
        {
            private readonly ControlMEA ctrlMEA;
            private readonly PanelMEAControl meaControl;
            private readonly PanelRawData rawData;
            private readonly PanelColorMap colorMap;

            public TabPage Tab { get; private set; }

            public MEAPage(Control control, ControlMEA ctrlMEA)
            {
                this.ctrlMEA = ctrlMEA;
                Tab = new TabPage(ctrlMEA.MEAName) { Tag = ctrlMEA.MEAID };
                PropertyMEA mea = ctrlMEA.Settings.MEA;

                meaControl = new PanelMEAControl(new PropertyPanelMEAControl()) { Dock = DockStyle.Fill };
                rawData = new PanelRawData(new PropertyPanelRawData()) { Dock = DockStyle.Fill };
                colorMap = new PanelColorMap(new PropertyPanelColorMap()) { Dock = DockStyle.Fill };
                meaControl.SetGridLayout(mea.GridColumns, mea.GridRows);
                rawData.SetGridLayout(mea.GridColumns, mea.GridRows);
                foreach (PropertyChannel channel in mea.Channels.Values)
                {
                    meaControl.AddChannel(channel.ID, channel.Name, channel.DisplayGridColumn, channel.DisplayGridRow, true, channel.ClusterID);
                    rawData.AddChannel(channel.ID, channel.Name, channel.DisplayGridColumn, channel.DisplayGridRow);
                }
                rawData.SetTick(control.Settings.DataSource.Tick);
                rawData.SetSignal(control.Settings.DataSource.ConversionFactor);

                ToolStrip toolStrip = new ToolStrip { Dock = DockStyle.Top, GripStyle = ToolStripGripStyle.Hidden };
                toolStrip.Items.Add(new ToolStripButton("Analyze", Properties.Resources.ToolbarAnalyze, (s, e) => new DlgAnalyzerSettings(ctrlMEA).ShowDialog()));
                toolStrip.Items.Add(new ToolStripButton("Lab Book", Properties.Resources.ToolbarLabbook, (s, e) => new DlgLabbook(ctrlMEA).ShowDialog()));
                toolStrip.Items.Add(new ToolStripButton("Stimulate", Properties.Resources.ToolbarStimulate, (s, e) => ShowStimulation(control)));

                SplitContainer left = new SplitContainer { Dock = DockStyle.Fill, Orientation = Orientation.Horizontal };
                left.Panel1.Controls.Add(meaControl);
                left.Panel2.Controls.Add(colorMap);
                SplitContainer split = new SplitContainer { Dock = DockStyle.Fill };
                split.Panel1.Controls.Add(left);
                split.Panel2.Controls.Add(rawData);
                Tab.Controls.Add(split);
                Tab.Controls.Add(toolStrip);

                colorMap.EvtControl += (s, e) => OnColorMapControl(control, e.Command);
                ctrlMEA.EvtRawData += OnRawData;
                ctrlMEA.EvtModifySignal += OnModifySignal;
                ctrlMEA.Analyzer.EvtHBDetected += OnHBDetected;
                ctrlMEA.MapCreator.EvtNewMap += OnNewMap;
                ctrlMEA.MapCreator.EvtNewLegend += OnNewLegend;
            }

            private static void ShowStimulation(Control control)
            {
                Form dialog = DeviceHelper.IsStg2100(control.Settings.DataSource)
                    ? (Form)new DlgStimulusMEA2100(control.StimulationTool.SelectionView)
                    : new DlgStimulusExtSTG(control);
                dialog.Show();
            }

            /// <summary>
            /// The movie button of the map panel records the propagation maps into the results folder.
            /// </summary>
            private void OnColorMapControl(Control control, PanelColorMap.enCommand command)
            {
                if (command == PanelColorMap.enCommand.RecordOn)
                {
                    string file = System.IO.Path.Combine(control.ApplicationSettings.FileLocations.ResultsPath,
                        ctrlMEA.Settings.LabBook.FileName + "_" + ctrlMEA.MEAName + "_propagation.avi");
                    Size size = colorMap.InteractivePictureBox.Size;
                    ctrlMEA.MovieRecorder.Start(file, Math.Max(size.Width, 16), Math.Max(size.Height, 16), true);
                    colorMap.MovieRecordingOn = true;
                }
                else if (command == PanelColorMap.enCommand.RecordOff)
                {
                    ctrlMEA.MovieRecorder.Stop();
                    colorMap.MovieRecordingOn = false;
                    colorMap.MovieFinished();
                }
            }

            private void OnUi(Action action)
            {
                if (Tab.IsHandleCreated && Tab.InvokeRequired)
                    Tab.BeginInvoke(action);
                else if (!Tab.InvokeRequired)
                    action();
            }

            private void OnRawData(ControlMEA.RawDataEventArgs e)
            {
                OnUi(() =>
                {
                    foreach (var chunk in e.RawDataPacket.Data.Values)
                        rawData.NewRawDataSegment(chunk.ID, chunk.Data);
                    meaControl.DataSync();
                });
            }

            private void OnModifySignal(object sender, PropertyDataSource.ModifySignalEventArgs e)
            {
                OnUi(() =>
                {
                    rawData.SetTick(e.Tick);
                    rawData.SetSignal(e.ConversionFactor);
                });
            }

            private void OnHBDetected(object sender, CardioInstruments.Analyzer.HBDetectedEventArgs e)
            {
                OnUi(() => meaControl.HBDetected(e.Heartbeat.ChID));
            }

            private void OnNewMap(object sender, IxvoVex.MapCreator.NewMapEventArgs e)
            {
                Bitmap map = new Bitmap(e.Map);
                OnUi(() => colorMap.SetColorMap(map, e.TimeStamp));
            }

            private void OnNewLegend(object sender, IxvoVex.MapCreator.NewLegendEventArgs e)
            {
                Bitmap legend = new Bitmap(e.Legend);
                OnUi(() => colorMap.SetColorMapLegend(legend));
            }

            public void Dispose()
            {
                ctrlMEA.EvtRawData -= OnRawData;
                ctrlMEA.EvtModifySignal -= OnModifySignal;
                ctrlMEA.Analyzer.EvtHBDetected -= OnHBDetected;
                ctrlMEA.MapCreator.EvtNewMap -= OnNewMap;
                ctrlMEA.MapCreator.EvtNewLegend -= OnNewLegend;
                Tab.Dispose();
            }
        }
    }
}
