namespace Dravenor.Common.Data.Agent.Proxy
{
    /// <summary>
    /// Lookup of the processors' hidden strings by number. The table is not part of the sources,
    /// so every lookup finds nothing.
    /// </summary>
    internal static class ResourceStringCache
    {
        public static string GetString(int id)
        {
            return string.Empty;
        }
    }
}
