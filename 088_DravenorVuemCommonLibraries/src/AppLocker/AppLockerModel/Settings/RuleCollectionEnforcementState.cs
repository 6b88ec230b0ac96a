/*
 * Gives each enforcement mode display text through Description; Enforce (1) is shown as On.
 */
using System.ComponentModel;

namespace Dravenor.Vuem.Common.Libraries.AppLocker.AppLockerModel.Settings
{
    public enum RuleCollectionEnforcementState
    {
        [Description("Off")]
        Off = 0,
        [Description("On")]
        Enforce = 1,
        [Description("Audit")]
        Audit = 2
    }
}
