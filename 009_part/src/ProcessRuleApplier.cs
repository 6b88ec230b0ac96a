using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Which process hierarchy rule applies to a running process, by process id. Entries of rules
/// that are removed, or all entries when the feature is turned off, are dropped.
/// </summary>
public sealed class ProcessRuleApplier
{
    private readonly object cacheLock = new object();
    private readonly Dictionary<uint, Guid> processRules = new Dictionary<uint, Guid>();

    /// <summary>
    /// Applies a change of the rule set: entries of removed rules are dropped.
    /// </summary>
    public void ApplyRuleChanges(List<Guid> addedRuleIds, List<Guid> removedRuleIds)
    {
        lock (cacheLock)
        {
            foreach (uint pid in processRules.Where(p => removedRuleIds.Contains(p.Value)).Select(p => p.Key).ToList())
            {
                processRules.Remove(pid);
            }
        }
    }

    /// <summary>
    /// Process hierarchy control is off: no rule applies to any process.
    /// </summary>
    public void ClearRules()
    {
        lock (cacheLock)
        {
            processRules.Clear();
        }
    }

    /// <summary>
    /// The rule that applies to the process, or Guid.Empty when none is known.
    /// </summary>
    public Guid QueryProcHierarchyRuleByCacheHit(uint pid)
    {
        lock (cacheLock)
        {
            Guid ruleId;
            return processRules.TryGetValue(pid, out ruleId) ? ruleId : Guid.Empty;
        }
    }

    public void DeleteProcHierarchExtraCacheEntry(Guid ruleId, uint pid)
    {
        lock (cacheLock)
        {
            Guid cached;
            if (processRules.TryGetValue(pid, out cached) && cached == ruleId)
            {
                processRules.Remove(pid);
            }
        }
    }
}

/// <summary>
/// An entry of the process hierarchy agent's queue of pending changes.
/// </summary>
public sealed class QueuedItem
{
}
