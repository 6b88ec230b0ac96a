/*
 * Gives agent cache clients one place to open an AgentCachedDataClient and to run caller-supplied
 * delegates against it. The base Open calls InternalOpen under SyncRoot; it closes any previous
 * client, then creates and opens a new one with the current ConnectionString. Each GetItem,
 * GetItems and GetClassItems overload takes the lock, throws if no client is set, and then invokes
 * the delegate with the given arguments, so every access to the shared client is serialized per
 * instance. The overloads differ only in argument shape and in whether T is constrained to struct
 * or class.
 */
namespace Dravenor.Common.Data.SqlServerCe
{
    using System;
    using System.Collections.Generic;
    using Utilities.Common;

    [Obsolete("SQL CE functions are obsolete", true)]
    public abstract class BaseAgentCachedDataClient : BaseCachedDataClient
    {
        protected BaseAgentCachedDataClient(ILogger logger) : base(logger)
        {
        }
        
        protected override void InternalOpen()
        {
            // Closing first means a reopen never leaves the earlier connection open; on the first
            // call the client is null and this returns at once.
            InternalClose();

            CachedDataClient = new AgentCachedDataClient {ConnectionString = ConnectionString};
            // If Open throws, CachedDataClient stays set to the new client, and the next
            // InternalOpen or Close releases it first.
            CachedDataClient.Open();
        }

        protected T GetItem<T>(Func<T> getItem) where T : struct
        {
            lock (SyncRoot)
            {
                CheckDataClientState();

                // The delegate runs while SyncRoot is held. Monitor locks are reentrant, so it may
                // call Open or Close on the same thread, but other threads wait until it returns.
                return getItem();
            }
        }

        protected IList<T> GetItems<T>(Func<IList<T>> getItems) where T : struct
        {
            lock (SyncRoot)
            {
                CheckDataClientState();

                return getItems();
            }
        }

        protected IList<T> GetItems<T>(long siteId, Func<long, IList<T>> getItems) where T : struct
        {
            lock (SyncRoot)
            {
                CheckDataClientState();

                return getItems(siteId);
            }
        }

        protected IList<T> GetItems<T>(string objectName, Func<string, IList<T>> getItems) where T : struct
        {
            lock (SyncRoot)
            {
                CheckDataClientState();

                return getItems(objectName);
            }
        }

        protected IList<T> GetClassItems<T>(Func<IList<T>> getItems) where T : class
        {
            lock (SyncRoot)
            {
                CheckDataClientState();

                return getItems();
            }
        }
        
        protected IList<T> GetClassItems<T>(long siteId, Func<long, IList<T>> getItems) where T : class
        {
            lock (SyncRoot)
            {
                CheckDataClientState();

                return getItems(siteId);
            }
        }

        protected IList<T> GetItems<T>(string groupName, long siteId, Func<string, long, IList<T>> getItems) where T : struct
        {
            lock (SyncRoot)
            {
                CheckDataClientState();

                return getItems(groupName, siteId);
            }
        }

        protected IList<T> GetClassItems<T>(string groupName, long siteId, Func<string, long, IList<T>> getItems) where T : class
        {
            lock (SyncRoot)
            {
                CheckDataClientState();

                return getItems(groupName, siteId);
            }
        }
    }
}
