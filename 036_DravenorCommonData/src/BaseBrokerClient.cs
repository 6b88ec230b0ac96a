/*
 * Keeps one WCF proxy to the broker service behind a reader-writer lock and rebuilds it in one of
 * three authentication modes. Open and Close take the write lock and run InternalClose to release
 * any earlier proxy. Open then builds a new proxy whose address, identity and headers depend on
 * ServiceKeyAuth, and attaches a handler that forwards channel faults to the InnerChannelFaulted
 * event. Derived clients pass their service calls as delegates to the protected call methods,
 * which hold the read lock and throw while no proxy exists. ServiceName and ServicePort must be
 * set before a None-mode open, because together they form the net.tcp address the proxy starts
 * from.
 */
namespace Dravenor.Common.Data
{
    using System;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using System.ServiceModel.Description;
    using System.ServiceModel.Security;
    using System.Threading;
    using Obrotro.Wem.Cloud.Connector.Authentication.Common;
    using Dravenor.Utilities.Common;
    using Dravenor.Utilities.Extensions.Threading;
    using Dravenor.Utilities.Utils;
    using Dravenor.Vuem.Common.Libraries;

    /// <summary>
    /// Base for typed broker clients, where T is the contract served by the BaseWcfProxy&lt;T&gt;
    /// that this class owns and replaces on each open.
    /// </summary>
    public abstract class BaseBrokerClient<T> where T : class
    {
        public const string AccessExceptionMessage = "An error has been encountered while accessing to Dravenor Broker.";
        public const string AccessExceptionMessageCaption = "Broker Access";
        /// <summary>
        /// Same text as the SPN literal passed in CreateEndpointIdentity.
        /// </summary>
        public const string SpnIdentityName = "Dravenor/BrokerService";
        protected readonly ILogger Logger;
        private string _serviceName;
        private string _servicePort;
        /// <summary>
        /// Rebuilt by either setter and read only by the SPN and NTLM paths; the FMATrust and
        /// Connector paths take their address from an auth context instead.
        /// </summary>
        protected string _remoteAddress;
        /// <summary>
        /// When non-null it is sent as a CustomerId address header on SPN and NTLM connections;
        /// when null, those addresses carry no headers.
        /// </summary>
        private readonly string _customerId;
        /// <summary>
        /// Null until a proxy is built and again after InternalClose; Open and Close replace it
        /// under the write lock.
        /// </summary>
        protected BaseWcfProxy<T> BrokerServiceClient;
        /// <summary>
        /// Open and Close hold the write lock to swap the proxy, while IsOpened and every call
        /// method hold the read lock, so calls may overlap one another but never a reopen.
        /// </summary>
        protected readonly ReaderWriterLockSlim BrokerServiceClientLock = new ReaderWriterLockSlim();
        protected readonly string EndpointConfigurationName;
        protected readonly string EndPointUri;
        /// <summary>
        /// Read only by InternalOpen, so a change takes effect on the next Open.
        /// </summary>
        private ServiceKeyAuthMode _serviceKeyAuth;
        /// <summary>
        /// Records which path opened the current proxy; each open method sets it as its last step,
        /// so it changes only after the proxy's Open succeeded.
        /// </summary>
        private BrokerChannelCredentialsType _serviceCredentialsType;

        /// <summary>
        /// customerId defaults to null, so SPN and NTLM connections leave out the CustomerId
        /// header.
        /// </summary>
        protected BaseBrokerClient(ILogger logger, string endpointConfigurationName, string endPointUri, string customerId = null)
        {
            this.Logger = logger;
            this.EndpointConfigurationName = endpointConfigurationName;
            this.EndPointUri = endPointUri;
            this._customerId = customerId;
        }

        /// <summary>
        /// Raised from the Faulted event of the current proxy's inner channel; handlers run on the
        /// thread that raises the fault, without the client lock.
        /// </summary>
        public event Action InnerChannelFaulted;

        public ServiceKeyAuthMode ServiceKeyAuth
        {
            get => 
                this._serviceKeyAuth;
            set => 
                this._serviceKeyAuth = value;
        }

