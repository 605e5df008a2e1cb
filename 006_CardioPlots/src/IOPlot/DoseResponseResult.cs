/*
 * Holds the summary of QT measurements for one dose: the dose value, mean, standard deviation,
 * maximum and minimum QT, and how many recordings went into them, keyed by a recording ID.
 */
namespace CardioPlots.IOPlot
{
    public class DoseResponseResult
    {
        private int recordingID;
        private long dose;
        private long meanQT;
        private long stdDev;
        private long maxQT;
        private long minQT;
        private int recordingCount;

        public int RecordingID 
        { 
            get { return recordingID; } 
            set { recordingID = value; } 
        }
        public long Dose 
        { 
            get { return dose; } 
            set { dose = value; } 
        }
        public long MeanQT 
        { 
            get { return meanQT; } 
            set { meanQT = value; } 
        }
        public long StdDev 
        { 
            get { return stdDev; } 
            set { stdDev = value; } 
        }
        public long MaxQT 
        { 
            get { return maxQT; } 
            set { maxQT = value; } 
        }
        public long MinQT 
        { 
            get { return minQT; } 
            set { minQT = value; } 
        }
        public int RecordingCount 
        { 
            get { return recordingCount; } 
            set { recordingCount = value; } 
        }

        /// <summary>
        /// Every numeric field starts at -1 so an unfilled result can be told apart from a real
        /// zero, while RecordingCount starts at 0 because no recordings have been counted yet.
        /// </summary>
        public DoseResponseResult()
        {
            RecordingID = -1;
            Dose = -1;
            MeanQT = -1;
            StdDev = -1;
            MaxQT = -1;
            MinQT = -1;
            RecordingCount = 0;
        }
    }
}
