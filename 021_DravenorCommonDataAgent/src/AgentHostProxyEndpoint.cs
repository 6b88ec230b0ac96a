/*
 * Builds the IAgentProxy service endpoint on a local named pipe named from PipeName4AgentProxy.
 * Its binding is tuned for large messages: the size limits and XML reader quotas are raised to
 * Int32.MaxValue, and send and receive get longer timeouts.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.Xml;
using Obrotro.Wem.Common.Data;
using Obrotro.Wem.JsonUtilities;
using Dravenor.Common.Data.Contracts;

namespace Dravenor.Common.Data.Agent
{
    public static class AgentHostProxyEndpoint {
        /// <summary>
        /// Raising every reader quota to Int32.MaxValue stops the XML reader from rejecting long
        /// strings, large arrays or deep nesting in big messages. Default quotas would fault those
        /// messages even when the message size limit allows them.
        /// </summary>
        private static XmlDictionaryReaderQuotas GetQuotas() {
            var quotas = new XmlDictionaryReaderQuotas();
            quotas.MaxStringContentLength = Int32.MaxValue;
            quotas.MaxArrayLength = Int32.MaxValue;
            quotas.MaxBytesPerRead = Int32.MaxValue;
            quotas.MaxDepth = Int32.MaxValue;
            quotas.MaxNameTableCharCount = Int32.MaxValue;
            return quotas;
        }
        public static ServiceEndpoint Create()
        {
            var contract = ContractDescription.GetContract(typeof(IAgentProxy));
            var serviceEndpoint = new ServiceEndpoint(contract);

            
            string pipeId = StringObfuscator.Decrypt(AgentServicesSetupInfo.PipeName4AgentProxy);

            var addressURI = new UriBuilder(Uri.UriSchemeNetPipe, Environment.MachineName, -1, pipeId);
           
			serviceEndpoint.Address = new EndpointAddress(addressURI.ToString());
            serviceEndpoint.Binding = (Binding)GetDefaultBinding();
            return serviceEndpoint;
        }

        public static NetNamedPipeBinding GetDefaultBinding() {
            // Open and close calls get 1 minute, while each send and receive gets 10 minutes. In
            // buffered mode WCF requires MaxBufferSize to equal MaxReceivedMessageSize, so both
            // are set to Int32.MaxValue together.
            return new NetNamedPipeBinding() {
                OpenTimeout = TimeSpan.FromMinutes(1),
                CloseTimeout = TimeSpan.FromMinutes(1),
                SendTimeout = TimeSpan.FromMinutes(10),
                ReceiveTimeout = TimeSpan.FromMinutes(10),
                MaxReceivedMessageSize = Int32.MaxValue,
                MaxBufferPoolSize = Int32.MaxValue,
                MaxBufferSize = Int32.MaxValue,
                MaxConnections = 1024,
                ReaderQuotas = GetQuotas()
            };
        }
    }
}
