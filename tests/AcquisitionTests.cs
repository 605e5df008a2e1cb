/*
 * Runs the real main form in a process whose XDG_CONFIG_HOME points at a fresh temporary folder,
 * with a configuration that replays a generated raw data file instead of hardware. Each test calls
 * StartOnReplay first: it writes the synthetic file and configuration, builds MainForm, takes its
 * private control by reflection and adds one 8x8 MEA through the DataAcquisitionSetup task. The
 * test then drives tasks with Command(Start/Stop/NextRecording) and watches events raised while
 * data flows. Event handlers store their counts under lock or Interlocked because the test thread
 * reads them in WaitFor loops. Dispose tears the form down and clears the variable again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Branelor.CardioFileIO;
using Branelor.CardioTools;
using Branelor.DataStream;
using Branelor.RawDataFileIO;
using Xunit;
using Configuration = Branelor.CardioFileIO.Configuration;
using Control = Cardio2D.Control;

namespace Cardio2D.Tests
{
    /// <summary>
    /// Viability and Experiment runs of the main program on a replayed raw data file (need a display: xvfb-run).
    /// </summary>
    [Collection("MainProgram")]
    public class AcquisitionTests : IDisposable
    {
        /// <summary>
        /// Tick, BlockSamples and Blocks fix the replay length: 30 blocks × 1000 samples × 100 µs =
        /// 3,000,000 µs, so 3 s of data.
        /// </summary>
        private const long Tick = 100;                 // 10 kHz, the settings' default
        private const int BlockSamples = 1000;         // 100 ms a block
        private const int Blocks = 30;
        private const long BeatInterval = 500000;      // µs
        /// <summary>
        /// A new folder per test instance keeps the configuration of one test from reaching the
        /// next; the "MainProgram" collection stops xUnit from running these tests in parallel,
        /// which matters because the environment variable is shared by the whole process.
        /// </summary>
        private readonly string home = Path.Combine(Path.GetTempPath(), "cardio2d-run-" + Guid.NewGuid().ToString("N"));
        private MainForm form;
        private Control control;

        public AcquisitionTests()
        {
            Directory.CreateDirectory(Path.Combine(home, "Cardio2D"));
            // MainForm looks for its configuration under XDG_CONFIG_HOME, so StartOnReplay writes
            // Configuration.xml into the Cardio2D folder created above.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", home);
        }

        public void Dispose()
        {
            form?.Dispose();
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", null);
        }

        /// <summary>
        /// The sample of channel id at sample index i: noise, a Na-peak every 500 ms, and an offset.
        /// </summary>
        private static int Sample(int id, int i, int offset)
        {
            int noise = ((i * 7 + id * 13) % 21) - 10;
            long t = i * Tick;
            long sinceBeat = (t - 200000) % BeatInterval;
            int spike = t >= 200000 && sinceBeat >= 0 && sinceBeat < 5 * Tick ? -1000 + (int)(sinceBeat / Tick) * 200 : 0;
            return noise + spike + offset;
        }

        /// <summary>
        /// Writes a replay file of 60 channels (IDs of the 8x8 layout), 3 s of beats in a folder.
        /// </summary>
        internal static string WriteReplayFile(string folder, int offset)
        {
            string file = Path.Combine(folder, "beats" + RawDataFile.Extension);
            var writer = new Writer { Magic = RawDataFile.Magic };
            writer.Open(file);
            writer.WriteFileHdr(new FileHeader { MeaName = "MEA_8x8_200_30", ProgramName = "Cardio2D", ProgramVersion = "1.0.0", Guid = Guid.NewGuid(), Comment = "", CheckSum = -1 });
            Guid stream = Guid.NewGuid();
            var hdr = new RecordingHeader { RecordingID = 0, RecordingType = "Test", Label = "" };
            hdr.AddAnalogStream(stream, Guid.Empty, enAnalogSubType.RawData, "Electrode Raw Data");
            for (int id = 0; id < 60; id++)
                hdr.AddAnalogStreamChannel(stream, new InfoChannel { ID = id, Label = "E" + id, ConversionFactor = 1, Tick = Tick, RawDataType = enRawDataType.MultiDataInt32 });
            writer.WriteRecordingHdr(hdr);
            for (int block = 0; block < Blocks; block++)
                for (int id = 0; id < 60; id++)
                    writer.WriteAnalog(stream, id, block * BlockSamples * Tick, Enumerable.Range(block * BlockSamples, BlockSamples).Select(i => Sample(id, i, offset)).ToArray(), 4);
            writer.FinishRecording(Blocks * BlockSamples * Tick);
            writer.Close();
            return file;
        }

        /// <summary>
        /// Starts the program on a replay file with one MEA.
        /// </summary>
        private void StartOnReplay(int offset)
        {
            // Record and Simulate with SimulateFile make the program replay the new file instead
            // of acquiring from hardware.
            new Configuration { FileName = Path.Combine(home, "Cardio2D", "Configuration.xml"), Record = true, Simulate = true, SimulateFile = WriteReplayFile(home, offset) }.Write();
            form = new MainForm(new string[0]);
            control = (Control)typeof(MainForm).GetField("control", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
            control.Settings.DataSource.Resolution = 16;
            control.Settings.DataSource.Gain = 1;
            // 65536 / 2^16 with gain 1 gives 1 unit per count, so the detected amplitudes match
            // the integers that Sample writes.
            control.Settings.DataSource.Range = 65536;     // conversion factor 1

            // no settings file beside the replay file: no MEA, nothing to start until the setup adds one
            Assert.Equal(enTaskState.Disabled, control.GetTaskState(enTask.Viability));
            control.Command(enTask.Viability, enCommand.Start);
            Assert.False(control.IsTaskRunning(enTask.Viability));
            control.Command(enTask.DataAcquisitionSetup, enCommand.Start);
            control.Settings.MEAs.SetMEA(0, "MEA A", enLayout.MEA_8x8_200_30, control.Settings);
            control.Command(enTask.DataAcquisitionSetup, enCommand.Stop);
            PropertyAnalyzeRecording analysis = control.Settings.MEAs[0].Analyze.GetRecording(Define.MonitoringRecordingID);
            // FixedAmplitude with threshold 500 catches the −1000 spikes and ignores the ±10
            // noise; with a 100000 µs dead time each 500 ms beat is found only once.
            analysis.HBDetectMode = enHBDetectMode.FixedAmplitude;
            analysis.HBMinMaxMode = enHBMinMaxMode.TwentyPercent;
            analysis.HBTimeStampType = enHBTimeStampType.MinAmp;
            analysis.DetectDeadTime = 100000;
            analysis.DetectMinRiseTime = 300;
            analysis.DetectMaxRiseTime = 2000;
            analysis.DetectFixedThreshold = 500;
            analysis.DetectSearchInterval = 10000;
            analysis.PropagationTimeMax = 20000;
        }

        private void WaitFor(Func<bool> condition)
        {
            // Polls every 50 ms for at most 200 tries, about 10 s, and returns without failing;
            // the assertions that follow decide the result.
            for (int i = 0; i < 200 && !condition(); i++)
                Thread.Sleep(50);
        }

        [Fact]
        public void ViabilityOnAReplayedFileFindsItsBeats()
        {
            StartOnReplay(0);
            var beats = new List<long>();
            control.GetAllMEAs()[0].Analyzer.EvtHBDetected += (s, e) =>
            {
                if (e.Heartbeat.ChID == 9)
                    lock (beats) beats.Add(e.Heartbeat.HBTimeStamp);
            };

            control.Command(enTask.Viability, enCommand.Start);
            WaitFor(() => { lock (beats) return beats.Count >= 4; });
            control.Command(enTask.Viability, enCommand.Stop);
            WaitFor(() => control.GetTaskState(enTask.Viability) == enTaskState.Enabled);

            List<long> found;
            lock (beats) found = beats.ToList();
            Assert.True(found.Count >= 4);
            // Consecutive timestamps are paired with Zip, so each gap between two detected beats
            // must lie within 1000 µs of the 500 ms spacing.
            Assert.All(found.Zip(found.Skip(1), (a, b) => b - a), interval => Assert.InRange(interval, BeatInterval - 1000, BeatInterval + 1000));
            // While Viability is running, Experiment must not be started; this checks that
            // stopping Viability makes Experiment Enabled again.
            Assert.Equal(enTaskState.Enabled, control.GetTaskState(enTask.Experiment));
        }

        [Fact]
        public void ExperimentRecordsTheReplayedSamples()
        {
            StartOnReplay(0);
            control.Settings.GlobalLabBook.FileName = "run";
            int packets = 0;
            control.GetAllMEAs()[0].EvtRawData += e => Interlocked.Increment(ref packets);

            control.Command(enTask.Experiment, enCommand.Start);
            WaitFor(() => packets >= 2);
            // The two NextRecording commands, each awaited through CurrentRecordingID, are what
            // the later assertion expects to find as recordings 0 and 1 in the single raw data
            // file.
            control.Command(enTask.Experiment, enCommand.NextRecording);
            WaitFor(() => control.CurrentRecordingID == 0);
            WaitFor(() => packets >= 8);
            control.Command(enTask.Experiment, enCommand.NextRecording);
            WaitFor(() => control.CurrentRecordingID == 1);
            WaitFor(() => packets >= 12);
            control.Command(enTask.Experiment, enCommand.Stop);
            WaitFor(() => control.GetTaskState(enTask.Experiment) == enTaskState.Enabled);

            string file = Directory.GetFiles(control.ApplicationSettings.FileLocations.RawDataPath, "*" + RawDataFile.Extension).Single();
            var reader = new Reader();
            reader.FileOpen(file);
            Assert.Equal(new List<int> { 0, 1 }, reader.Recordings);
            Guid stream = reader.RecordingHdr[0].AnalogStreams.Keys.First();
            int[] samples = reader.GetChannelData<int>(0, stream, 9).Values.First();   // as the header declares
            // The first block of channel 9 in recording 0 must equal the replay from its first
            // sample, which checks that samples are stored unconverted and start at the beginning
            // of the replay.
            Assert.Equal(Enumerable.Range(0, samples.Length).Select(i => Sample(9, i, 0)), samples);
            reader.FileClose();

            // the recording replays, with the MEA of its settings file
            form.Dispose();
            // The recorded file becomes the replay source here, with no MEA set up by the test, so
            // the single MEA and the analysis that finds the beats must come from the settings
            // stored with the recording.
            new Configuration { FileName = Path.Combine(home, "Cardio2D", "Configuration.xml"), Simulate = true, SimulateFile = file }.Write();
            form = new MainForm(new string[0]);
            control = (Control)typeof(MainForm).GetField("control", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
            int replayed = 0;
            control.GetAllMEAs().Values.Single().Analyzer.EvtHBDetected += (s, e) => Interlocked.Increment(ref replayed);
            control.Command(enTask.Viability, enCommand.Start);
            WaitFor(() => replayed >= 2);
            control.Command(enTask.Viability, enCommand.Stop);
            WaitFor(() => control.GetTaskState(enTask.Viability) == enTaskState.Enabled);
            Assert.True(replayed >= 2);                     // beats found with the recording's analysis settings
        }
    
        [Fact]
        public void OffsetCorrectionRemovesAConstantOffset()
        {
            StartOnReplay(500);
            var means = new List<double>();
            control.GetAllMEAs()[0].EvtRawData += e =>
            {
                lock (means) means.Add(e.RawDataPacket.Data[9].Data.Average());
            };
            // The offset of 500 is set before Start so the correction applies from the first
            // packet on.
            control.DataSource.CorrectOffset = true;

            control.Command(enTask.Viability, enCommand.Start);
            WaitFor(() => { lock (means) return means.Count >= 5; });
            control.Command(enTask.Viability, enCommand.Stop);
            WaitFor(() => control.GetTaskState(enTask.Viability) == enTaskState.Enabled);

            lock (means)
                Assert.All(means.Skip(2), mean => Assert.InRange(mean, -20, 20));
        }

        [Fact]
        public void TimerSwitchesTheRecordingsAndStopsAfterTheCount()
        {
            StartOnReplay(0);
            control.Settings.Experiment.SwitchRecordingTrigger = enSwitchRecordingTrigger.ManualOrTimer;
            // With a 1 s timer and a count of 2, the experiment must switch recordings and stop on
            // its own within the 3 s replay, which is why no Stop command is sent.
            control.Settings.Experiment.TimerDurationAS = "1 s";
            control.Settings.Experiment.SetRecordingCount = true;
            control.Settings.Experiment.RecordingCount = 2;

            control.Command(enTask.Experiment, enCommand.Start);
            WaitFor(() => control.GetTaskState(enTask.Experiment) == enTaskState.Enabled);

            Assert.Equal(new[] { 0, 1 }, control.Settings.Experiment.InfoRecordings.Select(r => r.RecordingID));
        }
    
        [Fact]
        public void MapPanelRecordsAMovieOfThePropagationMaps()
        {
            StartOnReplay(0);
            control.Settings.GlobalLabBook.FileName = "movie";
            CardioPlots.MEA.PanelColorMap panel = All(form).OfType<CardioPlots.MEA.PanelColorMap>().Single();
            // The movie button is private, so it is read by reflection. The first PerformClick
            // starts recording the movie and the second ends it.
            var record = (System.Windows.Forms.ToolStripButton)typeof(CardioPlots.MEA.PanelColorMap).GetField("buttonMovieRecord", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(panel);
            int maps = 0;
            control.GetAllMEAs()[0].MapCreator.EvtNewMap += (s, e) => Interlocked.Increment(ref maps);

            control.Command(enTask.Viability, enCommand.Start);
            record.PerformClick();
            WaitFor(() => maps >= 4);
            record.PerformClick();
            control.Command(enTask.Viability, enCommand.Stop);
            WaitFor(() => control.GetTaskState(enTask.Viability) == enTaskState.Enabled);

            // The movie name is built from the lab book file name "movie", the MEA name "MEA A"
            // and the suffix "_propagation.avi". The file is polled because it may still be
            // written after Stop returns.
            string movie = Path.Combine(control.ApplicationSettings.FileLocations.ResultsPath, "movie_MEA A_propagation.avi");
            WaitFor(() => File.Exists(movie) && new FileInfo(movie).Length > 0);
            Assert.True(new FileInfo(movie).Length > 0);
        }

        /// <summary>
        /// Walks the control tree depth-first, yielding each child before its own children, so
        /// controls nested at any depth in the form are found.
        /// </summary>
        private static IEnumerable<System.Windows.Forms.Control> All(System.Windows.Forms.Control parent)
        {
            foreach (System.Windows.Forms.Control child in parent.Controls)
            {
                yield return child;
                foreach (System.Windows.Forms.Control grandChild in All(child))
                    yield return grandChild;
            }
        }
    }
}
