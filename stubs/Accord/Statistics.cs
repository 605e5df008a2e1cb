// Stand-in for Accord.NET (Accord.Statistics.Distributions.Univariate, Accord.Statistics.Testing): only the members
// 015 calls. Distributions hand on to MathNet.Numerics; the goodness-of-fit tests compute statistic and p-value here.
using System;
using System.Linq;
using MathNet.Numerics.Distributions;

namespace Accord.Statistics.Distributions.Univariate
{
    /// <summary>
    /// Normal distribution.
    /// </summary>
    public class NormalDistribution
    {
        private readonly Normal normal;

        public NormalDistribution(double mean, double standardDeviation)
        {
            normal = new Normal(mean, standardDeviation);
        }

        /// <summary>
        /// The standard normal distribution (mean 0, standard deviation 1).
        /// </summary>
        public static NormalDistribution Standard => new NormalDistribution(0, 1);

        public double DistributionFunction(double x)
        {
            return normal.CumulativeDistribution(x);
        }
    }

    /// <summary>
    /// F (Fisher-Snedecor) distribution.
    /// </summary>
    public class FDistribution
    {
        private readonly FisherSnedecor distribution;

        public FDistribution(int degrees1, int degrees2)
        {
            distribution = new FisherSnedecor(degrees1, degrees2);
        }

        public double DistributionFunction(double x)
        {
            return distribution.CumulativeDistribution(x);
        }
    }
}

namespace Accord.Statistics.Testing
{
    using Accord.Statistics.Distributions.Univariate;

    /// <summary>
    /// One-sample Kolmogorov-Smirnov test of a sample against a fully specified distribution (two-sided).
    /// </summary>
    public class KolmogorovSmirnovTest
    {
        public double Statistic { get; private set; }

        public double PValue { get; private set; }

        /// <summary>
        /// Takes only a normal distribution and tests only the two-sided hypothesis, whereas
        /// Accord's test takes any univariate distribution and an optional one-sided alternative.
        /// In this stub the p-value is the asymptotic series of KolmogorovComplement at t =
        /// (sqrt(n) + 0.12 + 0.11/sqrt(n)) * D; for n = 25 and D = 0.2 that gives t ≈ 1.028. Accord
        /// instead takes the p-value from its Kolmogorov-Smirnov distribution for the sample size.
        /// </summary>
        public KolmogorovSmirnovTest(double[] sample, NormalDistribution hypothesizedDistribution)
        {
            double[] sorted = sample.OrderBy(x => x).ToArray();
            int n = sorted.Length;
            double d = 0;
            for (int i = 0; i < n; i++)
            {
                double f = hypothesizedDistribution.DistributionFunction(sorted[i]);
                d = System.Math.Max(d, System.Math.Max((i + 1.0) / n - f, f - (double)i / n));
            }
            Statistic = d;
            PValue = KolmogorovComplement((System.Math.Sqrt(n) + 0.12 + 0.11 / System.Math.Sqrt(n)) * d);
        }

        /// <summary>
        /// P(K > t) of the Kolmogorov distribution: 2 * sum (-1)^(k-1) exp(-2 k^2 t^2).
        /// </summary>
        private static double KolmogorovComplement(double t)
        {
            if (t < 0.2)
            {
                return 1;
            }
            double sum = 0;
            for (int k = 1; k <= 100; k++)
            {
                double term = System.Math.Exp(-2.0 * k * k * t * t);
                sum += (k % 2 == 1 ? term : -term);
                if (term < 1e-12)
                {
                    break;
                }
            }
            return System.Math.Max(0, System.Math.Min(1, 2 * sum));
        }
    }

    /// <summary>
    /// Anderson-Darling test of a sample against a fully specified distribution.
    /// </summary>
    public class AndersonDarlingTest
    {
        public double Statistic { get; private set; }

        public double PValue { get; private set; }

        /// <summary>
        /// Takes only a normal distribution, whereas Accord's test takes any univariate
        /// distribution.
        /// </summary>
        public AndersonDarlingTest(double[] sample, NormalDistribution hypothesizedDistribution)
        {
            double[] sorted = sample.OrderBy(x => x).ToArray();
            int n = sorted.Length;
            double sum = 0;
            for (int i = 0; i < n; i++)
            {
                double low = Clamp(hypothesizedDistribution.DistributionFunction(sorted[i]));
                double high = Clamp(hypothesizedDistribution.DistributionFunction(sorted[n - 1 - i]));
                sum += (2.0 * i + 1) * (System.Math.Log(low) + System.Math.Log(1 - high));
            }
            Statistic = -n - sum / n;
            PValue = 1 - AndersonDarlingDistribution(Statistic, n);
        }

        private static double Clamp(double p)
        {
            return System.Math.Min(1 - 1e-15, System.Math.Max(1e-15, p));
        }

        /// <summary>
        /// P(A² &lt; z) for a sample of size n (Marsaglia and Marsaglia 2004: asymptotic distribution and a correction for n).
        /// </summary>
        private static double AndersonDarlingDistribution(double z, int n)
        {
            double x = z < 2
                ? System.Math.Exp(-1.2337141 / z) / System.Math.Sqrt(z) * (2.00012 + (0.247105 - (0.0649821 - (0.0347962 - (0.011672 - 0.00168691 * z) * z) * z) * z) * z)
                : System.Math.Exp(-System.Math.Exp(1.0776 - (2.30695 - (0.43424 - (0.082433 - (0.008056 - 0.0003146 * z) * z) * z) * z) * z));
            if (x > 0.8)
            {
                double v = -130.2137 + (745.2337 - (1705.091 - (1950.646 - (1116.360 - 255.7844 * x) * x) * x) * x) * x;
                return x + v / n;
            }
            double c = 0.01265 + 0.1757 / n;
            if (x < c)
            {
                double t = x / c;
                t = System.Math.Sqrt(t) * (1 - t) * (49 * t - 102);
                return x + t * (0.0037 / (n * n) + 0.00078 / n + 0.00006) / n;
            }
            double u = (x - c) / (0.8 - c);
            u = -0.00022633 + (6.54034 - (14.6538 - (14.458 - (8.259 - 1.91864 * u) * u) * u) * u) * u;
            return x + u * (0.04213 / n + 0.01365 / (n * n)) / n;
        }
    }
}
