/*
 * Contract for asking whether the filter rule with a given id passes.
 */
using Dravenor.Vuem.Agent.Libraries;

namespace Dravenor.Vuem.Agent.Filters.Controllers
{
    public interface IVuemFilterController
    {
        bool GetFilterRuleState(long idRule);
    }
}
