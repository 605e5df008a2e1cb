/*
 * Detects downward peaks that fall below a negative threshold, and Peak holds a peak's time stamp
 * and amplitude. FindPeaks scales the threshold factor by a median-absolute-deviation noise
 * estimate. The scan follows each descent to its bottom, then skips DeadCount samples before
 * searching again. Time stamps are the sample index times Tick.
 */
using System;
using System.Collections.Generic;
using MathNet.Numerics;
using MathNet.Numerics.LinearAlgebra;

namespace Branelor.MathTools.PeakDetection
{
    [Serializable]
    public class Peak
    {

        public Peak(long timeStamp, double amplitude)
        {
            TimeStamp = timeStamp;
            Amplitude = amplitude;
        }

        public long TimeStamp { get; }

        public double Amplitude { get; }
    }

    public class PeakDetector : IPeakDetector
    {
        private long tick;

        public long Tick
        {
            get { return tick; }
            set
            {
                // DeadCount is rescaled so the dead window keeps its time length, for example 300
                // samples at tick 10 become 150 at tick 20; a value of 0 throws a division-by-zero
                // exception.
                DeadCount = (int)(DeadCount * tick / value);
                tick = value;
            }
        }

        private double threshold;

        public double Threshold
        {
            get { return threshold; }
            // The threshold is stored as a negative magnitude, so both 3 and -3 store -3.
            set { threshold = -Math.Abs(value); }
        }

        double IPeakDetector.MinPeakHeight
        {
            get { return Threshold; }
            set { Threshold = value; }
        }


        private int deadCount;

        public int DeadCount
        {
            get { return deadCount; }
            set { deadCount = value; }
        }

        public PeakDetector()
        {
            tick = 10;
            threshold = -3;
            // The default dead window is 3000 time units, which is 300 samples at tick 10.
            DeadCount = (int)(3000 / tick);
        }

        public IEnumerable<Peak> FindPeaks(Vector<double> data)
        {
            var noise = Branelor.MathTools.SignalProcessing.NoiseEstimate.MedianAbsoluteDeviation(data);

            return FindPeaksFromNoise(data, noise);
        }

        public List<Peak> FindPeaksFromNoise(Vector<double> data, double noise)
        {
            // With the default factor -3 and a noise of 0.5, the threshold is -1.5.
            return FindPeaksFromThreshold(data, threshold * noise);
        }

        public List<Peak> FindPeaksFromThreshold(Vector<double> data)
        {
            return FindPeaksFromThreshold(data, threshold);
        }

        private List<Peak> FindPeaksFromThreshold(Vector<double> data, double threshold)
        {
            int i = 0;
            var ret = new List<Peak>();
            while (i < data.Count)
            {
                var lastMax = data[i];
                var lowerThreshold = threshold;

                // Only a sample at or below the threshold can start a peak, and only if it is not
                // rising from the previous sample.
                if (lastMax > lowerThreshold)
                {
                    i++;
                    continue;
                }

                if (i != 0)
                {
                    var previousValue = data[i - 1];
                    var currentValue = data[i];
                    if (previousValue < currentValue)
                    {
                        i++;
                        continue;
                    }
                }

                //get the peak
                var newPeak = ComputePeak(data, ref i);
                ret.Add(newPeak);

                //increase the last index to the positive after dead window
                i += deadCount;
            }
            return ret;
        }

        /// <summary>
        /// The walk goes forward while values do not increase, and equal values continue it, so the
        /// stamp lands on the last sample of a flat bottom.
        /// </summary>
        private Peak ComputePeak(Vector<double> data, ref int index)
        {
            var lastMax = data[index];
            index++;
            while (index < data.Count)
            {
                var dataValue = data[index];
                if (dataValue > lastMax)
                    break;
                lastMax = dataValue;
                index++;
            }

            return new Peak((index - 1) * tick, lastMax);
        }
    }
}
