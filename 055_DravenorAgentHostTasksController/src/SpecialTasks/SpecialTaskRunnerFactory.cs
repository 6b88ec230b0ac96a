/*
 * Maps each SpecialTaskType value to a new runner object. Every runner gets the same injected
 * logger and settings, and all but two also get the agent host service. SpecialTaskRunner calls
 * Create once per task and runs the result. A type with no case raises NotSupportedException,
 * which that caller turns into a failed TaskResult.
 */
using Dravenor.Agents.Configuration;
using Dravenor.Common.Data.Agent;
using Dravenor.Utilities.Common;
using Dravenor.Vuem.Common.Libraries;
using System;

namespace Dravenor.Agent.Host.Tasks.Controllers.SpecialTasks
{
    public class SpecialTaskRunnerFactory
    {
        /// <summary>
        /// These dependencies are captured once and handed to every runner this factory builds, so
        /// all runners share the same logger, settings and host service instances.
        /// </summary>
        private readonly ILogger m_logger;
        private readonly IAgentServiceSettings m_agentServiceSettings;
        private readonly IAgentHostService m_agentHostService;

        public SpecialTaskRunnerFactory(ILogger logger, IAgentServiceSettings agentServiceSettings, IAgentHostService agentHostService)
        {
            m_logger = logger;
            m_agentServiceSettings = agentServiceSettings;
            m_agentHostService = agentHostService;
        }

        /// <summary>
        /// Virtual, so a derived factory can return other runners for a type. Each call constructs
        /// a fresh runner, so no runner object is reused from one task to the next.
        /// </summary>
        public virtual ITaskRunner Create(SpecialTaskType specialTaskType)
        {
            switch (specialTaskType)
            {
                case SpecialTaskType.SPECIALTASK_REFRESHCACHE: 
                    return new RefreshCacheTaskRunner(m_logger, m_agentServiceSettings, m_agentHostService);
                case SpecialTaskType.SPECIALTASK_REFRESHSETTINGS:
                    return new RefreshSettingsTaskRunner(m_logger, m_agentServiceSettings, m_agentHostService);
                case SpecialTaskType.SPECIALTASK_UPLOADDATA:
                    return new UploadDataTaskRunner(m_logger, m_agentServiceSettings, m_agentHostService);
                // SilentRefreshTaskRunner and CachedActionsResetTaskRunner take no host service.
                // The silent refresh runner reaches agents through the callback channels in the
                // settings instead.
                case SpecialTaskType.SPECIALTASK_SILENTREFRESH:
                    return new SilentRefreshTaskRunner(m_logger, m_agentServiceSettings);
                case SpecialTaskType.SPECIALTASK_CITRIXSETTINGSRESET:
                    return new ObrotroUpmSettingsResetTaskRunner(m_logger, m_agentServiceSettings, m_agentHostService);
                case SpecialTaskType.SPECIALTASK_MICROSOFTSETTINGSRESET:
                    return new MicrosoftUsvSettingsResetTaskRunner(m_logger, m_agentServiceSettings, m_agentHostService);
                case SpecialTaskType.SPECIALTASK_VMWARESETTINGSRESET:
                    return new VmwarePersonaSettingsResetTaskRunner(m_logger, m_agentServiceSettings, m_agentHostService);
                case SpecialTaskType.SPECIALTASK_HIDDENRESOURCESUPLOAD:
                    return new UpmConfigurationStatusTaskRunner(m_logger, m_agentServiceSettings, m_agentHostService);
                case SpecialTaskType.SPECIALTASK_CACHEDACTIONSRESET:
                    return new CachedActionsResetTaskRunner(m_logger, m_agentServiceSettings);
                case SpecialTaskType.SPECIALTASK_CITRIXOPTIMIZER:
                    return new ObrotroOptimizerProcessTaskRunner(m_logger, m_agentServiceSettings, m_agentHostService);
                case SpecialTaskType.SPECIALTASK_EXECUTETASK:
                    return new ExecutableTaskTaskRunner(m_logger, m_agentServiceSettings, m_agentHostService);
                case SpecialTaskType.SPECIALTASK_APPLICATIONACTIVITYREPORTING:
                    return new ProfileContainerMonitoringTaskRunner(m_logger, m_agentServiceSettings, m_agentHostService);
                // The runner built here still checks the WakeOnLANFeatureToggleEnabled setting
                // itself before sending anything.
                case SpecialTaskType.SPECIALTASK_WakeOnLAN:
                    return new SendWoLMessageTaskRunner(m_logger, m_agentServiceSettings, m_agentHostService);
                // Any value without a case above ends here. The message names the value, so the
                // failed TaskResult built by SpecialTaskRunner shows which type was unsupported.
                default:
                    throw new NotSupportedException($"Unsupported special task type : {specialTaskType}");
            }
        }
    }
}
