/*
 * Gives FileHash a bulk data provider whose single-object base constructor rejects null and builds
 * one row.
 */
using Dravenor.Vuem.Common.Libraries.PrivilegeMgmt.PrivilegeMgmtModel.Conditions;

namespace Dravenor.Vuem.Common.Libraries.PrivilegeMgmt.PrivilegeMgmtModel.BulkGeneration
{
    public class FileHashBulkDataProvider : BulkDataProviderBase<FileHash>
    {
        public FileHashBulkDataProvider(FileHash type) : base(type)
        { }
    }
}
