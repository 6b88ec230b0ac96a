/*
 * Child-process checks as combinable bits; for example, SameDirectory | SameSigner is 1 | 4 = 5.
 */
using System;

namespace Dravenor.Vuem.Common.Libraries.PrivilegeMgmt
{
    [Flags]
    public enum GranCtrlForChildProcessProperties
    {
        None = 0,

        SameDirectory = 1 << 0,

        HasSignature = 1 << 1,

        SameSigner = 1 << 2
    }

}
