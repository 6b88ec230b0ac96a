/*
 * Declares a five-argument callback delegate and the button, behaviour and icon enums used to
 * configure a task dialog; buttons and behaviour are flag enums whose values combine bitwise.
 */
using System;

namespace Obrotro.VirtApp.Studio.PowerShellManager
{
    public delegate int TaskDialogCallback(IntPtr window, uint message, IntPtr wideData, IntPtr largeData, IntPtr referenceData);

    /// <summary>
    /// Each button is its own bit, so Yes | No equals 6.
    /// </summary>
    [Flags]
    public enum TaskDialogCommonButtonFlags
    {
        None = 0,
        Ok = 1,
        Yes = 2,
        No = 4,
        Cancel = 8,
        Retry = 16,
        Close = 32
    }

    [Flags]
    public enum TaskDialogFlags
    {
        None = 0,
        AllowCancel = 8,
    }

    public enum TaskDialogIcon
    {
        Warning = 65535,
        Error = 65534,
        Information = 65533,
        Shield = 65532,
        None = 0
    }
}
