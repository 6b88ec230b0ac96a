using System.Runtime.Serialization;

namespace Dravenor.Vuem.Common.Libraries.AppLocker.AppLockerModel.Conditions
{
    [DataContract]
    public partial class PublisherCondition : ConditionBase, System.ICloneable, IBulkDataProviderBase<PublisherCondition>
    {
    }
}
