/*
 * Holds one finished average result: a segment number, a From/To range, a last flag, per-element
 * mean and standard deviation arrays, and a sample count. Every value is set only through the two
 * constructors, so an instance does not change after it is built.
 */
namespace Branelor.DataStream
{
    public class DataAverage<T> where T : struct
    {
        private int r;
        private long t;
        private long u;
        private bool v;
        private T[] w;
        private T[] z;
        private int samples;

        public int SegmentID
        {
            get => r;

            private set => r = value;
        }

        public long From
        {
            get => t;

            private set => t = value;
        }

        public long To
        {
            get => u;

            private set => u = value;
        }

        public bool Last
        {
            get => v;

            private set => v = value;
        }

        public T[] Mean
        {
            get => w;

            private set => w = value;
        }

        public T[] StdDev
        {
            get => z;

            private set => z = value;
        }

        public int Samples
        {
            get => samples;

            private set => samples = value;
        }

        /// <summary>
        /// Marks an unset result with -1 for the segment, range and sample count and null for both
        /// arrays; Last keeps its default of false.
        /// </summary>
        public DataAverage()
        {
            SegmentID = -1;
            From = -1;
            To = -1;
            Mean = null;
            StdDev = null;
            Samples = -1;
        }
        public DataAverage(int segmentID, long from, long to, bool last, T[] mean, T[] stddev, int samples)
        {
            SegmentID = segmentID;
            From = from;
            To = to;
            Last = last;
            // The arrays are stored as passed, not copied, so later changes the caller makes to
            // them show through Mean and StdDev.
            Mean = mean;
            StdDev = stddev;
            Samples = samples;
        }
    }
}
