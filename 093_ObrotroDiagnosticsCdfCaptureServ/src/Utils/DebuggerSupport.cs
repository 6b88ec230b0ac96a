using System;
using System.Diagnostics;
using System.Threading;
using Microsoft.Win32;

namespace Obrotro.Diagnostics.CdfCaptureService.Utils
{
    /// <summary>
    /// Waits for a debugger when /Pause asked for it (the "Pause" value under RegBasePath).
    /// </summary>
    internal static class DebuggerSupport
    {
        public const string RegBasePath = @"SOFTWARE\Obrotro\CdfCaptureService\DebuggerSupport";
        public const string PauseValueName = "Pause";

        private static bool IsPauseSet
        {
            get
            {
                using (var key = Registry.LocalMachine.OpenSubKey(RegBasePath))
                {
                    return key?.GetValue(PauseValueName) is int pause && pause != 0;
                }
            }
        }

        /// <summary>The service waits up to ten minutes for a debugger to attach.</summary>
        public static void WaitForDebuggerAttached()
        {
            var deadline = DateTime.UtcNow.AddMinutes(10);
            while (IsPauseSet && !Debugger.IsAttached && DateTime.UtcNow < deadline)
            {
                Thread.Sleep(1000);
            }
        }

        /// <summary>From the console, waits for Enter once a debugger is attached.</summary>
        public static void ConsoleWaitForDebuggerAttached()
        {
            if (ServiceCommandLine.Instance.IsPause && !Debugger.IsAttached)
            {
                Console.WriteLine("Attach a debugger to process {0}, then press Enter...", Process.GetCurrentProcess().Id);
                Console.ReadLine();
            }
        }
    }
}
