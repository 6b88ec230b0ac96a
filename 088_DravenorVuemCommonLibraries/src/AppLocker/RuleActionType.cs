/*
 * Whether a rule allows or denies: Allow is 0, Deny is 1.
 */
namespace Dravenor.Vuem.Common.Libraries.AppLocker
{
    public enum RuleActionType : int
    {
        Allow,
        Deny
    }
}
