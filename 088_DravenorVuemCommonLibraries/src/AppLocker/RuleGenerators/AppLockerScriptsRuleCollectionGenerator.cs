/*
 * Scripts collection generator: hands the rules and enabled flag to the base generator, with the
 * collection type fixed to Scripts.
 */
using Dravenor.Vuem.Common.Libraries.AppLocker.AppLockerModel.Rules;
using System.Collections.Generic;
namespace Dravenor.Vuem.Common.Libraries.AppLocker.RuleGenerators
{
    public class AppLockerScriptsRuleCollectionGenerator : AppLockerRuleCollectionGeneratorBase
    {
        public AppLockerScriptsRuleCollectionGenerator(IList<WemAppLockerRule> rules, bool isEnabled)
            : base(rules, Libraries.AppLocker.RuleCollectionType.Scripts, isEnabled)
        {
            
        }
    }
}
