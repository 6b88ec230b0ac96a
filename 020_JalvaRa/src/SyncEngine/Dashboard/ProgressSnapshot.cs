/*
 * Point-in-time sync progress as bytes and items done against their totals, plus estimated time
 * remaining.
 */
using System;

namespace JalvaRa.SyncEngine.Dashboard
{
    public struct ProgressSnapshot
    {
        public long BytesTotal;
        public long BytesDone;
        public int ItemsTotal;
        public int ItemsDone;
        public TimeSpan TimeRemaining;
    }
}
