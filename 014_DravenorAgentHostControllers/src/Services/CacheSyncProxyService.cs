using System.ServiceModel;
using Dravenor.Common.Data.Agent;
using Dravenor.Common.Data.Contracts;

namespace Dravenor.Agent.Host.Controllers.Services
{
    /// <summary>
    /// The host side of ICacheSyncProxy the cache utility calls: both operations run on the agent
    /// host service.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public class CacheSyncProxyService : ICacheSyncProxy
    {
        private readonly IAgentHostService agentHostService;

        public CacheSyncProxyService(IAgentHostService agentHostService)
        {
            this.agentHostService = agentHostService;
        }

        /// <summary>
        /// The host's cache sync has one form, so a rebuild request runs the same sync.
        /// </summary>
        public bool SynchronizeAndGetReport(out string report, bool reinitialize) => agentHostService.SynchonizeLocalCache(out report);

        public bool RefreshAgentServiceSettings(out string report) => agentHostService.RefreshAgentHostConfiguration(out report);
    }
}
