using System.Collections.Generic;
using System.Linq;

namespace Dravenor.Vuem.Agent.Sens.Controllers
{
    internal static class StringListExtensions
    {
        /// <summary>
        /// True when the list holds at least one entry that is not empty or blank; group names are
        /// then compared ignoring case by the callers.
        /// </summary>
        internal static bool HasValuesIgnoreCase(this IList<string> values)
        {
            return values != null && values.Any(value => !string.IsNullOrWhiteSpace(value));
        }
    }
}
