/*
 * Exposes the LocalSystemData operations of AgentUxTestDataClient through IAgentUxTestDataProvider
 * and serializes every call on SyncRoot. InternalOpen replaces CachedDataClient with a freshly
 * opened AgentUxTestDataClient built from ConnectionString; Open must have succeeded before any
 * public method runs, or CheckDataClientState throws. Each public method hands its arguments and a
 * private forwarding method to a locking helper. The helper checks the client and calls the
 * forwarding method, which casts CachedDataClient to AgentUxTestDataClient and passes the call on.
 */
namespace Dravenor.Common.Data.SqlServerCe
{
    using System;
    using System.Collections.Generic;
    using Utilities.Common;
    using Vuem.Common.Libraries;

    [Obsolete("SQL CE functions are obsolete", true)]
    public class BaseAgentUxTestDataClient : BaseCachedDataClient, IAgentUxTestDataProvider
    {
        public BaseAgentUxTestDataClient(ILogger logger) : base(logger)
        {
        }
        
        protected override void InternalOpen()
        {
            // Any earlier client is closed and dropped before the replacement is created.
            InternalClose();

            CachedDataClient = new AgentUxTestDataClient {ConnectionString = ConnectionString};
            CachedDataClient.Open();
        }

        //Local UX test
        
        public IList<LocalSystemMonitoringEntry> GetLocalTestEntries(DateTime startDate, DateTime endDate)
        {
            // T is inferred as LocalSystemMonitoringEntry, which the helper's struct constraint
            // requires to be a value type.
            return GetItems(startDate, endDate, GetLocalTestEntriesFromClient);
        }

        public bool CreateLocalTestEntry(LocalSystemMonitoringEntry entry)
        {
            // The struct-constrained generic GetItem is chosen because entry is a value type, and
            // its bool result is passed back unchanged.
            return GetItem(entry, CreateLocalTestEntryInClient);
        }

        public bool DeleteLocalTestEntry(long entryId)
        {
            // Both GetItem overloads accept a long; overload resolution prefers the non-generic
            // one, which does the same lock, check and call.
            return GetItem(entryId, DeleteLocalTestEntryFromClient);
        }

        public bool DeleteLocalTestEntries(DateTime startDate, DateTime endDate)
        {
            // The delegate returns bool, so the non-generic GetItems overload is chosen over the
            // list-returning generic one.
            return GetItems(startDate, endDate, DeleteLocalTestEntriesFromClient);
        }
        
        private IList<T> GetItems<T>(DateTime startDate, DateTime endDate, Func<DateTime, DateTime, IList<T>> getItems) where T : struct
        {
            lock (SyncRoot)
            {
                CheckDataClientState();

                return getItems(startDate, endDate);
            }
        }
        
        private bool GetItem<T>(T dataItem, Func<T, bool> getItem) where T : struct
        {
            lock (SyncRoot)
            {
                CheckDataClientState();

                return getItem(dataItem);
            }
        }
        
        private bool GetItem(long entryId, Func<long, bool> getItem)
        {
            lock (SyncRoot)
            {
                CheckDataClientState();

                return getItem(entryId);
            }
        }
        
        private bool GetItems(DateTime startDate, DateTime endDate, Func<DateTime, DateTime, bool> getItems)
        {
            lock (SyncRoot)
            {
                CheckDataClientState();

                return getItems(startDate, endDate);
            }
        }
        
        //Local UX test
        private IList<LocalSystemMonitoringEntry> GetLocalTestEntriesFromClient(DateTime startDate, DateTime endDate)
        {
            // The cast holds because InternalOpen here stores an AgentUxTestDataClient; a subclass
            // override that stored another type would get InvalidCastException.
            return ((AgentUxTestDataClient)CachedDataClient).GetLocalTestEntries(startDate, endDate);
        }

        private bool CreateLocalTestEntryInClient(LocalSystemMonitoringEntry entry)
        {
            return ((AgentUxTestDataClient)CachedDataClient).CreateLocalTestEntry(entry);
        }

        private bool DeleteLocalTestEntryFromClient(long entryId)
        {
            return ((AgentUxTestDataClient) CachedDataClient).DeleteLocalTestEntry(entryId);
        }

        private bool DeleteLocalTestEntriesFromClient(DateTime startDate, DateTime endDate)
        {
            return ((AgentUxTestDataClient) CachedDataClient).DeleteLocalTestEntries(startDate, endDate);
        }
    }
}
