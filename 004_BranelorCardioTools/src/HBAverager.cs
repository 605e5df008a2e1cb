/*
 * Builds a running average heartbeat for one channel: raw sample chunks go into a ring buffer, and
 * each heartbeat timestamp opens a window from preHB before the beat to postHB after it. Start
 * must run first, because it sizes the per-sample arrays and sets the running flag that AddRawData
 * and AddHBTimeStamp check. Whenever raw data arrives or a beat is queued, PassOn takes each
 * window whose end is already buffered and adds its samples to running sums and sums of squares.
 * It then raises EvtAverageHB with copies of the mean and standard deviation arrays. Windows whose
 * start has already left the ring buffer are dropped without being averaged.
 */
using Branelor.DataStream;
using System;
using System.Collections.Generic;

namespace Branelor.CardioTools
{
    public class HBAverager : CardioTool
    {

        #region FIELDS

        /// <summary>
        /// Ring buffer of recent raw samples; its size is set from BufferSize at Start, and its
        /// new-data event drives PassOn.
        /// </summary>
        RingBuffer<int> raw = new RingBuffer<int>();

        /// <summary>
        /// Heartbeat windows waiting until the buffer holds data through their end; the queue's own
        /// monitor guards it.
        /// </summary>
        Queue<HBWindow> queue = new Queue<HBWindow>();

        /// <summary>
        /// The mean, standard deviation and sum arrays share one index per sample position in the
        /// window, and all are sized by Start or Reset.
        /// </summary>
        long[] averageHBs;
        HBAverager.AverageHBEventHandler AverageHBEvent;


        long[] stdDevs;
        double[] stdSums;
        double[] sums;

        /// <summary>
        /// Number of windows averaged since the arrays were last reset; the divisor for every mean.
        /// </summary>
        int samples;

        long preHB = -1;
        long postHB = -1;

        volatile bool running = false;

        /// <summary>
        /// Timestamp span of raw data written since ResetStartStopTimeStamps; -1 means nothing has
        /// been written yet. Both values are passed as From/To in every event.
        /// </summary>
        long hbWritePosFirst = -1;
        long hbWritePosLast = -1;

        /// <summary>
        /// Read only by Start, so changing it takes effect at the next Start.
        /// </summary>
        int bufferSize;

        /// <summary>
        /// Guards the averaging arrays; where both locks are taken, the queue lock comes first, as
        /// in Start and PassOn.
        /// </summary>
        object lockObj = new object();

        #endregion FIELDS


        #region CONSTRUCTORS

        public HBAverager(int chID)
        {
            running = false;

            ChID = chID;

            bufferSize = 50;
            raw.Size = bufferSize;
            raw.EvtNewData += new RingBuffer<int>.NewDataEventHandler(raw_EvtNewData);
        }


        #endregion CONSTRUCTORS

        #region PROPERTIES

        /// <summary>
        /// Stored in the ring buffer; setting it also resets that buffer.
        /// </summary>
        public long Tick
        {
            get { return raw.Tick; }
            set { raw.Tick = value; raw.Reset(); }
        }


        public int BufferSize
        {
            get { return bufferSize; }
            set { bufferSize = value; }
        }

        public bool Running { get { return running; } }


        #endregion PROPERTIES


        #region EVENTS

        /// <summary>
        /// Handlers are combined and removed with a compare-exchange loop: if another thread
        /// changed the delegate between the read and the exchange, the loop retries with the new
        /// value, so no concurrent subscription is lost.
        /// </summary>
        public event AverageHBEventHandler EvtAverageHB
        {
            add
            {
                AverageHBEventHandler AverageHBEventHandlerPrev;
                AverageHBEventHandler AverageHBEventHandlerCurr = AverageHBEvent;
                do
                {
                    AverageHBEventHandlerPrev = AverageHBEventHandlerCurr;
                    AverageHBEventHandlerCurr = System.Threading.Interlocked.CompareExchange(ref AverageHBEvent,
                                                (AverageHBEventHandler)Delegate.Combine(AverageHBEventHandlerPrev, value), AverageHBEventHandlerPrev);
                }
                while (AverageHBEventHandlerCurr != AverageHBEventHandlerPrev);
            }
            remove
            {

                AverageHBEventHandler AverageHBEventHandlerPrev;
                AverageHBEventHandler AverageHBEventHandlerCurr = AverageHBEvent;
                do
                {
                    AverageHBEventHandlerPrev = AverageHBEventHandlerCurr;
                    AverageHBEventHandlerCurr = System.Threading.Interlocked.CompareExchange(ref AverageHBEvent,
                                                (AverageHBEventHandler)Delegate.Remove(AverageHBEventHandlerPrev, value), AverageHBEventHandlerPrev);
                }
                while (AverageHBEventHandlerCurr != AverageHBEventHandlerPrev);
            }
        }

