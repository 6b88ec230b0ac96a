using System;
using System.Windows.Forms;

namespace Dravenor.Utilities.Microsoft.Windows.Hooks
{
    /// <summary>
    /// Hidden native window that receives WM_HOTKEY for HotKeyController. lParam carries the
    /// modifiers in its low word and the virtual key in its high word.
    /// </summary>
    internal class HotKeyWindow : NativeWindow, IDisposable
    {
        private Action<KeyPressedEventArgs> _keyPressed;

        public HotKeyWindow()
        {
            this.CreateHandle(new CreateParams());
        }

        public void RegisterKeyPress(Action<KeyPressedEventArgs> keyPressed)
        {
            this._keyPressed = keyPressed;
        }

        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);

            if (m.Msg == Win32Messages.WM_HOTKEY)
            {
                var key = (Keys)(((int)m.LParam >> 16) & 0xFFFF);
                var modifier = (HotKeyModifierKeys)((int)m.LParam & 0xFFFF);

                this._keyPressed?.Invoke(new KeyPressedEventArgs(modifier, key));
            }
        }

        public void Dispose()
        {
            this.DestroyHandle();
        }
    }
}
