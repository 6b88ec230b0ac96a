/*
 * Contract for a worker that raises events when the View client process starts or closes.
 */
using System;
using Dravenor.Utilities.Common;

namespace Dravenor.Vuem.Agent.Kiosk.Controller
{
    public interface IViewProcessWatcher : IBaseWorker
    {
        event Action ViewProcessCreated;

        event Action ViewProcessClosed;

        bool IsViewProcessLaunched { get; }
    }
}
