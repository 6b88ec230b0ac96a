/*
 * Holds default names for the agent's log files, cache folders, translation folder and registry
 * locations as public instance fields with initial values. These are mutable fields rather than
 * constants, so each AgentValues instance carries its own copy that any holder can overwrite.
 * AgentSettings builds one instance on first access and returns it afterwards, so code going
 * through AgentSettings shares those values.
 */
using Dravenor.Common;
using Dravenor.Utilities.Common;
using Dravenor.Utilities.Extensions;

namespace Dravenor.Agents.Configuration
{
    public class AgentValues
    {
        public string TranslationFilesFolder = @"Translations";
        public string AppManagerInitLogFile = @"AppManager.Init.txt";
        public string AppManagerLogFile = @"AppManager.txt";
        public string PrinterManagerInitLogFile = @"PrinterManager.Init.txt";
        public string PrinterManagerLogFile = @"PrinterManager.txt";
        public string RsavInitLogFile = @"RSAV.Init.txt";
        public string RsavLogFile = @"RSAV.txt";
        public string InitLogFile = @"Logoff.Init.txt";
        public string LogoffLogFile = @"Logoff.txt";
        /// <summary>
        /// Contains a {0} composite-format placeholder, so it must go through string.Format with
        /// one argument; formatting with 7 gives TriggeredTask-7.txt.
        /// </summary>
        public string TriggeredExtTasksLogFileTemplate = @"TriggeredTask-{0}.txt";
        public string ResetActionInitLogFile = @"ResetActions.Init.txt";
        public string ResetActionLogFile = @"ResetActions.txt";
        public string PinnedShortcutsCachesLocation = @".ObrotroWemPinnedShortcutsCaches";
        public string UxMonitorTempFolder = @".ObrotroWemUxMonitorTemp";
        public string IconCacheLocation = @".ObrotroWemIconCache";
        public string ScreenCapturesCacheLocation = @".ObrotroWemScreenCaptures";
        public string CustomBackgroundCacheLocation = @".ObrotroWemCustomBackground";
        public string TasksExecCacheLocation = @".ObrotroWemTasksExec";
        public string UserPrintersManagementLocation = @"Network\Printers";
        public string RegistrySettingsRootLocation = @"SOFTWARE\Dravenor";
        public string UserPrintersManagementDefaultPrnValueName = @"DefaultPrinterName";
        public string UserAppLockerRuleAppliedHistory = @"AppLockerHistory";
    }
}
