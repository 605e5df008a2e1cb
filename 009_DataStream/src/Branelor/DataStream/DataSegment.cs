using System.Collections.Generic;

namespace Branelor.DataStream
{
    public class DataSegment<T> where T : struct
    {
        private readonly int ak;
        private readonly long al;
        private bool am;
        private readonly Dictionary<int, T[]> an;
        private readonly int ao;

        public DataSegment(int segmentID, long timeStamp, bool last, Dictionary<int, T[]> segments, int tag = -1)
        {
            ak = segmentID;
            al = timeStamp;
            Last = last;
            an = segments;
            ao = tag;
        }

        public void SetLast()
        {
            Last = true;
        }

        public int SegmentID => ak;

        public long TimeStamp => al;

        public bool Last
        {
            get => am;

            private set => am = value;
        }

        public Dictionary<int, T[]> Segments => an;

        public int Tag => ao;
    }
}
