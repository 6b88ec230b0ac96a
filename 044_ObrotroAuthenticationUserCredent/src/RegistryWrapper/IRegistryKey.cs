using System;

namespace Obrotro.Authentication.UserCredentialServices.RegistryWrapper
{
    /// <summary>
    /// A registry key that can be replaced, so Configuration can read from another root.
    /// </summary>
    public interface IRegistryKey : IDisposable
    {
        /// <summary>
        /// Opens the subkey read-only; null when it does not exist.
        /// </summary>
        IRegistryKey OpenSubKey(string name);

        object GetValue(string name);

        string[] GetValueNames();

        void Close();
    }
}
