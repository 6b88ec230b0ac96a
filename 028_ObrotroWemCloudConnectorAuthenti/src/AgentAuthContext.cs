/*
 * Defines the authentication context that a WCF service returns from GetAccessToken, with IsValid
 * checking that every field is set and the server name is a DNS host name.
 */
using System;
using System.Runtime.Serialization;
using System.ServiceModel;



namespace Obrotro.Wem.Cloud.Connector.Authentication.Common
{
    /// <summary>
    /// Data contract for connector authentication context.
    /// </summary>
    [DataContract]
    public class ConnectorAuthContext
    {
        [DataMember]
        public string RemoteServerFQDN { get; set; }

        [DataMember]
        public string RemoteServerAddress { get; set; }

        [DataMember]
        public string CustomerId { get; set; }

        [DataMember]
        public string AgentIdentity { get; set; }

        [DataMember]
        public string Forest { get; set; }

        [DataMember]
        public string ServiceKey { get; set; }

        public bool IsValid
        {
            get
            {
                // An IP address in RemoteServerFQDN fails this check, because CheckHostName
                // reports it as IPv4 or IPv6 rather than Dns; null or empty gives Unknown.
                // RemoteServerAddress only has to be non-empty.
                return (Uri.CheckHostName(RemoteServerFQDN) == UriHostNameType.Dns &&
                    !String.IsNullOrEmpty(RemoteServerAddress) &&
                    !String.IsNullOrEmpty(CustomerId) &&
                    !String.IsNullOrEmpty(AgentIdentity) &&
                    !String.IsNullOrEmpty(Forest) && 
                    !String.IsNullOrEmpty(ServiceKey));
            }
        }
    }

    /// <summary>
    /// Service interface to expose agent authentication.
    /// </summary>
    [ServiceContract(SessionMode = SessionMode.Required)]
    public interface IConnectorAuthContract
    {
        /// <summary>
        /// SessionMode.Required on the contract means the hosting binding must support sessions.
        /// </summary>
        [OperationContract]
        ConnectorAuthContext GetAccessToken(string service);
    }
}
