using System;

namespace Branelor.CardioTools
{
    /// <summary>
    /// This class handles the raw data of a certaion detection of a T wave.
    /// </summary>
    public class TDetection : IComparable
    {
        /// <summary>
        /// timestamp of a discovered max or min
        /// </summary>
        public long TimeStamp
        {
            get;
            set;
        }
        /// <summary>
        /// amplitude of a discovered max or min
        /// </summary>
        public long Amplitude
        {
            get;
            set;
        }
        /// <summary>
        /// flag stating which type of detection (minimum or maximum) was found
        /// </summary>
        public enTDetectionType Type
        {
            get;
            set;
        }

        /// <summary>
        /// constructor
        /// </summary>
        public TDetection()
        {
            Type = enTDetectionType.Undefined;
            TimeStamp = -1;
            Amplitude = 0;

        }


        public int CompareTo(object obj)
        {
            TDetection d = obj as TDetection;
            if(d is null)
            {
                throw new ArgumentException("Invalid object");
            }
            TDetection other = (TDetection)obj;
            if (this.TimeStamp > other.TimeStamp)
            {
                return 1;
            }
            else if (this.TimeStamp == other.TimeStamp)
            {
                return 0;
            }

            return -1;
        }
    }
}
