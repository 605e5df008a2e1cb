/*
 * Presents a list of double matrices that share one column count as a single matrix whose rows are
 * the blocks' rows laid end to end in append order. Append grows the stack and keeps RowCount and
 * ColumnCount in step with the blocks, and every row lookup walks the blocks with a running row
 * offset to find the owning block and its local row. Column statistics such as sums, means and
 * covariance are worked out per block and added together, and the whitening method builds on the
 * covariance result. The private block-wise helpers pair block i of this stack with block i of the
 * other stacks and write into the result's blocks, so every stack involved needs the same block
 * layout.
 */
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Double;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

namespace Branelor.MathTools.MathNetHelpers {
    /// <summary>
    /// Matrix that is just a vertical stack of rectangular matrices.
    /// </summary>
    public class TallMatrix {
        /// <summary>
        /// List of matrices. They get stacked exactly in the same order.
        /// </summary>
        List<Matrix<double>> matrixList;

        /// <summary>
        /// Set by the first appended matrix with a nonzero column count; 0 means no such matrix has
        /// been appended yet.
        /// </summary>
        public int ColumnCount { get; private set; }
        /// <summary>
        /// Sum of the row counts of all appended blocks, kept up to date by Append.
        /// </summary>
        public int RowCount { get; private set; }

        public TallMatrix() {
            matrixList = new List<Matrix<double>>();
            ColumnCount = 0;
            RowCount = 0;
        }

        /// <summary>
        /// Hands out the live internal list, not a copy, so adding, removing or replacing entries
        /// through it changes this stack without updating RowCount or ColumnCount.
        /// </summary>
        internal List<Matrix<double>> GetMatrices() {
            return matrixList;
        }

        /// <summary>
        /// Finds the owning block by adding up block row counts until the running total passes
        /// index, then returns that block's row at the local offset. For blocks of 3 and 2 rows and
        /// index 4: the first block ends at 3, which is not past 4, so counter becomes 3; 3 + 2 = 5
        /// is past 4, so row 4 - 3 = 1 of the second block is returned.
        /// </summary>
        public Vector<double> Row(int index) {
            if (0 <= index && index < RowCount) {
                int counter = 0;
                foreach (var m in matrixList) {
                    if (counter + m.RowCount > index) {
                        return m.Row(index - counter);
                    }
                    counter += m.RowCount;
                }
                return null;
            } else {
                throw new ArgumentException("Index is out of range.");
            }
        }

        /// <summary>
        /// Builds a new dense vector of length RowCount by taking the same column from each block,
        /// top block first, and chaining the entries; with blocks of 3 and 2 rows the first three
        /// entries come from the first block.
        /// </summary>
        public Vector<double> Column(int index) {
            if (0 <= index && index < ColumnCount) {
                return
                    DenseVector.OfEnumerable(
                        matrixList.SelectMany(
                            m => m.Column(index).AsArray()
                )
            );
            } else {
                throw new ArgumentException("Index is out of range.");
            }
        }

        /// <summary>
        /// Checks both indices against the full stack before delegating to At, so out-of-range
        /// input raises an ArgumentException whose message names the failing index; the row is
        /// checked first.
        /// </summary>
        public double this[int row, int column] {
            get {
                if (0 <= row && row < RowCount) {
                    if (0 <= column && column < ColumnCount) {
                        return At(row, column);
                    } else {
                        throw new ArgumentException("Column index is out of range.");
                    }
                } else {
                    throw new ArgumentException("Row index is out of range.");
                }
            }
            set {
                if (0 <= row && row < RowCount) {
                    if (0 <= column && column < ColumnCount) {
                        At(row, column, value);
                    } else {
                        throw new ArgumentException("Column index is out of range.");
                    }
                } else {
                    throw new ArgumentException("Row index is out of range.");
                }
            }
        }

        /// <summary>
        /// Uses the same running-offset search as Row but leaves the column check to the block's
        /// own indexer; a row at or past RowCount reaches the end of the loop and throws.
        /// </summary>
        public double At(int row, int column) {
            int counter = 0;
            foreach (var m in matrixList) {
                if (counter + m.RowCount > row) {
                    return m[row - counter, column];
                }
                counter += m.RowCount;
            }
            throw new ArgumentException("Row is out of range.");
        }

