using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.DirectoryServices.ActiveDirectory;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;

using Dravenor.Agents.Configuration;
using Dravenor.Common.Data;
using Dravenor.System_Helpers.Windows.Helpers.Specific_Helpers.Network;
using Dravenor.Utilities.Common;
using Dravenor.Utilities.Microsoft.Windows.Helpers;
using Dravenor.Utilities.Utils;
using Dravenor.Vuem.Agent.History.Controllers;

namespace Dravenor.Vuem.Agent.DirectoryServices.Controller
{
    public class HostDirectoryServicesController
    {
        private readonly ILogger m_logger;
        private readonly IAgentServiceSettings m_settings;
        private readonly VuemAgentServiceHistoryController m_history_controller;

        public HostDirectoryServicesController(ILogger logger, IAgentServiceSettings settings)
        { 
            m_logger = logger;
            m_settings = settings;
            m_history_controller = new VuemAgentServiceHistoryController(m_logger, m_settings);
        }

        /// <summary>
        /// Retrieves the host domain type by trying to reach it.
        /// </summary>
        /// <returns></returns>
        public DomainType GetCurrentDomainType()
        {
            var hasNetworkAccess = NetworkStatus.IsAvailable;
            var result = DomainType.WorkGroup;

            //Tries to reach the Directory Services to retrieve the domain type
            var tokenSources = new CancellationTokenSource();
            var task = Task.
                Factory.
                StartNew(() =>
                {
                    try
                    {
                        result = NetworkStatus.IsDirectoryServicesReachable() ? DomainType.Domain : DomainType.WorkGroup;
                    }
                    catch (Exception ex) when (ex is DirectoryServicesCOMException || ex is ActiveDirectoryObjectNotFoundException)
                    {
                        m_logger.AddException(MiscUtils.GetCodePath(), ex.Message);
                    }
                }, tokenSources.Token)
                .ContinueWith(t =>
                {
                    try
                    {
                        result = NetworkStatus.IsDirectoryServicesReachable() ? DomainType.Domain : DomainType.WorkGroup;
                    }
                    catch (Exception ex) when (ex is DirectoryServicesCOMException || ex is ActiveDirectoryObjectNotFoundException)
                    {
                        m_logger.AddException(MiscUtils.GetCodePath(), ex.Message);
                    }
                }, tokenSources.Token);

            //Protect the agent from hanging in case the DS are not reachable (DomainJoin + No-DomainJoin)
            var timeoutValue = m_settings.ExtraFeatures.AgentDirectoryServiceTimeoutValue / 2;

            // Waits up to half the configured directory timeout, and this wait also covers the
            // continuation, so the probe may run twice within it. If the wait times out, result
            // may still be WorkGroup from its initial value.
            var reachable = task.Wait(timeoutValue);

            // The result is cached and trusted only when the network is up and the probe finished
            // in time; otherwise the last cached type is preferred.
            if (hasNetworkAccess && reachable)
            {
                //We are connected, remember the domain type for the next time
                m_history_controller.SetPreviouslyUserKnownDirectoryServiceType(result.ToString());
                return result;
            }

            //Fall back to the previously known domain type
            var domainType = m_history_controller.GetPreviouslyUserKnownDirectoryServiceType();
            // An empty or missing cached value means no earlier run stored a type, so the code
            // falls through and waits for the probe with no time limit.
            if (!string.IsNullOrEmpty(domainType))
            {
                //We stop the task w/o throwing.
                if (task.Status == TaskStatus.Running) tokenSources.Cancel(false);

                m_logger.AddWarning(MiscUtils.GetCodePath(), $"Host Domain Type was not unreachable.");
                // The cached string came from DomainType.ToString(), so it parses back to the same
                // enum member.
                return EnumHelper.Parse<DomainType>(domainType);
            }

            // From here no cached type exists, so this call blocks until the probe finishes, even
            // if that is past the timeout.
            m_logger.AddWarning(MiscUtils.GetCodePath(), "Constant Farm Computer Account Access Simulation.");

            //Wait for the reachability test to complete.
            task.Wait(tokenSources.Token);

            //Cache the result for the next time
            m_history_controller.SetPreviouslyUserKnownDirectoryServiceType(result.ToString());

            return result;
        }

