namespace Dravenor.Common.Data.Agent.Proxy
{
    /// <summary>
    /// The texts of the part's messages.
    /// </summary>
    internal static class Resources
    {
        internal static string ERROR_AGENT_PROCESS_TRACKER_NOT_INITIALIZED => "The user process event manager is not initialized.";
    }
}
