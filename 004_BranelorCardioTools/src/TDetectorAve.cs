using System;
using System.Collections.Generic;

namespace Branelor.CardioTools
{
    #region TDetectorAve
    /// <summary>
    /// The class TDetectorAve searches a search interval for certain peaks. First a peak enclosure is defined according to the gradient of the signal. 
    /// Then the maximum signal value within the previously defined peak enclosure is chosen as final peak of interest.
    /// </summary>
    public class TDetectorAve : CardioTool
    {
        public TDetectorAve()
        {
            ChID = -1;
        }

        //clock of the sampling
        private long tick;
        /// <summary>
        /// The clock identifier of the sampling clock.
        /// </summary>
        public long Tick
        {
            get { return tick; }
            set { lock (syncRoot) { tick = value; } }
        }

        private long conversionFactor;
        /// <summary>
        /// Factor by which all values in the search interval are multiplied. e.g. if values are converted from Volts to millivoltage Conversion Factor is 1000.
        /// </summary>
        public long ConversionFactor
        {
            get { return conversionFactor; }
            set { lock (syncRoot) { conversionFactor = value; } }
        }

        private long searchIntervalStartOffset;
        /// <summary>
        /// The interval start offset value relative in reference to the timestamp value of the marker or stimulus.
        /// </summary>
        public long SearchIntervalStartOffset
        {
            get { return searchIntervalStartOffset; }
            private set { searchIntervalStartOffset = value; }
        }

        private long searchIntervalStopOffset;
        /// <summary>
        /// The interval stop offset value relative in reference to the timestamp value of the marker or stimulus.
        /// </summary>
        public long SearchIntervalStopOffset
        {
            get { return searchIntervalStopOffset; }
            private set { searchIntervalStopOffset = value; }
        }

        private int firstDiffNeighbours = 1;
        /// <summary>
        /// Scan value width at which to calculate the first derivative. E.g. if set to 1 the first derivative will be calculated using the previous as well as the following scan value.
        /// </summary>
        public int FirstDiffNeighbours
        {
            get { return firstDiffNeighbours; }
            set { lock (syncRoot) { firstDiffNeighbours = value; } }
        }

        private double peakFactor = 1.0;
        /// <summary>
        /// The Peak detection factor includes all peaks where its amplitudes were within the peak factor times standard deviation to the mean peak amplitude value of the search interval. (PeakFactor multiplied by 1000).
        /// </summary>
        public int PeakFactor
        {
            get { return Convert.ToInt32(peakFactor * 1000); }
            set { lock (syncRoot) { peakFactor = value / 1000.0; } }
        }

        private long interPeakNoiseTime;
        /// <summary>
        /// Specifies the time duration in microseconds for which peaks are thought to be part of the same detection. This value should be greated than duration of the peak itself.
        /// </summary>
        public long InterPeakNoiseTime
        {
            get { return interPeakNoiseTime; }
            set { lock (syncRoot) { interPeakNoiseTime = value; } }
        }

        private long minPeakDuration;
        /// <summary>
        /// Peaks shorter than this duration will be ignored.
        /// </summary>
        public long MinPeakDuration
        {
            get { return minPeakDuration; }
            set { lock (syncRoot) { minPeakDuration = value; } }
        }

        private enTDetectionTarget detectionMode;
        /// <summary>
        /// Which detections to search for: <see cref="enTDetectionTarget"/> Global Extremum, Global Maximum, Global Minimum, Latest Maximum, Latest Minimum or Latest Detection.
        /// </summary>
        public enTDetectionTarget TDetectionMode
        {
            get { return detectionMode; }
            set { lock (syncRoot) { detectionMode = value; } }
        }

        #region Evt TComponentSearchInterval
        private TComponentSearchIntervalEventHandler searchIntervalHandler;

        /// <summary>
        /// Delegate for the TComponentSearchInterval event.
        /// </summary>
        public delegate void TComponentSearchIntervalEventHandler(object sender, TComponentSearchIntervalEventArgs e);