        /// <summary>
        /// Retrieves the user groups from the Directory Services.
        /// The operation is performed asynchronously to avoid potential hangs.
        /// </summary>
        /// <param name="identity"></param>
        /// <param name="skipNetworkCheck"></param>
        /// <param name="timeoutOverride"></param>
        /// <returns></returns>
        public IList<string> RetrieveUserDirectoryServiceGroups(WindowsIdentity identity, bool skipNetworkCheck = false, int? timeoutOverride = null)
        {
            //Figures out the time until the task shoul be considered as failed.
            var timeoutValue = timeoutOverride ?? m_settings.ExtraFeatures.AgentDirectoryServiceTimeoutValue / 2;

            //The tasks will be scheduled and managed by the thread pool
            var task1 = Task<List<string>>.
                Factory.
                StartNew(() =>
                {
                    //Note: Identity.Groups contains only Direct user groups, the Directory Services query includes User Groups In Groups.
                    if (identity == null) return new List<string>();

                    //Do not query the Directory Services while the network is down, unless asked to.
                    if (!skipNetworkCheck && !NetworkStatus.IsAvailable) return new List<string>();

                    // A failed directory lookup yields an empty list rather than null, so callers
                    // can always union or filter the result.
                    return RetrieveUserDirectoryServiceGroups(identity, out List<string> userGroups) ? userGroups : new List<string>();
                });

            // For a machine not joined to a domain, the token groups are skipped and only the
            // directory query decides the result.
            if (m_settings.RuntimeValues.ComputerDomainJoinStatus != NetJoinStatus.NetSetupDomainName) //Not joined to a domain, only the Directory Services query is used.
            {
                if (!task1.Wait(timeoutValue))
                {
                    m_logger.AddException(MiscUtils.GetCodePath(), "Directory Services We were not able to retrieve user groups in time.");
                    return new List<string>();
                }

                // ToList copies the list, so the caller never holds the same list the task
                // produced.
                return task1.Result.ToList();
            }

            var task2 = Task<List<string>>.
                Factory.
                StartNew(() =>
                {
                    if (!RetrieveTokenGroups(identity, out List<string> groupSIDs))
                    {
                        this.m_logger.AddException(MiscUtils.GetCodePath(), "We were not able to retrieve the user token groups.");
                        return new List<string>();
                    }
                    
                    return groupSIDs;
                });

            // Both queries share one timeout. If either is late, the whole result is empty, even
            // if the other one finished.
            if (!Task.WaitAll(new Task[2] { task1, task2 }, timeoutValue))
            {
                m_logger.AddException(MiscUtils.GetCodePath(), "Directory Services We were not able to retrieve user groups in time.");
                return new List<string>();
            }

            // With cross-domain search on and a non-empty token group list, only directory groups
            // containing the session role text are kept. The token groups are always added in
            // full.
            if (m_settings.ExtraFeatures.AgentEnableCrossDomainsUserGroupsSearch && task2.Result.Any())
            {
                var testGroup = m_settings.RuntimeValues.CurrentRunningSessionAgentSystemRole;
                // Union removes duplicates, so a SID found both in the token and in the directory
                // appears once.
                return task1.Result.Where(x => x.Contains(testGroup)).Union(task2.Result).ToList();
            }

            return task1.Result.Union(task2.Result).ToList();
        }

