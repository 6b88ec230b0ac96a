using System;

namespace Obrotro.Networking.WebSocket.Core
{
    /// <summary>The arguments of one <see cref="SequencedTimer"/> run.</summary>
    public class SequencedTimerEventArgs : EventArgs
    {
        public SequencedTimerEventArgs(SequencedTimer sequencedTimer, DateTime longIntervalStart, TimeSpan elapsed,
            TimeSpan nextInterval, bool isLongInterval, TimeSpan maxTimeToNextLongIntervalRun)
        {
            SequencedTimer = sequencedTimer;
            LongIntervalStart = longIntervalStart;
            Elapsed = elapsed;
            NextInterval = nextInterval;
            IsLongInterval = isLongInterval;
            MaxTimeToNextLongIntervalRun = maxTimeToNextLongIntervalRun;
        }

        public SequencedTimer SequencedTimer { get; }

        public DateTime LongIntervalStart { get; }

        /// <summary>Time since the start of the long-interval window.</summary>
        public TimeSpan Elapsed { get; }

        public TimeSpan NextInterval { get; }

        public bool IsLongInterval { get; }

        public TimeSpan MaxTimeToNextLongIntervalRun { get; }

        /// <summary>A positive value set by a handler replaces the next interval and resets the sequence.</summary>
        public TimeSpan ResetDelay { get; set; }
    }
}