        /// <summary>
        /// Writes through to the owning block, so anyone else holding that matrix sees the change.
        /// A row at or past RowCount falls out of the loop and returns without writing or throwing.
        /// </summary>
        public void At(int row, int column, double value) {
            int counter = 0;
            foreach (var m in matrixList) {
                if (counter + m.RowCount > row) {
                    m[row - counter, column] = value;
                    return;
                }
                counter += m.RowCount;
            }
        }

        /// <summary>
        /// Stores the given matrix itself, not a copy, so later edits to it show up in this stack.
        /// A mismatched column count is rejected before anything changes: after a 3x4 block, a 2x5
        /// block throws, while a 2x4 block makes RowCount 5.
        /// </summary>
        public void Append(Matrix<double> matrix) {
            if (ColumnCount == 0) {
                ColumnCount = matrix.ColumnCount;
            } else if (matrix.ColumnCount != ColumnCount) {
                throw new ArgumentException("Column counts don't match.");
            }
            matrixList.Add(matrix);
            RowCount += matrix.RowCount;
        }

        /// <summary>
        /// Writes the negation of each block into the matching block of result; blocks are paired
        /// by position, so result needs the same number of blocks with the same sizes.
        /// </summary>
        void Negate(TallMatrix result) {
            var mr = result.GetMatrices();
            for (int i = 0; i < mr.Count; ++i) {
                matrixList[i].Negate(mr[i]);
            }
        }

