/// <summary>
/// Pairs a symbol with an integer code; the inflater puts a code length in Code.
/// </summary>
internal struct CodeEntry
{
    public int Symbol;
    public int Code;
}
