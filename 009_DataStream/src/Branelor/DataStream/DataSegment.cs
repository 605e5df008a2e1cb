/*
 * Groups one segment's arrays, keyed by int, with its segment ID, time stamp, an optional tag that
 * is -1 when omitted and a last flag. Everything except Last is fixed at construction; SetLast can
 * only turn the flag on, and the dictionary is held by reference, not copied.
 */
using System.Collections.Generic;

namespace Branelor.DataStream
{
    public class DataSegment<T> where T : struct
    {
        private readonly int segmentID;
        private readonly long timeStamp;
        private bool last;
        private readonly Dictionary<int, T[]> segments;
        private readonly int tag;

        public DataSegment(int segmentID, long timeStamp, bool last, Dictionary<int, T[]> segments, int tag = -1)
        {
            this.segmentID = segmentID;
            this.timeStamp = timeStamp;
            Last = last;
            this.segments = segments;
            this.tag = tag;
        }

        public void SetLast()
        {
            Last = true;
        }

        public int SegmentID => segmentID;

        public long TimeStamp => timeStamp;

        public bool Last
        {
            get => last;

            private set => last = value;
        }

        public Dictionary<int, T[]> Segments => segments;

        public int Tag => tag;
    }
}
