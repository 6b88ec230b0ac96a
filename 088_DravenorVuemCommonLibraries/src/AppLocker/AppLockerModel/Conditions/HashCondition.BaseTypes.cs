using System.Runtime.Serialization;

namespace Dravenor.Vuem.Common.Libraries.AppLocker.AppLockerModel.Conditions
{
    public partial class HashCondition : ConditionBase, System.ICloneable, IBulkDataProviderBase<HashCondition>
    {
    }
}
