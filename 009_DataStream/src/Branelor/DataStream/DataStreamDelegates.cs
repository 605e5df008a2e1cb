/*
 * Declares event handler signatures that hand subscribers a queue state or watchdog object.
 */
namespace Branelor.DataStream
{
    public delegate void DataQueueStateEventHandler(object sender, DataQueueState e);

    public delegate void DataQueueWatchdogEventHandler(object sender, DataQueueWatchdog e);
}
