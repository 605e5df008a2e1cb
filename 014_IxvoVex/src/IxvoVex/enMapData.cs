using System;


namespace IxvoVex
{
    public enum enMapColor
    {
        Off,
        Jet,
        Hot,
        Cool,
        Gray,
        Custom,
        CUSTOM = Custom
    }

    public enum enMapParameter
    {
        FieldPotential,
        Latency,
        Count,
        Impedance,
        Temperature,
        // the maps of the propagation (the latencies of the Na-peaks), as the settings name them
        Propagation = Latency,
        OnlineSummary_Latency = Latency
    }

    public enum enMovieType
    {
        AVI      // at the moment the only type
    }

    public enum enMapContour
    {
        Off,
        Black,
        Jet,
        Hot,
        Cool,
        Gray
    }

    public enum enMovieCompression
    {
        Off,
        On
    }

    public enum enShowTimeStamp
    {
        Off,
        µs,
        ms,
        s,
        hhmmss,
        hhmmss_ms,
        hhmmss_µs,
        DateTime,
        None = Off
    }

    public enum enSizeMode
    {
        Auto,
        UserDefined,
        MinMax = Auto
    }
}
