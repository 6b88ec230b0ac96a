using Win32 = Microsoft.Win32;

namespace Obrotro.UpdateServices.UpdateAgent
{
    /// <summary>
    /// Store and retrieve configuration setting from the registry.
    /// </summary>
    internal static class RegistryConfiguration
    {
        /// <summary>
        /// Get a configuration setting from the registry.
        /// </summary>
        public static T GetSetting<T>(string keyName, string valueName, T defValue)
        {
            // A missing key yields null here, so the caller gets the default instead of an
            // exception.
            Win32.RegistryKey baseKey = Win32.Registry.LocalMachine.OpenSubKey(keyName);

            if (baseKey != null)
            {
                object value = baseKey.GetValue(valueName);
                baseKey.Close();

                // A value of another registry type (for example a string where an int is asked
                // for) also falls back to the default, because no conversion is attempted.
                if (value is T)
                    return (T) value;
            }

            return defValue;
        }

        /// <summary>
        /// Update a configuration setting to the registry.
        /// </summary>
        public static void SetSetting<T>(string keyName, string valueName, T value)
        {
            // The key is created when absent and opened writable, so a first write succeeds on a
            // clean machine.
            Win32.RegistryKey subKey = Win32.Registry.LocalMachine.CreateSubKey(keyName, true);
            subKey.SetValue(valueName, value);
        }
    }
}
