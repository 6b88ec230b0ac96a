using System;

namespace Obrotro.Xaxd.Utils
{
    /// <summary>
    /// The mostly complete implementation from here: https://github.com/open-telemetry/opentelemetry-dotnet/blob/dac0513e96d622fc51e6448c41518c124e8e8d1b/src/OpenTelemetry/Internal/ObjectExtensions.cs
    /// </summary>
    public static class ObjectToStandardizedStringConvertor
    {
        /// <summary>
        /// Produces culture-invariant text for log values; null becomes the literal "&lt;null&gt;"
        /// rather than an empty string.
        /// </summary>
        public static string ConvertObject(object value)
        {
            if (value == null)
            {
                return "<null>";
            }

            switch (value)
            {
                case DateTime dateTime:
                    // Unspecified times are treated as already UTC and only relabelled, not
                    // shifted; Local times are converted. For example, 10:00 Unspecified prints as
                    // 10:00Z.
                    return (dateTime.Kind switch
                    {
                        DateTimeKind.Utc => dateTime,
                        DateTimeKind.Unspecified => new DateTime(dateTime.Ticks, DateTimeKind.Utc),
                        _ => dateTime.ToUniversalTime(),
                    })
                        .ToString("O", System.Globalization.CultureInfo.InvariantCulture);
                case DateTimeOffset dateTimeOffset:
                    return dateTimeOffset.ToString("O", System.Globalization.CultureInfo.InvariantCulture);
                // "c" is the constant format, for example 1.02:03:04.5000000, and it does not vary
                // by culture.
                case TimeSpan timeSpan:
                    return timeSpan.ToString("c", System.Globalization.CultureInfo.InvariantCulture);
                case System.Enum e:
                    // Note: why not using enumValue.ToString()? Enum.ToString(String) has been found to be a significant overhead in the stringification path,
                    // especially when formatting flags. As well as enum values being strings with common use cases, this significantly increased the performance
                    // for flag combinations which have previously not been seen.
                    // The sentinel overhead of caching is considered less than the parsing overhead of the format if the value is already in the cache.
                    return EnumToStringCache.FormatGCache.FormatEnumValue(e);
                // Strings are returned as they are, and the caller escapes them.
                case string stringValue:
                    return stringValue;
                default:
                    // Everything else uses IFormattable or IConvertible with the invariant
                    // culture, so numbers never take culture-specific decimal separators.
                    return Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
            }
        }
    }
}
