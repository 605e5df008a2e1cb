using System;
using System.Collections.Generic;
using System.Linq;

namespace Branelor.DataStream
{
    public class RawDataPacket<T> where T : struct
    {

        /// <summary>
        /// Provides a dictionary of data chunks
        /// </summary>
        public Dictionary<int, DataChunk<T>> Data
        {
            get { return data; }
            private set { data = value; }
        }
        /// <summary>
        /// Provides the timestamp of the first value of this window
        /// </summary>
        public long From
        {
            get { return from; }
            private set { from = value; }
        }
        /// <summary>
        /// Provides the timestamp of the last value of this window
        /// </summary>
        public long To
        {
            get { return to; }
            private set { to = value; }
        }
        private Dictionary<int, DataChunk<T>> data;
        private long from;
        private long to;

        /// <summary>
        /// Constructor of the class RawDataPacket
        /// </summary>
        /// <param name="from">Timestamp of the first value of this window</param>
        /// <param name="to">Timestamp of the last value of this window</param>
        /// <param name="adData">Dictionary with the data for the additional external sensors (usually ECG)</param>
        public RawDataPacket(long from, long to, Dictionary<int, DataChunk<T>> adData)
        {
            this.From = from;
            this.To = to;
            this.Data = adData;
        }

        public RawDataPacket<T> GetCopyFromTo(long firstTs, long lastTs, int tick)
        {
            //div = vorkommazahlenergebnis, 25 div 7 = 3, steht gleich wie modulo, 25mod7=4
            // wir müssen falsch runden, sonst bekommen wir ggf daten die in den anderen stream kopiert werden

            int rightFromIndex = (int)Math.Ceiling(((double)firstTs - (double)this.From) / tick);
            int rightToIndex = (int)Math.Ceiling(((double)lastTs - (double)this.From - tick) / tick);

            RawDataPacket<T> tmp = null;

            if (rightFromIndex <= rightToIndex)
            {
                Dictionary<int, DataChunk<T>> cutDatas = this.CopyData(rightFromIndex, rightToIndex, tick);

                tmp = new RawDataPacket<T>(this.From + rightFromIndex * tick, this.From + (rightToIndex + 1) * tick, cutDatas);
            }
            return tmp;
        }
     
        private Dictionary<int, DataChunk<T>> CopyData(int from, int to, int tick)
        {

            Dictionary<int, DataChunk<T>> cutData = new Dictionary<int, DataChunk<T>>();

            foreach (KeyValuePair<int, DataChunk<T>> kv in Data)
            {
                T[] copiedArray = new T[to - from + 1];
                int iterator = 0;
                for (int i = from; i <= to; i++)
                {
                    copiedArray[iterator] = kv.Value.Data[i];
                    iterator++;
                }

                DataChunk<T> chunk = new DataChunk<T>(kv.Value.ID, kv.Value.TimeStamp + from * tick, kv.Value.Last,copiedArray);
                cutData.Add(kv.Key, chunk);

            }
            return cutData;
        }


    }
}
