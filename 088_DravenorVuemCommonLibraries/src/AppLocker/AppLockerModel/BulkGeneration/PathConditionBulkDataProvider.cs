/*
 * Binds PathCondition to the generic DataRow builder so that a single path condition can be
 * exposed as a bulk-insert row.
 */
using Dravenor.Vuem.Common.Libraries.AppLocker.AppLockerModel.Conditions;

namespace Dravenor.Vuem.Common.Libraries.AppLocker.AppLockerModel.BulkGeneration
{
    public class PathConditionBulkDataProvider : BulkDataProviderBase<PathCondition>
    {
        public PathConditionBulkDataProvider(PathCondition type)
            : base(type)
        {
        }
    }
}
