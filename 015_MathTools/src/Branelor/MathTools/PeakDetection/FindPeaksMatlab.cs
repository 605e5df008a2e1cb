/*
 * Detects peaks in a sampled signal and returns them in time order, after filters on height,
 * neighbour threshold, prominence, width, spacing and count. FindPeaks first scans the samples
 * once, producing three lists: finite local maxima, +infinity sample indices, and all turning
 * points. The finite maxima are filtered by height and threshold. When a prominence or width
 * filter is set, they then go through a stack-based prominence search and a half-height or
 * half-prominence width measurement; otherwise they become peaks directly. Distance pruning ranks
 * peaks by amplitude, the count limit keeps the tallest, and the result is re-sorted by TimeStamp.
 */
using Branelor.MathTools.PeakDetection;
using MathNet.Numerics;
using MathNet.Numerics.LinearAlgebra;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Branelor.MathTools.PeakDetection
{
    public class FindPeaksMatlab : IPeakDetector
    {
        /// <summary>
        /// A peak must be strictly above this value to survive removepeaks. Under HalfHeight a
        /// negative value is raised to 0 for the search.
        /// </summary>
        public double MinPeakHeight { get; set; }

        /// <summary>
        /// Minimum peak height minus BaseHeight. 0 turns the filter off; any positive value
        /// switches FindPeaks to the full property calculation.
        /// </summary>
        public double MinPeakProminence { get; set; }

        /// <summary>
        /// Lower width limit in x units, measured between the interpolated width borders.
        /// </summary>
        public double MinPeakWidth { get; set; }

        /// <summary>
        /// Upper width limit in x units; any finite value enables the full property calculation.
        /// </summary>
        public double MaxPeakWidth { get; set; }

        /// <summary>
        /// Half-window in TimeStamp units for removeSamePeaks. A kept peak suppresses every lower
        /// peak within plus or minus this distance, inclusive.
        /// </summary>
        public double MinPeakDistance { get; set; }

        /// <summary>
        /// Required rise above the larger direct neighbour. Any nonzero value also drops peaks at
        /// the first and last sample.
        /// </summary>
        public double Threshold { get; set; }

        /// <summary>
        /// Maximum number of peaks returned, taken from the tallest; -1 means no limit.
        /// </summary>
        public int NPeaks { get; set; }

        /// <summary>
        /// Picks the reference level for width. HalfPromincence measures from BaseHeight;
        /// HalfHeight measures from zero, with borders clipped by neighbouring peaks.
        /// </summary>
        public enWidthReference WidthReference { get; set; }

        /// <summary>
        /// Sample spacing of the default x axis (i * Tick), also handed to each FoundPeak to turn
        /// its TimeStamp back into an index.
        /// </summary>
        public long Tick { get; set; }

        public enum enWidthReference
        {
            HalfPromincence,
            HalfHeight
        }


        /// <summary>
        /// All filters start disabled, so a fresh detector returns every finite local maximum and
        /// every +infinity sample.
        /// </summary>
        public FindPeaksMatlab(long tick)
        {
            Tick = tick;
            MinPeakHeight = double.NegativeInfinity;
            MinPeakProminence = 0;// meaning disabled
            MinPeakWidth = 0;// meaning disabled
            MaxPeakWidth = double.PositiveInfinity;// meaning disabled
            MinPeakDistance = 0;
            Threshold = 0;
            NPeaks = -1;
            WidthReference = enWidthReference.HalfPromincence;
        }

        public IEnumerable<Peak> FindPeaks(Vector<double> data)
        {
            return FindPeaks(data, null);
        }

        /// <summary>
        /// x gives each sample's position; TimeStamps are x values truncated to long, and
        /// MinPeakDistance and the width limits are in the same units.
        /// </summary>
        public IEnumerable<Peak> FindPeaks(Vector<double> data, Vector<double> x)
        {
            #region Arguments check
            int npeaks = NPeaks;
            if (npeaks == -1)
            {
                // Replacing -1 with the sample count makes the later Take a no-op, since there can
                // never be more peaks than samples.
                npeaks = data.Count;
            }

            double minPHeight = MinPeakHeight;
            if (WidthReference == enWidthReference.HalfHeight)
            {
                minPHeight = System.Math.Max(minPHeight, 0);
            }

            bool isXDefault = (x == null);
            if (isXDefault)
            {
                // Default axis: sample i sits at i * Tick, e.g. Tick 10 gives 0, 10, 20, ...
                x = MathNet.Numerics.LinearAlgebra.Double.DenseVector.Create(data.Count, i => (i) * Tick);
            }
            #endregion
            #region Rough peak detection
            // iedge receives finite local maxima, ipks +infinity indices and delPoints all turning
            // points including the ends; the calls below pass these lists positionally under other
            // parameter names.
            List<int> iedge, ipks, delPoints;
            if (data.Count < 3)
            {
                FindExtremaForShortSignal(data, out iedge, out ipks, out delPoints);
            }
            else
            {
                FindExtremaForSignal(data, out iedge, out ipks, out delPoints);
            }
            #endregion
            #region Arguments check
            // Only finite maxima pass through the height and threshold filters; +infinity indices
            // skip both and are merged back in when the peaks are built.
            List<int> indFinalPeaks = removepeaks(data, iedge, minPHeight);
            indFinalPeaks = threshold(data, indFinalPeaks);
            #endregion
            #region Calculate peak properties
            List<FoundPeak> peaks;
            // The default path fills only TimeStamp and Amplitude, so base, prominence and width
            // fields are computed only when a filter needs them.
            if (!isPropertyFilterDefault())
            {
                peaks = calculatePeakPropertiesNonDefaultFilter(data, x, indFinalPeaks, iedge, ipks, delPoints);
            }
            else
            {
                peaks = calulatePeakPropertiesDefaultFilter(data, x, indFinalPeaks, ipks);
            }
            // removeSamePeaks always returns peaks sorted by descending amplitude, which is what
            // makes the Take below keep the tallest.
            peaks = removeSamePeaks(peaks);
            #endregion
            if (npeaks < peaks.Count)
            {
                peaks = peaks.Take(npeaks).ToList();
            }

            peaks = peaks.OrderBy(p => p.TimeStamp).ToList();

            return peaks;
        }

        /// <summary>
        /// MinPeakDistance and Threshold are not part of this check, as they work without base or
        /// width data.
        /// </summary>
        private bool isPropertyFilterDefault()
        {
            if (MaxPeakWidth < double.PositiveInfinity || MinPeakWidth > 0 || MinPeakProminence > 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// A maximum needs a neighbour on each side, so no finite peak is ever found here: only
        /// +infinity samples become peaks, and non-NaN finite samples become turning points.
        /// Example: [2, 5] gives no peaks and turning points [0, 1].
        /// </summary>
        internal void FindExtremaForShortSignal(Vector<double> data, out List<int> endpoints, out List<int> peaks, out List<int> deletePoints)
        {
            endpoints = new List<int>();
            peaks = new List<int>();
            deletePoints = new List<int>();

            if (data.Count == 0)
            { // If input vectors are empty

                return;
            }

            int n = data.Count;

            if (n == 1)
            {
                if (double.IsPositiveInfinity(data[0]))
                {
                    peaks.Add(0);
                    return;
                }
                if (!double.IsNaN(data[0]))
                {
                    deletePoints.Add(0);
                    return;
                }
            }
            else if (data.Count == 2)
            {
                if (double.IsPositiveInfinity(data[0]))
                {
                    peaks.Add(0);
                }
                if (double.IsPositiveInfinity(data[1]))
                {
                    peaks.Add(1);
                }
                // The second sample becomes a turning point only when it differs from the first,
                // so a flat pair records only index 0.
                if (!double.IsNaN(data[0]) && !double.IsPositiveInfinity(data[0]))
                {
                    deletePoints.Add(0);
                }
                if (double.IsNaN(data[1]) || double.IsPositiveInfinity(data[1]))
                {
                    return;
                }
                if (data[1] != data[0])
                {
                    deletePoints.Add(1);
                }
            }
        }

        /// <summary>
        /// One left-to-right pass keeps the last two distinct values y0 and yl, with y0i the index
        /// where yl's run began. Example: [1,3,3,2,0,4,1] gives maxima [1,5], turning points
        /// [0,1,4,5,6].
        /// </summary>
        internal void FindExtremaForSignal(Vector<double> data, out List<int> endpoints, out List<int> peaks, out List<int> deletePoints)
        {
            endpoints = new List<int>();
            peaks = new List<int>();
            List<int> startpoints = new List<int>();

            startpoints.Add(0);

            // deletePoints is the same list object as startpoints, so index 0 always opens the
            // turning-point list.
            deletePoints = startpoints;

            int y0i = 1;
            double y0 = data[0];
            double yl = data[1];
            // The +infinity check runs before the plateau skip, so each sample of a +infinity run
            // is recorded.
            if (double.IsPositiveInfinity(data[0]))
            {
                peaks.Add(0);
            }
            if (double.IsPositiveInfinity(data[1]))
            {
                peaks.Add(1);
            }
            for (int i = 2; i < data.Count; i++)
            {
                if (double.IsPositiveInfinity(data[i]))
                {
                    peaks.Add(i);
                }
                // Equal samples are skipped without shifting the window, so a plateau is reported
                // at its first index and judged by the values around the whole run.
                if (data[i] == yl)
                {
                    continue;
                }
                // Comparisons with NaN are false, so a NaN is never a turning point and only moves
                // through the window. A +infinity maximum is a turning point but not a finite
                // maximum.
                if (y0 < yl && data[i] < yl)
                {
                    if (!double.IsPositiveInfinity(yl))
                    {
                        endpoints.Add(y0i);
                    }
                    deletePoints.Add(y0i);
                }
                else if (y0 > yl && data[i] > yl)
                {
                    deletePoints.Add(y0i);
                }

                y0 = yl;
                yl = data[i];
                y0i = i;
            }


            // The start of the last distinct run closes the turning-point list.
            deletePoints.Add(y0i);

        }

        private List<int> removepeaks(Vector<double> data, List<int> ipks, double minPHeight)
        {
            // Strict comparison: with the default negative infinity every finite maximum passes,
            // but a value equal to the limit is dropped.
            Func<int,bool> peakIsUsable = (i) => { return data[i] > minPHeight; };
            List<int> selection = ipks.Where(peakIsUsable).ToList();

            if (ipks.Count > 0 && selection.Count == 0 && WidthReference != enWidthReference.HalfHeight)
            { 
                // Only a console message; the empty selection is returned unchanged.
                Console.WriteLine("No peaks left, changed width reference for NRC");
            }
            return selection;
        }

        /// <summary>
        /// Keeps a peak only if it rises at least Threshold above the higher of its two neighbours,
        /// e.g. 1,5,3 with Threshold 2 passes (5 - 3 = 2).
        /// </summary>
        private List<int> threshold(Vector<double> data, List<int> ipks)
        {
            if (Threshold == 0)
            {
                return ipks;
            }
            List<int> selection = new List<int>();
            foreach (int i in ipks)
            {
                if (i == 0 || i == data.Count - 1)
                {
                    continue;
                }
                double minNeighbor = Math.Max(data[i - 1], data[i + 1]);
                if (data[i] - minNeighbor >= Threshold)
                {
                    selection.Add(i);
                }    
            }


            return selection;
        }

        /// <summary>
        /// Prominence is searched on a copy where +infinity becomes NaN; width and output still
        /// read the original data. ipks must be a subset of imax in the same ascending order, as
        /// findProminenceBases walks both in step.
        /// </summary>
        private List<FoundPeak> calculatePeakPropertiesNonDefaultFilter(Vector<double> data, Vector<double> x, List<int> ipks, List<int> imax, List<int> iinf, List<int> iextrema)
        {
            MathNet.Numerics.LinearAlgebra.Double.DenseVector ddata = MathNet.Numerics.LinearAlgebra.Double.DenseVector.OfVector(data);
            ddata.MapInplace(d => double.IsPositiveInfinity(d) ? double.NaN : d);
            List<PeakCandidate> peaks = ipks.Select(i => new PeakCandidate(i)).ToList();

            peakprominence(ddata, ipks, imax, iextrema, peaks);
            applyProminenceFilter(data, peaks);
            peakwidth(data, x, peaks);

            List<FoundPeak> foundPeaks = createFoundPeaks(data, x, iinf, peaks);
            applyPeakWidthFilter(foundPeaks);
            return foundPeaks;
        }

        /// <summary>
        /// The left pass and the same routine on reversed lists (giving the right side) are each
        /// reversed back into peak order. BaseHeight is the higher of the two minima. Example
        /// [0,3,1,5,2]: peak at 1 has minima 0 and 1, base 1, prominence 2; peak at 3 overtops it,
        /// minima 0 and 2, base 2, prominence 3.
        /// </summary>
        private void peakprominence(Vector<double> ddata, List<int> ipks, List<int> imax, List<int> iextrema, List<PeakCandidate> peaks)
        {
            List<int> leftMinIndices, leftBounds, rightMinIndices, rightBounds;
            // Search the bases on the left side of each peak
            findProminenceBases(ddata, ipks, imax, iextrema, out leftMinIndices, out leftBounds);

            // Search the bases on the right side by walking the indices backwards
            List<int> reversedPeaks = ipks.ToList();
            reversedPeaks.Reverse();
            List<int> reversedMaxima = imax.ToList();
            reversedMaxima.Reverse();
            List<int> reversedExtrema = iextrema.ToList();
            reversedExtrema.Reverse();
            findProminenceBases(ddata, reversedPeaks, reversedMaxima, reversedExtrema, out rightMinIndices, out rightBounds);
            rightMinIndices.Reverse();
            rightBounds.Reverse();

            for (int k = 0; k < peaks.Count; k++)
            {
                peaks[k].LeftBaseIndex = leftBounds[k];
                peaks[k].RightBaseIndex = rightBounds[k];
                peaks[k].BaseHeight = System.Math.Max(ddata[leftMinIndices[k]], ddata[rightMinIndices[k]]);
            }
        }

        /// <summary>
        /// Monotonic stack over maxima in walk order. Each entry holds a maximum's height and the
        /// lowest valley found between it and the previous higher maximum. A new maximum pops every
        /// lower one and absorbs their valleys, so its base is the lowest point before the nearest
        /// higher peak.
        /// </summary>
        private void findProminenceBases(Vector<double> ddata, List<int> ipks, List<int> imax, List<int> iextrema, out List<int> minIndices, out List<int> boundIndices)
        {
            minIndices = Enumerable.Repeat(0, ipks.Count).ToList();
            boundIndices = Enumerable.Repeat(0, ipks.Count).ToList();

            // One entry is pushed per maximum, so imax.Count slots always suffice.
            double[] stackPeakHeights = new double[imax.Count];
            double[] stackMinHeights = new double[imax.Count];
            int[] stackMinIndices = new int[imax.Count];
            int top = -1;
            int extremumPos = 0;
            int maximumPos = 0;
            int peakPos = 0;
            double minHeight = double.NaN;
            int minIndex = 0;

            while (peakPos < ipks.Count)
            {
                // Walk through the extrema up to the next maximum
                while (iextrema[extremumPos] != imax[maximumPos])
                {
                    minIndex = iextrema[extremumPos];
                    minHeight = ddata[minIndex];
                    if (double.IsNaN(minHeight))
                    {
                        // A NaN valley, including a +infinity sample turned to NaN, clears the
                        // stack, so no base search crosses it.
                        top = -1;
                    }
                    else
                    {
                        // Entries whose stored minimum lies above this valley are dropped, so
                        // stored minima do not decrease toward the top.
                        while (top >= 0 && stackMinHeights[top] > minHeight)
                        {
                            top--;
                        }
                    }
                    extremumPos++;
                }

                double peakHeight = ddata[iextrema[extremumPos]];
                // Strictly lower maxima are popped first and boundIndex is taken before
                // equal-height maxima are popped: the bound stops at an equal peak while the
                // minimum search continues past it.
                for (; top >= 0 && stackPeakHeights[top] < peakHeight; top--)
                {
                    if (stackMinHeights[top] < minHeight)
                    {
                        minHeight = stackMinHeights[top];
                        minIndex = stackMinIndices[top];
                    }
                }
                int boundIndex = minIndex;
                for (; top >= 0 && stackPeakHeights[top] <= peakHeight; top--)
                {
                    if (stackMinHeights[top] < minHeight)
                    {
                        minHeight = stackMinHeights[top];
                        minIndex = stackMinIndices[top];
                    }
                }
                top++;
                stackPeakHeights[top] = peakHeight;
                stackMinHeights[top] = minHeight;
                stackMinIndices[top] = minIndex;

                // Only selected peaks are recorded; other maxima still enter the stack because
                // they shape the bases.
                if (iextrema[extremumPos] == ipks[peakPos])
                {
                    minIndices[peakPos] = minIndex;
                    boundIndices[peakPos] = boundIndex;
                    peakPos++;
                }
                extremumPos++;
                maximumPos++;
            }
        }

        private void applyProminenceFilter(Vector<double> data, List<PeakCandidate> peaks)
        {
            // Uses the original data, so a peak whose BaseHeight is NaN is never removed by this
            // comparison.
            peaks.RemoveAll(p => data[p.PeakIndex] - p.BaseHeight < MinPeakProminence);
        }

        /// <summary>
        /// Returns the first index at or below threshold moving left, or leftBound - 1 if every
        /// sample down to leftBound stays above. A NaN also stops the walk.
        /// </summary>
        private int findNext(Vector<double> data, int index, int leftBound, double threshold)
        {
            while (index >= leftBound && data[index] > threshold)
            {
                index = index - 1;
            }
            return index;
        }

        /// <summary>
        /// Mirror of findNext: moves right and returns rightBound + 1 when no sample reaches the
        /// threshold.
        /// </summary>
        private int findPrevious(Vector<double> data, int index, int rightBound, double threshold)
        {
            while (index <= rightBound && data[index] > threshold)
            {
                index = index + 1;
            }
            return index;
        }

        private double interpolatePeak(double x1, double x2, double y1, double y2, double height, double threshold)

        {
            // Linear interpolation to the level midway between height and threshold, e.g. x 0..1,
            // y 1..3, height 4, threshold 0 gives level 2 and 0.5.
            double xResult = x1 + (x2 - x1) * (0.5 * (height + threshold) - y1) / (y2 - y1);

            // A NaN result, such as 0/0 when y1 equals y2, falls back to the midpoint if threshold
            // is infinite, otherwise to x2.
            return double.IsNaN(xResult) ? double.IsInfinity(threshold) ? 0.5 * (x1 + x2) : x2 : xResult;
        }

        private void peakwidth(Vector<double> data, Vector<double> x, List<PeakCandidate> peaks)
        {
            // Zero reference levels serve the half-height case, where the level is half the peak
            // value.
            List<double> hh = peaks.Select(p => 0.0).ToList();
            // Calculate peak width at half height or half prominence
            if (WidthReference == enWidthReference.HalfHeight)
            {
                // Limit the borders by the neighbouring peaks
                for (int n = 0; n < peaks.Count; n++)
                {
                    // Under half height a peak's borders are clipped to its neighbours' bases, so
                    // widths do not overlap into adjacent peaks.
                    if (n == 0)
                    {
                        peaks[n].LeftBoundIndex = peaks[n].LeftBaseIndex;
                    }
                    else
                    {
                        peaks[n].LeftBoundIndex = System.Math.Max(peaks[n].LeftBaseIndex, peaks[n - 1].RightBaseIndex);
                    }

                    if (n == peaks.Count - 1)
                    {
                        peaks[n].RightBoundIndex = peaks[n].RightBaseIndex;
                    }
                    else
                    {
                        peaks[n].RightBoundIndex = System.Math.Min(peaks[n].RightBaseIndex, peaks[n + 1].LeftBaseIndex);
                    }

                    // If clipping pushed a bound past the peak itself, the peak's own base is
                    // restored.
                    if (peaks[n].LeftBoundIndex > peaks[n].PeakIndex)
                    {
                        peaks[n].LeftBoundIndex = peaks[n].LeftBaseIndex;
                    }
                    if (peaks[n].RightBoundIndex < peaks[n].PeakIndex)
                    {
                        peaks[n].RightBoundIndex = peaks[n].RightBaseIndex;
                    }
                }
            }
            else if (peaks.Count > 0)
            {
                // Set up half height relative to the peak base
                hh = peaks.Select(p => p.BaseHeight).ToList();

                foreach (PeakCandidate info in peaks)
                {
                    info.LeftBoundIndex = info.LeftBaseIndex;
                    info.RightBoundIndex = info.RightBaseIndex;
                }
            }

            calculateWidthBorders(data, x, peaks, hh);
        }

        private void calculateWidthBorders(Vector<double> data, Vector<double> x, List<PeakCandidate> peaks, List<double> hh)
        {
            for (int p = 0; p < peaks.Count; p++)
            {
                // Example: height 5 with reference 2 gives a crossing level of 3.5.
                double h = (data[peaks[p].PeakIndex] + hh[p]) / 2; // Find height with correct prominence

                int leftIndex = findNext(data, peaks[p].PeakIndex, peaks[p].LeftBoundIndex, h);
                double leftPos;
                // A crossing within bounds is interpolated between the crossing sample and its
                // neighbour toward the peak; otherwise the border is the bound's x.
                if (leftIndex >= peaks[p].LeftBoundIndex)
                {
                    leftPos = interpolatePeak(x[leftIndex], x[leftIndex + 1], data[leftIndex], data[leftIndex + 1], data[peaks[p].PeakIndex], hh[p]);
                }
                else
                {
                    leftPos = x[peaks[p].LeftBoundIndex];
                }

                int rightIndex = findPrevious(data, peaks[p].PeakIndex, peaks[p].RightBoundIndex, h);
                double rightPos;
                if (rightIndex > peaks[p].RightBoundIndex)
                {
                    rightPos = x[peaks[p].RightBoundIndex];
                }
                else
                {
                    rightPos = interpolatePeak(x[rightIndex], x[rightIndex - 1], data[rightIndex], data[rightIndex - 1], data[peaks[p].PeakIndex], hh[p]);
                }

                peaks[p].LeftWidthPosition = leftPos;
                peaks[p].RightWidthPosition = rightPos;
            }
        }

        private List<FoundPeak> createFoundPeaks(Vector<double> data, Vector<double> x, List<int> iinf, List<PeakCandidate> candidates)
        {
            List<FoundPeak> peaks = new List<FoundPeak>();
            // Finite and infinite peaks are merged into one ascending list so both share a single
            // output order.
            List<int> indices = candidates.Select(c => c.PeakIndex).Concat(iinf).OrderBy(i => i).ToList();

            foreach (int i in indices)
            {
                // The cast truncates x to a whole TimeStamp, so fractional positions lose their
                // fraction.
                peaks.Add(new FoundPeak((long)x[i], data[i], Tick));
            }

            for (int k = 0; k < indices.Count; k++)
            {
                FoundPeak peak = peaks[k];
                if (iinf.Contains(indices[k]))
                {
                    // Infinite peaks get borders halfway to their neighbours, clamped at the
                    // signal ends; with the default axis an interior one is Tick wide.
                    int left = System.Math.Max(indices[k] - 1, 0);
                    int right = System.Math.Min(indices[k] + 1, x.Count - 1);
                    peak.IsFinite = false;
                    peak.Base = 0;
                    peak.LeftProminenceX = 0.5 * (x[indices[k]] + x[left]);
                    peak.RightProminenceX = 0.5 * (x[indices[k]] + x[right]);
                    peak.LeftProminenceY = data[left];
                    peak.RightProminenceY = data[right];
                    peak.LeftWidthBorderX = peak.LeftProminenceX;
                    peak.RightWidthBorderX = peak.RightProminenceX;
                }
                else
                {
                    peak.IsFinite = true;
                    // Prominence points come from the bound indices, which under half prominence
                    // equal the bases.
                    PeakCandidate candidate = candidates.Find(c => c.PeakIndex == indices[k]);
                    peak.Base = candidate.BaseHeight;
                    peak.LeftProminenceX = x[candidate.LeftBoundIndex];
                    peak.RightProminenceX = x[candidate.RightBoundIndex];
                    peak.LeftProminenceY = data[candidate.LeftBoundIndex];
                    peak.RightProminenceY = data[candidate.RightBoundIndex];
                    peak.LeftWidthBorderX = candidate.LeftWidthPosition;
                    peak.RightWidthBorderX = candidate.RightWidthPosition;
                }
            }

            return peaks;
        }

        /// <summary>
        /// Light path: no candidates are built, so the geometry fields of each FoundPeak keep their
        /// default values.
        /// </summary>
        private List<FoundPeak> calulatePeakPropertiesDefaultFilter(Vector<double> data, Vector<double> x, List<int> ipks, List<int> infinitePeaks)
        {
            List<FoundPeak> peaks = new List<FoundPeak>();

            foreach (int i in ipks.Concat(infinitePeaks).OrderBy(j => j).ToList())
            {
                peaks.Add(new FoundPeak((long)x[i], data[i], Tick));
            }

            return peaks;
        }

        private void applyPeakWidthFilter(List<FoundPeak> peaks)
        {
            int preSize = peaks.Count;
            // Returns early when there are no peaks or both width limits are at their disabled
            // defaults.
            if (preSize == 0 || (MinPeakWidth == 0 &&
                double.IsPositiveInfinity(MaxPeakWidth)))
            {
                return;
            }

            // Widths exactly at a limit are kept. Infinite peaks are tested too, using their
            // neighbour-based borders.
            peaks.RemoveAll(x => x.RightWidthBorderX - x.LeftWidthBorderX > MaxPeakWidth ||
                x.RightWidthBorderX - x.LeftWidthBorderX < MinPeakWidth); // Then filter peaks based on width property
        }

        /// <summary>
        /// Greedy pruning from the tallest down: each peak not yet removed marks every peak within
        /// MinPeakDistance, then unmarks itself. Example: amplitudes 5 at t=10, 4 at t=12, 3 at
        /// t=20 with distance 3 keep t=10 and t=20.
        /// </summary>
        private List<FoundPeak> removeSamePeaks(List<FoundPeak> peaks)
        {
            if (MinPeakDistance == 0 || peaks.Count == 0)
            {
                return peaks.OrderByDescending(p => p.Amplitude).ToList();
            }

            peaks = peaks.OrderByDescending(p => p.Amplitude).ToList();
            List<bool> idelete = Enumerable.Repeat(false, peaks.Count).ToList(); // Initialize logical index for deletion
            for (int i = 0; i < peaks.Count; i++)
            { // Loop through all peaks
                // A peak already marked by a taller one is skipped and casts no window of its own.
                if (idelete[i]) continue;
                for (int k = 0; k < idelete.Count; k++)
                {
                    // If true, index this peak for deletion
                    idelete[k] = idelete[k] ||
                        peaks[k].TimeStamp >= peaks[i].TimeStamp - MinPeakDistance && peaks[k].TimeStamp <= peaks[i].TimeStamp + MinPeakDistance;
                }
                // assure inclusion of each peak
                idelete[i] = false;
            }
            // Delete found peaks that is too close
            for (int i = idelete.Count - 1; i >= 0; i--)
            {
                // Removing from the end keeps the remaining indices aligned with idelete.
                if (idelete[i])
                {
                    peaks.RemoveAt(i);
                }
            }
            return peaks;
        }

        /// <summary>
        /// Working record for one finite peak through the prominence and width steps; indices refer
        /// to data.
        /// </summary>
        private class PeakCandidate
        {
            public PeakCandidate(int index)
            {
                PeakIndex = index;
            }
            public int PeakIndex { get; set; }
            public int LeftBaseIndex { get; set; }
            public int RightBaseIndex { get; set; }
            public double BaseHeight { get; set; }
            public int LeftBoundIndex { get; set; }
            public int RightBoundIndex { get; set; }
            public double LeftWidthPosition { get; set; }
            public double RightWidthPosition { get; set; }
        }

        /// <summary>
        /// Peak plus prominence and width geometry, which is filled only on the full property path.
        /// </summary>
        public class FoundPeak : Peak
        {
            private readonly long Tick;

            public FoundPeak(long timeStamp, double amplitude, long tick) : base(timeStamp, amplitude)
            {
                Tick = tick;
            }

            public double LeftProminenceX { get; set; }
            public double RightProminenceX { get; set; }
            public double LeftProminenceY { get; set; }
            public double RightProminenceY { get; set; }
            public double LeftWidthBorderX { get; set; }
            public double RightWidthBorderX { get; set; }
            public double Base { get; set; }
            public bool IsFinite { get; set; }
            /// <summary>
            /// With the default axis this recovers the sample index, e.g. TimeStamp 30 with Tick 10
            /// gives 3.
            /// </summary>
            public int Index => (int)(TimeStamp / Tick);
        }
    }
}
