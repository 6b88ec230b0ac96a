/*
 * Stores and reads a string value in a registry key. On Windows 10 or later it is one string
 * value. On earlier systems the writer deletes the plain value and its numbered parts, then splits
 * the string into parts named valueName\0, valueName\1 and so on, and the reader joins those parts
 * back in order. Reading falls back to the plain value when no numbered part exists.
 */
using Microsoft.Win32;
using Dravenor.Utilities.Utils;
using System;
using System.Linq;
using System.Text;

namespace Dravenor.Vuem.Agent.History.Controllers
{
    public static class RegistryHelper
    {
        /// <summary>Format of the dates written to the registry; read back with Convert.ToDateTime.</summary>
        public const string REGISTRY_DATE_TIME_FORMAT = "yyyy-MM-dd HH:mm:ss";

        public static void WriteRegValue(RegistryKey key, string valueName, string value)
        {
            if (VersionInfo.IsWindows10OrGreater())
            {
                key.SetValue(valueName, value, RegistryValueKind.String);
                return;
            }

            // Delete previously set values
            foreach (var item in key.GetValueNames().Where(i => i == valueName || (i.Length > valueName.Length + 1 && i.StartsWith($"{valueName}\\", StringComparison.Ordinal) && i.Substring(valueName.Length + 1).All(char.IsDigit))))
            {
                // This removes the plain valueName and its numbered parts only.
                key.DeleteValue(item);
            }

            // Set the values into their destination
            var chunkId = 0;

            var chunk = 0;
            var charsLeft = 0;
            // An empty value writes no part, so only the deletion above takes effect.
            while (chunk < value.Length)
            {
                // Each part takes the rest of the string or 512000 characters, whichever is less.
                // For example, 1,100,000 characters become parts 0 and 1 of 512000 and part 2 of
                // 76000.
                charsLeft = value.Length - chunk < 512000 ? value.Length - chunk : 512000;
                key.SetValue($"{valueName}\\{chunkId}", value.Substring(chunk, charsLeft));
                chunkId++;
                chunk += charsLeft;
            }
        }

        public static string ReadRegValue(RegistryKey key, string valueName)
        {
            if (VersionInfo.IsWindows10OrGreater())
            {
                return key.GetValue(valueName, string.Empty).ToString();
            }

            var value = new StringBuilder();
            var valueLength = key.GetValueNames().Count(i => i.Contains(valueName));
            if (!key.GetValueNames().Any(k => k.Contains($"{valueName}\\")))
            {
                return key.GetValue(valueName, string.Empty).ToString();
            }
            for (var i = 0; i < valueLength; i++)
            {
                value.Append(key.GetValue($"{valueName}\\{i}"));
            }
            return value.ToString();
        }
    }
}
