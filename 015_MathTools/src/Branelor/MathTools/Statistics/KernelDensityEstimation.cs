using System;
using MathNet.Numerics;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.IntegralTransforms;
using Complex = System.Numerics.Complex;
using System.Linq;
using Branelor.MathTools.Optimization;
using Branelor.MathTools.MathNetHelpers;


namespace Branelor.MathTools.Statistics
{
    public static class KernelDensityEstimation
    {
        /// <summary>
        /// Compute kernel density estimates using a Guassian kernel in one-dimentsion
        /// </summary>
        /// <param name="data"></param>
        /// <param name="min"></param>
        /// <param name="max"></param>
        /// <param name="n"></param>
        /// <returns></returns>
        public static KernelDensityEstimate UnivariateEstimate(Vector<double> data, double min = double.NaN, double max = double.NaN, int n = (1 << 14))
        {
            // For more info, see: https://onlinelibrary.wiley.com/doi/epdf/10.1002/minf.201700179

            n = (int)(Math.Pow(2, Math.Ceiling(Math.Log(n, 2)))); // round up to power of 2 for fast computing using dct
            
            double dataMin;
            double dataMax;
            double dataRange;

            // if the 'min' or 'max' input are NaN we look at the data to cover all the data range
            if (double.IsNaN(min) || double.IsNaN(max))
            {
                dataMin = data.Minimum();
                dataMax = data.Maximum();
                dataRange = dataMax - dataMin;
                min = dataMin - dataRange / 10;
                max = dataMax + dataRange / 10;
            }

            double gridRange = max - min;
            var gridInc = gridRange / (n - 1);
            
            double numUniq = data.Distinct().Count(); // find the number of unique values in our distribution
            Vector<double> initialDensity = Histogram(data, min, gridInc, gridRange + gridInc).Divide(numUniq);
            Vector<double> initialDensityNorm = ForwardTransform(initialDensity.Divide(initialDensity.Sum()));
            double bandwidthPow2Normalised = EstimateBandwidth(initialDensityNorm, n, numUniq);
            Vector<double> smoothedDensityNorm = ApplyGaussianKernel(initialDensityNorm, n, bandwidthPow2Normalised); // Kernel function at a specific grid bandwidth value

            KernelDensityEstimate kde = new KernelDensityEstimate { Density = InverseTransform(smoothedDensityNorm) / gridRange, Bandwidth = Math.Sqrt(bandwidthPow2Normalised) * gridRange };
            kde.GridPoints = Vector<double>.Build.Dense(kde.Density.Count, (int i) => (min + (i * gridInc)));

            return kde;
        }


        // HELPERS

        // Histogram counts
        // Count the number of each occurance in our distribution (discretised)
        // Returns the number of data entries for each value of 'x', between 'min' and 'max' in increments of 'step'
        internal static Vector<double> Histogram(Vector<double> x, double min, double step, double max)
        {
            int grid_len = Math.Max((int)(Math.Ceiling(max / step)), (int)((x.Max() - min) / step) + 1);
            Vector<double> hist = Vector<double>.Build.Dense(grid_len);

            foreach (var item in x)
            {
                int offset = (int)((item - min) / step);
                hist[offset] += 1;
            }
            return (hist);
        }

        // The bandwidth selection follows the algorithm proposed by Botev, Grotowski and Kroese: https://arxiv.org/abs/1011.2602

        // Discrete cosine transform of the data, computed with an FFT
        internal static Vector<double> ForwardTransform(Vector<double> x)
        {
            int n = x.Count;
            Vector<Complex> wT = Generate.LinearRangeMap<Complex>(0, 1, n - 1, (double i) => { return ((Complex)2 * Complex.Exp(-Complex.ImaginaryOne * i * Math.PI / (2 * n))); }).ToVector();
            wT[0] = 1;
            Complex[] normData = new Complex[n];
            for (int i = 0; i < n; i += 2)
            {
                normData[i / 2] = (Complex)x[i];
                normData[n / 2 + i / 2] = (Complex)x[n - i - 1];
            }
            Fourier.Forward(normData, FourierOptions.Matlab);
            Vector<double> normData2 = Vector<double>.Build.Dense(n);
            (wT.PointwiseMultiply(normData.ToVector())).MapConvert<double>((Complex z) => { return (z.Real); }, normData2);
            return (normData2);
        }

