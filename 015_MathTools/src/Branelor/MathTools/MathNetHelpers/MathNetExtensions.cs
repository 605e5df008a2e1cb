/*
 * Extends Math.NET double matrices and vectors with conversions, row- and column-wise means,
 * centering, standardization, covariance and whitening. Most transforms come in a copying form
 * that clones with DenseOfMatrix and then runs the in-place form, so the in-place form carries the
 * logic. Covariance is built either by calling Statistics.Covariance pairwise over the upper
 * triangle, or by subtracting means and dividing a cross product by the count minus one. Both
 * routes end by mirroring the upper triangle onto the lower one. Whitening passes that covariance
 * to SvdHelper.ComputeSvd for left singular vectors and singular values, then scales by the
 * singular values' inverse square roots.
 */
using System;
using System.Linq;
using MathNet.Numerics;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Complex;
using MathNet.Numerics.LinearAlgebra.Double;
using Vector = MathNet.Numerics.LinearAlgebra.Vector<double>;
using VectorZ = MathNet.Numerics.LinearAlgebra.Vector<System.Numerics.Complex>;
using Matrix = MathNet.Numerics.LinearAlgebra.Matrix<double>;

namespace Branelor.MathTools.MathNetHelpers
{
    public static class MathNetExtensions
    {
        /// <summary>
        /// With createCopy false, Build.Dense uses the passed array as the vector's storage, so
        /// later writes to either one show in both; DenseOfArray copies the array instead.
        /// </summary>
        public static Vector ToVector(this double[] vector, bool createCopy = false) => createCopy ? Vector.Build.DenseOfArray(vector) : Vector.Build.Dense(vector);
        public static VectorZ ToVector(this System.Numerics.Complex[] vector, bool createCopy = false) => createCopy ? VectorZ.Build.DenseOfArray(vector) : VectorZ.Build.Dense(vector);
        public static Matrix ToMatrix(this double[,] matrix) => Matrix.Build.DenseOfArray(matrix);
        public static Vector RowMeans(this Matrix matrix) => matrix.RowSums().Divide(matrix.ColumnCount);
        /// <summary>
        /// Sums each row over only the columns in selectedColumns and divides by the set's size.
        /// Indices outside 0..ColumnCount-1 add nothing but still count in the divisor, so {0, 2,
        /// 7} on a three-column matrix gives (col0 + col2) / 3. An empty set divides 0 by 0 and
        /// yields NaN entries.
        /// </summary>
        public static Vector RowMeansOfSelectedColumns(this Matrix matrix, System.Collections.Generic.HashSet<int> selectedColumns)
        {
            Vector means = Vector.Build.Dense(matrix.RowCount, 0); //result vector
            for (int c = 0; c < matrix.ColumnCount; c++)
                if (selectedColumns.Contains(c))
                    for (int r = 0; r < matrix.RowCount; r++)
                        means[r] += matrix[r, c];
            return means.Divide(selectedColumns.Count);
        }
        public static Vector ColumnMeans(this Matrix matrix) => matrix.ColumnSums().Divide(matrix.RowCount);
        /// <summary>
        /// Row counterpart of RowMeansOfSelectedColumns; the divisor is selectedRows.Count,
        /// including any index past RowCount.
        /// </summary>
        public static Vector ColumnMeansOfSelectedRows(this Matrix matrix, System.Collections.Generic.HashSet<int> selectedRows)
        {
            Vector means = Vector.Build.Dense(matrix.ColumnCount, 0); //result vector
            for (int r = 0; r < matrix.RowCount; r++)
                if (selectedRows.Contains(r))
                    for (int c = 0; c < matrix.ColumnCount; c++)
                        means[c] += matrix[r, c];
            return means.Divide(selectedRows.Count);
        }
        public static Matrix CenterByRow(this Matrix matrix)
        {
            Matrix m1 = Matrix.Build.DenseOfMatrix(matrix);
            m1.CenterByRowInPlace();
            return m1;
        }
        /// <summary>
        /// The element at (r, c) loses the mean of row r, which leaves every row with mean zero.
        /// </summary>
        public static void CenterByRowInPlace(this Matrix matrix)
        {
            Vector rm = matrix.RowMeans();
            matrix.SubtractRowVectorInPlace(rm);
        }
        public static Matrix CenterByColumn(this Matrix matrix)
        {
            Matrix m1 = Matrix.Build.DenseOfMatrix(matrix);
            m1.CenterByColumnInPlace();
            return m1;
        }
        public static void CenterByColumnInPlace(this Matrix matrix)
        {
            Vector cm = matrix.ColumnMeans();
            matrix.SubtractColumnVectorInPlace(cm);
        }
        /// <summary>
        /// The vector is indexed by column, so it needs at least ColumnCount entries; entry c is
        /// subtracted from every element of column c.
        /// </summary>
        public static Matrix SubtractColumnVector(this Matrix matrix, Vector colVector) =>
            matrix.MapIndexed((r, c, e) => e - colVector[c]);

