/*
 * Applies group policy objects for the computer and for each logged-on user, in a process-wide
 * singleton that must be created through Initialize before Instance is non-null. Each run checks
 * the environment and resolves the site, then collects the policy objects assigned to the relevant
 * SIDs. It narrows them by launching a filter utility that shares data with this class through
 * FilterCache and FilterResults. The remaining objects go as a JSON temp file to a group policy
 * utility. Each run's result is stored under "COMPUTER" or the user SID. That stored result
 * decides the force flag on the next run and whether computer processing is repeated before a user
 * run.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Principal;
using System.ServiceModel;
using System.Text;
using System.Threading;
using Dravenor.Agents.Configuration;
using Dravenor.Common.Data;
using Dravenor.Common.Data.Faults;
using Dravenor.Utilities.Common;
using Dravenor.Utilities.Microsoft.Windows.Helpers;
using Dravenor.Utilities.Microsoft.Windows.Win32APIs.ProcessMgmt;
using Dravenor.Utilities.Utils;
using Dravenor.Vuem.Agent.DirectoryServices.Controller;
using Dravenor.Vuem.Common.Libraries;
using Dravenor.Vuem.Common.Libraries.GroupPolicy;
using Obrotro.Wem.JsonUtilities;

namespace Dravenor.Common.Data.Agent.Proxy.GroupPolicy
{
    /// <summary>
    /// Holds two pieces of shared state. One is the per-key processing results, guarded by
    /// _processSync. The other is the pair of concurrent dictionaries that hand filter input and
    /// output across a child process, keyed by a GUID created per filter call.
    /// </summary>
    public class GroupPolicyStore
    {
        #region Internal Classes

        /// <summary>
        /// Shape of the JSON that the group policy utility writes to stdout; LogSiteStatistics
        /// reads only ProcessedPolicies from it.
        /// </summary>
        private class GroupPolicyUtilityResult
        {
            public List<ProcessedPolicy> ProcessedPolicies { get; set; }
        }

        /// <summary>
        /// One entry of the utility's "ProcessedPolicies" report; Errors is set only for a failed policy.
        /// </summary>
        private class ProcessedPolicy
        {
            public long IdObject { get; set; }
            public Guid GUID { get; set; }
            public long RevisionId { get; set; }
            public string Status { get; set; }
            public List<string> Errors { get; set; }
        }

        #endregion

        #region Private Fields

        /// <summary>
        /// Both utility paths are resolved next to the executing assembly;
        /// CheckVersionAndConnection stops processing when either file is absent.
        /// </summary>
        private readonly string _groupPolicyUtilityPath;
        private readonly string _filterProcessorUtilityPath;

        /// <summary>
        /// Guards _policyProcessingResults, which computer runs, user runs and the force-flag check
        /// can all reach from different callers.
        /// </summary>
        private readonly object _processSync = new object();
        private readonly ILogger _logger;
        private readonly IAgentServiceSettings _serviceSettings;
        private readonly HostDirectoryServicesController _directoryServicesController;
        /// <summary>
        /// Keyed by "COMPUTER" or by a user SID; a missing key counts as not successful everywhere
        /// it is read.
        /// </summary>
        private Dictionary<string, PolicyProcessingResult> _policyProcessingResults;

        #endregion

        #region Constructor

        private GroupPolicyStore(ILogger logger, IAgentServiceSettings serviceSettings)
        {
            _logger = logger;
            _serviceSettings = serviceSettings;
            _directoryServicesController = new HostDirectoryServicesController(_logger, _serviceSettings);
            _policyProcessingResults = new Dictionary<string, PolicyProcessingResult>();

            // CodeBase is a URI, so it is turned into a local path; this gives the folder of the
            // loaded assembly rather than the working directory.
            var currentFolder = Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath);
            _groupPolicyUtilityPath = Path.Combine(currentFolder, "054_ObrotroWemAgentUtilityGroupPolic.exe");
            _filterProcessorUtilityPath = Path.Combine(currentFolder, "057_ObrotroWemAgentUserSessionUtilit.exe");
        }

        #endregion

        #region Public Instance Singleton Handler

        // The static singleton instance of this Service type.
        private static volatile GroupPolicyStore _instance = null;
        // Used to ensure single instance lock thread safety
        private static readonly object _lock = new object();

        /// <summary>
        /// Stays null until Initialize has run once.
        /// </summary>
        public static GroupPolicyStore Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// Double-checked locking: the volatile field lets the outer check skip the lock once set,
        /// and the inner check stops two racing callers from both constructing. Later calls with
        /// different arguments are ignored.
        /// </summary>
        public static void Initialize(ILogger logger, IAgentServiceSettings serviceSettings)
        {
            if (_instance == null)
            {
                lock (_lock)
                {
                    if (_instance == null)
                    {
                        _instance = new GroupPolicyStore(logger, serviceSettings);
                    }
                }
            }
        }

        /// <summary>
        /// Crucial to lock the thread on logon to ensure computer GP are applied before user ones.
        /// </summary>
        public ManualResetEvent ComputerPolicyProcessedEvent { get; private set; } = new ManualResetEvent(false);

        private void SetComputerPolicyProcessedEvent(ManualResetEvent value)
        {
            ComputerPolicyProcessedEvent = value;
        }

        #endregion

        #region Public Control Methods

        /// <summary>
        /// Takes the first global setting whose IdSite is not zero. For example, IdSite values {0,
        /// 0, 7} give siteId 7 and true, and an empty or all-zero list gives false with siteId -1.
        /// Values {0, -3} pass the filter, and the -3 then throws.
        /// </summary>
        private bool GetSiteId(IAgentBrokerHostDataProvider dataClient, out long siteId)
        {
            siteId = -1;
            // The thrown exception reaches the public callers' general catch and is logged there
            // as unexpected.
            if (dataClient == null) throw new ArgumentException("dataClient cannot be null.");
            if (dataClient is AgentBrokerClient)
            {
                if (_serviceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
                {
                    _logger.AddEvent(MiscUtils.GetCodePath(), "After client.GetGroupPolicyGlobalSettings()");
                }
            }
            else
            {
                if (_serviceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
                {
                    _logger.AddEvent(MiscUtils.GetCodePath(), "After dataClient.GetGroupPolicyGlobalSettings()");
                }
            }
            // The data client is called once here; the Where filter is lazy and is re-run over the
            // returned collection by both Any and First below.
            IEnumerable<GroupPolicyGlobalSetting> settings = dataClient.GetGroupPolicyGlobalSettings().Where(x => x.IdSite != 0);
            
            if (!settings.Any())
            {
                if (_serviceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
                {
                    _logger.AddEvent(MiscUtils.GetCodePath(), "GetGroupPolicyGlobalSettings Returned nothing!");
                }
                return false;
            }

            GroupPolicyGlobalSetting res = settings.First();
            if (res.IdSite <= 0) throw new ArgumentException("Site ID is unexpectedly invalid.");

            siteId = res.IdSite;

            if (_serviceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
            {
                _logger.AddEvent(MiscUtils.GetCodePath(), $"Retrieved site id : {siteId}.");
            }
            return true;
        }

        /// <summary>
        /// Reads under the same lock the writers use; a missing key or a null stored result both
        /// give false.
        /// </summary>
        private bool IsGroupPolicyProcessingSuccessful(string key)
        {
            lock (_processSync)
            {
                if (!_policyProcessingResults.TryGetValue(key, out PolicyProcessingResult computerResult)) return false;
                return computerResult?.Success == true;
            }
        }

        /// <summary>
        /// Entry point for computer policies. Each exception is caught here: a site binding fault
        /// is logged as a warning with its details, anything else as an exception. The start and
        /// end events are logged even on early return.
        /// </summary>
        public void ProcessComputerGroupPolicies(IAgentBrokerHostDataProvider dataClient)
        {
            try
            {
                _logger.AddEvent(MiscUtils.GetCodePath(), $"- Computer Group Policies Starting @ {DateTime.Now:HH:mm:ss.fffffff}");

                if (!CheckVersionAndConnection()) return;

                long siteId;
                if (!GetSiteId(dataClient, out siteId)) return;

                ProcessComputerGroupPoliciesInternal(dataClient, siteId);
            }
            catch (FaultException<AgentSiteBindingFault> ex)
            {
                _logger.AddWarning(MiscUtils.GetCodePath(), ex.Detail.Details);
            }
            catch (Exception ex)
            {
                _logger.AddException(MiscUtils.GetCodePath(), $"Unexpected exception : {ex}");
            }
            finally
            {
                _logger.AddEvent(MiscUtils.GetCodePath(), $"- Computer Group Policies Ending @ {DateTime.Now:HH:mm:ss.fffffff}");
            }
        }

        /// <summary>
        /// Queries the data client once per SID and unions the matches. Example: SID A yields
        /// object 5 with item 2, and SID B yields object 5 with item 1 and object 8 with item 1.
        /// Grouping keeps the first object 5, the one from SID A. The list is then ordered by
        /// IdItem, so object 8 (item 1) comes before object 5 (item 2).
        /// </summary>
        private IList<AssignedGroupPolicyObject> GetAssignedGroupPolicyObjects(IAgentBrokerHostDataProvider dataClient, IList<string> localComputerGroups, long siteId, RegOperationScope scope)
        {
            List<AssignedGroupPolicyObject> result = new List<AssignedGroupPolicyObject>();
            // The objects assigned to each of the given SIDs are fetched one SID at a time.
            foreach (string sid in localComputerGroups)
            {
                IList<AssignedGroupPolicyObject> groupPolicyObjects = dataClient.GetGroupPolicyObjects(sid);
                // An object is kept only if at least one of its operations has the requested
                // scope and its assignment belongs to this site.
                var filteredGroupPolicyObjects = groupPolicyObjects.Where(obj => obj.Policy?.RegistryOperations != null && obj.Policy.RegistryOperations.Any(op => op.Scope == scope) && obj.Assignment?.IdSite == siteId);
                if (filteredGroupPolicyObjects.Any())
                {
                    result.AddRange(filteredGroupPolicyObjects);
                }
            }
            // Only the first assignment per policy object is kept, so one object assigned through
            // several items is applied once. The result is ordered by assigned item, then
            // modified time, and the utility receives the objects in that order.
            return result.GroupBy(g => g.Policy.IdObject).Select(x => x.First()).OrderBy(o => o.Assignment.IdItem).ThenBy(o => o.Policy.ModifiedTime).ToList();
        }

        /// <summary>
        /// Returns the subset of policies whose assignment the filter utility reports as Success.
        /// On every failure path (no process, no output, unparsable output, exception) it returns
        /// the unfiltered copy instead. The cache entries created here are removed before
        /// returning.
        /// </summary>
        private IList<AssignedGroupPolicyObject> PreparePoliciesGettingFiltered(IAgentBrokerHostDataProvider dataClient, long siteId, IList<AssignedGroupPolicyObject> policies, IList<string> associatedGroups, uint sessionId)
        {
            string cacheKey = null;
            // The result starts as a full copy so that each early return hands back every policy
            // unchanged; an empty input returns at once without contacting the data client.
            List<AssignedGroupPolicyObject> result = policies.ToList();
            try
            {
                // Keep only relevant policies
                if (!policies.Any()) return result;

                // Get concerned conditions
                List<VUEMFilterCondition> conditions = (from c in dataClient.GetVuemFiltersConditionsEx() where c.IdSite == siteId select c).ToList();
                // Both conditions and rules are narrowed to this site before being cached.
                List<VUEMFilterRule> rules = (from r in dataClient.GetVuemFiltersRulesEx() where r.IdSite == siteId select r).ToList();
                
                if (_serviceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
                {
                    _logger.AddEvent(MiscUtils.GetCodePath(), $"Conditions : {conditions.Count} - Rules : {rules.Count}.");
                }

                // Put them in cache
                cacheKey = Guid.NewGuid().ToString();
                // A fresh GUID per call keeps concurrent computer and user runs from overwriting
                // each other's entries. The key is the only thing passed to the child process on
                // its command line.
                FilterCache[cacheKey] = new FilterCacheData { AssignedGroupPolicyObjects = policies, FilterConditions = conditions, FilterRules = rules, AssociatedGroups = associatedGroups };
                
                // Start process
                if (!CreateConsoleProcessFilter(sessionId, cacheKey))
                {
                    // The unfiltered list is returned when the filter process could not be
                    // started.
                    _logger.AddWarning(MiscUtils.GetCodePath(), "5. Process creation failed.");
                    return result;
                }
                if (_serviceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
                {
                    _logger.AddEvent(MiscUtils.GetCodePath(), "Process created!");
                }
                // Get result
                string output;
                // The result is read only after the launch call returns. TryRemove takes it out of
                // the dictionary, and an empty string is treated the same as a missing entry.
                if (!FilterResults.TryRemove(cacheKey, out output) || string.IsNullOrEmpty(output))
                {
                    _logger.AddWarning(MiscUtils.GetCodePath(), "Cannot get processing result");
                    return result;
                }
                if (_serviceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
                {
                    _logger.AddEvent(MiscUtils.GetCodePath(), $"Filter result : {Environment.NewLine}{output}");
                }

                // Parse result
                List<FilterResult> filterResults = null;
                try
                {
                    // Parse errors are swallowed so that the null check below handles them.
                    filterResults = JsonHelper.Deserialize<List<FilterResult>>(output);
                }
                catch { }

                if (filterResults == null)
                {
                    _logger.AddWarning(MiscUtils.GetCodePath(), "Cannot process result");
                    return result;
                }

                // Keep only allowed objects
                List<long> allowedGroupPolicyObject = filterResults.Where(x => x.Result == EntityTaskResult.Success).Select(x => x.IdAssignment).ToList();
                // Matching is by IdAssignment, not IdObject, and input order is kept. Example:
                // results [{11, Success}, {12, Failure}] keep only the policy whose assignment id
                // is 11.
                result = policies.Where(p => allowedGroupPolicyObject.Contains(p.Assignment.IdAssignment)).ToList();
            }
            catch (Exception ex)
            {
                _logger.AddException(MiscUtils.GetCodePath(), $"Cannot filter results : {ex}");
            }
            finally
            {
                // Runs on every path, exceptions included, so neither dictionary keeps an entry
                // per run. On the success path the result entry is already gone and the second
                // removal finds nothing.
                if (cacheKey != null)
                {
                    FilterCacheData ignored;
                    FilterCache.TryRemove(cacheKey, out ignored);
                    string ignored2;
                    FilterResults.TryRemove(cacheKey, out ignored2);
                }
            }
            return result;
        }


        /// <summary>
        /// Session 0 starts the filter utility directly from this process and waits for it; any
        /// other session goes through the native launch into that session. The direct case returns
        /// true once the child exits, whatever its exit code.
        /// </summary>
        private bool CreateConsoleProcessFilter(uint activeSessionId, string cacheKey)
        {
            try
            {
                if (_serviceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
                {
                    _logger.AddEvent(MiscUtils.GetCodePath(), $"activeSessionId = {activeSessionId}");
                }

                // The debug flag is appended only when the agent's debug mode is on.
                string commandLine = "filter --group-policy " + cacheKey;

                if (_serviceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
                {
                    commandLine += " --debug";
                }

                // Computer processing always passes 0, so it takes this branch; user processing
                // passes the user's session id.
                if (activeSessionId == 0)
                {
                    Process consoleProcess = new Process
                    {
                        StartInfo = new ProcessStartInfo
                        {
                            FileName = _filterProcessorUtilityPath,
                            Arguments = commandLine,
                            CreateNoWindow = true,
                            UseShellExecute = false
                        }
                    };
                    consoleProcess.Start();

                    consoleProcess.WaitForExit();
                    return true;
                }

                // For a user session, the full quoted path becomes the first token of the command
                // line passed to the native launch. The verb and cache key follow as in the direct
                // case.
                string commandLineSession = @"""" + _filterProcessorUtilityPath + @""" " + commandLine;

                ProcessInformation pi = default(ProcessInformation);
                bool result = ProcessUtilities.CreateProcessAsUserInRemoteSession(activeSessionId, commandLineSession, PriorityClass.High, ref pi, true, true, -1);

                // Both handles from the process information are closed whether or not the launch
                // succeeded.
                ProcessUtilities.CloseHandle(pi.hThread);
                ProcessUtilities.CloseHandle(pi.hProcess);

                return result;
            }
            catch (Exception ex)
            {
                _logger.AddException(MiscUtils.GetCodePath(), $"Cannot start console process : {ex}");
            }
            return false;
        }

        /// <summary>
        /// Runs the computer pass: groups, then the policy lookup, then the filter, then the
        /// utility, then the stored result and statistics. An exception is logged and leaves any
        /// earlier "COMPUTER" result in place, because the store happens only after the utility
        /// returns.
        /// </summary>
        private void ProcessComputerGroupPoliciesInternal(IAgentBrokerHostDataProvider dataClient, long siteId)
        {
            try
            {
                // The 15000 value is passed as the lookup timeout; the computer's own SID is
                // returned separately through the out parameter.
                IList<string> localComputerGroups = _directoryServicesController.RetrieveLocalComputerDirectoryServiceGroups(out string logLocalComputerDirectoryServicesSid, 15000);

                if (!localComputerGroups.Any())
                {
                    _logger.AddWarning(MiscUtils.GetCodePath(), "No local computer groups retrieved. Relying only on host name to apply GP");
                    return;
                }

                // The copy is taken before the computer account SID is added. The filter therefore
                // sees only group SIDs, while the policy lookup also covers the computer's own
                // SID.
                List<string> copyLocalComputerGroups = localComputerGroups.ToList();

                if (logLocalComputerDirectoryServicesSid != null) localComputerGroups.Add(logLocalComputerDirectoryServicesSid);

                IList<AssignedGroupPolicyObject> allPolicies = GetAssignedGroupPolicyObjects(dataClient, localComputerGroups, siteId, RegOperationScope.ForComputer);
                IList<AssignedGroupPolicyObject> allowedPolicies = PreparePoliciesGettingFiltered(dataClient, siteId, allPolicies, copyLocalComputerGroups, 0);

                if (_serviceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
                {
                    _logger.AddEvent(MiscUtils.GetCodePath(), $"Assigned GPO we will process at computer level : {allowedPolicies.Count}");
                }

                string output;
                // The computer mode flag is used here, so no user SID is needed.
                Process jsonProcess = ExecuteGroupPolicyUtility(allowedPolicies, out output, true, null);

                if (jsonProcess.ExitCode == 0) _logger.AddEvent(MiscUtils.GetCodePath(), "GroupPolicyUtility process finished with no error.");
                else _logger.AddWarning(MiscUtils.GetCodePath(), $"GroupPolicyUtility process finished with an error : {jsonProcess.ExitCode}");

                // A negative exit code later makes LogSiteStatistics report every sent policy
                // instead of parsing stdout.
                PolicyProcessingResult result = new PolicyProcessingResult { ReturnCode = jsonProcess.ExitCode, Stdout = output };
                lock (_processSync)
                {
                    _policyProcessingResults["COMPUTER"] = result;
                }

                LogSiteStatistics(siteId, allowedPolicies, result, RegOperationScope.ForComputer, null);
            }
            catch (Exception ex)
            {
                _logger.AddException(MiscUtils.GetCodePath(), $"Cannot process computer GP : {ex}");
            }
        }

        /// <summary>
        /// Only cloud agents queue a report. With a negative return code, every policy sent is
        /// listed without a Result. Otherwise stdout is parsed and only entries without Errors are
        /// kept: from three processed policies with one failed, two are reported. An empty list
        /// enqueues nothing.
        /// </summary>
        private void LogSiteStatistics(long siteId, IList<AssignedGroupPolicyObject> policies, PolicyProcessingResult result, RegOperationScope scope, string identity)
        {
            try
            {
                if (!VuemValues.IsCloudAgent) return;

                GroupPolicyReport report = new GroupPolicyReport { Timestamp = DateTime.UtcNow, SiteId = siteId, Scope = scope, Identity = identity };
                if (result.ReturnCode < 0)
                {
                    report.Policies = policies.Select(o => new GroupPolicyResult { IdObject = o.Policy.IdObject, GUID = o.Policy.GUID, RevisionId = o.Policy.RevisionId }).ToList();
                }
                else
                {
                    GroupPolicyUtilityResult groupPolicyResult = JsonHelper.Deserialize<GroupPolicyUtilityResult>(result.Stdout);
                    // A missing or unparsable report throws, and the catch below only logs it, so
                    // no statistics are queued for that run.
                    if (groupPolicyResult?.ProcessedPolicies == null) throw new ArgumentException("Bad result");
                    report.Policies = groupPolicyResult.ProcessedPolicies.Where(o => o.Errors == null).Select(o => new GroupPolicyResult { IdObject = o.IdObject, GUID = o.GUID, RevisionId = o.RevisionId, Result = o.Status }).ToList();
                }

                if (!report.Policies.Any()) return;
                _serviceSettings.SessionsMonitoringValues.StatisticsQueue.Enqueue(new StrongBox<object>(report));
            }
            catch(Exception ex)
            {
                _logger.AddException(MiscUtils.GetCodePath(), $"Cannot log stats : {ex}");
            }
        }
        /// <summary>
        /// Any failure is logged and yields an empty list with a null SID; the caller treats the
        /// null SID as a reason to stop.
        /// </summary>
        private List<string> GetAssociatedIdentitiesOfLocalAccount(IAgentBrokerHostDataProvider dataClient, WindowsIdentity userIdentity, out string sid)
        {
            try
            {
                // The data client is passed as AgentBrokerClient, so any other implementation
                // arrives as null.
                return AgentLocalMappedAccountHelper.Instance.GetAssociatedIdentitiesOfLocalAccount(userIdentity.User.Value, out sid, dataClient as AgentBrokerClient).ToList();
            }
            catch (Exception ex)
            {
                _logger.AddException(MiscUtils.GetCodePath(), "GetAssociatedIdentitiesOfLocalAccount for " + userIdentity.Name + " : " + ex.Message);
            }

            sid = null;
            return new List<string>();
        }

        /// <summary>
        /// Entry point for one user. It runs the same checks and site lookup as the computer path,
        /// then waits for the computer event. If the stored computer result is not successful it
        /// runs the computer pass again, and only then processes the user.
        /// </summary>
        public void ProcessUserGroupPolicies(IAgentBrokerHostDataProvider dataClient, WindowsIdentity userIdentity, uint sessionId)
        {
            try
            {
                _logger.AddEvent(MiscUtils.GetCodePath(), $"- User Group Policies Starting for {userIdentity.Name} @ {DateTime.Now:HH:mm:ss.fffffff}");

                if (!CheckVersionAndConnection()) return;

                long siteId;
                if (!GetSiteId(dataClient, out siteId)) return;

                // The wait is bounded at 30000 ms; on timeout the user's policies are skipped for
                // this call.
                if (!ComputerPolicyProcessedEvent.WaitOne(30000))
                {
                    _logger.AddWarning(MiscUtils.GetCodePath(), "Computer group policies processing took too long");
                    return;
                }

                if (!IsGroupPolicyProcessingSuccessful("COMPUTER"))
                {
                    _logger.AddWarning(MiscUtils.GetCodePath(), "Computer group policies were not successful. Rerunning computer processing...");
                    // The repeated computer pass runs synchronously on this thread and its outcome
                    // is not checked again before user processing continues.
                    ProcessComputerGroupPoliciesInternal(dataClient, siteId);
                }

                ProcessUserGroupPoliciesInternal(dataClient, siteId, userIdentity, sessionId);
            }
            catch (FaultException<AgentSiteBindingFault> ex)
            {
                _logger.AddWarning(MiscUtils.GetCodePath(), ex.Detail.Details);
            }
            catch (Exception ex)
            {
                _logger.AddException(MiscUtils.GetCodePath(), $"Unexpected exception : {ex}");
            }
            finally
            {
                _logger.AddEvent(MiscUtils.GetCodePath(), $"- User Group Policies Ending for {userIdentity.Name} @ {DateTime.Now:HH:mm:ss.fffffff}");
            }
        }

        #endregion

        #region Processing helpers

        /// <summary>
        /// The policies are written as JSON to a temp file, the utility is run in computer or user
        /// mode with that file, and its stdout is captured. There is no catch, so failures reach
        /// the caller's handler, and the temp file is deleted in every case. Example command line:
        /// -i "&lt;temp&gt;" -u &lt;sid&gt; -f.
        /// </summary>
        private Process ExecuteGroupPolicyUtility(IList<AssignedGroupPolicyObject> allowedPolicies, out string output, bool processComputer, string sidUser)
        {
            string jsonTempPath = null;
            try
            {
                jsonTempPath = Path.GetTempFileName();
                string res = JsonHelper.Serialize(allowedPolicies, true);
                if (_serviceSettings.ServiceAdvancedOptions.AgentServiceDebugMode) _logger.AddEvent(MiscUtils.GetCodePath(), $"Generated JSON : {res}");
                File.WriteAllText(jsonTempPath, res, Encoding.UTF8);

                List<string> arguments = new List<string>
                {
                        "-i",
                        $@"""{jsonTempPath}""",
                };

                if (processComputer)
                {
                    arguments.Add("-m");
                }
                else
                {
                    arguments.Add("-u");
                    arguments.Add(sidUser);
                }

                // "-f" (force) is added whenever there is no earlier successful result for this key
                // ("COMPUTER" or the user SID), including the first run after the service starts.
                if (!IsGroupPolicyProcessingSuccessful(processComputer ? "COMPUTER" : sidUser))
                {
                    arguments.Add("-f");
                }

                // The user SID is joined unquoted; SIDs contain no spaces.
                string commandLine = string.Join(" ", arguments);

                if (_serviceSettings.ServiceAdvancedOptions.AgentServiceDebugMode) _logger.AddEvent(MiscUtils.GetCodePath(), $"Executing console process : {commandLine}");

                var consoleProcess = new Process
                {
                    StartInfo = new ProcessStartInfo
                    {
                        FileName = _groupPolicyUtilityPath,
                        Arguments = commandLine,
                        CreateNoWindow = true,
                        UseShellExecute = false,
                        RedirectStandardOutput = true
                    }
                };
                consoleProcess.Start();
                // Stdout is read to the end before WaitForExit; a full redirected pipe would
                // otherwise block the child while this thread waits for it.
                output = consoleProcess.StandardOutput.ReadToEnd();

                consoleProcess.WaitForExit();
                if (_serviceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
                {
                    _logger.AddEvent(MiscUtils.GetCodePath(), $"Console process finished with exit code : {consoleProcess.ExitCode}");
                    _logger.AddEvent(MiscUtils.GetCodePath(), $"Console output : {output}");
                }
                return consoleProcess;
            }
            finally
            {
                // Deletion errors are ignored so that they cannot replace the process result or an
                // earlier exception.
                if (jsonTempPath != null)
                {
                    try
                    {
                        File.Delete(jsonTempPath);
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Builds the user's SID set, gets the user-scope policies, filters them in the user's
        /// session, runs the utility in user mode and stores the result under the user's SID. For a
        /// local account, processing happens only when a mapped account SID is found.
        /// </summary>
        private void ProcessUserGroupPoliciesInternal(IAgentBrokerHostDataProvider dataClient, long siteId, WindowsIdentity userIdentity, uint sessionId)
        {
            try
            {
                string logAccountSid = null;
                List<string> sids = new List<string>();
                // For a local user, the associated identities and mapped account SID come from the
                // local-account mapping; a null or empty account SID ends processing without
                // applying anything.
                if (UserSidHelper.IsLocalUser(userIdentity))
                {
                    sids = GetAssociatedIdentitiesOfLocalAccount(dataClient, userIdentity, out logAccountSid);

                    if (string.IsNullOrEmpty(logAccountSid))
                    {
                        if (_serviceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
                        {
                            _logger.AddEvent(MiscUtils.GetCodePath(), "No AAD sid found for " + userIdentity.Name + ". Leaving.");
                        }
                        return;
                    }
                }

                // The 15000 value is passed as the lookup timeout, together with the flag shown.
                IList<string> groups = _directoryServicesController.RetrieveUserDirectoryServiceGroups(userIdentity, true, 15000);

                foreach (var detectedSid in sids)
                {
                    // The check skips identities already present, so the group list holds no
                    // duplicates from this merge.
                    if (!groups.Contains(detectedSid)) groups.Add(detectedSid);
                }

                if (!groups.Any())
                {
                    _logger.AddWarning(MiscUtils.GetCodePath(), "No user Directory Services groups retrieved. Relying on username property to apply~GP");
                    return;
                }

                // The copy is taken before the user's own SID and the mapped account SID are
                // added. The filter sees groups and associated identities, while the lookup also
                // covers both SIDs.
                List<string> currentUserGroups = groups.ToList();

                string logUserPolicySid = userIdentity.User.Value;
                groups.Add(logUserPolicySid);

                if (!string.IsNullOrEmpty(logAccountSid)) groups.Add(logAccountSid);

                IList<AssignedGroupPolicyObject> allPolicies = GetAssignedGroupPolicyObjects(dataClient, groups, siteId, RegOperationScope.ForUser);
                IList<AssignedGroupPolicyObject> allowedPolicies = PreparePoliciesGettingFiltered(dataClient, siteId, allPolicies, currentUserGroups, sessionId);

                if (_serviceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
                {
                    _logger.AddEvent(MiscUtils.GetCodePath(), $"Assigned GPO we will process at Usage level : {allowedPolicies.Count} for {userIdentity.Name}");
                }

                string output;
                // The user SID both selects user mode and serves as the key for the force-flag
                // check inside.
                Process jsonProcess = ExecuteGroupPolicyUtility(allowedPolicies, out output, false, logUserPolicySid);

                if (jsonProcess.ExitCode == 0) _logger.AddEvent(MiscUtils.GetCodePath(), "GroupPolicyUtility process for explorer.exe finished with no error.");
                else _logger.AddWarning(MiscUtils.GetCodePath(), $"GroupPolicyUtility process for explorer.exe finished with an error : {jsonProcess.ExitCode}");

                PolicyProcessingResult result = new PolicyProcessingResult { ReturnCode = jsonProcess.ExitCode, Stdout = output };
                lock (_processSync)
                {
                    // Keyed by user SID, so a later run for the same user replaces the earlier
                    // result and decides "-f" next time.
                    _policyProcessingResults[logUserPolicySid] = result;
                }

                LogSiteStatistics(siteId, allowedPolicies, result, RegOperationScope.ForUser, userIdentity.Name);
            }
            catch (Exception ex)
            {
                _logger.AddException(MiscUtils.GetCodePath(), $"Cannot process User GP : {ex}");
            }
        }

        #endregion

        /// <summary>
        /// Runs four checks in order and returns true only if all pass. Domain reachability is
        /// tested only when the join status equals NetSetupDomainName. The other checks are that
        /// both utility files exist and that the agent proxy started event arrives. Any exception
        /// is logged and yields false.
        /// </summary>
        private bool CheckVersionAndConnection()
        {
            try
            {
                if (_serviceSettings.RuntimeValues.ComputerDomainJoinStatus != NetJoinStatus.NetSetupDomainName)
                {
                    if (_serviceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
                    {
                        _logger.AddEvent(MiscUtils.GetCodePath(), "Domain joined.");
                    }
                }
                else if (!_directoryServicesController.IsCurrentDomainReachable(15000))
                {
                    if (_serviceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
                    {
                        _logger.AddWarning(MiscUtils.GetCodePath(), "Not connected (neither local nor remote AD). Leaving.");
                    }
                    return false;
                }

                if (!File.Exists(_groupPolicyUtilityPath))
                {
                    if (_serviceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
                    {
                        _logger.AddWarning(MiscUtils.GetCodePath(), $"File doesn't exist : {_groupPolicyUtilityPath}");
                    }
                    return false;
                }

                if (!File.Exists(_filterProcessorUtilityPath))
                {
                    if (_serviceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
                    {
                        _logger.AddWarning(MiscUtils.GetCodePath(), $"File doesn't exist : {_filterProcessorUtilityPath}");
                    }
                    return false;
                }

                // Waits up to 15000 ms for the proxy started event; a timeout stops the run.
                if (!_serviceSettings.AgentProxyStartedEvent.WaitOne(15000))
                {
                    if (_serviceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
                    {
                        _logger.AddWarning(MiscUtils.GetCodePath(), @"Can't wait for the event ""AGENT_SERVICE_STARTED""");
                    }
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                _logger.AddException(MiscUtils.GetCodePath(), $"Cannot check connection : {ex}");
            }
            return false;
        }

        /// <summary>
        /// One entry of the filter utility's JSON output; only entries whose Result is Success keep
        /// their assignment.
        /// </summary>
        private class FilterResult
        {
            public long IdAssignment { get; set; }

            public EntityTaskResult Result { get; set; }
        }

        #region Filters

        /// <summary>
        /// Everything the filter utility receives for one call, stored in FilterCache under that
        /// call's GUID key.
        /// </summary>
        public class FilterCacheData
        {
            public IList<AssignedGroupPolicyObject> AssignedGroupPolicyObjects { get; set; }
            public IList<VUEMFilterCondition> FilterConditions { get; set; }
            public IList<VUEMFilterRule> FilterRules { get; set; }
            public IList<string> AssociatedGroups { get; set; }
        }

        /// <summary>
        /// Both dictionaries are keyed by the per-call GUID. FilterCache carries filter input and
        /// FilterResults carries the output string that PreparePoliciesGettingFiltered reads back
        /// and then removes.
        /// </summary>
        public ConcurrentDictionary<string, FilterCacheData> FilterCache { get; private set; } = new ConcurrentDictionary<string, FilterCacheData>();
        public ConcurrentDictionary<string, string> FilterResults { get; private set; } = new ConcurrentDictionary<string, string>();

        private void SetFilterCache(ConcurrentDictionary<string, FilterCacheData> value)
        {
            FilterCache = value;
        }

        private void SetFilterResults(ConcurrentDictionary<string, string> value)
        {
            FilterResults = value;
        }

        #endregion
    }
}
