/*
 * Tests for MultithreadedCollectionQueueBase through a subclass that copies each processed batch
 * into a BlockingCollection. A batch is handed on when MaxQueueItemsBeforeProcessing items have
 * gathered or when CheckPeriod passes. OnBatch lets a test fail a batch or hold the processing
 * thread, and ErrorLogger receives the failures. Next waits on the background processing so the
 * tests can assert on batches in order.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using Obrotro.Monitor.Common;
using Xunit;

namespace Tests.ObrotroMonitorCommon
{
    public class QueueTests
    {
        private sealed class Queue : MultithreadedCollectionQueueBase<int>
        {
            public readonly BlockingCollection<int[]> Batches = new BlockingCollection<int[]>();
            /// <summary>
            /// Accepts every batch by default; tests swap in a predicate that fails or blocks.
            /// </summary>
            public Func<Collection<int>, bool> OnBatch = b => true;

            public Queue(int batchSize, TimeSpan period)
            {
                MaxQueueItemsBeforeProcessing = batchSize;
                CheckPeriod = period;
            }

            public void Add(int i) => AddToQueue(i);

            protected override void ProcessData(Collection<int> data)
            {
                // The inner exception lets the test check that the logged text includes the root
                // cause.
                if (!OnBatch(data)) throw new InvalidOperationException("bad batch", new Exception("root cause"));
                Batches.Add(data.ToArray());
            }

            /// <summary>
            /// Gives null after 5 seconds, so a batch that never arrives fails the assert instead
            /// of hanging the test.
            /// </summary>
            public int[] Next() => Batches.TryTake(out var b, 5000) ? b : null;
        }

        [Fact]
        public void SmallBatchIsHandedOnWhenThePeriodPasses()
        {
            // The batch size of 1000 is never reached, so only the 100 ms period can deliver the
            // single item.
            using (var q = new Queue(1000, TimeSpan.FromMilliseconds(100)))
            {
                q.Add(7);
                Assert.Equal(new[] { 7 }, q.Next());
            }
        }

        [Fact]
        public void FailingBatchIsLoggedAndLaterBatchesGoOn()
        {
            using (var q = new Queue(1, TimeSpan.FromMilliseconds(100)))
            {
                var errors = new BlockingCollection<string>();
                q.ErrorLogger = (f, a) => errors.Add(string.Format(f, a));
                // Batch [1] throws and is logged; the later batch [2] must still be processed.
                q.OnBatch = b => b[0] != 1;
                q.Add(1);
                Assert.True(errors.TryTake(out var error, 5000));
                Assert.Contains("bad batch", error);
                Assert.Contains("Internal Error: root cause", error);
                q.Add(2);
                Assert.Equal(new[] { 2 }, q.Next());
            }
        }

        [Fact]
        public void FullBatchGoesOnBeforeThePeriodAndOverflowIsDroppedOnce()
        {
            using (var busy = new ManualResetEventSlim())
            using (var gate = new ManualResetEventSlim())
            using (var q = new Queue(1, TimeSpan.FromMinutes(5)))
            {
                // Sequence: batch [-1] blocks in ProcessData, and meanwhile MaxQueueItems+5 items
                // are queued. Only MaxQueueItems are kept, and one error is logged for the five
                // dropped. Although the batch size is 1, everything queued while busy comes back
                // as one batch. The 5-minute period rules out timed delivery.
                var errors = 0;
                q.ErrorLogger = (f, a) => Interlocked.Increment(ref errors);
                q.OnBatch = b => { busy.Set(); gate.Wait(); return true; };
                q.Add(-1);
                Assert.True(busy.Wait(5000));
                for (var i = 0; i < q.MaxQueueItems + 5; i++) q.Add(i);
                gate.Set();
                Assert.Equal(new[] { -1 }, q.Next());
                Assert.Equal(Enumerable.Range(0, q.MaxQueueItems), q.Next());
                Assert.Equal(1, errors);
            }
        }

        [Fact]
        public void HardCapGrowsWithSmallBatchesOnly()
        {
            using (var q = new Queue(50, TimeSpan.FromMinutes(5)))
            {
                // Batch size 50 gives a cap of 50000, 1000 times the batch size. Batch size 500
                // gives 100000 rather than 500000, so larger batches raise the cap less.
                Assert.Equal(50000, q.MaxQueueItems);
                q.MaxQueueItemsBeforeProcessing = 500;
                Assert.Equal(100000, q.MaxQueueItems);
            }
        }
    }
}