        #endregion EVENTS

        #region METHODS

        private void raw_EvtNewData(object sender, RingBuffer<int>.NewDataEventArgs e)
        {
            PassOn();
        }

        private void PassOn()
        {

            lock (queue)
            {
                if (queue.Count == 0)
                    return;

                HBWindow item = queue.Peek();

                // A window is handled once the buffer reaches its end. It is averaged only if its
                // start is still in the buffer and is dequeued either way, so windows are consumed
                // in arrival order.
                while (item != null && item.End <= raw.To)
                {
                    if (raw.From <= item.Start2)
                        ComputeAverages(item);

                    if (queue.Count == 0)
                        return;

                    queue.Dequeue();
                    if (queue.Count > 0)
                        item = queue.Peek();
                    else
                        item = null;
                }
            }
        }


        private void ComputeAverages(HBWindow item)
        {
            lock (lockObj)
            {

                // Reads the window's samples; the loop below uses the first averageHBs.Length of
                // them.
                int[] data = raw.Read(item.Start2, item.End);

                samples++;

                for (int i = 0; i < averageHBs.Length; i++)
                {

                    // The int sample is widened to long before scaling, so the product is computed
                    // in long.
                    long res = data[i] * this.ConversionFactor;

                    sums[i] += res;

                    // The mean is truncated toward zero after each new window; for example, a sum
                    // of 7 over 2 windows gives 3.
                    averageHBs[i] = (long)(sums[i] / samples);

                    stdSums[i] += (double)res * (double)res;

                    stdDevs[i] = CalcStdDev(stdSums[i], averageHBs[i], samples);
                }
            }
            // Arrays are cloned so handlers get a snapshot that later windows do not change;
            // handlers run while PassOn still holds the queue lock.
            AverageHBEvent?.Invoke(this, new AverageHBEventArgs(ChID, hbWritePosFirst, hbWritePosLast, (long[])averageHBs.Clone(), (long[])stdDevs.Clone(), samples));
        }

        private long CalcStdDev(double sum, double mean, int samples)
        {
            // A single window has no spread, and returning 0 avoids dividing by samples - 1 = 0.
            if (samples == 1)
                return 0;

            // Sample standard deviation from the sum of squares: values 2 and 4 give (20 -
            // 2*3*3)/1 = 2, and a result of 1 after truncation.
            return (long)Math.Sqrt((sum - samples * mean * mean) / (samples - 1));
        }

        private void resetBuffers(long preHB, long postHB)
        {
            long tick = this.Tick;

            // The window size depends on the tick, so Start refuses to run while it is -1.
            if (tick == -1)
                throw new Exception("tick != -1");


            this.preHB = preHB;
            this.postHB = postHB;

            long size = 0;
            // Number of samples in a window; for example, preHB 200 and postHB 400 with tick 2
            // give 300. A tick of 0 or less gives empty arrays.
            if (this.Tick > 0)
                size = (preHB + postHB) / this.Tick;

            averageHBs = new long[size];
            stdDevs = new long[size];
            stdSums = new double[size];
            sums = new double[size];

            samples = 0;

            lock (queue)
            {
                queue.Clear();
            }
        }


        /// <summary>
        /// Stops averaging and clears the arrays, buffer and pending windows, but keeps preHB and
        /// postHB, so the arrays get the same size as at Start.
        /// </summary>
        public override void Reset()
        {
            lock (lockObj)
            {
                running = false;

                long size = 0;
                if (this.Tick > 0)
                    size = (this.preHB + this.postHB) / this.Tick;

                averageHBs = new long[size];
                stdDevs = new long[size];
                stdSums = new double[size];
                sums = new double[size];

                samples = 0;

                raw.Reset();

                raw.Tick = this.Tick;
            }

            lock (queue)
            {
                queue.Clear();
            }
        }

