/*
 * Has the same single method signature as IVuemMachinePoliciesController, yet is a separate type.
 */
namespace Dravenor.Vuem.Agent.Libraries.Policies.Controllers.AgentHost
{
    public interface IVuemUserPoliciesController
    {
        bool ProcessEntitySettings();
    }
}
