/*
 * Declares conversion of a whole native AppLocker policy into a sequence of model rules, and of
 * such a sequence back into one policy.
 */
using Microsoft.Security.ApplicationId.PolicyManagement.PolicyModel;
using Dravenor.Vuem.Common.Libraries.AppLocker.AppLockerModel.Rules;
using System.Collections.Generic;

namespace Dravenor.Vuem.Common.Libraries.AppLocker.Converters
{
    public interface IAppLockerConverter
    {
        IEnumerable<WemAppLockerRule> Convert(AppLockerPolicy policy);

        AppLockerPolicy Convert(IEnumerable<WemAppLockerRule> wemAppLockerRules);
    }
}
