/*
 * Names the kinds of special task that can be requested; None, being zero, is the default value.
 */
using System;

namespace Dravenor.Common.Data.Tasks.Special
{
    [Serializable]
    public enum SpecialTaskType
    {
        None,
        RefreshCache,
        RefreshSettings,
        UploadData,
        WorkspaceAgentsSilentRefresh,
        ObrotroUpmSettingsReset,
        MicrosoftUsvSettingsReset,
        VmwarePersonaSettingsReset,
        RefreshUPMConfigurationStatus,
        CachedActionsReset,
        ObrotroOptimizerProcess,
        SendWoLMessage,
        /// <summary>
        /// Members take implicit sequential values, so inserting one earlier renumbers every member
        /// after it.
        /// </summary>
        ProfileContainerMonitoringStatus
    }
}
