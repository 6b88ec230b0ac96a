/*
 * Uses the same numbering as the AppLocker collection enum for 0 to 5 and adds SelfElevation (6)
 * and Cpl (7); Description supplies the display names.
 */
using System.ComponentModel;

namespace Dravenor.Vuem.Common.Libraries.PrivilegeMgmt
{
    public enum RuleCollectionType : int
    {
        [Description("NotSpecified")]
        NotSpecified = 0,

        [Description("Executable Rules")]
        Exe = 1,

        [Description("Windows Installer Rules")]
        Msi = 2,

        [Description("Script Rules")]
        Scripts = 3,

        [Description("Packaged Rules")]
        Appx = 4,

        [Description("DLL Rules")]
        Dll = 5,

        [Description("Self-Elevation Rule")]
        SelfElevation = 6,

        [Description("ControlPanel Rules")]
        Cpl = 7
    }
}
