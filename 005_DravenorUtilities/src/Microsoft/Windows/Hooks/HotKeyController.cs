/*
 * Registers system-wide hot keys against the handle of an internal HotKeyWindow and raises
 * KeyPressed when that window reports a press. Each registration takes the next id, starting at 1,
 * and Dispose unregisters every id from the highest down to 1 before disposing the window.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace Dravenor.Utilities.Microsoft.Windows.Hooks
{
    public class HotKeyController : IDisposable
    {
        readonly HotKeyWindow _window = new HotKeyWindow();
        /// <summary>
        /// The last id issued; it starts at 0, so the first hot key gets id 1, and Dispose relies
        /// on the ids being 1 through this value.
        /// </summary>
        private int _currentId;

        [DllImport("user32.dll")]
        private static extern bool RegisterHotKey(
            IntPtr hWnd,
            int id,
            uint fsModifiers,
            uint vk);

        [DllImport("user32.dll")]
        private static extern bool UnregisterHotKey(
            IntPtr hWnd,
            int id);

        public HotKeyController()
        {
            this._window.RegisterKeyPress(this.OnKeyPressed);
        }

        public event Action<KeyPressedEventArgs> KeyPressed;

        private void OnKeyPressed(KeyPressedEventArgs e)
        {
            // The delegate is copied to a local before the null check, so a concurrent unsubscribe
            // cannot make it null between the check and the call.
            var handler = this.KeyPressed;
            handler?.Invoke(e);
        }

        /// <summary>
        /// The counter is raised before registration, so a failed registration still uses up an id;
        /// Dispose then tries to unregister it and ignores the result.
        /// </summary>
        public void RegisterHotKey(HotKeyModifierKeys hotKeyModifier, Keys key)
        {
            // increment the counter.
            this._currentId = this._currentId + 1;

            // register the hot key.
            if (!RegisterHotKey(this._window.Handle, this._currentId, (uint)hotKeyModifier, (uint)key))
                throw new InvalidOperationException("Couldn’t register the hot key.");
        }

        public void Dispose()
        {
            // unregister all the registered hot keys.

            for (var i = this._currentId; i > 0; i--)
            {
                UnregisterHotKey(this._window.Handle, i);
            }

            // dispose the inner native window.
            _window.Dispose();
        }
    }

    public class KeyPressedEventArgs : EventArgs
    {
        private readonly HotKeyModifierKeys _hotKeyModifier;
        private readonly Keys _key;

        public KeyPressedEventArgs(HotKeyModifierKeys hotKeyModifier, Keys key)
        {
            this._hotKeyModifier = hotKeyModifier;
            this._key = key;
        }

        public HotKeyModifierKeys HotKeyModifier
        {
            get { return this._hotKeyModifier; }
        }

        public Keys Key
        {
            get { return this._key; }
        }
    }
}
