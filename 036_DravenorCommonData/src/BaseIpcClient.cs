/*
 * Maintains one WCF proxy to an IPC service and runs every service call against it. A
 * reader-writer lock sets the rules. Open and Close take the write lock to replace or drop the
 * proxy. The call helpers take the read lock, so calls can run concurrently but never while the
 * proxy is being swapped. Opening always closes any previous proxy first, builds the endpoint
 * address with the custom headers, attaches ClientEndpointBehavior, and subscribes to the
 * channel's Faulted event. Subclasses route their service calls through the helpers, which fail
 * fast once the proxy has been closed.
 */
using Dravenor.Utilities.Common;
using Dravenor.Utilities.Extensions.Threading;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.Threading;
using Ex = Dravenor.Utilities.Common.BaseExceptionBuilder;

namespace Dravenor.Common.Data
{
	public class BaseIpcClient<T> where T : class
	{
		public const string AccessExceptionMessage = "An error has been encountered while accessing to the Ipc Proxy.";

		public const string AccessExceptionMessageCaption = "Ipc Proxy Access";

		protected readonly ILogger Logger;

		/// <summary>
		/// Null before the first Open and after Close; it is only replaced under the write lock.
		/// </summary>
		protected BaseWcfProxy<T> IpcClient;

		/// <summary>
		/// When set, InternalReOpen builds a proxy with this InstanceContext, which in WCF carries
		/// the duplex callback object; the first constructor leaves it null.
		/// </summary>
		protected readonly InstanceContext Context;

		/// <summary>
		/// Taken for writing by Open and Close, and for reading by IsOpened and by every call
		/// helper below.
		/// </summary>
		protected readonly ReaderWriterLockSlim IpcClientLock = new ReaderWriterLockSlim();

		protected readonly Binding EndpointBinding;

		protected readonly EndpointAddress EndPointAddress;

		private Dictionary<string, string> _customHeaders = new Dictionary<string, string>();

		protected BaseIpcClient(ILogger logger, Binding binding, EndpointAddress address)
		{
			Logger = logger;
			EndpointBinding = binding;
			EndPointAddress = address;
		}

		protected BaseIpcClient(ILogger logger, InstanceContext context, Binding binding, EndpointAddress address) : this(logger, binding, address)
		{
			Context = context;
		}

		/// <summary>
		/// Raised from OnInnerChannelFaulted on the thread that faults the channel, outside
		/// IpcClientLock.
		/// </summary>
		public event Action InnerChannelFaulted;

		/// <summary>
		/// Read only when the proxy is opened, so a change takes effect on the next Open; null or
		/// an empty dictionary means no extra headers.
		/// </summary>
		public Dictionary<string, string> CustomHeaders
		{
			get
			{
				return this._customHeaders;
			}
			set
			{
				this._customHeaders = value;
			}
		}

		public bool IsOpened
		{
			get
			{
				bool isOpened;
				using (this.IpcClientLock.GetReadLock())
				{
					isOpened = this.InternalIsOpened;
				}
				return isOpened;
			}
		}

		/// <summary>
		/// Lock-free variant for code that already holds IpcClientLock; true only when a proxy
		/// exists and its state is Opened.
		/// </summary>
		protected bool InternalIsOpened
		{
			get
			{
				return this.IpcClient != null && this.IpcClient.State == CommunicationState.Opened;
			}
		}

		/// <summary>
		/// Callers must hold the write lock; closing first detaches the old Faulted handler so that
		/// a stale proxy cannot raise InnerChannelFaulted.
		/// </summary>
		protected void InternalOpen()
		{
			this.InternalClose();
			this.InternalReOpen();
		}

		void InternalReOpen()
		{
			EndpointAddress epAddress = this.EndPointAddress;

			// Each pair with a non-blank key and value becomes an address header in
			// BaseExceptionBuilder.NamespaceUri; blank pairs are skipped silently.
			if (CustomHeaders != null && CustomHeaders.Count > 0)
			{
				EndpointAddressBuilder newAddr = new EndpointAddressBuilder(this.EndPointAddress);
				foreach (var item in CustomHeaders)
				{
					if (!string.IsNullOrWhiteSpace(item.Key) && !string.IsNullOrWhiteSpace(item.Value))
						newAddr.Headers.Add(AddressHeader.CreateAddressHeader(item.Key, BaseExceptionBuilder.NamespaceUri, item.Value));
				}
				epAddress = newAddr.ToEndpointAddress();
			}

			IpcClient = Context == null ? new BaseWcfProxy<T>(EndpointBinding, epAddress) : new BaseWcfProxy<T>(Context, EndpointBinding, epAddress);
			// Endpoint behaviors are applied when the proxy opens, so this must come before Open
			// for the message inspector to be installed.
			IpcClient.Endpoint.Behaviors.Add(new ClientEndpointBehavior());
			IpcClient.Open();
			IpcClient.InnerChannel.Faulted += InnerChannelOnFaulted;
		}

