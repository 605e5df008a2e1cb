/// <summary>
/// Pairs a BlockType source with a long offset. Without arguments, both take their type's default
/// value, so the offset is zero.
/// </summary>
internal class Sample
{
    public Sample()
    {
        Source = default(BlockType);
        Offset = 0;
    }

    public Sample(BlockType source, long offset = 0)
    {
        Source = source;
        Offset = offset;
    }

    public BlockType Source { get; set; }

    public long Offset { get; set; }
}
