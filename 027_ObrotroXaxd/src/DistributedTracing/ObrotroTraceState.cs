/*
 * Reads a transaction guid and flags from an activity's tracestate, or else from its W3C trace id,
 * and writes them back as a tracestate member. The constructor tries TryParse first and the trace
 * id second; when neither gives a guid, TransactionGuid stays empty and TransactionSource stays
 * Unknown. UpdateTransactionId and UpdateCasState change only this object, and the activity
 * follows only after UpdateActivityWithCurrentState. SetObrotroTraceState and TryParse match
 * members by the same key prefix, so the member written first is the one read back.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;

namespace Obrotro.Xaxd.DistributedTracing
{
    /// <summary>
    /// The transaction id and flags an activity carries in its W3C tracestate, as one list member
    /// "obx={transaction guid N}-{flags}". An activity without that member takes its transaction
    /// id from its trace id. Kept on the activity as a custom property, shared with its children.
    /// </summary>
    public sealed class ObrotroTraceState
    {
        public const string ActivityPropertyName = "Obrotro.Xaxd.DistributedTracing.ObrotroTraceState";

        private const string TraceStateKey = "obx";

        /// <summary>
        /// Built by the private constructor, so its source is Unknown, its flags are None,
        /// TransactionId is null and IsCasTrace is false.
        /// </summary>
        public static readonly ObrotroTraceState EmptyObrotroTraceState = new ObrotroTraceState();

        [Flags]
        public enum ObrotroTraceStateFlags
        {
            None = 0,
            IsCasTrace = 1,
        }

        public enum TxSource
        {
            Unknown,
            TraceId,
            TraceState,
            Explicit,
        }

        private ObrotroTraceStateFlags _flags;

        private ObrotroTraceState()
        {
        }

        public ObrotroTraceState(Activity activity)
        {
            // When the parse fails, TryParse leaves _flags at None, so flags only come from a
            // tracestate member that parses completely.
            if (TryParse(activity.TraceStateString, out var transactionGuid, out _flags))
            {
                TransactionGuid = transactionGuid;
                TransactionSource = TxSource.TraceState;
            }
            else if (activity.IdFormat == ActivityIdFormat.W3C
                && Guid.TryParseExact(activity.TraceId.ToHexString(), "N", out transactionGuid) && transactionGuid != Guid.Empty)
            {
                // A W3C trace id is 32 hex digits, which read directly as an "N" guid, so the
                // trace id and the transaction guid show the same digits.
                TransactionGuid = transactionGuid;
                TransactionSource = TxSource.TraceId;
            }
        }

        public Guid TransactionGuid { get; private set; }

        public string TransactionId
        {
            // Unlike the unhyphenated "N" form in the tracestate, "D" gives the hyphenated
            // 8-4-4-4-12 grouping.
            get { return TransactionGuid == Guid.Empty ? null : TransactionGuid.ToString("D", CultureInfo.InvariantCulture); }
        }

        public TxSource TransactionSource { get; private set; }

        public bool IsCasTrace
        {
            get { return (_flags & ObrotroTraceStateFlags.IsCasTrace) != 0; }
        }

        public void UpdateTransactionId(Guid transactionId)
        {
            TransactionGuid = transactionId;
            TransactionSource = TxSource.Explicit;
        }

        public void UpdateCasState(bool isCasTrace)
        {
            // Only the IsCasTrace bit changes and other parsed bits stay, so flags 3 with false
            // become 2.
            _flags = isCasTrace ? _flags | ObrotroTraceStateFlags.IsCasTrace : _flags & ~ObrotroTraceStateFlags.IsCasTrace;
        }

        /// <summary>Writes this state into the activity's tracestate.</summary>
        public void UpdateActivityWithCurrentState(Activity activity)
        {
            activity.TraceStateString = SetObrotroTraceState(activity.TraceStateString, TransactionGuid, _flags);
        }

        /// <summary>The tracestate with this product's member replaced by the given one, first in the list.</summary>
        public static string SetObrotroTraceState(string tracestate, Guid transactionId, ObrotroTraceStateFlags flags)
        {
            var member = TraceStateKey + "=" + transactionId.ToString("N", CultureInfo.InvariantCulture) + "-" + ((int)flags).ToString(CultureInfo.InvariantCulture);
            // Blank entries and every member with this key are dropped, and the rest keep their
            // order: "a=1, obx=x-0,,b=2" becomes "M,a=1,b=2" for a new member M, and a null
            // tracestate gives M alone.
            var others = (tracestate ?? string.Empty).Split(',').Select(m => m.Trim())
                .Where(m => m.Length != 0 && !m.StartsWith(TraceStateKey + "=", StringComparison.Ordinal));
            return string.Join(",", new[] { member }.Concat(others));
        }

        private static bool TryParse(string tracestate, out Guid transactionId, out ObrotroTraceStateFlags flags)
        {
            transactionId = Guid.Empty;
            flags = ObrotroTraceStateFlags.None;
            var member = (tracestate ?? string.Empty).Split(',').Select(m => m.Trim())
                .FirstOrDefault(m => m.StartsWith(TraceStateKey + "=", StringComparison.Ordinal));
            if (member == null) return false;
            // An "N" guid has no hyphens, so a valid member splits into exactly two parts, while a
            // hyphenated guid gives more parts and fails.
            var parts = member.Substring(TraceStateKey.Length + 1).Split('-');
            if (parts.Length != 2 || !Guid.TryParseExact(parts[0], "N", out transactionId)
                || !int.TryParse(parts[1], NumberStyles.None, CultureInfo.InvariantCulture, out var flagValue))
            {
                return false;
            }
            // Any non-negative integer is cast unchecked, so unknown bits are kept and written
            // back later.
            flags = (ObrotroTraceStateFlags)flagValue;
            return true;
        }
    }
}
