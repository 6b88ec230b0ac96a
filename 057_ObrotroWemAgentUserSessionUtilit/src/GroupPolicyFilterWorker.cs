/*
 * Decides, for the current user, which group policy assignments pass their filter rules and
 * reports the outcome to the agent host service. Invoke opens a proxy connection tagged with the
 * group policy cache key and hands it to the agent settings as their data repository. It then
 * reads agent and kiosk configuration, loads the associated groups and the filter rules and
 * conditions, and checks each assigned object's rule through the filter controller. The results go
 * back over the same connection as JSON, and the connection stays open until Dispose closes it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using Obrotro.Wem.JsonUtilities;
using Dravenor.Agents.Configuration;
using Dravenor.Common.Data.Agent;
using Dravenor.Utilities.Common;
using Dravenor.Utilities.Utils;
using Dravenor.Vuem.Agent.Filters.Controllers;
using Dravenor.Vuem.Common.Libraries;
using Dravenor.Vuem.Common.Libraries.GroupPolicy;

namespace Obrotro.Wem.Agent.UserSessionUtility
{
    internal class GroupPolicyFilterWorker : IDisposable
    {
        private readonly ILogger _logger;
        private readonly IAgentSettings _agentSettings;
        private readonly FilterOptions _filterOptions;
        private readonly VuemFilterController _filterController;
        /// <summary>
        /// Taken once in the constructor and disposed in Dispose; its IsSystem value is stored in
        /// the runtime values at the start of Invoke.
        /// </summary>
        private readonly WindowsIdentity _userIdentity;
        private readonly VuemAgentConfigurationHelper _vuemAgentConfigurationHelper;
        private bool disposedValue;
        /// <summary>
        /// Null until OpenDataConnection runs and again after CloseDataConnection, so repeated
        /// calls to either method do nothing.
        /// </summary>
        private AgentProxyClient _agentProxyClient;

        public GroupPolicyFilterWorker(ILogger logger, IAgentSettings agentSettings, FilterOptions filterOptions)
        {
            _logger = logger;
            _agentSettings = agentSettings;
            _filterOptions = filterOptions;
            _filterController = new VuemFilterController(_logger, _agentSettings);
            _userIdentity = WindowsIdentity.GetCurrent();
            _vuemAgentConfigurationHelper = new VuemAgentConfigurationHelper(_logger, _agentSettings);
        }

        /// <summary>
        /// Only the first call does work; it closes the host connection before disposing the user
        /// identity.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    CloseDataConnection();
                    _userIdentity.Dispose();
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        private void OpenDataConnection()
        {
            if (_agentProxyClient != null)
            {
                return;
            }

            _logger.AddEvent(MiscUtils.GetCodePath(), "Open agent host service connection for group policy processing...");

            _agentProxyClient = new AgentProxyClient(_logger);
            // These headers identify the caller and pass the cache key to the host service;
            // MainWorker has already rejected a blank GroupPolicyCacheKey before this worker is
            // created.
            _agentProxyClient.CustomHeaders["Client"] = "UserSessionUtility";
            _agentProxyClient.CustomHeaders["SessionHint"] = "GroupPolicyFiltering";
            _agentProxyClient.CustomHeaders["GroupPolicyCacheKey"] = _filterOptions.GroupPolicyCacheKey;
            _agentProxyClient.Open();
        }

        private void CloseDataConnection()
        {
            if (_agentProxyClient == null)
            {
                return;
            }

            _logger.AddEvent(MiscUtils.GetCodePath(), "Closing agent host service connection...");

            // A failure to close is only logged as a warning, so disposal carries on to the
            // identity and the field is still cleared.
            try
            {
                _agentProxyClient.Close();
            }
            catch (Exception ex)
            {
                _logger.AddWarning(MiscUtils.GetCodePath(), $"Cannot close agent host service connection. Exception: {ex}");
            }

            _agentProxyClient = null;
        }

        public int Invoke()
        {
            try
            {
                _logger.AddEvent(MiscUtils.GetCodePath(), $"Filtering group policies for session {GlobalValues.SessionId}...");
                _logger.AddEvent(MiscUtils.GetCodePath(), $"User identity: {_userIdentity.Name}");
                _agentSettings.RuntimeValues.IsSystemAccount = _userIdentity.IsSystem;

                // The connection must exist before InitializeConfiguration passes it to the data
                // repository, and the configuration and groups are placed in the agent settings
                // ahead of rule evaluation.
                OpenDataConnection();
                InitializeConfiguration();

                if (!ReadAgentConfiguration())
                {
                    return (int)Error.TASK_FAILED;
                }

                GetAssociatedGroups();

                // If either retrieval fails, the task stops with TASK_FAILED; the conditions are
                // not retrieved when the rules fail.
                if (!_vuemAgentConfigurationHelper.RetrieveVuemFiltersRules() || !_vuemAgentConfigurationHelper.RetrieveVuemFiltersConditions())
                {
                    return (int)Error.TASK_FAILED;
                }

                var assignedGroupPolicyObjects = _agentProxyClient.GetAssignedGroupPolicyObjects();
                _logger.AddEvent(MiscUtils.GetCodePath(), $"Found {assignedGroupPolicyObjects.Count} assigned group policy objects.");

                var result = new List<object>();
                foreach (var assignedGroupPolicyObject in assignedGroupPolicyObjects)
                {
                    // Defaults to assigned: if evaluating the rule throws, the error is logged and
                    // the assignment is still reported as Success.
                    var isAssigned = true;

                    try
                    {
                        _logger.AddEvent(MiscUtils.GetCodePath(), $"Filtering group policy assignment {assignedGroupPolicyObject.Assignment.IdAssignment}...");
                        _logger.AddEvent(MiscUtils.GetCodePath(), $"Group policy object name: {assignedGroupPolicyObject.Policy.Name}");
                        _logger.AddEvent(MiscUtils.GetCodePath(), $"Filter rule id: {assignedGroupPolicyObject.Assignment.IdFilterRule}");

                        isAssigned = _filterController.GetFilterRuleState(assignedGroupPolicyObject.Assignment.IdFilterRule);
                    }
                    catch (Exception ex)
                    {
                        _logger.AddEvent(MiscUtils.GetCodePath(), $"Error happened while filtering group policy assignment {assignedGroupPolicyObject.Assignment.IdAssignment}. Exception: {ex}");
                    }

                    // Each entry pairs the assignment id with Success when the rule holds, or Less
                    // when it does not. For example, assignment 12 whose rule evaluates false
                    // yields IdAssignment 12 with Result Less.
                    result.Add(new
                    {
                        assignedGroupPolicyObject.Assignment.IdAssignment,
                        Result = isAssigned ? EntityTaskResult.Success : EntityTaskResult.Less
                    });
                }

                _agentProxyClient.SetGroupPolicyFilterResult(JsonHelper.Serialize(result, true));
                return (int)Error.NO_ERROR;
            }
            catch (Exception ex)
            {
                // Any exception outside the per-assignment loop, including one from opening the
                // connection, ends with TASK_FAILED; the connection is left for Dispose to close.
                _logger.AddException(MiscUtils.GetCodePath(), $"Error happened while filtering group policies. Exception: {ex}");
            }

            return (int)Error.TASK_FAILED;
        }

        private void InitializeConfiguration()
        {
            // The data repository is built over the open proxy client, and its connectivity state
            // is copied into the runtime values.
            _agentSettings.InitializeDataRepository(_agentProxyClient);
            _agentSettings.RuntimeValues.ConnectivityState = _agentSettings.DataRepository.ConnectivityState;

            _logger.AddEvent(MiscUtils.GetCodePath(), $"Agent service connectivity state: {_agentSettings.RuntimeValues.ConnectivityState}");
        }

        private bool ReadAgentConfiguration()
        {
            _logger.AddEvent(MiscUtils.GetCodePath(), "Reading agent configuration...");
            // Agent configuration is read before kiosk settings; a failure in either is logged as
            // an exception and makes Invoke return TASK_FAILED.
            if (!_vuemAgentConfigurationHelper.ReadAgentConfiguration(false))
            {
                _logger.AddException(MiscUtils.GetCodePath(), "Failed to read agent configuration.");
                return false;
            }

            _logger.AddEvent(MiscUtils.GetCodePath(), "Reading kiosk settings...");
            if (!_vuemAgentConfigurationHelper.ReadAgentKioskModeSettings(false))
            {
                _logger.AddException(MiscUtils.GetCodePath(), "Failed to read kiosk settings...");
                return false;
            }

            return true;
        }

        private void GetAssociatedGroups()
        {
            // The associated groups are materialized into a list that replaces UserGroups in the
            // shared agent settings.
            var groups = _agentProxyClient.GetGroupPolicyAssociatedGroups().ToList();
            _logger.AddEvent(MiscUtils.GetCodePath(), $"Found {groups.Count} associated groups.");

            _agentSettings.UserGroups = groups;
        }
    }
}
