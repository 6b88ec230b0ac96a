/*
 * Holds the state shared by the cache clients: the logger, the connection string, the current
 * BaseSqlCeDataClient and the SyncRoot lock that guards it. Open and Close take the lock and call
 * the subclass's InternalOpen or the common InternalClose, and IsOpened reads the client's state
 * under the same lock. CheckDataClientState only tests that a client is set, not that it is open.
 */
namespace Dravenor.Common.Data.SqlServerCe
{
    using System;
    using System.Data;
    using Utilities.Common;

    [Obsolete("SQL CE functions are obsolete", true)]
    public abstract class BaseCachedDataClient
    {
        public const string AccessExceptionMessage = "Error while accessing Local Cache!";

        public const string AccessExceptionMessageCaption = "Local Cache Access";

        protected readonly ILogger Logger;

        protected BaseSqlCeDataClient CachedDataClient;

        private string _connectionString;

        protected readonly object SyncRoot = new object();

        protected BaseCachedDataClient(ILogger logger)
        {
            Logger = logger;
        }

        public string ConnectionString
        {
            get => _connectionString;
            // Changing it leaves an already open client untouched; it matters only when
            // InternalOpen builds the next client.
            set => _connectionString = value;
        }

        public bool IsOpened
        {
            get { lock (SyncRoot) return IsDataClientOpened(); }
        }

        protected abstract void InternalOpen();

        public void Open()
        {
            lock (SyncRoot)
                InternalOpen();
        }

        public void Close()
        {
            lock (SyncRoot)
                InternalClose();
        }

        protected void CheckDataClientState()
        {
            // Thrown explicitly when no client is set, which is the case before Open has run and
            // after Close.
            if (CachedDataClient == null)
                throw new NullReferenceException("CachedDataClient is not set!");
        }

        protected void InternalClose()
        {
            if (CachedDataClient == null)
                return;

            // A client without a connection also reports Broken, so it takes the Abort path, which
            // returns at once. In every case the client reference is then cleared.
            if (CachedDataClient.State == ConnectionState.Broken)
                CachedDataClient.Abort();
            else
                CachedDataClient.Close();

            CachedDataClient = null;
        }

        private bool IsDataClientOpened()
        {
            return CachedDataClient != null && CachedDataClient.State == ConnectionState.Open;
        }
    }
}
