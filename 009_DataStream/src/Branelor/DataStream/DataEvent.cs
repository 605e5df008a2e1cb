namespace Branelor.DataStream
{
    public class DataEvent<T> where T : struct
    {
        public const int ProgressEventID = -1;

        /// <summary>
        /// Identifier of data event
        /// </summary>
        public int EventID 
        { 
            get { return eventId; } 
            private set { eventId = value; } 
        }
        /// <summary>
        /// Timestamp of event
        /// </summary>
        public long TimeStamp
        { 
            get { return timeStamp; } 
            private set { timeStamp = value; } 
        }
        /// <summary>
        /// Duration of event
        /// </summary>
        public long Duration
        { 
            get { return duration; } 
            private set { duration = value; } 
        }
        /// <summary>
        /// Information about last event
        /// </summary>
        public bool Last
        { 
            get { return last; } 
            private set { last = value; } 
        }
        /// <summary>
        /// Info
        /// </summary>
        public T[] Info
        { 
            get { return info; } 
            private set { info = value; } 
        }
        private int eventId = -1;
        private long timeStamp = 0;
        private long duration = 0;
        private bool last=false;
        private T[] info;

        public DataEvent()
        {
            this.EventID = -1;
            this.Last = false;
            this.TimeStamp = -1;
            this.Duration = -1;
            this.Info = new T[1];
        }

        /// <summary>
        /// DataEvent constructor
        /// </summary>
        /// <param name="id">Identifier of data event</param>
        /// <param name="timeStamp">Timestamp of event</param>
        /// <param name="duration">Duration of event</param>
        /// <param name="last">Indicates last event</param>
        /// <param name="info">Information</param>
        public DataEvent(int id, long timeStamp, long duration, bool last, T[] info)
        {
            this.EventID = id;
            this.TimeStamp = timeStamp;
            this.Duration = duration;
            this.Last = last;
            this.Info = info;
        }

        public void SetLast()
        {
            Last = true;
        }
    }
}
