/*
 * Applies per-user AppLocker rules to the machine's local AppLocker policy and records which rules
 * were applied for each user. ProcessEntitySetting checks membership, then, under a process-wide
 * lock, makes sure a required service is running and rewrites each rule's GUID into a per-user
 * value. A Create request strips earlier and current copies of the user's rules from the local
 * policy, merges in the policy that AppLockerManager builds, writes the result and saves history.
 * A Delete request writes the AppLockerManager policy directly. The history saved on one call
 * supplies the rule ids that the next Create removes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceProcess;
using System.Text;
using Microsoft.Security.ApplicationId.PolicyManagement.PolicyModel;
using Dravenor.Agents.Configuration;
using Dravenor.Utilities.Common;
using Dravenor.Utilities.Utils;
using Dravenor.Vuem.Agent.History.Controllers;
using Dravenor.Common.Data.Agent.Proxy.AppLocker;
using Dravenor.Vuem.Common.Libraries.AppLocker.AppLockerModel.Rules;
using Dravenor.Vuem.Common.Libraries.AppLocker.AppLockerModel.Settings;
using System.Security.Principal;
using System.Security.Cryptography;

namespace Dravenor.Common.Data.Agent.Proxy
{
    public class AgentAppLockerPolicyProcessor : BaseAgentPrivilegedActionProcessor<IList<WemAppLockerRule>>
    {
        /// <summary>
        /// Reads and writes the per-user AppLocker rule history under the AppLocker task type,
        /// keyed by user id.
        /// </summary>
        private readonly VuemAgentServiceHistoryController historyController;

        public AgentAppLockerPolicyProcessor(ILogger logger, IAgentServiceSettings agentServiceSettings, WindowsIdentity userIdentity) : base(logger, agentServiceSettings, userIdentity)
        {
            unchecked
            {
                historyController = new VuemAgentServiceHistoryController(Logger, agentServiceSettings);
            }
        }

        /// <summary>
        /// Static, so every instance in the process takes turns on the read-modify-write of the
        /// machine-wide local policy.
        /// </summary>
        private static object policyLock = new Object();
        /// <summary>
        /// Returns true when a policy was written, or when Delete produced no policy. Returns false
        /// for non-members, a null Create policy or any exception.
        /// </summary>
        public bool ProcessEntitySetting(IList<WemAppLockerRule> rules, string assignedUserId, PrivilegedRegistryAction action, IList<WemAppLockerSetting> settings)
        {
            unchecked
            {
                // A null list is handled as having no rules, so the later loops and
                // AppLockerManager never see null.
                if (rules == null)
                {
                    rules = new List<WemAppLockerRule>();
                }

                // Stops before the lock is taken, with a warning, when IsMember rejects the
                // assigned user.
                if (!this.IsMember(assignedUserId))
                {
                    Logger.AddWarning(MiscUtils.GetCodePath(), string.Format(ResourceStringCache.GetString(1887489194), assignedUserId));
                    return false;
                }

                Logger.AddEvent(MiscUtils.GetCodePath(), string.Format(ResourceStringCache.GetString(1887489178), assignedUserId));
                try
                {
                    lock (policyLock)
                    {
                        // Failures here are logged inside the helper and do not stop policy
                        // processing.
                        this.EnsureAppIdentityServiceRunning();
                        // Changes the caller's rule objects in place. The GUIDs used below and
                        // saved to history are the per-user hashed ones.
                        this.UpdateRuleGuids(rules);
                        AppLockerPolicy policy;
                        if (action == PrivilegedRegistryAction.Create)
                        {
                            // A failed history read is only logged. Processing continues with
                            // whatever the controller placed in ruleHistory.
                            if (!this.TryGetRuleHistory(assignedUserId, out List<WemAppLockerRuleHistoryItem> ruleHistory))
                            {
                                Logger.AddWarning(MiscUtils.GetCodePath(), string.Format(ResourceStringCache.GetString(1887489217), assignedUserId));
                            }

                            AppLockerPolicy localPolicy = Microsoft.Security.ApplicationId.PolicyManagement.PolicyManager.GetLocalPolicy();
                            // Rules are removed from the in-memory copy of the local policy before
                            // merging, so re-applying a user's rules replaces them instead of
                            // duplicating them.
                            foreach (RuleCollection ruleCollection in localPolicy.RuleCollections)
                            {
                                // History holds the hashed GUIDs from the previous apply, which
                                // clears rules the user no longer has.
                                ruleHistory.ForEach(delegate (WemAppLockerRuleHistoryItem r)
                                {
                                    if (ruleCollection.Has(new Id(r.RuleGuid)))
                                        ruleCollection.Delete(new Id(r.RuleGuid));
                                });
                                // Also removes any existing rule with the same hashed id as one
                                // about to be added.
                                foreach (WemAppLockerRule rule in rules)
                                {
                                    Id ruleId = new Id(rule.RuleGuid);
                                    if (ruleCollection.Has(ruleId))
                                        ruleCollection.Delete(ruleId);
                                }
                            }

                            AppLockerManager manager = new AppLockerManager(rules, assignedUserId, this.Logger, settings);
                            {
                                Microsoft.Security.ApplicationId.PolicyManagement.PolicyModel.AppLockerPolicy newPolicy = manager.GetPolicy();
                                // Exits before anything is written, so the local policy and
                                // history stay unchanged.
                                if (newPolicy == null)
                                {
                                    return false;
                                }

                                {
                                    // The merged policy combines the pruned local policy with the
                                    // newly built one.
                                    var mergedPolicy = Microsoft.Security.ApplicationId.PolicyManagement.PolicyManager.MergePolicies(new List<AppLockerPolicy>
                                    {
                                        localPolicy,
                                        newPolicy
                                    });
                                    if (Settings.ServiceAdvancedOptions.AgentServiceDebugMode)
                                    {
                                        Logger.AddEvent(MiscUtils.GetCodePath(), string.Format(ResourceStringCache.GetString(1887489042), mergedPolicy.ToXml()));
                                    }

                                    Microsoft.Security.ApplicationId.PolicyManagement.PolicyManager.SetLocalPolicy(mergedPolicy);
                                    // Runs only after the policy is set, so history never lists
                                    // rules that failed to apply.
                                    this.SaveRuleHistory(assignedUserId, rules);
                                    return true;
                                }
                            }
                        }

                        // Unlike Create, nothing is merged: the policy built from the given rules
                        // replaces the local policy as a whole.
                        if (action == PrivilegedRegistryAction.Delete)
                        {
                            AppLockerManager deleteManager = new AppLockerManager(rules, assignedUserId, this.Logger, settings);
                            policy = deleteManager.GetPolicy();
                            if (policy != null)
                            {
                                if (Settings.ServiceAdvancedOptions.AgentServiceDebugMode)
                                {
                                    Logger.AddEvent(MiscUtils.GetCodePath(), string.Format(ResourceStringCache.GetString(1887489114), Microsoft.Security.ApplicationId.PolicyManagement.PolicyManager.GetLocalPolicy().ToXml()));
                                    Logger.AddEvent(MiscUtils.GetCodePath(), string.Format(ResourceStringCache.GetString(1887489419), policy.ToXml()));
                                }

                                Microsoft.Security.ApplicationId.PolicyManagement.PolicyManager.SetLocalPolicy(policy);
                                this.SaveRuleHistory(assignedUserId, rules);
                                return true;
                            }

                            // A null policy still counts as success here, and history is left
                            // unchanged.
                            return true;
                        }

                        // Any action other than Create or Delete lands in the catch below, which
                        // logs it and returns false.
                        throw new ArgumentOutOfRangeException(ResourceStringCache.GetString(1887489528), action, null);
                    }
                }
                catch (Exception ex)
                {
                    // Catches failures from service handling, policy calls and history writes
                    // alike, so callers get false rather than an exception.
                    Logger.AddException(MiscUtils.GetCodePath(), ex.ToString());
                }

                return false;
            }
        }

        /// <summary>
        /// Starts the service named by the resource string when it is stopped. All errors are
        /// logged and swallowed.
        /// </summary>
        private void EnsureAppIdentityServiceRunning()
        {
            unchecked
            {
                try
                {
                    ServiceController service = new ServiceController(ResourceStringCache.GetString(1887489487));
                    // Only the Stopped state triggers a start. Pending or paused states are left
                    // alone.
                    if (service.Status == ServiceControllerStatus.Stopped)
                    {
                        Logger.AddWarning(MiscUtils.GetCodePath(), string.Format(ResourceStringCache.GetString(1887489502), ResourceStringCache.GetString(1887489487)));
                        service.Start();
                        // Waits up to 15 seconds. A timeout throws, which is logged by the catch
                        // below.
                        service.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(15));
                        Logger.AddWarning(MiscUtils.GetCodePath(), string.Format(ResourceStringCache.GetString(1887489292), ResourceStringCache.GetString(1887489487)));
                    }
                }
                catch (Exception ex)
                {
                    Logger.AddException(MiscUtils.GetCodePath(), string.Format(ResourceStringCache.GetString(1887489386), ResourceStringCache.GetString(1887489487), ex.Message));
                }
            }
        }

        /// <summary>
        /// Each call hashes the rule's current GUID, so a given rule object gets a different id
        /// each time it is passed through.
        /// </summary>
        private void UpdateRuleGuids(IList<WemAppLockerRule> rules)
        {
            unchecked
            {
                foreach (WemAppLockerRule rule in rules)
                {
                    rule.RuleGuid = this.ComputeRuleGuid(rule.UserSid, rule.RuleGuid.ToString());
                }
            }
        }

        /// <summary>
        /// Derives a deterministic GUID from the rule GUID, a separator string and the user SID.
        /// The same pair always yields the same id, while different users get different ids for one
        /// rule.
        /// </summary>
        private Guid ComputeRuleGuid(string userSid, string ruleGuid)
        {
            unchecked
            {
                try
                {
                    // SHA-256 gives 32 bytes. The first 16 become the Guid through the byte-array
                    // constructor.
                    using (SHA256 sha = SHA256.Create())
                        return new Guid(sha.ComputeHash(Encoding.UTF8.GetBytes(ruleGuid + ResourceStringCache.GetString(1887489349) + userSid)).Take(16).ToArray());
                }
                catch (Exception ex)
                {
                    Logger.AddException(MiscUtils.GetCodePath(), string.Format(ResourceStringCache.GetString(1887489373), ruleGuid, userSid, ex.Message));
                    // On failure the rule keeps its unhashed GUID, parsed back from its string
                    // form.
                    return new Guid(ruleGuid);
                }
            }
        }

        /// <summary>
        /// Stores a snapshot of the applied rules, including their hashed GUIDs, as the user's
        /// AppLocker history.
        /// </summary>
        private void SaveRuleHistory(string userId, IList<WemAppLockerRule> rules)
        {
            unchecked
            {
                if (Settings.ServiceAdvancedOptions.AgentServiceDebugMode)
                {
                    Logger.AddEvent(MiscUtils.GetCodePath(), string.Format(ResourceStringCache.GetString(1887489582), userId));
                }

                List<WemAppLockerRuleHistoryItem> items = new List<WemAppLockerRuleHistoryItem>();
                foreach (WemAppLockerRule rule in rules)
                {
                    items.Add(new WemAppLockerRuleHistoryItem()
                    {
                        IdRule = rule.IdRule,
                        RuleGuid = rule.RuleGuid,
                        RuleName = rule.RuleName,
                        UserSid = rule.UserSid,
                        IdSite = rule.IdSite
                    });
                }

                // A failed save is logged but not thrown, so ProcessEntitySetting still reports
                // success.
                if (!this.historyController.SetTaskHistory<WemAppLockerRuleHistoryItem>(VuemAgentTaskType.AppLocker, userId, items))
                {
                    Logger.AddException(MiscUtils.GetCodePath(), string.Format(ResourceStringCache.GetString(1887489636), userId));
                }
            }
        }

        /// <summary>
        /// Reads the user's last saved AppLocker history. The return value comes straight from the
        /// history controller.
        /// </summary>
        private bool TryGetRuleHistory(string userId, out List<WemAppLockerRuleHistoryItem> history)
        {
            unchecked
            {
                if (Settings.ServiceAdvancedOptions.AgentServiceDebugMode)
                {
                    Logger.AddEvent(MiscUtils.GetCodePath(), string.Format(ResourceStringCache.GetString(1887489928), userId));
                }

                return this.historyController.GetTaskHistory(VuemAgentTaskType.AppLocker, userId, out history);
            }
        }
    }
}
