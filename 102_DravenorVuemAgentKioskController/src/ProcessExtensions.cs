using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;

namespace Dravenor.Vuem.Agent.Kiosk.Controller
{
    /// <summary>
    /// Finds the process the kiosk process launcher is configured to keep running.
    /// </summary>
    public static class ProcessExtensions
    {
        /// <summary>
        /// Returns a process of this session whose executable path contains the application
        /// (case-insensitive) and whose command line contains the arguments, or null. Where the
        /// command line cannot be read, the path alone decides.
        /// </summary>
        public static Process TryFindSpecifiedProcess(string application, string args)
        {
            if (string.IsNullOrWhiteSpace(application))
            {
                return null;
            }

            var sessionId = Process.GetCurrentProcess().SessionId;
            foreach (var process in Process.GetProcessesByName(Path.GetFileNameWithoutExtension(application)))
            {
                try
                {
                    if (process.SessionId != sessionId || !process.MainModule.FileName.ToLower().Contains(application.ToLower()))
                    {
                        continue;
                    }

                    var commandLine = GetCommandLine(process.Id);
                    if (string.IsNullOrWhiteSpace(args) || commandLine == null || commandLine.ToLower().Contains(args.ToLower()))
                    {
                        return process;
                    }
                }
                catch (Exception)
                {
                    // The process has exited or cannot be read.
                }
            }

            return null;
        }

        internal static string GetCommandLine(int processId)
        {
            try
            {
                using (var searcher = new ManagementObjectSearcher("SELECT CommandLine FROM Win32_Process WHERE ProcessId = " + processId))
                {
                    return searcher.Get().Cast<ManagementObject>().Select(o => o["CommandLine"] as string).FirstOrDefault();
                }
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
