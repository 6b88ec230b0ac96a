using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Dravenor.Vuem.Agent.Libraries.Tasks.Executors
{
    /// <summary>
    /// Checks the executors run on configured names, paths and urls before they are used in
    /// shortcuts, and the printer name match of the printers self-service.
    /// </summary>
    internal static class StringExtensions
    {
        private static readonly char[] ShellMetaChars = { '"', '<', '>', '|', '\r', '\n', '\0' };

        /// <summary>
        /// A shortcut display name: not empty and without characters a file name can't hold.
        /// </summary>
        internal static bool IsFileNameSafe(this string value)
        {
            return !string.IsNullOrWhiteSpace(value) && value.IndexOfAny(Path.GetInvalidFileNameChars()) < 0;
        }

        /// <summary>
        /// A folder below a known root (start menu sub folder): relative and not climbing out of it.
        /// </summary>
        internal static bool IsPartialPathNameSafe(this string value)
        {
            if (string.IsNullOrEmpty(value))
                return true;

            return value.IndexOfAny(Path.GetInvalidPathChars()) < 0 && value.IndexOfAny(ShellMetaChars) < 0 && !Path.IsPathRooted(value) &&
                   !value.Split('\\', '/').Any(p => p == "..");
        }

        /// <summary>
        /// An optional folder path (working directory).
        /// </summary>
        internal static bool IsFullPathNameSafe(this string value)
        {
            return string.IsNullOrEmpty(value) || (value.IndexOfAny(Path.GetInvalidPathChars()) < 0 && value.IndexOfAny(ShellMetaChars) < 0);
        }

        /// <summary>
        /// A program to start: given, and a valid path without shell redirection characters.
        /// </summary>
        internal static bool IsProcessNameSafe(this string value)
        {
            return !string.IsNullOrWhiteSpace(value) && value.IndexOfAny(Path.GetInvalidPathChars()) < 0 && value.IndexOfAny(ShellMetaChars) < 0;
        }

        internal static bool IsStoreURLSafe(this string value)
        {
            return !string.IsNullOrWhiteSpace(value) && value.IndexOfAny(ShellMetaChars) < 0;
        }

        internal static bool IsUrlNameSafe(this string value)
        {
            return !string.IsNullOrWhiteSpace(value) && value.IndexOfAny(ShellMetaChars) < 0 && !value.Any(char.IsWhiteSpace);
        }

        internal static bool IsValidAbsoluteUrl(this string value)
        {
            Uri uri;
            return Uri.TryCreate(value, UriKind.Absolute, out uri);
        }

        /// <summary>
        /// True when the printer name holds the fragment (ignoring case) and matches the pattern
        /// the fragment was taken with.
        /// </summary>
        internal static bool IsMatchingPrinter(this string printerName, string fragment, string matchType)
        {
            if (printerName.IndexOf(fragment ?? string.Empty, StringComparison.OrdinalIgnoreCase) < 0)
                return false;

            return string.IsNullOrEmpty(matchType) || Regex.IsMatch(printerName, matchType, RegexOptions.IgnoreCase);
        }
    }
}
