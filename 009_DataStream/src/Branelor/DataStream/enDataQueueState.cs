namespace Branelor.DataStream
{

    /// <summary>
    /// State of data queue
    /// </summary>
    public enum enDataQueueState
    {
        /// <summary>
        /// Started
        /// </summary>
        Started,

        /// <summary>
        /// Finished
        /// </summary>
        Finished,

        /// <summary>
        /// Cancelled
        /// </summary>
        Cancelled
    }
}
