/*
 * Tests JsonTextFormatter indentation, the SubsetsOf chunking extension, and SequencedTimer driven
 * by a FibonacciIntervalSequencer. The timer tests collect each dispatch's event args in a
 * lock-and-pulse list, so the test thread waits for the nth run with a timeout instead of
 * sleeping.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Obrotro.Networking.WebSocket.Core;
using Obrotro.Networking.WebSocket.Rpc;
using Xunit;

namespace Tests.ObrotroNetworkingWebSocket
{
    public class CoreTests
    {
        [Fact]
        public void JsonTextFormatter_IndentsNestedJsonAndKeepsStrings()
        {
            // The input holds an empty object and a string with a comma, braces and an escaped
            // quote; the indent is 2.
            var text = JsonTextFormatter.Format("{\"a\":[1,2],\"b\":{},\"c\":\"x, {y}\\\"\"}", 2);

            var nl = Environment.NewLine;
            // Commas, braces and quotes inside the string are left untouched, and the empty object
            // stays {} on one line.
            Assert.Equal("{" + nl + "  \"a\": [" + nl + "    1," + nl + "    2" + nl + "  ]," + nl +
                         "  \"b\": {}," + nl + "  \"c\": \"x, {y}\\\"\"" + nl + "}", text);
        }

        [Fact]
        public void SubsetsOf_SplitsInOrderWithoutSkippingAtBoundaries()
        {
            // Five items in chunks of two give 2, 2 and a last chunk of 1.
            var subsets = new[] { 1, 2, 3, 4, 5 }.SubsetsOf(2).ToList();

            Assert.Equal(new[] { "1,2", "3,4", "5" }, subsets.Select(s => string.Join(",", s)));
            // ToList enumerates the result, so the assertion also catches an exception raised only
            // while iterating.
            Assert.Throws<ArgumentOutOfRangeException>(() => new[] { 1 }.SubsetsOf(0).ToList());
        }

        [Fact]
        public async Task SequencedTimer_RunsAlongTheSequenceAndStopsWhenDisposed()
        {
            var runs = new BlockingCollectionOfArgs();
            var timer = new SequencedTimer(new FibonacciIntervalSequencer(TimeSpan.FromMilliseconds(100), TimeSpan.FromSeconds(10)));
            timer.DispatchAsync += (sender, e) =>
            {
                runs.Add(e);
                // Only the first run throws, and later runs are still expected.
                if (runs.Count == 1) throw new InvalidOperationException("handler failure is logged, not fatal");
                return Task.CompletedTask;
            };

            // A zero delay schedules the first run at once.
            await timer.ScheduleInAsync(TimeSpan.Zero);
            var second = runs.Take(TimeSpan.FromSeconds(10), 2);
            timer.Dispose();

            // The first run after a reset is a long-interval run; the second, 100 ms later with a
            // 10 s window, is not. The handler's exception did not stop the timer.
            Assert.True(runs[0].IsLongInterval);
            Assert.Equal(TimeSpan.FromMilliseconds(100), runs[0].NextInterval);
            Assert.False(second.IsLongInterval);
            Assert.True(timer.IsDisposed);
            // The count is taken after Dispose, and four 100 ms intervals later it must be
            // unchanged.
            var count = runs.Count;
            await Task.Delay(400);
            Assert.Equal(count, runs.Count);
        }

        [Fact]
        public async Task SequencedTimer_PositiveResetDelayRestartsTheSequence()
        {
            var runs = new BlockingCollectionOfArgs();
            var timer = new SequencedTimer(new FibonacciIntervalSequencer(TimeSpan.FromSeconds(5), TimeSpan.FromSeconds(50)));
            timer.DispatchAsync += (sender, e) =>
            {
                runs.Add(e);
                // The first run asks for a 50 ms reset delay, which restarts the sequence before
                // the second run.
                if (runs.Count == 1) e.ResetDelay = TimeSpan.FromMilliseconds(50);
                return Task.CompletedTask;
            };

            await timer.ScheduleInAsync(TimeSpan.Zero);
            var second = runs.Take(TimeSpan.FromSeconds(10), 2);
            timer.Dispose();

            // Without the reset the second run would come 5 s later and not be long.
            Assert.True(second.IsLongInterval);
        }

        /// <summary>
        /// Thread-safe list of dispatched args. Add wakes waiters, and Take blocks until the given
        /// count of items exists or fails once the timeout passes.
        /// </summary>
        sealed class BlockingCollectionOfArgs
        {
            readonly System.Collections.Generic.List<SequencedTimerEventArgs> m_items = new System.Collections.Generic.List<SequencedTimerEventArgs>();

            public int Count { get { lock (m_items) return m_items.Count; } }

            public SequencedTimerEventArgs this[int index] { get { lock (m_items) return m_items[index]; } }

            public void Add(SequencedTimerEventArgs e) { lock (m_items) { m_items.Add(e); Monitor.PulseAll(m_items); } }

            public SequencedTimerEventArgs Take(TimeSpan timeout, int count)
            {
                var end = DateTime.UtcNow + timeout;
                lock (m_items)
                {
                    while (m_items.Count < count)
                    {
                        var left = end - DateTime.UtcNow;
                        Assert.True(left > TimeSpan.Zero, "timer did not run " + count + " times");
                        // Wait releases the lock and wakes on Add's PulseAll or when the remaining
                        // time runs out. The loop then checks the count again.
                        Monitor.Wait(m_items, left);
                    }
                    // The count is one-based, and the item is returned without being removed.
                    return m_items[count - 1];
                }
            }
        }
    }
}
