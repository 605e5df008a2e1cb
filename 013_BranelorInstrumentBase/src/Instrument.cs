/*
 * Abstract base for instruments that pass batches of raw packets, keyed by int, to a subclass's
 * DoWork. In synchronous mode Work calls DoWork directly. In asynchronous mode a DataQueue built
 * in the constructor buffers each batch and hands it to DoWork through its data event. The queue's
 * state and watchdog reports are raised again with the instrument's ID and name, and a watchdog
 * report clears the queue when an optional size limit is exceeded. Callers begin with Start, which
 * runs Initialize first, and end with Finish or Break.
 */
using Branelor.DataStream;
using System;
using System.Collections.Generic;

namespace Branelor.InstrumentBase
{
    public abstract class Instrument<T> where T : struct
    {
        public class StateEventArgs : EventArgs
        {
            public long TimeStamp { get; private set; }
            public int ID { get; private set; }
            public string Name { get; private set; }
            public enState State { get; private set; }
            public StateEventArgs(long timeStamp, int id, string name, enState state)
            {
                TimeStamp = timeStamp;
                ID = id;
                Name = name;
                State = state;
            }
        }

        public class QueueLimitEventArgs:EventArgs
        {
            public int ID { get; private set; }
            public string Name { get; private set; }
            public bool DataQueueLimited { get; private set; }
            public long DataQueueMaxSize { get; private set; }
            public QueueLimitEventArgs(int id, string name, bool dataQueueLimited, long dataQueueMaxSize)
            {
                ID = id;
                Name = name;
                DataQueueLimited = dataQueueLimited;
                DataQueueMaxSize = dataQueueMaxSize;
            }
        }
        /// <summary>
        /// The queue exists only when Asynchron is true. Every use of it is either guarded by that
        /// flag or sits in a handler attached only to this queue.
        /// </summary>
        private DataQueue<Dictionary<int, RawDataPacket<T>>> m_dataQueue;

        /// <summary>
        /// The limit is read at each watchdog report, so it can be changed while the queue runs. In
        /// synchronous mode it has no effect.
        /// </summary>
        bool isDataQueueLimited;
        long dataQueueMaxSize;

        public bool Asynchron { get; private set; }
        public int ID { get; private set; }
        public string Name { get; set; }
        public bool Watchdog { get; set; }
        /// <summary>
        /// Interval for watchdog timer
        /// </summary>
        public long WatchdogTick { get; set; }
        public delegate void StateEventHandler(object sender, StateEventArgs e);
        public enum enState { DataQueueStarted, DataQueueFinished, DataQueueCleared, UpdateSettings, UpdateSettingsFinished }
        private StateEventHandler m_evtState;
        public event StateEventHandler EvtState { add { m_evtState += value; } remove { m_evtState -= value; } }

        private Action<WatchdogEventArgs> m_evtWatchdog;
        public event Action<WatchdogEventArgs> EvtWatchdog { add { m_evtWatchdog += value; } remove { m_evtWatchdog -= value; } }

        private Action<QueueLimitEventArgs> m_evtQueueLimit;

        public event Action<QueueLimitEventArgs> EvtQueueLimit { add { m_evtQueueLimit += value; } remove { m_evtQueueLimit -= value; } }

        protected readonly object updateSettings = new object();

        public Instrument(int id, string name, bool asynchron)
        {
            ID = id;
            Name = name;
            Asynchron = asynchron;

            if (Asynchron)
            {
                m_dataQueue = new DataQueue<Dictionary<int, RawDataPacket<T>>>();
                m_dataQueue.Name = Name;
                m_dataQueue.EvtData += Dq_EvtData;
                m_dataQueue.EvtState += DataQueue_EvtState;
                m_dataQueue.EvtWatchdog += DataQueue_EvtWatchdog;
            }
        }

        private void DataQueue_EvtState(object sender, DataQueueState e)
        {
            // Only the Started and Finished states are forwarded, and other queue states are
            // dropped.
            if (m_evtState != null && e.State == enDataQueueState.Started)
                m_evtState(this, new StateEventArgs(e.TimeStamp, ID, Name, enState.DataQueueStarted));
            if (m_evtState != null && e.State == enDataQueueState.Finished)
                m_evtState(this, new StateEventArgs(e.TimeStamp, ID, Name, enState.DataQueueFinished));
        }

        private void DataQueue_EvtWatchdog(object sender, DataQueueWatchdog e)
        {
            if (m_evtWatchdog!=null)
                m_evtWatchdog(new WatchdogEventArgs(e.TimeStamp, ID, Name, e.DataQueueSize)); 

            // The test is strictly greater than. With a limit of 1000, a reported size of 1000
            // passes, while 1001 triggers Clear and a DataQueueCleared state event.
            if (isDataQueueLimited && e.DataQueueSize > dataQueueMaxSize)
            {
                m_dataQueue.Clear();
                if (m_evtState != null)
                    m_evtState(this, new StateEventArgs(e.TimeStamp, ID, Name, enState.DataQueueCleared));
            }

        }

        private void Dq_EvtData(object sender, Dictionary<int, RawDataPacket<T>> e)
        {
            DoWork(e);
        }

        /// <summary>
        /// Call this before Start so that the values are reported through EvtQueueLimit.
        /// </summary>
        public void SetDataQueueLimit(bool enable, long maxItems)
        {
            isDataQueueLimited = enable;
            dataQueueMaxSize = maxItems;
        }

        /// <summary>
        /// In synchronous mode DoWork runs on the caller's thread and finishes before Work returns.
        /// </summary>
        public void Work(Dictionary<int,RawDataPacket<T>> packets)
        {
            if (Asynchron)
            {
                m_dataQueue.Add(packets);
            }
            else
            {
                DoWork(packets);
            }
        }

        public void Start()
        {
            // Initialize runs before the queue is started, so the subclass is prepared before the
            // queue begins delivering batches.
            Initialize();
            if (Asynchron)
            {
                if(m_evtQueueLimit!=null)
                    m_evtQueueLimit(new QueueLimitEventArgs(ID, Name, isDataQueueLimited, dataQueueMaxSize));
                m_dataQueue.Start();
            }
        }

        public void Finish()
        {
            // Finish and Break do nothing in synchronous mode.
            if (Asynchron)
                m_dataQueue.Finish();
        }

        public void Break()
        {
            if (Asynchron)
                m_dataQueue.Break();
        }

        /// <summary>
        /// Receives each batch, either directly from Work or from the queue's data event.
        /// </summary>
        public abstract void DoWork(Dictionary<int,RawDataPacket<T>> packets);
        public abstract void Initialize();
    }
}
