/*
 * Builds an n-point Kaiser window by evaluating the modified Bessel function I0 over a normalised
 * index and dividing by I0(beta).
 */
using System;
using MathNet.Numerics;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Double;

namespace Branelor.MathTools.SignalProcessing {
    using System.Numerics;

    public static class KaiserWindow {
        /// <summary>
        /// Compute Kaiser window coefficients.
        ///
        /// References:
        ///  - https://www.recordingblogs.com/wiki/kaiser-bessel-derived-window
        /// </summary>
        /// <param name="n">Length of the filter (predefined)</param>
        /// <param name="beta">Shape parameter of the window</param>
        public static MathNet.Numerics.LinearAlgebra.Vector<double> Compute(int n, 
                                                                            double beta = 0.5) {
            var result = DenseVector.Create(n, x => (double)x);
            double besselSum = SpecialFunctions.BesselI0(beta);
            double halfRange = (n - 1) / 2.0;
            // Each index x is scaled to (x - halfRange) / halfRange in [-1, 1], so the middle
            // point (for odd n) gets 1 and both ends get 1 / I0(beta); Zeros.Include makes the map
            // also cover index 0, whose starting value is zero.
            result.MapInplace(x => SpecialFunctions.BesselI0(beta * Math.Sqrt(1 - Math.Pow((x - halfRange) / halfRange, 2))) / besselSum, 
                              MathNet.Numerics.LinearAlgebra.Zeros.Include);
            return result;
        }
    }
}
