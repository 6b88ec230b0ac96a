/*
 * Wraps directory service lookups for the agent: it logs a user's group SIDs, compares the current
 * group list with the previous one, and fetches user, printer, DN and site values. Each attribute,
 * DN and site lookup runs on a long-running task under one static lock, so those calls are
 * serialized across all instances. Each waits at most the configured timeout and returns an empty
 * string or false if that time runs out. Group names are resolved and logged only in debug mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Dravenor.Agents.Configuration;
using Dravenor.Utilities.Common;
using Dravenor.Utilities.Microsoft.Windows.Helpers;
using Dravenor.Utilities.Utils;

namespace Dravenor.Vuem.Agent.DirectoryServices.Controller
{
    public class DirectoryServicesController
    {
        #region de - common

        private readonly ILogger _log;
        private readonly IAgentSettings _agentSettings;

        public DirectoryServicesController(ILogger logger, IAgentSettings agentSettings)
        {
            _log = logger;
            _agentSettings = agentSettings;
        }

        #endregion

        /// <summary>
        /// Static, so it is shared by every controller instance and only one guarded directory
        /// query runs at a time in the process.
        /// </summary>
        private static readonly object _lock = new object();

        #region Publics

        public void LogUserDirectoryServiceGroups(List<string> myUsrGroups, bool usingCache)
        {
            // Returns early outside debug mode, so SIDs are not resolved to account names just for
            // logging.
            if (!_agentSettings.AgentLogs.AgentDebugMode)
                return;

            // Getting NT accounts from Directory Service Groups
            List<string> ntAccounts = UserSidHelper.GetNtAccountsFromStringSids(myUsrGroups);
            // Pairs each SID with the name at the same index, which relies on the helper returning
            // one entry per SID in the same order.
            for (int i = 0; i < myUsrGroups.Count; i++)
            {
                string adGroupSid = myUsrGroups[i];
                string ntAccount = ntAccounts[i];
                _log.AddEvent(MiscUtils.GetCodePath(), !usingCache
                    ? $"Directory Service Group: {ntAccount} (NTAccount: {adGroupSid})"
                    : $"Directory Service Group: {ntAccount} (NTAccount: {adGroupSid}) - Found in cache store.");
            }
        }

        public IList<string> GetNewDirectoryServiceGroups(List<string> previousUserGroups, IList<string> myUsrGroups)
        {
            var newGroups = new List<string>();
            // A linear Contains check per element, e.g. previous {A,B} and current {B,C} gives
            // {C}; duplicates in the current list are kept.
            newGroups.AddRange(myUsrGroups.Where(myUsrGroup => !previousUserGroups.Contains(myUsrGroup)));

            if (newGroups.Count > 0 && _agentSettings.AgentLogs.AgentDebugMode)
            {
                List<string> groupNames = UserSidHelper.GetUserNamesFromStringSids(newGroups);
                // Names come back index-aligned with newGroups, so both lists are read with the
                // same i.
                for (int i = 0; i < newGroups.Count; i++)
                {
                    string group = newGroups[i];
                    string groupName = groupNames[i];
                    _log.AddEvent(MiscUtils.GetCodePath(), $"New Active Directory Group: {groupName} (SID: {group})");
                }
            }
            return newGroups;
        }

        public IList<string> GetRemovedDirectoryServiceGroups(List<string> previousUserGroups, IList<string> myUsrGroups)
        {
            var missingGroups = new List<string>();
            // The reverse comparison of the one above: previous {A,B} and current {B,C} gives {A}.
            missingGroups.AddRange(previousUserGroups.Where(previousUserGroup => !myUsrGroups.Contains(previousUserGroup)));

            if (missingGroups.Count > 0 && _agentSettings.AgentLogs.AgentDebugMode)
            {
                List<string> groupNames = UserSidHelper.GetUserNamesFromStringSids(missingGroups);
                for (int i = 0; i < missingGroups.Count; i++)
                {
                    string group = missingGroups[i];
                    string groupName = groupNames[i];
                    _log.AddEvent(MiscUtils.GetCodePath(), $"Removed Active Directory Group: {groupName} (SID: {group})");
                }
            }

            return missingGroups;
        }

        public string GetActiveDirectoryUserAttribute(string userName, string domainName, string userAttribute)
        {
            lock (_lock)
            {
                Task<string> x = Task.Factory.StartNew(() => DirectoryServicesHelper.GetActiveDirectoryUserAttribute(userName, domainName, userAttribute), TaskCreationOptions.LongRunning);
                // The lock is held through the whole wait, so other lookups block for up to this
                // timeout. On timeout the task is left running and its result is never read.
                return x.Wait(_agentSettings.ExtraFeatures.AgentDirectoryServiceTimeoutValue) ? x.Result : string.Empty;
            }
        }

        public string GetActiveDirectoryPrinterAttribute(string printerName, string domainName, string printerAttribute)
        {
            lock (_lock)
            {
                Task<string> x = Task.Factory.StartNew(() => DirectoryServicesHelper.GetActiveDirectoryPrinterAttribute(printerName, domainName, printerAttribute), TaskCreationOptions.LongRunning);
                return x.Wait(_agentSettings.ExtraFeatures.AgentDirectoryServiceTimeoutValue) ? x.Result : string.Empty;
            }
        }

        public bool GetCurrentUserDn(out string adPath)
        {
            lock (_lock)
            {
                string path = string.Empty;
                // The lambda writes into the captured local path, because an out parameter cannot
                // be assigned from inside a task.
                Task<bool> x = Task.Factory.StartNew(() => DirectoryServicesHelper.TryGetCurrentUserDN(out path), TaskCreationOptions.LongRunning);

                bool complete = x.Wait(_agentSettings.ExtraFeatures.AgentDirectoryServiceTimeoutValue);
                // Copied even after a timeout, so adPath then holds whatever path contains at that
                // moment, which is empty unless the task has already set it.
                adPath = path;
                // True only when the task finished in time and the helper itself reported success.
                return complete && x.Result;
            }
        }

        public bool GetCurrentAdSiteName(out string adSite)
        {
            lock (_lock)
            {
                string adS = string.Empty;
                Task<bool> x = Task.Factory.StartNew(() => DirectoryServicesHelper.TryGetCurrentAdSiteName(out adS), TaskCreationOptions.LongRunning);

                bool complete = x.Wait(_agentSettings.ExtraFeatures.AgentDirectoryServiceTimeoutValue);
                // Same capture-and-copy pattern as the DN lookup, so a timed-out call can still
                // return an empty site.
                adSite = adS;
                return complete && x.Result;
            }
        }

        public string GetUserLogonServer()
        {
            // Called directly, with no lock and no timeout, unlike the other lookups; a null or
            // empty result is reported as "None".
            string domainController = DirectoryServicesHelper.GetCurrentDomainController();
            return string.IsNullOrEmpty(domainController) ? "None" : domainController;
        }

        #endregion

    }
}