        /// <summary>
        /// Drops buffered samples and pending windows while keeping the running averages and the
        /// running flag.
        /// </summary>
        public void ResetBuffer()
        {
            lock (lockObj)
            {

                raw.Reset();

                raw.Tick = this.Tick;
            }

            lock (queue)
            {
                queue.Clear();
            }
        }


        /// <summary>
        /// Should be called every time a new recording is created
        /// </summary>
        public void ResetStartStopTimeStamps()
        {
            lock (lockObj)
            {
                // The next AddRawData call sets the start again from its chunk's timestamp.
                this.hbWritePosFirst = -1;
                this.hbWritePosLast = -1;
            }
        }

      
        public void Start(long preHBInterval, long postHBInterval)
        {
            // Locks nest in queue-then-lockObj order; resetBuffers takes the queue lock again,
            // which Monitor allows on the same thread.
            lock (queue)
            lock (lockObj)
            {
                this.raw.Size = this.BufferSize;

                resetBuffers(preHBInterval, postHBInterval);

                running = true;
            }
        }

        /// <summary>
        /// Pending windows stay queued; the next Start clears them.
        /// </summary>
        public void Stop()
        {
            lock (lockObj)
            {
                running = false;

                raw.Reset();
            }
        }

        
        /*
         Send the raw signal queue to this block
         */
        public void AddRawData(DataChunk<int> chunk)
        {
            // Chunks are ignored before Start and after Stop or Reset.
            if (!running)
                return;



            if (this.hbWritePosFirst == -1)
            {
                this.hbWritePosFirst = chunk.TimeStamp;
            }


            // Points just past the chunk's last sample: a chunk at 1000 with 50 samples and tick 2
            // gives 1100.
            this.hbWritePosLast = chunk.TimeStamp + chunk.Data.Length * Tick;



            raw.Write(chunk);
        }

        /*
         Send the heartbeat marker to this block
         */
        public void AddHBTimeStamp(long timeStamp)
        {
            if (running)
            {
                lock (queue)
                {
                    HBWindow item = new HBWindow(timeStamp, timeStamp - preHB, timeStamp + postHB);

                    queue.Enqueue(item);
                }
            }

            // Runs PassOn in case the buffer already holds data through this window's end.
            if (running)
                PassOn();
        }

        #endregion METHODS



        #region HELPER_CLASS

        /// <summary>
        /// Immutable window; Start2 is its first timestamp and End its last.
        /// </summary>
        private class HBWindow
        {
            private readonly long timestamp;
            private readonly long start;
            private readonly long end;


            public long TimeStamp { get { return timestamp; } }
            public long Start2 { get { return start; } }
            public long End{ get { return end; } }


            public HBWindow(long ts, long start, long end)
            {
                this.timestamp = ts;

                this.start = start;
                this.end = end;
            }


        }

        /// <summary>
        /// FirstAverage marks the event after the first window, when every standard deviation is 0.
        /// </summary>
        public class AverageHBEventArgs : EventArgs
        {
            int ch;
            long from, to;
            long[] mean;
            long[] stdDevs;
            int samples;

            #region Properties


            public int ChID
            {
                get { return ch; }
                private set { ch = value; }
            }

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

            public long[] MeanHB
            {
                get { return mean; }
                private set { mean = value; }
            }

            public long[] StdDev
            {
                get { return stdDevs; }
                private set { stdDevs = value; }
            }

            public int Samples
            {
                get { return samples; }
                private set { samples = value; }
            }

            public bool FirstAverage
            {
                get { return this.Samples == 1; }
            }

            #endregion

            public AverageHBEventArgs(int chID, long from, long to, long[] mean, long[] stdDevs, int samples)
            {
                this.ChID = chID;
                this.From = from;
                this.To = to;
                this.MeanHB = mean;
                this.StdDev = stdDevs;
                this.Samples = samples;
            }
        }

        public delegate void AverageHBEventHandler(object sender, AverageHBEventArgs e);


        #endregion

    }
}
