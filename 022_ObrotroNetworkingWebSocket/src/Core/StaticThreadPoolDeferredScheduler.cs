using System;
using System.Threading;
using System.Threading.Tasks;

namespace Obrotro.Networking.WebSocket.Core
{
    /// <summary>A scheduled delay; it is the AsyncState of the task that Delay returns.</summary>
    internal interface IDeferredSchedulerWorkItem
    {
        /// <summary>When the work item is due, in UTC.</summary>
        DateTime StartTime { get; }
    }

    /// <summary>Process-wide scheduler of cancellable delays that complete on the thread pool.</summary>
    internal sealed class StaticThreadPoolDeferredScheduler
    {
        public static StaticThreadPoolDeferredScheduler Instance { get; } = new StaticThreadPoolDeferredScheduler();

        /// <summary>A task that completes after delay, or is cancelled by TryCancel.</summary>
        public Task Delay(TimeSpan delay)
        {
            if (delay < TimeSpan.Zero) delay = TimeSpan.Zero;
            var workItem = new WorkItem(DateTime.UtcNow + delay);
            workItem.Start(delay);
            return workItem.Task;
        }

        /// <summary>Cancels a task from Delay; false when it is null, not ours, or already completed.</summary>
        public bool TryCancel(Task task)
        {
            return task?.AsyncState is WorkItem workItem && workItem.TryCancel();
        }

        sealed class WorkItem : IDeferredSchedulerWorkItem
        {
            readonly TaskCompletionSource<bool> m_tcs;
            Timer m_timer;

            public WorkItem(DateTime startTime)
            {
                StartTime = startTime;
                m_tcs = new TaskCompletionSource<bool>(this, TaskCreationOptions.RunContinuationsAsynchronously);
            }

            public DateTime StartTime { get; }

            public Task Task => m_tcs.Task;

            public void Start(TimeSpan delay)
            {
                m_timer = new Timer(state => { if (m_tcs.TrySetResult(true)) m_timer?.Dispose(); }, null, delay, Timeout.InfiniteTimeSpan);
            }

            public bool TryCancel()
            {
                if (!m_tcs.TrySetCanceled()) return false;
                m_timer?.Dispose();
                return true;
            }
        }
    }
}
