/*
 * Scores how far apart two samples are. Both get kernel density estimates on one shared grid and
 * are normalised to probability vectors. The two directed Kullback-Leibler divergences are then
 * combined as their product over their sum.
 */
using System;
using MathNet.Numerics.LinearAlgebra;

namespace Branelor.MathTools.Statistics
{
    public static class IsolationInformation
    {
        public static double Compute(Vector<double> featP, Vector<double> featQ)
        {
            if ((featP.Count < 2) || (featQ.Count < 2))
            {
                return double.NaN;
            }

            var maxF = Math.Max(featP.Maximum(), featQ.Maximum());
            var minF = Math.Min(featP.Minimum(), featQ.Minimum());
            var fRng = maxF - minF;
            // The grid reaches 10% of the combined range past each end, so tails are kept.
            var min = minF - fRng / 10d;
            var max = maxF + fRng / 10d;
            var n = (int)(1 << 14);

            var pKde = KernelDensityEstimation.UnivariateEstimate(featP, min, max, n);
            var qKde = KernelDensityEstimation.UnivariateEstimate(featQ, min, max, n);

            var priP = pKde.Density.Divide(pKde.Density.Sum());
            var postP = qKde.Density.Divide(qKde.Density.Sum());
            var eps = 1E-10;
            // Adding eps and dividing by 1+N*eps keeps each vector summing to one and removes
            // zeros that would make the logs infinite.
            priP = (priP + eps) / (1 + priP.Count * eps);
            postP = (postP + eps) / (1 + postP.Count * eps);

            var klDivPQ = KullbackLeiblerDivergence.Compute(priP, postP);
            var klDivQP = KullbackLeiblerDivergence.Compute(postP, priP);

            return klDivPQ * klDivQP / (klDivPQ + klDivQP);
        }
    }
}
