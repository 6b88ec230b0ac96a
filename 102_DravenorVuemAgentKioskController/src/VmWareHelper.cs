/*
 * Empties the LastUser value under the current user's View client registry key, so the client no
 * longer shows the remembered username.
 */
using Microsoft.Win32;

namespace Dravenor.Vuem.Agent.Kiosk.Controller
{
    public static class VmWareHelper
    {
        public static void ClearLastUsername()
        {
            Registry.SetValue(@"HKEY_CURRENT_USER\Software\VMware, Inc.\VMware VDM\Client", "LastUser", string.Empty);
        }
    }
}
