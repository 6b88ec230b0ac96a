using System;

namespace Dravenor.Vuem.Agent.Filters.Controllers
{
    /// <summary>
    /// Thrown by a condition check that cannot be evaluated in the current context (for example a
    /// user-session value read under the system account). GetFilterConditionState turns it into a
    /// met condition.
    /// </summary>
    public class FilterSkippedException : Exception
    {
    }
}
