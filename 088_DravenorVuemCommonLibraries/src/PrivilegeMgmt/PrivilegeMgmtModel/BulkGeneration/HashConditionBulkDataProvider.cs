/*
 * Gives HashCondition a bulk data provider. The base turns one non-null instance's DataMember
 * properties into a DataRow.
 */
using Dravenor.Vuem.Common.Libraries.PrivilegeMgmt.PrivilegeMgmtModel.Conditions;

namespace Dravenor.Vuem.Common.Libraries.PrivilegeMgmt.PrivilegeMgmtModel.BulkGeneration
{
    public class HashConditionBulkDataProvider : BulkDataProviderBase<HashCondition>
    {
        public HashConditionBulkDataProvider(HashCondition type) : base(type)
        { }
    }
}
