/*
 * Starts a process from a command line inside the given session id.
 */
namespace ObdaVik.Services
{
    public interface IProcessService
    {
        void CreateProcessInSession(uint sessionId, string commandLine);
    }
}
