/*
 * Appx collection generator: hands the rules and enabled flag to the base generator, with the
 * collection type fixed to Appx.
 */
using Dravenor.Vuem.Common.Libraries.AppLocker.AppLockerModel.Rules;
using System.Collections.Generic;
namespace Dravenor.Vuem.Common.Libraries.AppLocker.RuleGenerators
{
    public class AppLockerAppxRuleCollectionGenerator : AppLockerRuleCollectionGeneratorBase
    {
        public AppLockerAppxRuleCollectionGenerator(IList<WemAppLockerRule> rules, bool isEnabled)
            : base(rules, RuleCollectionType.Appx, isEnabled)
        {

        }
    }
}
