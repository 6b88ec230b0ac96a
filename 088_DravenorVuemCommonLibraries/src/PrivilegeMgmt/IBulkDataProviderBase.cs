/*
 * Lets an object return this namespace's BulkDataProviderBase over its own type through
 * GetDataTable.
 */
using Dravenor.Vuem.Common.Libraries.PrivilegeMgmt.PrivilegeMgmtModel.BulkGeneration;

namespace Dravenor.Vuem.Common.Libraries.PrivilegeMgmt
{
    public interface IBulkDataProviderBase<T>
    {
        BulkDataProviderBase<T> GetDataTable();
    }
}
