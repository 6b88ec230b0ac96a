/*
 * Lets an object return a BulkDataProviderBase over its own type through GetDataTable.
 */
using Dravenor.Vuem.Common.Libraries.AppLocker.AppLockerModel.BulkGeneration;

namespace Dravenor.Vuem.Common.Libraries.AppLocker
{
    public interface IBulkDataProviderBase<T>
    {
        BulkDataProviderBase<T> GetDataTable();
    }
}
