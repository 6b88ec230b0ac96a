/*
 * Read-only power-saving options: idle and scheduled shutdown, each with its own enabled flag,
 * plus battery-check and suspend choices.
 */
using System;

namespace Dravenor.Agents.Configuration
{
    public interface IPowerSavingSettings
    {
        bool DontCheckBattery { get;}
        int ShutdownAfterIdleTime { get; }
        bool ShutdownAfterIdleEnabled { get; }
        TimeSpan ShutdownAfter { get; }
        bool ShutdownAfterEnabled { get; }
        bool SuspendInsteadOfShutdown { get; }
    }
}
