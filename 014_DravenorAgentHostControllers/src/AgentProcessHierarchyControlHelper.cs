/*
 * Adds or removes a LocalService registry subkey under an AppID entry in HKEY_CLASSES_ROOT, based
 * on the agent's process hierarchy control settings. Initialize creates the single shared
 * instance, and Instance returns null until it has run. ProcessAgentHierarchyControl acts only on
 * Windows 10 or Windows Server, and only when the toggle is on and at least one setting is
 * enabled. One particular setting id then decides the action: if it is present the subkey is
 * deleted, otherwise the subkey is created and given a default value. Errors are logged, not
 * thrown.
 */
namespace Dravenor.Agent.Host.Controllers
{
    using System;
    using System.Linq;

    using Microsoft.Win32;

    using Dravenor.Agents.Configuration;
    using Dravenor.Utilities.Common;
    using Dravenor.Utilities.Utils;
    using Dravenor.Vuem.Common.Libraries;

    public class AgentProcessHierarchyControlHelper
    {
        /// <summary>
        /// Logging mechanism.
        /// </summary>
        private ILogger logger;

        /// <summary>
        /// The service settings object.
        /// </summary>
        private IAgentServiceSettings serviceSettings;

        /// <summary>
        /// Instance of the class.
        /// </summary>
        private static volatile AgentProcessHierarchyControlHelper instance = null;

        /// <summary>
        /// Serializes the first construction in Initialize so that concurrent callers cannot create
        /// two instances.
        /// </summary>
        private static readonly object Padlock = new object();

        private AgentProcessHierarchyControlHelper(ILogger logger, IAgentServiceSettings serviceSettings)
        {
            this.logger = logger;
            this.serviceSettings = serviceSettings;
        }

        /// <summary>
        /// Gets the instance.
        /// </summary>
        /// <value>
        /// The instance.
        /// </value>
        public static AgentProcessHierarchyControlHelper Instance
        {
            get
            {
                // Stays null until Initialize has run, so callers must initialize first.
                return instance;
            }
        }

        /// <summary>
        /// Initializes the instance.
        /// </summary>
        /// <param name="logger">The logger.</param>
        /// <param name="serviceSettings">The service settings.</param>
        public static void Initialize(ILogger logger, IAgentServiceSettings serviceSettings)
        {
            // Double-checked locking: only the first Initialize call builds the instance, and
            // later calls with other arguments are ignored.
            if (instance == null)
            {
                lock (Padlock)
                {
                    if (instance == null)
                    {
                        instance = new AgentProcessHierarchyControlHelper(logger, serviceSettings);
                    }
                }
            }
        }

        public bool IsWindows10()
        {
            // Matches on a prefix of the ProductName value under HKLM, so any product name
            // starting with "Windows 10" passes.
            return ((string)Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion").GetValue("ProductName")).StartsWith("Windows 10");
        }

        public void ProcessAgentHierarchyControl()
        {
            try
            {
                // On any other OS the registry is left untouched.
                if (!IsWindows10() && !VersionInfo.IsWindowsServer())
                {
                    return;
                }

                if (this.serviceSettings.ProcHierData.ProcessHierarchyControlToggleOn)
                {
                    // Both the toggle and at least one enabled setting are required before the
                    // registry is opened.
                    if (this.serviceSettings.ProcHierData.Settings.Any(o => o.IsEnabled))
                    {
                        // Opened writable because subkeys are deleted or created beneath it.
                        using (RegistryKey root = Registry.ClassesRoot.OpenSubKey("AppID", true))
                        {
                            string keyName = @"{C4167970-3398-42da-BF10-2E3B95624181}\LocalService";

                            // Only the presence of this setting id matters, not its IsEnabled
                            // flag. Example: settings {that id, disabled} and {another, enabled}
                            // pass the check above, exists is true, and the subkey is removed.
                            bool exists = this.serviceSettings.ProcHierData.Settings.Any(o => o.Setting == "29fa6a12f1a11ed097996b8abcdc7431");

                            if (exists)
                            {
                                // Deletes only when the subkey exists, because DeleteSubKey throws
                                // for a missing key. It also logs only when something actually
                                // changed.
                                if (root.OpenSubKey(keyName, true) != null)
                                {
                                    root.DeleteSubKey(keyName);
                                    this.logger.AddEvent(MiscUtils.GetCodePath(), "Removed LanguageXchange Process Hierarchy Control");
                                }
                            }
                            else
                            {
                                // Creates only when absent, so an existing key and its value are
                                // left as they are.
                                if (root.OpenSubKey(keyName, true) == null)
                                {
                                    root.CreateSubKey(keyName);
                                    this.logger.AddEvent(MiscUtils.GetCodePath(), "Added LanguageXchange Process Hierarchy Control");

                                    // Reopened writable so the unnamed default value can be set on
                                    // the new subkey.
                                    using (RegistryKey key = root.OpenSubKey(keyName, true))
                                    {
                                        if (key != null)
                                        {
                                            // The empty name writes the key's default value. The
                                            // stored string includes the surrounding quote
                                            // characters.
                                            key.SetValue(string.Empty, "\"D:(A;;CCDCSW;;;AU)(A;;CCDCSW;;;IU)\"");
                                        }
                                    }
                                }
                            }

                            root.Close();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure, such as a missing registry key or access denied, ends here and the
                // caller sees no error.
                this.logger.AddException(MiscUtils.GetCodePath(), $"Process Hierarchy Control error : {e}");
            }
        }
    }
}
