using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace Obrotro.Networking.WebSocket.Core
{
    /// <summary>
    /// Represents a set of methods and properties that are used to track the time left to reach a given timeout.
    /// </summary>
    internal struct TimeoutTracker: IEquatable<TimeoutTracker>
    {
        private readonly TimeSpan m_timeout;
        private TimeSpan m_minTimeLeft;
        /// <summary>
        /// Struct copies share this Stopwatch reference, so every copy measures the same elapsed
        /// time. A default instance has no stopwatch, and its members that read it throw.
        /// </summary>
        private readonly Stopwatch m_stopwatch;

        /// <summary>
        /// Initializes an instance of the TimeoutTracker class with the specified parameters.
        /// </summary>
        /// <param name="timeout">The given timeout.</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public TimeoutTracker(TimeSpan timeout)
        {
            m_timeout = timeout;
            m_minTimeLeft = TimeSpan.Zero;
            m_stopwatch = Stopwatch.StartNew();
        }

        /// <summary>
        /// Gets a boolean value indicating if the given timeout has elapsed.
        /// </summary>
        public bool HaveTime
        {
            // The comparison is strict, so time is over at the exact moment elapsed equals the
            // timeout, and a zero or negative timeout never has time.
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return m_timeout > m_stopwatch.Elapsed; }
        }

        /// <summary>
        /// Gets a value indicating the time left (if any) to reach the given timeout.
        /// </summary>
        public TimeSpan TimeLeft
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get
            {
                var timeLeft = m_timeout - m_stopwatch.Elapsed;
                // The result is clamped at zero: a 5s timeout with 7s elapsed gives zero, not -2s.
                return timeLeft > TimeSpan.Zero ? timeLeft : TimeSpan.Zero;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating the minimum acceptable time left.
        /// </summary>
        /// <exception cref="ArgumentOutOfRangeException">Is thrown when the specified value is less than TimeSpan.Zero.</exception>
        public TimeSpan MinTimeLeft
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return m_minTimeLeft; }
            
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            set 
            {
                // Zero is accepted and only negative values are rejected. HaveTime and TimeLeft do
                // not use this value.
                if (value < TimeSpan.Zero) 
                    throw new ArgumentOutOfRangeException(nameof(value));
                m_minTimeLeft = value;
            }
        }

        /// <summary>
        /// Compares two instances of TimeoutTracker for equality.
        /// </summary>
        /// <param name="left">The left</param>
        /// <param name="right">The right</param>
        /// <returns>True if both are equal, otherwise false.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool operator ==(TimeoutTracker left, TimeoutTracker right)
        {
            // This binds to the static TimeoutTracker overload below rather than object.Equals, so
            // neither side is boxed.
            return Equals(left, right);
        }

        /// <summary>
        /// Compares two instances of TimeoutTracker for non-equality.
        /// </summary>
        /// <param name="left">The left</param>
        /// <param name="right">The right</param>
        /// <returns>True if both are not equal, otherwise false.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool operator !=(TimeoutTracker left, TimeoutTracker right)
        {
            return !Equals(left, right);
        }

        /// <summary>
        /// Determines whether the specified TimeoutTracker object is equal to the current TimeoutTracker object.
        /// </summary>
        /// <param name="other">The other object to compare.</param>
        /// <returns>True if the specified object is equal to the current object; otherwise false.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool Equals(TimeoutTracker other)
        {
            return Equals(this, other);
        }

        /// <summary>
        /// Determines whether two specified TimeoutTracker objects have the same value.
        /// </summary>
        /// <param name="left">The left</param>
        /// <param name="right">The right</param>
        /// <returns>True if all the values are equal; otherwise false.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool Equals(TimeoutTracker left, TimeoutTracker right)
        {
            // The stopwatches are compared by reference, so copies sharing one stopwatch are equal,
            // consistent with GetHashCode.
            return left.m_timeout == right.m_timeout 
                && left.m_minTimeLeft == right.m_minTimeLeft
                && ReferenceEquals(left.m_stopwatch, right.m_stopwatch);
        }

        /// <summary>
        /// Determines whether the specified object is equal to the current object.
        /// </summary>
        /// <param name="obj">The obj</param>
        /// <returns>True if the specified object is equal to the current object; otherwise false.</returns>
        public override bool Equals(object obj)
        {
            // Null or any other type yields false, and a boxed TimeoutTracker is unboxed to a
            // copy.
            if (obj is TimeoutTracker)
            {
                var timeInterval = (TimeoutTracker)obj;
                return Equals(this, timeInterval);
            }
            return false;
        }

        /// <summary>
        /// Returns the hash code for the current object.
        /// </summary>
        /// <returns>A 32-bit signed integer which is the hash code for this object.</returns>
        public override int GetHashCode()
        {
            return m_timeout.GetHashCode() ^ m_minTimeLeft.GetHashCode() ^ m_stopwatch.GetHashCode();
        }


    }
}
