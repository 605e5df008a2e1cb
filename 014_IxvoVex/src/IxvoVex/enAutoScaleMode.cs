namespace IxvoVex
{
    public enum enAutoScaleMode
    {
        Auto,
        Fixed
    }
}