        /// <summary>
        /// Event Arguments for the event TComponentSearchInterval
        /// </summary>
        public class TComponentSearchIntervalEventArgs : System.EventArgs
        {
            private int chID;
            /// <summary>
            /// Channel ID for which the fulfilled TComponent in the data stream was found.
            /// </summary>
            public int ChID
            {
                get { return chID; }
                private set { chID = value; }
            }

            private long[] searchInterval;
            /// <summary>
            /// The search interval array
            /// </summary>
            public long[] SearchInterval
            {
                get { return searchInterval; }
                private set { searchInterval = value; }
            }

            private long searchIntervalTimeStamp;
            /// <summary>
            /// The timestamp of the search interval (with SearchIntervalStartOffset as the offset)
            /// </summary>
            public long SearchIntervalTimeStamp
            {
                get { return searchIntervalTimeStamp; }
                private set { searchIntervalTimeStamp = value; }
            }

            private double[] firstDerivative;
            /// <summary>
            /// The single sided first derivative for the search interval
            /// </summary>
            public double[] FirstDerivative
            {
                get { return firstDerivative; }
                private set { firstDerivative = value; }
            }

            private long firstDerivativeTimeStamp;
            /// <summary>
            /// The first derivate timestamp
            /// </summary>
            public long FirstDerivativeTimeStamp
            {
                get { return firstDerivativeTimeStamp; }
                private set { firstDerivativeTimeStamp = value; }
            }

            /// <summary>
            /// Constructor.
            /// </summary>
            /// <param name="chID">Channel ID of the fulfilled TComponent in the data stream.</param>
            /// <param name="searchInterval">The search interval array</param>
            /// <param name="searchIntervalTimeStamp">The search interval timestamp</param>
            /// <param name="firstDerivative">The first derivative of the signal</param>
            /// <param name="firstDerivativeTimeStamp">The first derivative timestamp</param>
            public TComponentSearchIntervalEventArgs(int chID, long[] searchInterval, long searchIntervalTimeStamp, double[] firstDerivative, long firstDerivativeTimeStamp)
            {
                this.ChID = chID;
                this.SearchInterval = searchInterval;
                this.SearchIntervalTimeStamp = searchIntervalTimeStamp;
                this.FirstDerivative = firstDerivative;
                this.FirstDerivativeTimeStamp = firstDerivativeTimeStamp;
            }
        }

        /// <summary>
        /// The TComponentSearchInterval event is issued if a relevant search interval was found. The given channel id is the value given in the call of the detect method.
        /// </summary>
        public event TComponentSearchIntervalEventHandler EvtTComponentSearchInterval
        {
            add
            {
                TComponentSearchIntervalEventHandler newHandler;
                TComponentSearchIntervalEventHandler oldHandler;
                do
                {
                    oldHandler = searchIntervalHandler;
                    newHandler = (TComponentSearchIntervalEventHandler)System.Delegate.Combine(oldHandler, value);
                } while (System.Threading.Interlocked.CompareExchange(ref this.searchIntervalHandler, newHandler, oldHandler) != oldHandler);
            }
            remove
            {
                TComponentSearchIntervalEventHandler newHandler;
                TComponentSearchIntervalEventHandler oldHandler;
                do
                {
                    oldHandler = searchIntervalHandler;
                    newHandler = (TComponentSearchIntervalEventHandler)System.Delegate.Remove(oldHandler, value);
                } while (System.Threading.Interlocked.CompareExchange(ref this.searchIntervalHandler, newHandler, oldHandler) != oldHandler);
            }
        }

        #endregion

        #region Evt TDetections
        private TDetectionsEventHandler detectionsHandler;

        /// <summary>
        /// Delegate for the TDetections event.
        /// </summary>
        public delegate void TDetectionsEventHandler(object sender, TDetectionsEventArgs e);

