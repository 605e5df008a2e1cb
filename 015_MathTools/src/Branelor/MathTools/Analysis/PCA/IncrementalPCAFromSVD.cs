/*
 * Builds principal components batch by batch without keeping earlier observations. Each batch is
 * centered, and its transpose is folded into a running singular value decomposition. The fold
 * stacks the previous basis scaled by its singular values, the centered batch and one
 * mean-correction column, then takes a full QR and an SVD of the R factor. The running row count
 * and column mean are updated after each batch so that the next correction column can be formed.
 * Calls go BeginBatch, then ComputeNextBatch once or more, then EndBatch, which turns singular
 * values into variances; Transform projects rows onto the resulting basis.
 */
using System;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Factorization;
using MathNet.Numerics.LinearAlgebra.Double;
using Branelor.MathTools.MathNetHelpers;
using MathNet.Numerics.Providers.LinearAlgebra;

namespace Branelor.MathTools.Analysis.PCA
{
    public class IncrementalPCAFromSVD : IIncrementalPCA, IPrincipalComponentAnalysis
    {
        /// <summary>
        /// Rows folded in before the current batch; zero marks that no batch has been seen yet.
        /// </summary>
        private int n;
        /// <summary>
        /// Total rows including the current batch.
        /// </summary>
        private int m;
        private Matrix<double> D;
        private Matrix<double> V;
        private Vector<double> mean;
        private Vector<double> eigenvalues;
        private Matrix<double> component_matrix;

        public Vector<double> Eigenvalues
        {
            get => eigenvalues;
            set => eigenvalues = value;
        }

        public Matrix<double> ComponentMatrix
        {
            get => component_matrix;
            set => component_matrix = value;
        }

        public void BeginBatch(int dataColumns)
        {
            mean = DenseVector.Create(dataColumns, 0);
            n = 0;
            m = 0;
            D = null;
            V = null;
        }

        public void EndBatch()
        {
            // Eigenvalues are squared singular values over m - 1; for example, a singular value of
            // 3 after 10 rows gives 9 / 9 = 1. At least one ComputeNextBatch call is needed first,
            // because D is null until then.
            Eigenvalues = D.Diagonal().PointwiseMultiply(D.Diagonal()).Divide(m - 1);
            ComponentMatrix = V;
        }

        /// <summary>
        ///     Compute the next batch for incremental PCAFromSVD.
        /// </summary>
        /// <param name="data">Set of observations to compute the principal components from.</param>
        public void ComputeNextBatch(Matrix<double> data)
        {
            // Rows of data are observations and columns are variables; the caller's matrix is
            // centered in place below, so this call changes it.
            var n_i = data.ColumnCount;
            var b_i = data.RowCount;

            var m_j = m + b_i;
            m = m_j;

            // [1] Calculate the mean of A_i
            var batch_mean = data.ColumnMeans();

            // [2] Center A_i
            data.CenterByColumnInPlace();

            // [3] Do SVD for (A_i - mean)
            if (n == 0)
            {
                //have no batch statistics
                var last_matrix = DenseMatrix.Create(n_i, b_i + 1, 0);
                // The transposed batch fills the first b_i columns; the last column stays zero.
                last_matrix.SetSubMatrix(0, 0, data.Transpose());
                SvdHelper.ComputeSvd(last_matrix, out V, out var D_diag);
                D = DenseMatrix.OfDiagonalVector(D_diag);
            }
            else
            {
                // Mean-correction column: with 100 earlier rows and a batch of 50, m is 150 and
                // the scale is sqrt(100*50/150) ≈ 5.77 times the gap between the batch mean and
                // the running mean.
                var column_mean = Math.Sqrt(n * (double)b_i / m) * (batch_mean - mean);

                // Columns 0 to n_i-1 hold V*D, the next b_i columns hold the transposed centered
                // batch, and the last column holds the correction.
                var XStar = DenseMatrix.Create(n_i, n_i + b_i + 1, 0);
                XStar.SetSubMatrix(0, 0, V.Multiply(D));
                XStar.SetSubMatrix(0, n_i, data.Transpose());
                XStar.SetColumn(n_i + b_i, column_mean);

                QRFactor(XStar, QRMethod.Full, out var Q1, out var R1);

                SvdHelper.ComputeSvd(R1, out var full_V, out var D_diag);
                D = DenseMatrix.OfDiagonalVector(D_diag);

                // Q1 carries the singular vectors of R1 back into the variable space.
                V = Q1.Multiply(full_V);
            }

            // Weighted mean of the old and batch means, for example (mean*100 +
            // batch_mean*50)/150. It must run after the correction column is built, because that
            // column needs the old mean.
            mean = ((mean * n) + (batch_mean * b_i)) / m;
            n = m;
        }

        /// <summary>
        /// Full mode clones A into R and lets the managed provider overwrite it and fill a square Q
        /// sized by A's row count. Thin mode overwrites a clone held in Q and fills a square R
        /// sized by A's column count. The array of min(rows, columns) entries is scratch for the
        /// provider and is not returned.
        /// </summary>
        private static void QRFactor(Matrix<double> A, QRMethod method, out Matrix<double> Q, out Matrix<double> R)
        {
            var QR = new double[Math.Min(A.RowCount, A.ColumnCount)];

            if (method == QRMethod.Full)
            {
                R = A.Clone();
                Q = new DenseMatrix(A.RowCount);
                new ManagedLinearAlgebraProvider().QRFactor(((DenseMatrix)R).Values, A.RowCount, A.ColumnCount, ((DenseMatrix)Q).Values, QR);
                return;
            }

            Q = A.Clone();
            R = new DenseMatrix(A.ColumnCount);
            new ManagedLinearAlgebraProvider().ThinQRFactor(((DenseMatrix)Q).Values, A.RowCount, A.ColumnCount, ((DenseMatrix)R).Values, QR);
        }

        #region Interface interaction functions

        /// <summary>
        /// PCAMean centering uses the running mean; components -1 keeps every basis column,
        /// otherwise only the first components columns are used.
        /// </summary>
        public Matrix<double> Transform(Matrix<double> matrix, enCenteringMethod centering, int components = -1)
        {
            var centeredMatrix = PrincipalComponentAnalysis.PerformCentering(matrix, centering, mean);

            if (components == -1)
            {
                return centeredMatrix.Multiply(ComponentMatrix);
            }

            return centeredMatrix.Multiply(ComponentMatrix.SubMatrix(0, ComponentMatrix.RowCount, 0, components));
        }

        /// <summary>
        /// output must be non-null because its size is read. It is written in place when its shape
        /// already fits, otherwise it is replaced by a new matrix.
        /// </summary>
        public void Transform(Matrix<double> matrix, enCenteringMethod centering, ref Matrix<double> output, int components = -1)
        {
            var centeredMatrix = PrincipalComponentAnalysis.PerformCentering(matrix, centering, mean);

            if (components == -1)
            {
                if (output.RowCount == centeredMatrix.RowCount && output.ColumnCount == ComponentMatrix.ColumnCount)
                {
                    centeredMatrix.Multiply(ComponentMatrix, output);
                }
                else
                {
                    output = centeredMatrix.Multiply(ComponentMatrix);
                }

                return;
            }

            if (output.RowCount == centeredMatrix.RowCount && output.ColumnCount == components)
            {
                centeredMatrix.Multiply(ComponentMatrix.SubMatrix(0, ComponentMatrix.RowCount, 0, components), output);
            }
            else
            {
                output = centeredMatrix.Multiply(ComponentMatrix.SubMatrix(0, ComponentMatrix.RowCount, 0, components));
            }
        }

        #endregion
    }
}
