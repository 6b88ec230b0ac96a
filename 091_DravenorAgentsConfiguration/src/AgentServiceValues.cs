/*
 * Groups fixed names for the agent service: registry key paths, executable and process names and
 * the debug log file name, plus a process data slot.
 */
using Dravenor.Utilities.Microsoft.Performances_Management;

namespace Dravenor.Agents.Configuration
{
    public class AgentServiceValues
    {
        /// <summary>
        /// Public field left null here; nothing in this class assigns it.
        /// </summary>
        public ProcessData ProcessDataNotFound;

        /// <summary>
        /// Agent Assembly Name - Needed to find assembly that implements logging among other things
        /// </summary>
        public const string AgentSvcAssemblyName = "Obrotro.Wem.Agent.Service";

        /// <summary>
        /// Registry subkey paths with no hive prefix; the hive they are opened under is chosen by
        /// whatever code reads them.
        /// </summary>
        public string SvcConfigHive = "SYSTEM\\CurrentControlSet\\Services\\Dravenor User Environment Management Service\\Configuration\\General";
        public string PoliciesRootKey = "SOFTWARE\\Policies\\Dravenor\\User Environment Management";
        
        /// <summary>
        /// Plain instance fields rather than constants, so each instance can have them changed
        /// independently.
        /// </summary>
        public string CmdAgentFileName = "Obrotro.Wem.Agent.Host.exe";
        public string UiAgentFileName = "Obrotro.Dravenor.Agent.ui.exe";
        public string AgentMessengerFileName = "Obrotro.Wem.Agent.Messenger.exe";
        public string AgentDesktopInitFileName = "Obrotro.Wem.Agent.DesktopInit.exe";
        public string DesktopInitProcessName = "Obrotro.Wem.Agent.DesktopInit";

        /// <summary>
        /// Agent Service Debug Log File
        /// </summary>
        public string AgentSvcDebugLogFile = "AgentSvc_DebugLog.txt";
    }
}
