namespace Branelor.CardioTools
{
    /// <summary>
    /// Criteria for detecting  T-waves (also called "repolarizations").
    /// </summary>
    public enum enTDetectionTarget
    {
        GlobalExtremum = 0,     // determines global minimum or global maximum
        GlobalMax = 1,          // determines global maximum
        GlobalMin = 2,          // determines global minimum
        LatestDetection = 3,    // either LatestMax or LatestMin , depending on detected type
        LatestMax = 4,          // the last detected maximum (after the R-wave)
        LatestMin = 5,          // the last detected minimum (after the R-wave)

        Negative = GlobalMin,   // name the settings files use
    }
}
