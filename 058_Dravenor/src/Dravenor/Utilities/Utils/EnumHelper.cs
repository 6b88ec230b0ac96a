using System;

namespace Dravenor.Utilities.Utils
{
    /// <summary>
    /// Typed enum parsing.
    /// </summary>
    public static class EnumHelper
    {
        /// <summary>
        /// Parses a member name (case-insensitive) or number; throws ArgumentException when the
        /// value names no member.
        /// </summary>
        public static T Parse<T>(string value) where T : struct
        {
            return (T)Enum.Parse(typeof(T), value, true);
        }
    }
}
