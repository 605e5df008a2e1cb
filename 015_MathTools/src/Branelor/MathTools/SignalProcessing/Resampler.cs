// ReSharper disable InconsistentNaming

namespace Branelor.MathTools.SignalProcessing
{
    using System;
    using System.Linq;
    using JetBrains.Annotations;
    using MathNet.Numerics;
    using MathNet.Numerics.LinearAlgebra;
    using MathNet.Numerics.LinearAlgebra.Double;

    /// <summary>
    /// Resampler for signals
    /// </summary>
    /// <example>
    ///
    /// This sample demonstrates the use of resampler <br/>
    /// <code>
    ///    Vector&lt;double&gt; signal = DenseVector.Create(30, i => i);
    ///    Vector&lt;double&gt; resample = Resampler.Resample(signal, 3, 2);
    /// </code>
    /// </example>
    public static class Resampler
    {
        /// <summary>
        /// Resample with rational ratio.
        /// </summary>
        /// <param name="x">Signal</param>
        /// <param name="p">Up-sample</param>
        /// <param name="q">Down-sample</param>
        /// <returns>Resampled signal</returns>
        /// <example>
        ///
        /// This sample demonstrates the use of resampler <br/>
        /// <code>
        ///    Vector&lt;double&gt; signal = DenseVector.Create(30, i => i);
        ///    Vector&lt;double&gt; resample = Resampler.Resample(signal, 3, 2);
        /// </code>
        /// </example>
        /// <seealso cref="Resampler"/>
        [NotNull]
        public static Vector<double> Resample([NotNull] Vector<double> x, Int32 p, Int32 q)
        {
            // Only p == 1 together with q == 1 returns early, and it returns the same vector
            // instance; every other combination of p and q falls through to the shared filtering
            // path below.
            switch (p)
            {
                case 1:
                    switch (q)
                    {
                        case 1:
                            return x;
                        default:
                            // down-sampling
                            break;
                    }

                    break;
                default:
                    switch (q)
                    {
                        case 1:
                            // up-sampling
                            break;
                        default:
                            // rational resampling
                            break;
                    }

                    break;
            }

            // Dividing both factors by their greatest common divisor makes the filter depend only
            // on the reduced ratio, e.g. 6/4 becomes 3/2.
            PolyphaseRcosFillFactorisation(ref p, ref q);

            var filter = PolyphaseRcosFillImpulseResponse(p, q);

            // The taps are scaled to sum to p, the reduced up-sampling factor.
            var h = PolyphaseRcosFillImpulseResponse(p, filter);

            Int32 xSize = x.Count;
            // For the sample call with 30 samples and a 3/2 ratio, this gives ceil(30 * 3 / 2) =
            // 45 output samples.
            Int32 sizeXOut = (Int32)Math.Ceiling((Double)xSize * p / q);
            Int32 delx = filter.HalfLength;
            // dely is always between 1 and q, and adding it makes delx a multiple of q. For 3/2
            // the half length is 30, so dely = 2 - 0 = 2 and delx = 32.
            Int32 dely = q - (delx % q);
            delx = delx + dely;

            // delx is a multiple of q, so this is exact: the number of decimated samples of filter
            // delay to drop from the front. It is 16 in the 3/2 example.
            Int32 outOffset = (Int32)Math.Floor((Double)delx / q);

            Int32 yOff = 0;
            // Adds trailing zeros until the estimated decimated length, less outOffset, covers
            // sizeXOut, so the final SubVector stays in range. In the 3/2 example, ceil(150 / 2) -
            // 16 = 59 >= 45, so yOff stays 0.
            while (Math.Ceiling((Double)((xSize - 1) * p + h.Count + dely + yOff) / (Double)q) - outOffset < sizeXOut)
            {
                yOff++;
            }

            // The response is shifted right by dely leading zeros, with yOff zeros after it. This
            // is the extra delay that outOffset removes again.
            var padded = DenseVector.Create(dely + h.Count + yOff, 0d);
            padded.SetSubVector(dely, h.Count, h);
            h = padded;

            return UpsampleConvolve(
                x,
                h,
                p,
                q).SubVector(outOffset, sizeXOut);
        }

