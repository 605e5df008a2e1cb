using System;
using MathNet.Numerics.LinearAlgebra;

namespace Branelor.MathTools.Statistics
{
    /// <summary>
    /// Multivariate normal distribution given by its mean and covariance matrix.
    /// </summary>
    public class MultivariateNormalDistribution
    {
        private readonly Vector<double> mean;
        private readonly MathNet.Numerics.LinearAlgebra.Factorization.Cholesky<double> cholesky;
        private readonly double normalization;

        /// <summary>
        /// Throws ArgumentException when the covariance matrix is not positive definite.
        /// </summary>
        public MultivariateNormalDistribution(double[] mean, double[,] covariance, bool copy)
        {
            this.mean = Vector<double>.Build.DenseOfArray(mean);
            cholesky = Matrix<double>.Build.DenseOfArray(covariance).Cholesky();
            normalization = Math.Pow(2 * Math.PI, -mean.Length / 2.0) / Math.Sqrt(cholesky.Determinant);
        }

        public double ProbabilityDensityFunction(double[] x)
        {
            Vector<double> d = Vector<double>.Build.DenseOfArray(x) - mean;
            return normalization * Math.Exp(-0.5 * d.DotProduct(cholesky.Solve(d)));
        }
    }
}
