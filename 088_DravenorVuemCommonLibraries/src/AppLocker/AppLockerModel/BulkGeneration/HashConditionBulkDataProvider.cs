/*
 * Binds HashCondition to the generic DataRow builder so that a single hash condition can be
 * exposed as a bulk-insert row.
 */
using Dravenor.Vuem.Common.Libraries.AppLocker.AppLockerModel.Conditions;

namespace Dravenor.Vuem.Common.Libraries.AppLocker.AppLockerModel.BulkGeneration
{
    public class HashConditionBulkDataProvider : BulkDataProviderBase<HashCondition>
    {
        public HashConditionBulkDataProvider(HashCondition type)
            : base(type)
        {
        }
    }
}
