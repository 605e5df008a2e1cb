/*
 * Compares discrete probability vectors using base-2 logarithms. It offers the directed
 * Kullback-Leibler divergence, its average over both directions, and the Jensen-Shannon divergence
 * taken against the midpoint distribution.
 */
using MathNet.Numerics.LinearAlgebra;
using System;

namespace Branelor.MathTools.Statistics
{
    public static class KullbackLeiblerDivergence
    {
        /// <summary>
        /// Kullback-Leibler divergence, measured in Shannons (base 2)
        /// </summary>
        /// <param name="pVect1"></param>
        /// <param name="pVect2"></param>
        /// <returns></returns>
        public static double Compute(Vector<double> pVect1, Vector<double> pVect2)
        {
            // Sums p·(log2 p − log2 q). For example, p=(0.5,0.5) and q=(0.25,0.75) give 0.5·1 +
            // 0.5·(−0.585) ≈ 0.21. A zero in p yields 0·−∞ = NaN, and a zero only in q yields
            // infinity.
            return (pVect1.PointwiseMultiply(pVect1.Map<double>((double x) => Math.Log(x, 2)) - pVect2.Map<double>((double x) => Math.Log(x, 2)))).Sum();
        }

        public static double ComputeSymmetric(Vector<double> pVect1, Vector<double> pVect2)
        {
            var logp = pVect1.Map<double>((double x) => Math.Log(x, 2));
            var logq = pVect2.Map<double>((double x) => Math.Log(x, 2));

            var d1 = pVect1.PointwiseMultiply(logp - logq).Sum();
            var d2 = pVect2.PointwiseMultiply(logq - logp).Sum();

            return (d1+d2) / 2d;
        }

        public static double ComputeJensenShannon(Vector<double> pVect1, Vector<double> pVect2)
        {
            var logp = pVect1.Map<double>((double x) => Math.Log(x, 2));
            var logq = pVect2.Map<double>((double x) => Math.Log(x, 2));

            // Takes log2 of the elementwise mean m=(p+q)/2, so the result averages the divergences
            // of p and of q from m.
            var mid = ((pVect1 + pVect2) / 2d).Map<double>((double x) => Math.Log(x, 2));

            return 0.5 * (pVect1.PointwiseMultiply(logp - mid).Sum() + pVect2.PointwiseMultiply(logq-mid).Sum());
        }
        
    }
}
