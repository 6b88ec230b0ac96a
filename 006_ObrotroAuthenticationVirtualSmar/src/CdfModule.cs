/*
 * Declares the trace module behind the agent's logging; its attributes give the module name and
 * identifier, the configuration keys for the log file and system log, and a default event source
 * name.
 */
namespace Obrotro.Authentication.VirtualSmartcard.Agent
{
    using System.ComponentModel;
    using Obrotro.Authentication.UserCredentialServices.Tracing;
    using Obrotro.Diagnostics;

    [RunInstaller(true)]
    [TracingModule("Obrotro.Authentication.VirtualSmartcard", "82BF7409-5281-46E0-A7DC-178554A0D5AF")]
    [LoggingSettings(
        LogFileKey = "Obrotro.Authentication.VirtualSmartcard.LogFileName",
        EventSourceKey = "Obrotro.Authentication.VirtualSmartcard.SystemLog",
        DefaultEventSourceName = "Obrotro.Authentication.VirtualSmartcard")]
    public class CdfModule : TraceModule
    {
    }
}
