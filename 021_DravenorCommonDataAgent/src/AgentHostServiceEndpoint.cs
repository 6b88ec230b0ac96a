using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.Xml;
using Obrotro.Wem.Common.Data.Shared;

namespace Dravenor.Common.Data.Agent {
    public static class AgentHostServiceEndpoint {
        public const int DefaultPortForAgentWcfService = 49752;
        private static XmlDictionaryReaderQuotas GetReaderQuotas() {
            var quotas = new XmlDictionaryReaderQuotas();
            quotas.MaxStringContentLength = Int32.MaxValue;
            quotas.MaxArrayLength = Int32.MaxValue;
            quotas.MaxBytesPerRead = Int32.MaxValue;
            quotas.MaxDepth = Int32.MaxValue;
            quotas.MaxNameTableCharCount = Int32.MaxValue;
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
            return new NetTcpBinding(SecurityMode.None) {
                OpenTimeout = TimeSpan.FromMinutes(2),
                CloseTimeout = TimeSpan.FromMinutes(2),
                SendTimeout = TimeSpan.FromMinutes(10),
                ReceiveTimeout = TimeSpan.FromMinutes(10),
                MaxReceivedMessageSize = Int32.MaxValue,
                MaxBufferPoolSize = Int32.MaxValue,
                MaxBufferSize = Int32.MaxValue,
                ReaderQuotas = GetReaderQuotas()
            };
        }

        
    }
}
