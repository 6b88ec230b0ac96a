/*
 * Converts a WemPrivilegeMgmtRule's conditions into RuleCondition objects. The constructor
 * installs a delegate on the inherited Conditions member that maps path, publisher and hash
 * conditions to FilePathCondition, FilePublisherCondition and FileHashCondition. GetConditions
 * then defers to the base overload with false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Security.ApplicationId.PolicyManagement.PolicyModel;
using Dravenor.Vuem.Common.Libraries.PrivilegeMgmt.PrivilegeMgmtModel.Conditions;
using Dravenor.Vuem.Common.Libraries.PrivilegeMgmt.PrivilegeMgmtModel.Rules;

namespace Dravenor.Vuem.Common.Libraries.PrivilegeMgmt
{
    class ConditionsConstructor : ConditionConstructorBase
    {
        public ConditionsConstructor(WemPrivilegeMgmtRule t, WemPrivilegeMgmtRule x) : base(t, x)
        {
            if (t == null)
            {
                throw new ArgumentNullException("t");
            }

            if (x == null)
            {
                throw new ArgumentNullException("x");
            }

            // The three queries are joined by kind, not by the rule's own order. Every path
            // condition comes first, then every publisher condition, then one FileHashCondition
            // per entry in each hash condition's Hashes list. For example, conditions [Hash with 2
            // hashes, Path] yield [FilePathCondition, FileHashCondition, FileHashCondition].
            // Conditions of any other type are dropped. The query is deferred, so t.Conditions is
            // read when the result is enumerated.
            Conditions = (first, second, flag) => (from condition in t.Conditions
                                let PathConditions = condition as PathCondition
                                where PathConditions != null
                                select new FilePathCondition(PathConditions.Path) as RuleCondition)
                               .Concat(from condition in t.Conditions
                                       let PublisherConditions = condition as PublisherCondition
                                       where PublisherConditions != null
                                       select new FilePublisherCondition(
                                           PublisherConditions.FilePath,
                                           PublisherConditions.HighSection,
                                           PublisherConditions.LowSection,
                                           PublisherConditions.FileName,
                                           PublisherConditions.Product,
                                           PublisherConditions.Publisher) as RuleCondition)
                               .Concat(from condition in t.Conditions
                                       let HashConditions = condition as HashCondition
                                       where HashConditions != null
                                       from hashCondition in HashConditions.Hashes
                                       select new FileHashCondition(hashCondition.GetCryptHash()) as RuleCondition);
        }

        public override IEnumerable<RuleCondition> GetConditions()
        {
            return base.GetConditions(false);
        }
    }
}
