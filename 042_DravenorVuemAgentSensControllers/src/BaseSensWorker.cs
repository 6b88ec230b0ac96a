using System.Threading.Tasks;
using Dravenor.Utilities.Common;

namespace Dravenor.Vuem.Agent.Sens.Controllers
{
    /// <summary>
    /// A worker started for one SENS session event. It carries the session id and user name the
    /// event was raised for, so SensMonitoring can find and stop the workers of a session.
    /// </summary>
    public abstract class BaseSensWorker : BaseWorker
    {
        protected BaseSensWorker(ILogger logger) : base(logger)
        {
        }

        public uint SessionId { get; protected set; }

        public string UserName { get; protected set; }

        /// <summary>
        /// Asks the worker to stop and returns without waiting for it. SensMonitoring stops workers
        /// on the SENS callback while holding the lock that the worker's OnStopped handler takes,
        /// so waiting there would never end.
        /// </summary>
        public new void Stop()
        {
            Task.Run(() => base.Stop());
        }
    }
}
