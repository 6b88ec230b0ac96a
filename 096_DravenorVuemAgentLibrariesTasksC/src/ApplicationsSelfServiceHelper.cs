/*
 * Builds the list of applications a user may see in self-service, and answers questions about an
 * application's advanced options. GetUserApplications runs over the shared working set of items in
 * parallel. For each item, RetrieveUserSelfServiceAllowedApplications merges the repository's
 * assigned apps with apps built from enabled action-group properties. It then keeps only those
 * that pass the shortcut, filter-rule and hide-option checks. The survivors go into one list that
 * all threads share, guarded by a lock and handed back by reference, while FilterApplicationList
 * separately reduces duplicates of the same IdSite by filter-rule preference and sorts the result.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Concurrent.Partitioners;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Dravenor.Agents.Configuration;
using Dravenor.Utilities.Common;
using Dravenor.Utilities.Extensions;
using Dravenor.Utilities.Utils;
using Dravenor.Vuem.Agent.Filters.Controllers;
using Dravenor.Vuem.Agent.Libraries.Tasks.Executors;
using Dravenor.Vuem.Common.Libraries;

namespace Dravenor.Vuem.Agent.Libraries.Tasks.Controllers
{
    public class ApplicationsSelfServiceHelper
    {
        /// <summary>
        /// Accumulates results across all items and all calls and is never cleared here, so a
        /// second GetUserApplications call adds only entries that Contains does not already find;
        /// it is written only under _rNavLock.
        /// </summary>
        private readonly List<VUEMUserAssignedApplication> _mVuemUserApplicationsList;
        private readonly object _rNavLock = new object();

        /// <summary>
        /// Items to evaluate, each paired with the name used in log messages; the caller's
        /// dictionary is kept, not copied, so changes made elsewhere are seen on the next call.
        /// </summary>
        private readonly ConcurrentDictionary<VUEMItem, string> _mUserCtxtWorkingSet;

        private readonly ILogger _eLogger;
        private readonly IAgentSettings _eConfiguration;

        public ApplicationsSelfServiceHelper(ILogger logger, IAgentSettings agentSettings, ConcurrentDictionary<VUEMItem, string> workingSet)
        {
            _mVuemUserApplicationsList = new List<VUEMUserAssignedApplication>();
            _mUserCtxtWorkingSet = workingSet;
            _eLogger = logger;
            _eConfiguration = agentSettings;
        }

        /// <summary>
        /// Gets the applications allowed to be shown in user services
        /// </summary>
        /// <param name="usrApplications"></param>
        /// <returns></returns>
        public bool GetUserApplications(out IList<VUEMUserAssignedApplication> usrApplications)
        {
            var rVal = true;
            try
            {
                // MaxDegreeOfParallelism must be -1 or positive; a 0 from settings throws here,
                // and the catch then reports false.
                var pOptions = new ParallelOptions { MaxDegreeOfParallelism = _eConfiguration.ExtraFeatures.AgentMaxDegreeOfParallelism };
                // Each pair is handled by DoParallelEvaluateApplications; failures inside an item
                // are logged and swallowed there, so this catch only sees exceptions that escape
                // the loop itself.
                Parallel.ForEach(ChunkPartitioner.Create(_mUserCtxtWorkingSet, 1), pOptions, DoParallelEvaluateApplications);
            }
            catch (Exception ex)
            {
                _eLogger.AddException(MiscUtils.GetCodePath(), ex.Message);
                rVal = false;
            }
            // Returned even on failure, holding whatever was added before the error; it is the
            // field itself, so the caller sees any later additions too.
            usrApplications = _mVuemUserApplicationsList;
            return rVal;
        }

        private void DoParallelEvaluateApplications(KeyValuePair<VUEMItem, string> itemCtxPair)
        {
            // The bool result is dropped, so a per-item failure shows up only in the log.
            RetrieveUserSelfServiceAllowedApplications(itemCtxPair.Key, itemCtxPair.Value);
        }

        /// <summary>
        /// Evaluates one item in two phases: gather candidates, then check them. The checking phase
        /// is skipped when gathering throws, so a failed item contributes nothing. Returns false if
        /// gathering failed or if any single candidate's checks threw.
        /// </summary>
        public bool RetrieveUserSelfServiceAllowedApplications(VUEMItem item, string itemName)
        {
            var rVal = true;
            var vuemAppActionsList = new List<VUEMUserAssignedApplication>();
            var applicationsActionsGroupsPropertiesList = new List<VUEMAssignedActionGroupProperty>();
            var userApplCandidatesActionGrpList = new List<VUEMAssignedActionGroupProperty>();
            var enabledAssignedActionGroupRecords = new List<VUEMAssignedActionGroup>();

            if (_eConfiguration.AgentLogs.AgentDebugMode)
            {
                _eLogger.AddEvent(MiscUtils.GetCodePath(), string.Format(Resources.Localized.Agent_Misc_UserService_AppsList_Retrieve, itemName));
            }

            try
            {
                // Apps assigned directly to the item by name are the starting candidates.
                vuemAppActionsList = _eConfiguration.DataRepository.GetVuemUserAssignedAppsList(item.Name).ToList();
                if (_eConfiguration.AgentLogs.AgentDebugMode)
                {
                    _eLogger.AddEvent(MiscUtils.GetCodePath(), string.Format($"Item {item.IdSite} Name {item.Name} Vuem Candidate Apps count {vuemAppActionsList.Count}"));
                }

                // Only action-group properties with State 1 are considered.
                applicationsActionsGroupsPropertiesList = _eConfiguration.DataRepository.GetVuemUserAssignedActionGroupsPropertiesList(item.Name).Where(p => p.State == 1).ToList();
                if (_eConfiguration.AgentLogs.AgentDebugMode)
                {
                    _eLogger.AddEvent(MiscUtils.GetCodePath(), string.Format($"Item {item.IdSite} Name {item.Name} Vuem App Actions Properties found {applicationsActionsGroupsPropertiesList.Count}"));
                }

                // Keeps the first property for each IdSite; later duplicates are ignored, so their
                // Properties flags are never read.
                foreach (var pAppActionProp in applicationsActionsGroupsPropertiesList)
                {
                    if (!userApplCandidatesActionGrpList.Any(p => p.IdSite == pAppActionProp.IdSite))
                    {
                        userApplCandidatesActionGrpList.Add(pAppActionProp);
                    }
                }

                if (_eConfiguration.AgentLogs.AgentDebugMode)
                {
                    _eLogger.AddEvent(MiscUtils.GetCodePath(), string.Format($"Item {item.IdSite} Name {item.Name} Vuem App Actions Unique Properties found {userApplCandidatesActionGrpList.Count}"));
                }

                // The full application catalogue is loaded once per item and searched for each
                // candidate.
                var applicationsList = _eConfiguration.DataRepository.GetVuemAppsList().ToList();
                enabledAssignedActionGroupRecords = _eConfiguration.DataRepository.GetVuemUserAssignedActionGroupsList(item.Name).ToList();

                foreach (var pActAssProp in userApplCandidatesActionGrpList)
                {
                    var curActProp = pActAssProp;
                    // First throws when no enabled application has this IdSite, which aborts the
                    // whole gathering phase for the item and makes it return false.
                    var application = applicationsList.First(curApp => curApp.IdSite == curActProp.IdSite
                        && curApp.State == (int)VUEMActionState.Enabled);
                    // Properties is a decimal bit set, and each flag keeps the masked value rather
                    // than 0 or 1: for example, "37" (32+4+1) gives isAutoStart 32, isStartMenu 4,
                    // isDesktop 1 and 0 for the rest. A non-numeric string makes int.Parse throw.
                    // IdFilterRule and RevisionId come from the first assigned action group with
                    // the same IdSite.
                    var appUserSvcInfoAppEntry = new VUEMUserAssignedApplication
                    {
                        IdSite = application.IdSite,
                        IdApplication = application.IdApplication,
                        ActionType = application.ActionType,
                        AppType = application.AppType,
                        Description = application.Description,
                        Name = application.Name,
                        DisplayName = application.DisplayName,
                        State = 1,
                        StartMenuTarget = application.StartMenuTarget,
                        IconIndex = application.IconIndex,
                        IconLocation = application.IconLocation,
                        IconStream = application.IconStream,
                        WindowStyle = application.WindowStyle,
                        WorkingDirectory = application.WorkingDirectory,
                        TargetPath = application.TargetPath,
                        Parameters = application.Parameters,
                        Hotkey = application.Hotkey,
                        Reserved01 = application.Reserved01,
                        isAutoStart = int.Parse(curActProp.Properties) & 32,
                        isDesktop = int.Parse(curActProp.Properties) & 1,
                        isStartMenu = int.Parse(curActProp.Properties) & 4,
                        isPinToTaskBar = int.Parse(curActProp.Properties) & 8,
                        isPinToStartMenu = int.Parse(curActProp.Properties) & 16,
                        isQuickLaunch = int.Parse(curActProp.Properties) & 2,
                        IdFilterRule = enabledAssignedActionGroupRecords.FirstOrDefault(x => x.IdSite == curActProp.IdSite).IdFilterRule,
                        RevisionId = enabledAssignedActionGroupRecords.FirstOrDefault(x => x.IdSite == curActProp.IdSite).RevisionId
                    };

                    // Matching is by Name, so an app already returned by
                    // GetVuemUserAssignedAppsList wins over the one built here from the action
                    // group.
                    if (!vuemAppActionsList.Any(appLstEntry => appLstEntry.Name == appUserSvcInfoAppEntry.Name))
                    {
                        vuemAppActionsList.Add(appUserSvcInfoAppEntry);
                    }
                }

                if (_eConfiguration.AgentLogs.AgentDebugMode)
                {
                    _eLogger.AddEvent(MiscUtils.GetCodePath(), string.Format($"Item {item.IdSite} Name {item.Name} Vuem AppActions Info found {vuemAppActionsList.Count}"));
                }
            }
            catch (Exception ex)
            {
                _eLogger.AddException(MiscUtils.GetCodePath(), ex.Message);
                rVal = false;
            }

            if (!rVal)
            {
                _eLogger.AddException(MiscUtils.GetCodePath(), Resources.Localized.Agent_Misc_UserService_AppsList_Retrieve_Error + itemName);
            }
            else
            {
                // One filter controller is reused for all candidates of this item.
                var appFilterController = new VuemFilterController(_eLogger, _eConfiguration);
                foreach (var vuemAppAction in vuemAppActionsList)
                {
                    try
                    {
                        var appExecutor = new VuemApplicationExecutor(_eLogger, _eConfiguration, vuemAppAction, false);

                        // The shortcut check only runs when CheckAppShortcutExistence is on;
                        // otherwise every candidate goes straight on to the filter-rule check.
                        if (_eConfiguration.ExtraFeatures.CheckAppShortcutExistence && !appExecutor.DoAppShortcutTargetExists())
                        {
                            continue;
                        }

                        // Check the corresponding filter and process the values...
                        if (!appFilterController.GetFilterRuleState(vuemAppAction.IdFilterRule))
                        {
                            continue;
                        }

                        if (!ShowInSelfServices(vuemAppAction))
                        {
                            continue;
                        }

                        // Several items run this method at once, so the check-then-add must be
                        // atomic. Contains uses the type's equality, so an app reached through two
                        // items is stored once only if those instances compare equal.
                        lock (_rNavLock)
                        {
                            if (!_mVuemUserApplicationsList.Contains(vuemAppAction))
                            {
                                _mVuemUserApplicationsList.Add(vuemAppAction);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure on one candidate is recorded in the result but does not stop
                        // the remaining candidates.
                        _eLogger.AddException(MiscUtils.GetCodePath(), ex.Message);
                        rVal = false;
                    }
                }
            }
            return rVal;
        }

        /// <summary>
        /// Reserved01 holds an XML list of advanced options, optionally prefixed by a single "F"
        /// that is stripped before parsing. Returns false only when HIDE_IN_SELFSERVICE is present
        /// and its integer value maps to true; a missing option means the app is shown. A
        /// non-integer value makes int.Parse throw.
        /// </summary>
        public bool ShowInSelfServices(VUEMUserAssignedApplication action)
        {
            var actionAdvancedOptions = action.Reserved01;
            if (!string.IsNullOrEmpty(actionAdvancedOptions) && actionAdvancedOptions.StartsWith("F"))
            {
                actionAdvancedOptions = actionAdvancedOptions.Substring(1);
            }

            var actionAdvancedOptionsParameterEntries = XmlSerialization.DeserializeObject<List<VUEMActionAdvancedOption>>( actionAdvancedOptions );
            if (actionAdvancedOptionsParameterEntries.Any( p => p.Name.Equals("HIDE_IN_SELFSERVICE")))
            {
                if (MiscUtils.IntToBool( int.Parse( actionAdvancedOptionsParameterEntries.Find( p => p.Name.Equals("HIDE_IN_SELFSERVICE") ).Value ) ) )
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Uses the same parsing as ShowInSelfServices, but the option is opt-in: when
        /// ENABLE_SELF_HEALING is absent the result is false.
        /// </summary>
        public bool IsSelfHealingEnabled(VUEMUserAssignedApplication action)
        {
            var actionAdvancedOptions = action.Reserved01;
            if (!string.IsNullOrEmpty(actionAdvancedOptions) && actionAdvancedOptions.StartsWith("F"))
            {
                actionAdvancedOptions = actionAdvancedOptions.Substring(1);
            }

            var actionAdvancedOptionsParameterEntries = XmlSerialization.DeserializeObject<List<VUEMActionAdvancedOption>>(actionAdvancedOptions);
            if (actionAdvancedOptionsParameterEntries.Any(p => p.Name.Equals("ENABLE_SELF_HEALING")))
            {
                return MiscUtils.IntToBool(int.Parse(actionAdvancedOptionsParameterEntries.Find(p => p.Name.Equals("ENABLE_SELF_HEALING")).Value));
            }

            return false;
        }

        /// <summary>
        /// Reduces the list so each IdSite keeps only the entries of its most preferred filter
        /// rule, then sorts. The preference order is 1, 17, 0, 2, and if none of those rules occur,
        /// all entries for that IdSite are kept. For example, an IdSite present with rules 2 and 0
        /// keeps only the 0 entry, while one present with rules 5 and 9 keeps both.
        /// </summary>
        public IList<VUEMUserAssignedApplication> FilterApplicationList(IList<VUEMUserAssignedApplication> actionList)
        {
            // Create a hash with IdSite value for each item to only get unique instances
            // Check for Applications with same id on multiple filters
            var hashedIdsApps = new HashSet<long>();
            actionList.ToList().ForEach(delegate(VUEMUserAssignedApplication action)
            {
                hashedIdsApps.Add(action.IdSite);
            });

            var filteredActionList = new List<VUEMUserAssignedApplication>();
            hashedIdsApps.ToList().ForEach(delegate (long idSite)
            {
                var hashedIdsForApp = actionList.ToList().FindAll(
                    delegate (VUEMUserAssignedApplication action)
                {
                    return action.IdSite == idSite;
                });
                if (hashedIdsForApp.Count > 1)
                {
                    // Each pass only appends, so an unchanged count means that pass found no entry
                    // with its rule and the next rule is tried. Every matching entry is kept, so
                    // two entries with rule 1 both survive.
                    var countBefore = filteredActionList.Count;

                    // There is over one application with the same app idsite, loop to see if all have the same filter type.
                    // If the application is assigned to two different filters, just pick the least specific one.
                    // Check for Application being under Specific Users
                    hashedIdsForApp.ForEach(delegate (VUEMUserAssignedApplication action)
                    {
                        if (action.IdFilterRule == 1)
                        {
                            filteredActionList.Add(action);
                        }
                    });

                    if (filteredActionList.Count == countBefore)
                    {
                        // Check for Application being under Specific Computers filter
                        hashedIdsForApp.ForEach( delegate (VUEMUserAssignedApplication action)
                        {
                            if (action.IdFilterRule == 17)
                            {
                                filteredActionList.Add(action);
                            }
                        });
                    }

                    if (filteredActionList.Count == countBefore)
                    {
                        // Check if Application is under Site Wide filter
                        hashedIdsForApp.ForEach(delegate (VUEMUserAssignedApplication action)
                        {
                            if (action.IdFilterRule == 0)
                            {
                                filteredActionList.Add(action);
                            }
                        });
                    }

                    if (filteredActionList.Count == countBefore)
                    {
                        // Check if Application is under a group
                        hashedIdsForApp.ForEach(delegate (VUEMUserAssignedApplication action)
                        {
                            if (action.IdFilterRule == 2)
                            {
                                filteredActionList.Add(action);
                            }
                        });
                    }

                    if (filteredActionList.Count == countBefore)
                    {
                        // Default behaviour
                        filteredActionList.AddRange( hashedIdsForApp);
                    }
                }
                else
                {
                    // A lone entry is kept whatever its rule is.
                    filteredActionList.Add( hashedIdsForApp.First());
                }
            });
            // Sort the list by the filter rule
            ListExtensions.Sort(filteredActionList, delegate (VUEMUserAssignedApplication action1, VUEMUserAssignedApplication action2)
            {
                // Positive when action2 has the larger rule, so under the usual comparison
                // convention higher rule ids come first, for example 17, 2, 1, 0.
                return (int)(action2.IdFilterRule - action1.IdFilterRule);
            });
            return filteredActionList;
        }
    }
}
