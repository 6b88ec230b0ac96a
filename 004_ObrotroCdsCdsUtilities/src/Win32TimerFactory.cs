using System;
using System.Threading;
using Obrotro.Xaxd.DistributedTracing;

namespace Obrotro.Cds.CdsUtilities
{
    public abstract class ITimer : IDisposable
    {
        // Special value for infinite time durations
        public static readonly TimeSpan Never = new TimeSpan(0, 0, 0, 0, Timeout.Infinite);

        public abstract void Change(long dueTime, long period);
        public abstract void Change(TimeSpan delay, TimeSpan period);

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        protected abstract void Dispose(Boolean isDisposing);
    }

    public class Win32TimerFactory : ITimerFactory
    {
        sealed class Win32Timer : ITimer
        {
            readonly Timer m_Timer;

            public Win32Timer(TimerCallback callback, object state, long dueTime, long period)
            {
                // The timer is created while the current tracing activity is hidden, so callbacks
                // on pool threads do not inherit or extend the creator's activity.
                using (ActivityHelper.HideCurrentActivity())
                {
                    m_Timer = new Timer(callback, state, dueTime, period);
                }
            }

            public Win32Timer(TimerCallback callback, object state, TimeSpan delay, TimeSpan period)
            {
                using (ActivityHelper.HideCurrentActivity())
                {
                    m_Timer = new Timer(callback, state, delay, period);
                }
            }

            public override void Change(long dueTime, long period)
            {
                m_Timer.Change(dueTime, period);
            }

            public override void Change(TimeSpan delay, TimeSpan period)
            {
                m_Timer.Change(delay, period);
            }

            /// <summary>
            /// Disposes the timer whatever the value of isDisposing. An already queued callback may
            /// still run after this.
            /// </summary>
            protected override void Dispose(Boolean isDisposing)
            {
                m_Timer.Dispose();
            }
        }

        /// <summary>
        /// Return DateTime of now at Zulu, abstracts actual implementation so can be faked.
        /// </summary>
        public DateTime Now
        {
            get { return DateTime.UtcNow; }
        }

        public bool SignalAndWait(WaitHandle signalHandle, WaitHandle waitHandle, int timeoutMs)
        {
            // Signals one handle and waits on the other as a single atomic operation. It returns
            // false on timeout and does not exit a synchronization context.
            return WaitHandle.SignalAndWait(signalHandle, waitHandle, timeoutMs, false);
        }

        /// <summary>
        /// Create a timer whose callback will be invoked by thread pool threads.
        /// </summary>
        /// <param name="callback">A delegate representing a method to be executed.</param>
        /// <param name="state">An object containing information to be used by the callback method, or null.</param>
        /// <param name="dueTime">The amount of time in milliseconds to delay before the callback parameter invokes its methods. Specify zero (0) to start the timer immediately. Specify Infinite(-1) to prevent the timer from starting. Specify Infinite(-1) to cancel a periodic timer after a scheduled callback has already begun.</param>
        /// <param name="period">The time interval in milliseconds between invocations of the callback method. Specify Infinite(-1) to prevent the timer from restarting.</param>
        public ITimer CreateTimer(TimerCallback callback, object state, long dueTime, long period)
        {
            return new Win32Timer(callback, state, dueTime, period);
        }

        /// <summary>
        /// Create a timer whose callback will be invoked by thread pool threads.
        /// </summary>
        /// <param name="callback">A delegate representing a method to be executed.</param>
        /// <param name="state">An object containing information to be used by the callback method, or null.</param>
        /// <param name="delay">The amount of time to delay before callback is invoked. Specify TimeSpan.Zero (0) to start the timer immediately. Specify ITimer.Never to prevent the timer from starting.</param>
        /// <param name="period">The time interval between invocations of callback. Specify ITimer.Never to prevent the timer from restarting.</param>
        public ITimer CreateTimer(TimerCallback callback, object state, TimeSpan delay, TimeSpan period)
        {
            return new Win32Timer(callback, state, delay, period);
        }
    }
}
