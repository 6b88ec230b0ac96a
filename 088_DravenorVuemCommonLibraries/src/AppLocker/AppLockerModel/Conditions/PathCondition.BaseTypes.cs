using System.Runtime.Serialization;

namespace Dravenor.Vuem.Common.Libraries.AppLocker.AppLockerModel.Conditions
{
    public partial class PathCondition : ConditionBase, System.ICloneable, IBulkDataProviderBase<PathCondition>
    {
    }

}
