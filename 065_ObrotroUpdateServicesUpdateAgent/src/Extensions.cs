/*
 * Reads a named property from a PSObject, either typed or as text. It falls back to default (null
 * for strings) when the name is empty, the object or property is absent, or the value is null.
 */
using System.Management.Automation;

namespace Obrotro.UpdateServices.UpdateAgent
{
    internal static class Extensions
    {
        public static string GetPropertyValue(this PSObject pso, string property)
        {
            return GetPropertyValue<string>(pso, property);
        }

        public static T GetPropertyValue<T>(this PSObject pso, string property)
        {
            T tResult = default;

            if (!string.IsNullOrEmpty(property))
            {
                PSPropertyInfo psInfo = pso?.Properties[property];
                // The is-T test makes a value of another type yield default instead of throwing,
                // e.g. an int value read as string returns null.
                if ((psInfo != null) && (psInfo.Value != null) && (psInfo.Value is T))
                {
                    tResult = (T)psInfo.Value;
                }
            }

            return tResult;
        }

        public static string GetEnumValue(this PSObject pso, string property)
        {
            string sResult = null;

            if (!string.IsNullOrEmpty(property))
            {
                PSPropertyInfo psInfo = pso?.Properties[property];
                if ((psInfo != null) && (psInfo.Value != null))
                {
                    // Any value type is accepted here, so an enum property comes back as its
                    // member name.
                    sResult = psInfo.Value.ToString();
                }
            }

            return sResult;
        }
    }
}
