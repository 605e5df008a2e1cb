/*
 * Fits a mixture of one-dimensional distributions to observations with expectation-maximization.
 * Fit starts from the priors and distributions given to the constructor and repeats two steps. The
 * E step fills Responsibilities with each component's weighted density for each observation. The M
 * step normalizes those values, re-estimates the component weights and refits each component
 * through DistributionFitter. Converge stops the loop on a small relative change in the
 * log-likelihood, the iteration cap, or a non-finite likelihood, and the final values are written
 * back into the vector and list the constructor received.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MathNet.Numerics;
using MathNet.Numerics.Distributions;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Double;

internal class MixtureEstimator
{
    private readonly Vector<double> _priors;
    private readonly List<IContinuousDistribution> _distributions;
    private double _logLikelihood;

    /// <summary>
    /// Weights of the components
    /// </summary>
    public Vector<double> Weights => _priors;
    /// <summary>
    /// Type of distributions that describe the components, and estimated parameters of them
    /// </summary>
    public List<IContinuousDistribution> Distributions => _distributions;
    /// <summary>
    /// Max number of iterations, default: 10000
    /// </summary>
    public int MaxIterations { get; set; }
    /// <summary>
    /// Number of iterations
    /// </summary>
    public int IterationCount { get; private set; }
    /// <summary>
    /// True if model converged, false if not
    /// </summary>
    public bool Converged { get; private set; }

    /// <summary>
    /// Max relative delta to consider convergence, default 0.001
    /// </summary>
    public double Tolerance { get; set; }

    /// <summary>
    /// "Inner matrix", estimated probabitlies of components for each observation
    /// </summary>
    public Matrix<double> Responsibilities { get; private set; }

    public MixtureEstimator(Vector<double> priors, List<IContinuousDistribution> initialDistributions)
    {
        _priors = priors;
        _distributions = initialDistributions;
        MaxIterations = 10000;
        Tolerance = 0.001;
    }

    public void Fit(Vector<double> observations)
    {
        int len = observations.Count;
        // Rows are components and columns are observations.
        Responsibilities = DenseMatrix.Create(Distributions.Count, len, 0.0);
        Vector<double> weights = DenseVector.OfVector(Weights);
        List<IContinuousDistribution> distributions = Distributions.ToList();

        // initial log-likelihood
        _logLikelihood = ComputeLogLikelihood(weights, distributions, observations);

        IterationCount = 0;
        var converged = false;

        do
        {
            /* E step */
            for (int i = 0; i < Distributions.Count; i++)
            {
                int index = i;
                Vector<double> currentWeights = weights;
                var clusterProbabilityRow =
                    observations.Map(x => currentWeights[index] * distributions[index].Density(x), Zeros.AllowSkip);
                Responsibilities.SetRow(i, clusterProbabilityRow);
            }

            /* M step */
            var columnSums = Responsibilities.ColumnSums();

            Vector<double> columnScales = DenseVector.Create(len, 0.0);
            // Each column is divided by its sum so that the components' shares for one observation
            // add up to 1. For example, [0.3, 0.1] becomes [0.75, 0.25]. A zero column gets scale
            // 0 and stays all zero.
            columnScales.MapIndexedInplace((idx, val) =>
            {
                if (columnSums[idx] == 0d) return 0.0;
                return 1.0 / columnSums[idx];
            }, Zeros.AllowSkip);

            Responsibilities.MapIndexedInplace((row, col, value) => value * columnScales[col], Zeros.AllowSkip);
            // Row sums are the effective number of observations per component; NaN or infinite
            // sums are set to 0.
            weights = Responsibilities.RowSums();

            weights.Map(
                x => (double.IsNaN(x) || double.IsInfinity(x)) ? 0.0 : x, weights, Zeros.AllowSkip);

            for (int i = 0; i < Distributions.Count; i++)
            {
                // A component with no share is skipped and keeps its previous distribution.
                if (weights[i] == 0d) continue;
                Responsibilities.SetRow(i,
                    Responsibilities.Row(i).Divide(weights[i]));
                distributions[i] =
                    DistributionFitter.FitDistribution(distributions[i], observations, Responsibilities.Row(i));
            }

            var sum = weights.Sum();
            // Normalizing by the total turns the effective counts into mixing weights that sum to
            // 1.
            weights.Divide(sum, weights);

            double l = ComputeLogLikelihood(weights, distributions, observations);
            converged = Converge(l, IterationCount);
            _logLikelihood = l;
            IterationCount += 1;
        } while (!converged);

        // Reaching the iteration cap counts as not converged, even though Converge ended the loop.
        Converged = IterationCount < MaxIterations;
        // SetValues writes into the priors vector passed to the constructor, so the caller's
        // vector changes too.
        Weights.SetValues(weights.ToArray());

        for (int i = 0; i < distributions.Count; i++)
        {
            Distributions[i] = distributions[i];
        }
    }

    private bool Converge(double stat, int iterations)
    {
        if (Tolerance > 0)
        {
            // Relative test against the previous log-likelihood: with a previous value of -1000
            // and tolerance 0.001, iteration stops once the change is at most 1.
            if (Math.Abs(_logLikelihood - stat) <= Tolerance * Math.Abs(_logLikelihood)) return true;
            if (MaxIterations > 0 && iterations >= MaxIterations) return true;
        }
        else if (iterations >= MaxIterations) return true;

        if (double.IsNaN(stat)) return true;

        if (double.IsInfinity(stat)) return true;
        return false;
    }

    public static double ComputeLogLikelihood(Vector<double> weights, List<IContinuousDistribution> distributions, Vector<double> observations)
    {
        // Implements the log-likelihood function
        double result = 0;
        object syncLock = new object();

        // Each worker sums its own share, and the partial sums are added under a lock so that
        // concurrent additions to result are not lost.
        Parallel.For(0, observations.Count, () => { return 0.0; }, (i, state, sum) =>
        {
            double x = observations[i];
            double logSum = 0.0;
            for (int j = 0; j < weights.Count; j++)
            {
                logSum += weights[j] * distributions[j].Density(x);
            }

            // Observations whose mixture density is zero, negative or NaN add nothing instead of
            // producing a log of zero or NaN.
            if (!(logSum > 0)) return sum;
            return sum + Math.Log(logSum);
        }, (s) => { lock (syncLock) result += s; });

        return result;
    }
}
