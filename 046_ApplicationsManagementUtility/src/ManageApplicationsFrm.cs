/*
 * Loads the agent configuration and the current user's identity data that the
 * application-management form works with. The constructor builds one AgentUtilitiesHelper over the
 * base form's Logger and AgentSettings. InitVuemInformations drives that helper through a fixed
 * sequence: open the data connection, read configuration, check connectivity and domain, fetch
 * configured users, then build and sort the working set. Directory group lookup runs as a task
 * that is started partway through and collected later, so it overlaps with user and identity
 * retrieval.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Dravenor.Utilities.Utils;
using Dravenor.Vuem.Agent.Controllers;
using Dravenor.Vuem.SelfServices;

namespace Applications_Management_Utility
{
    public class ManageApplicationsFrm : BaseManageApplicationsFrm
    {
        /// <summary>
        /// Pending directory group lookup, set by StartUserGroupsRetrievalASync and read by
        /// WaitForUserGroupsRetrievalASync; the start call must come first or the wait throws on
        /// null.
        /// </summary>
        private Task<IList<string>> _getUserGroupsAsync;
        internal List<string> UserGroups;
        private readonly AgentUtilitiesHelper _agentUtilitiesHelper;

        public ManageApplicationsFrm()
        {
            _agentUtilitiesHelper = new AgentUtilitiesHelper(Logger, AgentSettings);
        }

        /// <summary>
        /// Each failing gate returns early and skips the remaining steps. Any exception, including
        /// a faulted group task surfaced by the wait, is logged by the catch below and
        /// initialisation stops.
        /// </summary>
        protected override void InitVuemInformations()
        {
            try
            {
                _agentUtilitiesHelper.CreateInitLogFile(AgentSettings.AgentValues.AppManagerInitLogFile);
                _agentUtilitiesHelper.CheckIfUserAdmin();
                if (!_agentUtilitiesHelper.OpenDataConnection())
                {
                    return;
                }

                _agentUtilitiesHelper.ReadAgentStartupConfiguration();
                if (!_agentUtilitiesHelper.ReadAgentConfiguration())
                {
                    return;
                }

                // Being offline is tolerated only when offline mode is enabled in settings;
                // otherwise initialisation stops here.
                if (AgentSettings.RuntimeValues.ConnectivityState == Dravenor.Common.Data.ConnectivityState.Offline
                    && !AgentSettings.OfflineMode.OfflineModeEnabled)
                {
                    Logger.AddException(MiscUtils.GetCodePath(),
                        "Offline Mode not allowed while Offline State Detected -> Exiting");
                    return;
                }

                _agentUtilitiesHelper.ProcessAgentInitOperations(AgentSettings.AgentValues.AppManagerLogFile);
                if (!_agentUtilitiesHelper.CheckDomainType())
                {
                    return;
                }

                // Started before configured users and associated identities are fetched, so the
                // group query runs alongside them.
                StartUserGroupsRetrievalASync();
                if (!_agentUtilitiesHelper.RetrieveConfiguredUsers())
                {
                    Logger.AddException(MiscUtils.GetCodePath(),
                        "VUEM Configured Items Retrieval Failed ... Exiting.");
                    return;
                }

                var associatedIdentities = GetAssociatedIdentities(out string mappedUser);
                // Example: groups [A, B], current user u, and mapped user m with identities [B, C]
                // give [A, B, u, C]. Only the associated identities are checked for duplicates.
                WaitForUserGroupsRetrievalASync();
                UserGroups.Add(Environment.UserName);
                if (!string.IsNullOrEmpty(mappedUser))
                {
                    Logger.AddEvent(MiscUtils.GetCodePath(),
                        $"Found mapped user identitiy. Associated identity count: {associatedIdentities.Count}; Mapped user: {mappedUser}");
                    AgentSettings.RuntimeValues.MappedUser = mappedUser;
                    foreach (var associatedIdentity in associatedIdentities)
                    {
                        if (!UserGroups.Contains(associatedIdentity))
                        {
                            UserGroups.Add(associatedIdentity);
                        }
                    }
                }

                // Hands the same list instance to the settings, so the working-set steps below see
                // the merged groups.
                AgentSettings.UserGroups = UserGroups;

                _agentUtilitiesHelper.CreateWorkingSet();
                _agentUtilitiesHelper.SortWorkingSetAccordingToConfiguredPriorities();
                // This is the last step, so a failure is only logged; there is nothing left to
                // skip.
                if (!_agentUtilitiesHelper.RetrieveFilterRulesandConditions())
                {
                    Logger.AddException(MiscUtils.GetCodePath(),
                        "VUEM Filter Rules / Conditions Retrieval Failed ... Exiting.");
                }
            }
            catch (Exception ex)
            {
                Logger.AddException(MiscUtils.GetCodePath(), ex.Message);
            }
        }

        protected override void CloseDataConnection()
        {
            _agentUtilitiesHelper.CloseDataConnection();
        }

        internal void WaitForUserGroupsRetrievalASync()
        {
            // Blocks the calling thread until the task completes; a faulted task throws here.
            UserGroups = _getUserGroupsAsync.Result.ToList();
        }

        internal void StartUserGroupsRetrievalASync()
        {
            Logger.AddEvent(MiscUtils.GetCodePath(), "Starting User Groups Extraction...");
            _getUserGroupsAsync = AgentSettings.DataRepository.RetrieveUserDirectoryServiceGroups();
        }

        /// <summary>
        /// On any exception this logs, returns an empty list and sets the mapped user to null,
        /// which makes the caller skip the mapping block.
        /// </summary>
        private List<string> GetAssociatedIdentities(out string mappedUser)
        {
            try
            {
                Logger.AddEvent(MiscUtils.GetCodePath(), "Getting associated identities for user...");

                var (associatedIdentities, userName) = AgentSettings.DataRepository.GetAssociatedIdentities();

                mappedUser = userName;

                return associatedIdentities.ToList();
            }
            catch (Exception e)
            {
                Logger.AddException(MiscUtils.GetCodePath(), $"Failed to get associated identities for user. Exception: {e.Message}");
            }

            mappedUser = null;
            return new List<string>(); 
        }
    }
}
