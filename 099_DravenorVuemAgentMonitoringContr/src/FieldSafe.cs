namespace Dravenor.Vuem.Agent.Monitoring.Controllers
{
    /// <summary>
    /// Names of agent registry values read by the monitoring controllers.
    /// </summary>
    internal static class FieldSafe
    {
        /// <summary>
        /// Under VuemValues.VuemRootAgentsRegPath: the most process monitoring (and optimization)
        /// entries one usage report is built from.
        /// </summary>
        public const string VuemAgentRegDefaultMaxMonitoringEntries = "MaxMonitoringEntries";
    }
}