        public string ServiceName
        {
            get => 
                this._serviceName;
            set
            {
                this._serviceName = value;
                this._remoteAddress = $"net.tcp://{this.ServiceName}:{this.ServicePort}/{this.EndPointUri}";
            }
        }

        public string ServicePort
        {
            get => 
                this._servicePort;
            set
            {
                this._servicePort = value;
                this._remoteAddress = $"net.tcp://{this.ServiceName}:{this.ServicePort}/{this.EndPointUri}";
            }
        }

        public BrokerChannelCredentialsType ServiceCredentialsType
        {
            get
            {
                // Reads the proxy field once so the null test and the State read see the same
                // instance; no lock is taken. Unknown is returned unless the proxy is opened, so
                // the type recorded for a closed or faulted proxy is not reported.
                BaseWcfProxy<T> client = this.BrokerServiceClient;
                return ((client != null) && (client.State == CommunicationState.Opened)) ? this._serviceCredentialsType : BrokerChannelCredentialsType.Unknown;
            }
            set => 
                this._serviceCredentialsType = value;
        }

        public bool IsOpened
        {
            get
            {
                using (ReaderWriterLockSlimExtensions.GetReadLock(BrokerServiceClientLock))
                {
                    return InternalIsOpened;
                }
            }
        }

        /// <summary>
        /// Lock-free form for callers that already hold BrokerServiceClientLock; a faulted or
        /// closing proxy counts as not opened.
        /// </summary>
        protected bool InternalIsOpened =>
            (this.BrokerServiceClient != null) && (this.BrokerServiceClient.State == CommunicationState.Opened);

        protected void InternalOpen()
        {
            // Releasing the earlier proxy first detaches its fault handler, so a fault on the
            // discarded channel cannot raise InnerChannelFaulted after the switch.
            this.InternalClose();
            switch (this.ServiceKeyAuth)
            {
                case ServiceKeyAuthMode.None:
                    this.TryOpenConnection();
                    return;

                case ServiceKeyAuthMode.Connector:
                    this.TryOpenConnectorAuthConnection();
                    return;

                case ServiceKeyAuthMode.FMATrust:
                    this.TryOpenFMATrustAuthConnection();
                    return;
            }
            // Reached for any mode outside the three cases; the old proxy is already closed at
            // this point, so the client is left without a proxy.
            throw new NotImplementedException($"Service auth mode not implemented {this.ServiceKeyAuth}");
        }

        /// <summary>
        /// Virtual so derived clients can replace the None-mode open sequence.
        /// </summary>
        protected virtual void TryOpenConnection()
        {
            try
            {
                // The SPN identity is tried first. Only a SecurityNegotiationException leads to
                // the fallback; any other exception goes to the caller of Open.
                this.OpenNegociatedSecurityConnection();
            }
            catch (SecurityNegotiationException)
            {
                // Closes the proxy from the failed attempt before a new one overwrites the field;
                // the fallback has no catch, so its failure reaches the caller of Open.
                this.InternalClose();
                this.OpenNtlmSecurityConnection();
            }
        }

        protected void OpenNegociatedSecurityConnection()
        {
            // The proxy is created with the net.tcp address only to obtain its endpoint; that
            // address is then replaced by one with the same Uri plus the SPN identity.
            this.BrokerServiceClient = new BaseWcfProxy<T>(this.EndpointConfigurationName, this._remoteAddress);
            if (this._customerId == null)
            {
                this.BrokerServiceClient.ChannelFactory.Endpoint.Address = new EndpointAddress(this.GetCurrentAddress().Uri, this.CreateEndpointIdentity(), new AddressHeader[0]);
            }
            else
            {
                EndpointAddressBuilder builder = new EndpointAddressBuilder(new EndpointAddress(this.GetCurrentAddress().Uri, this.CreateEndpointIdentity(), new AddressHeader[0]));
                // Header named CustomerId in the empty namespace, carrying the customerId passed
                // to the constructor.
                builder.Headers.Add(AddressHeader.CreateAddressHeader("CustomerId", string.Empty, this._customerId));
                this.BrokerServiceClient.ChannelFactory.Endpoint.Address = builder.ToEndpointAddress();
            }
            this.BrokerServiceClient.Endpoint.Behaviors.Add(new ClientEndpointBehavior());
            // Set only on this path; the NTLM path keeps the default.
            this.BrokerServiceClient.ClientCredentials.SupportInteractive = true;
            this.BrokerServiceClient.Open();
            // Subscribed after Open so the handler is attached to the opened inner channel;
            // InternalClose removes it with an equal delegate.
            this.BrokerServiceClient.InnerChannel.Faulted += new EventHandler(this.InnerChannelOnFaulted);
            this._serviceCredentialsType = BrokerChannelCredentialsType.SpnAuth;
        }

