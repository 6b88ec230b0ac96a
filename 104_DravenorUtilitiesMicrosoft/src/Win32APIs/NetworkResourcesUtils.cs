using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;

namespace Dravenor.Utilities.Microsoft.Windows.Win32APIs
{
    /// <summary>Lookups over the user's network drive connections.</summary>
    public static class NetworkResourcesUtils
    {
        /// <summary>
        /// The letters ("H:") of the persistent drive connections the user's profile remembers
        /// (HKCU\Network holds one key per letter), connected or not.
        /// </summary>
        public static List<string> GetRememberedNetworkDrivesLetters()
        {
            using (RegistryKey network = Registry.CurrentUser.OpenSubKey("Network"))
            {
                if (network == null) return new List<string>();
                return network.GetSubKeyNames().Select(letter => letter.ToUpper() + ":").ToList();
            }
        }

        /// <summary>The drive letters connected to target; false when the connections can't be read.</summary>
        public static bool FindExistingNetworkDrivesTargets(string target, out List<string> drives)
        {
            Dictionary<string, string> connections;
            bool result = NetworkDriveUtils.TryGetNetworkConnections(out connections);
            drives = connections.Where(c => string.Equals(c.Value.TrimEnd('\\'), target.TrimEnd('\\'), StringComparison.OrdinalIgnoreCase))
                .Select(c => c.Key).ToList();
            return result;
        }
    }
}
