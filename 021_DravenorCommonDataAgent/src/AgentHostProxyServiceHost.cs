/*
 * A WcfServiceHost for the agent proxy that uses the logger and host wrapper it is given and sets
 * no host properties of its own.
 */
using System.ServiceModel;
using Obrotro.Wem.JsonUtilities;
using Dravenor.Utilities.Common;

namespace Dravenor.Common.Data.Agent
{
    public class AgentHostProxyServiceHost : WcfServiceHost
    {
        public AgentHostProxyServiceHost(ILogger logger, IServiceHostWrapper serviceHost)
            : base(logger, serviceHost) { }

        protected override void SetServiceHostProperties()
        {
            
        }

    }
}
