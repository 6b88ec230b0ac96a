/*
 * Keeps one process-wide repository that passes local test entry reads, inserts and deletes to a
 * pluggable data provider, and it also caches one list of entries. InitializeDataRepository stores
 * the provider on the lazily built singleton. Every data method then takes the proxy write lock,
 * checks that a provider is set, and calls it through a local function. RefreshLocalTestEntries
 * fetches through that same path and then replaces the cached list under a second lock, and
 * LocalTestEntries reads that list as a copy. The provider must be set before any data call, or
 * EnsureDataProxy throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Dravenor.Utilities.Extensions.Threading;
using Dravenor.Vuem.Common.Libraries;

namespace Dravenor.Common.Data.Agent
{
    /// <summary>
    /// With the error flag set to true, any code that references this type fails to compile instead
    /// of only getting a warning.
    /// </summary>
    [Obsolete("SQL CE functions are obsolete", true)]
    public class AgentUxTestDataRepository : IAgentUxTestDataRepository
    {
        /// <summary>
        /// Lazy in its default thread-safety mode runs the factory once, so concurrent first reads
        /// of Instance share one object, and the private constructor keeps it the only one.
        /// </summary>
        private static readonly Lazy<AgentUxTestDataRepository> _instance =
            new Lazy<AgentUxTestDataRepository>(() => new AgentUxTestDataRepository());

        /// <summary>
        /// Guards _dataProxy: setting it, closing it and every provider call take this write lock,
        /// so provider calls run one at a time.
        /// </summary>
        private readonly ReaderWriterLockSlim _dataProxyLocker = new ReaderWriterLockSlim();

        /// <summary>
        /// Cache that only RefreshLocalTestEntries fills; it is read and written only under
        /// _localTestEntriesLocker.
        /// </summary>
        private readonly IList<LocalSystemMonitoringEntry> _localTestEntries =
            new List<LocalSystemMonitoringEntry>();

        private readonly ReaderWriterLockSlim _localTestEntriesLocker = new ReaderWriterLockSlim();
        private bool _disposed;
        private IAgentUxTestDataProvider _dataProxy;

        private AgentUxTestDataRepository()
        {
        }

        public static AgentUxTestDataRepository Instance => _instance.Value;


        /// <summary>
        /// Returns a copy taken under the read lock, so callers can enumerate it safely while
        /// RefreshLocalTestEntries may clear and refill the underlying list.
        /// </summary>
        public IList<LocalSystemMonitoringEntry> LocalTestEntries
        {
            get
            {
                using (_localTestEntriesLocker.GetReadLock())
                {
                    return _localTestEntries.ToList();
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~AgentUxTestDataRepository()
        {
            Dispose(false);
        }

        private void Dispose(bool disposing)
        {
            if (_disposed)
                return;

            if (disposing)
            {
                // Managed locks are touched only on the Dispose path, not from the finalizer,
                // where they may already have been finalized.
                _dataProxyLocker.Dispose();
            }

            _disposed = true;
        }

        private void SetDataProxy(IAgentUxTestDataProvider agentUxTestDataProvider)
        {
            using (_dataProxyLocker.GetWriteLock())
            {
                _dataProxy = agentUxTestDataProvider;
            }
        }

        public static void InitializeDataRepository(IAgentUxTestDataProvider agentUxTestDataProvider)
        {
            Instance.SetDataProxy(agentUxTestDataProvider);
        }

        public void CloseDataRepositoryConnection()
        {
            using (_dataProxyLocker.GetWriteLock())
            {
                // Only a provider of type AgentUxTestDatabaseClient is closed; any other provider
                // is left as it is, and the reference stays set in both cases.
                var localClient = _dataProxy as AgentUxTestDatabaseClient;
                localClient?.Close();
            }
        }

        public void RefreshLocalTestEntries(DateTime startDate, DateTime endDate)
        {
            // The GetLocalTestEntries argument is evaluated first, under the proxy lock, and
            // finishes before RefreshCollection takes the entries lock, so the two locks are never
            // held at once; if the fetch throws, the cache keeps its old contents.
            RefreshCollection(_localTestEntries, _localTestEntriesLocker,
                GetLocalTestEntries(startDate, endDate, _GetLocalTestEntriesWrapper));
            
            return;

            // Reads _dataProxy when invoked, which happens inside the proxy lock after
            // EnsureDataProxy has passed.
            IList<LocalSystemMonitoringEntry> _GetLocalTestEntriesWrapper(DateTime startDateW, DateTime endDateW)
            {
                return _dataProxy.GetLocalTestEntries(startDateW, endDateW);
            }
        }

        public IList<LocalSystemMonitoringEntry> GetLocalTestEntries(DateTime startDate, DateTime endDate)
        {
            return GetLocalTestEntries(startDate, endDate, _GetLocalTestEntriesWrapper);

            IList<LocalSystemMonitoringEntry> _GetLocalTestEntriesWrapper(DateTime startDateW, DateTime endDateW)
            {
                return _dataProxy.GetLocalTestEntries(startDateW, endDateW);
            }
        }

        public bool CreateLocalTestEntry(LocalSystemMonitoringEntry entry)
        {
            return WriteOperation(entry, _CreateLocalTestEntryWrapper);

            bool _CreateLocalTestEntryWrapper(LocalSystemMonitoringEntry localSystemMonitoringEntry)
            {
                return _dataProxy.CreateLocalTestEntry(localSystemMonitoringEntry);
            }
        }

        public bool DeleteLocalTestEntry(LocalSystemMonitoringEntry entry)
        {
            // DeleteOperation turns the entry into its SampleId key, and the local function passes
            // that long to the provider.
            return DeleteOperation(entry, _DeleteLocalTestEntryWrapper);

            bool _DeleteLocalTestEntryWrapper(long localSystemMonitoringEntry)
            {
                return _dataProxy.DeleteLocalTestEntry(localSystemMonitoringEntry);
            }
        }

        public bool DeleteLocalTestEntries(DateTime startDate, DateTime endDate)
        {
            return WriteOperation(startDate, endDate, _DeleteLocalTestEntriesWrapper);

            bool _DeleteLocalTestEntriesWrapper(DateTime startDateW, DateTime endDateW)
            {
                return _dataProxy.DeleteLocalTestEntries(startDateW, endDateW);
            }
        }

        private void EnsureDataProxy()
        {
            if (_dataProxy == null)
                throw new NullReferenceException("Agent host ILocalDataProvider not set");
        }

        private static void RefreshCollection<T>(ICollection<T> collection, ReaderWriterLockSlim locker,
            IEnumerable<T> newItems) where T : struct
        {
            using (locker.GetWriteLock())
            {
                collection.Clear();
                // Clear runs before newItems is copied, so a null newItems makes ToList throw
                // after the cache has been emptied.
                newItems.ToList().ForEach(collection.Add);
            }
        }

        private IList<T> GetLocalTestEntries<T>(DateTime startDate, DateTime endDate,
            Func<DateTime, DateTime, IList<T>> getLocalTestEntriesWrapper) where T : struct
        {
            // The write lock is taken even for reads, so a query waits for any insert, delete,
            // close or provider swap in progress.
            using (_dataProxyLocker.GetWriteLock())
            {
                EnsureDataProxy();

                return getLocalTestEntriesWrapper(startDate, endDate);
            }
        }

        private bool WriteOperation<T>(T entry, Func<T, bool> localTestEntryOperationWrapper) where T : struct
        {
            using (_dataProxyLocker.GetWriteLock())
            {
                EnsureDataProxy();

                return localTestEntryOperationWrapper(entry);
            }
        }

        private bool DeleteOperation<T>(T entry, Func<long, bool> localTestEntryOperationWrapper) where T : struct
        {
            using (_dataProxyLocker.GetWriteLock())
            {
                EnsureDataProxy();

                // The key is resolved inside the lock, and an unsupported entry type throws
                // ArgumentException before the provider is called.
                var key = GetKeyFromEntry(entry);
                return localTestEntryOperationWrapper(key);
            }
        }

        private bool WriteOperation(DateTime startDate, DateTime endDate,
            Func<DateTime, DateTime, bool> localTestEntryOperationWrapper)
        {
            using (_dataProxyLocker.GetWriteLock())
            {
                EnsureDataProxy();

                return localTestEntryOperationWrapper(startDate, endDate);
            }
        }

        private static long GetKeyFromEntry<T>(T entry) where T : struct
        {
            // The struct is boxed for the type pattern: a LocalSystemMonitoringEntry with SampleId
            // 42 yields key 42, and any other struct type falls to default and throws.
            switch (entry)
            {
                case LocalSystemMonitoringEntry item:
                    return item.SampleId;
                default: throw new ArgumentException("AgentUxTestDataRepository error: type is unknown");
            }
        }
    }
}
