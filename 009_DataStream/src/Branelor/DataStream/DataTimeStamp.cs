using System.Linq;

namespace Branelor.DataStream
{
    public class TimeStamp
    {
        private readonly long ap;
        private readonly int aq;

        public TimeStamp(long timestamp, int tag)
        {
            ap = timestamp;
            aq = tag;
        }

        public long Timestamp => ap;

        public int Tag => aq;
    }

    public class DataTimeStamp
    {
        private readonly int ar;
        private readonly long at;
        private readonly long au;
        private bool av;
        private readonly TimeStamp[] aw;

        public DataTimeStamp(int timeStampID, long from, long to, bool last, TimeStamp[] timeStamps)
        {
            ar = timeStampID;
            at = from;
            au = to;
            Last = last;
            aw = timeStamps;
        }

        public DataTimeStamp(int timeStampID, long from, long to, bool last, long[] timeStamps)
        {
            ar = timeStampID;
            at = from;
            au = to;
            Last = last;
            aw = timeStamps.Select(g => new TimeStamp(g, -1)).ToArray();
        }

        public int TimeStampID => ar;

        public long From => at;

        public long To => au;

        public bool Last
        {
            get => av;

            private set => av = value;
        }

        public TimeStamp[] TimeStamps => aw;

        public long[] GetTimeStampsForAllTags()
        {
            return TimeStamps.Select(g => g.Timestamp).ToArray();
        }

        public void SetLast()
        {
            Last = true;
        }
    }
}
