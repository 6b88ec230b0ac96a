using Obrotro.Diagnostics.CdfCaptureService.Tracing;
using System;
using System.Configuration.Install;
using System.Diagnostics;
using System.IO;

namespace Obrotro.Diagnostics.CdfCaptureService.Utils
{
    internal static class InstallUtilHelper
    {
        /// <summary>
        /// Launches the .NET InstallUtil.
        /// </summary>
        /// <returns>The return code from the InstallUtil.Exe, otherwise 0 if waitForExit is false.</returns>
        internal static int LaunchInstallUtil(string assemblyPathname,
            string commandLineArgs,
            bool waitForExit = true,
            bool readStandardOutput = true,
            bool deleteLogsAndState = true)
        {
            try
            {
                // Get the path to the .NET executable. It should be in the same directory
                // as where object (System.Object) is defined.
                var directory = Path.GetDirectoryName(typeof(Object).Assembly.Location);
                var executablePathname = Path.Combine(directory, "InstallUtil.exe");
                // The assembly path is quoted so that spaces survive. commandLineArgs is passed as
                // given, with no quoting.
                var cmdArgs = commandLineArgs + " \"" + assemblyPathname + "\"";
                using (var process = new Process())
                {
                    process.StartInfo = new ProcessStartInfo(executablePathname, cmdArgs)
                    {
                        UseShellExecute = false,
                        RedirectStandardOutput = readStandardOutput,
                        CreateNoWindow = true,
                        WindowStyle = ProcessWindowStyle.Hidden
                    };
                    Log.Default.TraceInformation("Executing: {0} {1}", executablePathname, cmdArgs);
                    process.Start();
                    // Let's read it so that it does not hang the shell.
                    if (readStandardOutput)
                    {
                        // Standard output is redirected only when it is read here, so InstallUtil
                        // cannot block on a full pipe and WaitForExit can return.
                        for (string line = process.StandardOutput.ReadLine(); line != null; line = process.StandardOutput.ReadLine())
                        {
                            Log.Default.TraceInformation(line);
                        }
                    }

                    if (waitForExit)
                    {
                        process.WaitForExit();
                        Log.Default.TraceInformation("ExitCode: {0}", process.ExitCode);
                        Log.Default.TraceInformation("");
                        return process.ExitCode;
                    }
                    else
                    {
                        return 0;
                    }
                }
            }
            finally
            {
                // Runs even when the launch throws. With waitForExit false it may run while
                // InstallUtil is still writing those files, and delete failures are ignored.
                if (deleteLogsAndState)
                {
                    DeleteLogsAndState(assemblyPathname);
                }
            }
        }

        /// <summary>
        /// Builds InstallUtil arguments by adding our default InstallUtil command line options to the additional args.
        /// </summary>
        public static string BuildInstallUtilArgs(string args)
        {
            // Default options.
            string installUtilArgs = "/LogFile= /LogToConsole=true /ShowCallStack";

            // The user may have additional args that needs to be passed to InstallUtil.
            if(!string.IsNullOrWhiteSpace(ServiceCommandLine.Instance.Other))
            {
                installUtilArgs = installUtilArgs + " " + ServiceCommandLine.Instance.Other.Trim();
            }
            if (!string.IsNullOrWhiteSpace(args))
            {
                installUtilArgs = installUtilArgs + " " + args.Trim();
            }
            return installUtilArgs;
        }
        
        #region Private methods

        private static void DeleteLogsAndState(string assemblyPathname)
        {
            foreach (var searchPattern in new[] { "*.InstallState", "*.InstallLog" })
            {
                foreach (var pathname in Directory.EnumerateFiles(Path.GetDirectoryName(assemblyPathname), searchPattern))
                {
                    try
                    {
                        File.Delete(pathname);
                    }
                    catch {  }
                }
            }
        }

        #endregion //Private methods
    }
}
