using System.Runtime.Serialization;

namespace Dravenor.Vuem.Common.Libraries.AppLocker.AppLockerModel.Conditions
{
    public partial class PublisherCondition : ConditionBase, System.ICloneable, IBulkDataProviderBase<PublisherCondition>
    {
    }
}
