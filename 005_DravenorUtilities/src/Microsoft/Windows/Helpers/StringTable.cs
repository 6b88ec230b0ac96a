namespace Dravenor.Utilities.Microsoft.Windows.Helpers
{
    /// <summary>
    /// Lookup of the library's hidden strings by number. The table is not part of the sources, so
    /// every lookup finds nothing.
    /// </summary>
    internal static class StringTable
    {
        internal static string bs(int id)
        {
            return null;
        }
    }
}