        /// <summary>
        /// The tap count is 20 * max(c, d) + 1, which is always odd, and the cutoff is 0.5 / max(c,
        /// d). For 3/2 this gives 61 taps with a cutoff of 1/6.
        /// </summary>
        static KernelSpec PolyphaseRcosFillImpulseResponse(Int32 c, Int32 d)
        {
            KernelSpec kernelSpec = new KernelSpec();

            var max = Math.Max(c, d);

            kernelSpec.Length = 20 * max + 1;
            kernelSpec.Cutoff = 0.5 / max;

            return kernelSpec;
        }

        static Vector<Double> PolyphaseRcosFillImpulseResponse(Int32 f, KernelSpec kernelSpec)
        {
            Vector<Double> vector;

            // The Kaiser window and the sinc both have Length elements, because CreateSincFilter
            // returns 2 * ((Length - 1) / 2) + 1 values.
            var w = KaiserWindow.Compute(kernelSpec.Length, 5d);
            var v = CreateSincFilter(kernelSpec.Length - 1, kernelSpec.Cutoff);

                vector = w.PointwiseMultiply(v);

            // Dividing by the tap sum and multiplying by f makes the taps sum to f.
            var norm = vector.Sum();
            vector.MapInplace(i => f * i / norm);

            return vector;
        }

        static void PolyphaseRcosFillFactorisation(ref Int32 c, ref Int32 d)
        {
            Int32 ct = (Int32)Euclid.GreatestCommonDivisor(c, d);

            c = c / ct;
            d = d / ct;
        }

        internal static Vector<Double> CreateSincFilter(Int32 c, Double d)
        {
            // Only the right half is computed. Index nt + j holds 2d * sinc(2d * j), and the left
            // half mirrors it, so the filter is symmetric around its centre value 2d.
            var m = c / 2;
            Int32 nt = m;

            var temp1 = DenseVector.Create(nt, i => d * Trig.Sinc(2 * (1 + i) * d));

            var half = temp1;

            Vector<Double> ret = DenseVector.Create(2 * nt + 1, 0d);
            ret[nt] = d;

            ret.SetSubVector(nt + 1, nt, half);

            Int32 i2 = 0;
            while (i2 < nt)
            {
                ret[i2] = half[nt - i2 - 1];
                i2++;
            }

            // Scales in place, so the stored centre d becomes 2d.
            ret.Multiply(2d, ret);

            return ret;
        }

        internal static Vector<Double> UpsampleConvolve(Vector<Double> c, Vector<Double> d, Int32 i, Int32 k)
        {
            // Zero-stuffing: each input sample goes to index n * i, and the i - 1 slots after it
            // stay zero.
            var upsampled = new Double[c.Count * i];
            for (Int32 n = 0; n < c.Count; n++)
            {
                upsampled[n * i] = c[n];
            }

            var convolved = PolyphaseRcosFillVectorConvolution(upsampled, d.AsArray());

            // Keeps every k-th convolved sample starting at index 0. The integer division drops a
            // trailing partial block.
            return DenseVector.Create(
                convolved.Length / k,
                n => convolved[n * k]);
        }

        private static Double[] PolyphaseRcosFillVectorConvolution(Double[] c, Double[] d)
        {
            var x = new Double[c.Length + d.Length - 1];
            // Builds the full linear convolution of length c + d - 1 in two passes. This first
            // pass fills the first d.Length outputs, with the c index running from 0 to min(k,
            // c.Length - 1).
            for (Int32 k = 0; k < d.Length; k++)
            {
                Int32 n = k < c.Length - 1 ? k + 1 : c.Length;
                for (Int32 i1 = 0; i1 < n; i1++)
                {
                    x[k] += c[i1] * d[k - i1];
                }
            }

            // The second pass fills the remaining outputs, starting the c index at q - (d.Length -
            // 1) so the d index never exceeds its last element.
            Int32 q = d.Length;
            while (q < x.Length)
            {
                var n = q < c.Length - 1 ? q + 1 : c.Length;
                var y = q - (d.Length - 1);
                while (y < n)
                {
                    x[q] += c[y] * d[q - y];
                    y++;
                }

                q++;
            }

            return x;
        }

        private class KernelSpec
        {
            public Int32 Length { get; set; }

            public Int32 HalfLength
            {
                get
                {
                    // Length is odd, so this is the exact distance from the centre tap to either
                    // end, e.g. 30 for 61 taps.
                    return (this.Length - 1) / 2;
                }
            }

            public Double Cutoff { get; set; }
        }
    }
}
