namespace Dravenor.Vuem.Agent.Kiosk.Controller
{
    /// <summary>
    /// The kiosk classes keep their messages, control names, registry paths and process names in a
    /// hidden string table, read by number. That table is not part of the sources, so a lookup finds
    /// nothing and yields an empty string.
    /// </summary>
    internal static class StringLookup
    {
        public static string GetString(int id) => string.Empty;
    }
}
