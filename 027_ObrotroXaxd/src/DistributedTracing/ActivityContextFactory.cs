using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Globalization;
using System.Linq;

namespace Obrotro.Xaxd.DistributedTracing
{
    /// <summary>
    /// Builds ActivityContext values from traceparent or tracestate strings, transaction GUIDs, or
    /// header collections.
    /// </summary>
    public static class ActivityContextFactory
    {
        /// <summary>
        /// TryParse will do the trace id processing itself
        /// Example on what to pass to this function were to get <paramref name="traceParent"/>
        /// <c>string traceId = Activity.Current?.TraceId.ToHexString() ?? c_defaultTraceID;</c> to to invoke this function <br />
        /// then use <c>string tParent = "00" + "-" + traceId + "-" + c_defaultSpanId + "-" + traceFlags</c> to get the value of <paramref name="traceParent"/>
        /// </summary>
        /// <param name="traceParent"></param>
        /// <param name="traceState"></param>
        /// <returns></returns>
        public static ActivityContext Create(string traceParent, string traceState)
        {
            // The TryParse result is ignored; on failure the context is default, with all-zero
            // ids.
            ActivityContext.TryParse(traceParent, traceState, out var context);

            return context;
        }
        
        /// <summary>
        /// Generates an <see cref="ActivityContext"/> given a transaction id from the NetScaler device.
        /// To do so, we need to split the guid in two and create the a 128-bit trace id 
        /// This may change in the future, see https://w3c.github.io/distributed-tracing/report-trace-context.html#trace-id for more information
        /// </summary>
        /// <param name="transactionId"></param>
        /// <param name="isCasStart"></param>
        /// <returns></returns>
        public static ActivityContext Create(Guid transactionId, bool isCasStart = false)
        {
            // An empty GUID cannot form a valid trace id, so default is returned instead.
            if (transactionId == Guid.Empty)
            {
                return default;
            }

            string tracestate = null;

            if (isCasStart)
            {
                tracestate = ObrotroTraceState.SetObrotroTraceState(tracestate, transactionId, ObrotroTraceState.ObrotroTraceStateFlags.IsCasTrace);
            }

            // The "N" format gives 32 hex digits with no dashes, which is exactly the 128-bit
            // trace id length, so the GUID becomes the trace id and a fresh span id is generated.
            return new ActivityContext(ActivityTraceId.CreateFromString(transactionId.ToString("N", CultureInfo.InvariantCulture).AsSpan()), IdGenerators.GenerateInternalSpanId(), ActivityTraceFlags.None, tracestate, false);
        }

        public static ActivityContext Create<T>(T headers, TryGetValues<T> tryGetValues)
        {
            // W3C traceparent takes precedence; transaction id headers are the fallback only when
            // it is absent or invalid. Neither path here sets the CAS flag.
            if (!TrySetTraceContext(headers, tryGetValues, false, out var context))
            {
                TrySetTransactionId(headers, tryGetValues, false, out context);
            }

            return context;
        }

        public static ActivityContext Create(NameValueCollection headers)
        {
            return Create(headers, NameValueCollectionTryGetValues);
        }

        internal static bool NameValueCollectionTryGetValues(NameValueCollection headers, string name, out IEnumerable<string> values)
        {
            values = headers.GetValues(name);
            // GetValues returns null for a missing header, which is reported as not found.
            return values != null;
        }

        internal static bool TrySetTraceContext<T>(T headers, TryGetValues<T> tryGetValues, bool isCasStart, out ActivityContext context)
        {
            context = default;

            if (tryGetValues(headers, "traceparent", out var traceparentCollection))
            {
                var traceparent = traceparentCollection?.FirstOrDefault();
                // Only the first traceparent value is used; duplicate headers beyond it are
                // ignored.
                if (traceparent != null && !string.IsNullOrEmpty(traceparent))
                {
                    // If traceparent is given then try to parse tracestate otherwise the context will always be ignored
                    string tracestate = null;
                    if (tryGetValues(headers, "tracestate", out var tracestateCollection))
                    {
                        // Repeated tracestate headers are joined with commas, which is the W3C
                        // list form.
                        tracestate = tracestateCollection != null ? string.Join(",", tracestateCollection) : null;
                    }

                    if (isCasStart && TryFindTransactionId(headers, tryGetValues, out var transactionId))
                    {
                        tracestate = ObrotroTraceState.SetObrotroTraceState(tracestate, transactionId, ObrotroTraceState.ObrotroTraceStateFlags.IsCasTrace);
                    }

                    // A malformed traceparent makes the whole call fail, even when a tracestate
                    // was present.
                    return ActivityContext.TryParse(traceparent, tracestate, out context);
                }

                return false;
            }

            return false;
        }

        internal static bool TrySetTransactionId<T>(T headers, TryGetValues<T> tryGetValues, bool isCasStart, out ActivityContext context)
        {
            if (TryFindTransactionId(headers, tryGetValues, out var transactionGuid))
            {
                context = Create(transactionGuid, isCasStart);
                return true;
            }

            context = default;
            return false;
        }

        /// <summary>
        /// Headers are checked in a fixed order and the first one that holds a parsable GUID wins.
        /// An empty-GUID value counts as not found.
        /// </summary>
        internal static bool TryFindTransactionId<T>(T headers, TryGetValues<T> tryGetValues, out Guid transactionGuid)
        {
            transactionGuid = IsHeaderAGuid(headers, tryGetValues, "Obrotro-TransactionId");
            if (transactionGuid == Guid.Empty)
            {
                transactionGuid = IsHeaderAGuid(headers, tryGetValues, "X-Cws-TransactionId");
            }
            if (transactionGuid == Guid.Empty)
            {
                transactionGuid = IsHeaderAGuid(headers, tryGetValues, "X-Xd-TransactionId");
            }

            if (transactionGuid == Guid.Empty)
            {
                return false;
            }

            return true;
        }

        private static Guid IsHeaderAGuid<T>(T headers, TryGetValues<T> tryGetValues, string guidHeaderName)
        {
            var hasTransactionId = tryGetValues(headers, guidHeaderName, out var transactionIdCollection);

            if (!hasTransactionId)
            {
                return Guid.Empty;
            }

            if (transactionIdCollection == null)
            {
                return Guid.Empty;
            }

            // Within one header, the first parsable value is taken and unparsable ones are
            // skipped.
            foreach (var transactionIdString in transactionIdCollection)
            {
                if (Guid.TryParse(transactionIdString, out var transactionGuid))
                {
                    return transactionGuid;
                }
            }

            return Guid.Empty;
        }

        public delegate bool TryGetValues<in T>(T headers, string headerName, out IEnumerable<string> headerValues);
    }
}
