/*
 * Exercises the two worker base classes and the queued logger. CountingWorker checks that a
 * scheduled worker repeats InternalRun on its period and stops cleanly. LoopWorker checks that
 * Stop and Restart cancel the token and raise OnStopped each time. BlockedWorker checks that a run
 * which ignores its token is aborted. ListLogger collects entries so their order and fields can be
 * compared after CloseLogger.
 */
using System.Collections.Generic;
using System.Threading;
using Dravenor.Utilities.Common;
using Xunit;

namespace Tests.Dravenor058
{
    public class WorkerTests
    {
        private sealed class CountingWorker : BaseScheduledWorker
        {
            public int Runs;
            public int Stops;

            public CountingWorker() : base(null) { }

            /// <summary>
            /// A short period makes three runs come quickly within the test's wait.
            /// </summary>
            protected override int TimerPeriod() => 20;
            /// <summary>
            /// The increment is atomic because the test thread reads Runs while runs are still
            /// happening.
            /// </summary>
            protected override void InternalRun() => Interlocked.Increment(ref Runs);
            protected override void OnStop() => Stops++;
        }

        private sealed class LoopWorker : BaseWorker
        {
            public readonly ManualResetEventSlim Running = new ManualResetEventSlim();

            public LoopWorker() : base(null) { }

            protected override void InternalRun(CancellationToken token)
            {
                Running.Set();
                // Blocks until the token is cancelled, so the run ends only through Stop or
                // Restart.
                token.WaitHandle.WaitOne();
            }
        }

        [Fact]
        public void ScheduledWorkerRunsOnItsPeriodUntilStopped()
        {
            var worker = new CountingWorker();
            object stoppedBy = null;
            worker.OnStopped += sender => stoppedBy = sender;
            worker.Start();
            Assert.False(worker.Stopped);
            // Waits up to 5 s for at least three runs.
            SpinWait.SpinUntil(() => worker.Runs >= 3, 5000);
            worker.Stop();
            // The snapshot and 100 ms sleep show that no run starts after Stop returns.
            var runs = worker.Runs;
            Thread.Sleep(100);

            Assert.True(runs >= 3);
            Assert.Equal(runs, worker.Runs);
            Assert.True(worker.Stopped);
            // OnStop must be called once per Stop, and OnStopped must pass the worker as its
            // sender.
            Assert.Equal(1, worker.Stops);
            Assert.Same(worker, stoppedBy);
        }

        [Fact]
        public void WorkerThreadEndsWhenStoppedAndCanRestart()
        {
            var worker = new LoopWorker();
            var stops = 0;
            worker.OnStopped += _ => stops++;
            worker.Start();
            Assert.True(worker.Running.Wait(5000));
            // Resetting the event means the next Wait sees the restarted run, not the first one.
            worker.Running.Reset();

            worker.Restart();
            Assert.True(worker.Running.Wait(5000));
            Assert.False(worker.Stopped);
            worker.Stop();

            Assert.True(worker.Stopped);
            // Two stops are counted: one from Restart and one from the final Stop.
            Assert.Equal(2, stops);
        }

        // A consumer waiting on a queue that nothing fills any more ignores its token; Stop
        // aborts it after its wait, so a service stop does not hang.
        [Fact]
        public void StopEndsARunThatIgnoresItsToken()
        {
            var worker = new BlockedWorker();
            worker.Start();
            Assert.True(worker.Running.Wait(5000));
            worker.Stop();

            // Stopped is polled because the abort may complete after Stop returns.
            Assert.True(SpinWait.SpinUntil(() => worker.Stopped, 5000));
            Assert.True(worker.Aborted);
        }

        private sealed class BlockedWorker : BaseWorker
        {
            public readonly ManualResetEventSlim Running = new ManualResetEventSlim();
            public volatile bool Aborted;

            public BlockedWorker() : base(null) { }

            protected override void InternalRun(CancellationToken token)
            {
                Running.Set();
                // Nothing ever sets this event, so only an abort ends the wait. The abort is
                // raised again when the catch block ends, after Aborted is recorded.
                try { new ManualResetEventSlim().Wait(); }
                catch (ThreadAbortException) { Aborted = true; }
            }
        }

        private sealed class ListLogger : BaseLogger
        {
            public readonly List<LogParam> Entries = new List<LogParam>();
            public override void InitLog() { }
            protected override void ProcessLogEntry(LogParam logParam) => Entries.Add(logParam);
        }

        [Fact]
        public void LoggerWritesQueuedEntriesInOrderBeforeClosing()
        {
            var logger = new ListLogger();
            logger.AddEvent("A.B", "one");
            logger.AddWarning("A.C", "two");
            logger.AddException("A.D", "three");
            logger.LogMessageEx(LogParam.LogType.Verbose, "four", 4);
            // CloseLogger comes before the asserts so every queued entry has been passed to
            // ProcessLogEntry.
            logger.CloseLogger();

            Assert.Equal(new[] { "one", "two", "three", "four" }, logger.Entries.ConvertAll(e => e.Msg));
            // AddException maps to CodeException and AddEvent to Normal, and Obj holds the code
            // path passed in.
            Assert.Equal(LogParam.LogType.CodeException, logger.Entries[2].Ltype);
            Assert.Equal(LogParam.LogType.Normal, logger.Entries[0].Ltype);
            Assert.Equal("A.D", logger.Entries[2].Obj);
            // LogMessageEx was given no code path, so Obj records the calling method's name, and
            // ExtraInfo carries its third argument, 4.
            Assert.Equal(nameof(LoggerWritesQueuedEntriesInOrderBeforeClosing), logger.Entries[3].Obj);
            Assert.Equal(4, logger.Entries[3].ExtraInfo);
        }
    }
}
