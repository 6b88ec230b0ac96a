/*
 * Maps publisher conditions between WEM and native form. Publisher, product and file name carry
 * over, and the version range is split into low and high sections that the WEM side holds as
 * strings.
 */
using Microsoft.Security.ApplicationId.PolicyManagement.PolicyModel;
using Dravenor.Vuem.Common.Libraries.AppLocker.AppLockerModel.Conditions;

namespace Dravenor.Vuem.Common.Libraries.AppLocker.Converters.Conditions
{
    public class AppLockerPublisherConditionConverter : IAppLockerConditionConverter<PublisherCondition, FilePublisherCondition>
    {
        public FilePublisherCondition ConvertToNative(PublisherCondition wemCondition)
        {
            // Both section strings are parsed by FileVersion to build the native version range.
            return new FilePublisherCondition(wemCondition.Publisher, wemCondition.Product, wemCondition.FileName,
                new FileVersionRange(new FileVersion(wemCondition.LowSection), new FileVersion(wemCondition.HighSection)));
        }

        public PublisherCondition ConvertToWem(FilePublisherCondition nativeCondition, long ruleId, bool isException)
        {
            return new PublisherCondition(isException)
            {
                IdRule = ruleId,
                Publisher = nativeCondition.PublisherName,
                Product = nativeCondition.ProductName,
                FileName = nativeCondition.BinaryName,
                FilePath = nativeCondition.BinaryName,
                LowSection = (nativeCondition.BinaryVersionRange.LowSection != null) ? nativeCondition.BinaryVersionRange.LowSection.ToString() : "*",
                HighSection = (nativeCondition.BinaryVersionRange.HighSection != null) ? nativeCondition.BinaryVersionRange.HighSection.ToString() : "*"
            };
        }
    }
}
