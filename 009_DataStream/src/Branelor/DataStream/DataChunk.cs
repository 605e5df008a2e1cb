using System;

namespace Branelor.DataStream
{
    public class DataChunk<T> where T : struct
    {

        /// <summary>
        /// Provides a timestamp for data
        /// </summary>
        public long TimeStamp
        { 
            get { return timeStamp; } 
            private set { timeStamp = value; }
        }

        /// <summary>
        /// Provides an id of data chunk
        /// </summary>
        public int ID
        { 
            get { return id; } 
            private set { id = value; }
        }
        /// <summary>
        /// Provides an information about last chunk
        /// </summary>
        public bool Last
        { 
            get { return last; } 
            private set { last = value; }
        }
        /// <summary>
        /// Provides an array of data
        /// </summary>
        public T[] Data
        { 
            get { return data; } 
            private set { data = value; }
        }
        private long timeStamp=0;
        private int id=0;
        private bool last=false;
        private T[] data;

        public DataChunk() 
        {
            this.ID = -1;
            this.TimeStamp = -1;
            this.Data = null;
        }

        /// <summary>
        /// DataChunk constructor
        /// </summary>
        /// <param name="id">Identifier of data chunk</param>
        /// <param name="timeStamp">Timestamp of data</param>
        /// <param name="last">Indicates last chunk of data</param>
        /// <param name="data">Array of data</param>
        public DataChunk(int id, long timeStamp, bool last, T[] data)
        {
            this.ID = id;
            this.TimeStamp = timeStamp;
            this.Last = last;
            this.Data = data;
        }

        public void SetLast()
        {
                Last = true;
        }
    }
}
