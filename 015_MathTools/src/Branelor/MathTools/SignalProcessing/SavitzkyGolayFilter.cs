namespace Branelor.MathTools.SignalProcessing
{
    using System;
    using System.Diagnostics;
    using System.Linq;
    using JetBrains.Annotations;
    using MathNet.Numerics.LinearAlgebra;
    using MathNet.Numerics.LinearAlgebra.Double;
    using MathNet.Numerics.LinearAlgebra.Factorization;

    /// <summary>
    /// Savitzky-Golay filter for smoothing spectra.
    /// </summary>
    /// <example>
    ///
    /// This sample demonstrates the use of SavitzkyGolayFilter class <br/>
    /// <code>
    ///     var buf = DenseVector.Create(5000, i => i);
    ///     var sg = new SavitzkyGolayFilter(3, 7);
    ///     var value = sg.Filter(buf);
    /// </code>
    /// </example>
    public class SavitzkyGolayFilter
    {
        #region private members

        private Matrix<Double> savitzkyGolayFilter;

        /// <summary>
        /// Degree of the polynomial to use to fit each frame.
        /// </summary>
        private readonly Int32 order;

        /// <summary>
        /// FrameLength of each frame.
        /// </summary>
        private readonly Int32 frameLength;

        #endregion

        #region public members

        /// <summary>
        /// Degree of the polynomial to use to fit each frame.
        /// </summary>
        public Int32 Order
        {
            [DebuggerStepThrough]
            get
            {
                return this.order;
            }
        }

        /// <summary>
        /// FrameLength of each frame.
        /// </summary>
        public Int32 FrameLength
        {
            [DebuggerStepThrough]
            get
            {
                return this.frameLength;
            }
        }

        #endregion

        #region constructor / destructor

        /// <summary>
        /// Initializes a new instance of the <see cref="SavitzkyGolayFilter"/> class.
        /// </summary>
        /// <param name="order">Degree of the polynomial to use to fit each frame.</param>
        /// <param name="frameLength">Length of each frame, the number of coefficients.</param>
        public SavitzkyGolayFilter(Int32 order, Int32 frameLength)
        {
            if (frameLength % 2 == 0)
            {
                throw new ArgumentException(Resources.ERR_SIZEEVEN);
            }

            if (frameLength < 0)
            {
                throw new ArgumentException(Resources.ERR_ORDERLOW);
            }

            if (order < 0)
            {
                throw new ArgumentException(Resources.ERR_ORDERPOSETIVE);
            }

            if (order >= frameLength)
            {
                throw new ArgumentException(Resources.ERR_ORDERHIGH);
            }

            this.order = order;
            this.frameLength = frameLength;

            this.SG();
        }

        #endregion

        #region methods

        private void SG()
        {
            var c = DenseMatrix.Create(this.FrameLength, Order + 1, 0);

            var v = DenseVector.Create(
                this.FrameLength, i => -((this.FrameLength - 1d) / 2) + i);

            for (var k = 0; k <= this.Order; k++)
            {
                c.SetColumn(k, v.PointwisePower(k));
            }

            var factorization = c.QR(QRMethod.Thin);
            this.savitzkyGolayFilter = factorization.Q.TransposeAndMultiply(factorization.Q);
        }

        /// <summary>
        /// Gets the coefficients of the filter.
        /// </summary>
        /// <returns>Coefficients</returns>
        [NotNull]
        internal Matrix<Double> GetCoefficients()
        {
            return this.savitzkyGolayFilter;
        }

        /// <summary>
        /// Filters the signal through a SavitzkyGolay filter.
        /// </summary>
        /// <param name="input">Signal to filter.</param>
        /// <returns>Filtered signal.</returns>
        /// <example>
        /// This sample demonstrates the use of SavitzkyGolayFilter class <br/>
        /// <code>
        ///     var buf = DenseVector.Create(5000, i => i);
        ///     var sg = new SavitzkyGolayFilter(3, 7);
        ///     var value = sg.Filter(buf);
        /// </code>
        /// </example>
        [NotNull]
        public Vector<Double> Filter([NotNull] Vector<Double> input)
        {
            if (input.Count < this.FrameLength)
            {
                throw new ArgumentException(Resources.ERR_FRAMELONG);
            }

            var m = this.GetCoefficients().SubMatrix((this.FrameLength - 1) / 2 + 1, this.GetCoefficients().RowCount - ((this.FrameLength - 1) / 2 + 1), 0, this.GetCoefficients().ColumnCount);
            var temp2 = DenseVector.OfEnumerable(input.SubVector(0, this.FrameLength).Reverse());
            var firstPart = m.Multiply(temp2).Reverse();

            var flt1 = new FirFilter(this.GetCoefficients().Row((this.FrameLength - 1) / 2));
            var center = flt1.Process(input);

            var m1 = this.GetCoefficients().SubMatrix(0, (this.FrameLength - 1) / 2, 0, this.GetCoefficients().ColumnCount);
            var temp1 = DenseVector.OfEnumerable(input.SubVector(input.Count - this.FrameLength, this.FrameLength).Reverse());
            var lastPart = m1.Multiply(temp1).Reverse();

            var filtered = DenseVector.Create(input.Count, 0d);
            filtered.SetValues(firstPart.Concat(center.Skip(this.FrameLength - 1)).
                Concat(lastPart).ToArray());

            return filtered;
        }

        #endregion
    }
}