        protected void OpenNtlmSecurityConnection()
        {
            this.BrokerServiceClient = new BaseWcfProxy<T>(this.EndpointConfigurationName, this._remoteAddress);
            if (this._customerId == null)
            {
                // Built the same way as the SPN path, but with the identity from
                // CreateNtlmFallbackEndpointIdentity and without the SupportInteractive setting.
                this.BrokerServiceClient.ChannelFactory.Endpoint.Address = new EndpointAddress(this.GetCurrentAddress().Uri, this.CreateNtlmFallbackEndpointIdentity(), new AddressHeader[0]);
            }
            else
            {
                EndpointAddressBuilder builder = new EndpointAddressBuilder(new EndpointAddress(this.GetCurrentAddress().Uri, this.CreateNtlmFallbackEndpointIdentity(), new AddressHeader[0]));
                builder.Headers.Add(AddressHeader.CreateAddressHeader("CustomerId", string.Empty, this._customerId));
                this.BrokerServiceClient.ChannelFactory.Endpoint.Address = builder.ToEndpointAddress();
            }
            this.BrokerServiceClient.Endpoint.Behaviors.Add(new ClientEndpointBehavior());
            this.BrokerServiceClient.Open();
            this.BrokerServiceClient.InnerChannel.Faulted += new EventHandler(this.InnerChannelOnFaulted);
            this._serviceCredentialsType = BrokerChannelCredentialsType.NtlmInteractive;
        }

        protected virtual void InnerChannelOnFaulted(object sender, EventArgs eventArgs)
        {
            this.OnInnerChannelFaulted();
        }

        /// <summary>
        /// Copying the delegate to a local means a handler removed between the null test and the
        /// call cannot lead to invoking null.
        /// </summary>
        protected virtual void OnInnerChannelFaulted()
        {
            Action innerChannelFaulted = this.InnerChannelFaulted;
            if (innerChannelFaulted != null)
            {
                innerChannelFaulted();
            }
        }

        /// <summary>
        /// BrokerServiceClient must be non-null here; each open method calls this right after
        /// assigning a new proxy.
        /// </summary>
        protected EndpointAddress GetCurrentAddress() => 
            this.BrokerServiceClient.ChannelFactory.Endpoint.Address;

        public EndpointIdentity CreateEndpointIdentity() => 
            EndpointIdentity.CreateSpnIdentity("Dravenor/BrokerService");

        /// <summary>
        /// Used only by OpenNtlmSecurityConnection.
        /// </summary>
        public EndpointIdentity CreateNtlmFallbackEndpointIdentity() => 
            EndpointIdentity.CreateSpnIdentity(string.Empty);

        public void Open()
        {
            using (ReaderWriterLockSlimExtensions.GetWriteLock(BrokerServiceClientLock))
            {
                InternalOpen();
            }
        }

        public void Close()
        {
            using (ReaderWriterLockSlimExtensions.GetWriteLock(BrokerServiceClientLock))
            {
                InternalClose();
            }
        }

        /// <summary>
        /// Only null is checked, so a proxy in the Faulted or Closed state passes and the service
        /// call itself then fails.
        /// </summary>
        protected void CheckBrokerServiceClientState()
        {
            if (this.BrokerServiceClient == null)
            {
                throw new NullReferenceException("Broker service client must be opened");
            }
        }

