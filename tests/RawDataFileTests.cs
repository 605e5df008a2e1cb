/*
 * Writes a two-recording file with known headers, channels, samples and beat timestamps to a
 * temporary path, then reads it back in several ways. The Reader reads it back whole and also
 * seeks inside it. The Dispatcher replays one recording, and it is also checked to reject a wrong
 * magic or an older version. Every test calls WriteFile first. xUnit creates a fresh instance per
 * test and calls Dispose afterwards, so each test gets its own file name and GUIDs, and the file
 * is deleted when the test ends.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Branelor.DataStream;
using Branelor.RawDataFileIO;
using WelviNia;
using Xunit;

namespace Cardio2D.Tests
{
    /// <summary>
    /// Raw data files: what the Writer (the recorder's) writes, the Reader reads back, and WelviNia.Dispatcher replays.
    /// </summary>
    public class RawDataFileTests : IDisposable
    {
        private const string Magic = "CMCRaw";
        /// <summary>
        /// At 100 ticks a sample, a 50-sample block spans 5000 ticks and each 4-block recording
        /// spans 20,000.
        /// </summary>
        private const long Tick = 100;
        private const int SamplesPerBlock = 50;
        private const int Blocks = 4;
        private static readonly int[] ChannelIDs = { 11, 12, 21 };

        /// <summary>
        /// A new GUID makes the temporary file name unique for each test instance.
        /// </summary>
        private readonly string fileName = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".generic.cmcr");
        private readonly Guid analogStream = Guid.NewGuid();
        private readonly Guid timeStampStream = Guid.NewGuid();
        private readonly Guid fileGuid = Guid.NewGuid();

        public void Dispose()
        {
            File.Delete(fileName);
        }

        /// <summary>
        /// The sample of a channel at a block and index; unique across recordings, channels and time.
        /// </summary>
        private static int Sample(int recording, int channel, int block, int index)
        {
            // For example recording 1, channel 21, block 2, index 0 gives 1,000,000 + 21,000 + 100
            // − 500 = 1,020,600. Block·50 + index is at most 199, so the channel and recording
            // terms never overlap.
            return recording * 1000000 + channel * 1000 + block * SamplesPerBlock + index - 500;
        }

        private static long[] TimeStamps(int recording)
        {
            // The first stamp differs per recording, so mixing up recordings shows.
            return new long[] { 1000 + recording, 7000, 15000 };
        }

        private void WriteFile()
        {
            var writer = new Writer();
            writer.Magic = Magic;
            writer.Open(fileName);
            writer.WriteFileHdr(new FileHeader { MeaName = "MEA60_200", ProgramName = "Cardio2D", ProgramVersion = "2.1.0", Guid = fileGuid, DateTicks = 636000000000000000, Comment = "test file", CheckSum = -1 });
            for (int recording = 0; recording < 2; recording++)
            {
                // Duration is written as 0 here; the reader test expects 20,000, the value passed
                // to FinishRecording.
                var hdr = new RecordingHeader { RecordingID = recording, RecordingType = recording == 0 ? "Control" : "Compound", TimeStamp = recording * 100000, Duration = 0, Label = "R" + recording };
                // The stream is written with the RawData subtype, but the reader test expects
                // Electrode back. Likewise MultiDataInt32 comes back as Int32, and unit U comes
                // back as Volt.
                hdr.AddAnalogStream(analogStream, Guid.Empty, enAnalogSubType.RawData, "Electrode Raw Data");
                foreach (int id in ChannelIDs)
                {
                    var channel = new InfoChannel { ID = id, Label = "E" + id, ConversionFactor = 113, Tick = Tick, RawDataType = enRawDataType.MultiDataInt32 };
                    channel.Unit.Type = enUnit.U;
                    channel.Unit.Exponent = -9;
                    channel.HighPassFilterCutOffFrequency = 0.1m;
                    hdr.AddAnalogStreamChannel(analogStream, channel);
                }
                hdr.AddTimeStampStream(timeStampStream, analogStream, enTimeStampSubType.NeuralSpike, "Beats");
                hdr.AddTimeStampStreamEntity(timeStampStream, new InfoTimeStamp { ID = 0, Label = "HB" });
                writer.WriteRecordingHdr(hdr);

                // Blocks are written interleaved: for each block, all three channels in turn.
                for (int block = 0; block < Blocks; block++)
                {
                    foreach (int id in ChannelIDs)
                    {
                        int[] data = Enumerable.Range(0, SamplesPerBlock).Select(i => Sample(recording, id, block, i)).ToArray();
                        // Each block's timestamp is its start, block × 5000.
                        writer.WriteAnalog(analogStream, id, block * SamplesPerBlock * Tick, data, 4);
                    }
                }
                // One beat entity with three stamps, covering 0 to 20,000.
                writer.WriteTimeStamp(timeStampStream, 0, 0, Blocks * SamplesPerBlock * Tick, TimeStamps(recording));
                writer.FinishRecording(Blocks * SamplesPerBlock * Tick);
            }
            writer.Close();
        }

        [Fact]
        public void ReaderReadsBackWhatTheWriterWrote()
        {
            WriteFile();
            var reader = new Reader();

            InfoFile info = reader.GetFileInfo(fileName);
            Assert.Equal(Magic, info.Magic);
            Assert.Equal(14, info.Version);

            reader.FileOpen(fileName);
            Assert.Equal(Magic, reader.FileHdr.Magic);
            Assert.Equal("MEA60_200", reader.FileHdr.MeaName);
            Assert.Equal("Cardio2D", reader.FileHdr.ProgramName);
            Assert.Equal("2.1.0", reader.FileHdr.ProgramVersion);
            Assert.Equal(fileGuid, reader.FileHdr.Guid);
            Assert.Equal(636000000000000000, reader.FileHdr.DateTicks);
            Assert.Equal("test file", reader.FileHdr.Comment);
            // WriteFile sets no tick unit, yet the header must report seconds × 10⁻⁶.
            Assert.Equal(new Unit(enUnit.Second, -6), reader.FileHdr.TickUnit);
            Assert.Equal(new List<int> { 0, 1 }, reader.Recordings);

            for (int recording = 0; recording < 2; recording++)
            {
                RecordingHeader hdr = reader.RecordingHdr[recording];
                Assert.Equal(recording == 0 ? "Control" : "Compound", hdr.RecordingType);
                Assert.Equal(recording * 100000, hdr.TimeStamp);
                Assert.Equal(Blocks * SamplesPerBlock * Tick, hdr.Duration);
                Assert.Equal("R" + recording, hdr.Label);
                InfoStreamAnalog stream = hdr.AnalogStreams[analogStream];
                Assert.Equal(enAnalogSubType.Electrode, stream.DataSubType);
                // Sorted because the ID order is not asserted.
                Assert.Equal(ChannelIDs, stream.Entities.GetIDs().OrderBy(id => id));
                InfoChannel channel = stream.Entities[12];
                Assert.Equal("E12", channel.Label);
                Assert.Equal(113, channel.ConversionFactor);
                Assert.Equal(Tick, channel.Tick);
                Assert.Equal(enRawDataType.Int32, channel.RawDataType);
                Assert.Equal(new Unit(enUnit.Volt, -9), channel.Unit);
                Assert.Equal(0.1m, channel.HighPassFilterCutOffFrequency);
                Assert.Equal(analogStream, hdr.TimeStampStreams[timeStampStream].SourceStream);

                foreach (int id in ChannelIDs)
                {
                    Dictionary<long, int[]> data = reader.GetChannelData<int>(recording, analogStream, id);
                    // The data is keyed by block timestamp; sorting the keys and concatenating
                    // rebuilds the 200-sample stream in time order.
                    int[] samples = data.OrderBy(kv => kv.Key).SelectMany(kv => kv.Value).ToArray();
                    int[] expected = Enumerable.Range(0, Blocks).SelectMany(block => Enumerable.Range(0, SamplesPerBlock).Select(i => Sample(recording, id, block, i))).ToArray();
                    Assert.Equal(expected, samples);
                }
                Assert.Equal(TimeStamps(recording), reader.GetTimeStamps(recording, timeStampStream, 0));
            }
            reader.FileClose();
        }

        [Fact]
        public void ReaderPositionsAtATimeStampInsideARecording()
        {
            WriteFile();
            var reader = new Reader();
            reader.FileOpen(fileName);

            // 10,010 falls inside block 2 of recording 1, which covers ticks 10,000 to 14,999.
            Assert.True(reader.SetReaderPosition(1, analogStream, 21, 2 * SamplesPerBlock * Tick + 10));
            DataChunk<int> chunk = reader.ReadNextAnalog<int>(analogStream, 21, 4);

            // The chunk starts at the block boundary, 10,000, not at the requested 10,010. Its
            // first value is therefore Sample(1, 21, 2, 0) = 1,020,600.
            Assert.Equal(2 * SamplesPerBlock * Tick, chunk.TimeStamp);
            Assert.Equal(Sample(1, 21, 2, 0), chunk.Data[0]);
            reader.FileClose();
        }

        [Fact]
        public void DispatcherReplaysTheRecordedSamplesInOrder()
        {
            WriteFile();
            var dispatcher = new Dispatcher { FileMagic = Magic, ReplayUntilStop = false };
            var received = new Dictionary<int, List<int>>();
            var finished = new ManualResetEventSlim();
            // Chunks are appended per channel in arrival order, so the final comparison also
            // checks the order of replay.
            dispatcher.EvtRawDataInt32 += (stream, packet) =>
            {
                foreach (DataChunk<int> chunk in packet.Data.Values)
                {
                    if (!received.ContainsKey(chunk.ID))
                    {
                        received[chunk.ID] = new List<int>();
                    }
                    received[chunk.ID].AddRange(chunk.Data);
                }
            };
            dispatcher.EvtState += (source, args) =>
            {
                // Reaching FinishRecording marks the end of the replay and releases the wait
                // below.
                if (args.State == DispatcherBase.enState.FinishRecording)
                {
                    finished.Set();
                }
            };

            dispatcher.FileOpen(fileName);
            Assert.Equal(2, dispatcher.Recordings);
            // Only recording 1 is replayed, with all three channels of the analog stream;
            // ReplayUntilStop is false, so the replay runs once.
            dispatcher.Replay(1, new List<(Guid StreamID, List<int> ChannelIDs)> { (analogStream, new List<int>(ChannelIDs)) });

            // If no FinishRecording arrives within 10 seconds, the test fails instead of hanging.
            Assert.True(finished.Wait(10000));
            foreach (int id in ChannelIDs)
            {
                int[] expected = Enumerable.Range(0, Blocks).SelectMany(block => Enumerable.Range(0, SamplesPerBlock).Select(i => Sample(1, id, block, i))).ToArray();
                Assert.Equal(expected, received[id]);
            }
            dispatcher.FileClose();
        }

        [Fact]
        public void DispatcherRefusesAFileWithAnotherMagicOrAnOldVersion()
        {
            WriteFile();
            var dispatcher = new Dispatcher { FileMagic = "Cardio2D" };
            // The file carries the magic "CMCRaw", so opening with another expected magic must
            // fail with a message mentioning "magic".
            ExcFileIO wrongMagic = Assert.Throws<ExcFileIO>(() => dispatcher.FileOpen(fileName));
            Assert.Contains("magic", wrongMagic.Message);

            string text = File.ReadAllText(fileName);
            // "FileVersion=4 " has a trailing space so it is as long as "FileVersion=14", which
            // leaves every later offset in the file where it was.
            File.WriteAllText(fileName, text.Replace("FileVersion=14", "FileVersion=4 "));
            dispatcher.FileMagic = Magic;
            ExcFileIO oldVersion = Assert.Throws<ExcFileIO>(() => dispatcher.FileOpen(fileName));
            Assert.Contains("version", oldVersion.Message);
            // After the refused open the dispatcher must report no file open.
            Assert.False(dispatcher.IsFileOpen);
        }
    }
}
