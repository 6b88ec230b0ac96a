/*
 * Maps the Release number that the .NET Framework 4.x setup leaves under HKEY_LOCAL_MACHINE to a
 * DotNetVersion by scanning a table of thresholds in descending order.
 */
using System;

namespace ShareFile.Client.Windows.Cbfs.Helpers
{
    public class VersionHelper : IVersionHelper
    {
        private const string NetFrameworkKey = @"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full";

        // Lowest "Release" value of each version, newest first.
        private static readonly (int Release, DotNetVersion Version)[] Releases =
        {
            (528040, DotNetVersion.Net48), (461808, DotNetVersion.Net472), (461308, DotNetVersion.Net471),
            (460798, DotNetVersion.Net47), (394802, DotNetVersion.Net462), (394254, DotNetVersion.Net461),
            (393295, DotNetVersion.Net46), (379893, DotNetVersion.Net452), (378675, DotNetVersion.Net451),
            (378389, DotNetVersion.Net45)
        };

        private readonly IRegistryHelper registryHelper;

        public VersionHelper(IRegistryHelper registryHelper)
        {
            this.registryHelper = registryHelper;
        }

        public DotNetVersion DotNetVersion
        {
            get
            {
                // An absent key or value reads as 0, which is below every threshold, so the result
                // is Unknown.
                var release = Convert.ToInt32(registryHelper.GetLocalMachineValue(NetFrameworkKey, "Release") ?? 0);
                foreach (var entry in Releases)
                {
                    // Because the table runs newest first, the first threshold not above the
                    // release wins: 461814 skips 528040 and matches 461808, giving Net472.
                    if (release >= entry.Release)
                    {
                        return entry.Version;
                    }
                }
                return DotNetVersion.Unknown;
            }
        }
    }
}
