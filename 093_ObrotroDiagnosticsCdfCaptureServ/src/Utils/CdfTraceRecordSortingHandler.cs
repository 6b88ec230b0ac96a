using System;
using System.Collections.Generic;
using Obrotro.Diagnostics.Tracing;

namespace Obrotro.Diagnostics.CdfCaptureService.Utils
{
    /// <summary>
    /// Holds up to heapSize records and hands them on oldest first (by time, then arrival), so that
    /// records of several sources come out in time order; each gets the next trace number.
    /// </summary>
    internal sealed class CdfTraceRecordSortingHandler : ICdfCaptureTraceRecordHandler
    {
        private readonly ICdfCaptureTraceRecordHandler _handler;
        private readonly int _heapSize;
        private readonly SortedDictionary<Tuple<DateTime, long>, ICdfTraceRecord> _heap = new SortedDictionary<Tuple<DateTime, long>, ICdfTraceRecord>();
        private readonly object _lock = new object();
        private long _arrival;
        private long _traceNumber;

        public CdfTraceRecordSortingHandler(ICdfCaptureTraceRecordHandler handler, int heapSize, long firstTraceNumber)
        {
            _handler = handler;
            _heapSize = heapSize;
            _traceNumber = firstTraceNumber;
        }

        public void OnHandleRecord(ICdfTraceRecord traceRecord)
        {
            lock (_lock)
            {
                _heap.Add(Tuple.Create(traceRecord.Time, _arrival++), traceRecord);
                while (_heap.Count > _heapSize)
                {
                    WriteOldest();
                }
            }
        }

        /// <summary>Hands on every held record; returns the next trace number it would have given and starts again at firstTraceNumber.</summary>
        public long Flush(long firstTraceNumber)
        {
            lock (_lock)
            {
                while (_heap.Count > 0)
                {
                    WriteOldest();
                }
                var next = _traceNumber;
                _traceNumber = firstTraceNumber;
                return next;
            }
        }

        private void WriteOldest()
        {
            using (var first = _heap.GetEnumerator())
            {
                first.MoveNext();
                var oldest = first.Current;
                _heap.Remove(oldest.Key);
                oldest.Value.TraceNumber = _traceNumber++;
                _handler.OnHandleRecord(oldest.Value);
            }
        }
    }
}
