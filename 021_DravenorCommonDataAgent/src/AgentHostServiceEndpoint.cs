/*
 * Builds the IAgentWcfService endpoint as a net.tcp address on the local machine name at a port
 * chosen by the caller. The caller can use DefaultPortForAgentWcfService, which is 49752. The
 * binding keeps incoming messages small but gives calls long timeouts.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.Xml;
using Obrotro.Wem.Common.Data.Shared;

namespace Dravenor.Common.Data.Agent {
    public static class AgentHostServiceEndpoint {
        public const int DefaultPortForAgentWcfService = 49752;
        // The host only reads requests (an int or two dates), so WCF's default quotas hold them;
        // the large JSON replies are written, not read, on this side.
        private static XmlDictionaryReaderQuotas GetReaderQuotas() {
            var quotas = new XmlDictionaryReaderQuotas();
            quotas.MaxStringContentLength = 8192;
            quotas.MaxArrayLength = 16384;
            quotas.MaxBytesPerRead = 4096;
            quotas.MaxDepth = 32;
            quotas.MaxNameTableCharCount = 16384;
            return quotas;
        }

        public static ServiceEndpoint Create(int port) {
            ContractDescription contract = ContractDescription.GetContract(typeof (IAgentWcfService));

            var serviceEndpoint = new ServiceEndpoint(contract);

            var addressURI = new UriBuilder(Uri.UriSchemeNetTcp, Environment.MachineName, port);

            serviceEndpoint.Address = new EndpointAddress(addressURI.ToString());
            serviceEndpoint.Binding = (Binding) GetDefaultBinding();
            return serviceEndpoint;
        }

        public static NetTcpBinding GetDefaultBinding() {
            // In buffered mode, MaxBufferSize must equal MaxReceivedMessageSize, so both are
            // 65536. Any incoming message over 64 KB is rejected. The 2 minute open and close
            // timeouts and 10 minute send and receive timeouts bound each call.
            return new NetTcpBinding(SecurityMode.None) {
                OpenTimeout = TimeSpan.FromMinutes(2),
                CloseTimeout = TimeSpan.FromMinutes(2),
                SendTimeout = TimeSpan.FromMinutes(10),
                ReceiveTimeout = TimeSpan.FromMinutes(10),
                MaxReceivedMessageSize = 65536,
                MaxBufferPoolSize = Int32.MaxValue,
                MaxBufferSize = 65536,
                ReaderQuotas = GetReaderQuotas()
            };
        }

        
    }
}
