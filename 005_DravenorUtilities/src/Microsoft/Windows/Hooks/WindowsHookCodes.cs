namespace Dravenor.Utilities.Microsoft.Windows.Hooks
{
    /// <summary>
    /// Hook ids as plain integers, for WinAPIWrapper.SetWindowsHookEx.
    /// </summary>
    internal static class WindowsHookCodes
    {
        internal const int WH_MOUSE_LL = 14;
    }
}
