/// <summary>
/// Stands where the code's hidden strings were looked up by number. Their table is not part of
/// the sources, so a lookup finds nothing and returns null.
/// </summary>
internal static class ResourceStrings
{
    internal static string Lookup(int id)
    {
        return null;
    }
}
