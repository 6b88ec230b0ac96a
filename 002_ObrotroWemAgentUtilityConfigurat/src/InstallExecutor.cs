/*
 * Runs the install-time steps that InstallOptions selects: optionally generating native images,
 * then optionally regenerating the agent's RSA key pair. A native image failure sets the result to
 * Errors.TASK_FAILED, but the key step still runs. A failure in the key step returns at once.
 */
using System;
using System.Reflection;
using System.Security.Principal;

namespace Obrotro.Wem.AgentUtility.Configuration
{
    class InstallExecutor
    {
        public static int Run(InstallOptions options)
        {
            var ret = Errors.NO_ERROR;

            Logger.LogInfo("Configure WEM agent for installation...", MethodBase.GetCurrentMethod().Name);
            var notifyStart = "Configure WEM agent for installation...";
            Console.WriteLine();
            Console.WriteLine(notifyStart);

            if (options.NgenInstall)
            {
                Logger.LogInfo(@"Generating native images for agent assembly files...", MethodBase.GetCurrentMethod().Name);
                var notifyNgen = @"Generating native images for agent assembly files...";
                Console.WriteLine();
                Console.WriteLine(notifyNgen);
                var installRet = CommonTasks.NgenInstall();
                var notifyNgenDone = string.Format(@"Finished generating native images for agent assembly files. Result: {0}", installRet);
                Logger.LogInfo(notifyNgenDone, MethodBase.GetCurrentMethod().Name);
                Console.WriteLine(notifyNgenDone);
                if (installRet != 0)
                {
                    ret = Errors.TASK_FAILED;
                }
            }
            // Key generation requires LocalSystem, although Executor also admits administrators.
            // Any other account gets TASK_FAILED here, possibly after native images have already
            // been generated. Removing the key first makes CreateAgentRSAKey produce a fresh pair
            // instead of reopening the existing container; RemoveAgentRSAKey always returns 0, so
            // its result is not checked.
            if (options.GenerateKeyPair)
            {
                using (var id = WindowsIdentity.GetCurrent())
                {
                    if(!id.User.IsWellKnown(WellKnownSidType.LocalSystemSid))
                    {
                        Logger.LogException("Access denied", MethodBase.GetCurrentMethod().Name);
                        ret = Errors.TASK_FAILED;
                        return ret;
                    }
                }

                Logger.LogInfo("Generating agent local key-pair...", MethodBase.GetCurrentMethod().Name);
                CommonTasks.RemoveAgentRSAKey();
                var genRet = CommonTasks.CreateAgentRSAKey();
                Logger.LogInfo(
                    string.Format("Finished generating agent local key-pair. Result: {0}", genRet),
                    MethodBase.GetCurrentMethod().Name);
                if(genRet != 0)
                {
                    ret = Errors.TASK_FAILED;
                    return ret;
                }
            }

            return ret;
        }
    }
}
