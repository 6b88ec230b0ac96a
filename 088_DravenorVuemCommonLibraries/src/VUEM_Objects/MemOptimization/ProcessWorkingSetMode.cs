using System.ComponentModel;

namespace Dravenor.Vuem.Common.Libraries.VUEM_Objects.MemOptimization
{
    /// <summary>
    /// Soft is the zero default working-set mode.
    /// </summary>
    public enum ProcessWorkingSetMode : int
    {
        [Description("Soft")]
        Soft = 0,
        [Description("Hard")]
        Hard = 1
    }
}
