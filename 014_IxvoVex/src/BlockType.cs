internal enum BlockType
{
    Stored,
    Fixed,
    Dynamic,

    // MapCreator tags the samples Measured/Interpolated, MapRenderer draws them as Peak/Valley; Stored (0) is no data.
    Measured = Fixed,
    Interpolated = Dynamic,
    Peak = Measured,
    Valley = Interpolated
}
