namespace IxvoVex
{
    public enum enAutoScaleMode
    {
        Auto,
        Fixed,
        // Global and PerMap scale each map to its own measured minimum and maximum
        Global = Auto,
        PerMap = Auto,
        Advanced = Fixed
    }
}
