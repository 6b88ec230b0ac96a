/*
 * Binds SecurityLoggingBase to CdfModule, giving the agent the trace calls used throughout its
 * code.
 */
namespace Obrotro.Authentication.VirtualSmartcard.Agent
{
    using Obrotro.Authentication.UserCredentialServices.Tracing;
    using Obrotro.Diagnostics;

    public class Logging : SecurityLoggingBase<CdfModule>
    {
        protected Logging() : base()
        {
        }
    }
}
