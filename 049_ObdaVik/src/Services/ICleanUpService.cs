/*
 * Cleans installer packages and installer logs from a given folder abstraction.
 */
using System.IO.Abstractions;

namespace ObdaVik.Services
{
    public interface ICleanUpService
    {
        void CleanInstallerPackages(IDirectoryInfo folder);
        void CleanInstallerLogs(IDirectoryInfo folder);
    }
}
