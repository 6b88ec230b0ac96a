using System;

namespace Obrotro.Networking.WebSocket.Core
{
    /// <summary>
    /// Represents a set of methods and properties that are used to obtain next interval in a sequence
    /// </summary>
    public interface IIntervalSequencer
    {
        /// <summary>The longest interval the sequence gives.</summary>
        TimeSpan MaxInterval { get; }

        /// <summary>True until GetNext is called after a Reset (or after construction).</summary>
        bool IsReset { get; }

        /// <summary>Restarts the sequence from its first interval.</summary>
        void Reset();

        /// <summary>Returns the next interval and advances the sequence.</summary>
        TimeSpan GetNext();
    }
}
