using System;

namespace JalvaRa.SyncEngine.Dashboard
{
    public class Progress
    {
        // used to synchronize access to all shared state
        private object progressUpdate;

        // the current synchronization progress
        private ProgressSnapshot? progress;

        // the time that the last synchronization was completed
        private DateTime? lastSyncedAtUtc;

        internal Progress()
        {
            // init all shared state
            this.progressUpdate = new object();
        }

        /// <summary>
        /// Null until SetProgress is first called; the snapshot is a value type, so callers get a
        /// copy.
        /// </summary>
        public ProgressSnapshot? GetProgress()
        {
            // synchronize access to progress
            lock (progressUpdate)
            {
                return this.progress;
            }
        }

        public ProgressSnapshot SetProgress(ProgressSnapshot newProgress)
        {
            // synchronize access to progress
            lock (progressUpdate)
            {
                this.progress = newProgress;
                return newProgress;
            }
        }

        public DateTime? GetLastSyncedAt()
        {
            // synchronize access to progress
            lock (progressUpdate)
            {
                // Null until SetLastSyncedAt is first called.
                return this.lastSyncedAtUtc;
            }
        }

        /// <summary>
        /// ToUniversalTime treats an Unspecified kind as local time and leaves Utc unchanged; the
        /// converted value is both stored and returned.
        /// </summary>
        public DateTime SetLastSyncedAt(DateTime syncCompletedAt)
        {
            // synchronize access to progress
            lock (progressUpdate)
            {
                // ensure that record timestamp is stored as UTC
                var syncCompletedAtUtc = syncCompletedAt.ToUniversalTime();
                this.lastSyncedAtUtc = syncCompletedAtUtc;
                return syncCompletedAtUtc;
            }
        }
    }
}
