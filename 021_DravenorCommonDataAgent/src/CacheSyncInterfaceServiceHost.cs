/*
 * Service host that adds no endpoints or properties of its own and leaves all setup to the base
 * class and the supplied service host.
 */
using System.ServiceModel.Description;
using Dravenor.Utilities.Common;

namespace Dravenor.Common.Data.Agent
{
    public class CacheSyncInterfaceServiceHost : WcfServiceHost
    {
        public CacheSyncInterfaceServiceHost(ILogger logger, IServiceHostWrapper serviceHost) : base(logger,
            serviceHost)
        {
        }
        protected override void SetServiceHostProperties()
        {
        }
    }
}
