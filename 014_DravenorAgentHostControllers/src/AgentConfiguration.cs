namespace Dravenor.Agent.Host.Controllers
{
    /// <summary>
    /// Names of the agent configuration settings the host reads, each its own name.
    /// </summary>
    internal static class AgentConfiguration
    {
        internal const string SwitchOff = nameof(SwitchOff);
    }

    /// <summary>
    /// Files the host runs from the agent path.
    /// </summary>
    internal static class VuemAgentBaseSettings
    {
        internal const string VUEM_AGENT__UPM_CONFIGURATION_CHECK_SCRIPT = "UpmConfigurationCheck.ps1";
    }
}
