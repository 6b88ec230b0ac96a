namespace Dravenor.Vuem.SelfServices
{
    /// <summary>
    /// Lookup of the designer strings that were hidden from the source. The hidden table is not
    /// part of the code, so a lookup finds nothing and gives an empty string.
    /// </summary>
    internal static class StringResolver
    {
        internal static string GetString(int id)
        {
            return string.Empty;
        }
    }
}
