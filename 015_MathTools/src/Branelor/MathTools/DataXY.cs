/*
 * Plain data holder for an integer grid point, channel and value.
 */
namespace Branelor.MathTools
{
    public class DataXY
    {
        public int ChID = 0;
        public int X = 0;
        public int Y = 0;
        /// <summary>
        /// Defaults to -1 until assigned.
        /// </summary>
        public long Value = -1;
    }
}
