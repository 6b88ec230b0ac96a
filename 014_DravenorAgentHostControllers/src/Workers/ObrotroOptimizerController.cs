/*
 * Runs a background worker that takes Obrotro Optimizer task requests from a blocking queue and
 * applies an optimization template to the machine through a PowerShell script. InternalRun
 * consumes each queued task. It checks the feature switches and the checksums of the known local
 * scripts, then hands the task to ProcessObrotroOptimizerSettings. The template comes from one of
 * two places: a matching configuration in the data repository, with its content fetched from the
 * broker when no matching local copy exists, or, when no configuration matches and auto-select is
 * on, an XML file in the agent's templates folder chosen by prefix, architecture and release.
 * After a successful run, the template hash, the group list and the time are saved through
 * ObrotroOptimizerHelper.UpdateRegisty, and an unchanged template is skipped unless the task is
 * special or the weekly rerun is due. The controller is held as a singleton built once by
 * Initialize.
 */
using Obrotro.Wem.Common.Data.Agent.Sqlite;
using Obrotro.Wem.JsonUtilities;
using Dravenor.Agents.Configuration;
using Dravenor.Common.Data;
using Dravenor.Common.Data.Agent;
using Dravenor.Common.Data.Contracts;
using Dravenor.Utilities.Common;
using Dravenor.Utilities.Utils;
using Dravenor.Vuem.Agent.History.Controllers;
using Dravenor.Vuem.Common.Libraries;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Xml.Linq;


namespace Dravenor.Agent.Host.Controllers.Workers
{
    /// <summary>
    /// Worker contract that adds a manual trigger on top of IBaseWorker; the implementation below
    /// queues a special task instead of running the optimizer inline.
    /// </summary>
    public interface IObrotroOptimizerController : IBaseWorker
    {
        /// <summary>
        /// Returns false with the exception text in message when queuing fails; true means the task
        /// was queued, not that it was applied.
        /// </summary>
        bool ProcessObrotroOptimizer(out string message);
    }



/// <summary>
/// This class runs the Obrotro Optimizer tasks queued for the agent.
/// </summary>
public partial class ObrotroOptimizerController : BaseWorker, IObrotroOptimizerController
{
    #region Singleton method
    /// <summary>
    /// Volatile so that a thread reading it outside the lock in Initialize sees a fully constructed
    /// object.
    /// </summary>
    private static volatile ObrotroOptimizerController _Instance = null;
    private static readonly object _SyncRoot = new object();

    /// <summary>
    /// Stays null until Initialize has run, so callers must call Initialize first or check for
    /// null.
    /// </summary>
    public static ObrotroOptimizerController Instance
    {
        get
        {
            return _Instance;
        }
    }

    #endregion

    #region Constructor
    /// <summary>
    /// The constructor is public, so an instance created directly is separate from the one held in
    /// _Instance.
    /// </summary>
    public ObrotroOptimizerController(ILogger logger, IAgentServiceSettings agentServiceSettings) : base(logger)
    {
        _AgentServiceSettings = agentServiceSettings;
        // Used only by TryOpenConnectionToBroker to probe the broker service before a client is
        // opened.
        _ConfigurationDataSourcesHelper = new ConfigurationDataSourcesHelper(Logger);
    }
    #endregion
    private readonly IAgentServiceSettings _AgentServiceSettings;
    private readonly ConfigurationDataSourcesHelper _ConfigurationDataSourcesHelper;
    /// <summary>
    /// Unbounded queue of task requests with InternalRun as its consumer; ProcessObrotroOptimizer
    /// adds SpecialTask items to it.
    /// </summary>
    private readonly BlockingCollection<ObrotroOptimizerHelper.TaskType> _TaskTypeQueue = new BlockingCollection<ObrotroOptimizerHelper.TaskType>();

    /// <summary>
    /// This method initializes the Obrotro Optimizer controller if not already initialized.
    /// </summary>
    /// <param name="logger"></param>
    /// <param name="serviceSettings"></param>
    public static void Initialize(ILogger logger, IAgentServiceSettings serviceSettings)
    {
        // Double-checked locking: the outer check avoids the lock once the instance exists, and
        // the inner check stops two threads that both passed the outer check from each building
        // one. Later calls with other arguments are ignored.
        if (_Instance == null)
        {
            lock (_SyncRoot)
            {
                if (_Instance == null)
                {
                    _Instance = new ObrotroOptimizerController(logger, serviceSettings);
                }
            }
        }
    }

