using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Text;
using System.Windows.Forms;

namespace Dravenor.Utilities.Microsoft.Windows.Shell_Helpers
{
    /// <summary>
    /// A shell shortcut (.lnk). The properties are plain values; Open reads them from a file and
    /// Save writes them to <see cref="ShortCutFile"/>, each through the shell's link object
    /// (IShellLinkW and IPersistFile), so both need Windows.
    /// </summary>
    public class ShellLink : IDisposable
    {
        /// <summary>Show command stored in the link (SW_* values accepted by IShellLink).</summary>
        public enum LinkDisplayMode
        {
            efNOSHOWWINDOW = 1,
            efMaximized = 3,
            efMinimized = 7
        }

        private const int MAX_PATH = 260;
        private const int STGM_READ = 0;
        private const int SLGP_RAWPATH = 4;
        private const byte HOTKEYF_SHIFT = 1, HOTKEYF_CONTROL = 2, HOTKEYF_ALT = 4;

        [ComImport, Guid("00021401-0000-0000-C000-000000000046")]
        private class CShellLink
        {
        }

        [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("000214F9-0000-0000-C000-000000000046")]
        private interface IShellLinkW
        {
            void GetPath([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszFile, int cchMaxPath, IntPtr pfd, int fFlags);
            void GetIDList(out IntPtr ppidl);
            void SetIDList(IntPtr pidl);
            void GetDescription([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszName, int cchMaxName);
            void SetDescription([MarshalAs(UnmanagedType.LPWStr)] string pszName);
            void GetWorkingDirectory([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszDir, int cchMaxPath);
            void SetWorkingDirectory([MarshalAs(UnmanagedType.LPWStr)] string pszDir);
            void GetArguments([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszArgs, int cchMaxPath);
            void SetArguments([MarshalAs(UnmanagedType.LPWStr)] string pszArgs);
            void GetHotkey(out short pwHotkey);
            void SetHotkey(short wHotkey);
            void GetShowCmd(out int piShowCmd);
            void SetShowCmd(int iShowCmd);
            void GetIconLocation([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszIconPath, int cchIconPath, out int piIcon);
            void SetIconLocation([MarshalAs(UnmanagedType.LPWStr)] string pszIconPath, int iIcon);
            void SetRelativePath([MarshalAs(UnmanagedType.LPWStr)] string pszPathRel, int dwReserved);
            void Resolve(IntPtr hwnd, int fFlags);
            void SetPath([MarshalAs(UnmanagedType.LPWStr)] string pszFile);
        }

        public ShellLink()
        {
            DisplayMode = LinkDisplayMode.efNOSHOWWINDOW;
        }

        public ShellLink(string linkFile) : this()
        {
            Open(linkFile);
        }

        public string ShortCutFile { get; set; }
        public string Target { get; set; }
        public string WorkingDirectory { get; set; }
        public string Arguments { get; set; }
        public string Description { get; set; }
        public string IconPath { get; set; }
        public int IconIndex { get; set; }
        public LinkDisplayMode DisplayMode { get; set; }
        public Keys HotKey { get; set; }

        /// <summary>Loads linkFile and takes over its values; it becomes <see cref="ShortCutFile"/>.</summary>
        public void Open(string linkFile)
        {
            var link = (IShellLinkW)new CShellLink();
            try
            {
                ((IPersistFile)link).Load(linkFile, STGM_READ);
                ShortCutFile = linkFile;
                var buffer = new StringBuilder(MAX_PATH * 4);
                link.GetPath(buffer, buffer.Capacity, IntPtr.Zero, SLGP_RAWPATH);
                Target = buffer.ToString();
                link.GetWorkingDirectory(buffer.Clear(), buffer.Capacity);
                WorkingDirectory = buffer.ToString();
                link.GetArguments(buffer.Clear(), buffer.Capacity);
                Arguments = buffer.ToString();
                link.GetDescription(buffer.Clear(), buffer.Capacity);
                Description = buffer.ToString();
                int iconIndex, showCmd;
                link.GetIconLocation(buffer.Clear(), buffer.Capacity, out iconIndex);
                IconPath = buffer.ToString();
                IconIndex = iconIndex;
                link.GetShowCmd(out showCmd);
                DisplayMode = (LinkDisplayMode)showCmd;
                short hotKey;
                link.GetHotkey(out hotKey);
                HotKey = FromHotKey(hotKey);
            }
            finally
            {
                Marshal.ReleaseComObject(link);
            }
        }

        /// <summary>Writes the link to <see cref="ShortCutFile"/>.</summary>
        public void Save()
        {
            Save(ShortCutFile);
        }

        public void Save(string linkFile)
        {
            var link = (IShellLinkW)new CShellLink();
            try
            {
                link.SetPath(Target ?? string.Empty);
                link.SetWorkingDirectory(WorkingDirectory ?? string.Empty);
                link.SetArguments(Arguments ?? string.Empty);
                link.SetDescription(Description ?? string.Empty);
                link.SetIconLocation(IconPath ?? string.Empty, IconIndex);
                link.SetShowCmd((int)DisplayMode);
                link.SetHotkey(ToHotKey(HotKey));
                ((IPersistFile)link).Save(linkFile, true);
                ShortCutFile = linkFile;
            }
            finally
            {
                Marshal.ReleaseComObject(link);
            }
        }

        /// <summary>The link's hotkey word: virtual key in the low byte, HOTKEYF_* in the high byte.</summary>
        private static short ToHotKey(Keys keys)
        {
            byte modifiers = 0;
            if ((keys & Keys.Shift) == Keys.Shift) modifiers |= HOTKEYF_SHIFT;
            if ((keys & Keys.Control) == Keys.Control) modifiers |= HOTKEYF_CONTROL;
            if ((keys & Keys.Alt) == Keys.Alt) modifiers |= HOTKEYF_ALT;
            return (short)((modifiers << 8) | (int)(keys & Keys.KeyCode));
        }

        private static Keys FromHotKey(short hotKey)
        {
            var keys = (Keys)(hotKey & 0xFF);
            int modifiers = (hotKey >> 8) & 0xFF;
            if ((modifiers & HOTKEYF_SHIFT) != 0) keys |= Keys.Shift;
            if ((modifiers & HOTKEYF_CONTROL) != 0) keys |= Keys.Control;
            if ((modifiers & HOTKEYF_ALT) != 0) keys |= Keys.Alt;
            return keys;
        }

        public void Dispose()
        {
        }
    }
}
