using System;
using System.Linq;

namespace Dravenor.Vuem.Agent.Filters.Controllers
{
    /// <summary>
    /// Day-of-week helpers for the scheduling condition.
    /// </summary>
    public static class TimeHelper
    {
        /// <summary>
        /// True when the value is the English name of a day of week, as DayOfWeek.ToString gives
        /// it; case does not matter.
        /// </summary>
        public static bool IsACorrectDay(string day)
        {
            return Enum.GetNames(typeof(DayOfWeek)).Any(name => name.Equals(day, StringComparison.OrdinalIgnoreCase));
        }
    }
}
