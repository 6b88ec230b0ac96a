// Stands in for Microsoft.Security.ApplicationId.PolicyManagement.PolicyModel.AppLockerRuleActionType
// (Windows application-control policy model assembly, not on NuGet).
namespace Microsoft.Security.ApplicationId.PolicyManagement.PolicyModel
{
    public enum AppLockerRuleActionType
    {
        Deny,
        Allow
    }
}
