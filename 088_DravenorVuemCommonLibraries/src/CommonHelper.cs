/*
 * Reports whether a string contains any of a fixed set of percent-delimited tokens, matched
 * case-insensitively, and returns true on the first one found.
 */
using System.Text.RegularExpressions;

namespace Dravenor.Vuem.Common.Libraries
{
    public static class CommonHelper
    {
        /// <summary>
        /// Determines weather or not the given string contains a dynamic token.
        /// </summary>
        /// <param name="strValue">The string to examine.</param>
        /// <returns>[true] if the given string is a dynamic token.</returns>
        public static bool ContainsDynamicToken(string strValue)
        {
            // The patterns are unanchored, so a token anywhere counts; for example "C:\%date%\log"
            // matches. Regex.Match throws ArgumentNullException when strValue is null.
            if (Regex.Match(strValue, @"%Date%", RegexOptions.IgnoreCase).Success)
            {
                return true;
            }

            if (Regex.Match(strValue, @"%FileName%", RegexOptions.IgnoreCase).Success)
            {
                return true;
            }

            // The Registry_ and EnvVar_ forms accept any run of characters other than %, including
            // an empty one, so "%Registry_%" counts as a token.
            if (Regex.Match(strValue, @"%Registry_([^%]*)%", RegexOptions.IgnoreCase).Success)
            {
                return true;
            }

            if (Regex.Match(strValue, @"%EnvVar_([^%]*)%", RegexOptions.IgnoreCase).Success)
            {
                return true;
            }

            if (Regex.Match(strValue, @"%FolderName%", RegexOptions.IgnoreCase).Success)
            {
                return true;
            }

            if (Regex.Match(strValue, @"%folderpath%", RegexOptions.IgnoreCase).Success)
            {
                return true;
            }

            if (Regex.Match(strValue, @"%partialfilename%", RegexOptions.IgnoreCase).Success)
            {
                return true;
            }

            // Reached only when no pattern matched, for example "%Foo%" or a string with no
            // percent signs at all.
            return false;
        }
    }
}
