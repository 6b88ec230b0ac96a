/*
 * Exposes the fast-logoff switch, the group-exclusion switch, and the excluded group names, which
 * are stored as one ';'-separated string and split into a new list on every read.
 */
using System.Collections.Generic;
using Dravenor.Vuem.Common.Libraries;

namespace Dravenor.Agents.Configuration.Settings
{
    public class FastLogoff : BaseSettings<VUEMSystemUtilitiesSetting>
    {
        public FastLogoff()
        {

        }

        public bool FastLogoffEnabled => GetBooleanValue(this["FastLogoffEnabled"]);

        public bool FastLogoffExcludeGroups => GetBooleanValue(this["FastLogoffExcludeGroups"]);

        public List<string> FastLogoffExcludedGroups
        {
            get
            {
                var stringExcludedGroupsList = this["FastLogoffExcludedGroups"];
                var excludedGroupsList = new List<string>();
                if(!string.IsNullOrEmpty(stringExcludedGroupsList))
                {
                    // Empty pieces are kept: "A;;B" yields three items, including an empty one.
                    excludedGroupsList.AddRange(stringExcludedGroupsList.Split(new[] {';'}));
                }

                return excludedGroupsList;
            }
        }
    }
}
