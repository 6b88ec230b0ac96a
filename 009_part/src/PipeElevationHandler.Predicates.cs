using System;
using Dravenor.Utilities.Utils;
using Dravenor.Vuem.Common.Libraries.PrivilegeMgmt;
using Dravenor.Vuem.Common.Libraries.PrivilegeMgmt.PrivilegeMgmtModel.Rules;
using Dravenor.Vuem.Common.Libraries.PrivilegeMgmt.PrivilegeMgmtModel.Settings;

public sealed partial class PipeElevationHandler
{
    private sealed partial class PredicateCache
    {
        /// <summary>
        /// The setting turns privilege management on.
        /// </summary>
        public bool IsFeatureEnabled(WemPrivilegeMgmtSetting setting)
        {
            return setting.Setting == ConstantStrings.Setting_EnableFeature && MiscUtils.StringToBool(setting.Value);
        }

        /// <summary>
        /// The rule is a self-elevation rule (allow or deny).
        /// </summary>
        public bool IsSelfElevationRule(WemPrivilegeMgmtRule rule)
        {
            return rule.RuleType == RuleType.SelfElevationAllow || rule.RuleType == RuleType.SelfElevationDeny;
        }

        /// <summary>
        /// The rule elevates a file started by its caller (any rule but a self-elevation rule).
        /// </summary>
        public bool IsNotSelfElevationRule(WemPrivilegeMgmtRule rule)
        {
            return !IsSelfElevationRule(rule);
        }

        /// <summary>
        /// The rule is for scripts, which a command script runs.
        /// </summary>
        public bool IsScriptRule(WemPrivilegeMgmtRule rule)
        {
            return rule.CollectionType == RuleCollectionType.Scripts;
        }
    }

    private sealed partial class RuleEvaluationContext
    {
        /// <summary>
        /// Adds a file to the paths that are matched and reported.
        /// </summary>
        public void AddPath(string path)
        {
            Paths.Add(path);
        }

        /// <summary>
        /// The rule is the one the request names (the rule that launched the parent).
        /// </summary>
        public bool IsRequestedRule(WemPrivilegeMgmtRule rule)
        {
            Guid ruleGuid;
            return Guid.TryParse(Request.RuleGuid, out ruleGuid) && rule.RuleGuid == ruleGuid;
        }
    }
}
