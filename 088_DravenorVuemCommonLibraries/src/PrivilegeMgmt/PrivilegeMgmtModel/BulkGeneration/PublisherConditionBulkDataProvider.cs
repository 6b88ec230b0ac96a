/*
 * Wraps one PublisherCondition in a bulk data provider, so the base reflects its DataMember
 * properties into a single DataRow.
 */
using Dravenor.Vuem.Common.Libraries.PrivilegeMgmt.PrivilegeMgmtModel.Conditions;

namespace Dravenor.Vuem.Common.Libraries.PrivilegeMgmt.PrivilegeMgmtModel.BulkGeneration
{
    public class PublisherConditionBulkDataProvider : BulkDataProviderBase<PublisherCondition>
    {
        public PublisherConditionBulkDataProvider(PublisherCondition type) : base(type)
        { }
    }
}
