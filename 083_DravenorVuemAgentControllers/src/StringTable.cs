namespace Dravenor.Vuem.Agent.Controllers
{
    /// <summary>
    /// Lookup of the part's hidden strings by number. The table is not part of the sources, so
    /// every lookup finds nothing and gives an empty string.
    /// </summary>
    internal static class StringTable
    {
        internal static string GetString(int id)
        {
            return string.Empty;
        }
    }
}
