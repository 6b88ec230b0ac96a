/*
 * Operating system bitness check; RegistryHelper picks its registry view from it.
 */
namespace ShareFile.Client.Windows.Cbfs.Helpers
{
    public interface IEnvironmentHelper
    {
        bool Is64BitOperatingSystem { get; }
    }
}
