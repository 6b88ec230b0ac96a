using System.Collections.Generic;
using System.Linq;

namespace Dravenor.Vuem.Agent.Libraries.Policies.Controllers
{
    /// <summary>
    /// Builds the execution history a policy pass leaves behind.
    /// </summary>
    internal static class PolicyHistory
    {
        /// <summary>
        /// The settings applied in this pass, plus the earlier ones this pass did not touch. An
        /// earlier entry whose setting name was handled again in this pass is dropped, so that a
        /// value changed back later is applied again.
        /// </summary>
        public static List<T> Merge<T>(IEnumerable<T> previous, IEnumerable<T> current, IEnumerable<T> applied)
        {
            var nameProperty = typeof(T).GetProperty("Name");
            var handledNames = new HashSet<object>(current.Select(s => nameProperty?.GetValue(s)));
            return applied.Union(previous.Where(p => !handledNames.Contains(nameProperty?.GetValue(p)))).ToList();
        }
    }
}
