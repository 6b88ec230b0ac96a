/*
 * Starts the messenger executable as a child Mono process and waits for its top-level window to
 * appear on the X display. It then checks the notice text somewhere in that window's tree, sends
 * the close request a window manager would send, and expects a clean exit. The X11 helper wraps
 * libX11: Children and Name read the window tree and titles, FindTopLevel and HasDescendant search
 * it, and SendDeleteWindow posts the close message. One display connection is opened before
 * polling and closed in the finally block, after the child is killed if it is still running.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using Xunit;

namespace Tests.Messenger098
{
    /// <summary>
    /// The program ends its own process (Environment.Exit), so it runs as a child under Mono on the
    /// test's X display; the window is found and closed through libX11.
    /// </summary>
    public class MaintenanceMessengerTests
    {
        [Fact]
        public void Shows_the_translated_notice_and_exits_when_it_is_closed()
        {
            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Obrotro.Wem.Agent.Messenger.exe");
            var process = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\"") { UseShellExecute = false });
            // Passing null opens the display named by the DISPLAY environment variable, the same
            // display the child process inherits.
            var display = X11.XOpenDisplay(null);
            try
            {
                // Caption and text come from Translations/UserActionMsg_en-US.xml beside the exe.
                var window = IntPtr.Zero;
                // Polls up to 120 times at 250 ms, about 30 seconds in all, and stops early once
                // the window is found or the child has exited, so a crash at startup fails the
                // NotEqual assertion instead of waiting out the loop.
                for (var i = 0; i < 120 && window == IntPtr.Zero && !process.HasExited; i++)
                {
                    Thread.Sleep(250);
                    window = X11.FindTopLevel(display, "Maintenance");
                }
                Assert.NotEqual(IntPtr.Zero, window);
                Assert.True(X11.HasDescendant(display, window, "Maintenance is scheduled on this machine."));
                // The window is still open here, so the process must not have ended on its own.
                Assert.False(process.HasExited);

                X11.SendDeleteWindow(display, window);

                // WaitForExit returns false after 30 seconds, which fails the test rather than
                // blocking it; exit code 0 then shows the program ended normally after the close
                // request.
                Assert.True(process.WaitForExit(30000));
                Assert.Equal(0, process.ExitCode);
            }
            finally
            {
                // Kills the child on any failure path so it does not outlive the test, then
                // releases the display connection.
                if (!process.HasExited) process.Kill();
                X11.XCloseDisplay(display);
            }
        }

        private static class X11
        {
            [DllImport("libX11.so.6")] public static extern IntPtr XOpenDisplay(string name);
            [DllImport("libX11.so.6")] public static extern int XCloseDisplay(IntPtr display);
            [DllImport("libX11.so.6")] private static extern IntPtr XDefaultRootWindow(IntPtr display);
            [DllImport("libX11.so.6")] private static extern int XQueryTree(IntPtr display, IntPtr w, out IntPtr root, out IntPtr parent, out IntPtr children, out int count);
            [DllImport("libX11.so.6")] private static extern int XFetchName(IntPtr display, IntPtr w, out IntPtr name);
            [DllImport("libX11.so.6")] private static extern int XFree(IntPtr data);
            [DllImport("libX11.so.6")] private static extern IntPtr XInternAtom(IntPtr display, string name, bool onlyIfExists);
            [DllImport("libX11.so.6")] private static extern int XSendEvent(IntPtr display, IntPtr w, bool propagate, IntPtr mask, IntPtr[] ev);
            [DllImport("libX11.so.6")] private static extern int XFlush(IntPtr display);

            /// <summary>
            /// XQueryTree allocates the child array; it is copied into managed memory and then
            /// released with XFree. With no children, nothing is freed and an empty array is
            /// returned.
            /// </summary>
            private static IntPtr[] Children(IntPtr display, IntPtr w)
            {
                XQueryTree(display, w, out _, out _, out var list, out var count);
                var children = new IntPtr[count];
                if (count > 0) { Marshal.Copy(list, children, 0, count); XFree(list); }
                return children;
            }

            private static string Name(IntPtr display, IntPtr w)
            {
                // XFetchName returns 0 when the window has no name, so unnamed windows yield null
                // and never equal a searched title.
                if (XFetchName(display, w, out var name) == 0 || name == IntPtr.Zero) return null;
                var text = Marshal.PtrToStringAnsi(name);
                XFree(name);
                return text;
            }

            /// <summary>
            /// Only the root window's direct children are compared, by exact title.
            /// </summary>
            public static IntPtr FindTopLevel(IntPtr display, string name)
            {
                foreach (var w in Children(display, XDefaultRootWindow(display)))
                    if (Name(display, w) == name) return w;
                return IntPtr.Zero;
            }

            /// <summary>
            /// Depth-first search of every window below w, not w itself, returning on the first
            /// exact title match.
            /// </summary>
            public static bool HasDescendant(IntPtr display, IntPtr w, string name)
            {
                foreach (var child in Children(display, w))
                    if (Name(display, child) == name || HasDescendant(display, child, name)) return true;
                return false;
            }

            /// <summary>The window manager's close request: a WM_PROTOCOLS ClientMessage.</summary>
            public static void SendDeleteWindow(IntPtr display, IntPtr w)
            {
                // XClientMessageEvent: type, serial, send_event, display, window, message_type,
                // format, data.l[0..4]; each field takes one pointer-sized slot.
                var ev = new IntPtr[24];
                // The 24 slots match the size of Xlib's XEvent union, so XSendEvent always reads a
                // full event; serial and send_event are left zero and are set when the server
                // delivers the event.
                ev[0] = (IntPtr)33;
                ev[3] = display;
                ev[4] = w;
                ev[5] = XInternAtom(display, "WM_PROTOCOLS", false);
                // Format 32 tells the receiver that the data holds 32-bit values; data.l[0]
                // carries the WM_DELETE_WINDOW atom that marks this as a close request.
                ev[6] = (IntPtr)32;
                ev[7] = XInternAtom(display, "WM_DELETE_WINDOW", false);
                // With propagate false and an empty event mask, the event is delivered to the
                // client that created w.
                XSendEvent(display, w, false, IntPtr.Zero, ev);
                // Xlib buffers requests, so flushing sends the event now; after this the test only
                // waits on the process and makes no other X call that would flush it.
                XFlush(display);
            }
        }
    }
}
