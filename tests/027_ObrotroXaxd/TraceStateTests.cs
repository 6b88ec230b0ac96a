/*
 * Checks how a transaction id travels in W3C trace state. A context from the factory passes it
 * into activities, SetTransactionId writes it while keeping other entries, and a child started
 * under the activity reads it back. The file also checks that key-value logging quotes a value
 * containing a comma.
 */
using System;
using System.Diagnostics;
using System.Text;
using Obrotro.Xaxd.DistributedTracing;
using Xunit;

namespace Tests.ObrotroXaxd
{
    public class TraceStateTests
    {
        [Fact]
        public void CasStartContextCarriesTransactionIdToActivities()
        {
            var transactionId = Guid.NewGuid();
            var context = ActivityContextFactory.Create(transactionId, isCasStart: true);
            // The parent ids and trace state are copied from the context by hand, and the activity
            // is never started. The extension methods read the trace state set on it directly.
            var activity = new Activity("op").SetParentId(context.TraceId, context.SpanId);
            activity.TraceStateString = context.TraceState;

            Assert.Equal(transactionId, activity.TransactionGuid());
            Assert.True(activity.IsCasActivity());
            // A context made without isCasStart, with no trace state copied, does not mark the
            // activity.
            Assert.False(new Activity("plain").SetParentId(ActivityContextFactory.Create(transactionId).TraceId, default(ActivitySpanId)).IsCasActivity());
        }

        [Fact]
        public void LoggedValueWithACommaIsQuoted()
        {
            // Quoting keeps a,b as a single value in the logged line.
            Assert.Equal("tags=\"a,b\"", new StringBuilder().AppendKvp("tags", "a,b").ToString());
        }

        [Fact]
        public void SetTransactionIdIsWrittenToTraceStateAndSharedWithChildren()
        {
            var transactionId = Guid.NewGuid();
            // Started with W3C ids so that trace state is carried and Activity.Current is set for
            // the child below.
            var activity = new Activity("op").SetIdFormat(ActivityIdFormat.W3C).Start();
            try
            {
                activity.TraceStateString = "other=1";
                activity.SetTransactionId(transactionId);
                // Right after setting, the source reads Explicit. Reading the same activity again
                // below reports TraceState, which shows where the id was found.
                Assert.Equal(ObrotroTraceState.TxSource.Explicit, activity.TransactionSource());
                // The transaction entry is placed first, and the existing other=1 entry is kept
                // after it.
                Assert.EndsWith(",other=1", activity.TraceStateString);

                var reread = new ObrotroTraceState(activity);
                Assert.Equal(transactionId, reread.TransactionGuid);
                Assert.Equal(ObrotroTraceState.TxSource.TraceState, reread.TransactionSource);

                // Starting while the parent is Activity.Current makes it this activity's parent,
                // and its trace state is inherited.
                var child = new Activity("child").Start();
                Assert.Equal(transactionId, child.TransactionGuid());
                child.Stop();
            }
            finally
            {
                // Stopping in finally restores Activity.Current even if an assertion fails.
                activity.Stop();
            }
        }
    }
}
