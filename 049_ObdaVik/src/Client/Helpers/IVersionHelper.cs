/*
 * Supplies the installed .NET Framework 4.x version as a DotNetVersion value.
 */
namespace ShareFile.Client.Windows.Cbfs.Helpers
{
    public interface IVersionHelper
    {
        DotNetVersion DotNetVersion { get; }
    }
}
