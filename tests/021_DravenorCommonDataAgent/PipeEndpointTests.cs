/*
 * Checks that each named-pipe client of the session agent is built with the same address as the
 * host endpoint created for its contract. The client's address is read from a private
 * EndPointAddress field through reflection.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Description;
using Dravenor.Common.Data;
using Dravenor.Common.Data.Agent;
using Dravenor.Common.Data.Contracts;
using Xunit;

namespace Tests.DravenorCommonDataAgent
{
    public class PipeEndpointTests
    {
        /// <summary>
        /// A private field declared on the base class is not found through the derived type, so the
        /// lookup uses BaseType.
        /// </summary>
        private static Uri ClientAddress(object client) =>
            ((EndpointAddress)client.GetType().BaseType.GetField("EndPointAddress", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(client)).Uri;

        // Each pipe client of the session agent connects where the agent host service's endpoint
        // for the same contract listens.
        [Fact]
        public void PipeClientsAddressTheHostEndpoints()
        {
            Assert.Equal(AgentHostProxyEndpoint.Create().Address.Uri, ClientAddress(new AgentProxyClient(null)));
            Assert.Equal(AgentHostCacheSyncEndpoint.Create().Address.Uri, ClientAddress(new CacheSyncInterfaceClient(null)));
            Assert.Equal(AgentHostMessagingEndpoint.Create().Address.Uri, ClientAddress(new AgentMessagingClient(null, new InstanceContext(new object()))));
            Assert.IsType<NetNamedPipeBinding>(AgentHostProxyEndpoint.Create().Binding);
        }
    }
}
