/*
 * Builds the WCF service endpoint for the ICacheSyncProxy contract. Its address is a net.pipe URI
 * on the local machine, with the path taken from the Decrypt result for PipeName4CacheSync, and it
 * uses a NetNamedPipeBinding with default settings.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using Obrotro.Wem.Common.Data;
using Obrotro.Wem.JsonUtilities;
using Dravenor.Common.Data.Contracts;

namespace Dravenor.Common.Data.Agent {
    public class AgentHostCacheSyncEndpoint {
        public AgentHostCacheSyncEndpoint() {
        }

        public static ServiceEndpoint Create() {
            ContractDescription contract = ContractDescription.GetContract(typeof (ICacheSyncProxy));

            var serviceEndpoint = new ServiceEndpoint(contract);

            string pipeId = StringObfuscator.Decrypt(AgentServicesSetupInfo.PipeName4CacheSync);

            var addressURI = new UriBuilder(Uri.UriSchemeNetPipe, Environment.MachineName, -1, pipeId);

            serviceEndpoint.Address = new EndpointAddress(addressURI.ToString());
            serviceEndpoint.Binding = (Binding) GetDefaultBinding();
            return serviceEndpoint;
        }

        /// <summary>
        /// Each call returns a new binding, so a caller can change it without touching other
        /// endpoints.
        /// </summary>
        public static NetNamedPipeBinding GetDefaultBinding() {
            return new NetNamedPipeBinding();
        }
    }
}
