/*
 * Computes the cross-correlation of two real vectors through the FFT. Both inputs are zero-padded
 * to one power-of-two length, transformed, multiplied as X·conj(Y) and transformed back, and the
 * circular result is rearranged into lags -maxLag..maxLag. The two-argument overload uses the
 * longest lag the inputs can reach.
 */
using MathNet.Numerics;
using MathNet.Numerics.IntegralTransforms;
using MathNet.Numerics.LinearAlgebra;
using System;
using System.Linq;
using Complex = System.Numerics.Complex;
using Branelor.MathTools.MathNetHelpers;


namespace Branelor.MathTools.Statistics
{
    public static class CrossCorrelation
    {
        public class CorrelationResult
        {
            public Vector<double> Correlation { get; set; }
            public Vector<double> Lags { get; set; }
        }

        public static CorrelationResult Compute(Vector<double> x, Vector<double> y)
        {
            var pad = Math.Max(x.Count, y.Count) - 1;
            return Compute(x, y, pad);
        }

        public static CorrelationResult Compute(Vector<double> x, Vector<double> y, int maxLag)
        {
            var padn = Math.Max(x.Count, y.Count);

            // Lags past the longer input's length minus one have no overlap, so their slots stay
            // zero.
            var pad = Math.Min(maxLag, padn - 1);

            // Padding to at least 2*padn-1 keeps the circular product from wrapping. For example,
            // padn=5 needs 9, which rounds up to fftSize 16.
            var pow = Math.Ceiling(Math.Log(2 * padn - 1, 2));
            var fftSize = (int)Math.Pow(2, pow);
            
            var lPad = new Complex[fftSize - x.Count];
            var rPad = new Complex[fftSize - y.Count];

            var xa = x.Select(q => (Complex)q).Concat(lPad).ToArray();
            var ya = y.Select(q => (Complex)q).Concat(rPad).ToArray();            

            Fourier.Forward(xa, FourierOptions.Matlab);
            Fourier.Forward(ya, FourierOptions.Matlab);
            Complex[] n = xa.ToVector().PointwiseMultiply(ya.ToVector().Conjugate()).ToArray();
            
            Fourier.Inverse(n, FourierOptions.Matlab);

            var r = n.ToVector().Real();

            var correlation = Vector<double>.Build.Dense(2*maxLag + 1);

            // Negative lags -pad..-1 sit at the end of the circular result, so they are copied
            // into the left half.
            correlation.SetSubVector(maxLag - pad, pad, r.SubVector(fftSize - pad, pad));

            correlation.SetSubVector(maxLag, pad + 1, r.SubVector(0, pad + 1));

            var lags = Generate.LinearRange(-maxLag, 1, maxLag).ToVector();

            return new CorrelationResult { Correlation = correlation, Lags = lags };
        }
    }
}
