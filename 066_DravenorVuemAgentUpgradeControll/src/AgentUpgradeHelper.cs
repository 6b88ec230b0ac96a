/*
 * Checks for, downloads, verifies and installs agent service upgrades, then tells the connected
 * agents what happened. One shared instance is created by Initialize and reached through Instance.
 * ProcessAgentUpgrade runs a chain of gating checks, asks the data client whether an upgrade is
 * needed, and hands the work to a long-running task. That task empties a temp working folder,
 * waits a random delay, downloads a zip and checks its SHA-256 against the expected checksum. It
 * then extracts the zip and runs a generated command script that installs the MSI silently. An
 * instance mutex keeps a second task from starting while one is running, and results reach each
 * connected listening agent through its callback channel.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using Microsoft.Win32;

using Dravenor.Agents.Configuration;
using Dravenor.Common.Data;
using Dravenor.Common.Data.Agent;
using Dravenor.Common.Data.Contracts;
using Dravenor.Utilities.Utils;
using Dravenor.Utilities.Common;
using Dravenor.Vuem.Common.Libraries;

namespace Dravenor.Vuem.Agent.Upgrade.Controllers
{
    /// <summary>
    /// Holds the working paths, settings and mutex for one upgrade pipeline. The constructor is
    /// private, so callers go through Initialize and all share the same paths and mutex.
    /// </summary>
    public class AgentUpgradeHelper
    {
        #region Properties


        /// <summary>
        /// Returns null until Initialize has run, so Initialize must be called before any use of
        /// Instance.
        /// </summary>
        public static AgentUpgradeHelper Instance
        {
            get
            {
                return AgentUpgradeHelper._instance;
            }
        }
        #endregion

        #region Privates

        /// <summary>
        /// Root working folder under the temp path. The upgrade task deletes everything inside it
        /// before each run, so nothing else should be kept here.
        /// </summary>
        private readonly static string s_AppDataFolderPath = Path.Combine(Path.GetTempPath(), "VuemAgentUpgrade");
        /// <summary>
        /// Extraction target inside the working folder. Because that folder is emptied first,
        /// ZipFile.ExtractToDirectory does not meet existing files, which it would reject with an
        /// IOException.
        /// </summary>
        private readonly string m_ExtractFolderPath = Path.Combine(s_AppDataFolderPath, "VuemAgentUpgradeFiles");
        /// <summary>
        /// Download target for the upgrade zip. Its existence after DownloadFile is how the task
        /// decides whether the download succeeded.
        /// </summary>
        private readonly string m_UpdateInstallerFilePath = Path.Combine(s_AppDataFolderPath, "VuemAgentUpgrade.zip");
        /// <summary>
        /// Generated batch script that runs the installer. It is deleted and rewritten for each
        /// install.
        /// </summary>
        private readonly string m_VuemAgentUpgradeOutputPath = Path.Combine(s_AppDataFolderPath, "VuemAgentUpgradingOutputFile.cmd");
        /// <summary>
        /// Unnamed mutex local to this process. ProcessAgentUpgradeTask waits on it with a zero
        /// timeout, so a second upgrade task gives up at once instead of queuing.
        /// </summary>
        private readonly Mutex m_Mutex = new Mutex();

        private ILogger m_Logger;

        private IAgentServiceSettings m_SettingsObj;

        private readonly VuemAgentServiceConfigurationHelper m_ConfigurationHelper;

        /// <summary>
        /// Volatile so the unlocked first read in Initialize does not see a half-constructed
        /// instance.
        /// </summary>
        private static volatile AgentUpgradeHelper _instance;

        private static readonly object s_ThreadLocker = new object();

        /// <summary>
        /// Each member maps to one AgentCommand value in CallAgentCommand.
        /// </summary>
        private enum AgentVerbs
        {
            CONST_RUN_NOW,
            CONST_CHECK_FOR_UPDATE,
            CONST_RESTART_AGENTS,
            CONST_CHECK_AGENT_DOWNLOAD_FAIL
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Creates the working folder up front so it exists before the first upgrade task runs.
        /// </summary>
        private AgentUpgradeHelper(ILogger logger, IAgentServiceSettings serviceSettings)
        {
            m_Logger = logger;
            m_SettingsObj = serviceSettings;
            m_ConfigurationHelper = new VuemAgentServiceConfigurationHelper(m_Logger, m_SettingsObj);
            if (!Directory.Exists(s_AppDataFolderPath))
                Directory.CreateDirectory(s_AppDataFolderPath);
        }
        #endregion

        /// <summary>
        /// Double-checked locking: only the first call builds the instance, and later calls with
        /// different logger or settings are ignored.
        /// </summary>
        public static void Initialize(ILogger logger, IAgentServiceSettings serviceSettings)
        {
            if (AgentUpgradeHelper._instance == null)
            {
                lock (s_ThreadLocker)
                {
                    if (AgentUpgradeHelper._instance == null)
                    {
                        AgentUpgradeHelper._instance = new AgentUpgradeHelper(logger, serviceSettings);
                    }
                }
            }
        }

        /// <summary>
        /// Only the presence of the v4.5 setup key is checked, not its values. A registry exception
        /// is logged and the method reports false.
        /// </summary>
        private bool CheckRemotingFrameworkIsInstalled()
        {
            try
            {
                //check for x86
                using (RegistryKey net45Check = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4.5"))
                    if (net45Check != null)
                        return true;

                // The 32-bit registry view under Wow6432Node exists only on 64-bit systems, so it
                // is checked only there.
                if (Environment.Is64BitOperatingSystem)
                {
                    using (RegistryKey net45CheckwOWNode = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Wow6432Node\Microsoft\NET Framework Setup\NDP\v4.5"))
                        if (net45CheckwOWNode != null)
                            return true;
                }
            }
            catch (Exception ex)
            {
                this.m_Logger.AddException(MiscUtils.GetCodePath(), "Framework version 4.5 or higher is not installed. Upgrading agent need Remoting library | Details: " + ex.ToString());
            }

            return false; ;
        }

        /// <summary>
        /// Gates run in a fixed order: framework key, null client, client type, feature toggle,
        /// then time window for automatic runs. Only after all of them does it query the server,
        /// and the real work runs on a background task, so this method returns before any download
        /// happens.
        /// </summary>
        public void ProcessAgentUpgrade(IAgentBrokerHostDataProvider dataClient, bool isManual = false)
        {
            if (this.m_SettingsObj.ServiceAdvancedOptions.AgentServiceDebugMode)
                this.m_Logger.AddEvent(MiscUtils.GetCodePath(), "Agent Upgrade check initiated.");

            if (!CheckRemotingFrameworkIsInstalled())
            {
                if (this.m_SettingsObj.ServiceAdvancedOptions.AgentServiceDebugMode)
                    this.m_Logger.AddEvent(MiscUtils.GetCodePath(), "Due to remoting library is missing, auto upgrade skiped");
                return;
            }

            if (dataClient == null)
            {
                throw new ArgumentException("Client can not be null.");
            }

            // Only AgentBrokerClient is accepted. Because the framework check comes first, a wrong
            // client type on a machine without the key returns quietly instead of throwing.
            if (dataClient as AgentBrokerClient != null)
            {
                if (this.m_SettingsObj.ServiceAdvancedOptions.AgentServiceDebugMode)
                    this.m_Logger.AddEvent(MiscUtils.GetCodePath(), "Remoting communication style confirmed for Agent Upgrade operation");
            }
            else
            {
                throw new NotSupportedException("Client type informed is not supported");
            }

            #region Check if Agent upgrade is Enabled
            if (!this.m_SettingsObj.AgentUpgrade.AgentUpgradeFeatureToggleOn)
            {
                if (this.m_SettingsObj.ServiceAdvancedOptions.AgentServiceDebugMode)
                {
                    this.m_Logger.AddEvent(MiscUtils.GetCodePath(), "Agent Upgrade feature is turned off for this Agent. Right click here, and go to more settings to enable Auto Agent Upgrade feature.");
                }
                return;
            }
            #endregion
            #region Check the window time frame to upgrade, if window is not valid return.
            // Manual requests skip the time window entirely.
            if (!isManual)
            {
                string execStartTime = this.m_SettingsObj.AgentUpgrade.AgentUpgradeExecutionStartTime;
                string execEndTime = this.m_SettingsObj.AgentUpgrade.AgentUpgradeExecutionEndTime;
                // An end time of "00:00" would close the window at midnight at the start of the
                // day, so it is widened to the end of the day. For example, start "08:00" with end
                // "00:00" gives a window of 08:00–23:59.
                if (string.Equals(execEndTime, "00:00"))
                {
                    execEndTime = "23:59";
                }

                DateTime timeCurrent = DateTime.Now;

                // DateTime.Parse on a bare "HH:mm" string yields today's date at that time. With a
                // 08:00–23:59 window, a check at 07:30 compares below the start and returns.
                if (DateTime.Compare(timeCurrent, DateTime.Parse(execStartTime)) < 0 || DateTime.Compare(timeCurrent, DateTime.Parse(execEndTime)) > 0)
                {
                    if (this.m_SettingsObj.ServiceAdvancedOptions.AgentServiceDebugMode)
                    {
                        this.m_Logger.AddEvent(MiscUtils.GetCodePath(), "Current time is out of window execution time. Agent Upgrade auto check cancelled.");
                    }
                    return;
                }
            }
            #endregion

            // The running assembly version is sent so the server can decide whether this agent
            // needs an upgrade or a revert.
            AgentUpgradeInformation remoteAgentInfo = dataClient.GetAgentUpgradeInformation(Assembly.GetExecutingAssembly().GetName().Version.ToString(), isManual);

            if (remoteAgentInfo.UpgradeNeeded)
            {
                // A manual run records the version before upgrading and passes false, so the task
                // neither restarts agents on 3010 nor broadcasts a download failure.
                if (isManual)
                {
                    VuemValues.PreAgentVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
                    Task.Factory.StartNew(() => ProcessAgentUpgradeTask(remoteAgentInfo, false), TaskCreationOptions.LongRunning);
                    return;
                }
                else
                {
                    Task.Factory.StartNew(() => ProcessAgentUpgradeTask(remoteAgentInfo, true), TaskCreationOptions.LongRunning);
                    return;
                }

            }

            if (this.m_SettingsObj.ServiceAdvancedOptions.AgentServiceDebugMode)
                this.m_Logger.AddEvent(MiscUtils.GetCodePath(), "Agent version is same that current. No auto Agent upgrade needed.");

            // A manual check that finds nothing to install still tells the agents to check for
            // updates, so they learn the result.
            if (isManual)
                Task.Factory.StartNew(UpdateManualAgentUpgradeInformation);
        }

        /// <summary>
        /// Runs on a long-running task. autoNotifyAgentServices controls both the restart broadcast
        /// after a 3010 exit code and the failure broadcast.
        /// </summary>
        private void ProcessAgentUpgradeTask(AgentUpgradeInformation upgradeInfo, bool autoNotifyAgentServices)
        {
            //Only one process should happen
            if (!this.m_Mutex.WaitOne(0))
            {
                if (this.m_SettingsObj.ServiceAdvancedOptions.AgentServiceDebugMode)
                    this.m_Logger.AddWarning(MiscUtils.GetCodePath(), "Agent Code upgrade process is already in course. Mutex blocked");

                // Automatic runs report a download failure to agents even when skipped only
                // because another run holds the mutex.
                if (autoNotifyAgentServices)
                    Task.Factory.StartNew(UpdateAgentDownloadFailStatus);
                return;
            }

            try
            {
                // Clearing the whole working folder removes the previous zip, extracted files and
                // script, so extraction and checksum work only on this run's download.
                if (Directory.Exists(s_AppDataFolderPath))
                {
                    DirectoryInfo agentUpdateFolder = new DirectoryInfo(AgentUpgradeHelper.s_AppDataFolderPath);
                    agentUpdateFolder.GetFiles().ToList().ForEach(f => f.Delete());
                    agentUpdateFolder.GetDirectories().ToList().ForEach(d => d.Delete(true));
                }
                else
                {
                    Directory.CreateDirectory(s_AppDataFolderPath);
                }

                Random rdn = new Random();
                // Random.Next(0, 180000) yields 0 to 179,999 ms, just under three minutes, which
                // spreads downloads from many machines over time.
                int waitTime = rdn.Next(0, 180000);

                if (this.m_SettingsObj.ServiceAdvancedOptions.AgentServiceDebugMode)
                    this.m_Logger.AddEvent(MiscUtils.GetCodePath(), string.Format("Agent upgrade wait time random delay done: {0}", waitTime));

                Thread.Sleep(waitTime);

                //Download a file by HTTP
                DownloadFile(upgradeInfo.AkamaiTokenizedUri, m_UpdateInstallerFilePath);
                if (File.Exists(m_UpdateInstallerFilePath))
                {
                    //validate checksum
                    using (var sha = SHA256.Create())
                    {
                        string checksum;
                        using (var stream = File.OpenRead(m_UpdateInstallerFilePath))
                        {
                            // Produces 64 uppercase hex characters with the dashes removed. The
                            // comparison below ignores case, so a lowercase expected checksum
                            // still matches.
                            checksum = BitConverter.ToString(sha.ComputeHash(stream)).Replace("-", string.Empty);
                        }

                        if (!string.Equals(checksum, upgradeInfo.AgentBuildChecksum, StringComparison.InvariantCultureIgnoreCase))
                        {
                            // The rejected file is deleted, and the throw routes to the catch
                            // below, which logs it and notifies agents on automatic runs.
                            File.Delete(m_UpdateInstallerFilePath);
                            throw new Exception("Checksum error.. Download is not correct");
                        }
                        else
                        {
                            if (this.m_SettingsObj.ServiceAdvancedOptions.AgentServiceDebugMode)
                                this.m_Logger.AddEvent(MiscUtils.GetCodePath(), "Agent Upgrade download successfully completed and verified by checksum.");

                            //unzip
                            ZipFile.ExtractToDirectory(m_UpdateInstallerFilePath, m_ExtractFolderPath);
                            // Receives the script's exit code, which is msiexec's code, or -1 when
                            // a revert has no installed product to revert from.
                            int returnCode = ExecuteAgentUpgrateCommand(upgradeInfo.IsRevert);

                            //ReturnCode 3010 indicates that Reboot is required
                            if (returnCode == 3010 & autoNotifyAgentServices)
                                QueryAgentServicesToExecuteAgentCommand(AgentVerbs.CONST_RESTART_AGENTS);


                        }
                    }
                }
                else
                {
                    // Reached when all three download attempts failed, since DownloadFile deletes
                    // partial files and does not throw.
                    if (this.m_SettingsObj.ServiceAdvancedOptions.AgentServiceDebugMode)
                        this.m_Logger.AddWarning(MiscUtils.GetCodePath(), "Agent Upgrade Zip file not created/ available.");
                }
            }
            catch (Exception ex)
            {
                this.m_Logger.AddException(MiscUtils.GetCodePath(), string.Format("Exception thrown: {0}", ex));

                if (autoNotifyAgentServices)
                    Task.Factory.StartNew(UpdateAgentDownloadFailStatus);
            }
            finally
            {
                // Released in finally so later upgrade tasks can acquire it even after a failed
                // run.
                this.m_Mutex.ReleaseMutex();
            }
        }

        /// <summary>
        /// Makes up to three attempts. Each failure is logged in debug mode and any partial file is
        /// deleted. After the third failure it returns without throwing, and the caller detects the
        /// failure by the missing file.
        /// </summary>
        private void DownloadFile(string uri, string destinationPath)
        {
            int retries = 0;

            do
            {
                // A fresh WebClient is created and disposed for each attempt.
                using (var httpClient = new WebClient())
                {
                    try
                    {
                        httpClient.DownloadFile(uri, destinationPath);
                        break;
                    }
                    catch (Exception ex)
                    {
                        if (this.m_SettingsObj.ServiceAdvancedOptions.AgentServiceDebugMode)
                            this.m_Logger.AddWarning(MiscUtils.GetCodePath(), string.Format("Agent upgrade download Failed: {0}", ex));

                        if (File.Exists(destinationPath))
                        {
                            File.Delete(destinationPath);
                        }
                        retries = retries + 1;
                        continue;
                    }
                }
            }
            while (retries < 3);
        }


        /// <summary>
        /// Writes a batch script, runs it hidden with output captured, and returns its exit code.
        /// The caller treats 3010 as a reboot request.
        /// </summary>
        private int ExecuteAgentUpgrateCommand(bool isRevert)
        {
            // The zip must contain VuemAgentSetup.msi at its top level, since only this path is
            // passed to msiexec.
            string setupFilePath = System.IO.Path.Combine(this.m_ExtractFolderPath, "VuemAgentSetup.msi");

            if (File.Exists(m_VuemAgentUpgradeOutputPath))
            {
                File.Delete(m_VuemAgentUpgradeOutputPath);
            }

            if (this.m_SettingsObj.ServiceAdvancedOptions.AgentServiceDebugMode)
                this.m_Logger.AddEvent(MiscUtils.GetCodePath(), "Agent Upgrading command creating.");

            // The writer is closed on both return paths before the script is started.
            StreamWriter m_VuemAgentUpgradeSw = new StreamWriter(m_VuemAgentUpgradeOutputPath);
            // The builder is seeded with a fixed multi-line text before the script commands.
            StringBuilder m_AgentUpgradeCmdBuilder = new StringBuilder("█░▀█▀░█▀█░▀█▀░▀█▀░▀█▀░█▀█░█░░░░░█▀▀░█▀█░█▄█░█▄█░█▀█░█▀█░█▀▄░█▀▀\r\n█░░█░░█░█░░█░░░█░░░█░░█▀█░█░░░░░█░░░█░█░█░█░█░█░█▀█░█░█░█░█░█▀▄░▀▀█\r\n▀░░▀░░▀░▀░░▀░░▀▀▀░░▀░░▀░▀░▀▀▀░░░▀▀▀░▀▀▀░▀░▀░▀░▀░▀░▀░▀▀▀░▀░▀░▀▀░░▀▀▀\r\n");
            m_AgentUpgradeCmdBuilder.AppendLine();

            // The path is quoted so spaces survive, and later lines refer to it as
            // %SilentMSIPath%.
            m_AgentUpgradeCmdBuilder.AppendLine(string.Format("set SilentMSIPath=\"{0}\"", setupFilePath));

            if (isRevert)
            {
                if (this.m_SettingsObj.ServiceAdvancedOptions.AgentServiceDebugMode)
                    this.m_Logger.AddEvent(MiscUtils.GetCodePath(), "Requesting revert to previous Agent version.");

                // Looks up the first uninstall entry whose DisplayName contains this text and that
                // has a ProductCode value.
                string previousInstanceProductCode = GetInstalledAgentProductCode("Vuem Agent Setup");

                Guid parsedProductCode;
                // The code must be non-empty and parse as a GUID. Otherwise no script runs and -1
                // is returned, which never equals 3010.
                if (string.IsNullOrEmpty(previousInstanceProductCode) || !Guid.TryParse(previousInstanceProductCode, out parsedProductCode))
                {
                    if (this.m_SettingsObj.ServiceAdvancedOptions.AgentServiceDebugMode)
                        this.m_Logger.AddWarning(MiscUtils.GetCodePath(), "No installed instance found for request Agent revert");
                    m_VuemAgentUpgradeSw.Close();
                    return -1;
                }

                // Stores the installed product code under the agent service key before the new MSI
                // runs.
                m_AgentUpgradeCmdBuilder.AppendLine(string.Format("REG ADD \"HKLM\\SOFTWARE\\Dravenor\\Vuem\\Agent Service\" /v RevertPreviousSetupProductCode /t REG_SZ /d \"{0}\" /f", previousInstanceProductCode));
            }


            // /qn installs with no UI. /L*v writes a verbose log next to the MSI, with the
            // extension changed to .log.
            m_AgentUpgradeCmdBuilder.AppendLine(string.Format("msiexec /i %SilentMSIPath% /L*v \"{0}\" /qn", Path.ChangeExtension(setupFilePath, ".log")));
            // Saved immediately because the following commands overwrite ERRORLEVEL. The final
            // exit line returns this saved value.
            m_AgentUpgradeCmdBuilder.AppendLine("set MsiExitCode=%ERRORLEVEL%");
            // Gives NIRLAYOUT a default value in case the lookup below finds no ProductCode line.
            m_AgentUpgradeCmdBuilder.AppendLine("SET NIRLAYOUT= {}");
            m_AgentUpgradeCmdBuilder.AppendLine("if EXIST %SilentMSIPath% msiinfo export %SilentMSIPath% Property");
            // FOR /F splits the matching ProductCode line on '#' and '=' and takes the second
            // token. The carets escape the parentheses and pipe so cmd passes them through to
            // powershell.
            m_AgentUpgradeCmdBuilder.AppendLine("FOR /F \"tokens=2 delims#=\" %%G IN ('powershell ^(msiinfo.exe export %SilentMSIPath% Property\\ ^^^|Select-String  -Pattern ProductCode^).Line') DO SET NIRLAYOUT=%%G");
            m_AgentUpgradeCmdBuilder.AppendLine("echo %NIRLAYOUT%");
            // Records the product code read from the new MSI as CurrentSetupProductCode, or the
            // default set earlier.
            m_AgentUpgradeCmdBuilder.AppendLine("REG ADD HKLM\\SOFTWARE\\Dravenor\\Vuem\\Agent Service /v CurrentSetupProductCode /t REG_SZ /d \"%NIRLAYOUT%\" /f");
            m_AgentUpgradeCmdBuilder.AppendLine("exit /b %MsiExitCode%");

            m_VuemAgentUpgradeSw.WriteLine(m_AgentUpgradeCmdBuilder.ToString());
            m_VuemAgentUpgradeSw.Close();

            Process cmd = new Process();

            // UseShellExecute must be false for output redirection, and the .cmd file is started
            // directly with no window.
            cmd.StartInfo = new ProcessStartInfo()
            {
                FileName = m_VuemAgentUpgradeOutputPath,
                CreateNoWindow = true,
                ErrorDialog = false,
                UseShellExecute = false,
                RedirectStandardError = true,
                RedirectStandardOutput = true
            };

            cmd.Start();

            // Both streams are drained on their own tasks before waiting, so a full pipe buffer
            // cannot stall the script while this thread waits.
            var errorTask = Task.Factory.StartNew(() => cmd.StandardError.ReadToEnd(), TaskCreationOptions.LongRunning);
            var outputTask = Task.Factory.StartNew(() => cmd.StandardOutput.ReadToEnd(), TaskCreationOptions.LongRunning);

            cmd.WaitForExit(1800000); //30 minutes

            // WaitForExit with a timeout returns without throwing when time runs out, so HasExited
            // decides whether to kill.
            if (!cmd.HasExited)
            {
                m_Logger.AddException(MiscUtils.GetCodePath(), "Upgrade took more than 30 minutes should fail or network drop. Process is being killed");
                cmd.Kill();
            }

            // Result blocks until each stream reaches its end.
            string outError = errorTask.Result;
            string outMsg = outputTask.Result;

            if (!string.IsNullOrEmpty(outError))
            {
                m_Logger.AddException(MiscUtils.GetCodePath(), "Upgrade editor return exception logged in output: " + outError);
            }

            if (!string.IsNullOrEmpty(outMsg))
            {
                m_Logger.AddEvent(MiscUtils.GetCodePath(), outMsg ?? string.Empty);
            }

            // The script's exit code, which carries msiexec's saved exit code.
            return cmd.ExitCode;
        }

        /// <summary>
        /// Scans the uninstall subkeys in registry order and returns the ProductCode of the first
        /// whose DisplayName contains productName. Returns an empty string when none matches.
        /// </summary>
        private string GetInstalledAgentProductCode(string productName)
        {
            RegistryKey productKey;
            RegistryKey rootKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall");
            string[] productGUIDUnInstall = rootKey.GetSubKeyNames();
            for (int i = 0; i < productGUIDUnInstall.Length; i++)
            {
                productKey = rootKey.OpenSubKey(productGUIDUnInstall[i]);
                if (productKey != null)
                {
                    string regProductName = (string)productKey.GetValue("DisplayName");
                    string regProducCode = (string)productKey.GetValue("ProductCode");

                    if (regProductName != null && regProductName.Contains(productName) && regProducCode != null)
                    {
                        return regProducCode;
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Sends the command to every connected listening agent in parallel. Each entry's key is
        /// the agent's process id and its value holds the callback channel.
        /// </summary>
        private void QueryAgentServicesToExecuteAgentCommand(AgentVerbs commandToExecute)
        {
            System.Threading.Tasks.Parallel.ForEach(m_SettingsObj.WorkspaceAgents.ConnectedListeningAgents, ws => CallAgentCommand(ws.Key, ws.Value.CallbackChannel, commandToExecute));
        }

        /// <summary>
        /// Exceptions are caught per agent and logged with the pid, so one unreachable agent does
        /// not stop delivery to the others running in the same Parallel.ForEach.
        /// </summary>
        private void CallAgentCommand(uint pid, IAgentCommands commandsObj, AgentVerbs commandToExecute)
        {
            try
            {
                if (this.m_SettingsObj.ServiceAdvancedOptions.AgentServiceDebugMode)
                    this.m_Logger.AddEvent(MiscUtils.GetCodePath(), "Calling Agent Agent with PID on line: " + pid);

                switch (commandToExecute)
                {
                    case AgentVerbs.CONST_RUN_NOW:
                        commandsObj.ExecuteCommand(AgentCommand.CollectNow);
                        break;
                    case AgentVerbs.CONST_CHECK_FOR_UPDATE:
                        commandsObj.ExecuteCommand(AgentCommand.CheckForUpdate);
                        break;
                    case AgentVerbs.CONST_RESTART_AGENTS:
                        commandsObj.ExecuteCommand(AgentCommand.RestartAgents);
                        break;
                    case AgentVerbs.CONST_CHECK_AGENT_DOWNLOAD_FAIL:
                        commandsObj.ExecuteCommand(AgentCommand.UpdateDownloadFailed);
                        break;
                }
            }
            catch (Exception ex)
            {
                this.m_Logger.AddWarning(MiscUtils.GetCodePath(), string.Format("Agent listen internal switch not updated and failed with pid: {0}. Details: {1}", pid, ex.Message));
            }
        }

        /// <summary>
        /// Parameterless wrapper so it can be passed straight to Task.Factory.StartNew.
        /// </summary>
        private void UpdateManualAgentUpgradeInformation()
        {
            QueryAgentServicesToExecuteAgentCommand(AgentVerbs.CONST_CHECK_FOR_UPDATE);
        }

        /// <summary>
        /// Parameterless wrapper used as a task body when an upgrade fails or is skipped during
        /// automatic runs.
        /// </summary>
        private void UpdateAgentDownloadFailStatus()
        {
            QueryAgentServicesToExecuteAgentCommand(AgentVerbs.CONST_CHECK_AGENT_DOWNLOAD_FAIL);
        }

    }
}
