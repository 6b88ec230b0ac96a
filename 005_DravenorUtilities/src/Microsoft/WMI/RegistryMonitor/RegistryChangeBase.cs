using System.Collections.Generic;
using System.Management;

namespace Dravenor.Utilities.Microsoft.WMI.RegistryMonitor
{
    /// <summary>
    /// Common base of the registry watchers: a ManagementEventWatcher on Root\Default (where the
    /// registry event classes live) whose Query the subclass fills in.
    /// </summary>
    public class RegistryChangeBase : ManagementEventWatcher
    {
        private const string RegistryEventsNamespace = "Root\\Default";

        protected RegistryChangeBase(string Hive, List<string> KeyPathCollection)
            : base(new ManagementScope(RegistryEventsNamespace), new EventQuery())
        {
            Query.QueryLanguage = "WQL";
        }

        /// <summary>
        /// Builds a format string joining one equality per path with OR; {0} is left for the
        /// property name. Paths are escaped for WQL and for String.Format, e.g. A\B gives
        /// {0} = "A\\B".
        /// </summary>
        protected string BuildOrString(List<string> paths)
        {
            var conditions = new List<string>();

            foreach (string path in paths)
            {
                string escaped = path.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("{", "{{").Replace("}", "}}");
                conditions.Add(string.Format("{{0}} = \"{0}\"", escaped));
            }

            return string.Join(" OR ", conditions);
        }
    }
}
