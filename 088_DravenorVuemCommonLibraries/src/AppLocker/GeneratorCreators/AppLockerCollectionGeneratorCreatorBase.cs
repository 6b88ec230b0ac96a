/*
 * Holds a collection's rules and settings and derives its enforcement mode from the one setting
 * whose name matches the subclass's EnforcementSettingName. Subclasses supply that name, an
 * IsEnabled flag and CreateGenerator, which builds the generator for their collection type.
 */
using Dravenor.Vuem.Common.Libraries.AppLocker.AppLockerModel.Rules;
using Dravenor.Vuem.Common.Libraries.AppLocker.AppLockerModel.Settings;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dravenor.Vuem.Common.Libraries.AppLocker.GeneratorCreators
{
    public abstract class AppLockerCollectionGeneratorCreatorBase
    {
        protected IList<WemAppLockerRule> Rules;

        protected IList<WemAppLockerSetting> Settings;

        public RuleCollectionEnforcementState EnforcementMode;

        protected AppLockerCollectionGeneratorCreatorBase(IList<WemAppLockerRule> rules, IList<WemAppLockerSetting> settings)
        {
            this.Rules = rules;
            this.Settings = settings;
            // Runs before the derived constructor body, so EnforcementSettingName overrides must
            // not depend on fields of the derived class.
            this.EnforcementMode = this.GetEnforcementState();
        }

        public abstract RuleGenerators.AppLockerRuleCollectionGeneratorBase CreateGenerator();

        protected RuleCollectionEnforcementState GetEnforcementState()
        {
            // Names are matched ignoring case; a second matching setting makes SingleOrDefault
            // throw, and a missing one gives Off below.
            var setting = this.Settings.SingleOrDefault(IsEnforcementSetting);
            if (setting == null)
            {
                return RuleCollectionEnforcementState.Off;
            }
            // Any integer is cast without a range check, while text that does not parse, such as
            // "abc", falls back to Off.
            if (int.TryParse(setting.Value, out int value))
            {
                return (RuleCollectionEnforcementState)value;
            }
            return RuleCollectionEnforcementState.Off;
        }

        private bool IsEnforcementSetting(WemAppLockerSetting setting)
        {
            return string.Equals(setting.Setting, EnforcementSettingName, StringComparison.OrdinalIgnoreCase);
        }

        protected abstract bool IsEnabled { get; }

        protected abstract string EnforcementSettingName { get; }
    }
}
