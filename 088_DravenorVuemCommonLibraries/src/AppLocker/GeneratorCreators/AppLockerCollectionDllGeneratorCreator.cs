/*
 * Supplies the DLL collection generator, taking the enforcement mode from the
 * SystemConfiguration_AppLocker_State_Dll setting. Unlike the other collections, this one also
 * reads from the settings whether the generator is enabled.
 */
using System.Linq;
using Dravenor.Vuem.Common.Libraries.AppLocker.AppLockerModel.Rules;
using Dravenor.Vuem.Common.Libraries.AppLocker.AppLockerModel.Settings;
using Dravenor.Vuem.Common.Libraries.AppLocker.RuleGenerators;
namespace Dravenor.Vuem.Common.Libraries.AppLocker.GeneratorCreators
{
    public sealed class AppLockerCollectionDllGeneratorCreator : AppLockerCollectionGeneratorCreatorBase
    {
        public AppLockerCollectionDllGeneratorCreator(System.Collections.Generic.IList<WemAppLockerRule> rules, System.Collections.Generic.IList<WemAppLockerSetting> settings)
            : base(rules, settings)
        {
            this.EnforcementMode = this.GetEnforcementState();
        }

        public override AppLockerRuleCollectionGeneratorBase CreateGenerator()
        {
            return new AppLockerDllRuleCollectionGenerator(this.Rules, this.IsEnabled);
        }

        protected override bool IsEnabled
        {
            get
            {
                // Names are compared with ==, so case matters here, unlike the base lookup; two
                // settings with this name make SingleOrDefault throw.
                var index = this.Settings.SingleOrDefault(t => t.Setting == CollectionEnforcementSettingName.Dll);
                // The collection is enabled only when the stored string exactly equals the decimal
                // form of RuleCollectionEnforcementState.Enabled; a missing setting or any other
                // text, padded text included, gives false.
                return index != null && string.Equals(index.Value, ((int)RuleCollectionEnforcementState.Enabled).ToString());
            }
        }

        protected override string EnforcementSettingName => "SystemConfiguration_AppLocker_State_Dll";
    }
}
