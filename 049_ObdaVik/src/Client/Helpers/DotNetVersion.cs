using ShareFile.Client.Core.Services.Analytics;

namespace ShareFile.Client.Windows.Cbfs.Helpers
{
    /// <summary>
    /// Installed .NET Framework 4.x version, named as the update feed expects it.
    /// </summary>
    public enum DotNetVersion
    {
        Unknown,
        [Name("4.5")] Net45,
        [Name("4.5.1")] Net451,
        [Name("4.5.2")] Net452,
        [Name("4.6")] Net46,
        [Name("4.6.1")] Net461,
        [Name("4.6.2")] Net462,
        [Name("4.7")] Net47,
        [Name("4.7.1")] Net471,
        [Name("4.7.2")] Net472,
        [Name("4.8")] Net48
    }
}
