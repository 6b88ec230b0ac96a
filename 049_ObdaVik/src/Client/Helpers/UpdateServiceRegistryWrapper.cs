/*
 * Reads the update service's overrides from values under Globals.BaseApplicationKey through
 * IRegistryHelper, turning absent or unusable values into false, null and null.
 */
using System;
using ObdaVik;

namespace ShareFile.Client.Windows.Cbfs.Helpers
{
    public class UpdateServiceRegistryWrapper : IUpdateServiceRegistryWrapper
    {
        private const string DisableDsaCheckValue = "DisableDsaSignatureCheck";
        private const string AppCastUrlValue = "AppCastUrl";
        private const string MaxCanaryVersionValue = "MaxCanaryVersion";

        private readonly IRegistryHelper registryHelper;

        public UpdateServiceRegistryWrapper(IRegistryHelper registryHelper)
        {
            this.registryHelper = registryHelper;
        }

        public bool IsDsaSignatureCheckDisabled()
        {
            // An absent value counts as 0 and gives false, while any nonzero number, such as 1,
            // gives true; Convert.ToInt32 throws on a non-numeric string.
            return Convert.ToInt32(registryHelper.GetLocalMachineValue(Globals.BaseApplicationKey, DisableDsaCheckValue) ?? 0) != 0;
        }

        public string GetAppCastUrl()
        {
            // A value stored as any non-string kind also reads as null.
            return registryHelper.GetLocalMachineValue(Globals.BaseApplicationKey, AppCastUrlValue) as string;
        }

        public Version GetMaxCanaryVersion()
        {
            var value = registryHelper.GetLocalMachineValue(Globals.BaseApplicationKey, MaxCanaryVersionValue) as string;
            // An absent or unparsable value gives null, while "2.5" gives version 2.5.
            return Version.TryParse(value, out var version) ? version : null;
        }
    }
}