        /// <summary>
        /// Event Arguments for the event TDetections.
        /// </summary>
        public class TDetectionsEventArgs : System.EventArgs
        {
            private int chID;
            /// <summary>
            /// Channel ID for which the fulfilled TComponent in the data stream was found.
            /// </summary>
            public int ChID
            {
                get { return chID; }
                private set { chID = value; }
            }

            private TDetection[] tDetections;
            /// <summary>
            /// All TDetections found
            /// </summary>
            public TDetection[] TDetections
            {
                get { return tDetections; }
                private set { tDetections = value; }
            }

            /// <summary>
            /// Constructor.
            /// </summary>
            /// <param name="chID">Channel ID of the fulfilled TComponent in the data stream.</param>
            /// <param name="tDetections">All TDetections found.</param>
            public TDetectionsEventArgs(int chID, TDetection[] tDetections)
            {
                this.ChID = chID;
                this.TDetections = tDetections;
            }
        }

        /// <summary>
        /// The TDetections event is issued for all channels in the search interval
        /// </summary>
        public event TDetectionsEventHandler EvtTDetections
        {
            add
            {
                TDetectionsEventHandler newHandler;
                TDetectionsEventHandler oldHandler;
                do
                {
                    oldHandler = detectionsHandler;
                    newHandler = (TDetectionsEventHandler)System.Delegate.Combine(oldHandler, value);
                } while (System.Threading.Interlocked.CompareExchange(ref this.detectionsHandler, newHandler, oldHandler) != oldHandler);
            }
            remove
            {
                TDetectionsEventHandler newHandler;
                TDetectionsEventHandler oldHandler;
                do
                {
                    oldHandler = detectionsHandler;
                    newHandler = (TDetectionsEventHandler)System.Delegate.Remove(oldHandler, value);
                } while (System.Threading.Interlocked.CompareExchange(ref this.detectionsHandler, newHandler, oldHandler) != oldHandler);
            }
        }

        #endregion

        #region Evt TDetection
        private TDetectionEventHandler detectionHandler;

        /// <summary>
        /// Delegate for the TDetection event.
        /// </summary>
        public delegate void TDetectionEventHandler(object sender, TDetectionEventArgs e);

        /// <summary>
        /// Event Arguments for the event TDetection.
        /// </summary>
        public class TDetectionEventArgs : System.EventArgs
        {
            private int chID;
            /// <summary>
            /// Channel ID for which the fulfilled TComponent in the data stream was found.
            /// </summary>
            public int ChID
            {
                get { return chID; }
                private set { chID = value; }
            }

            private TDetection tDetection;
            /// <summary>
            /// TDetection.
            /// </summary>
            public TDetection TDetection
            {
                get { return tDetection; }
                private set { tDetection = value; }
            }

            /// <summary>
            /// Constructor.
            /// </summary>
            /// <param name="chID">Channel ID of the fulfilled TComponent in the data stream.</param>
            /// <param name="tDetection">The selected TDetection.</param>
            public TDetectionEventArgs(int chID, TDetection tDetection)
            {
                this.ChID = chID;
                this.TDetection = tDetection;
            }
        }

        /// <summary>
        /// The TDetection event is issued if a TDetection was found. This depends on the enTDetectionTarget mode. The given channel id is the value given in the call of the detect method.
        /// </summary>
        public event TDetectionEventHandler EvtTDetection
        {
            add
            {
                TDetectionEventHandler newHandler;
                TDetectionEventHandler oldHandler;
                do
                {
                    oldHandler = detectionHandler;
                    newHandler = (TDetectionEventHandler)System.Delegate.Combine(oldHandler, value);
                } while (System.Threading.Interlocked.CompareExchange(ref this.detectionHandler, newHandler, oldHandler) != oldHandler);
            }
            remove
            {
                TDetectionEventHandler newHandler;
                TDetectionEventHandler oldHandler;
                do
                {
                    oldHandler = detectionHandler;
                    newHandler = (TDetectionEventHandler)System.Delegate.Remove(oldHandler, value);
                } while (System.Threading.Interlocked.CompareExchange(ref this.detectionHandler, newHandler, oldHandler) != oldHandler);
            }
        }

