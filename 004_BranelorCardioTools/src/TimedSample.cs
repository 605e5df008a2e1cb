/*
 * Holds a timestamped amplitude with weight, duration and ratio values, and orders instances by
 * timestamp alone.
 */
using System;

internal class TimedSample : IComparable
{


    public long TimeStamp
    {
        get;
        set;
    }
    public long Amplitude
    {
        get;
        set;
    }
    public double Weight
    {
        get;
        set;
    }
    public long Duration
    {
        get;
        set;
    }
    public double Ratio
    {
        get;
        set;
    }

    public TimedSample()
    {
    }

    /// <summary>
    /// Sorting therefore gives chronological order, and equal timestamps compare as 0 whatever the
    /// other values; any non-TimedSample argument, null included, throws ArgumentException.
    /// </summary>
    public int CompareTo(object obj)
    {
        TimedSample other;
        if (!(obj is TimedSample))
        {
            throw new ArgumentException("Invalid object");
        }
        other = (TimedSample)obj;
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
