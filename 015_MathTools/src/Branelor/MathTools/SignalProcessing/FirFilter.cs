/*
 * Applies a finite impulse response filter to a stream, each output summing coefficient k times
 * the input k samples back; input history persists across Process calls until Reset zeroes it.
 */
namespace Branelor.MathTools.SignalProcessing {
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Maintain FIR filter coeffitiens and perform filtration.
    /// </summary>
    public class FirFilter {
        public double[] Coefficients => coefficients;
        public int Order => Coefficients.Length;

        public FirFilter(IEnumerable<double> coefficients) {
            this.coefficients = coefficients.ToArray();

            nextWriteIndex = 0;
            buffer = new double[Order];
            // The doubled copy of the coefficients lets Process read a contiguous window starting
            // anywhere from 1 to Order without wrapping its index.
            circBuff = new double[2 * Order];
            for (int i = 0; i < Order; ++i) {
                circBuff[i] = Coefficients[i];
                circBuff[Order + i] = Coefficients[i];
            }
        }

        /// <summary>
        /// Filter consecutive elements produced by the input enumerable.
        /// </summary>
        /// <param name="input">Input is evaluted only once.</param>
        public IEnumerable<double> Process(IEnumerable<double> input) {
            foreach (var x in input) {
                // Update the position (just like a write pointer)
                nextWriteIndex = (nextWriteIndex != 0) ? nextWriteIndex - 1 : Order - 1;
                buffer[nextWriteIndex] = x;

                double y = 0;
                // The newest sample sits at nextWriteIndex, so buffer[i] is (i - nextWriteIndex)
                // mod Order steps old, and circBuff[Order - nextWriteIndex + i] holds exactly that
                // coefficient; e.g. with Order 3 the first sample is written at 2, and i=2 reads
                // circBuff[3], which is coefficient 0.
                for (int i = 0, ptr = Order - nextWriteIndex; i < Order; ++i, ptr++) {
                    y += buffer[i] * circBuff[ptr];
                }
                yield return y;
            }
        }

        public void Reset() {
            nextWriteIndex = 0;
            for (int i = 0; i < buffer.Length; ++i) {
                buffer[i] = 0;
            }
        }

        private readonly double[] buffer;
        private double[] circBuff;
        private int nextWriteIndex;
        private readonly double[] coefficients;
    }
}
