using System;

namespace Dravenor.Utilities.Common
{
    /// <summary>
    /// Represents a worker that can be started, restarted and stopped
    /// </summary>
    public interface IBaseWorker
    {
        /// <summary>
        /// The argument passed to OnStopped is typed as object only.
        /// </summary>
        event Action<object> OnStopped;
        void Start();
        void Restart();
        void Stop();
        bool Stopped { get; }
    }
}
