/*
 * Numbers the rule collections 0 to 5, with display names in Description; NotSpecified is 0, so it
 * is the enum's default value.
 */
using System.ComponentModel;

namespace Dravenor.Vuem.Common.Libraries.AppLocker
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
        Dll = 5
    }

}
