/*
 * Draws one MEA channel as a filled circle whose opacity fades from AlphaMax down to AlphaMin
 * after each UpdateData call, with a 2px border drawn while SelectedSelect is on. A WinForms Timer
 * drives the fade: UpdateData resets the step counter and starts the timer, and each tick rebuilds
 * the brush with a lower alpha and repaints until AlphaStep steps have passed. AlphaStep and
 * AlphaPeriod together set the timer interval, and m_Delta, the alpha drop per step, is recomputed
 * whenever the range or step count changes. Set fixes the brush at full or minimum alpha without
 * any fade.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using CardioPlots.MEA;

class PlotMEA : Plot
{
    private int m_Min = 50;
    private int m_Max = 150;
    private bool m_Border = false;
    private Color m_Color = Color.DarkGray;
    /// <summary>
    /// Created in the constructor before Init, because the AlphaStep and AlphaPeriod setters write
    /// its Interval.
    /// </summary>
    private Timer m_Timer;
    private int m_TimerMS;
    private int m_TimerStep;
    private int m_CurrentStep = 0;
    /// <summary>
    /// Alpha drop per tick, (AlphaMax - AlphaMin) / AlphaStep; with the defaults 50, 150 and 3 that
    /// is about 33.3.
    /// </summary>
    private double m_Delta;
    private SolidBrush mBrush;
    private Rectangle mEllipse;

    public Color SelectedColor { get; set; } = Color.Black;
    public Color LabelColor { set { LabelBrush = new SolidBrush(value); } }
    public Color BorderColor
    {
        set
        {
            m_Color = value;
            // The new color takes effect at AlphaMin opacity straight away.
            mBrush = new SolidBrush(Color.FromArgb(m_Min, m_Color));
        }
        get
        {
            return m_Color;
        }
    }
    public bool SelectedSelect
    {
        set
        {
            m_Border = value;
        }
        get
        {
            return m_Border;
        }
    }
    public int AlphaMin
    {
        set
        {
            m_Min = value;
            m_Delta = (m_Max - m_Min)/(double)m_TimerStep;
        }
        get
        {
            return m_Min;
        }
    }
    public int AlphaMax
    {
        set
        {
            m_Max = value;
            m_Delta = (m_Max - m_Min) / (double)m_TimerStep;
        }
        get
        {
            return m_Max;
        }
    }
    public int AlphaStep
    {
        set
        {
            // Values of 0 or below are ignored, which keeps the divisions by m_TimerStep here and
            // in the other setters from dividing by zero.
            if (value > 0)
            {
                m_TimerStep = value;
                // During Init, AlphaStep is set before AlphaPeriod, so m_TimerMS is still 0 and
                // the interval is left for AlphaPeriod to set.
                if (m_TimerMS != 0) 
                    m_Timer.Interval = (int)(m_TimerMS/m_TimerStep);
                m_Delta = (m_Max - m_Min) / (double)m_TimerStep;
            }
        }
        get
        {
            return m_TimerStep;
        }
    }
    public int AlphaPeriod
    {
        set
        {
            if (value > 0)
            {
                m_TimerMS = value;
                // The period is spread over the steps: 150ms over 3 steps gives a 50ms tick
                // interval.
                m_Timer.Interval = (int)(m_TimerMS / m_TimerStep);
            }
        }
        get
        {
            return m_TimerMS;
        }
    }
    public PlotMEA(int id) : base(id)
    {
        m_Timer = new Timer();
        m_Timer.Tick += TimerTick;
        Init();
    }
    private void Init()
    {
        // The first brush is red rather than BorderColor; it stays red until Set, UpdateData or
        // BorderColor replaces it.
        mBrush = new SolidBrush(Color.Red);

        AlphaStep = 3;
        mEllipse = new Rectangle();
        AlphaPeriod = 150; // 150ms
    }

    public void Set(bool enabled)
    {
        if (mBrush != null) mBrush.Dispose();
        if (enabled)
            mBrush = new SolidBrush(Color.FromArgb(m_Max, m_Color));
        else
            mBrush = new SolidBrush(Color.FromArgb(m_Min, m_Color));
        Invalidate();
    }
    public void UpdateData()
    {
        m_CurrentStep = 0;
        // Step 0, so the circle starts fully at AlphaMax before fading.
        int alpha = m_Max - (int)(m_Delta * m_CurrentStep);
        if (mBrush != null) mBrush.Dispose();
        mBrush = new SolidBrush(Color.FromArgb(alpha, m_Color));
        Invalidate();
        m_Timer.Start();
    }
    private void TimerTick(object sender, EventArgs e)
    {
        m_CurrentStep++;
        // With the defaults, ticks 1 to 3 give alpha of about 117, 84 and then back near AlphaMin
        // (50); tick 4 exceeds the step count and stops the timer.
        if (m_CurrentStep <= m_TimerStep)
        {
            int alpha = m_Max - (int)(m_Delta * m_CurrentStep);
            if (mBrush != null) mBrush.Dispose();
            mBrush = new SolidBrush(Color.FromArgb(alpha, m_Color));
            Invalidate();
        }
        else
        {
            m_Timer.Stop();
        }
    }
    protected override void OnPaint(PaintEventArgs e)
    {
        base.OnPaint(e);

        e.Graphics.FillEllipse(mBrush, mEllipse);
        if (m_Border)
        {
            Pen pen = new Pen(SelectedColor, 2); //Stroke of 2px
            e.Graphics.DrawEllipse(pen, mEllipse);
            pen.Dispose();
        }
    }
    protected override void OnSizeChanged(EventArgs e)
    {
        base.OnSizeChanged(e);

        int size;
        // The circle is a square fitted to the smaller dimension minus that axis's padding, then
        // centred. For example, Width 40 and Height 60 with left and right padding of 5 give size
        // 30 at (5, 15).
        if (Width < Height)
            size = Width - PaddingControls.Left - PaddingControls.Right;
        else
            size = Height - PaddingControls.Top - PaddingControls.Bottom;

        mEllipse = new Rectangle((Width - size)/2, (Height - size)/2, size, size);
    }
}
