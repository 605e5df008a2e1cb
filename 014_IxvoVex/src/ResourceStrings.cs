/// <summary>
/// Accessor of the string table that the obfuscator hid from readers. The table is not decoded: every string is empty.
/// </summary>
internal static class ResourceStrings
{
    internal static string aaa(int id)
    {
        return string.Empty;
    }

    internal static string Get(int id)
    {
        return string.Empty;
    }

    internal static string GetString(int id)
    {
        return string.Empty;
    }
}
