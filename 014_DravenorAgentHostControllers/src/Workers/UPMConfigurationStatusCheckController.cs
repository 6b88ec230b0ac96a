/*
 * Runs a PowerShell check script from the agent folder once a day, but only while a global
 * parameter is present, and turns the script's XML report into a numeric UPM configuration status.
 * The path runs from InternalRun or ResetUPMConfigurationStatus to CheckUPMConfigurationStatus,
 * then to ProcessUPMConfigurationStatus, which calls ExecuteScript under a lock. ExecuteScript
 * first tries to set the execution policy, then runs the script with a tmp_folder argument and
 * reads check_profile_output.xml from the temp folder through GetResultFromXML. The resulting word
 * is mapped to 0, 2, -1 or 1 in RuntimeValues, and a fresh agent statistic is queued on
 * SessionsMonitoringValues.StatisticsQueue. A missing script or a missing report leaves the status
 * untouched.
 */
using Dravenor.Agents.Configuration;
using Dravenor.Utilities.Common;
using Dravenor.Utilities.Utils;
using Dravenor.Vuem.Agent.History.Controllers;
using Dravenor.Vuem.Common.Libraries;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml;
using System.Management.Automation.Runspaces;

namespace Dravenor.Agent.Host.Controllers.Workers
{
    public interface IUPMConfigurationStatusCheckController : IBaseWorker
    {
        bool ResetUPMConfigurationStatus(out string message);
    }

    public class UPMConfigurationStatusCheckController : BaseScheduledWorker, IUPMConfigurationStatusCheckController
    {

        #region Fields

        private readonly IAgentServiceSettings agentServiceSettings;
        /// <summary>
        /// Held across script execution and XML parsing, so two runs in this instance never write
        /// and read the same temp file at once.
        /// </summary>
        private readonly object checkupmStatusControllerLock = new object();
        /// <summary>
        /// Created once in the constructor and reused to build the statistic that is queued after
        /// each completed check.
        /// </summary>
        private readonly VuemAgentServiceConfigurationHelper configurationHelper;

        #endregion

        #region Constructors

        public UPMConfigurationStatusCheckController(ILogger logger, IAgentServiceSettings agentServiceSettings) : base(logger)
        {
            this.agentServiceSettings = agentServiceSettings;
            configurationHelper = new VuemAgentServiceConfigurationHelper(Logger, this.agentServiceSettings);
        }

        #endregion

        #region Override method

        protected override void InternalRun()
        {
            // The enable check sits outside the try, but it catches its own exceptions and returns
            // false.
            if (UPMConfigurationStatusCheckerIsEnabled())
            {
                try
                {
                    if (agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode) Logger.AddWarning(Dravenor.Utilities.Utils.MiscUtils.GetCodePath(), "The UPM Configuration Status Check controller runtime has started...");
                    CheckUPMConfigurationStatus();
                    if (agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode) Logger.AddWarning(Dravenor.Utilities.Utils.MiscUtils.GetCodePath(), "The UPM Configuration Status Check controller runtime has ended succesfully.");
                }
                catch (System.Threading.ThreadAbortException) { }
                catch (OperationCanceledException) { }
                catch (Exception ex)
                {
                    Logger.AddException(Dravenor.Utilities.Utils.MiscUtils.GetCodePath(), ex.Message);
                }
            }
        }

        #endregion
        #region Public method

        public bool ResetUPMConfigurationStatus(out string message)
        {
            try
            {
                new VuemAgentServiceHistoryController(Logger, agentServiceSettings).ClearTaskHistory(VuemAgentTaskType.UPMConfigurationCheck);
                // Sets the status to -1 before the check, so if the script or its report is
                // missing the status stays at -1 rather than keeping an earlier value.
                agentServiceSettings.RuntimeValues.UPMConfigurationStatus = -1;
                Logger.AddEvent(Dravenor.Utilities.Utils.MiscUtils.GetCodePath(), "The UPM Configuration Status has been reset.");
                // Unlike the timer path, this call ignores the enabling global parameter, and a
                // missing script still returns true with "Update done.".
                CheckUPMConfigurationStatus();
            }
            catch (Exception ex)
            {
                message = ex.Message;
                return false;
            }
            message = "Update done.";
            return true;
        }

        #endregion

        #region Private method

