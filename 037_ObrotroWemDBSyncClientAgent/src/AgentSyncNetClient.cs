/*
 * Wraps a WCF channel to the agent cache sync service and manages its whole lifecycle. Open picks
 * the cloud or on-premises path from Options.Cloud, builds the service address, creates a channel
 * from the one ChannelFactory made in the constructor, and starts a session on it. On-premises it
 * tries Kerberos with a fixed SPN and falls back to NTLM when security negotiation fails. In the
 * cloud it first gets an auth context, from a cloud connector or from the FMA trust helper, and
 * sends its fields as the session token. CloseChannel ends the session only if one was started,
 * then closes or aborts the channel and clears _channel and _sessionStarted; Dispose does this
 * before closing the factory.
 */
namespace Obrotro.Wem.DBSync.Client.Agent
{
    using System;
    using System.Linq;
    using System.ServiceModel;
    using System.ServiceModel.Security;
    using Obrotro.Wem.Cloud.Connector.Authentication.Common;
    using Obrotro.Wem.DBSync.Common.Logging;
    using Obrotro.Wem.DBSync.Contract;

    using Dravenor.Common.Data;

    internal class AgentSyncNetClient : IDisposable
    {
        /// <summary>
        /// Service name sent to the connector when asking for an access token. It is separate from
        /// the path used to build service URLs.
        /// </summary>
        private const string AgentCacheSyncServiceName = "AgentLocalCacheSyncService/service";
        /// <summary>
        /// Path added to the host in the net.tcp and connector https addresses, and passed to the
        /// FMA trust helper, which returns the URL itself.
        /// </summary>
        private const string AgentCacheSyncServicePath = "WEM/AgentCacheSyncProvider/service";
        /// <summary>
        /// SPN used only for the Kerberos attempt; the NTLM attempt builds its identity from an
        /// empty SPN instead.
        /// </summary>
        private const string SpnIdentityName = "Dravenor/BrokerService";

        /// <summary>
        /// Created once per instance and reused for every channel, including the NTLM retry and
        /// every Reset. It is closed only in Dispose.
        /// </summary>
        private readonly ChannelFactory<ISyncProviderContract> _channelFactory;
        /// <summary>
        /// Null whenever no connection is open. Open returns early while it is set, so Reset has to
        /// close the channel first.
        /// </summary>
        private ISyncProviderContract _channel;
        /// <summary>
        /// Set only after StartSession returns, so CloseChannel never sends CloseSession on a
        /// channel that has no session.
        /// </summary>
        private bool _sessionStarted;
        private bool _disposed;

        public AgentSyncNetClient()
        {
            // The endpoint configuration is chosen by mode at construction time, so Options.Cloud
            // must already be set when the client is created; changing it later does not change
            // the binding.
            this._channelFactory = new ChannelFactory<ISyncProviderContract>(Options.Cloud ? "AgentCacheSyncClientCloud" : "AgentCacheSyncClientOnprem");
            this._channelFactory.Endpoint.EndpointBehaviors.Add(new ClientEndpointBehavior());
        }

        public string RemoteServiceAddress { get; private set; }

        public string RemoteServerFQDN { get; private set; }

        public ISyncProviderContract Channel
        {
            get
            {
                // Throws instead of returning null, so any call through Channel before Open or
                // after Close fails at once.
                return this._channel ?? throw new ArgumentNullException("Invalid client channel.");
            }
        }

        private void CloseChannel()
        {
            if (this._channel == null)
            {
                return;
            }

            if (Options.Verbose)
            {
                ConsoleLogger.Log(LogLevel.Info, "Closing remote connection...", nameof(CloseChannel));
            }

            // CloseSession failures are swallowed so that the channel teardown and the state reset
            // below still run.
            try
            {
                if (this._sessionStarted)
                {
                    this.Channel.CloseSession();
                }
            }
            catch
            {
            }

            // The cast gives null if the proxy is not an IClientChannel, and the null-conditional
            // calls below allow for that.
            var chn = this._channel as IClientChannel;

            // A graceful Close can fail, for example on a faulted channel. Abort is then tried,
            // and a failure of Abort is ignored as well.
            try
            {
                chn?.Close();
            }
            catch
            {
                try
                {
                    chn?.Abort();
                }
                catch
                {
                }
            }

            chn?.Dispose();

            // Cleared so the next Open creates a new channel; the factory stays open for that
            // reuse.
            this._sessionStarted = false;
            this._channel = null;
        }

