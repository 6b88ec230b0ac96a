using System;

namespace Obrotro.Cds.CdsUtilities
{
    /// <summary>
    /// This algorithm performs a geometric backoff.
    /// The first retry occurs at a random value X taken from a configurable range.
    /// Successive retries will occur at X, 2X, 4X, etc., up to the configured maximum.
    /// </summary>
    public class SimpleBinaryExponentialRetryAlgorithm : IRetryAlgorithm
    {
        readonly Random m_Random;
        readonly Object m_StateSync;
        int m_Base;
        readonly int m_Maximum;
        readonly int m_StartValueLowerBound;
        readonly int m_StartValueUpperBound;

        /// <param name="startValueLowerBound">Lower bound of initial permitted retry interval in milliseconds.</param>
        /// <param name="startValueUpperBound">Upper bound of initial permitted retry interval in milliseconds.</param>
        /// <param name="maxRetryInterval">Maximum permitted retry interval in milliseconds,
        /// or values less than or equal to 0 for unlimited.</param>
        public SimpleBinaryExponentialRetryAlgorithm(int startValueLowerBound, int startValueUpperBound, int maxRetryInterval)
        {
            // A lower bound of 0 or less is rejected. A positive start matters because doubling 0
            // would stay 0 for ever.
            if (!(0 < startValueLowerBound))
                throw new ArgumentOutOfRangeException("startValueLowerBound", "startValueLowerBound must be positive");
            if (startValueLowerBound > startValueUpperBound)
                throw new ArgumentOutOfRangeException("startValueUpperBound", "startValueUpperBound must be >= startValueLowerBound");
            // A maxRetryInterval of 0 passes this check even when the upper bound is positive, and
            // is then treated as unlimited.
            if (maxRetryInterval > 0 && startValueUpperBound > maxRetryInterval)
                throw new ArgumentOutOfRangeException("maxRetryInterval", "maxRetryInterval must be >= startValueUpperBound or negative");

            // A maximum of 0 or below becomes Int32.MaxValue, so doubling can never exceed int
            // range.
            m_Maximum = maxRetryInterval <= 0 ? Int32.MaxValue : maxRetryInterval;
            m_StartValueLowerBound = startValueLowerBound;
            m_StartValueUpperBound = startValueUpperBound;
            m_Random = new Random();
            m_StateSync = new Object();

            Reset();
        }

        /// <summary>
        /// Compute and return the next (backed off) retry interval.
        /// </summary>
        /// <param name="state">Opaque computation state. Not used.</param>
        /// <returns>Retry interval in milliseconds.</returns>
        public int NextRetryTimeout(object state)
        {
            lock (m_StateSync)
            {
                int result = m_Base;
                // BigMul computes in 64 bits, so doubling near Int32.MaxValue cannot overflow
                // before the comparison. For example, with start 300 and maximum 1000 the returned
                // values are 300, 600, 1000, 1000 and so on.
                if (Math.BigMul(m_Base, 2) <= m_Maximum)
                {
                    m_Base *= 2;
                }
                else
                {
                    m_Base = m_Maximum;
                }

                return result;
            }
        }

        /// <summary>
        /// Reset the retry sequence to its initial state. The first retry interval
        /// after calling reset will be a random value between m_StartValueLowerBound and m_StartValueUpperBound.
        /// </summary>
        public void Reset()
        {
            lock (m_StateSync)
            {
                // Random.Next has an exclusive upper bound, so 1 is added to make the upper bound
                // reachable. At Int32.MaxValue that addition would overflow, so MaxValue itself is
                // excluded instead.
                m_Base = m_StartValueUpperBound == Int32.MaxValue ?
                    m_Random.Next(m_StartValueLowerBound, Int32.MaxValue) : // Avoid integer arithmetic overflow.
                    m_Random.Next(m_StartValueLowerBound, m_StartValueUpperBound + 1);
            }
        }
    }
}
