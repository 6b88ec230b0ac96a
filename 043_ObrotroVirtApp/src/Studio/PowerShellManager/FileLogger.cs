using System;
using System.Linq;
using System.Diagnostics;
using System.IO;

namespace Obrotro.VirtApp.Studio.PowerShellManager
{
    public static class FileLogger
    {
        static string logDirectoryName = @"C:\GalretiaAppVLogs";
        static string logFileName = logDirectoryName + @"\log.txt";
        static bool directoryCreationAttempted = false;
        static bool isLoggingForLauncher = false;
        static readonly string sessionIdName = Process.GetCurrentProcess().SessionId.ToString(System.Globalization.CultureInfo.CurrentCulture);

        internal static void CreateLogDir()
        {
            try
            {
                directoryCreationAttempted = true; //Created only once
                if (!Directory.Exists(logDirectoryName))
                {
                    Directory.CreateDirectory(logDirectoryName);
                }
            }
            catch (Exception) //Swallow exception
            {

            }
        }

        public static void ChangeLoggingDirectory(string newDirectory)
        {
            try
            {
                switch (newDirectory)
                {
                    case "USERTEMP":
                        logDirectoryName = System.Environment.ExpandEnvironmentVariables("%LOCALAPPDATA%") + "\\Obrotro\\GalretiaAppVLogs\\" + sessionIdName;
                        logFileName = logDirectoryName + "\\log.txt";

                        if (!directoryCreationAttempted) //and we can only do this once.
                        {
                            CreateLogDir();
                        }
                        isLoggingForLauncher = true;
                        Globals.FileLoggingEnabled = Globals.LauncherLoggingEnabled;
                        break;
                }
            }
            catch (Exception) //Swallow exception
            {
            }
        }

        /// <summary>
        /// Logs text to the file log if file logging has been specifically enabled.
        /// </summary>
        /// <param name="text">The text to be logged</param>
        /// <param name="module">The module trace noting the module from which the TraceMessage was called.</param>
        public static void TraceMessage(string text, string module)
        {         
            try
            {
                if (!isLoggingForLauncher)
                {
                    logFileName = Globals.FileLogging;//Set back to FileLoggingFilePath to log the user instance logging path in case of changed to UserTemp above for launcher logging
                }
                if (Globals.FileLoggingEnabled)
                {                   
                    System.IO.File.AppendAllText(logFileName,
                            string.Format(
                            System.Globalization.CultureInfo.InvariantCulture,
                            "{0} {1}:  {2}{3}",
                            DateTime.Now, module, text, Environment.NewLine));
                }
            }
            catch (Exception)
            {
                //Do nothing.  This is debug logging.
            }
        }
    }
}
