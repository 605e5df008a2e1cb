/*
 * Finds local maxima in a sampled signal, or minima when DetectValleys negates the data. NaN is
 * mapped to +infinity, forward differences are taken, and findPeaksByDydx picks sign changes
 * according to EdgeMode. The peaks are then filtered by MinPeakHeight, Threshold and
 * MinPeakDistance before their indices are mapped to x positions. Without x, a position is the
 * index times Tick.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Double;

namespace Branelor.MathTools.PeakDetection
{
    public class FindPeaksPython : IPeakDetector
    {
        public enum enEdgeMode
        {
            Both,
            Rising,
            Falling,
            None
        }

        public double MinPeakHeight { get; set; }
        public double MinPeakDistance { get; set; }
        public double Threshold { get; set; }
        public enEdgeMode EdgeMode { get; set; }
        public bool KeepPeaksWithSameHeight { get; set; }
        public bool DetectValleys { get; set; }
        public long Tick { get; set; }

        public FindPeaksPython()
        {
            MinPeakHeight = 0;
            MinPeakDistance = 0;
            Threshold = 0;
            EdgeMode = enEdgeMode.Rising;
            KeepPeaksWithSameHeight = false;
            DetectValleys = false;
            Tick = 10;
        }

        public IEnumerable<Peak> FindPeaks(Vector<double> data)
        {
            return FindPeaks(data, null);
        }

        public IEnumerable<Peak> FindPeaks(Vector<double> data, Vector<double> x)
        {
            // Both branches produce a new vector, so the in-place NaN mapping below leaves the
            // caller's data unchanged.
            if (DetectValleys)
                data = data.Negate();
            else
                data = DenseVector.OfVector(data);

            if (x == null)
                x = DenseVector.Create(data.Count, i => i * Tick);

            data.MapInplace(p => double.IsNaN(p) ? double.PositiveInfinity : p, Zeros.Include);
            // dydx[i] = data[i+1] - data[i], with 0 as the last entry. For example, data 1,3,2
            // gives 2,-1,0, so index 1 is a peak.
            var dydx = data.MapIndexed((i, p) => (i != data.Count - 1) ? data[i + 1] - p : 0, Zeros.Include);

            var ind = findPeaksByDydx(dydx, data);

            if (MinPeakHeight > 0)
                ind.RemoveAll(i => data[i] < MinPeakHeight);
            // A peak is kept only if it rises at least Threshold above both neighbours; the edge
            // loops never select the first or last index, so i-1 and i+1 exist.
            if (Threshold > 0)
                ind.RemoveAll(i => Math.Min(data[i] - data[i - 1], data[i] - data[i + 1]) < Threshold);

            if (MinPeakDistance > 0)
                ind = detectPeaks(ind, data, x);

            return buildPeaks(ind, data, x);
        }

        private List<Peak> buildPeaks(List<int> ind, Vector<double> data, Vector<double> x)
        {
            return ind.Select(c => new Peak((long)x[c], DetectValleys ? -data[c] : data[c])).ToList();
        }

        private List<int> detectPeaks(List<int> ind, Vector<double> data, Vector<double> x)
        {
            // Peaks are visited from the tallest down; each unsuppressed peak marks every peak
            // within MinPeakDistance in x, including itself, then unmarks itself. With
            // KeepPeaksWithSameHeight, only strictly lower peaks are marked.
            var idel = ind.OrderByDescending(c => data[c]).ToList();
            bool[] ind2 = new bool[idel.Count];
            for (int i = 0; i < idel.Count; i++)
            {
                if (!ind2[i])
                {
                    var t = (from j in Enumerable.Range(0, idel.Count) where x[idel[j]] >= x[idel[i]] - MinPeakDistance && x[idel[j]] <= x[idel[i]] + MinPeakDistance && (!KeepPeaksWithSameHeight || data[idel[i]] > data[idel[j]]) select j).ToList();
                    foreach (var j in t)
                        ind2[j] = true;
                    ind2[i] = false;
                }
            }

            // Marked entries are removed from the back so earlier indices stay valid, then the
            // list is sorted back into data order.
            for (int i = ind2.Length - 1; i >= 0; i--)
                if (ind2[i])
                    idel.RemoveAt(i);
            return idel.OrderBy(i => i).ToList();
        }

        private List<int> findPeaksByDydx(Vector<double> dydx, Vector<double> data)
        {
            List<int> ind = new List<int>();
            // None needs a strict rise followed by a strict fall. On a flat top, Rising marks its
            // first point and Falling its last; for example, data 1,3,3,2 gives index 1 or index
            // 2.
            if (EdgeMode == enEdgeMode.None)
            {
                for (int i = 1; i < dydx.Count - 1; i++)
                {
                    if (dydx[i] < 0 && dydx[i - 1] > 0)
                        ind.Add(i);
                }
            }
            else
            {
                if (EdgeMode == enEdgeMode.Rising || EdgeMode == enEdgeMode.Both)
                {
                    for (int i = 1; i < dydx.Count - 1; i++)
                    {
                        if (dydx[i] <= 0 && dydx[i - 1] > 0)
                            ind.Add(i);
                    }
                }
                if (EdgeMode == enEdgeMode.Falling || EdgeMode == enEdgeMode.Both)
                {
                    for (int i = 1; i < dydx.Count - 1; i++)
                    {
                        if (dydx[i] < 0 && dydx[i - 1] >= 0)
                            ind.Add(i);
                    }
                }
            }
            // Candidates with infinite values, including former NaN samples, are dropped; Distinct
            // removes indices found by both edge loops.
            ind.RemoveAll(p => double.IsInfinity(data[p]) || double.IsInfinity(data[p] - 1) || double.IsInfinity(data[p] + 1));
            return ind.Distinct().OrderBy(p => p).ToList();
        }
    }
}
