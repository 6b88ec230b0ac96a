using System;
using Dravenor.Common.Data.Agent;
using Dravenor.Utilities.Common;

namespace Dravenor.Vuem.Agent.Libraries.Policies.Controllers.Agent
{
    /// <summary>
    /// Hands a setting that needs the host's rights to the agent host service over the agent
    /// proxy pipe; the service applies it to the session user.
    /// </summary>
    public class PolicyExecutor
    {
        private readonly ILogger _logger;

        public PolicyExecutor(ILogger logger)
        {
            _logger = logger;
        }

        public bool ProcessUsvSetting(string settingName) => Execute(proxy => proxy.ProcessUsvSetting(settingName));

        public bool ProcessEnvironmentalSetting(string settingName) => Execute(proxy => proxy.ProcessEnvironmentalSetting(settingName));

        public bool ProcessSystemUtilitiesSetting(string settingName) => Execute(proxy => proxy.ProcessSystemUtilitiesSetting(settingName));

        private bool Execute(Func<AgentProxyClient, bool> request)
        {
            var agentProxyClient = new AgentProxyClient(_logger);
            try
            {
                agentProxyClient.Open();
                return request(agentProxyClient);
            }
            finally
            {
                agentProxyClient.Close();
            }
        }
    }
}
