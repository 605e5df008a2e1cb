/*
 * Accumulates the mean and covariance of row-wise samples over several batches without keeping
 * earlier batches, passes the pooled result to PrincipalComponentAnalysis for decomposition, and
 * projects data onto the resulting components. Calls must run in order: BeginBatch, then
 * ComputeNextBatch once per batch, then EndBatch, and only then Transform. The running mean _m
 * outlives EndBatch and is the centre Transform uses.
 */
using System;
using Branelor.MathTools.MathNetHelpers;
using MathNet.Numerics.LinearAlgebra;

namespace Branelor.MathTools.Analysis.PCA
{
    public class IncrementalPCAFromCovarianceEVD:IIncrementalPCA, IPrincipalComponentAnalysis
    {
        // Global variables required for incremental PCA
        private int _iter = 0;
        private int _n = 0;
        private Vector<double> _m;
        private Matrix<double> _u;
        /// <summary>
        /// _u holds the running sample covariance, and _b is scratch space for the current batch's
        /// scatter matrix X'X.
        /// </summary>
        private Matrix<double> _b;

        public Vector<double> Eigenvalues { get; set; }

        public Matrix<double> ComponentMatrix { get; set; }

        /// <summary>
        /// Sizes every buffer to the column count and clears the counters; ComputeNextBatch checks
        /// batch width against _m, so this call must come first.
        /// </summary>
        public void BeginBatch(int dataColumns)
        {
            _b = Matrix<double>.Build.Dense(dataColumns, dataColumns, 0);
            _u = Matrix<double>.Build.Dense(dataColumns, dataColumns, 0);
            _m = Vector<double>.Build.Dense(dataColumns, 0);
            _iter = 0;
            _n = 0;
        }

        public void EndBatch()
        {

            // The covariance buffers are released after use, so BeginBatch must run again before
            // any further batches.
            var pca = PrincipalComponentAnalysis.FromCovarianceMatrix(_m, _u);
            _u = null;
            _b = null;
            pca.Compute();
            Eigenvalues = pca.Eigenvalues;
            ComponentMatrix = pca.ComponentMatrix;
        }

        /// <summary>
        /// Updates PCA with next batch of data.
        /// </summary>
        /// <param name="data">Data samples are row-wise.</param>
        public void ComputeNextBatch(Matrix<double> data)
        {
            var n2 = data.ColumnCount;

            if (n2 != _m.Count)
            {
                throw new ArgumentException(nameof(data));
            }

            // Incrementally compute the global mean, and use it to center the data matrix X
            // Incrementally compute the global covariance matrix (1/n)XX'
            // This is similar to the covariance formula, but compute the covariance of X with respect to the
            // global mean.
            var n1 = data.RowCount;

            _iter = _iter + n1;
            
            // Center data
            var d2 = data.ColumnMeans();
            
            // Centres the caller's matrix in place; d2 holds the batch means taken before
            // centring.
            data.CenterByColumnInPlace();
            
            data.TransposeThisAndMultiply(data, _b);


            // The first batch needs at least two rows, since its covariance is divided by n1 - 1.
            if (_n == 0)
            {
                // Overwrite _u with covariance matrix
                _b.Divide(n1 - 1, _u);
            }
            else
            {
                // Pools the scatter matrices as old covariance times (_n - 1), plus the batch
                // scatter, plus _n * n1 / _iter times the outer product of the mean difference,
                // over _iter - 1. Example: 3 earlier samples and a 2-row batch give _iter = 5, v =
                // sqrt(1.2) * (d2 - _m) and _u = (2 * _u + _b + v v') / 4.
                var v = Math.Sqrt((double)_n * n1 / _iter) * (d2.Subtract(_m));
                _u.Multiply(_n - 1, _u);
                _u.Add(_b, _u);
                _u.Add(v.OuterProduct(v), _u);
                _u.Divide(_iter - 1, _u);
            }

            // Weighted mean, e.g. old mean 1 over 3 samples and batch mean 6 over 2 rows give (3 +
            // 12) / 5 = 3.
            _m = ((_m.Multiply(_n)) + (d2.Multiply(n1))).Divide(_iter);

            _n = _iter;
        }

        /// <summary>
        /// Writes into output when its shape already fits, otherwise replaces output with a new
        /// matrix. components = -1 uses every column of ComponentMatrix, and any other value uses
        /// that many leading columns.
        /// </summary>
        public void Transform(Matrix<double> matrix, enCenteringMethod centering, ref Matrix<double> output, int components = -1)
        {
            var centered = PrincipalComponentAnalysis.PerformCentering(matrix, centering, _m);

            if (components == -1)
            {
                if (output.RowCount != centered.RowCount || output.ColumnCount != ComponentMatrix.ColumnCount)
                {
                    output = centered.Multiply(ComponentMatrix);
                }
                else
                {
                    centered.Multiply(ComponentMatrix, output);
                }
            }
            else
            {
                if (output.RowCount != centered.RowCount || output.ColumnCount != components)
                {
                    output = centered.Multiply(ComponentMatrix.SubMatrix(0, ComponentMatrix.RowCount, 0, components));
                }
                else
                {
                    centered.Multiply(ComponentMatrix.SubMatrix(0, ComponentMatrix.RowCount, 0, components), output);
                }
            }
        }

        public Matrix<double> Transform(Matrix<double> matrix, enCenteringMethod centering, int components = -1)
        {
            var centered = PrincipalComponentAnalysis.PerformCentering(matrix, centering, _m);

            if (components == -1)
            {
                return centered.Multiply(ComponentMatrix);
            }

            return centered.Multiply(ComponentMatrix.SubMatrix(0, ComponentMatrix.RowCount, 0,components));
        }
    }


}
