/*
 * Pairs distributions with mixing weights. A WeightedDistribution holds one distribution and its
 * coefficient, which defaults to 1. A DistributionMixture keeps a list of them and exposes
 * separate lists of distributions and weights.
 */
using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics;
using MathNet.Numerics.Distributions;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Double;
using MathNet.Numerics.Statistics;

internal class WeightedDistribution
{
    private IContinuousDistribution _distribution;
    private double _coefficient;

    public IContinuousDistribution Distribution
    {
        get => _distribution;
        set => _distribution = value;
    }

    public double Weight
    {
        get => _coefficient; set => _coefficient = value;
    }

    public WeightedDistribution()
    {
    }

    public WeightedDistribution(IContinuousDistribution distr, double coeff = 1.0)
    {
        Distribution = distr;
        Weight = coeff;
    }
}

internal class DistributionMixture
{
    private List<WeightedDistribution> _data;

    public List<WeightedDistribution> Components
    {
        get => _data;
        set => _data = value;
    }

    /// <summary>
    /// Distributions and Weights build new lists on every access, so changing them does not change
    /// Components.
    /// </summary>
    public List<IContinuousDistribution> Distributions => Components.Select(k => k.Distribution).ToList();

    public List<double> Weights => Components.Select(k => k.Weight).ToList();

    public DistributionMixture()
    {
        Components = new List<WeightedDistribution>();
    }

    public DistributionMixture(IEnumerable<WeightedDistribution> data)
    {
        // The sequence is copied into a new list, so later changes to the caller's collection do
        // not reach Components.
        Components = new List<WeightedDistribution>(data);
    }
}
