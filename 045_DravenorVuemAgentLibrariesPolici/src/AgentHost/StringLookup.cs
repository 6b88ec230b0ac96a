namespace Dravenor.Vuem.Agent.Libraries.Policies.Controllers.AgentHost
{
    /// <summary>
    /// The controllers keep their setting names, registry paths and messages in a hidden string
    /// table, read by number. That table is not part of the sources, so a lookup finds nothing and
    /// yields an empty string.
    /// </summary>
    internal static class StringLookup
    {
        public static string bg(int id) => string.Empty;

        public static string Get(int id) => string.Empty;
    }
}
