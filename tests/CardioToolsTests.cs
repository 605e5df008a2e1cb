/*
 * Builds a fixed field-potential train of 25000 samples at a 100 µs tick, with five spikes 500 ms
 * apart and a negative Gaussian T-wave 300 ms after each. It cuts the train into 100-sample chunks
 * stamped with their start time and feeds them to the heartbeat detector, the averager and both
 * T-wave detectors, checking each against the known beat and T-wave times. The path analyser and
 * the NaPeak2D XML round trip use hand-built latency tables instead.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Branelor.CardioTools;
using Branelor.DataStream;
using Xunit;

namespace Cardio2D.Tests
{
    /// <summary>
    /// Branelor.CardioTools on a synthetic field-potential train with known beat times.
    /// </summary>
    public class CardioToolsTests
    {
        private const long Tick = 100;                          // 10 kHz
        private const int SamplesPerChunk = 100;                // 10 ms chunks
        /// <summary>
        /// Times are in µs, so sample index is time / Tick: the beats sit at samples 2000, 7000,
        /// 12000, 17000 and 22000, 500 ms apart, which is the heart rate of 2 per second the
        /// detector test expects.
        /// </summary>
        private static readonly long[] BeatTimes = { 200000, 700000, 1200000, 1700000, 2200000 };
        /// <summary>
        /// Beats are 5000 samples apart and each T-wave spans ±1000 samples around +3000, so it
        /// ends 1000 samples before the next spike.
        /// </summary>
        private const long TWaveDelay = 300000;                 // T-wave 300 ms after the Na-peak

        /// <summary>
        /// Na-peaks (sharp drop to -1000, recovery within 0.5 ms) and a negative T-wave after each, with a little noise.
        /// </summary>
        private static int[] FieldPotential(int samples)
        {
            var data = new int[samples];
            // The fixed seed keeps the noise, and so every asserted range, the same on each run;
            // Next excludes its upper bound, so the noise lies in -10..10.
            var random = new Random(11);
            for (int i = 0; i < samples; i++)
            {
                data[i] = random.Next(-10, 11);
            }
            foreach (long beat in BeatTimes)
            {
                int s = (int)(beat / Tick);
                // The minimum is always the first sample, since -1000 plus noise (at most -990)
                // stays below -800 plus noise (at least -810).
                int[] spike = { -1000, -800, -600, -400, -200 };
                for (int k = 0; k < spike.Length; k++)
                {
                    data[s + k] += spike[k];
                }
                int t = (int)((beat + TWaveDelay) / Tick);
                // Gaussian of height 200 and width 300 samples (30 ms); the bound on t + k cuts
                // the last beat's wave, whose centre at sample 25000 is the end of the array, to
                // its first half.
                for (int k = -1000; k <= 1000 && t + k < samples; k++)
                {
                    data[t + k] -= (int)(200 * Math.Exp(-0.5 * Math.Pow(k / 300.0, 2)));
                }
            }
            return data;
        }

        /// <summary>
        /// Only whole chunks are produced; 25000 samples give 250 chunks, and the chunk starting at
        /// sample 7000 is stamped 700000.
        /// </summary>
        private static IEnumerable<DataChunk<int>> Chunks(int[] data)
        {
            for (int start = 0; start + SamplesPerChunk <= data.Length; start += SamplesPerChunk)
            {
                yield return new DataChunk<int>(1, start * Tick, false, data.Skip(start).Take(SamplesPerChunk).ToArray());
            }
        }

        [Theory]
        [InlineData(enHBDetectMode.FixedAmplitude)]
        [InlineData(enHBDetectMode.StandardDeviation)]
        public void HeartbeatDetectorFindsTheBeats(enHBDetectMode mode)
        {
            var detector = new HBDetector(1, -9);
            var beats = new List<HBDetector.HBTimeStampEventArgs>();
            detector.EvtHBTimeStamp += (sender, e) => beats.Add(e);
            detector.Tick = Tick;
            detector.ConversionFactor = 1;
            detector.HBDetectMode = mode;
            detector.HBMinMaxMode = enHBMinMaxMode.TwentyPercent;
            detector.HBTimeStampType = enHBTimeStampType.MinAmp;
            detector.DeadTime = 100000;
            detector.MinRiseTime = 300;
            detector.MaxRiseTime = 2000;
            // The spikes reach -1000 while the T-waves go no deeper than about -210, so a level of
            // 500 lies between them.
            detector.UserDefinedThreshold = 500;
            detector.SignalDefinedThreshold = 20;
            detector.SignalDefinedThresholdDuration = 100000;
            detector.DetectSearchInterval = 10000;
            detector.Reset();
            detector.ResetBuffer();

            foreach (DataChunk<int> chunk in Chunks(FieldPotential(25000)))
            {
                detector.AddRawData(chunk);
            }

            // MinAmp puts each stamp on the spike's first sample, exactly the beat time; the first
            // beat has no preceding interval, so only later rates are checked, and the amplitude
            // range is -1000 ±10 noise.
            Assert.Equal(BeatTimes, beats.Select(b => b.HBTimeStamp));
            Assert.All(beats.Skip(1), b => Assert.Equal(2.0, b.HeartRate, 6));
            Assert.All(beats, b => Assert.InRange(b.HBAmplitude, -1010, -990));
        }

        [Fact]
        public void AveragerAveragesTheBeatWindows()
        {
            var averager = new HBAverager(1) { Tick = Tick, ConversionFactor = 1, BufferSize = 200 };
            HBAverager.AverageHBEventArgs last = null;
            averager.EvtAverageHB += (sender, e) => last = e;
            // Window from 50 ms before to 450 ms after each stamp: 500000 / 100 = 5000 samples,
            // with the spike at index 500 and its T-wave 3000 samples later.
            averager.Start(50000, 450000);
            // Only four beats are stamped, matching the expected Samples of 4; the fifth window
            // would end at 2650000, past the 2.5 s of data.
            foreach (long beat in BeatTimes.Take(4))
            {
                averager.AddHBTimeStamp(beat);
            }

            foreach (DataChunk<int> chunk in Chunks(FieldPotential(25000)))
            {
                averager.AddRawData(chunk);
            }

            Assert.Equal(4, last.Samples);
            Assert.Equal(5000, last.MeanHB.Length);
            Assert.InRange(last.MeanHB[500], -1010, -990);
            Assert.InRange(last.MeanHB[500 + 3000], -210, -190);
            Assert.InRange(last.StdDev[500], 0, 100);
        }

        [Fact]
        public void TWaveDetectorFindsTheTWaveInTheAverage()
        {
            int[] data = FieldPotential(25000);
            // Beat 2's window is cut straight from the raw data, from 650000 (sample 6500) over
            // 5000 samples, so its spike lies 50000 µs in and the T-wave is expected 300 ms after
            // it, within ±5 ms.
            long[] average = data.Skip((int)((BeatTimes[1] - 50000) / Tick)).Take(5000).Select(v => (long)v).ToArray();
            var detector = new TDetectorAve { ChID = 1, Tick = Tick, ConversionFactor = 1, FirstDiffNeighbours = 100, InterPeakNoiseTime = 20000, MinPeakDuration = 2000, PeakFactor = 2000, TDetectionMode = enTDetectionTarget.Negative };
            detector.SetSearchInterval(50000, 450000);
            TDetection found = null;
            detector.EvtTDetection += (sender, e) => found = e.TDetection;

            detector.Detect(average, 50000);

            Assert.Equal(enTDetectionType.Minimum, found.Type);
            Assert.InRange(found.TimeStamp, TWaveDelay - 5000, TWaveDelay + 5000);
        }

        [Theory]
        [InlineData(1)]
        [InlineData(2)]
        [InlineData(3)]
        [InlineData(7)]
        public void RawTWaveStatisticsAverageNeighbouringPoints(int pointsToAverage)
        {
            var detector = new TDetectorRaw(1) { Tick = Tick, ConversionFactor = 1, PointsToAverage = pointsToAverage };
            var found = new List<TDetectorRaw.MinMaxInRawDataEventArgs>();
            detector.EvtTDetectionSingleMinMax += e => found.Add(e);
            detector.Start(100000, 450000);

            int[] data = FieldPotential(25000);
            List<DataChunk<int>> chunks = Chunks(data).ToList();
            for (int i = 0; i < chunks.Count; i++)
            {
                // Chunk i starts at i * 100 * 100, which equals 700000 at i = 70, so beat 2 is the
                // only stamp, added just before its own chunk; hence exactly one result.
                if (i * SamplesPerChunk * Tick == BeatTimes[1])
                {
                    detector.AddHBTimeStamp(BeatTimes[1]);
                }
                detector.AddRawData(chunks[i]);
            }

            Assert.Single(found);
            Assert.InRange(found[0].MinTimeStamp, TWaveDelay - 5000, TWaveDelay + 5000);
            // The T-wave depth of 200 plus noise of at most ±10 keeps the minimum within
            // -215..-185 for every PointsToAverage tried.
            Assert.InRange(found[0].MinAmplitude, -215, -185);
        }

        [Fact]
        public void PathAnalyzerFollowsTheEarliestToTheLatestChannel()
        {
            var analyzer = new PathAnalyzer { PropagationPath = enPropagationPath.EntireArray };
            for (int ch = 1; ch <= 4; ch++)
            {
                // The expected distance of 3 between channels 1 and 4 is the difference of their
                // second arguments, 3 - 0.
                analyzer.AddChannel(ch, ch - 1, 0);
            }
            var naPeak2D = new NaPeak2D { ClusterID = 0, TimeStamp = 5000 };
            naPeak2D.Latencies = new Dictionary<int, long> { { 1, 0 }, { 2, 1000 }, { 3, 2000 }, { 4, 3000 } };
            PropagationPath raised = null;
            analyzer.EvtPath += (sender, e) => raised = e.Path;

            // Channel 1 has the earliest latency (0) and channel 4 the latest (3000), so the
            // complete path runs from 1 to 4 with latency 3000; the returned path is the very
            // object passed to EvtPath.
            PropagationPath path = analyzer.Data(naPeak2D);

            Assert.Same(path, raised);
            Assert.Equal(1, path.Complete.FromChID);
            Assert.Equal(4, path.Complete.ToChID);
            Assert.Equal(3, path.Complete.Distance);
            Assert.Equal(3000, path.Complete.Latency);
        }

        [Fact]
        public void NaPeak2DWritesAndReadsBackMeasuredAndInterpolatedLatencies()
        {
            var naPeak2D = new NaPeak2D { ClusterID = 2, PaceMakerID = 123, TimeStamp = 987654 };
            // Key 123 equals PaceMakerID, so the pacemaker's own latency must also survive the
            // round trip.
            naPeak2D.Latencies = new Dictionary<int, long> { { 123, 5 }, { 7, 10 } };
            naPeak2D.InterpolatedLatencies = new Dictionary<int, long> { { 45, 12 } };

            var text = new StringWriter();
            using (XmlWriter writer = XmlWriter.Create(text))
            {
                naPeak2D.Write(writer);
            }
            var read = new NaPeak2D();
            using (XmlReader reader = XmlReader.Create(new StringReader(text.ToString())))
            {
                read.Read(reader);
            }

            Assert.Equal(123, read.PaceMakerID);
            Assert.Equal(987654, read.TimeStamp);
            Assert.Equal(naPeak2D.Latencies, read.Latencies);
            Assert.Equal(naPeak2D.InterpolatedLatencies, read.InterpolatedLatencies);
        }
    }
}
