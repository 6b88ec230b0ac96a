namespace Dravenor.Vuem.Agent.Sens.Controllers
{
    /// <summary>
    /// Names of the agent UI settings seeded into the user's hive at logon. Each is both the
    /// agent configuration setting it is read from and the registry value it is written to, and
    /// each is its own name.
    /// </summary>
    internal static class AgentUiSettingsProperties
    {
        internal const string AgentUiShowSearchSetting = nameof(AgentUiShowSearchSetting);
        internal const string AgentUiShowNotificationsSetting = nameof(AgentUiShowNotificationsSetting);
        internal const string AgentUiShowFavoritesSetting = nameof(AgentUiShowFavoritesSetting);
        internal const string AgentUiUseHandCursorSetting = nameof(AgentUiUseHandCursorSetting);
        internal const string AgentUiOnlyLogonStandardPasswordMigration = nameof(AgentUiOnlyLogonStandardPasswordMigration);
        internal const string AgentLogonInitScript = nameof(AgentLogonInitScript);
        internal const string AgentLogonExitScript = nameof(AgentLogonExitScript);
        internal const string AgentLogoffInitScript = nameof(AgentLogoffInitScript);
    }

    /// <summary>
    /// Names of the registry-resolver placeholder settings seeded the same way.
    /// </summary>
    internal static class RegItemProperties
    {
        internal const string RegisteredOrganizationProp = nameof(RegisteredOrganizationProp);
        internal const string RegisteredOwnerProp = nameof(RegisteredOwnerProp);
        internal const string DefaultPrinterComboValueProp = nameof(DefaultPrinterComboValueProp);
    }
}
