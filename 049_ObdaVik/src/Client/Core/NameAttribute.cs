using System;
using System.Linq;
using System.Reflection;

namespace ShareFile.Client.Core.Services.Analytics
{
    /// <summary>
    /// Gives an enum value the name under which it is reported.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class NameAttribute : Attribute
    {
        public string Name { get; }

        public NameAttribute(string name)
        {
            Name = name;
        }

        /// <summary>
        /// Returns the Name given to the enum value, or defaultName when it has none.
        /// </summary>
        public static string ReadName(Enum value, string defaultName)
        {
            var field = value.GetType().GetField(value.ToString());
            return field?.GetCustomAttributes<NameAttribute>(false).FirstOrDefault()?.Name ?? defaultName;
        }
    }
}
