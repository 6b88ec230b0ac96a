using System;
using System.Collections.Concurrent;

namespace Obrotro.Xaxd.Utils
{
    /// <summary>
    /// String cache for enum values in common formats.
    ///
    /// Enum.ToString(String) has been found to be a significant overhead in the stringification path, especially when formatting flags or integers, given the need to parse the format on each execution.
    /// As well as enum values being strings with common use cases, this significantly increased the performance for flag combinations which have previously not been seen.
    /// The sentinel overhead of caching is considered less than the parsing overhead of the format if the value is already in the cache.
    ///
    /// As enum values are keys, no upper limit is placed and it's possible for this dictionary to create memory pressure during large evaluations.
    /// This approach shifts the memory pressure from allocation of garbage to allocation of dictionary overheads; enum stringification will no longer trigger GC.
    /// </summary>
    public sealed class EnumToStringCache
    {
        /// <summary>
        /// Default format "G"
        /// </summary>
        public static readonly EnumToStringCache FormatGCache = new EnumToStringCache("G");

        /// <summary>
        /// Decimal format "D"
        /// </summary>
        public static readonly EnumToStringCache FormatDCache = new EnumToStringCache("D");

        /// <summary>
        /// Hexadecimal number format "X"
        /// </summary>
        public static readonly EnumToStringCache FormatXCache = new EnumToStringCache("X");

        /// <summary>
        /// Flags format "F"
        /// </summary>
        public static readonly EnumToStringCache FormatFCache = new EnumToStringCache("F");

        /// <summary>
        /// Keys are boxed enum values, so equality includes the enum type; two enums that share an
        /// underlying number are cached separately. Entries are never evicted.
        /// </summary>
        private readonly ConcurrentDictionary<System.Enum, string> m_enumStringCache = new ConcurrentDictionary<System.Enum, string>();
        private readonly Func<System.Enum, string> m_enumFormattingFunc;

        /// <summary>
        /// Instances are created only for the four static formats, so each cache holds strings for
        /// exactly one format specifier.
        /// </summary>
        private EnumToStringCache(string formatSpecifier)
        {
            // The delegate is built once and reused, so GetOrAdd allocates no closure per call.
            m_enumFormattingFunc = key => key.ToString(formatSpecifier);
        }

        /// <summary>
        /// Get the string representation of a value
        /// </summary>
        /// <param name="enumValue">enum value to format</param>
        /// <returns>‘enumValue’ as a string</returns>
        public string FormatEnumValue(System.Enum enumValue)
        {
            // Under contention the factory may run more than once for the same key, but only one
            // result is stored and every caller gets that stored string.
            return m_enumStringCache.GetOrAdd(enumValue, m_enumFormattingFunc);
        }
    }
}