        // Inverse discrete cosine transform, computed with an FFT
        internal static Vector<double> InverseTransform(Vector<double> x)
        {
            int n = x.Count;
            Complex[] weights = Generate.LinearRangeMap<Complex>(0, 1, n - 1, (double i) => { return (n * Complex.Exp(Complex.ImaginaryOne * i * Math.PI / (2 * n))); });
            Complex[] invData = x.Zip(weights, (double v, Complex w) => v * w).ToArray();
            Fourier.Inverse(invData, FourierOptions.Matlab);
            Vector<double> result = Vector<double>.Build.Dense(n);
            for (int k = 0; k < n; k += 2)
            {
                result[k] = invData[k / 2].Real;
            }
            for (int k = 1; k < n; k += 2)
            {
                result[k] = invData[n - k / 2 - 1].Real;
            }
            return (result);
        }

        // Obtaining the optimal bandwidth: find the root of the fixed-point equation t = xi * gamma(t)
        // The result is the squared bandwidth, normalised to the grid range
        internal static double EstimateBandwidth(Vector<double> initialDensityNorm, int gridSize, double numUniq)
        {
            Vector<double> squaredIndices = Generate.LinearRange(1, 1, gridSize - 1).ToVector().PointwisePower(2);
            Vector<double> squaredCoefficients = initialDensityNorm.SubVector(1, initialDensityNorm.Count - 1).Divide(2).PointwisePower(2);
            Func<double, double> fn = (double t) => FixedPoint(t, numUniq, squaredIndices, squaredCoefficients);

            var zeroFindResult = UnivariateNonLinearZeroFinding.FindZero(fn, 0, 0.1);
            var bandwidthNorm = zeroFindResult.Result;

            // If the zero-finding failed (root not found), use the rule-of-thumb approximation
            if (zeroFindResult.HasError)
                bandwidthNorm = 0.28 * Math.Pow(numUniq, -2.0 / 5);
            return (bandwidthNorm);
        }

        // Fixed-point function t - xi * gamma(t), using seven stages of functional estimation
        private static double FixedPoint(double t, double numUniq, Vector<double> squaredIndices, Vector<double> squaredCoefficients)
        {
            double piSquared = Math.PI * Math.PI;
            double stages = 7;
            Vector<double> decay = Vector<double>.Build.Dense(squaredIndices.Count);
            squaredIndices.Map((double x) => Math.Exp(-x * piSquared * t), decay);
            double functional = 2 * Math.Pow(Math.PI, 2 * stages) * squaredIndices.PointwisePower(stages).PointwiseMultiply(squaredCoefficients).PointwiseMultiply(decay).Sum();

            for (int s = 6; s > 1; s--)
            {
                double k0 = 1;
                for (int j = 1; j < 2 * s; j += 2)
                {
                    k0 *= j;
                }
                k0 /= Math.Sqrt(2 * Math.PI);
                double k1 = (1 + Math.Pow(0.5, s + 0.5)) / 3;
                double time = Math.Pow(2 * k1 * k0 / numUniq / functional, 2.0 / (3 + 2 * s));
                squaredIndices.Map((double x) => Math.Exp(-x * piSquared * time), decay);
                functional = 2 * Math.Pow(Math.PI, 2 * s) * squaredIndices.PointwisePower((double)s).PointwiseMultiply(squaredCoefficients).PointwiseMultiply(decay).Sum();
            }

            return t - Math.Pow(2 * numUniq * Math.Sqrt(Math.PI) * functional, -0.4);
        }

        // Damp the cosine coefficients with a Gaussian kernel of the given squared bandwidth
        private static Vector<double> ApplyGaussianKernel(Vector<double> coefficients, int n, double bandwidth)
        {
            var dgaxVect_2 = Generate.LinearRange(0, -1, -n + 1).ToVector().PointwisePower(2).Multiply(-Math.PI * Math.PI * bandwidth / 2);
            dgaxVect_2.Map((double x) => Math.Exp(x), dgaxVect_2);
            return coefficients.PointwiseMultiply(dgaxVect_2);
        }
    }
}
