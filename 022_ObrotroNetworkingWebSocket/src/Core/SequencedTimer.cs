/*
 * Runs a self-rescheduling timer. ScheduleInAsync arms a delay on
 * StaticThreadPoolDeferredScheduler, and a continuation on that delay runs InternalDispatchAsync.
 * InternalDispatchAsync takes the next interval from the interval sequencer, decides whether this
 * run is a long interval, raises DispatchAsync with that timing, and in its finally block arms the
 * next delay, so the loop continues until disposal. ThisLock guards the sequencer and the pending
 * delay and dispatch tasks. Dispose nulls the sequencer, which is what IsDisposed reads, cancels
 * any pending delay and clears the event.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Obrotro.Diagnostics.Tracing;

namespace Obrotro.Networking.WebSocket.Core
{
    /// <summary>
    /// Represents a set of methods and properties that are used to obtain next interval in a sequence
    /// </summary>
    public class SequencedTimer : IDisposable
    {
        private readonly object ThisLock = new object();
        private IIntervalSequencer m_intervalSequencer;
        /// <summary>
        /// Captured at construction so InternalDispatchAsync still has a fallback interval when
        /// reading the sequencer throws.
        /// </summary>
        private readonly TimeSpan m_maxInterval; 
        /// <summary>
        /// Start of the current long interval; set by ScheduleInAsync when restarting the sequence
        /// and by each dispatch judged to be a long interval.
        /// </summary>
        private DateTime m_longIntervalStart;
        /// <summary>
        /// The pending delay from the deferred scheduler, kept so a later ScheduleInAsync or
        /// Dispose can try to cancel it.
        /// </summary>
        private Task m_deferredSchedulerTask;
        /// <summary>
        /// The dispatch chained onto the delay; it starts completed so the first ScheduleInAsync
        /// does not treat a run as in flight.
        /// </summary>
        private Task m_checkConnectionsTask = Task.CompletedTask;
        private readonly string m_tcms;

        /// <summary>
        /// Initializes an instance of the SequencedTimer class.
        /// </summary>
        /// <param name="intervalSequencer">The interval sequencer provider.</param>
        /// <param name="tcms">The environment tracing context.</param>
        public SequencedTimer(IIntervalSequencer intervalSequencer, string tcms = "")
        {
            if (intervalSequencer == null)
            {
                throw new ArgumentNullException(nameof(intervalSequencer));
            }
            m_maxInterval = intervalSequencer.MaxInterval;
            m_intervalSequencer = intervalSequencer;
            m_tcms = tcms ?? string.Empty;
        }

        public event AsyncEventHandler<SequencedTimerEventArgs> DispatchAsync;

        protected virtual async Task OnDispatchAsync(SequencedTimerEventArgs eventArgs)
        {
            using (Tracing.Log.Rpc.TraceEntryExit("SequencedTimer.OnDispatchAsync", m_tcms))
            {
                // Copying the delegate to a local means a concurrent Dispose that clears
                // DispatchAsync after the null check cannot make the invoke below hit null.
                AsyncEventHandler<SequencedTimerEventArgs> asyncEventHandler = DispatchAsync;
                if (asyncEventHandler == null) return;
                try
                {
                    await asyncEventHandler.InvokeAsync(eventArgs).ConfigureAwait(false);
                }
                catch (Exception exc)
                {
                    // Handler exceptions never escape into the timer loop; after disposal they are
                    // dropped without tracing.
                    if (!IsDisposed)
                    {
                        Tracing.Log.Rpc.TraceError("SequencedTimer.OnDispatchAsync - Error: {0}", exc);
                    }
                }
            }
        }

        /// <summary>
        /// Schedule the next check.
        /// </summary>
        public Task ScheduleInAsync(TimeSpan delayBy, bool restartIntervalSequence = true, bool runAgainIfCurrentlyRunning = true)
        {
            lock (ThisLock)
            {
                if (IsDisposed) return Task.CompletedTask;
                // If the pending delay can no longer be cancelled and the dispatch task's status
                // is below RanToCompletion (created, waiting or running), a dispatch is under way.
                // A dispatch that was cancelled or faulted counts as finished here.
                if (!StaticThreadPoolDeferredScheduler.Instance.TryCancel(m_deferredSchedulerTask) && m_checkConnectionsTask.Status < TaskStatus.RanToCompletion)
                {
                    // Either retry this same call once the running dispatch ends, or hand back the
                    // running dispatch and schedule nothing new.
                    return runAgainIfCurrentlyRunning
                        ? m_checkConnectionsTask.ContinueWith(task => ScheduleInAsync(delayBy,
                            restartIntervalSequence, runAgainIfCurrentlyRunning),
                            CancellationToken.None, TaskContinuationOptions.AttachedToParent, TaskScheduler.Default).Unwrap()
                        : m_checkConnectionsTask;
                }
                // Restarting resets both the sequencer and the long-interval clock, so the next
                // dispatch counts as a long interval if the sequencer then reports IsReset.
                if (restartIntervalSequence)
                {
                    m_longIntervalStart = DateTime.Now;
                    m_intervalSequencer.Reset();
                }
                m_deferredSchedulerTask = StaticThreadPoolDeferredScheduler.Instance.Delay(delayBy);
                // NotOnCanceled keeps a cancelled delay from dispatching; the resulting task ends
                // cancelled, which the check above treats as not running.
                m_checkConnectionsTask = m_deferredSchedulerTask.ContinueWith(task => InternalDispatchAsync(),
                    CancellationToken.None, TaskContinuationOptions.NotOnCanceled, TaskScheduler.Default).Unwrap();
                // The delay task's AsyncState holds the scheduler work item; it is read here only
                // to trace the planned start time.
                var workItem = (IDeferredSchedulerWorkItem)m_deferredSchedulerTask.AsyncState;
                Tracing.Log.Core.TraceInformation("SequencedTimer.ScheduleInAsync - Next run in {0} (at: {1})", delayBy, workItem.StartTime.ToLocalTime());
                return m_checkConnectionsTask;
            }
        }

        private async Task InternalDispatchAsync()
        {
            using (Tracing.Log.Core.TraceEntryExit("SequencedTimer.InternalDispatchAsync", m_tcms))
            {
                TimeSpan nextInterval;
                try
                {
                    // Read as a default before the locked GetNext. After Dispose the sequencer is
                    // null, this throws, and the catch returns without rescheduling.
                    nextInterval = m_intervalSequencer.MaxInterval;
                }
                catch (Exception exc)
                {
                    if (IsDisposed)
                    {
                        return;
                    }
                    Tracing.Log.Core.TraceError("SequencedTimer.InternalDispatchAsync - Error: {0}", exc);
                    nextInterval = m_maxInterval;
                }
                try
                {
                    bool previousIsReset;
                    DateTime longIntervalStart;
                    TimeSpan elapsed;
                    TimeSpan longIntervalTimeLeft;
                    lock (ThisLock)
                    {
                        // Returning here still runs the finally block, but it sees the timer
                        // disposed and arms nothing.
                        if (IsDisposed) return;
                        // Read before GetNext so the first run after a Reset is recognised as a
                        // long interval.
                        previousIsReset = m_intervalSequencer.IsReset;
                        nextInterval = m_intervalSequencer.GetNext();
                    }
                    longIntervalStart = m_longIntervalStart;
                    var now = DateTime.Now;
                    elapsed = now - longIntervalStart;
                    // A run is long when the sequence was just reset or when waiting nextInterval
                    // would reach one MaxInterval past longIntervalStart. For example, with
                    // MaxInterval 60s, elapsed 45s and nextInterval 20s, 65s is at least 60s, so
                    // the run is long.
                    var isLongInterval = previousIsReset || (elapsed + nextInterval >= m_intervalSequencer.MaxInterval);
                    // Time left until two MaxIntervals after longIntervalStart. With the start at
                    // 0s, MaxInterval 60s and now at 45s, that is 75s.
                    longIntervalTimeLeft = longIntervalStart + m_intervalSequencer.MaxInterval + m_intervalSequencer.MaxInterval - now;
                    if (isLongInterval)
                    {
                        m_longIntervalStart = now;
                        // A long run restarts the clock at now, so at least one MaxInterval is
                        // reported. With elapsed 100s, 120 − 100 gives 20s, which is raised to
                        // 60s.
                        if (longIntervalTimeLeft < m_intervalSequencer.MaxInterval)
                        {
                            longIntervalTimeLeft = m_intervalSequencer.MaxInterval;
                        }
                    }
                    // Rounds up to whole seconds, so 20.2s becomes 21s.
                    longIntervalTimeLeft = TimeSpan.FromSeconds(Math.Ceiling(longIntervalTimeLeft.TotalSeconds));
                    Tracing.Log.Core.TraceVerbose("SequencedTimer.InternalDispatchAsync - LongIntervalStart={0}, Elapsed={1}, NextInterval={2}, IsLongInterval={3}, MaxTimeToNextLongIntervalRun={4}", longIntervalStart, elapsed, nextInterval, isLongInterval, longIntervalTimeLeft);
                    // Passes the possibly updated start (now, for a long run), while the trace
                    // above shows the previous start.
                    var eventArgs = new SequencedTimerEventArgs(this, m_longIntervalStart, elapsed, nextInterval,
                        isLongInterval, longIntervalTimeLeft);
                    await OnDispatchAsync(eventArgs).ConfigureAwait(false);
                    // A handler can set ResetDelay to replace the next interval and restart the
                    // sequence; zero or negative values leave the sequencer's interval in place.
                    if (eventArgs.ResetDelay > TimeSpan.Zero)
                    {
                        nextInterval = eventArgs.ResetDelay;
                        m_intervalSequencer.Reset();
                        Tracing.Log.Core.TraceVerbose("SequencedTimer.InternalDispatchAsync - Delay reset sequence timer NextInterval={0}", nextInterval);
                    }
                    else
                    {
                        if (isLongInterval)
                        {
                            // Subtracts the handler's run time so long runs keep their spacing
                            // from now, clamped at zero. A 60s interval with a 5s handler gives
                            // 55s.
                            var offset = DateTime.Now - now;
                            nextInterval -= offset;
                            if (nextInterval < TimeSpan.Zero) nextInterval = TimeSpan.Zero;
                            Tracing.Log.Core.TraceVerbose("SequencedTimer.InternalDispatchAsync - Adjusted NextInterval={0}", nextInterval);
                        }
                    }
                }
                catch (Exception exc)
                {
                    if (!IsDisposed)
                    {
                        Tracing.Log.Core.TraceError("SequencedTimer.InternalDispatchAsync - Error: {0}", exc);
                    }
                }
                finally
                {
                    // Rescheduling happens here so that an exception from the sequencer or a
                    // handler does not stop the loop; it uses whichever nextInterval was last
                    // assigned.
                    lock (ThisLock)
                    {
                        if (!IsDisposed)
                        {
                            m_deferredSchedulerTask = StaticThreadPoolDeferredScheduler.Instance.Delay(nextInterval);
                            m_checkConnectionsTask = m_deferredSchedulerTask.ContinueWith(task => InternalDispatchAsync(),
                                CancellationToken.None, TaskContinuationOptions.NotOnCanceled, TaskScheduler.Default).Unwrap();
                            var workItem = (IDeferredSchedulerWorkItem)m_deferredSchedulerTask.AsyncState;
                            Tracing.Log.Core.TraceInformation("SequencedTimer.InternalDispatchAsync - Next run in {0} (at: {1})", nextInterval, workItem.StartTime.ToLocalTime());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets the flag indicating whether the current instance is disposed.
        /// </summary>
        public virtual bool IsDisposed => m_intervalSequencer == null;

        /// <summary>
        /// Releases all the resources used by the current <see cref="SequencedTimer"/>.
        /// </summary>
        public void Dispose()
        {
            try
            {
                Dispose(true);
            }
            finally
            {
                // Called in finally so the finalizer is suppressed even if Dispose(true) throws.
                GC.SuppressFinalize(this);
            }
        }

        /// <summary>
        /// Releases all the resources used by the current <see cref="SequencedTimer"/>.
        /// </summary>
        /// <param name="disposing">A boolean value indicating whether <see cref="Dispose" /> method or destructor was called.</param>
        protected virtual void Dispose(bool disposing)
        {
            // Taken under ThisLock so disposal cannot interleave with ScheduleInAsync or with the
            // locked steps of a dispatch.
            lock (ThisLock)
            {
                if (m_intervalSequencer != null)
                {
                    //Dispose interval sequencer if it's disposable
                    if (m_intervalSequencer is IDisposable disposableSequencer)
                    {
                        try
                        {
                            disposableSequencer.Dispose();
                        }
                        catch (Exception exc)
                        {
                            Tracing.Log.Rpc.TraceError("SequencedTimer.Dispose - Error: {0}", exc);
                        }
                    }
                    // Nulling the sequencer is what marks the timer disposed for every IsDisposed
                    // check.
                    m_intervalSequencer = null;
                }
                try
                {
                    // Cancel scheduler tasks
                    if (m_deferredSchedulerTask != null)
                    {
                        // Cancelling the pending delay stops its continuation through
                        // NotOnCanceled, so no further dispatch starts from it.
                        StaticThreadPoolDeferredScheduler.Instance.TryCancel(m_deferredSchedulerTask);
                        // But if the check connections task is running, wait for it to finish
                        if (m_checkConnectionsTask.Status == TaskStatus.Running)
                        {
                            try
                            {
                                // Blocks the disposing thread until a dispatch that is currently
                                // running ends; that dispatch's error is traced, not rethrown.
                                m_checkConnectionsTask.ConfigureAwait(false).GetAwaiter().GetResult();
                            }
                            catch (Exception exc)
                            {
                                Tracing.Log.Rpc.TraceError("SequencedTimer.Dispose - Error: {0}", exc);
                            }
                        }
                    }
                }
                catch (Exception exc)
                {
                    Tracing.Log.Core.TraceError("SequencedTimer.Dispose - Error: {0}", exc);
                }
                try
                {
                    // Drops every subscriber so no later dispatch can invoke a handler.
                    DispatchAsync = null;
                }
                catch (Exception exc)
                {
                    Tracing.Log.Core.TraceError("SequencedTimer.Dispose - Error: {0}", exc);
                }                
            }
        }

        /// <summary>
        /// Default destructor.
        /// </summary>
        ~SequencedTimer()
        {
            // The same cleanup runs from the finalizer, because Dispose(bool) does not consult its
            // flag.
            Dispose(false);
        }
    }
}
