namespace Dravenor.Agents.Configuration
{
    /// <summary>
    /// Current-user registry roots under which the agent keeps per-user action data, relative to HKCU.
    /// </summary>
    public class RegistryRoots
    {
        public string CurrentUserVuemRootKey = @"SOFTWARE\Dravenor\Vuem";
        public string CurrentUserRapRootKey = @"SOFTWARE\Dravenor\Vuem\Rap";
    }
}
