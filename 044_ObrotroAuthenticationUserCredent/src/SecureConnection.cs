using System;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;

namespace Obrotro.Authentication.UserCredentialServices
{
    /// <summary>
    /// Builds and opens WCF channel factories. Every factory returned is already open, and the
    /// caller owns it and must close or dispose it.
    /// </summary>
    public static class SecureConnection
    {
        /// <summary>
        /// Gets a WCF client connection over HTTP. Requires Active Directory
        /// to resolve the device <code>hostname</code> to a DNS entry
        /// </summary>
        /// <param name="rootUri">The URI of the Host, e.g. http://xma-or-proxy < /code></param>
        /// <param name="endpoint">The Web method to call, e.g. ObrotroMA/AuthenticationAssertion < /code></param>
        /// <param name="credentials"> - Windows credentials.  If null uses the credentials of the current principal</param>
        /// <returns>A WCF channel</returns>
        public static ChannelFactory<T> GetChannelConnection<T>(Uri rootUri, string endpoint, NetworkCredential credentials = null)
        {
            // The SPN "HOST/<host>" is what Kerberos uses to authenticate the server. The address
            // must therefore be a name that resolves to the machine's SPN, not an arbitrary alias.
            var identity = EndpointIdentity.CreateSpnIdentity("HOST/" + rootUri.Host);
            var epUri = new Uri(rootUri, endpoint);
            var endpointAddress = new EndpointAddress(epUri, identity, new AddressHeaderCollection());
            // Wrapping WSHttpBinding in a CustomBinding exposes its transport element, so the size
            // limits below can be set on it.
            var binding = new CustomBinding(new WSHttpBinding(SecurityMode.Message));

            // Due to an AD issue in change Key triggered by the security officer, the FAS Service may need to send up
            // all the CAC certificates in the enrolment scenario, which exceeds the default max message size.
            // Instead of demanding customers to set this value manually, we now just set it very large.
            var maxBufferSize = Configuration.GetWcfMaxReceiveBufferSizeBytes();
            binding.Elements.Find<HttpTransportBindingElement>().MaxReceivedMessageSize = maxBufferSize;
            binding.Elements.Find<HttpTransportBindingElement>().MaxBufferSize = maxBufferSize;
            binding.Elements.Find<HttpTransportBindingElement>().MaxBufferPoolSize = maxBufferSize;
            // This TimeSpan constructor takes seconds only. A timeout configured in the registry
            // above about 24 days still works, because seconds overflow into minutes.
            binding.SendTimeout = new TimeSpan(0, 0, Configuration.GetWcfTimeoutSeconds());

            var endpoints = new ServiceEndpoint(ContractDescription.GetContract(typeof(T)), binding, endpointAddress);
            var channelFactory = new ChannelFactory<T>(endpoints);
            channelFactory.Credentials.SupportInteractive = false;
            // With NTLM disabled, a server without a working Kerberos identity fails instead of
            // falling back to NTLM.
            channelFactory.Credentials.Windows.AllowNtlm = false;
            if (credentials != null)
            {
                channelFactory.Credentials.Windows.ClientCredential = credentials;
            }
            channelFactory.Open();
            return channelFactory;
        }

        /// <summary>
        /// Gets a WCF client connection over Named Pipes or HTTP. If running on localhost, named pipes are used; 
        /// otherwise HTTP is used.
        /// </summary>
        /// <param name="address">The server name</param>
        /// <param name="endpoint">The Web method to call, e.g. ObrotroMA/AuthenticationAssertion < /code></param>
        /// <param name="credentials"> - Windows credentials.  If null uses the credentials of the current principal</param>
        /// <returns>A WCF channel</returns>
        public static ChannelFactory<T> GetRemoteOrLocalChannelConnection<T>(string address, string endpoint, NetworkCredential credentials = null)
        {
            if (IsLocalhost(address))
            {
                return GetLocalHostChannelConnection<T>(endpoint, credentials);
            }

            return GetChannelConnection<T>(BuildServiceRootUri(address), endpoint, credentials);
        }

        /// <summary>
        /// Gets a WCF client connection over Named Pipes. Used when the Client and Server are on the same machine.
        /// </summary>
        /// <param name="endpoint">The Web method to call, e.g. FederatedAuthenticationService < /code></param>
        /// <param name="credentials"> - Windows credentials.  If null uses the credentials of the current principal</param>
        /// <returns>A WCF channel</returns>
        private static ChannelFactory<T> GetLocalHostChannelConnection<T>(string endpoint, NetworkCredential credentials = null)
        {
            // Local named pipes use transport security, and NTLM is allowed here, unlike the HTTP
            // path.
            var binding = new NetNamedPipeBinding(NetNamedPipeSecurityMode.Transport);
            var epUri = BuildLocalhostServiceUri(endpoint);
            var endpointAddress = new EndpointAddress(epUri);
            var endpoints = new ServiceEndpoint(ContractDescription.GetContract(typeof(T)), binding, endpointAddress);
            var maxBufferSize = Configuration.GetWcfMaxReceiveBufferSizeBytes();
            binding.MaxReceivedMessageSize = maxBufferSize;
            binding.MaxBufferSize = maxBufferSize;
            binding.MaxBufferPoolSize = maxBufferSize;
            binding.SendTimeout = new TimeSpan(0, 0, Configuration.GetWcfTimeoutSeconds());
            var channelFactory = new ChannelFactory<T>(endpoints);
            channelFactory.Credentials.SupportInteractive = false;
            channelFactory.Credentials.Windows.AllowNtlm = true;
            if (credentials != null)
            {
                channelFactory.Credentials.Windows.ClientCredential = credentials;
            }
            channelFactory.Open();
            return channelFactory;
        }

        public static bool IsLocalhost(string hostname)
        {
            return "localhost".Equals(hostname, StringComparison.InvariantCultureIgnoreCase);
        }

        public static Uri BuildLocalhostServiceUri(string path)
        {
            var uriBuilder = new UriBuilder {Scheme = "net.pipe", Host = "localhost", Path = path};
            return uriBuilder.Uri;
        }

        /// <summary>
        /// The address may carry a port, as in "host:8080". A malformed value throws
        /// UriFormatException, which ValidateAddress depends on.
        /// </summary>
        public static Uri BuildServiceRootUri(string addressAndOptionalPort)
        {
            return new Uri("http://" + addressAndOptionalPort);
        }
    }
}
