/*
 * Estimates noise scale as the median of the absolute sample values divided by 0.6745.
 */
using System;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.Statistics;

namespace Branelor.MathTools.SignalProcessing {
    public static class NoiseEstimate {
        public static double MedianAbsoluteDeviation(Vector<double> data) =>
            MathNet.Numerics.Statistics.Statistics.Median(data.Map(Math.Abs, MathNet.Numerics.LinearAlgebra.Zeros.Include)) / 0.6745;
    }
}
