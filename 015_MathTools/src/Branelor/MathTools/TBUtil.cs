using System;
using System.Linq;

namespace Branelor.MathTools
{
    /// <summary>
    /// Mean, standard deviation and number of samples.
    /// </summary>
    public class AveResult
    {
        public double mean;
        public double stdDev;
        public int samples;
    }

    /// <summary>
    /// Small statistics and geometry tools.
    /// </summary>
    public static class TBUtil
    {
        /// <summary>
        /// Mean and (population) standard deviation of the values.
        /// </summary>
        public static AveResult Ave(double[] values)
        {
            AveResult result = new AveResult { samples = values.Length };
            if (values.Length > 0)
            {
                result.mean = values.Average();
                result.stdDev = Math.Sqrt(values.Sum(v => (v - result.mean) * (v - result.mean)) / values.Length);
            }
            return result;
        }

        /// <summary>
        /// Mean and standard deviation of the values within sigmaFactor standard deviations of the mean,
        /// so that outliers (heartbeats in a noise estimate) do not count.
        /// </summary>
        public static AveResult Ave(double[] values, int sigmaFactor)
        {
            AveResult all = Ave(values);
            return Ave(values.Where(v => Math.Abs(v - all.mean) <= sigmaFactor * all.stdDev).ToArray());
        }

        /// <summary>
        /// Euclidean distance between two points.
        /// </summary>
        public static double Distance(int x1, int y1, int x2, int y2)
        {
            return Math.Sqrt((double)(x2 - x1) * (x2 - x1) + (double)(y2 - y1) * (y2 - y1));
        }
    }
}
