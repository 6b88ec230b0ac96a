using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using Dravenor.Utilities.Common;
using static Dravenor.Utilities.Common.LogParam;
using Dravenor.Utilities.Extensions.Threading;
using Dravenor.Utilities.Utils;
using Dravenor.Common.Data;

namespace Dravenor.Common.Data
{
    /// <summary>
    /// Base client for the WEM API broker service connection.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public abstract class WemApiBaseClient<T> where T : class
    {
        /// <summary>
        /// The access exception message being shown to user.
        /// </summary>
        public const string AccessExceptionMessage =
            "WEM API An error has been encountered while accessing to Dravenor Broker.";

        /// <summary>
        /// The access exception message caption.
        /// </summary>
        public const string AccessExceptionMessageCaption = "WEM API Broker Access";

        /// <summary>
        /// The action
        /// </summary>
        private Action _innerChannelFaulted;
        /// <summary>
        /// The lock
        /// </summary>
        protected readonly ReaderWriterLockSlim WemApiBrokerClientlLock = new ReaderWriterLockSlim();
        /// <summary>
        /// The logger
        /// </summary>
        protected readonly ILoggerEx Logger;

        /// <summary>
        /// WEM coordinator broker serivce client.
        /// </summary>
        protected BaseWcfProxy<T> WemApiBrokerServiceClient;

        /// <summary>
        /// The endpoint configuration name
        /// </summary>
        protected readonly string EndpointConfigurationName;
        /// <summary>
        /// The broker endpoint URI
        /// </summary>
        protected readonly string EndPointUri;

        /// <summary>
        /// The customer identifier
        /// </summary>
        protected readonly string _customerId;
        /// <summary>
        /// The request identifier
        /// </summary>
        protected readonly string _requestId;
        /// <summary>
        /// The message
        /// </summary>
        private string _message;

        /// <summary>
        /// Fires when fault state of the inner channel is entered.
        /// </summary>
        public event Action InnerChannelFaulted
        {
            add
            {
                // Lock-free subscribe: read the current delegate, build a new combined one, and
                // publish it only if no other thread has replaced the field since the read.
                // Otherwise loop and retry, so two concurrent adds never lose one another.
                Action original;
                do
                {
                    // Delegates are immutable, so this snapshot stays valid even if another thread
                    // swaps the field while the combined delegate is built.
                    original = _innerChannelFaulted;

                    var current =
                        (Action)Delegate.Combine(original, value);

                    // CompareExchange returns the value that was in the field. Equality with the
                    // snapshot means this thread's delegate was stored; anything else means a
                    // concurrent change, and the loop starts over from the new value.
                    if ((Action)Interlocked.CompareExchange(ref _innerChannelFaulted, current, original) == original)
                    {
                        break;
                    }
                } while (true);
            }
            remove
            {
                // Same retry pattern as add. Removing a handler that was never added leaves the
                // list unchanged, and the exchange still succeeds.
                Action original;
                do
                {
                    original = _innerChannelFaulted;

                    var current =
                        (Action)Delegate.Remove(original, value);

                    if ((Action)Interlocked.CompareExchange(ref _innerChannelFaulted, current, original) == original)
                    {
                        break;
                    }
                } while (true);
            }
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="WemApiBaseClient{T}" /> class.
        /// </summary>
        /// <param name="logger">The logger.</param>
        /// <param name="endpointConfigurationName">Name of the endpoint configuration.</param>
        /// <param name="endPointUri">The end point URI.</param>
        /// <param name="strCustomerId">The customer identifier.</param>
        /// <param name="requestId">The request identifier.</param>
        protected WemApiBaseClient(ILoggerEx logger, string endpointConfigurationName, string endPointUri,
            string strCustomerId, string requestId)
        {
            // All connection settings are fixed at construction. To change the tenant, request, or
            // endpoint, create a new client instead of reopening this one.
            Logger = logger;
            EndpointConfigurationName = endpointConfigurationName;
            EndPointUri = endPointUri;
            _customerId = strCustomerId;
            _requestId = requestId;

            // Built once per instance from the machine name and the endpoint URI given at
            // construction, so later connection attempts reuse this exact text.
            _message = string.Format("{0}:Received an reconnect request form signalr connector, " +
                               "and WEM API will try to re-connect the Dravenor Broker: {1}", Environment.MachineName, EndPointUri);
        }

        /// <summary>
        /// Gets a value indicating whether WEM API background service client is opended.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is opened; otherwise, <c>false</c>.
        /// </value>
        public bool IsOpened
        {
            [DebuggerStepThrough]
            get
            {
                // A read lock lets many callers query the state at once, while Open and Close take
                // the write lock, so the proxy cannot be swapped or cleared during the check.
                using (WemApiBrokerClientlLock.GetReadLock())
                {
                    return InternalIsOpened;
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether [internal is opened].
        /// </summary>
        /// <value>
        /// <c>true</c> if [internal is opened]; otherwise, <c>false</c>.
        /// </value>
        protected bool InternalIsOpened
        {
            [DebuggerStepThrough]
            get
            {
                // A null proxy means never opened or already closed. Any state other than Opened,
                // including Created after a failed open, counts as not opened.
                return WemApiBrokerServiceClient != null && WemApiBrokerServiceClient.State == CommunicationState.Opened;
            }
        }

        /// <summary>
        /// Internal method to open WEM API background service client.
        /// </summary>
        protected void InternalOpen()
        {
            // Any previous proxy is detached, closed or aborted, and cleared before a new one is
            // built, so at most one proxy is ever subscribed to InnerChannelOnFaulted. Callers
            // must already hold the write lock, as Open does.
            InternalClose();
            TryOpenConnection();
        }

        /// <summary>
        /// Attemps to open service connection
        /// </summary>
        protected void TryOpenConnection()
        {
            // Failures here are logged and swallowed, never rethrown. Callers learn of a failed
            // open only through IsOpened returning false.
            try
            {
                Logger.LogMessageEx(LogType.Info, string.Format("Trying to connect to the broker: {0}.\n customer id: {1}", _message, _customerId), new { CustomerId = _customerId, RequestId = _requestId }, MiscUtils.GetCodePath());

                // The proxy field is assigned before Open is attempted. If Open then throws, the
                // field keeps a proxy that is not in the Opened state. IsOpened reports false,
                // while the wrappers' null check still passes.
                WemApiBrokerServiceClient = new BaseWcfProxy<T>(EndpointConfigurationName, EndPointUri);

                // The tenant and request identifiers travel as address headers, so every message
                // sent through this proxy carries them without any per-call code.
                var builder = new EndpointAddressBuilder(new EndpointAddress(EndPointUri));
                builder.Headers.Add(AddressHeader.CreateAddressHeader("CustomerId", "http://www.obrotro.com/WemApi/2012/10", _customerId));
                builder.Headers.Add(AddressHeader.CreateAddressHeader("RequestId", "http://www.obrotro.com/WemApi/2012/10", _requestId));

                // The address must be replaced before Open, because the channel factory's endpoint
                // can no longer be changed once it is opened.
                WemApiBrokerServiceClient.ChannelFactory.Endpoint.Address = builder.ToEndpointAddress();

                // Endpoint behaviors are applied when the channel opens, so this must also come
                // before Open.
                WemApiBrokerServiceClient.Endpoint.Behaviors.Add(new ClientEndpointBehavior());

                // Open is a blocking call that can throw, for example on timeout or communication
                // failure. That lands in the catch below, before any fault handler is attached.
                WemApiBrokerServiceClient.Open();

                // The handler is attached only after a successful Open, so a proxy that failed to
                // open never raises InnerChannelFaulted.
                WemApiBrokerServiceClient.InnerChannel.Faulted += InnerChannelOnFaulted;

            }
            catch (Exception ex)
            {
                // The full exception text, including the stack trace, is logged with the tenant
                // and request identifiers for correlation.
                Logger.LogMessageEx(LogType.Error, ex.ToString(), new { CustomerId = _customerId, RequestId = _requestId }, MiscUtils.GetCodePath());
            }
        }

        /// <summary>
        /// Handles the <see cref="E:InnerChannelOnFaulted" /> event.
        /// </summary>
        [DebuggerStepThrough]
        [SuppressMessage("ReSharper", "ExplicitCallerInfoArgument", Justification = "This will ensure that the stack trace is accurate.")]
        [SuppressMessage("ReSharper", "UnusedParameter.Local", Justification = "Required to meet the signature of the event.")]
        protected virtual void InnerChannelOnFaulted(object sender, EventArgs eventArgs)
        {
            OnInnerChannelFaulted();
        }

        /// <summary>
        /// Raises the <see cref="E:InnerChannelFaulted" /> event.
        /// </summary>
        [DebuggerStepThrough]
        [SuppressMessage("ReSharper", "ExplicitCallerInfoArgument", Justification = "This will ensure that the stack trace is accurate.")]
        protected virtual void OnInnerChannelFaulted()
        {
            // Copy to a local first, so a concurrent remove of the last handler between the null
            // check and the call cannot cause a null invocation.
            var innerChannelFaulted = _innerChannelFaulted;
            if (innerChannelFaulted != null)
            {
                // Handlers run synchronously on the thread that raised the channel's Faulted
                // event, and an exception from a handler propagates back to that caller.
                innerChannelFaulted();
            }
        }

        /// <summary>
        /// Gets the current address.
        /// </summary>
        /// <returns></returns>
        protected EndpointAddress GetCurrentAddress()
        {
            // There is no null check, so calling this before a successful open or after Close
            // throws NullReferenceException.
            return WemApiBrokerServiceClient.ChannelFactory.Endpoint.Address;
        }

        /// <summary>
        /// Opens WEM API background service client.
        /// </summary>
        [DebuggerStepThrough]
        public void Open()
        {
            // The write lock waits for all in-flight calls made through the read-locked wrappers
            // to finish before the proxy is replaced. The lock uses the default no-recursion
            // policy, so calling Open while the same thread holds the read lock throws
            // LockRecursionException.
            using (WemApiBrokerClientlLock.GetWriteLock())
            {
                InternalOpen();
            }
        }

        /// <summary>
        /// Closes WEM API background service client.
        /// </summary>
        [DebuggerStepThrough]
        public void Close()
        {
            // Same exclusion as Open: no wrapper call can still be using the proxy while it is
            // closed and cleared.
            using (WemApiBrokerClientlLock.GetWriteLock())
            {
                InternalClose();
            }
        }

        /// <summary>
        /// Checks the WEM coordinator broker service client state.
        /// </summary>
        /// <exception cref="System.NullReferenceException">Dravenor Broker Service client is null.</exception>
        protected void CheckWemApiBrokerServiceClientState()
        {
            // This only tests for null, not for the Opened state. A faulted or unopened proxy
            // passes here, and the failure surfaces from the service call itself.
            if (WemApiBrokerServiceClient == null)
                throw new NullReferenceException("Dravenor Broker Service client is null.");
        }

        /// <summary>
        /// Internals the close.
        /// </summary>
        protected void InternalClose()
        {
            // Safe to call repeatedly: after the first call the field is null and later calls
            // return here.
            if (WemApiBrokerServiceClient == null)
            {
                return;
            }

            // Unsubscribe before closing, so shutting down this proxy does not raise
            // InnerChannelFaulted to subscribers.
            WemApiBrokerServiceClient.InnerChannel.Faulted -= InnerChannelOnFaulted;

            // Calling Close on a faulted communication object throws, so a faulted proxy must be
            // aborted instead.
            if (WemApiBrokerServiceClient.State == CommunicationState.Faulted)
            {
                WemApiBrokerServiceClient.Abort();
            }
            else
            {
                // A graceful Close can still throw, for example on timeout. In that case the field
                // is not cleared below, and the handler is already detached.
                WemApiBrokerServiceClient.Close();
            }

            // Clearing the field makes IsOpened false and makes the wrappers throw from
            // CheckWemApiBrokerServiceClientState.
            WemApiBrokerServiceClient = null;
        }

        /// <summary>
        /// Determines whether the specified item is item.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="isItem">The is item.</param>
        /// <returns></returns>
        protected bool IsItem(string item, Func<string, bool> isItem)
        {
            // Every service-call wrapper below follows this pattern. Under a shared read lock, it
            // checks that the proxy exists and then runs the delegate, so concurrent calls proceed
            // together but never overlap Open or Close. The delegate runs while the lock is held,
            // so a delegate that calls Open or Close on this instance throws
            // LockRecursionException.
            using (WemApiBrokerClientlLock.GetReadLock())
            {
                CheckWemApiBrokerServiceClientState();
                return isItem(item);
            }
        }

        /// <summary>
        /// Gets the items.
        /// </summary>
        /// <typeparam name="TData">The type of the data.</typeparam>
        /// <param name="getItems">The get items.</param>
        /// <returns></returns>
        protected IList<TData> GetItems<TData>(Func<IList<TData>> getItems) where TData : struct
        {
            using (WemApiBrokerClientlLock.GetReadLock())
            {
                CheckWemApiBrokerServiceClientState();
                return getItems();
            }
        }

        /// <summary>
        /// Gets the class items.
        /// </summary>
        /// <typeparam name="TData">The type of the data.</typeparam>
        /// <param name="getItems">The get items.</param>
        /// <returns></returns>
        protected IList<TData> GetClassItems<TData>(Func<IList<TData>> getItems) where TData : class
        {
            using (WemApiBrokerClientlLock.GetReadLock())
            {
                CheckWemApiBrokerServiceClientState();
                return getItems();
            }
        }

        /// <summary>
        /// Gets the class item.
        /// </summary>
        /// <typeparam name="TData">The type of the data.</typeparam>
        /// <param name="getItemFunc">The get item function.</param>
        /// <returns></returns>
        protected TData GetClassItem<TData>(Func<TData> getItemFunc) where TData : class
        {
            using (WemApiBrokerClientlLock.GetReadLock())
            {
                CheckWemApiBrokerServiceClientState();
                return getItemFunc();
            }
        }

        /// <summary>
        /// Gets the items.
        /// </summary>
        /// <typeparam name="TData">The type of the data.</typeparam>
        /// <param name="siteId">The site identifier.</param>
        /// <param name="getItems">The get items.</param>
        /// <returns></returns>
        protected IList<TData> GetItems<TData>(long siteId, Func<long, IList<TData>> getItems) where TData : struct
        {
            using (WemApiBrokerClientlLock.GetReadLock())
            {
                CheckWemApiBrokerServiceClientState();
                return getItems(siteId);
            }
        }

        /// <summary>
        /// Gets the items.
        /// </summary>
        /// <typeparam name="TData">The type of the data.</typeparam>
        /// <param name="groupName">Name of the group.</param>
        /// <param name="siteId">The site identifier.</param>
        /// <param name="getItems">The get items.</param>
        /// <returns></returns>
        protected IList<TData> GetItems<TData>(string groupName, long siteId, Func<string, long, IList<TData>> getItems) where TData : struct
        {
            using (WemApiBrokerClientlLock.GetReadLock())
            {
                CheckWemApiBrokerServiceClientState();
                return getItems(groupName, siteId);
            }
        }
        /// <summary>
        /// Records the or update.
        /// </summary>
        /// <typeparam name="TData">The type of the data.</typeparam>
        /// <param name="item">The item.</param>
        /// <param name="recordOrUpdateItem">The record or update item.</param>
        /// <returns></returns>
        protected bool RecordOrUpdate<TData>(TData item, Func<TData, bool> recordOrUpdateItem) where TData : struct
        {
            using (WemApiBrokerClientlLock.GetReadLock())
            {
                CheckWemApiBrokerServiceClientState();
                return recordOrUpdateItem(item);
            }
        }

        /// <summary>
        /// Records the or update class.
        /// </summary>
        /// <typeparam name="TData">The type of the data.</typeparam>
        /// <param name="item">The item.</param>
        /// <param name="recordOrUpdateItem">The record or update item.</param>
        /// <returns></returns>
        protected bool RecordOrUpdateClass<TData>(TData item, Func<TData, bool> recordOrUpdateItem) where TData : class
        {
            using (WemApiBrokerClientlLock.GetReadLock())
            {
                CheckWemApiBrokerServiceClientState();
                return recordOrUpdateItem(item);
            }
        }

        /// <summary>
        /// Records the or update.
        /// </summary>
        /// <typeparam name="TData">The type of the data.</typeparam>
        /// <param name="item">The item.</param>
        /// <param name="hardwareId">The hardware identifier.</param>
        /// <param name="recordOrUpdateItem">The record or update item.</param>
        /// <returns></returns>
        protected bool RecordOrUpdate<TData>(TData item, string hardwareId, Func<TData, string, bool> recordOrUpdateItem) where TData : struct
        {
            using (WemApiBrokerClientlLock.GetReadLock())
            {
                CheckWemApiBrokerServiceClientState();
                return recordOrUpdateItem(item, hardwareId);
            }
        }

        /// <summary>
        /// Registers the items.
        /// </summary>
        /// <typeparam name="TData">The type of the data.</typeparam>
        /// <param name="items">The items.</param>
        /// <param name="registerItems">The register items.</param>
        /// <returns></returns>
        protected bool RegisterItems<TData>(IList<TData> items, Func<IList<TData>, bool> registerItems) where TData : struct
        {
            using (WemApiBrokerClientlLock.GetReadLock())
            {
                CheckWemApiBrokerServiceClientState();
                return registerItems(items);
            }
        }

        /// <summary>
        /// Registers the items.
        /// </summary>
        /// <typeparam name="TData">The type of the data.</typeparam>
        /// <param name="hardwareId">The hardware identifier.</param>
        /// <param name="items">The items.</param>
        /// <param name="registerItems">The register items.</param>
        /// <returns></returns>
        protected bool RegisterItems<TData>(string hardwareId, IList<TData> items, Func<string, IList<TData>, bool> registerItems) where TData : struct
        {
            using (WemApiBrokerClientlLock.GetReadLock())
            {
                CheckWemApiBrokerServiceClientState();
                return registerItems(hardwareId, items);
            }
        }

        /// <summary>
        /// Gets the items.
        /// </summary>
        /// <typeparam name="TData">The type of the data.</typeparam>
        /// <param name="userId">The user identifier.</param>
        /// <param name="getItems">The get items.</param>
        /// <returns></returns>
        protected IList<TData> GetItems<TData>(string userId, Func<string, IList<TData>> getItems) where TData : struct
        {
            using (WemApiBrokerClientlLock.GetReadLock())
            {
                CheckWemApiBrokerServiceClientState();
                return getItems(userId);
            }
        }

        /// <summary>
        /// Gets the item.
        /// </summary>
        /// <typeparam name="TData">The type of the data.</typeparam>
        /// <param name="itemId">The item identifier.</param>
        /// <param name="userId">The user identifier.</param>
        /// <param name="getItem">The get item.</param>
        /// <returns></returns>
        protected TData GetItem<TData>(string itemId, string userId, Func<string, string, TData> getItem) where TData : struct
        {
            using (WemApiBrokerClientlLock.GetReadLock())
            {
                CheckWemApiBrokerServiceClientState();
                return getItem(itemId, userId);
            }
        }

        /// <summary>
        /// Gets the item.
        /// </summary>
        /// <typeparam name="TData">The type of the data.</typeparam>
        /// <param name="getItem">The get item.</param>
        /// <returns></returns>
        protected TData GetItem<TData>(Func<TData> getItem)
        {
            using (WemApiBrokerClientlLock.GetReadLock())
            {
                CheckWemApiBrokerServiceClientState();
                return getItem();
            }
        }

        /// <summary>
        /// Gets the item identifier.
        /// </summary>
        /// <param name="itemId">The item identifier.</param>
        /// <param name="userId">The user identifier.</param>
        /// <param name="getItem">The get item.</param>
        /// <returns></returns>
        protected long GetItemId(string itemId, string userId, Func<string, string, long> getItem)
        {
            using (WemApiBrokerClientlLock.GetReadLock())
            {
                CheckWemApiBrokerServiceClientState();
                return getItem(itemId, userId);
            }
        }

        /// <summary>
        /// Gets the item.
        /// </summary>
        /// <param name="actionGroupId">The action group identifier.</param>
        /// <param name="actionType">Type of the action.</param>
        /// <param name="idAction">The identifier action.</param>
        /// <param name="getItem">The get item.</param>
        /// <returns></returns>
        protected string GetItem(string actionGroupId, int actionType, long idAction, Func<string, int, long, string> getItem)
        {
            using (WemApiBrokerClientlLock.GetReadLock())
            {
                CheckWemApiBrokerServiceClientState();
                return getItem(actionGroupId, actionType, idAction);
            }
        }

        /// <summary>
        /// Gets the item.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="siteId">The site identifier.</param>
        /// <param name="getItem">The get item.</param>
        /// <returns></returns>
        protected long GetItem(string name, long siteId, Func<string, long, long> getItem)
        {
            using (WemApiBrokerClientlLock.GetReadLock())
            {
                CheckWemApiBrokerServiceClientState();
                return getItem(name, siteId);
            }
        }

        /// <summary>
        /// Gets the item.
        /// </summary>
        /// <param name="id">The item identifier.</param>
        /// <param name="getItem">The get item.</param>
        /// <returns></returns>
        protected string GetItem(string id, Func<string, string> getItem)
        {
            using (WemApiBrokerClientlLock.GetReadLock())
            {
                CheckWemApiBrokerServiceClientState();
                return getItem(id);
            }
        }

        /// <summary>
        /// Determines whether [is item exists] [the specified item name].
        /// </summary>
        /// <param name="itemName">Name of the item.</param>
        /// <param name="isItemExists">The is item exists.</param>
        /// <returns></returns>
        protected bool DoItemExists(string itemName, Func<string, bool> isItemExists)
        {
            using (WemApiBrokerClientlLock.GetReadLock())
            {
                CheckWemApiBrokerServiceClientState();
                return isItemExists(itemName);
            }
        }

        /// <summary>
        /// Determines whether the item exists.
        /// </summary>
        /// <param name="itemName">Name of the item.</param>
        /// <param name="siteId">The site identifier.</param>
        /// <param name="isItemExists">The is item exists.</param>
        /// <returns></returns>
        protected bool DoItemExists(string itemName, long siteId, Func<string, long, bool> isItemExists)
        {
            using (WemApiBrokerClientlLock.GetReadLock())
            {
                CheckWemApiBrokerServiceClientState();
                return isItemExists(itemName, siteId);
            }
        }

        /// <summary>
        /// Determines whether the item exists.
        /// </summary>
        /// <param name="itemName">Name of the item.</param>
        /// <param name="siteId">The site identifier.</param>
        /// <param name="itemId">The item identifier.</param>
        /// <param name="isItemExists">The is item exists.</param>
        /// <returns></returns>
        protected bool DoItemExists(string itemName, long siteId, long itemId, Func<string, long, long, bool> isItemExists)
        {
            using (WemApiBrokerClientlLock.GetReadLock())
            {
                CheckWemApiBrokerServiceClientState();
                return isItemExists(itemName, siteId, itemId);
            }
        }

        /// <summary>
        /// Determines whether the item exists.
        /// </summary>
        /// <param name="itemId">The item identifier.</param>
        /// <param name="userId">The user identifier.</param>
        /// <param name="isItemExists">The is item exists.</param>
        /// <returns></returns>
        protected bool DoItemExists(string itemId, string userId, Func<string, string, bool> isItemExists)
        {
            using (WemApiBrokerClientlLock.GetReadLock())
            {
                CheckWemApiBrokerServiceClientState();
                return isItemExists(itemId, userId);
            }
        }

        /// <summary>
        /// Determines whether [is action assigned] [the specified action identifier].
        /// </summary>
        /// <param name="actionId">The action identifier.</param>
        /// <param name="isActionAssigned">The is action assigned.</param>
        /// <returns></returns>
        protected bool IsActionAssigned(string actionId, Func<string, bool> isActionAssigned)
        {
            using (WemApiBrokerClientlLock.GetReadLock())
            {
                CheckWemApiBrokerServiceClientState();
                return isActionAssigned(actionId);
            }
        }

        /// <summary>
        /// Creates the or update item.
        /// </summary>
        /// <typeparam name="TData">The type of the data.</typeparam>
        /// <param name="item">The item.</param>
        /// <param name="createOrUpdateItem">The create or update item.</param>
        /// <returns></returns>
        protected bool CreateOrUpdateItem<TData>(TData item, Func<TData, bool> createOrUpdateItem)
        {
            using (WemApiBrokerClientlLock.GetReadLock())
            {
                CheckWemApiBrokerServiceClientState();
                return createOrUpdateItem(item);
            }
        }

        /// <summary>
        /// Creates the or update items.
        /// </summary>
        /// <typeparam name="TData">The type of the data.</typeparam>
        /// <param name="items">The items.</param>
        /// <param name="createOrUpdateItems">The create or update items.</param>
        /// <returns></returns>
        protected bool CreateOrUpdateItems<TData>(IEnumerable<TData> items, Func<IEnumerable<TData>, bool> createOrUpdateItems)
        {
            using (WemApiBrokerClientlLock.GetReadLock())
            {
                CheckWemApiBrokerServiceClientState();
                return createOrUpdateItems(items);
            }
        }

        /// <summary>
        /// Deletes the item.
        /// </summary>
        /// <typeparam name="TId">The type of the identifier.</typeparam>
        /// <param name="itemId">The item identifier.</param>
        /// <param name="deleteItem">The delete item.</param>
        /// <returns></returns>
        protected bool DeleteItem<TId>(TId itemId, Func<TId, bool> deleteItem)
        {
            using (WemApiBrokerClientlLock.GetReadLock())
            {
                CheckWemApiBrokerServiceClientState();
                return deleteItem(itemId);
            }
        }

        /// <summary>
        /// Deletes the item.
        /// </summary>
        /// <param name="itemId">The item identifier.</param>
        /// <param name="deleteItem">The delete item.</param>
        /// <returns></returns>
        protected bool DeleteItem(long itemId, Func<long, bool> deleteItem)
        {
            using (WemApiBrokerClientlLock.GetReadLock())
            {
                CheckWemApiBrokerServiceClientState();
                return deleteItem(itemId);
            }
        }

        /// <summary>
        /// Deletes the items.
        /// </summary>
        /// <param name="itemIds">The item ids.</param>
        /// <param name="deleteItems">The delete items.</param>
        /// <returns></returns>
        protected bool DeleteItems(IEnumerable<long> itemIds, Func<IEnumerable<long>, bool> deleteItems)
        {
            using (WemApiBrokerClientlLock.GetReadLock())
            {
                CheckWemApiBrokerServiceClientState();
                return deleteItems(itemIds);
            }
        }

        /// <summary>
        /// Deletes the item.
        /// </summary>
        /// <param name="itemId">The item identifier.</param>
        /// <param name="userId">The user identifier.</param>
        /// <param name="deleteItem">The delete item.</param>
        /// <returns></returns>
        protected bool DeleteItem(string itemId, string userId, Func<string, string, bool> deleteItem)
        {
            using (WemApiBrokerClientlLock.GetReadLock())
            {
                CheckWemApiBrokerServiceClientState();
                return deleteItem(itemId, userId);
            }
        }
    }
}
