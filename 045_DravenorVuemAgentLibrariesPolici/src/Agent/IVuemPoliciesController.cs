/*
 * Declares a contract with one parameterless method, ProcessEntitySettings, that returns a bool.
 */
namespace Dravenor.Vuem.Agent.Libraries.Policies.Controllers.Agent
{
    public interface IVuemPoliciesController
    {
        bool ProcessEntitySettings();
    }
}