        public static void SubtractColumnVectorInPlace(this Matrix matrix, Vector colVector) =>
            matrix.MapIndexedInplace((r, c, e) => e - colVector[c]);

        /// <summary>
        /// Unlike the column form, this vector is indexed by row and needs at least RowCount
        /// entries.
        /// </summary>
        public static void SubtractRowVectorInPlace(this Matrix matrix, Vector rowVector) =>
            matrix.MapIndexedInplace((r, c, e) => e - rowVector[r]);

            /// <summary>
            /// On a copy, replaces each row with (x - mean) / sd using Math.NET's sample standard
            /// deviation. A row whose values are all equal has sd 0, so its entries become NaN.
            /// </summary>
            public static Matrix StandardizeByRow(this Matrix matrix)
        {
            Matrix m1 = Matrix.Build.DenseOfMatrix(matrix);
            for (int r = 0; r < m1.RowCount; r++)
            {
                var row_stats = MathNet.Numerics.Statistics.Statistics.MeanStandardDeviation(m1.Row(r));
                m1.SetRow(r, m1.Row(r).Map(c => (c - row_stats.Item1) / row_stats.Item2));
            }
            return m1;
        }
        /// <summary>
        /// Each row's statistics are taken before SetRow overwrites it, and rows are independent,
        /// so the order of rewriting does not matter.
        /// </summary>
        public static void StandardizeByRowInPlace(this Matrix matrix)
        {
            for (int r = 0; r < matrix.RowCount; r++)
            {
                var row_stats = MathNet.Numerics.Statistics.Statistics.MeanStandardDeviation(matrix.Row(r));
                matrix.SetRow(r, matrix.Row(r).Map(c => (c - row_stats.Item1) / row_stats.Item2));
            }
        }
        public static Matrix StandardizeByColumn(this Matrix matrix)
        {
            Matrix m1 = Matrix.Build.DenseOfMatrix(matrix);
            for (int c = 0; c < m1.ColumnCount; c++)
            {
                var col_stats = MathNet.Numerics.Statistics.Statistics.MeanStandardDeviation(m1.Column(c));
                m1.SetColumn(c, m1.Column(c).Map(r => (r - col_stats.Item1) / col_stats.Item2));
            }
            return m1;
        }
        public static void StandardizeByColumnInPlace(this Matrix matrix)
        {
            for (int c = 0; c < matrix.ColumnCount; c++)
            {
                var col_stats = MathNet.Numerics.Statistics.Statistics.MeanStandardDeviation(matrix.Column(c));
                matrix.SetColumn(c, matrix.Column(c).Map(r => (r - col_stats.Item1) / col_stats.Item2));
            }
        }
        /// <summary>
        /// Copies the strict upper triangle onto the lower one and discards the values below the
        /// diagonal; for example, [[1,2],[3,4]] becomes [[1,2],[2,4]]. Only square matrices pass
        /// the check.
        /// </summary>
        public static void MakeSymmetricInPlace(this Matrix matrix)
        {
            if (matrix.RowCount != matrix.ColumnCount)
                throw new ArgumentException("Non-symmetric matrix.");

            for (int r = 0; r < matrix.RowCount; r++)
                for (int c = r + 1; c < matrix.RowCount; c++)
                    matrix[c, r] = matrix[r, c];
        }
        /// <summary>
        /// Treats each row as a variable and each column as an observation, giving a RowCount by
        /// RowCount result. Statistics.Covariance is called only for the upper triangle (j &gt;=
        /// i), and those values are then mirrored.
        /// </summary>
        public static Matrix CovarianceMatrixAlongRow(this Matrix matrix)
        {
            Matrix result = Matrix.Build.Dense(matrix.RowCount, matrix.RowCount);
            for (int i = 0; i < matrix.RowCount; i++)
                for (int j = i; j < matrix.RowCount; j++)
                    result[i, j] = MathNet.Numerics.Statistics.Statistics.Covariance(matrix.Row(i), matrix.Row(j));

            //transpose and make it symmetric -> https://en.wikipedia.org/wiki/Covariance_matrix#Estimation
            for (int i = 0; i < matrix.RowCount; i++)
                for (int j = i + 1; j < matrix.RowCount; j++)
                    result[j, i] = result[i, j];

            return result;
        }
        /// <summary>
        /// Uses the supplied row means instead of computing them. A centered copy times its own
        /// transpose, divided by ColumnCount - 1, gives the sample covariance, and the upper
        /// triangle is then mirrored.
        /// </summary>
        public static Matrix CovarianceMatrixAlongRow(this Matrix matrix, Vector rowMeans)
        {
            Matrix m = Matrix.Build.DenseOfMatrix(matrix);
            m.SubtractRowVectorInPlace(rowMeans);
            var cov = m.TransposeAndMultiply(m).Divide(m.ColumnCount - 1);
            MathNetExtensions.MakeSymmetricInPlace(cov);
            return cov;
        }
        /// <summary>
        /// Column counterpart: each column is a variable, giving a ColumnCount by ColumnCount
        /// result.
        /// </summary>
        public static Matrix CovarianceMatrixAlongColumn(this Matrix matrix)
        {
            Matrix result = Matrix.Build.Dense(matrix.ColumnCount, matrix.ColumnCount);
            for (int i = 0; i < matrix.ColumnCount; i++)
                for (int j = i; j < matrix.ColumnCount; j++)
                    result[i, j] = MathNet.Numerics.Statistics.Statistics.Covariance(matrix.Column(i), matrix.Column(j));

            //transpose and make it symmetric -> https://en.wikipedia.org/wiki/Covariance_matrix#Estimation
            for (int i = 0; i < matrix.ColumnCount; i++)
                for (int j = i + 1; j < matrix.ColumnCount; j++)
                    result[j, i] = result[i, j];

            return result;
        }
        /// <summary>
        /// Centers a copy's columns by the given means and divides m^T m by RowCount - 1; a
        /// single-row matrix divides by zero.
        /// </summary>
        public static Matrix CovarianceMatrixAlongColumn(this Matrix matrix, Vector colMeans)
        {
            Matrix m = Matrix.Build.DenseOfMatrix(matrix);
            m.SubtractColumnVectorInPlace(colMeans);
            var cov = m.TransposeThisAndMultiply(m).Divide(m.RowCount - 1);
            MathNetExtensions.MakeSymmetricInPlace(cov);
            return cov;
        }
        /// <summary>
        /// Unlike the overloads above, this centers the caller's matrix itself, so the matrix stays
        /// column-centered afterwards; WhiteningAlongColumn depends on this when centerInPlace is
        /// true.
        /// </summary>
        public static Matrix CovarianceMatrixAlongColumnInPlace(this Matrix matrix)
        {
            matrix.CenterByColumnInPlace();
            var cov = matrix.TransposeThisAndMultiply(matrix).Divide(matrix.RowCount - 1);
            MathNetExtensions.MakeSymmetricInPlace(cov);
            return cov;
        }
        /// <summary>
        /// Also changes the caller's matrix, but subtracts the given means rather than its own.
        /// </summary>
        public static Matrix CovarianceMatrixAlongColumnInPlace(this Matrix matrix, Vector colMeans)
        {
            matrix.SubtractColumnVectorInPlace(colMeans);
            var cov = matrix.TransposeThisAndMultiply(matrix).Divide(matrix.RowCount - 1);
            MathNetExtensions.MakeSymmetricInPlace(cov);
            return cov;
        }
        /// <summary>
        /// Decomposes the row covariance as U S U^T and sets whiteningMatrix to (U D)^T with D =
        /// diag(1/sqrt(s)). The returned product with the input then has identity row covariance,
        /// since D U^T C U D = I. A zero singular value makes its diagonal entry infinite.
        /// </summary>
        public static Matrix WhiteningAlongRow(this Matrix matrix, out Matrix whiteningMatrix)
        {
            var cov = matrix.CovarianceMatrixAlongRow();
            SvdHelper.ComputeSvd(cov, out whiteningMatrix, out var eigenvalues);
            var D = MathNet.Numerics.LinearAlgebra.Double.DenseMatrix.Create(eigenvalues.Count, eigenvalues.Count, 0);
            D.SetDiagonal(eigenvalues.Select(x => 1d / Math.Sqrt(x)).ToArray());
            whiteningMatrix = whiteningMatrix.Multiply(D).Transpose();
            return whiteningMatrix.Multiply(matrix);
        }
        /// <summary>
        /// With centerInPlace true, the caller's matrix is column-centered and the result is built
        /// from the centered data. With false, the matrix is left as is and its raw values are
        /// multiplied. Here whiteningMatrix is U D and is applied on the right.
        /// </summary>
        public static Matrix WhiteningAlongColumn(this Matrix matrix, out Matrix whiteningMatrix, bool centerInPlace = true)
        {
            Matrix cov;
            if (centerInPlace)
                cov = matrix.CovarianceMatrixAlongColumnInPlace();
            else
                cov = matrix.CovarianceMatrixAlongColumn();
            SvdHelper.ComputeSvd(cov, out whiteningMatrix, out var eigenvalues);
            var D = MathNet.Numerics.LinearAlgebra.Double.DenseMatrix.Create(eigenvalues.Count, eigenvalues.Count, 0);
            D.SetDiagonal(eigenvalues.Select(x => 1d / Math.Sqrt(x)).ToArray());
            whiteningMatrix = whiteningMatrix.Multiply(D);
            return matrix.Multiply(whiteningMatrix);
        }
        /// <summary>
        /// The diagonal is set to 0 without calling metric. Each off-diagonal pair is evaluated
        /// twice, as (r, c) and (c, r), so an asymmetric metric gives an asymmetric matrix.
        /// </summary>
        public static Matrix DistanceMatrixAlongRows(this Matrix matrix, Func<Vector, Vector, double> metric) => Matrix.Build.Dense(matrix.RowCount, matrix.RowCount, (r, c) => r == c ? 0 : metric(matrix.Row(r), matrix.Row(c)));
        public static Matrix DistanceMatrixAlongColumns(this Matrix matrix, Func<Vector, Vector, double> metric) => Matrix.Build.Dense(matrix.ColumnCount, matrix.ColumnCount, (r, c) => r == c ? 0 : metric(matrix.Column(r), matrix.Column(c)));
    }
}

