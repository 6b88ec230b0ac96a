/*
 * Contract for a worker that reports when the remote desktop process starts or ends, and when its
 * resources connect or disconnect.
 */
using System;
using Dravenor.Utilities.Common;

namespace Dravenor.Vuem.Agent.Kiosk.Controller
{
    public interface IRdsProcessWatcher : IBaseWorker
    {
        event Action RdsProcessCreated;

        event Action RdsProcessClosed;

        event Action RdsResourceConnected;

        event Action RdsResourceDisconnected;

        bool IsRdsProcessLaunched { get; }
    }
}
