/*
 * Logs and prints the tool version, then refuses to go on unless the process runs as LocalSystem
 * or in the Administrators role. It then passes the parsed options object to the executor that
 * matches its runtime type. The chosen executor's return code, or an error code from Errors, is
 * logged, printed together with the log file path, and returned.
 */
using System;
using System.Reflection;
using System.Security.Principal;

namespace Obrotro.Wem.AgentUtility.Configuration
{
    class Executor
    {
        public static int Run(object options)
        {
            var ret = Errors.NO_ERROR;

            var version = string.Format(@"Obrotro WEM Agent Configuration Utility version: {0}", Assembly.GetExecutingAssembly().GetName().Version);
            Logger.LogInfo(version, MethodBase.GetCurrentMethod().Name);
            Console.WriteLine();
            Console.WriteLine(version);

            using(var id = WindowsIdentity.GetCurrent())
            {
                Logger.LogInfo(@"Current user: " + id.Name, MethodBase.GetCurrentMethod().Name);
                Logger.LogInfo(@"User SID: " + id.User.Value, MethodBase.GetCurrentMethod().Name);

                var hasPriv = false;
                // LocalSystem is checked first, by SID. For any other account, IsInRole consults
                // the process token, so an administrator running without elevation usually fails
                // the check and gets Errors.ACCESS_DENIED (-4) before any executor runs.
                if(id.User.IsWellKnown(WellKnownSidType.LocalSystemSid))
                {
                    hasPriv = true;
                    Logger.LogInfo(@"Current user is LocalSystem.", MethodBase.GetCurrentMethod().Name);
                }
                else
                {
                    var princ = new WindowsPrincipal(id);
                    if(princ.IsInRole(WindowsBuiltInRole.Administrator))
                    {
                        hasPriv = true;
                        Logger.LogInfo(@"Current user has administrative privileges.", MethodBase.GetCurrentMethod().Name);
                    }
                }
                if(!hasPriv)
                {
                    Logger.LogException(@"Access denied.", MethodBase.GetCurrentMethod().Name);

                    var notify = @"Access denied.";
                    Console.WriteLine();
                    Console.WriteLine(notify);

                    return Errors.ACCESS_DENIED;
                }
            }

            // The type tests run in order and the first match wins. An object that matches none of
            // them, including null, yields Errors.NO_EXECUTOR (-2) and nothing runs.
            if (options is InstallOptions)
            {
                ret = InstallExecutor.Run(options as InstallOptions);
            }
            else if (options is UninstallOptions)
            {
                ret = UninstallExecutor.Run(options as UninstallOptions);
            }
            else if (options is SetupOptions)
            {
                ret = SetupExecutor.Run(options as SetupOptions);
            }
            else if (options is SystemConfigOptions)
            {
                ret = SystemConfigExecutor.Run(options as SystemConfigOptions);
            }
            else if (options is SwitchOptions)
            {
                ret = SwitchExecutor.Run(options as SwitchOptions);
            }
            else if (options is MfapOptions)
            {
                ret = MfapExecutor.Run(options as MfapOptions);
            }
            else
            {
                ret = Errors.NO_EXECUTOR;

                Console.WriteLine();
                Console.WriteLine("Unsupported command line options.");
            }

            var exitMsg = string.Format(@"Agent Configuration Utility returned: {0}", ret);
            Logger.LogInfo(exitMsg, MethodBase.GetCurrentMethod().Name);
            Console.WriteLine();
            Console.WriteLine(exitMsg);
            Console.WriteLine(@"For more information, please check log file: " + Logger.LogPath);

            return ret;
        }
    }
}
