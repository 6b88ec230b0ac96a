namespace Dravenor.Agents.Configuration.Kiosk
{
    /// <summary>
    /// Names of the kiosk settings that hold the browser site list and the tool list.
    /// </summary>
    public static class KioskModeConst
    {
        public const string ENABLE_BROWSER = "EnableBrowser";
        public const string ENABLE_TOOLS = "EnableTools";
        public const string LIST_OF_WEBSITES = "ListOfWebsites";
        public const string TOOLS_PARAMETERS = "ToolsParameters";
    }
}
