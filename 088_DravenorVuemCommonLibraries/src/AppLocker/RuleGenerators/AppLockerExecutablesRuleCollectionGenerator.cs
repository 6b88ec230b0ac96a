/*
 * Executables collection generator: hands the rules and enabled flag to the base generator, with
 * the collection type fixed to Exe.
 */
using Dravenor.Vuem.Common.Libraries.AppLocker.AppLockerModel.Rules;
using System.Collections.Generic;
namespace Dravenor.Vuem.Common.Libraries.AppLocker.RuleGenerators
{
    public class AppLockerExecutablesRuleCollectionGenerator : AppLockerRuleCollectionGeneratorBase
    {
        public AppLockerExecutablesRuleCollectionGenerator(IList<WemAppLockerRule> rules, bool isEnabled)
            : base(rules, Libraries.AppLocker.RuleCollectionType.Exe, isEnabled)
        {

        }
    }
}