        public void Dispose()
        {
            // The _disposed flag makes every Dispose call after the first do nothing.
            if (!this._disposed)
            {
                this.CloseChannel();

                try
                {
                    // The factory is closed only after its channel, with Abort as the fallback
                    // when Close throws.
                    this._channelFactory.Close();
                }
                catch
                {
                    try
                    {
                        this._channelFactory.Abort();
                    }
                    catch
                    {
                    }
                }

                this._disposed = true;
            }
        }

        public void Open()
        {
            // Checks only _channel and not _sessionStarted, so it does nothing while any channel
            // object exists.
            if (this._channel != null)
            {
                return;
            }

            if (Options.Cloud)
            {
                this.OpenCloudConnection();
            }
            else
            {
                this.OpenOnpremConnection();
            }
        }

        public void Close()
        {
            this.CloseChannel();
        }

        /// <summary>
        /// Tears down the current channel and connects again with the current Options, repeating
        /// authentication and the session start.
        /// </summary>
        public void Reset()
        {
            this.Close();
            this.Open();
        }

        private void OpenOnpremConnection()
        {
            ConsoleLogger.Log(LogLevel.Progress, "Connecting to WEM infrastructure service...", nameof(this.OpenOnpremConnection));

            // Both properties are set before connecting, so the Kerberos and NTLM attempts read
            // the net.tcp address made from Server, SyncPort and AgentCacheSyncServicePath.
            this.RemoteServerFQDN = Options.Server;
            this.RemoteServiceAddress = string.Format("net.tcp://{0}:{1}/{2}", Options.Server, Options.SyncPort, AgentCacheSyncServicePath);

            if (Options.Verbose)
            {
                ConsoleLogger.Log(LogLevel.Info, $"Agent cache sync service url: {this.RemoteServiceAddress}", nameof(this.OpenOnpremConnection));
            }

            try
            {
                this.OpenKerberosConnetion();
            }
            catch (SecurityNegotiationException)
            {
                ConsoleLogger.Log(LogLevel.Progress, "Kerberos authentication not successful. Try Ntlm instead...", nameof(this.OpenOnpremConnection));

                // The Kerberos channel is torn down before _channel is replaced. _sessionStarted
                // is still false at this point, so no CloseSession is sent.
                this.CloseChannel();

                this.OpenNtlmConnection();
            }

            // The session is started once, after whichever authentication succeeded; if
            // StartSession throws, _sessionStarted stays false.
            this.Channel.StartSession();

            this._sessionStarted = true;
        }

        private void OpenKerberosConnetion()
        {
            if (Options.Verbose)
            {
                ConsoleLogger.Log(LogLevel.Info, "Try open connection with Kerberos authentication...", nameof(this.OpenKerberosConnetion));
            }

            // Open is called explicitly so that negotiation failures are raised here, inside the
            // caller's try block.
            this._channel = this._channelFactory.CreateChannel(new EndpointAddress(new Uri(this.RemoteServiceAddress), EndpointIdentity.CreateSpnIdentity(SpnIdentityName)));

            var chn = this._channel as IClientChannel;

            chn.Open();

            ConsoleLogger.Log(LogLevel.Progress, "Connected to infrastructure server. Authentication method: Kerberos", nameof(this.OpenKerberosConnetion));
        }

