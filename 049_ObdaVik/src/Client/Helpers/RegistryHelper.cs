/*
 * Reads single HKEY_LOCAL_MACHINE values through the registry view that matches the operating
 * system's bitness, as IEnvironmentHelper reports it.
 */
using Microsoft.Win32;

namespace ShareFile.Client.Windows.Cbfs.Helpers
{
    public class RegistryHelper : IRegistryHelper
    {
        private readonly IEnvironmentHelper environmentHelper;

        public RegistryHelper(IEnvironmentHelper environmentHelper)
        {
            this.environmentHelper = environmentHelper;
        }

        public object GetLocalMachineValue(string keyPath, string valueName)
        {
            // The service reads the product's keys in the native view, not the 32-bit redirected one.
            var view = environmentHelper.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32;
            // Both keys are disposed once read; a missing path gives a null subkey, which the
            // null-conditional turns into a null result.
            using (var baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view))
            using (var key = baseKey.OpenSubKey(keyPath))
            {
                return key?.GetValue(valueName);
            }
        }
    }
}
