using Microsoft.Win32;

namespace Obrotro.UpdateServices.UpdateAgent
{
    /// <summary>
    /// Reads the registry values the agent takes versions and machine settings from.
    /// </summary>
    internal static class VersionHelper
    {
        /// <summary>
        /// Reads a value under a full key name (with its hive, e.g. HKEY_LOCAL_MACHINE\...); the default
        /// is returned when the key or value is missing or the value is not a T.
        /// </summary>
        public static T GetRegistryKeyValue<T>(string keyName, string valueName, T defaultValue)
        {
            object value = Registry.GetValue(keyName, valueName, defaultValue);
            return value is T ? (T)value : defaultValue;
        }

        /// <summary>
        /// Reads a string value under a key of HKEY_LOCAL_MACHINE; null when the key or value is missing.
        /// </summary>
        public static string GetStringRegistryKeyValue(string keyName, string valueName)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(keyName))
            {
                return key?.GetValue(valueName) as string;
            }
        }
    }
}
