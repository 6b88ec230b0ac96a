using System;
using Dravenor.Utilities.Common;

namespace Dravenor.Vuem.Agent.Kiosk.Controller
{
    /// <summary>
    /// Contract for the Obrotro watcher. The controller subscribes to ObrotroProcessClosed and uses
    /// Stopped, Start and Stop.
    /// </summary>
    public interface IObrotroProcessWatcher : IBaseWorker
    {
        event Action ObrotroProcessCreated;

        event Action ObrotroProcessClosed;

        bool IsObrotroProcessLaunched { get; }
    }
}
