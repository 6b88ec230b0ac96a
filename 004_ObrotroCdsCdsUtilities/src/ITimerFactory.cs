using System;
using System.Threading;

namespace Obrotro.Cds.CdsUtilities
{
    /// <summary>
    /// Creates timers and gives the time, so that both can be faked.
    /// </summary>
    public interface ITimerFactory
    {
        DateTime Now { get; }
        bool SignalAndWait(WaitHandle signalHandle, WaitHandle waitHandle, int timeoutMs);
        ITimer CreateTimer(TimerCallback callback, object state, long dueTime, long period);
        ITimer CreateTimer(TimerCallback callback, object state, TimeSpan delay, TimeSpan period);
    }
}
