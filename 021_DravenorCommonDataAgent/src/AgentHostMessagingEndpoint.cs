/*
 * Builds the WCF service endpoint for IAgentMessaging on a local named pipe. The pipe name comes
 * from PipeName4Messaging, the same name AgentMessagingClient connects to.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using Obrotro.Wem.Common.Data;
using Obrotro.Wem.JsonUtilities;
using Dravenor.Common.Data.Contracts;

namespace Dravenor.Common.Data.Agent
{
    public static class AgentHostMessagingEndpoint
    {
      
        public static ServiceEndpoint Create()
        {
            ContractDescription contract = ContractDescription.GetContract(typeof(IAgentMessaging));

            var serviceEndpoint = new ServiceEndpoint(contract);

            var pipename = StringObfuscator.Decrypt(AgentServicesSetupInfo.PipeName4Messaging);

            var addressURI = new UriBuilder(Uri.UriSchemeNetPipe, Environment.MachineName, -1, pipename);

            serviceEndpoint.Address = new EndpointAddress(addressURI.ToString());
            serviceEndpoint.Binding = (Binding)GetDefaultBinding();
            return serviceEndpoint;
        }

        public static NetNamedPipeBinding GetDefaultBinding()
        {
            // ReceiveTimeout of TimeSpan.MaxValue keeps an idle session open without limit.
            // MaxConnections allows up to 1024 connections on the pipe. The client sets the same
            // receive timeout.
            return new NetNamedPipeBinding()
                       {
                           ReceiveTimeout = TimeSpan.MaxValue,
                           MaxConnections = 1024
                       };
        }
    }
}