        private void OpenNtlmConnection()
        {
            if (Options.Verbose)
            {
                ConsoleLogger.Log(LogLevel.Info, "Try open connection with Ntlm authentication...", nameof(this.OpenNtlmConnection));
            }

            // Same as the Kerberos attempt except that the SPN identity is empty.
            this._channel = this._channelFactory.CreateChannel(new EndpointAddress(new Uri(this.RemoteServiceAddress), EndpointIdentity.CreateSpnIdentity(string.Empty)));

            var chn = this._channel as IClientChannel;

            chn.Open();

            ConsoleLogger.Log(LogLevel.Progress, "Connected to infrastructure server. Authentication method: Ntlm", nameof(this.OpenNtlmConnection));
        }

        private void OpenCloudConnection()
        {
            // Any mode other than the two handled values throws, and the exception surfaces from
            // Open.
            switch (Options.ServiceKeyAuth)
            {
                case ServiceKeyAuthMode.ConnectorSTSAuth:
                    this.OpenCloudConnectionWithConnectorAuth();
                    break;
                case ServiceKeyAuthMode.FMATrustAuth:
                    this.OpenCloudConnectionWithFMATrustAuth();
                    break;
                default:
                    throw new InvalidOperationException("Invalid cloud authentication mode.");
            }
        }

        private void OpenCloudConnectionWithFMATrustAuth()
        {
            ConsoleLogger.Log(LogLevel.Progress, "Connecting to WEM cloud service...", nameof(this.OpenCloudConnectionWithFMATrustAuth));

            // The helper supplies the service URL and FQDN together with the token fields, so this
            // path does not build the address itself.
            var ctx = FMATrustHelper.GetFMATrustAuthContext(AgentCacheSyncServicePath);

            this.RemoteServerFQDN = ctx.CloudServiceFQDN;
            this.RemoteServiceAddress = ctx.CloudServiceUrl;

            // configure proxy address for net.http binding
            if (!string.IsNullOrWhiteSpace(Options.ProxyAddress))
            {
                // A malformed proxy string is only logged. proxyUri stays null and the binding's
                // proxy settings are left as configured.
                Uri proxyUri = null;

                try
                {
                    proxyUri = new Uri(Options.ProxyAddress);
                }
                catch
                {
                    ConsoleLogger.Log(LogLevel.Warning, "Invalid proxy address: " + Options.ProxyAddress, nameof(this.OpenCloudConnectionWithFMATrustAuth));
                }

                // The proxy is applied only when the configured binding is a NetHttpBinding, and
                // it then replaces the default web proxy for local hosts too.
                if (this._channelFactory.Endpoint.Binding is NetHttpBinding httpBinding && proxyUri != null)
                {
                    ConsoleLogger.Log(LogLevel.Progress, "Using configured proxy: " + Options.ProxyAddress, nameof(this.OpenCloudConnectionWithFMATrustAuth));

                    httpBinding.ProxyAddress = proxyUri;
                    httpBinding.UseDefaultWebProxy = false;
                    httpBinding.BypassProxyOnLocal = false;
                }
            }

            // There is no explicit Open here; the proxy opens on its first call, which is
            // StartSession.
            this._channel = this._channelFactory.CreateChannel(new EndpointAddress(this.RemoteServiceAddress));

            // The token copies the helper's context fields; _sessionStarted is set only if this
            // call returns.
            this._channel.StartSession(new FMATrustAuthToken
            {
                CloudServieUrl = ctx.CloudServiceUrl,
                CustomerId = ctx.CustomerId,
                VdaHostId = ctx.VdaHostId,
                MachineName = ctx.MachineName,
                ServiceKey = ctx.ServiceKey
            });

            this._sessionStarted = true;

            ConsoleLogger.Log(LogLevel.Progress, "Successfully connected to WEM cloud service. Authentication: Service Key", nameof(this.OpenCloudConnectionWithFMATrustAuth));
        }

