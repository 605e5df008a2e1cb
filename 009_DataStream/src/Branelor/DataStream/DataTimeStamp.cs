/*
 * Describes a run of time stamps between From and To, where each TimeStamp pairs a long value with
 * an int tag. A DataTimeStamp keeps its stamps in the given order under an ID and a last flag that
 * SetLast can set but nothing clears, and GetTimeStampsForAllTags returns the values alone without
 * their tags.
 */
using System.Linq;

namespace Branelor.DataStream
{
    public class TimeStamp
    {
        private readonly long timestamp;
        private readonly int tag;

        public TimeStamp(long timestamp, int tag)
        {
            this.timestamp = timestamp;
            this.tag = tag;
        }

        public long Timestamp => timestamp;

        public int Tag => tag;
    }

    public class DataTimeStamp
    {
        private readonly int timeStampID;
        private readonly long from;
        private readonly long to;
        private bool last;
        private readonly TimeStamp[] timeStamps;

        /// <summary>
        /// The stamp array is stored by reference, so changes the caller makes to it show through
        /// TimeStamps.
        /// </summary>
        public DataTimeStamp(int timeStampID, long from, long to, bool last, TimeStamp[] timeStamps)
        {
            this.timeStampID = timeStampID;
            this.from = from;
            this.to = to;
            Last = last;
            this.timeStamps = timeStamps;
        }

        public DataTimeStamp(int timeStampID, long from, long to, bool last, long[] timeStamps)
        {
            this.timeStampID = timeStampID;
            this.from = from;
            this.to = to;
            Last = last;
            // Raw values become TimeStamp entries tagged -1, the same default tag DataSegment
            // uses.
            this.timeStamps = timeStamps.Select(g => new TimeStamp(g, -1)).ToArray();
        }

        public int TimeStampID => timeStampID;

        public long From => from;

        public long To => to;

        public bool Last
        {
            get => last;

            private set => last = value;
        }

        public TimeStamp[] TimeStamps => timeStamps;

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
