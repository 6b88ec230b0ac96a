/*
 * Binds PublisherCondition to the generic DataRow builder so that a single publisher condition
 * becomes a bulk-insert row.
 */
using Dravenor.Vuem.Common.Libraries.AppLocker.AppLockerModel.Conditions;

namespace Dravenor.Vuem.Common.Libraries.AppLocker.AppLockerModel.BulkGeneration
{
    public class PublisherConditionBulkDataProvider : BulkDataProviderBase<PublisherCondition>
    {
        public PublisherConditionBulkDataProvider(PublisherCondition type)
            : base(type)
        {
        }
    }
}
