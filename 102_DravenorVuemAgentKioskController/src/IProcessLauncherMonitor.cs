/*
 * Contract for a scheduled worker that exposes its current process and raises events when that
 * process closes or changes.
 */
using System;
using System.Diagnostics;
using Dravenor.Utilities.Common;

namespace Dravenor.Vuem.Agent.Kiosk.Controller
{
    public interface IProcessLauncherMonitor : IBaseWorker
    {
        event Action ProcessClosed;

        event Action ProcessChange;

        Process CurrentProcess { get; }
    }
}
