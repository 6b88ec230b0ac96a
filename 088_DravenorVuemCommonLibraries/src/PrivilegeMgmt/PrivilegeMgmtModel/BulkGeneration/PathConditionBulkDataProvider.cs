/*
 * Wraps one PathCondition in a bulk data provider, so the base reflects its DataMember properties
 * into a single DataRow.
 */
using Dravenor.Vuem.Common.Libraries.PrivilegeMgmt.PrivilegeMgmtModel.Conditions;

namespace Dravenor.Vuem.Common.Libraries.PrivilegeMgmt.PrivilegeMgmtModel.BulkGeneration
{
    public class PathConditionBulkDataProvider : BulkDataProviderBase<PathCondition>
    {
        public PathConditionBulkDataProvider(PathCondition type) : base(type)
        { }
    }
}