        /// <summary>
        /// True only when total sizes, block count and each block's row count all agree, which is
        /// the layout the block-wise helpers here pair by position.
        /// </summary>
        bool DimensionsMatch(TallMatrix other) {
            if (RowCount == other.RowCount && ColumnCount == other.ColumnCount) {
                var omr = other.GetMatrices();
                if (matrixList.Count == omr.Count) {
                    for (int i = 0; i < omr.Count; ++i) {
                        if (matrixList[i].RowCount != omr[i].RowCount) {
                            return false;
                        }
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The parameter named other receives the output: each of its blocks is overwritten with
        /// the matching block of this stack plus scalar, and this stack is left unchanged.
        /// </summary>
        void Add(double scalar, TallMatrix other) {
            var omr = other.GetMatrices();
            for (int i = 0; i < omr.Count; ++i) {
                matrixList[i].Add(scalar, omr[i]);
            }
        }

        /// <summary>
        /// Adds the one matrix to every block and writes each sum into result's matching block, so
        /// other must have the size of every block, which means all blocks need the same row count.
        /// </summary>
        void Add(Matrix<double> other, TallMatrix result) {
            var omr = result.GetMatrices();
            for (int i = 0; i < omr.Count; ++i) {
                matrixList[i].Add(other, omr[i]);
            }
        }

        /// <summary>
        /// As with the scalar Add, other's blocks receive this stack's blocks minus scalar.
        /// </summary>
        void Subtract(double scalar, TallMatrix other) {
            var omr = other.GetMatrices();
            for (int i = 0; i < omr.Count; ++i) {
                matrixList[i].Subtract(scalar, omr[i]);
            }
        }

        /// <summary>
        /// Subtracts the one matrix from every block into result, with the same equal-size need as
        /// the matrix Add.
        /// </summary>
        void Subtract(Matrix<double> other, TallMatrix result) {
            var omr = result.GetMatrices();
            for (int i = 0; i < omr.Count; ++i) {
                matrixList[i].Subtract(other, omr[i]);
            }
        }

        void Multiply(double scalar, TallMatrix result) {
            var omr = result.GetMatrices();
            for (int i = 0; i < omr.Count; ++i) {
                matrixList[i].Multiply(scalar, omr[i]);
            }
        }

        /// <summary>
        /// Right-multiplies each block by other into result; result's block i needs block i's row
        /// count and other's column count, so a 3x4 block times a 4x2 matrix goes into a 3x2 block.
        /// </summary>
        void Multiply(Matrix<double> other, TallMatrix result) {
            var omr = result.GetMatrices();
            for (int i = 0; i < omr.Count; ++i) {
                matrixList[i].Multiply(other, omr[i]);
            }
        }

        /// <summary>
        /// Each block times the transpose of other, so other's column count must equal ColumnCount
        /// and result's blocks take other's row count as their width.
        /// </summary>
        void DoTransposeAndMultiply(Matrix<double> other, TallMatrix result) {
            var omr = result.GetMatrices();
            for (int i = 0; i < omr.Count; ++i) {
                matrixList[i].TransposeAndMultiply(other, omr[i]);
            }
        }

        /// <summary>
        /// For real entries the conjugate transpose equals the plain transpose, so this gives the
        /// same values as DoTransposeAndMultiply.
        /// </summary>
        void ConjugateTransposeAndMultiply(Matrix<double> other, TallMatrix result) {
            var omr = result.GetMatrices();
            for (int i = 0; i < omr.Count; ++i) {
                matrixList[i].ConjugateTransposeAndMultiply(other, omr[i]);
            }
        }

        /// <summary>
        /// Computes this stack's transpose times other without forming either tall matrix: the
        /// product splits into a sum over blocks of each block's transpose times the matching block
        /// of other. With blocks of 3 and 2 rows it is the 3-row product plus the 2-row product,
        /// each ColumnCount by other.ColumnCount, so both stacks need the same row split.
        /// </summary>
        void DoTransposeThisAndMultiply(TallMatrix other, Matrix<double> result) {
            if (result.RowCount == ColumnCount) {
                if (result.ColumnCount == other.ColumnCount) {
                    var omr = other.GetMatrices();
                    // Clearing first matters because the loop only adds into result; values it
                    // held before would otherwise stay in the sum.
                    result.Clear();
                    for (int i = 0; i < omr.Count; ++i) {
                        // Passing result as both addend and target accumulates in place, so only
                        // each block's product is held besides the running total.
                        result.Add(matrixList[i].TransposeThisAndMultiply(omr[i]), result);
                    }
                } else {
                    throw new ArgumentException("Dimensions don't conform.");
                }
            } else {
                throw new ArgumentException("Dimensions don't conform.");
            }
        }

        void Divide(double scalar, TallMatrix result) {
            var omr = result.GetMatrices();
            for (int i = 0; i < omr.Count; ++i) {
                matrixList[i].Divide(scalar, omr[i]);
            }
        }

        /// <summary>
        /// Puts scalar on top: each result entry is scalar divided by the block entry, so a zero
        /// entry gives an infinity or NaN rather than an exception.
        /// </summary>
        void DivideByThis(double scalar, TallMatrix result) {
            var omr = result.GetMatrices();
            for (int i = 0; i < omr.Count; ++i) {
                matrixList[i].DivideByThis(scalar, omr[i]);
            }
        }

        /// <summary>
        /// Takes each block entry as the dividend and divisor as given; the ByThis variants swap
        /// those roles, with the block entries as divisors.
        /// </summary>
        void Modulus(double divisor, TallMatrix result) {
            var omr = result.GetMatrices();
            for (int i = 0; i < omr.Count; ++i) {
                matrixList[i].Modulus(divisor, omr[i]);
            }
        }

        void ModulusByThis(double dividend, TallMatrix result) {
            var omr = result.GetMatrices();
            for (int i = 0; i < omr.Count; ++i) {
                matrixList[i].ModulusByThis(dividend, omr[i]);
            }
        }

        void Remainder(double divisor, TallMatrix result) {
            var omr = result.GetMatrices();
            for (int i = 0; i < omr.Count; ++i) {
                matrixList[i].Remainder(divisor, omr[i]);
            }
        }

        void RemainderByThis(double dividend, TallMatrix result) {
            var omr = result.GetMatrices();
            for (int i = 0; i < omr.Count; ++i) {
                matrixList[i].RemainderByThis(dividend, omr[i]);
            }
        }

        /// <summary>
        /// Elementwise product of matching blocks of this and other into result, so all three
        /// stacks need the same layout.
        /// </summary>
        void DoPointwiseMultiply(TallMatrix other, TallMatrix result) {
            var tmr = GetMatrices();
            var omr = other.GetMatrices();
            var rmr = result.GetMatrices();
            for (int i = 0; i < rmr.Count; ++i) {
                tmr[i].PointwiseMultiply(omr[i], rmr[i]);
            }
        }

        void PointwiseDivide(TallMatrix other, TallMatrix result) {
            var tmr = GetMatrices();
            var omr = other.GetMatrices();
            var rmr = result.GetMatrices();
            for (int i = 0; i < rmr.Count; ++i) {
                tmr[i].PointwiseDivide(omr[i], rmr[i]);
            }
        }

        void PointwisePower(double exponent, TallMatrix result) {
            var omr = result.GetMatrices();
            for (int i = 0; i < omr.Count; ++i) {
                matrixList[i].PointwisePower(exponent, omr[i]);
            }
        }

        void PointwisePower(TallMatrix other, TallMatrix result) {
            var tmr = GetMatrices();
            var omr = other.GetMatrices();
            var rmr = result.GetMatrices();
            for (int i = 0; i < rmr.Count; ++i) {
                tmr[i].PointwisePower(omr[i], rmr[i]);
            }
        }

        void PointwiseModulus(TallMatrix other, TallMatrix result) {
            var tmr = GetMatrices();
            var omr = other.GetMatrices();
            var rmr = result.GetMatrices();
            for (int i = 0; i < rmr.Count; ++i) {
                tmr[i].PointwiseModulus(omr[i], rmr[i]);
            }
        }

        void PointwiseRemainder(TallMatrix other, TallMatrix result) {
            var tmr = GetMatrices();
            var omr = other.GetMatrices();
            var rmr = result.GetMatrices();
            for (int i = 0; i < rmr.Count; ++i) {
                tmr[i].PointwiseRemainder(omr[i], rmr[i]);
            }
        }

        /// <summary>
        /// From here each unary Pointwise helper applies one elementwise function to every block
        /// and writes into result's matching block; entries outside a function's domain, such as
        /// negative values for Sqrt or Log, become NaN rather than raising an error.
        /// </summary>
        void PointwiseExp(TallMatrix result) {
            var omr = result.GetMatrices();
            for (int i = 0; i < omr.Count; ++i) {
                matrixList[i].PointwiseExp(omr[i]);
            }
        }

        void PointwiseLog(TallMatrix result) {
            var omr = result.GetMatrices();
            for (int i = 0; i < omr.Count; ++i) {
                matrixList[i].PointwiseLog(omr[i]);
            }
        }

        void PointwiseAbs(TallMatrix result) {
            var omr = result.GetMatrices();
            for (int i = 0; i < omr.Count; ++i) {
                matrixList[i].PointwiseAbs(omr[i]);
            }
        }

        void PointwiseAcos(TallMatrix result) {
            var omr = result.GetMatrices();
            for (int i = 0; i < omr.Count; ++i) {
                matrixList[i].PointwiseAcos(omr[i]);
            }
        }

        void PointwiseAsin(TallMatrix result) {
            var omr = result.GetMatrices();
            for (int i = 0; i < omr.Count; ++i) {
                matrixList[i].PointwiseAsin(omr[i]);
            }
        }

        void PointwiseAtan(TallMatrix result) {
            var omr = result.GetMatrices();
            for (int i = 0; i < omr.Count; ++i) {
                matrixList[i].PointwiseAtan(omr[i]);
            }
        }

        void PointwiseCeiling(TallMatrix result) {
            var omr = result.GetMatrices();
            for (int i = 0; i < omr.Count; ++i) {
                matrixList[i].PointwiseCeiling(omr[i]);
            }
        }

        void PointwiseCos(TallMatrix result) {
            var omr = result.GetMatrices();
            for (int i = 0; i < omr.Count; ++i) {
                matrixList[i].PointwiseCos(omr[i]);
            }
        }

        void PointwiseCosh(TallMatrix result) {
            var omr = result.GetMatrices();
            for (int i = 0; i < omr.Count; ++i) {
                matrixList[i].PointwiseCosh(omr[i]);
            }
        }

        void PointwiseFloor(TallMatrix result) {
            var omr = result.GetMatrices();
            for (int i = 0; i < omr.Count; ++i) {
                matrixList[i].PointwiseFloor(omr[i]);
            }
        }

        void PointwiseLog10(TallMatrix result) {
            var omr = result.GetMatrices();
            for (int i = 0; i < omr.Count; ++i) {
                matrixList[i].PointwiseLog10(omr[i]);
            }
        }

        void PointwiseRound(TallMatrix result) {
            var omr = result.GetMatrices();
            for (int i = 0; i < omr.Count; ++i) {
                matrixList[i].PointwiseRound(omr[i]);
            }
        }

        void PointwiseSign(TallMatrix result) {
            var omr = result.GetMatrices();
            for (int i = 0; i < omr.Count; ++i) {
                matrixList[i].PointwiseSign(omr[i]);
            }
        }

        void PointwiseSin(TallMatrix result) {
            var omr = result.GetMatrices();
            for (int i = 0; i < omr.Count; ++i) {
                matrixList[i].PointwiseSin(omr[i]);
            }
        }

        void PointwiseSinh(TallMatrix result) {
            var omr = result.GetMatrices();
            for (int i = 0; i < omr.Count; ++i) {
                matrixList[i].PointwiseSinh(omr[i]);
            }
        }

        void PointwiseSqrt(TallMatrix result) {
            var omr = result.GetMatrices();
            for (int i = 0; i < omr.Count; ++i) {
                matrixList[i].PointwiseSqrt(omr[i]);
            }
        }

        void PointwiseTan(TallMatrix result) {
            var omr = result.GetMatrices();
            for (int i = 0; i < omr.Count; ++i) {
                matrixList[i].PointwiseTan(omr[i]);
            }
        }

        void PointwiseTanh(TallMatrix result) {
            var omr = result.GetMatrices();
            for (int i = 0; i < omr.Count; ++i) {
                matrixList[i].PointwiseTanh(omr[i]);
            }
        }

        void PointwiseAtan2(TallMatrix other, TallMatrix result) {
            var tmr = GetMatrices();
            var omr = other.GetMatrices();
            var rmr = result.GetMatrices();
            for (int i = 0; i < rmr.Count; ++i) {
                tmr[i].PointwiseAtan2(omr[i], rmr[i]);
            }
        }

        /// <summary>
        /// The scalar overloads compare every entry with one number; the TallMatrix overloads
        /// compare matching entries of blocks paired by position.
        /// </summary>
        void PointwiseMinimum(double scalar, TallMatrix result) {
            var omr = result.GetMatrices();
            for (int i = 0; i < omr.Count; ++i) {
                matrixList[i].PointwiseMinimum(scalar, omr[i]);
            }
        }

        void PointwiseMinimum(TallMatrix other, TallMatrix result) {
            var tmr = GetMatrices();
            var omr = other.GetMatrices();
            var rmr = result.GetMatrices();
            for (int i = 0; i < rmr.Count; ++i) {
                tmr[i].PointwiseMinimum(omr[i], rmr[i]);
            }
        }

        void PointwiseMaximum(double scalar, TallMatrix result) {
            var omr = result.GetMatrices();
            for (int i = 0; i < omr.Count; ++i) {
                matrixList[i].PointwiseMaximum(scalar, omr[i]);
            }
        }

        void PointwiseMaximum(TallMatrix other, TallMatrix result) {
            var tmr = GetMatrices();
            var omr = other.GetMatrices();
            var rmr = result.GetMatrices();
            for (int i = 0; i < rmr.Count; ++i) {
                tmr[i].PointwiseMaximum(omr[i], rmr[i]);
            }
        }

        void PointwiseAbsoluteMinimum(double scalar, TallMatrix result) {
            var omr = result.GetMatrices();
            for (int i = 0; i < omr.Count; ++i) {
                matrixList[i].PointwiseAbsoluteMinimum(scalar, omr[i]);
            }
        }

        void PointwiseAbsoluteMinimum(TallMatrix other, TallMatrix result) {
            var tmr = GetMatrices();
            var omr = other.GetMatrices();
            var rmr = result.GetMatrices();
            for (int i = 0; i < rmr.Count; ++i) {
                tmr[i].PointwiseAbsoluteMinimum(omr[i], rmr[i]);
            }
        }

        void PointwiseAbsoluteMaximum(double scalar, TallMatrix result) {
            var omr = result.GetMatrices();
            for (int i = 0; i < omr.Count; ++i) {
                matrixList[i].PointwiseAbsoluteMaximum(scalar, omr[i]);
            }
        }

        void PointwiseAbsoluteMaximum(TallMatrix other, TallMatrix result) {
            var tmr = GetMatrices();
            var omr = other.GetMatrices();
            var rmr = result.GetMatrices();
            for (int i = 0; i < rmr.Count; ++i) {
                tmr[i].PointwiseAbsoluteMaximum(omr[i], rmr[i]);
            }
        }

        /// <summary>
        /// Returns a new stack with the same row split: each block is right-multiplied by other and
        /// appended in order, so blocks of 3x4 and 2x4 times a 4x2 matrix give blocks of 3x2 and
        /// 2x2, with RowCount 5 and ColumnCount 2. This stack is not changed.
        /// </summary>
        public TallMatrix Multiply(Matrix<double> other) {
            var result = new TallMatrix();
            foreach (var tm in matrixList) {
                result.Append(tm.Multiply(other));
            }
            return result;
        }

        /// <summary>
        /// Fills a zero vector of length RowCount segment by segment, writing each block's product
        /// with right at the running offset; with blocks of 3 and 2 rows, entries 0 to 2 come from
        /// the first block and entries 3 and 4 from the second.
        /// </summary>
        public Vector<double> Multiply(Vector<double> right) {
            var result = DenseVector.Create(RowCount, 0.0);
            int position = 0;
            foreach (var tm in matrixList) {
                result.SetSubVector(position, tm.RowCount, tm.Multiply(right));
                position += tm.RowCount;
            }
            return result;
        }

        /// <summary>
        /// Each row lies wholly in one block, so the row sums are the blocks' row sums chained in
        /// stack order.
        /// </summary>
        public Vector<double> RowSums() {
            return
                DenseVector.OfEnumerable(
                    matrixList.SelectMany(
                        m => m.RowSums()
            )
                );
        }

        /// <summary>
        /// Each column runs through every block, so its sum is the pairwise total of the per-block
        /// column sums; with no blocks, Aggregate has no seed and throws InvalidOperationException.
        /// </summary>
        public Vector<double> ColumnSums() {
            return matrixList.Select(m => m.ColumnSums()).Aggregate((v1, v2) => v1.Add(v2));
        }

        /// <summary>
        /// Chained per block in stack order, as in RowSums.
        /// </summary>
        public Vector<double> RowAbsoluteSums() {
            return
                DenseVector.OfEnumerable(
                    matrixList.SelectMany(
                        m => m.RowAbsoluteSums()
            )
                );
        }

        /// <summary>
        /// Per-block column totals added together, with the same empty-stack exception as
        /// ColumnSums.
        /// </summary>
        public Vector<double> ColumnAbsoluteSums() {
            return matrixList.Select(m => m.ColumnAbsoluteSums()).Aggregate((v1, v2) => v1.Add(v2));
        }

        /// <summary>
        /// Builds whiteningMatrix as U times the diagonal of 1/sqrt of the singular values from the
        /// SVD of the column covariance C. C is a sum of d-transpose-d products, so it is symmetric
        /// and positive semidefinite and equals U S U transposed; shifted data times this matrix
        /// then has identity covariance when every singular value is positive. Both branches return
        /// a new stack.
        /// </summary>
        public TallMatrix WhiteningAlongColumn(out Matrix<double> whiteningMatrix, bool centerInPlace = true) {
            if (centerInPlace) {
                // The in-place covariance runs first, so the stored blocks have already gone
                // through SubtractColumnVectorInPlace when the final Multiply uses them; this
                // stack keeps those altered blocks.
                var cov = CovarianceMatrixAlongColumnInPlace();
                var svd = cov.Svd();
                whiteningMatrix = svd.U;
                var w = svd.W;
                // Replaces each singular value s with 1/sqrt(s), so 4 becomes 0.5 and 0 becomes
                // positive infinity; W is diagonal, so multiplying U by it scales U's columns.
                w.SetDiagonal(w.Diagonal().Select(v => 1.0 / Math.Sqrt(v)).ToArray());
                whiteningMatrix = whiteningMatrix.Multiply(w);
            } else {
                // Leaves the stored blocks untouched and works on values returned by
                // SubtractColumnVector, which is called again below with freshly computed means.
                var cov = CovarianceMatrixAlongColumn();
                var svd = cov.Svd();
                whiteningMatrix = svd.U;
                var w = svd.W;
                w.SetDiagonal(w.Diagonal().Select(v => 1.0 / Math.Sqrt(v)).ToArray());
                whiteningMatrix = whiteningMatrix.Multiply(w);
                var means = ColumnMeans();
                var result = new TallMatrix();
                foreach (var m in matrixList) {
                    result.Append(m.SubtractColumnVector(means).Multiply(whiteningMatrix));
                }
                return result;
            }
            return Multiply(whiteningMatrix);
        }

        /// <summary>
        /// Sums each block's own transpose product instead of building the tall matrix, then
        /// divides by RowCount - 1. With 5 rows in total the summed product is divided by 4; with
        /// one row the divisor is 0, so entries become infinity or NaN. The means come from the
        /// whole stack, so every block is shifted by the same vector.
        /// </summary>
        public Matrix<double> CovarianceMatrixAlongColumn() {
            var result = Matrix<double>.Build.Dense(ColumnCount, ColumnCount);
            var means = ColumnSums().Divide(RowCount);
            foreach (var m in matrixList) {
                var d = m.SubtractColumnVector(means);
                var t = d.TransposeThisAndMultiply(d);
                result.Add(t, result);
            }
            result.Divide((RowCount - 1), result);
            result.MakeSymmetricInPlace();
            return result;
        }

        /// <summary>
        /// Same computation as CovarianceMatrixAlongColumn, but SubtractColumnVectorInPlace is
        /// called on the stored blocks themselves, so this stack keeps those changes after the
        /// call. The means are taken before the loop because taking them per block would see blocks
        /// already changed.
        /// </summary>
        public Matrix<double> CovarianceMatrixAlongColumnInPlace() {
            var result = Matrix<double>.Build.Dense(ColumnCount, ColumnCount);
            var means = ColumnSums().Divide(RowCount);
            foreach (var m in matrixList) {
                m.SubtractColumnVectorInPlace(means);
                var t = m.TransposeThisAndMultiply(m);
                result.Add(t, result);
            }
            result.Divide((RowCount - 1), result);
            result.MakeSymmetricInPlace();
            return result;
        }

        /// <summary>
        /// These public methods forward to the private helpers with the same arguments and add no
        /// checks of their own.
        /// </summary>
        public void PointwiseMultiply(TallMatrix other, TallMatrix result) {
            DoPointwiseMultiply(other, result);
        }

        public void TransposeAndMultiply(Matrix<double> other, TallMatrix result) {
            DoTransposeAndMultiply(other, result);
        }

        public void TransposeThisAndMultiply(TallMatrix other, Matrix<double> result) {
            DoTransposeThisAndMultiply(other, result);
        }

        /// <summary>
        /// Column sums divided by the total row count; column sums of [10, 5] over 5 rows give
        /// means of [2, 1].
        /// </summary>
        public Vector<double> ColumnMeans() {
            return ColumnSums().Divide(RowCount);
        }

        /// <summary>
        /// The means are taken once before the loop, so every block is adjusted by the same vector;
        /// the blocks are the matrices passed to Append, so anyone sharing one sees the change.
        /// </summary>
        public void CenterByColumnInPlace() {
            var means = ColumnMeans();
            foreach (var m in matrixList) {
                m.SubtractColumnVectorInPlace(means);
            }
        }
    }
}