        protected void InternalClose()
        {
            if (this.BrokerServiceClient != null)
            {
                // A new delegate for the same method and target compares equal to the one added,
                // so this detaches the subscription made at open.
                this.BrokerServiceClient.InnerChannel.Faulted -= new EventHandler(this.InnerChannelOnFaulted);
                // A faulted channel cannot be closed gracefully, so it is aborted; any other state
                // gets Close.
                if (this.BrokerServiceClient.State == CommunicationState.Faulted)
                {
                    this.BrokerServiceClient.Abort();
                }
                else
                {
                    this.BrokerServiceClient.Close();
                }
                // Clearing the field makes IsOpened false and makes the call methods throw until
                // the next Open.
                this.BrokerServiceClient = null;
            }
        }

        protected void TryOpenFMATrustAuthConnection()
        {
            EndpointAddressBuilder builder;
            // The context is looked up by EndPointUri; its CloudServiceUrl serves both as the
            // endpoint address and as the RemoteServerAddress header.
            FMATrustAuthContext context = FMATrustHelper.GetFMATrustAuthContext(this.EndPointUri);
            builder = new EndpointAddressBuilder(new EndpointAddress(context.CloudServiceUrl));
            builder.Headers.Add(AddressHeader.CreateAddressHeader("RemoteServerAddress", string.Empty, context.CloudServiceUrl));
            builder.Headers.Add(AddressHeader.CreateAddressHeader("CustomerId", string.Empty, context.CustomerId));
            builder.Headers.Add(AddressHeader.CreateAddressHeader("VdaHostId", string.Empty, context.VdaHostId));
            builder.Headers.Add(AddressHeader.CreateAddressHeader("MachineName", string.Empty, context.MachineName));
            builder.Headers.Add(AddressHeader.CreateAddressHeader("ServiceKey", string.Empty, context.ServiceKey));
            // DesktopCatalogId is sent only when the registry value is non-empty.
            string desktopCatalogId = CvadRegistryHelper.VdaState.DesktopCatalogId;
            if (!string.IsNullOrEmpty(desktopCatalogId))
            {
                builder.Headers.Add(AddressHeader.CreateAddressHeader("DesktopCatalogId", string.Empty, desktopCatalogId));
            }
            // Unlike the net.tcp paths, the proxy is built directly with the address that carries
            // the headers, and no SPN identity is set.
            this.BrokerServiceClient = new BaseWcfProxy<T>(this.EndpointConfigurationName, builder.ToEndpointAddress());
            string agentProxyAddress = VuemValues.AgentProxyAddress;
            Uri uri = null;
            // A malformed proxy address is logged as a warning and ignored, which leaves the
            // binding's configured proxy settings in place.
            if (!string.IsNullOrWhiteSpace(agentProxyAddress))
            {
                try
                {
                    uri = new Uri(agentProxyAddress);
                }
                catch
                {
                    this.Logger.AddWarning(MiscUtils.GetCodePath(), "Failed to convert proxy address to Uri: " + agentProxyAddress);
                }
            }
            NetHttpBinding binding = this.BrokerServiceClient.Endpoint.Binding as NetHttpBinding;
            // The override applies only to a NetHttpBinding endpoint with a parsed Uri.
            // UseDefaultWebProxy must be false for ProxyAddress to be used, and BypassProxyOnLocal
            // false sends local hosts through the proxy too.
            if ((binding != null) && (uri != null))
            {
                binding.ProxyAddress = uri;
                binding.BypassProxyOnLocal = false;
                binding.UseDefaultWebProxy = false;
            }
            // The behavior and proxy settings are applied before Open, because endpoint
            // description changes do not reach a channel that is already open.
            this.BrokerServiceClient.Endpoint.Behaviors.Add(new ClientEndpointBehavior());
            this.BrokerServiceClient.Open();
            this.BrokerServiceClient.InnerChannel.Faulted += new EventHandler(this.InnerChannelOnFaulted);
            this._serviceCredentialsType = BrokerChannelCredentialsType.SelfManagedAuth;
        }

