using System;

namespace GfxStatusIndicator
{
    /// <summary>
    /// Modifier bits of a hotkey, as RegisterHotKey takes them and WM_HOTKEY reports them.
    /// </summary>
    [Flags]
    public enum KeyModifiers
    {
        None = 0,
        Alt = 1,
        Control = 2,
        Shift = 4,
        Windows = 8,
        NoRepeat = 0x4000
    }
}
