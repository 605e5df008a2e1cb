namespace Branelor.CardioTools
{
    /// <summary>
    /// defines a mode for the detection of minima and maxima within heartbeats
    /// </summary>
    public enum enHBMinMaxMode
    {
        Local = 0,
        Global = 1,

        // name the settings files use for the detector's default
        TwentyPercent = Global
    }
}