/// <summary>
/// Wraps the Math.NET linear algebra provider's SVD, filling m with left singular vectors and
/// eigenValues with singular values.
/// </summary>
internal static class SvdHelper
{
    /// <summary>
    /// Static and shared by every caller, so provider SVD calls run one at a time across threads.
    /// </summary>
    static object lockobject = new object();
    public static void ComputeSvd(Matrix covMatrix, out Matrix m, out MathNet.Numerics.LinearAlgebra.Vector<double> eigenValues)
    {
        //decompose
        Matrix covMatrix_clone = covMatrix.Clone();// copy to prevent modification of original matrix
        // Both outputs are sized from RowCount, so the input must be square; the provider writes
        // straight into their storage arrays.
        m = new MathNet.Numerics.LinearAlgebra.Double.DenseMatrix(covMatrix.RowCount);
        eigenValues = new MathNet.Numerics.LinearAlgebra.Double.DenseVector(covMatrix.RowCount);
        lock (lockobject)
        {
            // Receives the right singular vectors, which are then dropped.
            var w = new MathNet.Numerics.LinearAlgebra.Double.DenseMatrix(covMatrix.ColumnCount);
            // The casts require dense storage, so a sparse input would throw InvalidCastException
            // here. Values exposes each object's backing array, so the results land in m and
            // eigenValues without a further copy. Passing true asks the provider to compute
            // singular vectors too.
            MathNet.Numerics.Providers.LinearAlgebra.LinearAlgebraControl.Provider.SingularValueDecomposition(true, ((MathNet.Numerics.LinearAlgebra.Double.DenseMatrix)covMatrix_clone).Values, covMatrix_clone.RowCount, covMatrix_clone.ColumnCount, ((MathNet.Numerics.LinearAlgebra.Double.DenseVector)eigenValues).Values, ((MathNet.Numerics.LinearAlgebra.Double.DenseMatrix)m).Values, w.Values);
        }
    }
}
