using System.Security.Principal;
using System.Xml.Serialization;

namespace JalvaRa.FileSystem
{
    /// <summary>
    /// Each value selects which set of access rules is applied to a folder; the comments on the
    /// members name the folder each one is meant for.
    /// </summary>
    public enum Permissions
    {
        RootFolderPermissions,     //for Workspace/Documents folder
        JobFolderPermissions,      //for sync path
        FullControlPermissions     //for root mount on mac or [HKEY_LOCAL_MACHINE\SOFTWARE\ObrotroVD\Sharefile]
    }
}
