/*
 * Base for the rule converters that creates one path, one publisher and one hash condition
 * converter per instance in its constructor, so each derived rule converter reaches them through
 * these read-only fields without building its own.
 */
using Dravenor.Vuem.Common.Libraries.AppLocker.Converters.Conditions;

namespace Dravenor.Vuem.Common.Libraries.AppLocker.Converters.Rules
{
    public class AppLockerRuleConverterBase
    {
        protected readonly AppLockerPathConditionConverter PathConditionConverter;
        protected readonly AppLockerPublisherConditionConverter PublisherConditionConverter;
        protected readonly AppLockerHashConditionConverter HashConditionConverter;

        protected AppLockerRuleConverterBase()
        {
            PathConditionConverter = new AppLockerPathConditionConverter();
            PublisherConditionConverter = new AppLockerPublisherConditionConverter();
            HashConditionConverter = new AppLockerHashConditionConverter();
        }
    }
}