        #endregion
        /// <summary>
        /// Resets the TDetectorAve
        /// </summary>
        public override void Reset()
        {
        }
        /// <summary>
        /// Sets the search interval offset relative to timestamp of T-detection interval.
        /// </summary>
        /// <param name="startOffset">Start of the search interval in microseconds.</param>
        /// <param name="stopOffset">End of the search interval in microseconds.</param>
        public void SetSearchInterval(long startOffset, long stopOffset)
        {
            lock (syncRoot)
            {
                SearchIntervalStartOffset = startOffset;
                SearchIntervalStopOffset = stopOffset;
            }
        }

        private long[] searchInterval;
        private long searchIntervalTimeStamp;
        private double[] firstDerivative;
        private long firstDerivativeTimeStamp;
        private TimedSample[] peaks;

        /// <summary>
        /// Detect T-components or peaks within the search interval.
        /// </summary>
        /// <param name="hbInterval">The sample values of the heartbeat interval.</param>
        /// <param name="preHBInterval">Time offset added to the search interval offsets.</param>
        public void Detect(long[] hbInterval, long preHBInterval)
        {
            lock (syncRoot)
            {
                //Calculate search interval
                long startIndex = (preHBInterval + SearchIntervalStartOffset) / Tick;
                long stopIndex = (preHBInterval + SearchIntervalStopOffset) / Tick;
                searchInterval = new long[stopIndex - startIndex];
                long index;
                for (index = startIndex; index < stopIndex; index++) { this.searchInterval[index - startIndex] = hbInterval[index]; }
                searchIntervalTimeStamp = SearchIntervalStartOffset;
                //search interval calculated

                if (searchInterval.Length < Math.Max(2, 2 * FirstDiffNeighbours + 1)) { return; } //Search interval too short

                firstDerivative = CalculateFirstDerivative(searchInterval, FirstDiffNeighbours, Tick, ConversionFactor); //first derivative
                firstDerivativeTimeStamp = searchIntervalTimeStamp + FirstDiffNeighbours * Tick;

                //Fire derivative to listeners
                if (searchIntervalHandler != null) { searchIntervalHandler.Invoke(this, new TComponentSearchIntervalEventArgs(ChID, searchInterval, searchIntervalTimeStamp, firstDerivative, firstDerivativeTimeStamp)); }

                peaks = FindPeaks(firstDerivative, firstDerivativeTimeStamp, tick, peakFactor, minPeakDuration); //search for peaks

                TDetection[] detections = ConvertPeaksToDetections(searchInterval, searchIntervalTimeStamp, peaks, tick, interPeakNoiseTime); //collapse peaks to TDetections

                if (detectionsHandler != null) { detectionsHandler.Invoke(this, new TDetectionsEventArgs(ChID, detections)); }

                if (detectionHandler != null)
                {
                    TDetection selected = new TDetection();
                    selected.Amplitude = 0;
                    selected.TimeStamp = -1;
                    switch (detectionMode)
                    {
                        case enTDetectionTarget.GlobalExtremum:
                            foreach (TDetection detection in detections) { if (Math.Abs(detection.Amplitude) > Math.Abs(selected.Amplitude)) { selected = detection; } }
                            break;
                        case enTDetectionTarget.GlobalMax:
                            foreach (TDetection detection in detections) { if (detection.Amplitude > selected.Amplitude && detection.Type == enTDetectionType.Maximum) { selected = detection; } }
                            break;
                        case enTDetectionTarget.GlobalMin:
                            foreach (TDetection detection in detections) { if (detection.Amplitude < selected.Amplitude && detection.Type == enTDetectionType.Minimum) { selected = detection; } }
                            break;
                        case enTDetectionTarget.LatestMax:
                            foreach (TDetection detection in detections) { if (detection.TimeStamp > selected.TimeStamp && detection.Type == enTDetectionType.Maximum) { selected = detection; } }
                            break;
                        case enTDetectionTarget.LatestMin:
                            foreach (TDetection detection in detections) { if (detection.TimeStamp > selected.TimeStamp && detection.Type == enTDetectionType.Minimum) { selected = detection; } }
                            break;
                        case enTDetectionTarget.LatestDetection:
                            foreach (TDetection detection in detections) { if (detection.TimeStamp > selected.TimeStamp) { selected = detection; } }
                            break;
                        default:
                            break;
                    }

                    detectionHandler.Invoke(this, new TDetectionEventArgs(ChID, selected));
                }
            }
        }

