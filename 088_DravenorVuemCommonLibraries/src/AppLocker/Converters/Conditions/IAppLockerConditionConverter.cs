/*
 * Declares a two-way mapping between one model condition type and one native policy condition
 * type; converting to the model also needs the owning rule's id and whether the condition is an
 * exception.
 */
using Microsoft.Security.ApplicationId.PolicyManagement.PolicyModel;
using Dravenor.Vuem.Common.Libraries.AppLocker.AppLockerModel.Conditions;

namespace Dravenor.Vuem.Common.Libraries.AppLocker.Converters.Conditions
{
    public interface IAppLockerConditionConverter<TWemCondition, TNativeCondition>
        where TWemCondition : ConditionBase
        where TNativeCondition : RuleCondition
    {
        TNativeCondition ConvertToNative(TWemCondition wemCondition);

        TWemCondition ConvertToWem(TNativeCondition nativeCondition, long ruleId, bool isException);
    }
}
