/*
 * Runs a background consumer over a locked Queue<T>. Producers call Add from any thread, and a
 * single worker thread started by Start dequeues one item at a time and raises EvtData for it.
 * Break stops the worker after its current item and discards what is left, while Finish lets it
 * drain the queue and then waits for it to exit. A timer created in Start raises EvtWatchdog
 * periodically with the queue's name, a running timestamp and the current item count. EvtState
 * reports Started and Finished from the worker.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Branelor.DataStream
{
    public class DataQueue<T>
    {
        public delegate void DataEventHandler(Object sender, T e);
        /// <summary>
        /// Subscription is lock-free: read the current delegate, build a combined one, and publish
        /// it with CompareExchange only if no other thread replaced the field meanwhile; otherwise
        /// retry with the value that was found. The remove accessor and the other two events use
        /// the same loop.
        /// </summary>
        public event DataEventHandler EvtData
        {
            add
            {
                DataEventHandler handler = dataHandler;
                DataEventHandler newData;
                do
                {
                    newData = handler;
                    DataEventHandler cell = (DataEventHandler)Delegate.Combine(newData, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref dataHandler, cell, newData);
                }
                while (handler != newData);
            }
            remove
            {
                DataEventHandler handler = dataHandler;
                DataEventHandler newData;
                do
                {
                    newData = handler;
                    DataEventHandler cell = (DataEventHandler)Delegate.Remove(newData, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref dataHandler, cell, newData);
                }
                while (handler != newData);
            }
        }
        /// <summary>
        /// Handlers run on a timer thread, not on the worker thread that raises EvtData.
        /// </summary>
        public event DataQueueWatchdogEventHandler EvtWatchdog
        {
            add
            {
                DataQueueWatchdogEventHandler handler = watchdogHandler;
                DataQueueWatchdogEventHandler newData;
                do
                {
                    newData = handler;
                    DataQueueWatchdogEventHandler cell = (DataQueueWatchdogEventHandler)Delegate.Combine(newData, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref watchdogHandler, cell, newData);
                }
                while (handler != newData);
            }
            remove
            {
                DataQueueWatchdogEventHandler handler = watchdogHandler;
                DataQueueWatchdogEventHandler newData;
                do
                {
                    newData = handler;
                    DataQueueWatchdogEventHandler cell = (DataQueueWatchdogEventHandler)Delegate.Remove(newData, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref watchdogHandler, cell, newData);
                }
                while (handler != newData);
            }
        }
        /// <summary>
        /// Handlers run on the worker thread: Started before the first item is taken, Finished
        /// after the loop has ended and the queue has been cleared.
        /// </summary>
        public event DataQueueStateEventHandler EvtState                                                  
        {
            add
            {
                DataQueueStateEventHandler handler = stateHandler;
                DataQueueStateEventHandler newData;
                do
                {
                    newData = handler;
                    DataQueueStateEventHandler cell = (DataQueueStateEventHandler)Delegate.Combine(newData, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref stateHandler, cell, newData);
                }
                while (handler != newData);
            }
            remove
            {
                DataQueueStateEventHandler handler = stateHandler;
                DataQueueStateEventHandler newData;
                do
                {
                    newData = handler;
                    DataQueueStateEventHandler cell = (DataQueueStateEventHandler)Delegate.Remove(newData, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref stateHandler, cell, newData);
                }
                while (handler != newData);
            }
        }

        public string Name
        { 
            set { name = value; }
            get { return name; }
        }

        private Queue<T> queue = new Queue<T>();
        /// <summary>
        /// Set from caller threads and polled by the worker loop on each pass, so they are volatile
        /// to make the change visible without a lock.
        /// </summary>
        private volatile bool finishRequested = false;
        private volatile bool breakRequested = false;
        private Thread worker = null;
        private Timer watchdogTimer = null;
        /// <summary>
        /// Used both as the first watchdog timestamp and, divided by 1000, as the timer's initial
        /// delay in milliseconds (10000 gives 10 ms).
        /// </summary>
        private long watchdogDelay = 10000; //=10000000/1000;
        private long watchdogTimeStamp = 0;
        private DataEventHandler dataHandler = null;
        private DataQueueWatchdogEventHandler watchdogHandler = null;
        private DataQueueStateEventHandler stateHandler = null;
        private string name = null;
        /// <summary>
        /// Amount the watchdog timestamp advances per callback; divided by 1000 it is also the
        /// timer period in milliseconds, taken once in Start.
        /// </summary>
        private long watchdogTick;
        private bool running = false;

        public long WatchdogTick  
        {
            set { watchdogTick = value; }
            get { return watchdogTick; }
        }

        public bool Running 
        {
            get { return running; }
            private set { running = value; }
        }


        public DataQueue()
        {
            this.Name = "DataQueue";
            this.WatchdogTick = 1000000000 / 1000;
        }

        public void Start()
        {
            // A second Start while the worker is still running does nothing; Running becomes false
            // only at the very end of Run, after the Finished event.
            if (!Running)
            {
                this.finishRequested = false;
                this.breakRequested = false;
                this.Running = true;
                // Items added before Start are discarded here.
                this.queue.Clear();

                this.worker = new Thread(Run);
                this.worker.Name = this.Name;
                this.worker.Start();

                this.watchdogTimeStamp = this.watchdogDelay; 

                watchdogTimer = new Timer(OnWatchdog);
                // With the defaults this is Change(10, 1000): first callback after 10 ms, then
                // every 1000 ms.
                this.watchdogTimer.Change(this.watchdogDelay / 1000, this.WatchdogTick / 1000);
            }
        }

        /// <summary>
        /// Returns immediately without waiting; the worker stops at its next loop check, and
        /// whatever is still queued is cleared by Run rather than delivered.
        /// </summary>
        public void Break()
        {
            breakRequested = true;
        }

        public void Clear()
        {
            lock (queue)
            {
                queue.Clear();
            }
        }
        /// <summary>
        /// Blocks the caller until the worker has delivered every queued item and exited, so it
        /// must not be called from an EvtData or EvtState handler, which run on that same worker
        /// thread.
        /// </summary>
        public void Finish()
        {
            finishRequested = true;
            if (worker != null)
            {
                worker.Join();
                worker = null;
            }
        }

        public void Add(T data)
        {
            lock (queue)
            {
                queue.Enqueue(data);
            }
        }

        /// <summary>
        /// Each pass takes at most one item, so a Break is noticed between any two deliveries, and
        /// an empty queue ends the loop only when Finish had already been requested.
        /// </summary>
        private void Run()
        {
            if (stateHandler != null)
                stateHandler(this, new DataQueueState(0, enDataQueueState.Started));

            while (!breakRequested)
            {
                // read before the count: what was added before Finish is in the queue by then
                bool finishing = finishRequested;
                long count = 0;
                lock (queue) { count = queue.Count; }

                    if (count > 0)
                    {
                        T item;
                        // The handler is invoked after the lock is released, so producers calling
                        // Add are not blocked while an item is processed.
                        lock (queue) { item = queue.Dequeue(); }
                        if (dataHandler != null)
                            dataHandler(this, item);
                    }
                    else if (finishing)
                    {
                        breakRequested = true;
                    }
                    else
                    {
                        // Idle polling interval when nothing is queued; a new item may wait up to
                        // about 25 ms before delivery.
                        Thread.Sleep(25);
                    }
            }

            // Drops items left behind by Break, or added after the final empty check following
            // Finish.
            lock (queue)
            {
                queue.Clear();
            }
            // Stops further watchdog callbacks and releases the timer; Start creates a new one on
            // each run.
            watchdogTimer.Change(-1, -1);
            watchdogTimer.Dispose();
            watchdogTimer = null;

            if (stateHandler != null)
                stateHandler(this, new DataQueueState(0, enDataQueueState.Finished));

            Running = false;
        }

        /// <summary>
        /// Watchdog callback
        /// </summary>
        void OnWatchdog(object state)
        {
             // Called on a timer thread; the count is read without the queue lock, so it is only a
             // momentary figure for monitoring.
             if (watchdogHandler != null)
             { 
                 watchdogHandler(this, new DataQueueWatchdog(Name, watchdogTimeStamp, queue.Count));
                 // The timestamp advances only while a handler is attached; with the defaults the
                 // reports carry 10000, 1010000, 2010000 and so on.
                 watchdogTimeStamp = watchdogTimeStamp + WatchdogTick; 
             }
        }
    }

    public class DataQueueState : EventArgs
    {
        public long TimeStamp
        { 
            get { return timeStamp; }
            private set { timeStamp = value; }
        }
        public enDataQueueState State
        { 
            get { return state; }
            private set { state = value; }
        }
        private long timeStamp;
        private enDataQueueState state;

        public DataQueueState(long timeStamp, enDataQueueState state)
        { 
             this.TimeStamp = timeStamp;
             this.State = state; 
        }
    }

    /// <summary>
    /// Payload of EvtWatchdog: queue name, watchdog timestamp and item count at the moment of the
    /// callback.
    /// </summary>
    public class DataQueueWatchdog : EventArgs
    {
        public string DataQueueName
        {
            get { return queueName; }
            private set { queueName = value; }
        }
        public long TimeStamp
        {
            get {return timeStamp;}
            private set {timeStamp = value;}
        }
        public long DataQueueSize
        {
            get { return queueSize; }
            private set { queueSize = value; }
        }
        private string queueName;
        private long timeStamp;
        private long queueSize;

        public DataQueueWatchdog(string dataQueueName, long timeStamp, long dataQueueSize)
        { 
            this.DataQueueName = dataQueueName;
            this.TimeStamp = timeStamp;
            this.DataQueueSize = dataQueueSize;
        }
    }
}
