namespace Branelor.CardioTools
{
    /// <summary>
    /// defines a detection mode for heartbeat detections, i.e. how the detection
    /// should determine the current max or min inside a signal.
    /// </summary>
    public enum enHBDetectMode
    {
        UserDefinedThreshold = 0,
        SignalDefinedThreshold = 1,

        // names the settings files and dialogs use
        FixedAmplitude = UserDefinedThreshold,
        NoTCalc = UserDefinedThreshold,
        StandardDeviation = SignalDefinedThreshold
    };
}