        private TimedSample[] FindPeaks(double[] derivative, long timeStamp, long tickLength, double factor, double minDuration)
        {
            Dictionary<long, double> sums = new Dictionary<long, double>();
            Dictionary<long, long> durations = new Dictionary<long, long>();
            Dictionary<long, double> extremes = new Dictionary<long, double>();
            Dictionary<long, long> extremeTimeStamps = new Dictionary<long, long>();
            bool negative = derivative[0] < 0;
            long segmentStart = timeStamp;

            sums.Add(timeStamp, 0);
            durations.Add(timeStamp, 0);
            extremes.Add(timeStamp, 0);
            extremeTimeStamps.Add(timeStamp, 0);
            for (int i = 0; i < derivative.Length; i++)
            {
                if (negative && (derivative[i] >= 0))
                {
                    negative = false;
                    segmentStart = timeStamp + i * tickLength;

                    sums.Add(segmentStart, 0);
                    durations.Add(segmentStart, 0);
                    extremes.Add(segmentStart, 0);
                    extremeTimeStamps.Add(segmentStart, segmentStart);
                }

                if (!negative && (derivative[i] < 0))
                {
                    negative = true;
                    segmentStart = timeStamp + i * tickLength;
                    sums.Add(segmentStart, 0);
                    durations.Add(segmentStart, 0);
                    extremes.Add(segmentStart, 0);
                    extremeTimeStamps.Add(segmentStart, segmentStart);
                }

                sums[segmentStart] += derivative[i];
                durations[segmentStart] += tickLength;

                if (((negative) && (derivative[i] < extremes[segmentStart])) || ((!negative) && (derivative[i] > extremes[segmentStart])))
                {
                    extremes[segmentStart] = derivative[i];
                    extremeTimeStamps[segmentStart] = timeStamp + i * tickLength;
                }
            }

            double total = 0; double squareTotal = 0;
            foreach (double sum in sums.Values)
            {
                total = total + sum;
                squareTotal = squareTotal + Math.Pow(sum, 2);
            }

            int count = sums.Count;
            double mean = total / count;
            double deviation = Math.Sqrt((squareTotal - count * Math.Pow(mean, 2)) / (count - 1));
            List<TimedSample> result = new List<TimedSample>();

            foreach (KeyValuePair<long, double> pair in sums)
            {
                if ((Math.Abs(pair.Value) > (mean + factor * deviation)) & (durations[pair.Key] >= minDuration))
                {
                    TimedSample peak = new TimedSample();
                    peak.TimeStamp = pair.Key;
                    peak.Weight = pair.Value;
                    peak.Amplitude = durations[pair.Key];
                    peak.Ratio = extremes[pair.Key];
                    peak.Duration = extremeTimeStamps[pair.Key];
                    result.Add(peak);
                }
            }

            return result.ToArray();
        }
        /// <summary>
        /// Converts peaks to TDetections
        /// </summary>
        /// <param name="samples">The search interval values.</param>
        /// <param name="timeStamp">The timestamp of the search interval.</param>
        /// <param name="peaks">The peaks found in the first derivative.</param>
        /// <param name="tickLength">The sampling clock.</param>
        /// <param name="noiseTime">The time within which consecutive peaks belong to the same detection.</param>
        /// <returns>The sorted TDetections.</returns>
        private TDetection[] ConvertPeaksToDetections(long[] samples, long timeStamp, TimedSample[] peaks, long tickLength, long noiseTime)
        {
            List<TDetection> detections = new List<TDetection>();
            List<long> detectionTimeStamps = new List<long>();
            int index = 0;
            while (index < peaks.Length - 1)
            {
                TimedSample first = peaks[index];
                TimedSample second = peaks[index + 1];
                if ((first.TimeStamp + first.Amplitude + noiseTime) < second.TimeStamp) { index++; continue; }
                if (first.Weight > 0 && second.Weight < 0)
                {
                    long center = second.TimeStamp - (first.TimeStamp + first.Amplitude);
                    center = center / tickLength;
                    center = (long)Math.Round((center / 2.0), System.MidpointRounding.AwayFromZero);
                    center = center * tickLength;
                    center = center + (first.TimeStamp + first.Amplitude);

                    TDetection t = new TDetection();
                    t.TimeStamp = center;
                    t.Amplitude = samples[(center - timeStamp) / tickLength];
                    t.Type = enTDetectionType.Maximum;
                    detections.Add(t);
                    detectionTimeStamps.Add(center);
                }
                else if (first.Weight < 0 && second.Weight > 0)
                {
                    long center = second.TimeStamp - (first.TimeStamp + first.Amplitude);
                    center = center / tickLength;
                    center = (long)Math.Round((center / 2.0), System.MidpointRounding.AwayFromZero);
                    center = center * tickLength;
                    center = center + (first.TimeStamp + first.Amplitude);

                    TDetection t = new TDetection();
                    t.TimeStamp = center;
                    t.Amplitude = samples[(center - timeStamp) / tickLength];
                    t.Type = enTDetectionType.Minimum;
                    detections.Add(t);
                    detectionTimeStamps.Add(center);
                }
                index++;
            }
            detections.Sort();
            return detections.ToArray();
        }
        private double[] CalculateFirstDerivative(long[] values, int neighbours, long tickLength, long factor)
        {
            if (neighbours == 0)
            {
                double[] slopes = new double[values.Length - 1];
                for (int i = 0; i < values.Length - 1; ++i)
                {
                    double[] pointValues = new double[] { values[i] * factor, values[i + 1] * factor };
                    long[] pointTimes = new long[] { i * tickLength, (i + 1) * tickLength };
                    slopes[i] = CalculateSlope(pointTimes, pointValues);
                }
                return slopes;
            }
            double[] result = new double[values.Length - 2 * neighbours];
            for (int i = neighbours; i < values.Length - neighbours; ++i)
            {
                double[] windowValues = new double[(2 * neighbours) + 1];
                long[] windowTimes = new long[(2 * neighbours) + 1];
                for (int j = 0; j <= 2 * neighbours; ++j)
                {
                    windowValues[j] = values[i + j - neighbours] * factor;
                    windowTimes[j] = (i + j + neighbours) * tickLength;
                }
                result[i - neighbours] = CalculateSlope(windowTimes, windowValues);
            }
            return result;
        }

        private double CalculateSlope(long[] x, double[] y)
        {
            double sumX = 0;
            double sumY = 0;
            for (int i = 0; (i) < (y.Length); i++) { sumX += x[i]; sumY += y[i]; }
            int count = y.Length;
            double meanX = sumX / count;
            double deltaX = 0;
            double sumSquares = 0;
            double sumProducts = 0;
            for (int i = 0; (i) < (y.Length); i++)
            {
                deltaX = x[i] - meanX;
                sumSquares = sumSquares + deltaX * deltaX;
                sumProducts = sumProducts + deltaX * y[i];
            }
            return (sumProducts / sumSquares);
        }

        private object syncRoot = new object();
    }

    #endregion // TDetectorAve
}
