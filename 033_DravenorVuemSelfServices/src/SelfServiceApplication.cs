namespace Dravenor.Vuem.SelfServices
{
    /// <summary>
    /// One row of the manage applications grid: an assigned application and the shortcut options
    /// the user may set for it, each with whether the user may change it.
    /// </summary>
    public class SelfServiceApplication
    {
        public long IdApplication { get; set; }
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public string Description { get; set; }
        public int State { get; set; }

        public bool IsDesktop { get; set; }
        public bool IsDesktopEnabled { get; set; }
        public bool IsStartMenu { get; set; }
        public bool IsStartMenuEnabled { get; set; }
        public bool IsQuickLaunch { get; set; }
        public bool IsQuickLaunchEnabled { get; set; }
        public bool IsPinToTaskBar { get; set; }
        public bool IsPinToTaskBarEnabled { get; set; }
        public bool IsPinToStartMenu { get; set; }
        public bool IsPinToStartMenuEnabled { get; set; }
    }
}
