/*
 * Binds WemAppLockerRule to the generic DataRow builder. It accepts either a single rule or a
 * collection of rules, producing one row per rule.
 */
using System.Collections.Generic;
using Dravenor.Vuem.Common.Libraries.AppLocker.AppLockerModel.Rules;

namespace Dravenor.Vuem.Common.Libraries.AppLocker.AppLockerModel.BulkGeneration
{
    public class WemAppLockerBulkDataProvider : BulkDataProviderBase<WemAppLockerRule>
    {
        public WemAppLockerBulkDataProvider(WemAppLockerRule type)
            : base(type)
        {
        }

        public WemAppLockerBulkDataProvider(ICollection<WemAppLockerRule> types)
            : base(types)
        {
        }
    }
}
