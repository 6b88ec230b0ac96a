using System;
using System.Globalization;

namespace Obrotro.Diagnostics.CdfCaptureService.Utils
{
    internal static class CommandLineHelper
    {
        /// <summary>
        /// Tests whether the specified argument is a switch argument, which begins with a '-' or '/' character.
        /// </summary>
        public static bool IsSwitch(string arg)
        {
            if (arg == null) throw new ArgumentNullException("arg");
            return arg.StartsWith("-", StringComparison.OrdinalIgnoreCase)
                || arg.StartsWith("/", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Tests whether the specified argument matches a switch name.
        /// </summary>
        public static bool IsKeyword(string nakedArg, string switchName)
        {
            return IsKeyword(nakedArg, switchName, switchName.Length);
        }

        /// <summary>
        /// Prefix match: with minLength 1, "h", "he" and "help" all match "help", while "helpx" and
        /// "" do not. A minLength of 0 lets an empty switch match any name.
        /// </summary>
        public static bool IsKeyword(string nakedArg, string switchName, int minLength)
        {
            if (nakedArg == null) throw new ArgumentNullException("nakedArg");
            if (switchName == null) throw new ArgumentNullException("switchName");
            if (minLength > switchName.Length) throw new ArgumentException("minLength cannot be greater than the length of switchName", "minLength");

            // 1. If the input has more characters than the Switch Name does, no match is possible.
            if (nakedArg.Length > switchName.Length) return false;

            // 2. If the input is shorter than the MinimumLength parameter, no match is possible.
            int length = Math.Min(nakedArg.Length, switchName.Length);
            if (length < minLength) return false;
            return String.Compare(nakedArg, 0, switchName, 0, length, StringComparison.OrdinalIgnoreCase) == 0;
        }

        /// <summary>
        /// Returns a boolean indicating whether the argument list includes the specified switch name.
        /// </summary>
        public static bool HasSwitch(string[] arguments, string switchName)
        {
            if (arguments == null) throw new ArgumentNullException("arguments");
            if (switchName == null) throw new ArgumentNullException("switchName");
            return HasSwitch(arguments, switchName, switchName.Length);
        }

        /// <summary>
        /// Returns a boolean indicating whether the argument list includes the specified switch name.
        /// </summary>
        public static bool HasSwitch(string[] arguments, string switchName, int minLength)
        {
            if (arguments == null) throw new ArgumentNullException("arguments");
            if (switchName == null) throw new ArgumentNullException("switchName");
            if (minLength > switchName.Length) throw new ArgumentException("minLength cannot be greater than the length of switchName", "minLength");

            for (int i = 0; i < arguments.Length; i++)
            {
                string currentArg = arguments[i];
                if (IsSwitch(currentArg))
                {
                    // Only the first character is stripped, so "--help" becomes "-help" and does
                    // not match "help".
                    string nakedArg = currentArg.Substring(1);
                    if (IsKeyword(nakedArg, switchName, minLength)) return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the value provided for a switch (e.g. -f filename, /XF filename, -XFfilename) if the switch name matches the argument
        /// exactly. (Otherwise returns null.)
        /// </summary>
        public static string TryGetStringSwitchValue(string[] arguments, string switchName)
        {
            return TryGetStringSwitchValue(arguments, switchName, switchName.Length);
        }

        /// <summary>
        /// Returns the value provided for a switch (e.g. -f filename, /XF filename, -XFfilename) if the switch name matches the argument
        /// exactly. (Otherwise returns null.)
        /// </summary>
        public static string TryGetStringSwitchValue(string[] arguments, string switchName, int minLength)
        {
            if (arguments == null) throw new ArgumentNullException("arguments");
            if (switchName == null) throw new ArgumentNullException("switchName");
            if (minLength > switchName.Length) throw new ArgumentException("minLength cannot be greater than the length of switchName", "minLength");

            // Look for switch arguments on the command-line
            for (int i = 0; i < arguments.Length; i++)
            {
                string currentArg = arguments[i];
                if (IsSwitch(currentArg))
                {
                    // The first matching switch wins; later repeats of the same switch are
                    // ignored.
                    string value = TryGetStringSwitchValue(currentArg.Substring(1), switchName, minLength);
                    if (value != null) return value;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the value provided for a switch (e.g. -UseCredentials / -UseCredentials[+|-])
        /// if the switch name matches the argument exactly. (Otherwise the specified default value is returned.)
        /// </summary>
        public static bool TryGetBooleanSwitchValue(string[] arguments, string switchName, out bool boolValue, bool defaultValue)
        {
            return TryGetBooleanSwitchValue(arguments, switchName, switchName.Length, out boolValue, defaultValue);
        }

        /// <summary>
        /// Returns the value provided for a switch (e.g. -UseCredentials / -UseCredentials[+|-])
        /// if the switch name matches the argument exactly. (Otherwise the specified default value is returned.)
        /// </summary>
        public static bool TryGetBooleanSwitchValue(string[] arguments, string switchName, int minLength, out bool boolValue, bool defaultValue)
        {
            if (arguments == null) throw new ArgumentNullException("arguments");
            if (switchName == null) throw new ArgumentNullException("switchName");
            if (minLength > switchName.Length) throw new ArgumentException("minLength cannot be greater than the length of switchName", "minLength");

            // Look for switch arguments on the command-line
            for (int i = 0; i < arguments.Length; i++)
            {
                string currentArg = arguments[i];
                if (IsSwitch(currentArg))
                {
                    if (TryGetBooleanSwitchValue(currentArg.Substring(1), switchName, minLength, out boolValue, defaultValue))
                    {
                        return true;
                    }
                }
            }

            boolValue = defaultValue;
            return false;
        }

        /// <summary>
        /// Returns the value provided for a switch (e.g. -Interval hh:mm:ss / -Interval parameters / /Interval seconds)
        /// if the switch name matches the argument exactly. (Otherwise returns TimeSpan.Zero.)
        /// </summary>
        public static bool TryGetTimeSpanSwitchValue(string[] arguments, string switchName, out TimeSpan timeSpanValue)
        {
            return TryGetTimeSpanSwitchValue(arguments, switchName, switchName.Length, out timeSpanValue);
        }

        /// <summary>
        /// Returns the value provided for a switch (e.g. -Interval hh:mm:ss / -Interval parameters / /Interval seconds)
        /// if the switch name matches the argument exactly. (Otherwise returns TimeSpan.Zero.)
        /// </summary>
        public static bool TryGetTimeSpanSwitchValue(string[] arguments, string switchName, int minLength, out TimeSpan timeSpanValue)
        {
            if (arguments == null) throw new ArgumentNullException("arguments");
            if (switchName == null) throw new ArgumentNullException("switchName");
            if (minLength > switchName.Length) throw new ArgumentException("minLength cannot be greater than the length of switchName", "minLength");

            // Look for switch arguments on the command-line
            for (int i = 0; i < arguments.Length; i++)
            {
                string currentArg = arguments[i];
                if (IsSwitch(currentArg))
                {
                    if (TryGetTimeSpanSwitchValue(currentArg.Substring(1), switchName, minLength, out timeSpanValue))
                    {
                        return true;
                    }
                }
            }

            timeSpanValue = TimeSpan.Zero;
            return false;
        }

        #region naked argument methods

        /// <summary>
        /// Returns the value provided after '=' if the switch name matches the argument exactly. (Otherwise returns null.)
        /// The argument must already have the leading '-' or '/' stripped.
        /// </summary>
        public static string TryGetStringSwitchValue(string nakedArgWithValue, string switchName)
        {
            return TryGetStringSwitchValue(nakedArgWithValue, switchName, switchName.Length);
        }

        /// <summary>
        /// Returns the value provided after '=' if the switch name matches the argument exactly. (Otherwise returns null.)
        /// The argument must already have the leading '-' or '/' stripped.
        /// </summary>
        public static string TryGetStringSwitchValue(string nakedArgWithValue, string switchName, int minLength)
        {
            if (nakedArgWithValue == null) throw new ArgumentNullException("nakedArgWithValue");
            if (switchName == null) throw new ArgumentNullException("switchName");
            if (minLength > switchName.Length) throw new ArgumentException("minLength cannot be greater than the length of switchName", "minLength");

            // 1. Find the switch's value - if no explicit value given, the value is "".
            string argumentSwitch;
            int indexOfSeparator = nakedArgWithValue.IndexOf('=');
            // With no '=', the whole argument is the name and the returned value is "", which is
            // how a bare flag is distinguished from a non-match (null).
            if (indexOfSeparator == -1) indexOfSeparator = nakedArgWithValue.Length;

            // 2a. If the input has more characters than the Switch Name does, no match is possible.
            argumentSwitch = nakedArgWithValue.Substring(0, indexOfSeparator);
            if (argumentSwitch.Length > switchName.Length) return null;

            // 2b. If the input is shorter than the MinimumLength parameter, no match is possible.
            int length = Math.Min(argumentSwitch.Length, switchName.Length);
            if (length < minLength) return null;

            // 2c. Case insensitive comparison of strings
            if (String.Compare(argumentSwitch, 0, switchName, 0, length, StringComparison.OrdinalIgnoreCase) != 0)
            {
                return null;
            }

            // The value keeps everything after the first '=', including any further '='
            // characters. Min keeps "name=" from indexing past the end and yields "".
            return nakedArgWithValue.Substring(Math.Min(indexOfSeparator + 1, nakedArgWithValue.Length));
        }

        /// <summary>
        /// Returns the value provided for a switch (e.g. -UseCredentials / -UseCredentials[+|-])
        /// if the switch name matches the argument exactly. (Otherwise the specified default value is returned.)
        /// The argument must already have the leading '-' or '/' stripped.
        /// </summary>
        public static bool TryGetBooleanSwitchValue(string nakedArg, string switchName, out bool boolValue, bool defaultValue)
        {
            return TryGetBooleanSwitchValue(nakedArg, switchName, switchName.Length, out boolValue, defaultValue);
        }

        /// <summary>
        /// Returns the value provided for a switch (e.g. -UseCredentials / -UseCredentials[+|-])
        /// if the switch name matches the argument exactly. (Otherwise the specified default value is returned.)
        /// The argument must already have the leading '-' or '/' stripped.
        /// </summary>
        public static bool TryGetBooleanSwitchValue(string nakedArg, string switchName, int minLength, out bool boolValue, bool defaultValue)
        {
            string value;
            if ((value = TryGetStringSwitchValue(nakedArg, switchName, minLength)) != null)
            {
                // A bare switch or "name=" means true. Otherwise only "true"/"false" are accepted,
                // case-insensitively; anything else, including "+" or "-", makes Boolean.Parse
                // throw FormatException.
                boolValue = ((value.Length == 0) || Boolean.Parse(value));
                return true;
            }

            boolValue = defaultValue;
            return false;
        }

        /// <summary>
        /// Returns the value provided for a switch (e.g. -Interval hh:mm:ss / -Interval parameters / /Interval seconds)
        /// if the switch name matches the argument exactly. (Otherwise returns zero.)
        /// The argument must already have the leading '-' or '/' stripped.
        /// </summary>
        public static bool TryGetTimeSpanSwitchValue(string nakedArg, string switchName, out TimeSpan timeSpan)
        {
            return TryGetTimeSpanSwitchValue(nakedArg, switchName, switchName.Length, out timeSpan);
        }

        /// <summary>
        /// Returns the value provided for a switch (e.g. -Interval hh:mm:ss / -Interval parameters / /Interval seconds)
        /// if the switch name matches the argument exactly. (Otherwise returns TimeSpan.Zero.)
        /// The argument must already have the leading '-' or '/' stripped.
        /// </summary>
        public static bool TryGetTimeSpanSwitchValue(string nakedArg, string switchName, int minLength, out TimeSpan timeSpan)
        {
            string value;
            if ((value = TryGetStringSwitchValue(nakedArg, switchName, minLength)) != null)
            {
                // Values containing ':' are tried as a TimeSpan first. If that fails, the number
                // path below runs and, since such text rarely parses as a double, it usually
                // throws.
                if (value.IndexOf(':') >= 0)
                {
                    // Try parsing into TimeSpan format
                    if (TimeSpan.TryParse(value, out timeSpan))
                    {
                        return true;
                    }
                }
                double doubleValue;
                // Parsing uses the current culture, so "1.5" may fail on systems using a comma
                // decimal. An empty value also fails here and throws.
                if (Double.TryParse(value, out doubleValue))
                {
                    // Try parsing into a single-valued TimeSpan format
                    timeSpan = TimeSpan.FromSeconds(doubleValue);
                    return true;
                }
                else
                {
                    throw new ArgumentException(string.Format(CultureInfo.CurrentCulture,
                        "Failed to parse TimeSpan from: [SwitchName=\"{0}\", Value=\"{1}\"]", switchName, value));
                }
            }

            timeSpan = TimeSpan.Zero;
            return false;
        }

        #endregion naked argument methods
    }

    [Serializable]
    internal class CommandLine
    {
        /// <summary>
        /// Both are hard-wired to false, and no switch sets them.
        /// </summary>
        public bool IsDebug => false;

        public bool IsAttachDebugger => false;

        public bool IsHelp { get; private set; }

        #region methods

        public virtual void ProcessArgs(string[] arguments)
        {
            for (int i = 0; i < arguments.Length; i++)
            {
                string currentArg = arguments[i];
                if (CommandLineHelper.IsSwitch(currentArg))
                {
                    string nakedArg = currentArg.Substring(1);
                    ProcessSwitch(nakedArg);
                }
                else
                {
                    ProcessArg(currentArg);
                }
            }
        }

        /// <summary>
        /// This method is called for regular arguments (e.g. /CreateLog DoctorFoo)
        /// </summary>
        /// <returns>Returns true if the argument was processed</returns>
        protected virtual bool ProcessArg(string arg)
        {
            return false;
        }

        /// <summary>
        /// This method is called for switch arguments (e.g. /LogFile MyLogFile.xml)
        /// </summary>
        /// <returns>Returns true if the argument was processed</returns>
        protected virtual bool ProcessSwitch(string nakedArg)
        {
            // Accepts "h" through "help" in any case, and exactly "?".
            if (CommandLineHelper.IsKeyword(nakedArg, "help", 1) || CommandLineHelper.IsKeyword(nakedArg, "?"))
            {
                IsHelp = true;
            }
            else
            {
                return false;
            }

            return true;
        }

        #endregion methods
    }
}