		protected virtual void InnerChannelOnFaulted(object sender, EventArgs eventArgs)
		{
			this.OnInnerChannelFaulted();
		}

		protected virtual void OnInnerChannelFaulted()
		{
			// Copying the delegate to a local avoids a null call if the last handler unsubscribes
			// between the check and the invocation.
			Action innerChannelFaulted = this.InnerChannelFaulted;
			if (innerChannelFaulted != null)
			{
				innerChannelFaulted();
			}
		}

		public void Open()
		{
			using (this.IpcClientLock.GetWriteLock())
			{
				this.InternalOpen();
			}
		}

		public void Close()
		{
			using (this.IpcClientLock.GetWriteLock())
			{
				this.InternalClose();
			}
		}

		/// <summary>
		/// Throws NullReferenceException once Close has run. MethodBase.GetCurrentMethod() names
		/// this method in the message, not the caller.
		/// </summary>
		protected void CheckIpcClientState()
		{
			if (this.IpcClient == null)
			{
				throw new NullReferenceException($"{this.GetType().Name}.{MethodBase.GetCurrentMethod().Name}: Service has been stopped.");
			}
		}

		private void InternalClose()
		{
			if (this.IpcClient == null)
			{
				return;
			}
			this.IpcClient.InnerChannel.Faulted -= InnerChannelOnFaulted;
			// In WCF, Close on a faulted channel throws, so a faulted proxy is aborted instead.
			if (this.IpcClient.State == CommunicationState.Faulted)
			{
				this.IpcClient.Abort();
			}
			else
			{
				this.IpcClient.Close();
			}
			// Clearing the reference makes later helper calls fail in CheckIpcClientState instead
			// of using a closed proxy.
			this.IpcClient = null;
		}

		/// <summary>
		/// Every helper from here on follows the same pattern: the delegate runs inside the read
		/// lock, so Open and Close wait for in-flight calls to finish.
		/// </summary>
		protected void ExecuteAction(uint actionItem, Action<uint> action)
		{
			using (this.IpcClientLock.GetReadLock())
			{
				CheckIpcClientState();
				action(actionItem);
			}
		}

		[SuppressMessage("Microsoft.Design", "CA1006:DoNotNestGenericTypesInMemberSignatures", Justification = "<Pending>")]
		protected IList<TData> GetItems<TData>(Func<IList<TData>> getItems)
		{
			using (this.IpcClientLock.GetReadLock())
			{
				CheckIpcClientState();
				return getItems();
			}
		}

		[SuppressMessage("Microsoft.Design", "CA1006:DoNotNestGenericTypesInMemberSignatures", Justification = "<Pending>")]
		protected TData GetItem<TData>(Func<TData> getItem)
		{
			using (this.IpcClientLock.GetReadLock())
			{
				CheckIpcClientState();
				return getItem();
			}
		}

		protected string GetItem(string item, Func<string, string> getItem)
		{
			using (this.IpcClientLock.GetReadLock())
			{
				CheckIpcClientState();
				return getItem(item);
			}
		}

		protected bool ProcessItem(string item, Func<string, bool> getItem)
		{
			using (this.IpcClientLock.GetReadLock())
			{
				CheckIpcClientState();
				return getItem(item);
			}
		}

		/// <summary>
		/// The struct constraint limits the item to value types; the logic is the same as
		/// ProcessItem.
		/// </summary>
		protected bool RecordOrUpdate<TData>(TData item, Func<TData, bool> recordOrUpdateItem) where TData : struct
		{
			using (this.IpcClientLock.GetReadLock())
			{
				CheckIpcClientState();
				return recordOrUpdateItem(item);
			}
		}

		protected bool RegisterItems<TData>(TData item, Func<TData, bool> registerItem) where TData : struct
		{
			using (this.IpcClientLock.GetReadLock())
			{
				CheckIpcClientState();
				return registerItem(item);
			}
		}
	}
}
