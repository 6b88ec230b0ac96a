namespace ShareFile.Client.Windows.Cbfs.Helpers
{
    public interface IRegistryHelper
    {
        /// <summary>
        /// Reads a value under HKEY_LOCAL_MACHINE; null when the key or value is absent.
        /// </summary>
        object GetLocalMachineValue(string keyPath, string valueName);
    }
}
