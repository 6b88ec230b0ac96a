using Dravenor.Vuem.Common.Libraries.PrivilegeMgmt;
using Dravenor.Vuem.Common.Libraries.PrivilegeMgmt.PrivilegeMgmtModel.Conditions;
using System.Runtime.Serialization;

namespace Dravenor.Vuem.Common.Libraries.PrivilegeMgmt.PrivilegeMgmtModel.Conditions
{
    public partial class FileHash : System.IEquatable<FileHash>, System.IComparable<FileHash>, IBulkDataProviderBase<FileHash>
    {
    }
}
