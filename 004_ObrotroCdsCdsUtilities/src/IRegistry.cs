using System;

namespace Obrotro.Cds.CdsUtilities
{
    /// <summary>
    /// The registry roots and the by-path value access, so that callers can be handed another registry.
    /// </summary>
    public interface IRegistry : IDisposable
    {
        IRegistryKey ClassesRoot { get; }
        IRegistryKey CurrentConfig { get; }
        IRegistryKey CurrentUser { get; }
        IRegistryKey DynData { get; }
        IRegistryKey LocalMachine { get; }
        IRegistryKey PerformanceData { get; }
        IRegistryKey Users { get; }

        object GetValue(string keyName, string valueName, object defaultValue);
        void SetValue(string keyName, string valueName, object value);
        void SetValue(string keyName, string valueName, object value, Microsoft.Win32.RegistryValueKind valueKind);
    }
}
