/*
 * Holds an interval as a pair of double bounds and lets a list of intervals be sorted by their
 * lower bound. Only From takes part in the ordering; To plays no role in comparisons.
 */
using System;

namespace CardioPlots.IOPlot
{
    public class CutOut : IComparable
    {
        private double from;
        private double to;

        public double From
        {
            get
            {
                return from;
            }

            set
            {
                from = value;
            }
        }

        public double To
        {
            get
            {
                return to;
            }

            set
            {
                to = value;
            }
        }

        public CutOut(double from, double to)
        {
            From = from;
            To = to;
        }

        /// <summary>
        /// Compares by From only. It returns 1 if this interval starts later, 0 if both start at
        /// the same value, and -1 otherwise. A null or non-CutOut argument throws
        /// ArgumentException.
        /// </summary>
        public int CompareTo(object obj)
        {
            CutOut otherCutOut = obj as CutOut;
            if (otherCutOut != null)
            {
                if (From > otherCutOut.From) return 1;
                if (From == otherCutOut.From) return 0;
                else return -1;
            }
            else
            {
                throw new ArgumentException("Object is not a CutOut.");
            }
        }
    }
}
