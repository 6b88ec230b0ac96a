/*
 * Exposes whether the operating system is 64-bit through IEnvironmentHelper.
 */
using System;

namespace ShareFile.Client.Windows.Cbfs.Helpers
{
    public class EnvironmentHelper : IEnvironmentHelper
    {
        public bool Is64BitOperatingSystem => Environment.Is64BitOperatingSystem;
    }
}