        private bool UPMConfigurationStatusCheckerIsEnabled()
        {
            try
            {
                // Only the presence of a parameter with this setting name counts; its value is
                // never read.
                var UPMConfigurationCheckParam = agentServiceSettings.DataRepository.GlobalParameters.Any(t => t.Setting == GlobalParameter.UPM_CONFIGURATION_CHECK_PARAM_NAME);
                // Logged on every tick, whether or not debug mode is on.
                Logger.AddEvent(Dravenor.Utilities.Utils.MiscUtils.GetCodePath(), $"The UPM Configuration Status Checker enabled value is: {UPMConfigurationCheckParam}");
                return UPMConfigurationCheckParam;
            }
            catch (Exception ex)
            {
                Logger.AddException(Dravenor.Utilities.Utils.MiscUtils.GetCodePath(), "An exception has occurred while checking if the UPM Configuration Status Checker is enabled: " + ex.Message);
                return false;
            }
        }

        public void CheckUPMConfigurationStatus()
        {
            // Null means the script file or its report was missing, or loading the report threw;
            // the status and the queue are then left alone.
            var upmConfigurationStatus = ProcessUPMConfigurationStatus();

            if (upmConfigurationStatus != null)
            {
                if (upmConfigurationStatus == "success")
                {
                    agentServiceSettings.RuntimeValues.UPMConfigurationStatus = 0;
                }
                else if (upmConfigurationStatus == "warning")
                {
                    agentServiceSettings.RuntimeValues.UPMConfigurationStatus = 2;
                }
                else if (upmConfigurationStatus == "error")
                {
                    agentServiceSettings.RuntimeValues.UPMConfigurationStatus = -1;
                }
                else
                {
                    // Any other word, which from GetResultFromXML can only be "notfound", maps to
                    // 1. For example, a report holding only Warning nodes yields "warning" and
                    // status 2.
                    agentServiceSettings.RuntimeValues.UPMConfigurationStatus = 1;
                }

                // The statistic is queued only after a status was set; the StrongBox wraps it as
                // an object for the shared queue.
                agentServiceSettings.SessionsMonitoringValues.StatisticsQueue.Enqueue(new StrongBox<object>(configurationHelper.GetCurrentInstanceAgentStatistic()));
            }
        }

        protected override int TimerPeriod()
        {
            // 24 hours in milliseconds: 1000 * 3600 * 24 = 86,400,000, which fits in an int.
            return 1000 * 3600 * 24;
        }

        private string ProcessUPMConfigurationStatus()
        {
            string result = null;
            lock (checkupmStatusControllerLock)
            {
                // The script path is plain string concatenation, so AgentPath must already end
                // with a directory separator for the file to be found.
                string outputStr = agentServiceSettings.RuntimeValues.AgentPath + VuemAgentBaseSettings.VUEM_AGENT__UPM_CONFIGURATION_CHECK_SCRIPT;

                if (!File.Exists(outputStr))
                {
                    // Returning inside the lock releases it as usual; no log entry is written for
                    // a missing script.
                    return null;
                }

                try
                {
                    Logger.AddEvent(Dravenor.Utilities.Utils.MiscUtils.GetCodePath(), "Running UPM configuration check script");
                    // Errors from loading the report end up here and leave the result null.
                    result = ExecuteScript(outputStr);
                }
                catch (Exception ex)
                {
                    Logger.AddException(Dravenor.Utilities.Utils.MiscUtils.GetCodePath(), "Error calling the UPM configuration check script: " + ex.Message);
                }
            }
            return result;
        }