        protected void TryOpenConnectorAuthConnection()
        {
            EndpointAddressBuilder builder;
            string desktopCatalogId;
            // The connector round trip runs first; if no connector returns a context, its
            // exception leaves BrokerServiceClient null after the InternalClose in InternalOpen.
            ConnectorAuthContext connectorAuthContext = this.GetConnectorAuthContext(this.EndPointUri);
            builder = new EndpointAddressBuilder(new EndpointAddress(connectorAuthContext.RemoteServerAddress));
            builder.Headers.Add(AddressHeader.CreateAddressHeader("RemoteServerAddress", string.Empty, connectorAuthContext.RemoteServerAddress));
            builder.Headers.Add(AddressHeader.CreateAddressHeader("CustomerId", string.Empty, connectorAuthContext.CustomerId));
            // This path sends AgentIdentity and Forest where the FMATrust path sends VdaHostId and
            // MachineName; both paths record SelfManagedAuth.
            builder.Headers.Add(AddressHeader.CreateAddressHeader("AgentIdentity", string.Empty, connectorAuthContext.AgentIdentity));
            builder.Headers.Add(AddressHeader.CreateAddressHeader("Forest", string.Empty, connectorAuthContext.Forest));
            builder.Headers.Add(AddressHeader.CreateAddressHeader("ServiceKey", string.Empty, connectorAuthContext.ServiceKey));
            desktopCatalogId = CvadRegistryHelper.VdaState.DesktopCatalogId;
            if (!string.IsNullOrEmpty(desktopCatalogId))
            {
                builder.Headers.Add(AddressHeader.CreateAddressHeader("DesktopCatalogId", string.Empty, desktopCatalogId));
            }
            this.BrokerServiceClient = new BaseWcfProxy<T>(this.EndpointConfigurationName, builder.ToEndpointAddress());
            string agentProxyAddress = VuemValues.AgentProxyAddress;
            Uri uri = null;
            if (!string.IsNullOrWhiteSpace(agentProxyAddress))
            {
                try
                {
                    uri = new Uri(agentProxyAddress);
                }
                catch
                {
                    this.Logger.AddWarning(MiscUtils.GetCodePath(), "Failed to convert proxy address to Uri: " + agentProxyAddress);
                }
            }
            NetHttpBinding binding = this.BrokerServiceClient.Endpoint.Binding as NetHttpBinding;
            if ((binding != null) && (uri != null))
            {
                binding.ProxyAddress = uri;
                binding.BypassProxyOnLocal = false;
                binding.UseDefaultWebProxy = false;
            }
            this.BrokerServiceClient.Endpoint.Behaviors.Add(new ClientEndpointBehavior());
            this.BrokerServiceClient.Open();
            this.BrokerServiceClient.InnerChannel.Faulted += new EventHandler(this.InnerChannelOnFaulted);
            this._serviceCredentialsType = BrokerChannelCredentialsType.SelfManagedAuth;
        }

