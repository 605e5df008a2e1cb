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
        Custom
    }

    public enum enMapParameter
    {
        FieldPotential,
        Latency,
        Count,
        Impedance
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
        DateTime
    }

    public enum enSizeMode
    {
        Auto,
        UserDefined
    }
}
