using System.Collections.Generic;
using Dravenor.Vuem.Common.Libraries.AppLocker.AppLockerModel.Rules;

namespace Dravenor.Vuem.Common.Libraries.AppLocker.RuleGenerators
{
    /// <summary> AppLocker script rule collection generator implementation
    /// </summary>
    public class AppLockerScriptsRuleCollectionGenerator : AppLockerRuleCollectionGeneratorBase
    {
        /// <summary>
        /// Creates AppLocker script rule collection generator instance
        /// </summary>
        public AppLockerScriptsRuleCollectionGenerator(IList<WemAppLockerRule> rules, bool isEnabled)
            : base(rules, AppLocker.RuleCollectionType.Scripts, isEnabled)
        {
        }

    }
}
