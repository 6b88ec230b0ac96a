/*
 * Declares a converter for one kind of rule, between a model rule type and a native rule type;
 * RuleType reports which kind an implementation handles.
 */
using Microsoft.Security.ApplicationId.PolicyManagement.PolicyModel;
using Dravenor.Vuem.Common.Libraries.AppLocker.AppLockerModel.Rules;

namespace Dravenor.Vuem.Common.Libraries.AppLocker.Converters.Rules
{
    public interface IAppLockerRuleConverter<TWemRule, TNativeRule>
        where TWemRule : WemAppLockerRule
        where TNativeRule : AppLockerRule
    {
        RuleType RuleType { get; }

        TNativeRule ConvertToNative(TWemRule wemRule);

        TWemRule ConvertToWem(TNativeRule nativeRule);
    }
}
