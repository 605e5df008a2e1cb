/// <summary>
/// Holds Huffman decoding data: code entries, binary tree nodes with leaf symbols, and literal and
/// distance tree roots.
/// </summary>
internal struct HuffmanCode
{
    public int Length;
    public int Value;
}

internal sealed class HuffmanNode
{
    internal bool IsLeaf;
    internal ushort Symbol;
    internal HuffmanNode Left;
    internal HuffmanNode Right;
}

internal sealed class HuffmanTables
{
    internal HuffmanNode LiteralTree;
    internal HuffmanNode DistanceTree;
}