        private void OpenCloudConnectionWithConnectorAuth()
        {
            ConsoleLogger.Log(LogLevel.Progress, "Connecting to WEM cloud service...", nameof(this.OpenCloudConnectionWithConnectorAuth));

            // Throws when no connector yields a valid context, so in that case no channel is
            // created.
            var ctx = this.GetConnectorAuthContext();

            this.RemoteServerFQDN = ctx.RemoteServerFQDN;
            // Unlike the FMA path, the URL is built here from https, the FQDN in the connector
            // context and AgentCacheSyncServicePath.
            this.RemoteServiceAddress = "https://" + this.RemoteServerFQDN + "/" + AgentCacheSyncServicePath;

            // configure proxy address for net.http binding
            if (!string.IsNullOrWhiteSpace(Options.ProxyAddress))
            {
                Uri proxyUri = null;

                try
                {
                    proxyUri = new Uri(Options.ProxyAddress);
                }
                catch
                {
                    ConsoleLogger.Log(LogLevel.Warning, "Invalid proxy address: " + Options.ProxyAddress, nameof(this.OpenCloudConnectionWithConnectorAuth));
                }

                if (this._channelFactory.Endpoint.Binding is NetHttpBinding httpBinding && proxyUri != null)
                {
                    ConsoleLogger.Log(LogLevel.Progress, "Using configured proxy: " + Options.ProxyAddress, nameof(this.OpenCloudConnectionWithConnectorAuth));

                    httpBinding.ProxyAddress = proxyUri;
                    httpBinding.UseDefaultWebProxy = false;
                    httpBinding.BypassProxyOnLocal = false;
                }
            }

            this._channel = this._channelFactory.CreateChannel(new EndpointAddress(this.RemoteServiceAddress));

            // The token's CloudServiceUrl carries the context's RemoteServerAddress, not the
            // RemoteServiceAddress built above.
            this.Channel.StartSession(new ConnectorAuthToken
            {
                Agent = ctx.AgentIdentity,
                CustomerId = ctx.CustomerId,
                Forest = ctx.Forest,
                ServiceKey = ctx.ServiceKey,
                CloudServiceUrl = ctx.RemoteServerAddress
            });

            this._sessionStarted = true;

            ConsoleLogger.Log(LogLevel.Progress, "Successfully connected to WEM cloud service. Authentication: Service Key", nameof(this.OpenCloudConnectionWithConnectorAuth));
        }

        /// <summary>
        /// Tries the connectors in order and returns the first valid context, logging a warning for
        /// each failure. With connectors A and B, if A throws then B is tried, and if both fail an
        /// AuthenticationException is thrown.
        /// </summary>
        private ConnectorAuthContext GetConnectorAuthContext()
        {
            // A null or empty list raises an ArgumentException before the loop starts, not the
            // AuthenticationException raised after every connector has failed.
            if (Options.AvailableConnectors == null || !Options.AvailableConnectors.Any())
            {
                throw new ArgumentException("No available cloud connector.");
            }

            foreach (var connector in Options.AvailableConnectors)
            {
                if (Options.Verbose)
                {
                    ConsoleLogger.Log(LogLevel.Info, "Try cloud connector: " + connector, nameof(this.GetConnectorAuthContext));
                }

                try
                {
                    // The auth client is disposed whether the token request returns or throws.
                    using (var authClient = new ConnectorAuthClient(connector))
                    {
                        var context = authClient.GetAccessToken(AgentCacheSyncServiceName);

                        if (context == null || !context.IsValid)
                        {
                            // Thrown inside the try, so an invalid context is handled like any
                            // other connector failure and the next connector is tried.
                            throw new ArgumentException("Invalid connector authentication context.");
                        }

                        ConsoleLogger.Log(LogLevel.Progress, "Successfully acquired connector authentication context.", nameof(this.GetConnectorAuthContext));

                        return context;
                    }
                }
                catch (Exception e)
                {
                    ConsoleLogger.Log(LogLevel.Warning, "Failed to acquire connector authentication context. Error: " + e.Message, nameof(this.GetConnectorAuthContext));
                }
            }

            throw new System.Security.Authentication.AuthenticationException("Failed to acquire connector authentication context.");
        }
    }
}
