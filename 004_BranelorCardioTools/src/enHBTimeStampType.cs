namespace Branelor.CardioTools
{
    /// <summary>
    /// TimeStampType is used to distinguish R-waves
    /// </summary>
    public enum enHBTimeStampType
    {
        Minimum = 0,    // first segment min towards threshold level
        Maximum = 1,    // first segment max towards threshold level
        MaxSlope = 2,   // max slope towards threshold level

        // names the settings and results files use
        MinAmp = Minimum,
        MaxAmp = Maximum,
        Max = Maximum,
        Slope = MaxSlope
    }
}
