namespace Dravenor.Vuem.Common.Libraries.Policies.Helpers
{
    /// <summary>
    /// Locations (under a user's hive, HKU\&lt;SID&gt;) and value names of the user policies the
    /// agent host relaxes or secures when a user logs on.
    /// </summary>
    public static class PoliciesHelper
    {
        public const string PoliciesExplorerDsKey = VUEMEnvironmentalSetting.REGISTRYPATH_USER_EXPLORER_POLICY_SETTING + @"\" + VUEMEnvironmentalSetting.SUBKEY_EXPLORER_POLICIES;
        public const string PoliciesSystemDsKey = VUEMEnvironmentalSetting.REGISTRYPATH_USER_EXPLORER_SETTING + @"\" + VUEMEnvironmentalSetting.SUBKEY_WINDOWS_SYSTEM;
        public const string AdvancedDsKey = VUEMEnvironmentalSetting.SUBKEY_POLICY_EXPLORER;
        public const string ShellDsKey = @"Control Panel\Desktop\WindowMetrics";
        public const string NoRunName = VUEMEnvironmentalSetting.KEYNAME_REMOVE_RUN;
        public const string DisableCmdName = VUEMEnvironmentalSetting.KEYNAME_DISABLE_CMD;
        public const string ShellIconSizeName = "Shell Icon Size";
    }
}
