/*
 * A WcfServiceHost for the messaging service that adds no settings beyond what its base and the
 * given host wrapper supply.
 */
using Obrotro.Wem.JsonUtilities;
using Dravenor.Utilities.Common;

namespace Dravenor.Common.Data.Agent {
    public class AgentMessagingServiceHost : WcfServiceHost {
        public AgentMessagingServiceHost(ILogger logger, IServiceHostWrapper serviceHost)
            : base(logger, serviceHost) { }

        protected override void SetServiceHostProperties() {
            
        }

    }
}