        /// <summary>
        /// Tries connectors in the shuffled order from ConnectorHelper until one issues a valid
        /// context for the given service name, and returns that context.
        /// </summary>
        protected Obrotro.Wem.Cloud.Connector.Authentication.Common.ConnectorAuthContext GetConnectorAuthContext(string service)
        {
            string[] shuffledAvailable = ConnectorHelper.GetShuffledAvailable();
            if ((shuffledAvailable == null) || (shuffledAvailable.Length == 0))
            {
                // A null or empty list fails at once, before any network call.
                throw new ArgumentException("The connector list is empty");
            }
            string[] strArray = shuffledAvailable;
            int index = 0;
            while (true)
            {
                if (index < strArray.Length)
                {
                    string address = strArray[index];
                    this.Logger.AddEvent(MiscUtils.GetCodePath(), $"attempt to connect to a connector on {address}");
                    try
                    {
                        ConnectorAuthClient client = new ConnectorAuthClient(address);
                        try
                        {
                            Obrotro.Wem.Cloud.Connector.Authentication.Common.ConnectorAuthContext accessToken = client.GetAccessToken(service);
                            if ((accessToken == null) || !accessToken.IsValid)
                            {
                                // This ArgumentException is caught by the general catch below, so
                                // a connector that returns an invalid token is also marked
                                // offline.
                                throw new ArgumentException("The access is null or not valid");
                            }
                            this.Logger.AddEvent(MiscUtils.GetCodePath(), "connection value to a connector has been obtained");
                            return accessToken;
                        }
                        finally
                        {
                            // Disposes the client whether GetAccessToken returned or threw.
                            if (client != null)
                            {
                                ((IDisposable) client).Dispose();
                            }
                        }
                    }
                    catch (ServerTooBusyException exception)
                    {
                        // A busy connector is logged and skipped but not marked offline; every
                        // other failure marks its address offline.
                        this.Logger.AddException(MiscUtils.GetCodePath(), exception.ToString());
                    }
                    catch (Exception exception)
                    {
                        ConnectorHelper.SetOffline(address);
                        this.Logger.AddException(MiscUtils.GetCodePath(), exception.ToString());
                    }
                    index++;
                    continue;
                }
                // Reached once every listed connector has failed, for example three addresses and
                // three failures; the individual exceptions are only logged.
                throw new System.Security.Authentication.AuthenticationException("Could not obtain the connector context for all of the connector on the list");
            }
        }

        /// <summary>
        /// Each call method below has this shape: take the read lock, check the proxy for null,
        /// then run the caller's delegate and pass its result or exception straight through.
        /// Several such calls can run together, while Open and Close wait for them to finish.
        /// </summary>
        protected bool IsItem(string item, Func<string, bool> isItem)
        {
            using (ReaderWriterLockSlimExtensions.GetReadLock(this.BrokerServiceClientLock))
            {
                this.CheckBrokerServiceClientState();
                return isItem(item);
            }
        }

        /// <summary>
        /// The struct and class constraints keep this and GetClassItems apart at compile time; both
        /// run the same sequence.
        /// </summary>
        protected System.Collections.Generic.IList<TData> GetItems<TData>(Func<System.Collections.Generic.IList<TData>> getItems) where TData: struct
        {
            using (ReaderWriterLockSlimExtensions.GetReadLock(this.BrokerServiceClientLock))
            {
                this.CheckBrokerServiceClientState();
                return getItems();
            }
        }

        protected System.Collections.Generic.IList<TData> GetClassItems<TData>(Func<System.Collections.Generic.IList<TData>> getItems) where TData: class
        {
            using (ReaderWriterLockSlimExtensions.GetReadLock(this.BrokerServiceClientLock))
            {
                this.CheckBrokerServiceClientState();
                return getItems();
            }
        }

        protected TData GetClassItem<TData>(Func<TData> getItemFunc) where TData: class
        {
            using (ReaderWriterLockSlimExtensions.GetReadLock(this.BrokerServiceClientLock))
            {
                this.CheckBrokerServiceClientState();
                return getItemFunc();
            }
        }

        protected System.Collections.Generic.IList<TData> GetItems<TData>(long siteId, Func<long, System.Collections.Generic.IList<TData>> getItems) where TData: struct
        {
            using (ReaderWriterLockSlimExtensions.GetReadLock(this.BrokerServiceClientLock))
            {
                this.CheckBrokerServiceClientState();
                return getItems(siteId);
            }
        }

        protected System.Collections.Generic.IList<TData> GetItems<TData>(string groupName, long siteId, Func<string, long, System.Collections.Generic.IList<TData>> getItems) where TData: struct
        {
            using (ReaderWriterLockSlimExtensions.GetReadLock(this.BrokerServiceClientLock))
            {
                this.CheckBrokerServiceClientState();
                return getItems(groupName, siteId);
            }
        }

        /// <summary>
        /// Struct counterpart of RecordOrUpdateClass, with the same lock and null check.
        /// </summary>
        protected bool RecordOrUpdate<TData>(TData item, Func<TData, bool> recordOrUpdateItem) where TData: struct
        {
            using (ReaderWriterLockSlimExtensions.GetReadLock(this.BrokerServiceClientLock))
            {
                this.CheckBrokerServiceClientState();
                return recordOrUpdateItem(item);
            }
        }

