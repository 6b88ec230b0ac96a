namespace Dravenor.Agents.Configuration.Kiosk
{
    /// <summary>
    /// Names of the kiosk settings that hold the browser site list and the tool list.
    /// </summary>
    public static class KioskModeConst
    {
        public const string ENABLE_BROWSER = "SiteListEnableBrowser";
        public const string ENABLE_TOOLS = "AllowedApplicationsEnableTools";
        public const string LIST_OF_WEBSITES = "SiteListListOfWebsites";
        public const string TOOLS_PARAMETERS = "AllowedApplicationsToolsParameters";
    }
}
