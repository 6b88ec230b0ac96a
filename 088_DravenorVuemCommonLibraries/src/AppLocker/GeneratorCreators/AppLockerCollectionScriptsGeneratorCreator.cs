/*
 * Supplies the scripts collection generator, taking its enforcement mode from the
 * SystemConfiguration_AppLocker_State_Script setting and always reporting the collection as
 * enabled.
 */
using Dravenor.Vuem.Common.Libraries.AppLocker.AppLockerModel.Rules;
using Dravenor.Vuem.Common.Libraries.AppLocker.AppLockerModel.Settings;
using Dravenor.Vuem.Common.Libraries.AppLocker.RuleGenerators;
namespace Dravenor.Vuem.Common.Libraries.AppLocker.GeneratorCreators
{

    public sealed class AppLockerCollectionScriptsGeneratorCreator : AppLockerCollectionGeneratorCreatorBase
    {
        public AppLockerCollectionScriptsGeneratorCreator(System.Collections.Generic.IList<WemAppLockerRule> rules, System.Collections.Generic.IList<WemAppLockerSetting> settings)
            : base(rules, settings)
        {
            this.EnforcementMode = this.GetEnforcementState();
        }

        public override AppLockerRuleCollectionGeneratorBase CreateGenerator()
        {
            // The whole rule list passes through unfiltered; IsEnabled is fixed to true for this
            // collection.
            return new AppLockerScriptsRuleCollectionGenerator(this.Rules, this.IsEnabled);
        }

        protected override bool IsEnabled => true;

        protected override string EnforcementSettingName => "SystemConfiguration_AppLocker_State_Script"; 
    }
}
