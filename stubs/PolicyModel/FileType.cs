// Stands in for Microsoft.Security.ApplicationId.PolicyManagement.PolicyModel.FileType
// (Windows application-control policy model assembly, not on NuGet). 026 names the type only.
namespace Microsoft.Security.ApplicationId.PolicyManagement.PolicyModel
{
    public enum FileType
    {
    }
}
