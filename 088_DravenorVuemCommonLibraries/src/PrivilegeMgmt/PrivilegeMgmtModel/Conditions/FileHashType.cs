/*
 * Lists the hash kinds a file hash condition can carry, numbered from 0 in declaration order.
 */
namespace Dravenor.Vuem.Common.Libraries.PrivilegeMgmt.PrivilegeMgmtModel.Conditions
{
    public enum FileHashType : int
    {
        SHA256,

        SHA256Flat,

        SHA1
    }
}
