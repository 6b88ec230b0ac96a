/*
 * Supplies the executables collection generator, taking its enforcement mode from the
 * SystemConfiguration_AppLocker_State_Exe setting and always reporting the collection as enabled.
 */
using Dravenor.Vuem.Common.Libraries.AppLocker.AppLockerModel.Rules;
using Dravenor.Vuem.Common.Libraries.AppLocker.AppLockerModel.Settings;
using Dravenor.Vuem.Common.Libraries.AppLocker.RuleGenerators;
using System.Collections.Generic;
namespace Dravenor.Vuem.Common.Libraries.AppLocker.GeneratorCreators
{
    public sealed class AppLockerCollectionExecutablesGeneratorCreator : AppLockerCollectionGeneratorCreatorBase
    {
        public AppLockerCollectionExecutablesGeneratorCreator(IList<WemAppLockerRule> rules, IList<WemAppLockerSetting> settings)
            : base(rules, settings)
        {
            this.EnforcementMode = this.GetEnforcementState();
        }

        public override AppLockerRuleCollectionGeneratorBase CreateGenerator()
        {
            return new AppLockerExecutablesRuleCollectionGenerator(this.Rules, this.IsEnabled);
        }

        /// <summary>
        /// Enabled no matter what the settings hold; of these creators, only the DLL one reads this
        /// from the settings.
        /// </summary>
        protected override bool IsEnabled => true;

        protected override string EnforcementSettingName => "SystemConfiguration_AppLocker_State_Exe";
    }
}