        /// <summary>
        /// Determines the Computer Sid and the Locally Computer group memberships.
        /// </summary>
        /// <param name="computerSid"></param>
        /// <param name="timeoutOverride"></param>
        /// <returns></returns>
        public IList<string> RetrieveLocalComputerDirectoryServiceGroups(out string computerSid, int? timeoutOverride = null)
        {
            bool isExtractComputerSIDSuccess = false;
            string localcomputerSID = null;

            //If we are not joined to a domain, no need to do anything.
            if (m_settings.RuntimeValues.ComputerDomainJoinStatus != NetJoinStatus.NetSetupDomainName)
            {
                computerSid = null;
                // This placeholder text is returned in place of group SIDs, so callers get one
                // non-SID entry rather than an empty list.
                return new List<string> { "User is not in a Domain." };
            }

            //This test may possibly fail.
            var task = Task.Run(() =>
            {
                using (var currentIdentity = WindowsIdentity.GetCurrent())
                {
                    if (!RetrieveTokenGroups(currentIdentity, out List<string> tokenGroups)) return new List<string>();

                    // The account-domain part of the current process user's SID is used as the
                    // computer SID.
                    localcomputerSID = currentIdentity.User?.AccountDomainSid?.Value;
                    isExtractComputerSIDSuccess = !string.IsNullOrEmpty(localcomputerSID);

                    return tokenGroups;
                }
            });
            
            //Figures out the correct Timeout 
            var timeoutValue = timeoutOverride ?? m_settings.ExtraFeatures.AgentDirectoryServiceTimeoutValue / 2;
            // A task that finished without a domain SID counts as a failure, just like a timeout,
            // so computerSid is only set when it is non-empty.
            if (!task.Wait(timeoutValue) || !isExtractComputerSIDSuccess)
            {
                this.m_logger.AddException(MiscUtils.GetCodePath(), "We could not retrieve in time the current process token group list or no localcomputerSID?!?.");
                computerSid = null;
                return new List<string>();
            }
            else
            {
                computerSid = localcomputerSID;
                return task.Result.ToList();
            }
        }

        /// <summary>
        /// Determines whether the computer domain can be reached in time.
        /// </summary>
        /// <returns></returns>
        public bool IsCurrentDomainReachable(int? timeoutOverride = null)
        {
            // GetComputerDomain throws when no domain is reachable. That exception is caught
            // inside the task and mapped to false.
            var task = Task.Run(() =>
            {
                try
                {
                    return System.DirectoryServices.ActiveDirectory.Domain.GetComputerDomain() != null;
                }
                catch (ActiveDirectoryObjectNotFoundException ex)
                {
                    m_logger.AddException(MiscUtils.GetCodePath(), ex.Message);
                    return false;
                }
            });

            var timeoutValue = timeoutOverride ?? m_settings.ExtraFeatures.AgentDirectoryServiceTimeoutValue / 2;

            //The task fails if for some reason the Computer can not reach it to asssigned DC.
            if (!task.Wait(timeoutValue))
            {
                m_logger.AddException(MiscUtils.GetCodePath(), "Directory Services We were not able to retrieve the current user domain in time.");
                return false;
            }

            return task.Result;
        }

        private bool RetrieveUserDirectoryServiceGroups(IIdentity identity, out List<string> userGroups)
        {
            try
            {
                var data = identity.Name;
                var userName = data.Split('\\')[1];
                var domainName = data.Split('\\')[0];
                return RetrieveUserDirectoryServiceGroups(userName, domainName, out userGroups);
            }
            catch (Exception e)
            {
                m_logger.AddException(MiscUtils.GetCodePath(), e.Message);
            }

            userGroups = new List<string>();
            return false;
        }

        public bool RetrieveUserDirectoryServiceGroups(string userName, string domainName, out List<string> userGroups)
        {
            // The setting picks the lookup strategy. Both paths fill userGroups through the out
            // parameter.
            return m_settings.ExtraFeatures.AgentEnableCrossDomainsUserGroupsSearch
                ? DirectoryServicesHelper.GetCrossDomainsUserGroups(userName, domainName, out userGroups)
                : DirectoryServicesHelper.GetActiveDirectoryAllUserGroupsSIDs(userName, domainName, out userGroups);
        }

        public bool RetrieveTokenGroups(WindowsIdentity identity, out List<string> userGroups)
        {
            try
            {
                var groups = identity.Groups;

                var tokenGroups = new List<string>();

                // A null Groups collection, as for an anonymous identity, is reported as failure
                // with an empty list.
                if (groups != null)
                {
                    // Only the SID string values are kept, not the translated account names.
                    groups.ToList().ForEach(group => tokenGroups.Add(group.Value));

                    userGroups = tokenGroups;
                    return true;
                }
            }
            catch (Exception e)
            {
                m_logger.AddException(MiscUtils.GetCodePath(), e.Message);
            }

            userGroups = new List<string>();
            return false;
        }
    }
}
