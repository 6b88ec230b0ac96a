namespace Dravenor.Utilities.Microsoft.Windows.Hooks
{
    /// <summary>
    /// Hook ids passed to SetWindowsHookEx; the low-level ones hook the whole desktop.
    /// </summary>
    internal enum HookType
    {
        WH_KEYBOARD_LL = 13,
        WH_MOUSE_LL = 14,
    }
}
