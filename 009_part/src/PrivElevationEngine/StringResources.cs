namespace Wem.PrivElevationEngine
{
    /// <summary>
    /// The engine's hidden string table, looked up by number. Its contents are not part of the
    /// source, so a lookup finds nothing.
    /// </summary>
    public static class StringResources
    {
        public static string gp(int id)
        {
            return string.Empty;
        }
    }
}
