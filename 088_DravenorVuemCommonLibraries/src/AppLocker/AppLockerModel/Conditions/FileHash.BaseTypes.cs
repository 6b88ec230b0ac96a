using Dravenor.Vuem.Common.Libraries.AppLocker.AppLockerModel.Conditions;
using System.Runtime.Serialization;

namespace Dravenor.Vuem.Common.Libraries.AppLocker.AppLockerModel.Conditions
{
    public partial class FileHash : System.IEquatable<FileHash>, System.IComparable<FileHash>, IBulkDataProviderBase<FileHash>
    {
    }
}