        protected bool RecordOrUpdateClass<TData>(TData item, Func<TData, bool> recordOrUpdateItem) where TData: class
        {
            using (ReaderWriterLockSlimExtensions.GetReadLock(this.BrokerServiceClientLock))
            {
                this.CheckBrokerServiceClientState();
                return recordOrUpdateItem(item);
            }
        }

        protected bool RecordOrUpdate<TData>(TData item, string hardwareId, Func<TData, string, bool> recordOrUpdateItem) where TData: struct
        {
            using (ReaderWriterLockSlimExtensions.GetReadLock(this.BrokerServiceClientLock))
            {
                this.CheckBrokerServiceClientState();
                return recordOrUpdateItem(item, hardwareId);
            }
        }

        /// <summary>
        /// The list goes to the delegate unchanged, including when it is null or empty.
        /// </summary>
        protected bool RegisterItems<TData>(System.Collections.Generic.IList<TData> items, Func<System.Collections.Generic.IList<TData>, bool> registerItems) where TData: struct
        {
            using (ReaderWriterLockSlimExtensions.GetReadLock(this.BrokerServiceClientLock))
            {
                this.CheckBrokerServiceClientState();
                return registerItems(items);
            }
        }

        protected bool RegisterItems<TData>(string hardwareId, System.Collections.Generic.IList<TData> items, Func<string, System.Collections.Generic.IList<TData>, bool> registerItems) where TData: struct
        {
            using (ReaderWriterLockSlimExtensions.GetReadLock(this.BrokerServiceClientLock))
            {
                this.CheckBrokerServiceClientState();
                return registerItems(hardwareId, items);
            }
        }

        protected System.Collections.Generic.IList<TData> GetItems<TData>(string userId, Func<string, System.Collections.Generic.IList<TData>> getItems) where TData: struct
        {
            using (ReaderWriterLockSlimExtensions.GetReadLock(this.BrokerServiceClientLock))
            {
                this.CheckBrokerServiceClientState();
                return getItems(userId);
            }
        }

        protected TData GetItem<TData>(string itemId, string userId, Func<string, string, TData> getItem) where TData: struct
        {
            using (ReaderWriterLockSlimExtensions.GetReadLock(this.BrokerServiceClientLock))
            {
                this.CheckBrokerServiceClientState();
                return getItem(itemId, userId);
            }
        }

        /// <summary>
        /// TData is unconstrained here, so this serves both value and reference results.
        /// </summary>
        protected TData GetItem<TData>(Func<TData> getItem)
        {
            using (ReaderWriterLockSlimExtensions.GetReadLock(this.BrokerServiceClientLock))
            {
                this.CheckBrokerServiceClientState();
                return getItem();
            }
        }

        protected long GetItemId(string itemId, string userId, Func<string, string, long> getItem)
        {
            using (ReaderWriterLockSlimExtensions.GetReadLock(this.BrokerServiceClientLock))
            {
                this.CheckBrokerServiceClientState();
                return getItem(itemId, userId);
            }
        }

        protected string GetItem(string actionGroupId, int actionType, long idAction, Func<string, int, long, string> getItem)
        {
            using (ReaderWriterLockSlimExtensions.GetReadLock(this.BrokerServiceClientLock))
            {
                this.CheckBrokerServiceClientState();
                return getItem(actionGroupId, actionType, idAction);
            }
        }

        protected long GetItem(string name, long siteId, Func<string, long, long> getItem)
        {
            using (ReaderWriterLockSlimExtensions.GetReadLock(this.BrokerServiceClientLock))
            {
                this.CheckBrokerServiceClientState();
                return getItem(name, siteId);
            }
        }

        protected string GetItem(string id, Func<string, string> getItem)
        {
            using (ReaderWriterLockSlimExtensions.GetReadLock(this.BrokerServiceClientLock))
            {
                this.CheckBrokerServiceClientState();
                return getItem(id);
            }
        }

