/*
 * Enumerates end-of-session modes: none, a remote desktop watcher and a View watcher.
 */
namespace Dravenor.Vuem.Agent.Kiosk.Controller
{
    public enum ProcessLauncherEndOfSessionModes
    {
        None = 0,
        RemoteDesktopWatcher = 1,
        VmWareWatcher = 2
    }
}
