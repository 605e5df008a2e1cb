/*
 * Drives the whole Windows Forms program from tests. Each test builds a MainForm, reads its
 * private Control through reflection, and then clicks menu items, invokes private panel and dialog
 * handlers, or sets private dialog fields. It checks task states, settings and the simulated
 * device afterwards. The constructor gives each test a fresh temporary folder as XDG_CONFIG_HOME,
 * and StartOnSimulatedDevice picks a device through BRANELOR_USB_SIMULATE before the form exists.
 * Dispose stops a still-running viability or experiment task, disposes the form and clears both
 * variables. Running tasks are awaited with bounded polling loops of 50 ms sleeps, and modal
 * message boxes are counted and closed by MessagesWhile's timer.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Branelor.CardioFileIO;
using Branelor.DataStream;
using Branelor.RawDataFileIO;
using Cardio2D;
using Xunit;
using Configuration = Branelor.CardioFileIO.Configuration;
using Control = Cardio2D.Control;

// Windows Forms under Mono takes one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Cardio2D.Tests
{
    /// <summary>
    /// The main program as it starts: MainForm builds Control, the panels and the data dock (need a display:
    /// xvfb-run). Each test has its own data folder (XDG_CONFIG_HOME).
    /// </summary>
    [Collection("MainProgram")]
    public class MainProgramTests : IDisposable
    {
        /// <summary>
        /// A new folder name for each test instance; xUnit builds a new instance per test, so no
        /// test sees another test's configuration or saved defaults.
        /// </summary>
        private readonly string home = Path.Combine(Path.GetTempPath(), "cardio2d-home-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Set by every test that builds a main form; Dispose uses it to stop running tasks and
        /// release the form.
        /// </summary>
        private MainForm form;

        public MainProgramTests()
        {
            Directory.CreateDirectory(home);
            // Must be set before any MainForm is built, because the program writes
            // Configuration.xml under this folder's Cardio2D subfolder.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", home);
        }

        public void Dispose()
        {
            if (form != null)
            {
                Control control = ControlOf(form);
                // If a viability or experiment task is still running, for example after a polling
                // loop gave up, the data source is stopped synchronously before the form is
                // disposed.
                if (control.IsTaskRunning(enTask.Viability) || control.IsTaskRunning(enTask.Experiment))
                    control.DataSource.SyncStop();
                form.Dispose();
            }
            // Both variables belong to the whole process, so clearing them keeps the next test
            // from inheriting this test's folder or device.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", null);
            Environment.SetEnvironmentVariable("BRANELOR_USB_SIMULATE", null);
        }

        /// <summary>
        /// Starts the program on the simulated device of the device stand-in, chosen with one 8x8 MEA per amplifier.
        /// </summary>
        private Control StartOnSimulatedDevice(string device, int meas)
        {
            // Set before the MainForm is constructed so that its device list holds the simulated
            // device; DeviceList.Single then requires exactly one entry.
            Environment.SetEnvironmentVariable("BRANELOR_USB_SIMULATE", device);
            form = new MainForm(new string[0]);
            Control control = ControlOf(form);
            // Device, routing and MEAs are changed only between starting and stopping the
            // acquisition setup task.
            control.Command(enTask.DataAcquisitionSetup, enCommand.Start);
            control.SetDevice(control.DataSource.DeviceList.Single());
            control.DataSource.ChannelRouting = enChannelRouting.Standard;
            // MEA IDs run from 1 to meas; with meas 0, as in the external STG test, no MEA is set.
            for (int id = 1; id <= meas; id++)
                control.Settings.MEAs.SetMEA(id, "MEA " + id, enLayout.MEA_8x8_200_30, control.Settings);
            control.Command(enTask.DataAcquisitionSetup, enCommand.Stop);
            return control;
        }

        /// <summary>
        /// Runs an action of a dialog and counts the message boxes it shows; each is modal, so a timer inside its loop
        /// closes it.
        /// </summary>
        private int MessagesWhile(Form dialog, Action action)
        {
            // The action runs on the UI thread and blocks inside a message box's own modal loop.
            // The Windows Forms timer still ticks inside that loop every 100 ms and closes each
            // open form other than the main form and the dialog, counting each one it finds. For
            // example, one error box shown by dialog.Close is found, closed and counted, giving 1.
            int messages = 0;
            var closer = new System.Windows.Forms.Timer { Interval = 100 };
            closer.Tick += (sender, e) =>
            {
                foreach (Form open in Application.OpenForms.Cast<Form>().Where(f => f != form && f != dialog).ToList())
                {
                    messages++;
                    open.Close();
                }
            };
            closer.Start();
            action();
            // Disposing the timer once the action returns stops further ticks from closing forms
            // that the test opens later.
            closer.Dispose();
            return messages;
        }

        private static Control ControlOf(MainForm mainForm)
        {
            // control is a private field of MainForm, read by reflection, so these tests depend on
            // that field name.
            return (Control)typeof(MainForm).GetField("control", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(mainForm);
        }

        private ToolStripMenuItem Menu(string name)
        {
            // Searches the whole menu tree, not only the top level. Single throws if no item or
            // more than one item has the name; experiment items are looked up by their
            // enExperiment names.
            return Items(form.MainMenuStrip.Items).Single(item => item.Name == name);
        }

        /// <summary>
        /// Depth-first, each control before its own children, so a panel nested anywhere in the
        /// form's layout is found.
        /// </summary>
        private static System.Collections.Generic.IEnumerable<System.Windows.Forms.Control> Descendants(System.Windows.Forms.Control parent)
        {
            foreach (System.Windows.Forms.Control child in parent.Controls)
            {
                yield return child;
                foreach (System.Windows.Forms.Control grandChild in Descendants(child))
                    yield return grandChild;
            }
        }

        private static System.Collections.Generic.IEnumerable<ToolStripMenuItem> Items(ToolStripItemCollection items)
        {
            // OfType skips separators and other non-menu items, while the walk still descends into
            // every menu item's drop-down.
            foreach (ToolStripMenuItem item in items.OfType<ToolStripMenuItem>())
            {
                yield return item;
                foreach (ToolStripMenuItem child in Items(item.DropDownItems))
                    yield return child;
            }
        }

        [Fact]
        public void SavedDefaultsAreRestored()
        {
            form = new MainForm(new string[0]);
            Control control = ControlOf(form);
            // Operator and experiment are set before saving, so the later changes to "second" and
            // Basic must be undone by the restore.
            control.Settings.GlobalLabBook.Operator = "first";
            Menu(enExperiment.Compound.ToString()).PerformClick();
            Menu("menuFileSaveDefaults").PerformClick();
            control.Settings.GlobalLabBook.Operator = "second";
            Menu(enExperiment.Basic.ToString()).PerformClick();

            Menu("menuFileRestoreDefaults").PerformClick();

            // Saving writes DefaultTemplateFile; restoring brings back the saved operator and
            // leaves the acquisition setup enabled.
            Assert.True(File.Exists(control.DefaultTemplateFile));
            Assert.Equal("first", control.Settings.GlobalLabBook.Operator);
            Assert.Equal(enTaskState.Enabled, control.GetTaskState(enTask.DataAcquisitionSetup));
            // the control panel offers the restored experiment
            PanelControl panel = Descendants(form).OfType<PanelControl>().Single();
            Assert.Contains(panel.Controls.OfType<PanelControlItem>(), item => item.GUIItem == PanelControl.enGUIItem.Compound);
            Assert.DoesNotContain(panel.Controls.OfType<PanelControlItem>(), item => item.GUIItem == PanelControl.enGUIItem.Basic);
        }

        [Fact]
        public void ExperimentMenuSetsTheExperiment()
        {
            form = new MainForm(new string[0]);

            Menu(enExperiment.Compound.ToString()).PerformClick();

            Assert.Equal(enExperiment.Compound, ControlOf(form).Settings.Experiment.Experiment);
            // The item is looked up again and must now carry the check mark.
            Assert.True(Menu(enExperiment.Compound.ToString()).Checked);
        }

        [Fact]
        public void WithoutADeviceOnlyTheAcquisitionSetupIsOffered()
        {
            // With -PowerUser the configuration menu item is available. Without a device or a
            // simulation configuration, only the acquisition setup is enabled.
            form = new MainForm(new[] { "-PowerUser" });
            Control control = ControlOf(form);

            Assert.Equal(enTaskState.Disabled, control.GetTaskState(enTask.Experiment));
            Assert.Equal(enTaskState.Enabled, control.GetTaskState(enTask.DataAcquisitionSetup));
            Assert.True(Menu("menuSettingsConfiguration").Available);
            // Starting the program writes Configuration.xml into the Cardio2D folder under
            // XDG_CONFIG_HOME and creates the log folder.
            Assert.True(File.Exists(Path.Combine(home, "Cardio2D", "Configuration.xml")));
            Assert.True(Directory.Exists(control.ApplicationSettings.FileLocations.LogPath));
        }

        [Fact]
        public void AcquisitionSetupIsRefusedWhileAnExperimentRuns()
        {
            Directory.CreateDirectory(Path.Combine(home, "Cardio2D"));
            // The configuration is written before the form is built and turns on simulation with a
            // replay file from AcquisitionTests.WriteReplayFile, so the program starts with a data
            // source and no USB device.
            new Configuration { FileName = Path.Combine(home, "Cardio2D", "Configuration.xml"), Simulate = true, SimulateFile = AcquisitionTests.WriteReplayFile(home, 0) }.Write();
            form = new MainForm(new string[0]);
            Control control = ControlOf(form);
            control.Command(enTask.DataAcquisitionSetup, enCommand.Start);
            // This MEA uses ID 0, unlike the 1-based IDs of StartOnSimulatedDevice.
            control.Settings.MEAs.SetMEA(0, "MEA A", enLayout.MEA_8x8_200_30, control.Settings);
            control.Command(enTask.DataAcquisitionSetup, enCommand.Stop);
            Assert.Equal(enTaskState.Enabled, control.GetTaskState(enTask.Experiment));

            control.Command(enTask.Experiment, enCommand.Start);
            // Requesting the acquisition setup while the experiment runs has no effect: the
            // experiment keeps running, and the setup and viability tasks are disabled.
            control.Command(enTask.DataAcquisitionSetup, enCommand.Start);

            Assert.True(control.IsTaskRunning(enTask.Experiment));
            Assert.Equal(enTaskState.Disabled, control.GetTaskState(enTask.DataAcquisitionSetup));
            Assert.Equal(enTaskState.Disabled, control.GetTaskState(enTask.Viability));

            control.Command(enTask.Experiment, enCommand.Stop);
            // Stopping is not immediate. The loop polls up to 100 times at 50 ms, about 5 s, and
            // the assertion after it fails if the experiment never becomes enabled again.
            for (int i = 0; i < 100 && control.GetTaskState(enTask.Experiment) != enTaskState.Enabled; i++)
                Thread.Sleep(50);
            Assert.Equal(enTaskState.Enabled, control.GetTaskState(enTask.Experiment));
            Assert.Equal(enTaskState.Enabled, control.GetTaskState(enTask.DataAcquisitionSetup));
        }
    
        [Theory]
        [InlineData("MEA2100", 1)]
        [InlineData("MEA2100-2x60", 2)]     // two amplifiers, two data queues
        public void ViabilityRunsOnTheSimulatedDevice(string device, int meas)
        {
            StartOnSimulatedDevice(device, meas);
            Menu("menuFileSaveDefaults").PerformClick();    // a restart on the saved defaults maps the device's MEAs
            // The first form is disposed and a new one is built on the same home folder, so the
            // second start reads the saved defaults.
            form.Dispose();
            Thread.Sleep(1000);                             // the session log is named by the second
            form = new MainForm(new string[0]);
            Control control = ControlOf(form);
            // After the restart the data source reports MEA IDs 1 to meas, for example 1 and 2 for
            // the two-amplifier device.
            Assert.Equal(Enumerable.Range(1, meas), control.Settings.DataSource.GetMEAIDs().OrderBy(id => id));
            // Both arrays have meas + 1 entries so that a 1-based MEA ID indexes them directly;
            // entry 0 stays unused, which is why the checks skip it.
            int[] packets = new int[meas + 1];
            var electrodes = new System.Collections.Generic.HashSet<int>[meas + 1];
            for (int id = 1; id <= meas; id++)
            {
                // A per-iteration copy, because a for loop's variable is shared by every lambda
                // that captures it.
                int meaID = id;
                electrodes[meaID] = new System.Collections.Generic.HashSet<int>();
                control.GetAllMEAs()[meaID].EvtRawData += e =>
                {
                    // Raw data events can arrive from data queue threads, so the sets are filled
                    // under a lock and the counts use Interlocked.
                    lock (electrodes) electrodes[meaID].UnionWith(e.RawDataPacket.Data.Keys);
                    Interlocked.Increment(ref packets[meaID]);
                };
            }

            control.Command(enTask.Viability, enCommand.Start);
            // Waits until every MEA has delivered at least three packets, for at most 100 polls of
            // 50 ms.
            for (int i = 0; i < 100 && packets.Skip(1).Min() < 3; i++)
                Thread.Sleep(50);
            control.Command(enTask.Viability, enCommand.Stop);
            for (int i = 0; i < 100 && control.GetTaskState(enTask.Viability) != enTaskState.Enabled; i++)
                Thread.Sleep(50);

            Assert.True(packets.Skip(1).Min() >= 3);
            Assert.Equal(enTaskState.Enabled, control.GetTaskState(enTask.Viability));
            for (int id = 1; id <= meas; id++)      // every electrode of the layout delivers
                Assert.Equal(control.Settings.MEAs[id].MEA.ChIDs.OrderBy(ch => ch), electrodes[id].OrderBy(ch => ch));
        }
    
        [Fact]
        public void ExternalTriggerBitsSwitchAnExperimentOnTheSimulatedDevice()
        {
            Control control = StartOnSimulatedDevice("MEA2100", 1);
            control.Configuration.Record = false;
            PropertyExternalTriggerConfig config = control.Settings.Experiment.ExternalTriggerConfig;
            using (var basic = new DlgBasicSettings(control))     // offered with the device's digital channel
            {
                basic.Show();
                ((ComboBox)typeof(DlgBasicSettings).GetField("comboBoxTrigger", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(basic)).SelectedItem = "External Trigger";
                basic.AcceptButton.PerformClick();
            }
            // Start is bit 0 (value 1), measurement phase is bit 2 (value 4), and end is bit 3
            // (value 8). The end reacts to a falling edge.
            config.AssignTriggerToProperty(config.StartExperiment, "Bit 0");
            config.AssignTriggerToProperty(config.StartMeasurementPhase, "Bit 2");
            config.AssignTriggerToProperty(config.EndExperiment, "Bit 3");
            config.EndExperiment.Edge = PropertyDigitalTrigger.enEdge.Falling;
            Branelor.Usb.SimulatedDevice device = Branelor.Usb.SimulatedDevice.Instance;
            // Bit 3 is held high from the outset so that its later drop to 0 is the falling edge
            // that ends the experiment.
            device.DigitalIn = 8;

            control.Command(enTask.Experiment, enCommand.Start);
            Thread.Sleep(500);
            // With only the end bit set, the experiment waits in StandBy.
            Assert.Equal(enTaskState.StandBy, control.GetTaskState(enTask.Experiment));
            device.DigitalIn = 8 | 4;       // the measurement bit counts only after the start bit
            Thread.Sleep(500);
            Assert.Equal(enTaskState.StandBy, control.GetTaskState(enTask.Experiment));
            // Raising bit 0 starts the experiment, and the loop waits for CurrentRecordingID to
            // reach 0.
            device.DigitalIn = 8 | 1;
            for (int i = 0; i < 100 && control.CurrentRecordingID < 0; i++)
                Thread.Sleep(50);
            // Dropping bit 0 and raising bit 2 starts the measurement phase, and the loop waits
            // for recording 1.
            device.DigitalIn = 8 | 4;
            for (int i = 0; i < 100 && control.CurrentRecordingID < 1; i++)
                Thread.Sleep(50);
            device.DigitalIn = 0;           // the end bit falls
            for (int i = 0; i < 100 && control.GetTaskState(enTask.Experiment) != enTaskState.Enabled; i++)
                Thread.Sleep(50);

            // Exactly two recordings are expected: 0 from the start bit and 1 from the measurement
            // bit.
            Assert.Equal(new[] { 0, 1 }, control.Settings.Experiment.InfoRecordings.Select(r => r.RecordingID));
            Assert.Equal(enTaskState.Enabled, control.GetTaskState(enTask.Experiment));
        }
    
        [Fact]
        public void BasicSwitchesTheRecordingsOfAnExperimentFromTheFirstStart()
        {
            Control control = StartOnSimulatedDevice("MEA2100", 1);
            control.Configuration.Record = false;
            PanelControl panel = Descendants(form).OfType<PanelControl>().Single();
            // The panel's private click handler, invoked by reflection with a null sender and null
            // arguments.
            MethodInfo basic = typeof(PanelControl).GetMethod("OnManualClick", BindingFlags.Instance | BindingFlags.NonPublic);

            control.Command(enTask.Experiment, enCommand.Start);
            // Each click moves to the next recording. The first gives recording 0 and the second
            // gives recording 1, and the loop waits for each before the next click.
            for (int recording = 0; recording <= 1; recording++)
            {
                basic.Invoke(panel, new object[] { null, null });
                for (int i = 0; i < 100 && control.CurrentRecordingID < recording; i++)
                    Thread.Sleep(50);
            }
            control.Command(enTask.Experiment, enCommand.Stop);
            for (int i = 0; i < 100 && control.GetTaskState(enTask.Experiment) != enTaskState.Enabled; i++)
                Thread.Sleep(50);

            Assert.Equal(new[] { 0, 1 }, control.Settings.Experiment.InfoRecordings.Select(r => r.RecordingID));
        }
    
        [Theory]
        [InlineData(enSwitchRecordingTrigger.Manual)]           // the panel ends the test phases and stops
        [InlineData(enSwitchRecordingTrigger.ManualOrTimer)]    // the timer switches and stops, the panel's clicks do nothing
        public void CompoundSeriesRecordsItsPhasesAndStopsAfterTheLastDose(enSwitchRecordingTrigger trigger)
        {
            Control control = StartOnSimulatedDevice("MEA2100", 1);
            control.Configuration.Record = false;
            Menu(enExperiment.Compound.ToString()).PerformClick();
            // Two doses, stored as 0 and 1000, as the last assertion shows.
            control.Settings.Experiment.SeriesAS = "0 pM, 1 nM";
            control.Settings.Experiment.SwitchRecordingTrigger = trigger;
            control.Settings.Experiment.TimerDurationAS = "1 s";
            // With the apply phase recorded, each dose yields two recordings, so two doses give
            // four.
            control.Settings.Experiment.RecordApplyPhase = true;
            PanelControl panel = Descendants(form).OfType<PanelControl>().Single();
            MethodInfo compound = typeof(PanelControl).GetMethod("OnPerfuseClick", BindingFlags.Instance | BindingFlags.NonPublic);

            control.Command(enTask.Experiment, enCommand.Start);
            // The last recording that received a click, so each odd recording is clicked exactly
            // once.
            int clicked = -1;
            // Up to 300 polls of 50 ms, about 15 s, ending early once the experiment has stopped
            // by itself after the last dose.
            for (int i = 0; i < 300 && control.GetTaskState(enTask.Experiment) != enTaskState.Enabled; i++)
            {
                int recording = control.CurrentRecordingID;
                // Clicks go to recordings 1 and 3, the second of each dose's pair.
                if (recording % 2 == 1 && recording != clicked)
                {
                    compound.Invoke(panel, new object[] { null, null });
                    clicked = recording;
                }
                Thread.Sleep(50);
            }

            Assert.Equal(enTaskState.Enabled, control.GetTaskState(enTask.Experiment));
            Assert.Equal(new[] { 0, 1, 2, 3 }, control.Settings.Experiment.InfoRecordings.Select(r => r.RecordingID));
            // Recordings 0 and 1 carry dose 0, and recordings 2 and 3 carry 1000, the value stored
            // for 1 nM.
            Assert.Equal(new long[] { 0, 0, 1000, 1000 }, control.Settings.Experiment.InfoRecordings.Select(r => r.Dose));
        }
    
        [Fact]
        public void StimulationOnTheSimulatedDeviceIsDownloadedStartedAndStopped()
        {
            Control control = StartOnSimulatedDevice("MEA2100", 1);
            Stimulator2100 stimulator = control.Stimulator2100;
            // One list of three points is reused for all three pulse arguments of SetStimulus.
            var pulse = new System.Collections.Generic.List<Branelor.StimulationTool.DataPoint> { new Branelor.StimulationTool.DataPoint(1000, 100), new Branelor.StimulationTool.DataPoint(1000, -100), new Branelor.StimulationTool.DataPoint(98000, 0) };

            stimulator.SetStimulus(1, pulse, pulse, pulse, true);
            // The download must succeed before Start. Start sets the Stimulate setting, and
            // StopStimulation clears it again.
            Assert.True(stimulator.DownloadStimulus(1));
            stimulator.Start(new System.Collections.Generic.List<int> { 1 });
            Assert.True(control.Settings.Stimulate2100.Stimulate);
            control.StopStimulation();

            Assert.False(control.Settings.Stimulate2100.Stimulate);
        }
    
        [Fact]
        public void LabBookValuesReachTheSavedTemplate()
        {
            form = new MainForm(new string[0]);
            Control control = ControlOf(form);
            using (var dialog = new DlgLabbook(control))
            {
                ((TextBox)typeof(DlgLabbook).GetField("textBoxOperator", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(dialog)).Text = "operator of the lab book";
                typeof(DlgLabbook).GetMethod("OnButtonCloseClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(dialog, new object[] { null, EventArgs.Empty });
            }
            string template = Path.Combine(home, "template.xml");
            control.Settings.WriteTemplate(template);
            // Cleared before loading, so the assertion below passes only if the template carried
            // the value.
            control.Settings.GlobalLabBook.Operator = "";

            Assert.True(control.LoadFromTemplate(template, false));

            Assert.Equal("operator of the lab book", control.Settings.GlobalLabBook.Operator);
        }
    
        [Fact]
        public void CompoundSettingsTakeADoseSeriesAndRefuseAMalformedOne()
        {
            form = new MainForm(new string[0]);
            Control control = ControlOf(form);
            var dialog = new DlgCompoundSettings(control);
            TextBox series = (TextBox)typeof(DlgCompoundSettings).GetField("textBoxSeries", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(dialog);
            dialog.Show();
            // The series is taken when the dialog closes: 0 pM, 1 nM and 3 µM become 0, 1000 and
            // 3000000.
            series.Text = "0 pM, 1 nM, 3 µM";
            dialog.Close();
            Assert.Equal(new long[] { 0, 1000, 3000000 }, control.Settings.Experiment.Series);

            // A form shown with Show is disposed when it closes, so a new instance is needed for
            // the second case.
            dialog = new DlgCompoundSettings(control);
            series = (TextBox)typeof(DlgCompoundSettings).GetField("textBoxSeries", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(dialog);
            dialog.Show();
            // "parsecs" is not a concentration unit, so closing is refused.
            series.Text = "1 nM, 3 parsecs";

            // Close shows one message box, the dialog stays open, and the earlier series is kept.
            Assert.Equal(1, MessagesWhile(dialog, dialog.Close));
            Assert.True(dialog.Visible);
            Assert.Equal(new long[] { 0, 1000, 3000000 }, control.Settings.Experiment.Series);
            // The dialog never closed, so it is disposed here.
            dialog.Dispose();
        }

        [Fact]
        public void ExternalStgDialogDownloadsStartsAndStopsThePulse()
        {
            // No MEA is set for this device; only its external STG is used.
            Control control = StartOnSimulatedDevice("ME2100+STG", 0);
            PanelControl panel = Descendants(form).OfType<PanelControl>().Single();
            // The handler opens the external STG dialog without blocking, so the dialog can then
            // be found among the open forms.
            typeof(PanelControl).GetMethod("OnStimulateClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(panel, new object[] { null, null });
            DlgStimulusExtSTG dialog = Application.OpenForms.OfType<DlgStimulusExtSTG>().Single();
            // Reads one of the dialog's private text boxes by field name.
            TextBox Input(string name) => (TextBox)typeof(DlgStimulusExtSTG).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(dialog);
            Button start = (Button)typeof(DlgStimulusExtSTG).GetField("buttonStart", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(dialog);
            Input("textBoxFirstAmplitude").Text = "500 mV";
            Input("textBoxFirstDuration").Text = "1 ms";
            Input("textBoxInterval").Text = "1 s";
            Branelor.Usb.SimulatedDevice stg = Branelor.Usb.SimulatedDevice.Instance;

            Assert.False(Input("textBoxSecondAmplitude").Enabled);                          // symmetric: the first phase mirrored
            start.PerformClick();
            Assert.Equal(1u, stg.StgRunning);                                                // channel 1 runs
            Assert.Equal(new ushort[] { 500, 0x8000 | 500, 0 }, stg.StgChannelData[0].Data);  // mV steps, sign bit
            // 1 ms gives 1000 for each of the two phases and 1 s gives 1000000, so durations are
            // counted in microseconds.
            Assert.Equal(new ulong[] { 1000, 1000, 1000000 }, stg.StgChannelData[0].Duration);
            // A second click on the same button stops the pulse.
            start.PerformClick();
            Assert.Equal(0u, stg.StgRunning);

            // An empty amplitude makes Start show one message box, keeps the STG stopped and
            // leaves the button labelled Start.
            Input("textBoxFirstAmplitude").Text = "";
            Assert.Equal(1, MessagesWhile(dialog, start.PerformClick));
            Assert.Equal(0u, stg.StgRunning);
            Assert.Equal("Start", start.Text);
            dialog.Dispose();
        }

        [Fact]
        public void EveryDialogOfTheMenusAndThePanelOpens()
        {
            // Power-user mode and an MEA with ID 0 are set up first, because the MEA-bound
            // analyzer and lab book dialogs take GetAllMEAs()[0].
            form = new MainForm(new[] { "-PowerUser" });
            Control control = ControlOf(form);
            control.Settings.MEAs.SetMEA(0, "MEA A", enLayout.MEA_8x8_200_30, control.Settings);
            var dialogs = new Form[]
            {
                new DlgConfiguration(control), new DlgDataAcquisitionSettings(control), new DlgLocationSettings(control),
                new DlgAbout(control), new DlgOffsetCorrection(control), new DlgBasicSettings(control), new DlgCompoundSettings(control),
                new DlgAnalyzerSettings(control), new DlgAnalyzerSettings(control.GetAllMEAs()[0]), new DlgLabbook(control),
                new DlgLabbook(control.GetAllMEAs()[0]), new DlgStimulusExtSTG(control), new DlgStimulusMEA2100(control.StimulationTool.SelectionView),
            };

            foreach (Form dialog in dialogs)
            {
                dialog.Show();
                // Lets the shown dialog process its pending messages before the check; the type
                // name labels a failing assertion.
                Application.DoEvents();
                Assert.True(dialog.Visible, dialog.GetType().Name);
                dialog.Dispose();
            }
        }

        [Fact]
        public void OverwriteKeepsTheExistingFileNameAfterAnotherWasTyped()
        {
            // The existing file name in the home folder is "recording".
            using (var dialog = new DlgFileNameConflict(home, "recording", DlgFileNameConflict.enArrayDenomination.MEA))
            {
                T Field<T>(string name) => (T)typeof(DlgFileNameConflict).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(dialog);
                dialog.Show();
                Field<TextBox>("textBoxNewFileName").Text = "other";
                // The Leave handler is invoked directly because no focus change happens in the
                // test; it takes in the typed name.
                typeof(DlgFileNameConflict).GetMethod("OnTextBoxNewFileNameLeave", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(dialog, new object[] { null, EventArgs.Empty });
                // Choosing overwrite after typing another name must discard "other" and keep the
                // existing name.
                Field<RadioButton>("radioButtonOverwrite").Checked = true;
                Field<Button>("buttonApply").PerformClick();

                Assert.Equal(DialogResult.OK, dialog.DialogResult);
                Assert.Equal("recording", dialog.FileName);
            }
        }
    }
}
