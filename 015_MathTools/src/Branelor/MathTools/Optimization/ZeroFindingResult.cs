/*
 * Holds the outcome of a zero search: the root in Result, the number of function evaluations, and
 * on failure HasError with a Message.
 */
namespace Branelor.MathTools.Optimization
{
    public class ZeroFindingResult
    {
        private bool hasError;
        private double result;
        private int functioncount;
        private string message;

        public bool HasError
        {
            get { return hasError; }
            set { hasError = value; }
        }

        public double Result
        {
            get { return result; }

            set { result = value; }
        }

        /// <summary>
        /// Border evaluations are included, so a successful search reports at least two.
        /// </summary>
        public int FunctionCount
        {
            get { return functioncount; }

            set { functioncount = value; }
        }

        public string Message
        {
            get { return message; }
            set { message = value; }
        }
    }
}
