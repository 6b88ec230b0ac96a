/*
 * Builds the WCF endpoint for the IAgentWcfService contract at net.tcp on the local machine name
 * and a caller-given port. Create attaches the binding from GetDefaultBinding, which takes its
 * reader quotas from GetDefaultQuotas, so every endpoint made here shares the same timeouts and
 * size limits.
 */
using System;
using System.Xml;
using System.ServiceModel;
using System.ServiceModel.Description;

using Obrotro.Wem.Common.Data.Shared;

namespace Dravenor.Common.Data.Contracts
{
    public static class AgentServiceEndpoint
    {
        public static ServiceEndpoint Create( int port )
        {
            // create the endpoint for IAgentWcfService contract
            ServiceEndpoint serviceEndpoint = new ServiceEndpoint( ContractDescription.GetContract( typeof( IAgentWcfService ) ) );

            // UriBuilder adds the scheme, host and port, so port 49752 gives a net.tcp URI for
            // this machine name on port 49752 with a root path.
            string addr = new UriBuilder( Uri.UriSchemeNetTcp, Environment.MachineName, port ).ToString();

            serviceEndpoint.Address = new EndpointAddress( addr );

            serviceEndpoint.Binding = GetDefaultBinding();

            return serviceEndpoint;
        }

        public static NetTcpBinding GetDefaultBinding()
        {
            // SecurityMode.None turns off transport and message security. Open and close get 2
            // minutes, while send and receive get 10 minutes. Message and buffer size limits are
            // raised to Int32.MaxValue so large replies are not rejected by the default limits.
            return new NetTcpBinding( SecurityMode.None )
            {
                OpenTimeout = TimeSpan.FromMinutes( 2 ),
                CloseTimeout = TimeSpan.FromMinutes( 2 ),
                SendTimeout = TimeSpan.FromMinutes( 10 ),
                ReceiveTimeout = TimeSpan.FromMinutes( 10 ),
                MaxReceivedMessageSize = Int32.MaxValue,
                MaxBufferPoolSize = Int32.MaxValue,
                MaxBufferSize = Int32.MaxValue,
                ReaderQuotas = GetDefaultQuotas()
            };
        }

        /// <summary>
        /// Default quota settings for the binding.
        /// </summary>
        private static XmlDictionaryReaderQuotas GetDefaultQuotas()
        {
            // Every reader quota is set to Int32.MaxValue, so long strings, large arrays and deep
            // nesting do not trip the XML reader limits.
            return new XmlDictionaryReaderQuotas
            {
                MaxStringContentLength = Int32.MaxValue,
                MaxArrayLength = Int32.MaxValue,
                MaxBytesPerRead = Int32.MaxValue,
                MaxDepth = Int32.MaxValue,
                MaxNameTableCharCount = Int32.MaxValue
            };
        }

        public const int DefaultPortForAgentWcfService = 49752; 
    }
}
