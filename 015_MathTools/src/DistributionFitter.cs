/*
 * Refits a Normal or Exponential distribution to observations, optionally weighted, and keeps the
 * random source of the distribution passed in. FitDistribution picks the estimator from the
 * runtime type of the template. Weights computes a weighted mean and WeightedStd a weighted
 * spread, and both feed the Normal fit.
 */
using System;
using System.Linq;
using MathNet.Numerics.Distributions;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Double;
using MathNet.Numerics.Statistics;

internal static class DistributionFitter
{
    /// <summary>
    /// Only the template's type and random source are used; its parameters do not affect the
    /// result. Any other distribution type throws ArgumentException.
    /// </summary>
    public static IContinuousDistribution FitDistribution(IContinuousDistribution type, Vector<double> observations, Vector<double> weights = null)
    {
        if (type is Normal normal)
        {
            return Normal(normal, observations, weights);
        }
        else  if (type is MathNet.Numerics.Distributions.Exponential)
        {
            return Exponential((Exponential)type, observations, weights);
        }
        else
        {
            throw new ArgumentException("Unknown distribution type");
        }
    }

    private static IContinuousDistribution Exponential(Exponential distribution, Vector<double> observations, Vector<double> weights = null)
    {
        // The rate is the inverse of the (weighted) mean; observations with mean 0.5 give rate 2.
        double rate = weights == null ? 1 / Statistics.Mean(observations) : 1 / Weights(observations, weights);
        return new Exponential(rate, distribution.RandomSource);
    }

    private static IContinuousDistribution Normal(Normal distribution, Vector<double> observations, Vector<double> weights = null)
    {
        double mean = weights == null ? Statistics.Mean(observations) : Weights(observations, weights);
        double std = weights == null ? Statistics.StandardDeviation(observations) : Math.Sqrt(WeightedStd(observations, weights, mean));
        // A NaN spread, such as from a single observation, falls back to a standard deviation of
        // 1. If the Normal constructor rejects the parameters, the exception is swallowed and null
        // is returned.
        if (double.IsNaN(std)) return new Normal(mean,1, distribution.RandomSource);

        IContinuousDistribution dist = null;
        try
        {
            dist = new Normal(mean, std, distribution.RandomSource);
        }
        catch (Exception)
        {

        }

        return dist;
    }

    /// <summary>
    /// Weighted mean: observations [1, 3] with weights [1, 3] give (1 + 9) / 4 = 2.5.
    /// </summary>
    private static double Weights(this Vector<double> observations, Vector<double> weights) => observations.DotProduct(weights) / weights.Sum();

    private static double WeightedStd(this Vector<double> observations, Vector<double> weights, double mean)
    {
        double squares = 0;
        double sumWeights = 0;
        double sumSqerweights = 0;
        for (int i = 0; i < observations.Count; i++)
        {
            double errStatistic = (observations[i] - mean);
            double weight = weights[i];
            squares += weight * (errStatistic * errStatistic);
            sumWeights += weight;
            sumSqerweights += weight * weight;
        }
        // Returns the squared spread, and the caller takes the root. For weights [0.5, 0.5], x [1,
        // 3] and mean 2: squares = 1, sumWeights = 1, sumSqerweights = 0.5, giving 1 / (1 - 0.5) *
        // 1 = 2, so the standard deviation is about 1.414.
        return sumWeights / (sumWeights * sumWeights - sumSqerweights) * squares;
    }
}
