/*
 * Gives the agent broker its own host type; all behaviour comes from the base host, which receives
 * every constructor argument unchanged.
 */
using Dravenor.Utilities.Common;

namespace Dravenor.Common.Data
{
    public class AgentBrokerWcfHost : BaseBrokerWcfServiceHost, IAgentBrokerWcfHost, IWcfServiceHost
    {
        public AgentBrokerWcfHost(ILogger logger, IServiceHostWrapper serviceHost, PortChecker portChecker)
            : base(logger, serviceHost, portChecker)
        {
        }
    }
}
