/*
 * Reads, writes and removes named values under one HKLM key; each method opens and disposes its
 * own handle, so no state is kept between calls and any method can be called first.
 */
using Microsoft.Win32;

namespace Obrotro.Wem.Security.Registry
{
    /// <summary>
    /// Named settings the agent keeps for itself, one registry value each under
    /// HKLM\RegistryLocations.SettingsRegistryPath.
    /// </summary>
    public class RegistrySettings
    {
        private static readonly string KeyPath = Dravenor.Vuem.Common.Libraries.RegistryLocations.SettingsRegistryPath;

        public bool Exists(string name)
        {
            using (var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(KeyPath))
            {
                return key?.GetValue(name) != null;
            }
        }

        public T Get<T>(string name)
        {
            using (var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(KeyPath))
            {
                var value = key?.GetValue(name);
                // Get<int> on a stored "5" gives 5 through ChangeType; a missing key or value
                // gives default(T), which is 0 for int.
                return value == null ? default(T) : (T)System.Convert.ChangeType(value, typeof(T));
            }
        }

        public void Set(string name, string value)
        {
            // CreateSubKey makes the key when it is absent, so Set works on first use.
            using (var key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(KeyPath))
            {
                key.SetValue(name, value, RegistryValueKind.String);
            }
        }

        public void Remove(string name)
        {
            using (var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(KeyPath, true))
            {
                // A missing value is ignored, and a missing key leaves key null, so the call is
                // skipped.
                key?.DeleteValue(name, false);
            }
        }
    }
}
