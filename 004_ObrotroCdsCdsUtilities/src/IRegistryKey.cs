using System;
using Microsoft.Win32;

namespace Obrotro.Cds.CdsUtilities
{
    /// <summary>
    /// A registry key that can also wait for changes to its values.
    /// </summary>
    public interface IRegistryKey : IDisposable
    {
        string Name { get; }

        IRegistryKey CreateSubkey(string name);
        IRegistryKey CreateSubkey(string name, bool volatileKey);
        IRegistryKey OpenSubkey(string subkeyName);
        IRegistryKey OpenSubkey(string subkeyName, bool writable);

        object GetValue(string valueName);
        object GetValue(string valueName, object defaultValue);
        object GetValue(string valueName, object defaultValue, RegistryValueOptions options);
        RegistryValueKind GetValueKind(string valueName);
        void SetValue(string valueName, object value);
        void SetValue(string valueName, object value, RegistryValueKind valueKind);
        void DeleteValue(string valueName);
        void DeleteSubkey(string subkeyName);
        void DeleteSubkeyTree(string subkeyName);
        void DeleteSubkeyTree(string subkeyName, bool throwOnMissingValue);
        string[] GetSubkeyNames();
        string[] GetValueNames();

        /// <summary>
        /// Waits until a value of this key changes. Returns false if the wait was abandoned by Close or AbortWait.
        /// </summary>
        bool WaitForKeyValuesChange(bool watchSubtree, RegistryNotifyFilters filter);
        void AbortWait();
        void Close();
    }

    /// <summary>
    /// The changes RegNotifyChangeKeyValue reports (REG_NOTIFY_CHANGE_*).
    /// </summary>
    [Flags]
    public enum RegistryNotifyFilters
    {
        NameChange = 1,
        ValueChange = 4,
    }
}
