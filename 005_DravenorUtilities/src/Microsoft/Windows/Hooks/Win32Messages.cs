namespace Dravenor.Utilities.Microsoft.Windows.Hooks
{
    /// <summary>
    /// Window message ids seen by the mouse hook.
    /// </summary>
    internal static class Win32Messages
    {
        internal const int WM_LBUTTONDOWN = 0x0201;
        internal const int WM_RBUTTONDOWN = 0x0204;
        internal const int WM_HOTKEY = 0x0312;
    }
}
