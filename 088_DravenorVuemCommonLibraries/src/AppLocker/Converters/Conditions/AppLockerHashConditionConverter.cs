/*
 * Copies hash conditions between the WEM model and the native AppLocker model one hash entry at a
 * time, keeping each hash's data, type, source file name and source file length.
 */
using Microsoft.Security.ApplicationId.PolicyManagement.PolicyModel;
using Dravenor.Vuem.Common.Libraries.AppLocker.AppLockerModel.Conditions;
using System.Linq;

namespace Dravenor.Vuem.Common.Libraries.AppLocker.Converters.Conditions
{
    public class AppLockerHashConditionConverter : IAppLockerConditionConverter<HashCondition, FileHashCondition>
    {
        public FileHashCondition ConvertToNative(HashCondition wemCondition)
        {
            FileHashCondition fileHashCondition = new FileHashCondition();

            // FileHash is named in full because both imported namespaces declare a type of that
            // name, and without the prefix the reference would be ambiguous.
            wemCondition.Hashes
                .ForEach(hash => fileHashCondition.Hashes.Add(new global::Microsoft.Security.ApplicationId.PolicyManagement.PolicyModel.FileHash(hash.Data, hash.Type, hash.SourceFileName, hash.SourceFileLength)));

            return fileHashCondition;
        }

        public HashCondition ConvertToWem(FileHashCondition nativeCondition, long ruleId, bool isException)
        {
            // The exception flag and rule id come from the caller, not from the native condition.
            return new HashCondition(isException)
            {
                IdRule = ruleId,
                Hashes = nativeCondition.Hashes.Select(fileHash => new AppLockerModel.Conditions.FileHash(fileHash.Value, fileHash.HashType, fileHash.SourceFileName, fileHash.SourceFileLength)).ToList()
            };
        }
    }
}
