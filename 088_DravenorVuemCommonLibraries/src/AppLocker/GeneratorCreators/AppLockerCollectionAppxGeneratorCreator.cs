/*
 * Supplies the Appx collection generator, taking its enforcement mode from the setting named
 * SystemConfiguration_AppLocker_State_Appx and always reporting the collection as enabled.
 */
using Dravenor.Vuem.Common.Libraries.AppLocker.AppLockerModel.Rules;
using Dravenor.Vuem.Common.Libraries.AppLocker.AppLockerModel.Settings;
using Dravenor.Vuem.Common.Libraries.AppLocker.RuleGenerators;
namespace Dravenor.Vuem.Common.Libraries.AppLocker.GeneratorCreators
{
    public sealed class AppLockerCollectionAppxGeneratorCreator : AppLockerCollectionGeneratorCreatorBase
    {
        public AppLockerCollectionAppxGeneratorCreator(System.Collections.Generic.IList<WemAppLockerRule> rules, System.Collections.Generic.IList<WemAppLockerSetting> settings)
            : base(rules, settings)
        {
            this.EnforcementMode = this.GetEnforcementState();
        }

        public override AppLockerRuleCollectionGeneratorBase CreateGenerator()
        {
            // The generator receives the creator's rule list as given, unfiltered, together with
            // IsEnabled, which is always true here.
            return new AppLockerAppxRuleCollectionGenerator(this.Rules, this.IsEnabled);
        }

        protected override bool IsEnabled => true;

        protected override string EnforcementSettingName => "SystemConfiguration_AppLocker_State_Appx";
    }
}
