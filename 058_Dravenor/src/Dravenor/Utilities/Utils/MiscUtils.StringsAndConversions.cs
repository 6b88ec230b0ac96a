using System;
using System.Collections;
using System.Diagnostics;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;

namespace Dravenor.Utilities.Utils
{
    public static partial class MiscUtils
    {
        private static readonly Random Random = new Random();

        /// <summary>
        /// "Class.Method" of the caller, skipFrames frames further up the stack.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetCodePath(int skipFrames = 0)
        {
            var method = new StackFrame(1 + skipFrames, false).GetMethod();
            return method == null ? string.Empty : $"{method.DeclaringType?.Name}.{method.Name}";
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetCodePath(string typeName)
        {
            return $"{typeName}.{new StackFrame(1, false).GetMethod()?.Name}";
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetFuncName()
        {
            return new StackFrame(1, false).GetMethod()?.Name ?? string.Empty;
        }

        /// <summary>
        /// A fixed function name given by the caller, used as the log source instead of the current code path.
        /// </summary>
        public static string GetFuncName(string funcName)
        {
            return funcName;
        }

        public static bool IntToBool(this int value)
        {
            return value != 0;
        }

        public static int BoolToInt(this bool value)
        {
            return value ? 1 : 0;
        }

        /// <summary>
        /// "1", "true" (any case) and other non-zero numbers are true; anything else is false.
        /// </summary>
        public static bool StringToBool(string value)
        {
            value = value?.Trim();
            if (int.TryParse(value, out var number)) return number != 0;
            return bool.TryParse(value, out var result) && result;
        }

        public static string Left(string value, int length)
        {
            if (string.IsNullOrEmpty(value) || length <= 0) return string.Empty;
            return length >= value.Length ? value : value.Substring(0, length);
        }

        public static string Right(string value, int length)
        {
            if (string.IsNullOrEmpty(value) || length <= 0) return string.Empty;
            return length >= value.Length ? value : value.Substring(value.Length - length);
        }

        /// <summary>
        /// The rest of the string from the zero-based start.
        /// </summary>
        public static string Mid(string value, int start)
        {
            if (string.IsNullOrEmpty(value) || start >= value.Length) return string.Empty;
            return value.Substring(Math.Max(start, 0));
        }

        public static string Mid(string value, int start, int length)
        {
            return Left(Mid(value, start), length);
        }

        /// <summary>
        /// Removes the last length characters.
        /// </summary>
        public static string Truncate(string value, int length)
        {
            if (string.IsNullOrEmpty(value)) return string.Empty;
            return Left(value, value.Length - Math.Max(length, 0));
        }

        public static string Space(int count)
        {
            return new string(' ', Math.Max(count, 0));
        }

        public static string UnquoteString(string value)
        {
            if (value != null && value.Length >= 2 && value.StartsWith("\"") && value.EndsWith("\""))
                return value.Substring(1, value.Length - 2);
            return value;
        }

        public static string RemoveWhiteSpaces(string value)
        {
            return value == null ? null : Regex.Replace(value, @"\s+", string.Empty);
        }

        /// <summary>
        /// The bytes of a registry binary value written as hexadecimal pairs, with or without
        /// commas or spaces between them ("01,ff,20").
        /// </summary>
        public static byte[] StrToByteArray(string value)
        {
            var hex = Regex.Replace(value ?? string.Empty, @"[\s,]", string.Empty);
            var bytes = new byte[hex.Length / 2];
            for (var i = 0; i < bytes.Length; i++)
                bytes[i] = byte.Parse(hex.Substring(2 * i, 2), NumberStyles.HexNumber);
            return bytes;
        }

        public static int RandomNumber(int min, int max)
        {
            lock (Random) return Random.Next(min, max);
        }

        public static string GetUserCultureName()
        {
            return CultureInfo.CurrentCulture.Name;
        }

        public static string GetUserUiCultureName()
        {
            return CultureInfo.CurrentUICulture.Name;
        }

        /// <summary>
        /// A precise event time, given as a FILETIME count, in UTC.
        /// </summary>
        public static DateTime ConvertTimePreciseFromInt64(long fileTime)
        {
            return DateTime.FromFileTimeUtc(fileTime);
        }

        /// <summary>
        /// Bit i of the array is bit i of the number.
        /// </summary>
        public static long BitArrayTolong(BitArray bits)
        {
            long value = 0;
            for (var i = 0; i < bits.Length && i < 64; i++)
                if (bits[i]) value |= 1L << i;
            return value;
        }
    }
}
