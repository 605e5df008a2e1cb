/*
 * Pairs spikes in a reference train with spikes in a test train. Both timestamp lists are sorted
 * in place, a global offset is estimated by cross-correlating binned histograms of the trains, and
 * the test train is shifted by it. A single forward pass then matches each reference spike to test
 * spikes within plus or minus jitter. The resulting Alignment records, for each reference spike,
 * whether it had no, one or several candidates, along with the coincident pairs and the counts
 * behind the matched fraction. JitterHandling decides the outcome when several candidates share
 * one window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Branelor.MathTools.MathNetHelpers;
using Branelor.MathTools.Statistics;
using MathNet.Numerics.LinearAlgebra;

namespace Branelor.MathTools.Analysis
{

    public class SpikeTrainAlignment
    {
        /// <summary>
        /// Index is the position in the sorted train; a test spike's Timestamp is its shifted value
        /// truncated to long.
        /// </summary>
        public class Spike
        {
            private readonly int _index;
            private readonly long _timeStamp;

            public int Index => _index;

            public long Timestamp => _timeStamp;

            public Spike(int index, long timeStamp)
            {
                _index = index;
                _timeStamp = timeStamp;
            }
        }

        public class AlignedSpike
        {
            /// <summary>
            /// How many test spikes fell within the jitter window of a reference spike.
            /// </summary>
            public enum enMatchingSpikes
            {
                None,
                Unique,
                Multiple
            }

            public enMatchingSpikes MatchingSpikes { get; set; }
            public Spike ReferenceSpike { get; set; }
            public Spike MatchedSpike { get; set; }

            public bool HasMatch => MatchedSpike != null;

            public static AlignedSpike CreateUnmatched(Spike referenceSpike, enMatchingSpikes type = enMatchingSpikes.None)
            {
                return new AlignedSpike { ReferenceSpike = referenceSpike, MatchingSpikes = type };
            }

            public static AlignedSpike CreateMatched(Spike referenceSpike, Spike matched, enMatchingSpikes type)
            {
                return new AlignedSpike { ReferenceSpike = referenceSpike, MatchingSpikes = type, MatchedSpike = matched };
            }
        }

        public class Alignment
        {
            public int NumberCoincidentSpikes => CoincidentSpikes.Count;
            /// <summary>
            /// Counts reference spikes that had several candidates, whether they ended up matched
            /// or not.
            /// </summary>
            public int NumberOverlapMatches { get; private set; }
            public enJitterHandling JitterHandling => _usedJitterHandling;
            public int NumberSpikesInReferenceTrain => _numSpikesReferenceTrain;

            public List<Tuple<Spike, Spike>> CoincidentSpikes => _coincidentSpikes;
            public List<AlignedSpike> AlignedSpikeTrain => _alignedSpikeTrain;

            private readonly List<Tuple<Spike, Spike>> _coincidentSpikes;
            private readonly List<AlignedSpike> _alignedSpikeTrain;
            private readonly enJitterHandling _usedJitterHandling;
            private readonly int _numSpikesReferenceTrain;

            public Alignment(enJitterHandling jitterHandling, int numSpikesInReferenceTrain)
            {
                _coincidentSpikes = new List<Tuple<Spike, Spike>>();
                _alignedSpikeTrain = new List<AlignedSpike>();
                _usedJitterHandling = jitterHandling;
                NumberOverlapMatches = 0;
                _numSpikesReferenceTrain = numSpikesInReferenceTrain;
            }

            public void AddNonMatchedSpike(Spike spike, AlignedSpike.enMatchingSpikes type = AlignedSpike.enMatchingSpikes.None)
            {
                _alignedSpikeTrain.Add(AlignedSpike.CreateUnmatched(spike, type));

                if (type == AlignedSpike.enMatchingSpikes.Multiple)
                {
                    NumberOverlapMatches++;
                }
            }

            public void AddSpikeWithUniqueMatch(Spike spike, Spike matchedSpike)
            {
                _alignedSpikeTrain.Add(AlignedSpike.CreateMatched(spike, matchedSpike, AlignedSpike.enMatchingSpikes.Unique));
                _coincidentSpikes.Add(new Tuple<Spike, Spike>(spike, matchedSpike));
            }

            public void AddSpikeWithNonUniqueMatch(Spike spike, Spike matchedSpike)
            {
                _alignedSpikeTrain.Add(AlignedSpike.CreateMatched(spike, matchedSpike, AlignedSpike.enMatchingSpikes.Multiple));
                _coincidentSpikes.Add(new Tuple<Spike, Spike>(spike, matchedSpike));
                NumberOverlapMatches++;
            }

            /// <summary>
            /// Divides coincident pairs by the reference spike count. Under DontMatch the
            /// overlapping spikes can be dropped from the denominator, because that mode never
            /// matches them. A zero denominator yields 0. Example: 2 reference spikes, 1 coincident
            /// pair and 1 overlap give 1 / (2 - 1) = 1.0, or 0.5 with the flag off.
            /// </summary>
            public double GetFractionMatchedSpikes(bool ignoreOverlapsInDontMatchJitterHandling = true)
            {
                var numSpikes = (double)NumberSpikesInReferenceTrain;
                if (JitterHandling == enJitterHandling.DontMatch && ignoreOverlapsInDontMatchJitterHandling)
                {
                    numSpikes -= NumberOverlapMatches;
                }

                if (numSpikes == 0)
                {
                    return 0;
                }

                return CoincidentSpikes.Count / numSpikes;
            }

        }

        /// <summary>
        /// DontMatch leaves a spike with several candidates unmatched, FirstMatch takes the
        /// earliest candidate, and ClosestMatch takes the one with the smallest absolute time
        /// difference.
        /// </summary>
        public enum enJitterHandling
        {
            DontMatch,
            FirstMatch,
            ClosestMatch
        }

        public enJitterHandling JitterHandling { get; set; }

        private readonly long _maxShift;
        private readonly long _jitter;
        private readonly long _tick;

        public double Shift { get; private set; }


        /// <summary>
        /// tick is the histogram bin width and hence the step of the estimated shift, maxShift
        /// bounds the shift search, and jitter is the inclusive matching tolerance, all in
        /// timestamp units.
        /// </summary>
        public SpikeTrainAlignment(long tick, long maxShift, long jitter)
        {
            _maxShift = maxShift;
            _jitter = jitter;
            _tick = tick;

            JitterHandling = enJitterHandling.DontMatch;
        }

        public Alignment Compute(List<long> timeStamps1, List<long> timeStamps2)
        {
            // Shift is not updated on either early return, so it keeps any value left by an
            // earlier call.
            if (timeStamps1.Count == 0)
            {
                return new Alignment(JitterHandling,0);
            }

            if (timeStamps2.Count == 0)
            {
                timeStamps1.Sort();
                var unmatched = new Alignment(JitterHandling, timeStamps1.Count);
                for (var i = 0; i < timeStamps1.Count; i++)
                {
                    unmatched.AddNonMatchedSpike(new Spike(i, timeStamps1[i]));
                }
                return unmatched;
            }

            var referenceSpikes = timeStamps1;
            var testSpikes = timeStamps2;

            // Sorts the caller's lists in place; the forward pass in AlignSpikeTrains depends on
            // both being ascending.
            referenceSpikes.Sort();
            testSpikes.Sort();

            var rudeData = Vector<double>.Build.DenseOfEnumerable(timeStamps1.Select(c=>(double)c));
            var smoothData = Vector<double>.Build.DenseOfEnumerable(timeStamps2.Select(c=>(double)c));
            
            var shift = ComputeShiftBetweenTwoTrains(rudeData, smoothData);
            Shift = shift;
            // Moves the test train onto the reference train's time base in place.
            smoothData.Add(shift, smoothData);

            return AlignSpikeTrains(rudeData, smoothData);
        }

        private double ComputeShiftBetweenTwoTrains(Vector<double> stroer,Vector<double> netter)
        {
            double min,max;
            {
                min = Math.Min(stroer.Min(), netter.Min());
            }

            {
                max = Math.Max(stroer.Max(), netter.Max());
            }
            // Both histograms share the origin min and bin width _tick, so their bins line up.
            var y1 = KernelDensityEstimation.Histogram(stroer, min, _tick, max);
            var y2 = KernelDensityEstimation.Histogram(netter, min, _tick, max);
            var windowSize = (int)Math.Ceiling(_maxShift / (double)_tick);
            var correlationResult = CrossCorrelation.Compute(y1, y2, windowSize);
            
            // Index windowSize of the correlation is treated as zero lag, so the peak's offset
            // from it in bins, times _tick, is the shift. Example: maxShift 10 and tick 3 give
            // windowSize 4, and a peak at index 6 yields (6 - 4) * 3 = 6.
            return (correlationResult.Correlation.AbsoluteMaximumIndex() - windowSize) * _tick;
        }


        private Alignment AlignSpikeTrains(Vector<double> referenceTrain, Vector<double> testTrain)
        {
            var result = new Alignment(JitterHandling, referenceTrain.Count);
            // iSpike2 is the first test spike not yet consumed or skipped; because both trains are
            // ascending, it carries over from one reference spike to the next.
            var iSpike2 = 0;

            for (var i = 0; i < referenceTrain.Count; i++)
            {
                var currentSpike = new Spike(i, (long)referenceTrain[i]);

                // Überspringe alle Spikes, die eine zu große negative Verschiebung aufweisen würden
                while (iSpike2 < testTrain.Count && testTrain[iSpike2] + _jitter < currentSpike.Timestamp)
                {
                    iSpike2++;
                }
                // iSpike2 zeigt nun auf die erste Zahl größer als spikes1 bei Verschiebung.

                if (iSpike2 == testTrain.Count || testTrain[iSpike2] > currentSpike.Timestamp + _jitter)
                {
                    result.AddNonMatchedSpike(currentSpike);
                    continue;
                }

                var matchedSpikes = new List<Spike> { new Spike(iSpike2, (long)testTrain[iSpike2]) };

                // Collects each further test spike up to reference + jitter; the skip loop already
                // enforces the lower bound.
                for (var k = iSpike2 + 1; k < testTrain.Count; k++)
                {
                    if (testTrain[k] > currentSpike.Timestamp + _jitter)
                    {
                        break;
                    }

                    matchedSpikes.Add(new Spike(k, (long)testTrain[k]));
                }

                if (matchedSpikes.Count == 1) // Unique
                {
                    result.AddSpikeWithUniqueMatch(currentSpike, matchedSpikes[0]);
                }
                else if (matchedSpikes.Count > 1) // Multiple
                {
                    iSpike2 = ComputeAlignment(result, currentSpike, matchedSpikes);
                }
                else // None
                {
                    result.AddNonMatchedSpike(currentSpike);
                }

                // Steps past the test spike just used so the next reference spike cannot reuse it.
                // For DontMatch, ComputeAlignment returns one less, so the pointer stays on the
                // first candidate.
                iSpike2++;
            }

            return result;
        }

        /// <summary>
        /// Resolves a window with several candidates and returns the test index that the caller's
        /// increment then steps past. Example with jitter 2, reference spikes 10 and 20, and
        /// shifted test spikes 9, 11 and 21: spike 10 sees candidates 9 and 11. DontMatch leaves it
        /// unmatched and keeps the pointer on 9. ClosestMatch finds both 1 away, takes 9 and moves
        /// on to 11. In both cases spike 20 then matches 21 uniquely.
        /// </summary>
        private int ComputeAlignment(Alignment result, Spike currentSpike, List<Spike> matchedSpikes)
        {
            switch (JitterHandling)
            {
                case enJitterHandling.DontMatch:
                    result.AddNonMatchedSpike(currentSpike, AlignedSpike.enMatchingSpikes.Multiple);
                    return matchedSpikes[0].Index - 1;

                case enJitterHandling.FirstMatch:
                    result.AddSpikeWithNonUniqueMatch(currentSpike, matchedSpikes[0]);
                    return matchedSpikes[0].Index;
                case enJitterHandling.ClosestMatch:
                    var minlJitter = matchedSpikes.Min(c => Math.Abs(c.Timestamp - currentSpike.Timestamp));
                    // Find returns the first spike at the minimal distance, so ties go to the
                    // earlier timestamp.
                    var closest = matchedSpikes.Find(c => Math.Abs(c.Timestamp - currentSpike.Timestamp) == minlJitter);

                    result.AddSpikeWithNonUniqueMatch(currentSpike, closest);

                    return closest.Index;

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
