// Stands in for Microsoft.Security.ApplicationId.PolicyManagement.PolicyModel.InvalidPolicyElementException
// (Windows application-control policy model assembly, not on NuGet).
using System;

namespace Microsoft.Security.ApplicationId.PolicyManagement.PolicyModel
{
    public class InvalidPolicyElementException : Exception
    {
        public InvalidPolicyElementException(string message)
            : base(message)
        {
        }
    }
}