        protected bool DoItemExists(string itemName, Func<string, bool> isItemExists)
        {
            using (ReaderWriterLockSlimExtensions.GetReadLock(this.BrokerServiceClientLock))
            {
                this.CheckBrokerServiceClientState();
                return isItemExists(itemName);
            }
        }

        protected bool DoItemExists(string itemName, long siteId, Func<string, long, bool> isItemExists)
        {
            using (ReaderWriterLockSlimExtensions.GetReadLock(this.BrokerServiceClientLock))
            {
                this.CheckBrokerServiceClientState();
                return isItemExists(itemName, siteId);
            }
        }

        protected bool DoItemExists(string itemName, long siteId, long itemId, Func<string, long, long, bool> isItemExists)
        {
            using (ReaderWriterLockSlimExtensions.GetReadLock(this.BrokerServiceClientLock))
            {
                this.CheckBrokerServiceClientState();
                return isItemExists(itemName, siteId, itemId);
            }
        }

        protected bool DoItemExists(string itemId, string userId, Func<string, string, bool> isItemExists)
        {
            using (ReaderWriterLockSlimExtensions.GetReadLock(this.BrokerServiceClientLock))
            {
                this.CheckBrokerServiceClientState();
                return isItemExists(itemId, userId);
            }
        }

        protected bool IsActionAssigned(string actionId, Func<string, bool> isActionAssigned)
        {
            using (ReaderWriterLockSlimExtensions.GetReadLock(this.BrokerServiceClientLock))
            {
                this.CheckBrokerServiceClientState();
                return isActionAssigned(actionId);
            }
        }

        /// <summary>
        /// Although these calls write, they hold the read lock, because the lock guards the proxy
        /// reference and not the broker data.
        /// </summary>
        protected bool CreateOrUpdateItem<TData>(TData item, Func<TData, bool> createOrUpdateItem)
        {
            using (ReaderWriterLockSlimExtensions.GetReadLock(this.BrokerServiceClientLock))
            {
                this.CheckBrokerServiceClientState();
                return createOrUpdateItem(item);
            }
        }

        protected bool CreateOrUpdateItems<TData>(System.Collections.Generic.IEnumerable<TData> items, Func<System.Collections.Generic.IEnumerable<TData>, bool> createOrUpdateItems)
        {
            using (ReaderWriterLockSlimExtensions.GetReadLock(this.BrokerServiceClientLock))
            {
                this.CheckBrokerServiceClientState();
                return createOrUpdateItems(items);
            }
        }

        protected bool DeleteItem<TId>(TId itemId, Func<TId, bool> deleteItem)
        {
            using (ReaderWriterLockSlimExtensions.GetReadLock(this.BrokerServiceClientLock))
            {
                this.CheckBrokerServiceClientState();
                return deleteItem(itemId);
            }
        }

        /// <summary>
        /// Called with a long id, overload resolution prefers this non-generic form over
        /// DeleteItem&lt;TId&gt;, because the parameter types match.
        /// </summary>
        protected bool DeleteItem(long itemId, Func<long, bool> deleteItem)
        {
            using (ReaderWriterLockSlimExtensions.GetReadLock(this.BrokerServiceClientLock))
            {
                this.CheckBrokerServiceClientState();
                return deleteItem(itemId);
            }
        }

        protected bool DeleteItems(System.Collections.Generic.IEnumerable<long> itemIds, Func<System.Collections.Generic.IEnumerable<long>, bool> deleteItems)
        {
            using (ReaderWriterLockSlimExtensions.GetReadLock(this.BrokerServiceClientLock))
            {
                this.CheckBrokerServiceClientState();
                return deleteItems(itemIds);
            }
        }

        protected bool DeleteItem(string itemId, string userId, Func<string, string, bool> deleteItem)
        {
            using (ReaderWriterLockSlimExtensions.GetReadLock(this.BrokerServiceClientLock))
            {
                this.CheckBrokerServiceClientState();
                return deleteItem(itemId, userId);
            }
        }
    }
}
