using System;
using System.Runtime.CompilerServices;
using System.ServiceProcess;
using System.Threading;
using Obrotro.Diagnostics.CdfCaptureService.Utils;
using Microsoft.Win32;

[assembly: InternalsVisibleTo("Tests")]

namespace Obrotro.Diagnostics.CdfCaptureService
{
    static class Program
    {
        /// <summary>
        /// /Install and /Uninstall run InstallUtil on this program (other switches are handed to it);
        /// /Flush, /Rotate, /ApplyConfig and /Stop send that command to the running service; otherwise
        /// the service runs, from the console unless /NoConsole or started by the service control manager.
        /// </summary>
        static int Main(string[] args)
        {
            var commandLine = ServiceCommandLine.Instance;
            commandLine.ProcessArgs(args);
            SetupDebuggerSupport();
            if (commandLine.IsInstall || commandLine.IsUninstall)
            {
                return InstallUtilHelper.LaunchInstallUtil(typeof(Program).Assembly.Location,
                    InstallUtilHelper.BuildInstallUtilArgs(commandLine.IsUninstall ? "/u" : null));
            }
            var command = commandLine.IsFlush ? CdfCaptureService.ServiceCommands.Flush
                : commandLine.IsRotate ? CdfCaptureService.ServiceCommands.Rotate
                : commandLine.IsApplyConfig ? CdfCaptureService.ServiceCommands.ApplyConfig
                : commandLine.IsStop ? CdfCaptureService.ServiceCommands.Stop
                : CdfCaptureService.ServiceCommands.None;
            if (command != CdfCaptureService.ServiceCommands.None)
            {
                SendCommand(command);
                return 0;
            }
            if (commandLine.NoConsole || !Environment.UserInteractive)
            {
                ServiceBase.Run(new CdfCaptureService());
                return 0;
            }
            DebuggerSupport.ConsoleWaitForDebuggerAttached();
            using (var service = new CdfCaptureService())
            {
                service.ExecuteStart(args);
                Console.WriteLine("{0} running. Press Enter to stop.", service.ServiceName);
                Console.ReadLine();
                service.ExecuteStop();
            }
            return 0;
        }

        /// <summary>/Pause asks the service to wait for a debugger when it starts.</summary>
        internal static void SetupDebuggerSupport()
        {
            using (var key = Registry.LocalMachine.CreateSubKey(DebuggerSupport.RegBasePath))
            {
                key.SetValue(DebuggerSupport.PauseValueName, ServiceCommandLine.Instance.IsPause ? 1 : 0, RegistryValueKind.DWord);
            }
        }

        /// <summary>One command at a time: the service signals the event when it has run it.</summary>
        static void SendCommand(CdfCaptureService.ServiceCommands command)
        {
            using (var mutex = new Mutex(false, CdfCaptureService.CustomCommandMutexName))
            {
                mutex.WaitOne();
                try
                {
                    using (var done = new EventWaitHandle(false, EventResetMode.AutoReset, CdfCaptureService.CustomCommandEventName))
                    using (var service = new ServiceController(ComponentInstaller.ServiceName))
                    {
                        service.ExecuteCommand((int)command);
                        done.WaitOne(TimeSpan.FromMinutes(5));
                    }
                }
                finally
                {
                    mutex.ReleaseMutex();
                }
            }
        }
    }
}