        /// <summary>
        /// Tries to change the execution policy in a fresh runspace before each script run. The
        /// outcome is only logged, never returned.
        /// </summary>
        private void ExecuteSetExecutionPolicyScript()
        {
            string script = @"
                    Set-ExecutionPolicy RemoteSigned
                ";

            using (var runspace = System.Management.Automation.Runspaces.RunspaceFactory.CreateRunspace())
            {
                try
                {
                    runspace.Open();
                    System.Management.Automation.Runspaces.Pipeline pipeline = runspace.CreatePipeline();
                    pipeline.Commands.AddScript(script);
                    pipeline.Invoke();
                    runspace.Close();
                    return;
                }
                catch (System.Management.Automation.CmdletInvocationException)
                {
                    using (var runspace2 = System.Management.Automation.Runspaces.RunspaceFactory.CreateRunspace())
                    {
                        try
                        {
                            runspace2.Open();
                            var psScript = runspace2.CreatePipeline();
                            psScript.Commands.AddScript("Get-ExecutionPolicy");
                            System.Collections.ObjectModel.Collection<System.Management.Automation.PSObject> ObjResult = psScript.Invoke();
                            runspace2.Close();

                            if (ObjResult.Count > 0 && string.Equals(ObjResult[0].ToString(), "Bypass", StringComparison.OrdinalIgnoreCase))
                            {
                                Logger.AddException(Dravenor.Utilities.Utils.MiscUtils.GetCodePath(), "The user doesn't allow Powershell scripts execution, please check your system configuration");
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.AddException(Dravenor.Utilities.Utils.MiscUtils.GetCodePath(), "Error checking the Powershell scripts execution policy " + ex.Message);
                        }
                    }
                    return;
                }
                catch
                {
                    Logger.AddException(Dravenor.Utilities.Utils.MiscUtils.GetCodePath(), "An error occurs when opening the Powershell environment");
                    return;
                }
            }
        }

        private string ExecuteScript(string path)
        {
            // The policy step comes first, and none of its failures stops the check script from
            // running.
            ExecuteSetExecutionPolicyScript();
            using (var runspace = System.Management.Automation.Runspaces.RunspaceFactory.CreateRunspace())
            {
                try
                {
                    runspace.Open();
                    System.Management.Automation.Runspaces.Pipeline pipeline = runspace.CreatePipeline();
                    System.Management.Automation.Runspaces.Command cmd = new System.Management.Automation.Runspaces.Command(path);
                    // Passes the system temp path as tmp_folder, which is where GetResultFromXML
                    // later looks for check_profile_output.xml.
                    System.Management.Automation.Runspaces.CommandParameter param = new System.Management.Automation.Runspaces.CommandParameter("tmp_folder", System.IO.Path.GetTempPath());
                    cmd.Parameters.Add(param);
                    pipeline.Commands.Add(cmd);
                    pipeline.Invoke();
                    runspace.Close();
                }
                catch (Exception ex)
                {
                    Logger.AddException(Dravenor.Utilities.Utils.MiscUtils.GetCodePath(), "Error calling the UPM configuration check powershell script: " + ex.Message);
                }
                // The report is read whether or not the script call succeeded.
                return GetResultFromXML();
            }
        }

        /// <summary>
        /// Precedence is error over warning over success, so a single Error node wins even when
        /// Success nodes are present. No nodes at all gives "notfound".
        /// </summary>
        private string GetResultFromXML()
        {
            string finalResult;
            // GetTempPath ends with a separator, so simple concatenation gives a full file path.
            string xmlFilePath = System.IO.Path.GetTempPath() + "check_profile_output.xml";
            XmlDocument xmlDoc = new XmlDocument();
            // A null resolver stops the loader from fetching external resources, such as DTDs
            // referenced in the report.
            xmlDoc.XmlResolver = null;

            if (!File.Exists(xmlFilePath))
            {
                Logger.AddWarning(Dravenor.Utilities.Utils.MiscUtils.GetCodePath(), "Unable to get results from the check_profile_output.xml file. The destination file hasn't been generated by the powershell script");
                return null;
            }
            else
            {
                // Malformed XML makes Load throw; the exception rises to
                // ProcessUPMConfigurationStatus, which logs it and returns null.
                xmlDoc.Load(xmlFilePath);
            }


            // Each query searches the whole document for Success, Warning or Error children of any
            // Result element.
            XmlNodeList successNodes = xmlDoc.DocumentElement.SelectNodes("//Result/Success");
            XmlNodeList warningNodes = xmlDoc.DocumentElement.SelectNodes("//Result/Warning");
            XmlNodeList errorNodes = xmlDoc.DocumentElement.SelectNodes("//Result/Error");

            if (errorNodes.Count != 0)
            {
                Logger.AddEvent(Dravenor.Utilities.Utils.MiscUtils.GetCodePath(), "An error has been detected in the UPM configuration check");
                finalResult = "error";
            }
            else if (successNodes.Count != 0 && warningNodes.Count == 0)
            {
                Logger.AddEvent(Dravenor.Utilities.Utils.MiscUtils.GetCodePath(), "All configurations checked with success");
                finalResult = "success";
            }
            else if (warningNodes.Count != 0)
            {
                Logger.AddEvent(Dravenor.Utilities.Utils.MiscUtils.GetCodePath(), "At least one Warning has been detected in the UPM configuration check");
                finalResult = "warning";
            }
            else
            {
                Logger.AddEvent(Dravenor.Utilities.Utils.MiscUtils.GetCodePath(), "At least one not found has been detected in UPM configuration check");
                finalResult = "notfound";
            }

            return finalResult;
        }

        #endregion
    }

}
