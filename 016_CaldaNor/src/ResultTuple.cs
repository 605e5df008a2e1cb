/*
 * Carries the success or failure of an operation together with a message; instances come only from
 * the two factory methods, because the constructor is private.
 */
namespace CaldaNor
{
    /// <summary>
    /// Outcome of an operation: OK, or failed with a message.
    /// </summary>
    public class ResultTuple
    {
        private readonly bool ok;

        public string Message { get; private set; }

        private ResultTuple(bool ok, string message)
        {
            this.ok = ok;
            Message = message;
        }

        public static ResultTuple CreateOkTuple()
        {
            // A success always carries an empty message rather than null.
            return new ResultTuple(true, string.Empty);
        }

        public static ResultTuple CreateFailTuple(string message)
        {
            return new ResultTuple(false, message);
        }

        public bool IsOK()
        {
            return ok;
        }
    }
}
