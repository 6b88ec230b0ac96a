/*
 * Wraps the machine registry hive in IRegistryKey, so callers read keys through an interface that
 * another implementation can replace.
 */
using Microsoft.Win32;

namespace Obrotro.Authentication.UserCredentialServices.RegistryWrapper
{
    /// <summary>
    /// Hands out the machine registry behind IRegistryKey.
    /// </summary>
    public class RegistryWrap
    {
        /// <summary>
        /// Each access builds a new wrapper around the same predefined key.
        /// </summary>
        public IRegistryKey LocalMachine => new RegistryKeyWrap(Registry.LocalMachine);

        private class RegistryKeyWrap : IRegistryKey
        {
            private readonly RegistryKey _key;

            public RegistryKeyWrap(RegistryKey key)
            {
                _key = key;
            }

            public IRegistryKey OpenSubKey(string name)
            {
                var subKey = _key.OpenSubKey(name);
                // A missing subkey yields null rather than a wrapper around null, so callers must
                // check the result before they use it.
                return subKey == null ? null : new RegistryKeyWrap(subKey);
            }

            public object GetValue(string name) => _key.GetValue(name);

            public string[] GetValueNames() => _key.GetValueNames();

            public void Close() => _key.Close();

            public void Dispose() => _key.Dispose();
        }
    }
}
