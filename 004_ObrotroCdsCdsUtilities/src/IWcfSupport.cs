using System.Security.Principal;
using System.ServiceModel;

namespace Obrotro.Cds.CdsUtilities
{
    /// <summary>
    /// Finds who is calling a WCF operation.
    /// </summary>
    public interface IWcfSupport
    {
        SecurityIdentifier FindCallerSecurityIdentifier(OperationContext operationContext);
        string FindClientIPAddress(OperationContext context);
        string FindClientFriendlyIPAddress(OperationContext context);
    }
}
