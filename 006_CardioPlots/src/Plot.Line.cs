/*
 * Draws a scrolling signal trace in which each pixel column shows the minimum and maximum of a
 * block of incoming samples. NewRawDataSegment reduces raw samples into min/max pairs held in
 * mData, capped at one pair per pixel of width, and ComputePoints turns the queue into a polyline
 * that OnPaint draws. Tick, AxisXSpan and the control width set how many samples make one column,
 * while AxisYMin, AxisYSpan and the height map values to pixel rows. lockObject guards the queue,
 * the point list and the running min/max, because data arrival, point computation and painting all
 * touch them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using CardioPlots.MEA;

class MeaPlot : Plot
{
    private Queue<long> mData;
    private List<Point> points;
    /// <summary>
    /// Running extremes of the column being filled; they persist between NewRawDataSegment calls,
    /// so one column can span several segments.
    /// </summary>
    private long max = long.MinValue;
    private long min = long.MaxValue;
    private long mWindowTime;
    private long mSampleTimeUs;
    private long mScaleVertical;
    private long mWindowSample;
    private long dataCount;
    /// <summary>
    /// Samples per pixel column, computed as AxisXSpan / Tick / Width with integer division. For
    /// example, 500000 / 50 / 500 gives 20. A result of 0 or 1 makes every sample close its own
    /// column.
    /// </summary>
    private long scrolWindow;
    private double granularity;
    private double plotMax;
    private double plotMin;
    private double plotSpan;
    private object lockObject = new object();

    private Pen pen;
    //properties
    public long Tick
    {
        get { return mWindowTime;}
        set { mWindowTime = value; 
            if (Width > 0)
            {
                if (mWindowTime != 0)
                {
                    scrolWindow = mWindowSample / mWindowTime / Width;
                }
            }
        }
    }
    public long SignalConversionFactor
    {
        get { return mSampleTimeUs; }
        set { mSampleTimeUs = value; }
    }
    public long AxisXMin { get; set; }
    public long VerticalScale
    {
        get { return mScaleVertical; }
        // Changing the vertical scale discards queued pairs, so the trace starts again from empty.
        set { mScaleVertical = value;
            lock (lockObject)
            {
                mData.Clear();
            }
        }
    }
    public long AxisXSpan
    {
        get { return mWindowSample; }
        set { mWindowSample = value;
            if (Width > 0)
            {
                if (mWindowTime != 0)
                {
                    scrolWindow = mWindowSample / mWindowTime / Width;
                }
            }
            lock (lockObject)
            {
                mData.Clear();
            }
        }
    }
    public double AxisYMin
    {
        // The getter returns the stored axis minimum (plotMax). plotMin is set to minimum plus
        // span, which is the top of the axis, and ComputePoints measures pixel rows down from it.
        get { return plotMax; }
        set { plotMax = value;
              plotMin = plotMax + plotSpan;
        }
    }
    public double AxisYSpan
    {
        get { return plotSpan; }
        set { 
            plotSpan = value;
            plotMin = plotMax + plotSpan;
            // Pixels per signal unit. For example, AxisYMin -25, span 50 and Height 200 give a top
            // of 25 and a granularity of 4, so a value of 0 maps to row 100, 25 to row 0 and -25
            // to row 200.
            granularity = Height / plotSpan; 

            ComputePoints();
            Invalidate();
        }
    }


    public MeaPlot(int id) : base(id) 
    { 
        Init(); 
    }

    // initialize
    private void Init()
    {
        BackColor = Color.Beige;
        mData = new Queue<long>();
        points = new List<Point>();
    }


    protected override void OnSizeChanged(EventArgs e)
    {
        if (Width > 0)
        {
            if (mWindowTime != 0)
            {
                scrolWindow = mWindowSample / mWindowTime / Width;
            }
        }
        granularity = Height / plotSpan;
        base.OnSizeChanged(e);
    }

    public override string ToString()
    {
        return "MEA Plot line";
    }

    public void SetPlotProperties(Color color, int width)
    {
        // The old pen is disposed only after the new one is in place. No pen exists until this
        // runs, so it must be called before OnPaint has two points to draw.
        Pen oldPen = pen;
        pen = new Pen(color, width);
        if (oldPen != null) oldPen.Dispose();
    }


    public void ClearData()
    {
 
        lock (lockObject)
        {
            mData.Clear();
            points.Clear();
            max = long.MinValue;
            min = long.MaxValue;
        }
        
        this.Invalidate();
    }

    public void NewRawDataSegment(int[] data)
    {
        // With no width there are no columns, so the segment is dropped rather than buffered.
        if (Width == 0)
            return;

        lock(lockObject)
        {
            // Two queue entries (min and max) per pixel column; older pairs are dequeued from the
            // front, which scrolls the trace left.
            int maxSamples = Width * 2;

            foreach (int d in data)
            {
                dataCount++;

                if (d > max) max = d;
                if (d < min) min = d;

                if (dataCount >= scrolWindow)
                {
                    dataCount = 0;
                    // Min is queued before max. ComputePoints relies on that order when it treats
                    // every second entry as the end of a column.
                    mData.Enqueue(min * mSampleTimeUs);
                    mData.Enqueue(max * mSampleTimeUs);

                    max = long.MinValue;
                    min = long.MaxValue;

                    while (mData.Count > maxSamples)
                        mData.Dequeue();
                }
            }
        }
        ComputePoints();
        Invalidate();
    }

    public void NewRawDataSegment(double[] data)
    {
        if (Width == 0)
            return;

        lock (lockObject)
        {
            int maxSamples = Width * 2;

            foreach (double d in data)
            {
                dataCount++;

                // Values are compared as doubles but stored rounded to the nearest long by
                // Convert.ToInt64 before scaling by SignalConversionFactor.
                if (d > max) max = Convert.ToInt64(d);
                if (d < min) min = Convert.ToInt64(d);

                if (dataCount >= scrolWindow)
                {
                    dataCount = 0;
                    mData.Enqueue(min * mSampleTimeUs );
                    mData.Enqueue(max * mSampleTimeUs );

                    max = long.MinValue;
                    min = long.MaxValue;

                    while (mData.Count > maxSamples)
                        mData.Dequeue();
                }
            }
        }
        ComputePoints();
        Invalidate();
    }

    public void NewRawDataSegment(long[] data)
    {
        if (Width == 0)
            return;
 
        lock (lockObject)
        {
            int maxSamples = Width * 2;

            foreach (double d in data)
            {
                dataCount++;

                if (d > max) max = Convert.ToInt64(d);
                if (d < min) min = Convert.ToInt64(d);

                if (dataCount >= scrolWindow)
                {
                    dataCount = 0;
                    // Unlike the int and double overloads, long samples are queued without
                    // multiplying by SignalConversionFactor.
                    mData.Enqueue(min ); 
                    mData.Enqueue(max); 

                    max = long.MinValue;
                    min = long.MaxValue;

                    while (mData.Count > maxSamples)
                        mData.Dequeue();
                }
            }
        }
        ComputePoints();
        Invalidate();
    }

    private void ComputePoints()
    {
        lock (lockObject)
        {
            //list of points to draw
            points.Clear();
            int xType = 0;
            if (mData.Count <= 0)
                return;

            // The trace begins at column 0 at the height of the oldest queued value.
            int y = (int)((plotMin - mData.Peek()) * granularity);
            points.Add(new Point(0, y)); //add first point

            int x = 0;
            foreach (long d in mData)
            {
                int py = (int)((plotMin - d) * granularity);
                x++;
                // Each even count completes a min/max pair, so one column is emitted. If the
                // pair's rows differ, a vertical stroke from min to max is drawn in that column;
                // otherwise a single point is added. DrawLines then joins each column's max to the
                // next column's min.
                if ((x % 2) == 0)
                {
                    if (py - y != 0)
                    {
                        points.Add(new Point(xType, y));
                        points.Add(new Point(xType, py));
                    }
                    else
                    {
                        points.Add(new Point(xType, py));
                    }
                    xType++;
                }
                y = py;
            }
        }
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        base.OnPaint(e);

        Graphics g = e.Graphics;
        lock (lockObject)
        {
            // DrawLines needs at least two points, so an empty or single-point trace paints only
            // the background.
            if (points.Count <= 1) 
                return; // Exit

            g.DrawLines(pen, points.ToArray());
        }
    }
}
