/*
 * Tests settings persistence and analysis. Most tests start from NewSettings, which sets one 8x8
 * layout in MEA slot 0. They change values, write XML or results files into a per-instance temp
 * folder, read them back and compare. Other tests cover deep copies, cut-out ranges, trigger-bit
 * assignment, the device configuration file and dose series. One test drives the online analyzer
 * with synthetic packets. The constructor creates the folder and Dispose deletes it recursively,
 * so each test's files vanish with its instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Branelor.CardioFileIO;
using Branelor.CardioTools;
using Branelor.DataStream;
using CardioInstruments;
using Xunit;

namespace Cardio2D.Tests
{
    /// <summary>
    /// Settings, templates, results and the online analyzer (008, 002).
    /// </summary>
    public class SettingsTests : IDisposable
    {
        /// <summary>
        /// The GUID in "N" format adds 32 hex digits without hyphens, so runs that happen at the
        /// same time never share a folder.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "cardio2d-settings-" + Guid.NewGuid().ToString("N"));

        /// <summary>The layout folder that ships with the program (settingsPath ends with a separator).</summary>
        private static string LayoutFolder => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MEALayouts") + Path.DirectorySeparatorChar;

        /// <summary>
        /// xUnit builds a new instance for every test, so each test starts with its own empty
        /// folder.
        /// </summary>
        public SettingsTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            // Recursive delete also removes every file the test wrote into the folder.
            Directory.Delete(folder, true);
        }

        private static Settings NewSettings()
        {
            // Layouts are read from LayoutFolder, and the MEA_8x8_200_30 layout set below gives
            // slot 0 the 60 channels that later tests count.
            var settings = new Settings(LayoutFolder, new Configuration());
            settings.MEAs.SetMEA(0, "MEA A", enLayout.MEA_8x8_200_30, settings);
            return settings;
        }

        [Fact]
        public void TemplateWithEveryPartReadsBackEqual()
        {
            Settings settings = NewSettings();
            settings.DataSource.RangeAS = "+-2048mV";
            settings.Experiment.Experiment = enExperiment.Compound;
            settings.Experiment.SeriesAS = "0 pM, 1 nM, 10 µM";
            settings.Experiment.SwitchRecordingTrigger = enSwitchRecordingTrigger.ExternalDigitalChannel;
            PropertyExternalTriggerConfig trigger = settings.Experiment.ExternalTriggerConfig;
            // Takes the last trigger offered for StartApplyPhase instead of a fixed name; after
            // read-back its label is expected to be "Bit 3".
            trigger.AssignTriggerToProperty(trigger.StartApplyPhase, trigger.GetAvailableTrigger(trigger.StartApplyPhase).Last());
            settings.GlobalLabBook.Operator = "operator";
            settings.StimulateExtStg.FirstPhaseDurationAS = "2 ms";
            settings.GlobalAnalyze.GetRecording(Define.MonitoringRecordingID).DetectDeadTime = 123000;
            settings.SummaryPage.Running = false;
            settings.MEAs[0].MapPropagation.Max = 4321;
            string first = Path.Combine(folder, "first.xml");
            string second = Path.Combine(folder, "second.xml");
            // Write, read, then write again: equal file texts show that every value written is
            // also read back.
            settings.WriteTemplate(first);

            var read = new Settings(first, LayoutFolder, new Configuration());
            read.WriteTemplate(second);

            Assert.Equal(File.ReadAllText(first), File.ReadAllText(second));
            // Series come back in pM units: 1 nM is 1000 and 10 µM is 10,000,000.
            Assert.Equal(new long[] { 0, 1000, 10000000 }, read.Experiment.Series);
            Assert.Equal("Bit 3", read.Experiment.ExternalTriggerConfig.GetTriggerBitDisplayLabel(read.Experiment.ExternalTriggerConfig.StartApplyPhase));
            // The read-back value expected is ExternalTrigger, not the value assigned earlier in
            // this test.
            Assert.Equal(enSwitchRecordingTrigger.ExternalTrigger, read.Experiment.SwitchRecordingTrigger);
            Assert.Equal(60, read.MEAs[0].MEA.Channels.Count);
            Assert.Equal(4321, read.MEAs[0].MapPropagation.Max);
        }

        [Fact]
        public void CopiesOfAnMeaKeepTheirChannelSettings()
        {
            Settings settings = NewSettings();
            PropertyMEA mea = settings.MEAs[0].MEA;
            // ChIDs gives the sixth channel's ID, and Channels is indexed by that ID rather than
            // by position.
            int chID = mea.ChIDs[5];
            mea.Channels[chID].ClusterID = 2;

            var target = new PropertyMEA();
            // Covers both copy forms: copying into an existing object here, and the parameterless
            // DeepCopy that returns a new one.
            target.DeepCopy(mea, false);

            Assert.Equal(2, mea.DeepCopy().Channels[chID].ClusterID);
            Assert.Equal(2, target.Channels[chID].ClusterID);
            Assert.Equal(60, target.Channels.Count);
        }

        [Fact]
        public void AnalyzeRecordingCopiesItsFlagAndCutsTheRangeWithoutChangingItsCutOuts()
        {
            var recording = new PropertyAnalyzeRecording { AnalyzeThisRecording = false };
            var target = new PropertyAnalyzeRecording();
            target.DeepCopy(recording, false);
            Assert.False(target.AnalyzeThisRecording);
            Assert.False(recording.DeepCopy().AnalyzeThisRecording);

            // The first two cut-outs overlap and the third runs past the recording end of 10000.
            recording.RawDataCutOuts.Add(new PropertyAnalyzeRecording.CutOut { Start = -1000, Stop = 2000 });
            recording.RawDataCutOuts.Add(new PropertyAnalyzeRecording.CutOut { Start = 1500, Stop = 3000 });
            recording.RawDataCutOuts.Add(new PropertyAnalyzeRecording.CutOut { Start = 9000, Stop = 12000 });
            // The single remaining region is 3100 to 8900. That is 100 past the merged cut-outs'
            // end at 3000 and 100 before the last cut-out's start at 9000.
            PropertyAnalyzeRecording.CutOut analyzed = recording.GetROIToAnalyze(100, 10000).Single();
            Assert.Equal(new long[] { 3100, 8900 }, new[] { analyzed.Start, analyzed.Stop });
            // The stored cut-outs keep their order and values, so the region is computed without
            // merging them in place.
            Assert.Equal(new long[] { -1000, 2000, 1500, 3000, 9000, 12000 }, recording.RawDataCutOuts.SelectMany(c => new[] { c.Start, c.Stop }));
        }

        [Fact]
        public void TriggerBitServesOneRoleOnly()
        {
            var trigger = new PropertyExternalTriggerConfig();
            // Bits 0 to 3 are the ones offered to every trigger role.
            trigger.InitializeAvailableDigInBits(new List<int> { 0, 1, 2, 3 });
            trigger.AssignTriggerToProperty(trigger.StartExperiment, "Bit 1");

            // An assigned bit is withheld from other roles but still offered to its own, so its
            // current choice stays selectable.
            Assert.DoesNotContain("Bit 1", trigger.GetAvailableTrigger(trigger.EndExperiment));
            Assert.Contains("Bit 1", trigger.GetAvailableTrigger(trigger.StartExperiment));
            // A role with no bit assigned yields an empty label.
            Assert.Equal(string.Empty, trigger.GetTriggerBitDisplayLabel(trigger.EndExperiment));
        }

        [Fact]
        public void ConfigurationRoundTrip()
        {
            string source = Path.Combine(folder, "source.xml");
            // One device with one 68-pin connector and two chips, with vendor and product IDs
            // written as hex text.
            File.WriteAllText(source,
                "<Configuration><PowerUser>True</PowerUser><Record>True</Record><Simulate>True</Simulate><SimulateFile>replay.generic.cmcr</SimulateFile>" +
                "<PossibleDevices count=\"1\"><Device><DeviceName>USB-MEA60</DeviceName><VendorID>0x29A</VendorID><ProductID>0xC501</ProductID>" +
                "<BCDDevice>0x1</BCDDevice><MaxParallelMEAConnectors>1</MaxParallelMEAConnectors><MEAConnectors count=\"1\"><MEAConnector>" +
                "<MEAConnectorType>BRANELOR_Standard_68pin</MEAConnectorType><MaxParallelChips>1</MaxParallelChips><Chips count=\"2\">" +
                "<Chip><ChipLayout>MEA_8x8_200_30</ChipLayout><ChannelRouting>Default</ChannelRouting><Wells count=\"0\" /></Chip>" +
                "<Chip><ChipLayout>MEA_8x8_100_10</ChipLayout><ChannelRouting>Standard</ChannelRouting><Wells count=\"0\" /></Chip>" +
                "</Chips></MEAConnector></MEAConnectors></Device></PossibleDevices></Configuration>");
            var configuration = new Configuration { FileName = source };
            configuration.Read();
            // Changing FileName after Read makes Write produce a second file, and the assertions
            // read only that file.
            configuration.FileName = Path.Combine(folder, "written.xml");
            configuration.Write();

            var read = new Configuration { FileName = configuration.FileName };
            read.Read();

            Assert.True(read.PowerUser && read.Record && read.Simulate);
            Assert.Equal("replay.generic.cmcr", read.SimulateFile);
            Assert.True(read.DeviceAllowed(0x29A, 0xC501));
            Assert.Equal(new List<enLayout> { enLayout.MEA_8x8_200_30, enLayout.MEA_8x8_100_10 },
                read.GetMEALayouts(0x29A, 0xC501, enMEAConnector.BRANELOR_Standard_68pin));
            // The chip written with routing Default reads back as Undefined, while Standard stays
            // Standard.
            Assert.Equal(enChannelRouting.Undefined, read.GetDevice(0x29A, 0xC501).GetMEAChip(enLayout.MEA_8x8_200_30).ChannelRouting);
            Assert.Equal(enChannelRouting.Standard, read.GetDevice(0x29A, 0xC501).GetMEAChip(enLayout.MEA_8x8_100_10).ChannelRouting);
        }

        [Fact]
        public void ExperimentDoseSeriesParsesAndRejectsABadSeries()
        {
            var experiment = new PropertyExperiment();
            // The plain "0" has no unit and parses as 0; 3 µM becomes 3,000,000 pM.
            experiment.SeriesAS = "0, 1 nM, 3 µM";

            Assert.Equal(new long[] { 0, 1000, 3000000 }, experiment.Series);
            // An entry that isn't a value with a unit throws and aborts the whole assignment.
            Assert.Throws<ArgumentException>(() => experiment.SeriesAS = "1 nM, some");
        }

        /// <summary>
        /// Gives the writing and the reading side the same recording 0: an info entry at time
        /// 5000000 lasting 60000000, plus its analysis settings.
        /// </summary>
        private static SettingsMEA MEASettingsWithRecording(int recordingID)
        {
            SettingsMEA mea = NewSettings().MEAs[0];
            mea.Experiment.InfoRecordings.Add(new PropertyExperiment.InfoRecording { RecordingID = recordingID, TimeStamp = 5000000, Duration = 60000000 });
            mea.Analyze.AddRecording(recordingID);
            return mea;
        }

        [Fact]
        public void ResultsAndAveragesOfARecordingReadBack()
        {
            SettingsMEA mea = MEASettingsWithRecording(0);
            mea.Analyze.AveragerOn = true;
            var results = new ResultsIO(mea);
            // Recording 0 holds results for channels 3 and 7.
            results.AddRecording(0, new List<int> { 3, 7 });
            results.AddNaPeak(0, 3, new NaPeak { MinimumTimeStamp = 1000000, MinimumAmplitude = -400000, MaximumTimeStamp = 1000100 });
            // The index returned here is the first average of channel 7, so it is 0, which the
            // read-back lookup uses.
            int index = results.AddAverage(0, 7);
            // Stores the range 100 to 600, three mean and three deviation values, and a sample
            // count of 12.
            results.SetAverage(0, 7, index, 100, 600, new long[] { 1, -2, 3 }, new long[] { 4, 5, 6 }, 12);
            string file = Path.Combine(folder, "run" + ResultsFile.Extension);
            Assert.True(results.Save(file));

            var read = new ResultsIO(MEASettingsWithRecording(0));
            read.Read(file);

            NaPeak peak = read.GetNaPeaks(0, 3).Single();
            Assert.Equal(1000000, peak.MinimumTimeStamp);
            Assert.Equal(-400000, peak.MinimumAmplitude);
            Results.Average average = read.GetAverage(0, 7, 0);
            Assert.Equal(new long[] { 1, -2, 3 }, average.Mean);
            Assert.Equal(new long[] { 4, 5, 6 }, average.StdDev);
            Assert.Equal(12, average.Samples);
            Assert.Equal(600, average.To);
        }

        /// <summary>
        /// 60 channels with a beat every 500 ms; the Na-peak reaches column c of the grid c * 200 µs after the first.
        /// </summary>
        [Fact]
        public void AnalyzerDetectsBeatsAndPropagationOnSixtyChannels()
        {
            // One sample per 100 time units: 26000 samples span 0 to 2,600,000.
            const long tick = 100;
            SettingsMEA mea = NewSettings().MEAs[0];
            mea.DataSource.Tick = tick;
            mea.DataSource.Resolution = 16;
            mea.DataSource.Gain = 1;
            mea.DataSource.Range = 65536;      // conversion factor 1
            PropertyAnalyzeRecording recording = mea.Analyze.GetRecording(Define.MonitoringRecordingID);
            recording.HBDetectMode = enHBDetectMode.FixedAmplitude;
            recording.HBMinMaxMode = enHBMinMaxMode.TwentyPercent;
            recording.HBTimeStampType = enHBTimeStampType.MinAmp;
            // The dead time of 100000 is 1000 samples, well below the 500000 beat spacing.
            recording.DetectDeadTime = 100000;
            recording.DetectMinRiseTime = 300;
            recording.DetectMaxRiseTime = 2000;
            // The threshold of 500 lies far above the noise and far below the spike depth of
            // -1000.
            recording.DetectFixedThreshold = 500;
            recording.DetectSearchInterval = 10000;
            recording.PropagationTimeMax = 20000;
            var analyzer = new Analyzer(mea);
            var beats = new List<Analyzer.HBDetectedEventArgs>();
            var naPeaks2D = new List<NaPeak2D>();
            analyzer.EvtHBDetected += (s, e) => beats.Add(e);
            analyzer.EvtNaPeak2D += (s, e) => naPeaks2D.Add(e.NaPeak2D);
            analyzer.Reset();

            // The fixed seed makes the noise the same in every run; Next(-10, 11) yields values
            // from -10 to 10.
            var random = new Random(5);
            const int samples = 26000;
            var data = mea.MEA.Channels.Values.ToDictionary(c => c.ID, c => Enumerable.Range(0, samples).Select(i => random.Next(-10, 11)).ToArray());
            foreach (PropertyChannel channel in mea.MEA.Channels.Values)
            {
                // Beats fall at 200000, 700000, 1200000, 1700000 and 2200000, five in all, since
                // the loop stops below 2,590,000.
                for (long beat = 200000; beat < samples * tick - 10000; beat += 500000)
                {
                    // Column c shifts the spike by c * 200 time units; for example, beat 200000 in
                    // column 3 starts at sample (200000 + 600) / 100 = 2006.
                    int start = (int)((beat + channel.DisplayGridColumn * 200) / tick);
                    // The spike falls to -1000 and climbs back by 200 per sample over five
                    // samples.
                    int[] spike = { -1000, -800, -600, -400, -200 };
                    for (int k = 0; k < spike.Length; k++) data[channel.ID][start + k] += spike[k];
                }
            }
            // Packets also carry data for channel ID 99, which the MEA's channel list lacks.
            data.Add(99, new int[samples]);   // a replayed channel the MEA lacks
            for (int from = 0; from < samples; from += 100)
            {
                // Each packet covers 100 samples, and its end time is inclusive: the first one
                // spans 0 to 9999.
                var chunks = data.ToDictionary(d => d.Key, d => new DataChunk<int>(d.Key, from * tick, false, d.Value.Skip(from).Take(100).ToArray()));
                analyzer.NewRawData(new RawDataPacket<int>(from * tick, (from + 100) * tick - 1, chunks));
            }
            // Finish comes after the last packet, before the collected events are checked.
            analyzer.Finish();

            List<long> channel0 = beats.Where(b => b.Heartbeat.ChID == mea.MEA.Channels.Keys.First()).Select(b => b.Heartbeat.HBTimeStamp).ToList();
            // At least four of the five inserted beats must be found on the first channel.
            Assert.True(channel0.Count >= 4);
            // Consecutive beat times must differ by the inserted 500000, plus or minus 1000.
            Assert.All(channel0.Zip(channel0.Skip(1), (a, b) => b - a), interval => Assert.InRange(interval, 499000, 501000));
            Assert.True(naPeaks2D.Count >= 4);

            analyzer.DispatchHeartbeat(mea.MEA.Channels.Keys.First(), new List<int> { 0 });     // a stored recording's beats
            Assert.True(analyzer.Monitoring);
        }
    }
}
