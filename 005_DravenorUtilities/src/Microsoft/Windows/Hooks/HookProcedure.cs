/*
 * Callback signature for a hook receiving a code and two message parameters.
 */
using System;

namespace Dravenor.Utilities.Microsoft.Windows.Hooks
{
    internal delegate IntPtr HookProcedure(int nCode, IntPtr wParam, IntPtr lParam);
}
