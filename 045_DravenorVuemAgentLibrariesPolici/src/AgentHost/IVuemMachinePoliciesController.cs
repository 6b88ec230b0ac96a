/*
 * Declares the same single parameterless, bool-returning ProcessEntitySettings contract, but in
 * the AgentHost namespace.
 */
namespace Dravenor.Vuem.Agent.Libraries.Policies.Controllers.AgentHost
{
    public interface IVuemMachinePoliciesController
    {
        bool ProcessEntitySettings();
    }
}
