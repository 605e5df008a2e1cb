internal enum BlockType
{
    Stored,
    Fixed,
    Dynamic
}
