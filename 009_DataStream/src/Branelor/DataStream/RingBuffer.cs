/*
 * Keeps the most recent DataChunks in a fixed array of slots, overwriting the oldest once every
 * slot has been written, and tracks the timestamp range the stored samples cover. Sample k of a
 * chunk is taken to sit at chunk.TimeStamp + k * Tick, so reads turn a timestamp into a slot and
 * an array offset. Size must be set before Reset, Write or any read, and chunks are expected in
 * time order without gaps, since Read(from, to) walks neighbouring slots as consecutive data. All
 * state is guarded by syncRoot.
 */
using System;
using System.Collections.Generic;

namespace Branelor.DataStream
{
    public class RingBuffer<T> where T : struct 
    {
        private long fromTimeStamp;
        private long toTimeStamp;
        private bool wrapped;
        private int writeIndex;
        private int readIndex;
        /// <summary>
        /// Unwritten slots hold empty placeholders at timestamp 0, whose computed end lies before
        /// their start, so timestamp searches never match them.
        /// </summary>
        private DataChunk<T>[] chunks;
        /// <summary>
        /// Chunk last found by Read(long) with its first and last sample timestamps, so repeated
        /// lookups in the same chunk skip the scan.
        /// </summary>
        private DataChunk<T> cachedChunk;
        private long cachedFrom;
        private long cachedTo;
        private NewDataEventHandler newDataHandler;
        public event NewDataEventHandler EvtNewData
        {
            add
            {
                NewDataEventHandler handler = newDataHandler;
                NewDataEventHandler newData;
                do
                {
                    newData = handler;
                    NewDataEventHandler cell = (NewDataEventHandler)Delegate.Combine(newData, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref newDataHandler, cell, newData);
                }
                while (handler != newData);
            }
            remove
            {
                NewDataEventHandler handler = newDataHandler;
                NewDataEventHandler newData;
                do
                {
                    newData = handler;
                    NewDataEventHandler cell = (NewDataEventHandler)Delegate.Remove(newData, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref newDataHandler, cell, newData);
                }
                while (handler != newData); 
            }
        }

        public int Size
        {
            get { return chunks.Length; }
            // Assigning reallocates every slot with an empty placeholder, discarding stored
            // chunks; Reset uses this to empty the buffer while keeping its size.
            set 
            {
                chunks = new DataChunk<T>[value];
                for (int i = 0; i < chunks.Length; i++)
                    chunks[i] = new DataChunk<T>(0, 0, false, new T[0]);
            }
        }
        public long Tick
        {
            get { return tick; }
            set { tick = value; }
        }
        private long tick;
        public long From
        {
            get { lock (syncRoot) { return fromTimeStamp; } }
        }
        public long To
        {
            get { lock (syncRoot) { return toTimeStamp; } }
        }
        private object syncRoot = new object();

        public RingBuffer()
        { }

        public void Reset()
        {
            lock (syncRoot)
            {
                Size = chunks.Length;
                wrapped = false;
                writeIndex = 0;
                readIndex = 0;
                fromTimeStamp = 0;
                toTimeStamp = 0;
                cachedChunk = null;
            }
        }
     
        public void Write(DataChunk<T> chunk)
        {
            NewDataEventArgs args;
            lock (syncRoot)
            {
                chunks[writeIndex] = chunk;
                
                writeIndex++;
                if (writeIndex >= chunks.Length)
                {
                    writeIndex = 0;
                    if (!wrapped)
                        wrapped = true;
                }
                // Once wrapped, writeIndex points at the oldest chunk, the next to be overwritten,
                // so the range starts there; before that the oldest is slot 0.
                if (wrapped)
                { 
                    readIndex = writeIndex; 
                    fromTimeStamp = chunks[writeIndex].TimeStamp;
                }
                else
                    fromTimeStamp = chunks[0].TimeStamp;

                // Timestamp of the chunk's last sample: TimeStamp 1000, 4 samples and Tick 10 give
                // 1000 + 40 - 10 = 1030.
                toTimeStamp = chunk.TimeStamp + (chunk.Data.Length * Tick) - Tick;
                args = new NewDataEventArgs(fromTimeStamp, toTimeStamp);
            }
            // The handler is copied and invoked outside the lock, so subscribers do not hold
            // syncRoot while they run.
            NewDataEventHandler handler = newDataHandler;
            if (handler != null)
                handler(this, args);
        }

