namespace Dravenor.Vuem.Agent.Libraries.Tasks.Controllers
{
    /// <summary>
    /// Lookup of the controllers' hidden texts by number. Nothing is decoded: every lookup finds
    /// nothing and gives an empty text.
    /// </summary>
    internal static class LogMessages
    {
        internal static string ea(int id)
        {
            return string.Empty;
        }
    }
}
