/*
 * Turns stacked signal rows into discrete wavelet coefficient rows, and ranks the coefficient
 * positions by how far each position's standardized values stray from a standard normal
 * distribution, using the Kolmogorov–Smirnov statistic. Callers add rows with AddDataMatrix and
 * then ask for the top-ranked coefficient columns, either of the stored data or of a new signal.
 * The transformed matrix and the ranking are computed lazily on the first query and then cached.
 * Adding data or changing the wavelet drops both caches, so the next query rebuilds them, and
 * Reset also discards the stored rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Accord.Statistics.Distributions.Univariate;
using Accord.Statistics.Testing;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.Statistics;
using Branelor.MathTools.MathNetHelpers;
using Branelor.MathTools.SignalProcessing;
using static Branelor.MathTools.SignalProcessing.DiscreteWaveletTransform;

namespace Branelor.MathTools.FeatureSpace
{
    public partial class DwtFeatureSpace : IFeatureSpace
    {
        public string Name => ResourceStrings.GetString(29425);

        public string NameAbbreviation => ResourceStrings.GetString(29201);

        /// <summary>
        /// The resource string is formatted with the abbreviation as its first argument and the
        /// wavelet type as its second.
        /// </summary>
        public string ShortDescription => string.Format(ResourceStrings.GetString(29205), this.NameAbbreviation, this._wavelet);

        public DiscreteWaveletTransform.Type Wavelet
        {
            get => this._wavelet;
            set
            {
                // Only a real change of wavelet discards the coefficient matrix and the ranking,
                // so assigning the current value keeps both caches. The stored rows remain, and
                // the next query recomputes from them.
                if (this._wavelet != value)
                {
                    this._matrix = null;
                    this._discriminantDimensions = null;
                }

                this._wavelet = value;
            }
        }

        public DwtFeatureSpace()
            : this(DiscreteWaveletTransform.Type.Haar)
        {
        }

        public DwtFeatureSpace(DiscreteWaveletTransform.Type wavelet)
        {
            this._signalSpace = null;
            this._wavelet = wavelet;
        }

        public void AddDataMatrix(Matrix<double> data)
        {
            // Each added matrix's rows go below the earlier rows, so all added matrices must share
            // one column count. Clearing both caches makes the next query transform and rank again
            // with the new rows included.
            this._signalSpace = this._signalSpace == null ? data : this._signalSpace.Stack(data);
            this._matrix = null;
            this._discriminantDimensions = null;
        }

        public void CalcFeatureSpace()
        {
            // Row 0 is transformed first because the width of the coefficient matrix is only known
            // from the length of its decomposition. Zero padding is used here and in the
            // projection method, so stored rows and projected vectors give coefficients at
            // matching positions.
            var result = DiscreteWaveletTransform.Forward(
                this._signalSpace.Row(0).AsArray(),
                this._wavelet,
                DiscreteWaveletTransform.SignalLengthPreconditioning.ZeroPadding);

            this._matrix = Matrix<double>.Build.Dense(this._signalSpace.RowCount, result.Decomposition.Length);
            this._matrix.SetRow(0, result.Decomposition);

            // Each remaining row is transformed the same way and written to the same row index, so
            // row j of the coefficient matrix belongs to row j of the signals.
            for (var j = 1; j < this._signalSpace.RowCount; ++j)
            {
                result = DiscreteWaveletTransform.Forward(
                    this._signalSpace.Row(j).AsArray(),
                    this._wavelet,
                    DiscreteWaveletTransform.SignalLengthPreconditioning.ZeroPadding);

                this._matrix.SetRow(j, result.Decomposition);
            }
        }

        public Matrix<double> GetMostDiscriminantSubspace(int dimension)
        {
            // A query needs at least one added matrix. This check is made on the raw rows rather
            // than on the caches, which are filled below when missing.
            if (this._signalSpace == null)
            {
                throw new ArgumentNullException(ResourceStrings.GetString(29187));
            }

            if (dimension < 1)
            {
                throw new ArgumentOutOfRangeException(ResourceStrings.GetString(29277));
            }

            if (this._matrix == null)
            {
                this.CalcFeatureSpace();
            }

            if (this._discriminantDimensions == null)
            {
                this._discriminantDimensions = calcKolmogorovSmirnovTest(this._matrix);
            }

            // A request larger than the coefficient count is clamped: asking for 10 dimensions
            // with 8 coefficient columns yields 8. Because the ranking is sorted by descending
            // statistic, its first entries name the columns that look least normal.
            var dimensions = dimension < this._matrix.ColumnCount ? dimension : this._matrix.ColumnCount;
            var result = this._discriminantDimensions.GetRange(0, dimensions).Select(pair => pair.Column);

            var subspace = Matrix<double>.Build.Dense(this._matrix.RowCount, dimensions);
            var i = 0;
            // Columns are copied in ranking order, so column i of the result is the i-th ranked
            // coefficient, not the i-th coefficient of the transform.
            foreach (var index in result)
            {
                subspace.SetColumn(i, this._matrix.Column(index));
                ++i;
            }

            return subspace;
        }

        public Vector<double> GetMostDiscriminantSubspaceProjection(Vector<double> vector, int dimension)
        {
            if (this._signalSpace == null)
            {
                throw new ArgumentNullException(ResourceStrings.GetString(29187));
            }

            if (dimension < 1)
            {
                throw new ArgumentOutOfRangeException(ResourceStrings.GetString(29277));
            }

            if (this._matrix == null)
            {
                this.CalcFeatureSpace();
            }

            if (this._discriminantDimensions == null)
            {
                this._discriminantDimensions = calcKolmogorovSmirnovTest(this._matrix);
            }

            var dimensions = dimension < this._matrix.ColumnCount ? dimension : this._matrix.ColumnCount;
            var result = this._discriminantDimensions.GetRange(0, dimensions).Select(pair => pair.Column);

            // The new vector goes through the same wavelet and padding as the stored rows, so its
            // coefficient indices line up with the ranked columns. The output therefore has the
            // layout of one row of GetMostDiscriminantSubspace.
            var result2 = DiscreteWaveletTransform.Forward(
                vector.AsArray(),
                this._wavelet,
                DiscreteWaveletTransform.SignalLengthPreconditioning.ZeroPadding);

            var vector3 = Vector<double>.Build.Dense(dimensions);
            var i = 0;
            foreach (var index in result)
            {
                vector3[i] = result2.Decomposition[index];
                ++i;
            }

            return vector3;
        }

        public void Reset()
        {
            // Clears the rows and both caches but keeps the chosen wavelet.
            this._signalSpace = null;
            this._matrix = null;
            this._discriminantDimensions = null;
        }
    }

    public partial class DwtFeatureSpace : IFeatureSpace
    {
        /// <summary>
        /// Orders ranking entries by Statistic from largest to smallest, with ties comparing equal.
        /// Since List.Sort is not stable, tied columns may come out in any relative order.
        /// </summary>
        private static Comparison<(int Column, double Statistic, double PValue)> descending_statistic =
            (a, b) =>
            {
                if (a.Statistic < b.Statistic)
                {
                    return 1;
                }

                if (a.Statistic > b.Statistic)
                {
                    return -1;
                }

                return 0;
            };

        private static Comparison<(int Column, double Statistic, double PValue)> ascending_statistic =
            (a, b) =>
            {
                if (a.Statistic < b.Statistic)
                {
                    return -1;
                }

                if (a.Statistic > b.Statistic)
                {
                    return 1;
                }

                return 0;
            };

        /// <summary>
        /// Raw signals, one per row, accumulated by AddDataMatrix.
        /// </summary>
        private Matrix<double> _signalSpace;
        /// <summary>
        /// Wavelet coefficients of each signal row, in the same row order. It is null until
        /// computed and again after any invalidation.
        /// </summary>
        private Matrix<double> _matrix;
        /// <summary>
        /// One Kolmogorov–Smirnov result per coefficient column, sorted by descending statistic. It
        /// is null whenever it is stale.
        /// </summary>
        private List<(int Column, double Statistic, double PValue)> _discriminantDimensions;
        private DiscreteWaveletTransform.Type _wavelet;

        /// <summary>
        /// Standardizes each column by its own mean and standard deviation, then tests it against
        /// the standard normal. The larger the largest gap between a column's empirical
        /// distribution and the normal CDF, the higher the column ranks.
        /// </summary>
        private static List<(int Column, double Statistic, double PValue)> calcKolmogorovSmirnovTest(Matrix<double> data)
        {
            var output = new List<(int Column, double Statistic, double PValue)>();

            var distribution = NormalDistribution.Standard;

            for (var i = 0; i < data.ColumnCount; ++i)
            {
                var meanAndStdDev = MathNet.Numerics.Statistics.Statistics.MeanStandardDeviation(data.Column(i));

                // A column with a standard deviation under 1e-6 is treated as constant, because
                // dividing by that value would blow up. It gets statistic 0 and p-value 1, which
                // places it at the end of the descending ranking.
                if (meanAndStdDev.Item2 < 1E-6)
                {
                    output.Add((i, 0, 1));
                    continue;
                }

                var ks = new KolmogorovSmirnovTest(
                    data.Column(i).Map(
                        v => (v - meanAndStdDev.Item1) / meanAndStdDev.Item2).ToArray(),
                    distribution);

                output.Add((i, ks.Statistic, ks.PValue));
            }

            output.Sort(descending_statistic);

            return output;
        }
    }
}
