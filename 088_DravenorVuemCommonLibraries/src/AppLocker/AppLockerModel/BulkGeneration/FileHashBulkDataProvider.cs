/*
 * Binds FileHash to the generic DataRow builder so that a single file hash can be exposed as a
 * bulk-insert row.
 */
using Dravenor.Vuem.Common.Libraries.AppLocker.AppLockerModel.Conditions;

namespace Dravenor.Vuem.Common.Libraries.AppLocker.AppLockerModel.BulkGeneration
{
    public class FileHashBulkDataProvider : BulkDataProviderBase<FileHash>
    {
        public FileHashBulkDataProvider(FileHash type)
            : base(type)
        {
        }
    }
}
