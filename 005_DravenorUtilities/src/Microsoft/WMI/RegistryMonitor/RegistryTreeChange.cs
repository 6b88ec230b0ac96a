/*
 * Watches one or more registry subtrees under a hive and raises RegistryTreeChanged with each
 * change wrapped in a RegistryTreeChangeEvent. The constructor chain ends in the (string,
 * List<string>) overload. That overload builds a WQL query on RegistryTreeChangeEvent, filtered by
 * Hive and an OR over RootPath, stores it on the inherited Query and hooks the inherited
 * EventArrived.
 */
using System;
using System.Collections.Generic;
using System.Management;
using Microsoft.Win32;

namespace Dravenor.Utilities.Microsoft.WMI.RegistryMonitor
{
    public class RegistryTreeChange : RegistryChangeBase
    {
        public RegistryTreeChange(string Hive, string RootPath) : this(Hive, new List<string>(new[] { RootPath })) { }

        /// <summary>
        /// Hive.Name supplies the full hive name, such as HKEY_CURRENT_USER.
        /// </summary>
        public RegistryTreeChange(RegistryKey Hive, string RootPath) : this(Hive.Name, RootPath) { }

        /// <summary>
        /// Same order as the key watcher: the base constructor runs first, then the query is
        /// replaced and the handler attached.
        /// </summary>
        public RegistryTreeChange(string Hive, List<string> RootPathCollection) : base(Hive, RootPathCollection)
        {
            Query.QueryString = BuildQuery(Hive, RootPathCollection);
            EventArrived += HandleEvent;
        }

        public RegistryTreeChange(RegistryKey Hive, List<string> RootPathCollection) : this(Hive.Name, RootPathCollection) { }

        /// <summary>
        /// Each root becomes a RootPath equality inside the OR condition that BuildOrString
        /// produces; this is the property name put into its {0}.
        /// </summary>
        private static readonly string RootExpressionFormat = "RootPath";

        private string BuildQuery(string hive, List<string> roots)
        {
            string ORcondition = string.Format(BuildOrString(roots), RootExpressionFormat);
            return string.Format(@"select * from RegistryTreeChangeEvent where Hive = ""{0}"" and ( {1} )", EscapeWqlString(hive), ORcondition);
        }

        private static string EscapeWqlString(string value)
        {
            if (value == null)
                return value;
            return value.Replace("\"", "\\\"").Replace("'", "\\'");
        }

        private void HandleEvent(object sender, EventArrivedEventArgs e)
        {
            RegistryTreeChangeEvent change = new RegistryTreeChangeEvent(e.NewEvent);
            OnRegistryTreeChanged(change);
        }

        /// <summary>
        /// With no subscribers the wrapped change is dropped; an override can filter changes before
        /// they are raised.
        /// </summary>
        protected virtual void OnRegistryTreeChanged(RegistryTreeChangeEvent RegTreeChange)
        {
            if (RegistryTreeChanged != null)
                RegistryTreeChanged(this, new RegistryTreeChangedEventArgs(RegTreeChange));
        }

        public event EventHandler<RegistryTreeChangedEventArgs> RegistryTreeChanged;
    }
}
