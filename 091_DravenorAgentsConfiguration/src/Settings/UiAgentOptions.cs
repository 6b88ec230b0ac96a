using Dravenor.Utilities.Utils;

namespace Dravenor.Agents.Configuration.Settings

{
    /// <summary>
    /// Exposes some policy settings that the ui must act upon.
    /// </summary>
    public class UiAgentOptions : BaseSettings<Dravenor.Vuem.Common.Libraries.VUEMAgentConfigurationSetting>
    {

        /// <summary>
        /// Constructor
        /// </summary>
        public UiAgentOptions()
        {
        }

        /// <summary>
        /// Gets the status for AgentExitForAdminsOnly.
        /// </summary>
        public bool AgentExitForAdminsOnly => GetBooleanValue(this[nameof(Dravenor.Vuem.Common.Libraries.VUEMAgentConfigurationSetting.AgentExitForAdminsOnly)]);

        /// <summary>
        /// Gets the status for AgentAllowUserManagePrinters.
        /// </summary>
        public bool AgentAllowUsersToManagePrinters => GetBooleanValue(this[nameof(Dravenor.Vuem.Common.Libraries.VUEMAgentConfigurationSetting.AgentAllowUsersToManagePrinters)]);

        /// <summary>
        /// Gets the status for AgentAllowUserToManageApplications.
        /// </summary>
        public bool AgentAllowUsersToManageApplications => GetBooleanValue(this[nameof(Dravenor.Vuem.Common.Libraries.VUEMAgentConfigurationSetting.AgentAllowUsersToManageApplications)]);

        /// <summary>
        /// Gets the stats for AgentAllowUserResetCachedActions.
        /// </summary>
        public bool AgentAllowUsersToResetCachedActions => GetBooleanValue(this[nameof(Dravenor.Vuem.Common.Libraries.VUEMAgentConfigurationSetting.AgentAllowUsersToResetCachedActions)]);

        /// <summary>
        /// Gets the status AgentEnableApplicationsShortcuts
        /// </summary>
        public bool AgentEnableApplicationsShortcuts => GetBooleanValue(this[nameof(Dravenor.Vuem.Common.Libraries.VUEMAgentConfigurationSetting.AgentEnableApplicationsShortcuts)]);

        /// <summary>
        /// Gets the status AgentPreventExitForAdmins
        /// </summary>
        public bool AgentPreventExitForAdmins => GetBooleanValue(this[nameof(Dravenor.Vuem.Common.Libraries.VUEMAgentConfigurationSetting.AgentPreventExitForAdmins)]);

        /// <summary>
        /// Gets the stats DisableAdministrativeRefreshFeedback
        /// </summary>
        public bool DisableAdministrativeRefreshFeedback => GetBooleanValue(this[nameof(Dravenor.Vuem.Common.Libraries.VUEMAgentConfigurationSetting.DisableAdministrativeRefreshFeedback)]);
    }
}
