/*
 * Produces growing delays: each GetNext returns the unit times the current Fibonacci term, then
 * advances the pair of terms. Once that product reaches MaxInterval, MaxInterval is returned
 * without advancing until Reset restarts the terms at 1, 1. IsReset is true only between a Reset
 * and the next GetNext.
 */
using System;

namespace Obrotro.Networking.WebSocket.Core
{
    /// <summary>
    /// Intervals growing along the Fibonacci sequence (1, 1, 2, 3, 5, 8 ... units), capped at
    /// MaxInterval; the default sequencer of the hub client's connection checks.
    /// </summary>
    public class FibonacciIntervalSequencer : IIntervalSequencer
    {
        private readonly TimeSpan m_unit;
        private readonly TimeSpan m_maxInterval;
        private long m_previous;
        private long m_current;
        private bool m_isReset;

        public FibonacciIntervalSequencer()
            : this(TimeSpan.FromSeconds(1d), TimeSpan.FromMinutes(1d))
        {
        }

        public FibonacciIntervalSequencer(TimeSpan unit, TimeSpan maxInterval)
        {
            if (unit <= TimeSpan.Zero) throw new ArgumentOutOfRangeException(nameof(unit));
            if (maxInterval < unit) throw new ArgumentOutOfRangeException(nameof(maxInterval));
            m_unit = unit;
            m_maxInterval = maxInterval;
            Reset();
        }

        public TimeSpan MaxInterval => m_maxInterval;

        public bool IsReset => m_isReset;

        public void Reset()
        {
            m_previous = 0;
            m_current = 1;
            m_isReset = true;
        }

        public TimeSpan GetNext()
        {
            m_isReset = false;
            var ticks = m_unit.Ticks * m_current;
            // With a one-second unit and a one-minute cap the results are 1, 1, 2, 3, 5, 8, 13,
            // 21, 34 and 55 seconds. After that 89 would pass the cap, so 60 repeats. A product
            // that went negative through overflow is capped too.
            if (ticks >= m_maxInterval.Ticks || ticks < 0)
            {
                return m_maxInterval;
            }
            var next = m_previous + m_current;
            m_previous = m_current;
            m_current = next;
            return TimeSpan.FromTicks(ticks);
        }
    }
}
