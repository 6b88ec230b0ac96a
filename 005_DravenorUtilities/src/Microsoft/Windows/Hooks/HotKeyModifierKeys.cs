/*
 * Modifier bits for hot keys that combine; for example Control | Shift is 0x6.
 */
using System;

namespace Dravenor.Utilities.Microsoft.Windows.Hooks
{
    [Flags]
    public enum HotKeyModifierKeys : uint
    {
        Alt = 0x00000001,
        Control = 0x00000002,
        Shift = 0x00000004,
        Win = 0x00000008,
    }
}
