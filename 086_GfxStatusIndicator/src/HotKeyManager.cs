using System;
using System.Threading;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using GfxStatusIndicator.CdfModules;

namespace GfxStatusIndicator
{
    /// <summary>
    /// A hotkey manager class that allows you to register a hotkey and
    /// bind a delegate function to it so that the function is called
    /// whenever the hotkey is pressed by the user.
    /// </summary>
    internal static class HotKeyManager
    {
	    [DllImport("user32", SetLastError = true)]
	    static extern bool RegisterHotKey(IntPtr hWnd,  int hotkeyid, uint fsModifiers, uint vk);

	    [DllImport("user32", SetLastError = true)]
	    static extern bool UnregisterHotKey(IntPtr hWnd, int hotkeyid);

        volatile static MessageWindow wnd;
        volatile static IntPtr hwnd;

        public static event EventHandler<HotKeyEventArgs> HotKeyPressed;
        static ManualResetEvent windowReadyEvent = new ManualResetEvent(false);
        static int hotKeyIdCounter = 0;
        delegate bool RegisterHotKeyDelegate(IntPtr hwnd, int hotKeyId, uint modifiers, uint key);
        delegate bool UnRegisterHotKeyDelegate(IntPtr hwnd, int hotKeyId);
        /// <summary>
        /// Registers a hot key with Windows.
        /// </summary>
        /// <param name="key">The key itself that is associated with the hot key.</param>
        /// <param name="modifiers">A bitwise combination of the modifier keys.</param>
        /// <returns></returns>
        public static int RegisterHotKey(Keys key, uint modifiers)
        {
            // Blocks until the listener thread's window exists, because wnd and hwnd are null
            // before then.
            windowReadyEvent.WaitOne();

            // Ids are process-wide and start at 1, so each registration gets a unique id even when
            // calls race.
            int id = System.Threading.Interlocked.Increment(ref hotKeyIdCounter);

		    GfxStatusIndicatorTracer.Cdf.TraceMsg("RegisteryHotkey: hotKeyId:{0}, modifiers: {1}, key: {2}",
                id,
                modifiers,
                key);

            // RegisterHotKey must run on the thread that owns hwnd, because WM_HOTKEY is posted to
            // that thread's queue. A false result means the combination could not be registered,
            // and 0 (no hotkey registered) is returned.
            bool registered = (bool)wnd.Invoke(new RegisterHotKeyDelegate(RegisterHotKey), new object[] { hwnd, id, modifiers, (uint)key });
            if (!registered)
            {
                GfxStatusIndicatorTracer.Cdf.TraceErr("RegisterHotKey failed for hotkeyid {0}", id);
                return 0;
            }
            
            GfxStatusIndicatorTracer.Cdf.TraceMsg("Registering hotkeyid {0}", 
                id );
            return id;
        }

        public static void UnregisterHotKey(int hotKeyId)
        {
            GfxStatusIndicatorTracer.Cdf.TraceMsg("HotKeyManager:UnregisterHotKey : Unregistering hotkeyid {0}",
                 hotKeyId);

            // If this runs before any RegisterHotKey, wnd may still be null because this method
            // does not wait for the window.
            wnd.Invoke(new UnRegisterHotKeyDelegate(UnregisterHotKey), new object[] { hwnd, hotKeyId });
        }

        /// <summary>
        /// Fires the KeyPressed event.
        /// </summary>
        /// <param name="e">Hotkey info.</param>
        private static void OnHotKeyPressed(HotKeyEventArgs e)
        {
            GfxStatusIndicatorTracer.Cdf.TraceMsg("HotKeyManager:OnHotKeyPressed : Entry");
            if (HotKeyPressed != null)
            {
                // Raised on the listener thread, not the UI thread, so handlers that touch forms
                // must marshal back.
                HotKeyPressed(null, e);
            }
            GfxStatusIndicatorTracer.Cdf.TraceMsg("HotKeyManager:OnHotKeyPressed : Exit");
        }
        
        /// <summary>
        /// MessageWindow which derives from Form.
        /// 
        /// Created to interpret window message WM_HOTKEY to catch hotkey events and 
        /// fire event.
        /// </summary>
        class MessageWindow : Form
        {
            const int wmHotKey = 0x0312;
            public MessageWindow()
            {
                wnd = this;
                // Reading Handle forces the window to be created, so hwnd is valid before waiting
                // callers are released.
                hwnd = this.Handle;
                windowReadyEvent.Set();
            }
            protected override void WndProc(ref Message m)
            {
                if (m.Msg == wmHotKey)
                {
                    HotKeyEventArgs e = new HotKeyEventArgs(m.LParam);
                    HotKeyManager.OnHotKeyPressed(e);
                }

                base.WndProc(ref m);
            }
            protected override void SetVisibleCore(bool value)
            {
                // Ensure the window never becomes visible
                base.SetVisibleCore(false);
            }
        }
        
        static HotKeyManager()
        {
            GfxStatusIndicatorTracer.Cdf.TraceMsg("HotKeyManager:HotKeyManager : Entry");
            // The window gets its own message loop on a background thread, so it never blocks
            // process exit.
            Thread messageLoop = new Thread(delegate () { Application.Run(new MessageWindow()); });
            messageLoop.Name = "Keyboard listener";
            messageLoop.IsBackground = true;
            messageLoop.Start();
            GfxStatusIndicatorTracer.Cdf.TraceMsg("HotKeyManager:HotKeyManager : Exit");
        }
    }

    /// <summary>
    /// Event Args for the event that is fired after the hot key has been pressed.
    /// </summary>
    public class HotKeyEventArgs : EventArgs
    {
        public readonly Keys Key;
        public readonly KeyModifiers Modifiers;

        public HotKeyEventArgs(Keys key, KeyModifiers modifiers)
        {
            this.Key = key;
            this.Modifiers = modifiers;
        }

        public HotKeyEventArgs(IntPtr hotKeyParam)
        {
            // WM_HOTKEY puts the modifiers in the low word and the key in the high word. For
            // example, 0x00410002 gives key 0x41 and modifiers 2.
            uint param = (uint)hotKeyParam.ToInt64();
            Key = (Keys)((param & 0xffff0000) >> 16);
            Modifiers = (KeyModifiers)(param & 0x0000ffff);
        }
    }
}
