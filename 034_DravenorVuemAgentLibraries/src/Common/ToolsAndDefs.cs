namespace Dravenor.Vuem.Agent.Libraries.Common
{
    /// <summary>
    /// Names shared by the agent helpers
    /// </summary>
    public static class ToolsAndDefs
    {
        /// <summary>
        /// Lock held by the agent cache synchronization while it refreshes the cache
        /// </summary>
        public const string MtxCacheRefreshSvc = @"Global\WEMAGENTSYNC-9DD254B9-66C7-4F91-BEC6-D4B5BE3ECBDA";

        /// <summary>
        /// Pinned shortcuts cache subfolders
        /// </summary>
        public const string ImplicitAppShortcutsPinnedIconsFolder = @"ImplicitAppShortcuts";
        public const string StartMenuPinnedIconsFolder = @"StartMenu";

        /// <summary>
        /// Element names of a property (name/value) in the XML files read by the agent
        /// </summary>
        public const string WemXmlNode = @"name";
        public const string WemXmlValue = @"value";
    }
}