    /// <summary>
    /// This method processes the queued Obrotro Optimizer tasks.
    /// </summary>
    /// <param name="token"></param>
    protected override void InternalRun(CancellationToken token)
    {
        try
        {
            // GetConsumingEnumerable blocks until an item arrives and throws
            // OperationCanceledException when the token is cancelled, which ends the loop through
            // the catch below.
            foreach (ObrotroOptimizerHelper.TaskType taskType in TaskTypeQueue.GetConsumingEnumerable(token))
            {
                try
                {
                    // An item taken just as cancellation is requested is dropped. CompleteAdding
                    // then marks the queue finished, so later adds throw.
                    if (!token.IsCancellationRequested)
                    {
                        // The checks run in order and short-circuit: with the feature toggle off,
                        // the script checksums are never computed. All three must pass, or the
                        // item is dropped with no log entry beyond the toggle line.
                        if (CheckProcessObrotroOptimizerIfEnabled() && CheckObrotroOptimizerPSScriptCheckSumAndXmlDataCorrectness() &&
                            _AgentServiceSettings.ObrotroOptimizer.ProcessObrotroOptimizerEnabled)
                        {
                            if (_AgentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
                            {
                                Logger.AddWarning(MiscUtils.GetCodePath(), "--> STARTING Process Obrotro Optimizer");
                            }
                            ProcessObrotroOptimizerSettings(taskType);
                            if (_AgentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
                            {
                                Logger.AddWarning(MiscUtils.GetCodePath(), "--> COMPLETED Process Obrotro Optimizer");
                            }
                        }
                    }
                    else
                    {
                        TaskTypeQueue.CompleteAdding();
                    }
                }
                catch (Exception ex)
                {
                    // This per-item catch keeps one failed task from stopping the worker; the loop
                    // moves on to the next queued item.
                    Logger.AddException(MiscUtils.GetCodePath(), ex.Message);
                }
            }
        }
        catch (ThreadAbortException)
        {
            // Exit gracefully.
        }
        catch (OperationCanceledException)
        {
            // Exit gracefully.
        }

    }

    /// <summary>
    /// Public access to the same queue that InternalRun consumes.
    /// </summary>
    public BlockingCollection<ObrotroOptimizerHelper.TaskType> TaskTypeQueue { get { return _TaskTypeQueue; } }

    /// <summary>
    /// This method applies the Obrotro Optimizer template for the current OS.
    /// </summary>
    /// <param name="taskType">The type of the queued task.</param>
    protected void ProcessObrotroOptimizerSettings(ObrotroOptimizerHelper.TaskType taskType)
    {
        string postExecScript;
        // The OS facts are read once per task: the version string feeds GetOsId for the client-SKU
        // lookup, while architecture and release id form the auto-select file names.
        string windowsVersion = ObrotroOptimizerHelper.GetAgentOSAndBuildNumber();
        long osId = ObrotroOptimizerHelper.GetOsId(windowsVersion);
        string winArchitecture = ObrotroOptimizerHelper.GetAgentOS();
        string winReleasedId = ObrotroOptimizerHelper.GetWinReleasedId();

        // A configuration named HCI (in any case) takes priority over the OS match, provided it is
        // the default template or has State 1.
        VUEMObrotroOptimizerConfiguration obrotroOptimizerConfigurationHci = _AgentServiceSettings.DataRepository.ObrotroOptimizerConfigurationSettings.FirstOrDefault(
            a => a.Name != null && a.Name.Equals("HCI", StringComparison.InvariantCultureIgnoreCase) && (a.IsDefaultTemplate == 1 || a.State == 1));

        // Comparing with default detects whether FirstOrDefault found a match.
        bool obrotroOptimizerConfigurationHciResult = !Equals(obrotroOptimizerConfigurationHci, default(VUEMObrotroOptimizerConfiguration));
        bool obrotroOptimizerConfigurationClientSku = false;

        // Only when no HCI entry exists and the architecture equals CLIENT_SKU is a configuration
        // looked up whose Targets equals the OS id. A hit is stored in the HCI variable so both
        // cases share the code below.
        if (!obrotroOptimizerConfigurationHciResult && string.Equals(winArchitecture, ObrotroOptimizerHelper.CLIENT_SKU, StringComparison.InvariantCultureIgnoreCase))
        {
            VUEMObrotroOptimizerConfiguration obrotroOptimizerConfiguration = _AgentServiceSettings.DataRepository.ObrotroOptimizerConfigurationSettings.FirstOrDefault(
            a => a.Targets.Equals(osId) && (a.IsDefaultTemplate == 1 || a.State == 1));
            obrotroOptimizerConfigurationClientSku = !Equals(obrotroOptimizerConfiguration, default(VUEMObrotroOptimizerConfiguration));
            if (obrotroOptimizerConfigurationClientSku)
            {
                obrotroOptimizerConfigurationHci = obrotroOptimizerConfiguration;
            }
        }

        var templateHashs = _AgentServiceSettings.DataRepository.ObrotroOptimizerTemplateHash.ToList();
        if (obrotroOptimizerConfigurationHciResult ||  obrotroOptimizerConfigurationClientSku)
        {

            long windowsVersionId = obrotroOptimizerConfigurationHci.IdContent;
            string windowsVersionName = obrotroOptimizerConfigurationHci.Name;
            string windowsVersionSelectedGroups = obrotroOptimizerConfigurationHci.SelectedGroups;


            try
            {
                // Stored hash for this configuration's content id. It is the checksum the local
                // script must match and the value saved after a successful run.
                string templateHash = templateHashs.FirstOrDefault(a => a.IdContent.Equals(windowsVersionId)).TemplateHash;
                // Skip rule: a non-special task whose template hash and selected groups both equal
                // the applied ones (ignoring case) returns, unless weekly rerun is on and more
                // than 7 days have passed. Example: applied 8 days ago with weekly rerun on gives
                // TotalDays of about 8, which is over 7, so it runs again; exactly 7.0 days still
                // returns.
                if (taskType != ObrotroOptimizerHelper.TaskType.SpecialTask && string.Equals(templateHash, ObrotroOptimizerHelper.GetAppliedHash(), StringComparison.InvariantCultureIgnoreCase) &&
                    string.Equals(windowsVersionSelectedGroups, ObrotroOptimizerHelper.GetAppliedSelectedGroups(), StringComparison.InvariantCultureIgnoreCase))
                {
                    if (!_AgentServiceSettings.ObrotroOptimizer.ProcessObrotroOptimizerRunWeeklyEnabled || !((DateTime.Now - Convert.ToDateTime(ObrotroOptimizerHelper.GetAppliedTime())).TotalDays > 7))
                        return;
                }
                // Looks for AgentPost_ plus the configuration name in the scripts folder and uses
                // it only if its SHA-256 matches templateHash; otherwise the result is null.
                postExecScript = CheckObrotroOptimizerPSScriptFile(templateHash, "AgentPost_" + windowsVersionName);
                if (string.IsNullOrEmpty(postExecScript))
                {
                    // Can throw InvalidOperationException from the cache path. That happens before
                    // the inner try, so it reaches the outer catch and the finally below does not
                    // run.
                    IAgentBrokerHostDataProvider brokerClient = CreateClientDataConnection();
                    // Only a broker client yields content; a cache provider or a null provider
                    // gives null, which leads to the logged return below.
                    string scriptString = GetObrotroOptimizerPSScriptString(brokerClient, windowsVersionId);
                    try
                    {
                        if (!string.IsNullOrEmpty(scriptString))
                        {
                            // Written to the templates folder under the configuration name; if the
                            // write fails, the path comes back null.
                            postExecScript = SavePSScriptToFile(scriptString, windowsVersionName);
                        }
                        else
                        {
                            Logger.AddEvent(MiscUtils.GetCodePath(), "Obrotro Optimizer script string is Null or Empty from both XenDesktop Site database and Cache.");
                            // The finally block still closes the provider before this return
                            // leaves the method.
                            return;
                        }
                    }
                    catch (Exception ex)
                    {
                        // A null provider means neither the broker nor the cache could be opened,
                        // so a fixed message is logged instead of the exception text.
                        if (brokerClient == null)
                        {
                            Logger.AddException(MiscUtils.GetCodePath(), "Fail to establish the Obrotro Optimizer connection with broker service and read data from cache database. ");
                        }
                        else
                        { 
                            Logger.AddException(MiscUtils.GetCodePath(), ex.Message);
                        }
                    }
                    finally
                    {
                        // Runs on every path inside the inner try, including the early return; a
                        // null provider is ignored by CloseDataConnection.
                        CloseDataConnection(brokerClient);
                        brokerClient = null;
                    }
                }
                // Keeps the TemplateGroup names from the template that appear within the
                // configuration's SelectedGroups string.
                IList<string> selectedGroups = GetValueList(postExecScript, windowsVersionSelectedGroups);

                // The applied hash, groups and time are saved only when the script run threw
                // nothing, so a failed run is tried again on the next task.
                if (ExecutePosShScriptRunGroup(postExecScript, selectedGroups))
                {
                    ObrotroOptimizerHelper.UpdateRegisty(templateHash, windowsVersionSelectedGroups, DateTime.Now.ToString(RegistryHelper.REGISTRY_DATE_TIME_FORMAT));
                }
            }
            catch (Exception ex)
            {
                Logger.AddException(MiscUtils.GetCodePath(), ex.Message);
            }
        }
        else
        {
            try
            {
                // Without a matching configuration, the worker acts only when auto-select is on;
                // otherwise it returns without logging.
                bool isObrotroOptimizerAutoSelectEnabled = _AgentServiceSettings.ObrotroOptimizer.ObrotroOptimizerAutoSelectEnabled;

                IList<string> parameters = new List<string>();

                if (isObrotroOptimizerAutoSelectEnabled)
                {
                    Logger.AddEvent(MiscUtils.GetCodePath(), "Obrotro Optimizer AutoSelect has been Enabled in the service tool. Auto excute the pre-defined actions.");
                    string cOCustomizedPrefix = _AgentServiceSettings.ObrotroOptimizer.ObrotroOptimizerCustomizedPrefix;

                    if (!string.IsNullOrEmpty(cOCustomizedPrefix))
                    {
                        // Empty and whitespace-only entries are skipped but others are not
                        // trimmed. For example, "A; ;B;" adds A and B.
                        List<string> prefixList = cOCustomizedPrefix.Split(';').ToList();
                       string prefixSaveLogMessage = null;
                        foreach (string prefix in prefixList)
                        {
                            if (!string.IsNullOrEmpty(prefix) && !string.IsNullOrWhiteSpace(prefix))
                            {
                                parameters.Add(prefix);
                                prefixSaveLogMessage += prefix + ";";
                            }
                        }
                        // Logs the raw setting without its trailing semicolons, and only when at
                        // least one usable prefix was found.
                        if (!string.IsNullOrEmpty(prefixSaveLogMessage))
                        {
                            Logger.AddEvent(MiscUtils.GetCodePath(), "The customized prefix list has been defined as: " + cOCustomizedPrefix.TrimEnd(';'));
                        }
                    }
                }
                else
                {
                    return;
                }
                // SwitchAllValue is appended last, so custom prefixes are tried first and this
                // name is the final fallback.
                parameters.Add("SwitchAllValue");

                // Plain string concatenation, so AgentPath and TEMPLATE_FOLDER must already carry
                // their path separators.
                string templatesDirectory = _AgentServiceSettings.RuntimeValues.AgentPath + TEMPLATE_FOLDER;
                string postExecSh = null;
                foreach (string prefix in parameters)
                {
                    string nameFilter = prefix;
                    // Any non-empty installation type adds _MSTeams to every name tried in this
                    // loop.
                    if (!string.IsNullOrEmpty(ObrotroOptimizerHelper.GetWinInstallationType()))
                        nameFilter += "_MSTeams";
                    // For prefix P, architecture A and release R, the first candidate is
                    // P_A_R.xml, or P_MSTeams_A_R.xml when the suffix applies.
                    string fileName = nameFilter + "_" + winArchitecture + "_" + winReleasedId + ".xml";
                    string templateFileFullPath = templatesDirectory + fileName;
                    if (!File.Exists(templateFileFullPath))
                    {
                        // When the exact release file is absent, any file in the folder tree whose
                        // name starts with P_A_ is a candidate; only file names are kept.
                        var all = Directory.GetFiles(templatesDirectory, nameFilter + "_" + winArchitecture + "_*", SearchOption.AllDirectories).Select(Path.GetFileName);
                        if (all.Count() == 0)
                        {
                            // With no release-specific files, P_A.xml is the last try for this
                            // prefix before the loop moves to the next one.
                            if (File.Exists(templatesDirectory + nameFilter + "_" + winArchitecture + ".xml"))
                            {
                                postExecSh = templatesDirectory + nameFilter + "_" + winArchitecture + ".xml";
                                break;
                            }
                            else
                            {
                                continue;
                            }
                        }
                        // Picks the name that sorts last under the default string comparer, for
                        // example P_A_22H2.xml over P_A_21H2.xml. The path is rebuilt from the
                        // top-level templates folder and that name.
                        postExecSh = templatesDirectory + all.OrderByDescending(file => file).First();
                        break;
                    }
                    // The first prefix that yields a file ends the search.
                    postExecSh = templateFileFullPath;
                    break;
                }
                // Reached when every prefix, including SwitchAllValue, found no file.
                if (string.IsNullOrEmpty(postExecSh))
                {
                    Logger.AddException(MiscUtils.GetCodePath(), "Cannot find the Obrotro Optimizer Xml file to execute.");
                    return;
                }
                Logger.AddEvent(MiscUtils.GetCodePath(), "Obrotro Optimizer AutoSelect Xml File Name: " + Path.GetFileName(postExecSh));
                // The hash of the file text takes the place of the stored template hash, so any
                // edit to the file counts as a new template and defeats the skip rule.
                string templateHash = ObrotroOptimizerHelper.ComputeSha256Hash(File.ReadAllText(postExecSh));

                // In auto-select mode every group in the template runs: the keys form the saved
                // group string, and the values are passed to the script.
                var selectedGroupsDict = ObrotroOptimizerHelper.GetTemplateAllGroups(postExecSh);
                var allSelectedGroups = string.Join(";", selectedGroupsDict.Keys.ToArray());
                // Same skip rule as the configured branch, compared against the joined group keys.
                if (taskType != ObrotroOptimizerHelper.TaskType.SpecialTask && string.Equals(templateHash, ObrotroOptimizerHelper.GetAppliedHash(), StringComparison.InvariantCultureIgnoreCase) &&
                    string.Equals(allSelectedGroups, ObrotroOptimizerHelper.GetAppliedSelectedGroups(), StringComparison.InvariantCultureIgnoreCase))
                {
                    if (!_AgentServiceSettings.ObrotroOptimizer.ProcessObrotroOptimizerRunWeeklyEnabled || !((DateTime.Now - Convert.ToDateTime(ObrotroOptimizerHelper.GetAppliedTime())).TotalDays > 7))
                        return;
                }
                if (ExecutePosShScriptRunGroup(postExecSh, selectedGroupsDict.Values.ToArray()))
                {
                    ObrotroOptimizerHelper.UpdateRegisty(templateHash, allSelectedGroups, DateTime.Now.ToString(RegistryHelper.REGISTRY_DATE_TIME_FORMAT));
                }
            }
            catch (Exception ex)
            {
                Logger.AddException(MiscUtils.GetCodePath(), ex.Message);
            }
        }
    }

    /// <summary>
    /// This method checks whether the Obrotro Optimizer feature is enabled.
    /// </summary>
    /// <returns></returns>
    private bool CheckProcessObrotroOptimizerIfEnabled()
    {
        try
        {
            // Reads the feature toggle and logs its value for every queued task.
            bool brokerIsEnable = _AgentServiceSettings.ObrotroOptimizer.ObrotroOptimizerFeatureToggleEnabled;
            Logger.AddEvent(MiscUtils.GetCodePath(), string.Format("Agent Obrotro Optimizer is enabled: [{0}]", brokerIsEnable));

            return brokerIsEnable;
        }
        catch (Exception ex)
        {
            Logger.AddException(MiscUtils.GetCodePath(), "Exception during check IsProcessObrotroOptimizerEnabled " + ex.Message);
            // Any failure while reading the setting counts as disabled.
            return false;
        }

    }

    /// <summary>
    /// This method checks that every known ObrotroOptimizer pscript file exists locally and matches its expected checksum.
    /// </summary>
    /// <returns></returns>
    private bool CheckObrotroOptimizerPSScriptCheckSumAndXmlDataCorrectness()
    {
        // Each entry maps an expected hash (key) to a script file name (value). One missing or
        // altered file blocks all processing, while an empty map passes.
        return PSScriptHashMappings.PSScriptHashDictionary.All(CheckPsScriptHash);
    }
    /// <summary>
    /// This method compares the hash of the local stored pscript file with the expected hash value.
    /// </summary>
    /// <param name="hashValue">The ObrotroOptimizer pscript hash value from cloud side.</param>
    /// <param name="fileName">The ObrotroOptimizer pscript file name.</param>
    /// <returns></returns>
    private string CheckObrotroOptimizerPSScriptFile(string hashValue, string fileName)
    {
        // 1. work out the pscript file local full path with the given file name
        string pscriptFullPath = _AgentServiceSettings.RuntimeValues.AgentPath + SCRIPTS_FOLDER + fileName;
        // 2. check the file exist
        if (File.Exists(pscriptFullPath))
        {
            string localContent = File.ReadAllText(pscriptFullPath);
            // The comparison ignores case, so upper- and lower-case hex digests both match.
            if (hashValue.Equals(ObrotroOptimizerHelper.ComputeSha256Hash(localContent), StringComparison.CurrentCultureIgnoreCase))
            {
                // 3. if exist and checksum equal, return the file required
                return pscriptFullPath;
            }
        }
        // 4. no there? return null
        return null;
    }

    /// <summary>
    /// This method dumps the Obrotro Optimizer template content to the local templates folder.
    /// </summary>
    /// <param name="scriptString">The ObrotroOptimizer pscript content.</param>
    /// <param name="fileName">The ObrotroOptimizer pscript file name.</param>
    private string SavePSScriptToFile(string scriptString, string fileName)
    {
        string filePath = null;
        try
        {
            filePath = _AgentServiceSettings.RuntimeValues.AgentPath + TEMPLATE_FOLDER + fileName;
            // Encoding.UTF8 writes a byte-order mark at the start of the file.
            File.WriteAllText(filePath, scriptString, Encoding.UTF8);
            return filePath;
        }
        catch
        {
            // Removes a partly written file so it is not picked up later; File.Delete does nothing
            // if the file does not exist.
            File.Delete(filePath);
            return null;
        }
    }

    /// <summary>
    /// This method runs the obrotro optimizer script with the given template and the selected groups.
    /// </summary>
    /// <param name="postExecScript"></param>
    private bool ExecutePosShScriptRunGroup(string postExecScript, IList<string> parameters)
    {

        // Entry script that receives the template path, the output path and the selected groups.
        string scriptFile = _AgentServiceSettings.RuntimeValues.AgentPath + CORE_CS_PATH;
        using (Runspace runspace = RunspaceFactory.CreateRunspace())
        {
            try
            {
                runspace.Open();
                RunspaceInvoke invoker = new RunspaceInvoke(runspace);
                // Bypass is set for this runspace's process scope only, so the script files run
                // whatever the machine policy is.
                invoker.Invoke("Set-ExecutionPolicy Bypass -Scope Process -Force");
                Pipeline pipeline = runspace.CreatePipeline();

                // RETURN_DEF_SCRIPT runs first in the same pipeline, ahead of the main script
                // command.
                pipeline.Commands.AddScript(RETURN_DEF_SCRIPT);

                Command myCommand = new Command(scriptFile);
                myCommand.Parameters.Add(new CommandParameter(CS_TEMPLATE_NAME, postExecScript));
                myCommand.Parameters.Add(new CommandParameter(CS_OUT_PATH_NAME, outPutPath));
                myCommand.Parameters.Add(new CommandParameter(CS_SELECTED_GROUPS_NAME, parameters));
                pipeline.Commands.Add(myCommand);

                // Only terminating errors throw here; errors written to the error stream without
                // stopping the pipeline still lead to a true result.
                pipeline.Invoke();
                runspace.Close();
            }
            catch (Exception ex)
            {
                Logger.AddException(MiscUtils.GetCodePath(), "Exception during executing agentpost_id.ps1 with RunGroup selection, " + ex.Message);
                return false;
            }

            return true;

        }


    }



    #region Public methods

    /// <summary>
    /// This method will add ObrotroOptimizer to the pending tasks queue
    /// </summary>
    /// <param name="message"></param>
    /// <returns></returns>
    public bool ProcessObrotroOptimizer(out string message)
    {
        try
        {
            // ClearTaskHistory
            VuemAgentServiceHistoryController _vuemAgentHistoryController = new VuemAgentServiceHistoryController(Logger, _AgentServiceSettings);
            // Earlier ObrotroOptimizerRun history is cleared before the new task is queued.
            _vuemAgentHistoryController.ClearTaskHistory(VuemAgentTaskType.ObrotroOptimizerRun);
            Logger.AddEvent(MiscUtils.GetCodePath(), "Process ObrotroOptimizer manual process was triggered.");
            // SpecialTask makes ProcessObrotroOptimizerSettings ignore the already-applied check.
            // The TryAdd result is not checked; after CompleteAdding it throws, and the catch
            // turns that into a false return.
            TaskTypeQueue.TryAdd(ObrotroOptimizerHelper.TaskType.SpecialTask);
        }
        catch (Exception exc)
        {
            message = exc.Message;
            return false;
        }
        message = "Obrotro Optimizer manual process was triggered, please refer to the task result for details.";
        return true;
    }

    /// <summary>
    /// needle.Contains is a substring test on the whole string, so a group name matches anywhere in
    /// it, including inside a longer name. An empty needle matches only groups with an empty name.
    /// </summary>
    private IList<string> GetValueList(string infXmlFile, string needle)
    {
        IList<string> valuesList = new List<string>();
        XDocument xdoc = XDocument.Load(infXmlFile);
        var allNodes = from node in xdoc.Descendants("TemplateGroup")
                       where needle.Contains(node.Attribute("Name").Value)
                       select node;
        foreach (var node in allNodes)
        {
            valuesList.Add(node.Attribute("Name").Value);
        }
        return valuesList;
    }

    /// <summary>
    /// Reads selectedGroups from the JSON in Reserved01 and splits it on semicolons; returns null
    /// when the JSON or the field is missing or empty.
    /// </summary>
    private IList<string> GetValueList(VUEMObrotroOptimizerConfiguration windowsVersion)
    {
        dynamic json = JsonHelper.DeserializeObject(windowsVersion.Reserved01);
        string mappings = json != null ? json.selectedGroups : null;

        return !string.IsNullOrEmpty(mappings) ? mappings.Split(';').ToList() : null;
    }

    /// <summary>
    /// This method returns the enabled data provider, either a broker client or a cache data provider.
    /// </summary>
    /// <returns></returns>
    private IAgentBrokerHostDataProvider CreateClientDataConnection()
    {
        // The broker is used only when online with the cache override off; otherwise the local
        // cache is used, which throws when it is not ready.
        if (CanUseAgentBrokerService())
        {
            return TryOpenConnectionToBroker(true);
        }

        return TryOpenConnectionToDbCache();
    }

    private string GetObrotroOptimizerPSScriptString(IAgentBrokerHostDataProvider dataProvider, long windowsVersionId)
    {
        string returnScriptString = null;
        if (dataProvider != null)
        {
            try
            {
                // Only a broker client is queried; any other provider leaves the result null after
                // a warning.
                if (dataProvider is AgentBrokerClient)
                {
                    Logger.AddEvent(MiscUtils.GetCodePath(), "Start GetVuemObrotroOptimizerTemplateContentById from broker side database.");
                    returnScriptString = dataProvider.GetVuemObrotroOptimizerTemplateContentById(windowsVersionId);
                    if (string.IsNullOrEmpty(returnScriptString))
                    {
                        Logger.AddEvent(MiscUtils.GetCodePath(), "GetVuemObrotroOptimizerTemplateContentById from broker side database failed, GetVuemObrotroOptimizerTemplateContentById from cache isntead.");
                    }
                }
                else
                {
                    returnScriptString = null;
                    Logger.AddWarning(MiscUtils.GetCodePath(), "Rethrow, the dataProivder doesn't be initilized as BrokerClient object.");
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and null is returned, which the caller treats as no
                // content.
                Logger.AddException(MiscUtils.GetCodePath(), ex.Message);
            }
        }

        return returnScriptString;
    }

    /// <summary>
    /// This method will close the cached database connection.
    /// </summary>
    /// <returns></returns>
    public void CloseDataConnection(IAgentBrokerHostDataProvider client)
    {
        // Checks both concrete types so that either kind of provider gets closed; null or any
        // other type does nothing.
        AgentBrokerClient agentClient = client as AgentBrokerClient;

        if (agentClient != null)
        {
            agentClient.Close();
        }

        AgentCacheDataProvider cacheProvider = client as AgentCacheDataProvider;
        if (cacheProvider != null)
        {
            cacheProvider.Close();
        }
    }


    #endregion

    #region Private methods

    /// <summary>
    /// Returns null if the service probe fails or Open throws; the argument is passed straight to
    /// CheckBrokerSvcConnection.
    /// </summary>
    private AgentBrokerClient TryOpenConnectionToBroker(bool doNotTryOpenBroker)
    {
        if (!_ConfigurationDataSourcesHelper.CheckBrokerSvcConnection(_AgentServiceSettings.BrokerSvcName, _AgentServiceSettings.BrokerSvcPort, _AgentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode, doNotTryOpenBroker))
        {
            return null;
        }

        AgentBrokerClient brokerClient = new AgentBrokerClient(Logger)
        {
            ServiceName = _AgentServiceSettings.BrokerSvcName,
            ServicePort = _AgentServiceSettings.BrokerSvcPort
        };

        try
        {
            brokerClient.Open();
            Logger.AddEvent(MiscUtils.GetCodePath(), "Obrotro Optimizer to connect to (online) Broker Service successfully.");
            return brokerClient;
        }
        catch (Exception ex)
        {
            Logger.AddException(MiscUtils.GetCodePath(), "Obrotro Optimizer fails to connect to Broker Service and exception was raised, " + ex.Message);
            return null;
        }

    }

    /// <summary>
    /// This method point out current agent is able to access agent broker service or not.
    /// </summary>
    /// <returns></returns>
    private bool CanUseAgentBrokerService()
    {
        // The non-short-circuit & evaluates both reads; since both are plain setting reads, the
        // result is the same as with &&.
        return IsConnectivityStateUnknownOrOnline() & !IfUseCacheEvenIfOnline();
    }

    private bool IfUseCacheEvenIfOnline()
    {
        return _AgentServiceSettings.ServiceAdvancedOptions.UseCacheEvenIfOnline;
    }

    private bool IsConnectivityStateUnknownOrOnline()
    {
        // True only for ConnectivityState.Online; every other state sends
        // CreateClientDataConnection to the cache.
        return _AgentServiceSettings.RuntimeValues.ConnectivityState == ConnectivityState.Online;
    }
    /// <summary>
    /// This method will create a new instance of the AgentCacheDataProvider object and open its connection.
    /// </summary>
    /// <returns></returns>
    private AgentCacheDataProvider TryOpenConnectionToDbCache()
    {
        // These throws propagate to the caller; only a failed Open is turned into a null return.
        if (!AgentSqliteHelper.Instance.IsAgentCacheReady)
        {
            throw new InvalidOperationException("The AgentSqliteHelper.Instance is not ready for using at the moment.");
        }

        // A SiteId of 0 or less is rejected before the provider is created.
        if (_AgentServiceSettings.RuntimeValues.SiteId < 1)
        {
            throw new InvalidOperationException("The SiteId is less than 1, cannot open the broker cache.");
        }

        AgentCacheDataProvider cacheClient = AgentSqliteHelper.Instance.CreateCacheDataProvider(_AgentServiceSettings.RuntimeValues.SiteId);
        try
        {
            cacheClient.Open();
            Logger.AddEvent(MiscUtils.GetCodePath(), "Connect to Broker Cache successfully.");
            return cacheClient;
        }
        catch (Exception ex)
        {
            Logger.AddException(MiscUtils.GetCodePath(), "Connect to Broker Cache failed;" + ex.Message);
            return null;
        }
    }

    /// <summary>
    /// Adapter for Enumerable.All: the key is the expected hash and the value is the script file
    /// name.
    /// </summary>
    private bool CheckPsScriptHash(KeyValuePair<string, string> pair)
    {
        if (CheckObrotroOptimizerPSScriptFile(pair.Key, pair.Value) != null)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    #endregion
}
}
