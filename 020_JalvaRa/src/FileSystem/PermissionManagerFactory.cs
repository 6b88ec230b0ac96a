/*
 * Returns the static Instance of the Mono or Windows permission manager, chosen by
 * CommonUtils.IsMono; unlike the attribute factory, it creates nothing itself.
 */
using JalvaRa.Utils;
using WIN = JalvaRa.FileSystem.Windows;
using MONO = JalvaRa.FileSystem.Mono;

namespace JalvaRa.FileSystem
{
    public static class PermissionManagerFactory
    {
        public static IPermissionManager GetPermissionManager()
        {
            if (CommonUtils.IsMono == true)
            {
                return MONO.PermissionManager.Instance;
            }

            return WIN.PermissionManager.Instance;
        }
    }
}
