/*
 * Maps a path condition between its WEM form, a plain path string, and its native form, which
 * wraps that string in a FilePath and gives it back through ToString.
 */
using Microsoft.Security.ApplicationId.PolicyManagement.PolicyModel;
using Dravenor.Vuem.Common.Libraries.AppLocker.AppLockerModel.Conditions;

namespace Dravenor.Vuem.Common.Libraries.AppLocker.Converters.Conditions
{
    public class AppLockerPathConditionConverter : IAppLockerConditionConverter<PathCondition, FilePathCondition>
    {
        public FilePathCondition ConvertToNative(PathCondition wemCondition)
        {
            return new FilePathCondition(new FilePath(wemCondition.Path));
        }

        public PathCondition ConvertToWem(FilePathCondition nativeCondition, long ruleId, bool isException)
        {
            // As with the other condition converters, the rule id and exception flag are supplied
            // by the caller.
            return new PathCondition(nativeCondition.Path.ToString(), isException) { IdRule = ruleId };
        }
    }
}
