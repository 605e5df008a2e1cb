using System;
using System.Collections.Generic;
using MathNet.Numerics.Statistics;
using MathNet.Numerics.LinearAlgebra;

namespace Branelor.MathTools.PeakDetection
{
    /// <summary>
    /// Base implementation of peak detector.
    /// </summary>
    public abstract class BasePeakDetector : IPeakDetector
    {
        protected double threshold;

        private long tick;

        /// <inheritdoc />
        public abstract IEnumerable<Peak> FindPeaks(Vector<double> data);

        /// <inheritdoc />
        public double Threshold { get => threshold; set => threshold = -System.Math.Abs(value); }

        /// <inheritdoc />
        public long Tick { get => tick; set => tick = value; }

        double IPeakDetector.MinPeakHeight { get => Threshold; set => Threshold = value; }

        protected BasePeakDetector()
        {
        }

        /// <summary>
        /// Estimates noise level based on Median absolute deviation (<see href="https://en.wikipedia.org/wiki/Median_absolute_deviation"/>).
        /// </summary>
        public static double EstimateNoise(Vector<double> data)
        {
            return data.Map(System.Math.Abs).Median() / 0.6745;
        }
    }
}
