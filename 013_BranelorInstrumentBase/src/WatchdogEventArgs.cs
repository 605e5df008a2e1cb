/*
 * Event payload that Instrument raises for each queue watchdog report. It carries the timestamp,
 * the instrument's ID and name, and the reported queue size, and is read-only once constructed.
 */
using System;

namespace Branelor.InstrumentBase
{
    public class WatchdogEventArgs : EventArgs
    {
        public long TimeStamp { get; private set; }
        public int ID { get; private set; }
        public string Name { get; private set; }
        public long DataQueueSize { get; private set; }
        public WatchdogEventArgs(long timeStamp, int id, string name, long dataQueueSize)
        {
            TimeStamp = timeStamp;
            ID = id;
            Name = name;
            DataQueueSize = dataQueueSize;
        }
    }
}
