/*
 * Identifies a trace by well ID and recording ID, ordered first by well and then by recording, so
 * sorted tables list traces well by well.
 */
namespace CardioPlots.IOPlot
{
    using System;

    public class TraceKey : IComparable<TraceKey>
    {
        private int mRecordingID;
        private int mWellID;

        public TraceKey()
        {
            this.WellID = -1;
            this.RecordingID = -1;
        }

        public TraceKey(int wellID, int recordingID)
        {
            this.WellID = wellID;
            this.RecordingID = recordingID;
        }

        /// <summary>
        /// The loop body always returns, so it runs at most once. Example: (2,5) against (2,7)
        /// gives -1, (3,0) against (2,9) gives 1, and equal pairs give 0.
        /// </summary>
        public int CompareTo(TraceKey other)
        {
            int wellID = this.WellID;
            int num2 = other.WellID;
            while (wellID >= num2)
            {
                if (wellID > num2)
                {
                    return 1;
                }
                if (this.RecordingID >= other.RecordingID)
                {
                    return (this.RecordingID != other.RecordingID) ? 1 : 0;
                }
                return -1;
            }
            return -1;
        }

        public override string ToString() => 
            string.Format(o.aig(0x8aee), this.WellID, this.RecordingID);

        public int RecordingID
        {
            get => 
                this.mRecordingID;
            set => 
                this.mRecordingID = value;
        }

        public int WellID
        {
            get => 
                this.mWellID;
            set => 
                this.mWellID = value;
        }
    }
}
