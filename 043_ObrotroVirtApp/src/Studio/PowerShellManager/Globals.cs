using System.Reflection;

namespace Obrotro.VirtApp.Studio.PowerShellManager
{
    /// <summary>
    /// Settings shared by the loggers. File logging is off until a caller turns it on.
    /// </summary>
    public static class Globals
    {
        public static readonly string ModuleName = Assembly.GetExecutingAssembly().GetName().Name;

        public static bool FileLoggingEnabled { get; set; }

        public static bool LauncherLoggingEnabled { get; set; }

        public static string FileLogging { get; set; } = @"C:\GalretiaAppVLogs\log.txt";
    }
}