        /// <summary>
        /// Most recently written chunk: the slot before writeIndex, or the last slot when
        /// writeIndex has just wrapped to 0; null if nothing has been written.
        /// </summary>
        public DataChunk<T> GetCurrentChunk()
        {
            lock (syncRoot)
            {
                if (writeIndex > 0) 
                    return chunks[writeIndex-1];
                else
                    if (wrapped) 
                        return chunks[chunks.Length-1];
            }
            return null; 
        }

        /// <summary>
        /// Chunk written just before the current one, stepping back two slots with wrap-around;
        /// null while fewer than two chunks have been written.
        /// </summary>
        public DataChunk<T> GetPreviousChunk()
        {
            lock (syncRoot)
            {
                if (writeIndex > 1)
                    return chunks[writeIndex - 2];
                if (writeIndex == 1 && wrapped)
                    return chunks[chunks.Length-1];
                if (writeIndex == 0 && wrapped)
                    return chunks[chunks.Length-2];
            }
            return null; 
        }

        /// <summary>
        /// Returns samples in the half-open range from..to: len is (to - from) / Tick, so from 1000
        /// to 1040 with Tick 10 yields four samples, 1000 to 1030. Returns null unless both ends
        /// lie within the stored range.
        /// </summary>
        public T[] Read(long from, long to) 
        { 
            lock (syncRoot)
            {
                if (from >= fromTimeStamp && to <= toTimeStamp)
                {
                    int len = (int)((to - from) / Tick);
                    T[] data = new T[len];

                    int index = -1;
                    long startts = -1;
                    long ts = -1;
                    long endts = -1;
                    // Finds the slot whose samples cover from and the offset inside it; if several
                    // slots match, the last one scanned is used.
                    for (int i = 0; i < chunks.Length; i++)
                    {
                        ts = chunks[i].TimeStamp;
                        endts = ts + chunks[i].Data.Length * Tick - Tick;
                        if (ts <= from && endts >= from)
                        {
                            index = i;
                            startts = (from - ts) / Tick;
                        }
                    }

                    // Copies forward, moving to the next slot when a chunk is exhausted and
                    // wrapping from the last slot to slot 0.
                    for (int i = 0; i < len; i++)
                    {
                        data[i] = chunks[index].Data[startts];
                        startts++;
                        if (startts >= chunks[index].Data.Length)
                        {
                            index++;
                            startts = 0;
                            if (index >= chunks.Length)
                                index = 0;
                        }
                    }
                    return data;
                }
            }
            return null;
        }

        /// <summary>
        /// Tries the cached chunk first, otherwise scans every slot and caches the first match. A
        /// chunk at 2000 with Tick 10 gives index (2030 - 2000) / 10 = 3 for timestamp 2030; a
        /// timestamp in no stored chunk yields default(T).
        /// </summary>
        public T Read(long timeStamp)
        {
            lock(syncRoot)
            {
                if (cachedChunk != null && cachedFrom <= timeStamp && cachedTo >= timeStamp)
                {
                    long i = (timeStamp - cachedFrom) / Tick;
                    return cachedChunk.Data[i];
                }
                else
                {
                    for (int i = 0; i < chunks.Length; i++)
                    { 
                        long ts = chunks[i].TimeStamp;
                        long endts = ts + chunks[i].Data.Length * Tick - Tick;
                        if (ts <= timeStamp && endts >= timeStamp)
                        {
                            cachedChunk = chunks[i];
                            cachedFrom = ts;
                            cachedTo = endts;
                            long si = (timeStamp - ts) / Tick;
                            return chunks[i].Data[si];
                        }
                    }
                }
            }
            return default(T);
        }


        /// <summary>
        /// Range reported after each Write: the oldest stored timestamp and the last sample of the
        /// chunk just written.
        /// </summary>
        public class NewDataEventArgs : EventArgs
        {
            private long from;
            private long to;
            public long From
            {
                get { return from; }
                private set { from = value; }
            }
            public long To
            {
                get { return to; }
                private set { to = value; }
            }

            public NewDataEventArgs(long from, long to)
            {
                this.From = from;
                this.To = to;
            }
        }

        public delegate void NewDataEventHandler(Object sender, NewDataEventArgs e);

    }
}
