/*
 * Declares three callback signatures that receive WMI process objects or process start and stop
 * traces.
 */
namespace Dravenor.Utilities.Microsoft.Processes_Monitoring
{
    public delegate void ProcessEventHandler(Win32_Process proc);

    public delegate void ProcessDeletionEventHandler(Win32_ProcessStopTrace proc);

    public delegate void ProcessCreationEventHandler(Win32_ProcessStartTrace processStartTrace);
}
