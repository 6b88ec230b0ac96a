/*
 * Pulls process-hierarchy settings and rules from a proxy client, stores them behind a
 * reader-writer lock and hands out copies to readers. ProcessProxyClient replaces the settings.
 * When a setting enables the feature, it fetches rules for the current session and user, sorts
 * them, and passes only the added and removed rule GUIDs to the shared ProcessRuleApplier. When no
 * setting enables it, the rules and the applier are cleared. GetShellProcessId looks for an
 * explorer or logonui process in the caller's session.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Dravenor.Common.Data.Agent;
using Dravenor.Utilities.Common;
using Dravenor.Utilities.Extensions.Threading;
using Dravenor.Utilities.Utils;
using Dravenor.Vuem.Common.Libraries;

public sealed class ProcessHierarchyAgent : ElevationAgentBase
{
    /// <summary>
    /// The recursion policy lets a thread that already holds this lock acquire it again without
    /// deadlocking.
    /// </summary>
    private readonly System.Threading.ReaderWriterLockSlim settingsLock = new System.Threading.ReaderWriterLockSlim(System.Threading.LockRecursionPolicy.SupportsRecursion);
    private System.Collections.Generic.IList<Dravenor.Vuem.Common.Libraries.ProcessHierarchyControlSetting> settings = new System.Collections.Generic.List<Dravenor.Vuem.Common.Libraries.ProcessHierarchyControlSetting>();
    private System.Collections.Generic.IList<Dravenor.Vuem.Common.Libraries.ProcessHierarchyControlRule> rules = new System.Collections.Generic.List<Dravenor.Vuem.Common.Libraries.ProcessHierarchyControlRule>();
    private readonly ProcessRuleApplier ruleApplier = new ProcessRuleApplier();
    private readonly System.Collections.Concurrent.ConcurrentQueue<QueuedItem> pendingChanges = new System.Collections.Concurrent.ConcurrentQueue<QueuedItem>();
    public ProcessHierarchyAgent(ILogger logger, bool isLimitedMode) : base(logger, isLimitedMode)
    {
    }
    protected override void ProcessProxyClient(AgentProxyClient proxyClient)
    {
        try
        {
            // The old GUIDs are read through the read-locked getter before the write lock is
            // taken, so the diff below compares against the last committed rule list.
            var previousRuleIds = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Select(GetProcessHierarchyRules(), eh => eh.RuleGuid));
            using (settingsLock.GetWriteLock())
            {
                settings = System.Linq.Enumerable.ToList(proxyClient.GetProcessHierarchyControlSettings());
                // The feature counts as enabled if any setting with the enable key has a value
                // that MiscUtils.StringToBool treats as true.
                bool anyEnabled = System.Linq.Enumerable.Any(settings, l => l.Setting == ConstantStrings.Setting_EnableFeature && MiscUtils.StringToBool(l.Value));
                if (anyEnabled)
                {
                    rules = System.Linq.Enumerable.ToList(
                        proxyClient.GetProcessHierarchyControlRules((uint)GetSessionId(), GetUserSid()));
                    // Rules are kept sorted by Priority, highest first. Readers of
                    // GetProcessHierarchyRules always see this order.
                    rules = System.Linq.Enumerable.ToList(System.Linq.Enumerable.OrderByDescending(rules, eh => eh.Priority));
                    var currentRuleIds = System.Linq.Enumerable.Select(rules, eh => eh.RuleGuid);
                    // For example, previous {A,B} and current {B,C} give added {C} and removed
                    // {A}. Identical sets skip the applier call.
                    var addedRuleIds = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Except(currentRuleIds, previousRuleIds));
                    var removedRuleIds = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Except(previousRuleIds, currentRuleIds));
                    if (addedRuleIds.Count != 0 || removedRuleIds.Count != 0)
                    {
                        ruleApplier.ApplyRuleChanges(addedRuleIds, removedRuleIds);
                    }
                }
                else
                {
                    // The list is emptied in place. Copies already returned by
                    // GetProcessHierarchyRules are separate lists and keep their items.
                    rules.Clear();
                    ruleApplier.ClearRules();
                }
            }
            logger.AddEvent(Dravenor.Utilities.Utils.MiscUtils.GetCodePath(),
                string.Format("Received data: {0} system settings and hierarchy {1} Rules", settings.Count(), rules.Count()));
        }
        catch (System.Exception ex)
        {
            // Only the message is logged. If a later step throws, fields assigned before it keep
            // their new values, e.g. new settings with the previous rules.
            logger.AddException(Dravenor.Utilities.Utils.MiscUtils.GetCodePath(), ex.Message);
        }

    }

    public uint GetShellProcessId()
    {
        // Zero means no process was found and is the value returned in that case.
        var parentId = 0u;
        var sessId = System.Diagnostics.Process.GetCurrentProcess().SessionId;

        // The first explorer process in this process's session wins. Explorer processes in other
        // sessions are ignored.
        foreach (var process in System.Diagnostics.Process.GetProcessesByName("explorer"))
        {
            if (process.SessionId == sessId)
            {
                parentId = (uint)process.Id;
                break;
            }
        }

        if (parentId != 0) return parentId;

        // Logonui is checked only when no explorer matched the session.
        foreach (var process in System.Diagnostics.Process.GetProcessesByName("logonui"))
        {
            if (process.SessionId == sessId)
            {
                parentId = (uint)process.Id;
                break;
            }
        }

        if (parentId == 0)
            logger.AddEvent(Dravenor.Utilities.Utils.MiscUtils.GetCodePath(), "Couldn't find a PPID. Running as root.");

        return parentId;
    }
    
    public System.Collections.Generic.IList<Dravenor.Vuem.Common.Libraries.ProcessHierarchyControlSetting> GetProcessHierarchySettings()
    {
        using (settingsLock.GetReadLock())
        {
            // A copy is returned so callers can enumerate it after the read lock is released.
            return System.Linq.Enumerable.ToList(settings);
        }
    }

    public System.Collections.Generic.IList<Dravenor.Vuem.Common.Libraries.ProcessHierarchyControlRule> GetProcessHierarchyRules()
    {
        using (settingsLock.GetReadLock())
        {
            return System.Linq.Enumerable.ToList(rules);
        }
    }

    /// <summary>
    /// The same applier instance used by ProcessProxyClient is returned, so callers share its
    /// state.
    /// </summary>
    public ProcessRuleApplier GetRuleApplier()
    {
        return ruleApplier;
    }

    /// <summary>
    /// The live queue is returned rather than a copy, so items enqueued or dequeued by callers
    /// affect the agent's queue.
    /// </summary>
    public System.Collections.Concurrent.ConcurrentQueue<QueuedItem> GetPendingChanges()
    {
        return pendingChanges;
    }

    public int GetPollIntervalSeconds()
    {
        return 180; //seconds
    }

    public int GetRetryCount()
    {
        return 5;
    }
}
