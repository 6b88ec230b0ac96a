/*
 * Admin permissions as a serializable, combinable flags enum with one bit per member; for example,
 * ActionsManager | ReadOnly is 0x2 | 0x40 = 0x42.
 */
using System;
using System.ComponentModel;

namespace Dravenor.Vuem.Common.Libraries
{
    [Serializable]
    [Flags]
    public enum VUEMAdminAuthorization : int
    {
        None = 0x0000000,
        FullAccess = 0x0000001,
        ActionsManager = 0x0000002,
        ActionsCreator = 0x0000004,
        /// <summary>
        /// Obsolete with error set to true makes any use of these three members a compile error; no
        /// other member uses their bits 0x8, 0x10 and 0x20.
        /// </summary>
        [Obsolete("Don't use it!", true)]
        SystemsUtilitiesAdmin = 0x00000008,
        [Obsolete("Don't use it!", true)]
        PoliciesAndProfilesAdmin = 0x00000010,
        [Obsolete("Don't use it!", true)]
        ConfigurationManager = 0x000000020,
        ReadOnly = 0x0000040,
        FiltersManager = 0x0000080,
        AssigmentsManager = 0x0000100,
        SystemUtilitiesManager = 0x0000200,
        PoliciesAndProfilesManager = 0x0000400,
        ConfiguredUserManager = 0x0000800,
        TransformerManager = 0x0001000,
        AdvancedSettingsManager = 0x0002000,
        SystemMonitoringManager = 0x0004000,
        SecurityManager = 0x0008000
    }
}
